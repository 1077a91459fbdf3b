/*
 * Turns Word content controls into the matching BaseContentControl subclass, choosing by Word
 * control type. For rich and plain text it also looks at whether the control is tabular, multiline
 * or bound to a read-only element. One overload works from a DataContextTag and another from the
 * repository's XML record; both log any exception and return null. A further overload builds XML
 * ContentControl records from data context tags, and another inserts a building block gallery
 * control for a query block. Hidden controls are built from a schema element alone, with no Word
 * control.
 */
using Microsoft.Office.Interop.Word;
using SmartWordInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.Utility;
using Element = EVLENO.XSD.Element;

namespace EVLENO.Domain.ContentControl.Word
{
	public static class ContentControlFactory
	{
		public static BaseContentControl Create(Microsoft.Office.Interop.Word.ContentControl contentControl, DataContextTag dataContextTag)
		{
			try
			{
				// A null Word control yields null without anything being logged.
				if (contentControl != null)
				{
					WdContentControlType controlType = contentControl.Type;
					switch (controlType)
					{
						case WdContentControlType.wdContentControlRichText:

							var elementType = dataContextTag.Element.Type;

							// A repeating element (MaxOccur above 1) whose type lists tabular
							// columns becomes a tabular control, ahead of the read-only check.
							// Example: MaxOccur 3 with empty AppInfoTabularColumns falls through
							// to the read-only or plain rich text choice.
							if (dataContextTag.Element.MaxOccur > 1 && elementType != null &&
								!string.IsNullOrEmpty(elementType.AppInfoTabularColumns))
							{
								return new TabularRichTextContentControl(contentControl, dataContextTag);
							}
							else if (dataContextTag.Element != null && dataContextTag.Element.Readonly)
							{
								return new RichTextContentControlReadOnly(contentControl, dataContextTag);
							}
							else
							{
								return new RichTextContentControl(contentControl, dataContextTag);
							}
						case WdContentControlType.wdContentControlCheckBox:
							return new CheckBoxContentControl(contentControl, dataContextTag);
						case WdContentControlType.wdContentControlComboBox:
							return new ComboBoxContentControl(contentControl, dataContextTag);
						case WdContentControlType.wdContentControlDropdownList:
							return new DropdownContentControl(contentControl, dataContextTag);
						case WdContentControlType.wdContentControlDate:
							return new DateContentControl(contentControl, dataContextTag);
						case WdContentControlType.wdContentControlPicture:
							return new PictureContentControl(contentControl, dataContextTag);
						default:
							// Any type not listed above is split on MultiLine first, so a
							// multiline control is built as editable here even when its element is
							// read-only.
							if (contentControl.MultiLine)
							{
								return new MultilineTextContentControl(contentControl, dataContextTag);
							}
							else if (dataContextTag.Element != null && dataContextTag.Element.Readonly)
							{
								return new SimpleTextContentControlReadOnly(contentControl, dataContextTag);
							}
							else
							{
								return new SimpleTextContentControl(contentControl, dataContextTag);
							}
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception from the constructors is logged and turned into a null result.
				LoggingHelper.LogException(typeof(ContentControlFactory), ex);
			}
			return null;
		}

		/// <summary>
		/// Create control to be used in add-in repository
		/// </summary>
		internal static BaseContentControl Create(Microsoft.Office.Interop.Word.ContentControl contentControl, EVLENO.Domain.ContentControl.Xml.ContentControl xmlContentControl, ContentControlRepository controlRepository, DataContextTag dataContext = null)
		{
			try
			{
				switch (contentControl.Type)
				{
					case WdContentControlType.wdContentControlRichText:
						// Here the tabular choice comes from the stored XML record's IsTabular
						// flag, not from the element type.
						if (xmlContentControl.IsTabular)
						{
							return new TabularRichTextContentControl(contentControl, xmlContentControl, controlRepository, dataContext);
						}
						else if (dataContext != null && dataContext.Element != null && dataContext.Element.Readonly)
						{
							return new RichTextContentControlReadOnly(contentControl, xmlContentControl, controlRepository);
						}
						else
						{
							return new RichTextContentControl(contentControl, xmlContentControl, controlRepository);
						}

					case WdContentControlType.wdContentControlCheckBox:
						return new CheckBoxContentControl(contentControl, xmlContentControl, controlRepository);
					case WdContentControlType.wdContentControlComboBox:
						return new ComboBoxContentControl(contentControl, xmlContentControl, controlRepository);
					case WdContentControlType.wdContentControlDropdownList:
						return new DropdownContentControl(contentControl, xmlContentControl, controlRepository);
					case WdContentControlType.wdContentControlDate:
						return new DateContentControl(contentControl, xmlContentControl, controlRepository);
					case WdContentControlType.wdContentControlPicture:
						return new PictureContentControl(contentControl, xmlContentControl, controlRepository);

					default:
						if (contentControl.MultiLine)
						{
							return new MultilineTextContentControl(contentControl, xmlContentControl, controlRepository);
						}
						else if (dataContext != null && dataContext.Element != null && dataContext.Element.Readonly)
						{
							return new SimpleTextContentControlReadOnly(contentControl, xmlContentControl, controlRepository);
						}
						else
						{
							return new SimpleTextContentControl(contentControl, xmlContentControl, controlRepository);
						}
				}
			}
			catch (Exception ex)
			{
				LoggingHelper.LogException(typeof(ContentControlFactory), ex);
			}
			return null;
		}

		internal static List<EVLENO.Domain.ContentControl.Xml.ContentControl> Create(IEnumerable<Microsoft.Office.Interop.Word.ContentControl> contentControls, List<DataContextTag> dataContextTags)
		{
			var editableContentControls = new List<EVLENO.Domain.ContentControl.Xml.ContentControl>();
			// One record is built per data context tag, in the same order as the tags.
			for (var i = 0; i < dataContextTags.Count(); i++)
			{
				var dataContextTag = dataContextTags[i];
				// Records are marked IsNew = false, and GroupId and ParentId are stored in their
				// string form.
				EVLENO.Domain.ContentControl.Xml.ContentControl editableContentControl = new EVLENO.Domain.ContentControl.Xml.ContentControl
				{
					ElementName = dataContextTag.Element.Name,
					ElementType = dataContextTag.Element.BaseType,
					GroupId = dataContextTag.GroupId.ToString(),
					Id = dataContextTag.Id,
					Maxoccur = dataContextTag.Element.MaxOccur,
					Minoccur = dataContextTag.Element.MinOccur,
					ParentId = dataContextTag.ParentId.ToString(),
					IsNew = false
				};
				editableContentControls.Add(editableContentControl);
			}
			return editableContentControls;
		}

		public static QueryBlockControl Create(IWordApplication iWordApplication, Range range, ContentControlRepository contentControlRepository, QueryBlock queryBlock)
		{
			QueryBlockControl control = null;
			try
			{
				ContentControls controls = iWordApplication.ActiveDocument.ContentControls;
				object controlRange = range;
				// The Word control is added at the given range as a building block gallery, and
				// its category is set to the repository's TemplateGuid.
				Microsoft.Office.Interop.Word.ContentControl cc = controls.Add(WdContentControlType.wdContentControlBuildingBlockGallery, ref controlRange);
				cc.BuildingBlockCategory = contentControlRepository.TemplateGuid;
				// The query block takes the new Word control's ID, which links the two before the
				// wrapper is built.
				queryBlock.Id = cc.ID;
				control = new QueryBlockControl(queryBlock, contentControlRepository, cc, true);


			}
			catch (Exception ex)
			{
				// On failure the error is logged and null is returned; a Word control added before
				// the failure stays in the document.
				LoggingHelper.LogException(typeof(ContentControlFactory), ex);
			}
			return control;
		}

		public static BaseContentControl CreateHiddenControl(Element element)
		{
			// The hidden control receives only the schema element, with no Word control or range.
			return new HiddenContentControl(element);
		}
	}
}
