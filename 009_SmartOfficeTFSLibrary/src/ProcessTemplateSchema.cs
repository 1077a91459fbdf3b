/*
 * Builds an XML Schema (XSD) from a process template's work item type definitions and hands it out
 * wrapped in a Schema object. GetSchema takes a lock and calls GetXmlSchema, which loads the
 * definitions and creates a schema whose single Root element holds an xs:all with one optional
 * "<Type>Group" wrapper element per work item type. Each type gets a named complex type whose
 * sequence has one element per field shown on its form, typed by built-in or generated simple
 * types that carry app info markers. Shared simple types, and the WorkItemGroup group used for
 * nesting work items, are added after all types exist. While building, the definition documents
 * themselves are changed by injecting attachment, link and outcome fields, and a schema built with
 * both flags on is cached on the process template.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using EVLENO.Utility;
using EVLENO.XSD;

namespace SmartOffice.TFSLibrary
{
    /// <summary>
    /// Holds per-instance build state (_xmlSchema, _workItemDefinitions, TargetNamespace), so one
    /// instance builds its schema at most once; building and reading are serialized by locking on
    /// the instance itself.
    /// </summary>
    public class ProcessTemplateSchema
    {
        #region Private Members

        /// <summary>
        /// Source of the work item definitions, the target namespace and the test case type name,
        /// and also the slot where the full-flag schema is cached for other builders.
        /// </summary>
        private readonly ProcessTemplate _processTemplate;

        private static DirectoryInfo _directoryInfo;
        /// <summary>
        /// Per-instance result; once set, GetXmlSchema returns it unchanged on every later call.
        /// </summary>
        private XmlSchema _xmlSchema;
        /// <summary>
        /// Loaded on the first build; GetFieldDisplayName also reads it to detect field names that
        /// equal a work item type name.
        /// </summary>
        private List<WorkItemDefinition> _workItemDefinitions;

        /// <summary>
        /// Kept lower case; compared with the lower-cased refname so the history field is always
        /// marked read-only.
        /// </summary>
        private const string History = "system.history";

        //Name spaces

        internal const string Prefix = "ns";
        /// <summary>
        /// Namespace of the built-in XSD types; used as the base of generated simple types and as
        /// the fallback type namespace when a field gets no custom type.
        /// </summary>
        internal const string W3CSchemaNamespace = "http://www.w3.org/2001/XMLSchema";
        /// <summary>
        /// Suffix of each wrapper element under Root, so a type "Bug" gets a "BugGroup" element;
        /// also the element name of the UI group built in CreateUIControlNode.
        /// </summary>
        internal const string Group = "Group";
        internal const string XsiPrefix = "xsi";
        internal const string SchemaLocationAttribute = "schemaLocation";
        internal const string XmlInstanceURI = "http://www.w3.org/2001/XMLSchema-instance";
        /// <summary>
        /// Name of the only top-level element; its content model is the xs:all filled in per work
        /// item type.
        /// </summary>
        internal const string RootElementName = "Root";

        //SimpleTypes
        private const string StringNotEmpty = "StringNotEmpty";
        /// <summary>
        /// Name of the shared single-value HTML simple type, also the base type and name suffix of
        /// the per-field tabular HTML types.
        /// </summary>
        private const string StringHtml = "StringHtml";

        /// <summary>
        /// Names of the shared annotated string types that field elements refer to by qualified
        /// name; each is created once in CreateCommonField.
        /// </summary>
        private const string SystemUser = "SystemUser";
        private const string SystemState = "SystemState";
        private const string SystemReason = "SystemReason";

        // Well known app info tags

        public const string SystemUsersAppInfo = "System.Users";
        /// <summary>
        /// App info texts written into the shared simple types so consumers can recognise what
        /// values the type stands for.
        /// </summary>
        public const string SystemStatesAppInfo = "System.States";
        public const string SystemReasonsAppInfo = "System.Reasons";

        /// <summary>
        /// Used both as the app info of the SystemAreaPath type and as the exact refname that
        /// selects that type in MakeNormalFields.
        /// </summary>
        public const string SystemAreaAppInfo = "System.AreaPath";
        private const string SystemIterationPath = "SystemIterationPath";
        private const string SystemAreaPath = "SystemAreaPath";

        /// <summary>
        /// Like SystemAreaAppInfo: both the app info of SystemIterationPath and the refname that
        /// selects it.
        /// </summary>
        public const string SystemIterationAppInfo = "System.IterationPath";

        /// <summary>
        /// Name of the xs:group listing every work item complex type; each complex type references
        /// it to allow nested work items.
        /// </summary>
        private const string WorkitemGroup = "WorkItemGroup";

        /// <summary>
        /// maxOccurs value for repeating wrapper content, group members and multi-valued HTML
        /// fields.
        /// </summary>
        private const string Unbounded = "unbounded";

        /// <summary>
        /// Exact refname that maps to the TCM_AutomationStatus type when workflow is on; also that
        /// type's app info.
        /// </summary>
        private const string TcsAutomationStatusAppInfo = "Microsoft.VSTS.TCM.AutomationStatus";
        private const string TcsAutomationStatus = "TCM_AutomationStatus";

        /// <summary>
        /// Lower case on purpose: it is compared only against ToLower() of refnames.
        /// </summary>
        private const string ChangedBy = "system.changedby";
        /// <summary>
        /// Prefix tested with StartsWith on refnames to pick user, state and reason types.
        /// </summary>
        private const string SystemConst = "System";
        /// <summary>
        /// Compared exactly in the form-control filter and lower-cased in the read-only rule.
        /// </summary>
        private const string SystemTags = "System.Tags";
        #endregion

        /// <summary>
        /// Only stores the inputs; no work is done until GetSchema is called.
        /// </summary>
        public ProcessTemplateSchema(ProcessTemplate processTemplate, bool enableHierarchy, bool enableWorkflow)
        {
            _processTemplate = processTemplate;
            this.EnableHierarchy = enableHierarchy;
            this.EnableWorkflow = enableWorkflow;
        }

        /// <summary>
        /// Both flags on is the only combination whose result is cached on, and read back from, the
        /// process template.
        /// </summary>
        public ProcessTemplateSchema(ProcessTemplate processTemplate)
            : this(processTemplate, true, true)
        {
        }

        /// <summary>
        /// When true, the WorkItemGroup group is created and a reference to it ends every complex
        /// type's sequence.
        /// </summary>
        public bool EnableHierarchy { get; private set; }

        /// <summary>
        /// When true, the state, reason and automation status types are created and WHEN-based
        /// value lists produce per-field simple types.
        /// </summary>
        public bool EnableWorkflow { get; private set; }

        /// <summary>
        /// Set during the build from the template namespace after normalisation through Uri; every
        /// qualified name in the schema uses this value.
        /// </summary>
        public string TargetNamespace { get; private set; }

        /// <summary>
        /// Provide the XmlSchema for the Project
        /// </summary>
        /// <returns></returns>
        private XmlSchema GetXmlSchema()
        {
            // With no template there is nothing to build; GetSchema then returns null as well.
            if (_processTemplate == null)
            {
                // Project is null
                return null;
            }

            // The finished schema is cached on the process template only in its full form (hierarchy
            // and workflow on); a builder with other flags builds its own.
            if (_processTemplate.XmlSchema != null && this.EnableHierarchy && this.EnableWorkflow)
            {
                // This shortcut skips both the lock and the per-instance cache.
                return _processTemplate.XmlSchema;
            }

            // GetSchema already holds this lock; Monitor locks are re-entrant, so the nested lock
            // on the same thread does not block, and two threads cannot both append to the same
            // schema.
            lock (this)
            {
                // A builder with any flag off reuses its own earlier result here, since only the
                // full form is stored on the template.
                if (this._xmlSchema != null)
                {
                    return this._xmlSchema;
                }
                else
                {
                    // Definitions are fetched only when a build is actually needed.
                    _workItemDefinitions = _processTemplate.GetWorkItemDefinitions();
                }

                // _xmlSchema is still null on this path, so a later call tries the whole build
                // again.
                if (_workItemDefinitions == null)
                {
                    // WorkitemDefinitions not found
                    return null;
                }

                this.TargetNamespace = _processTemplate.Namespace;

                // Same retry behaviour as a missing definition list: nothing has been cached yet.
                if (this.TargetNamespace == null)
                {
                    // TargetNamespace is null
                    return null;
                }

                // Ensure that the path is absolute
                Uri uri = new Uri(this.TargetNamespace);
                // A relative or malformed namespace makes the Uri constructor throw, and nothing
                // in this method or GetSchema catches it; AbsoluteUri can also differ in form from
                // the raw text, so the normalised value is what gets used everywhere.
                this.TargetNamespace = uri.AbsoluteUri;

                // Filled by CreateSchemaObject; each work item type then adds its wrapper element
                // to it.
                XmlSchemaAll all;

                // Create the blank schema
                _xmlSchema = this.CreateSchemaObject(this.TargetNamespace, out all);

                // Every complex type created so far; used to skip duplicate type names and later
                // to list the members of WorkItemGroup.
                List<XmlSchemaComplexType> complexTypes = new List<XmlSchemaComplexType>();

                foreach (var workItemDefinition in _workItemDefinitions)
                {
                    // Each definition document is also modified in place (dummy fields and
                    // controls); a failure inside one type is logged there and the loop goes on
                    // with the next.
                    this.CreateComplexTypeForWorkIetmType(workItemDefinition.DefinationXml, this._xmlSchema, all, complexTypes, this.EnableHierarchy, this.EnableWorkflow);
                }

                // Runs after the loop so WorkItemGroup can list every complex type created above.
                this.CreateCommonField(this.EnableHierarchy, this.EnableWorkflow, this._xmlSchema, complexTypes);

                // Mirrors the check at the top: only a full-flag schema is shared through the
                // template.
                if (this.EnableHierarchy && this.EnableWorkflow)
                    _processTemplate.XmlSchema = this._xmlSchema;

                return this._xmlSchema;
            }
        }

        /// <summary>
        /// Provide the Name, Image and Xmlschema for the Project
        /// </summary>
        /// <returns></returns>
        public Schema GetSchema()
        {
            lock (this)
            {
                // May return a cached schema from the template or this instance, or null when the
                // template, definitions or namespace are missing.
                XmlSchema process = GetXmlSchema();
                if (process != null)
                {
                    try
                    {
                        XmlSchemaSet schemaSet = new XmlSchemaSet();
                        schemaSet.Add(process);
                        // Compiling only checks that references resolve and the schema is valid; a
                        // failure throws and is logged below.
                        schemaSet.Compile();

                        LoggingHelper.Log(typeof(ProcessTemplateSchema), "Schema Compiled");
                    }
                    catch (Exception exc)
                    {
                        // Schema is not properly formatted i.e. schema is not valid because of some reason. Log the exception.
                        LoggingHelper.LogException(typeof(ProcessTemplateSchema), exc);
                    }

                    // The schema is returned whether or not compilation succeeded.
                    return new Schema(process);
                }

                return null;
            }
        }

        #region Create Schema

        /// <summary>
        /// Creates an empty schema with the target namespace and a Root element whose anonymous
        /// type is an xs:all; the xs:all is handed back through the out parameter so callers can
        /// add one optional child per work item type.
        /// </summary>
        private XmlSchema CreateSchemaObject(string targetNameSpace, out XmlSchemaAll all)
        {
            // Create the schema
            XmlSchema xs = new XmlSchema() { TargetNamespace = targetNameSpace };

            // Binds the ns prefix so that names in the target namespace serialise as ns:Name.
            xs.Namespaces.Add(ProcessTemplateSchema.Prefix, targetNameSpace);

            XmlSchemaElement rootElem = new XmlSchemaElement() { Name = ProcessTemplateSchema.RootElementName };

            rootElem.Namespaces.Add(ProcessTemplateSchema.Prefix, targetNameSpace);

            XmlSchemaComplexType rootCt = new XmlSchemaComplexType();
            all = new XmlSchemaAll();

            rootCt.Particle = all;
            rootElem.SchemaType = rootCt;

            xs.Items.Add(rootElem);

            return xs;
        }

        /// <summary>
        /// Adds one work item type to the schema: reads and cleans its name, skips it if a type of
        /// that name exists, adds an optional "&lt;Name&gt;Group" wrapper to Root holding one or
        /// more &lt;Name&gt; elements, and builds the named complex type whose sequence holds one
        /// element per form field. Each field is routed to MakeNormalFields or
        /// MakeEnumerationFields. Any exception is logged and stops only this type, leaving
        /// whatever was added so far in the schema and in complexTypes.
        /// </summary>
        private void CreateComplexTypeForWorkIetmType(XmlDocument doc, XmlSchema outputSchema, XmlSchemaAll all, List<XmlSchemaComplexType> complexTypes, bool supportHierarchySchema, bool enableWorkFlow = true)
        {
            // The matching end call sits after the catch, so it runs after normal completion or a
            // caught exception; the early returns inside the try leave without reaching it.
            long operationTimeStart = LoggingHelper.LogOperationStart(typeof(TfsHepler), "CreateComplexTypeForWorkIetmType");

            try
            {
                XmlElement documentElement = doc.DocumentElement;
                // A document with no root element adds nothing to the schema.
                if (documentElement != null)
                {
                    // Get the workitem type node
                    XmlNode workitemTypeNode = documentElement.SelectSingleNode("//WORKITEMTYPE/@name");

                    if (workitemTypeNode == null)
                    {
                        // Could not get to the name attribute
                        return;
                    }

                    // Get the complex type name
                    string strCtName = XmlUtility.RemoveIllegalCharacters(workitemTypeNode.Value);

                    LoggingHelper.LogDebug(typeof(TfsHepler), strCtName);

                    // The first definition with a given cleaned name wins; a later one with the
                    // same name is skipped entirely, including its field injection.
                    if (complexTypes.Exists(ct => ct.Name == strCtName))
                    {
                        // A complextype with the given name already exists
                        return;
                    }

                    // Read before the field loop; decides whether a ChangedBy field with no form
                    // control is still included.
                    var haveToAddChangedBy = this.HaveToAddChangedBy(documentElement);

                    // create the complex type for the wit
                    var witComplexType = new XmlSchemaComplexType();
                    witComplexType.Name = strCtName;

                    witComplexType.Namespaces.Add(Prefix, outputSchema.TargetNamespace);

                    // Registered before any fields are processed, so the type is listed in
                    // WorkItemGroup even if a later step throws.
                    complexTypes.Add(witComplexType);

                    // Add the element for the wit in the target namespace
                    var witElement = new XmlSchemaElement { Name = strCtName + Group, MinOccurs = 0 };
                    all.Items.Add(witElement);

                    var witGroupElementComplexType = new XmlSchemaComplexType();
                    witGroupElementComplexType.Namespaces.Add(Prefix, outputSchema.TargetNamespace);

                    // create the sequence for the group
                    XmlSchemaSequence witGroupSequence = new XmlSchemaSequence { MinOccurs = 1, MaxOccursString = Unbounded };
                    witGroupElementComplexType.Particle = witGroupSequence;

                    // set the group element complextype
                    witElement.SchemaType = witGroupElementComplexType;

                    // create the element for individual workitem
                    var witGroupElement = new XmlSchemaElement { Name = strCtName, SchemaTypeName = new XmlQualifiedName(strCtName, outputSchema.TargetNamespace) };

                    witGroupSequence.Items.Add(witGroupElement);

                    // The annotation is built from the name attribute node, so its app info holds
                    // the raw type name before cleaning.
                    witComplexType.Annotation = this.GetAnnotation(workitemTypeNode);

                    var sequence = new XmlSchemaSequence();
                    witComplexType.Particle = sequence;

                    // Add the element node outside the <schema> tag
                    outputSchema.Items.Add(witComplexType);

                    // Get the field nodes from the document
                    XmlNodeList fieldNodes = documentElement.SelectNodes("//WORKITEMTYPE/FIELDS/FIELD");

                    if (fieldNodes == null)
                    {
                        // There are no fields
                        return;
                    }

                    // Runs before the field loop and adds FIELD elements to the same FIELDS node
                    // the loop reads, but only where the form already has a matching control type.
                    CreateDummyFieldInProcessTemplate(documentElement, AttachmentsFieldName, TorrarixAttachments, HTML, AttachmentUIControlType);
                    CreateDummyFieldInProcessTemplate(documentElement, LinksFieldName, TorrarixLinks, HTML, LinksUIControlType);
                    // The raw (uncleaned) type name is compared with the template's test case
                    // type; only that type gets the Outcome field, and with createUIControl set
                    // its form control is created if missing.
                    if (workitemTypeNode.Value == _processTemplate.GetTestCaseWorkitemType())
                    {
                        CreateDummyFieldInProcessTemplate(documentElement, OutcomeFieldName, TorrarixOutcome, HTML, HtmlFieldControl, true);
                    }

                    foreach (XmlNode fieldNode in fieldNodes)
                    {
                        if (fieldNode == null)
                        {
                            // Unable to get the field node
                            continue;
                        }

                        // A field without a refname attribute is skipped, since every later rule
                        // is keyed on it.
                        XmlAttribute xmlNameAttribute = fieldNode.Attributes[REFNAME];
                        if (xmlNameAttribute == null)
                        {
                            // Could not get the field name
                            continue;
                        }

                        XmlNodeList controlNodes = null;

                        // Finds Control elements anywhere under FORM bound to this field by
                        // FieldName.
                        controlNodes = documentElement.SelectNodes("//WORKITEMTYPE/FORM//Control[@FieldName='" + xmlNameAttribute.Value + "']");

                        // A field stays in the schema if it has a form control, or is System.Id,
                        // or is ChangedBy (any case) with AddChangedBy true, or is exactly
                        // System.Tags. Example: System.ChangedBy with no control and
                        // AddChangedBy="true" is kept; with the attribute absent it is skipped.
                        if ((controlNodes == null || controlNodes.Count == 0) && xmlNameAttribute.Value != SystemId && (xmlNameAttribute.Value.ToLower() != ChangedBy || !haveToAddChangedBy) && xmlNameAttribute.Value != SystemTags)
                        {
                            // Add field requested but not present in Form Control.
                            continue;
                        }

                        string formLabel = null;
                        // Read-only when the field is System.Id (any case, even with a control),
                        // when the control list is null, or when it has no control and is neither
                        // ChangedBy nor Tags; so ChangedBy and Tags kept without a control stay
                        // editable.
                        var isReadOnly = xmlNameAttribute.Value.ToLower() == SystemId.ToLower() || controlNodes == null || (xmlNameAttribute.Value.ToLower() != ChangedBy && xmlNameAttribute.Value.ToLower() != SystemTags.ToLower() && controlNodes.Count == 0);
                        if (controlNodes != null)
                        {
                            // The XmlNodeList indexer returns null past the end, so a field kept
                            // without any control gets no label.
                            XmlNode controlNode = controlNodes[0];
                            if (controlNode != null && controlNode.Attributes != null && controlNode.Attributes.Count > 0)
                            {
                                XmlAttribute labelAttr = controlNode.Attributes["Label"];
                                if (labelAttr != null)
                                {
                                    formLabel = labelAttr.Value;
                                }
                            }
                        }

                        // Relative paths only look at lists directly under this FIELD; lists
                        // nested under WHEN are handled inside MakeNormalFields.
                        XmlNodeList allowedValueNodes = fieldNode.SelectNodes("ALLOWEDVALUES/LISTITEM");
                        XmlNodeList globalAllowedValueNodes = fieldNode.SelectNodes("ALLOWEDVALUES/GLOBALLIST | SUGGESTEDVALUES/GLOBALLIST");
                        XmlNodeList suggestedValueNodes = fieldNode.SelectNodes("SUGGESTEDVALUES/LISTITEM");

                        if (allowedValueNodes != null && suggestedValueNodes != null && globalAllowedValueNodes != null)
                        {
                            var isGlobalListField = globalAllowedValueNodes.Count > 0;
                            // Routing rule: no direct list items, or any global list, gives a
                            // normal field; otherwise an enumeration. Example: three ALLOWEDVALUES
                            // items and no GLOBALLIST become an enumeration; the same field plus a
                            // SUGGESTEDVALUES GLOBALLIST becomes a normal field with
                            // isGlobalListField true.
                            if (allowedValueNodes.Count + suggestedValueNodes.Count == 0 || isGlobalListField)
                            {
                                MakeNormalFields(fieldNode, sequence, outputSchema, formLabel, strCtName, enableWorkFlow, isReadOnly, isGlobalListField);
                            }
                            else
                            {
                                MakeEnumerationFields(strCtName, sequence, outputSchema, fieldNode, formLabel, isReadOnly);
                            }
                        }
                    }

                    // Appended after all field elements, so nested work items always come last in
                    // each type's content.
                    if (supportHierarchySchema)
                    {
                        this.AddGroupReference(sequence, outputSchema);
                    }
                }
            }
            catch (Exception ex)
            {
                // Object's parameterless GetType, not the XmlAttribute overload below, so the
                // runtime type is logged.
                LoggingHelper.LogException(this.GetType(), ex);
            }

            LoggingHelper.LogOperationEnd(typeof(ProcessTemplateSchema), operationTimeStart, "CreateComplexTypeForWorkIetmType");
        }

        /// <summary>
        /// Reads the AddChangedBy attribute of the first WORKITEMTYPE element; any missing,
        /// unparsable or failing case yields false.
        /// </summary>
        private bool HaveToAddChangedBy(XmlElement documentElement)
        {
            try
            {
                // Get the workitem type node
                XmlNode workitemTypeNode = documentElement.SelectSingleNode("//WORKITEMTYPE");
                if (workitemTypeNode != null && workitemTypeNode.Attributes != null)
                {
                    var haveToAddChangedBy = workitemTypeNode.Attributes[AddChangedBy];
                    if (haveToAddChangedBy != null)
                    {
                        bool flag;

                        // bool.TryParse accepts "true" or "false" in any letter case and leaves
                        // flag false when the text does not parse.
                        bool.TryParse(haveToAddChangedBy.Value, out flag);
                        return flag;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Injects a FIELD and, when asked, a form Control into the definition document itself.
        /// Nothing happens if a FIELD with this display name exists and createUIControl is false,
        /// if there is no FIELDS node, or if no Control of the given type exists and
        /// createUIControl is false. Otherwise a missing FIELD is appended, a missing control is
        /// created when asked, and the control's FieldName is set to the reference name; exceptions
        /// are logged.
        /// </summary>
        private static void CreateDummyFieldInProcessTemplate(XmlElement documentElement, string fieldName, string referenceName, string fieldType, string uiControlType, bool createUIControl = false)
        {
            try
            {
                //check if the field exist
                var oldField = documentElement.SelectSingleNode("//WORKITEMTYPE/FIELDS/FIELD[@name='" + fieldName + "']") as XmlElement;

                if (oldField != null && createUIControl == false)
                {
                    return;// this => is an old process template
                }
                var fieldsNode = documentElement.SelectSingleNode("//WORKITEMTYPE/FIELDS");

                if (fieldsNode == null)
                {
                    return;
                }

                var ownerDocument = fieldsNode.OwnerDocument;
                if (ownerDocument == null)
                {
                    return;
                }

                // The first Control of this type anywhere in the document is used, not only under
                // FORM.
                var workitemTypedocument = documentElement.SelectSingleNode("//Control[@Type='" + uiControlType + "']") as XmlElement; //to check if we already have a UIcontrol Node and then update the FieldName attribute only

                if (workitemTypedocument == null && createUIControl == false)
                {
                    return;
                }

                // The prefix of the document element is reused for both the new FIELD element name
                // and the FieldName attribute written below.
                var nameSpacePrefix = ownerDocument.DocumentElement.Prefix;
                if (oldField == null)
                {
                    //If the field does not exist
                    var dummyField = ownerDocument.CreateElement(nameSpacePrefix + ":" + FIELD);

                    dummyField.SetAttribute(NAME, fieldName);
                    dummyField.SetAttribute(REFNAME, referenceName);
                    dummyField.SetAttribute(TYPEConstant, fieldType);
                    fieldsNode.AppendChild(dummyField);
                }

                if (workitemTypedocument == null && createUIControl)
                {
                    //Case when the control node is missing in the Form node
                    //Create the control node
                    workitemTypedocument = CreateUIControlNode(fieldName, referenceName, uiControlType, "Top", ownerDocument);

                    if (workitemTypedocument != null)
                    {
                        // The new control is attached under the first Control found under FORM; if
                        // none is found it stays unattached but still gets its FieldName below.
                        var formNode = documentElement.SelectSingleNode("//WORKITEMTYPE/FORM//Control");
                        if (formNode != null)
                        {
                            formNode.AppendChild(workitemTypedocument);
                        }
                    }
                }

                // If CreateUIControlNode returned null this line throws, and the catch below logs
                // it.
                workitemTypedocument.SetAttribute(nameSpacePrefix + ":" + FIELDNAMEConstant, referenceName);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(ProcessTemplateSchema), ex);
            }
        }

        private const string AttachmentUIControlType = "AttachmentsControl";
        private const string LinksUIControlType = "LinksControl";
        private const string OutcomeUIControlType = "OutcomeControl";
        private const string LinksFieldName = "Links";
        private const string OutcomeFieldName = "Outcome";
        /// <summary>
        /// Used as the control type when injecting the Outcome field.
        /// </summary>
        private static string HtmlFieldControl = "HTMLFieldControl";

        /// <summary>
        /// Builds a Group, Column, TabGroup, Tab, Control chain in the owner document and returns
        /// the Control element carrying FieldName, Type, Label and LabelPosition; the caller passes
        /// its display name as labelName and its reference name as fieldName. Returns null when any
        /// step throws.
        /// </summary>
        private static XmlElement CreateUIControlNode(string labelName, string fieldName, string type, string position, XmlDocument ownerDocument)
        {
            try
            {
                var group = ownerDocument.CreateElement(Group);

                var uiColumnNode = ownerDocument.CreateElement("Column");
                group.AppendChild(uiColumnNode);

                var tabGroup = ownerDocument.CreateElement("TabGroup");
                uiColumnNode.AppendChild(tabGroup);

                var uiTabNode = ownerDocument.CreateElement("Tab");

                var uploadNodeContentAttr = ownerDocument.CreateElement("Control");

                XmlAttribute attr = ownerDocument.CreateAttribute(FIELDNAMEConstant);
                attr.Value = fieldName;
                uploadNodeContentAttr.Attributes.Append(attr);

                XmlAttribute attrType = ownerDocument.CreateAttribute("Type");
                attrType.Value = type;
                uploadNodeContentAttr.Attributes.Append(attrType);

                XmlAttribute attrLabel = ownerDocument.CreateAttribute("Label");
                attrLabel.Value = labelName;
                uploadNodeContentAttr.Attributes.Append(attrLabel);

                //Add label atribute at tab level also, because in case the size of tab is 0 then it is not rendered.
                //Adding this atribute is just a hack to render the group header
                uiTabNode.Attributes.Append(attrLabel);

                XmlAttribute attrLabelPosition = ownerDocument.CreateAttribute("LabelPosition");
                attrLabelPosition.Value = position; // "Top" is considered
                uploadNodeContentAttr.Attributes.Append(attrLabelPosition);

                uiTabNode.AppendChild(uploadNodeContentAttr);
                tabGroup.AppendChild(uiTabNode);

                // The Control element is returned, not the enclosing Group.
                return uploadNodeContentAttr;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(ProcessTemplateSchema), ex);
            }

            return null;
        }

        /// <summary>
        /// Create Common Fields across all workitems included in custom fields
        /// </summary>
        /// <param name="supportHierarchySchema"></param>
        /// <param name="enableWorkFlow"></param>
        /// <param name="tfsSchema"></param>
        /// <param name="complexTypes"></param>
        private void CreateCommonField(bool supportHierarchySchema, bool enableWorkFlow, XmlSchema tfsSchema, List<XmlSchemaComplexType> complexTypes)
        {
            //Create SimpleTypes For Data Types
            this.MakeSimpleTypeStringField(ProcessTemplateSchema.StringNotEmpty, tfsSchema);
            // These shared types are created once per schema, after all complex types, and field
            // elements refer to them by qualified name; XSD resolves such references regardless of
            // item order.
            this.CreateHtmlSimpleType(tfsSchema);
            CreateSystemUserSimpleType(tfsSchema);
            CreateSystemIterationSimpleType(tfsSchema);
            CreateSystemAreaSimpleType(tfsSchema);

            //State, Reason and Automation Status Fields are not provisionally in input XML when Workflow is disabled.
            if (enableWorkFlow)
            {
                // Field elements refer to these three types only when workflow is on, which
                // matches when they are created.
                CreateSystemStateSimpleType(tfsSchema);
                CreateSystemReasonSimpleType(tfsSchema);
                CreateTcmAutomationStatusSimpleType(tfsSchema);
            }

            if (supportHierarchySchema)
            {
                // Must run whenever AddGroupReference ran for the complex types, or their group
                // references would not resolve; both use the same flag.
                this.CreateWorkItemsGroup(tfsSchema, complexTypes);
            }
        }

        /// <summary>
        /// Create custom datatype for common StringNotEmpty Field type
        /// </summary>
        /// <param name="strCtName"></param>
        /// <param name="outputSchema"></param>
        private void MakeSimpleTypeStringField(string strCtName, XmlSchema outputSchema)
        {
            // XSD patterns match the whole value and '.' excludes line breaks, so ".*[^\s].*"
            // needs at least one non-space character on a single line: " a " matches, while "" and
            // "   " do not.
            var strNotEmpty = new XmlSchemaSimpleType { Name = strCtName };

            strNotEmpty.Namespaces.Add(ProcessTemplateSchema.Prefix, outputSchema.TargetNamespace);

            var nonEmptyRestriction = new XmlSchemaSimpleTypeRestriction();
            strNotEmpty.Content = nonEmptyRestriction;

            nonEmptyRestriction.BaseTypeName = new XmlQualifiedName("string", ProcessTemplateSchema.W3CSchemaNamespace);

            var nonEmptyFacet = new XmlSchemaPatternFacet { Value = ".*[^\\s].*" };
            nonEmptyRestriction.Facets.Add(nonEmptyFacet);

            outputSchema.Items.Add(strNotEmpty);
        }

        /// <summary>
        /// Plain string type marked with app info "HTML" so consumers can render single HTML
        /// fields.
        /// </summary>
        private void CreateHtmlSimpleType(XmlSchema outputSchema)
        {
            var strHtml = new XmlSchemaSimpleType { Name = ProcessTemplateSchema.StringHtml };

            strHtml.Namespaces.Add(ProcessTemplateSchema.Prefix, outputSchema.TargetNamespace);

            var restriction = new XmlSchemaSimpleTypeRestriction();
            strHtml.Content = restriction;
            restriction.BaseTypeName = new XmlQualifiedName("string", ProcessTemplateSchema.W3CSchemaNamespace);

            var annotation = new XmlSchemaAnnotation();
            var appInfo = new XmlSchemaAppInfo();
            annotation.Items.Add(appInfo);
            appInfo.Markup = TextToNodeArray(HTML);
            strHtml.Annotation = annotation;

            outputSchema.Items.Add(strHtml);
        }

        /// <summary>
        /// Create Table Of Multi-line Html as type html[]
        /// </summary>
        /// <param name="outputSchema"></param>
        /// <param name="typeName"></param>
        private void CreateTabularHtmlSmpleType(XmlSchema outputSchema, string typeName, string refName)
        {
            // Creates a per-field multi-value HTML type derived from StringHtml in the target
            // namespace, with a second app info listing its columns; for the test steps field the
            // list is "Action[Action], Expected Result[ExpectedResult]", for other refnames
            // GetFieldAttributes returns null.
            var columnList = this.GetFieldAttributes(refName);

            var strHtml = new XmlSchemaSimpleType();
            strHtml.Name = typeName;
            strHtml.Namespaces.Add(ProcessTemplateSchema.Prefix, outputSchema.TargetNamespace);

            var restriction = new XmlSchemaSimpleTypeRestriction();
            strHtml.Content = restriction;

            var baseType = ProcessTemplateSchema.StringHtml;
            // The base StringHtml type is created in CreateCommonField, so it exists in the schema
            // before compilation.
            restriction.BaseTypeName = new XmlQualifiedName(baseType, outputSchema.TargetNamespace);

            var annotation = new XmlSchemaAnnotation();
            var appInfo = new XmlSchemaAppInfo();
            annotation.Items.Add(appInfo);
            appInfo.Markup = TextToNodeArray(HTML);
            var appInfo2 = new XmlSchemaAppInfo { Markup = TextToNodeArray(columnList) };
            annotation.Items.Add(appInfo2);
            strHtml.Annotation = annotation;

            outputSchema.Items.Add(strHtml);
        }

        /// <summary>
        /// Only the test steps refname has a known column list; every other refname returns null.
        /// </summary>
        private string GetFieldAttributes(string referenceName)
        {
            if (referenceName == "Microsoft.VSTS.TCM.Steps")
                return "Action[Action], Expected Result[ExpectedResult]";
            else
                return null;
        }

        /// <summary>
        /// Create Simple type of String to suupport only the valid user values.
        /// and Mark it as System.Users.
        /// </summary>
        /// <param name="outputSchema"></param>
        private static void CreateSystemUserSimpleType(XmlSchema outputSchema)
        {
            // String type marked with System.Users app info; MakeNormalFields uses it for user
            // fields.
            var systemUserType = new XmlSchemaSimpleType { Name = SystemUser };

            systemUserType.Namespaces.Add(ProcessTemplateSchema.Prefix, outputSchema.TargetNamespace);

            var restriction = new XmlSchemaSimpleTypeRestriction();
            systemUserType.Content = restriction;
            restriction.BaseTypeName = new XmlQualifiedName("string", ProcessTemplateSchema.W3CSchemaNamespace);

            var annotation = new XmlSchemaAnnotation();
            var appInfo = new XmlSchemaAppInfo();
            annotation.Items.Add(appInfo);
            appInfo.Markup = TextToNodeArray(SystemUsersAppInfo);
            systemUserType.Annotation = annotation;

            outputSchema.Items.Add(systemUserType);
        }

        /// <summary>
        /// Create simple string type annotated with the given app info value.
        /// </summary>
        /// <param name="outputSchema"></param>
        /// <param name="typeName">Name of SimpleType</param>
        /// <param name="appInfoValue">Appinfo Value for Annotation</param>
        private static void CreateSimpleType(XmlSchema outputSchema, string typeName, string appInfoValue = null)
        {
            // Generic annotated string type; without an appInfoValue the type name itself becomes
            // the app info. Example: a call with "System.BugPriority" and null gives app info
            // "System.BugPriority"; "BugPriority" with "System.BugPriority" gives a type name
            // without the prefix but the same app info.
            var systemSimpleType = new XmlSchemaSimpleType { Name = typeName };

            systemSimpleType.Namespaces.Add(ProcessTemplateSchema.Prefix, outputSchema.TargetNamespace);

            var restriction = new XmlSchemaSimpleTypeRestriction();
            systemSimpleType.Content = restriction;
            restriction.BaseTypeName = new XmlQualifiedName("string", ProcessTemplateSchema.W3CSchemaNamespace);

            var annotation = new XmlSchemaAnnotation();
            var appInfo = new XmlSchemaAppInfo();
            annotation.Items.Add(appInfo);
            appInfo.Markup = TextToNodeArray(appInfoValue ?? typeName);
            systemSimpleType.Annotation = annotation;

            outputSchema.Items.Add(systemSimpleType);
        }

        /// <summary>
        /// Create Simple type of System Iteration
        /// </summary>
        /// <param name="outputSchema"></param>
        private static void CreateSystemIterationSimpleType(XmlSchema outputSchema)
        {
            // Type used for the exact System.IterationPath refname.
            var systemSimpleType = new XmlSchemaSimpleType { Name = SystemIterationPath };

            systemSimpleType.Namespaces.Add(ProcessTemplateSchema.Prefix, outputSchema.TargetNamespace);

            var restriction = new XmlSchemaSimpleTypeRestriction();
            systemSimpleType.Content = restriction;
            restriction.BaseTypeName = new XmlQualifiedName("string", ProcessTemplateSchema.W3CSchemaNamespace);

            var annotation = new XmlSchemaAnnotation();
            var appInfo = new XmlSchemaAppInfo();
            annotation.Items.Add(appInfo);
            appInfo.Markup = TextToNodeArray(SystemIterationAppInfo);
            systemSimpleType.Annotation = annotation;

            outputSchema.Items.Add(systemSimpleType);
        }

        /// <summary>
        /// Create TCM AutomationStatus Simple type
        /// </summary>
        /// <param name="outputSchema"></param>
        private static void CreateTcmAutomationStatusSimpleType(XmlSchema outputSchema)
        {
            // Type used for the exact automation status refname, created only when workflow is on.
            var systemSimpleType = new XmlSchemaSimpleType { Name = TcsAutomationStatus };

            systemSimpleType.Namespaces.Add(ProcessTemplateSchema.Prefix, outputSchema.TargetNamespace);

            var restriction = new XmlSchemaSimpleTypeRestriction();
            systemSimpleType.Content = restriction;
            restriction.BaseTypeName = new XmlQualifiedName("string", ProcessTemplateSchema.W3CSchemaNamespace);

            var annotation = new XmlSchemaAnnotation();
            var appInfo = new XmlSchemaAppInfo();
            annotation.Items.Add(appInfo);
            appInfo.Markup = TextToNodeArray(TcsAutomationStatusAppInfo);
            systemSimpleType.Annotation = annotation;

            outputSchema.Items.Add(systemSimpleType);
        }

        /// <summary>
        /// Create AreaPath Simple only.
        /// </summary>
        /// <param name="outputSchema"></param>
        private static void CreateSystemAreaSimpleType(XmlSchema outputSchema)
        {
            // Type used for the exact System.AreaPath refname.
            var systemSimpleType = new XmlSchemaSimpleType { Name = SystemAreaPath };

            systemSimpleType.Namespaces.Add(ProcessTemplateSchema.Prefix, outputSchema.TargetNamespace);

            var restriction = new XmlSchemaSimpleTypeRestriction();
            systemSimpleType.Content = restriction;
            restriction.BaseTypeName = new XmlQualifiedName("string", ProcessTemplateSchema.W3CSchemaNamespace);

            var annotation = new XmlSchemaAnnotation();
            var appInfo = new XmlSchemaAppInfo();
            annotation.Items.Add(appInfo);
            appInfo.Markup = TextToNodeArray(SystemAreaAppInfo);
            systemSimpleType.Annotation = annotation;

            outputSchema.Items.Add(systemSimpleType);
        }

        /// <summary>
        ///  Create TCM State Simple Type
        /// </summary>
        /// <param name="outputSchema"></param>
        private static void CreateSystemStateSimpleType(XmlSchema outputSchema)
        {
            // Type used for System refnames ending in "State" when workflow is on.
            var systemSimpleType = new XmlSchemaSimpleType { Name = SystemState };

            systemSimpleType.Namespaces.Add(ProcessTemplateSchema.Prefix, outputSchema.TargetNamespace);

            var restriction = new XmlSchemaSimpleTypeRestriction();
            systemSimpleType.Content = restriction;
            restriction.BaseTypeName = new XmlQualifiedName("string", ProcessTemplateSchema.W3CSchemaNamespace);

            var annotation = new XmlSchemaAnnotation();
            var appInfo = new XmlSchemaAppInfo();
            annotation.Items.Add(appInfo);
            appInfo.Markup = TextToNodeArray(SystemStatesAppInfo);
            systemSimpleType.Annotation = annotation;

            outputSchema.Items.Add(systemSimpleType);
        }

        /// <summary>
        ///  Create TCM Reason Simple Type
        /// </summary>
        /// <param name="outputSchema"></param>
        private static void CreateSystemReasonSimpleType(XmlSchema outputSchema)
        {
            // Type used for System refnames ending in "Reason" when workflow is on.
            var systemSimpleType = new XmlSchemaSimpleType { Name = SystemReason };
            systemSimpleType.Namespaces.Add(ProcessTemplateSchema.Prefix, outputSchema.TargetNamespace);

            var restriction = new XmlSchemaSimpleTypeRestriction();
            systemSimpleType.Content = restriction;
            restriction.BaseTypeName = new XmlQualifiedName("string", ProcessTemplateSchema.W3CSchemaNamespace);

            var annotation = new XmlSchemaAnnotation();
            var appInfo = new XmlSchemaAppInfo();
            annotation.Items.Add(appInfo);
            appInfo.Markup = TextToNodeArray(SystemReasonsAppInfo);
            systemSimpleType.Annotation = annotation;

            outputSchema.Items.Add(systemSimpleType);
        }

        /// <summary>
        /// Convert a string to a <see cref="XmlNode"/> array
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private static XmlNode[] TextToNodeArray(string text)
        {
            // A throwaway document per call owns the text node; XmlSchemaAppInfo.Markup only needs
            // the node array for writing out.
            var doc = new XmlDocument();

            var res = doc.CreateTextNode(text);

            return new XmlNode[] { res };
        }

        /// <summary>
        /// Create the Workitem Group Element
        /// </summary>
        /// <param name="outputSchema"></param>
        /// <param name="complexTypes"></param>
        private void CreateWorkItemsGroup(XmlSchema outputSchema, List<XmlSchemaComplexType> complexTypes)
        {
            // Creates the xs:group whose sequence lists every complex type as an optional,
            // repeating element in creation order. Example: types Bug then Task give Bug*, Task*,
            // so inside a parent work item any nested Bug elements must come before any Task
            // elements.
            var group = new XmlSchemaGroup { Name = WorkitemGroup };
            group.Namespaces.Add(Prefix, outputSchema.TargetNamespace);
            var groupSequence = new XmlSchemaSequence();
            group.Particle = groupSequence;

            foreach (var ct in complexTypes)
            {
                var element = new XmlSchemaElement { Name = ct.Name, SchemaTypeName = new XmlQualifiedName(ct.Name, outputSchema.TargetNamespace) };
                element.MinOccurs = 0;
                element.MaxOccursString = Unbounded;
                groupSequence.Items.Add(element);
            }

            outputSchema.Items.Add(group);
        }

        /// <summary>
        /// Normal(Simple) Fields - Single line, Multi Line, Integer, Plain Text, DateTime, Boolean, Int Of Database Field Type
        /// </summary>
        /// <param name="node"></param>
        /// <param name="sequence"></param>
        /// <param name="outputSchema"></param>
        /// <param name="formLabel"></param>
        /// <param name="strCtName"></param>
        /// <param name="enableWorkFlow"></param>
        /// <param name="readOnly"></param>
        /// <param name="isGlobalListField"></param>
        private void MakeNormalFields(XmlNode node, XmlSchemaGroupBase sequence, XmlSchema outputSchema, string formLabel, string strCtName, bool enableWorkFlow = true, bool readOnly = false, bool isGlobalListField = false)
        {
            // Builds the element for a field without direct list values. It adds app info for
            // workflow-controlling fields, read-only state, label and refname, works out whether
            // the field is required, picks a type (HTML, user, area, iteration, state, reason,
            // automation status, per-field list type, or a built-in XSD type) and sets occurrence
            // and default.
            if (node == null || node.Attributes == null)
            {
                // There are no attributes for the node, return
                return;
            }

            var element = new XmlSchemaElement { Annotation = this.GetAnnotation(node) };

            if (node.ChildNodes.Count > 0)
            {
                // Each WHEN condition names the refname of a field whose value controls this
                // field's rules.
                XmlNodeList whenConditionNodes = node.SelectNodes("./WHEN/@field");
                List<string> workflowFields = new List<string>();
                StringBuilder workflowFieldsNamesBuilder = new StringBuilder();
                foreach (XmlNode refNameNode in whenConditionNodes)
                {
                    string referencedFieldName = refNameNode.Value;
                    // Controlling fields are resolved to their cleaned display names without
                    // duplicates and joined by commas; e.g. WHEN on two refnames whose FIELDs are
                    // named "Area" and "Stage" gives "Area,Stage".
                    XmlNodeList referencedFieldNodes = node.OwnerDocument.SelectNodes("//WORKITEMTYPE/FIELDS/FIELD[@refname = '" + referencedFieldName + "']");
                    foreach (XmlNode workflowFieldNode in referencedFieldNodes)
                    {
                        string fieldName = XmlUtility.RemoveIllegalCharacters(this.GetFieldDisplayName(workflowFieldNode));
                        if (!workflowFields.Contains(fieldName))
                        {
                            workflowFields.Add(fieldName);
                        }
                    }
                }

                bool isFirstField = true;
                foreach (string workflowFieldName in workflowFields)
                {
                    if (!isFirstField)
                    {
                        workflowFieldsNamesBuilder.AppendFormat(",");
                    }

                    isFirstField = false;

                    workflowFieldsNamesBuilder.Append(workflowFieldName);
                }

                // Fields with no WHEN conditions get no WorkflowFields app info.
                if (!string.IsNullOrWhiteSpace(workflowFieldsNamesBuilder.ToString()))
                {
                    this.AddAppInfo(element.Annotation, workflowFieldsNamesBuilder.ToString(), "WorkflowFields");
                }
            }

            var xmlTypeAttribute = node.Attributes[TYPEConstant];
            var xmlRefXmlTypeAttribute = node.Attributes[REFNAME];
            // A FIELD without a type attribute makes this call throw, and the caller's catch then
            // abandons the rest of the work item type.
            var type = this.GetType(xmlTypeAttribute);

            // History and the three injected fields are always read-only, whatever the caller
            // computed.
            if (xmlTypeAttribute.Value != null && (xmlRefXmlTypeAttribute.Value.ToLower() == History.ToLower() || xmlRefXmlTypeAttribute.Value.ToLower() == TorrarixAttachments.ToLower() || xmlRefXmlTypeAttribute.Value.ToLower() == TorrarixLinks.ToLower() || xmlRefXmlTypeAttribute.Value.ToLower() == TorrarixOutcome.ToLower()))
            {
                this.AddAppInfo(element.Annotation, TRUEConstant, "Readonly");
            }
            else
            {
                this.AddAppInfo(element.Annotation, readOnly.ToString(), "Readonly");
            }

            // AddAppInfo skips a null label, so fields without a form control get no Label entry.
            this.AddAppInfo(element.Annotation, formLabel, "Label");
            var required = node.SelectSingleNode("./REQUIRED");
            var validUser = node.SelectSingleNode("./VALIDUSER");
            var defaultValue = node.SelectSingleNode("./DEFAULT/@value");

            if (defaultValue != null)
            {
                // A default value makes the field optional even if it is marked REQUIRED.
                required = null;
            }

            var refName = xmlRefXmlTypeAttribute.Value;
            this.AddAppInfo(element.Annotation, refName, REFNAME);

            // Falls back to workflow rules: the field is required when the initial state (the
            // target of a transition with an empty from) has a REQUIRED rule for it and the
            // initial transition does not COPY a value into it. XPath errors are swallowed and
            // leave the field optional.
            if (required == null && defaultValue == null && xmlRefXmlTypeAttribute != null)
            {
                string reqXPath = "//WORKFLOW/STATES/STATE[@value = //TRANSITION[@from='']/@to]/FIELDS/FIELD[@refname='" + refName + "']/REQUIRED[not(//WORKITEMTYPE/WORKFLOW/TRANSITIONS/TRANSITION[@from='']/FIELDS/FIELD[@refname='" + refName + "']/COPY/@from)]";

                try
                {
                    required = node.SelectSingleNode(reqXPath);
                }
                catch (Exception)
                {
                }
            }

            // Field names equal to a work item type name get a leading underscore before cleaning.
            var name = XmlUtility.RemoveIllegalCharacters(this.GetFieldDisplayName(node));
            element.Name = name;

            // Either "unbounded" (test steps or parameters with an HTML type) or "1".
            var multiplicity = this.GetMulitplicity(xmlRefXmlTypeAttribute, xmlTypeAttribute.Value);
            XmlQualifiedName xmlQualifiedName = null;
            string xmlRefName = refName;

            if (type == "html")
            {
                if (multiplicity == "1")
                {
                    xmlQualifiedName = new XmlQualifiedName(StringHtml, outputSchema.TargetNamespace);
                }
                else
                {
                    // Per-field type name, e.g. type "TestCase" with field "Steps" gives
                    // "TestCaseStepsStringHtml".
                    string varibleLengthHtmlSimpletypeName = string.Concat(strCtName, name, StringHtml);
                    xmlQualifiedName = new XmlQualifiedName(varibleLengthHtmlSimpletypeName, outputSchema.TargetNamespace);
                    this.CreateTabularHtmlSmpleType(outputSchema, varibleLengthHtmlSimpletypeName, xmlRefName);
                }
            }
            else if (type == "string" || type == "integer" || type == "double")
            {
                // User type when the FIELD has VALIDUSER, or when its refname starts with System,
                // Microsoft.VSTS.Common or Microsoft.VSTS.CMMI and ends in "By" or "To"; e.g.
                // System.CreatedBy and System.AssignedTo both match.
                if (validUser != null ||  // Field in WorkItemType file, if it is a System User (for example: Assigned To field etc.)
                    (
                     (xmlRefName.StartsWith(SystemConst) || xmlRefName.StartsWith("Microsoft.VSTS.Common") || xmlRefName.StartsWith("Microsoft.VSTS.CMMI"))
                      && (xmlRefName.EndsWith("By") || xmlRefName.EndsWith("To")))) // System fiels enforced for All Work items. (CreatedBy etc.)
                {
                    xmlQualifiedName = new XmlQualifiedName(SystemUser, outputSchema.TargetNamespace);
                }
                else if (xmlRefName == SystemAreaAppInfo)
                {
                    xmlQualifiedName = new XmlQualifiedName(SystemAreaPath, outputSchema.TargetNamespace);
                }
                else if (xmlRefName == SystemIterationAppInfo)
                {
                    xmlQualifiedName = new XmlQualifiedName(SystemIterationPath, outputSchema.TargetNamespace);
                }

                // These checks run after the user, area and iteration choice and can replace it;
                // the first matching case wins.
                if (enableWorkFlow)
                {
                    // Unlike the caller's routing, these lists sit under WHEN conditions.
                    XmlNodeList allowedValueNodes = node.SelectNodes("WHEN/ALLOWEDVALUES/LISTITEM");
                    XmlNodeList globalAllowedValueNodes = node.SelectNodes("WHEN/ALLOWEDVALUES/GLOBALLIST | WHEN/SUGGESTEDVALUES/GLOBALLIST");
                    XmlNodeList suggestedValueNodes = node.SelectNodes("WHEN/SUGGESTEDVALUES/LISTITEM");

                    if (xmlRefName.StartsWith(SystemConst) && xmlRefName.EndsWith("State"))
                    {
                        xmlQualifiedName = new XmlQualifiedName(SystemState, outputSchema.TargetNamespace);
                    }
                    else if (xmlRefName.StartsWith(SystemConst) && xmlRefName.EndsWith("Reason"))
                    {
                        xmlQualifiedName = new XmlQualifiedName(SystemReason, outputSchema.TargetNamespace);
                    }
                    else if (xmlRefName == TcsAutomationStatusAppInfo)
                    {
                        xmlQualifiedName = new XmlQualifiedName(TcsAutomationStatus, outputSchema.TargetNamespace);
                    }
                    else if (allowedValueNodes != null && globalAllowedValueNodes != null && suggestedValueNodes != null && allowedValueNodes.Count + globalAllowedValueNodes.Count + suggestedValueNodes.Count > 0)
                    {
                        string simpleTypeName = "System." + strCtName + name;
                        xmlQualifiedName = new XmlQualifiedName(simpleTypeName, outputSchema.TargetNamespace);
                        CreateSimpleType(outputSchema, simpleTypeName, null);
                    }
                    else if (isGlobalListField)
                    {
                        string simpleTypeName = strCtName + name;
                        string appInfoValue = "System." + simpleTypeName;
                        xmlQualifiedName = new XmlQualifiedName(simpleTypeName, outputSchema.TargetNamespace);
                        CreateSimpleType(outputSchema, simpleTypeName, appInfoValue);
                    }
                }
            }

            // Built-in fallback: "string", "integer", "double" and "dateTime" exist in the XSD
            // namespace; the html branch above always sets a name, so "html" never reaches here.
            if (xmlQualifiedName == null)
            {
                xmlQualifiedName = new XmlQualifiedName(type, W3CSchemaNamespace);
            }

            element.SchemaTypeName = xmlQualifiedName;

            element.MaxOccursString = multiplicity;

            // Required fields must appear exactly min 1 and are not nillable; others may be left
            // out or sent as nil.
            element.MinOccurs = required == null ? 0 : 1;
            element.IsNillable = required == null;

            if (defaultValue != null)
            {
                // The default text is copied as written, without checking it against the chosen
                // type.
                element.DefaultValue = defaultValue.Value;
            }

            sequence.Items.Add(element);
        }

        /// <summary>
        /// Adds one app info entry keyed by its source attribute ("Readonly", "Label", "refname",
        /// "WorkflowFields"); a null or empty value or key adds nothing.
        /// </summary>
        private void AddAppInfo(XmlSchemaAnnotation annotation, string markUp, string source)
        {
            if (annotation == null || string.IsNullOrEmpty(markUp) || string.IsNullOrEmpty(source))
            {
                return;
            }

            var appInfo = new XmlSchemaAppInfo();
            annotation.Items.Add(appInfo);
            appInfo.Markup = TextToNodeArray(markUp);
            appInfo.Source = source;
        }

        /// <summary>
        /// Returns the field's name attribute, prefixed with "_" when any loaded work item
        /// definition has that same name (e.g. a field named "Bug" in a template with a Bug type
        /// becomes "_Bug"); returns an empty string when there is no name attribute.
        /// </summary>
        private string GetFieldDisplayName(XmlNode node)
        {
            if (node != null && node.Attributes != null)
            {
                XmlAttribute xmlNameAttribute = node.Attributes[NAME];
                if (xmlNameAttribute != null)
                {
                    string fieldName = xmlNameAttribute.Value;

                    // Schema Processor does not support element name same as custom class name.
                    // e.g. RelatedLink
                    if (_workItemDefinitions != null && _workItemDefinitions.Exists(wid => wid != null && wid.Name != null && wid.Name == xmlNameAttribute.Value))
                    {
                        fieldName = "_" + xmlNameAttribute.Value;
                    }

                    return fieldName;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Only the test steps and parameters refnames with raw type "HTML", "Html" or "html"
        /// repeat; a "History" type is mapped to html elsewhere but stays "1" here.
        /// </summary>
        private string GetMulitplicity(XmlAttribute xmlRefXmlTypeAttribute, string type)
        {
            string refName = xmlRefXmlTypeAttribute.Value;
            var isAnyAssociatedHtmlField = refName == "Microsoft.VSTS.TCM.Steps" || refName == "Microsoft.VSTS.TCM.Parameters";

            if (isAnyAssociatedHtmlField && (type.Equals(HTML) || type.Equals("Html") || type.Equals("html")))
            {
                return Unbounded;
            }
            else
            {
                return "1";
            }
        }

        /// <summary>
        /// Builds an annotation whose first app info has no source: a node with a value (such as an
        /// attribute node) contributes that value, and an element contributes its name attribute,
        /// which must exist.
        /// </summary>
        private XmlSchemaAnnotation GetAnnotation(XmlNode witNode)
        {
            if (witNode == null)
            {
                return null;
            }

            var xmlSchemaAnnotation = new XmlSchemaAnnotation();
            var xmlSchemaAppInfo = new XmlSchemaAppInfo();
            xmlSchemaAnnotation.Items.Add(xmlSchemaAppInfo);

            if (witNode.Value != null)
            {
                xmlSchemaAppInfo.Markup = TextToNodeArray(witNode.Value);
                return xmlSchemaAnnotation;
            }

            if (witNode.Attributes != null)
            {
                xmlSchemaAppInfo.Markup = TextToNodeArray(witNode.Attributes[NAME].Value);
            }

            return xmlSchemaAnnotation;
        }

        /// <summary>
        /// Builds an element typed by a per-field simple type named "&lt;Type&gt;.&lt;Field&gt;", a
        /// restriction of the built-in type whose enumeration facets are the allowed values
        /// followed by the suggested values. Required fields occur exactly once; others get
        /// minOccurs 0 and the multiplicity as maxOccurs.
        /// </summary>
        private void MakeEnumerationFields(string strCtName, XmlSchemaSequence sequence, XmlSchema outputSchema, XmlNode node, string formLabel, bool readOnly = false)
        {
            if (node == null || node.Attributes == null)
            {
                return;
            }

            var enumField = new XmlSchemaElement();
            enumField.Annotation = this.GetAnnotation(node);

            // Enumeration fields take the caller's read-only flag as is; there is no forced
            // read-only override here.
            this.AddAppInfo(enumField.Annotation, readOnly.ToString(), "Readonly");
            this.AddAppInfo(enumField.Annotation, formLabel, "Label");

            var required = node.SelectSingleNode("./REQUIRED");
            var xmlTypeAttribute = node.Attributes[TYPEConstant];
            var xmlRefXmlTypeAttribute = node.Attributes[REFNAME];
            var defaultValue = node.SelectSingleNode("./DEFAULT/@value");

            if (defaultValue != null)
            {
                required = null;
            }

            if (required == null && defaultValue == null && xmlRefXmlTypeAttribute != null)
            {
                var refName = xmlRefXmlTypeAttribute.Value;
                string reqXPath = "//WORKFLOW/STATES/STATE[@value = //TRANSITION[@from='']/@to]/FIELDS/FIELD[@refname='" + refName + "']/REQUIRED[not(//WORKITEMTYPE/WORKFLOW/TRANSITIONS/TRANSITION[@from='']/FIELDS/FIELD[@refname='" + refName + "']/COPY/@from)]";

                // No try block here, so an XPath failure propagates to the caller's catch and
                // stops the rest of the work item type.
                required = node.SelectSingleNode(reqXPath);
            }

            if (xmlRefXmlTypeAttribute != null)
            {
                var refName = xmlRefXmlTypeAttribute.Value;
                this.AddAppInfo(enumField.Annotation, refName, REFNAME);
            }

            var type = this.GetType(xmlTypeAttribute);
            string fieldName = XmlUtility.RemoveIllegalCharacters(this.GetFieldDisplayName(node));

            enumField.Name = fieldName;

            // The dot keeps this name apart from the concatenated names used by MakeNormalFields;
            // e.g. "Bug" and "Priority" give "Bug.Priority".
            var qualifiedName = new XmlQualifiedName(strCtName + "." + fieldName, outputSchema.TargetNamespace);
            enumField.SchemaTypeName = qualifiedName;

            // Nillable exactly when the field is not required.
            enumField.IsNillable = required == null;
            if (required == null)
            {
                // Needs the type attribute; its absence throws here for optional fields.
                var multiplicity = this.GetMulitplicity(xmlRefXmlTypeAttribute, xmlTypeAttribute.Value);
                enumField.MaxOccursString = multiplicity;
                enumField.MinOccurs = 0;
            }
            else
            {
                enumField.MaxOccurs = 1;
                enumField.MinOccurs = 1;
            }

            sequence.Items.Add(enumField);

            var simpleType = new XmlSchemaSimpleType { Name = strCtName + "." + fieldName };

            simpleType.Namespaces.Add(ProcessTemplateSchema.Prefix, outputSchema.TargetNamespace);

            var restriction = new XmlSchemaSimpleTypeRestriction();
            simpleType.Content = restriction;
            // Base is a built-in XSD type, so the facets below must be valid literals of that
            // type.
            restriction.BaseTypeName = new XmlQualifiedName(type, W3CSchemaNamespace);

            XmlSchemaEnumerationFacet enumeration = null;

            ////Enumration Fields Allowed List
            XmlNodeList itemList = node.SelectNodes("ALLOWEDVALUES/LISTITEM");
            // Records whether the default value appears among the allowed values after
            // normalisation.
            var hasDefaultValue = false;
            //Choice of user limited to allowed list.
            if (itemList != null)
            {
                foreach (XmlNode item in itemList)
                {
                    if (item.Attributes != null)
                    {
                        // Each LISTITEM needs a value attribute.
                        var itemValue = item.Attributes["value"].Value;
                        // Integer items are normalised and non-numeric ones dropped; e.g. "07"
                        // becomes "7" and "abc" is skipped.
                        if (type == "integer")
                        {
                            int intValue = 0;
                            if (!int.TryParse(itemValue, out intValue))
                            {
                                continue;
                            }

                            itemValue = intValue.ToString();
                        }
                        else if (type == "double")
                        {
                            double doubleValue = 0;
                            // Doubles are parsed and written out with the invariant culture, for
                            // example "1.50" becomes "1.5".
                            if (!double.TryParse(itemValue, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out doubleValue))
                            {
                                continue;
                            }

                            // With AllowThousands, "1,000.50" parses to 1000.5 and is written as
                            // "1000.5".
                            itemValue = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", doubleValue);
                        }

                        // The normalised item text is compared with the default as written; e.g.
                        // items "01" and "2" with default "2" match on the second item.
                        if (!hasDefaultValue && defaultValue != null && itemValue == defaultValue.Value)
                        {
                            hasDefaultValue = true;
                        }

                        enumeration = new XmlSchemaEnumerationFacet { Value = itemValue };
                        restriction.Facets.Add(enumeration);
                    }
                }
            }

            // The default is only applied when it was found among the allowed values; suggested
            // values are not checked for it.
            if (defaultValue != null && hasDefaultValue)
            {
                enumField.DefaultValue = defaultValue.Value;
            }

            //Enumration Fields Suggested List, Suggested is the Preferred Choice for user.
            itemList = node.SelectNodes("SUGGESTEDVALUES/LISTITEM");
            // Suggested values are added without number normalisation; because enumeration facets
            // restrict the type, they become valid values alongside the allowed ones.
            if (itemList != null)
            {
                foreach (XmlNode item in itemList)
                {
                    if (item.Attributes != null)
                    {
                        string itemValue = item.Attributes["value"].Value;
                        enumeration = new XmlSchemaEnumerationFacet { Value = itemValue };
                        restriction.Facets.Add(enumeration);
                    }
                }
            }

            // The simple type is a top-level item, so the element above resolves it by qualified
            // name.
            outputSchema.Items.Add(simpleType);
        }

        /// <summary>
        /// For each node, reads its name attribute and collects the value of every LISTITEM of the
        /// global list with that name in the owning document's GLOBALLISTS.
        /// </summary>
        private List<string> GetProhibitedValues(XmlNodeList prohibitedNodes, XmlNode node)
        {
            var prohibitedValues = new List<string>();

            foreach (XmlNode n in prohibitedNodes)
            {
                if (n.Attributes != null)
                {
                    string GlobalListName = n.Attributes[NAME].Value;
                    if (node.OwnerDocument != null)
                    {
                        XmlNodeList glb = node.OwnerDocument.SelectNodes("//GLOBALLISTS/GLOBALLIST[@name='" + GlobalListName + "']/LISTITEM");
                        if (glb != null)
                        {
                            foreach (XmlNode glbNode in glb)
                            {
                                if (glbNode != null && glbNode.Attributes != null)
                                {
                                    string glbList = glbNode.Attributes["value"].Value;
                                    prohibitedValues.Add(glbList);
                                }
                            }
                        }
                    }
                }
            }

            return prohibitedValues;
        }

        /// <summary>
        /// Ends a complex type's sequence with a reference to WorkItemGroup, letting a work item
        /// element contain nested work items of any type.
        /// </summary>
        private void AddGroupReference(XmlSchemaSequence sequence, XmlSchema outputSchema)
        {
            var group = new XmlSchemaGroupRef { RefName = new XmlQualifiedName(WorkitemGroup, outputSchema.TargetNamespace) };

            sequence.Items.Add(group);
        }
        #endregion

        #region Schema Common Constants

        //XML constants

        private const string HTML = "HTML";

        /// <summary>
        /// Compared exactly in the form-control filter and case-insensitively in the read-only
        /// rule.
        /// </summary>
        private const string SystemId = "System.Id";

        //Attribute names
        private const string TorrarixAttachments = "torraRix.Attachments";
        private const string TorrarixLinks = "torraRix.Links";
        private const string TorrarixOutcome = "torraRix.Outcome";

        #region CreateDummyFieldInProcessTemplate
        /// <summary>
        /// Display name used both to look up and to create the injected attachments field.
        /// </summary>
        private const string AttachmentsFieldName = "Attachments";
        #endregion

        private const string FIELD = "FIELD";
        private const string NAME = "name";
        private const string REFNAME = "refname";
        private const string TYPEConstant = "type";
        private const string FIELDNAMEConstant = "FieldName";
        /// <summary>
        /// Same text that bool.ToString() gives for true, so forced and computed Readonly values
        /// read alike.
        /// </summary>
        private const string TRUEConstant = "True";
        private const string AddChangedBy = "AddChangedBy";

        /// <summary>
        /// Maps a FIELD type attribute to an XSD type name by case-sensitive match: "String",
        /// "Integer", "DateTime" and "Double" map to their XSD names, the three HTML spellings and
        /// "History" map to "html", and anything else becomes "string". A null attribute throws.
        /// This overloads object.GetType; parameterless calls still reach the object method.
        /// </summary>
        private string GetType(XmlAttribute xmlTypeAttribute)
        {
            switch (xmlTypeAttribute.Value)
            {
                case ("String"):
                    {
                        return "string";
                    }

                case ("Integer"):
                    {
                        return "integer";
                    }

                case ("DateTime"):
                    {
                        return "dateTime";
                    }

                case ("Double"):
                    {
                        return "double";
                    }

                case ("HTML"):
                    {
                        return "html";
                    }

                case ("Html"):
                    {
                        return "html";
                    }

                case ("html"):
                    {
                        return "html";
                    }

                case ("History"):
                    {
                        return "html";
                    }

                default:
                    {
                        return "string";
                    }
            }
        }
        #endregion
    }
}
