using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LMLib;
using LMLib.Helpers;
using Microsoft.Office.Interop.Word;
using NTemplate;
using Spring.Context.Support;
using SmartOffice.TFSLibrary;
using SmartOffice.Word.BusinessLogic;
using SmartOffice.Word.TemplateLibrary;
using TalleFen.Properties;
using TalleFen.UC;
using EVLENO.Adaptor;
using EVLENO.BaseWordAddIn;
using EVLENO.BaseWordAddIn.UC;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Utility;
using EVLENO.XSD;
using Range = Microsoft.Office.Interop.Word.Range;

namespace TalleFen
{
    /// <summary>
    /// The Word add-in: the smart ribbon, the smart panel of each document window and the host callbacks.
    /// </summary>
    public partial class ThisAddIn
    {
        private const string AddInMessageTitle = "SmartWord4DevOps";

        private const string TemplateNamespace = "SmartOffice.Word.TemplateLibrary.GroupTemplates.";

        private readonly Context _context = new Context();

        /// <summary>
        /// The ribbon state of each open document, kept while a dialog runs or another document is active.
        /// </summary>
        public Dictionary<Document, DocumentRibbonState> RibbonState { get; } = new Dictionary<Document, DocumentRibbonState>();

        public override BaseSmartRibbon SmartRibbon => Globals.Ribbons.SmartOfficeRibbon;

        public override string MessageTitle => AddInMessageTitle;

        public override string PropertyXmlNamespace => SmartOfficeBusinessLogic.PropertyXmlNamespace;

        public override Context CurrentContext
        {
            get
            {
                _context.Application = this;
                return _context;
            }
        }

        /// <summary>
        /// Whether work items are published and read with their parent-child links.
        /// </summary>
        public bool EnableHierarchy => Settings.Default.EnableHierarchy;

        /// <summary>
        /// Whether the work item states and transitions are part of the schema.
        /// </summary>
        public bool EnableWorkFlow => Settings.Default.EnableWorkFlow;

        private void InternalStartup()
        {
            this.Startup += new EventHandler(ThisAddInStartup);
            this.Shutdown += new EventHandler(ThisAddInShutdown);
        }

        protected override void ThisAddInStartup(object sender, EventArgs e)
        {
            RegisterTemplates();
            LicenseWorkOnStartUp();
            base.ThisAddInStartup(sender, e);
        }

        /// <summary>
        /// Checks the product licence for this version once at start-up; the ribbon reads the result.
        /// </summary>
        protected override void LicenseWorkOnStartUp()
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            LiscenceManager.Instance.Validate(LicenseUtility.SmartOfficeProducts.SmartWord4TFS, version.Major, version.Minor);
        }

        /// <summary>
        /// The template engine makes each template of the templates XML from its object name through the object
        /// context. The configuration that mapped those names to classes is not part of the sources, so the names
        /// the code asks for (the group templates "Table", "Form" and "Bullet") are registered here.
        /// </summary>
        private static void RegisterTemplates()
        {
            var context = ContextRegistry.GetContext() as StaticApplicationContext;
            if (context == null)
                return;
            var library = typeof(DynamicTemplate).Assembly;
            context.RegisterPrototype("Table", library.GetType(TemplateNamespace + "TableTemplate", true));
            context.RegisterPrototype("Form", library.GetType(TemplateNamespace + "SimpleFormTemplate", true));
            context.RegisterPrototype("Bullet", library.GetType(TemplateNamespace + "BulletTemplate", true));
        }

        /// <summary>
        /// A document window becomes active: its smart panel is made, a smart document's schema and smart parts
        /// are read into it, and the ribbon takes the document's state.
        /// </summary>
        protected override void ApplicationWindowActivate(Document document, Window window)
        {
            if (document == null || IgnoreEvents)
                return;
            try
            {
                if (!ActiveDocumentList.Contains(document))
                    ActiveDocumentList.Add(document);
                RegisterActiveDocumentEvents();
                var smartPanelUc = (BaseUc ?? CreateBasePanelUc()) as SmartPanelUc;
                if (smartPanelUc == null)
                    return;
                var ribbon = Globals.Ribbons.SmartOfficeRibbon;
                var isSmartDocument = LoadRepository(document) && LoadInformationStructure(document);
                ribbon.ShowHideProjectInfo(isSmartDocument);
                if (isSmartDocument)
                {
                    ribbon.ShowProcessTemplateOption();
                    ribbon.SmartOfficeRibbonHelper.LoadCached(smartPanelUc.Schema, document, smartPanelUc.Repository, this);
                }
                ribbon.ResetRibbonState();
                SetRibbonState(document);
                ribbon.SmartOfficeRibbonHelper.InitializeDiscoverUc(smartPanelUc);
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
            }
        }

