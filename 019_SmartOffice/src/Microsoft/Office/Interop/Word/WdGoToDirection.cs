/*
 * Embedded Word interop enum of go-to directions in which several names share a value: First and
 * Absolute are both 1, and Next and Relative are both 2.
 */
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
  [Guid("A1D2A478-67C7-3491-9E7E-64C6E8D43738")]
  [ComVisible(true)]
  [TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.WdGoToDirection")]
  public enum WdGoToDirection
  {
    wdGoToFirst = 1,
    wdGoToLast = -1, // 0xFFFFFFFF
    wdGoToNext = 2,
    wdGoToRelative = 2,
    wdGoToPrevious = 3,
    wdGoToAbsolute = 1,
  }
}
