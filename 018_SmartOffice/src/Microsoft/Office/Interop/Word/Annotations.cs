/*
 * Declares COM interop members for Word content controls: a content control's enclosing parent
 * control, and a collection exposing a count and an indexer. Each accessor carries a DispId and a
 * runtime-implemented getter, so every call is dispatched through COM.
 */
namespace Microsoft.Office.Interop.Word
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    public partial interface ContentControl
    {
        [DispId(0x10)]
        ContentControl ParentContentControl { [DispId(0x10)][return: MarshalAs(UnmanagedType.Interface)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
    }

    [TypeIdentifier, Guid("804CD967-F83B-432D-9446-C61A45CFEFF0"), ComImport]
    public partial interface ContentControls : System.Collections.IEnumerable
    {
        [DispId(0x67)]
        int Count { [DispId(0x67)][MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
        /// <summary>
        /// The index is marshalled as a VARIANT, so the caller can pass either a position or a key
        /// object.
        /// </summary>
        [DispId(0)]
        ContentControl this[[MarshalAs(UnmanagedType.Struct), In] object Index] { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), DispId(0)][return: MarshalAs(UnmanagedType.Interface)] get; }
    }

}
