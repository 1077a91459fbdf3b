using System.Windows.Forms;
using SmartWordInterface;
using EVLENO.Domain.ContentControl.Word;

namespace TalleFen.UC
{
    /// <summary>
    /// The properties panel of the smart part the cursor is in: its properties in a grid, empty when no part is
    /// set.
    /// </summary>
    public class ControlPropUc : UserControl
    {
        private readonly Label lblTitle;
        private readonly PropertyGrid propertyGrid;

        public ControlPropUc(IWordApplication wordApplication)
        {
            WordApplication = wordApplication;
            lblTitle = new Label { Dock = DockStyle.Top, Height = 24, Text = "Control Properties" };
            propertyGrid = new PropertyGrid { Dock = DockStyle.Fill, HelpVisible = true, ToolbarVisible = false };
            Controls.Add(propertyGrid);
            Controls.Add(lblTitle);
        }

        public IWordApplication WordApplication { get; }

        /// <summary>
        /// The smart part shown.
        /// </summary>
        public BaseContentControl ContentControl { get; private set; }

        public void SetObject(BaseContentControl baseContentControl)
        {
            ContentControl = baseContentControl;
            propertyGrid.SelectedObject = baseContentControl;
            lblTitle.Text = baseContentControl == null ? "Control Properties" : "Control Properties: " + baseContentControl.Title;
        }
    }
}
