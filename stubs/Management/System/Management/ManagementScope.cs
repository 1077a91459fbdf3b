// Stands in for System.Management's ManagementScope, ManagementPath and ObjectGetOptions (WMI): the
// scope and path the licence code names (\\<this machine>\root\cimv2, Win32_BaseBoard.Tag="Base Board").
// Only this machine's root\cimv2 namespace is served (Cimv2.cs).
using System;
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementScope
    {
        private readonly string _path;

        public ManagementScope(string path)
        {
            _path = path;
        }

        /// <summary>Connects to \\server\namespace: the server must be this machine, the namespace root\cimv2.</summary>
        public void Connect()
        {
            var parts = _path.TrimStart('\\').Split(new[] { '\\' }, 2);
            var server = parts[0];
            if (server != "." && !server.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase) && !server.Equals("localhost", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("The RPC server is unavailable: only this machine's WMI is served, not " + server);
            if (parts.Length < 2 || !parts[1].Equals(@"root\cimv2", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Invalid namespace " + _path);
        }
    }

    /// <summary>An object path: Class or Class.Key="value",Key2="value".</summary>
    public class ManagementPath
    {
        public ManagementPath(string path)
        {
            var dot = path.IndexOf('.');
            ClassName = dot < 0 ? path : path.Substring(0, dot);
            Keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (dot < 0)
                return;
            foreach (var pair in path.Substring(dot + 1).Split(','))
            {
                var equals = pair.IndexOf('=');
                Keys[pair.Substring(0, equals).Trim()] = pair.Substring(equals + 1).Trim().Trim('"');
            }
        }

        internal string ClassName { get; }

        internal Dictionary<string, string> Keys { get; }
    }

    public class ObjectGetOptions
    {
    }
}
