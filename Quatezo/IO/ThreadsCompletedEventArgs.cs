/*
 * Event data for a threads-completed event; it carries no values.
 */
namespace Quatezo.IO
{
    using System;

    public class ThreadsCompletedEventArgs : EventArgs
    {
        internal ThreadsCompletedEventArgs()
        {
        }
    }
}
