using System.Linq;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.XSD;
using Microsoft.Office.Interop.Word;

namespace SmartOffice.Word.TemplateLibrary
{
    public partial class PatternIdentifier
    {
        protected ContentControlRepository _repository;

        /// <summary>
        /// The first schema-bound control of the range (by position) is the one whose group the
        /// selection becomes; its xsd tag is handed back. Null when the range holds no such control.
        /// </summary>
        private BaseContentControl GetParentContentControl(Range range, ref XsdTag xsdTagOfParentTemplate)
        {
            BaseContentControl parentControl = _repository.GetBaseContentControls(range)
                .Where(baseCc => baseCc != null && baseCc.Element != null && baseCc.Element.ComplexType != null)
                .OrderBy(baseCc => baseCc.StartRange)
                .FirstOrDefault();
            if (parentControl != null)
            {
                xsdTagOfParentTemplate = new XsdTag(parentControl.Element);
            }
            return parentControl;
        }
    }
}
