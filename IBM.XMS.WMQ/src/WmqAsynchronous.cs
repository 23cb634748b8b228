using System;
using System.Collections;
using IBM.XMS.Admin.Objects;
using IBM.XMS.Util;
using IBM.WMQ;
using System.Threading;


namespace IBM.XMS.WMQ
{
    /// <summary>Central class that provides a framework to implement Asynchronous services.</summary>
    /// <remarks>
    /// WmqAsynchronous provides the infrastructure for asynchronous delivery of messages. There is one
    /// WmqAsynchronous instance per Connection with AsyncMessage Consumers. WmqAsynchronous encapsulates
    /// a single thread that is used as a dispatcher of the consumers that have been registered (for Asyn_
    /// chronous Delivery into the instance).
    /// </remarks>
    internal sealed class WmqAsynchronous : IThreadRunnable
	{
		/// <summary>Constructor for WmqAsynchronous</summary>
		/// <param name="s">session to associate with asynchronous delivery services</param>
		internal WmqAsynchronous(WmqSession s)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ctor()");
            session_    = s;
            connection_ = s.Connection;

            msgBatchSize_       = connection_.AsyncConsumerMessageBatchSize;
            pollingInterval_    = connection_.AsyncConsumerPollingInterval;
            // The lock wait in the consumer list is three polling intervals, e.g. a 5000 ms
            // interval gives 15000 ms. Remove waits that long for the dispatcher to let go of a
            // consumer before forcing the release.
            consumers_ = new AsyncMessageConsumers((pollingInterval_ * 3));
            // Recorded only; nothing in this class reads it afterwards.
            ParentThread_ = Thread.CurrentThread;

            // tId is static and incremented without a lock, so two instances built at once can get
            // the same thread name; the name is used only to label the thread.
            String threadName = "AsyncDelivery" + tId;
            ++tId;

            // The thread is created here but not started; the state stays Stopped until something
            // sets it to Running, and Run leaves at once if it is not Running.
            asyncThread_ = WMQXMSUtil.CreateThread(this, threadName, true);
            if ( tc.EntryEnabled )
                Tr.Exit(tc, "ctor()");
        }

        /// <summary>Getter for internal variable State</summary>
        /// <returns>State of WmqAsynchronous</returns>
        internal WmqAsyncState State
        {
            get
            {
                lock (stateLock_)
                {
                    return state_;
                }
            }

            set
            {
                lock (stateLock_)
                {
                    // Values outside the enum are dropped silently, so a cast integer can never
                    // put the dispatcher in an unknown state.
                    if (System.Enum.IsDefined(typeof(WmqAsyncState), value)) 
                    {
                        state_ = value;
                        // Wakes any thread waiting on stateLock_ for a state change.
                        Monitor.PulseAll (stateLock_);
                    }
                }
            }
        }

        /// <summary>Getter for thread component</summary>
        /// <returns>Copy of thread component</returns>
	    internal WmqThread AsyncThread
	    {
	        get {return asyncThread_;}
	        set {asyncThread_ = value;}
	    }

		/// <summary>  Add consumer to Async consumers. This will enable delivery of inbound messages into the
		/// MessageListener of this consumer, by the asynchronous thread.
		/// </summary>
		/// <param name="consumer">MessageConsumer for Async Delivery</param>
		internal void AddAsyncConsumer(WmqMessageConsumer consumer)
		{
		    if ( tc.EntryEnabled )
		        Tr.Entry(tc, "AddAsyncConsumer()");
		    consumers_.Add(consumer);
		    if ( tc.EntryEnabled )
		        Tr.Exit(tc, "AddAsyncConsumer()");
		}

		/// <summary>Remove consumer from the list of consumers for Asynchronous Delivery</summary>
		/// <param name="consumer">MessageConsumer to remove</param>
		/// <seealso cref="AddAsyncConsumer">
		///</seealso>
		internal void RemoveAsyncConsumer(WmqMessageConsumer consumer)
		{
            if ( tc.EntryEnabled )
                Tr.Entry(tc, "RemoveAsyncConsumer()");
		    consumers_.Remove(consumer);
            if ( tc.EntryEnabled )
                Tr.Exit(tc, "RemoveAsyncConsumer()");
		}

