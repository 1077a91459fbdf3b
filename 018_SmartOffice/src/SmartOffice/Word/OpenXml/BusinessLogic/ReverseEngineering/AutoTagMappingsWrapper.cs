/*
 * Plain data holder of four settable properties (level, workItem, richTextField, sameasabove) with
 * no logic of its own.
 */
namespace SmartOffice.Word.OpenXml.BusinessLogic.ReverseEngineering
{
    public class AutoTagMappingsWrapper
    {
        public int level { get; set; }

        public string workItem { get; set; }

        public string richTextField { get; set; }

        public bool sameasabove { get; set; }

    }
}
