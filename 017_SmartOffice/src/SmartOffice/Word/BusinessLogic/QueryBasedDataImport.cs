/*
 * Imports work items returned by a saved query and anchors the imported content to a query block
 * content control. CreateQueryBlockControl adds a paragraph at the end of the document, registers
 * a new QueryBlock on the repository and builds its control. The overrides use
 * _queryBlockControl's end range to place inserted content. They check whether a work item is
 * already present by matching its id against the block's system references, and find the latest
 * control for a work item type or hierarchy. When template processing finishes, they move cached
 * controls into the block before the base class runs. All these overrides read _queryBlockControl,
 * so it has to hold a control before any of them is called.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using NTemplate;
using SmartOffice.TFSLibrary;
using SmartOffice.Word.TemplateLibrary;
using SmartWordInterface;
using EVLENO.BaseBusinessLogic;
using EVLENO.BaseWordAddIn;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.Utility;

#endregion

namespace SmartOffice.Word.BusinessLogic
{
    public partial class SmartOfficeBusinessLogic : BaseBusinessLogic
    {
    }

    public partial class QueryBasedDataImport : DataImportBusinessLogic
    {
        /// <summary>
        /// Keeps the query description, which FindQueryBlock matches against existing blocks, and
        /// the full template set, which ApplyDefaultTemplate filters for each tag.
        /// </summary>
        public QueryBasedDataImport(IWordApplication wordApplication, QueryInfo queryInfo, IEnumerable<ITemplate<DataContextTag, string>> allTemplates,
            List<DynamicTemplate> dynamicTemplates, Microsoft.Office.Interop.Word.Document activeDocument) : base(wordApplication, dynamicTemplates, activeDocument, false)
        {
            _queryInfo = queryInfo;
            AllTemplates = allTemplates;
        }

        #region Helper Methods

        private QueryBlockControl CreateQueryBlockControl(ContentControlRepository contentControlRepository, QueryInfo queryInfo)
        {
            QueryBlockControl queryBlockControl = null;
            // Document.Content.End includes the final paragraph mark, so a collapsed range at End
            // - 1 sits just before that mark.
            int contentEnd = WordSmartApplication.ActiveDocument.Content.End;
            Microsoft.Office.Interop.Word.Range queryEnd = WordSmartApplication.ActiveDocument.Range(contentEnd - 1, contentEnd - 1);

            try
            {
                queryEnd.InsertParagraph();

                // The inserted paragraph changes the document length, so the end position is read
                // again to put the new control into the new last paragraph.
                contentEnd = queryEnd.Document.Content.End;
                queryEnd = WordSmartApplication.ActiveDocument.Range(contentEnd - 1, contentEnd - 1);

                QueryBlock queryBlock = new QueryBlock
                {
                    Name = queryInfo.QueryName,
                    Query = queryInfo.QueryText,
                    QueryHierarchy = queryInfo.QueryHierarchy,
                    QueryType = queryInfo.QueryType,
                    Path = queryInfo.QueryHierarchy,
                    IsReadOnlyProcess = contentControlRepository.IsReportingProcess,
                    FilterTeamDefaultValues = contentControlRepository.FilterTeamDefaultValues
                };
                
                // The block is added to the stored property list before the control is created. If
                // creation throws, it stays in that list while the method returns null.
                contentControlRepository.EvlenoProperty.QueryBlocks.Add(queryBlock);
                // If the factory returns a control that is not a QueryBlockControl, the cast
                // throws, and the catch below logs it and returns null.
                queryBlockControl = (QueryBlockControl)ContentControlFactory.Create(
                                                                                    WordSmartApplication,
                                                                                    queryEnd,
                                                                                    contentControlRepository,
                                                                                    queryBlock);

                // Only a control that was actually created is registered with the repository.
                if (queryBlockControl != null)
                {
                    contentControlRepository.AddQueryBlockControl(queryBlockControl);
                }
            }
            catch (Exception exception)
            {
                // Failures are logged and not rethrown, so callers must handle a null result.
                LoggingHelper.LogException(GetType(), exception);
            }
            return queryBlockControl;
        }

        protected override void InsertParagraph()
        {
            try
            {
                // Errors from Word are ignored, so a failed paragraph insert does not stop
                // positioning or import.
                WordSmartApplication.Application.Selection.Range.InsertParagraph();
            }
            catch (Exception)
            {
            }
        }

        public override void ApplyDefaultTemplate(DataContextTag dataContextTag, int templateRange,
            ContentControlRepository repository, bool isApplyFormTemplate = false)
        {
            var selection = WordSmartApplication.Application.Selection;

            // Collapses the selection to templateRange, so the template is applied at that single
            // point.
            selection.SetRange(templateRange, templateRange);

            var range = selection.Range;

            dataContextTag.Range = range;
            dataContextTag.Repository = repository;

            // Narrows AllTemplates to the ones whose conditions accept this tag.
            IEnumerable<ITemplate<DataContextTag, string>> queryTemplates = Engine.GetApplicableTemplates(AllTemplates, dataContextTag);

            // To get the first template that matches, do this:
            ITemplate<DataContextTag, string> selectedTemplate = isApplyFormTemplate
                ? queryTemplates.ToList().Find(delegate(ITemplate<DataContextTag, string> template)
                {
                    // In form mode, only a template named exactly "Form" is used. If there is
                    // none, Find returns null and nothing is applied.
                    return template.Name == "Form";
                })
                : queryTemplates.FirstOrDefault(delegate(ITemplate<DataContextTag, string> template)
                                            {
                                                // Otherwise the first non-null applicable template
                                                // is used.
                                                return template != null;
                                            });

            if (selectedTemplate != null)
            {
                TemplateContainer templateContainer = new TemplateContainer(selectedTemplate, dataContextTag);
                // Records where the content starts before the template is applied, since applying
                // it changes the document.
                repository.CachedRange = dataContextTag.Range.Start;
                TemplateUtility.ApplyTemplate(templateContainer, WordSmartApplication);
            }
        }

        protected override int SetRangeAtEnd()
        {
            // Used as the insertion point, so new content lands after everything already in the
            // query block.
            return _queryBlockControl.GetEndRange();
        }

        protected override int SetRangeWithoutPlaceholder()
        {
            return _queryBlockControl.GetEndRangeWithOutPlaceHolder();
        }

        protected override bool WorkItemImported(XElement xElement, ContentControlRepository repository)
        {
            // The id element may be named after any language's label for the Id field. Names are
            // lowercased and de-duplicated before matching, and the element's local name is
            // lowercased for the comparison.
            List<string> idList = LanguagePack.GetList(MyField.Id).ToList().Select(s => s.ToLower()).Distinct().ToList();

            // WorkItem
            XElement id = xElement.Elements().FirstOrDefault(elem => idList.Contains(elem.Name.LocalName.ToLower()));
            // True only when an id element exists and some control in the block has a system
            // reference whose Id equals its text exactly. For example, <id>42</id> matches a
            // reference with Id "42" but not " 42".
            return _queryBlockControl.BaseContentControls.Exists(baseCc => baseCc.MetaInfo != null && baseCc.MetaInfo.SysRef.Count > 0
                    && baseCc.MetaInfo.SysRef.Exists(sysRef => id != null && sysRef.Id == id.Value));
        }

        public override void TemplateProcessEnds(List<DataToTemplateMapping> dataToTemplateMappings, ContentControlRepository repository, bool isExternalDataSource,
            ConnectionInfo connectionInfo, bool enableWorkFlow = false)
        {
            //This will add all the cached BaseContentControls to the QueryBlockControl
            var cachedControls = repository.CachedControls();
            // When nothing is cached, the method returns before the base TemplateProcessEnds runs.
            if (cachedControls == null)
                return;
            foreach (var item in cachedControls)
            {
                // The Contains check keeps repeated calls from adding the same control to the
                // block twice.
                if (!_queryBlockControl.BaseContentControls.Contains(item))
                {
                    _queryBlockControl.BaseContentControls.Add(item);

                    //This property will be used later to identify whether the control is holding
                    //a smartoffice source data or not
                    if (repository.IsGetWorkItemProcess)
                    {
                        item.InsideQueryBlock = false;
                    }
                    else
                    {
                        item.InsideQueryBlock = true;
                    }

                    // Links each newly added control back to its owning block by id.
                    item.QuerBlockId = _queryBlockControl.Id;
                    
                }
            }
            // The base processing runs only after the cached controls have been merged into the
            // block.
            base.TemplateProcessEnds(dataToTemplateMappings, repository, isExternalDataSource, connectionInfo, enableWorkFlow);
        }
        #endregion

        #region Helper Virtual Methods

        internal override BaseContentControl FindImediateContentControl(DataToTemplateMapping dataToTemplateMapping,
            ContentControlRepository repository, DataSource dataSource)
        {
            long operationStart = LoggingHelper.LogOperationStart(GetType(), "FindImediateControl");
            // The early returns skip LogOperationEnd, so only lookups that complete are logged as
            // ended.
            if (dataSource == null)
            {
                return null;
            }
            // Needs a child element named exactly "WorkItemType". The comparison is
            // case-sensitive, unlike the id lookup above.
            var workItemElement = dataToTemplateMapping.Xelement.Elements().FirstOrDefault(elem => elem.Name.LocalName == "WorkItemType");

            if (workItemElement == null)
            {
                return null;
            }

            var workItemTyeValue = workItemElement.Value;

            var evlenoSchema = repository.EvlenoSchema;

            // Keeps the block's controls whose schema type AppInfo equals the work item type, then
            // takes the one with the greatest EndRange. For example, Bug controls ending at 120
            // and 340 give the one ending at 340.
            var foundExistingControl = _queryBlockControl.BaseContentControls.FindAll(baseCc =>
            {
                var element = evlenoSchema.GetElementByXsdTag(baseCc.XsdTag);
                return element != null && element.ComplexType.AppInfo == workItemTyeValue;
            }).OrderBy(baseCc => baseCc.EndRange).LastOrDefault();

            LoggingHelper.LogOperationEnd(GetType(), operationStart, "FindImediateControl");
            return foundExistingControl;
        }

        protected override BaseContentControl FindLastControlOfThisHierarchy(BaseContentControl baseContentControl, ContentControlRepository repository)
        {
            // edge if conditoin, if it doesnt have any children, 
            var foundControl = baseContentControl;
            // Children are the controls whose ParentId equals this control's GroupId.
            var chilrenQueryControls = _queryBlockControl.BaseContentControls.FindAll(baseCc =>
            {
                return baseCc.ParentId == baseContentControl.GroupId;
            });
            
            // A control with no children is itself the last control of its hierarchy, which ends
            // the recursion.
            if (chilrenQueryControls.Count == 0)
            {
                return foundControl;
            }

            // this is the control which immediatey follows the parameter control
            foundControl = chilrenQueryControls.OrderBy(baseCc => baseCc.EndRange).LastOrDefault();

            // keep finding the control which has children
            foundControl = FindLastControlOfThisHierarchy(foundControl, repository);
            return foundControl;
        }

        protected override void SetInputPosition(int templateRange, Microsoft.Office.Interop.Word.Document document, bool isExternalDataSource)
        {
            if (isExternalDataSource)
            {
                // External data goes into a new paragraph at the very end of the document, not
                // into the query block.
                document.Content.Paragraphs.Add();
                templateRange = document.Paragraphs.Last.Range.Start;
                GoToApplicableRange(templateRange);
                return;
            }
            
            // Starts a fresh paragraph first when the selection holds text or the block still
            // shows its placeholder, so new content does not merge into either.
            if (document.Application.Selection.Range.Text != null || _queryBlockControl.ShowingPlaceHolder)
            {
                InsertParagraph();
            }

            var nextPos = _queryBlockControl.GetEndRange();

            // With templateRange 100 and block end 90, the position becomes 92. With templateRange
            // 50, it becomes 52.
            if (templateRange + 2 > nextPos)
            {
                GoToApplicableRange(nextPos + 2);
            }
            else
            {
                GoToApplicableRange(templateRange + 2);
            }
            // Adds a trailing paragraph after moving, leaving a separate line for the template
            // output.
            InsertParagraph();
        }

        #endregion

        #region Query Based Import Specific Privates Methods
        private bool FindQueryBlock(QueryBlockControl qBlock)
        {
            // When the block has a path, both name and path must match. For example, the same name
            // under a different folder does not match.
            if (!string.IsNullOrEmpty(qBlock.QueryPath))
            {
                return qBlock.QueryName == _queryInfo.QueryName &&
                       qBlock.QueryPath == _queryInfo.QueryHierarchy;
            }

            // Blocks without a path are matched by query name alone.
            return qBlock.QueryName == _queryInfo.QueryName;
        }
        #endregion
    }
}
