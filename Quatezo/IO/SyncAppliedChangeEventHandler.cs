namespace Quatezo.IO
{
    /// <summary>
    /// Represents the method that handles the SyncAppliedChange-event.
    /// </summary>
    public delegate void SyncAppliedChangeEventHandler(object sender, SyncAppliedChangeEventArgs e);
}
