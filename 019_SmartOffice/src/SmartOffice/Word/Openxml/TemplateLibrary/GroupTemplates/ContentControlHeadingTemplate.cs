/*
 * Builds a heading paragraph from at most two sub-elements of the tag's element: the one whose
 * field name appears in the language pack's badge-name list and the one in its reference-number
 * list. SetContent takes these two filters out of the tag's filter list, and PerformFilter maps
 * them back to the matching sub-elements. ElementComparer puts the badge name first, and
 * CreateControlBasedOnType appends one content control per element to the paragraph, with " : "
 * between them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.XSD;
using EVLENO.Utility;
using BaseContentControl = SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls.BaseContentControl;

namespace SmartOffice.Word.OpenXml.TemplateLibrary.GroupTemplates
{
    public class ContentControlHeadingTemplate : HeadingTemplate
    {
        protected override void SetContent(DataContextTag dataContextTag, WordprocessingDocument document, ref Paragraph paragraph)
        {
            // Matching is case-insensitive because both the language pack names and each filter's
            // field name are lowercased before comparison.
            var nameList = LanguagePack.GetList(MyField.BadgeNameText).Select(x => x.ToLower()).Distinct().ToList();

            var dataFilter = dataContextTag.Filter.FirstOrDefault(df => nameList.Contains(df.FieldName.ToLower()));

            var idList = LanguagePack.GetList(MyField.ReferenceNumberText).Select(x => x.ToLower()).Distinct().ToList();

            var idField = dataContextTag.Filter.Find(field => idList.Contains(field.FieldName.ToLower()));

            // These removals change the tag's own filter list, so any later code using
            // dataContextTag no longer sees the badge-name and reference-number filters.
            dataContextTag.Filter.Remove(dataFilter);
            dataContextTag.Filter.Remove(idField);

            var newField = new List<DataFilter>();

            if (dataFilter != null)
                newField.Add(dataFilter);
            if (idField != null)
                newField.Add(idField);
            // Only non-null filters are added, so this list has zero, one or two entries; with
            // zero entries nothing matches and no controls are added.
            var filteredXsdElements = PerformFilter(newField, dataContextTag);

            filteredXsdElements.Sort(ElementComparer);
            foreach (Element xsdElement in filteredXsdElements)
            {
                CreateControlBasedOnType(document, xsdElement, paragraph, dataContextTag);
                // The separator goes only between controls, so a badge name plus a reference
                // number gives control, " : ", control, with nothing after the last one.
                if (filteredXsdElements.IndexOf(xsdElement) < (filteredXsdElements.Count - 1))
                {
                    // Preserve keeps the spaces around the colon, which Word would otherwise
                    // collapse.
                    paragraph.AppendChild(new Run(new OpenXmlElement[] { new Text(" : ") { Space = SpaceProcessingModeValues.Preserve } }));
                }
            }
        }

        /// <summary>
        /// Orders elements so that any element whose Name or FieldName is a badge name comes first,
        /// then reference numbers, then the rest by ordinal Name; names that are equal once
        /// lowercased compare as 0.
        /// </summary>
        private int ElementComparer(Element element1, Element element2)
        {
            var field1 = element1.Name.ToLower();
            var fieldName1 = element1.FieldName.ToLower();
            var field2 = element2.Name.ToLower();
            var fieldName2 = element2.FieldName.ToLower();

            if (field1 == field2)
                return 0;
            var firstFields = LanguagePack.GetList(MyField.BadgeNameText).Select(x => x.ToLower()).Distinct().ToList();
            if (firstFields.Contains(field1) || firstFields.Contains(fieldName1))
                return -1;

            if (firstFields.Contains(field2) || firstFields.Contains(fieldName2))
                        return 1;

            var secondFields = LanguagePack.GetList(MyField.ReferenceNumberText).Select(x => x.ToLower()).Distinct().ToList();
            if (secondFields.Contains(field1) || secondFields.Contains(fieldName1))
                return -1;

            if (secondFields.Contains(field2) || secondFields.Contains(fieldName2))
                return 1;
            return string.Compare(field1, field2, StringComparison.Ordinal);

        }

        private void CreateControlBasedOnType(WordprocessingDocument document, Element field, Paragraph paragraph, DataContextTag dataContextTag)
        {
            var ExecutationId = LoggingHelper.LogOperationStart(typeof(SimpleFormTemplate), "CreateControlBasedOnType");

            BaseContentControl ctrl = OpenXmlContentControlFactory.GetContentControlBasedOnType(field, document, dataContextTag.Repository, dataContextTag,false,true);
            OpenXmlElement element = ctrl.Control;

            paragraph.Append(element);
            LoggingHelper.LogOperationEnd(typeof(SimpleFormTemplate), ExecutationId, "CreateControlBasedOnType");

        }

        private List<Element> PerformFilter(List<DataFilter> newFilterElement, DataContextTag dataContextTag)
        {
            if (newFilterElement == null) return dataContextTag.Element.SubElements;
            // A sub-element matches only when a filter has the exact-case same field name and its
            // XsdElement is that very object (reference comparison), not merely an equal one.
            return dataContextTag.Element.SubElements.FindAll(elem => newFilterElement.Exists(df => df.FieldName == elem.Name && (object)df.XsdElement == (object)elem));
        }
    }
}
