/*
 * Opens work item feedback and link panels inside the Word task pane and refreshes the feedback
 * panel as the cursor enters content controls. The feedback button reads a single work item id
 * from the selection through CheckWorkItemId, or falls back to a list of published work items, and
 * then builds a FeedbackUC. That control is wrapped in a TabControl named "FeedbackTabControl"
 * that replaces any earlier one. ShowFeedbackPanelOnEnter later finds the panel by that name and
 * switches it to the entered control's work item. UpdateIsNewProperty clears the IsNew flag on
 * controls that already carry a system reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.XPath;
using System.Xml.Schema;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools.Ribbon;
using SmartOffice.TFSComponent;
using SmartOffice.TFSLibrary;
using SmartOffice.Word.OpenXml.BusinessLogic;
using SmartOffice.Word.BusinessLogic;
using SmartOffice.Word.TemplateLibrary;
using TalleFen.UC;
using SmartWordInterface;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.Utility;
using EVLENO.XSD;
using Application = Microsoft.Office.Interop.Word.Application;
using BaseContentControl = EVLENO.Domain.ContentControl.Word.BaseContentControl;
using Paragraph = Microsoft.Office.Interop.Word.Paragraph;
using Range = Microsoft.Office.Interop.Word.Range;
using LMLib;
using EVLENO.BaseWordAddIn;
using System.Diagnostics;
using SmartOffice.TFSComponent.UC;
using System.Xml.Serialization;
using Document = Microsoft.Office.Interop.Word.Document;

namespace TalleFen 
{
    public partial class SmartOfficeRibbon : BaseSmartRibbon
    {

        /// <summary>
        /// Sets IsNew to false on every control that has at least one SysRef. When a pre-import
        /// list is given, controls already in that list are left untouched, so only controls added
        /// since then are updated.
        /// </summary>
        private void UpdateIsNewProperty(ContentControlRepository contentControlRepository, List<BaseContentControl> controlsBeforeImport = null)
        {
            try
            {
                foreach (BaseContentControl control in contentControlRepository.BaseContentControls)
                {
                    if (controlsBeforeImport == null || !controlsBeforeImport.Contains(control))
                    {
                        if (control.MetaInfo.SysRef != null && control.MetaInfo.SysRef.Count > 0)
                        {
                            control.MetaInfo.IsNew = false;
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Feedback button handler. It runs only with an open connection, and any exception is
        /// caught so that the telemetry in the finally block is always recorded.
        /// </summary>
        private void BtnFeedbackClick(object sender, RibbonControlEventArgs e)
        {
            long t0 = LoggingHelper.TelemeteryLogOperationStart();
            try
            {
                // When no SmartPanelUc exists yet, one is created through the add-in.
                var smartPanelUc = SmartWordAddin.BaseUc as SmartPanelUc ?? SmartWordAddin.CreateBasePanelUc() as SmartPanelUc;
                if (smartPanelUc == null)
                    return;

                if (smartPanelUc.CurrentConnection == null)
                    return;

                smartPanelUc.CurrentConnection.OpenExistingConnection();
                var conn = smartPanelUc.CurrentConnection;
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    // A positive id from the selection opens the single-item view. Otherwise the
                    // published work items are listed, and nothing is shown when that list is null
                    // or empty.
                    int workItemID = CheckWorkItemId(smartPanelUc);
                    if (workItemID > 0)
                    {
                        ShowFeedbackPanelForSingleWorkitem(workItemID, smartPanelUc);
                    }
                    else
                    {
                        List<int> publishedWorkitems = ListOfPublishedWorkitems(smartPanelUc);
                        if (publishedWorkitems != null && publishedWorkitems.Count > 0)
                            ShowFeedbackPanelForMultipleWorkitems(publishedWorkitems, smartPanelUc);
                    }
                }
            }
            catch
            { }
            finally
            {
                //Process the telemetery logging
                Dictionary<string, string> telemeteryDictionary = new Dictionary<string, string>();
                // The telemetry call receives empty property and metric dictionaries, and it also
                // runs on the early returns above.
                Dictionary<string, double> telemeteryDictionaryMetrics = new Dictionary<string, double>();                
                LoggingHelper.TelemeteryLogOperationEnd(t0, SmartWordOperations.Feedback, telemeteryDictionary, telemeteryDictionaryMetrics);
            }
        }

        /// <summary>
        /// Replaces any existing feedback tab control with a new one for one work item, shows it as
        /// the only visible child of the panel and makes the task pane visible.
        /// </summary>
        internal void ShowFeedbackPanelForSingleWorkitem(int workItemId, SmartPanelUc smartPanelUc)
        {
            var connectionInfo = smartPanelUc.CurrentConnection;
            var feedbackUc = new FeedbackUC(connectionInfo, workItemId) { Visible = true };
            feedbackUc.PublishedWorkitemList += FeedbackUcPublishedWorkitemList;
            feedbackUc.RefreshClick += FeedbackUcRefreshClick;
            feedbackUc.SetSingleWorkitemProperties(connectionInfo, workItemId);
            feedbackUc.BringToFront();
            feedbackUc.Dock = DockStyle.Fill;
            var feedbackTabControl = SetFeedbackUcInsideTabControl(feedbackUc);
            // The lookup key must match the Name given in SetFeedbackUcInsideTabControl.
            var existingFeedbackTabControl = smartPanelUc.Controls["FeedbackTabControl"];
            if (existingFeedbackTabControl != null)
            {
                try
                {
                    existingFeedbackTabControl.Dispose();
                }
                catch
                {
                }
            }
            // The new tab control is added before the loop, so the loop hides it along with every
            // other child and it is made visible again afterwards.
            smartPanelUc.Controls.Add(feedbackTabControl);
            foreach (Control ctrl in smartPanelUc.Controls)
            {
                ctrl.Visible = false;
                ctrl.SendToBack();
            }
            feedbackTabControl.Visible = true;
            feedbackTabControl.BringToFront();
            SmartWordAddin.PatternPanelTaskPane.Visible = true;
        }

        /// <summary>
        /// Adds an AllLinksUC for the work item as the only visible panel child. With updateOnly
        /// set, the task pane's visibility is left as it is.
        /// </summary>
        private void ShowAllLinksPanelForSingleWorkitem(int workItemId, SmartPanelUc smartPanelUc, bool updateOnly = false)
        {
            var connectionInfo = smartPanelUc.CurrentConnection;
            var allLinksUc = new AllLinksUC()
            {
                Visible = true,
                TfsConnection = connectionInfo,
                SelectedWorkItem = connectionInfo.SelectedTeamProject.GetWorkItemById(workItemId),
                WorkitemTypes = smartPanelUc.GetWorkitemDefinations
            };
            allLinksUc.BringToFront();
            allLinksUc.Dock = DockStyle.Fill;
            smartPanelUc.Controls.Add(allLinksUc);
            foreach (Control ctrl in smartPanelUc.Controls)
            {
                ctrl.Visible = false;
                ctrl.SendToBack();
            }
            allLinksUc.Visible = true;
            allLinksUc.BringToFront();
            allLinksUc.UpdateDisplay();
            if (!updateOnly)
                SmartWordAddin.PatternPanelTaskPane.Visible = true;
        }

        /// <summary>
        /// Multi-item version of the feedback panel; it replaces the existing tab control in the
        /// same way as the single-item version.
        /// </summary>
        private void ShowFeedbackPanelForMultipleWorkitems(List<int> workItemIds, SmartPanelUc smartPanelUc)
        {
            var connectionInfo = smartPanelUc.CurrentConnection;
            var feedbackUc = new FeedbackUC(connectionInfo, workItemIds) { Visible = true };
            feedbackUc.PublishedWorkitemList += FeedbackUcPublishedWorkitemList;
            feedbackUc.RefreshClick += FeedbackUcRefreshClick;
            feedbackUc.SetMultipleWorkitemProperties(connectionInfo, workItemIds);
            feedbackUc.BringToFront();
            feedbackUc.Dock = DockStyle.Fill;
            var feedbackTabControl = SetFeedbackUcInsideTabControl(feedbackUc);
            var existingFeedbackTabControl = smartPanelUc.Controls["FeedbackTabControl"];
            if (existingFeedbackTabControl != null)
            {
                existingFeedbackTabControl.Dispose();
            }
            smartPanelUc.Controls.Add(feedbackTabControl);
            foreach (Control ctrl in smartPanelUc.Controls)
            {
                ctrl.Visible = false;
                ctrl.SendToBack();
            }
            feedbackTabControl.Visible = true;
            feedbackTabControl.BringToFront();
            SmartWordAddin.PatternPanelTaskPane.Visible = true;
        }

        /// <summary>
        /// Wraps the control in a single "Feedback" tab. It returns null for a null control or when
        /// construction throws, after logging the exception.
        /// </summary>
        private TabControl SetFeedbackUcInsideTabControl(UserControl feedbackUc)
        {
            try
            {
                if (feedbackUc == null)
                {
                    return null;
                }
                var tabControl = new TabControl()
                {
                    Dock = DockStyle.Fill,
                    TabIndex = 0,
                    Name = "FeedbackTabControl"
                };
                var tabPage = new TabPage()
                {
                    Text = "Feedback",
                    UseVisualStyleBackColor = true,
                    TabIndex = 0,
                    Name = "tabFeedback"
                };
                tabControl.TabPages.Add(tabPage);
                tabPage.Controls.Add(feedbackUc);
                return tabControl;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            return null;
        }

        /// <summary>
        /// When the task pane is visible and a feedback panel is already showing, switches that
        /// panel to the work item of the entered control. It does nothing when the id is not
        /// positive, the panel or its FeedbackUC is missing, the panel already shows that id, or
        /// the FeedbackUC is hidden.
        /// </summary>
        public void ShowFeedbackPanelOnEnter(BaseContentControl baseContentControl, SmartPanelUc smartPanelUc)
        {
            if (!SmartWordAddin.PatternPanelTaskPane.Visible) return;
            int workItemId = 0;
            if (baseContentControl != null && baseContentControl.MetaInfo != null && baseContentControl.MetaInfo.SysRef != null)
            {
                var sysRef = baseContentControl.MetaInfo.SysRef.FirstOrDefault();
                if (sysRef != null)
                {
                    int result;
                    // A non-numeric SysRef id leaves the id at 0, which triggers the early return
                    // below.
                    int.TryParse(sysRef.Id, out result);
                    workItemId = result;
                }
            }
            if (workItemId <= 0) return;
            var connectionInfo = smartPanelUc.CurrentConnection;
            var existingFeedbackPanel = smartPanelUc.Controls["FeedbackTabControl"];
            if (existingFeedbackPanel == null) return;
            var feedbackTabControl = existingFeedbackPanel as TabControl;
            if (feedbackTabControl != null)
            {
                // The FeedbackUC is found by the tab page name "tabFeedback" and the control key
                // "FeedbackUC".
                var feedbackUc = feedbackTabControl.TabPages["tabFeedback"].Controls["FeedbackUC"] as FeedbackUC;
                if (feedbackUc == null ||
                   feedbackUc.SelectedWorkItemID == workItemId ||
                   feedbackUc.Visible != true)
                {
                    return;
                }
                // Without a connection, the work item id is not switched, but the panel is still
                // brought to the front below.
                if (connectionInfo != null)
                {
                    feedbackUc.SetSingleWorkitemOnEnter(connectionInfo, workItemId);
                    feedbackUc.BringToFront();
                    feedbackUc.Dock = DockStyle.Fill;
                }
                // The hiding loop covers only the panel's direct children; the FeedbackUC sits
                // inside the tab page, so its own visibility is unchanged.
                foreach (Control ctrl in smartPanelUc.Controls)
                {
                    ctrl.Visible = false;
                    ctrl.SendToBack();
                }
                feedbackTabControl.Visible = true;
                feedbackTabControl.BringToFront();

            }
        }

    }
}
