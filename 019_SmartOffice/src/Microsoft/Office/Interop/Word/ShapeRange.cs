/*
 * Declares a set of Word shapes as an embedded COM interface that can be enumerated and counted by
 * dispatch.
 */
namespace Microsoft.Office.Interop.Word
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Reflection;

    /// <summary>
    /// Item is the default member for late-bound indexing.
    /// </summary>
    [DefaultMember("Item"), Guid("000209B5-0000-0000-C000-000000000046"), TypeIdentifier, ComImport]
    public interface ShapeRange : IEnumerable
    {
        [DispId(2)]
        int Count { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)] get; }
    }
}
