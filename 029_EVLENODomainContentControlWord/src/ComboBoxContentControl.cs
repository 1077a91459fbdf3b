/*
 * Wraps a Word combo box content control, whose list entries and shown text make up its value.
 * Restoring a value selects the first list entry with exactly that text. Editing goes through
 * SetValue, which caches the value while the repository is recording and then passes it to
 * FillValues. Placeholder and title texts are built from the schema element's normalized AppInfo
 * and name, wrapped in DropDownPlaceHolerStart and ">". A reset selects the placeholder entry,
 * deletes the other entries of system fields and then calls SetControlDefaultValue, which fills
 * unmapped controls.
 */
using Microsoft.Office.Interop.Word;
using SmartWordInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.Utility;
using EVLENO.XSD;
using ContentControl = EVLENO.Domain.ContentControl.Xml.ContentControl;

namespace EVLENO.Domain.ContentControl.Word
{
	public class ComboBoxContentControl : BaseContentControl
	{
		/// <summary>
		/// insert comboboxcontentcontrol on the passed range without any default data
		/// </summary>
		/// <param name="range"></param>
		public ComboBoxContentControl(Range range)
			: base(range, WdContentControlType.wdContentControlComboBox)
		{
			// Any entries Word created along with the control are removed, so the list starts
			// empty.
			this.Control.DropdownListEntries.Clear();
		}

		/// <summary>
		/// insert comboboxcontentcontrol on the passed range that has values inside
		/// </summary>
		/// <param name="range"></param>
		/// <param name="values"></param>
		public ComboBoxContentControl(Range range, List<string> values)
			: this(range)
		{
		}

		public ComboBoxContentControl(Microsoft.Office.Interop.Word.ContentControl control, DataContextTag dataContextTag)
			: base(control, dataContextTag)
		{
			if (control.Type != WdContentControlType.wdContentControlComboBox)
			{
				throw new Exception("Invalid control type");
			}
		}

		public ComboBoxContentControl(Microsoft.Office.Interop.Word.ContentControl control, EVLENO.Domain.ContentControl.Xml.ContentControl xmlContentControl, ContentControlRepository contentControlRepository)
			: base(control, xmlContentControl, contentControlRepository)
		{
			if (control.Type != WdContentControlType.wdContentControlComboBox)
			{
				throw new Exception("Invalid control type");
			}
		}

		public ComboBoxContentControl(DataContextTag datacontexttag)
			: base(datacontexttag, WdContentControlType.wdContentControlComboBox)
		{
		}

		public override void RestoreValue(string value, Uri uri = null)
		{
			ContentControlListEntries listEntries = null;

			// A control that still shows its placeholder needs no selection when the placeholder
			// text is restored.
			if (value == this.PlaceHolderText && this.Control.ShowingPlaceholderText)
			{
				return;
			}

			try
			{
				// Reading the entries goes through COM interop and can throw; the failure is
				// logged and the method returns without changing the control.
				listEntries = this.Control.DropdownListEntries;
			}
			catch (Exception ex)
			{
				LoggingHelper.LogException(GetType(), ex);
			}


			if (listEntries == null)
			{
				return;
			}

			ContentControlListEntry listEntry = null;
			foreach (ContentControlListEntry controlListEntry in listEntries)
			{
				// Matching is exact through string.Equals; with duplicate texts the first entry
				// wins, and a value with no matching entry leaves the selection unchanged.
				if (controlListEntry.Text != null && controlListEntry.Text.Equals(value))
				{
					listEntry = controlListEntry;
					break;
				}
			}


			if (listEntry != null)
			{
				try
				{
					// Selecting the entry is what changes the shown text; a failure is logged, not
					// rethrown.
					listEntry.Select();
				}
				catch (Exception ex)
				{
					LoggingHelper.LogException(GetType(), ex);
				}
			}
		}

