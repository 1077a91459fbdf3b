/*
 * Models a schema attribute as a subclass of Element. Its constructors pass the schema, the owning
 * complex type and, optionally, an XPath navigator or schema object straight to the base class,
 * and Clone builds a copy field by field.
 */
using System;
using System.Xml.XPath;
using System.Xml.Schema;

namespace EVLENO.XSD
{
    public class Attribute : Element
    {
        public Attribute(Schema schema, ComplexType complexType)
            : base(schema, complexType)
        {
        }

        internal Attribute(System.Xml.XPath.XPathNavigator xPathNavigator, Schema schema, ComplexType complexType)
            : base(xPathNavigator, schema, complexType) 
        { 
        }

        internal Attribute(System.Xml.Schema.XmlSchemaObject xmlSchemaObject, Schema schema, ComplexType complexType)
            : base(xmlSchemaObject, schema, complexType) 
        {
        }

        public override object Clone()
        {
            // The object initializer runs after the public constructor, so these copied values
            // replace whatever the base constructor set; the navigator and owner schema are shared
            // references, not duplicated.
            return new Attribute(this.Schema, this.ComplexType)
            {
                _xpathNavigator = this._xpathNavigator,
                _type = this.BaseType,
                _defaultValue = this._defaultValue,
                _isDate = this._isDate,
                _isNumeric = this._isNumeric,
                _isFloat = this._isFloat,
                _isPositiveInteger = this._isPositiveInteger,
                _elementType = this.Type,
                _isShort = this._isShort,
                _maxOccur = this._maxOccur,
                _minOccur = this._minOccur,
                _name = this._name,
                _ownerSchema = this._ownerSchema,
            };
        }
    }
}
