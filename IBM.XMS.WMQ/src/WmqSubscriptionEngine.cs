/*
 * Manages broker-based publish/subscribe subscriptions for a session by exchanging command
 * messages with the broker. Each operation builds an RFH1 or RFH2 command header (RegSub or
 * DeregSub) and puts it to the broker control queue named in the session's broker info, with
 * SYSTEM.JMS.REPORT.QUEUE as reply-to. Replies are read back from that queue by correlation id.
 * Opening puts a deferred DeregSub whose message id is kept for cancelling, registers, checks the
 * reply and on failure undoes only the steps its flags mark. Closing deregisters, clears or
 * deletes the subscriber queue and cancels the deferred message. The open methods reassign
 * session_, which every other method reads.
 */
using System;
using System.Text;
using IBM.XMS;
using IBM.XMS.Util;
using IBM.WMQ;

namespace IBM.XMS.WMQ
{
    /// <summary>
    /// Holds the session the commands run against and an optional cleanup handle. All broker
    /// traffic goes through the two SendBrokerMessageInternal overloads and GetBrokerReponse, so
    /// header layout, reply-to routing and the fail-if-quiescing handling are decided in one place
    /// for every public operation.
    /// </summary>
    internal class WmqSubscriptionEngine
    {
        /// <summary>
        /// Compared with the session's (or the passed) Fiq value; only on an exact match are the
        /// fail-if-quiescing flags added to queue opens, puts and gets. Any other value, including
        /// zero, leaves them off.
        /// </summary>
        private const int FiqEnabled = 1;
        /// <summary>
        /// Value of the connection's BrokerMessageSelection that turns on broker-side selection.
        /// Only then is a non-blank selector sent to the broker as sel="..." user data, and only
        /// then is MQPSFilter set on commands.
        /// </summary>
        private const int SelectorTypeBroker = 1;
        /// <summary>
        /// BrokerVersion value that selects an RFH1 command header; every other BrokerVersion value
        /// builds an RFH2 header instead, in every method that creates one.
        /// </summary>
        private const int Rfh1BrokerVersion = 0;
        /// <summary>
        /// Reply-to queue written into every broker command; GetBrokerReponse and
        /// CleanupUnconsumedMessages read replies from it, and CreateSessionName puts and removes
        /// its one-off message here.
        /// </summary>
        private const string ReportQueue = "SYSTEM.JMS.REPORT.QUEUE";
        /// <summary>
        /// Model queue opened when the subscriber queue name ends in "*", so that the queue manager
        /// creates a dynamic queue from it and fills in the generated name.
        /// </summary>
        private const string ModelQueue = "SYSTEM.JMS.MODEL.QUEUE";
        /// <summary>
        /// Queue name placed in the first durable RegSub for a non-shared subscriber; the broker's
        /// reply is compared with it to tell a new subscription from an existing one.
        /// </summary>
        private const string SubscriberQueueName = "SYSTEM.JMS.D.SUBSCRIBER.QUEUE";

        /// <summary>
        /// Read only by CloseSubscription, together with the session's IsClosed, to skip the
        /// deregister round trip when closing.
        /// </summary>
        private bool closed_ = false;
        /// <summary>
        /// Stays null until StartCleanup runs, so Close before StartCleanup does nothing.
        /// </summary>
        private WmqCleanupHandle cleanupHandle_ = null;
        /// <summary>
        /// The session every command is built for: it supplies the queue manager, broker info, Fiq,
        /// BrokerTimeout, the cached reply queue and the session name. Reassigned by
        /// OpenDurableSubscription and OpenSubscription.
        /// </summary>
        private WmqSession session_ = null;
        /// <summary>
        /// Every trace call in this class is guarded by EntryEnabled or DebugEnabled, so building
        /// trace strings and byte dumps costs nothing while tracing is off.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqSubscriptionEngine), "WMQClient", "IBM.XMS.NLS.CWSMQMessages");

        //constructor
        internal WmqSubscriptionEngine(WmqSession s)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ctor()");
            // Only stored; no queue is opened and no broker command is sent until one of the
            // subscription methods runs.
            session_ = s;
            
            if (tc.EntryEnabled) Tr.Exit(tc, "ctor()");
        }

