/*
 * Turns a list of Word content controls into a single dummy parent node named after the schema
 * element, with one child node per control.
 */
using System.Collections.Generic;
using Microsoft.Office.Interop.Word;
using EVLENO.XSD;
using ContentControl = Microsoft.Office.Interop.Word.ContentControl;

namespace EVLENO.DataGenerator.Builder
{
    class EnumerationComplexTypeBuilder : ComplexTypeBuilder
    {
        public EnumerationComplexTypeBuilder(Element element, int index) : base(element, index)
        {
        }

        public override Node Construct(List<ContentControlEx> cclist)
        {
            Node no = new Node(XsdElement.Name, "") {IsDummy = true};

            // With an empty list, the dummy parent is returned without children.
            foreach (var cc in cclist)
            {
                // Each child reuses the element name and keeps the control's text, sequence
                // number, group and Word ID; rich-text controls are flagged as custom XML.
                Node child = new Node(XsdElement.Name, cc.ControlText, cc.SequenceNo.ToString(), cc.GroupId) {IsCustomXML = cc.IsRichText, ContentControlId = cc.BaseObject.ID};
                no.AddChild(child, null);
            }
            return no;
        }

    }
}
