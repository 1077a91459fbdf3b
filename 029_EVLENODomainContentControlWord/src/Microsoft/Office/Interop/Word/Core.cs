/*
 * Declares local copies of Word's COM automation types: two list enums and the XMLMapping and
 * _Document interfaces, each with a few members. The TypeIdentifier attributes let the runtime
 * treat each declaration as equivalent to the same-named Word type, so objects handed back by Word
 * can be cast to them. No member has a body; each call is forwarded to Word through COM interop,
 * and DispId gives the dispatch member number. The enum members take the implicit values 0, 1, 2
 * and so on, which reach Word unchanged, so inserting or reordering members changes what Word
 * receives.
 */
using Microsoft.Office.Core;
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    ///    The list applies to the whole list, or from the specified list apply range onward.Optional.
    /// </summary>
    [Guid("54679592-3E68-3EC3-93E5-22564D0388E7")]
    [TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.WdListApplyTo")]
    public enum WdListApplyTo
    {
        /// <summary>The entire List.</summary>
        wdListApplyToWholeList,
        /// <summary>From This Point Forward.</summary>
        wdListApplyToThisPointForward,
        /// <summary>The current selection.</summary>
        wdListApplyToSelection,
    }

    /// <summary>
    /// Specifies a list type.
    /// </summary>
    [Guid("BFB32608-3F71-3941-964A-959AD6D57A8A")]
    [TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.WdListType")]
    public enum WdListType
    {
        /// <summary>
        /// A list with no bullets and no numbering.
        /// </summary>
        wdListNoNumbering,
        /// <summary>
        /// A list made of ListNum fields only.
        /// </summary>
        wdListListNumOnly,
        /// <summary>
        /// A bulleted list.
        /// </summary>
        wdListBullet,
        /// <summary>
        /// A list numbered with arabic numbering (1, 2, 3, ...)
        /// </summary>
        wdListSimpleNumbering,
        /// <summary>
        /// A list using the default outline numbering scheme.
        /// </summary>
        wdListOutlineNumbering,
        /// <summary>
        /// A mixed numbered list
        /// </summary>
        wdListMixedNumbering,
        /// <summary>
        /// A bulleted list with images applied
        /// </summary>
        wdListPictureBullet,
    }

    [ComImport]
    [DefaultMember("IsMapped")]
    [Guid("0C1FABE7-F737-406F-9CA3-B07661F9D1A2")]
    [TypeIdentifier]
    public partial interface XMLMapping
    {
        /// <summary>
        /// DispId 0 matches the DefaultMember attribute, so late-bound code that reads the mapping
        /// object as a value gets this flag.
        /// </summary>
        [DispId(0)]
        bool IsMapped { [DispId(0)] [MethodImpl(MethodImplOptions.InternalCall)] get; }

        /// <summary>
        /// The node comes back as a COM interface pointer wrapped for managed use.
        /// </summary>
        [DispId(2)]
        CustomXMLNode CustomXMLNode { [DispId(2)] [MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// Only XPath is required; PrefixMapping and Source take their declared defaults when
        /// omitted, and both strings cross to Word as BSTRs.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        bool SetMapping([In][MarshalAs(UnmanagedType.BStr)] string XPath, [In][MarshalAs(UnmanagedType.BStr)] string PrefixMapping = "", [In][MarshalAs(UnmanagedType.Interface)] CustomXMLPart Source = null);

        /// <summary>
        /// A failing HRESULT from this void call surfaces as a COMException, not as a return value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        void Delete();

        /// <summary>
        /// Only a getter is declared, so this interface cannot assign the path directly.
        /// </summary>
        [DispId(6)]
        string XPath { [DispId(6)] [MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; }
    }
    [ComImport]
    [DefaultMember("Name")]
    [Guid("0002096B-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    public partial interface _Document
    {
        /// <summary>
        /// Name has DispId 0 and is the DefaultMember, so late-bound callers that use the document
        /// object as a value get its name.
        /// </summary>
        [DispId(0)]
        string Name
        {
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return:MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// Returns the owning application as a COM interface pointer.
        /// </summary>
        [DispId(1000)]
        Application Application
        {
            [DispId(1000)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// Getter only; the BSTR from Word is marshaled into a managed string.
        /// </summary>
        [DispId(3)]
        string Path
        {
            [DispId(3)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// The only property on _Document with a setter; the assigned object is passed into Word as
        /// a COM interface pointer.
        /// </summary>
        [DispId(1101)]
        PageSetup PageSetup
        {
            [DispId(1101)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [DispId(1101)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: MarshalAs(UnmanagedType.Interface)]
            [param: In]
            set;
        }

        [DispId(61)]
        Hyperlinks Hyperlinks
        {
            [DispId(61)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(100)]
        bool FormsDesign
        {
            [DispId(100)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        /// <summary>
        /// Start and End are VARIANTs passed by reference; because they are Optional, callers can
        /// omit them or pass Type.Missing.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2000)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Range Range([In][Optional][MarshalAs(UnmanagedType.Struct)] ref object Start, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object End);

        /// <summary>
        /// Returns nothing, so read FormsDesign afterwards to learn the resulting state.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(144)]
        void ToggleFormsDesign();

        /// <summary>
        /// Returns the document's content control collection as a COM interface pointer.
        /// </summary>
        [DispId(508)]
        ContentControls ContentControls
        {
            [DispId(508)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// A plain int from Word, not an enum, so callers compare it against Word's numeric mode
        /// values themselves.
        /// </summary>
        [DispId(567)]
        int CompatibilityMode
        {
            [DispId(567)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
    }
}
