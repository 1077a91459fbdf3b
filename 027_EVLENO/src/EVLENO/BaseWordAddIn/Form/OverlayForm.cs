using System.Windows.Forms;
using SmartWordInterface;

namespace EVLENO.BaseWordAddIn.Form
{
    /// <summary>
    /// A borderless, nearly transparent form laid over the document window while a tree node is
    /// dragged out of a panel. The drop lands here and is handed to the add-in with its screen
    /// position and payload: to the pattern panel's handler or the mapping panel's, whichever
    /// panel set its flag. The form then hides.
    /// </summary>
    public class OverlayForm : System.Windows.Forms.Form
    {
        private readonly IWordApplication _wordApplication;

        public OverlayForm(IWordApplication wordApplication)
        {
            _wordApplication = wordApplication;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            Opacity = 0.01;
        }

        public bool IsPatternPanel { get; set; }

        public bool IsMappingPanel { get; set; }

        protected override void OnDragEnter(DragEventArgs drgevent)
        {
            drgevent.Effect = DragDropEffects.Move;
            base.OnDragEnter(drgevent);
        }

        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            base.OnDragDrop(drgevent);
            Hide();
            var payload = drgevent.Data.GetData(DataFormats.Text);
            if (IsPatternPanel)
                _wordApplication.OnDropPatternPanelOccurred(drgevent.X, drgevent.Y, payload);
            else if (IsMappingPanel)
                _wordApplication.OnDropMappingPanelOccurred(drgevent.X, drgevent.Y, payload);
            IsPatternPanel = false;
            IsMappingPanel = false;
        }
    }
}
