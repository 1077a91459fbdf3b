/*
 * Declares the tables in a Word range as an embedded COM interface, enumerable and counted by
 * dispatch, and Range.Tables returns it.
 */
namespace Microsoft.Office.Interop.Word
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Reflection;

    [ComImport, Guid("0002094D-0000-0000-C000-000000000046"), TypeIdentifier]
    public partial interface Tables : IEnumerable
    {
        [DispId(2)]
        int Count { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)] get; }
    }
}
