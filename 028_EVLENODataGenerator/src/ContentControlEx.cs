/*
 * Wraps a Word content control bound to a schema element and turns its content into the text,
 * WordprocessingML or HTML that the XML generator stores. ControlText normalises date controls to
 * a fixed date-time shape. The WordMl getter first serves a cached value, then reads the control's
 * XML mapping and looks the control's Xpath up in the shared static DataXml document, and
 * otherwise exports the control's range through CreateWordMl, which writes to the same cache. Html
 * builds on WordMl through a chain of XmlUtility and HtmlUtility transforms. GetControlValues
 * parses WordMl into table cells. When the publish configuration flag is set, hosts supply the
 * markup by handling GetWordMl.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Microsoft.Office.Interop.Word;
using EVLENO.Utility;
using EVLENO.XSD;
using DataFormats = System.Windows.Forms.DataFormats;

namespace EVLENO.DataGenerator
{
    public class ContentControlEx
    {
        #region Events

        /// <summary>
        /// Raised by CreateWordMl, with the control's ID, when the configured publish flag asks the
        /// host rather than Word for the markup.
        /// </summary>
        public event DlgWordlMlGetter GetWordMl;

        /// <summary>
        /// The handler is copied to a local before the null check, so an unsubscribe between the
        /// check and the call cannot leave a null delegate. With no subscriber the result is an
        /// empty string.
        /// </summary>
        protected virtual string OnWordMlGetter(string controlId)
        {
            var dlgWordlMlGetter = GetWordMl;
            var wordMl = string.Empty;
            if (dlgWordlMlGetter != null)
            {
                wordMl = dlgWordlMlGetter(controlId);
            }
            return wordMl;
        }

        #endregion

        public delegate string DlgWordlMlGetter(string controlId);

        private string _tag = string.Empty;
        private Element _xsdElement;
        private int _groupId;
        private int _sequenceNo = 0;
        private string _controlText;
        private ContentControl _baseObject;
        private bool _isDirty;
        private bool _isRichText;
        /// <summary>
        /// Cache shared by the WordMl getter and setter and by CreateWordMl. Null means nothing has
        /// been produced yet, while an empty string counts as a cached value.
        /// </summary>
        private string _wordMl;
        /// <summary>
        /// Gate for the DataXml lookup in the WordMl getter; while false the shared data document
        /// is not consulted.
        /// </summary>
        private bool _wordMlExists;

        public ContentControlEx(string tag, Element element, int groupId, int sequenceNo, string controlText, ContentControl contentControl)
        {
            _tag = tag;
            _xsdElement = element;
            _groupId = groupId;
            _sequenceNo = sequenceNo;
            _controlText = controlText;
            _baseObject = contentControl;
        }

        public string Tag
        {
            get { return _tag; }
            internal set { _tag = value; }
        }

        public Element Element
        {
            get { return _xsdElement; }
            internal set { _xsdElement = value; }
        }

        public int GroupId
        {
            get { return _groupId; }
            internal set { _groupId = value; }
        }

        public int SequenceNo
        {
            get { return _sequenceNo; }
            internal set { _sequenceNo = value; }
        }

        public string ControlText
        {
            // Returns an empty string when there is no base object or while Word is showing
            // placeholder text, so placeholder prompts never reach the data.
            get
            {
                if (BaseObject == null) return String.Empty;
                var returnValue = BaseObject.ShowingPlaceholderText ? string.Empty : _controlText;
                if (BaseObject.Type == WdContentControlType.wdContentControlDate &&
                    !string.IsNullOrEmpty(returnValue))
                {
                    // For date controls the text is first parsed exactly with the control's
                    // display format. If that fails, it is parsed leniently with that format as
                    // the short date pattern. If both fail, parseResult stays at
                    // DateTime.MinValue, so the output still has the same shape.
                    DateTime parseResult;
                    if (
                        !DateTime.TryParseExact(returnValue, BaseObject.DateDisplayFormat,
                            CultureInfo.InvariantCulture,
                            DateTimeStyles.AssumeLocal, out parseResult))
                    {
                        var dateFormat = _baseObject.DateDisplayFormat;
                        var dateTimeFormatInfo = new DateTimeFormatInfo { ShortDatePattern = dateFormat };
                        DateTime.TryParse(returnValue, dateTimeFormatInfo, DateTimeStyles.AssumeLocal,
                            out parseResult);
                    }
                    // Only the date part of the parsed value is kept; the time is always written
                    // as T00:00:00.
                    returnValue = parseResult.ToString("yyyy-MM-dd") + "T00:00:00";
                }


                return returnValue;
            }
        }

        public ContentControl BaseObject
        {
            get { return _baseObject; }
        }

        public bool IsDirty
        {
            get { return _isDirty; }
            set { _isDirty = value; }
        }

        public int ParentId { set; get; }

        public bool IsRichText
        {
            get { return _isRichText; }
            set { _isRichText = value; }
        }

        public string WordMl
        {
            get
            {
                try
                {

                    #region When ignore richtext case, wordml is empty

                    // BuildXml sets IgnoreRichText on every control it processes; when set, no
                    // markup is produced at all.
                    if (IgnoreRichText)
                    {
                        return string.Empty;
                    }

                    #endregion

                    #region Return wordml based on Wordml empty and placeholder value

                    // A cached value is reused without reading Word in most cases. For
                    // OfficeVersion 15 or above, any cached value is returned, even an empty one.
                    // Below 15, it is returned only when it is non-empty and the control shows
                    // real content; an empty cache with the placeholder shown stays empty; the two
                    // other combinations fall through to rebuild.
                    if (_wordMl != null)
                    {
                        if (OfficeVersion < 15)
                        {
                            // Word 2010 or earlier
                            if (_wordMl != string.Empty && !BaseObject.ShowingPlaceholderText)
                            {
                                return _wordMl;
                            }

                            // Checking for placeholder
                            if (_wordMl == string.Empty && BaseObject.ShowingPlaceholderText)
                            {
                                _wordMl = string.Empty;
                                return _wordMl;
                            }
                        }
                        else
                        {
                            // Word 2013 or later
                            return _wordMl;
                        }
                    }

                    #endregion

                    #region Get wordml from mapping, datatable

                    try
                    {
                        // When the control is XML-mapped, the mapped node's value is parsed as XML
                        // and its text content becomes the cache. Execution continues, so the data
                        // document or a fresh export can still replace it.
                        var mapping = BaseObject.XMLMapping;
                        if (mapping.IsMapped)
                        {
                            var wordMlInString = XElement.Parse(mapping.CustomXMLNode.NodeValue).Value;
                            _wordMl = wordMlInString;
                        }

                        #region Fetching Wordml from datatable

                        // DataXml is static, so this lookup reads the same document for every
                        // control. The control's Xpath is resolved with the root element's own
                        // prefix registered.
                        if (DataXml != null && !string.IsNullOrEmpty(Xpath) && WordMlExists)
                        {
                            var xmlnsManager = new XmlNamespaceManager(new NameTable());
                            if (DataXml.Root != null)
                            {
                                // If the root namespace has no prefix, GetPrefixOfNamespace gives
                                // null and AddNamespace throws; the catch below then logs it and
                                // the getter falls back to CreateWordMl.
                                var rootPrefix = DataXml.Root.GetPrefixOfNamespace(DataXml.Root.Name.Namespace);
                                xmlnsManager.AddNamespace(rootPrefix, DataXml.Root.Name.NamespaceName);
                            }
                            var xele = DataXml.XPathSelectElement(Xpath, xmlnsManager);
                            if (xele != null)
                            {
                                var docXmlValue = xele.Value;
                                // An empty value in the data document is replaced by a fresh
                                // export of the control.
                                if (string.IsNullOrEmpty(docXmlValue))
                                {
                                    docXmlValue = CreateWordMl();
                                }
                                // A stored value starting with an html tag is not taken as
                                // WordprocessingML unless the placeholder is showing; such values
                                // fall through to CreateWordMl at the end of the getter.
                                if ((!docXmlValue.StartsWith("<html") && !docXmlValue.StartsWith("<HTML")) || ShowingPlaceHolder)
                                {
                                    // V.IMP: Modify wordml if Table exists after extra paragraph, It may cause of Corrupt file, hence this changes
                                    if (XmlUtility.IsTableExistInLastParagraph(docXmlValue))
                                    {
                                        docXmlValue = XmlUtility.InsertExtraPara(docXmlValue);
                                    }
                                    _wordMl = docXmlValue;
                                    return _wordMl;
                                }
                            }
                        }

                        #endregion
                    }
                    catch (Exception ex)
                    {
                        // Any failure in the mapping or data lookup is logged, and the getter
                        // still answers by exporting the control.
                        LoggingHelper.LogException(GetType(), ex);
                    }

                    #endregion

                    return CreateWordMl();
                }
                catch (AccessViolationException e)
                {
                    // An access violation raised through the Word interop calls yields an empty
                    // string instead of propagating.
                    return string.Empty;
                }
            }
            // The setter writes the cache directly, so on Office 15 or later the next read returns
            // exactly this value.
            set { _wordMl = value; }
        }

        public string CreateWordMl()
        {
            // V.IMP
            if (ResourceReaderUtility.ReadBooleanFromConfiguration(ConfigurationValues.QuarkWordMLPublish))
            {
                var wordml = OnWordMlGetter(BaseObject.ID);
                if (!IsTabularControl)
                {
                    wordml = XmlUtility.HandleThemeFonts(wordml);
                }
                _wordMl = wordml;
                return wordml;
            }
            // V.IMP: Return empty wordml if control is empty
            if (_baseObject.ShowingPlaceholderText) return string.Empty;

            #region NULL as tband is out of the loop.

            // Temporary paragraph appended after the control's last paragraph before export; it is
            // deleted again afterwards if it is still empty.
            Paragraph tBand = null;

            #region V.IMP: Extra Para checking in RichText Case
            //V.IMP: This is required to avoid a level from header to others.
            //we need to get paragraph when it's rich text and table or balloon/callout
            //RichText Case below loop is useful to get extra para at last, if and only if
            //BaseObject.Range.Paragraphs.Last contains Table/Callout
            if (IsRichText)
            {
                var paras = BaseObject.Range.Paragraphs;
                // At most one paragraph is added, because both branches break out of the loop once
                // they add one.
                foreach (Paragraph para in paras)
                {
                    if (para.Range.Tables.Count > 0)
                    {
                        var textTable = para.Range.Tables.Cast<Table>().ToList();
                        var tableRng = textTable.ToList().FirstOrDefault();
                        // A paragraph counts only when its first table starts after the
                        // paragraph's own start; paragraphs that begin at or inside the table are
                        // skipped.
                        if (tableRng == null || para.Range.Start >= tableRng.Range.Start)
                        {
                            continue;
                        }
                        var lastOnParas = paras.Last;
                        if (lastOnParas == null)
                        {
                            continue;
                        }
                        var lastParagraphs = lastOnParas.Range.Paragraphs;
                        object m = Type.Missing;
                        // Paragraphs.Add with a missing argument appends a new paragraph after the
                        // last paragraph's range. This changes the live document until the cleanup
                        // after export.
                        tBand = lastParagraphs.Add(ref m);
                        break;
                    }
                    //Checking for callout/balloon(white space as dummy para!)
                    if (para.Range.InlineShapes.Count > 0)
                    {
                        var lastParagraph = paras.Last;
                        if (lastParagraph != null)
                        {
                            Paragraphs callOutBallonParas = lastParagraph.Range.Paragraphs;
                            object m = Type.Missing;
                            tBand = callOutBallonParas.Add(ref m);
                            break;
                        }
                    }

                }
            }
            #endregion

            #endregion

            var oRng = _baseObject.Range;
            string wordMl;
            // Special case: a single paragraph with exactly one inline shape whose text is "/"
            // (optionally followed by a paragraph mark). It is exported from one character before
            // the range start through the document's WordOpenXML, so that preceding character is
            // included.
            if (oRng.Paragraphs.Count == 1 && oRng.InlineShapes.Count == 1)
            {
                if (oRng.Text == "/" || oRng.Text == "/\r")
                {
                    var start = oRng.Start - 1;
                    var end = oRng.End;
                    wordMl = oRng.Document.Range(start, end).WordOpenXML;
                }
                else
                {
                    wordMl = DocumentUtility.GetRangeOpenXml(oRng);
                }
            }
            else
            {
                wordMl = DocumentUtility.GetRangeOpenXml(oRng);
            }

            // The range COM object is released once the export is done; the temporary paragraph is
            // still reached through its own tBand reference.
            if (System.Runtime.InteropServices.Marshal.IsComObject(oRng)) System.Runtime.InteropServices.Marshal.ReleaseComObject(oRng);

            // The added paragraph is removed only if it still holds nothing but a paragraph mark,
            // so content placed into it is kept.
            if (tBand != null && tBand.Range.Text == "\r")
            {
                var tRng = tBand.Range;
                object m = Type.Missing;
                object n = Type.Missing;
                tRng.Delete(ref m, ref n);
            }

            // Every export goes through InsertExtraPara, unlike the data-document path in the
            // WordMl getter, which applies it only when a table sits in the last paragraph.
            wordMl = XmlUtility.InsertExtraPara(wordMl);
            if (!IsTabularControl)
            {
                wordMl = XmlUtility.HandleThemeFonts(wordMl);
            }
            _wordMl = wordMl;
            return wordMl;
        }

        /// <summary>
        /// XPath of this control's value inside DataXml, evaluated by the WordMl getter.
        /// </summary>
        public string Xpath { set; get; }

        public bool WordMlExists
        {
            get { return _wordMlExists; }
            set { _wordMlExists = value; }
        }

        public string Html
        {
            get
            {
                try
                {

                    var html = string.Empty;
                    // V.IMP: Return empty html if control is empty
                    if (_baseObject.ShowingPlaceholderText) return string.Empty;

                    var inlineShapes = _baseObject.Range.InlineShapes;
                    var isSpeciaShapeExist = false;
                    // SmartArt, charts and diagrams are detected here because for them Word's own
                    // clipboard HTML is also collected and later compared with the converted HTML.
                    foreach (InlineShape inlineShape in inlineShapes)
                    {
                        if (inlineShape.Type == WdInlineShapeType.wdInlineShapeSmartArt ||
                            inlineShape.Type == WdInlineShapeType.wdInlineShapeChart ||
                            inlineShape.Type == WdInlineShapeType.wdInlineShapeDiagram)
                        {
                            isSpeciaShapeExist = true;
                            break;
                        }
                    }
                    if (isSpeciaShapeExist)
                    {
                        try
                        {
                            // The clipboard is overwritten here and again by Copy; a failure to
                            // set the text is ignored.
                            Clipboard.SetText(WordMl);
                        }
                        catch { }
                        _baseObject.Copy();

                        var replacement = Clipboard.GetData(DataFormats.Html) as string;

                        if (replacement != null)
                        {
                            // The first six lines of the clipboard HTML text are discarded. The
                            // rest is modified, its paragraph styles are checked against the range
                            // font, and the Word markup is cleaned.
                            var sr = new StringReader(replacement);
                            sr.ReadLine();
                            sr.ReadLine();
                            sr.ReadLine();
                            sr.ReadLine();
                            sr.ReadLine();
                            sr.ReadLine();
                            replacement = sr.ReadToEnd();
                            var modHtml = HtmlUtility.ModifiedHtml(replacement);
                            string fontName = null;
                            try
                            {
                                // Reading the font name can throw; the name then stays null for
                                // CheckParagraphStyles.
                                fontName = _baseObject.Range.Font.Name;
                            }
                            catch
                            {
                            }

                            html = HtmlUtility.CleanWordHtml(DocumentUtility.CheckParagraphStyles(modHtml, fontName));
                        }

                        LoggingHelper.Log(GetType(), "Html is null for " + _xsdElement.ComplexType.Name + ":" + _xsdElement.Name);
                    }

                    #region Avoid Table in Table (Word Table Unstable behaviour)

                    foreach (Table tab in _baseObject.Range.Tables)
                    {
                        var borders = tab.Borders;
                        var outsideLineStyle = borders.OutsideLineStyle;
                        if (borders.InsideLineStyle == WdLineStyle.wdLineStyleNone)
                        {
                            borders.InsideLineStyle = WdLineStyle.wdLineStyleNone;
                        }

                        if (outsideLineStyle == WdLineStyle.wdLineStyleNone)
                        {
                            borders.OutsideLineStyle = WdLineStyle.wdLineStyleNone;
                        }
                    }

                    #endregion

                    #region Remove extra Tab in center aligned content

                    // Assigning WordMl stores the tab-stripped markup in the cache, so every later
                    // read of WordMl in this getter sees that version.
                    WordMl = XmlUtility.RemoveSymbolTabsInWordMl(WordMl);

                    #endregion

                    #region Find HighLighted color

                    // Shading fills are turned into highlight elements and the trailing paragraph
                    // is removed before the markup is converted.
                    var tempXml = XmlUtility.RemoveExtraParagraph(FindHighlightedText(WordMl));

                    #endregion

                    // Hyperlinks are collected before the image and border rewrites, so that
                    // ModifiedHyperlinksInHTML can apply them to the converted HTML.
                    var dictHyperLinks = XmlUtility.FindHyperlinksInWordMl(tempXml);
                    var modifiedWordMl =
                        HtmlUtility.HandleEmptyParagraphFonts(
                            XmlUtility.HandleImageInComments(
                                XmlUtility.SetBorderValuesInTable(
                                    XmlUtility.FindImageHyperlinksInWordMl(tempXml))));


                    //Get Html
                    var htmCode = XmlUtility.OpenXmlConvertIntoHtml(modifiedWordMl);
                    //V.IMP: Handle Table issues while publish generation
                    htmCode = XmlUtility.HandleTableIssuesFoPublishing(modifiedWordMl, htmCode);

                    // To extract only html tag
                    var html1 = HtmlUtility.ExtractHtmlTag(htmCode);


                    // WMF images are taken from the cached WordMl, not from tempXml, and are
                    // passed as base64 strings to the HTML image rewrite.
                    var dictEncodedImages = XmlUtility.Base64StringOfWmfImagesInWordMl(WordMl);

                    // The clipboard result in html, which stays empty unless a special shape was
                    // found, is compared with the converted HTML. After that, empty paragraphs and
                    // outline list indentation are adjusted.
                    var ret = HtmlUtility.AdjustOutlineListFomatIndentation(
                        HtmlUtility.ModifyEmptyParagraph(
                            HtmlUtility.HtmlComparision(
                                HtmlUtility.ModifiedHyperlinksInHTML(
                                    HtmlUtility.ModifiedHtmlForWmfImages(html1, dictEncodedImages), dictHyperLinks),
                                html), false));

                    // Styles are validated against the active document's page width.
                    var pageWidth = BaseObject.Application.ActiveDocument.PageSetup.PageWidth;
                    return HtmlUtility.HtmlStylesValidation(ret, pageWidth);
                }
                catch (Exception ex)
                {
                    // Failures are logged and the property answers with an empty string. The
                    // second, bare catch covers throws that do not derive from Exception.
                    LoggingHelper.LogException(GetType(), ex);
                }
                catch
                {
                    LoggingHelper.LogError(GetType(), "COM exception occured while getting clipboard data");
                }
                return string.Empty;
            }
        }

        public bool UseHtmlForRichText { get; set; }

        public int OfficeVersion { get; set; }
        /// <summary>
        /// Unlike ControlText's other checks and the Html getter, this property tolerates a missing
        /// base object.
        /// </summary>
        public bool ShowingPlaceHolder { get { return _baseObject != null && _baseObject.ShowingPlaceholderText; } }

        public bool IgnoreRichText { set; get; }
        public bool IsMlEmpty { get; set; }

        /// <summary>
        /// Static: one data document is shared by every instance, and it must be set before WordMl
        /// lookups can use it.
        /// </summary>
        public static XDocument DataXml { get; set; }
        /// <summary>
        /// GetControlValues treats null as true.
        /// </summary>
        public bool? IsTabularHtml { get; set; }

        /// <summary>
        /// To identify the control having Tabular fields.
        /// </summary>
        public bool IsTabularControl { get; set; }

        /// <summary>
        /// V.IMP: Identify whether content control is Read-Only 
        /// or not
        /// </summary>
        public bool IsReadOnly { get; set; }

        #region Private

        /// <summary>
        /// To find HighLighted color and change into <![w:highlight w:val="Yellow"></w:highlight]>
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        private string FindHighlightedText(string xml)
        {
            try
            {
                // Empty or null input gives an empty string.
                if (string.IsNullOrEmpty(xml)) return string.Empty;
                var doc = new XmlDocument();
                doc.LoadXml(xml);
                var nsManager = new XmlNamespaceManager(doc.NameTable);
                nsManager.AddNamespace("pkg", "http://schemas.microsoft.com/office/2006/xmlPackage");
                nsManager.AddNamespace("w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");

                var nodes = doc.GetElementsByTagName("w:shd");

                // Without any w:shd element, the input is returned unchanged instead of being
                // re-serialised.
                if (nodes == null || nodes.Count <= 0) return xml;
                // The node list is copied first because GetElementsByTagName is live, and each
                // shading element is removed while iterating.
                foreach (XmlNode node in nodes.Cast<XmlNode>().ToList())
                {
                    // Shading on table cells and tables is left alone; shading under any other
                    // parent is replaced.
                    if (node.ParentNode == null || node.ParentNode.LocalName == "tcPr" || node.ParentNode.LocalName == "tblPr")
                    {
                        continue;
                    }
                    try
                    {
                        if (node.Attributes == null) continue;

                        var namespaceUri = node.NamespaceURI;
                        var attribute = node.Attributes["w:fill"];
                        if (attribute == null) continue;
                        //w:fill="fdeada"
                        var highlightedText = HtmlUtility.GetColorFromColorCode(attribute.InnerText);
                        const string nodeName = "highlight";
                        var childNode = doc.CreateNode(XmlNodeType.Element, "w", nodeName, namespaceUri);
                        var valueAttribute = doc.CreateAttribute("w", "val", namespaceUri);
                        valueAttribute.Value = highlightedText;

                        if (childNode.Attributes != null) childNode.Attributes.Append(valueAttribute);
                        node.ParentNode.AppendChild(childNode);
                        node.ParentNode.RemoveChild(node);

                    }
                    catch (Exception ex)
                    {
                        var msg = ex.Message;
                    }
                }
                // On success the re-serialised document is returned; if the markup cannot be
                // loaded, the failure is logged and the original string is returned.
                return doc.OuterXml;
            }
            catch (Exception e)
            {
                LoggingHelper.LogException(GetType(), e);
            }
            return xml;
        }

        #endregion


        public Dictionary<int, List<CellData>> GetControlValues()
        {
            var timer = LoggingHelper.LogOperationStart(GetType(), "GetControlValues");

            try
            {
                //This part get the Tabular Fields Columns that was created with value defined explicitly.
                Dictionary<string, string> tabularColumns = Element.Type.TabularFieldColumns;
                // A type with no tabular columns yields null, as does any exception below.
                if (tabularColumns == null) return null;

                // Columns are numbered from 1 in the dictionary's enumeration order; keys Name,
                // Qty and Price map to 1, 2 and 3.
                List<string> mkeyList = tabularColumns.Select(tfc => tfc.Key).ToList();
                var dictColumns = new Dictionary<int, string>();
                foreach (string key in mkeyList)
                {
                    //To give first column index as 1.
                    int index = mkeyList.IndexOf(key) + 1;
                    dictColumns.Add(index, key);
                }
                //V.IMP: Handle data values if tabular userfield in hosted controls.
                bool isTabularHtml = IsTabularHtml ?? true;
                // Cells are parsed from WordMl, so this call goes through the WordMl getter and
                // may export the control from Word.
                var xmlData = XmlUtility.GetCellDataContainerUsingWordMl(WordMl, dictColumns, isTabularHtml);
                return xmlData.DictionaryCellData;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            LoggingHelper.LogOperationEnd(GetType(), timer, "GetControlValues");
            return null;
        }
    }
}
