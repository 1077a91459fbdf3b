// Stands in for Word's Application with its Documents, windows, selection, undo record and application events:
// one in-memory instance per host. New and opened documents become the active one; DocumentOpen, NewDocument,
// DocumentBeforeSave/Close, WindowActivate/Deactivate and WindowSelectionChange are raised as Word raises them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using Range = Microsoft.Office.Interop.Word.Range;
using Window = Microsoft.Office.Interop.Word.Window;
using Windows = Microsoft.Office.Interop.Word.Windows;

namespace Microsoft.Office.Model
{
    public sealed class WordApplication : Application
    {
        private readonly List<WordDocument> _documents = new List<WordDocument>();
        private readonly WordSelection _selection;
        private int _untitled;

        public WordApplication(string version = "16.0", string name = "Word")
        {
            Version = version;
            Name = name;
            _selection = new WordSelection(this);
            NormalTemplate = new WordTemplate(Path.Combine(Path.GetTempPath(), "Normal.dotm"));
        }

        internal IReadOnlyList<WordDocument> OpenDocuments => _documents;

        /// <summary>What Copy/Cut of a content control put aside, as flat WordprocessingML, for Selection.Paste.</summary>
        internal string Clipboard { get; set; }

        public Application Application => this;
        public Document ActiveDocument => _active ?? throw new COMException("This command is not available because no document is open.");
        public Window ActiveWindow => ActiveDocument.ActiveWindow;
        public Documents Documents => new WordDocuments(this);
        public LanguageSettings LanguageSettings { get; } = new WordLanguageSettings();
        public Template NormalTemplate { get; }
        public bool ScreenUpdating { get; set; } = true;
        public Selection Selection => _selection;
        public UndoRecord UndoRecord { get; } = new WordUndoRecord();
        public string Version { get; }
        public string Name { get; }
        public Windows Windows => new WordWindows(_documents.Select(d => d.ActiveWindow).ToList());

        private WordDocument _active;

        internal WordDocument Active => _active;

        private readonly Dictionary<string, WordTemplate> _templates = new Dictionary<string, WordTemplate>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The template of that name, the same object each time it is attached.</summary>
        internal WordTemplate TemplateNamed(string fullName)
        {
            if (!_templates.TryGetValue(fullName, out var template)) _templates[fullName] = template = new WordTemplate(fullName);
            return template;
        }

        internal WordDocument Add(string fullName, bool opened)
        {
            var document = new WordDocument(this, fullName ?? "Document" + ++_untitled);
            _documents.Add(document);
            if (opened) OpenXmlBridge.Open(document, fullName);
            Activate(document);
            if (opened) DocumentOpen?.Invoke(document);
            else NewDocument?.Invoke(document);
            return document;
        }

        internal void Activate(WordDocument document)
        {
            if (_active == document) return;
            var previous = _active;
            if (previous != null) WindowDeactivate?.Invoke(previous, previous.ActiveWindow);
            _active = document;
            if (document != null) _selection.MoveTo(document, 0, 0);
            if (document != null) WindowActivate?.Invoke(document, document.ActiveWindow);
        }

        internal void Remove(WordDocument document)
        {
            _documents.Remove(document);
            if (_active == document) Activate(_documents.LastOrDefault());
        }

        internal bool BeforeSave(WordDocument document)
        {
            bool saveAsUi = false, cancel = false;
            DocumentBeforeSave?.Invoke(document, ref saveAsUi, ref cancel);
            return cancel;
        }

        internal bool BeforeClose(WordDocument document)
        {
            var cancel = false;
            DocumentBeforeClose?.Invoke(document, ref cancel);
            return cancel;
        }

        internal void SelectionChanged()
        {
            WindowSelectionChange?.Invoke(_selection);
        }

        public event ApplicationEvents4_DocumentBeforeCloseEventHandler DocumentBeforeClose;
        public event ApplicationEvents4_DocumentBeforeSaveEventHandler DocumentBeforeSave;
        public event ApplicationEvents4_DocumentOpenEventHandler DocumentOpen;
        public event ApplicationEvents4_NewDocumentEventHandler NewDocument;
        /// <summary>
        /// Handlers are dropped, so this never fires, unlike Word, which raises it as a Protected
        /// View window activates.
        /// </summary>
        public event ApplicationEvents4_ProtectedViewWindowActivateEventHandler ProtectedViewWindowActivate { add { } remove { } }
        public event ApplicationEvents4_WindowActivateEventHandler WindowActivate;
        public event ApplicationEvents4_WindowDeactivateEventHandler WindowDeactivate;
        public event ApplicationEvents4_WindowSelectionChangeEventHandler WindowSelectionChange;
    }

