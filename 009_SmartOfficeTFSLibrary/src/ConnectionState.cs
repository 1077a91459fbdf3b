using EVLENO.Utility;

namespace SmartOffice.TFSLibrary
{
    public enum ConnectionState
    {
        /// <summary>
        /// Whether the server connection is usable.
        /// </summary>
        Closed,
        Open
    }
}
