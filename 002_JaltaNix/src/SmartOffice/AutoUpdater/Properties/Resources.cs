namespace SmartOffice.AutoUpdater.Properties
{
    /// <summary>
    /// The auto-updater's images; the product icon is a blank placeholder.
    /// </summary>
    internal class Resources
    {
        private static System.Drawing.Icon smartWord;

        internal static System.Drawing.Icon SmartWord
        {
            get { return smartWord ?? (smartWord = System.Drawing.Icon.FromHandle(new System.Drawing.Bitmap(16, 16).GetHicon())); }
        }
    }
}
