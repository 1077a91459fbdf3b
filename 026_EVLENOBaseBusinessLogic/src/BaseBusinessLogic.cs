/*
 * Links a Word document's content controls to dynamic templates, to external system references and
 * to the data XML stored in the document. Template lookups go through a PatternIdentifier built
 * from the repository, its EVLENO properties and the active document. Reference queries read each
 * control's SysRef metadata, after first copying references from one control to its reference-less
 * siblings in the same group. The data XML is read from the active document, loaded into an
 * ExtendedXDocument and validated against the schema; its nodes are then selected by XPath, with a
 * namespace manager for the root namespace, to fill dropdowns and rich text controls. Other
 * helpers clear system fields and connection data for documents with no file behind them, add a
 * table row when Tab is pressed in a table's last cell, and export built-in document properties as
 * XML. Two flags stop dropdown filling and system-field clearing from running again on the same
 * instance once they have started.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.XPath;
using Microsoft.Office.Interop.Word;
using SmartOffice.Word.TemplateLibrary;
using SmartWordInterface;
using EVLENO.Adaptor;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.Utility;
using EVLENO.XSD;
using ContentControl = EVLENO.Domain.ContentControl.Xml.ContentControl;
using DocumentProperties = Microsoft.Office.Core.DocumentProperties;
using DocumentProperty = Microsoft.Office.Core.DocumentProperty;

namespace EVLENO.BaseBusinessLogic
{
    public partial class BaseBusinessLogic
    {
        /// <summary>
        /// Callback with no arguments, the type of the ProgressBarUpdateHandler event.
        /// </summary>
        public delegate void UpdateProgress();
        /// <summary>
        /// Callback that receives a child count, the type of the SetProgressBarHandler event.
        /// </summary>
        public delegate void SetProgressbarProperties(int childCount);

        public const string DataHasBeenAdded = "Data has been added by external system. Do you want to import it to the document?";
        /// <summary>
        /// Set on the first call to FillDropDownControls, before any data is read, so later calls
        /// return at once even if that first call found no data XML.
        /// </summary>
        private bool _dropdownFilled;
        /// <summary>
        /// Set by ClearSystemFieldsData only once its checks pass; early exits for a null
        /// repository or document, or a missing attached template, leave it false so a later call
        /// can try again.
        /// </summary>
        private bool _isSystemFieldClear;

        public virtual event SetProgressbarProperties SetProgressBarHandler;
        public virtual event UpdateProgress ProgressBarUpdateHandler;

        /// <summary>
        /// Full path of Word's Normal template, captured in the constructor; stays null when the
        /// instance is built without a Word application.
        /// </summary>
        public string NormalTemplatePath { get; private set; }

        /// <summary>
        /// True when the active document is itself its attached template, that is, when the
        /// attached template's full path equals the document's full path; GetDynamicTemplates uses
        /// it to decide whether templates may be read explicitly.
        /// </summary>
        public virtual bool IsTemplate
        {
            get { return GetAttachTemplatePath() == _wordSmartApplication.ActiveDocument.FullName; }
        }

        /// <summary>
        /// Stores the Word wrapper both in the WordSmartApplication property and in the
        /// _wordSmartApplication field, which different methods here read; a null application is
        /// accepted, and several methods check for it before use.
        /// </summary>
        public BaseBusinessLogic(IWordApplication wordApplication)
        {
            WordSmartApplication = wordApplication;
            _wordSmartApplication = wordApplication;
            if (wordApplication != null)
                NormalTemplatePath = wordApplication.Application.NormalTemplate.FullName;
        }

        /// <summary>
        /// Returns the templates the PatternIdentifier recognises, sorted by name. The identifier
        /// is asked to read explicitly only when readExplicitly is set and the active document is a
        /// Normal or template document, is its own attached template, or is based on a non-smart
        /// template. Returns null when there is no identifier or Word application, or when the
        /// lookup throws, since the exception is logged and swallowed.
        /// </summary>
        public virtual List<DynamicTemplate> GetDynamicTemplates(Schema schema, ContentControlRepository repository, bool readExplicitly = false)
        {
            var identifyPattern = GetPatternIdentifier(schema, repository);
            if (identifyPattern == null || _wordSmartApplication == null)
                return null;

            List<DynamicTemplate> templates = null;

            var isNormal = _wordSmartApplication.IsNormalOrTemplateDocument();
            try
            {
                templates =
                   identifyPattern
                       .GetIdentifiedTemplates(
                           ((isNormal || IsTemplate || repository.IsNonSmartTemplateBasedDocument) && readExplicitly))
                       .ToList().OrderBy(x => x.Name).ToList();
            }
            catch (Exception crs)
            {
                LoggingHelper.LogException(GetType(), crs);
            }
            return templates;
        }

        /// <summary>
        /// Builds a new PatternIdentifier on every call from the repository, the schema, the
        /// repository's EVLENO properties and the current active document; nothing is cached.
        /// </summary>
        public virtual PatternIdentifier GetPatternIdentifier(Schema schema, ContentControlRepository repository)
        {
            var partProperties = GetSmartPartProperties(repository);
            var identifyPattern = new PatternIdentifier(repository, schema, partProperties,
                _wordSmartApplication.ActiveDocument);
            return identifyPattern;
        }

        /// <summary>
        /// Hands back the repository's EvlenoProperty, or null when the repository or the Word
        /// application is missing.
        /// </summary>
        public EVLENOProperties GetSmartPartProperties(ContentControlRepository repository)
        {
            if (repository == null || _wordSmartApplication == null)
                return null;

            var isNormal = _wordSmartApplication.IsNormalOrTemplateDocument();
            if (!isNormal)
            {
                var result = repository.IsNonSmartTemplateBasedDocument;
            }

            return repository.EvlenoProperty;
        }

        /// <summary>
        /// Full path of the template attached to the active document, or an empty string when there
        /// is no application, no active document, or the attached template is not a Word Template
        /// object.
        /// </summary>
        protected virtual string GetAttachTemplatePath()
        {
            if (_wordSmartApplication == null || _wordSmartApplication.ActiveDocument == null) return string.Empty;
            var template = _wordSmartApplication.ActiveDocument.AttachedTemplate as Template;

            return template == null ? String.Empty : template.FullName;
        }

        /// <summary>
        /// Removes every template the pattern identifier manages for this schema and repository.
        /// </summary>
        public virtual void DeleteDynamicTemplate(Schema schema, ContentControlRepository repository)
        {
            var identifyPattern = GetPatternIdentifier(schema, repository);
            identifyPattern.DeleteAllTemplates();
        }

        /// <summary>
        /// Creates a template from the current selection. dr is reset to None before the call, so
        /// the caller sees only the identifier's dialog outcome. When no template is created,
        /// dynamicTemplates is null and null is returned; otherwise dynamicTemplates is the
        /// identifier's template list, read after creation, and groupId comes from the creation
        /// call.
        /// </summary>
        public virtual DynamicTemplate GetDynamicTemplatesBasedOnSelection(bool savePerformed, ref DialogResult dr, Schema schema, ContentControlRepository repository, out List<DynamicTemplate> dynamicTemplates, out string groupId, List<DynamicTemplate> existingTemplates)
        {
            var identifyPattern = GetPatternIdentifier(schema, repository);

            dr = DialogResult.None;
            var template = identifyPattern.CreateTemplateFromSelection(null, savePerformed, out groupId, ref dr, existingTemplates);
            if (template == null)
            {
                dynamicTemplates = null;
                return null;
            }
            var templateList = identifyPattern.GetIdentifiedTemplates();
            dynamicTemplates = templateList;

            return template;
        }

        /// <summary>
        /// Maps a content control to its schema element through its XSD tag; null for a null
        /// control or an empty tag, otherwise whatever the schema lookup returns.
        /// </summary>
        public virtual Element GetElementFromContentControl(BaseContentControl contentControl, Schema schema)
        {
            if (contentControl == null)
                return null;
            var tag = contentControl.XsdTag;
            if (string.IsNullOrEmpty(tag))
                return null;
            return schema.GetElementByXsdTag(tag);
        }

        /// <summary>
        /// Does nothing when either argument is null.
        /// </summary>
        public virtual void RemoveControlFromRepository(Microsoft.Office.Interop.Word.ContentControl contentControl, ContentControlRepository repository)
        {
            if (contentControl == null || repository == null)
                return;

            repository.Remove(contentControl);
        }

        public virtual void SetControlXpath(ContentControlRepository repository)
        {
            repository.SetControlsXPath();
        }

        /// <summary>
        /// The passed list is only checked for null; the repository itself decides which controls
        /// are unavailable and marks them deleted.
        /// </summary>
        public virtual void MarkDocumentContentControlsAsDeleted(IList<Microsoft.Office.Interop.Word.ContentControl> contentControls, ContentControlRepository repository)
        {
            if (contentControls == null)
                return;

            if (repository != null)
                repository.MarkAllUnavalibleControlsAsDeleted();
        }

        /// <summary>
        /// Collects the distinct (project path, system name) pairs and the object paths referenced
        /// by visible controls. The metadata controls used are those whose Id matches a visible
        /// repository control: on refresh, controls inside query blocks are left out but deleted
        /// ones are kept; otherwise deleted controls are left out. Returns null, with a null
        /// objectPathList, when no control matches or when none has a SysRef with a system name.
        /// </summary>
        public virtual IEnumerable<KeyValuePair<string, string>> GetReferencePathList(ContentControlRepository contentControlRepository, out IEnumerable<string> objectPathList, bool IsRefresh = false)
        {
            var evlenoProperty = contentControlRepository.EvlenoProperty;
            List<ContentControl> contentControls = null;

            if (IsRefresh)
            {
                var nonQueryControls = contentControlRepository.BaseContentControls.FindAll(baseCc => !baseCc.IsHiddenField && !baseCc.InsideQueryBlock);
                contentControls = evlenoProperty.ContentControls.FindAll(cC => nonQueryControls.Exists(baseCc => !baseCc.IsHiddenField && baseCc.Id == cC.Id));
            }
            else
            {
                var baseContentControls = contentControlRepository.BaseContentControls.FindAll(baseCc => !baseCc.IsHiddenField && !baseCc.Deleted);
                contentControls = evlenoProperty.ContentControls.FindAll(cC => baseContentControls.Exists(baseCc => baseCc.Id == cC.Id));
            }
            if (contentControls.Count == 0)
            {
                objectPathList = null;
                return null;
            }

            var contentControlsList = contentControls;
            // Before filtering, group members without references of their own get copies of their
            // group's references.
            SetSysRefSameGroupNullControls(contentControlRepository);

            // Keeps controls that are visible, not deleted, and have at least one SysRef with a
            // non-empty SystemName.
            var referenceContentControls = contentControlsList.FindAll(
                cc => !cc.IsHiddenField &&
                    !cc.Deleted &&
                    cc.SysRef != null &&
                    cc.SysRef.ToList().Find(obj => !string.IsNullOrEmpty(obj.SystemName)) != null);

            if (referenceContentControls.Count == 0)
            {
                objectPathList = null;
                return null;
            }

            // Each control adds one pair, taken from its first non-null SysRef, which need not be
            // the one with the system name. The sequence is lazy and is evaluated when the caller
            // enumerates it; Distinct compares pairs by value, so two controls both pointing at
            // project "P" and system "S" yield one pair.
            var resultValues = referenceContentControls.Cast<ContentControl>()
                 .Select(cc => new KeyValuePair<string, string>(
                     cc.SysRef.Find(obj => obj != null).ProjectPath,
                     cc.SysRef.Find(obj => obj != null).SystemName)
                 )
                 .Distinct();

            // Unlike the pairs, object paths come from every SysRef of every control and are
            // turned into a list at once.
            var objectList = referenceContentControls.SelectMany(cc => cc.SysRef.Select(sysref => sysref.ObjectPath))
                .Distinct();
            objectPathList = objectList.ToList();
            return resultValues;
        }

        /// <summary>
        /// Within each GroupId group (a null id forms a group of its own), the first visible
        /// control that has references is the source. Each visible control whose MetaInfo has an
        /// existing but empty SysRef list gets a copy of every source reference. Controls with no
        /// MetaInfo or a null SysRef list are selected but skipped, and a group with no source is
        /// left as is. Once a target has copies it is no longer picked, so repeat calls do not add
        /// to it again.
        /// </summary>
        private static void SetSysRefSameGroupNullControls(ContentControlRepository contentControlRepository)
        {
            var groups = contentControlRepository.BaseContentControls.GroupBy(cc => cc.GroupId);

            foreach (var group in groups)
            {
                var groupControls = group.ToList();

                groupControls = groupControls.FindAll(bcc => !bcc.IsHiddenField);
                var mainControl = groupControls.FirstOrDefault(bcc => bcc.MetaInfo != null && bcc.MetaInfo.SysRef != null && bcc.MetaInfo.SysRef.Count > 0);

                var copyToControls = groupControls.Where(bcc => bcc.MetaInfo == null || bcc.MetaInfo.SysRef == null || bcc.MetaInfo.SysRef.Count == 0);

                foreach (var command in copyToControls)
                {
                    if (command.MetaInfo != null && command.MetaInfo.SysRef != null && mainControl != null)
                        foreach (var metaRef in mainControl.MetaInfo.SysRef)
                        {
                            // Copies the identifying fields into a new SysRef so the target does
                            // not share the source's object; name and paths are set for the target
                            // further down.
                            var metaReference = new SysRef();
                            metaReference.SystemName = metaRef.SystemName;
                            metaReference.Id = metaRef.Id;
                            metaReference.ProjectPath = metaRef.ProjectPath;
                            metaReference.ReferenceType = metaRef.ReferenceType;
                            metaReference.ReferenceType = metaRef.ReferenceType;
                            metaReference.LastModifiedTime = metaRef.LastModifiedTime;

                            string xPath;


                            // A target without its own XPath (empty, or the literal "None") gets
                            // one derived from the source's ObjectPath: everything up to and
                            // including the last "/", then the target's element name, then the
                            // text from the last "[" on. For ObjectPath "/Root/Item/Name[1]" and
                            // element "Title" this gives "/Root/Item/Title[1]".
                            if (string.IsNullOrEmpty(command.XPath) || command.XPath == "None")
                            {
                                var indexOfEndSlash = metaRef.ObjectPath.LastIndexOf("/", StringComparison.Ordinal);

                                var strFirst = metaRef.ObjectPath.Substring(0, indexOfEndSlash + 1);

                                var index = metaRef.ObjectPath.LastIndexOf("[", StringComparison.Ordinal);
                                var strThird = metaRef.ObjectPath.Substring(index);

                                xPath = strFirst + command.ElementName + strThird;
                            }
                            else
                            {
                                xPath = command.XPath;
                            }

                            // Name, ObjectPath and XPath of the copy all point at the target, not
                            // at the source.
                            metaReference.Name = command.ElementName;
                            metaReference.ObjectPath = xPath;
                            metaReference.XPath = xPath;
                            command.MetaInfo.SysRef.Add(metaReference);
                        }

                }
            }
        }

        /// <summary>
        /// Returns the distinct SysRef ids of non-deleted controls that reference projectPath
        /// through a SysRef with a system name. Outside refresh, a non-null dataReferences list
        /// also keeps only controls whose first SysRef id matches a data reference id, ignoring
        /// case. A null or empty wiIds keeps every id; otherwise only ids found in wiIds are
        /// returned, compared exactly.
        /// </summary>
        public virtual IList<string> GetReferenceIDsForProjectPath(string projectPath, ContentControlRepository repository, IList<string> wiIds, List<DataReference> dataReferences, bool isRefresh = false)
        {
            // Works on each control's MetaInfo rather than on the control, so the Deleted flag
            // tested is the metadata's.
            var contentControls =
                repository.BaseContentControls.Select(bcc => bcc.MetaInfo)
                    .ToList()
                    .FindAll(delegate(ContentControl cc)
                    {
                        if (cc.Deleted) return false;
                        return cc.SysRef != null
                               && cc.SysRef.ToList()
                                   .Find(
                                       obj => !string.IsNullOrEmpty(obj.SystemName) && obj.ProjectPath == projectPath) !=
                               null;
                    });
            if (dataReferences != null && !isRefresh)
            {
                contentControls =
                    contentControls.FindAll(
                        cc =>
                            cc.SysRef != null && cc.SysRef.FirstOrDefault() != null &&
                            dataReferences.Exists(
                                dr =>
                                    dr != null && dr.Id.ToLower() ==
                                    cc.SysRef.FirstOrDefault().Id.ToLower()));
            }
            var refIDS = new List<string>();
            foreach (var contentControl in contentControls)
            {
                // All SysRef ids of a matching control are taken, not only the one for
                // projectPath; with wiIds ["7"] and a control holding ids "7" and "9", only "7" is
                // added.
                var sysRefIds = contentControl.SysRef.ToList().Select(sysRef => sysRef.Id);
                if (wiIds == null || wiIds.Count == 0)
                    refIDS.AddRange(sysRefIds);
                else
                {
                    var ids = sysRefIds.Where(wiIds.Contains);
                    refIDS.AddRange(ids);
                }
            }
            return refIDS.Distinct().ToList();
        }

        /// <summary>
        /// Fills the choice lists of dropdowns, and of combo boxes that have an XPath, from the
        /// schema, for controls whose XPath finds no node in the data XML. Runs once per instance:
        /// the flag is set before the data is read, so a missing data XML or root is not retried
        /// later.
        /// </summary>
        public virtual void FillDropDownControls(Schema schema, ContentControlRepository repository)
        {
            if (_dropdownFilled)
                return;

            _dropdownFilled = true;
            var refMetaData = GetDataXml(schema);
            if (refMetaData == null)
                return;
            var xPathNavigator = refMetaData.CreateNavigator();

            var contentControls = repository.BaseContentControls.FindAll(cont => cont is DropdownContentControl || (cont is ComboBoxContentControl && !string.IsNullOrWhiteSpace(cont.XPath)));

            string prefixOfNamespace;
            var namespaceManager = GetNamespaceManager(refMetaData, out prefixOfNamespace);
            if (namespaceManager == null)
                return;

            contentControls.ForEach(control =>
                                           FillDropDownValueForXpath(
                                               control, xPathNavigator, namespaceManager, schema));
        }

        /// <summary>
        /// Clears values that must not carry over into a new document. isSaved is true when
        /// IsDocumentFileExists reports no file for the document. In that case the attached
        /// template must be a Template, and a template path different from the document path marks
        /// the template as changed. Any exception, whether per control or overall, is logged and
        /// swallowed.
        /// </summary>
        public void ClearSystemFieldsData(ContentControlRepository repository, Document document)
        {
            try
            {
                if (_isSystemFieldClear || repository == null || document == null)
                    return;

                var isTemplateChanged = false;
                var isSaved = !WordSmartApplication.IsDocumentFileExists(document);
                if (isSaved)
                {
                    var template = document.AttachedTemplate as Template;
                    if (template == null)
                        return;
                    if (template.FullName != document.FullName)
                        isTemplateChanged = true;
                }
                _isSystemFieldClear = true;
                foreach (var baseContentControl in repository.BaseContentControls)
                {
                    try
                    {
                        // Controls without a schema element, and tabular rich text controls, are
                        // skipped.
                        if (baseContentControl.Element == null || baseContentControl is TabularRichTextContentControl) continue;
                        var isSystemField = baseContentControl.Element.IsSystemField;
                        // A changed template wipes every control's references, so the reset below
                        // then reaches every such control that is a system field or whose
                        // repository does not keep default values.
                        if (isTemplateChanged)
                        {
                            baseContentControl.MetaInfo.SysRef.Clear();
                        }
                        // Only controls still without references are reset: the value is cleared,
                        // the XPath is emptied and the control is marked dirty. When the document
                        // has a file, nothing is reset.
                        if (isSaved)
                        {
                            if (isSystemField || !baseContentControl.Repository.KeepDefaultValues)
                            {
                                if (baseContentControl.MetaInfo.SysRef.Count == 0)
                                {
                                    baseContentControl.ResetValue(false);
                                    baseContentControl.XPath = string.Empty;
                                    baseContentControl.Dirty = true;
                                }
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        LoggingHelper.LogException(GetType(), exception);
                    }
                }
            }

            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
            }
        }

        /// <summary>
        /// For a document with no file behind it whose attached template is a different file,
        /// empties the connection string, the team GUID and the default value fields. Exceptions
        /// are logged and swallowed.
        /// </summary>
        public void ResetConnectionString(ContentControlRepository repository, Document document)
        {
            try
            {
                if (WordSmartApplication == null || document == null || repository == null)
                    return;

                if (!WordSmartApplication.IsDocumentFileExists(document))
                {
                    var template = document.AttachedTemplate as Template;
                    if (template != null && template.FullName != document.FullName && repository.EvlenoProperty != null)
                    {
                        repository.EvlenoProperty.ConnectionString = string.Empty;
                        repository.EvlenoProperty.TeamGuid = string.Empty;
                        repository.DefaultValueFields = null;
                    }
                }
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
            }
        }

        /// <summary>
        /// Reads the data XML part stored under the schema's URI in the active document and loads
        /// it through ValidateDataXml. The validity result is not used: a document that loads but
        /// fails validation is still returned. Null comes back only when the schema, the
        /// application or the stored part is missing, or when loading throws.
        /// </summary>
        public virtual XDocument GetDataXml(Schema schema)
        {
            if (schema == null || WordSmartApplication == null)
                return null;
            XDocument document;
            using (var memoryStream = DocumentUtility.ReadDataXml(WordSmartApplication.ActiveDocument, schema.SchemaUri, schema.SchemaUri))
            {
                if (memoryStream == null)
                    return null;

                ValidateDataXml(memoryStream, schema, out document);
            }
            return document;
        }

        /// <summary>
        /// Loads the stream, detecting the encoding from any byte order mark, wraps the result in
        /// an ExtendedXDocument and validates it against the schema's XmlSchema. Every validation
        /// event, warning or error, sets the result to false without stopping validation. Disposing
        /// the StreamReader also disposes the stream. On any exception the error is logged,
        /// document is null and false is returned.
        /// </summary>
        public virtual bool ValidateDataXml(MemoryStream memoryStream, Schema schema, out XDocument document)
        {
            try
            {
                using (var streamReader = new StreamReader(memoryStream, true))
                {
                    var documentWithoutDeclaration = XDocument.Load(streamReader);
                    document = new ExtendedXDocument(documentWithoutDeclaration);
                }
                var schemas = new XmlSchemaSet();

                schemas.Add(schema.XmlSchema);
                var valid = true;

                document.Validate(schemas, (x, args) =>
                {
                    valid = false;

                });

                return valid;
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
            }
            document = null;
            return false;
        }

        /// <summary>
        /// Maps the root element's namespace to the prefix the root uses for it, or to the empty
        /// prefix when it is the default namespace; prefixOfNamespace returns that prefix. Returns
        /// null, with an empty prefix, when the document has no root. Only this one namespace is
        /// registered.
        /// </summary>
        protected virtual XmlNamespaceManager GetNamespaceManager(XDocument xDocument, out string prefixOfNamespace)
        {
            var namespaceManager = new XmlNamespaceManager(new NameTable());
            prefixOfNamespace = string.Empty;
            if (xDocument.Root == null)
                return null;
            var ns = xDocument.Root.Name.Namespace;
            prefixOfNamespace = xDocument.Root.GetPrefixOfNamespace(xDocument.Root.Name.Namespace) ?? string.Empty;
            namespaceManager.AddNamespace(prefixOfNamespace, ns.NamespaceName);
            return namespaceManager;
        }

        /// <summary>
        /// Selects the node at the control's XPath in the data XML. Only when no node exists are
        /// the choices filled from the schema element for that XPath, and a control still showing
        /// placeholder text is then reset. Any exception, such as one from an invalid XPath, is
        /// swallowed, so the remaining controls are still processed.
        /// </summary>
        protected virtual void FillDropDownValueForXpath(BaseContentControl baseContentControl, XPathNavigator xPathNavigator,
            XmlNamespaceManager namespaceManager, Schema schema)
        {
            try
            {
                var node = xPathNavigator.SelectSingleNode(baseContentControl.XPath, namespaceManager);
                if (node == null)
                {
                    var element = schema.GetElementByXpathNew(baseContentControl.XPath, false);
                    baseContentControl.FillDropDownValues(element);
                    if (baseContentControl.Control.ShowingPlaceholderText)
                        baseContentControl.ResetValue(false);
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Copies data XML values into rich text controls that have an XPath. Unlike
        /// FillDropDownControls it has no run-once guard; it returns early when there is no data
        /// XML or no root.
        /// </summary>
        public virtual void ResetRichtextValues(Schema schema, ContentControlRepository repository)
        {
            var refMetaData = GetDataXml(schema);
            if (refMetaData == null)
                return;
            var xPathNavigator = refMetaData.CreateNavigator();

            var contentControls = repository.BaseContentControls.FindAll(cont => cont is RichTextContentControl && !string.IsNullOrWhiteSpace(cont.XPath));

            string prefixOfNamespace;
            var namespaceManager = GetNamespaceManager(refMetaData, out prefixOfNamespace);
            if (namespaceManager == null)
                return;

            contentControls.ForEach(control =>
                                                                   SetValueInRichTextFromXpath(control, xPathNavigator, namespaceManager));
        }

        /// <summary>
        /// Sets a rich text control's value to the text of the node its XPath selects; for an
        /// element this is the joined text of all its descendants. If no node is found or the
        /// control is not rich text, nothing is set, and exceptions are swallowed.
        /// </summary>
        protected virtual void SetValueInRichTextFromXpath(BaseContentControl control, XPathNavigator xPathNavigator, XmlNamespaceManager namespaceManager)
        {
            try
            {
                var node = xPathNavigator.SelectSingleNode(control.XPath, namespaceManager);
                if (node != null)
                {
                    var obj = control as RichTextContentControl;
                    if (obj != null) obj.SetControlValue(node.Value, false);
                }
            }
            catch { }
        }

        /// <summary>
        /// Entry point for the Tab key in a table: any exception from row creation is logged and
        /// swallowed rather than passed to the caller.
        /// </summary>
        public void CreateTableRowOnTabPress(Range range, ContentControlRepository repository, List<DynamicTemplate> dynamicTemplates)
        {
            try
            {
                RowCreationProcess(range, repository, dynamicTemplates);
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(typeof(DocumentUtility), exception);
            }
        }

        /// <summary>
        /// Adds a row below the current row when the range is in the table's last cell and that row
        /// holds content controls. If a repeated dynamic template exists for the group of the row's
        /// first control, the selection is moved past the row and the template is applied.
        /// Otherwise DocumentUtility prepares the row, the selection moves past it and the
        /// clipboard content is pasted. Only the paste path releases the selection and logs the end
        /// of the operation.
        /// </summary>
        private void RowCreationProcess(Range range, ContentControlRepository repository, List<DynamicTemplate> dynamicTemplates)
        {
            var tickCount =
                LoggingHelper.LogOperationStart(typeof(DocumentUtility), "CreateTableRowOnTabPress");

            if (!DocumentUtility.IsTableLastCell(range))
            {
                return;
            }

            var rows = range.Rows;
            if (rows.Count == 0)
            {
                return;
            }
            // Word's Rows collection is 1-based, so this is the first row the range touches; its
            // bounds are read before the rows collection is released.
            var rowRange = rows[1].Range;
            var start = rowRange.Start;
            var end = rowRange.End;
            // oldEnd keeps the row's original end offset, which both paths use to move the
            // selection below the row.
            var oldEnd = end;

            var application = range.Application;
            if (Marshal.IsComObject(rows)) Marshal.ReleaseComObject(rows);

            var rangeControls = repository.GetRangeContentControls(rowRange);
            if (rangeControls.Count == 0)
            {
                return;
            }
            var firstControl = rangeControls.FirstOrDefault();
            var selection = application.Selection;
            selection.SetRange(start, end);
            // The template lookup needs a non-empty group tag and a template marked Repeated whose
            // group XSD tag equals it; a match replaces the normal path below.
            if (dynamicTemplates != null && firstControl != null && dynamicTemplates.Count > 0)
            {
                var groupTag = GetGroupTag(firstControl.Element);
                var template = dynamicTemplates.Find(obj => !string.IsNullOrEmpty(groupTag) && obj.GoupXsdTag == groupTag && obj.Repeated);
                if (template != null)
                {
                    DocumentUtility.SelectionMoveDown(selection, oldEnd, false);
                    template.Apply();
                    return;
                }

            }

            DocumentUtility.NormalProcessForRowCreation(rowRange, selection, start, end);
            DocumentUtility.SelectionMoveDown(selection, oldEnd, false);

            selection.Paste();
            if (Marshal.IsComObject(selection)) Marshal.ReleaseComObject(selection);

            LoggingHelper.LogOperationEnd(typeof(DocumentUtility), tickCount,
                "CreateTableRowOnTabPress");
        }

        /// <summary>
        /// Returns the group part of the element's XSD tag, or an empty string when there is none,
        /// so callers can compare it without a null check.
        /// </summary>
        public static string GetGroupTag(Element element)
        {
            var tag = new XsdTag(element);
            if (!String.IsNullOrEmpty(tag.GroupTag))
            {
                return tag.GroupTag;
            }
            return string.Empty;
        }

        /// <summary>
        /// Clears the contents of every query block control in the repository.
        /// </summary>
        public static void ResetAllQueryBlocks(ContentControlRepository contentControlRepository)
        {
            contentControlRepository.QueryBlockControls.ForEach(querBlc => querBlc.ClearContents());
        }

        /// <summary>
        /// True only when the list is non-empty and every template, and recursively every non-empty
        /// child list, has quick-part WordML. Empty child lists are not checked, so a leaf template
        /// does not fail for having no children; a parent with WordML whose only child lacks it
        /// gives false.
        /// </summary>
        public static bool WordMlExists(List<DynamicTemplate> dynamicTemplates)
        {
            if (dynamicTemplates == null || dynamicTemplates.Count == 0)
                return false;
            var result = dynamicTemplates.All(temp => !string.IsNullOrEmpty(temp.QuickPart.WordMl));
            if (result)
            {
                foreach (var dynamicTemplate in dynamicTemplates)
                {
                    if (dynamicTemplate.Templates.Count != 0)
                        result = WordMlExists(dynamicTemplate.Templates);
                    if (!result)
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Exports every built-in property into a DocumentProperties XML document and into
        /// collection, keyed by the original property name. Element names drop spaces and
        /// parentheses, so "Last save time" becomes "Lastsavetime". A value that cannot be read
        /// becomes an empty string. Both results are null when the properties cannot be cast.
        /// </summary>
        public static XDocument GetDocumentProperties(Document document, ref Dictionary<string, string> collection)
        {
            var documentProperties = document.BuiltInDocumentProperties as DocumentProperties;
            if (documentProperties == null)
            {
                collection = null;
                return null;
            }
            collection = new Dictionary<string, string>();
            var xdoc = new XDocument();
            var rootElement = new XElement("DocumentProperties");
            xdoc.Add(rootElement);
            foreach (DocumentProperty property in documentProperties)
            {
                dynamic pValue = string.Empty;
                var name = property.Name;
                XElement xElement;
                string value;

                try
                {
                    try
                    {
                        pValue = property.Value;
                    }
                    catch
                    {
                        pValue = null;
                    }
                    // Both date properties are written as UTC in the form yyyy-MM-ddTHH:mm:ss.fff.
                    // If the conversion throws, the catch below keeps the value as read, and a
                    // null value ends up as an empty string.
                    if (name == "Last save time")
                    {
                        dynamic dynamic = Convert.ToDateTime(Convert.ToString(pValue));
                        DateTime time = dynamic;
                        var universalTime = time.ToUniversalTime();
                        pValue = universalTime.ToString("yyyy-MM-ddTHH:mm:ss.fff");
                    }

                    if (name == "Creation date")
                    {
                        var dateValue = Convert.ToDateTime(Convert.ToString(pValue));
                        dynamic dynamic = dateValue;
                        DateTime time = dynamic;
                        var univDate = time.ToUniversalTime();
                        pValue = univDate.ToString("yyyy-MM-ddTHH:mm:ss.fff");
                    }
                }
                catch
                { }
                // The element is built outside the try, so a property name that is not a valid XML
                // name after cleaning throws out of the method.
                xElement = new XElement(name.Trim().Replace(" ", "").Replace("(", "").Replace(")", ""));
                if (pValue == null)
                    pValue = string.Empty;
                value = pValue.ToString();

                xElement.Value = value;
                rootElement.Add(xElement);
                collection.Add(name, value);
            }
            return xdoc;
        }

        /// <summary>
        /// Builds the same XML and dictionary as GetDocumentProperties, but with the values a save
        /// is about to write: the last save time becomes the current time in UTC, an empty creation
        /// date becomes now, and the revision number in the XML goes up by one when a last save
        /// time was read.
        /// </summary>
        public static XDocument SetDocumentProperties(Document document, ref Dictionary<string, string> collection)
        {
            DateTime? lastSaveTime = null;
            XElement reviewNumberNode = null;
            var documentProperties = document.BuiltInDocumentProperties as DocumentProperties;
            if (documentProperties == null)
            {
                collection = null;
                return null;
            }
            collection = new Dictionary<string, string>();
            var xdoc = new XDocument();
            var rootElement = new XElement("DocumentProperties");
            xdoc.Add(rootElement);
            foreach (DocumentProperty property in documentProperties)
            {
                dynamic pValue = string.Empty;
                var name = property.Name;
                XElement xElement;
                string value;

                try
                {
                    try
                    {
                        pValue = property.Value;
                    }
                    catch
                    {
                        pValue = null;
                    }
                    if (name == "Last save time")
                    {
                        // Keeps the stored last save time. If the value is null, the field stays
                        // unset; if it is not a DateTime, the dynamic assignment throws into the
                        // catch and the field stays unset. In both cases the revision number is
                        // not changed.
                        lastSaveTime = pValue;
                        dynamic dynamic2 = DateTime.Now;
                        DateTime time1 = dynamic2;
                        var universalTime = time1.ToUniversalTime();
                        pValue = universalTime.ToString("yyyy-MM-ddTHH:mm:ss.fff");
                    }

                    if (name == "Creation date")
                    {
                        var stringValue = Convert.ToString(pValue);
                        dynamic dynamic = !string.IsNullOrEmpty(stringValue) ? Convert.ToDateTime(stringValue) : DateTime.Now;
                        DateTime time = dynamic;
                        var univDate = time.ToUniversalTime();
                        pValue = univDate.ToString("yyyy-MM-ddTHH:mm:ss.fff");
                    }
                }
                catch
                { }
                xElement = new XElement(name.Trim().Replace(" ", "").Replace("(", "").Replace(")", ""));
                if (pValue == null)
                    pValue = string.Empty;
                value = pValue.ToString();
                xElement.Value = value;
                // Remembers the revision number element, matched on the cleaned name ignoring
                // case, for the increment after the loop.
                if (xElement.Name.LocalName.ToLower() == "revisionnumber")
                    reviewNumberNode = xElement;

                rootElement.Add(xElement);
                collection.Add(name, value);
            }
            if (!lastSaveTime.HasValue)
                return xdoc;
            if (reviewNumberNode == null)
                return xdoc;
            // The increment changes only the XML: with a stored value "4" the element becomes 5
            // while collection keeps "4". A non-numeric value makes int.Parse throw out of the
            // method.
            var intreviewNumber = (int.Parse(reviewNumberNode.Value)) + 1;
            reviewNumberNode.SetValue(intreviewNumber);
            return xdoc;
        }
    }
}
