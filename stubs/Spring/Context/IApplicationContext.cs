// Stands in for Spring.NET's Spring.Context.IApplicationContext: the object lookup by name that
// NTemplate's Engine calls.
using System;

namespace Spring.Context
{
    public interface IApplicationContext
    {
        /// <summary>
        /// Creates the object registered under the name, built with the given constructor
        /// arguments (none when null); a required type, when given, must be met.
        /// </summary>
        object CreateObject(string name, Type requiredType, object[] arguments);
    }
}
