/*
 * Carries the transfer state and byte counters for one POP3 progress notification; the caller
 * passes the full message size to CalculatePercentage because the event does not hold it.
 */
namespace Quatezo.Net.Mail
{
    using System;

    [Serializable]
    public class Pop3ProgressEventArgs : EventArgs
    {
        private readonly MailClientTransferState state;
        private readonly long bytesTransferred;
        private readonly int lastBytesTransferred;

        internal Pop3ProgressEventArgs(MailClientTransferState state, long bytesTransferred, int lastBytesTransferred)
        {
            this.state = state;
            // For the Connected state both counters stay at 0, whatever values were passed.
            if (state != MailClientTransferState.Connected)
            {
                this.bytesTransferred = bytesTransferred;
                this.lastBytesTransferred = lastBytesTransferred;
            }
        }

        /// <summary>
        /// Example: 512 bytes transferred of a 2048-byte message gives 25; a size of 0 returns 0,
        /// and results above 100 are clamped to 100.
        /// </summary>
        public float CalculatePercentage(long messageSize)
        {
            if (messageSize == 0L)
            {
                return 0f;
            }
            float a = (this.bytesTransferred * 100f) / messageSize;
            if (a > 100f)
            {
                return 100f;
            }
            return a;
        }

        public long BytesTransferred
        {
            get
            {
                return this.bytesTransferred;
            }
        }

        public long LastBytesTransferred
        {
            get
            {
                return this.lastBytesTransferred;
            }
        }

        public MailClientTransferState State
        {
            get
            {
                return this.state;
            }
        }
    }
}
