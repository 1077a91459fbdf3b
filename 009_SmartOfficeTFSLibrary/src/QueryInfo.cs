/*
 * Describes a work item query or query folder by its text, name, id, place in the hierarchy, type,
 * definition and any child queries, so a tree of these objects can model a query hierarchy. Each
 * constructor fills a different subset of fields, and the fields it skips stay null.
 */
using System.Collections.Generic;

namespace SmartOffice.TFSLibrary
{
    public class QueryInfo
    {
        private readonly string _guid;
        private string _queryHierarchy;
        private readonly string _queryName;
        private readonly string _queryText;
        private readonly string _queryType;
        private List<QueryInfo> _queries;
        private QueryDefination _queryDefination;

        public QueryInfo() { }

        /// <summary>
        /// Used for a saved query known by its guid and hierarchy path; it sets no children and no
        /// definition.
        /// </summary>
        public QueryInfo(string queryText, string queryName, string guid, string queryHierarchy, string queryType)
        {
            _queryText = queryText;
            _queryName = queryName;
            _guid = guid;
            _queryHierarchy = queryHierarchy;
            _queryType = queryType;
        }

        /// <summary>
        /// Used for a node that carries a definition and may have children; it sets no guid or
        /// hierarchy, so QueryId returns null.
        /// </summary>
        public QueryInfo(string queryText, string queryName, QueryDefination queryDefination, string queryType , List<QueryInfo> queries = null)
        {
            _queryText = queryText;
            _queryName = queryName;
            _queries = queries;
            _queryType = queryType;
            _queryDefination = queryDefination;
        }

        /// <summary>
        /// Wraps raw WIQL text alone, so the name, id, type and definition all stay null.
        /// </summary>
        public QueryInfo(string wiql)
        {
            _queryText = wiql;
        }

        public string QueryText
        {
            get { return _queryText; }
        }

        public string QueryName
        {
            get { return _queryName; }
        }

        public string QueryId
        {
            get { return _guid; }
        }

        public string QueryHierarchy
        {
            get { return _queryHierarchy; }
            set { _queryHierarchy = value; }
        }

        public string QueryType
        {
            get { return _queryType; }
        }

        public List<QueryInfo> Queries
        {
            // Creates an empty list on first read when none was given, so callers can add children
            // without a null check, and later reads return that same list.
            get { return _queries ?? (_queries = new List<QueryInfo>()); }
            set { _queries = value; }
        }

        public QueryDefination QueryDefination
        {
            get { return _queryDefination; }
        }
    }
}
