/*
 * Wraps a Word check box content control so the shared base logic can read, set, reset and restore
 * its state as the strings "True" and "False". A value passed to SetValue while the repository is
 * recording is only cached and flagged as pending in TempValue. A later SetValue call outside
 * recording writes the passed value to the control under a temporary unlock. A reset clears the
 * box and then reapplies the element's default when that default parses as a Boolean.
 */
using Microsoft.Office.Interop.Word;
using System;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.Utility;
using EVLENO.XSD;
using ContentControl = EVLENO.Domain.ContentControl.Xml.ContentControl;

namespace EVLENO.Domain.ContentControl.Word
{
	public class CheckBoxContentControl : BaseContentControl
	{
		public CheckBoxContentControl(Range range)
			: base(range, WdContentControlType.wdContentControlCheckBox)
		{
		}

		public CheckBoxContentControl(Microsoft.Office.Interop.Word.ContentControl control, DataContextTag dataContextTag)
			: base(control, dataContextTag)
		{
			if (control.Type != WdContentControlType.wdContentControlCheckBox)
			{
				throw new Exception("Invalid control type");
			}
		}

		public CheckBoxContentControl(DataContextTag datacontexttag)
			: base(datacontexttag, WdContentControlType.wdContentControlCheckBox)
		{
		}

		public CheckBoxContentControl(Microsoft.Office.Interop.Word.ContentControl contentControl, EVLENO.Domain.ContentControl.Xml.ContentControl xmlContentControl, ContentControlRepository contentControlRepository)
			: base(contentControl, xmlContentControl, contentControlRepository)
		{
			if (contentControl.Type != WdContentControlType.wdContentControlCheckBox)
			{
				throw new Exception("Invalid control type");
			}
		}

		/// <summary>
		/// A box still showing placeholder text reports an empty string, which ResetValue treats as
		/// having no current value; otherwise bool.ToString yields "True" or "False".
		/// </summary>
		public override string GetValue()
		{
			if (this.Control.ShowingPlaceholderText)
			{
				return string.Empty;
			}

			return this.Control.Checked.ToString();
		}

		protected override void SetControlDefaultValue(bool isUndo)
		{
			if (this.Control == null)
			{
				return;
			}

			if (this.Element == null)
			{
			    return;
			}

			bool booleanValue;
			// A missing or non-Boolean default leaves the box unchanged; bool.TryParse accepts
			// "true" and "false" in any letter case.
			if (!Boolean.TryParse(this.Element.DefaultValue, out booleanValue))
			{
				return;
			}

			// Locked contents are not touched here; ResetValue unlocks the control before calling
			// this method.
			if (!Control.LockContents)
			{
				Control.Checked = booleanValue;
			}
		}

		public override void SetValue(string value)
		{
			// While recording, the value is only cached and marked pending; the Word control
			// itself is not changed yet.
			if (this.Repository.RecordingControls)
			{
				this.Value = value;
				this.TempValue = true;
				return;
			}

			// Outside recording, nothing happens unless a value is pending; then the passed value
			// is parsed, and bool.Parse throws on text other than true or false.
			if (!TempValue) return;

			// The result of UnLockControl is handed back to LockControl, so the control's lock
			// state is put back as it was.
			bool unlocked = this.UnLockControl();
			this.Control.Checked = bool.Parse(value);
			this.LockControl(unlocked);
			this.TempValue = false;
		}

		public override void RestoreValue(string value, Uri uri = null)
		{
			try
			{
				// Text that bool.Parse rejects throws here and is swallowed, leaving the box as it
				// was.
				Control.Checked = bool.Parse(value);
			}
			catch
			{
				//ignored
			}
		}

		public override bool EditValue(string text)
		{
			bool result;
			// Only text that parses as a Boolean reaches SetValue; the return value reports
			// whether the text parsed, not whether the box changed, because SetValue may only
			// cache it.
			bool valid = Boolean.TryParse(text, out result);
			if (valid)
				this.SetValue(text);
			return valid;
		}

		public override void ResetValue(bool considerCurrentValue = false)
		{
			// With KeepDefaultValues set and considerCurrentValue true, the reset is skipped
			// entirely.
			if (Repository.KeepDefaultValues & considerCurrentValue)
				return;
			if (Repository.KeepDefaultValues)
			{
				if (considerCurrentValue && !String.IsNullOrEmpty(this.GetValue()))
					return;
			}
			bool unlocked = this.UnLockControl();
			// The box is cleared first, so a missing or unparseable default leaves it unchecked.
			this.Control.Checked = false;
			this.SetControlDefaultValue(false);
			this.LockControl(unlocked);
		}

		public override string ClassName { get { return "CheckBoxContentControl"; } }
		public override void SetPlaceHolder()
		{
			this.Control.Checked = false;
		}

		public override string ToString()
		{
			return "Check Box";
		}
	}
}
