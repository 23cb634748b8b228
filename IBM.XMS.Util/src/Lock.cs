using System;
using System.Threading;

namespace IBM.XMS.Util
{
    /// <summary>
    /// A re-entrant lock that is taken and given back by explicit calls (not a lock block), and
    /// that tells whether the calling thread holds it.
    /// </summary>
    public class Lock
    {
        private readonly Object monitor_ = new Object();

        /// <summary>
        /// Waits until the lock is free (or held by this thread) and takes it.
        /// </summary>
        public void Acquire()
        {
            Monitor.Enter(monitor_);
        }

        /// <summary>
        /// Gives back one Acquire of the calling thread.
        /// </summary>
        public void Release()
        {
            Monitor.Exit(monitor_);
        }

        public bool CurrentThreadHoldsLock
        {
            get { return Monitor.IsEntered(monitor_); }
        }
    }
}
