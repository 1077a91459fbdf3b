using System;
using System.Collections.Generic;
using System.Linq;
using SmartOffice.ControlLibrary;
using EVLENO.Utility;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.XSD;
using SmartWordInterface;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;

namespace SmartOffice.Word.TemplateLibrary
{
    /// <summary>
    /// TemplateUtility
    /// </summary>
    public static class TemplateUtility
    {

        // Constants declarations.
        internal const string MessageBoxTitle = "SmartWord4DevOps";
        /// <summary>
        /// Shown to the user both when the target range already has content controls and when Word
        /// rejects the edit as partial or protected.
        /// </summary>
        internal const string CannotAddContentControl = "Cannot add content control on another content control";
        /// <summary>
        /// Compared word for word with the exception message from Word, so any change in wording
        /// stops this message from being mapped.
        /// </summary>
        private const string PartiallyCoversPlainText = "This method or property is not available because the current selection partially covers a plain text content control.";
        private const string ProtectedSelection = "You are not allowed to edit this selection because it is protected.";
        
        #region Public Methods

        /// <summary>
        /// Creates the Editable Ranges inside the table.
        /// </summary>
        /// <param name="dataContextTag">The Datacontext</param>
        public static void CreateEditableRangeInTable(DataContextTag dataContextTag)
        {
                // Only ranges that lie inside a table are changed; any other range is returned
                // untouched.
                Tables resultTables = dataContextTag.Range.Tables;
                if (resultTables == null || resultTables.Count <= 0)
                {
                    return;
                }

                try
                {
                    //Adding two extra lines to the selection
                    InsertParagraph(dataContextTag.Range);

                    //Getting the Last Paragraph
                    Paragraph extraParagraphAdded = dataContextTag.Range.Paragraphs.Last;

                    // Adds a second paragraph before the one just added, so the new text sits
                    // between two empty lines and does not run into the cell's end.
                    TemplateUtility.InsertParagraph(extraParagraphAdded.Previous().Range);

                    // The caller's range is moved to the middle paragraph, so later control
                    // creation targets the new empty line and not the original text.
                    dataContextTag.Range =
                        extraParagraphAdded.Previous().Previous().Range;

                  

                    // Set the bullets to default level
                    if (dataContextTag.Range.ListFormat.ListType != WdListType.wdListNoNumbering) 
                    {
                        // An inserted paragraph takes the list format of its neighbour; the
                        // default bullet is applied again so the new line keeps a plain bullet.
                        dataContextTag.Range.ListFormat.ApplyBulletDefault(WdDefaultListBehavior.wdWord10ListBehavior);    
                    }
                    

                }
                catch
                {}
        }

        /// <summary>
        /// Creates the Editable Ranges inside the table.
        /// </summary>
        /// <param name="range">The Range</param>
        public static void CreateEditableRangeInTable(Range range)
        {
            // Works the same way as the overload for a data context, but only the local variable
            // is moved, so the caller's range stays as it was.
            Tables resultTables = range.Tables;
            if (resultTables == null || resultTables.Count <= 0)
            {
                return;
            }

            try
            {
                //Adding two extra lines to the selection
                InsertParagraph(range);

                //Getting the Last Paragraph
                Paragraph extraParagraphAdded = range.Paragraphs.Last;

                TemplateUtility.InsertParagraph(extraParagraphAdded.Previous().Range);



                // Assigning here does not reach the caller; only the list formatting below affects
                // the document.
                range = extraParagraphAdded.Previous().Previous()
                           .Range;

                if (range.ListFormat.ListType != WdListType.wdListNoNumbering)
                {
                    range.ListFormat.ApplyBulletDefault(WdDefaultListBehavior.wdWord10ListBehavior);                    
                }

            }
            catch
            { }
        }

