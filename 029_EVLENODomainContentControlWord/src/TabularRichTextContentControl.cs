/*
 * Shows a tabular field as a Word table inside a rich-text content control. To write a value, the
 * string is parsed by XmlUtility.GetTabularValues into cell data per row. InitializeControl then
 * builds a table file from an embedded docx template and inserts it into the control's range. To
 * read a value, the control's WordMl is parsed back into cells keyed by column, and each cell is
 * written out as an XML element. Column order comes from Element.Type.TabularFieldColumns. The
 * numbering code joins GroupId with the element's position among its parent's sub-elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Microsoft.Office.Interop.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.Utility;
using Range = Microsoft.Office.Interop.Word.Range;
using Task = System.Threading.Tasks.Task;

namespace EVLENO.Domain.ContentControl.Word
{
    public class TabularRichTextContentControl : RichTextContentControl
    {
        private WordprocessingDocument _wordprocessingDocument;

        public TabularRichTextContentControl(Range range) : base(range)
        {
        }

        public TabularRichTextContentControl(Microsoft.Office.Interop.Word.ContentControl control,
            DataContextTag dataContextTag) : base(control, dataContextTag)
        {
            // Rich-text is the only control type accepted; any other type throws a plain
            // Exception.
            if (control.Type != WdContentControlType.wdContentControlRichText)
                throw new Exception("Invalid control type");
        }

        public TabularRichTextContentControl(
            Microsoft.Office.Interop.Word.ContentControl contentControl,
            EVLENO.Domain.ContentControl.Xml.ContentControl xmlContentControl,
            ContentControlRepository contentControlRepository)
            : base(contentControl, xmlContentControl, contentControlRepository)
        {
            if (contentControl.Type != WdContentControlType.wdContentControlRichText)
                throw new Exception("Invalid control type");
        }

        public TabularRichTextContentControl(
            Microsoft.Office.Interop.Word.ContentControl contentControl,
            EVLENO.Domain.ContentControl.Xml.ContentControl xmlContentControl,
            ContentControlRepository contentControlRepository, DataContextTag dataContextTag)
            : base(contentControl, xmlContentControl, contentControlRepository, dataContextTag)
        {
            if (contentControl.Type != WdContentControlType.wdContentControlRichText)
                throw new Exception("Invalid control type");
        }

        public TabularRichTextContentControl(DataContextTag datacontexttag) : base(datacontexttag)
        {
            // The table is built before the markup is read, so the cached markup below is that of
            // a freshly initialized table.
            InitializeControl();
            var dataContextElementTypeName = Element.Type.Name;
            string wordMl;
            // A null type name skips caching. Otherwise the body markup is stored only for the
            // first instance of each type name, and later instances reuse the cached entry.
            if (dataContextElementTypeName != null &&
                !Repository.TabularFieldsWordMl.TryGetValue(dataContextElementTypeName, out wordMl))
            {
                var bodyElementMl = EVLENO.Utility.XmlUtility.GetBodyElementMl(Control.Range.WordOpenXML);
                if (!string.IsNullOrEmpty(bodyElementMl))
                {
                    var xDocument = XDocument.Parse(bodyElementMl);
                    // The root is re-read through an XmlReader after CleanUpRsid so that the
                    // stored string is just the root element's outer XML.
                    EVLENO.Utility.XmlUtility.CleanUpRsid(xDocument);
                    var root = xDocument.Root;
                    if (root != null)
                    {
                        var xmlReader = root.CreateReader();
                        xmlReader.MoveToContent();
                        bodyElementMl = xmlReader.ReadOuterXml();
                    }

                    // If the body markup is empty, nothing is stored, so a later instance of the
                    // same type tries again.
                    Repository.TabularFieldsWordMl.Add(dataContextElementTypeName, bodyElementMl);
                }
            }
        }

        public override string ClassName => "TabularRichTextContentControl";

        public override string ToString()
        {
            return "Tabular Rich Text";
        }

        public override void SetControlValueUnbinded(string value)
        {
            LoggingHelper.LogDebug(GetType(), "SetControlValueUnbinded");
            // This calls the base method directly, skipping this class's override, which would
            // rebuild the table once more before the value is inserted.
            base.SetPlaceholderUnbinded(value);

            if (string.IsNullOrEmpty(value))
            {
                // An empty value leaves an empty table, and both caches hold the empty value
                // rather than null.
                InitializeControl();
                CachedValue = value;
                CacheHtml = value;
                return;
            }

            // The repository handler turns the value into WordprocessingML, which InsertValue
            // writes into the control.
            var wml = Repository.OnGetTabularWordMlHandler(this, value);

            this.InsertValue(wml);
        }

        protected override void SetPlaceholderUnbinded(string value)
        {
            base.SetPlaceholderUnbinded(value);
            InitializeControl();
        }

        public override void SetControlValue(string value, bool isDefaultValue = false)
        {
            LoggingHelper.LogDebug(GetType(), "SetControlValue");

            if (string.IsNullOrEmpty(value))
            {
                // Failures while resetting an empty value are swallowed, so the caches below are
                // updated even if the table was not rebuilt.
                try
                {
                    SetPlaceHolder();
                    InitializeControl();
                }
                catch
                {
                    //ignored
                }

                CachedValue = value;
                CacheHtml = value;

                return;
            }

            SetPlaceHolder();
            // CachedValue is set before parsing. If no columns are defined, the method returns
            // with the placeholder showing but the value already cached.
            CachedValue = value;

            var tabularFieldColumns = Element.Type.TabularFieldColumns;

            if (tabularFieldColumns == null) return;
            var tableValues =
                EVLENO.Utility.XmlUtility.GetTabularValues(value, tabularFieldColumns, Repository.IsTabularHtml ?? true);

            var parentSubElements = Element.ParentElement.SubElements;
            var index = parentSubElements.IndexOf(Element);
            // GroupId and the index are joined as strings, e.g. GroupId "3" at index 2 gives "32",
            // which parses to 32. A non-numeric result becomes 0 here, whereas InitializeControl's
            // own fallback uses Convert.ToInt32, which throws.
            int.TryParse(GroupId + index, out var parentSubElementCode);
            InitializeControl(tableValues, parentSubElementCode);

            if (this.Control.Range.InlineShapes != null &&
                this.Control.Range.InlineShapes.Count > 0)
            {
                // Inline images in the inserted table mark the control so its images are saved
                // with the document.
                SaveImagesWithDocument = true;
            }
        }

        public override void SetPlaceHolder()
        {
            try
            {
                // The base placeholder is applied only when it is not already showing. The empty
                // table is rebuilt in either case, and errors are logged, not rethrown.
                if (!Control.ShowingPlaceholderText)
                {
                    base.SetPlaceHolder();
                }

                InitializeControl();
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
            }
        }

        public override string GetValue()
        {
            // A null result covers three cases: no WordMl, no columns, or a parse failure.
            var dictionaryValues = GetCellDataValues();

            var value = string.Empty;
            if (dictionaryValues == null)
            {
                return string.Empty; // Most importantly, doesn't equal null.
            }

            foreach (var row in dictionaryValues)
            {
                foreach (var item in row.Value)
                {
                    // Each cell becomes an element named by its column, with its text escaped by
                    // XElement; e.g. column Name with value A gives <Name>A</Name>. Cells from
                    // every row are concatenated with no row wrapper.
                    var element = new XElement(item.ColumnReferenceName) {Value = item.Value};
                    var reader = element.CreateReader();
                    reader.MoveToContent();
                    var stringToAdd = reader.ReadOuterXml();
                    value = value + stringToAdd;
                }
            }

            return value;
        }

        private Dictionary<int, List<CellData>> GetCellDataValues()
        {
            try
            {
                if (string.IsNullOrEmpty(WordMl))
                {
                    return null;
                }

                var tableElementDictionary =
                    Element.Type.TabularFieldColumns; // ordered dictionary for the table element keys

                if (tableElementDictionary == null)
                {
                    return null;
                }

                // Column keys are numbered from 1 in TabularFieldColumns order, e.g. keys Name,
                // Age give {1: Name, 2: Age}. The numbers line up with table column positions when
                // the WordMl is parsed.
                var keys = tableElementDictionary.Select(tfc => tfc.Key).ToList(); // ordered list for the table element keys
                var tableColumnKeys = new Dictionary<int, string>();

                foreach (var wordtableElementKey in keys)
                {
                    var columnKeyIndex = keys.IndexOf(wordtableElementKey) + 1;
                    tableColumnKeys.Add(columnKeyIndex, wordtableElementKey);
                }

                var isHtml = Repository.IsTabularHtml ?? true;
                var dictionaryValues =
                    EVLENO.Utility.XmlUtility.GetCellDataContainerUsingWordMl(WordMl, tableColumnKeys, isHtml)
                        .DictionaryCellData;
                return dictionaryValues;
            }
            catch (Exception e)
            {
                LoggingHelper.LogException(GetType(), e);
            }

            return null;
        }

        public void InitializeControl(
            Dictionary<int, List<CellData>> tabularValues = null, int? uniqueCodeForNumbering = null)
        {
            // The template docx is read as an embedded resource from the assembly that defines the
            // WordSmartApplication object's type.
            var asm = Datacontextcontrol.WordSmartApplication.GetType().Assembly;

            var tableElementDictionary =
                Element.Type.TabularFieldColumns.Select(tfc => tfc.Value)
                    .ToList();

            // When no code is passed, it is built the same way as in SetControlValue, but
            // Convert.ToInt32 throws if GroupId plus index is not numeric.
            if (uniqueCodeForNumbering == null)
            {
                var parentSubElements = Element.ParentElement.SubElements;
                var index = parentSubElements.IndexOf(Element);

                var stringUniqueCodeForNumbering = GroupId + index;
                uniqueCodeForNumbering = Convert.ToInt32(stringUniqueCodeForNumbering);
            }
            // Whether the repository is refreshing or publishing is passed on to
            // CreateTableInControl along with the HTML flag.
            bool isPublishingOrRefreshing = Repository.IsRefreshing || Repository.Publishing;
            var tabularWordOpenXmlFile = EVLENO.Utility.XmlUtility.CreateTableInControl(tableElementDictionary,
                asm, tabularValues, "TalleFen.Resources.TabularContentStructure.docx",
                    Repository.IsTabularHtml,isPublishingOrRefreshing, uniqueCodeForNumbering);

            // The range is replaced only when a table file was produced; otherwise the control's
            // content is left unchanged.
            if (tabularWordOpenXmlFile != null)
            {
                Control.Range.InsertFile(tabularWordOpenXmlFile);
            }
        }

    }
}
