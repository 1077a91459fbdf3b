using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2013
{
    /// <summary>
    /// This library's query panel (TFSObjectFactory.CreateQueryUcObject).
    /// </summary>
    public class QueryUC2013 : QueryUC
    {
        public QueryUC2013(ConnectionInfo connectionInfo)
            : base(connectionInfo)
        {
        }
    }
}
