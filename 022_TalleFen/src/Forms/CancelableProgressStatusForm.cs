using System.ComponentModel;
using System.Windows.Forms;
using EVLENO.Domain.ContentControl.Word;

namespace TalleFen.Forms
{
    /// <summary>
    /// A progress window whose background work the user can cancel, with its button or by closing the window.
    /// </summary>
    public class CancelableProgressStatusForm : ProgressStatusForm
    {
        private readonly BackgroundWorker _worker;
        private readonly ContentControlRepository _repository;
        private readonly Button btnCancel;

        public delegate void CancelExecution(CancelableProgressStatusForm frmProgressStatus, BackgroundWorker worker, ContentControlRepository contentControlRepository);

        /// <summary>
        /// Raised when the user cancels the work.
        /// </summary>
        public event CancelExecution CancelExecutionHandler;

        public CancelableProgressStatusForm(BackgroundWorker worker, ContentControlRepository repository)
        {
            _worker = worker;
            _repository = repository;
            btnCancel = new Button { Text = "Cancel", Dock = DockStyle.Bottom };
            btnCancel.Click += (sender, e) => CancelExecutionProcess();
            Controls.Add(btnCancel);
            // The window grows by the button's height so the docked button does not cover the base
            // form's content.
            ClientSize = new System.Drawing.Size(ClientSize.Width, ClientSize.Height + btnCancel.Height);
        }

        public void enabledisableCancelBtn(bool enable)
        {
            // May be called from the worker's thread, so the change is marshalled to the UI
            // thread.
            if (btnCancel.InvokeRequired)
                btnCancel.Invoke(new MethodInvoker(() => btnCancel.Enabled = enable));
            else
                btnCancel.Enabled = enable;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Any close other than the normal one counts as a cancel.
            if (!NormalCloseCall)
                CancelExecutionProcess();
            base.OnFormClosing(e);
        }

        private void CancelExecutionProcess()
        {
            // The disabled button marks a cancel already made. Clicking Cancel and then closing
            // the window raises the handler only once.
            if (!btnCancel.Enabled)
                return;
            btnCancel.Enabled = false;
            // BackgroundWorker.CancelAsync throws when the worker does not support cancellation.
            if (_worker.WorkerSupportsCancellation)
                _worker.CancelAsync();
            CancelExecutionHandler?.Invoke(this, _worker, _repository);
        }
    }
}
