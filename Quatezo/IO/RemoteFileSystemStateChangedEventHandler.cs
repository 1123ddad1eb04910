namespace Quatezo.IO
{
    /// <summary>
    /// Represents the method that handles the StateChanged-event.
    /// </summary>
    public delegate void RemoteFileSystemStateChangedEventHandler(object sender, RemoteFileSystemStateChangedEventArgs e);
}
