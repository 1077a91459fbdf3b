/*
 * Turns the content controls of a document into an XML document that follows a schema. BuildXml
 * runs Director over the controls and picks one root node, asking the caller when there are
 * several. It writes the node tree recursively into an XDocument while recording each control's
 * XPath in the caller's hashtable. If the result then fails schema validation, it inserts empty
 * elements for mandatory schema elements that are missing. The schema's element and attribute form
 * settings decide whether names carry the target namespace.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using EVLENO.DataGenerator.Builder;
using EVLENO.Utility;
using EVLENO.XSD;
using Element = EVLENO.XSD.Element;

namespace EVLENO.DataGenerator
{
    public class XmlDirector : IDisposable
    {
        private const string XsdInstanceNamespace = "http://www.w3.org/2001/XMLSchema-instance";
        /// <summary>
        /// Schema forms.
        /// </summary>
        private const string Qualified = "qualified";
        private const string UnQualified = "unqualified";
        private const string XsiPrefix = "xsi";
        private const string NsPrefix = "ns";

        /// <summary>
        /// Controls given to the constructor; after Dispose clears this, BuildXml returns null.
        /// </summary>
        private List<ContentControlEx> _contentControlExs = null;
        private string _location;
        private string _namespaceUri;
        private XNamespace _xmlns;

        /// <summary>
        /// Filled from the schema by BuildXml and compared with "qualified" to choose namespaced
        /// names for attributes and elements.
        /// </summary>
        private string _attributeQualifier = string.Empty;
        private string _elementQualifier = string.Empty;

        public XmlDirector(List<ContentControlEx> contentControlExs)
        {
            _contentControlExs = contentControlExs;
        }

        /// <summary>
        /// Chooses one root among several built nodes; returning null makes BuildXml return null.
        /// </summary>
        public delegate Node MultipleRootEventHandler(List<Node> nodes);

        /// <summary>
        /// Converts OOXML into Xml string based on Schema.
        /// <para>3 Steps to convert:</para>
        /// 1.Validating Schema.
        /// 2.Creating an Xml.
        /// 3.Validating Xml against Schema.
        /// </summary>
        /// <param name="schema">Schema/XSD.</param>
        /// <param name="multipleRootEventHandler">Multiple root Event (XSD with multiple root is not supported by Word).</param>
        /// <param name="generateMandatoryElements">Generates mandatory/empty element based on schema.</param>
        /// <param name="hashtable">Collects the XPath of each created node by its content control id.</param>
        /// <param name="ignoreRichText"></param>
        /// <returns>Created XDocument.</returns>
        public XDocument BuildXml(Schema schema, XmlDirector.MultipleRootEventHandler multipleRootEventHandler, Hashtable hashtable, bool generateMandatoryElements = true, bool ignoreRichText = false)
        {
            long timer = LoggingHelper.LogOperationStart(typeof(XmlDirector), "BuildXml");

            // A null hashtable or a null control list returns null, while a null node list from
            // Director returns an empty document.
            if (hashtable == null) return null;
            _elementQualifier = schema.ElementQualifier;
            _attributeQualifier = schema.AttributeQualifier;
            _namespaceUri = schema.SchemaUri;
            _location = schema.Location;

            _xmlns = XNamespace.Get(_namespaceUri);
            if (_contentControlExs == null) return null;
            // Every control gets the same IgnoreRichText flag, which makes its WordMl empty when
            // set.
            _contentControlExs.ForEach(cc => cc.IgnoreRichText = ignoreRichText);
            var director = new Director(_contentControlExs, schema);
            List<Node> nodes = director.Build();
            XDocument doc = new XDocument();

            Node node = null;
            if (nodes == null) return doc;

            if (nodes.Count > 0)
            {
                node = nodes[0];
            }
            // With more than one root and no handler, the first node is used.
            if (nodes.Count > 1 && multipleRootEventHandler != null)
            {
                node = multipleRootEventHandler(nodes);
                if (node == null) return null;
            }

            CreateXmlForNode(doc, node, doc.Root, hashtable, ignoreRichText);
            // The non-short-circuit & means validation always runs, even when mandatory elements
            // are not wanted.
            if (!schema.Validate(doc) & generateMandatoryElements)
            {
                CreateMissingMandatoryElements(schema, doc);
            }


            LoggingHelper.LogOperationEnd(typeof(XmlDirector), timer, "BuildXml");

            return doc;
        }

        private void CreateMissingMandatoryElements(Schema schema, XDocument doc)
        {
            // The comparison starts at document level, with the schema's root elements against the
            // document's top elements.
            FindMissingElement(schema.RootElements, doc.Elements().ToList(), doc);
        }

        private void FindMissingElement(IList<Element> schemaElements, IList<XElement> docElements, XContainer containerElement)
        {
            foreach (var schemaElement in schemaElements)
            {
                // Matching is by local name only, and only the first match is examined, so
                // repeated elements after the first are not descended into.
                XElement element = docElements.FirstOrDefault(de => de.Name.LocalName == schemaElement.Name);

                if (element == null)
                {
                    if (schemaElement.MinOccur != 0)
                    {

                        // Example: a missing element with MinOccur 2 gets two empty copies.
                        for (int i = 0; i < schemaElement.MinOccur; i++)
                        {
                            //This operation creates Missing Mandatory Elements which is common for all cases!

                            var newElement = string.Equals(_elementQualifier, Qualified) ? new XElement(_xmlns + schemaElement.Name) :
                                new XElement(schemaElement.Name);
                            // Each copy is placed after the nearest earlier schema sibling already
                            // present, or first in the container; copies take the target namespace
                            // when the element form is qualified.
                            var previousElement = FindPreviousElement(schemaElement, containerElement);
                            if (previousElement != null)
                            {
                                previousElement.AddAfterSelf(newElement);
                            }
                            else
                            {
                                containerElement.AddFirst(newElement);
                            }
                        }
                    }
                }
                else
                {
                    // Elements that exist but have no child elements are not descended into, so
                    // their mandatory children are not added.
                    if (element.HasElements)
                    {
                        FindMissingElement(schemaElement.SubElements, element.Elements().ToList(), element);
                    }
                }
            }
        }

        private XElement FindPreviousElement(Element schemaElement, XContainer containerElement)
        {
            // Walks the schema siblings backward from the element's position, in the parent's
            // SubElements or the schema roots for a top element, and returns the first one already
            // in the container. For siblings A, B, C and element C, it tries B, then A.
            List<Element> parentSubElements = schemaElement.ParentElement == null ? schemaElement.Schema.RootElements : schemaElement.ParentElement.SubElements;
            for (int i = parentSubElements.IndexOf(schemaElement) - 1; i >= 0; i--)
            {
                var previousElement = parentSubElements[i];
                var findPreviousElement = containerElement.Elements().FirstOrDefault(de => de.Name.LocalName == previousElement.Name);
                if (findPreviousElement != null)
                {
                    return findPreviousElement;
                }
            }

            return null;
        }
        private void CreateXmlForNode(XContainer xContainer, Node node, XElement parentNode, Hashtable hashtable, bool ignoreRichText)
        {
            long timer = LoggingHelper.LogOperationStart(typeof(XmlDirector), "CreateXmlForNode");
            try
            {
                if (node == null) return;
                // An empty name skips the node together with its whole subtree.
                if (string.IsNullOrEmpty(node.Name)) return;      //Skip empty node!

                XElement element = null;
                // Dummy nodes write nothing themselves; their children are written straight into
                // the parent element.
                if (node.IsDummy)
                {
                    element = parentNode;
                }
                else
                {
                    XNamespace xsn = XsdInstanceNamespace;
                    // The root is always in the target namespace. It declares the ns and xsi
                    // prefixes and sets xsi:schemaLocation to the namespace URI and location
                    // joined by a space.
                    if (parentNode == null)
                    {
                        XNamespace xsiLocation = XNamespace.Get(_namespaceUri + " " + _location);
                        element = new XElement(_xmlns + node.Name);
                        element.Add(new XAttribute(XNamespace.Xmlns + NsPrefix, _namespaceUri));
                        element.Add(new XAttribute(XNamespace.Xmlns + XsiPrefix, xsn));
                        element.Add(new XAttribute(xsn + "schemaLocation", xsiLocation));
                        xContainer.Add(element);
                    }
                    else
                    {
                        string endPath = string.Empty;
                        if (node is AttributeNode)
                        {
                            // Attribute nodes are added to the parent element and leave element
                            // null.
                            var xAttribute = string.Equals(_attributeQualifier, Qualified) ? new XAttribute(_xmlns + node.Name, node.Value) :
                                new XAttribute(node.Name, node.Value);

                            parentNode.Add(xAttribute);

                            endPath = XmlUtility.GetAbsoluteXPath(xAttribute);
                            if (node.ContentControlId != null)
                            {
                                // Only the first XPath recorded for a control ID is kept; later
                                // nodes with the same ID do not overwrite it.
                                if (!hashtable.ContainsKey(node.ContentControlId))
                                {
                                    hashtable.Add(node.ContentControlId, endPath);
                                }
                            }
                        }
                        else
                        {
                            element = string.Equals(_elementQualifier, Qualified) ? new XElement(_xmlns + node.Name, node.Value) :
                                new XElement(node.Name, node.Value);
                            if (node.Nillable)
                            {
                                // xsi:nil is written as true for an empty or null value and as
                                // false otherwise.
                                var isNil = string.IsNullOrEmpty(node.Value);
                                var attach = new XAttribute(xsn + "nil", isNil);
                                element.Add(attach);
                            }
                            if (node.IsCustomXML)
                            {
                                element.SetValue(node.Value);
                            }
                            parentNode.Add(element);
                            endPath = XmlUtility.GetAbsoluteXPath(element);
                            if (node.ContentControlId != null)
                            {
                                if (!hashtable.ContainsKey(node.ContentControlId))
                                {
                                    hashtable.Add(node.ContentControlId, endPath);
                                }
                            }
                        }
                    }
                }

                if (node.ChildNodes == null) return;
                foreach (Node childNode in node.ChildNodes)
                {
                    CreateXmlForNode(xContainer, childNode, element, hashtable, ignoreRichText);
                }

                #region RichText Case
                // Once the children are written, their markup is read back as inner XML. The child
                // elements and text are removed, and the whole string is added back as one CDATA
                // section.
                if (node.IsCData)
                {
                    if (element != null)
                    {
                        var xmlReader = element.CreateReader();
                        xmlReader.MoveToContent();
                        var tt = xmlReader.ReadInnerXml();
                        element.Elements().Remove();
                        element.Value = string.Empty;
                        var cDdata = new XCData(tt);
                        element.Add(cDdata);
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // A failure is logged and ends processing of this node and its remaining children,
                // while the caller continues with the next sibling.
                LoggingHelper.LogException(GetType(), ex);
            }
            LoggingHelper.LogOperationEnd(typeof(XmlDirector), timer, "CreateXmlForNode");
        }

        /// <summary>
        /// Only drops the reference to the control list; the controls themselves are left as they
        /// are.
        /// </summary>
        public void Dispose()
        {
            _contentControlExs = null;
        }
    }
}
