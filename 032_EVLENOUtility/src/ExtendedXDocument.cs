/*
 * Wraps a copy of an XDocument and builds positional XPath strings for its elements and
 * attributes, caching them per node. GetXPath is the entry point. On a cache miss it builds the
 * path and then stores it. For an element, GetAbsoluteXPath recurses up to the root and joins the
 * RelativeXPath segments, each indexed by IndexPosition. Only GetXPath writes to the cache; the
 * other methods only read it, to reuse paths that are already stored.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace EVLENO.Utility
{
    public class ExtendedXDocument : XDocument
    {
        /// <summary>
        /// Maps each node object to its computed XPath; entries stay for the life of the document.
        /// </summary>
        private readonly Dictionary<XObject, string> _xPaths = new Dictionary<XObject, string>();

        public ExtendedXDocument(XDocument xDocument)
            : base(xDocument)
        {
        }

        public string GetXPath(XObject xObject)
        {
            string xPath = null;
            try
            {
                // A missing key makes the indexer throw, and the catch block then computes and
                // stores the path. A node that is neither an element nor an attribute is cached
                // with a null path.
                xPath = _xPaths[xObject];
            }
            catch (Exception)
            {
                var xElement = xObject as XElement;
                if (xElement != null)
                    xPath =  GetAbsoluteXPath(xElement);
                else
                {
                    var xAttribute = xObject as XAttribute;
                    if (xAttribute != null)
                        xPath =  XmlUtility.GetAbsoluteXPath(xAttribute);
                }
                _xPaths.Add(xObject, xPath);
            }
            return xPath;
        }

        private string RelativeXPath(XElement e)
        {
            string xPath;
            if (!_xPaths.TryGetValue(e, out xPath))
            {
                int index = IndexPosition(e);
                string name = e.Name.LocalName;
                string ns = e.GetPrefixOfNamespace(e.Name.NamespaceName);
                ns = string.IsNullOrEmpty(ns) ? string.Empty : ns + ":";

                // The root (index -1) gets no predicate, e.g. "/Tables". Every other element is
                // indexed even when it is an only child, e.g. "/Table[1]". A namespace with no
                // declared prefix, including a default namespace, adds no prefix.
                xPath = index == -1 ? "/" + ns + name : string.Format("/" + ns +
                    "{0}[{1}]", name, index);
            }
            return xPath;
        }

        public int IndexPosition(XElement element)
        {
            if (element == null) throw new ArgumentNullException("element");
            // The result is a 1-based position counted only among siblings with the same expanded
            // name. -1 means the element has no parent element, as with the document root.
            if (element.Parent == null) return -1;
            int i = 1;
            foreach (XElement sibling in element.Parent.Elements(element.Name))
            {
                if (sibling == element) return i;
                i++;
            }
            throw new InvalidOperationException("element has been removed from its parent.");
        }
        /// <summary>
        /// Gets the absolute XPath to given element.
        /// 
        /// For example, "/Tables/Table[1]/Rows/Row[5]"
        /// 
        /// The general form is: parent-full-xpath + "/" + element-name + "[" + element-sibling-index + "]"
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The xpath.</returns>
        public string GetAbsoluteXPath(XElement element)
        {
            if (element == null)
                return string.Empty; // Reached the parent of the root node
            string xPath;
            if (!_xPaths.TryGetValue(element, out xPath))
            {
                string parentPath = element.Parent != null ? GetAbsoluteXPath(element.Parent) : string.Empty;
                string relativePath = RelativeXPath(element);
                xPath = parentPath + relativePath;
            }
            return xPath;
        }
    }
}
