using SmartWordInterface;
using EVLENO.Domain.ContentControl.Word;

namespace TalleFen.UC
{
    /// <summary>
    /// The add-in and the document repository the data tree maps to.
    /// </summary>
    public partial class MappingUc
    {
        private ContentControlRepository _repository;

        public IWordApplication WordApplication { get; set; }
    }
}
