/*
 * Creates a picture content control for elements whose base type is one of two binary constants.
 * The selection must be a single paragraph that is either empty or already holds an inline shape.
 * ApplyTemplate runs the base check, throws for an unsuitable selection, and then calls
 * ControlCreationProcess. That method builds the control and moves the selection to the end of the
 * line.
 */
namespace SmartOffice.Word.TemplateLibrary.FieldTemplates {
    #region Using Directives

    using System;
    using Microsoft.Office.Interop.Word;
    using EVLENO.XSD;
    using EVLENO.Utility;
    using EVLENO.Domain.ContentControl.Word;

    #endregion

    internal class PictureControlTemplate : BaseTemplate {
        public override bool IsApplicable(DataContextTag datacontext) {
            // A null element or a null BaseType gives false; otherwise BaseType must equal one of
            // the two binary constants exactly.
            return datacontext.Element != null && datacontext.Element.BaseType != null &&
                    (datacontext.Element.BaseType == Base64Binary || datacontext.Element.BaseType == Hexabinary);
        }
        public override bool IsMatchApplicable(DataContextTag datacontext) {
            // Always false, so pictures have no looser fallback test.
            return false;
        }
        public override string ApplyTemplate(DataContextTag dataContext) {
            long startTick = LoggingHelper.LogOperationStart(typeof(PictureContentControl), "ApplyTemplate");
            if (!this.CheckBeforeApply(dataContext)) {
                return null;
            }

            // Several paragraphs throw. A range holding text but no inline shape also throws,
            // while an empty range or one with an existing inline picture passes.
            if (dataContext.Range.Paragraphs.Count > 1) {
                throw new Exception("Cannot create picture control on current selection.");
            }

            if (!string.IsNullOrEmpty(dataContext.Range.Text) && dataContext.Range.InlineShapes.Count == 0) {
                throw new Exception("Cannot create picture control on current selection.");
            }

            ControlCreationProcess(dataContext);

            LoggingHelper.LogOperationEnd(typeof(PictureControlTemplate), startTick, "ApplyTemplate");
            return string.Empty;
        }

        private void ControlCreationProcess(DataContextTag dataContext) {
            BaseContentControl contentControl = null;
            try {
                // This null-element check sits inside the try, and its return also skips the
                // selection move below.
                if (dataContext.Element == null) {
                    return;
                }

                contentControl = new PictureContentControl(dataContext);
                if (contentControl != null) {
                    contentControl.IsCreating = true;
                }
            } catch (Exception ex) {
                if (ex.Message.Equals("Command failed")) {
                    return;
                }
            }

            Selection currentSelection = dataContext.WordSmartApplication.ActiveDocument.ActiveWindow.Selection;
            object unit = Type.Missing;
            object extend = Type.Missing;
            currentSelection.EndKey(ref unit, ref extend);
            if (contentControl != null) {
                contentControl.IsCreating = false;
            }
        }

        internal override bool CheckBeforeApply(DataContextTag datacontext) {

            return base.CheckBeforeApply(datacontext);
        }
    }
}
