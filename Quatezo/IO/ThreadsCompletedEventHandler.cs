namespace Quatezo.IO
{
    /// <summary>
    /// Represents the method that handles the ThreadsCompleted-event.
    /// </summary>
    public delegate void ThreadsCompletedEventHandler(object sender, ThreadsCompletedEventArgs e);
}
