using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Telerik.WinControls.RichTextBox.Model;
using HtmlConverter = NotesFor.HtmlToOpenXml.HtmlConverter;
using Paragraph = DocumentFormat.OpenXml.Wordprocessing.Paragraph;
using Run = DocumentFormat.OpenXml.Wordprocessing.Run;
using Text = DocumentFormat.OpenXml.Wordprocessing.Text;
using Body = DocumentFormat.OpenXml.Wordprocessing.Body;
using Document = DocumentFormat.OpenXml.Wordprocessing.Document;

namespace EVLENO.Utility
{
    public static partial class XmlUtility
    {
        /// <summary>
        /// Set paragraph's line space to 1 if paragraph's line space is less than 1
        /// </summary>
        /// <param name="block">Block</param>
        private static void SetValidParagraphLineSpacing(Block block)
        {
            // Any exception below is logged and ends the method, and changes already made, such as
            // the raised line spacing, are kept.
            try
            {
                // The parent is captured first so the paragraph can later be taken out of the
                // parent's Children collection.
                DocumentElement parentElement = block.Parent;
                var para = block as Telerik.WinControls.RichTextBox.Model.Paragraph;
                // Line spacing below 1 is raised to exactly 1, so 0.8 becomes 1, while values of 1
                // or more are left alone.
                if (para != null && para.LineSpacing < 1)
                {
                    para.LineSpacing = 1;
                }

                // Blocks that are not paragraphs, such as tables, stop here; the spacing check
                // above did nothing for them either.
                if (para == null)
                {
                    return;
                }
                var childElements = para.Children;

                // Spans and inline images are listed so the removal test below only runs for
                // paragraphs with no image and at least two spans.
                var spans = para.EnumerateChildrenOfType<Span>().ToList();
                var images = para.EnumerateChildrenOfType<ImageInline>().ToList();

                if (images.Count == 0 && spans.Count > 1)
                {
                    bool isValidText = false;
                    int totalCount = 0;
                    // The loop stops at the first span with visible text other than "¬" and, until
                    // then, counts spans that are exactly "¬". Empty or whitespace-only spans
                    // count as neither.
                    for (int i = 0; i < spans.Count; i++)
                    {
                        string displayText = spans[i].Text;
                        if (!string.IsNullOrWhiteSpace(displayText)
                            && !string.IsNullOrEmpty(displayText)
                            && !displayText.Equals("¬"))
                        {
                            isValidText = true;
                            break;
                        }

                        else if (displayText.Equals("¬"))
                        {
                            totalCount++;
                        }
                    }

                    // The paragraph is dropped only when it has two or more "¬" spans, no other
                    // visible text, and at least one blank span. Example: spans "¬", "¬", " " give
                    // a count of 2 out of 3, so the paragraph is removed; spans "¬", "¬" give 2
                    // out of 2, so it stays.
                    if (totalCount > 1 && !isValidText && totalCount != spans.Count)
                    {
                        parentElement.Children.Remove(para);
                    }
                }

                // Font sizes of the paragraph's direct Span children go through GetRoundValue.
                // This also happens for a paragraph that was just removed from its parent.
                foreach (var child in childElements)
                {
                    if (child is Span)
                    {
                        var span = child as Span;
                        // The float size is turned into a decimal so whole and half values compare
                        // exactly, then turned back into a float.
                        decimal value = (decimal)span.FontSize;
                        span.FontSize = (float)GetRoundValue(value);
                    }
                }
               
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(XmlUtility), ex);
            }
           
        }

