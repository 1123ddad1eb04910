/*
 * Reports how many entries of a POP3 message list have been received so far out of an expected
 * total, with a percentage derived from the two counts.
 */
namespace Quatezo.Net.Mail
{
    using System;

    [Serializable]
    public class Pop3MessageListProgressEventArgs : EventArgs
    {
        private readonly int total;
        private readonly int downloaded;

        internal Pop3MessageListProgressEventArgs(int total, int downloaded)
        {
            this.total = total;
            this.downloaded = downloaded;
        }

        public int Total
        {
            get
            {
                return this.total;
            }
        }

        public int Downloaded
        {
            get
            {
                return this.downloaded;
            }
        }

        /// <summary>
        /// Example: total 40 and downloaded 10 give 25; downloaded above total is clamped to 100,
        /// and a total of 0 or less yields 0 instead of dividing by zero.
        /// </summary>
        public float Percentage
        {
            get
            {
                if (this.total > 0)
                {
                    float a = (this.downloaded * 100f) / this.total;
                    if (a <= 100f)
                    {
                        return a;
                    }
                    return 100f;
                }
                return 0f;
            }
        }
    }
}
