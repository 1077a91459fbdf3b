/*
 * Converts numbered or bulleted text in the Word selection to plain text. ConvertSelectionToText
 * has the DoWork handler signature, and ConvertingToTextCompleted passes the result on to the
 * ProcessCompleted delegate. The selection must cover whole paragraphs and contain a list; each
 * rich text content control in it is converted on its own, then the text between those controls.
 * ConvertRangeToText turns list numbers into text and re-inserts the range's Open XML with the
 * bullets removed. AddParagraph adds helper paragraphs, recorded in Ranges and deleted once empty,
 * and one undo record with screen updating off groups each run's edits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using JaltaNix.Word.TemplateLibrary;
using SmartOffice.Word.TemplateLibrary;
using EVLENO.BaseWordAddIn;
using EVLENO.BaseWordAddIn.UC;
using Microsoft.Office.Interop.Word;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Utility;
using Paragraph = Microsoft.Office.Interop.Word.Paragraph;
using Range = Microsoft.Office.Interop.Word.Range;
using Style = Microsoft.Office.Interop.Word.Style;

namespace JaltaNix.Word.BusinessLogic
{
    public partial class ConvertToTextHelper
    {
        /// <summary>
        /// Callback signature for ProcessCompleted; the parameter is the worker result, which
        /// ConvertSelectionToText sets to the argument it received.
        /// </summary>
        public delegate void DlgProcessCompleted(Object parameterObj);

        /// <summary>
        /// Called directly by ConvertingToTextCompleted unless the run was cancelled, so it must be
        /// assigned before the work completes.
        /// </summary>
        public DlgProcessCompleted ProcessCompleted;

        /// <summary>
        /// Backing field for Ranges, created on first read.
        /// </summary>
        private List<Range> _ranges;

        /// <summary>
        /// Stores the add-in whose Application and ActiveDocument all conversion methods work on.
        /// </summary>
        public ConvertToTextHelper(BaseSmartWordAddin smartWordAddin)
        {
            _smartWordAddin = smartWordAddin;
        }

        /// <summary>
        /// Ranges of the helper paragraphs added before bullets removal, deleted afterwards.
        /// </summary>
        private List<Range> Ranges
        {
            // Never returns null; the list created on first read is kept, so recorded helper
            // ranges stay for the lifetime of the instance.
            get { return _ranges = _ranges ?? new List<Range>(); }
        }

        /// <summary>
        /// Convert selection to text.
        /// </summary>
        public void ConvertSelectionToText(object sender, DoWorkEventArgs e)
        {
            // A missing argument returns before the try block, so neither the finally block nor
            // e.Result is reached and only the start is logged.
            var startTime = LoggingHelper.LogOperationStart(GetType(), "ConvertSelectionToText");
            if (e == null || e.Argument == null)
            {
                return;
            }

            try
            {
                // An argument of another type leaves repository null, which skips all
                // dirty-marking below while still converting.
                var convertToTextImportContext = e.Argument as ConvertToTextImportContext;

                ContentControlRepository repository = null;
                if (convertToTextImportContext != null)
                {
                    repository = convertToTextImportContext.Repository;
                }

                var convertRange = _smartWordAddin.Application.Selection.Range;

                // List type of the whole range; when it reports no numbering, each paragraph is
                // checked again further down.
                var orginalList = convertRange.ListFormat.ListType;

                var selectionStart = convertRange.Start;
                var firstParaStart = convertRange.Paragraphs.First.Range.Start;
                var firstParaEnd = convertRange.Paragraphs.First.Range.End;
                var selectionEnd = convertRange.End;
                var lastParaEnd = convertRange.Paragraphs.Last.Range.End;
                var lastParaStart = convertRange.Paragraphs.Last.Range.Start;

                // The selection counts as partial when it starts more than one character after its
                // first paragraph or stops before its last paragraph ends, e.g. first paragraph at
                // 10 and selection at 12 gives 11 > 10.
                var rangeadjusted = selectionStart - 1 > firstParaStart || selectionEnd < lastParaEnd;

                // If range seems adjusted at the end check if it still covers the text of the last paragraph
                if (rangeadjusted && selectionEnd < lastParaEnd)
                {
                    // Text from the last paragraph's start to the selection end; if it equals the
                    // paragraph text with carriage returns removed, the selection is not treated
                    // as partial.
                    var paraRange = _smartWordAddin.ActiveDocument.Range(lastParaStart, selectionEnd).Text;
                    var lastParaText = convertRange.Paragraphs.Last.Range.Text;
                    lastParaText = lastParaText.Replace("\r", string.Empty);
                    rangeadjusted = paraRange != lastParaText;
                }

                // If range seems adjusted at the start check if it still covers the text of the first paragraph
                if (rangeadjusted && selectionStart - 1 > firstParaStart)
                {
                    // Same test at the start: text from the selection start to the first
                    // paragraph's end is compared with that paragraph's text without carriage
                    // returns.
                    var paraRange = _smartWordAddin.ActiveDocument.Range(selectionStart, firstParaEnd).Text;
                    var firstParaText = convertRange.Paragraphs.First.Range.Text;
                    firstParaText = firstParaText.Replace("\r", string.Empty);
                    rangeadjusted = paraRange != firstParaText;

                }

                // Stops with nothing changed for an empty selection or one still cutting through a
                // paragraph; the finally block still sets e.Result.
                if (string.IsNullOrEmpty(convertRange.Text) | rangeadjusted)
                {
                    return;
                }

                // When the range as a whole reports no list, conversion goes ahead only if at
                // least one paragraph in it is a list item.
                if (orginalList == WdListType.wdListNoNumbering)
                {
                    var hasnoBullets = true;
                    foreach (Paragraph paragraph in convertRange.Paragraphs)
                    {
                        if (paragraph.Range.ListFormat.ListType != WdListType.wdListNoNumbering)
                        {
                            hasnoBullets = false;
                            break;
                        }
                    }

                    if (hasnoBullets)
                    {
                        return;
                    }
                }

                var controls = convertRange.ContentControls;

                // Mark the control that contains the range as dirty
                if (repository != null)
                {
                    // Marks the control enclosing the whole selection; rich text controls inside
                    // it are marked in the loop below.
                    var control = repository.RangeInsideControl(convertRange);
                    if (control != null)
                    {
                        control.Dirty = true;
                    }
                }

                // Screen updating and the undo record are restored and closed in the finally
                // block, so every exit after this point resets both.
                _smartWordAddin.Application.ScreenUpdating = false;
                TemplateUtility.StartUndoRecord(_smartWordAddin, "ConvertSelectionToText");
                var controlFound = false;
                // Only rich text controls are converted one by one; any other control type found
                // later in the gaps between them stops the plain-text pass with a message.
                var richTextControls = controls.Cast<ContentControl>().Where(cc => cc.Type == WdContentControlType.wdContentControlRichText);
                var closeControls = new List<Range>();
                foreach (var control in richTextControls)
                {
                    // Selection bounds are read again on each pass because helper paragraphs and
                    // earlier conversions shift document positions.
                    selectionEnd = convertRange.End;
                    selectionStart = convertRange.Start;
                    controlFound = true;
                    // A control whose first paragraph holds another content control is skipped.
                    if (control.Range.Paragraphs.First.Range.ContentControls.Count <= 1)
                    {
                        // When the control lies within two characters of either selection edge,
                        // helper paragraphs are added before its start and two past its end;
                        // AddParagraph may add nothing depending on the Word version.
                        if (control.Range.End + 2 > selectionEnd || control.Range.Start - 2 < selectionStart)
                        {
                            AddParagraph(control.Range.Start);
                            AddParagraph(control.Range.End + 2);
                        }

                        // Built from the control's current bounds, read after the helper
                        // paragraphs moved it.
                        var range = _smartWordAddin.Application.ActiveDocument.Range(control.Range.Start, control.Range.End);
                        var res = ConvertRangeToText(range);
                        // The bounds are read again after conversion, since re-inserting XML can
                        // change them; these ranges mark the gaps converted below.
                        closeControls.Add(_smartWordAddin.Application.ActiveDocument.Range(control.Range.Start, control.Range.End));
                        var contentControlRepository = repository;
                        if (contentControlRepository != null)
                        {
                            // The repository's wrapper for this control is marked dirty as well.
                            var baseContentControl = contentControlRepository.GetBaseContentControl(control.Range);
                            if (baseContentControl != null)
                            {
                                baseContentControl.Dirty = true;
                            }
                        }
                    }
                }

                // Builds the stretches between controls: from the running start to one before each
                // control, then from one past its end; after the last control, from two past its
                // end to the selection end. E.g. selection 0–100 with controls 20–30 and 50–60
                // gives 0–19, 31–49 and 62–100.
                var temp = new List<Range>();
                var start = convertRange.Start;;
                foreach (Range closeControl in closeControls)
                {
                    try
                    {
                        // A control starting at or before the running start clamps the end to it,
                        // giving an empty stretch.
                        var end = (closeControl.Start - 1) < start ? start : closeControl.Start - 1;
                        temp.Add(closeControl.Application.ActiveDocument.Range(start, end));
                        start = closeControl.End + 1;
                        // The tail stretch is added only while handling the last recorded control.
                        if (closeControls.IndexOf(closeControl) == closeControls.Count - 1)
                        {
                            temp.Add(closeControl.Application.ActiveDocument.Range(closeControl.End + 2, convertRange.End));
                        }
                    }
                    catch (Exception)
                    {
                    }

                }
                // With no rich text control converted, the whole selection is the single stretch.
                if (closeControls.Count == 0)
                {
                    temp.Add(convertRange);
                }
                // If any stretch still holds a content control, none of the stretches is converted
                // and the message says whether rich text controls were already done.
                if (temp.Where(r => (r.ContentControls.Count != 0)).Any())
                {
                    var messageString = "Selection contains controls which are not rich text controls.";
                    messageString = controlFound ? messageString + " Rich text controls in selection have been converted." : messageString;
                    MessageBox.Show(messageString, "SmartWord4DevOps");
                }
                else
                {
                    foreach (Range range1 in temp)
                    {
                        // Each stretch is converted independently and its result is not checked.
                        if (range1.ContentControls.Count == 0)
                            ConvertRangeToText(range1);
                    }
                }
                LoggingHelper.LogOperationEnd(GetType(), startTime, "ConvertSelectionToText");
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs on every exit once the try block has begun, including its early returns, so
                // e.Result is then always the original argument.
                _smartWordAddin.Application.ScreenUpdating = true;
                TemplateUtility.EndUndoRecord(_smartWordAddin);
                e.Result = e.Argument;
            }
        }



        /// <summary>
        /// Does conversion of range to text.
        /// </summary>
        /// <param name="range">Range to convert.</param>
        /// <returns>True if the range was converted or needed no conversion.</returns>
        private bool ConvertRangeToText(Range range)
        {
            // Returns true for an empty or non-list range and after a successful XML re-insert;
            // false when no bullets were removed or an exception occurred.
            var startTime = LoggingHelper.LogOperationStart(GetType(), "ConvertRangeToText");
            var success = false;
            try
            {
                var nolist=range.ListFormat.ListType == WdListType.wdListNoNumbering;
                // The helper paragraph is added before any check, so it is added even when the
                // method returns early.
                AddParagraph(range.Start);
                if (string.IsNullOrEmpty(range.Text) | nolist)
                {
                    return true;
                }
                // Remove the bullets that remain after converting to text through the context menu.
                range.ListFormat.ConvertNumbersToText();
                bool flag;
                // flag reports whether bullets were removed; without it the range is left with its
                // numbers already turned into text and the method returns false.
                var xmlString = XmlUtility.RemoveBulletsFromXML(range.WordOpenXML, out flag);
                if (xmlString != null && (!string.IsNullOrEmpty(xmlString) && flag))
                {
                    // Applies the current culture's name for the Normal style before the range is
                    // replaced.
                    range.Style = ResourceReaderUtility.GetCurrentCultureValue("Normal");
                    var position=range.Start;
                    // A collapsed range at the original start stays as the insertion point once
                    // the selected text is deleted.
                    var case1 = range.Application.ActiveDocument.Range(position, position);
                    range.Select();
                    // Backspace on the selected range deletes its content, then the bullet-free
                    // XML is inserted at the saved position.
                    range.Application.Selection.TypeBackspace();
                    case1.InsertXML(xmlString);
                    if (Ranges != null)
                    {
                        // Only helper paragraphs that are now empty or hold just a paragraph mark
                        // are deleted.
                        foreach (
                            var rangeToDelete in Ranges.Where(rangeToDelete => (rangeToDelete.Text == null || rangeToDelete.Text == "\r")))
                        {
                            rangeToDelete.Delete();
                        }
                    }
                    success = true;
                }
                LoggingHelper.LogOperationEnd(GetType(), startTime, "ConvertRangeToText");
            }
            catch (Exception e)
            {
                // Exceptions are logged and false is returned; the end of the operation is not
                // logged in that case.
                LoggingHelper.LogException(GetType(), e);
            }
            catch
            {
            }
            return (success);
        }

        /// <summary>
        /// Adds paragrah before range start to track toggled lists(coloured numbers, etc.) also to come up with unchanged bullet/list during converting xml to text.
        /// </summary>
        /// <param name="range">Range</param>
        private void AddParagraph(int range)
        {
            try
            {
                if (_smartWordAddin.OfficeVersion > 14) // return if Word version is greater than 2010
                {
                    return;
                }
                // Collapsed range at the given position; the new paragraph added there has its
                // numbering removed so it is not itself a list item.
                var range2 = _smartWordAddin.Application.ActiveDocument.Range(range, range);
                var item = range2.Paragraphs.Add();
                item.Range.ListFormat.RemoveNumbers();
                // Recorded so ConvertRangeToText can delete it once it is empty.
                Ranges.Add(item.Range);
                
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reports the result once converting to text has completed.
        /// </summary>
        public void ConvertingToTextCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var startTime = LoggingHelper.LogOperationStart(GetType(), "ConvertingToTextCompleted");
            // A cancelled run neither calls ProcessCompleted nor logs the end.
            if (e.Cancelled)
            {
                return;
            }
            // e.Result is the argument ConvertSelectionToText received, passed on unchanged.
            ProcessCompleted(e.Result);
            LoggingHelper.LogOperationEnd(GetType(), startTime, "ConvertingToTextCompleted");

        }


        /// <summary>
        /// Synchronous variant working through the add-in's BaseUc repository; it refuses
        /// selections touching more than one base control and adjusts the range instead of
        /// splitting it per control.
        /// </summary>
        public void ConvertSelectionToTextOld()
        {
            var uc = _smartWordAddin.BaseUc;
            if (uc == null)
            {
                return;
            }
            var repository = uc.Repository;
            if (repository == null)
            {
                return;
            }
            var convertRange = _smartWordAddin.Application.Selection.Range;
            if (string.IsNullOrEmpty(convertRange.Text))
            {
                return;
            }
            if (convertRange.ListFormat.ListType == WdListType.wdListNoNumbering)
            {
                return;
            }
            // More than one base control in the selection is refused with a message; one or none
            // proceeds.
            if ((repository.GetBaseContentControls(convertRange).Count) > 1)
            {
                MessageBox.Show("More than one controls not allowed", _smartWordAddin.MessageTitle);
                return;
            }
            _smartWordAddin.Application.ScreenUpdating = false;
            TemplateUtility.StartUndoRecord(_smartWordAddin, "ConvertSelectionToText");
            List<Paragraph> deleteParagraphs = null;
            // Controls ending exactly at the selection end; if any exist, the range is shortened
            // by one character.
            var options = repository.BaseContentControls.FindAll(delegate(BaseContentControl baseCc)
            {
                return baseCc.EndRange == convertRange.End;
            });
            // Controls starting at the selection start or sharing its first paragraph's start;
            // only the first one is used.
            var rangeStartControls = repository.BaseContentControls.FindAll(delegate(BaseContentControl baseCc)
            {
                return baseCc.StartRange == convertRange.Start || baseCc.Control.Range.Paragraphs.First.Range.Start == convertRange.Paragraphs.First.Range.Start;
            });
            if (options.Count > 0)
            {
                convertRange.End = convertRange.End - 1;
            }
            if (rangeStartControls.Count > 0)
            {
                var rangeStartControl = rangeStartControls.FirstOrDefault();
                var assessmentRangeStart = convertRange.Start;
                var assessmentRangeEnd = convertRange.End;
                if (rangeStartControl != null)
                {
                    // When the selection starts at or one before that control's start, a
                    // numberless helper paragraph is added there and queued for deletion; the
                    // block below does the same at its end.
                    if ((convertRange.Start == rangeStartControl.StartRange || (convertRange.Start + 1) == rangeStartControl.StartRange))
                    {
                        if (deleteParagraphs == null) deleteParagraphs = new List<Paragraph>();
                        var paragraph = _smartWordAddin.Application.ActiveDocument.Range(rangeStartControl.StartRange, rangeStartControl.StartRange).Paragraphs.Add();
                        paragraph.Range.ListFormat.RemoveNumbers();
                        deleteParagraphs.Add(paragraph);
                    }
                }
                if (rangeStartControl != null)
                {
                    if ((convertRange.End == rangeStartControl.EndRange || (convertRange.End - 1) == rangeStartControl.EndRange))
                    {
                        if (deleteParagraphs == null) deleteParagraphs = new List<Paragraph>();
                        var paragraph = _smartWordAddin.Application.ActiveDocument.Range(rangeStartControl.EndRange, rangeStartControl.EndRange).Paragraphs.Add();
                        paragraph.Range.ListFormat.RemoveNumbers();
                        deleteParagraphs.Add(paragraph);
                    }
                }
            }
            try
            {
                convertRange.ListFormat.ConvertNumbersToText();
                Paragraph lastPara = null;
                bool uniformParaFormat = true;

                // Paragraph indices are 1-based, hence paraCounter + 1; each paragraph's line
                // spacing and space before and after are compared with the first paragraph, and
                // any difference ends the loop.
                for (var paraCounter = 0; paraCounter < convertRange.Paragraphs.Count; paraCounter++)
                {
                    var para = convertRange.Paragraphs[paraCounter + 1];
                    if (lastPara == null)
                    {
                        lastPara = para;
                    }
                    else
                    {
                        bool spacingChanged = Math.Abs(para.Range.ParagraphFormat.LineSpacing - lastPara.Range.ParagraphFormat.LineSpacing) > 0;
                        bool spaceBeforeChanged = Math.Abs(para.Range.ParagraphFormat.SpaceBefore - lastPara.Range.ParagraphFormat.SpaceBefore) > 0;
                        bool spaceAfterChanged = Math.Abs(para.Range.ParagraphFormat.SpaceAfter - lastPara.Range.ParagraphFormat.SpaceAfter) > 0;
                        if (spacingChanged || spaceBeforeChanged || spaceAfterChanged)
                        {
                            uniformParaFormat = false;
                            break;
                        }
                    }
                }

                if (uniformParaFormat)
                {
                    // Applied to the whole range only when all paragraphs share the same spacing.
                    convertRange.ParagraphFormat.OpenOrCloseUp();
                }

                if (deleteParagraphs != null)
                {
                    if (deleteParagraphs.Count > 0)
                    {
                        foreach (Paragraph para in deleteParagraphs)
                        {
                            para.Range.Delete();
                        }
                    }

                }
                // Paragraphs whose style carries a list template get the localized Normal style,
                // with their left indent saved and restored so the text keeps its position.
                for (var paraCounter = 0; paraCounter < convertRange.Paragraphs.Count; paraCounter++)
                {
                    var para = convertRange.Paragraphs[paraCounter + 1];
                    var paraStyle = para.Style as Style;
                    if (paraStyle != null)
                        if (paraStyle.ListTemplate != null)
                        {
                            var saveIndent = para.Range.ParagraphFormat.LeftIndent;
                            para.Range.Style = ResourceReaderUtility.GetCurrentCultureValue("Normal");
                            para.Range.ParagraphFormat.LeftIndent = saveIndent;
                        }
                }
            }
            catch (Exception)
            {
                // Any exception ends the method; the finally block still restores screen updating
                // and closes the undo record.
                return;

            }
            catch
            {
                return;
            }
            finally
            {
                _smartWordAddin.Application.ScreenUpdating = true;
                TemplateUtility.EndUndoRecord(_smartWordAddin);
            }
        }
    }
}