        /// <summary>
        /// Moves a size whose fraction rounds down to the half point of its whole number and
        /// returns any other size unchanged. For example, 12.3 becomes 12.5, while 12.7, 13.5 and
        /// 12 come back as they were.
        /// </summary>
        public static decimal GetRoundValue(decimal fontSize)
        {
            decimal value = fontSize;
            try
            {
                // decimal.Round uses banker's rounding, so an exact .5 goes to the even neighbour:
                // 12.5 rounds to 12, but 13.5 rounds to 14.
                decimal rounded = decimal.Round(value);
                decimal ceiling = Math.Ceiling(value);

                // Round equal to ceiling means the value is whole or rounds up, as 12 or 12.7 do,
                // so it is returned as given.
                if (rounded == ceiling)
                {
                    return value;
                }

                // Here rounded is the floor, so distance comes out as ceiling minus floor, which
                // is 1 for any non-whole value. For 12.3: remainder 0.3, distance 0.7 + 0.3 = 1,
                // result 12 + 0.5 = 12.5. For 12.5 the same sum gives back 12.5.
                decimal remainder = value - rounded;
                decimal distance = ceiling - value + remainder;
                if (distance == 1)
                {
                    decimal distanceSplit = distance / 2;
                    return rounded + distanceSplit;
                }


            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(XmlUtility), ex);
            }
            // Returned unchanged when no branch applied or when the arithmetic threw.
            return value;
        }

        /// <summary>
        /// Check word ml and insert extra paragraph
        /// </summary>
        /// <param name="wordMl"></param>
        /// <returns></returns>
        public static string InsertExtraPara(string wordMl)
        {
            // Every path that changes the document ends by adding an empty w:p. Parse or cast
            // failures are swallowed and the input is returned.
            try
            {
                // Null or empty input gives an empty string rather than the input.
                if (string.IsNullOrEmpty(wordMl))
                {
                    return string.Empty;
                }
                var doc = new XmlDocument();
                doc.LoadXml(wordMl);
                // A descendant path, so a w:t in a run nested inside the last paragraph, for
                // example within a w:hyperlink, is found too.
                var tagXpath = ".//w:r/w:t";
                var nsmgr = new XmlNamespaceManager(doc.NameTable);
                nsmgr.AddNamespace("pkg", "http://schemas.microsoft.com/office/2006/xmlPackage");
                nsmgr.AddNamespace("w", XmlNamespaceUri);
                // Only the first body-level paragraph is selected; it shows whether the body has
                // any direct w:p at all.
                var paragraphXmlNode = doc.SelectSingleNode("/pkg:package/pkg:part/pkg:xmlData/w:document/w:body/w:p", nsmgr);
                var bodyXmlNode = doc.SelectSingleNode("/pkg:package/pkg:part/pkg:xmlData/w:document/w:body", nsmgr);

                // Markup without the pkg:package body path, such as a bare w:document, is returned
                // untouched.
                if (bodyXmlNode == null)
                {
                    return wordMl;
                }

                // A body with no direct paragraph, for example one holding only a table, gets a
                // paragraph with one preserved space followed by an empty paragraph.
                if (paragraphXmlNode == null)
                {
                    // Insert additional paragraphs first
                    CreatePreservePara(doc, XmlNamespaceUri, bodyXmlNode);
                    CreateNonPreservePara(doc, XmlNamespaceUri, bodyXmlNode);
                    return doc.OuterXml;
                }

                // Cast<XmlElement> throws on any child that is not an element, such as a
                // whitespace or comment node, and the catch below then returns the input
                // unchanged.
                var subChildrenList = bodyXmlNode.ChildNodes.Cast<XmlElement>().ToList();
                // The last body-level table decides the next case. When no paragraph follows it,
                // the content would end on the table, so both extra paragraphs are added and
                // nothing else changes.
                var tableModelXmlNode = doc.SelectSingleNode("/pkg:package/pkg:part/pkg:xmlData/w:document/w:body/w:tbl[last()]", nsmgr);
                if (tableModelXmlNode != null)
                {
                    var tableNodeListContentList = tableModelXmlNode.ParentNode.ChildNodes.Cast<XmlElement>().ToList();

                    // Positions are compared within the table's parent, which is the body. A last
                    // paragraph before the table, or no paragraph at all, means the table is the
                    // final content.
                    var lastParaNode = tableNodeListContentList.FindLast(ele => ele.Name == "w:p");

                    if (lastParaNode == null || tableNodeListContentList.IndexOf(lastParaNode) <
                        tableNodeListContentList.IndexOf(tableModelXmlNode as XmlElement))
                    {
                        CreatePreservePara(doc, XmlNamespaceUri, bodyXmlNode);
                        CreateNonPreservePara(doc, XmlNamespaceUri, bodyXmlNode);
                        return doc.OuterXml;
                    }
                }

                if (paragraphXmlNode.ParentNode != null)
                {
                    // From here the body ends with a paragraph. Its first w:t picks one of two
                    // branches, and both end by adding one empty paragraph.
                    var paraContent = subChildrenList.LastOrDefault(ele => ele.Name == "w:p");
                    var tagNode = paraContent.SelectSingleNode(tagXpath, nsmgr);
                    if (tagNode != null)
                    {
                        if (tagNode.Attributes != null)
                        {
                            // Lookup by qualified name; the xml prefix is fixed for this
                            // attribute, so xml:space is found whenever present.
                            var tagAttribute = tagNode.Attributes["xml:space"];

                            // Text that already carries xml:space, whatever its value, is left as
                            // it is.
                            if (tagAttribute != null)
                            {
                                CreateNonPreservePara(doc, XmlNamespaceUri, bodyXmlNode);
                                return doc.OuterXml;
                            }

                            // Without the attribute, preserve is added so leading or trailing
                            // spaces in that text survive, and then the empty paragraph follows.
                            tagAttribute = doc.CreateAttribute("xml:space");
                            tagAttribute.Value = "preserve";
                            tagNode.Attributes.Append(tagAttribute);
                            CreateNonPreservePara(doc, XmlNamespaceUri, bodyXmlNode);
                            return doc.OuterXml;
                        }
                    }
                    else
                    {
                        // Insert w:r/w:t/"  " (2 whitespaces)
                        XmlNode runNode;
                        // Only a direct w:r child of the paragraph is reused; if there is none, a
                        // new run is appended. A new w:t with two preserved spaces goes at the
                        // run's end, after any existing content such as a drawing.
                        var tempNode = paraContent.ChildNodes.Cast<XmlElement>().ToList().Find(ele => ele.Name == "w:r");
                        runNode = tempNode ?? paraContent.AppendChild(doc.CreateNode(XmlNodeType.Element, "w:r", XmlNamespaceUri));
                        var textNode = runNode.AppendChild(doc.CreateNode(XmlNodeType.Element, "w:t", XmlNamespaceUri));
                        textNode.InnerText = "  ";
                        var extraTextAttribute = doc.CreateAttribute("xml:space");
                        extraTextAttribute.Value = "preserve";
                        if (textNode.Attributes != null)
                        {
                            textNode.Attributes.Append(extraTextAttribute);
                        }

                        CreateNonPreservePara(doc, XmlNamespaceUri, bodyXmlNode);
                        return doc.OuterXml;
                    }
                }
            }
            catch
            {
                // ignored
            }
           

            // Reached after a swallowed exception or a path that made no return above, and the
            // input comes back as given.
            return wordMl;
        }

        /// <summary>
        /// Appends &lt;w:p&gt;&lt;w:r&gt;&lt;w:t xml:space="preserve"&gt;
        /// &lt;/w:t&gt;&lt;/w:r&gt;&lt;/w:p&gt; at the end of the body, before a trailing w:sectPr
        /// if there is one.
        /// </summary>
        private static void CreatePreservePara(XmlDocument doc, string namespaceUri, XmlNode bodyNode)
        {
            // Built as w:p/w:r/w:t holding one space, marked preserve so the space is not treated
            // as insignificant whitespace.
            var extraParagraph = doc.CreateNode(XmlNodeType.Element, "w", "p", namespaceUri);
            var extraRunNode = extraParagraph.AppendChild(doc.CreateNode(XmlNodeType.Element, "w:r", namespaceUri)).AppendChild(doc.CreateNode(XmlNodeType.Element, "w:t", namespaceUri));
            extraRunNode.InnerText = " ";
            var extraTextAttribute = doc.CreateAttribute("xml:space");
            extraTextAttribute.Value = "preserve";
            if (extraRunNode.Attributes != null)
            {
                extraRunNode.Attributes.Append(extraTextAttribute);
            }

            // InsertBefore with a null reference node appends. Passing the trailing w:sectPr
            // instead keeps it as the body's last child, and LocalName ignores the prefix.
            var lastNode = bodyNode.LastChild;
            bodyNode.InsertBefore(extraParagraph, lastNode != null && lastNode.LocalName == "sectPr" ? lastNode : null);
        }

        /// <summary>
        /// Appends an empty &lt;w:p/&gt; at the end of the body, before a trailing w:sectPr if there
        /// is one.
        /// </summary>
        private static void CreateNonPreservePara(XmlDocument doc, string namespaceUri, XmlNode bodyNode)
        {
            // Unlike CreatePreservePara, no run is added, so this paragraph carries no text.
            var extraParagraph = doc.CreateNode(XmlNodeType.Element, "w", "p", namespaceUri);
            var lastNode = bodyNode.LastChild;
            bodyNode.InsertBefore(extraParagraph, lastNode != null && lastNode.LocalName == "sectPr" ? lastNode : null);
        }

        public static string ValidateRtlParagraphs(string wordMl)
        {
            // Marks runs holding right-to-left text with w:rtl in their run properties, and
            // returns the input unchanged on any failure.
            try
            {
                // Null or empty input gives an empty string.
                if (string.IsNullOrEmpty(wordMl))
                {
                    return string.Empty;
                }
                var doc = new XmlDocument();
                doc.LoadXml(wordMl);

                XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                nsmgr.AddNamespace("pkg", "http://schemas.microsoft.com/office/2006/xmlPackage");
                nsmgr.AddNamespace("w", XmlNamespaceUri);

                // Only paragraphs directly under the body are visited, so paragraphs inside tables
                // or text boxes are not marked.
                var childNodesContainXmlData = doc.SelectNodes("/pkg:package/pkg:part/pkg:xmlData/w:document/w:body/w:p", nsmgr);

                if (childNodesContainXmlData == null)
                {
                    return wordMl;
                }
                // Casting each node to XmlElement in foreach throws on a node that is not an
                // element, and the catch turns that into returning the input.
                foreach (XmlElement node in childNodesContainXmlData)
                {
                    if (node == null)
                    {
                        return wordMl;
                    }

                    if (node.ParentNode != null)
                    {
                        var wMlNodes = node.SelectNodes("w:r/w:t", nsmgr);

                        if (wMlNodes != null)
                        {
                            foreach (XmlElement element in wMlNodes)
                            {
                                // The text must be non-blank and pass LanguagePack.IsRtlLanguage
                                // before its run is touched.
                                if (element != null && !string.IsNullOrEmpty(element.InnerText) &&
                                    !string.IsNullOrWhiteSpace(element.InnerText) &&
                                    LanguagePack.IsRtlLanguage(element.InnerText))
                                {
                                    // The next sibling is used when there is one, and only a w:t
                                    // with nothing after it falls back to its previous sibling.
                                    // w:rtl is added only when that sibling is w:rPr, so a w:t
                                    // followed by another element, or a run without w:rPr, gets
                                    // nothing.
                                    var rPrNode = element.NextSibling ?? element.PreviousSibling;
                                    if (rPrNode != null && rPrNode.Name == "w:rPr")
                                    {
                                        var nameSpaceURI = element.NamespaceURI;
                                        // w:rtl takes its namespace from the w:t. It is appended
                                        // without checking for an existing one, so running this
                                        // again on its own output adds another.
                                        var rtlNode = doc.CreateNode(XmlNodeType.Element, "w", "rtl", nameSpaceURI);
                                        rPrNode.AppendChild(rtlNode);
                                    }

                                }
                            }
                        }

                    }
                }
                return doc.OuterXml;

            }
            catch
            {
                // ignored
            }
           
            return wordMl;
        }

        /// <summary>
        /// To get the string from xml of all wmf format images
        /// </summary>
        /// <param name="wordMl"></param>
        /// <returns></returns>
        public static List<string> Base64StringOfWmfImagesInWordMl(string wordMl)
        {
            // Returns normalized base64 for each WMF part, or null when there are none, the input
            // is empty, or the markup cannot be parsed.
            try
            {
                // FindWmfImagesInWordMl has no catch of its own, so a parse error from it is
                // logged here.
                var wmfImagesContent = FindWmfImagesInWordMl(wordMl);

                List<string> base64Strings = new List<string>();

                if (wmfImagesContent != null && wmfImagesContent.Count > 0)
                {
                    foreach (var innerContent in wmfImagesContent)
                    {
                        // An entry that is not valid base64 is skipped, so the list can be shorter
                        // than the number of images found.
                        try
                        {
                            // Line breaks are stripped so the decode sees one unbroken base64
                            // string; decoding and re-encoding then gives each image on a single
                            // line.
                            var document = (from c in innerContent where c != '\r' && c != '\n' select c).ToArray();
                            var converted = Convert.FromBase64CharArray(document, 0, document.Length);
                            string contentString = Convert.ToBase64String(converted, 0, converted.Length);
                            base64Strings.Add(contentString);
                        }
                        catch
                        {
                            // ignored
                        }
                    }

                    // When the found list is empty, this return is skipped, so the caller gets
                    // null rather than an empty list.
                    return base64Strings;
                }

            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(typeof(XmlUtility), exception);
            }


            return null;
        }


        public static string InsertParagraphInOpenXml(string wordMl)
        {
            // Converts the markup into a package file through HtmlConverter, appends a paragraph
            // with the text ".", and returns the file path. Empty input or any failure gives an
            // empty string.
            try
            {
                if (string.IsNullOrEmpty(wordMl))
                {
                    return string.Empty;
                }
                // Insert additional paragraphs first
                string tempOpenXmlPath = new HtmlConverter(wordMl).GetMainDocumentPartStreamForRich(wordMl);

                // The converter's string is used as a file path, and the package is opened
                // read-write.
                using (WordprocessingDocument wordDoc = WordprocessingDocument.Open(tempOpenXmlPath, true))
                {
                    Document document = wordDoc.MainDocumentPart.Document;
                    Body body = document.Body;
                    // Appended after every existing body child, including a w:sectPr if the body
                    // has one.
                    body.Append(new Paragraph(new Run(new Text("."))));

                    // Save document
                    document.Save();
                }

                // The using block has already closed the package, so the saved change is in the
                // file whose path is returned.
                return tempOpenXmlPath;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(XmlUtility), ex);
            }
            catch
            {
                // ignored
            }
           

            return string.Empty;
        }

        public static WordprocessingDocument GetOpenXmlDocumentPath(string wordMl)
        {
            // Opens the converted package read-write and hands it to the caller, who must dispose
            // it. Empty input or any failure gives null.
            try
            {
                if (string.IsNullOrEmpty(wordMl))
                {
                    return null;
                }
                return WordprocessingDocument.Open(new HtmlConverter(wordMl).GetMainDocumentPartStreamForRich(wordMl),
                    true);
            }
            catch (Exception)
            {
                // ignored
            }
           

            return null;
        }

        public static List<string> FindWmfImagesInWordMl(string wordMl)
        {
            // There is no catch here: null or empty input returns null, but malformed XML throws
            // to the caller.
            if (string.IsNullOrEmpty(wordMl))
            {
                return null;
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(wordMl);
            List<string> contents = new List<string>();
            // Each r:embed value on a blip element is a relationship id; local-name() lets the
            // XPath ignore prefixes and namespaces.
            XmlNodeList relationId = doc.SelectNodes("//*[local-name()='blip']/@*[local-name()='embed']");

            if (relationId != null && relationId.Count > 0)
            {
                // All package parts that carry a name attribute are collected once and scanned for
                // each image.
                XmlNodeList partLists = doc.SelectNodes("//*[local-name() = 'part']/@*[local-name()='name']/..");
                foreach (XmlNode partList in relationId)
                {
                    // The first Relationship in document order with this Id supplies the Target.
                    // If relationship parts reuse an Id, the earliest one wins.
                    string xpath = "//*[local-name() = 'Relationship'][@Id = '" + partList.Value + "']/@Target";
                    var singleNode = doc.SelectSingleNode(xpath);

                    if (singleNode != null)
                    {
                        if (partLists != null && partLists.Count > 0)
                        {
                            foreach (XmlNode partListNode in partLists)
                            {
                                if (partListNode.Attributes != null)
                                {
                                    XmlAttribute attribute = partListNode.Attributes["pkg:contentType"];
                                    // Only parts whose content type is image/x-wmf are considered,
                                    // so other image types add nothing.
                                    if (attribute != null && attribute.Value == "image/x-wmf")
                                    {
                                        var singleNodeId = partListNode.Attributes["pkg:name"];
                                        // The part name must contain the target, so a target
                                        // media/image1.wmf matches a part /word/media/image1.wmf.
                                        // The first match ends the search, and an image referenced
                                        // twice is listed twice.
                                        if (singleNodeId != null && singleNodeId.Value.Contains(singleNode.Value))
                                        {
                                            // The InnerText of a flat-package binary part is its
                                            // base64 data, possibly split across lines.
                                            contents.Add(partListNode.InnerText);
                                            break;
                                        }
                                    }

                                }
                            }
                        }

                    }
                }
            }

            return contents;
        }

        /// <summary>
        /// To get the hyperlinks in the xml content
        /// </summary>
        /// <param name="wordMl"></param>
        /// <returns></returns>
        public static Dictionary<int, string> FindHyperlinksInWordMl(string wordMl)
        {
            // Returns a map from the digits of each relationship id to its target, or null on
            // empty input or failure.
            if (string.IsNullOrEmpty(wordMl))
            {
                return null;
            }
            Dictionary<int, string> hrefList = new Dictionary<int, string>();
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(wordMl);
                // Text hyperlinks are read first, then drawing hyperlinks (a:hlinkClick), into the
                // same map, so both kinds share one key space.
                XmlNodeList hyperLinks = doc.SelectNodes("//*[local-name()='hyperlink']");

                if (hyperLinks != null && hyperLinks.Count > 0)
                {
                    FindingHyperlinksInWordMl(hyperLinks, doc, hrefList);
                }

                XmlNodeList hlinkClicks = doc.SelectNodes("//*[local-name()='hlinkClick']");

                if (hlinkClicks != null && hlinkClicks.Count > 0)
                {
                    FindingHyperlinksInWordMl(hlinkClicks, doc, hrefList);
                }


                // ToDictionary inserts the entries in ascending key order, so keys in the
                // int.MinValue range come before the numeric ids.
                return hrefList.OrderBy(x => x.Key).ToDictionary(x => x.Key, x => x.Value);
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(typeof(XmlUtility), exception);
            }

            return null;
        }

        /// <summary>
        /// To find the image hyperlinks in the xml content for XML follow to show order
        /// </summary>
        /// <param name="wordMl"></param>
        /// <returns></returns>
        public static string FindImageHyperlinksInWordMl(string wordMl)
        {
            // Null or empty input is returned as given.
            if (string.IsNullOrEmpty(wordMl))
            {
                return wordMl;
            }
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(wordMl);

                XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                nsmgr.AddNamespace("pkg", "http://schemas.microsoft.com/office/2006/xmlPackage");
                nsmgr.AddNamespace("w", XmlNamespaceUri);
                nsmgr.AddNamespace("a", "http://schemas.openxmlformats.org/drawingml/2006/main");
                nsmgr.AddNamespace("wp", "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing");

                // Only runs directly inside body-level paragraphs are examined; runs in tables or
                // in existing hyperlinks are not.
                XmlNodeList hyperLinks = doc.SelectNodes("/pkg:package/pkg:part/pkg:xmlData/w:document/w:body/w:p/w:r",
                    nsmgr);

                if (hyperLinks == null)
                {
                    return doc.OuterXml;
                }

                // The node list is copied first because runs are replaced in the document during
                // the loop.
                foreach (XmlNode child in hyperLinks.Cast<XmlNode>().ToList())
                {
                    if (child.HasChildNodes)
                    {
                        var parentNode = child.ParentNode;
                        var clonedChild = child.Clone();
                        // Only inline drawings are handled; a floating wp:anchor drawing does not
                        // match this path.
                        var drawingNode = child.SelectSingleNode("w:drawing/wp:inline/wp:docPr", nsmgr);
                        if (drawingNode != null)
                        {
                            var clickNode = drawingNode.ChildNodes.Cast<XmlElement>().ToList()
                                .Find(ele => ele.Name == "a:hlinkClick");
                            if (clickNode != null)
                            {
                                // If hlinkClick has no r:id, reading its value throws, and the
                                // catch returns the original input.
                                var rId = clickNode.Attributes.GetNamedItem("r:id");
                                var wrapperNode = doc.CreateNode(XmlNodeType.Element, "w", "hyperlink", XmlNamespaceUri);
                                var rIdAttribute = doc.CreateAttribute("r:id");
                                rIdAttribute.Value = rId.Value;
                                if (wrapperNode.Attributes != null)
                                {
                                    wrapperNode.Attributes.Append(rIdAttribute);
                                }

                                if (parentNode != null)
                                {
                                    // A deep clone of the run goes inside the new w:hyperlink,
                                    // which takes the run's place. The original run is then
                                    // removed, so the drawing appears once, now wrapped.
                                    wrapperNode.AppendChild(clonedChild);
                                    parentNode.InsertBefore(wrapperNode, child);
                                    parentNode.RemoveChild(child);
                                }
                            }
                        }
                    }
                }

                return doc.OuterXml;
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(typeof(XmlUtility), exception);
            }

            return wordMl;
        }

        /// <summary>
        /// To remove the symbol in the xml content which added during open xml conversion
        /// </summary>
        /// <param name="wordMl"></param>
        /// <returns></returns>
        public static string RemoveSymbolTabsInWordMl(string wordMl)
        {
            // Null or empty input is returned as given.
            if (string.IsNullOrEmpty(wordMl))
            {
                return wordMl;
            }
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(wordMl);

                XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                nsmgr.AddNamespace("pkg", "http://schemas.microsoft.com/office/2006/xmlPackage");
                nsmgr.AddNamespace("w", XmlNamespaceUri);
                nsmgr.AddNamespace("a", "http://schemas.openxmlformats.org/drawingml/2006/main");
                nsmgr.AddNamespace("wp", "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing");

                // Selects each w:tab in a run of a body-level paragraph; tabs inside tables are
                // not reached.
                var hyperLinks = doc.SelectNodes("/pkg:package/pkg:part/pkg:xmlData/w:document/w:body/w:p/w:r/w:tab",
                    nsmgr);

                if (hyperLinks == null)
                {
                    return wordMl;
                }

                // For each such tab, the run's first w:rPr is removed, dropping that run's
                // formatting. In a run with several tabs, the first tab removes it and the later
                // ones find none.
                foreach (XmlNode child in hyperLinks)
                {
                    var parentNode = child.ParentNode;
                    if (parentNode != null)
                    {
                        var grandParentNode = parentNode.ChildNodes.Cast<XmlNode>()
                            .ToList().Find(node => node.Name == "w:rPr");

                        if (grandParentNode != null)
                        {
                            parentNode.RemoveChild(grandParentNode);
                        }
                    }
                }

                return doc.OuterXml;
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(typeof(XmlUtility), exception);
            }
            catch
            {
                // ignored
            }

            return wordMl;
        }

        /// <summary>
        /// Finding hyperlinks in xml content
        /// </summary>
        /// <param name="xmlData"></param>
        /// <param name="doc"></param>
        /// <param name="hrefList"></param>
        private static void FindingHyperlinksInWordMl(XmlNodeList xmlData, XmlDocument doc,
            Dictionary<int, string> hrefList)
        {
            // Each element is handled in its own try, so a failing entry, such as a duplicate key
            // on Add, is logged and the rest still run.
            foreach (XmlNode hyperLink in xmlData)
            {
                try
                {
                    if (hyperLink.Attributes != null)
                    {
                        // Looked up by qualified name, so the attribute must be written with the r
                        // prefix.
                        var rId = hyperLink.Attributes.GetNamedItem("r:id");
                        if (rId == null)
                        {
                            continue;
                        }

                        var relationId = rId.Value;
                        // The Target of the first Relationship with this Id becomes the link; an
                        // element with no matching relationship is skipped.
                        string xpath = "//*[local-name() = 'Relationship'][@Id = '" + relationId + "']/@Target";
                        var containxml = doc.SelectSingleNode(xpath);
                        if (containxml == null)
                        {
                            continue;
                        }

                        var href = containxml.InnerText;
                        var anchorAttribute = hyperLink.Attributes.GetNamedItem("w:anchor");
                        // Ids from different relationship parts can share digits. In that case the
                        // later one fails on Add. An id whose digits are missing or too many for an
                        // int, as generated ids have, is keyed in the order found, ahead of the others.
                        if (!int.TryParse(new string(relationId.Where(t => char.IsDigit(t)).ToArray()), out var relationIdCount))
                        {
                            relationIdCount = int.MinValue + hrefList.Count;
                        }
                        // Without w:anchor the target is stored as it is. Example: r:id rId12 with
                        // Target doc.htm gives key 12 and value doc.htm.
                        if (anchorAttribute == null)
                        {
                            hrefList.Add(relationIdCount, href);
                        }
                        else
                        {
                            // Target and anchor are joined with # before decoding, so doc.htm with
                            // anchor Sec%201 becomes doc.htm#Sec 1; a + also turns into a space.
                            var anchor = HttpUtility.UrlDecode(href + "#" + anchorAttribute.Value); // To decode special characters in value
                            // The decoded value is written back into the parsed document's anchor
                            // attribute as well as stored in the map.
                            anchorAttribute.Value = anchor; // To set value with special characters
                            hrefList.Add(relationIdCount, anchor);
                        }
                        
                    }
                }
                catch (Exception exception)
                {
                    LoggingHelper.LogException(typeof(XmlUtility), exception);
                }
               
            }
        }

        /// <summary>
        /// Check whether the last paragraph contains the empty table
        /// And table is not exist in the last paragraph with empty text or xml content
        /// </summary>
        /// <param name="wordMl">Document xml</param>
        /// <returns>Returns whether table exist in last paragraph or not</returns>
        public static bool IsTableExistInLastParagraph(string wordMl)
        {
            // True only when the last body-level table is followed by paragraphs with no run text,
            // up to w:sectPr or the end of the body. Empty input, no table, nothing after the
            // table, or a failure gives false.
            try
            {
                if (string.IsNullOrEmpty(wordMl))
                {
                    return false;
                }
                string originalWordMl = wordMl;
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(originalWordMl);

                XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                nsmgr.AddNamespace("pkg", "http://schemas.microsoft.com/office/2006/xmlPackage");
                nsmgr.AddNamespace("w", XmlNamespaceUri);

                // w:tbl[last()] picks the last direct table of the body; nested tables are not
                // considered.
                var tabNode = doc.SelectSingleNode("/pkg:package/pkg:part/pkg:xmlData/w:document/w:body/w:tbl[last()]",
                    nsmgr);
                if (tabNode != null)
                {
                    // A table that is the last node, or that is followed by a node that is not an
                    // element, gives false.
                    if (tabNode.NextSibling is XmlElement nextSibling)
                    {
                        return CheckLastParagraph(nextSibling, nsmgr);
                    }

                    return false;
                }
            }
            catch
            {
                // ignored
            }
           
            return false;
        }

        /// <summary>
        /// Check whether the table is exist in the body
        /// </summary>
        /// <param name="wordMl"></param>
        /// <returns></returns>
        public static bool IsTableExistInBody(string wordMl)
        {
            try
            {
                if (string.IsNullOrEmpty(wordMl))
                {
                    return false;
                }

                string originalWordMl = wordMl;
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(originalWordMl);

                XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                nsmgr.AddNamespace("pkg", "http://schemas.microsoft.com/office/2006/xmlPackage");
                nsmgr.AddNamespace("w", XmlNamespaceUri);

                // The // step finds a table at any depth, including one nested inside another
                // table's cell.
                var tables = doc.SelectSingleNode("/pkg:package/pkg:part/pkg:xmlData/w:document/w:body//w:tbl", nsmgr);
                if (tables != null)
                {
                    return true;
                }
            }
            catch
            {
                // ignored
            }

            return false;
        }


        /// <summary>
        /// Check whether the table is exist in the html
        /// </summary>
        /// <param name="html"></param>
        /// <returns></returns>
        public static bool IsTableExistInHtml(string html)
        {
            try
            {
                // Matches <table> or <table followed by whitespace and attributes, so <tbody> and
                // <tablex> do not count. The match is case-sensitive, so <TABLE> is not found. A
                // null input throws, is logged, and gives false.
                var count = Regex.Matches(html, @"<table(>|\s+[^>]*>)", RegexOptions.Singleline).Count;

                if (count > 0)
                {
                    return true;
                }
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(typeof(XmlUtility), exception);
            }
           
            return false;
        }

        /// <summary>
        /// Walks forward over consecutive paragraphs. Reaching w:sectPr, or a next sibling that is
        /// not an element, gives true; any other element, such as a table, gives false. Example:
        /// table, empty p, sectPr gives true; table, p with text, sectPr gives false.
        /// </summary>
        private static bool CheckLastParagraph(XmlNode selectSingleNode, XmlNamespaceManager ns)
        {
            if (selectSingleNode != null)
            {
                if (selectSingleNode is XmlElement paragraphElmnt && paragraphElmnt.Name == "w:p")
                {
                    var meetSurveyParagraphLastNode = paragraphElmnt.SelectNodes("w:r/w:t", ns);
                    if (meetSurveyParagraphLastNode != null)
                    {
                        // IsNullOrEmpty is used, so a w:t holding only spaces counts as text and
                        // ends the walk with false.
                        if (meetSurveyParagraphLastNode.Cast<XmlElement>().Any(xe => !string.IsNullOrEmpty(xe.InnerText)))
                        {
                            return false;
                        }

                        if (paragraphElmnt.NextSibling is XmlElement nextElmnt)
                        {
                            if (nextElmnt.Name == "w:sectPr")
                            {
                                return true;
                            }

                            // Each trailing empty paragraph adds one level of recursion.
                            if (nextElmnt.Name == "w:p")
                            {
                                return CheckLastParagraph(nextElmnt, ns);
                            }
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Get the paragraph count
        /// </summary>
        /// <param name="wordMl"></param>
        /// <returns></returns>
        public static int ParagraphCount(string wordMl)
        {
            try
            {
                if (string.IsNullOrEmpty(wordMl))
                {
                    return 0;
                }
                string originalWordMl = wordMl;
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(originalWordMl);

                XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                nsmgr.AddNamespace("pkg", "http://schemas.microsoft.com/office/2006/xmlPackage");
                nsmgr.AddNamespace("w", XmlNamespaceUri);

                // Counts only direct body paragraphs, not those inside tables. Empty, unparsable
                // or non-package input gives 0.
                var paragraphXmlNode = doc.SelectNodes("/pkg:package/pkg:part/pkg:xmlData/w:document/w:body/w:p",
                    nsmgr);

                if (paragraphXmlNode != null)
                {
                    return paragraphXmlNode.Count;
                }
            }
            catch
            {
                // ignored
            }
           

            return 0;
        }


        public static string GetModifiedWordXml(string wordMl)
        {
            // Makes the same edit as InsertParagraphInOpenXml but returns the main document part's
            // XML, a w:document element rather than the flat package. The converted file keeps the
            // added paragraph.
            try
            {
                if (string.IsNullOrEmpty(wordMl))
                {
                    return string.Empty;
                }
                // Insert additional paragraphs first
                var tempOpenXmlPath = new HtmlConverter(wordMl).GetMainDocumentPartStreamForRich(wordMl);

                using (WordprocessingDocument wordDoc =
                    WordprocessingDocument.Open(tempOpenXmlPath, true))
                {
                    Document document = wordDoc.MainDocumentPart.Document;
                    Body body = document.Body;
                    body.Append(new Paragraph(new Run(new Text("."))));

                    // Save document and return its xml
                    document.Save();

                    // OuterXml is read inside the using block while the package is still open.
                    return document.OuterXml;
                }
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(typeof(XmlUtility), exception);
            }
            catch
            {
                // ignored
            }
           
            return string.Empty;
        }

        /// <summary>
        /// To remove illegal characters in file title name
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string RemoveIllegalCharacters(this string value)
        {
            // value must not be null, since Replace is called on it before any check and outside
            // the try below.
            string returnValue = value.Replace(" ", "");
            returnValue = returnValue.Replace("(", "");
            returnValue = returnValue.Replace(")", "");
            returnValue = returnValue.Replace("/", "_");
            returnValue = returnValue.Replace("\\", "_");
            returnValue = returnValue.Replace("<", "");
            returnValue = returnValue.Replace(">", "");
            returnValue = returnValue.Replace(":", "_");
            returnValue = returnValue.Replace("+", "_");
            returnValue = returnValue.Replace("&", "_");
            returnValue = returnValue.Replace("\"", "_");
            returnValue = returnValue.Replace("'", "_");
            returnValue = returnValue.Replace("#", "");
            returnValue = returnValue.Replace("$", "");
            returnValue = returnValue.Replace("!", "");
            returnValue = returnValue.Replace("^", "");
            returnValue = returnValue.Replace("*", "");
            returnValue = returnValue.Replace("@", "");
            returnValue = returnValue.Replace("=", "");
            returnValue = returnValue.Replace("%", "");
            returnValue = returnValue.Replace("-", "");
            returnValue = returnValue.Replace("?", "");
            returnValue = returnValue.Replace(",", "");
            // A leading digit gets an underscore. Example: "3 Plan (A/B)?" loses its spaces,
            // brackets and ?, and / becomes _, giving "3PlanA_B" and then "_3PlanA_B".
            if (returnValue.Length > 0 && int.TryParse(returnValue.Substring(0, 1), out var result))
            {
                returnValue = "_" + returnValue;
            }

            try
            {
                // Each char failing XmlConvert.IsXmlChar is dropped. Surrogate halves fail that
                // test, so characters outside the Basic Multilingual Plane are removed.
                returnValue = new string(returnValue.Where(XmlConvert.IsXmlChar).ToArray());
            }
            catch
            {
                // ignored
            }
           
            return returnValue;
        }
        public static string GetDocumentUsingOOXML(string wordMl)
        {
            // Returns the converter's string, the same value the methods above open as a file
            // path; empty input gives an empty string.
            if (string.IsNullOrEmpty(wordMl))
            {
                return string.Empty;
            }
            return new HtmlConverter(wordMl).GetMainDocumentPartStreamForRich(wordMl);
        }
        public static WordprocessingDocument GetDocumentByPackageML(string wordMl)
        {
            // The document comes straight from the converter, and the caller owns and disposes it.
            if (string.IsNullOrEmpty(wordMl))
            {
                return null;
            }

            return new HtmlConverter(wordMl).GetDocumentByPackageML(wordMl);
        }
         public static MemoryStream GetPackageStream(string wordMl)
        {
            // Null or empty input gives null instead of an empty stream.
            if (string.IsNullOrEmpty(wordMl))
            {
                return null; 
            }
         // The converter's bytes are copied into a new stream. After Write the position is at the
         // end, so a reader must set Position to 0 first.
         var use=   HtmlConverter.GetPackageStream(wordMl);
            MemoryStream memoryStream = new MemoryStream();
            memoryStream.Write(use, 0, use.Length);
            return memoryStream;
        }
    }
}
