/*
 * Supports a Word add-in ribbon: it reads the wizard template configuration embedded in the active
 * document, refreshes team default field values, shows the Discover browser in the task pane, and
 * caches content control values so that changed controls can be flagged. The parsed template XML
 * is stored on the SmartPanelUc, so later reads reuse it instead of extracting it again.
 * LoadCached collects schema, repository, document properties, and either the embedded data XML or
 * the document's WordOpenXML into an ordered list. It hands that list to a BackgroundWorker whose
 * handler fills each control's CachedValue and then compares against the stored compressed data
 * XML. Shared state includes _smartWordAddin, the _showDiscover flag that gates implicit Discover
 * display, and _lockVariable, which serializes cache loads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.Serialization;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using SmartOffice.ControlLibrary.UCs;
using SmartOffice.TFSComponent;
using SmartOffice.TFSLibrary;
using SmartOffice.Word.BusinessLogic;
using SmartOffice.Word.OpenXml.BusinessLogic;
using SmartOffice.Word.TemplateLibrary;
using TalleFen.UC;
using EVLENO.Utility;
using Task = System.Threading.Tasks.Task;
using SmartWordInterface;
using SmartOffice.TFSRestClient;
using EVLENO.Adaptor;
using ConnectionState = SmartOffice.TFSLibrary.ConnectionState;
using EVLENO.BaseBusinessLogic;
using EVLENO.BaseWordAddIn;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.XSD;


namespace TalleFen
{
    /// <summary>
    /// Helper Class for Word Addin Ribbon
    /// </summary>
    public partial class SmartOfficeRibbonHelper
    {
        /// <summary>
        /// Retrieves the <see cref="TemplateConfig"/> object from the list
        /// of definitions (xml parts) attached to the current document.
        /// </summary>
        /// <returns>
        /// <see cref="TemplateConfig"/> object representing the wizard
        /// template definition data.  If the document doesn't have a cached
        /// template, null is returned.
        /// </returns>
        public TemplateConfig GetWizardTemplates()
        {
            // The start time returned here goes to LogOperationEnd in the finally block, so the
            // end is logged on every exit, including the early null returns.
            var startTime = LoggingHelper.LogOperationStart(GetType(), "GetWizardTemplates");
            TemplateConfig output = null;
            try
            {
                // A base panel is created when none exists; only a SmartPanelUc can hold the
                // config, so any other panel type gives null.
                var basePanelUc = _smartWordAddin.BaseUc ?? _smartWordAddin.CreateBasePanelUc();
                var smartPanelUc = basePanelUc as SmartPanelUc;
                if (smartPanelUc == null) return null;

                // Extraction and parsing happen only while WizarConfig is still null; after one
                // success, later calls deserialize the cached XDocument directly.
                if (smartPanelUc.WizarConfig == null)
                {
                    //Extract WizarConfig the first time explicitly
                    var containerStream = new MemoryStream();
                    var result = DocumentUtility.ExtractEmbededXml(_smartWordAddin.ActiveDocument, @"smartword4TFS_template_config", containerStream);
                    // The extracted XML is written into the stream, so it is rewound before
                    // loading; otherwise XDocument.Load would start reading at its end.
                    containerStream.Position = 0;
                    // When extraction reports false, WizarConfig stays null, the method returns
                    // null, and extraction is tried again on the next call.
                    if (result)
                    {
                        var document = XDocument.Load(containerStream);
                        smartPanelUc.WizarConfig = document;
                    }
                }

                if (smartPanelUc.WizarConfig == null) return null;
                // Get the tempate defintions from the document template cache.
                var serializer = new XmlSerializer(typeof(TemplateConfig));

    #pragma warning disable S1075 // URIs should not be hardcoded
                // XML that does not match TemplateConfig makes Deserialize throw; the catch below
                // then returns null, because output is still unassigned.
                output = serializer.Deserialize(smartPanelUc.WizarConfig.CreateReader()) as TemplateConfig;
    #pragma warning restore S1075 // URIs should not be hardcoded

                // A null deserialization result becomes an empty TemplateConfig, so a null return
                // means no panel, no embedded config, or a failure.
                if (output == null) output = new TemplateConfig();

                return output;
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown; the caller receives the current value of
                // output, which is null when deserialization threw.
                LoggingHelper.LogException(GetType(), ex);
                return output;

            }
            catch
            {
                return output;
            }
            finally
            {
                LoggingHelper.LogOperationEnd(GetType(), startTime, "GetWizardTemplates");
            }
        }

        /// <summary>
        /// Sets the default fields.
        /// </summary>
        /// <param name="smartPanelUc">The smart panel uc.</param>
        public void SetDefaultFields(SmartPanelUc smartPanelUc)
        {
            try
            {
                // Nothing is changed unless the panel has a repository and a connection whose
                // state is Connected.
                if (smartPanelUc?.Repository == null || smartPanelUc.CurrentConnection == null || smartPanelUc.CurrentConnection.State != ConnectionState.Connected) return;

                var defaultValueFields = smartPanelUc.Repository.DefaultValueFields.Fields;
                // System-defined entries from an earlier call are removed first, so repeating the
                // call replaces them rather than duplicating them; user entries stay. Example: 2
                // user and 3 system entries plus a team with 4 defaults gives 2 user and 4 system
                // entries.
                defaultValueFields.RemoveAll(df => df.IsSystemDefined);

                // With no selected team, the list ends up holding only the user-defined entries.
                if (smartPanelUc.CurrentConnection.SelectedTeam != null)
                {
                    var defaultFieldValues = smartPanelUc.CurrentConnection.SelectedTeam.GetDefaultFieldValues();
                    foreach (var nameValuePair in defaultFieldValues)
                    {
                        // Each team key becomes the field reference name, and the entry is marked
                        // system-defined so the next call removes it again.
                        var defaultValueField = new DefaultValueField { IsSystemDefined = true, ReferenceName = nameValuePair.Key, Value = nameValuePair.Value };
                        defaultValueFields.Add(defaultValueField);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
        }

        #region Discover

        /// <summary>
        /// Show Discover tab of TaskPane
        /// </summary>
        /// <param name="implicitCall">if set to <c>true</c> [implicit call].</param>
        public void ShowBrowserUc(bool implicitCall = false)
        {
            try
            {
                var basePanelUc = _smartWordAddin.BaseUc as SmartPanelUc ?? _smartWordAddin.CreateBasePanelUc();
                var smartPanelUc = basePanelUc as SmartPanelUc;

                if (smartPanelUc != null)
                {
                    // The stored opt-out preference is read on every call so that a change made in
                    // the browser checkbox takes effect immediately.
                    var dontShowOnConnection = ResourceReaderUtility.ReadBooleanFromAppData(_discoverOnConnectionKey);
                    // Implicit calls show the tab only while _showDiscover is set and the user has
                    // not opted out; explicit calls skip both checks.
                    if (implicitCall && (!_showDiscover || dontShowOnConnection))
                    {
                        return;
                    }


                    var smartPanelUcBrowserUc = smartPanelUc.BrowserUc;
                    // The browser control must already exist (see InitializeDiscoverUc); otherwise
                    // the method does nothing.
                    if (smartPanelUcBrowserUc != null && (_smartWordAddin as ThisAddIn) != null)
                    {
                        smartPanelUcBrowserUc.SetProgressBarControl();


                        Control uc;
                        // When ShowControlNew returns true, the existing browser content is only
                        // reloaded, and the Discover URL is not loaded again.
                        var visibleExist = ShowControlNew(typeof(WebBrowserUC), smartPanelUc, out uc);
                        if (visibleExist)
                        {
                            smartPanelUcBrowserUc.Reload();
                            smartPanelUcBrowserUc.RemoveProgressBar();
                            // _showDiscover is cleared on both paths, so later implicit calls do
                            // nothing until the flag is set again.
                            _showDiscover = false;
                            return;
                        }

                        smartPanelUcBrowserUc.DontShowOnConnection = dontShowOnConnection;
                        ShowBrowserUc(smartPanelUc, smartPanelUcBrowserUc);
                        // Checkbox changes in the browser control are persisted through
                        // DocumentUtility.UpdateAppData, which is where the opt-out read above
                        // comes from.
                        smartPanelUcBrowserUc.EventCheckChanged += DocumentUtility.UpdateAppData;
                        _smartWordAddin.PatternPanelTaskPane.Visible = true;
                       
                        // The URL is built from _messageTitle and is loaded only after the task
                        // pane has been made visible.
                        var url = GeneralUtility.GetDiscoverUrl( _messageTitle );
                        smartPanelUcBrowserUc.LoadUrl(url,null);
                        _showDiscover = false;
                        
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
        }

        /// <summary>
        /// Initializes the discover uc.
        /// </summary>
        /// <param name="smartPanelUc">The smart panel uc.</param>
        public void InitializeDiscoverUc(SmartPanelUc smartPanelUc)
        {
            // Creation is skipped when a browser control exists.
            if (smartPanelUc.BrowserUc != null) return;

            // The browser control is built on the calling UI thread; if creation fails the
            // panel's BrowserUc stays null, which ShowBrowserUc tolerates.
            InitializeWebBrowserUc(smartPanelUc);
        }

        /// <summary>
        /// Initializes the web browser uc.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void InitializeWebBrowserUc(Object parameter)
        {
            try
            {
                // The parameter is typed object; anything other than a SmartPanelUc makes the
                // assignment below throw, which is logged and leaves BrowserUc unset.
                var smartPanelUc = parameter as SmartPanelUc;
                // The control receives the same opt-out key that ShowBrowserUc reads, plus a
                // registry path and a library name, and fills its host.
                var browserUc = new WebBrowserUC(_discoverOnConnectionKey, @"SOFTWARE\torraRix Technologies\SmartOfficeHelp","BrowserLibrary") { Dock = DockStyle.Fill };
                smartPanelUc.BrowserUc = browserUc;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
        }
        #endregion

        /// <summary>
        /// Updates the object paths from xpaths.
        /// </summary>
        /// <param name="smartPanelUc"></param>
        public void UpdateObjectPathsFromXpaths(SmartPanelUc smartPanelUc)
        {
            // Every SysRef of a control gets that control's XPath as its ObjectPath, so after this
            // call all references of one control share a single path.
            foreach (var baseContentControl in smartPanelUc.Repository.BaseContentControls)
            {
                foreach (var sysRef in baseContentControl.MetaInfo.SysRef)
                {
                    sysRef.ObjectPath = baseContentControl.XPath;
                }
            }
        }

        /// <summary>
        /// Does the Cache;
        /// 1st) iterates through BaseContentControl & cache its value so that later it's used to build DataXml for dummyDocument
        /// 2nd) builds the data xml for deep copped dummy document (which doesn't actually opens)
        /// 3rd) compare this dataxml with XML extracted from Document Properties
        /// 4th) set dirty flag on BaseContentControl, if not mapped value to XPath nodes differs.
        /// 5th) Runs various checks to change dirty flag and highlight status.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void worker_DoWorkLoadCachedValue(object sender, DoWorkEventArgs e)
        {
            // Only one cache load runs at a time; a second worker blocks here until the first
            // finishes, because both write CachedValue on the same controls.
            lock (_lockVariable)
            {
                try
                {
                    // Positions follow the list built in LoadCached: schema, repository, document
                    // ML, document, properties, data XML.
                    var arguments = e.Argument as List<dynamic>;
                    if (arguments == null || arguments.Count <= 2) return;
                    var isSourceEmbededDataXml = false;
                    var schema = arguments[0] as Schema;
                    var repository = arguments[1] as ContentControlRepository;
                    var wordM1 = arguments[2] as string;
                    var document = arguments[3] as Document;
                    var xProperties = arguments[4] as XDocument;
                    var dataXml = arguments[5] as XDocument;
                    var businessLogic = new SmartOfficeBusinessLogic(_smartWordAddin);

                    if (schema == null || repository == null) return;
                    XDocument sourceXmlForComparison;

                    // Embedded data XML with a root is used both as the value source and as the
                    // comparison source; otherwise values come from the document ML and a data XML
                    // is generated from them.
                    if (dataXml != null && dataXml.Root != null)
                    {
                        dataXml = CacheValueFromEmbededDataXml(repository, dataXml);
                        sourceXmlForComparison = dataXml;
                        isSourceEmbededDataXml = true;
                    }
                    else
                    {
                        CacheValueFromDocumentML(repository, wordM1);
                        var propertyNameSpace = _smartWordAddin.PropertyXmlNamespace;
                        sourceXmlForComparison = businessLogic.BuildDataXml(schema, repository.BaseContentControls, repository, _smartWordAddin, propertyNameSpace);

                    }

                    // The reference for the comparison is the compressed data XML stored on the
                    // repository property; when it is missing or empty, no dirty flags are set.
                    var storedDataXml = ZipUtility.Unzip(repository.EvlenoProperty.CompresedDataXml);

                   
                    if (storedDataXml == null || string.IsNullOrEmpty(storedDataXml)) return;
                    var destinationXDocument = XDocument.Parse(storedDataXml);

                    // isSourceEmbededDataXml tells the comparison which kind of source XML was
                    // used.
                    businessLogic.FindDirtyControlByComparingDataXmls(repository, sourceXmlForComparison, destinationXDocument, document, xProperties, _smartWordAddin, schema, isSourceEmbededDataXml);



                }
                catch (Exception ex)
                {
                    LoggingHelper.LogException(GetType(), ex);
                }
            }

        }

        /// <summary>
        /// Sets CachedValue on each control from the node at its XPath in dataXml, and returns the
        /// XML that was used, or null when none is available.
        /// </summary>
        private static XDocument CacheValueFromEmbededDataXml(ContentControlRepository repository, XDocument dataXml)
        {
            var contentControls = repository.BaseContentControls;

            // Without data XML, the custom XML part bound to the first mapped control is parsed
            // instead; any failure there leaves dataXml null and the method returns null.
            if (dataXml == null)
            {
                try
                {
                    var mappedControl = contentControls.Find(bcc => bcc.IsMapped);
                    var customXMLPart = mappedControl.Control.XMLMapping.CustomXMLPart;
                    if (customXMLPart != null) dataXml = XDocument.Parse(customXMLPart.XML);                    
                }
                #pragma warning disable S108 // Nested blocks of code should not be left empty
                catch {}
                #pragma warning restore S108 // Nested blocks of code should not be left empty
            }
            if (dataXml == null) return null;
            foreach (var contentControl in contentControls)
            {
                // Controls with no XPath, or with the literal "None", are skipped and keep their
                // previous value.
                if (String.IsNullOrEmpty(contentControl.XPath) || contentControl.XPath == "None")
                    continue;
                // A control whose XPath matches no node keeps its previous cached value.
                var elemXml = XmlUtility.GetElementByXPath(dataXml, contentControl.XPath);
                if (elemXml == null) continue;
                contentControl.CachedValue = elemXml.Value;
            }

            return dataXml;
        }

        /// <summary>
        /// Fills CachedValue for every control from the flat document ML string passed in.
        /// </summary>
        private static void CacheValueFromDocumentML(ContentControlRepository repository, string wordM1)
        {
            var controlData = new DataXmlGeneratorBusinessLogic();
            var contentControls = repository.BaseContentControls;
            var document = DocumentUtility.GetDocument(wordM1);
            controlData.OpenDocument(repository, document);
            var controlDataExtractor = new ControlDataExtractor(wordM1);
            foreach (var contentControl in contentControls)
            {
                // A control showing its placeholder is cached as null so that placeholder text is
                // not treated as content.
                if (contentControl.IsShowingPlaceholder)
                {
                    contentControl.CachedValue = null;
                    continue;
                }
                // Non-rich-text controls take simple data by control Id; rich text controls cache
                // WordML.
                if (!(contentControl is RichTextContentControl))
                {
                    var val = controlDataExtractor.GetSimpleControlData(contentControl.Id);
                    contentControl.CachedValue = val;
                }
                else
                {
                    string wordMl;
                    // The support flag is read once for each rich text control; when set, WordML
                    // comes from the document opened above, and otherwise it is built from the
                    // control's element.
                    var hasRichTextControl = ResourceReaderUtility.ReadBooleanFromConfiguration(ConfigurationValues.HasRichTextControlSupport);
                    if (hasRichTextControl)
                    {
                        wordMl = controlData.GetWordMl(contentControl.Id);
                    }
                    else
                    {
                        var element = contentControl.Element;
                        wordMl = SmartOfficeBusinessLogic.CreateWordMl(contentControl, element);
                    }

                    contentControl.CachedValue = wordMl;
                }
            }
        }

        /// <summary>
        /// Loads the cached values
        /// </summary>
        /// <param name="schema"></param>
        /// <param name="document"></param>
        /// <param name="repository"></param>
        /// <param name="wordApplication"></param>
        public void LoadCached(Schema schema, Document document, ContentControlRepository repository, IWordApplication wordApplication)
        {
            // GetDocumentProperties fills interopProperties by reference; this method does not use
            // it further.
            Dictionary<string, string> interopProperties = null;
            try
            {
                var xDocument = BaseBusinessLogic.GetDocumentProperties(document, ref interopProperties);
                var dataXml = SmartOfficeBusinessLogic.GetDataDocument(schema, document);

                String documentml = null;

                // WordOpenXML is read on the calling thread, and only when the document has no
                // data XML, so the worker receives it as a plain string.
                if (dataXml == null || dataXml.Root == null)
                {
                    documentml = _smartWordAddin.ActiveDocument.WordOpenXML;
                }

                // The order matters: worker_DoWorkLoadCachedValue reads these items by index.
                var arguments = new List<dynamic>
                {
                    schema,repository,documentml,document,xDocument,dataXml
                };
                // No completion handler is attached, so LoadCached returns before values are
                // cached; results appear only as CachedValue and dirty flags on the repository
                // controls.
                var worker = new BackgroundWorker();
                worker.DoWork += worker_DoWorkLoadCachedValue;
                worker.WorkerSupportsCancellation = true;
                worker.RunWorkerAsync(arguments);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
        }

    }
}
