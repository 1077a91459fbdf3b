/*
 * Declares an internal class holding only an empty parameterless constructor; it defines no
 * fields, properties or methods.
 */
using EVLENO.XSD;
using EVLENO.Utility;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;


namespace SmartOffice.Word.Openxml.TemplateLibrary.FieldTemplates
{
    class PlainTextControlTemplate 
    {
       public PlainTextControlTemplate()
      {
      }
    }
}
