// Stands in for a Word document (Document/_Document and its events): an in-memory story of characters in which
// '\r' ends a paragraph, "\r\a" ends a table cell or row, and each content control holds one opening and one
// closing mark around its content, as Word counts them. Every edit goes through Replace, which moves the
// controls, tables and live ranges after it, puts a control's placeholder text back when it is emptied and
// keeps a mapped control's custom XML node in step. Saving and opening a .docx hand on to DocumentFormat.OpenXml.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Core;
using Range = Microsoft.Office.Interop.Word.Range;
using Window = Microsoft.Office.Interop.Word.Window;
using Windows = Microsoft.Office.Interop.Word.Windows;

namespace Microsoft.Office.Model
{
    public sealed class WordDocument : Document
    {
        internal const char OpenMark = '\uE000';
        internal const char CloseMark = '\uE001';

        internal readonly StringBuilder Story = new StringBuilder("\r");
        internal readonly List<WordContentControl> ControlList = new List<WordContentControl>();
        internal readonly List<WordTable> TableList = new List<WordTable>();
        internal readonly Dictionary<int, ParagraphInfo> ParagraphData = new Dictionary<int, ParagraphInfo>();
        private readonly List<WeakReference> _ranges = new List<WeakReference>();
        private readonly Random _ids = new Random();
        private string _fullName;

        internal WordDocument(WordApplication application, string name)
        {
            WordApplication = application;
            _fullName = name;
            CustomXMLParts = new CustomXmlParts(this);
            BuiltInDocumentProperties = new BuiltInProperties();
            ActiveWindow = new WordWindow(this);
            Bookmarks = new WordBookmarks(this);
            Saved = true;
        }

        internal WordApplication WordApplication { get; }

        // ---- the edit engine ----

        internal int Length => Story.Length;

        /// <summary>Replaces [start, end) with text (content-control marks are not allowed in it).</summary>
        internal void Replace(int start, int end, string text)
        {
            text = (text ?? string.Empty).Replace(OpenMark.ToString(), string.Empty).Replace(CloseMark.ToString(), string.Empty);
            end = KeepLastMark(end);
            start = Math.Min(start, end);
            // A cell's end mark stays: setting a cell's text replaces what is before it (a range from outside the cell, or over whole tables, replaces it whole).
            if (end - start >= 2 && Story[end - 1] == '\a' && Story[end - 2] == '\r' && WordTables.TableAt(this, end - 1) != null && Story.ToString(start, end - 2 - start).IndexOf('\a') < 0) end -= 2;
            Check(start, end);
            // An edit inside a control that shows its placeholder replaces the placeholder.
            foreach (var control in ControlList.Where(c => c.ShowingPlaceholderText && start >= c.Start && end <= c.End).OrderByDescending(c => c.Start).Take(1).ToList())
            {
                if (ControlList.Any(n => n != control && n.Start > control.Start && n.End <= control.End && start >= n.Start - 1 && end <= n.End + 1)) continue;
                start = control.Start;
                end = control.End;
                control.Showing = false;
            }
            Splice(start, end, text, null);
        }

        /// <summary>The story's last paragraph mark stays: an edit reaching it ends before it.</summary>
        internal int KeepLastMark(int end) => end >= Length ? Length - 1 : end;

        /// <summary>Checks that [start, end) cuts no content control's marks apart.</summary>
        internal void Check(int start, int end)
        {
            if (start < 0 || end > Length || start > end) throw new COMException("The requested member of the collection does not exist.");
            foreach (var control in ControlList)
            {
                var opens = control.Start - 1 >= start && control.Start - 1 < end;
                var closes = control.End >= start && control.End < end;
                if (opens != closes) throw new COMException("This action cannot be performed: the range cuts a content control's boundary.");
                if (opens && control.LockContentControl) throw new COMException("This content control cannot be deleted.");
                if (!opens && control.LockContents && start >= control.Start && end <= control.End && !ControlList.Any(n => n != control && n.Start > control.Start && n.End <= control.End && start >= n.Start && end <= n.End))
                    throw new COMException("The contents of this content control cannot be edited.");
            }
        }