        /// <summary>
        /// Entering a smart part fills a drop-down with its field's allowed values and shows its work item's feedback,
        /// links and discussion in the panel when those are open.
        /// </summary>
        protected override void ActiveDocumentContentControlOnEnter(Microsoft.Office.Interop.Word.ContentControl contentcontrol)
        {
            var smartPanelUc = BaseUc as SmartPanelUc;
            if (IgnoreEvents || smartPanelUc?.Repository == null || smartPanelUc.IgnoreOnEnterEvent)
                return;
            try
            {
                var baseContentControl = smartPanelUc.Repository.RangeInsideControl(contentcontrol.Range);
                new WorkFlowBusinessLogic().FillControlWithAllowedValues(smartPanelUc.CurrentConnection, baseContentControl);
                var ribbon = Globals.Ribbons.SmartOfficeRibbon;
                ribbon.ShowFeedbackPanelOnEnter(baseContentControl, smartPanelUc);
                ribbon.ShowAllLinksPanelOnEnter(smartPanelUc);
                if (ribbon.SmartOfficeRibbonHelper.IsDiscussionAllow())
                    ribbon.SmartOfficeRibbonHelper.ShowDiscussionBoard(baseContentControl);
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
            }
        }

        /// <summary>
        /// Leaving a smart part marks it changed (for publish) when its value differs from the cached one.
        /// </summary>
        protected override void ActiveDocumentContentControlOnExit(Microsoft.Office.Interop.Word.ContentControl contentControl, ref bool cancel)
        {
            var smartPanelUc = BaseUc as SmartPanelUc;
            if (IgnoreEvents || smartPanelUc?.Repository == null)
                return;
            smartPanelUc.Repository.RangeInsideControl(contentControl.Range)?.SetDirtyValue();
        }

        /// <summary>
        /// A smart part deleted from the document leaves the repository.
        /// </summary>
        protected override void ActiveDocumentContentControlBeforeDelete(Microsoft.Office.Interop.Word.ContentControl oldContentControl, bool inUndoRedo)
        {
            if (!IgnoreEvents)
                (BaseUc as SmartPanelUc)?.Repository?.Remove(oldContentControl);
        }

        private void ThisAddInShutdown(object sender, EventArgs e)
        {
            DisposeExternalProcess();
        }

        public override BasePanelUc CreatenPanelInstance()
        {
            return new SmartPanelUc(this) { TemplatesXmlFilePath = "TalleFen.Resources.Templates.xml" };
        }

        /// <summary>
        /// The schema a smart document carries is shown in its panel, and the smart parts read from the document
        /// get their schema elements.
        /// </summary>
        protected override bool PopulateXmlSchema(BasePanelUc basePanelUc, Schema schema)
        {
            if (schema == null)
                return false;
            basePanelUc.UpdateUi(schema);
            SmartOfficeBusinessLogic.SetElementOfBaseContentControls(basePanelUc.Repository, schema, this);
            return true;
        }

        public override void OpenInformationStructure(Schema schema)
        {
            var smartPanelUc = (BaseUc ?? CreateBasePanelUc()) as SmartPanelUc;
            if (smartPanelUc == null)
                return;
            smartPanelUc.UpdateUi(schema);
            PatternPanelTaskPane.Visible = true;
        }

        public override void ConnectionEstablished()
        {
            SmartRibbon.EnableDisableRibbonButtons(true);
        }

        public override void ConnectionEstablishedWithSchema()
        {
            SmartRibbon.EnableDisableRibbonButtons(true);
            SmartRibbon.FillMenuWorkitemList();
        }

        public override void Publish()
        {
            Globals.Ribbons.SmartOfficeRibbon.Publish();
        }

        public override void BeforeConnect()
        {
            SetControlStateBeforeDialog();
        }

