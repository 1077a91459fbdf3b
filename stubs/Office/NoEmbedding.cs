// Stands in for System.Runtime.InteropServices.TypeIdentifierAttribute inside the Office namespaces of this
// assembly only. The compiler hides every type that carries the real attribute when it is read from a
// referenced assembly (it takes them for embedded "local" interop types), so the parts could not see the
// linked declarations. A namespace member is found before any using directive, so `[TypeIdentifier]` in the
// linked files binds to this inert attribute and the types stay visible; GUIDs, ComImport and DispIds stay.
using System;

namespace Microsoft.Office.Interop.Word
{
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Enum | AttributeTargets.Struct | AttributeTargets.Delegate)]
    internal sealed class TypeIdentifierAttribute : Attribute
    {
        public TypeIdentifierAttribute() { }
        public TypeIdentifierAttribute(string scope, string identifier) { }
    }
}

namespace Microsoft.Office.Core
{
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Enum | AttributeTargets.Struct | AttributeTargets.Delegate)]
    internal sealed class TypeIdentifierAttribute : Attribute
    {
        public TypeIdentifierAttribute() { }
        public TypeIdentifierAttribute(string scope, string identifier) { }
    }
}

namespace Microsoft.Office.Interop.Outlook
{
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Enum | AttributeTargets.Struct | AttributeTargets.Delegate)]
    internal sealed class TypeIdentifierAttribute : Attribute
    {
        public TypeIdentifierAttribute() { }
        public TypeIdentifierAttribute(string scope, string identifier) { }
    }
}

namespace Microsoft.Office.Tools.Word
{
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Enum | AttributeTargets.Struct | AttributeTargets.Delegate)]
    internal sealed class TypeIdentifierAttribute : Attribute
    {
        public TypeIdentifierAttribute() { }
    }
}
