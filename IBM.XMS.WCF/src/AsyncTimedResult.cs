/*
 * Adds a one-shot timeout and reply cleanup to AsyncResult for an operation waiting on a
 * correlated reply. The constructor gives the base class a shared static completion callback and
 * keeps the caller's callback aside. Either the timer thread or the reply path may complete the
 * base result first; that completion runs OnCompletionCallback, which stops the timer, removes the
 * requester registered under correlId from the ReplyHelper, and only then calls the caller's
 * callback. A timeout of TimeSpan.MaxValue creates no timer.
 */
namespace IBM.XMS.WCF
{
    using System;                  
    using System.ServiceModel;        
    using IBM.XMS;
    using IBM.WMQ;
    using System.Threading;

    public class AsyncTimedResult : AsyncResult
    {
        private static readonly TraceHelper trace_ = new TraceHelper(typeof(AsyncTimedResult));

        /// <summary>
        /// Shared by every instance; Interlocked.Increment in the constructor gives the first
        /// instance UniqueID 1 and keeps IDs distinct across threads.
        /// </summary>
        private static long uniqueIDSeed_ = 0;

        private Timer timer_;
        private DateTime timerEnd_;
        private TimeSpan timeout_;
        private Boolean timerExpired_;
        private Boolean timerEnabled_;
        private AsyncCallback userCallback_;
        private long uniqueID_;
        private ReplyHelper replyHelper_;
        private string correlId_;

        /// <summary>
        /// The static delegates are built once and shared; each call reaches its instance through
        /// the timer state argument or the IAsyncResult the base class passes back.
        /// </summary>
        private static TimerCallback onTimerCallback_ =
            new TimerCallback(OnTimerCallback);
        private static AsyncCallback onCompletionCallback_ =
            new AsyncCallback(OnCompletionCallback);


        /// <summary>
        /// Passing onCompletionCallback_ to the base, not userCallback, makes the base run the
        /// cleanup first; userCallback is held in userCallback_ and called last.
        /// </summary>
        public AsyncTimedResult(TimeSpan timeout, AsyncCallback userCallback,
                                object userState, ReplyHelper replyHelper,                             
                                string correlId
                                ) :
                                base(onCompletionCallback_, userState)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("<init>AsyncTimedResult(TimeSpan,AsyncCallback,object,ReplyHelper,String)", timeout, userCallback, userState,
                            replyHelper, correlId);
            }
            userCallback_ = userCallback;
            uniqueID_ = Interlocked.Increment(ref uniqueIDSeed_);
            replyHelper_ = replyHelper;           
            correlId_ = correlId;

            timeout_ = timeout;
            // TimeSpan.MaxValue means wait forever: no timer is created, and DisableTimer then
            // reports MaxValue.
            timerEnabled_ = (timeout == TimeSpan.MaxValue) ? false : true;

            if (timerEnabled_)
            {
                // The deadline lets DisableTimer work out the time left; a 5 s timeout started at
                // time T ends at T plus 5 s.
                timerEnd_ = DateTime.Now.AddTicks(timeout.Ticks);
                // A period of -1 ms makes the timer fire once, after timeout, on a thread-pool
                // thread with this instance as its state.
                timer_ = new Timer(onTimerCallback_, this, timeout, TimeSpan.FromMilliseconds(-1));
            }

            if (trace_.EntryEnabled)
            {
                trace_.Exit("<init>AsyncTimedResult(TimeSpan,AsyncCallback,object,ReplyHelper,String)");
            }
        }

        public long UniqueID
        {
            get
            {
                return uniqueID_;
            }
        }

        public TimeSpan Timeout
        {
            get
            {
                return timeout_;
            }
        }

        /// <summary>
        /// Returns MaxValue when no timer is running, Zero once the timer has fired, and otherwise
        /// stops the timer and returns the time left before the deadline.
        /// </summary>
        public TimeSpan DisableTimer()
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("DisableTimer()");
            }

            TimeSpan timeRemaining;

            if (timerEnabled_ == false)
            {
                timeRemaining = TimeSpan.MaxValue;
            }
            else
            {
                if (timerExpired_) // Too late to disable, the timer already expired
                {
                    timeRemaining = TimeSpan.Zero;
                }
                else
                {               
                    // Clearing timerEnabled_ makes any later call return MaxValue instead of
                    // touching the now null timer_.
                    timer_.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                    timer_ = null;
                    timerEnabled_ = false;
                    // A 5 s timeout disabled after 2 s leaves about 3 s; a negative remainder from
                    // a call past the deadline is clamped to zero by Math.Max.
                    long ticksRemaining = timerEnd_.Ticks - DateTime.Now.Ticks;
                    timeRemaining = new TimeSpan(Math.Max(0, ticksRemaining));
                }
            }

            if (trace_.EntryEnabled)
            {
                trace_.Exit("DisableTimer()", timeRemaining);
            }
            
            return timeRemaining;
        }

        public void NotifyCompletion()
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("NotifyCompletion()");
            }

            // With either value null the call is skipped.
            if ((replyHelper_ != null) && (correlId_ != null))
            {
                replyHelper_.RemoveRequester(correlId_);
            }
            
            if (trace_.EntryEnabled)
            {
                trace_.Exit("NotifyCompletion()");
            }
        }



        private static void OnCompletionCallback(System.IAsyncResult ar)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("OnCompletionCallback(IAsyncResult)", ar);
            }

            // Runs on whichever thread won SetCompleted; the cast holds because
            // onCompletionCallback_ is private and only this class passes it to the base.
            AsyncTimedResult operation = (AsyncTimedResult)ar;
            // Timer and requester are cleaned up before the caller's callback runs. When the timer
            // itself completed the result, timerExpired_ is already true and DisableTimer leaves
            // the timer alone.
            operation.DisableTimer();
            operation.NotifyCompletion();
            if (operation.userCallback_ != null)
            {
                operation.userCallback_(ar);
            }

            if (trace_.EntryEnabled)
            {
                trace_.Exit("OnCompletionCallback(IAsyncResult)");
            }
        }
 
        private static void OnTimerCallback(Object state)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("OnTimerCallback(object)", state);
            }

            // This callback is called on a thread from the thread
            // pool to handle operation timeout. It may race with
            // other code (called on some other thread) that tries to
            // deliver a result to the requester.

            AsyncTimedResult operation = (AsyncTimedResult)state;

            try
            {
                try
                {
                    // Set before completing so that DisableTimer, reached through
                    // OnCompletionCallback on this same thread, returns Zero instead of changing
                    // the timer.
                    operation.timerExpired_ = true;
                    // Returns false with no change if the reply path already completed the result.
                    // Any exception, including one from the caller's callback run on this thread,
                    // is discarded by the empty catch.
                    operation.SetCompletedAsTimeout(false);
                }
                catch // NOFFDC
                {
                }
            }
            finally
            {
                // Runs even when completion lost the race or threw, so the requester is removed on
                // every timer expiry.
                operation.NotifyCompletion();
            }
        }
    }
}
