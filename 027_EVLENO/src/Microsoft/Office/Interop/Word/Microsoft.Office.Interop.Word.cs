/*
 * Declares Word event-handler delegates and a ContentControl COM interface, each tagged with
 * TypeIdentifier so the runtime treats it as equivalent to Word's type with the same scope and
 * name or GUID. The delegates fix the signatures Word calls back with for document open, new,
 * before-save and before-close, window activation, selection change, protected-view activation and
 * content-control addition. ContentControl is ComImport, so none of its members has a managed
 * body. Every accessor is marked InternalCall with Runtime code type and is routed through the
 * DispId on it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// Cancel is marked In and Out and passed by reference, so a value the handler assigns to it is
    /// marshaled back to the caller of the event.
    /// </summary>
    [TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.ApplicationEvents4_DocumentBeforeCloseEventHandler")]
    public delegate void ApplicationEvents4_DocumentBeforeCloseEventHandler([In, MarshalAs(UnmanagedType.Interface)] Document Doc, [In, Out] ref bool Cancel);

    /// <summary>
    /// SaveAsUI is passed by reference but marked In only, so it is copied into the handler and not
    /// back. Cancel is marked In and Out and is copied back.
    /// </summary>
    [TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.ApplicationEvents4_DocumentBeforeSaveEventHandler")]
    public delegate void ApplicationEvents4_DocumentBeforeSaveEventHandler([In, MarshalAs(UnmanagedType.Interface)] Document Doc, [In] ref bool SaveAsUI, [In, Out] ref bool Cancel);

    [TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.ApplicationEvents4_DocumentOpenEventHandler")]
    public delegate void ApplicationEvents4_DocumentOpenEventHandler([In, MarshalAs(UnmanagedType.Interface)] Document Doc);

    [TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.ApplicationEvents4_NewDocumentEventHandler")]
    public delegate void ApplicationEvents4_NewDocumentEventHandler([In, MarshalAs(UnmanagedType.Interface)] Document Doc);

    [TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.ApplicationEvents4_ProtectedViewWindowActivateEventHandler")]
    public delegate void ApplicationEvents4_ProtectedViewWindowActivateEventHandler([In, MarshalAs(UnmanagedType.Interface)] ProtectedViewWindow PvWindow);

    [TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.ApplicationEvents4_WindowActivateEventHandler")]
    public delegate void ApplicationEvents4_WindowActivateEventHandler([In, MarshalAs(UnmanagedType.Interface)] Document Doc, [In, MarshalAs(UnmanagedType.Interface)] Window Wn);

    [TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.ApplicationEvents4_WindowDeactivateEventHandler")]
    public delegate void ApplicationEvents4_WindowDeactivateEventHandler([In, MarshalAs(UnmanagedType.Interface)] Document Doc, [In, MarshalAs(UnmanagedType.Interface)] Window Wn);

    [TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.ApplicationEvents4_WindowSelectionChangeEventHandler")]
    public delegate void ApplicationEvents4_WindowSelectionChangeEventHandler([In, MarshalAs(UnmanagedType.Interface)] Selection Sel);

    /// <summary>
    /// NewContentControl is marshaled as a COM interface, so the handler receives it typed as the
    /// ContentControl interface declared below.
    /// </summary>
    [TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.DocumentEvents2_ContentControlAfterAddEventHandler")]
    public delegate void DocumentEvents2_ContentControlAfterAddEventHandler([In, MarshalAs(UnmanagedType.Interface)] ContentControl NewContentControl, [In] bool InUndoRedo);

    [TypeIdentifier, Guid("EE95AFE3-3026-4172-B078-0E79DAB5CC3D")]
    [ComImport()]
    public partial interface ContentControl
    {
        /// <summary>
        /// Only a getter is declared, so Range is read-only. The returned COM interface pointer is
        /// marshaled as a Range interface.
        /// </summary>
        [DispId(1)]
        Microsoft.Office.Interop.Word.Range Range
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(4)]
        Microsoft.Office.Interop.Word.XMLMapping XMLMapping
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(4)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// Title declares both a getter and a setter, and strings cross the boundary as BSTRs in
        /// each direction.
        /// </summary>
        [DispId(12)]
        string Title
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(12)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            // The setter carries the same DispId 12 as the getter, so both accessors address one
            // dispatch member, one as get and one as put.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(12)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// ID declares only a getter, so callers can read it but never assign it.
        /// </summary>
        [DispId(18)]
        string ID
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(18)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// Tag follows the same pattern as Title: DispId 27 appears on the property and on both
        /// accessors, with BSTR marshaling in and out.
        /// </summary>
        [DispId(27)]
        string Tag
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(27)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(27)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }
}
