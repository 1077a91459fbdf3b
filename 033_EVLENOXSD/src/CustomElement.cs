/*
 * Wraps an existing Element and forwards its type, name, field name, occurrence bounds, base type,
 * schema and tag to it, so reads and the writable Name, BaseType and Schema act on the wrapped
 * object. Its own display properties are not forwarded.
 */
using System;

namespace EVLENO.XSD
{
    public class CustomElement : Element
    {
        Element _element;
        Schema _schema;


        /// <summary>
        /// The base constructor receives the wrapped element's schema, complex type and read-only
        /// flag. The inherited ComplexType and Readonly values are therefore taken once here and
        /// never read from the wrapped element later.
        /// </summary>
        public CustomElement(Element element)
            : base(element.Schema, element.ComplexType, element.Readonly)
        {
            this._element = element;
            
        }
        
        public override ElementType Type
        {
            get
            {
                return _element.Type;
            }
           
        }
        public override string Name
        {

            get
            {
                return _element.Name;
            }

            set
            {
                _element.Name = value;
            }
        }
        public override string FieldName
        {
            get { return _element.FieldName; }
        }

        public override long MaxOccur
        {
            get
            {
                return _element.MaxOccur;
            }
        }
        public override long MinOccur
        {
            get
            {
                return _element.MinOccur;
            }
        }
       
        public override string BaseType
        {
            get
            {
                return _element.BaseType;
            }
            internal  set
            {
                _element.BaseType = value;
            }
        }
        
        public override Schema Schema
        {
            get { return _element.Schema; }
            // The schema is read from and assigned to the wrapped element.
            set { _element.Schema = value; }
        }
        /// <summary>
        /// Returns the wrapped element's tag, so the tag string reflects where the wrapped element
        /// sits under its parent, not where the wrapper sits.
        /// </summary>
        public override XsdTag XsdTag
        {
            get
            {
                return _element.XsdTag;
            }
        }

        /// <summary>
        /// These display values live only on the wrapper, and the wrapped element never sees them.
        /// </summary>
        public string PlaceHolder { get; set; }
        public string Label { get; set; }
        public string ElementName { get; set; }
        public bool IsHeading { get; set; }
        public string ControlTitle { get; set; }
    }


    
}
