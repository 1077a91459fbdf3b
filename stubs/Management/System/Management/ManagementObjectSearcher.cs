// Stands in for System.Management's ManagementObjectSearcher and ManagementObjectCollection (WMI): a WQL
// "SELECT <properties>|* FROM <class>" over this machine's root\cimv2 classes (Cimv2.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private readonly string _query;

        public ManagementObjectSearcher(string queryString)
        {
            _query = queryString;
        }

        /// <summary>The class's instances, each with the selected properties (all for *).</summary>
        public ManagementObjectCollection Get()
        {
            var match = Regex.Match(_query, @"^\s*SELECT\s+(.+?)\s+FROM\s+(\w+)\s*$", RegexOptions.IgnoreCase);
            if (!match.Success)
                throw new NotSupportedException("Invalid query: " + _query);
            var selected = match.Groups[1].Value.Split(',').Select(name => name.Trim()).ToList();
            var instances = Cimv2.Instances(match.Groups[2].Value).Select(properties => new ManagementObject(selected.Contains("*")
                ? properties
                : selected.ToDictionary(name => name, name => properties.ContainsKey(name) ? properties[name] : throw new NotSupportedException("Invalid query: no property " + name), StringComparer.OrdinalIgnoreCase)));
            return new ManagementObjectCollection(instances.ToList());
        }
    }

    public class ManagementObjectCollection : IEnumerable<ManagementBaseObject>, IDisposable
    {
        private readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            _objects = objects;
        }

        public IEnumerator<ManagementBaseObject> GetEnumerator()
        {
            return _objects.Cast<ManagementBaseObject>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
        }
    }
}
