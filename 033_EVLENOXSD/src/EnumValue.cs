/*
 * Models one enumeration value from an XSD schema, read from either an XPath node's "value"
 * attribute or a parsed enumeration facet, and reports that literal as its Name.
 */
using System.Xml.Schema;
using System.Xml.XPath;

namespace EVLENO.XSD
{
	public class EnumValue : Element
	{
		/// <summary>
		/// The enumeration literal, which Name returns in place of the base element's name.
		/// </summary>
		private string _value;
	
		public EnumValue(Schema schema, ComplexType complexType) : base(schema, complexType)
		{
            
        }

		public EnumValue(XPathNavigator localNavigator, Schema schema, ComplexType complexType) : base(localNavigator, schema, complexType)
		{
			var navigator = localNavigator;
			
            // An absent "value" attribute yields an empty string, not null.
            _value = navigator.GetAttribute("value", "");
        }

		public EnumValue(XmlSchemaObject xmlSchemaObject, Schema schema, ComplexType complexType) : base(xmlSchemaObject, schema, complexType)
		{
			var schemaEnumFacet = xmlSchemaObject as XmlSchemaEnumerationFacet;

			// Any other schema object leaves the value empty rather than null.
			if (schemaEnumFacet == null)
			{
				_value = string.Empty;
				return;
			}

			_value = schemaEnumFacet.Value;
		}

		public override string Name
		{
			get { return _value; }
		}

		/// <summary>
		/// Builds through the bare constructor, then copies each base field and the literal by
		/// initializer.
		/// </summary>
		public override object Clone()
		{
			return new EnumValue(_ownerSchema, _complexType)
			{
				_value = _value,
				_xpathNavigator = _xpathNavigator,
				_type = _type,
				_defaultValue = _defaultValue,
				_isDate = _isDate,
				_isNumeric = _isNumeric,
				_isFloat = _isFloat,
				_isPositiveInteger = _isPositiveInteger,
				_elementType = _elementType,
				_isShort = _isShort,
				_maxOccur = _maxOccur,
				_minOccur = _minOccur,
				_name = _name,
				_ownerSchema = _ownerSchema
			};
		}
	}
}