        public override void SaveDocumentXml(Document document, bool embedPropertiesXml = true)
        {
            var smartPanelUc = BaseUc as SmartPanelUc;
            if (smartPanelUc == null || smartPanelUc.Repository == null)
                return;
            var businessLogic = new SmartOfficeBusinessLogic(this, PropertyXmlNamespace);
            businessLogic.SaveXml(smartPanelUc.Schema, this, smartPanelUc.Repository, Globals.Ribbons.SmartOfficeRibbon.UseSaveOptimization);
            if (embedPropertiesXml)
                businessLogic.EmbedPropertiesXml(smartPanelUc.Repository, document);
        }

        public override void OnDropPatternPanelOccurred(int x, int y, object toString)
        {
            var smartPanelUc = BaseUc as SmartPanelUc;
            var range = Application.ActiveWindow.RangeFromPoint(x, y) as Range;
            if (smartPanelUc == null || range == null)
                return;
            smartPanelUc.DragDropTemplateCreation(range);
        }

        public override void OnDropMappingPanelOccurred(int x, int y, object toString)
        {
            var range = Application.ActiveWindow.RangeFromPoint(x, y) as Range;
            range?.Select();
        }

        /// <summary>
        /// Keeps the state of the ribbon's controls for the active document, so it can be restored after a
        /// dialog or when the document is activated again.
        /// </summary>
        public void SetControlStateBeforeDialog()
        {
            var document = ActiveDocument;
            if (document == null)
                return;
            var documentRibbonState = new DocumentRibbonState();
            foreach (var group in SmartRibbon.Tabs.SelectMany(tab => tab.Groups))
            {
                documentRibbonState.AddControl(FactoryRibbonControl(group, documentRibbonState));
                foreach (var control in group.Items)
                {
                    var controlState = FactoryRibbonControl(control, documentRibbonState);
                    if (controlState != null)
                        documentRibbonState.AddControl(controlState);
                }
            }
            RibbonState[document] = documentRibbonState;
        }

        /// <summary>
        /// The document's smart-part buttons (their templates) are kept with its ribbon state when the state is
        /// taken or restored, so Clear Smart Parts deletes the templates the document stores (quick parts,
        /// building blocks).
        /// </summary>
        protected override void RestoreExistingSubMenus(Microsoft.Office.Tools.Ribbon.RibbonMenu ribbonButton, List<ControlState> list, DocumentRibbonState documentRibbonState)
        {
            if (ribbonButton == Globals.Ribbons.SmartOfficeRibbon.menuAuthoringAvailableTemplates && ribbonButton.Items.Count > 0)
                documentRibbonState.SubMenus = ribbonButton.Items.ToList();
        }

        public override void SetRibbonState(Document document)
        {
            DocumentRibbonState documentRibbonState;
            if (document == null || !RibbonState.TryGetValue(document, out documentRibbonState))
                return;
            RestoreRibbonState(document, documentRibbonState);
        }

        protected override void RestoreRibbonState(Document document, DocumentRibbonState documentRibbonState)
        {
            foreach (var group in SmartRibbon.Tabs.SelectMany(tab => tab.Groups))
            {
                RestoreExistingControlState(group, documentRibbonState.GetExistingControlState(group), documentRibbonState);
                foreach (var control in group.Items)
                    RestoreExistingControlState(control, documentRibbonState.GetExistingControlState(control), documentRibbonState);
            }
        }

        /// <summary>
        /// The allowed values of a system field of the connected team project.
        /// </summary>
        public List<string> GetAvailableValues(Element element, List<Element> elements, string dependValue)
        {
            var smartPanelUc = BaseUc as SmartPanelUc;
            var teamProject = smartPanelUc?.CurrentConnection?.SelectedTeamProject;
            if (teamProject == null || element == null)
                return new List<string>();
            return teamProject.GetAllowedValues(string.IsNullOrEmpty(element.FieldName) ? element.Name : element.FieldName) ?? new List<string>();
        }

        /// <summary>
        /// Turns the paragraphs of the range into a bulleted list.
        /// </summary>
        public void CreateBullet(Range range)
        {
            if (range == null)
                return;
            range.ListFormat.ApplyBulletDefault();
        }

        public UserControl CreateControPropUc()
        {
            return new ControlPropUc(this);
        }

        public PropertyUc CreateDataPanel()
        {
            return new PropertyUc(this);
        }

        public QueryUC ShowWorkItemQuery(ConnectionInfo connectionInfo)
        {
            return connectionInfo == null ? null : TFSObjectFactory.CreateQueryUcObject(connectionInfo);
        }

        public override void DisposeExternalProcess()
        {
            (BaseUc as SmartPanelUc)?.DisposeConnection();
        }
    }
}
