/*
 * Parses the second command-line argument, a '|'-separated list of switches, into flags and
 * values, then turns them into operations run through the ribbon helper: running a saved query,
 * fetching work items and refreshing the document. The constructor sets the properties once.
 * ExecuteQuery, GetWorkItem and RefreshDocument each check their flag and, if it is set, add an
 * unstarted thread to a shared list. StartExecution later runs that list one thread after another.
 * Work item ids come inline, from a local file or from an http(s) download, and the parsed
 * container is cached in a field that later calls reuse.
 */
using SmartOffice.TFSLibrary;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using EVLENO.Utility;

namespace TalleFen
{
    public class ExternalInvocator
    {
        private readonly SmartOfficeRibbonHelper _ribbonHelper;
        /// <summary>
        /// GetWorkItem invokes this on a queued thread. It passes AllowGetLinkedWorkItems for both
        /// checkedGetLinkedWorkItem and allowGetLinkedWorkItems, IsReadOnlyReport for
        /// checkReadOnlyWorkItem and IsTree for allowGetHierarchy.
        /// </summary>
        public delegate void GetWorkItemExternalInvocator(List<WorkItemWrapper> list, GetWorkItemParametersContainer getWorkItemParametersContainer, bool checkedGetLinkedWorkItem, bool checkReadOnlyWorkItem, bool allowGetLinkedWorkItems,
            bool allowGetHierarchy, bool isExplicityHierarchy);
        private const string RegexCustomParameter = @"{[^}]*}";
        /// <summary>
        /// Holds threads that are created but not started by the queueing methods; StartExecution
        /// starts them in list order.
        /// </summary>
        private List<Thread> _operationsThreads;
        /// <summary>
        /// Caches the result of GetWorkItemParametersContainer() once a parse yields at least one
        /// entry; later calls reuse it and the queued get passes it on.
        /// </summary>
        private GetWorkItemParametersContainer _getWorkItemParametersContainer;
        /// <summary>
        /// Must be assigned before GetWorkItem runs; if it is null at that point, no get operation
        /// is queued.
        /// </summary>
        public GetWorkItemExternalInvocator GetWorkItemExternal;

        public ExternalInvocator(SmartOfficeRibbonHelper sorh, string[] args)
        {
            try
            {
                // args[0] is ignored and only args[1] carries the switches, e.g.
                // "/rf|/gt:12,34|/ro:n". With fewer than two entries the constructor returns with
                // every flag false, and the finally block still logs.
                List<string> customParameters = GetCustomParameters(args);
                if (customParameters == null) return;

                // Presence switches are found by a case-insensitive substring match anywhere in a
                // piece, so "/RF" sets IsRefresh; no value is read for them.
                IsRefresh = customParameters.Any(a => a.ToLower().Contains("/" + CommandLineParameters.Rf.ToString().ToLower()));
                IsOneHop = customParameters.Any(a => a.ToLower().Contains("/" + CommandLineParameters.Dl.ToString().ToLower()));
                IsTree = customParameters.Any(a => a.ToLower().Contains("/" + CommandLineParameters.Tr.ToString().ToLower()));
                IsExplicitHierarchy = customParameters.Any(a => a.ToLower().Contains("/" + CommandLineParameters.Eh.ToString().ToLower()));
                string parameterValue;
                // Valued switches need a colon, so "/cn" without ':' leaves IsConnection false.
                IsConnection = GetParameterValue(customParameters, CommandLineParameters.Cn, out parameterValue);
                if (IsConnection) ConnectionString = parameterValue;
                IsGet = GetParameterValue(customParameters, CommandLineParameters.Gt, out parameterValue);
                if (IsGet) GetWiParamValue = parameterValue;

                IsQuery = GetParameterValue(customParameters, CommandLineParameters.Qy, out parameterValue);
                if (IsQuery) QueryPath = parameterValue;

                // A bare "/ro" turns read-only on. "/ro:y" in any case keeps it on, any other
                // non-empty value such as "/ro:n" turns it off, and an empty value after the colon
                // leaves it on.
                IsReadOnlyReport = customParameters.Any(a => a.ToLower().Contains("/" + CommandLineParameters.Ro.ToString().ToLower()));
                if (GetParameterValue(customParameters, CommandLineParameters.Ro, out parameterValue) && !string.IsNullOrEmpty(parameterValue))
                {
                    IsReadOnlyReport = parameterValue.ToLower() == "y";
                }

                _ribbonHelper = sorh;
            }
            catch (Exception ex)
            {
                // A failure, such as a null args array, is logged here; flags not yet set stay
                // false.
                LoggingHelper.LogException(GetType(), ex);
            }
            finally
            {
                LogInformation();
            }
        }

