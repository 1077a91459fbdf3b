using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace SmartOffice.TFSComponent.Form
{
    /// <summary>
    /// Lets the user tick the slides of a presentation to attach, and choose whether their pictures
    /// also go into the work item's description.
    /// </summary>
    public class StoryBoardSlideSelectorForm : System.Windows.Forms.Form
    {
        private readonly DataTable _slides;
        private readonly CheckedListBox _lstSlides = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        private readonly CheckBox _chkImageAsDescription = new CheckBox { Text = "Insert the slide pictures into the description", Dock = DockStyle.Bottom };

        public StoryBoardSlideSelectorForm(DataTable slides)
        {
            _slides = slides;
            Text = "Select Slides";
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterParent;
            Width = 420;
            Height = 360;
            var btnOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
            var btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 28 };
            buttons.Controls.Add(btnOk);
            buttons.Controls.Add(btnCancel);
            Controls.Add(_lstSlides);
            Controls.Add(_chkImageAsDescription);
            Controls.Add(buttons);
            AcceptButton = btnOk;
            CancelButton = btnCancel;

            // Without a table the list stays empty.
            if (slides == null) return;
            for (var i = 0; i < slides.Rows.Count; i++)
            {
                // Binary columns are left out of the entry text. Other values are joined, e.g. 3
                // and "Intro" give "3 - Intro". Every slide starts ticked.
                _lstSlides.Items.Add(string.Join(" - ", slides.Rows[i].ItemArray.Where(v => !(v is byte[])).Select(v => v.ToString())), true);
            }
        }

        /// <summary>
        /// The rows of the ticked slides, in their order.
        /// </summary>
        public DataTable GetSelectedSlides()
        {
            // Clone copies only the columns. List index i is row i because the items were added in
            // row order.
            var selected = _slides.Clone();
            foreach (int index in _lstSlides.CheckedIndices)
            {
                // ImportRow copies the row, so the result does not share rows with the source
                // table.
                selected.ImportRow(_slides.Rows[index]);
            }
            return selected;
        }

        public bool GetImageAsDescription()
        {
            return _chkImageAsDescription.Checked;
        }
    }
}
