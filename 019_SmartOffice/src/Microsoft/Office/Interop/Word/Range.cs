/*
 * Declares a Word text range as an embedded COM interface: a span of a document whose text and end
 * can be read or set, that leads to the paragraphs, lists, shapes, tables and content controls it
 * holds, and that can insert a paragraph or XML and become the selection. Each member is called by
 * dispatch ID, and each object it returns is itself a COM interface.
 */
namespace Microsoft.Office.Interop.Word
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Reflection;

    [ComImport, Guid("0002095E-0000-0000-C000-000000000046"), TypeIdentifier, DefaultMember("Text")]
    public partial interface Range
    {
        /// <summary>
        /// Dispatch ID 0 makes Text the default value, and setting it replaces the range's content.
        /// </summary>
        [DispId(0000000000)]
        string Text { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0)] [param: MarshalAs(UnmanagedType.BStr), In] set; }

        /// <summary>
        /// Setting End moves only the range's end position, so a caller can grow or shrink the
        /// span.
        /// </summary>
        [DispId(0x00000004)]
        int End { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(4)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(4)] [param: In] set; }

        [DispId(0x000003e8)]
        Microsoft.Office.Interop.Word.Application Application { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x3e8)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(0x1a8)]
        Microsoft.Office.Interop.Word.ContentControls ContentControls { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x1a8)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(0x199)]
        Microsoft.Office.Interop.Word.Document Document { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x199)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// List formatting of the paragraphs in this range.
        /// </summary>
        [DispId(0x44)]
        Microsoft.Office.Interop.Word.ListFormat ListFormat { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x44)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(0x3b)]
        Microsoft.Office.Interop.Word.Paragraphs Paragraphs { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x3b)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// Floating shapes anchored in the range, while InlineShapes counts those set in the text.
        /// </summary>
        [DispId(0x137)]
        Microsoft.Office.Interop.Word.ShapeRange ShapeRange { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x137)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(0x13f)]
        Microsoft.Office.Interop.Word.InlineShapes InlineShapes { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x13f)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(0x32)]
        Microsoft.Office.Interop.Word.Tables Tables { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x32)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// Adds a paragraph mark at the end of the range, and Word extends the range to include the
        /// new paragraph.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xa1)]
        void InsertParagraphAfter();
        /// <summary>
        /// XML is marshalled as a BSTR, and the optional Transform is a ref VARIANT that
        /// Missing.Value leaves out.
        /// </summary>
        [DispId(0x1a0), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void InsertXML([In, MarshalAs(UnmanagedType.BStr)] string XML, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object Transform);
        /// <summary>
        /// Makes this range the application's current selection.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xffff)]
        void Select();
    }
}
