/*
 * Builds and fills Word content controls for hierarchical query results, on top of the shared
 * query import logic. The protected ApplyDefaultTemplate generates controls from the schema,
 * collects them, and passes them to TemplateProcessEnds together with the remaining mappings; it
 * then stores the group counter as the repository's LastUniqueMax. TemplateProcessEnds reads each
 * control's tag and finds the schema element it names. It takes the first mapping group that still
 * has an unmapped entry for that element, and writes that entry's value into the control. Controls
 * with no matching entry are recorded as having no data. The public ApplyDefaultTemplate produces
 * the control markup from a heading template with one form child.
 */
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using NTemplate;
using SmartOffice.TFSLibrary;
using SmartOffice.Word.BusinessLogic;
using SmartOffice.Word.OpenXml.TemplateLibrary.GroupTemplates;
using SmartOffice.Word.TemplateLibrary;
using SmartWordInterface;
using EVLENO.BaseWordAddIn;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Utility;
using EVLENO.XSD;

namespace SmartOffice.Word.OpenXml.BusinessLogic
{/// <summary>
    /// Implementation for hierarchical heirarchical queries
    /// </summary>
    public class HierarchicalQueryBasedDataImport : QueryImportBusinessLogic
    {
        public HierarchicalQueryBasedDataImport(List<DynamicTemplate> allDynamicTemplates, DataSource dataSource, GenericControlRepository repository, IDocumentGeneratorCallBack callBack) : base(allDynamicTemplates, dataSource, repository, callBack)
        {
        }

        /// <summary>
        /// Filters for this import are the form filters of the given element, which may be left
        /// null.
        /// </summary>
        protected override List<DataFilter> GetFilter(Element element = null)
        {
            return DataImportBusinessLogic.GetFormFilter(element);
        }

        public override void TemplateProcessEnds(List<DataToTemplateMapping> dataToTemplateMappings, List<SdtElement> controls, WordprocessingDocument wordprocessingDocument, ConnectionInfo connectionInfo, DataContextTag dataContextTag, bool enableWorkFlow = false)
        {
            //Start - Log Operation
            long lOperationStartTime = LoggingHelper.LogOperationStart(GetType(), "TemplateProcessEnds");
            // With no mappings there is nothing to bind; the end of the operation is logged before
            // returning so start and end entries stay paired.
            if (dataToTemplateMappings.Count == 0)
            {
                //End - Log Operation
                LoggingHelper.LogOperationEnd(GetType(), lOperationStartTime, "TemplateProcessEnds");
                return;
            }

            // Null entries and group entries (IsGroup) are dropped before grouping by GroupId;
            // GroupBy is deferred, so each enumeration below regroups the same filtered list.
            var dataToTemplateMappingGroups = dataToTemplateMappings.FindAll(dtm => dtm != null && !dtm.IsGroup).GroupBy(dtm => dtm.GroupId);
            var anyControlMapped = false;
            foreach (var sdt in controls)
            {
                var tags = sdt.Descendants<Tag>().FirstOrDefault();

                if (tags == null)
                {
                    continue;
                }

                // The tag value is comma separated: "x,y" yields "y" and a single "y" yields "y",
                // so with two or more parts the second one names the XSD element.
                string[] allTags = tags.Val.InnerText.Split(',');
                var tag = allTags.Count() > 1 ? allTags[1] : allTags[0];

                var elementByXsdTag = _DataSource.Schema.GetElementByXsdTag(tag);
                IGrouping<string, DataToTemplateMapping> groupData = null;
                
                // Groups are searched in the order their GroupId first appears, and the first
                // group with at least one unmapped entry for this element is chosen.
                foreach (var grp in dataToTemplateMappingGroups)
                {
                    //Get count of specific elements in group
                    var groupCount = GetGroupCount(grp, elementByXsdTag);
                    if (grp != null && groupCount > 0)
                    {
                        groupData = grp;
                        break;
                    }
                }
                
                // No group has an unmapped entry for this element, so the control is recorded with
                // no data and the next control is processed.
                if (groupData == null)
                {
                    var sdtId = sdt.Descendants<SdtId>().FirstOrDefault();
                    AddOpenXmlMappingforNoData(sdtId, dataContextTag.SmartPartDataElement, false, null);
                    continue;
                }
                // Within the chosen group the first unmapped entry is taken whose element is the
                // same object, or has the same ComplexType and Name; this is the same test
                // GetGroupCount uses.
                var mapping = groupData.ToList().Find(
                        dataToTemp => dataToTemp.IsMapped == false && dataToTemp.Element != null &&
                            (dataToTemp.Element == elementByXsdTag ||
                             (dataToTemp.Element.ComplexType == elementByXsdTag.ComplexType && dataToTemp.Element.Name == elementByXsdTag.Name)
                            )
                    );

                if (mapping != null)
                {
                    // anyControlMapped is overwritten on each assignment, so after the loop it
                    // holds the result of the most recent SetControlValue call.
                    anyControlMapped = SetControlValue(wordprocessingDocument, sdt, mapping,
                        dataContextTag.SmartPartDataElement, dataContextTag.PageWidth, GenericControlRepository.IsReportingProcess);
                    OpenXmlDocumentGeneratorBusinessLogic.UpdateIdHyperlinkRelationship(wordprocessingDocument, dataContextTag, mapping, sdt);
                    continue;
                }

                var sdtId1 = sdt.Descendants<SdtId>().FirstOrDefault();
                AddOpenXmlMappingforNoData(sdtId1, dataContextTag.SmartPartDataElement, false, null);

            }
            // Progress is updated here only when that last recorded result is false.
            if (anyControlMapped == false)
            {
                UpdateProgress(dataContextTag.SmartPartDataElement);
            }
            //End - Log Operation
            LoggingHelper.LogOperationEnd(GetType(), lOperationStartTime, "TemplateProcessEnds");
        }

