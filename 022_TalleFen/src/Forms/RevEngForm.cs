/*
 * Runs the Auto Tag dialog, which maps heading levels and tables to work item types and fields.
 * The constructor loads mappings stored on the content control repository into the shared
 * AutoTagContext, then opens either a heading-level page or a table page in the upper panel. The
 * currenTemplate field records which page is showing, and the Next, Back, Apply and Save handlers
 * all branch on it. Each handler rebuilds the stored mapping lists from the context before raising
 * an event to its subscribers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using SmartOffice.Word.OpenXml.BusinessLogic.ReverseEngineering;
using TalleFen.UC;
using SmartWordInterface;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.Utility;

namespace TalleFen.Forms
{
    public partial class RevEngForm : Form
    {
        /// <summary>
        /// Records the page now in the upper panel (Form or Table, or Neutral from
        /// CreateTemplateUc); every button handler branches on it.
        /// </summary>
        private template currenTemplate;
        private AutoTagTemplateUc templateUc;
        private AutoTagUC FormUC;
        private AutoTagTableUc TableUc;
        private AutoTagContext autoTagContext;

        /// <summary>
        /// The buttons on the lower panel are set up for the first page here: Back is disabled, and
        /// either Next or Apply is shown depending on whether a table page follows.
        /// </summary>
        public RevEngForm(ref AutoTagContext _autoTagContext)
        {
            InitializeComponent();

            btn_cancel.Text = MessageBoxButtonCaption.Cancel;
            btn_save.Text = LanguagePack.GetLanguageValue(CultureInfo.InstalledUICulture.Name, MyField.Save);
            btn_Back.Text = LanguagePack.GetLanguageValue(CultureInfo.InstalledUICulture.Name, MyField.Back);
            btn_Next.Text = LanguagePack.GetLanguageValue(CultureInfo.InstalledUICulture.Name, MyField.Next);
            btn_apply.Text = LanguagePack.GetLanguageValue(CultureInfo.InstalledUICulture.Name, MyField.Apply);

            autoTagContext = _autoTagContext;

            // Stored mappings are merged into the context before any page is built, so each page
            // opens with earlier choices already filled in.
            UpdateTableMappingList();
            UpdateFormMappingList();

            //if both levels and table list are empty, do not proceed
            if (!autoTagContext.AllSelectedLevels.Any() && autoTagContext.TableList.Count < 1)
            {
                // With no levels and no tables, the constructor returns without adding a page, so
                // the upper panel stays empty.
                return;
            }

            //if project has levels, CreateFormUc()
            if (autoTagContext.AllSelectedLevels.Any())
            {
                if (!CreateFormUc()) return;

                btn_apply.Visible = false;
                btn_Back.Enabled = false;
                // With no tables there is no second page, so Apply takes the place of Next.
                if (!autoTagContext.TableList.Any())
                {
                    btn_Next.Visible = false;
                    btn_apply.Visible = true;
                }
            }
            //else if project has tables, CreateTableUc()
            else if (autoTagContext.TableList.Count >= 1)
            {
                if (!CreateTableUc()) return;

                btn_Next.Visible = false;
                btn_apply.Visible = true;
                btn_Back.Enabled = false;
            }
        }
        /// <summary>
        /// Copies table mappings from the repository's stored property into TableMappingList,
        /// wrapping each one with its live Table object.
        /// </summary>
        private void UpdateTableMappingList()
        {
            List<AutoTagTableMapping> tagTableMappingStoredInFileProperty =
                ((GenericControlRepository)autoTagContext.contentControlRepository).EvlenoProperty.AutoTagTableMapping;
            // A null stored list means nothing has been saved yet, so the context is left
            // unchanged.
            if (tagTableMappingStoredInFileProperty == null) return;
            foreach (var autoTagTableMapping in tagTableMappingStoredInFileProperty)
            {
                Table table = null;
                // A stored index can point past the tables now present; for example, stored index
                // 3 with two tables gives a wrapper whose Table is null, but it is still added.
                if (autoTagTableMapping.TableIndex < autoTagContext.TableList.Count)
                {
                    table = autoTagContext.TableList[autoTagTableMapping.TableIndex];
                }
                var mappings = new AutoTagTableMappingWrapper
                {
                    Table = table,
                    TableIndex = autoTagTableMapping.TableIndex,
                    Workitem = autoTagTableMapping.workitem,
                    ColumnFields = autoTagTableMapping.ColumnFields,
                    TagHeaderRow = autoTagTableMapping.TagHeaderRow
                };

                // An entry already in the context for the same TableIndex wins, so stored values
                // never overwrite one and duplicate indexes are added only once.
                if (autoTagContext.TableMappingList.
                        FirstOrDefault(x => x.TableIndex == autoTagTableMapping.TableIndex) == null)
                {
                    autoTagContext.TableMappingList.Add(mappings);
                }
            }
        }
        /// <summary>
        /// Copies stored heading-level mappings into FormMappingList, keeping the first entry for
        /// each level.
        /// </summary>
        private void UpdateFormMappingList()
        {
            List<AutoTagMapping> tagMappingStoredInFileProperty = ((GenericControlRepository)autoTagContext.contentControlRepository).EvlenoProperty.AutoTagMapping;

            if (tagMappingStoredInFileProperty == null) return;

            foreach (AutoTagMapping autoTagMapping in tagMappingStoredInFileProperty)
            {
                var level = autoTagMapping.Level;
                var workItem = autoTagMapping.WorkItemType;
                var richTextField = autoTagMapping.RichTextField;
                
                var mappingsWrapper = new AutoTagMappingsWrapper
                {
                    level = level,
                    workItem = workItem,
                    richTextField = richTextField,
                    sameasabove = (workItem == "Same as above")
                };


                if (autoTagContext.FormMappingList.FirstOrDefault(m => m.level == mappingsWrapper.level) == null)
                {
                    autoTagContext.FormMappingList.Add(mappingsWrapper);
                }
            }
        }

        /// <summary>
        /// Subscribers to all three events receive the shared context, with the mappings already
        /// written to the repository property for Apply and Save.
        /// </summary>
        public delegate void Apply (AutoTagContext autoTagContext);
        public delegate void Save (AutoTagContext autoTagContext);

        public delegate void Cancel (AutoTagContext autoTagContext);

        public event Apply AutoTagForm_Apply;

        public event Save AutoTagForm_Save;

        public event Cancel AutoTagForm_cancel;

        private void removeControls()
        {
            foreach (Control control in pnlUp.Controls)
            {
                pnlUp.Controls.Remove(control);
            }
        }
        /// <summary>
        /// Converts the form wrappers into AutoTagMapping records, replacing "Same as above" with
        /// the values of the nearest earlier level that names a real work item.
        /// </summary>
        private List<AutoTagMapping> GetAutoTagMappings()
        {
            var formMappingList = autoTagContext.FormMappingList;
            var mappingList = new List<AutoTagMapping>();
            // Starts as the literal so that a first level marked "Same as above" keeps that text,
            // because there is no earlier level to copy from.
            string workItemForPrevious = "Same as above";
            string richTextFieldForPrevious = "Same as above";
            foreach (AutoTagMappingsWrapper mappingsWrapper in formMappingList)
            {
                var mapping = new AutoTagMapping { Level = mappingsWrapper.level};

                string mappingWorkItemValue = mappingsWrapper.workItem;
                string mappingRichTextValue = mappingsWrapper.richTextField;
                // Example: level 1 is Bug with field Desc and level 2 is "Same as above"; level 2
                // is saved as Bug/Desc with SameAsAbove true. Its own rich text field is replaced
                // even if it had one.
                if (mappingWorkItemValue == "Same as above")
                {
                    mappingWorkItemValue = workItemForPrevious; 
                    mappingRichTextValue = richTextFieldForPrevious;
                }
                else
                {
                    workItemForPrevious = mappingWorkItemValue;
                    richTextFieldForPrevious = mappingRichTextValue;
                }

                mapping.WorkItemType = mappingWorkItemValue;
                mapping.RichTextField = mappingRichTextValue;
                mapping.SameAsAbove = mappingsWrapper.sameasabove;
                mappingList.Add(mapping);
            }

            return mappingList;
        }
        /// <summary>
        /// Copies each table wrapper into a plain AutoTagTableMapping, leaving out the live Table
        /// reference, which is not stored.
        /// </summary>
        private List<AutoTagTableMapping> GetAutoTagTableMappings()
        {
            var tableMappingList = autoTagContext.TableMappingList;
            var mappingList = new List<AutoTagTableMapping>();

            foreach (AutoTagTableMappingWrapper mappingsWrapper in tableMappingList)
            {
                var mapping = new AutoTagTableMapping
                {
                    TableIndex = mappingsWrapper.TableIndex,
                    workitem = mappingsWrapper.Workitem,
                    ColumnFields = mappingsWrapper.ColumnFields,
                    TagHeaderRow = mappingsWrapper.TagHeaderRow
                };

                mappingList.Add(mapping);
            }

            return mappingList;
        }
        /// <summary>
        /// Overwrites the repository's stored list for the chosen page with one rebuilt from the
        /// context; any other template value writes nothing.
        /// </summary>
        private void SaveMappingToEvlenoProperty(template template)
        {
            switch (template)
            {
                case template.Form:
                    var autoTagMapping = GetAutoTagMappings();

                    if (autoTagMapping == null) return;

                    ((GenericControlRepository)autoTagContext.contentControlRepository).EvlenoProperty.AutoTagMapping = autoTagMapping;

                    break;
                case template.Table:

                    var autoTagTableMapping = GetAutoTagTableMappings();

                    if (autoTagTableMapping == null) return;

                    ((GenericControlRepository)autoTagContext.contentControlRepository).EvlenoProperty.AutoTagTableMapping = autoTagTableMapping;

                    break;
            }
        }

        /// <summary>
        /// Checks the table mappings before Save or Apply, showing a message and returning false on
        /// the first rule that fails.
        /// </summary>
        public bool VerifyMappings()
        {
            var formMappingList = autoTagContext.TableMappingList;

            // An empty list fails without any message.
            if (formMappingList == null || !formMappingList.Any())
            {
                return false;
            }

            // Every table needs an entry; for example, three tables with two mappings fail here.
            if (formMappingList.Count < autoTagContext.TableList.Count)
            {
                MessageBox.Show(@"Atleast one workitem type is required for every table.", @"Auto Tag",
                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }

            foreach (AutoTagTableMappingWrapper mappingsWrapper in formMappingList)
            {
                // The placeholder text shown by the selector counts as no choice, the same as an
                // empty value.
                if (string.IsNullOrEmpty(mappingsWrapper.Workitem) || mappingsWrapper.Workitem == "<Select Work Item Type>")
                {
                    MessageBox.Show(@"Atleast one workitem type is required for every table.", @"Auto Tag",
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return false;
                }

                if (mappingsWrapper.ColumnFields.Any(f => string.IsNullOrEmpty(f) || f == "<Select Field>"))
                {
                    MessageBox.Show(@"Atleast one field type is required for every column.", @"Auto Tag",
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return false;
                }

                // At least one column must map to a value in the language pack's Title list, which
                // lets a localized Title name pass.
                if (mappingsWrapper.ColumnFields.FirstOrDefault(x => LanguagePack.GetList(MyField.Title).Contains(x.ToString())) == null)
                {
                    MessageBox.Show(@"Select Title field for any of the column.", @"Auto Tag",
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// Builds a neutral page with Apply and Save hidden, leaving Next as the only way forward.
        /// </summary>
        private void CreateTemplateUc()
        {
            currenTemplate = template.Neutral;
            templateUc = new AutoTagTemplateUc
            {
                Dock = DockStyle.Fill,
                Location = new Point(0, 0),
                Name = "wizardUC1",
                TabIndex = 0
            };
            pnlUp.Controls.Add(templateUc);
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterScreen;
            btn_Next.Text = LanguagePack.GetLanguageValue(CultureInfo.InstalledUICulture.Name, MyField.Next);
            btn_apply.Visible = false;
            btn_save.Visible = false;
        }
        /// <summary>
        /// Builds the heading-level page and makes Form the current page, or returns false if no
        /// levels are selected.
        /// </summary>
        private bool CreateFormUc()
        {
            if (autoTagContext.AllSelectedLevels == null || !autoTagContext.AllSelectedLevels.Any())
            {
                MessageBox.Show(@"Please select at least one level of heading.", @"SmartWord4DevOps", MessageBoxButtons.OK);
                // Cancel subscribers are told as well, because without levels the form page cannot
                // be shown.
                AutoTagForm_cancel?.Invoke(autoTagContext);
                return false;
            }
            // The context field is passed by reference, so the user control works on the same
            // context the form later saves from.
            FormUC = new AutoTagUC(ref autoTagContext)
            {
                Dock = DockStyle.Fill,
                Location = new Point(0, 0),
                Name = "wizardUC1",
                TabIndex = 0
            };
            pnlUp.Controls.Add(FormUC);
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterScreen;
            currenTemplate = template.Form;
            btn_Next.Text = LanguagePack.GetLanguageValue(CultureInfo.InstalledUICulture.Name, MyField.Next);
            return true;
        }
        /// <summary>
        /// Builds the table page and makes Table the current page, or returns false with a message
        /// when the selection has no tables.
        /// </summary>
        private bool CreateTableUc()
        {
            if (autoTagContext.TableList.Count < 1) 
            {
                MessageBox.Show(@"Selection does not have any table.", @"Auto Tag",
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return false;
            }
            
            TableUc = new AutoTagTableUc(ref autoTagContext)
            {
                Dock = DockStyle.Fill,
                Location = new Point(0, 0),
                Name = "wizardUC1",
                TabIndex = 0
            };
            pnlUp.Controls.Add(TableUc);
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterScreen;
            currenTemplate = template.Table;
            return true;
        }
        /// <summary>
        /// Passes the given context on to Save subscribers.
        /// </summary>
        private void AutoTagForm_SaveClick(AutoTagContext _autoTagContext)
        {
            AutoTagForm_Save?.Invoke(_autoTagContext);
        }
        private void RevEngForm_Load(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Moves from the form page to the table page; from any other page the click is ignored.
        /// </summary>
        private void btn_Next_Click(object sender, EventArgs e)
        {
            if (currenTemplate != template.Form) return;
            // If the user control does not build its mapping list, the page stays as it is and
            // nothing is saved.
            if (!FormUC.CreateMappingList()) return;

            // The form mapping is saved before the page is removed, so going Back later reloads
            // what was entered here.
            SaveMappingToEvlenoProperty(template.Form);
            removeControls();
            if (CreateTableUc())
            {
                btn_apply.Visible = true;
                btn_Next.Visible = false;
                btn_Back.Enabled = true;
            }
            else
            {
                // When there are no tables, the form page is rebuilt and Apply replaces Next,
                // because there is no next page.
                CreateFormUc();
                btn_apply.Visible = true;
                btn_Next.Visible = false;
                btn_Back.Enabled = false;
            }
        }
        /// <summary>
        /// Saves the current page's mappings and then finishes through the Neutral case, which
        /// marks the tagging as Advanced, raises Apply and closes.
        /// </summary>
        private void btn_apply_Click(object sender, EventArgs e)
        {
            switch (currenTemplate)
            {
                case template.Table:

                    bool tableMappingCreated = false;
                    // The selected table row is committed first; with no row selected (index below
                    // zero) the flag stays false and the click does nothing.
                    int rowindex = TableUc.TableRowIndex;
                    if (rowindex >= 0)
                    {
                        tableMappingCreated = TableUc.createMappingObj(rowindex, true);
                    }

                    if (!tableMappingCreated) return;

                    if (!VerifyMappings()) return;

                    SaveMappingToEvlenoProperty(template.Table);


                    // Falls through to Neutral only after the table mappings have passed
                    // VerifyMappings and been saved.
                    goto case template.Neutral;

                case template.Form:

                    if (!FormUC.CreateMappingList()) return;

                    SaveMappingToEvlenoProperty(template.Form);

                    goto case template.Neutral;

                // A Neutral page reaches this step directly, without saving any mapping.
                case template.Neutral:
                    autoTagContext.TaggingType = TaggingTypes.Advanced;
                    
                    AutoTagForm_Apply?.Invoke(autoTagContext);

                    Close();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        /// <summary>
        /// Works like Apply but raises Save and does not change TaggingType; on a Neutral page the
        /// click does nothing.
        /// </summary>
        private void btn_save_Click(object sender, EventArgs e)
        {
            if (currenTemplate == template.Form)
            {
                if (!FormUC.CreateMappingList()) return;

                SaveMappingToEvlenoProperty(template.Form);

                AutoTagForm_Save?.Invoke(autoTagContext);

                Close();
                return;
            }

            // The table page needs a selected row, a committed mapping and a passing
            // VerifyMappings before it saves and closes.
            if (currenTemplate == template.Table)
            {
                bool tableMappingCreated = false;
                int rowindex = TableUc.TableRowIndex;
                if (rowindex >= 0)
                {
                    tableMappingCreated = TableUc.createMappingObj(rowindex, true);
                }

                if (!tableMappingCreated) return;

                if (!VerifyMappings()) return;

                SaveMappingToEvlenoProperty(template.Table);

                AutoTagForm_Save?.Invoke(autoTagContext);

                Close();
            }
        }

        /// <summary>
        /// Subscribers hear about the cancel before the form closes, and stored mappings are left
        /// as they are.
        /// </summary>
        private void btn_cancel_Click(object sender, EventArgs e)
        {
            AutoTagForm_cancel?.Invoke(autoTagContext);
            Close();
        }
        /// <summary>
        /// Goes back from the table page to the form page; on any other page the click does
        /// nothing.
        /// </summary>
        private void btn_Back_Click(object sender, EventArgs e)
        {
            if (currenTemplate != template.Table) return;
            int rowindex = TableUc.TableRowIndex;
            if (rowindex >= 0)
            {
                // The row is committed and the table mappings are saved without VerifyMappings, so
                // incomplete choices are kept for when the user returns.
                TableUc.createMappingObj(rowindex, true);
            }
            SaveMappingToEvlenoProperty(template.Table);
            removeControls();

            if (CreateFormUc())
            {
                btn_apply.Visible = false;
                btn_Next.Visible = true;
                // Back is disabled again because the form page is always the first page.
                btn_Back.Enabled = false;
            }
        }
    }
}
