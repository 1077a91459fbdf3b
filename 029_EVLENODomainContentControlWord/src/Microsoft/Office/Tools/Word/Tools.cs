/*
 * Declares the Word host-control interfaces used to reach a document's managed control collection
 * and to wrap native content controls, including picture controls that expose an Image and a
 * Range. ControlCollection is where native Interop content controls are added under a name and
 * later looked up, tested or removed.
 */
using Microsoft.Office.Interop.Word;
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Microsoft.Office.Tools.Word
{
    [ComImport]
    [Guid("bf1b29c2-9873-41b7-9b45-f22c50432bb1")]
    [TypeIdentifier]
    public interface Document : IBindableComponent, IComponent, IDisposable, ISupportInitialize
    {
        ControlCollection Controls { get; }
    }

    [ComImport]
    [Guid("E1180F09-B903-4D03-8D30-2845219AEE2C")]
    [TypeIdentifier]
    public interface ControlCollection : IEnumerable
    {
        /// <summary>
        /// Takes a native Interop content control plus a name and returns a picture wrapper that is
        /// then reachable by that name.
        /// </summary>
        PictureContentControl AddPictureContentControl(Microsoft.Office.Interop.Word.ContentControl contentControl, string name);
        ContentControl AddContentControl(Microsoft.Office.Interop.Word.ContentControl contentControl, string name);
        /// <summary>
        /// Both indexers return object, so callers must cast the result to the wrapper type they
        /// expect.
        /// </summary>
        object this[string name] { get; }
        object this[object control] { get; }
        bool Contains(string name);
        void Remove(object control);
    }

    [ComImport]
    [Guid("6E36F826-A7DA-441D-87E3-2D7BE852867E")]
    [TypeIdentifier]
    public partial interface ContentControlBase : IBindableComponent, IComponent, IDisposable, ISupportInitialize
    {
        string ID { get; }
    }

    [ComImport]
    [Guid("51d2a6a8-eb22-448f-b239-2e8a3b86ea3e")]
    [TypeIdentifier]
    public interface PictureContentControl : ContentControlBase, IBindableComponent, IComponent, IDisposable, ISupportInitialize
    {
        Image Image { get; set; }
        /// <summary>
        /// This is the Interop Word Range, not a Tools type.
        /// </summary>
        Microsoft.Office.Interop.Word.Range Range { get; }
    }
}
