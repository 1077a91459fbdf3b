/*
 * Keeps a registry of the Word content controls in one document, keyed by Word control ID in the
 * inherited GenericContentControlLegacyKey dictionary, and mirrors each control's metadata in an
 * EVLENOProperties object that can be written to XML and read back. The constructors fill the
 * registry in one of two ways: from saved properties, matching legacy Word controls by ID, or from
 * a fresh set that ContentControlFactory builds and pairs by index. Add registers a control, keeps
 * the properties list in step, notifies observers and ties the control to a Microsoft.Office.Tools
 * wrapper. The Remove overloads mark metadata as deleted rather than dropping it, and
 * FilterRepositroyForDeletedControls prunes entries whose Word control no longer answers. The
 * remaining methods find controls by ID, group, parent, range, heading or table cell, and walk the
 * ParentId/GroupId hierarchy to build XSD tags and choose controls for data generation.
 */
using Microsoft.Office.Tools.Word;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using Microsoft.Office.Interop.Word;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Xml.XPath;
using EVLENO.Utility;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.XSD;
using SmartWordInterface;
using Microsoft.Office.Tools;
using System.Configuration;
using Microsoft.Office.Tools.Word.Extensions;
using SmartConstants = EVLENO.Utility.Constants;
using Document = Microsoft.Office.Interop.Word.Document;

namespace EVLENO.Domain.ContentControl.Word
{
    public partial class ContentControlRepository : GenericControlRepository
    {
        #region Fields

        /// <summary>
        /// Observers that Notify calls after Add, after Remove by Word control, and after Remove by
        /// ID when it is not called from the filter. Attach skips an observer that is already in
        /// the list, so no observer is held twice.
        /// </summary>
        private readonly List<IRepositoryObserver> _observers = new List<IRepositoryObserver>();
        /// <summary>
        /// Query block controls keyed by their Id. AddQueryBlockControl keeps the first entry for
        /// an ID. Entries flagged IsDeleted are dropped only when QueryBlockControls is read.
        /// </summary>
        private readonly Dictionary<string, QueryBlockControl> _queryBlockControls = new Dictionary<string, QueryBlockControl>();
        private EVLENOProperties _templateProperties;
        /// <summary>
        /// Office version held as text. Empty means no version is known yet, so the OfficeVersion
        /// getter asks Word for it on first use.
        /// </summary>
        private string _officeVersion = string.Empty;
        /// <summary>
        /// Backing store for DeletedControls. It is created on first access, and
        /// RestoreDeletedContentControl reads from it by control ID.
        /// </summary>
        private Dictionary<string, BaseContentControl> _deletedControls;
        /// <summary>
        /// Separator placed between the template GUID and the rest of a control's tag, giving tags
        /// of the form "guid,rest". CheckTemplateGuidInControlTag splits on the same ',' character.
        /// </summary>
        public const char ControlTagGuidSeperator = ',';

        #endregion Fields

        #region Properies
        /// <summary>
        /// Holds no state of its own: both accessors forward to the inherited EvlenoProperty
        /// object.
        /// </summary>
        public DefaultValueFieldsCollection DefaultValueFields
        {
            get { return EvlenoProperty.DefaultValueFields; }
            set { EvlenoProperty.DefaultValueFields = value; }
        }

        /// <summary>
        /// Used only to get the Microsoft.Office.Tools view of Document. When it is null,
        /// RegisterSelecteIndexChange does nothing, so no wrappers are created.
        /// </summary>
        private readonly ApplicationFactory _factory = null;

        public bool ControlAddingfromAutoTag { get; set; }

        /// <summary>
        /// The setter stores the number as text. Because both constructors assign OfficeVersion,
        /// the lazy read from Document.Application.Version runs only if the value is later set to
        /// an empty string by other means. The getter converts the stored text back with
        /// Convert.ToInt32 on every read.
        /// </summary>
        public override int OfficeVersion
        {
            get
            {
                if (string.IsNullOrEmpty(_officeVersion))
                {
                    _officeVersion = Document.Application.Version;
                }
                return Convert.ToInt32(_officeVersion);
            }
            set { _officeVersion = Convert.ToString(value); }
        }

        /// <summary>
        /// Any exception from the Word call is turned into 0, so callers should read 0 as "mode
        /// unknown" rather than as a real compatibility level.
        /// </summary>
        public int OfficeCompatibilityVersion
        {
            get
            {
                try
                {
                    return Document.CompatibilityMode;                   
                }
                catch
                {
                    return 0;
                }
            }
        }

        Dictionary<string, string> _tabularFieldsWordMl;
        /// <summary>
        /// Created on first access, so callers never get null and can add entries straight away.
        /// </summary>
        public Dictionary<string, string> TabularFieldsWordMl
        {
            get { return _tabularFieldsWordMl ?? (_tabularFieldsWordMl = new Dictionary<string, string>()); }
        }        

        #endregion Properties

        #region Private Properties

        /// <summary>
        /// Same lazy pattern as TabularFieldsWordMl: the dictionary exists after the first read.
        /// </summary>
        private Dictionary<string, BaseContentControl> DeletedControls
        {
            get { return _deletedControls ?? (_deletedControls = new Dictionary<string, BaseContentControl>()); }
        }

        #endregion Private Properties

        /// <summary>
        /// The Word document this repository serves. It is set only by the constructors.
        /// OfficeVersion, OfficeCompatibilityVersion, PageWidth and the Microsoft.Office.Tools
        /// wrapper lookup all read from it.
        /// </summary>
        public Document Document { get; private set; }

        /// <summary>
        /// Reading this property first removes deleted query blocks from the dictionary, so even a
        /// read changes state. The list returned is a fresh copy, and changing it does not affect
        /// the repository.
        /// </summary>
        public List<QueryBlockControl> QueryBlockControls
        {
            get
            {
                FilterQueryBlocks();
                return _queryBlockControls.Values.ToList();
            }
        }

        /// <summary>
        /// Looks up a registered control by Word ID and checks that it is still alive. It returns
        /// null when the dictionary is null, when the ID is missing, or when the entry is not a
        /// BaseContentControl. A control that is found has MetaInfo.Deleted reset to false.
        /// Contains, SetChildControlsForQueryControl and the range helpers inherit these side
        /// effects through this indexer.
        /// </summary>
        public BaseContentControl this[string id]
        {
            get
            {
                BaseContentControl result = null;
                try
                {
                    if (GenericContentControlLegacyKey == null)
                    {
                        return null;
                    }
                    if (GetBasecContentControlFromLegacy(id, out result))
	                {
                        // Hidden controls have no Word control behind them, so they are returned
                        // without the liveness probe.
                        var hiddenField = result as HiddenContentControl;
                        if (hiddenField != null)
                        {
                            result.MetaInfo.Deleted = false;
                            return result;
                        }

		                // Reading Id and Control.ID makes a COM call. For a control already
		                // deleted from the document, that call throws and so shows the entry is
		                // dead.
		                try
		                {
			                // ReSharper disable UnusedVariable
			                var n1 = result.Id;
			                var n2 = result.Control.ID;
			                result.MetaInfo.Deleted = false;
			                // ReSharper restore UnusedVariable
		                }
		                catch (Exception)
		                {
			                // A dead entry is dropped from the dictionary only. Its metadata in
			                // _properties is not marked deleted here, unlike in the Remove
			                // overloads.
			                GenericContentControlLegacyKey.Remove(id);
			                result = null;
		                }
	                }
                }
                catch (Exception e)
                {
                    // Failures outside the probe are logged, and the caller gets null just as for
                    // a missing ID.
                    LoggingHelper.LogException(GetType(), e);
                    result = null;
                }
                return result;
            }
        }

