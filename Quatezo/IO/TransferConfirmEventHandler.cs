namespace Quatezo.IO
{
    /// <summary>
    /// Represents the method that handles the TransferConfirm-event.
    /// </summary>
    public delegate void TransferConfirmEventHandler(object sender, TransferConfirmEventArgs e);
}
