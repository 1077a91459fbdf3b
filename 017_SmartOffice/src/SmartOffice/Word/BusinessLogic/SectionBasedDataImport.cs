/*
 * Matches imported XML work items to Word content controls by their system references, for a data
 * import organised by section. Both overrides consider only controls outside query blocks. They
 * find XML child elements by comparing local names, ignoring case, against every name the language
 * pack lists for a field. WorkItemImported answers whether an item's result ID is already linked
 * to a control. FindImediateContentControl picks the content control that a mapped element relates
 * to, preferring the candidate that ends last in the document.
 */
using NTemplate;
using SmartOffice.Word.TemplateLibrary;
using SmartWordInterface;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml.Linq;
using EVLENO.BaseWordAddIn;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.Utility;
using Range = Microsoft.Office.Interop.Word.Range;

namespace SmartOffice.Word.BusinessLogic
{
    public class SectionBasedDataImport : DataImportBusinessLogic
    {
        public SectionBasedDataImport(IWordApplication wordApplication, IEnumerable<ITemplate<DataContextTag, string>> alltemplates, List<DynamicTemplate> allDynamicTemplates, Microsoft.Office.Interop.Word.Document activeDocument, bool isGettingHierarchy)
            : base(wordApplication, allDynamicTemplates, activeDocument, isGettingHierarchy)
        {
            AllTemplates = alltemplates;
        }

        [SuppressMessage("ReSharper", "UnusedParameter.Local")]
        protected override bool WorkItemImported(XElement xElement, ContentControlRepository repository)
        {
            List<BaseContentControl> baseContentControls = repository.BaseContentControls.FindAll(baseCc => !baseCc.InsideQueryBlock);
            List<string> listid = LanguagePack.GetList(MyField.quotaResultID).Select(x => x.ToLower()).Distinct().ToList();
            XElement name = xElement.Elements().FirstOrDefault(elem => listid.Contains(elem.Name.LocalName.ToLower()));
            // True only if some control's SysRef list holds an Id equal to the value of the result
            // ID element; when the item has no such element, name is null and the result is false.
            return baseContentControls.Exists(baseCc => baseCc.MetaInfo != null && baseCc.MetaInfo.SysRef.Count > 0 && baseCc.MetaInfo.SysRef.Exists(sysRef => name != null && sysRef.Id == name.Value));
        }

        internal override BaseContentControl FindImediateContentControl(DataToTemplateMapping dataToTemplateMapping, ContentControlRepository repository, DataSource dataSource)
        {
            var start = LoggingHelper.LogOperationStart(GetType(), "FindImediateControl");
            if (dataSource == null)
                return null;

            var element = dataToTemplateMapping.Xelement;
            XElement parentElement = element.Parent;

            XElement parentElementId = null;

            // The parent counts as a flat list when each of its children, this element included,
            // has child elements of its own; otherwise the parent's own result ID element is
            // looked up below.
            bool isFlatList = parentElement != null && parentElement.Elements().All(elem => elem.HasElements);
            if (!isFlatList && parentElement != null)
            {
                // The result ID is searched by any name in the pack, ignoring case, as in
                // WorkItemImported.
                parentElementId = parentElement.Elements().FirstOrDefault(elem => LanguagePack.GetList(MyField.quotaResultID).Select(x => x.ToLower()).Distinct().ToList().Contains(elem.Name.LocalName.ToLower()));
            }

            XElement child = element.Elements().FirstOrDefault(elem => LanguagePack.GetList(MyField.systemIDListId, MyField.quotaIDListId).Select(x => x.ToLower()).Distinct().ToList().Contains(elem.Name.LocalName.ToLower()));
            // The element must carry a system or quota list ID child, otherwise no control is
            // chosen; in the flat case its value is the work item type compared with the schema
            // AppInfo.
            if (child == null) return null;

            var workItemTyeValue = child.Value;

            var evlenoSchema = repository.EvlenoSchema;

            List<BaseContentControl> baseContentControls = repository.BaseContentControls.FindAll(baseCc => !baseCc.InsideQueryBlock);
            // Flat list: top-level controls (empty ParentId) whose schema complex type has that
            // AppInfo. Otherwise: controls whose SysRef holds the parent's result ID value.
            // Ordering the candidates by EndRange and taking the last returns the one reaching
            // furthest into the document, or null when there are none.
            BaseContentControl baseContentControl = (isFlatList ? baseContentControls.FindAll(baseCc =>
            {
                var elem = evlenoSchema.GetElementByXsdTag(baseCc.XsdTag);
                return elem != null && (elem.ComplexType.AppInfo == workItemTyeValue && baseCc.ParentId == string.Empty);
            }) : baseContentControls.FindAll(baseCc => baseCc.MetaInfo != null && baseCc.MetaInfo.SysRef != null && baseCc.MetaInfo.SysRef.Exists(sysRef => parentElementId != null && sysRef.Id == parentElementId.Value))).OrderBy(baseCc => baseCc.EndRange).LastOrDefault();
            LoggingHelper.LogOperationEnd(GetType(), start, "FindImediateControl");
            return baseContentControl;
        }

    }
}
