/*
 * Imports XML work-item data into the active Word document by applying templates that create
 * content controls, and merges the data edited in the document back into a data XML. Import starts
 * at ImportAllProcess, which calls ApplyAllGroupTemplates; that method passes each child of the
 * root to ApplyTemplate, which templates new work items through ApplyGroupTemplate and adds only
 * missing repeating entries, through ApplyMaxOccurLeafNodes and ApplyLeafTemplate, for items
 * already present. The repository records newly created controls between RecordNewControls and
 * TerminateRecordingControls, and TemplateProcessEnds pairs those cached controls with unmapped
 * DataToTemplateMapping objects to set their values, XPaths and sysrefs. The UpdateDataXml and
 * UpdateDataXmlPart regions prune a target data XML and then graft source elements into it,
 * recording each control id's new target XPath in a Hashtable. Static helpers at the end build
 * DataFilter lists from schema elements.
 */
namespace SmartOffice.Word.BusinessLogic
{
    using global::Microsoft.Office.Core;
    using global::Microsoft.Office.Interop.Word;
    using global::SmartOffice.TFSLibrary;
    using global::SmartOffice.Word.TemplateLibrary;
    using global::SmartWordInterface;

    using global::System;
    using global::System.Collections;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Xml.Linq;
    using global::System.Xml;
    using global::System.Xml.XPath;
    using global::NTemplate;

    using EVLENO.BaseBusinessLogic;
    using EVLENO.BaseWordAddIn;
    using EVLENO.Domain.ContentControl.Word;
    using EVLENO.Domain.ContentControl.Xml;
    using EVLENO.Utility;
    using EVLENO.XSD;
    using JaltaNix.Word.BusinessLogic;

    public partial class DataImportBusinessLogic : EVLENO.BaseBusinessLogic.BaseBusinessLogic
    {
        /// <summary>
        /// The group applied.
        /// </summary>
        public event DataImportBusinessLogic.ApplyGroup GroupApplied;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataImportBusinessLogic" /> class.
        /// </summary>
        /// <param name="wordApplication">
        /// The word application.
        /// </param>
        /// <param name="dynamicTemplates">
        /// The current document SmartParts.
        /// </param>
        public DataImportBusinessLogic(IWordApplication wordApplication, List<DynamicTemplate> dynamicTemplates, Document activeDocument, bool isGettingHierarchy = false) : base(wordApplication)
        {
            // The constructor stores the dynamic templates and the document, and creates one
            // workflow helper per instance; TemplateProcessEnds uses that helper to fill allowed
            // values when workflow is enabled.
            this.WitToWordMl = new Dictionary<string, string>();
            this._workFlowBusinessLogic = new WorkFlowBusinessLogic();
            this.CurrentDoc = activeDocument;
            // When set, this flag makes ApplyTemplateFromSchema use the form filter and the form
            // template even for nodes that have no child groups.
            this._isGettingHierarchy = isGettingHierarchy;
            this.DynamicTemplates = dynamicTemplates;
        }

        /// <summary>
        /// The apply leaf template.
        /// </summary>
        /// <param name="xElement">
        /// The x element.
        /// </param>
        /// <param name="dataToTemplateMappings">
        /// The data to template mappings.
        /// </param>
        /// <param name="dataSource">
        /// The data source.
        /// </param>
        /// <param name="repository">
        /// The repository.
        /// </param>
        /// <param name="activeDocument">
        /// The active document.
        /// </param>
        public void ApplyLeafTemplate(
            XElement xElement, 
            List<DataToTemplateMapping> dataToTemplateMappings, 
            DataSource dataSource, 
            ContentControlRepository repository, 
            Document activeDocument)
        {
            // Registers a leaf element's mapping and, for an element the schema lets repeat, gives
            // its existing control the paragraph format found at the computed insertion point. A
            // null mapping ends the call before any range is computed or any list is changed.
            DataToTemplateMapping dataToTemplateMapping = dataSource.GetDataToTemplateMapping(xElement);
            // A non-empty Uri marks the data source as external. This changes how sibling controls
            // are matched (by sysref id instead of by parent XPath) and causes the XPath of a
            // found control to be cleared below.
            bool isExternalDataSource = !string.IsNullOrEmpty(dataSource.Uri);

            if (dataToTemplateMapping == null)
            {
                return;
            }

            // Stays 0 when the element has no parent, so for a root element the paragraph format
            // below is read at the very start of the document.
            int templateStartRange = 0;

            if (xElement.Parent != null)
            {
                // The sibling list includes the element itself and keeps document order;
                // FindExistingControlForSiblingNode uses it to work out the position where the new
                // entry should start.
                List<XElement> elementCollection = xElement.Parent.Elements().ToList();
                this.FindExistingControlForSiblingNode(elementCollection, xElement, repository, dataSource, activeDocument, isExternalDataSource, out templateStartRange);
            }

            // The mapping is added to the caller's list before any control lookup, whether or not
            // a control already exists for it.
            dataToTemplateMappings.Add(dataToTemplateMapping);

            // Exact XPath match against the repository controls; List.Find returns only the first
            // match.
            BaseContentControl baseContentControl = repository.BaseContentControls.Find(
                baseCc => baseCc.XPath == dataToTemplateMapping.Xpath);

            // for external data source, if it's coming from an external file, then it's possible that
            // Xpath is being repeated from their current data xml and doesn't find the content control
            // for it. In that case, we're resetting their Xpath because they are going to be written again
            // so the defect related with it won't occur because it's a valid control
            if (isExternalDataSource && baseContentControl != null)
            {
                // The reset is made on the shared control object, so later exact-XPath lookups in
                // this pass no longer find this control under the old path.
                baseContentControl.XPath = string.Empty;
            }

            // Only elements allowed more than once get a format copy; single-occurrence leaves
            // keep whatever format their control already has.
            if (dataToTemplateMapping.Element.MaxOccur > 1)
            {
                // Do our new paragraph that we're inserting inherit the styles from the preceding paragraph
                ParagraphFormat paraFormat = activeDocument.Range(templateStartRange, templateStartRange).Paragraphs.First.Range.ParagraphFormat.Duplicate as ParagraphFormat;
                if (baseContentControl != null)
                {
                    // The format is applied only when a control with the mapping's XPath was
                    // found; in the external case this is the same control whose XPath was just
                    // cleared.
                    baseContentControl.Control.Range.ParagraphFormat = paraFormat;
                }
            }
        }

        /// <summary>
        /// Applies a group template, in list order, to each child group that has no imported
        /// control yet. GetUnMappedGroupElements returns null only for a null or empty input, which
        /// ends the call early; an empty result just skips the loop.
        /// </summary>
        public virtual void ApplyUnMappedChildGroupNodes(
            List<DynamicTemplate> currentDocumentSmartParts,
            ConnectionInfo connectionInfo,
            List<XElement> allChildElements,
            ContentControlRepository repository,
            DataSource dataSource,
            bool isExternalDataSource,
            IWordApplication wordApplication,
            bool applyDefaultTemplate,
            bool enableWorkFlow = false)
        {
            List<XElement> allChildUnMappedGroupNodes = this.GetUnMappedGroupElements(allChildElements, dataSource, repository);

            if (allChildUnMappedGroupNodes == null)
            {
                return;
            }

            // Turns on recording of new controls before any template runs, the same step
            // ApplyAllGroupTemplates and ApplyTemplateFromSchema take before their templates
            // create controls.
            repository.RecordNewControls(false);

            
            // Works as a one-shot flag: _isFirstChild is true for the first element only. Example:
            // with three unmapped groups it is true, false, false; ApplyTemplateFromSchema copies
            // it into DataContextTag.FirstChild.
            int isFirst = 0;
            foreach (XElement element in allChildUnMappedGroupNodes)
            {
                this._isFirstChild = isFirst == 0;
                if (this._isFirstChild)
                {
                    isFirst = 1;
                }

                // The active document is read from wordApplication rather than passed in, and null
                // is passed as the tenth argument where ApplyTemplateForEachGoupElement passes
                // string.Empty.
                this.ApplyGroupTemplate(
                    element, 
                    connectionInfo, 
                    currentDocumentSmartParts, 
                    dataSource, 
                    repository, 
                    isExternalDataSource, 
                    wordApplication.ActiveDocument, 
                    wordApplication, 
                    applyDefaultTemplate,
                    null,
                    enableWorkFlow);
            }
        }
        
        /// <summary>
        /// Adds entries only for repeating children of an already imported work item that have no
        /// control yet, so importing again adds the missing repetitions instead of duplicating the
        /// ones already in the document.
        /// </summary>
        public void ApplyMaxOccurLeafNodes(
            List<XElement> childElements,
            Schema schema,
            ContentControlRepository repository,
            DataSource dataSource,
            Document document,
            bool isExternalDataSource)
        {
            // Keeps the children whose schema element, looked up by absolute XPath, may occur more
            // than once; children the schema does not know are dropped.
            var allMaxOccurChildGroupElements = childElements.FindAll(elem =>
                {
                    var element = schema.GetElementByXpathNew(elem.GetAbsoluteXPath(), false);
                    return element != null && element.MaxOccur > 1;
                });

            if (allMaxOccurChildGroupElements.Count == 0)
            {
                return;
            }
            
            var controls = repository.BaseContentControls;
            // Groups the repeating children by schema tag, so each repeated field is handled as
            // one set; three elements with the same tag form one group of three.
            var groups =
                allMaxOccurChildGroupElements.GroupBy(element => schema.GetXsdTagByXpath(element.GetAbsoluteXPath()))
                    .ToList();
            foreach (var group in groups)
            {
                var groupTreeNodes = group.ToList();
                // The first repository control whose XPath equals the absolute XPath of any
                // element in the group; it is null when none of them has a control yet.
                var firstLevelControlOfGroup = controls.Find(baseCc => groupTreeNodes.Exists(element => element.GetAbsoluteXPath() == baseCc.XPath));

                // Elements of this group that no control refers to by XPath.
                var unAppliedElementsOnly = groupTreeNodes.FindAll(grpNd => !controls.Exists(baseCc => baseCc.XPath == grpNd.GetAbsoluteXPath()));
                // Entries are added only when the group is partly applied: an unapplied count
                // equal to the group size means nothing is applied, zero means all are. Example: a
                // group of 3 with 1 control gives 2 unapplied elements, and both go to
                // ApplyLeafTemplate. Inside this branch firstLevelControlOfGroup is never null,
                // because at least one element has a control.
                if (unAppliedElementsOnly.Count != groupTreeNodes.Count && unAppliedElementsOnly.Count != 0)
                {
                    var parag = firstLevelControlOfGroup.Control.Range.ParagraphFormat.Duplicate;
                    var dataToTemplateMappings = new List<DataToTemplateMapping>();
                    // Each unapplied element is passed to ApplyLeafTemplate in document order, all
                    // sharing one mapping list created for this group.
                    unAppliedElementsOnly.ForEach(xelem => this.ApplyLeafTemplate(xelem, dataToTemplateMappings, dataSource, repository, document));
                }
            }
        }

        /// <summary>
        /// Applies a group template to each element of the list in order, passing string.Empty as
        /// the tenth argument to ApplyGroupTemplate.
        /// </summary>
        public void ApplyTemplateForEachGoupElement(
            List<XElement> unmappedGroupsElements,
            ConnectionInfo connectionInfo,
            List<DynamicTemplate> dynamicTemplates,
            DataSource dataSource,
            ContentControlRepository repository,
            Document document,
            IWordApplication wordApplication,
            bool isExternalDataSource,
            bool applyDefaultTemplate,
            bool enableWorkFlow = false)
        {
            foreach (XElement unmappedGroupsElement in unmappedGroupsElements)
            {
                List<XElement> allChildElements = unmappedGroupsElement.Elements().ToList();
                DataToTemplateMapping dataToTemplateMapping = dataSource.GetDataToTemplateMapping(unmappedGroupsElement);
                
                this.ApplyGroupTemplate(
                    unmappedGroupsElement,
                    connectionInfo,
                    dynamicTemplates,
                    dataSource,
                    repository,
                    isExternalDataSource,
                    document,
                    wordApplication,
                    applyDefaultTemplate,
                    string.Empty,
                    enableWorkFlow);
            }
        }

