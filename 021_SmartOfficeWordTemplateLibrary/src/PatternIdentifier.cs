/*
 * Builds and maintains the tree of DynamicTemplate (Smart-Part) objects for a Word document.
 * Templates come from quick parts stored in the EVLENO properties, either from their WordML or
 * from matching building blocks in a Word template. They can also come from the document's own
 * content controls, grouped by GroupId. In all three routes a template is hung under the one whose
 * group XSD tag equals its own tag minus the last dash segment. GetIdentifiedTemplates drives
 * these passes, saves templates not tied to a quick part, strips repeatable ones and returns the
 * roots, which also become the shared DynamicTemplates list that CreateTemplateFromSelection,
 * UpdateTemplates and DeleteTemplate later edit. Repository.KeepDefaultValues is set from user
 * prompts just before saves and reset to false afterwards.
 */
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.XSD;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Word;
using SmartOffice.ControlLibrary.Forms;
using System;
using System.Windows.Forms;
using EVLENO.Utility;
using SmartWordInterface;
using MessageBox = SmartOffice.ControlLibrary.Forms.MessageBox;
namespace SmartOffice.Word.TemplateLibrary
{
    public partial class PatternIdentifier
    {
        /// <summary>
        /// Document-level metadata holding stored quick parts, content control records and the
        /// document GUID; when it is null, both GetIdentifiedTemplates overloads return null.
        /// </summary>
        protected readonly EVLENOProperties _evlenoProperties;
        /// <summary>
        /// Separator of XSD tag segments; the text before the last dash of a tag is the tag of its
        /// parent template.
        /// </summary>
        protected const char Dash = '-';
        /// <summary>
        /// Root templates currently known; children hang off each template's Templates list. It is
        /// assigned the same list object that GetIdentifiedTemplates returns, so changes made
        /// through it are seen by the caller.
        /// </summary>
        protected List<DynamicTemplate> DynamicTemplates;
        /// <summary>
        /// Used to look up the schema element for an XSD tag when a quick part needs a name or
        /// complex type; can be replaced through the Schema setter.
        /// </summary>
        private Schema _schema;
        protected readonly Microsoft.Office.Interop.Word.Document _activeDocument;
        /// <summary>
        /// When true, GetIdentifiedTemplates asks the user whether to keep values of newly found
        /// Smart-Parts; when false it keeps them without asking.
        /// </summary>
        protected bool AskKeepDefaultValue = true;

        /// <summary>
        /// Optional window for the group overload of PerformForEachContentControl: when both bounds
        /// are set, only non-hidden controls lying fully inside them are collected.
        /// </summary>
        protected int? StartRange = null;
        protected int? EndRange = null;
        /// <summary>
        /// Full constructor; the active document is only assigned in this constructor, so any path
        /// touching Word needs it.
        /// </summary>
        public PatternIdentifier(ContentControlRepository repository, Schema schema, EVLENOProperties evlenoProperties,
                                 Microsoft.Office.Interop.Word.Document activeDocument)
        {
            _repository = repository;
            _schema = schema;
            _evlenoProperties = evlenoProperties;
            _activeDocument = activeDocument;
            DynamicTemplates = new List<DynamicTemplate>();
        }
        /// <summary>
        /// Does not assign the repository or the active document. With no active document,
        /// CheckQuickPartsExistenseInProperty finds no building blocks and so removes every
        /// non-repeatable stored quick part.
        /// </summary>
        public PatternIdentifier(Schema schema, EVLENOProperties evlenoProperties)
        {
            _schema = schema;
            _evlenoProperties = evlenoProperties;
            DynamicTemplates = new List<DynamicTemplate>();
        }
        /// <summary>
        /// Exposes the repository of the document's content controls; most methods reach it through
        /// this property.
        /// </summary>
        public ContentControlRepository Repository
        {
            get { return _repository; }
        }
        /// <summary>
        /// Base version supplies no templates; derived classes may override it.
        /// </summary>
        public virtual List<DynamicTemplate> GetDynamicTemplates()
        {
            return new List<DynamicTemplate>();
        }
        /// <summary>
        /// Counts templates recursively, each node once. Example: two roots, the first with three
        /// children, gives 2 + 3 = 5. A null list counts as 0.
        /// </summary>
        public int SmartPartCount(List<DynamicTemplate> templates)
        {
            if (templates == null)
                return 0;
            var count = 0;
            foreach (var template in templates)
            {
                count++;
                if (template.Templates.Count > 0)
                {
                    count = count + SmartPartCount(template.Templates);
                }
            }
            return count;
        }
        /// <summary>
        /// Collects templates from stored quick parts, optionally adds those read from content
        /// controls, saves the ones without a quick part and returns the roots without repeatable
        /// templates. Returns null, without logging the end, when properties are missing. Errors
        /// after the structure pass are swallowed, so a partly processed list can be returned.
        /// </summary>
        public virtual List<DynamicTemplate> GetIdentifiedTemplates(bool readDocumentStructure = false)
        {
            long functionStartTime = LoggingHelper.LogOperationStart(typeof(PatternIdentifier), "GetDynamicTemplate Start");
            if (_evlenoProperties == null)
                return null;
            LoggingHelper.Log(typeof(PatternIdentifier), "Document GUID :" + _evlenoProperties.DocumentGuid);

            // A document without a GUID is saved before its structure is read.
            if (readDocumentStructure && String.IsNullOrEmpty(_evlenoProperties.DocumentGuid))
                _activeDocument.Save();
            List<DynamicTemplate> identifiedTemplates = new List<DynamicTemplate>();
            // WordML-backed quick parts come first; building-block quick parts are consulted only
            // when the WordML pass produced no template.
            CheckQuickPartWordMlExistenseInProperty(identifiedTemplates);
            if (identifiedTemplates.Count == 0)
            {
                CheckQuickPartsExistenseInProperty(identifiedTemplates);
            }
            DynamicTemplates = identifiedTemplates;
            // Baseline for telling later whether the structure pass added Smart-Parts.
            var countBeforeReadDocumentStructure = SmartPartCount(identifiedTemplates);
            if (readDocumentStructure)
            {
                try
                {
                    Repository.CachedRange = 0;
                    // Screen updating is switched off during the scan and restored in finally even
                    // if the scan throws.
                    _activeDocument.Application.ScreenUpdating = false;
                    CreateTemplateFromDocumentStructure(identifiedTemplates);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    _activeDocument.Application.ScreenUpdating = true;
                }
            }
            try
            {
                // Screen updating is suspended here only when the repository reports an Office
                // version above 12, and restored under the same condition in finally.
                if (Repository.OfficeVersion > 12)
                {
                    _activeDocument.Application.ScreenUpdating = false;
                }

                // The keep-values prompt appears only when the structure pass added Smart-Parts
                // and at least one template, at any depth, holds a user-defined value; otherwise
                // KeepDefaultValues keeps its current value for the saves below.
                if (SmartPartCount(identifiedTemplates) > countBeforeReadDocumentStructure && readDocumentStructure &&
                    UserDefineValueExists(identifiedTemplates))
                {
                    if (AskKeepDefaultValue)
                    {
                        var messageBox =
                            new MessageBox("Do you want to keep values in Smart-Part(s)?", MessageBoxButtons.YesNo,
                                false,
                                "");
                        bool keepDefaultValue = messageBox.Show() == DialogResult.Yes;
                        Repository.KeepDefaultValues = keepDefaultValue;
                    }
                    else
                    {
                        Repository.KeepDefaultValues = true;
                    }
                }
                // Only templates without a stored quick part are saved, at every depth (see
                // CallSaveForDynamicTemplate).
                foreach (DynamicTemplate identifiedTemplate in identifiedTemplates)
                {
                    CallSaveForDynamicTemplate(identifiedTemplate);
                }
                // Removes, at every depth, templates whose quick part is marked repeatable.
                FilterTemplatesForRepeatable(identifiedTemplates);
            }
            catch (Exception)
            {
            }
            finally
            {
                // Reset in finally so a keep-values choice made here does not carry into later
                // saves.
                Repository.KeepDefaultValues = false;
                if (Repository.OfficeVersion > 12)
                {
                    _activeDocument.Application.ScreenUpdating = true;
                }
            }
            LoggingHelper.LogOperationEnd(typeof(PatternIdentifier), functionStartTime,
                                          "GetDynamicTemplate End");

            return identifiedTemplates;
        }

