/*
 * Runs Word auto-tagging on a BackgroundWorker while a modal, cancelable progress form is shown,
 * then reports the outcome and restores the user's selection. Apply gets the repository from the
 * panel, marks it as adding controls from auto-tag, wires the worker and form handlers, starts the
 * worker with the context and blocks in ShowDialog; its finally unhooks the handlers and clears
 * the mark. The worker opens an undo record and runs AutoTagImplementor, whose raised actions
 * reach implementorActionRaised for user prompts. The completion handler closes the form and shows
 * the result message. Cancel from the form aborts the thread recorded in _bgThread.
 */
using System;
using System.Windows.Forms;
using EVLENO.BaseWordAddIn;
using Word = Microsoft.Office.Interop.Word;
using SmartOffice.Word.OpenXml.BusinessLogic.ReverseEngineering;
using EVLENO.Utility;
using TalleFen.Forms;
using System.Threading;
using EVLENO.Domain.ContentControl.Word;
using SmartOffice.Word.TemplateLibrary;
using System.ComponentModel;
using System.Timers;
using TalleFen.UC;

namespace TalleFen
{
    public partial class AutoTagController
    {

        /// <summary>
        /// Set by Apply before the worker starts; implementorActionRaised and
        /// AutoTaggingWorkCompleted read it, so they rely on Apply having run first.
        /// </summary>
        public CancelableProgressStatusForm ProgressStatusForm { get; set; }

        /// <summary>
        /// Captured at the start of AutoTaggingWorkerDoWork and cleared in the completion handler;
        /// CancelBackGroundWorker aborts it only while it is non-null and alive.
        /// </summary>
        private Thread _bgThread = null;

        /// <summary>
        /// While null, SetUserSelection does nothing; otherwise its Application is used to reach
        /// the current Selection.
        /// </summary>
        private Word.Range userSelectedRange = null;
        /// <summary>
        /// Character offsets passed to Selection.SetRange by SetUserSelection.
        /// </summary>
        private int _realSelectionStart = 0;
        private int _realSelectionEnd = 0;

        public AutoTagController(BaseSmartWordAddin smartWordAddin)
        {
            _smartWordAddin = smartWordAddin;

        }

        /// <summary>
        /// Restores the user's selection; any exception is logged and not rethrown.
        /// </summary>
        private void AutoTag_Cancel(AutoTagContext autoTagContext)
        {
            var methodToken = LoggingHelper.LogOperationStart(GetType(), "AutoTag_Cancel");

            try
            {
                //Reverting user selection for AutoTagging
                SetUserSelection();
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(GetType(), methodToken, "AutoTag_Cancel");
            }
        }


        /// <summary>
        /// Same selection restore as AutoTag_Cancel, logged under its own operation name.
        /// </summary>
        private void AutoTag_SaveClick(AutoTagContext autoTagContext)
        {
            var methodToken = LoggingHelper.LogOperationStart(GetType(), "AutoTag_SaveClick");
            try
            {
                //Reverting user selection for AutoTagging
                SetUserSelection();
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(GetType(), methodToken, "AutoTag_SaveClick");
            }

        }
        private AutoTagContext _autoTagContext;
        /// <summary>
        /// Only stores the context in _autoTagContext; the tagging itself is started by Apply.
        /// </summary>
        private void ApplyAutoTagMapping(AutoTagContext autoTagContext)
        {
            this._autoTagContext = autoTagContext;

        }

        /// <summary>
        /// Unlike implementorActionRaised, this calls the form directly without Invoke.
        /// </summary>
        private void DisableCancelButton()
        {
            ProgressStatusForm.enabledisableCancelBtn(false);
        }