        /// <summary>
        /// Puts fragment text (which may hold marks of the new controls given) in place of [start, end) and moves
        /// every position after it. Controls wholly inside [start, end) go.
        /// </summary>
        internal void Splice(int start, int end, string text, Action<int> placeNew)
        {
            foreach (var gone in ControlList.Where(c => c.Start - 1 >= start && c.End < end).ToList())
            {
                Raise(gone, false);
                ControlList.Remove(gone);
                gone.Deleted = true;
            }
            TableList.RemoveAll(t => t.Start >= start && t.End <= end && end > start);
            foreach (var key in ParagraphData.Keys.Where(k => k >= start && k < end).ToList()) ParagraphData.Remove(key);

            Story.Remove(start, end - start).Insert(start, text);
            var delta = text.Length - (end - start);
            foreach (var control in ControlList)
            {
                control.Start = MoveStart(control.Start, start, end, text.Length);
                control.End = MoveEnd(control.End, start, end, text.Length);
            }
            foreach (var table in TableList)
            {
                table.Start = MoveStart(table.Start, start, end, text.Length);
                // Text put at a table's end is after it (the paragraph below), not in its last row.
                table.End = MoveStart(table.End, start, end, text.Length);
            }
            var moved = ParagraphData.Where(p => p.Key >= end).ToList();
            moved.ForEach(p => ParagraphData.Remove(p.Key));
            moved.ForEach(p => ParagraphData[p.Key + delta] = p.Value);
            _ranges.RemoveAll(w => !w.IsAlive);
            foreach (var range in _ranges.Select(w => w.Target).OfType<WordRange>())
            {
                // A collapsed range stays before text put at its position by another range; the selection moves past it.
                if (start == end && range.StartValue == start && range.EndValue == start)
                {
                    if (range is WordSelection) range.MoveTo(start + text.Length, start + text.Length);
                    continue;
                }
                range.MoveTo(MoveStart(range.StartValue, start, end, text.Length), MoveEnd(range.EndValue, start, end, text.Length));
            }
            placeNew?.Invoke(start);
            Saved = false;
            if (TrackRevisions && end - start + text.Length > 0)
            {
                var revisions = (WordRevisions)Revisions;
                revisions.Items.Add(new WordRevision(revisions, new WordRange(this, start, start + text.Length)));
            }
            RestorePlaceholders();
            foreach (var control in ControlList.Where(c => c.Mapping.IsMapped && c.Start <= start + text.Length && c.End >= start).ToList())
                control.Mapping.WriteBack();
        }

        private static int MoveStart(int x, int start, int end, int length)
        {
            if (x <= start) return x;
            return x >= end ? x + length - (end - start) : start;
        }

        private static int MoveEnd(int x, int start, int end, int length)
        {
            if (x >= end) return x + length - (end - start);
            return x <= start ? x : start + length;
        }

        private void RestorePlaceholders()
        {
            foreach (var control in ControlList.Where(c => c.Start == c.End && !c.Showing).ToList())
            {
                // A control that the Splice of an earlier one has restored is skipped.
                if (control.Showing) continue;
                control.Showing = true;
                var placeholder = control.PlaceholderString;
                if (placeholder.Length > 0) Splice(control.Start, control.Start, placeholder, null);
            }
        }

        /// <summary>The formatting kept for the paragraph whose mark is at the position.</summary>
        internal ParagraphInfo Info(int mark)
        {
            if (!ParagraphData.TryGetValue(mark, out var info)) ParagraphData[mark] = info = new ParagraphInfo();
            return info;
        }

        private readonly Dictionary<WdListType, WordListTemplate> _defaultLists = new Dictionary<WdListType, WordListTemplate>();