        /// <summary>
        /// Builds the registry for a document. With properties null, it builds fresh metadata from
        /// the legacy controls and data contexts. Otherwise it uses the saved properties, matches
        /// Word controls to saved entries by ID, can add hidden fields and reads the binding flag
        /// from configuration.
        /// </summary>
        public ContentControlRepository(EVLENOProperties properties,
            IEnumerable<Microsoft.Office.Interop.Word.ContentControl> legacyContentControls,
            List<DataContextTag> dataContexts, int officeVersion, Document document, ApplicationFactory factory,
            bool resetIsNew, Schema schema, string applicationVersion = null, bool generateNewGuid = false, 
			IWordApplication smartApplication = null)
        {
            OfficeVersion = officeVersion;
            Document = document;
            _factory = factory;
            _properties = properties;
            EvlenoSchema = schema;
            // New-document path: a new document GUID is created, and every legacy control gets
            // metadata from ContentControlFactory, paired with it by position.
            if (properties == null)
            {
                _properties = new EVLENOProperties(Guid.NewGuid().ToString());
                // The sequence is turned into a list once, so the COM enumeration is not repeated
                // for each ElementAt call in PopulateRepository.
                var legacyList = legacyContentControls as IList<Microsoft.Office.Interop.Word.ContentControl> ?? legacyContentControls.ToList();
                var contentControls = ContentControlFactory.Create(legacyList, dataContexts);
                _properties.ContentControls = contentControls;
                PopulateRepository(legacyList, contentControls);
                // TemplateVersion is set only when a version is given, but DocumentVersion is
                // always assigned and can therefore become null.
                if (applicationVersion != null)
                {
                    _properties.TemplateVersion = applicationVersion;
                }
                _properties.DocumentVersion = applicationVersion;
            }
            else
            {
                // A new GUID gives the loaded document a new identity. DocumentVersion changes
                // only when a version is also given.
                if (generateNewGuid)
                {
                    properties.DocumentGuid = Guid.NewGuid().ToString();
                    if (applicationVersion != null)
                    {
                        properties.DocumentVersion = applicationVersion;
                    }
                }
                PopulateRepository(legacyContentControls, resetIsNew, schema, smartApplication);
                var writeDefaultValue = false;
                // Hidden default-value fields are added only when the "DefaultValue" app setting
                // parses as true. A missing or non-boolean value leaves writeDefaultValue false.
                bool.TryParse(ConfigurationManager.AppSettings.Get("DefaultValue"), out writeDefaultValue);
                if (writeDefaultValue)
                {
                    PopulateRepositoryHiddenFields(properties.ContentControls, schema);
                }
                // KeepControlsBinding is read from configuration only on the saved-properties
                // path, not on the new-document path above.
                KeepControlsBinding = ResourceReaderUtility.ReadBooleanFromConfiguration(ConfigurationValues.KeepControlsBinding);
            }
        }

        /// <summary>
        /// Creates a HiddenContentControl for each saved metadata entry marked IsHiddenField and
        /// not Deleted whose XsdTag resolves to a schema element, and copies the entry's identity
        /// fields onto it. Entries with an unknown tag are skipped. An exception is logged and ends
        /// the loop, so later hidden fields are not added.
        /// </summary>
        private void PopulateRepositoryHiddenFields(List<EVLENO.Domain.ContentControl.Xml.ContentControl> contentControls, Schema schema)
        {
            try
            {
                if (contentControls == null || contentControls.Count <= 0 || schema == null)
                {
                    return;
                }
                // get list of all content controls that has Hidden field true and are not deleted.
                var hiddenFields = contentControls.FindAll(cc => cc.IsHiddenField && !cc.Deleted);
                if (hiddenFields == null || hiddenFields.Count <= 0)
                {
                    return;
                }

                foreach (var hiddenField in hiddenFields)
                {
                    var element = schema.GetElementByXsdTag(hiddenField.XsdTag);
                    if (element != null)
                    {
                        var hiddenControl = ContentControlFactory.CreateHiddenControl(element);
                        hiddenControl.MetaInfo.Id = hiddenField.Id;
                        hiddenControl.MetaInfo.GroupId = hiddenField.GroupId;
                        hiddenControl.MetaInfo.XsdTag = hiddenField.XsdTag;
                        hiddenControl.MetaInfo.ParentId = hiddenField.ParentId;
                        hiddenControl.MetaInfo.XsdGroupTag = hiddenField.XsdGroupTag;
                        hiddenControl.MetaInfo.DefaultValue = hiddenField.DefaultValue;
                        // This always copies false, because the filter above kept only entries
                        // that are not deleted.
                        hiddenControl.MetaInfo.Deleted = hiddenField.Deleted;
                        // Add passes the new MetaInfo to CheckLegacyControlsExistInProperty. Since
                        // an entry with this Id already exists and is not deleted, the properties
                        // list stays unchanged.
                        Add(hiddenControl);
                    }
                }
            }
            catch (Exception exc)
            {
                LoggingHelper.LogException(GetType(), exc);
            }
        }

        /// <summary>
        /// Creates an empty repository with fresh properties and a new GUID, and adds no controls.
        /// EvlenoSchema is not assigned here, and GetMemoryStreamForProperties returns null while
        /// it is null.
        /// </summary>
        public ContentControlRepository(Document document, int officeVersion, ApplicationFactory factory, string applicationVersion = null)
        {
            var logId = LoggingHelper.LogOperationStart(GetType(), "ContentControlRepository");
            Document = document;
            _factory = factory;
            _properties = new EVLENOProperties(Guid.NewGuid().ToString());
            OfficeVersion = officeVersion;
            if (applicationVersion != null)
            {
                _properties.TemplateVersion = applicationVersion;
                _properties.DocumentVersion = applicationVersion;
            }
            KeepControlsBinding = ResourceReaderUtility.ReadBooleanFromConfiguration(ConfigurationValues.KeepControlsBinding);
            LoggingHelper.LogOperationEnd(GetType(), logId, "ContentControlRepository");
        }

        /// <summary>
        /// Pairs metadata and Word controls by position: the i-th metadata entry goes with the i-th
        /// legacy control. Both must be in the same order, with at least as many legacy controls as
        /// entries. The Add overload used here leaves _properties and observers alone, because the
        /// constructor has already stored the metadata.
        /// </summary>
        private void PopulateRepository(IEnumerable<Microsoft.Office.Interop.Word.ContentControl> legacyContentControls, List<EVLENO.Domain.ContentControl.Xml.ContentControl> contentControls)
        {
            for (int i = 0; i < contentControls.Count(); i++)
            {
                Add(legacyContentControls.ElementAt(i), contentControls[i]);
            }
        }

        /// <summary>
        /// Registers a control under its Id, replacing any earlier entry with the same key. When an
        /// import is being recorded, the control is also added to the inherited import lists. The
        /// properties list is then updated, observers are notified, and finally a
        /// Microsoft.Office.Tools wrapper is ensured for the control.
        /// </summary>
        public override void Add(GenericContentControl baseContentControl)
        {
            GenericContentControlLegacyKey[baseContentControl.Id] = baseContentControl;

            // These inherited lists are non-null only while an import is being tracked.
            // CachedControls and ResetAllRecentControls read the first one.
            if (_tempImpotedControls != null)
            {
                _tempImpotedControls.Add(baseContentControl);
            }
            if (_importProcessControls != null)
            {
                _importProcessControls.Add(baseContentControl);
            }
            CheckLegacyControlsExistInProperty(baseContentControl, _properties);
            Notify();
            RegisterSelecteIndexChange(baseContentControl);
        }

