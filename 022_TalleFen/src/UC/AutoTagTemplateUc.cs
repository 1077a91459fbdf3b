using System.Windows.Forms;

namespace TalleFen.UC
{
    /// <summary>
    /// The first page of the auto-tag dialog: what the following pages map.
    /// </summary>
    public class AutoTagTemplateUc : UserControl
    {
        public AutoTagTemplateUc()
        {
            Controls.Add(new Label
            {
                Dock = DockStyle.Fill,
                Text = "Auto Tag turns the selected part of the document into smart parts.\r\n\r\n" +
                       "Next: map each heading level to a work item type and the field its text goes to.\r\n" +
                       "Then: map each table to a work item type and each of its columns to a field."
            });
        }
    }
}
