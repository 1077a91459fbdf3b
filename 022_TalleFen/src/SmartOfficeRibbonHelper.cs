/*
 * Connects the add-in's side panel to a server team project, to a process template picked through
 * the process-template object, or to a process template loaded from a local file. In most
 * successful paths the resulting schema XML is embedded into the active Word document and the
 * ribbon's designing and authoring buttons are shown. Every entry point first gets the
 * SmartPanelUc from the add-in, creating the base panel if none exists, and disables the ribbon
 * when the panel is of another type. The two server paths run their slow post-connection or
 * loading work on a BackgroundWorker while a modal ProgressStatusForm blocks the calling thread,
 * then carry on after the dialog closes. License checks are hooked as callbacks on the connection
 * and process-template objects, and they use version numbers read from the executing assembly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Reflection;
using Microsoft.Office.Interop.Word;

using LMLib;
using LMLib.Helpers;


using SmartOffice.Word.BusinessLogic;
using SmartOffice.Word.OpenXml.BusinessLogic;
using SmartOffice.TFSLibrary;
using SmartOffice.Word.TemplateLibrary;

using TalleFen.Forms;
using TalleFen.UC;

using SmartWordInterface;

using EVLENO.Utility;
using EVLENO.XSD;
using EVLENO.BaseWordAddIn;


using Application = Microsoft.Office.Interop.Word.Application;
using Document = Microsoft.Office.Interop.Word.Document;
using Form = System.Windows.Forms.Form;
using TalleFen.Properties;

namespace TalleFen
{
    using System.Reflection;

    /// <summary>
    /// The smart office ribbon helper.
    /// </summary>
    public partial class SmartOfficeRibbonHelper
    {
        #region Constants
        /// <summary>
        /// The object reference message.
        /// </summary>
        private const string ObjectReferenceMessage = "Object Reference not set.";

        /// <summary>
        /// The is document comparison mode not supported.
        /// </summary>
        private const string DocumentComparisionModeIsNotSupported = "Document comparision mode is not supported.";

        /// <summary>
        /// The track changes refresh message.
        /// </summary>
        private const string TrackChangesRefreshMessage = "Track changes is enabled in the document. Do you want to disable track changes and continue?";

        /// <summary>
        /// Message for a project whose process template cannot be used; the \n puts the reason on a
        /// line of its own when the text is shown.
        /// </summary>
        private const string IncompatibleProcessTemplate = "Cannot connect to team project\nReason: Incompatible Process Template";

        /// <summary>
        /// Message for a process template that has changed but still allows the connection; it
        /// sends the user to the Update Process Template function.
        /// </summary>
        private const string IncompatibleProcessTemplateButConnectionAllowed =
            "“Process Template is updated, Please perform \"Update Process Template\" function to get the latest updates.";
        
        private const string NoSmartDataExists = "No smart data exists";

        private const string ValidWorkitems = "Data validation successful";
        #endregion

        #region Variables
        /// <summary>
        /// The _filtered fields.
        /// </summary>
        private Dictionary<string, List<string>> _filteredFields;
        
        /// <summary>
        /// The dialog update elements and tags.
        /// </summary>
        /// <param name="repository">
        /// The repository of the document's smart parts.
        /// </param>
        /// <param name="schema">
        /// The schema the smart parts are updated from.
        /// </param>
        public delegate void DlgUpdateElementsAndTags(EVLENO.Domain.ContentControl.Word.ContentControlRepository repository, Schema schema);

        /// <summary>
        /// The DLG update elements and tags.
        /// </summary>
        public event DlgUpdateElementsAndTags UpdateElementsAndTags;

        /// <summary>
        /// The save xml in process.
        /// </summary>
        public object SaveXmlInProcess { get; }

        /// <summary>
        /// The filtered fields.
        /// </summary>
        public Dictionary<string, List<string>> FilteredFields => _filteredFields;

        /// <summary>
        /// The data xml handler _business logic.
        /// </summary>
        private SmartOffice.Word.OpenXml.BusinessLogic.DataXmlHandlerBusinessLogic _dataXmlHandlerBusinessLogic;

        /// <summary>
        /// The _smart part helper.
        /// </summary>
        private readonly SmartPartHelper _smartPartHelper;

        /// <summary>
        /// The _progress status form.
        /// </summary>
        private TalleFen.Forms.ProgressStatusForm _progressStatusForm;

        /// <summary>
        /// Window title whenever any messagebox shows
        /// </summary>
        private const string _messageTitle = "SmartWord4DevOps";

        /// <summary>
        /// The lock variable.
        /// </summary>
        private object _lockVariable = new object();

        /// <summary>
        /// The _discover on connection key.
        /// </summary>
        private const string _discoverOnConnectionKey = "DiscoverSmartWord4TFS";

        /// <summary>
        /// The _show discover.
        /// </summary>
        private bool _showDiscover = true;

        /// <summary>
        /// The background thread.
        /// </summary>
        private System.Threading.Thread _bgThread = null;

        /// <summary>
        /// The Progress Bar Form Control Key
        /// </summary>
        private const string progressBarControlKey = @"progressBarControl";

        /// <summary>
        /// The name of help file.
        /// </summary>
        private const string FileName = "Smart_Office_Word_Help.chm";

        /// <summary>
        /// The Description Reference.
        /// </summary>
        /// 
        private const string DescriptionReference = "System.Description";

        #endregion


        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SmartOfficeRibbonHelper"/> class.
        /// </summary>
        /// <param name="smartWordAddin">
        /// The smart word addin.
        /// </param>
        /// <exception cref="Exception">
        /// </exception>
        public SmartOfficeRibbonHelper(BaseSmartWordAddin smartWordAddin)
        {
            // SaveXmlInProcess is a get-only auto property, so the constructor is the only place
            // it can be set; it is set before the argument check, and if that check throws the
            // instance is discarded anyway.
            this.SaveXmlInProcess = new object();
            if (smartWordAddin == null)
            {
                // A plain Exception is thrown rather than ArgumentNullException, so callers that
                // only catch ArgumentNullException will not handle a null add-in.
                throw new Exception(ObjectReferenceMessage);
            }

            // Every method below reads BaseUc, SmartRibbon, Application and ActiveDocument through
            // this add-in reference, so it must be set before any of them runs.
            this._smartWordAddin = smartWordAddin;
            // Created once per helper and kept readonly, so all calls on this instance share the
            // same SmartPartHelper.
            this._smartPartHelper = new SmartPartHelper();
        }

        #endregion

        #region System in build
        /// <summary>
        /// The assembly product.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public string AssemblyProduct
        {
            get
            {
                // GetExecutingAssembly is the assembly that holds this code, not the Word host
                // process; passing false skips inherited attributes.
                var attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (attributes.Length == 0)
                {
                    // An assembly without an AssemblyProduct attribute yields an empty string
                    // rather than null.
                    return string.Empty;
                }

                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }

        /// <summary>
        /// The assembly version.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public string AssemblyVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        /// <summary>
        /// The major version.
        /// </summary>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        public int MajorVersion
        {
            get
            {
                var strings = this.AssemblyVersion.Split('.');
                // At least two parts are required, so a one-part version string gives 0 here, as
                // it does for the minor version.
                if (strings.Length > 1)
                {
                    int major;
                    int.TryParse(strings[0], out major);
                    return major;
                }
                return 0;
            }
        }

        /// <summary>
        /// The minor version.
        /// </summary>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        public int MinorVersion
        {
            get
            {
                var strings = this.AssemblyVersion.Split('.');
                if (strings.Length > 1)
                {
                    int minor;
                    int.TryParse(strings[1], out minor);
                    return minor;
                }
                return 0;
            }
        }
        #endregion

        #region General
        /// <summary>
        /// The first time init.
        /// </summary>
        /// <param name="isExternal">
        /// Whether the connection is invoked externally.
        /// </param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Reviewed having larger code, won't break it down.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage(
            "Microsoft.Usage",
            "CA2214:DoNotCallOverridableMethodsInConstructors")]
        internal ConnectionInfo ConnectToTeamProject(bool isExternal = false)
        {
            // The returned start marker is passed to LogOperationEnd in the finally block, so the
            // whole connection attempt is timed whichever way the method exits.
            long watchConnectionTime = LoggingHelper.LogOperationStart(this.GetType(), "ConnectToTeamProject(bool isExternal = false)");
            try
            {
                // The existing panel is reused when there is one; otherwise a base panel is
                // created. The "as" cast yields null when the panel is not a SmartPanelUc.
                var smartPanelUc = (this._smartWordAddin.BaseUc ?? this._smartWordAddin.CreateBasePanelUc()) as SmartPanelUc;
                if (smartPanelUc == null)
                {
                    // With no usable panel the ribbon is disabled and null is returned; the
                    // finally block still refreshes the ribbon state.
                    this.DisableRibbonInCompareResultWindow();
                    return null;
                }
                LoggingHelper.LogDebug(GetType(), "SmartPanelUc not null.");
                var smartRibbon = this._smartWordAddin.SmartRibbon;

                ConnectionInfo connection = null;

                try
                {                 
                    // The ValidLicense handler is attached straight after creation so the
                    // connection can call connection_ValidLicense during its license check.
                    connection = smartPanelUc.CreateConnection();
                    connection.ValidLicense += new ConnectionInfo.LicenseValidation(connection_ValidLicense);
                }
                catch (TFSObjectFactory.TFSObjectModelNotFoundException ex)
                {
                    // A missing TFS object model leaves connection null, so after the auto-update
                    // is started the method returns null at the next null check.
                    LoggingHelper.LogException(this.GetType(), ex);
                    try
                    {
                        var start = LoggingHelper.LogOperationStart(this.GetType(), "Library loading work start.");
                        string myAppName = _smartWordAddin.Application.Name;
                        string updaterTitle = _messageTitle;

                        var libFolder = string.Empty;
                        // IsWinXPOrHigher picks the library folder name that is passed both as an
                        // update argument and as the last part of the target directory.
                        libFolder = GeneralUtility.IsWinXPOrHigher() ? "TFS2010" : "TFS2015";
                        // BaseDirectory is joined by plain concatenation, so the folder name is
                        // appended directly to whatever BaseDirectory returns.
                        var wordClientDir = AppDomain.CurrentDomain.BaseDirectory + libFolder;

                        // The argument line is "downloadfiles", the folder name, then the quoted
                        // directory, host application name and message title; the quotes keep
                        // values with spaces as single arguments.
                        GeneralUtitlity.InvokeAutoUpdate(
                            $"{"downloadfiles"} {libFolder} {"\"" + wordClientDir + "\""} {"\"" + myAppName + "\""} {"\"" + updaterTitle + "\""}");

                        LoggingHelper.LogOperationEnd(this.GetType(), start, "GeneralUtitlity.InvokeAutoUpdate(arguments); => Library loading work invoked and end");
                    }
                    catch (Exception innerEx)
                    {
                        // Failures while starting the updater are logged under TFSObjectFactory
                        // and swallowed, so the method still continues to the null check.
                        LoggingHelper.LogException(typeof(TFSObjectFactory), innerEx);
                    }
                    catch
                    {
                        LoggingHelper.LogDebug(this.GetType(), "UnKnown Exception occurred.");
                    }
                }
                catch
                {
                    // Any other failure from CreateConnection is swallowed too and also leaves
                    // connection null.
                    LoggingHelper.LogDebug(this.GetType(), "UnKnown Exception occurred.");
                }

                if (connection == null)
                {
                    return connection;
                }

                // Open the Team Project Connection.
                var connectionState = ConnectionState.Closed;
                // connectionState starts as Closed, so any exception caught below leaves it Closed
                // and the method returns before the progress dialog is shown.
                try
                {
                    // The external path passes the stored connection string, false and an
                    // operation code to Open, and marks the panel once the connection is open.
                    if (isExternal)
                    {
                        LoggingHelper.LogDebug(this.GetType(), "isExternal is true and making connection => connectionState = connection.Open(connection.ConnectionString, false, SmartWordOperations.SW_TeamProjectConnection_SOL);");
                        // teamId stays Guid.Empty when the document has no property set;
                        // Guid.TryParse also sets it to Guid.Empty when TeamGuid is null or not a
                        // GUID.
                        var teamId = Guid.Empty;
                        if (smartPanelUc.Repository?.EvlenoProperty != null)
                        {
                            Guid.TryParse(smartPanelUc.Repository.EvlenoProperty.TeamGuid, out teamId);
                        }

                        connectionState = connection.Open(teamId, connection.ConnectionString, false, SmartWordOperations.SW_TeamProjectConnection_SOL);

                        if (connectionState == ConnectionState.Open)
                        {
                            // Set only when Open reports an open state; a failed external open
                            // leaves the flag as it was.
                            smartPanelUc.ExternalInvokeExecuted = true;
                            LoggingHelper.LogDebug(this.GetType(), "Connection has been opened.");
                        }
                    }
                    else
                    {
                        var teamId = Guid.Empty;
                        if (smartPanelUc.Repository?.EvlenoProperty != null)
                        {
                            Guid.TryParse(smartPanelUc.Repository.EvlenoProperty.TeamGuid, out teamId);
                        }

                        // The non-external path opens with only the team id and relies on whatever
                        // connection string the connection already holds.
                        connectionState = connection.Open(teamId);
                    }
                }
                catch (TFSObjectFactory.TFSObjectModelNotFoundException)
                {
                    // Same library-download sequence as above; connectionState stays Closed, so
                    // the early return below follows.
                    try
                    {
                        var start = LoggingHelper.LogOperationStart(this.GetType(), "Library loading work start.");
                        string myAppName = _smartWordAddin.Application.Name;
                        string updaterTitle = _messageTitle;

                        var libFolder = string.Empty;
                        libFolder = GeneralUtility.IsWinXPOrHigher() ? "TFS2010" : "TFS2015";
                        var wordClientDir = AppDomain.CurrentDomain.BaseDirectory + libFolder;

                        GeneralUtitlity.InvokeAutoUpdate(
                            $"{"downloadfiles"} {libFolder} {"\"" + wordClientDir + "\""} {"\"" + myAppName + "\""} {"\"" + updaterTitle + "\""}");
                        LoggingHelper.LogOperationEnd(this.GetType(), start, "GeneralUtitlity.InvokeAutoUpdate(arguments); => Library loading work invoked and end");
                    }
                    catch (Exception innerEx)
                    {
                        LoggingHelper.LogException(typeof(TFSObjectFactory), innerEx);
                    }
                    catch
                    {
                        LoggingHelper.LogDebug(this.GetType(), "UnKnown Exception occurred.");
                    }
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogException(this.GetType(), ex);
                }
                catch
                {
                    LoggingHelper.LogDebug(this.GetType(), "UnKnown Exception occurred.");
                }

                // Unlike the earlier null check, this returns the connection object itself, so
                // callers can receive a non-null connection that is not open.
                if (connectionState == ConnectionState.Closed)
                {
                    // Exit if cannot open connection to TPC.
                    return connection;
                }

                var progressStatusForm = new ProgressStatusForm();
                var worker = new BackgroundWorker { WorkerSupportsCancellation = true };

                LoggingHelper.LogDebug(GetType(), "Creating another thread for post connection process. Thread Name => PostConnectionProcess");
                try
                {               
                    // The form is passed to RunWorkerAsync as the worker argument; carrying the
                    // connection on it is how PostConnectionProcess can reach the connection from
                    // the background thread.
                    progressStatusForm.CurrentConnection = connection;
                    progressStatusForm.SetProgressBarToMarquee();
                    progressStatusForm.UpdateProgress("Connecting...");
                    worker.DoWork += PostConnectionProcess;
                    worker.RunWorkerCompleted += ConnectionEstablished;
                    // The worker is started before ShowDialog. ShowDialog then blocks this method
                    // until the form is closed, so every step below waits for that.
                    worker.RunWorkerAsync(progressStatusForm);
                    progressStatusForm.ShowDialog();
                    progressStatusForm.Update();
                }
                catch(Exception ex)
                {
                    LoggingHelper.LogException(GetType(), ex);
                }
                catch
                {
                    LoggingHelper.LogDebug(this.GetType(), "Unknown Error Occurred.");
                }             
                finally
                {  
                    LoggingHelper.LogDebug(this.GetType(), "Detaching event => worker.DoWork -= PostConnectionProcess;");
                    // Both handlers are detached in finally, so they are removed even when showing
                    // the dialog throws.
                    worker.DoWork -= PostConnectionProcess;

                    LoggingHelper.LogDebug(this.GetType(), "Detaching event => worker.RunWorkerCompleted += ConnectionEstablished;");
                    worker.RunWorkerCompleted -= ConnectionEstablished;
                }

                LoggingHelper.LogDebug(this.GetType(), "Prompting for compatibility mode. => DocumentUtility.PromptForCompatibilityMode(Globals.ThisAddIn.ActiveDocument);");
                // The compatibility-mode prompt runs for both external and internal connections.
                DocumentUtility.PromptForCompatibilityMode(Globals.ThisAddIn.ActiveDocument);
                // External callers get the connection back at this point; schema embedding,
                // property updates and ribbon changes are left out for them.
                if (isExternal)
                {
                    return connection;
                }

                var schemaTfs = connection.EvlenoSchema;

                LoggingHelper.LogDebug(this.GetType(), "CheckRepository(smartPanelUc);");
                // CheckRepository runs before UpdateUi and before the schema XML is embedded.
                this.CheckRepository(smartPanelUc);

                LoggingHelper.LogDebug(this.GetType(), "smartPanelUc.UpdateUi(schemaTfs);");
                smartPanelUc.UpdateUi(schemaTfs);

                LoggingHelper.LogDebug(this.GetType(), "var schemaXml = schemaTfs.GetSchemaXml();");
                var schemaXml = schemaTfs.GetSchemaXml();

                LoggingHelper.LogDebug(this.GetType(), "DocumentUtility.EmbedUniqueXml(_smartWordAddin.ActiveDocument, schemaXml, DocumentUtility.XmlSchema,DocumentUtility.XmlSchema); ");
                // The schema XML is embedded into the active document, with
                // DocumentUtility.XmlSchema passed for both of the last two arguments.
                DocumentUtility.EmbedUniqueXml(this._smartWordAddin.ActiveDocument, schemaXml, DocumentUtility.XmlSchema, DocumentUtility.XmlSchema);

                LoggingHelper.LogDebug(this.GetType(), "smartPanelUc.UpdateProperties();");
                smartPanelUc.UpdateProperties();

                LoggingHelper.LogDebug(this.GetType(), "smartPanelUc.SelectedProcessTemplate = connection.SelectedTeamProject.ProcessTemplate;");
                // The panel's process template is replaced with the one from the connected team
                // project.
                smartPanelUc.SelectedProcessTemplate = connection.SelectedTeamProject.ProcessTemplate;

                LoggingHelper.LogDebug(this.GetType(), "if (smartPanelUc.Repository != null)");
                if (smartPanelUc.Repository != null)
                {
                    LoggingHelper.LogDebug(this.GetType(), "if (smartPanelUc.Repository.EvlenoProperty != null)");
                    if (smartPanelUc.Repository.EvlenoProperty != null)
                    {
                        LoggingHelper.LogDebug(this.GetType(), "smartPanelUc.Repository.EvlenoProperty.ConnectionString = smartPanelUc.CurrentConnection.ConnectionString;");
                        // The panel's current connection string is saved on the document property
                        // so that later opens can read it back.
                        smartPanelUc.Repository.EvlenoProperty.ConnectionString = smartPanelUc.CurrentConnection.ConnectionString;

                        LoggingHelper.LogDebug(this.GetType(), "var selectedTeam = smartPanelUc.CurrentConnection.SelectedTeam;");
                        var selectedTeam = smartPanelUc.CurrentConnection.SelectedTeam;

                        LoggingHelper.LogDebug(this.GetType(), "if (selectedTeam != null)");
                        if (selectedTeam != null)
                        {
                            LoggingHelper.LogDebug(this.GetType(), "smartPanelUc.Repository.EvlenoProperty.TeamGuid = selectedTeam.IsDefault ? null: selectedTeam.Id.ToString(); ");
                            // A default team is stored as null and any other team as its GUID
                            // text; on the next connection a null TeamGuid makes TryParse give
                            // Guid.Empty, so the default team is opened again.
                            smartPanelUc.Repository.EvlenoProperty.TeamGuid = selectedTeam.IsDefault ? null : selectedTeam.Id.ToString();
                        }
                    }
                }

                LoggingHelper.LogDebug(this.GetType(), "if (smartPanelUc.Schema != null)");
                // Designing and authoring buttons are shown only when the panel holds a schema.
                if (smartPanelUc.Schema != null)
                {
                    LoggingHelper.LogDebug(this.GetType(), "baseSmartRibbon.ShowHideDesigningButtons(true);");
                    smartRibbon.ShowHideDesigningButtons(true);

                    LoggingHelper.LogDebug(this.GetType(), "baseSmartRibbon.ShowHideAuthouringButtons(true);");
                    smartRibbon.ShowHideAuthouringButtons(true);
                }

                try
                {
                    // These steps share one try block, so a failure in one skips the steps after
                    // it but does not stop the later blocks; the exception is only logged.
                    Globals.ThisAddIn.ConnectionEstablished();
                    LoggingHelper.LogDebug(this.GetType(), "baseSmartRibbon.FillMenuWorkitemList();");
                    smartRibbon.FillMenuWorkitemList();

                    LoggingHelper.LogDebug(this.GetType(), "baseSmartRibbon.FetchQueries();");
                    smartRibbon.FetchQueries(false);

                    LoggingHelper.LogDebug(this.GetType(), "Globals.ThisAddIn.SetControlStateBeforeDialog();");
                    Globals.ThisAddIn.SetControlStateBeforeDialog();

                    LoggingHelper.LogDebug(this.GetType(), "TfsBusinessLogic tfsBusinessLogic = new TfsBusinessLogic(_smartWordAddin,smartPanelUc.CurrentConnection);");
                    var tfsBusinessLogic = new TfsBusinessLogic(this._smartWordAddin, smartPanelUc.CurrentConnection);

                    LoggingHelper.LogDebug(this.GetType(), "tfsBusinessLogic.LoadProjectUsers(delegate { });");
                    // Project users are loaded with an empty callback, so nothing here waits for
                    // or reacts to the loaded list.
                    tfsBusinessLogic.LoadProjectUsers(delegate { });
                }
                catch(Exception ex)
                {
                    LoggingHelper.LogException(GetType(), ex);
                }
                catch { }

                try
                {
                    var connectionInfo = smartPanelUc.CurrentConnection;
                    if (connectionInfo != null 
                        && connectionInfo.SelectedTeamProject != null
                        && smartPanelUc.Repository != null)
                    {
                        // The tabular-HTML setting is copied from the team project to the
                        // repository only when the connection, the team project and the repository
                        // all exist.
                        smartPanelUc.Repository.IsTabularHtml = connectionInfo.SelectedTeamProject.IsTabularHtml;
                    }
                }
                catch(Exception ex)
                {
                    LoggingHelper.LogException(GetType(), ex);
                }
                catch { }

                LoggingHelper.LogDebug(this.GetType(), "if (connection.State == ConnectionState.Open)");
                // Default fields are set only while the connection is still open after all the
                // steps above.
                if (connection.State == ConnectionState.Open)
                {
                    LoggingHelper.LogDebug(this.GetType(), "SetDefaultFields(smartPanelUc);");
                    this.SetDefaultFields(smartPanelUc);
                }

                return connection;
            }
            catch (Exception ex)
            {
                // Any unexpected failure is logged; only external callers see a message box, and
                // the method returns null.
                LoggingHelper.LogException(GetType(), ex);
                if (isExternal)
                {
                    System.Windows.Forms.MessageBox.Show(string.Concat("Could not make a connection.", Environment.NewLine, Environment.NewLine, ex.Message), _messageTitle, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
                return null;
            }
            catch
            {
            }
            finally
            {
                // Runs on every exit, including the early returns, so the ribbon always reflects
                // the active document afterwards.
                LoggingHelper.LogDebug(this.GetType(), "_smartWordAddin.SetRibbonState(_smartWordAddin.ActiveDocument);");
                _smartWordAddin.SetRibbonState(_smartWordAddin.ActiveDocument);

                LoggingHelper.LogOperationEnd(this.GetType(), watchConnectionTime, "ConnectToTeamProject(bool isExternal = false)");
            }

            // Reached only when a non-Exception throw is swallowed by the bare catch above.
            return null;
        }
        /// <summary>
        /// Forwards a progress value to the current progress form.
        /// </summary>
        void TFSObjectFactory_SetProgressBarValue(int value)
        {
            _progressStatusForm.SetProgressBarValue(value);
        }
        /// <summary>
        /// Shows the stored progress form, or closes and disposes it; nothing happens when no form
        /// is stored.
        /// </summary>
        void TFSObjectFactory_ShowHideProgressBar(bool isShow)
        {
            try
            {
                if (_progressStatusForm == null)
                    return;

                if (isShow)
                {
                    _progressStatusForm.Show();
                }
                else
                {
                    // After Close and Dispose the field still refers to the disposed form; a later
                    // Show on it will throw, and that exception is caught here.
                    _progressStatusForm.Close();
                    _progressStatusForm.Dispose();
                }
            }
            catch(Exception)
            {
                // ignore, may occur if user has closed the windows when it is loading
            }
        }

        /// <summary>
        /// Validates the license
        /// </summary>
        /// <param name="userName">username or null(if not connected to TFS Server)</param>
        /// <returns>true if licence is valid</returns>
        bool connection_ValidLicense(string userName)
        {
            try
            {
                // The time of day is logged before and after UsageCompleted, and the difference
                // between the two is logged as its duration.
                TimeSpan spanStartDate = DateTime.Now.TimeOfDay;
                LoggingHelper.LogDebug(this.GetType(), "Start Creating Service Process at: "  + spanStartDate);

                // UsageCompleted is called with null on every check, before the reviewer-mode
                // shortcut.
                ServiceManager.UsageCompleted(null);
                TimeSpan spanEndDate = DateTime.Now.TimeOfDay;
                LoggingHelper.LogDebug(this.GetType(), "End Creating Service Process at: " + (spanEndDate - spanStartDate));

                // Reviewer mode accepts the license without any version or user validation.
                if (Globals.ThisAddIn.IsReviewerMode)
                {
                    return true;
                }
                // The version-based check runs only when the configuration flag is true, and it
                // uses the major and minor numbers of this assembly.
                if (ResourceReaderUtility.ReadBooleanFromConfiguration(ConfigurationValues.DoProductUpgradeValidation))
                {
                    LiscenceManager.Instance.Validate(LicenseUtility.SmartOfficeProducts.SmartWord4TFS, this.MajorVersion, this.MinorVersion);
                }
                // The raw user name goes through ExtractUserName first; the user-based check alone
                // decides the returned value.
                var recUserName = GeneralUtitlity.ExtractUserName(userName);
                return LiscenceManager.Instance.ValidateUserBasedLicense(recUserName, LicenseUtility.SmartOfficeProducts.SmartWord4TFS);
            }
            catch (Exception ex)
            {
                // Any exception during validation is logged and treated as an invalid license, so
                // the result is false.
                LoggingHelper.LogException(this.GetType(), ex);
                return false;
            }
            catch { LoggingHelper.LogException(this.GetType(), new Exception("unknown exception") ); return false; }
            finally
            {
                LoggingHelper.LogDebug(this.GetType(), "Validate finally block");
            }
        }

        /// <summary>
        /// Sets the auto tag button state
        /// </summary>
        /// <param name="state">buttons state for auto tag</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exception catch not required.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Reviewed having larger code, won't break it down.")]
        public static void SetAutoTagButtonState(bool state)
        {
            try
            {
                // The group and the button are both set to the same visibility; the method is
                // static, so it acts on the global ribbon without needing a helper instance.
                Globals.Ribbons.SmartOfficeRibbon.grpReverseEngineering.Visible = state;
                Globals.Ribbons.SmartOfficeRibbon.btnAutoTag.Visible = state;
            }
            catch (Exception ex)
            {
                // A failure, for example while the ribbon is not yet created, is only logged and
                // the caller is not told.
                LoggingHelper.LogException(typeof(SmartOfficeRibbonHelper), ex);
            }
        }

        /// <summary>
        /// Connection to Project Collection.
        /// </summary>
        internal void ConnectToProjectCollection()
        {
            // Same panel lookup as ConnectToTeamProject; with a panel of another type the ribbon
            // is disabled and nothing else happens.
            var smartPanelUc = (this._smartWordAddin.BaseUc ?? this._smartWordAddin.CreateBasePanelUc()) as SmartPanelUc;
            if (smartPanelUc == null)
            {
                this.DisableRibbonInCompareResultWindow();
                return;
            }
            var smartRibbon = this._smartWordAddin.SmartRibbon;

            ProcessTemplate processTemplate = null;

            try
            {               
                // The process-template object is created without a file name; the file-based
                // overload is used by LoadLocalProcessTemplate.
                processTemplate = TFSObjectFactory.CreateProcessTemplateObject();

                // The license handler is hooked before LoadProcessTemplate so that loading can
                // call processTemplate_ValidLicense.
                processTemplate.ValidLicense += new ProcessTemplate.LicenseValidation(processTemplate_ValidLicense);
            }
            catch (TFSObjectFactory.TFSObjectModelNotFoundException)
            {
                // Starts the same library download as the connection path, but without the
                // operation-timing log calls.
                try
                {
                    string myAppName = _smartWordAddin.Application.Name;
                    string updaterTitle = _messageTitle;

                    var libFolder = string.Empty;
                    libFolder = GeneralUtility.IsWinXPOrHigher() ? "TFS2010" : "TFS2015";
                    var wordClientDir = AppDomain.CurrentDomain.BaseDirectory + libFolder;

                    GeneralUtitlity.InvokeAutoUpdate(
                        $"{"downloadfiles"} {libFolder} {"\"" + wordClientDir + "\""} {"\"" + myAppName + "\""} {"\"" + updaterTitle + "\""}");
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogException(typeof(TFSObjectFactory), ex);
                }
            }
            catch { }

            // With no process template, because creation failed or the model was missing, the
            // method returns without refreshing the ribbon state.
            if (processTemplate == null)
            {
                return;
            }
            //// check if process template is valid(Licence file).
            if (!processTemplate.LoadProcessTemplate())
            {
                ////  Process Template Selection is cancelled
                return;
            }

            // Add the respective process template into the panel.
            smartPanelUc.SelectedProcessTemplate = processTemplate;

            // The schema wrapper is built before the dialog because PostLoadingProcess reaches it
            // through the progress form.
            ProcessTemplateSchema processTemplateSchema = new ProcessTemplateSchema(processTemplate);

            // Show the Process Template Selection.
            var progressStatusForm = new ProgressStatusForm();
            // The worker shares the ConnectionEstablished completion handler with
            // ConnectToTeamProject, but does its work in PostLoadingProcess.
            var worker = new BackgroundWorker { WorkerSupportsCancellation = true };
            try
            {
                // The form is the worker argument, so setting ProcessTemplateSchema on it is what
                // hands the schema to the background work.
                progressStatusForm.ProcessTemplateSchema = processTemplateSchema;
                progressStatusForm.SetProgressBarToMarquee();
                progressStatusForm.UpdateProgress("Loading...");
                worker.DoWork += PostLoadingProcess;
                worker.RunWorkerCompleted += ConnectionEstablished;
                worker.RunWorkerAsync(progressStatusForm);
                progressStatusForm.ShowDialog();
                progressStatusForm.Update();
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(this.GetType(), ex);
            }
            finally
            {
                worker.DoWork -= PostLoadingProcess;
                worker.RunWorkerCompleted -= ConnectionEstablished;
            }
            // The schema is read only after the modal dialog has closed, so it reflects the
            // background load.
            var schema = processTemplateSchema.GetSchema();
            if (schema == null)
            {
                //// Schema is null, Cancellation process started.
                return;
            }
            // Same order as the team-project path: compatibility prompt, repository check, panel
            // update, then embedding the schema XML.
            DocumentUtility.PromptForCompatibilityMode(Globals.ThisAddIn.ActiveDocument);
            this.CheckRepository(smartPanelUc);
            smartPanelUc.UpdateUi(schema);
            var schemaXml = schema.GetSchemaXml();
            DocumentUtility.EmbedUniqueXml(this._smartWordAddin.ActiveDocument, schemaXml, DocumentUtility.XmlSchema, DocumentUtility.XmlSchema);

            // The selected template is set again after UpdateUi, so the panel ends up holding this
            // template whatever UpdateUi did.
            smartPanelUc.SelectedProcessTemplate = processTemplate;

            if (processTemplate.Namespace != null)
            {
                // Only the last "/" is changed to ":" and only when it is after position 5;
                // "abc/defgh/ijk" (slash at 9) becomes "abc/defgh:ijk", while "ab/cd" or a
                // namespace with no slash (index -1) is kept as it is.
                int index = processTemplate.Namespace.LastIndexOf("/", StringComparison.Ordinal);
                string namespaceString = processTemplate.Namespace;
                if (index > 5)
                {
                    namespaceString = processTemplate.Namespace.Substring(0, index) + ":" +
                                  processTemplate.Namespace.Substring(index + 1);
                }

                if (smartPanelUc.Repository != null)
                {
                    if (smartPanelUc.Repository.EvlenoProperty != null)
                    {
                        // For a process-template connection the document property's
                        // ConnectionString holds this namespace-derived text rather than a server
                        // connection string.
                        smartPanelUc.Repository.EvlenoProperty.ConnectionString = namespaceString;
                    }
                    if (smartPanelUc.Repository.EvlenoSchema != null)
                    {
                        // Ribbon buttons change only when the namespace is not null and the
                        // repository already has a schema; the local-server buttons are hidden.
                        smartRibbon.ShowHideDesigningButtons(true);
                        smartRibbon.ShowHideAuthouringButtons(true);
                        smartRibbon.ShowHideLocalServerButtons(false);
                    }
                }
            }

            try
            {
                // A failure while fetching queries is ignored so that the ribbon state below is
                // still refreshed.
                smartRibbon.FetchQueries();
            }
            catch { }          
            // Runs only on the path that reaches the end; the early returns above leave the ribbon
            // state unchanged.
            this._smartWordAddin.SetRibbonState(this._smartWordAddin.ActiveDocument);
        }
        /// <summary>
        /// Validates the license
        /// </summary>
        /// <param name="userName">username or null(if not connected to TFS Server)</param>
        /// <returns>true if licence is valid</returns>
        bool processTemplate_ValidLicense(string userName)
        {

            // No try block here, so any exception from either call goes back to the process
            // template that raised ValidLicense; there is no reviewer-mode shortcut and the user
            // name is not passed through ExtractUserName.
            LiscenceManager.Instance.Validate(LicenseUtility.SmartOfficeProducts.SmartWord4TFS, this.MajorVersion, this.MinorVersion);
            // Validate is called for its effect; only the user-based check decides the returned
            // value.
            return LiscenceManager.Instance.ValidateUserBasedLicense(userName, LicenseUtility.SmartOfficeProducts.SmartWord4TFS);            
        }

        /// <summary>
        /// Load Local Process Template.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage(
            "Microsoft.Usage",
            "CA2214:DoNotCallOverridableMethodsInConstructors")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exception catch not required.")]
        internal void LoadLocalProcessTemplate()
        {
            // Same panel lookup as the other entry points; a panel of another type only disables
            // the ribbon.
            var smartPanelUc = (this._smartWordAddin.BaseUc ?? this._smartWordAddin.CreateBasePanelUc()) as SmartPanelUc;
            if (smartPanelUc == null)
            {
                this.DisableRibbonInCompareResultWindow();
                return;
            }

            string fileName;

            // check for the local process template xml.
            if (!OpenDialog(out fileName))
            {
                // A cancelled file dialog returns before any telemetry is started or the ribbon is
                // refreshed.
                return;
            }

            // The telemetry start marker and both dictionaries go to TelemeteryLogOperationEnd;
            // the metrics dictionary is sent empty.
            long start = LoggingHelper.TelemeteryLogOperationStart();
            Dictionary<string, string> process_template_details = new Dictionary<string, string>();
            Dictionary<string, double> process_template_metrics = new Dictionary<string, double>();
            // There is no handler here for a missing TFS object model, so such an exception goes
            // to the caller.
            var processTemplate = TFSObjectFactory.CreateProcessTemplateObject(fileName);

            var processTemplateSchema = new ProcessTemplateSchema(processTemplate);

            smartPanelUc.SelectedProcessTemplate = processTemplate;
            // The template is assigned and then read back from the panel, so the language comes
            // from whatever the panel holds after the assignment.
            if (smartPanelUc.SelectedProcessTemplate != null)
            {
                var processTemplateLanguage = smartPanelUc.SelectedProcessTemplate.GetProcessTemplateLanguage();
                if(!string.IsNullOrEmpty(processTemplateLanguage))
                {
                    // The language is recorded only when it is non-empty, so the telemetry details
                    // may have no entries.
                    process_template_details["ProcessTemplateLanguage"] = processTemplateLanguage;
                    LoggingHelper.Log(GetType(), "Process Template Language " + processTemplateLanguage);
                }
            }
            var smartRibbon = this._smartWordAddin.SmartRibbon;

            // The local schema is read on the calling thread, with no progress dialog; a null
            // schema skips all document and ribbon changes.
            var schema = processTemplateSchema.GetSchema();
            if (schema != null)
            {
                DocumentUtility.PromptForCompatibilityMode(Globals.ThisAddIn.ActiveDocument);
                this.CheckRepository(smartPanelUc);
                smartPanelUc.UpdateUi(schema);
                // The server connection is disposed once the local schema has been applied, and
                // the schema is then set on the panel directly.
                smartPanelUc.DisposeConnection();

                smartPanelUc.Schema = schema;

                var schemaXml = schema.GetSchemaXml();
                DocumentUtility.EmbedUniqueXml(this._smartWordAddin.ActiveDocument, schemaXml, DocumentUtility.XmlSchema, DocumentUtility.XmlSchema);

                // Buttons change only when the repository exists and has a schema; the
                // local-server buttons are hidden, as in the process-template path.
                if (smartPanelUc.Repository != null && smartPanelUc.Repository.EvlenoSchema != null)
                {
                    smartRibbon.ShowHideDesigningButtons(true);
                    smartRibbon.ShowHideAuthouringButtons(true);
                    smartRibbon.ShowHideLocalServerButtons(false);
                }
                
                try
                {
                    // Query-fetch failures are ignored so telemetry and the ribbon refresh still
                    // run.
                    smartRibbon.FetchQueries();
                }
                catch { }                
            }
            // The ribbon state is refreshed whether or not a schema was loaded.
            this._smartWordAddin.SetRibbonState(this._smartWordAddin.ActiveDocument);
            // The operation is logged as loading a process template, with the language detail when
            // one was found.
            LoggingHelper.TelemeteryLogOperationEnd(start, SmartWordOperations.SW_LoadProcessTemplate, process_template_details, process_template_metrics);

        }

        #endregion

    }
}
