/*
 * Creates combo box content controls over a selected range, one for each non-blank paragraph. The
 * element qualifies if it is an enum or system-field simple type, or otherwise not complex, not a
 * date and not binary. ApplyTemplate runs the base check first and the applicability tests second.
 * It then walks the paragraphs of the shared dataContext.Range, advancing its start and GroupId
 * after each control. ControlCreationProcess builds the control, rethrows any failure whose
 * message is not "Command failed", and moves the selection to the end of the line while the
 * control's IsCreating flag is set.
 */
namespace SmartOffice.Word.TemplateLibrary.FieldTemplates {
    #region Using Directives

    using System;
    using Microsoft.Office.Interop.Word;
    using EVLENO.Utility;
    using EVLENO.Domain.ContentControl.Word;
    using EVLENO.XSD;

    #endregion

    internal class ComboControlTemplate : BaseTemplate {

        public override bool IsApplicable(DataContextTag datacontext) {
            var simpleType = datacontext.Element.Type as SimpleType;
            // Only a simple type can pass; a null or complex type gives false. Enum types and
            // system-field types are both accepted.
            return simpleType != null && (simpleType.IsEnum || simpleType.IsSystemField);
        }
        public override bool IsMatchApplicable(DataContextTag datacontext) {
            return !(datacontext.Element.Type is ComplexType) && !datacontext.Element.IsDateType 
                && !datacontext.Element.BaseType.ToLower().Contains("binary");
        }
        public override string ApplyTemplate(DataContextTag dataContext) {
            long startTick = LoggingHelper.LogOperationStart(typeof(ComboControlTemplate), "ApplyTemplate");
            // The base check comes before the applicability tests, so a failing base check returns
            // null even for an element that neither test would accept.
            if (!this.CheckBeforeApply(dataContext)) {
                return null;
            }

            if (!this.IsApplicable(dataContext) && !IsMatchApplicable(dataContext)) {
                return string.Empty;
            }

            int countParagraph = dataContext.Range.Paragraphs.Count;
            int i = 0;
            foreach (Paragraph p in GetListofParagraph(dataContext.Range.Paragraphs)) {
                // Blank paragraphs are skipped only when the range spans two or more paragraphs; a
                // single blank paragraph still gets a control.
                if (countParagraph > 1 && p.Range.Text.Trim().Equals(string.Empty)) {
                    dataContext.Range.Start = p.Range.End;
                    continue;
                }

            // A paragraph that begins at the current range start is skipped if the range already
            // holds a content control.
            if (p.Range.Start == dataContext.Range.Start) {
                if (dataContext.Range.ContentControls.Count > 0) {
                    continue;
                }
                dataContext.Range.Start = p.Range.Start;
            } else {
                dataContext.Range.End = dataContext.Range.End;
            }

            ControlCreationProcess(dataContext);
            dataContext.GroupId = dataContext.GroupId + 1;
            // Moving the start to this paragraph's end lets the next iteration's start comparison
            // line up with the next paragraph.
            dataContext.Range.Start = p.Range.End;
            i++;

            // The break fires only when every counted paragraph received a control. With any
            // skipped paragraph, the loop ends when the paragraph list runs out.
            if(i == countParagraph) {
                break;
            }
        }

        LoggingHelper.LogOperationEnd(typeof(ComboControlTemplate), startTick, "ApplyTemplate");
                return string.Empty;
        }

        private void ControlCreationProcess(DataContextTag dataContext) {
            long startTick = LoggingHelper.LogOperationStart(typeof(ComboControlTemplate), "ControlCreationProcess");
            if (dataContext.Element == null) {
                return;
            }

            // Both the element and its XsdTag must be present. If either is missing, the method
            // returns with no control and without logging the end of the operation.
            XsdTag xsdTag = dataContext.Element.XsdTag;
            if (xsdTag == null) {
                return;
            }

            BaseContentControl contentControl = null;
            if (xsdTag.XsdElement.Type == null || !xsdTag.XsdElement.Type.IsEnum) {
                try {
                    contentControl = new ComboBoxContentControl(dataContext);

                    if (contentControl != null) {
                        contentControl.IsCreating = true;
                    }
                } catch (Exception ex) {
                    LoggingHelper.LogException(typeof(ComboControlTemplate), ex);
                    if (ex.Message.Equals("Command failed")) {
                        return;
                    } else {
                        // Any other failure is rethrown as a new Exception that carries only the
                        // message; the original exception type is not kept.
                        throw new Exception(ex.Message);
                    }
                }
            } else {
                try {
                    contentControl = new ComboBoxContentControl(dataContext);
                    if (contentControl != null) {
                        contentControl.IsCreating = true;
                    }
                } catch (Exception ex) {
                    LoggingHelper.LogException(typeof(ComboControlTemplate), ex);
                    if (ex.Message.Equals("Command failed")) {
                        return;
                    } else {
                        throw new Exception(ex.Message);
                    }
                }
            }

            Selection currentSelection = dataContext.WordSmartApplication.ActiveDocument.ActiveWindow.Selection;
            object unit = Type.Missing;
            object extend = Type.Missing;
            // EndKey with default arguments moves the selection to the end of the line.
            // contentControl is non-null here, because every failed construction above returns or
            // throws.
            currentSelection.EndKey(ref unit, ref extend);
            if (contentControl != null) {
                contentControl.IsCreating = false;
            }

            LoggingHelper.LogOperationEnd(typeof(ComboControlTemplate), startTick, "ControlCreationProcess");
        }

        internal override bool CheckBeforeApply(DataContextTag datacontext) {
            
            return base.CheckBeforeApply(datacontext);
        }
    }
}
