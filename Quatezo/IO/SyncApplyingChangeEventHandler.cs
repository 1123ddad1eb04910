namespace Quatezo.IO
{
    /// <summary>
    /// Represents the method that handles the SyncApplyingChange-event.
    /// </summary>
    public delegate void SyncApplyingChangeEventHandler(object sender, SyncApplyingChangeEventArgs e);
}