        /// <summary>
        /// Decides how one data element is imported. If every child is a group, each child group
        /// not yet imported gets its own template. Otherwise the element is one work item: it is
        /// templated whole if it is new, and if it is already imported only its missing repeating
        /// entries are added. Any exception is logged and swallowed, so one element that fails does
        /// not stop the caller's loop.
        /// </summary>
        public virtual void ApplyTemplate(
            XElement xElement,
            ConnectionInfo connectionInfo,
            List<DynamicTemplate> currentDocumentSmartParts,
            DataSource dataSource,
            ContentControlRepository repository,
            Document activeDocument,
            bool isExternalDataSource,
            IWordApplication wordApplication,
            bool applyDefaultTemplate,
            bool enableWorkFlow = false)
        {
            try
            {
                // Only direct children are inspected. In the already-imported case only the
                // children that have elements of their own are passed on to
                // ApplyMaxOccurLeafNodes.
                List<XElement> allChildElements = xElement.Elements().ToList();
                // A child with its own child elements counts as a group, and every other child
                // counts as a leaf.
                List<XElement> allChildGroupElements = allChildElements.FindAll(xelem => xelem.HasElements);

                /*
                 * here we're checking if all of them are group elements, then continue
                 *  this is to specifically check if the node itself has any child groups within
                 */
                if (allChildElements.Count == allChildGroupElements.Count)
                {
                    // For an element with no children both counts are 0, so this branch runs; the
                    // empty list makes GetUnMappedGroupElements return null, and nothing is
                    // applied.
                    List<XElement> unmappedGroupsElements = this.GetUnMappedGroupElements(allChildElements, dataSource, repository);

                    if (unmappedGroupsElements != null)
                    {
                        this.ApplyTemplateForEachGoupElement(
                            unmappedGroupsElements,
                            connectionInfo,
                            currentDocumentSmartParts,
                            dataSource,
                            repository,
                            activeDocument,
                            wordApplication,
                            isExternalDataSource,
                            applyDefaultTemplate,
                            enableWorkFlow);
                    }
                }
                else
                {
                    // if the work item has not been imported yet
                    if (!WorkItemImported(xElement, repository))
                    {
                        // The whole element, leaves and child groups together, goes to
                        // ApplyGroupTemplate, with null as the tenth argument.
                        this.ApplyGroupTemplate(
                        xElement,
                        connectionInfo,
                        currentDocumentSmartParts,
                        dataSource,
                        repository,
                        isExternalDataSource,
                        activeDocument,
                        wordApplication,
                        applyDefaultTemplate,
                        null,
                        enableWorkFlow);
                    }
                    else
                    {
                        // Take Control of maxOccuringLeafs to Avoid Dups
                        ApplyMaxOccurLeafNodes(allChildGroupElements, repository.EvlenoSchema, repository, dataSource, activeDocument, isExternalDataSource);
                    }
                }
            }
            catch (Exception e)
            {
                // The runtime type is logged, so an exception raised in a derived class shows up
                // under that class.
                LoggingHelper.LogException(this.GetType(), e);
            }        
        }

        /// <summary>
        /// The apply all groups.
        /// </summary>
        /// <param name="xDocument"> The x Document.</param>
        /// <param name="connectionInfo">The connection Info.</param>
        /// <param name="schema">The schema.</param>
        /// <param name="dataSource">The data Source.</param>
        /// <param name="controlRepository">The control Repository.</param>
        /// <param name="document">The document.</param>
        /// <param name="isExternalDataSource">The is External Data Source.</param>
        /// <param name="wordApplication">The word Application.</param>
        /// <param name="applydefaultTemplates">Whether the default templates were applied.</param>
        public virtual bool ApplyAllGroupTemplates(
            XDocument xDocument,
            ConnectionInfo connectionInfo,
            Schema schema,
            DataSource dataSource,
            ContentControlRepository controlRepository,
            Document document,
            bool isExternalDataSource,
            IWordApplication wordApplication,
            out bool applydefaultTemplates,
            bool applyAsFormTemplate = false,
            bool enableWorkFlow = false)
        {
            // Returns whether the repository's control list grew during the import. The out flag
            // only mirrors applyAsFormTemplate. processCancelled holds the result of
            // StartUndoRecord and is returned as false when no data XML can be obtained.
            applydefaultTemplates = false;
            bool processCancelled = false;
            if (xDocument == null || xDocument.Root == null)
            {
                // When no usable document is passed in, data XML is built from the schema through
                // GetDataXml; if that also yields nothing, the method returns false without
                // touching the repository.
                xDocument = this.GetDataXml(schema);
                if (xDocument == null || xDocument.Root == null)
                {
                    return processCancelled;
                }
            }

            ContentControlRepository repository = controlRepository;
            // The count is taken from the same list object before and after the import. With a
            // null list both counts stay 0 and the result is false.
            List<BaseContentControl> controlsInDocument = repository.BaseContentControls;

            int prevControlCollectionCount = 0;
            if (controlsInDocument != null)
            {
                prevControlCollectionCount = controlsInDocument.Count;
            }

            try
            {
                // Starts an undo record named DataImport; the value it returns decides whether
                // EndUndoRecord is called later.
                processCancelled = TemplateUtility.StartUndoRecord(this.WordSmartApplication, "DataImport");

                List<DynamicTemplate> currentDocumentSmartParts = this.DynamicTemplates;
                // The out flag takes applyAsFormTemplate and is passed on to each ApplyTemplate
                // call as applyDefaultTemplate.
                applydefaultTemplates = applyAsFormTemplate;

                IEnumerable<XElement> rootEnumerable = xDocument.Root.Elements();
                // Recording of new controls and of the import process is switched on before the
                // loop, so CachedControls can be read after it and before recording is switched
                // off.
                repository.RecordNewControls(false);
                repository.RecordImportProcess();

                // Only direct children of the root are passed to ApplyTemplate, one at a time;
                // deeper levels are reached through that method.
                foreach (XElement xElement in rootEnumerable)
                {
                    this.ApplyTemplate(
                                       xElement, 
                                       connectionInfo, 
                                       currentDocumentSmartParts, 
                                       dataSource, 
                                       repository, 
                                       document, 
                                       isExternalDataSource, 
                                       wordApplication, 
                                       applydefaultTemplates,
                                       enableWorkFlow);
                }

                // All these four are very related.. so use one after another
                List<BaseContentControl> cachedControls = repository.CachedControls();
                repository.TerminateRecordImportProcess();
                repository.TerminateRecordingControls();

                if (cachedControls != null)
                {
                    // Each cached control gets SetControlProperties(false) only after both kinds
                    // of recording have stopped.
                    cachedControls.ForEach(cc => cc.SetControlProperties(false));
                }
            }
            catch (Exception)
            {
                if (processCancelled)
                {
                    TemplateUtility.EndUndoRecord(this.WordSmartApplication);
                }
            }
            finally
            {
                // Persisting the repository data and stopping import recording run on success and
                // on failure alike.
                repository.PersistData();
                repository.TerminateRecordImportProcess();

                if (processCancelled)
                {
                    TemplateUtility.EndUndoRecord(this.WordSmartApplication);
                }
            }

            int newControlCollectionCount = 0;
            if (controlsInDocument != null)
            {
                newControlCollectionCount = controlsInDocument.Count;
            }

            // Example: 4 controls before and 7 after returns true; equal counts, or fewer controls
            // after, return false.
            return newControlCollectionCount > prevControlCollectionCount;
        }

        /// <summary>
        /// Invokes every moves one step next
        /// </summary>
        /// <param name="textmsg">
        /// The textmsg.
        /// </param>
        protected void InvokeImportEvent(string textmsg)
        {
            // for progress to move one step next
            if (GroupApplied != null)
            {
                // Each call raises GroupApplied once with the text prefixed by "Importing Work
                // Item :"; with no subscribers nothing happens.
                GroupApplied.Invoke("Importing Work Item :" + textmsg);
            }
        }

        /// <summary>
        /// Finds the control that refers to the id of the parent element.
        /// </summary>
        /// <param name="xElement">
        /// The x element.
        /// </param>
        /// <param name="repository">
        /// The repository.
        /// </param>
        /// <returns>
        /// The <see cref="BaseContentControl"/>.
        /// </returns>
        private BaseContentControl ParentExistWithinTable(XElement xElement, ContentControlRepository repository)
        {
            // Returns null for a null element or repository, for a root element, for a parent with
            // no id child, and for an empty id value.
            if (xElement == null || repository == null)
            {
                return null;
            }

            XElement parent = xElement.Parent;

            if (parent != null)
            {
                // Id field names from the language pack are lower-cased and de-duplicated, and
                // element local names are lower-cased before comparison, so the match ignores
                // case.
                var listid = EVLENO.Utility.LanguagePack.GetList(EVLENO.Utility.MyField.Id).Select(x => x.ToLower()).Distinct().ToList();
                XElement parentIdNode = parent.Elements().ToList().Find(
                    elem => elem != null && listid.Contains(elem.Name.LocalName.ToLower()));

                if (parentIdNode == null)
                {
                    return null;
                }

                string value = parentIdNode.Value;
                if (string.IsNullOrEmpty(value))
                {
                    return null;
                }

                // Among controls not marked deleted, returns the first whose sysref list has an
                // entry with that id value.
                return repository.BaseContentControls.FindAll(cc => !cc.Deleted).Find(
                    cc =>
                    cc != null && 
                    cc.MetaInfo.SysRef.Exists(sysref => sysref.Id == value));
            }

            return null;
        }

        /// <summary>
        /// The set range at end.
        /// </summary>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        protected virtual int SetRangeAtEnd()
        {
            // Returns the end position of the active document's content; derived classes can
            // override it to choose another insertion point.
            int templateRange = this.WordSmartApplication.ActiveDocument.Content.End;
            return templateRange;
        }

        protected virtual int SetRangeWithoutPlaceholder()
        {
            // Gives the same document-end position as SetRangeAtEnd, as a separate override point.
            int templateRange = WordSmartApplication.ActiveDocument.Content.End;

            return templateRange;
        }

        /// <summary>
        /// Decides whether a work item is already in the document. Its first child named like a
        /// system id field supplies the id, and any control holding a sysref with that id means the
        /// item is imported. Without such a child the inner test never matches, so the result is
        /// false.
        /// </summary>
        protected virtual bool WorkItemImported(XElement xElement, ContentControlRepository repository)
        {
            // The value returned here is handed back to LogOperationEnd to close the same timed
            // operation.
            var id = LoggingHelper.LogOperationStart(this.GetType(), "WorkItemImported");

            var listid = EVLENO.Utility.LanguagePack.GetList(MyField.SystemId).Select(x => x.ToLower()).Distinct().ToList();
            // Element names are compared by local name in lower case, as in
            // GetUnMappedGroupElements.
            XElement firstOrDefault = xElement.Elements().FirstOrDefault(elem => listid.Contains(elem.Name.LocalName.ToLower()));

            // Controls with null MetaInfo or an empty sysref list are skipped before the id is
            // compared. Example: an element whose system id child holds 42 counts as imported if
            // any control has a sysref with Id 42.
            var doesExist = repository.BaseContentControls.Exists(baseCc => baseCc.MetaInfo != null && baseCc.MetaInfo.SysRef.Count > 0 && baseCc.MetaInfo.SysRef
                .Exists(sysRef => (firstOrDefault != null) && sysRef.Id == firstOrDefault.Value));

            LoggingHelper.LogOperationEnd(this.GetType(), id, "WorkItemImported");
            return doesExist;
        }

