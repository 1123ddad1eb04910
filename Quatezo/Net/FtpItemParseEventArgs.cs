/*
 * Carries one raw listing line and its parsed FtpFileInfo to event handlers; Item has a setter, so
 * a handler can replace the parsed entry.
 */
using System;

#pragma warning disable 1591

namespace Quatezo.Net
{
	[Serializable]
	public class FtpItemParseEventArgs : EventArgs
	{
		private readonly string _rawLine;
		private FtpFileInfo _fileInfo;

		public string RawLine
		{
			get { return _rawLine; }
		}

		public FtpFileInfo Item
		{
			get { return _fileInfo; }
			set { _fileInfo = value; }
		}

		public FtpItemParseEventArgs(string rawLine, FtpFileInfo item)
		{
			_rawLine = rawLine;
			_fileInfo = item;
		}
	}
}
