/*
 * Partial TeamProject2012 that answers lookups against a TFS 2012 project through the work item
 * tracking client. It reads field metadata, area and iteration paths, dependent allowed values and
 * the saved-query tree, opens web access pages, and loads work items and their links by id. The
 * area and iteration lists are cached on the connection object, and the query XML is cached on
 * ProcessTemplate, so only the first call reads the server. Most public methods first make sure
 * the connection is open and return false, null or a default value when it cannot be opened or a
 * call fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;
using EVLENO.Utility;

namespace SmartOffice.TFSLibrary2012
{
	public partial class TeamProject2012 : TeamProject
	{
		/// <summary>
		/// Searches every work item type for a field whose display name or reference name equals
		/// name, and returns true at the first match that has a non-empty allowed-values list. A
		/// match without allowed values does not end the search, so another type that defines the
		/// same field with a list still yields true. Any exception is logged and gives false.
		/// </summary>
		public override bool IsWorkItemsFieldsIsEnum(string name)
		{
			try
			{
				// Project is read only after the existing connection is reopened; if the state is
				// still Disconnected, the store cannot be reached and the answer is false.
				ConnectionInfo.OpenExistingConnection();
				if (ConnectionInfo.State == ConnectionState.Disconnected)
				{
					return false;
				}
				foreach (WorkItemType item in Project.WorkItemTypes)
				{
					foreach (FieldDefinition fieldDefinition in item.FieldDefinitions)
					{
						if (!name.Equals(fieldDefinition.Name) && !name.Equals(fieldDefinition.ReferenceName))
						{
							continue;
						}
						if (fieldDefinition.AllowedValues != null && fieldDefinition.AllowedValues.Count > 0)
						{
							return true;
						}
					}
				}
				return false;
			}
			catch (Exception exp)
			{
				LoggingHelper.LogException(typeof(TfsHepler), exp);
				return false;
			}
		}

		/// <summary>
		/// Returns the type of the first field definition that matches by name or reference name;
		/// the cast to WorkItemFieldType maps by numeric value. When there is no connection, no
		/// match or an exception (which is logged), the result falls back to String.
		/// </summary>
		public override WorkItemFieldType GetWorkItemsFieldType(string name)
		{
			try
			{
				ConnectionInfo.OpenExistingConnection();
				if (ConnectionInfo.State == ConnectionState.Connected)
				{
					foreach (WorkItemType item in Project.WorkItemTypes)
					{
						foreach (FieldDefinition fieldDefinition in item.FieldDefinitions)
						{
							if (name.Equals(fieldDefinition.Name) || name.Equals(fieldDefinition.ReferenceName))
							{
								return (WorkItemFieldType)fieldDefinition.FieldType;
							}
						}
					}
				}
			}
			catch (Exception exp)
			{
				LoggingHelper.LogException(typeof(TfsHepler), exp);
			}
			return WorkItemFieldType.String;
		}

		/// <summary>
		/// Returns the saved-query tree as XML. The first successful call walks the server
		/// hierarchy and stores the result on ProcessTemplate.QueryHierarchyXml, and every later
		/// call returns that same XDocument. Null is returned when Project or ProcessTemplate is
		/// missing.
		/// </summary>
		public override XDocument BuildQueryHierarchy()
		{
			ConnectionInfo.OpenExistingConnection();
			if (ConnectionInfo != null && Project != null && ProcessTemplate != null)
			{
				XDocument xDocument = null;
				if (ProcessTemplate.QueryHierarchyXml != null)
				{
					return ProcessTemplate.QueryHierarchyXml;
				}
				QueryHierarchy queryHierarchy = Project.QueryHierarchy;
				// Refresh reloads the hierarchy from the server before the walk, so queries saved
				// since the project was loaded appear in the tree.
				queryHierarchy.Refresh();
				QueryHierarchy project = queryHierarchy;
				XDocument xDocument2 = new XDocument();
				XElement xElement = new XElement("project");
				// This unnamed folder QueryInfo is the root of the tree. LoadQueries adds the
				// top-level subfolders to its Queries, and it is then registered in
				// ProcessTemplate.Queries.
				QueryInfo queryInfo = new QueryInfo(string.Empty, string.Empty, QueryDefination.Folder, string.Empty);
				xDocument2.Add(xElement);
				xDocument = LoadQueries(project, xElement, xDocument2, queryInfo);
				ProcessTemplate.QueryHierarchyXml = xDocument;
				ProcessTemplate.Queries.Add(queryInfo);
				return xDocument;
			}
			return null;
		}

		/// <summary>
		/// Builds backslash-joined area paths. The list starts with the project name, followed by
		/// each area node and its descendants, parent before child, e.g. Proj, Proj\Web,
		/// Proj\Web\UI. The list is stored in SelectedProjectAreaPaths, so later calls return the
		/// same list object. A disconnected connection is opened first, and null is returned if
		/// that fails or currentConnection is null.
		/// </summary>
		public override List<string> GetProjectAreaPaths(ConnectionInfo currentConnection)
		{
			if (currentConnection != null && currentConnection.SelectedProjectAreaPaths != null)
			{
				return currentConnection.SelectedProjectAreaPaths;
			}
			if (currentConnection != null && currentConnection.State == ConnectionState.Disconnected && currentConnection.Open(null, false) == ConnectionState.Disconnected)
			{
				return null;
			}
			List<string> list = new List<string>();
			if (currentConnection != null)
			{
				list.Add(Project.Name);
				foreach (Node areaRootNode in Project.AreaRootNodes)
				{
					FillNodesRecursively(list, areaRootNode, Project.Name);
				}
				currentConnection.SelectedProjectAreaPaths = list;
				return currentConnection.SelectedProjectAreaPaths;
			}
			return null;
		}

		/// <summary>
		/// Works the same way as GetProjectAreaPaths, but walks the iteration tree and caches the
		/// list in SelectedProjectIterations. A cached list is returned before any connection
		/// check.
		/// </summary>
		public override List<string> GetProjectIterations(ConnectionInfo currentConnection)
		{
			if (currentConnection != null && currentConnection.SelectedProjectIterations != null)
			{
				return currentConnection.SelectedProjectIterations;
			}
			if (currentConnection != null && currentConnection.State == ConnectionState.Disconnected && currentConnection.Open(null, false) == ConnectionState.Disconnected)
			{
				return null;
			}
			List<string> list = new List<string>();
			if (currentConnection != null)
			{
				list.Add(Project.Name);
				foreach (Node iterationRootNode in Project.IterationRootNodes)
				{
					FillNodesRecursively(list, iterationRootNode, Project.Name);
				}
				currentConnection.SelectedProjectIterations = list;
				return currentConnection.SelectedProjectIterations;
			}
			return null;
		}

		/// <summary>
		/// Loads the live work item through the connection's selected team project and passes it to
		/// the WorkItem overload, which falls back to the item's current source value when value is
		/// null. Null is returned when the connection is null or cannot be opened, or when the item
		/// is not a WorkItemWrapper2012.
		/// </summary>
		public override IList<string> GetAllowedValues(ConnectionInfo connectionInfo, int workItemId, string sourceFieldName, object value = null, string targetFieldName = null)
		{
			if (connectionInfo == null)
			{
				return null;
			}
			if (connectionInfo != null && connectionInfo.State == ConnectionState.Disconnected && connectionInfo.Open(null, false) == ConnectionState.Disconnected)
			{
				return null;
			}
			// When no target is given, the field is filtered by its own value.
			if (targetFieldName == null)
			{
				targetFieldName = sourceFieldName;
			}
			WorkItemWrapper2012 workItemWrapper = connectionInfo.SelectedTeamProject.GetWorkItemById(workItemId) as WorkItemWrapper2012;
			if (workItemWrapper == null)
			{
				return null;
			}
			return GetAllowedValues(workItemWrapper.WorkItem, sourceFieldName, targetFieldName, value);
		}

		/// <summary>
		/// This overload reads definitions from the named work item type instead of a live item, so
		/// value is passed on exactly as given, including null. An empty or null targetFieldName
		/// means the source field itself. Null is returned for an empty type name or a connection
		/// that cannot be opened.
		/// </summary>
		public override IList<string> GetAllowedValues(ConnectionInfo connectionInfo, string workItemType, string sourceFieldName, object value = null, string targetFieldName = null)
		{
			if (connectionInfo == null)
			{
				return null;
			}
			if (connectionInfo != null && connectionInfo.State == ConnectionState.Disconnected && connectionInfo.Open(null, false) == ConnectionState.Disconnected)
			{
				return null;
			}
			Project project = Project;
			if (string.IsNullOrEmpty(workItemType))
			{
				return null;
			}
			WorkItemType workItemType2 = project.WorkItemTypes[workItemType];
			FieldDefinition sourceFieldDefinition = workItemType2.FieldDefinitions[sourceFieldName];
			FieldDefinition targetFieldDefinition = null;
			targetFieldDefinition = (string.IsNullOrEmpty(targetFieldName) ? sourceFieldDefinition : workItemType2.FieldDefinitions[targetFieldName]);
			return GetAllowedValues(sourceFieldDefinition, targetFieldDefinition, value);
		}

		/// <summary>
		/// Opens the default browser at TFS web access: the work item editor when the id is
		/// positive, otherwise the project home page. Nothing happens unless ConnectionInfo
		/// implements ITfsConnection2012. Errors are logged and swallowed.
		/// </summary>
		public override void OpenInWebAccess(int workItemId = 0)
		{
			try
			{
				if (ConnectionInfo is ITfsConnection2012 connectionInfo2012)
				{
					TswaClientHyperlinkService tswaClientHyperlinkService = connectionInfo2012.TfsTeamProjectCollection.GetService<TswaClientHyperlinkService>();
					Uri uri = null;
					uri = ((workItemId > 0) ? tswaClientHyperlinkService.GetWorkItemEditorUrl(workItemId) : tswaClientHyperlinkService.GetHomeUrl(Project.Uri));
					if (!(uri == null))
					{
						Process.Start(uri.ToString());
					}
				}
			}
			catch (Exception exp)
			{
				LoggingHelper.LogException(typeof(TfsHepler), exp);
			}
		}

		/// <summary>
		/// Opens the web access query editor for queryPath. An empty string opens the project home
		/// page instead, and any other value is passed on as the query path. Errors are logged.
		/// </summary>
		public override void OpenQueryEditorOfWebAccess(string queryPath = "")
		{
			try
			{
				if (ConnectionInfo is ITfsConnection2012 connectionInfo2012)
				{
					TswaClientHyperlinkService tswaClientHyperlinkService = connectionInfo2012.TfsTeamProjectCollection.GetService<TswaClientHyperlinkService>();
					Uri uri = tswaClientHyperlinkService.GetHomeUrl(Project.Uri);
					string text = string.Empty;
					if (queryPath == "")
					{
						text = uri.ToString();
					}
					else
					{
						uri = tswaClientHyperlinkService.GetWorkItemQueryEditorUrl(Project.Uri, queryPath);
						text = uri.ToString();
					}
					if (!(uri == null) && !(text == ""))
					{
						Process.Start(text);
					}
				}
			}
			catch (Exception exp)
			{
				LoggingHelper.LogException(typeof(TfsHepler), exp);
			}
		}

		/// <summary>
		/// Maps each key of workItemIdHT, read as a work item id, to a wrapper of that work item.
		/// The value is an ArrayList of wrapped items built from the List&lt;int&gt; stored under
		/// that id, loaded in one query by GetWorkItemListById. The table is empty when Project or
		/// its store is unavailable.
		/// </summary>
		public override Hashtable GetWorkItemHTFromWorkItemIdHT(Hashtable workItemIdHT)
		{
			Hashtable hashtable = new Hashtable();
			if (!(Project == null) && Project.Store != null)
			{
				IEnumerator enumerator = workItemIdHT.Keys.GetEnumerator();
				while (enumerator.MoveNext())
				{
					int id = Convert.ToInt32(enumerator.Current.ToString());
					WorkItemWrapper key = new WorkItemWrapper2012(Project.Store.GetWorkItem(id), ConnectionInfo.SelectedTeamProject);
					List<int> list = workItemIdHT[id] as List<int>;
					int[] array = new int[list.Count];
					list.CopyTo(array);
					ArrayList workItemListById = GetWorkItemListById(array);
					hashtable.Add(key, workItemListById);
				}
			}
			return hashtable;
		}

		/// <summary>
		/// The id array given to the Query constructor limits the results to those ids, so all of
		/// them are read in one server call. Only Id, WorkItemType and Title are named as query
		/// columns, and each result is wrapped with the selected team project.
		/// </summary>
		public override ArrayList GetWorkItemListById(int[] idList)
		{
			ArrayList arrayList = new ArrayList();
			WorkItemCollection workItemCollection = new Microsoft.TeamFoundation.WorkItemTracking.Client.Query(Project.Store, "SELECT [System.Id], [System.WorkItemType], [System.Title] FROM WorkItems", idList).RunQuery();
			for (int i = 0; i < workItemCollection.Count; i++)
			{
				if (!arrayList.Contains(workItemCollection[i]))
				{
					arrayList.Add(new WorkItemWrapper2012(workItemCollection[i], ConnectionInfo.SelectedTeamProject));
				}
			}
			return arrayList;
		}

		/// <summary>
		/// Removes the first link on the work item whose end is the reverse end of the
		/// Hierarchy-Forward link type, i.e. its link to a parent, and saves the item at once.
		/// Nothing changes when the item is null or that link type end is not found.
		/// </summary>
		public override void DeleteWorkItemParentLink(int wiId)
		{
			Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem workItem = Project.Store.GetWorkItem(wiId);
			WorkItemLinkTypeEnd workItemLinkTypeEnd = TFSProject.Store.WorkItemLinkTypes.LinkTypeEnds.FirstOrDefault((WorkItemLinkTypeEnd le) => le.ImmutableName == "System.LinkTypes.Hierarchy-Forward");
			if (workItem == null)
			{
				return;
			}
			for (int i = 0; i < workItem.WorkItemLinks.Count; i++)
			{
				Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLink workItemLink = workItem.WorkItemLinks[i];
				if (workItemLinkTypeEnd != null && workItemLink.LinkTypeEnd == workItemLinkTypeEnd.LinkType.ReverseEnd)
				{
					Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLink link = workItemLink;
					workItem.WorkItemLinks.Remove(link);
					workItem.Save();
					break;
				}
			}
		}

		/// <summary>
		/// Wraps the work item with the given id, or returns null when Project or its store is
		/// unavailable.
		/// </summary>
		public override WorkItemWrapper GetWorkItemUsingWorkItemId(int selectedWorkItemId)
		{
			if (!(Project == null) && Project.Store != null)
			{
				return new WorkItemWrapper2012(Project.Store.GetWorkItem(selectedWorkItemId), ConnectionInfo.SelectedTeamProject);
			}
			return null;
		}

		/// <summary>
		/// True when the store's System.Description field definition has the Html type. Any
		/// exception, including a null from Find when no such field exists, yields false.
		/// </summary>
		public override bool IsProjectRichTextDescription()
		{
			try
			{
				FieldDefinitionCollection source = TFSProject.Store.FieldDefinitions as FieldDefinitionCollection;
				return source.OfType<FieldDefinition>().ToList().Find((FieldDefinition x) => x.ReferenceName == "System.Description")
					.FieldType == FieldType.Html;
			}
			catch
			{
				return false;
			}
		}

		public override IList<string> GetDisplayColumns(string wiql)
		{
			List<string> list = new List<string>();
			Dictionary<string, string> queryContext = new Dictionary<string, string>
			{
				{
					"project",
					Project.Name
				}
			};
			string queryText = wiql.Replace("$$PROJECTNAME$$", Project.Name);
			foreach (FieldDefinition displayField in (IEnumerable)new Microsoft.TeamFoundation.WorkItemTracking.Client.Query(Project.Store, queryText, queryContext).DisplayFieldList)
			{
				list.Add(displayField.ReferenceName);
			}
			return list;
		}

		/// <summary>
		/// Collects the distinct target ids of the links in the given direction and loads them in
		/// one call to GetWorkItemByQuery. It then attaches the matching work item to each link, so
		/// links that share a target share the same wrapper, and a target that was not returned
		/// stays null. Each link is cast to WorkItemLinkWrapper2012.
		/// </summary>
		public override WorkItemLinkWrapperCollection GetAllLinkedWorkItemLinksWithWorkItems(WorkItemWrapper workItemWrapper, LinkDirection direction, bool isUnique)
		{
			WorkItemLinkWrapperCollection workItemLinkWrapperCollection = workItemWrapper.GetWorkItemLinkWrapperCollection(direction, isUnique);
			WorkItemLinkWrapperCollection2012 workItemLinkWrapperCollection2 = new WorkItemLinkWrapperCollection2012();
			List<int> list = new List<int>();
			foreach (WorkItemLinkWrapper item2 in workItemLinkWrapperCollection)
			{
				if (!list.Contains(item2.TargetWorkItemId))
				{
					list.Add(item2.TargetWorkItemId);
				}
			}
			int[] array = list.ToArray();
			List<WorkItemWrapper> workItemByQuery = GetWorkItemByQuery(array);
			foreach (WorkItemLinkWrapper item3 in workItemLinkWrapperCollection)
			{
				WorkItemLinkWrapper2012 workItemLinkWrapper = item3 as WorkItemLinkWrapper2012;
				WorkItemWrapper targetWorkItem = workItemByQuery.Find((WorkItemWrapper wItems) => wItems.Id == workItemLinkWrapper.TargetWorkItemId);
				workItemLinkWrapper.TargetWorkItem = targetWorkItem;
				workItemLinkWrapperCollection2.Add(workItemLinkWrapper);
			}
			return workItemLinkWrapperCollection2;
		}

		/// <summary>
		/// Pairs the already loaded Childrens with forward links. For each child, the first forward
		/// link that targets its id gets TargetWorkItem set and is collected. Children without such
		/// a link are skipped, and there are no results when Childrens is null or empty.
		/// </summary>
		public override WorkItemLinkWrapperCollection GetChildrensWorkItemLinkWrapperCollection(WorkItemWrapper workItemWrapper)
		{
			WorkItemLinkWrapperCollection workItemLinkWrapperCollection = workItemWrapper.GetWorkItemLinkWrapperCollection(LinkDirection.Forward, isUnique: false);
			WorkItemLinkWrapperCollection2012 workItemLinkWrapperCollection2 = new WorkItemLinkWrapperCollection2012();
			if (workItemWrapper.Childrens != null && workItemWrapper.Childrens.Count > 0)
			{
				using (List<WorkItemWrapper>.Enumerator enumerator = workItemWrapper.Childrens.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						WorkItemWrapper wi2 = enumerator.Current;
						if (!(workItemLinkWrapperCollection.Find((WorkItemLinkWrapper wILink) => wILink.TargetWorkItemId == wi2.Id) is WorkItemLinkWrapper2012 workItemLinkWrapper))
						{
							continue;
						}
						workItemLinkWrapper.TargetWorkItem = wi2;
						workItemLinkWrapperCollection2.Add(workItemLinkWrapper);
					}
				}
			}
			return workItemLinkWrapperCollection2;
		}

		/// <summary>
		/// Exports each work item type definition as XML, with global lists included. A type whose
		/// export throws is logged and left out, so the result may hold fewer documents than there
		/// are types.
		/// </summary>
		protected IEnumerable<XmlDocument> GetWorkItemTypeDefinitions(Project project)
		{
			List<XmlDocument> list = new List<XmlDocument>();
			foreach (WorkItemType item in project.WorkItemTypes.OfType<WorkItemType>())
			{
				try
				{
					if (item != null)
					{
						XmlDocument item2 = item.Export(true);
						list.Add(item2);
					}
				}
				catch (Exception exp)
				{
					LoggingHelper.LogException(typeof(TfsHepler), exp);
				}
			}
			return list;
		}

		/// <summary>
		/// Returns the neighbours of workitem that are not yet in commulitiveList and appends them
		/// to it, so repeated calls over a tree never return an item twice. With hierarchy set,
		/// only links on the Hierarchy-Forward end (children) are kept. For example, item 5 linked
		/// to 7 and 9, with 9 already in the list, queries [7], appends it and returns [7]. Null
		/// means nothing new, a non-2012 wrapper, or a logged error.
		/// </summary>
		protected List<WorkItemWrapper> GetLinkedWorkItem(WorkItemWrapper workitem, List<WorkItemWrapper> commulitiveList, bool hierarchy)
		{
			try
			{
				List<int> relatedWorkItemIds = new List<int>();
				if (!(workitem is WorkItemWrapper2012 workItemWrapper2012))
				{
					return null;
				}
				List<Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLink> linkedWorkItems = (from Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLink wl in workItemWrapper2012.WorkItem.WorkItemLinks
					select wl).ToList();
				WorkItemLinkTypeEnd workItemLinkTypeEnd = TFSProject.Store.WorkItemLinkTypes.LinkTypeEnds.FirstOrDefault((WorkItemLinkTypeEnd le) => le.ImmutableName == "System.LinkTypes.Hierarchy-Forward");
				if (hierarchy)
				{
					linkedWorkItems = linkedWorkItems.FindAll((Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItemLink wil) => workItemLinkTypeEnd != null && wil.LinkTypeEnd == workItemLinkTypeEnd.LinkType.ForwardEnd);
				}
				IEnumerable<int> sourceIds = from wil in linkedWorkItems
					select wil.SourceId;
				IEnumerable<int> targetIds = from wil in linkedWorkItems
					select wil.TargetId;
				// Both ends of every link are gathered because the item itself may appear on
				// either side. Its own id is removed just below.
				relatedWorkItemIds.AddRange(sourceIds);
				relatedWorkItemIds.AddRange(targetIds);
				List<int> distinctWorkItemIds = relatedWorkItemIds.Distinct().ToList();
				distinctWorkItemIds.RemoveAll((int id) => id == workitem.Id);
				distinctWorkItemIds.RemoveAll((int id) => commulitiveList.Exists((WorkItemWrapper wi) => wi.Id == id));
				if (distinctWorkItemIds.Count == 0)
				{
					return null;
				}
				// The remaining ids are loaded in one batch with the WIQL held in the Query
				// member, and each result is wrapped.
				List<WorkItemWrapper> listOfWorkItems = (from Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem wi in workItemWrapper2012.WorkItem.Project.Store.Query(distinctWorkItemIds.ToArray(), Query)
					select new WorkItemWrapper2012(wi, ConnectionInfo.SelectedTeamProject)).Cast<WorkItemWrapper>().ToList();
				commulitiveList.AddRange(listOfWorkItems);
				return listOfWorkItems;
			}
			catch (Exception exp)
			{
				LoggingHelper.LogException(typeof(TfsHepler), exp);
			}
			return null;
		}

		/// <summary>
		/// Syncs the item to the latest revision, ignoring any failure so that possibly stale data
		/// is used. It then reads both field definitions and, when value is null, uses the source
		/// field's current value. For example, with source State at Active and target Reason, it
		/// returns the Reason values allowed while State is Active.
		/// </summary>
		protected IList<string> GetAllowedValues(Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem workItem, string sourceFieldName, string targetFieldName, object value = null)
		{
			try
			{
				workItem.SyncToLatest();
			}
			catch
			{
			}
			Field field = workItem.Fields[sourceFieldName];
			Field field2 = workItem.Fields[targetFieldName];
			FieldDefinition sourceFieldDefinition = field.FieldDefinition;
			FieldDefinition targetFieldDefinition = field2.FieldDefinition;
			value = ((value != null) ? value : field.Value);
			return GetAllowedValues(sourceFieldDefinition, targetFieldDefinition, value);
		}

		/// <summary>
		/// Builds a single filter of sourceField = value and returns the target definition's
		/// allowed values under that filter, copied into a string list.
		/// </summary>
		protected List<string> GetAllowedValues(FieldDefinition sourceFieldDefinition, FieldDefinition targetFieldDefinition, object value)
		{
			FieldFilter item = new FieldFilter(sourceFieldDefinition, value);
			FieldFilterList filters = new FieldFilterList
			{
				item
			};
			IEnumerable<string> source = from string v in targetFieldDefinition.FilteredAllowedValues(filters)
				select v;
			return source.ToList();
		}

		/// <summary>
		/// Adds parentName\node.Name, then recurses into each child with that path as its parent,
		/// which gives a pre-order list where every node comes before its descendants.
		/// </summary>
		protected void FillNodesRecursively(List<string> lstIterations, Node node, string parentName)
		{
			string text = parentName + "\\" + node.Name;
			lstIterations.Add(text);
			foreach (Node childNode in node.ChildNodes)
			{
				FillNodesRecursively(lstIterations, childNode, text);
			}
		}

		/// <summary>
		/// Adds an XML node for queryFolder under parentNode and fills it. Each subfolder gets a
		/// folder QueryInfo named after it, which is added to the parent's Queries unless Contains
		/// finds an equal entry, and is then walked recursively. Plain queries become child nodes.
		/// The same queryDocument passed in is returned, after it has been changed.
		/// </summary>
		protected XDocument LoadQueries(QueryFolder queryFolder, XElement parentNode, XDocument queryDocument, QueryInfo queryParentFolder)
		{
			XElement parentNode2 = CreateQueryItemNode(queryFolder, parentNode, queryDocument, queryParentFolder);
			foreach (QueryItem item in queryFolder)
			{
				if (item is QueryFolder)
				{
					QueryInfo queryInfo = new QueryInfo(string.Empty, item.Name, QueryDefination.Folder, string.Empty);
					if (!queryParentFolder.Queries.Contains(queryInfo))
					{
						queryParentFolder.Queries.Add(queryInfo);
					}
					LoadQueries((QueryFolder)item, parentNode2, queryDocument, queryInfo);
				}
				else
				{
					CreateQueryItemNode(item, parentNode2, queryDocument, queryParentFolder);
				}
			}
			return queryDocument;
		}
	}
}
