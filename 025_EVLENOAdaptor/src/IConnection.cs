/*
 * Open, optionally taking a connection string, and Close each return the resulting state.
 */
namespace EVLENO.Adaptor
{
    public interface IConnection
    {
        string ConnectionString { get; }
        ConnectionState State { get; }
        Context Context { get; }
        ConnectionState Open(string connectionString = null);
        ConnectionState Close();
    }
}
