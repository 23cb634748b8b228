namespace IBM.XMS.WCF
{
    using System;                  
    using System.ServiceModel;        
    using IBM.XMS;
    using IBM.WMQ;
    using System.Threading;

    /// <summary>
    /// Completion record for one asynchronous operation. Exactly one of success, failure or timeout
    /// is recorded; later attempts are ignored and return false.
    /// </summary>
    public class AsyncResult : System.IAsyncResult
    {
        private static readonly TraceHelper trace_ = new TraceHelper(typeof(AsyncResult));

        private AsyncCallback callback_;
        private Object state_;
        private Boolean completedSynchronously_;
        private Boolean timedOut_;
        private Boolean isCompleted_;
        private ManualResetEvent asyncWaitHandle_;
        /// <summary>
        /// Guards the completion fields and the lazy creation of the wait handle, so a waiter
        /// cannot miss the signal.
        /// </summary>
        private Object thisLock_ = new Object();
        private System.Exception exception_;
        private Object result_;
        //------------------------------------------------------------------------------
        // Constructors
        //------------------------------------------------------------------------------

        public AsyncResult(AsyncCallback callback, Object state)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("<init>AsyncResult(AsyncCallback,object)",
                             callback, state);
            }

            callback_ = callback;
            state_ = state;

            if (trace_.EntryEnabled)
            {
                trace_.Exit("<init>AsyncResult(AsyncCallback,object)");
            }
        } 

        // Requests asynchronous processing to be completed successfully.
        // Returns true if application callback was called, false otherwise
        // Note that SetCompletedAsSuccess(), SetCompletedAsFailure() and
        // SetCompletedAsTimeout may be called concurrently from only one of
        // the thread owning the operation and timer callback thread respectively)
        // At most one call will succeed in setting the result regardless of
        // how many threads calling these functions.
        public Boolean SetCompletedAsSuccess(Object result, Boolean completedSynchronously)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("SetCompletedAsSuccess(object,Boolean)",
                             result, completedSynchronously);
            }

            Boolean ret = SetCompleted(result, null, completedSynchronously, false);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("SetCompletedAsSuccess(object,Boolean)", ret);
            }

            return ret;
        }

        // Requests asynchronous processing to be completed as failure.
        // Returns true if application callback was called, false otherwise
        // This function may only be called once, if concurrent call is made
        // only one will succeed.
        public Boolean SetCompletedAsFailure(System.Exception exception, Boolean completedSynchronously)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("SetCompletedAsFailure(Exception,Boolean)",
                             exception, completedSynchronously);
            }

            Boolean ret = SetCompleted(null, exception, completedSynchronously, false);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("SetCompletedAsFailure(Exception,Boolean)", ret);
            }

            return ret;
        }

        // Requests asynchronous processing to be completed as timed out.
        // Returns true if application callback was called, false otherwise
        // This function may only be called once, if concurrent call is made
        // only one will succeed.
        public Boolean SetCompletedAsTimeout(Boolean completedSynchronously)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("SetCompletedAsTimeout(Boolean)", completedSynchronously);
            }

            Boolean ret = SetCompleted(null, null, completedSynchronously, true);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("SetCompletedAsTimeout(Boolean)", ret);
            }

            return ret;
        }

        /// <summary>
        /// Blocks until completion, then reports the outcome. A failure wins over a timeout, and
        /// the result is returned only when there was neither, so a timed-out call yields null with
        /// timedOut true.
        /// </summary>
        public Object End(out Exception e, out Boolean timedOut)
        {
            Object r;

            if (trace_.EntryEnabled)
            {
                trace_.Entry("End(out Exception,out Boolean)",
                    "e : out",
                    "timedOut : out");
            }

            // The handle is closed and dropped only on the path that waited on it; if the
            // operation had already completed, any handle created earlier stays open.
            if (!isCompleted_)
            {
                // Wait till the operation is complete
                AsyncWaitHandle.WaitOne();

                // Only after signaling can we close the wait handle
                AsyncWaitHandle.Close();
                asyncWaitHandle_ = null;
            }

            e = exception_;
            // If an exception was recorded, timedOut is reported false even when the timeout path
            // completed the operation.
            timedOut = (e == null) ? timedOut_ : false;
            r = (e == null && timedOut == false) ? result_ : null;

            if (trace_.EntryEnabled)
            {
                trace_.Exit("End(out Exception,out Boolean)", r);
            }

            return r;
        }
        /// <summary>
        /// Convenience form that discards the exception and timeout flags; on failure or timeout it
        /// simply returns null.
        /// </summary>
        public Object End()
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("End()");
            }
            Exception e;
            Boolean t;
            Object r = End(out e, out t);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("End()", r);
            }

            return r;
        }
        public Object AsyncState
        {
            get
            {
                return state_;
            }
        }
        public Boolean CompletedSynchronously
        {
            get
            {
                // Reports false until completion, so a caller polling early never sees a stale
                // synchronous flag.
                return isCompleted_ && completedSynchronously_;
            }
        }
        /// <summary>
        /// Created lazily with double-checked locking. The event starts signalled if completion
        /// already happened, so a handle requested after completion never blocks.
        /// </summary>
        public WaitHandle AsyncWaitHandle
        {
            get
            {
                if (asyncWaitHandle_ != null)
                {
                    return asyncWaitHandle_;
                }

                lock (thisLock_)
                {
                    if (asyncWaitHandle_ == null)
                    {
                        asyncWaitHandle_ = new ManualResetEvent(isCompleted_);
                    }                                  
                }

                return asyncWaitHandle_;
            }
                        
        }
        public Boolean IsCompleted
        {
            get
            {
                return isCompleted_;
            }
        }


        /// <summary>
        /// Single point that records the outcome. Returns true only for the call that actually
        /// completed the operation, which is also the only call that runs the callback.
        /// </summary>
        private Boolean SetCompleted(Object result, Exception exception,
                                    Boolean completedSynchronously,
                                    Boolean timedOut)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("SetCompleted(object,Exception,Boolean,Boolean)",
                    result, exception,
                    completedSynchronously, timedOut);
            }

            lock (thisLock_)
            {
                // A second completion, for example the timer firing after a reply arrived, is
                // rejected here.
                if (isCompleted_)
                {
                    if (trace_.EntryEnabled)
                    {
                        trace_.Exit("SetCompleted(object,Exception,Boolean,Boolean)", false, 1);
                    }
                    return false;
                }

                completedSynchronously_ = completedSynchronously;
                exception_ = exception;
                timedOut_ = timedOut;
                result_ = result;
                // Set last inside the lock so that a reader seeing true also sees the stored
                // result, exception and timeout flag.
                isCompleted_ = true;

                // If the event for this operation was created,
                // then we need to signal the event.
                // The value of the asyncWaitHandle_ field will only be available
                // after the isCompleted_ has be assigned to true (due to locking).
                // This guarantees that the event will be signaled in the case
                // of a race condition between this Set method and the AsyncWaitHandle method.
                if (!completedSynchronously &&
                    asyncWaitHandle_ != null)
                {
                    asyncWaitHandle_.Set();
                }
            } // Unlock

            // Note that we have to call this callback outside of the lock
            // to prevent possible deadlock in case of synchronous
            // calls
            if (callback_ != null)
            {
                callback_.Invoke(this);
            }

            if (trace_.EntryEnabled)
            {
                trace_.Exit("SetCompleted(object,Exception,Boolean,Boolean)", true, 2);
            }

            return true;
        }
    }
}
