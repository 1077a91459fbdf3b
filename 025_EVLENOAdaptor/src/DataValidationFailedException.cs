/*
 * Declares two exception types, each built only from a message and an inner exception, which are
 * passed unchanged to the base Exception.
 */
using System;

namespace EVLENO.Adaptor
{
    public class ConnectionClosedException : Exception
    {
        /// <summary>
        /// This is the only constructor, so callers must pass an inner-exception argument, though
        /// null is accepted by the base constructor.
        /// </summary>
        public ConnectionClosedException(string message, Exception exception) : base(message, exception)
        {
        }
    }
    
    public class DataValidationFailedException : Exception
    {
        public DataValidationFailedException(string message, Exception exception) : base(message, exception)
        {
        }
    }
}
