using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2012
{
    /// <summary>
    /// This library's query panel (TFSObjectFactory.CreateQueryUcObject).
    /// </summary>
    public class QueryUC2012 : QueryUC
    {
        public QueryUC2012(ConnectionInfo connectionInfo)
            : base(connectionInfo)
        {
        }
    }
}