		protected override string GetValidTextForTitle(double officeVersion)
		{
			Element element = Datacontextcontrol.Element;
			if (element == null)
			{
				return string.Empty;
			}

			var normalizedAppInfo = GeneralUtitlity.NormalizeByUpperCase(((ElementType)element.ComplexType).AppInfo);
			var normalizedName = GeneralUtitlity.NormalizeByUpperCase(element.Name);
			// When the normalized AppInfo is empty, the raw element.Name is used rather than its
			// normalized form.
			string placeHolderText = !string.IsNullOrEmpty(normalizedAppInfo) ? normalizedAppInfo + " " + normalizedName : element.Name;
			placeHolderText = DropDownPlaceHolerStart + placeHolderText + ">";

			//In this major versions based on the office docs the length of title for contentcontrols are limited to 64 charcters. so if this 
			//length is exceeded we used appinfo removed title
			if (officeVersion == 12 || officeVersion == 14)
			{
				if (placeHolderText.Length > 64)
				{
					// The fallback is the bare normalized name, without the prefix and the closing
					// ">", and its length is not checked again.
					placeHolderText = normalizedName;
				}
			}

			return placeHolderText;
		}

		protected override void SetControlDefaultValue(bool isUndo)
		{
			// The lock is lifted so that FillValues can change the entries; mightLocked is only
			// set when the control started locked, so the lock is restored exactly in that case.
			bool locked = this.Control.LockContents;
			bool mightLocked = false;
			if (locked)
			{
				this.Control.LockContents = false;
				mightLocked = true;
			}

			//in recovery mode we do not need to set predefined values agin because we have recover saved values
			if (!this.Control.XMLMapping.IsMapped && !isUndo)
			{
				this.FillValues(null);
			}

			if (locked | mightLocked)
			{
				this.Control.LockContents = true;
			}
		}

		public override string GetValue()
		{
			// A placeholder reads as an empty string, so ResetValue sees no current value.
			if (Control.ShowingPlaceholderText)
			{
				return string.Empty;
			}

			return base.GetValue();
		}

		public override string GetPlaceholderTextForContentControl()
		{
			Element element = Datacontextcontrol.Element;
			if (element == null)
			{
				return string.Empty;
			}

			var normalizedAppInfo = GeneralUtitlity.NormalizeByUpperCase(((ElementType)element.ComplexType).AppInfo);
			// Unlike GetValidTextForTitle, the name is used as it stands and no 64-character cap
			// applies.
			var normalizedName = element.Name;
			string placeHolderText = !string.IsNullOrEmpty(normalizedAppInfo) ? normalizedAppInfo + " " + normalizedName : element.Name;
			placeHolderText = DropDownPlaceHolerStart + placeHolderText + ">";

			return placeHolderText;
		}

		protected override void SetPlaceholder(string text, DataContextTag datacontexttaq)
		{
			// The placeholder is only replaced while the control still shows the localized "click
			// here" text for the current culture; a missing or custom placeholder is left alone.
			string currentClickHereValue = ResourceReaderUtility.GetCurrentCultureValue(ClickHereToEnterText);

			if (this.Control.PlaceholderText == null || this.Control.PlaceholderText.Value != currentClickHereValue)
			{
				return;
			}

			// In forms design mode, the mode is switched off around SetPlaceholderText and
			// switched back on afterwards, so the document stays in design mode.
			if (datacontexttaq.WordSmartApplication.ActiveDocument.FormsDesign)
			{
				datacontexttaq.WordSmartApplication.ActiveDocument.ToggleFormsDesign();
				this.Control.SetPlaceholderText(null, null, text);
				datacontexttaq.WordSmartApplication.ActiveDocument.ToggleFormsDesign();
			}
			else
			{
				this.Control.SetPlaceholderText(null, null, text);
			}
		}

		public override void SetValue(string value)
		{
			// In recording mode the value is cached and TempValue is set, and execution then
			// continues, so FillValues still runs with the same value in that call.
			if (this.Repository.RecordingControls)
			{
				this.Value = value;
				this.TempValue = true;
			}

			// Outside recording, a call with no pending value is ignored.
			if (!TempValue)
				return;

			this.FillValues(value);
			this.TempValue = false;
		}

