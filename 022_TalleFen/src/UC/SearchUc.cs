using System;
using System.Drawing;
using System.Windows.Forms;

namespace TalleFen.UC
{
    /// <summary>
    /// A search box over a panel's tree: Enter or the button searches, an empty box clears the marks.
    /// </summary>
    public class SearchUc : UserControl
    {
        private readonly TextBox txtSearch;
        private readonly Button btnSearch;
        private readonly Label lblResult;

        public SearchUc()
        {
            txtSearch = new TextBox { Location = new Point(3, 3), Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right };
            btnSearch = new Button { Text = "Search", Anchor = AnchorStyles.Top | AnchorStyles.Right, Size = new Size(70, 23) };
            lblResult = new Label { Location = new Point(3, 26), AutoSize = true, ForeColor = Color.DarkRed };
            Size = new Size(300, 42);
            // 300 − 70 − 12 = 218 leaves room for the button and the margins.
            txtSearch.Width = Width - btnSearch.Width - 12;
            // x = 300 − 70 − 3 = 227 keeps a 3-pixel gap to the right edge.
            btnSearch.Location = new Point(Width - btnSearch.Width - 3, 2);
            Controls.Add(txtSearch);
            Controls.Add(btnSearch);
            Controls.Add(lblResult);
            btnSearch.Click += (sender, e) => SearchText();
            txtSearch.KeyDown += TxtSearchKeyDown;
            txtSearch.TextChanged += (sender, e) =>
            {
                // Emptying the box runs a search, which refreshes the tree and then stops at the
                // empty text, clearing the marks.
                if (txtSearch.Text.Length == 0)
                    SearchText();
            };
        }

        /// <summary>
        /// The panel searched.
        /// </summary>
        public ISearchable SearchableControl { get; set; }

        private void TxtSearchKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter)
                return;
            // Suppressing the key press stops the Enter key from also reaching the text box.
            e.SuppressKeyPress = true;
            SearchText();
        }

        private void SearchText()
        {
            lblResult.Text = string.Empty;
            if (SearchableControl == null)
                return;
            // Refreshed before every search so marks from the previous search are cleared.
            SearchableControl.RefreshControl();
            // Trimmed, so text made only of spaces counts as empty.
            var text = txtSearch.Text.Trim();
            if (text.Length == 0)
                return;
            if (!SearchableControl.Search(text))
                lblResult.Text = "No match found";
        }
    }
}
