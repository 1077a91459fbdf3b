/*
 * Turns a selected range into checkbox content controls, one for each non-blank paragraph it
 * covers. ApplyTemplate first tests whether the element qualifies and then runs the shared base
 * check. It then walks the paragraphs, moving the start of the shared dataContext.Range past each
 * one and calling ControlCreationProcess at the current start. The GroupId of the same context
 * goes up by one after each control, so controls from one selection get consecutive group numbers.
 */
namespace SmartOffice.Word.TemplateLibrary.FieldTemplates {
    #region Using Directives

    using System;
    using Microsoft.Office.Interop.Word;
    using EVLENO.XSD;
    using EVLENO.Utility;
    using EVLENO.Domain.ContentControl.Word;

    #endregion

    internal class CheckboxTemplate : BaseTemplate {
        public override bool IsApplicable(DataContextTag datacontext) {
            // A boolean element qualifies directly; IsMatchApplicable is the looser second test,
            // and ApplyTemplate goes on if either one passes.
            return datacontext.Element.IsBoolean;
        }
        public override bool IsMatchApplicable(DataContextTag datacontext) {
            // Accepts any element whose type is not complex, is not a date, and whose base type
            // name does not contain "binary" in any letter case. BaseType must be non-null here,
            // because ToLower is called on it directly.
            return !(datacontext.Element.Type is ComplexType) && !datacontext.Element.IsDateType && !datacontext.Element.BaseType.ToLower().Contains("binary");
        }
        public override string ApplyTemplate(DataContextTag dataContext) {
            long startTick = LoggingHelper.LogOperationStart(typeof(CheckboxTemplate), "ApplyTemplate");
            // This returns an empty string when neither test passes, while a failed base check
            // below returns null, so the two outcomes differ for the caller.
            if (!this.IsApplicable(dataContext) && !IsMatchApplicable(dataContext)) {
                return string.Empty;
            }

            if (!this.CheckBeforeApply(dataContext)) {
                return null;
            }

            // The paragraph count is read once, before the start of the range moves. It decides
            // whether blank paragraphs are skipped (only when there are two or more) and sets the
            // cap on created controls.
            int countParagraph = dataContext.Range.Paragraphs.Count;
            int i = 0;
            foreach (Microsoft.Office.Interop.Word.Paragraph p in GetListofParagraph(dataContext.Range.Paragraphs)) {
                // A blank or whitespace-only paragraph in a multi-paragraph range is passed over:
                // the range start jumps to its end and no control is created or counted.
                if (countParagraph > 1 && p.Range.Text.Trim().Equals(string.Empty)) {
                    dataContext.Range.Start = p.Range.End;
                    continue;
                }

                if (p.Range.Start == dataContext.Range.Start) {
                    // If the remaining range already holds any content control, this paragraph is
                    // skipped, so no second control is stacked at the same start.
                    if (dataContext.Range.ContentControls.Count > 0) {
                        continue;
                    }
                    dataContext.Range.Start = p.Range.Start;
                } else {
                    dataContext.Range.End = dataContext.Range.End;
                }

                // ControlCreationProcess reads dataContext.Range as it stands, so the start has to
                // be set before this call.
                this.ControlCreationProcess(dataContext);
                dataContext.GroupId = dataContext.GroupId + 1;
                dataContext.Range.Start = p.Range.End;
                i++;

                // i counts created controls only. Example: three paragraphs with a blank middle
                // one give controls with GroupId g and g+1, i stops at 2, and the loop ends
                // because the paragraphs run out.
                if (i == countParagraph) {
                    break;
                }
            }

            LoggingHelper.LogOperationEnd(typeof(CheckboxTemplate), startTick, "ApplyTemplate");
            return string.Empty;
        }

        private void ControlCreationProcess(DataContextTag dataContext) {
            long startTick = LoggingHelper.LogOperationStart(typeof(CheckboxTemplate), "ControlCreationProcess");
            BaseContentControl cc = null;

            if (dataContext.Element == null) {
                return;
            }

            // A failed construction is logged. When the message is exactly "Command failed" the
            // method returns at once; any other failure carries on with cc still null.
            try {
                cc = new CheckBoxContentControl(dataContext);

                if (cc != null) {
                    cc.IsCreating = true;
                }
            } catch (Exception ex) {
                LoggingHelper.LogException(typeof(CheckboxTemplate), ex);
                if (ex.Message.Equals("Command failed")) {
                    return;
                }
            }

            Selection currentSelection = dataContext.WordSmartApplication.ActiveDocument.ActiveWindow.Selection;
            object unit = Type.Missing;
            object extend = Type.Missing;
            // With both arguments missing, EndKey uses its defaults and moves the selection to the
            // end of the line. IsCreating stays true during this move and is cleared only
            // afterwards.
            currentSelection.EndKey(ref unit, ref extend);
            if (cc != null) {
                cc.IsCreating = false;
            }

            LoggingHelper.LogOperationEnd(typeof(CheckboxTemplate), startTick, "ControlCreationProcess");
        }

        internal override bool CheckBeforeApply(DataContextTag datacontext) {

            return base.CheckBeforeApply(datacontext);
        }
    }
}
