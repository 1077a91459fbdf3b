using System.Drawing;

namespace TalleFen.Properties
{
    /// <summary>
    /// The add-in's images. The original pictures are not part of the sources, so each is a blank placeholder.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap Discover => new Bitmap(32, 32);
    }
}