		/// <summary>  Shutdown the async thread</summary>
		internal void Shutdown()
		{
		    if ( tc.EntryEnabled )
		        Tr.Entry(tc, "Shutdown()");
        
		    // Called from the dispatcher itself (for example from inside a listener), the state
		    // can be changed directly because the loop will see it on its next check. From another
		    // thread only flags are raised, so the loop stops itself and runs End.
		    if (Thread.CurrentThread.Equals(asyncThread_.Instance))
		    {
		        // This is being invoked by the async thread itself.
		        // setting the state here
		        if ( tc.DebugEnabled )
		            Tr.Entry(tc, "Shutdown() : Being called by our own thread.");

                State = WmqAsyncState.Stopped;
		    }
		    else
		    {
		        // We are invoking this and the async thread would change the state
                suspendAsyncThread_ = true;
                // Both flags must be set: the loop condition exits only when stop and suspend are
                // both true.
                stopAsyncThread_ = true;
		    }

		    if ( tc.EntryEnabled )
		        Tr.Exit(tc, "Shutdown()");
		}

		/// <summary> Cleanup after the run()</summary>
		private void End()
		{
		    if ( tc.EntryEnabled )
		        Tr.Entry(tc, "End()");
            // Pulse for the control async services, who might
            // be waiting for it to shutdown
		    lock (suspendLock_)
		    {
		        // Releases callers blocked in ControlAsyncServices so they do not wait forever
		        // once the thread has ended. The state is set under the same lock so a caller
		        // checking it there cannot miss this pulse.
		        State = WmqAsyncState.Stopped;
		        Monitor.PulseAll(suspendLock_);
		    }
            // Cannot set the thread variables to null unless the Connection and
            // Session objects are made reusable
            State = WmqAsyncState.Stopped;
		    if ( tc.EntryEnabled )
		        Tr.Exit(tc, "End()");
		}

		/// <summary>Checks if consumers are registered for Asynchronous Delivery</summary>
		/// <returns>true if consumers are registered</returns>
		internal bool HasConsumers()
		{
		    if ( tc.EntryEnabled )
		        Tr.Entry(tc, "HasConsumers()");
            bool ret = (consumers_.Count() > 0);
            if ( tc.DebugEnabled )
                Tr.Debug(tc, "HasConsumers() : return = " + ret);
            if ( tc.EntryEnabled )
                Tr.Exit(tc, "HasConsumers()");
            return ret;
		}

		/// <summary>
		/// Used by functions which are called in the context of this Asynchronous Consumer to determine
		/// whether they are being called from the onMessage() function or from some other part of this thread.
		/// </summary>
		/// <returns>true if this function is being called from the asynchronous delivery thread, false otherwise.</returns>
		internal bool CallingFromOnMessage()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CallingFromOnMessage()");

			// Determine the current thread object...
			Thread currentThread = Thread.CurrentThread;

			// See if this is the same as the Async Thread...
			bool callingFromOnMessage = false;
			// Compares against the dispatcher thread, so this is true for any code running on that
			// thread, not only inside a listener.
			if (asyncThread_.Instance.Equals(currentThread))
			{
				callingFromOnMessage = true;
			}

