// Stands in for System.Management's ManagementBaseObject, ManagementObject, PropertyData and
// PropertyDataCollection (WMI): an instance of a WMI class as its property values, read from this
// machine (Cimv2.cs).
using System;
using System.Collections.Generic;
using System.Linq;

namespace System.Management
{
    public class ManagementBaseObject
    {
        internal ManagementBaseObject(IDictionary<string, object> properties)
        {
            Properties = new PropertyDataCollection(properties);
        }

        public PropertyDataCollection Properties { get; }

        public object this[string propertyName] => Properties[propertyName].Value;

        public object GetPropertyValue(string propertyName)
        {
            return Properties[propertyName].Value;
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(IDictionary<string, object> properties) : base(properties)
        {
        }

        /// <summary>The instance the path names: the one of its class whose key properties have the path's values.</summary>
        public ManagementObject(ManagementScope scope, ManagementPath path, ObjectGetOptions options) : base(Find(scope, path))
        {
        }

        private static IDictionary<string, object> Find(ManagementScope scope, ManagementPath path)
        {
            scope.Connect();
            var instance = Cimv2.Instances(path.ClassName).FirstOrDefault(properties => path.Keys.All(key => properties.ContainsKey(key.Key) && Convert.ToString(properties[key.Key]) == key.Value));
            if (instance == null)
                throw new InvalidOperationException("Not found: " + path.ClassName + " " + string.Join(",", path.Keys.Select(key => key.Key + "=" + key.Value)));
            return instance;
        }
    }

    public class PropertyData
    {
        internal PropertyData(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    public class PropertyDataCollection
    {
        private readonly IDictionary<string, object> _properties;

        internal PropertyDataCollection(IDictionary<string, object> properties)
        {
            _properties = properties;
        }

        public PropertyData this[string propertyName]
        {
            get
            {
                object value;
                if (!_properties.TryGetValue(propertyName, out value))
                    throw new InvalidOperationException("Not found: property " + propertyName);
                return new PropertyData(value);
            }
        }
    }
}
