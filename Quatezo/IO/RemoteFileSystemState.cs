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
        Disposed = 7,

        // The names the FTP client uses for the states above, and two of its own.
        Ready = 3,

        ReceivingReply = 5,

        Transferring = 6,

        Authenticating = 8,

        Closing = 9
    }
}