        /// <summary>The document's default list of a kind, which every paragraph given that kind joins.</summary>
        internal WordListTemplate DefaultList(WdListType type)
        {
            if (!_defaultLists.TryGetValue(type, out var template)) _defaultLists[type] = template = new WordListTemplate(type);
            return template;
        }

        internal void Track(WordRange range)
        {
            _ranges.Add(new WeakReference(range));
        }

        internal string TextOf(int start, int end)
        {
            var text = Story.ToString(start, end - start);
            return text.IndexOf(OpenMark) < 0 && text.IndexOf(CloseMark) < 0 ? text : text.Replace(OpenMark.ToString(), string.Empty).Replace(CloseMark.ToString(), string.Empty);
        }

        internal string NewControlId()
        {
            string id;
            do
            {
                id = _ids.Next(1, int.MaxValue).ToString();
            }
            while (ControlList.Any(c => c.ID == id));
            return id;
        }

        internal IEnumerable<WordContentControl> ControlsIn(int start, int end)
        {
            return ControlList.Where(c => c.Start - 1 >= start && c.End + 1 <= end).OrderBy(c => c.Start);
        }

        internal WordContentControl Innermost(int start, int end)
        {
            return ControlList.Where(c => c.Start <= start && end <= c.End).OrderByDescending(c => c.Start).FirstOrDefault();
        }

        internal void Raise(WordContentControl control, bool added)
        {
            if (added) ContentControlAfterAdd?.Invoke(control, false);
            else ContentControlBeforeDelete?.Invoke(control, false);
        }

        internal void RaiseEnterExit(WordContentControl left, WordContentControl entered)
        {
            if (left == entered) return;
            if (left != null && !left.Deleted)
            {
                var cancel = false;
                ContentControlOnExit?.Invoke(left, ref cancel);
            }
            if (entered != null) ContentControlOnEnter?.Invoke(entered);
        }

        // ---- _Document ----

        public string Name => System.IO.Path.GetFileName(_fullName);
        public string FullName => _fullName;
        public string Path => System.IO.Path.GetDirectoryName(_fullName) ?? string.Empty;
        public Application Application => WordApplication;
        public Window ActiveWindow { get; }
        public Windows Windows => new WordWindows(new[] { ActiveWindow });
        public Range Content => new WordRange(this, 0, Length);
        public ContentControls ContentControls => new WordContentControls(this, 0, Length);
        public Paragraphs Paragraphs => new WordParagraphs(this, 0, Length);
        public Tables Tables => new WordTables(this, 0, Length);
        public CustomXMLParts CustomXMLParts { get; }
        public dynamic BuiltInDocumentProperties { get; }
        public bool Saved { get; set; }
        public bool TrackRevisions { get; set; }
        public bool FormsDesign { get; private set; }
        public int CompatibilityMode { get; private set; } = (int)WdCompatibilityMode.wdCurrent;
        public WdDocumentType Type => string.Equals(System.IO.Path.GetExtension(_fullName), ".dotx", StringComparison.OrdinalIgnoreCase) ? WdDocumentType.wdTypeTemplate : WdDocumentType.wdTypeDocument;
        public PageSetup PageSetup { get; set; } = new WordPageSetup();
        public Hyperlinks Hyperlinks => new WordHyperlinks(this, 0, Length);
        public Bookmarks Bookmarks { get; }
        public Revisions Revisions { get; } = new WordRevisions();
        public string WordOpenXML => OpenXmlBridge.ToFlatOpc(this, 0, Length);

        private WordSection _section;
        public IEnumerable Sections => new[] { _section ?? (_section = new WordSection(this)) };

        private Template _attachedTemplate;
        public dynamic get_AttachedTemplate() => _attachedTemplate ?? WordApplication.NormalTemplate;
        public void set_AttachedTemplate([Optional] ref object Template) { _attachedTemplate = Template as Template ?? WordApplication.TemplateNamed(Template.ToString()); }

