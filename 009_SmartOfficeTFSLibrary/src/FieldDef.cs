/*
 * Reads a work item field definition directly from an XmlElement and caches the name, the required
 * flag and the default flag after the first lookup.
 */
using System.Xml;

namespace SmartOffice.TFSLibrary
{
    public class FieldDef
    {
        private readonly XmlElement _fieldElement;

        public XmlElement FieldElement
        {
            get { return _fieldElement; }
        }

        public FieldDef(XmlElement fields)
        {
            _fieldElement = fields;
        }

        private string _name;

        public string Name
        {
            get
            {
                if (_name == null)
                    _name = _fieldElement.Attributes["name"].Value;
                return _name;
            }
        }

        private bool? _isRequired;

        public bool IsRequired
        {
            get
            {
                if (_isRequired == null)
                {
                    // The relative path finds only a direct REQUIRED child; its presence alone
                    // makes the field required, whatever it contains.
                    var req = _fieldElement.SelectSingleNode("REQUIRED");
                    _isRequired = req != null;
                }
                return _isRequired.Value;
            }
        }

        public override string ToString()
        {
            return Name;
        }

        public string ReferenceName
        {
            // Not cached: read from the element on every call, and it throws the same way as Name
            // when "refname" is missing.
            get { return _fieldElement.Attributes["refname"].Value; }
        }

        private bool? _isdefualtAssigned;

        public bool IsDefualtAssigned
        {
            get
            {
                if (_isdefualtAssigned == null)
                {
                    var def = _fieldElement.SelectSingleNode("DEFAULT ");
                    _isdefualtAssigned = def != null;
                }
                return _isdefualtAssigned.Value;
            }
        }
    }
}
