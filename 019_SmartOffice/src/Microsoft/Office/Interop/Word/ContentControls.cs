/*
 * Declares Word's content-control collection as an embedded COM interface whose count is read
 * through dispatch.
 */
namespace Microsoft.Office.Interop.Word
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Reflection;

    [ComImport, Guid("804CD967-F83B-432D-9446-C61A45CFEFF0"), TypeIdentifier, DefaultMember("Item")]
    public interface ContentControls : IEnumerable
    {
        /// <summary>
        /// Number of content controls in the range that Range.ContentControls was read from.
        /// </summary>
        [DispId(0x67)]
        int Count { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x67)] get; }
    }
}