		public override bool EditValue(string text)
		{
			this.SetValue(text);
			// Success means the control's range text equals the requested text afterwards; if
			// FillValues does not place the text, the result is false.
			return Control.Range.Text == text;
		}

		public override void ResetValue(bool considerCurrentValue = false)
		{
			// With KeepDefaultValues set and considerCurrentValue true, the reset is skipped
			// entirely.
			if (Repository.KeepDefaultValues & considerCurrentValue)
				return;
			//if config says keep default, then if the control has current value return (this happens for initialized and upgraded docs
			// from 0.3 to 0.4 )
			if (Repository.KeepDefaultValues)
			{
				if (considerCurrentValue && !String.IsNullOrEmpty(this.GetValue()))
					return;
			}
			bool unlocked = this.UnLockControl();

			ContentControlListEntries entries = Control.DropdownListEntries;
			// system fields need to be rere-initializad with system values, 
			// so jsut dlete all non place holder entries and fill by system values in SetControlDefaultValue funcion.
			bool isSystemField = (Element != null && Element.IsSystemField);
			// Deletion waits for a second loop, so entries are not removed while the COM
			// collection is being enumerated.
			List<ContentControlListEntry> systemEntriesTobeDeleted = new List<ContentControlListEntry>();
			if (entries.Count > 0)
			{
				bool placeHolderAvailable = false;

				foreach (ContentControlListEntry entry in entries)
				{
					// The entry whose text equals PlaceHolderText is selected, which returns the
					// control to its placeholder state.
					if (entry.Text == this.PlaceHolderText)
					{
						entry.Select();
						placeHolderAvailable = true;
					}
					else if (isSystemField)
					{
						systemEntriesTobeDeleted.Add(entry);
					}
				}
				foreach (ContentControlListEntry systemEntryToBeDeleted in systemEntriesTobeDeleted)
				{
					systemEntryToBeDeleted.Delete();
				}
				// Without a placeholder entry, the first remaining entry is selected, since Word
				// list entries are indexed from 1; if deleting system entries emptied the list, a
				// new placeholder entry is added and selected.
				if (!placeHolderAvailable)
				{
					if (entries != null)
					{
						if (entries.Count > 0)
						{
							entries[1].Select();
						}
						else
						{
							ContentControlListEntry placeHolder = entries.Add(PlaceHolderText, "", 0);
							placeHolder.Select();
						}
					}
				}
				// Defaults are reapplied only when the list had entries at the start; an empty
				// list is left as it is.
				this.SetControlDefaultValue(false);
			}
			this.LockControl(unlocked);
		}

		public void AddEntry(string newEntry, bool isplaceHolder = false)
		{
			// The snapshot keeps the duplicate check and the count of existing entries tied to the
			// state before the add.
			var list = this.Control.DropdownListEntries.Cast<ContentControlListEntry>().ToList();
			bool valueExists = false;
			foreach (ContentControlListEntry entry in list)
			{
				// An entry whose text already exists is never added again; the comparison is
				// exact.
				if (entry.Text == newEntry)
				{
					valueExists = true;
					break;
				}
			}
			if (!valueExists)
			{
				if (isplaceHolder)
				{
					// A placeholder entry gets an empty value text, while an ordinary entry uses
					// the same string for both text and value.
					ContentControlListEntry tp = this.Control.DropdownListEntries.Add(newEntry, "", 0);
					//To not showing this entry in Drop down so it add it and do not show it with moving it up by the count of available entries
					for (int i = list.Count; i > 0; i--)
					{
						// Example: with 3 existing entries, MoveUp runs 3 times.
						tp.MoveUp();
					}
				}
				else
				{
					this.Control.DropdownListEntries.Add(newEntry, newEntry, 0);
				}
			}
		}

		public override string ClassName
		{
			get
			{
				return "ComboBoxContentControl";
			}
		}

		public override void SetPlaceHolder()
		{
			base.SetPlaceHolder();
		}

		public override string ToString()
		{
			return "Combo Box";
		}
	}
}
