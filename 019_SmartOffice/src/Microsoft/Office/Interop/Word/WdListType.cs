/*
 * Embedded Word interop enum that classifies a list's numbering style; members take implicit
 * values 0 (no numbering) through 6 (picture bullet) in declaration order.
 */
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
  [Guid("BFB32608-3F71-3941-964A-959AD6D57A8A")]
  [ComVisible(true)]
  [TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.WdListType")]
  public enum WdListType
  {
    wdListNoNumbering,
    wdListListNumOnly,
    wdListBullet,
    wdListSimpleNumbering,
    wdListOutlineNumbering,
    wdListMixedNumbering,
    wdListPictureBullet,
  }
}
