using System;

namespace Torrarix.LM
{
    /// <summary>
    /// Outcome of a license operation: its status, a message for the user and, where the operation
    /// returns data, a tag (a license type, a feature list, ...). An exception passed in is kept and
    /// its message becomes the result's message unless one is given.
    /// </summary>
    public class OperationResult
    {
        public OperationResult(OperationStatusTypes operationStatus)
            : this(operationStatus, string.Empty, null)
        {
        }

        public OperationResult(OperationStatusTypes operationStatus, string message)
            : this(operationStatus, message, null)
        {
        }

        public OperationResult(OperationStatusTypes operationStatus, string message, Exception exceptionObject)
        {
            this.OperationStatus = operationStatus;
            this.Message = message ?? string.Empty;
            this.ExceptionObject = exceptionObject;
        }

        public OperationResult(OperationStatusTypes operationStatus, Exception exceptionObject)
            : this(operationStatus, exceptionObject == null ? string.Empty : exceptionObject.Message, exceptionObject)
        {
        }

        public OperationResult(OperationStatusTypes operationStatus, object tag)
            : this(operationStatus, tag, null)
        {
        }

        public OperationResult(OperationStatusTypes operationStatus, object tag, Exception exceptionObject)
            : this(operationStatus, exceptionObject == null ? string.Empty : exceptionObject.Message, exceptionObject)
        {
            this.Tag = tag;
        }

        public OperationStatusTypes OperationStatus { get; private set; }

        public string Message { get; set; }

        public Exception ExceptionObject { get; private set; }

        public object Tag { get; private set; }
    }
}