        private void Apply(AutoTagContext autoTagContext)
        {
            var methodToken = LoggingHelper.LogOperationStart(GetType(), "ApplyAutoTagMapping");

            try
            {
                // Falls back to creating the panel if none exists yet; the as-cast gives null for
                // any other panel type, which ends Apply without tagging.
                SmartPanelUc ctp = (this._smartWordAddin.BaseUc ?? this._smartWordAddin.CreateBasePanelUc())as SmartPanelUc ;
                if (ctp == null)
                    return;
                var documentReader = ctp.Repository;
                if (documentReader == null)
                    return;
                // Stays set for the whole run and is reset in the finally below, even if starting
                // the worker or showing the form fails.
                documentReader.ControlAddingfromAutoTag = true;

                // WorkerSupportsCancellation is checked by CancelBackGroundWorker before it aborts
                // the thread.
                BackgroundWorker worker = new BackgroundWorker() { WorkerSupportsCancellation = true };
                CancelableProgressStatusForm frmProgress = new CancelableProgressStatusForm(worker, documentReader);
                ProgressStatusForm = frmProgress;
                try
                {
                    frmProgress.SetProgressBarToMarquee();
                    // All handlers are attached before RunWorkerAsync so no event from the worker
                    // can be missed.
                    frmProgress.CancelExecutionHandler += CancelBackGroundWorker;
                    frmProgress.UpdateProgress("Auto Tagging In Process.");
                    worker.DoWork += AutoTaggingWorkerDoWork;
                    worker.RunWorkerCompleted += AutoTaggingWorkCompleted;

                    worker.RunWorkerAsync(autoTagContext);

                    // ShowDialog blocks here until the form is closed, by the completion handler
                    // or by CancelBackGroundWorker; only then does the finally unhook the
                    // handlers.
                    frmProgress.ShowDialog();
                    frmProgress.Update();
                }
                catch (Exception exc)
                {
                    LoggingHelper.LogException(GetType(), exc);
                }
                finally
                {
                    frmProgress.CancelExecutionHandler -= CancelBackGroundWorker;
                    worker.DoWork -= AutoTaggingWorkerDoWork;
                    worker.RunWorkerCompleted -= AutoTaggingWorkCompleted;
                    documentReader.ControlAddingfromAutoTag = false;
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }

            // The early returns above leave this method without reaching this log line.
            LoggingHelper.LogOperationEnd(GetType(), methodToken, "ApplyAutoTagMapping");
        }

        private void AutoTaggingWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var methodToken = LoggingHelper.LogOperationStart(GetType(), "AutoTaggingWorkCompleted");

            try
            {
                // Checked first because reading e.Result of a cancelled BackgroundWorker run
                // throws.
                if (e.Cancelled)
                    return;

                AutoTagContext autoTagContext = e.Result as AutoTagContext;

                ProgressStatusForm pSform = null;

                // A null result comes from a worker that returned early or hit an exception before
                // setting e.Result.
                if (autoTagContext == null)
                    return;
                else
                    pSform = ProgressStatusForm;

                if (_smartWordAddin != null)
                {
                    _bgThread = null;

                    if (pSform != null)
                        pSform.UpdateProgress("Auto Tagging completed");


                    if (pSform != null)
                    {
                        // NormalCloseCall is set before each Close call here and in
                        // CancelBackGroundWorker.
                        pSform.NormalCloseCall = true;
                        pSform.Close();

                        string message = autoTagContext.Message;

                        if (!string.IsNullOrEmpty(message))
                        {
                            // The message is shown from a 500 ms timer after the form closes; the
                            // Elapsed handler stops the timer first so the box appears only once.
                            System.Timers.Timer t = new System.Timers.Timer(500);
                            t.Start();
                            t.Elapsed += (b, c) =>
                            {
                                t.Stop();
                                MessageBoxEx.Show(message, _smartWordAddin.MessageTitle, MessageBoxButtons.OK, MessageBoxIcon.Information, 3000);
                            };
                        }
                    }


                }

                LoggingHelper.LogOperationEnd(GetType(), methodToken, "AutoTaggingWorkCompleted");
            }
            catch (Exception exc)
            {
                LoggingHelper.LogException(GetType(), exc);
            }

            LoggingHelper.LogOperationEnd(GetType(), methodToken, "AutoTaggingWorkCompleted");
        }

