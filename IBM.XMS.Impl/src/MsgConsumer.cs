using System;
using System.Collections;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Impl
{
    /// <summary>
    /// This is the class that implements the IBM.XMS.IMessageConsumer interface.<br></br>
    /// <br></br>
    /// <b>Message Delivery Behaviour</b> - this class also provides supports for the IBM.XMS.IMessageConsumer.MessageListener property.<br></br>
    /// <br></br>
    /// If the property MessageListener is set with an instance of a class implementing the
    /// IBM.XMS.IMessageListener.OnMessage interface, then the Consumer becomes asynchronous.<br></br>
    /// Messages are delivered to the class as they arrive at the Consumer instead of waiting for a message consumer to request it (asynchronously).<br></br>
    /// <br></br>
    ///  The application should ensure that the Connection is closed once it has finished receiving messages.<br></br>
    /// </summary>
    /// <seealso cref="IBM.XMS.IMessageListener"></seealso>
    internal class MsgConsumer :
     PropertyContext,
     IMessageConsumer,
     IPropertyContext,
     IDisposable
    {
        //Private tracing instance of this class.
        private static readonly TraceComponent tc =
            Tr.Register(typeof(MsgConsumer),
                "XmsExternal",
                "IBM.XMS.NLS.CWSIAXMSMessages");

        //Underlying Core API instance.
        private IConsumerSession coreConsumerSession_;
        private AsynchConsumeMessagesCallback consumeMsgsCallback_;
        private bool consumeMsgsCallbackRegistered_;
        private ISICoreConnection coreConnection_;
        private MessageListener msgCallback_;

        // Private lock used while delivering a message asynchronously to the application.
        private readonly object sessionLock_ = new object();

        private readonly object closedLock_ = new object();

        // Boolean to indicate whether the consumer is open or not.
        private bool closed_;

        // Reference back to the Session.
        private Session session_;

        /// <summary>
        /// This is taken from the parent session at start up so that any changes to the session ack
        /// settings later on will not affect us.
        /// </summary>
        private readonly AcknowledgeMode sessionAckMode_;

        // The properties with which this consumer was created.
        private ConsumerProperties props_;

        /// <summary>
        /// The Session has created an object used to control inter-thread access.  The session object
        /// is passed to the Consumer, and the Consumer uses the same object.
        /// </summary>
        /// <seealso cref="Session.SessionSyncLock"></seealso>
        private readonly object sessionSyncLock_;

        private SelectionCriteriaFactory selectionCriteriaFactory_;
        /// <summary>
        /// Protected access to customised property handling.
        /// </summary>
        protected PropertyContextAccessorMap propAccessors =
            new PropertyContextAccessorMap();

        internal MsgConsumer(ISICoreConnection coreConnection, Session newSession, ConsumerProperties newProps)
        {
            try
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "ctor(ISICoreConnection, Session, Object, ConsumerProperties)");
                if (tc.DebugEnabled)
                {
                    string debugData = "coreConnection = {0}\n" +
                                        "theDest = {1}\n" +
                                        "sel = {2}\n" +
                                        "noL = {3}" +
                                        "newSession = {4}\n";
                    string str = String.Format(debugData, coreConnection, newProps.Destination, newProps.Selector, newProps.NoLocal, newSession);
                    Tr.Debug(tc, "ctor(): " + str);
                }

                props_ = newProps;
                coreConnection_ = coreConnection;
                session_ = newSession;
                // The consumer shares the session's lock object, so receives and listener changes
                // are serialised with the rest of the session's work.
                sessionSyncLock_ = session_.SessionSyncLock;

                #region Work out what kind of session to create.
                Destination dest = (Destination)props_.Destination;
                try
                {
                    // Get the Selection Criteria Factory.
                    selectionCriteriaFactory_ = SelectionCriteriaFactory.Instance;
                }
                catch (SIErrorException e)
                {
                    throw XMSErrUtil.NewException(
                        typeof(XMSException),
                        "EXCEPTION_RECEIVED_CWSIA0085",
                        null,
                        e,
                        this,
                        tc,
                        "XMS_IMPL_7");
                }

                if (dest is ITopic)
                {
                    props_.DestinationType = CoreDestinationType.TOPIC;
                    if (props_.SupportsMultipleConsumers)
                        props_.ReadAhead = false;
                    else
                        props_.ReadAhead = false;
                }
                else
                {
                    props_.DestinationType = CoreDestinationType.Queue;
                    props_.ReadAhead = false;
                }

                // Perform overlap calculation. Connection -gt- Destination -gt- Default.
                int newReadAhead = dest.ReadAhead;

                // Readahead is disabled for anything other than bindings connections.
                if (((Connection)session_.Connection).ConnType
                        != ConnectionType.TransportType_Bindings)
                {
                    props_.ReadAhead = false;
                }
                else if (newReadAhead == -1)
                {
                    // Value is not set on Destination.
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "ctor(): Inherit read ahead from Connection.");

                    IDictionary passThruProps = session_.PassThruProps;
                    // This cast assumes the pass-through map always holds an int under this key in
                    // bindings mode. A missing key or another type fails the unboxing.
                    int passThruReadAhead = (int)passThruProps["XMSC_WPM_READ_AHEAD"];
                    // A pass-through value of -2 means read-ahead was not set on the connection. 1
                    // turns read-ahead on, and any other value turns it off.
                    if (passThruReadAhead == -2)
                    {
                        // Value was not set on connection - we leave consumer at it's
                        // current setting.
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "ctor(): Connection said keep defaults.");
                    }
                    else
                    {
                        // Explicitly set on connection,
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "ctor(): Connection explicitly set readAhead: " + newReadAhead);

                        props_.ReadAhead = (passThruReadAhead == 1);
                    }
                }
                else
                {
                    // We got readAhead from the destination.
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "ctor(): Destination explicitly set readAhead: " + newReadAhead);

                    // was explicitly set
                    props_.ReadAhead = (newReadAhead == 1);
                }

                #endregion

                #region Store ack mode from parent session
                // Our ack mode is the same as our parent session.
                sessionAckMode_ = session_.AcknowledgeMode;

                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "ctor(): acknowledge mode: " + this.sessionAckMode_);
                }
                #endregion

                #region Reliability settings
                props_.Reliability = Reliability.Default;

                // Auto and DupsOk acknowledgement turn express recoverability off.
                // Client-acknowledge and transacted sessions keep it on.
                bool recovExpress = true;
                if (sessionAckMode_ == AcknowledgeMode.AutoAcknowledge || sessionAckMode_ == AcknowledgeMode.DupsOkAcknowledge)
                {
                    recovExpress = false;
                }
                props_.RecovExpress = recovExpress;
                #endregion
                #region Setup the core consumer
                // The core consumer must exist before Start or Stop. Both do nothing when it is
                // null.
                coreConsumerSession_ = CreateCoreConsumerSession(coreConnection_, props_);

                // If we are already in a started state, make sure we start this consumer straight away.
                if (session_.State == Session.SessionState.Started)
                {
                    if (tc.EntryEnabled)
                    {
                        Tr.Debug(tc, "ctor(): Start consumer because connection was already started.");
                    }
                    Start();
                }
                else
                {
                    // Otherwise ensure the consumer is stopped.
                    Stop();
                }
                #endregion
                // Add our get and set Object property mappings to the accessors.
                propAccessors.AddMapping(this, "XMSC_IS_SUBSCRIPTION_MULTICAST", "IsSubscriptionMulticast", typeof(bool));
                propAccessors.AddMapping(this, "XMSC_IS_SUBSCRIPTION_RELIABLE_MULTICAST", "IsSubscriptionReliableMulticast", typeof(bool));
                propAccessors.AddMapping(this, "XMSC_NOLOCAL", "NoLocal", typeof(bool));
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ctor(ISICoreConnection, Session, Object, ConsumerProperties)");
            }
        }

        /// <summary>
        /// Gets an object property from the message consumer.
        /// </summary>
        /// <param name="name">Property's name.</param>
        /// <returns>Property's value.</returns>
        public override object GetObjectProperty(string name)
        {
            try
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "GetObjectProperty()");
                if (tc.DebugEnabled) Tr.Debug(tc, "GetObjectProperty(): name = " + name);
                // Check the property is non-null.
                CheckPropName(name, "GetObjectProperty");
                // Check for custom accessor methods.
                object resultValue = null;
                bool customAccessorExecuted = propAccessors.ExecuteGet(name, out resultValue);
                if (!(customAccessorExecuted))
                {
                    // Get the actual property from the properties object.
                    resultValue = props_[name];
                }
                if (tc.DebugEnabled) Tr.Debug(tc, "GetObjectProperty(): value = " + resultValue);
                return resultValue;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "GetObjectProperty()");
            }
        }

        /// <summary>
        /// Sets an object property of the message consumer.
        /// </summary>
        /// <param name="name">Property's name.</param>
        /// <param name="value">Property's value.</param>
        public override void SetObjectProperty(string name, object value)
        {
            try
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "SetObjectProperty()");
                if (tc.DebugEnabled) Tr.Debug(tc, "SetObjectProperty(): name = " + name);
                if (tc.DebugEnabled) Tr.Debug(tc, "SetObjectProperty(): value = " + value);
                // Check the property is non-null.
                CheckPropName(name, "SetObjectProperty");
                // Check for custom accessor methods.
                bool customAccessorExecuted = propAccessors.ExecuteSet(name, value);
                if (!(customAccessorExecuted))
                {
                    // Set the actual property from within the properties object.
                    props_[name] = value;
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SetObjectProperty()");
            }
        }

        #region IBM.XMS.IMessageConsumer implementations

        #region Properties
        /// <summary>
        /// The message selector with which the message consumer was created.
        /// </summary>
        /// <see cref="IBM.XMS.IMessageConsumer.MessageSelector"></see>
        public String MessageSelector
        {
            get
            {
                try
                {
                    if (tc.EntryEnabled) Tr.Entry(tc, "MessageSelector.get_()");
                    // Check that the Consumer is still not closed,
                    // if it is then throw exception.
                    CheckClosed();
                    String messageSelector = props_.Selector;
                    if (tc.DebugEnabled) Tr.Debug(tc, "MessageSelector.get(): msg. selector = " + messageSelector);
                    // Return the message selector String.
                    return messageSelector;
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "MessageSelector.get()");
                }
            }
        }

        /// <summary>
        /// Gets the destination associated with this message consumer.
        /// </summary>
        /// <see cref="IBM.XMS.IMessageConsumer.Destination"></see>
        public IDestination Destination
        {
            get
            {
                try
                {
                    if (tc.EntryEnabled) Tr.Entry(tc, "Destination.get()");
                    // Check that the Consumer is still not closed,
                    // if it is then throw exception.
                    CheckClosed();
                    IDestination d = props_.Destination;
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "Destination.get(): returing destination = " + d);
                    // Return the Destination
                    return d;
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "Destination.get()");
                }
            }
        }
        #endregion
        /// <summary>
        /// Closes the Consumer.<br></br>
        /// <br></br>
        /// This method is an indication to the underlying messaging system that any resources
        /// associated with this consumer can be released.<br></br>
        /// <br></br>
        /// Once a consumer has been closed, access to any of its methods will cause
        /// an exception to be thrown.<br></br>
        /// </summary>
        /// <see cref="IBM.XMS.IMessageConsumer.Close()"></see>
        public void Close()
        {
            try
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Close()");
                Dispose();
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "Close()");
            }
        }

        /// <summary>
        /// Gets or sets the message listener for the message consumer.<br></br>
        /// Setting the message listener to null means that this message consumer has no message handler.
        /// </summary>
        /// <see cref="IBM.XMS.IMessageConsumer.MessageListener"></see>
        public MessageListener MessageListener
        {
            get
            {
                try
                {
                    if (tc.EntryEnabled) Tr.Entry(tc, "MessageListener.get()");
                    // Check that the Consumer is still not closed,
                    // if it is then throw exception.
                    CheckClosed();
                    // Return the current message callback instance.
                    return msgCallback_;
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "MessageListener.get()");
                }
            }
            set
            {
                try
                {
                    if (tc.EntryEnabled) Tr.Entry(tc, "MessageListener.set()");

                    // The listener is switched under the shared session lock, so the core callback
                    // registration and the session's sync/async registration change together, with
                    // no receive running in between.
                    lock (sessionSyncLock_)
                    {
                        // Check that the Consumer is still not closed,
                        // if it is then throw exception.
                        CheckClosed();

                        // If user destroy the active-mode by setting the XMSMessageListener property to null.
                        if (value == null)
                        {
                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "MessageListener.set(): Request to deregister asynchronous message callback.");

                            // Clearing the listener takes the consumer out of asynchronous mode.
                            // The session then records it as synchronous, so receive calls pass
                            // CheckSynchronousUsage.
                            RemoveAsyncHandler();

                            session_.RegisterSyncConsumer(this);
                        }
                        // Active-mode - we have a valid XMSMessageHandler object to set.
                        else
                        {
                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "MessageListener.set(): Application has supplied a handler to register.");

                            // Register with the core layer.
                            SetAsyncHandler(value);

                            // Register with the session.
                            session_.RegisterAsyncConsumer(this);
                        }
                    }
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "MessageListener.set()");
                }
            }
        }

        /// <summary>
        /// This receive method provides a non-blocking attempt to receieve a message
        /// on this consumer. The attempt either succeeds, having received a message
        /// or fails and returns null.
        /// </summary>
        /// <returns>See summary documentation.</returns>
        /// <see cref="IBM.XMS.IMessageConsumer.ReceiveNoWait()"></see>
        public IMessage ReceiveNoWait()
        {
            try
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "ReceiveNoWait()");
                // Synchronise this session's message consumption methods.
                lock (sessionSyncLock_)
                {
                    // Check that the Consumer is still not close,
                    // if it is then throw exception.
                    CheckClosed();
                    // Check that session is in synchronous mode - asynch sessions and sync msg consumption are not allowed to mix.
                    session_.CheckSynchronousUsage("ReceiveNoWait");
                    // Only get the incoming message if this session has been started,
                    // eg. by a call to start() on the connection object.
                    if (session_.State == Session.SessionState.Started)
                    {
                        IMessage incomingMessage = ReceiveInboundMessage(-1L);
                        if (tc.DebugEnabled) Tr.Debug(tc, "ReceiveNoWait(): Returning message : " + incomingMessage);
                        return incomingMessage;
                    }
                    else
                    {
                        if (tc.DebugEnabled) Tr.Debug(tc, "ReceiveNoWait(): Consumer not started. Returning null.");
                        return null;
                    }
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReceiveNoWait()");
            }
        }

        /// <summary>
        /// Receive a message for the consumer with a wait for a time of milliseconds to get
        /// the message specified by the timeout parameter.
        /// </summary>
        /// <param name="timeout"></param>
        /// <see cref="IBM.XMS.IMessageConsumer.Receive(long)"></see>
        public IMessage Receive(long timeout)
        {
            try
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Receive(long)");

                lock (sessionSyncLock_)
                {
                    CheckClosed();
                    session_.CheckSynchronousUsage("Receive");
                    long newTimeout = timeout;
                    // A timeout of -1 here takes the no-wait path, and 0 blocks indefinitely, just
                    // as in Receive(). Values outside the int range do not survive the cast
                    // unchanged.
                    IMessage fromConsumer = ReceiveInboundMessage((int)newTimeout);
                    if (tc.DebugEnabled) Tr.Debug(tc, "Receive(long): Returning message: " + fromConsumer);
                    return fromConsumer;
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "Receive(long)");
            }
        }

        /// <summary>
        /// Waits until a message has been consumed from this destination or
        /// until the current message consumer is closed.
        /// </summary>
        /// <returns>See summary description.</returns>
        /// <see cref="IBM.XMS.IMessageConsumer.Receive()"></see>
        public IMessage Receive()
        {
            try
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Receive()");

                lock (sessionSyncLock_)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "Receive(): Got sessionSyncLock_.");
                    }

                    CheckClosed();
                    session_.CheckSynchronousUsage("Receive");

                    // Zero is the timeout value to say block forever.
                    IMessage fromConsumer = ReceiveInboundMessage(0L);
                    if (tc.DebugEnabled) Tr.Debug(tc, "Receive(): Returning message: " + fromConsumer);
                    return fromConsumer;
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "Receive()");
            }
        }
        #endregion

        #region IDisposable implementations

        /// <summary>
        /// Releases any resources associated with this consumer.
        /// </summary>
        /// <see cref="IBM.XMS.IMessageConsumer.Close()"></see>
        public void Dispose()
        {
            try
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Dispose()");
                Dispose(true);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "Dispose()");
            }
        }

        /// <summary>
        /// Virtual method through which derived classes can implement specific behaviour.
        /// </summary>
        /// <param name="disposing">True if not called from the finalizer.</param>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Dispose(bool)");
                if (disposing)
                {
                    // Lock before checking the consumer is closed so that two simultaneous threads
                    // calling close will close consumer neatly.
                    lock (closedLock_)
                    {
                        // Check that the consumer has not already been closed.
                        if (!(closed_))
                        {
                            // Stop the consumer first.
                            Stop();
                            // Close the underlying core API consumer.
                            if (coreConsumerSession_ != null)
                            {
                                try
                                {
                                    coreConsumerSession_.Close();
                                }
                                catch (SIException sie)
                                {
                                    // A failure from the core close is turned into an exception
                                    // that is built but not thrown. Teardown goes on and the
                                    // consumer is still marked closed.
                                    XMSErrUtil.NewException(
                                        typeof(XMSException),
                                        "EXCEPTION_RECEIVED_CWSIA0085",
                                        new object[2]
                                            {sie, "MsgConsumer.Dispose"},
                                        sie,
                                        this,
                                        tc,
                                        null);
                                }
                                coreConsumerSession_ = null;

                                // Release references to the callbacks.
                                consumeMsgsCallback_ = null;

                                msgCallback_ = null;
                            }
                            // Remove this consumer object from the session pool
                            // and indicate that this consumer has been closed.
                            session_.RemoveConsumer(this);
                            closed_ = true;
                        }
                        else
                        {
                            if (tc.DebugEnabled) Tr.Debug(tc, "Dispose(bool): Already closed.");
                        }
                    }
                }
                else
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "Dispose(bool): Called from finalizer.");
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "Dispose(bool)");
            }
        }
        #endregion

        #region Private and Internal methods

        /// <summary>
        /// This method is called by the constructor of the class to create a consumer object
        /// in the core API.
        /// </summary>
        /// <param name="coreConn"></param>
        /// <param name="props"></param>
        /// <returns></returns>
        protected virtual IConsumerSession CreateCoreConsumerSession(ISICoreConnection coreConn, ConsumerProperties props)
        {
            try
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "CreateCoreConsumer()");

                Destination dest = (Destination)props.Destination;
                ISelectionCriteria selCriteria = null;
                ISIDestinationAddress destAddress = null;

                try
                {
                    // The selector uses JMS syntax and the destination's discriminator. A bad
                    // selector is reported from the consumer-session call below as
                    // InvalidSelectorException.
                    selCriteria = selectionCriteriaFactory_.CreateSelectionCriteria(
                                    dest.DestDiscrim,
                                    props.Selector,
                                    SelectorDomain.Jms);
                    ISIDestinationAddress initialDestinationAddress = dest.ConsumerSIDestinationAddress;
                    // A fresh address is built from the destination's name and bus, so the
                    // multicast flags set below do not change the destination's own address.
                    destAddress = Message.DestinationAddressFactory.CreateSIDestinationAddress(
                                    initialDestinationAddress.DestinationName,
                                    initialDestinationAddress.BusName);

                    // For direct connections the multicast settings are
                    // taken from the destination or the connection.
                    if (((Connection)session_.Connection).ConnType == ConnectionType.TransportType_Direct)
                    {
                        // Take multicast settings from destination
                        int multicast = dest.GetIntProperty("multicast");
                        // A destination multicast value of -1 defers to the connection. A missing
                        // connection value means 0 (off), a string is parsed, and anything else
                        // must unbox as int.
                        if (multicast == -1)
                        {
                            // Destination left settings to overlap onto connection.
                            Object passThruValue = session_.PassThruProps["multicast"];

                            // passThruValue could be any type
                            // and may turn out to be unset.
                            if (passThruValue == null)
                            {
                                // No connection level multicast setting either. Undefined.
                                multicast = 0;
                            }
                            else if (passThruValue is String)
                            {
                                multicast = Convert.ToInt32(passThruValue);
                            }
                            else
                            {
                                multicast = (int)passThruValue;
                            }
                        }
                        // Any non-zero value enables multicast. Reliability follows bits 1 and 4,
                        // for example: 1 → reliable, 2 → multicast but not reliable, 5 → reliable.
                        destAddress.MulticastEnabled = (multicast != 0);
                        destAddress.ReliableMulticast = ((multicast & 5) != 0);
                    }
                }
                catch (SIErrorException e)
                {
                    throw XMSErrUtil.NewException(
                        typeof(XMSException),
                        "EXCEPTION_RECEIVED_CWSIA0085",
                        null,
                        e,
                        this,
                        tc,
                        "XMS_IMPL_8");
                }
                try
                {
                    IConsumerSession consumerSession = coreConn.CreateConsumerSession(destAddress,
                                    props.DestinationType,
                                    selCriteria,
                                    props.Reliability,
                                    props.ReadAhead,
                                    props.NoLocal,
                                    props.UnrecoverableReliability,
                                    false, null);
                    // Recalculate multicast settings from the core.
                    props_["XMSC_IS_SUBSCRIPTION_MULTICAST"] = consumerSession.MulticastEnabled;
                    props_["XMSC_IS_SUBSCRIPTION_RELIABLE_MULTICAST"] = consumerSession.MulticastReliable;
                    props_["XMSC_NOLOCAL"] = props.NoLocal;
                    return consumerSession;
                }
                catch (SISelectorSyntaxException se)
                {
                    throw XMSErrUtil.NewException(typeof(InvalidSelectorException),
                                            "INVALID_SELECTOR_CWSIA0083",
                                            null,
                                            se,
                                            this,
                                            tc,
                                            null);
                }
                catch (SINotAuthorizedException nae)
                {
                    // An authorisation failure is reported with a topic or queue message depending
                    // on the destination type set in the constructor.
                    string qOrT;
                    if (props.DestinationType == CoreDestinationType.TOPIC)
                        qOrT = "NOT_A_TOPIC_CWSIA0087";
                    else
                        qOrT = "NOT_A_QUEUE_CWSIA0086";
                    throw XMSErrUtil.NewException(typeof(SecurityException),
                                            qOrT,
                                            new object[] { dest },
                                            nae,
                                            this,
                                            tc,
                                            null);
                }
                catch (SINotPossibleInCurrentConfigurationException nce)
                {
                    throw XMSErrUtil.NewException(typeof(InvalidDestinationException),
                                            "MC_CREATE_FAILED_CWSIA0086",
                                            new object[] { dest },
                                            nce,
                                            this,
                                            tc,
                                            null);
                }
                catch (SITemporaryDestinationNotFoundException tdnfe)
                {
                    throw
                        XMSErrUtil.NewException(
                            typeof(SecurityException),
                            "MC_CREATE_FAILED_CWSIA0086",
                            new object[] { dest.Name },
                            tdnfe,
                            this,
                            tc,
                            null);
                }
                catch (SIIncorrectCallException ice)
                {
                    throw XMSErrUtil.NewException(typeof(XMSException),
                        "EXCEPTION_RECEIVED_CWSIA0085",
                        new object[] {ice, "MsgConsumer.CreateCoreConsumer (#6)"},
                        ice, this, tc, "XMS_IMPL_9");
                }
                catch (SIException e)
                {
                    throw XMSErrUtil.NewException(typeof(XMSException),
                    "EXCEPTION_RECEIVED_CWSIA0085",
                            new object[2] {e, "MsgConsumer.CreateCoreConsumer (#5)"},
                            e,
                            this,
                            tc,
                            null);
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "CreateCoreConsumer()");
            }
        }

        protected internal void Start()
        {
            try
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Start()");
                if (coreConsumerSession_ != null)
                {
                    try
                    {
                        // Passing false means the start does not ask for immediate delivery on the
                        // calling thread, matching the asynchronous registration.
                        coreConsumerSession_.Start(false);
                    }
                    catch (SIException sie)
                    {
                        throw XMSErrUtil.NewException(typeof(XMSException),
                                            "EXCEPTION_RECEIVED_CWSIA0085",
                                            new object[2] {sie, "MsgConsumer.Start"},
                                            sie,
                                            this,
                                            tc,
                                            null);
                    }
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "Start()");
            }
        }

        protected internal void Stop()
        {
            try
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Stop()");
                if (coreConsumerSession_ != null)
                {
                    try
                    {
                        coreConsumerSession_.Stop();
                    }
                    catch (SIException sie)
                    {
                        throw XMSErrUtil.NewException(typeof(XMSException),
                                            "EXCEPTION_RECEIVED_CWSIA0085",
                                            new object[2] {sie, "MsgConsumer.Stop"},
                                            sie,
                                            this,
                                            tc,
                                            null);
                    }
                }
                else
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "Stop(): coreConsumerSession_ is null, already closed?");
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "Stop()");
            }
        }

        // Validate the consumer is not in the closed state, if it is then throw exception.
        internal void CheckClosed()
        {
            try
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "CheckClosed()");
                lock (closedLock_)
                {
                    // The check holds the same lock as Dispose, so it cannot see a consumer
                    // halfway through closing.
                    if (closed_)
                    {
                        throw XMSErrUtil.NewException(typeof(IllegalStateException),
                                                "CONSUMER_CLOSED_CWSIA0081",
                                                null,
                                                null,
                                                this,
                                                tc,
                                                null);
                    }
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "CheckClosed()");
            }
        }

        // Covers async - establish the consumer (ie register the consumer).
        private void SetAsyncHandler(MessageListener callback)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "SetAsyncHandler()");

            try
            {
                try
                {
                    // Stop the consumer
                    coreConsumerSession_.Stop();

                    int batchSize = 1;
                    bool delivImm = false;

                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "SetAsyncHandler(): Registering async. callback.");
                        Tr.Debug(tc, "SetAsyncHandler(): batchSize = " + batchSize);
                        Tr.Debug(tc, "SetAsyncHandler(): deliverImmediately = " + delivImm);
                    }

                    // The core callback is registered only once per consumer. Replacing one
                    // listener with another just swaps msgCallback_, which the registered handler
                    // calls.
                    if (!consumeMsgsCallbackRegistered_)
                    {
                        // Lazy instantiation.
                        if (consumeMsgsCallback_ == null)
                            consumeMsgsCallback_ = new AsynchConsumeMessagesCallback(AsyncConsumeMessagesHandler);

                        // A batch size of 1 is what lets AsyncConsumeMessagesHandler require
                        // exactly one locked message per call. The session's ordering context is
                        // passed so delivery stays ordered with the rest of the session.
                        coreConsumerSession_.RegisterAsynchConsumerCallback(consumeMsgsCallback_, 0, 0, batchSize, session_.OrderingContext);

                        consumeMsgsCallbackRegistered_ = true;
                    }

                    // The listener is stored after registration. If registration throws, the
                    // previous listener stays in effect.
                    msgCallback_ = callback;

                    // Only start the consumer if the connection is running.
                    if (session_.State == Session.SessionState.Started)
                        coreConsumerSession_.Start(delivImm);
                }
                catch (SIIncorrectCallException ice)
                {
                    throw XMSErrUtil.NewException(typeof(XMSException),
                                            "EXCEPTION_RECEIVED_CWSIA0085",
                                            new object[2] {ice, "MsgConsumer.SetAsynchHandler"},
                                            ice,
                                            this,
                                            tc,
                                            "XMS_IMPL_10");
                }
                catch (SIException e)
                {
                    throw XMSErrUtil.NewException(typeof(XMSException),
                                            "EXCEPTION_RECEIVED_CWSIA0085",
                                            new object[2] {e, "MsgConsumer.SetAsynchHandler"},
                                            e,
                                            this,
                                            tc,
                                            null);
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "SetAsyncHandler()");
            }
        }

        private void RemoveAsyncHandler()
        {
            try
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "RemoveAsyncHandler()");

                // Nothing is deregistered when no listener is set, so clearing an already empty
                // listener is a no-op.
                if (msgCallback_ != null)
                {
                    try
                    {
                        // Stop the consumer
                        coreConsumerSession_.Stop();

                        // Remove reference to callback.
                        coreConsumerSession_.DeregisterAsynchConsumerCallback();

                        // The flag is cleared so that a later SetAsyncHandler registers the
                        // callback again.
                        consumeMsgsCallbackRegistered_ = false;

                        if (session_.State == Session.SessionState.Started)
                        {
                            // After deregistration the consumer is restarted in synchronous mode
                            // if the session is running, so Receive calls keep working.
                            coreConsumerSession_.Start(false);
                        }

                        msgCallback_ = null;
                    }
                    catch (SIIncorrectCallException sie)
                    {
                        throw XMSErrUtil.NewException(typeof(XMSException),
                                     "EXCEPTION_RECEIVED_CWSIA0085",
                                     new object[2] {sie, "MsgConsumer.RemoveAsyncListener"},
                                     sie,
                                     this,
                                     tc,
                                     "XMS_IMPL_11");
                    }
                    catch (SIException e)
                    {
                        throw XMSErrUtil.NewException(typeof(XMSException),
                                     "EXCEPTION_RECEIVED_CWSIA0085",
                                     new object[2] {e, "MsgConsumer.RemoveAsyncListener"},
                                     e,
                                     this,
                                     tc,
                                     null);
                    }
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "RemoveAsyncListener()");
            }
        }

        public virtual bool NoLocal
        {
            get
            {
                try
                {
                    if (tc.EntryEnabled) Tr.Entry(tc, "NoLocal.get()");
                    // Check that the Consumer is still not closed,
                    // if it is then throw exception.
                    CheckClosed();
                    bool result = props_.NoLocal;
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "NoLocal.get(): Return bool : " + result);
                    // Return the message would be noLocal filtered.
                    return result;
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "NoLocal.get()");
                }
            }
            // Subscription options are fixed when the consumer is created, so the setters always
            // throw.
            set
            {
                // Setting NoLocal is not supported.
                throw new NotSupportedException("NoLocal.set");
            }
        }

        public virtual bool IsSubscriptionReliableMulticast
        {
            get
            {
                try
                {
                    if (tc.EntryEnabled)
                        Tr.Entry(tc, "IsSubscriptionReliableMulticast.get()");
                    // Check that the Consumer is still not closed,
                    // if it is then throw exception.
                    CheckClosed();
                    // This unboxing relies on CreateCoreConsumerSession having stored a bool under
                    // this key.
                    bool result = (bool)props_["XMSC_IS_SUBSCRIPTION_RELIABLE_MULTICAST"];
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "IsSubscriptionReliableMulticast.get(): Return bool : " + result);
                    // Is the subscription using reliable multicast?
                    return result;
                }
                finally
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "IsSubscriptionReliableMulticast.get()");
                }
            }
            set
            {
                // Setting IsSubscriptionReliableMulticast is not supported.
                throw new NotSupportedException("IsSubscriptionReliableMulticast.set");
            }
        }

        public virtual bool IsSubscriptionMulticast
        {
            get
            {
                try
                {
                    if (tc.EntryEnabled)
                        Tr.Entry(tc, "IsSubscriptionMulticast.get()");
                    // Check that the Consumer is still not closed,
                    // if it is then throw exception.
                    CheckClosed();
                    bool result = (bool)props_["XMSC_IS_SUBSCRIPTION_MULTICAST"];
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "IsSubscriptionMulticast.get(): Return bool : " + result);
                    // Is the subscription using multicast?
                    return result;
                }
                finally
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "IsSubscriptionMulticast.get()");
                }
            }
            set
            {
                // Setting IsSubscriptionMulticast is not supported.
                throw new NotSupportedException("IsSubscriptionMulticast.set");
            }
        }

        // Get message synchronously - called by receive and receive no wait.
        private IMessage ReceiveInboundMessage(long timeout)
        {
            IMessage fromSICore = null;

            try
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "ReceiveInboundMessage()");
                if (tc.DebugEnabled)
                {
                    string str = string.Format("timeout = {0}", timeout);
                    Tr.Debug(tc, "ReceiveInboundMessage(): " + str);
                }
                // Now pick up the transactional scoping.
                ISITransaction txn = session_.Transaction;

                ISIBusMessage hostMessage = null;

                // The connection may not have been started.
                if (session_.State != Session.SessionState.Started)
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "WARNING - APPLICATION CALLED RECEIVE BUT CONNECTION IS NOT STARTED");
                }

                try
                {
                    // Timeout rules: -1 means do not wait at all, 0 means block until a message
                    // arrives, and any other value is a wait in milliseconds. The long is narrowed
                    // to int for the core call.
                    if (timeout != -1L)
                    {
                        hostMessage = coreConsumerSession_.ReceiveWithWait(txn, (int)timeout);
                    }
                    else
                    {
                        hostMessage = coreConsumerSession_.ReceiveNoWait(txn);
                    }

                    // Warn if nothing was received because the connection is stopped.
                    if (hostMessage == null && (session_.State != Session.SessionState.Started))
                    {
                        // This exception is never thrown. It only supplies the current stack trace
                        // for the warning.
                        Exception e = new Exception();
                        Tr.Warning(tc, "MC_CONN_STOPPED_CWSIA0087", e.StackTrace);
                    }

                    // Convert the core message into an XMS message.
                    fromSICore = XMSUtils.InboundMessagePath(hostMessage, session_);

                    // This block only traces when a message arrived without a JMS destination. It
                    // does not change the message.
                    if (fromSICore != null
                    && ((Message)fromSICore).MsgReference.JmsDestination == null)
                    {
                        Destination dest = (Destination)props_.Destination;
                        if (!dest._InhibitDestination && tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "ReceiveInboundMessage(): This message was not sent by a JMS client, and so has no JmsDestination field set.");
                            Tr.Debug(tc, "ReceiveInboundMessage(): Setting JMS Destination to " + props_.Destination.Name);
                        }
                    }

                    // The session is told of the consumption only for transacted receives, so it
                    // can track uncommitted work. A receive that returned nothing does not count.
                    if (fromSICore != null && txn != null)
                    {
                        session_.NotifyMessageConsumed(txn);
                    }
                }
                catch (SISessionUnavailableException)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "ReceiveInboundMessage(): Caught SISessionUnavailableException.");
                    }
                }
                catch (SIException e)
                {
                    throw XMSErrUtil.NewException(typeof(XMSException),
                        "INBOUND_MSG_ERROR_CWSIA0103",
                        new object[] {e},
                        e,
                        this,
                        tc,
                        null);
                }

                if (tc.DebugEnabled) Tr.Debug(tc, "ReceiveInboundMessage(): returns Message " + fromSICore);
                return fromSICore;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReceiveInboundMessage()");
            }
        }

        /// <summary>
        /// This method is invoked when a message is delivered by the core sessions high speed asynchronous
        /// callback. Each invocation allows us to retrieve one locked message.  We must return quickly and
        /// allow the core to invoke back for more messages.
        /// </summary>
        /// <param name="lockedMessages">An array of locked message</param>
        private void AsyncConsumeMessagesHandler(ILockedMessageEnumeration lockedMessages)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "AsyncConsumeMessagesHandler() ");
            try
            {
                IMessage impl = null;

                try
                {
                    int remainingCount = lockedMessages.RemainingMessageCount;

                    // The callback is registered with a batch size of 1, so each call must carry
                    // exactly one locked message. Any other count raises an IllegalStateException.
                    // That exception is handled by the XMSException catch below, which unlocks the
                    // batch and reports it to the connection.
                    if (remainingCount != 1)
                    {
                        if (tc.DebugEnabled)
                        {
                            string str = String.Format("AsyncConsumeMessagesHandler() : " +
                                    "Unexpected lockedMessages.RemainingMessageCount = {0}, Should be 1.",
                                    lockedMessages.RemainingMessageCount);
                            Tr.Debug(tc, str);
                        }
                        throw XMSErrUtil.NewException(typeof(IllegalStateException),
                                                "INTERNAL_ERROR_CWSIA0499",
                                                new object[] { remainingCount,
                                                               "lockedMessages.RemainingMessageCount"},
                                                null,
                                                this,
                                                tc,
                                                null);

                    }
                    ISIBusMessage fromCore = lockedMessages.NextLocked();
                    impl = XMSUtils.InboundMessagePath(fromCore, session_);
                }
                // Any core exception will get handled by the code below.
                catch (SIException e)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "AsyncConsumeMessagesHandler(): Caught exception getting message from IConsumerSession: " + e);
                    }
                    try
                    {
                        // The batch is unlocked through the consumer session that delivered it. If
                        // that session is gone, nothing can be unlocked, so the consumer is closed
                        // at once.
                        IConsumerSession consumerSession = lockedMessages.ConsumerSession;

                        if (consumerSession != null)
                            consumerSession.UnlockAll();
                        else
                        {
                            if (tc.DebugEnabled)
                            {
                                Tr.Debug(tc, "Couldn't get ConsumerSession, closing.");
                            }
                            EmergencyClose();
                        }
                    }
                    catch (SIException se)
                    {
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "AsyncConsumeMessagesHandler(): Exception trying to unlock lockedMessages : " + se);
                        }
                        EmergencyClose();
                    }
                    //even if we couldn't unlock it, lets give the connection an inconsistancy error explaining the problem
                    XMSException xe = (XMSException)XMSErrUtil.NewException(typeof(XMSException),
                                                                            "EXCEPTION_RECEIVED_CWSIA0085",
                                                                            new object[2] { e, "Consumer.ConsumeMessages" },
                                                                            e,
                                                                            this,
                                                                            tc,
                                                                            "XMS_IMPL_12");

                    Connection c = (Connection)session_.Connection;

                    if (c != null)
                    {
                        //inform the connection that an exception has occurred
                        c.ReportException(xe);
                    }
                }
                // This way the application can detect destination security situations
                catch (XMSException e)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "AsyncConsumeMessageHandler(): Exception obtaining message from IConsumerSession: " + e);
                    }
                    try
                    {
                        IConsumerSession consumerSession = lockedMessages.ConsumerSession;

                        if (consumerSession != null)
                        {
                            consumerSession.UnlockAll();
                        }
                        else
                        {
                            if (tc.DebugEnabled)
                            {
                                Tr.Debug(tc, "Couldn't get ConsumerSession, closing");
                            }
                            EmergencyClose();
                        }
                    }
                    catch (SIException se)
                    {
                        FFDCFilter.ProcessException(se, "IBM.XMS.Impl.MsgConsumer.AsyncConsumeMessageHandler", "XMS_IMPL_4", this);

                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "AsyncConsumeMessagesHandler(): Exception trying to unlock lockedMessages : " + se);
                        }
                        EmergencyClose();
                    }

                    Connection c = (Connection)session_.Connection;
                    if (c != null) c.ReportException(e);
                }

                // A null message means conversion or retrieval failed above, and the error has
                // already been reported. The listener is never called with null.
                if (impl != null)
                {
                    // Serialise delivery so that nothing can happen in the core
                    // while the caller supplied message handler is running.
                    session_.AsyncDeliveryLock.Acquire();

                    lock (sessionLock_)
                    {
                        ISITransaction txn;
                        try
                        {
                            // Pick up transactional scope.
                            txn = session_.Transaction;
                        }
                        catch (XMSException e)
                        {
                            Connection c = (Connection)session_.Connection;
                            if (tc.DebugEnabled)
                            {
                                Tr.Debug(tc, "AsyncConsumeMessagesHandler(): Unrecoverable error, attempting to close this message consumer.");
                            }
                            EmergencyClose();
                            if (c != null) c.ReportException(e);

                            session_.AsyncDeliveryLock.Release();

                            // Can't deliver since we have no txn.
                            return;
                        }

                        //
                        // A synchronous task which could take up to an indefinate
                        // length of time.
                        //
                        try
                        {
                            // Delete under the transaction before the callback.
                            if (txn != null)
                            {
                                if (tc.DebugEnabled)
                                    Tr.Debug(tc, "AsyncConsumeMessagesHandler(): Delete under transaction: " + txn);

                                // The message is deleted under the session transaction before the
                                // listener runs. The delete then commits or rolls back with
                                // whatever the application does in OnMessage.
                                lockedMessages.DeleteCurrent(txn);
                            }

                            session_.NotifyMessagePreConsume(txn);

                            // Invoke the application callback.
                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "AsyncConsumeMessagesHandler(): Invoke app. message handler.");

                            bool throwable = false;
                            try
                            {
                                msgCallback_(impl);
                            }
                            catch (Exception onMessageThrowable)
                            {
                                throwable = true;

                                try // To ensure message gets unlocked.
                                {
                                    // In DupsOk mode the session transaction is rolled back before
                                    // unlocking, so the failed delivery is not consumed.
                                    if (sessionAckMode_ == AcknowledgeMode.DupsOkAcknowledge)
                                    {
                                        session_.RollbackTransaction();
                                    }
                                    {
                                        // Unlocking returns the message to the destination so it
                                        // can be delivered again after the listener threw.
                                        IConsumerSession consumerSession = lockedMessages.ConsumerSession;

                                        if (consumerSession != null)
                                            consumerSession.UnlockAll();
                                        else
                                        {
                                            if (tc.EntryEnabled)
                                            {
                                                Tr.Debug(tc, "couldn't get ConsumerSession, closing");
                                            }
                                            // The consumer is closed when the consumer session
                                            // that delivered the failed message can no longer be
                                            // obtained.
                                            Close();
                                        }
                                    }
                                    // This exception is built without the trace component or probe
                                    // id passed elsewhere. It is only reported to the connection,
                                    // never thrown back to the core.
                                    XMSException xe = (XMSException)XMSErrUtil.NewException(typeof(XMSException),
                                                                                            "ML_THREW_EXCPTN_CWSIA0089",
                                                                                            new object[2] { onMessageThrowable, "consumeMessages" },
                                                                                            onMessageThrowable,
                                                                                            this);
                                    Connection c = (Connection)session_.Connection;

                                    if (c != null)
                                    {
                                        c.ReportException(xe);
                                    }
                                }
                                catch (Exception err)
                                {
                                    // A failure while tidying up after a throwing listener means
                                    // the message state is unknown, so the core consumer is
                                    // dropped at once.
                                    FFDCFilter.ProcessException(err, "IBM.XMS.Impl.MsgConsumer.AsyncConsumeMessageHandler", "XMS_IMPL_5", this);

                                    // If we get here, the session is probably no longer in use.
                                    if (tc.EntryEnabled)
                                        Tr.Debug(tc, "Exception in tidyup after failed onMessage, closing" + err);

                                    EmergencyClose();
                                }
                            } // onMessage threw throwable

                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "AsyncConsumeMessagesHandler(): App. message handler complete.");

                            // The post-consume and acknowledge steps run only when the listener
                            // returned normally. A listener that threw has already had its message
                            // unlocked above.
                            if (!throwable)
                            {
                                if (sessionAckMode_ == AcknowledgeMode.DupsOkAcknowledge)
                                {
                                    session_.NotifyMessagePostConsume();
                                }

                                // No session level transaction
                                if (txn == null)
                                {
                                    // The commit count is read and reset in one step, so each
                                    // delivery sees only the acknowledges or commits made during
                                    // its own callback.
                                    int commitCount = session_.GetAndResetCommitCount();

                                    // A count of 0 means the listener neither acknowledged nor
                                    // committed. With no transaction to roll back, the message is
                                    // unlocked back onto the destination for redelivery instead of
                                    // being deleted.
                                    if (commitCount == 0)
                                    {
                                        // Application hasn't called acknowledge or commit.
                                        // Roll back is not an option since we're not in a
                                        // transaction, so we unlock the messages back onto
                                        // the destination.
                                        if (tc.DebugEnabled)
                                            Tr.Debug(tc, "AsyncConsumeMessagesHandler(): App message handler called recover.");

                                        lockedMessages.ConsumerSession.UnlockAll();
                                    }
                                    else
                                    {
                                        if (tc.DebugEnabled)
                                            Tr.Debug(tc, "AsyncConsumeMessagesHandler(): Delete without transaction.");

                                        // Passing null deletes the message outside any
                                        // transaction, which is the only option when the session
                                        // has none.
                                        lockedMessages.DeleteCurrent(null);
                                    }
                                }
                            }
                        }
                        catch (Exception ore)
                        {
                            if (tc.DebugEnabled)
                            {
                                Tr.Debug(tc, "AsyncConsumeMessagesHandler(): Exception thrown by application OnMessage: " + ore);
                            }
                            XMSException xe = (XMSException)XMSErrUtil.NewException(typeof(XMSException),
                                                                                    "EXCEPTION_RECEIVED_CWSIA0085",
                                                                                    new object[2] { ore, "OnMessageCallback" },
                                                                                    ore,
                                                                                    this,
                                                                                    tc,
                                                                                    "XMS_IMPL_6");
                            // The message is in an uncertain state, so close this consumer
                            // and report the error to the connection.
                            Connection c = (Connection)session_.Connection;
                            // The core consumer is closed before the error is reported, so no
                            // further callback arrives while the connection handles the report.
                            EmergencyClose(); // Prevent an unwanted callback while socket is still open

                            if (c != null)
                            {
                                c.ReportException(xe);
                            }
                        }

                    } // end lock(sessionLock_)

                    session_.AsyncDeliveryLock.Release();
                } // if (impl != null)
                else
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "AsyncConsumeMessagesHandler() : Inbound XMS message is null - not passing on to OnMessageCallback.");
                    }
                }

                //
                // Behaviour post async callback.
                //
                // Stop this consumer if the session was closed or stopped during the callback.
                switch (session_.State)
                {
                    // After each delivery the consumer is brought in line with the session. If the
                    // listener or another thread closed or stopped the session during the
                    // callback, the core consumer is stopped here.
                    case Session.SessionState.Closed:
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "AsyncConsumeMessagesHandler(): Session closed, closing this async consumer.");
                        }
                        try
                        {
                            // Stop this consumer.
                            Stop();
                        }
                        catch (XMSException se)
                        {
                            if (tc.DebugEnabled)
                            {
                                Tr.Debug(tc, "AsyncConsumeMessagesHandler(): Ignoring exception thrown by close: " + se);
                            }
                        }
                        // Errors from stopping a closed session are only traced, since the
                        // consumer is being discarded anyway.
                        break;
                    case Session.SessionState.Stopped:
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "AsyncConsumeMessagesHandler(): Session stopped, stopping async consumer.");
                        }
                        try
                        {
                            // Stop the async consumer.
                            Stop();
                        }
                        catch (XMSException e)
                        {
                            if (tc.EntryEnabled) Tr.Debug(tc, "Exception thrown by stop :" + e);
                            Connection c = (Connection)session_.Connection;
                            // Errors from stopping a stopped session are reported to the
                            // connection, because that consumer stays in use.
                            if (c != null) c.ReportException(e);
                        }
                        break;
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "AsynchConsumeMessagesHandler() ");
            }
        }

        protected SelectionCriteriaFactory SelectionCriteriaFactory
        {
            get
            {
                return selectionCriteriaFactory_;
            }
        }

        /// <summary>
        /// EmergencyClose is used from the delivery thread when the consumer's state is uncertain.
        /// It closes the core consumer and marks this consumer closed, even if the core close
        /// throws.
        /// </summary>
        private void EmergencyClose()
        {
            // Get a quick close of the core consumer to work.
            if (tc.EntryEnabled) Tr.Debug(tc, "EmergencyClose");
            try
            {
                if (coreConsumerSession_ != null)
                {
                    coreConsumerSession_.Close();
                }
            }
            catch (SIException sie)
            {
                FFDCFilter.ProcessException(sie, "IBM.XMS.Impl.MsgConsumer.EmergencyClose", "XMS_IMPL_3", this);
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "JmsMsgConsumerImpl.emergencyClose#1 Caught exception: " + sie);
                }
            }
            finally
            {
                // Clearing the core reference makes a later Stop or Dispose skip the core calls,
                // because both check it for null.
                coreConsumerSession_ = null;
                closed_ = true;
            }

            if (tc.EntryEnabled) Tr.Debug(tc, "EmergencyClose");
        }
        #endregion
    }
}
