using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SmartOffice.TFSLibrary;
using SmartOffice.Word.TemplateLibrary;
using SmartWordInterface;
using EVLENO.BaseWordAddIn;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.Utility;
using EVLENO.XSD;
using Microsoft.Office.Interop.Word;
using NTemplate;
using JaltaNix.Word.BusinessLogic;


namespace SmartOffice.Word.BusinessLogic
{
    public class HeirarchicalQueryBasedDataImport : QueryBasedDataImport
    {
        public HeirarchicalQueryBasedDataImport(IWordApplication wordApplication, QueryInfo queryInfo, IEnumerable<ITemplate<DataContextTag, string>> allTemplates,List<DynamicTemplate> allDynamicTemplates, Document activeDocument):
            base(wordApplication, queryInfo, allTemplates, allDynamicTemplates, activeDocument)
        {
        }

        /// <summary>
        /// Moves the selection to the position where the imported contents are to be inserted.
        /// </summary>
        /// <param name="templateRange"></param>
        /// <param name="document"></param>
        /// <param name="isExternalDataSource"></param>
        protected override void SetInputPosition(int templateRange, Document document, bool isExternalDataSource)
        {
            if (isExternalDataSource)
            {
                document.Content.Paragraphs.Add();
                // For an external source the content is always placed in a new paragraph at the
                // very end of the document.
                templateRange = document.Paragraphs.Last.Range.Start;
                GoToApplicableRange(templateRange);
            }
            else
            {

                // A paragraph is inserted first when the selection holds text or the query block
                // still shows its placeholder, so the import does not write into that content.
                if (document.Application.Selection.Range.Text != null || _queryBlockControl.ShowingPlaceHolder)
                    InsertParagraph();

                var endRange = _queryBlockControl.GetEndRange();

                // The target is two characters past the template range, capped at two past the
                // block's end range, so insertion stays at or just after the query block.
                if ((templateRange + 2) > endRange)
                    GoToApplicableRange(endRange + 2);
                else
                    GoToApplicableRange(templateRange + 2);

                // The trailing paragraph gives the imported content its own line at the chosen
                // position.
                InsertParagraph();
            }
        }
        /// <summary>
        /// Process the imported attribute such as title, id of work item get recorded.
        /// </summary>
        /// <param name="xElement"></param>
        /// <param name="repository"></param>
        /// <returns></returns>
        protected override bool WorkItemImported(XElement xElement, ContentControlRepository repository)
        {
            IEnumerable<string> list = LanguagePack.GetList(MyField.Id).ToList<string>().Select<string, string>(new Func<string, string>(s => s.ToLower())).Distinct<string>();

            var wiId = xElement.Elements().FirstOrDefault(elem => list.Contains(elem.Name.LocalName));            

            // This override always returns false.
            return false;
        }

