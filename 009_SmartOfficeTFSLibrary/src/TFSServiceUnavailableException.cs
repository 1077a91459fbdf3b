/*
 * Wraps a caught exception, reusing its message and keeping it as InnerException.
 */
using System;

namespace SmartOffice.TFSLibrary
{
    public class TFSServiceUnavailableException : Exception
    {
        public TFSServiceUnavailableException(Exception exception)
            : base(exception.Message, exception)
        {
        }
    }
}
