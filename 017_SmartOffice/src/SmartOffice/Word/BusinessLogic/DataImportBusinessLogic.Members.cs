namespace SmartOffice.Word.BusinessLogic
{
    using global::Microsoft.Office.Interop.Word;
    using global::SmartOffice.TFSLibrary;
    using global::SmartOffice.Word.TemplateLibrary;
    using global::SmartWordInterface;

    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Xml.Linq;
    using global::NTemplate;

    using EVLENO.BaseWordAddIn;
    using EVLENO.Domain.ContentControl.Word;
    using EVLENO.Utility;
    using EVLENO.XSD;

    public partial class DataImportBusinessLogic
    {
        /// <summary>
        /// Reports the work item group being imported.
        /// </summary>
        public delegate void ApplyGroup(string message);

        protected const string None = "None";

        protected readonly WorkFlowBusinessLogic _workFlowBusinessLogic;

        protected readonly bool _isGettingHierarchy;

        protected bool _isFirstChild;

        /// <summary>
        /// WordML already made for a work item, by its id.
        /// </summary>
        public Dictionary<string, string> WitToWordMl { get; private set; }

        public Document CurrentDoc { get; private set; }

        /// <summary>
        /// The smart parts of the current document.
        /// </summary>
        public List<DynamicTemplate> DynamicTemplates { get; private set; }

        /// <summary>
        /// The templates a group can be laid out with.
        /// </summary>
        public IEnumerable<ITemplate<DataContextTag, string>> AllTemplates { get; set; }

        /// <summary>
        /// Whether references of imported controls are made with their hierarchy.
        /// </summary>
        public bool EnableHierarchy { get; set; }

        /// <summary>
        /// Lays out one work item group: after the last control of the related item already in
        /// the document (or at the end), with its template; then binds its fields to the new
        /// controls and goes on with the child groups not yet in the document.
        /// </summary>
        public virtual void ApplyGroupTemplate(
            XElement xElement,
            ConnectionInfo connectionInfo,
            List<DynamicTemplate> currentDocumentSmartParts,
            DataSource dataSource,
            ContentControlRepository repository,
            bool isExternalDataSource,
            Document activeDocument,
            IWordApplication wordApplication,
            bool applyDefaultTemplate,
            string message,
            bool enableWorkFlow = false)
        {
            DataToTemplateMapping dataToTemplateMapping = dataSource.GetDataToTemplateMapping(xElement);
            if (dataToTemplateMapping == null)
            {
                return;
            }

            var idNames = LanguagePack.GetList(MyField.Id).Select(x => x.ToLower()).Distinct().ToList();
            XElement idElement = xElement.Elements().FirstOrDefault(elem => idNames.Contains(elem.Name.LocalName.ToLower()));
            this.InvokeImportEvent(string.IsNullOrEmpty(message) ? (idElement != null ? idElement.Value : string.Empty) : message);

            int templateRange;
            BaseContentControl imediateControl = this.FindImediateContentControl(dataToTemplateMapping, repository, dataSource);
            if (imediateControl != null)
            {
                templateRange = this.FindLastControlOfThisHierarchy(imediateControl, repository).EndRange;
            }
            else
            {
                templateRange = this.SetRangeAtEnd() - 2;
            }

            this.SetInputPosition(templateRange, activeDocument, isExternalDataSource);

            List<XElement> allChildNodes = xElement.Elements().ToList();
            this.ApplyTemplateFromSchema(allChildNodes, templateRange, connectionInfo, dataToTemplateMapping, currentDocumentSmartParts, repository, dataSource, wordApplication, isExternalDataSource, applyDefaultTemplate, enableWorkFlow);

            var dataToTemplateMappings = new List<DataToTemplateMapping>();
            this.ReadHierarchyOfNode(xElement, dataSource, dataToTemplateMappings);
            dataToTemplateMappings.RemoveAll(mapping => mapping == null || mapping.Xelement == null || mapping.Xelement.HasElements);
            this.TemplateProcessEnds(dataToTemplateMappings, repository, isExternalDataSource, connectionInfo, enableWorkFlow);
            dataToTemplateMapping.IsMapped = true;

            List<XElement> childGroups = allChildNodes.FindAll(elem => elem.HasElements);
            if (childGroups.Count > 0)
            {
                this.ApplyUnMappedChildGroupNodes(currentDocumentSmartParts, connectionInfo, childGroups, repository, dataSource, isExternalDataSource, wordApplication, applyDefaultTemplate, enableWorkFlow);
            }
        }

        /// <summary>
        /// Fields of a group laid out as a form: its id, title and description, and the fields it
        /// requires, tabular ones included.
        /// </summary>
        public static List<DataFilter> GetFormFilter(Element xsdElement = null)
        {
            return GetFilter(xsdElement, true, MyField.Id, MyField.Title, MyField.Description);
        }

        /// <summary>
        /// Columns of a group laid out as a table row: its id, title and type, and the fields it
        /// requires.
        /// </summary>
        public static List<DataFilter> GetTableFilter(Element xsdElement = null)
        {
            return GetFilter(xsdElement, false, MyField.Id, MyField.Title, MyField.WorkItemType);
        }

        private static List<DataFilter> GetFilter(Element xsdElement, bool tabularRequired, params MyField[] fields)
        {
            try
            {
                var list = fields.SelectMany(field => LanguagePack.GetList(field)).Select(x => x.ToLower()).Distinct().ToList();
                if (xsdElement == null)
                {
                    return list.Select(x => new DataFilter(x)).ToList();
                }

                return GetDataFilterList(xsdElement, list, new List<DataFilter>(), tabularRequired);
            }
            catch (Exception exc)
            {
                LoggingHelper.LogException(typeof(DataImportBusinessLogic), exc);
            }

            return null;
        }
    }
}
