/*
 * Declares a range's list formatting in Word as an embedded COM interface, to read or change the
 * list level, read the list type, and apply bullets or a list template.
 */
namespace Microsoft.Office.Interop.Word
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("000209C0-0000-0000-C000-000000000046"), TypeIdentifier]
    public partial interface ListFormat
    {
        /// <summary>
        /// Settable, so a caller can change the nesting level of list paragraphs in place.
        /// </summary>
        [DispId(0x44)]
        int ListLevelNumber { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x44)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x44)] [param: In] set; }
        [DispId(0x4a)]
        WdListType ListType { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x4a)] get; }

        /// <summary>
        /// Every optional argument is a ref VARIANT, and passing Missing.Value lets Word use its
        /// default.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0xd4)]
        void ApplyBulletDefault([In, Optional, MarshalAs(UnmanagedType.Struct)] ref object DefaultListBehavior);
        /// <summary>
        /// The template goes in as an interface pointer, and the four optional settings follow the
        /// same ref-VARIANT rule as ApplyBulletDefault.
        /// </summary>
        [DispId(0xd8), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ApplyListTemplateWithLevel([In, MarshalAs(UnmanagedType.Interface)] Microsoft.Office.Interop.Word.ListTemplate ListTemplate, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object ContinuePreviousList, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object ApplyTo, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object DefaultListBehavior, [In, Optional, MarshalAs(UnmanagedType.Struct)] ref object ApplyLevel);
    }
}
