using System;
using System.Linq;
using EVLENO.BaseWordAddIn;
using EVLENO.Utility;
using SmartOffice.Word.OpenXml.BusinessLogic.ReverseEngineering;
using TalleFen.Forms;
using TalleFen.UC;

namespace TalleFen
{
    /// <summary>
    /// Reads the selection's headings and tables and opens the auto-tag dialog over them.
    /// </summary>
    public partial class AutoTagController
    {
        private const string NotConnected = "Connect to a team project before auto tagging.";
        private const string NothingToTag = "The selection has no headings or tables to tag.";

        private readonly BaseSmartWordAddin _smartWordAddin;

        private DocumentReader documentReader;

        /// <summary>
        /// Opens the auto-tag dialog for the selection; returns the message to show when it cannot be opened.
        /// </summary>
        public string SetupForm()
        {
            // A missing panel is created here. If the panel is not a SmartPanelUc, the cast gives
            // null, and that is reported as not connected.
            var smartPanelUc = (_smartWordAddin.BaseUc ?? _smartWordAddin.CreateBasePanelUc()) as SmartPanelUc;
            // A process template selected on the panel takes precedence over the one from the
            // connection's team project.
            var processTemplate = smartPanelUc?.SelectedProcessTemplate ?? smartPanelUc?.CurrentConnection?.SelectedTeamProject?.ProcessTemplate;
            if (smartPanelUc?.Repository == null || processTemplate == null)
                return NotConnected;

            userSelectedRange = _smartWordAddin.Application.Selection.Range;
            // The selection bounds are copied before the reader works over the range.
            _realSelectionStart = userSelectedRange.Start;
            _realSelectionEnd = userSelectedRange.End;
            try
            {
                documentReader = new DocumentReader(smartPanelUc.Repository, processTemplate, userSelectedRange);
            }
            catch (Exception exception)
            {
                // Construction failed, so there is no reader to dispose, and its message is
                // returned to the caller.
                LoggingHelper.LogException(GetType(), exception);
                return exception.Message;
            }

            try
            {
                var autoTagContext = documentReader.autoTagContext;
                // When no heading levels are returned (null), the context keeps the levels it
                // already had.
                autoTagContext.AllSelectedLevels = documentReader.GetAllHeadingLevels() ?? autoTagContext.AllSelectedLevels;
                documentReader.SetTableList();
                if (!autoTagContext.AllSelectedLevels.Any() && !autoTagContext.TableList.Any())
                {
                    SetUserSelection();
                    return NothingToTag;
                }

                using (var form = new RevEngForm(ref autoTagContext))
                {
                    form.AutoTagForm_Apply += Apply;
                    form.AutoTagForm_Save += AutoTag_SaveClick;
                    form.AutoTagForm_cancel += AutoTag_Cancel;
                    form.ShowDialog();
                }
            }
            finally
            {
                // Runs on every path after the reader was built, including the nothing-to-tag
                // return.
                documentReader.Dispose();
            }
            // Null means the dialog was shown and there is no message for the caller.
            return null;
        }
    }
}
