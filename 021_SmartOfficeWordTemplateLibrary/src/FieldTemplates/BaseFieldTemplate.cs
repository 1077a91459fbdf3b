/*
 * Declares an empty internal class with no members, state or behaviour.
 */
namespace SmartOffice.Word.TemplateLibrary.FieldTemplates
{
    class BaseFieldTemplate
    {
    }
}