        /// <summary>
        /// Returns null for a null or empty input. Otherwise it returns a new, possibly empty, list
        /// holding the input elements that have children and are not imported yet, in input order.
        /// Leaf elements are never included.
        /// </summary>
        public List<XElement> GetUnMappedGroupElements(List<XElement> xElements, DataSource dataSource, ContentControlRepository repository)
        {
            if (xElements == null || xElements.Count == 0)
            {
                return null;
            }

            var list = new List<XElement>();
            foreach (XElement element in xElements)
            {
                if (element.HasElements)
                {
                    var listid = EVLENO.Utility.LanguagePack.GetList(MyField.SystemId).Select(x => x.ToLower()).Distinct().ToList();
                    XElement firstOrDefault = element.Elements().FirstOrDefault(elem => listid.Contains(elem.Name.LocalName.ToLower()));

                    if (!WorkItemImported(element, repository))
                    {
                        list.Add(element);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Applies the same filter as GetUnMappedGroupElements without the null-on-empty rule: an
        /// empty input gives an empty list.
        /// </summary>
        private List<XElement> FilterGroupNodesByUnMapped(List<XElement> allChildUnMappedGroupNodes, ContentControlRepository repository)
        {
            List<XElement> unMappedGroupNodes = new List<XElement>();
            foreach (var cAfterInsertionXElem in allChildUnMappedGroupNodes)
            {
                if (cAfterInsertionXElem.HasElements)
                {
                    if (!WorkItemImported(cAfterInsertionXElem, repository))
                    {
                        unMappedGroupNodes.Add(cAfterInsertionXElem);
                    }
                }
            }

            return unMappedGroupNodes;
        }

        /// <summary>
        /// The find existing control for sibling node.
        /// </summary>
        /// <param name="elementCollection">
        /// The element collection.
        /// </param>
        /// <param name="currentElement">
        /// The current element.
        /// </param>
        /// <param name="repository">
        /// The repository.
        /// </param>
        /// <param name="dataSource">
        /// The data source.
        /// </param>
        /// <param name="activeDocument">
        /// The active document.
        /// </param>
        /// <param name="isExternalDataSource">
        /// The is external data source.
        /// </param>
        /// <param name="templateStartRange">
        /// The template start range.
        /// </param>
        public void FindExistingControlForSiblingNode(
            List<XElement> elementCollection,
            XElement currentElement,
            ContentControlRepository repository,
            DataSource dataSource,
            Document activeDocument,
            bool isExternalDataSource,
            out int templateStartRange)
        {
            // Works out the document position where a new entry for currentElement should start.
            // It scans the siblings for one that already has a control at the same parent level
            // and keeps the latest match, stopping early at a sibling right next to
            // currentElement. The final position comes from that sibling's control after the loop,
            // or is the end of the document when no sibling control was chosen.
            DataToTemplateMapping siblingMapping = null;
            XElement siblingXElem = null;
            // Assigned first so that the out parameter has a value on every path.
            templateStartRange = 0;

            BaseContentControl precedingSiblingControl = null;

            // loop through each element and find one which is in the 
            // content control repository as we should add to thet existing 
            // one only - list item.
            foreach (XElement element in elementCollection)
            {
                var tmpAbsXpath = element.GetAbsoluteXPath();
                DataToTemplateMapping nodeDataToTemp = dataSource.GetDataToTemplateMapping(element);

                // Siblings with no mapping are skipped.
                if (nodeDataToTemp == null)
                {
                    continue;
                }

                // The parent XPath is the mapping XPath cut at its last slash; for example
                // /a/b[1]/c gives /a/b[1].
                string parentXpath = nodeDataToTemp.Xpath.Substring(0, nodeDataToTemp.Xpath.LastIndexOf('/'));

                // For local data, a control is at the same level when its own XPath, cut the same
                // way, equals parentXpath. For external data it is at the same level when one of
                // its sysrefs has the id read from the system id child of the sibling element's
                // parent.
                List<BaseContentControl> controlsInSameParentLevel = !isExternalDataSource ? repository.BaseContentControls.FindAll(
                    xmlCc => xmlCc.XPath != None &&  xmlCc.XPath.Substring(0, xmlCc.XPath.LastIndexOf('/')) == parentXpath) : repository.BaseContentControls.FindAll(
                        xmlCc =>
                        {
                            XElement cc = nodeDataToTemp.Xelement;
                            string id = string.Empty;

                            if (cc.Parent != null)
                            {
                                var list = LanguagePack.GetList(MyField.SystemId).ToList().Select(s => s.ToLower()).Distinct();
                                XElement firstOrDefault =
                                    cc.Parent.Elements().FirstOrDefault(elem => list.Contains(elem.Name.LocalName.ToLower()));
                                if (firstOrDefault != null)
                                {
                                    id = firstOrDefault.Value;
                                }
                            }

                            var sysRefs = xmlCc.MetaInfo.SysRef;
                            return sysRefs != null && id != null && sysRefs.Exists(sRef => sRef.Id == id);
                        });

                // With no same-level control for this sibling, the parent's mapping is used to
                // look up the control at its LastElementXpath. A root element moves on to the next
                // sibling, and a parent with no mapping ends the scan.
                if (controlsInSameParentLevel.Count == 0)
                {
                    // no sibling control found, so look at the last control of the parent
                    XElement parentXelement = currentElement.Parent;

                    if (parentXelement == null)
                    {
                        continue;
                    }

                    parentXelement.GetAbsoluteXPath();
                    DataToTemplateMapping parentDataToTemplate = dataSource.GetDataToTemplateMapping(parentXelement);

                    if (parentDataToTemplate == null)
                    {
                        break;
                    }

                    string lastEleXpath = parentDataToTemplate.LastElementXpath;

                    // Looks up the parent's last control by XPath prefix; among several matches
                    // the one that ends latest is returned.
                    BaseContentControl overallControl = this.FindContentControlByXpath(lastEleXpath, repository, false);
                    if (overallControl != null)
                    {
                        // inside a table the template starts after the first row, otherwise after the control
                        if (overallControl.Control.Range.Tables.Count > 0)
                        {
                            // Example: a first row ending at 120 gives 121; outside a table, a
                            // control ending at 300 gives 302.
                            templateStartRange = overallControl.Control.Range.Rows[1].Range.End;
                            templateStartRange += 1;
                        }
                        else
                        {
                            templateStartRange = overallControl.EndRange;
                            templateStartRange += 2; // do a new line after the control..so that isn't inline.
                        }
                    }
                }
                else
                {
                    // The mappings of the sibling, of the current element and of the element right
                    // after it are read to pick a control. nextElement is null for the last child,
                    // and the test below guards against that.
                    XElement siblingNode = element;
                    DataToTemplateMapping siblingDataToTemp = dataSource.GetDataToTemplateMapping(siblingNode);
                    DataToTemplateMapping currentDataToTemp = dataSource.GetDataToTemplateMapping(currentElement);

                    XElement nextElement = currentElement.ElementsAfterSelf().FirstOrDefault();
                    DataToTemplateMapping nextNodeDataToTemp = dataSource.GetDataToTemplateMapping(nextElement);

                    // for matching orders, we must look for controls in reverse order
                    BaseContentControl siblingControl = controlsInSameParentLevel.FindLast(
                            baseCc => (baseCc.XsdTag == siblingDataToTemp.XsdTag && baseCc.XPath == currentDataToTemp.LastElementXpath) ||
                            (nextElement != null && nextNodeDataToTemp != null && baseCc.XPath == nextNodeDataToTemp.Xpath));

                    // If the chosen control belongs to the element after currentElement, that next
                    // element becomes the sibling reference, so the position is taken before it.
                    if ((siblingControl != null) && nextNodeDataToTemp != null && siblingControl.XPath == nextNodeDataToTemp.Xpath)
                    {
                        siblingXElem = nextElement;
                    }

                    // A match is recorded, and the loop goes on so that a closer sibling can
                    // replace it.
                    if (siblingControl != null)
                    {
                        siblingMapping = nodeDataToTemp;
                        // siblingXElem keeps its first non-null value, while siblingMapping and
                        // precedingSiblingControl are replaced on every later match.
                        siblingXElem = siblingXElem ?? element;
                        precedingSiblingControl = siblingControl;

                        // Absolute index distance. Example: indices 5 and 4 give 1 and end the
                        // scan, while 5 and 2 give 3 and the scan goes on.
                        int diff = element.GetIndex() - currentElement.GetIndex();
                        diff = diff < 0 ? diff * -1 : diff;
                        if (diff == 1)
                        {
                            break;
                        }
                    }
                }
            }

            // The final position is decided here from the chosen sibling control, and it replaces
            // any value set inside the loop.
            if (siblingMapping != null)
            {
                // precedingSibling is true when the sibling element's index is higher than
                // currentElement's. Example: with current at index 2, a sibling at 3 gives the
                // start of its control's first paragraph, and a sibling at 1 gives that
                // paragraph's end.
                bool precedingSibling = siblingXElem.GetIndex() > currentElement.GetIndex();

                // Determine the TemplateStartRange based on precedingSiblingControl/siblingXElem..
                int siblingStart = precedingSiblingControl.Control.Range.Paragraphs.First.Range.Start;
                int siblingEnd = precedingSiblingControl.Control.Range.Paragraphs.First.Range.End;

                // A later sibling gets the start, an earlier one the end
                templateStartRange = precedingSibling ? siblingStart : siblingEnd;
            }
            else
            {
                templateStartRange = activeDocument.Content.End;
            }
        }

        /// <summary>
        /// Finds the control that ends latest among those whose XPath, or for external data a
        /// sysref ObjectPath, starts with the given path. When the prefix search finds nothing it
        /// falls back to an exact XPath match, and it returns null when nothing matches.
        /// </summary>
        public BaseContentControl FindContentControlByXpath(string lastElementXpath, ContentControlRepository repository, bool isExternalDataSource = false)
        {
            var id = LoggingHelper.LogOperationStart(this.GetType(), "FindContentControlByXpath");
            var controls = repository.BaseContentControls;
            List<BaseContentControl> contentControls = !isExternalDataSource ? controls.FindAll(baseCc => baseCc.XPath.StartsWith(lastElementXpath)) : controls.FindAll(baseCc =>
            {
                var list = baseCc.MetaInfo.SysRef;
                return list != null && list.Exists(sysRef => sysRef.ObjectPath.StartsWith(lastElementXpath));
            });

            if (contentControls.Count == 0)
            {
                // In the local case this fallback can only repeat the empty result, since a string
                // starts with itself; in the external case it checks control XPaths instead of
                // sysref ObjectPaths.
                contentControls = controls.FindAll(baseCc => baseCc.XPath.Equals(lastElementXpath));
            }

            LoggingHelper.LogOperationEnd(this.GetType(), id, "FindContentControlByXpath");
            // On ties the first control in list order is returned. Example: EndRanges 10, 40, 40
            // return the second control.
            return contentControls.Find(baseCc => baseCc.EndRange == contentControls.Max(bsCc => bsCc.EndRange));
        }

        /// <summary>
        /// Collects the mapping of the element and of every descendant into the list, depth first,
        /// with each group's mapping added before its children's. A mapping already in the list,
        /// compared with List.Contains, is not added again, and a null element adds nothing.
        /// </summary>
        protected void ReadHierarchyOfNode(XElement xElement, DataSource dataSource, List<DataToTemplateMapping> dataToTemplateMappings)
        {
            if (xElement == null)
            {
                return;
            }

            DataToTemplateMapping mapping = dataSource.GetDataToTemplateMapping(xElement);

            if (!dataToTemplateMappings.Contains(mapping))
            {
                dataToTemplateMappings.Add(mapping);
            }

            foreach (XElement element in xElement.Elements().ToList())
            {
                if (element.HasElements)
                {
                    this.ReadHierarchyOfNode(element, dataSource, dataToTemplateMappings);
                }
                else
                {
                    DataToTemplateMapping map = dataSource.GetDataToTemplateMapping(element);

                    if (!dataToTemplateMappings.Contains(map))
                    {
                        dataToTemplateMappings.Add(map);
                    }
                }
            }
        }

        /// <summary>
        /// Maps the imported data to the controls created by the applied templates.
        /// </summary>
        /// <param name="dataToTemplateMappings">
        /// The data to template mappings.
        /// </param>
        /// <param name="repository">
        /// The repository.
        /// </param>
        /// <param name="isExternalDataSource">
        /// The is external data source.
        /// </param>
        /// <param name="connectionInfo">
        /// The connection info.
        /// </param>
        /// <param name="enableWorkFlow">
        /// Whether the allowed values are filled.
        /// </param>
        public virtual void TemplateProcessEnds(
            List<DataToTemplateMapping> dataToTemplateMappings,
            ContentControlRepository repository,
            bool isExternalDataSource,
            ConnectionInfo connectionInfo,
            bool enableWorkFlow =false)
        {
            // Pairs the controls recorded while templates were applied with leaf mappings that are
            // not mapped yet, then writes each mapping's value, XPath and sysref into its control.
            // After that it stops recording, sets control properties, optionally fills workflow
            // allowed values, and clears the cached list.
            var methodTime = LoggingHelper.LogOperationStart(this.GetType(), "TemplateProcessEnds");
            
            // This means it has already assigned 1:1
            if (dataToTemplateMappings.Count == 0)
            {
                LoggingHelper.LogOperationEnd(this.GetType(), methodTime, "TemplateProcessEnds");
                return;
            }

            // Only non-null, non-group mappings take part, grouped by GroupId. The groups hold the
            // mapping objects themselves, so an IsMapped flag set in one pass is seen by later
            // lookups, and each mapping is paired with at most one control.
            IEnumerable<IGrouping<string, DataToTemplateMapping>> dataToTemplateGroups =
                dataToTemplateMappings.FindAll(dtm => dtm != null && !dtm.IsGroup).GroupBy(dtm => dtm.GroupId);

            // The controls recorded since RecordNewControls; when that is null the method ends
            // without changing anything.
            List<BaseContentControl> controlsInDocument = repository.CachedControls();
            if (controlsInDocument == null)
            {
                LoggingHelper.LogOperationEnd(this.GetType(), methodTime, "TemplateProcessEnds");
                return;
            }

            IEnumerable<IGrouping<string, BaseContentControl>> controlGroups = controlsInDocument.Where(baseCc => baseCc != null)
                .GroupBy(baseCc => baseCc.GroupId);

            foreach (IGrouping<string, BaseContentControl> cpGrp in controlGroups)
            {
                foreach (BaseContentControl control in cpGrp)
                {
                    // A mapping matches when it is not mapped yet and its schema Element is the
                    // same object as the control's, or has the same ComplexType and Name. Example:
                    // two recorded controls for one field and two unmapped mappings for it are
                    // paired in order, first with first and second with second.
                    IGrouping<string, DataToTemplateMapping> dataToTemplateGroup = dataToTemplateGroups.FirstOrDefault(grp => grp.Count(g => !g.IsMapped && (g.Element == control.Element || (g.Element.ComplexType == control.Element.ComplexType && g.Element.Name == control.Element.Name))) > 0);

                    if (dataToTemplateGroup != null)
                    {
                        DataToTemplateMapping map = dataToTemplateGroup.ToList().Find(dataToTemp => !dataToTemp.IsMapped && (dataToTemp.Element == control.Element || (dataToTemp.Element.ComplexType == control.Element.ComplexType && dataToTemp.Element.Name == control.Element.Name)));

                        if (map != null)
                        {
                            // The mapping takes the control's GroupId; because the grouping is
                            // evaluated again on each lookup, the mapping then falls under that
                            // new id.
                            map.GroupId = control.GroupId;

                            // Every write is wrapped in UnLockControl and LockControl, and the
                            // flag UnLockControl returned is passed back to LockControl.
                            bool lockval = control.UnLockControl();
                            // The XPath is set to None before the value is written and to the
                            // mapping's XPath afterwards; an empty value skips both SetValue and
                            // that reassignment.
                            control.XPath = None;
                            control.LockControl(lockval);

                            // try to set value for changed content control
                            // like People picker.. Criteria etc.
                            try
                            {
                                if (!string.IsNullOrEmpty(map.Value))
                                {
                                    bool lockval1 = control.UnLockControl();
                                    control.SetValue(map.Value);
                                    control.XPath = map.Xpath;
                                    control.LockControl(lockval1);
                                }
                            }
                            catch (Exception)
                            {
                                throw;
                            }
                            catch
                            {
                            }

                            // External data gets a writable sysref built from the mapping's
                            // element, and the control keeps the XPath set above, which is None
                            // when the value was empty.
                            if (isExternalDataSource)
                            {
                                this.SetControlSysRef(control, map.Xelement, connectionInfo, EnableHierarchy, true);
                            }
                            else
                            {
                                // Local data always ends with the mapping's XPath on the control,
                                // and the control is flagged as imported.
                                bool lockval2 = control.UnLockControl();
                                control.XPath = map.Xpath;
                                control.LockControl(lockval2);
                                LoggingHelper.Log(this.GetType(), control.ElementName + "xpath : " + map.Xpath);
                                control.IsImported = true;
                                EVLENOProperties evlenoProps = repository.EvlenoProperty;
                                // A sysref in the document properties with the same XPath is moved
                                // onto the control: it is added to the control's list and removed
                                // from the properties, so it is attached to one control at most.
                                if (evlenoProps.SysRef != null)
                                {
                                    SysRef foundSysRef = evlenoProps.SysRef.Find(sysRef => sysRef.XPath == map.Xpath);
                                    if (foundSysRef != null)
                                    {
                                        control.MetaInfo.SysRef.Add(foundSysRef);
                                        evlenoProps.SysRef.Remove(foundSysRef);
                                    }
                                }
                            }

                            // Once marked, the mapping is skipped by later lookups, so the
                            // following controls can match only other mappings.
                            map.IsMapped = true;
                        }
                    }
                }
            }

            // Recording stops only after every recorded control has been visited.
            repository.TerminateRecordingControls();

            controlsInDocument.ForEach(cc => cc.SetControlProperties(false));

            // With workflow on, allowed values are filled for each recorded control between
            // StartWorkItemCaching and TerminateWorkItemCahching.
            if (enableWorkFlow)
            {
                var wfTimeId = LoggingHelper.LogOperationStart(this.GetType(), "WorkFlow Starts");

                // Enables Caching
                connectionInfo.StartWorkItemCaching();

                controlsInDocument.ForEach(cc => this._workFlowBusinessLogic.FillControlWithAllowedValues(connectionInfo, cc));

                connectionInfo.TerminateWorkItemCahching();

                LoggingHelper.LogOperationEnd(this.GetType(), wfTimeId, "WorkFlow Starts");
            }

            // Clears the list object that CachedControls returned at the start of this method.
            controlsInDocument.Clear();

            LoggingHelper.LogOperationEnd(this.GetType(), methodTime, "TemplateProcessEnds");
        }

        internal virtual BaseContentControl FindImediateContentControl(
            DataToTemplateMapping dataToTemplateMapping,
            ContentControlRepository repository,
            DataSource dataSource)
        {
            // Returns, among controls whose schema element's ComplexType AppInfo equals the work
            // item type value of the mapping's element, the one that ends latest. It returns null
            // when the data source is null, when the element has no type child, or when no control
            // matches.
            var id = LoggingHelper.LogOperationStart(this.GetType(), "FindImediateControl");
            if (dataSource == null)
            {
                return null;
            }

            XElement workItemTypeNode = dataToTemplateMapping.Xelement.Elements().FirstOrDefault(elem =>
                {
                    var list = LanguagePack.GetList(MyField.Type, MyField.SystemWorkItemType).Select(x => x.ToLower()).Distinct().ToList();
                    // The type-name list is in lower case, and element names are compared in
                    // lower case as well.
                    return list.Contains(elem.Name.LocalName.ToLower());
                });
            if (workItemTypeNode == null)
            {
                return null;
            }

            string workItemTyeValue = workItemTypeNode.Value;

            Schema evlenoSchema = repository.EvlenoSchema;
            // OrderBy EndRange followed by LastOrDefault picks the control with the highest end
            // position; on ties it takes the last of them in list order.
            BaseContentControl baseContentControl = repository.BaseContentControls.FindAll(
                baseCc =>
                    {
                        Element e = evlenoSchema.GetElementByXsdTag(baseCc.XsdTag);
                        return (e != null) && (e.ComplexType.AppInfo == workItemTyeValue);
                    })
            .OrderBy(baseCc => baseCc.EndRange).LastOrDefault();

            LoggingHelper.LogOperationEnd(this.GetType(), id, "FindImediateControl");
            return baseContentControl;
        }

        /// <summary>
        /// The find last control of this hierarchy.
        /// </summary>
        /// <param name="baseContentControl">
        /// The base content control.
        /// </param>
        /// <param name="repository">
        /// The repository.
        /// </param>
        /// <returns>
        /// The <see cref="BaseContentControl"/>.
        /// </returns>
        protected virtual BaseContentControl FindLastControlOfThisHierarchy(BaseContentControl baseContentControl, ContentControlRepository repository)
        {
            // Follows child groups downward: among controls whose ParentId equals the current
            // control's GroupId it takes the one that ends latest, and repeats from there until a
            // control has no children. Example: A has children B (end 50) and C (end 80), and C
            // has child D, so the result is D.
            BaseContentControl lastControlOfThisHierarchy =  baseContentControl;

            List<BaseContentControl> controlsOfSameGroup = repository.BaseContentControls.FindAll(
                baseCc => baseCc.ParentId == baseContentControl.GroupId);

            if (controlsOfSameGroup.Count == 0)
            {
                return lastControlOfThisHierarchy;
            }

            lastControlOfThisHierarchy = controlsOfSameGroup.OrderBy(baseCc => baseCc.EndRange).LastOrDefault();

            // Means there are some controls...so find this method again
            lastControlOfThisHierarchy = this.FindLastControlOfThisHierarchy(lastControlOfThisHierarchy, repository);

            return lastControlOfThisHierarchy;
        }

        public virtual bool CheckExistenceofEntityInRow(List<BaseContentControl> contentControls, DataToTemplateMapping dataToTemplate,
            ContentControlRepository repository, out bool parentEntityExists)
        {
            // The first control whose element's XsdTag GroupTag equals the mapping's XsdTag, or a
            // control with a ParentId whose element ComplexType equals the mapping element's Type.
            BaseContentControl currentEntityControl = contentControls.Find(
                baseContentControl =>
                {
                    if (new XsdTag(baseContentControl.Element).GroupTag == dataToTemplate.XsdTag ||
                        (!string.IsNullOrEmpty(baseContentControl.ParentId) && baseContentControl.Element.ComplexType == dataToTemplate.Element.Type))
                    {
                        return true;
                    }
                    return false;
                });

            XElement parentElement = dataToTemplate.Xelement.Parent;

            // When no entity control is found by tag, the method always returns false;
            // parentEntityExists is then true only if some control has a sysref matching the id
            // child of the element chosen below.
            if (currentEntityControl == null)
            {
                // Decide which element holds the id used to find the entity control:
                // a leaf last element uses its parent, a group last element that is the parent uses itself,
                // otherwise the parent is used when it has leaf children
                XElement lastElement = dataToTemplate.LastElement;
                XElement elementToLookForId = null;
                if (lastElement != null && !lastElement.HasElements)
                {
                    if (lastElement.Parent != null)
                        elementToLookForId = lastElement.Parent;
                }
                else if (lastElement != null && lastElement.HasElements && lastElement == parentElement)
                    elementToLookForId = lastElement;
                else if (lastElement == parentElement && parentElement != null && parentElement.Elements().Any(elem => !elem.HasElements))
                    elementToLookForId = parentElement;

                if (elementToLookForId != null)
                {
                    var listid = LanguagePack.GetList(MyField.Id).Select(x => x.ToLower()).Distinct().ToList();
                    XElement parentIdNode = elementToLookForId.Elements().FirstOrDefault(
                        elem => listid.Contains(elem.Name.LocalName.ToLower()));

                    if (parentIdNode != null)
                    {
                        string parentIdValue = parentIdNode.Value;
                        currentEntityControl = contentControls.Find(
                            baseContentControl =>
                                baseContentControl.MetaInfo.SysRef != null &&
                                baseContentControl.MetaInfo.SysRef.Exists(sysRef => sysRef.Id == parentIdValue));
                    }
                }

                if (currentEntityControl != null)
                {
                    parentEntityExists = true; 
                    return false;
                }
                else
                {
                    parentEntityExists = false;
                    return false;
                }
            }

            // An entity whose parent group is present in contentControls sets parentEntityExists
            // and returns false.
            parentEntityExists =
                contentControls.Exists(baseCc => baseCc.GroupId == currentEntityControl.ParentId);

            if (parentEntityExists)
            {
                return false;
            }

            string groupId = currentEntityControl.GroupId;

            // Example: with 5 repository controls in this group and only 3 of them in
            // contentControls, the counts differ and the result is false; 5 and 5 give true.
            int evlenoControlsCount =
                repository.BaseContentControls.Count(
                    baseCc => baseCc.GroupId == groupId);

            int controlsCountInGroup =
                contentControls.Count(baseCc => baseCc.GroupId == groupId);

            if (controlsCountInGroup != evlenoControlsCount)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a DataContextTag for the node and applies a template at the current selection,
        /// then indents nested controls and links the created controls to their parent through
        /// GroupManager.SetParent.
        /// </summary>
        protected virtual void ApplyTemplateFromSchema(
            List<XElement> allChildNodes,
            int templateRange,
            ConnectionInfo connectionInfo,
            DataToTemplateMapping dataToTemplateMapping,
            List<DynamicTemplate> currentDocumentSmartParts,
            ContentControlRepository contentControlRepository,
            DataSource dataSource,
            IWordApplication wordApplication,
            bool isExternalDataSource,
            bool applyDefaultTemplate,
            bool enableWorkFlow = false)
        {
            var dataToTemplateMappings = new List<DataToTemplateMapping>();
            this.ReadHierarchyOfNode(dataToTemplateMapping.Xelement, dataSource, dataToTemplateMappings);

            // A node with any child group, or any node while _isGettingHierarchy is set, gets the
            // form filter and the form template; a node with only leaves gets the table filter and
            // the first applicable template.
            bool hasChildGroup = dataToTemplateMapping.Xelement.Elements().Any(elem => elem.HasElements);

            contentControlRepository.RecordNewControls(false);

            // Group level is the number of slashes minus two. Example: /Root/Items/Item has three
            // slashes, so level 1, and /Root/Items/Item/Tasks/Task has five, so level 3.
            int groupHiearchyLvl = dataToTemplateMapping.Xpath.Count(c => c == '/') - 2;

            // The tag carries the schema element and tag, the filter, an empty sort, the level,
            // the first-child flag and the page width that template selection works with.
            DataContextTag item = new DataContextTag(wordApplication);
            item.Element = dataToTemplateMapping.Element;
            item.ElementCode = dataToTemplateMapping.XsdTag;
            item.Filter = hasChildGroup || this._isGettingHierarchy ? GetFormFilter(dataToTemplateMapping.Element) : GetTableFilter(dataToTemplateMapping.Element);
            item.Sort = new TfsFieldSort();
            item.GroupLevel = groupHiearchyLvl;
            item.FirstChild = this._isFirstChild;
            item.PageWidth = contentControlRepository.PageWidth;
            DataContextTag dataContextTag = item;
            
            try
            {
                this.ApplyDefaultTemplate(dataContextTag, templateRange, contentControlRepository, hasChildGroup || this._isGettingHierarchy);

                // Controls created by the template are read back from the repository cache; when
                // none were created, no indenting or parent linking happens.
                List<BaseContentControl> cachedControls = contentControlRepository.CachedControls();
                if (cachedControls.Count > 0)
                {
                    try
                    {
                        cachedControls.ForEach(cc =>
                        {
                            // Only nested groups, level 2 or more, are indented, and controls
                            // already inside a table are left as they are; an indenting error does
                            // not stop the parent linking.
                            if (dataContextTag.GroupLevel > 1 /* Nested */ && !cc.InsideTable /* Not Already inside table */)
                            {
                                cc.Control.Range.Paragraphs.Indent();
                            }
                        });
                    }
                    catch 
                    {
                    }

                    // Links the controls just created to the data element of this node through
                    // GroupManager.
                    GroupManager.SetParent(cachedControls, contentControlRepository, dataToTemplateMapping.Xelement);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The set input position.
        /// </summary>
        /// <param name="templateRange">
        /// The template Range.
        /// </param>
        /// <param name="document">
        /// The active Document.
        /// </param>
        /// <param name="isExternalDataSource">
        /// The is External Data Source.
        /// </param>
        protected virtual void SetInputPosition(int templateRange, Document document, bool isExternalDataSource)
        {
            // For external data a new paragraph is appended at the end of the document and the
            // selection moves to its start. Otherwise the selection goes two characters past
            // templateRange and a paragraph is inserted there; for example, 100 puts the caret at
            // 102.
            if (isExternalDataSource)
            {
                document.Content.Paragraphs.Add();

                templateRange = document.Paragraphs.Last.Range.Start;
                this.GoToApplicableRange(templateRange);
            }
            else
            {
                this.GoToApplicableRange(templateRange + 2);
                this.InsertParagraph();
            }
        }

        /// <summary>
        /// The go to applicable range.
        /// </summary>
        /// <param name="templateRange">The template Range.</param>
        public void GoToApplicableRange(int templateRange)
        {
            // Collapses the Word selection to a single insertion point; ApplyDefaultTemplate later
            // takes its range from this selection.
            this.WordSmartApplication.Application.Selection.SetRange(templateRange, templateRange);
        }

        /// <summary>
        /// Sets Control's sysrefs to System-Url-Id
        /// </summary>
        /// <param name="control">
        /// The control.
        /// </param>
        /// <param name="xObject">
        /// The x object.
        /// </param>
        /// <param name="connectionInfo">
        /// The connection info.
        /// </param>
        private void SetControlSysRef(BaseContentControl control, XObject xObject, ConnectionInfo connectionInfo, bool enableHierarchy, bool isWritable = false)
        {
            // Adds to the control a sysref built from the data reference the selected project
            // returns for the element, stamped with the sibling changed-date and record type.
            // Nothing is added when there is no reference, no type sibling, or a sysref with the
            // same ProjectPath and ObjectPath already present.
            var id = LoggingHelper.LogOperationStart(this.GetType(), "SetControlSysRef");
            
            DataReference dref = connectionInfo.SelectedTeamProject.GetDataReference(xObject, enableHierarchy);

            // not to enable while ExtractControlValue
            if (dref == null)
            {
                LoggingHelper.LogOperationEnd(this.GetType(), id, "SetControlSysRef");
                return;
            }

            // The default DateTime stays when there is no changed-date sibling, and
            // DateTime.TryParse also leaves DateTime.MinValue when the text does not parse.
            DateTime dateTimeChanged = new DateTime();

            List<XElement> siblingsWithXelement = xObject.Parent.Elements().ToList();

            if (xObject.Parent != null)
            {
                var lastModTimeValue = siblingsWithXelement.FirstOrDefault(elem => 
                    LanguagePack.GetList(MyField.ChangedDate, MyField.SystemChangedDate).Select(x => x.ToLower()).Contains(
                        elem.Name.LocalName.ToLower()));
                
                if (lastModTimeValue != null)
                {
                    DateTime.TryParse(lastModTimeValue.Value, out dateTimeChanged);
                }
            }

            // The sysrefs are copied into a new list, and that list replaces the control's list
            // only when a sysref is actually added.
            List<SysRef> sysrefs = control.MetaInfo.SysRef == null ? new List<SysRef>() : new List<SysRef>(control.MetaInfo.SysRef);

            // The record type is the value of the sibling named like a type field; without such a
            // sibling no sysref is added.
            XElement parentIdNode = siblingsWithXelement.FirstOrDefault(elem =>
                    {
                        var listid = LanguagePack.GetList(MyField.Type, MyField.SystemWorkItemType).Select(x => x.ToLower()).Distinct().ToList();
                        return listid.Contains(elem.Name.LocalName.ToLower());
                    });
             
            if (parentIdNode == null)
            {
                LoggingHelper.LogOperationEnd(this.GetType(), id, "SetControlSysRef");
                return;
            }

            // ObjectPath fills both ObjectPath and XPath, and isWritable chooses the Writable or
            // ReadOnly name as the reference type text.
            SysRef sysRef = new SysRef
            {
                SystemName = dref.SystemName,
                ProjectPath = dref.ProjectPath,
                ObjectPath = dref.ObjectPath,
                Id = dref.Id,
                Name = dref.Name,
                XPath = dref.ObjectPath,
                ReferenceType = isWritable ? EVLENO.Adaptor.ReferenceType.Writable.ToString() : EVLENO.Adaptor.ReferenceType.ReadOnly.ToString(),
                Recordtype = parentIdNode.Value,
                LastModifiedTime = dateTimeChanged
            };

            // to eliminate repeat
            if (sysrefs.ToList().Find(
                obj =>
                        obj.ProjectPath != null && obj.ProjectPath == sysRef.ProjectPath && obj.ObjectPath != null &&
                        obj.ObjectPath == sysRef.ObjectPath) == null)
            {
                sysrefs.Add(sysRef);
                control.MetaInfo.SysRef = sysrefs;
            }

            LoggingHelper.LogOperationEnd(this.GetType(), id, "SetControlSysRef");
        }

        /// <summary>
        /// Inserts the paragraph
        /// </summary>
        protected virtual void InsertParagraph()
        {
            // Inserts a paragraph mark after the selection and then types a paragraph at the
            // selection.
            try
            {
                this.WordSmartApplication.Application.Selection.InsertParagraphAfter();
                this.WordSmartApplication.Application.Selection.TypeParagraph();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Import all works
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="connectionInfo">
        /// The connection info.
        /// </param>
        /// <param name="wordApplication">
        /// The word application.
        /// </param>
        /// <param name="dataSource">
        /// The data source.
        /// </param>
        /// <param name="repository">
        /// The repository.
        /// </param>
        /// <param name="importDataAsFormTemplateMessage">
        /// The import data as form template message.
        /// </param>
        /// <param name="importDataAsFormTemplate">
        /// The import data as form template.
        /// </param>
        /// <param name="isExternalDataSource">
        /// The is external data source.
        /// </param>
        /// <param name="processCancelled">
        /// The process cancelled.
        /// </param>
        public virtual void ImportAllProcess(
            object sender,
            ConnectionInfo connectionInfo,
            IWordApplication wordApplication,
            DataSource dataSource,
            ContentControlRepository repository,
            string importDataAsFormTemplateMessage,
            bool importDataAsFormTemplate,
            bool isExternalDataSource,
            out bool processCancelled,
            bool enableWorkFlow = false)
        {
            // Import entry point for the whole data source: it checks for unmapped groups, derives
            // the form-template flag from that check, and applies templates for the data source's
            // XML to the active document.
            processCancelled = false;

            bool unMapFound;
            this.CheckForAnyUnMappedGroupNodeWithSmartPart(dataSource, repository, out unMapFound);

            // unMapFound receives the smart-part out flag, so applyAsFormTemplate is true unless
            // an unmapped group has a matching quick part.
            bool applyAsFormTemplate = !unMapFound;

            bool applyDefaultTemplate;

            var xDocument = dataSource.XDocument;
            ApplyAllGroupTemplates(xDocument, connectionInfo, dataSource.Schema, dataSource, repository, wordApplication.ActiveDocument, isExternalDataSource, wordApplication, out applyDefaultTemplate, applyAsFormTemplate, enableWorkFlow);
        }

        /// <summary>
        /// Looks for group mappings that are unmapped and have no mapped direct leaf child. Returns
        /// whether one exists, and sets the out flag when such a group's XsdTag has a quick part,
        /// stopping at the first such hit.
        /// </summary>
        public bool CheckForAnyUnMappedGroupNodeWithSmartPart(DataSource dataSource, ContentControlRepository repository, out bool smartPartFound)
        {
            bool nonMappedGroupExists = false;
            smartPartFound = false;

            // has to be a list variable because adding a control to DataSource so will change the collection..which will error
            List<DataToTemplateMapping> mappings = dataSource.DataToTemplateMappings.ToList();
            var unmappedDataToTemplateMappings = mappings.FindAll(dt => dt.IsGroup && !dt.IsMapped);

            foreach (DataToTemplateMapping dtm in unmappedDataToTemplateMappings)
            {
                string xPath = dtm.Xpath;

                // it's not mapped, so now check if it has any leaf Unmapped nodes

                var identityElement = dtm.Xelement;
                // A group counts only if none of its direct leaf children has a mapped mapping
                // with the same absolute XPath; a null element or an element without children is
                // skipped. Example: a group with leaves Title and State, where State is mapped, is
                // not counted.
                bool foundMatch = false;
                if (identityElement != null && identityElement.HasElements)
                {
                    var listAlllefts = identityElement.Elements().ToList().FindAll(xElem => !xElem.HasElements);
                    foreach (var xmlElement in listAlllefts)
                    {
                        string leafNodeXpath = xmlElement.GetAbsoluteXPath();

                        if (mappings.Exists(dt => dt.Xpath == leafNodeXpath && dt.IsMapped))
                        {
                            foundMatch = true;
                            break;
                        }
                    }

                    if (!foundMatch)
                    {
                        nonMappedGroupExists = true;

                        var node = dtm;
                        // The scan stops at the first unmapped group that has a quick part; groups
                        // without one still set the return value, and the scan goes on.
                        if (repository.EvlenoProperty.QuickParts.Exists(qp => qp.XsdTag == node.XsdTag))
                        {
                            smartPartFound = true;
                            break;
                        }
                    }
                }
            }

            return nonMappedGroupExists;
        }

        public virtual void ApplyDefaultTemplate(
            DataContextTag dataContextTag,
            int templateRange,
            ContentControlRepository repository,
            bool isApplyFormTemplate = false)
        {
            // Uses the current selection as the template range: its start and end are copied and
            // the COM selection object is released before a new Range is taken from the active
            // document.
            Selection selection = WordSmartApplication.Application.Selection;

            int selStart = selection.Start;
            int selEnd = selection.End;

            if (System.Runtime.InteropServices.Marshal.IsComObject(selection)) System.Runtime.InteropServices.Marshal.ReleaseComObject(selection);

            dataContextTag.Range = WordSmartApplication.ActiveDocument.Range(selStart, selEnd);
            dataContextTag.Repository = repository;

            // The engine filters all templates by the tag. With the form flag only a template
            // named Form is used, otherwise the first non-null applicable one; when none is found
            // the document is left unchanged.
            IEnumerable<ITemplate<DataContextTag, string>> enumerableTemplates =
                Engine.GetApplicableTemplates(this.AllTemplates, dataContextTag);

            ITemplate<DataContextTag, string> template = isApplyFormTemplate ? enumerableTemplates.ToList().Find(tmpl => tmpl.Name == "Form") : enumerableTemplates.FirstOrDefault(tmpl => tmpl != null);

            if (template != null)
            {
                TemplateContainer templateContainer = new TemplateContainer(template, dataContextTag);

                // The range start is stored on the repository before the template is applied.
                repository.CachedRange = dataContextTag.Range.Start;

                TemplateUtility.ApplyTemplate(templateContainer, WordSmartApplication);
            }
        }

        /// <summary>
        /// Works like ApplyDefaultTemplate without the form choice: it always takes the first
        /// non-null applicable template and builds the container even when none is found.
        /// </summary>
        private void ApplyFormTemplate(
            DataContextTag dataContextTag,
            int templateRange,
            ContentControlRepository repository)
        {
            Selection selection = WordSmartApplication.Application.Selection;

            int selStart = selection.Start;
            int selEnd = selection.End;

            if (System.Runtime.InteropServices.Marshal.IsComObject(selection)) System.Runtime.InteropServices.Marshal.ReleaseComObject(selection);

            dataContextTag.Range = WordSmartApplication.ActiveDocument.Range(selStart, selEnd);
            dataContextTag.Repository = repository;

            IEnumerable<ITemplate<DataContextTag, string>> enumerableTemplates =
                Engine.GetApplicableTemplates(AllTemplates, dataContextTag);

            TemplateContainer templateContainer =
                new TemplateContainer(
                    enumerableTemplates.FirstOrDefault(template => template != null),
                    dataContextTag);

            repository.CachedRange = dataContextTag.Range.Start;

            TemplateUtility.ApplyTemplate(templateContainer, WordSmartApplication);
        }

        #region METHOD4: Extract Work Item Method

        /// <summary>
        /// The update data xml.
        /// </summary>
        /// <param name="repositoryControls">The repository Controls.</param>
        /// <param name="sourceDataXml">The source Data Xml.</param>
        /// <param name="targetDataXml">The target Data Xml.</param>
        /// <param name="repository"> The repository</param>
        /// <param name="sourceXPathCollection">The source XPath Collection.</param>
        /// <param name="targetXPathsCollection">The target XPaths Collection.</param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public bool UpdateDataXml(
            List<BaseContentControl> repositoryControls,
            XDocument sourceDataXml,
            ref XDocument targetDataXml, 
            ContentControlRepository repository, 
            Hashtable sourceXPathCollection,
            ref Hashtable targetXPathsCollection)
        {
            // Merges a source data XML into the target in place. It first prunes target elements
            // that no control XPath refers to, then adds source elements and records each control
            // id's new target XPath. A null target takes the source and its XPath table whole and
            // returns true, and any exception returns false.
            bool status = false;
            Schema schema = repository.EvlenoSchema;
            XmlNamespaceManager namespaceManager = new XmlNamespaceManager(new NameTable());
            Hashtable srcXPathCollection = new Hashtable();

            try
            {
                if (targetDataXml != null && targetDataXml.Root != null)
                {
                    // Registers the target root's namespace under the root's own prefix, so the
                    // XPath queries in ProcessElement resolve element names.
                    string prefix = targetDataXml.Root.GetPrefixOfNamespace(targetDataXml.Root.Name.Namespace);
                    namespaceManager.AddNamespace(prefix ?? string.Empty, targetDataXml.Root.Name.NamespaceName);

                    bool deletedAny = false;
                    this.RemoveDeletedControlsDataElements(repositoryControls, targetXPathsCollection, targetDataXml.Root, ref deletedAny); // Removing Deleted Control Datas
                    status = deletedAny;
                }

                // Any non-empty source makes the result true, even when ProcessElement places
                // nothing.
                if (sourceDataXml != null && sourceDataXml.Root != null)
                {
                    if (targetDataXml == null)
                    {
                        targetDataXml = sourceDataXml;
                        targetXPathsCollection = sourceXPathCollection;
                        return true;
                    }

                    XElement root = sourceDataXml.Root;
                    this.ProcessElement(root, targetDataXml, schema, sourceXPathCollection, repository, namespaceManager, targetXPathsCollection);
                    status = true;
                }
            }
            catch (Exception exe)
            {
                LoggingHelper.LogException(this.GetType(), exe);
                status = false;
            }

            return status;
        }

        /// <summary>
        /// Walks the target top-down and removes every element whose absolute XPath is not a prefix
        /// of any kept path. The kept paths are all values in targetXpathCollection plus the XPaths
        /// of repository controls whose Id is not a key in it. A root with no match stays but loses
        /// all its children.
        /// </summary>
        public void RemoveDeletedControlsDataElements(List<BaseContentControl> repositoryControls, Hashtable targetXpathCollection, XElement xElement, ref bool deletedAny)
        {
            string xPath = xElement.GetAbsoluteXPath();
            var deletedCollection = repositoryControls.FindAll(bcc => !targetXpathCollection.ContainsKey(bcc.Id)).Select(bcc => bcc.XPath);
            var combinedList = targetXpathCollection.Values.Cast<string>().ToList();
            combinedList.AddRange(deletedCollection);

            // Example: with kept path /r/a[1]/x, /r/a[2] is removed whole, while /r/a[1] is kept
            // and its children are checked in turn.
            if (combinedList.Any(tXpath => tXpath.StartsWith(xPath))) 
            {
                // Children are copied with ToList before recursing, because a recursive call can
                // remove a child from its parent.
                foreach (XElement element in xElement.Elements().ToList())
                {
                    this.RemoveDeletedControlsDataElements(repositoryControls, targetXpathCollection, element, ref deletedAny);
                }
            }
            else
            {
                if (xElement.Parent != null)
                {
                    xElement.Remove();
                }
                else
                {
                    xElement.Elements().ToList().ForEach(e => e.Remove());
                }

                deletedAny = true;
            }
        }

        /// <summary>
        ///  Method 2 processElement, keeping existing and appending remaining
        /// </summary>
        /// <param name="sourceXElement"></param>
        /// <param name="targetDataXml"></param>
        /// <param name="schema"></param>
        /// <param name="sourceXPathCollection"></param>
        /// <param name="repository"></param>
        /// <param name="namespaceManager"></param>
        /// <param name="targetXPathsCollection"></param>
        private void ProcessElement(
                                    XElement sourceXElement,
                                    XDocument targetDataXml,
                Schema schema,
                Hashtable sourceXPathCollection, 
                                    ContentControlRepository repository,
                                    XmlNamespaceManager namespaceManager,
                                    Hashtable targetXPathsCollection)
        {
            // Places source elements in the target at the first level that holds leaf data. An
            // element with a leaf child goes under the matching target parent, replacing the node
            // its control points at or being appended; when no parent matches, it goes into a new
            // group at the end of the root. Elements without leaves are descended into. Afterwards
            // every control id whose source XPath lies under the element is recorded with its
            // target XPath.
            bool add = sourceXElement.Elements().Any(e => !e.HasElements);
            XElement sourceParentXml = sourceXElement.Parent;

            if (add &&  sourceParentXml != null)
            {
                XElement parentTargetXElement = this.IterateToParent(schema, targetDataXml.Root, sourceParentXml);

                if (parentTargetXElement != null)
                {
                    string sourceElementXpath = sourceXElement.GetAbsoluteXPath();
                    // Source XPaths under this element, taken from the table that maps control id
                    // to source XPath.
                    List<string> alreadyXpathList = sourceXPathCollection.Values.Cast<string>().Where(xPath => xPath.StartsWith(sourceElementXpath)).ToList();
                    string fromTargetXpath = null;
                    
                    foreach (string sourceXpath in alreadyXpathList)
                    {
                        string xpath = sourceXpath;

                        // Need Xpaths Like Without Index
                        if (sourceXpath.Replace(sourceElementXpath, string.Empty).Count(x => x == '/') <= 1 /*0 or 1*/)
                        {
                            // Reverse lookup of the control id that holds this XPath; the first
                            // key found wins.
                            string controlId = sourceXPathCollection.Keys.OfType<string>().FirstOrDefault(s => (string)sourceXPathCollection[s] == xpath);
                            var baseCAssociated = repository.GetControlById(controlId);
                            string targetControlXpath = baseCAssociated.XPath;
                            // A control whose XPath is None has no data in the target yet, so the
                            // element is appended under the target parent and its new last-child
                            // XPath becomes the base.
                            if (targetControlXpath == None)
                            {
                                parentTargetXElement.Add(sourceXElement);
                                fromTargetXpath = parentTargetXElement.Elements().LastOrDefault().GetAbsoluteXPath();
                                break;
                            }

                            // Coz the XPath of last element is not real parent
                            string lastParentXpath = targetControlXpath.Remove(targetControlXpath.LastIndexOf('/'));
                            if (targetDataXml.Root != null)
                            {
                                // When the target has a node at the control's parent path, the
                                // source element replaces that node and that path becomes the
                                // base.
                                XElement parentXelement = targetDataXml.Root.XPathSelectElement(lastParentXpath, namespaceManager);

                                // Node, but is actually associated as Parent with some other control
                                if (parentXelement != null)
                                {
                                    parentXelement.ReplaceWith(sourceXElement);
                                    fromTargetXpath = lastParentXpath;
                                    break;
                                }

                                // This part is to handle entity in a row
                                parentTargetXElement.Add(sourceXElement);
                                fromTargetXpath = parentTargetXElement.Elements().LastOrDefault().GetAbsoluteXPath();
                                break;
                            }
                        }
                    }

                    foreach (string sourceXpath in alreadyXpathList)
                    {
                        string xpath = sourceXpath;
                        string toBeAddedXpath = xpath.Replace(sourceElementXpath, string.Empty);
                        // Target XPath is the base plus the part of the source XPath below the
                        // element. Example: /r/Item[2]/Title under element /r/Item[2] with base
                        // /r/Item[5] gives /r/Item[5]/Title.
                        string actualTargetXpath = fromTargetXpath + toBeAddedXpath;
                        string controlId =
                            sourceXPathCollection.Keys.OfType<string>().FirstOrDefault(s => (string)sourceXPathCollection[s] == xpath);
                        if (controlId != null)
                        {
                            // Hashtable.Add throws when an id is already recorded, and
                            // UpdateDataXml turns that exception into a false result.
                            targetXPathsCollection.Add(controlId, actualTargetXpath);
                        }
                    }
                }
                else
                {
                    // parent does not exist
                    // then this should be a different table in different area
                    string sourceElementXpath = sourceXElement.GetAbsoluteXPath();
                    // With no matching parent in the target, a new element named like the source
                    // parent is appended to the root and the source element goes inside it, so it
                    // becomes a separate group at the end.
                    List<string> alreadyXpathList = sourceXPathCollection.Values.Cast<string>().Where(xPath => xPath.StartsWith(sourceElementXpath)).ToList();
                    string targetParentsSibling = targetDataXml.Root.GetAbsoluteXPath();

                    if (targetDataXml.Root != null)
                    {
                        targetDataXml.Root.Add(new XElement(sourceParentXml.Name));
                        XElement lastParentElement = targetDataXml.Root.Elements().LastOrDefault();
                        
                        if (lastParentElement != null)
                        {
                            lastParentElement.Add(sourceXElement);
                            targetParentsSibling = lastParentElement.Elements().LastOrDefault().GetAbsoluteXPath();
                        }
                    }

                    foreach (string sourceXpath in alreadyXpathList)
                    {
                        string xpath = sourceXpath;
                        string toBeAddedXpath = xpath.Replace(sourceElementXpath, string.Empty);
                        if (targetDataXml.Root != null)
                        {
                            string actualTargetXpath = targetParentsSibling + toBeAddedXpath;
                            string controlId = sourceXPathCollection.Keys.OfType<string>().FirstOrDefault(s => (string)sourceXPathCollection[s] == xpath);
                            if (controlId != null)
                            {
                                targetXPathsCollection.Add(controlId, actualTargetXpath);
                            }
                        }
                    }
                }
            }
            else
            {
                // An element without leaf children is walked child by child, so placement happens
                // at the first level that holds data.
                foreach (XElement xe in sourceXElement.Elements())
                {
                    this.ProcessElement(xe, targetDataXml, schema, sourceXPathCollection, repository, namespaceManager, targetXPathsCollection);
                }
            }
        }

        /// <summary>
        /// Searches the target depth-first for the element with the same schema element as the
        /// source. It descends only into targets whose schema tag string is a prefix of the
        /// source's, skipping other branches; errors are logged and give null.
        /// </summary>
        private XElement IterateToParent(
            Schema schema,
            XElement targetXElement,
            XElement sourceXElement)
        {
            try
            {
                string sourceXpath = sourceXElement.GetAbsoluteXPath();
                string TargetXpath = targetXElement.GetAbsoluteXPath();

                Element intSource = schema.GetElemetByXpath(sourceXpath);
                Element intTarget = schema.GetElemetByXpath(TargetXpath);

                if (intSource == intTarget)
                {
                    return targetXElement;
                }

                if (intSource.XsdTag.TagString.StartsWith(intTarget.XsdTag.TagString))
                {
                    foreach (var element in targetXElement.Elements())
                    {
                        var returnElem = this.IterateToParent(schema, element, sourceXElement);
                        if (returnElem != null)
                        {
                            return returnElem;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LoggingHelper.LogException(this.GetType(), e);
            }

            return null;
        }

        #endregion

        #region METHOD3: UPDATE DEFINITION
   

        /// <summary>
        /// The update data xml part.
        /// </summary>
        /// <param name="baseContentControls">
        /// The base content controls.
        /// </param>
        /// <param name="sourceDataXml">
        /// The source data xml.
        /// </param>
        /// <param name="targetDataXml">
        /// The target data xml.
        /// </param>
        /// <param name="dataXmlPart">
        /// The data xml part.
        /// </param>
        /// <param name="sourceXPathCollection">
        /// The source x path collection.
        /// </param>
        /// <param name="targetXPathsCollection">
        /// The target x paths collection.
        /// </param>
        /// <param name="contentControlRepository">
        /// The content control repository.
        /// </param>
        /// <param name="recreateXml">
        /// The recreate xml.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public bool UpdateDataXmlPart(
            List<BaseContentControl> baseContentControls, 
            XDocument sourceDataXml,
            XDocument targetDataXml,
            CustomXMLPart dataXmlPart,
            Hashtable sourceXPathCollection,
            Hashtable targetXPathsCollection, 
            ContentControlRepository contentControlRepository,
            out bool recreateXml)
        {
            // Runs the same two phases as UpdateDataXml, but pruning only empties the values of
            // deleted controls' elements, and the merge can ask through recreateXml for the whole
            // XML to be rebuilt. A null target is not replaced by the source here.
            recreateXml = false;
            try
            {
                bool status = false;
                Schema schema = contentControlRepository.EvlenoSchema;
                XmlNamespaceManager namespaceManager = new XmlNamespaceManager(new NameTable());

                try
                {
                    if (targetDataXml != null && targetDataXml.Root != null)
                    {
                        string prefix = targetDataXml.Root.GetPrefixOfNamespace(targetDataXml.Root.Name.Namespace);
                        namespaceManager.AddNamespace(prefix ?? string.Empty, targetDataXml.Root.Name.NamespaceName);

                        bool deletedAny = false;
                        this.RemoveDeletedElements(
                            namespaceManager,
                            contentControlRepository,
                            baseContentControls,
                            targetDataXml,
                            ref deletedAny); // Removing Deleted Control Datas
                        status = deletedAny;
                    }

                    if (sourceDataXml != null && sourceDataXml.Root != null)
                    {
                        XElement root = sourceDataXml.Root;

                        // When ProcessElement sets recreateXml, the target could not be patched in
                        // place and the caller is told to rebuild it; the status is still true.
                        this.ProcessElement(root, targetDataXml, dataXmlPart, schema, sourceXPathCollection, contentControlRepository, namespaceManager, targetXPathsCollection, baseContentControls, sourceDataXml, ref recreateXml);
                        status = true;
                    }
                }
                catch (Exception exe)
                {
                    LoggingHelper.LogException(this.GetType(), exe);
                    status = false;
                }

                return status;
            }
            catch (Exception exc)
            {
                LoggingHelper.LogException(this.GetType(), exc);
            }

            return false;
        }

        private void RemoveDeletedElements(
            List<BaseContentControl> repositoryControls,
            CustomXMLPart dataXmlPart, 
            XElement xElement, 
            ref bool deletedAny)
        {
            // Walks the tree and clears the text of leaf elements whose XPath is not a prefix of
            // any control XPath. Elements with children are always walked further, yet an
            // unmatched one still sets deletedAny.
            try
            {
                string xPath = xElement.GetAbsoluteXPath();

                bool exists = repositoryControls.Any(bcc => bcc.XPath.StartsWith(xPath));

                if (!exists)
                {
                    if (!xElement.Elements().Any())
                    {
                        xElement.Value = string.Empty;
                    }
                    else
                    {
                        exists = true;
                    }

                    deletedAny = true;
                }

                // here we're looking for children nodes, if the parent xpath exists in repository.
                // here we shouldn't process from within.. as it's delete only nodes we're processing.
                if (exists)
                {
                    foreach (XElement element in xElement.Elements())
                    {
                        this.RemoveDeletedElements(repositoryControls, dataXmlPart, element, ref deletedAny);
                    }
                }
            }
            catch (Exception exc)
            {
                LoggingHelper.LogException(this.GetType(), exc);
            }
        }

        private void RemoveDeletedElements(
            XmlNamespaceManager namespaceManager,
            ContentControlRepository contentControlRepository, 
            List<BaseContentControl> repositoryControls,
            XDocument targetDataXml, 
            ref bool deletedAny)
        {
            // For each deleted control the repository lists whose XPath no current control shares,
            // empties the target element at that XPath. deletedAny is reset first and set for
            // every such control even when no element is found, controls with an empty XPath are
            // skipped, and failures are logged per control so the others still go through.
            try
            {
                deletedAny = false;
                foreach (EVLENO.Domain.ContentControl.Xml.ContentControl cc in contentControlRepository.GetDeletedControls())
                {
                    try
                    {
                        string controlXpath = cc.XPath;
                        if (!repositoryControls.Any(bcc => bcc.XPath == controlXpath) && targetDataXml.Root != null)
                        {
                            if (string.IsNullOrEmpty(controlXpath))
                            {
                                continue;
                            }

                            XElement tElement = targetDataXml.XPathSelectElement(controlXpath, namespaceManager);
                            if (tElement != null)
                            {
                                tElement.Value = string.Empty;
                            }

                            deletedAny = true;
                        }
                    }
                    catch (Exception exc)
                    {
                        LoggingHelper.LogException(this.GetType(), exc);
                    }
                }
            }
            catch (Exception exe)
            {
                LoggingHelper.LogException(this.GetType(), exe);
            }
        }

        /// <summary>
        /// Keeping  On Insert - Cut existing Elem and Paste it 1st  and do not consider anymore
        /// </summary>
        /// <param name="sourceXElement">
        /// The source x element.
        /// </param>
        /// <param name="targetDataXml">
        /// The target data xml.
        /// </param>
        /// <param name="targetDataXmlPart">
        /// The target data xml part.
        /// </param>
        /// <param name="schema">
        /// The schema.
        /// </param>
        /// <param name="sourceXPathCollection">
        /// The source x path collection.
        /// </param>
        /// <param name="repository">
        /// The repository.
        /// </param>
        /// <param name="namespaceManager">
        /// The namespace manager.
        /// </param>
        /// <param name="targetXPathsCollection">
        /// The target x paths collection.
        /// </param>
        /// <param name="repositoryControls">
        /// The repository controls.
        /// </param>
        /// <param name="sourceDataXml">
        /// The source data xml.
        /// </param>
        /// <param name="recreateXml">
        /// The recreate xml.
        /// </param>
        private void ProcessElement(
            XElement sourceXElement,
            XDocument targetDataXml,
            CustomXMLPart targetDataXmlPart,
            Schema schema,
            Hashtable sourceXPathCollection,
         ContentControlRepository repository,
         XmlNamespaceManager namespaceManager,
         Hashtable targetXPathsCollection, 
            List<BaseContentControl> repositoryControls,
            XDocument sourceDataXml,
            ref bool recreateXml)
        {
            // UpdateDataXmlPart's variant of ProcessElement. A source element with a leaf child is
            // placed only for a control that has no XPath yet. If another control of the same
            // group already has one, its target node is replaced when that node's first bound leaf
            // belongs to the same hierarchy; otherwise recreateXml is set and processing stops.
            // New work items are appended under the matched parent, and a missing parent becomes a
            // new group at the end of the root.
            try
            {
                bool add = sourceXElement.Elements().Any(e => !e.HasElements);

                XElement sourceParentXml = sourceXElement.Parent;

                if (add && sourceParentXml != null)
                {
                    string sourceElementXpath;
                    List<string> alreadyXpathList = null;
                    string fromTargetXpath = string.Empty;
                    XElement parentTargetXElement = this.IterateToParent(schema, targetDataXml.Root, sourceParentXml);

                    if (parentTargetXElement != null)
                    {
                        sourceElementXpath = sourceXElement.GetAbsoluteXPath();

                        alreadyXpathList = sourceXPathCollection.Values.Cast<string>().Where(xPath => xPath.StartsWith(sourceElementXpath)).ToList();

                        foreach (string sourceXpath in alreadyXpathList)
                        {
                            var sXpath = sourceXpath;
                            // Matches with Contains rather than equality, so a longer stored path
                            // that holds this one can also match; the first key found wins.
                            string controlId = 
                                sourceXPathCollection.Keys.OfType<string>()
                                    .FirstOrDefault(s => ((string)sourceXPathCollection[s]).Contains(sXpath));

                            // The control is found by its Word control ID among
                            // repositoryControls; ids with no such control are skipped.
                            BaseContentControl control = repositoryControls.FirstOrDefault(bcc => bcc.Control != null && bcc.Control.ID == controlId);

                            if (control != null)
                            {
                                string controlGroupId = control.GroupId;
                                // Only controls that are not yet bound, with XPath None, lead to
                                // placement; bound ones are passed over and the loop goes on.
                                if (control.XPath == None)
                                {
                                    BaseContentControl controlAlreadyInXml;

                                    // Reports whether no control of this group has an XPath yet,
                                    // and hands back the first control that does.
                                    var isWorkItemNew = this.IsNewWorkItemNode(repository, controlGroupId, out controlAlreadyInXml);
                                    bool stillExist = false;

                                    if (!isWorkItemNew && controlAlreadyInXml != null)
                                    {
                                        string controlXpath = controlAlreadyInXml.XPath;
                                        // The existing control's XPath is resolved in the target,
                                        // then FindNodeToReplace climbs while the parent also
                                        // holds leaf data.
                                        XElement parentXelement = targetDataXml.XPathSelectElement(controlXpath, namespaceManager);

                                        // Control to Replace
                                        XElement oneNodeTobeReplaced = this.FindNodeToReplace(parentXelement, namespaceManager);

                                        XElement firstLeafNode = null;
                                        // Picks the first direct leaf child of that node that a
                                        // control is bound to by XPath.
                                        foreach (XElement childElem in oneNodeTobeReplaced.Elements())
                                        {
                                            if (!childElem.HasElements)
                                            {
                                                string absoluteXPath = childElem.GetAbsoluteXPath();

                                                if (repositoryControls.Any(cc => cc.XPath == absoluteXPath))
                                                {
                                                    firstLeafNode = childElem;
                                                    break;
                                                }
                                            }
                                        }

                                        if (firstLeafNode != null)
                                        {
                                            string firstLevelLeafXpath = firstLeafNode.GetAbsoluteXPath();

                                            // Certain that it was a leaf node and the appropriate group one is stored, so can eliminate if it can't find.
                                            var firstLevelLeafControl = repositoryControls.FirstOrDefault(bcc => bcc.XPath == firstLevelLeafXpath);

                                            if (firstLevelLeafControl != null)
                                            {
                                                string firstLevelGroupId = firstLevelLeafControl.GroupId;
                                                // If the leaf control's group is not in the existing
                                                // control's parent chain, recreateXml is set and the
                                                // whole walk stops; otherwise the node is replaced
                                                // and its old XPath becomes the base.
                                                stillExist = this.DoesControlStillExistInHeirarchy(
                                                    repositoryControls, firstLevelGroupId, controlAlreadyInXml);

                                                if (!stillExist)
                                                {
                                                    recreateXml = true;
                                                    return;
                                                }
                                                else
                                                {
                                                    fromTargetXpath = oneNodeTobeReplaced.GetAbsoluteXPath();
                                                    oneNodeTobeReplaced.ReplaceWith(sourceXElement);
                                                }
                                            }
                                        }
                                    }

                                    // when the existing element was not replaced, the element is added under its parent
                                    if (stillExist)
                                    {
                                        // stillExist is false whenever no replacement happened,
                                        // including when no bound leaf or leaf control was found,
                                        // and then the source element is appended instead.
                                        break;
                                    }

                                    // Each path that reaches placement leaves the loop, so one
                                    // control at most decides where the element goes.
                                    parentTargetXElement.Add(sourceXElement);
                                    fromTargetXpath = parentTargetXElement.Elements().LastOrDefault().GetAbsoluteXPath();
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        sourceElementXpath = sourceXElement.GetAbsoluteXPath();

                        alreadyXpathList = sourceXPathCollection.Values.Cast<string>().Where(xPath => xPath.StartsWith(sourceElementXpath)).ToList();

                        fromTargetXpath = targetDataXml.Root.GetAbsoluteXPath();
                        if (targetDataXml.Root != null)
                        {
                            // A missing parent is created as a new empty element, named like the
                            // source parent, at the end of the root, and it holds the source
                            // element.
                            targetDataXml.Root.Add(new XElement(sourceParentXml.Name));
                            
                            XElement lastParentElement = targetDataXml.Root.Elements().LastOrDefault();
                            if (lastParentElement != null)
                            {
                                lastParentElement.Add(sourceXElement);
                                fromTargetXpath = lastParentElement.Elements().LastOrDefault().GetAbsoluteXPath();
                            }
                        }
                    }

                    // Ids are recorded only when a base path was set; when no control triggered
                    // placement, this step is skipped.
                    if (!string.IsNullOrEmpty(fromTargetXpath))
                    {
                        foreach (string sourceXpath in alreadyXpathList)
                        {
                            string xpath = sourceXpath;
                            string toBeAddedXpath = xpath.Replace(sourceElementXpath, string.Empty);
                            string actualTargetXpath = fromTargetXpath + toBeAddedXpath;
                            string controlId = sourceXPathCollection.Keys.OfType<string>().FirstOrDefault(s => (string)sourceXPathCollection[s] == xpath);
                            if (controlId != null)
                            {
                                targetXPathsCollection.Add(controlId, actualTargetXpath);
                            }
                        }
                    }
                }
                else
                {
                    foreach (XElement xe in sourceXElement.Elements())
                    {
                        this.ProcessElement(
                            xe, targetDataXml, targetDataXmlPart, schema, sourceXPathCollection, repository,
                            namespaceManager, targetXPathsCollection, repositoryControls, sourceDataXml, ref recreateXml);

                        // Once a child asks for recreation the walk stops, and the remaining
                        // children are left unprocessed.
                        if (recreateXml)
                        {
                            return;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                LoggingHelper.LogException(this.GetType(), exc);
            }
        }

        /// <summary>
        /// Walks up from the given control through ParentId links to bound controls and reports
        /// whether the chain reaches firstLevelGroupId. A top-level control matches only by its own
        /// GroupId, and a missing link gives false. Example: a control with ParentId G2, whose G2
        /// control has ParentId G1, returns true for G1 on the second step.
        /// </summary>
        private bool DoesControlStillExistInHeirarchy(
            List<BaseContentControl> repositoryControls,
            string firstLevelGroupId,
            BaseContentControl alreadyXpathAssignedControl)
        {
            var id = LoggingHelper.LogOperationStart(this.GetType(), "DoesControlStillExistInHeirarchy");
            try
            {
                if (alreadyXpathAssignedControl != null)
                {
                    string parentId = alreadyXpathAssignedControl.ParentId;

                    if (string.IsNullOrEmpty(parentId))
                    {
                        if (alreadyXpathAssignedControl.GroupId != firstLevelGroupId)
                        {
                            return false;
                        }
                    }

                    if (parentId == firstLevelGroupId
                        || (string.IsNullOrEmpty(parentId) && alreadyXpathAssignedControl.GroupId == firstLevelGroupId))
                    {
                        return true;
                    }

                    alreadyXpathAssignedControl =
                        repositoryControls.FirstOrDefault(
                            bcc => bcc.GroupId == parentId && bcc.XPath != None);

                    return this.DoesControlStillExistInHeirarchy(repositoryControls, firstLevelGroupId, alreadyXpathAssignedControl);
                }
            }
            catch (Exception exc)
            {
                LoggingHelper.LogException(this.GetType(), exc);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(this.GetType(), id, "DoesControlStillExistInHeirarchy");
            }

            return false;
        }

        /// <summary>
        /// Climbs while the parent has a leaf child and returns the first element whose parent is
        /// null or has none. Example: in Root/Item/Task, where Item has leaves and Root has none,
        /// starting at Task returns Item.
        /// </summary>
        private XElement FindNodeToReplace(
            XElement xElement,
            XmlNamespaceManager namespaceManager)
        {
            try
            {
                XElement parent = xElement.Parent;

                bool parentExists = parent != null && parent.Elements().Any(e => !e.HasElements);

                if (!parentExists)
                {
                    return xElement;
                }

                XElement returnElement = this.FindNodeToReplace(parent, namespaceManager);
                return returnElement;
            }
            catch (Exception exc)
            {
                LoggingHelper.LogException(this.GetType(), exc);
            }

            return null;
        }

        /// <summary>
        /// The is new work item node.
        /// </summary>
        /// <param name="repository">
        /// The repository.
        /// </param>
        /// <param name="groupId">
        /// The group id.
        /// </param>
        /// <param name="baseContentControl">
        /// The base Content Control.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        private bool IsNewWorkItemNode(ContentControlRepository repository, string groupId, out BaseContentControl baseContentControl)
        {
            // A null repository or an empty group id counts as new with no control. Otherwise the
            // group is new when none of its controls has an XPath other than None, and the first
            // bound control is handed back; an exception also reports new.
            baseContentControl = null;
            if (repository == null || string.IsNullOrEmpty(groupId))
            {
                // New Field has Been added..
                return true;
            }

            try
            {
                // find all control whose group Id is equal to current 
                // if find one, it means already exist so false
                IEnumerable<BaseContentControl> baseContentControls =
                    repository.BaseContentsForGroupId(groupId).Where(bcc => bcc.XPath != None);
                // The query is materialized once, so FirstOrDefault and Any do not run it twice.
                IList<BaseContentControl> allContentControls = baseContentControls as IList<BaseContentControl> ?? baseContentControls.ToList();

                baseContentControl = allContentControls.FirstOrDefault();
                return !allContentControls.Any();
            }
            catch (Exception exc)
            {
                LoggingHelper.LogException(this.GetType(), exc);
            }

            return true;
        }

        #endregion
        
        #region Bullet Member Functions

        /// <summary>
        /// The get data filter list.
        /// </summary>
        /// <param name="xsdElement">
        /// The xsd element.
        /// </param>
        /// <param name="filterList">
        /// The filter list.
        /// </param>
        /// <param name="dataFilterList">
        /// The data filter list.
        /// </param>
        /// <param name="tabularRequired">
        /// The tabular required.
        /// </param>
        /// <returns>
        /// The <see cref="List"/>.
        /// </returns>
        public static List<DataFilter> GetDataFilterList(
            global::EVLENO.XSD.Element xsdElement,
            List<string> filterList,
            List<DataFilter> dataFilterList,
            bool tabularRequired = false)
        {
            // Adds names for qualifying sub-elements to filterList, then appends one DataFilter
            // per name for the first sub-element whose FieldName equals it, ignoring case. Names
            // with no matching sub-element add nothing, and dataFilterList is both filled and
            // returned.
            if (xsdElement.SubElements != null)
            {
                // A sub-element qualifies when it is required (MinOccur 1) and is a leaf or an
                // enum type; with tabularRequired it also qualifies when it repeats (MaxOccur
                // above 1) and has tabular columns. && binds tighter than ||, so tabularRequired
                // gates only the second case.
                List<global::EVLENO.XSD.Element> lElement = xsdElement.SubElements.FindAll(
                                            elem => 
                                    (elem != null && (((elem.SubElements == null || elem.SubElements.Count == 0) || (elem.Type != null && (elem.Type.IsEnum))) && elem.MinOccur == 1)) ||
                                    (elem != null && elem.Type != null && elem.MaxOccur > 1 && !string.IsNullOrEmpty(elem.Type.AppInfoTabularColumns)) && tabularRequired);
                if (lElement.Count > 0)
                {
                    // Name and FieldName are both appended for each qualifying element whose
                    // lower-cased Name is not listed yet, so the second loop can match either; a
                    // name listed twice yields two filters.
                    lElement.Where(item => item != null && !filterList.Contains(item.Name.ToLower())).ToList().ForEach(elem => { filterList.Add(elem.Name); filterList.Add(elem.FieldName); });
                }
            }

            foreach (string filterName in filterList)
            {
                if (xsdElement.SubElements != null)
                {
                    foreach (var subs in xsdElement.SubElements)
                    {
                        if (subs != null && subs.FieldName.ToLower() == filterName.ToLower())
                        {
                            dataFilterList.Add(new DataFilter(subs));
                            break;
                        }
                    }
                }
            }

            return dataFilterList;
        }

        /// <summary>
        /// The get bullet filter.
        /// </summary>
        /// <param name="xsdElement">
        /// The xsd element.
        /// </param>
        /// <returns>
        /// The <see cref="List"/>.
        /// </returns>
        public static List<DataFilter> GetBulletFilter(Element xsdElement = null)
        {
            // Without an element, one DataFilter is built per distinct lower-cased id field name.
            // With an element, those names seed GetDataFilterList, so id fields come first in its
            // result. Errors are logged and give null.
            try
            {
                if (xsdElement == null)
                {
                    List<DataFilter> filterList = new List<DataFilter>();
                    EVLENO.Utility.LanguagePack.GetList(MyField.Id).Select(x => x.ToLower()).Distinct().ToList().ForEach(x => filterList.Add(new DataFilter(x)));
                    return filterList;
                }

                List<DataFilter> dataFilterList = new List<DataFilter>();
                var list = EVLENO.Utility.LanguagePack.GetList(MyField.Id).Select(x => x.ToLower()).Distinct().ToList();
                return GetDataFilterList(xsdElement, list, dataFilterList);
            }
            catch (Exception exc)
            {
                LoggingHelper.LogException(typeof(DataImportBusinessLogic), exc);
            }

            return null;
        }

        #endregion

    }
}
