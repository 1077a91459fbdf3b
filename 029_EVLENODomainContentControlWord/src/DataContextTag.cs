/*
 * Carries the context a Word content control is built from: the XSD element and its code, the Word
 * range, group and parent ids, the repository, and optional filtering and sorting. Clone makes a
 * shallow copy of a subset of these properties. GetGroupCode and GetParentCode derive ancestor
 * codes by trimming hyphen-separated segments from ElementCode. DataFilter names one field to
 * filter on, either by plain name or by an XSD element whose Name becomes the field name.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Microsoft.Office.Interop.Word;
using SmartWordInterface;
using EVLENO.XSD;
using DocumentFormat.OpenXml;
using System.Resources;
using EVLENO.Utility;
using ComplexType = EVLENO.XSD.ComplexType;
using Element = EVLENO.XSD.Element;

namespace EVLENO.Domain.ContentControl.Word
{
    public partial class DataContextTag : ICloneable
    {
        public DataContextTag(IWordApplication wordSmartApplication)
        {
            WordSmartApplication = wordSmartApplication;
        }

        public string Id { get; set; }

        public Element Element { get; set; }

        public Range Range { get; set; }

        public bool IsUndo { get; set; }

        public string SequenceNumber { get; set; }

        public string ElementCode { get; set; }

        public int? GroupId { get; set; }
        public int? ParentId { get; set; }

        public XElement SmartPartDataElement { get; set; }

        public float PageWidth { get; set; }

        private static Dictionary<string, List<string>> _dictionaryControlId;

        /// <summary>
        /// Created on first read and shared by every DataContextTag, since the backing field is
        /// static; assigning null makes the next read create a new empty dictionary.
        /// </summary>
        public static Dictionary<string, List<string>> DictionaryControlId
        {
            get { return _dictionaryControlId ?? (_dictionaryControlId = new Dictionary<string, List<string>>()); }
            set { _dictionaryControlId = value; }
        }

        public GenericControlRepository Repository { get; set; }

        /// <summary>
        /// Dataw Filtering
        /// </summary>
        public List<DataFilter> Filter { get; set; }
        /// <summary>
        /// Dataw Sorting Using IComparer
        /// </summary>
        public IComparer<Element> Sort { get; set; }

        public int GroupLevel { get; set; }

        public int ListValue { get; set; }

        public OpenXmlElement RefernceElement { get; set; }

        public string HeadingText { get; set; }

        /// <summary>
        /// Copies only Id, Element, ElementCode, Repository, GroupId, ParentId, SequenceNumber,
        /// Range, IsUndo, Filter and Sort, and the copy shares the same Element, Range, Repository,
        /// Filter list and comparer objects; every other property keeps its default.
        /// </summary>
        public object Clone()
        {
            return new DataContextTag(WordSmartApplication)
            {
                Id = Id,
                Element = Element,
                ElementCode = ElementCode,
                Repository = Repository,
                GroupId = GroupId,
                ParentId = ParentId,
                SequenceNumber = SequenceNumber,
                Range = Range,
                IsUndo = IsUndo,
                Filter = Filter,
                Sort = Sort
            };
        }

        /// <summary>
        /// For a complex-type element the whole code is the group code; otherwise the last hyphen
        /// segment is dropped, e.g. "A-B-C" gives "A-B". Element must be set whenever ElementCode
        /// is non-empty, and a non-complex code without a hyphen makes Substring throw.
        /// </summary>
        public string GetGroupCode()
        {
            if (ElementCode != null && ElementCode != string.Empty)
            {
                if (Element.Type is ComplexType)
                    return ElementCode;
                else
                    return ElementCode.Substring(0, ElementCode.LastIndexOf('-'));
            }
            return string.Empty;
        }

        /// <summary>
        /// Drops one more hyphen segment from the group code, e.g. group "A-B" gives parent "A"; an
        /// empty group code yields an empty string.
        /// </summary>
        public string GetParentCode()
        {
            var parentCode = GetGroupCode();
            if (parentCode != null && parentCode != string.Empty)
                return parentCode.Substring(0, parentCode.LastIndexOf('-'));
            return string.Empty;
        }

        public bool FirstChild { get; set; }

        public string TemplateGuid { get; set; }

        public string Hyperlink { get; set; }
        public Element HyperlinkElement { get; set; }
    }

    public class DataFilter
    {
        public DataFilter(string fieldName)
        {
            if (fieldName == null) throw new ArgumentNullException("fieldName");
            FieldName = fieldName;
        }

        public DataFilter(Element xsdElement)
        {
            if (xsdElement == null) throw new ArgumentNullException("xsdElement");
            FieldName = xsdElement.Name;
            XsdElement = xsdElement;
        }

        public string FieldName { get; set; }

        public Element XsdElement { get; set; }
    }
}
