using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Office.Tools.Ribbon;
using SmartOffice.Word.TemplateLibrary;
using TalleFen.UC;
using EVLENO.BaseWordAddIn;
using EVLENO.Utility;

namespace TalleFen
{
    /// <summary>
    /// The ribbon's state and the hooks the add-in base calls: which buttons are enabled for the active
    /// document, the authoring menus of its smart parts, and the product strings.
    /// </summary>
    public partial class SmartOfficeRibbon
    {
        private const string TrackChangesMessage = "Track changes is enabled in the document. Do you want to accept all changes and continue?";

        private const string TrackChangesRefreshMessage = "Track changes is enabled in the document. Do you want to disable track changes and continue?";

        private const string WorkitemPublishedSuccessfully = "Work items published successfully.";

        private const string QueryIcon = "TalleFen.Resources.icon.query.";

        private const string FileName = "Smart_Office_Word_Help.chm";

        private bool? _isReviewerMode;

        private bool _askKeepSmartParts = true;

        private SmartOfficeRibbonHelper _smartOfficeRibbonHelper;

        protected override BaseSmartWordAddin SmartWordAddin => Globals.ThisAddIn;

        internal SmartOfficeRibbonHelper SmartOfficeRibbonHelper =>
            _smartOfficeRibbonHelper ?? (_smartOfficeRibbonHelper = new SmartOfficeRibbonHelper(SmartWordAddin));

        public string MessageTitle => SmartWordAddin.MessageTitle;

        /// <summary>
        /// True while the smart parts are reloaded after their templates changed.
        /// </summary>
        public bool FromReloadTemplate { get; set; }

        /// <summary>
        /// Whether a save writes only the changed parts of the data XML.
        /// </summary>
        public bool UseSaveOptimization { get; set; } = true;

        /// <summary>
        /// The user's Office and system architecture, when known.
        /// </summary>
        public UserSystemInformation UserSystemInformation { get; set; }

        public string AssemblyTitle
        {
            get
            {
                var attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                return attributes.Length == 0 ? Assembly.GetExecutingAssembly().GetName().Name : ((AssemblyTitleAttribute)attributes[0]).Title;
            }
        }

        public string AssemblyProduct => SmartOfficeRibbonHelper.AssemblyProduct;

        public string AssemblyVersion => SmartOfficeRibbonHelper.AssemblyVersion;

        /// <summary>
        /// The buttons that need a connected team project.
        /// </summary>
        private IEnumerable<RibbonControl> ConnectedControls => new RibbonControl[]
        {
            btnWizard, splitBtnShowProcessTemplate, btnGetWorkItem, btnPublish, menuQuery, btnRefresh, btnRemoveProjectInfo,
            btnOpenInWeb, btnEditWorkitem, btnAllLinks, menuAutoCreateSmartParts, btnCreateSmartParts, btnClearSmartParts,
            menuAvailableTemplates, btnShowAuthorProcessTemplate, menuAuthoringAvailableTemplates, btnValidate, btnIndent,
            btnOutdent, btnAddNewRow, btnCreateBullet, btnControlProperties, btnDocumentData, btnConverttotext, BtnReadDocument,
            btnAutoTag, btnFeedback, btnDiscussionBoard, btnQueryBuilder, menuNewWorkItems, btnProjectInformation,
            btnFeedbackReview, btnDiscussionBoardReview, btnProjectInformationReview
        };

        protected override void EvlenoRibbonLoad(object sender, RibbonUIEventArgs e)
        {
            try
            {
                ResetRibbonState(true);
                SetRibbonForReviwerMode();
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
            }
        }

        protected override void EvlenoRibbonClose(object sender, EventArgs e)
        {
            SmartOfficeRibbonHelper.DisposeDataXmlGenerationProcess();
        }

        public override void EnableDisableRibbonButtons(bool isEnable)
        {
            foreach (var control in ConnectedControls)
                control.Enabled = isEnable;
        }

