/*
 * Exception type that pairs a message with the exception that caused it.
 */
namespace SmartOffice.TFSLibrary
{
    using System;

    public class InvalidProcessTemplateException : Exception
    {
        /// <summary>
        /// Both arguments go straight to Exception, so the cause is kept as InnerException.
        /// </summary>
        public InvalidProcessTemplateException(string message, Exception exception)
            : base(message, exception)
        {
        }
    }
}
