/*
 * Builds dynamic templates from the document's content controls. Non-deleted controls are grouped,
 * and each group is narrowed to base controls taken from the repository. Each remaining group
 * becomes one SmartOfficeDynamicTemplate spanning its first and last body control. Templates whose
 * tag is already a quick part are dropped, and between templates of the same tag the one starting
 * earlier is kept. A template whose tag, cut at its last '-', names another identified template is
 * then attached to that template as a child and taken out of the top-level list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmartOffice.Word.TemplateLibrary;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.XSD;
using EVLENO.Utility;

namespace SmartOffice.Word.BusinessLogic
{
    /// <summary>
    /// SmartOffice PI
    /// </summary>
    public class SmartOfficePatternIdentifier : PatternIdentifier
    {
        /// <summary>
        /// This method creates a template from document structure.
        /// </summary>
        /// <param name="identifiedTemplates"></param>
        public override void CreateTemplateFromDocumentStructure(List<DynamicTemplate> identifiedTemplates)
        {
            var startTime = LoggingHelper.LogOperationStart(GetType(),
                    "CreateTemplateFromDocumentStructure");
            // Only controls not flagged Deleted take part, grouped by GroupId so that each group
            // is filtered on its own into the shared baseContentControls list.
            var xmlContentControl = _evlenoProperties.ContentControls
                                                .FindAll(xmlCc => xmlCc.Deleted == false)
                                                .GroupBy(xmlCc => xmlCc.GroupId);
            var baseContentControls = new List<BaseContentControl>();
            
            foreach (var contentControls in xmlContentControl)
            {
                PerformForEachContentControl(contentControls.ToList(), baseContentControls);
            }
            
            //To identify templates
            // Sort the data on the basis of Groups
            var templates = baseContentControls.GroupBy(basecC => ((BaseContentControl)basecC).GroupId);
            //perform identify
            var tempIdentifiedTemplates = new List<DynamicTemplate>();
            Repository.CachedRange = 0;
            foreach (var contentControls in templates)
            {
                var contentControl = contentControls.First();
                // Controls without a Word control, or lying in any primary, first-page or
                // even-page header or footer story, are left out, so the template range is
                // measured in the body text only.
                var controls = contentControls.Where(baseCc => baseCc.Control != null)
                        .Where(baseCc=>baseCc.Control.Range.StoryType != Microsoft.Office.Interop.Word.WdStoryType.wdPrimaryHeaderStory && baseCc.Control.Range.StoryType != Microsoft.Office.Interop.Word.WdStoryType.wdPrimaryFooterStory
                            && baseCc.Control.Range.StoryType != Microsoft.Office.Interop.Word.WdStoryType.wdFirstPageHeaderStory && baseCc.Control.Range.StoryType != Microsoft.Office.Interop.Word.WdStoryType.wdFirstPageFooterStory
                            && baseCc.Control.Range.StoryType != Microsoft.Office.Interop.Word.WdStoryType.wdEvenPagesHeaderStory && baseCc.Control.Range.StoryType != Microsoft.Office.Interop.Word.WdStoryType.wdEvenPagesFooterStory).ToList();
                // Picks the control holding the smallest Range.Start: for starts 40, 95 and 210
                // the control at 40 is picked. SingleOrDefault returns null when no controls
                // remain, and throws if two controls share that start.
                var controlWithStartRange = controls.SingleOrDefault(baseCc => contentControls != null
                                    && (baseCc.Control.Range.Start != int.MinValue
                                    && baseCc.Control.Range.Start == controls.Min(cC => cC.Control.Range.Start)));
                // Same rule for the largest Range.End, which gives the template's end control.
                var controlWithEndRange = controls.SingleOrDefault(baseCc => contentControls != null && (baseCc.Control.Range.End != int.MinValue && baseCc.Control.Range.End == controls.Max(cC => cC.Control.Range.End)));
                // A group yields a template only when both end controls were found.
                if (controlWithStartRange != null
                    && controlWithEndRange != null)
                {
                    var element = contentControl.Element;
                    // The group's first control supplies the schema element; without one the XSD
                    // is treated as incompatible, the error and the operation end are logged, and
                    // the exception goes to the caller.
                    if (element == null)
                    {
                        var exception =
                            new SchemaIncompatibleException(
                                "Incompatible version of XSD (Information Structure),\n\rPlease attach the correct version.");
                        LoggingHelper.LogException(GetType(), exception);
                        LoggingHelper.LogOperationEnd(GetType(), startTime, "CreateTemplateFromDocumentStructure");
                        throw exception;
                    }
                    var fieldName =contentControl.Element.ParentElement.FieldName;
                    var complexTypeElement = element.ComplexType;
                    var identifiedTemplate = new SmartOfficeDynamicTemplate(controlWithStartRange,
                        controlWithEndRange, fieldName,
                        element, complexTypeElement,
                        _evlenoProperties, Repository, Repository.KeepDefaultValues);
                    // A tag already stored as a quick part gets no dynamic template.
                    if (_evlenoProperties.QuickParts.Find(qP => qP.XsdTag == identifiedTemplate.GoupXsdTag) != null)
                    {
                        continue;
                    }
                    // When a template with this tag already exists, only one made earlier in this
                    // call can be replaced. If none is found, or the found one starts before the
                    // new one, the new one is dropped; otherwise the earlier-made one leaves both
                    // lists. For an existing start of 500 and a new start of 120, the template at
                    // 120 replaces it.
                    if (identifiedTemplates.Exists(temp => temp.GoupXsdTag == identifiedTemplate.GoupXsdTag))
                    {
                        var childTemplate = tempIdentifiedTemplates.Find(dynTemp => dynTemp.GoupXsdTag == identifiedTemplate.GoupXsdTag);
                        if (childTemplate == null
                            || childTemplate.StartRange < identifiedTemplate.StartRange)
                            continue;
                        tempIdentifiedTemplates.Remove(childTemplate);
                        identifiedTemplates.Remove(childTemplate);
                    }
                    tempIdentifiedTemplates.Add(identifiedTemplate);
                    identifiedTemplates.Add(identifiedTemplate);
                }
            }
            DynamicTemplates = identifiedTemplates;
            //Identify the child text templates
            List<DynamicTemplate> childTextTemplates = new List<DynamicTemplate>();
            foreach (var dynamicTemplate in DynamicTemplates)
            {
                string sourceXsdTag = dynamicTemplate.GoupXsdTag;
                // The parent tag is the tag up to its last '-', so 'A-B-C' looks for 'A-B'; a tag
                // with no '-' makes Substring throw.
                var parentTag = sourceXsdTag.Substring(0,sourceXsdTag.LastIndexOf('-'));
                var parentTempalte = CheckIdentifiedTemplateExistence(DynamicTemplates, parentTag, true);               
                // A template whose parent was found is attached to it and queued for removal from
                // the top-level list.
                if (parentTempalte != null)
                {
                    parentTempalte.AddChildTemplate(dynamicTemplate);
                    childTextTemplates.Add(dynamicTemplate);
                }
            }
            // Removal waits until after the loop because changing DynamicTemplates while
            // enumerating it would throw.
            foreach (var childTextTemplate in childTextTemplates)
            {
                DynamicTemplates.Remove(childTextTemplate);
            }
            identifiedTemplates = DynamicTemplates;
        }

        /// <summary>
        /// Decides whether one content control's base control joins the shared list, keeping at
        /// most one entry per tag and parent, with the earliest start winning.
        /// </summary>
        protected override void PerformForEachContentControl(ContentControl contentControl, List<BaseContentControl> baseContentControls)
        {
            if (contentControl == null)
                return;
            try
            {
                // Controls unknown to the repository are ignored.
                var baseCC = Repository[contentControl.Id];
                if (baseCC == null)
                    return;
                var existingBaseCc = baseContentControls.Find(
                baseCc =>
                baseCc != null &&
                baseCc.XsdTag.Equals(baseCC.XsdTag) &&
                baseCc.StartRange < baseCC.StartRange && baseCc.ParentId == baseCC.ParentId);
                // If a listed control has the same tag and parent and starts earlier, this one is
                // not added, so the earliest occurrence stays.
                if (existingBaseCc != null)
                {
                    if (baseCC.StartRange < existingBaseCc.StartRange)
                    {
                        baseContentControls.Remove(existingBaseCc);
                        baseContentControls.Add(baseCC);
                    }
                    return;
                }
                // Check if any child has been added to the list
                var ifChildExists = baseContentControls
                                    .FindAll(baseCc => baseCc != null
                                    && baseCc.Element.XsdTag.GroupTag.Equals(baseCC.Element.XsdTag.GroupTag)).
                                    Exists(baseCc => baseCc.XsdTag == baseCC.XsdTag);
                // Skips this control when a listed control of the same element group already
                // carries its tag.
                if (ifChildExists)
                    return;
                baseContentControls.Add(baseCC);
                
            }
            catch (Exception exception)
            {
                // Any failure is logged and swallowed, so this control is simply left out and the
                // caller's loop goes on.
                LoggingHelper.LogException(GetType(), exception);
            }
        }

        public SmartOfficePatternIdentifier(ContentControlRepository repository, Schema schema, EVLENOProperties evlenoProperties, Microsoft.Office.Interop.Word.Document activeDocument) :
            base(repository, schema, evlenoProperties, activeDocument)
        {

        }

        /// <summary>
        /// Variant that also records a start and end range, either of which may be null, and turns
        /// AskKeepDefaultValue off.
        /// </summary>
        public SmartOfficePatternIdentifier(ContentControlRepository repository, Schema schema, EVLENOProperties evlenoProperties, Microsoft.Office.Interop.Word.Document activeDocument, int? startRange, int? endRange)
            : base(repository, schema, evlenoProperties, activeDocument)
        {
            StartRange = startRange;
            EndRange = endRange;
            AskKeepDefaultValue = false;
        }

    }
}
