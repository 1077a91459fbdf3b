using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2010
{
    /// <summary>
    /// This library's query panel (TFSObjectFactory.CreateQueryUcObject).
    /// </summary>
    public class QueryUC2010 : QueryUC
    {
        public QueryUC2010(ConnectionInfo connectionInfo)
            : base(connectionInfo)
        {
        }
    }
}
