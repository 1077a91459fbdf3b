/*
 * Holds a field label and its reference name as two settable strings, created empty.
 */
namespace SmartOffice.TFSLibrary
{
    public class FormLayoutField
    {
        public FormLayoutField()
        {
            
        }

        public string Label { get; set; }

        public string ReferenceName { get; set; }
    }
}
