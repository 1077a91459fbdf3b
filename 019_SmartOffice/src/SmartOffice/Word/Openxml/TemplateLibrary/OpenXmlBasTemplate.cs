/*
 * Declares an empty public class whose only member is a parameterless constructor.
 */
namespace SmartOffice.Word.OpenXml.TemplateLibrary
{
    public class OpenXmlBasTemplate
    {
        public OpenXmlBasTemplate()
        { 
        }
    }
}
