namespace Quatezo.IO
{
    using System;

    /// <summary>
    /// The error of a file-system operation; <see cref="Status"/> tells what went wrong.
    /// </summary>
    [Serializable]
    public class FileOperationException : Exception
    {
        private readonly FileOperationExceptionStatus _status;

        public FileOperationException(string message, FileOperationExceptionStatus status) : base(message)
        {
            this._status = status;
        }

        public FileOperationException(string message, Exception innerException, FileOperationExceptionStatus status) : base(message, innerException)
        {
            this._status = status;
        }

        public FileOperationExceptionStatus Status =>
            this._status;
    }
}
