namespace Quatezo.IO
{
    using System;
    using System.Globalization;
    using System.Reflection;
    using System.Threading;

    /// <summary>
    /// One Begin* call of a <see cref="FileSystem"/>: runs the method on a pool thread and keeps
    /// what it returned, or the exception it threw, for the matching End* call.
    /// </summary>
    internal class AsyncResult : IAsyncResult
    {
        private readonly FileSystem _owner;
        private readonly MethodInfo _method;
        private readonly AsyncCallback _callback;
        private readonly object _asyncState;
        private readonly object[] _args;
        private readonly ManualResetEvent _waitHandle = new ManualResetEvent(false);
        private volatile bool _isCompleted;
        private object _returnValue;
        private bool _ended;

        public AsyncResult(FileSystem owner, MethodInfo method, AsyncCallback callback, object asyncState, object[] args)
        {
            this._owner = owner;
            this._method = method;
            this._callback = callback;
            this._asyncState = asyncState;
            this._args = args;
        }

        public object AsyncState =>
            this._asyncState;

        public WaitHandle AsyncWaitHandle =>
            this._waitHandle;

        public bool CompletedSynchronously =>
            false;

        public bool IsCompleted =>
            this._isCompleted;

        internal MethodInfo Method =>
            this._method;

        public void Process()
        {
            ThreadPool.QueueUserWorkItem(this.Run);
        }

        /// <summary>
        /// An exception is kept as the return value; FileSystem.EndInvoke rethrows it.
        /// </summary>
        private void Run(object unused)
        {
            try
            {
                this._returnValue = this._method.Invoke(this._owner, this._args);
            }
            catch (TargetInvocationException ex)
            {
                this._returnValue = ex.InnerException ?? ex;
            }
            catch (Exception ex)
            {
                this._returnValue = ex;
            }
            this._isCompleted = true;
            this._waitHandle.Set();
            if (this._callback != null)
            {
                this._callback(this);
            }
        }

        /// <summary>
        /// Waits for the call and returns its result. Only the owner and the method that began the
        /// call may end it, and only once.
        /// </summary>
        public object EndInvoke(FileSystem owner, MethodInfo method)
        {
            if (owner != this._owner || method != this._method)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The IAsyncResult object supplied to End{0} was not returned from the corresponding Begin{0} method on this class.", method.Name), "asyncResult");
            }
            lock (this)
            {
                if (this._ended)
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "End{0} can only be called once for each asynchronous operation.", method.Name));
                }
                this._ended = true;
            }
            this._waitHandle.WaitOne();
            return this._returnValue;
        }
    }
}
