/*
 * Builds the authoring menu of template buttons and reads the work item id behind the current Word
 * selection. The list overload of CreateRibbonButton and RibbonButtonClone both hand the actual
 * control creation to a three-argument CreateRibbonButton overload. They then put the template
 * into the control's Tag and label it with the wizard custom template's SectionName, or with the
 * template name when there is none. CheckWorkItemId turns the first content control of the
 * selected paragraph into an integer id and returns 0 whenever a piece along the way is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools.Ribbon;
using SmartOffice.TFSComponent.UC;
using SmartOffice.TFSLibrary;
using SmartOffice.Word.BusinessLogic;
using SmartOffice.Word.TemplateLibrary;
using TalleFen.UC;
using SmartWordInterface;
using EVLENO.BaseWordAddIn;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.Utility;
using EVLENO.XSD;
using LMLib;
using SmartOffice.Word.OpenXml.BusinessLogic;
using System.Data.Common;
using BaseContentControl = EVLENO.Domain.ContentControl.Word.BaseContentControl;

namespace TalleFen 
{
    public partial class SmartOfficeRibbon : BaseSmartRibbon
    {
        /// <summary>
        /// Rebuilds the authoring templates menu from scratch, adding at most one control per
        /// distinct GoupXsdTag in the order the templates arrive.
        /// </summary>
        private void CreateRibbonButton(List<DynamicTemplate> templates, List<CustomTemplate> customTemplates)
        {
            // set controls for authoring
            var tmpListOfSections = new List<DynamicTemplate>();
            menuAuthoringAvailableTemplates.Items.Clear();
            
            foreach (var template in templates)
            {
                // A template is skipped when the same instance was already taken or when an
                // earlier template shares its group tag. For example, with A (tag X), B (tag X)
                // and C (tag Y), only A and C get buttons.
                bool groupWithSameXsdTag = tmpListOfSections.Exists(d => d.GoupXsdTag == template.GoupXsdTag);
                bool contains = tmpListOfSections.Contains(template);
                if (contains || groupWithSameXsdTag)
                    continue;
                tmpListOfSections.Add(template);
                #region Create Buttons
                // The list passed here holds every template kept so far, including the current
                // one.
                RibbonControl button = CreateRibbonButton(template, tmpListOfSections, customTemplates);

                var wizardCustomTemplate = GetWizardCustomTemplate(template, customTemplates);
                // A wizard custom template with a non-empty SectionName overrides the template's
                // own name as the label.
                string label = wizardCustomTemplate != null && !string.IsNullOrEmpty(wizardCustomTemplate.SectionName) ? wizardCustomTemplate.SectionName : template.Name;

                button.Tag = template;
                // The overload is expected to return either a split button or a plain button, and
                // the label is set through whichever concrete type it is.
                if (button is RibbonSplitButton)
                {
                    (button as RibbonSplitButton).Label = label;
                }
                else
                {
                    (button as RibbonButton).Label = label;
                }
                menuAuthoringAvailableTemplates.Items.Add(button);
                #endregion
            }
        }

        /// <summary>
        /// Builds a single labeled control for one template, giving the creation overload a list
        /// that contains only that template.
        /// </summary>
        internal RibbonControl RibbonButtonClone(DynamicTemplate template, List<CustomTemplate> customTemplates)
        {
            // set controls for authoring
            var tmpListOfSections = new List<DynamicTemplate>();

            if (!tmpListOfSections.Contains(template))
            {
                tmpListOfSections.Add(template);
            }
            #region Create Buttons
            RibbonControl button = CreateRibbonButton(template, tmpListOfSections,customTemplates);
            button.Tag = template;
            var wizardCustomTemplate = GetWizardCustomTemplate(template, customTemplates);
            string label = wizardCustomTemplate != null && !string.IsNullOrEmpty(wizardCustomTemplate.SectionName) ? wizardCustomTemplate.SectionName : template.Name;
            if (button is RibbonSplitButton)
            {
                (button as RibbonSplitButton).Label = label;
            }
            else
            {
                (button as RibbonButton).Label = label;
            }
            return button;
            #endregion
        }
        /// <summary>
        /// Returns the numeric id from the first SysRef of the content control at the selection, or
        /// 0 when there is no control, no connection, no SysRef or no numeric id.
        /// </summary>
        private int CheckWorkItemId(SmartPanelUc smartPanelUc)
        {
            var selection = SmartWordAddin.ActiveDocument.Application.Selection;

            var selectedParagraph = selection.Range.Paragraphs.First.Range;
            List<BaseContentControl> contentControls = smartPanelUc.Repository.GetBaseContentControls(selectedParagraph.ContentControls);
            BaseContentControl content = null;

            // When the paragraph contains no content controls, the paragraph range itself is
            // looked up as a content control.
            if (contentControls.Count == 0)
            {
                content = smartPanelUc.Repository.GetBaseContentControl(selectedParagraph);
            }

            if (contentControls.Count <= 0 && content == null)
                return 0;

            // Controls found inside the paragraph take priority over the paragraph-level lookup.
            content = contentControls.Count > 0 ? contentControls.FirstOrDefault() : content;
            if (content == null)
                return 0;
            // Even when a content control is found, 0 is returned when no connection is open.
            if (smartPanelUc.CurrentConnection == null)
                return 0;
            SysRef sysRef = content.MetaInfo.SysRef.FirstOrDefault();
            if (sysRef == null)
                return 0;

            int result;
            // TryParse leaves result at 0 for text that is not a number: "42" gives 42, while
            // "42a" gives 0.
            int.TryParse(sysRef.Id, out result);
            return result;            
        }

        public void ShowProcessTemplateOption()
        {
            btnShowAuthorProcessTemplate.Enabled = true;
        }


    }
}
