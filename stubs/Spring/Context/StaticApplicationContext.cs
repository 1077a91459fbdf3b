// Stands in for Spring.NET's Spring.Context.Support.StaticApplicationContext: objects registered
// in code by name, each lookup making a new instance of the registered type.
using System;
using System.Collections.Generic;
using Spring.Objects.Factory;

namespace Spring.Context.Support
{
    public class StaticApplicationContext : IApplicationContext
    {
        private readonly Dictionary<string, Type> _prototypes = new Dictionary<string, Type>();

        public void RegisterPrototype(string name, Type type)
        {
            lock (_prototypes)
            {
                _prototypes[name] = type;
            }
        }

        public object CreateObject(string name, Type requiredType, object[] arguments)
        {
            Type type;
            lock (_prototypes)
            {
                if (!_prototypes.TryGetValue(name, out type))
                {
                    throw new NoSuchObjectDefinitionException(name);
                }
            }
            if (requiredType != null && !requiredType.IsAssignableFrom(type))
            {
                throw new InvalidCastException("Object '" + name + "' is not of type " + requiredType.FullName);
            }
            return Activator.CreateInstance(type, arguments ?? new object[0]);
        }
    }
}
