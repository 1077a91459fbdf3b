namespace EVLENO.UI.UC
{
    /// <summary>
    /// Captions of the standard dialog buttons used by the wizard's own buttons.
    /// </summary>
    public static class MessageBoxButtonCaption
    {
        public static string Cancel
        {
            get { return "Cancel"; }
        }
    }
}
