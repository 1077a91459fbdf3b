/*
 * Declares Word's current selection as an embedded COM interface: its text, the range it covers
 * and its document, plus moving it with GoTo or EndKey and clearing its formatting. Every optional
 * argument is a ref VARIANT, so callers pass Missing.Value for any they omit.
 */
namespace Microsoft.Office.Interop.Word
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Reflection;

    [ComImport, Guid("00020975-0000-0000-C000-000000000046"), TypeIdentifier, DefaultMember("Text")]
    public partial interface Selection
    {
        /// <summary>
        /// Default value member, and setting it replaces the selected text.
        /// </summary>
        [DispId(0000000000)]
        string Text { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        [DispId(0x190)]
        Microsoft.Office.Interop.Word.Range Range { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x190)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(0x3eb)]
        Microsoft.Office.Interop.Word.Document Document { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x3eb)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// Moves the selection and also returns the target as a Range.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xad)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Microsoft.Office.Interop.Word.Range GoTo([In, Optional, MarshalAs(UnmanagedType.Struct)] ref object What, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object Which, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object Count, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object Name);
        /// <summary>
        /// Returns the number of characters the selection moved, which is 0 when it is already at
        /// the end.
        /// </summary>
        [DispId(0x1f9), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        int EndKey([In, Optional, MarshalAs(UnmanagedType.Struct)] ref object Unit, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object Extend);
        /// <summary>
        /// Removes text and paragraph formatting from the selection.
        /// </summary>
        [DispId(0x3f1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ClearFormatting();
    }
}
