/*
 * Holds a mailbox's total size and message count, fixed at construction; only code inside this
 * assembly can create one, since the constructor is internal.
 */
namespace Quatezo.Net.Mail
{
    public sealed class Pop3MailboxInfo
    {
        private readonly long size;
        private readonly int messageCount;

        internal Pop3MailboxInfo(long size, int messageCount)
        {
            this.size = size;
            this.messageCount = messageCount;
        }

        public long Size
        {
            get
            {
                return this.size;
            }
        }

        public int MessageCount
        {
            get
            {
                return this.messageCount;
            }
        }
    }
}
