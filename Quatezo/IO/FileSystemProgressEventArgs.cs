using System;
using System.IO;

namespace Quatezo.IO
{
	/// <summary>
	/// Provides progress data for file system transfer operations.
	/// </summary>
	[Serializable]
	public class FileSystemProgressEventArgs : EventArgs
	{
		/// <summary>
		/// Sentinel meaning the speed has not been computed yet for this instance; BytesPerSecond
		/// replaces it with a real value on first read.
		/// </summary>
		private const long UnknownBytesPerSecond = -1;

		/// <summary>
		/// this must be a direct refernece to the variable for performance reason
		/// don't use property
		/// </summary>
		internal long _lastBytesTransferred;

		private readonly long _bytesTransferred;
		private readonly FileSystem _sourceFileSystem;
		private readonly FileSystem _destinationFileSystem;
		private readonly object _userObject;
		private readonly long _length;
		private readonly long _destinationOffset;
		private readonly Stream _outputStream;
		private readonly long _sourceOffset;
		private string _destinationPath;
		private readonly IFileInfo _destinationFileInfo;
		private string _sourcePath;
		private readonly IFileInfo _sourceFileInfo;
		private readonly Stream _sourceStream;
		private readonly TransferState _state;
		private long _bytesPerSecond;
		private readonly long _totalSize;
		private readonly long _totalBytesTransferred;
		private readonly long _totalBytesSkipped;
		private readonly int _totalFiles;
		private readonly int _filesTransferred;
		private readonly int _filesSkipped;
		private bool _skip;
		private FileComparisonResult _comparisonResult;
		private bool _sourcePathChanged;
		private bool _destinationPathChanged;

		/// <summary>
		/// Initializes a new instance of the FileSystemProgressEventArgs class.
		/// </summary>
		internal FileSystemProgressEventArgs( object userObject,
											  TransferState state, 
											  long bytesTransferred,
											  long lastBytesTransferred,
											  FileSystem sourceFileSystem,
											  string sourcePath,
											  IFileInfo sourceFileInfo,
											  FileSystem destinationFileSystem,
											  string destinationPath,
											  IFileInfo destinationFileInfo,
											  Stream sourceStream,
											  long sourceOffset,
											  long destinationOffset,
											  long length, 
											  Stream outputStream,
											  bool forceGeTransfers )
		{
			_userObject = userObject;
			_state = state;
			_bytesTransferred = bytesTransferred;
			_lastBytesTransferred = lastBytesTransferred;

			// Start with the sentinel so the speed is computed lazily, once per instance, on the
			// first read of BytesPerSecond.
			_bytesPerSecond = UnknownBytesPerSecond;

			_sourceFileSystem = sourceFileSystem;
			_destinationFileSystem = destinationFileSystem;
			_destinationPath = destinationPath;
			_destinationFileInfo = destinationFileInfo;
			_sourcePath = sourcePath;
			_sourceFileInfo = sourceFileInfo;
			_sourceStream = sourceStream;
			_sourceOffset = sourceOffset;
			_destinationOffset = destinationOffset;
			_length = length;
			_outputStream = outputStream;

			// The source file system's statistics take precedence. When sourceFileSystem is null
			// the destination is dereferenced, so at least one of the two must be non-null.
			if ( sourceFileSystem != null )
			{
				// Totals are copied only for forced, bulk or threaded transfers; otherwise they
				// stay zero and TotalSize, TotalFiles and TotalPercentage report zero.
				if ( forceGeTransfers || sourceFileSystem.IsBulking() || sourceFileSystem.ThreadId > 0 )
				{
					_totalSize = sourceFileSystem.LastTransferStatistics._totalSize;
					_totalBytesTransferred = sourceFileSystem.LastTransferStatistics._totalBytesTransferred;
					_totalBytesSkipped = sourceFileSystem.LastTransferStatistics._totalBytesSkipped;
					_totalFiles = sourceFileSystem.LastTransferStatistics._totalFiles;
					_filesTransferred = sourceFileSystem.LastTransferStatistics._filesTransferred;
					_filesSkipped = sourceFileSystem.LastTransferStatistics._filesSkipped;
				}
			}
			else
			{
				if ( forceGeTransfers || destinationFileSystem.IsBulking() || destinationFileSystem.ThreadId > 0 )
				{
					_totalSize = destinationFileSystem.LastTransferStatistics._totalSize;
					_totalBytesTransferred = destinationFileSystem.LastTransferStatistics._totalBytesTransferred;
					_totalBytesSkipped = destinationFileSystem.LastTransferStatistics._totalBytesSkipped;
					_totalFiles = destinationFileSystem.LastTransferStatistics._totalFiles;
					_filesTransferred = destinationFileSystem.LastTransferStatistics._filesTransferred;
					_filesSkipped = destinationFileSystem.LastTransferStatistics._filesSkipped;
				}
			}
		}