        /// <summary>
        /// Makes sure a Microsoft.Office.Tools ContentControl wrapper exists for the control's Word
        /// control, searching the wrapper collection by ID. When none matches, it adds one named
        /// after ElementName, or "Default" plus a counter. If the argument is not a
        /// BaseContentControl, the cast gives null and the outer catch ends the method without a
        /// wrapper. All other errors are swallowed in the same way.
        /// </summary>
        private void RegisterSelecteIndexChange(GenericContentControl genericContentControl)
        {
            try
            {
                if (_factory != null)
                {
                    var baseContentControl = genericContentControl as BaseContentControl;
                    var vstoDocument = _factory.GetVstoObject(Document);

                    var allControls = vstoDocument.Controls.Cast<Microsoft.Office.Tools.Word.ContentControl>();
                    Microsoft.Office.Tools.Word.ContentControl vstoControl = null;

                    foreach (var c in allControls)
                    {
                        // A wrapper whose ID cannot be read is skipped, so one stale wrapper does
                        // not end the search for the others.
                        try
                        {
                            if (c.ID == baseContentControl.Id)
                            {
                                vstoControl = c;
                                break;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                    if (vstoControl == null)
                    {
                        // Example: with the counter at 1, two unnamed controls are given the names
                        // "Default1" and "Default2". The counter is static, so every repository in
                        // the process shares it.
                        string name = string.IsNullOrWhiteSpace(baseContentControl.ElementName) ? "Default" + _toolControlsCounter++ : baseContentControl.ElementName;
                        // The ID check is repeated without per-item protection. When a match is
                        // found, the wrapper obtained from the Word control is removed before a
                        // new one is added.
                        if (vstoDocument.Controls.Cast<Microsoft.Office.Tools.Word.ContentControl>().ToList().Exists(cC => cC.ID == baseContentControl.Id))
                        {
                            var c = vstoDocument.Controls[baseContentControl.Control] as Microsoft.Office.Tools.Word.ContentControl;
                            if (c != null)
                            {
                                vstoDocument.Controls.Remove(c);
                            }
                        }
                        vstoControl = vstoDocument.Controls.AddContentControl(baseContentControl.Control, name);
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Shared by every repository instance and never reset, so generated wrapper names keep
        /// counting up for the life of the process.
        /// </summary>
        private static int _toolControlsCounter = 1;

        /// <summary>
        /// Reads saved EVLENOProperties from a stream. It returns null for a null or empty stream,
        /// or when loading or deserializing throws; the exception is logged. On success the
        /// caller's stream is closed before the object is returned.
        /// </summary>
        public static EVLENOProperties ContentControlRepositoryProperties(Stream memoryStream)
        {
            try
            {
                if (memoryStream != null)
                {
                    // Seek to the start returns 0, and that value is assigned to Position, so
                    // reading always starts at the beginning whatever the caller's position was.
                    var position = memoryStream.Seek(0, SeekOrigin.Begin);
                    memoryStream.Position = position;
                }
                if (memoryStream != null && memoryStream.Length > 0)
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(EVLENOProperties));
                    var xmlMemoryStream = XDocument.Load(memoryStream);
                    var xmlString = xmlMemoryStream.ToString();
                    // This is the namespace URI of the document's root element, taken as text so
                    // it can be replaced in the whole XML string.
                    var currentNs = xmlMemoryStream.Root.Name.Namespace.ToString();

                    // The stored XML may use a different namespace URI than the serializer
                    // expects. Replacing the root's namespace with EVLENOProperties.Schema
                    // throughout the text lets the deserializer match the elements.
                    StringReader sr = new StringReader(xmlString.Replace(currentNs, EVLENOProperties.Schema));

                    var repositoryproperties = serializer.Deserialize(sr) as EVLENOProperties;
                    // The stream belongs to the caller but is closed here, so it cannot be read
                    // again after a successful call.
                    memoryStream.Flush();
                    memoryStream.Close();
                    return repositoryproperties;
                }
                return null;
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(typeof(ContentControlRepository), exception);
            }
            return null;
        }

        /// <summary>
        /// Keeps _properties.ContentControls in step with a registered control. If the list is
        /// empty, or no entry has the control's Id, the control's MetaInfo is appended. If the
        /// first entry with that Id is Deleted, every entry with the Id is removed and the new
        /// MetaInfo is appended. A live entry is left as it is. Example: saved entry X marked
        /// deleted, then X re-added gives one fresh entry for X.
        /// </summary>
        private void CheckLegacyControlsExistInProperty(GenericContentControl baseContentControl, EVLENOProperties evlenoProperties)
        {
            if (baseContentControl == null || evlenoProperties == null)
                return;
            if (_properties.ContentControls.Count == 0)
            {
                _properties.ContentControls.Add(baseContentControl.MetaInfo);
                return;
            }
            if (!evlenoProperties.ContentControls.Exists(cc => cc.Id == baseContentControl.Id))
            {
                _properties.ContentControls.Add(baseContentControl.MetaInfo);
                return;
            }
            // Find returns the first matching entry, so only that entry's Deleted flag decides
            // whether the entries are replaced.
            if (evlenoProperties.ContentControls.Find(cc => cc.Id == baseContentControl.Id).Deleted)
            {
                evlenoProperties.ContentControls.RemoveAll(cc => cc.Id == baseContentControl.Id);
                _properties.ContentControls.Add(baseContentControl.MetaInfo);
            }
        }

        /// <summary>
        /// Wraps a Word control with its saved metadata through the factory and copies XPath from
        /// the metadata. The control is indexed by the Word control's own ID. Unlike
        /// Add(GenericContentControl), this overload leaves the properties list, the import lists
        /// and the observers untouched.
        /// </summary>
        public void Add(Microsoft.Office.Interop.Word.ContentControl contentControl, EVLENO.Domain.ContentControl.Xml.ContentControl xmlContentControl)
        {
            var baseContentControl = ContentControlFactory.Create(contentControl, xmlContentControl, this);
            baseContentControl.XPath = xmlContentControl.XPath;
            GenericContentControlLegacyKey[contentControl.ID] = baseContentControl;
            RegisterSelecteIndexChange(baseContentControl);
        }

        /// <summary>
        /// Climbs the parent chain one level per call. Controls whose GroupId equals this control's
        /// ParentId and that are not IsDirty get IsFalseDirty set. The climb stops when ParentId is
        /// empty. If no control has the parent group, the whole group's ParentId is cleared so it
        /// no longer points at a missing parent. The chain must end at a control with no parent.
        /// </summary>
        public void MarkPredecessorAsFalseDirty(BaseContentControl contentControl)
        {
            if (contentControl == null)
            {
                return;
            }
            var parentId = contentControl.ParentId;
            if (string.IsNullOrEmpty(parentId))
            {
                return;
            }

            var parentContentControls = BaseContentControls.FindAll(baseCc => baseCc.GroupId == parentId);
            if (parentContentControls.Count == 0)
            {
                // Orphan cleanup: every control in this control's group loses its ParentId, so
                // later climbs stop at this group.
                var controls = BaseContentControls.FindAll(baseCc => baseCc.GroupId == contentControl.GroupId);
                controls.ForEach(cC => cC.ParentId = string.Empty);
                return;
            }
            foreach (var parentContentControl in parentContentControls)
            {
                if (parentContentControl.MetaInfo != null && !parentContentControl.MetaInfo.IsDirty)
                {
                    parentContentControl.MetaInfo.IsFalseDirty = true;
                }
            }

            // Only the first parent control is followed upward, so its ParentId chooses the next
            // level.
            var first = parentContentControls.FirstOrDefault();
            MarkPredecessorAsFalseDirty(first);
        }

        /// <summary>
        /// Orders the group's controls by EndRange and returns the earliest one. First throws
        /// InvalidOperationException when no control has this GroupId.
        /// </summary>
        public BaseContentControl GetFirstControl(string groupId)
        {
            return
                BaseContentControls.FindAll(baseCc => baseCc.GroupId == groupId).OrderBy(baseCc => baseCc.EndRange).First();
        }

        /// <summary>
        /// Same ordering as GetFirstControl but takes the control with the largest EndRange. An
        /// empty group makes Last throw.
        /// </summary>
        public BaseContentControl GetLastControl(string groupId)
        {
            return
                BaseContentControls.FindAll(baseCc => baseCc.GroupId == groupId).OrderBy(baseCc => baseCc.EndRange).Last();
        }

        /// <summary>
        /// Removes only the dictionary entry. The metadata is not marked deleted and observers are
        /// not notified, unlike the other Remove overloads.
        /// </summary>
        public bool Remove(BaseContentControl baseContentControl)
        {
            return GenericContentControlLegacyKey.Remove(baseContentControl.Id);
        }

        /// <summary>
        /// Removes by Word control. Reading ID can throw for a control already gone from the
        /// document, and that leaves legacyKey null. With a key, it returns false if the key is
        /// unregistered or the entry is not a BaseContentControl; otherwise it marks the metadata
        /// deleted and removes the entry. Without a key, it returns true and still notifies
        /// observers, with no registry change.
        /// </summary>
        public bool Remove(Microsoft.Office.Interop.Word.ContentControl contentControl)
        {
            if (contentControl == null)
            {
                return false;
            }
            bool result;
            string legacyKey = null;
            try
            {
                legacyKey = contentControl.ID;
            }
            catch (Exception)
            {
            }
            catch
            {
            }


            if (!string.IsNullOrEmpty(legacyKey))
            {
                if (!GenericContentControlLegacyKey.ContainsKey(legacyKey))
                {
                    return false;
                }
                BaseContentControl controlToRemove;
                GetBasecContentControlFromLegacy(legacyKey, out controlToRemove);
                if (controlToRemove == null)
                {
                    return false;
                }
                _properties.MarkControlAsDeleted(controlToRemove.MetaInfo);
                result = GenericContentControlLegacyKey.Remove(legacyKey);
            }
            else
            {
                result = true;
            }
            Notify();
            return result;
        }

        /// <summary>
        /// Removes by registered ID and marks the metadata deleted in _properties. fromFilter
        /// suppresses Notify, so the bulk prune in FilterRepositroyForDeletedControls does not
        /// notify once per control.
        /// </summary>
        public bool Remove(string id, bool fromFilter = false)
        {
            var controlRemoveLog = LoggingHelper.LogOperationStart(GetType(), "Remove Content Control");
            if (string.IsNullOrWhiteSpace(id))
            {
                return false;
            }
            if (!GenericContentControlLegacyKey.ContainsKey(id))
            {
                return false;
            }
            BaseContentControl controlToRemove;
            GetBasecContentControlFromLegacy(id, out controlToRemove);
            if (controlToRemove == null)
            {
                return false;
            }
            _properties.MarkControlAsDeleted(controlToRemove.MetaInfo);
            if (!fromFilter)
            {
                // Observers are notified before the dictionary entry is removed, so at this point
                // they still see the control as registered.
                Notify();
            }
            var result = GenericContentControlLegacyKey.Remove(controlToRemove.Id);
            LoggingHelper.LogOperationEnd(GetType(), controlRemoveLog, "Remove content control");
            return result;
        }

        /// <summary>
        /// Sets every metadata entry's Deleted flag from whether any registered control has the
        /// same MetaInfo.Id. Entries that are registered have the flag cleared, so this recomputes
        /// the flag in both directions.
        /// </summary>
        public void MarkAllUnavalibleControlsAsDeleted()
        {
            var genericContentControls = GenericContentControlLegacyKey.Values.ToList();
            _properties.ContentControls.ForEach(contentControl =>
            {
                var available = genericContentControls.Exists(baseCc => baseCc.MetaInfo.Id == contentControl.Id);
                contentControl.Deleted = !available;
            });
        }

        /// <summary>
        /// Matches Word controls to saved metadata by ID. Controls with no saved entry are skipped.
        /// Each match can have IsNew reset, gets IsTabular from the schema, is built by the factory
        /// and is registered through Add. A failure on one control is swallowed and only that
        /// control is skipped. A second pass then rebuilds query blocks from building-block gallery
        /// controls.
        /// </summary>
        private void PopulateRepository(IEnumerable<Microsoft.Office.Interop.Word.ContentControl> legacyContentControls,
            bool resetIsNew, Schema schema, IWordApplication smartApplication = null)
        {
            foreach (var legacyContentControl in legacyContentControls)
            {
                // The properties indexer returns null for a Word control that has no saved entry,
                // such as a newly inserted one, so that control is not registered.
                var xmlContentControl = _properties[legacyContentControl.ID];
                if (xmlContentControl != null)
                {
                    if (resetIsNew)
                    {
                        xmlContentControl.IsNew = false;
                    }
                    
                    DataContextTag dataContext = new DataContextTag(smartApplication);
                    try
                    {
                        if (schema != null)
                        {
                            var element = schema.GetElementByXsdTag(xmlContentControl.XsdTag);
                            if (element != null && element.Type != null)
                            {
                                // A control is tabular when its schema type has non-empty
                                // AppInfoTabularColumns. If the element or its type is not found,
                                // the saved IsTabular value stays.
                                xmlContentControl.IsTabular =
                                    !string.IsNullOrEmpty(element.Type.AppInfoTabularColumns);
                            }
                            // The schema element fills the data context only when DataContextTag
                            // did not already provide one.
                            if (dataContext.Element == null)
                            {
                                dataContext.Element = element;
                            }
                        }
                        var baseContentControl = ContentControlFactory.Create(legacyContentControl, xmlContentControl, this, dataContext);
                        Add(baseContentControl);
                    }
					// ReSharper disable once EmptyGeneralCatchClause
					catch
                    {
                    }
                }
            }

            // This pass runs after every base control is registered, so the child lookups in
            // SetChildControlsForQueryControl can find them through the indexer.
            foreach (var legacyContentControl in legacyContentControls.Where(legacyContentControl => legacyContentControl.Type == WdContentControlType.wdContentControlBuildingBlockGallery))
            {
				// ReSharper disable once PossibleNullReferenceException
				var qBlock = _properties.QueryBlocks.Find(blok => blok.Id == legacyContentControl.ID);
				if (qBlock != null)
				{
					// The query block is stored before its children are collected. Only galleries
					// whose ID matches a saved query block are turned into QueryBlockControl.
					var queryBlockControl = new QueryBlockControl(qBlock, this, legacyContentControl);
					AddQueryBlockControl(queryBlockControl);
					queryBlockControl.GalleryControl = legacyContentControl;
					SetChildControlsForQueryControl(queryBlockControl, legacyContentControls);
				}
            }
        }

        /// <summary>
        /// Attaches to a query block the registered controls whose immediate ParentContentControl
        /// is the block's gallery. Controls nested deeper are not attached. Each child is marked
        /// InsideQueryBlock unless IsGetWorkItemProcess is set, and the Contains check keeps it
        /// from being listed twice.
        /// </summary>
        private void SetChildControlsForQueryControl(QueryBlockControl queryBlockControl, IEnumerable<Microsoft.Office.Interop.Word.ContentControl> allBaseControls)
        {
            if (queryBlockControl == null)
            {
                return;
            }
            foreach (var cconttrol in allBaseControls)
            {
                var parentCc = cconttrol.ParentContentControl;
                if (parentCc == null || parentCc.ID != queryBlockControl.Id)
                {
                    continue;
                }
                // The indexer also probes liveness, so a dead child entry is dropped from the
                // registry here and skipped.
                var bcc = this[cconttrol.ID];
                if (bcc != null)
                {
                    if (IsGetWorkItemProcess)
                    {
                        bcc.InsideQueryBlock = false;
                    }
                    else
                    {
                        bcc.InsideQueryBlock = true;
                    }
                    if (!queryBlockControl.BaseContentControls.Contains(bcc))
                    {
                        queryBlockControl.BaseContentControls.Add(bcc);
                    }
                }
            }
        }

        /// <summary>
        /// Only Word controls that already have saved metadata have their tags rewritten. Other
        /// controls keep their tag unchanged.
        /// </summary>
        public void AddDocumentGuidInLegacyControls(IEnumerable<Microsoft.Office.Interop.Word.ContentControl> legacyContentControl)
        {
            foreach (var control in legacyContentControl)
            {
                //When new control is inserted this scenario happens
                if (_properties[control.ID] != null)
                {
                    CheckTemplateGuidInControlTag(control); 
                }
            }
        }

        /// <summary>
        /// Makes a tag start with the template GUID. Example with GUID G: "Name" becomes "G,Name",
        /// and "Other,Name" becomes "G,Name"; "G,Name" is unchanged. With more than two parts only
        /// the second is kept, so "X,a,b" becomes "G,a". A null tag is left alone.
        /// </summary>
        private void CheckTemplateGuidInControlTag(Microsoft.Office.Interop.Word.ContentControl control)
        {
            var tag = control.Tag;
            if (tag == null)
            {
                return;
            }
            var splitCharacter = new[] {','};
            var array = tag.Split(splitCharacter);
            if (array.Count() == 1)
            {
                control.Tag = TemplateGuid + ControlTagGuidSeperator + control.Tag;
            }
            else if (array.Count() > 1 && array[0] != TemplateGuid)
            {
                var value = TemplateGuid + ControlTagGuidSeperator + array[1];
                control.Tag = value;
            }
        }

        /// <summary>
        /// Iterates over a ToList snapshot, so removing from the dictionary does not break the
        /// running enumeration.
        /// </summary>
        void FilterQueryBlocks()
        {
            foreach (var baseContentControl in _queryBlockControls.Values.ToList())
            {
                if (baseContentControl.IsDeleted)
                {
                    _queryBlockControls.Remove(baseContentControl.Id);
                }
            }
        }

        #region IControlRepository

        /// <summary>
        /// Builds a new list on every read, so changes to it do not reach the repository. Cast
        /// throws InvalidCastException if any registered control is not a BaseContentControl. The
        /// property is null when GenericContentControls is null.
        /// </summary>
        public List<BaseContentControl> BaseContentControls
        {
            get { return GenericContentControls?.Cast<BaseContentControl>().ToList(); }
        }

        /// <summary>
        /// Lookup by Word control through the ID indexer. A null argument, or a control whose ID
        /// read throws, yields null instead of an exception.
        /// </summary>
        public BaseContentControl this[Microsoft.Office.Interop.Word.ContentControl contentControl]
        {
            get
            {
                try
                {
                    var legacyKey = contentControl.ID;
                    return this[legacyKey];
                }
                catch
                {
                    return null;
                }
            }
        }

        #endregion IControlRepository

        /// <summary>
        /// A plain dictionary lookup. Unlike the indexer it does not probe Word or reset
        /// MetaInfo.Deleted, so it can return a control whose Word control is gone.
        /// </summary>
        public BaseContentControl GetControlById(string id)
        {
            try
            {
                if (GenericContentControlLegacyKey != null)
                {
                    BaseContentControl control;
                    GetBasecContentControlFromLegacy(id, out control);
                    return control;
                }
            }
			// ReSharper disable once EmptyGeneralCatchClause
			catch
            {
            }
            return null;
        }

        /// <summary>
        /// Serializes _properties with the "evleno" and "xsi" prefixes and no XML declaration. It
        /// returns null when EvlenoSchema is null or serialization throws. The stream is not
        /// rewound here; ContentControlRepositoryProperties rewinds before it reads.
        /// </summary>
        public MemoryStream GetMemoryStreamForProperties()
        {
            if (EvlenoSchema == null)
            {
                return null;
            }
            try
            {
                var xmlSerializer = new XmlSerializer(_properties.GetType(), EVLENOProperties.Schema);
                var evlenoXmlNamespaces = new XmlSerializerNamespaces();
                evlenoXmlNamespaces.Add("evleno", EVLENOProperties.Schema);
                evlenoXmlNamespaces.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
                var xmlWriterSettings = new XmlWriterSettings { OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Document, NamespaceHandling = NamespaceHandling.OmitDuplicates };
                var memoryStream = new MemoryStream();
                var xmlWriter = XmlWriter.Create(memoryStream, xmlWriterSettings);
                xmlSerializer.Serialize(xmlWriter, _properties, evlenoXmlNamespaces);
                return memoryStream;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Holds template-level properties apart from the document's own _properties. No other
        /// member in this class reads it.
        /// </summary>
        public EVLENOProperties TemplateEvlenoProperty
        {
            get { return _templateProperties; }
            set { _templateProperties = value; }
        }

        /// <summary>
        /// Prunes dead controls unless RecordingControls is set. All dead IDs are collected first
        /// and then removed one by one with fromFilter set to true, so the metadata is marked
        /// deleted but observers are not notified per control. A failure on one ID is logged and
        /// the loop moves on to the next.
        /// </summary>
        protected override void FilterRepositroyForDeletedControls()
        {
            if (RecordingControls)
            {
                return;
            }
            IEnumerable<string> controlsToDelete = null;
            try
            {
                try
                {
                    var baseContentControls =
                        GenericContentControlLegacyKey.Values.Cast<BaseContentControl>().ToList();
                    controlsToDelete = GetAllControlsToDelete(baseContentControls);
                }
                catch (Exception e)
                {
                    LoggingHelper.LogException(GetType(), e);
                }
                catch
                {

                }
                if (controlsToDelete == null)
                {
                    return;
                }
                foreach (var controlToDelete in controlsToDelete)
                {
                    try
                    {
                        Remove(controlToDelete, true);
                    }
                    catch (Exception e)
                    {
                        LoggingHelper.LogException(GetType(), e);
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception e)
            {
                LoggingHelper.LogException(GetType(), e);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Chooses which IDs to drop. A hidden control is dropped when no non-hidden control shares
        /// its GroupId in the input list. Any other control is dropped when reading its range text
        /// throws, and a live one has Deleted cleared. Example: group g holds hidden h and visible
        /// v, with v deleted in Word. This pass lists only v, because v is still in the input; the
        /// next pass lists h.
        /// </summary>
        private IEnumerable<string> GetAllControlsToDelete(List<BaseContentControl> contentControls)
        {
            var logId = LoggingHelper.LogOperationStart(GetType(), "GetAllControlsToDelete");
            var removablecontrols = new List<string>();
            foreach (var control in contentControls)
            {
                if (control is HiddenContentControl)
                {
                    string groupId = control.GroupId;
                    int nonHiddenControls = contentControls.Count(obj => obj.GroupId == groupId && !obj.IsHiddenField);
                    if (nonHiddenControls == 0)
                    {
                        removablecontrols.Add(control.Id);
                    }
                }
                else
                {
                    var removableControlId = control.Id;
                    try
                    {
                        var id = control.Id;
                        // ReSharper disable once UnusedVariable
                        var n1 = control.Control.Range.Text; // getting Text draws an error whenn control is rmeoved.
                        control.MetaInfo.Deleted = false;
                        // ReSharper restore UnusedVariable
                    }
                    catch (Exception e)
                    {
                        LoggingHelper.LogDebug(GetType(), e.Message);
                        LoggingHelper.LogDebug(GetType(), e.StackTrace);
                        removablecontrols.Add(removableControlId);
                    }
                    catch
                    {
                        removablecontrols.Add(removableControlId);
                    }
                }
            }
            LoggingHelper.LogOperationEnd(GetType(), logId, "GetAllControlsToDelete");
            return removablecontrols;
        }

        /// <summary>
        /// Returns the highest Sequence among registered controls, or 0 when the registry is empty.
        /// The result is never below 0 only if Sequence values are non-negative.
        /// </summary>
        public int GetMaxSequence()
        {
            if (GenericContentControlLegacyKey.Count > 0)
            {
                return GenericContentControlLegacyKey.Values.Cast<BaseContentControl>().ToList().Max(cc => cc.Sequence);
            }
            return 0;
        }

        /// <summary>
        /// The Word controls of registered entries that answer the indexer and are not Deleted. A
        /// control whose ID read throws is filtered out instead of raising an error. Each check
        /// goes through the indexer, so dead entries are removed from the registry while this
        /// property is read.
        /// </summary>
        internal List<Microsoft.Office.Interop.Word.ContentControl> ContentControlsCollection
        {
            get
            {
                return GenericContentControlLegacyKey.Values.Cast<BaseContentControl>().ToList().Select(baseCc => baseCc.Control).ToList().Where(cC =>
                        {
                            try
                            {
                                return this[cC.ID] != null && !this[cC.ID].Deleted;
                            }
                            catch
                            {
                            }
                            return false;
                        }).ToList();
            }
        }

        public bool IgnoreSave { get; set; }

        public bool IsRefreshExecutingFromRibbon { get; set; }

        float? _pageWidth;
        /// <summary>
        /// The width is cached after the first successful read from PageSetup. A failure is logged
        /// and returns 0 without caching, so the next read tries again.
        /// </summary>
        public float PageWidth
        {
            get
            {
                try
                {
                    if (_pageWidth == null)
                    {
                        var width = Document.PageSetup.PageWidth;
                        _pageWidth = width;
                        return _pageWidth.Value;
                    }
                    return _pageWidth.Value;
                }
                catch (Exception e)
                {
                    LoggingHelper.LogException(GetType(), e);
                    return 0f;
                }
            }
        }

        public bool HeaderFooterAccessed { get; set; }

        public bool IndentOutdentProcess { get; set; }

        public bool SaveXmlInSeperateThread { get; set; }

        public XDocument DataXml { get; set; }

        /// <summary>
        /// Signature for turning a rich text control and its value into tabular WordML. The static
        /// handler is shared by all repositories, and OnGetTabularWordMlHandler returns null while
        /// it is unset.
        /// </summary>
        public delegate string GetTabularWordMl(RichTextContentControl richTextContentControl, string controlValue);
		public static GetTabularWordMl GetTabularWordMlHandler;

        /// <summary>
        /// Reads the XPath of each live, non-deleted control and discards the value. Any effect
        /// comes only from the XPath getter.
        /// </summary>
        public void SetControlsXPath()
		{
			foreach (var baseContentControl in ContentControlsCollection.Select(item => this[item]))
			{
				// ReSharper disable once UnusedVariable
				var xpath = baseContentControl.XPath;
			}
		}

        /// <summary>
        /// Goes through the Word-control indexer, so a dead entry is removed and a found entry has
        /// MetaInfo.Deleted cleared.
        /// </summary>
        public bool Contains(Microsoft.Office.Interop.Word.ContentControl oldContentControl)
        {
            if (this[oldContentControl] != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same side effects as the indexer by ID: the liveness probe and resetting Deleted.
        /// </summary>
        public bool Contains(string id)
        {
            if (this[id] != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gathers the registered controls among the range's Word content controls. Unregistered
        /// controls, and controls that throw, are skipped. Timing is logged under the
        /// DocumentUtility type.
        /// </summary>
        public List<BaseContentControl> GetRangeContentControls(Range range)
        {
            var logId = LoggingHelper.LogOperationStart(typeof(DocumentUtility),
                "GetRangeContentControls start");
            var collection = new List<BaseContentControl>();
            foreach (Microsoft.Office.Interop.Word.ContentControl control in range.ContentControls)
            {
                try
                {
                    if (control != null)
                    {
                        var baseContentControl = this[control];
                        if (baseContentControl != null)
                        {
                            collection.Add(baseContentControl);
                        }
                    }
                }
                catch
                {
                }
            }
            LoggingHelper.LogOperationEnd(typeof(DocumentUtility), logId, "GetRangeContentControls end");
            return collection;
        }

        /// <summary>
        /// Returns the controls recorded during the current import as a new list. When no import is
        /// being tracked, Cast throws on the null list and null is returned; an element that is not
        /// a BaseContentControl also gives null.
        /// </summary>
        public List<BaseContentControl> CachedControls()
        {
            var logId = LoggingHelper.LogOperationStart(GetType(), "CachedControls");
            try
            {
                var listOfControls = _tempImpotedControls.Cast<BaseContentControl>().ToList();
                LoggingHelper.LogOperationEnd(GetType(), logId, "CachedControls end");
                return listOfControls;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Calls ResetValue(false) on every control recorded in the current import. The import list
        /// must exist, because there is no null check.
        /// </summary>
        public void ResetAllRecentControls()
        {
            var logId = LoggingHelper.LogOperationStart(GetType(), "ResetAllRecentControls");
            _tempImpotedControls.ForEach(baseCc => baseCc.ResetValue(false));
            LoggingHelper.LogOperationEnd(GetType(), logId, "ResetAllRecentControls");
        }

        /// <summary>
        /// Adds an observer at most once. Notify calls observers in the order they were attached.
        /// </summary>
        public void Attach(IRepositoryObserver repositoryObserver)
        {
            if (_observers.Contains(repositoryObserver))
            {
                return;
            }
            _observers.Add(repositoryObserver);
        }

        /// <summary>
        /// Removes the observer if present and does nothing otherwise.
        /// </summary>
        public void Detach(IRepositoryObserver repositoryObserver)
        {
            if (!_observers.Contains(repositoryObserver))
            {
                return;
            }
            _observers.Remove(repositoryObserver);
        }

        /// <summary>
        /// Calls each observer one after another on the calling thread. An observer must not Attach
        /// or Detach during UpdateState, because changing the list during the foreach throws
        /// InvalidOperationException.
        /// </summary>
        private void Notify()
        {
            foreach (var repositoryObserver in _observers)
            {
                repositoryObserver.UpdateState();
            }
        }

        /// <summary>
        /// Records a control only while an import list exists, and only once per control as judged
        /// by List.Contains.
        /// </summary>
        public void AddCachedControl(BaseContentControl baseContentControl)
        {
            if (_tempImpotedControls == null || _tempImpotedControls.Contains(baseContentControl))
            {
                return;
            }
            _tempImpotedControls.Add(baseContentControl);
        }

        #region helper function

        /// <summary>
        /// Maps a Word ContentControls collection to registered controls and skips unregistered
        /// ones. There is no per-control guard, so a failing ID read ends the call with an
        /// exception.
        /// </summary>
        public List<BaseContentControl> GetBaseContentControls(ContentControls contentControls)
        {
            var logId = LoggingHelper.LogOperationStart(typeof(DocumentUtility), "GetBaseContentControls");
            var baseControls = new List<BaseContentControl>();
            foreach (Microsoft.Office.Interop.Word.ContentControl cc in contentControls)
            {
                var baseCc = this[cc.ID];
                if (baseCc != null)
                {
                    baseControls.Add(baseCc);
                }
            }
            LoggingHelper.LogOperationEnd(typeof(DocumentUtility), logId, "GetBaseContentControls");
            return baseControls;
        }

        /// <summary>
        /// Returns null for a null argument; otherwise the ID indexer decides.
        /// </summary>
        public BaseContentControl GetBaseContentControls(Microsoft.Office.Interop.Word.ContentControl contentControl)
        {
            if (contentControl == null)
            {
                return null;
            }
            return this[contentControl.ID];
        }

        /// <summary>
        /// Returns non-hidden controls that lie wholly inside the range. When the range covers a
        /// single paragraph, the bounds widen to that whole paragraph. Example: a caret at 120 in a
        /// paragraph spanning 100–180 returns controls within 100–180. A range over several
        /// paragraphs keeps its own start and end.
        /// </summary>
        public List<BaseContentControl> GetBaseContentControls(Range range)
        {
            var baseControls = new List<BaseContentControl>();
            var rangeStart = range.Start;
            var rangeEnd = range.End;
            // The last paragraph's bounds are computed every time but used only in the
            // single-paragraph case.
            var rangeParagraphStart =  range.Paragraphs.Last.Range.Start;
            var rangeParagraphEnd = range.Paragraphs.Last.Range.End;
            if (range.Paragraphs.Count == 1)
            {
                rangeStart = rangeParagraphStart;
                rangeEnd = rangeParagraphEnd;
            }
            foreach (var cc in BaseContentControls)
            {
                if (cc is HiddenContentControl)
                {
                    continue;
                }
                var ccEnd = cc.Control.Range.End;
                var ccStart = cc.Control.Range.Start;
                if (ccStart >= rangeStart && ccEnd <= rangeEnd)
                {
                    baseControls.Add(cc);
                }
            }
            return baseControls;
        }

        /// <summary>
        /// Returns the first non-hidden control whose range contains the given range, in registry
        /// order. With nested controls, that order decides whether the outer or the inner control
        /// is returned.
        /// </summary>
        public BaseContentControl RangeInsideControl(Range range)
        {
            BaseContentControl baseControl = null;
            if (range == null)
            {
                return null;
            }
            var rangeStart = range.Start;
            var rangeEnd = range.End;
            foreach (var cc in BaseContentControls)
            {
                if (cc is HiddenContentControl)
                {
                    continue;
                }
                var ccEnd = cc.Control.Range.End;
                var ccStart = cc.Control.Range.Start;
                if (ccStart <= rangeStart && rangeEnd <= ccEnd)
                {
                    baseControl = cc;
                    break;
                }
            }
            return baseControl;
        }

        /// <summary>
        /// Looks only at the last paragraph of the range and returns the registered controls there.
        /// A null range gives null rather than an empty list.
        /// </summary>
        public List<BaseContentControl> GetParagraphRangeContentControls(Range range)
        {
            var collection = new List<BaseContentControl>();
            if (range == null ||range.Paragraphs == null)
            {
                return null;
            }
           
            foreach (Microsoft.Office.Interop.Word.ContentControl control in range.Paragraphs.Last.Range.ContentControls)
            {
                try
                {
                    if (control != null)
                    {
                        var baseContentControl = this[control];
                        if (baseContentControl != null)
                        {
                            collection.Add(baseContentControl);
                        }
                    }
                }
                catch
                {
                }
            }
            return collection;
        }

        /// <summary>
        /// Returns the registered controls in the first cell of the range's last paragraph, but
        /// only when the range contains a table and ends before the last table ends. Word
        /// collections are 1-based, so tables[tables.Count] is the last table. A range that has no
        /// table throws there.
        /// </summary>
        public List<BaseContentControl> GetCellRangeContentControls(Range range)
        {
            var collection = new List<BaseContentControl>();
            if (range == null || range.Paragraphs == null)
            {
                return null;
            }
            var tables = range.Tables;
            var lastTable = tables[tables.Count];
            var isLast = lastTable.Range.End > range.End;
            if (!isLast)
            {
                return collection;
            }
            if (range.Paragraphs.Last.Range.Cells.Count > 0)
            {
                var cell = range.Paragraphs.Last.Range.Cells.Cast<Cell>().FirstOrDefault();
                if (cell != null)
                {
                    foreach (Microsoft.Office.Interop.Word.ContentControl control in cell.Range.ContentControls)
                    {
                        try
                        {
                            if (control != null)
                            {
                                var baseContentControl = this[control];
                                if (baseContentControl != null)
                                {
                                    collection.Add(baseContentControl);
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            return collection;
        }

        public List<BaseContentControl> BaseContentsForGroupId(string groupId)
        {
            return BaseContentControls.FindAll(baseCc => baseCc.GroupId == groupId);
        }

        /// <summary>
        /// True when every control in the group also lies in the row range, judged by
        /// GetBaseContentControls(Range), which widens a single-paragraph range. An empty group
        /// gives true, and any exception gives false.
        /// </summary>
        public bool AreAllControlsInSameRow(Range rowRange, string groupId)
        {
            try
            {
                var controlsForGroupId = BaseContentsForGroupId(groupId);
                var controlsInRowRange = GetBaseContentControls(rowRange);
                foreach (var baseContentControl in controlsForGroupId)
                {
                    if (!controlsInRowRange.Exists(cc => cc.Id == baseContentControl.Id))
                    {
                        //Means row may have new addition and old control does not exist.
                        return false;
                    }
                }
                return true;
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
                return false;
            }
        }

        /// <summary>
        /// Like RangeInsideControl but guarded per control: a control whose range read fails is
        /// logged and skipped. The range argument must not be null.
        /// </summary>
        public BaseContentControl GetBaseContentControl(Range range)
        {
            BaseContentControl baseControl = null;

            var rangeStart = range.Start;
            var rangeEnd = range.End;
            foreach (var cc in BaseContentControls)
            {
                try
                {
                    if (cc is HiddenContentControl)
                    {
                        continue;
                    }
                    var ccEnd = cc.Control.Range.End;
                    var ccStart = cc.Control.Range.Start;
                    if (ccStart <= rangeStart && ccEnd >= rangeEnd)
                    {
                        baseControl = cc;
                        break;
                    }
                }
                catch (Exception exception)
                {
                    LoggingHelper.LogException(GetType(), exception);
                }
            }

            return baseControl;
        }

        /// <summary>
        /// Among the direct children of parentId, returns the one with the greatest EndRange. For
        /// equal EndRange, the one later in registry order wins, because OrderBy keeps ties in
        /// their original order.
        /// </summary>
        public BaseContentControl GetMaxRangeControlForParentId(string parentId)
        {
            if (string.IsNullOrWhiteSpace(parentId))
            {
                return null;
            }
            var allBaseCcsForParentId = BaseContentControls.FindAll(baseCc => baseCc.ParentId == parentId);
            if (allBaseCcsForParentId.Count == 0)
            {
                return null;
            }
            return allBaseCcsForParentId.OrderBy(baseCc => baseCc.EndRange).LastOrDefault();
        }

        /// <summary>
        /// Asks each control to persist its data. A failure on one control is swallowed, so the
        /// rest still persist.
        /// </summary>
        public void PersistData()
        {
            foreach (var cc in BaseContentControls)
            {
                try
                {
                    cc.PersistData();
                }
                catch
                {
                }
            }
        }

        #region disposal handling
        /// <summary>
        /// First control of the group that still has a Word control. GetXsdTag uses this to climb
        /// parent groups.
        /// </summary>
        public BaseContentControl GetBaseContentControlForGroupId(string groupId)
        {
            if (BaseContentControls == null)
            {
                return null;
            }
            return BaseContentControls.Find(baseCc => baseCc != null && baseCc.Control != null && baseCc.GroupId == groupId);
        }

        /// <summary>
        /// All controls of the group that still have a Word control, or null when
        /// BaseContentControls is null.
        /// </summary>
        public List<BaseContentControl> GetBaseContentControlsForGroupId(string groupId)
        {
            if (BaseContentControls == null)
            {
                return null;
            }
            return BaseContentControls.FindAll(baseCc => baseCc != null && baseCc.Control != null && baseCc.GroupId == groupId);
        }
        #endregion

        /// <summary>
        /// Searches a list supplied by the caller instead of the registry, and does not require a
        /// Word control.
        /// </summary>
        public BaseContentControl GetBaseContentControlForGroupId(List<BaseContentControl> repositoryControls, string groupId)
        {
            if (repositoryControls == null)
            {
                return null;
            }
            return repositoryControls.Find(baseCc => baseCc != null && baseCc.GroupId == groupId);
        }

        /// <summary>
        /// The IDs are group IDs. Controls come out in the order of the IDs, and an ID given twice
        /// adds its group twice. A null list gives an empty result.
        /// </summary>
        public List<BaseContentControl> GetCompleteGroupControls(List<string> controlsIds)
        {
            List<BaseContentControl> allControls = new List<BaseContentControl>();
            if (controlsIds == null) return allControls;

            foreach (string id in controlsIds)
            {
                var controls = BaseContentControls.FindAll(baseCc => baseCc.GroupId == id);
                allControls.AddRange(controls);
            }
            return allControls;
        }


        /// <summary>
        /// Counts distinct first SysRef IDs among dirty controls that have a Word control. Example:
        /// dirty controls whose first SysRef IDs are "A", "A" and "B" give 2. Any further SysRef
        /// entries on a control are not counted.
        /// </summary>
        public int GetAllDirtyWiLevelCount()
        {
            var wilevels = new List<string>();
            foreach (var bc in BaseContentControls)
            {
                if (bc.Control != null && bc.Dirty)
                {
                    var metaInfo = bc.MetaInfo;
                    if (metaInfo != null && metaInfo.SysRef != null && metaInfo.SysRef.Count != 0)
                    {
                        var sysRef = metaInfo.SysRef.FirstOrDefault();
                        if (sysRef != null)
                        {
                            if (!wilevels.Contains(sysRef.Id))
                            {
                                wilevels.Add(sysRef.Id);
                            }
                        }
                    }
                }
            }

            return wilevels.Count;
        }

        /// <summary>
        /// The first query block stored under an ID wins, and later ones with the same ID are
        /// ignored.
        /// </summary>
        public void AddQueryBlockControl(QueryBlockControl queryBlockControl)
        {
            if (_queryBlockControls.ContainsKey(queryBlockControl.Id))
            {
                return;
            }
            _queryBlockControls.Add(queryBlockControl.Id, queryBlockControl);
        }

        /// <summary>
        /// Returns null for an unknown ID. A null ID makes the dictionary throw
        /// ArgumentNullException.
        /// </summary>
        public QueryBlockControl GetQueryBlockControl(string id)
        {
            QueryBlockControl queryControl;
            _queryBlockControls.TryGetValue(id, out queryControl);
            return queryControl;
        }

        /// <summary>
        /// For a range whose first paragraph has a style starting with "Heading", returns controls
        /// that begin after the range, in document order, up to the first control that falls under
        /// a different heading. If the style cannot be read as a Style, the heading check is
        /// skipped.
        /// </summary>
        public List<BaseContentControl> GetBaseContentControlsForHeadingRange(Range range)
        {
            var baseControls = new List<BaseContentControl>();
            if (range == null)
            {
                return baseControls;
            }

            var parentParagraph = range.Paragraphs.First;
            var styleName = parentParagraph.get_Style() as Style;
            if (styleName != null)
            {
                if (!styleName.NameLocal.StartsWith("Heading"))
                {
                    return baseControls;
                }
            }
            var baseControlsList =
               BaseContentControls.FindAll(baseCc => baseCc.StartRange > range.End).OrderBy(baseCc => baseCc.StartRange);
            var  innerControls =  new List<BaseContentControl>();
            foreach (var control in baseControlsList)
            {
                // Finds the heading before the control. A control belongs to this heading only
                // when that heading's first paragraph has exactly the bounds of the parent
                // paragraph.
                var  heading = control.Control.Range.GoToPrevious(WdGoToItem.wdGoToHeading);
                if (heading.Paragraphs.First.Range.Start != parentParagraph.Range.Start || heading.Paragraphs.First.Range.End != parentParagraph.Range.End)
                {
                    break;
                }
                innerControls.Add(control);
            }
            return innerControls;

        }

        /// <summary>
        /// Builds a tag from the parent chain. Ancestors are pushed until a ParentId does not
        /// resolve, and the stack is then read from the root down. For each pair of outer and inner
        /// controls, the inner element's type is looked up among the outer element's sibling
        /// sub-elements. The first pair supplies XsdTag.TagString and each later pair appends
        /// "-index". Example: root R, then C, then the argument G gives "T" from (R,C), then "T-2"
        /// if G matches index 2.
        /// </summary>
        public string GetXsdTag(BaseContentControl parentContentControl)
        {
            if (parentContentControl.ParentId == null)
            {
                return null;
            }
            var parentId = parentContentControl.ParentId;
            string xsdTag = null;

            var parentsTrace = new Stack<BaseContentControl>();
            parentsTrace.Push(parentContentControl);
            // An empty ParentId stops the climb at once, so only the argument is on the stack and
            // the result stays null.
            while (!string.IsNullOrEmpty(parentId))
            {
                var parentCC = GetBaseContentControlForGroupId(parentId);
                if (parentCC == null)
                {
                    break;
                }
                parentId = parentCC.ParentId;
                parentsTrace.Push(parentCC);
            }

            BaseContentControl previousParent = null;
            foreach (var parent in parentsTrace)
            {
                if (previousParent == null)
                {
                    previousParent = parent;
                    continue;
                }
                if (previousParent != null)
                {
                    var elementParent =
                    previousParent.Element.ParentElement.SubElements.Find(element =>
            element.Name == parent.Element.ComplexType.Name);
                    // IndexOf returns -1 when no sub-element matched, and that -1 then appears in
                    // the tag for later pairs.
                    var elementIndex = previousParent.Element.ParentElement.SubElements.IndexOf(elementParent);

                    previousParent = parent;

                    if (string.IsNullOrEmpty(xsdTag))
                    {
                        xsdTag = elementParent.XsdTag.TagString;
                    }
                    else
                    {
                        xsdTag = xsdTag + "-" + elementIndex;
                    }
                }
            }

            return xsdTag;
        }

        /// <summary>
        /// Direct children only. Deeper descendants come from GetHierarchyTopToBottom.
        /// </summary>
        public List<BaseContentControl> GetBaseContentControlForParentId(string parentId)
        {
            return BaseContentControls.FindAll(baseCc => baseCc.ParentId == parentId);
        }

        /// <summary>
        /// Re-registers a control kept in DeletedControls through Add, which also updates the
        /// properties list and notifies observers. It returns the control, or null when the ID is
        /// not in DeletedControls.
        /// </summary>
        private BaseContentControl RestoreDeletedContentControl(string contentControlId)
        {
           BaseContentControl deletedControl = null;
           try
           {
                if (DeletedControls.TryGetValue(contentControlId, out deletedControl))
                {
                    if (deletedControl != null)
                    {
                        Add(deletedControl);
                    }
                }
                
           }
           catch
           {
           }
            return deletedControl;
        }

        /// <summary>
        /// Moves every control that shares basecC's group under groupId by setting their ParentId.
        /// </summary>
        public void SetParentForSameGroup(BaseContentControl basecC, string groupId)
        {
            var controls = BaseContentsForGroupId(basecC.GroupId);
            foreach (var control in controls)
            {
                control.ParentId = groupId;
            }
        }

        /// <summary>
        /// Chooses controls for data generation. Candidates are non-hidden controls not yet
        /// IsXmlGenerated; when bindings are kept on 2013 or later, unmapped controls also qualify.
        /// For each candidate group, the top ancestor group and all its descendants are added once.
        /// Example: candidate groups P and its child C give P plus C's controls when P is handled,
        /// and C is then skipped because it is already present.
        /// </summary>
        public List<BaseContentControl> GetContentControlsForDataGeneration(List<BaseContentControl> repositoryControls, bool lessThan2013)
        {
            var logId = LoggingHelper.LogOperationStart(GetType(), "GetContentControlsForDataGeneration");
            var removableControls = new List<BaseContentControl>(); 
            try
            {
                var allControls = repositoryControls.FindAll(bcc => !bcc.IsHiddenField);
                List<BaseContentControl> controlsWithData;
                if (KeepControlsBinding)
                {
                    // lessThan2013 false together with KeepControlsBinding lets generated but
                    // unmapped controls be chosen again.
                    controlsWithData = allControls.FindAll(baseCc => (!baseCc.IsXmlGenerated || (!lessThan2013 && !baseCc.IsMapped)));
                }
                else
                {
                    controlsWithData = allControls.FindAll(baseCc => (!baseCc.IsXmlGenerated));
                }
                if (KeepControlsBinding && !lessThan2013 && controlsWithData.Any())
                {
                    var tabularFieldControls = controlsWithData.FindAll(baseCc => baseCc is RichTextContentControl && baseCc.IsXmlGenerated && !baseCc.IsMapped);
                    foreach (var child in tabularFieldControls)
                    {
                        // once the data has been generated make control as mapped, for already mapped and 313 controls apply "none" xpath
                        child.XPath = "None";
                    }                    
                }
                // Distinct group IDs, in order of first appearance among the candidates.
                var groupedByGrpId = controlsWithData.GroupBy(i => i.GroupId).Select(group => group.Key).ToList();
                foreach (var grpId in groupedByGrpId)
                {
                    var firstParentId = GetFirstParent(allControls, grpId);
                    var luckyControl = allControls.FindAll(bcc => bcc.GroupId == firstParentId);
                    if (luckyControl.Any())
                    {
                        // A group already covered by an earlier ancestor's hierarchy is skipped,
                        // so no control is added twice through that ancestor.
                        if (removableControls.Find(cc => cc.GroupId == grpId) == null)
                        {
                            removableControls.AddRange(luckyControl);
                            // relocate parents here.
                            GetHierarchyTopToBottom(allControls, firstParentId, removableControls);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LoggingHelper.LogException(GetType(), e);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(GetType(), logId, "GetContentControlsForDataGeneration");
            }            
            return removableControls;
        }

        /// <summary>
        /// Depth-first: all direct children of parentId are added, then each child group is
        /// expanded in turn. The result grows in place in the caller's list, and an empty parentId
        /// ends that branch.
        /// </summary>
        private void GetHierarchyTopToBottom(List<BaseContentControl> repositoryControls, string parentId, List<BaseContentControl> heirarchyControls)
        {
            try
            {
                if (string.IsNullOrEmpty(parentId))
                {
                    return;
                }
                var controls = repositoryControls.FindAll(bcc => bcc.ParentId == parentId);
                var groupedByGrpId = controls.GroupBy(i => i.GroupId);
                heirarchyControls.AddRange(controls);
                foreach (var grpId in groupedByGrpId)
                {
                    GetHierarchyTopToBottom(repositoryControls, grpId.Key, heirarchyControls);
                }
            }
            catch (Exception e)
            {
                LoggingHelper.LogException(GetType(), e);
            }
        }

        /// <summary>
        /// Climbs ParentId links to the topmost group. Example: G3 under G2 under G1, where G1 has
        /// no parent, gives "G1". It returns an empty string when a group on the way is not in the
        /// list.
        /// </summary>
        private string GetFirstParent(List<BaseContentControl> repositoryControls, string grpId)
        {
            var controlinFocus = GetBaseContentControlForGroupId(repositoryControls, grpId);
            if (controlinFocus != null)
            {
                var parentId = controlinFocus.ParentId;
                if (string.IsNullOrEmpty(parentId))
                {
                    parentId = grpId;
                }
                else
                {
                    parentId = GetFirstParent(repositoryControls, parentId);
                }
                return parentId;
            }
            return string.Empty;
        }

        /// <summary>
        /// Looks up by ID and casts to BaseContentControl. It returns false, with the out value
        /// null, when the ID is missing, the entry is of another type, or the lookup throws (for
        /// example on a null ID).
        /// </summary>
        private bool GetBasecContentControlFromLegacy(string id, out BaseContentControl baseContentControl)
        {
            baseContentControl = null;
            try
            {
                GenericContentControl result;
                if (GenericContentControlLegacyKey.TryGetValue(id, out result))
                {
                    baseContentControl = result as BaseContentControl;
                    if (baseContentControl != null)
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Appends to the caller's list the element of each non-hidden control whose
        /// ComplexType.AppInfo and FieldName pair, compared without case, is not already in the
        /// list. The list grows during the loop, so duplicates within the registry are also added
        /// only once.
        /// </summary>
        public void GetDocumentControlsUniqueElements(List<Element> allElements)
        {
            var controlsToAdd = BaseContentControls.Where(bcc => !bcc.IsHiddenField);
            foreach (var control in controlsToAdd)
            {
                var controlElement = control.Element;
                if (allElements.FirstOrDefault(e => e.ComplexType.AppInfo.ToLower() == controlElement.ComplexType.AppInfo.ToLower() && e.FieldName.ToLower() == controlElement.FieldName.ToLower()) == null)
                {
                    allElements.Add(controlElement);
                }
            }
        }

        /// <summary>
        /// Returns a new list of metadata entries flagged Deleted, including those marked by the
        /// Remove overloads and by MarkAllUnavalibleControlsAsDeleted. An error is logged and the
        /// entries collected so far are returned.
        /// </summary>
        public List<EVLENO.Domain.ContentControl.Xml.ContentControl> GetDeletedControls()
        {
            var deletedControls = new List<EVLENO.Domain.ContentControl.Xml.ContentControl>();
            try
            {
                foreach (var tempControl in EvlenoProperty.ContentControls)
                {
                    if (tempControl.Deleted)
                    {
                        deletedControls.Add(tempControl);
                    }
                }
            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
            }
            return deletedControls;
        }

        /// <summary>
        /// Virtual hook over the shared static handler. It returns null when no handler is
        /// assigned.
        /// </summary>
        public virtual string OnGetTabularWordMlHandler(RichTextContentControl richtextcontentcontrol, string controlvalue)
        {
            return GetTabularWordMlHandler?.Invoke(richtextcontentcontrol, controlvalue);
        }

        /// <summary>
        /// Clears SysRef on every registered control's metadata, so GetAllDirtyWiLevelCount then
        /// returns 0.
        /// </summary>
        public void DeleteAllSysRef()
        {
            foreach (var baseContentControl in BaseContentControls)
            {
                baseContentControl.MetaInfo.SysRef = null;
            }
        }

        #endregion helper function
    }
}
