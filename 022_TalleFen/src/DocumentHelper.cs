/*
 * Static helpers for content controls in the active Word document, each working through a content
 * control repository passed in by the caller. Two methods copy parent information onto controls:
 * one does it for newly added controls that match earlier controls, the other for recently applied
 * Word controls. Another method refills the Element of each non-deleted control from a schema. The
 * remaining two find the control under the current selection or decide whether a list of Word
 * controls counts as smart controls. The class keeps no state, so every call depends only on its
 * arguments.
 */
namespace TalleFen
{
    using SmartOffice.Word.BusinessLogic;
    using SmartOffice.Word.TemplateLibrary;
    using SmartWordInterface;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using EVLENO.Domain.ContentControl.Word;
    using EVLENO.Utility;
    using EVLENO.XSD;
    using JaltaNix.Word.TemplateLibrary;
    using Word = Microsoft.Office.Interop.Word;

    public class DocumentHelper
    {
        /// <summary>
        /// Setting next row parent ID for controls.
        /// </summary>
        /// <param name="previousControls">Existing controls.</param>
        /// <param name="addedControls">Added controls.</param>
        /// <param name="repository">Content control repository.</param>
        /// <param name="wordApplication">Current instance of the <see cref="IWordApplication"/>.</param>
        public static void SetNextRowParentId(List<BaseContentControl> previousControls, List<BaseContentControl> addedControls, ContentControlRepository repository, IWordApplication wordApplication)
        {
            // A null list or a null repository ends the method without changing anything.
            if (previousControls == null || addedControls == null)
            {
                return;
            }

            if (repository == null)
            {
                return;
            }

            foreach (BaseContentControl control1 in previousControls)
            {
                if (control1 != null)
                {
                    // A pair matches only when both the element name and the complex type name are
                    // equal. An added control that matches several previous controls is handled
                    // once for each match.
                    foreach (var control2 in addedControls.Where(addControl => addControl != null).Where(addControl =>
                        control1.Element.ComplexType.Name == addControl.Element.ComplexType.Name && control1.Element.Name == addControl.Element.Name).ToList())
                    {
                        // Only previous controls that already have a parent ID cause work. A new
                        // hierarchy logic object is built for each matching pair and given the
                        // added control's Word range.
                        if (!string.IsNullOrEmpty(control1.ParentId))
                        {
                            HierarchyCreationBusinessLogic creationLogic = new HierarchyCreationBusinessLogic(repository, wordApplication);

                            creationLogic.SetParentSelectionControls(control2.Control.Range);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the element of base content control
        /// </summary>
        /// <param name="baseContentcontrol">base content control</param>
        /// <param name="schema">Schema data.</param>
        /// <param name="wordApplication">Current instance of the <see cref="IWordApplication"/>.</param>
        public static void SetElementOfBaseContentControls(List<BaseContentControl> baseContentcontrol, Schema schema, IWordApplication wordApplication)
        {
            try
            {
                // Any exception from logging, filtering or element lookup is caught and logged at
                // the end, so the caller never sees it.
                var exceptionGuid = LoggingHelper.LogOperationStart(typeof(DocumentHelper), "SetElementOfBaseContentControls");
                if (baseContentcontrol == null || baseContentcontrol.Count == 0)
                {
                    return;
                }

                SmartOfficeBusinessLogic officeBusinessLogic = new SmartOfficeBusinessLogic(wordApplication);

                if (baseContentcontrol != null)
                {
                    // Keeps the non-null controls that are not flagged Deleted. For example, three
                    // controls with one null and one deleted leave one.
                    var isDeletedBaseContentControl = (from cc in baseContentcontrol.ToList().FindAll(cc => cc != null && !cc.Deleted)
                                                       select cc).ToList();
                    if (isDeletedBaseContentControl.Count == 0)
                    {
                        // When every control is null or deleted, the zero count and the end of the
                        // operation are logged before returning.
                        LoggingHelper.Log(typeof(DocumentHelper), "baseContentControl count :" + isDeletedBaseContentControl.Count);
                        LoggingHelper.LogOperationEnd(typeof(DocumentHelper), exceptionGuid, "SetElementOfBaseContentControls");
                        return;
                    }

                    // Element is replaced in place, so the caller's control objects see the new
                    // values. If a lookup throws part way, controls processed earlier stay updated
                    // and later ones keep their old Element.
                    isDeletedBaseContentControl.ToList().ForEach(cc => cc.Element = officeBusinessLogic.GetElementFromContentControl(cc, schema));
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(DocumentHelper), ex);
            }
        }

        /// <summary>
        /// Gets the active content control
        /// </summary>
        /// <param name="wordApplication">Current instance of the <see cref="IWordApplication"/>.</param>
        /// <param name="repository">Content control repository.</param>
        /// <returns>The base content control.</returns>
        public static BaseContentControl GetActiveContentControl(IWordApplication wordApplication, ContentControlRepository repository)
        {            
            // The selection is read from the application that owns the active document.
            var selection = wordApplication.ActiveDocument.Application.Selection;
            if (repository == null)
            {
                return null;
            }

            // The repository resolves the control from the selection's range, and its result,
            // which may be null, is returned unchanged.
            var selectedContentControls = repository.GetBaseContentControl(selection.Range);

            return selectedContentControls;
        }

        /// <summary>
        /// Determines whether the collection of content controls are auto control.
        /// </summary>
        /// <param name="contentControls">Content controls in the selection.</param>
        /// <param name="repository">Content control repository.</param>
        /// <param name="range">Selection range.</param>
        /// <returns>The flag indicating whether the selected content controls are smart controls or not.</returns>
        public static bool IsSmartContentControls(List<Word.ContentControl> contentControls, ContentControlRepository repository, Word.Range range)
        {
            if (contentControls == null || range == null || contentControls.Count == 0)
            {
                return false;
            }

            // Gathers the controls whose range ends after the given range ends, meaning they
            // extend past the selection.
            List<Word.ContentControl> ccList = (from cc in contentControls
                                                where cc.Range.End > range.End
                                                select cc).ToList();

            // If every control is empty or shows placeholder text, the result is false. For
            // example, one control holding "abc" among empty ones lets the check pass.
            if (contentControls.TrueForAll(contentControl => string.IsNullOrEmpty(contentControl.Range.Text) || contentControl.ShowingPlaceholderText))
            {
                return false;
            }

            // A single control reaching past the range end is enough to make the result false.
            if (ccList.Count > 0)
            {
                return false;
            }

            // True once at least one control is known to the repository.
            if (contentControls.Any(contentControl => repository.GetBaseContentControls(contentControl) != null))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gives each recently applied control the parent ID of a control whose Element compares
        /// equal with ==. When several controls match, the last one in the list sets the final
        /// value.
        /// </summary>
        public static void SetNextBulletParent(List<BaseContentControl> controls, IList<Word.ContentControl> recentApplyControls, ContentControlRepository contentControlRepository)
        {
            foreach (var control in controls)
            {
                foreach (var recentApplyControl in recentApplyControls)
                {
                    // An exception for one pair is swallowed so that the remaining pairs are still
                    // processed.
                    try
                    {
                        var recentCCleement = contentControlRepository.GetBaseContentControls(recentApplyControl);

                        // Word controls that the repository does not know are skipped.
                        if (recentCCleement == null)
                        {
                            continue;
                        }

                        if (control.Element == recentCCleement.Element)
                        {
                            recentCCleement.ParentId = control.ParentId;
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
