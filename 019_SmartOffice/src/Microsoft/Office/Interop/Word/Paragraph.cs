/*
 * Declares a Word paragraph as an embedded COM interface that yields its text range and steps back
 * to earlier paragraphs.
 */
namespace Microsoft.Office.Interop.Word
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Reflection;

    [ComImport, Guid("00020957-0000-0000-C000-000000000046"), TypeIdentifier, DefaultMember("Range")]
    public partial interface Paragraph
    {
        /// <summary>
        /// Dispatch ID 0 makes this the default value.
        /// </summary>
        [DispId(0)]
        Microsoft.Office.Interop.Word.Range Range { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// Count is an optional ref VARIANT, and omitting it with Missing.Value steps back one
        /// paragraph.
        /// </summary>
        [DispId(0x145), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Microsoft.Office.Interop.Word.Paragraph Previous([In, Optional, MarshalAs(UnmanagedType.Struct)] ref object Count);
    }
}
