/*
 * Extends the partial Word document COM interface with WordOpenXML, a read-only property fetched
 * by dispatch ID 542 as a BSTR string.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
  public partial interface _Document
  {
    [DispId(542)]
    string WordOpenXML { [DispId(542), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), SpecialName] [return: MarshalAs(UnmanagedType.BStr)] get; }
  }
}
