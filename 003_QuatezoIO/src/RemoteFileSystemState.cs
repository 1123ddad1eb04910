namespace Quatezo.IO
{
    /// <summary>
    /// Defines possible FileSystem states.
    /// </summary>
    public enum RemoteFileSystemState
    {
        /// <summary>
        /// Disconnected (FileSystem is not connected).
        /// </summary>
        Disconnected = 0,

        /// <summary>
        /// Establishing of connection.
        /// </summary>
        Connecting = 1,

        /// <summary>
        /// Connected and awaiting any operation.
        /// </summary>
        Connected = 2,

        /// <summary>
        /// Idle.
        /// </summary>
        Idle = 3,

        /// <summary>
        /// Sends data.
        /// </summary>
        Sending = 4,

        /// <summary>
        /// Receives data.
        /// </summary>
        Reading = 5,

        /// <summary>
        /// Receives reply or processes something else.
        /// </summary>
        Processing = 6,

        /// <summary>
        /// Disposed.
        /// </summary>
        Disposed = 7
    }
}
