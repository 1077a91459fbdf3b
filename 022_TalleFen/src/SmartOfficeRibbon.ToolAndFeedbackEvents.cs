/*
 * Ribbon click and menu-loading handlers for the add-in, most of which resolve the shared base
 * panel from SmartWordAddin (creating it on demand where BaseUc is absent) and hand the real work
 * to SmartOfficeRibbonHelper. Several handlers bracket their work with a telemetry start tick and
 * a matching end call keyed by a SmartWordOperations value. The about box and feedback handlers
 * build modal forms and wire callbacks back into this class: credential validation for the about
 * box, and a submit callback that turns feedback into a work-item create request.
 * SetRibbonForReviwerMode decides once, then caches, whether the review tab or the main tab is
 * shown. That same decision is pushed to SmartWordAddin.IsReviewerMode, which the about box
 * handler later reads.
 */
namespace TalleFen
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Drawing;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows.Forms;
    using LMLib;
    using LMLib.Helpers;
    using Microsoft.Office.Interop.Word;
    using Microsoft.Office.Tools.Ribbon;
    using SmartOffice.TFSComponent.UC;
    using SmartOffice.TFSLibrary;
    using static SmartOffice.TFSLibrary.TeamProject;
    using TalleFen.Forms;
    using TalleFen.UC;
    using SmartWordInterface;
    using EVLENO.BaseWordAddIn;
    using EVLENO.BaseWordAddIn.UC;
    using EVLENO.Domain.ContentControl.Word;
    using EVLENO.Utility;
    using Application = Microsoft.Office.Interop.Word.Application;

    /// <summary>
    /// SmartOffice Ribbon
    /// </summary>
    public partial class SmartOfficeRibbon : BaseSmartRibbon
    {
        /// <summary>
        /// Event handler of the BtnSmartOfficeForTfs click event
        /// </summary>
        /// <param name="sender">The Ribbon control</param>
        /// <param name="e">Event Argument</param>
        private void BtnSmartOfficeForTfsClick(object sender, RibbonControlEventArgs e)
        {
            // Every exception in this handler is swallowed, so a failure anywhere simply means the
            // about box does not appear.
            try
            {
                // Stays empty unless a live connection yields a non-empty name, so the about box
                // always receives a non-null string.
                string username = string.Empty;
                // BaseUc is preferred; a new base panel is created only when BaseUc is missing,
                // and the result is null if either object is not a SmartPanelUc.
                SmartPanelUc basePanel = SmartWordAddin.BaseUc as SmartPanelUc ?? SmartWordAddin.CreateBasePanelUc() as SmartPanelUc;

                // The name is read only when the connection is fully Connected; any other state
                // leaves username empty.
                if (basePanel != null && basePanel.CurrentConnection != null && basePanel.CurrentConnection.State == ConnectionState.Connected)
                {
                    string userTemp = basePanel.CurrentConnection.GetConnectedUniqueUsername();

                    if (!string.IsNullOrEmpty(userTemp))
                    {
                        username = userTemp;
                    }
                }

                AboutBoxForm aboutBox = new AboutBoxForm(SmartWordAddin, username);

                // In reviewer mode the validation callback is never attached, so the about box
                // gets no way to look up or license-check a user.
                if (!SmartWordAddin.IsReviewerMode)
                {
                    aboutBox.UserCredentialValidation += new AboutBoxForm.UserValidation(this.aboutBox_UserCredentialValidation);
                }

                // Shown modally, so the ribbon handler blocks until the about box is closed.
                aboutBox.ShowDialog();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Callback for the about box: returns a user name or an empty string, and sets
        /// isUserRegistered to true only on the offline path when the license check passes. The
        /// flag is never cleared here, so the caller's initial value stands in every other case.
        /// </summary>
        private string aboutBox_UserCredentialValidation(ref bool isUserRegistered)
        {
            try
            {
                // Same resolution as the about box handler: existing SmartPanelUc, else a newly
                // created one, else null.
                SmartPanelUc basePanel = SmartWordAddin.BaseUc as SmartPanelUc ?? SmartWordAddin.CreateBasePanelUc() as SmartPanelUc;

                if (basePanel == null)
                {
                    return string.Empty;
                }

                // When connected, the existing session supplies the name and no license check is
                // made, so isUserRegistered is left untouched on this path.
                if (basePanel.CurrentConnection != null && basePanel.CurrentConnection.State == ConnectionState.Connected)
                {
                    string username = basePanel.CurrentConnection.GetConnectedUniqueUsername();

                    // The raw unique name is passed through LicenseUtility.ExtractUserName before
                    // use; an empty result falls through to the final empty return.
                    username = LicenseUtility.ExtractUserName(username);

                    if (!string.IsNullOrEmpty(username))
                    {
                        return username;
                    }
                }
                else
                {
                    // Without a live connection, a process template object is built with no
                    // arguments only to show the project collection form and obtain a user from
                    // it.
                    ProcessTemplate processTemplate = TFSObjectFactory.CreateProcessTemplateObject(null, null);

                    if (processTemplate != null)
                    {
                        // Whatever the form returns is treated as the raw unique name and reduced
                        // by ExtractUserName, as in the connected branch.
                        string username = processTemplate.ShowOnlyProjectCollectionForm();

                        username = LicenseUtility.ExtractUserName(username);

                        if (!string.IsNullOrEmpty(username))
                        {
                            // The third argument is passed as false to the user-based license
                            // check for the SmartWord4TFS product; only a true result marks the
                            // user as registered.
                            if (LiscenceManager.Instance.ValidateUserBasedLicense(username, LicenseUtility.SmartOfficeProducts.SmartWord4TFS, false))
                            {
                                isUserRegistered = true;
                            }

                            // The name is returned even when the license check fails, so a
                            // non-empty return does not by itself mean the user is registered.
                            return username;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Logged rather than rethrown, so the about box receives an empty string on any
                // failure.
                LoggingHelper.LogException(GetType(), exception);
            }

            return string.Empty;
        }

        /// <summary>
        /// Event handler of the BtnControlProperties click event
        /// </summary>
        /// <param name="sender">The Ribbon control</param>
        /// <param name="e">Event Argument</param>
        private void BtnControlPropertiesClick(object sender, RibbonControlEventArgs e)
        {
            // Unlike the SmartPanelUc lookups elsewhere, any BasePanelUc is accepted here, since
            // only its Repository is needed.
            BasePanelUc basePanel = SmartWordAddin.BaseUc ?? SmartWordAddin.CreateBasePanelUc();

            // Finds the content control at the current selection using the panel's repository; the
            // result is passed to the helper as is.
            BaseContentControl control = DocumentHelper.GetActiveContentControl(SmartWordAddin, basePanel.Repository);

            SmartOfficeRibbonHelper.ShowControlPropertyUc(control);
        }

        /// <summary>
        /// Indent the content control
        /// </summary>
        /// <param name="sender">The object</param>
        /// <param name="e">Event argument</param>
        private void BtnIndentClick(object sender, RibbonControlEventArgs e)
        {
            // The start tick is paired with the end call below; the end entry is written only when
            // Indent returns normally, since there is no finally block.
            long start = LoggingHelper.TelemeteryLogOperationStart();

            SmartOfficeRibbonHelper.Indent();

            // Both telemetry dictionaries are sent empty; the operation is identified only by its
            // SmartWordOperations value and elapsed time.
            Dictionary<string, string> parameter = new Dictionary<string, string>();

            Dictionary<string, double> measurestring = new Dictionary<string, double>();

            LoggingHelper.TelemeteryLogOperationEnd(start, SmartWordOperations.MethodIndent, parameter, measurestring);
        }

        /// <summary>
        /// Event handler of the BtnOutdent click event
        /// </summary>
        /// <param name="sender">The Ribbon control</param>
        /// <param name="e">Event Argument</param>
        private void BtnOutdentClick(object sender, RibbonControlEventArgs e)
        {
            // Mirrors the indent handler: timed with telemetry, and the end entry is recorded only
            // if Outdent does not throw.
            long start = LoggingHelper.TelemeteryLogOperationStart();

            SmartOfficeRibbonHelper.Outdent();

            Dictionary<string, string> parameter = new Dictionary<string, string>();

            Dictionary<string, double> measurestring = new Dictionary<string, double>();

            LoggingHelper.TelemeteryLogOperationEnd(start, SmartWordOperations.MethodOutdent, parameter, measurestring);
        }

        /// <summary>
        /// Execute the query
        /// </summary>
        /// <param name="sender">The object</param>
        /// <param name="e">Event argument</param>
        private void BtnQueryClick(object sender, RibbonControlEventArgs e)
        {
            // Each query menu item is a RibbonButton carrying its QueryInfo in Tag; a different
            // sender or tag makes the click a no-op.
            RibbonControl menuItem = sender as RibbonButton;
            if (menuItem == null)
            {
                return;
            }

            QueryInfo queryInfo = menuItem.Tag as QueryInfo;
            if (queryInfo == null)
            {
                return;
            }

            // The query runs only after ValidateTrackChanges(false) returns true, so a false
            // result stops the query before it touches the document.
            if (!this.ValidateTrackChanges(false))
            {
                return;
            }

            SmartOfficeRibbonHelper.ExecuteQuery(queryInfo);
        }

        /// <summary>
        /// Edit workitem
        /// </summary>
        /// <param name="sender">The object</param>
        /// <param name="e">Event argument</param>
        private void SplitBtnEditWorkitemClick(object sender, RibbonControlEventArgs e)
        {
            // Exceptions from the edit process are logged so they do not escape into the ribbon
            // host.
            try
            {
                SmartOfficeRibbonHelper.EditWorkItemProcess();
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
            }
        }

        /// <summary>
        /// Event handler of the MenuQueryItemsLoading event
        /// </summary>
        /// <param name="sender">The object</param>
        /// <param name="e">Event argument</param>
        private void MenuQueryItemsLoading(object sender, RibbonControlEventArgs e)
        {
            // The query menu is filled once; any existing items mean an earlier load succeeded, so
            // reopening the menu does not fetch again.
            if (menuQuery.Items.Count != 0)
            {
                return;
            }

            // A failed fetch is swallowed and typically leaves the menu empty, so the next time it
            // opens the count check lets the fetch run again.
            try
            {
                FetchQueries(false);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Event handler of the MenuNewWorkItems ItemsLoading event
        /// </summary>
        /// <param name="sender">The object</param>
        /// <param name="e">Event argument</param>
        private void MenuNewWorkItemsItemsLoading(object sender, RibbonControlEventArgs e)
        {
            // The helper fills whichever menu raised ItemsLoading; a sender of any other type is
            // ignored.
            RibbonMenu menu = sender as RibbonMenu;

            if (menu != null)
            {
                SmartOfficeRibbonHelper.LoadWorkItemsMenu(menu);
            }
        }

        /// <summary>
        /// Event Handler of the WorkItemType click
        /// </summary>
        /// <param name="sender">The object</param>
        /// <param name="e">Event argument</param>
        private void WorkItemTypeClick(object sender, RibbonControlEventArgs e)
        {
            // The clicked item is passed through unchanged so the helper can tell which work item
            // type was chosen.
            SmartOfficeRibbonHelper.NewWorkItemClick(sender);
        }

        /// <summary>
        /// Event Handler of the btnValidate click
        /// </summary>
        /// <param name="sender">The object</param>
        /// <param name="e">Event argument</param>
        private void BtnValidateClick(object sender, RibbonControlEventArgs e)
        {
            SmartOfficeRibbonHelper.ValidateWorkItem();
        }

        /// <summary>
        /// Event Handler of the btnHelp click
        /// </summary>
        /// <param name="sender">The object</param>
        /// <param name="e">Event argument</param>
        private void BtnHelpClick(object sender, RibbonControlEventArgs e)
        {
            try
            {
                // Embedded resource names of the logo and icon handed to the help dialog.
                string imagePath = "TalleFen.Resources.SmartWordLogo.png";
                string tempPath = "TalleFen.Resources.SmartWordUpdater.ico";
                // DownloadCompleted and btnDisabled are passed as callbacks, letting the help
                // routine disable the help button while a download runs and enable it again when
                // done.
                GeneralUtitlity.ShowHelp(SmartWordAddin.BaseUc, FileName, AssemblyProduct, AssemblyTitle, AssemblyVersion, imagePath, tempPath, MessageTitle, DownloadCompleted, btnDisabled);
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
            }
        }

        /// <summary>
        /// Download process completed
        /// </summary>
        /// <returns> If Download process completed true</returns>
        private bool DownloadCompleted()
        {
            // Re-enables the help button once the help routine reports its download finished; the
            // true result is constant.
            this.btnHelp.Enabled = true;
            return true;
        }

        /// <summary>
        /// Disables the help button
        /// </summary>
        /// <returns>Always true</returns>
        private bool btnDisabled()
        {
            // Disables the help button so it cannot be clicked again while the help routine is
            // busy.
            this.btnHelp.Enabled = false;
            return true;
        }

        /// <summary>
        /// Event Handler of the BtnRemoveProjectInfo click
        /// </summary>
        /// <param name="sender">The object</param>
        /// <param name="e">Event argument</param>
        private void BtnRemoveProjectInfoClick(object sender, RibbonControlEventArgs e)
        {
            // Exceptions are logged and not rethrown.
            try
            {
                SmartOfficeRibbonHelper.RemoveProjectInfo();
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
            }
        }

        /// <summary>
        /// Event Handler of the btnConverttotext click
        /// </summary>
        /// <param name="sender">The object</param>
        /// <param name="e">Event argument</param>
        private void BtnConverttotextClick(object sender, RibbonControlEventArgs e)
        {
            // The end telemetry call sits in finally, so the operation is timed and recorded even
            // when conversion throws.
            long start = LoggingHelper.TelemeteryLogOperationStart();

            try
            {
                SmartOfficeRibbonHelper.ConvertToText();
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
            }
            finally
            {
                Dictionary<string, string> parameter = new Dictionary<string, string>();

                Dictionary<string, double> measurestring = new Dictionary<string, double>();

                LoggingHelper.TelemeteryLogOperationEnd(start, SmartWordOperations.BtnConvertToTextClick, parameter, measurestring);
            }
        }

        /// <summary>
        /// Create bullet click
        /// </summary>
        /// <param name="sender">The object</param>
        /// <param name="e">Event argument</param>
        private void BtnCreateBulletClick(object sender, RibbonControlEventArgs e)
        {
            // The selection range is captured and moved to the end of the enclosing content
            // control before the selection COM object is released.
            Selection currentSelection = null;
            currentSelection = SmartWordAddin.Application.Selection;
            Microsoft.Office.Interop.Word.Range range = null;

            // With no selection, range stays null and CreateBullet receives null.
            if (currentSelection != null)
            {
                range = currentSelection.Range;
                // The helper returns the range positioned after the current content control, so
                // the bullet is added there rather than inside the control.
                range = SmartOfficeRibbonHelper.MoveCursorEndOfControl(range);

                // Releases the Selection COM reference; only the Range obtained from it is used
                // afterwards.
                if (Marshal.IsComObject(currentSelection)) Marshal.ReleaseComObject(currentSelection);
            }

            // CreateBullet lives on the concrete ThisAddIn type, so any other add-in type makes
            // the click a no-op.
            ThisAddIn thisAddIn = SmartWordAddin as ThisAddIn;

            if (thisAddIn == null)
            {
                return;
            }

            thisAddIn.CreateBullet(range);
        }

        /// <summary>
        /// Call on BtnAddNewRow Button  click
        /// </summary>
        /// <param name="sender">The Object</param>
        /// <param name="e">Event argument</param>
        private void BtnAddNewRowClick(object sender, RibbonControlEventArgs e)
        {
            // Reads the repository's add-row flag; BaseUc.Repository is cast to
            // GenericControlRepository, so any other repository type throws an
            // InvalidCastException here.
            bool isCallAddNewRow = ((GenericControlRepository)SmartWordAddin.BaseUc.Repository).IsAddRowProcessRunning;

            if (isCallAddNewRow)
            {
                // Polls the flag every millisecond on the calling thread until it clears, so
                // AddNewRow never starts while the repository reports an add-row process still
                // running.
                while (isCallAddNewRow)
                {
                    Thread.Sleep(1);
                    isCallAddNewRow = ((GenericControlRepository)SmartWordAddin.BaseUc.Repository).IsAddRowProcessRunning;
                }
            }

            if (!isCallAddNewRow)
            {
                isCallAddNewRow = true;
                SmartOfficeRibbonHelper.AddNewRow();
                isCallAddNewRow = false;
            }
        }

        /// <summary>
        /// Call when User click on Update schema button
        /// </summary>
        /// <param name="sender">The Object</param>
        /// <param name="e">Event argument</param>
        private void btnUpdateSchema_Click(object sender, RibbonControlEventArgs e)
        {
            // Delegates the whole schema update to the helper.
            SmartOfficeRibbonHelper.UpdateSchemaProcess();
        }

        /// <summary>
        /// Call when User click on All Links button
        /// </summary>
        /// <param name="sender">The Object</param>
        /// <param name="e">Event argument</param>
        private void btnAllLinks_Click(object sender, RibbonControlEventArgs e)
        {
            // Delegates to the helper to show all links.
            SmartOfficeRibbonHelper.ShowAllLinks();
        }

        /// <summary>
        /// Called when User Clicks on the show process template
        /// </summary>
        /// <param name="sender">the object</param>
        /// <param name="e">the event args</param>
        private void splitBtnShowProcessTemplate_Click(object sender, RibbonControlEventArgs e)
        {
            // Delegates to the helper to show the process template.
            SmartOfficeRibbonHelper.ShowProcessTemplateProcess();
        }

        /// <summary>
        /// Called when the User click on Query Builder Button
        /// </summary>
        /// <param name="sender">The object</param>
        /// <param name="e">Event argument</param>
        private void btnQueryBuilder_Click(object sender, RibbonControlEventArgs e)
        {
            Document aDoc = SmartWordAddin.ActiveDocument;
            Selection aSel = aDoc.Application.Selection;
            Bookmarks docBookmarks = aDoc.Bookmarks;
            string bookMarkName = "TestBookark";
            object linkAddress, range, oMissing;
            object selectionRange = aSel;
            Bookmark sBktmrk = docBookmarks.Add(bookMarkName, ref selectionRange);
            linkAddress = "www.google.com";
            range = aSel.Range;
            oMissing = Type.Missing;

            string bookmarkText = sBktmrk.Range.Text;
            aDoc.Hyperlinks.Add(range, ref oMissing, ref linkAddress, ref oMissing, ref oMissing, ref oMissing);
        }

        /// <summary>
        /// Event Handler of the btnDiscussionBoard click
        /// </summary>
        /// <param name="sender">The object</param>
        /// <param name="e">Event argument</param>
        private void btnDiscussionBoard_Click(object sender, RibbonControlEventArgs e)
        {
            // BaseUc is used as is, with no creation fallback, so this relies on the base panel
            // already existing.
            BasePanelUc basePanel = SmartWordAddin.BaseUc;

            BaseContentControl control = DocumentHelper.GetActiveContentControl(SmartWordAddin, basePanel.Repository);
            // The true argument is passed along with the active content control to open the
            // discussion board for it.
            SmartOfficeRibbonHelper.ShowDiscussionBoard(control, true);
        }

        /// <summary>
        /// Enables the controls supported only in reviewer's mode
        /// </summary>
        public void SetRibbonForReviwerMode()
        {
            // The mode is computed only on the first call and cached in _isReviewerMode; later
            // calls reuse it and only refresh tab visibility.
            if (!_isReviewerMode.HasValue)
            {
                bool isReviewerMode = ResourceReaderUtility.IsReviewerMode();

                // Existing SmartPanelUc, else a newly created one, else null; with null the
                // disable check is skipped but the mode is still cached.
                SmartPanelUc basePanel = SmartWordAddin.BaseUc as SmartPanelUc ?? SmartWordAddin.CreateBasePanelUc() as SmartPanelUc;

                if (basePanel != null && isReviewerMode)
                {
                    // Only the reviewer-mode check is timed; the end call sits in finally so it is
                    // always recorded once started.
                    long start = LoggingHelper.TelemeteryLogOperationStart();

                    try
                    {
                        ContentControlRepository repository = basePanel.Repository;

                        // In reviewer mode the ribbon is disabled when the active document has no
                        // file on disk or the panel has no repository.
                        if (!DocumentUtility.IsDocumentFileExists(SmartWordAddin.ActiveDocument) || repository == null)
                        {
                            DisableRibbonState();
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        Dictionary<string, string> parameter = new Dictionary<string, string>();

                        Dictionary<string, double> measurestring = new Dictionary<string, double>();

                        LoggingHelper.TelemeteryLogOperationEnd(start, SmartWordOperations.EnableRibbonForExistingDoc, parameter, measurestring);
                    }
                }

                // The cache is set after the check, so an exception inside the check still leaves
                // the mode recorded.
                _isReviewerMode = isReviewerMode;

                // Mirrors the mode onto the add-in, where the about box handler reads it to decide
                // whether to attach credential validation.
                SmartWordAddin.IsReviewerMode = isReviewerMode;
            }

            // The two tabs are mutually exclusive: reviewer mode shows only the review tab,
            // otherwise only the main tab.
            this.SmartOfficeReviewTab.Visible = _isReviewerMode.Value;
            // The lifted negation of the now-assigned nullable yields the opposite of the review
            // tab's visibility; the ?? false fallback applies only to a null value.
            SmartOfficeTab.Visible = !_isReviewerMode ?? false;
        }

        /// <summary>
        /// Event Handler of the btnChooseTeamProjectReview click
        /// </summary>
        /// <param name="sender">The object</param>
        /// <param name="e">Event argument</param>
        private void btnChooseTeamProjectReview_Click(object sender, RibbonControlEventArgs e)
        {
            // Logged as an operation bracket; the end call in finally always records it, with -1
            // passed as its second argument.
            LoggingHelper.LogOperationStart(this.GetType(), "btnChooseTeamProjectReview_Click");

            try
            {
                SmartPanelUc basePanel = SmartWordAddin.BaseUc as SmartPanelUc;

                // The pattern task pane is hidden only when BaseUc is already a SmartPanelUc.
                if (basePanel != null)
                {
                    SmartWordAddin.PatternPanelTaskPane.Visible = false;
                }
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(this.GetType(), -1, "btnChooseTeamProjectReview_Click");
            }
        }

        /// <summary>
        /// Event handler of the btnGetStarted
        /// </summary>
        /// <param name="sender">The object</param>
        /// <param name="e">Event argument</param>
        private void btnGetStarted_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                // Opens the getting-started page with the system's default handler; a failure to
                // launch it is logged.
                System.Diagnostics.Process.Start("http://www.vendor-site.example/connecting-document-to-team-project/");
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
            }
        }

        /// <summary>
        /// Event handler of the btnSupport
        /// </summary>
        /// <param name="sender">The object</param>
        /// <param name="e">Event argument</param>
        private void btnSupport_Click(object sender, RibbonControlEventArgs e)
        {
            try
            {
                // Opens the support page the same way; launch failures are logged rather than
                // shown.
                System.Diagnostics.Process.Start("http://support.vendor-site.example/Topic/SmartWord4TFS/101526?page=");
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
            }
        }

        /// <summary>
        /// Event handler of the btnAutoTag click event
        /// </summary>
        /// <param name="sender">The Ribbon control</param>
        /// <param name="e">Event Argument</param>
        private void btnAutoTag_Click(object sender, RibbonControlEventArgs e)
        {
            // This handler records both a logged operation bracket and a telemetry timing; both
            // end calls sit in finally.
            LoggingHelper.LogOperationStart(this.GetType(), "btnAutoTag_Click");

            long start = LoggingHelper.TelemeteryLogOperationStart();

            try
            {
                AutoTagController autoTagController = new AutoTagController(SmartWordAddin);

                // SetupForm returns an informational message; an empty or null result means
                // nothing needs to be shown.
                string info = autoTagController.SetupForm();

                if (!string.IsNullOrEmpty(info))
                {
                    MessageBox.Show(info, MessageTitle, MessageBoxButtons.OK);
                }
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
            }
            finally
            {
                Dictionary<string, string> parameter = new Dictionary<string, string>();

                Dictionary<string, double> measurestring = new Dictionary<string, double>();

                LoggingHelper.TelemeteryLogOperationEnd(start, SmartWordOperations.AutoTagButtonClick, parameter, measurestring);

                LoggingHelper.LogOperationEnd(this.GetType(), -1, "btnAutoTag_Click");
            }
        }

        /// <summary>
        /// Event handler of the btnSendSmile click event
        /// </summary>
        /// <param name="sender">The Ribbon control</param>
        /// <param name="e">Event Argument</param>
        private void btnSendSmile_Click(object sender, RibbonControlEventArgs e)
        {
            // Timed with telemetry; the end call sits in finally, so a failure while building the
            // form is still recorded.
            long start = LoggingHelper.TelemeteryLogOperationStart();
            
            try
            {
                string title = "Smile on " + this.AssemblyTitle;
                string message = "We appreciate your feedback. What did you like?";
                string btnText = "Send a Smile";

                // isSendSmile takes its default of true, which marks this as positive feedback.
                this.InvokeFeedBackUc(message, btnText, title, "5 - Excellent");
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(typeof(SmartOfficeRibbon), exception);
            }
            finally
            {
                Dictionary<string, string> parameter = new Dictionary<string, string>();

                Dictionary<string, double> measurestring = new Dictionary<string, double>();

                LoggingHelper.TelemeteryLogOperationEnd(start, SmartWordOperations.SmileFeedBackButtonClick, parameter, measurestring);
            }
        }

        /// <summary>
        /// Event handler of the btnSendFrown click event
        /// </summary>
        /// <param name="sender">The Ribbon control</param>
        /// <param name="e">Event Argument</param>
        private void btnSendFrown_Click(object sender, RibbonControlEventArgs e)
        {
            // Same structure as the smile handler, with its own SmartWordOperations key for
            // telemetry.
            long start = LoggingHelper.TelemeteryLogOperationStart();
            
            try
            {
                string title = "Frown on " + this.AssemblyTitle;
                string message = "We appreciate your feedback. What did you dislike?";
                string btnText = "Send a Frown";

                // false marks this as negative feedback; the rating text differs from the smile
                // handler's.
                this.InvokeFeedBackUc(message, btnText, title, "1 - Poor", false);
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(typeof(SmartOfficeRibbon), exception);
            }
            finally
            {
                Dictionary<string, string> parameter = new Dictionary<string, string>();

                Dictionary<string, double> measurestring = new Dictionary<string, double>();

                LoggingHelper.TelemeteryLogOperationEnd(start, SmartWordOperations.FrownFeedBackButtonClick, parameter, measurestring);
            }
        }

        /// <summary>
        /// Invokes the Feddback UC
        /// </summary>
        /// <param name="message">Message to display on the header</param>
        /// <param name="btnText">Button text</param>
        /// <param name="title">Form title</param>
        /// <param name="rating">Rating</param>
        /// <param name="isSendSmile">If smile or frown</param>
        private void InvokeFeedBackUc(string message, string btnText, string title, string rating, bool isSendSmile = true)
        {
            // Builds a modal feedback dialog prefilled with environment details (Office, OS,
            // add-in build, server and process template language) and wires its submit and
            // telemetry events back to this class.
            SmartPanelUc basePanel = SmartWordAddin.BaseUc as SmartPanelUc;

            string processTemplateLanguage = string.Empty;

            // Application.Name is stored as officeVersion and combined with the version number to
            // resolve a product name.
            string officeVersion = SmartWordAddin.Application.Name;
            string officeName = GeneralUtility.GetProductName(SmartWordAddin.Application.Version, officeVersion);
            string officeFullName = officeName;
            string officeArchitecture = string.Empty;
            string officeOsArchitecture = string.Empty;

            // Architecture details are filled only when UserSystemInformation exists; otherwise
            // both stay empty.
            if (UserSystemInformation != null)
            {
                officeArchitecture = officeName + " " + UserSystemInformation.OfficeArchitecture;
                officeOsArchitecture = UserSystemInformation.OsArchitecture;
            }

            string tempOSVersion = GeneralUtility.GetOSFriendlyName();
            string smartOfficeProductVersion = this.AssemblyProduct;
            string smartOfficeBuildVersion = this.AssemblyTitle + " " + this.AssemblyVersion;
            // Default server text that stays in place when neither the selected process template
            // nor a connected team project supplies a server version.
            string tfsVersion = "Azure DevOps Server(TFS) Version N/A";

            string tfsAssemblyName = TFSObjectFactory.TFSAssembly.FullName;
            // Takes the four characters just before the first comma of the TFS assembly's full
            // name, e.g. "Abcd.Wxyz, Version=..." gives comma index 9 and Substring(5, 4) =
            // "Wxyz". With fewer than four characters before the comma Substring throws, and the
            // calling handler's catch logs it.
            int index = tfsAssemblyName.IndexOf(',');
            string tfsId = tfsAssemblyName.Substring(index - 4, 4);

            string tfsAssembyInfo = "TE " + tfsId;

            // The panel's selected process template supplies language and server version first.
            if (basePanel != null && basePanel.SelectedProcessTemplate != null)
            {
                string processTemplate = basePanel.SelectedProcessTemplate.GetProcessTemplateLanguage();
                processTemplateLanguage = "Process Template Language " + processTemplate;
                tfsVersion = "TFS Version " + basePanel.SelectedProcessTemplate.TfsServerVersion;
            }

            // A connected team project is checked second, so its language and server version
            // override the ones from the selected template.
            if (basePanel != null && basePanel.CurrentConnection != null && basePanel.CurrentConnection.SelectedTeamProject != null)
            {
                string processTemplate = basePanel.CurrentConnection.SelectedTeamProject.ProcessTemplate.GetProcessTemplateLanguage();
                processTemplateLanguage = "Process Template Language " + processTemplate;
                TfsServerVersions tfsServerVersion = basePanel.CurrentConnection.SelectedTeamProject.TfsServerVersion;
                tfsVersion = "TFS Version " + tfsServerVersion;
            }

            // KeyPreview lets the form see key presses before its child controls, which is what
            // makes Escape close it through form_KeyDown.
            var form = new Form
            {
                AutoSize = true,
                Text = this.AssemblyTitle + " Feedback",
                MaximizeBox = false,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterScreen,
                KeyPreview = true
            };

            form.KeyDown += new KeyEventHandler(this.form_KeyDown);

            SmartOfficeFeedBackUc feedBackUc = new SmartOfficeFeedBackUc();
            // Both adjustments are zero, so the minimum height equals the control's own height.
            int widthAdjustment = 0;
            int heightAdjustment = 0;
            feedBackUc.LabelMessage = message;
            feedBackUc.SubmitButtonText = btnText;
            feedBackUc.ProductName = this.AssemblyTitle;
            feedBackUc.Title = title;
            feedBackUc.Rating = rating;
            feedBackUc.OfficeName = officeFullName;
            feedBackUc.OfficeArchitecture = officeArchitecture;
            feedBackUc.OsArchitecture = officeOsArchitecture;
            feedBackUc.OsVersion = tempOSVersion;
            feedBackUc.SmartOfficeProductVersion = smartOfficeProductVersion;
            feedBackUc.SmartOfficeBuildVersion = smartOfficeBuildVersion;
            feedBackUc.MessageTitle = SmartWordAddin.MessageTitle;
            feedBackUc.TfsVersion = tfsVersion;
            feedBackUc.TeVersion = tfsAssembyInfo;
            feedBackUc.ServerLanguage = processTemplateLanguage;
            feedBackUc.IsSendSmile = isSendSmile;
            // Submit is handled by feedBackUc_Submit, which posts the collected values; telemetry
            // start and end are forwarded straight to LoggingHelper.
            feedBackUc.Submit += new SmartOfficeFeedBackUc.ReadyToSubmit(this.feedBackUc_Submit);
            feedBackUc.TelemeteryStarts += new SmartOfficeFeedBackUc.TelemeteryOperationStart(LoggingHelper.TelemeteryLogOperationStart);
            feedBackUc.TelemeteryEnds += new SmartOfficeFeedBackUc.TelemeteryOperationEnd(LoggingHelper.TelemeteryLogOperationEnd);
            feedBackUc.Dock = DockStyle.Fill;
            form.Controls.Add(feedBackUc);
            // Minimum and maximum width are both the control's width, so the dialog cannot be
            // resized horizontally; the maximum height also equals the minimum, fixing its size.
            form.MinimumSize = new System.Drawing.Size(feedBackUc.Width, feedBackUc.Height + widthAdjustment + heightAdjustment);
            form.MaximumSize = new System.Drawing.Size(feedBackUc.Width, form.MinimumSize.Height);
            // Shown modally; the calling ribbon handler waits here until the dialog closes.
            form.ShowDialog();
        }

        /// <summary>
        /// Event Handler of the KeyDown event of the Feedback form
        /// </summary>
        /// <param name="sender">The object</param>
        /// <param name="e"> Key Event Args</param>
        private void form_KeyDown(object sender, KeyEventArgs e)
        {
            // Closes the feedback form on Escape; other keys, or a sender that is not a Form, are
            // ignored.
            Form form = sender as Form;

            if (e.KeyCode == Keys.Escape && form != null)
            {
                form.Close();
            }
        }

        /// <summary>
        /// Event Handler of the ReadyToSubmit event of the SmartOfficeFeedBackUc Control
        /// </summary>
        /// <param name="dictionary">Values to submit</param>
        /// <param name="path">Path of the updater exe</param>
        /// <returns>Is record submit</returns>
        private bool feedBackUc_Submit(Dictionary<string, string> dictionary, string path)
        {
            // Turns the feedback values into a create-work-item REST request, returning the
            // request's result, or false on any failure.
            try
            {
                // Settings are decrypted from the configuration found via the given path; with no
                // settings collection, nothing is sent.
                AppSettingsSection appSetting = ResourceReaderUtility.DecryptAppSettings(false, path);

                if (appSetting.Settings == null)
                {
                    return false;
                }

                // Each required key is read directly; a missing key yields a null entry, its Value
                // access throws, and the catch returns false.
                string address = appSetting.Settings["BaseAddress"].Value;
                string collection = appSetting.Settings["DefaultCollection"].Value;
                string project = appSetting.Settings["ProjectName"].Value;
                string workItem = appSetting.Settings["WorkitemName"].Value;
                string userName = appSetting.Settings["Userid"].Value;
                string password = appSetting.Settings["Password"].Value;
                string actionPath = "add";

                // Every dictionary pair becomes one REST field element with the "add" operation,
                // so each key is written as a field of the new work item.
                List<SmartOffice.TFSRestClient.RestDataElement> elements = dictionary.Select(keyValuePair => SmartOffice.TFSRestClient.RestUtility.CreateJsonDataElement(keyValuePair.Key, keyValuePair.Value, actionPath, SmartOffice.TFSRestClient.RestSection.Fields)).ToList();

                // The target URL is built from the server address, collection, project and work
                // item type taken from the settings.
                string url = SmartOffice.TFSRestClient.RestUtility.CreateRestUrlForCreateWorkItem(address, collection, project, workItem);

                // The result of the publish request becomes the handler's result, telling the
                // feedback control whether the record was submitted.
                return SmartOffice.TFSRestClient.RestUtility.SendPublishRequest(userName, password, url, elements);
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(this.GetType(), exception);
                // Any exception, including a missing setting, is logged and reported to the
                // feedback control as a failed submit.
                return false;
            }
        }

        /// <summary>
        /// Event handler of the btnDiscover click event
        /// </summary>
        /// <param name="sender">The Ribbon control</param>
        /// <param name="e">Event Argument</param>
        private void btnDiscover_Click(object sender, RibbonControlEventArgs e)
        {
            // The argument false selects the plain discover view of the browser panel.
            SmartOfficeRibbonHelper.ShowBrowserUc(false);
        }

        /// <summary>
        /// Event handler of the menuProcessTemplate items loading event
        /// </summary>
        /// <param name="sender">The Object</param>
        /// <param name="e">Event Argument</param>
        private void menuProcessTemplate_ItemsLoading(object sender, RibbonControlEventArgs e)
        {
            // The same browser panel is shown with true when the process template menu loads.
            SmartOfficeRibbonHelper.ShowBrowserUc(true);
        }

        /// <summary>
        /// Event handler of Read Document Button
        /// </summary>
        /// <param name="sender">The object</param>
        /// <param name="e">Event argument</param>
        private void BtnReadDocument_Click(object sender, RibbonControlEventArgs e)
        {
        }

        /// <summary>
        /// Release resources
        /// </summary>
        /// <param name="disposing">Switch for disposal</param>
        protected override void Dispose(bool disposing)
        {
            // The component container is disposed only on an explicit Dispose call, not from a
            // finalizer path.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            // Exceptions from the base class dispose are swallowed, so teardown of the ribbon
            // never throws out of this method.
            try
            {
                base.Dispose(disposing);
            }
            catch (Exception)
            {
            }
            catch
            {
            }
        }
    }
}
