/*
 * Converts WordprocessingML packages to flat package XML strings and post-processes that WordML:
 * it strips section properties, drops a trailing empty paragraph, turns "none" cell borders into
 * "nil", copies table indents into HTML table margins and writes explicit font names where theme
 * fonts are referenced. It also judges whether test-step fields (Action and ExpectedResult) are
 * empty, and whether numbering should restart for content that has headings or tables. The two
 * document-producing entry points build or parse a document, optionally run DoNumberingProcessing,
 * and then serialize through GetOpenXmlUsingDocument. IsWorkItemEmpty recurses through
 * AreAllFieldsEmpty, which hands CDATA fields to ValidateSteps. Most methods catch every exception
 * and fall back to an empty string, the input text or false, logging only in some cases.
 */
using System;
using System.Collections.Generic;
using System.IO.Packaging;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using NotesFor.HtmlToOpenXml;

// Disabling warning - "Warning AD0001 analyzer exception was thrown"
#pragma warning disable

namespace EVLENO.Utility
{
    public static partial class XmlUtility
    {
        /// <summary>
        /// Serializes the whole document by passing it to the converter's OpcToFlatOpc and turning
        /// the result into a string. Any exception, including one thrown while the converter is
        /// constructed, yields an empty string and is not logged.
        /// </summary>
        public static string GetOpenXmlUsingDocument(WordprocessingDocument document, int officeVersion)
        {
            try
            {
                var converter = new HtmlConverter(document.MainDocumentPart);
                var flatProcessingXml = converter.OpcToFlatOpc(document);
                return flatProcessingXml.ToString();
            }
            catch (Exception ex)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Builds a document from the HTML through GetDocumentForRichUsingHtml, forwarding every
        /// option, and returns its serialized form. Serialization happens inside the using block
        /// because the document is disposed when the block ends.
        /// </summary>
        public static string HandleAndConvertTabularHtmlToWordMl(string modifiedHtml, string controlValue, Dictionary<string, string> tabularFieldColumns, System.Reflection.Assembly executingAssembly, int officeVersion, string resourcePath, bool? isTabularHtml, bool isRefreshing, int? numIdForNumbering = null, float pageWidth = 0, float containerWidth = 0, bool isPublish = false)
        {
            using (var document = GetDocumentForRichUsingHtml(modifiedHtml, controlValue, tabularFieldColumns, executingAssembly, isRefreshing, resourcePath, isTabularHtml, numIdForNumbering, pageWidth, containerWidth, isPublish))
            {
                // Numbering is processed only for non-tabular content, meaning the column map is
                // null or empty; tabular content is serialized without it.
                if (tabularFieldColumns == null || tabularFieldColumns.Count == 0)
                {
                    DoNumberingProcessing(document, isRefreshing, numIdForNumbering);
                }

                return GetOpenXmlUsingDocument(document, officeVersion);
            }
        }

        /// <summary>
        /// Parses package WordML, removes every section-properties element anywhere in the body and
        /// returns only the body's outer XML. On any failure the exception is logged and an empty
        /// string is returned.
        /// </summary>
        public static string GetBodyElementMl(string wordOpenXML)
        {
            try
            {
                using (var document = GetDocumentByPackageML(wordOpenXML))
                {
                    Body content = document.MainDocumentPart.Document.Body;

                    // ToList takes a snapshot first, so removing elements does not alter the tree
                    // while Descendants is still being enumerated.
                    content.Descendants<SectionProperties>().ToList().ForEach(sp => { sp.Remove(); });

                    return content.OuterXml;
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(XmlUtility), ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns true when the step XML counts as empty. A null or empty value returns true.
        /// Otherwise there must be exactly one Action and one ExpectedResult element; each
        /// element's text holds at most one p...p block and nothing outside it, and every first
        /// span inside a non-empty paragraph is empty. Example: Action text
        /// "&lt;p&gt;&lt;span&gt;&lt;/span&gt;&lt;/p&gt;" with an empty ExpectedResult gives one
        /// recorded "empty" flag and no content, so the result is true. Parse errors and other
        /// exceptions are logged and give false.
        /// </summary>
        public static bool ValidateSteps(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return true;
            }

            try
            {
                // The wrapper root lets a fragment with several top-level elements, such as an
                // Action followed by an ExpectedResult, parse as one document.
                value = "<Root>" + value + "</Root>";
                var xDocument = XDocument.Parse(value);

                // Groups all descendants by local name only, so elements in any namespace count
                // toward the Action and ExpectedResult checks.
                var descendants = xDocument.Descendants().GroupBy(e => e.Name.LocalName);

                var actionResultsEmptyList = new List<bool>();
                var expectedResultsEmptyList = new List<bool>();
                var actionElement = descendants.FirstOrDefault(grp => grp.Key == "Action");
                var expectedResultsElement = descendants.FirstOrDefault(grp => grp.Key == "ExpectedResult");

                // Either element missing means the value is not a valid step, so false.
                if (actionElement == null || expectedResultsElement == null)
                {
                    return false;
                }

                // A repeated Action or ExpectedResult also makes the value invalid.
                if (actionElement.Count() > 1 || expectedResultsElement.Count() > 1)
                {
                    return false;
                }

                var xElement = actionElement.FirstOrDefault();

                if (xElement != null)
                {
                    // The pattern runs on the element's text value, so the paragraph markup must
                    // be present as text (escaped or CDATA) rather than as child elements. The
                    // lazy, single-line match counts each p...p pair separately, even across line
                    // breaks.
                    var actionPMatches = Regex.Matches(xElement.Value, "<p[^>]*>(.*?)<\\/p>", RegexOptions.IgnoreCase | RegexOptions.Singleline);

                    // Two or more paragraphs mean the field has content, so false.
                    if (actionPMatches.Count > 1)
                    {
                        return false;
                    }

                    Match actionPMatch = null;
                    var actionPMatchValue = string.Empty;
                    if (actionPMatches.Count != 0)
                    {
                        actionPMatch = actionPMatches[0];
                        actionPMatchValue = actionPMatch.Value;
                    }

                    // Fails when the text has anything besides the paragraph. When there is no
                    // paragraph, the search string is empty; for non-empty text, string.Replace
                    // then throws ArgumentException, and the catch below returns false.
                    if (!ContainsOtherString(xElement.Value, actionPMatchValue))
                    {
                        return false;
                    }

                    // Only a paragraph with something between its tags is examined further; an
                    // empty p tag pair adds no flag.
                    if (actionPMatch != null && actionPMatch.Groups.Count == 2 && !string.IsNullOrEmpty(actionPMatch.Groups[1].Value))
                    {
                        // Only the first span in the paragraph is considered.
                        var actionSpanMatch = Regex.Match(actionPMatch.Value, "<span[^>]*>(.*?)<\\/span>", RegexOptions.IgnoreCase | RegexOptions.Singleline);

                        if (actionSpanMatch.Success)
                        {
                            if (actionSpanMatch.Groups.Count == 2)
                            {
                                // Records true when the span's content is empty; whitespace-only
                                // content counts as not empty.
                                actionResultsEmptyList.Add(string.IsNullOrEmpty(actionSpanMatch.Groups[1].Value) && string.IsNullOrWhiteSpace(actionSpanMatch.Groups[1].Value));
                            }
                        }
                        else if (!string.IsNullOrEmpty(actionPMatch.Value))
                        {
                            // A paragraph with content but no span is treated as non-empty, so
                            // false.
                            return false;
                        }
                    }
                }

                var xElement1 = expectedResultsElement.FirstOrDefault();
                if (xElement1 != null)
                {
                    // Same checks as for Action: at most one paragraph and no text outside it.
                    var expectedResultPMatches = Regex.Matches(xElement1.Value, "<p[^>]*>(.*?)<\\/p>", RegexOptions.IgnoreCase | RegexOptions.Singleline);

                    if (expectedResultPMatches.Count > 1)
                    {
                        return false;
                    }

                    Match expectedResultPMatch = null;
                    var expectedResultPMatchValue = string.Empty;
                    if (expectedResultPMatches.Count != 0)
                    {
                        expectedResultPMatch = expectedResultPMatches[0];
                        expectedResultPMatchValue = expectedResultPMatch.Value;
                    }

                    if (!ContainsOtherString(xElement1.Value, expectedResultPMatchValue))
                    {
                        return false;
                    }

                    if (expectedResultPMatch != null && expectedResultPMatch.Groups.Count == 2 && !string.IsNullOrEmpty(expectedResultPMatch.Groups[1].Value))
                    {
                        var actionSpanMatch = Regex.Match(expectedResultPMatch.Value, "<span[^>]*>(.*?)<\\/span>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                        {
                            if (actionSpanMatch.Success)
                            {
                                if (actionSpanMatch.Groups.Count == 2)
                                {
                                    // Records whether the first span's content is empty;
                                    // whitespace counts as content here too.
                                    expectedResultsEmptyList.Add(string.IsNullOrEmpty(actionSpanMatch.Groups[1].Value));
                                }
                            }
                            else if (!string.IsNullOrEmpty(expectedResultPMatch.Value))
                            {
                                return false;
                            }
                        }
                    }
                }

                // Each flag is true when at least one recorded span had content. An empty list
                // leaves its flag false.
                var isActionResultListEmpty = actionResultsEmptyList.Contains(false);
                var isExpectedResultListEmpty = expectedResultsEmptyList.Contains(false);

                // True only when no recorded span in either field had content.
                return !isActionResultListEmpty && !isExpectedResultListEmpty;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(XmlUtility), ex);
            }

            // Reached only after an exception.
            return false;
        }

        /// <summary>
        /// Returns true when the parent is null or empty, or when removing every occurrence of str
        /// leaves nothing. Example: ("&lt;p&gt;x&lt;/p&gt;", "&lt;p&gt;x&lt;/p&gt;") gives true,
        /// while ("a&lt;p&gt;x&lt;/p&gt;", "&lt;p&gt;x&lt;/p&gt;") leaves "a" and gives false.
        /// </summary>
        private static bool ContainsOtherString(string parentString, string str)
        {
            if (string.IsNullOrEmpty(parentString))
            {
                return true;
            }

            var pAndItsValue = parentString.Replace(str, string.Empty);

            if (!string.IsNullOrEmpty(pAndItsValue))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies each WordML table's indentation into the matching HTML table tag as a margin-left
        /// style, matching by position: the n-th w:tbl in document order pairs with the n-th table
        /// tag in the HTML. If every HTML table tag already mentions margin-left, the HTML is
        /// returned unchanged. Exceptions are logged, and the HTML is returned with any edits made
        /// before the failure.
        /// </summary>
        public static string HandleTableIssuesFoPublishing(string wordMl, string html)
        {
            try
            {
                const RegexOptions RegexOpts = RegexOptions.IgnoreCase | RegexOptions.Singleline;

                // Matches a plain table opening tag or one that has attributes, but not tags whose
                // name only starts with "table".
                var tableInMatches = Regex.Matches(html, "<table(>|\\s+[^>]*>)", RegexOpts);
                // Used only to tell whether any table tag still lacks a margin.
                var tableInHtml = tableInMatches.Cast<Match>().Where(match => !match.Value.Contains("margin-left")).ToList();

                if (tableInHtml.Count == 0)
                {
                    return html;
                }

                var xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(wordMl);
                const string XmlNamespaceUri = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
                var nsManager = new XmlNamespaceManager(xmlDoc.NameTable);
                nsManager.AddNamespace("pkg", "http://schemas.microsoft.com/office/2006/xmlPackage");
                nsManager.AddNamespace("w", XmlNamespaceUri);
                nsManager.AddNamespace("a", "http://schemas.openxmlformats.org/drawingml/2006/main");
                nsManager.AddNamespace("wp", "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing");

                var xmlNodeList = xmlDoc.SelectNodes("//w:tbl", nsManager);
                // Starts at -1 so the first increment aligns the first w:tbl with the first HTML
                // match at index 0.
                int index = -1;

                if (xmlNodeList != null)
                {
                    foreach (XmlNode tableNode in xmlNodeList)
                    {
                        index++;
                        // A table with no children gets no margin but still uses up an index,
                        // which keeps the pairing positional.
                        if (tableNode.HasChildNodes)
                        {
                            var tblIndNode = tableNode.SelectSingleNode("./w:tblPr/w:tblInd", nsManager);
                            // Without a tblInd element the indent defaults to zero twips, which
                            // becomes "0pt".
                            string wValue = "0.0";
                            string typeValue = "dxa";
                            if (tblIndNode != null && tblIndNode.Attributes != null)
                            {
                                // The attributes are looked up by qualified name, so they are
                                // found only under the "w" prefix. A missing attribute makes Value
                                // throw, and the catch ends all further processing.
                                wValue = tblIndNode.Attributes["w:w"].Value;
                                typeValue = tblIndNode.Attributes["w:type"].Value;
                            }

                            // WordML tables beyond the number of HTML table tags are skipped.
                            if (tableInMatches.Count > index)
                            {
                                // Captures the tag text after "<" that contains a quoted style
                                // attribute; group 2 is the style attribute itself. Tags without a
                                // style attribute are left alone.
                                var styleMatches = Regex.Matches(tableInMatches[index].Value, "(?<=<)([^/>]+)(\\sstyle=['\"][^'\"]+?['\"])([^/>]*)(?=/?>|\\s)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                                if (styleMatches.Count > 0)
                                {
                                    // Example: for the tag text table style="width:100%", group 2
                                    // starts at offset 5 with length 19, so styleValueEnd is 23,
                                    // the closing quote. The value lacks a trailing ";", so one is
                                    // added before "margin-left".
                                    string styleString = styleMatches[0].Value;
                                    // The new declaration goes at the end of the style value,
                                    // before its closing quote, after a ';' when the value lacks one.
                                    int styleValueEnd = styleMatches[0].Groups[2].Index - styleMatches[0].Index + styleMatches[0].Groups[2].Length - 1;
                                    string separator = styleString.Substring(0, styleValueEnd).TrimEnd().EndsWith(";") ? string.Empty : ";";

                                    var indentaionValue = Convert.ToDouble(wValue, CultureUs);
                                    // dxa is twentieths of a point, so 720 dxa becomes 36 and the
                                    // unit becomes pt, giving "margin-left:36pt". Any other type
                                    // string is appended unchanged as the CSS unit.
                                    if (typeValue == "dxa")
                                    {
                                        // for dxa type margins to apply correctly
                                        indentaionValue = indentaionValue / 20;
                                        typeValue = "pt";
                                    }

                                    string indentation = Convert.ToString(indentaionValue, CultureUs) + typeValue;

                                    string newTableStyleString = styleString.Insert(styleValueEnd, string.Format("{0}{1}{2}", separator, "margin-left:", indentation));
                                    // Replaces the first place this exact style text appears
                                    // anywhere in the HTML, which may be an earlier tag with the
                                    // same text.
                                    html = ReplaceFirst(html, styleString, newTableStyleString);
                                    // The HTML changed, so the matches are rebuilt. The number of
                                    // table tags stays the same, so positions still line up with
                                    // index.
                                    tableInMatches = Regex.Matches(html, "<table(>|\\s+[^>]*>)", RegexOpts);
                                    tableInHtml = tableInMatches.Cast<Match>().Where(match => !match.Value.Contains("margin-left")).ToList();
                                    // Stops early once every table tag carries a margin.
                                    if (tableInHtml.Count == 0)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(XmlUtility), ex);
            }

            return html;
        }

        /// <summary>
        /// Replaces only the first occurrence of search; if it is absent, the text comes back
        /// unchanged. Example: ("a-b-b", "b", "c") gives "a-c-b".
        /// </summary>
        private static string ReplaceFirst(string text, string search, string replace)
        {
            int pos = text.IndexOf(search);
            if (pos < 0)
            {
                return text;
            }

            return text.Substring(0, pos) + replace + text.Substring(pos + search.Length);
        }

        /// <summary>
        /// Parses package WordML and reports through isTableRepeatable whether a table appears
        /// anywhere in the body. Numbering is processed with the supplied id only when
        /// ShouldRestartNumbering says so, and the document is then serialized.
        /// </summary>
        public static string DoNumberingProcessingForSmartPart(string wordML, int officeVersion, int uniqueCodeForNumId, out bool isTableRepeatable)
        {
            // For figuring out table components
            var document = GetDocumentByPackageML(wordML);
            // One snapshot of all body descendants serves both the table test and the numbering
            // decision.
            var cloneElements = document.MainDocumentPart.Document.Body.Descendants().ToList();
            isTableRepeatable = cloneElements.Any(e => e is Table);
            if (ShouldRestartNumbering(cloneElements))
            {
                DoNumberingProcessing(document, true, uniqueCodeForNumId);
            }

            // Converting to xml
            return GetOpenXmlUsingDocument(document, officeVersion);
        }

        /// <summary>
        /// Returns true as soon as an element is a Table, or as soon as an element's first
        /// paragraph-style descendant has a value starting with the current culture's resource text
        /// for "Heading" or "Headline". Because every descendant is in the input, deeper style ids
        /// are still reached through their own entries. An exception is logged and leaves the
        /// result false.
        /// </summary>
        public static bool ShouldRestartNumbering(IEnumerable<OpenXmlElement> cloneElements)
        {
            bool shouldGenerateUniqueId = false;
            try
            {
                foreach (var element in cloneElements)
                {
                    var paragraphStyle = element.Descendants<ParagraphStyleId>().FirstOrDefault();
                    if (paragraphStyle != null)
                    {
                        var headingStyleName = ResourceReaderUtility.GetCurrentCultureValue("Heading");
                        var headlineStyleName = ResourceReaderUtility.GetCurrentCultureValue("Headline");
                        // StartsWith here is a culture-sensitive prefix test; a style id such as
                        // one with a trailing level number still matches its prefix.
                        if (paragraphStyle.Val.Value.StartsWith(headingStyleName) || paragraphStyle.Val.Value.StartsWith(headlineStyleName))
                        {
                            shouldGenerateUniqueId = true;
                            break;
                        }
                    }

                    if (element is Table)
                    {
                        // if there is table in the smartpart then we should restart the numbering. 
                        // to handle the issue of list in tables
                        shouldGenerateUniqueId = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(XmlUtility), ex);
            }

            return shouldGenerateUniqueId;
        }

        /// <summary>
        /// For every w:tbl, changes each table-cell border whose w:val is "none" (in any case) to
        /// "nil", then substitutes the table's new XML text for its old text in the WordML string.
        /// A failure at any point is swallowed, and the string is returned with the substitutions
        /// made so far.
        /// </summary>
        public static string SetBorderValuesInTable(string updatedWordml)
        {
            try
            {
                var xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(updatedWordml);
                var nsManager = new XmlNamespaceManager(xmlDoc.NameTable);
                nsManager.AddNamespace("pkg", "http://schemas.microsoft.com/office/2006/xmlPackage");
                nsManager.AddNamespace("w", XmlNamespaceUri);
                nsManager.AddNamespace("a", "http://schemas.openxmlformats.org/drawingml/2006/main");
                nsManager.AddNamespace("wp", "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing");

                var tableNodes = xmlDoc.SelectNodes("//w:tbl", nsManager);
                if (tableNodes != null && tableNodes.Count > 0)
                {
                    foreach (XmlNode table in tableNodes)
                    {
                        var oldTableXml = table.OuterXml;
                        // The opening tag's attributes are removed from the search text, so it
                        // only matches source tables written as a plain w:tbl tag followed by
                        // identical content; when nothing matches, the Replace below changes
                        // nothing.
                        var tablePropertiesMatch = Regex.Match(oldTableXml, "<w:tbl(\\s+[^>]*>)");
                        if (tablePropertiesMatch.Success)
                        {
                            oldTableXml = oldTableXml.Replace(tablePropertiesMatch.Value, "<w:tbl>");
                        }

                        var tcBordersNodes = table.SelectNodes(".//w:tcBorders", nsManager);
                        if (tcBordersNodes != null && tcBordersNodes.Count > 0)
                        {
                            foreach (var tcBorderNode in tcBordersNodes)
                            {
                                var tcBorderChildNodes = ((XmlNode)tcBorderNode).ChildNodes;
                                if (tcBorderChildNodes.Count > 0)
                                {
                                    foreach (XmlNode tcBorderChildNode in tcBorderChildNodes)
                                    {
                                        // Looks up w:val by qualified name; a border child without
                                        // it makes Value throw, which ends processing through the
                                        // empty catch.
                                        if (tcBorderChildNode.Attributes != null && tcBorderChildNode.Attributes["w:val"].Value.ToLower() == "none")
                                        {
                                            tcBorderChildNode.Attributes["w:val"].Value = "nil";
                                        }
                                    }
                                }
                            }
                        }

                        var newTableXml = table.OuterXml;

                        // Replaces every identical occurrence of the old table text, not only the
                        // one at this table's position.
                        updatedWordml = updatedWordml.Replace(oldTableXml, newTableXml);
                    }
                }
            }
            catch (Exception ex)
            {
            }

            return updatedWordml;
        }

        /// <summary>
        /// Determines if all 2nd level elements in an element are empty. Effectively checks if root element is empty.
        /// </summary>
        /// <param name="workItemDocNode">Element to check if it is empty.</param>
        /// <returns>True if the workItemDocNode is empty, else false.</returns>
        public static bool IsWorkItemEmpty(this XElement workItemDocNode)
        {
            // An element with no child elements counts as empty, because TrueForAll on an empty
            // list returns true.
            return workItemDocNode.Elements().ToList().TrueForAll(AreAllFieldsEmpty);
        }

        /// <summary>
        /// Checks if element IsFieldEmpty. An element is empty if it doesn't have any value.
        /// If element has CDATA, it is considered empty if CDATA doesn't contains Steps element with empty ExpectedResults element
        /// </summary>
        /// <param name="element">XML element to check</param>
        /// <returns>True if it is empty, else false</returns>
        private static bool AreAllFieldsEmpty(XElement element)
        {
            // Empty when the element has no child elements and no text.
            bool returnVal = !element.HasElements && string.IsNullOrEmpty(element.Value);
            // A container whose first node is not CDATA is empty when all of its own children are
            // empty, checked recursively.
            returnVal = returnVal || (element.HasElements && element.FirstNode.NodeType != XmlNodeType.CDATA && IsWorkItemEmpty(element));
            // A CDATA-first field is empty when ValidateSteps accepts its text. CDATA that does
            // not hold the step structure fails there and counts as non-empty; plain non-empty
            // text falls through to false.
            returnVal = returnVal || (element.FirstNode.NodeType == XmlNodeType.CDATA && ValidateSteps(element.Value));
            return returnVal;
        }

        public static IEnumerable<XElement> XElementFromXdocument(this XDocument xDocument)
        {
            // Selects the grandchildren of the document's root element.
            return xDocument.XPathSelectElements("/*/*/*");
        }

        /// <summary>
        /// Removes the body's last top-level paragraph from flat package WordML when it has no
        /// child nodes, or when all of its direct run texts are empty. A paragraph with no run text
        /// at all, for example one holding only properties, is kept. Example: a last paragraph
        /// holding one run with an empty w:t is removed. Null, empty or unparsable input and any
        /// error return the input unchanged.
        /// </summary>
        public static string RemoveExtraParagraph(string wordMl)
        {
            try
            {
                if (string.IsNullOrEmpty(wordMl))
                {
                    return wordMl;
                }

                var xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(wordMl);

                const string XmlNamespaceUri = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
                var nsManager = new XmlNamespaceManager(xmlDoc.NameTable);
                nsManager.AddNamespace("pkg", "http://schemas.microsoft.com/office/2006/xmlPackage");
                nsManager.AddNamespace("w", XmlNamespaceUri);

                var node = xmlDoc.SelectSingleNode("/pkg:package/pkg:part/pkg:xmlData/w:document/w:body/w:p[last()]", nsManager);

                if (node != null && node.ParentNode != null && node.Name == "w:p")
                {
                    // XmlElement.Value is always null, so only the child count decides this case.
                    if (node.ChildNodes.Count == 0 && string.IsNullOrEmpty(node.Value))
                    {
                        node.ParentNode.RemoveChild(node);
                        return xmlDoc.OuterXml;
                    }

                    // Looks only at texts of runs that are direct children of the paragraph; runs
                    // inside hyperlinks or other wrappers are not seen.
                    var texts = node.SelectNodes("w:r/w:t", nsManager);
                    if (texts == null || texts.Count == 0)
                    {
                        return wordMl;
                    }

                    // Any text with content keeps the paragraph.
                    if (texts.Cast<XmlElement>().Any(xe => !string.IsNullOrEmpty(xe.InnerText)))
                    {
                        return wordMl;
                    }

                    if (node.ParentNode != null)
                    {
                        node.ParentNode.RemoveChild(node);
                        return xmlDoc.OuterXml;
                    }
                }
            }
            catch
            {
                // ignored
            }

            return wordMl;
        }

        /// <summary>
        /// Runs an XPath query against the document, registering the root's namespace under the
        /// root's own prefix so prefixed paths can match. A root in a default, unprefixed namespace
        /// gets no mapping, so unprefixed path steps match only elements with no namespace. Any
        /// exception, such as an invalid path or an unknown prefix, returns null.
        /// </summary>
        public static XElement GetElementByXPath(XDocument xDocument, string xPath)
        {
            try
            {
                XmlNamespaceManager nsManager = new XmlNamespaceManager(new NameTable());
                XElement root = xDocument.Root;
                if (root != null)
                {
                    string nsPrefix = root.GetPrefixOfNamespace(root.Name.Namespace);
                    if (!string.IsNullOrEmpty(nsPrefix))
                    {
                        nsManager.AddNamespace(nsPrefix, root.Name.NamespaceName);
                    }
                }

                return xDocument.XPathSelectElement(xPath, nsManager);
            }
            catch
            {
                // ignored
            }

            return null;
        }

        /// <summary>
        /// Last processing of WordML with proper use of OXML
        /// </summary>
        /// <param name="wordMl">WordML to process</param>
        /// <returns>Processed WordML</returns>
        public static string HandleThemeFonts(string wordMl)
        {
            // Keeps the input as the fallback result when parsing or processing throws.
            string outputWordMl = wordMl;
            try
            {
                // Null and empty input both give an empty string.
                if (string.IsNullOrEmpty(wordMl))
                {
                    return string.Empty;
                }

                var xmlDoc = XDocument.Parse(wordMl);
                // The reader is created only to supply a name table for the namespace manager.
                var xr = xmlDoc.CreateReader();
                if (xr.NameTable != null)
                {
                    var nsManager = new XmlNamespaceManager(xr.NameTable);
                    nsManager.AddNamespace("pkg", "http://schemas.microsoft.com/office/2006/xmlPackage");
                    nsManager.AddNamespace("w", XmlNamespaceUri);
                    nsManager.AddNamespace("a", "http://schemas.openxmlformats.org/drawingml/2006/main");

                    if (xmlDoc.Root != null)
                    {
                        XElement majorFontMl = xmlDoc.Root.XPathSelectElement("/pkg:package/pkg:part/pkg:xmlData/a:theme/a:themeElements/a:fontScheme/a:majorFont/a:latin", nsManager);
                        XElement minorFontMl = xmlDoc.Root.XPathSelectElement("/pkg:package/pkg:part/pkg:xmlData/a:theme/a:themeElements/a:fontScheme/a:minorFont/a:latin", nsManager);
                        XElement document = xmlDoc.Root.XPathSelectElement("/pkg:package/pkg:part/pkg:xmlData/w:document/w:body", nsManager);
                        XElement styles = xmlDoc.Root.XPathSelectElement("/pkg:package/pkg:part/pkg:xmlData/w:styles", nsManager);

                        // A missing theme font gives an empty name, which is then written into the
                        // ascii attributes as is.
                        string majorFontName = GetFontTypeFaceValue(majorFontMl);
                        string minorFontName = GetFontTypeFaceValue(minorFontMl);

                        if (document != null)
                        {
                            XNamespace w = XmlNamespaceUri;
                            IEnumerable<XElement> texts = document.Descendants(w + "t");
                            IEnumerable<XElement> paragraphs = document.Descendants(w + "p");
                            IEnumerable<XElement> runs = document.Descendants(w + "r");

                            // Each text is handled separately: its enclosing paragraph and run are
                            // found by scanning every paragraph and every run, so cost grows with
                            // the number of texts times the document size.
                            foreach (var text in texts)
                            {
                                try
                                {
                                    XElement paragraph = null;
                                    // Picks the first paragraph in document order containing the
                                    // text, which for nested paragraphs is the outermost one.
                                    foreach (var para in paragraphs)
                                    {
                                        var paraText = para.Descendants().FirstOrDefault(t => t == text);
                                        if (paraText != null)
                                        {
                                            paragraph = para;
                                            break;
                                        }
                                    }

                                    if (paragraph != null)
                                    {
                                        var paraProps = paragraph.Descendants(w + "pPr").FirstOrDefault();
                                        if (paraProps != null)
                                        {
                                            var paraStyle = paraProps.Descendants(w + "pStyle").FirstOrDefault();
                                            // Without a pStyle, the paragraph is checked against
                                            // the current culture's resource value for "Normal".
                                            var styleName = ResourceReaderUtility.GetCurrentCultureValue("Normal"); // Default value
                                            if (paraStyle != null)
                                            {
                                                styleName = paraStyle.Attribute(w + "val").Value;
                                            }

                                            // When the style check reports no fonts, any rFonts
                                            // already in the paragraph properties get their theme
                                            // reference resolved; without rFonts there, nothing
                                            // changes.
                                            if (!StyleContainsFontInfo(styleName, styles, "/w:pPr/w:rFonts", w, nsManager))
                                            {
                                                UpdateRunFontsOnTheme(w, paraProps, majorFontName, minorFontName);
                                            }
                                        }

                                        // Update the fonts if set by theme in the current run of text
                                        XElement run = null;
                                        foreach (var r in runs)
                                        {
                                            var runText = r.Descendants().FirstOrDefault(t => t == text);
                                            if (runText != null)
                                            {
                                                run = r;
                                                break;
                                            }
                                        }

                                        if (run != null)
                                        {
                                            var runProps = run.Descendants(w + "rPr").FirstOrDefault();
                                            // The default font element names the theme's minor
                                            // font for ASCII text.
                                            RunFonts runFontMl = new RunFonts() { Ascii = new StringValue(minorFontName) }; // assuming minor font is used for runs by default 

                                            // With no run properties, a new rPr holding the minor
                                            // font is inserted directly before the text element,
                                            // unless the run style, here the default one, already
                                            // defines fonts.
                                            if (runProps == null)
                                            {
                                                if (!StyleContainsFontInfo(runProps, w, styles, "rStyle", "w:rPr/w:rFonts", nsManager))
                                                {
                                                    XElement runFontsElement = XElement.Parse(new RunProperties(runFontMl).OuterXml);
                                                    text.AddBeforeSelf(runFontsElement);
                                                }
                                            }
                                            else
                                            {
                                                // Adds the minor font only when the run properties
                                                // have no rFonts and the style chain for the rStyle
                                                // defines none.
                                                bool? shouldReplaceFont = runProps.Descendants(w + "rFonts").FirstOrDefault() == null;
                                                shouldReplaceFont = shouldReplaceFont == true &&
                                                                    !StyleContainsFontInfo(runProps, w, styles, "rStyle", "w:rPr/w:rFonts", nsManager);

                                                if (shouldReplaceFont == true)
                                                {
                                                    XElement runFontsElement = XElement.Parse(runFontMl.OuterXml);
                                                    runProps.Add(runFontsElement);
                                                }
                                            }

                                            // Only pre-existing run properties get theme
                                            // references resolved; a newly inserted rPr already
                                            // names a concrete font.
                                            if (runProps != null)
                                            {
                                                UpdateRunFontsOnTheme(w, runProps, majorFontName, minorFontName);
                                            }
                                        }
                                    }
                                }
                                catch
                                {
                                    // ignored
                                }
                            }
                        }
                    }
                }

                // Reached only when parsing succeeded; an empty-input return happens earlier.
                outputWordMl = xmlDoc.ToString();
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(XmlUtility), ex);
            }
            catch
            {
                // ignored
            }

            return outputWordMl;
        }

        /// <summary>
        /// Test if the run properties element itself or its style contains font information
        /// </summary>
        /// <param name="runProps">Run properties xml</param>
        /// <param name="w">WordML XML namespace</param>
        /// <param name="styles">Styles XML element</param>
        /// <param name="styleTag">Style tag to use for getting style name</param>
        /// <param name="rFontsXpath">Xpath to specify where to find font details</param>
        /// <param name="ns">Namespace manager with proper namespaces for XPath selection</param>
        /// <returns>True if it does, else false</returns>
        private static bool StyleContainsFontInfo(XElement runProps, XNamespace w, XElement styles, string styleTag, string rFontsXpath, XmlNamespaceManager ns)
        {
            // The run's rStyle value is used when present; otherwise the current culture's
            // resource value for "Normal".
            string styleName = ResourceReaderUtility.GetCurrentCultureValue("Normal");
            if (runProps != null)
            {
                XElement style = runProps.Descendants(w + styleTag).FirstOrDefault();
                if (style != null)
                {
                    styleName = style.Attribute(w + "val").Value;
                }
            }

            // A present style tag without a w:val attribute throws here, and that exception is not
            // caught in this overload.
            return StyleContainsFontInfo(styleName, styles, rFontsXpath, w, ns);
        }

        /// <summary>
        /// Test if the style itself or its parent contains font information
        /// </summary>
        /// <param name="styleName">The style to check for</param>
        /// <param name="styles">Styles XML element</param>
        /// <param name="rFontsXpath">Xpath to specify where to find font details</param>
        /// <param name="w">WordML XML namespace</param>
        /// <param name="ns">Namespace manager with proper namespaces for XPath selection</param>
        /// <returns>True if it does, else false</returns>
        private static bool StyleContainsFontInfo(string styleName, XElement styles, string rFontsXpath, XNamespace w, XmlNamespaceManager ns)
        {
            // Starts as true, so an exception before any decision, such as a null styles element,
            // is logged and the result is "contains fonts", which stops fonts from being added.
            bool containsFonts = true;
            try
            {
                // Matches styles by styleId only.
                XElement style = styles.Descendants(w + "style").FirstOrDefault(st => st.Attribute(w + "styleId") != null && st.Attribute(w + "styleId").Value == styleName);
                if (style != null)
                {
                    // Without font data at the given path, the answer comes from the basedOn
                    // chain. Example: a style without fonts that is based on one with fonts
                    // returns true through the recursion.
                    if (style.XPathSelectElement(rFontsXpath, ns) == null)
                    {
                        containsFonts = false;
                        XElement basedOn = style.Descendants(w + "basedOn").FirstOrDefault();
                        if (basedOn != null)
                        {
                            string baseStyleName = basedOn.Attribute(w + "val").Value;
                            if (!string.IsNullOrEmpty(baseStyleName))
                            {
                                containsFonts = StyleContainsFontInfo(baseStyleName, styles, rFontsXpath, w, ns);
                            }
                        }
                    }
                }
                else
                {
                    // A style name not defined in the styles part counts as having no fonts.
                    containsFonts = false;
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(XmlUtility), ex);
            }

            return containsFonts;
        }

        /// <summary>
        /// Replaces font references for theme fonts with proper font name, if available
        /// </summary>
        /// <param name="w">WordML Xml namespace</param>
        /// <param name="propertiesElement">Element that may contains run fonts</param>
        /// <param name="majorFontName">Major font name</param>
        /// <param name="minorFontName">Minor font name</param>
        /// <returns>True if properties element has rFonts element, else false</returns>
        private static bool UpdateRunFontsOnTheme(XNamespace w, XElement propertiesElement, string majorFontName, string minorFontName)
        {
            // Only the first rFonts descendant is examined. Any exception returns false.
            try
            {
                bool hadFonts = false;
                var runFonts = propertiesElement.Descendants(w + "rFonts").FirstOrDefault();
                if (runFonts != null)
                {
                    hadFonts = true;
                    var asciiTheme = runFonts.Attribute(w + "asciiTheme");
                    if (asciiTheme != null)
                    {
                        // A theme value starting with "major", such as "majorHAnsi", selects the
                        // major font name; every other value selects the minor one. The asciiTheme
                        // attribute itself is left in place.
                        string fontToUse = asciiTheme.Value.StartsWith("major") ? majorFontName : minorFontName;
                        runFonts.SetAttributeValue(w + "ascii", fontToUse);
                    }
                }

                // True whenever an rFonts element was found, whether or not it had a theme
                // reference.
                return hadFonts;
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Get theme font name from font element in theme XML
        /// </summary>
        /// <param name="fontNode">element to extract font name from</param>
        /// <returns>Font name</returns>
        private static string GetFontTypeFaceValue(XElement fontNode)
        {
            try
            {
                // A null element or one with no attributes gives an empty string; an element that
                // has attributes but no typeface throws, and the catch below also returns an empty
                // string.
                if (fontNode != null && fontNode.HasAttributes)
                {
                    return fontNode.Attribute("typeface").Value;
                }
            }
            catch
            {
            }

            return string.Empty;
        }
    }
}