			if (tc.DebugEnabled) Tr.Debug(tc, "CallingFromOnMessage() : returning = " + callingFromOnMessage);
			if (tc.EntryEnabled) Tr.Exit(tc, "CallingFromOnMessage()");
			return callingFromOnMessage;
		}

        /// <summary>Function that is executed in the asynchronous thread, to dispatch messages on Asynchronous Consumers</summary>
		public void Run()
		{
            if ( tc.EntryEnabled )
                Tr.Entry(tc, "Run()");
            bool nothingReceived = true;
            WmqMessageConsumer blockOnConsumer = null;
            WmqMessageConsumer consumer = null;
            try
            {
                // Suspend alone does not end the loop; it only makes the idle path pulse
                // suspendLock_. The loop ends when both flags are set, the state leaves Running,
                // or a break below fires.
                while (State == WmqAsyncState.Running && (!stopAsyncThread_ || !suspendAsyncThread_))
                {
                    try
                    {
                        nothingReceived = true;
                        consumer = null;
                        // The batch pass runs only with two or more consumers; a single consumer
                        // is served only by the blocking receive further down.
                        if (consumers_.Count() > 1)
                        {
                            // The first LockNext restarts at the start of the list and later ones
                            // move round it; the pass ends when LockNext returns null past the
                            // last consumer.
                            for (bool reset = true; State == WmqAsyncState.Running; reset = false)
                            {
                                blockOnConsumer = consumers_.LockNext(reset);
                                if ( blockOnConsumer == null )
                                    break;

                                // Takes at most msgBatchSize_ messages from one consumer before
                                // moving on, so one busy queue cannot starve the rest. A zero wait
                                // makes ReceiveAsync return false at once when the queue is empty.
                                for (int count = 0; count < msgBatchSize_; ++count)
                                {
                                    if ( State != WmqAsyncState.Running )
                                        break;

                                    if ( ! blockOnConsumer.ReceiveAsync(0) )
                                        break;
                                    nothingReceived = false;
                                    consumer = blockOnConsumer;
                                }
                            }
                        }
                    }
                    catch (IllegalStateException mqe)
                    {
                        if (tc.DebugEnabled)
                        {
                            Tr.Exception(tc, mqe);
                            Tr.Debug(tc, "Run() : MQException received in Asynchronous Consumer, closing");
                        }
                        // Any delivery failure stops the whole dispatcher, not just this consumer;
                        // the failing consumer is also dropped from the list.
                        State = WmqAsyncState.Stopped;
                        consumers_.UnlockCurrent();
                        RemoveAsyncConsumer(blockOnConsumer);
                        blockOnConsumer = null;
                        // Not reported once the connection is closed, since the failure is then an
                        // expected side effect of the close.
                        if (!connection_.IsClosed && (null != connection_.ExceptionListener))
                        {
                            if (tc.DebugEnabled)
                            {
                                Tr.Debug(tc, "Run() : Delivering caught exception to the exception listener.");
                            }
                            connection_.DeliverException(mqe, false);
                        }
                    }
                    catch (IBM.WMQ.MQException mqe)
                    {
                        if (tc.DebugEnabled)
                        {
                            Tr.Exception(tc, mqe);
                            Tr.Debug(tc, "Run() : MQException received in Asynchronous Consumer, removing consumer");
                        }
                        State = WmqAsyncState.Stopped;
                        consumers_.UnlockCurrent();
                        RemoveAsyncConsumer(blockOnConsumer);
                        blockOnConsumer = null;
                        if (!connection_.IsClosed && (null != connection_.ExceptionListener))
                        {
                            if (tc.DebugEnabled)
                            {
                                Tr.Debug(tc, "Run() : Delivering caught exception to the exception listener.");
                            }
                            connection_.DeliverException(mqe, false);
                        }
                    }
                    catch (System.Exception pe)
                    {
                        if (tc.DebugEnabled)
                        {
                            Tr.Exception(tc, pe);
                            Tr.Debug(tc, "Run() : Exception received in Asynchronous Consumer, removing consumer");
                        }
                        State = WmqAsyncState.Stopped;
                        consumers_.UnlockCurrent();
                        RemoveAsyncConsumer(blockOnConsumer);
                        blockOnConsumer = null;
                        // Unlike the MQ cases, other exceptions are reported even on a closed
                        // connection, with the closed flag passed along.
                        if (null != connection_.ExceptionListener)
                        {
                            if (tc.DebugEnabled)
                            {
                                Tr.Debug(tc, "Run() : Delivering caught exception to the exception listener.");
                            }
                            connection_.DeliverException(pe, connection_.IsClosed);
                        }
                    }
                    finally
                    {
                        // The consumer lock is released on every pass, whether or not a message
                        // arrived, so Remove on another thread never has to wait a full batch.
                        if (consumer == null)
                            consumers_.UnlockCurrent();
                        else if (blockOnConsumer != null)
                        {
                            consumers_.UnlockCurrent();
                            consumer = null;
                        }
                        blockOnConsumer = null;
                    }

                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "Run() : leaving the consumer polling loop, nothingReceived = " + nothingReceived);
                    }

                    if (State == WmqAsyncState.Running)
                    {
                        if (nothingReceived)
                        {
                            // When idle while a suspend is asked for, wake the thread blocked in
                            // ControlAsyncServices; this is what tells it the dispatcher has
                            // reached a quiet point.
                            if (suspendAsyncThread_)
                            {
                                lock (suspendLock_)
                                {
                                    Monitor.PulseAll(suspendLock_);
                                }
                            }
                            // A closed session ends the dispatcher for good, even with consumers
                            // still registered.
                            if (session_.State == WmqSessionState.Closed)
                            {
                                if (tc.DebugEnabled)
                                {
                                    Tr.Debug(tc, "Run() : Session has been closed, changing state to WmqAsyncState.Stopped");
                                }
                                State = WmqAsyncState.Stopped;
                                break;
                            }
                            if (session_.State == WmqSessionState.Stopped)
                            {
                                try
                                {
                                    // A stopped session blocks here for at most one polling
                                    // interval, then the loop checks the flags and state again.
                                    session_.WaitForSessionToStart(pollingInterval_);
                                }
                                catch (IllegalStateException)
                                {
                                    if (tc.DebugEnabled)
                                    {
                                        Tr.Debug(tc, "Run() : Session has been closed behind us and thus the IllegalStateException. Changing state to WmqAsyncState.Stopped");
                                    }
                                    State = WmqAsyncState.Stopped;
                                }
                                catch (System.Exception pe)
                                {
                                    if (tc.DebugEnabled)
                                    {
                                        Tr.Debug(tc, "Run() : WaitForSessionToStart threw exception");
                                        Tr.Exception(tc, pe);
                                    }
                                    if (tc.DebugEnabled)
                                    {
                                        Tr.Debug(tc, "Run() : WaitForSessionToStart threw exception, changing state to WmqAsyncState.Stopped");
                                    }
                                    State = WmqAsyncState.Stopped;
                                }
                                // Goes back to the loop condition, so a state set to Stopped above
                                // ends the loop.
                                continue;
                            }

                            if (consumer == null)
                            {
                                try
                                {
                                    if (tc.DebugEnabled)
                                    {
                                        Tr.Debug(tc, "Run() : Setting blockOnConsumer.");
                                    }
                                    // Starts from the first consumer. With several consumers the
                                    // blocking receive always lands on the first one.
                                    consumer = consumers_.LockNext(true);
                                    if (tc.DebugEnabled && consumer == null)
                                    {
                                        Tr.Debug(tc, "Run() : No consumers registered. Not setting blockOnConsumer.");
                                    }
                                }
                                catch (System.Exception pe)
                                {
                                    if (tc.DebugEnabled)
                                    {
                                        Tr.Debug(tc, "Run() : Exception caught assigning blockOnConsumer");
                                        Tr.Exception(tc, pe);
                                    }
                                }
                            }
                            // With no consumer, or while session_.TimeSpace holds, the thread
                            // sleeps for the polling interval instead of blocking on a receive.
                            if ( consumer == null || session_.TimeSpace )
                            {
                                try
                                {
                                    // TimeSpan ticks are 100 ns, so 10000 ticks make 1 ms; e.g. an
                                    // interval of 5000 gives 5 s.
                                    Thread.Sleep(new TimeSpan(10000L * pollingInterval_));
                                }
                                catch (System.Exception) {} // Ignore any Exception from Sleep
                                continue;
                            }
                            try
                            {
                                // Blocks for up to one polling interval waiting for a message, so
                                // an idle connection does not spin.
                                consumer.ReceiveAsync(pollingInterval_);
                            }
                            catch (IllegalStateException mqe)
                            {
                                if (tc.DebugEnabled)
                                {
                                    Tr.Exception(tc, mqe);
                                    Tr.Debug(tc, "Run() : MQException received in Asynchronous Consumer, closing");
                                }
                                State = WmqAsyncState.Stopped;
                                consumers_.UnlockCurrent();
                                RemoveAsyncConsumer(consumer);
                                consumer = null;
                                if (!connection_.IsClosed && (null != connection_.ExceptionListener))
                                {
                                    if (tc.DebugEnabled)
                                    {
                                        Tr.Debug(tc, "Run() : Delivering caught exception to the exception listener.");
                                    }
                                    connection_.DeliverException(mqe, false);
                                }
                            }
                            catch (IBM.WMQ.MQException mqe)
                            {
                                if (tc.DebugEnabled)
                                {
                                    Tr.Exception(tc, mqe);
                                    Tr.Debug(tc, "Run() : MQException received in Asynchronous Consumer, removing blockOnConsumer");
                                }
                                State = WmqAsyncState.Stopped;
                                consumers_.UnlockCurrent();
                                RemoveAsyncConsumer(consumer);
                                consumer = null;
                                if (!connection_.IsClosed && (null != connection_.ExceptionListener))
                                {
                                    if (tc.DebugEnabled)
                                    {
                                        Tr.Debug(tc, "Run() : Delivering caught exception to the exception listener.");
                                    }
                                    connection_.DeliverException(mqe, false);
                                }
                            }
                            catch (System.Exception pe)
                            {
                                if (tc.DebugEnabled)
                                {
                                    Tr.Exception(tc, pe);
                                    Tr.Debug(tc, "Run() : Exception received in Asynchronous Consumer, removing blockOnConsumer");
                                }
                                State = WmqAsyncState.Stopped;
                                consumers_.UnlockCurrent();
                                RemoveAsyncConsumer(consumer);
                                consumer = null;
                                if (null != connection_.ExceptionListener)
                                {
                                    if (tc.DebugEnabled)
                                    {
                                        Tr.Debug(tc, "Run() : Delivering caught exception to the exception listener.");
                                    }
                                    connection_.DeliverException(pe, connection_.IsClosed);
                                }
                            }
                            finally
                            {
                                // Runs after the error paths too, so the lock is always released
                                // before the next pass.
                                consumers_.UnlockCurrent();
                                consumer = null;
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Exception(tc, e);
                }
                // Rethrows with "throw e", so the stack trace starts here.
                throw e;
            }
            finally
            {
                // Makes sure no consumer stays locked after the thread ends, so a later Remove
                // does not wait out its timeout.
                consumers_.UnlockCurrent();
                End();
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Run()");
            }
		}

		/// <summary>
		/// This is used to suspend Asynchronous Delivery for the connection and becomes the async threads'
		/// responsibility to examine the flag and reflect the state.
		/// </summary>
		internal void ControlAsyncServices()
		{
            if ( tc.EntryEnabled )
                Tr.Entry(tc, "ControlAsyncServices()");

            // Set the flag that it checks every pollingInterval
            suspendAsyncThread_  = true;
            try
            {
                // The state is checked under suspendLock_, which End also holds when it sets the
                // state to Stopped and pulses, so End's pulse cannot be missed.
                lock (suspendLock_)
                {
                    if (State != WmqAsyncState.Stopped)
                    {
                        // No timeout: this returns only on a pulse from the idle path or from End,
                        // or on interrupt.
                        Monitor.Wait(suspendLock_);
                    }
                }
            }
            catch (ThreadInterruptedException) {}
            finally
            {
                if ( tc.EntryEnabled )
                    Tr.Exit(tc, "ControlAsyncServices()");
            }
		}

        /// <summary>Set to true to stop the thread</summary>
        volatile bool stopAsyncThread_;

        /// <summary>Set to true to suspend the thread</summary>
        volatile bool suspendAsyncThread_;
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqAsynchronous),
			                                            "WMQClient",
			                                            "IBM.XMS.NLS.CWSMQMessages");
        /// <summary>Object that has the state for the program semantics</summary>
        /// <returns>Object that has the state for the program semantics</returns>
        private WmqAsyncState state_ = WmqAsyncState.Stopped;
        /// <summary>
        /// Shared by all instances to number the thread names.
        /// </summary>
        private static int    tId    = 0;
        private readonly AsyncMessageConsumers consumers_;
        private readonly WmqConnection connection_;
        private readonly WmqSession session_;
        private WmqThread asyncThread_;
        private System.Threading.Thread ParentThread_;
        private readonly object stateLock_ = new object();
        /// <summary>
        /// Not used by the code in this file.
        /// </summary>
        private readonly object endLock_ = new object();
        private readonly Object suspendLock_ = new Object();
        /// <summary>Time to sleep to before next loop when there are no messages</summary>
        /// <returns>Time in milliseconds</returns>
        private readonly int pollingInterval_;
        /// <summary>
        /// A value of zero or less means the batch loop takes no messages, so consumers are served
        /// only by the blocking receive.
        /// </summary>
        private readonly int msgBatchSize_;
    }

    /// <summary>Encapsulates an array of Consumers and provides services to lock a consumer</summary>
    /// <remarks>
    /// AsyncMessageConsumer encapsulates an array of Consumers and the code required to lock one at a time
    /// for a user. This is used with Asynchronous Message Consumers.
    /// </remarks>
    internal class AsyncMessageConsumers
	{
        /// <summary> Maximum wait interval for locked consumers. Its a function of polling interval</summary>
        /// <param name="waitInterval">Wait interval in milliseconds</param>
        public AsyncMessageConsumers(int waitInterval)
        {
            if ( tc.EntryEnabled )
                Tr.Entry(tc, "ctor(int)");
            lockMaxWaitInterval_ = waitInterval;
            if ( tc.EntryEnabled )
                Tr.Exit(tc, "ctor(int)");
        }

        /// <summary>Returns the next available consumer in a circular buffer setup</summary>
        /// <param name="reset">If the logic has to start from any where</param>
        public WmqMessageConsumer LockNext(bool reset)
        {
            if ( tc.EntryEnabled )
                Tr.Entry(tc, "LockNext(bool)");
            WmqMessageConsumer ret = null;

            lock (stateLock_)
            {
                // Taking the next consumer always releases the previous one first, so at most one
                // consumer is locked at a time.
                UnlockCurrent();
                // The index is reset only when asked, so a pass always ends with null past the
                // last consumer.
                if ( reset )
                    idx_ = -1;
                // Returns null once past the last consumer; callers treat null as the end of a
                // round.
                if ( idx_ < (consumers_.Count - 1))
                {
                    // The returned consumer stays locked until UnlockCurrent or the next LockNext.
                    ret = lockedConsumer_ = (WmqMessageConsumer) consumers_[++idx_];
                }
            }

            if ( tc.EntryEnabled )
                Tr.Exit(tc, "LockNext(bool)");
            return ret;
        }

        /// <summary>
        /// Unlock the currently locked consumer. Does not wait on anything. Should commit the states and
        /// changes to the shared variables.
        /// </summary>
        public void UnlockCurrent()
        {
            if ( tc.EntryEnabled )
                Tr.Entry(tc, "UnlockCurrent()");
            lock (stateLock_)
            {
               lockedConsumer_ = null;
               // Wakes Remove calls waiting for this consumer to be released.
               Monitor.PulseAll(stateLock_);
            }
            if ( tc.EntryEnabled )
                Tr.Exit(tc, "UnlockCurrent()");
        }

    	/// <summary>Add consumer to collection</summary>
    	/// <param name="consumer">Message Consumer to add</param>
    	public void Add(WmqMessageConsumer consumer)
    	{
    	    if ( tc.EntryEnabled )
    	        Tr.Entry(tc, "Add(WmqMessageConsumer)");
    	    // A null consumer is ignored; a duplicate is added only once.
    	    if ( null != consumer)
    	    {
                lock (stateLock_)
                {
                    if ( ! (consumers_.IndexOf(consumer) >= 0))
                        consumers_.Add(consumer);
                }
            }
    	    if ( tc.EntryEnabled )
    	        Tr.Exit(tc, "Add(WmqMessageConsumer)");
        }

        /// <summary>Remove consumer from collection</summary>
        /// <param name="consumer">consumer to remove</param>
        public void Remove(WmqMessageConsumer consumer)
        {
            if ( tc.EntryEnabled )
                Tr.Entry(tc, "Remove(WmqMessageConsumer)");
            if ( null != consumer)
            {
                lock (stateLock_)
                {
                    // If the consumer is being locked by another thread, wait till it is unlocked. 
                    if ( lockedConsumer_ == consumer )
                        Monitor.Wait(stateLock_, lockMaxWaitInterval_);
                    
                    // Still locked after the wait, release the lock.
                    if ( lockedConsumer_ == consumer )
                        lockedConsumer_ = null;

                    // Now remove from collection
                    consumers_.Remove(consumer);
                }
            }
            if ( tc.EntryEnabled )
                Tr.Exit(tc, "Remove(WmqMessageConsumer)");
        }

    	/// <summary>Total number of consumers in collection</summary>
    	/// <returns>count of consumers</returns>
    	public int Count()
    	{
            int ret = 0;

    	    if ( tc.EntryEnabled )
    	        Tr.Entry(tc, "Count()");
                lock (stateLock_)
    	        {
    	            ret = consumers_.Count;
    	        }
    	    if ( tc.EntryEnabled )
    	        Tr.Exit(tc, "Count()");
            return ret;
        }

        /// <summary>Tracing component for this class</summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(AsyncMessageConsumers),
			                                            "WMQClient",
			                                            "IBM.XMS.NLS.CWSMQMessages");
        private WmqMessageConsumer lockedConsumer_;
        private ArrayList consumers_ = new ArrayList();
        private int idx_             = -1;
        private object stateLock_ = new object();
        /// <summary>
        /// Used only until the constructor replaces it; the constructor always sets it.
        /// </summary>
        private int lockMaxWaitInterval_ = 10 * 1000;   // Default to 10 seconds
    }
}