        /// <summary>
        /// Variant without a structure pass or prompts: builds templates from stored quick parts,
        /// saves those lacking a quick part through the class's own repository and filters
        /// repeatable ones. Only the finally block touches the given repository, resetting its
        /// KeepDefaultValues.
        /// </summary>
        public List<DynamicTemplate> GetIdentifiedTemplates(GenericControlRepository genericControlRepository)
        {
            long functionStartTime = LoggingHelper.LogOperationStart(typeof(PatternIdentifier), "GetDynamicTemplate Start");
            if (_evlenoProperties == null)
                return null;
            LoggingHelper.Log(typeof(PatternIdentifier), "Document GUID :" + _evlenoProperties.DocumentGuid);

            List<DynamicTemplate> identifiedTemplates = new List<DynamicTemplate>();
            CheckQuickPartWordMlExistenseInProperty(identifiedTemplates);
            if (identifiedTemplates.Count == 0)
            {
                CheckQuickPartsExistenseInProperty(identifiedTemplates);
            }
            DynamicTemplates = identifiedTemplates;
            try
            {
                foreach (DynamicTemplate identifiedTemplate in identifiedTemplates)
                {
                    CallSaveForDynamicTemplate(identifiedTemplate);
                }
                FilterTemplatesForRepeatable(identifiedTemplates);
            }
            catch (Exception)
            {
            }
            finally
            {
                genericControlRepository.KeepDefaultValues = false;
            }
            LoggingHelper.LogOperationEnd(typeof(PatternIdentifier), functionStartTime,
                                          "GetDynamicTemplate End");

            return identifiedTemplates;
        }

        /// <summary>
        /// Builds a template for each non-repeatable stored quick part, ordered by name, reusing a
        /// template already in DynamicTemplates with the same group tag, then nests templates by
        /// tag. The first part with empty WordML ends the method at once, skipping later parts and
        /// the nesting pass.
        /// </summary>
        private void CheckQuickPartWordMlExistenseInProperty(List<DynamicTemplate> identifiedTemplates)
        {
            EVLENOProperties evlenoProperty = _evlenoProperties;
            if (evlenoProperty == null)
            {
                LoggingHelper.Log(typeof(PatternIdentifier), "Evleno Property is null");
                return;
            }
            var quickParts = evlenoProperty.QuickParts.ToList();
            if (quickParts.Count == 0)
            {
                LoggingHelper.Log(typeof(PatternIdentifier), "Document :" + evlenoProperty.DocumentGuid);
                LoggingHelper.Log(typeof(PatternIdentifier), "Quick Part Count :" + quickParts.Count);
                return;
            }

            var parents = quickParts.FindAll(qp => qp != null && !qp.Repeatable)
                                    .OrderBy(grp => grp.Name);

            if (parents.Count() != 0)
            {
                foreach (var parent in parents)
                {
                    if (string.IsNullOrEmpty(parent.WordMl))
                    {
                        return;
                    }
                    var part = parent;
                    // A template already known for this tag only gets the quick part attached
                    // instead of being rebuilt.
                    var byTemplate = (DynamicTemplates.Find(dynTemp => dynTemp.GoupXsdTag == part.XsdTag));
                    try
                    {
                        if (byTemplate != null)
                        {
                            byTemplate.QuickPart = part;
                        }
                        else
                        {
                            // A nameless part takes its name from the schema element for its tag.
                            if (string.IsNullOrEmpty(part.Name))
                            {
                                var parentElement = _schema.GetElementByXsdTag(part.XsdTag);
                                if (parentElement != null)
                                    part.Name = parentElement.Name;
                            }
                            // If the schema has no element for the tag, reading its Type throws
                            // and the empty catch below drops this part.
                            Element parentElement1 = _schema.GetElementByXsdTag(part.XsdTag);
                            byTemplate = new DynamicTemplate(part, null, _activeDocument, evlenoProperty.DocumentGuid, _evlenoProperties, Repository)
                            {
                                ComplexType = parentElement1.Type as ComplexType
                            };

                        }
                        identifiedTemplates.Add(byTemplate);
                    }
                    catch
                    {
                    }
                }
            }
            // Nesting pass: a template's parent is the one whose quick part tag equals its own tag
            // without the last dash segment, e.g. "A-B-C" goes under the template for "A-B".
            // Children are collected and removed from the root list afterwards, since removing
            // inside the foreach would break the enumeration.
            List<DynamicTemplate> childTemplates = new List<DynamicTemplate>();
            foreach (var identifiedTemplate in identifiedTemplates)
            {
                if (identifiedTemplate.QuickPart != null)
                {
                    var xsdTag = identifiedTemplate.QuickPart.XsdTag;
                    var substring = xsdTag.Substring(0, xsdTag.LastIndexOf(Dash));
                    // The parent must be a stored quick part that also produced a template here;
                    // otherwise the template stays at root level.
                    var part = evlenoProperty.QuickParts.Find(qP => qP != null && qP.XsdTag == substring);
                    if (part != null)
                    {
                        var parentTemplate =
                            identifiedTemplates.Find(ident => ident.QuickPart == part);
                        if (parentTemplate != null)
                        {
                            parentTemplate.AddChildTemplate(identifiedTemplate);
                            childTemplates.Add(identifiedTemplate);
                        }
                    }
                }
            }
            foreach (var childTemplate in childTemplates)
            {
                identifiedTemplates.Remove(childTemplate);
            }
        }

