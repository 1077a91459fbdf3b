/*
 * Turns a schema element of simple type into data Nodes. Construct() returns a bare named node,
 * while Construct(list) builds a dummy root with one child per Word content control. Each child's
 * value is chosen from the control's rich-text, HTML, placeholder and Office-version flags. Rich
 * HTML markup is first cleaned by RemoveErrorImage, which edits the raw package XML string, and
 * values that fail an enumeration check are blanked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using EVLENO.Utility;
using EVLENO.XSD;
using Word = Microsoft.Office.Interop.Word;

namespace EVLENO.DataGenerator.Builder
{
    public class SimpleTypeBuilder : AbstractTypeBuilder
    {

        /// <summary>
        /// Null when the element's type is not a SimpleType, which makes Construct() return null.
        /// </summary>
        private readonly SimpleType _simpleType;
        /// <summary>
        /// Cache for Construct(); once set, later calls return the same instance.
        /// </summary>
        private Node _node;

        public SimpleTypeBuilder(Element element)
            : base(element)
        {
            _simpleType = element.Type as SimpleType;
        }

        public override Node Construct()
        {
            if (_simpleType == null || _node != null) return _node;
            _node = new Node(_simpleType.Name, "");
            return _node;
        }

        public override Node Construct(List<ContentControlEx> cclist)
        {
            var opnameId = LoggingHelper.LogOperationStart(typeof(SimpleTypeBuilder), "Construct");

            // Stays null when cclist is null, so callers get null rather than an empty dummy root.
            Node node = null;

            if (cclist != null)
            {
                // Dummy root: each control becomes one child, so a list of three controls yields a
                // root with three children in list order.
                node = new Node("", "") { IsDummy = true };
                foreach (var cc in cclist)
                {
                    var value = string.Empty;
                    // Controls that are both read-only and set to use HTML skip value extraction
                    // and get a node with an empty value.
                    if (!cc.IsReadOnly || !cc.UseHtmlForRichText)
                    {
                        if (cc.IsRichText && this.XsdElement.IsHtml)
                        {
                            // A showing placeholder keeps WordMl only on Office version 15 or
                            // later when the markup is not empty; for example, version 14 always
                            // yields an empty value here.
                            if (cc.ShowingPlaceHolder)
                            {
                                if (cc.OfficeVersion >= 15 && !cc.IsMlEmpty)
                                {
                                    value = cc.WordMl;
                                }
                                else
                                {
                                    value = string.Empty;
                                }
                            }
                            else
                            {
                                var mlText = cc.WordMl;
                                // Older versions have the markup passed through
                                // XmlUtility.InsertExtraPara before image cleanup.
                                if (cc.OfficeVersion < 15)
                                {
                                    mlText = XmlUtility.InsertExtraPara(mlText);
                                }
                                mlText = this.RemoveErrorImage(mlText);
                                // The cleaned markup is used only when the control is not set to
                                // use HTML; otherwise Html replaces it.
                                value = cc.UseHtmlForRichText ? cc.Html : mlText;
                            }
                        }
                        else if (cc.IsRichText)
                        {
                            value = cc.WordMl;
                        }
                        else
                        {
                            value = cc.ControlText;
                        }

                        // For enum types the value survives only if the control's plain text
                        // equals an element name of the type; text "Yes" is kept only when an
                        // element named "Yes" exists, otherwise the value becomes empty.
                        if (cc.Element != null && cc.Element.Type != null && cc.Element.Type.IsEnum)
                        {
                            value = cc.Element.Type.Elements.Exists(elem => elem.Name == cc.ControlText) ? value : string.Empty;
                        }
                    }
                    // Every control yields a node, even skipped ones, named after the schema
                    // element and keyed by sequence number and group.
                    var node1 = new Node(XsdElement.Name, value, cc.SequenceNo.ToString(), cc.GroupId)
                    {
                        ParentId = cc.ParentId,
                        IsCustomXML = cc.IsRichText,
                        ContentControlId = cc.BaseObject.ID,
                        Nillable = this.XsdElement.Nillable
                    };
                    node.AddChild(node1, null);
                }
            }

            LoggingHelper.LogOperationEnd(typeof(SimpleTypeBuilder), opnameId, "Construct");

            return node;
        }

        /// <summary>
        /// When the control's WordMl has a drawing inside a run of a body paragraph, this searches
        /// the active document's Open XML for a table nested in a content control inside a table
        /// cell. If there is none and the paragraph after the document's last table holds only a
        /// carriage return, a paragraph is inserted there. Exceptions from the Word and XML calls
        /// are swallowed.
        /// </summary>
        private static void CheckTableExistenceInLastParagraph(Word.Tables tables, ContentControlEx control)
        {
            var wordml = control.WordMl;
            if (string.IsNullOrEmpty(wordml))
            {
                return;
            }

            if (tables.Count > 0)
            {
                // Picks the table whose range ends furthest into the document; despite its name,
                // lastRow is a table.
                var lastRow = tables.Cast<Word.Table>().ToList().OrderBy(tbl => tbl.Range.End).LastOrDefault();
                if (lastRow != null)
                {
                    var origDoc = new XmlDocument();
                    origDoc.LoadXml(wordml);

                    var nsmgr = new XmlNamespaceManager(origDoc.NameTable);
                    nsmgr.AddNamespace("pkg", "http://schemas.microsoft.com/office/2006/xmlPackage");
                    nsmgr.AddNamespace("w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");

                    // Both queries read the third pkg:part of the flat package.
                    var tbl = origDoc.SelectSingleNode("/pkg:package/pkg:part[3]/pkg:xmlData/w:document/w:body/w:p/w:r/w:drawing", nsmgr);

                    if (tbl != null)
                    {
                        try
                        {
                            var document = control.BaseObject.Application.ActiveDocument;
                            var range = document.Range();
                            var controlml = range.WordOpenXML;

                            var srcDoc = new XmlDocument();
                            srcDoc.LoadXml(controlml);

                            tbl = srcDoc.SelectSingleNode("/pkg:package/pkg:part[3]/pkg:xmlData/w:document/w:body/w:tbl/w:tr/w:tc/w:sdt/w:sdtContent/w:tbl", nsmgr);
                            if (tbl == null)
                            {
                                var paralast = lastRow.Range.Next(Unit: Word.WdUnits.wdParagraph, Count: Type.Missing);
                                if (paralast != null && paralast.Text == "\r")
                                {
                                    paralast.InsertParagraph();
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes every occurrence of an image Target's second comma-separated piece when that
        /// piece is exactly 2062 characters long. It returns the edited original when the matched
        /// Relationships element has children and the result is non-empty. Otherwise, or on any
        /// exception, it returns the re-serialized XML, or the input unchanged if parsing failed.
        /// </summary>
        private string RemoveErrorImage(string wordMl)
        {
            try
            {
                var orgMl = wordMl;
                var origDoc = new XmlDocument();
                origDoc.LoadXml(wordMl);

                var nsmgr = new XmlNamespaceManager(origDoc.NameTable);
                nsmgr.AddNamespace("pkg", "http://schemas.microsoft.com/office/2006/xmlPackage");
                nsmgr.AddNamespace("w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
                var para = origDoc.SelectSingleNode("/pkg:package/pkg:part[3]/pkg:xmlData/w:document/w:body/w:p", nsmgr);

                var table = origDoc.SelectSingleNode("/pkg:package/pkg:part[3]/pkg:xmlData/w:document/w:body/w:tbl[position()=last()]", nsmgr);
                try
                {
                    // From here wordMl holds the parser's re-serialization, which is searched for
                    // the piece, while removals go into the untouched original orgMl.
                    wordMl = origDoc.OuterXml;
                }
                catch
                {
                }

                var nodes = origDoc.GetElementsByTagName("Relationships").Cast<XmlNode>().ToList();
                // Only the first Relationships element whose content mentions "image" is examined.
                var node = nodes.Find(elem => elem.InnerXml.Contains("image"));
                if (node.HasChildNodes)
                {
                    foreach (XmlNode childnode in node.ChildNodes)
                    {
                        if (childnode.OuterXml.Contains("/relationships/image"))
                        {
                            if (childnode.Attributes != null)
                            {
                                var values = childnode.Attributes.GetNamedItem("Target").InnerXml.Split(',');
                                if (values.Count() > 1)
                                {
                                    // A Target of "a," followed by 2062 characters matches; a
                                    // Target with no comma is skipped.
                                    if (values[1].Length == 2062)
                                    {
                                        var wordmlValue = values[1];
                                        if (wordMl.Contains(wordmlValue))
                                        {
                                            orgMl = orgMl.Replace(wordmlValue, string.Empty);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(orgMl))
                    {
                        return orgMl;
                    }
                }
            }
            catch
            {
            }

            return wordMl;
        }
    }
}
