/*
 * Builds a heading's inline content from an element's sub-elements. It takes the type and number
 * filters out of the context's filter list and keeps only the sub-elements those filters select.
 * It orders them type first, then number, then by name, and inserts one content control per
 * simple-typed sub-element into the heading paragraph. When more than one sub-element is selected,
 * a " : " separator follows the first control and later controls go after it. SetContent returns
 * the range where insertion continued.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Word;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.Utility;
using EVLENO.XSD;

namespace SmartOffice.Word.TemplateLibrary.GroupTemplates
{
    internal class ContentControlHeadingTemplate : HeadingTemplate
    {
        /// <summary>
        /// Returns the incoming range when at most one sub-element is selected. With two or more,
        /// it returns the empty range just after the " : " separator. If neither filter is found,
        /// the list passed to PerformFilter is empty, nothing matches, and the range comes back
        /// unchanged.
        /// </summary>
        protected override Range SetContent(Range range, Paragraph paragraph, string name, DataContextTag dataContextTag)
        {
            var isInBulletList = false;
            // The clone is taken before the two filters are removed from dataContextTag.Filter
            // below; each loop pass then clones again from the previous clone.
            DataContextTag childDataContextTag = dataContextTag.Clone() as DataContextTag;


            // Filter field names are matched case-insensitively against every localized spelling
            // of the type field, and only the first matching filter is used.
            var listAllMyField = LanguagePack.GetList(MyField.MyType).Select(x => x.ToLower()).Distinct().ToList();
            var filterElement = dataContextTag.Filter.FirstOrDefault(df => listAllMyField.Contains(df.FieldName.ToLower()));

            var listMyNumber = LanguagePack.GetList(MyField.MyNumber).Select(x => x.ToLower()).Distinct().ToList();
            var filterMyNumber = dataContextTag.Filter.Find(field => listMyNumber.Contains(field.FieldName.ToLower()));

            // These removals change the caller's own filter list. When a filter was not found its
            // variable is null, and Remove leaves the list unchanged unless it holds a null entry.
            dataContextTag.Filter.Remove(filterElement);
            dataContextTag.Filter.Remove(filterMyNumber);

            var newFilterElement = new List<DataFilter>();
            if (filterElement != null)
                newFilterElement.Add(filterElement);
            if (filterMyNumber != null)
                newFilterElement.Add(filterMyNumber);

            // The list built above is never null, so PerformFilter always takes its FindAll path.
            var subElements = PerformFilter(newFilterElement, dataContextTag);
            // Example: sub-elements named "b", a number field and a type field end up ordered as
            // type, number, "b".
            subElements.Sort(ElementComparer);

            foreach (Element element in subElements)
            {
                if (childDataContextTag != null)
                {
                    childDataContextTag = childDataContextTag.Clone() as DataContextTag;

                    // Complex-typed sub-elements get no control; only simple values are placed in
                    // the heading.
                    if (childDataContextTag != null && !(element.Type is ComplexType))
                    {
                        childDataContextTag.Element = element;
                        childDataContextTag.ElementCode = element.XsdTag.TagString;
                        childDataContextTag.Range = range;
                        childDataContextTag.Repository = dataContextTag.Repository;

                        // The control is created at childDataContextTag.Range, which is the
                        // incoming range for the first element and the post-separator range for
                        // later ones.
                        CreateControlBasedOnType(childDataContextTag);
                        // End - 1 points just before the paragraph mark, so the new range sits at
                        // the end of the heading text.
                        object endNow = paragraph.Range.End - 1;
                        Range newRange = childDataContextTag.Range.Document.Range(ref endNow, ref endNow);

                        // Runs once, right after the first control, and only when at least two
                        // sub-elements were selected. For a type and a number field the heading
                        // reads: type control, " : ", number control.
                        if (!isInBulletList && subElements.Count > 1)
                        {
                            newRange.Text = " : ";
                            isInBulletList = true;
                            // The end is read again because writing the separator moved the
                            // paragraph end.
                            object endNow2 = paragraph.Range.End - 1;
                            var newRange2 = childDataContextTag.Range.Document.Range(ref endNow2, ref endNow2);
                            childDataContextTag.Range = newRange2;
                            // Updating range sends the next element's control after the separator,
                            // and it becomes the method's return value.
                            range = newRange2;
                            childDataContextTag.Range.Select();
                        }
                    }
                }


            }


            return range;
        }


        /// <summary>
        /// Comparison for List.Sort. Equal lower-cased names tie. Otherwise an element whose name
        /// or field name is a type spelling sorts first, then one that is a number spelling, and
        /// the rest use ordinal name order. The localized lists are rebuilt on every call.
        /// </summary>
        private int ElementComparer(Element element1, Element element2)
        {
            string name1 = element1.Name.ToLower();
            string fieldName1 = element1.FieldName.ToLower();

            string name2 = element2.Name.ToLower();
            string fieldName2 = element2.FieldName.ToLower();

            if (name1 == name2)
                return 0;

            var listAllMyField = LanguagePack.GetList(MyField.MyType).Select(x => x.ToLower()).Distinct().ToList();

            if (listAllMyField.Contains(name1) || listAllMyField.Contains(fieldName1))
                return -1;
            if (listAllMyField.Contains(name2) || listAllMyField.Contains(fieldName2))
                return 1;

            var listMyNumber = LanguagePack.GetList(MyField.MyNumber).Select(x => x.ToLower()).Distinct().ToList();

            if (listMyNumber.Contains(name1) || listMyNumber.Contains(fieldName1))
                return -1;
            if (listMyNumber.Contains(name2) || listMyNumber.Contains(fieldName2))
                return 1;

            return String.Compare(name1, name2, StringComparison.Ordinal);
        }

        /// <summary>
        /// Picks the control class by the first test that holds, in this order: date, base64 binary
        /// (picture), boolean (check box), enum or system field (dropdown), HTML (read-only or
        /// editable rich text), read-only text, and plain text otherwise. With isBullet true it
        /// first opens a bulleted paragraph below the selection and then recurses without the flag.
        /// </summary>
        private void CreateControlBasedOnType(DataContextTag childDataContextTag, bool isBullet = false)
        {

            long jobId = LoggingHelper.LogOperationStart(typeof(SimpleFormTemplate), "CreateControlBasedOnType");

            if (!isBullet)
            {
                SimpleType typeSimpleType = childDataContextTag.Element.Type as SimpleType;
                if (childDataContextTag.Element.IsDateType)
                {
                    new DateContentControl(childDataContextTag);
                }
                else if (childDataContextTag.Element.BaseType.Equals(XsBase64Binary))
                {
                    new PictureContentControl(childDataContextTag);
                }
                else if (childDataContextTag.Element.IsBoolean)
                {
                    new CheckBoxContentControl(childDataContextTag);
                }
                else if ((childDataContextTag.Element.Type != null && childDataContextTag.Element.Type.IsEnum) ||
                         (typeSimpleType != null && typeSimpleType.IsSystemField))
                {
                    new DropdownContentControl(childDataContextTag);
                }
                else if (childDataContextTag.Element.IsHtml)
                {
                    if (childDataContextTag.Element.Readonly)
                    {
                        new RichTextContentControlReadOnly(childDataContextTag);
                    }
                    else
                    {
                        new RichTextContentControl(childDataContextTag);
                    }
                }

                else if (childDataContextTag.Element.Readonly)
                {
                    new SimpleTextContentControlReadOnly(childDataContextTag);
                }
                else
                {
                    new SimpleTextContentControl(childDataContextTag);
                }
            }
            else
            {
                Paragraph paragraph1 = childDataContextTag.WordSmartApplication.ActiveDocument.ActiveWindow.Selection.Range.Paragraphs.Last;
                paragraph1.Range.InsertParagraphAfter();
                TemplateUtility.MoveCursorToEndOfLine(paragraph1.Range);
                childDataContextTag.Range.Start = paragraph1.Range.End + 1;
                Paragraph paragraph2 = childDataContextTag.WordSmartApplication.ActiveDocument.Paragraphs.Add(childDataContextTag.Range.Paragraphs.Last.Range);
                paragraph2.Range.Text = String.Empty;
                // The default bullet is applied only when the new paragraph is not already in a
                // list.
                if (paragraph2.Range.ListFormat.ListType == WdListType.wdListNoNumbering)
                {
                    paragraph2.Range.ListFormat.ApplyBulletDefault(WdDefaultListBehavior.wdWord10ListBehavior);
                }

                CreateControlBasedOnType(childDataContextTag);
            }

            LoggingHelper.LogOperationEnd(typeof(SimpleFormTemplate), jobId, "CreateControlBasedOnType");

        }



        private List<Element> PerformFilter(List<DataFilter> newFilterElement, DataContextTag dataContextTag)
        {
            // A sub-element is kept when some filter has its name as FieldName and refers to that
            // same element object.
            return newFilterElement == null ? dataContextTag.Element.SubElements : dataContextTag.Element.SubElements.FindAll(elem => newFilterElement.Exists(df => df.FieldName == elem.Name && df.XsdElement == elem));
        }


    }
}