        /// <summary>
        /// Counts the group's unmapped entries that match the element by reference or by
        /// ComplexType and Name; a null element gives 0.
        /// </summary>
        private int GetGroupCount(IGrouping<string, DataToTemplateMapping> grp, Element elementByXsdTag)
        {
            var groupCount = 0;
            foreach (var item in grp)
            {
                if (elementByXsdTag == null || item.Element == null || item.IsMapped)
                {
                    continue;
                }
                if (item.Element == elementByXsdTag ||
                    (item.Element.ComplexType == elementByXsdTag.ComplexType && item.Element.Name == elementByXsdTag.Name))
                {
                    groupCount++;
                }
                
            }
            return groupCount;
        }

        /// <summary>
        ///     apply default template on passed element
        /// </summary>
        /// <param name="dataToTemplateMapping">XSD element, for which c.c should be created</param>
        /// <param name="dataContextTag">Keeps all element in one document</param>
        /// <param name="wordDocument">host document</param>
        /// <param name="body">Body of the document</param>
        /// <param name="dataToTemplateMappings">list of remaining XSD elements</param>
        protected override void ApplyDefaultTemplate(WordprocessingDocument wordDocument, DataToTemplateMapping dataToTemplateMapping, DataContextTag dataContextTag, Body body, List<DataToTemplateMapping> dataToTemplateMappings)
        {
            //Start - Log Operation
            long lOperationStartTime = LoggingHelper.LogOperationStart(GetType(), "ApplyDefaultTemplate");
            // The hyperlink element is set before the controls are built and cleared right after,
            // so it affects only this template's output.
            SetHyperlinkElement(dataToTemplateMapping, dataContextTag);
            var controlList = ApplyTemplateFromSchema(dataToTemplateMapping, dataContextTag, wordDocument);
            dataContextTag.HyperlinkElement = null;
            dataContextTag.Hyperlink = null;

            var allControls = new List<SdtElement>();
            try
            {
                if (controlList != null)
                {
                    // The group counter advances once per non-null control list, before the
                    // control ids are made unique.
                    GroupCounter++;
                    foreach (var openXmlElement in controlList)
                    {
                        if (openXmlElement == null)
                        {
                            continue;
                        }

                        SetUniquecontentControlIds(openXmlElement, false);
                        var listOfControls = new List<SdtElement>();
                        // A top-level block control is taken as it is; for any other element, its
                        // nested block controls are collected instead.
                        if (openXmlElement is SdtBlock)
                        {
                            listOfControls.Add(openXmlElement as SdtElement);
                        }
                        else
                        {
                            listOfControls = openXmlElement.Descendants<SdtBlock>().Cast<SdtElement>().ToList();
                        }

                        allControls.AddRange(listOfControls);
                        // Run-level controls are added only while no block controls have been
                        // collected from any element so far. For example, once the first element
                        // yields a block, later elements' run controls are skipped.
                        if (allControls.Count == 0)
                        {
                            var descandantControls = openXmlElement.Descendants<SdtRun>().Cast<SdtElement>().ToList();
                            allControls.AddRange(descandantControls);
                        }

                    }
                }

                //For SmartPart C.c Unique Id's passing single object. So that it would be increamental
                TemplateProcessEnds(dataToTemplateMappings, allControls, wordDocument, null, dataContextTag, false);

                // Post-increment stores the counter's value from before this increment as
                // LastUniqueMax.
                var counter = GroupCounter++;
                dataContextTag.Repository.EvlenoProperty.LastUniqueMax = counter;

            }
            catch (System.Exception ex)
            {
                // Failures while collecting or binding controls are logged and not rethrown, so
                // the end of the operation is still logged.
                LoggingHelper.LogException(GetType(), ex);
            }

            //End - Log Operation
            LoggingHelper.LogOperationEnd(GetType(), lOperationStartTime, "ApplyDefaultTemplate");
        }

