using System.Collections.Generic;
using System.Globalization;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools.Word;
using SmartWordInterface;
using EVLENO.Adaptor;
using EVLENO.BaseWordAddIn.UC;
using EVLENO.XSD;
using Application = Microsoft.Office.Interop.Word.Application;
using Document = Microsoft.Office.Interop.Word.Document;

namespace EVLENO.BaseWordAddIn
{
    /// <summary>
    /// The add-in's host objects, its state and the event wiring the base relies on. The members
    /// only the add-in itself can answer are abstract.
    /// </summary>
    public abstract partial class BaseSmartWordAddin : IWordApplication
    {
        protected const string UnknownExceptionOccured = "Unknown exception occured.";
        protected const string DocumentNotFound = "No active document found.";

        private CultureInfo _currentDomainCultureInfo;
        private KeyboardHooksUtility _keyboardutility;
        private int _officeVersion;

        /// <summary>
        /// The Word application hosting the add-in; set by the add-in when the host hands it over.
        /// </summary>
        public Application Application { get; protected set; }

        public ApplicationFactory Factory { get; protected set; }

        public List<Document> ActiveDocumentList { get; protected set; }

        public Dictionary<Document, bool> DocumentEvents { get; protected set; }

        public string TemplatePath { get; protected set; }

        protected bool IsFirstTime { get; set; }

        protected Range RangeBeforeSave { get; set; }

        public bool IgnoreEvents { get; set; }

        public bool IsReviewerMode { get; set; }

        public abstract string PropertyXmlNamespace { get; }

        public abstract Context CurrentContext { get; }

        public abstract void OpenInformationStructure(Schema schema);

        public abstract void ConnectionEstablished();

        public abstract void ConnectionEstablishedWithSchema();

        public abstract void Publish();

        public abstract void BeforeConnect();

        public abstract void SaveDocumentXml(Document document, bool embedPropertiesXml = true);

        public abstract void OnDropPatternPanelOccurred(int x, int y, object toString);

        public abstract void OnDropMappingPanelOccurred(int x, int y, object toString);

        /// <summary>
        /// Hook run by the smart panel after its tree is filled; the add-in applies its heading
        /// step here.
        /// </summary>
        public virtual void ApplyBulletedHeadingAndRemoveIt()
        {
        }

        /// <summary>
        /// Creates the panel for the active document and shows it in a task pane of its window.
        /// Returns null when no document window is open.
        /// </summary>
        public virtual BasePanelUc CreateBasePanelUc()
        {
            var document = ActiveDocument;
            if (document == null || document.Windows.Count == 0)
                return null;

            var panel = CreatenPanelInstance();
            if (panel.WordSmartApplication == null)
                panel.WordSmartApplication = this;
            panel.Document = document;
            panel.Window = document.ActiveWindow;
            var taskPane = CustomTaskPanes.Add(panel, panel.PanelTitleName, document.ActiveWindow);
            taskPane.VisibleChanged += CustomTaskPaneVisibleChanged;
            return panel;
        }

        /// <summary>
        /// Hooks the Word application events to the add-in's handlers.
        /// </summary>
        protected virtual void EventRegister()
        {
            Application.DocumentOpen += ApplicationDocumentOpen;
            Application.NewDocument += ApplicationDocumentNew;
            Application.DocumentBeforeSave += ApplicationDocumentBeforeSave;
            Application.DocumentBeforeClose += ApplicationDocumentBeforeClose;
            Application.WindowActivate += ApplicationWindowActivate;
            Application.WindowSelectionChange += ApplicationWindowSelectionChange;
            Application.ProtectedViewWindowActivate += ApplicationProtectedViewWindowActivate;
        }

        /// <summary>
        /// Hooks the content control events (added, deleted, entered, exited) of the active document. The handler is removed first,
        /// so calling this again for the same document hooks it once.
        /// </summary>
        protected virtual void RegisterActiveDocumentEvents()
        {
            var document = ActiveDocument;
            if (document == null)
                return;
            document.ContentControlAfterAdd -= ActiveDocumentContentControlAfterAdd;
            document.ContentControlAfterAdd += ActiveDocumentContentControlAfterAdd;
            document.ContentControlBeforeDelete -= ActiveDocumentContentControlBeforeDelete;
            document.ContentControlBeforeDelete += ActiveDocumentContentControlBeforeDelete;
            document.ContentControlOnEnter -= ActiveDocumentContentControlOnEnter;
            document.ContentControlOnEnter += ActiveDocumentContentControlOnEnter;
            document.ContentControlOnExit -= ActiveDocumentContentControlOnExit;
            document.ContentControlOnExit += ActiveDocumentContentControlOnExit;
            if (DocumentEvents.ContainsKey(document))
                DocumentEvents[document] = true;
        }
    }
}
