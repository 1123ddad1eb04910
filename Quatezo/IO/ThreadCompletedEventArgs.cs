using System;

namespace Quatezo.IO
{
	/// <summary>
	/// Provides data for the ThreadCompleted event of the FileSystem class.
	/// </summary>
	public class ThreadCompletedEventArgs : EventArgs
	{
		private readonly Exception _lastException;
		private readonly IFileSystem _fileSystem;

		/// <summary>
		/// Initializes a new instance of the ThreadCompletedEventArgs class.
		/// </summary>
		internal ThreadCompletedEventArgs( IFileSystem fileSystem, Exception exception )
		{
			// Both values are stored as given. Exception is null when the thread ended without
			// error, and nothing here checks fileSystem for null.
			_fileSystem = fileSystem;
			_lastException = exception;
		}

		/// <summary>
		/// The file system that is being acted on within the current thread
		/// context
		/// </summary>
		public IFileSystem FileSystem
		{
			get
			{
				return _fileSystem;
			}
		}

		/// <summary>
		/// Gets the last exception associated with the current thread or null if 
		/// no exceptions occurred
		/// </summary>
		public Exception LastException
		{
			get
			{
				return _lastException;
			}
		}
	}
}
