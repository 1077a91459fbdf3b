using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2019
{
    /// <summary>
    /// This library's query panel (TFSObjectFactory.CreateQueryUcObject).
    /// </summary>
    public class QueryUC2019 : QueryUC
    {
        public QueryUC2019(ConnectionInfo connectionInfo)
            : base(connectionInfo)
        {
        }
    }
}
