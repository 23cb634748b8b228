/*
 * Runs a repeating housekeeping pass against a queue manager. Each pass connects, browses the
 * report queue named below and sorts every broker response message into a category. Old enough
 * responses are acted on by purging an orphaned subscriber queue's messages or deleting a dynamic
 * queue, handled messages are removed, and then queues matching the non-durable subscriber pattern
 * are swept. A constructor fixes the queue manager name and CCDT flag; Run then loops on the
 * thread that calls it until Stop or a zero interval, and SetCleanupInterval and Stop wake its
 * timed wait through runLock_. Failures within a pass go to the ExceptionListener and the loop
 * waits for the next pass, while the static RemoveMessages and RemoveDynamicQueue helpers do the
 * destructive work with their own queue handles.
 */
using System;
using System.Collections;
using System.Threading;

using IBM.XMS;
using IBM.XMS.Util;
using IBM.WMQ;

namespace IBM.XMS.WMQ
{
    /**
     * WmqCleanup  - cleans up the report queue.
     *
     */
    internal sealed class WmqCleanup : IThreadRunnable
    {
        // Trace initialisation, including the resource bundle to use for NLS enablement
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqCleanup),
                                                                      "WMQClient",
                                                                      "IBM.XMS.NLS.CWSMQMessages");

        // Names and text used
        //---------------------

        private const string reportQueueName = "SYSTEM.JMS.REPORT.QUEUE";
        /// <summary>
        /// Body of the probe message that PerformCleanup puts and then backs out on every pass; the
        /// message exists only so the queue manager stamps a put time on it, and it is discarded
        /// before the browse of the report queue begins.
        /// </summary>
        private const string dummyMessageText = "MQ XMS Cleanup Temporary Message";
        /// <summary>
        /// Fallback list used by CleanupNonDur only when listing queues by pattern returns null; an
        /// empty array from the listing is not replaced, so in that case no queue is swept at all.
        /// </summary>
        private static string[] defaultNDQueues = {"SYSTEM.JMS.ND.SUBSCRIBER.QUEUE", "SYSTEM.JMS.ND.CC.SUBSCRIBER.QUEUE"};

        // Used to determine how long an orphaned message must be on the
        //  report queue before it is assumed to be orphaned.
        private const long assumeOld = 600000000L;  // 1 minute, units are 1e-7 s

        // Categories of messages found on the report queue
        private const int CAT_SUCC_DEREG  = 1;
        /// <summary>
        /// Categories decide two things in PerformCleanup: CAT_SUCC_DEREG, CAT_SUCC_STOP,
        /// CAT_SUCCESS and CAT_PCF_RESPONSE are handed to ProcessMessage once they are at least
        /// assumeOld old, CAT_UNSUCCESS_DEREG is removed at any age without processing, and the
        /// rest stay on the queue. A message whose category is still 0 is neither processed nor
        /// removed.
        /// </summary>
        private const int CAT_SUCC_STOP   = 2;
        private const int CAT_SUCCESS     = 3;
        private const int CAT_UNSUCCESS   = 4;
        private const int CAT_PCF_RESPONSE = 5;
        private const int CAT_UNSUCCESS_DEREG = 6;
        /// <summary>
        /// Also assigned when WmqBrokerMsg.FromMessage throws; such a message can still be promoted
        /// to CAT_PCF_RESPONSE later if its format and message type mark it as an admin reply.
        /// </summary>
        private const int CAT_UNRECOGNISED = 99;
        
        // Return codes from ProcessMessage
        private const int RESP_DONE     = 0;
        /// <summary>
        /// RESP_DONE is the only result that makes PerformCleanup remove a message. RESP_TRY_LATER
        /// is also the starting value when a message is not processed at all, so a deferred message
        /// and an unprocessed one are handled the same way.
        /// </summary>
        private const int RESP_TRY_LATER = 1;
        /// <summary>
        /// Returned when a response names another queue manager or lacks a queue name or id, or
        /// when removal throws anything other than TransactionInProgressException; the report
        /// message then stays and is browsed again on a later pass.
        /// </summary>
        private const int RESP_FAILED   = 2;

        // CorrelId=00000000000000000000000000000000               0*24
        private static byte[] blankMessageId = new byte[24];

        // Saved properties
        private WmqConnectionFactory connectionFactory_;
        /// <summary>
        /// Name that Connect passes to MQQueueManager on every pass; set only through
        /// QueueManagerName, either by the constructors or by later callers of that property.
        /// </summary>
        private string qmgrName_;
        private string userID_ = "";
        private string password_ = "";
        /// <summary>
        /// Read and written only under runLock_. The interval is measured from the start of a pass,
        /// not its end: with this default of 6,000,000,000 ticks (10 minutes) and a pass lasting 2
        /// minutes, Run sleeps about 480,000 ms. Zero makes Run leave its loop after the pass in
        /// progress.
        /// </summary>
        private long cleanupInterval_ = 6000000000L;  // 10 minutes, units are 1e-7 s

        // Used to coordinate stopping cleanup
        private object runLock_ = new object();
        /// <summary>
        /// True from the start of Run until its finally block; Stop blocks while it is true, and
        /// SetCleanupInterval pulses the monitor only when it is true.
        /// </summary>
        private bool isRunning_;
        /// <summary>
        /// Stop request flag. Run clears it on entry and checks it each time it wakes in the wait
        /// loop, so a request is acted on at the latest when the pass in progress finishes.
        /// </summary>
        private bool endCleanup_;

        // The exception listener (if any) which should be informed of serious errors
        private ExceptionListener exceptionListener_ = null;

        // need this to know whether a CCDT was used to connect
        private bool isCCDTSet;

        // Constructors
        // ------------

        /**
         * Namespace visible constructor.
         * Resolves the QMgrName if not set, by having to connect to the qmgr.
         */
        internal WmqCleanup(WmqConnection connection)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ctor(WmqConnection)");
            // Every pass rebuilds its MQ properties from connectionFactory_ in Connect, while the
            // queue manager name and CCDT flag are fixed here at construction time.
            connectionFactory_ = connection.ConnectionFactory;
            try
            {
                string resolvedQmgrName = "";
                string qmgrName = connection.GetStringProperty("XMSC_WMQ_QUEUE_MANAGER");
                // Passed to WmqEnvironment.GetMqProperties on every Connect, so each pass builds
                // its properties with the same CCDT choice as the connection it was created from.
                isCCDTSet = connection.connectedUsingCcdt;
                // A null, empty or all-blank property leads to connecting with an empty name below
                // and asking the queue manager what it is called; any other value is used as it
                // stands, untrimmed.
                if (qmgrName == null || qmgrName.Trim().Equals(""))
                {
                    // qmgr1 is opened only to learn the resolved name and is disconnected again
                    // before the constructor finishes normally.
                    MQQueueManager qmgr1 = null;
                    try
                    {
                        if (tc.DebugEnabled) Tr.Debug(tc, "ctor(WmqConnection) : QueueManager has null or empty name. Need to resolve it");
                        // Create a connection
                        qmgr1 = new MQQueueManager("", connection.MqProperties);     // WMQ V6
                    }
                    catch (MQException mqe)
                    {
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "ctor(WmqConnection) : Error creating queue manager");
                            Tr.Exception(tc, mqe);
                        }
                        // throw; passes the caught MQException on unchanged, and the outer catch
                        // traces and rethrows it again, so construction fails whenever no queue
                        // manager can be reached.
                        throw;
                    }

                    // Use this connection to determine what qmgr name has been 
                    // resolved to, then disconnect it.
                    int [] selectors = new int [1];
                    // Inquire fills charAttrs with the character attributes named in selectors,
                    // here only the queue manager name; intAttrs has to be passed but gets nothing
                    // for this single character selector.
                    selectors[0] = MQC.MQCA_Q_MGR_NAME;
                    int [] intAttrs = new int[1];
                    byte [] charAttrs = new byte[48];


                    qmgr1.Inquire(selectors, intAttrs, charAttrs); // WMQ V6


                    // The name is decoded as UTF-8 and trimmed, so blank padding after a short
                    // name is dropped; a 48-byte buffer holding "QM1" followed by spaces gives
                    // "QM1".
                    resolvedQmgrName = System.Text.Encoding.UTF8.GetString(charAttrs);

                    resolvedQmgrName = resolvedQmgrName.Trim();
                    if (tc.DebugEnabled) Tr.Debug(tc, "ctor(WmqConnection) : Got resolved QueueManager name = '" + resolvedQmgrName + "'"); 

                    if (resolvedQmgrName == null)
                    {
                        resolvedQmgrName = "";
                    }
                    else
                    {
                        resolvedQmgrName = resolvedQmgrName.Trim();
                    }
                    if (!resolvedQmgrName.Equals(qmgr1.Name))
                    {
                        QueueManagerName = resolvedQmgrName;
                    }
                    
                    if (tc.DebugEnabled) Tr.Debug(tc, "ctor(WmqConnection) : Close the queue manager and connection");
                    // Disconnect errors are only traced: the name is already known at this point,
                    // so a failed disconnect does not stop construction.
                    try
                    {
                        qmgr1.Disconnect();    // WMQ V6
                    }
                    catch (MQException ex)        // WMQ V6
                    {
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "ctor(WmqConnection) : Error closing queue manager");
                            Tr.Exception(tc, ex);
                        }
                    }
                }
                else
                {
                    // Used verbatim, including any surrounding spaces, because only the empty-name
                    // test above trims the property.
                    QueueManagerName = qmgrName;
                }
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled) Tr.Exception(tc, e);
                throw e;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ctor(WmqConnection)");
            }
        }
        
        /// <summary>
        /// Constructor for callers that already hold a resolved name: it never connects, and uses
        /// resolvedQMgrName only when the connection's queue manager property is null or exactly
        /// empty. Unlike the other constructor, a property consisting only of spaces counts as set
        /// here and becomes the name.
        /// </summary>
        internal WmqCleanup(WmqConnection connection, String resolvedQMgrName)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ctor(WmqConnection, resolvedQMgrName)");
            if (tc.DebugEnabled) Tr.Debug(tc, "ctor(WmqConnection, resolvedQMgrName) : resolvedQMgrName = " + resolvedQMgrName);

            connectionFactory_ = connection.ConnectionFactory;
            try
            {
                string qmgrName = connection.GetStringProperty("XMSC_WMQ_QUEUE_MANAGER");
                isCCDTSet = connection.connectedUsingCcdt;
                if (qmgrName == null || qmgrName.Equals(""))
                {
                    QueueManagerName = resolvedQMgrName;
                }
                else
                {
                    QueueManagerName = qmgrName;
                }
                if (tc.DebugEnabled) Tr.Debug(tc, "ctor(WmqConnection, resolvedQMgrName) : QueueManagerName = " + QueueManagerName);
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled) Tr.Exception(tc, e);
                throw e;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ctor(WmqConnection, resolvedQMgrName)");
            }
        }
        
        // ----------------------------
        // Object properties
        // ----------------------------

        /**
         * Set the QueueManager name for this cleanup
         */
        internal string QueueManagerName
        {
            get { return qmgrName_; }
            // A new name takes effect on the next pass, because Connect reads QueueManagerName
            // each time it connects.
            set { qmgrName_ = value; }
        }

        /**
         * Set the interval in 100-nanosecond ticks between cleanup operations
         */
        internal void SetCleanupInterval(long interval)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetCleanupInterval()");
            try
            {
                // Negative intervals are rejected with IllegalStateException before the lock is
                // taken, leaving the stored interval unchanged; zero is accepted and makes Run
                // stop after its current pass.
                if (interval < 0)
                {
                    Object[] subValues = {"WmqCleanup Interval", interval};
                    throw XMSErrUtil.NewException(
                                  typeof(IllegalStateException),
                                  "INVALID_VALUE_CWSMQ0003",
                                  subValues,
                                  null,
                                  this,
                                  tc,
                                  null);
                }
                // The write and the pulse happen under the lock that Run waits on, so a waiting
                // Run wakes, re-reads the interval and recomputes its sleep from the start of the
                // last pass. Shrinking a 10-minute interval to 1 minute after 3 minutes of waiting
                // gives a negative sleep, so the next pass starts at once.
                lock (runLock_)
                {
                    cleanupInterval_ = interval;
                    if (isRunning_) Monitor.PulseAll(runLock_);
                }
                if (tc.DebugEnabled) Tr.Debug(tc, "SetCleanupInterval() : new interval = " + interval);
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled) Tr.Exception(tc, e);
                throw e;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SetCleanupInterval()");
            }
        }

        /**
         * Get the current interval in 100-nanosecond ticks between cleanup operations
         */
        internal long GetCleanupInterval()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetCleanupInterval()");
            long v;
            // Read under runLock_ so the 64-bit value is read whole; Run calls this while already
            // holding runLock_, which works because a Monitor lock is re-entrant on the same
            // thread.
            lock(runLock_)
            {
                v = cleanupInterval_;
            }
            if (tc.DebugEnabled) Tr.Debug(tc, "GetCleanupInterval() : return value = " + v);
            if (tc.EntryEnabled) Tr.Exit(tc, "GetCleanupInterval()");
            return v;
        }

        /**
         * Getters and setters
         */
        internal string Password
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Password.get()");
                if (tc.EntryEnabled) Tr.Exit(tc, "Password.get()");
                return password_;
            }

            set
            {
                // The password is stored without being written to trace, unlike the UserID value
                // below, which is traced on get and set.
                if (tc.EntryEnabled) Tr.Entry(tc, "Password.set()");
                password_ = value;
                if (tc.EntryEnabled) Tr.Exit(tc, "Password.set()");
            }
        }

        /**
         * Getters and setters
         */
        internal string UserID
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "UserID.get()");
                if (tc.DebugEnabled) Tr.Debug(tc, "UserID.get() : return value = " + userID_);
                if (tc.EntryEnabled) Tr.Exit(tc, "UserID.get()");
                return userID_;
            }

            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "UserID.set()");
                if (tc.DebugEnabled) Tr.Debug(tc, "UserID.set() : new value = " + value);
                userID_ = value;
                if (tc.EntryEnabled) Tr.Exit(tc, "UserID.set()");
            }
        }

        /**
         * Run a cleanup operation
         * Called by cleanup thread
         */
        public void Run()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Run()");
            MQQueueManager qmgr = null;   // WMQ V6
            try
            {
                // Both flags are set under the lock before the loop so that Stop sees the thread
                // as running. Clearing endCleanup_ here means a stop request made before Run
                // reached this point has no effect on this run.
                long interval;
                lock (runLock_)
                {
                    isRunning_ = true;
                    interval = cleanupInterval_;
                    endCleanup_ = false;
                }
                // Local copy of the stop decision, set only inside the wait block, so each pass
                // always runs to completion before a stop or a zero interval is acted on.
                bool endCleanup = false;
                while (!endCleanup)
                {
                    DateTime start = DateTime.Now;
                    // Start time in local DateTime ticks, the same 100 ns units as
                    // cleanupInterval_; the next pass is scheduled from this value rather than
                    // from when the pass ends.
                    long startLong = start.Ticks;
                    if (tc.DebugEnabled) Tr.Debug(tc, "Run() : Cleanup started at " + start.ToString());
                    if (tc.DebugEnabled) Tr.Debug(tc, "Run() : Cleanup started at " + startLong + " (.NET System.DateTime.Now.Ticks)");
                    try
                    {
                        // Each pass opens a fresh connection and closes it in the finally below,
                        // so no MQ connection is held while the thread sleeps between passes.
                        qmgr = Connect();                         
                        PerformCleanup(qmgr);
                    }
                    catch (Exception e)
                    {
                        // If the call to "Connect" fails, it may be that the
                        // password has changed. The exception will be returned through
                        // the exception listener, and the cleanup thread will sleep
                        // for a further cleanup period.
                        if (tc.DebugEnabled) Tr.Debug(tc, "Run() : Attempting to inform ExceptionListener about exception : " + e);
                        // Errors from a pass are not rethrown: the listener, read once into a
                        // local so the null check and the call use the same value, is called
                        // directly, and the loop still goes on to the wait, so a failing connect
                        // is retried one interval later.
                        ExceptionListener el = ExceptionListener;
                        if (el != null)
                        {
                            if (tc.DebugEnabled) Tr.Debug(tc, "Run() : ExceptionListener has been registered. Delivering exception.");
                            // The listener runs synchronously on the cleanup thread. An exception
                            // thrown by it still passes through the finally below, including its
                            // wait, and then ends Run through the outer catch, which hands that
                            // new exception to the listener.
                            el(e);
                        }
                        else
                        {
                            if (tc.DebugEnabled) Tr.Debug(tc, "Run() : No ExceptionListener registered."); 
                        }
                    }
                    finally
                    {
                        // Tidy up
                        if (qmgr != null)
                        {
                            try
                            {
                                // qmgr is set to null after a successful disconnect so the outer
                                // finally does not disconnect it again; if Disconnect throws, qmgr
                                // stays set, and the outer finally makes a second attempt only
                                // when the loop ends.
                                qmgr.Disconnect();     // WMQ V6
                                qmgr = null;
                            }
                            catch (MQException ignore)                               // WMQ V6
                            {
                                if (tc.DebugEnabled)
                                {
                                    Tr.Debug(tc, "Run() : Ignoring exception from qmgr.disconnect()");
                                    Tr.Exception(tc, ignore);
                                }
                            }
                        }
                    
                    
                        // Wait between cleanups
                        bool doneWait = false;
                        // The wait loops because Monitor.Wait returns on a pulse as well as on
                        // timeout; on every wake it re-reads endCleanup_ and the interval and
                        // recomputes the remaining time.
                        lock (runLock_)
                        {
                            while(!doneWait)
                            {
                                interval = GetCleanupInterval();
                                // Either a stop request or an interval of zero ends the whole
                                // loop. The check comes before any sleeping, so a Run started with
                                // interval zero performs one pass and returns.
                                if (endCleanup_ || interval==0)
                                {
                                    doneWait = true;
                                    endCleanup = true;
                                }
                                else
                                {
                                    DateTime now = DateTime.Now;
                                    long nextCleanupLong = startLong + interval;
                                    // Remaining time in whole milliseconds: with the start at tick
                                    // 0, an interval of 6,000,000,000 and now at tick
                                    // 1,200,000,000, the result is (6,000,000,000 - 1,200,000,000)
                                    // / 10,000 = 480,000 ms. Zero or less means the pass overran
                                    // the interval.
                                    long sleepTime = (nextCleanupLong - now.Ticks) / TimeSpan.TicksPerMillisecond;
                                    if (sleepTime > 0)
                                    {
                                        if (tc.DebugEnabled) Tr.Debug(tc, "Run() : Sleeping for " + sleepTime + " milliseconds");
                                        try
                                        {
                                            // Monitor.Wait releases runLock_ while sleeping, which
                                            // is what lets Stop and SetCleanupInterval take the
                                            // lock and pulse it during the wait.
                                            Monitor.Wait(runLock_, (Int32)sleepTime);
                                        }
                                        catch (SynchronizationLockException se)
                                        {
                                            if (tc.DebugEnabled)
                                            {
                                                Tr.Debug(tc, "Run() : Sleep resulted in exception.");
                                                Tr.Exception(tc, se);
                                            }
                                        }
                                        catch (Exception te)
                                        {
                                            if (tc.DebugEnabled) Tr.Exception(tc, te);
                                        }
                                    }
                                    else
                                    {
                                        // No time left: leave the wait with endCleanup still
                                        // false, so the next pass starts immediately.
                                        doneWait = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Reached when something escapes the loop itself, such as an exception thrown by
                // the listener above; Run ends after the listener has been told.
                if (tc.DebugEnabled) Tr.Debug(tc, "Run() : Attempting to inform ExceptionListener about exception : " + e);
                ExceptionListener el = ExceptionListener;
                if (el != null)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "Run() : ExceptionListener has been registered. Delivering exception.");
                    el(e);
                }
                else
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "Run() : No ExceptionListener registered."); 
                }
            }
            finally
            {
                // Tidy up
                try
                {
                    // Covers the case where the disconnect inside the loop threw and left qmgr
                    // set.
                    if(qmgr!=null)
                    {
                        qmgr.Disconnect();        // WMQ V6
                    }
                    qmgr=null;
                    if (tc.DebugEnabled) Tr.Debug(tc, "Run() : Disconnected");
                }
                catch (MQException ignore)        // WMQ V6
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "Run() : Ignoring exception from qmgr.disconnect()");
                        Tr.Exception(tc, ignore);
                    }
                }

                // Always tidy up so that cleanup can be restarted.
                lock (runLock_)
                {
                    // Clearing isRunning_ and pulsing under the lock releases any Stop blocked in
                    // its wait and lets Run be called again later; being in finally, it happens
                    // however Run exits.
                    isRunning_=false;
                    Monitor.PulseAll(runLock_);
                }

                if (tc.EntryEnabled) Tr.Exit(tc, "Run()");
            }
        }

        /**
         * Stop the cleanup operation.
         * Called by Connection class on close to stop the cleanup thread
         * if one is running.
         */
        internal void Stop()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Stop()");
            lock(runLock_)
            {
                // Only a running cleanup that has not already been asked to stop is signalled; if
                // Run has not yet set isRunning_, this call sets nothing and returns at once.
                if (isRunning_&&!endCleanup_)
                {
                    endCleanup_ = true;
                    Monitor.PulseAll(runLock_);
                }
                // Blocks the caller until Run's finally clears isRunning_. That can take as long
                // as the pass in progress, since the pulse only interrupts the wait between
                // passes.
                while (isRunning_)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "Stop() : Cleanup still running: wait");
                    try
                    {
                        // Exceptions from the wait are swallowed and the loop re-checks
                        // isRunning_, so Stop returns only once isRunning_ is false.
                        Monitor.Wait(runLock_);
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "Stop()");
        }

        /**
        * Getter and setter for exception listener
        */
        internal ExceptionListener ExceptionListener
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "ExceptionListener.get()");
                if (tc.DebugEnabled)
                {
                    if (exceptionListener_ == null)
                    {
                        Tr.Debug(tc, "ExceptionListener.get() : exceptionListener_ is null"); 
                    }
                    else
                    {
                        Tr.Debug(tc, "ExceptionListener.get() : exceptionListener_ is non-null");                         
                    }
                }
                if (tc.EntryEnabled) Tr.Exit(tc, "ExceptionListener.get()");
                return exceptionListener_;
            }
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "ExceptionListener.set()");
                // Can be replaced while Run is active; each error Run reports goes to whatever
                // listener is set at the moment it reads this property.
                exceptionListener_ = value;
                if (tc.DebugEnabled)
                {
                    if (exceptionListener_ == null)
                    {
                        Tr.Debug(tc, "ExceptionListener.set() : new exceptionListener_ is null");
                    }
                    else
                    {
                        Tr.Debug(tc, "ExceptionListener.set() : new exceptionListener_ is non-null");
                    }
                }
                if (tc.EntryEnabled) Tr.Exit(tc, "ExceptionListener.set()");
            }
        }

        /**
         * Connect to the queue manager
         */
        private MQQueueManager Connect()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Connect()");
            try
            {
                // Delegate connection logic to WmqEnvironment class.
                WmqEnvironment env = new WmqEnvironment(connectionFactory_);
                // A new WmqEnvironment is built from connectionFactory_ on every pass, so the MQ
                // properties follow the factory's current settings together with the isCCDTSet
                // flag recorded at construction.
                MQQueueManager qmgr = null;                // WMQ V6
                try
                {
                    // Now connect.
                    qmgr = new MQQueueManager(QueueManagerName, env.GetMqProperties(isCCDTSet));     // WMQ V6
                    return qmgr;
                }
                catch (MQException mqe)      // WMQ V6
                {
                    // An MQException from connecting is wrapped as IllegalStateException with the
                    // MQException as its cause; Run passes it to the listener and tries again
                    // after the interval.
                    Exception ioe = XMSErrUtil.NewException(
                                          typeof(IllegalStateException),
                                          "EXCEPTION_RECEIVED_CWSMQ0006",
                                          new Object[] {mqe, "WmqCleanup.Connect"},
                                          mqe,
                                          this,
                                          tc,
                                          null);
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "Connect() : MQException occured. Tracing and throwing.");
                        Tr.Exception(tc, ioe);
                    }
                    throw ioe;
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "Connect()");
            }
        }

        /**
         * Perform cleanup of the report queue
         * This method performs the main loop through the report queue messages.
         * Found broker messages are categorised and processed appropriately.
         */
        private void PerformCleanup(MQQueueManager qmgr)     // WMQ V6
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "PerformCleanup()");
            MQQueue reportQueueQueue = null;                 // WMQ V6
            // tickCount will hold the queue manager's own put time for the probe message. Every
            // message age in this pass is measured against it, so both sides of the subtraction
            // come from the queue manager clock.
            long tickCount = 0;
            try
            {
                // Open the report queue
                try
                {
                    // Browse is needed for the locked browse loop, input for the destructive get
                    // that removes a message under the cursor, and output for the probe put.
                    int openOptions = MQC.MQOO_BROWSE
                                    | MQC.MQOO_OUTPUT
                                    | MQC.MQOO_FAIL_IF_QUIESCING
                                    | MQC.MQOO_INPUT_SHARED;

                    // Any failure to open the report queue, including its absence, ends this pass
                    // with an exception, so CleanupNonDur is not run on that pass either.
                    reportQueueQueue = qmgr.AccessQueue(reportQueueName, openOptions);        // WMQ V6
                }
                catch(MQException e)                                                        // WMQ V6
                {
                    Exception ioe = XMSErrUtil.NewException(
                                          typeof(IllegalStateException),
                                          "EXCEPTION_RECEIVED_CWSMQ0006",
                                          new Object[] {e, "WmqCleanup.PerformCleanup (#1)"},
                                          e,
                                          this,
                                          tc,
                                          null);
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "PerformCleanup() : Create and Throwing Exception");
                        Tr.Exception(tc, ioe);
                    }
                    throw ioe;
                }

                // Put a message so we have an accurate reftime for when the broker would
                // have got this message if a consumer sent it to the broker as "now".

                // Awkward thing is that the qmgr and its gotten messages can (will) be using
                // a different clock to us (on SX and MP). So now we back out all gotten
                // messages soon after this, to ensure the site's qmgr clock and the qmgr's
                // qmgr clock don't drift apart (not signicantly, clock drift is still possible)
                string mqTime;
                try
                {
                    MQMessage dummyMessage = new MQMessage();             // WMQ V6
                    dummyMessage.WriteChars(dummyMessageText);
                    dummyMessage.CharacterSet = 1208;

                    // Non-persistent and put under syncpoint: the Backout below discards it, so it
                    // is never committed and never appears to the browse loop or to other readers.
                    dummyMessage.Persistence = MQC.MQPER_NOT_PERSISTENT;  // WMQ V6

                    MQPutMessageOptions pmo = new MQPutMessageOptions();  // WMQ V6
                    pmo.Options = MQC.MQPMO_SYNCPOINT                     // WMQ V6 
                                | MQC.MQPMO_FAIL_IF_QUIESCING;            // WMQ V6

                    reportQueueQueue.Put(dummyMessage, pmo);
                    // After Put, PutDateTime holds the time stamped by the queue manager, so
                    // tickCount comes from the queue manager clock rather than DateTime.Now on
                    // this machine.
                    tickCount = dummyMessage.PutDateTime.Ticks;
                    mqTime = dummyMessage.PutDateTime.ToString();
                    // Backout rolls back all uncommitted work on this connection; the connection
                    // is new for this pass, so at this point the only such work is the probe put.
                    qmgr.Backout();                                       // WMQ V6
                }
                catch(MQException e)
                {
                    Exception ioe = XMSErrUtil.NewException(
                                          typeof(IllegalStateException),
                                          "EXCEPTION_RECEIVED_CWSMQ0006",
                                          new Object[] {e, "WmqCleanup.PerformCleanup (#2)"},
                                          e,
                                          this,
                                          tc,
                                          null);
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "PerformCleanup() : Create and Throwing Exception");
                        Tr.Exception(tc, ioe);
                    }
                    throw ioe;
                }

                if (tc.DebugEnabled) Tr.Debug(tc, "PerformCleanup() : Current MQ clock is " + mqTime);
                if (tc.DebugEnabled) Tr.Debug(tc, "PerformCleanup() : Current MQ clock is " + tickCount + " (.NET System.DateTime.Now.Ticks)");

                // gmo options information, and loop preparation

                // We only get "unlocked" messages (i.e. those left behind after a broker stop)
                // or messages not locked by anyone else. Messages locked by other cleanup
                // processes, or in use by a broker which has just started will be missed.
                // They'll be cleaned up the next time round though.

                bool doneReportQueue = false;
                // gotMsg and gmo are reused for every message: each Get refills gotMsg, and
                // gmo.Options is rebuilt at the top of each iteration because the removal Get
                // below overwrites it.
                MQMessage gotMsg = new MQMessage();                   // WMQ V6

                MQGetMessageOptions gmo = new MQGetMessageOptions();  // WMQ V6

                bool getFirstMsg = true;
                while (!doneReportQueue)
                {
                    int category = 0;
                    // MQGMO_LOCK keeps the browsed message unavailable to other browsers and
                    // getters while the cursor is on it, so two cleanup processes do not act on
                    // the same report message; messages another process has locked are passed over
                    // until a later pass.
                    gmo.Options = MQC.MQGMO_LOCK                      // WMQ V6
                                | MQC.MQGMO_FAIL_IF_QUIESCING;        // WMQ V6

                    // BROWSE_FIRST is used only on the first iteration; later ones use
                    // BROWSE_NEXT, so the cursor moves past messages left on the queue instead of
                    // returning to the start.
                    if (getFirstMsg)
                    {
                        // Get the first message on the report queue
                        gmo.Options |= MQC.MQGMO_BROWSE_FIRST;        // WMQ V6
                    }
                    else
                    {
                        // Get the next message on the report queue
                        gmo.Options |= MQC.MQGMO_BROWSE_NEXT;         // WMQ V6
                    }
                    // With MQMO_NONE any message matches, whatever ids gotMsg still holds from the
                    // previous Get.
                    gmo.MatchOptions = MQC.MQMO_NONE;                 // WMQ V6

                    // Request the next message on the report queue
                    // No need to issue MQC.MQGET_WITH_MQGMO_OPTIONS, means "the subsequent
                    //  reads will be with the gmo options supplied with Get WITH gmo, which
                    //  in this case are the ones just set.

                    try
                    {
                        if (tc.DebugEnabled) Tr.Debug(tc, "PerformCleanup() : Issuing a Get with gmo options = " + gmo.Options);
                        // Each browse Get refills gotMsg and moves this handle's cursor; the
                        // removal Get below uses the same reportQueueQueue because the message
                        // under the cursor belongs to this handle.
                        reportQueueQueue.Get(gotMsg, gmo);
                    }
                    catch (MQException e)
                    {
                        // MQRC_NO_MSG_AVAILABLE marks the end of the browse and is the only normal
                        // way out of the loop; any other reason code ends the whole pass with an
                        // exception.
                        if (e.ReasonCode == MQC.MQRC_NO_MSG_AVAILABLE)
                        {
                            doneReportQueue = true;
                            break;
                        }

                        Exception ioe = XMSErrUtil.NewException(
                                              typeof(IllegalStateException),
                                              "EXCEPTION_RECEIVED_CWSMQ0006",
                                              new Object[] {e, "WmqCleanup.PerformCleanup (#3)"},
                                              e,
                                              this,
                                              tc,
                                              null);
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "PerformCleanup() : Create and Throwing Exception");
                            Tr.Exception(tc, ioe);
                        }
                        throw ioe;
                    }

                    // Process a returned message
                    if (!doneReportQueue)
                    {
                        if (tc.DebugEnabled) Tr.Debug(tc, "PerformCleanup() : Found message on report queue");

                        // Determine message age

                        long age = 0;
                        try
                        {
                            // Age in ticks by the queue manager clock: a message put at 10:00:00,
                            // seen with a probe time of 10:01:30, has age 900,000,000 ticks and
                            // passes the 600,000,000-tick assumeOld threshold. A message put after
                            // the probe has a negative age and is never old enough on this pass.
                            age = tickCount - gotMsg.PutDateTime.Ticks;
                        }
                        catch(MQException e)
                        {
                            Exception ioe = XMSErrUtil.NewException(
                                                  typeof(IllegalStateException),
                                                  "EXCEPTION_RECEIVED_CWSMQ0006",
                                                  new Object[] {e, "WmqCleanup.PerformCleanup (#4)"},
                                                  e,
                                                  this,
                                                  tc,
                                                  null);
                            if (tc.DebugEnabled)
                            {
                                Tr.Debug(tc, "PerformCleanup() : Unexpected error. Create and Throwing Exception");
                                Tr.Exception(tc, ioe);
                            }
                            throw ioe;
                        }

                        // Determine message type
                        WmqBrokerMsg mqbm = null;
                        try
                        {
                            // A message that cannot be parsed as a broker message leaves mqbm null
                            // and is marked CAT_UNRECOGNISED, so the field checks below are
                            // skipped for it.
                            mqbm = WmqBrokerMsg.FromMessage(gotMsg);
                        }
                        catch (Exception ignore)
                        {
                            if (tc.DebugEnabled)
                            {
                                Tr.Debug(tc, "PerformCleanup() : Message is not a broker message");
                                Tr.Exception(tc, ignore);
                            }
                            category = CAT_UNRECOGNISED;
                        }

                        try
                        {
                            if (mqbm != null)
                            {

                                // Any of the four fields may be null when absent; the tests below
                                // put the literal first or check for null, so a missing field
                                // selects a branch instead of throwing.
                                string cmd = mqbm.Get("MQPSCommand");               // WMQ V6
                                string compCode = mqbm.Get("MQPSCompCode");         // WMQ V6
                                string reason = mqbm.Get("MQPSReason");             // WMQ V6
                                string reasonText = mqbm.Get("MQPSReasonText");     // WMQ V6

                                if (tc.DebugEnabled)
                                {
                                    Tr.Debug(tc, "PerformCleanup() : Message has command '" + cmd + "'");
                                    Tr.Debug(tc, "PerformCleanup() : Message has completion code '" + compCode + "'");
                                    Tr.Debug(tc, "PerformCleanup() : Message has reason code '" + reason + "'");
                                    Tr.Debug(tc, "PerformCleanup() : Message has reason text '" + reasonText + "'");
                                }

                                // The reason text alone is enough: a not-registered response
                                // counts as a deregistration response whatever command it carries.
                                // Completion code "0" gives CAT_SUCC_DEREG; any other or missing
                                // code gives CAT_UNSUCCESS_DEREG, which is removed without
                                // processing.
                                if ("DeregSub".Equals(cmd) ||
                                    "MQRCCF_NOT_REGISTERED".Equals(reasonText))         // WMQ V6
                                {
                                    if (compCode != null && compCode.Equals("0"))
                                    {
                                        if (tc.DebugEnabled) Tr.Debug(tc, "PerformCleanup() : Message is response to dereg sub w. full data");
                                        category = CAT_SUCC_DEREG; 
                                    }
                                    else
                                    {
                                        if (tc.DebugEnabled) Tr.Debug(tc, "PerformCleanup() : Message is response to unsuccessful dereg sub");
                                        category = CAT_UNSUCCESS_DEREG;
                                    }
                                }
                                else if ("RegSub".Equals(cmd))
                                {
                                    // A successful registration is acted on only when its
                                    // registration options include PubOnReqOnly; other successful
                                    // RegSub responses are left as unrecognised.
                                    if (compCode != null && compCode.Equals("0"))
                                    {
                                        bool poro = mqbm.IsOptionSet("MQPSRegOpts", "PubOnReqOnly");
                                        if (poro)
                                        {
                                            if (tc.DebugEnabled) Tr.Debug(tc, "PerformCleanup() : Message is response to reg sub w. poro");
                                            category = CAT_SUCC_STOP;
                                        }
                                        else
                                        {
                                            if (tc.DebugEnabled) Tr.Debug(tc, "PerformCleanup() : Message appears to be response to reg sub");
                                            category = CAT_UNRECOGNISED;
                                        }
                                    }
                                    else
                                    {
                                        if (tc.DebugEnabled) Tr.Debug(tc, "PerformCleanup() : Message is response to unsuccessful reg sub");
                                        category = CAT_UNSUCCESS;
                                    }
                                }
                                else if (cmd == null)
                                {
                                    if (tc.DebugEnabled) Tr.Debug(tc, "PerformCleanup() : Message has no command field");
                                    // Without a command field, the completion code alone decides:
                                    // "0" gives CAT_SUCCESS, any other value CAT_UNSUCCESS, and no
                                    // code at all leaves the message unrecognised.
                                    if (compCode == null)
                                    {
                                        category = CAT_UNRECOGNISED;
                                    }
                                    else if (compCode.Equals("0"))
                                    {
                                        category = CAT_SUCCESS;
                                    }
                                    else
                                    {
                                        category = CAT_UNSUCCESS;
                                    }
                                }
                                else
                                {
                                    if (tc.DebugEnabled) Tr.Debug(tc, "PerformCleanup() : Message has unrecognised command field");
                                    category = CAT_UNRECOGNISED;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // A failure while reading fields or options of a parsed broker message
                            // aborts the whole pass, unlike a parse failure, which only marks the
                            // one message unrecognised.
                            Exception ioe = XMSErrUtil.NewException(
                                                  typeof(IllegalStateException),
                                                  "BROKERMSG_BIG_PROBLEM_CWSMQ0130",
                                                  new Object[] {},
                                                  e,
                                                  null,
                                                  tc,
                                                  "XMS_WMQ_500");
                            if (tc.DebugEnabled) Tr.Exception(tc, ioe);
                            throw ioe;
                        }

                        // If really couldn't determine message type from use of mqpscommand
                        // field, then maybe it's in an MQADMIN v2 header.

                        try
                        {
                            if (category == CAT_UNRECOGNISED)
                            {
                                // Second chance for unrecognised messages: one whose format is
                                // "MQADMIN " (padded to eight characters) and whose message type
                                // is 2 is treated as CAT_PCF_RESPONSE.
                                if (gotMsg.Format.Equals("MQADMIN ") &&                 // WMQ V6
                                    gotMsg.MessageType == 2)                            // WMQ V6 MQC.MQMT_REPLY
                                {
                                    category = CAT_PCF_RESPONSE;
                                }
                            }
                        }
                        catch (MQException e)
                        {
                            Exception ioe = XMSErrUtil.NewException(
                                                  typeof(IllegalStateException),
                                                  "EXCEPTION_RECEIVED_CWSMQ0006",
                                                  new Object[] {e, "WmqCleanup.PerformCleanup (#5)"},
                                                  e,
                                                  this,
                                                  tc,
                                                  null);
                            if (tc.DebugEnabled) Tr.Exception(tc, ioe);
                            throw ioe;
                        }

                        // Okay, now decide whether this message needs to be processed.
                        // Category 4,6 and 99 are never processed.
                        // Category 1,2,3 and 5 are processed if they are sufficiently old.
                        // Category 6 always gets removed (regardless of age)

                        bool sufficientlyOld = (age >= assumeOld);
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "PerformCleanup() : Message is of category " + category);
                            if (sufficientlyOld)
                            {
                                Tr.Debug(tc, "PerformCleanup() : Message is sufficiently old");
                            }
                            else
                            {
                                Tr.Debug(tc, "PerformCleanup() : Message is not sufficiently old");
                            }
                        }

                        bool processMessage;
                        // A message younger than assumeOld is never processed on this pass,
                        // whatever its category; a CAT_SUCC_DEREG response that is 30 seconds
                        // (300,000,000 ticks) old is left in place and examined again on the next
                        // pass.
                        if (sufficientlyOld)
                        {
                            // CAT_UNSUCCESS, CAT_UNSUCCESS_DEREG, CAT_UNRECOGNISED and 0 all fall
                            // to the default branch and are not processed.
                            switch (category)
                            {
                                case CAT_SUCC_DEREG:
                                case CAT_SUCC_STOP:
                                case CAT_SUCCESS:
                                case CAT_PCF_RESPONSE:
                                    processMessage = true;
                                    break;
                                default:
                                    processMessage = false;
                                    break;
                            }
                        }
                        else
                        {
                            processMessage = false;
                        }
                        if (tc.DebugEnabled) Tr.Debug(tc, "PerformCleanup() : Process message? " + processMessage);

                        bool removeMessage = false;
                        // Because RESP_TRY_LATER is the starting value, a message that is not
                        // processed is treated like a deferred one and, unless it is
                        // CAT_UNSUCCESS_DEREG, stays on the queue.
                        int procResult = RESP_TRY_LATER;
                        if (processMessage)
                        {
                            procResult = ProcessMessage(qmgr, gotMsg, mqbm, category);
                        }
                        if (procResult==RESP_DONE)
                        {
                            removeMessage = true;
                        }
                        else if (category == CAT_UNSUCCESS_DEREG)
                        {
                            removeMessage = true;
                        }
                        else
                        {
                            removeMessage = false;
                        }
                        if (tc.DebugEnabled) Tr.Debug(tc, "PerformCleanup() : Process message result = " + procResult);

                        if (removeMessage)
                        {
                            if (tc.DebugEnabled) Tr.Debug(tc, "PerformCleanup() : Removing message");
                            try
                            {
                                // MSG_UNDER_CURSOR removes exactly the message the browse cursor
                                // is on and has locked; the browse flags dropped here are restored
                                // at the top of the next iteration.
                                gmo.Options = MQC.MQGMO_MSG_UNDER_CURSOR             // WMQ V6
                                            | MQC.MQGMO_ACCEPT_TRUNCATED_MSG         // WMQ V6
                                            | MQC.MQGMO_FAIL_IF_QUIESCING;           // WMQ V6

                                if (tc.DebugEnabled) Tr.Debug(tc, "PerformCleanup() : Removing message with gmo.Options = " + gmo.Options);
                                // A maximum length of 1 byte is enough because the content is
                                // thrown away; the resulting MQRC_TRUNCATED_MSG_ACCEPTED is the
                                // expected outcome and is ignored below, while any other failure
                                // ends the pass.
                                reportQueueQueue.Get(gotMsg, gmo, 1);               // WMQ V6
                            }
                            catch (MQException e)                                   // WMQ V6
                            {
                                if (e.ReasonCode != MQC.MQRC_TRUNCATED_MSG_ACCEPTED)  // WMQ V6
                                {
                                    Exception ioe = XMSErrUtil.NewException(
                                                          typeof(IllegalStateException),
                                                          "EXCEPTION_RECEIVED_CWSMQ0006",
                                                          new Object[] {e, "WmqCleanup.PerformCleanup (#6)"},
                                                          e,
                                                          this,
                                                          tc,
                                                          null);
                                    if (tc.DebugEnabled) Tr.Exception(tc, ioe);
                                    throw ioe;
                                }
                            }
                        }
                        else
                        {
                            if (tc.DebugEnabled) Tr.Debug(tc, "PerformCleanup() : Leaving message on queue");
                        }

                        // Set after the first message whether or not it was removed, so the next
                        // Get carries on with BROWSE_NEXT from the current cursor.
                        getFirstMsg = false; // Not getting first any more
                    }

                } // end msg loop

                // The non-durable sweep runs only after the report queue has been browsed to the
                // end without error, and while the report queue handle is still open.
                CleanupNonDur(qmgr);

            } // end of normal try block for main bit of work
            catch (Exception e)
            {
                if (tc.DebugEnabled) Tr.Exception(tc, e);
                throw e;
            }
            finally
            {
                // Tidy up
                try
                {
                    // Close errors are traced and ignored, so they cannot replace an exception
                    // that is already leaving the pass.
                    if(reportQueueQueue!=null) reportQueueQueue.Close();   // WMQ V6
                }
                catch (MQException mqe)                                 // WMQ V6
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "PerformCleanup() : MQException during tidy up - ignoring.");
                        Tr.Exception(tc, mqe);
                    }
                }
                if (tc.EntryEnabled) Tr.Exit(tc, "PerformCleanup()");
            }
        }

        /**
         * Ordinarily, non-durable subscribers clean up their own queues
         * as they are closed. This is most neatly arranged by using a
         * closeOption on the queue openning of DELETE_PURGE (WMQ V5.3).
         * However, just in case the process dies, we perform some extra
         * cleanup on any ND queues found on the queue manager.
         */
        private void CleanupNonDur(MQQueueManager qmgr)   // WMQ V6
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CleanupNonDur()");
            // Each queue found is opened, inspected and closed in turn; errors on one queue are
            // traced and the loop moves on, so a single bad queue does not stop the rest from
            // being swept.
            String [] foundQueues = WMQXMSUtil.listMatchingQueues(qmgr, "SYSTEM.JMS.ND.///");    // WMQ V6
            if (foundQueues == null)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "CleanupNonDur() : listMatchingQueues failed; only clearing out known SYSTEM.JMS.ND.* queues");
                foundQueues = defaultNDQueues;
            }

            for (int i = 0; i < foundQueues.Length; i++)
            {
                string curQName = foundQueues[i];
                MQQueue curQ = null;                                 // WMQ V6

                if (tc.DebugEnabled) Tr.Debug(tc, "CleanupNonDur() : Dealing with queue " + curQName);

                // The logic here is to remove the messages from the queue. The queue will be
                // removed automatically (as set on CloseOptions) if this
                // was a ND destination in a system queue range. For queues named
                // in MXAnnnnn_guid form or outside of SYSTEM.JMS.ND.* :
                //   guid   : (not worry about it, since will be unique and unused)
                //   MXAnn  : use range checking to determine guid
                //   anyQ   : see what definitionType is
                //   dynamQ : remove it too

                try
                {
                    // INPUT_EXCLUSIVE makes the open fail while another application has the queue
                    // open for input, so a queue still used by a live subscriber raises
                    // MQException, is skipped, and keeps its messages; INQUIRE is needed to read
                    // DefinitionType.
                    curQ = qmgr.AccessQueue(curQName, MQC.MQOO_INPUT_EXCLUSIVE       // WMQ V6
                                                    | MQC.MQOO_INQUIRE               // WMQ V6
                                                    | MQC.MQOO_FAIL_IF_QUIESCING);   // WMQ V6
                    if (tc.DebugEnabled) Tr.Debug(tc, "CleanupNonDur() : Opened queue for input and inquire");

                    // Read through the handle just opened; this value decides whether the queue is
                    // emptied, marked for deletion or left alone.
                    int defType = curQ.DefinitionType;
                    if (tc.DebugEnabled) Tr.Debug(tc, "CleanupNonDur() : Definition type is " + defType);

                    bool doRemove = false;
                    bool wasUnexpected = false;
                    switch (defType)
                    {
                        // Predefined and temporary dynamic queues are never deleted here, only
                        // emptied of their messages.
                        case MQC.MQQDT_PREDEFINED:                  // WMQ V6
                        case MQC.MQQDT_TEMPORARY_DYNAMIC:           // WMQ V6
                            doRemove = false;
                            break;

                        case MQC.MQQDT_PERMANENT_DYNAMIC:           // WMQ V6

                            // Determine isSystemQueue
                            string trimmedName = curQName.Trim();
                            // Permanent dynamic queues are deleted only when the last 16
                            // characters of the trimmed name are all ASCII letters or digits.
                            // SYSTEM.JMS.ND.SUBSCRIBER.QUEUE gives SUBSCRIBER.QUEUE, whose dot
                            // fails the test, so it would only be emptied; a name shorter than 16
                            // characters is likewise only emptied.
                            int ptr = trimmedName.Length - 16;
                            if (ptr < 0)
                            {
                                doRemove = false;
                            }
                            else
                            {
                                string guidPart = trimmedName.Substring(ptr);
                                char [] guidBits = guidPart.ToCharArray();
                                doRemove = true;
                                // The scan stops at the first character outside 0-9, a-z and A-Z,
                                // leaving doRemove false.
                                for (int j = 0; j < 16 && doRemove != false; j++)
                                {
                                    if (guidBits[j] >= '0' && guidBits[j] <= '9') { }
                                    else if (guidBits[j] >= 'a' && guidBits[j] <= 'z') { }
                                    else if (guidBits[j] >= 'A' && guidBits[j] <= 'Z') { }
                                    else doRemove = false;
                                }
                            }
                            break;

                        default:
                            if (tc.DebugEnabled) Tr.Debug(tc, "CleanupNonDur() : WARNING: Unrecognised definition type. defType = " + defType);
                            // An unknown definition type leaves the queue untouched: no messages
                            // are removed and no delete is requested.
                            wasUnexpected = true;
                            doRemove = false;
                            break;
                    }

                    if (!wasUnexpected)
                    {
                        // doRemove false empties the queue now with destructive gets; doRemove
                        // true only marks the handle with DELETE_PURGE, so the delete happens when
                        // curQ.Close runs after this try block.
                        if (!doRemove)
                        {
                            if (tc.DebugEnabled) Tr.Debug(tc, "CleanupNonDur() : Removing messages from queue");
                            RemoveMessages(curQ);
                        }
                        else
                        {
                            if (doRemove)
                            {
                                if (tc.DebugEnabled) Tr.Debug(tc, "CleanupNonDur() : Setting queue.CloseOptions to DELETE_PURGE");
                                curQ.CloseOptions = MQC.MQCO_DELETE_PURGE;         // WMQ V6
                            }
                        }
                    }
                }
                catch (MQException mqe)                                            // WMQ V6
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "CleanupNonDur() : Ignoring MQException while performing NONDUR cleanup:");
                        Tr.Exception(tc, mqe);
                    }
                    // catch oddities like 2055 MQException report queue possibly not exist, etc.
                }
                catch (Exception xe)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "CleanupNonDur() : Ignoring exception while performing NONDUR cleanup:");
                        Tr.Exception(tc, xe);
                    }
                }

                try
                {
                    // Close runs even after an exception above, and for a queue marked
                    // DELETE_PURGE it is this close that deletes the queue along with its
                    // messages.
                    if(curQ!=null) curQ.Close();                                   // WMQ V6
                }
                catch (MQException mqe)                                            // WMQ V6
                {
                    // Don't worry about exceptions while closing queue. In particular
                    // 2055 is going to happen if the queue was defined as permanent dycam.
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "CleanupNonDur() : Ignoring MQException on queue.Close");
                        Tr.Exception(tc, mqe);
                    }
                }
                curQ = null;
            } // end of loop through ND queue candidates

            if (tc.EntryEnabled) Tr.Exit(tc, "CleanupNonDur()");
        }

        /**
         * Process a message
         */
        private int ProcessMessage(MQQueueManager qmgr,               // WMQ V6
                                   MQMessage msg,                     // WMQ V6
                                   WmqBrokerMsg mqbm,
                                   int category)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ProcessMessage()");
            // RESP_FAILED is only a starting value; every path through the switch either sets
            // returnValue or throws.
            int returnValue = RESP_FAILED;
            try
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "ProcessMessage() : Category " + category + " message");
                // CAT_SUCC_DEREG and CAT_SUCC_STOP need a non-null mqbm, which PerformCleanup
                // provides because it sets those categories only after a broker message was
                // parsed; the other cases never touch mqbm.
                switch(category)
                {
                    case CAT_SUCC_DEREG:
                    case CAT_SUCC_STOP:
                        if (tc.DebugEnabled) Tr.Debug(tc, "ProcessMessage() : Cleaning up any orphaned message");
                        // With CorrelAsId set, only messages carrying the response's correlation
                        // id are removed from the named queue and the queue itself is kept;
                        // otherwise the named queue is deleted as a dynamic queue.
                        if (mqbm.IsOptionSet("MQPSRegOpts", "CorrelAsId"))
                        {
                            // EEEK. Have to remove an orphan queue.
                            try
                            {
                                // Judge whether it is appropriate to remove this queue...
                                // This is done based on qmgr and queue name, as well as
                                // the correl id of the message. The correlId is written
                                // into the response message WITHIN the bitstream.

                                string qmgrName = mqbm.Get("MQPSQMgrName");       // WMQ V6
                                string qname = mqbm.Get("MQPSQName");             // WMQ V6
                                string correlIdHex = mqbm.Get("MQPSCorrelId");    // WMQ V6

                                byte [] correlIdBits;                                        // WMQ V6
                                try
                                {
                                    // The hex id from the response is preferred; if it does not
                                    // decode to 24 bytes, or decoding throws, the correlation id
                                    // of the report message itself is used instead.
                                    correlIdBits = WMQXMSUtil.HexToBin(correlIdHex, 0);
                                    if (correlIdBits.Length!=24) correlIdBits = msg.CorrelationId;    // WMQ V6 
                                }
                                catch
                                {
                                    correlIdBits = msg.CorrelationId;                    // WMQ V6
                                }

                                // Everything must hold before anything is removed: the response
                                // names this queue manager (compared with the trimmed qmgr.Name,
                                // the response value untrimmed), a queue name and hex id are
                                // present, and the id is 24 bytes. Otherwise the result is
                                // RESP_FAILED and the report message stays.
                                if (qmgrName != null && qmgrName == qmgr.Name.Trim() &&   // WMQ V6
                                    qname != null &&
                                    correlIdHex != null &&
                                    correlIdBits != null && correlIdBits.Length == 24)
                                {
                                    if (tc.DebugEnabled) Tr.Debug(tc, "ProcessMessage() : Removing messages with correlId " + correlIdHex + " from " + qname);
                                    RemoveMessages(qmgr, qname, correlIdBits);           // WMQ V6
                                    returnValue = RESP_DONE;
                                }
                                else
                                {
                                    if (tc.DebugEnabled) Tr.Debug(tc, "ProcessMessage() : Response message has surprising information - ignoring");
                                    returnValue = RESP_FAILED;
                                }
                                // A break inside the try still leaves the switch, so the
                                // dynamic-queue path below is skipped for CorrelAsId responses
                                // whatever the outcome.
                                break;
                            }
                            catch(Exception ignore)
                            {
                                if (tc.DebugEnabled) Tr.Exception(tc, ignore);
                                // Errors while removing the messages, including a failed queue
                                // open, give RESP_FAILED; the report message is kept and browsed
                                // again on a later pass.
                                returnValue = RESP_FAILED;
                                break;
                            }
                        }

                        // Otherwise look for a dynamic queue, and
                        // remove it if found.

                        try
                        {
                            string qmgrName = mqbm.Get("MQPSQMgrName");           // WMQ V6
                            string qname = mqbm.Get("MQPSQName");                 // WMQ V6

                            // Both names are trimmed before comparing here, so padding on either
                            // side does not prevent a match.
                            if (qmgrName != null && qmgrName.Trim() == qmgr.Name.Trim() &&   // WMQ V6
                                qname != null)
                            {
                                if (tc.DebugEnabled) Tr.Debug(tc, "ProcessMessage() : Removing dynamic queue " + qname);
                                RemoveDynamicQueue(qmgr, qname);                             // WMQ V6
                                returnValue = RESP_DONE;
                            }
                            else
                            {
                                if (tc.DebugEnabled) Tr.Debug(tc, "ProcessMessage() : Reponse message has surprising information - ignoring");
                                returnValue = RESP_FAILED;
                            }
                        }
                        catch (TransactionInProgressException e)
                        {
                            if (tc.DebugEnabled)
                            {
                                Tr.Exception(tc, e);
                                Tr.Debug(tc, "ProcessMessage() : Will retry this cleanup later");
                            }
                            // PerformCleanup leaves the message in place for RESP_TRY_LATER, so
                            // the deletion is attempted again once the message is browsed on a
                            // later pass.
                            returnValue = RESP_TRY_LATER;
                        }
                        catch (Exception e)
                        {
                            if (tc.DebugEnabled) Tr.Exception(tc, e);
                            returnValue = RESP_FAILED;
                        }

                        break;

                    case CAT_SUCCESS:
                    case CAT_UNSUCCESS:
                    case CAT_PCF_RESPONSE:
                    case CAT_UNRECOGNISED:

                        // These messages should not be processed in any way,
                        // so return done, and allow them to be removed.

                        if (tc.DebugEnabled) Tr.Debug(tc, "ProcessMessage() : Nothing to do");
                        // Nothing is done for these categories beyond reporting RESP_DONE, which
                        // makes PerformCleanup remove the report message.
                        returnValue = RESP_DONE;

                        break;

                    // Any other category value, such as 0 or CAT_UNSUCCESS_DEREG, raises an
                    // exception that the caller's pass does not catch, ending that pass.
                    default:

                        // What is this?

                        Exception ioe = XMSErrUtil.NewException(
                                              typeof(IllegalStateException),
                                              "MSG_CANNOT_BE_READ_CWSMQ0125",
                                              new Object[0],
                                              null,
                                              null,
                                              tc,
                                              null);
                        if (tc.DebugEnabled) Tr.Exception(tc, ioe);
                        throw ioe;
                }

                if (tc.DebugEnabled) Tr.Debug(tc, "ProcessMessage() : returning " + returnValue);
                return returnValue;
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled) Tr.Exception(tc, e);
                throw e;
            }
            finally
            {
                if (tc.DebugEnabled) Tr.Exit(tc, "ProcessMessage()");
            }
        }

        /**
         * Remove messages from queue
         */
        internal static void RemoveMessages(MQQueueManager qmgr, String qName, byte [] correlId)   // WMQ V6
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "RemoveMessages(QM, Name, cid)");

            MQQueue queue = null;                                                               // WMQ V6

            try
            {
                // Open the queue

                try
                {
                    // INPUT_AS_Q_DEF opens for shared or exclusive input as the queue definition
                    // says; an open that fails for any reason other than an unknown name ends the
                    // call with IllegalStateException.
                    queue = qmgr.AccessQueue(qName, MQC.MQOO_INPUT_AS_Q_DEF                     // WMQ V6
                                                  | MQC.MQOO_FAIL_IF_QUIESCING);                // WMQ V6
                }
                catch(MQException e)
                {
                    // Expected exception if queue doesn't exist.
                    if (e.ReasonCode == MQC.MQRC_UNKNOWN_OBJECT_NAME)                           // WMQ V6
                    {
                        if (tc.DebugEnabled) Tr.Debug(tc, "RemoveMessages(QM, Name, cid) : Queue doesn't exist. No messages to remove.");
                        // A queue that no longer exists has nothing to clean, so the call returns
                        // normally and ProcessMessage reports RESP_DONE.
                        return;
                    }

                    Exception ioe = XMSErrUtil.NewException(
                                          typeof(IllegalStateException),
                                          "EXCEPTION_RECEIVED_CWSMQ0006",
                                          new Object[] {e, "WmqCleanup.RemoveMessages (#1)"},
                                          e,
                                          null,
                                          tc,
                                          null);
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "RemoveMessages(QM, Name, cid) : Create and Throwing Exception");
                        Tr.Exception(tc, ioe);
                    }
                    throw ioe;
                }

                // The handle opened here is closed in the finally block even when the removal loop
                // throws.
                RemoveMessages(queue, correlId);
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled) Tr.Exception(tc, e);
                throw e;
            }
            finally
            {
                // Tidy up
                try
                {
                    // Close errors are traced and swallowed, so an exception from the removal loop
                    // is the one the caller sees.
                    if(queue!=null) queue.Close();    // WMQ V6
                }
                catch (MQException e)                 // WMQ V6
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Exception(tc, e);
                        Tr.Debug(tc, "RemoveMessages(QM, Name, cid) : Ignoring MQException from queue.close()");
                    }
                }
                if (tc.EntryEnabled) Tr.Exit(tc, "RemoveMessages(QM, Name, cid)");
            }
        }

        /**
         * Remove messages from queue
         */
        internal static void RemoveMessages(MQQueue queue, byte [] correlId)     // WMQ V6
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "RemoveMessages(QM, cid)");

            try
            {
                // Loop through and remove all messages on the queue with the
                // required correlation id

                MQMessage rmvMsg = new MQMessage();                             // WMQ V6
                // Set once before the loop: each successful Get writes the matched message's
                // correlation id back into rmvMsg, which is that same id, so every iteration keeps
                // matching on it.
                rmvMsg.CorrelationId = correlId;

                MQGetMessageOptions gmo = new MQGetMessageOptions();            // WMQ V6
                // NO_SYNCPOINT makes each removal final at once, so messages already removed stay
                // removed even if a later Get fails.
                gmo.Options = MQC.MQGMO_ACCEPT_TRUNCATED_MSG                    // WMQ V6
                            | MQC.MQGMO_FAIL_IF_QUIESCING                       // WMQ V6
                            | MQC.MQGMO_NO_SYNCPOINT;                           // WMQ V6
                gmo.MatchOptions = MQC.MQMO_MATCH_CORREL_ID;                    // WMQ V6

                int msgCount = 0;
                bool done = false;
                while (!done)
                {
                    try
                    {
                        // A maximum length of 1 keeps almost nothing of the body; longer messages
                        // come back as MQRC_TRUNCATED_MSG_ACCEPTED, which still removes them and
                        // is counted like a success.
                        queue.Get(rmvMsg, gmo, 1);
                        ++msgCount;
                    }
                    catch (MQException e)
                    {
                        if (e.ReasonCode == MQC.MQRC_TRUNCATED_MSG_ACCEPTED)    // WMQ V6
                        {
                            ++msgCount;
                        }
                        else if (e.ReasonCode == MQC.MQRC_NO_MSG_AVAILABLE)     // WMQ V6
                        {
                            // MQRC_NO_MSG_AVAILABLE is the normal end: no message with this id
                            // remains, which includes the case where there were none to begin
                            // with.
                            if (tc.DebugEnabled)
                            {
                                Tr.Debug(tc, "RemoveMessages(QM, cid) : Removed " + msgCount + " (all found) messages");
                                Tr.Debug(tc, "RemoveMessages(QM, cid) : No more messages remaining to be removed. (Got mqrc 2033)");
                            }
                            done = true;
                        }
                        else
                        {
                            // Any other reason code stops the loop with an exception after tracing
                            // how many messages were already removed.
                            if (tc.DebugEnabled) Tr.Debug(tc, "RemoveMessages(QM, cid) : Removed " + msgCount + " messages");
                            Exception ioe = XMSErrUtil.NewException(
                                                  typeof(IllegalStateException),
                                                  "EXCEPTION_RECEIVED_CWSMQ0006",
                                                  new Object[] {e, "WmqCleanup.RemoveMessages (#2)"},
                                                  e,
                                                  null,
                                                  tc,
                                                  null);
                            if (tc.DebugEnabled)
                            {
                                Tr.Debug(tc, "RemoveMessages(QM, cid) : Create and Throwing Exception");
                                Tr.Exception(tc, ioe);
                            }
                            throw ioe;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled) Tr.Exception(tc, e);
                throw e;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "RemoveMessages(QM, cid)");
            }
        }

        /**
         * Remove messages from queue
         */
        internal static void RemoveMessages(MQQueue queue)                       // WMQ V6
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "RemoveMessages(MQQueue)");

            try
            {
                // Loop through and remove all messages from the queue. One message at a time
                // will be the most efficient way to do this.

                MQMessage rmvMsg = new MQMessage();              // WMQ V6
                MQGetMessageOptions gmo = new MQGetMessageOptions(); // WMQ V6
                // No match options are set here, unlike the correlation-id overload; the loop
                // reads and discards one message at a time until the queue reports none available.
                gmo.Options = MQC.MQGMO_ACCEPT_TRUNCATED_MSG     // WMQ V6
                            | MQC.MQGMO_FAIL_IF_QUIESCING        // WMQ V6
                            | MQC.MQGMO_NO_SYNCPOINT;            // WMQ V6

                int msgCount = 0;
                bool done = false;
                while (!done)
                {
                    try
                    {
                        // Each Get overwrites both ids with those of the message it retrieves, so
                        // they are reset to blankMessageId before every call; without this each
                        // request would carry the previous message's ids.
                        rmvMsg.MessageId = blankMessageId;
                        rmvMsg.CorrelationId = blankMessageId;
                        queue.Get(rmvMsg, gmo, 1);
                        ++msgCount;
                    }
                    catch (MQException e)
                    {
                        if (e.ReasonCode == MQC.MQRC_TRUNCATED_MSG_ACCEPTED)
                        {
                            ++msgCount;
                        }
                        else if (e.ReasonCode == MQC.MQRC_NO_MSG_AVAILABLE)
                        {
                            if (tc.DebugEnabled)
                            {
                                Tr.Debug(tc, "RemoveMessages(MQQueue) : Removed " + msgCount + " (all found) messages");
                                Tr.Debug(tc, "RemoveMessages(MQQueue) : No more messages remaining to be removed. (Got mqrc 2033)");
                            }
                            done = true;
                        }
                        else
                        {
                            if (tc.DebugEnabled) Tr.Debug(tc, "RemoveMessages(MQQueue) : Removed " + msgCount + " messages");
                            Exception ioe = XMSErrUtil.NewException(
                                                  typeof(IllegalStateException),
                                                  "EXCEPTION_RECEIVED_CWSMQ0006",
                                                  new Object[] {e, "WmqCleanup.RemoveMessages (#3)"},
                                                  e,
                                                  null,
                                                  tc,
                                                  null);
                            if (tc.DebugEnabled)
                            {
                                Tr.Debug(tc, "RemoveMessages(MQQueue) : Create and Throwing Exception");
                                Tr.Exception(tc, ioe);
                            }
                            throw ioe;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled) Tr.Exception(tc, e);
                throw e;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "RemoveMessages(MQQueue)");
            }
        }

        /**
         * Remove a dynamic queue from the system.
         */
        internal static void RemoveDynamicQueue(MQQueueManager qmgr, string qName)                 // WMQ V6
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "RemoveDynamicQueue()");

            try
            {
                MQQueue queue = null;                                                              // WMQ V6

                try
                {
                    // Exclusive input is tried first; MQRC_OBJECT_IN_USE means another handle has
                    // the queue open for input, so a shared open is tried instead, and the
                    // delete-on-close below may then fail.
                    queue = qmgr.AccessQueue(qName, MQC.MQOO_INPUT_EXCLUSIVE                       // WMQ V6
                                                  | MQC.MQOO_FAIL_IF_QUIESCING);                   // WMQ V6
                }
                catch(MQException e)
                {
                    if (e.ReasonCode == MQC.MQRC_OBJECT_IN_USE)                                    // WMQ V6
                    {
                        // Remove the queue anyway. This is done just in case
                        // an ND subscriber has died whilst holding the queue
                        // open for input. The close below will then fail
                        // but eventually the subscriber would have been
                        // released and closed the queue. This cleanup/close
                        // would then occur at the next invokation of the
                        // cleanup scheduler.
                        try
                        {
                            if (tc.DebugEnabled) Tr.Debug(tc, "RemoveDynamicQueue() : Dynamic Queue " + qName + " in use (mqrc 2042), removing anyway.");
                            // The shared open lets the delete-on-close be attempted while the
                            // other handle stays open.
                            queue = qmgr.AccessQueue(qName, MQC.MQOO_INPUT_SHARED                  // WMQ V6 
                                                          | MQC.MQOO_FAIL_IF_QUIESCING);           // WMQ V6
                        }
                        catch (MQException)
                        {
                            if (e.ReasonCode == MQC.MQRC_UNKNOWN_OBJECT_NAME ||                    // WMQ V6
                                e.ReasonCode == MQC.MQRC_Q_DELETED)                                // WMQ V6
                            {
                                if (tc.DebugEnabled) Tr.Debug(tc, "RemoveDynamicQueue() : MQC.MQOO_INPUT_SHARED : Queue doesn't exist.");
                                return;
                            }
                            Exception ioe = XMSErrUtil.NewException(
                                                  typeof(IllegalStateException),
                                                  "EXCEPTION_RECEIVED_CWSMQ0006",
                                                  new Object[] {e, "WmqCleanup.RemoveDynamicQueue (#1)"},
                                                  e,
                                                  null,
                                                  tc,
                                                  null);
                            if (tc.DebugEnabled)
                            {
                                Tr.Debug(tc, "RemoveDynamicQueue() : MQC.MQOO_INPUT_SHARED : Create and Throwing Exception");
                                Tr.Exception(tc, ioe);
                            }
                            throw ioe;
                        }
                    }
                    else if (e.ReasonCode == MQC.MQRC_UNKNOWN_OBJECT_NAME ||                       // WMQ V6
                             e.ReasonCode == MQC.MQRC_Q_DELETED)                                   // WMQ V6
                    {
                        // A queue that is already gone counts as success: the call returns
                        // normally and ProcessMessage reports RESP_DONE.
                        if (tc.DebugEnabled) Tr.Debug(tc, "RemoveDynamicQueue() : Queue doesn't exist.");
                        return;
                    }
                    else
                    {
                        Exception ioe = XMSErrUtil.NewException(
                                              typeof(IllegalStateException),
                                              "EXCEPTION_RECEIVED_CWSMQ0006",
                                              new Object[] {e, "WmqCleanup.RemoveDynamicQueue (#2)"},
                                              e,
                                              null,
                                              tc,
                                              null);
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "RemoveDynamicQueue() : Create and Throwing Exception");
                            Tr.Exception(tc, ioe);
                        }
                        throw ioe;
                    }
                }

                // Set close options to DELETE_PURGE and close - will delete queue.

                queue.CloseOptions = MQC.MQCO_DELETE_PURGE;               // WMQ V6

                try
                {
                    // DELETE_PURGE makes this close delete the queue together with any messages
                    // still on it; if it succeeds, nothing more is done.
                    queue.Close();
                }
                catch (MQException e)
                {
                    // Delete purge option may not be possible - as expected in V6
                    // Must close again and delete without the closeOption setting.
          
                    if (tc.DebugEnabled) Tr.Debug(tc, "RemoveDynamicQueue() : DELETE_PURGE failed");
          
                    // The second close releases the handle without deleting the queue; its outcome
                    // does not affect which exception follows, which depends only on the first
                    // close's reason code.
                    queue.CloseOptions = MQC.MQCO_NONE;              // WMQ V6
                    try
                    {
                        queue.Close();
                    }
                    catch (MQException ignore)
                    {
                        // May get another exception, this is alright as close() may
                        // nevertheless have succeeded. Eg. 2055 Q open by someone else
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "RemoveDynamicQueue() : Ignoring following exception on close");
                            Tr.Exception(tc, ignore);
                        }
                    }

                    // An option error is thrown as TransactionInProgressException so that the
                    // removal is retried later; any other error is thrown as IllegalStateException.

                    if (e.ReasonCode == MQC.MQRC_OPTION_NOT_VALID_FOR_TYPE)      // WMQ V6
                    {
                        // ProcessMessage catches this type and returns RESP_TRY_LATER, keeping the
                        // report message; any other exception type reaching ProcessMessage gives
                        // RESP_FAILED.
                        Exception tipe = XMSErrUtil.NewException(
                                          typeof(TransactionInProgressException),
                                          "EXCEPTION_RECEIVED_CWSMQ0006",
                                          new Object[] { e, "WmqCleanup.RemoveDynamicQueue (#3)" },
                                          e,
                                          null,
                                          tc,
                                          null);
                        throw tipe;
                    }
                    else
                    {
                        Exception ioe = XMSErrUtil.NewException(
                                              typeof(IllegalStateException),
                                              "EXCEPTION_RECEIVED_CWSMQ0006",
                                              new Object[] {e, "WmqCleanup.RemoveDynamicQueue (#4)"},
                                              e,
                                              null,
                                              tc,
                                              null);
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "RemoveDynamicQueue() : Create and Throwing Exception");
                            Tr.Exception(tc, ioe);
                        }
                        throw ioe;
                    }
                }
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled) Tr.Exception(tc, e);
                throw e;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "RemoveDynamicQueue()");
            }
        }
    }
}
