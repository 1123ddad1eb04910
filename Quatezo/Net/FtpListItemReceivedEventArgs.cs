/*
 * Carries one received listing line, its listing command and its parsed FtpFileInfo to handlers.
 * Handlers can call Ignore or Abort to set flags that internal code reads through ShouldSkip and
 * ShouldAbort.
 */
using System;

#pragma warning disable 1591

namespace Quatezo.Net
{
	[Serializable]
	public class FtpListItemReceivedEventArgs : EventArgs
	{
		private readonly FtpListingCommand _listType;
		private readonly string _rawLine;
		private readonly FtpFileInfo _fileInfo;
		private bool _abort;
		private bool _skip;

		public FtpListingCommand ListingType
		{
			get { return _listType; }
		}

		public string RawLine
		{
			get { return _rawLine; }
		}

		public FtpFileInfo File
		{
			get { return _fileInfo; }
		}

		/// <summary>
		/// Both flags are one-way: nothing here clears them once they are set.
		/// </summary>
		public void Ignore()
		{
			_skip = true;
		}

		public void Abort()
		{
			_abort = true;
		}

		internal bool ShouldSkip
		{
			get { return _skip; }
		}

		internal bool ShouldAbort
		{
			get { return _abort; }
		}

		internal FtpListItemReceivedEventArgs(FtpListingCommand listType, string rawLine, FtpFileInfo fileInfo)
		{
			_listType = listType;
			_rawLine = rawLine;
			_fileInfo = fileInfo;
		}
	}
}
