/*
 * Creates date picker content controls for date-typed elements. The paragraph loop in
 * ApplyTemplate is shared with the other field templates and advances dataContext.Range and
 * GroupId after each pass. ControlCreationProcess creates nothing while the current range still
 * covers more than one paragraph, and it rethrows any construction failure whose message is not
 * "Command failed".
 */
namespace SmartOffice.Word.TemplateLibrary.FieldTemplates {
    #region Using Directives

    using System;
    using Microsoft.Office.Interop.Word;
    using EVLENO.Utility;
    using EVLENO.Domain.ContentControl.Word;
    using EVLENO.XSD;

    #endregion

    internal class DateControlTemplate : BaseTemplate {
        public override bool IsApplicable(DataContextTag datacontext) {
            // A date element qualifies here only over a single-paragraph range. IsMatchApplicable
            // rejects date types, so for a date element over two paragraphs both tests fail and
            // ApplyTemplate returns an empty string with no control.
            return datacontext.Element.IsDateType && !(datacontext.Range.Paragraphs.Count > 1);
        }
        public override bool IsMatchApplicable(DataContextTag datacontext) {
            return !(datacontext.Element.Type is ComplexType) && !datacontext.Element.IsDateType
                && !datacontext.Element.BaseType.ToLower().Contains("binary");
        }
        public override string ApplyTemplate(DataContextTag dataContext) {
            long startTick = LoggingHelper.LogOperationStart(typeof(DateControlTemplate), "ApplyTemplate");
            if (!this.CheckBeforeApply(dataContext)) {
                return null;
            }

            if (!this.IsApplicable(dataContext) && !IsMatchApplicable(dataContext)) {
                return string.Empty;
            }

            Element element = dataContext.Element;

            // This passes for a date element or for any element with a non-null BaseType. Elements
            // that pass IsMatchApplicable already have a non-null BaseType there.
            if (element.IsDateType || element.BaseType != null) {
                var paragraphCount = dataContext.Range.Paragraphs.Count;
                var i = 0;
                foreach (Paragraph p in GetListofParagraph(dataContext.Range.Paragraphs)) {
                    if (paragraphCount > 1 && p.Range.Text.Trim().Equals(string.Empty)) {
                        dataContext.Range.Start = p.Range.End;
                        continue;
                    }

                    // A paragraph at the current start is skipped when the range already contains
                    // a content control.
                    if (p.Range.Start == dataContext.Range.Start) {
                        if (dataContext.Range.ContentControls.Count > 0) {
                            continue;
                        }
                        dataContext.Range.Start = p.Range.Start;
                    } else {
                        dataContext.Range.End = dataContext.Range.End;
                    }

                    // GroupId rises after every call here, even when ControlCreationProcess
                    // returns without creating a control.
                    ControlCreationProcess(dataContext);
                    dataContext.GroupId = dataContext.GroupId + 1;
                    dataContext.Range.Start = p.Range.End;
                    i++;
                    if (i == paragraphCount) {
                        break;
                    }
                }
            }

            LoggingHelper.LogOperationEnd(typeof(DateControlTemplate), startTick, "ApplyTemplate");
            return string.Empty;
        }

        private void ControlCreationProcess(DataContextTag dataContext) {
            long startTick = LoggingHelper.LogOperationStart(typeof(DateControlTemplate), "ControlCreationProcess");
            if (dataContext.Element == null) {
                return;
            }

            BaseContentControl contentControl = null;

            // This uses the range as ApplyTemplate has narrowed it. Example: over two paragraphs,
            // the first pass returns here; after the start moves past the first paragraph, the
            // range covers one paragraph and a control is created.
            if (dataContext.Range.Paragraphs.Count > 1) {
                return;
            }

            try {
                contentControl = new DateContentControl(dataContext);
                if (contentControl != null) {
                    contentControl.IsCreating = true;
                }
            } catch (Exception ex) {
                LoggingHelper.LogException(typeof(DateControlTemplate), ex);
                if (ex.Message.Equals("Command failed")) {
                    return;
                } else {
                    // Failures other than "Command failed" reach the caller as a new Exception
                    // carrying only the message.
                    throw new Exception(ex.Message);
                }
            }

            Selection currentSelection = dataContext.WordSmartApplication.ActiveDocument.ActiveWindow.Selection;
            object unit = Type.Missing;
            object extend = Type.Missing;
            // The selection is moved to the end of the line by EndKey's defaults before IsCreating
            // is cleared.
            currentSelection.EndKey(ref unit, ref extend);
            if (contentControl != null) {
                contentControl.IsCreating = false;
            }

            LoggingHelper.LogOperationEnd(typeof(DateControlTemplate), startTick, "ControlCreationProcess");
        }

        internal override bool CheckBeforeApply(DataContextTag datacontext) {

            return base.CheckBeforeApply(datacontext);
        }
    }
}
