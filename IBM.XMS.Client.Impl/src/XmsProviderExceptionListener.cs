using System;
using System.Collections;
using System.Threading;
using IBM.XMS.Provider;
using IBM.XMS.Util;

namespace IBM.XMS.Client.Impl
{
    /**
	 * This class implements a ProviderExceptionListener and it is usually associated with
	 * an ProviderConnection. From the client side of the provider interface any exception
	 * delivered to the ProviderConnection is passed to XmsProviderExceptionListener.
	 * From here it is processed and may be delivered to the user application if an
	 * ExceptionListener has been set on the XMSConnection.
	 */
    internal class XmsProviderExceptionListener : ProviderExceptionListener, IDisposable
    {
        private static readonly TraceComponent tc = Tr.Register(
                        typeof(XmsProviderExceptionListener),
                        "XmsClientImpl",
                        "IBM.XMS.NLS.CWSMQMessages");

        internal const int STATE_IDLE = 0;
        internal const int STATE_DELIVERYINPROGRESS = 1;
        internal const int STATE_DELIVERYPAUSING = 2;
        internal const int STATE_DELIVERYPAUSED = 3;

        private static readonly object listenerThread = new object();
        private object listenerLock = new object();
        private int asyncExceptionFlags_ = -1;

        private int state_;
        private bool connectionBrokenExReceived_;
        private Thread activeDeliveryThread_;
        private ExceptionListener eListener_;
        private ArrayList exceptions_;
        private Object lock_;
        private XmsThread workerThread;

        /**
		 * Constructor.
		 */
        public XmsProviderExceptionListener(int asyncExceptionFlags)
            : this(asyncExceptionFlags, null)
        {
            /* calls the other constructor with no ExceptionListener */
        }

        /**
		 * Constructor.
		 */
        public XmsProviderExceptionListener(int asyncExceptionFlags, ExceptionListener listener)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "XmsProviderExceptionListener_ctor(int,ExceptionListener)");

            asyncExceptionFlags_ = asyncExceptionFlags;
            eListener_ = listener;
            lock_ = new Object();
            exceptions_ = ArrayList.Synchronized(new ArrayList(10));

