// Stands in for Word's content controls (ContentControl, ContentControls, the drop-down list entries, the
// placeholder building block and the control's XMLMapping): each control is a [Start, End) span of its
// document's story between two marks; adding one wraps a range (or an empty point, which then shows the
// placeholder), deleting one removes its marks and, if asked, its content. A mapped control shows its custom
// XML node's text and writes its own text back to the node.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using Range = Microsoft.Office.Interop.Word.Range;

namespace Microsoft.Office.Model
{
    public sealed class WordContentControl : ContentControl
    {
        private readonly WordDocument _document;
        private string _placeholder;
        private bool _checked;

        internal WordContentControl(WordDocument document, WdContentControlType type, string id)
        {
            _document = document;
            Type = type;
            _id = id;
            Mapping = new WordXmlMapping(this);
            Entries = new WordListEntries(this);
        }

        internal WordDocument Doc => _document;
        internal int Start { get; set; }
        internal int End { get; set; }
        internal bool Showing { get; set; }
        internal bool Deleted { get; set; }
        internal WordXmlMapping Mapping { get; }
        internal WordListEntries Entries { get; }

        internal string PlaceholderString => _placeholder ?? DefaultPlaceholder(Type);

        internal static string DefaultPlaceholder(WdContentControlType type)
        {
            switch (type)
            {
                case WdContentControlType.wdContentControlText:
                case WdContentControlType.wdContentControlRichText:
                case WdContentControlType.wdContentControlComboBox:
                    return "Click here to enter text.";
                case WdContentControlType.wdContentControlDropdownList: return "Choose an item.";
                case WdContentControlType.wdContentControlDate: return "Click here to enter a date.";
                case WdContentControlType.wdContentControlBuildingBlockGallery: return "Choose a building block.";
                default: return string.Empty;
            }
        }

        /// <summary>
        /// In this stub only ID, Range, Copy (so also Cut) and Delete check for deletion; in Word
        /// any member of a deleted control throws.
        /// </summary>
        private WordContentControl Alive => Deleted ? throw new COMException("The object has been deleted.") : this;

        private readonly string _id;

        public string ID => Alive._id;
        public string Tag { get; set; }
        public string Title { get; set; }
        public WdContentControlType Type { get; set; }
        public Application Application => _document.WordApplication;
        public Range Range => new WordRange(_document, Alive.Start, End);
        public ContentControl ParentContentControl => _document.ControlList.Where(c => c != this && c.Start <= Start - 1 && End + 1 <= c.End).OrderByDescending(c => c.Start).FirstOrDefault();
        public XMLMapping XMLMapping => Mapping;
        public bool ShowingPlaceholderText => Showing;
        public BuildingBlock PlaceholderText => new PlaceholderBlock(this);
        public ContentControlListEntries DropdownListEntries => Entries;
        public bool LockContentControl { get; set; }
        public bool LockContents { get; set; }
        public bool MultiLine { get; set; }
        public bool Temporary { get; set; }
        public string BuildingBlockCategory { get; set; }
        public string DateDisplayFormat { get; set; } = "M/d/yyyy";
        public WdContentControlDateStorageFormat DateStorageFormat { get; set; } = WdContentControlDateStorageFormat.wdContentControlDateStorageDateTime;

        public bool Checked
        {
            get => _checked;
            set
            {
                _checked = value;
                _document.Replace(Start, End, value ? "\u2612" : "\u2610");
            }
        }

        internal void InitialiseChecked(bool value) => _checked = value;

        public void SetPlaceholderText(BuildingBlock BuildingBlock = null, Range Range = null, object Text = null)
        {
            _placeholder = Text?.ToString() ?? Range?.Text ?? BuildingBlock?.Value ?? string.Empty;
            if (Showing) _document.Splice(Start, End, _placeholder, null);
        }

        public void Copy()
        {
            // This stub puts the copy on the model application's Clipboard string, unlike Word,
            // which uses the system clipboard.
            _document.WordApplication.Clipboard = OpenXmlBridge.ToFlatOpc(_document, Alive.Start - 1, End + 1);
        }

        public void Cut()
        {
            Copy();
            Delete(true);
        }

