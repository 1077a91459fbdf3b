/*
 * Fills Word dropdown and combo box content controls with allowed values fetched from the selected
 * team project. The values are looked up either by a process name read from the schema annotation
 * of the element's complex type, or by a numeric system reference stored with the control. When
 * the element has workflow fields, the value of the first related control in the same group is
 * passed as a dependency. Lists longer than the configured DropDownMaxCount go to a modal picker
 * dialog instead of the control, and that dialog's combo box handlers keep its input to listed
 * values. FillControlWithAllowedValues and ShowPopUpForDropDown log exceptions instead of throwing
 * them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using SmartOffice.TFSLibrary;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.Utility;
using EVLENO.XSD;
using Element = EVLENO.XSD.Element;
using SmartOffice.Word.TemplateLibrary;
using Task = System.Threading.Tasks.Task;


namespace SmartOffice.Word.BusinessLogic
{
    public class WorkFlowBusinessLogic
    {
        /// <summary>
        /// Fills content control with allowed values and adds them to dropdown
        /// </summary>
        /// <param name="connectionInfo"></param>
        /// <param name="baseContentControl"></param>
        public void FillControlWithAllowedValues(ConnectionInfo connectionInfo, BaseContentControl baseContentControl)
        {
            // Null arguments are ignored silently, without logging.
            if (connectionInfo == null || baseContentControl == null)
            {
                return;
            }
            try
            {
                // Other control kinds have no list of entries, so they are left untouched.
                if (!(baseContentControl is DropdownContentControl) && !(baseContentControl is ComboBoxContentControl))
                {
                    return;
                }
                // Matches the stored property entry by Word control ID; the first SysRef id, when
                // there is one, decides which lookup branch runs below.
                var evlenoContentControl = baseContentControl.Repository.EvlenoProperty.ContentControls.FirstOrDefault(cc => cc.Id == baseContentControl.Control.ID);
                string sysRef = null;
                if (evlenoContentControl != null && evlenoContentControl.SysRef.Count > 0)
                {
                    var currentSysRef = evlenoContentControl.SysRef.FirstOrDefault();
                    if (currentSysRef != null)
                    {
                        sysRef = currentSysRef.Id;
                    }
                }

                IList<string> controlValues = new List<string>();
                // An empty or "0" sys ref means there is no numeric reference, so values are
                // looked up by the process name found in the schema instead.
                if (string.IsNullOrEmpty(sysRef) || sysRef == "0")
                {
                    var complexTypeName = baseContentControl.Element.ComplexType.Name;

                    // EvlenoSchema's XmlSchema takes precedence over the connection's plain
                    // Schema; with neither, nothing is filled.
                    var schema = connectionInfo.EvlenoSchema != null ? connectionInfo.EvlenoSchema.XmlSchema : connectionInfo.Schema;

                    if (schema == null)
                        return;
                    // The process name is the inner text of the first markup node of the first
                    // appinfo in the annotation of the complex type with this name; First() throws
                    // when no such type or item exists, and the outer catch logs it.
                    string processName = (from obj in schema.SchemaTypes.Values.OfType<XmlSchemaComplexType>().ToList()
                                          where obj != null && obj.Name == complexTypeName
                                          select obj).First().Annotation.Items.Cast<XmlSchemaAppInfo>().First().Markup.First().InnerText;
                    // The dependent value comes from the first control in the same group whose
                    // element is one of the workflow fields; its field name and current value are
                    // passed together with this control's field name.
                    if (baseContentControl.Element.WorkflowFields != null && baseContentControl.Element.WorkflowFields.Count > 0)
                    {
                        List<BaseContentControl> relatedControls = baseContentControl.Repository.BaseContentControls.FindAll(bcc => bcc.GroupId == baseContentControl.GroupId
                                                                   && baseContentControl.Element.WorkflowFields.Contains(bcc.Element));
                        if (relatedControls.Count > 0)
                        {
                            var relatedControl = relatedControls[0];
                            var value = relatedControl.GetValue();
                            controlValues = connectionInfo.SelectedTeamProject.GetAllowedValues(connectionInfo, processName, relatedControl.Element.FieldName, value, baseContentControl.Element.FieldName);
                        }
                        else
                        {
                            controlValues = connectionInfo.SelectedTeamProject.GetAllowedValues(connectionInfo, processName, baseContentControl.Element.FieldName, string.Empty);
                        }
                    }
                    // When the workflow list is empty, controlValues is still the empty list
                    // created above, so this runs whenever no workflow fields exist; a non-empty
                    // workflow list never falls back here, even if the dependent lookup returned
                    // nothing.
                    if (baseContentControl.Element.WorkflowFields == null || (baseContentControl.Element.WorkflowFields.Count == 0 && (controlValues == null || controlValues.Count == 0)))
                    {
                        controlValues = connectionInfo.SelectedTeamProject.GetAllowedValues(connectionInfo, processName, baseContentControl.Element.FieldName, string.Empty);
                    }
                }
                else
                {
                    if (baseContentControl.Element.WorkflowFields != null && baseContentControl.Element.WorkflowFields.Count > 0)
                    {
                        List<BaseContentControl> relatedControls = baseContentControl.Repository.BaseContentControls.FindAll(bcc => bcc.GroupId == baseContentControl.GroupId
                                                                && baseContentControl.Element.WorkflowFields.Contains(bcc.Element));
                        if (relatedControls.Count > 0)
                        {
                            var relatedControl = relatedControls[0];
                            var value = relatedControl.GetValue();
                            // Convert.ToInt32 throws on a non-numeric sys ref, which the outer
                            // catch logs; this branch passes null as the dependent value where the
                            // process-name branch passes string.Empty.
                            controlValues = connectionInfo.SelectedTeamProject.GetAllowedValues(connectionInfo, Convert.ToInt32(sysRef), relatedControl.Element.FieldName, value, baseContentControl.Element.FieldName);
                        }
                        else
                        {
                            controlValues = connectionInfo.SelectedTeamProject.GetAllowedValues(connectionInfo, Convert.ToInt32(sysRef), baseContentControl.Element.FieldName, null);
                        }
                    }
                    if (baseContentControl.Element.WorkflowFields == null || (baseContentControl.Element.WorkflowFields.Count == 0 && (controlValues == null || controlValues.Count == 0)))
                    {
                        controlValues = connectionInfo.SelectedTeamProject.GetAllowedValues(connectionInfo, Convert.ToInt32(sysRef), baseContentControl.Element.FieldName, null);
                    }
                }
                // With no values, the existing entries stay as they are.
                if (controlValues == null || controlValues.Count <= 0) return;
                // While refreshing, publishing or ignoring events, the control is not filled, and
                // IgnoreAllEvent is reset so that it suppresses only this one fill.
                if (baseContentControl.Repository.IsRefreshing || baseContentControl.Repository.Publishing || baseContentControl.Repository.IgnoreAllEvent)
                {
                    baseContentControl.Repository.IgnoreAllEvent = false;
                    return;
                }

                // False means the popup already handled the value, or it was skipped while
                // publishing, so the entries must not be rewritten here.
                if (!ShowPopUpForDropDown(baseContentControl, controlValues))
                {
                    return;
                }
                // FillValues runs first; then each value is added only if CheckValueEntry reports
                // it absent, and a failing Add is swallowed so the remaining values still go in.
                baseContentControl.FillValues();
                foreach (var value in controlValues)
                {
                    try
                    {
                        if (BaseContentControl.CheckValueEntry(baseContentControl.Control.DropdownListEntries, value)) continue;
                        baseContentControl.Control.DropdownListEntries.Add(value, value);
                    }
                    catch (Exception) { }
                }
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
            }
        }

        /// <summary>
        /// Uses the same process-name lookup and workflow dependency as
        /// FillControlWithAllowedValues, but has no sys ref branch and no exception handling, and
        /// returns the list instead of filling the control. It returns null when no schema is
        /// available.
        /// </summary>
        public IList<string> GetAllowedValuesForNewControl(ConnectionInfo currentConnection, BaseContentControl baseContentControl)
        {
            var complexTypeName = baseContentControl.Element.ComplexType.Name;

            var schema = currentConnection.EvlenoSchema != null ? currentConnection.EvlenoSchema.XmlSchema : currentConnection.Schema;
            if (schema == null)
                return null;
            string processName = (from obj in schema.SchemaTypes.Values.OfType<XmlSchemaComplexType>().ToList()
                                  where obj != null && obj.Name == complexTypeName
                                  select obj).First().Annotation.Items.Cast<XmlSchemaAppInfo>().First().Markup.First().InnerText;

            IList<string> allowedValues = new List<string>();
            if (baseContentControl.Element.WorkflowFields != null && baseContentControl.Element.WorkflowFields.Count > 0)
            {
                List<BaseContentControl> relatedControls = baseContentControl.Repository.BaseContentControls.FindAll(bcc => bcc.GroupId == baseContentControl.GroupId
                                                           && baseContentControl.Element.WorkflowFields.Contains(bcc.Element));
                if (relatedControls.Count > 0)
                {
                    var relatedControl = relatedControls[0];
                    var value = relatedControl.GetValue();
                    allowedValues = currentConnection.SelectedTeamProject.GetAllowedValues(currentConnection, processName, relatedControl.Element.FieldName, value, baseContentControl.Element.FieldName);
                }
                else
                {
                    allowedValues = currentConnection.SelectedTeamProject.GetAllowedValues(currentConnection, processName, baseContentControl.Element.FieldName, string.Empty);
                }
            }
            if (baseContentControl.Element.WorkflowFields == null || (baseContentControl.Element.WorkflowFields.Count == 0 && (allowedValues == null || allowedValues.Count == 0)))
            {
                allowedValues = currentConnection.SelectedTeamProject.GetAllowedValues(currentConnection, processName, baseContentControl.Element.FieldName, string.Empty);
            }
            return allowedValues;
        }

        /// <summary>
        /// Returns an empty list for a null element or one without a complex type, but null when
        /// the connection has no schema; workflow dependencies are not considered.
        /// </summary>
        public IList<string> GetAllowedValuesForElement(ConnectionInfo currentConnection, Element element)
        {
            if (element == null)
            {
                return new List<string>();
            }
            if (element.ComplexType != null)
            {
                var complexTypeName = element.ComplexType.Name;

                var schema = currentConnection.EvlenoSchema != null ? currentConnection.EvlenoSchema.XmlSchema : currentConnection.Schema;
                if (schema == null)
                    return null;
                string processName = (from obj in schema.SchemaTypes.Values.OfType<XmlSchemaComplexType>().ToList()
                                      where obj != null && obj.Name == complexTypeName
                                      select obj).First().Annotation.Items.Cast<XmlSchemaAppInfo>().First().Markup.First().InnerText;

                return currentConnection.SelectedTeamProject.GetAllowedValues(currentConnection, processName, element.FieldName, string.Empty);
            }
            return new List<string>();
        }

        /// <summary>
        /// Returns true when the caller should fill the control itself: the setting is missing or
        /// not an integer, the values are not a List&lt;string&gt;, the count is within the limit,
        /// or an exception occurred. For example, with DropDownMaxCount 50, 30 values return true,
        /// while 80 values open the dialog, or return false while publishing.
        /// </summary>
        public bool ShowPopUpForDropDown(BaseContentControl baseContentControl, object dropDownValues)
        {
            try
            {
                int dropDownMax;
                bool canParse = Int32.TryParse(ConfigurationManager.AppSettings.Get("DropDownMaxCount"), out dropDownMax);
                string fieldName = baseContentControl.Element.FieldName;
                if (canParse)
                {
                    var values = dropDownValues as List<string>;
                    if (values == null)
                        return true;
                    // Works on a copy, so inserting the placeholder below leaves the caller's list
                    // unchanged.
                    values = values.ToList();
                    if (values.Count <= dropDownMax)
                    {
                        return true;
                    }
                    if (baseContentControl.Repository.Publishing)
                    {
                        return false;
                    }
                    var placeholderText = baseContentControl.PlaceHolderText;
                    // Putting the placeholder first lets the user pick the unselected state.
                    values.Insert(0, placeholderText);
                    var combo = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDown, Name = "cmb", FlatStyle = FlatStyle.System, Size = new Size(225, 35), SelectedItem = placeholderText };
                    var inputBox = new SmartOffice.ControlLibrary.Forms.InputBox(combo, "Select Value", fieldName);
                    inputBox.Text = "Select Value for " + fieldName;
                    combo.DataSource = values;
                    combo.Validating += comboBox_Validating;
                    combo.KeyPress += comboBox_KeyPress;
                    try
                    {
                        combo.AutoCompleteSource = AutoCompleteSource.ListItems;
                        combo.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
                    }
                    catch
                    {
                    }
                    // When the control holds a real value, the dialog opens with the document's
                    // current text preselected.
                    if (!baseContentControl.IsShowingPlaceholder)
                    {
                        combo.SelectedItem = baseContentControl.Control.Range.Text;
                    }
                    inputBox.ShowDialog();
                    var returnedValue = inputBox.SelectedValue;
                    // Only a value found in the list is applied: the entries are cleared, the
                    // placeholder entry is added back and FillValues receives the choice. Cancel
                    // or unknown text leaves the control's entries unchanged.
                    if (!String.IsNullOrEmpty(returnedValue) && values.Contains(returnedValue))
                    {
                        baseContentControl.Control.DropdownListEntries.Clear();
                        AddPlaceHolderEntry(baseContentControl);
                        baseContentControl.FillValues(returnedValue);
                    }
                    // Restores the title from CacheTitle when one is cached.
                    if (!String.IsNullOrEmpty(baseContentControl.CacheTitle))
                    {
                        baseContentControl.Title = baseContentControl.CacheTitle;
                    }
                    // Puts the caret one position past the control's end and refocuses the
                    // document window once the dialog closes.
                    var endRange = baseContentControl.EndRange;
                    baseContentControl.Control.Application.Selection.SetRange(endRange + 1, endRange + 1);
                    baseContentControl.Control.Range.Application.ActiveDocument.ActiveWindow.SetFocus();
                    // False tells FillControlWithAllowedValues not to add the full list to the
                    // control.
                    return false;
                }
                return true;
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
                return true;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Any typed character other than these four closes the open list, so typing continues in
        /// the text part with suggest-append completion.
        /// </summary>
        void comboBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            var comboBox = sender as ComboBox;
            if (comboBox == null)
            {
                return;
            }
            if (e.KeyChar != '%' && e.KeyChar != '\'' && e.KeyChar != '&' && e.KeyChar != '(')
            {
                comboBox.DroppedDown = false;
            }
        }

        /// <summary>
        /// Keeps focus in the combo by cancelling validation when non-empty text is not exactly one
        /// of the data source items; the comparison is case-sensitive and empty text passes.
        /// </summary>
        void comboBox_Validating(object sender, CancelEventArgs e)
        {
            var comboBox = sender as ComboBox;
            if (comboBox != null && !string.IsNullOrEmpty(comboBox.Text))
            {
                var dataSource = comboBox.DataSource as List<string>;
                if (!(dataSource != null && dataSource.Contains(comboBox.Text)))
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Adds the placeholder text through the AddEntry of whichever of the two control types
        /// applies; any other type gets no entry.
        /// </summary>
        private void AddPlaceHolderEntry(BaseContentControl baseContentControl)
        {
            var cc = baseContentControl as DropdownContentControl;
            if (cc != null)
            {
                cc.AddEntry(baseContentControl.PlaceHolderText, true);
                return;
            }
            var control = baseContentControl as ComboBoxContentControl;
            if (control != null)
            {
                control.AddEntry(baseContentControl.PlaceHolderText, true);
            }
        }
    }
}
