/*
 * Hosts a Word task pane that holds the server connection, the selected process template, the
 * content control repositories and an information structure tree for the active document. The
 * constructor takes the document and window from the add-in and builds the tree control. UpdateUi
 * later attaches that control, passes the schema to the repository and fills the tree. A
 * connection is made lazily by CreateConnection and reused, and ProjectInfoForm reopens a closed
 * connection before it builds or returns its cached form. Document properties decide whether the
 * document counts as non-smart-template based, and UpdateProperties copies that flag into the
 * repository.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Office.Interop.Word;
using NTemplate;
using SmartOffice.Word.OpenXml.BusinessLogic;
using SmartOffice.TFSLibrary;
using TalleFen.Forms;
using SmartWordInterface;
using EVLENO.BaseWordAddIn.UC;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Utility;
using Table = Microsoft.Office.Interop.Word.Table;
using EVLENO.XSD;
using JaltaNix.Word.OpenXml.BusinessLogic;

namespace TalleFen.UC
{
    public partial class SmartPanelUc : BasePanelUc
    {
        public ConnectionInfo CurrentConnection
        {
            get
            {
                // A connection whose ConnectionString is null counts as no connection: the field
                // is cleared, so callers and CreateConnection see null and a new connection can be
                // made.
                if (_currentConnection != null && _currentConnection.ConnectionString == null)
                    _currentConnection = null;
                return _currentConnection;
            }

            set
            {
                if (value != null && value.ConnectionString == null)
                    _currentConnection = null;
                _currentConnection = value;
            }
        }


        public bool IsNonSmartTemplateBasedDocument
        {
            get
            {
                // With a repository, its cached flag answers; without one, the flag is read from
                // the Word application's document properties under the add-in's property
                // namespace.
                if (Repository != null)
                    return Repository.IsNonSmartTemplateBasedDocument;
                else
                {
                    return DocumentUtility.IsNonSmartTemplateBasedDocument(
                        WordSmartApplication.Application,
                        WordSmartApplication.PropertyXmlNamespace);
                }
            }
        }

        public ProjectInformationForm ProjectInfoForm
        {
            get
            {
                try
                {
                    // Returns null when there is no connection, and also when opening the
                    // connection or building the form throws, after logging the exception.
                    if (CurrentConnection == null)
                        return null;
                    if (CurrentConnection.State == ConnectionState.Closed)
                        CurrentConnection.OpenExistingConnection();

                    // The form is cached and built again only after it has been disposed, so
                    // closing it gives a fresh form bound to the current connection on the next
                    // access.
                    if (_projectInfoForm == null || _projectInfoForm.IsDisposed)
                        _projectInfoForm = new ProjectInformationForm(CurrentConnection);
                }
                catch (Exception e)
                {
                    LoggingHelper.LogException(GetType(), e);
                    return null;
                }
                return _projectInfoForm;
            }
        }

        public ProcessTemplate SelectedProcessTemplate
        {
            get { return _selectedProcessTemplate; }
            set
            {
                _selectedProcessTemplate = value;
                try
                {
                    // The template is stored before this call, so if loading the definitions
                    // throws, the new template stays selected while GetWorkitemDefinations keeps
                    // its earlier value.
                    GetWorkitemDefinations = _selectedProcessTemplate.GetWorkItemDefinitions();
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogException(GetType(), ex);
                }
            }
        }

        public override ContentControlRepository Repository
        {
            get { return _repository; }
            set { _repository = value; }
        }

        public ContentControlRepository TemplateRepository
        {
            get { return _templateRepository; }
            set { _templateRepository = value; }
        }


        /// <summary>
        /// Gets or Sets WizardConfig
        /// </summary>
        public XDocument WizarConfig
        {
            set { _xDoc = value; }
            get { return _xDoc; }
        }

        /// <summary>
        /// Gets whether DataImport has been started
        /// </summary>
        public override bool DataImportStarted
        {
            get { return _dataImportStarted; }
        }

        public bool NextTimeShowDialog
        {
            get { return _nextTimeShowDialog; }
            set { _nextTimeShowDialog = value; }
        }

        public SmartPanelUc(IWordApplication application)
        {
            _nextTimeShowDialog = true;
            _showDiscover = true;
            Load += SmartPanelUcLoad;

            WordSmartApplication = application;

            // When the host is not ThisAddIn the constructor stops here, leaving Document, Window
            // and InformationStructure unset.
            var wordAddin = application as ThisAddIn;
            if (wordAddin == null)
                return;

            Document = wordAddin.ActiveDocument;

            if (Document != null)
                Window = Document.ActiveWindow;

            CreateControls();
        }


        #region Connection Methods

        /// <summary>
        /// This method will create connection with server
        /// </summary>
        public ConnectionInfo CreateConnection(string connectionString = null)
        {
            var operationId = LoggingHelper.LogOperationStart(GetType(), "SmartPanelUC CreateConnection");
            // Reuses any existing connection and ignores the argument; for example, a second call
            // with a different string returns the first connection. A new one is created and
            // stored only when none is held.
            var connection = CurrentConnection ?? (CurrentConnection = TFSObjectFactory.CreateConnectionObject(connectionString));
            LoggingHelper.LogOperationEnd(GetType(), operationId, "SmartPanelUC CreateConnection");
            return connection;
        }

        #endregion

        #region Private Methods

        private void CreateControls()
        {
            // The tree control is only created here; UpdateUi adds it to Controls.
            InformationStructure = new InformationStructureUc { WordSmartApplication = WordSmartApplication, Dock = DockStyle.Fill };
        }

        #endregion

        private void LoadRepository(Schema schema)
        {
            if (Repository == null)
                return;
            // A null schema falls back to the panel's current Schema.
            Repository.EvlenoSchema = schema ?? Schema;
        }

        public void SetCurrentConenction(ConnectionInfo connection)
        {
            CurrentConnection = connection;
        }

        public bool IsFeedbackEditorActive()
        {
            try
            {
                // Looks up a child control by the name "FeedbackUC"; the result is false when it
                // is absent, of another type, or the lookup throws.
                var control = Controls["FeedbackUC"];
                if (control != null)
                {
                    var uc = control as SmartOffice.TFSComponent.UC.FeedbackUC;
                    if (uc != null) return uc.FeedbackEditorIsActive;
                }
            }
            catch (Exception e)
            {
                LoggingHelper.LogException(GetType(), e);
            }
            catch
            {
            }
            return false;
        }


        #region Override Methods
        public override string PanelTitleName
        {
            get { return "Smart Panel"; }
        }

        public override void UpdateUi(Schema schema)
        {
            var operationId = LoggingHelper.LogOperationStart(GetType(), "UpdateUi(Schema schema)");

            // The repository is handed to the tree only on the first call, when the control is
            // added; later calls leave InformationStructure.Repository as it was.
            if (!Controls.Contains(InformationStructure))
            {
                InformationStructure.Repository = Repository;
                Controls.Add(InformationStructure);
            }

            LoggingHelper.LogDebug(GetType(), "LoadRepository(schema);");
            // The repository gets its schema before the tree is populated, and Schema is updated
            // only afterwards, so a null argument makes LoadRepository use the previous schema.
            LoadRepository(schema);
            LoggingHelper.LogDebug(GetType(), "InformationStructure.PopulateTree(schema);");
            InformationStructure.PopulateTree(schema);

            Schema = schema;

            var smartAddIn = WordSmartApplication as EVLENO.BaseWordAddIn.BaseSmartWordAddin;
            // Runs only when the host is a BaseSmartWordAddin.
            smartAddIn?.ApplyBulletedHeadingAndRemoveIt();
            LoggingHelper.LogOperationEnd(GetType(), operationId, "UpdateUi(Schema schema)");
        }


        public override void UpdateCurrentConnectionSchema(Schema newSchema)
        {
            // Only an opened connection is updated; both the schema object and its XmlSchema are
            // copied to it.
            if (_currentConnection == null || _currentConnection.State != ConnectionState.Opened)
                return;

            _currentConnection.EvlenoSchema = newSchema;
            _currentConnection.Schema = newSchema.XmlSchema;
        }

        void SmartPanelUcLoad(object sender, EventArgs e)
        {
        }

        #endregion

        #region Drag And Drop Methods

        public void DragDropTemplateCreation(Range range)
        {
            // Passes the panel's current Repository to the tree for the drop at the given range.
            InformationStructure.DragDropTemplateCreation(range, Repository);
        }
        #endregion

        #region Variables

        private InformationStructureUc _informationStructure;
        public OpenXmlDocumentProvider DocumentProvider
        {
            // Built once with the Repository in place at first access; a Repository set later does
            // not reach this provider.
            get { return _documentProvider ?? (_documentProvider = new OpenXmlDocumentProvider(Repository)); }
        }

        #endregion

        #region IAsyncPopulatedUserControl Implementation

        public IEnumerable<ITemplate<DataContextTag, string>> GetAllTemplates()
        {
            // Templates are loaded from the executing assembly using TemplatesXmlFilePath on the
            // first call and cached for later calls.
            if (_templates == null)
                _templates = Engine.LoadTemplates<DataContextTag, string>(Assembly.GetExecutingAssembly(),
                   this.TemplatesXmlFilePath);
            return _templates;
        }
        #endregion

        public void DisposeConnection()
        {
            // Drops the reference through the setter only; no close call is made here.
            this.CurrentConnection = null;
        }

        public void UpdateProperties()
        {
           // Read fresh from the document properties on each call via Document.Application, so
           // Document must have been set by the constructor; the value is stored only when a
           // repository exists.
           bool _isNonSmartTemplateBasedDocument = DocumentUtility.IsNonSmartTemplateBasedDocument(
                        Document.Application,
                        WordSmartApplication.PropertyXmlNamespace);
            if (Repository != null)
               Repository.IsNonSmartTemplateBasedDocument = _isNonSmartTemplateBasedDocument;
        }
    }

}
