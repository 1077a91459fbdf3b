/*
 * Fills the Query ribbon menu from the selected process template and builds a nested menu of query
 * folders and query buttons. FetchQueries can reopen the connection and reload the queries before
 * it passes them to FillQueryMenu. FillQueryMenu calls CreateQueryButtons recursively for each
 * entry and always ends the menu with a Refresh button. The Refresh button clears both cached
 * query hierarchies, fetches again from the server and rebuilds the query panel. Each query button
 * carries a QueryInfo in its Tag, holding the query text with the project name replaced by a
 * placeholder and its slash-separated path. LicenseValidation decides from the LiscenceManager
 * flags whether the add-in may run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using SmartOffice.TFSLibrary;
using SmartOffice.Word.OpenXml.BusinessLogic;
using TalleFen.UC;
using EVLENO.BaseWordAddIn;
using EVLENO.Utility;
using Microsoft.Office.Tools.Ribbon;
using SmartOffice.TFSComponent.UC;
using Microsoft.Office.Interop.Word;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.XSD;
using LMLib;
using SmartOffice.TFSComponent;
using SmartOffice.Word.BusinessLogic;
using SmartOffice.Word.TemplateLibrary;
using System.Xml.Serialization;
using SmartWordInterface;


namespace TalleFen 
{
    public partial class SmartOfficeRibbon : BaseSmartRibbon
    {

        /// <summary>
        /// Clears and refills the query menu as a side effect; the method returns null on every
        /// path, and any exception is logged.
        /// </summary>
        public override XDocument FetchQueries(bool fromServer = false)
        {
            try
            {
                var smartPanelUc = SmartWordAddin.BaseUc as SmartPanelUc;
                if (smartPanelUc == null)
                    return null;

                menuQuery.Items.Clear();

                // Records whether a team project is selected, because FillQueryMenu uses this to
                // decide whether to unwrap a single top-level entry.
                bool connectedToTeamProject = false;
                if (smartPanelUc.CurrentConnection != null)
                    connectedToTeamProject = smartPanelUc.CurrentConnection.SelectedTeamProject != null;

                // With fromServer set, the queries are reloaded from the connection before the
                // menu is filled; otherwise the queries already held by the process template are
                // used.
                if (fromServer)
                {
                    if (smartPanelUc.CurrentConnection != null)
                        smartPanelUc.CurrentConnection.Open();
                    smartPanelUc.SelectedProcessTemplate.GetQueries();
                }

                if (smartPanelUc.SelectedProcessTemplate != null)
                {
                    var queries = smartPanelUc.SelectedProcessTemplate.Queries;

                    // With no queries, the menu stays empty and gets no Refresh button either.
                    if (queries.Count > 0)
                    {
                        FillQueryMenu(queries, connectedToTeamProject);
                    }
                }
            }
            catch (Exception err)
            {
                LoggingHelper.LogException(GetType(), err);
            }
            return null;
        }

        /// <summary>
        /// XML variant: each child of the root becomes a menu entry, and the root's name attribute
        /// is the starting path. For example, root "Root" with query "Active" gives the path
        /// "Root/Active".
        /// </summary>
        internal void FillQueryMenu(XDocument queryDocument)
        {
            if (queryDocument == null)
                return;

            // A null Root, or a root without a name attribute, throws here, because this overload
            // has no try block.
            foreach (var element in queryDocument.Root.Elements())
            {
                var queryHierarchy = queryDocument.Root.Attribute("name").Value;
                RibbonControl button = CreateQueryButtons(element, queryHierarchy);
                menuQuery.Items.Add(button);
            }

            // Add refresh button
            var btnRefresh = Factory.CreateRibbonButton();
            btnRefresh.Label = "Refresh";
            btnRefresh.ScreenTip = "Refresh to get the latest Queries from the Team Project";
            btnRefresh.Click += QueryRefreshButtonClick;
            var refreshImage = ResourceReaderUtility.ReadResourceImage(Assembly.GetExecutingAssembly(), "TalleFen.Resources.icon.query.Refresh.png");
            btnRefresh.Image = refreshImage;
            menuQuery.Items.Add(btnRefresh);

        }

        /// <summary>
        /// List variant of the menu fill; any exception stops the filling, leaving whatever items
        /// were already added.
        /// </summary>
        internal void FillQueryMenu(List<QueryInfo> queryInfo, bool connectedToTeamProject)
        {
            try
            {
                if (queryInfo == null || queryInfo.Count == 0)
                    return;

                List<QueryInfo> queries = null;
                // With exactly one entry and a connected team project, that entry's children
                // become the top level of the menu. For example, one entry "Shared Queries"
                // holding "Active" and "Closed" shows those two directly instead of a single
                // folder.
                if (queryInfo.Count == 1 & connectedToTeamProject)
                {
                    var firstQueryInfo = queryInfo.FirstOrDefault();
                    if (firstQueryInfo != null)
                        queries = firstQueryInfo.Queries;
                }
                else
                {
                    queries = queryInfo;
                }

                foreach (var queryGroup in queries)
                {
                    // An empty starting path means top-level items get their bare name as the
                    // path, because the QueryInfo overload adds a separator only to a non-empty
                    // path.
                    string queryHierarchy = string.Empty;
                    RibbonControl queryButtons = CreateQueryButtons(queryGroup, queryHierarchy);
                    menuQuery.Items.Add(queryButtons);
                }

                // Add refresh button
                var btnQueryRefresh = Factory.CreateRibbonButton();
                btnQueryRefresh.Label = "Refresh";
                btnQueryRefresh.ScreenTip = "Refresh to get the latest Queries from the Team Project";
                btnQueryRefresh.Click += QueryRefreshButtonClick;
                var refreshImage = ResourceReaderUtility.ReadResourceImage(Assembly.GetExecutingAssembly(), "TalleFen.Resources.icon.query.Refresh.png");
                btnQueryRefresh.Image = refreshImage;
                menuQuery.Items.Add(btnQueryRefresh);
            }
            catch { }
        }



        /// <summary>
        /// Returns true in reviewer mode or when the product, SmartOffice or trial activation flag
        /// is set, and false otherwise or when reading the flags throws.
        /// </summary>
        public bool LicenseValidation()
        {
            // This runs before _isReviewerMode is read below.
            SetRibbonForReviwerMode();

            // In reviewer mode, the activation flags are set on the shared LiscenceManager
            // instance and true is returned before the try block, so no warning is logged on this
            // path.
            if (_isReviewerMode !=null && _isReviewerMode == true)
            {
                LiscenceManager.Instance.ProductActivated = true;
                LiscenceManager.Instance.SmartOfficeActivated = true;
                LiscenceManager.Instance.IsReviewerMode = true;
                return true;
            }

            bool isValidLicense = false;
            bool isLogEntry = false;
            
            try
            {
                if (LiscenceManager.Instance.ProductActivated || LiscenceManager.Instance.SmartOfficeActivated)
                {
                    isValidLicense = true;
                }
                else
                {
                    if (LiscenceManager.Instance.TrialPeriodExpired)
                    {
                    }
                }

                // An already activated trial also counts as valid, even when neither activation
                // flag was set.
                if (LiscenceManager.Instance.IsTrialLicenseAlreadyActivated)
                {
                    isValidLicense = true;
                }
                return isValidLicense;
            }
            catch
            {
                return false;
            }
            finally
            {
                // The finally block also runs after the catch returns false, so an exception
                // during the check is logged as an expired or missing license too.
                if (isValidLicense == false)
                {
                    LoggingHelper.LogWarning(this.GetType(), "Trial/Licensing Expired or not available");
                    if (LiscenceManager.Instance.IsLicenseCheckFromWindowActivate == false)
                    {
                    }
                }
            }
        }


        /// <summary>
        /// Refresh handler. It reopens the connection, clears the cached query hierarchy on both
        /// the connection and the process template, reloads the queries from the server and
        /// rebuilds the query user control. Errors are shown in a message box.
        /// </summary>
        private void QueryRefreshButtonClick(object sender, RibbonControlEventArgs e)
        {
            try
            {
                var smartPanelUc = SmartWordAddin.BaseUc as SmartPanelUc;
                if (smartPanelUc == null || smartPanelUc.CurrentConnection == null)
                    return;

                // First we are open connetion.
                smartPanelUc.CurrentConnection.OpenExistingConnection();
                smartPanelUc.CurrentConnection.RefreshConnection(true);
                // Both cached copies are cleared so that FetchQueries(true) cannot rebuild the
                // menu from stale data.
                smartPanelUc.CurrentConnection.QueryHierarchyXml = null;
                smartPanelUc.SelectedProcessTemplate.Queries = new List<QueryInfo>();
                smartPanelUc.SelectedProcessTemplate.QueryHierarchyXml = null;
                FetchQueries(true);
                // The existing QueryUC, if any, refreshes its cache and is then removed from the
                // panel. ShowQueryUc brings a query view back into the panel.
                var queryUc = smartPanelUc.Controls.OfType<QueryUC>().FirstOrDefault();
                if (queryUc != null)
                {
                    queryUc.RefreshCache();

                    smartPanelUc.Controls.Remove(queryUc);
                    smartPanelUc.CurrentConnection.OpenExistingConnection();
                    // Since we are removing and instance of Query UserControl we need to bring 
                    // it back in Query Section when refresh is clicked
                    this.SmartOfficeRibbonHelper.ShowQueryUc();
                }
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message, SmartWordAddin.MessageTitle, MessageBoxButtons.OK,
                                            MessageBoxIcon.Error);
            }
            finally
            {
                // The ribbon state is recomputed for the active document whether the refresh
                // succeeded or failed.
                SmartWordAddin.SetRibbonState(SmartWordAddin.ActiveDocument);
            }
        }

        /// <summary>
        /// XML overload: an element whose local name contains "query" becomes a button, and a
        /// non-root element whose local name contains "folder" becomes a dynamic submenu built by
        /// recursion. Any other element yields null, and callers skip null results.
        /// </summary>
        public RibbonControl CreateQueryButtons(XElement element, string queryHierarchy)
        {
            var smartPanelUc = SmartWordAddin.BaseUc as SmartPanelUc;
            ProjectInfo info = null;
            if (smartPanelUc != null)
            {
                var conn = smartPanelUc.CurrentConnection;
                // Project info, when available, is used only to turn the project name in the query
                // text into a placeholder.
                if (conn != null) info = conn.GetProjectInfo();
            }

            if (element.Name.LocalName.Contains("query"))
            {
                try
                {
                    var queryButton = Factory.CreateRibbonButton();
                    string queryName = element.Attribute("name").Value;
                    string queryId = element.Attribute("id").Value;
                    string queryType = element.Attribute("type").Value;
                    string queryText = element.Value;
                    if (info != null)
                        queryText = queryText.Replace("'" + info.ProjectName, "'$$PROJECTNAME$$");

                    queryButton.Label = queryName;
                    queryButton.Click += BtnQueryClick;

                    // In this overload the separator is always added. For example, a path of
                    // "Root" plus the query "Active" gives "Root/Active".
                    queryHierarchy += "/" + queryName;
                    var tag = new QueryInfo(queryText, queryName, queryId, queryHierarchy, queryType);
                    queryButton.Tag = tag;

                    // The icon resource name is built from QueryIcon and the query type, so each
                    // type needs a matching .ico resource.
                    var img = ResourceReaderUtility.ReadResourceImage(Assembly.GetExecutingAssembly(), QueryIcon + queryType + ".ico");

                    queryButton.Image = img;
                    // Only the types Tree, OneHop and List get a SuperTip; any other type leaves
                    // it unset.
                    switch (queryType)
                    {
                        case "Tree":
                            queryButton.SuperTip = "Tree of Work Items";
                            break;
                        case "OneHop":
                            queryButton.SuperTip = "Work Items and Direct Links";
                            break;
                        case "List":
                            queryButton.SuperTip = "Flat List of Work Items";
                            break;
                    }
                    return queryButton;
                }
                catch
                {
                    return null;
                }
            }
            // The Parent check means a folder element is built only when it is not the document
            // root.
            if (element.Name.LocalName.Contains("folder") && element.Parent != null)
            {
                string name = element.Attribute("name").Value;
                var queryMenu = Factory.CreateRibbonMenu();
                queryMenu.Label = name;
                queryMenu.Dynamic = true;
                var img = ResourceReaderUtility.ReadResourceImage(Assembly.GetExecutingAssembly(), "TalleFen.Resources.icon.query.Folder.png");
                queryMenu.Image = img;
                queryHierarchy += "/" + name;

                // An empty folder still appears, as a submenu with no items.
                if (!element.HasElements)
                {
                    return queryMenu;
                }
                foreach (var childElem in element.Elements())
                {
                    // Each child's menu label is reset to its own name attribute; this local
                    // variable holds only the name, not the full path.
                    var childQueryHierarchy = childElem.Attribute("name").Value;
                    RibbonControl newMenu = CreateQueryButtons(childElem, queryHierarchy);
                    if (newMenu != null)
                    {
                        // Check if folder type
                        var menu = newMenu as RibbonMenu;
                        if (menu != null)
                        {
                            menu.Label = childQueryHierarchy;
                        }
                        else
                        {
                            (newMenu as RibbonButton).Label = childQueryHierarchy;
                        }
                        queryMenu.Items.Add(newMenu);
                    }
                }
                return queryMenu;
            }
            return null;
        }

        /// <summary>
        /// QueryInfo overload of the recursive builder. A Query definition becomes a button, a
        /// Folder definition becomes a dynamic submenu, and anything else, or any exception, yields
        /// null.
        /// </summary>
        public RibbonControl CreateQueryButtons(QueryInfo query, string queryHierarchy)
        {
            try
            {
                var smartPanelUc = SmartWordAddin.BaseUc as SmartPanelUc;
                ProjectInfo info = null;
                if (smartPanelUc != null)
                {
                    var conn = smartPanelUc.CurrentConnection;
                    if (conn != null) info = conn.GetProjectInfo();
                }
                // it is a query with actual query text
                if (query.QueryDefination == QueryDefination.Query)
                {
                    try
                    {
                        var queryButton = Factory.CreateRibbonButton();
                        string queryName = query.QueryName;
                        string queryId = query.QueryId;
                        string queryType = query.QueryType;
                        string queryText = query.QueryText;
                        if (info != null)
                            queryText = queryText.Replace("'" + info.ProjectName, "'$$PROJECTNAME$$");

                        queryButton.Label = queryName;
                        queryButton.Click += BtnQueryClick;

                        // The slash is added only after a non-empty path. For example, "" plus
                        // "Active" gives "Active", and "Shared" plus "Active" gives
                        // "Shared/Active".
                        if (!string.IsNullOrEmpty(queryHierarchy))
                        {
                            queryHierarchy += "/";
                        }

                        queryHierarchy += queryName;
                        // The computed path is written back into the QueryInfo object itself,
                        // which then becomes the button's Tag.
                        query.QueryHierarchy = queryHierarchy;
                        queryButton.Tag = query;

                        var img = ResourceReaderUtility.ReadResourceImage(Assembly.GetExecutingAssembly(), QueryIcon + queryType + ".ico");

                        queryButton.Image = img;
                        switch (queryType)
                        {
                            case "Tree":
                                queryButton.SuperTip = "Tree of Work Items";
                                break;
                            case "OneHop":
                                queryButton.SuperTip = "Work Items and Direct Links";
                                break;
                            case "List":
                                queryButton.SuperTip = "Flat List of Work Items";
                                break;
                        }
                        return queryButton;
                    }
                    catch
                    {
                        return null;
                    }
                }
                // It is a folder with sub folders and/or queries
                if (query.QueryDefination == QueryDefination.Folder)
                {
                    string queryFolderName = query.QueryName;
                    var queryMenu = Factory.CreateRibbonMenu();
                    queryMenu.Label = queryFolderName;
                    queryMenu.Dynamic = true;
                    var img = ResourceReaderUtility.ReadResourceImage(Assembly.GetExecutingAssembly(), "TalleFen.Resources.icon.query.Folder.png");
                    queryMenu.Image = img;

                    if (!string.IsNullOrEmpty(queryHierarchy))
                    {
                        queryHierarchy += "/";
                    }
                    queryHierarchy += queryFolderName;
                    // A null or empty Queries list gives an empty submenu, and there is no
                    // recursion.
                    if (query.Queries == null || query.Queries.Count <= 0)
                    {
                        return queryMenu;
                    }

                    foreach (var childElem in query.Queries)
                    {
                        var childQueryHierarchy = childElem.QueryName;
                        // The folder's path is passed down, so nested queries get their full
                        // slash-separated path.
                        RibbonControl newMenu = CreateQueryButtons(childElem, queryHierarchy);
                        if (newMenu != null)
                        {
                            // Check if folder type
                            var menu = newMenu as RibbonMenu;
                            if (menu != null)
                            {
                                menu.Label = childQueryHierarchy;
                            }
                            else
                            {
                                (newMenu as RibbonButton).Label = childQueryHierarchy;
                            }
                            queryMenu.Items.Add(newMenu);
                        }
                    }
                    return queryMenu;

                }
            }
            catch
            {

            }
            return null;
        }
    }
}