        /// <summary>Character formatting and hyperlinks, each over a live range of the story.</summary>
        internal readonly List<WordFont> Fonts = new List<WordFont>();
        internal readonly List<WordHyperlink> Links = new List<WordHyperlink>();

        public Range Range([Optional] ref object Start, [Optional] ref object End)
        {
            var start = Start == null || Start == System.Type.Missing ? 0 : Convert.ToInt32(Start);
            var end = End == null || End == System.Type.Missing ? Length : Convert.ToInt32(End);
            if (start < 0 || end > Length || start > end) throw new COMException("The requested member of the collection does not exist.");
            return new WordRange(this, start, end);
        }

        public void ToggleFormsDesign() { FormsDesign = !FormsDesign; }

        public void SetCompatibilityMode(int Mode) { CompatibilityMode = Mode; }

        public void Save()
        {
            object name = _fullName, format = System.Type.Missing;
            SaveAs(ref name, ref format);
        }

        public void SaveAs([Optional] ref object FileName, [Optional] ref object FileFormat)
        {
            var name = FileName == null || FileName == System.Type.Missing ? _fullName : (string)FileName;
            if (!System.IO.Path.IsPathRooted(name)) throw new COMException("The document has not been saved yet: give a file name.");
            if (WordApplication.BeforeSave(this)) return;
            OpenXmlBridge.Save(this, name);
            _fullName = name;
            Saved = true;
        }

        public void Close([Optional] ref object SaveChanges, [Optional] ref object OriginalFormat, [Optional] ref object RouteDocument)
        {
            if (WordApplication.BeforeClose(this)) return;
            // true, or Word's wdSaveChanges (-1), saves first.
            if (SaveChanges is bool save && save || SaveChanges != null && SaveChanges.GetType().IsPrimitive && Convert.ToInt32(SaveChanges) == -1 || SaveChanges is Enum && Convert.ToInt32(SaveChanges) == -1) Save();
            WordApplication.Remove(this);
        }

        // ---- DocumentEvents2 ----

        public event DocumentEvents2_ContentControlAfterAddEventHandler ContentControlAfterAdd;
        public event DocumentEvents2_ContentControlBeforeDeleteEventHandler ContentControlBeforeDelete;
        public event DocumentEvents2_ContentControlOnEnterEventHandler ContentControlOnEnter;
        public event DocumentEvents2_ContentControlOnExitEventHandler ContentControlOnExit;
    }

    /// <summary>A paragraph's style, indents and list membership, kept by the position of its mark.</summary>
    public sealed class ParagraphInfo
    {
        public object Style;
        public float LeftIndent;
        public float SpaceBefore;
        public float SpaceAfter;
        public float LineSpacing = 12f;
        public float FirstLineIndent;
        public WordListTemplate ListTemplate;
        public int ListLevel = 1;
    }

    public sealed class WordPageSetup : PageSetup
    {
        // Letter width in points.
        public float PageWidth { get; set; } = 612f;
    }

    /// <summary>The built-in document properties, by name or 1-based index.</summary>
    public sealed class BuiltInProperties : DocumentProperties
    {
        private readonly List<DocumentProperty> _items = new[] { "Title", "Subject", "Author", "Keywords", "Comments", "Template", "Last Author", "Category", "Company" }
            .Select(n => (DocumentProperty)new Property { Name = n, Value = string.Empty }).ToList();

        public int Count => _items.Count;

        public DocumentProperty this[object Index] => Index is int i ? _items[i - 1] : _items.FirstOrDefault(p => p.Name == (string)Index) ?? throw new ArgumentException("Invalid property name: " + Index);

        public IEnumerator GetEnumerator() => _items.GetEnumerator();

        public sealed class Property : DocumentProperty
        {
            public string Name { get; set; }
            public dynamic Value { get; set; }
        }
    }
}
