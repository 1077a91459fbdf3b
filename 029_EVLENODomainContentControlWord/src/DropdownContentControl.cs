/*
 * Wraps a Word drop-down list content control and manages its list entries: adding unique entries,
 * selecting the entry that matches a restored value or the placeholder text, and clearing
 * system-field lists back to the placeholder. Values set while the repository records controls are
 * held in Value with TempValue flagged, and FillValues runs on a later SetValue call; EditValue
 * relies on this and checks the result against the control's text. Title and placeholder text are
 * built from the element's AppInfo and name. Placeholder changes are made with forms design mode
 * switched off and then restored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using Microsoft.Office.Interop.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.Utility;
using Element = EVLENO.XSD.Element;
using ContentControl = EVLENO.Domain.ContentControl.Xml.ContentControl;

namespace EVLENO.Domain.ContentControl.Word
{
    public class DropdownContentControl : BaseContentControl
    {
        /// <summary>
        /// A control created over a range starts with an empty entry list.
        /// </summary>
        public DropdownContentControl(Range range)
            : base(range, WdContentControlType.wdContentControlDropdownList)
        {
            Control.DropdownListEntries.Clear();
        }

        public DropdownContentControl(Range range, List<string> values) : this(range)
        {

        }

        public DropdownContentControl(Microsoft.Office.Interop.Word.ContentControl control, DataContextTag dataContextTag)
            : base(control, dataContextTag)
        {
            if (control.Type != WdContentControlType.wdContentControlDropdownList)
            {
                throw new Exception("Invalid control type");
            }
        }

        public DropdownContentControl(Microsoft.Office.Interop.Word.ContentControl control, Xml.ContentControl xmlContentControl, ContentControlRepository contentControlRepository)
            : base(control, xmlContentControl, contentControlRepository)
        {
            if (control.Type != WdContentControlType.wdContentControlDropdownList)
            {
                throw new Exception("Invalid control type");
            }
        }

        public DropdownContentControl(DataContextTag datacontextag) : base(datacontextag, WdContentControlType.wdContentControlDropdownList)
        {
        }

        /// <summary>
        /// Builds DropDownPlaceHolerStart, then the normalized AppInfo and field name, then "&gt;";
        /// an empty AppInfo uses the raw element name instead. Element.ComplexType must cast to
        /// ElementType. For office versions 12.0 and 14.0 a title longer than 64 characters falls
        /// back to the normalized field name alone, e.g. a 70-character title becomes just the
        /// field text.
        /// </summary>
        protected override string GetValidTextForTitle(double officeVersion)
        {
            var element = Datacontextcontrol.Element;
            if (element == null) return string.Empty;
            var classNameText = ((EVLENO.XSD.ElementType)element.ComplexType).AppInfo.NormalizeByUpperCase();
            var fieldText = element.Name.NormalizeByUpperCase();
            var dropDownTitleText = (!string.IsNullOrEmpty(classNameText)) ? (classNameText + " " + fieldText) : element.Name;

            dropDownTitleText = DropDownPlaceHolerStart + dropDownTitleText + ">";

            //checking text length limit for Word 2007,2010
            if (officeVersion == 12.0 || officeVersion == 14.0)
            {
                // Word Version is 2007,2010
                if (dropDownTitleText.Length > 64)
                {
                    dropDownTitleText = fieldText;
                }
            }
            return dropDownTitleText;
        }

        /// <summary>
        /// The control is unlocked for the fill and relocked only if it was locked before.
        /// FillValues runs only for a control with no XML mapping and outside an undo.
        /// </summary>
        protected override void SetControlDefaultValue(bool isUndo)
        {
            var currentLockValue = Control.LockContents;
            bool tempChanged = false;
            if (currentLockValue)
            {
                Control.LockContents = false;
                tempChanged = true;
            }
            if (!Control.XMLMapping.IsMapped && !isUndo)
            {
                FillValues(null);
            }
            if (currentLockValue || tempChanged)
            {
                Control.LockContents = true;
            }
        }

        public override string GetValue()
        {
            if (Control.ShowingPlaceholderText)
                return string.Empty;
            return base.GetValue();
        }

        /// <summary>
        /// Same text as GetValidTextForTitle, but without the length limit for the older office
        /// versions.
        /// </summary>
        public override string GetPlaceholderTextForContentControl()
        {
            var element = Datacontextcontrol.Element;
            if (element == null) return string.Empty;
            var classNameText = ((EVLENO.XSD.ElementType)element.ComplexType).AppInfo.NormalizeByUpperCase();
            var fieldText = element.Name.NormalizeByUpperCase();
            var dropDownTitleText = (!string.IsNullOrEmpty(classNameText)) ? (classNameText + " " + fieldText) : element.Name;

            dropDownTitleText = DropDownPlaceHolerStart + dropDownTitleText + ">";
            return dropDownTitleText;
        }
        /// <summary>
        /// Nothing changes unless the current placeholder equals the current-culture ChooseAnItem
        /// resource value. In forms design mode the mode is toggled off for the call and then back
        /// on, so the document is left in the mode it was in.
        /// </summary>
        protected override void SetPlaceholder(string text, DataContextTag datacontexttaq)
        {
            var languageValue = ResourceReaderUtility.GetCurrentCultureValue(ChooseAnItem);
            if (Control.PlaceholderText == null || Control.PlaceholderText.Value != languageValue)
            {
                return;
            }
            if (datacontexttaq.WordSmartApplication.ActiveDocument.FormsDesign)
            {
                datacontexttaq.WordSmartApplication.ActiveDocument.ToggleFormsDesign();
                Control.SetPlaceholderText(null, null, text);
                datacontexttaq.WordSmartApplication.ActiveDocument.ToggleFormsDesign();
            }
            else
            {
                Control.SetPlaceholderText(null, null, text);
            }
        }

        /// <summary>
        /// Works in two phases: during recording the value is only stored and flagged; outside
        /// recording the argument is passed to FillValues and the flag is cleared. A call outside
        /// recording with no pending flag does nothing.
        /// </summary>
        public override void SetValue(string value)
        {
            if (Repository.RecordingControls)
            {
                Value = value;
                TempValue = true;
                return;
            }
            if (!TempValue) return;
            FillValues(value);
            TempValue = false;
        }

        /// <summary>
        /// Returns early when the value is the placeholder text and the placeholder already shows.
        /// A failure to read the entry list is logged and ends the method. Otherwise the first
        /// entry whose Text equals the value is selected, and with no match the selection is
        /// unchanged.
        /// </summary>
        public override void RestoreValue(string value, Uri uri = null)
        {
            ContentControlListEntries listEntries = null;
            if (value == PlaceHolderText && Control.ShowingPlaceholderText)
            {
                return;
            }
            try
            {
                listEntries = Control.DropdownListEntries;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            if (listEntries == null) return;
            ContentControlListEntry flaggedListEntry = null;
            foreach (ContentControlListEntry listEntry in listEntries)
            {
                if (listEntry.Text != null && listEntry.Text.Equals(value))
                {
                    flaggedListEntry = listEntry;
                    break;
                }
            }
            if (flaggedListEntry != null)
            {
                try
                {
                    flaggedListEntry.Select();
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogException(GetType(), ex);
                }
            }
        }

        /// <summary>
        /// Uses the same matching as RestoreValue but against PlaceHolderText, and a failure to
        /// read the entries is ignored without logging.
        /// </summary>
        public override void SetPlaceHolder()
        {
            ContentControlListEntries listEntries = null;
            try
            {
                listEntries = Control.DropdownListEntries;
            }
            catch
            {
            }

            if (listEntries == null) return;
            ContentControlListEntry flaggedListEntry = null;
            foreach (ContentControlListEntry listEntry in listEntries)
            {
                if (listEntry.Text != null && listEntry.Text.Equals(PlaceHolderText))
                {
                    flaggedListEntry = listEntry;
                    break;
                }
            }
            if (flaggedListEntry != null)
            {
                try
                {
                    flaggedListEntry.Select();
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogException(GetType(), ex);
                }
            }
        }

        #region Drop-downList

        /// <summary>
        /// Duplicates are detected by Text only. The snapshot is taken before adding, so its Count
        /// is the number of entries that already exist.
        /// </summary>
        public void AddEntry(string newEntry, bool isplaceHolder = false)
        {
            var listEntries = Control.DropdownListEntries.Cast<ContentControlListEntry>().ToList();

            bool entryExists = false;
            foreach (ContentControlListEntry listEntry in listEntries)
            {
                if (listEntry.Text == newEntry)
                {
                    entryExists = true;
                    break;
                }
            }

            if (!entryExists)
            {
                // A placeholder entry gets an empty value and is moved up once per pre-existing
                // entry, e.g. three times when three entries already exist.
                if (isplaceHolder)
                {
                    var listEntry = Control.DropdownListEntries.Add(newEntry, "", 0);
                    for (int i = listEntries.Count; i > 0; i--)
                    {
                        listEntry.MoveUp();
                    }
                }
                else
                {
                    // Ordinary entries use the same string for display text and value.
                    Control.DropdownListEntries.Add(newEntry, newEntry, 0);
                }
            }
        }
        #endregion

        public override bool EditValue(string text)
        {
            SetValue(text);
            return Control.Range.Text == text;
        }

        /// <summary>
        /// With KeepDefaultValues set, the reset is skipped when considerCurrentValue is true or
        /// when the control already holds a non-placeholder value.
        /// </summary>
        public override void ResetValue(bool considerCurrentValue = false)
        {
            if (Repository.KeepDefaultValues & considerCurrentValue)
                return;
            if (Repository.KeepDefaultValues && !String.IsNullOrEmpty(GetValue()))
                return;

            // UnLockControl runs before the early returns below, so those paths call
            // LockControl as well.
            var IsLocked = UnLockControl();
                        // Only controls for system-field elements are cleared; any other control
                        // is just relocked.
                        var isView = Element != null && Element.IsSystemField;
            if (!isView)
            {
                LockControl(IsLocked);
                return;
            }

            var toDelete = new List<ContentControlListEntry>();
            var listEntries = Control.DropdownListEntries;
            if (listEntries.Count <= 0)
            {
                LockControl(IsLocked);
                return;
            }
            bool placeHolderFound = false;
            // Entries are collected here and deleted after the loop, so the collection being
            // enumerated is not modified; every entry except the placeholder is removed.
            foreach (ContentControlListEntry lEntry in listEntries)
            {
                if (lEntry.Text == PlaceHolderText)
                {
                    lEntry.Select();
                    placeHolderFound = true;
                }
                else
                {
                    if (isView)
                        toDelete.Add(lEntry);
                }
            }

            foreach (var item in toDelete)
            {
                item.Delete();
            }

            // Word list entries are indexed from 1, so listEntries[1] is the first remaining
            // entry; if none remain, the placeholder is added with an empty value and selected.
            if (!placeHolderFound)
            {
                if (listEntries != null)
                {
                    if (listEntries.Count > 0)
                        listEntries[1].Select();
                    else // when there is no entry
                        listEntries.Add(PlaceHolderText, "", 0).Select();
                }
            }
            // After clearing, the default fill runs again for controls without an XML mapping.
            SetControlDefaultValue(false);

            LockControl(IsLocked);
        }


        public override string ToString()
        {
            return "Drop-Down";
        }

        public override string ClassName
        {
            get
            {
                return "Drop Down";
            }
        }
    }
}
