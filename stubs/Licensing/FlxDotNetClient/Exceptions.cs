// Stand-in for the exceptions and error codes of the .NET licence client
// (FlxDotNetClient) that the licence code catches.
using System;

namespace FlxDotNetClient
{
    public enum ErrorCode
    {
        IdentityErrInvalid = 1,
        LicensingErrFeatureNotFound,
        TrialerrFileNotFound,
        TrialerrInvalidFile,
        TrialerrFeatureExpired,
        TrialerrStartDatePast,
        CapErrInvalidResponse,
        CapErrServerUnsupported
    }

    public class FlxException : Exception
    {
        public FlxException(ErrorCode code, string message)
            : base(message)
        {
            this.ErrorCode = code;
        }

        public ErrorCode ErrorCode { get; private set; }

        public override string ToString()
        {
            return string.Format("{0} ({1})", this.Message, this.ErrorCode);
        }
    }

    public class PublicLicensingException : FlxException
    {
        public PublicLicensingException(ErrorCode code, string message)
            : base(code, message)
        {
        }
    }

    /// <summary>The request could not be sent to or answered by the licence server.</summary>
    public class ServerResponseException : FlxException
    {
        public ServerResponseException(string message)
            : base(ErrorCode.CapErrServerUnsupported, message)
        {
        }
    }

    /// <summary>The licence server answered with an error instead of a capability response.</summary>
    public class ResponseServerException : FlxException
    {
        public ResponseServerException(ErrorCode code, string message)
            : base(code, message)
        {
            this.Code = (int)code;
        }

        public int Code { get; private set; }
    }

    public class ResponseExpiredException : FlxException
    {
        public ResponseExpiredException(string message)
            : base(ErrorCode.CapErrInvalidResponse, message)
        {
        }
    }

    public class ResponseMachineTypeMismatchException : FlxException
    {
        public ResponseMachineTypeMismatchException(string message)
            : base(ErrorCode.CapErrInvalidResponse, message)
        {
        }
    }
}
