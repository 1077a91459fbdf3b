/*
 * Edits WordprocessingML in several ways. It unwraps content controls from hyperlinks and blanks
 * hyperlink field targets, strips drawings from comments, adds a spacer paragraph after block
 * controls, writes a converted stream to a temp file, and builds positional XPaths for
 * XmlElements. Each string-based method loads a flat-OPC package (pkg:package with
 * pkg:part/pkg:xmlData) into an XmlDocument, edits it in place and returns the serialized XML.
 * Failures are logged through LoggingHelper, and the method then returns its input or an empty
 * string instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using NotesFor.HtmlToOpenXml;
using Text = DocumentFormat.OpenXml.Wordprocessing.Text;
using Microsoft.Office.Core;
using System.Web;

namespace EVLENO.Utility
{
    public static partial class XmlUtility
    {
        internal static readonly CultureInfo CultureUs = new CultureInfo("en-US");
        private static object lockObject = new object();
        private static bool InThread = false;

        /// <summary>
        /// Adds the extra paragraph.
        /// </summary>
        /// <param name="referenceElement">The reference element.</param>
        public static void AddExtraParagraph(OpenXmlElement referenceElement)
        {
            if (referenceElement == null)
                return;

            var operationId = LoggingHelper.LogOperationStart(typeof(XmlUtility),"AddExtraParagraph");

            try
            {
                // Only block-level content controls get the extra paragraph; any other element
                // type is left untouched.
                if (referenceElement is SdtBlock)
                {
                    var control = referenceElement as SdtBlock;
                    //Ignore those content controls that are Text, DropDownList,ComboBox and Date
                    if (control.Descendants<SdtContentText>().FirstOrDefault() == null
                        && control.Descendants<SdtContentDropDownList>().FirstOrDefault() == null
                        && control.Descendants<SdtContentComboBox>().FirstOrDefault() == null
                        && control.Descendants<SdtContentDate>().FirstOrDefault() == null)
                    {
                        // The filler is a paragraph with one bold run of four spaces. Space =
                        // Preserve writes xml:space="preserve", so the spaces are kept rather than
                        // collapsed.
                        var elemParagraph = new Paragraph(

                            new Run(new RunProperties(new Bold()), new Text("    ") { Space = SpaceProcessingModeValues.Preserve })

                            );

                        control.InsertAfterSelf(elemParagraph);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown. The finally block closes the operation
                // opened above whether or not the insertion succeeded.
                LoggingHelper.LogException(typeof(XmlUtility), ex);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(typeof(XmlUtility), operationId, "AddExtraParagraph");
            }
        }

        public static string RemoveHyperlinkControls(string wordMl)
        {
            try
            {
                // Only content controls inside the main document body are processed; other package
                // parts are not searched.
                const string srcXPath = "/pkg:package/pkg:part/pkg:xmlData/w:document/w:body";
                var xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(wordMl);

                var bodyNsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
                bodyNsmgr.AddNamespace("pkg", @"http://schemas.microsoft.com/office/2006/xmlPackage");
                bodyNsmgr.AddNamespace("w", XmlNamespaceUri);

                var bodyNode = xmlDoc.SelectSingleNode(srcXPath, bodyNsmgr);
                // If there is no body or no control, nothing needs to change, so the original
                // string is returned rather than a reserialized copy.
                if (bodyNode == null)
                    return wordMl;

                var nodes = bodyNode.SelectNodes(".//w:sdt", bodyNsmgr);
                if (nodes == null || nodes.Count == 0)
                    return wordMl;

                // Unwrapping hyperlinks and rewriting field text wait until after the scan; only
                // the dataBinding removal happens while the controls are being walked.
                var hyperlinkNodesToRemove = new List<XmlNode>();
                var hyperlinkTextNodesToRemove = new List<XmlNode>();
                foreach (XmlNode node in nodes)
                {
                    if (node.ParentNode != null)
                    {
                        var parentNode = node.ParentNode;
                        // Remove the data bindings element from source
                        if (parentNode != null)
                        {
                            // Only the first dataBinding found under the control is removed, which
                            // unbinds the control from its custom XML data.
                            var bindingsNode = node.SelectSingleNode(".//w:dataBinding", bodyNsmgr);
                            if (bindingsNode != null)
                                bindingsNode.ParentNode?.RemoveChild(bindingsNode);


                            // Remove the Hyperlink Controls
                            if (parentNode.LocalName.ToLower() == "hyperlink")
                                hyperlinkNodesToRemove.Add(node);
                            // Update the text which is in the child node
                            else if (parentNode.LocalName.ToLower() == "p")
                            {
                                // This picks up every hyperlink field instruction in the whole paragraph,
                                // not just those near the control, so a paragraph holding several
                                // controls can contribute the same nodes more than once.
                                var textNodes = parentNode.SelectNodes(".//w:r/w:instrText", bodyNsmgr);
                                if (textNodes != null && textNodes.Count > 0)
                                {
                                    // Only field codes whose text starts with HYPERLINK, ignoring
                                    // leading spaces and case, are kept. E.g. ' HYPERLINK \l "bm1"
                                    // ' matches, while ' PAGE ' does not.
                                    hyperlinkTextNodesToRemove.AddRange(textNodes.Cast<XmlNode>().Where(x => x.InnerText.TrimStart().StartsWith("HYPERLINK", StringComparison.OrdinalIgnoreCase)));
                                }
                            }
                        }
                    }
                }

                // Remove the Hyperlink Controls
                if (hyperlinkNodesToRemove.Count > 0)
                {
                    foreach (var node in hyperlinkNodesToRemove)
                    {
                        if (node.ParentNode != null)
                        {
                            var parentNode = node.ParentNode;
                            var grandParentNode = parentNode.ParentNode;
                            // When two controls share one hyperlink, the second finds the
                            // hyperlink already detached, so its grandparent is null and it is
                            // skipped.
                            if (grandParentNode != null)
                            {
                                // Unwraps the hyperlink. Each child that has children of its own
                                // is cloned into the grandparent just before the hyperlink, and
                                // the hyperlink is then removed. Childless children and the
                                // hyperlink's attributes are dropped. E.g.
                                // <w:p><w:hyperlink><w:sdt>…</w:sdt></w:hyperlink></w:p> becomes
                                // <w:p><w:sdt>…</w:sdt></w:p>.
                                foreach (XmlNode childNode in parentNode.ChildNodes.Cast<XmlNode>().Where(x => x.HasChildNodes).ToList())
                                {
                                    var newNode = childNode.Clone();
                                    grandParentNode.InsertBefore(newNode, parentNode);
                                }

                                grandParentNode.RemoveChild(parentNode);
                            }
                        }
                    }

                }

                // Remove hyperlink text
                if (hyperlinkTextNodesToRemove.Count > 0)
                {
                    foreach (var node in hyperlinkTextNodesToRemove)
                    {
                        // Replacing the whole instruction keeps only the field keyword and drops
                        // its target and switches. A node listed twice is simply set to the same
                        // text again.
                        node.InnerText = " HYPERLINK ";
                    }
                }

                return xmlDoc.OuterXml;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(XmlUtility), ex);
            }

            return wordMl;
        }

        /// <summary>
        /// Writes to file.
        /// </summary>
        /// <param name="wordMl">The word ml.</param>
        /// <returns>Temporary file having word ml as content</returns>
        public static string WriteToFile(string wordMl)
        {
            try
            {
                using (var ms = new HtmlConverter(wordMl).GetMainDocumentPartStream(wordMl))
                {
                    // GetTempFileName creates an empty file with a unique name, and
                    // FileMode.Create then overwrites it with the stream contents. The file stays
                    // on disk, and the caller receives its path.
                    var file = Path.GetTempFileName();
                    var fs = new FileStream(file, FileMode.Create);
                    ms.WriteTo(fs);
                    fs.Close();
                    return file;
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(XmlUtility), ex);
            }
            catch
            {
            }
            // An empty string means failure, so callers must check for it before opening the path.
            return string.Empty;
        }

        /// <summary>
        /// Ms Word does not show the images that are coming from the client HTML.
        /// </summary>
        /// <param name="wordMl">The word ml.</param>
        /// <returns></returns>
        public static string HandleImageInComments(string wordMl)
        {
            try
            {
                if (String.IsNullOrEmpty(wordMl))
                    return wordMl;

                var xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(wordMl);

                var bodyNsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
                bodyNsmgr.AddNamespace("pkg", @"http://schemas.microsoft.com/office/2006/xmlPackage");
                bodyNsmgr.AddNamespace("w", XmlNamespaceUri);

                // Only drawings that are direct children of runs in comment paragraphs match;
                // drawings nested deeper, e.g. in a table inside a comment, are kept.
                var nodes = xmlDoc.SelectNodes("/pkg:package/pkg:part/pkg:xmlData/w:comments/w:comment/w:p/w:r/w:drawing", bodyNsmgr);

                if (nodes != null)
                {
                    foreach (XmlNode node in nodes)
                    {
                        var parentNode = node.ParentNode;
                        parentNode?.RemoveChild(node);
                    }

                    // Once the query has run, the reserialized document is returned even if no
                    // drawing was found.
                    return xmlDoc.OuterXml;
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(XmlUtility), ex);
            }
            catch
            {
            }
            return wordMl;
        }

        /// <summary>
        /// Method to get the xpath of with specified namespaces.
        /// </summary>
        /// <param name="element">  Xml element</param>
        /// <param name="namespaceManager">  Xml  namespace manager</param>
        /// <returns></returns>
        public static string GetXPath(this XmlElement element, XmlNamespaceManager namespaceManager)
        {
            // Uses the qualified name with its prefix, so every prefix on the element and its
            // ancestors must be registered in namespaceManager for the sibling query to resolve.
            string xpath = "/" + element.Name;
            var parentElement = element.ParentNode as XmlElement;
            if (parentElement != null)
            {
                XmlNodeList matchingSiblings = parentElement.SelectNodes(element.Name, namespaceManager);
                // A position predicate is added only when the parent has more than one child of
                // this name. E.g. the third of three w:p elements gives "/w:p[3]", while a lone
                // w:body gives "/w:body".
                if (matchingSiblings != null && matchingSiblings.Count > 1)
                {
                    int position = 1;
                    foreach (var sibling in matchingSiblings)
                    {
                        var el = sibling as XmlElement;
                        if (el == element) break;
                        position++;
                    }
                    xpath += "[" + position + "]";
                }

                // Recursion stops at the document element, whose parent is the XmlDocument rather
                // than an XmlElement, so the path begins at the root element, e.g.
                // "/pkg:package/…".
                xpath = GetXPath(parentElement, namespaceManager) + xpath;
            }

            return xpath;
        }
    }
}
