/*
 * Adapts one team project from the Team Foundation 2012 client object model to the shared
 * TeamProject base. It exports work item type definitions as XML files and downloads images with
 * marker files. It also creates work item wrappers, resolves link type names, builds web access
 * URLs and lists assignable users. Most members read through the Project field, which only the
 * two-argument constructor sets. Validation runs only on a connected ITfsConnection2012: it stores
 * the document data, passes each data element to ValidateWorkItem, then reports the fields that
 * failed in a message box. Progress text goes to GroupApplied subscribers, with
 * Application.DoEvents keeping the UI responsive.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.XPath;
using Microsoft.TeamFoundation;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Framework.Common;
using Microsoft.TeamFoundation.TestManagement.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Controls;
using SmartOffice.TFSLibrary;
using EVLENO.Utility;

namespace SmartOffice.TFSLibrary2012
{
    public partial class TeamProject2012 : TeamProject
    {
        /// <summary>
        /// Alias for the public Project field, so both names reach the same object.
        /// </summary>
        internal Project TFSProject => Project;

        /// <summary>
        /// Assigned only by the two-argument constructor; with the one-argument constructor it
        /// stays null, and members that dereference it without a check will throw.
        /// </summary>
        public readonly Project Project;
        private decimal _parentLinkId = 0;
        private WorkItemLinkTypeEnd _childLinkEnd = null;
        private TfsWebClient _tfsClient;

        #region Events

        public override event ApplyGroup GroupApplied;

        public override event ShowHideProgressBar ShowHide;

        #endregion

        private const string Query = "SELECT * FROM WorkItems";


        public override string Name => TFSProject.Name;

        public override string ProjectCollectionName => TFSProject.Store.TeamProjectCollection.Name;

        /// <summary>
        /// Comes from the configuration server above the collection, not from the collection
        /// itself.
        /// </summary>
        public override string ServerName => TFSProject.Store.TeamProjectCollection.ConfigurationServer.Name;



        /// <summary>
        /// A new client is built on every read of this property, and each one carries the
        /// collection's credentials so its downloads are sent with the connected identity.
        /// </summary>
        private TfsWebClient TfsClient => new TfsWebClient(Project.Store.TeamProjectCollection)
        {
            Credentials = Project.Store.TeamProjectCollection.Credentials
        };


        #region Group Events

        /// <summary>
        /// Does nothing when no handler is attached; otherwise it sends the prefixed text and pumps
        /// pending window messages so the UI can repaint during a long publish.
        /// </summary>
        protected void InvokeImportEvent(string textmsg)
        {
            if (GroupApplied != null)
            {
                GroupApplied("Publishing Work Item :" + textmsg);
                Application.DoEvents();
            }
        }

        #endregion

        public TeamProject2012(ConnectionInfo connectionInfo) : base(connectionInfo)
        {
        }

        public TeamProject2012(ConnectionInfo connectionInfo, Project project) : base(connectionInfo)
        {
            Project = project;
        }

        /// <summary>
        /// Creates the process template.
        /// </summary>
        /// <returns></returns>
        protected override ProcessTemplate CreateProcessTemplate()
        {
            return new ProcessTemplate2012(this);
        }


        /// <summary>
        /// Export project work item definitions in to given folderPath 
        /// </summary>
        /// <param name="folderPath">Folder Path to be save export work items definitions</param>
        public override void ExportProjectWorkItemDefinitions(string folderPath)
        {
            // CreateDirectory also creates any missing parent folders.
            if (!Directory.Exists(folderPath))
                Directory.CreateDirectory(folderPath);

            foreach (var document in GetWorkItemTypeDefinitions(Project))
            {
                // Only definitions that have a WORKITEMTYPE name attribute are saved, as
                // "<name>.xml" (for example "Bug.xml"); a definition without one is skipped
                // silently, and two definitions with the same name write to the same file.
                var xPathNavigator = document.SelectSingleNode("//WORKITEMTYPE/@name");
                if (xPathNavigator != null)
                    document.Save(folderPath + @"\" + xPathNavigator.Value + ".xml");
            }
        }

        public override bool GetImage(Uri uri, string imagePath)
        {
            try
            {
                // Downloads the raw bytes and decodes them as an image; a failure in the download,
                // the decode or the save falls through to the catch below.
                var image = Image.FromStream(new MemoryStream(TfsClient.DownloadData(uri)));
                image.Save(imagePath);
                // Writes an empty marker beside the image, e.g. "pic.png" gets "pic.png.Success",
                // so other code can tell the outcome from the file system.
                File.Create(imagePath + ".Success");
                return true;
            }
            catch
            {
                // On any failure a ".Fail" marker is attempted; if that also fails, the error is
                // swallowed and the method still returns false.
                try
                {
                    File.Create(imagePath + ".Fail");
                }
                catch (Exception)
                {
                }

                return false;
            }
        }

        #region : Public Functions :

        /// <summary>
        /// Gets the new work item wrapper.
        /// </summary>
        /// <param name="workItemType">Type of the work item.</param>
        /// <returns></returns>
        public override WorkItemWrapper GetNewWorkItemWrapper(string workItemType)
        {
            // Looks up the type by name in the project, creates an unsaved work item of that type,
            // and wraps it with the connection's selected team project.
            return new WorkItemWrapper2012(Project.WorkItemTypes[workItemType].NewWorkItem(), ConnectionInfo.SelectedTeamProject);
        }

        /// <summary>
        /// Gets the work item link type end immutable name.
        /// </summary>
        /// <param name="linkName">Name of the link.</param>
        /// <returns></returns>
        public override string GetWorkItemLinkTypeEndImmutableName(string linkName)
        {
            // Matches display names case-insensitively across every link type end and returns the
            // first match's immutable name, or null when none matches.
            return
                TFSProject.Store.WorkItemLinkTypes.LinkTypeEnds.ToList()
                    .Find(x => x.Name.ToLower().Equals(linkName.ToLower()))?.ImmutableName;
        }

        /// <summary>
        /// Works item validation
        /// </summary>
        /// <param name="documentData"></param>
        /// <param name="supportHierarchySchema"></param>
        /// <param name="listDataReferences"></param>
        /// <param name="invalidElement"></param>
        /// <returns></returns>
        public override bool WorkItemValidation(DocumentData documentData, bool supportHierarchySchema = true, List<DataReference> listDataReferences = null, List<XElement> invalidElement = null)
        {
            // Exits before touching the schema or the document when no live connection exists.
            if (null == ConnectionInfo || ConnectionInfo.State != ConnectionState.Connected)
                return false;
            var connectionInformation = ConnectionInfo;
            var project = Project;

            // If schema is not defined, define it
            if (connectionInformation.Schema == null)
                GetSchemaTfs(ConnectionInfo, supportHierarchySchema);

            // Not connected to project
            if (project == null)
                return false;

            // The schema may already have been built by this point, but DocumentData is set only
            // once both the connection type and the project checks pass.
            var ic2012 = connectionInformation as ITfsConnection2012;

            if (ic2012 == null) return false;
            DocumentData = documentData;

            var tms = ic2012.TfsTeamProjectCollection.GetService<ITestManagementService>();
            tms.GetTeamProject(Project.Name);
            // Null when the selected test project is not the 2012 type; it is passed on to
            // ValidateWorkItem unchanged.
            var testProject = ic2012.SelectedTestProject as TestManagementProject2012;
            var failedIssues = new List<WorkItem>();
            var invalidWorkItemFields = new List<WorkItem>();
            foreach (var elementXml in documentData.DataXml.XPathSelectElements("/*/*/*"))
            {
                try
                {
                    ValidateWorkItem(ConnectionInfo, project, elementXml, testProject, failedIssues, invalidWorkItemFields, listDataReferences, invalidElement);
                }
                catch (Exception)
                {
                }

            }

            var message = new StringBuilder();
            // Only the invalid-fields list decides the result; the method returns false, after the
            // warning, once at least one work item has landed there.
            if (invalidWorkItemFields.Count > 0)
            {
                message.AppendLine("Following field(s) have invalid values" + Environment.NewLine);
                // Runs Validate again on each collected work item and flattens the returned lists
                // of Field objects; a field name is listed once per work item that fails it.
                foreach (var field in invalidWorkItemFields.Select(workItem => workItem.Validate()).SelectMany(arrayList => arrayList.Cast<Field>()))
                {
                    message.AppendLine(field.Name);
                }
                MessageBox.Show(message.ToString(), "SmartWord4DevOps", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Gets all link types.
        /// </summary>
        /// <returns></returns>
        public override List<string> GetAllLinkTypes()
        {
            // Forward end names come first and reverse end names follow, each in the store's
            // order. A non-directional type has the same end on both sides, so its name can appear
            // twice.
            var retValue = TFSProject.Store.WorkItemLinkTypes.Select(workItemLinkType => workItemLinkType.ForwardEnd.Name).ToList();
            var reversedLinks = TFSProject.Store.WorkItemLinkTypes.Select(workItemLinkType => workItemLinkType.ReverseEnd.Name).ToList();
            retValue.AddRange(reversedLinks);
            return retValue;
        }


        public override System.Uri CreateWorkitemUri(int workitemId)
        {
            try
            {
                var twpf = ConnectionInfo as ITfsConnection2012;

                if (twpf != null)
                {
                    // An id of 0 gives null, a positive id gives that item's editor URL, and a
                    // negative id gives the project's home page URL.
                    if (workitemId == 0)
                        return null;
                    var svc = twpf.TfsTeamProjectCollection.GetService<TswaClientHyperlinkService>();
                    return workitemId > 0 ? svc.GetWorkItemEditorUrl(workitemId) : svc.GetHomeUrl(Project.Uri);
                }
            }
            catch (Exception exception)
            {
                // Failures are logged and yield null, as does a connection that is not the 2012
                // type.
                LoggingHelper.LogException(GetType(), exception);
            }
            return null;
        }

        /// <summary>
        /// Gets the name of the work item link type.
        /// </summary>
        /// <param name="linkType">Smart Office type of the link.</param>
        /// <returns></returns>
        public override string GetWorkItemLinkTypeName(LinkType linkType)
        {
            string retValue = null;
            var workItemLinkType = TFSProject.Store.WorkItemLinkTypes.LinkTypeEnds;

            // Each case finds an end by its immutable name and then takes a name from that end's
            // link type. Parent and Child take the reverse and forward ends of the hierarchy type.
            // AffectedBy starts from a reverse end, so it resolves to that end's own name.
            switch (linkType)
            {
                case LinkType.Parent:
                    var linkTypeEndParent =
                        workItemLinkType.FirstOrDefault(le => le.ImmutableName == "System.LinkTypes.Hierarchy-Forward");
                    if (linkTypeEndParent != null) retValue = linkTypeEndParent.LinkType.ReverseEnd.Name;
                    break;
                case LinkType.Child:
                    var linkTypeEndChild =
                        workItemLinkType.FirstOrDefault(le => le.ImmutableName == "System.LinkTypes.Hierarchy-Forward");
                    if (linkTypeEndChild != null)
                    {
                        retValue = linkTypeEndChild.LinkType.ForwardEnd.Name;
                    }
                    break;
                case LinkType.Affects:
                    var linkTypeEndAffects =
                        workItemLinkType.FirstOrDefault(le => le.ImmutableName == "System.LinkTypes.Related-Forward");
                    if (linkTypeEndAffects != null) retValue = linkTypeEndAffects.LinkType.ReverseEnd.Name;
                    break;
                case LinkType.AffectedBy:
                    var linkTypeEndAffectedBy =
                       workItemLinkType.FirstOrDefault(le => le.ImmutableName == "Microsoft.VSTS.Common.TestedBy-Reverse");
                    if (linkTypeEndAffectedBy != null) retValue = linkTypeEndAffectedBy.LinkType.ReverseEnd.Name;
                    break;
            }
            // Unmatched enum values and ends missing from the store give an empty string rather
            // than null.
            return retValue ?? String.Empty;
        }

        /// <summary>
        /// Gets the project users.
        /// </summary>
        /// <returns>UserIdentity object, containing all users</returns>
        public override List<UserIdentity> GetProjectUsers()
        {
            var projectUsers = new List<UserIdentity>();

            try
            {
                var twpf = ConnectionInfo as ITfsConnection2012;

                if (twpf != null)
                {
                    if (null != twpf.SelectedProject)
                    {
                        // Users are taken from the allowed values of Assigned To on the project's
                        // first work item type; a project with no types throws here, and the
                        // exception is logged below.
                        var allowedValues = twpf.SelectedProject.WorkItemTypes[0].FieldDefinitions[CoreField.AssignedTo].AllowedValues;



                        if (allowedValues != null)
                        {
                            var items = allowedValues.Cast<string>().ToList();
                            items.ForEach(ifv => { projectUsers.Add(new UserIdentity2012(ifv)); });
                        }

                    }
                    // The list is stored on the connection even when it is empty because no
                    // project is selected; null is returned only for a connection of another type
                    // or after an exception.
                    ConnectionInfo.SelectedProjectUsers = projectUsers;
                    return projectUsers;
                }

            }
            catch (Exception exception)
            {
                LoggingHelper.LogException(GetType(), exception);
            }

            catch
            {
                LoggingHelper.Log(GetType(), "Unhandled exception in project user");
            }
            return null;
        }
        #endregion

    }
}