		/// <summary>
		/// The result of comparing the source and destination files
		/// </summary>
		public FileComparisonResult ComparisonResult
		{
			get
			{
				return _comparisonResult;
			}
			set
			{
				_comparisonResult = value;
			}
		}

		/// <summary>
		/// The approximate amount of time that will be required to transfer 
		/// the remaining amount alone
		/// </summary>
		public TimeSpan RemainingTime
		{
			get
			{
				// Reads BytesPerSecond, so the speed is computed on first use if it has not been
				// yet. For example, 10,000,000 length,
				// 4,000,000 done at 1,000,000 B/s gives 6000 ms.
				return new TimeSpan( 0, 0, 0, 0,
									 BytesPerSecond > 0
										 ? (int) ( ( _length - _bytesTransferred ) * 1000 / BytesPerSecond )
										 : 0 );
			}
		}

		/// <summary>
		/// The approximate amount of time that will be required to transfer 
		/// the remaining amount including all the files within directory operations
		/// </summary>
		public TimeSpan TotalRemainingTime
		{
			get
			{
				// Same rule as RemainingTime, applied to the whole operation's total size.
				return new TimeSpan( 0, 0, 0, 0,
									 BytesPerSecond > 0
										 ? (int) ( ( _totalSize - _totalBytesTransferred ) * 1000 / BytesPerSecond )
										 : 0 );
			}
		}

		/// <summary>
		/// Lets you know how fast the file is being transferred for the current 
		/// file transfer being executed. This is different from the total bytes
		/// per second transferred.
		/// </summary>
		public long BytesPerSecond
		{
			get
			{
				if ( _bytesPerSecond == UnknownBytesPerSecond )
				{
					// Speed is only meaningful while data is moving or being compared; every other
					// state reports zero.
					if ( _state == TransferState.Uploading || _state == TransferState.Downloading || _state == TransferState.Comparing )
					{
						int tickCount = Environment.TickCount;

						int prevTickCount;
						long prevBytesPerSecond;
						long prevBytes;
						if ( _sourceFileSystem != null )
						{
							_sourceFileSystem.BytesPerSecondInfo( _userObject, out prevTickCount,
																  out prevBytesPerSecond, out prevBytes );
						}
						else
						{
							_destinationFileSystem.BytesPerSecondInfo( _userObject, out prevTickCount,
																	   out prevBytesPerSecond, out prevBytes );
						}

						// Environment.TickCount is an int that wraps, and int subtraction still
						// gives the elapsed milliseconds across the wrap.
						int timeDifference = tickCount - prevTickCount;

						// Below the update interval the sample is too short to be reliable, so the
						// previous speed is reused and the stored sample is left untouched.
						if ( timeDifference > 0 && timeDifference >= FileSystem.BytesPerSecondUpdateInterval )
						{
							long bytesDifference = _bytesTransferred - prevBytes;
							// For example, 512,000 bytes over 500 ms gives 1,024,000 B/s.
							long currentBps = bytesDifference * 1000 / timeDifference;
							// A previous speed of zero means there is no earlier sample, so the
							// first measurement is taken as is.
							if ( prevBytesPerSecond == 0 )
								_bytesPerSecond = currentBps;
							else
							{
								// average the new value with the precious value proportionately
								// by giving more weight to the precious value to smooth out the
								// speed distribution
								_bytesPerSecond = ( prevBytesPerSecond * 6 + currentBps * 4 ) * 102 / 1000;
							}

							// Both ends keep the sample under the same user object, so the next
							// event on either side continues from this measurement.
							if ( _sourceFileSystem != null )
							{
								_sourceFileSystem.UpdateBytesPerSecondInfo( _userObject, tickCount,
																			_bytesPerSecond, _bytesTransferred );
							}

							if ( _destinationFileSystem != null )
							{
								_destinationFileSystem.UpdateBytesPerSecondInfo( _userObject, tickCount, _bytesPerSecond,
																				 _bytesTransferred );
							}
						}
						else
						{
							_bytesPerSecond = prevBytesPerSecond;
						}
					}
					else
					{
						_bytesPerSecond = 0;
					}
				}

				return _bytesPerSecond;
			}
		}

