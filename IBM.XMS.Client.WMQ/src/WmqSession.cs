using System;
using System.Collections;
using System.Text;
using System.Threading;

using IBM.WMQ;
using IBM.WMQ.Nmqi;

using IBM.XMS;
using IBM.XMS.Admin.Objects;
using IBM.XMS.Provider;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ
{
    /// <summary>
    /// A session that owns its own connection handle, opened against the same queue manager as the
    /// parent connection. Puts, gets, commits and rollbacks run on that handle. Failures that mean
    /// the connection is broken are also raised on the connection's exception listener.
    /// </summary>
    public class WmqSession :
        WmqPropertyContext,
        WmqConsumerOwner,
        WmqCommonSession,
        ProviderSession
    {

        private static readonly TraceComponent tc = Tr.Register(typeof (WmqSession), "WMQClient", "IBM.XMS.NLS.CWSMQMessages");

        private AcknowledgeMode ackMode;
        private AsyncPutCounter asyncPutCounter;
        private WmqConnection connection;
        private bool didRecovAsyncPut;
        private NmqiEnvironment environment;
        private Hconn hconn;
        private byte[] connectionIdBytes;
        private StringBuilder connectionIdAsString;
        private WmqConsumerOwnerShadow helper;
        private bool inSyncpoint;
        private NmqiMQ mq;
        private String queueManagerName;


        #region Private private nested class AsyncPutCounter

        // AsyncPutCounter

        private class AsyncPutCounter // D220640.1
        {
            private static readonly TraceComponent tc = Tr.Register(typeof (WmqConnectionFactory), "XmsFactories", "IBM.XMS.NLS.CWSIAXMSMessages");

            private int counter;
            private int limit;
            private bool off;

            /// <summary>
            /// Reads the send check count from the session's own property context; the constructor
            /// passes the session in as that context.
            /// </summary>
            internal AsyncPutCounter(XmsPropertyContext propertyContext)
            {
                if (tc.EntryEnabled)
                {
                    Tr.Entry(tc, "AsyncPutCounter(XmsPropertyContext)_ctor()");
                }

                limit = propertyContext.GetIntProperty("XMSC_WMQ_SEND_CHECK_COUNT");
                // A check count of 0 turns the counter off, so IncrementAndCheckLimit always
                // returns false and puts are never counted. That is also why Close never sees a
                // nonzero count in this mode.
                off = (0 == limit);

                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "AsyncPutCounter(XmsPropertyContext)_ctor()");
                }
            }


            /// <summary>
            /// Close reads the counter under this lock, but IncrementAndCheckLimit does not take
            /// it. The lock therefore does not order reads against increments.
            /// </summary>
            public int GetCounter()
            {
                lock(this)
                {
                    return counter; 
                }
            }

            // Returns true if the counter limit is reached
            internal bool IncrementAndCheckLimit()
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "IncrementAndCheckLimit()");

                if (off)
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "IncrementAndCheckLimit()");

                    return false; // never hit this limit since it is turned off
                }

                // Hopefully fast and thread safe
                Interlocked.Increment(ref counter);
                // Only the running count is reset here; the limit is read once in the constructor.
                // With a limit of 3 the calls return false, false, true, false, false, true, so
                // the status is checked on every third put. The increment is atomic, but the
                // compare and the reset to zero are separate steps from it, so two threads racing
                // at the limit can both observe or skip the wrap.
                if (counter == limit)
                {
                    counter = 0;
                }
                bool result = (0 == counter);

                if (tc.EntryEnabled) Tr.Exit(tc, "IncrementAndCheckLimit()");
                
                return result;
            }
        }

        #endregion


        /// <summary>
        /// Constructor
        /// </summary>
        public WmqSession(WmqConnection connection,
            AcknowledgeMode ackMode,
            XmsPropertyContext properties)
            : base(properties)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "WmqSession(WmqConnection, int, XmsPropertyContext)");
            }

           
            this.connection = connection;
            this.ackMode = ackMode;
            this.queueManagerName = connection.GetQueueManagerName();
            this.environment = connection.GetNmqiEnvironment;
            this.mq = connection.GetNmqiMq;
            // The counter reads XMSC_WMQ_SEND_CHECK_COUNT through this session's property context,
            // so the base properties must already be set at this point.
            this.asyncPutCounter = new AsyncPutCounter(this);

            int compcode;
            int reason;

            // Connect the session NmqiConnectOptions
            NmqiSP nmqiSP = (NmqiSP) this.mq;
            NmqiConnectOptions connOpts = connection.GetNmqiConnectOptions();
            MQConnectOptions mqconnOpts = connection.GetConnectOptions(true);
            Phconn phconn = this.environment.NewPhconn();
            Hconn hconn = connection.GetHconn();
            // Opens a separate handle for this session. The parent's hconn is passed in, and the
            // new handle comes back in phconn.
            nmqiSP.NmqiConnect(queueManagerName,
                               connOpts, mqconnOpts, 
                               hconn, phconn,
                               out compcode, out reason);
            // Get the returned connection identifier
            this.connectionIdBytes = mqconnOpts.ConnectionId;
            
            // Free any ssl config struct allocated during MQCONNECT
            if (mqconnOpts.SSLConfigPtr != System.IntPtr.Zero)
                System.Runtime.InteropServices.Marshal.FreeCoTaskMem(mqconnOpts.SSLConfigPtr);
            
            this.connectionIdAsString = new StringBuilder();
            BinToHex.Convert(connectionIdBytes, 0, 
                connectionIdBytes.Length, connectionIdAsString);

            // Reason 2267 with a warning is treated as a plain success. The session keeps the
            // handle and the handle is not disconnected.
            if (compcode == MQC.MQCC_WARNING
                && reason == 2267)
            {
                compcode = 0;
                reason = 0;
            }

            // Disconnect if the connect returned a warning
            if (compcode == MQC.MQCC_WARNING)
            {
                int discCompcode;
                int discReason;
                mq.MQDISC(phconn, out discCompcode, out discReason);
            }

            // The session is not usable after this point: hconn and helper are never assigned, and
            // the exception is thrown from the constructor.
            if (compcode != MQC.MQCC_OK)
            {
                // D196261

                // Hashtable containing trace data. Generated within if-check
                // for performance within the common-case, being when a full
                // trace is NOT taken.
                Hashtable ffstMqiData = new Hashtable();
                ffstMqiData.Add("Reason", reason);
                ffstMqiData.Add("Compcode", compcode);
                ffstMqiData.Add("Queuemanager", queueManagerName);
                ffstMqiData.Add("NmqiConnOpts", connOpts);
                ffstMqiData.Add("ConnOpts", mqconnOpts);
                ffstMqiData.Add("XMSC_INSERT_QUEUE_MANAGER", queueManagerName);
                ffstMqiData.Add("XMSC_WMQ_CONNECTION_MODE", GetSafeProperty("XMSC_WMQ_CONNECTION_MODE"));
                ffstMqiData.Add("XMSC_WMQ_HOST_NAME", GetSafeProperty("XMSC_WMQ_HOST_NAME"));

                if (WmqReason.IsImpossibleReason(compcode, reason))
                {
                    FFDCFilter.WriteFFST("WmqSession_ctor(WMQConnection,int,XmsPropertyContext)",
                        "XN008001", null, ffstMqiData);
                }

                MQException mqE = null;
                if (this.environment.LastException != null)
                {
                    mqE = new MQException(compcode, reason,
                                          this.environment.LastException);
                }
                else
                {
                    mqE = new MQException(compcode, reason);
                }

                // A broken connection is reported to the listener first. Then the connect failure
                // is thrown to the caller, so both receive an error.
                if (WmqReason.IsConnectionBroken(reason))
                {
                    XMSException xmsE = (XMSException)XMSErrUtils.NewException(
                        typeof(XMSException),
                        "XMSWMQ1107",
                        null, null, null);
                    xmsE.LinkedException = mqE;
                    connection.DriveExceptionListener(xmsE, true);
                }

                XMSException e = (XMSException) XMSErrUtils.NewException(
                        typeof(IllegalStateException),
                        "XMSWMQ0018",
                        new Object[] { queueManagerName,
                            GetSafeProperty("XMSC_WMQ_CONNECTION_MODE"),
                            GetSafeProperty("XMSC_WMQ_HOST_NAME") },
                        null, null);
                e.LinkedException = mqE;

                throw e;
            }

            // These are stored so that they can be used if a broken connection
            // action is taken during a method involved in the close()
            // processing.
            this.hconn = phconn.HConn;
            this.helper = new WmqConsumerOwnerShadow(this, queueManagerName);

            try
            {
                // Release client connect memory allocated during connect
                mqconnOpts.ClientConn = null;

            }
            catch (System.NullReferenceException)
            {
                // Swallow exception as it is discovered that MQCD is not allocated when
                // we are a router app, even though CD values are in connect options

            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "WmqSession(WmqConnection, int, XmsPropertyContext)");
            }
        }

        /**
         * Indicate that one more async consumer has been added.
         */
        public void AddAsyncConsumer()
        {
            // called from ConsumerServices
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "AddAsyncConsumer()");
            }// addAsyncConsumer()

            helper.AddAsyncConsumer();

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "AddAsyncConsumer()");
            }
        }

        /// <summary>
        /// Add an MQ queue to the session's MQI hobj/queue cache.
        /// 
        /// <p>The cache contains all queues open in INPUT mode.
        /// This means a physical open can be avoided.</p>
        /// 
        /// <p>Callers must follow the contract with the cache owner with
        /// respect to locking and informing the owner of the need for
        /// asynchronous consumers to be stopped</p>
        /// </summary>
        public void AddQueueToCache(Phobj phobj,
                String qmgrName,
                String queueName,
                String selector,
                int options)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "AddQueueToCache(Phobj, String, String, String, int)",
                    new Object[] { phobj, queueName, selector, options });
            }// addQueueToCache()

            helper.AddQueueToCache(phobj, qmgrName, queueName, selector, options);

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "AddQueueToCache(Phobj, String, String, String, int)",
                    new Object[] { phobj, queueName, selector, options });
            }
        }


        // Helper method to handle async put and tx recovery checking without destroying the
        // reason and compcode to be used 
        private void CallMQSTAT(int reason, int compcode)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CallMQSTAT(int, int)");

            MQAsyncStatus status  = environment.NewMQSTS();

            // The async consumer service is suspended around MQSTAT, which issues a call on the
            // same hconn. It is resumed before any exception is raised.
            SuspendAsyncService();

            // Check the status of the async put calls.
            mq.MQSTAT(hconn, MQC.MQSTAT_TYPE_ASYNC_ERROR, status, out compcode, out reason);

            ResumeAsyncService();

            try
            {
                // Check the completion status from the call.
                if (reason != MQC.MQRC_NONE)
                {
                    // Collate trace data in a Hashtable that will
                    // be passed to FFDC filter in the event an FFDC should
                    // be written.
                    Hashtable ffstMqiData = new Hashtable();
                    ffstMqiData.Add("Reason", reason);
                    ffstMqiData.Add("Compcode", compcode);
                    ffstMqiData.Add("Queuemanager", queueManagerName);
                    ffstMqiData.Add("Hconn", hconn);

                    if (WmqReason.IsImpossibleReason(compcode, reason))
                    {
                        FFDCFilter.WriteFFST("CallMQSTAT()",
                            "XN008006", null, ffstMqiData);
                    }

                    MQException mqE = null;

                    if (environment.LastException != null)
                    {
                        mqE = new MQException(compcode, reason,
                                              environment.LastException);
                    }
                    else
                    {
                        mqE = new MQException(compcode, reason);
                    }

                    if (WmqReason.IsConnectionBroken(reason))
                    {
                        XMSException xmsE = (XMSException)XMSErrUtils.NewException(
                            typeof(XMSException),
                            "XMSWMQ1107",
                            null, null, null);
                        xmsE.LinkedException = mqE;
                        connection.DriveExceptionListener(xmsE, true);
                    }

                    // WMQ Failure generating XMSException
                    XMSException xmse = (XMSException)XMSErrUtils.NewException(
                        typeof(IllegalStateException),
                        "XMSCMQ0002",
                        new Object[] { "MQSTAT" },
                        null, null);
                    xmse.LinkedException = mqE;

                    throw xmse;
                }
                else if ((status.Reason != MQC.MQRC_NONE) ||
                         (status.PutFailureCount != 0) ||
                         (status.PutWarningCount != 0))
                {
                    // Construct a message
                    // that will indicate some async put problem was met.
                    StringBuilder msgBuilder = new StringBuilder();
                    msgBuilder.Append("XMSWMQ0002");
                    msgBuilder.Append(":");
                    msgBuilder.Append(tc.NLSHelper.FormatResString("XMSWMQ0002",
                    new Object[] {
                        status.CompCode,
                        status.Reason,
                        status.ObjectName,
                        status.ResolvedObjectName,
                        status.ObjectType,
                        status.ObjectQMgrName,
                        status.ResolvedObjectQMgrName,
                        status.PutFailureCount,
                        status.PutSuccessCount,
                        status.PutWarningCount
                    }));

                    MQException mqE = null;
                    if (environment.LastException != null)
                    {
                        mqE = new MQException(status.CompCode,
                                              status.Reason,
                                              environment.LastException);
                    }
                    else
                    {
                        mqE = new MQException(status.CompCode, status.Reason);
                    }

                    XMSException xmsE = (XMSException)XMSErrUtils.NewException(
                        typeof(IllegalStateException),
            "XMSWMQ0028", null, null, null);
                    xmsE.LinkedException = mqE;

                    throw xmsE;
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "CallMQSTAT(int, int)");
            }

        }

        /// <summary>
        /// Create a new full durable subscription name.
        /// </summary>
        internal static String CreateFullSubscriptionName(String clientid,
            String subscriptionName,
            String resolvedQMName,
            String streamName)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "CreateFullSubscriptionName(String,String,String,String)");
            }

            if (tc.EntryEnabled)
            {
                Tr.Debug(tc, "  clientId = " + clientid //$NON-NLS-2$
                                    + ", SubscriptionName = " + subscriptionName //$NON-NLS-2$
                                    + ", ResolvedQMName = " + resolvedQMName //$NON-NLS-2$
                                    + ", StreamName = " + streamName); //$NON-NLS-2$
            }

            StringBuilder fullSubscriptionNameBuf = new StringBuilder();

            fullSubscriptionNameBuf.Append("XMS:"); //$NON-NLS-1$
            fullSubscriptionNameBuf.Append(StringOperations.EscapeString(resolvedQMName));
            fullSubscriptionNameBuf.Append(":"); //$NON-NLS-1$
            fullSubscriptionNameBuf.Append(StringOperations.EscapeString(clientid));
            fullSubscriptionNameBuf.Append(":"); //$NON-NLS-1$
            fullSubscriptionNameBuf.Append(StringOperations.EscapeString(subscriptionName));

            // D213758 Start

            // Only the non-default stream name is appended.
            if (!streamName.Equals("SYSTEM.BROKER.DEFAULT.STREAM")) // D213758
            {
                fullSubscriptionNameBuf.Append(StringOperations.EscapeString(streamName));
            }

            // D213758 End

            String result = fullSubscriptionNameBuf.ToString();

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc,
                    "CreateFullSubscriptionName(String,String,String,String)");
            }

            return result;
        }

        /// <summary>
        /// Call MQSTAT to check the async put status, reporting any error
        /// to the exception listener instead of throwing it.
        /// </summary>
        private void CallMQSTATQuietly(int reason,
            int compcode,
            Operation operation,
            bool invokeExceptionListener)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc,
                    "CallMQSTATQuietly(int, int, Operation, Boolean)");
            }// callMQSTATQuietly()

            try
            {
                CallMQSTAT(reason, compcode);
            }
            catch (XMSException e) // D196740
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exception(tc, e);
                }

                if (invokeExceptionListener)
                {
                    try
                    {
                        connection.DriveExceptionListener(e,
                            WmqReason.IsConnectionBroken(reason));
                    }
                    catch (XMSException e2)// D196740
                    {
                        if (tc.EntryEnabled)
                        {
                            Tr.Exception(tc, e2);
                        }

                        // Instrument that we hit some unlikly exception while
                        // driving the exception listener. We ignore this for now,
                        // but we would like to instrument it nevertheless since
                        // its existance may indicate multiple problems.
                        Hashtable ffstData = new Hashtable();
                        ffstData.Add("Operation : ", operation.ToString());
                        ffstData.Add("XMSException1", e);
                        ffstData.Add("XMSException2", e2);

                        FFDCFilter.WriteFFST(this.ToString(),
                            "XN008007", null, ffstData);

                    }
                }
            }// catch(XMSException)

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc,
                    "CallMQSTATQuietly(int, int, Operation, Boolean)");
            }
        }

        /// <summary>
        /// <para>Implementation of WmqSession.close()<br />
        /// As part of closing the session, pending async put's are checked
        /// for and the session is disconnected from the queue manager.
        /// The checking for async puts only occurs if the session is not
        /// transacted, since transacted sessions check the status of all
        /// async put's when the transaction is committed</para>
        /// </summary>
        public void Close()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "Close(Boolean)");
            }


            try // D197581
            {
                int compCode = MQC.MQCC_OK;
                int reasonCode = MQC.MQRC_NONE;

                // Check the status of any async put's done if the session is
                // not transacted and the AsyncPutCounter has counted any puts.
                if (ackMode != AcknowledgeMode.Transacted && asyncPutCounter.GetCounter() > 0)
                {
                    CallMQSTATQuietly(reasonCode, compCode, Operation.NONE, true);
                }
                // Disconnect the session rom the queue manager
                Phconn phconn = new Phconn(environment);
                phconn.HConn = hconn;

                mq.MQDISC(phconn, out compCode, out reasonCode);

                // The exception built below is never thrown, so a failed disconnect only writes an
                // FFDC and notifies the listener when the connection is broken. Close always
                // returns normally unless something it calls throws.
                if (reasonCode != MQC.MQRC_NONE)
                {
                    // If the reason is NOT expected then put out an FFDC as it
                    // may indicate some unhandled error condition
                    Hashtable ffstMqiData = new Hashtable();
                    ffstMqiData.Add("Reason", reasonCode);
                    ffstMqiData.Add("Compcode", compCode);
                    ffstMqiData.Add("Queuemanager", queueManagerName);
                    ffstMqiData.Add("Hconn", hconn); // D212608
                    ffstMqiData.Add("XMSC_INSERT_QUEUE_MANAGER", queueManagerName);
                    ffstMqiData.Add("XMSC_WMQ_CONNECTION_MODE", GetSafeProperty("XMSC_WMQ_CONNECTION_MODE"));
                    ffstMqiData.Add("XMSC_WMQ_HOST_NAME", GetSafeProperty("XMSC_WMQ_HOST_NAME"));

                    if (WmqReason.IsImpossibleReason(compCode, reasonCode))
                    {
                        // The argument order differs from the other WriteFFST calls in this class;
                        // the probe id is in the third position.
                        FFDCFilter.WriteFFST(this.ToString() + "::Close()",
                            null,
                            "XN008003", ffstMqiData); // D196740
                    }

                    MQException mqE = null;

                    if (environment.LastException != null)
                    {
                        mqE = new MQException(compCode, reasonCode, environment.LastException);
                    }
                    else
                    {
                        mqE = new MQException(compCode, reasonCode);

                    }

                    if (WmqReason.IsConnectionBroken(reasonCode))
                    {
                        XMSException xmsE = (XMSException)XMSErrUtils.NewException(
                            typeof(XMSException),
                            "XMSWMQ1107",
                            null, null, null);
                        xmsE.LinkedException = mqE;
                        connection.DriveExceptionListener(xmsE, true);
                    }

                    XMSException e = (XMSException)XMSErrUtils.NewException(
                        typeof(IllegalStateException),
                        "XMSWMQ0019",
                        new Object[] {
                            queueManagerName,
                            GetSafeProperty("XMSC_WMQ_CONNECTION_MODE"),
                            GetSafeProperty("XMSC_WMQ_HOST_NAME")
                        },
                        null, null);
                    e.LinkedException = mqE;
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "Close(Boolean)");
                }
            }
        }

        /// <summary>
        /// Commit the session
        /// </summary>
        public void Commit(Boolean fromOnMessage)
        {
            // This method calls Syncpoint to do the
            // commit passing in the value "true" to commit.

            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "Commit()");
            }

            Syncpoint(true, fromOnMessage);

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "Commit()");
            }
        }

        // Provider ProviderSession methods


        /// <summary>
        /// Create a ProviderQueueBrowser for the given ProviderDestination.
        /// </summary>
        public ProviderQueueBrowser CreateBrowser(ProviderDestination destination,
            String selector,
            XmsPropertyContext propertyContext)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc,
                   "CreateBrowser(ProviderDestination , String, XmsPropertyContext)");
            }

            WmqQueueBrowser browser =
                 new WmqQueueBrowser(this,
                                         destination,
                                         selector,
                                         propertyContext);

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc,
                  "CreateBrowser(ProviderDestination , String, XmsPropertyContext)");
            }
            return browser;
        }

        /// <summary>
        /// Create a message consumer
        /// </summary>
        public ProviderMessageConsumer CreateConsumer(ProviderDestination destination,
            String selector,
            Boolean nolocal,
            XmsPropertyContext propertyContext)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc,
                    "CreateConsumer(ProviderDestination, String , Boolean, XmsPropertyContext)");
            }

            ProviderMessageConsumer consumer = new WmqMessageConsumer(
                (WmqDestination)destination,
                this,
                selector,
                nolocal,
                propertyContext);

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc,
                       "CreateConsumer(ProviderDestination, String , Boolean, XmsPropertyContext)");
            }

            return consumer;
        }

        /// <summary>
        /// Creat a durable message consumer
        /// </summary>
        public ProviderMessageConsumer CreateDurableSubscriber(ProviderDestination destination,
                                                              String subscriptionName,
                                                              String selector,
                                                              Boolean nolocal,
                                                              XmsPropertyContext propertyContext)
        {

            if (tc.EntryEnabled)
            {
                Tr.Entry(tc,
                    "CreateDurableSubscriber(ProviderDestination,String,String,Boolean,XmsPropertyContext)");
            }

            // A null or empty name is rejected before the full name is built, because
            // CreateFullSubscriptionName would otherwise escape an empty part.
            if (subscriptionName == null || subscriptionName.Length == 0)
            {
                throw XMSErrUtils.NewException(typeof(InvalidDestinationException),
                        "SUBSCRIPTION_NAME_INVALID_CWSMQ0072", null, null, null, tc, null);
                        
            }

            String fullSubscriptionName = this.CreateFullSubscriptionName(subscriptionName);

            ProviderMessageConsumer consumer =
                new WmqMessageConsumer((WmqDestination)destination,
                                           this,
                                           fullSubscriptionName,
                                           selector,
                                           nolocal,
                                           propertyContext);
            if (tc.EntryEnabled)
            {
                Tr.Exit(tc,
                    "CreateDurableSubscriber(ProviderDestination,String,String,Boolean,XmsPropertyContext)");
            }

            return consumer;
        }

        /// <summary>
        /// Create a full durable subscription name.
        /// </summary>
        private String CreateFullSubscriptionName(String subscriptionName)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "CreateFullSubscriptionName(String)");
            }

            // The raw property is read here, so a missing client id is passed through to the name
            // builder as returned.
            String clientid = GetStringProperty("XMSC_CLIENT_ID"); // don't use the setter since it will validate the name

            // D216118.1 Start
            // Should use the 'resolved' queue manager that the queue manager attribute of the subscriber
            // interacts with. Given that it can be the cause of a rebind.
            String resolvedQMName = GetStringProperty("XMSC_WMQ_RESOLVED_QUEUE_MANAGER");
            // D216118.1 End

            String streamName = GetStringProperty("XMSC_WMQ_BROKER_PUBQ");

            String fullSubscriptionName = CreateFullSubscriptionName(
                clientid,
                subscriptionName,
                resolvedQMName,
                streamName);

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "CreateFullSubscriptionName(String)");
            }

            return fullSubscriptionName;
        }

        /// <summary>
        /// Create a message Id
        /// </summary>
        public String CreateMessageID()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "CreateMessageID()");
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "CreateMessageID()");
            }
            return null;
        }


        /// <summary>
        /// Create a message producer.
        /// </summary>
        public ProviderMessageProducer CreateProducer(ProviderDestination destination,
            XmsPropertyContext propertyContext)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc,
                    "CreateProducer(ProviderDestination,XmsPropertyContext)",
                    new Object[] { destination, propertyContext });
            }

            ProviderMessageProducer producer =
                new WmqMessageProducer(this,
                                           (WmqDestination)destination,
                                           propertyContext);

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc,
                    "CreateProducer(ProviderDestination,XmsPropertyContext)",
                    new Object[] { destination, propertyContext });
            }

            return producer;
        }

        public ProviderDestination CreateTemporaryDestination(int destType,
                                       XmsPropertyContext propertyContext)
        {

            if (tc.EntryEnabled)
            {
                Tr.Entry(tc,
                    "CreateTemporaryDestination(int,XmsPropertyContext)");
            }

            ProviderDestination dest = connection.CreateTemporaryDestination(
                destType,
                propertyContext);

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "CreateTemporaryDestination(int,XmsPropertyContext)");
            }

            return dest;
        }


        /// <summary>
        /// Delete a subscription
        /// </summary>
        public void DeleteDurableSubscriber(String subscriptionName)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "DeleteDurableSubscriber(String)");
            }

            // Unlike CreateDurableSubscriber, this path does not validate the name, so null or
            // empty values go straight into the name builder.
            String fullSubscriptionName = this.CreateFullSubscriptionName(subscriptionName);

            WmqMessageConsumer.DeleteDurableSubscription(this,
                                                    fullSubscriptionName);

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "DeleteDurableSubscriber(String)");
            }
        }

        /// <summary>
        /// Get the connection for this session.
        /// </summary>
        public WmqConnection GetConnection()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "GetConnection()");
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "GetConnection()");
            }

            return connection;
        }


        /// <summary>
        /// Get the destination URI as a String from a flat MQMD
        /// </summary>
        public String GetDestinationURI(byte[] flatMR)
        {
            // This always returns an empty string.
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "GetDestinationURI(byte[])", new Object[] { flatMR });
            }

            // WMQAlien, problem determing the destination QName

            String result = "";

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "GetDestinationURI(byte[])", new Object[] { flatMR });
            }
            return result;
        }

        /// <summary>
        /// Get a queue from the cache. If the queue exists in the cache then the
        /// returned value will be non-null.
        /// </summary>
        public Phobj GetQueueFromCache(String qmgrName,
            String queueName,
            String selector,
            int options)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "GetQueueFromCache(String, String , String , int )");
            }

            Phobj phobj = helper.GetQueueFromCache(qmgrName, queueName, selector, options);

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "GetQueueFromCache(String, String , String , int )");
            }

            return phobj;
        }

        /// <summary>
        /// Get a String property handling the possibility of its non-existance.
        /// </summary>
        private String GetSafeProperty(String name)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "GetSafeProperty(String)");
            }

            try
            {
                if (PropertyExists(name))
                {
                    String val = GetStringProperty(name);
                    if (tc.EntryEnabled)
                    {
                        Tr.Exit(tc, "GetSafeProperty(String)");
                    }
                    return val;
                }
            }
            catch (XMSException e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Exception(tc, e);
                }
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "GetSafeProperty(String)");
                }
                return null;
            }
            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "GetSafeProperty(String)");
            }
            return null;
        }

        /// <summary>
        /// Forward call to helper
        /// </summary>
        public Boolean IsAsyncRunning()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "IsAsyncRunning()");
            }
            Boolean result = helper.IsAsyncRunning();
            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "IsAsyncRunning()");
            }
            return result;
        }

        /// <summary>
        /// Forward call to helper
        /// </summary>
        public Boolean IsSubscriptionInUse(String subscriptionName)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "IsSubscriptionInUse(String)");
            }
            Boolean result = helper.IsSubscriptionInUse(subscriptionName);


            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "IsSubscriptionInUse(String)");
            }
            return result;
        }

        // D220640.1 Removed exception param because it was never used

        /// <summary>
        /// <para>Called to indicate that an operation has been performed.
        /// A syncpointed operation marks the session as in syncpoint.
        /// Non-syncpointed puts are counted, and when the counter limit is
        /// reached the status of the async puts is checked, with any error
        /// being passed to the exception listener.</para>
        /// </summary>
        public void OperationPerformed(Operation operation, 
            Boolean syncpoint)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc,
                    "OperationPerformed(Operation, Boolean)",
                    new Object[] { operation, syncpoint });
            }
            // A syncpointed operation marks the session so that a later Commit or Rollback acts on
            // it even when the session is not transacted. Only a syncpointed async put sets the
            // flag that makes Syncpoint check async puts.
            if (syncpoint)
            {
                inSyncpoint = true;

                if (Operation.ASYNCPUT == operation)
                {
                    didRecovAsyncPut = true;
                }
            }
            else if (operation.Equals(Operation.SYNCPUT) ||
                   operation.Equals(Operation.ASYNCPUT))
            {

                if (asyncPutCounter.IncrementAndCheckLimit()) // D220640.1
                {
                    int compCode = 0;
                    int reasonCode = 0;

                    // The arguments are passed in the opposite order to the parameters. Both are
                    // zero here, so nothing changes as a result.
                    CallMQSTATQuietly(compCode, reasonCode, operation, true);
                }
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc,
                       "OperationPerformed(Operation, Boolean)",
                       new Object[] { operation, syncpoint });
            }
        }


        /// <summary>
        /// Forward call to helper
        /// </summary>
        public void RemoveAsyncConsumer()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "RemoveAsyncConsumer()");
            }
            helper.RemoveAsyncConsumer();

            if (tc.EntryEnabled)
            { 
                Tr.Exit(tc, "RemoveAsyncConsumer()");
            }
        }

        /// <summary>
        /// Forward call to helper
        /// </summary>
        public Boolean RemoveQueueFromCache(Phobj phobj)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "RemoveQueueFromCache(Phobj)");
            }
            Boolean result = helper.RemoveQueueFromCache(phobj);

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "RemoveQueueFromCache(Phobj)");
            }
            return result;
        }

        /// <summary>
        /// Forward call to helper
        /// </summary>
        public void RemoveSubscription(String subscriptionName)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "RemoveSubscription(String)");
            }
            helper.RemoveSubscription(subscriptionName);

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "RemoveSubscription(String)");
            }
        }

        /// <summary>
        /// Forward call to helper
        /// </summary>
        public void ResumeAsyncService()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "ResumeAsyncService()");
            }
            helper.ResumeAsyncService();

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "ResumeAsyncService()");
            }
        }

        /// <summary>
        /// Rollback the session
        /// </summary>
        public void Rollback(Boolean fromOnMessage)
        {
            // This method calls the internal Syncpoint implementation
            // to do the rollback.

            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "Rollback()");
            }

            // Initiate a rollback of the units of work. Note that false is
            // passed to the Syncpoint method to indicate a rollback to be
            // done. fromOnMessage indicates whether the calling code is
            // the onMessage of an async consumer.
            Syncpoint(false, fromOnMessage);

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "Rollback()");
            }
        }

        /// <summary>
        /// Forward call to helper
        /// </summary>
        public void Start()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "Start()");
            }
            helper.Start();

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "Start()");
            }
        }

        /// <summary>
        /// Forward call to helper
        /// </summary>
        public void Stop()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "Stop()");
            }
            helper.Stop();

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "Stop()");
            }
        }

        /// <summary>
        /// Forward call to helper
        /// </summary>
        public void SuspendAsyncService()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "SuspendAsyncService()");
            }
            helper.SuspendAsyncService();

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "SuspendAsyncService()");
            }
        }

        /// <summary>
        /// <para>Internal implementation of syncpoint, that is called by
        /// the session during commit/rollback</para>
        /// </summary>
        private void Syncpoint(Boolean commit, 
            Boolean fromOnMessage)
        {
            // Boolean commit true => commit
            // Boolean commit false => rollback

            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "Syncpoint(Boolean)");
            }

            // Instantiate NmqiEmbed objects MQ error checking
            int compCode = MQC.MQCC_OK;
            int reasonCode = MQC.MQRC_NONE;
            XMSException xmse = null;

            try
            {
                // Only commit or back out if the session is in syncpoint
                // or is transacted. Otherwise the call is ignored.

                if (inSyncpoint || (AcknowledgeMode.Transacted == ackMode))
                {
                    // The flag is cleared before the MQ call, so a failed commit or backout still
                    // leaves the session marked as out of syncpoint.
                    inSyncpoint = false;

                    // Inside onMessage the async thread is the caller and must keep running.
                    // Suspending it there would block the callback that is issuing this call.
                    if (!fromOnMessage)
                    {
                        // If commit or rollback are issued during an async onMessage
                        // callback then the internal async thread SHOULD be running
                        // otherwise the SHOULD be suspended.
                        SuspendAsyncService();
                    }

                    if (commit)
                    {
                        mq.MQCMIT(hconn, out compCode, out reasonCode);
                        // Reason 2408 with a warning is treated as a successful commit.
                        if (compCode == MQC.MQCC_WARNING
                            && reasonCode == 2408)
                        {
                            compCode = MQC.MQCC_OK;
                            reasonCode = MQC.MQRC_NONE;
                        }

                    }
                    else
                    {
                        mq.MQBACK(hconn, out compCode, out reasonCode);
                    }
                    // The service is resumed before the result is examined, so it restarts even
                    // when the commit or backout failed.
                    if (!fromOnMessage)
                    {
                        ResumeAsyncService();
                    }

                    if (reasonCode != MQC.MQRC_NONE)
                    {
                        String callType = commit ? "MQCMIT" : "MQBACK";

                        // Prepare FFDC data for incase it is needed.
                        Hashtable ffstMqiData = new Hashtable();
                        ffstMqiData.Add("Reason", reasonCode);
                        ffstMqiData.Add("Compcode", compCode);
                        ffstMqiData.Add("Queuemanager", queueManagerName);
                        ffstMqiData.Add("Method", callType);
                        ffstMqiData.Add("Hconn", hconn);

                        if (WmqReason.IsImpossibleReason(compCode, reasonCode))
                        {
                            FFDCFilter.WriteFFST("Syncpoint(Boolean)",
                                "XN008005", null, ffstMqiData);
                        }

                        MQException mqE = null;

                        if (environment.LastException != null)
                        {
                            mqE = new MQException(compCode, reasonCode, environment.LastException);
                        }
                        else
                        {
                            mqE = new MQException(compCode, reasonCode);
                        }
                        if (WmqReason.IsConnectionBroken(reasonCode))
                        {
                            XMSException xmsE = (XMSException)XMSErrUtils.NewException(
                                typeof(XMSException),
                                "XMSWMQ1107",
                                null, null, null);
                            xmsE.LinkedException = mqE;
                            connection.DriveExceptionListener(xmsE, true);
                        }

                        xmse = (XMSException)XMSErrUtils.NewException(
                            typeof(IllegalStateException),
                            "XMSCMQ0002",
                            new Object[] { callType },
                            null, null);
                        xmse.LinkedException = mqE;

                        if (tc.DebugEnabled)
                        {
                            Tr.Exception(tc, xmse);
                        }

                    }
                } // if( (inSyncpoint || (AcknowledgeMode.Transacted == ackMode) )

                // Only transacted sessions that did a syncpointed async put check async put status
                // at this point.
                if (AcknowledgeMode.Transacted == ackMode
                    && didRecovAsyncPut)
                {

                    try
                    {
                        // Check for the async put status.
                        //
                        // (1) If we do not have an exception then the
                        // status is checked quietly.
                        //
                        // (2) If we DO already hold an exception then
                        // we call the normal CallMQSTAT and link any
                        // error it raises to the existing exception.

                        try // D196740
                        {
                            // With no prior error the check is quiet and does not drive the
                            // listener. With a prior error the normal call is made, so its
                            // exception can be chained below.
                            if (xmse == null)
                            {
                                CallMQSTATQuietly(reasonCode, compCode, Operation.NONE, false); // D196740
                            }
                            else
                            {
                                CallMQSTAT(reasonCode,compCode);
                            }
                        }
                        catch (XMSException cmqse)
                        {
                            if (tc.DebugEnabled)
                            {
                                Tr.Exception(tc, cmqse);
                            }

                            // If the prior exception exists and this is a
                            // commit, put the MQ exception just caught in as a
                            // linked exception of the prior exception.
                            if (xmse != null)
                            {
                                // On rollback the MQSTAT error is dropped, and the backout failure
                                // alone is thrown.
                                if (commit)
                                {
                                    xmse.LinkedException = cmqse;
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Accept that the async put's have been checked for
                        // if the commit or rollback succeeded.
                        if (reasonCode == MQC.MQRC_NONE)
                        {
                            didRecovAsyncPut = false;
                        }
                    }
                } // if (AcknowledgeMode.Transacted == ackMode)

                if (xmse != null)
                {
                    throw xmse;
                }
            } // finally
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "Syncpoint(Boolean)");
                }
            }

        } // syncpoint

        // Helper method for ConnFactory
        /// <summary>
        /// Forward call to helper
        /// </summary>
        public void DecrementCloseCounter()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "DecrementCloseCounter()");
            }
            helper.DecrementCloseCounter();

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "DecrementCloseCounter()");
            }
        }

        // Helper method for ConnFactory
        /// <summary>
        /// Forward call to helper
        /// </summary>
        public void IncrementCloseCounter()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "IncrementCloseCounter()");
            }
            helper.IncrementCloseCounter();

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "IncrementCloseCounter()");
            }
        }

        /// <summary>
        /// Returns the string representation of the WmqSession object.
        /// It may be useful as a debugging aid.
        /// </summary>
        /// <returns>
        /// a string representation of the WmqSession object.
        /// </returns>
        public override String ToString()
        {
            StringBuilder StrBuf = new StringBuilder();

            StrBuf.Append("Instance : " + base.ToString());

            if (connection == null)
            {
                StrBuf.Append("Parent Connection : <null>");
            }
            else
            {
                StrBuf.Append("Parent Connection :  " +
                    "Wmqconnection" + '@' + connection.GetHashCode()); //$NON-NLS-1$
            }

            StrBuf.Append("AcknowledgeMode : " +
                ackMode);

            StrBuf.Append("AsyncPutCounter : " +
                asyncPutCounter);

            StrBuf.Append("didRecovAsyncPut : " +
                didRecovAsyncPut);

            StrBuf.Append("helper : " +
                helper);

            StrBuf.Append("inSyncpoint : " +
                inSyncpoint);

            StrBuf.Append("QueueManagerName : " +
                queueManagerName);

            return StrBuf.ToString();
        } // toString


        /// <summary>
        /// Determines whether a given message was put on an MQMessage or not
        /// </summary>
        public Boolean IsMessageAlien(ProviderMessage message)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "IsMessageAlien(ProviderMessage)", new Object[] { message });
            }
            // Any message that is not an MQMessage is reported as alien.
            if (message is MQMessage)
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "IsMessageAlien(ProviderMessage)",
                        new Object[] { message });
                }
                return false;
            }
            else
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "IsMessageAlien(ProviderMessage)",
                        new Object[] { message });
                }
                return true;
            }
        }

        #region Property accessor methods

        public Boolean IsSessionInSyncPoint // SPI
        {
            get
            {
                if (tc.EntryEnabled)
                {
                    Tr.Entry(tc, "IsSessionInSyncPoint.get()");
                }

                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "IsSessionInSyncPoint.get()");
                }

                return inSyncpoint;
            }
        }

        // getter for constructor parameter
        public AcknowledgeMode AcknowledgeMode
        {
            get
            {
                if (tc.EntryEnabled)
                {
                    Tr.Entry(tc, "AcknowledgeMode.get()");
                }

                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "AcknowledgeMode.get()");
                }
                
                return ackMode;
            }
        }

        public byte[] ConnectionIdBytes // SPI
        {
            get
            {
                if (tc.EntryEnabled)
                {
                    Tr.Entry(tc, "ConnectionIdBytes.get()");
                }

                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "ConnectionIdBytes.get()");
                }
                
                return connectionIdBytes;
            }
        }


        public Hconn Hconn // SPI
        {
            get
            {
                if (tc.EntryEnabled)
                {
                    Tr.Entry(tc, "Hconn.get()");
                }

                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "Hconn.get()");
                }

                return hconn;
            }
        }

        public NmqiEnvironment NmqiEnvironment // SPI
        {
            get
            {
                if (tc.EntryEnabled)
                {
                    Tr.Entry(tc, "NmqiEnvironment.get()");
                }

                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "NmqiEnvironment.get()");
                }


                return environment;
            }
        }

        public NmqiMQ NmqiMQ // SPI
        {
            get
            {
                if (tc.EntryEnabled)
                {
                    Tr.Entry(tc, "NmqiMQ.get()");
                }

                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "NmqiMQ.get()");
                }

                return mq;
            }
        }

        public Boolean Transacted // SPI
        {
            get
            {
                if (tc.EntryEnabled)
                {
                    Tr.Entry(tc, "Transacted.get()");
                }
                Boolean result = (AcknowledgeMode.Transacted == ackMode);

                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "Transacted.get()");
                }
                return result;
            }

        }

        // Managed conn validity check
        public int CloseCounter  // D196204.1
        {
            get
            {
                if (tc.EntryEnabled)
                {
                    Tr.Entry(tc, "GetCloseCounter()");
                }
                // The value comes from the helper; IncrementCloseCounter and DecrementCloseCounter
                // change it.
                int result = helper.CloseCounter;

                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "GetCloseCounter()");
                }
                return result;
            }
        }

        // ClientWrapper validity check
        public Object HconnLock // D201986.1
        {
            get
            {
                if (tc.EntryEnabled)
                {
                    Tr.Entry(tc, "HconnLock_get");
                }

                Object result = helper.HconnLock;

                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "HconnLock_get");
                }
                return result;
            }
        }
        #endregion // Property accessor methods


    }// end class WmqSession
}// end namespace