        /// <summary>
        /// Raised through Implementor_ActionRaised by the implementor created in the worker; each
        /// flag set on the context triggers a prompt, and the answer is written back into the same
        /// context object.
        /// </summary>
        private void implementorActionRaised(AutoTagContext autoTagContext)
        {
            var methodToken = LoggingHelper.LogOperationStart(GetType(), "implementorActionRaised");
            try
            {
                // OK keeps tagIrrelevantData true and Cancel clears it.
                if (autoTagContext.tagIrrelevantData)
                {
                    DialogResult dialogResult = MessageBox.Show("Some dataset contain (Comments/Hyperlink/Reference/Multi Paragraphs) in plain text control (e.g. Title).\n Auto tag will remove them for further execution.", "Auto Tag", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                    if (dialogResult == DialogResult.OK)
                    {
                        autoTagContext.tagIrrelevantData = true;
                    }
                    else if (dialogResult == DialogResult.Cancel)
                    {
                        autoTagContext.tagIrrelevantData = false;
                    }
                }
                if (autoTagContext.trackChanges)
                {
                    // Yes accepts every revision and turns tracking off before clearing the flag;
                    // No returns with trackChanges still true.
                    DialogResult dialogResult = MessageBox.Show("Track changes is enabled in the document. Do you want to disable track changes and continue?", "Auto Tag", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                    if (dialogResult == DialogResult.No)
                        return;
                    _smartWordAddin.ActiveDocument.Revisions.AcceptAll();
                    this._smartWordAddin.ActiveDocument.TrackRevisions = false;
                    autoTagContext.trackChanges = false;
                }
                if (autoTagContext.insertingData)
                {
                    // The cancel button is disabled through Invoke so the change runs on the
                    // form's own thread.
                    ProgressStatusForm.UpdateProgress("Inserting content in document..");
                    ProgressStatusForm.Invoke(new Action(() =>
                    {
                        ProgressStatusForm.enabledisableCancelBtn(false);
                    }));
                }
            }
            catch (Exception exc)
            {
                LoggingHelper.LogException(GetType(), exc);
            }

            LoggingHelper.LogOperationEnd(GetType(), methodToken, "implementorActionRaised");
        }

        private void AutoTaggingWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            var methodToken = LoggingHelper.LogOperationStart(GetType(), "AutoTaggingWorkerDoWork");
            // Groups the run's document edits under one undo entry named AutoTaggingApply, closed
            // in the finally below.
            TemplateUtility.StartUndoRecord((SmartWordInterface.IWordApplication)_smartWordAddin, "AutoTaggingApply");
            AutoTagContext autoTagContext = e.Argument as AutoTagContext;

            if (autoTagContext == null)
                return;

            try
            {

                // Recorded so CancelBackGroundWorker can abort this thread.
                _bgThread = Thread.CurrentThread;

                AutoTagImplementor autoTagImplementor = new AutoTagImplementor(ref documentReader);
                autoTagImplementor.Implementor_ActionRaised += implementorActionRaised;
                // The success message is set up front and replaced only when ExecuteAutoTagging
                // returns false, which also restores the user's selection.
                autoTagContext.Message = "Auto tagging done successfully.";

                if (!autoTagImplementor.ExecuteAutoTagging())
                {
                    autoTagContext.Message = "Auto tagging completed unsuccessfully.";
                    SetUserSelection();
                }

                // Set only when no exception occurs; otherwise Result stays null and the
                // completion handler returns without closing the form or showing a message.
                e.Result = autoTagContext;
            }
            catch (Exception exc)
            {
                LoggingHelper.LogException(GetType(), exc);
            }
            finally
            {
                TemplateUtility.EndUndoRecord((SmartWordInterface.IWordApplication)_smartWordAddin);
                LoggingHelper.LogOperationEnd(GetType(), methodToken, "AutoTaggingWorkerDoWork");
            }
        }

        /// <summary>
        /// Raised by the progress form's CancelExecutionHandler; the finally always closes the
        /// form, which lets ShowDialog in Apply return.
        /// </summary>
        private void CancelBackGroundWorker(CancelableProgressStatusForm frmProgressStatus, BackgroundWorker worker,
            ContentControlRepository contentControlRepository)
        {
            var methodToken = LoggingHelper.LogOperationStart(GetType(), "CancelBackGroundWorker");

            try
            {
                if (worker.WorkerSupportsCancellation && _bgThread != null && _bgThread.IsAlive)
                    _bgThread.Abort();
            }
            catch (Exception exc)
            {
                LoggingHelper.LogException(GetType(), exc);
            }
            finally
            {
                frmProgressStatus.NormalCloseCall = true;
                frmProgressStatus.Close();
                LoggingHelper.LogOperationEnd(GetType(), methodToken, "CancelBackGroundWorker");
            }
        }

        private void SetUserSelection()
        {
            try
            {
                if (userSelectedRange == null)
                    return;

                // Restores the selection from the stored offsets rather than from
                // userSelectedRange's own bounds; failures are logged.
                userSelectedRange.Application.Selection.SetRange(_realSelectionStart, _realSelectionEnd);
                return;
            }
            catch (Exception exc)
            {
                LoggingHelper.LogException(GetType(), exc);
            }
            return;
        }

    }
}