        /// <summary>
        /// Check the existance of data entity for current row of data entity for schema based group document DG scenario.
        /// </summary>
        /// <param name="contentControls">Collection of only those entity controls which are inside group control.</param>
        /// <param name="dataToTemplate">Record data entity property values</param>
        /// <param name="repository"></param>
        /// <param name="parentEntityExists">Check if the record deals with the parentEntity are existing or not.</param>
        /// <returns>bool value based on entity control present exist/ does not exist</returns>
        public override bool CheckExistenceofEntityInRow(List<BaseContentControl> contentControls, DataToTemplateMapping dataToTemplate, ContentControlRepository repository, out bool parentEntityExists)
        {
            // Find out the indivitual entity control from content controls using matching xsdtag.
            var currentEntityControl = contentControls.Find(baseContentControl =>
            {
                var xsdTagOfContentControl = new XsdTag(baseContentControl.Element);
                // The first pass matches a control whose group tag equals the record's XSD tag.
                // Only when none matches is a sibling record's id used below.
                if (xsdTagOfContentControl.GroupTag == dataToTemplate.XsdTag)
                    return true;
                return false;               
            });

            var parentOfXNode = dataToTemplate.Xelement.Parent;
            if(currentEntityControl == null)
            {
                var lastElementNode = dataToTemplate.LastElement;
                XElement siblingElement = null;

                // A last element with no children is a field value, so its parent is the record to
                // compare against. A last element with children counts as a sibling only when it
                // shares this record's parent.
                if(lastElementNode != null && !lastElementNode.HasElements)
                {
                    if(lastElementNode.Parent != null)
                        siblingElement = lastElementNode.Parent;
                }
                else if(lastElementNode != null && lastElementNode.HasElements && lastElementNode.Parent == parentOfXNode)
                {
                    siblingElement = lastElementNode;
                }

                if (siblingElement != null)
                {
                    List<string> listid = LanguagePack.GetList(default(MyField)).Select(x => x.ToLower()).Distinct().ToList();

                    var wiId = siblingElement.Elements().FirstOrDefault(elem => listid.Contains(elem.Name.LocalName.ToLower()));
                    if (wiId != null)
                    {
                        var siblindId = wiId.Value;
                        // The sibling's id value is matched against the SysRef ids of the
                        // controls. A control whose SysRef is null is skipped, which keeps Exists
                        // from being called on null.
                        currentEntityControl = contentControls.Find(baseContentControl => baseContentControl.MetaInfo.SysRef != null && baseContentControl.MetaInfo.SysRef.Exists(sysRef => sysRef.Id == siblindId));
                    }
                }

            }


            if (currentEntityControl == null)
            {
                parentEntityExists = false;
                return false;
            }

            // When the parent group of the matched control is itself in the list, the method
            // reports the parent as existing and returns false without checking the control
            // counts.
            parentEntityExists = contentControls.Exists(baseCc => baseCc != null && baseCc.GroupId == currentEntityControl.ParentId);

            if (parentEntityExists)
            {
                return false;
            }            

            //Entity control is existing.
            //Check all controls of current data context level and parent are present or not
            //Caching does not include parent control so compare it with repository.
            var groupId = currentEntityControl.GroupId;
            // Parent controls are not cached, so the count from the repository is the full set for
            // this group. A mismatch means some controls of the group are missing from the given
            // list, so the row is treated as not existing.
            var controlCountsOfdataContext = repository.BaseContentControls.Count(baseCc => baseCc.GroupId == groupId);
            var controlCountFromContentControlients = contentControls.Count(baseCc=> baseCc.GroupId == groupId);
            if(controlCountFromContentControlients != controlCountsOfdataContext)
                return false;
           return true;
        }