        public override void ResetRibbonState(bool disableAll = false)
        {
            EnableDisableRibbonButtons(!disableAll && (SmartWordAddin.BaseUc as SmartPanelUc)?.CurrentConnection != null);
        }

        /// <summary>
        /// Leaves only the buttons that connect or select a project enabled.
        /// </summary>
        private void DisableRibbonState()
        {
            EnableDisableRibbonButtons(false);
        }

        /// <summary>
        /// The ribbon after the project information was removed from the document: nothing is connected.
        /// </summary>
        public void ResetRemoveTeamProjectRibbonState(bool isEnable)
        {
            EnableDisableRibbonButtons(isEnable);
            menuQuery.Items.Clear();
            RemoveAllDynamicTemplates();
        }

        public override void ShowHideDesigningButtons(bool isShow)
        {
            grpTemplateAuthoring.Visible = isShow;
        }

        public override void ShowHideAuthouringButtons(bool isShow = true)
        {
            grpDocumentAuthoring.Visible = isShow;
            grpReverseEngineering.Visible = isShow;
        }

        public override void ShowHideLocalServerButtons(bool isShow)
        {
            btnTfsLibrary.Visible = isShow;
            btnLocal.Visible = isShow;
        }

        /// <summary>
        /// The New Work Item menu: a button for each work item type of the connected project.
        /// </summary>
        public override void FillMenuWorkitemList()
        {
            menuNewWorkItems.Items.Clear();
            var workItemTypes = (SmartWordAddin.BaseUc as SmartPanelUc)?.CurrentConnection?.SelectedTeamProject?.GetWorkItemTypes();
            foreach (var workItemType in workItemTypes ?? new List<string>())
            {
                var button = Factory.CreateRibbonButton();
                button.Label = workItemType;
                button.Tag = workItemType;
                button.Click += WorkItemTypeClick;
                menuNewWorkItems.Items.Add(button);
            }
        }

        public override void LoadAllDynamicTemplates(bool readExplicitly = false)
        {
            var smartPanelUc = SmartWordAddin.BaseUc as SmartPanelUc;
            if (smartPanelUc?.Repository == null || smartPanelUc.Schema == null)
                return;
            smartPanelUc.DynamicTemplates = new SmartOffice.Word.BusinessLogic.SmartOfficeBusinessLogic(SmartWordAddin).GetDynamicTemplates(smartPanelUc.Schema, smartPanelUc.Repository, readExplicitly) ?? new List<DynamicTemplate>();
            var customTemplates = smartPanelUc.WizarConfig == null ? new List<CustomTemplate>() : SmartOfficeRibbonHelper.GetWizardTemplates()?.Templates ?? new List<CustomTemplate>();
            CreateRibbonButton(smartPanelUc.DynamicTemplates, customTemplates);
        }

        /// <summary>
        /// Makes a smart part of the selected controls and adds it to the authoring menu.
        /// </summary>
        protected override void CreateTemplateBasedOnSelection()
        {
            var smartPanelUc = SmartWordAddin.BaseUc as SmartPanelUc;
            if (smartPanelUc?.Repository == null || smartPanelUc.Schema == null)
                return;
            var dialogResult = System.Windows.Forms.DialogResult.None;
            if (new SmartOffice.Word.BusinessLogic.SmartOfficeBusinessLogic(SmartWordAddin).GetDynamicTemplatesBasedOnSelection(false, ref dialogResult, smartPanelUc.Schema, smartPanelUc.Repository, out var templates, out _, smartPanelUc.DynamicTemplates) == null)
                return;
            smartPanelUc.DynamicTemplates = templates;
            CreateRibbonButton(templates, smartPanelUc.WizarConfig == null ? new List<CustomTemplate>() : SmartOfficeRibbonHelper.GetWizardTemplates()?.Templates ?? new List<CustomTemplate>());
        }