            if (tc.EntryEnabled)
                Tr.Exit(tc, "XmsProviderExceptionListener_ctor(int,ExceptionListener)");
        }

        /**
		 * Returns the current setting of the ExceptiopnListener. Returns <code>null</code> if no
		 * ExceptionListener is currently set.
		 * 
		 * @return	Current setting of the ExceptionListener.
		 */
        public virtual ExceptionListener ExceptionListener
        {
            get
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "ExceptionListener_get()");


                if (tc.EntryEnabled)
                    Tr.Exit(tc, "ExceptionListener_get()");

                return (eListener_);
            }

            set
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "ExceptionListener.set()");

                try
                {
                    if (value == eListener_)
                    {
                        /*
						 * No change required
						 */
                        return;
                    }

                    lock (lock_)
                    {
                        if ((state_ != STATE_IDLE) && (state_ != STATE_DELIVERYINPROGRESS))
                        {
                            /*
							 * Nothing extra required for individually queued events
							 */
                            return;
                        }

                        if ((state_ == STATE_DELIVERYINPROGRESS) && Object.ReferenceEquals(activeDeliveryThread_, Thread.CurrentThread))
                        {
                            /*
							 * ExceptionListener is being set from ExceptionListener implementation.
							 * Pause the delive thread to prevent nested delivery from the same connection.
							 * This is the delivery thread itself, so it is paused here directly.
							 */
                            state_ = STATE_DELIVERYPAUSED;
                            activeDeliveryThread_ = null;

                            try
                            {
                                /*
								 * Briefly release the lock; no other thread will send a wakeup notification here
								 */
                                Monitor.Wait(lock_, 0);
                            }
                            catch (ThreadInterruptedException e)
                            {
                                /*
								 * Caller woken by interrupt? Just catch and ignore...
								 */
                                if (tc.EntryEnabled)
                                    Tr.Exception(tc, e);
                            }

                            if (state_ == STATE_DELIVERYPAUSING)
                            {
                                /*
								 * Delivery thread didn't pause in time. Restore to normal.
								 */
                                state_ = STATE_DELIVERYINPROGRESS;
                            }
                        }

                        /*
						 * ExceptionListener can now be changed,
						 */
                        eListener_ = value;

                        if (state_ != STATE_DELIVERYINPROGRESS)
                        {
                            /*
							 * No Delivery active. We need to figure out if we should start one up.
							 */

                            if (exceptions_.Count > 0)
                            {
                                /*
								 * An work item is still needed.
								 */
                                RaiseEventForListenerThread();
                                state_ = STATE_DELIVERYINPROGRESS;
                            }
                            else
                            {
                                /*
								 * No more work for Run.  Coming out of Run's loop.
								 */
                                state_ = STATE_IDLE;
                            }
                        }
                    }
                }
                finally
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "ExceptionListener.set_()");
                }
            }
        }


        /**
		 * This method is used to register messages delivered into the ExceptionListener
		 * thread by the backing provider connection.
		 * 
		 * @param	exception	The exception to be delivered.
		 */
        public virtual void OnException(XMSException exception, bool connectionBroken)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "OnException(Exception, Boolean)");

            try
            {
                lock (lock_)
                {
                    if (exception == null)
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "OnException(Exception, Boolean)", new Object[] { exception });

                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "OnException(Exception, Boolean)");

                        return;
                    }

                    /*
					 * Trace a warning if no listener is set.
					 */
                    if (eListener_ == null)
                    {
                        Hashtable data = new Hashtable();
                        data.Add("ExceptionListener", "<NULL>");
                        data.Add("Exception", exception);
                        XMSException newException = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "XMSCC3034", new object[] { data }, exception, this);

                        if (tc.DebugEnabled)
                            Tr.Exception(tc, newException);
                    }

                    /*
					 * Filtering - Once a connection broken exception has been received
					 * All subsequent exceptions are to be ignored. (defect : 176993)
					 */
                    if (connectionBrokenExReceived_)
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "OnException(Exception,Boolean)", new Object[] { "Connection already broken - Exception ignored", exception });

                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "OnException(Exception,Boolean)");

                        return;
                    }

                    if (connectionBroken)
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "OnException(Exception,Boolean)", new Object[] { "Connection broken exception received" });

                        /*
						 * A ConnectionBroken Exception has been received for the first time
						 * This flag is set and any subsequent exceptions are then ignored
						 *
						 * If the provider implementation need to terminate the connection
						 * then this could / should be done at this point
						 */
                        connectionBrokenExReceived_ = true;
                    }

                    // PK03879 - start
                    int exceptionFlag = -1;
                    if (!connectionBroken)
                    {
                        exceptionFlag ^= 1;
                    }

                    /*
					 * Filtering - Exception handling should only occur if the type and use of the exceptions have been 
					 * flagged to enable there delivery.
					 */
                    if ((exceptionFlag & asyncExceptionFlags_) == 0)
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "OnException(Exception,Boolean)", new Object[] { "Exception type not required for listener - ignored", exception });

                        Hashtable data = new Hashtable();
                        data.Add("XMSC_INSERT_EXCEPTION", exception);
                        XMSException connectionBrokenEx = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "XMSCC3035", new Object[] { "OnException(Exception,Boolean)", data }, exception, null); // PK03879

                        if (tc.DebugEnabled)
                            Tr.Exception(tc, connectionBrokenEx);

                        return;
                    }

                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "OnException(Exception,Boolean)", new Object[] { "XMSCC3036", exception });

                    // PK03879 - end
                    exceptions_.Add(exception);

                    if (state_ == STATE_IDLE)
                    {
                        /*
						 * Start list delivery thread if it is currently idle.
						 */
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "OnException(Exception,Boolean)", new Object[] { "Starting new work item to deliver exception" });

                        state_ = STATE_DELIVERYINPROGRESS;
                        RaiseEventForListenerThread();
                    }
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "OnException(exception, connectionBroken)");
            }
        }

        private void RaiseEventForListenerThread()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "StartListenerThread()");

            try
            {
                lock (listenerThread)
                {
                    if ((workerThread == null) || (!workerThread.IsAlive))
                    {

                        ThreadStart ts = new ThreadStart(Run);
                        workerThread = new XmsThread(ts);
                        workerThread.Start();
                    }
                    else
                    {
                        Monitor.Pulse(listenerThread);
                    }
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "StartListenerThread()");
            }
        }

        /**
		 * This method is the main method of the Internal Thread that delivers
		 * asynchronous exceptions.
		 */
        public virtual void Run()
        {
            XMSException fetchedException = null;

            if (tc.EntryEnabled)
                Tr.Entry(tc, "Run()");

            try
            {
                while (true)
                {
                    if (state_ == STATE_DELIVERYPAUSING)
                    {
                        /*
						 * Just woke up from Monitor.Wait as delivery is paused by setting
						 * ExceptionListener. Reset to tell setter that delivery thread has paused.
						 */
                        state_ = STATE_DELIVERYPAUSED;
                        Monitor.Pulse(lock_);
                        activeDeliveryThread_ = null;
                    }
                    else
                    {
                        if (exceptions_.Count == 0)
                        {
                            /*
							 * Local queue is empty
							 */
                            state_ = STATE_IDLE;
                            WaitForEvent();
                        }
                    }

                    /*
					 * Need to check for "real" work, as might have timed out, or have been
					 * woken up from Monitor.Wait by an internal pulse call.
					 */
                    lock (lock_)
                    {
                        if ((state_ == STATE_IDLE) && (exceptions_.Count == 0))
                        {
                            /*
						     * Out of here !
						     */
                            lock (listenerThread)
                            {
                                workerThread = null;
                            }
                            break;
                        }

                        /*
						 * Pick the first item out of the queue
						 */
                        Object newObj = exceptions_[0];
                        exceptions_.RemoveAt(0);
                        if (newObj is XMSException)
                        { // PK03879
                            fetchedException = (XMSException)newObj;
                        }

                        if (activeDeliveryThread_ == null)
                        {
                            activeDeliveryThread_ = Thread.CurrentThread;
                        }
                    }

                    ExceptionListener listener = eListener_;
                    if (listener != null)
                    {
                        try
                        {
                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "Run()", new Object[] { "Delivered Exception to Listener", new Object[] { fetchedException } });

                            //Delivering the exception to the ExceptionListener
                            listener(fetchedException); // PK03879

                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "Run()", new Object[] { "Delivering Exception" });
                        }
                        catch (Exception ex)
                        {
                            if (tc.DebugEnabled)
                                Tr.Exception(tc, ex);

                            Hashtable data = new Hashtable();
                            data.Add("Exception", ex);
                            data.Add("Message", "XMSCC1026");

                            FFDCFilter.WriteFFST("ExceptionListener_Run()", "XJ008001", this, new Object[] { data });
                        }
                    }


                }
            }
            finally
            {

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Run()");
            }
        }

        private void WaitForEvent()
        {
            //lock_ and listenerThread can not be joined, because the exceptionlistener
            //may then never get invoked in some scenarios where an exception event takes place.
            lock (listenerThread)
            {
                Monitor.Wait(listenerThread, 1000);
            }
        }

        internal void KillExceptionThread()
        {
            lock (listenerThread)
            {
                Monitor.PulseAll(listenerThread);
            }
        }

        #region IDisposable Members

        void IDisposable.Dispose()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Dispose()");

            KillExceptionThread();

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Dispose()");
        }

        #endregion
    }
}
