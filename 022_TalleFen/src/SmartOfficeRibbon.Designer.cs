namespace TalleFen
{
    partial class SmartOfficeRibbon : EVLENO.BaseWordAddIn.BaseSmartRibbon
    {
        private System.ComponentModel.IContainer components = null;

        public SmartOfficeRibbon()
            : base(Globals.Factory.GetRibbonFactory())
        {
            InitializeComponent();
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SmartOfficeRibbon));
            this.separator4 = this.Factory.CreateRibbonSeparator();
            this.SmartOfficeTab = this.Factory.CreateRibbonTab();
            this.grpTFS = this.Factory.CreateRibbonGroup();
            this.menuProcessTemplate = this.Factory.CreateRibbonMenu();
            this.btnTeamProject = this.Factory.CreateRibbonButton();
            this.btnTfsLibrary = this.Factory.CreateRibbonButton();
            this.btnLocal = this.Factory.CreateRibbonButton();
            this.btnChooseTeamProject = this.Factory.CreateRibbonButton();
            this.btnWizard = this.Factory.CreateRibbonButton();
            this.splitBtnShowProcessTemplate = this.Factory.CreateRibbonSplitButton();
            this.btnUpdateSchema = this.Factory.CreateRibbonButton();
            this.btnShowProcessTemplate = this.Factory.CreateRibbonButton();
            this.btnGetWorkItem = this.Factory.CreateRibbonButton();
            this.btnPublish = this.Factory.CreateRibbonSplitButton();
            this.btnPublishSelection = this.Factory.CreateRibbonButton();
            this.menuQuery = this.Factory.CreateRibbonMenu();
            this.btnRefresh = this.Factory.CreateRibbonSplitButton();
            this.btnSelectedRefresh = this.Factory.CreateRibbonButton();
            this.btnRemoveProjectInfo = this.Factory.CreateRibbonButton();
            this.btnOpenInWeb = this.Factory.CreateRibbonButton();
            this.btnEditWorkitem = this.Factory.CreateRibbonButton();
            this.btnAllLinks = this.Factory.CreateRibbonButton();
            this.grpTemplateAuthoring = this.Factory.CreateRibbonGroup();
            this.menuAutoCreateSmartParts = this.Factory.CreateRibbonMenu();
            this.btnAutoCreateSmartParts = this.Factory.CreateRibbonButton();
            this.btnSelectionBasedSmartParts = this.Factory.CreateRibbonButton();
            this.btnCreateSmartParts = this.Factory.CreateRibbonButton();
            this.btnClearSmartParts = this.Factory.CreateRibbonButton();
            this.menuAvailableTemplates = this.Factory.CreateRibbonMenu();
            this.BtnReadDocument = this.Factory.CreateRibbonButton();
            this.grpDocumentAuthoring = this.Factory.CreateRibbonGroup();
            this.btnShowAuthorProcessTemplate = this.Factory.CreateRibbonButton();
            this.menuAuthoringAvailableTemplates = this.Factory.CreateRibbonMenu();
            this.btnValidate = this.Factory.CreateRibbonButton();
            this.btnIndent = this.Factory.CreateRibbonButton();
            this.btnOutdent = this.Factory.CreateRibbonButton();
            this.btnAddNewRow = this.Factory.CreateRibbonButton();
            this.btnCreateBullet = this.Factory.CreateRibbonButton();
            this.btnControlProperties = this.Factory.CreateRibbonButton();
            this.btnDocumentData = this.Factory.CreateRibbonButton();
            this.btnConverttotext = this.Factory.CreateRibbonButton();
            this.grpReverseEngineering = this.Factory.CreateRibbonGroup();
            this.btnAutoTag = this.Factory.CreateRibbonButton();
            this.grpFeedback = this.Factory.CreateRibbonGroup();
            this.btnFeedback = this.Factory.CreateRibbonButton();
            this.btnDiscussionBoard = this.Factory.CreateRibbonButton();
            this.grpAssist = this.Factory.CreateRibbonGroup();
            this.btnSmartPanel = this.Factory.CreateRibbonToggleButton();
            this.btnDiscover = this.Factory.CreateRibbonButton();
            this.btnProjectInformation = this.Factory.CreateRibbonButton();
            this.btnHelp = this.Factory.CreateRibbonButton();
            this.btnGetStarted = this.Factory.CreateRibbonButton();
            this.btnSupport = this.Factory.CreateRibbonButton();
            this.menuSendFeedback = this.Factory.CreateRibbonMenu();
            this.btnSendSmile = this.Factory.CreateRibbonButton();
            this.btnSendFrown = this.Factory.CreateRibbonButton();
            this.btnQueryBuilder = this.Factory.CreateRibbonButton();
            this.btnSmartOfficeForTfs = this.Factory.CreateRibbonButton();
            this.SmartOfficeReviewTab = this.Factory.CreateRibbonTab();
            this.grpTFSReview = this.Factory.CreateRibbonGroup();
            this.btnChooseTeamProjectReview = this.Factory.CreateRibbonButton();
            this.grpFeedbackReview = this.Factory.CreateRibbonGroup();
            this.btnFeedbackReview = this.Factory.CreateRibbonButton();
            this.btnDiscussionBoardReview = this.Factory.CreateRibbonButton();
            this.grpAssistReview = this.Factory.CreateRibbonGroup();
            this.btnProjectInformationReview = this.Factory.CreateRibbonButton();
            this.btnHelpReview = this.Factory.CreateRibbonButton();
            this.btnSmartOfficeForTfsReview = this.Factory.CreateRibbonButton();
            this.menuNewWorkItems = this.Factory.CreateRibbonMenu();
            this.SmartOfficeTab.SuspendLayout();
            this.grpTFS.SuspendLayout();
            this.grpTemplateAuthoring.SuspendLayout();
            this.grpDocumentAuthoring.SuspendLayout();
            this.grpReverseEngineering.SuspendLayout();
            this.grpFeedback.SuspendLayout();
            this.grpAssist.SuspendLayout();
            this.SmartOfficeReviewTab.SuspendLayout();
            this.grpTFSReview.SuspendLayout();
            this.grpFeedbackReview.SuspendLayout();
            this.grpAssistReview.SuspendLayout();
            this.SuspendLayout();
            //
            // separator4
            //
            this.separator4.Name = "separator4";
            //
            // SmartOfficeTab
            //
            this.SmartOfficeTab.Groups.Add(this.grpTFS);
            this.SmartOfficeTab.Groups.Add(this.grpTemplateAuthoring);
            this.SmartOfficeTab.Groups.Add(this.grpDocumentAuthoring);
            this.SmartOfficeTab.Groups.Add(this.grpReverseEngineering);
            this.SmartOfficeTab.Groups.Add(this.grpFeedback);
            this.SmartOfficeTab.Groups.Add(this.grpAssist);
            this.SmartOfficeTab.Label = MessageTitle;
            this.SmartOfficeTab.Name = "SmartOfficeTab";
            this.SmartOfficeTab.Visible = false;
            //
            // grpTFS
            //
            this.grpTFS.Items.Add(this.menuProcessTemplate);
            this.grpTFS.Items.Add(this.btnChooseTeamProject);
            this.grpTFS.Items.Add(this.btnWizard);
            this.grpTFS.Items.Add(this.splitBtnShowProcessTemplate);
            this.grpTFS.Items.Add(this.btnShowProcessTemplate);
            this.grpTFS.Items.Add(this.btnGetWorkItem);
            this.grpTFS.Items.Add(this.btnPublish);
            this.grpTFS.Items.Add(this.menuQuery);
            this.grpTFS.Items.Add(this.btnRefresh);
            this.grpTFS.Items.Add(this.btnRemoveProjectInfo);
            this.grpTFS.Items.Add(this.btnOpenInWeb);
            this.grpTFS.Items.Add(this.btnEditWorkitem);
            this.grpTFS.Items.Add(this.btnAllLinks);
            this.grpTFS.Label = "Azure DevOps Server(TFS)";
            this.grpTFS.Name = "grpTFS";
            //
            // menuProcessTemplate
            //
            this.menuProcessTemplate.ControlSize = global::Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.menuProcessTemplate.Dynamic = true;
            this.menuProcessTemplate.Image = ((System.Drawing.Image)(resources.GetObject("menuProcessTemplate.Image")));
            this.menuProcessTemplate.Items.Add(this.btnTeamProject);
            this.menuProcessTemplate.Items.Add(this.btnTfsLibrary);
            this.menuProcessTemplate.Items.Add(this.btnLocal);
            this.menuProcessTemplate.Label = "Choose Team Project";
            this.menuProcessTemplate.Name = "menuProcessTemplate";
            this.menuProcessTemplate.ScreenTip = "Choose Team Project";
            this.menuProcessTemplate.ShowImage = true;
            this.menuProcessTemplate.SuperTip = "Connect the Smart Word template to the desired Team resource";
            this.menuProcessTemplate.ItemsLoading += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.menuProcessTemplate_ItemsLoading);
            //
            // btnTeamProject
            //
            this.btnTeamProject.Image = ((System.Drawing.Image)(resources.GetObject("btnTeamProject.Image")));
            this.btnTeamProject.Label = "Team Project";
            this.btnTeamProject.Name = "btnTeamProject";
            this.btnTeamProject.ScreenTip = "Team Project";
            this.btnTeamProject.ShowImage = true;
            this.btnTeamProject.SuperTip = "Connect the Smart Word template to the Process template of a Team Project";
            this.btnTeamProject.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.BtnTeamProjectClick);
            //
            // btnTfsLibrary
            //
            this.btnTfsLibrary.Image = ((System.Drawing.Image)(resources.GetObject("btnTfsLibrary.Image")));
            this.btnTfsLibrary.Label = "Azure DevOps Server(TFS) Library";
            this.btnTfsLibrary.Name = "btnTfsLibrary";
            this.btnTfsLibrary.ScreenTip = "Azure DevOps Server(TFS) Library";
            this.btnTfsLibrary.ShowImage = true;
            this.btnTfsLibrary.SuperTip = "Connect the Smart Word template to a Azure DevOps Server(TFS) Process Template Library";
            this.btnTfsLibrary.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.BtnServerClick);
            //
            // btnLocal
            //
            this.btnLocal.Image = ((System.Drawing.Image)(resources.GetObject("btnLocal.Image")));
            this.btnLocal.Label = "Local";
            this.btnLocal.Name = "btnLocal";
            this.btnLocal.ScreenTip = "Local";
            this.btnLocal.ShowImage = true;
            this.btnLocal.SuperTip = "Connect the Smart Word template to a Process template placed on local machine";
            this.btnLocal.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.BtnLocalClick);
            //
            // btnChooseTeamProject
            //
            this.btnChooseTeamProject.ControlSize = global::Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnChooseTeamProject.Image = ((System.Drawing.Image)(resources.GetObject("btnChooseTeamProject.Image")));
            this.btnChooseTeamProject.Label = "Choose Team Project";
            this.btnChooseTeamProject.Name = "btnChooseTeamProject";
            this.btnChooseTeamProject.ScreenTip = "Choose Team Project";
            this.btnChooseTeamProject.ShowImage = true;
            this.btnChooseTeamProject.SuperTip = "Connect the document to a Team Project. This project is used to get/publish Work Items and perform other related tasks";
            this.btnChooseTeamProject.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.BtnChooseTeamProjectClick);
            //
            // btnWizard
            //
            this.btnWizard.ControlSize = global::Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnWizard.Enabled = false;
            this.btnWizard.Image = ((System.Drawing.Image)(resources.GetObject("btnWizard.Image")));
            this.btnWizard.Label = "Wizard";
            this.btnWizard.Name = "btnWizard";
            this.btnWizard.ScreenTip = "Wizard";
            this.btnWizard.ShowImage = true;
            this.btnWizard.SuperTip = "Provides simple steps for template creation & document authoring";
            this.btnWizard.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.BtnWizardClick);
            //
            // splitBtnShowProcessTemplate
            //
            this.splitBtnShowProcessTemplate.ControlSize = global::Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.splitBtnShowProcessTemplate.Image = ((System.Drawing.Image)(resources.GetObject("splitBtnShowProcessTemplate.Image")));
            this.splitBtnShowProcessTemplate.Items.Add(this.btnUpdateSchema);
            this.splitBtnShowProcessTemplate.Label = "Show Process Template";
            this.splitBtnShowProcessTemplate.Name = "splitBtnShowProcessTemplate";
            this.splitBtnShowProcessTemplate.ScreenTip = "Show Process Template";
            this.splitBtnShowProcessTemplate.SuperTip = "Display connected process template in the smart panel enabling user to create smart parts by adding controls of Work Items";
            this.splitBtnShowProcessTemplate.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.splitBtnShowProcessTemplate_Click);
            //
            // btnUpdateSchema
            //
            this.btnUpdateSchema.Image = ((System.Drawing.Image)(resources.GetObject("btnUpdateSchema.Image")));
            this.btnUpdateSchema.Label = "Update Process Template";
            this.btnUpdateSchema.Name = "btnUpdateSchema";
            this.btnUpdateSchema.ShowImage = true;
            this.btnUpdateSchema.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnUpdateSchema_Click);
            //
            // btnShowProcessTemplate
            //
            this.btnShowProcessTemplate.ControlSize = global::Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnShowProcessTemplate.Enabled = false;
            this.btnShowProcessTemplate.Image = ((System.Drawing.Image)(resources.GetObject("btnShowProcessTemplate.Image")));
            this.btnShowProcessTemplate.Label = "Show Process Template";
            this.btnShowProcessTemplate.Name = "btnShowProcessTemplate";
            this.btnShowProcessTemplate.ScreenTip = "Show Process Template";
            this.btnShowProcessTemplate.ShowImage = true;
            this.btnShowProcessTemplate.SuperTip = "Display Process Template in Smart Panel to enable user to create  Smart Parts in template";
            this.btnShowProcessTemplate.Visible = false;
            this.btnShowProcessTemplate.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.BtnShowProcessTemplateClick);
            //
            // btnGetWorkItem
            //
            this.btnGetWorkItem.ControlSize = global::Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnGetWorkItem.Enabled = false;
            this.btnGetWorkItem.Image = ((System.Drawing.Image)(resources.GetObject("btnGetWorkItem.Image")));
            this.btnGetWorkItem.Label = "Get WorkItem";
            this.btnGetWorkItem.Name = "btnGetWorkItem";
            this.btnGetWorkItem.ScreenTip = "Get WorkItem";
            this.btnGetWorkItem.ShowImage = true;
            this.btnGetWorkItem.SuperTip = "Get existing Work Items from Team Foundation Server and add them to the template";
            this.btnGetWorkItem.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.BtnGetWorkItemClick);
            //
            // btnPublish
            //
            this.btnPublish.ControlSize = global::Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnPublish.Enabled = false;
            this.btnPublish.Image = ((System.Drawing.Image)(resources.GetObject("btnPublish.Image")));
            this.btnPublish.Items.Add(this.btnPublishSelection);
            this.btnPublish.Label = "Publish";
            this.btnPublish.Name = "btnPublish";
            this.btnPublish.ScreenTip = "Publish";
            this.btnPublish.SuperTip = "Publish and update the changes in Work Items from the template or document to Team Foundation Server.";
            this.btnPublish.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.BtnPublishClick);
            //
            // btnPublishSelection
            //
            this.btnPublishSelection.Image = ((System.Drawing.Image)(resources.GetObject("btnPublishSelection.Image")));
            this.btnPublishSelection.Label = "Publish Selected";
            this.btnPublishSelection.Name = "btnPublishSelection";
            this.btnPublishSelection.ShowImage = true;
            this.btnPublishSelection.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.BtnPublishClick);
            //
            // menuQuery
            //
            this.menuQuery.ControlSize = global::Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.menuQuery.Dynamic = true;
            this.menuQuery.Enabled = false;
            this.menuQuery.Image = ((System.Drawing.Image)(resources.GetObject("menuQuery.Image")));
            this.menuQuery.Label = "Queries";
            this.menuQuery.Name = "menuQuery";
            this.menuQuery.ScreenTip = "Queries";
            this.menuQuery.ShowImage = true;
            this.menuQuery.SuperTip = "Populate the template by running saved Queries  with Work Items";
            this.menuQuery.ItemsLoading += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.MenuQueryItemsLoading);
            //
            // btnRefresh
            //
            this.btnRefresh.ControlSize = global::Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnRefresh.Enabled = false;
            this.btnRefresh.Image = ((System.Drawing.Image)(resources.GetObject("btnRefresh.Image")));
            this.btnRefresh.Items.Add(this.btnSelectedRefresh);
            this.btnRefresh.Label = "Refresh";
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.ScreenTip = "Refresh";
            this.btnRefresh.SuperTip = "Refresh the template to match any changes applied to Work Items on Team Foundation Server";
            this.btnRefresh.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.BtnRefreshClick);
            //
            // btnSelectedRefresh
            //
            this.btnSelectedRefresh.Image = ((System.Drawing.Image)(resources.GetObject("btnSelectedRefresh.Image")));
            this.btnSelectedRefresh.Label = "Refresh Selected";
            this.btnSelectedRefresh.Name = "btnSelectedRefresh";
            this.btnSelectedRefresh.ShowImage = true;
            this.btnSelectedRefresh.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.BtnRefreshClick);
            //
            // btnRemoveProjectInfo
            //
            this.btnRemoveProjectInfo.ControlSize = global::Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnRemoveProjectInfo.Enabled = false;
            this.btnRemoveProjectInfo.Image = ((System.Drawing.Image)(resources.GetObject("btnRemoveProjectInfo.Image")));
            this.btnRemoveProjectInfo.Label = "Remove Team Project";
            this.btnRemoveProjectInfo.Name = "btnRemoveProjectInfo";
            this.btnRemoveProjectInfo.ScreenTip = "Remove Team Project";
            this.btnRemoveProjectInfo.ShowImage = true;
            this.btnRemoveProjectInfo.SuperTip = "Break the link between the document/template and the connected Team Project";
            this.btnRemoveProjectInfo.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.BtnRemoveProjectInfoClick);
            //
            // btnOpenInWeb
            //
            this.btnOpenInWeb.Enabled = false;
            this.btnOpenInWeb.Image = ((System.Drawing.Image)(resources.GetObject("btnOpenInWeb.Image")));
            this.btnOpenInWeb.Label = "Open in Web Access";
            this.btnOpenInWeb.Name = "btnOpenInWeb";
            this.btnOpenInWeb.ScreenTip = "Open in Web Access";
            this.btnOpenInWeb.ShowImage = true;
            this.btnOpenInWeb.SuperTip = "Open the selected Work Item or Project Information in browser";
            this.btnOpenInWeb.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.BtnOpenInWebClick);
            //
            // btnEditWorkitem
            //
            this.btnEditWorkitem.Enabled = false;
            this.btnEditWorkitem.Image = ((System.Drawing.Image)(resources.GetObject("btnEditWorkitem.Image")));
            this.btnEditWorkitem.Label = "Edit WorkItem";
            this.btnEditWorkitem.Name = "btnEditWorkitem";
            this.btnEditWorkitem.ScreenTip = "Edit WorkItem";
            this.btnEditWorkitem.ShowImage = true;
            this.btnEditWorkitem.SuperTip = "Edit selected Work Item while staying in MS-Word";
            this.btnEditWorkitem.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.SplitBtnEditWorkitemClick);
            //
            // btnAllLinks
            //
            this.btnAllLinks.Enabled = false;
            this.btnAllLinks.Image = ((System.Drawing.Image)(resources.GetObject("btnAllLinks.Image")));
            this.btnAllLinks.Label = "Show All Links";
            this.btnAllLinks.Name = "btnAllLinks";
            this.btnAllLinks.ScreenTip = "Show All Links";
            this.btnAllLinks.ShowImage = true;
            this.btnAllLinks.SuperTip = "Shows All Links Tab within the Smart Panel. " +
                "This tab contains options to show/create/delete links of work item.";
            this.btnAllLinks.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnAllLinks_Click);
            //
            // grpTemplateAuthoring
            //
            this.grpTemplateAuthoring.Items.Add(this.menuAutoCreateSmartParts);
            this.grpTemplateAuthoring.Items.Add(this.btnCreateSmartParts);
            this.grpTemplateAuthoring.Items.Add(this.btnClearSmartParts);
            this.grpTemplateAuthoring.Items.Add(this.menuAvailableTemplates);
            this.grpTemplateAuthoring.Items.Add(this.BtnReadDocument);
            this.grpTemplateAuthoring.Label = "Template Designing";
            this.grpTemplateAuthoring.Name = "grpTemplateAuthoring";
            //
            // menuAutoCreateSmartParts
            //
            this.menuAutoCreateSmartParts.ControlSize = global::Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.menuAutoCreateSmartParts.Image = ((System.Drawing.Image)(resources.GetObject("menuAutoCreateSmartParts.Image")));
            this.menuAutoCreateSmartParts.Items.Add(this.btnAutoCreateSmartParts);
            this.menuAutoCreateSmartParts.Items.Add(this.btnSelectionBasedSmartParts);
            this.menuAutoCreateSmartParts.Label = "Create Smart Parts";
            this.menuAutoCreateSmartParts.Name = "menuAutoCreateSmartParts";
            this.menuAutoCreateSmartParts.ScreenTip = "Create Smart Parts";
            this.menuAutoCreateSmartParts.ShowImage = true;
            this.menuAutoCreateSmartParts.SuperTip = "Automatically or Selection based create Smart Parts by detecting the controls add" +
                "ed in the template";
            //
            // btnAutoCreateSmartParts
            //
            this.btnAutoCreateSmartParts.Image = ((System.Drawing.Image)(resources.GetObject("btnAutoCreateSmartParts.Image")));
            this.btnAutoCreateSmartParts.Label = "Auto Create Smart Parts";
            this.btnAutoCreateSmartParts.Name = "btnAutoCreateSmartParts";
            this.btnAutoCreateSmartParts.ScreenTip = "Auto Create Smart Parts";
            this.btnAutoCreateSmartParts.ShowImage = true;
            this.btnAutoCreateSmartParts.SuperTip = "Automatically create Smart Parts by detecting the controls added in the template" +
            "";
            this.btnAutoCreateSmartParts.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnAutoCreateSmartParts_Click);
            //
            // btnSelectionBasedSmartParts
            //
            this.btnSelectionBasedSmartParts.Image = ((System.Drawing.Image)(resources.GetObject("btnSelectionBasedSmartParts.Image")));
            this.btnSelectionBasedSmartParts.Label = "Selection based Smart Parts";
            this.btnSelectionBasedSmartParts.Name = "btnSelectionBasedSmartParts";
            this.btnSelectionBasedSmartParts.ScreenTip = "Selection based Smart Parts";
            this.btnSelectionBasedSmartParts.ShowImage = true;
            this.btnSelectionBasedSmartParts.SuperTip = "Create Smart Parts based on controls selected by the user";
            this.btnSelectionBasedSmartParts.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.BtnSelectionBasedSmartPartsClick);
            //
            // btnCreateSmartParts
            //
            this.btnCreateSmartParts.ControlSize = global::Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnCreateSmartParts.Enabled = false;
            this.btnCreateSmartParts.Image = ((System.Drawing.Image)(resources.GetObject("btnCreateSmartParts.Image")));
            this.btnCreateSmartParts.Label = "Auto Create Smart Parts";
            this.btnCreateSmartParts.Name = "btnCreateSmartParts";
            this.btnCreateSmartParts.ShowImage = true;
            this.btnCreateSmartParts.SuperTip = "Automatically create Smart Parts by detecting the controls added in the template" +
            "";
            this.btnCreateSmartParts.Visible = false;
            this.btnCreateSmartParts.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.BtnCreateSmartPartsClick);
            //
            // btnClearSmartParts
            //
            this.btnClearSmartParts.ControlSize = global::Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnClearSmartParts.Enabled = false;
            this.btnClearSmartParts.Image = ((System.Drawing.Image)(resources.GetObject("btnClearSmartParts.Image")));
            this.btnClearSmartParts.Label = "Clear Smart Parts";
            this.btnClearSmartParts.Name = "btnClearSmartParts";
            this.btnClearSmartParts.ScreenTip = "Clear Smart Parts";
            this.btnClearSmartParts.ShowImage = true;
            this.btnClearSmartParts.SuperTip = "Delete all the Smart Parts created in the template";
            this.btnClearSmartParts.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.BtnClearSmartPartsClick);
            //
            // menuAvailableTemplates
            //
            this.menuAvailableTemplates.ControlSize = global::Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.menuAvailableTemplates.Dynamic = true;
            this.menuAvailableTemplates.Enabled = false;
            this.menuAvailableTemplates.Image = ((System.Drawing.Image)(resources.GetObject("menuAvailableTemplates.Image")));
            this.menuAvailableTemplates.Label = "Insert Smart Part";
            this.menuAvailableTemplates.Name = "menuAvailableTemplates";
            this.menuAvailableTemplates.OfficeImageId = "CustomGallery1";
            this.menuAvailableTemplates.ShowImage = true;
            this.menuAvailableTemplates.SuperTip = "Insert the desired Smart Part that was created in the Template Designing Mode";
            this.menuAvailableTemplates.Visible = false;
            //
            // BtnReadDocument
            //
            this.BtnReadDocument.ControlSize = global::Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.BtnReadDocument.Enabled = false;
            this.BtnReadDocument.Label = "Auto Learn";
            this.BtnReadDocument.Name = "BtnReadDocument";
            this.BtnReadDocument.ScreenTip = "Learn Document";
            this.BtnReadDocument.ShowImage = true;
            this.BtnReadDocument.SuperTip = "Learn Document";
            this.BtnReadDocument.Visible = false;
            this.BtnReadDocument.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.BtnReadDocument_Click);
            //
            // grpDocumentAuthoring
            //
            this.grpDocumentAuthoring.Items.Add(this.btnShowAuthorProcessTemplate);
            this.grpDocumentAuthoring.Items.Add(this.menuAuthoringAvailableTemplates);
            this.grpDocumentAuthoring.Items.Add(this.btnValidate);
            this.grpDocumentAuthoring.Items.Add(this.btnIndent);
            this.grpDocumentAuthoring.Items.Add(this.btnOutdent);
            this.grpDocumentAuthoring.Items.Add(this.btnAddNewRow);
            this.grpDocumentAuthoring.Items.Add(this.btnCreateBullet);
            this.grpDocumentAuthoring.Items.Add(this.btnControlProperties);
            this.grpDocumentAuthoring.Items.Add(this.btnDocumentData);
            this.grpDocumentAuthoring.Items.Add(this.btnConverttotext);
            this.grpDocumentAuthoring.Label = "Document Authoring";
            this.grpDocumentAuthoring.Name = "grpDocumentAuthoring";
            //
            // btnShowAuthorProcessTemplate
            //
            this.btnShowAuthorProcessTemplate.ControlSize = global::Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnShowAuthorProcessTemplate.Enabled = false;
            this.btnShowAuthorProcessTemplate.Image = ((System.Drawing.Image)(resources.GetObject("btnShowAuthorProcessTemplate.Image")));
            this.btnShowAuthorProcessTemplate.Label = "Show Process Template";
            this.btnShowAuthorProcessTemplate.Name = "btnShowAuthorProcessTemplate";
            this.btnShowAuthorProcessTemplate.OfficeImageId = "XmlStructure";
            this.btnShowAuthorProcessTemplate.ShowImage = true;
            this.btnShowAuthorProcessTemplate.SuperTip = "Display Process Template Controls in the Smart Panel. These controls are used to " +
                "create the Smart Parts in the template (same as in Designing)";
            this.btnShowAuthorProcessTemplate.Visible = false;
            this.btnShowAuthorProcessTemplate.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.BtnShowAuthorProcessTemplateClick);
            //
            // menuAuthoringAvailableTemplates
            //
            this.menuAuthoringAvailableTemplates.ControlSize = global::Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.menuAuthoringAvailableTemplates.Dynamic = true;
            this.menuAuthoringAvailableTemplates.Image = ((System.Drawing.Image)(resources.GetObject("menuAuthoringAvailableTemplates.Image")));
            this.menuAuthoringAvailableTemplates.Label = "Insert Smart Part";
            this.menuAuthoringAvailableTemplates.Name = "menuAuthoringAvailableTemplates";
            this.menuAuthoringAvailableTemplates.ScreenTip = "Insert Smart Part";
            this.menuAuthoringAvailableTemplates.ShowImage = true;
            this.menuAuthoringAvailableTemplates.SuperTip = "Insert the desired Smart Part that was created in the Template Designing Mode";
            this.menuAuthoringAvailableTemplates.Visible = false;
            //
            // btnValidate
            //
            this.btnValidate.ControlSize = global::Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnValidate.Enabled = false;
            this.btnValidate.Image = ((System.Drawing.Image)(resources.GetObject("btnValidate.Image")));
            this.btnValidate.Label = "Validate";
            this.btnValidate.Name = "btnValidate";
            this.btnValidate.ShowImage = true;
            this.btnValidate.SuperTip = "Validate the control values given by the user  with respect to the fields of Work" +
            " Items in the Process template";
            this.btnValidate.Visible = false;
            this.btnValidate.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.BtnValidateClick);
            //
            // btnIndent
            //
            this.btnIndent.Enabled = false;
            this.btnIndent.Image = ((System.Drawing.Image)(resources.GetObject("btnIndent.Image")));
            this.btnIndent.Label = "Make Sub";
            this.btnIndent.Name = "btnIndent";
            this.btnIndent.ScreenTip = "Make Sub";
            this.btnIndent.ShowImage = true;
            this.btnIndent.SuperTip = "Indent the controls to the next tree level to establish child association";
            this.btnIndent.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.BtnIndentClick);
            //
            // btnOutdent
            //
            this.btnOutdent.Enabled = false;
            this.btnOutdent.Image = ((System.Drawing.Image)(resources.GetObject("btnOutdent.Image")));
            this.btnOutdent.Label = "UnSub";
            this.btnOutdent.Name = "btnOutdent";
            this.btnOutdent.ScreenTip = "UnSub";
            this.btnOutdent.ShowImage = true;
            this.btnOutdent.SuperTip = "Outdent the controls to the previous tree level to make a parent or undo a child " +
                "association";
            this.btnOutdent.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.BtnOutdentClick);
            //
            // btnAddNewRow
            //
            this.btnAddNewRow.Enabled = false;
            this.btnAddNewRow.Image = ((System.Drawing.Image)(resources.GetObject("btnAddNewRow.Image")));
            this.btnAddNewRow.Label = "Add Row";
            this.btnAddNewRow.Name = "btnAddNewRow";
            this.btnAddNewRow.ScreenTip = "Add Row";
            this.btnAddNewRow.ShowImage = true;
            this.btnAddNewRow.SuperTip = "Add rows in a table to enter values for new Work Item. This is used for rapid add" +
            "ition of Work items";
            this.btnAddNewRow.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.BtnAddNewRowClick);
            //
            // btnCreateBullet
            //
            this.btnCreateBullet.Enabled = false;
            this.btnCreateBullet.Image = ((System.Drawing.Image)(resources.GetObject("btnCreateBullet.Image")));
            this.btnCreateBullet.Label = "Add Bullet";
            this.btnCreateBullet.Name = "btnCreateBullet";
            this.btnCreateBullet.ScreenTip = "Add Bullet";
            this.btnCreateBullet.ShowImage = true;
            this.btnCreateBullet.SuperTip = "Create a bulleted list to enter values for a  new Work Item";
            this.btnCreateBullet.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.BtnCreateBulletClick);
            //
            // btnControlProperties
            //
            this.btnControlProperties.Enabled = false;
            this.btnControlProperties.Image = ((System.Drawing.Image)(resources.GetObject("btnControlProperties.Image")));
            this.btnControlProperties.Label = "Control Properties";
            this.btnControlProperties.Name = "btnControlProperties";
            this.btnControlProperties.ScreenTip = "Control Properties";
            this.btnControlProperties.ShowImage = true;
            this.btnControlProperties.SuperTip = "Display the properties of the selected control in the Smart Panel";
            this.btnControlProperties.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.BtnControlPropertiesClick);
            //
            // btnDocumentData
            //
            this.btnDocumentData.Enabled = false;
            this.btnDocumentData.Image = ((System.Drawing.Image)(resources.GetObject("btnDocumentData.Image")));
            this.btnDocumentData.Label = "Document Data";
            this.btnDocumentData.Name = "btnDocumentData";
            this.btnDocumentData.ScreenTip = "Document Data";
            this.btnDocumentData.ShowImage = true;
            this.btnDocumentData.SuperTip = "Display the association and properties of Work Items in the Smart panel, as auth" +
            "ored in the template";
            this.btnDocumentData.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.BtnDocumentDataClick);
            //
            // btnConverttotext
            //
            this.btnConverttotext.Image = ((System.Drawing.Image)(resources.GetObject("btnConverttotext.Image")));
            this.btnConverttotext.Label = "Convert To Text";
            this.btnConverttotext.Name = "btnConverttotext";
            this.btnConverttotext.ShowImage = true;
            this.btnConverttotext.SuperTip = "To convert bulleted text into plain text";
            this.btnConverttotext.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.BtnConverttotextClick);
            //
            // grpReverseEngineering
            //
            this.grpReverseEngineering.Items.Add(this.btnAutoTag);
            this.grpReverseEngineering.Label = "Reverse Engineering";
            this.grpReverseEngineering.Name = "grpReverseEngineering";
            //
            // btnAutoTag
            //
            this.btnAutoTag.ControlSize = global::Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnAutoTag.Image = ((System.Drawing.Image)(resources.GetObject("btnAutoTag.Image")));
            this.btnAutoTag.Label = "Auto Tag";
            this.btnAutoTag.Name = "btnAutoTag";
            this.btnAutoTag.ShowImage = true;
            this.btnAutoTag.SuperTip = "To convert content into Smart content.";
            this.btnAutoTag.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnAutoTag_Click);
            //
            // grpFeedback
            //
            this.grpFeedback.Items.Add(this.btnFeedback);
            this.grpFeedback.Items.Add(this.btnDiscussionBoard);
            this.grpFeedback.Label = "Collaboration";
            this.grpFeedback.Name = "grpFeedback";
            //
            // btnFeedback
            //
            this.btnFeedback.ControlSize = global::Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnFeedback.Enabled = false;
            this.btnFeedback.Image = ((System.Drawing.Image)(resources.GetObject("btnFeedback.Image")));
            this.btnFeedback.Label = "Feedback";
            this.btnFeedback.Name = "btnFeedback";
            this.btnFeedback.ScreenTip = "Feedback";
            this.btnFeedback.ShowImage = true;
            this.btnFeedback.SuperTip = "Used to provide feedback from users. The details of the feedback are stored in a" +
            " Feedback Work Item created on Azure DevOps Server(TFS).";
            this.btnFeedback.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.BtnFeedbackClick);
            //
            // btnDiscussionBoard
            //
            this.btnDiscussionBoard.ControlSize = global::Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnDiscussionBoard.Enabled = false;
            this.btnDiscussionBoard.Image = ((System.Drawing.Image)(resources.GetObject("btnDiscussionBoard.Image")));
            this.btnDiscussionBoard.Label = "Discussion Board";
            this.btnDiscussionBoard.Name = "btnDiscussionBoard";
            this.btnDiscussionBoard.ShowImage = true;
            this.btnDiscussionBoard.SuperTip = "To facilitate discussion between users using an online discussion board. ";
            this.btnDiscussionBoard.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnDiscussionBoard_Click);
            //
            // grpAssist
            //
            this.grpAssist.Items.Add(this.btnSmartPanel);
            this.grpAssist.Items.Add(this.btnDiscover);
            this.grpAssist.Items.Add(this.btnProjectInformation);
            this.grpAssist.Items.Add(this.btnHelp);
            this.grpAssist.Items.Add(this.btnGetStarted);
            this.grpAssist.Items.Add(this.btnSupport);
            this.grpAssist.Items.Add(this.menuSendFeedback);
            this.grpAssist.Items.Add(this.btnQueryBuilder);
            this.grpAssist.Items.Add(this.btnSmartOfficeForTfs);
            this.grpAssist.Label = "Assist";
            this.grpAssist.Name = "grpAssist";
            //
            // btnSmartPanel
            //
            this.btnSmartPanel.ControlSize = global::Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnSmartPanel.Enabled = false;
            this.btnSmartPanel.Image = ((System.Drawing.Image)(resources.GetObject("btnSmartPanel.Image")));
            this.btnSmartPanel.Label = "Smart Panel";
            this.btnSmartPanel.Name = "btnSmartPanel";
            this.btnSmartPanel.ShowImage = true;
            this.btnSmartPanel.Visible = false;
            this.btnSmartPanel.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.BtnSmartPanelClick);
            //
            // btnDiscover
            //
            this.btnDiscover.ControlSize = global::Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnDiscover.Image = global::TalleFen.Properties.Resources.Discover;
            this.btnDiscover.Label = "Discover";
            this.btnDiscover.Name = "btnDiscover";
            this.btnDiscover.ScreenTip = "Discover SmartWord4DevOps";
            this.btnDiscover.ShowImage = true;
            this.btnDiscover.SuperTip = "Discover SmartWord4DevOps";
            this.btnDiscover.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnDiscover_Click);
            //
            // btnProjectInformation
            //
            this.btnProjectInformation.ControlSize = global::Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnProjectInformation.Image = ((System.Drawing.Image)(resources.GetObject("btnProjectInformation.Image")));
            this.btnProjectInformation.Label = "Project Information";
            this.btnProjectInformation.Name = "btnProjectInformation";
            this.btnProjectInformation.ScreenTip = "Project Information";
            this.btnProjectInformation.ShowImage = true;
            this.btnProjectInformation.SuperTip = "Display the Team Project details";
            this.btnProjectInformation.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.BtnProjectInformationClick);
            //
            // btnHelp
            //
            this.btnHelp.Image = ((System.Drawing.Image)(resources.GetObject("btnHelp.Image")));
            this.btnHelp.Label = "Help";
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.ScreenTip = "Help";
            this.btnHelp.ShowImage = true;
            this.btnHelp.SuperTip = "Launch the Add-in help";
            this.btnHelp.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.BtnHelpClick);
            //
            // btnGetStarted
            //
            this.btnGetStarted.Image = ((System.Drawing.Image)(resources.GetObject("btnGetStarted.Image")));
            this.btnGetStarted.Label = "Get Started";
            this.btnGetStarted.Name = "btnGetStarted";
            this.btnGetStarted.ShowImage = true;
            this.btnGetStarted.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnGetStarted_Click);
            //
            // btnSupport
            //
            this.btnSupport.Image = ((System.Drawing.Image)(resources.GetObject("btnSupport.Image")));
            this.btnSupport.Label = "Support";
            this.btnSupport.Name = "btnSupport";
            this.btnSupport.ShowImage = true;
            this.btnSupport.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnSupport_Click);
            //
            // menuSendFeedback
            //
            this.menuSendFeedback.Image = ((System.Drawing.Image)(resources.GetObject("menuSendFeedback.Image")));
            this.menuSendFeedback.Items.Add(this.btnSendSmile);
            this.menuSendFeedback.Items.Add(this.btnSendFrown);
            this.menuSendFeedback.Label = " ";
            this.menuSendFeedback.Name = "menuSendFeedback";
            this.menuSendFeedback.ShowImage = true;
            //
            // btnSendSmile
            //
            this.btnSendSmile.Image = ((System.Drawing.Image)(resources.GetObject("btnSendSmile.Image")));
            this.btnSendSmile.Label = "Send a &Smile...";
            this.btnSendSmile.Name = "btnSendSmile";
            this.btnSendSmile.ShowImage = true;
            this.btnSendSmile.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnSendSmile_Click);
            //
            // btnSendFrown
            //
            this.btnSendFrown.Image = ((System.Drawing.Image)(resources.GetObject("btnSendFrown.Image")));
            this.btnSendFrown.Label = "Send a &Frown...";
            this.btnSendFrown.Name = "btnSendFrown";
            this.btnSendFrown.ShowImage = true;
            this.btnSendFrown.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnSendFrown_Click);
            //
            // btnQueryBuilder
            //
            this.btnQueryBuilder.Label = "Query Builder";
            this.btnQueryBuilder.Name = "btnQueryBuilder";
            this.btnQueryBuilder.Visible = false;
            this.btnQueryBuilder.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnQueryBuilder_Click);
            //
            // btnSmartOfficeForTfs
            //
            this.btnSmartOfficeForTfs.ControlSize = global::Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnSmartOfficeForTfs.Image = ((System.Drawing.Image)(resources.GetObject("btnSmartOfficeForTfs.Image")));
            this.btnSmartOfficeForTfs.Label = "About";
            this.btnSmartOfficeForTfs.Name = "btnSmartOfficeForTfs";
            this.btnSmartOfficeForTfs.ScreenTip = "About";
            this.btnSmartOfficeForTfs.ShowImage = true;
            this.btnSmartOfficeForTfs.SuperTip = "Display the About splash screen for the Smart Word add-in for MS-Word";
            this.btnSmartOfficeForTfs.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.BtnSmartOfficeForTfsClick);
            //
            // SmartOfficeReviewTab
            //
            this.SmartOfficeReviewTab.Groups.Add(this.grpTFSReview);
            this.SmartOfficeReviewTab.Groups.Add(this.grpFeedbackReview);
            this.SmartOfficeReviewTab.Groups.Add(this.grpAssistReview);
            this.SmartOfficeReviewTab.Label = "SmartWord4DevOps Review";
            this.SmartOfficeReviewTab.Name = "SmartOfficeReviewTab";
            this.SmartOfficeReviewTab.Visible = false;
            //
            // grpTFSReview
            //
            this.grpTFSReview.Items.Add(this.btnChooseTeamProjectReview);
            this.grpTFSReview.Label = "Azure DevOps Server(TFS)";
            this.grpTFSReview.Name = "grpTFSReview";
            this.grpTFSReview.Visible = false;
            //
            // btnChooseTeamProjectReview
            //
            this.btnChooseTeamProjectReview.ControlSize = global::Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnChooseTeamProjectReview.Enabled = false;
            this.btnChooseTeamProjectReview.Image = ((System.Drawing.Image)(resources.GetObject("btnChooseTeamProjectReview.Image")));
            this.btnChooseTeamProjectReview.Label = "Connect";
            this.btnChooseTeamProjectReview.Name = "btnChooseTeamProjectReview";
            this.btnChooseTeamProjectReview.ScreenTip = "Choose Team Project";
            this.btnChooseTeamProjectReview.ShowImage = true;
            this.btnChooseTeamProjectReview.SuperTip = "Connect the document to a Team Project. This project is used to get/publish Work" +
            " Items and perform other related tasks";
            //
            // grpFeedbackReview
            //
            this.grpFeedbackReview.Items.Add(this.btnFeedbackReview);
            this.grpFeedbackReview.Items.Add(this.btnDiscussionBoardReview);
            this.grpFeedbackReview.Label = "Collaboration";
            this.grpFeedbackReview.Name = "grpFeedbackReview";
            //
            // btnFeedbackReview
            //
            this.btnFeedbackReview.ControlSize = global::Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnFeedbackReview.Enabled = false;
            this.btnFeedbackReview.Image = ((System.Drawing.Image)(resources.GetObject("btnFeedbackReview.Image")));
            this.btnFeedbackReview.Label = "Feedback";
            this.btnFeedbackReview.Name = "btnFeedbackReview";
            this.btnFeedbackReview.ScreenTip = "Feedback";
            this.btnFeedbackReview.ShowImage = true;
            this.btnFeedbackReview.SuperTip = "Used to provide feedback from users. The details of the feedback are stored in a" +
            " Feedback Work Item created on Azure DevOps Server(TFS).";
            this.btnFeedbackReview.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.BtnFeedbackClick);
            //
            // btnDiscussionBoardReview
            //
            this.btnDiscussionBoardReview.ControlSize = global::Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnDiscussionBoardReview.Enabled = false;
            this.btnDiscussionBoardReview.Image = ((System.Drawing.Image)(resources.GetObject("btnDiscussionBoardReview.Image")));
            this.btnDiscussionBoardReview.Label = "Discussion Board";
            this.btnDiscussionBoardReview.Name = "btnDiscussionBoardReview";
            this.btnDiscussionBoardReview.ShowImage = true;
            this.btnDiscussionBoardReview.SuperTip = "To facilitate discussion between users using an online discussion board. ";
            this.btnDiscussionBoardReview.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.btnDiscussionBoard_Click);
            //
            // grpAssistReview
            //
            this.grpAssistReview.Items.Add(this.btnProjectInformationReview);
            this.grpAssistReview.Items.Add(this.btnHelpReview);
            this.grpAssistReview.Items.Add(this.btnSmartOfficeForTfsReview);
            this.grpAssistReview.Label = "Assist";
            this.grpAssistReview.Name = "grpAssistReview";
            //
            // btnProjectInformationReview
            //
            this.btnProjectInformationReview.ControlSize = global::Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnProjectInformationReview.Image = ((System.Drawing.Image)(resources.GetObject("btnProjectInformationReview.Image")));
            this.btnProjectInformationReview.Label = "Project Information";
            this.btnProjectInformationReview.Name = "btnProjectInformationReview";
            this.btnProjectInformationReview.ScreenTip = "Project Information";
            this.btnProjectInformationReview.ShowImage = true;
            this.btnProjectInformationReview.SuperTip = "Display the Team Project details in Smart Panel";
            this.btnProjectInformationReview.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.BtnProjectInformationClick);
            //
            // btnHelpReview
            //
            this.btnHelpReview.ControlSize = global::Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnHelpReview.Image = ((System.Drawing.Image)(resources.GetObject("btnHelpReview.Image")));
            this.btnHelpReview.Label = "Help";
            this.btnHelpReview.Name = "btnHelpReview";
            this.btnHelpReview.ScreenTip = "Help";
            this.btnHelpReview.ShowImage = true;
            this.btnHelpReview.SuperTip = "Launch the Add-in help";
            this.btnHelpReview.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.BtnHelpClick);
            //
            // btnSmartOfficeForTfsReview
            //
            this.btnSmartOfficeForTfsReview.ControlSize = global::Microsoft.Office.Core.RibbonControlSize.RibbonControlSizeLarge;
            this.btnSmartOfficeForTfsReview.Image = ((System.Drawing.Image)(resources.GetObject("btnSmartOfficeForTfsReview.Image")));
            this.btnSmartOfficeForTfsReview.Label = "About";
            this.btnSmartOfficeForTfsReview.Name = "btnSmartOfficeForTfsReview";
            this.btnSmartOfficeForTfsReview.ScreenTip = "About";
            this.btnSmartOfficeForTfsReview.ShowImage = true;
            this.btnSmartOfficeForTfsReview.SuperTip = "Display the About splash screen for the Smart Word add-in for MS-Word";
            this.btnSmartOfficeForTfsReview.Click += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.BtnSmartOfficeForTfsClick);
            //
            // menuNewWorkItems
            //
            this.menuNewWorkItems.Dynamic = true;
            this.menuNewWorkItems.Image = ((System.Drawing.Image)(resources.GetObject("menuNewWorkItems.Image")));
            this.menuNewWorkItems.Label = "New WorkItem";
            this.menuNewWorkItems.Name = "menuNewWorkItems";
            this.menuNewWorkItems.ScreenTip = "New WorkItem";
            this.menuNewWorkItems.ShowImage = true;
            this.menuNewWorkItems.SuperTip = "Create a new Work Item on Team Foundation Server while staying in MS-Word";
            this.menuNewWorkItems.Visible = false;
            this.menuNewWorkItems.ItemsLoading += new Microsoft.Office.Tools.Ribbon.RibbonControlEventHandler(this.MenuNewWorkItemsItemsLoading);
            //
            // SmartOfficeRibbon
            //
            this.Name = "SmartOfficeRibbon";
            this.RibbonType = "Microsoft.Word.Document";
            this.Tabs.Add(this.SmartOfficeTab);
            this.Tabs.Add(this.SmartOfficeReviewTab);

            this.Close += new System.EventHandler(this.EvlenoRibbonClose);
            this.Load += new Microsoft.Office.Tools.Ribbon.RibbonUIEventHandler(this.EvlenoRibbonLoad);
            this.SmartOfficeTab.ResumeLayout(false);
            this.SmartOfficeTab.PerformLayout();
            this.grpTFS.ResumeLayout(false);
            this.grpTFS.PerformLayout();
            this.grpTemplateAuthoring.ResumeLayout(false);
            this.grpTemplateAuthoring.PerformLayout();
            this.grpDocumentAuthoring.ResumeLayout(false);
            this.grpDocumentAuthoring.PerformLayout();
            this.grpReverseEngineering.ResumeLayout(false);
            this.grpReverseEngineering.PerformLayout();
            this.grpFeedback.ResumeLayout(false);
            this.grpFeedback.PerformLayout();
            this.grpAssist.ResumeLayout(false);
            this.grpAssist.PerformLayout();
            this.SmartOfficeReviewTab.ResumeLayout(false);
            this.SmartOfficeReviewTab.PerformLayout();
            this.grpTFSReview.ResumeLayout(false);
            this.grpTFSReview.PerformLayout();
            this.grpFeedbackReview.ResumeLayout(false);
            this.grpFeedbackReview.PerformLayout();
            this.grpAssistReview.ResumeLayout(false);
            this.grpAssistReview.PerformLayout();
            this.ResumeLayout(false);
        }
                #endregion

        internal Microsoft.Office.Tools.Ribbon.RibbonSeparator separator4;
        internal Microsoft.Office.Tools.Ribbon.RibbonTab SmartOfficeTab;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup grpTFS;
        internal Microsoft.Office.Tools.Ribbon.RibbonMenu menuProcessTemplate;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnTeamProject;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnTfsLibrary;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnLocal;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnChooseTeamProject;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnWizard;
        internal Microsoft.Office.Tools.Ribbon.RibbonSplitButton splitBtnShowProcessTemplate;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnUpdateSchema;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnShowProcessTemplate;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnGetWorkItem;
        internal Microsoft.Office.Tools.Ribbon.RibbonSplitButton btnPublish;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnPublishSelection;
        internal Microsoft.Office.Tools.Ribbon.RibbonMenu menuQuery;
        internal Microsoft.Office.Tools.Ribbon.RibbonSplitButton btnRefresh;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnSelectedRefresh;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnRemoveProjectInfo;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnOpenInWeb;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnEditWorkitem;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnAllLinks;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup grpTemplateAuthoring;
        internal Microsoft.Office.Tools.Ribbon.RibbonMenu menuAutoCreateSmartParts;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnAutoCreateSmartParts;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnSelectionBasedSmartParts;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnCreateSmartParts;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnClearSmartParts;
        internal Microsoft.Office.Tools.Ribbon.RibbonMenu menuAvailableTemplates;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton BtnReadDocument;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup grpDocumentAuthoring;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnShowAuthorProcessTemplate;
        internal Microsoft.Office.Tools.Ribbon.RibbonMenu menuAuthoringAvailableTemplates;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnValidate;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnIndent;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnOutdent;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnAddNewRow;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnCreateBullet;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnControlProperties;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnDocumentData;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnConverttotext;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup grpReverseEngineering;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnAutoTag;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup grpFeedback;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnFeedback;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnDiscussionBoard;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup grpAssist;
        internal Microsoft.Office.Tools.Ribbon.RibbonToggleButton btnSmartPanel;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnDiscover;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnProjectInformation;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnHelp;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnGetStarted;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnSupport;
        internal Microsoft.Office.Tools.Ribbon.RibbonMenu menuSendFeedback;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnSendSmile;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnSendFrown;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnQueryBuilder;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnSmartOfficeForTfs;
        internal Microsoft.Office.Tools.Ribbon.RibbonTab SmartOfficeReviewTab;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup grpTFSReview;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnChooseTeamProjectReview;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup grpFeedbackReview;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnFeedbackReview;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnDiscussionBoardReview;
        internal Microsoft.Office.Tools.Ribbon.RibbonGroup grpAssistReview;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnProjectInformationReview;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnHelpReview;
        internal Microsoft.Office.Tools.Ribbon.RibbonButton btnSmartOfficeForTfsReview;
        internal Microsoft.Office.Tools.Ribbon.RibbonMenu menuNewWorkItems;
    }

    partial class ThisRibbonCollection
    {
        internal SmartOfficeRibbon SmartOfficeRibbon
        {
            get { return this.GetRibbon<SmartOfficeRibbon>(); }
        }
    }
}
