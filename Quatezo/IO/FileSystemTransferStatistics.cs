/*
 * Read-only public view of counters that other code in the assembly writes straight into the
 * internal fields; the only conversion done here is turning the elapsed count into a TimeSpan.
 */
namespace Quatezo.IO
{
    using System;

    /// <summary>
    /// Counters of the last transfer of a <see cref="FileSystem"/>: totals, transferred and
    /// skipped files and bytes, elapsed time and speed.
    /// </summary>
    public class FileSystemTransferStatistics
    {
        internal long _totalBytes;
        internal long _totalBytesTransferred;
        internal long _totalBytesSkipped;
        internal int _totalFiles;
        internal int _filesTransferred;
        internal int _filesSkipped;
        /// <summary>
        /// ElapsedTime reads this as milliseconds, so 1500 gives 1.5 seconds; as an int it holds up
        /// to about 24.8 days.
        /// </summary>
        internal int _elapsedTicks;
        internal int _bytesPerSecond;

        /// <summary>
        /// Internal alias of _totalBytes; both names read one field.
        /// </summary>
        internal long _totalSize =>
            this._totalBytes;

        public long TotalBytes =>
            this._totalBytes;

        public int TotalFiles =>
            this._totalFiles;

        public int FilesTransferred =>
            this._filesTransferred;

        public int FilesSkipped =>
            this._filesSkipped;

        public long BytesTransferred =>
            this._totalBytesTransferred;

        public long BytesSkipped =>
            this._totalBytesSkipped;

        public TimeSpan ElapsedTime =>
            TimeSpan.FromMilliseconds(this._elapsedTicks);

        public long BytesPerSecond =>
            this._bytesPerSecond;
    }
}
