/*
 * Forms the base of a Word add-in. It turns Word's application, document, keyboard and
 * content-control events into virtual hooks that a derived add-in overrides. Per-document state
 * hangs off a task pane control (BasePanelUc) found through PatternPanelTaskPane and BaseUc; that
 * control holds the ContentControlRepository and the Schema. LoadRepository builds the repository
 * from XML embedded in the active document. ExtractEmbededSchema then reads the repository's
 * XsdUri unless given a file location, so it must run after the repository exists. Ribbon state is
 * captured and re-applied through FactoryRibbonControl, SetExistingControlState and
 * RestoreExistingControlState.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.Office.Tools.Word;
using SmartWordInterface;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using EVLENO.Adaptor;
using EVLENO.BaseWordAddIn.UC;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.Utility;
using EVLENO.XSD;
using Application = Microsoft.Office.Interop.Word.Application;
using ComboBoxContentControl = EVLENO.Domain.ContentControl.Word.ComboBoxContentControl;
using ContentControl = Microsoft.Office.Interop.Word.ContentControl;
using CustomTaskPane = Microsoft.Office.Tools.CustomTaskPane;
using Document = Microsoft.Office.Interop.Word.Document;
using Window = Microsoft.Office.Interop.Word.Window;

namespace EVLENO.BaseWordAddIn
{
    /// <summary>
    ///   SmartWordAddin
    /// </summary>
    public abstract partial class BaseSmartWordAddin : AddInBase, ISmartApplication
    {
        /// <summary>
        /// Gets or sets a value indicating whether reset is new.
        /// </summary>
        /// <value>
        /// <c>true</c> if reset is new; otherwise, <c>false</c>.
        /// </value>
        public bool ResetIsNew { get; set; } = true;

        /// <summary>
        /// The smart ribbon
        /// </summary>
        /// <value>
        /// The smart ribbon.
        /// </value>
        public virtual BaseSmartRibbon SmartRibbon => null;

        /// <summary>
        /// Gets the title of the message.
        /// </summary>
        /// <value>
        /// The title of the message.
        /// </value>
        public virtual string MessageTitle => string.Empty;

        /// <summary>
        /// Reads the culture lazily. On first access it asks Office for the UI language setting,
        /// passes that value to CultureInfo.GetCultureInfo and caches the result in
        /// _currentDomainCultureInfo. Later reads return the cached culture without touching
        /// Application.LanguageSettings. A value the framework cannot map throws
        /// CultureNotFoundException, which this getter does not catch.
        /// </summary>
        public CultureInfo CurrentDomainCultureInfo
        {
            get
            {
                var ci = _currentDomainCultureInfo ??
                         // Get UI Culture Setting from Office
                         CultureInfo.GetCultureInfo(
                             Application.LanguageSettings[MsoAppLanguageID.msoLanguageIDUI]);
                // Nothing in this class resets the field after this assignment, so the first
                // culture resolved is kept for the add-in's lifetime.
                _currentDomainCultureInfo = ci;
                return ci;
            }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="BaseSmartWordAddin"/> class.
        /// </summary>
        /// <param name="factory">The factory.</param>
        /// <param name="serviceProvider">The service provider.</param>
        /// <param name="primaryCookie">The primary cookie.</param>
        /// <param name="identifier">The identifier.</param>
        protected BaseSmartWordAddin(ApplicationFactory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
            : base(factory, serviceProvider, primaryCookie, identifier)
        {
            // Both collections start empty and are filled by PerformLayoutForDocument.
            // DocumentEvents is keyed by the interop Document object, so adding the same document
            // a second time makes Dictionary.Add throw ArgumentException.
            ActiveDocumentList = new List<Document>();
            DocumentEvents = new Dictionary<Document, bool>();
            Factory = factory;
            // Runs in the constructor, so tracing is switched on before ThisAddInStartup or any
            // event handler can log.
            GeneralUtitlity.EnableTraceFile();
        }
        /// <summary>
        /// Gets the active document for both VSTO and native Word
        /// </summary>
        public Document ActiveDocument
        {
            get
            {
                // Application.ActiveDocument throws a COM exception when Word has no active
                // document. The count check and the catch both fall back to null, and callers such
                // as IsNormalOrTemplateDocument and ExtractEmbededSchema test for that null before
                // using the result.
                try
                {
                    if (Application.Documents.Count > 0)
                    {
                        return Application.ActiveDocument;
                    }
                }
                catch (Exception ex)
                {

                    // Only CLS exceptions are logged. The bare catch below swallows anything else
                    // silently, and both paths end in the null return.
                    LoggingHelper.LogException(this.GetType(), ex);
                }
                catch
                {
                    //ignored

                }

                return null;
            }
        }

        /// <summary>
        /// Gets the active document.
        /// </summary>
        /// <value>
        /// The active document.
        /// </value>
        public Microsoft.Office.Tools.Word.Document ActiveVstoDocument
        {
            get
            {

                // Requires both at least one window and at least one document. A document that is
                // open without a window therefore yields null here, even though ActiveDocument may
                // still return it.
                if (Application.Windows.Count == 0 || Application.Documents.Count == 0)
                {
                    return null;
                }
                try
                {
                    // Factory.GetVstoObject wraps the interop document in a VSTO host item. Any
                    // failure in that wrapping is swallowed without logging and produces null.
                    return Factory.GetVstoObject(Application.ActiveDocument);

                }
                catch (Exception)
                {
                    //ignore possible Word.Document exceptions
                }
                return null;
            }
        }

        /// <summary>
        /// Called When this add in gets loaded
        /// </summary>
        /// <param name="sender">Object.</param>
        /// <param name="e">Event Arguments.</param>
        protected virtual void ThisAddInStartup(object sender, EventArgs e)
        {
            // The operation id is closed in the finally block, so the end of startup is logged on
            // success, after a shown error and after a non-CLS exception alike.
            var operationId = LoggingHelper.LogOperationStart(this.GetType(), "ThisAddInStartup");

            try
            {
                // LoadCommandAssembly and EventRegister run before IsFirstTime is set. IsFirstTime
                // is later consumed once by ActiveRibbonBar, which clears it on the first
                // non-normal activation.
                LoadCommandAssembly();
                // TemplatePath is the current user's Templates special folder, resolved once at
                // startup.
                TemplatePath = Environment.GetFolderPath(Environment.SpecialFolder.Templates);
                EventRegister();
                IsFirstTime = true;

                // Active-document events are registered before any window activation is simulated
                // below, so the handlers are in place when ApplicationWindowActivate runs.
                RegisterActiveDocumentEvents();

                // A document that is already open when startup runs is handed straight to
                // ApplicationWindowActivate with its active window. ActiveDocument is read twice
                // here, and both reads go through the guarded getter.
                if (Application.Documents.Count > 0)
                {
                    LoggingHelper.LogDebug(GetType(), "AddIn Startup Application Document Count > 0");
                    ApplicationWindowActivate(ActiveDocument, ActiveDocument.ActiveWindow);
                }

                // Hidden-document creation and the data XML generator run last. An exception from
                // either is caught below like the earlier steps, but it skips whatever steps come
                // after it.
                CreateHiddenDocument();
                GeneralUtitlity.InvokeDataXmlGeneratorPorcess();
            }
            catch (Exception ex)
            {
                // A CLS exception is logged and its message is shown to the user in a message box.
                // A non-CLS exception is only logged with the shared unknown-exception text.
                LoggingHelper.LogException(GetType(), ex);
                MessageBox.Show(ex.Message);
            }
            catch
            {
                LoggingHelper.LogError(GetType(), UnknownExceptionOccured);
            }
            finally
            {
                LoggingHelper.LogOperationEnd(GetType(), operationId, "ThisAddInStartup");
            }
        }

        /// <summary>
        /// Override is used to dispose any object created in derived class
        /// it is called when add in is closed.
        /// </summary>
        public virtual void DisposeExternalProcess()
        {

        }

        /// <summary>
        /// Determines whether [is document file exists] [the specified document].
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns>
        ///   <c>true</c> if [is document file exists] [the specified document]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsDocumentFileExists(Document document)
        {
            var documentPath = document.FullName;
            bool isWopi = false;
            if (documentPath.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase) ||
                documentPath.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
            {
                isWopi = true;
            }

            return !isWopi && File.Exists(documentPath);
        }

        /// <summary>
        /// Registers keyboard eventhandlers.
        /// </summary>
        protected virtual void RegisterKeyboardEventhandlers()
        {
            // Keyboard hooks are created against the Word Application. Each event below gets its
            // matching virtual handler.
            _keyboardutility = new KeyboardHooksUtility(Application);
            _keyboardutility.CtrlCKeyPress += KeyboardutilityCtrlCKeyPress;
            _keyboardutility.EnterKeyPress += KeyboardutilityEnterKeyPress;
            _keyboardutility.ShiftTabKeyPress += KeyboardutilityShiftTabKeyPress;
            // AfterTabKeyPress carries two handlers. A multicast delegate runs them in
            // subscription order, so KeyboardutilityTabKeyPress runs before
            // KeyboardutilityAfterTabKeyPress for every Tab key event the utility raises.
            _keyboardutility.AfterTabKeyPress += KeyboardutilityTabKeyPress;
            _keyboardutility.AfterTabKeyPress += KeyboardutilityAfterTabKeyPress;
        }

        /// <summary>
        /// Keyboardutilities the ctrl c key press.
        /// </summary>
        /// <param name="range">The range.</param>
        protected virtual void KeyboardutilityCtrlCKeyPress(Range range)
        {

        }

        /// <summary>
        /// Keyboardutilities the enter key press.
        /// </summary>
        /// <param name="range">The range.</param>
        protected virtual void KeyboardutilityEnterKeyPress(Range range)
        {

        }

        /// <summary>
        /// Keyboardutilities the shift tab key press.
        /// </summary>
        /// <param name="range">The range.</param>
        protected virtual void KeyboardutilityShiftTabKeyPress(Range range)
        {

        }

        /// <summary>
        /// Keyboardutilities the tab key press.
        /// </summary>
        /// <param name="range">The range.</param>
        protected virtual void KeyboardutilityTabKeyPress(Range range)
        {

        }

        /// <summary>
        /// Runs second on the AfterTabKeyPress event, after KeyboardutilityTabKeyPress, because it
        /// is subscribed after it. The base implementation does nothing.
        /// </summary>
        protected virtual void KeyboardutilityAfterTabKeyPress(Range range)
        {

        }


        #region Application Event

        /// <summary>
        /// Applications the document new.
        /// </summary>
        /// <param name="doc">The document.</param>
        protected virtual void ApplicationDocumentNew(Document doc)
        {
            try
            {
                // Event registration for the new active document runs before
                // ApplicationWindowActivate. Derived activation logic can therefore rely on the
                // document's events being hooked.
                var operationId = LoggingHelper.LogOperationStart(GetType(), "ApplicationDocumentNew");
                RegisterActiveDocumentEvents();
                // A new document is routed through the same activation hook used by startup and by
                // document open. Any exception is logged and not rethrown to Word.
                ApplicationWindowActivate(doc, doc.ActiveWindow);
                LoggingHelper.LogOperationEnd(GetType(), operationId, "ApplicationDocumentNew");
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            catch
            {
                LoggingHelper.LogError(GetType(), UnknownExceptionOccured);
            }
        }

        /// <summary>
        /// Applications the window selection change.
        /// </summary>
        /// <param name="sel">The selection.</param>
        protected virtual void ApplicationWindowSelectionChange(Selection sel)
        {
        }

        #endregion

        /// <summary>
        /// Applications the document open.
        /// </summary>
        /// <param name="doc">The document.</param>
        protected virtual void ApplicationDocumentOpen(Document doc)
        {
            try
            {
                var operationId = LoggingHelper.LogOperationStart(this.GetType(), $"ApplicationDocumentOpen : {doc.Name}");
                // This branch fires only when the opened document has a window, that window is not
                // visible, and DocumentUtility reports a smart document for doc.Application under
                // PropertyXmlNamespace. In that case the ribbon is reset with false. The base
                // SmartRibbon is null, so this branch needs a derived override that returns a
                // ribbon.
                if (doc.ActiveWindow != null && !doc.ActiveWindow.Visible &&
                    DocumentUtility.IsSmartDocument(doc.Application, this.PropertyXmlNamespace))
                {
                    this.SmartRibbon.ResetRibbonState(false);
                }
                // Every opened document reaches the activation hook, including one that took the
                // hidden-window ribbon reset above.
                ApplicationWindowActivate(doc, doc.ActiveWindow);
                LoggingHelper.LogOperationEnd(this.GetType(), operationId, $"ApplicationDocumentOpen : {doc.Name}");
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);

            }
            catch
            {
                LoggingHelper.LogError(GetType(), UnknownExceptionOccured);
            }


        }

        /// <summary>
        /// Applications the  before close.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="cancel">if set to <c>true</c> [cancel].</param>
        protected virtual void ApplicationDocumentBeforeClose(Document document, ref bool cancel)
        {
            try
            {
                int windowCount = document.Windows.Count;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);

            }
            catch
            {
                LoggingHelper.LogError(GetType(), UnknownExceptionOccured);
            }
        }

        /// <summary>
        /// Applications the protected view window activate.
        /// </summary>
        /// <param name="pvWindow">The pv window.</param>
        protected virtual void ApplicationProtectedViewWindowActivate(ProtectedViewWindow pvWindow)
        {
        }

        /// <summary>
        /// Applications the document before save.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="saveAsUi">if set to <c>true</c> [save as UI].</param>
        /// <param name="cancel">if set to <c>true</c> [cancel].</param>
        protected virtual void ApplicationDocumentBeforeSave(Document document, ref bool saveAsUi, ref bool cancel)
        {
            try
            {

                // Captures the current selection before any save work so the finally block can
                // hand it to SetRange. If the read fails, for example because no document is
                // active and ActiveDocument is null, the error is swallowed and RangeBeforeSave
                // keeps its previous value.
                this.RangeBeforeSave = this.ActiveDocument.Application.Selection.Range;

            }
            catch
            {
            }

            try
            {
                var operationId = LoggingHelper.LogOperationStart(this.GetType(), "ApplicationDocumentBeforeSave");

                LoggingHelper.Log(this.GetType(), document.FullName);
                var type = document.Type;
                // Uses the task pane control for the active document, or asks CreateBasePanelUc
                // for one. Returning early here, with no control or a document that has no
                // windows, still runs the finally block and SetRange.
                BasePanelUc baseUc = this.BaseUc ?? this.CreateBasePanelUc();
                if (baseUc == null || document.Windows.Count == 0)
                    return;

                // saveAsUi is true when Word is about to show its Save As dialog. That path goes
                // through AfterSaveDialog, and a plain save goes through AfterSave.
                if (saveAsUi)
                {
                    bool isExists = IsDocumentFileExists(document);

                    if (baseUc.Repository == null)
                        return;

                    // Save processing is skipped while the repository is importing or has
                    // IgnoreSave set. The repository flags are then left as they were.
                    if (baseUc.Repository.ImportProcessInProgress || baseUc.Repository.IgnoreSave)
                    {
                        return;
                    }

                    // IgnoreContentUpdating stays true for the duration of the save hook, so
                    // content-update handling keyed on that flag does not react to changes the
                    // hook makes. It is set back to false once the hook returns.
                    baseUc.Repository.IgnoreContentUpdating = true;
                    // A document counts as a template only if it exists as a local file and Word
                    // reports it as wdTypeTemplate. For example, an unsaved new template has
                    // isExists false and passes false here.
                    bool isTemplateDoc = isExists && document.Type == WdDocumentType.wdTypeTemplate;
                    // dialogResultOk is always passed as true from this path.
                    AfterSaveDialog(document, baseUc.Repository, true, isTemplateDoc);

                    baseUc.Repository.IgnoreContentUpdating = false;
                }
                else
                {
                    // A plain save with no repository does nothing beyond the bookkeeping below.
                    if (baseUc.Repository != null)
                    {
                        baseUc.Repository.IgnoreContentUpdating = true;
                        AfterSave(document, baseUc.Repository);
                        baseUc.Repository.IgnoreContentUpdating = false;
                    }
                }
                // Records whether the document is based on Normal at the moment of saving, then
                // lets the derived class prune repository entries for deleted controls.
                baseUc.NormalTemplateBaseDocumentBeforeSave = this.IsNormalBasedDocument();
                this.FilterRespositoryForDeletedControl();

                LoggingHelper.Log(this.GetType(), document.FullName);
                LoggingHelper.LogOperationEnd(this.GetType(), operationId, "ApplicationDocumentBeforeSave");


            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);

            }
            catch
            {
                LoggingHelper.LogError(GetType(), UnknownExceptionOccured);
            }
            finally
            {
                // Runs on every path, including the early returns above, so the selection captured
                // before saving is offered back to SetRange. The base SetRange does nothing.
                SetRange(this.RangeBeforeSave);
            }
        }

        /// <summary>
        /// Afters the save dialog.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="repository">The repository.</param>
        /// <param name="dialogResultOk">if set to <c>true</c> [dialog result ok].</param>
        /// <param name="isTemplateDoc">if set to <c>true</c> [is template document].</param>
        protected virtual void AfterSaveDialog(Document document, ContentControlRepository repository, bool dialogResultOk, bool isTemplateDoc = false)
        {

        }

        /// <summary>
        /// Afters the save.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="repository">The repository.</param>
        protected virtual void AfterSave(Document document, ContentControlRepository repository)

        {
            // A plain save writes the document XML with the flag set to true. Derived add-ins that
            // override AfterSave replace this step.
            SaveDocumentXml(document, true);
        }

        /// <summary>
        /// Applications the window activate.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="window">The window.</param>
        protected virtual void ApplicationWindowActivate(Document document, Window window)
        {

        }

        #region Active Document Content Control Event

        /// <summary>
        /// Actives the document content control before content update.
        /// </summary>
        /// <param name="contentControl">The content control.</param>
        /// <param name="content">The content.</param>
        protected virtual void ActiveDocumentContentControlBeforeContentUpdate(ContentControl contentControl, ref string content)
        {

        }

        /// <summary>
        /// Actives the document content control before store update.
        /// </summary>
        /// <param name="contentControl">The content control.</param>
        /// <param name="content">The content.</param>
        protected virtual void ActiveDocumentContentControlBeforeStoreUpdate(ContentControl contentControl, ref string content)
        {
        }

        /// <summary>
        /// Actives the document content control after add.
        /// </summary>
        /// <param name="newContentControl">The new control.</param>
        /// <param name="inUndoRedo">if set to <c>true</c> [in undo redo].</param>
        protected virtual void ActiveDocumentContentControlAfterAdd(ContentControl newContentControl, bool inUndoRedo)
        {

            // Every exit below closes the same operation id before returning. Exceptions raised
            // before the try block near the end, such as from reading Tag or Range on the interop
            // control, are not caught here and propagate out of the handler.
            var operationId = LoggingHelper.LogOperationStart(GetType(), "ActiveDocumentContentControlAfterAdd");
            // Controls with no Tag are ignored, and so are controls whose range ValidateRange
            // rejects. The base ValidateRange always returns true, so only the Tag test filters
            // here unless a derived class overrides it. The range is validated before the Tag is
            // checked.
            bool isValidRange = ValidateRange(newContentControl.Range);
            if (string.IsNullOrEmpty(newContentControl.Tag) || !isValidRange)
            {
                LoggingHelper.LogOperationEnd(GetType(), operationId, "ActiveDocumentContentControlAfterAdd");
                return;
            }
            int officeVersion = OfficeVersion;

            BasePanelUc baseUc = this.BaseUc ?? this.CreateBasePanelUc();
            if (baseUc == null)
            {
                LoggingHelper.LogOperationEnd(GetType(), operationId, "ActiveDocumentContentControlAfterAdd");
                return;
            }
            // A second AfterAdd for the control handled most recently is ignored. == on the
            // interop interface is a reference comparison of the wrappers.
            if (baseUc.LastPastedControl == newContentControl)
            {
                LoggingHelper.LogOperationEnd(GetType(), operationId, "ActiveDocumentContentControlAfterAdd");
                return;
            }
            var repository = baseUc.Repository;
            if (repository == null)
            {
                LoggingHelper.LogOperationEnd(GetType(), operationId, "ActiveDocumentContentControlAfterAdd");
                return;
            }
            // IgnoreAllEvent is a one-shot switch: the next add event consumes it by resetting it.
            // That event still proceeds only when the repository is adding controls from auto
            // tagging.
            if (repository.IgnoreAllEvent)
            {
                repository.IgnoreAllEvent = false;
                if (!repository.ControlAddingfromAutoTag)
                {
                    LoggingHelper.LogOperationEnd(GetType(), operationId, "ActiveDocumentContentControlAfterAdd");
                    return;
                }
            }
            //storing applied controls
            if (!baseUc.RecentApplyControls.Contains(newContentControl))
            {
                baseUc.RecentApplyControls.Add(newContentControl);
            }
            // The repository indexer looks up its own model for this interop control. A hit
            // outside undo/redo means an already tracked control was re-added, as on copy and
            // paste. It is then cached and taken out of any query block, and nothing else runs.
            var contentControl = repository[newContentControl];

            //cached control should be used for copy paste and set its xpath to null 
            if (contentControl != null && !inUndoRedo)
            {
                repository.AddCachedControl(contentControl);
                contentControl.InsideQueryBlock = false;
                LoggingHelper.LogOperationEnd(GetType(), operationId, "ActiveDocumentContentControlAfterAdd");
                return;
            }

            // creating new content control if not available
            if (contentControl == null)
            {
                contentControl = BaseContentControl.CreateNewContentControl(newContentControl, repository, baseUc.Schema, this,
                    inUndoRedo);

                if (repository.RecordingControls)
                {
                    LoggingHelper.LogOperationEnd(GetType(), operationId, "ActiveDocumentContentControlAfterAdd");
                    return;
                }

            }

            //undo redo process
            if (inUndoRedo && contentControl == null && officeVersion > 12)
            {
                //creating new content control if not available
                if (baseUc.Schema != null)
                {
                    CheckExistingLoadedSchema(baseUc.Schema);
                }
                BaseContentControl.CreateNewContentControl(newContentControl, repository, baseUc.Schema, this, inUndoRedo);
                LoggingHelper.LogOperationEnd(GetType(), operationId, "ActiveDocumentContentControlAfterAdd");
                return;

            }
            string key;
            try
            {
                // The control ID is the key into the repository's property entries. Reading it
                // from the COM object can throw, in which case the add is abandoned after logging.
                key = newContentControl.ID;//XML Id
            }
            catch (Exception ex)
            {

                LoggingHelper.LogException(GetType(), ex);
                LoggingHelper.LogOperationEnd(GetType(), operationId, "ActiveDocumentContentControlAfterAdd");
                return;
            }

            //checking auto tag
            bool newControl = false;
            // A non-null property entry for this ID sets newControl to true. Later this keeps the
            // XPath from being replaced by "None" and assigns the entry's XPath instead. The two
            // branches at the end therefore never both run.
            var evlenoProperty = repository.EvlenoProperty[key];
            if (evlenoProperty != null)
            {
                contentControl = baseUc.Repository[newContentControl];
                newControl = true;
            }


            // In bookmark mode the new control's title and tag are cleared. It takes the XML
            // mapping of BookmarkControl when that mapping has both an XPath and prefix mappings.
            // Repository updates below are skipped.
            if (baseUc.IsBookmarkControl)
            {
                newContentControl.Title = string.Empty;
                newContentControl.Tag = string.Empty;
                if (baseUc.BookmarkControl != null && baseUc.BookmarkControl.XMLMapping.XPath != null &&
                    baseUc.BookmarkControl.XMLMapping.PrefixMappings != null)
                {
                    newContentControl.XMLMapping.SetMapping(baseUc.BookmarkControl.XMLMapping.XPath,
                        baseUc.BookmarkControl.XMLMapping.PrefixMappings, null);
                }


                LoggingHelper.LogOperationEnd(GetType(), operationId, "ActiveDocumentContentControlAfterAdd");
                return;
            }

            // In undo/redo, unmapped data is refreshed for the control with the flag set to false.
            if (inUndoRedo)
            {
                baseUc.UpdateUnMappedData(newContentControl, false);
            }

            // These updates run before the try block. The pane marks this control as last handled
            // and refreshes its content and data state even if the schema and mapping work below
            // fails.
            baseUc.LastPastedControl = newContentControl;
            baseUc.ContentUpdated = true;
            baseUc.UpdateContentValue(true);
            baseUc.DataChanged();
            try
            {
                //creating new content control if not available
                if (baseUc.Schema != null)
                {
                    CheckExistingLoadedSchema(baseUc.Schema);
                }
                // This is the third creation attempt. A null result means no XPath could be
                // derived, for example for a control pasted without mapping data, and the method
                // ends.
                if (contentControl == null)
                {
                    contentControl = BaseContentControl.CreateNewContentControl(newContentControl, repository, baseUc.Schema, this,
                        inUndoRedo);
                    if (contentControl == null)
                    {
                        LoggingHelper.LogOperationEnd(GetType(), operationId, "ActiveDocumentContentControlAfterAdd");
                        return; //no xpath found on copy
                    }
                }

                // For combo box and dropdown models that have an XPath, and only when
                // OfficeVersion is 14 or lower, an existing XML mapping is set again with its own
                // XPath, prefixes and part, and an absent mapping is deleted. Errors here are
                // swallowed.
                if (!String.IsNullOrEmpty(contentControl.XPath))
                {
                    if (contentControl is ComboBoxContentControl || contentControl is DropdownContentControl)
                    {
                        try
                        {
                            if (newContentControl.XMLMapping.IsMapped)
                            {
                                if (officeVersion <= 14)
                                {
                                    newContentControl.XMLMapping.SetMapping(newContentControl.XMLMapping.XPath,
                                      newContentControl.XMLMapping.PrefixMappings, newContentControl.XMLMapping.CustomXMLPart);
                                }

                            }
                            else
                            {
                                if (officeVersion <= 14)
                                {
                                    newContentControl.XMLMapping.Delete();
                                }
                            }


                        }
                        catch { }
                    }
                }


                // Without a property entry the model's XPath becomes "None". Non-list controls
                // also lose their XML mapping, while combo boxes and dropdowns keep theirs. For
                // example, a pasted plain-text control with no entry ends with XPath "None" and no
                // mapping.
                if (!newControl) // Auto tag control
                {
                    contentControl.XPath = "None";
                    if (!(contentControl is ComboBoxContentControl) && !(contentControl is DropdownContentControl))
                        newContentControl.XMLMapping.Delete();
                }
                // With a property entry, the XPath stored for this control ID overrides whatever
                // the model had.
                if (evlenoProperty != null)
                {
                    contentControl.XPath = evlenoProperty.XPath;
                }
            }
            catch (Exception ex)
            {

                LoggingHelper.LogException(GetType(), ex);
            }
            LoggingHelper.LogOperationEnd(GetType(), operationId, "ActiveDocumentContentControlAfterAdd");
        }

        /// <summary>
        /// Actives the document content control on exit.
        /// </summary>
        /// <param name="contentControl">The content control.</param>
        /// <param name="cancel">if set to <c>true</c> [cancel].</param>
        protected virtual void ActiveDocumentContentControlOnExit(ContentControl contentControl, ref bool cancel)
        {

        }
        /// <summary>
        /// Actives the document content control before delete.
        /// </summary>
        /// <param name="oldContentControl">The old control.</param>
        /// <param name="inUndoRedo">if set to <c>true</c> [in undo redo].</param>
        protected virtual void ActiveDocumentContentControlBeforeDelete(ContentControl oldContentControl, bool inUndoRedo)
        {

        }

        /// <summary>
        /// Actives the document content control on enter.
        /// </summary>
        /// <param name="contentcontrol">The contentcontrol.</param>
        protected virtual void ActiveDocumentContentControlOnEnter(ContentControl contentcontrol)
        {

        }

        #endregion

        /// <summary>
        /// Creates the hidden document.
        /// </summary>
        protected virtual void CreateHiddenDocument()
        {

        }

        /// <summary>
        /// Validates the range.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <returns></returns>
        protected virtual bool ValidateRange(Range range)
        {
            // The base accepts every range. Overrides decide which newly added controls
            // ActiveDocumentContentControlAfterAdd ignores.
            return true;
        }

        /// <summary>
        /// Activates the ribbon bar.
        /// </summary>
        /// <param name="isNormal">if set to <c>true</c> [is normal].</param>
        /// <param name="officeVersion">The office version.</param>
        protected virtual void ActiveRibbonBar(bool isNormal, int officeVersion)
        {
            // Acts once: the first call with isNormal false clears IsFirstTime, and later calls do
            // nothing until startup sets it again. The window step needs OfficeVersion above 14,
            // exactly one Word window and an active window. It leaves that window maximized
            // whatever its prior state.
            if (!isNormal && IsFirstTime)
            {
                IsFirstTime = false;
                if (officeVersion > 14 && Application.Windows.Count == 1 && ActiveDocument != null && ActiveDocument.ActiveWindow != null)
                {
                    ActiveDocument.ActiveWindow.WindowState = WdWindowState.wdWindowStateMinimize;
                    ActiveDocument.ActiveWindow.WindowState = WdWindowState.wdWindowStateMaximize;
                }
            }
        }

        /// <summary>
        /// Sets the state of the ribbon.
        /// </summary>
        /// <param name="document">The document.</param>
        public virtual void SetRibbonState(Document document)
        {

        }


        /// <summary>
        /// Removes the extra task panes.
        /// </summary>
        protected virtual void RemoveExtraTaskPanes()
        {
            try
            {
                // Works on a snapshot from ToList, so removing panes from CustomTaskPanes during
                // the loop does not shift the indexes being read. totalPanes bounds the loop to
                // the snapshot's size.
                int totalPanes = CustomTaskPanes.Count;
                if (totalPanes == 0)
                    return;
                var customTaskPanes = CustomTaskPanes.ToList();

                for (var i = 0; i < totalPanes; i++)
                {
                    CustomTaskPane pane = null;
                    try
                    {
                        pane = customTaskPanes[i];
                        // A pane whose Window is null is torn down in the same order used
                        // throughout: dispose its control, remove it from CustomTaskPanes, then
                        // dispose the pane. A pane whose Window read or cast to a Word Window
                        // throws lands in the catch and gets the same treatment.
                        if ((Window)pane.Window == null)
                        {
                            pane.Control.Dispose();
                            CustomTaskPanes.Remove(pane);
                            pane.Dispose();
                            continue;
                        }
                    }
                    catch
                    {
                        if (pane != null)
                        {
                            pane.Control.Dispose();
                            CustomTaskPanes.Remove(pane);
                            pane.Dispose();
                        }
                        continue;
                    }

                    try
                    {
                        if (pane != null)
                        {
                            var basePane = pane.Control as BasePanelUc;
                            if (basePane != null)
                            {
                                // Reading the pane document's full name throws when that document
                                // can no longer be reached, and the catch then tears the pane
                                // down. Panes whose control is not a BasePanelUc are left in place
                                // here.
                                string documentPath = basePane.Document.FullName;
                            }
                        }
                    }
                    catch
                    {
                        pane.Control.Dispose();
                        CustomTaskPanes.Remove(pane);
                        pane.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
            }
            catch
            {
                //ignore
            }
        }

        /// <summary>
        /// Customs the task pane visible changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected virtual void CustomTaskPaneVisibleChanged(object sender, EventArgs e)
        {

        }


        /// <summary>
        /// Createns the panel instance.
        /// </summary>
        public virtual BasePanelUc CreatenPanelInstance()
        {
            // The base creates a plain BasePanelUc. Derived add-ins return their own pane control
            // type.
            return new BasePanelUc();
        }

        /// <summary>
        /// Loads the information structure.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns></returns>
        protected virtual bool LoadInformationStructure(Document document)
        {
            // The document argument is only tested for null. The schema itself comes from the
            // active document, through ExtractEmbededSchema with no file location.
            var operationId = LoggingHelper.LogOperationStart(GetType(), "LoadInformationStructure");

            if (document != null && ExtractEmbededSchema())
            {

                return true;
            }
            LoggingHelper.LogOperationEnd(GetType(), operationId, "LoadInformationStructure");
            return false;
        }

        /// <summary>
        /// Extract XSD From Composite Parts
        /// </summary>
        /// <returns><c>true</c> if the schema was loaded; otherwise, <c>false</c>.</returns>
        public virtual bool ExtractEmbededSchema(string location = null)
        {
            try
            {
                // Needs a task pane control and an active document with a window. Without the
                // document the user is shown the DocumentNotFound message and false is returned.
                BasePanelUc baseUc = BaseUc ?? CreateBasePanelUc();
                if (baseUc == null)
                    return false;

                var activeDocument = this.ActiveDocument;
                if (activeDocument == null || activeDocument.Windows.Count == 0)
                {
                    LoggingHelper.LogError(GetType(), DocumentNotFound);
                    MessageBox.Show(DocumentNotFound, MessageTitle, MessageBoxButtons.OK,
                        MessageBoxIcon.Asterisk);
                    return false;
                }

                // When the pane has no schema yet, the XSD bytes come from the given file or from
                // the part named by the repository's XsdUri. That second source needs
                // LoadRepository to have run, because a null repository, property set or XsdUri
                // returns false. A pane that already has a schema is handed straight to the Schema
                // overload.
                if (baseUc.Schema == null)
                {
                    using (var ms = new MemoryStream())
                    {
                        if (!string.IsNullOrEmpty(location))
                        {
                            // File.ReadAllBytes throws for a missing or unreadable file. The outer
                            // catch logs it, shows the message and returns false. After this write
                            // the stream position is at its end, so a PopulateXmlSchema override
                            // has to seek to the start before reading.
                            var buffer = File.ReadAllBytes(location);
                            ms.Write(buffer, 0, buffer.Length);

                        }
                        else if (baseUc.Repository == null || baseUc.Repository.EvlenoProperty == null ||
                                 string.IsNullOrEmpty(baseUc.Repository.EvlenoProperty.XsdUri) ||
                                 !DocumentUtility.ExtractEmbeddedSchema(activeDocument, baseUc.Repository.EvlenoProperty.XsdUri,
                                     ms))
                        {
                            return false;
                        }

                        // Both base PopulateXmlSchema overloads return false, so without a derived
                        // override this method never reaches LoadAllDynamicTemplateProcess and
                        // never returns true.
                        if (!PopulateXmlSchema(baseUc, ms))
                            return false;
                    }

                }
                else
                {
                    if (!PopulateXmlSchema(baseUc, baseUc.Schema))
                        return false;
                }

                LoadAllDynamicTemplateProcess();

                return true;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
                MessageBox.Show(ex.Message, "SmartWord4DevOps", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            catch
            {
                LoggingHelper.LogError(GetType(), UnknownExceptionOccured);
            }

            return false;
        }

        /// <summary>
        /// Loads the repository.
        /// </summary>
        /// <returns></returns>
        protected virtual bool LoadRepository(Document document)
        {
            try
            {
                // Loads at most once per pane: an existing repository returns true without reading
                // the document again.
                BasePanelUc baseUc = this.BaseUc ?? this.CreateBasePanelUc();
                if (baseUc == null)
                    return false;

                if (baseUc.Repository != null)
                    return true;

                var activeDocument = ActiveDocument;
                if (activeDocument == null || activeDocument.Windows.Count == 0)
                {
                    LoggingHelper.LogError(GetType(), DocumentNotFound);
                    MessageBox.Show(DocumentNotFound, MessageTitle, MessageBoxButtons.OK,
                        MessageBoxIcon.Asterisk);
                    return false;
                }
                // File existence is checked on the document argument, while the embedded XML is
                // read from ActiveDocument, so callers pass the active document. The XML extracted
                // into the stream decides which repository constructor is used further down.
                bool documentFileExists = IsDocumentFileExists(document);
                bool isNormalOrTemplateDoc = this.IsNormalOrTemplateDocument();
                bool? isNormalOrCustomTemplate = null;
                EVLENOProperties evlenoProperties = null;
                Schema schema = null;

                using (MemoryStream ms = new MemoryStream())
                {
                    // A saved document must carry the embedded property XML, or loading fails.
                    if (documentFileExists)
                    {
                        if (!DocumentUtility.ExtractEmbededXml(activeDocument, PropertyXmlNamespace, ms))
                            return false;

                    }
                    else if (!isNormalOrTemplateDoc)
                    {

                        if (!DocumentUtility.ExtractEmbededXml(activeDocument, PropertyXmlNamespace, ms))
                        {
                            isNormalOrCustomTemplate =
                                DocumentUtility.IsNonSmartTemplateBasedDocument(document.Application,
                                    PropertyXmlNamespace);
                            if (!isNormalOrCustomTemplate.Value)
                            {
                                return false;
                            }
                        }


                    }

                    // Every path that reaches the repository construction below has this value
                    // set, either here or in the branch above. That is why .Value is read later
                    // without a null check.
                    if (isNormalOrCustomTemplate == null)
                    {
                        isNormalOrCustomTemplate =
                            DocumentUtility.IsNonSmartTemplateBasedDocument(document.Application,
                                PropertyXmlNamespace);
                    }

                    // Parses whatever the stream holds. For an unsaved Normal or template document
                    // the stream stays empty, and the parse works from that empty stream.
                    evlenoProperties = ContentControlRepository.ContentControlRepositoryProperties(ms);

                }

                if (evlenoProperties != null)
                {
                    using (var schemaStream = new MemoryStream())
                    {
                        try
                        {
                            // When properties were found, a missing XsdUri, a failed extraction or
                            // an empty schema part makes the whole load return false before any
                            // repository is created.
                            if (string.IsNullOrEmpty(evlenoProperties.XsdUri) ||
                                 !DocumentUtility.ExtractEmbeddedSchema(activeDocument,
                                    evlenoProperties.XsdUri, schemaStream) || schemaStream.Length == 0)
                            {
                                return false;
                            }


                            schemaStream.Seek(0, SeekOrigin.Begin);

                            // The read callback ignores validation messages. Errors that still
                            // throw during reading or during XmlSchemaSet.Compile are caught and
                            // logged below, leaving baseUc.Schema unset and schema null, and
                            // loading continues without a schema.
                            var xSchema = System.Xml.Schema.XmlSchema.Read(schemaStream,
                                (sender, e) => { });
                            var schemaSet = new XmlSchemaSet();
                            schemaSet.Add(xSchema);
                            schemaSet.Compile();
                            schema = new Schema(xSchema);

                            baseUc.Schema = schema;
                        }
                        catch (XmlSchemaException xmlSchemaException)
                        {
                            LoggingHelper.LogException(GetType(), xmlSchemaException);
                        }
                        catch (FormatException formatException)
                        {
                            LoggingHelper.LogException(GetType(), formatException);
                        }
                        catch (Exception exception)
                        {
                            LoggingHelper.LogException(GetType(), exception);
                        }
                        catch { }
                    }

                }

                var contentControlCollection = DocumentUtility.GetActiveDocumentContentControlCollection(document);
                var dataContextTagCollection = new List<DataContextTag>();
                var officeVersion = OfficeVersion;
                var assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                ContentControlRepository repository;
                // A saved document gets the full constructor with the flag false.
                if (documentFileExists)
                {
                    repository = new ContentControlRepository(evlenoProperties, contentControlCollection, dataContextTagCollection,
                        officeVersion, document, Factory, ResetIsNew, schema, assemblyVersion, false, this);
                }
                else if (!isNormalOrTemplateDoc && !isNormalOrCustomTemplate.Value)
                {
                    repository = new ContentControlRepository(evlenoProperties, contentControlCollection, dataContextTagCollection,
                        officeVersion, document, Factory, ResetIsNew, schema, assemblyVersion, true, this);
                    repository.CachePreviousConnectionString = repository.EvlenoProperty.ConnectionString;
                    repository.EvlenoProperty.ConnectionString = string.Empty;
                    repository.EvlenoProperty.TeamGuid = string.Empty;
                    repository.DefaultValueFields = null;
                }
                else
                {
                    // All remaining cases, such as an unsaved Normal-based document, get a
                    // repository built only from the document, Office version, factory and
                    // assembly version.
                    repository = new ContentControlRepository(document, officeVersion, Factory, assemblyVersion);
                }
                repository.IsNonSmartTemplateBasedDocument = isNormalOrCustomTemplate.Value;
                var smartPartProperty = GetSmartPartProperties(repository, document, isNormalOrTemplateDoc);
                baseUc.Repository = repository;

                // TemplateGuid comes from the attached template's properties when
                // GetSmartPartProperties finds them. Otherwise the repository's own DocumentGuid
                // is used.
                baseUc.Repository.TemplateGuid = smartPartProperty != null ? smartPartProperty.DocumentGuid : repository.EvlenoProperty.DocumentGuid;
                baseUc.Repository.AddDocumentGuidInLegacyControls(contentControlCollection);

                // For a document that has no file on disk, every system reference is deleted from
                // the repository before loading reports success.
                if (!documentFileExists)
                {
                    repository.DeleteAllSysRef();
                }
                return true;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
                MessageBox.Show(ex.Message, MessageTitle, MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);
            }
            catch
            {
                LoggingHelper.LogError(GetType(), UnknownExceptionOccured);
            }
            return false;
        }

        /// <summary>
        /// Gets the smart part properties.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="document">The document.</param>
        /// <param name="isNormalOrTemplateDoc">if set to <c>true</c> [is normal or template document].</param>
        /// <returns></returns>
        public EVLENOProperties GetSmartPartProperties(ContentControlRepository repository, Document document, bool isNormalOrTemplateDoc)
        {
            // Normal-based, template and non-smart-template documents use the repository's own
            // properties. Other documents read the property XML from a copy of their attached
            // template, found through GetCopiedTemplatePath. If Word returns no Template object,
            // the result is null.
            if (isNormalOrTemplateDoc || repository.IsNonSmartTemplateBasedDocument)
                return repository.EvlenoProperty;

            var attachedTemplate = document.get_AttachedTemplate() as Template;
            return attachedTemplate != null ? ContentControlRepository.ContentControlRepositoryProperties(DocumentUtility.ReadStreamWordDocument(DocumentUtility.GetCopiedTemplatePath(attachedTemplate.FullName),
                document.Application, PropertyXmlNamespace)) : null;

        }

        /// <summary>
        /// Loads the all dynamic template process.
        /// </summary>
        protected virtual void LoadAllDynamicTemplateProcess()
        {
        }

        /// <summary>
        /// Populates the XML schema.
        /// </summary>
        /// <param name="basePanelUc">The wordpane UserControl.</param>
        /// <param name="xsdStream">The XSD stream.</param>
        /// <returns></returns>
        protected virtual bool PopulateXmlSchema(BasePanelUc basePanelUc, MemoryStream xsdStream)
        {
            // The base cannot build a schema from a stream and reports failure. Derived add-ins
            // override this for ExtractEmbededSchema to succeed.
            return false;
        }
        /// <summary>
        /// Populates the XML schema.
        /// </summary>
        /// <param name="basePanelUc">The wordpane UserControl.</param>
        /// <param name="schema">The schema.</param>
        /// <returns></returns>
        protected virtual bool PopulateXmlSchema(BasePanelUc basePanelUc, Schema schema)
        {
            // Same as the stream overload: the base always reports failure for an already loaded
            // schema.
            return false;
        }

        /// <summary>
        /// Gets the office version of the Application on which this add-in in currently working.
        /// It is supposed to remain the same before and after disposable of the add-in during a user's session.
        /// </summary>
        /// <value>
        /// The office version.
        /// </value>
        public int OfficeVersion
        {
            get
            {

                // Zero marks "not read yet". Word is queried once through DocumentUtility, and the
                // cached value is returned from then on.
                if (_officeVersion == 0)
                {
                    _officeVersion = DocumentUtility.GetOfficeVersion(Application);
                }

                return _officeVersion;
            }
        }

        /// <summary>
        /// Gets the product version.
        /// </summary>
        /// <returns></returns>
        public virtual string GetProductVersion()
        {
            // The base reports an empty product version. Derived add-ins supply their own.
            return String.Empty;
        }

        /// <summary>
        /// Determines whether [is normal or template document].
        /// </summary>
        /// <returns></returns>
        public virtual bool IsNormalOrTemplateDocument()
        {

            try
            {
                // True when the attached template is the document itself, as when a template file
                // is being edited, or is Word's Normal template. For example, a document attached
                // to a separate custom .dotx gives false. No active document, no Template object
                // or any exception falls through to true.
                if (ActiveDocument != null)
                {
                    var attachedTemplate = ActiveDocument.get_AttachedTemplate() as Template;
                    if (attachedTemplate != null)
                    {
                        return attachedTemplate.FullName == ActiveDocument.FullName ||
                        attachedTemplate.FullName == Application.NormalTemplate.FullName;
                    }
                }

            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            catch
            {
                LoggingHelper.LogError(GetType(), UnknownExceptionOccured);
            }
            // The fallback is true, so callers cannot tell a failed check from a document that
            // really is Normal or a template.
            return true;
        }



        /// <summary>
        /// Determines whether [is template document].
        /// </summary>
        /// <returns></returns>
        public virtual bool IsTemplateDocument()
        {

            try
            {
                // True only when the document is its own attached template and the name ends in
                // dotx or dotm, compared case-insensitively in the current culture. For example,
                // Report.dotx gives true, while Report.dot or a .docx attached to Report.dotx
                // gives false. All failure paths return true.
                if (ActiveDocument != null)
                {
                    var attachedTemplate = ActiveDocument.get_AttachedTemplate() as Template;
                    if (attachedTemplate != null)
                    {
                        return attachedTemplate.FullName == ActiveDocument.FullName &&
                                (attachedTemplate.FullName.EndsWith("dotx", StringComparison.CurrentCultureIgnoreCase) ||
                                attachedTemplate.FullName.EndsWith("dotm", StringComparison.CurrentCultureIgnoreCase));
                    }
                }

            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            catch
            {
                LoggingHelper.LogError(GetType(), UnknownExceptionOccured);
            }
            return true;
        }


        /// <summary>
        /// Determines whether or not this document is based on default Normal template.
        /// </summary>
        /// <returns></returns>
        public  bool IsNormalBasedDocument()
        {
          
            // True when the attached template is Word's Normal template, compared by FullName as
            // plain string equality. All failure paths also return true.
            try
            {
                if (ActiveDocument != null)
                {
                    var attachedTemplate = ActiveDocument.get_AttachedTemplate() as Template;
                    if (attachedTemplate != null)
                    {
                        return attachedTemplate.FullName == Application.NormalTemplate.FullName;
                    }
                }

            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            catch
            {
                LoggingHelper.LogError(GetType(), UnknownExceptionOccured);
            }
            return true;
        }

        /// <summary>
        /// Determines whether [is custom tamplate based document].
        /// </summary>
        /// <returns></returns>
        public bool IsCustomTamplateBasedDoc()
        {

            try
            {
                // True when the attached template is anything other than Normal. A template being
                // edited counts too, because its attached template is itself. All failure paths
                // return true.
                if (ActiveDocument != null)
                {
                    var attachedTemplate = ActiveDocument.get_AttachedTemplate() as Template;
                    if (attachedTemplate != null)
                    {
                        return attachedTemplate.FullName != Application.NormalTemplate.FullName;
                    }
                }

            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            catch
            {
                LoggingHelper.LogError(GetType(), UnknownExceptionOccured);
            }
            return true;
        }

        /// <summary>
        /// Determines whether [is custom template].
        /// </summary>
        /// <returns></returns>
        public bool IsCustomTemplate()
        {

            try
            {
                // True when the document is its own attached template, whatever its extension. For
                // example, an open .dot or .dotx file gives true, and a .docx gives false. All
                // failure paths return true.
                if (ActiveDocument != null)
                {
                    var attachedTemplate = ActiveDocument.get_AttachedTemplate() as Template;
                    if (attachedTemplate != null)
                    {
                        return attachedTemplate.FullName == ActiveDocument.FullName;
                    }
                }

            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            catch
            {
                LoggingHelper.LogError(GetType(), UnknownExceptionOccured);
            }
            return true;
        }


        /// <summary>
        /// Restores the state of the ribbon.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="documentRibbonState">State of the document ribbon.</param>
        protected virtual void RestoreRibbonState(Document document, DocumentRibbonState documentRibbonState)
        {

        }

        /// <summary>
        /// Creates the data XML for acive document.
        /// </summary>
        public virtual void CreateDataXmlForActiveDocument()
        {
        }

        /// <summary>
        /// Filters the repository for deleted controls.
        /// </summary>
        protected virtual void FilterRespositoryForDeletedControl()
        {

        }

        /// <summary>
        /// Checks the existing loaded schema.
        /// </summary>
        /// <param name="schema">The schema.</param>
        public virtual void CheckExistingLoadedSchema(Schema schema)
        {

        }

        protected virtual void PerformLayoutForDocument(Document document, CustomTaskPane patternPanelTaskPane)
        {
            // Registers the document in both tracking collections with its event flag set to
            // false. A second call for the same document throws from Dictionary.Add before the
            // pane check below runs.
            ActiveDocumentList.Add(document);
            DocumentEvents.Add(document, false);

            // A pane tied to this document's active window is torn down in the usual order:
            // control, collection entry, pane. The window comparison is reference equality between
            // the pane's window object and the document's ActiveWindow.
            if (patternPanelTaskPane != null && patternPanelTaskPane.Window == document.ActiveWindow)
            {
                if (patternPanelTaskPane.Control != null)
                {
                    patternPanelTaskPane.Control.Dispose();
                }
                CustomTaskPanes.Remove(patternPanelTaskPane);
                patternPanelTaskPane.Dispose();

            }
        }

        /// <summary>
        /// Handles the header footer range.
        /// </summary>
        /// <param name="selection">The selection.</param>
        protected virtual void HandleHeaderFooterRange(Selection selection)
        {
            try
            {
                // Only the three footer story types lead to HearderFooterRange. A selection in a
                // header or in the main text returns here, and any COM error is swallowed.
                var storyType = selection.Range.StoryType;

                if (storyType != WdStoryType.wdPrimaryFooterStory &&
                    storyType != WdStoryType.wdEvenPagesFooterStory &&
                    storyType != WdStoryType.wdFirstPageFooterStory)
                {
                    return;
                }
                HearderFooterRange();
            }
            catch { }


        }

        /// <summary>
        /// Hears the der footer range.
        /// </summary>
        protected virtual void HearderFooterRange()
        {
            try
            {
                // Switches to print layout, moves the view back to the main document and sets
                // print layout again. Failures, such as a null ActiveDocument when no document is
                // open, are swallowed.
                ActiveDocument.ActiveWindow.View.Type = WdViewType.wdPrintView;
                ActiveDocument.ActiveWindow.View.SeekView = WdSeekView.wdSeekMainDocument;
                ActiveDocument.ActiveWindow.View.Type = WdViewType.wdPrintView;

            }
            catch { }
        }

        /// <summary>
        /// Licenses the work on start up.
        /// </summary>
        protected virtual void LicenseWorkOnStartUp()
        {

        }

        /// <summary>
        /// Loads the command assembly.
        /// </summary>
        protected virtual void LoadCommandAssembly()
        {

        }

        /// <summary>
        /// Sets the range.
        /// </summary>
        /// <param name="rangeBefore">The range before.</param>
        protected virtual void SetRange(Range rangeBefore)
        {
        }

        /// <summary>
        /// Gets the document pane.
        /// </summary>
        /// <value>
        /// The document pane.
        /// </value>
        public BasePanelUc BaseUc
        {


            get
            {
                // Returns null when Word has no window or no document. Otherwise it returns the
                // BasePanelUc hosted by the pane that belongs to the active document. Callers fall
                // back to CreateBasePanelUc when this is null.
                if (Application.Windows.Count == 0 || Application.Documents.Count == 0)
                {
                    return null;
                }


                if (PatternPanelTaskPane != null)
                    return PatternPanelTaskPane.Control as BasePanelUc;
                return null;
            }
        }

        /// <summary>
        /// Gets the pattern panel task pane.
        /// </summary>
        /// <value>
        /// The pattern panel task pane.
        /// </value>
        public CustomTaskPane PatternPanelTaskPane
        {
            get
            {

                try
                {
                    // Matches the first pane whose control is a BasePanelUc, whose window
                    // CheckTaskPane accepts, and whose control's document has the same FullName as
                    // the active document. The && order means FullName is read only for panes that
                    // pass the earlier tests.
                    var customTaskPane = this.CustomTaskPanes.ToList().Find(pane => ((pane.Control is BasePanelUc) && this.CheckTaskPane(pane) && this.Application.ActiveDocument.FullName == ((BasePanelUc)pane.Control).Document.FullName));
                    if (customTaskPane != null)
                        return customTaskPane;
                }
                catch (Exception ex)
                {
                    // A failure while matching, such as a stale pane's document throwing, is
                    // logged and triggers RemoveExtraTaskPanes before null is returned.
                    // RemoveExtraTaskPanes does not call back into this getter.
                    LoggingHelper.LogException(GetType(), ex);
                    this.RemoveExtraTaskPanes();

                }
                catch
                {
                    LoggingHelper.LogError(GetType(), UnknownExceptionOccured);
                }
                return null;
            }
        }

        /// <summary>
        /// Determines whether this instance is normal or template document.
        /// </summary>
        /// <returns></returns>
        public bool IsTemplate()
        {

            try
            {
                // Gives the same result as IsNormalBasedDocument: true when the attached template
                // is Normal, and true on every failure path.
                if (ActiveDocument != null)
                {
                    var attachedTemplate = ActiveDocument.get_AttachedTemplate() as Template;
                    if (attachedTemplate != null)
                    {
                        return attachedTemplate.FullName == Application.NormalTemplate.FullName;

                    }
                }

            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            catch
            {
                LoggingHelper.LogError(GetType(), UnknownExceptionOccured);
            }
            return true;
        }

        /// <summary>
        /// Accepts a pane only when Word has an active document, the pane's window is a Word Window
        /// equal to that document's active window, and the window's document equals the active
        /// document. A pane window that is not a Word Window makes the as cast yield null, so the
        /// pane is rejected.
        /// </summary>
        private bool CheckTaskPane(CustomTaskPane taskPane)
        {
            bool isValid = false;
            try
            {
                // The inner catch turns a COM failure while reading the document state into a
                // plain false, without logging or pane cleanup.
                try
                {
                    if (Application.Documents.Count <= 0)
                    {
                        return false;
                    }
                    if (Application.ActiveDocument == null)
                    {
                        return false;
                    }
                }
                catch
                {
                    return false;

                }
                var activeWindow = taskPane.Window as Window;
                if (activeWindow != null && activeWindow.Document != null)
                {
                    isValid = activeWindow.Equals(Application.ActiveDocument.ActiveWindow) && activeWindow.Document.Equals(Application.ActiveDocument);
                }
            }

            catch (Exception ex)
            {
                // Failures comparing the pane's window are logged and trigger
                // RemoveExtraTaskPanes. isValid stays false in that case.
                LoggingHelper.LogException(GetType(), ex);
                this.RemoveExtraTaskPanes();
            }
            catch
            {
                LoggingHelper.LogError(GetType(), UnknownExceptionOccured);
            }

            return isValid;
        }

        /// <summary>
        /// Sets the state of the existing control.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <param name="controlState">State of the control.</param>
        /// <param name="documentRibbonState">State of the document ribbon.</param>
        public void SetExistingControlState(RibbonComponent control, ControlState controlState, DocumentRibbonState documentRibbonState)
        {
            try
            {

                // Copies the live ribbon control's properties into the given state only when the
                // state's runtime type matches the control's type. A mismatched state is left
                // unchanged, and every error is ignored.
                if (control is RibbonButton)
                {
                    var ribbonButton = (control as RibbonButton);
                    var baseRibbonControlState = (controlState as RibbonButtonState);
                    if (baseRibbonControlState != null)
                    {
                        baseRibbonControlState.Name = ribbonButton.Name;
                        baseRibbonControlState.Enable = ribbonButton.Enabled;
                        baseRibbonControlState.Visible = ribbonButton.Visible;
                        baseRibbonControlState.OfficeImageId = ribbonButton.OfficeImageId;
                    }
                }

                if (control is RibbonToggleButton)
                {
                    var ribbonButton = (control as RibbonToggleButton);
                    var baseRibbonControlState = (controlState as RibbonToggleButtonState);
                    if (baseRibbonControlState != null)
                    {
                        baseRibbonControlState.Name = ribbonButton.Name;
                        baseRibbonControlState.Enable = ribbonButton.Enabled;
                        baseRibbonControlState.Visible = ribbonButton.Visible;
                        baseRibbonControlState.OfficeImageId = ribbonButton.OfficeImageId;
                        baseRibbonControlState.Checked = ribbonButton.Checked;
                    }
                }


                if (control is RibbonMenu)
                {
                    var ribbonMenu = (control as RibbonMenu);
                    var baseRibbonControlState = (controlState as RibbonMenuState);

                    // The submenu list is rebuilt from scratch on each call and replaces the menu
                    // state's previous InterControlStateList. The base SetExistingSubMenus adds
                    // nothing, so the list stays empty unless overridden.
                    List<ControlState> interControlStates = new List<ControlState>();
                    this.SetExistingSubMenus(ribbonMenu, interControlStates, documentRibbonState);

                    if (baseRibbonControlState != null)
                    {
                        baseRibbonControlState.Name = ribbonMenu.Name;
                        baseRibbonControlState.Enable = ribbonMenu.Enabled;
                        baseRibbonControlState.Visible = ribbonMenu.Visible;
                        baseRibbonControlState.OfficeImageId = ribbonMenu.OfficeImageId;
                        baseRibbonControlState.InterControlStateList = interControlStates;

                    }

                }

                if (control is RibbonSplitButton)
                {
                    var ribbonSplitButton = (control as RibbonSplitButton);
                    var baseRibbonControlState = (controlState as RibbonSplitButtonState);
                    if (baseRibbonControlState != null)
                    {
                        baseRibbonControlState.Name = ribbonSplitButton.Name;
                        baseRibbonControlState.Enable = ribbonSplitButton.Enabled;
                        baseRibbonControlState.Visible = ribbonSplitButton.Visible;
                        baseRibbonControlState.OfficeImageId = ribbonSplitButton.OfficeImageId;
                    }

                }
                // Group state carries only Name and Visible, because the group has no Enabled or
                // image values to capture here.
                if (control is RibbonGroup)
                {
                    var ribbonGroup = (control as RibbonGroup);
                    var baseRibbonControlState = (controlState as RibbonGroupState);
                    if (baseRibbonControlState != null)
                    {
                        baseRibbonControlState.Name = ribbonGroup.Name;
                        baseRibbonControlState.Visible = ribbonGroup.Visible;
                    }

                }
            }
            catch
            {
                //ignore all errors
            }
        }

        /// <summary>
        /// Sets the existing sub menus.
        /// </summary>
        /// <param name="ribbonButton">The ribbon button.</param>
        /// <param name="list">The list.</param>
        /// <param name="documentRibbonState">State of the document ribbon.</param>
        protected virtual void SetExistingSubMenus(RibbonMenu ribbonButton, List<ControlState> list,
            DocumentRibbonState documentRibbonState)
        {
        }

        /// <summary>
        /// Called by FactoryRibbonControl with a fresh empty list and by
        /// RestoreExistingControlState with a saved list. The base does nothing, so submenu states
        /// are neither filled nor applied.
        /// </summary>
        protected virtual void RestoreExistingSubMenus(RibbonMenu ribbonButton, List<ControlState> list,
          DocumentRibbonState documentRibbonState)
        {
        }

        /// <summary>
        /// Called by RestoreExistingControlState with a split button's saved child states. The base
        /// applies nothing.
        /// </summary>
        protected virtual void RestoreExistingSplitSubButtons(RibbonSplitButton control, List<ControlState> list,
            DocumentRibbonState documentRibbonState)
        {

        }

        /// <summary>
        /// Hook for capturing a split button's child states into the list. The base adds nothing.
        /// </summary>
        protected virtual void SetExistingSplitSubButtons(RibbonComponent control, List<ControlState> list,
            DocumentRibbonState documentRibbonState)

        {


        }

        /// <summary>
        /// Creates the state for Ribbon control base on its type
        /// </summary>
        /// <param name="control">The control.</param>
        /// <param name="documentRibbonState">State of the document ribbon.</param>
        /// <returns></returns>
        public ControlState FactoryRibbonControl(RibbonComponent control, DocumentRibbonState documentRibbonState)
        {
            try
            {

                // Builds a new state snapshot whose type matches the ribbon control's type. Any
                // other control type, or any exception while reading properties, returns null.
                if (control is RibbonButton)
                {
                    var ribbonButton = (control as RibbonButton);
                    return new RibbonButtonState
                    {
                        Name = ribbonButton.Name,
                        Enable = ribbonButton.Enabled,
                        OfficeImageId = ribbonButton.OfficeImageId,
                        Visible = ribbonButton.Visible,

                    };
                }

                if (control is RibbonToggleButton)
                {
                    var ribbonButton = (control as RibbonToggleButton);
                    return new RibbonToggleButtonState
                    {
                        Name = ribbonButton.Name,
                        Enable = ribbonButton.Enabled,
                        OfficeImageId = ribbonButton.OfficeImageId,
                        Visible = ribbonButton.Visible,
                        Checked = ribbonButton.Checked,
                    };
                }


                if (control is RibbonMenu)
                {
                    var ribbonMenu = (control as RibbonMenu);
                    // A menu snapshot passes a new empty list to RestoreExistingSubMenus and
                    // stores whatever that hook leaves in it as InterControlStateList.
                    List<ControlState> interControlStates = new List<ControlState>();
                    this.RestoreExistingSubMenus(ribbonMenu, interControlStates, documentRibbonState);
                    return new RibbonMenuState
                    {
                        Name = ribbonMenu.Name,
                        Enable = ribbonMenu.Enabled,
                        OfficeImageId = ribbonMenu.OfficeImageId,
                        Visible = ribbonMenu.Visible,
                        InterControlStateList = interControlStates,

                    };
                }

                if (control is RibbonSplitButton)
                {
                    var ribbonSplitButton = (control as RibbonSplitButton);
                    return new RibbonSplitButtonState
                    {
                        Name = ribbonSplitButton.Name,
                        Enable = ribbonSplitButton.Enabled,
                        OfficeImageId = ribbonSplitButton.OfficeImageId,
                        Visible = ribbonSplitButton.Visible,

                    };
                }

                if (control is RibbonGroup)
                {
                    var ribbonGroup = (control as RibbonGroup);
                    return new RibbonGroupState
                    {
                        Name = ribbonGroup.Name,
                        Visible = ribbonGroup.Visible,
                    };
                }

            }
            catch
            {
                //ignore
                return null;
            }

            return null;
        }

        /// <summary>
        /// Restores the state of the existing control.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <param name="controlState">State of the control.</param>
        /// <param name="documentRibbonState">State of the document ribbon.</param>
        public void RestoreExistingControlState(RibbonComponent control, ControlState controlState, DocumentRibbonState documentRibbonState)
        {
            try
            {


                // Writes a saved state back onto the live control. Each type branch returns after
                // handling, so at most one branch runs. A state of the wrong type leaves the
                // control untouched, and any exception is ignored.
                if (control is RibbonButton)
                {
                    var ribbonButton = (control as RibbonButton);
                    var baseRibbonControlState = (controlState as RibbonButtonState);
                    if (baseRibbonControlState != null)
                    {
                        ribbonButton.Name = baseRibbonControlState.Name;
                        ribbonButton.Enabled = baseRibbonControlState.Enable;
                        ribbonButton.Visible = baseRibbonControlState.Visible;
                        ribbonButton.OfficeImageId = baseRibbonControlState.OfficeImageId;
                    }
                    return;
                }

                if (control is RibbonToggleButton)
                {
                    var ribbonButton = (control as RibbonToggleButton);
                    var baseRibbonControlState = (controlState as RibbonToggleButtonState);
                    if (baseRibbonControlState != null)
                    {
                        ribbonButton.Name = baseRibbonControlState.Name;
                        ribbonButton.Enabled = baseRibbonControlState.Enable;
                        ribbonButton.Visible = baseRibbonControlState.Visible;
                        ribbonButton.OfficeImageId = baseRibbonControlState.OfficeImageId;
                        ribbonButton.Checked = baseRibbonControlState.Checked;
                    }
                    return;
                }


                if (control is RibbonMenu)
                {
                    var ribbonMenu = (control as RibbonMenu);
                    var baseRibbonControlState = (controlState as RibbonMenuState);

                    if (baseRibbonControlState != null)
                    {
                        ribbonMenu.Name = baseRibbonControlState.Name;
                        ribbonMenu.Enabled = baseRibbonControlState.Enable;
                        ribbonMenu.Visible = baseRibbonControlState.Visible;
                        ribbonMenu.OfficeImageId = baseRibbonControlState.OfficeImageId;
                        // Menus and split buttons also pass their saved child state lists to the
                        // restore hooks, which the base leaves empty.
                        this.RestoreExistingSubMenus(ribbonMenu, baseRibbonControlState.InterControlStateList,
                            documentRibbonState);

                    }
                    return;
                }

                if (control is RibbonSplitButton)
                {
                    var ribbonSplitButton = (control as RibbonSplitButton);
                    var baseRibbonControlState = (controlState as RibbonSplitButtonState);
                    if (baseRibbonControlState != null)
                    {
                        ribbonSplitButton.Name = baseRibbonControlState.Name;
                        ribbonSplitButton.Enabled = baseRibbonControlState.Enable;
                        ribbonSplitButton.Visible = baseRibbonControlState.Visible;
                        ribbonSplitButton.OfficeImageId = baseRibbonControlState.OfficeImageId;
                        this.RestoreExistingSplitSubButtons(ribbonSplitButton, baseRibbonControlState.InterControlStateList, documentRibbonState);
                    }
                    return;
                }

                if (control is RibbonGroup)
                {
                    var ribbonGroup = (control as RibbonGroup);
                    var baseRibbonControlState = (controlState as RibbonGroupState);
                    if (baseRibbonControlState != null)
                    {
                        ribbonGroup.Name = baseRibbonControlState.Name;
                        ribbonGroup.Visible = baseRibbonControlState.Visible;
                    }

                }


            }
            catch
            {
                //ignore
            }


        }

    }
}
