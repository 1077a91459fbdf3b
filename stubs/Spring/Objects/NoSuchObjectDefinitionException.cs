// Stands in for Spring.NET's Spring.Objects.Factory.NoSuchObjectDefinitionException: a lookup of a
// name that no object is registered under.
using System;

namespace Spring.Objects.Factory
{
    public class NoSuchObjectDefinitionException : Exception
    {
        public NoSuchObjectDefinitionException(string name)
            : base("No object named '" + name + "' is defined")
        {
            ObjectName = name;
        }

        public string ObjectName { get; private set; }
    }
}
