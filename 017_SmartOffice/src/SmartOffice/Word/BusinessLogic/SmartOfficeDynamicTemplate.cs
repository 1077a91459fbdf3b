/*
 * Defines a dynamic template spanning Word content controls, built from a first and last control,
 * from a range, or from a quick part with its building block, each forwarded to the base template.
 * The control-based constructor walks the control's parent chain through GetElementofControl to
 * find its schema element. It then reads the group tag that names the repeatable quick part.
 * EndRange supplies the template's end position, using a stored value when set and otherwise
 * deriving it from the last or first control.
 */
using System;
using SmartOffice.Word.TemplateLibrary;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Utility;
using EVLENO.XSD;
using Range = Microsoft.Office.Interop.Word.Range;
using EVLENO.Domain.ContentControl.Xml;

namespace SmartOffice.Word.BusinessLogic
{
    public class SmartOfficeDynamicTemplate : DynamicTemplate
    {
        public SmartOfficeDynamicTemplate(BaseContentControl firstControl, BaseContentControl lastControl, string templateName, Element xsdElemet, ComplexType complexType, EVLENOProperties evlenoProperties, ContentControlRepository repository, bool keepDefaultValues = false)
            : base(firstControl, lastControl, templateName, xsdElemet, complexType, evlenoProperties, repository)
        {
            Element elementOfControl = GetElementofControl(firstControl, repository);

            // KeepDefaultValues is set before the early return, so it holds even for a control
            // with no parent in the repository.
            KeepDefaultValues = keepDefaultValues;
            if (elementOfControl == null)
                return;

            // The child element named like the first control's element gives the group tag; for a
            // group tag of Risk the repeatable quick part name becomes RiskRepeatable.
            string groupTag = elementOfControl.SubElements.Find(elem => elem.Name == firstControl.Element.Name).XsdTag.GroupTag;
            _groupTag = groupTag;
            _repeatableQPName = _groupTag + "Repeatable";
        }

        public SmartOfficeDynamicTemplate(Range range, string templateName, ComplexType complexType, Microsoft.Office.Interop.Word.Document activeDocument, string xsdTag, EVLENOProperties evlenoProperties, ContentControlRepository repository)
            : base(range, templateName, complexType, activeDocument, xsdTag, evlenoProperties, repository)
        {
        }

        public SmartOfficeDynamicTemplate(QuickPart quickPart, Microsoft.Office.Interop.Word.BuildingBlock buildingBlock, Microsoft.Office.Interop.Word.Document activeDocument, string templateGuid, EVLENOProperties evlenoProperties, ContentControlRepository repository)
            : base(quickPart, buildingBlock, activeDocument, templateGuid, evlenoProperties, repository)
        {
        }

        /// <summary>
        /// Returns the schema element whose type matches the control's parent element, reached by
        /// descending from the outermost ancestor control; returns null when the repository holds
        /// no parent for the control.
        /// </summary>
        public static Element GetElementofControl(BaseContentControl control, ContentControlRepository repository)
        {
            var start = LoggingHelper.LogOperationStart(typeof(DocumentUtility), "GetElementofControl start");
            BaseContentControl controlParameter = control;
            System.Collections.Generic.Stack<BaseContentControl> parentControls = new System.Collections.Generic.Stack<BaseContentControl>();
            parentControls.Push(controlParameter);
            BaseContentControl aux;
            // The lambda captures control, which is reassigned on each pass, so every search finds
            // the parent of the newest stack entry; the walk stops at a control with an empty
            // ParentId or when no parent is found.
            while ((aux = repository.BaseContentControls.Find(baseCC => baseCC.GroupId == control.ParentId)) != null)
            {
                control = aux;
                parentControls.Push(control);
                if (string.IsNullOrEmpty(control.ParentId))
                    break;
            }
            int controlCount = parentControls.Count;
            if (controlCount == 1)
                return null;

            // The stack top is the outermost ancestor. With control, parent and grandparent (count
            // 3), the grandparent's parent element yields the sub element typed like the parent's
            // parent element, then one loop pass descends to the one typed like the control's
            // parent element.
            Element subElement = parentControls.Pop().Element.ParentElement.SubElements.Find(elem => elem.Type == parentControls.Peek().Element.ParentElement.Type);

            for (int i = 0; i < controlCount - 2; i++)
            {
                parentControls.Pop();
                subElement = subElement.SubElements.Find(elem => elem.Type == parentControls.Peek().Element.ParentElement.Type);
            }
            Element elementOfControl = subElement;
            LoggingHelper.LogOperationEnd(typeof(DocumentUtility), start, "GetElementofControl end");
            return elementOfControl;
        }

        public override int EndRange
        {
            get
            {
                // A positive _endRange is a stored end position and takes precedence; zero or less
                // means the end is derived from the controls.
                if (_endRange > 0)
                    return _endRange;

                try
                {
                    if (_lastControl == null)
                        return _firstControl.EndRange + 2;
                    int paragraphEnd = _lastControl.Control.Range.Paragraphs.Last.Range.End;
                    // A rich text last control ends two characters past its own end; any other
                    // kind of control ends where the last paragraph of its range ends.
                    return _lastControl is RichTextContentControl ? (_lastControl.EndRange + 2) : paragraphEnd;
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }
    }

}
