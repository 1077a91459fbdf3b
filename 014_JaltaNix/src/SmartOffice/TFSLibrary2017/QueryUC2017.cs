using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2017
{
    /// <summary>
    /// This library's query panel (TFSObjectFactory.CreateQueryUcObject).
    /// </summary>
    public class QueryUC2017 : QueryUC
    {
        public QueryUC2017(ConnectionInfo connectionInfo)
            : base(connectionInfo)
        {
        }
    }
}
