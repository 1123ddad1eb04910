/*
 * Runs a request's GetRequestStream or GetResponse on a thread-pool thread for the Begin/End
 * pattern. Execute queues the call, and the worker keeps either the returned object or the thrown
 * exception. It then marks completion, signals the wait handle and calls the callback. End checks
 * that the caller and operation match, blocks on the handle and hands back whatever was kept, so
 * the caller must test whether it is an exception.
 */
using System;
using System.Threading;

namespace Quatezo.Net
{
	/// <summary>
	/// A BeginGetRequestStream or BeginGetResponse of an <see cref="FtpWebRequest"/>, run on the thread pool.
	/// </summary>
	internal class FtpWebRequestAsyncResult : IAsyncResult
	{
		internal enum Event
		{
			BeginGetRequestStream,
			BeginGetResponse
		}

		readonly FtpWebRequest request;
		readonly Event operation;
		readonly AsyncCallback callback;
		readonly ManualResetEvent done = new ManualResetEvent(false);
		object result;

		public FtpWebRequestAsyncResult(FtpWebRequest request, Event operation, AsyncCallback callback, object state, object[] args)
		{
			this.request = request;
			this.operation = operation;
			this.callback = callback;
			AsyncState = state;
		}

		public object AsyncState { get; private set; }
		public WaitHandle AsyncWaitHandle { get { return done; } }
		public bool CompletedSynchronously { get { return false; } }
		public bool IsCompleted { get; private set; }

		public void Execute()
		{
			ThreadPool.QueueUserWorkItem(delegate {
				try
				{
					result = operation == Event.BeginGetRequestStream ? request.GetRequestStream() : request.GetResponse();
				}
				catch (Exception ex)
				{
					result = ex;
				}
				IsCompleted = true;
				// The handle is set before the callback runs, so an End called from inside the
				// callback returns at once instead of waiting.
				done.Set();
				if (callback != null)
					callback(this);
			});
		}

		/// <summary>Waits for the operation; returns its result, or the exception it threw.</summary>
		public object End(FtpWebRequest owner, Event expected)
		{
			if (owner != request || expected != operation)
				throw new InvalidOperationException("The IAsyncResult object was not returned by this request.");
			done.WaitOne();
			return result;
		}
	}
}
