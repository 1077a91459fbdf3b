using System.Windows.Forms;
using SmartWordInterface;

namespace TalleFen.UC
{
    /// <summary>
    /// The document data panel: the document's data XML as a tree mapped to its smart parts.
    /// </summary>
    public class PropertyUc : UserControl
    {
        public PropertyUc(IWordApplication wordApplication)
        {
            MappingUc = new MappingUc { Dock = DockStyle.Fill, WordApplication = wordApplication };
            Controls.Add(MappingUc);
        }

        public MappingUc MappingUc { get; }
    }
}
