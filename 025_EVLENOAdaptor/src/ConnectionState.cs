/*
 * The two states that IConnection's Open, Close and State report.
 */
namespace EVLENO.Adaptor
{
    public enum ConnectionState
    {
        Open,
        Closed
    }
}
