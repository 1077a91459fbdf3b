/*
 * Builds a bulleted layout of content controls for the simple children of an XSD element.
 * BaseGroupTemplate filters child elements against the context's Filter. BulletTemplate's
 * ApplyTemplate validates the target range, switches forms design mode off, lays out the children,
 * then restores design mode. IterateOnchildren places the children on one new indented, numbered
 * paragraph, and CreateControl picks each child's control. The _isfirstControl field and the
 * inherited IsResetAgain flag carry state between these calls, so their order matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Utility;
using EVLENO.XSD;

namespace SmartOffice.Word.TemplateLibrary.GroupTemplates
{
	using Word = Microsoft.Office.Interop.Word;

	internal abstract class BaseGroupTemplate : BaseTemplate
	{       
		/// <summary>
		/// Without a filter the element's own SubElements list is returned, so sorting the result
		/// reorders that list. With a filter, a new list holds only the children matched by a
		/// filter entry on both field name and element.
		/// </summary>
		protected List<EVLENO.XSD.Element> PerformFilter(DataContextTag dataContextTag)
		{
			if (dataContextTag.Filter == null)
			{
				return dataContextTag.Element.SubElements;
			}
			return dataContextTag.Element.SubElements.FindAll(
				elem => dataContextTag.Filter.Exists(df => df.FieldName == elem.Name && df.XsdElement == elem)
				);
		}
		/// <summary>
		/// Same as PerformFilter, except that a filtered child must also allow more than one
		/// occurrence (MaxOccur above 1).
		/// </summary>
		protected List<EVLENO.XSD.Element> PerformFilterForTabularRichControl(DataContextTag dataContextTag)
		{
			if (dataContextTag.Filter == null)
			{
				return dataContextTag.Element.SubElements;
			}
			return dataContextTag.Element.SubElements.FindAll(
				elem => dataContextTag.Filter.Exists(df => df.FieldName == elem.Name && df.XsdElement == elem && df.XsdElement.MaxOccur>1)
				);
		}
	}

	internal partial class BulletTemplate : BaseGroupTemplate
	{
		private bool _isfirstControl = true;

		public override bool IsGroupTemplate
		{
			get
			{
				return true;
			}
		}
		
		/// <summary>
		/// Applies only when the element's type is a ComplexType with at least one child that is a
		/// SimpleType or has a non-empty BaseType. The first test rejects early a root element
		/// whose type has no such child.
		/// </summary>
		public override bool IsApplicable(DataContextTag datacontext)
		{
			// To Cover Case 4,5             
			if (!((datacontext.Element.ParentElement != null) || datacontext.Element.Type.Elements.Exists(elem => elem.Type is SimpleType || !string.IsNullOrEmpty(elem.BaseType))))
				return false;

			var complexType = datacontext.Element.Type as ComplexType;
			return complexType != null && complexType.Elements.Exists(elem => (elem.Type is SimpleType || !string.IsNullOrEmpty(elem.BaseType)));
		}

		public override bool IsMatchApplicable(DataContextTag datacontext)
		{
			return false;
		}

		public override string ApplyTemplate(DataContextTag dataContext)
		{
			var operationID = LoggingHelper.LogOperationStart(typeof(BulletTemplate), "ApplyTemplate");
			if (!CheckBeforeApply(dataContext))
			{
				return null;
			}
			// The first call turns forms design mode off if it was on and sets IsResetAgain. The
			// second call reads that flag afterwards and turns the mode back on. E.g. design mode
			// on → off for the edit → on again; design mode off → left untouched.
			CheckDesignMode(dataContext, false);
			ApplyBulletsTemplate(dataContext);
			CheckDesignMode(dataContext, IsResetAgain);
			LoggingHelper.LogOperationEnd(typeof(BulletTemplate), operationID, "ApplyTemplate");
			return string.Empty;
		}

		private void ApplyBulletsTemplate(DataContextTag dataContextTag)
		{
			var operationID = LoggingHelper.LogOperationStart(typeof(BulletTemplate), "ApplyBulletsTemplate");
			// The one clone is reused for every child; each iteration overwrites its element,
			// code, range and repository.
			var childDataContextTag = dataContextTag.Clone() as DataContextTag;
			List<Element> childElements = PerformFilter(dataContextTag);
			int count = childElements.Count - 1;
			if (dataContextTag.Sort != null)
			{
				childElements.Sort(dataContextTag.Sort);
			}           
            TemplateUtility.CreateEditableRangeInTable(dataContextTag);
			IterateOnchildren(dataContextTag, childDataContextTag, count);
			// When the parent range has no list formatting after the children are added, number
			// template settings are applied to it.
			if (dataContextTag.Range.ListFormat.ListType == Word.WdListType.wdListNoNumbering)
			{
				if ((dataContextTag.Range.ListFormat.ListType == Word.WdListType.wdListOutlineNumbering) && (dataContextTag.Range.ListFormat.ListLevelNumber == 1))
					TemplateUtility.ApplyNumberTemplateSettings(dataContextTag.Range, 1, false,true);
				else
					TemplateUtility.ApplyNumberTemplateSettings(dataContextTag.Range, 2, false,true);
			}
			if (childDataContextTag != null)
			{
				TemplateUtility.MoveCursorToEndOfLine(childDataContextTag.Range);				
			}
			LoggingHelper.LogOperationEnd(typeof(BulletTemplate), operationID, "ApplyBulletsTemplate");
		}

		private void IterateOnchildren(DataContextTag dataContextTag, DataContextTag childDataContextTag, int count)
		{
			var operationID = LoggingHelper.LogOperationStart(typeof(BulletTemplate), "IterateOnchildren");
            List<Element> childElements = PerformFilter(dataContextTag);
			if (dataContextTag.Sort != null)
			{
				childElements.Sort(dataContextTag.Sort);
			}
			Word.Paragraph _para = null;
			// Reset so that the first control built in this pass gets no leading separator.
			_isfirstControl = true;
			foreach (var elem in childElements)
			{
				// Complex children are skipped; only untyped, enum or simple children get controls
				// here.
				if (childDataContextTag == null || elem.Type is ComplexType)
					continue;

				childDataContextTag.Element = elem;
				childDataContextTag.ElementCode = elem.XsdTag.TagString;
				childDataContextTag.Range = ((Word.Paragraph)dataContextTag.Range.Paragraphs.Last).Range;
				childDataContextTag.Repository = dataContextTag.Repository;
				// Only the first such child creates the new paragraph after the selection's last
				// paragraph. Later children reuse _para, so they all share one indented, numbered
				// line. The child's start is set just before that paragraph's mark.
				if (elem.Type == null || elem.Type.IsEnum || (elem.Type is SimpleType && !elem.Type.IsEnum))
				{
					dataContextTag.WordSmartApplication.ActiveDocument.ActiveWindow.Selection.Start = ((Word.Paragraph)dataContextTag.WordSmartApplication.ActiveDocument.ActiveWindow.Selection.Range.Paragraphs.Last).Range.End;
					if (_para == null)
						_para = dataContextTag.WordSmartApplication.ActiveDocument.ActiveWindow.Selection.Range.Paragraphs.Add();
					// The style name is looked up for the current culture, since Word style names
					// are localized.
					var style = ResourceReaderUtility.GetCurrentCultureValue("Normal");
					_para.set_Style(style);
					TemplateUtility.ApplyNumberTemplateSettings(_para.Range, 1,false,true);
					_para.Indent();
					childDataContextTag.Range.Start = _para.Range.End - 1;
				}
				// A child with a base type and MaxOccur above 1 gets a label and its own bullet.
				// Other children with a base type or any type get an inline control, and a child
				// with neither gets none.
				if (elem.BaseType != String.Empty)
				{
					if (elem.MaxOccur > 1)
						CreateControlBasedOnType(childDataContextTag, true);
					else
						CreateControlBasedOnType(childDataContextTag);
				}
				else if ((elem.Type != null && elem.Type.IsEnum) || (elem.Type != null && !elem.Type.IsEnum))
				{
					CreateControlBasedOnType(childDataContextTag);
				}
				_isfirstControl = false;                
				if (_para != null)
				{
					childDataContextTag.Range.Start = _para.Range.End;
					var listType = ((Word.Paragraph)_para.Range.Paragraphs.Last).Range.ListFormat.ListType;
					var val = dataContextTag.Element.SubElements.IndexOf(elem);
				}
			}

			// If the paragraph just before the new one holds only a paragraph mark, it is deleted
			// so no blank line remains above the list.
			if (_para != null)
			{
				Word.Range prev_paraRange = _para.Previous(1).Range;
				if (prev_paraRange.Text == "\r")
				{
					prev_paraRange.Delete();
				}
			}
			LoggingHelper.LogOperationEnd(typeof(BulletTemplate), operationID, "IterateOnchildren");
		}

		private void CreateControlBasedOnType(DataContextTag childDataContextTag, bool isBullet = false)
		{
			var operationID = LoggingHelper.LogOperationStart(typeof(BulletTemplate), "CreateControlBasedOnType");
			// For repeating elements, writes "Name: " as a label, adds a paragraph after it,
			// numbers that paragraph at level 2 if it is not already in a list, and builds the
			// control there. E.g. an element Phone gives a "Phone: " line with its control on a
			// bullet below.
			if (isBullet)
			{
				Word.Range tRange = TemplateUtility.MoveCursorToEndOfLine(childDataContextTag.Range);
				tRange.Text = childDataContextTag.Element.Name + ": ";
                TemplateUtility.ClearParagraphFormatting(tRange);
				var bullet = TemplateUtility.InsertAfterParagraph(TemplateUtility.MoveCursorToEndOfLine(tRange));                
                Word.Range toolTipRange = TemplateUtility.MoveCursorToEndOfLine(bullet.Range);
                TemplateUtility.ClearParagraphFormatting(tRange);
                if (toolTipRange.ListFormat.ListType == Word.WdListType.wdListNoNumbering)
				{
					TemplateUtility.ApplyNumberTemplateSettings(toolTipRange, 2, false, true);
				}                
                childDataContextTag.Range = toolTipRange;
				CreateControl(childDataContextTag);
			}
			else
			{
				CreateControl(childDataContextTag);
			}
			LoggingHelper.LogOperationEnd(typeof(BulletTemplate), operationID, "CreateControlBasedOnType");
		}        
		private void CreateControl(DataContextTag childDataContextTag)
		{
			// The first matching test decides the control kind, so order matters. A read-only date
			// still gets a date control, and a read-only HTML element gets the read-only rich-text
			// control rather than plain read-only text.
			BaseContentControl contentControl;
			var smpleType = childDataContextTag.Element.Type as SimpleType;
			if (childDataContextTag.Element.IsDateType)
			{
				contentControl = new DateContentControl(childDataContextTag);
			}
			else if (childDataContextTag.Element.BaseType.Equals(XsBase64Binary))
			{
				contentControl = new PictureContentControl(childDataContextTag);
			}
			else if (childDataContextTag.Element.IsBoolean)
			{
				contentControl = new CheckBoxContentControl(childDataContextTag);
			}
			else if ((childDataContextTag.Element.Type != null && childDataContextTag.Element.Type.IsEnum) || (smpleType != null && smpleType.IsSystemField))
			{
				contentControl = new DropdownContentControl(childDataContextTag);
			}
			else if (childDataContextTag.Element.IsHtml)
			{
				if (childDataContextTag.Element.Readonly)
				{
					contentControl = new RichTextContentControlReadOnly(childDataContextTag);
				}
				else
				{
					contentControl = new RichTextContentControl(childDataContextTag);
				}
			}
			else if (childDataContextTag.Element.Readonly)
			{
				contentControl = new SimpleTextContentControlReadOnly(childDataContextTag);
			}
			else
			{
				contentControl = new SimpleTextContentControl(childDataContextTag);
			}
			// Inserts " - " one position before the new control's start, separating it from the
			// previous control on the same line.
			if (!_isfirstControl)
			{
				int ccStart = contentControl.StartRange - 1;
				contentControl.Control.Range.Application.ActiveDocument.Range(ccStart, ccStart).Text = " - ";
			}
		}
        
		internal override bool CheckBeforeApply(DataContextTag datacontext)
		{
			return base.CheckBeforeApply(datacontext);
		}
		/// <summary>
		/// Turns forms design mode off when it is on and sets IsResetAgain. With reset true, it
		/// clears the flag and toggles the mode, which turns it back on after the first call.
		/// </summary>
		internal override void CheckDesignMode(DataContextTag dataContextTag, Boolean reset = false)
		{
			if (dataContextTag == null)
				return;

			Word.Document activeDocument = dataContextTag.WordSmartApplication.ActiveDocument;
			if (activeDocument.FormsDesign)
			{
				activeDocument.ToggleFormsDesign();
				IsResetAgain = true;
			}

			if (reset)
			{
				IsResetAgain = false;
				activeDocument.ToggleFormsDesign();
			}
		}
    }
}
