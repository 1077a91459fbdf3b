using System.Collections.Generic;
using System.Xml.Linq;
using NTemplate;
using SmartOffice.TFSLibrary;
using SmartOffice.Word.OpenXml.BusinessLogic;
using SmartOffice.Word.TemplateLibrary;
using SmartOffice.ControlLibrary.UCs;
using TalleFen.Forms;
using EVLENO.Domain.ContentControl.Word;
using JaltaNix.Word.OpenXml.BusinessLogic;

namespace TalleFen.UC
{
    /// <summary>
    /// The smart panel's state: its connection, process template, repositories, templates and the panels it
    /// shows.
    /// </summary>
    public partial class SmartPanelUc
    {
        private ConnectionInfo _currentConnection;

        private ProjectInformationForm _projectInfoForm;

        private ProcessTemplate _selectedProcessTemplate;

        private ContentControlRepository _repository;

        private ContentControlRepository _templateRepository;

        private XDocument _xDoc;

        private bool _dataImportStarted;

        private bool _nextTimeShowDialog;

        private bool _showDiscover;

        private OpenXmlDocumentProvider _documentProvider;

        private IEnumerable<ITemplate<DataContextTag, string>> _templates;

        /// <summary>
        /// The tree of the schema's elements the user drags templates from.
        /// </summary>
        public InformationStructureUc InformationStructure
        {
            get { return _informationStructure; }
            set { _informationStructure = value; }
        }

        /// <summary>
        /// The work item types of the selected process template.
        /// </summary>
        public List<WorkItemDefinition> GetWorkitemDefinations { get; private set; }

        /// <summary>
        /// The dynamic templates (smart parts) of the document.
        /// </summary>
        public List<DynamicTemplate> DynamicTemplates { get; set; } = new List<DynamicTemplate>();

        /// <summary>
        /// True while the add-in moves the cursor itself, so entering a control is not handled as the user's.
        /// </summary>
        public bool IgnoreOnEnterEvent { get; set; }

        /// <summary>
        /// True once the one-time work after the first new work item has run.
        /// </summary>
        public bool IsOneTimeExecuted { get; set; }

        /// <summary>
        /// True once an external invocation has been carried out on this panel.
        /// </summary>
        public bool ExternalInvokeExecuted { get; set; }

        /// <summary>
        /// True when the document data panel is only to be refreshed, not shown.
        /// </summary>
        public bool DocumentDataRefresh { get; set; }

        /// <summary>
        /// True when a query's results are to be placed as an empty query block.
        /// </summary>
        public bool IsQueryEmpty { get; set; }

        /// <summary>
        /// The browser panel of the discover page, made on first use.
        /// </summary>
        public WebBrowserUC BrowserUc { get; set; }
    }
}
