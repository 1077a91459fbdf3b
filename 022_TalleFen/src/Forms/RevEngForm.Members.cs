namespace TalleFen.Forms
{
    public partial class RevEngForm
    {
        /// <summary>
        /// The page of the dialog shown: the start page, the heading (form) page or the table page.
        /// </summary>
        private enum template
        {
            Neutral,
            Form,
            Table
        }
    }
}
