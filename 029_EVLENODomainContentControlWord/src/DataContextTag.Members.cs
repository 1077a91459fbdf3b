using SmartWordInterface;

namespace EVLENO.Domain.ContentControl.Word
{
    public partial class DataContextTag
    {
        /// <summary>The add-in's view of Word that the control built from this tag works in.</summary>
        public IWordApplication WordSmartApplication { get; set; }
    }
}
