namespace SmartOffice.Word.OpenXml.BusinessLogic
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Xml.Linq;
    using SmartOffice.TFSLibrary;
    using SmartOffice.Word.TemplateLibrary;
    using SmartWordInterface;
    using EVLENO.BaseWordAddIn;
    using EVLENO.Domain.ContentControl.Word;
    using EVLENO.Domain.ContentControl.Xml;
    using EVLENO.Utility;

    /// <summary>
    /// Imports generated work item data into a file with the OpenXml generators, in this process
    /// or in a document generator host, and puts the file into the active document at the
    /// selection. As the hosts' callback it passes their progress reports on as events and fetches
    /// the images they ask for.
    /// </summary>
    public class BusinessLogic : IDocumentGeneratorCallBack
    {
        private readonly IWordApplication _wordApplication;

        public BusinessLogic(IWordApplication wordApplication)
        {
            _wordApplication = wordApplication;
        }

        public event Action<string> UpdateCounter;

        public event Action<string> GroupApplied;

        public event Action<int> RestartProgress;

        public event Action SetMarquee;

        /// <summary>
        /// Imports in this process. The repository's DataImportContext says whether the data is
        /// a query result and whether it is laid out as a list.
        /// </summary>
        public ServiceDataImportContext ImportDataProcess(ConnectionInfo connectionInfo, DataSource dataSource, ContentControlRepository repository, int totalWi)
        {
            var dataImportContext = repository.DataImportContext;
            if (dataImportContext == null || dataSource.XDocument.Root == null)
                return null;

            var templates = new PatternIdentifier(repository.EvlenoSchema, repository.EvlenoProperty).GetIdentifiedTemplates(repository);
            OpenXmlDocumentGeneratorBusinessLogic generator = dataImportContext.IsList
                ? new QueryImportBusinessLogic(templates, dataSource, repository, this)
                : new HierarchicalQueryBasedDataImport(templates, dataSource, repository, this);

            var listNames = LanguagePack.GetList(MyField.List).Select(x => x.ToLower()).Distinct().ToList();
            var listElements = dataSource.XDocument.Root.Descendants().ToList().FindAll(elem => listNames.Contains(elem.Name.LocalName.ToLower()));
            var result = generator.ImportToFile(dataSource.XDocument, listElements, CultureInfo.CurrentUICulture.Name);
            InsertImportedFile(repository, result, connectionInfo, dataSource);
            return result;
        }

        /// <summary>
        /// Imports in a document generator host; the data goes to it as the repository's
        /// generated data.
        /// </summary>
        public ServiceDataImportContext ImportDataProcessWithService(ConnectionInfo connectionInfo, DataSource dataSource, ContentControlRepository repository, int totalWi)
        {
            if (repository.DataImportContext == null)
                return null;

            repository.DataImportContext.GeneratedData = dataSource.XDocument.ToString();
            var documentGenerator = ServiceManager.GetAvailableService(this);
            // Without a host that answers, the import runs in this process.
            if (documentGenerator == null)
                return ImportDataProcess(connectionInfo, dataSource, repository, totalWi);
            try
            {
                var result = documentGenerator.ImportData(repository, CultureInfo.CurrentUICulture.Name);
                InsertImportedFile(repository, result, connectionInfo, dataSource);
                return result;
            }
            finally
            {
                ServiceManager.UsageCompleted(documentGenerator);
            }
        }

        /// <summary>
        /// Nothing is inserted when the import failed. The controls the file brings are recorded, so that they keep
        /// their imported values, and each is joined to its work item's field by the import's mapping of its id.
        /// </summary>
        private void InsertImportedFile(ContentControlRepository repository, ServiceDataImportContext result, ConnectionInfo connectionInfo, DataSource dataSource)
        {
            if (result == null)
                return;

            repository.EvlenoProperty.LastUniqueMax = result.LastUniquiMax;
            repository.RecordNewControls();
            _wordApplication.Application.Selection.Range.InsertFile(repository.FileToImport);
            foreach (var control in repository.CachedControls())
            {
                var mapping = result.OpenXmlMappings?.Select(pair => pair.Value).FirstOrDefault(map => map.ControlId == control.Control.ID && map.DataElementXPath != null);
                var element = mapping == null ? null : dataSource.XDocument.Descendants().FirstOrDefault(node => XmlUtility.GetAbsoluteXPath(node) == mapping.DataElementXPath);
                var reference = element == null ? null : connectionInfo.SelectedTeamProject.GetDataReference(element, false);
                if (reference != null)
                    control.MetaInfo.SysRef.Add(new SysRef { SystemName = reference.SystemName, ProjectPath = reference.ProjectPath, ObjectPath = reference.ObjectPath, Id = reference.Id, Name = reference.Name, XPath = reference.ObjectPath, ReferenceType = EVLENO.Adaptor.ReferenceType.Writable.ToString(), Recordtype = mapping.WorkItemType });
            }
            repository.TerminateRecordingControls();
        }

        public void OnUpdateCounter(string message)
        {
            UpdateCounter?.Invoke(message);
        }

        public void OnGroupApplied(string s)
        {
            GroupApplied?.Invoke(s);
        }

        public void OnRestartProgress(int steps)
        {
            RestartProgress?.Invoke(steps);
        }

        public bool GetImage(Uri uri, string imagePath)
        {
            try
            {
                using (var webClient = new WebClient { UseDefaultCredentials = true })
                {
                    webClient.DownloadFile(uri, imagePath);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public void OnSetMarquee()
        {
            SetMarquee?.Invoke();
        }
    }
}
