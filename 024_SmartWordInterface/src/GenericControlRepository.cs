/*
 * Keeps the per-document state of content-control import: a string-keyed map of controls, OpenXML
 * mappings per control id, cached rich ML, a temp import file path, the schema in object and text
 * form, and many flags that other code sets to gate event handling. GetNewControlId issues control
 * ids in one of three ways, chosen by the DataImportContext: avoiding known ids, taking from a
 * preset range, or plain random. RecordNewControls and TerminateRecordingControls, and likewise
 * RecordImportProcess and TerminateRecordImportProcess, bracket recording sessions by creating and
 * dropping the lists that CachedControls and CachedControlsForImportProcess return.
 * GetServiceDataImportContext packages the cache, file path and mappings for the service side. Add
 * and FilterRepositroyForDeletedControls are empty virtual hooks; FilterControlsRequired makes the
 * next control listing or recording start call the filter once.
 */
namespace SmartWordInterface
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using System.Xml.Schema;
    using System.Xml.XPath;

    using EVLENO.Adaptor;
    using EVLENO.Domain.ContentControl.Xml;
    using EVLENO.XSD;

    using System.Runtime.Serialization;

    [DataContract]
    public class GenericControlRepository
    {
        public bool FilterControlsRequired { get; set; }


        /// <summary>
        /// One Random instance shared by every id path, so ids come from a single sequence per
        /// repository.
        /// </summary>
        [DataMember]
        private readonly Random _randomizer;
        /// <summary>
        /// Built lazily on the first GetControlId call; every id that call returns is appended, so
        /// later calls avoid it.
        /// </summary>
        [DataMember]
        private List<long> _allControlIds;
        private string _fileToImport;
        [DataMember]
        private DataImportContext _dataImportContext;
        /// <summary>
        /// Null outside a recording session; a fresh list between RecordNewControls and
        /// TerminateRecordingControls.
        /// </summary>
        protected List<GenericContentControl> _tempImpotedControls;
        [DataMember]
        private List<KeyValuePair<string, OpenxmlMapping>> _openXmlMapping;
        [DataMember]
        private Dictionary<string, List<string>> _cachedRichMl;

        private string _templateGuid;

        protected EVLENOProperties _properties;
        protected List<GenericContentControl> _importProcessControls;
        private bool _ignoreAllEvents;
        private bool _isNonSmartTemplateBasedDocument;

        public event EventHandler CancelImport;

        private EVLENO.XSD.Schema _evlenoSchema = null;
        private bool _settingReferences;
        private string _xmlSchema;
        private bool _isHeirarchyChanged;
        System.Xml.Linq.XDocument _xmlSchemaXDoc = null;
        private bool? _isTabularHtml=null;


        #region Properties
        public bool FilterTeamDefaultValues { get; set; }
        [DataMember]
        public bool IsNonSmartTemplateBasedDocument
        {
            get
            {
                return _isNonSmartTemplateBasedDocument;
            }
            set
            {
                _isNonSmartTemplateBasedDocument = value;
            }
        }

        [DataMember]
        public bool? IsTabularHtml
        {
            // A null backing value becomes true on the first read, so the getter never yields
            // null; assigning null just restores the default of true.
            get { return _isTabularHtml ?? (_isTabularHtml = true); }
            set { _isTabularHtml = value; }
        }

        [DataMember]
        public bool IsHeirarchyChanged
        {
            get { return _isHeirarchyChanged; }
            set { _isHeirarchyChanged = value; }
        }

        public bool TfsProcessStart { get; set; }
        public bool CreateFromRibbon { get; set; }

        public bool IsAddRowProcessRunning { get; set; }

        public bool IsTabKeyPress { get; set; }
        public bool SmartPartProcessing { get; set; }
        public bool IsTeamProjectReset { get; set; }

        public bool IsParentSearching { get; set; }

        public bool IgnoreAllEventForConvertToText { get; set; }

        public bool IgnoreAllEvent
        {
            get
            {
                // IgnoreAllEventForConvertToText overrides the stored flag: while it is set this
                // reads true, and assigning false here only changes _ignoreAllEvents.
                return
                    IgnoreAllEventForConvertToText
                        ? true
                        : _ignoreAllEvents;
            }
            set { _ignoreAllEvents = value; }
        }
        public bool IsGetWorkItemProcess { get; set; }

        public string CachePreviousConnectionString { get; set; }

        public string BuildVersion
        {
            // Null until EvlenoProperty is assigned.
            get { return _properties == null ? null : _properties.TemplateVersion; }
        }
        public bool DisablePopup { get; set; }
        [DataMember]
        public string TemplateGuid
        {
            // An empty value is filled from EvlenoProperty on first read, which throws if EvlenoProperty
            // has not been set.
            get
            {
                if (string.IsNullOrEmpty(_templateGuid))
                    _templateGuid = this.EvlenoProperty.DocumentGuid;
                return _templateGuid;
            }
            set { _templateGuid = value; }
        }

        public bool IgnoreDeletingControl { get; set; }

        public bool KeepDefaultValues { get; set; }

        public bool IgnoreContentUpdating { get; set; }

        public bool ImportProcessInProgress { get; set; }

        public bool Publishing { get; set; }

        public int? SmartPartStart { get; set; }

        public int? SmartPartEnd { get; set; }

        public bool IsRefreshing { get; set; }

        [DataMember]
        public bool IsReportingProcess { get; set; }
        
        [DataMember]
        public DataImportContext DataImportContext
        {
            get { return _dataImportContext; }
            set { _dataImportContext = value; }
        }

        public virtual List<GenericContentControl> GenericContentControls
        {
            get
            {
                // The flag is cleared before the hook runs, so the filter happens once per
                // request; the result is a new list of the non-deleted controls, so changes to it
                // do not touch the dictionary.
                if (FilterControlsRequired)
                {
                    FilterControlsRequired = false;
                    FilterRepositroyForDeletedControls();
                }

                return GenericContentControlLegacyKey
                    .Values
                    .ToList()
                    .Where(cC => !cC.Deleted).ToList();
            }
        }
        /// <summary>
        /// Gets or sets the recording controls.
        /// </summary>
        /// <value>The recording controls.</value>
        [DataMember]
        public bool RecordingControls { get; private set; }

        [DataMember]
        public bool SkipGroupAssignment { get; private set; }

        /// <summary>
        /// Gets or sets the XSD.
        /// </summary>
        /// <value>The XSD.</value>
        public EVLENO.XSD.Schema EvlenoSchema
        {
            get { return _evlenoSchema; }
            set
            {
                // Assigning a schema also refreshes XmlSchema and the schema XDocument, then
                // copies SchemaUri into the properties when both exist; on null, the text
                // conversion fails inside its catch and XmlSchema keeps its earlier value.
                _evlenoSchema = value;
                SetXmlSchemaInString();

                if (_evlenoSchema != null && _properties != null)
                    _properties.XsdUri = _evlenoSchema.SchemaUri;

            }
        }

        [DataMember]
        public string XmlSchema
        {
            get { return _xmlSchema; }
            set { _xmlSchema = value; }
        }

        [DataMember]
        public string FileToImport
        {
            get
            {
                // The first read calls Path.GetTempFileName, which creates an empty file on disk,
                // and that path is reused by every later read.
                return _fileToImport = _fileToImport ?? Path.GetTempFileName();
            }
            private set { _fileToImport = value; }
        }

        [DataMember]
        public Dictionary<string, List<string>> CachedRichMl
        {
            get { return _cachedRichMl; }
            set { _cachedRichMl = value; }
        }

        private int _cachedRange = -1;

        public virtual int CachedRange
        {
            get { return _cachedRange; }
            set
            {
                // Zero and negative values are ignored, so -1 means never set; for example,
                // setting 5 then 0 leaves 5.
                if (value > 0)
                    _cachedRange = value;
            }
        }


        [DataMember]
        public virtual int OfficeVersion { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [recording import process].
        /// </summary>
        /// <value><c>true</c> if [recording import process]; otherwise, <c>false</c>.</value>
        [DataMember]
        public bool RecordingImportProcess { get; private set; }

        /// <summary>
        /// Gets or sets the document properties.
        /// </summary>
        /// <value>The document properties.</value>
        [DataMember]
        public EVLENOProperties EvlenoProperty
        {
            get { return _properties; }
            set { _properties = value; }
        }

        [DataMember]
        public bool KeepControlsBinding { get; set; }

        /// <summary>
        /// Holds every control including deleted ones; GenericContentControls filters them out on
        /// read.
        /// </summary>
        protected virtual Dictionary<string, GenericContentControl> GenericContentControlLegacyKey { get; set; }

        public bool IsSystemFieldFunctionalityInProgress { get; set; }

        public bool SettingSysRefs
        {
            get
            {
                return _settingReferences;
            }
            set
            {
                // Setting false raises CancelImport every time, even if the value was already
                // false.
                _settingReferences = value;
                if (!_settingReferences)
                    OnCancelImport();

            }
        }

        public bool IsControlCreating { get; set; }


        public bool IsCompatibilityImplicitChange { get; set; }
        public bool IsQueryOrGet { get; set; }

        #endregion Properties

        #region Constructor
        /// <summary>
        /// Leaves DataImportContext null, which sends GetNewControlId down the duplicate-checking
        /// path with an empty seed set.
        /// </summary>
        public GenericControlRepository()
        {
            _openXmlMapping = new List<KeyValuePair<string, OpenxmlMapping>>();
            GenericContentControlLegacyKey = new Dictionary<string, GenericContentControl>();
            _randomizer = new Random();
            _cachedRichMl = new Dictionary<string, List<string>>();
        }
        #endregion

        /// <summary>
        /// Same initialization as the parameterless constructor, plus the import context that
        /// steers id generation.
        /// </summary>
        public GenericControlRepository(DataImportContext dataImportContext)
        {
            _dataImportContext = dataImportContext;
            _openXmlMapping = new List<KeyValuePair<string, OpenxmlMapping>>();
            GenericContentControlLegacyKey = new Dictionary<string, GenericContentControl>();
            _randomizer = new Random();
            _cachedRichMl = new Dictionary<string, List<string>>();
        }

        protected void SetXmlSchemaInString()
        {
            // Any failure is swallowed; because the XDocument is assigned before the text write, a
            // failure in Write leaves the XDocument new and the string old.
            try
            {

                _xmlSchemaXDoc = EvlenoSchema.GetSchemaXml();

                TextWriter tw = new StringWriter();
                _evlenoSchema.XmlSchema.Write(tw);

                _xmlSchema = tw.ToString();
            }
            catch
            {

            }
        }

        protected virtual void OnCancelImport()
        {
            // Copies the delegate to a local first so an unsubscribe between the null check and
            // the call cannot leave a null to invoke.
            var cancelImport = CancelImport;
            if (cancelImport != null)
            {
                cancelImport(this, EventArgs.Empty);
            }
        }

        #region Public Methods
        public virtual int GetNewControlId()
        {
            // Order matters: a null context or non-null ExistingControlIds goes to GetControlId,
            // otherwise a non-null range is used, otherwise an unchecked Random.Next. Only the
            // first path checks for duplicates.
            if (DataImportContext == null || DataImportContext.ExistingControlIds != null)
            {
                return GetControlId();
            }
            else if (DataImportContext.RangeOfControlIDs != null)
            {
                return GetControlIdFromRange();
            }
            else
            {
                return _randomizer.Next();
            }

        }

        private int GetControlIdFromRange()
        {
            // Takes and removes index 0, so each preset id is handed out once; an empty list
            // throws ArgumentOutOfRangeException.
            List<int> result = DataImportContext.RangeOfControlIDs;
            int val = result[0];
            result.RemoveAt(0);
            return val;
        }

        private int GetControlId()
        {

            if (_allControlIds == null)
            {
                _allControlIds = new List<long>();
                // GetControlId is reached only with a null context or non-null ExistingControlIds,
                // so AddRange never receives null here.
                if (DataImportContext != null)
                {
                    var importContext = DataImportContext.ExistingControlIds;

                    _allControlIds.AddRange(importContext);
                }

            }
            // ReSharper disable PossibleNullReferenceException
            int newId = 0;
            int rNext = _randomizer.Next();
            newId = rNext;
            _allControlIds.Add(rNext);
            // ReSharper restore PossibleNullReferenceException
            if (_allControlIds.Contains(rNext))
            {
                int num = rNext;
                // Draws until a value not already in the set appears and records it; Random.Next
                // gives values from 0 up to int.MaxValue - 1.
                while (_allControlIds.Contains(num))
                {
                    num = _randomizer.Next();
                }
                newId = num;
                _allControlIds.Add(num);
            }

            return newId;
        }

        protected virtual void FilterRepositroyForDeletedControls()
        {

        }

        public virtual void RecordNewControls(bool skipGroupAssingment = false)
        {
            // The list is recreated on every call, so calling again during a session drops
            // controls already captured, while SkipGroupAssignment is set only when a session
            // starts.
            _tempImpotedControls = new List<GenericContentControl>();
            if (FilterControlsRequired)
            {
                FilterRepositroyForDeletedControls();
                FilterControlsRequired = false;
            }
            if (!RecordingControls)
            {
                RecordingControls = true;
                SkipGroupAssignment = skipGroupAssingment;
            }
        }

        public virtual void TerminateRecordingControls()
        {
            // Resets both flags and drops the list, so CachedControls returns null afterwards.
            _tempImpotedControls = null;
            RecordingControls = false;
            SkipGroupAssignment = false;
        }

        public virtual List<GenericContentControl> CachedControls()
        {
            return _tempImpotedControls;
        }

        public virtual void Add(GenericContentControl genericContentControl)
        {

        }
        #endregion

        /// <summary>
        /// Return specific counter mapping collections
        /// </summary>
        public List<KeyValuePair<string, OpenxmlMapping>> GetOpenXmlMapping()
        {
            return _openXmlMapping;
        }

        /// <summary>
        /// Return the mapping for the given control id
        /// </summary>
        public KeyValuePair<string, OpenxmlMapping> GetOpenXmlMapping(string id)
        {
            // List<T>.Find on a struct returns a default pair with null Key and Value when nothing
            // matches, not null.
            return _openXmlMapping.Find(openXmlMap =>
                                            openXmlMap.Value.ControlId == id);
        }

        /// <summary>
        /// Add new data element in a counter mapping
        /// </summary>
        public void AddOpenXmlMapping(string groupCounter, OpenxmlMapping openxml, bool emptyElement = false)
        {

            var group = _openXmlMapping.Find(openXmlMap => openXmlMap.Value.ControlId == openxml.ControlId);

            // An existing entry for the same ControlId lends its group counter and SmartPart XPath
            // to the new mapping before being removed.
            if (group.Value != null)
            {
                groupCounter = group.Key;
                openxml.SmartPartDataElementXPath = group.Value.SmartPartDataElementXPath;
                _openXmlMapping.Remove(group);
            }
            // Adds only with a GroupXpath or when emptyElement is true; for example, with ("3", A)
            // stored and a new A without GroupXpath and emptyElement false, the old pair goes and
            // nothing replaces it.
            if (openxml.GroupXpath != null)
            {
                _openXmlMapping.Add(new KeyValuePair<string, OpenxmlMapping>(groupCounter, openxml));
            }
            else
            {
                if (emptyElement)
                {
                    _openXmlMapping.Add(new KeyValuePair<string, OpenxmlMapping>(groupCounter, openxml));
                }
            }
        }

        /// <summary>
        /// Determines whether data element exists for given control id.
        /// </summary>
        /// <param name="controlId">The control id.</param>
        public bool DataElementExistsForControl(string controlId)
        {
            try
            {
                // Returns false only when a mapping exists with an empty DataElementXPath; an
                // empty id returns true, and an unknown id makes mapping.Value null, whose
                // exception is caught to return true.
                if (!string.IsNullOrEmpty(controlId))
                {
                    var mapping = _openXmlMapping.FirstOrDefault(o => o.Value.ControlId == controlId);
                    // ReSharper disable PossibleNullReferenceException
                    return !string.IsNullOrEmpty(mapping.Value.DataElementXPath);
                    // ReSharper restore PossibleNullReferenceException
                }
            }
            catch
            {

                return true;
            }
            return true;
        }

        public ServiceDataImportContext GetServiceDataImportContext()
        {
            // The dictionary and list are shared by reference, not copied, and reading
            // FileToImport may create the temp file.
            return new ServiceDataImportContext()
                {
                    CachedRichMl = CachedRichMl,
                    FileToImport = FileToImport,
                    OpenXmlMappings = _openXmlMapping
                };
        }

        #region Import Methods
        public void RecordImportProcess()
        {
            // Works like RecordNewControls: the list is recreated on every call, and the filter
            // hook runs first if requested.
            _importProcessControls = new List<GenericContentControl>();
            if (FilterControlsRequired)
            {
                FilterRepositroyForDeletedControls();
                FilterControlsRequired = false;
            }
            if (!RecordingImportProcess)
            {
                RecordingImportProcess = true;
            }
        }

        public List<GenericContentControl> CachedControlsForImportProcess()
        {
            return _importProcessControls;
        }

        public void TerminateRecordImportProcess()
        {
            _importProcessControls = null;
            RecordingImportProcess = false;
        }

        public void TerminateOpenXmlMapping()
        {
            // Clears in place, so a ServiceDataImportContext made earlier by
            // GetServiceDataImportContext sees its mapping list emptied too.
            this._openXmlMapping.Clear();
        }

        #endregion Import Methods
    }
}
