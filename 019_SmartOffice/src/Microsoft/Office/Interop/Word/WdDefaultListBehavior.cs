/*
 * Embedded Word interop enum that selects which list-formatting behaviour to apply, numbered 0
 * through 2; values cross COM as these integers.
 */
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
  [Guid("D73D319D-BB39-3BFC-BC01-509855F4C15F")]
  [ComVisible(true)]
  [TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.WdDefaultListBehavior")]
  public enum WdDefaultListBehavior
  {
    wdWord8ListBehavior = 0,
    wdWord9ListBehavior = 1,
    wdWord10ListBehavior = 2,
  }
}
