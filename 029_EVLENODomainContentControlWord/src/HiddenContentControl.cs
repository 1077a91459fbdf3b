/*
 * Represents a schema element that has no Word control behind it. Its value, placeholder and reset
 * operations do nothing. ControlTag, PlaceHolderText and InsideQueryBlock are plain in-memory
 * properties, while XsdTag reads and writes MetaInfo.XsdTag. The single constructor passes the
 * element to the base class.
 */
using Microsoft.Office.Interop.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.XSD;
using ContentControl = EVLENO.Domain.ContentControl.Xml.ContentControl;

namespace EVLENO.Domain.ContentControl.Word
{
	public class HiddenContentControl : BaseContentControl
	{
		private string _xsdTag;
		public override string ToString()
		{
			return "Hidden Control";
		}

		public override string XsdTag
		{
			get
			{
				return this.MetaInfo.XsdTag;
			}
			set
			{
				this.MetaInfo.XsdTag = value;
			}
		}

		public override string ControlTag
		{
			get;
			set;
		}

		public override string PlaceHolderText
		{
			get;
			set;
		}

		public override void ResetValue(bool considerCurrentValue = false)
		{
			
		}

		public override void SetPlaceHolder()
		{
			
		}

		public override void SetValue(string value)
		{
			
		}

		public override bool InsideQueryBlock
		{
			get;
			set;
		}

		public HiddenContentControl(Element element):base(true, element)
		{
		}
	}
}
