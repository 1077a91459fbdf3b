// Stands in for Office's custom XML parts of a document (CustomXMLParts, CustomXMLPart, CustomXMLNode(s),
// CustomXMLPrefixMappings): each part is an XmlDocument with a "{GUID}" id, queried by XPath with the part's
// prefix mappings (Word's automatic ns0, ns1, … and those added, or those a content control's mapping names),
// and saved with the document.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.Office.Core;

namespace Microsoft.Office.Model
{
    public sealed class CustomXmlParts : CustomXMLParts
    {
        private readonly WordDocument _document;
        internal readonly List<CustomXmlPart> Items = new List<CustomXmlPart>();

        public CustomXmlParts(WordDocument document)
        {
            _document = document;
        }

        public dynamic Application => _document.WordApplication;
        /// <summary>
        /// Counts only the parts added here or read from a file. Word's own collection also lists
        /// its built-in parts, such as the core document properties, so a new Word document does
        /// not count zero.
        /// </summary>
        public int Count => Items.Count;

        public CustomXMLPart Add(string XML = "", object SchemaCollection = null)
        {
            var part = new CustomXmlPart(this, "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}");
            if (!string.IsNullOrEmpty(XML)) part.LoadXML(XML);
            Items.Add(part);
            _document.Saved = false;
            return part;
        }

        internal void Remove(CustomXmlPart part) => Items.Remove(part);

        public IEnumerator GetEnumerator() => Items.ToList().GetEnumerator();
    }

    public sealed class CustomXmlPart : CustomXMLPart
    {
        private readonly CustomXmlParts _parts;
        private readonly XmlDocument _xml = new XmlDocument();
        private readonly PrefixMappings _mappings;

        public CustomXmlPart(CustomXmlParts parts, string id)
        {
            _parts = parts;
            Id = id;
            _mappings = new PrefixMappings(_xml);
        }

        public dynamic Application => _parts.Application;
        public string Id { get; }
        public string NamespaceURI => _xml.DocumentElement?.NamespaceURI ?? string.Empty;
        public string XML => _xml.OuterXml;
        public CustomXMLNode DocumentElement => _xml.DocumentElement == null ? null : new CustomXmlNode(this, _xml.DocumentElement);
        public CustomXMLPrefixMappings NamespaceManager => _mappings;

        public bool LoadXML(string XML)
        {
            if (_xml.DocumentElement != null) throw new InvalidOperationException("This custom XML part already holds XML.");
            _xml.LoadXml(XML);
            return true;
        }

        public CustomXMLNode SelectSingleNode(string XPath) => Select(XPath, null);

        /// <summary>The node at XPath, its prefixes resolved by the mappings given ("xmlns:p='uri' …") and the part's own.</summary>
        internal CustomXMLNode Select(string xPath, string prefixMappings, XmlNode context = null)
        {
            if (_xml.DocumentElement == null || string.IsNullOrEmpty(xPath)) return null;
            var manager = _mappings.Manager(_xml.NameTable);
            foreach (var mapping in (prefixMappings ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = mapping.Split(new[] { '=' }, 2);
                if (parts.Length == 2 && parts[0].StartsWith("xmlns:", StringComparison.Ordinal)) manager.AddNamespace(parts[0].Substring(6), parts[1].Trim('\'', '"'));
            }
            try
            {
                var node = (context ?? _xml).SelectSingleNode(xPath, manager);
                return node == null ? null : new CustomXmlNode(this, node);
            }
            catch (System.Xml.XPath.XPathException)
            {
                return null;
            }
        }

        public void Delete() => _parts.Remove(this);
    }

    public sealed class CustomXmlNode : CustomXMLNode
    {
        private readonly CustomXmlPart _part;
        private readonly XmlNode _node;

        public CustomXmlNode(CustomXmlPart part, XmlNode node)
        {
            _part = part;
            _node = node;
        }

        public dynamic Application => _part.Application;
        public string Text { get => _node.InnerText; set => _node.InnerText = value ?? string.Empty; }
        public string NodeValue { get => _node.Value; set => _node.Value = value; }
        public string BaseName => _node.LocalName;
        public string NamespaceURI => _node.NamespaceURI;
        public string XML => _node.OuterXml;
        public MsoCustomXMLNodeType NodeType => _node is XmlAttribute ? MsoCustomXMLNodeType.msoCustomXMLNodeAttribute : _node is XmlElement ? MsoCustomXMLNodeType.msoCustomXMLNodeElement : MsoCustomXMLNodeType.msoCustomXMLNodeText;
        public CustomXMLNodes ChildNodes => new Nodes(_node.ChildNodes.Cast<XmlNode>().Select(n => (CustomXMLNode)new CustomXmlNode(_part, n)).ToList());
        public CustomXMLNode SelectSingleNode(string XPath) => _part.Select(XPath, null, _node);

        public void AppendChildSubtree(string XML)
        {
            var fragment = _node.OwnerDocument.CreateDocumentFragment();
            fragment.InnerXml = XML;
            _node.AppendChild(fragment);
        }

        public void Delete()
        {
            if (_node is XmlAttribute attribute) attribute.OwnerElement?.Attributes.Remove(attribute);
            else _node.ParentNode?.RemoveChild(_node);
        }

        public sealed class Nodes : CustomXMLNodes
        {
            private readonly List<CustomXMLNode> _nodes;

            public Nodes(List<CustomXMLNode> nodes)
            {
                _nodes = nodes;
            }

            public int Count => _nodes.Count;
            public CustomXMLNode this[int Index] => _nodes[Index - 1];
            public IEnumerator GetEnumerator() => _nodes.GetEnumerator();
        }
    }

    public sealed class PrefixMappings : CustomXMLPrefixMappings
    {
        private readonly List<KeyValuePair<string, string>> _items = new List<KeyValuePair<string, string>>();
        private readonly XmlDocument _xml;

        public PrefixMappings(XmlDocument xml)
        {
            _xml = xml;
        }

        /// <summary>Word's automatic mappings, "ns0", "ns1", … for each namespace the part's XML uses, in order of appearance, then those added.</summary>
        private List<KeyValuePair<string, string>> All => _xml.SelectNodes("//* | //@*").Cast<XmlNode>().Select(n => n.NamespaceURI).Where(uri => uri.Length > 0).Distinct()
            .Select((uri, index) => new KeyValuePair<string, string>("ns" + index, uri)).Concat(_items).ToList();

        /// <summary>The prefix added for the namespace, else Word's automatic one, else "".</summary>
        public string LookupPrefix(string NamespaceURI) => _items.Concat(All).FirstOrDefault(i => i.Value == NamespaceURI).Key ?? string.Empty;

        public int Count => All.Count;
        public void AddNamespace(string Prefix, string NamespaceURI) => _items.Add(new KeyValuePair<string, string>(Prefix, NamespaceURI));
        public string LookupNamespace(string Prefix) => All.LastOrDefault(i => i.Key == Prefix).Value ?? string.Empty;
        public IEnumerator GetEnumerator() => All.GetEnumerator();

        internal XmlNamespaceManager Manager(XmlNameTable names)
        {
            var manager = new XmlNamespaceManager(names);
            All.ForEach(i => manager.AddNamespace(i.Key, i.Value));
            return manager;
        }
    }
}
