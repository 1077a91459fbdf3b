/*
 * Keeps a registry of parsed schemas keyed by namespace URI, filled from a file path, a ready
 * Schema or a compiled XmlSchemaSet. Each Load overload builds or accepts a Schema, handing the
 * repository itself to the Schema constructor, and stores it in one shared dictionary that the
 * indexer and AvailableSchemas read. For the file and Schema overloads the first entry stored
 * under a key wins, and later loads for that key are ignored.
 */
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.XPath;

namespace EVLENO.XSD
{
    public class SchemaRepository
    {
        private readonly Dictionary<string, Schema> _schemaCollection = new Dictionary<string, Schema>();

        /// <summary>
        /// Keys the entry by the caller's nameSpace argument, not by anything read from the file; a
        /// missing file, or a document whose root isn't a schema element, adds nothing and reports
        /// nothing.
        /// </summary>
        public void Load(string location, string nameSpace)
        {
            if (_schemaCollection.ContainsKey(nameSpace))
            {
                return;
            }

            if (!System.IO.File.Exists(location))
            {
                return;
            }

            var xmlDataDocument = new XPathDocument(location);
            var xmlDocument = new System.Xml.XmlDocument();
            xmlDocument.Load(location);
            var s = xmlDocument.InnerXml;
            var xpathNavigator = xmlDataDocument.CreateNavigator();
            // Matching on local-name() finds the root schema element whatever prefix the file
            // binds to the XSD namespace.
            var schemaNode = xpathNavigator.SelectSingleNode("./*[local-name()= 'schema']");
            if(schemaNode != null)
            {
                var elementFormDefault = schemaNode.GetAttribute("elementFormDefault", "");
                var attributeFormDefault = schemaNode.GetAttribute("attributeFormDefault", "");
                var scheme = new Schema(xpathNavigator, elementFormDefault, attributeFormDefault, this, nameSpace, location);
                var complx = scheme.ComplexTypes;
                var simpl = scheme.SimpleTypes;
                var elem = scheme.ElementTypes;
                var root = scheme.RootElements;
                _schemaCollection.Add(nameSpace, scheme);
            }
        }

        public void Load(Schema schema)
        {
            if (_schemaCollection.ContainsKey(schema.SchemaUri))
            {
                return;
            }

            _schemaCollection.Add(schema.SchemaUri, schema);

            var complx = schema.ComplexTypes;
            var simpl = schema.SimpleTypes;
            var elem = schema.ElementTypes;
            var root = schema.RootElements;
            
        }

        public void Load(XmlSchemaSet schemaSet)
        {
            schemaSet.Compile();
            if (!schemaSet.IsCompiled)
            {
                return;
            }

            foreach (XmlSchema xmlSchema in schemaSet.Schemas())
            {
                var scheme = new Schema(xmlSchema, this);
                // There is no duplicate check here, so a target namespace already in the
                // dictionary, from this set or an earlier Load, makes Add throw.
                _schemaCollection.Add(xmlSchema.TargetNamespace, scheme);
            }
        }

        public Schema this[string uri]
        {
            get
            {
                // Unknown URIs give null rather than an exception.
                if (!_schemaCollection.ContainsKey(uri))
                    return null;
                return _schemaCollection[uri];
            }
        }

        /// <summary>
        /// This is a live view, so schemas loaded later appear in it without reading the property
        /// again.
        /// </summary>
        public Dictionary<string, Schema>.ValueCollection AvailableSchemas
        {
            get { return _schemaCollection.Values; }
        }

    }
}
