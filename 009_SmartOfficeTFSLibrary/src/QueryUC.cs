using System.Collections.Generic;
using System.Windows.Forms;

namespace SmartOffice.TFSLibrary
{
    /// <summary>
    /// Query panel of the smart panel: the stored queries of the connection's project as a tree (folders
    /// with their queries), read when the panel is made; RefreshCache drops what it has read from the server.
    /// Each version library supplies its own (TFSObjectFactory takes the direct subclass).
    /// </summary>
    public abstract class QueryUC : UserControl
    {
        private readonly TreeView _queries = new TreeView { Dock = DockStyle.Fill };

        protected QueryUC(ConnectionInfo connectionInfo)
        {
            Controls.Add(_queries);
            var project = connectionInfo.SelectedTeamProject;
            if (project == null)
                return;
            if (project.ProcessTemplate.Queries == null || project.ProcessTemplate.Queries.Count == 0)
                project.BuildQueryHierarchy();
            AddQueries(_queries.Nodes, project.ProcessTemplate.Queries);
        }

        public virtual void RefreshCache()
        {
            _queries.Nodes.Clear();
        }

        private static void AddQueries(TreeNodeCollection nodes, IEnumerable<QueryInfo> queries)
        {
            foreach (var query in queries ?? new List<QueryInfo>())
                AddQueries(nodes.Add(query.QueryName).Nodes, query.Queries);
        }
    }

    /// <summary>
    /// Ad hoc query builder panel supplied by a version library.
    /// </summary>
    public abstract class QueryBuilderControlUC : UserControl
    {
    }

    /// <summary>
    /// Panel listing the server's process templates, supplied by a version library.
    /// </summary>
    public abstract class ProcessTemplateLibraryUc : UserControl
    {
    }
}