        public void Delete(bool DeleteContents = false)
        {
            if (Alive.LockContentControl) throw new COMException("This content control cannot be deleted.");
            if (DeleteContents || Showing)
            {
                _document.Splice(Start - 1, End + 1, string.Empty, null);
                return;
            }
            _document.Raise(this, false);
            _document.ControlList.Remove(this);
            Deleted = true;
            var start = Start;
            _document.Splice(End, End + 1, string.Empty, null);
            _document.Splice(start - 1, start, string.Empty, null);
        }

        /// <summary>A placeholder's building block: its Value is the control's placeholder text.</summary>
        public sealed class PlaceholderBlock : BuildingBlock
        {
            private readonly WordContentControl _control;

            public PlaceholderBlock(WordContentControl control)
            {
                _control = control;
            }

            public string ID => _control.ID;
            public string Name { get => _control.Title; set => _control.Title = value; }
            public string Value { get => _control.PlaceholderString; set => _control.SetPlaceholderText(null, null, value); }
            public void Delete() => _control.SetPlaceholderText(null, null, string.Empty);

            public Range Insert(Range Where, [Optional] ref object RichText)
            {
                Where.Text = Value;
                return Where;
            }
        }
    }

    public sealed class WordContentControls : ContentControls
    {
        private readonly WordDocument _document;
        private readonly int _start;
        private readonly int _end;

        public WordContentControls(WordDocument document, int start, int end)
        {
            _document = document;
            _start = start;
            _end = end;
        }

        private List<WordContentControl> Items => (_start == 0 && _end == _document.Length ? _document.ControlList.OrderBy(c => c.Start) : _document.ControlsIn(_start, _end)).ToList();

        public int Count => Items.Count;

        public ContentControl this[object Index]
        {
            get
            {
                var items = Items;
                if (Index is string id) return items.FirstOrDefault(c => c.ID == id) ?? throw new COMException("The requested member of the collection does not exist.");
                var index = Convert.ToInt32(Index);
                return index >= 1 && index <= items.Count ? items[index - 1] : throw new COMException("The requested member of the collection does not exist.");
            }
        }

        public IEnumerator GetEnumerator() => Items.GetEnumerator();

        public ContentControl Add(WdContentControlType Type, [Optional] ref object Range)
        {
            var range = Range as WordRange ?? (Range == null || Range == System.Type.Missing
                ? (_start == 0 && _end == _document.Length ? (WordRange)_document.WordApplication.Selection : new WordRange(_document, _start, _end))
                : throw new ArgumentException("Range"));
            if (range.Doc != _document) throw new COMException("The range is not in this document.");
            int start = range.StartValue, end = range.EndValue;
            // A paragraph's (or cell's) end mark stays outside a control made over whole paragraphs.
            if (end > start && _document.Story[end - 1] == '\a') end--;
            if (end > start && _document.Story[end - 1] == '\r') end--;
            _document.Check(start, end);
            var control = new WordContentControl(_document, Type, _document.NewControlId());
            var host = _document.Innermost(start, end);
            if (host != null && host.Showing)
            {
                host.Showing = false;
                start = host.Start;
                end = host.End;
                _document.Splice(start, end, WordDocument.OpenMark.ToString() + WordDocument.CloseMark, at => Place(control, at + 1, at + 1));
            }
            else if (start == end)
            {
                _document.Splice(start, start, WordDocument.OpenMark.ToString() + WordDocument.CloseMark, at => Place(control, at + 1, at + 1));
            }
            else
            {
                _document.Splice(end, end, WordDocument.CloseMark.ToString(), null);
                _document.Splice(start, start, WordDocument.OpenMark.ToString(), at => Place(control, at + 1, end + 1));
            }
            if (Type == WdContentControlType.wdContentControlCheckBox) control.Checked = false;
            if (Type == WdContentControlType.wdContentControlDropdownList || Type == WdContentControlType.wdContentControlComboBox)
                control.Entries.Items.Add(new WordListEntries.Entry(control.Entries) { Text = WordContentControl.DefaultPlaceholder(WdContentControlType.wdContentControlDropdownList), Value = string.Empty });
            _document.Raise(control, true);
            return control;
        }

