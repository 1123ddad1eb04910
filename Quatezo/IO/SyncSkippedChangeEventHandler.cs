namespace Quatezo.IO
{
    /// <summary>
    /// Represents the method that handles the SyncSkippedChange-event.
    /// </summary>
    public delegate void SyncSkippedChangeEventHandler(object sender, SyncSkippedChangeEventArgs e);
}