        /// <summary>
        /// Closes the session subscription engine, releasing any resources it is using.
        /// </summary>
        public void Close()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Close()");
            // The null check lets Close run safely when StartCleanup was never called; the handle
            // is not cleared afterwards.
            if (cleanupHandle_ != null)
                cleanupHandle_.Close();
            if (tc.EntryEnabled) Tr.Exit(tc, "Close()");
        }

        internal void StartCleanup()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "StartCleanup()");
            // Needs the session's connection and resolved queue manager name, so it can only run
            // once the session has resolved which queue manager it is on.
            cleanupHandle_ = WmqCleanupHandle.CreateCleanUpHandle(session_.Connection, session_.ResolvedQmName);
            if (tc.EntryEnabled) Tr.Exit(tc, "StartCleanup()");
        }

        /// <summary>
        /// This Method will create a unique name that is used to identify all messages produced by this
        /// session.
        /// </summary>
        /// <returns>A unique name for use as a session identifier.</returns>
        internal byte[] CreateSessionName(WmqSession mqs)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CreateSessionName()");
            // Stays null if the put fails, but that path throws, so a normal return always carries
            // the message id of the put.
            byte[] sessionId = null;

            // The queue manager comes from the mqs argument, while the Fiq check below reads
            // session_, so both should refer to the same session.
            MQQueueManager qMgr = mqs.QueueManager;
            MQQueue queue = null;

            try
            {
                // Open the report queue to put the session generated message on
                queue = qMgr.AccessQueue(ReportQueue, CMQC.MQOO_OUTPUT | CMQC.MQOO_INPUT_SHARED | CMQC.MQOO_FAIL_IF_QUIESCING);
                
                // Create a message for the queue
                MQMessage msg = new MQMessage();
                // Default put options; only fail-if-quiescing may be added, so the queue manager
                // assigns a fresh message id on put.
                MQPutMessageOptions pmo = new MQPutMessageOptions();
            
                if (session_.Fiq == FiqEnabled)
                {
                    pmo.Options |= CMQC.MQPMO_FAIL_IF_QUIESCING;
                }

                // Generate a 'unique' string identifier
                msg.WriteString("sessGen");
                // MQ expiry is in tenths of a second, so the message expires almost at once if the
                // get below does not remove it first.
                msg.Expiry = 1;
                msg.Persistence = CMQC.MQPER_NOT_PERSISTENT;
                
                // Send the message to the queue and store the sessionId
                queue.Put(msg, pmo);
                // The queue manager fills in MessageId during the put, so this byte array is
                // unique per put and becomes the session name that durable commands send as
                // MQPSSubIdentity.
                sessionId = msg.MessageId;

                try
                {
                    // The same message object now carries the id just assigned, so the get matches
                    // and removes that message. MQRC_NO_MSG_AVAILABLE is tolerated because the
                    // short expiry may already have removed it; any other reason code goes on to
                    // the outer handler.
                    queue.Get(msg);
                }
                catch (MQException mqe)
                {
                    if (mqe.ReasonCode != MQC.MQRC_NO_MSG_AVAILABLE)
                        throw mqe;
                }

                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "CreateSessionName() : Session name as byte[] is as follow : (see below)");
                    Tr.Bytes(tc, sessionId);
                }
            }
            catch (MQException mqe)
            {
                if (tc.DebugEnabled)
                    Tr.Exception(tc, mqe);
                // Any MQ failure from opening, putting or getting is wrapped as an XMSException
                // CWSMQ0006 with this method's name, keeping the MQException as the linked cause.
                throw XMSErrUtil.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSMQ0006", new Object[2]{ mqe, "WmqSubscriptionEngine.CreateSessionName" }, mqe, null, null, null);
            }
            finally
            {
                // Close errors are only traced, so a failure to close cannot hide the session id
                // or replace the exception already being thrown.
                if (queue != null)
                {
                    try
                    {                        
                        queue.Close();
                    }
                    catch (MQException mqe)
                    {
                        if (tc.DebugEnabled)
                            Tr.Exception(tc, mqe);
                    }
                }

                if (tc.EntryEnabled) Tr.Exit(tc, "CreateSessionName()");
            }

            return sessionId;
        }

        /// <summary>
        /// Opens the subscriber queue for this session.
        /// </summary>
        /// <param name="mqs">The current session</param>
        /// <param name="sub">The subscription object</param>
        /// <param name="fiqBehaviour">The fiq behaviour for the object</param>
        /// <returns>
        /// A queue on which to receive messages for this subscription.
        /// </returns>
        private MQQueue OpenSubscriberQueue(WmqSession mqs, WmqSubscription sub, int fiqBehaviour)
        {
            // Declared outside the try so the finally can trace exit before the value is returned.
            MQQueue queue;

            try
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "OpenSubscriberQueue()");

                queue = null;
                // Always opened for input as the queue definition sets, for inquire and with all
                // context saved; fail-if-quiescing and browse are added below only when their
                // conditions hold.
                int options = CMQC.MQOO_INPUT_AS_Q_DEF | CMQC.MQOO_INQUIRE | CMQC.MQOO_SAVE_ALL_CONTEXT;
                // Durable subscriptions must use a queue starting with SYSTEM.JMS.D. and
                // non-durable ones SYSTEM.JMS.ND.; the check below enforces this for every name
                // except the defaults it writes itself.
                string expectedPrefix;

                // Has FIQ been enabled for this queue?
                if (fiqBehaviour == FiqEnabled)
                    options |= CMQC.MQOO_FAIL_IF_QUIESCING;

                // Has a selector been supplied on subscribe operation?
                if (sub.Selector != null && sub.Selector.Length > 0)
                    options |= CMQC.MQOO_BROWSE;

                // Ensure the correct prefix is being used
                if (sub.Durable)
                    expectedPrefix = "SYSTEM.JMS.D.";
                else
                    expectedPrefix = "SYSTEM.JMS.ND.";

                // Set the default queue name if not defined
                if (sub.QueueName.Trim().Equals("") && !sub.SharedQueue)
                {
                    // The default name has no "*", so it is opened by name through the last branch
                    // rather than through the model queue. A shared subscription with a blank name
                    // skips this default and fails the prefix check instead, because a blank name
                    // never starts with the prefix. QueueName must not be null here, since Trim is
                    // called on it.
                    if (sub.Durable)
                        sub.QueueName = "SYSTEM.JMS.D.///";
                    else
                        sub.QueueName = "SYSTEM.JMS.ND.///";
                }
                else if (!sub.QueueName.StartsWith(expectedPrefix))
                {
                    // Must be in error
                    XMSException xmse = (XMSException) XMSErrUtil.NewException(
                        typeof(XMSException),
                        "INVALID_SUBQ_PREFIX_CWSMQ0342",
                        new Object[2]{ sub.QueueName, expectedPrefix }, null, null, tc, null);
                    // Example: a durable subscription with QueueName "SYSTEM.JMS.ND.X" fails
                    // because the expected prefix is "SYSTEM.JMS.D.", and throws CWSMQ0342 naming
                    // both strings.
                    if (tc.DebugEnabled)
                        Tr.Exception(tc, xmse);
                    throw xmse;
                }

                try
                {
                    // Only a non-shared name ending in "*" is treated as a dynamic queue request;
                    // a shared name ending in "*" goes to the shared branch and is opened
                    // literally.
                    if (sub.QueueName.EndsWith("*") && !sub.SharedQueue)
                    {
                        // Open the queue using a model queue as we are creating a dynamic queue
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "OpenSubscriberQueue() : Opening new non-shared subscriber queue");
                        // The requested name is passed as the dynamic queue name, so the queue
                        // manager creates the queue from the model and replaces the trailing "*"
                        // with a generated suffix.
                        queue = mqs.QueueManager.AccessQueue(ModelQueue, options, null, sub.QueueName, null);
                        // QueueName is overwritten with the real, trimmed name so later broker
                        // commands name the queue that actually exists rather than the "*"
                        // pattern.
                        sub.QueueName = queue.Name.Trim();

                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "OpenSubscriberQueue() : (1) Using non-shared queue approach.");
                            Tr.Debug(tc, "OpenSubscriberQueue() : Model:  " + ModelQueue);
                            Tr.Debug(tc, "OpenSubscriberQueue() : Prefix: " + expectedPrefix);
                            Tr.Debug(tc, "OpenSubscriberQueue() : QName:  " + sub.QueueName);
                        }
                    }
                    else if (sub.SharedQueue)
                    {
                        // Open the queue using just its name as we have already created it and are planning
                        // to shared the queue for the durable subscription
                        queue = mqs.QueueManager.AccessQueue(sub.QueueName, options);
                        // Trimmed because queue names returned by MQ are blank-padded; later
                        // equality checks against broker replies rely on the trimmed form.
                        sub.QueueName = queue.Name.Trim();
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "OpenSubscriberQueue() : (2) Using shared queue approach.");
                            Tr.Debug(tc, "OpenSubscriberQueue() : Prefix: " + expectedPrefix);
                            Tr.Debug(tc, "OpenSubscriberQueue() : QName:  " + sub.QueueName);
                        }
                    }
                    else
                    {
                        // This must be reopening the subscriber queue for an existing durable subscription
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "OpenSubscriberQueue() : Must be re-opening a non-shared queue for an existing subscription");
                        // Opening by name fails with an MQException if the queue does not exist,
                        // which is then wrapped as CWSMQ0006 below.
                        queue = mqs.QueueManager.AccessQueue(sub.QueueName, options);
                        sub.QueueName = queue.Name.Trim();
                        
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "OpenSubscriberQueue() : (3) Using non-shared queue approach.");
                            Tr.Debug(tc, "OpenSubscriberQueue() : Prefix: " + expectedPrefix);
                            Tr.Debug(tc, "OpenSubscriberQueue() : QName:  " + sub.QueueName);
                        }
                    }
                }
                catch (MQException mqe)
                {
                    if (tc.DebugEnabled)
                        Tr.Exception(tc, mqe);
                    // Only MQ errors from opening are wrapped here; the prefix XMSException above
                    // is thrown before this try and passes out unchanged.
                    throw XMSErrUtil.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSMQ0006", new Object[2]{mqe, "WmqSubscriptionEngine.OpenSubscriberQueue"}, mqe, null, null, "XMS_WMQ_130");
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "OpenSubscriberQueue()");
            }

            // The returned queue is open; the caller stores it as the subscription's
            // SubscriberQueue and owns closing or deleting it.
            return queue;
        }

        /// <summary>
        /// Opens a durable subscription for messages on a specific destination.
        /// </summary>
        /// <param name="s">Session to open subscription on.</param>
        /// <param name="t">Destination for subscription.</param>
        /// <param name="selector">Selection criteria.</param>
        /// <param name="noLocal">if true, then no local messages are delivered.</param>
        /// <param name="sharedQueue">if true, then subscription is to a shared queue.</param>
        /// <param name="qName">Queue to subscribe on.</param>
        /// <param name="subName">Name of subscription.</param>
        /// <returns>Subscription object.</returns>
        internal WmqSubscription OpenDurableSubscription(WmqSession s, WmqDestination t,
            string selector, bool noLocal, bool sharedQueue, string qName, string subName)
        {
            // Runs the durable open in up to three broker exchanges: a deferred DeregSub, a RegSub
            // naming the fixed subscriber queue (non-shared only), and a RegSub naming the real
            // queue. Each later step sets the undo flags so the catch below knows what to reverse.
            if (tc.EntryEnabled) Tr.Entry(tc, "OpenDurableSubscription()");
        
            // Variables used to define how far to unwind the exception handler.
            bool cancelRegistration = false;
            // cancelDeferred, cancelRegistration and deleteSubQ are set just before each throw to
            // record how far the broker state has progressed, and the catch block at the end acts
            // on them.
            bool cancelDeferred = false;
            bool deleteSubQ = false;
            string clientId = null;
            byte[] pubOnReqCorrelId = null;
            byte[] deferredPubOnReqCorrelId = null;
            // Correlation id from the broker's final reply; it replaces the put-generated id on
            // the subscription once the reply is accepted.
            byte[] returnCorrelId = null;

            // Reassigning the shared field makes the private helpers, which read session_, work
            // against this call's session.
            session_ = s;

            // Create a subscription object... one that we assume is new and another which we expect to be the subscription.
            WmqSubscription subNew = new WmqSubscription(s, t);
            // Placeholder that is replaced by subNew, or by the result of the recursive call when
            // the subscription has to be recreated.
            WmqSubscription sub = new WmqSubscription(s, t);

            subNew.Selector = selector;
            subNew.NoLocal = noLocal;
            subNew.SharedQueue = sharedQueue;
            subNew.Durable = true;
            subNew.Topic = t.Name;
            // ClientID is read and escaped here before the null check below, so escaping must cope
            // with a null client id.
            string escapedClientId = subNew.EscapeString(s.Connection.ClientID);
            string escapedSelector = subNew.EscapeString(selector);

            subNew.ClientId = escapedClientId;
            subNew.QmgrName = session_.QueueManager.Name;
            subNew.QueueName = qName;
            // The subscriber queue is opened before any broker command, so a bad queue name or
            // prefix fails without any broker state to undo.
            subNew.SubscriberQueue = OpenSubscriberQueue(session_, subNew, session_.Fiq);
            subNew.SubName = subName;

            String requestedBrokerSubscriberData = "";
            String fqClientSubName = null;
            String brokerQueueName = null;
            String subDataFromBroker = null;
            String subTopicFromBroker = null; // for a durable subscription we need to check that the subscription we have opened on
            // is expected

            int options = 65536;
            // One put-options object is reused for the deferred put; it carries fail-if-quiescing
            // when enabled and a request for a new correlation id.
            MQPutMessageOptions pmo = new MQPutMessageOptions();

            MQMessage subMessage = new MQMessage();
            MQMessage xmsMessage = new MQMessage();

            // Holds whichever broker reply was read most recently: the first register's reply for
            // non-shared subscribers, then the final one.
            WmqBrokerMsg brokerResponse;

            try
            {
                // A durable subscription is keyed by client id, so a connection without one cannot
                // open it and gets CWSMQ0115.
                clientId = session_.Connection.ClientID;

                if (clientId == null)
                    throw (XMSException) XMSErrUtil.NewException(typeof (XMSException), "CLIENTID_NOTSET_CWSMQ0115", new Object[0], null, null, null, null);

                // Built from the trimmed queue manager name, the client id and the subscription
                // name, each escaped and joined with ":" after a "JMS:" prefix. It is used only
                // for tracing here; the commands take the full name from the subscription itself.
                fqClientSubName = "JMS:" +
                                  subNew.EscapeString((session_.QueueManager.Name != null) ? session_.QueueManager.Name.Trim() : null) + ":" +
                                  subNew.EscapeString(clientId) + ":" +
                                  subNew.EscapeString(subName);

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "OpenDurableSubscription() : FullSubscription Name = " + fqClientSubName);
                /*
                 * First around... build the selection criteria
                 */
                if (subNew.Selector != null && subNew.Selector.Length > 0)
                {
                    // Broker-side selection only changes the expected user data; when it is off,
                    // or there is no selector, the expected data stays "".
                    int brokerMsgSelection = session_.Connection.BrokerMessageSelection;

                    if (brokerMsgSelection == SelectorTypeBroker)
                    {
                        // Example: with broker-side selection on, a selector becomes sel="<escaped
                        // selector>", and this exact string is compared later with the
                        // MQPSSubUserData the broker returns.
                        requestedBrokerSubscriberData = "sel=\"" + escapedSelector + "\"";

                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "OpenDurableSubscription() : Requested BrokerSide selection : User testSubscription Data = " + requestedBrokerSubscriberData);
                    }
                }
                else
                {
                    requestedBrokerSubscriberData = "";

                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "OpenDurableSubscription() : User Subscription Data = " + requestedBrokerSubscriberData);
                }

                // First around of registering an interest is to send a deferred deregister message
                try
                {
                    // The type is set to request first and then to datagram before the put, so the
                    // deferred DeregSub goes out as a datagram that expects no reply.
                    subMessage.MessageType = CMQC.MQMT_REQUEST;
                    subMessage.Report = CMQC.MQRO_NONE;

                    if (session_.Fiq == FiqEnabled)
                    {
                        pmo.Options |= CMQC.MQPMO_FAIL_IF_QUIESCING;
                    }

                    // Ask for a new correlation id to identify the subscription
                    pmo.Options += CMQC.MQPMO_NEW_CORREL_ID;
                    subMessage.MessageType = CMQC.MQMT_DATAGRAM; // Now the message becomes not wanted for a reply

                    // Puts the DeregSub as a deferred message with a queue manager-generated
                    // correlation id. That id is returned and becomes the subscription's
                    // correlation id for the registers that follow.
                    pubOnReqCorrelId = SendBrokerMessageInternal("DeregSub", options, subNew, subMessage, pmo, true);
                    // The deferred message's id is kept so CancelDeferredMessage can withdraw it
                    // on failure or when the subscription is closed.
                    deferredPubOnReqCorrelId = subMessage.MessageId;

                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "OpenDurableSubscription() : Got correlId = '" + Encoding.UTF8.GetString(pubOnReqCorrelId));
                        Tr.Debug(tc, "OpenDurableSubscription() : Got messageId = '" + Encoding.UTF8.GetString(deferredPubOnReqCorrelId));
                    }
                }
                catch (Exception e)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "OpenDurableSubscription() : Exception caught setting deferred Msg in OpenDurableSubscriber");
                        Tr.Exception(tc, e);
                    }
                    // Nothing has reached the broker yet, so neither the deferred message nor a
                    // registration needs undoing.
                    cancelDeferred = false;
                    cancelRegistration = false;
                    
                    throw e;
                }
                
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "OpenDurableSubscription() : Attempting exclusive register subscriber");
                
                options = 360448;
                // Gives 360449 for the first register; for a non-shared subscriber OR-ing 32 below
                // makes it 360481.
                options++;

                // Setting both ids now lets the catch block cancel the deferred message or
                // deregister even if the open fails before they are set again.
                subNew.CorrelationId = pubOnReqCorrelId;
                subNew.DeferredMessageId = deferredPubOnReqCorrelId;

                // A fresh message is needed because the deferred put's message still carries that
                // put's ids; reusing the correlation id ties the register to the same
                // subscription.
                subMessage = new MQMessage();
                subMessage.CorrelationId = pubOnReqCorrelId;
                subMessage.MessageType = CMQC.MQMT_REQUEST;
                subMessage.Report = CMQC.MQRO_NONE;

                if (!subNew.SharedQueue)
                {
                    // The first register of a non-shared subscriber names the fixed
                    // SYSTEM.JMS.D.SUBSCRIBER.QUEUE rather than the queue just opened; the
                    // broker's answer then shows whether it already holds a queue for this name.
                    subNew.QueueName = SubscriberQueueName;
                    options |= 32;
                }
                
                // Exception thrown by SendBrokerMessageInternal on failure
                try
                {
                    // A shared subscriber sends only this register, and its reply is read after
                    // the non-shared block; a non-shared subscriber reads its reply just below.
                    SendBrokerMessageInternal("RegSub", options, subNew, subMessage, null, false);
                }
                catch (Exception e)
                {
                    // The deferred message is in place but no registration is known to exist, so
                    // only the deferred message is cancelled.
                    cancelDeferred = true;
                    cancelRegistration = false;
                    deleteSubQ = true;

                    throw e;
                }
                
                if (!subNew.SharedQueue)
                {
                    try
                    {
                        // Reads the reply to the first register; a failure here means the broker
                        // may have registered, so all three undo flags are set.
                        brokerResponse = GetBrokerReponse(subMessage, true);
                    }
                    catch (XMSException pge)
                    {
                        cancelDeferred = true;
                        cancelRegistration = true;
                        deleteSubQ = true;
                        throw pge;
                    }

                    // Int32.Parse throws if the reply lacks a numeric MQPSReason, which goes
                    // straight to the outer catch.
                    int ccMQJMS_PUBON = Int32.Parse(brokerResponse.Get("MQPSReason"));
                    string pubonText = brokerResponse.Get("MQPSReasonText");

                    // Besides MQRC_NONE, reason codes 3155 and 3156 are also accepted as a
                    // successful first register; any other code fails with CWSMQ0006 and only the
                    // deferred message is cancelled.
                    if (ccMQJMS_PUBON != CMQC.MQRC_NONE &&
                        ccMQJMS_PUBON != 3155 &&
                        ccMQJMS_PUBON != 3156)
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "OpenDurableSubscription() : Exclusive register failed rc = " + ccMQJMS_PUBON + ", reason text = " + pubonText);
                        
                        cancelDeferred = true;
                        cancelRegistration = false;
                        deleteSubQ = false;
                        MQException mqse;
                        mqse = new MQException(CMQC.MQCC_FAILED, ccMQJMS_PUBON);
                        if (tc.DebugEnabled)
                        {
                            Tr.Exception(tc, mqse);
                            Tr.Debug(tc, pubonText);
                        }

                        XMSException e = (XMSException) XMSErrUtil.NewException(typeof (XMSException), "EXCEPTION_RECEIVED_CWSMQ0006", new Object[2]{mqse, "WmqSubscriptionEngine.OpenDurableSubscription (#1)"}, mqse, null, null, null);
                        
                        if (tc.DebugEnabled)
                            Tr.Exception(tc, e);
                        
                        throw e;
                    }
                    
                    // Keep the queue name the broker is using
                    brokerQueueName = brokerResponse.Get("MQPSQName").Trim();

                    if (tc.DebugEnabled) Tr.Debug(tc, "OpenDurableSubscription() : Register succeeded to queue : " + brokerQueueName);
                    
                    // The registration is sent again, this time against the subscriber queue to be used
                    try
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "OpenDurableSubscription() : Attempting 2nd exclusive register subscriber");
                        // The second register uses 327680 with no shared bit, because this block
                        // only runs for non-shared subscribers.
                        options = 327680;
                        subMessage = new MQMessage();
                        // The same correlation id as the first register, so the broker treats the
                        // second register as the same subscriber.
                        subMessage.CorrelationId = pubOnReqCorrelId;
                        subMessage.MessageType = CMQC.MQMT_REQUEST;
                        subMessage.Report = CMQC.MQRO_NONE;

                        // If the broker answers with the fixed subscriber queue name, the
                        // subscription is new and receives on the dynamic queue opened before the
                        // first register. Otherwise that queue is closed and deleted, and the queue
                        // the broker already holds is opened, and its name replaces QueueName.
                        if (brokerQueueName.Equals(SubscriberQueueName))
                        {
                            // The queue opened earlier is kept, and its real name replaces the
                            // fixed name that the first register sent.
                            subNew.QueueName = subNew.SubscriberQueue.Name.Trim();

                            if (tc.DebugEnabled) Tr.Debug(tc, "OpenDurableSubscription() : Opened new dynamic queue : " + subNew.QueueName);
                        }
                        else
                        {
                            if (subNew.SubscriberQueue.IsOpen)
                            {
                                try
                                {
                                    // Only a queue requested with a trailing "*" was created from
                                    // the model queue, so only that one is deleted and purged; a
                                    // queue opened by name is just closed.
                                    if (qName.EndsWith("*"))
                                        subNew.SubscriberQueue.CloseOptions = CMQC.MQCO_DELETE_PURGE;
                                    subNew.SubscriberQueue.Close();
                                }
                                catch (MQException mqe)
                                {
                                    if (tc.DebugEnabled)
                                        Tr.Exception(tc, mqe);
                                }
                            }

                            // Use the queue the broker already holds for this subscription
                            subNew.QueueName = brokerQueueName;
                            // Reopening applies the prefix check again, so a broker queue name not
                            // starting with SYSTEM.JMS.D. throws CWSMQ0342 here.
                            subNew.SubscriberQueue = OpenSubscriberQueue(s, subNew, session_.Fiq);

                            if (tc.DebugEnabled) Tr.Debug(tc, "OpenDurableSubscription() : Subscriber receiving on queue : " + subNew.QueueName);
                        }
                        
                        // Exceptions will be returned by SendBrokerMessageInternal when send fails
                        try
                        {
                            // Second register, sent against the queue now chosen; its reply is
                            // read after this block as the final response.
                            SendBrokerMessageInternal("RegSub", options, subNew, subMessage, null, false);
                        }
                        catch (Exception e)
                        {
                            cancelDeferred = true;
                            cancelRegistration = false;
                            deleteSubQ = true;

                            throw e;
                        }
                    }
                    catch (XMSException xmse)
                    {
                        // Catches XMSExceptions from reopening the queue or from the send and sets
                        // the same flags, so both failures undo the deferred message and try to
                        // close the queue.
                        cancelDeferred = true;
                        cancelRegistration = false;
                        deleteSubQ = true;
                        throw xmse;
                    }
                } // End If it's not sharedSubQ

                // Now the subscription registration final response is acquired
                brokerResponse = GetBrokerReponse(subMessage, true);
                string responseCorrelID = brokerResponse.Get("MQPSCorrelId");

                if (responseCorrelID != null)
                {
                    // The reply carries the correlation id as hex text, which is converted back to
                    // bytes; if the field is absent, returnCorrelId stays null.
                    returnCorrelId = WMQXMSUtil.hexToBytes(responseCorrelID);
                }

                // Both the reason and the completion code are parsed with Int32.Parse, so a reply
                // missing either field throws and goes to the outer catch.
                int ccBrokerResponse = Int32.Parse(brokerResponse.Get("MQPSReason"));
                string textBrokerResponse = brokerResponse.Get("MQPSReasonText");

                switch (Int32.Parse(brokerResponse.Get("MQPSCompCode")))
                {
                    // The trace calls this a warning. Reason 3157 lets a non-shared subscriber
                    // carry on as if successful; for a shared subscriber it throws and cancels
                    // only the deferred message. Any other reason in this case cancels both the
                    // registration and the deferred message.
                    case 1:
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "OpenDurableSubscription() : Response to register is warning.  mqrc : " + ccBrokerResponse + ", reason text = " + textBrokerResponse);
                        cancelDeferred = true;
                        cancelRegistration = true;
                        deleteSubQ = true;
                        
                        if (ccBrokerResponse == 3157)
                        {
                            // A non-shared subscription carries on with this warning
                            if (!subNew.SharedQueue)
                                break;
                            cancelRegistration = false;
                            cancelDeferred = true;
                        }
                        else
                        {
                            cancelRegistration = true;
                            cancelDeferred = true;
                        }
                        
                        deleteSubQ = true;
                        MQException wmqe;
                        wmqe = new MQException(CMQC.MQCC_WARNING, ccBrokerResponse);
                        XMSException e = (XMSException) XMSErrUtil.NewException(typeof (XMSException), "EXCEPTION_RECEIVED_CWSMQ0006", new Object[2]{wmqe, "WmqSubscriptionEngine.OpenDurableSubscription (#2)"}, wmqe, null, null, null);
                        
                        if (tc.DebugEnabled)
                            Tr.Exception(tc, e);
                        
                        throw e;
                    }
                    // Failed completion: the registration is taken as not made, so only the
                    // deferred message is cancelled.
                    case 2:
                    {
                        cancelDeferred = true;
                        cancelRegistration = false;
                        deleteSubQ = false;
                        MQException wmqe;
                        wmqe = new MQException(CMQC.MQCC_FAILED, ccBrokerResponse);
                        XMSException e = (XMSException) XMSErrUtil.NewException(typeof (XMSException), "EXCEPTION_RECEIVED_CWSMQ0006", new Object[2]{wmqe, "WmqSubscriptionEngine.OpenDurableSubscription (#3)"}, wmqe, null, null, null);
                        
                        if (tc.DebugEnabled)
                            Tr.Exception(tc, e);
                        
                        throw e;
                    }
                    // The only completion code that lets the open continue without a warning.
                    case 0:
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "OpenDurableSubscription() : Got exclusive lock on subscriber");
                        break;
                    }
                    // Unrecognised completion codes are treated as failures that may have left a
                    // registration, so everything is undone and the error carries the XMS_WMQ_135
                    // identifier.
                    default:
                    {
                        cancelDeferred = true;
                        cancelRegistration = true;
                        deleteSubQ = true;
                        MQException wmqe;
                        wmqe = new MQException(CMQC.MQCC_FAILED, ccBrokerResponse);
                        XMSException e = (XMSException) XMSErrUtil.NewException(typeof (XMSException), "EXCEPTION_RECEIVED_CWSMQ0006", new Object[2]{wmqe, "WmqSubscriptionEngine.OpenDurableSubscription (#4)"}, wmqe, null, null, "XMS_WMQ_135");
                        
                        if (tc.DebugEnabled)
                            Tr.Exception(tc, e);
                        
                        throw e;
                    }
                }

                // The broker-supplied correlation id replaces the one from the deferred put; if
                // the reply had none, the subscription's correlation id becomes null.
                subNew.CorrelationId = returnCorrelId;
                sub = subNew;

                // MQPSSubName is only traced; the variable is reused below for the user data.
                subDataFromBroker = brokerResponse.Get("MQPSSubName");
                if (tc.DebugEnabled)
                {
                    if (subDataFromBroker == null)
                        Tr.Debug(tc, "OpenDurableSubscription() : Received a null subscriber name");
                    else
                        Tr.Debug(tc, "OpenDurableSubscription() : Got subscriber name : " + subDataFromBroker);
                    Tr.Debug(tc, "OpenDurableSubscription() : Expected SubName : " + subNew.SubName);
                }

                // Compared below with the trimmed local queue manager name; a null from the broker
                // counts as a mismatch.
                String qmgrFromBroker = brokerResponse.Get("MQPSQMgrName");
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "OpenDurableSubscription() : Got QMgr name : " + qmgrFromBroker);
                    Tr.Debug(tc, "OpenDurableSubscription() : Expected QMgr Name : " + subNew.QmgrName);
                }
                
                // The broker's queue name is trimmed before comparison, and a null name counts as
                // a mismatch.
                String queueFromBroker = brokerResponse.Get("MQPSQName");
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "OpenDurableSubscription() : Got Queue name : " + queueFromBroker);
                    Tr.Debug(tc, "OpenDurableSubscription() : Expected Queue Name : " + subNew.QueueName);
                }
                
                // A missing user data field becomes "", so a subscription registered without a
                // selector matches the expected "".
                subDataFromBroker = brokerResponse.Get("MQPSSubUserData");
                if (subDataFromBroker == null)
                    subDataFromBroker = "";
                
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "OpenDurableSubscription() : Got SubData : " + subDataFromBroker.Trim());
                    Tr.Debug(tc, "OpenDurableSubscription() : Expected SubData : " + requestedBrokerSubscriberData);
                }

                // Compared below with the destination name to detect a durable subscription that
                // now points at another topic.
                subTopicFromBroker = brokerResponse.Get("MQPSTopic");
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "OpenDurableSubscription() : Got Topic : " + subTopicFromBroker);
                    Tr.Debug(tc, "OpenDurableSubscription() : Expected Topic : " + t.Name);
                }

                // The broker's queue manager and queue names must exactly match the local queue
                // manager name and the resolved subscriber queue name. Any difference undoes
                // everything and throws CWSMQ0116.
                if (!session_.QueueManager.Name.Trim().Equals(qmgrFromBroker) || !subNew.QueueName.Equals(queueFromBroker != null ? queueFromBroker.Trim() : null))
                {
                    // Q or Qmgr Mismatch - return an exception - but first cleanup registered subscriber and deferred
                    cancelDeferred = true;
                    // Undoes registration, deferred message and queue state, then throws CWSMQ0116
                    // with the broker's queue and the requested queue name.
                    cancelRegistration = true;
                    deleteSubQ = true;
                    XMSException xmse = (XMSException) XMSErrUtil.NewException(typeof (XMSException), "DURSUB_INVALIDQ_CWSMQ0116", new Object[2]{queueFromBroker, qName}, null, null, null, null);
                    if (tc.DebugEnabled)
                        Tr.Exception(tc, xmse);
                    throw xmse;
                }
                
                // Example: an existing subscription registered with sel="a" reopened with no
                // selector expects "" but gets sel="a", so it is closed, unsubscribed and opened
                // again by a recursive call.
                if (!requestedBrokerSubscriberData.Equals(subDataFromBroker) || !t.Name.Equals(subTopicFromBroker))
                {
                    // Must need to recreate subscription
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "OpenDurableSubscription() : Subscription exists but requires updating");
                    try
                    {
                        // Order matters: deregister and cancel the deferred message first, then
                        // remove the durable subscription, then reopen, so the new registration
                        // starts from nothing.
                        CloseDurableSubscription(subNew);
                        DurableUnsubscribe(s, subName);
                        // The recursive call builds its own subscription and subscriber queue; its
                        // result is what this call returns, while the lines below still update
                        // subNew.
                        sub = OpenDurableSubscription(s, t, selector, noLocal, sharedQueue, qName, subName);
                    }
                    catch (Exception e)
                    {
                        cancelRegistration = true;
                        cancelDeferred = true;
                        deleteSubQ = true;
                        throw e;
                    }
                }
                else // Can use the subscription as requested
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "OpenDurableSubscription() : Subscription exists as requested");
                    sub = subNew;
                }

                // Need to ensure that the subscriber queue we mean to attach to is open
                if (subNew.SubscriberQueue == null)
                    subNew.SubscriberQueue = OpenSubscriberQueue(s, subNew, s.Fiq);

                // Restores the deferred message id so a later close can cancel the deferred
                // DeregSub placed at the start.
                subNew.DeferredMessageId = deferredPubOnReqCorrelId;

                if (tc.DebugEnabled)
                {
                    if (subNew.SharedQueue)
                    {
                        Tr.Debug(tc, "OpenDurableSubscription() : Got a subscription with CorrelId " + WMQXMSUtil.BytesToHex(subNew.CorrelationId));
                    }
                    else
                    {
                        Tr.Debug(tc, "OpenDurableSubscription() : Got a dynamic queue subscription");
                    }
                }

                // Returns subNew, or the recursively reopened subscription when the broker's data
                // did not match.
                return sub;
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "OpenDurableSubscription() : Cleaning up after exception");
                    Tr.Exception(tc, e);
                    if (cancelDeferred)
                        Tr.Debug(tc, "OpenDurableSubscription() : Must cancel deferred message");
                    if (cancelRegistration)
                        Tr.Debug(tc, "OpenDurableSubscription() : Must cancel register broker command");
                    if (!deleteSubQ)
                        Tr.Debug(tc, "OpenDurableSubscription() : Closing the subscriber queue");
                }

                // Deregisters with a datagram built from the cleared shared message object;
                // failures are only traced so the original exception is the one rethrown.
                if (cancelRegistration)
                {
                    try
                    {
                        options = 524288;
                        xmsMessage.ClearMessage();
                        xmsMessage.MessageType = CMQC.MQMT_DATAGRAM;
                        // Uses subNew's current queue name and correlation id, which are whatever
                        // the open had reached when it failed.
                        SendBrokerMessageInternal("DeregSub", options, subNew, xmsMessage, null, false);
                    }
                    catch (Exception pube)
                    {
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "OpenDurableSubscription() : Exception cancelling register command in OpenDurableSubscription");
                            Tr.Exception(tc, pube);
                        }
                    }
                }

                // Withdraws the deferred DeregSub by the message id stored on subNew; failures are
                // only traced.
                if (cancelDeferred)
                {
                    try
                    {                            
                        CancelDeferredMessage(s, subNew);
                    }
                    catch (Exception pube)
                    {
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "OpenDurableSubscription() : Exception cancelling Deferred Deregister");
                            Tr.Exception(tc, pube);
                        }
                    }                        
                }

                if (subNew.SubscriberQueue != null && (subNew.SubscriberQueue.IsOpen) && !deleteSubQ)
                {
                    try
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "OpenDurableSubscription() : Deleting Subscription queue");

                        // A non-shared queue is deleted with its messages; a shared queue is only
                        // closed, leaving it and its messages in place.
                        if (!subNew.SharedQueue) // Don't want to close a Q we didn't make
                        {
                            subNew.SubscriberQueue.CloseOptions = CMQC.MQCO_DELETE_PURGE;
                        }

                        subNew.SubscriberQueue.Close();
                    }
                    catch (MQException mqe)
                    {
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "OpenDurableSubscription() : Queue delete failed");
                            Tr.Exception(tc, mqe);
                        }
                    }
                }

                // Rethrown after the best-effort undo, so the caller sees the first failure, not
                // any undo failure.
                throw e;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "OpenDurableSubscription()");
            }
        } // End OpenDurableSubscription

        /// <summary>
        /// Changes the subscription criteria and/or topic for the durable subscriber.
        /// </summary>
        /// <param name="sub">Subscription to alter.</param>
        /// <param name="s">Session of the subscription.</param>
        /// <param name="topic">Destination topic.</param>
        /// <param name="selector">Selector for further filtering.</param>
        /// <param name="recover">Should recover if subscription is missing.</param>
        /// <returns>Subscription object.</returns>
        internal WmqSubscription AlterDurableSubscription(WmqSubscription sub, WmqSession s,
            string topic, string selector, bool recover)
        {
            // Changes an existing durable subscription in two RegSub rounds: first to a holding
            // state with the current topic and filter (skipped when recovering), then to the new
            // topic and selector. Messages left on the subscriber queue for its correlation id are
            // removed in between.
            try
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "AlterDurableSubscription()");
                if (recover && tc.EntryEnabled) Tr.Entry(tc, "AlterDurableSubscription() : Recovering broken subscription");
                WmqBrokerMsg commandMessage = null;
                WmqBrokerMsg brokerResponse = null;
                MQMessage xmsMessage = null;
                int options;
                String qualifiedSubscriberDataFromUser;
                String selectionCriteria;
                try
                {
                    byte[] sessionName = sub.Session.SessionName;
                    // Only need to do this section when not recovering
                    if (!recover)
                    {
                        // The trace calls the first round the PubOnReqOnly state; it re-registers
                        // under the current topic with the existing filter before messages are
                        // cleared.
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "AlterDurableSubscription() : Setting subscription to PubOnReqOnly");

                        // The header style follows session_'s broker version, while the second
                        // round below follows the s argument, so both should describe the same
                        // broker.
                        if (session_.BrokerInfo.BrokerVersion == Rfh1BrokerVersion)
                        {
                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "AlterDurableSubscription() : Creating RFH1 Message");
                            commandMessage = new WmqRFH1BrokerMsg();
                        }
                        else
                        {
                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "AlterDurableSubscription() : Creating RFH2 Message");
                            commandMessage = new WmqRFH2BrokerMsg();
                        }

                        // The escaped full name identifies the subscription to the broker in both
                        // rounds.
                        qualifiedSubscriberDataFromUser = sub.GetEscapedFullName();

                        commandMessage.Set("MQPSCommand", "RegSub");
                        commandMessage.Set("MQPSSubName", qualifiedSubscriberDataFromUser);
                        commandMessage.Set("MQPSTopic", sub.Topic);

                        // 65568, or 65569 for a shared queue, where the extra bit marks
                        // correlation-id-based sharing.
                        options = 65568;
                        if (sub.SharedQueue)
                            options++;
                        commandMessage.setOption("MQPSRegOpts", options);

                        // The current filter is sent only when broker-side selection is on;
                        // otherwise the broker gets no MQPSFilter.
                        selectionCriteria = sub.Filter;

                        int brokerMsgSelection = session_.Connection.BrokerMessageSelection;
                        if ((brokerMsgSelection == SelectorTypeBroker) && (selectionCriteria != null))
                        {
                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "AlterDurableSubscription() : Setting filter to " + selectionCriteria);
                            commandMessage.Set("MQPSFilter", selectionCriteria);
                        }

                        xmsMessage = new MQMessage();
                        // Carries the subscription's correlation id so the broker treats this
                        // register as the same subscriber.
                        xmsMessage.CorrelationId = sub.CorrelationId;
                        xmsMessage.MessageType = CMQC.MQMT_REQUEST;
                        xmsMessage.Report = CMQC.MQRO_NONE;

                        // Sent through the header-level overload with durable set, which adds the
                        // session identity and VariableUserId before the put.
                        SendBrokerMessageInternal(commandMessage, xmsMessage, null, false, true);

                        brokerResponse = GetBrokerReponse(xmsMessage, true);

                        // Any completion code other than OK stops the alter before any messages
                        // are removed.
                        int brokerResponseCC = Int32.Parse(brokerResponse.Get("MQPSCompCode"));
                        if (brokerResponseCC != CMQC.MQCC_OK)
                        {
                            int brokerResponseRC = Int32.Parse(brokerResponse.Get("MQPSReason"));
                            MQException wmqe = new MQException(brokerResponseCC, brokerResponseRC);
                            XMSException jmse = (XMSException) XMSErrUtil.NewException(typeof (XMSException), "EXCEPTION_RECEIVED_CWSMQ0006", new Object[2]{wmqe, "WmqSubscriptionEngine.AlterDurableSubscription (#1)"}, wmqe, null, null, null);
                            if (tc.DebugEnabled)
                                Tr.Exception(tc, jmse);
                            throw jmse;
                        }
                    } // End if (!recover)
                    // Runs on both the normal and the recovery path, removing messages on the
                    // subscriber queue that carry this subscription's correlation id.
                    WmqCleanup.RemoveMessages(s.QueueManager, sub.QueueName, sub.CorrelationId);
                    /*
                     * Switch over the broker to the new topic/data being used.
                     */
                    if (commandMessage == null)
                    {
                        // Reached only on the recovery path, where the first round was skipped and
                        // no header exists yet.
                        if (s.BrokerInfo.BrokerVersion == Rfh1BrokerVersion)
                            commandMessage = new WmqRFH1BrokerMsg();
                        else
                            commandMessage = new WmqRFH2BrokerMsg();
                    }

                    // Clearing and unsetting the registration options lets the first round's
                    // header be reused without its old fields.
                    commandMessage.Clear();
                    if (selector == null) selector = "";
                    commandMessage.Unset("MQPSRegOpts");

                    // 327680, or 327681 for a shared queue.
                    options = 327680;
                    if (sub.SharedQueue)
                        options++;
                    commandMessage.setOption("MQPSRegOpts", options);

                    qualifiedSubscriberDataFromUser = sub.GetEscapedFullName();
                    commandMessage.Set("MQPSCommand", "RegSub");
                    commandMessage.Set("MQPSSubName", qualifiedSubscriberDataFromUser);
                    // The new topic and selector are sent as MQPSTopic and MQPSSubUserData; a null
                    // selector was turned into "" just above.
                    commandMessage.Set("MQPSQName", sub.QueueName);
                    commandMessage.Set("MQPSSubUserData", selector);
                    commandMessage.Set("MQPSTopic", topic);
                    // Saved locally as it is needed later - isn't available within subscription object
                    String origSelector = sub.Selector;
                    // Filter is read while Selector holds the new value, and Selector is then
                    // restored, so the subscription keeps its old selector until the broker
                    // accepts the change.
                    sub.Selector = selector;
                    // Has the filter changed as well ?
                    if (session_.Connection.BrokerMessageSelection == SelectorTypeBroker)
                    {
                        selectionCriteria = sub.Filter;
                        if (selectionCriteria != null)
                        {
                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "AlterDurableSubscription() : Setting filter to " + selectionCriteria);
                            commandMessage.Set("MQPSFilter", selectionCriteria);
                        }
                    }
                    sub.Selector = origSelector;

                    // A new message is needed so the final reply can be matched to this put's
                    // message id.
                    xmsMessage = new MQMessage();
                    xmsMessage.CorrelationId = sub.CorrelationId;
                    xmsMessage.MessageType = CMQC.MQMT_REQUEST;
                    xmsMessage.Report = CMQC.MQRO_NONE;

                    SendBrokerMessageInternal(commandMessage, xmsMessage, null, false, true);
                }
                catch (XMSException jmse)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "AlterDurableSubscription() : Exception caught trying to update Durable Subscriber");
                        Tr.Exception(tc, jmse);
                    }
                    throw jmse;
                }

                try
                {
                    // Reads the reply to the second round; it sits outside the first try, so a
                    // reply failure is not traced by that handler.
                    brokerResponse = GetBrokerReponse(xmsMessage, true);
                    int cc = Int32.Parse(brokerResponse.Get("MQPSCompCode"));
                    int rc = Int32.Parse(brokerResponse.Get("MQPSReason"));

                    // A non-OK completion is still accepted when the reason is 3157; otherwise the
                    // alter fails with CWSMQ0006 and the subscription object is left unchanged.
                    if (cc != CMQC.MQCC_OK && rc != 3157)
                    {
                        MQException wmqe = new MQException(cc, rc);
                        XMSException jmse = (XMSException) XMSErrUtil.NewException(typeof (XMSException), "EXCEPTION_RECEIVED_CWSMQ0006", new Object[2]{wmqe, "WmqSubscriptionEngine.AlterDurableSubscription (#2)"}, wmqe, null, null, null);
                        if (tc.DebugEnabled)
                            Tr.Exception(tc, jmse);
                        throw jmse;
                    }

                    // Topic and selector change on the subscription only after the broker's reply
                    // is accepted.
                    sub.Topic = topic;
                    sub.Selector = selector;
                }
                catch (Exception e)
                {
                    throw e;
                }

                // Returns the same subscription object that was passed in, now updated.
                return sub;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "AlterDurableSubscription()");
            }
        }

        /// <summary>
        /// Closes a durable subscriber given its subscription object.
        /// </summary>
        /// <param name="sub">Subscription to close.</param>
        internal void CloseDurableSubscription(WmqSubscription sub)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CloseDurableSubscription()");
            try
            {
                // The DeregSub carries option 524288; the durable branch of
                // SendBrokerMessageInternal then adds three more option values.
                int options = 0;
                MQMessage subMessage = new MQMessage();
                
                options += 524288;
                // Sent as a datagram and no reply is read, so broker-side rejection of this
                // deregister is not detected here.
                subMessage.MessageType = CMQC.MQMT_DATAGRAM;
            
                try
                {
                    // Steps run in order: deregister, cancel the deferred message, close the
                    // queue; a failure at any step throws and skips the rest.
                    SendBrokerMessageInternal("DeregSub", options, sub, subMessage, null, false);
                }
                catch (Exception e)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "CloseDurableSubscription() : MQPS_DEREGISTER_SUBSCRIBER command failed.");
                        Tr.Exception(tc, e);
                    }
                    throw e;
                }
                
                try
                {
                    // Uses the subscription's own session and deferred message id, which the open
                    // stored.
                    CancelDeferredMessage(sub.Session, sub);
                }
                catch (Exception e)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "CloseDurableSubscription() : Cancel deferred deregister command failed.");
                        Tr.Exception(tc, e);
                    }
                    throw e;
                }
                
                try
                {
                    // No CloseOptions are set here, unlike the delete-purge used elsewhere, so the
                    // durable subscriber queue is only closed.
                    if (sub.SubscriberQueue != null && (sub.SubscriberQueue.IsOpen))
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "CloseDurableSubscription() : Closing the subscription queue");
                        sub.SubscriberQueue.Close();
                    }
                }
                catch (Exception e)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "CloseDurableSubscription() :SubscriberQueue.Close() failed.");
                        Tr.Exception(tc, e);
                    }
                    throw e;
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "CloseDurableSubscription()");
            }
        }
        /// <summary>
        /// Removes a durable subscription:
        /// [1] Send a deferred deregister command to the broker control queue.
        /// [2] Ask the broker for the data of the subscription.
        /// [3] Send a deregister command for the subscription.
        /// [4] Clean up any unconsumed messages and cancel the deferred command.
        /// </summary>
        /// <param name="s">Session to durably unsubscribe.</param>
        /// <param name="subName">Name of durable unsubscribe.</param>
        internal void DurableUnsubscribe(WmqSession s, String subName)
        {
            // Removes a durable subscription that may belong to an earlier session. Because the
            // broker is first asked for the subscription's topic, queue and filter, the DeregSub
            // can name exactly what the broker holds.
            if (tc.EntryEnabled) Tr.Entry(tc, "DurableUnsubscribe()");
            try
            {
                int options = 0;
                MQMessage subMessage = new MQMessage();
                
                byte[] deferredCorrelId = null;
                byte[] deferredMsgId = null;
                String crFullName = null;
                String getData = null;
                String getfilter = null;
                
                WmqBrokerMsg clBrokerHeader = null;
                WmqBrokerMsg brokerResponse = null;
                
                // A working subscription with no destination, filled from the broker's reply and
                // used for the deregister, message cleanup and deferred cancel.
                WmqSubscription subWeFound = new WmqSubscription(s, null);
                
                // Only the step-3 handler sets and acts on these flags; the cleanup flag is set
                // when the broker has no subscription under the name.
                bool needToCancelRegistration = false;
                bool needToCancelDeferred = false;
                bool needToCleanupUnconsumedMessages = false;
                
                // Sent as the topic in the step-3 query; if the broker's reply carries this same
                // topic, no subscription was found.
                String brokerResponseTopic = "JMS:SYS:Unknown";
                
                BrokerConnectionInfo brokerInformation = s.BrokerInfo;
                /*
                 * STEP 1: Construct the deferred deregister command for the subscription.
                 */
                if (brokerInformation.BrokerVersion == Rfh1BrokerVersion)
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "DurableUnsubscribe() : Creating new RFH1 message");
                    // The header object is reused for all three commands, cleared between them.
                    clBrokerHeader = new WmqRFH1BrokerMsg();
                }
                else // RFH2
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "DurableUnsubscribe() : Creating new RFH2 message");
                    clBrokerHeader = new WmqRFH2BrokerMsg();
                }

                // Built from the trimmed queue manager name, client id and subscription name, each
                // escaped, in the same "JMS:" form the open uses.
                crFullName = "JMS:" +
                    subWeFound.EscapeString((s.QueueManager.Name != null) ? s.QueueManager.Name.Trim() : null) + ":" +
                    subWeFound.EscapeString(s.Connection.ClientID) + ":" +
                    subWeFound.EscapeString(subName);

                clBrokerHeader.Set("MQPSCommand", "DeregSub");
                clBrokerHeader.Set("MQPSSubName", crFullName);
                // Identifies this session to the broker as the hex form of the session name.
                clBrokerHeader.Set("MQPSSubIdentity", WMQXMSUtil.BytesToHex(s.SessionName));

                options = 589824;

                clBrokerHeader.setOption("MQPSRegOpts", options);
                // Adds VariableUserId on top of the numeric options 589824.
                clBrokerHeader.SetOption("MQPSRegOpts", "VariableUserId");

                clBrokerHeader.Set("MQPSStreamName", s.BrokerInfo.StreamQ);
                // Queue manager name is sent trimmed, and only when it is not null.
                if (s.QueueManager.Name != null)
                    clBrokerHeader.Set("MQPSQMgrName", s.QueueManager.Name.Trim());

                subMessage.MessageType = CMQC.MQMT_DATAGRAM;
                subMessage.Format = clBrokerHeader.HeaderFormat;
                // Each command message is marked with the header's format and character set 819
                // before the header is written into it.
                subMessage.CharacterSet = 819;

                /*
                 * STEP 2: Send the deferred deregister command.
                 */
                try
                {
                    clBrokerHeader.WriteToMessage(subMessage);

                    // An empty reply-to queue manager with the report queue as reply queue routes
                    // broker replies back to this queue manager's report queue.
                    subMessage.ReplyToQueueManagerName = "";
                    subMessage.ReplyToQueueName = ReportQueue;

                    int openOptions = CMQC.MQOO_OUTPUT;
                    MQSPIQueueManager mq = s.QueueManager;
                    MQPutMessageOptions pmo = new MQPutMessageOptions();

                    // The deferred DeregSub is opened and put without the fail-if-quiescing flags
                    // that the next two puts add.
                    MQSPIQueue spiQ = mq.AccessSPIQueue(s.BrokerInfo.ControlQ, openOptions, s.BrokerInfo.QMName, null, null);

                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "DurableUnsubscribe() : Attempting deferred put.");
                    spiQ.SPIDeferredPut(subMessage, pmo);
                    spiQ.Close();

                    // Save the information needed later on within this method...
                    deferredCorrelId = subMessage.CorrelationId;
                    deferredMsgId = subMessage.MessageId;

                    if (deferredCorrelId == null && tc.DebugEnabled)
                        Tr.Debug(tc, "DurableUnsubscribe() : Queue manager does not support deferred messages");
                }
                catch (Exception pnse)
                {
                    // The deferred put failed, so nothing exists to undo and the exception leaves
                    // the method.
                    needToCancelRegistration = false;
                    needToCancelDeferred = false;
                    throw pnse;
                }

                /*
                 * STEP 3: Ask the broker for the data of the subscription.
                 */
                clBrokerHeader.Clear();
                // A RegSub with the placeholder topic is used to query the broker; the reply is
                // expected to carry the real topic, queue, filter and correlation id.
                clBrokerHeader.Set("MQPSCommand", "RegSub");
                clBrokerHeader.Set("MQPSSubName", crFullName);
                clBrokerHeader.Set("MQPSSubIdentity", WMQXMSUtil.BytesToHex(s.SessionName));
                clBrokerHeader.Set("MQPSTopic", brokerResponseTopic);

                // 360448 is the same value the durable open starts from for its first register.
                options = 360448;

                clBrokerHeader.setOption("MQPSRegOpts", options);
                clBrokerHeader.SetOption("MQPSRegOpts", "VariableUserId");

                clBrokerHeader.Set("MQPSStreamName", s.BrokerInfo.StreamQ);
                if (s.QueueManager.Name != null)
                    clBrokerHeader.Set("MQPSQMgrName", s.QueueManager.Name.Trim());

                // A new request message so the reply can be matched to this put's message id.
                subMessage = new MQMessage();
                subMessage.MessageType = CMQC.MQMT_REQUEST;
                subMessage.Report = CMQC.MQRO_NONE;
                subMessage.Format = clBrokerHeader.HeaderFormat;
                subMessage.CharacterSet = 819;

                try
                {
                    clBrokerHeader.WriteToMessage(subMessage);

                    subMessage.ReplyToQueueManagerName = "";
                    subMessage.ReplyToQueueName = ReportQueue;

                    int openOptions = CMQC.MQOO_OUTPUT;
                    MQSPIQueueManager mq = s.QueueManager;
                    MQPutMessageOptions pmo = new MQPutMessageOptions();

                    if (s.Fiq == FiqEnabled)
                    {
                        openOptions |= CMQC.MQOO_FAIL_IF_QUIESCING;
                        pmo.Options |= CMQC.MQPMO_FAIL_IF_QUIESCING;
                    }

                    // Opened on the broker's control queue and queue manager and closed right
                    // after the put, as for every other command.
                    MQQueue queue = mq.AccessQueue(s.BrokerInfo.ControlQ, openOptions, s.BrokerInfo.QMName, null, null);

                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "DurableUnsubscribe() : Attempting put.");
                    queue.Put(subMessage, pmo);
                    queue.Close();

                    // Waits up to the session's BrokerTimeout for the reply.
                    brokerResponse = GetBrokerReponse(subMessage, false);

                    int rc = Int32.Parse(brokerResponse.Get("MQPSCompCode"));
                    int reason = Int32.Parse(brokerResponse.Get("MQPSReason"));
                    String reasonText = brokerResponse.Get("MQPSReasonText");

                    XMSException pde = null;
                    MQException mqse = null;

                    // Maps the completion code to the undo needed. Warning undoes both the
                    // registration and the deferred message; failed undoes only the deferred
                    // message; other codes undo nothing and carry XMS_WMQ_140.
                    switch (rc)
                    {
                        case CMQC.MQCC_WARNING:
                            needToCancelRegistration = true;
                            needToCancelDeferred = true;
                            mqse = new MQException(rc, reason);
                            if (tc.DebugEnabled)
                            {
                                Tr.Exception(tc, mqse);
                                Tr.Debug(tc, reasonText);
                            }
                            pde = (XMSException) XMSErrUtil.NewException(typeof (XMSException), "BROKER_CMD_FAILED_CWSMQ0340", new Object[3]{reasonText, reason, "WmqSubscriptionEngine.DurableUnsubscribe (#1)"}, mqse, null, null, null);
                            break;
                        case CMQC.MQCC_FAILED:
                            needToCancelDeferred = true;
                            needToCancelRegistration = false;
                            mqse = new MQException(rc, reason);
                            if (tc.DebugEnabled)
                            {
                                Tr.Exception(tc, mqse);
                                Tr.Debug(tc, reasonText);
                            }
                            pde = (XMSException) XMSErrUtil.NewException(typeof (XMSException), "BROKER_CMD_FAILED_CWSMQ0340", new Object[3]{reasonText, reason, "WmqSubscriptionEngine.DurableUnsubscribe (#2)"}, mqse, null, null, null);
                            break;
                        case CMQC.MQCC_OK:
                            // On success the topic and filter the broker holds are kept to build
                            // the real DeregSub in step 4.
                            getData = brokerResponse.Get("MQPSTopic");
                            getfilter = brokerResponse.Get("MQPSFilter");
                            break;
                        default:
                            mqse = new MQException(rc, reason);
                            if (tc.DebugEnabled)
                            {
                                Tr.Exception(tc, mqse);
                                Tr.Debug(tc, reasonText);
                            }
                            pde = (XMSException) XMSErrUtil.NewException(typeof (XMSException), "BROKER_CMD_FAILED_CWSMQ0340", new Object[3]{reasonText, reason, "WmqSubscriptionEngine.DurableUnsubscribe (#3)"}, mqse, null, null, "XMS_WMQ_140");
                            break;
                    }

                    if (pde != null)
                    {
                        // mqse is not null whenever pde is set, so the MQ reason is always linked
                        // to the thrown exception.
                        if (mqse != null)
                            pde.LinkedException = mqse;
                        throw pde;
                    }
                }
                catch (Exception pde)
                {
                    // The cancel flags set above are acted on here, because this exception
                    // leaves before the step 4 handler.
                    if (needToCancelRegistration)
                    {
                        // Uses the queue and topic from the step-3 reply; if the failure came
                        // before a reply was read, brokerResponse is null and this throws, which
                        // is only traced.
                        try
                        {
                            subWeFound.QueueName = brokerResponse.Get("MQPSQName");
                            subWeFound.Topic = brokerResponse.Get("MQPSTopic");
                            // Sent with option value 1 and reuses the already-sent request
                            // message.
                            SendBrokerMessageInternal("DeregSub", 1, subWeFound, subMessage, null, false);
                        }
                        catch (Exception pube)
                        {
                            if (tc.DebugEnabled)
                                Tr.Exception(tc, pube);
                        }
                    }

                    if (needToCancelDeferred)
                    {
                        try
                        {
                            // The deferred id saved in step 2 is set just before cancelling, since
                            // subWeFound has had none until now.
                            subWeFound.DeferredMessageId = deferredMsgId;
                            // Cancels through session_, not the s argument.
                            CancelDeferredMessage(session_, subWeFound);
                        }
                        catch (Exception pube)
                        {
                            if (tc.DebugEnabled)
                                Tr.Exception(tc, pube);
                        }
                    }

                    // Rethrows the step-3 failure after the best-effort undo.
                    throw pde;
                }

                /*
                 * STEP 4: Examine the reply and deregister the subscription. If there was no subscription left on the
                 * broker under this name, throw an InvalidDestinationException.
                 */
                try
                {
                    // getData is the topic from the step-3 reply; an echo of the placeholder means
                    // the broker has no subscription under this name.
                    if (getData.Equals(brokerResponseTopic))
                    {
                        needToCleanupUnconsumedMessages = true;
                    }

                    // A registration with the CorrelAsId option marks a shared-queue subscription,
                    // which decides whether cleanup removes messages by correlation id or deletes
                    // the dynamic queue.
                    subWeFound.SharedQueue = brokerResponse.IsOptionSet("MQPSRegOpts", "CorrelAsId");
                    // Queue name and correlation id come from the broker, so cleanup targets the
                    // queue the subscription really used.
                    subWeFound.QueueName = brokerResponse.Get("MQPSQName");
                    String responseCorrelID = brokerResponse.Get("MQPSCorrelId");
                    if (responseCorrelID != null)
                    {
                        subWeFound.CorrelationId = WMQXMSUtil.hexToBytes(responseCorrelID);
                    }

                    clBrokerHeader.Clear();
                    clBrokerHeader.Set("MQPSCommand", "DeregSub");
                    clBrokerHeader.Set("MQPSSubName", crFullName);
                    clBrokerHeader.Set("MQPSSubIdentity", WMQXMSUtil.BytesToHex(s.SessionName));
                    // The real topic from step 3 replaces the placeholder, so the DeregSub names
                    // the subscription exactly as registered.
                    clBrokerHeader.Set("MQPSTopic", getData);

                    // 65536 is the same value used elsewhere for non-shared subscribe and
                    // deregister commands.
                    options = 65536;

                    clBrokerHeader.setOption("MQPSRegOpts", options);
                    clBrokerHeader.SetOption("MQPSRegOpts", "VariableUserId");

                    clBrokerHeader.Set("MQPSStreamName", s.BrokerInfo.StreamQ);
                    if (s.QueueManager.Name != null)
                        clBrokerHeader.Set("MQPSQMgrName", s.QueueManager.Name.Trim());

                    int selCriteria = session_.Connection.BrokerMessageSelection;
                    // The filter from step 3 is sent back only when broker-side selection is on
                    // and the broker returned one.
                    if (selCriteria == SelectorTypeBroker && getfilter != null)
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "Setting filter to " + getfilter);
                        clBrokerHeader.Set("MQPSFilter", getfilter);
                    }

                    // A new request message, because CleanupUnconsumedMessages matches the reply
                    // by this put's message id.
                    subMessage = new MQMessage();
                    subMessage.MessageType = CMQC.MQMT_REQUEST;
                    subMessage.Report = CMQC.MQRO_NONE;
                    subMessage.Format = clBrokerHeader.HeaderFormat;
                    subMessage.CharacterSet = 819;

                    try
                    {
                        clBrokerHeader.WriteToMessage(subMessage);

                        subMessage.ReplyToQueueManagerName = "";
                        subMessage.ReplyToQueueName = ReportQueue;

                        int openOptions = CMQC.MQOO_OUTPUT;
                        MQSPIQueueManager mq = s.QueueManager;
                        MQPutMessageOptions pmo = new MQPutMessageOptions();

                        if (s.Fiq == FiqEnabled)
                        {
                            openOptions |= CMQC.MQOO_FAIL_IF_QUIESCING;
                            pmo.Options |= CMQC.MQPMO_FAIL_IF_QUIESCING;
                        }

                        // The DeregSub is put before deciding whether the subscription existed, so
                        // even the not-found path sends it.
                        MQQueue queue = mq.AccessQueue(s.BrokerInfo.ControlQ, openOptions, s.BrokerInfo.QMName, null, null);
                        queue.Put(subMessage, pmo);
                        queue.Close();

                        // Throw an exception if the topic wasn't set
                        if (needToCleanupUnconsumedMessages)
                        {
                            // The not-found error is thrown after the DeregSub was put; the
                            // deferred message from step 2 is not cancelled on this path.
                            if (tc.DebugEnabled) Tr.Debug(tc, "DurableUnsubscribe() : No subscription found for : " + subName);

                            // Thrown as InvalidDestinationException CWSMQ0113 carrying the
                            // subscription name.
                            XMSException xmse = (XMSException) XMSErrUtil.NewException(typeof(InvalidDestinationException), "INVALID_SUBNAME_CWSMQ0113", new Object[1]{subName}, null, null, null, null);
                            if (tc.DebugEnabled)
                                Tr.Exception(tc, xmse);
                            throw xmse;
                        }
                        else
                        {
                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "DurableUnsubscribe() : About to call cleanup to remove unconsumed messages");
                            // Reads and checks the broker's reply to the DeregSub, then clears the
                            // subscriber queue, before the deferred message is cancelled.
                            brokerResponse = CleanupUnconsumedMessages(s, subWeFound, subMessage);
                            // The deferred id from step 2 is set just before the cancel.
                            subWeFound.DeferredMessageId = deferredMsgId;
                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "DurableUnsubscribe() : About to cancel deferred message.");
                            CancelDeferredMessage(s, subWeFound);
                        }
                    }
                    catch (Exception se)
                    {
                        if (tc.DebugEnabled)
                        Tr.Exception(tc, se);
                        throw se;
                    }
                }
                catch (Exception jmse)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "DurableUnsubscribe() : Bailing out");
                        Tr.Exception(tc, jmse);
                    }

                    if (needToCancelRegistration)
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "DurableUnsubscribe() : Outer exception block. cancelRegistration is true.");
                        options = 1;
                        SendBrokerMessageInternal("DeregSub", options, subWeFound, subMessage, null, false);
                    }

                    if (needToCancelDeferred)
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "DurableUnsubscribe() : Outer exception block. cancelDeferred is true.");
                        CancelDeferredMessage(session_, subWeFound);
                    }

                    // Rethrows after the optional undo, so the caller sees the step-4 failure.
                    throw jmse;
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "DurableUnsubscribe()");
            }
        } // end durableUnsubscribe

        /// <summary>
        /// Opens a subscription on a specific destination.
        /// </summary>
        /// <param name="s">Session to open subscription on.</param>
        /// <param name="t">Destination for subscription.</param>
        /// <param name="selector">Selection criteria.</param>
        /// <param name="noLocal">if true, then no local messages are delivered.</param>
        /// <param name="sharedQueue">if true, then subscription is to a shared queue.</param>
        /// <param name="qName">Queue to subscribe on.</param>
        /// <returns>Subscription object.</returns>
        internal WmqSubscription OpenSubscription(WmqSession s, WmqDestination t,
            string selector, bool noLocal, bool sharedQueue, string qName)
        {
            // Opens a non-durable subscription: opens the subscriber queue, puts a deferred
            // DeregSub, sends a RegSub, reads and checks its reply, and on an XMSException undoes
            // what the flags mark.
            if (tc.EntryEnabled) Tr.Entry(tc, "OpenSubscription()");
            
            // Reassigning the shared field makes the helpers below work against this call's
            // session.
            session_ = s;
    
            // Create a subscription object
            WmqSubscription sub = new WmqSubscription(s, t);
            sub.Selector = selector;
            sub.NoLocal = noLocal;
            sub.SharedQueue = sharedQueue;
            sub.Durable = false;
            sub.Topic = t.Name;
            // Escaped client id is stored even though non-durable subscriptions have no name;
            // ClientID may be null here without the check the durable open makes.
            String escapedClientId = sub.EscapeString(s.Connection.ClientID);

            sub.ClientId = escapedClientId;
            sub.QmgrName = session_.QueueManager.Name;
            sub.QueueName = qName;
            // Opened with the non-durable prefix SYSTEM.JMS.ND.; a trailing "*" creates a dynamic
            // queue through the model queue.
            sub.SubscriberQueue = OpenSubscriberQueue(session_, sub, session_.Fiq);
            // SubName stays null, since a non-durable subscription is never looked up by name.
            sub.SubName = null;

            // 65536, or 65537 for a shared queue; the low bit is the one the shared paths set
            // throughout.
            int options = 65536;

            if (sub.SharedQueue)
                options |= 1;
            
            MQMessage subMessage = new MQMessage();
            WmqBrokerMsg brokerResponse = null;
            // cancelSubscribe and cancelDeferred drive the undo in the XMSException handler below.
            bool cancelSubscribe = false;
            bool cancelDeferred = false;
            byte[] respCorrelID = null;
            
            try
            {
                // First around of registering an interest is to send a deferred deregister message
                try
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "OpenSubscription() : Attempting: Deferred deregister command");
                    subMessage.MessageType = CMQC.MQMT_REQUEST;
                    subMessage.Report = CMQC.MQRO_NONE;
                    MQPutMessageOptions pmo = new MQPutMessageOptions();
                    // For a shared queue the queue manager generates a new correlation id on put;
                    // it then tells this subscriber's messages apart from others on the same
                    // queue.
                    if (sub.SharedQueue)
                        pmo.Options += CMQC.MQPMO_NEW_CORREL_ID;

                    if (session_.Fiq == FiqEnabled)
                    {
                        pmo.Options |= CMQC.MQPMO_FAIL_IF_QUIESCING;
                    }

                    // Returns the correlation id after the deferred put, which for a shared queue
                    // is the one the queue manager just generated.
                    respCorrelID = SendBrokerMessageInternal("DeregSub", options, sub, subMessage, pmo, true);

                    sub.CorrelationId = respCorrelID;
                    // Kept so closing the subscription or undoing a failed open can cancel the
                    // deferred DeregSub.
                    sub.DeferredMessageId = subMessage.MessageId;
                }
                catch (Exception re)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "OpenSubscription() : Deferred deregister command failed. An exception was thrown:");
                        Tr.Exception(tc, re);
                    }
                    throw re;
                }
                
                try
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "OpenSubscription() : Attempting: Register subscriber command");
                    subMessage = new MQMessage();
                    options = 65536;
                    if (sub.SharedQueue)
                    {
                        // The shared register carries the same correlation id as the deferred
                        // message, so both refer to one subscriber.
                        subMessage.CorrelationId = respCorrelID; // Reuse the correlID returned by cancelling
                        options |= 1;
                    }

                    subMessage.MessageType = CMQC.MQMT_REQUEST;
                    subMessage.Report = CMQC.MQRO_NONE;
                    // The correlation id returned is the register message's own, which becomes the
                    // subscription's correlation id.
                    byte[] pubOnReqCorrelId = SendBrokerMessageInternal("RegSub", options, sub, subMessage, null, false);

                    sub.CorrelationId = pubOnReqCorrelId;
                }
                catch (Exception e)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "OpenSubscription() : Register subscriber command failed. An exception was thrown:");
                        Tr.Exception(tc, e);
                    }
                    cancelSubscribe = false;
                    // The register did not reach the broker, so only the deferred message needs
                    // cancelling.
                    cancelDeferred = true;
                    throw e;
                }

                try
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "OpenSubscription() : Acquiring broker response for previous command request.");
                    // Waits up to BrokerTimeout for the reply matched to the register's message
                    // id.
                    brokerResponse = GetBrokerReponse(subMessage, true);

                    int ccMQJMS_PUBON = Int32.Parse(brokerResponse.Get("MQPSCompCode"));
                    int rcMQJMS_PUBON = Int32.Parse(brokerResponse.Get("MQPSReason"));
                    string responseText = brokerResponse.Get("MQPSReasonText");

                    XMSException xmse = null;
                    MQException mqse = null;

                    // Warning undoes both the registration and the deferred message; failed undoes
                    // only the deferred message; OK clears both flags; other codes undo both and
                    // throw CWSMQ0341 with XMS_WMQ_125.
                    switch (ccMQJMS_PUBON)
                    {
                        case CMQC.MQCC_WARNING:
                            cancelDeferred = true;
                            cancelSubscribe = true;
                            mqse = new MQException(ccMQJMS_PUBON, rcMQJMS_PUBON);
                            if (tc.DebugEnabled)
                            {
                                Tr.Exception(tc, mqse);
                                Tr.Debug(tc, responseText);
                            }
                            xmse = (XMSException) XMSErrUtil.NewException(typeof (XMSException), "BROKER_CMD_FAILED_CWSMQ0340", new Object[3]{responseText, rcMQJMS_PUBON, "WmqSubscriptionEngine.OpenSubscription (#1)"}, mqse, null, null, null);
                            break;
                        case CMQC.MQCC_FAILED:
                            cancelDeferred = true;
                            cancelSubscribe = false;
                            mqse = new MQException(ccMQJMS_PUBON, rcMQJMS_PUBON);
                            if (tc.DebugEnabled)
                            {
                                Tr.Exception(tc, mqse);
                                Tr.Debug(tc, responseText);
                            }
                            xmse = (XMSException) XMSErrUtil.NewException(typeof (XMSException), "BROKER_CMD_FAILED_CWSMQ0340", new Object[3]{responseText, rcMQJMS_PUBON, "WmqSubscriptionEngine.OpenSubscription (#2)"}, mqse, null, null, null);
                            break;
                        case CMQC.MQCC_OK:
                            cancelSubscribe = false;
                            cancelDeferred = false;
                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "OpenSubscription() : Subscription command completed successfully.");
                             break;
                        default:
                            cancelSubscribe = true;
                            cancelDeferred = true;
                            mqse = new MQException(ccMQJMS_PUBON, rcMQJMS_PUBON);
                            if (tc.DebugEnabled)
                            {
                                Tr.Exception(tc, mqse);
                                Tr.Debug(tc, responseText);
                            }
                            xmse = (XMSException) XMSErrUtil.NewException(typeof (XMSException), "BROKER_RFH_CONTENTS_ERROR_CWSMQ0341", new Object[3]{responseText, rcMQJMS_PUBON, "WmqSubscriptionEngine.OpenSubscription (#3)"}, mqse, null, null, "XMS_WMQ_125");
                            break;
                    }

                    if (xmse != null)
                    {
                        // mqse is always set when xmse is, so the MQ reason is always linked.
                        if (mqse != null)
                            xmse.LinkedException = mqse;

                        throw xmse;
                    }
                }
                catch (Exception pgse)
                {
                    // Caught and rethrown so the outer handlers decide: an XMSException triggers
                    // the undo, other exceptions are only traced.
                    throw pgse;
                }
            }
            catch (XMSException pgse)
            {
                // Only XMSExceptions reach this undo; a failure here is not caught, so it replaces
                // the original exception.
                if (cancelSubscribe)
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "OpenSubscription() : Cancelling register subscriber command.");
                    options = CMQC.MQSO_ALTER;
                    // The register message is cleared and reused for the cancelling DeregSub.
                    subMessage.ClearMessage();
                    SendBrokerMessageInternal("DeregSub", options, sub, subMessage, null, false);
                }
                
                if (cancelDeferred)
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "OpenSubscription() : Cancelling Deferred deregister command.");
                    // Cancelled through session_, which is the session this call was given.
                    CancelDeferredMessage(session_, sub);
                }
                
                if (sub.SubscriberQueue != null && (sub.SubscriberQueue.IsOpen))
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "OpenSubscription() : Deleting/Closing subscription queue.");
                    try
                    {
                        // Only a non-shared queue is deleted and purged; a shared queue is just
                        // closed.
                        if (!sub.SharedQueue) // Don't want to close a Q we didn't make
                            sub.SubscriberQueue.CloseOptions = CMQC.MQCO_DELETE_PURGE;

                    sub.SubscriberQueue.Close();
                    }
                    catch (MQException mqe)
                    {
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "OpenSubscription() : Deletion/Close of subscription queue failed.");
                            Tr.Exception(tc, mqe);
                        }
                        // A queue close failure is attached as the linked exception of the error
                        // being rethrown.
                        pgse.LinkedException = mqe;
                    }
                }
                
                if (tc.DebugEnabled)
                    Tr.Exception(tc, pgse);
                throw pgse;
            }
            catch (Exception e)
            {
                // Non-XMS exceptions skip the broker undo and the queue close, and are only traced
                // and rethrown.
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "OpenSubscription() : Unexpected exception (non XMSException) recd.");
                    Tr.Exception(tc, e);
                }
                throw e;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "OpenSubscription()");
            }

            // Reached only on success, with the subscriber queue open and the correlation and
            // deferred ids set.
            return sub;
        } // end OpenSubscription
        
        // Private worker methods        
        /// <summary>
        /// Cancels a Deferred Messgae given the queue manager, subscription
        /// </summary>
        /// <param name="mqs">MQSession object.</param>
        /// <param name="sub">Subscription object.</param>
        private void CancelDeferredMessage(WmqSession mqs, WmqSubscription sub)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CancelDeferredMessage()");
            // Relies on DeferredMessageId having been set by an open or by DurableUnsubscribe
            // before this runs.
            mqs.QueueManager.SPICancelDeferred(sub.DeferredMessageId);
            if (tc.EntryEnabled) Tr.Exit(tc, "CancelDeferredMessage()");
        }        

        /// <summary>
        /// Reads the broker response for a sent command from the report queue and cleans up the subscriber queue.
        /// </summary>
        /// <param name="mqs">Current session object.</param>
        /// <param name="sub">Subscription object.</param>
        /// <param name="sentMessage">Message that has been sent to broker.</param>
        /// <returns>Response of last command.</returns>
        private WmqBrokerMsg CleanupUnconsumedMessages(WmqSession mqs, WmqSubscription sub, MQMessage sentMessage)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CleanupUnconsumedMessages()");

            WmqBrokerMsg response = null;
            MQQueue replyQueue = null;
            MQMessage xmsMessage = null;

            MQGetMessageOptions gmo = new MQGetMessageOptions();
            // The report queue is opened for shared input and browse, so the reply can be
            // inspected under a lock before it is removed.
            int options = CMQC.MQOO_INPUT_SHARED | CMQC.MQOO_BROWSE;

            try
            {
                if (mqs.Fiq == FiqEnabled)
                {
                    options |= CMQC.MQOO_FAIL_IF_QUIESCING;
                }
                /*
                 * Get a future response back... but specifically only want one relating to our sub command
                 */
                try
                {
                    replyQueue = mqs.QueueManager.AccessQueue(ReportQueue, options);
                    // Browse-next with lock leaves the reply on the queue but locked, so it is
                    // removed only after the cleanup below succeeds.
                    gmo.Options = CMQC.MQGMO_WAIT | CMQC.MQGMO_BROWSE_NEXT | CMQC.MQGMO_LOCK;

                    if (mqs.Fiq == FiqEnabled)
                        gmo.Options |= CMQC.MQGMO_FAIL_IF_QUIESCING;

                    // At command level 700 or above an extra get option, given as a raw number, is
                    // added; GetBrokerReponse does the same.
                    if (session_.QueueManager.CommandLevel >= 700)
                        gmo.Options |= 33554432;

                    // Waits up to the session's BrokerTimeout; if no reply arrives the get throws
                    // and is wrapped as CWSMQ0006.
                    gmo.WaitInterval = mqs.BrokerTimeout;
                    xmsMessage = new MQMessage();
                    // Matches the reply the broker correlated to the message id of the command
                    // just sent.
                    xmsMessage.CorrelationId = sentMessage.MessageId;
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "CleanupUnconsumedMessages() : Setting reponse correlationId = " + WMQXMSUtil.BytesToHex(sentMessage.MessageId));
                    replyQueue.Get(xmsMessage, gmo);
                }
                catch (MQException mqe)
                {
                    XMSException xmse = (XMSException) XMSErrUtil.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSMQ0006", new Object[2]{mqe, "WmqSubscriptionEngine.CleanupUnconsumedMessages (#1)"}, mqe, null, null, null);
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "CleanupUnconsumedMessages() : MQException caught");
                        Tr.Exception(tc, xmse);
                    }
                    throw xmse;
                }

                // Ensure message is checked before being discarded (use rc as well just in case)
                response = WmqBrokerMsg.FromMessage(xmsMessage);
                int cc = Int32.Parse(response.Get("MQPSCompCode"));
                int rc = Int32.Parse(response.Get("MQPSReason"));

                // A non-OK completion throws before any cleanup, leaving the locked reply on the
                // report queue until the queue is closed.
                if (cc != CMQC.MQCC_OK)
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "CleanupUnconsumedMessages() : Deregister Subscriber command failed, cc=" + cc + ", rc=" + rc);
                    
                    MQException wmqe = new MQException(cc, rc);
                    XMSException e = (XMSException) XMSErrUtil.NewException(typeof(XMSException),
                        "EXCEPTION_RECEIVED_CWSMQ0006", new Object[2]{wmqe, "WmqSubscriptionEngine.CleanupUnconsumedMessages (#2)"},
                        wmqe, null, null, null);
                    if (tc.DebugEnabled)
                        Tr.Exception(tc, e);
                    throw e;
                }

                /*
                 * Cleanup any unconsumed messages for that subscription.
                 */
                try
                {
                    // A shared queue keeps running for other subscribers, so only this
                    // subscription's messages are removed by correlation id; a non-shared queue is
                    // removed entirely.
                    if (sub.SharedQueue)
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc,"CleanupUnconsumedMessages() : SharedQueue, calling Cleanup.RemoveMessages()");
                        WmqCleanup.RemoveMessages(mqs.QueueManager, sub.QueueName, sub.CorrelationId);
                    }
                    else
                    {
                        WmqCleanup.RemoveDynamicQueue(mqs.QueueManager, sub.QueueName);
                    }
                }
                catch (Exception qe)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "CleanupUnconsumedMessages() : Exception caught whilst trying to clean the subscriber queue");
                        Tr.Exception(tc, qe);
                    }
                    throw qe;
                }
                
                // Remove the locked response message from the report queue
                try
                {                    
                    // Get under cursor takes the locked browsed message destructively; the tiny
                    // buffer of 1 byte with truncation accepted removes it without reading its
                    // body.
                    gmo.Options = CMQC.MQGMO_MSG_UNDER_CURSOR | CMQC.MQGMO_ACCEPT_TRUNCATED_MSG;
                    if (mqs.Fiq == FiqEnabled)
                        gmo.Options |= CMQC.MQGMO_FAIL_IF_QUIESCING;

                    replyQueue.Get(xmsMessage, gmo, 1);
                }
                catch (MQException mqe)
                {
                    // MQRC_TRUNCATED_MSG_ACCEPTED is the expected result of the 1-byte get and
                    // counts as success.
                    if (mqe.ReasonCode != MQC.MQRC_TRUNCATED_MSG_ACCEPTED)
                    {
                        XMSException xmse = (XMSException) XMSErrUtil.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSMQ0006", new Object[2]{mqe, "WmqSubscriptionEngine.CleanupUnconsumedMessages (#3)"}, mqe, null, null, null);
                        
                        if (tc.DebugEnabled)
                            Tr.Exception(tc, xmse);
                        
                        throw xmse;
                    }
                }

                // Returns the parsed reply so callers can inspect it; DurableUnsubscribe stores
                // it.
                return response;
            }
            finally
            {
                // Closed in every case, including failures, and close errors are only traced.
                if (replyQueue != null && (replyQueue.IsOpen))
                {
                    try
                    {
                        replyQueue.Close();
                    }
                    catch (MQException mqe)
                    {
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "CleanupUnconsumedMessages() : Exception closing report queue");
                            Tr.Exception(tc, mqe);
                        }
                    }
                }

                if (tc.EntryEnabled) Tr.Exit(tc, "CleanupUnconsumedMessages()");
            }
        } // end cleanupUnconsumedMessages

        /// <summary>
        /// Closes a subscription.
        /// </summary>
        /// <param name="sub">Subscription to close.</param>
        internal void CloseSubscription(WmqSubscription sub)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CloseSubscription()");
            // To stop the subscription, send a deregister command to the broker and
            // clean up any unconsumed messages.
            int options = 0;
            MQMessage subMessage = new MQMessage();
            // Taken before the work starts so the shared queue can be closed after the cleanup.
            MQQueue subQ = sub.SubscriberQueue;
            try
            {
                // Returns early without deregistering when the engine or session is already
                // closed.
                if (closed_ || session_.IsClosed)
                {
                    // If we have been closed, the subscription has already been removed from the
                    // broker and therefore there is no need to reattempt it.
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "CloseSubscription() : Null or closed session. Subscription should already be closed. Early return.");
                    return;
                }

                // 65536, raised to 65537 for a shared queue, whose correlation id is also sent so
                // the broker deregisters the right subscriber.
                options |= 65536;
                subMessage.MessageType = CMQC.MQMT_REQUEST;
                subMessage.Report = CMQC.MQRO_NONE;

                if (sub.SharedQueue)
                {
                    options++;
                    subMessage.CorrelationId = sub.CorrelationId;
                }

                try
                {
                    // Order is deregister, read reply and clear messages, close a shared queue,
                    // cancel the deferred message; a failure at any step stops the rest.
                    SendBrokerMessageInternal("DeregSub", options, sub, subMessage, null, false);
                }
                catch (Exception e)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "CloseSubscription() : MQPS_DEREGISTER_SUBSCRIBER command failed.");
                        Tr.Exception(tc, e);
                    }
                    throw e;
                }
                
                try
                {
                    // Reads the DeregSub reply by the message id of subMessage; a non-shared
                    // dynamic queue is deleted inside this call.
                    CleanupUnconsumedMessages(session_, sub, subMessage);
                }
                catch (Exception e)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "CloseSubscription() : Exception thrown dealing with broker response and subscriber queue cleanup");
                        Tr.Exception(tc, e);
                    }
                    throw e;
                }
                
                // Only a shared queue is closed here, since a non-shared queue was already removed
                // by the cleanup above.
                if (sub.SharedQueue && subQ != null && (subQ.IsOpen))
                {
                    try
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "CloseSubscription() : Closing subscription queue.");
                        subQ.Close();
                    }
                    catch (MQException mqe)
                    {
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "CloseSubscription() : Subscriber queue close failed.");
                            Tr.Exception(tc, mqe);
                        }
                        throw XMSErrUtil.NewException(typeof (XMSException), "EXCEPTION_RECEIVED_CWSMQ0006", new Object[2]{mqe, "WmqSubscriptionEngine.CloseSubscription"}, mqe, null, null, null);
                    }
                }
                
                try
                {
                    // Cancelled last, once the broker has already acknowledged the deregister.
                    CancelDeferredMessage(session_, sub);
                }
                catch (Exception e)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "CloseSubscription() : Exception caught removing deferred message");
                        Tr.Exception(tc, e);
                    }
                    throw e;
                }
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "CloseSubscription() - via exception");
                    Tr.Exception(tc, e);
                }
                throw e;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "CloseSubscription()");
            }
        } // end closeSubscription

        /// <summary>
        /// Builds the broker command header for a subscription, prepares the message's reply-to and
        /// format, and hands them to the header-level overload, which puts it and returns the
        /// message's correlation id.
        /// </summary>
        private byte[] SendBrokerMessageInternal(string command, int regOpts, WmqSubscription sub, MQMessage xmsMessage, MQPutMessageOptions pmo, bool deferred)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SendBrokerMessageInternal()");

            String subscriberDataFromUser = null; // Saved locally as it is needed several times
            String requestedBrokerSubscriberData = null;
            byte[] correlId = null; // Found correlId by this method
            WmqBrokerMsg comBrkrClientFolder = null;

            try
            {
                // The expected user data depends on broker-side selection: on with a non-blank
                // selector gives sel="escaped selector"; on with a blank one leaves null; off
                // gives "".
                subscriberDataFromUser = sub.Selector;
                int brokerMsgSelection = session_.Connection.BrokerMessageSelection;

                // This code is replicated in OpenDurableSubscription
                if (brokerMsgSelection == SelectorTypeBroker)
                {
                    if (subscriberDataFromUser != null && !subscriberDataFromUser.Trim().Equals(""))
                    {
                        requestedBrokerSubscriberData = "sel=\"" + sub.EscapeString(sub.Selector) + "\"";
                    }
                }
                else
                {
                    requestedBrokerSubscriberData = "";
                }
            
                // Construct the message to be sent to the broker
                try
                {
                    // Create the correct style header for the broker type one is connected to
                    if (session_.BrokerInfo.BrokerVersion == Rfh1BrokerVersion)
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "SendBrokerMessageInternal() : Creating RFH1 Message");
                        comBrkrClientFolder = new WmqRFH1BrokerMsg();
                    }
                    else
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "SendBrokerMessageInternal() : Creating RFH2 Message");
                        comBrkrClientFolder = new WmqRFH2BrokerMsg();
                    }

                    // The numeric options come first and VariableUserId is added on top; the
                    // stream, topic and queue fields follow.
                    comBrkrClientFolder.Set("MQPSCommand", command);
                    comBrkrClientFolder.setOption("MQPSRegOpts", regOpts);
                    comBrkrClientFolder.SetOption("MQPSRegOpts", "VariableUserId");
                    comBrkrClientFolder.Set("MQPSStreamName", sub.BrokerInfo.StreamQ);
                    comBrkrClientFolder.Set("MQPSTopic", sub.Topic);

                    // The queue manager name is sent only when both the session and the
                    // subscription have one, trimmed from the subscription's stored name.
                    if (session_.QueueManager != null && (session_.QueueManager.Name != null) && (sub.QmgrName != null))
                    {
                        comBrkrClientFolder.Set("MQPSQMgrName", sub.QmgrName.Trim());
                    }

                    // The queue name must not be null here, since Trim is called on it.
                    comBrkrClientFolder.Set("MQPSQName", sub.QueueName.Trim());

                    if (sub.Durable)
                    {
                        // Durable commands identify the subscription by its escaped full name.
                        String qualifiedSubscriberDataFromUser = sub.GetEscapedFullName();
                        comBrkrClientFolder.Set("MQPSSubName", qualifiedSubscriberDataFromUser);

                        if (command.Equals("DeregSub"))
                        {
                            // A durable DeregSub gets three more option values on top of those
                            // already set.
                            comBrkrClientFolder.setOption("MQPSRegOpts", 524288);
                            comBrkrClientFolder.setOption("MQPSRegOpts", 1048576);
                            comBrkrClientFolder.setOption("MQPSRegOpts", 65536);
                        }
                    }

                    // User data is set on every command except DeregSub, where it is removed.
                    if (!command.Equals("DeregSub"))
                    {
                        comBrkrClientFolder.Set("MQPSSubUserData", requestedBrokerSubscriberData);
                    }
                    else
                    {
                        comBrkrClientFolder.Unset("MQPSSubUserData");
                    }

                    // Apply the filter if it was set
                    if (brokerMsgSelection == SelectorTypeBroker && sub.Filter != null && sub.Filter.Length >0)
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "SendBrokerMessageInternal() : Setting filter to " + sub.Filter);
                        comBrkrClientFolder.Set("MQPSFilter", sub.Filter);
                    }
                }
                catch (Exception e)
                {
                    if (tc.DebugEnabled)
                    Tr.Exception(tc, e);
                    // Any failure while building the header becomes an IllegalStateException
                    // CWSMQ0129.
                    throw XMSErrUtil.NewException(typeof(IllegalStateException), "CANNOT_CREATE_BROKERMSG_CWSMQ0129", new Object[1]{e}, e, this, tc, null);
                }
                
                // Set up xmsMessage for forwarding to broker
                try
                {
                    // Null is allowed and a new message is made, although every caller here passes
                    // one.
                    if (xmsMessage == null)
                        xmsMessage = new MQMessage();

                    // Set up the reply queue,queueMgr strings
                    xmsMessage.ReplyToQueueManagerName = "";
                    xmsMessage.ReplyToQueueName = ReportQueue;
                    // The format set here is replaced by the header format when the overload
                    // writes the header.
                    xmsMessage.Format = comBrkrClientFolder.Format;
                    xmsMessage.CharacterSet = 819;
                }
                catch (MQException mqe)
                {
                    if (tc.DebugEnabled)
                        Tr.Exception(tc, mqe);
                    throw XMSErrUtil.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSMQ0006", new Object[2]{mqe, "WmqSubscriptionEngine.SendBrokerMessageInternal (#1)"}, mqe, null, null, null);
                }

                // Now put the message to the broker
                try
                {
                    // Durability is passed on so the overload adds the session identity for
                    // durable subscriptions.
                    correlId = SendBrokerMessageInternal(comBrkrClientFolder, xmsMessage, pmo, deferred, sub.Durable);
                }
                catch (Exception pce)
                {
                    throw pce;
                }
                
                // Leave the try now and return the correlId obtained
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled)
                    Tr.Exception(tc, e);
                throw e;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SendBrokerMessageInternal()");
            }

            // Returns the correlation id the message carries after the put.
            return correlId;
        }

        /// <summary>
        /// Adds version-specific and durable options to the header, writes it into the message,
        /// puts it on the broker control queue (deferred or normal), closes the queue and returns
        /// the message's correlation id.
        /// </summary>
        private byte[] SendBrokerMessageInternal(WmqBrokerMsg brokerMsg, MQMessage jmsMessage, MQPutMessageOptions pmo, bool deferred, bool durable)
        {
            MQSPIQueue broker = null;
            byte[] sessionName = null;
            byte[] jmsCorrId = null;
            
            if (tc.EntryEnabled) Tr.Entry(tc, "SendBrokerMessageInternal(WmqBrokerMsg, MQMessage, PMO, deferred, durable)");
            try
            {
                BrokerConnectionInfo brokerInformation = session_.BrokerInfo;

                try
                {
                    // Only RegSub commands under broker versions V1 and V2 get these extra
                    // options.
                    if (brokerMsg.Get("MQPSCommand") == "RegSub")
                    {
                        if (session_.Connection.BrokerVersion == WMQConstants.WMQ_BROKER_V1 || session_.Connection.BrokerVersion == WMQConstants.WMQ_BROKER_V2)
                        {
                            // NonPers is added for non-durable subscribers, and DupsOK when the
                            // session uses DupsOkAcknowledge.
                            if (!durable)
                                brokerMsg.SetOption("MQPSRegOpts", "NonPers");
                            if (session_.AcknowledgeMode == AcknowledgeMode.DupsOkAcknowledge)
                                brokerMsg.SetOption("MQPSRegOpts", "DupsOK");
                        }
                    }
                }
                catch (Exception e)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "SendBrokerMessageInternal(WmqBrokerMsg, ...) : Exception thrown attempting to set nonPersistent and DupsOk options");
                        Tr.Exception(tc, e);
                    }
                    throw e;
                }
                
                // Now mechanically send the message off
                try
                {
                    try
                    {
                        if (durable)
                        {
                            // Durable commands carry the session name in hex as MQPSSubIdentity,
                            // so the session name must already exist.
                            sessionName = session_.SessionName;
                            brokerMsg.Set("MQPSSubIdentity", WMQXMSUtil.BytesToHex(sessionName));
                            brokerMsg.SetOption("MQPSRegOpts", "VariableUserId");
                        }

                        // The header is written into the message before the reply-to fields and
                        // format are set on it.
                        brokerMsg.WriteToMessage(jmsMessage);

                        jmsMessage.ReplyToQueueManagerName = "";
                        jmsMessage.ReplyToQueueName = ReportQueue;
                        jmsMessage.Format = brokerMsg.HeaderFormat;
                        jmsMessage.CharacterSet = 819;
                    }
                    catch (MQException mqe)
                    {
                        if (tc.DebugEnabled)
                            Tr.Exception(tc, mqe);
                        throw XMSErrUtil.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSMQ0006", new Object[2]{mqe, "WmqSubscriptionEngine.SendBrokerMessageInternal (#2)"}, mqe, null, null, null);
                    }

                    try
                    {
                        int openOptions = CMQC.MQOO_OUTPUT;
                        MQSPIQueueManager mq = session_.QueueManager;

                        // A null pmo is replaced with defaults, so the fail-if-quiescing flag can
                        // be added to it.
                        if(pmo == null)
                            pmo = new MQPutMessageOptions();

                        if (session_.Fiq == FiqEnabled)
                        {
                            openOptions |= CMQC.MQOO_FAIL_IF_QUIESCING;
                            pmo.Options |= CMQC.MQPMO_FAIL_IF_QUIESCING;
                        }

                        // Both paths open the same control queue on the broker's queue manager;
                        // only the put differs, deferred or normal.
                        if (deferred)
                        {
                            broker = mq.AccessSPIQueue(brokerInformation.ControlQ, openOptions, brokerInformation.QMName, null, null);
                            broker.SPIDeferredPut(jmsMessage, pmo);
                        }
                        else
                        {
                            broker = mq.AccessSPIQueue(brokerInformation.ControlQ, openOptions, brokerInformation.QMName, null, null);
                            broker.Put(jmsMessage, pmo);
                        }
                    }
                    catch (MQException mqe)
                    {
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "SendBrokerMessageInternal(WmqBrokerMsg, ...) : Failed to MQPUT broker command");
                            Tr.Exception(tc, mqe);
                        }
                        throw XMSErrUtil.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSMQ0006", new Object[2]{mqe, "WmqSubscriptionEngine.SendBrokerMessageInternal (#3)"}, mqe, null, null, null);
                    }

                    // Read after the put, so an id the queue manager generated because of the put
                    // options is the one returned.
                    jmsCorrId = jmsMessage.CorrelationId;
                    
                    // Now we have successfully sent the message off the broker, all we need to
                    // do is tidy up the broker connection.
                    try
                    {
                        // A close failure is thrown as CWSMQ0006 even though the command was
                        // already put.
                        broker.Close();
                    }
                    catch (MQException mqe)
                    {
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "SendBrokerMessageInternal(WmqBrokerMsg, ...) : Failed to close broker queue");
                            Tr.Exception(tc, mqe);
                        }
                        throw XMSErrUtil.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSMQ0006", new Object[2]{mqe, "WmqSubscriptionEngine.SendBrokerMessageInternal (#4)"}, mqe, null, null, null);
                    }
                }
                catch (Exception e)
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "SendBrokerMessageInternal(WmqBrokerMsg, ...) : Failed to put message to broker queue");
                    throw e;
                }
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled)
                    Tr.Exception(tc, e);
                throw e;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SendBrokerMessageInternal(WmqBrokerMsg, MQMessage, PMO, deferred, durable)");
            }

            // May be the message's default correlation id when the caller neither set one nor
            // asked for a new one.
            return jmsCorrId;
        }
        
        /// <summary>
        /// Waits for the broker's reply to a sent command on the report queue and parses it into a
        /// header object of the session's broker version. The reply queue is opened once and cached
        /// on the session.
        /// </summary>
        private WmqBrokerMsg GetBrokerReponse(MQMessage sentMessage, bool fullResponseRequested)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetBrokerReponse()");
            WmqBrokerMsg response = null;
            MQMessage xmsMessage = null;
            bool msgMatchesRequest = false;
            xmsMessage = new MQMessage();
            
            // Matches the reply the broker correlated to the message id of the command that was
            // sent.
            xmsMessage.CorrelationId = sentMessage.MessageId;
            
            // Ensure the reply queue is open before we try listening on it
            if ((session_.ReplyQ == null) || (!session_.ReplyQ.IsOpen))
            {
                try
                {
                    // A failure opening the reply queue becomes CWSMQ0183, traced and rethrown.
                    int openOptions = CMQC.MQOO_INPUT_AS_Q_DEF;
                    
                    if (session_.Fiq == FiqEnabled)
                    {
                        openOptions |= CMQC.MQOO_FAIL_IF_QUIESCING;
                    }
                    
                    // Cached on the session so later calls reuse the open queue.
                    session_.ReplyQ = session_.QueueManager.AccessQueue(ReportQueue, openOptions);
                }
                catch (MQException mqe)
                {
                    XMSException xmse = (XMSException) XMSErrUtil.NewException(typeof (XMSException), "QUEUE_CLOSED_CWSMQ0183", new Object[0], mqe, null, null, null);
                    if (tc.DebugEnabled)
                        Tr.Exception(tc, xmse);
                    if (tc.EntryEnabled) Tr.Exit(tc, "GetBrokerReponse() via Exception");
                    throw xmse;
                }
            }
            
            // Wait for a response for the broker timeout
            MQGetMessageOptions gmo = new MQGetMessageOptions();
            // Waits for up to BrokerTimeout, and at command level 700 or above adds the same extra
            // raw get option as the cleanup method.
            gmo.Options = CMQC.MQGMO_WAIT;

            if (session_.QueueManager.CommandLevel >= 700)
            {
                gmo.Options |= 33554432;
            }
            gmo.WaitInterval = session_.BrokerTimeout;

            if (tc.DebugEnabled)
                Tr.Debug(tc, "GetBrokerReponse() : BrokerTimeout = " + session_.BrokerTimeout);

            if (session_.Fiq == FiqEnabled)
                gmo.Options |= CMQC.MQGMO_FAIL_IF_QUIESCING;
            
            // Get messages from the report queue until one can be read as a broker response
            while(!msgMatchesRequest)
            {
                try
                {
                    // A destructive get; a timeout or any other MQ error becomes CWSMQ0006.
                    session_.ReplyQ.Get(xmsMessage, gmo);
                }
                catch (MQException mqe)
                {
                    XMSException xmse = (XMSException) XMSErrUtil.NewException(typeof(XMSException),
                        "EXCEPTION_RECEIVED_CWSMQ0006", new Object[2]{mqe, "WmqSubscriptionEngine.GetBrokerReponse"}, mqe, null, null, null);
                    if (tc.DebugEnabled)
                        Tr.Exception(tc, xmse);
                    if (tc.EntryEnabled) Tr.Exit(tc, "GetBrokerReponse() via Exception");
                    throw xmse;
                }
                
                // Create the correct style header for the broker type one is connected to
                if (session_.BrokerInfo.BrokerVersion == Rfh1BrokerVersion)
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "GetBrokerReponse() : Creating RFH1 Message");
                    response = new WmqRFH1BrokerMsg();
                }
                else // RFH2
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "GetBrokerReponse() : Creating RFH2 Message");
                    response = new WmqRFH2BrokerMsg();
                }
                
                try
                {
                    // The first message that parses as a header ends the loop; one that does not
                    // parse has already been taken off the queue and is dropped.
                    response.InitialiseFromMessage(xmsMessage);
                    msgMatchesRequest = true;
                }
                catch (Exception)
                {
                    // A fresh message is used for the next get, so it carries no correlation id
                    // from the request.
                    xmsMessage = new MQMessage();
                    msgMatchesRequest = false;
                }
            }
            
            if (tc.EntryEnabled) Tr.Exit(tc, "GetBrokerReponse()");
            // Returns the parsed reply; callers read its completion code, reason and fields.
            return response;
        }
    } // end class WMQSubscriptionEngine
}
