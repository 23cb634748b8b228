/*
 * Counting semaphore built on Monitor: WaitOn takes one unit and blocks until the count is
 * positive, and Release adds units and wakes waiters. Every change to the count is made under a
 * lock on the instance.
 */
using System;
using System.Threading;

namespace IBM.XMS.Util
{
    public class Semaphore
    {
        public Semaphore(long initialCount)
        {
            if (initialCount < 0)
                throw new ArgumentOutOfRangeException("initialCount");
            count_ = initialCount;
        }

        public Semaphore()
        {
            count_ = 0;
        }

        public void WaitOn()
        {
            lock (this)
            {
                // When a unit is free, it is taken without waiting.
                if (count_ > 0)
                {
                    count_--;
                }
                else
                {
                    // After each wake, the count is checked again before it is decremented.
                    while (count_ <= 0)
                        Monitor.Wait(this);
                    count_--;
                }
            }
        }

        /// <summary>
        /// A ThreadInterruptedException raised during the wait simply starts WaitOn again and the
        /// interrupt is dropped, so this returns only after a unit has been taken.
        /// </summary>
        public void WaitOnIgnoringInterruptions()
        {
            bool more;
            do
            {
                more = false;
                try
                {
                    WaitOn();
                }
                catch (ThreadInterruptedException)
                {
                    more = true;
                }
            } while (more);
        }

        public void Release()
        {
            lock (this)
            {
                // A waiter is pulsed each time the count goes up.
                count_++;
                Monitor.Pulse(this);
            }
        }

        public void Release(long releaseCount)
        {
            if (releaseCount <= 0)
                throw new ArgumentOutOfRangeException("releaseCount");
            lock (this)
            {
                // The count goes up by releaseCount and waiters are woken.
                count_ += releaseCount;
                // Several units may be free now, so every waiter is woken. Each one rechecks the
                // count, and any that find none wait again.
                Monitor.PulseAll(this);
            }
        }

        /// <summary>
        /// Never negative, because it starts at zero or above and WaitOn decrements it only when it
        /// is positive.
        /// </summary>
        private long count_;
    }
}
