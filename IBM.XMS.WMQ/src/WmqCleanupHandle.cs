using System;
using System.Collections;

using IBM.XMS.Util;

namespace IBM.XMS.WMQ
{
    // **********************************************************************
    /// <summary>
    /// Holds a handle to the XMS.NET for WMQ internal cleanup process.
    /// </summary>
    // **********************************************************************
    internal sealed class WmqCleanupHandle
    {
        // --- Constructors --------------------------------------------

        // ------------------------------------------------------------------
        /// <summary>
        /// Constructor.
        /// </summary>
        // ------------------------------------------------------------------
        private WmqCleanupHandle(String QmgrName, Int64 interval)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ctor()");
            queueManagerName_          = QmgrName;
            timeInterval_              = interval;
            if (tc.DebugEnabled) Tr.Debug(tc, "ctor() : Cleaup instantiated with QmgrName " + queueManagerName_);
            if (tc.DebugEnabled) Tr.Debug(tc, "ctor() : Cleaup instantiated with timeInterval " + timeInterval_);
            if (tc.EntryEnabled) Tr.Exit(tc, "ctor()");
        }

        // --- Methods ----------------------------------------------

        // ------------------------------------------------------------------
        /// <summary>
        /// Run the cleanup task
        /// </summary>
        // ------------------------------------------------------------------
        internal void Run(WmqCleanup cleanup)
        {
            // Runs the task passed in, not this handle's own cleanupInstance_.
            cleanup.Run();
        }

        // ------------------------------------------------------------------
        /// <summary>
        /// Close does any cleanup required.
        /// </summary>
        // ------------------------------------------------------------------
        internal void Close()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Close()");

            RemoveCleanupHandle(this);

