using SmartWordInterface;
using EVLENO.Domain.ContentControl.Word;

namespace TalleFen.UC
{
    /// <summary>
    /// The add-in and the document repository the schema tree works with.
    /// </summary>
    public partial class InformationStructureUc
    {
        public IWordApplication WordSmartApplication { get; set; }

        public ContentControlRepository Repository { get; set; }
    }
}
