namespace Quatezo.IO
{
    using System;

    /// <summary>
    /// Event data of the *Completed events raised when a Begin* call has finished. Pass
    /// <see cref="AsyncResult"/> to the matching End* method to get the result or the error.
    /// </summary>
    public class AsyncMethodCompletedEventArgs : EventArgs
    {
        private readonly IAsyncResult _asyncResult;

        public AsyncMethodCompletedEventArgs(IAsyncResult asyncResult)
        {
            this._asyncResult = asyncResult;
        }

        public IAsyncResult AsyncResult =>
            this._asyncResult;

        public object AsyncState =>
            this._asyncResult.AsyncState;
    }
}