    public sealed class WordDocuments : Documents
    {
        private readonly WordApplication _application;

        public WordDocuments(WordApplication application)
        {
            _application = application;
        }

        public int Count => _application.OpenDocuments.Count;

        /// <summary>
        /// A number outside 1 to Count throws ArgumentOutOfRangeException here, not the
        /// COMException Word gives.
        /// </summary>
        public Document this[object Index] => Index is string name
            ? _application.OpenDocuments.FirstOrDefault(d => d.Name == name || d.FullName == name) ?? throw new COMException("The requested member of the collection does not exist.")
            : _application.OpenDocuments[Convert.ToInt32(Index) - 1];

        /// <summary>
        /// NewTemplate, DocumentType and Visible are ignored here, while Word honours them.
        /// </summary>
        public Document Add([Optional] ref object Template, [Optional] ref object NewTemplate, [Optional] ref object DocumentType, [Optional] ref object Visible)
        {
            var document = _application.Add(null, false);
            if (Template is string template && File.Exists(template)) OpenXmlBridge.Open(document, template);
            document.Saved = true;
            return document;
        }

        /// <summary>
        /// ReadOnly is ignored, and opening a file that is already open adds a second document,
        /// where Word returns the open one.
        /// </summary>
        public Document Open([Optional] ref object FileName, [Optional] ref object ConfirmConversions, [Optional] ref object ReadOnly, [Optional] ref object AddToRecentFiles)
        {
            var name = Path.GetFullPath((string)FileName);
            if (!File.Exists(name)) throw new COMException("Sorry, we couldn't find your file: " + name);
            return _application.Add(name, true);
        }

        public IEnumerator GetEnumerator() => _application.OpenDocuments.ToList().GetEnumerator();
    }

    public sealed class WordWindow : Window
    {
        private readonly WordDocument _document;

        public WordWindow(WordDocument document)
        {
            _document = document;
        }

        public Document Document => _document;
        public Selection Selection => _document.WordApplication.Selection;
        public View View { get; } = new WordView();
        public bool Visible { get; set; } = true;
        public WdWindowState WindowState { get; set; }

        /// <summary>The handle of the host's window that shows the document (0 when no host shows it).</summary>
        public int Hwnd { get; set; }

        /// <summary>Set by the host that lays the document out: the story position under a screen point, or null.</summary>
        public Func<int, int, int?> PositionFromPoint { get; set; }

        public object RangeFromPoint(int x, int y)
        {
            var position = PositionFromPoint?.Invoke(x, y);
            return position == null ? null : new WordRange(_document, position.Value, position.Value);
        }
        public void SetFocus() => Activate();
        public void Activate() => _document.WordApplication.Activate(_document);

        public sealed class WordView : View
        {
            public WdSeekView SeekView { get; set; }
            public WdViewType Type { get; set; } = WdViewType.wdPrintView;
        }
    }

    public sealed class WordWindows : Windows
    {
        private readonly IList<Window> _windows;

        public WordWindows(IList<Window> windows)
        {
            _windows = windows;
        }

        public int Count => _windows.Count;
        public IEnumerator GetEnumerator() => _windows.GetEnumerator();
    }

    /// <summary>Custom undo records nest: only the outermost Start/End pair makes one undo entry.</summary>
    public sealed class WordUndoRecord : UndoRecord
    {
        private readonly Stack<string> _names = new Stack<string>();

        public void StartCustomRecord(string Name = "") => _names.Push(Name);

        public void EndCustomRecord()
        {
            if (_names.Count > 0) _names.Pop();
        }

        public bool IsRecordingCustomRecord => _names.Count > 0;
        public int CustomRecordLevel => _names.Count;
    }

    public sealed class WordLanguageSettings : LanguageSettings
    {
        public dynamic Application => null;
        /// <summary>
        /// Gives the UI culture for every Id, unlike Word, which reports the install, UI and help
        /// languages separately.
        /// </summary>
        public int this[MsoAppLanguageID Id] => CultureInfo.CurrentUICulture.LCID;
    }
}