        /// <summary>
        /// Method for applying the template to given data record.
        /// </summary>
        /// <param name="allChildNodes"></param>
        /// <param name="templateRange"></param>
        /// <param name="connectionInfo"></param>
        /// <param name="dataToTemplateMapping"></param>
        protected override void ApplyTemplateFromSchema(List<XElement> allChildNodes, int templateRange, ConnectionInfo connectionInfo, DataToTemplateMapping dataToTemplateMapping,
            List<DynamicTemplate> currentDocumentSmartParts, ContentControlRepository contentControlRepository, DataSource dataSource, IWordApplication wordApplication, bool isExternalDataSource, bool applyDefaultTemplate, bool enableWorkFlow = false)
        {
            var siblingDataToTemplateTemp = new List<DataToTemplateMapping>();
            ReadHierarchyOfNode(dataToTemplateMapping.Xelement, dataSource, siblingDataToTemplateTemp);
            //Need to find out it is a new or Old row of group.
            //Check if the all element required for the group is available in current node.
            //Just checking if the row contains element
            var insertClass = dataToTemplateMapping.Xelement.Elements().Any(elem => elem.HasElements);
            // Controls are cached from this point, so CachedControls below returns only the
            // controls created by ApplyDefaultTemplate for this record.
            contentControlRepository.RecordNewControls(false);

            //Calculate group level of nested work item.
            var groupLevel = dataToTemplateMapping.Xpath.Count(c => c == '/') - 2;
            var dataContextTag = new DataContextTag(wordApplication)
                                     {
                                         Element = dataToTemplateMapping.Element,
                                         ElementCode = dataToTemplateMapping.XsdTag,
                                         Filter = insertClass ? DataImportBusinessLogic.GetFormFilter(dataToTemplateMapping.Element) : DataImportBusinessLogic.GetTableFilter(dataToTemplateMapping.Element),
                                         Sort = new TfsFieldSort(),
                                         GroupLevel = groupLevel,
                                         PageWidth = contentControlRepository.PageWidth,
                                     };
            try
            {
                templateRange = WordSmartApplication.ActiveDocument.Application.Selection.End;
                if (insertClass)
                {
                    // Form-style rows start on a fresh paragraph after the selection, and the
                    // insert position is read again after it.
                    WordSmartApplication.ActiveDocument.Application.Selection.InsertParagraphAfter();
                    templateRange = WordSmartApplication.ActiveDocument.Application.Selection.End;
                }
                int range = templateRange;

                ApplyDefaultTemplate(dataContextTag, range, contentControlRepository, insertClass);

                //find the newly inserted controls and add them to the ATTRIBUTECC groups created for new row (in case of new row)
                var list = contentControlRepository.CachedControls();
                if (list.Count > 0)
                {
                    try
                    {
                        // Indenting is best effort. A failure on one control stops the remaining
                        // indents but still lets SetParent link the new controls to their parent
                        // group.
                        list.ForEach(new Action<BaseContentControl>(cc =>
                        {
                            if (dataContextTag.GroupLevel > 1 && !cc.InsideTable)
                                cc.Control.Range.Paragraphs.Indent();
                        }));
                    }
                    catch //Keep Eating Exception
                    {
                    }

                    // Links the newly created controls to the group of their parent record so
                    // later lookups by ParentId and GroupId can find them.
                    GroupManager.SetParent(list, contentControlRepository, dataToTemplateMapping.Xelement);

                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Find immediate control for hierarchical group documents
        /// </summary>
        /// <param name="dataToTemplateMapping"></param>
        /// <param name="repository"></param>
        /// <returns></returns>
        internal override BaseContentControl FindImediateContentControl(DataToTemplateMapping dataToTemplateMapping, ContentControlRepository repository, DataSource dataSource)
        {


            long startTime = LoggingHelper.LogOperationStart(GetType(), "FindImediateControl");

            // Without a data source there is nothing to resolve, so the method returns null right
            // away.
            if (dataSource == null)
                return null;

            var xNode = dataToTemplateMapping.Xelement;
            BaseContentControl parentGroupContentControl = null;

            if (xNode.Parent != null)
            {
                var xParent = xNode.Parent;
                if (xParent.HasElements)
                {
                    IEnumerable<string> list = LanguagePack.GetList(MyField.Id).ToList().Select(s => s.ToLower()).Distinct();
                    var wiId = xParent.Elements().FirstOrDefault(elem => list.Contains(elem.Name.LocalName.ToLower()));

                    List<BaseContentControl> all = _queryBlockControl.BaseContentControls;
                    // The id field is matched by lower-cased local name against all language
                    // variants of the id field name. When the parent has no id element, wiId is
                    // null and no control matches.
                    parentGroupContentControl = all.Find(baseCc => baseCc.MetaInfo != null && baseCc.MetaInfo.SysRef.Count > 0 && baseCc.MetaInfo.SysRef.Exists(sysRef => wiId != null && sysRef.Id == wiId.Value));
                }
            }

            //Check current WorkItemType and get the nearest respective parent control.
            var workItemType = xNode.Elements().FirstOrDefault(elem => elem.Name.LocalName == "WorkItemType");

            // A record without a WorkItemType element cannot be matched to a schema type, so the
            // method returns null. In that case the end of the operation is never logged.
            if (workItemType == null)
                return null;

            var workItemTyeValue = (workItemType as XElement).Value;
            var evlenoSchema = repository.EvlenoSchema;
            BaseContentControl[] allCCOrderBy = _queryBlockControl.BaseContentControls.FindAll(baseCc =>
                                                                                                 {
                                                                                                     var elementFromXsdTag = evlenoSchema.GetElementByXsdTag(baseCc.XsdTag);
                                                                                                     if (elementFromXsdTag != null)
                                                                                                     {
                                                                                                         var hasMatchWorkItemTypeFound = elementFromXsdTag.ComplexType.AppInfo == workItemTyeValue;
                                                                                                         if (hasMatchWorkItemTypeFound && parentGroupContentControl != null)
                                                                                                         {
                                                                                                             // When a parent group control was found, only
                                                                                                             // controls of the matching work item type that sit
                                                                                                             // directly under that parent count. Otherwise any
                                                                                                             // control of that type qualifies.
                                                                                                             return baseCc.ParentId == parentGroupContentControl.GroupId;
                                                                                                         }

                                                                                                         return hasMatchWorkItemTypeFound;
                                                                                                     }
                                                                                                         
                                                                                                     return false;

                                                                                                 }).OrderBy(baseCc => baseCc.EndRange).ToArray();

            var ct = allCCOrderBy.LastOrDefault();
            LoggingHelper.LogOperationEnd(GetType(), startTime, "FindImediateControl");
            return ct;
        }
    }
}
