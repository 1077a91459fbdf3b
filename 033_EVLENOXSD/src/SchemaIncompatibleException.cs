/*
 * Defines an exception type that only passes its message to the base Exception.
 */
using System;

namespace EVLENO.XSD
{
    public class SchemaIncompatibleException : Exception
    {
        public SchemaIncompatibleException(string exception) : base(exception)
        {
        }
    }
}
