/*
 * Edits a tree of section templates for a TemplateConfig. On load, the XDocument is deserialized
 * and each template becomes a RadTreeView node whose Tag holds that CustomTemplate. Selecting a
 * node binds its template to the work item type, section type and heading controls, and binds its
 * Fields list to the grid. Tree commands (new sibling or child, copy and paste, move up or down,
 * delete) change both the node collections and the matching Templates lists, so the two must be
 * kept in step by hand. After most user actions a handler calls WizardMediator.Invoke, and the
 * listener registered for that action recalculates which buttons and combos are enabled. Save and
 * Apply validate the whole tree, serialize TemplateConfig back into a new XDocument, and raise
 * Wizard_SaveClick or Wizard_ApplyClick. Flags such as _disablecellevents, _deleteInProgress and
 * _userAddingNode silence handlers while the code itself rebinds the grid or changes the tree.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Telerik.WinControls.UI;
using EVLENO.UI.BAL.ControlAbstractInstances;
using EVLENO.Utility;
using EVLENO.XSD;

namespace EVLENO.UI.UC
{
    public partial class WizardUC : UserControl
    {
        #region Exceptions
        /// <summary>
        /// Thrown by the schema-taking constructor when no Schema is passed, before
        /// InitializeComponent runs, so no controls are ever built for such an instance.
        /// </summary>
        public class SchemaNotFoundException : Exception
        {
            public SchemaNotFoundException(string msg) : base(msg)
            {

            }
        }
        #endregion

        /// <summary>
        /// Signature of Wizard_ApplyClick handlers; OnWizardApplyClick passes DialogResult.Yes once
        /// Apply has validated and rebuilt the document.
        /// </summary>
        public delegate void ApplyClick(DialogResult result);

        /// <summary>
        /// Supplies the option list for a system field's Default Value dropdown. It receives the
        /// field's schema element, the elements of the workflow fields it depends on, and the value
        /// currently chosen for them.
        /// </summary>
        public delegate List<string> FetchSystemValues(Element element, List<Element> elements, string value);

        /// <summary>
        /// Signature of Wizard_SaveClick handlers; OnWizardSaveClick passes DialogResult.OK after
        /// the same validation Apply performs.
        /// </summary>
        public delegate void SaveClick(DialogResult result);


        /// <summary>
        /// The configuration being edited. Its Templates list is the root level of the tree, and
        /// each template's Templates list holds its children. DeserializeTreeview replaces it on
        /// load and Getxml serializes it back.
        /// </summary>
        private TemplateConfig _templateConfig;

        //Node used for Copy and Paste operation.
        private RadTreeNode _cloneNode;
        /// <summary>
        /// Source of complex types, elements and their flags (MinOccur, MaxOccur, Readonly,
        /// IsDateType, IsSystemField, enum types, tabular columns) that drive available fields,
        /// validation and the grid editors.
        /// </summary>
        private readonly Schema _schema;
        /// <summary>
        /// Holds the incoming document until load. Save and Apply replace it with the serialized
        /// configuration before raising their events, so hosts read the new XML through
        /// WizardXDocument.
        /// </summary>
        private XDocument _xDocument;
        /// <summary>
        /// Comparer that orders every list of available fields shown in listAvailableFields.
        /// </summary>
        private readonly IComparer<Element> _fieldSort;
        /// <summary>
        /// Deepest Level found among the leaves of the copied subtree; starts at -1 before any
        /// copy. CalculateMaxLevel keeps the larger of this value and each leaf level.
        /// ValidatePasteOpertaion adds it to the target level to enforce the depth limit.
        /// </summary>
        private int _cloneNodeMaxLevel = -1;
        /// <summary>
        /// Nodes deeper than Level 8, collected by RecordInvalidNodes while a paste adds nodes.
        /// RemoveInvalidNodes takes them back out, and each paste clears the list first.
        /// </summary>
        private readonly List<RadTreeNode> _invalidNodes = new List<RadTreeNode>();
        /// <summary>
        /// Maps a complex type to the schema element whose Type it is.
        /// FindComplexTypeElementUnderRoot fills it so later lookups skip the breadth-first search.
        /// </summary>
        private readonly Dictionary<ComplexType, Element> _complexTypeDictionary = new Dictionary<ComplexType, Element>();
        /// <summary>
        /// Name and DisplayName of the placeholder at index 0 of the work item type combo; a
        /// template whose ComplexType equals it has no type chosen. The same text is offered first
        /// in Default Value dropdowns, where choosing it stores an empty default.
        /// </summary>
        private const string None = "None";
        /// <summary>
        /// ElementName of the first heading combo entry, meaning the heading is typed by hand
        /// rather than taken from a field. It is also the HeadingText given to every new section.
        /// </summary>
        private const string FixedText = "Fixed Text";
        /// <summary>
        /// True only while new-sibling and new-child insert their node. SelectedNodeChanging then
        /// skips validation of the blank new section, and NodeAdded skips recording invalid nodes.
        /// </summary>
        private bool _userAddingNode;
        /// <summary>
        /// Shown when a paste would exceed nine levels (Level 0 to 8); answering Yes lets the paste
        /// go ahead anyway.
        /// </summary>
        private const string MaxHeirarchyMessage = "Only Nine levels of hierarchy is possible. Do you want to continue?";
        private const string WiTypeReqMsg = "WorkItem type is required";
        private const string HiddenFieldMsg = "Please select at least one field visible to continue";
        private const string SameWiExistsMsg = "Same workitemtype already exist on same level";
        private const string FollowingFieldReqMsg = "Following field are required";
        private const string MessageTitle = "SmartWord4DevOps";
        private const string SingleNodeDeleteMessage = "This operation will delete the selected node. Do you want to continue?";
        private const string ParentNodeDeleteMessage = "This operation will delete the selected node along with its linked node(s). Do you want to continue?";
        /// <summary>
        /// Placeholders of enum and system fields are wrapped between these two strings, for
        /// example "&lt;Select Bug Priority&gt;".
        /// </summary>
        private const string DropDownPlaceHolerStart = "<Select ";
        private const string DropDownPlaceHolerEnd = ">";
        /// <summary>
        /// Created in WizardUC_Load, so every handler that calls Invoke depends on Load having run.
        /// RegisterUiActions maps each WizardUiAction to one of the listener methods below.
        /// </summary>
        private WizardMediator _wizardMediator;
        /// <summary>
        /// Set when SelectedNodeChanging cancels a move away from an invalid section. The next
        /// SelectedNodeChanging call clears it and returns without validating again.
        /// </summary>
        private bool _isSecondTime;
        /// <summary>
        /// Set by BtnDeleteClick while nodes are removed, so the selection handlers neither
        /// validate nor reload the pane mid-delete; BtnDeleteClick reloads the pane itself
        /// afterwards.
        /// </summary>
        private bool _deleteInProgress;

        /// <summary>
        /// True throughout DeserializeTreeview, so grid binding during load cannot open a Default
        /// Value overlay editor.
        /// </summary>
        private bool _disablegridEvents;

        /// <summary>
        /// Set while the code rebinds the grid or writes cell values itself, so CellBeginEdit,
        /// CellEnter and CellLeave neither open nor remove the overlay editors.
        /// </summary>
        private bool _disablecellevents;

        /// <summary>
        /// Fallback index of the Default Value column, used when no column has the "Default Value"
        /// header. Columns run Hidden, Field, Label, Control Title, Placeholder, Default Value, so
        /// index 5 is that column.
        /// </summary>
        private const int DefaultValCol = 5;
        /// <summary>
        /// Set on a user section-type change when the template has a HeadingField. The
        /// SectionTypeChanged listener then resets the heading to the type's AppInfo and clears the
        /// flag.
        /// </summary>
        private bool _sectionTypeChanged;
        private const string DefaultValColName = "Default Value";

        /// <summary>
        /// Called without a null check in CellBeginEdit and CmbSelectionChangeCommitted, so the
        /// host must assign it before a system field's default value is edited.
        /// </summary>
        public FetchSystemValues FetchSysValues;

        /// <summary>
        /// True while LoadTemplateOnUi sets the section type combo, so re-showing a saved table
        /// section does not warn once per unsuitable field.
        /// </summary>
        private bool skipMessageForNotSuitableFields;

        /// <summary>
        /// Builds only the controls. _schema stays null, so none of the schema-driven code can run
        /// on this instance.
        /// </summary>
        public WizardUC()
        {
            InitializeComponent();
        }

        /// <summary>
        /// schema is required, while fieldSort and xDoc are only stored here. The tree is filled
        /// later in WizardUC_Load from xDoc, which must deserialize as a TemplateConfig.
        /// </summary>
        public WizardUC(Schema schema, IComparer<Element> fieldSort, XDocument xDoc)
        {


            // Checked before InitializeComponent, so a missing schema fails fast instead of
            // surfacing later as a null reference in a handler.
            if (schema == null)
            {
                throw new SchemaNotFoundException("Schema not found");
            }
            try
            {
                _schema = schema;
                _fieldSort = fieldSort;
                _xDocument = xDoc;
            }
            catch (Exception)
            { }

            InitializeComponent();
            // Button captions come from MessageBoxButtonCaption and from LanguagePack, keyed by
            // the installed UI culture name, overriding the texts set in InitializeComponent.
            btnCancel.Text = MessageBoxButtonCaption.Cancel;
            btnApply.Text = LanguagePack.GetLanguageValue(System.Globalization.CultureInfo.InstalledUICulture.Name, MyField.Btn_Apply);
            btnSave.Text = LanguagePack.GetLanguageValue(System.Globalization.CultureInfo.InstalledUICulture.Name, MyField.Btn_Save);
            LoadWizard();
            // Edited keeps SectionName equal to the node text, and NodeRemoved takes a removed
            // node's template out of its parent's Templates list.
            TreeviewWorkItem.Edited += TreeviewWorkItem_Edited;
            TreeviewWorkItem.NodeAdded += TreeviewWorkItem_NodeAdded;
            TreeviewWorkItem.NodeRemoved += TreeviewWorkItem_NodeRemoved;
            TreeviewWorkItem.SelectedNodeChanging += TreeviewWorkItem_SelectedNodeChanging;
            TreeviewWorkItem.SelectedNodeChanged += TreeviewWorkItem_SelectedNodeChanged;
        }

        /// <summary>
        /// Loads the newly selected node's template into the right-hand pane and then lets the
        /// mediator recalculate button states. It does nothing during a delete, because
        /// BtnDeleteClick reloads the pane once removal has finished.
        /// </summary>
        void TreeviewWorkItem_SelectedNodeChanged(object sender, RadTreeViewEventArgs e)
        {
            if (_deleteInProgress || e.Node == null)
            {
                return;
            }

            if (e.Node != null)
            {
                var selectedTemplate = e.Node.Tag as CustomTemplate;
                LoadTemplateOnUi(selectedTemplate);
            }
            else
            {
                btnPasteAsChild.Enabled = false;
                fieldTypeBindingSource.DataSource = null;
                splitContainer2.Panel2.Enabled = false;
            }

            _wizardMediator.Invoke(WizardUiAction.SelectedNodeChanged);
        }

        /// <summary>
        /// When a node leaves the tree, its template is also removed from its parent template's
        /// Templates. Root templates have no Parent, so DeleteTreeNodes removes those from
        /// _templateConfig.Templates instead.
        /// </summary>
        void TreeviewWorkItem_NodeRemoved(object sender, RadTreeViewEventArgs e)
        {
            var currentTemplate = e.Node.Tag as CustomTemplate;
            if (currentTemplate == null)
            {
                return;
            }

            var parent = currentTemplate.Parent;
            if (parent != null)
            {
                parent.Templates.Remove(currentTemplate);
            }
            _wizardMediator.Invoke(WizardUiAction.SelectedNodeChanged);
        }

        /// <summary>
        /// Copies the committed node label into SectionName, which is what gets serialized.
        /// TreeviewWorkItem_ValueValidating has already trimmed the label and rejected blanks.
        /// </summary>
        void TreeviewWorkItem_Edited(object sender, TreeNodeEditedEventArgs e)
        {
            var template = e.Node.Tag as CustomTemplate;
            if (template != null)
            {
                template.SectionName = e.Node.Text;
            }
        }

        /// <summary>
        /// Read by hosts after Wizard_SaveClick or Wizard_ApplyClick, at which point it holds the
        /// document built by Getxml.
        /// </summary>
        public XDocument WizardXDocument
        {
            get
            {
                return _xDocument;
            }
        }

        /// <summary>
        /// The live configuration object, including edits that have not yet been saved.
        /// </summary>
        public TemplateConfig TemplateConfig
        {
            get
            {
                return _templateConfig;
            }
        }

        /// <summary>
        /// ElementName of the field last chosen as heading. dgvSelectedFields_CellValueChanged uses
        /// it to reselect that field after rebuilding the heading combo.
        /// </summary>
        private string FieldName { get; set; }

        /// <summary>
        /// Used on load when the configuration has no templates. Only "new sibling" stays enabled,
        /// so the user must create a first section before anything else.
        /// </summary>
        private void ResetWizardForm()
        {
            btnNewSibling.Enabled = true;
            btnDelete.Enabled = false;
            btnDownField.Enabled = false;
            btnNewChild.Enabled = false;
            btnCopy.Enabled = false;
            btnSelectField.Enabled = false;
            btnUnselectField.Enabled = false;
            btnWIDown.Enabled = false;
            btnWIUp.Enabled = false;
            btnUpField.Enabled = false;
            btnPasteAsChild.Enabled = false;
            cmbSectiontype.Enabled = false;
            cmbWorkitemType.Enabled = false;
            cmbSectionName.Enabled = false;
        }

        /// <summary>
        /// Turns the XDocument into _templateConfig and the tree, then selects the first root node.
        /// That selection raises SelectedNodeChanging and SelectedNodeChanged, which load the node
        /// into the pane. Grid events stay disabled until the end so that binding cannot open
        /// overlay editors.
        /// </summary>
        private void DeserializeTreeview(XDocument xDocument)
        {
            _disablegridEvents = true;
            XmlSerializer xs = new XmlSerializer(typeof(TemplateConfig));
            // Deserialize throws if the document does not match TemplateConfig. A null result is
            // replaced by an empty configuration, so _templateConfig is never null afterwards.
            _templateConfig = xs.Deserialize(xDocument.CreateReader()) as TemplateConfig;
            if (_templateConfig == null)
            {
                _templateConfig = new TemplateConfig();
            }

            // Section type choices are every SectionType enum value, in enum order.
            cmbSectiontype.DataSource = Enum.GetValues(typeof(SectionType));

            List<CustomTemplate> templates = _templateConfig.Templates;
            PopulateTree(null, templates);
            // The root list is bound only briefly; LoadTemplateOnUi rebinds the source to a single
            // template when a node is selected.
            templateTypeBindingSource.DataSource = templates;
            fieldTypeBindingSource.ResetBindings(false);
            if (TreeviewWorkItem.Nodes.Count > 0)
            {
                TreeviewWorkItem.SelectedNode = TreeviewWorkItem.Nodes[0];
            }
            TreeviewWorkItem.Focus();
            _disablegridEvents = false;

        }

        /// <summary>
        /// Adds one node per template, in list order, under parentNode or at the root when it is
        /// null, with the template as the node's Tag. It recurses into each template's Templates.
        /// Nested templates get their Parent link here; root templates are left without one.
        /// </summary>
        private void PopulateTree(RadTreeNode parentNode, List<CustomTemplate> templates, CustomTemplate parenCustomTemplate = null)
        {
            if (templates == null)
            {
                return;
            }

            RadTreeNodeCollection nodeCollection = parentNode == null ? TreeviewWorkItem.Nodes : parentNode.Nodes;
            for (int index = 0, count = templates.Count; index < count; index++)
            {
                var customTemplate = templates[index];
                if (parenCustomTemplate != null)
                {
                    customTemplate.Parent = parenCustomTemplate;
                }
                var node = nodeCollection.Add(customTemplate.SectionName);
                node.Tag = customTemplate;
                if (customTemplate.Templates != null)
                {
                    PopulateTree(node, customTemplate.Templates, customTemplate);
                }
            }
        }

        /// <summary>
        /// Fills the type combo with the schema's complex types sorted by Name, then puts a "None"
        /// placeholder at index 0. CreateNewNode reads Items[0] for a new section's type, so the
        /// placeholder must stay first.
        /// </summary>
        private void LoadWordItemTypes()
        {
            var complexTypes = OrderedComplexTypes();
            var newWiType = new ComplexType(_schema) // wi indicates workitem. 
            {
                Name = None,
                DisplayName = None
            };
            complexTypes.Insert(0, newWiType);
            cmbWorkitemType.DataSource = complexTypes;
            cmbWorkitemType.DisplayMember = "DisplayName";
        }

        /// <summary>
        /// Returns a new sorted list, so inserting the placeholder does not change
        /// _schema.ComplexTypes.
        /// </summary>
        private List<ComplexType> OrderedComplexTypes()
        {
            var complexTypes = _schema.ComplexTypes.OrderBy(wi => wi.Name).ToList();
            return complexTypes;
        }

        /// <summary>
        /// Commits pending edits, validates every template (type chosen, at least one visible
        /// field, required fields confirmed) and checks that hidden fields have defaults. Only then
        /// does it serialize, raise Wizard_SaveClick and end the telemetry operation. A failed
        /// check returns and leaves everything as it was.
        /// </summary>
        private void BtnSaveClick(object sender, EventArgs e)
        {
            var operationId = EVLENO.Utility.LoggingHelper.TelemeteryLogOperationStart();
            // Pushes bound control values into the current template before the validators read it.
            templateTypeBindingSource.EndEdit();
            dgvSelectedFields.EndEdit();
            if (!ValidateAllWorkItems(true))
            {
                return;
            }
            bool defaultValuesExist = false;
            if (!ValidateHiddenFieldsDeFaultValue(ref defaultValuesExist))
            {
                return;
            }
            // Ends any in-place cell edit so its text reaches the FieldTemplate before
            // serialization.
            LeaveCurrentColoumnFocus();
            // Replaced before the event is raised, so handlers reading WizardXDocument already see
            // the new XML.
            _xDocument = Getxml();
            OnWizardSaveClick(DialogResult.OK);
            WizardUsedEnd(operationId, defaultValuesExist);
        }

        /// <summary>
        /// Same sequence as BtnSaveClick, but raises Wizard_ApplyClick with DialogResult.Yes.
        /// </summary>
        private void BtnApplyClick(object sender, EventArgs e)
        {
            var operationId = EVLENO.Utility.LoggingHelper.TelemeteryLogOperationStart();
            templateTypeBindingSource.EndEdit();
            dgvSelectedFields.EndEdit();
            if (!ValidateAllWorkItems(true))
            {
                return;
            }

            bool defaultValuesExist = false;
            if (!ValidateHiddenFieldsDeFaultValue(ref defaultValuesExist))
            {
                return;
            }

            LeaveCurrentColoumnFocus();
            _xDocument = Getxml();
            OnWizardApplyClick(DialogResult.Yes);
            WizardUsedEnd(operationId, defaultValuesExist);
        }



        /// <summary>
        /// Walks the whole tree from the root templates. defaultValuesExist comes back true if any
        /// template has a hidden field.
        /// </summary>
        private bool ValidateHiddenFieldsDeFaultValue(ref bool defaultValuesExist)
        {
            List<CustomTemplate> customTemplates = _templateConfig.Templates;
            return ValidateHiddenFields(customTemplates, ref defaultValuesExist);
        }

        /// <summary>
        /// Depth-first, pre-order: a template is checked before its children, and the first failure
        /// stops the walk.
        /// </summary>
        private bool ValidateHiddenFields(List<CustomTemplate> customTemplates, ref bool defaultValuesExist)
        {
            foreach (var item in customTemplates)
            {
                if (!ValidateHiddenField(item, ref defaultValuesExist))
                {
                    return false;
                }

                if (!ValidateHiddenFields(item.Templates, ref defaultValuesExist))
                {
                    return false;
                }

            }
            return true;
        }

        /// <summary>
        /// Sets the flag when the template has any hidden field, and fails with a message if any
        /// hidden field has a blank default. For example, hidden A with "x" and hidden B with "  "
        /// sets the flag, and B makes it return false.
        /// </summary>
        private bool ValidateHiddenField(CustomTemplate customTemplate, ref bool defaultValuesExist)
        {
            List<FieldTemplate> selectedHidFields =
                customTemplate.Fields.FindAll(fi => fi.HiddenField == true);

            if (selectedHidFields.Any())
            {
                defaultValuesExist = true;
            }
            if (selectedHidFields.Exists(fi => string.IsNullOrEmpty(fi.DefaultValue) || string.IsNullOrWhiteSpace(fi.DefaultValue)))
            {
                MessageBox.Show("Please specify default value", MessageTitle,
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }
            return true;


        }

        /// <summary>
        /// Ends the telemetry operation started by Save or Apply, recording whether hidden fields
        /// were used as the "DefaultValues" property ("True" or "False"). No metrics are added.
        /// </summary>
        private static void WizardUsedEnd(long operationId, bool hiddenFieldsExist)
        {
            Dictionary<string, string> customProps = new Dictionary<string, string>();
            Dictionary<string, double> customMetrics = new Dictionary<string, double>();
            customProps.Add("DefaultValues", Convert.ToString(hiddenFieldsExist));
            EVLENO.Utility.LoggingHelper.TelemeteryLogOperationEnd(operationId, SmartWordOperations.ModifySynement, customProps, customMetrics);
        }

        #region public delegates

        /// <summary>
        /// Raised after a successful Apply.
        /// </summary>
        public event ApplyClick Wizard_ApplyClick;

        /// <summary>
        /// Raised after a successful Save.
        /// </summary>
        public event SaveClick Wizard_SaveClick;

        #endregion


        /// <summary>
        /// Copies the delegate to a local first, so an unsubscribe between the null check and the
        /// call cannot leave a null to invoke.
        /// </summary>
        protected virtual void OnWizardSaveClick(DialogResult result)
        {
            var handler = Wizard_SaveClick;
            if (handler != null)
            {
                handler(result);
            }
        }

        protected virtual void OnWizardApplyClick(DialogResult result)
        {
            var handler = Wizard_ApplyClick;
            if (handler != null)
            {
                handler(result);
            }
        }

        /// <summary>
        /// Serializes _templateConfig into a new XDocument. The writer must be disposed before
        /// returning, because the XML is only flushed into the document when the writer closes.
        /// </summary>
        private XDocument Getxml()
        {
            XmlSerializer xs = new XmlSerializer(typeof(TemplateConfig));
            XDocument xDoc = new XDocument();
            using (XmlWriter root = xDoc.CreateWriter())
            {
                xs.Serialize(root, _templateConfig);
            }
            return xDoc;
        }

        /// <summary>
        /// Places node beside the selected node. If the selection has a parent template, the new
        /// template joins that parent's Templates and gets Parent set; otherwise it joins the root
        /// list. With nothing selected it becomes a root. Selecting it at the end raises the
        /// selection events that load it into the pane.
        /// </summary>
        private void CreateSibling(RadTreeNode node)
        {
            CustomTemplate newTemplate = node.Tag as CustomTemplate;
            if (TreeviewWorkItem.SelectedNode != null)
            {
                var customTemplate = TreeviewWorkItem.SelectedNode.Tag as CustomTemplate;
                if (customTemplate != null)
                {
                    var parent = customTemplate.Parent;
                    if (parent != null)
                    {
                        if (newTemplate != null)
                        {
                            newTemplate.Parent = parent;
                            customTemplate.Parent.Templates.Add(newTemplate);
                        }

                        TreeviewWorkItem.SelectedNode.Parent.Nodes.Add(node);
                        TreeviewWorkItem.SelectedNode = node;
                        return;
                    }
                    else
                    {
                        if (newTemplate != null)
                        {
                            _templateConfig.Templates.Add(newTemplate);
                        }
                        TreeviewWorkItem.Nodes.Add(node);
                        TreeviewWorkItem.SelectedNode = node;
                        return;
                    }
                }
            }
            else
            {
                _templateConfig.Templates.Add(newTemplate);
                TreeviewWorkItem.Nodes.Add(node);
                TreeviewWorkItem.SelectedNode = node;
            }

        }

        /// <summary>
        /// Appends childNode under the selected node and its template to the selected template's
        /// Templates, with Parent set. The heading combo is refreshed for the child's fields before
        /// the child is selected. Does nothing when no node is selected.
        /// </summary>
        private void CreateChild(RadTreeNode childNode)
        {
            var parentNode = TreeviewWorkItem.SelectedNode;
            if (parentNode == null)
            {
                return;
            }
            var parentTemplate = parentNode.Tag as CustomTemplate;
            var childTemplate = childNode.Tag as CustomTemplate;
            if (parentTemplate != null)
            {
                parentTemplate.Templates.Add(childTemplate);
            }
            if (childTemplate != null)
            {
                childTemplate.Parent = parentTemplate;
                UpdateHeadingFieldCombo(childTemplate.Fields);
            }
            parentNode.Nodes.Add(childNode);
            TreeviewWorkItem.Focus();
            TreeviewWorkItem.SelectedNode = childNode;
        }

        /// <summary>
        /// Runs whenever the type combo's selection changes, including when code sets it. For a
        /// real type it lists the type's simple sub-elements not yet selected, stores the type's
        /// AppInfo in the template, and enables copy and possibly new child. For "None", or a type
        /// with no schema element, it clears the available list and turns those commands off.
        /// </summary>
        private void CmbWorkitemTypeSelectedIndexChanged(object sender, EventArgs e)
        {
            var complexType = cmbWorkitemType.SelectedItem as ComplexType;
            if (complexType != null)
            {
                Element elementFound = null;
                // The "None" placeholder has no schema element, so it is not searched for.
                if (complexType.Name != None)
                {
                    elementFound = FindElementFromScema(complexType);
                }
                var templateType = templateTypeBindingSource.Current as CustomTemplate;

                if (elementFound != null && elementFound.SubElements != null)
                {
                    // Complex-typed sub-elements are nested work item types, not fields, so they
                    // are never offered as fields.
                    var subElements = elementFound.SubElements.FindAll(elem => !(elem.Type is ComplexType));
                    var selectedFields = fieldTypeBindingSource.DataSource as List<FieldTemplate>;
                    // Matching is by ElementName. If no field list is bound, selectedFields is
                    // null and no element is offered.
                    var remainingFields = subElements.FindAll(elem => selectedFields != null && !selectedFields.Exists(fild => (fild.ElementName == elem.Name)));
                    remainingFields.Sort(_fieldSort);
                    listAvailableFields.DataSource = remainingFields;
                    listAvailableFields.DisplayMember = "FieldName";
                    if (templateType != null)
                    {
                        templateType.ComplexType = complexType.AppInfo;

                        //Check the heading text is same as previous selecting wi type
                        if (cmbWorkitemType.Items.Cast<ComplexType>().ToList().Exists(wiType => wiType.AppInfo == templateType.HeadingText) ||
                            templateType.HeadingText == FixedText)
                        {
                            templateType.HeadingText = templateType.ComplexType;
                            templateTypeBindingSource.EndEdit();
                            txtHeading.DataBindings[0].ReadValue();
                        }
                    }
                    btnCopy.Enabled = true;
                    // New child needs Level below 8 (levels 0 to 7), which keeps the tree within
                    // nine levels. Table and VerticalTable sections cannot have children.
                    if (templateType != null && TreeviewWorkItem.SelectedNode != null && (TreeviewWorkItem.SelectedNode.Level < 8
                        && (templateType.SectionStyle != SectionType.Table && templateType.SectionStyle != SectionType.VerticalTable)))
                    {
                        btnNewChild.Enabled = true;
                    }
                }
                else
                {
                    if (templateType != null)
                    {
                        // Stores the item's ToString text, the same form CreateNewNode stores for
                        // the index 0 entry.
                        templateType.ComplexType = complexType.ToString();
                    }

                    listAvailableFields.DataSource = null;
                    btnCopy.Enabled = false;
                    btnNewChild.Enabled = false;
                }
            }
            else
            {
                listAvailableFields.DataSource = null;
            }
        }

        /// <summary>
        /// Searches only below the first root element. Returns null if the schema has no root
        /// element or the type is not found.
        /// </summary>
        private Element FindElementFromScema(ComplexType complexType)
        {
            Element elementFound = null;
            var element = _schema.RootElements.FirstOrDefault();
            if (element != null)
            {
                var subElements = element.SubElements;
                elementFound = FindComplexTypeElementUnderRoot(subElements, complexType);
            }

            return elementFound;
        }
        /// <summary>
        /// Breadth-first, level by level: the current level is scanned for an element whose Type is
        /// the complex type, and all of that level's sub-elements become the next level. The first,
        /// shallowest match is cached. For example, with root sub-elements A(type X) and B(type Y),
        /// a search for Y returns B without going deeper. A cached non-null element is returned at
        /// once.
        /// </summary>
        private Element FindComplexTypeElementUnderRoot(List<Element> subElements, ComplexType complexType)
        {
            if (subElements == null || subElements.Count <= 0 || complexType == null)
            {
                return null;
            }

            var nextLevelSubElements = new List<Element>();
            if (_complexTypeDictionary.ContainsKey(complexType))
            {
                var cachedElement = _complexTypeDictionary[complexType];
                if (cachedElement != null)
                {
                    return cachedElement;
                }
            }
            foreach (var element in subElements)
            {
                if (element.Type == complexType)
                {
                    //Cache the element which is corresponding to the complex type.
                    _complexTypeDictionary[complexType] = element;
                    return element;
                }
                nextLevelSubElements.AddRange(element.SubElements);
            }
            return FindComplexTypeElementUnderRoot(nextLevelSubElements, complexType);
        }


        private void BtnCancelClick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Choosing Fixed Text, or nothing, makes the heading editable and fills an empty
        /// HeadingText with the type's AppInfo. Choosing a field stores it as HeadingField and
        /// makes txtHeading read-only. ReadValue re-reads HeadingText through the binding so the
        /// text box shows the template's current value.
        /// </summary>
        private void CmbSectionNameSelectedIndexChanged(object sender, EventArgs e)
        {
            var selectedTemplate = templateTypeBindingSource.Current as CustomTemplate;
            if (selectedTemplate == null)
            {
                return;
            }
            var complexType = cmbWorkitemType.SelectedItem as ComplexType;
            var headingField = cmbSectionName.SelectedItem as FieldTemplate;
            if (headingField == null || headingField.ElementName == FixedText)
            {
                if (complexType != null && selectedTemplate.HeadingText == null)
                {
                    selectedTemplate.HeadingText = complexType.AppInfo;
                }
                txtHeading.DataBindings[0].ReadValue();
                txtHeading.ReadOnly = false;
                selectedTemplate.HeadingText = selectedTemplate.HeadingText;
            }
            else
            {
                FieldName = headingField.ElementName;
                selectedTemplate.HeadingField = headingField;
                txtHeading.DataBindings[0].ReadValue();
                txtHeading.ReadOnly = true;

            }
        }

        /// <summary>
        /// Copies the selected section type into SectionStyle, falling back to Page when the item
        /// is not a SectionType. For Table and VerticalTable it warns about every selected field
        /// whose type has AppInfoTabularColumns, unless a template is being loaded. The fields are
        /// kept either way.
        /// </summary>
        private void CmbSectiontypeSelectedIndexChanged(object sender, EventArgs e)
        {
            var template = templateTypeBindingSource.Current as CustomTemplate;
            if (template != null)
            {
                template.SectionStyle = cmbSectiontype.SelectedItem is SectionType ? (SectionType)cmbSectiontype.SelectedItem : SectionType.Page;

                if (template.SectionStyle == SectionType.Table || template.SectionStyle == SectionType.VerticalTable)
                {
                    if (template.Fields != null)
                    {
                        foreach (var field in template.Fields)
                        {
                            var name = field.ElementName;
                            var element = GetElement(template.ComplexType, name);
                            if (element != null)
                            {
                                if (element.Type != null && !string.IsNullOrEmpty(element.Type.AppInfoTabularColumns))
                                {
                                    if (!skipMessageForNotSuitableFields)
                                    {
                                        MessageBox.Show(element.Name + " field is not suitable in this section type.", MessageTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                    }
                                }
                            }
                        }
                    }
                }
                // Refreshes controls bound to the template so they show the new SectionStyle.
                templateTypeBindingSource.ResetCurrentItem();
            }
            // The SectionTypeChanged listener then updates the child, paste and heading controls
            // for the new style.
            _wizardMediator.Invoke(WizardUiAction.SectionTypeChanged);
        }

        /// <summary>
        /// Raised only for a user choice, not for code setting SelectedItem. The flag is set only
        /// when a heading field is in use, which makes the SectionTypeChanged listener reset the
        /// heading.
        /// </summary>
        private void CmbSectiontypeSelectionChangeCommitted(object sender, EventArgs e)
        {
            var template = templateTypeBindingSource.Current as CustomTemplate;
            if (template != null && template.HeadingField != null)
            {
                _sectionTypeChanged = true;
            }
        }

        /// <summary>
        /// Rebuilds the heading combo. Fixed Text comes first, followed by the visible fields that
        /// are neither HTML, rich text nor tabular, ordered by ElementName. While looping it also
        /// copies XsdTag and XsdGroupTag from the schema into each field found there. Fields
        /// missing from the schema are still offered.
        /// </summary>
        private void UpdateHeadingFieldCombo(IEnumerable<FieldTemplate> fieldTypes)
        {
            var htmlSelectionType = new FieldTemplate
            {
                ElementName = FixedText
            };
            var templateType = templateTypeBindingSource.Current as CustomTemplate;
            var validHeadingFields = new List<FieldTemplate>();
            if (fieldTypes == null)
            {
                return;
            }

            if (templateType == null)
            {
                return;
            }

            var complexType = templateType.ComplexType;
            foreach (var field in fieldTypes)
            {
                var fieldName = field.ElementName;
                var element = GetElementFromRoot(complexType, fieldName);
                if (element != null)
                {
                    // The Fixed Text entry ends up carrying the tags of the last field found in
                    // the schema.
                    htmlSelectionType.XsdTag = element.XsdTag.TagString;
                    htmlSelectionType.XsdGroupTag = element.XsdTag.GroupTag;
                    field.XsdTag = element.XsdTag.TagString;
                    field.XsdGroupTag = element.XsdTag.GroupTag;
                }

                // Reads as: element missing, or neither HTML nor rich text.
                if (element == null || !element.IsHtml && !element.IsRichtext)
                {
                    if (element == null || element.Type == null || string.IsNullOrEmpty(element.Type.AppInfoTabularColumns))
                    {
                        validHeadingFields.Add(field);
                    }
                }


            }

            // Detached while DataSource is replaced, because rebinding changes the selection and
            // would otherwise overwrite the template's HeadingField or heading text.
            cmbSectionName.SelectedIndexChanged -= CmbSectionNameSelectedIndexChanged;
            //Sort the fields.
            var sortedFields = validHeadingFields.Where(hid => hid.HiddenField == false).OrderBy(fi => fi.ElementName).ToList();

            sortedFields.Insert(0, htmlSelectionType);
            cmbSectionName.DataSource = sortedFields;
            cmbSectionName.SelectedIndexChanged += CmbSectionNameSelectedIndexChanged;
        }

        /// <summary>
        /// Selects the combo entry whose ElementName matches the field; a field not in the list
        /// leaves the selection unchanged. A null field selects index 0, Fixed Text.
        /// </summary>
        private void SetSectionNameCombo(FieldTemplate field)
        {
            if (field != null)
            {
                if (cmbSectionName.DataSource is List<FieldTemplate> sectionFields)
                {
                    for (var index = 0; index < sectionFields.Count; index++)
                    {
                        if (sectionFields[index].ElementName == field.ElementName)
                        {
                            cmbSectionName.SelectedIndex = index;
                            cmbSectionName.Update();
                            return;
                        }
                    }
                }
            }
            else
            {
                cmbSectionName.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Handler wired in InitializeComponent. Its body matches
        /// TreeviewWorkItem_SelectedNodeChanged: it loads the template and invokes the mediator
        /// unless a delete is running.
        /// </summary>
        private void TreeviewWorkItemSelectedNodeChanged(object sender, RadTreeViewEventArgs e)
        {
            if (_deleteInProgress || e.Node == null)
            {
                return;
            }

            if (e.Node != null)
            {
                var selectedTemplate = e.Node.Tag as CustomTemplate;
                LoadTemplateOnUi(selectedTemplate);
            }
            else
            {
                btnPasteAsChild.Enabled = false;
                fieldTypeBindingSource.DataSource = null;
                splitContainer2.Panel2.Enabled = false;
            }

            _wizardMediator.Invoke(WizardUiAction.SelectedNodeChanged);
        }

        /// <summary>
        /// Binds a template to the pane. The section type is set first, with warnings suppressed.
        /// SetTemplateComplexType is called before and after the field list is rebound: the first
        /// call may filter available fields against the previous template's list, and the second
        /// re-filters them against the new one. The type combo is enabled only for a template
        /// without fields, because fields belong to one type.
        /// </summary>
        private void LoadTemplateOnUi(CustomTemplate selectedTemplate)
        {
            if (selectedTemplate == null)
            {
                return;
            }
            templateTypeBindingSource.DataSource = selectedTemplate;
            templateTypeBindingSource.ResetBindings(false);
            skipMessageForNotSuitableFields = true;
            // Setting SelectedItem raises CmbSectiontypeSelectedIndexChanged, which writes the
            // same value back and invokes SectionTypeChanged.
            cmbSectiontype.SelectedItem = selectedTemplate.SectionStyle;
            var cutomFields = selectedTemplate.Fields;
            _disablecellevents = true;
            SetTemplateComplexType(selectedTemplate);
            // Clearing the source first forces the grid to rebuild rows even if the same list
            // instance is bound again.
            fieldTypeBindingSource.DataSource = null;
            fieldTypeBindingSource.DataSource = cutomFields;
            fieldTypeBindingSource.ResetBindings(false);
            skipMessageForNotSuitableFields = false;
            SetSectionNameCombo(selectedTemplate.HeadingField);
            // Fields must not be null here.
            cmbWorkitemType.Enabled = selectedTemplate.Fields.Count == 0;
            SetTemplateComplexType(selectedTemplate);
            templateTypeBindingSource.EndEdit();
            splitContainer2.Panel2.Enabled = true;
            // Read-only flags and disabled checkboxes are per cell, so they are reapplied after
            // every rebind.
            SetReadonlycolumn();
            _disablecellevents = false;
            DisableCheckBoxCell();
        }

        /// <summary>
        /// Makes each row's Default Value cell read-only when the field's type has tabular columns,
        /// or else when the schema element is Readonly. Rows whose element is not found keep their
        /// state. Any exception is swallowed, leaving the cells partly updated.
        /// </summary>
        private void SetReadonlycolumn()
        {
            try
            {
                var count = dgvSelectedFields.Rows.Count;
                if (count == 0)
                {
                    return;
                }

                int defaultValColIndex = DefaultValCol;
                // The column is found by header text, and DefaultValCol is used only when no
                // column has that header.
                var defaultValCol = dgvSelectedFields.Columns.OfType<DataGridViewColumn>().ToList().Find(co => co.HeaderText == DefaultValColName);
                if (defaultValCol != null)
                {
                    defaultValColIndex = defaultValCol.Index;
                }
                var template = templateTypeBindingSource.Current as CustomTemplate;
                if (template == null)
                {
                  return;
                }
                for (int i = 0; i <= count - 1; i++)
                {
                    var row = dgvSelectedFields.Rows[i];
                    if (row.DataBoundItem is FieldTemplate field)
                    {
                        var fieldName = field.ElementName;
                        var element = GetElement(template.ComplexType, fieldName);
                        if (element != null)
                        {
                            if (element.Type != null && !string.IsNullOrEmpty(element.Type.AppInfoTabularColumns))
                            {
                                row.Cells[defaultValColIndex].ReadOnly = true;
                            }
                            else
                            {
                                row.Cells[defaultValColIndex].ReadOnly = element.Readonly;
                            }
                        }
                    }
                }
                LeaveCurrentColoumnFocus();
            }
            catch
            {

                // Not Sending the exceptions to logger since this loop can go with out exception. so its better to swallow the error      
            }
        }

        /// <summary>
        /// Select stays disabled when the highlighted item's ToString equals the ElementName of a
        /// field already in the grid.
        /// </summary>
        private void ListAvailableFieldsSelectedIndexChanged(object sender, EventArgs e)
        {
            var selectedFields = fieldTypeBindingSource.DataSource as List<FieldTemplate>;
            var selectedItem = listAvailableFields.SelectedItem;
            var itemExists = selectedFields != null && selectedFields.Exists(fType => (selectedItem != null && fType.ElementName == selectedItem.ToString()));
            btnSelectField.Enabled = !itemExists;
        }

        /// <summary>
        /// Commits grid edits and validates the current section (type chosen; required fields are
        /// not checked). It then inserts a "[New Section]" node beside it, resets the type to None,
        /// and opens the node label for editing.
        /// </summary>
        private void BtnNewSiblingClick(object sender, EventArgs e)
        {
            dgvSelectedFields.EndEdit();
            LeaveCurrentCellFocus();
            var selectedNode = TreeviewWorkItem.SelectedNode;
            if (selectedNode != null)
            {
                var currentTemplate = selectedNode.Tag as CustomTemplate;
                if (!ValidateWorkItem(currentTemplate, false))
                {
                    return;
                }
            }
            RadTreeNode node = CreateNewNode();
            // Stops SelectedNodeChanging from validating while the new node, which has no type
            // yet, is selected.
            _userAddingNode = true;
            CreateSibling(node);
            // Index 0 is "None"; its SelectedIndexChanged handler stores that type on the new
            // template and clears the available list.
            cmbWorkitemType.SelectedIndex = 0;
            var template = node.Tag as CustomTemplate;
            if (template != null)
            {
                UpdateHeadingFieldCombo(template.Fields);
            }
            txtHeading.ReadOnly = false;
            splitContainer2.Panel2.Enabled = true;
            _userAddingNode = false;
            btnNewChild.Enabled = false;
            btnCopy.Enabled = false;
            // Starts editing the node label; the Edited handler copies the text into SectionName.
            node.BeginEdit();
        }

        /// <summary>
        /// Same as BtnNewSiblingClick but inserts under the selected node through CreateChild. The
        /// button is enabled only for Page sections below Level 8.
        /// </summary>
        private void BtnNewChildClick(object sender, EventArgs e)
        {
            dgvSelectedFields.EndEdit();
            LeaveCurrentCellFocus();
            var selectedNode = TreeviewWorkItem.SelectedNode;
            if (selectedNode != null)
            {
                var currentTemplate = selectedNode.Tag as CustomTemplate;
                if (!ValidateWorkItem(currentTemplate, false))
                {
                    return;
                }
            }
            RadTreeNode node = CreateNewNode();
            _userAddingNode = true;
            CreateChild(node);
            txtHeading.ReadOnly = false;
            cmbWorkitemType.SelectedIndex = 0;
            _userAddingNode = false;
            btnNewChild.Enabled = false;
            btnCopy.Enabled = false;
            node.BeginEdit();
        }

        /// <summary>
        /// Adds the highlighted fields, then clears the list selection and reapplies read-only
        /// Default Value cells to the new rows.
        /// </summary>
        private void BtnSelectFieldClick(object sender, EventArgs e)
        {
            LeaveCurrentColoumnFocus();
            SelectField();
            listAvailableFields.SelectedItems.Clear();
            SetReadonlycolumn();
        }

        /// <summary>
        /// Turns each highlighted Element into a FieldTemplate: label is FieldName, placeholder is
        /// AppInfo plus Name (wrapped for enum and system fields), and the default value comes from
        /// the schema. Duplicates by name are skipped. A tabular field in a non-Page section needs
        /// confirmation, and No stops the loop while keeping fields already added. Finally it
        /// stores the list on the template and rebuilds the available list.
        /// </summary>
        private void SelectField()
        {
            var selectedFields = fieldTypeBindingSource.DataSource as List<FieldTemplate>;
            var currentTemplate = templateTypeBindingSource.Current as CustomTemplate;
            selectedFields = selectedFields ?? new List<FieldTemplate>();
            var availableFields = listAvailableFields.SelectedItems;
            var selectedComplexType = cmbWorkitemType.SelectedItem as ComplexType;
            if (selectedComplexType != null)
            {
                var element = selectedComplexType.Elements;
                element.FindAll(elem => !(elem.Type is ComplexType)).Sort(_fieldSort);
            }
            foreach (var item in availableFields)
            {
                var selectedItem = item as Element;

                if (selectedItem != null && selectedItem.Type != null && currentTemplate != null)
                {
                    if (!string.IsNullOrEmpty(selectedItem.Type.AppInfoTabularColumns))
                    {
                        if (currentTemplate.SectionStyle != SectionType.Page)
                        {
                            if (MessageBox.Show(selectedItem.Name + " field is not suitable in this section type.\n\nDo you still want to add?",
                                    MessageTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No)
                            {
                                break;
                            }
                        }
                    }
                }
                var werkFlows = new List<string>();
                string label = null;
                if (selectedItem != null)
                {
                    label = selectedItem.FieldName;
                }
                var itemExists = selectedFields.Exists(fType => (selectedItem != null && fType.ElementName == selectedItem.Name));
                btnSelectField.Enabled = false;
                if (!itemExists && selectedItem != null)
                {
                    var wiType = cmbWorkitemType.SelectedItem as ComplexType;
                    string appinfo = null;
                    if (wiType != null)
                    {
                        appinfo = wiType.AppInfo;
                    }
                    // For example, AppInfo "Bug" and Name "Priority" give "Bug Priority"; an enum
                    // field gets "<Select Bug Priority>".
                    var newfieldName = appinfo + " " + selectedItem.Name;
                    var dropDown = selectedItem.Type as SimpleType;
                    if (dropDown != null)
                    {
                        if (dropDown.IsEnum)
                        {
                            newfieldName = DropDownPlaceHolerStart + newfieldName + DropDownPlaceHolerEnd;
                        }
                        else if (dropDown.IsSystemField)
                        {
                            newfieldName = DropDownPlaceHolerStart + newfieldName + DropDownPlaceHolerEnd;
                        }
                    }

                    var field = new FieldTemplate
                    {
                        ElementName = selectedItem.Name,
                        Label = label,
                        Placeholder = newfieldName,
                        IsEnum = dropDown != null && dropDown.IsEnum,
                        AvailableOptions = werkFlows,
                        XsdTag = selectedItem.XsdTag.TagString,
                        XsdGroupTag = selectedItem.XsdTag.GroupTag,
                        DefaultValue = selectedItem.DefaultValue
                    };
                    if (!String.IsNullOrEmpty(selectedItem.DefaultValue))
                    {
                        field.DefaultValue = selectedItem.DefaultValue;
                    }
                    // Adding through the binding source appends to the bound list and raises
                    // RowsAdded, which rebuilds the heading combo and button states.
                    fieldTypeBindingSource.Add(field);
                    // Newly added mandatory, read-only or multi-valued fields get a disabled
                    // Hidden checkbox straight away.
                    DisableCheckBoxCell();
                }
            }

            if (currentTemplate != null)
            {
                currentTemplate.Fields = selectedFields;
            }
            listAvailableFields.SelectedItems.Clear();
            if (selectedComplexType != null)
            {
                var rootElement = FindElementFromScema(selectedComplexType);
                // Available fields are recomputed from the schema element, leaving out
                // complex-typed elements and fields now on the template.
                var remainingFields = rootElement.SubElements.FindAll(elem => (currentTemplate != null &&
                                       (!(elem.Type is ComplexType) && !currentTemplate.Fields.Exists(fiel => fiel.ElementName == elem.Name))));
                remainingFields.Sort(_fieldSort);
                listAvailableFields.DataSource = remainingFields;
                listAvailableFields.DisplayMember = "FieldName";
            }
            _wizardMediator.Invoke(WizardUiAction.SelectField);
        }

        /// <summary>
        /// Removes the selected rows, or the rows of the selected cells when no whole row is
        /// selected, from the field list. It then repairs the heading choice and lists the removed
        /// fields as available again. Cell events are off throughout so the removals do not open
        /// overlay editors.
        /// </summary>
        private void BtnUnselectFieldClick(object sender, EventArgs e)
        {
            _disablecellevents = true;
            var removingItems = new List<FieldTemplate>();
            // With nothing left to remove, the button is just disabled.
            if (dgvSelectedFields.Rows.Count == 0)
            {
                btnUnselectField.Enabled = false;
                return;
            }
            dgvSelectedFields.EndEdit();
            LeaveCurrentColoumnFocus();
            var items = dgvSelectedFields.SelectedRows;
            if (items.Count > 0)
            {
                foreach (DataGridViewRow row in items)
                {
                    FieldTemplate field = row.DataBoundItem as FieldTemplate;
                    removingItems.Add(field);
                    fieldTypeBindingSource.Remove(row.DataBoundItem);
                }
            }
            else
            {
                var selectedcells = dgvSelectedFields.SelectedCells;
                if (selectedcells.Count > 0)
                {
                    foreach (DataGridViewCell selectedCell in selectedcells)
                    {
                        var rowIndex = selectedCell.RowIndex;
                        if (rowIndex != -1)
                        {
                            var row = dgvSelectedFields.Rows[rowIndex];
                            FieldTemplate field = row.DataBoundItem as FieldTemplate;
                            removingItems.Add(field);
                            fieldTypeBindingSource.Remove(row.DataBoundItem);
                        }
                    }
                }
            }
            // Must run after removal, so the heading combo is rebuilt without the removed fields.
            ValidatingHeadingText(removingItems);
            var types = fieldTypeBindingSource.DataSource as List<FieldTemplate>;
            if (templateTypeBindingSource.Current is CustomTemplate)
            {
                var wiType = cmbWorkitemType.SelectedItem as ComplexType;
                if (wiType != null)
                {
                    var rootElement = FindElementFromScema(wiType);
                    var remainingFields = rootElement.SubElements.FindAll(elem => !(elem.Type is ComplexType))
                                         .FindAll(elem => types != null && !types.Exists(fld => fld.ElementName == elem.Name));

                    remainingFields.Sort(_fieldSort);
                    listAvailableFields.DataSource = remainingFields;
                    listAvailableFields.DisplayMember = "FieldName";
                }
            }
            _disablecellevents = false;
            _wizardMediator.Invoke(WizardUiAction.DeselectField);
            SetReadonlycolumn();
        }

        /// <summary>
        /// For each removed field the heading combo is rebuilt from the template's remaining
        /// fields. If the removed field was the chosen heading, it falls back to Fixed Text and
        /// resets HeadingText to the type's AppInfo. Otherwise a field heading is reselected, or
        /// the text box is left editable. Exceptions are swallowed.
        /// </summary>
        private void ValidatingHeadingText(List<FieldTemplate> removingItems)
        {
            try
            {
                var template = templateTypeBindingSource.Current as CustomTemplate;
                if (template == null)
                {
                    return;
                }
                var sectionFields = cmbSectionName.DataSource as List<FieldTemplate>;
                foreach (var item in removingItems)
                {
                    if (sectionFields != null)
                    {
                        var cmbField = cmbSectionName.SelectedItem as FieldTemplate;
                        // Non-null only when the current heading entry has the removed field's
                        // name.
                        var deleteingField = sectionFields.Find(i => (cmbField != null && i.ElementName == item.ElementName) && cmbField.ElementName == item.ElementName);
                        cmbSectionName.DataSource = null;
                        var fieldTypes = template.Fields;
                        UpdateHeadingFieldCombo(fieldTypes);
                        if (deleteingField != null)
                        {
                            cmbSectionName.SelectedIndex = 0;
                            var complexType = cmbWorkitemType.SelectedItem as ComplexType;
                            if (complexType != null)
                            {
                                template.HeadingText = complexType.AppInfo;
                            }
                            templateTypeBindingSource.EndEdit();
                            txtHeading.DataBindings[0].ReadValue();
                            txtHeading.ReadOnly = false;
                        }
                        else if (cmbField != null && cmbField.ElementName != FixedText)
                        {
                            SetSectionNameCombo(cmbField);
                        }
                        else
                        {
                            txtHeading.ReadOnly = false;
                        }
                    }
                }
            }
            catch (Exception)
            {

                // Not Sending the exceptions to logger since this loop can go with out exception. so its better to swallow the error      
            }
        }

        /// <summary>
        /// Moves the block of selected rows up by one. For example, in [A,B,C,D] with B and C
        /// selected: range [B,C] is taken from index 1, leaving [A,D], and reinserted at 0 to give
        /// [B,C,A,D]. The block must be contiguous for GetRange to pick the selected items, which
        /// is why SelectedFieldChanged disables the arrows otherwise.
        /// </summary>
        private void BtnUpFieldClick(object sender, EventArgs e)
        {
            dgvSelectedFields.EndEdit();
            var types = fieldTypeBindingSource.DataSource as List<FieldTemplate>;
            var items = dgvSelectedFields.SelectedRows;
            var selectedMinIndex = DataGrid.MinIndex(items);
            if (selectedMinIndex == -1)
            {
                return;
            }
            if (selectedMinIndex == 0)
            {
                btnUpField.Enabled = false;
                return;
            }
            if (types != null)
            {
                List<FieldTemplate> swap = types.GetRange(selectedMinIndex, items.Count);
                types.RemoveRange(selectedMinIndex, items.Count);
                types.InsertRange(selectedMinIndex = selectedMinIndex - 1, swap);
                fieldTypeBindingSource.DataSource = types;
                fieldTypeBindingSource.ResetBindings(false);
                dgvSelectedFields.ClearSelection();
                // The moved items are reselected by reference after the grid rebuilds its rows.
                for (int i = 0; i <= dgvSelectedFields.RowCount - 1; i++)
                {
                    var selectedrow = dgvSelectedFields.Rows[i];
                    var exists = swap.Contains(selectedrow.DataBoundItem);
                    selectedrow.Selected = exists;

                }
            }
            _wizardMediator.Invoke(WizardUiAction.FieldUp);
            DisableCheckBoxCell();
            SetReadonlycolumn();
        }

        /// <summary>
        /// Mirror of BtnUpFieldClick. In [A,B,C,D] with B and C selected, removing [B,C] leaves
        /// [A,D], and inserting at index 2 gives [A,D,B,C]. At the last row it only disables the
        /// button.
        /// </summary>
        private void BtnDownFieldClick(object sender, EventArgs e)
        {
            dgvSelectedFields.EndEdit();
            var types = fieldTypeBindingSource.DataSource as List<FieldTemplate>;
            var items = dgvSelectedFields.SelectedRows;
            var selectedMinIndex = DataGrid.MinIndex(items);

            var selectedMaxIndex = DataGrid.MaxIndex(items);
            if (selectedMinIndex == -1 || selectedMaxIndex == -1)
            {
                return;
            }
            if (selectedMaxIndex == dgvSelectedFields.RowCount - 1)
            {
                btnDownField.Enabled = false;
                return;
            }
            if (types != null)
            {
                List<FieldTemplate> swap = types.GetRange(selectedMinIndex, items.Count);
                types.RemoveRange(selectedMinIndex, items.Count);
                types.InsertRange(selectedMinIndex = selectedMinIndex + 1, swap);
                fieldTypeBindingSource.DataSource = types;
                fieldTypeBindingSource.ResetBindings(false);
                dgvSelectedFields.ClearSelection();
                for (int i = 0; i <= dgvSelectedFields.RowCount - 1; i++)
                {
                    var selectedrow = dgvSelectedFields.Rows[i];
                    var exists = swap.Contains(selectedrow.DataBoundItem);
                    selectedrow.Selected = exists;

                }
            }
            _wizardMediator.Invoke(WizardUiAction.FieldDown);
            DisableCheckBoxCell();
            SetReadonlycolumn();
        }

        /// <summary>
        /// Asks for confirmation, using a stronger message when the node has children, then removes
        /// the node and its template. The pane is reloaded for whichever node the tree selects
        /// afterwards. _deleteInProgress keeps the selection handlers quiet meanwhile and is
        /// cleared on every exit path.
        /// </summary>
        private void BtnDeleteClick(object sender, EventArgs e)
        {
            var currentNode = TreeviewWorkItem.SelectedNode;
            _deleteInProgress = true;

            if (currentNode != null)
            {
                var customTemplate = currentNode.Tag as CustomTemplate;
                if (currentNode.Nodes.Count > 0)
                {
                    var result = MessageBox.Show(ParentNodeDeleteMessage, MessageTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (result == DialogResult.No || result == DialogResult.Cancel)
                    {
                        _deleteInProgress = false;
                        return;
                    }
                }
                else
                {
                    DialogResult result = MessageBox.Show(SingleNodeDeleteMessage, MessageTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (result == DialogResult.No || result == DialogResult.Cancel)
                    {
                        _deleteInProgress = false;
                        return;
                    }
                }
                DeleteTreeNodes(currentNode, customTemplate);
            }
            var selectedNode = TreeviewWorkItem.SelectedNode;

            if (selectedNode != null)
            {
                CustomTemplate selectedTemplate = selectedNode.Tag as CustomTemplate;

                LoadTemplateOnUi(selectedTemplate);
            }
            _deleteInProgress = false;

        }

        /// <summary>
        /// Removes the node from its parent's collection or from the root, and the template from
        /// its Parent's Templates or from the root list. The NodeRemoved handler may also remove it
        /// from Parent.Templates; a second Remove finds nothing and is harmless. Exceptions are
        /// ignored, and the template binding is then pointed at the current selection.
        /// </summary>
        private void DeleteTreeNodes(RadTreeNode currentNode, CustomTemplate customTemplate)
        {
            var template = customTemplate;
            if (template == null)
            {
                return;
            }
            try
            {
                var parent = currentNode.Parent;
                if (parent != null)
                {
                    parent.Nodes.Remove(currentNode);
                }
                else
                {
                    TreeviewWorkItem.Nodes.Remove(currentNode);
                }
                if (customTemplate.Parent == null)
                {
                    _templateConfig.Templates.Remove(customTemplate);
                }
                else if (customTemplate.Parent.Templates != null)
                {
                    customTemplate.Parent.Templates.Remove(template);
                }
            }
            catch (Exception)
            {
            }

            var selctedNode = TreeviewWorkItem.SelectedNode;
            if (selctedNode == null) return;

            var selectedTemplate = selctedNode.Tag as CustomTemplate;
            templateTypeBindingSource.DataSource = selectedTemplate;
            templateTypeBindingSource.ResetBindings(false);

        }

        /// <summary>
        /// Requires a valid selected section. The subtree is cloned as nodes and as templates so
        /// later edits to the original do not reach the copy. The copy's deepest level is recorded,
        /// and the WiCopy listener then enables Paste.
        /// </summary>
        private void BtnCopyClick(object sender, EventArgs e)
        {
            dgvSelectedFields.EndEdit();
            var selectedNode = TreeviewWorkItem.SelectedNode;
            if (selectedNode == null)
            {
                return;
            }
            if (!ValidateWorkItem(selectedNode.Tag as CustomTemplate, false))
            {
                return;
            }
            var selectedClone = (RadTreeNode)selectedNode.Clone();
            CloneNode(selectedClone);
            _cloneNode = selectedClone;
            CalculateMaxLevel(_cloneNode);
            _wizardMediator.Invoke(WizardUiAction.WiCopy);

      
        }

        /// <summary>
        /// Replaces each node's Tag with a Clone of its template, recursing into children. Each
        /// cloned child template is appended to the cloned parent's Templates with Parent set, so
        /// the copied template tree follows the copied node tree.
        /// </summary>
        private void CloneNode(RadTreeNode selectedNode)
        {
            if (selectedNode == null)
            {
                return;
            }
            var cloneTemplate = selectedNode.Tag as CustomTemplate;
            if (cloneTemplate != null)
            {
                var clonedTemplate = cloneTemplate.Clone() as CustomTemplate;
                selectedNode.Tag = clonedTemplate;
            }
            foreach (RadTreeNode node in selectedNode.Nodes)
            {
                CloneNode(node);
                var nodeChildTemplate = node.Tag as CustomTemplate;
                if (nodeChildTemplate != null)
                {
                    var nodeTemplate = selectedNode.Tag as CustomTemplate;
                    if (nodeTemplate != null)
                    {
                        nodeTemplate.Templates.Add(nodeChildTemplate);
                        nodeChildTemplate.Parent = nodeTemplate;
                    }
                }
            }
        }

        /// <summary>
        /// Visits leaves only and keeps the larger of _cloneNodeMaxLevel and each leaf's Level. For
        /// example, leaves at levels 2 and 3 raise a value of -1 to 3.
        /// </summary>
        private void CalculateMaxLevel(RadTreeNode radTreeNode)
        {
            if (radTreeNode.Nodes.Count == 0)
            {
                _cloneNodeMaxLevel = radTreeNode.Level > _cloneNodeMaxLevel ? radTreeNode.Level : _cloneNodeMaxLevel;
                return;
            }
            foreach (RadTreeNode node in radTreeNode.Nodes)
            {

                CalculateMaxLevel(node);
            }
        }

        /// <summary>
        /// Moves the selected section up one place among its siblings, in both the node collection
        /// and the matching Templates list. For example, templates [A,B,C] with B selected: B is
        /// removed at 1 and inserted at 0, giving [B,A,C]. The button is enabled only when Index is
        /// above 0, which keeps the insert position valid.
        /// </summary>
        private void BtnWiUpClick(object sender, EventArgs e)
        {
            if (TreeviewWorkItem.SelectedNode == null)
            {
                return;
            }
            var selectedNode = TreeviewWorkItem.SelectedNode;
            var selectedTemplate = selectedNode.Tag as CustomTemplate;
            if (!ValidateWorkItem(selectedTemplate, false))
            {
                return;
            }
            var selectedNodeParent = selectedNode.Parent;
            if (selectedNodeParent == null) // has no parent
            {
                TreeviewWorkItem.Nodes.Move(selectedNode.Index, selectedNode.Index - 1);
                int curIdx = _templateConfig.Templates.IndexOf(selectedTemplate);
                _templateConfig.Templates.RemoveAt(curIdx);
                _templateConfig.Templates.Insert(curIdx - 1, selectedTemplate);
            }
            else // has parent
            {
                selectedNodeParent.Nodes.Move(selectedNode.Index, selectedNode.Index - 1);
                var parentTemplate = selectedNodeParent.Tag as CustomTemplate;
                if (parentTemplate != null)
                {
                    var customTemplate = parentTemplate.Templates.IndexOf(selectedTemplate);
                    parentTemplate.Templates.RemoveAt(customTemplate);
                    parentTemplate.Templates.Insert(customTemplate - 1, selectedTemplate);
                }
            }
            // Reselecting keeps the moved node current, and the listener re-evaluates Up and Down
            // for its new position.
            TreeviewWorkItem.SelectedNode = selectedNode;
            _wizardMediator.Invoke(WizardUiAction.SelectedNodeChanged);
        }

        /// <summary>
        /// Moves the section down one place; for example [A,B,C] with B selected becomes [A,C,B].
        /// Enabled only when a later sibling exists.
        /// </summary>
        private void BtnWiDownClick(object sender, EventArgs e)
        {

            if (TreeviewWorkItem.SelectedNode == null)
            {
                return;
            }
            var selectedNode = TreeviewWorkItem.SelectedNode;
            var selectedTemplate = selectedNode.Tag as CustomTemplate;
            if (!ValidateWorkItem(selectedTemplate, false))
            {
                return;
            }
            var selectedNodeParent = selectedNode.Parent;
            if (selectedNodeParent == null) // has no parent
            {
                TreeviewWorkItem.Nodes.Move(selectedNode.Index, selectedNode.Index + 1);
                var curIdx = _templateConfig.Templates.IndexOf(selectedTemplate);
                _templateConfig.Templates.RemoveAt(curIdx);
                _templateConfig.Templates.Insert(curIdx + 1, selectedTemplate);
            }
            else // has parent
            {
                selectedNodeParent.Nodes.Move(selectedNode.Index, selectedNode.Index + 1);
                var parentTemplate = selectedNodeParent.Tag as CustomTemplate;
                if (parentTemplate != null)
                {
                    var customTemplate = parentTemplate.Templates.IndexOf(selectedTemplate);
                    parentTemplate.Templates.RemoveAt(customTemplate);
                    parentTemplate.Templates.Insert(customTemplate + 1, selectedTemplate);
                }
            }
            TreeviewWorkItem.SelectedNode = selectedNode;
            _wizardMediator.Invoke(WizardUiAction.SelectedNodeChanged);
        }

        private void BtnLoadConfigClick(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Selects the type combo item whose AppInfo or Name equals the template's ComplexType. If
        /// that item is already selected, no SelectedIndexChanged event fires, so containsType is
        /// reset and the available-field list is rebuilt here against the bound fields. The same
        /// rebuild runs for the current selection when no item matches.
        /// </summary>
        private void SetTemplateComplexType(CustomTemplate customTemplate)
        {
            if (customTemplate == null)
            {
                return;
            }

            bool containsType = false;
            var customTemplateComplexType = customTemplate.ComplexType;
            for (int i = 0; i < cmbWorkitemType.Items.Count; i++)
            {
                var complexType = cmbWorkitemType.Items[i] as ComplexType;
                containsType = complexType != null && (complexType.AppInfo == customTemplateComplexType || complexType.Name == customTemplateComplexType);
                if (containsType)
                {
                    if (cmbWorkitemType.SelectedIndex == i)
                    {
                        containsType = false;
                    }
                    cmbWorkitemType.SelectedIndex = i;
                    break;
                }
            }
            if (!containsType)
            {
                var selectedFields = fieldTypeBindingSource.DataSource as List<FieldTemplate>;
                var selectedComplexType = cmbWorkitemType.SelectedItem as ComplexType;
                if (selectedComplexType == null)
                {
                    return;
                }
                if (selectedComplexType.Elements != null && selectedComplexType.Elements.Count > 0)
                {
                    var elementFound = FindElementFromScema(selectedComplexType);
                    var subElements = elementFound.SubElements.FindAll(elem => !(elem.Type is ComplexType));

                    var remainingFileds = subElements.FindAll(elem => (selectedFields != null && !selectedFields.Exists(fild => (fild.ElementName == elem.Name))));
                    remainingFileds.Sort(_fieldSort);
                    listAvailableFields.DataSource = remainingFileds;
                    listAvailableFields.DisplayMember = "FieldName";
                }

                listAvailableFields.SelectedItems.Clear();
            }
        }

        /// <summary>
        /// New section named "[New Section]", with the index 0 placeholder as its type and Fixed
        /// Text as its heading. The template joins no list until CreateSibling or CreateChild
        /// places it.
        /// </summary>
        private RadTreeNode CreateNewNode()
        {
            var node = new RadTreeNode();

            var template = new CustomTemplate
            {
                SectionName = "[New Section]"
            };
            node.Tag = template;
            node.Text = template.SectionName;
            template.ComplexType = cmbWorkitemType.Items[0].ToString();

            template.HeadingText = FixedText;
            return node;
        }

        /// <summary>
        /// Inserts a fresh clone of the copied subtree beside the selected node. The depth and
        /// duplicate-type checks use the selected node's parent. Afterwards _cloneNode is cloned
        /// again so the inserted copy and later pastes share nothing.
        /// </summary>
        private void PasteAsSiblingButtonClick(object sender, EventArgs e)
        {
            _invalidNodes.Clear();
            if (_cloneNode == null)
            {
                return;
            }
            var selectedNode = TreeviewWorkItem.SelectedNode;
            if (selectedNode != null)
            {
                var parentNode = selectedNode.Parent;
                if (parentNode != null && !ValidatePasteOpertaion(parentNode))
                {
                    return;
                }
                //Create a sibling to the selected node.
                var template = _cloneNode.Tag as CustomTemplate;
                if (template != null)
                {
                    // A new template clone per paste means repeated pastes never share one
                    // template object.
                    template = template.Clone() as CustomTemplate;
                    _cloneNode.Tag = template;
                    CreateSibling(_cloneNode);
                }

                //Create a new clone, so that the existing _clone will not be affected. (No side effect on the copied workitem tree)
                _cloneNode = _cloneNode.Clone() as RadTreeNode;
                CloneNode(_cloneNode);
                // Nodes the insert pushed past Level 8 are taken out again.
                RemoveInvalidNodes();
                return;
            }
            var selectedTemplate = _cloneNode.Tag as CustomTemplate;
            if (selectedTemplate != null)
            {
                selectedTemplate = selectedTemplate.Clone() as CustomTemplate;
                _cloneNode.Tag = selectedTemplate;
                CreateSibling(_cloneNode);
            }
            cmbSectiontype.DataSource = Enum.GetValues(typeof(SectionType));
            _cloneNode = _cloneNode.Clone() as RadTreeNode;
            CloneNode(_cloneNode);
        }

        /// <summary>
        /// Inserts the copied subtree as a child of the selected section. The target needs a type
        /// other than None, must pass the depth and duplicate-type checks, and then receives the
        /// _cloneNode instance itself. A new clone replaces _cloneNode so the inserted subtree is
        /// not reused. NodeAdded records nodes past Level 8 during the insert, and
        /// RemoveInvalidNodes takes them out.
        /// </summary>
        private void PasteAsChildToolStripMenuItemClick(object sender, EventArgs e)
        {
            _invalidNodes.Clear();
            if (_cloneNode == null)
            {
                return;
            }
            var selectedNode = TreeviewWorkItem.SelectedNode;
            if (selectedNode == null)
            {
                return;
            }
            var selectedTemplate = selectedNode.Tag as CustomTemplate;
            if (selectedTemplate != null && selectedTemplate.ComplexType == None)
            {
                if (selectedTemplate.ComplexType == None)
                {
                    MessageBox.Show(WiTypeReqMsg, MessageTitle,
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                return;
            }
            if (!ValidatePasteOpertaion(selectedNode))
            {
                return;
            }
            CreateChild(_cloneNode);
            _cloneNode = _cloneNode.Clone() as RadTreeNode;
            CloneNode(_cloneNode);
            RemoveInvalidNodes();
        }


        /// <summary>
        /// Depth rule: (_cloneNodeMaxLevel + 1) + parent Level must not exceed 8. For example, max
        /// level 3 under a parent at level 5 gives 9, so the user is asked, and Yes skips the
        /// duplicate check. Otherwise it fails if a child of the parent already has the copied
        /// section's type.
        /// </summary>
        private bool ValidatePasteOpertaion(RadTreeNode parentNode)
        {
            if (parentNode == null)
            {
                return false;
            }
            if (!((_cloneNodeMaxLevel + 1) + parentNode.Level <= 8))
            {
                if (MessageBox.Show(MaxHeirarchyMessage, MessageTitle,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    return true;
                }
                return false;
            }
            if (parentNode.Nodes.Count <= 0)
            {
                return true;
            }

            var siblingTemplates = new List<CustomTemplate>();
            foreach (RadTreeNode node in parentNode.Nodes)
            {
                siblingTemplates.Add(node.Tag as CustomTemplate);
            }
            var newTemplate = _cloneNode.Tag as CustomTemplate;

            if (newTemplate != null && SameWiNodeExists(siblingTemplates, newTemplate.ComplexType, fromPasteFunction: true))
            {
                MessageBox.Show(SameWiExistsMsg, MessageTitle,
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }
            return true;
        }

        /// <summary>
        /// True when any sibling's ComplexType equals wiType or wiAppInfo. Outside paste, it
        /// returns false when the selected template already has that type, so re-choosing its own
        /// type is not a duplicate. An empty sibling list or blank wiType gives false.
        /// </summary>
        private bool SameWiNodeExists(List<CustomTemplate> siblingTemplates, string wiType, string wiAppInfo = null, bool fromPasteFunction = false)
        {
            bool wiNodeExists = false;
            if (siblingTemplates == null || siblingTemplates.Count == 0 || string.IsNullOrWhiteSpace(wiType))
            {
                return false;
            }
            if (TreeviewWorkItem.SelectedNode != null && !fromPasteFunction)
            {
                var currentTemplate = TreeviewWorkItem.SelectedNode.Tag as CustomTemplate;
                if (currentTemplate != null)
                {
                    if (currentTemplate.ComplexType == wiType || currentTemplate.ComplexType == wiAppInfo)
                    {
                        return false;
                    }
                }
            }

            foreach (var template in siblingTemplates)
            {
                wiNodeExists = template.ComplexType == wiType;

                if (wiAppInfo != null && !wiNodeExists)
                {
                    wiNodeExists = template.ComplexType == wiAppInfo;
                }

                if (wiNodeExists)
                {
                    break;
                }
            }
            return wiNodeExists;
        }

        /// <summary>
        /// Detaches each recorded node from its parent template and clears that Parent link,
        /// removes the node from the tree, then empties the list.
        /// </summary>
        private void RemoveInvalidNodes()
        {
            if (_invalidNodes.Count > 0)
            {
                foreach (RadTreeNode node in _invalidNodes)
                {
                    var customTemplate = node.Tag as CustomTemplate;
                    if (customTemplate != null && customTemplate.Parent != null)
                    {
                        customTemplate.Parent.Templates.Remove(customTemplate);
                        customTemplate.Parent = null;
                    }
                    node.Remove();

                }
            }
            _invalidNodes.Clear();
        }

        /// <summary>
        /// Records the node and every descendant whose Level is above 8, which is deeper than the
        /// nine allowed levels (0 to 8).
        /// </summary>
        private void RecordInvalidNodes(RadTreeNode node)
        {
            if (node.Level > 8)
            {
                _invalidNodes.Add(node);
            }
            foreach (RadTreeNode childNode in node.Nodes)
            {
                RecordInvalidNodes(childNode);
            }
        }

        /// <summary>
        /// A double-click on a list item adds the highlighted fields like the select button; a
        /// double-click on empty space does nothing.
        /// </summary>
        private void ListAvailableFieldsMouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (listAvailableFields.IndexFromPoint(e.Location) == -1)
            {
                return;
            }
            SelectField();
            SetReadonlycolumn();
        }

        /// <summary>
        /// Maps each WizardUiAction to its listener. An enum value without a case here gets no
        /// listener.
        /// </summary>
        private void RegisterUiActions()
        {
            var uiActions = Enum.GetValues(typeof(WizardUiAction)).Cast<WizardUiAction>();
            foreach (var action in uiActions)
            {
                switch (action)
                {
                    case WizardUiAction.SelectedNodeChanged:
                        _wizardMediator.RegisterListner(action, SelectedNodeChanged);
                        break;
                    case WizardUiAction.SectionTypeChanged:
                        _wizardMediator.RegisterListner(action, SectionTypeChanged);
                        break;
                    case WizardUiAction.SelectField:
                        _wizardMediator.RegisterListner(action, FieldSelect);
                        break;
                    case WizardUiAction.DeselectField:
                        _wizardMediator.RegisterListner(action, FieldDeselect);
                        break;
                    case WizardUiAction.FieldUp:
                        _wizardMediator.RegisterListner(action, FieldUp);
                        break;
                    case WizardUiAction.FieldDown:
                        _wizardMediator.RegisterListner(action, FieldDown);
                        break;
                    case WizardUiAction.SelectedFieldChanged:
                        _wizardMediator.RegisterListner(action, SelectedFieldChanged);
                        break;
                    case WizardUiAction.WiCopy:
                        _wizardMediator.RegisterListner(action, CopyWi);
                        break;
                    case WizardUiAction.TreeFocusLeave:
                        _wizardMediator.RegisterListner(action, TreeFocusLeave);
                        break;
                    case WizardUiAction.TreeFocusEnter:
                        _wizardMediator.RegisterListner(action, TreeFocusEnter);
                        break;
                }
            }
        }

        /// <summary>
        /// Listener for TreeFocusLeave; disables the whole tree toolstrip.
        /// </summary>
        private void TreeFocusLeave()
        {
            toolStripIcons.Enabled = false;
        }

        /// <summary>
        /// Listener for TreeFocusEnter; re-enables the tree toolstrip.
        /// </summary>
        private void TreeFocusEnter()
        {
            toolStripIcons.Enabled = true;
        }



        /// <summary>
        /// Owner-draws each available field: required elements (MinOccur 1) in red, selected items
        /// on the Highlight color, others on white, showing Name rather than the DisplayMember.
        /// </summary>
        private void ListAvailableFieldsDrawItem(object sender, DrawItemEventArgs e)
        {
            if (e.Index == -1)
            {
                return;
            }
            var element = listAvailableFields.Items[e.Index] as Element;
            if (element == null)
            {
                return;
            }

            var color = (element.MinOccur == 1) ? Color.Red : e.ForeColor;
            e.DrawBackground();
            var g = e.Graphics;
            var backgroundColor = ((e.State & DrawItemState.Selected) == DrawItemState.Selected) ? SystemColors.Highlight : Color.White;
            g.FillRectangle(new SolidBrush(backgroundColor), e.Bounds);
            g.DrawString(element.Name, e.Font, new SolidBrush(color), new PointF(e.Bounds.X, e.Bounds.Y));
            e.DrawFocusRectangle();
        }

        /// <summary>
        /// Returns false when there is no configuration; otherwise validates every template from
        /// the roots down.
        /// </summary>
        private bool ValidateAllWorkItems(bool isApply)
        {
            if (_templateConfig != null)
            {
                var customTemplates = _templateConfig.Templates;
                return ValidateWorkItems(customTemplates, isApply);
            }
            return false;
        }

        /// <summary>
        /// For each template in order: if it has fields, at least one must be visible. Then its
        /// type and required fields are checked, then its children. The first failure shows its
        /// message and stops the walk.
        /// </summary>
        private bool ValidateWorkItems(IEnumerable<CustomTemplate> templates, bool isApply)
        {
            foreach (var template in templates)
            {
                List<FieldTemplate> selectedHidFields = template.Fields.Where(fi => fi.HiddenField == false).ToList();
                if (template.Fields.Count != 0 && selectedHidFields.Count == 0)
                {
                    MessageBox.Show(HiddenFieldMsg, MessageTitle,
                                           MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return false;
                }
                if (!ValidateWorkItem(template, isApply, true))
                {
                    return false;
                }

                if (!ValidateWorkItems(template.Templates, isApply))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Fails when there is no template, and fails with a message when the type is None
        /// regardless of showMessage. With isApply it also lists required fields not yet selected
        /// and asks whether to continue; Yes makes the template valid. Callers passing isApply
        /// false only get the type check.
        /// </summary>
        private bool ValidateWorkItem(CustomTemplate currentTemplate, bool isApply, bool showMessage = true)
        {
            var message = string.Empty;
            var itemValid = true;
            if (currentTemplate == null)
                return false;

            if (currentTemplate.ComplexType == None)
            {
                message = WiTypeReqMsg;
                MessageBox.Show(message, MessageTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }

            if (isApply)
            {
                List<string> requiredFields = new List<string>();
                if (!AllRequiredFieldsSelected(currentTemplate, requiredFields))
                {
                    var information = new StringBuilder();
                    foreach (var info in requiredFields)
                    {
                        information.AppendLine(info);
                    }
                    message = FollowingFieldReqMsg + Environment.NewLine + Environment.NewLine +
                             information + Environment.NewLine + Environment.NewLine + "Are you sure you want to continue?";
                    itemValid = false;
                }
                // With showMessage false, a template missing required fields simply returns false
                // without asking.
                if (!itemValid & showMessage)
                    if (MessageBox.Show(message, MessageTitle,
                            MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        return true;
                    }
            }
            return itemValid;
        }

        /// <summary>
        /// Finds the template's type by Name or AppInfo. An unknown type returns false with nothing
        /// added to requiredFields. Otherwise simple elements not yet selected and having MinOccur
        /// 1 are added. For example, Title(min 1), State(min 1) and Tags(min 0) with only Title
        /// selected add "State" and return false.
        /// </summary>
        private bool AllRequiredFieldsSelected(CustomTemplate currentTemplate, List<string> requiredFields)
        {
            var complexType = currentTemplate.ComplexType;
            var selecteWiType = _schema.ComplexTypes.Find(
                complx => complx.Name == complexType || complx.AppInfo == complexType);

            if (selecteWiType == null)
            {
                return false;
            }
            var selectedElements = selecteWiType.Elements;

            if (selectedElements == null)
            {
                return true;
            }

            var filteredElements = selectedElements.FindAll(elem => !(elem.Type is ComplexType));

            filteredElements.RemoveAll(elem => currentTemplate.Fields.Exists(fild => (fild.ElementName == elem.Name)));


            if (filteredElements.Count == 0)
            {
                return true;
            }
            var requiredelements = filteredElements.FindAll(fild => fild.MinOccur == 1);
            if (requiredelements.Count == 0)
            {
                return true;
            }
            foreach (var item in requiredelements)
            {
                requiredFields.Add(item.Name);
            }

            return requiredFields.Count == 0;
        }

        /// <summary>
        /// On a user choice of a real type, checks the current section's siblings (parent's
        /// Templates, or the root list) for the same type. For a duplicate it shows a message and
        /// reselects the template's stored type via SetTemplateComplexType.
        /// </summary>
        private void CmbWorkitemTypeSelectionChangeCommitted(object sender, EventArgs e)
        {
            var cmb = sender as ComboBox;
            if (cmb != null)
            {
                var wiType = cmb.SelectedItem as ComplexType;
                if (wiType != null && wiType.Name != None)
                {
                    var currentTemplate = templateTypeBindingSource.Current as CustomTemplate;
                    if (currentTemplate != null)
                    {
                        var siblingNodes = currentTemplate.Parent == null ?
                            TemplateConfig.Templates : currentTemplate.Parent.Templates;

                        var siblingTemplats = new List<CustomTemplate>(siblingNodes);
                        siblingTemplats.Remove(currentTemplate);
                        // AppInfo is passed as wiType and Name as wiAppInfo; both are compared
                        // against each sibling's ComplexType.
                        if (SameWiNodeExists(siblingNodes, wiType.AppInfo, wiType.Name))
                        {

                            MessageBox.Show(SameWiExistsMsg, MessageTitle,
                                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            SetTemplateComplexType(currentTemplate);
                        }
                    }
                }

            }
        }

        private void TreeviewWorkItemSelectedNodeChanging(object sender,
            RadTreeViewCancelEventArgs e)
        {
        }

        /// <summary>
        /// Up is enabled for a contiguous selection not starting at row 0, and Down for a
        /// contiguous selection not ending at the last row.
        /// </summary>
        private void SelectedFieldChanged()
        {
            var selectedRows = dgvSelectedFields.SelectedRows;
            var allRowsAreContiguous = DataGrid.AllRowsAreContiguous(selectedRows);
            btnUpField.Enabled = allRowsAreContiguous && DataGrid.MinIndex(selectedRows) > 0;
            btnDownField.Enabled = allRowsAreContiguous && DataGrid.MaxIndex(selectedRows) < dgvSelectedFields.RowCount - 1;
        }

        /// <summary>
        /// After a move down, Down stays enabled only while the block is not at the last row.
        /// </summary>
        private void FieldDown()
        {
            var selectedRows = dgvSelectedFields.SelectedRows;
            var lastIndex = DataGrid.MaxIndex(selectedRows) == dgvSelectedFields.RowCount - 1;

            btnDownField.Enabled = !lastIndex;
        }

        /// <summary>
        /// After a move up, Up stays enabled only while the block is not at row 0.
        /// </summary>
        private void FieldUp()
        {
            var selectedRows = dgvSelectedFields.SelectedRows;

            var firstIndex = DataGrid.MinIndex(selectedRows) == 0;

            btnUpField.Enabled = !firstIndex;
        }

        /// <summary>
        /// After removal, the type combo is enabled only if no fields are left. The heading combo
        /// needs fields and a Page section, and Unselect needs fields.
        /// </summary>
        private void FieldDeselect()
        {
            var currentTemplate = templateTypeBindingSource.Current as CustomTemplate;
            var enableworkitemType = fieldTypeBindingSource.Count == 0;

            cmbWorkitemType.Enabled = enableworkitemType;
            cmbSectionName.Enabled = !enableworkitemType && (currentTemplate != null && currentTemplate.SectionStyle == SectionType.Page);
            btnUnselectField.Enabled = !enableworkitemType;

        }

        /// <summary>
        /// After adding, the type combo locks once any field exists, and the heading combo needs
        /// fields and a Page section.
        /// </summary>
        private void FieldSelect()
        {
            var currentTemplate = templateTypeBindingSource.Current as CustomTemplate;
            var enablebtn = listAvailableFields.Items.Count == 0;
            var enableworkitemType = fieldTypeBindingSource.Count == 0;


            cmbWorkitemType.Enabled = enableworkitemType;
            cmbSectionName.Enabled = !enableworkitemType && (currentTemplate != null && currentTemplate.SectionStyle == SectionType.Page);
            btnSelectField.Enabled = enablebtn;
        }

        /// <summary>
        /// Paste is enabled only for a Page section whose node Level is below 8.
        /// </summary>
        private void CopyWi()
        {
            var currentTemplate = templateTypeBindingSource.Current as CustomTemplate;
            var valid = TreeviewWorkItem.SelectedNode.Level < 8;
 
            if (currentTemplate == null)
            {
                return;
            }

            var enabled = currentTemplate.SectionStyle == SectionType.Page;
            btnPasteAsChild.Enabled = enabled && valid;
        }

        /// <summary>
        /// Listener after a section type change. Table and VerticalTable disable children and paste
        /// and force the heading to Fixed Text. Page enables New child below Level 8 once a type is
        /// chosen. If the user changed the type while a heading field was set, the heading text is
        /// reset to the type's AppInfo, or to the stored type when no combo item is selected.
        /// </summary>
        private void SectionTypeChanged()
        {
            var currentComplexType = cmbWorkitemType.SelectedItem as ComplexType;
            var selctedNode = TreeviewWorkItem.SelectedNode;
            if (selctedNode == null)
            {
                btnNewChild.Enabled = false;
                btnPasteAsChild.Enabled = false;
                return;
            }
            var currentTemplate = selctedNode.Tag as CustomTemplate;
            if (currentTemplate != null)
            {

                if (currentTemplate.SectionStyle == SectionType.Table || currentTemplate.SectionStyle == SectionType.VerticalTable)
                {
                    btnNewChild.Enabled = false;
                    cmbSectionName.Enabled = false;
                    // Index 0 is Fixed Text, since table sections cannot take their heading from a
                    // field.
                    cmbSectionName.SelectedIndex = 0;
                    btnPasteAsChild.Enabled = false;

                    if (_sectionTypeChanged)
                    {
                        if (currentComplexType != null)
                        {
                            string wiAppInfo = currentComplexType.AppInfo;
                            txtHeading.Text = wiAppInfo;
                        }
                        else
                        {
                            txtHeading.Text = currentTemplate.ComplexType;
                        }
                        currentTemplate.HeadingText = txtHeading.Text;
                        _sectionTypeChanged = false;
                    }
                }
                else
                {
                    btnNewChild.Enabled = selctedNode.Level < 8 && currentTemplate.SectionStyle == SectionType.Page && currentTemplate.ComplexType != None;
                    btnPasteAsChild.Enabled = _cloneNode != null && selctedNode.Index < 8;

                    if (currentTemplate.Fields != null && currentTemplate.Fields.Count > 0)
                    {
                        cmbSectionName.Enabled = true;
                    }
                    if (_sectionTypeChanged)
                    {
                        if (currentComplexType != null)
                        {
                            string wiAppInfo = currentComplexType.AppInfo;
                            txtHeading.Text = wiAppInfo;
                        }
                        else
                        {
                            txtHeading.Text = currentTemplate.ComplexType;
                        }
                        currentTemplate.HeadingText = txtHeading.Text;
                        _sectionTypeChanged = false;
                    }
                }
            }
        }

        /// <summary>
        /// Listener for selection and tree changes. With no selection it clears and disables the
        /// whole pane. Otherwise it sets each command from the node's level, position, section
        /// style, field count and whether a copy exists.
        /// </summary>
        private void SelectedNodeChanged()
        {
            var selctedNode = TreeviewWorkItem.SelectedNode;
            if (selctedNode == null)
            {
                btnNewChild.Enabled = false;
                btnPasteAsChild.Enabled = false;
                btnDelete.Enabled = false;
                btnWIUp.Enabled = false;
                btnWIDown.Enabled = false;
                btnSelectField.Enabled = false;
                btnUnselectField.Enabled = false;
                btnCopy.Enabled = false;
                txtHeading.Text = string.Empty;
                cmbWorkitemType.Enabled = false;
                cmbSectionName.SelectedIndex = -1;
                cmbSectiontype.SelectedIndex = 0;
                cmbSectiontype.Enabled = false;
                cmbSectionName.Enabled = false;
                templateTypeBindingSource.Clear();
                fieldTypeBindingSource.Clear();
                listAvailableFields.DataSource = null;
                splitContainer2.Panel2.Enabled = false;
                return;
            }

            splitContainer2.Panel2.Enabled = true;
            var templateType = selctedNode.Tag as CustomTemplate;
            var parentNode = selctedNode.Parent;
            btnNewChild.Enabled = selctedNode.Level < 8 && templateType != null && templateType.SectionStyle == SectionType.Page;
            btnPasteAsChild.Enabled = btnNewChild.Enabled && _cloneNode != null;
            btnWIDown.Enabled = ((parentNode != null && parentNode.Nodes.Count - 1 > selctedNode.Index)
                                 || (parentNode == null && TreeviewWorkItem.Nodes.Count - 1 > selctedNode.Index));
            btnWIUp.Enabled = selctedNode.Index > 0;
            cmbWorkitemType.Enabled = fieldTypeBindingSource.Count == 0;
            // Section type can change only on a template without children, because table sections
            // cannot have children.
            cmbSectiontype.Enabled = templateType != null && templateType.Templates.Count == 0;
            btnDelete.Enabled = true;
            cmbSectionName.Enabled = templateType != null && templateType.Fields.Count > 0 && templateType.SectionStyle == SectionType.Page;
            if (TreeviewWorkItem.Nodes.Count > 0)
            {
                btnCopy.Enabled = true;
            }
        }


        /// <summary>
        /// Returns true when the collection has more than one node or any of its nodes has
        /// children.
        /// </summary>
        private bool TreeNodeIsGreaterThanOne(RadTreeNodeCollection nodes)
        {
            if (nodes.Count > 1)
            {
                return true;
            }
            foreach (RadTreeNode node in nodes)
            {
                if (node.Nodes.Count > 0)
                {
                    return true;
                }
                TreeNodeIsGreaterThanOne(node.Nodes);
            }
            return false;
        }

        private void DgvSelectedFieldsEditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {

        }

        /// <summary>
        /// Enter or Tab in the overlay combo commits the highlighted option as if it had been
        /// chosen with the mouse. Handled keeps the key from reaching the combo.
        /// </summary>
        private void CmbKeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r' || e.KeyChar == '\t')
            {
                CmbSelectionChangeCommitted(sender, new EventArgs());
                e.Handled = true;
            }
        }

        /// <summary>
        /// Writes the picked date, as a short date string in the current culture, into the field's
        /// DefaultValue and its grid cell, then disposes the picker. Cell events are off meanwhile
        /// so writing the cell cannot reopen an editor.
        /// </summary>
        private void DtpValueChanged(object sender, EventArgs e)
        {
            _disablecellevents = true;
            var dtp = sender as DateTimePicker;
            if (dtp == null)
            {
                _disablecellevents = false;
                return;
            }
            var dt = dtp.Tag as Dtoforcellbegin;
            if (dt == null)
            {
                dtp.Dispose();
                _disablecellevents = false;
                return;
            }
            var column = dt.Field;


            string selectedValue = dtp.Value.ToShortDateString();
            column.DefaultValue = selectedValue == None ? string.Empty : selectedValue;
            var datacell = dgvSelectedFields[dt.ColIndex, dt.RowIndex];

            dtp.Dispose();
            datacell.Value = column.DefaultValue;

            _disablecellevents = false;
            LeaveCurrentColoumnFocus();
        }

        /// <summary>
        /// Stores the chosen option, with "None" stored as empty, into the field and its cell.
        /// First it finds a selected field that lists this field among its WorkflowFields and
        /// fetches that field's options again for the new value. If the dependent field's default
        /// is no longer offered, it is cleared. For example, if B depends on A and A changes to
        /// "X", B's default "Y" is cleared when "Y" is not among B's options for "X". The temporary
        /// "None" option is then removed.
        /// </summary>
        private void CmbSelectionChangeCommitted(object sender, EventArgs e)
        {
            var cmb = sender as ComboBox;
            _disablecellevents = true;
            if (cmb == null)
            {
                _disablecellevents = false;
                return;
            }

            var dt = cmb.Tag as Dtoforcellbegin;

            if (dt == null)
            {
                _disablecellevents = false;
                return;
            }


            var fieldTemplate = dt.Field;
            var value = cmb.SelectedItem as string;
            FieldTemplate fieldFound = null;
            var selectedFields = fieldTypeBindingSource.DataSource as List<FieldTemplate>;
            var complexType = cmbWorkitemType.SelectedItem as ComplexType;

            if (complexType != null)
            {
                var element = FindElementFromScema(complexType);
                if (selectedFields != null)
                {
                    foreach (var field in selectedFields)
                    {
                        if (element.SubElements.Find(elem => elem.Name == field.ElementName || elem.FieldName == field.ElementName).WorkflowFields
                            .Exists(wf => wf.Name.ToLower() == fieldTemplate.ElementName.ToLower()))
                        {
                            fieldFound = field;
                            break;
                        }
                    }
                    if (fieldFound != null)
                    {
                        var fieldElements = new List<Element>();
                        var fieldfind = element.SubElements.Find(elem => elem.Name == fieldFound.ElementName || elem.FieldName == fieldFound.ElementName);
                        var getElement = element.SubElements.Find(elem => elem.Name == fieldTemplate.ElementName || elem.FieldName == fieldTemplate.ElementName);
                        fieldElements.Add(getElement);
                        // System fields get options from FetchSysValues; other fields use the
                        // names of their type's elements.
                        var availableOptions = (fieldfind.IsSystemField
                            ? FetchSysValues(fieldfind, fieldElements, value)
                            : fieldfind.Type.Elements.Select(elem => elem.Name).ToList());

                        var containsValue = availableOptions.Exists(av => !string.IsNullOrEmpty(fieldFound.DefaultValue) && av.ToLower() == fieldFound.DefaultValue.ToLower());

                        if (!containsValue)
                        {
                            foreach (DataGridViewRow row in dgvSelectedFields.Rows)
                            {
                                // Cell 1 is the Field column holding ElementName.
                                if (row.Cells[1].Value as string == fieldFound.ElementName)
                                {
                                    int defaultValColIndex = DefaultValCol;
                                    var defaultValCol = dgvSelectedFields.Columns.OfType<DataGridViewColumn>().ToList().Find(co => co.HeaderText == DefaultValColName);
                                    if (defaultValCol != null)
                                    {
                                        defaultValColIndex = defaultValCol.Index;
                                    }
                                    row.Cells[defaultValColIndex].Value = string.Empty;
                                    fieldFound.DefaultValue = string.Empty;
                                }
                            }
                        }
                    }
                }
            }

            fieldTemplate.DefaultValue = value == None ? string.Empty : value;
            dgvSelectedFields[dt.ColIndex, dt.RowIndex].Value = fieldTemplate.DefaultValue;
            cmb.Hide();
            // The temporary "None" entry is removed so it is not stored with the field's options.
            if (fieldTemplate != null)
            {
                if (fieldTemplate.AvailableOptions.Contains(None))
                    fieldTemplate.AvailableOptions.Remove(None);
            }
            _disablecellevents = false;
        }

        /// <summary>
        /// Finds the type by AppInfo or Name, then its element with that exact Name. Returns null
        /// for blank input, an unknown type or a missing field.
        /// </summary>
        private EVLENO.XSD.Element GetElement(string complexType, string fieldName)
        {
            if (string.IsNullOrEmpty(fieldName) || string.IsNullOrEmpty(complexType))
            {
                return null;
            }
            var types = _schema.ComplexTypes.Find(compl => compl.AppInfo == complexType || compl.Name == complexType);
            if (types == null)
            {
                return null;
            }
            return types.Elements.Find(elem => elem.Name == fieldName);
        }

        /// <summary>
        /// Finds the element for the type two levels below a root element, then its sub-element
        /// with the given Name. Returns null on blank input or no match.
        /// </summary>
        private EVLENO.XSD.Element GetElementFromRoot(string complexType, string fieldName)
        {
            if (string.IsNullOrEmpty(fieldName) || string.IsNullOrEmpty(complexType))
            {
                return null;
            }

            var rootElement = FindElementFromRoot(_schema.RootElements, complexType);
            if (rootElement == null)
            {
                return null;
            }
            var types = rootElement.SubElements.Find(elem => elem.Name == fieldName);
            return types;
        }

        /// <summary>
        /// Looks exactly two levels below each root element for an element named like the type or
        /// whose ComplexType has that AppInfo; the first match wins. Exceptions are logged and give
        /// null.
        /// </summary>
        private EVLENO.XSD.Element FindElementFromRoot(List<EVLENO.XSD.Element> Rootelements, string complexType)
        {
            try
            {
                if (Rootelements != null && Rootelements.Count > 0)
                {
                    foreach (var item in Rootelements)
                    {
                        if (item.SubElements != null && item.SubElements.Count > 0)
                        {
                            foreach (var item1 in item.SubElements)
                            {
                                if (item1.SubElements != null && item1.SubElements.Count > 0)
                                {
                                    EVLENO.XSD.Element types = item1.SubElements.Find(ge => ge.Name == complexType || (ge.ComplexType != null && ge.ComplexType.AppInfo == complexType));
                                    if (types != null)
                                        return types;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
            }
            return null;
        }

        /// <summary>
        /// Clearing CurrentCell while a cell is being edited ends the edit and commits its text.
        /// Save, field moves and resizes call this so no edit is left open over changed rows.
        /// </summary>
        private void LeaveCurrentColoumnFocus()
        {
            var currnetCell = dgvSelectedFields.CurrentCell;
            if (currnetCell == null)
            {
                return;
            }
            if (dgvSelectedFields.CurrentCell.IsInEditMode)
            {
                dgvSelectedFields.CurrentCell = null;
            }
        }

        /// <summary>
        /// Disposes any date picker overlays, and if a cell is being edited, copies the row's
        /// edited texts into the current FieldTemplate and refreshes that row. It runs before node
        /// changes so typed values are not lost.
        /// </summary>
        private void LeaveCurrentCellFocus()
        {
            var cell = dgvSelectedFields.CurrentCell;
            if (cell == null)
            {
                return;
            }
            var rowindex = cell.RowIndex;
            var editRow = dgvSelectedFields.Rows[rowindex].Cells;
            var dticontrol = dgvSelectedFields.Controls.OfType<DateTimePicker>().ToList();
            dticontrol.ForEach(dt => dt.Dispose());
            if (dgvSelectedFields.CurrentCell.IsInEditMode)
            {
                var field = fieldTypeBindingSource.Current as FieldTemplate;
                if (field != null)
                {
                    field.Label = editRow[1].EditedFormattedValue.ToString();
                    field.ControlTitle = editRow[2].EditedFormattedValue.ToString();
                    field.Placeholder = editRow[3].EditedFormattedValue.ToString();
                    field.DefaultValue = editRow[4].EditedFormattedValue.ToString();
                }
                fieldTypeBindingSource.ResetCurrentItem();
            }
        }

        /// <summary>
        /// Ends any cell edit, like WizardUC_Resize.
        /// </summary>
        private void WizardFormResize(object sender, EventArgs e)
        {
            LeaveCurrentColoumnFocus();
        }

        /// <summary>
        /// Validates the section being left (type chosen) and cancels the selection change when it
        /// is invalid. Validation is skipped while a node is being added or deleted, and for the
        /// call right after a cancellation.
        /// </summary>
        private void TreeviewWorkItem_SelectedNodeChanging(object sender, RadTreeViewCancelEventArgs e)
        {
            //Validation failed on the exisitng node, You cant move to next node. Will gona to be caughted by infinite loop, So bypass the second time validation.
            if (_isSecondTime)
            {
                _isSecondTime = false;
                return;
            }
            // Pending grid edits are committed first, so validation sees the latest values.
            dgvSelectedFields.EndEdit();
            LeaveCurrentCellFocus();
            if (_userAddingNode || e.Node == null || _deleteInProgress)
            {
                return;
            }
            if (e.TreeView == null)
            {
                return;
            }
            var selectedNode = e.TreeView.SelectedNode;
            if (selectedNode == null)
            {
                return;
            }
                var selectedTemplate = selectedNode.Tag as CustomTemplate;
            var valid = ValidateWorkItem(selectedTemplate, false, true);
            if (!valid)
            {
                _isSecondTime = true;
            }
            e.Cancel = !valid;
        }

        /// <summary>
        /// Nodes added by code (paste or tree population) are checked for depth; nodes added by
        /// new-sibling or new-child are not.
        /// </summary>
        private void TreeviewWorkItem_NodeAdded(object sender, RadTreeViewEventArgs e)
        {
            if (!_userAddingNode)
            {
                RecordInvalidNodes(e.Node);
            }
        }

        /// <summary>
        /// Order matters. The mediator and its listeners must exist before DeserializeTreeview
        /// selects the first node, which invokes it. The type combo must be filled before templates
        /// are loaded so SetTemplateComplexType can match their types.
        /// </summary>
        private void WizardUC_Load(object sender, EventArgs e)
        {
            _wizardMediator = new WizardMediator();
            RegisterUiActions();
            LoadWordItemTypes();
            DeserializeTreeview(_xDocument);
            // Makes the heading box follow HeadingText as soon as code changes it, rather than
            // only on validation.
            txtHeading.DataBindings[0].ControlUpdateMode = ControlUpdateMode.OnPropertyChanged;

            TreeviewWorkItem.ExpandAll();
            // Nothing to show, so only section creation stays enabled.
            if (_templateConfig.Templates == null || (_templateConfig != null && _templateConfig.Templates.Count == 0))
            {
                //nothing to display.
                ResetWizardForm();
            }

        }



        public void LoadWizard()
        {

        }

        /// <summary>
        /// Ends any cell edit, like a control resize, so no edit stays open while column widths
        /// change.
        /// </summary>
        private void dgvSelectedFields_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            LeaveCurrentColoumnFocus();
        }

        /// <summary>
        /// Handling DataError with an empty body stops the grid from showing its default error
        /// dialog for bad cell values.
        /// </summary>
        private void dgvSelectedFields_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
        }

        /// <summary>
        /// Moves the binding source's Current to the entered row, so code reading Current targets
        /// the row the user is on, then recalculates the field move buttons.
        /// </summary>
        private void dgvSelectedFields_RowEnter(object sender, DataGridViewCellEventArgs e)
        {
            //invoke SelectedFieldChanged method
            if (e.RowIndex >= 0)
            {
                fieldTypeBindingSource.Position = e.RowIndex;
            }
            _wizardMediator.Invoke(WizardUiAction.SelectedFieldChanged);
        }

        /// <summary>
        /// Runs after rows are bound or added. It rebuilds the heading combo, tries to restore a
        /// field heading, locks the type combo once fields exist, and enables Unselect for any rows
        /// and Up/Down only for two or more.
        /// </summary>
        private void dgvSelectedFields_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            var customTemplate = templateTypeBindingSource.Current as CustomTemplate;
            if (customTemplate != null)
            {
                var fieldTypes = customTemplate.Fields;
                UpdateHeadingFieldCombo(fieldTypes);
                if (String.IsNullOrEmpty(customTemplate.Heading.HeadingText) 
                    && customTemplate.HeadingField != null)
                {
                    if (fieldTypes != null)
                        foreach (var fieldType in fieldTypes)
                        {
                            if (fieldType.ElementName == customTemplate.HeadingText)
                            {
                                SetSectionNameCombo(fieldType);
                            }
                        }
                }
                else
                {
                    txtHeading.ReadOnly = false;
                }

                cmbWorkitemType.Enabled = (fieldTypes == null || fieldTypes.Count == 0);
            }


            btnUnselectField.Enabled = fieldTypeBindingSource.Count != 0;

            if (fieldTypeBindingSource.Count > 1)
            {
                btnUpField.Enabled = true;
                btnDownField.Enabled = true;
            }
            else
            {
                btnUpField.Enabled = false;
                btnDownField.Enabled = false;
            }

            dgvSelectedFields.PerformLayout();
        }

        /// <summary>
        /// Acts only when the last field is gone: the heading combo is reset to Fixed Text, the
        /// heading box becomes editable and the type combo is unlocked.
        /// </summary>
        private void dgvSelectedFields_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
        {
            var types = fieldTypeBindingSource.DataSource as List<FieldTemplate>;
            if (types == null || types.Count >= 1) return;
            UpdateHeadingFieldCombo(types);
            txtHeading.ReadOnly = false;
            cmbWorkitemType.Enabled = types.Count == 0;
        }

        /// <summary>
        /// A click on a checkbox cell of a mandatory field is undone by
        /// PreventCheckForMandatoryField.
        /// </summary>
        private void DgvSelectedFieldsCellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0)
            {
                PreventCheckForMandatoryField(sender, e);
            }
        }

        /// <summary>
        /// Finds the field's schema element by XsdTag. For required (MinOccur 1), read-only or
        /// multi-valued (MaxOccur above 1) elements, a clicked checkbox cell is set back to false,
        /// so such fields cannot be hidden.
        /// </summary>
        private void PreventCheckForMandatoryField(object sender, DataGridViewCellEventArgs e)
        {
            fieldTypeBindingSource.Position = e.RowIndex;
            var fieldType = fieldTypeBindingSource.Current as FieldTemplate;
            if (fieldType != null)
            {
                EVLENO.XSD.Element element = _schema.GetElementByXsdTag(fieldType.XsdTag);
                if (element == null)
                {
                    return;
                }
                if (element.MinOccur == 1 || element.Readonly ||  element.MaxOccur > 1)
                {
                    var controle = sender as DataGridView;
                    if (controle != null)
                    {
                        var cell = controle[e.ColumnIndex, e.RowIndex];
                        if (cell != null && cell is DataGridViewCheckBoxCell)
                        {
                            cell.Value = false;

                        }

                    }

                }
            }
        }

        /// <summary>
        /// Replaces the Hidden cell of each required, read-only or multi-valued field with a
        /// DataGridViewDisableCheckBoxCell. The Hidden column is found by header text. Any
        /// exception, including a missing column, is logged and stops the pass.
        /// </summary>
        private void DisableCheckBoxCell()
        {
            try
            {
                var rows = dgvSelectedFields.Rows;
                var col = dgvSelectedFields.Columns.OfType<DataGridViewColumn>().ToList().Find(cl => cl.HeaderText == "Hidden");
           
                foreach (DataGridViewRow row in rows)
                {
                    FieldTemplate fieldType = row.DataBoundItem as FieldTemplate;
                    if (fieldType != null)
                    {
                        EVLENO.XSD.Element element = _schema.GetElementByXsdTag(fieldType.XsdTag);
                        if (element != null)
                        {
                            if (element.MinOccur == 1  || element.Readonly ||  element.MaxOccur > 1)
                            {
                                var c = row.Cells[col.DisplayIndex] as DataGridViewCheckBoxCell;
                                c = new DataGridViewDisableCheckBoxCell();
                                row.Cells[col.DisplayIndex] = c;

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                EVLENO.Utility.LoggingHelper.LogException(this.GetType(), ex);
            }
        }

        /// <summary>
        /// Stored in an overlay editor's Tag to tie it to the field and the grid cell it covers.
        /// </summary>
        private class Dtoforcellbegin
        {
            public FieldTemplate Field { get; set; }

            public int ColIndex { get; set; }

            public int RowIndex { get; set; }
        }

        /// <summary>
        /// Only for the Default Value column. Date elements get a DateTimePicker laid over the
        /// cell, and system or enum elements get a ComboBox with "None" first. The grid's own
        /// editor is cancelled in both cases. Other fields edit as plain text in the cell.
        /// </summary>
        private void DgvSelectedFieldsCellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            if (_disablegridEvents || _disablecellevents)
            {
                return;
            }
            var dgvself = sender as DataGridView;
            if (dgvself != null)
            {
                DataGridViewColumn col = dgvself.Columns[e.ColumnIndex];
                if (col == null)
                {
                    return;
                }
                if (col.HeaderText != DefaultValColName)
                {
                    return;
                }
            }
            else
            {
                return;
            }

             if (!(dgvSelectedFields.Columns[e.ColumnIndex] is DataGridViewTextBoxColumn))
                return;

            List<string> availableOptions = new List<string>();

            var selectedRow = dgvSelectedFields.Rows[e.RowIndex];
            var currentField = selectedRow.DataBoundItem as FieldTemplate;
            var template = templateTypeBindingSource.Current as CustomTemplate;
            if (template == null || currentField == null)
            {
                return;
            }
            var type = template.ComplexType;
            // The type is matched by Name or AppInfo, as in GetElement.
            var eletemplate = _schema.ComplexTypes.Find(cmplx => cmplx.Name == type || cmplx.AppInfo == type);
            var schemaElements = FindElementFromScema(eletemplate);

            var elementtemplate = schemaElements.SubElements.Find(elem => elem.Name == currentField.ElementName || elem.FieldName == currentField.ElementName);
            if (type == null || elementtemplate == null)
            {
                return;
            }
            if (elementtemplate.IsDateType)
            {
                DateTime dt;
                // An empty or unparsable default opens the picker on the current date.
                var defaultdate = DateTime.TryParse(currentField.DefaultValue, out dt) ? dt : DateTime.Now;
                DateTimePicker dtp = new DateTimePicker { Value = defaultdate, Format = DateTimePickerFormat.Short, Name = "dtp" };
                dtp.ValueChanged += DtpValueChanged;
                // Overlays are named "dtp" and "Cmb" so an earlier overlay is removed by key and
                // at most one of each exists.
                dgvSelectedFields.Controls.RemoveByKey("dtp");
                dgvSelectedFields.Controls.Add(dtp);
                dtp.Tag = new Dtoforcellbegin { Field = currentField, ColIndex = e.ColumnIndex, RowIndex = e.RowIndex };
                dtp.Location = dgvSelectedFields.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false).Location;
                dtp.Size = dgvSelectedFields.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false).Size;
                e.Cancel = true;
            }
            else if (elementtemplate.IsSystemField || (elementtemplate.Type != null && elementtemplate.Type.IsEnum))
            {

                var workFlows = elementtemplate.WorkflowFields;
                var fieldElements = new List<Element>();
                string selectedValue = null;
                // A system field's options depend on its workflow fields. The default of the last
                // matching selected field is passed as the selected value, together with the
                // workflow fields' elements.
                if (elementtemplate.WorkflowFields != null && elementtemplate.WorkflowFields.Count > 0)
                {
                    var fields = fieldTypeBindingSource.DataSource as List<FieldTemplate>;
                    if (fields != null)
                    {
                        foreach (var field in fields)
                        {
                            var isWorkFlowField = workFlows.Exists(wf => wf.Name.ToLower() == field.ElementName.ToLower());
                            if (isWorkFlowField)
                            {
                                selectedValue = field.DefaultValue;
                                var getCId = GetElement(type, field.ElementName);
                                fieldElements.Add(getCId);
                            }
                        }
                    }
                }
                currentField.AvailableOptions = elementtemplate.IsSystemField
                    ? FetchSysValues(elementtemplate, fieldElements, selectedValue)
                    : elementtemplate.Type.Elements.Select(elem => elem.Name).ToList();

                var cmb = new ComboBox
                {
                    DropDownStyle = ComboBoxStyle.DropDownList,
                    Name = "Cmb",
                    FlatStyle = FlatStyle.System
                };
                cmb.SelectionChangeCommitted += CmbSelectionChangeCommitted;
                cmb.KeyPress += CmbKeyPress;

                // "None" is offered first so the user can clear the value. It is removed again on
                // commit or when the cell is left.
                if (currentField.AvailableOptions != null)
                {
                    if (!currentField.AvailableOptions.Contains(None))
                    {
                        currentField.AvailableOptions.Insert(0, None);
                    }
                }
                if (currentField.AvailableOptions != null)
                {
                    cmb.DataSource = currentField.AvailableOptions;
                }

                dgvSelectedFields.Controls.RemoveByKey("Cmb");
                dgvSelectedFields.Controls.Add(cmb);
                cmb.Tag = new Dtoforcellbegin { Field = currentField, ColIndex = e.ColumnIndex, RowIndex = e.RowIndex };
                cmb.Location = dgvSelectedFields.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false).Location;
                cmb.Size = dgvSelectedFields.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false).Size;
                // Preselects the current default when it is among the options; otherwise nothing
                // is selected.
                if (currentField.DefaultValue != null && cmb.Items.Contains(currentField.DefaultValue))
                {
                    cmb.SelectedItem = currentField.DefaultValue;
                }
                else
                {
                    cmb.SelectedIndex = -1;
                }
                e.Cancel = true;
            }
        }

        private void DgvSelectedFieldsCellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
        }

        /// <summary>
        /// The grid opens editors only on F2. Entering a Default Value cell opens the overlay at
        /// once by calling CellBeginEdit directly.
        /// </summary>
        private void DgvSelectedFieldsCellEnter(object sender, DataGridViewCellEventArgs e)
        {
            if (_disablecellevents)
            {
                return;
            }

            var dgvself = sender as DataGridView;
            if (dgvself != null)
            {
                DataGridViewColumn col = dgvself.Columns[e.ColumnIndex];
                if (col == null)
                {
                    return;
                }
                if (col.HeaderText != DefaultValColName)
                {
                    return;
                }
            }
            else
            {
                return;
            }

            DgvSelectedFieldsCellBeginEdit(dgvSelectedFields, new DataGridViewCellCancelEventArgs(e.ColumnIndex, e.RowIndex));
        }

        /// <summary>
        /// Leaving a Default Value cell removes any overlay and the temporary "None" option.
        /// </summary>
        private void DgvSelectedFieldsCellLeave(object sender, DataGridViewCellEventArgs e)
        {

            if (_disablecellevents)
            {
                return;
            }

            var dgvself = sender as DataGridView;
            if (dgvself != null)
            {
                DataGridViewColumn col = dgvself.Columns[e.ColumnIndex];
                if (col == null)
                {
                    return;
                }
                if (col.HeaderText != DefaultValColName)
                {
                    return;
                }
            }
            else
            {
                return;
            }

            if (dgvSelectedFields.Controls.ContainsKey("Cmb"))
            {
                var selectedRow = dgvSelectedFields.Rows[e.RowIndex];
                var currentField = selectedRow.DataBoundItem as FieldTemplate;
                if (currentField != null)
                {
                    if (currentField.AvailableOptions.Contains(None))
                        currentField.AvailableOptions.Remove(None);
                }
                dgvSelectedFields.Controls.RemoveByKey("Cmb");
            }
            if (dgvSelectedFields.Controls.ContainsKey("dtp"))
            {
                dgvSelectedFields.Controls.RemoveByKey("dtp");
            }
        }

        /// <summary>
        /// Wired to RowLeave, so moving to another row commits the pending cell edit.
        /// </summary>
        private void DgvSelectedFieldsLeave(object sender, EventArgs e)
        {
            dgvSelectedFields.EndEdit();
        }

        /// <summary>
        /// Rebuilds the heading combo from the grid rows whose Hidden cell reads "false", using the
        /// values of cells 1 to 5. The field named by FieldName is reselected, or Fixed Text if it
        /// is gone.
        /// </summary>
        private void dgvSelectedFields_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (fieldTypeBindingSource.Count == 0)
            {
                return;
            }
            var newField = new FieldTemplate
            {
                ElementName = FixedText
            };

            var rows = dgvSelectedFields.Rows;
            var foundFields = new List<FieldTemplate>();
            foreach (DataGridViewRow row in rows)
            {
               if (( row.Cells[0].Value.ToString().ToLower() == "false") && row.Cells.Count >= 6)
                {
                    var fieldItem = new FieldTemplate
                    {
                        HiddenField = (bool)row.Cells[0].Value,
                        ElementName = row.Cells[1].Value.ToString(),
                        Label = row.Cells[2].Value.ToString(),
                        ControlTitle = row.Cells[3].Value == null ? string.Empty : row.Cells[3].Value.ToString(),
                        Placeholder = row.Cells[4].Value == null ? string.Empty : row.Cells[4].Value.ToString(),
                        DefaultValue = row.Cells[5].Value == null ? string.Empty : row.Cells[5].Value.ToString()
                    };
                    foundFields.Add(fieldItem);
                }
            }
            foundFields.Insert(0, newField);
            cmbSectionName.DataSource = foundFields;
            var matchingFeild = foundFields.FirstOrDefault(a => a.ElementName == FieldName);
            cmbSectionName.SelectedItem = matchingFeild != null ? matchingFeild : foundFields.First();

        }

        private void btnRefreshConfig_Click(object sender, EventArgs e)
        {

        }

        private void btnSaveConfig_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Every list row is the font height plus 2 pixels, for the owner-drawn items.
        /// </summary>
        private void listAvailableFields_MeasureItem(object sender, MeasureItemEventArgs e)
        {
            int rowheight = listAvailableFields.Font.Height + 2;
            e.ItemHeight = rowheight;
        }

        /// <summary>
        /// Ends any cell edit so an open overlay is not left at a stale position.
        /// </summary>
        private void WizardUC_Resize(object sender, System.EventArgs e)
        {
            LeaveCurrentColoumnFocus();
        }

        /// <summary>
        /// A blank heading is restored to the type's AppInfo, with the type matched by Name or
        /// AppInfo. A section whose type is None always gets Fixed Text.
        /// </summary>
        private void txtHeading_Leave(object sender, EventArgs e)
        {
            // Commits the typed text into HeadingText before checking whether it is blank.
            templateTypeBindingSource.EndEdit();

            var currentComplexType = templateTypeBindingSource.Current as CustomTemplate;
            if (currentComplexType != null && currentComplexType.ComplexType != None)
            {
                if (String.IsNullOrEmpty(currentComplexType.HeadingText) || String.IsNullOrWhiteSpace(currentComplexType.HeadingText))
                {
                    var complexType = _schema.ComplexTypes.Find(cmplx => cmplx.Name == currentComplexType.ComplexType || cmplx.AppInfo == currentComplexType.ComplexType);
                    if (complexType != null)
                    {
                        currentComplexType.HeadingText = complexType.AppInfo;
                    }
                    // Shows the restored heading in the text box.
                    txtHeading.DataBindings[0].ReadValue();
                    return;

                }
            }
            if (currentComplexType != null && currentComplexType.ComplexType == None)
            {
                currentComplexType.HeadingText = FixedText;
                txtHeading.DataBindings[0].ReadValue();
            }

        }

        /// <summary>
        /// Trims a renamed node label; a blank label cancels the rename and keeps the old text. For
        /// example, "  Intro " is stored as "Intro".
        /// </summary>
        private void TreeviewWorkItem_ValueValidating(object sender, TreeNodeValidatingEventArgs e)
        {
            string modifiedvalue = (string)e.NewValue;

            if (modifiedvalue != null)
            {
                string changedValue = modifiedvalue.Trim();
                if (String.IsNullOrEmpty(changedValue))
                {
                    e.Cancel = true;
                }
                else
                {
                    e.NewValue = changedValue;
                }
            }
        }

        /// <summary>
        /// A quick second click on a checkbox raises a double-click rather than a click, so it gets
        /// the same mandatory-field reset.
        /// </summary>
        private void dgvSelectedFields_CellContentDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0)
            {
                PreventCheckForMandatoryField(sender, e);
            }
        }


    }
}
