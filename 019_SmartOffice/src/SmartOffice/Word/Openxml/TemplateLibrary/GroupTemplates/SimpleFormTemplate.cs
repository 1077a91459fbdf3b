/*
 * Builds a Word form for a data element whose children include simple-typed or base-typed fields.
 * ApplyTemplate filters and optionally re-sorts the child elements, then hands them to
 * ApplyFormTemplate. That runs either against the shared BaseTemplate.WordDocument or, when there
 * is none, against a temporary in-memory document whose bytes are merged into the current document
 * afterwards. For each field, ApplyFormTemplate calls InsertField for a label paragraph and then
 * InsertContentControl for the input control; both are virtual so subclasses can change labels or
 * placement.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;


using SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls;
using EVLENO.Domain.ContentControl.Word;
using Logger=EVLENO.Utility.LoggingHelper;
using EVLENO.XSD;
using BaseContentControl = SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls.BaseContentControl;
using CheckBoxContentControl = SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls.CheckBoxContentControl;
using DateContentControl = SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls.DateContentControl;
using DropdownContentControl = SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls.DropdownContentControl;
using PictureContentControl = SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls.PictureContentControl;
using RichTextContentControl = SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls.RichTextContentControl;
using SimpleTextContentControl = SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls.SimpleTextContentControl;
using EVLENO.Utility;

namespace SmartOffice.Word.OpenXml.TemplateLibrary.GroupTemplates
{
    public class SimpleFormTemplate : BaseGroupTemplate
    {
        public override bool IsApplicable(DataContextTag dataContextTag)
        {
            // A root element with no simple or base-typed child is rejected at once; a root that
            // passes falls through to the same test below, so roots and nested elements end up
            // under one rule.
            if (dataContextTag.Element.ParentElement == null &&
                !dataContextTag.Element.Type.Elements.Exists(elem => elem.Type is SimpleType || !string.IsNullOrEmpty(elem.BaseType)))
            {
                return false;
            }
            // Only a ComplexType can carry fields; any other type, including null, yields false.
            var elementType = dataContextTag.Element.Type as ComplexType;
            if (elementType != null)
            {
                return elementType.Elements.Exists(elem => elem.Type is SimpleType || !string.IsNullOrEmpty(elem.BaseType));
            }

            return false;
        }

        public override bool IsGroupTemplate
        {
            get { return true; }
        }

        /// <summary>
        /// This template never reports a match through this check, whatever the context.
        /// </summary>
        public override bool IsMatchApplicable(DataContextTag datacontext)
        {
            return false;
        }

        public override List<OpenXmlElement> ApplyTemplate(DataContextTag dataContext)
        {
            long logOperationIdentifier = Logger.LogOperationStart(typeof(SimpleFormTemplate), "ApplyTemplate");
            string formName = string.Empty;
            // Callers get null, not an empty list, when the pre-check fails.
            if (!CheckBeforeApply(dataContext))
            {
                return null;
            }
            List<OpenXmlElement> resultList = new List<OpenXmlElement>();
            CheckDesignMode(dataContext, false);
            DataContextTag currentDataContext = (DataContextTag)dataContext.Clone();
            List<Element> subElements = PerformFilter(dataContext);
                
            // With a sort, the filtered list is sorted, every repeating element (MaxOccur > 1) is
            // dropped, and the tabular rich-control selection is appended at the end. For example,
            // sorted [A(1), B(3), C(1)] becomes [A, C] followed by the tabular list.
            if (dataContext.Sort != null)
            {
                subElements.Sort(dataContext.Sort);
                List<Element> tabularRichControlFilteredElement = PerformFilterForTabularRichControl(dataContext);
                subElements.RemoveAll(item => item.MaxOccur > 1);
                subElements.AddRange(tabularRichControlFilteredElement);
            }

            // Without a usable shared document, the form is built in a fresh document backed by a
            // MemoryStream.
            if (BaseTemplate.WordDocument == null || (BaseTemplate.WordDocument.MainDocumentPart == null))
            {
                byte[] performanceArray;
                using (MemoryStream mem = new MemoryStream())
                {
                    using (WordprocessingDocument tableDocument = BaseTemplate.CreateDocument(mem, string.Empty))
                    {
                        List<OpenXmlElement> elementsList = ApplyFormTemplate(tableDocument, subElements, dataContext);
                        if (elementsList != null)
                        {
                            resultList.AddRange(elementsList);
                        }

                    }

                    // The WordprocessingDocument has been disposed by this point, so its package
                    // is written to the stream; the position is rewound so the read starts at the
                    // first byte.
                    mem.Position = 0;
                    performanceArray = new byte[mem.Length];
                    mem.Read(performanceArray, 0, performanceArray.Length);
                }

                // The whole serialized form is merged into the current document, while the
                // returned elements still belong to the temporary document's tree.
                BaseTemplate.AppendMemoryStreamIntoCurrentDocument(performanceArray);
            }
            else
            {
                // With a shared document, labels and controls are appended straight into its body.
                List<OpenXmlElement> elementsList = ApplyFormTemplate(BaseTemplate.WordDocument, subElements, dataContext);
                if (elementsList != null)
                {
                    resultList.AddRange(elementsList);
                }
            }

            Logger.LogOperationEnd(typeof(SimpleFormTemplate), logOperationIdentifier, "ApplyTemplate");
            return resultList;
        }

        protected virtual List<OpenXmlElement> ApplyFormTemplate(WordprocessingDocument document, List<Element> subElements,
                                                                 DataContextTag dataContextTag)
        {
            string formName = string.Empty;

            List<OpenXmlElement> formControlsAndFieldlist = new List<OpenXmlElement>();

            // Each element becomes one entry in the result, in list order, so the form follows the
            // sort applied in ApplyTemplate.
            foreach (var element in subElements)
            {
                 // The upper-case-normalized element name is the visible label text.
                 string strElementName = GeneralUtitlity.NormalizeByUpperCase(element.Name);
                 OpenXmlElement control;
                 Paragraph paragraph;
                    // For a non-HTML field, the label paragraph is appended to the body first and
                    // the control is then appended inside it, so label and control share one line.
                    if (!element.IsHtml)
                    {
                        control = InsertField(document, "Normal", strElementName, element, dataContextTag);
                        paragraph = control as Paragraph;
                        // control now holds the content control appended to the paragraph, not the
                        // paragraph, and that is what goes into the result.
                        control = InsertContentControl(document, element, paragraph, dataContextTag);
                    }
                    else
                    {
                        // An HTML field gets no label; its rich control is appended to the body
                        // directly, and its first inner paragraph is the one indented.
                        control = InsertContentControl(document, element, null, dataContextTag);
                        paragraph = control.Descendants<Paragraph>().FirstOrDefault();

                        document.MainDocumentPart.Document.Body.Append(control);
                    }
                SetGroupLevelIndentation(dataContextTag, paragraph, false);               
                formControlsAndFieldlist.Add(control);
            }
            return formControlsAndFieldlist;
        }

        protected virtual OpenXmlElement InsertContentControl(WordprocessingDocument document, Element field, Paragraph paragraph, DataContextTag dataContextTag)
        {
            // The factory picks and builds the control for the field's type; only its Control
            // element is used here.
            OpenXmlElement control = OpenXmlContentControlFactory.GetContentControlBasedOnType(field, document, dataContextTag.Repository, dataContextTag, false, true).Control;
            if (paragraph != null)
            {
                // AppendChild places the control after the label run and returns the appended
                // control itself.
                return paragraph.AppendChild(control);
            }
            return control;
        }

        /// <summary>
        /// Check order decides the control: date, then base64 picture, then boolean, then enum or
        /// system-field dropdown, then HTML rich text, else plain text. An element that is both a
        /// date and HTML therefore gets a date control.
        /// </summary>
        private BaseContentControl GetContentControlBasedOnType(Element element)
        {
            BaseContentControl control;
            SimpleType type = element.Type as SimpleType;
            if (element.IsDateType)
            {
                control = new DateContentControl(element);
            }
            else if (element.BaseType.Equals(XsBase64Binary))
            {
                control = new PictureContentControl(element);
            }
            else if (element.IsBoolean)
            {
                control = new CheckBoxContentControl(element);
            }
            else if((element.Type!=null && element.Type.IsEnum) || (type != null && type.IsSystemField))
            {
                control = new DropdownContentControl(element);
            }
            else if (element.IsHtml)
            {
                control = new RichTextContentControl(element);
            }
            else
            {
                control = new SimpleTextContentControl(element);
            }
            return control;
        }

        protected virtual Paragraph InsertField(WordprocessingDocument document, string styleId, string fieldName, Element xsdElement, DataContextTag dataContextTag)
        {
            // The style is registered in the styles part before any paragraph references it; this
            // happens even for HTML fields, which return null just after.
            CustomStylesPart.AddStyleToStylesPart(document, styleId, 1, false);
            if (xsdElement.IsHtml)
            {
                return null;
            }
            // An empty name stays empty, so no stray separator appears; "NAME" becomes "NAME: ".
            fieldName = string.IsNullOrEmpty(fieldName) ? fieldName : fieldName + ": ";
            // Preserve keeps the trailing space so the control appended after this run is not
            // pressed against the colon.
            DocumentFormat.OpenXml.Wordprocessing.Text text = new DocumentFormat.OpenXml.Wordprocessing.Text(fieldName) { Space = SpaceProcessingModeValues.Preserve };
            Paragraph paragraph = new Paragraph
                                      (
                                           new ParagraphProperties
                                               (
                                                   new ParagraphStyleId() { Val = styleId }
                                               ),
                                           new Run
                                               (
                                                   text
                                               )
                                       );

            document.MainDocumentPart.Document.Body.Append(paragraph);
            return paragraph;
        }

    }
}
