/*
 * Declares the COM-imported Word undo-record interface. It lets callers group edits under one
 * named custom undo entry: StartCustomRecord opens the entry and EndCustomRecord closes it, while
 * the two read-only properties report whether recording is active and at what nesting level.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
  [Guid("E598E358-2852-42D4-8775-160BD91B7244")]
  [ComImport]
  [TypeIdentifier]
  public interface UndoRecord
  {
    [DispId(1)]
    [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
    void StartCustomRecord([In, MarshalAs(UnmanagedType.BStr)] string Name = "");

    [DispId(2)]
    [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
    void EndCustomRecord();

    [DispId(3)]
    bool IsRecordingCustomRecord { [DispId(3), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), SpecialName] get; }

    [DispId(5)]
    int CustomRecordLevel { [DispId(5), SpecialName, MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] get; }
  }
}