		/// <summary>
		/// The percentage of the current file that has been transferred
		/// </summary>
		public float Percentage
		{
			get
			{
				// Completed states and a full byte count report 100 before the division. This also
				// covers a zero length with zero bytes transferred.
				if ( _state == TransferState.FileUploaded || _state == TransferState.FileDownloaded || _bytesTransferred == _length )
				{
					return 100;
				}

				if ( _length > 0 )
				{
					float per = _bytesTransferred * 100.0f / _length;
					// Clamped in case more bytes are reported than the length.
					return per > 100.0f ? 100.0f : per;
				}

				return 0;
			}
		}

		/// <summary>
		/// Lets client identify the bytes transferred from the last function call instance
		/// Client can these to track sending back data to the parent processes
		/// </summary>
		public long LastBytesTransferred
		{
			get
			{
				return _lastBytesTransferred;
			}
		}

		/// <summary>
		/// Lets client identify the total bytes that has been transferred
		/// to either from a remote or local file system
		/// </summary>
		public long BytesTransferred
		{
			get
			{
				return _bytesTransferred;
			}
		}

		/// <summary>
		/// The userObject passed in the beginning of the operation
		/// like clargs
		/// </summary>
		public object UserObject
		{
			get
			{
				return _userObject;
			}
		}

		/// <summary>
		/// Lets client identify the state of the transfer
		/// </summary>
		public TransferState State
		{
			get
			{
				return _state;
			}
		}

		/// <summary>
		/// The FileSystem object that represents the source. This is like the calling
		/// object that initiated the call to upload to the remote
		/// </summary>
		public FileSystem SourceFileSystem
		{
			get
			{
				return _sourceFileSystem;
			}
		}

		/// <summary>
		/// The FileSystem object at the destination. This is the actual object that received
		/// the call to upload the file.
		/// </summary>
		public FileSystem DestinationFileSystem
		{
			get
			{
				return _destinationFileSystem;
			}
		}

		/// <summary>
		/// The destination path of the transfer
		/// </summary>
		public string DestinationPath
		{
			get
			{
				return _destinationPath;
			}
			set
			{
				// An empty string is rejected as well as null, both with ArgumentNullException.
				if ( string.IsNullOrEmpty( value ) )
				{
					throw new ArgumentNullException( "value" );
				}

				_destinationPath = value;
				// Set on every assignment, even when the value is the same, so the transfer can
				// tell that a handler touched the path.
				_destinationPathChanged = true;
			}
		}

		/// <summary>
		/// Returns the IFileInfo object for the destination file
		/// </summary>
		public IFileInfo DestinationFileInfo
		{
			get
			{
				return _destinationFileInfo;
			}
		}

		/// <summary>
		/// The source path of the transfer
		/// </summary>
		public string SourcePath
		{
			get
			{
				return _sourcePath;
			}
			set
			{
				if ( string.IsNullOrEmpty( value ) )
				{
					throw new ArgumentNullException( "value" );
				}

				_sourcePath = value;
				// Set on every assignment, even when the value is the same, so the transfer can
				// tell that a handler touched the path.
				_sourcePathChanged = true;
			}
		}