        //Get last level of Heirarchical Group Element Mapping
        private KeyValuePair<string, OpenxmlMapping> GetLastHeirarchicalMapping(KeyValuePair<string, OpenxmlMapping> lastSibling, List<KeyValuePair<string, OpenxmlMapping>> openXmlMapping, Body body)
        {
            //Start - Log Operation
            long lOperationStartTime = LoggingHelper.LogOperationStart(GetType(), "GetLastHeirarchicalMapping");
            // Returns a default pair, with a null key and value, when there are no mappings or the
            // reference mapping has no value.
            if (openXmlMapping == null || lastSibling.Value == null)
            {
                return new KeyValuePair<string, OpenxmlMapping>();
            }
            //Get all level AddXml Element of similar structure (Get all Siblings)
            var mappedElement = openXmlMapping.FindAll(map =>
                {
                    if (map.Value == null || map.Value.GroupXpath == null || lastSibling.Value.GroupXpath == null)
                    {
                        return false;
                    }
                    var lastSlash = map.Value.GroupXpath.LastIndexOf('/');
                    if (map.Value.SmartPartDataElementXPath == lastSibling.Value.SmartPartDataElementXPath)
                    {
                        return true;
                    }
                    // When the last slash lies beyond the reference path's length, the comparison
                    // length is cut to that length minus one.
                    var siblingLength = lastSlash > lastSibling.Value.GroupXpath.Length ? lastSibling.Value.GroupXpath.Length - 1 : lastSlash;
                    return map.Value.GroupXpath.Substring(0, lastSlash) == lastSibling.Value.GroupXpath.Substring(0, siblingLength);
                });
            //Get First mapped XmlElement
            var lastElementMapping = mappedElement[0];
            var lastElementSdtIdLogStart = LoggingHelper.LogOperationStart(GetType(), "Searching Control by id");
            var controlId = lastElementMapping.Value.ControlId;
            // All SdtId elements are listed once and matched to a mapping when their Val text
            // equals the mapping's ControlId.
            var bodyElements = body.Descendants<SdtId>().ToList();
            var maxSdtId = bodyElements.FirstOrDefault(id => (string)id.Val == controlId);
            LoggingHelper.LogOperationEnd(GetType(), lastElementSdtIdLogStart, "Searching Control by id");
            var currentGroupMap = lastElementMapping;
            var foreachLogStart = LoggingHelper.LogOperationStart(GetType(), "foreach loop");
            for (int i = 1; i < mappedElement.Count; i++)
            {
                var currentGroup = mappedElement[i];
                var currentGroupControlId = bodyElements.FirstOrDefault(id => (string)id.Val == currentGroup.Value.ControlId);
                //find the max sdt Id; It will get the last element mapping
                var containLogStart = LoggingHelper.LogOperationStart(GetType(), "currentGroupControlId.IsAfter(maxSdtIdCopy);");
                // IsAfter compares positions in document order, so the candidate moves to any
                // sibling whose control comes later in the body; siblings with no control found
                // are skipped.
                if (currentGroupControlId != null && currentGroupControlId.IsAfter(maxSdtId))
                {
                    maxSdtId = currentGroupControlId;
                    currentGroupMap = currentGroup;
                }
                LoggingHelper.LogOperationEnd(GetType(), containLogStart, "currentGroupControlId.IsAfter(maxSdtIdCopy);");
            }
            //End - Log Operation
            LoggingHelper.LogOperationEnd(GetType(), foreachLogStart, "foreach loop");
            LoggingHelper.LogOperationEnd(GetType(), lOperationStartTime, "GetLastHeirarchicalMapping");
            return currentGroupMap;
        }

        private static IEnumerable<System.Xml.Linq.XElement> GetChildGroupNodes(System.Xml.Linq.XElement xElement)
        {
            // Keeps only the direct children that have child elements of their own, that is, the
            // group nodes.
            return xElement.Elements().Where(elem => elem.HasElements);
        }

        /// <summary>
        /// Apply default template
        /// </summary>
        /// <param name="dataContextTag"></param>
        /// <param name="wordDocument"></param>
        /// <param name="isApplyFormTemplate"></param>
        /// <returns></returns>
        public override List<OpenXmlElement> ApplyDefaultTemplate(DataContextTag dataContextTag, WordprocessingDocument wordDocument, bool isApplyFormTemplate = false)
        {
            //Start - Log Operation
            long lOperationStartTime = LoggingHelper.LogOperationStart(GetType(), "ApplyDefaultTemplate");
            // The heading template gets a single SimpleFormTemplate child, and applying the
            // heading also applies that child to the same data context.
            var head = new ContentControlHeadingTemplate();

            var list = new SimpleFormTemplate();

            head.Children = new List<ITemplate<DataContextTag, List<OpenXmlElement>>> { list };
            //Get the XML By applying the Heirarchical Content Control Header Template which proceed with the Chield templates
            var xml = head.ApplyTemplate(dataContextTag);
            //End - Log Operation
            LoggingHelper.LogOperationEnd(GetType(), lOperationStartTime, "ApplyDefaultTemplate");
            return xml;
        }


    }
}
