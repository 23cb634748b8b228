/*
 * Implements a message consumer that hands its receive work to one of two shadow objects. A
 * synchronous shadow is built and initialised in the constructor. An asynchronous one is built the
 * first time a non-null listener is set. currentShadow always names the active shadow, and Close,
 * Receive, Start, Stop and Hobj all act on it. Poison-message handling is created on first use
 * from the active shadow's handle and subscription queue. Two static helpers turn a failed NMQI
 * completion/reason pair into an XMSException, and delete a durable subscription through a
 * resume-subscribe followed by two closes.
 */
using System;
using System.Text;
using System.Collections;

using IBM.WMQ;
using IBM.WMQ.Nmqi;

using IBM.XMS;
using IBM.XMS.Provider;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ
{
    public class WmqMessageConsumer : WmqPropertyContext, ProviderMessageConsumer
    {

        /// <summary>
        /// Built on the first non-null listener assignment and reused for every later switch to
        /// asynchronous delivery.
        /// </summary>
        private WmqAsyncConsumerShadow asyncShadow;
        /// <summary>
        /// The shadow that every forwarded call reaches; swapped only by the MessageListener
        /// setter.
        /// </summary>
        private WmqConsumerShadow currentShadow;

        private WmqDestination destination;
       
        private bool nolocal;

        private string selector;

        private WmqSession session;

        private string subscriptionName;

        private WmqSyncConsumerShadow syncShadow;

        /// <summary>
        /// Created once on first need and never replaced, so it keeps the Hobj and subscription
        /// queue of whichever shadow was current at that moment.
        /// </summary>
        private WmqPoison poison;

        private static readonly TraceComponent tc = Tr.Register(typeof(WmqMessageConsumer),
                                                                    "WMQClient",
                                                                    "IBM.XMS.NLS.CWSMQMessages");

        /// <summary>
        /// Used when no subscription name is given, so subscriptionName stays null for both
        /// shadows. The NP High check runs before any shadow exists, so a rejected queue fails
        /// before anything is initialised.
        /// </summary>
        public WmqMessageConsumer(WmqDestination destination, WmqSession session,
                string selector, bool nolocal, XmsPropertyContext xmsProps) : base(xmsProps)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WmqMessageConsumer()");
            this.destination = destination;
            this.session = session;
            this.selector = selector;
            this.nolocal = nolocal;

            CheckDestinationValidForNPHigh();

            syncShadow = new WmqSyncConsumerShadow(this, session, destination, selector,
                                                 nolocal, subscriptionName);

            currentShadow = syncShadow;   // we are always starting off synchronous rather than asynchronous
            currentShadow.Initialize();

            if (tc.EntryEnabled) Tr.Exit(tc, "WmqMessageConsumer()");
        }

        /// <summary>
        /// Takes a subscription name for the shadows; unlike the other constructor it skips the NP
        /// High queue check.
        /// </summary>
        public WmqMessageConsumer(WmqDestination topic, WmqSession session,
                 String subscriptionName, String selector, bool nolocal, XmsPropertyContext xmsProps)
            : base(xmsProps)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WmqMessageConsumer()");
            destination = topic;
            this.session = session;
            this.selector = selector;
            this.nolocal = nolocal;
            this.subscriptionName = subscriptionName;

            syncShadow = new WmqSyncConsumerShadow(this, session, destination, selector,

 nolocal, subscriptionName);

            currentShadow = syncShadow;   // we are always starting off synchronous rather than asynchronous
            currentShadow.Initialize();

            if (tc.EntryEnabled) Tr.Exit(tc, "WmqMessageConsumer()");
        }

        /// <summary>
        /// JMS allows NP Unresponsive messages to be published to a QUEUE, but
        /// XMS doesn't.  We only allow NP High.  Check for this.  If these is no
        /// appropriate connection handle, it is ok to wait until we actually 
        /// try to read/send to the queue before doing it fully right.
        /// </summary>
        private void CheckDestinationValidForNPHigh()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CheckDestinationValidForNPHigh()");

            try
            {
                // Topics pass without any check.
                if (this.destination.IsQueue)
                {
                    int declaredDS = destination.GetIntProperty("deliveryMode");
                    // Only a declared deliveryMode of 3 leads to the class check; any other value
                    // passes.
                    if (declaredDS == 3)
                    {
                        if (!WmqXmsUtils.IsNPMClassHigh(this.session, destination))
                        {
                            throw (XMSException)XMSErrUtils.NewException(typeof(InvalidDestinationException), "XMSWMQ2010", new object[] { destination.Name });
                        }
                    }
                }
            }
            finally
            {
                // Runs in finally so the exit trace is written even when the exception above is
                // thrown.
                if (tc.EntryEnabled) Tr.Exit(tc, "CheckDestinationValidForNPHigh()");
            }
        }

        public void Close()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Close()");
            currentShadow.Close();
            if (tc.EntryEnabled) Tr.Exit(tc, "Close()");
        }

        internal Hobj Hobj
        {
            get
            {
                // Entry and exit are traced back to back; the handle is read after both.
                if (tc.EntryEnabled) Tr.Entry(tc, "Hobj_get");
                
                if (tc.EntryEnabled) Tr.Exit(tc, "Hobj_get");
                // The value follows currentShadow, so it can change after a listener is set or
                // cleared.
                return currentShadow.hobj;
            }
        }

        private void InitialisePoison()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "InitialisePoison()");

            // A null check makes this idempotent, so HandlePoisonMessage and
            // ShouldMessageBeRequeued can both call it on every message.
            if (poison == null)
            {
                string subscriptionQueue = currentShadow.GetSubscriptionQueue();
                poison = new WmqPoison(session, destination, Hobj, subscriptionQueue);
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "InitialisePoison()");
        }

        public void HandlePoisonMessage(ProviderMessage message)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "HandlePoisonMessage(ProviderMessage)");
            
            InitialisePoison();
            poison.HandlePoisonMessage(message);
            
            if (tc.EntryEnabled) Tr.Exit(tc, "HandlePoisonMessage(ProviderMessage)");
        }

        public bool ShouldMessageBeRequeued(int attempts, ProviderMessage message)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ShouldMessageBeRequeued(int, ProviderMessage)");

            InitialisePoison();
            bool result = poison.ShouldMessageBeRequeued(attempts, message);
            // The count is written after the decision, so the decision sees the old attempts
            // value. For example, attempts 2 is judged first, then the property becomes 3.
            message.SetIntProperty("JMSXDeliveryCount", attempts + 1);

            if (tc.EntryEnabled) Tr.Exit(tc, "ShouldMessageBeRequeued(int, ProviderMessage)");
            return result;
        }

        public ProviderMessage Receive(long timeOut)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Receive(long)");
            if (tc.DebugEnabled) Tr.Debug(tc, "TimeIntervel = " + timeOut);

            // With a listener set this goes to the asynchronous shadow rather than the synchronous
            // one.
            ProviderMessage msg = currentShadow.Receive(timeOut);

            if (tc.EntryEnabled) Tr.Exit(tc, "Receive(long)");
            return msg;
        }

        public ProviderMessageListener MessageListener
        {
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "MessageListener.set()");
                // Any non-null listener moves delivery to the asynchronous shadow; null moves it
                // back to the synchronous shadow.
                if (value != null)
                {
                    // we want to go asynchronous...
                    if (asyncShadow == null)
                    {
                        asyncShadow = new WmqAsyncConsumerShadow(this, session, destination, selector,
                                                nolocal, subscriptionName);
                    }
                    // The new shadow is initialised from the outgoing one before currentShadow is
                    // switched, so it can take over from the shadow still in use.
                    asyncShadow.Initialize(currentShadow);
                    currentShadow = asyncShadow;
                    // The listener is attached only after the switch, so it reaches the
                    // asynchronous shadow.
                    currentShadow.MessageListener = value;
                }
                else
                {
                    // Here the listener is cleared on the outgoing asynchronous shadow before the
                    // synchronous one takes over.
                    currentShadow.MessageListener = value;
                    if (syncShadow == null)
                    {
                        syncShadow = new WmqSyncConsumerShadow(this, session, destination, selector, nolocal,
                                                                subscriptionName);
                    }
                    syncShadow.Initialize(currentShadow);
                    currentShadow = syncShadow;
                }
                if (tc.EntryEnabled) Tr.Exit(tc, "MessageListener.set()");
            }
        }

        public void Start(bool deliverImmediately)
        {
            // deliverImmediately is only traced; the shadow gets just the running flag.
            if (tc.EntryEnabled) Tr.Entry(tc, "Start(Boolean)", deliverImmediately);

            // Only the active shadow's running state changes.
            currentShadow.SetRunning(true);

            if (tc.EntryEnabled) Tr.Exit(tc, "Start(Boolean)", deliverImmediately);
        }

        public void Stop()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Stop()");

            currentShadow.SetRunning(false);

            if (tc.EntryEnabled) Tr.Exit(tc, "Stop()");
        }

        public override String ToString()
        {
            StringBuilder result = new StringBuilder();

            // Fields are appended with no separators between them.
            result.Append("Instance = " + base.ToString());

            if (session == null)
            {
                result.Append("Parent Session = <null>");
            }
            else
            {
                result.Append("Parent Session = WmqSession" + '@' + session.GetHashCode());
            }

            result.Append("destination     = " + destination.ToURI());
            result.Append("Nolocal         = " + nolocal);
            result.Append("Selector        = " + selector);
            result.Append("SubcriptionName = " + subscriptionName);

            result.Append("AsyncShadow     = " + asyncShadow);
            result.Append("SyncShadow      = " + syncShadow);
            result.Append("CurrentShadow   = " + currentShadow);

            return result.ToString();
        }

        /// <summary>
        /// Returns silently when both reason and completion code are 0; otherwise it always throws.
        /// </summary>
        internal static void CheckNmqiCallSuccess(string messageid, String insert, string insertKey,
                    int completionCode, int reason, NmqiEnvironment environment, string probeid,
                    WmqCommonConnection commonConnection, Hconn hconn)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CheckNmqiCallSuccess()");
            try
            {
                if (reason != 0 || completionCode != 0)
                {
                    // The insert table is used only as data for the FFST record.
                    Hashtable messageInsertTable = new Hashtable();
                    messageInsertTable.Add("Messageid",  messageid);
                    messageInsertTable.Add(insertKey,     insert);
                    messageInsertTable.Add("Reason",     reason);
                    messageInsertTable.Add("Compcode",   completionCode);
                    messageInsertTable.Add("Hconn",      hconn);

                    // An FFST is written only for reason codes classed as impossible; the
                    // exception is thrown either way.
                    if (WmqReason.IsImpossibleReason(completionCode, reason))
                    {
                        FFDCFilter.WriteFFST("WmqMessageConsumer_CheckNmqiCallSuccess",
                                             probeid, null, new object[] { messageInsertTable });
                    }

                    MQException e = null;

                    // The environment's last exception, when present, is kept as the cause inside
                    // the MQException.
                    if (environment.LastException != null)
                    {
                        e = new MQException(completionCode, reason, environment.LastException);
                    }
                    else
                    {
                        e = new MQException(completionCode, reason);
                    }

                    // A broken connection first drives the connection's exception listener with
                    // XMSWMQ1107. The caller still gets its own messageid exception after that.
                    if (WmqReason.IsConnectionBroken(reason))
                    {
                        XMSException xe = (XMSException)XMSErrUtils.NewException(typeof(IllegalStateException),
                                            "XMSWMQ1107", null);
                        xe.LinkedException = e;
                        ((WmqConnection)commonConnection).DriveExceptionListener(xe, true);
                    }

                    // The single insert fills the caller's message text; the MQException is linked
                    // so the reason code is not lost.
                    XMSException xms = (XMSException)XMSErrUtils.NewException(typeof(IllegalStateException),
                                        messageid, new object[] { insert });
                    xms.LinkedException = e;
                    throw xms;
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "CheckNmqiCallSuccess()");
            }
        }

        /// <summary>
        /// Resumes an existing durable subscription by name and closes the returned subscription
        /// handle with remove, then releases the object handle. Each call is checked in turn, so
        /// the first failure throws and skips the later steps.
        /// </summary>
        public static void DeleteDurableSubscription(WmqConsumerOwner owner, string subscriptionName)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "DeleteDurableSubscription(WmqConsumerOwner, String)");
            
            NmqiMQ mqiMQ = owner.NmqiMQ;
            Hconn hconn = owner.Hconn;
            NmqiEnvironment environment = owner.NmqiEnvironment;
            
            MQSubscriptionDescriptor sd = environment.NewMQSD();
            sd.SubName.VSString = subscriptionName;
            
            LpiSD lpiSD = environment.NewSpiSD();
            // The subscription's destination is opened for shared input.
            lpiSD.DestOpenOptions = CMQC.MQOO_INPUT_SHARED;
            
            // Options are set only when the connection's clone-support property is 1; any other
            // value keeps the descriptor's default.
            int propertyInt = owner.GetConnection().GetIntProperty("XMSC_WMQ_CLONE_SUPPORT");
            
            if (propertyInt == 1)
            {
                lpiSD.Options = 16;
            }
            
            int cc, rc;
            
            Phobj phsub = environment.NewPhobj();
            Phobj phobj = environment.NewPhobj();
            // The object handle starts at 0 before the subscribe call.
            phobj.HOBJ = new HobjAdapter(0);
            // MQSO_RESUME requires the subscription to exist already; MQSO_ANY_USERID lets it be
            // resumed whatever user created it.
            sd.Options = CMQC.MQSO_RESUME | CMQC.MQSO_DURABLE | CMQC.MQSO_MANAGED | CMQC.MQSO_ANY_USERID;
            
            ((NmqiSP)mqiMQ).spiSubscribe(hconn, lpiSD, sd, phobj, phsub, out cc, out rc);
            CheckNmqiCallSuccess("XMSWMQ0025", subscriptionName,
                "XMSC_DESTINATION_NAME", cc, rc, environment, "XN00400D",
                owner.GetConnection(), hconn);
            
            // Closing the handle returned in phsub with MQCO_REMOVE_SUB is what deletes the
            // subscription; the close of phobj after it only releases that handle.
            mqiMQ.MQCLOSE(hconn, phsub, CMQC.MQCO_REMOVE_SUB, out cc, out rc);
            // A failed remove throws here, so phobj is not closed and the owner keeps its record.
            CheckNmqiCallSuccess("XMSWMQ0025", subscriptionName,
                "XMSC_DESTINATION_NAME", cc, rc, environment, "XN00400E",
                owner.GetConnection(), hconn);

            mqiMQ.MQCLOSE(hconn, phobj, CMQC.MQCO_NONE, out cc, out rc);
                       
            // This close uses message XMSWMQ2000, unlike the two checks before it.
            CheckNmqiCallSuccess("XMSWMQ2000", subscriptionName, 
                "XMSC_DESTINATION_NAME", cc, rc, environment, "XN00400F",
                owner.GetConnection(), hconn);
                

            // Reached only when all three MQ calls succeed, so the owner's record is dropped only
            // after the queue manager has removed the subscription.
            owner.RemoveSubscription(subscriptionName);

            if (tc.EntryEnabled) Tr.Exit(tc, "DeleteDurableSubscription(WmqConsumerOwner, String)");
        }
    }
}
