/*
 * Creates dropdown list content controls over a selected range, one for each non-blank paragraph.
 * Applicability matches the combo template: enum or system-field simple types, or any element that
 * is not complex, not a date and not binary. ApplyTemplate runs the base check, then the tests,
 * then walks the paragraphs, moving the start of the shared dataContext.Range and raising GroupId
 * after each control. ControlCreationProcess builds the control and moves the selection to the end
 * of the line. It then collapses the selection just past the control before clearing the
 * IsCreating flag.
 */
namespace SmartOffice.Word.TemplateLibrary.FieldTemplates {
    #region Using Directives

    using System;
    using Microsoft.Office.Interop.Word;
    using EVLENO.XSD;
    using EVLENO.Utility;
    using EVLENO.Domain.ContentControl.Word;

    #endregion

    internal class DropdownControlTemplate : BaseTemplate {

        public override bool IsApplicable(DataContextTag datacontext) {
            var simpleType = datacontext.Element.Type as SimpleType;
            // A null or complex element type gives false; a simple type qualifies if it is either
            // an enum or a system field.
            return simpleType != null && (simpleType.IsEnum || simpleType.IsSystemField);
        }
        public override bool IsMatchApplicable(DataContextTag datacontext) {
            return !(datacontext.Element.Type is ComplexType) && !datacontext.Element.IsDateType
                && !datacontext.Element.BaseType.ToLower().Contains("binary");
        }
        public override string ApplyTemplate(DataContextTag dataContext) {
            long startTick = LoggingHelper.LogOperationStart(typeof(DropdownControlTemplate), "ApplyTemplate");
            // A failed base check returns null before the applicability tests are reached.
            if (!this.CheckBeforeApply(dataContext)) {
                return null;
            }

            // Neither test passing returns an empty string and creates nothing.
            if (!this.IsApplicable(dataContext) && !IsMatchApplicable(dataContext)) {
                return string.Empty;
            }

            int paragraphCount = dataContext.Range.Paragraphs.Count;
            int i = 0;
            foreach (Paragraph p in GetListofParagraph(dataContext.Range.Paragraphs)) {
                // As in the other field templates, the text is trimmed here, so paragraphs
                // holding only a paragraph mark or whitespace are skipped.
                if (paragraphCount > 1 && p.Range.Text.Trim().Equals(string.Empty)) {
                    dataContext.Range.Start = p.Range.End;
                    continue;
                }

                // A paragraph at the current range start is skipped if any content control already
                // sits in the remaining range.
                if (p.Range.Start == dataContext.Range.Start) {
                    if (dataContext.Range.ContentControls.Count > 0) {
                        continue;
                    }
                    dataContext.Range.Start = p.Range.Start;
                } else {
                    dataContext.Range.End = dataContext.Range.End;
                }

                // The range start has been set just before this call, and ControlCreationProcess
                // reads it through dataContext.
                ControlCreationProcess(dataContext);
                dataContext.GroupId = dataContext.GroupId + 1;
                dataContext.Range.Start = p.Range.End;
                i++;
                // Only created controls advance i, so this break is reached only when no paragraph
                // was skipped.
                if (i == paragraphCount) {
                    break;
                }
            }

            LoggingHelper.LogOperationEnd(typeof(DropdownControlTemplate), startTick, "ApplyTemplate");
                return string.Empty;
        }

        private void ControlCreationProcess(DataContextTag dataContext) {
            long startTick = LoggingHelper.LogOperationStart(typeof(DropdownControlTemplate), "ControlCreationProcess");
            if (dataContext.Element == null) {
                return;
            }

            // A missing element or XsdTag ends the method without a control and without logging
            // the end of the operation.
            XsdTag xsdTag = dataContext.Element.XsdTag;
            if (xsdTag == null) {
                return;
            }

            BaseContentControl contentControl = null;
            if (xsdTag.XsdElement.Type == null || !xsdTag.XsdElement.Type.IsEnum) {
                try {
                    contentControl = new DropdownContentControl(dataContext);
                    if (contentControl != null) {
                        contentControl.IsCreating = true;
                    }
                } catch (Exception ex) {
                    LoggingHelper.LogException(typeof(DropdownControlTemplate), ex);
                    if (ex.Message.Equals("Command failed")) {
                        return;
                    }
                }
            } else {
                try {
                    contentControl = new DropdownContentControl(dataContext);
                    if (contentControl != null) {
                        contentControl.IsCreating = true;
                    }
                } catch (Exception ex) {
                    LoggingHelper.LogException(typeof(DropdownControlTemplate), ex);
                    if (ex.Message.Equals("Command failed")) {
                        return;
                    }
                }
            }

            Selection currentSelection = dataContext.WordSmartApplication.ActiveDocument.ActiveWindow.Selection;
            object unit = Type.Missing;
            object extend = Type.Missing;
            // EndKey with default arguments first moves the selection to the end of the line.
            currentSelection.EndKey(ref unit, ref extend);
            if (contentControl != null) {
                // move cursor to end range after create content control
                try {
                    // Example: if EndRange is 120, the selection collapses at 121, one position
                    // past the control's reported end. Any error while placing it is ignored, and
                    // IsCreating is cleared regardless.
                    var afterRangeEnd = contentControl.EndRange + 1;
                    dataContext.WordSmartApplication.ActiveDocument.ActiveWindow.Selection.SetRange(afterRangeEnd, afterRangeEnd);
                } catch {

                }

                // IsCreating is cleared only after both selection moves.
                contentControl.IsCreating = false;
            }

            LoggingHelper.LogOperationEnd(typeof(DropdownControlTemplate), startTick, "ControlCreationProcess");
        }

        internal override bool CheckBeforeApply(DataContextTag datacontext) {
            return base.CheckBeforeApply(datacontext);
        }
    }
}
