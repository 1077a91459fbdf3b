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
            InsertImportedFile(repository, result);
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
            try
            {
                var result = documentGenerator.ImportData(repository, CultureInfo.CurrentUICulture.Name);
                InsertImportedFile(repository, result);
                return result;
            }
            finally
            {
                ServiceManager.UsageCompleted(documentGenerator);
            }
        }

        /// <summary>
        /// Nothing is inserted when the import failed.
        /// </summary>
        private void InsertImportedFile(ContentControlRepository repository, ServiceDataImportContext result)
        {
            if (result == null)
                return;

            repository.EvlenoProperty.LastUniqueMax = result.LastUniquiMax;
            _wordApplication.Application.Selection.Range.InsertFile(repository.FileToImport);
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
