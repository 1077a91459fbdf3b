using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
  [DefaultMember("Name")]
  [Guid("0002096B-0000-0000-C000-000000000046")]
  [ComImport]
  [TypeIdentifier]
  public interface _Document
  {
    /// <summary>
    /// Only the members declared here can be called; each DispId must equal Word's for the call to
    /// reach the intended member.
    /// </summary>
    [DispId(0)]
    string Name { [DispId(0), SpecialName, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; }

    [DispId(1)]
    Application Application { [DispId(1), SpecialName, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; }

    [DispId(100)]
    bool FormsDesign { [DispId(100), SpecialName, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }

    /// <summary>
    /// Both arguments are optional by-ref objects; passing Type.Missing for both gives a range over
    /// the whole document.
    /// </summary>
    [DispId(2000)]
    [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
    [return: MarshalAs(UnmanagedType.Interface)]
    Range Range([Optional, In, MarshalAs(UnmanagedType.Struct)] ref object Start, [Optional, In, MarshalAs(UnmanagedType.Struct)] ref object End);

    [DispId(144)]
    [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
    void ToggleFormsDesign();

    [DispId(542)]
    string WordOpenXML { [DispId(542), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), SpecialName] [return: MarshalAs(UnmanagedType.BStr)] get; }
  }
}
