/*
 * Declares Word's inline-shape collection as an embedded COM interface; callers enumerate it
 * through IEnumerable or read its Count via dispatch.
 */
namespace Microsoft.Office.Interop.Word
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Reflection;

    [ComImport, Guid("000209A9-0000-0000-C000-000000000046"), TypeIdentifier]
    public partial interface InlineShapes : IEnumerable
    {
        [DispId(1)]
        int Count { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)] get; }
    }
}
