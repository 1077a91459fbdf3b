/*
 * Renders a complex element as a simple form: one labelled paragraph per simple-typed sub-element,
 * each followed by a content control chosen from the element's type. ApplyTemplate validates the
 * context, leaves forms design mode, filters and optionally sorts the sub-elements, and places the
 * selection inside the target range. It then hands the list to SubElementsProcess, which builds
 * the paragraphs and controls by moving the Word selection. The IsResetAgain flag links the two
 * CheckDesignMode calls so that design mode is restored after rendering. Repeating sub-elements
 * are shown as bulleted entries unless they carry tabular column information.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Word;
using System.Windows.Forms;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Utility;
using EVLENO.XSD;
using System.Resources;

namespace SmartOffice.Word.TemplateLibrary.GroupTemplates
{
	internal class SimpleFormTemplate : BaseGroupTemplate
	{
		/// <summary>
		/// Check if the dataContextTag's element is applicable 
		/// for current template
		/// </summary>
		/// <param name="dataContextTag">Context contains Element and Range</param>
		/// <returns>true - if satisfies, otherwise false</returns>
		public override bool IsApplicable(DataContextTag dataContextTag)
		{
			// A root element (one with no parent) must have at least one child with a simple type
			// or a base type in its type's element list; otherwise the template does not apply.
			if(dataContextTag.Element.ParentElement == null)
			{
				var isAnySimpleTypeElement = dataContextTag.Element.Type.Elements.Exists(elem => elem.Type is SimpleType || !String.IsNullOrEmpty(elem.BaseType));
				if (isAnySimpleTypeElement != true)
					return false;
			}

			// The element's type must also be complex and contain such a child; a simple or null
			// type returns false.
			var element = dataContextTag.Element.Type as ComplexType;
			if (element != null)
			{
				return element.Elements.Exists(elem => elem.Type is SimpleType || !String.IsNullOrEmpty(elem.BaseType));
			}
			return false;
		}

		/// <summary>
		/// If this is template matched. Based on the element name.
		/// </summary>
		public override bool IsGroupTemplate
		{
			get { return true; }
		}

		/// <summary>
		/// Check if this template applicable to xml tag.
		/// </summary>
		/// <param name="datacontext"></param>
		/// <returns></returns>
		public override bool IsMatchApplicable(DataContextTag datacontext)
		{
			// This template is never chosen by xml tag matching, only through IsApplicable.
			return false;
		}

		/// <summary>
		/// Default ApplyTemplate for the properties
		/// </summary>
		/// <param name="dataContext">Context contains Element and Range</param>
		/// <returns>Empty String when Apply is success, otherwise null</returns>
		public override string ApplyTemplate(DataContextTag dataContext)
		{
			long jobId = LoggingHelper.LogOperationStart(typeof(SimpleFormTemplate), "ApplyTemplate");

			// On failure null is returned before any change is made to the document.
			if (!CheckBeforeApply(dataContext))
			{
				return null;
			}

			// Leaves forms design mode if it is on and records that in IsResetAgain so the call at
			// the end can restore it.
			CheckDesignMode(dataContext);

			// One clone is reused for every sub-element; SubElementsProcess overwrites its
			// element, code, range and repository on each pass.
			DataContextTag childDataContextTag = dataContext.Clone() as DataContextTag;

			var subElements = PerformFilter(dataContext);

			// Sorting and the tabular adjustment happen only when the context supplies a
			// comparison.
			if (dataContext.Sort != null)
			{
				subElements.Sort(dataContext.Sort);

				#region TABUALR_RICHTEXT_CONTROL

				// Only relevant element will get rendered for tabular nested content control
				var subElementInTabularColumns = PerformFilterForTabularRichControl (dataContext);
				// Repeating sub-elements are dropped, and those returned by
				// PerformFilterForTabularRichControl are appended after the sorted ones.
				subElements.RemoveAll (item => item.MaxOccur > 1);
				subElements.AddRange (subElementInTabularColumns);

				#endregion TABUALR_RICHTEXT_CONTROL
			}

			// Index of the last entry, which SubElementsProcess uses to recognise the final
			// element; with three sub-elements, count is 2.
			var count = subElements.Count - 1;
		    // Puts the selection just inside the end of the target range, where the first label
		    // paragraph is added.
		    dataContext.WordSmartApplication.ActiveDocument.ActiveWindow.Selection.Start = dataContext.Range.End - 1;
			TemplateUtility.CreateEditableRangeInTable(dataContext);

			SubElementsProcess(dataContext, subElements, childDataContextTag, count);

			// Example: if the document was in design mode, the first call turned it off and set
			// IsResetAgain. This call sees reset as true, clears the flag and turns design mode
			// back on.
			CheckDesignMode(dataContext, IsResetAgain);

			LoggingHelper.LogOperationEnd(typeof(SimpleFormTemplate), jobId, "ApplyTemplate");

			return String.Empty;
		}

		/// <summary>
		/// Each simple-typed element gets a new paragraph after the selection's last paragraph,
		/// then a label and a control. It is followed either by another paragraph for the next
		/// element or, for the last element, by removal of a trailing empty paragraph.
		/// Complex-typed elements are skipped entirely.
		/// </summary>
		private void SubElementsProcess(DataContextTag dataContext, List<Element> subElements, DataContextTag childDataContextTag, int count)
		{
			foreach (Element element in subElements)
			{
				if (childDataContextTag != null && !(element.Type is ComplexType))
				{
					childDataContextTag.Element = element;
					childDataContextTag.ElementCode = element.XsdTag.TagString;
					childDataContextTag.Range = dataContext.Range;
					childDataContextTag.Repository = dataContext.Repository;

					// Applies the localized Normal style to the selection when the range is in a
					// list of a kind other than none, simple, outline or bullet.
					if (childDataContextTag.Range.ListFormat.ListType != WdListType.wdListNoNumbering
						&& childDataContextTag.Range.ListFormat.ListType != WdListType.wdListSimpleNumbering
						&& childDataContextTag.Range.ListFormat.ListType != WdListType.wdListOutlineNumbering
						&& childDataContextTag.Range.ListFormat.ListType != WdListType.wdListBullet)
					{
						var currentValue = ResourceReaderUtility.GetCurrentCultureValue("Normal");
						childDataContextTag.Range.Application.Selection.ParagraphFormat.Style = currentValue;
					}

					Paragraph paragraph = null;

					if (element.Type == null || element.Type.IsEnum ||
						!element.Type.IsEnum)
					{
						// The selection moves to the end of its last paragraph so the new
						// paragraph follows the previous element's output.
						dataContext.WordSmartApplication.ActiveDocument.ActiveWindow.Selection.Start = 
							dataContext.WordSmartApplication.ActiveDocument.ActiveWindow.Selection.Range.Paragraphs.Last.Range.End;

						dataContext.WordSmartApplication.ActiveDocument.ActiveWindow.Selection.Range.Paragraphs.Add();
						paragraph = dataContext.WordSmartApplication.ActiveDocument.ActiveWindow.Selection.Range.Paragraphs.Last;
						TemplateUtility.ClearParagraphFormatting(paragraph.Range);
						var name = GeneralUtitlity.NormalizeByUpperCase(element.Name);
						// HTML elements get an empty paragraph instead of the "Name: " label.
						if (!element.IsHtml)
						{
							paragraph.Range.Text = name + ": ";
						}
						else
						{
							paragraph.Range.Text = String.Empty;
						}

						// End - 1 is just before the paragraph mark, so the control goes after the
						// label.
						childDataContextTag.Range.Start = paragraph.Range.End - 1;
					}

					// Elements with a base type or a non-enum simple type get a control. Repeating
					// ones without tabular columns use bullet mode, which places the control in a
					// bulleted paragraph below the label.
					if (!String.IsNullOrEmpty(element.BaseType) ||
					   (element.Type is SimpleType && !(element.Type.IsEnum))
					   )
					{
						if (element.Type != null && element.MaxOccur > 1 && String.IsNullOrEmpty(element.Type.AppInfoTabularColumns))
						{
							CreateControlBasedOnType(childDataContextTag, true);
						}
						else
						{
							CreateControlBasedOnType(childDataContextTag);
						}
					}
					else if ((element.Type is SimpleType && element.Type.IsEnum))
					{
						// Enum simple types are handled here. An element matching neither branch,
						// such as one with a null type and no base type, gets a label but no
						// control.
						CreateControlBasedOnType(childDataContextTag);
					}

					if (paragraph != null)
					{
						// For the last element, if its paragraph received a control, the selection
						// is put just before that paragraph's mark. A following paragraph that
						// holds only a paragraph mark is deleted.
						if (subElements.IndexOf(element) == count)
						{
							if (paragraph.Range.ContentControls.Count > 0)
							{
								childDataContextTag.Range.Start = paragraph.Range.End + 1;
								Range range = childDataContextTag.Range;
								range.Application.Selection.SetRange(paragraph.Range.End - 1, paragraph.Range.End - 1);
								range.Application.Selection.Select();

								if (paragraph.Next() != null && paragraph.Next().Range.Text == "\r")
									paragraph.Next().Range.Delete();
							}
						}
						else
						{
							// Every other element gets a following paragraph, and the next pass
							// starts from it.
							TemplateUtility.InsertParagraph(paragraph.Range);
							childDataContextTag.Range.Start = paragraph.Range.End + 1;
							// A default bullet is applied only when the paragraph is already in a
							// list and the element is not unbounded (MaxOccur equal to
							// Int64.MaxValue); the paragraph is then reset to the Normal style.
							if ((paragraph.Range.ListFormat.ListType != WdListType.wdListNoNumbering &&
								 element.MaxOccur != Int64.MaxValue))
							{
								paragraph.Range.ListFormat.ApplyBulletDefault(WdDefaultListBehavior.wdWord10ListBehavior);
							}

							string currentValue = ResourceReaderUtility.GetCurrentCultureValue("Normal");
							paragraph.Style = currentValue;
						}
					}
				}
			}
		}




		/// <summary>
		/// Same control selection as the heading template, except that an HTML element with tabular
		/// column information gets a tabular rich text control before the read-only test is made.
		/// </summary>
		private void CreateControlBasedOnType(DataContextTag childDataContextTag, bool isBullet = false)
		{
			long jobId = LoggingHelper.LogOperationStart(typeof(SimpleFormTemplate), "CreateControlBasedOnType");

			if (!isBullet)
			{
				SimpleType typeSimpleType = childDataContextTag.Element.Type as SimpleType;
				if (childDataContextTag.Element.IsDateType)
				{
					new DateContentControl(childDataContextTag);
				}
				else if (childDataContextTag.Element.BaseType.Equals(XsBase64Binary))
				{
					new PictureContentControl(childDataContextTag);
				}
				else if (childDataContextTag.Element.IsBoolean)
				{
					new CheckBoxContentControl(childDataContextTag);
				}
				else if ((childDataContextTag.Element.Type != null && childDataContextTag.Element.Type.IsEnum) ||
						 (typeSimpleType != null && typeSimpleType.IsSystemField))
				{
					new DropdownContentControl(childDataContextTag);
				}
				else if (childDataContextTag.Element.IsHtml)
				{
					if (childDataContextTag.Element.Type != null && !String.IsNullOrEmpty(childDataContextTag.Element.Type.AppInfoTabularColumns))
					{
						#region TABULAR_RICHTEXT_CONTROL

						new TabularRichTextContentControl(childDataContextTag);

						#endregion TABULAR_RICHTEXT_CONTROL
					}
					else if (childDataContextTag.Element.Readonly)
					{
						new RichTextContentControlReadOnly(childDataContextTag);
					}
					else
					{
						new RichTextContentControl(childDataContextTag);
					}
				}
				else if (childDataContextTag.Element.Readonly)
				{
					new SimpleTextContentControlReadOnly(childDataContextTag);
				}
				else
				{
					new SimpleTextContentControl(childDataContextTag);
				}
			}
			else
			{
				// Bullet mode inserts a paragraph after the selection's last paragraph and moves
				// the range start past it. It then adds an empty bulleted paragraph, and the
				// recursive call creates the control there.
				Paragraph paragraph1 = childDataContextTag.WordSmartApplication.ActiveDocument.ActiveWindow.Selection.Range.Paragraphs.Last;
				paragraph1.Range.InsertParagraphAfter();
				TemplateUtility.MoveCursorToEndOfLine(paragraph1.Range);
				childDataContextTag.Range.Start = paragraph1.Range.End + 1;
				Paragraph paragraph2 = childDataContextTag.WordSmartApplication.ActiveDocument.Paragraphs.Add(childDataContextTag.Range.Paragraphs.Last.Range);
				paragraph2.Range.Text = String.Empty;
				if (paragraph2.Range.ListFormat.ListType == WdListType.wdListNoNumbering)
				{
					paragraph2.Range.ListFormat.ApplyBulletDefault(WdDefaultListBehavior.wdWord10ListBehavior);
				}

				CreateControlBasedOnType(childDataContextTag);
			}

			LoggingHelper.LogOperationEnd(typeof(SimpleFormTemplate), jobId, "CreateControlBasedOnType");

		}

		internal override bool CheckBeforeApply(DataContextTag datacontext)
		{
			return base.CheckBeforeApply(datacontext);			
		}

		/// <summary>
		/// A null context does nothing. The first branch leaves design mode and sets IsResetAgain;
		/// with reset true the flag is cleared and design mode is toggled. When both branches run
		/// in one call, the mode is toggled twice and ends where it started.
		/// </summary>
		internal override void CheckDesignMode(DataContextTag dataContextTag, bool reset = false)
		{
			if (dataContextTag == null)
			{
				return;
			}
			var wordDoc = dataContextTag.WordSmartApplication.ActiveDocument;
			if (wordDoc.FormsDesign)
			{
				wordDoc.ToggleFormsDesign();
				IsResetAgain = true;
			}
			if (reset)
			{
				IsResetAgain = false;
				wordDoc.ToggleFormsDesign();
			}
		}

	}



}
