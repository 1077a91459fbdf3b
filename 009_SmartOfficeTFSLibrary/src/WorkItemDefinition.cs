/*
 * Reads a work item type definition from an XML document. The type name and the field definitions
 * are parsed on first access and cached, and a separate call lists only the fields that also
 * appear on the form. DefinationXml must be assigned before any member is read, because every
 * member queries it directly.
 */
using System.Collections.Generic;
using System.Xml;

namespace SmartOffice.TFSLibrary
{
    public class WorkItemDefinition
    {
        private string _name;
        public XmlDocument DefinationXml { get; set; }

        public string Name
        {
            get
            {
                // The name is cached only once a non-empty value is found; if the WORKITEMTYPE
                // name attribute is missing, _name stays null and the query runs again on every
                // read.
                if (string.IsNullOrEmpty(_name))
                {
                    var xmlNode = DefinationXml.SelectSingleNode("//WORKITEMTYPE/@name");
                    if (xmlNode != null)
                        _name = xmlNode.Value;
                }
                return _name;
            }
        }

        private List<FieldDef> _fields;
        public List<FieldDef> Fields
        {
            get
            {
                // An empty cached list counts as not loaded, so a definition with no FIELD nodes
                // is queried again on every access and a fresh empty list is built each time.
                if (_fields == null || _fields.Count == 0)
                {
                    var fieldNodes = DefinationXml.SelectNodes("//WORKITEMTYPE/FIELDS/FIELD");
                    _fields = new List<FieldDef>();
                    if(fieldNodes != null)
                        foreach (XmlElement @field in fieldNodes)
                        {
                            _fields.Add(new FieldDef(@field));
                        }
                }
                return _fields;
            }
        }


        /// <summary>
        /// Builds a new list on every call and does not use the Fields cache. A FIELD is kept only
        /// if it has a refname attribute and a form Control with a matching FieldName exists
        /// anywhere under FORM; System.Id is kept even without such a control. For example, refname
        /// System.Title is returned only if FORM holds a Control with FieldName System.Title.
        /// </summary>
        public List<FormLayoutField> GetWorkItemFormLayoutFields()
        {
            var fields = new List<FormLayoutField>();
            var fieldNodes = DefinationXml.SelectNodes("//WORKITEMTYPE/FIELDS/FIELD");

            if (fieldNodes == null)
                return null;

            foreach (XmlNode fieldNode in fieldNodes)
            {
                if(fieldNode == null) continue;

                var nodeAttributes = fieldNode.Attributes;
                if(nodeAttributes == null) continue;

                var refAtt = nodeAttributes["refname"];
                if(refAtt == null) continue;

                //TFS Control with fieldname -> (refname of field)
                // Workitem Details -> Form -> Grp -> Control
                var formControlNodes = DefinationXml.SelectNodes("//WORKITEMTYPE/FORM//Control[@FieldName='" + refAtt.Value + "']");
                if((formControlNodes ==null || formControlNodes.Count == 0) && refAtt.Value != "System.Id")
                    continue;

                var allowedValuesNode = fieldNode.SelectNodes("ALLOWEDVALUES/LISTITEM");
                var suggestedValuesNodes = fieldNode.SelectNodes("SUGGESTEDVALUES/LISTITEM");
                if(allowedValuesNode == null || suggestedValuesNodes == null)
                    continue;

                var fieldLabel = nodeAttributes["name"].Value;
                fields.Add(new FormLayoutField
                    {
                        Label = fieldLabel,
                        ReferenceName = refAtt.Value
                    }
                );
            }
            return fields;
        }
    }
}
