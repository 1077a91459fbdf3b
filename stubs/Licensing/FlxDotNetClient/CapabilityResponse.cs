// Stand-in for the capability response types of the .NET licence client
// (FlxDotNetClient): the parsed server response, its status items and the feature collections of a
// licence source. Responses are the XML documents that the stand-in licence server (Comm.cs) writes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace FlxDotNetClient
{
    public enum LicenseSourceOption
    {
        TrustedStorage
    }

    public enum MachineTypeEnum
    {
        Unknown,
        PhysicalMachine,
        VirtualMachine
    }

    /// <summary>Status codes a licence server puts into a capability response.</summary>
    public enum ResponseStatusCode
    {
        FLX_MS_CODE_RIGHTS_ID_INVALID = 1,
        FLX_MS_CODE_RIGHTS_ID_DENIED,
        FLX_MS_CODE_RIGHTS_ID_COUNT_EXCEEDED,
        FLX_MS_CODE_FEATURE_NOT_AVAILABLE,
        FLX_MS_CODE_FEATURE_COUNT_INSUFFICIENT,
        FLX_MS_CODE_HOST_RETURNED
    }

    /// <summary>Whether a feature can be served or acquired.</summary>
    public enum FeatureStatus
    {
        FLXERR_SUCCESS,
        FLXERR_FEATURE_EXPIRED,
        FLXERR_START_DATE_PAST,
        FLXERR_LICENSE_FILE_MISMATCH,
        FLXERR_FEATURE_NOT_AVAILABLE
    }

    public interface IFeature
    {
        string Name { get; }

        bool IsPerpetual { get; }

        DateTime? Expiration { get; }

        FeatureStatus ValidStatusForServing();

        FeatureStatus ValidStatusForAcquisition();
    }

    public interface IFeatureCollection : IEnumerable<IFeature>
    {
        int Count { get; }

        IFeature this[int index] { get; }
    }

    public interface IResponseStatus
    {
        ResponseStatusCode Code { get; }

        string CodeDescription { get; }

        string CapabilityResponseStatusCodeDescription { get; }

        string TypeDescription { get; }

        string Details { get; }
    }

    public interface ICapabilityResponse
    {
        ICollection<IResponseStatus> Status { get; }

        IFeatureCollection FeatureCollection { get; }

        MachineTypeEnum VirtualMachineType { get; }

        ReadOnlyDictionary VirtualMachineInfo { get; }

        string ServerId { get; }
    }

    public class ReadOnlyDictionary : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly Dictionary<string, object> items;

        internal ReadOnlyDictionary(Dictionary<string, object> items)
        {
            this.items = items;
        }

        public int Count
        {
            get { return this.items.Count; }
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    internal class FeatureCollection : IFeatureCollection
    {
        private readonly List<IFeature> features;

        internal FeatureCollection(IEnumerable<IFeature> features)
        {
            this.features = features.ToList();
        }

        public int Count
        {
            get { return this.features.Count; }
        }

        public IFeature this[int index]
        {
            get { return this.features[index]; }
        }

        public IEnumerator<IFeature> GetEnumerator()
        {
            return this.features.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    internal class ResponseStatus : IResponseStatus
    {
        internal ResponseStatus(ResponseStatusCode code, string details)
        {
            this.Code = code;
            this.Details = details;
        }

        public ResponseStatusCode Code { get; private set; }

        public string CodeDescription
        {
            get { return this.Code.ToString(); }
        }

        public string CapabilityResponseStatusCodeDescription
        {
            get { return this.Details; }
        }

        public string TypeDescription
        {
            get { return "Licence server"; }
        }

        public string Details { get; private set; }
    }

    internal class CapabilityResponse : ICapabilityResponse
    {
        private CapabilityResponse()
        {
        }

        public ICollection<IResponseStatus> Status { get; private set; }

        /// <summary>The features the response grants; the stand-in server never grants any.</summary>
        public IFeatureCollection FeatureCollection { get; private set; }

        public MachineTypeEnum VirtualMachineType { get; private set; }

        public ReadOnlyDictionary VirtualMachineInfo { get; private set; }

        public string ServerId { get; private set; }

        internal string Id { get; private set; }

        internal bool IsServedBuffer { get; private set; }

        /// <summary>
        /// Reads a response as the server wrote it. Anything else (an empty buffer, a file that is
        /// not a capability response) is refused the way the client refuses a corrupt response.
        /// </summary>
        internal static CapabilityResponse Parse(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                throw new FlxException(ErrorCode.CapErrInvalidResponse, "The capability response is empty.");
            }

            XElement root;
            try
            {
                root = XDocument.Parse(Encoding.UTF8.GetString(data)).Root;
            }
            catch (XmlException)
            {
                throw new FlxException(ErrorCode.CapErrInvalidResponse, "The data is not a valid capability response.");
            }

            if (root == null || root.Name != "CapabilityResponse" || (string)root.Attribute("id") == null)
            {
                throw new FlxException(ErrorCode.CapErrInvalidResponse, "The data is not a valid capability response.");
            }

            MachineTypeEnum machineType;
            Enum.TryParse((string)root.Attribute("machineType"), out machineType);
            CapabilityResponse response = new CapabilityResponse();
            response.Id = (string)root.Attribute("id");
            response.ServerId = (string)root.Attribute("serverId") ?? string.Empty;
            response.IsServedBuffer = (bool?)root.Attribute("servedBuffer") ?? false;
            response.VirtualMachineType = machineType;
            // Always empty in this stub, whatever the response holds; the real client fills it
            // with the virtual machine details the server reports.
            response.VirtualMachineInfo = new ReadOnlyDictionary(new Dictionary<string, object>());
            response.Status = root.Elements("Status")
                .Select(s => (IResponseStatus)new ResponseStatus((ResponseStatusCode)Enum.Parse(typeof(ResponseStatusCode), (string)s.Attribute("code")), (string)s.Attribute("details")))
                .ToList();
            response.FeatureCollection = new FeatureCollection(Enumerable.Empty<IFeature>());
            return response;
        }
    }
}