            if (tc.EntryEnabled) Tr.Exit(tc, "Close()");
        }

        // ------------------------------------------------------------------
        /// <summary>
        /// Create a cleanup handle for this process, starting one if required
        /// </summary>
        /// <param name="c">The connection</param>
        /// <param name="resolvedQMName">The queue manager name you are connecting to</param>
        /// <throws name="XMSException">Thrown if the transport mode is invalid</throws>
        // ------------------------------------------------------------------
        internal static WmqCleanupHandle CreateCleanUpHandle(WmqConnection c, String resolvedQMName)
        {
            if(tc.EntryEnabled) Tr.Entry(tc,  "CreateCleanUpHandle(conn, qmName)");

            try
            {
                if(resolvedQMName == null)
                {
                    // When no resolved name is given, the configured queue manager property is
                    // used; it may still be null, which leaves a null key in bindings mode.
                    resolvedQMName = c.GetStringProperty(XMSC.WMQ_QUEUE_MANAGER);
                }
                if(resolvedQMName != null)
                {
                    resolvedQMName = resolvedQMName.Trim();
                }

                String key = null;

                int transportMode = c.GetIntProperty(XMSC.WMQ_CONNECTION_MODE);

                switch(transportMode)
                {
                    case XMSC.WMQ_CM_BINDINGS:
                        key = resolvedQMName;
                        break;

                    case XMSC.WMQ_CM_CLIENT:
                    case XMSC.WMQ_CM_CLIENT_UNMANAGED:
                        // Client modes key by queue manager, host and port, e.g.
                        // "QM1:host.example:1414", so two connections to equally named queue
                        // managers on different hosts get separate cleanup tasks.
                        key = resolvedQMName + ":" + c.GetStringProperty(XMSC.WMQ_HOST_NAME).Trim() + ":" + c.GetIntProperty(XMSC.WMQ_PORT);
                        break;

                    default:
                        Exception ex = XMSErrUtil.NewException(typeof(XMSException), "INVALID_TRANSPORT_MODE_CWSMQ0010", new object[0], null, null, null, "XMS_WMQ_200");
                        throw ex;
                }

                // The interval is a fixed constant, the same for every handle, regardless of the
                // connection.
                WmqCleanupHandle ch = new WmqCleanupHandle(key, 6000000000L);

                // Obtaining or creating the instance and registering the handle take updateLock_
                // separately, so another thread may run between the two steps.
                ch.cleanupInstance_ = ObtainCleanupInstance(key, c);
                AddCleanupHandle(ch);
                return ch;
            }
            catch(Exception e)
            {
                if(tc.DebugEnabled) Tr.Exception(tc, e);
                // Rethrowing with "throw e" resets the exception's stack trace to this method.
                throw e;
            }
            finally
            {
                if(tc.EntryEnabled) Tr.Exit(tc, "CreateCleanUpHandle(conn, qmName)");
            }
        }

        // ------------------------------------------------------------------
        /// <summary>
        /// Obtain the currently running cleanup task with the specified key or create a new one if required.
        /// </summary>
        /// <param name="key">The key to the cleanup task</param>
        /// <param name="c">The connection</param>
        // ------------------------------------------------------------------
        private static WmqCleanup ObtainCleanupInstance(String key, WmqConnection c)
        {
            if(tc.EntryEnabled) Tr.Entry(tc,  "ObtainCleanupInstance(key, conn)");

            try
            {
                WmqCleanup cleanup = null;

                lock(updateLock_)
                {
                    if(tc.DebugEnabled) Tr.Debug(tc, "ObtainCleanupInstance(key, conn) : Got updateLock");

                    // Hashtable returns null for a missing key, which is the signal to create a
                    // new cleanup instance.
                    cleanup = (WmqCleanup)(cleanups_[key]);

                    if(cleanup == null)
                    {
                        // A cleanup has not been started for this key so start once
                        int index = key.IndexOf(":");

                        if(index != -1)
                            cleanup = new WmqCleanup(c, key.Substring(0, index));
                        else
                            cleanup = new WmqCleanup(c, key);

                        // Add throws on a duplicate key; the null check above under the same lock
                        // keeps that from happening.
                        cleanups_.Add(key, cleanup);
                    }

                }

                return cleanup;
            }
            catch(Exception e)
            {
                if(tc.DebugEnabled) Tr.Exception(tc, e);
                throw e;
            }
            finally
            {
                if(tc.EntryEnabled) Tr.Exit(tc,  "ObtainCleanupInstance(key, conn)");
            }
        }

        // ------------------------------------------------------------------
        /// <summary>
        /// Add a cleanup handle to a shared cleanup instance.
        /// </summary>
        /// <param name="ch">The cleanup handle</param>
        // ------------------------------------------------------------------
        private static void AddCleanupHandle(WmqCleanupHandle ch)
        {
            if(tc.EntryEnabled) Tr.Entry(tc,  "AddCleanupHandle()");

            try
            {
                bool start = false;

                lock(updateLock_)
                {
                    if(tc.DebugEnabled) Tr.Debug(tc, "AddCleanupHandle() : Got updateLock");

                    // Every handle gets an entry of its own; a cleanup instance already recorded
                    // for another handle is not started again.
                    bool exists = handles_.ContainsValue(ch.cleanupInstance_);
                    if(exists)
                    {
                        if(tc.DebugEnabled) Tr.Debug(tc, "AddCleanupHandle() : Cleanup already exists so not starting new thread");
                    }

                    handles_.Add(ch, ch.cleanupInstance_);

                    ch.cleanupInstance_.SetCleanupInterval(ch.timeInterval_);

                    // This counts distinct cleanup keys, not handles; the thread starts for the
                    // first handle of each cleanup instance.
                    int users = cleanups_.Count;

                    if(tc.DebugEnabled) Tr.Debug(tc, "AddCleanupHandle() : Now " + users + " users with key " + ch.queueManagerName_);

                    if(!exists)
                        start = true;
                }

                if(tc.DebugEnabled) Tr.Debug(tc, "AddCleanupHandle() : Released updateLock");

                // The thread is created and started outside the lock so registration by other
                // connections is not held up by thread start.
                if(start)
                {
                    if(tc.DebugEnabled) Tr.Debug(tc, "AddCleanupHandle() : Starting Cleanup");
                    WmqThread cleanupThread = WMQXMSUtil.CreateThread(ch.cleanupInstance_,
                                                                       "Cleanup(" + ch.queueManagerName_ + ")", true);
                    cleanupThread.Start();
                }
            }
            catch(Exception e)
            {
                if(tc.DebugEnabled) Tr.Exception(tc, e);
                throw e;
            }
            finally
            {
                if(tc.EntryEnabled) Tr.Exit(tc,  "AddCleanupHandle()");
            }
        }

        // ------------------------------------------------------------------
        /// <summary>
        /// Remove a cleanup handle from a shared cleanup instance, ending the shared instance if last.
        /// </summary>
        /// <param name="ch">The cleanup handle</param>
        // ------------------------------------------------------------------
        private static void RemoveCleanupHandle(WmqCleanupHandle ch)
        {
            if(tc.EntryEnabled) Tr.Entry(tc,  "RemoveCleanupHandle()");

            try
            {
                bool stop = false;

                lock(updateLock_)
                {
                    if(tc.DebugEnabled) Tr.Debug(tc, "RemoveCleanupHandle() : Got updateLock");

                    // Removing a key that is not present does nothing, so closing a handle twice
                    // or closing one that was never registered is tolerated.
                    handles_.Remove(ch);

                    int handles = handles_.Count;

                    // The shared cleanup is stopped and dropped from cleanups_ only when no
                    // handle using it remains.
                    if(handles_.ContainsValue(ch.cleanupInstance_))
                    {
                        // Other handles remain, so the shared instance keeps running and its
                        // interval is set again.
                        ch.cleanupInstance_.SetCleanupInterval(ch.timeInterval_);
                    }
                    else
                    {
                        cleanups_.Remove(ch.queueManagerName_);
                        stop = true;
                    }

                    if(tc.DebugEnabled) Tr.Debug(tc, "RemoveCleanupHandle() : Now " + handles + " users with key " + ch.queueManagerName_);
                }

                if(tc.DebugEnabled) Tr.Debug(tc, "RemoveCleanupHandle() : Released updateLock");

                if(stop)
                {
                    if(tc.DebugEnabled) Tr.Debug(tc, "RemoveCleanupHandle() : Stopping Cleanup");
                    // Stop is called outside updateLock_ so the cleanup task is not stopped while
                    // this thread holds the lock that registration needs.
                    ch.cleanupInstance_.Stop();
                }
            }
            catch(System.Exception e)
            {
                if(tc.DebugEnabled)
                {
                    Tr.Debug(tc, "RemoveCleanupHandle() : Ignoring exception.");
                    Tr.Exception(tc, e);
                }
            }
            finally
            {
                if(tc.EntryEnabled) Tr.Exit(tc,  "RemoveCleanupHandle()");
            }
        }

        // --- Fields -------------------------------------------

        private readonly String queueManagerName_;
        private readonly Int64 timeInterval_;
        private WmqCleanup cleanupInstance_;

        // lock of objects
        private static readonly object updateLock_  = new Object();

        // Map of cleanup objects keyed by the queue manager name used in transport mode
        private static readonly Hashtable cleanups_  = Hashtable.Synchronized(new Hashtable());

        // Map of cleanup objects keyed by cleanup handle - these are only objects which
        // have a valid list of open connections/sessions
        private static readonly Hashtable handles_  = Hashtable.Synchronized(new Hashtable());

        // --- Trace ---------------------------------------------

        /// <summary>Trace component.</summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqCleanupHandle),
                                                                     "WMQClient",
                                                                     "IBM.XMS.NLS.CWSMQMessages");
    }
}
