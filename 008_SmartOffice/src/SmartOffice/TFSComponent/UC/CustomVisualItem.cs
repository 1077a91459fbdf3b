using Telerik.WinControls.UI;

namespace SmartOffice.TFSComponent.UC
{
    /// <summary>
    /// List view item of a storyboard slide: its text under the slide picture.
    /// </summary>
    public class CustomVisualItem : SimpleListViewVisualItem
    {
        public CustomVisualItem()
        {
            Height = 140;
        }
    }
}
