using System;

namespace EVLENO.Utility
{
    /// <summary>
    /// Thrown when the Word document a call works on has been closed under it.
    /// </summary>
    public class DocumentClosedException : Exception
    {
        public DocumentClosedException(Exception innerException)
            : base("The document has been closed.", innerException)
        {
        }
    }
}