        /// <summary>
        /// Depth-first search that stops at the first template, at any level, reporting a
        /// user-defined value.
        /// </summary>
        private bool UserDefineValueExists(List<DynamicTemplate> dynamicTemplates)
        {
            foreach (DynamicTemplate template in dynamicTemplates)
            {
                if (template.UserDefineValueExists())
                    return true;
                if (template.Templates.Count > 0)
                {
                    if (UserDefineValueExists(template.Templates))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes repeatable-quick-part templates at this level, then recurses into each remaining
        /// template's children.
        /// </summary>
        protected void FilterTemplatesForRepeatable(List<DynamicTemplate> identifiedTemplates)
        {
            identifiedTemplates.RemoveAll(dynTemp => dynTemp.QuickPart != null && dynTemp.QuickPart.Repeatable);
            foreach (DynamicTemplate identifiedTemplate in identifiedTemplates)
            {
                List<DynamicTemplate> childTemplates = identifiedTemplate.Templates;
                FilterTemplatesForRepeatable(childTemplates);
            }
        }

        /// <summary>
        /// Saves only templates with no quick part, but always descends into children, so a new
        /// child under a stored parent is still saved.
        /// </summary>
        protected void CallSaveForDynamicTemplate(DynamicTemplate dynamicTemplate)
        {
            if (dynamicTemplate.QuickPart == null)
            {
                dynamicTemplate.Save(_evlenoProperties, _repository);
            }
            foreach (DynamicTemplate childTemplate in dynamicTemplate.Templates)
            {
                CallSaveForDynamicTemplate(childTemplate);
            }
        }

        /// <summary>
        /// Reads templates from the document's content controls. Non-deleted control records are
        /// mapped to repository controls, one kept per XSD tag. These are grouped by GroupId, and
        /// each group becomes a template spanning its earliest-starting to latest-ending control.
        /// Groups already stored as quick parts are skipped, and the results are nested by tag into
        /// identifiedTemplates.
        /// </summary>
        public virtual void CreateTemplateFromDocumentStructure(List<DynamicTemplate> identifiedTemplates)
        {
            long functionStartTime = LoggingHelper.LogOperationStart(GetType(), "CreateTemplateFromDocumentStructure");
            var xmlContentControls = _evlenoProperties.ContentControls.FindAll(xmlCc => !xmlCc.Deleted);
            // Every record is handed one by one to the single-control overload, which keeps only
            // the earliest control per XSD tag.
            var groupedSortedXmlContentControls = xmlContentControls.GroupBy(xmlCc => xmlCc.GroupId);
            List<BaseContentControl> baseContentControls = new List<BaseContentControl>();
            foreach (var xmlContentControl in groupedSortedXmlContentControls)
            {
                xmlContentControl.ToList().ForEach(cc =>
                {
                    PerformForEachContentControl(cc, baseContentControls);
                });
            }
            var groupedSortedBaseContentColls = baseContentControls.GroupBy(basecC => basecC.GroupId);
            var listForOverlapping = new List<DynamicTemplate>();
            foreach (var contentControls in groupedSortedBaseContentColls)
            {
                // The first control of the group supplies the element, and so the name and complex
                // type, of the template.
                BaseContentControl begingBaseContentControl = contentControls.First();
                // Ranges equal to int.MinValue are never chosen as bounds. SingleOrDefault expects
                // the smallest start and the largest end each to belong to one control; if no
                // control qualifies, the group yields no template.
                BaseContentControl endBaseContentControl = contentControls.SingleOrDefault(baseCc => baseCc.StartRange != int.MinValue && baseCc.StartRange == contentControls.Min(cC => cC.StartRange));
                BaseContentControl endingbaseContentControl =
                    contentControls.SingleOrDefault(baseCc => baseCc.EndRange != int.MinValue && baseCc.EndRange == contentControls.Max(cC => cC.EndRange));
                if (endBaseContentControl != null && endingbaseContentControl != null)
                {
                    // The end may be pushed out to cover child groups that follow it directly; a
                    // null result keeps the original end.
                    BaseContentControl lastTemplateControl = GetEndContolOfTemplate(Repository.BaseContentControls, endingbaseContentControl, endingbaseContentControl.GroupId);
                    if (lastTemplateControl != null)
                        endingbaseContentControl = lastTemplateControl;

                    Element parentElement = (begingBaseContentControl.Element);
                    var parentName = parentElement?.ComplexType.Name;
                    // A control without a schema element means the attached XSD does not match the
                    // document, so the pass is aborted with SchemaIncompatibleException after
                    // logging.
                    if (parentElement == null)
                    {
                        var ex = new SchemaIncompatibleException("Incompatible version of XSD (Information Structure),\n\rPlease attach the correct version.");
                        LoggingHelper.LogException(GetType(), ex);
                        LoggingHelper.LogOperationEnd(GetType(), functionStartTime, "CreateTemplateFromDocumentStructure");
                        throw ex;
                    }
                    var parentComplexType = parentElement.ComplexType;
                    DynamicTemplate identifiedTemplate = new DynamicTemplate(endBaseContentControl, endingbaseContentControl, parentName, parentElement, parentComplexType,
                                                                             _evlenoProperties, Repository);

                    // Groups already stored as quick parts are left to the quick-part templates.
                    if (_evlenoProperties.QuickParts.Find(qP => qP.XsdTag == identifiedTemplate.GoupXsdTag) == null)
                    {
                        // Duplicate tag: listForOverlapping holds only templates made in this
                        // pass. If the existing one came from elsewhere, or starts earlier, the
                        // new one is dropped; otherwise it replaces the existing one. Example:
                        // existing starts at 100 and new at 40, so the one at 40 is kept.
                        if (identifiedTemplates.Exists(temp => temp.GoupXsdTag == identifiedTemplate.GoupXsdTag))
                        {
                            var existingTemplate = listForOverlapping.Find(dynTemp => dynTemp.GoupXsdTag == identifiedTemplate.GoupXsdTag);
                            if (existingTemplate == null || existingTemplate.StartRange < identifiedTemplate.StartRange)
                            {
                                continue;
                            }
                            listForOverlapping.Remove(existingTemplate);
                            identifiedTemplates.Remove(existingTemplate);
                        }
                        listForOverlapping.Add(identifiedTemplate);
                        identifiedTemplates.Add(identifiedTemplate);
                    }
                }
            }
            // DynamicTemplates and identifiedTemplates are now the same list, so the nesting below
            // edits the caller's list directly.
            DynamicTemplates = identifiedTemplates;
            List<DynamicTemplate> templateToRemove = new List<DynamicTemplate>();
            foreach (var dynamicTemplate in DynamicTemplates)
            {
                var xsdTag = dynamicTemplate.GoupXsdTag;
                var substring = xsdTag.Substring(0, xsdTag.LastIndexOf(Dash));
                // In structure mode the search returns the first template with the parent tag,
                // looking through roots and children already attached.
                var parentTemplate = CheckIdentifiedTemplateExistence(DynamicTemplates, substring, true);
                if (parentTemplate != null)
                {
                    parentTemplate.AddChildTemplate(dynamicTemplate);
                    templateToRemove.Add(dynamicTemplate);
                }
            }
            foreach (var dynamicTemplate in templateToRemove)
            {
                DynamicTemplates.Remove(dynamicTemplate);
            }
            // Reassigns only the parameter; the caller already sees the changes through the shared
            // list.
            identifiedTemplates = DynamicTemplates;
        }

        /// <summary>
        /// Group overload: collects the repository controls for a group's records, taking hidden
        /// fields always and other controls only inside the optional StartRange/EndRange window. If
        /// no control already held shares the group tag of the group's first control, the group is
        /// appended; otherwise it is inserted at the front, ordered by GroupId. Exceptions are
        /// logged and the list keeps whatever was added so far.
        /// </summary>
        protected virtual void PerformForEachContentControl(List<EVLENO.Domain.ContentControl.Xml.ContentControl> groupControls, List<BaseContentControl> baseContentControls)
        {
            if (groupControls.Count == 0)
            {
                return;
            }
            try
            {
                List<BaseContentControl> grpBaseCCs = new List<BaseContentControl>();
                foreach (var groupControl in groupControls)
                {
                    var baseContentControl = Repository[groupControl.Id];
                    if (baseContentControl != null)
                    {
                        if (groupControl.IsHiddenField)
                        {
                            grpBaseCCs.Add(baseContentControl);
                        }
                        else
                        {
                            if (StartRange != null && EndRange != null)
                            {
                                if (baseContentControl.StartRange >= StartRange && baseContentControl.EndRange <= EndRange)
                                {
                                    grpBaseCCs.Add(baseContentControl);
                                }

                            }
                            else
                            {
                                grpBaseCCs.Add(baseContentControl);
                            }
                        }

                    }
                }
                var sortedGrpBaseControls = grpBaseCCs.OrderBy(baseCc => baseCc.GroupId);
                var firstBaseCC = sortedGrpBaseControls.FirstOrDefault();
                // When nothing was collected, firstBaseCC is null, the count is 0 and an empty
                // range is appended.
                if (baseContentControls.FindAll(baseCc => firstBaseCC != null && baseCc != null && baseCc.Element.XsdTag.GroupTag.Equals(firstBaseCC.Element.XsdTag.GroupTag)).Count == 0)
                {
                    baseContentControls.AddRange(grpBaseCCs);
                    return;
                }
                baseContentControls.InsertRange(0, sortedGrpBaseControls);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
        }

        /// <summary>
        /// Keeps one repository control per XSD tag. A later record whose control starts earlier
        /// replaces the one held, and the replacement moves to the end of the list. Records without
        /// a repository control are skipped, and exceptions are logged.
        /// </summary>
        protected virtual void PerformForEachContentControl(EVLENO.Domain.ContentControl.Xml.ContentControl contentControl, List<BaseContentControl> baseContentControls)
        {
            if (contentControl == null)
            {
                return;
            }
            try
            {
                var baseContentControl = Repository[contentControl.Id];
                if (baseContentControl != null)
                {
                    var existingControl = baseContentControls.Find(baseCc => baseCc != null && baseCc.XsdTag.Equals(baseContentControl.XsdTag));
                    if (existingControl != null)
                    {
                        if (baseContentControl.StartRange < existingControl.StartRange)
                        {
                            baseContentControls.Remove(existingControl);
                            baseContentControls.Add(baseContentControl);
                        }
                    }
                    else
                    {
                        baseContentControls.Add(baseContentControl);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }

        }

        /// <summary>
        /// Finds where a template really ends by following child groups (ParentId equal to groupId)
        /// that start right after its current end. Returns lastIdentifiedControl unchanged when the
        /// list is empty or there is no child. The same happens when a control lies entirely in the
        /// gap before the child, when the child shares the template's group tag, or when the child
        /// ends before the current end.
        /// </summary>
        protected BaseContentControl GetEndContolOfTemplate(List<BaseContentControl> baseContentControls, BaseContentControl lastIdentifiedControl, string groupId)
        {
            long functionStartTime = LoggingHelper.LogOperationStart(GetType(), "GetEndContolOfTemplate");

            BaseContentControl controlToReturn = lastIdentifiedControl;

            if (baseContentControls.Count == 0)
            {
                LoggingHelper.LogOperationEnd(GetType(), functionStartTime, "GetEndContolOfTemplate");
                return controlToReturn;
            }

            XsdTag xsdTag = new XsdTag(controlToReturn.Element);

            // The nearest child is the one with the smallest StartRange among the group's
            // children.
            var expectedChildControl = baseContentControls.FindAll(baseCc => baseCc.ParentId == groupId).ToList().OrderBy(baseCc => baseCc.StartRange).FirstOrDefault();

            if (expectedChildControl == null)
            {
                LoggingHelper.LogOperationEnd(GetType(), functionStartTime, "GetEndContolOfTemplate");
                return controlToReturn;
            }

            // Example: current end at 200, child starting at 210; a control spanning 202 to 205
            // blocks the extension, one spanning 150 to 300 does not.
            if (baseContentControls.Find(baseCc => baseCc.StartRange > lastIdentifiedControl.EndRange && baseCc.EndRange < expectedChildControl.StartRange) != null)
            {
                LoggingHelper.LogOperationEnd(GetType(), functionStartTime, "GetEndContolOfTemplate");
                return controlToReturn;
            }

            XsdTag childXsdTag = new XsdTag(expectedChildControl.Element);

            if (childXsdTag.GroupTag == xsdTag.GroupTag)
            {
                LoggingHelper.LogOperationEnd(GetType(), functionStartTime, "GetEndContolOfTemplate");
                return controlToReturn;
            }

            if (expectedChildControl.EndRange < controlToReturn.EndRange)
            {
                LoggingHelper.LogOperationEnd(GetType(), functionStartTime, "GetEndContolOfTemplate");
                return controlToReturn;
            }


            // The new end is the control with the largest EndRange in the child's group, taken
            // from the whole repository; it is null if the repository holds none of that group.
            var baseControlsEndRange = Repository.BaseContentControls.FindAll(baseCc => baseCc.GroupId == expectedChildControl.GroupId);
            BaseContentControl endBaseCC = baseControlsEndRange.OrderBy(basecC => basecC.EndRange).LastOrDefault();
            controlToReturn = endBaseCC;

            // Other children of the same group, minus the group just used, may push the end
            // further; in that call the gap check runs only against these controls.
            var bookmarks = baseContentControls.FindAll(baseCc => controlToReturn != null && baseCc.ParentId == groupId && baseCc.GroupId != controlToReturn.GroupId);
            var tempControlToReturn = GetEndContolOfTemplate(bookmarks, controlToReturn, groupId);
            if (tempControlToReturn != null)
            {
                controlToReturn = tempControlToReturn;
            }

            if (controlToReturn != null)
            {
                // Then the end may grow into the new end control's own child groups, searching the
                // whole repository again; a null result keeps the current end.
                var tempControlToReturn1 = GetEndContolOfTemplate(_repository.BaseContentControls, controlToReturn, controlToReturn.GroupId);
                if (tempControlToReturn1 != null)
                {
                    controlToReturn = tempControlToReturn1;
                }
            }
            LoggingHelper.LogOperationEnd(GetType(), functionStartTime, "GetEndContolOfTemplate");
            return controlToReturn;
        }

        /// <summary>
        /// Turns the current selection into a new template under the content control enclosing it.
        /// Returns null with an empty groupId for an empty selection, and null with groupId null
        /// when no parent control is found. Also returns null, with dialog set to No, when the user
        /// declines to overwrite an existing quick part. Otherwise it returns the new template,
        /// added to DynamicTemplates only if saving raised no exception.
        /// </summary>
        public DynamicTemplate CreateTemplateFromSelection(List<DynamicTemplate> identifiedTemplates, bool savePerformed, out string groupId, ref DialogResult dialog, List<DynamicTemplate> dynamicTemplates)
        {
            var selection = _activeDocument.Application.Selection;
            var starTRange = selection.Start;
            var endTrange = selection.End;
            if (starTRange == endTrange)
            {
                groupId = string.Empty;
                return null;
            }
            bool exceptionOccurred = false;
            string xsdTag = null;
            var range = _activeDocument.Range(starTRange, endTrange);
            BaseContentControl parentControl;
            ComplexType parentComplexType;
            XsdTag xsdTagOfParentTemplate = null;
            parentControl = GetParentContentControl(range, ref xsdTagOfParentTemplate);
            string templateName;
            if (parentControl != null)
            {
                // The parent's complex type gives the template type, and its AppInfo the template
                // name.
                parentComplexType = parentControl.Element.ComplexType;
                templateName = parentComplexType.AppInfo;
                if (xsdTagOfParentTemplate != null)
                {
                    // groupId reports the parent's group tag, or null; xsdTag switches to the
                    // repository's tag only when the parent control has a ParentId.
                    xsdTag = xsdTagOfParentTemplate.GroupTag;
                }
                groupId = xsdTag;
                if (!String.IsNullOrEmpty(parentControl.ParentId))
                {
                    xsdTag = Repository.GetXsdTag(parentControl);
                }

            }
            else
            {
                groupId = null;
                return null;
            }
            // An existing quick part matches on the name, ignoring case, and on the exact tag.
            var templategal = _evlenoProperties.QuickParts.Find(name => name.Name.ToLower() == templateName.ToLower() && name.XsdTag == xsdTag);

            var baseContentControls = Repository.GetBaseContentControls(range);
            bool keepDefaultValue = false;
            // Whether the selection holds any value decides if the user is asked about keeping
            // values. A tabular rich-text control counts as filled when XmlUtility.ValidateSteps
            // rejects its value; other controls count when the value is non-empty.
            bool confirmForNoKeepValue = baseContentControls.Any(baseCc =>
            {
                var value = baseCc.GetValue();
                if (baseCc is TabularRichTextContentControl)
                {
                    return !(XmlUtility.ValidateSteps(value));
                }
                else
                {
                    return !string.IsNullOrEmpty(value);
                }
            });
            string overwriteNotificationMessage = "Do you want to keep values in Smart-Part(s)?";
            var dynamicTemplate = new DynamicTemplate(range, templateName, parentComplexType, _activeDocument, xsdTag, _evlenoProperties, Repository);
            {
                //to check whether the selected template is valid.
                dynamicTemplate.CheckValidSelection();
                dynamicTemplate.CheckSiblingTemplates();
                // An existing quick part is only confirmed when no save was done yet; the
                // keep-values choice then comes from the dialog's check state.
                if (templategal != null && !savePerformed)
                {
                    var messageBoxForOverwrite = new MessageBox("\"" + templateName + "\"  Smart-Part(s) already exists. Do you want to overwrite it?", MessageBoxButtons.YesNo, confirmForNoKeepValue, "Keep Default Values in Smart-Part(s)");
                    var Dialogresult = messageBoxForOverwrite.Show();
                    // Cancel is treated like No; KeepDefaultValues is left untouched on this path.
                    if (Dialogresult == DialogResult.No || Dialogresult == DialogResult.Cancel)
                    {
                        dialog = DialogResult.No;
                        return null;
                    } keepDefaultValue = messageBoxForOverwrite.IsChecked;
                }
                else if (confirmForNoKeepValue)
                {
                    // With no existing quick part, keep-values is asked only when the selection
                    // has values; otherwise values are not kept.
                    MessageBox messageBox = new MessageBox(overwriteNotificationMessage, MessageBoxButtons.YesNo, false, "");
                    keepDefaultValue = messageBox.Show() == DialogResult.Yes;
                }
            }
            // Set just before the old template is deleted and the new one saved, and reset in
            // finally.
            Repository.KeepDefaultValues = keepDefaultValue;
            var parentTemplateXsdTag = string.Empty;
            DynamicTemplate parentDynamicTemplate = null;
            if (templategal != null)
            {
                // The caller's list replaces DynamicTemplates so the old template can be found and
                // removed from it.
                DynamicTemplates = dynamicTemplates;
                parentDynamicTemplate = GetDynamicTemplateByXsdTag(DynamicTemplates, templategal.XsdTag);
            }
            try
            {
                if (parentDynamicTemplate != null)
                {
                    // The old template is deleted first and its parent's tag remembered, so the
                    // new one can be hung in the same place.
                    DeleteTemplate(parentDynamicTemplate);
                    if (parentDynamicTemplate.ParentTemplate != null)
                    {
                        parentTemplateXsdTag = parentDynamicTemplate.ParentTemplate.GoupXsdTag;
                    }
                }
                dynamicTemplate.Save(_evlenoProperties, _repository);
            }
            catch (SmartOfficeException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
                exceptionOccurred = true;
            }
            finally
            {
                Repository.KeepDefaultValues = false;
            }
            if (!exceptionOccurred)
            {
                if (string.IsNullOrEmpty(parentTemplateXsdTag))
                {
                    DynamicTemplates.Add(dynamicTemplate);
                }
                else
                {
                    var sourceTemplateByXsdTag =
                        GetDynamicTemplateByXsdTag(DynamicTemplates, parentTemplateXsdTag);
                    if (sourceTemplateByXsdTag != null)
                    {
                        sourceTemplateByXsdTag.AddChildTemplate(dynamicTemplate);
                    }
                }
            }
            // Returned even after a logged save failure.
            return dynamicTemplate;
        }

        /// <summary>
        /// Recursively finds a template by group tag. In structure mode the first match ends the
        /// search. Otherwise a match ends it only when its quick part has WordML or its building
        /// block exists, and a matching template must then have a QuickPart. A match that does not
        /// end the search is replaced by the search of its children, so the result is the first
        /// non-null child result, else null.
        /// </summary>
        public static DynamicTemplate CheckIdentifiedTemplateExistence(List<DynamicTemplate> dynamicTemplates, string groupXsdTag, bool readingDocStructure = false)
        {
            DynamicTemplate templateToReturn = null;
            if (dynamicTemplates == null || dynamicTemplates.Count == 0)
                return null;
            foreach (DynamicTemplate identifiedTemplate in dynamicTemplates)
            {
                if (identifiedTemplate != null)
                {
                    if (identifiedTemplate.GoupXsdTag == groupXsdTag)
                    {
                        templateToReturn = identifiedTemplate;
                        if (readingDocStructure)
                            break;
                        if (!String.IsNullOrEmpty(identifiedTemplate.QuickPart.WordMl))
                            break;
                        if (identifiedTemplate.IsBuildingBlockExist)
                            break;
                    }

                }
                if (identifiedTemplate != null)
                {
                    templateToReturn = CheckIdentifiedTemplateExistence(identifiedTemplate.Templates, groupXsdTag, readingDocStructure);
                    if (templateToReturn != null)
                        break;
                }

            }
            return templateToReturn;
        }

        /// <summary>
        /// Builds templates from stored quick parts backed by building blocks. Blocks come from the
        /// quick-part category named after the document GUID or template GUID, in the Normal
        /// template for non-smart-template documents and in the attached template otherwise. If the
        /// template has no building-block types, no quick-part type or categories, or no matching
        /// category, all stored quick parts are cleared.
        /// </summary>
        protected void CheckQuickPartsExistenseInProperty(List<DynamicTemplate> identifiedTemplates)
        {
            long functionStartTime = LoggingHelper.LogOperationStart(typeof(PatternIdentifier), "CheckQuickPartsExistenseInProperty ");
            EVLENOProperties evlenoProperty = _evlenoProperties;
            if (evlenoProperty == null)
            {
                LoggingHelper.Log(typeof(PatternIdentifier), "Evleno Property is null");
                LoggingHelper.LogOperationEnd(typeof(PatternIdentifier), functionStartTime, "CheckQuickPartsExistenseInProperty ");
                return;
            }
            // A copy, so stored quick parts can be removed below while this list is still
            // enumerated.
            var quickParts = evlenoProperty.QuickParts.ToList();
            if (quickParts.Count == 0)
            {
                LoggingHelper.Log(typeof(PatternIdentifier), "Document :" + evlenoProperty.DocumentGuid);
                LoggingHelper.Log(typeof(PatternIdentifier), "Quick Part Count :" + quickParts.Count);
                LoggingHelper.LogOperationEnd(typeof(PatternIdentifier), functionStartTime, "CheckQuickPartsExistenseInProperty ");
                return;
            }
            Dictionary<string, BuildingBlock> dictionary = new Dictionary<string, BuildingBlock>();
            if (_activeDocument != null)
            {
                Microsoft.Office.Interop.Word.Template template;
                if (Repository.IsNonSmartTemplateBasedDocument)
                    template = _activeDocument.Application.NormalTemplate;
                else
                    template = _activeDocument.get_AttachedTemplate() as Microsoft.Office.Interop.Word.Template;
                if (template != null)
                {
                    if (template.BuildingBlockTypes.Count == 0)
                    {
                        evlenoProperty.QuickParts.Clear();
                        LoggingHelper.LogOperationEnd(typeof(PatternIdentifier), functionStartTime, "CheckQuickPartsExistenseInProperty ");
                        return;
                    }
                    var buildingBlockType = template.BuildingBlockTypes.Item(WdBuildingBlockTypes.wdTypeQuickParts);
                    if (buildingBlockType == null || buildingBlockType.Categories.Count == 0)
                    {
                        evlenoProperty.QuickParts.Clear();
                        LoggingHelper.LogOperationEnd(typeof(PatternIdentifier), functionStartTime, "CheckQuickPartsExistenseInProperty ");
                        return;
                    }
                    Category oneCategory = null;
                    LoggingHelper.Log(typeof(PatternIdentifier), "Quick Part Category Count :" + buildingBlockType.Categories.Count);
                    for (int i = 1; i <= buildingBlockType.Categories.Count; i++)
                    {
                        var category = buildingBlockType.Categories.Item(i);
                        // The first category named after either the document GUID or the
                        // repository's template GUID is used.
                        if (category.Name == evlenoProperty.DocumentGuid || category.Name == Repository.TemplateGuid)
                        {
                            LoggingHelper.Log(typeof(PatternIdentifier), "Quick Part Category :" + category.Name);
                            oneCategory = category;
                            break;
                        }
                    }
                    if (oneCategory == null)
                    {
                        evlenoProperty.QuickParts.Clear();
                        LoggingHelper.LogOperationEnd(typeof(PatternIdentifier), functionStartTime, "CheckQuickPartsExistenseInProperty ");
                        return;
                    }
                    // Building blocks whose ID matches no stored quick part are deleted from the
                    // template; the rest are indexed by ID.
                    int buildingBlockCount = oneCategory.BuildingBlocks.Count;
                    int currentDeletedBuildingBlockCount = 0;
                    for (int i = 1; i <= buildingBlockCount; i++)
                    {
                        // The Word collection is 1-based and shifts down after a Delete, so the
                        // index is reduced by the number deleted. Example: with three blocks and
                        // the first deleted, the second pass fetches Item(2 - 1), the former
                        // second block.
                        var buildingBlock =
                            oneCategory.BuildingBlocks.Item(i - currentDeletedBuildingBlockCount);
                        if (buildingBlock != null)
                        {
                            if (!quickParts.Exists(qp => qp != null && qp.Id == buildingBlock.ID))
                            {
                                buildingBlock.Delete();
                                currentDeletedBuildingBlockCount++;
                            }
                            else
                            {
                                dictionary.Add(buildingBlock.ID, buildingBlock);
                            }
                        }
                    }
                }
            }
            // Ordered by XSD tag here, while the WordML pass orders by name.
            var parents = quickParts.FindAll(qp => qp != null && !qp.Repeatable)
                .OrderBy(grp => grp.XsdTag);
            if (parents.Count() != 0)
            {
                foreach (var parent in parents)
                {
                    BuildingBlock buildingBlock;
                    var id = parent.Id;
                    dictionary.TryGetValue(id, out buildingBlock);
                    // A quick part whose building block was not found is dropped from the stored
                    // properties; with no active document the dictionary is empty and every
                    // non-repeatable part is dropped.
                    if (buildingBlock == null)
                    {
                        evlenoProperty.QuickParts.Remove(parent);
                    }
                    else
                    {
                        var part = parent;
                        var byTemplate = (DynamicTemplates.Find(dynTemp => dynTemp.GoupXsdTag == part.XsdTag));
                        try
                        {
                            if (byTemplate != null)
                            {
                                byTemplate.QuickPart = part;
                                // A template already known gets both its quick part and its
                                // building block refreshed.
                                byTemplate._buildingBlock = buildingBlock;
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(part.Name))
                                {
                                    var parentElement = _schema.GetElementByXsdTag(part.XsdTag);
                                    if (parentElement != null)
                                        part.Name = parentElement.Name;
                                }
                                Element parentElement1 =
                                    _schema.GetElementByXsdTag(part.XsdTag);

                                byTemplate = new DynamicTemplate(part, buildingBlock, _activeDocument, evlenoProperty.DocumentGuid, _evlenoProperties, Repository)
                                {
                                    ComplexType = parentElement1.Type as ComplexType
                                };
                            }
                            identifiedTemplates.Add(byTemplate);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            // Same nesting pass as for WordML quick parts: the parent tag is the tag without its
            // last dash segment.
            List<DynamicTemplate> childTemplates = new List<DynamicTemplate>();
            foreach (var identifiedTemplate in identifiedTemplates)
            {
                if (identifiedTemplate.QuickPart != null)
                {
                    var xsdTag = identifiedTemplate.QuickPart.XsdTag;
                    var substring = xsdTag.Substring(0, xsdTag.LastIndexOf(Dash));
                    var part = evlenoProperty.QuickParts.Find(qP => qP != null && qP.XsdTag == substring);
                    if (part != null)
                    {
                        var parentTemplate =
                            identifiedTemplates.Find(ident => ident.QuickPart == part);
                        if (parentTemplate != null)
                        {
                            parentTemplate.AddChildTemplate(identifiedTemplate);
                            childTemplates.Add(identifiedTemplate);
                        }
                    }
                }
            }
            foreach (var childTemplate in childTemplates)
            {
                identifiedTemplates.Remove(childTemplate);
            }

            LoggingHelper.LogOperationEnd(typeof(PatternIdentifier), functionStartTime, "CheckQuickPartsExistenseInProperty ");
        }

        /// <summary>
        /// Moves a root template's bound off the given control to another control of the same
        /// group. If the control is a template's first control, the bound moves to the one with the
        /// smallest StartRange; otherwise every root template ending on it gets the one with the
        /// largest EndRange. Only root templates are checked, and the new bound is null when the
        /// group has no other control.
        /// </summary>
        public void UpdateTemplates(BaseContentControl baseContentControl)
        {
            if (DynamicTemplates == null)
                return;
            var dynamicTemplate = DynamicTemplates.Find(dynamicTemp => dynamicTemp.FirstControl == baseContentControl);
            if (dynamicTemplate != null)
            {
                var baseConrolHavingMinStartRange = UpdateFirstControlRange(baseContentControl);
                dynamicTemplate.FirstControl = baseConrolHavingMinStartRange;
            }
            else
            {
                var correspondingTemplates = DynamicTemplates.FindAll(dynamicTemp => dynamicTemp.LastControl == baseContentControl);
                var baseControlHavingMaxEndRange = UpdateLastControlRange(baseContentControl);
                foreach (var template in correspondingTemplates)
                {
                    template.LastControl = baseControlHavingMaxEndRange;
                }
            }
        }

        private BaseContentControl UpdateLastControlRange(BaseContentControl baseContentControl)
        {
            var solvingByGroupIdBaseCC = Repository.BaseContentControls.FindAll(baseCc => baseCc != baseContentControl && baseCc.GroupId == baseContentControl.GroupId);
            // A group with no other control has no bound to move to.
            if (solvingByGroupIdBaseCC.Count == 0)
                return null;
            int maximumEndRange = solvingByGroupIdBaseCC.Max(baseCc => baseCc.EndRange);
            // Ties go to the first such control in repository order.
            var baseConrolHavingMaxEndRange = solvingByGroupIdBaseCC.FirstOrDefault(baseCc => baseCc.EndRange == maximumEndRange);
            return baseConrolHavingMaxEndRange;
        }

        /// <summary>
        /// Counterpart of UpdateLastControlRange for the start bound; ties go to the first in
        /// repository order, and the result is null when the group has no other control.
        /// </summary>
        private BaseContentControl UpdateFirstControlRange(BaseContentControl baseContentControl)
        {
            var solvingByGroupIdBaseCC = Repository.BaseContentControls.FindAll(baseCc => baseCc != baseContentControl && baseCc.GroupId == baseContentControl.GroupId);
            if (solvingByGroupIdBaseCC.Count == 0)
                return null;
            var minStartRange = solvingByGroupIdBaseCC.Min(baseCc => baseCc.StartRange);
            var baseConrolHavingMinStartRange = solvingByGroupIdBaseCC.FirstOrDefault(baseCc => baseCc.StartRange == minStartRange);
            return baseConrolHavingMinStartRange;
        }

        /// <summary>
        /// Deletes the template through DynamicTemplate.DeleteTemplate and unlinks it from the tree
        /// wherever it sits.
        /// </summary>
        public void DeleteTemplate(DynamicTemplate dynamicTemplate)
        {
            long functionStartTime = LoggingHelper.LogOperationStart(GetType(), "DeleteTemplate");

            dynamicTemplate.DeleteTemplate();
            RemoveTemplate(DynamicTemplates, dynamicTemplate);

            LoggingHelper.LogOperationEnd(GetType(), functionStartTime, "DeleteTemplate");
        }
        /// <summary>
        /// Deletes every root template, then sets stored quick parts and hidden fields to null; the
        /// DynamicTemplates list itself is left as is.
        /// </summary>
        public void DeleteAllTemplates()
        {
            long functionStartTime = LoggingHelper.LogOperationStart(GetType(), "DeleteAllTemplates");

            foreach (DynamicTemplate dynamicTemplate in DynamicTemplates)
            {
                dynamicTemplate.DeleteTemplate();
            }
            _evlenoProperties.QuickParts = null;
            _evlenoProperties.HiddenFieldsCollection = null;
            LoggingHelper.LogOperationEnd(GetType(), functionStartTime, "DeleteAllTemplates");
        }
        /// <summary>
        /// Removes the template at this level, or else tries every child list. The loop does not
        /// stop at a success, so the returned flag reflects only the last child list searched.
        /// </summary>
        private static bool RemoveTemplate(List<DynamicTemplate> dynamicTemplates, DynamicTemplate dynamicTemplate)
        {
            if (dynamicTemplates == null)
                return false;
            bool result = dynamicTemplates.Remove(dynamicTemplate);
            if (!result)
            {
                foreach (DynamicTemplate template in dynamicTemplates)
                {
                    result = RemoveTemplate(template.Templates, dynamicTemplate);
                }
            }

            return result;
        }

        /// <summary>
        /// Looks for an exact tag match at this level, otherwise descends into the first template
        /// whose tag is a prefix of the wanted one. Example: "A-B-C" is found via "A", then "A-B";
        /// the result is null when no prefix matches.
        /// </summary>
        private DynamicTemplate GetDynamicTemplateByXsdTag(List<DynamicTemplate> dynamicTemplates, string xsdTag)
        {
            DynamicTemplate byTemplate = dynamicTemplates.Find(temp => temp.GoupXsdTag == xsdTag);
            if (byTemplate != null)
                return byTemplate;
            DynamicTemplate sourceTemplate = dynamicTemplates.Find(temp => xsdTag.StartsWith(temp.GoupXsdTag));
            if (sourceTemplate != null)
            {
                byTemplate = GetDynamicTemplateByXsdTag(sourceTemplate.Templates, xsdTag);
            }
            return byTemplate;
        }

        /// <summary>
        /// Write-only; swaps the schema used for element lookups when templates are built.
        /// </summary>
        public Schema Schema
        {
            set
            {
                _schema = value;
            }
        }
    }
}