		/// <summary>
		/// Returns the IFileInfo object for the source file
		/// </summary>
		public IFileInfo SourceFileInfo
		{
			get
			{
				return _sourceFileInfo;
			}
		}

		/// <summary>
		/// Lets you know whether the source path changed within the event handler
		/// </summary>
		public bool SourcePathChanged
		{
			get
			{
				return _sourcePathChanged;
			}
		}

		/// <summary>
		/// Lets you know whether the destination path changed within the event handler
		/// </summary>
		public bool DestinationPathChanged
		{
			get
			{
				return _destinationPathChanged;
			}
		}

		/// <summary>
		/// Informs you about the source offset
		/// </summary>
		public long SourceOffset
		{
			get
			{
				return _sourceOffset;
			}
		}

		/// <summary>
		/// Informs you about the destination offset at which the file was uploaded/downloaded 
		/// to this point
		/// </summary>
		public long DestinationOffset
		{
			get
			{
				return _destinationOffset;
			}
		}

		/// <summary>
		/// You can break at the end of this event handler if you don't want
		/// to perform this file serving at all. This is useful for deciding to resume
		/// a file that has already been partially uploaded
		/// </summary>
		public bool Skip
		{
			get
			{
				return _skip;
			}
			// Setting this only records the handler's choice. Acting on it is left to whatever
			// raised the event.
			set
			{
				_skip = value;
			}
		}

		/// <summary>
		/// The source Stream for the transfers
		/// </summary>
		public Stream SourceStream
		{
			get
			{
				return _sourceStream;
			}
		}

		/// <summary>
		/// This is the total file size i.e the amt of size for the file that needs
		/// to be uploaded or downloaded. This really makes sense with the client server
		/// metaphor
		/// </summary>
		public long Length
		{
			get
			{
				return _length;
			}
		}

		/// <summary>
		/// This is the destination Stream for the transfers
		/// </summary>
		public Stream OutputStream
		{
			get
			{
				return _outputStream;
			}
		}

		/// <summary>
		/// The total size of all the files in the directory (if applicable)
		/// </summary>
		public long TotalSize
		{
			get
			{
				return _totalSize;
			}
		}

		/// <summary>
		/// The total bytes transferred for all the files being operated on. This is useful
		/// in calculate the total percentage
		/// </summary>
		public long TotalBytesTransferred
		{
			get
			{
				// Adds the current file's progress to the snapshot taken in the constructor.
				return _totalBytesTransferred + _bytesTransferred;
			}
		}

		/// <summary>
		/// The total number of files being transferred in this operation. This is useful 
		/// in calculating the total percentage for serving files for multiple files
		/// </summary>
		public int TotalFiles
		{
			get
			{
				return _totalFiles;
			}
		}

		/// <summary>
		/// The files transferred at this point in time to the caller. This is across
		/// all the threads in a threaded operation
		/// </summary>
		public int FilesTransferred
		{
			get
			{
				return _filesTransferred;
			}
		}

		/// <summary>
		/// The number of files that were skipped because they were already newly sync'ed
		/// </summary>
		public int FilesSkipped
		{
			get
			{
				return _filesSkipped;
			}
		}

		/// <summary>
		/// Sum of the file sizes for all the files that were skipped because they were
		/// already in sync
		/// </summary>
		public long TotalBytesSkipped
		{
			get
			{
				return _totalBytesSkipped;
			}
		}

		/// <summary>
		/// The percentage of all the files being transferred completed with the current
		/// transfer in operation. This gives you an estimate of the overall progress so far
		/// </summary>
		public float TotalPercentage
		{
			get
			{
				if ( _totalSize > 0 )
				{
					// Skipped bytes count as done. For example, total 1000 with 300 transferred,
					// 100 in the current file and 200 skipped gives 60%.
					float per = ( _totalBytesTransferred + _bytesTransferred + _totalBytesSkipped ) * 100.0f / _totalSize;
					return per > 100.0f ? 100.0f : per;
				}

				return 0;
			}
		}
	}

}
