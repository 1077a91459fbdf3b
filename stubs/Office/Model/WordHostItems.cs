// Stands in for the add-in runtime's Word host items (ApplicationFactory, Microsoft.Office.Tools.Word.Document and
// its Controls, the content-control wrappers): one extended document per in-memory document, whose Controls
// collection wraps its content controls by name. A picture control's Image is kept on the wrapper (the model
// lays out no pictures).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.Office.Tools.Word;
using InteropContentControl = Microsoft.Office.Interop.Word.ContentControl;
using Range = Microsoft.Office.Interop.Word.Range;

namespace Microsoft.Office.Model
{
    public sealed class WordFactory : ApplicationFactory
    {
        private readonly RibbonFactory _ribbonFactory = new RibbonObjectFactory();
        private readonly Dictionary<Interop.Word.Document, VstoDocument> _documents = new Dictionary<Interop.Word.Document, VstoDocument>();

        public RibbonFactory GetRibbonFactory() => _ribbonFactory;

        public Document GetVstoObject(Interop.Word.Document document)
        {
            if (!_documents.TryGetValue(document, out var vsto)) _documents[document] = vsto = new VstoDocument(document);
            return vsto;
        }

        public bool HasVstoObject(Interop.Word.Document document) => _documents.ContainsKey(document);
    }

    public abstract class BindableComponent : Component, IBindableComponent, ISupportInitialize
    {
        private ControlBindingsCollection _bindings;

        public BindingContext BindingContext { get; set; } = new BindingContext();
        public ControlBindingsCollection DataBindings => _bindings ?? (_bindings = new ControlBindingsCollection(this));
        public void BeginInit() { }
        public void EndInit() { }
    }

    public sealed class VstoDocument : BindableComponent, Document
    {
        public VstoDocument(Interop.Word.Document document)
        {
            InnerObject = document;
            Controls = new VstoControls();
        }

        public Interop.Word.Document InnerObject { get; }
        public ControlCollection Controls { get; }
    }

    public sealed class VstoControls : ControlCollection
    {
        private readonly List<KeyValuePair<string, object>> _items = new List<KeyValuePair<string, object>>();

        public PictureContentControl AddPictureContentControl(InteropContentControl contentControl, string name) => Add(name, new VstoPictureControl(contentControl));

        public Microsoft.Office.Tools.Word.ContentControl AddContentControl(InteropContentControl contentControl, string name) => Add(name, new VstoContentControl(contentControl));

        private T Add<T>(string name, T control)
        {
            // A duplicate name throws ArgumentException in this stub, while the add-in runtime
            // throws ControlNameAlreadyExistsException.
            if (Contains(name)) throw new ArgumentException("A control with the name " + name + " already exists.");
            _items.Add(new KeyValuePair<string, object>(name, control));
            return control;
        }

        public object this[string name] => _items.FirstOrDefault(i => i.Key == name).Value ?? throw new ArgumentOutOfRangeException(nameof(name));
        public object this[object control] => control is int index ? _items[index].Value : this[control.ToString()];
        public bool Contains(string name) => _items.Any(i => i.Key == name);

        public void Remove(object control)
        {
            _items.RemoveAll(i => i.Value == control || control is string name && i.Key == name);
        }

        public IEnumerator GetEnumerator() => _items.Select(i => i.Value).ToList().GetEnumerator();
    }

    public class VstoContentControl : BindableComponent, Microsoft.Office.Tools.Word.ContentControl
    {
        public VstoContentControl(InteropContentControl control)
        {
            InnerObject = control;
        }

        public InteropContentControl InnerObject { get; }
        public string ID => InnerObject.ID;
        public Range Range => InnerObject.Range;
    }

    public sealed class VstoPictureControl : VstoContentControl, PictureContentControl
    {
        public VstoPictureControl(InteropContentControl control) : base(control)
        {
        }

        public Image Image { get; set; }
    }
}
