/*
 * Declares a COM interface for Office language settings and two enums. Each carries
 * TypeIdentifier, so the runtime matches it to an equivalent type by its GUID, or by scope and
 * name, rather than by the assembly that defines it. LanguageSettings exposes a read-only indexer
 * keyed by MsoAppLanguageID and dispatched through DispId 1.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

namespace Microsoft.Office.Core
{
    [TypeIdentifier, Guid("000C0353-0000-0000-C000-000000000046")]
    [ComImport()]
    public interface LanguageSettings : _IMsoDispObj
    {
        [IndexerName("LanguageID")]
        [DispId(1)]
        int this[[In] MsoAppLanguageID Id]
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(1)]
            get;
        }
    }

    [TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.MsoAppLanguageID")]
    public enum MsoAppLanguageID
    {
        msoLanguageIDInstall = 1,
        msoLanguageIDUI = 2,
        msoLanguageIDHelp = 3,
        msoLanguageIDExeMode = 4,
        msoLanguageIDUIPrevious = 5
    }

    /// <summary>
    /// Values are implicit: Regular is 0 and Large is 1. OfficeRibbonUtility chooses Large only for
    /// a large size and Regular for every other size.
    /// </summary>
    [TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.RibbonControlSize")]
    public enum RibbonControlSize
    {
        RibbonControlSizeRegular,
        RibbonControlSizeLarge
    }
}
