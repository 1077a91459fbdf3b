/*
 * Turns a work item type definition document into an XML Schema. GetDefaultSchema creates a schema
 * whose Root element holds an xs:all. CreateComplexTypeForWorkIetmType then adds a named complex
 * type and an optional "{type}Group" element to that xs:all, and fills the type's sequence from
 * FIELD nodes via MakeNormalFields or MakeEnumerationFields. Fields point at named simple types:
 * StringNotEmpty and StringHtml come from MakeSimpleTypeStringField and CreateHtmlSimpleType,
 * while the user, state, reason, area and iteration types and the WorkItemGroup group are only
 * referenced, so the schema compiles once those are added. Other members find "WorkItem Tracking"
 * files, rewrite XPath to ignore namespaces and build an empty Root document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using EVLENO.Utility;

namespace SmartOffice.TFSLibrary
{
    /// <summary>
    /// Work item type schema generator
    ///   Convert Work item type in server workitems.xml to XML schema
    /// </summary>
    public static class TfsHepler
    {
        /// <summary>
        /// The leading space matters: GenerateData appends this to the target namespace, and
        /// xsi:schemaLocation expects a whitespace-separated "namespace location" pair.
        /// </summary>
        private const string GeneratedSchemaDotXsd = " GeneratedSchema.xsd";

        /// <summary>
        /// Names of simple types that MakeNormalFields assigns to optional user, state and reason
        /// string fields; they are referenced by qualified name in the target namespace.
        /// </summary>
        private const string SystemUser = "SystemUser";
        private const string SystemState = "SystemState";
        private const string SystemReason = "SystemReason";
        /// <summary>
        /// Prefix bound to the target namespace on the schema, on every generated type and on the
        /// Root element of instance documents.
        /// </summary>
        internal const string Prefix = "ns";
        internal const string W3CSchemaNamespace = "http://www.w3.org/2001/XMLSchema";
        internal const string Group = "Group";

        internal const string XsiPrefix = "xsi";
        internal const string SchemaLocationAttribute = "schemaLocation";
        internal const string XmlInstanceURI = "http://www.w3.org/2001/XMLSchema-instance";

        internal const string RootElementName = "Root";

        /// <summary>
        /// Field reference names; the area and iteration ones are compared against a field's
        /// refname in MakeNormalFields to choose the path types.
        /// </summary>
        public const string SystemUsersAppInfo = "System.Users";
        public const string SystemStatesAppInfo = "System.States";
        public const string SystemReasonsAppInfo = "System.Reasons";
        public const string TcmAutomationStatusAppInfo = "Microsoft.VSTS.TCM.AutomationStatus";
        public const string SystemAreaAppInfo = "System.AreaPath";
        public const string SystemIterationAppInfo = "System.IterationPath";
        private const string SystemIterationPath = "SystemIterationPath";
        private const string SystemAreaPath = "SystemAreaPath";
        private const string WorkitemGroup = "WorkItemGroup";
        /// <summary>
        /// Name a required string field's type points to; MakeSimpleTypeStringField called with
        /// this name produces the matching non-blank pattern type.
        /// </summary>
        private const string StringNotEmpty = "StringNotEmpty";
        private const string StringHtml = "StringHtml";

        /// <summary>
        /// XSD spelling for maxOccurs with no upper limit, used for repeatable HTML fields and the
        /// per-type group sequence.
        /// </summary>
        private const string Unbounded = "unbounded";

        /// <summary>
        /// Get the queries folder of a team project relative to a folder
        /// </summary>
        /// <param name="directoryInfo">folder</param>
        /// <param name="queriesFolder">queries directory</param>
        /// <returns>false - if not found</returns>
        public static bool GetQueryDirectory(DirectoryInfo directoryInfo, out DirectoryInfo queriesFolder)
        {
            // Any exception, including a null directoryInfo or an access error while listing, is
            // logged in the catch and the method falls through to return false.
            try
            {
                //check query folder {project}/WorkItem Tracking/Queries/*.wiq
                var workItemFolder =
                    directoryInfo.GetDirectories("WorkItem Tracking").FirstOrDefault();
                if (workItemFolder != null)
                {
                    var queriesFolder1 = workItemFolder.GetDirectories("Queries").FirstOrDefault();
                    if (queriesFolder1 != null)
                    {
                        var queryFiles = queriesFolder1.GetFiles().ToList();
                        // Extension is lowercased first, so "Team.WIQ" and "team.wiq" both count;
                        // one matching file is enough for success.
                        if (queryFiles.Exists(file => file.Extension.ToLower() == ".wiq"))
                        {
                            queriesFolder = queriesFolder1;
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(TfsHepler), ex);
            }

            queriesFolder = null;
            return false;
        }

        /// <summary>
        /// Builds an annotation with a single appinfo whose text is the node's own Value, or, for a
        /// node without a Value, its name attribute; null input gives no annotation.
        /// </summary>
        internal static XmlSchemaAnnotation GetAnnotation(XmlNode witNode)
        {
            if (witNode == null)
            {
                return null;
            }

            var annotation = new XmlSchemaAnnotation();
            var appinfo = new XmlSchemaAppInfo();
            annotation.Items.Add(appinfo);
            // An attribute node such as the WORKITEMTYPE "@name" passed by
            // CreateComplexTypeForWorkIetmType has a Value, so its text is used directly; element
            // nodes like FIELD have a null Value and continue below.
            if (witNode.Value != null)
            {
                appinfo.Markup = TextToNodeArray(witNode.Value);
                return annotation;
            }

            //process witNode
            if (witNode.Attributes != null)
            {
                // For elements the name attribute must be present, since its Value is read without
                // a null check.
                appinfo.Markup = TextToNodeArray(witNode.Attributes["name"].Value);
            }
            return annotation;
        }

        /// <summary>
        /// XmlSchemaAppInfo.Markup takes a node array, so the string is wrapped in a single text
        /// node created from a scratch document.
        /// </summary>
        internal static XmlNode[] TextToNodeArray(string text)
        {
            var document = new XmlDocument();
            return new XmlNode[] { document.CreateTextNode(text) };
        }

        internal static void MakeSimpleTypeStringField(string strCtName,
            XmlSchema outputSchema)
        {
            var simple = new XmlSchemaSimpleType { Name = strCtName };
            simple.Namespaces.Add(Prefix, outputSchema.TargetNamespace);
            var restriction = new XmlSchemaSimpleTypeRestriction();
            simple.Content = restriction;
            restriction.BaseTypeName = new XmlQualifiedName("string", W3CSchemaNamespace);

            // XSD patterns match the whole value, so this demands at least one non-whitespace
            // character: "" and "   " fail, " a " passes.
            var patternFacet = new XmlSchemaPatternFacet { Value = @".*[^\s].*" };
            restriction.Facets.Add(patternFacet);
            outputSchema.Items.Add(simple);
        }

        /// <summary>
        /// The type is an unrestricted string; only its "HTML" appinfo distinguishes it from
        /// xs:string for consumers reading the annotation.
        /// </summary>
        internal static void CreateHtmlSimpleType(XmlSchema outputSchema)
        {
            var simple = new XmlSchemaSimpleType { Name = StringHtml };
            simple.Namespaces.Add(Prefix, outputSchema.TargetNamespace);
            var restriction = new XmlSchemaSimpleTypeRestriction();
            simple.Content = restriction;
            restriction.BaseTypeName = new XmlQualifiedName("string", W3CSchemaNamespace);
            var annotation = new XmlSchemaAnnotation();
            var appinfo = new XmlSchemaAppInfo();
            annotation.Items.Add(appinfo);
            appinfo.Markup = TextToNodeArray("HTML");
            simple.Annotation = annotation;
            outputSchema.Items.Add(simple);
        }

        /// <summary>
        /// Adds an element for a field with listed values and a simple type "{type}.{field}"
        /// restricting it to those values. Example: type "Bug", field "Priority Level" gives
        /// element "PriorityLevel" of type "Bug.PriorityLevel".
        /// </summary>
        internal static void MakeEnumerationFields(string strCtName,
            XmlSchemaSequence sequence, XmlSchema outputSchema, XmlNode node)
        {
            var element = new XmlSchemaElement();
            element.Annotation = GetAnnotation(node);
            var requiredNode = node.SelectSingleNode("./REQUIRED");
            var attrName = node.Attributes["name"];
            var attrType = node.Attributes["type"];
            var strType = GetType(attrType);

            var strName = RemoveIllegalCharacters(attrName.Value);

            element.Name = strName;

            var schemaTypeName = new XmlQualifiedName(strCtName + "." + strName, outputSchema.TargetNamespace);

            element.SchemaTypeName = schemaTypeName;
            // A field is nillable and optional exactly when it has no REQUIRED child; required
            // fields occur exactly once.
            element.IsNillable = requiredNode == null;

            if (requiredNode == null)
            {
                // The raw type attribute (such as "HTML") is passed here, not the mapped name from
                // GetType, because GetMulitplicity compares against "HTML".
                var multiplicitys = GetMulitplicity(node.Attributes["refname"], attrType.Value);
                element.MaxOccursString = multiplicitys;
                element.MinOccurs = 0;
            }
            else
            {
                element.MaxOccurs = 1;
                element.MinOccurs = 1;
            }
            sequence.Items.Add(element);
            // Create '{type}.{fieldname}' which contains all allowed and suggested values within it.
            var ctElement = new XmlSchemaSimpleType { Name = strCtName + "." + strName };
            ctElement.Namespaces.Add(Prefix, outputSchema.TargetNamespace);
            var restriction = new XmlSchemaSimpleTypeRestriction();
            ctElement.Content = restriction;
            // The enumeration's base is the XSD built-in named by GetType, e.g. a "Integer" field
            // yields xs:integer values.
            restriction.BaseTypeName = new XmlQualifiedName(strType, W3CSchemaNamespace);
            XmlSchemaEnumerationFacet item = null;

            var valueNodeList = node.SelectNodes("ALLOWEDVALUES/LISTITEM");
            if (valueNodeList != null)
            {
                foreach (XmlNode valueNode in valueNodeList)
                {
                    if (valueNode.Attributes != null)
                    {
                        var value2 = valueNode.Attributes["value"].Value;
                        item = new XmlSchemaEnumerationFacet { Value = value2 };
                    }
                    if (item != null)
                    {
                        restriction.Facets.Add(item);
                    }
                }
            }
            // Suggested values also become enumeration facets, so the generated type accepts a
            // value from either list.
            valueNodeList = node.SelectNodes("SUGGESTEDVALUES/LISTITEM");
            if (valueNodeList != null)
            {
                foreach (XmlNode valueNode in valueNodeList)
                {
                    if (valueNode.Attributes != null)
                    {
                        var value2 = valueNode.Attributes["value"].Value;
                        item = new XmlSchemaEnumerationFacet { Value = value2 };
                    }

                    restriction.Facets.Add(item);
                }
            }
            // Add to schema
            outputSchema.Items.Add(ctElement);
        }

        /// <summary>
        /// Adds an element for a field without listed values, choosing its type from the field's
        /// type and refname and its occurrence from REQUIRED.
        /// </summary>
        internal static void MakeNormalFields(XmlNode node,
            XmlSchemaGroupBase sequence, XmlSchema outputSchema, bool enableWorkFlow = true)
        {
            var element = new XmlSchemaElement
            {
                Annotation = GetAnnotation(node)
            };

            var requiredNode = node.SelectSingleNode("./REQUIRED");
            var strName = node.Attributes["name"].Value;
            strName = RemoveIllegalCharacters(strName);
            element.Name = strName;
            var attrType = node.Attributes["type"];
            var strType = GetType(attrType);

            var attrRefType = node.Attributes["refname"];

            var multiplicitys = GetMulitplicity(attrRefType, attrType.Value);

            if (requiredNode == null)
            {
                XmlQualifiedName strTypeQuanlifiedName = null;
                // refname is read without a null check; CreateComplexTypeForWorkIetmType only
                // calls this for fields that have one.
                var fieldRefName = attrRefType.Value;
                switch (strType)
                {
                    case "html":
                        strTypeQuanlifiedName = new XmlQualifiedName(StringHtml, outputSchema.TargetNamespace);
                        break;
                    case "string":
                        // A refname in the System, Microsoft.VSTS.Common or Microsoft.VSTS.CMMI
                        // families ending in "By" or "To" is a user field: "System.AssignedTo" and
                        // "Microsoft.VSTS.Common.ActivatedBy" both map to SystemUser.
                        if (((fieldRefName.StartsWith("System") ||
                            fieldRefName.StartsWith("Microsoft.VSTS.Common") ||
                            fieldRefName.StartsWith("Microsoft.VSTS.CMMI"))) &&
                            (fieldRefName.EndsWith("By") || fieldRefName.EndsWith("To")))
                        {
                            strTypeQuanlifiedName = new XmlQualifiedName(SystemUser, outputSchema.TargetNamespace);
                        }
                        // These checks run after the user rule, so for an exact area or iteration
                        // refname the later assignment wins.
                        if (fieldRefName == SystemAreaAppInfo)
                        {
                            strTypeQuanlifiedName = new XmlQualifiedName(SystemAreaPath, outputSchema.TargetNamespace);
                        }
                        else if (fieldRefName == SystemIterationAppInfo)
                        {
                            strTypeQuanlifiedName = new XmlQualifiedName(SystemIterationPath, outputSchema.TargetNamespace);
                        }
                        // With workflow on, "System.State" maps to SystemState and "System.Reason"
                        // to SystemReason, overriding any earlier choice.
                        if (enableWorkFlow)
                        {
                            if ((fieldRefName.StartsWith("System") && fieldRefName.EndsWith("State")))
                            {
                                strTypeQuanlifiedName = new XmlQualifiedName(SystemState, outputSchema.TargetNamespace);
                            }
                            else if ((fieldRefName.StartsWith("System") && fieldRefName.EndsWith("Reason")))
                            {
                                strTypeQuanlifiedName = new XmlQualifiedName(SystemReason, outputSchema.TargetNamespace);
                            }
                        }
                        break;
                }
                // Anything not matched, including integer, double and dateTime, falls back to the
                // XSD built-in of the same name.
                if (strTypeQuanlifiedName == null)
                {
                    strTypeQuanlifiedName = new XmlQualifiedName(strType, W3CSchemaNamespace);
                }

                element.SchemaTypeName = strTypeQuanlifiedName;
                // Optional fields may be absent; their upper bound comes from GetMulitplicity,
                // e.g. an HTML field "Microsoft.VSTS.TCM.ReproSteps" gets "unbounded".
                element.MaxOccursString = multiplicitys;
                element.MinOccurs = 0;
            }
            else
            {
                // Required string and HTML fields occur exactly once, with strings limited to
                // non-blank text; other required types keep the computed upper bound but need at
                // least one.
                switch (strType)
                {
                    case "string":
                        XmlQualifiedName strTypeQuanlifiedName = new XmlQualifiedName(StringNotEmpty, outputSchema.TargetNamespace);
                        element.SchemaTypeName = strTypeQuanlifiedName;
                        element.MaxOccurs = 1;
                        element.MinOccurs = 1;
                        break;
                    case "html":
                        strTypeQuanlifiedName = new XmlQualifiedName(StringHtml, outputSchema.TargetNamespace);
                        element.SchemaTypeName = strTypeQuanlifiedName;
                        element.MaxOccurs = 1;
                        element.MinOccurs = 1;
                        break;
                    default:
                        strTypeQuanlifiedName = new XmlQualifiedName(strType, W3CSchemaNamespace);
                        element.SchemaTypeName = strTypeQuanlifiedName;
                        element.MaxOccursString = multiplicitys;
                        element.MinOccurs = 1;
                        break;
                }
            }

            element.IsNillable = requiredNode == null;
            sequence.Items.Add(element);
        }

        /// <summary>
        /// Maps work item field type names (case-sensitive) to XSD built-in names; "html" is a
        /// marker handled by callers, and any unlisted type, such as "PlainText", becomes "string".
        /// </summary>
        internal static string GetType(XmlAttribute xmlTypeAttribute)
        {
            var strType = xmlTypeAttribute.Value;
            switch (strType)
            {
                case "String":
                    {
                        return "string";
                    }
                case "Integer":
                    {
                        return "integer";
                    }
                case "DateTime":
                    {
                        return "dateTime";
                    }
                case "Double":
                    {
                        return "double";
                    }
                case "HTML":
                    {
                        return "html";
                    }
                default:
                    {
                        return "string";
                    }
            }
        }

        /// <summary>
        /// Returns "unbounded" only when the refname starts with "Microsoft.VSTS" and the type is
        /// exactly "HTML"; otherwise "1". Example: ("System.Description", "HTML") gives "1",
        /// ("Microsoft.VSTS.TCM.Steps", "HTML") gives "unbounded".
        /// </summary>
        internal static string GetMulitplicity(XmlAttribute xmlRefXmlTypeAttribute, string type)
        {
            if (!(xmlRefXmlTypeAttribute.Value.StartsWith("Microsoft.VSTS") &&
                type.Equals("HTML")))
            {
                return "1";
            }

            return Unbounded;
        }

        /// <summary>
        /// Turns a display name into an XML name: spaces, parentheses and angle brackets are
        /// dropped and "/" and ":" become "_". Example: "Remaining Work (hrs)" becomes
        /// "RemainingWorkhrs", "Area/Path" becomes "Area_Path".
        /// </summary>
        internal static string RemoveIllegalCharacters(string value)
        {
            string processedValue = value.Replace(" ", "");
            processedValue = processedValue.Replace("(", "");
            processedValue = processedValue.Replace(")", "");
            processedValue = processedValue.Replace("/", "_");
            processedValue = processedValue.Replace("<", "");
            processedValue = processedValue.Replace(">", "");
            processedValue = processedValue.Replace(":", "_");
            int value1;

            // XML names cannot start with a digit, so one is prefixed with "_": "1st Pass" becomes
            // "_1stPass". An empty result is returned as is.
            if (processedValue.Length > 0 && int.TryParse(processedValue.Substring(0, 1), out value1))
            {
                processedValue = "_" + processedValue;
            }

            return processedValue;
        }

        /// <summary>
        /// Call after GetDefaultSchema, passing the xs:all it returned. Only the first WORKITEMTYPE
        /// in the document is processed per call.
        /// </summary>
        internal static void CreateComplexTypeForWorkIetmType(XmlDocument doc, XmlSchema outputSchema, System.Xml.Schema.XmlSchemaAll all, List<XmlSchemaComplexType> complexTypes, bool supportHierarchySchema, bool enableWorkFlow = true)
        {
            var stopwatch = LoggingHelper.LogOperationStart(typeof(TfsHepler), "CreateComplexTypeForWorkIetmType");

            var rootNode = doc.DocumentElement;
            if (rootNode != null)
            {
                // create schema complex type for each work item type node.
                var typeNodeAttr = rootNode.SelectSingleNode("//WORKITEMTYPE/@name");
                if (typeNodeAttr == null)
                {
                    return;
                }

                // The cleaned type name serves as the complex type name, the element name inside
                // the group, and the prefix of enumeration type names.
                var ctName = RemoveIllegalCharacters(typeNodeAttr.Value);

                var type = new XmlSchemaComplexType();
                type.Name = ctName;

                type.Namespaces.Add(Prefix, outputSchema.TargetNamespace);
                // The type is recorded in the caller's list as well as in the schema itself below.
                complexTypes.Add(type);

                // Each work item type gets an optional "{type}Group" child of Root; since Root
                // uses xs:all, each group appears at most once, in any order.
                var xmlSchemaElement = new XmlSchemaElement()
                {
                    Name = ctName + Group,
                    MinOccurs = 0
                };
                all.Items.Add(xmlSchemaElement);

                var xmlSchemaComplexType = new XmlSchemaComplexType();
                xmlSchemaComplexType.Namespaces.Add(Prefix, outputSchema.TargetNamespace);

                // Inside the group, one or more "{type}" elements of the named complex type may
                // repeat.
                var workItemSchemaSequence = new XmlSchemaSequence() { MinOccurs = 1, MaxOccursString = Unbounded };
                xmlSchemaComplexType.Particle = workItemSchemaSequence;
                xmlSchemaElement.SchemaType = xmlSchemaComplexType;

                // Add reference in group type
                var complexElement = new XmlSchemaElement()
                {
                    Name = ctName,
                    SchemaTypeName = new XmlQualifiedName(ctName, outputSchema.TargetNamespace)
                };
                workItemSchemaSequence.Items.Add(complexElement);

                type.Annotation = GetAnnotation(typeNodeAttr);

                XmlSchemaSequence sequence = new XmlSchemaSequence();
                type.Particle = sequence;
                outputSchema.Items.Add(type);

                // create elements for the work item type.
                // Add elements based on FIELDS element
                var fieldNodes = rootNode.SelectNodes("//WORKITEMTYPE/FIELDS/FIELD");
                if (fieldNodes == null)
                {
                    return;
                }
                foreach (XmlNode fieldNode in fieldNodes)
                {
                    if (fieldNode == null) continue;
                    var refFieldAttr2 = fieldNode.Attributes["refname"];
                    if (refFieldAttr2 == null) continue;
                    var fieldRefValue = refFieldAttr2.Value;
                    // A field becomes an element only when some form Control binds it through
                    // FieldName, or when it is "System.Id", which is kept even when not on the
                    // form.
                    var formControlNodes = rootNode.SelectNodes("//WORKITEMTYPE/FORM//Control[@FieldName='" + fieldRefValue + "']");
                    if ((formControlNodes != null && formControlNodes.Count != 0) || fieldRefValue == "System.Id")
                    {
                        var allowedValueNodes = fieldNode.SelectNodes("ALLOWEDVALUES/LISTITEM");
                        var suggestedValueNodes = fieldNode.SelectNodes("SUGGESTEDVALUES/LISTITEM");
                        if (allowedValueNodes != null && suggestedValueNodes != null)
                        {
                            // Fields with no allowed or suggested values become normal elements;
                            // any listed value routes them to the enumeration path.
                            if (allowedValueNodes.Count + suggestedValueNodes.Count == 0)
                            {
                                MakeNormalFields(fieldNode, sequence, outputSchema, enableWorkFlow);
                            }
                            else
                            {
                                MakeEnumerationFields(ctName, sequence, outputSchema, fieldNode);
                            }
                        }
                    }
                }

                // With hierarchy support, each work item type's sequence ends with a reference to
                // the WorkItemGroup group, after all field elements.
                if (supportHierarchySchema)
                {
                    //Add Related WorkItem Reference
                    AddGroupReference(sequence, outputSchema);
                }
            }

            LoggingHelper.LogOperationEnd(typeof(TfsHepler), stopwatch, "CreateComplexTypeForWorkIetmType");
        }


        private static void AddGroupReference(XmlSchemaSequence sequence, XmlSchema outputSchema)
        {
            var relatedElement = new XmlSchemaGroupRef()
            {
                RefName = new XmlQualifiedName(WorkitemGroup, outputSchema.TargetNamespace)
            };

            sequence.Items.Add(relatedElement);
        }

        /// <summary>
        /// Returns the schema and, through the out parameter, the xs:all of Root so that work item
        /// type groups can be appended to it later.
        /// </summary>
        internal static XmlSchema GetDefaultSchema(string targetNameSpace, out System.Xml.Schema.XmlSchemaAll all)
        {
            var outputSchema = new XmlSchema { TargetNamespace = targetNameSpace };
            outputSchema.Namespaces.Add(Prefix, targetNameSpace);

            // Create root element.         
            var xmlSchemaElement = new XmlSchemaElement { Name = RootElementName };
            xmlSchemaElement.Namespaces.Add(Prefix, targetNameSpace);

            var complexType = new XmlSchemaComplexType();
            all = new XmlSchemaAll();

            complexType.Particle = all;
            xmlSchemaElement.SchemaType = complexType;

            outputSchema.Items.Add(xmlSchemaElement);
            return outputSchema;
        }

        public static string GetGenericXpathVersion2(string inputXpath)
        {
            if (string.IsNullOrEmpty(inputXpath))
            {
                return string.Empty;
            }

            var strXpath = string.Empty;
            var tags = inputXpath.Split('/');
            foreach (string tag in tags)
            {
                if (!string.IsNullOrEmpty(tag))
                {
                    var nameparts = tag.Split(':');
              
                    var strTemp = string.Empty;
                    if (nameparts.Count() > 1)
                    {
                        var prefix = nameparts[0];
                        // Only the leading prefix of the step is replaced; the local name and any
                        // predicate stay as they are.
                        strTemp = "*" + tag.Substring(prefix.Length);
                    }                   
                    else
                    {
                        
                        // An unprefixed step just gets "*:" in front, with any predicate left
                        // attached.
                        strTemp = tag.Insert(0, "*:");
                    }
                    strXpath += "/" + strTemp;
                  
                }
            }

            return strXpath;
        }

        public static string GetGenericXpathVersion1(string inputXpath)
        {
            const string resultXpath = "/*[local-name()='";
            if (string.IsNullOrEmpty(inputXpath))
            {
                return string.Empty;
            }

            var strXpath = string.Empty;
            var tags = inputXpath.Split('/');
            foreach (string tag in tags)
            {
                if (!string.IsNullOrEmpty(tag))
                {
                    var strTemp = string.Empty;
                    var tagName = string.Empty;
                    var predication = string.Empty;


                    var blnPredicate = tag.Contains("[");
                    if (blnPredicate)
                    {
                        // Everything from the first "[" to the end of the step is kept verbatim
                        // and re-attached after the name test.
                        predication = tag.Substring(tag.IndexOf("[", StringComparison.Ordinal)); //split predication part
                    }
                    var nameparts = tag.Split(':');

                    if (nameparts.Count() > 1)
                    {
                        // With a prefix, the name is the text after the first colon up to "[":
                        // "ns:Bug[1]" gives "Bug".
                        tagName = nameparts[1].Substring(0, blnPredicate ? nameparts[1].IndexOf('[') : nameparts[1].Length);
                    }
                    else
                    {
                        tagName = blnPredicate ? nameparts[0].Substring(0, nameparts[0].IndexOf('[')) : nameparts[0];
                    }

                    strTemp = resultXpath + tagName + "']";

                    if (blnPredicate)
                    {
                        strTemp += predication;
                    }
                    strXpath += strTemp;
                }
            }

            return strXpath;
        }

        /// <summary>
        /// Get process templates library location relative to a folder
        /// </summary>
        /// <param name="directoryInfo">folder</param>
        /// <param name="processTemplatesLibrary1">WorkItems.xml</param>
        /// <returns>false - if not found</returns>
        public static bool GetDirectory(DirectoryInfo directoryInfo, out FileInfo processTemplatesLibrary1)
        {
            try
            {
                // Looks only in a direct child folder named "WorkItem Tracking" for a file called
                // workitems.xml, compared case-insensitively.
                var workItemFolder =
                    directoryInfo.GetDirectories("WorkItem Tracking").FirstOrDefault();

                if (workItemFolder != null)
                {
                    //  server location WorkItem Tracking/WorkItem.xml
                    var filesInFolder1 = workItemFolder.GetFiles().ToList();
                    var libraryFile1 =
                        filesInFolder1.Find(file => file.Name.ToLower() == "workitems.xml");
                    processTemplatesLibrary1 = libraryFile1; 
                    // Success means the file was found; the out parameter is null whenever false
                    // is returned, including after a logged exception.
                    return libraryFile1 != null;
                }
                processTemplatesLibrary1 = null;
                return false;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(TfsHepler), ex);
            }
            processTemplatesLibrary1 = null;
            return false;
        }

        public static void OpenExistingConnection(ConnectionInfo connection)
        {
            // Only a closed connection with a non-empty connection string is opened; open,
            // connecting or unconfigured ones are left untouched.
            if (connection == null) return;
            if (connection.State != ConnectionState.Closed || string.IsNullOrEmpty(connection.ConnectionString)) return;

            connection.Open(null, false, null);
        }

        public static WorkItemWrapper GetWorkItemById(ConnectionInfo connectionInfo, int workItemId)
        {
            return null; 
        }

        public static XDocument GenerateData(ConnectionInfo tfsConnection, List<WorkItemWrapper> list, bool checkedGetLinkedWorkItem)
        {
            return null;
        }

        public static XDocument GenerateData(ConnectionInfo tfsConnection, List<WorkItemWrapper> workItemWrappers)
        {
            // A null or closed connection gives null.
            if (tfsConnection == null || tfsConnection.State == ConnectionState.Closed)
            {
                return null;
            }

            var targetNameSpace = tfsConnection.TargetNameSpace;
            var xmlDocument = new XmlDocument();
            // The schema location pairs the target namespace with GeneratedSchemaDotXsd, whose
            // leading space separates the two parts.
            var schemaLocation = targetNameSpace + GeneratedSchemaDotXsd;
            var schemaLocationAttribute = xmlDocument.CreateAttribute(XsiPrefix, SchemaLocationAttribute, XmlInstanceURI);
            schemaLocationAttribute.Value = schemaLocation;
            xmlDocument.Prefix = Prefix;

            // Root is created in the target namespace with the "ns" prefix, matching the Root
            // element declared by GetDefaultSchema.
            var rootElement = xmlDocument.CreateElement(Prefix, RootElementName, targetNameSpace);
            rootElement.Attributes.Append(schemaLocationAttribute);
            xmlDocument.AppendChild(rootElement);
            if (xmlDocument.DocumentElement == null)
            {
                return null;
            }

            // The XmlDocument is converted to an XDocument by serializing it and parsing the text
            // again.
            return XDocument.Parse(xmlDocument.OuterXml);
        }
    }
}
