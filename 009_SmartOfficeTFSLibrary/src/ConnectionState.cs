using EVLENO.Utility;

namespace SmartOffice.TFSLibrary
{
    public enum ConnectionState
    {
        /// <summary>
        /// Whether the server connection is usable.
        /// </summary>
        Closed,
        Open,

        // The same two states under the names the version libraries and the add-in use.
        Active = Open,
        Connected = Open,
        Opened = Open,
        Success = Open,
        Ok = Open,
        Inactive = Closed,
        Disconnected = Closed,
        NotConnected = Closed,
        Failed = Closed,
        Invalid = Closed,
        None = Closed
    }
}
