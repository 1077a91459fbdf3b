using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2015
{
    /// <summary>
    /// This library's query panel (TFSObjectFactory.CreateQueryUcObject).
    /// </summary>
    public class QueryUC2015 : QueryUC
    {
        public QueryUC2015(ConnectionInfo connectionInfo)
            : base(connectionInfo)
        {
        }
    }
}