        /// <summary>
        /// Puts the range into a list at the given level. When asked to continue, it takes the list
        /// template of the paragraph before, if that one is in a list; otherwise headings get the
        /// default outline numbering and other paragraphs the default bullets.
        /// </summary>
        internal static void ApplyNumberTemplateSettings(Range range, int level, bool isHeading, bool continuePreviousList)
        {
            Paragraph previousParagraph = range.Paragraphs.First.Previous();
            ListTemplate previousListTemplate = continuePreviousList && previousParagraph != null &&
                                                previousParagraph.Range.ListFormat.ListType != WdListType.wdListNoNumbering
                                                    ? previousParagraph.Range.ListFormat.ListTemplate
                                                    : null;
            if (previousListTemplate != null)
            {
                object continueList = true;
                range.ListFormat.ApplyListTemplateWithLevel(previousListTemplate, ref continueList);
            }
            else if (isHeading)
            {
                range.ListFormat.ApplyOutlineNumberDefault();
            }
            else
            {
                range.ListFormat.ApplyBulletDefault();
            }
            range.ListFormat.ListLevelNumber = level;
        }

        /// <summary>
        /// Inserts the paragraph at the end of the range
        /// </summary>
        /// <param name="range">The Range</param>
        public static Paragraph InsertParagraph(Range range)
        {
            Paragraph extraParagraphAdded = null;
            try
            {
                // Comparing counts shows whether InsertParagraphAfter grew the range; at the end
                // of a cell or document it may not, and then a paragraph is added explicitly.
                int startCount = range.Paragraphs.Count;
                range.InsertParagraphAfter();
                int endCount = range.Paragraphs.Count;
                if (startCount == endCount)
                {
                    extraParagraphAdded = range.Paragraphs.Add();
                }
                else
                {
                    extraParagraphAdded = range.Paragraphs[range.Paragraphs.Count];
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, so callers get null and must allow for it.
                LoggingHelper.LogException(typeof(TemplateUtility), ex);
            } return extraParagraphAdded;
        }

        /// <summary>
        /// Insert Paragraph After adds the  extra paragreph after the current range
        /// </summary>
        /// <param name="range">The Range</param>
        /// <returns>Paragraph</returns>
        internal static Paragraph InsertAfterParagraph(Range range)
        {
            Paragraph extraParagraphAdded = null;
            try
            {
                int startCount = range.Paragraphs.Count;
                range.InsertParagraphAfter();
                int endCount = range.Paragraphs.Count;
                // Unlike InsertParagraph this does not check the count, so when nothing was added
                // it returns the range's existing last paragraph.
                extraParagraphAdded = range.Paragraphs[range.Paragraphs.Count];
            }
            catch
            {}
            return extraParagraphAdded;
        }

        /// <summary>
        /// Creates an editable range inside the control.
        /// </summary>
        /// <param name="paragraph">The Paragraph for which we want to create editable range</param>
        public static Paragraph CreateEditableRangeInTable(Paragraph paragraph)
        {
            // Adds three empty paragraphs around the given one and returns the middle one of the
            // first pair for the caller to fill.
            Paragraph firstExtraParagraphAdded = paragraph;
            InsertParagraph(firstExtraParagraphAdded.Range);

            //Getting the Last Paragraph
            Paragraph extraParagraphAdded = firstExtraParagraphAdded.Range.Paragraphs.Last;
            InsertParagraph(extraParagraphAdded.Previous().Range);

            //Getting the Last Paragraph
            Paragraph extraParagraphAdded1 = extraParagraphAdded.Range.Paragraphs.Last;

            //Getting the Previous Paragraphs
            InsertParagraph(extraParagraphAdded1.Previous().Previous().Range);

            return extraParagraphAdded;
        }

        /// <summary>
        /// Moves the cursor to the end of the line
        /// </summary>
        /// <param name="range">The Range</param>
        /// <returns>Range</returns>
        internal static Range MoveCursorToEndOfLine(Range range)
        {
            // Example: a range whose text is "abc\r" with its first paragraph ending at 20 gives a
            // cursor at 19, just before the mark.
            int addTo = 0;
            
            // Step back over the paragraph mark when the range ends with one.
            if (range.Text == null || range.Text.EndsWith("\r"))
            {
                addTo = 1;
            }

            // Only the first paragraph is used, so for a range of several paragraphs the cursor
            // lands at the end of the first one.
            object contentObject = range.Paragraphs[1].Range.End - addTo;
            Range resultRange = range.Document.Range(ref contentObject, ref contentObject) as Range;
            resultRange.Select();
            return resultRange;
        }

        /// <summary>
        /// Clears the Paragraph Formatting of the current range selection
        /// </summary>
        /// <param name="range">The Range</param>
        public static void ClearParagraphFormatting(Range range)
        {
            // Formatting is cleared only on an empty line or where no content control is selected,
            // so controls keep their own styles.
            if (range.Application.Selection.Range.Text == "\r" ||
                range.Application.Selection.Range.ContentControls.Count == 0)
            {
                range.Application.Selection.ClearFormatting();
                if (range.Application.Selection.Range.ListFormat.ListType != WdListType.wdListNoNumbering)
                {
                    range.Application.Selection.Range.ListFormat.ApplyBulletDefault();
                }
            }
        }        

        /// <summary>
        /// Move to end of the selection and then move to next line
        /// </summary>
        /// <param name="selection">The Selection</param>
        internal static void SelectionMoveToNextLine(Selection selection)
        {
            // Move to the end of the selection
            selection.EndKey();
            // Goes to the next line
            GotoNextLine(selection.Document);
        }

        /// <summary>
        /// Moves to the Next Line in the Document.
        /// </summary>
        /// <param name="document">The Document.</param>
        public static void GotoNextLine(Document document)
        {
            object missingValue = System.Reflection.Missing.Value;
            // Word's GoTo takes its arguments by reference as objects, so the enum values are
            // boxed into locals.
            object wdGoToLine = WdGoToItem.wdGoToLine;
            object wdGoToDirection = WdGoToDirection.wdGoToNext;
            document.Application.Selection.GoTo(ref wdGoToLine, ref wdGoToDirection, ref missingValue, ref missingValue);
        }

        /// <summary>
        /// Checks if the range is valid for control creation
        /// </summary>
        /// <param name="range">The Range</param>
        /// <returns>True if valid, False if not.</returns>
        internal static bool IsValidRangeForControlCreation(Range range)
        {
            // Ranges holding floating or inline shapes cannot take a content control.
            return (range.ShapeRange.Count + range.InlineShapes.Count )<= 0;
        
        }

        /// <summary>
        /// Applies the emplate
        /// </summary>
        /// <param name="templateContainer">The Template Container</param>
        /// <param name="wordApplication">The Word Application</param>
        public static void ApplyTemplate(TemplateContainer templateContainer,IWordApplication wordApplication)
        {
            var startTime = LoggingHelper.LogOperationStart(typeof(TemplateUtility), "TemplateUtility.ApplyTemplate");
            DataContextTag dataContext = templateContainer.DataContext;
            var template = templateContainer.Template;
            // The group id is set before the content-control check, so it is assigned even when
            // the template is then refused.
            GroupManager.SetGroupId(dataContext);

            // A new control may not nest inside an existing one, so the user is told and nothing
            // is changed.
            if (dataContext.Range.ContentControls.Count > 0)
            {
                MessageBox.Show(CannotAddContentControl, MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            if (template == null)
            {
                return;
            }

            try
            {
                // Versions before 14 have no custom undo record, so the template is applied
                // without grouping.
                if (wordApplication.OfficeVersion < 14)
                {
                    template.ApplyTemplate(dataContext);
                }
                else
                {
                    bool recordCreated = StartUndoRecord(wordApplication, template.Name);
                    // Read before ApplyTemplate so the controls it creates can be matched to this
                    // group afterwards.
                    int? groupId = dataContext.GroupId;

                    template.ApplyTemplate(dataContext);
                    if (!template.IsGroupTemplate)
                    {
                        // FalseDirty mechanism for simple tags
                        List<GenericContentControl> tempList = dataContext.Repository.GenericContentControls;
                        if (tempList.Count > 0)
                        {
                            // Example: with a group id of 5 only controls whose GroupId is "5" are
                            // selected; a null id matches controls whose GroupId is an empty
                            // string.
                            var bcCollection = tempList.FindAll(bcc => bcc.GroupId == groupId.ToString()).ToList().Cast<BaseContentControl>().ToList();
                            if (bcCollection.Any(c => c.FalseDirty == false))
                            {
                                ((GenericContentControl)bcCollection.Find(bcc => bcc.ElementName == dataContext.Element.Name)).MetaInfo.IsFalseDirty = false;
                            }
                        }
                    }

                    // Only the record opened here is closed; when an outer record was already open
                    // it is left for its owner to close.
                    if (recordCreated)
                    {
                        EndUndoRecord(wordApplication);
                    }
                }
            }
            catch (Exception eX)
            {
                LoggingHelper.LogException(typeof(TemplateUtility), eX);
                string now_Message =eX.Message ;
                if (eX.Message.Equals(PartiallyCoversPlainText) || eX.Message.Equals(ProtectedSelection))
                {
                    now_Message = TemplateUtility.CannotAddContentControl;
                }
                else if (eX.Message.Equals("The method or operation is not implemented."))
                {
                    now_Message = "Change Compatibility mode on file tab and redo the process";
                }
                // Called even when this method did not open the record, so an error here can close
                // a caller's undo group and turns screen updating back on.
                EndUndoRecord(wordApplication);

                MessageBox.Show(now_Message, TemplateUtility.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            catch
            {
                LoggingHelper.LogError(typeof(TemplateUtility), "Error occured while applying template");
                EndUndoRecord(wordApplication);
            }
            LoggingHelper.LogOperationEnd(typeof(TemplateUtility), startTime, "TemplateUtility.ApplyTemplate");
        }

        /// <summary>
        /// Start Undo Record of the Application.
        /// </summary>
        /// <param name="application">The Application.</param>
        /// <param name="recordName">The Record name.</param>
        /// <returns>True if undo record Started. False- Record already present, so no need to start.</returns>
        public static bool StartUndoRecord(IWordApplication application, string recordName)
        {
            if(application.OfficeVersion < 14)
            {
                return false;
            }

            var startTime = LoggingHelper.LogOperationStart(typeof(TemplateUtility), "StartUndoRecord");
            // Screen updating is turned off before the check, so it stays off even when an
            // existing record is reused; EndUndoRecord turns it back on.
            application.Application.ScreenUpdating = false;
            UndoRecord undoRecord = application.Application.UndoRecord;
            // Custom records nest; level 16 is treated as full, and any open record is joined and
            // not nested.
            if (undoRecord.CustomRecordLevel == 16 || undoRecord.IsRecordingCustomRecord)
            {
                // There is already a custom undo open, the recorded changes are added to this
                return false;
            }
            undoRecord.StartCustomRecord(recordName);
            // Released only on the path that started a record; the early return leaves the COM
            // reference to the garbage collector.
            if (System.Runtime.InteropServices.Marshal.IsComObject(undoRecord)) System.Runtime.InteropServices.Marshal.ReleaseComObject(undoRecord);
            LoggingHelper.LogOperationEnd(typeof(TemplateUtility), startTime, "StartUndoRecord");
            return true;
        }

        /// <summary>
        /// End Undo Record of the Application.
        /// </summary>
        /// <param name="application">The Application.</param>
        /// <returns>True if undo record ended. False- No custom record open, so no need to end.</returns>
        public static bool EndUndoRecord(IWordApplication application)
        {
            if (application.OfficeVersion < 14)
            {
                return false;
            }

            var startTime = LoggingHelper.LogOperationStart(typeof(TemplateUtility), "EndUndoRecord");
            // Screen updating comes back on even when no record is open, so calling this always
            // restores the display.
            application.Application.ScreenUpdating = true;
            UndoRecord undoRecord = application.Application.UndoRecord;
            if (undoRecord.CustomRecordLevel == 0 || !undoRecord.IsRecordingCustomRecord)
            {
                return false;
            }
            undoRecord.EndCustomRecord();
            if (System.Runtime.InteropServices.Marshal.IsComObject(undoRecord)) System.Runtime.InteropServices.Marshal.ReleaseComObject(undoRecord);
            LoggingHelper.LogOperationEnd(typeof(TemplateUtility), startTime, "EndUndoRecord");
            return true;
        }

        /// <summary>
        /// Turns on and off Screening update
        /// </summary>
        /// <param name="application">The Word Application.</param>
        /// <param name="screeningUpdate">The Screem Update.</param>
        public static void ApplicationScreening(IWordApplication application, bool screeningUpdate)
        {
            try
            {
                // Errors are swallowed so a screen-updating failure never stops the calling
                // operation.
                if (application.OfficeVersion < 14)
                {
                    return;
                }

                var startTime = LoggingHelper.LogOperationStart(typeof(TemplateUtility), "ApplicationScreening");
                application.Application.ScreenUpdating = screeningUpdate;
                LoggingHelper.LogOperationEnd(typeof(TemplateUtility), startTime, "ApplicationScreening");
            }
            catch { }
        }

        #endregion
    }
}