        protected override void RemoveAllDynamicTemplates()
        {
            menuAuthoringAvailableTemplates.Items.Clear();
            (SmartWordAddin.BaseUc as SmartPanelUc)?.DynamicTemplates?.Clear();
        }

        protected override RibbonControl TemplateExists(string groupId)
        {
            return menuAuthoringAvailableTemplates.Items.FirstOrDefault(item => (item.Tag as DynamicTemplate)?.GoupXsdTag == groupId);
        }

        /// <summary>
        /// Rebuilds the authoring menu after the wizard changed the custom templates.
        /// </summary>
        private void UpdateCustomTemplates(List<CustomTemplate> customTemplates, bool reload)
        {
            var smartPanelUc = SmartWordAddin.BaseUc as SmartPanelUc;
            if (smartPanelUc?.DynamicTemplates == null)
                return;
            if (reload)
                FromReloadTemplate = true;
            CreateRibbonButton(smartPanelUc.DynamicTemplates, customTemplates ?? new List<CustomTemplate>());
        }

        /// <summary>
        /// The wizard's custom template for the template's complex type, searched through nested templates.
        /// </summary>
        private static CustomTemplate GetWizardCustomTemplate(DynamicTemplate template, List<CustomTemplate> customTemplates)
        {
            if (template?.ComplexType == null || customTemplates == null)
                return null;
            foreach (var customTemplate in customTemplates)
            {
                if (customTemplate.ComplexType == template.ComplexType.Name)
                    return customTemplate;
                var child = GetWizardCustomTemplate(template, customTemplate.Templates);
                if (child != null)
                    return child;
            }
            return null;
        }

        /// <summary>
        /// A button that inserts the template's smart part; a template with child templates becomes a split
        /// button whose items insert the children.
        /// </summary>
        private RibbonControl CreateRibbonButton(DynamicTemplate template, List<DynamicTemplate> sections, List<CustomTemplate> customTemplates)
        {
            var children = (template.Templates ?? new List<DynamicTemplate>()).Where(child => !sections.Contains(child)).ToList();
            if (children.Count == 0)
            {
                var button = Factory.CreateRibbonButton();
                button.Name = "btnTemplate" + template.GoupXsdTag;
                button.ShowImage = true;
                button.Click += DynamicTemplateButtonClick;
                return button;
            }

            var splitButton = Factory.CreateRibbonSplitButton();
            splitButton.Name = "splitTemplate" + template.GoupXsdTag;
            splitButton.ShowImage = true;
            splitButton.Click += DynamicTemplateButtonClick;
            foreach (var child in children)
            {
                var item = CreateRibbonButton(child, sections, customTemplates);
                var wizardCustomTemplate = GetWizardCustomTemplate(child, customTemplates);
                var label = wizardCustomTemplate != null && !string.IsNullOrEmpty(wizardCustomTemplate.SectionName) ? wizardCustomTemplate.SectionName : child.Name;
                item.Tag = child;
                ((RibbonLabeledControl)item).Label = label;
                splitButton.Items.Add(item);
            }
            return splitButton;
        }

        /// <summary>
        /// Publishes the whole document, as the Publish button does.
        /// </summary>
        internal void Publish()
        {
            BtnPublishClick(btnPublish, null);
        }

        /// <summary>
        /// Refreshes the document's work items from the server; the selected-refresh button refreshes only the
        /// selection.
        /// </summary>
        private void BtnRefreshClick(object sender, RibbonControlEventArgs e)
        {
            if (!ValidateTrackChanges())
                return;
            SmartOfficeRibbonHelper.RefreshDocument(sender == btnSelectedRefresh, true);
        }
    }

    /// <summary>
    /// The user's Office and operating system architecture sent with feedback.
    /// </summary>
    public class UserSystemInformation
    {
        public string OfficeArchitecture { get; set; }

        public string OsArchitecture { get; set; }
    }
}
