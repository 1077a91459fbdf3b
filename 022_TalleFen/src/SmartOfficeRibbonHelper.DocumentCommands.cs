/*
 * Holds the ribbon helper's document commands for a Word add-in. Static helpers scan the
 * WordprocessingML of stored quick parts and the repository's content controls for links to a
 * schema complex type or group, and can remove matching quick parts. Cursor helpers collapse the
 * selection to the end of the current paragraph or its last content control. Instance commands
 * first get the add-in's SmartPanelUc, creating one when none exists, and then show or dispose its
 * child controls (query, control properties, project info, feedback, work item editor). Refresh
 * and convert-to-text hand a context object to a BackgroundWorker while a modal progress form
 * blocks the caller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools.Ribbon;
using NTemplate;
using SmartOffice.ControlLibrary;
using SmartOffice.TFSComponent.UC;
using SmartOffice.TFSLibrary;
using SmartOffice.Word.BusinessLogic;
using SmartOffice.Word.TemplateLibrary;
using TalleFen.Forms;
using TalleFen.UC;
using SmartWordInterface;
using EVLENO.Adaptor;
using ConnectionState = SmartOffice.TFSLibrary.ConnectionState;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.Utility;
using EVLENO.XSD;
using JaltaNix.Word.BusinessLogic;
using ContentControl = Microsoft.Office.Interop.Word.ContentControl;

namespace TalleFen
{
    public partial class SmartOfficeRibbonHelper
    {
        /// <summary>
        /// Removes from the repository's quick part list each part whose stored markup holds a
        /// content control linked to the given complex type. A link is found by reading the
        /// control's w:tag value and resolving its second comma-separated item through the
        /// repository schema.
        /// </summary>
        private static void ResetSmartPartsContent(ContentControlRepository repository, Schema currentEvlenoSchema,
            ComplexType currentComplexType)
        {
            // A missing repository, a missing property object or an empty quick part list leaves
            // nothing to remove.
            if (repository == null || repository.EvlenoProperty == null || repository.EvlenoProperty.QuickParts.Count <= 0)
            {
                return;
            }

            // Matches are collected first and removed only after the scan, so the quick part
            // collection is not changed while it is being enumerated.
            var removeQuickPart = new List<QuickPart>();

            foreach (var quickPart in repository.EvlenoProperty.QuickParts)
            {
                try
                {
                    var xmlDoc = new XmlDocument();

                    // Each part's WordMl is parsed as XML; malformed markup throws, and the catch
                    // below skips only that part.
                    xmlDoc.LoadXml(quickPart.WordMl);

                    var nm = new XmlNamespaceManager(xmlDoc.NameTable);

                    // The prefixes must be registered on the manager for the XPath queries below
                    // to resolve the package and document namespaces.
                    nm.AddNamespace("pkg", "http://schemas.microsoft.com/office/2006/xmlPackage");
                    nm.AddNamespace("w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");

                    // XPath positions count from 1, so part[3] is the third pkg:part of the flat
                    // package; content controls are taken both directly under w:body and inside
                    // body paragraphs.
                    var bodySdtNodes = xmlDoc.SelectNodes("/pkg:package/pkg:part[3]/pkg:xmlData/w:document/w:body/w:sdt", nm);
                    var paragraphSdtNodes = xmlDoc.SelectNodes("/pkg:package/pkg:part[3]/pkg:xmlData/w:document/w:body/w:p/w:sdt", nm);

                    // A part with neither kind of content control is skipped without further work.
                    if (bodySdtNodes != null && bodySdtNodes.Count <= 0 && paragraphSdtNodes != null && paragraphSdtNodes.Count <= 0)
                    {
                        continue;
                    }

                    if (bodySdtNodes != null && paragraphSdtNodes != null)
                    {
                        // Body-level controls come first in the merged list, followed by
                        // paragraph-level ones.
                        var nodes = bodySdtNodes.Cast<XmlNode>().ToList();

                        nodes.AddRange(paragraphSdtNodes.Cast<XmlNode>().ToList());

                        foreach (var node in nodes)
                        {
                            // XmlElement.Name is the qualified name, so this match depends on the
                            // markup using the "w" prefix literally.
                            var propertyNode = node.ChildNodes.OfType<XmlElement>()
                                .ToList().Find(elem => elem.Name == "w:sdtPr");

                            if (propertyNode == null)
                            {
                                continue;
                            }

                            var tagNode =
                                propertyNode.ChildNodes.OfType<XmlElement>()
                                    .ToList()
                                    .Find(elem => elem.Name == "w:tag");

                            if (tagNode == null)
                            {
                                continue;
                            }

                            // When the tag has no w:val attribute, Find returns null and reading
                            // Value throws; the outer catch then ends the scan of this part.
                            var tagValues =
                                tagNode.Attributes.Cast<XmlAttribute>()
                                    .ToList()
                                    .Find(att => att.Name == "w:val").Value;

                            // Example: a tag value "a,b,c" splits into three items and tags[1] is
                            // "b"; a value with no comma gives one item and is skipped.
                            var tags = tagValues.Split(',');

                            if (tags.Count() <= 1)
                            {
                                continue;
                            }

                            var element = repository.EvlenoSchema.GetElementByXsdTag(tags[1]);

                            // The complex type match ignores case, so AppInfo values "Order" and
                            // "ORDER" compare equal.
                            if (element == null ||
                                element.ComplexType == null ||
                                element.ComplexType.AppInfo.ToLower() != currentComplexType.AppInfo.ToLower())
                            {
                                continue;
                            }

                            // A part holding several matching controls is added once for each of
                            // them.
                            removeQuickPart.Add(quickPart);
                        }
                    }
                }
                catch (Exception)
                {
                    // Any failure while reading a part skips that part and keeps the remaining
                    // parts in the scan.
                    continue;
                }
            }

            if (removeQuickPart.Count <= 0)
            {
                return;
            }

            // The collected parts are removed from the live collection only after every part has
            // been checked.
            foreach (var quickPart in removeQuickPart)
            {
                repository.EvlenoProperty.QuickParts.Remove(quickPart);
            }
        }

        /// <summary>
        /// Returns true when some content control in the repository has an element whose parent
        /// element's FieldName equals the complex type's AppInfo, ignoring case.
        /// </summary>
        private static bool IsComplexTypeFoundInDocument(ComplexType findComplexType, ContentControlRepository repository,
            Schema currentEvlenoSchema)
        {
            foreach (var baseControl in repository.BaseContentControls)
            {
                try
                {
                    // A control with no element only writes a log entry; it is neither a match nor
                    // a reason to stop the scan.
                    if (baseControl.Element == null)
                    {
                        LoggingHelper.Log(typeof(SmartOfficeRibbonHelper),
                            findComplexType.AppInfo + " found in document.");
                    }
                    else
                    {
                        // The complex type is matched one level up, on the parent element, and a
                        // control with no parent is passed over.
                        var checkElement = baseControl.Element.ParentElement;

                        if (checkElement == null ||
                            checkElement.FieldName.ToLower() != findComplexType.AppInfo.ToLower())
                        {
                            continue;
                        }

                        return true;
                    }
                }
                catch (Exception ex)
                {
                    // An exception for one control is logged and the scan moves on to the next
                    // control.
                    LoggingHelper.LogException(typeof(SmartOfficeRibbonHelper), ex);
                }
            }

            return false;
        }

        /// <summary>
        /// Matches a group two levels up: the element's parent's parent must have the group's
        /// FieldName, ignoring case.
        /// </summary>
        private static bool IsGroupFoundInDocument(Element findGroup, ContentControlRepository repository)
        {
            foreach (var control in repository.BaseContentControls)
            {
                try
                {
                    if (control.Element == null)
                    {
                        LoggingHelper.Log(typeof(SmartOfficeRibbonHelper), findGroup.FieldName.ToLower() + " found in document.");
                    }
                    else
                    {
                        // Controls whose element has no parent cannot have a grandparent and are
                        // passed over.
                        if (control.Element.ParentElement != null)
                        {
                            var checkElement = control.Element.ParentElement.ParentElement;

                            if (checkElement == null ||
                                checkElement.FieldName.ToLower() != findGroup.FieldName.ToLower())
                            {
                                continue;
                            }

                            return true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception for one control is logged and does not stop the scan.
                    LoggingHelper.LogException(typeof(SmartOfficeRibbonHelper), ex);
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the same quick part parsing as ResetSmartPartsContent, but stops at the first
        /// control linked to the complex type and returns true. It returns false when there is no
        /// repository, no property object or no quick parts.
        /// </summary>
        protected static bool IsElementExistSmartParts(ContentControlRepository repository, Schema currentEvlenoSchema,
            ComplexType complexType)
        {
            if (repository == null || repository.EvlenoProperty == null || repository.EvlenoProperty.QuickParts.Count <= 0)
            {
                return false;
            }

            foreach (var quickPart in repository.EvlenoProperty.QuickParts)
            {
                try
                {
                    var xmlDoc = new XmlDocument();
                    xmlDoc.LoadXml(quickPart.WordMl);

                    var nm = new XmlNamespaceManager(xmlDoc.NameTable);

                    nm.AddNamespace("pkg", "http://schemas.microsoft.com/office/2006/xmlPackage");
                    nm.AddNamespace("w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");

                    var bodySdtNodes = xmlDoc.SelectNodes("/pkg:package/pkg:part[3]/pkg:xmlData/w:document/w:body/w:sdt", nm);
                    var paragraphSdtNodes = xmlDoc.SelectNodes("/pkg:package/pkg:part[3]/pkg:xmlData/w:document/w:body/w:p/w:sdt", nm);

                    if (bodySdtNodes != null && bodySdtNodes.Count <= 0 && paragraphSdtNodes != null && paragraphSdtNodes.Count <= 0)
                    {
                        continue;
                    }

                    if (bodySdtNodes != null && paragraphSdtNodes != null)
                    {
                        var nodes = bodySdtNodes.Cast<XmlNode>().ToList();
                        nodes.AddRange(paragraphSdtNodes.Cast<XmlNode>().ToList());

                        foreach (var node in nodes)
                        {
                            var propertyNode = node.ChildNodes.OfType<XmlElement>()
                                .ToList().Find(elem => elem.Name == "w:sdtPr");

                            if (propertyNode == null)
                            {
                                continue;
                            }

                            var tagNode =
                                propertyNode.ChildNodes.OfType<XmlElement>()
                                    .ToList()
                                    .Find(elem => elem.Name == "w:tag");

                            if (tagNode == null)
                            {
                                continue;
                            }

                            var tagValues =
                                tagNode.Attributes.Cast<XmlAttribute>()
                                    .ToList()
                                    .Find(att => att.Name == "w:val").Value;

                            var tags = tagValues.Split(',');

                            if (tags.Count() <= 1)
                            {
                                continue;
                            }

                            var element = repository.EvlenoSchema.GetElementByXsdTag(tags[1]);

                            if (element == null ||
                                element.ComplexType == null ||
                                element.ComplexType.AppInfo.ToLower() != complexType.AppInfo.ToLower())
                            {
                                continue;
                            }

                            // The first match is enough; the remaining controls and parts are not
                            // examined.
                            return true;
                        }
                    }
                }
                catch (Exception)
                {
                    // Parse failures and any other exception for one part skip that part.
                    continue;
                }
            }

            return false;
        }

        /// <summary>
        /// Move cursor to end of line
        /// </summary>
        /// <param name="range">Range</param>
        /// <returns>Return range</returns>
        internal Range MoveCursorToEndOfLine(Range range)
        {
            // The offset is 1 when the cursor must stay before the paragraph mark and 0 when the
            // paragraph end can be used as is.
            int rangeOffset = 0;

            // Text ending in a carriage return means the range reaches the paragraph mark.
            if (range.Text == null || range.Text.EndsWith("\r"))
            {
                rangeOffset = 1;
            }

            // When the paragraph is the last in the document, its end is the document end, so one
            // position is stepped back.
            if (range.Document.Content.End == range.Paragraphs[1].Range.End)
            {
                rangeOffset = 1;
            }

            // Example: a first paragraph ending at 120 with offset 1 puts the cursor at 119, just
            // before the mark.
            object cursorPosition = range.Paragraphs[1].Range.End - rangeOffset;

            // Passing the same start and end gives a collapsed range, which is an insertion point.
            Range tempRange = range.Document.Range(ref cursorPosition, ref cursorPosition);

            // Selecting the collapsed range moves the visible cursor to that position.
            tempRange.Select();

            return tempRange;
        }

        /// <summary>
        /// Moves the cursor end of control.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <returns>Range.</returns>
        internal Range MoveCursorEndOfControl(Range range)
        {
            // The branches below are exclusive, so the content control adjustment runs only when
            // neither offset case applies.
            var rangeOffset = 0;

            var paragraph = range.Paragraphs[1].Range;

            // Text ending in a carriage return means the range includes the paragraph mark, so the
            // cursor steps back one position.
            if (range.Text == null || range.Text.EndsWith("\r"))
            {
                rangeOffset = 1;
            }
            else if (range.Document.Content.End == paragraph.End)
            {
                rangeOffset = 1;
            }
            else if (paragraph.ContentControls.Count > 0)
            {
                try
                {
                    // The last content control in the paragraph decides the cursor position, so
                    // text after it is skipped.
                    var contentControl =
                        paragraph.ContentControls.Cast<ContentControl>().ToList().LastOrDefault();

                    if (contentControl != null)
                    {
                        // Moving the end of the paragraph range to the control's end means the
                        // cursor lands right after the control; example: a control ending at 87
                        // gives cursor position 87 with offset 0.
                        paragraph.End = contentControl.Range.End;
                    }
                }
                catch
                {
                }
            }

            // If reading the controls failed, the empty catch leaves the paragraph end unchanged
            // and that position is used.
            object cursorPosition = paragraph.End - rangeOffset;

            var tempRange = range.Document.Range(ref cursorPosition, ref cursorPosition);

            tempRange.Select();

            return tempRange;
        }

        internal void RemoveProjectInfo()
        {
            // The panel is taken from the add-in, or created when the add-in has none; anything
            // other than a SmartPanelUc stops the command.
            var smartPanelUc = _smartWordAddin.BaseUc as SmartPanelUc ?? _smartWordAddin.CreateBasePanelUc() as SmartPanelUc;

            if (smartPanelUc == null)
            {
                return;
            }

            // The project info form is disposed before the prompt, so it is gone whichever answer
            // the user gives.
            smartPanelUc.ProjectInfoForm.Dispose();

            // The default button is No, so pressing Enter keeps the connection.
            if (
                MessageBox.Show("Are you sure that you want to remove current connection?", _messageTitle,
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2) == DialogResult.No)
            {
                return;
            }

            // Only the first query control that is not yet disposed is disposed here.
            var uc = smartPanelUc.Controls.OfType<QueryUC>().FirstOrDefault(query => query.IsDisposed == false);

            uc?.Dispose();

            var feedBackControl = smartPanelUc.Controls["FeedbackTabControl"];
            var feedbackTab = feedBackControl as TabControl;

            if (feedbackTab != null)
            {
                // The feedback control is found by name through the tab control and its tab page.
                var feedBack = feedbackTab.TabPages["tabFeedback"].Controls["FeedbackUC"] as FeedbackUC;

                feedBack?.Dispose();
            }

            // Filtered fields are cleared before the project information is removed.
            _filteredFields?.Clear();

            RemoveProjectInformationProcess();

            // Updating the ribbon state afterwards makes the ribbon reflect the active document
            // without a connection.
            _smartWordAddin.SetRibbonState(_smartWordAddin.ActiveDocument);
        }

        internal void ShowProjectUc()
        {
            try
            {
                SmartPanelUc smartPanelUc = _smartWordAddin.BaseUc as SmartPanelUc ??
                    _smartWordAddin.CreateBasePanelUc() as SmartPanelUc;

                if (smartPanelUc == null)
                {
                    return;
                }

                var thisAddIn = _smartWordAddin as ThisAddIn;

                // The project info form belongs to the panel; nothing is shown when the add-in is
                // not ThisAddIn or the form is missing.
                var projectInfoForm = smartPanelUc.ProjectInfoForm;

                if (thisAddIn == null || projectInfoForm == null)
                {
                    return;
                }

                // ShowDialog blocks until the form closes, so BringToFront runs only after that.
                projectInfoForm.ShowDialog();
                projectInfoForm.BringToFront();
            }
            catch (Exception ex)
            {
                // Any failure while showing the form is logged and not rethrown.
                LoggingHelper.LogException(GetType(), ex);
            }
        }

        public void ShowControlPropertyUc(BaseContentControl activeContentControl)
        {
            SmartPanelUc smartPanelUc = _smartWordAddin.BaseUc as SmartPanelUc ??
                _smartWordAddin.CreateBasePanelUc() as SmartPanelUc;

            if (smartPanelUc == null)
            {
                return;
            }

            var thisAddIn = _smartWordAddin as ThisAddIn;

            if (thisAddIn != null)
            {
                Control reqControl;

                // ShowControlNew reports whether an existing control of the requested type was
                // shown and passes it back through the out parameter.
                var showControl = ShowControlNew(typeof(ControlPropUc), smartPanelUc, out reqControl);

                if (showControl)
                {
                    var controlPropUc = reqControl as ControlPropUc;

                    // An existing property control is reused and only bound to the active content
                    // control.
                    controlPropUc?.SetObject(activeContentControl);
                }
                else
                {
                    // Otherwise a new property control is created, added to the panel and bound,
                    // and the task pane is made visible.
                    var controlPropUc = thisAddIn.CreateControPropUc();

                    if (controlPropUc != null)
                    {
                        ShowControlPropUc(smartPanelUc, controlPropUc);

                        if (controlPropUc is ControlPropUc property)
                        {
                            property.SetObject(activeContentControl);

                            _smartWordAddin.PatternPanelTaskPane.Visible = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the template state of the active document
        /// </summary>
        public void RemoveTemplateSate()
        {
            // Template state is kept per document in the add-in's RibbonState dictionary, keyed by
            // the active document.
            var thisAddIn = _smartWordAddin as ThisAddIn;
            if (thisAddIn == null)
            {
                return;
            }

            var smartPanelUc = _smartWordAddin.BaseUc as SmartPanelUc ??
                _smartWordAddin.CreateBasePanelUc() as SmartPanelUc;

            if (smartPanelUc == null)
            {
                return;
            }

            if (thisAddIn.RibbonState.ContainsKey(_smartWordAddin.ActiveDocument))
            {
                var state = thisAddIn.RibbonState[_smartWordAddin.ActiveDocument];

                var menus = state.SubMenus;

                if (menus != null)
                {
                    // Each submenu whose Tag holds a DynamicTemplate has that template deleted;
                    // other tags are ignored.
                    foreach (var menu in menus)
                    {
                        var template = menu.Tag as DynamicTemplate;
                        template?.DeleteTemplate();
                    }
                }

                // The panel's template list is cleared too, so no deleted template stays in it.
                smartPanelUc.DynamicTemplates?.Clear();

                // Setting SubMenus to null marks that the document has no template menus.
                state.SubMenus = null;
            }
        }

        internal void EditWorkItemProcess()
        {
            try
            {
                SmartPanelUc smartPanelUc = _smartWordAddin.BaseUc as SmartPanelUc ??
                    _smartWordAddin.CreateBasePanelUc() as SmartPanelUc;

                if (smartPanelUc == null)
                {
                    return;
                }

                // The existing connection is opened before its state is checked below.
                smartPanelUc.CurrentConnection.OpenExistingConnection();

                var connectionInfo = smartPanelUc.CurrentConnection;

                if (connectionInfo == null)
                {
                    return;
                }

                // Editing needs a connected session; any other state ends the command quietly.
                if (connectionInfo.State != ConnectionState.Connected)
                {
                    return;
                }

                // A work item id of zero means no work item is available to edit, so nothing is
                // opened.
                var workitemId = CheckWorkItemId(smartPanelUc);

                if (workitemId == 0)
                {
                    return;
                }

                var workItemFormUc = TFSObjectFactory.CreateWorkItemFormUCObject();

                workItemFormUc.Dock = DockStyle.Fill;
                workItemFormUc.EditWorkItem(connectionInfo, workitemId);

                // Equal minimum and maximum sizes fix the host dialog at 1000 by 630 pixels.
                var hostForm = new Form
                {
                    ShowIcon = false,
                    StartPosition = FormStartPosition.CenterScreen,
                    MaximumSize = new Size(1000, 630),
                    MinimumSize = new Size(1000, 630),
                    Text = workItemFormUc.Text,
                    AcceptButton = workItemFormUc.AcceptButton,
                    CancelButton = workItemFormUc.CancelButton,
                    FormBorderStyle = FormBorderStyle.FixedDialog,
                    MaximizeBox = false,
                    MinimizeBox = false
                };

                // Cancel closes the dialog; Save copies the control's updated title to the dialog
                // and then closes it.
                workItemFormUc.Cancel += hostForm.Close;
                workItemFormUc.Save +=
                    (workItemWrapper, modifiedFileList) =>
                    {
                        hostForm.Text = workItemFormUc.Text;
                        hostForm.Close();
                    };

                hostForm.Controls.Add(workItemFormUc);
                hostForm.AutoSize = true;
                // The dialog is modal, so the command returns only after it is closed.
                hostForm.ShowDialog();
            }
            catch
            {
                // ignored
            }
        }

        public void LoadWorkItemsMenu(RibbonMenu ribbonMenu)
        {
            try
            {
                // The work item list is filled by the ribbon itself; the menu argument is only
                // checked for being empty.
                var baseSmartRibbon = _smartWordAddin.SmartRibbon;

                SmartPanelUc smartPanelUc = _smartWordAddin.BaseUc as SmartPanelUc ??
                    _smartWordAddin.CreateBasePanelUc() as SmartPanelUc;

                if (smartPanelUc == null || smartPanelUc.CurrentConnection == null)
                {
                    return;
                }

                // Filling only an empty menu means an already populated menu is not filled a
                // second time.
                if (ribbonMenu != null && ribbonMenu.Items.Count == 0)
                {
                    baseSmartRibbon.FillMenuWorkitemList();
                }
            }
            catch (Exception ex)
            {
                // A failure while filling the menu is logged and not rethrown.
                LoggingHelper.LogException(GetType(), ex);
            }
        }

        /// <summary>
        ///     Shows the query uc.
        /// </summary>
        public void ShowQueryUc()
        {
            // The debug log calls record each step of showing the query control.
            LoggingHelper.LogDebug(GetType(), "ShowQueryUc();");

            SmartPanelUc smartPanelUc = _smartWordAddin.BaseUc as SmartPanelUc ??
                _smartWordAddin.CreateBasePanelUc() as SmartPanelUc;

            if (smartPanelUc == null)
            {
                return;
            }

            LoggingHelper.LogDebug(GetType(), "if (smartPanelUc == null) return;");

            Control reqControl;

            LoggingHelper.LogDebug(GetType(), "bool showControl = ShowControlNew(typeof (QueryUC), smartPanelUc, out reqControl);");

            // The return value is not used; whether a query control came back through the out
            // parameter decides the next step.
            ShowControlNew(typeof(QueryUC), smartPanelUc, out reqControl);

            var queryUc = reqControl as QueryUC;

            var ucControls = smartPanelUc.Controls;

            LoggingHelper.LogDebug(GetType(), "if (queryUc == null)");

            // With no existing query control, a new one is created for the current connection and
            // added to the panel.
            if (queryUc == null)
            {
                var thisAddIn = _smartWordAddin as ThisAddIn;

                if (thisAddIn != null)
                {
                    LoggingHelper.LogDebug(GetType(), "queryUc = thisAddIn.ShowWorkItemQuery(smartPanelUc.CurrentConnection);");

                    queryUc = thisAddIn.ShowWorkItemQuery(smartPanelUc.CurrentConnection);
                    ucControls.Add(queryUc);
                }
            }

            if (queryUc == null)
            {
                return;
            }

            // The query control fills the panel and is brought in front of its other controls.
            queryUc.Dock = DockStyle.Fill;
            queryUc.Visible = true;
            queryUc.BringToFront();

            // The task pane is made visible so the query control can be seen.
            _smartWordAddin.PatternPanelTaskPane.Visible = true;
        }

        /// <summary>
        /// Refreshes the document.
        /// </summary>
        /// <param name="isSelectedRefresh">if set to <c>true</c> [is selected refresh].</param>
        /// <param name="isRefreshFromButton"></param>
        public void RefreshDocument(bool isSelectedRefresh = false, bool isRefreshFromButton = false)
        {
            // ValidateTrackChanges(false) must allow the refresh, otherwise nothing is changed and
            // no undo record is opened.
            if (!ValidateTrackChanges(false))
            {
                return;
            }

            var progressStatusForm = new ProgressStatusForm();

            // The refresh's document changes are wrapped in an undo record named "Refresh";
            // EndUndoRecord closes it on both the success and the exception paths.
            TemplateUtility.StartUndoRecord(_smartWordAddin, "Refresh");

            // This command gets the panel through Globals.ThisAddIn and not through the helper's
            // own add-in field.
            SmartPanelUc smartPanelUc = (Globals.ThisAddIn.BaseUc ??
                                  Globals.ThisAddIn.CreateBasePanelUc()) as SmartPanelUc;

            if (smartPanelUc == null)
            {
                return;
            }

            long startTime = LoggingHelper.TelemeteryLogOperationStart();

            // Panel state and the current selection are read here on the calling thread and passed
            // to the worker in one context object.
            var repository = smartPanelUc.Repository;

            var pageWidth = repository.PageWidth;

            var schema = smartPanelUc.Schema;

            var isQueryEmpty = smartPanelUc.IsQueryEmpty;

            var currentConnection = smartPanelUc.CurrentConnection;

            var dynamicTemplates = smartPanelUc.DynamicTemplates;

            var allTemplates = smartPanelUc.GetAllTemplates();

            var range = _smartWordAddin.Application.Selection.Range;

            var backgroundWorker = new BackgroundWorker();

            try
            {
                // For OfficeVersion values up to 14, the repository is told whether the refresh
                // came from the ribbon button.
                if (repository.OfficeVersion <= 14)
                {
                    repository.IsRefreshExecutingFromRibbon = isRefreshFromButton;
                }

                // Focus leaves the current content control before the refresh starts.
                this.LeaveContentControlFocus(repository);

                progressStatusForm.SetProgressBarToMarquee();
                progressStatusForm.UpdateProgress("Reading Data From Azure DevOps Server(TFS)");

                // The handlers are attached before RunWorkerAsync so DoWork runs the import and
                // the completion handler sees its result.
                backgroundWorker.DoWork += WorkerDoWork;
                backgroundWorker.RunWorkerCompleted += WorkerRunWorkerCompleted;

                // IsRefreshProcess marks the import as a refresh, and IsSelectedRefresh with
                // SelectedRange tells it whether to work on the selection.
                backgroundWorker.RunWorkerAsync(new DataImportContext
                {
                    IsRefreshProcess = true,
                    ProgressStatusForm = progressStatusForm,
                    Repository = repository,
                    Schema = schema,
                    IsQueryEmpty = isQueryEmpty,
                    CurrentConnection = currentConnection,
                    DynamicTemplates = dynamicTemplates,
                    AllTemplates = allTemplates,
                    SmartPanelUc = smartPanelUc,
                    IsSelectedRefresh = isSelectedRefresh,
                    SelectedRange = range
                });

                // ShowDialog blocks this method until the progress form closes; only then is the
                // undo record ended.
                progressStatusForm.ShowDialog();

                TemplateUtility.EndUndoRecord(_smartWordAddin);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);

                TemplateUtility.EndUndoRecord(_smartWordAddin);
            }
            finally
            {
                // Both Ignore flags are set back to false whatever the outcome, so the repository
                // handles deletions and content updates normally again.
                repository.IgnoreDeletingControl = false;

                repository.IgnoreContentUpdating = false;

                // The handlers are detached so the worker no longer refers to this helper.
                backgroundWorker.DoWork -= WorkerDoWork;
                backgroundWorker.RunWorkerCompleted -= WorkerRunWorkerCompleted;

                // The telemetry operation is RefreshSelectedTemplate for a selection refresh and
                // RefreshDocument otherwise.
                var smartWordOperations = isSelectedRefresh
                    ? SmartWordOperations.RefreshSelectedTemplate
                    : SmartWordOperations.RefreshDocument;

                // Both telemetry dictionaries are empty; only the elapsed time since startTime is
                // logged.
                var textData = new Dictionary<string, string>();
                var telemetryData = new Dictionary<string, double>();

                // Log time for user experience
                LoggingHelper.TelemeteryLogOperationEnd(startTime, smartWordOperations, textData,
                    telemetryData);
            }
        }

        /// <summary>
        /// Converts to text.
        /// </summary>
        internal void ConvertToText()
        {
            // The OldConvertToText app setting chooses between the old synchronous conversion and
            // the background conversion.
            var conversionKey = ConfigurationManager.AppSettings.Get("OldConvertToText");

            // Example: "true" parses and selects the old path; "false", a missing key or a value
            // like "yes" all lead to the background path.
            var blnShowOldEditor = bool.TryParse(conversionKey, out var oldConvert);

            var converToTextHelper = new ConvertToTextHelper(_smartWordAddin);

            if (blnShowOldEditor && oldConvert)
            {
                // The old conversion runs directly and returns, without a worker or progress form.
                converToTextHelper.ConvertSelectionToTextOld();

                return;
            }

            // The worker supports cancellation, so the conversion helper can stop it.
            var backgroundWorker = new BackgroundWorker { WorkerSupportsCancellation = true };

            SmartPanelUc smartPanelUc = _smartWordAddin.BaseUc as SmartPanelUc ??
                _smartWordAddin.CreateBasePanelUc() as SmartPanelUc;

            ContentControlRepository repository = null;

            try
            {
                if (smartPanelUc != null && smartPanelUc.Repository != null)
                {
                    // Repository events are ignored during the conversion; the finally block turns
                    // this back off.
                    smartPanelUc.Repository.IgnoreAllEventForConvertToText = true;

                    repository = smartPanelUc.Repository;
                }

                var progressStatusForm = new ProgressStatusForm();

                progressStatusForm.SetProgressBarToMarquee();
                progressStatusForm.UpdateProgress("Converting selection to text...");

                backgroundWorker.DoWork += converToTextHelper.ConvertSelectionToText;
                backgroundWorker.RunWorkerCompleted += converToTextHelper.ConvertingToTextCompleted;

                // ConvertToTextCompleted is subscribed only for this run and removed in the
                // finally block.
                converToTextHelper.ProcessCompleted += this.ConvertToTextCompleted;

                // The repository in the context stays null when the panel or its repository is
                // missing.
                var convertToTextImportContext = new ConvertToTextImportContext { ProgressStatusForm = progressStatusForm, Repository = repository };

                backgroundWorker.RunWorkerAsync(convertToTextImportContext);

                // ShowDialog blocks until the progress form closes, which keeps the user from
                // editing during the conversion.
                progressStatusForm.ShowDialog();

                progressStatusForm.Update();
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            finally
            {
                // Repository events are turned back on whether the conversion succeeded or failed.
                if (smartPanelUc != null && smartPanelUc.Repository != null)
                {
                    smartPanelUc.Repository.IgnoreAllEventForConvertToText = false;
                }

                // The worker and helper handlers are detached so neither keeps a reference to this
                // helper after the command.
                backgroundWorker.DoWork -= converToTextHelper.ConvertSelectionToText;
                backgroundWorker.RunWorkerCompleted -= converToTextHelper.ConvertingToTextCompleted;

                converToTextHelper.ProcessCompleted -= this.ConvertToTextCompleted;
            }
        }
    }
}