        private void Place(WordContentControl control, int start, int end)
        {
            control.Start = start;
            control.End = end;
            _document.ControlList.Add(control);
        }
    }

    public sealed class WordListEntries : ContentControlListEntries
    {
        private readonly WordContentControl _control;
        internal readonly List<Entry> Items = new List<Entry>();

        public WordListEntries(WordContentControl control)
        {
            _control = control;
        }

        public int Count => Items.Count;

        public ContentControlListEntry this[int Index] => Index >= 1 && Index <= Items.Count ? Items[Index - 1] : throw new COMException("The requested member of the collection does not exist.");

        public ContentControlListEntry Add(string Text, string Value = "", int Index = 0)
        {
            if (string.IsNullOrEmpty(Text) || Items.Any(e => e.Text == Text)) throw new COMException("The text of a list entry must be unique and not empty.");
            var entry = new Entry(this) { Text = Text, Value = string.IsNullOrEmpty(Value) ? Text : Value };
            Items.Insert(Index <= 0 || Index > Items.Count ? Items.Count : Index - 1, entry);
            return entry;
        }

        public void Clear() => Items.Clear();

        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();

        internal sealed class Entry : ContentControlListEntry
        {
            private readonly WordListEntries _owner;

            public Entry(WordListEntries owner)
            {
                _owner = owner;
            }

            public int Index
            {
                get => _owner.Items.IndexOf(this) + 1;
                set
                {
                    _owner.Items.Remove(this);
                    _owner.Items.Insert(Math.Max(0, Math.Min(value - 1, _owner.Items.Count)), this);
                }
            }

            public string Text { get; set; }
            public string Value { get; set; }
            public void Delete() => _owner.Items.Remove(this);
            public void MoveDown() => Index = Index + 1;
            public void MoveUp() => Index = Math.Max(1, Index - 1);

            public void Select()
            {
                var control = _owner._control;
                control.Doc.Replace(control.Start, control.End, Text);
            }
        }
    }

    /// <summary>The binding of a content control to a node of a custom XML part.</summary>
    public sealed class WordXmlMapping : XMLMapping
    {
        private readonly WordContentControl _control;

        public WordXmlMapping(WordContentControl control)
        {
            _control = control;
        }

        public bool IsMapped { get; private set; }
        public string XPath { get; private set; }
        public string PrefixMappings { get; private set; }
        public CustomXMLPart CustomXMLPart { get; private set; }
        public CustomXMLNode CustomXMLNode => IsMapped ? ((CustomXmlPart)CustomXMLPart).Select(XPath, PrefixMappings) : null;

        public bool SetMapping(string XPath, string PrefixMapping = "", CustomXMLPart Source = null)
        {
            var parts = Source != null ? new[] { (CustomXmlPart)Source } : ((CustomXmlParts)_control.Doc.CustomXMLParts).Items.ToArray();
            var part = parts.FirstOrDefault(p => p.Select(XPath, PrefixMapping) != null);
            if (part == null) return false;
            IsMapped = false;
            this.XPath = XPath;
            PrefixMappings = PrefixMapping ?? string.Empty;
            CustomXMLPart = part;
            var text = part.Select(XPath, PrefixMappings).Text;
            if (!string.IsNullOrEmpty(text) || !_control.Showing) _control.Doc.Splice(_control.Start, _control.End, text, null);
            if (!string.IsNullOrEmpty(text)) _control.Showing = false;
            IsMapped = true;
            return true;
        }

        internal void Bind(CustomXMLPart part, string xPath, string prefixMappings)
        {
            CustomXMLPart = part;
            XPath = xPath;
            PrefixMappings = prefixMappings ?? string.Empty;
            IsMapped = true;
        }

        public void Delete()
        {
            IsMapped = false;
            XPath = null;
            PrefixMappings = null;
            CustomXMLPart = null;
        }

        internal void WriteBack()
        {
            var node = CustomXMLNode;
            if (node != null) node.Text = _control.Showing ? string.Empty : _control.Doc.TextOf(_control.Start, _control.End);
        }
    }
}
