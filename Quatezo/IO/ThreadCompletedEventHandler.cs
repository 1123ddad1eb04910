namespace Quatezo.IO
{
    /// <summary>
    /// Represents the method that handles the ThreadCompleted-event.
    /// </summary>
    public delegate void ThreadCompletedEventHandler(object sender, ThreadCompletedEventArgs e);
}