        private List<string> GetCustomParameters(string[] args)
        {
            if (args.Count() <= 1) return null;
            // Pieces are not trimmed here; GetParameterValue trims only the value part.
            return args[1].Split('|').ToList();
        }

        private bool IsOneHop { get; set; }
        private bool IsTree { get; set; }
        /// <summary>
        /// Either /dl or /tr allows linked items; only /tr also enables the hierarchy that
        /// GetWorkItem passes on.
        /// </summary>
        private bool AllowGetLinkedWorkItems { get { return IsOneHop || IsTree; } }
        public bool IsConnection { get; private set; }
        public bool IsRefresh { get; private set; }
        public bool IsQuery { get; private set; }
        public bool IsGet { get; private set; }
        public string ConnectionString { get; private set; }

        private List<Thread> OperationsThreads
        {
            get
            {
                return _operationsThreads ?? (_operationsThreads = new List<Thread>());
            }
        }

        /// <summary>
        /// Resolves the /gt value in stages and returns the first stage that yields at least one
        /// entry: inline ids, then JSON from a file, then plain ids from that file's text. A value
        /// that is an http or https URL is downloaded to a file first. An empty result or any
        /// exception gives null.
        /// </summary>
        private GetWorkItemParametersContainer GetWorkItemParametersContainer()
        {
            try
            {
                if (!string.IsNullOrEmpty(GetWiParamValue))
                {
                    // An inline value like "12,34 5" succeeds here. A path or URL is one
                    // non-numeric piece, so GetIdsFromText returns null and the file stages run.
                    GetWorkItemParametersContainer result = _getWorkItemParametersContainer ?? GetIdsFromText(GetWiParamValue);
                    if (result != null && result.ListForGetWorkItem.Count > 0)
                    {
                        LoggingHelper.LogDebug(GetType(), "Inline Comma Seperated Value: " + GetWiParamValue);
                        return _getWorkItemParametersContainer = result;
                    }

                    if (Uri.TryCreate(GetWiParamValue, UriKind.Absolute, out Uri uriParsed) && (uriParsed.Scheme == Uri.UriSchemeHttp || uriParsed.Scheme == Uri.UriSchemeHttps))
                    {
                        // GetWiParamValue is replaced by the temp file path, so a later call reads
                        // that file without downloading again. A failed download leaves an empty
                        // string, which File.Exists rejects.
                        GetWiParamValue = GetFile(GetWiParamValue);
                    }

                    if (!File.Exists(GetWiParamValue)) return null;
                    String getWiParamText = File.ReadAllText(GetWiParamValue);
                    String rawWiParamText = getWiParamText;
                    // Every CRLF, tab and space is removed from the text used for the JSON parse;
                    // the plain id list below reads the original text, so line breaks and
                    // "id rev" pairs still separate entries there.
                    getWiParamText = getWiParamText.Replace("\r\n", string.Empty);
                    getWiParamText = getWiParamText.Replace("\t", string.Empty);
                    getWiParamText = getWiParamText.Replace(" ", string.Empty);

                    try
                    {
                        result = SmartOffice.TFSRestClient.RestUtility.DeserializeObject<GetWorkItemParametersContainer>(getWiParamText);
                        if (result != null && result.ListForGetWorkItem.Count > 0)
                        {
                            LoggingHelper.LogDebug(GetType(), $"Json Cast into Object: {GetWiParamValue}");
                            return _getWorkItemParametersContainer = result;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A JSON failure is only logged; the plain id parse below still runs.
                        LoggingHelper.LogDebug(GetType(), $"Unable to Cast Json object: {getWiParamText}");
                        LoggingHelper.LogDebug(GetType(), ex.Message);
                    }

                    // Used only when the JSON yields nothing; line breaks and commas separate ids
                    // here.
                    result = _getWorkItemParametersContainer ?? GetIdsFromText(rawWiParamText);
                    if (result != null && result.ListForGetWorkItem.Count > 0)
                    {
                        return _getWorkItemParametersContainer = result;
                    }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Splits on CRLF and commas, drops empty pieces and turns each piece into a work item id
        /// with an optional revision. For example, "12,34 5" gives id 12 with no revision and id 34
        /// with revision "5", and "34+5" reads the same as "34 5". A single piece that is neither a
        /// number nor a number followed by a revision makes the whole result null.
        /// </summary>
        private GetWorkItemParametersContainer GetIdsFromText(string input)
        {
            string[] lines = input.Split(new[] { "\r\n", "," }, StringSplitOptions.RemoveEmptyEntries);
            if (!lines.Any()) return null;
            GetWorkItemParametersContainer container = new GetWorkItemParametersContainer
            {
                ListForGetWorkItem = new List<GetWorkItemParameters>()
            };
            List<GetWorkItemParameters> result = container.ListForGetWorkItem;
            foreach (string line in lines)
            {
                try
                {
                    int workItemId;
                    string revisionId = null;
                    // A plain number, with surrounding whitespace allowed, needs no revision.
                    if (!int.TryParse(line.TrimStart().TrimEnd(), out workItemId))
                    {
                        string[] words = line.Split(' ', '+');
                        if (words.Count() > 1)
                        {
                            // The first word is not trimmed, so a piece such as " 34 5" splits
                            // into an empty first word and is skipped.
                            if (!int.TryParse(words[0], out workItemId)) continue;
                            revisionId = words[1];
                            revisionId = revisionId.TrimStart().TrimEnd();
                        }
                        else if (lines.Count() == 1)
                        {
                            // This applies only to single-piece input, and it is how a path or URL
                            // given to the inline parse is rejected.
                            return null;
                        }
                    }

                    GetWorkItemParameters getWorkItemParameters = new GetWorkItemParameters();
                    result.Add(getWorkItemParameters);
                    // Ids are stored as invariant-culture strings.
                    getWorkItemParameters.WorkItemId = workItemId.ToString(CultureInfo.InvariantCulture);
                    getWorkItemParameters.RevisionId = revisionId;
                }
                catch
                {
                }
            }
            return container;
        }

        private List<string> GetRevIdsFromText(string input)
        {
            List<string> result = new List<string>();
            string[] lines = input.Split(new[] { "," }, StringSplitOptions.None);
            foreach (var ln in lines)
            {
                try
                {
                    int workItemId;
                    string[] words = ln.Split(' ', '+');
                    if (words.Count() > 1)
                    {
                        bool ok = int.TryParse(words[0], out workItemId);
                        if (ok)
                        {
                            string revisonId = ln.TrimStart().TrimEnd();
                            result.Add(revisonId);
                        }
                    }
                }
                catch
                {
                }
            }
            return result;
        }

        /// <summary>
        /// Holds the raw /gt value until a URL download replaces it with the local temp file path.
        /// </summary>
        private string GetWiParamValue { get; set; }
        public bool IsReadOnlyReport { get; private set; }
        public bool IsExplicitHierarchy { get; private set; }
        private string QueryPath { get; set; }
        /// <summary>
        /// The parsing never sets this; AreNewArgumentsSame copies it onto its comparison instance.
        /// </summary>
        public bool Executed { get; set; }

        /// <summary>
        /// Returns true when a piece contains "/xx:" with the switch's lowercased name, and sets
        /// parameterValue to the trimmed text after that piece's first colon; otherwise it returns
        /// false with an empty value. For example, "/gt:C:\ids.txt" yields "C:\ids.txt", because
        /// only the first colon splits.
        /// </summary>
        private bool GetParameterValue(List<string> args, CommandLineParameters commandLineParameter, out string parameterValue)
        {
            bool result = false;
            parameterValue = string.Empty;
            try
            {
                // The first piece containing "/xx:" wins; the returned value, including paths and
                // connection strings, keeps its original case.
                string foundLine = args.FirstOrDefault(a => a.ToLower().Contains("/" + commandLineParameter.ToString().ToLower() + ":"));
                if (!string.IsNullOrEmpty(foundLine))
                {
                    string arg = foundLine;
                    parameterValue = arg.Substring(arg.IndexOf(':') + 1);
                    parameterValue = parameterValue.TrimStart().TrimEnd();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            return result;
        }

        /// <summary>
        /// Switches are matched through the lowercased member name, so Gt is written "/gt"; the
        /// Description text plays no part in the parsing here.
        /// </summary>
        private enum CommandLineParameters
        {
            [Description("Connection")]
            Cn = 1,
            [Description("Refresh")]
            Rf = 2,
            [Description("Get Work Item")]
            Gt = 3,
            [Description("Query")]
            Qy = 4,
            [Description("Read Only Reports")]
            Ro = 5,
            [Description("One Hop for Get Work Item")]
            Dl = 6,
            [Description("Complete Tree for Get Work Item")]
            Tr = 7,
            [Description("Explicit Hierarchy of Get Work Item")]
            Eh = 8,
        }

        /// <summary>
        /// Called from the constructor's finally block, so it logs even after an early return or a
        /// failure; logging errors are ignored.
        /// </summary>
        private void LogInformation()
        {
            try
            {
                LoggingHelper.LogDebug(GetType(), "Refresh: " + IsRefresh.ToString());

                LoggingHelper.LogDebug(GetType(), "Is Connection: " + IsConnection.ToString());
                LoggingHelper.LogDebug(GetType(), "Connection String: " + ConnectionString);

                LoggingHelper.LogDebug(GetType(), "Is Query: " + IsQuery.ToString());
                LoggingHelper.LogDebug(GetType(), "Query Parameter Value: " + QueryPath);

                LoggingHelper.LogDebug(GetType(), "Is Get: " + IsGet.ToString());
                LoggingHelper.LogDebug(GetType(), "Get work item parameter value: " + GetWiParamValue);
                LoggingHelper.LogDebug(GetType(), "Read only: " + IsReadOnlyReport.ToString());
            }
            catch
            {
            }
        }

        /// <summary>
        /// Searches the query tree depth-first for the entry whose QueryHierarchy equals QueryPath,
        /// ignoring case. A parent is checked before its children, and its children before later
        /// siblings, so the first match in that order wins. An exception is logged and makes the
        /// current level return null.
        /// </summary>
        private QueryInfo GetQueryInfo(List<QueryInfo> queryInfos)
        {
            try
            {
                foreach (var queryInfo in queryInfos)
                {
                    if (queryInfo.QueryHierarchy != null && queryInfo.QueryHierarchy.ToLower() == QueryPath.ToLower())
                    {
                        return queryInfo;
                    }

                    List<QueryInfo> subQueries = queryInfo.Queries;
                    QueryInfo subQuery = GetQueryInfo(subQueries);
                    if (subQuery != null) return subQuery;
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }

            return null;
        }

        #region Public Methods
        public GetWorkItemParameters GetWorkItemParameterses { get; set; }

        /// <summary>
        /// Builds a second instance from the new arguments and compares public properties with
        /// dynamic !=, so strings and bools compare by value, returning false at the first
        /// difference. Executed is copied across first so it never counts as a difference. Only
        /// public properties are read, so the /gt value, the query path and the /dl and /tr flags
        /// take no part. The constructor never sets GetWorkItemParameterses, so on the new instance
        /// it is null.
        /// </summary>
        public bool AreNewArgumentsSame(string[] commandLineArgs)
        {
            ExternalInvocator eiForCompare = new ExternalInvocator(_ribbonHelper, commandLineArgs);
            eiForCompare.Executed = Executed;
            PropertyInfo[] properties = eiForCompare.GetType().GetProperties();
            foreach (var property in properties)
            {
                object newProp = property.GetValue(eiForCompare, null);
                object runningProp = GetType().GetProperty(property.Name).GetValue(this, null);
                if ((dynamic)newProp != (dynamic)runningProp)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs the queued operations one after another on one extra thread and returns to the
        /// caller at once. Each thread is started and then spun on until it ends before the next
        /// one starts, so they run in the order of the queueing calls.
        /// </summary>
        public void StartExecution()
        {
            try
            {
                Thread startingThread = new Thread(() =>
                {
                    foreach (var thread in OperationsThreads)
                    {
                        thread.Start();
                        while (thread.IsAlive) ;
                    }
                });
                startingThread.Start();
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
        }

        public void ConnectToTeamProject(bool isNonSmartTemplateOrDocument)
        {
            try
            {
                // Forwards to the ribbon helper; failures are logged, not rethrown.
                _ribbonHelper.ConnectToTeamProjectExternal(isNonSmartTemplateOrDocument);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
        }

        public void ExecuteQuery(ConnectionInfo connectionInfo)
        {
            long telemetryId = LoggingHelper.TelemeteryLogOperationStart();
            try
            {
                // Nothing is queued when IsQuery is false or no query in the selected team
                // project's process template matches the path. The lookup happens now, but the
                // query only runs when StartExecution reaches its thread.
                if (!IsQuery) return;
                List<QueryInfo> queryInfos = connectionInfo.SelectedTeamProject.ProcessTemplate.Queries;
                QueryInfo queryInfo = GetQueryInfo(queryInfos);
                if (queryInfo == null) return;
                var startingThread = new Thread(() =>
                {
                    _ribbonHelper.ExecuteQuery(queryInfo, this);
                });
                OperationsThreads.Add(startingThread);
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            finally
            {
                // The telemetry end is logged on every path, early returns included, with empty
                // properties and metrics.
                var properties = new Dictionary<string, string>();
                var metrics = new Dictionary<string, double>();
                LoggingHelper.TelemeteryLogOperationEnd(telemetryId, SmartWordOperations.ExternalInvocator_ExecuteQuery, properties, metrics);
            }
        }

        public void GetWorkItem(ConnectionInfo connectionInfo)
        {
            long telemetryId = LoggingHelper.TelemeteryLogOperationStart();
            try
            {
                // Resolving the container may download a file; it also fills the cache field that
                // the queued call passes on.
                var containerForGetWorkItem = GetWorkItemParametersContainer();
                // Nothing happens unless /gt was given, its value resolves to a non-empty
                // container, and the connection is in the Connected state.
                if (!IsGet || containerForGetWorkItem == null || connectionInfo == null || connectionInfo.State != ConnectionState.Connected)
                    return;
                List<WorkItemWrapper> wiList = new List<WorkItemWrapper>();
                if (containerForGetWorkItem.ListForGetWorkItem == null ||
                    !containerForGetWorkItem.ListForGetWorkItem.Any()) return;
                var list = containerForGetWorkItem.GetTopLevelWorkItemIds();
                // Entries with a positive Value are fetched at that revision and those with a
                // negative Value at their current state; a Value of exactly 0 falls in neither
                // group.
                var filterTopLevelWIWithRevId = (from entry in list where entry.Value > 0 select entry).ToList();
                var filterTopLevelWIWithOutRevId = from entry in list where entry.Value < 0 select entry;
                // Both arrays come from the same materialized list, so topLevelWIWithRevId[i]
                // stays paired with oldRevIds[i].
                var topLevelWIWithRevId = filterTopLevelWIWithRevId.Select(kvp => kvp.Key).ToArray();
                var oldRevIds = filterTopLevelWIWithRevId.Select(kvp => kvp.Value).ToArray();
                var topLevelWIWithOutRevId = filterTopLevelWIWithOutRevId.Select(kvp => kvp.Key).ToList();
                var teamProject = connectionInfo.SelectedTeamProject;
                if (topLevelWIWithRevId.Count() > 0)
                {
                    var wiFetchedWithOldRevIds = teamProject.GetWorkItemByQueryWithRevIds(topLevelWIWithRevId, oldRevIds);
                    wiList.AddRange(wiFetchedWithOldRevIds);
                }
                if (topLevelWIWithOutRevId.Count > 0)
                {
                    // Only ids without a revision are deduplicated; an id listed twice with
                    // revisions is requested twice.
                    int[] topLevelIds = topLevelWIWithOutRevId.Distinct().ToArray();
                    var wisFetched = teamProject.GetWorkItemByQuery(topLevelIds);
                    wiList.AddRange(wisFetched);
                }
                // Wrappers without a WorkItemUri are dropped before the hand-off.
                List<WorkItemWrapper> workItemWrappers = wiList.Where(wi => wi.WorkItemUri != null).ToList();
                if (GetWorkItemExternal != null)
                {
                    Thread startingThread = new Thread(() =>
                    {
                        // /dl alone gives linked items without hierarchy, while /tr gives both,
                        // because AllowGetLinkedWorkItems is true for either switch.
                        GetWorkItemExternal(workItemWrappers, _getWorkItemParametersContainer, AllowGetLinkedWorkItems, IsReadOnlyReport, AllowGetLinkedWorkItems, IsTree, IsExplicitHierarchy);
                    });

                    OperationsThreads.Add(startingThread);
                }

            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }
            finally
            {
                var properties = new Dictionary<string, string>();
                var metrics = new Dictionary<string, double>();
                LoggingHelper.TelemeteryLogOperationEnd(telemetryId, SmartWordOperations.ExternalInvocator_GetWorkItem, properties, metrics);
            }
        }

        /// <summary>
        /// Downloads the whole response into memory, writes it to a new temp file and returns that
        /// path; any failure returns an empty string.
        /// </summary>
        private String GetFile(String getWiParamValue)
        {
            try
            {
                WebClient myWebClient = new WebClient();
                string tempFile = Path.GetTempFileName();

                var data = myWebClient.DownloadData(getWiParamValue);
                var stream = new MemoryStream(data);

                var fileStream = new FileStream(tempFile, FileMode.Create, FileAccess.Write);
                stream.WriteTo(fileStream);
                fileStream.Close();
                stream.Close();

                return tempFile;
            }
            catch (Exception) { }
            return string.Empty;
        }

        /// <summary>
        /// Queues a document refresh through the ribbon helper when /rf was given; exceptions here
        /// are swallowed without logging, unlike in the other operations.
        /// </summary>
        public void RefreshDocument()
        {
            long telemetryId = LoggingHelper.TelemeteryLogOperationStart();
            try
            {
                if (IsRefresh)
                {
                    Thread startingThread = new Thread(() =>
                    {
                        _ribbonHelper.RefreshDocument(false, false);
                    });
                    OperationsThreads.Add(startingThread);
                }
            }
            catch
            {
            }
            finally
            {
                var properties = new Dictionary<string, string>();
                var metrics = new Dictionary<string, double>();
                LoggingHelper.TelemeteryLogOperationEnd(telemetryId, SmartWordOperations.ExternalInvocator_RefreshDocument, properties, metrics);
            }
        }
        #endregion
    }
}
