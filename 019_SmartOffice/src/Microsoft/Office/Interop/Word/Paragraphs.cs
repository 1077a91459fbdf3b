/*
 * Declares the paragraph collection of a document or range as an embedded COM interface, with add,
 * count, last-item and indexed access through dispatch.
 */
namespace Microsoft.Office.Interop.Word
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Reflection;

    [ComImport, Guid("00020958-0000-0000-C000-000000000046"), TypeIdentifier]
    public partial interface Paragraphs : IEnumerable
    {
        /// <summary>
        /// The optional Range is passed by ref as a VARIANT, and Missing.Value omits it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(5)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Microsoft.Office.Interop.Word.Paragraph Add([In, Optional, MarshalAs(UnmanagedType.Struct)] ref object Range);

        /// <summary>
        /// Also the index of the last paragraph.
        /// </summary>
        [DispId(2)]
        int Count { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)] get; }

        /// <summary>
        /// Same as indexing with Count.
        /// </summary>
        [DispId(4)]
        Microsoft.Office.Interop.Word.Paragraph Last { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(4)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// Word collections are indexed from 1, so valid indexes run from 1 to Count.
        /// </summary>
        [DispId(0)]
        Microsoft.Office.Interop.Word.Paragraph this[[In] int Index] { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
