/*
 * Defines an abstract exception base that carries only a message, plus two concrete message-only
 * subclasses, so callers can catch both through the base type.
 */
using System;

namespace SmartOffice.Word.TemplateLibrary
{
    public abstract class SmartOfficeException : Exception
    {
        /// <summary>
        /// Protected so that only subclasses can create it.
        /// </summary>
        protected SmartOfficeException(string msg) : base(msg)
        {
        }
    }

    public class MultipleGroupException : SmartOfficeException
    {
        public MultipleGroupException(string msg) : base(msg)
        {
        }
    }

    public class NoSmartDataExecption : SmartOfficeException
    {
        public NoSmartDataExecption(string msg) : base(msg)
        {
        }
    }
}
