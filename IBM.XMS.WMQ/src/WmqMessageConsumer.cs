namespace IBM.XMS.WMQ
{
  using System;
  using System.Collections;
  using System.Text;
  using System.IO;
  using IBM.XMS;
  using IBM.XMS.Provider;
  using IBM.XMS.Util;
  using IBM.WMQ;
using IBM.XMS.Client.WMQ;

  /// <summary>
  /// MQMessageConsumer Class - This class provides concrete implementation for a WmqMessageConsumer
  /// </summary>
  internal sealed class WmqMessageConsumer : WmqPropertyContext, ProviderMessageConsumer, IDisposable
  {
    // ---------------------------------------------------------------------
    // Fields
    // ---------------------------------------------------------------------
    /// <summary>TraceComponent for diagnostic logging</summary>
    private static readonly TraceComponent tc = Tr.Register(typeof(WmqMessageConsumer),
                                                            "WMQClient",
                                                            "IBM.XMS.NLS.CWSMQMessages");

    /// <summary>Hashtable to hold the connection properties</summary>
    private readonly Hashtable properties_ = new Hashtable(5); // 4(props) 1(default loadfactor)

    /// <summary>The session used to create this consumer</summary>
    private WmqSession session_;

    /// <summary>The message selector</summary>
    private string selectorString_ = "";

    /// <summary>The message acknowledgement mode</summary>
    private readonly AcknowledgeMode ackMode_;

    /// <summary>Whether set up for pt2pt</summary>
    private bool setForPTP_;

    /// <summary>Whether or not this consumer has been set up for pubsub</summary>
    private bool setForPubSub_;

    /// <summary>Whether or not the subscription is durable</summary>
    private readonly bool durable_;

    /// <summary>Whether this session is transacted</summary>
    private readonly bool transacted_;

    /// <summary>Whether or not this consumer has been closed</summary>
    private bool closed_;

    // ---------------------------------------------------------------------
    //  Constants
    // ---------------------------------------------------------------------

    /// <summary>Set the syncpoint option explicitly for SYNCPOINT</summary>
    private const int SYNCPOINT = 1;

    /// <summary>
    /// Set the syncpoint option as SYNCPOINT or NO_SYNCPOINT depending
    /// on the Msg persistence
    /// </summary>
    private const int SPIP = 2;

    /// <summary>Set the syncpoint option explicitly for NO_SYNCPOINT</summary>
    private const int NO_SYNCPOINT = 3;

    /// <summary>
    /// The chunk of time in ms to perform get calls for if the
    /// overall wait is indefinite
    /// </summary>
    private const int CHUNKTIME = 5000;

    /// <summary>Session setting for fail-if-quiescing behaviour</summary>
    private const int FIQ_ON = 1;

    /// <summary>Connection setting for broker side message selection</summary>
    private const int MSG_SELECTION_BROKER = 1;

    /// <summary>Message format identifiers of an RFH header (ASCII and EBCDIC)</summary>
    private const ulong FORMAT_RFH = 5571313732235042848ul;
    private const ulong FORMAT_RFH_EBCDIC = 15337229368669782080ul;

    /// <summary>Message format identifiers of an RFH2 header (ASCII and EBCDIC)</summary>
    private const ulong FORMAT_RFH2 = 5571313732236222496ul;
    private const ulong FORMAT_RFH2_EBCDIC = 15337229368681447488ul;

    // NET MQ reference - null if not set-up
    private MQQueue mqReceiveQueue_ = null;

    // pre-allocated for efficiency
    // NET MQReceiveMessage
    private MQMessage receivedMessage_ = null;

    // session-configured attributes

    /// <summary>The destination this consumer is associated with</summary>
    private readonly WmqDestination destination_;

    /// <summary>Configured values for this consumer</summary>
    private WmqDestination wmqQueue_;
    private WmqDestination wmqTopic_;
    private string nonDurableSubQ_;
    private string durableSubQ_;
    private WmqSelector selector_ = null;
    private bool selectorSet_ = false;
    private bool useBrowse_;

    private WmqSubscription subscription_;
    private byte[] subscriberId_ = null;

    /// <summary>The messageSelector (unparsed) of this conusmer</summary>
    private readonly string messageSelector_;

    /// <summary>MQGMO - used for API calls</summary>
    private MQGetMessageOptions gmo_;
    private int getOptions_;
    private int browseOptions_;
    private int deleteOptions_;
    private int acceptOptions_;
    private int openOptions_;

    /// <summary>When we are to revert to get all from Q</summary>
    private long rescanTimeMillis_ = 0;

    /// <summary>How long to use a single browse cursor to browse the Q</summary>
    private long rescanTimeInterval_;

    /// <summary>
    /// The name of the queue whose backout settings are inquired,
    /// null if there is none
    /// </summary>
    private string inquireQueue = null;
    private int backOutThreshold_; // 0 = unlimited, 0 is default
    private string backoutRetryQueue_;
    private int queueType_;

    /// <summary>Whether the next browse has to start from the top of the queue</summary>
    private bool needsRestart_ = true;

    /// <summary>Message ids seen during the current browse pass</summary>
    private Hashtable nextGenSeenList_ = new Hashtable();

    /// <summary>Message ids seen during the previous browse pass</summary>
    private Hashtable prevGenSeenList_ = new Hashtable();

    /// <summary>How often a message is handed to the listener before it is put back</summary>
    private int maxAsyncAttempts_ = 5;

    /// <summary>Setting for when this consumer syncpoints its operations</summary>
    private int syncPoint_ = SYNCPOINT;

    /// <summary>The MessageListener for the application</summary>
    private ProviderMessageListener messageListener_;

    /// <summary>Whether local messages should be excluded</summary>
    private bool noLocal_;

    /// <summary>Whether or not to (really) use the native selection syntax (MD/MsgID)</summary>
    private bool specialCase_;

    /// <summary>Whether or not the message delivery loop should be allowed to process</summary>
    private bool running = true;

    /// <summary>
    /// The command level of the queue manager, -1 until it
    /// has been determined.
    /// </summary>
    private int cmdLevel = -1;

    // ---------------------------------------------------------------------
    // Constructors
    // ---------------------------------------------------------------------
    internal WmqMessageConsumer(ProviderDestination destination, WmqSession session, string selector, bool noLocal, XmsPropertyContext props) : this(destination, session, null, selector, noLocal, false, props) {}
    internal WmqMessageConsumer(ProviderDestination destination, WmqSession session, String subName, string selector, bool noLocal, XmsPropertyContext props) : this(destination, session, subName, selector, noLocal, false, props) {}

    /// <summary>
    /// Constructor
    ///
    /// @param destination  The destination for this consumer.
    /// @param session      The session that this consumer belongs to.
    /// @param subName      The subscription name of the consumer, if this is
    /// a durable subscription.
    /// @param selector     The message selector for this consumer.
    /// @param noLocal      Whether or not to exclude messages published to the
    /// same destination/topic by the same connection.
    /// @param durable      Whether or not this consumer is durable.
    /// @param props        The set of property overrides.
    /// </summary>
    internal WmqMessageConsumer(ProviderDestination destination,
                                WmqSession session,
                                String subName,
                                string selector,
                                bool noLocal,
                                bool durable,
                                XmsPropertyContext props) : base(props)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "ctor()");
      }

      session_ = session;
      transacted_ = session_.Transacted;
      noLocal_ = noLocal;
      durable_ = durable;
      messageSelector_ = selector;

      // Store Transacted value as a property
      SetBooleanProperty("XMSC_TRANSACTED", transacted_);

      // Interval for reverting to get from start
      rescanTimeInterval_ = session_.Connection.GetIntProperty("XMSC_WMQ_RESCAN_INTERVAL");
      CheckConsumerValidity();

      if (destination != null)
      {
        destination_ = (WmqDestination) destination;
        ackMode_ = session_.AcknowledgeMode;
        receivedMessage_ = new MQMessage();

        // only need to do this once for the qMgr
        if (cmdLevel == -1)
        {
          cmdLevel = session_.QueueManager.CommandLevel;
        }

        CreateMQOpenOptions();
        if ((messageSelector_ != null) && (messageSelector_.Length > 0) && (selectorString_ != null))
        {
          // only called from ctor, so no lock taken
          SetupMessageSelection(receivedMessage_, gmo_);
        }

        // Queue or Topic
        if (destination_.IsQueue)
        {
          PTPInitialise();
          SetSyncpointBehaviour(true);
        }
        else if (destination_.IsTopic)
        {
          PubSubInitialise(subName);
          SetSyncpointBehaviour(false);
        }
        else
        {
          if (tc.EntryEnabled)
          {
            Tr.Exit(tc, "ctor()");
          }
          ThrowBadDestinationException(typeof(InvalidDestinationException), destination_.Name, "XMS_WMQ_202");
        }
      }
      else
      {
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "ctor() : Destination is null");
        }
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "ctor() via exception");
        }
        ThrowBadDestinationException(typeof(XMSException), "<null>", "XMS_WMQ_203");
      }

      // Now get the backout queue name and threshold to set it for async mode
      if (inquireQueue != null)
      {
        SetupBackoutDLQ();
      }

      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "ctor()");
      }
    }

    /// <summary>Register a message queue for processing. When messages arrive
    /// on the queue, the callback method is invoked.</summary>
    public ProviderMessageListener MessageListener
    {
      private get
      {
        try
        {
          if (tc.EntryEnabled)
          {
            Tr.Entry(tc, "MessageListener.get()");
          }

          CheckConsumerValidity();
          return messageListener_;
        }
        finally
        {
          if (tc.EntryEnabled)
          {
            Tr.Exit(tc, "MessageListener.get()");
          }
        }
      }

      set
      {
        try
        {
          if (tc.EntryEnabled)
          {
            Tr.Entry(tc, "MessageListener.set()");
          }

          CheckConsumerValidity();

          if (value == null)
          {
            // deregistering
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "MessageListener.set(): Request to deregister asynchronous message callback.");
            }
            messageListener_ = null;
            // tear down the queue
            session_.RemoveAsynchronousListener(this);
          }
          else
          {
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "MessageListener.set(): Application has supplied a handler to register.");
            }
            messageListener_ = value;
            // Add it through the session so session knows about it.
            session_.AddAsynchronousListener(this);
          }
        }
        finally
        {
          if (tc.EntryEnabled)
          {
            Tr.Exit(tc, "MessageListener.set()");
          }
        }
      }
    }

    /// <summary>
    /// Closes the MessageConsumer
    /// </summary>
    public void Close()
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "Close()");
      }

      // This may take a little time - switch ON time-spacing for
      // the session
      if (session_ != null)
      {
        // TimeSpace is switched on around the close work and off at the end.
        session_.TimeSpace = true;
      }

      if (session_ != null)
      {
        // may just be continuously polling
        if (session_.IsAsynchronous)
        {
          session_.RemoveAsynchronousListener(this);
          MessageListener = null; // deregister the actual callback
        }

        // The consumer is marked closed before the queue is released, so waiting receives see
        // IsClosed and return null.
        closed_ = true;

        // If queue manager is connected and the queue is open close it
        if (session_.QueueManager.IsConnected)
        {
          if (mqReceiveQueue_ != null)
          {
            if (mqReceiveQueue_.IsOpen)
            {
              try
              {
                // Close failures are ignored, so the subscription below is still released.
                mqReceiveQueue_.Close();
              }
              catch (Exception)
              {
              }
              mqReceiveQueue_ = null;
            }
          }
        }

        // Now deal with the subscription
        if (setForPubSub_)
        {
          // Auto and dups-ok acknowledge pending messages before the subscription goes away.
          if (session_.AcknowledgeMode == AcknowledgeMode.AUTO_ACKNOWLEDGE ||
              session_.AcknowledgeMode == AcknowledgeMode.DUPS_OK_ACKNOWLEDGE)
          {
            session_._AcknowledgeInternal();
          }

          // A non-durable subscription ends with its only consumer. Client-ack messages are
          // acknowledged first so the subscription closes with no pending work. A durable
          // subscription is only closed and stays on the broker.
          if (!durable_) // this is the only consumer for this subscription
          {
            if (session_.AcknowledgeMode == AcknowledgeMode.CLIENT_ACKNOWLEDGE)
            {
              session_._AcknowledgeInternal();
            }
            if (subscription_ != null)
            {
              session_.SubscriptionEngine.CloseSubscription(subscription_);
            }
          }
          else
          {
            if (subscription_ != null)
            {
              session_.SubscriptionEngine.CloseDurableSubscription(subscription_);
            }
          }
        }

        // We are done with the time-sensative activities
        session_.TimeSpace = false;
      }// Session != null

      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "Close()");
      }
    }

    /// <summary>
    /// Returns the MaxListenerRetries for this consumer.
    /// </summary>
    /// <value>The MaxListenerRetries for this consumer.</value>
    public int MaxListenerRetries
    {
      // -1 means no per-consumer limit is provided.
      get
      {
        // Not supported
        return -1;
      }
    }

    /// <summary>
    /// Receive next message
    /// (block until next message produced, or timeout expires)
    /// </summary>
    public ProviderMessage Receive(long timeout)
    {
      return ReceiveInternal(timeout);
    }

    // ---------------------------------------------------------------------
    // ProviderMessageConsumer Implementation
    // ---------------------------------------------------------------------
    /// <summary>
    /// Start message delivery
    /// </summary>
    public void Start(bool deliverImmediately)
    {
      SetRunning(true);
    }

    /// <summary>
    /// Stop message delivery
    /// </summary>
    public void Stop()
    {
      SetRunning(false);
    }

    /// <summary>
    /// Requeue is decided by the queue's backout threshold. Zero means no threshold and never
    /// requeues. For example, with a threshold of 3, attempt 3 returns true and attempt 2 returns
    /// false.
    /// </summary>
    public bool ShouldMessageBeRequeued(int attempts, ProviderMessage message)
    {
      bool requeue;
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "ShouldMessageBeRequeued(int)", attempts);
      }

      // An empty backout queue name may mean SetupBackoutDLQ has not run or failed, so it is tried
      // again here.
      if ((backoutRetryQueue_ == null) || (backoutRetryQueue_.Length == 0))
      {
        // not set up properly - get the BOQ and threshold
        SetupBackoutDLQ();
      }

      // If all else fails, don't requeue
      if (backOutThreshold_ == 0)
      {
        // if 0, no threshold exists - boqname is unimportant
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "ShouldMessageBeRequeued", false);
        }
        return false;
      }

      // Really have to test
      requeue = (backOutThreshold_ <= attempts);

      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "ShouldMessageBeRequeued", requeue);
      }

      return requeue;
    }

    public void HandlePoisonMessage(ProviderMessage message)
    {
      // This could fail if session has been failed over
      WmqMsg xnMsg;
      int charSet;
      MQMessage msg;

      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "HandlePoisonMessage(msg)", message);
      }

      // The XMS message is rebuilt as an MQ message in the right CCSID before it is requeued or
      // dead-lettered.
      xnMsg = new WmqMsg(new MQMessage(), xmsPropertyContextInstance_);
      // Need to get the right character set to use
      charSet = GetCharacterSet(message, destination_);
      msg = xnMsg.CreateMQMessage((WmqMessage) message, false, false, null, charSet);

      try
      {
        BackoutRequeue(msg);
      }
      catch (Exception e)
      {
        int reason;
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "HandlePoisonMessage() : Message requeue failed. Treating it as a bad message");
        }

        // The MQ reason code is kept for the dead-letter or report header. For other failures,
        // MQRC_BACKOUT_THRESHOLD_REACHED is used.
        if ((e != null) && (e is MQException))
        {
          reason = ((MQException) e).ReasonCode;
        }
        else
        {
          reason = MQConstants.MQRC_BACKOUT_THRESHOLD_REACHED;
        }

        try
        {
          // Requeue has failed (probably because the Message is
          // bad so we will remove the message
          RemoveBadMessage(msg, reason);
        }
        catch (Exception e2)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "HandlePoisonMessage(msg) : RemoveBadMessage failed with exception:");
            Tr.Exception(tc, e2);
            Tr.Debug(tc, "HandlePoisonMessage(msg) : Throwing exception from backoutRequeue");
          }

          // The exception thrown is the removal failure, not the first requeue failure.
          throw e2;
        }
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "HandlePoisonMessage(msg)");
        }
      }
    }

    private void SetRunning(bool running)
    {
      this.running = running;
    }

    /* non-public interface */
    internal bool IsClosed
    {
      get
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "IsClosed()");
        }
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "IsClosed() : return value = " + closed_);
        }
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "IsClosed()");
        }

        return closed_;
      }
    }
    /* private methods */
    private void PTPInitialise()
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "PTPInitialise()");
      }

      setForPTP_ = true;

      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "PTPInitialise() : destination = " + destination_.Name);
      }

      wmqQueue_ = destination_;
 
      // destination is created on top of a queue so noLocal wouldn't work
      noLocal_ = false; 

      // we keep the open queue instead of a close/open
      // operation for each receive
      try
      {
        if ((mqReceiveQueue_ == null) || (!mqReceiveQueue_.IsOpen))
        {
          // Need to put in the specified properties to the queue
          int MQOO = MQConstants.MQOO_INPUT_AS_Q_DEF |
                     MQConstants.MQOO_BROWSE |
                     MQConstants.MQOO_SAVE_ALL_CONTEXT;

          // Access the queue passing in all parameters.
          // this performs better as it could use the fastpath 
          // assuming things like the queue manager name match etc.
          MQOO |= MQConstants.MQOO_FAIL_IF_QUIESCING | MQConstants.MQOO_INQUIRE;

          string objectName = wmqQueue_.GetStringProperty("XMSC_DESTINATION_NAME");
          string queueManager = wmqQueue_.GetStringProperty("XMSC_WMQ_QUEUE_MANAGER");
 
          mqReceiveQueue_ = session_.QueueManager.AccessQueue(objectName, MQOO, queueManager, null, null);

          // Recording the queue name makes the constructor inquire its backout settings.
          inquireQueue = wmqQueue_.Name; // we need to store it for later recovery.
        }
      }
      catch (MQException e)
      {
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "PTPInitialise() : MQException caught accessing consumer queue : " + e);
        }

        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "PTPInitialise()");
        }

        ThrowGenericException(new object[] {"WmqMessageConsumer", "PTPInitialise"},
                              e,
                              this,
                              tc,
                              null);
      }

      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "PTPInitialise()");
      }
    }

    private void PubSubInitialise(string subName)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "PubSubInitialise()");
      }

      setForPubSub_ = true;
      bool sharedQ = true;

      wmqTopic_ = destination_;
      // check for valid topic properties
      // Wildcard check
      if (wmqTopic_.ContainsWildcard() &&
          (wmqTopic_.GetIntProperty("brokerVersion") != session_.Connection.BrokerVersion))
      {
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "PubSubInitialise() : Invalid wildcard, brokerVersion mismatch");
        }

        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "PubSubInitialise() via Exception");
        }
        ThrowBadDestinationException(typeof(InvalidDestinationException),
                                     wmqTopic_.Name,
                                     null);
      }

      //TempTopic checks
      if (wmqTopic_.IsTemporary)
      {
        WmqTemporaryTopic tempTopic = (WmqTemporaryTopic) wmqTopic_;
        if (tempTopic.IsDeleted())
        {
          if (tc.EntryEnabled)
          {
            Tr.Exit(tc, "PubSubInitialise() via Exception");
          }
          ThrowTempTopicDeleted();
        }
        if (! tempTopic.IsScopedBy(session_.Connection))
        {
          if (tc.EntryEnabled)
          {
            Tr.Exit(tc, "PubSubInitialise() via Exception");
          }
          ThrowTempTopicOutOfScope();
        }
        if (durable_ == true)
        {
          if (tc.EntryEnabled)
          {
            Tr.Exit(tc, "PubSubInitialise() via Exception");
          }
          ThrowTempTopicInvalid();
        }
      }

      if (!durable_)
      {
        // Get subscriber queue
        nonDurableSubQ_ = session_.BrokerInfo.NonDurableSubscriberQueueName;
        // A blank subscriber queue name falls back to the default non-durable prefix. Any other
        // name must keep the SYSTEM.JMS.ND. prefix.
        if ((nonDurableSubQ_ != null) && nonDurableSubQ_.Trim() == "")
        {
          nonDurableSubQ_ = "SYSTEM.JMS.ND.///";
        }
        else if ((nonDurableSubQ_ == null) || !nonDurableSubQ_.StartsWith("SYSTEM.JMS.ND."))
        {
          if (tc.EntryEnabled)
          {
            Tr.Exit(tc, "PubSubInitialise() via Exception");
          }
          ThrowInvalidSubq(new object[] { nonDurableSubQ_ });
        }

        // Set sharedQMode as appropriate
        if (nonDurableSubQ_.EndsWith ("*"))
        {
          sharedQ = false;
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "PubSubInitialise() : Using multi-queue approach.");
          }
        }
        else
        {
          sharedQ = true;
          inquireQueue = nonDurableSubQ_; // we need to store it for later recovery.
        }

        // set up subscriber queue
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "PubSubInitialise() : Non durable subscriber, queue name = " + nonDurableSubQ_);
        }

        //use subscriber tools to setup the required queue
        subscription_ = session_.SubscriptionEngine.OpenSubscription(session_, wmqTopic_, selectorString_, NoLocal, sharedQ, nonDurableSubQ_);
      }
      else
      {
        // durable subscriber
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "PubSubInitialise() : Durable subscription required for subName " + subName);
        }

        // Get subscriber queue
        durableSubQ_ = wmqTopic_.GetStringProperty("brokerDurSubQueue");
        // The durable rules are the same but use the SYSTEM.JMS.D. prefix.
        if ((durableSubQ_ != null) && durableSubQ_.Trim() == "")
        {
          durableSubQ_ = "SYSTEM.JMS.D.///";
        }
        else if ((durableSubQ_ == null) || !durableSubQ_.StartsWith("SYSTEM.JMS.D."))
        {
          if (tc.EntryEnabled)
          {
            Tr.Exit(tc, "PubSubInitialise (via Exception)");
          }
          ThrowInvalidSubq(new object[] { durableSubQ_ });
        }

        // Set sharedQMode as appropriate
        if (durableSubQ_.EndsWith("*"))
        {
          sharedQ = false;
          // With one queue per subscriber, backout settings are read from this fixed queue name.
          inquireQueue = "SYSTEM.JMS.D.SUBSCRIBER.QUEUE"; // we need to store it for later recovery.
        }
        else
        {
          sharedQ = true;
          inquireQueue = durableSubQ_; // we need to store it for later recovery.
        }

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "PubSubInitialise() : Durable subscriber, queue name = " + durableSubQ_);
        }

        // use sub engine to setup the required queue
        subscription_ = session_.SubscriptionEngine.OpenDurableSubscription(session_, wmqTopic_, selectorString_, NoLocal, sharedQ, durableSubQ_, subName);
      } // end durable subscriber setup

      if (subscription_ != null)
      {
        // The correlation id lets gets on a shared queue select only this subscription's messages.
        subscriberId_ = subscription_.CorrelationId;
      }
      // subscription_ must be non-null here, because the consumer reads from the subscription's
      // queue.
      mqReceiveQueue_ = subscription_.SubscriberQueue;

      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "PubSubInitialise() : " + destination_.Name);
      }
      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "PubSubInitialise()");
      }
    }

    /// <summary>
    /// Sets the syncpoint behaviour. In transacted and client-acknowledge
    /// mode we sync, for durable subscriptions or when forced we
    /// sync-if-persistent, otherwise no syncpoint is used.
    ///
    /// Called from constructor
    /// </summary>
    private void SetSyncpointBehaviour(bool forceSPIP)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "SetSyncpointBehaviour()");
      }

      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "SetSyncpointBehaviour() : forceSPIP = " + forceSPIP);
      }

      // If the session is transacted or client-ack, syncing behaviour
      // is not optional.
      if (Transacted ||
          ackMode_ == AcknowledgeMode.CLIENT_ACKNOWLEDGE)
      {
        syncPoint_ = SYNCPOINT;
        getOptions_ |= MQConstants.MQGMO_SYNCPOINT; // mqOO SYNCPOINT
        acceptOptions_ |= MQConstants.MQGMO_SYNCPOINT; // mqOO SYNCPOINT

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "SetSyncpointBehaviour() : Syncpoint enabled");
        }
      } else if (durable_ || forceSPIP)
      {
        syncPoint_ = SPIP;
        getOptions_ |= MQConstants.MQGMO_SYNCPOINT_IF_PERSISTENT; // mqOO SYNCPOINT_IF_PERSISTENT
        acceptOptions_ |= MQConstants.MQGMO_SYNCPOINT_IF_PERSISTENT; // mqOO SYNCPOINT_IF_PERSISTENT

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "SetSyncpointBehaviour() : Using Syncpoint-if-persistent");
        }
      }
      else
      {
        syncPoint_ = NO_SYNCPOINT;
        getOptions_ |= MQConstants.MQGMO_NO_SYNCPOINT; // mqOO NO_SYNCPOINT
        acceptOptions_ |= MQConstants.MQGMO_NO_SYNCPOINT; // mqOO NO_SYNCPOINT

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "SetSyncpointBehaviour() : Syncpoint disabled");
        }
      }
      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "SetSyncpointBehaviour()");
      }
    }



    /// <summary>
    /// Internal method to get the syncpoint behaviour
    /// </summary>
    /// <returns></returns>
    private int GetSyncPointOptions()
    {
      try
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "GetSyncPointOptions()");
        }

        // This returns exactly one syncpoint bit for syncPoint_, or none for an unknown value. It
        // is ORed onto get options that may already carry another bit.
        int getSyncPoint = 0;

        switch (syncPoint_)
        {
          case SYNCPOINT:
            // set for SYNCPOINT
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "GetSyncPointOptions() : Setting for SYNCPOINT");
            }

            //mqOO SYNCPOINT
            getSyncPoint |= MQConstants.MQGMO_SYNCPOINT;
            //mqOO NO_SYNCPOINT
            getSyncPoint &= ~MQConstants.MQGMO_NO_SYNCPOINT;
            //mqOO SYNCPOINT_IF_PERSISTENT
            getSyncPoint &= ~MQConstants.MQGMO_SYNCPOINT_IF_PERSISTENT;
            break;

          case NO_SYNCPOINT:
            // set for NO_SYNCPOINT
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "GetSyncPointOptions() : Setting for NO_SYNCPOINT");
            }

            //mqOO NO_SYNCPOINT
            getSyncPoint |= MQConstants.MQGMO_NO_SYNCPOINT;

            //mqOO SYNCPOINT
            getSyncPoint &= ~MQConstants.MQGMO_SYNCPOINT;

            //mqOO SYNCPOINT_IF_PERSISTENT
            getSyncPoint &= ~MQConstants.MQGMO_SYNCPOINT_IF_PERSISTENT;
            break;

          case SPIP:
            // set for the Syncpoint if persistent option
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "GetSyncPointOptions() : Setting for SPIP");
            }

            //mqOO SYNCPOINT_IF_PERSISTENT
            getSyncPoint |= MQConstants.MQGMO_SYNCPOINT_IF_PERSISTENT;

            //mqOO SYNCPOINT
            getSyncPoint &= ~MQConstants.MQGMO_SYNCPOINT;

            //mqOO NO_SYNCPOINT
            getSyncPoint &= ~MQConstants.MQGMO_NO_SYNCPOINT;
            break;

          default:
            // If it does not recognize the syncPoint_ value
            // no syncpoint option is set
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "GetSyncPointOptions() : Unrecognized syncPoint setting. Ignoring value. Value = " + syncPoint_);
            }

            break;
        }//switch

        return getSyncPoint;
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "GetSyncPointOptions()");
        }
      }
    }

    /// <summary>
    /// Internal method to get a message within a timeout.
    ///
    /// If there is no timeout, use the special timeouts of -1 or 0.
    ///
    /// @param timeOut  The timeout value in ms, or:
    /// -1 for waiting for ever, or 0 for no wait.
    /// </summary>
    private ProviderMessage ReceiveInternal(long timeout)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "ReceiveInternal()");
      }

      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "ReceiveInternal() : timeout = " + timeout);
      }

      // A closed consumer cannot receive.
      CheckConsumerValidity();

      /* Session cannot be async as we would never be able to stop it */
      if (session_.IsAsynchronous)
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "ReceiveInternal() via Exception");
        }
        ThrowAsyncInProgress();
      }

      // Fix timeouts
      if (timeout == -1L)
      {
        // wait for ever
        timeout = 0L;
      }
      else if (timeout == 0L)
      {
        // no wait
        timeout = -1L;
      }

      /* if the method is recieveNoWait, and the session state is STATE_STOPPED
       * exit throw a null.
       */
      if (session_.State == WmqSessionState.Stopped && timeout == 0L)
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "ReceiveInternal() Session is stopped");
        }

        return null;
      }

      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "ReceiveInternal() : Waiting for session start");
      }

      long timeLeft;
      // Again this compares the swapped value, so it is reached when the caller passed 0.
      if (timeout == -1L)
      {
        // wait for ever
        session_.WaitForSessionToStartForEver();
        timeLeft = -1L;
      }
      else
      {
        timeLeft = session_.WaitForSessionToStart(timeout);
      }

      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "ReceiveInternal() : Session started, timeleft = " + timeLeft);
      }

      /* if timeout was exceeded whilst waiting for session to start
       *
       * we need a positive check however - we can't rely on !=
       * because of the other possible values
       */
      if (timeout > 0 && timeLeft == 0)
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "ReceiveInternal() : Ran out of time");
        }
        return null;
      }
 
      WmqMessage msg = GetAMessage(timeLeft);

      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "ReceiveInternal()");
      }

      return msg;
    }

    private WmqMessage GetAMessage(long timeOut)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "GetAMessage()");
      }

      WmqMsg xnMsg = null;
      WmqMessage mqRMsg = null;

      // messageID
      string messageID = null;

      // mq API call exception handling
      long thisWaitTime = 0;
      long totalTimeWaited = 0;

      // Replace Q if empty
      bool rescan = false;
      bool expireRescan = false;

      /* debug output */
      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "GetAMessage() : timeOut = " + timeOut);
        Tr.Debug(tc, "GetAMessage() : useBrowse = " + useBrowse_);

        if (setForPTP_)
        {
          Tr.Debug(tc, "GetAMessage() : PTP Consumer for Queue Name " + destination_.Name);
        }

        if (setForPubSub_)
        {
          Tr.Debug(tc, "GetAMessage() : PubSub Consumer for Topic Name " + destination_.Name);
        }
      }


      if (!setForPTP_ && !setForPubSub_)
      {
        return null;
      }

      try
      {
        // Retry counter for trace output
        int tries = 0;

        // start getting the message(s) from mq
        long timestamp = Time.CurrentTimeMillis() + timeOut;
        bool timerExpired = false;
        do
        {
          // to be sensitive to connection
          // close / abort events we need to poll
          // repeatedly

          if (timeOut == -1L) // we are waiting for ever
          {
            thisWaitTime = CHUNKTIME;
            // Setting the deadline to -1 makes the "rescanTimeMillis_ < timestamp" test further
            // down false. The rescan interval then never shortens a for-ever chunk through that
            // path.
            timestamp = -1L; // trap further down
          }
          else
          {
            // Each get waits for the time left, capped at CHUNKTIME. For example, a 12000 ms
            // timeout gives waits of 5000, 5000 and then about 2000 ms.
            thisWaitTime = (int) Math.Min(timestamp - Time.CurrentTimeMillis(), CHUNKTIME);
            // If the deadline has already passed but no get has yet returned "no message", one
            // zero-wait get is still made. This picks up a message that is already on the queue.
            if (thisWaitTime < 0 && !timerExpired)
            {
              // We haven't reached the timeout yet
              thisWaitTime = 0;
            }

            // break out of the while loop - after we've done 1 thisWaitTime of 0
            if (thisWaitTime <= 0)
            {
              if (timerExpired)
              {
                if (tc.DebugEnabled)
                {
                  Tr.Debug(tc, "GetAMessage() : Timeout expired. Bailing out.");
                }

                return null;
              }
            }// end if
          }// end else

          // Browse mode is used when a selector cannot be handled by MQ matching. Messages are
          // browsed, tested locally, and only then removed with a get under the cursor.
          if (useBrowse_)
          {
            // we need to browse first and if we find what we want,
            // move it so the next receive is at the good point
            // otherwise browse next and continue until we find it
            // If the queue is completely exhausted, we start again from the top.
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "GetAMessage() : Setting up for browse");
            }

            gmo_.Options = browseOptions_;
            if (setForPTP_)
            {
              // BROWSE_FIRST restarts the cursor at the head of the queue, and BROWSE_NEXT
              // continues from the last browsed message. The two flags are mutually exclusive, so
              // one is cleared before the other is set.
              if (needsRestart_)
              {
                if (tc.DebugEnabled)
                {
                  Tr.Debug(tc, "GetAMessage() : Using browse first");
                }

                gmo_.Options &= ~MQConstants.MQGMO_BROWSE_NEXT;
                gmo_.Options |= MQConstants.MQGMO_BROWSE_FIRST;
                // rescan records that this pass started from the top. A removal or a "no message"
                // during it then forces the next browse to restart as well.
                rescan = true;
                needsRestart_ = false;
              }
              else
              {
                if (tc.DebugEnabled)
                {
                  Tr.Debug(tc, "GetAMessage() : Using browse next");
                }

                gmo_.Options &= ~MQConstants.MQGMO_BROWSE_FIRST;
                gmo_.Options |= MQConstants.MQGMO_BROWSE_NEXT;
                rescan = false;
              }
            }

            /* If the rescan timeout is to be used then set it */
            rescanTimeMillis_ = Time.CurrentTimeMillis();
            rescanTimeMillis_ += rescanTimeInterval_;
            if ((rescanTimeMillis_ != 0) && (rescanTimeMillis_ < timestamp))
            {
              thisWaitTime = (int) Math.Max(rescanTimeMillis_ - Time.CurrentTimeMillis(), 0);
            }

            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "GetAMessage() : rescanTimeMillis = " + rescanTimeMillis_ +
                           ", rescanTimeInterval =" + rescanTimeInterval_);
            }

            long currentTime = Time.CurrentTimeMillis();
            // When the rescan time has already been reached, the browse does not wait at all.
            // expireRescan then makes the next "no message" restart from the top.
            if (currentTime >= rescanTimeMillis_)
            {
              expireRescan = true;
              thisWaitTime = 0;

              // no wait
              gmo_.Options = gmo_.Options;
              gmo_.Options &= ~MQConstants.MQGMO_WAIT;
            }
            else
            {
              gmo_.Options |= MQConstants.MQGMO_WAIT;
              gmo_.Options &= ~MQConstants.MQGMO_NO_WAIT;
              // The wait is capped again so the browse wakes up no later than the rescan deadline.
              if (rescanTimeMillis_ - currentTime < thisWaitTime)
              {
                thisWaitTime = (int) (rescanTimeMillis_ - currentTime);
              }
            }

            // browse outside of syncpoint
            gmo_.Options &= ~MQConstants.MQGMO_SYNCPOINT;
            gmo_.Options &= ~MQConstants.MQGMO_SYNCPOINT_IF_PERSISTENT;
            gmo_.Options |= MQConstants.MQGMO_NO_SYNCPOINT;
          }// if(useBrowse_)
          else
          {
            // reset the message to receive another message
            gmo_.Options = getOptions_;

            // These can change with incorrect syncpoint settings
            if (timeOut == 0L)
            {
              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "GetAMessage() : Setting no wait");
              }

              // NO_WAIT
              gmo_.Options = gmo_.Options;

              // turn off a possible false positive due to faulty syncPoint_
              gmo_.Options &= ~MQConstants.MQGMO_WAIT;

            }
            else
            {
              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "GetAMessage() : Setting waitInterval");
              }

              // For waiting for a message (with timeout),
              // handles case where timeout == -1
              // SYNCPOINT etc. may change
              gmo_.Options |= MQConstants.MQGMO_WAIT;
              gmo_.Options &= ~MQConstants.MQGMO_NO_WAIT;
            }

            // destructive get, not a browse
            gmo_.Options &= ~MQConstants.MQGMO_BROWSE_NEXT;
            // The syncpoint bits are recomputed from syncPoint_, so that only one of SYNCPOINT,
            // NO_SYNCPOINT or SYNCPOINT_IF_PERSISTENT applies to the destructive get.
            gmo_.Options |= GetSyncPointOptions();
          }// end else

          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "GetAMessage() : Setting waitInterval for this get = " + thisWaitTime);
          }

          // Set the wait interval for this Get
          gmo_.WaitInterval = (int) thisWaitTime;

          // Message properties are requested in a handle only for queue managers at command level
          // 700 or above. Older levels would reject the option.
          if (cmdLevel >= MQConstants.MQCMDL_LEVEL_700)
          {
            gmo_.Options |= MQConstants.MQGMO_PROPERTIES_IN_HANDLE;
          }

          // set the match options depending on domain of
          // operation
          if (setForPubSub_)
          {

            // On a shared subscriber queue, many subscriptions use one queue. Matching on the
            // subscription's correlation id returns only this subscriber's messages.
            if (subscription_.SharedQueue)
            {
              receivedMessage_.CorrelationId = subscriberId_;
              gmo_.MatchOptions |= MQConstants.MQMO_MATCH_CORREL_ID;
            }

          }
          else if (!specialCase_)
          {
            // non special case, (not pubsub) so no selector
            gmo_.MatchOptions = MQConstants.MQMO_NONE;
          }

          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "GetAMessage() : About to MQGET. Retry #" + tries++);
          }


          try
          {
            // Make API calls directly
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "GetAMessage() : No spi optimisation.");
            }

            // If the receive queue is missing or was closed, for example after Close, it is
            // reopened with openOptions_ before the get.
            if ((mqReceiveQueue_ == null) || (!mqReceiveQueue_.IsOpen))
            {
              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "GetAMessage() : Creating new mqReceiveQueue_!");
              }

              mqReceiveQueue_ = new MQQueue(session_.QueueManager,
                                            wmqQueue_.GetStringProperty("XMSC_DESTINATION_NAME"),
                                            openOptions_,
                                            session_.QueueManager.Name,
                                            "",
                                            "");
            }
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "GetAMessage() : About to get. thisWaitTime = " + thisWaitTime);
              Tr.Debug(tc, "GetAMessage() : About to get. gmo_.WaitInterval = " + gmo_.WaitInterval);
            }

            try
            {
              // receivedMessage_ is reused for every get. It must be cleared and its MD version
              // reset first, or stale descriptor fields would be sent as match criteria.
              receivedMessage_.ClearMessage();
              receivedMessage_.Version = MQConstants.MQMD_VERSION_2;
              mqReceiveQueue_.Get(receivedMessage_, gmo_);
            }
            catch (MQException e)
            {
              // Some queue managers reject a version-2 MQMD with MQRC_MD_ERROR. The same get is
              // retried once with version 1, and any other reason is rethrown.
              if (e.ReasonCode == MQConstants.MQRC_MD_ERROR)
              {
                if (tc.DebugEnabled)
                {
                  Tr.Debug(tc, "GetAMessage() : Get call failed for MD version 2. Now trying MD version 1.");
                }

                try
                {
                  receivedMessage_.ClearMessage();
                  receivedMessage_.Version = MQConstants.MQMD_VERSION_1;
                  mqReceiveQueue_.Get(receivedMessage_, gmo_);
                  if (tc.DebugEnabled)
                  {
                    Tr.Debug(tc, "GetAMessage() : Get call completed for MD version 1.");
                  }
                }
                catch (MQException e2)
                {
                  if (tc.DebugEnabled)
                  {
                    Tr.Debug(tc, "GetAMessage() : Get call failed for MD version 1 with the following exception:");
                  }
                  if (tc.DebugEnabled)
                  {
                    Tr.Exception(tc, e2);
                  }

                  throw e2;
                }
              }
              else
              {
                if (tc.DebugEnabled)
                {
                  Tr.Debug(tc, "GetAMessage() : Get call failed for MD version 2 with the following exception:");
                }
                if (tc.DebugEnabled)
                {
                  Tr.Exception(tc, e);
                }

                throw e;
              }
            }

            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "GetAMessage() : Get call completed");
            }

            // persistent message got under syncpoint-if-persistent
            if (syncPoint_ == SPIP && receivedMessage_.Persistence == MQConstants.MQPER_PERSISTENT)
            {
              session_.CommitRequired = true;
            }

            /* assume the returned message is wanted */
            bool messageWanted = true;

            /* check for local messages */
            if (setForPubSub_)
            {
              if (noLocal_)
              {
                // no-local applies only to topics. Point-to-point consumers have noLocal_ forced
                // to false in PTPInitialise.
                messageWanted = !IsLocalMessage();
              }
            }
            else if (useBrowse_)
            {
              // In browse mode, the seen lists stop the same unwanted message from being tested
              // again on every pass.
              messageWanted = IsNewPTPMessage();
            }

            /* if the message is still wanted then continue to see if it matches the selct */
            if (messageWanted)
            {
              // IsMessageSelected builds the message even when no selector applies. A null result
              // means only "not selected".
              mqRMsg = IsMessageSelected();
              if (mqRMsg == null)
              {
                messageWanted = false;
              }
            }

            /* remove the browsed message if it has been requested
             * or if we've got a pubsub message
             */
            if (useBrowse_)
            {
              // Wanted browsed messages are accepted, and pub/sub messages are always removed,
              // unwanted ones being deleted. Each browse therefore consumes the message from the
              // subscriber queue.
              if (messageWanted || setForPubSub_)
              {
                bool msgRemoved = RemoveBrowsedMessage(messageWanted);
                // If another consumer took the message between browse and get, nothing is returned
                // and the loop goes on.
                if (!msgRemoved)
                {
                  mqRMsg = null;
                }
                // After a removal on a pass that started from the top, the next browse starts from
                // the top again.
                if (rescan)
                {
                  needsRestart_ = true;
                }
              }
              else
              {
                /* we have a browse message that isn't required. Add it
                 * to the list of seen messages
                 */
                if (messageID != null)
                {
                  nextGenSeenList_.Add(messageID, new object());
                }

                mqRMsg = null;
              }
            }

            /* hand the message to poison handling if the backoutThreshold has been reached */
            if (backOutThreshold_ != 0 && receivedMessage_.BackoutCount >= backOutThreshold_)
            {
              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "GetAMessage() : backoutThreshold reached");
              }

              /* handle possible poison message. if this works, then the
               * message lies on the backout q and should not be handed
               * out to the receiving application.
               */
              xnMsg = new WmqMsg(receivedMessage_, xmsPropertyContextInstance_);
              WmqMessage msg = xnMsg.CreateXMSMessage(session_);
              HandlePoisonMessage(msg);

              /* signal not interested */
              messageWanted = false;
            }

            // A commit decision is made only when a message was actually got. Otherwise there is
            // no unit of work to settle.
            if (mqRMsg != null)
            {
              // call CommitIfRequired only when mqRMsg is not null.
              // Assert: mqRMsg != null -> get for this message is completed.
              CommitIfRequired(messageWanted, true);
            } // end mqRMsg != null

            if (!messageWanted)
            {
              mqRMsg = null;
            }

            switch (session_.AcknowledgeMode)
            {
              case AcknowledgeMode.CLIENT_ACKNOWLEDGE:
              case AcknowledgeMode.SESSION_TRANSACTED:
                // In client-ack and transacted modes, the message is tied to the session so a
                // later Acknowledge or Commit settles it, and the session is flagged as having
                // pending work.
                if (messageWanted && mqRMsg != null)
                {
                  //only associate the session with the message if the message
                  //is retrieved successfully using mqGet
                  mqRMsg.Session = session_;
                  session_.CommitRequired = true;
                }
                break;
              case AcknowledgeMode.AUTO_ACKNOWLEDGE:
              case AcknowledgeMode.DUPS_OK_ACKNOWLEDGE:
                break;

            }
          }
          catch (MQException e)
          {// The mqReceiveQueue_.Get() has failed
            // check that we haven't timed out etc... and continue
            if (e.ReasonCode == MQConstants.MQRC_NO_MSG_AVAILABLE)
            { // <- specifically that no message was available - an expected outcome
              // timerExpired makes the next pass exit if its computed wait is zero or less.
              timerExpired = true;

              // Closing the consumer or session ends the wait with null, even for a for-ever
              // receive.
              if (IsClosed || session_.IsClosed)
              {
                if (tc.DebugEnabled)
                {
                  Tr.Debug(tc, "GetAMessage() : Session has been closed. Returning null.");
                }

                return null;
              }

              // check the hints from rescan interval
              if (Time.CurrentTimeMillis() >= rescanTimeMillis_)
              {
                expireRescan = true;
              }

              if (rescan || expireRescan)
              {
                needsRestart_ = true;
              }

              // Only gets that actually waited count towards the total. No-wait browses add
              // nothing, so the time-out still depends on real waiting.
              if ((gmo_.Options & MQConstants.MQGMO_WAIT) == MQConstants.MQGMO_WAIT)
              {
                totalTimeWaited += thisWaitTime;
              }

              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "GetAMessage() : Used " + totalTimeWaited + " of " + timeOut + " ms");
              }

              // Example: with timeOut 12000, chunks of 5000, 5000 and 2000 add up to 12000, and
              // the receive returns null.
              if (timeOut != -1L && totalTimeWaited >= timeOut)
              {
                if (tc.DebugEnabled)
                {
                  Tr.Debug(tc, "GetAMessage() : totalTimeWaited >= timeOut. Bailing out.");
                }

                return null;
              }

              /* If we're operating in browse mode, remember the list of browsed messages and reset the list
               */
              if (useBrowse_)
              {
                if (tc.DebugEnabled)
                {
                  Tr.Debug(tc, "GetAMessage() : Requesting restart");
                }

                // Reaching the end of the queue in browse mode ends a pass. The next browse
                // restarts from the top.
                needsRestart_ = true;

                // swap the seen lists
                prevGenSeenList_ = nextGenSeenList_;
                int listSize = prevGenSeenList_.Count;
                if (listSize < 10)
                  listSize = 10;

                nextGenSeenList_ = new Hashtable(listSize);
              } // useBrowse
            }
            else
            {
              // abort the operation
              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "GetAMessage() : MQException thrown while getting message:");
              }

              if (tc.EntryEnabled)
              {
                Tr.Exit(tc, "GetAMessage()");
              }

              // Any other MQ failure ends the receive with an IllegalStateException that links the
              // MQ exception.
              ThrowGenericException(typeof(IllegalStateException),
                                    null,
                                    e,
                                    this,
                                    tc,
                                    null);
            }
          } // end get loop exception
        }
        while (mqRMsg == null && running);
        return mqRMsg;

      }
      catch (Exception e)
      {
        if (tc.DebugEnabled)
        {
          Tr.Exception(tc, e);
        }

        throw e;
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "GetAMessage()");
        }
      }
    }


    /// <summary>
    /// Receive message asynchronously.
    /// </summary>
    /// <param name="timeout">timeOut</param>
    internal bool ReceiveAsync(long timeout)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "ReceiveAsync()");
      }
      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "ReceiveAsync() : timeout = " + timeout);
      }

      bool retValue = false;
      try
      {

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "ReceiveAsync() : Performing initial validity checks");
        }

        CheckConsumerValidity();

        // If no MessageListener registered, throw exception
        if (MessageListener == null)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "ReceiveAsync() : No registered MessageListener. Throwing new Exception.");
          }
          if (tc.EntryEnabled)
          {
            Tr.Exit(tc, "ReceiveAsync via Exception");
          }
          ThrowNoMsgListener();
        }

        // If mqReceiveQueue_ is null
        if (mqReceiveQueue_ == null)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "ReceiveAsync() : MQ Queue reference is null. Throwing new Exception.");
          }
          throw XMSErrUtil.NewException(typeof(XMSException),
                                        "NULL_ASYNC_QUEUE_CWSMQ0119",
                                        null,
                                        null,
                                        this,
                                        tc,
                                        null);
        }

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "ReceiveAsync() : Validity checks passed");
        }

        /* if the session is stopped return immediately */
        if (session_.State != WmqSessionState.Started)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "ReceiveAsync() : Session is not started returning immediately");
          }

          return false;
        }

        WmqMessage msg = GetAMessage(timeout);

        if (msg != null)
        {
          // In non-transacted client-ack mode, the message must refer to the session so the
          // application's Acknowledge reaches it.
          if (!session_.Transacted && ackMode_ == AcknowledgeMode.CLIENT_ACKNOWLEDGE)
          {
            msg.Session = session_;
          }

          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "ReceiveAsync() : Entering async delivery block");
          }

          if (MessageListener != null)
          {
            // reattempt to onMessage() under some conditions

            bool attemptRedelivery = true;

            // attempt count

            int asyncAttempts = 0;
            while (attemptRedelivery == true)
            {
              try
              {
                // call the message listener callback method with this message
                attemptRedelivery = false; // every re-atempt must have reason for re-attempting
                asyncAttempts++;
                MessageListener.OnMessage(msg);
              }
              catch (Exception e)
              {
                if (tc.DebugEnabled)
                {
                  Tr.Debug(tc, "Exception thrown from MessageListener.onMessage()");
                  Tr.Exception(tc, e);
                }

                // Only auto and dups-ok modes retry the listener here. The retry count is
                // maxAsyncAttempts_: 5 by default, or the queue's backout threshold when that is
                // non-zero. For example, with a threshold of 3 the listener is called at most 3
                // times.
                if (ackMode_ == AcknowledgeMode.AUTO_ACKNOWLEDGE ||
                    ackMode_ == AcknowledgeMode.DUPS_OK_ACKNOWLEDGE)
                {
                  if (asyncAttempts < maxAsyncAttempts_)
                  {
                    if (tc.DebugEnabled)
                    {
                      Tr.Debug(tc, "We will attempt to redeliver this message");
                    }

                    attemptRedelivery = true;
                    // Every retry after the first is marked as redelivered.
                    msg.JMSRedelivered = true;
                    continue; // go back to while()
                  }
                }

                // After the last failed attempt, the message is put back. PutBackMsg acts only for
                // non-transacted auto or dups-ok sessions and does nothing in other modes.
                PutBackMsg(receivedMessage_);
              }
            }// end while
          } // end if (MessageListener != null)
          else // null listener
          {
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "ReceiveAsync() : MessageListener has been deregistered before we could pass it the message");
            }

            // The listener was removed while the message was in flight. The message is put back
            // before the error is raised.
            PutBackMsg(receivedMessage_);
            ThrowNoMsgListener();
          }

          // Commit if required etc.
          CommitIfRequired(true, false);
          if (session_.AcknowledgeMode == AcknowledgeMode.CLIENT_ACKNOWLEDGE ||
              session_.AcknowledgeMode == AcknowledgeMode.SESSION_TRANSACTED)
          {
            msg.Session = session_;
          }
          retValue = true;
        }
        return retValue;
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "ReceiveAsync()");
        }
      }
    }


    /// <summary>
    /// If we get an exception, put the message back onto the queue.
    /// </summary>
    /// <param name="Msg">MQMessage</param>
    private void PutBackMsg(MQMessage Msg)
    {
      int mqOO;
      MQQueue queue;
      MQPutMessageOptions pmo;

      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "PutBackMsg", Msg);
      }

      // In transacted and client-ack sessions the message is still in the unit of work, so backing
      // out is left to the session. Only auto and dups-ok put a copy back.
      if (!session_.Transacted)
      {
        if (ackMode_ == AcknowledgeMode.AUTO_ACKNOWLEDGE || ackMode_ == AcknowledgeMode.DUPS_OK_ACKNOWLEDGE)
        {
          /* put a new copy back on the queue - usual if we
           * were auto-acknowledging or dups_ok_acknowledge
           */
          mqOO = MQConstants.MQOO_OUTPUT | MQConstants.MQOO_PASS_ALL_CONTEXT | MQConstants.MQOO_FAIL_IF_QUIESCING;
          queue = session_.QueueManager.AccessQueue(destination_.Name, mqOO, session_.QueueManager.Name, null, null);

          try
          {
            /* we want to transmit this message into the queue again */
            pmo = new MQPutMessageOptions();
            // Passing all context keeps the original identity and origin fields on the copy. This
            // needs the receive queue opened with MQOO_SAVE_ALL_CONTEXT, as PTPInitialise does.
            pmo.Options = MQConstants.MQPMO_PASS_ALL_CONTEXT;
            pmo.ContextReference = mqReceiveQueue_;
            queue.Put(Msg, pmo);
          }
          catch (MQException e)
          {
            if (tc.DebugEnabled)
            {
              Tr.Exception(tc, e);
            }

            // The copy is not back, so the get must not be committed: the failure ends this
            // delivery before the caller's commit, as a failure to open the queue does.
            throw;
          }
          finally
          {
            if (queue != null)
            {
              queue.Close();
            }
            if (tc.EntryEnabled)
            {
              Tr.Exit(tc, "PutBackMsg");
            }
          }
        }// end if - only needed for AUTO and DUPS acks
      }// end if - not transacted
    }

    /// <summary>
    /// Method to finish opening the incoming message, and determine whether
    /// or not this is the consumers own message. It does this by opening the
    /// RFH or RFH2, and getting the connection id name/value field.
    /// </summary>
    private bool IsLocalMessage()
    {
      bool retVal = false;

      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "IsLocalMessage()");
      }

      try
      {
        ulong format = 0;
        int i;

        // The 8 bytes of the MQMD Format field are packed big-endian into one ulong. This lets the
        // header type be checked with one compare against the constants above, in either character
        // set.
        for (i = 0; i < 8; i++)
        {
          format <<= 8;
          ulong tmp = receivedMessage_.Format[i];
          if (tmp < 0)
          {
            tmp += 256;
          }
          format += tmp;
        }

        string id = null;
        if (format == FORMAT_RFH || format == FORMAT_RFH_EBCDIC)
        {
          // see if we get RFH or RFH2
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "IsLocalMessage() : Received message has RFH1 header");
          }

          try
          {
            RFH rfh = new RFH(receivedMessage_);
            if (rfh != null)
            {
              id = rfh.GetValue("UNIQUE_CONNECTION_ID");
            }
          }
          catch (Exception)
          {
            // do nothing
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "IsLocalMessage() : Couldn't create an RFH from the incoming message");
            }
          }
        }
        else if (format == FORMAT_RFH2 || format == FORMAT_RFH2_EBCDIC)
        {
          //see if we get RFH or RFH2
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "IsLocalMessage() : Received message has RFH2 header");
          }

          // manually read this from the read buffer
          int totalLength = 0;
          int nameValueLength = 0;

          int encoding = receivedMessage_.Encoding;
          // These are fixed offsets into the RFH2 header. 8 bytes are skipped, StrucLength is
          // read, 20 bytes are skipped, NameValueLength is read, and 4 more bytes are skipped: 40
          // bytes in all from the header start.
          receivedMessage_.SkipBytes(8);
          // Length of the entire RFH header
          totalLength = receivedMessage_.ReadInt();
          receivedMessage_.SkipBytes(20);
          // NameValueLen is the length of  the name-value pairs 
          nameValueLength = receivedMessage_.ReadInt();
          receivedMessage_.SkipBytes(4);
          // The name-value area is taken as everything after the 40 fixed bytes. For example, a
          // StrucLength of 120 gives 80 bytes of folders.
          nameValueLength = totalLength - 40; // Only the name value pairs are required

          // A negative length, or one beyond the message data, means a corrupt header and is
          // rejected before any bytes are read.
          if (nameValueLength < 0 || nameValueLength > receivedMessage_.DataLength)
          {
            ThrowWrongMsgFormat(new object[] { "IsLocalMessage" });
          }

          byte[] data = receivedMessage_.ReadBytes(nameValueLength);

          // should be UTF8 as all Name Value Tags are converted into UTF8 in Consumer
          string nameValueString = System.Text.Encoding.UTF8.GetString(data);
 
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "IsLocalMessage() : nameValueString is " + nameValueString);
          }

          // If either tag is missing, IndexOf returns -1 and Substring throws. The catch below
          // reports that as a wrong message format.
          int offsetStart = nameValueString.IndexOf("<UNIQUE_CONNECTION_ID>") + "<UNIQUE_CONNECTION_ID>".Length;
          int offsetEnd = nameValueString.IndexOf("</UNIQUE_CONNECTION_ID>");
          id = nameValueString.Substring(offsetStart, offsetEnd - offsetStart);

        }
        else
        {
          ThrowWrongMsgFormat(new object[] { "IsLocalMessage" });
        }

        if (id == null)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "IsLocalMessage() : No UNIQUE_CONNECTION_ID in message");
          }
        }
        else
        {
          // An RFH1 header carries the connection id as hex of its UTF-8 bytes, while RFH2 carries
          // it as plain text. Each format is compared in its own form.
          if ((format == FORMAT_RFH || format == FORMAT_RFH_EBCDIC) &&
              id.Equals(WMQXMSUtil.BytesToHex(System.Text.Encoding.UTF8.GetBytes(session_.Connection.ConnectionID))))
          {
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "IsLocalMessage() : RFH1 ID's match (" + id + "), therefore the message is local!");
              Tr.Debug(tc, "Message will be discarded. Setting retry = true");
            }
            retVal = true;
          }
          else if ((format == FORMAT_RFH2 || format == FORMAT_RFH2_EBCDIC) &&
                   id.Equals(session_.Connection.ConnectionID))
          {
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "IsLocalMessage() : RFH2 ID's match (" + id + "), therefore the message is local!");
              Tr.Debug(tc, "Message will be discarded. Setting retry = true");
            }
            retVal = true;
          }
          else
          {
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "IsLocalMessage() : IDs don't match. Incoming=" + id + ", Connection=" + session_.Connection.ConnectionID);
              Tr.Debug(tc, "Message is non-local, therefore valid");
            }
            retVal = false;
          }
        }

        // rewind the message
        receivedMessage_.Seek(0);

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "IsLocalMessage() : returning " + retVal);
        }

        return retVal;
      }
      catch (MQException e)
      {
        if (tc.DebugEnabled)
        {
          Tr.Exception(tc, e);
          Tr.Debug(tc, "IsLocalMessage() : Leaving via MQException");
        }

        throw e;
      }
      catch (Exception e2)
      {
        // Any non-MQ parsing failure, such as a bad substring or a short buffer, is reported as a
        // wrong message format.
        throw TraceWrongMsgFormat(new object[] { "IsLocalMessage" }, e2);
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "IsLocalMessage()");
        }
      }
    }


    /// <summary>
    /// Method to check a received message against the selector - if one isn't set then return the message
    /// </summary>
    private WmqMessage IsMessageSelected()
    {
      try
      {
        // selector
        WmqMsg xnMsg = null;
        WmqMessage xnMessage = null;
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "IsMessageSelected()");
        }

        try
        {
          xnMsg = new WmqMsg(receivedMessage_, xmsPropertyContextInstance_);
          xnMessage = xnMsg.CreateXMSMessage(session_);
        }
        catch (Exception e)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "IsMessageSelected() : Exception thrown creating XMSMessage");
            Tr.Exception(tc, e);
          }

          throw e;
        }

        bool messageSuitable = true;
        // A selector is applied locally only when browsing a queue, or for pub/sub when selection
        // is client-side. Otherwise MQ matching or the broker has already filtered.
        if ((setForPTP_ && useBrowse_) || (setForPubSub_ && selectorSet_))
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "IsMessageSelected() : About to check selector");
          }

          messageSuitable = selector_.IsSelected(xnMessage);
        }
        else
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "IsMessageSelected(): Just returning WmqMessage");
          }

          // no selection is needed, so we can just use WmqMessage
          return xnMessage;
        }

        if (messageSuitable)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "IsMessageSelected() : messageSuitable is true, returning WmqMessage");
          }

          return xnMessage;
        }
        else
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "IsMessageSelected() : messageSuitable is false, returning null");
          }

          return null;
        }
      }
      catch (Exception e)
      {
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "IsMessageSelected() : Leaving via Exception ");
        }

        throw e;
      } // catch
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "IsMessageSelected()");
        }
      } // finally
    }


    /// <summary>
    /// Method to determine whether a commit is required, and if so to do
    /// it depending on the acknowledgeMode given to the session when the
    /// consumer was created.
    ///
    /// Is not called from GetAMessage() if wmqRMsg is null, a commit will not be required then.
    /// </summary>
    private void CommitIfRequired(bool messageWanted, bool calledFromGetAMessage)
    {
      try
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "CommitIfRequired()");
        }

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "CommitIfRequired() : Message is" + (messageWanted ? " " : " not ") + "wanted");
          Tr.Debug(tc, "CommitIfRequired() : Session.acknowledgeMode = " + ackMode_);
        }

        // In async delivery the session settles the unit of work after the listener runs. When
        // called from GetAMessage, this only records whether a commit will be needed.
        if (session_.IsAsynchronous || MessageListener != null)
        {
          if (calledFromGetAMessage)
          {
            if (setForPubSub_)
            {
              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "We are in PubSub async delivery mode");
              }

              session_.CommitRequired = true;
            }
            else if (setForPTP_)
            {
              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "We are in PTP async delivery mode");
              }

              // only set session.commitRequired when mesage is being delivered
              if (messageWanted)
              {
                session_.CommitRequired = true;
              }
              else
              {
                session_.CommitRequired = false;
              }
            }
            return; // don't commit / acknowledge yet. Session will do it
          }
        }

        // We are in synchronous mode
        switch (ackMode_)
        {
          case AcknowledgeMode.AUTO_ACKNOWLEDGE:
          case AcknowledgeMode.DUPS_OK_ACKNOWLEDGE:
            // Auto and dups-ok acknowledge at once, but only when the get was under syncpoint.
            // Under SPIP that means only persistent messages, and with NO_SYNCPOINT there is
            // nothing to commit.
            if (syncPoint_ == SPIP)
            {
              if (receivedMessage_.Persistence == MQConstants.MQPER_PERSISTENT)
              {
                session_._AcknowledgeInternal();
              }
            }
            else if (syncPoint_ == SYNCPOINT)
            {
              session_._AcknowledgeInternal();
            }
            // do nothing if NO_SYNCPOINT
            session_.CommitRequired = false;
            break;
            
          case AcknowledgeMode.CLIENT_ACKNOWLEDGE:
          case AcknowledgeMode.SESSION_TRANSACTED:
            // commit only if no message was wanted and nothing is pending
            // for the application, otherwise the application commits
            if (!messageWanted && !session_.CommitRequired)
            {
              if (Transacted || ackMode_ == AcknowledgeMode.SESSION_TRANSACTED)
              {
                session_.Commit(false);
              }
              else
              {
                session_._AcknowledgeInternal();
              }
              session_.CommitRequired = false;
            }
            else
            {
              session_.CommitRequired = true;
            }
            break;

          default:
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "CommitIfRequired() : Unknown acknowledge mode. Value = " + ackMode_);
            }

            throw XMSErrUtil.NewException(typeof(XMSException),
                                          "INVALID_ACKNOWLEDGE_MODE_CWSMQ0230",
                                          new object[] { "CommitIfRequired()" },
                                          null,
                                          this,
                                          tc,
                                          null);
        }
      }
      catch (Exception e)
      {
        if (tc.DebugEnabled)
        {
          Tr.Exception(tc, e);
        }

        throw e;
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "CommitIfRequired()");
        }
      }
    }

    /// <summary>
    /// Method to determine whether the message msgid should be
    /// accepted (i.e. it has not been seen before) or rejected
    /// (i.e. it has been seen before, so reject it).
    /// </summary>
    private bool IsNewPTPMessage()
    {
      try
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "IsNewPTPMessage()");
        }

        /* look for the id in the seen-list */
        string messageID = Encoding.UTF8.GetString(receivedMessage_.MessageId);

        // This returns "not new" only for an id that was in the previous pass's list and has not
        // yet been met in this pass. Recording it in the current list means a second meeting in
        // the same pass is treated as new again.
        bool retVal = (messageID != null &&
                       prevGenSeenList_.ContainsKey(messageID) &&
                       !(nextGenSeenList_.ContainsKey(messageID)));

        if (retVal == true)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "IsNewPTPMessage() : Message found in seen list. Skipping.");
          }

          nextGenSeenList_.Add(messageID, new object());

          return false;
        }

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "IsNewPTPMessage() : returning true");
        }

        return true;
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "IsNewPTPMessage()");
        }
      }
    }

    /// <summary>
    /// Method to inquire which the backout queue is and how many times the
    /// message should be redelivered.
    /// </summary>
    private void SetupBackoutDLQ()
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "SetupBackoutDLQ()");
      }

      // The receive queue must already be open with MQOO_INQUIRE. A null queue ends in the general
      // catch, leaving the threshold at 0.
      MQQueue inqQueue = mqReceiveQueue_;
      MQQueue baseQueue = null;
      try
      {
        int options = MQConstants.MQOO_INQUIRE |
                      MQConstants.MQOO_INPUT_SHARED;

        // Backout settings belong to the base queue, so for an alias queue the base is opened and
        // inquired instead.
        if (inqQueue.QueueType == MQConstants.MQQT_ALIAS)
        {
          /* If its an alias, inquire target of alias */
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "SetupBackoutDLQ() : Queue " + inquireQueue + "is an ALIAS queue.");
          }

          int[] ai = new int[] { MQConstants.MQCA_BASE_Q_NAME };

          /* Note charattr length for queue name is 48 */
          byte[] aqname = new byte[48];

          // Do the actual MQ Inquire call
          inqQueue.Inquire(ai, new int[0], aqname);
          string basename = Encoding.UTF8.GetString(aqname, 0, 48);

          // and access the base queue
          baseQueue = session_.QueueManager.AccessQueue(basename,
                                                        options,
                                                        session_.QueueManager.Name,
                                                        null, //alternateUserId
                                                        null);  //sharingConversions (always null)

          // change our reference so the main part of this method
          // works unchanged
          inqQueue = baseQueue;
        } // Queue is alias check

        int[] a = new int[] { MQConstants.MQCA_BACKOUT_REQ_Q_NAME };
        byte[] aqnameb = new byte[48];

        inqQueue.Inquire(a, new int[0], aqnameb);
        string borq = Encoding.UTF8.GetString(aqnameb, 0, 48).Trim();

        /* Inquire backout threshold and queue type */
        int[] selectors = new int[] { MQConstants.MQIA_BACKOUT_THRESHOLD, MQConstants.MQIA_Q_TYPE };
        int[] intAttr = new int[2];

        inqQueue.Inquire(selectors, intAttr, null);
        int threshold = intAttr[0];
        backOutThreshold_ = threshold;
        queueType_ = intAttr[1];

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "SetupBackoutDLQ() : Returned from inquire, threshold = " + threshold + ", borq = '" + borq + "'");
        }

        // A non-zero threshold also limits how often the listener is retried in ReceiveAsync.
        if (threshold != 0)
        {
          maxAsyncAttempts_ = threshold;
        }

          // Without a backout queue name, poison messages go to the queue manager's dead-letter
          // queue.
          if (borq.Length != 0)
          {
            backoutRetryQueue_ = borq.Trim();
          }
          else
          {
            backoutRetryQueue_ = session_.DeadLetterQueue.Trim();
          }
      }
      catch (MQException e)
      {
        // If the queue cannot be inquired because it is in use, a threshold of 20 is assumed.
        // Poison handling then still applies.
        if (e.ReasonCode == MQConstants.MQRC_OBJECT_IN_USE)
        {
          backOutThreshold_ = 20;

          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "SetupBackoutDLQ() : Cannot inquire backout threshold, hence defaulting value to " + backOutThreshold_);
            Tr.Exception(tc, e);
          }
        }
        else
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "SetupBackoutDLQ() : Cannout inquire BOQNAME and BOTHRESH");
            Tr.Exception(tc, e);
          }
        }
      }
      catch (Exception e)
      {
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "SetupBackoutDLQ() : Error setting up BOQ and DLQ");
          Tr.Exception(tc, e);
        }
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "SetupBackoutDLQ()");
        }

        // Before returning close the base queue if it is open.
        if (baseQueue != null && baseQueue.IsOpen)
        {
          baseQueue.Close();
          inqQueue = null;
        }
      }
    }

    /* Method for handling bad messages (causing exceptions) */
    private void BackoutRequeue(MQMessage msg)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "BackoutRequeue()");
      }

      MQQueue theQueue = null;

      try
      {
        /* Make sure there is a backout queue to use */
        if (backoutRetryQueue_ == null || backoutRetryQueue_.Length == 0)
        {
          ThrowNoBackoutq(new object[] { "BackoutRequeue" });
        }

        backoutRetryQueue_ = backoutRetryQueue_.Trim();

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "BackoutRequeue() : BORQ = <" + backoutRetryQueue_ + ">");
        }

        try
        {
          int options = MQConstants.MQOO_OUTPUT |
                        MQConstants.MQOO_PASS_ALL_CONTEXT |
                        MQConstants.MQOO_FAIL_IF_QUIESCING;

          theQueue = session_.QueueManager.AccessQueue(backoutRetryQueue_,
                                                       options,
                                                       session_.ResolvedQmName,
                                                       null,  //alternateUserId
                                                       null);  //sharingConversions (always null)

          MQPutMessageOptions pmo = new MQPutMessageOptions();
          // The requeue put is in the same unit of work as the get that removed the message, so
          // the move is all or nothing.
          pmo.Options = MQConstants.MQPMO_SYNCPOINT |
                        MQConstants.MQPMO_PASS_ALL_CONTEXT;

          // Pass the context of the received message.
          pmo.ContextReference = mqReceiveQueue_;
          theQueue.Put(msg, pmo);

          // In transacted and client-ack sessions, the application's Commit or Acknowledge settles
          // the move.
          if (Transacted || ackMode_ == AcknowledgeMode.CLIENT_ACKNOWLEDGE)
          {
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "BackoutRequeue() : Unable to commit requeued message as session is transacted or Client Ack");
            }
          }
          else
          {
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "BackoutRequeue() : Commiting requeued message");
            }

            session_.QueueManager.Commit();
          }
        }
        catch (MQException e)
        {
          if (e.ReasonCode == MQConstants.MQRC_NO_MSG_AVAILABLE)
          {
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "BackoutRequeue() : Message to requeue has disappeared! Continue as normal");
            }
          }
          else
          {
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "BackoutRequeue() : Unable to requeue message");
            }
          }

          // The error names the opened queue if there is one, else the configured backout queue
          // name.
          object[] propInserts = new object[] { theQueue != null ? theQueue.Name : backoutRetryQueue_ };
          ThrowSendFailed(propInserts, e);
        }

      }
      catch (Exception e)
      {
        if (tc.DebugEnabled)
        {
          Tr.Exception(tc, e);
        }

        throw e;
      }
      finally
      {
        try
        {
          if (theQueue != null)
          {
            theQueue.Close();
          }
        }
        catch (MQException)
        {
        }

        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "BackoutRequeue()");
        }
      }
    }

    /// <summary>
    /// Method to dequeue a browsed message from a PTP queue.
    /// Wanted messages are accepted, unwanted ones are deleted from the queue.
    /// The method returns true if the message was removed, and false otherwise.
    /// </summary>
    private bool RemoveBrowsedMessage(bool messageSuitable)
    {
      try
      {
        bool messageRemoved = true;

        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "RemoveBrowsedMessage()");
        }

        int oldGetOptions = gmo_.Options;

        // Accept options carry the session's syncpoint setting. Delete options always use
        // NO_SYNCPOINT, so an unwanted message is removed at once and outside the unit of work.
        if (messageSuitable)
        {
          gmo_.Options = acceptOptions_;
        }
        else
        {
          gmo_.Options = deleteOptions_;
        }

        try
        {
          // A buffer length of 1 is used because the browse already read the message. With
          // ACCEPT_TRUNCATED_MSG, the get removes it and reports a truncation warning.
          mqReceiveQueue_.Get(receivedMessage_, gmo_, 1);
          messageRemoved = true;
        }
        catch (MQException e)
        {
          // The truncation warning is the expected result of the one-byte get, and the message
          // counts as removed.
          if (e.CompletionCode == MQConstants.MQCC_WARNING
              && e.ReasonCode == MQConstants.MQRC_TRUNCATED_MSG_ACCEPTED)
          {
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "RemoveBrowsedMessage() : Accepted truncated message. Expected result");
            }

            messageRemoved = true;
          }
          else if (e.ReasonCode == MQConstants.MQRC_NO_MSG_UNDER_CURSOR)
          {
            //the message is no longer under the cursor
            messageRemoved = false;
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "RemoveBrowsedMessage() : Couldn't dequeue message - message expired or competing consumers?");
            }
          }
          else if (e.ReasonCode == MQConstants.MQRC_NO_MSG_AVAILABLE)
          {
            //the message is no longer available
            messageRemoved = false;
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "RemoveBrowsedMessage() : Couldn't dequeue message - message expired or competing consumers?");
            }

          }
          else
          {
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "RemoveBrowsedMessage() : Caught Exception thrown from Get()");
            }

            ThrowGenericException(typeof(IllegalStateException),
                                  new object[] { e, "WmqMessageConsumer.RemoveBrowsedMessage" },
                                  null,
                                  e,
                                  tc,
                                  null);
          }
        }
        finally
        {
          // return to original options 
          gmo_.Options = oldGetOptions;
        }

        return messageRemoved;
      }
      catch (Exception e)
      {
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "RemoveBrowsedMessage() : Leaving via Exception");
        }

        throw e;
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "RemoveBrowsedMessage()");
        }
      }
    }

    /// <summary>
    /// Remove a known bad message from the queue.
    /// This method causes the message to take the action indicated by the MQMD Report field.
    /// Options are - discarded or put on the Dead Letter Queue
    /// </summary>
    /// <param name="msg">MQMessage to remove</param>
    /// <param name="reason">The reason for removing the message.</param>
    private void RemoveBadMessage(MQMessage msg, int reason)
    {
      // If the report type includes discarded then discard
      // otherwise DLQ

      if (tc.EntryEnabled)
      {
              Tr.Entry(tc, "RemoveBadMessage()");
      }

      try
      {
        // If the sender asked for discard, the message is dropped, with a report if requested.
        // Otherwise it is wrapped in a dead-letter header and sent to the DLQ.
        if ((msg.Report & MQConstants.MQRO_DISCARD_MSG) == MQConstants.MQRO_DISCARD_MSG)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "RemoveBadMessage() : Discarding message as per MQMD.Report");
          }

          Discard(msg, reason);
        }
        else
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "RemoveBadMessage() : Dead-lettering message as per MQMD.Report");

          }
          DeadLetter(msg, reason);
        }
      }
      catch (Exception e)
      {
        if (tc.DebugEnabled)
        {
          Tr.Exception(tc, e);
        }

        throw e;
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "RemoveBadMessage()");
        }
      }
    }


    /// <summary>
    /// Discard the message. If an exception report is requested it is sent to the replyTo queue,
    /// or, wrapped in an MQDLH, to the DLQ if that fails.
    /// </summary>
    /// <param name="msgRef">The MQ message reference</param>
    /// <param name="reason">The MQ Reason code for discarding the message.</param>
    private void Discard(MQMessage msgRef, int reason)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "Discard()");
      }

      WmqMsg msg = new WmqMsg(msgRef, xmsPropertyContextInstance_);
      MQMessage reportMsg = null;

      try
      {
        // A report is produced only when exception reports with full data were requested.
        if ((msg.mqMessage.Report & MQConstants.MQRO_EXCEPTION_WITH_FULL_DATA) != 0)
        {
          /* A report must be generated */
          reportMsg = GenerateReport(msg, reason);

          String replyToQueue = msg.mqMessage.ReplyToQueueName.Trim();
          String replyToQueueMgr = msg.mqMessage.ReplyToQueueManagerName.Trim();

          /* Put the report message on the replyTo queue */
          try
          {

            int options = MQConstants.MQOO_OUTPUT | MQConstants.MQOO_PASS_ALL_CONTEXT | MQConstants.MQOO_FAIL_IF_QUIESCING;
            MQQueue reportQueue = session_.QueueManager.AccessQueue(
                                                                 replyToQueue,
                                                                 options,
                                                                 replyToQueueMgr,
                                                                 null,  //alternateUserId
                                                                 null);  //sharingConversions (always null)
            MQPutMessageOptions pmo = new MQPutMessageOptions();
            // The report put is in the same unit of work as the removal of the bad message.
            pmo.Options = MQConstants.MQPMO_SYNCPOINT | MQConstants.MQPMO_PASS_ALL_CONTEXT;
            pmo.ContextReference = mqReceiveQueue_;
            reportQueue.Put(reportMsg, pmo);

            reportQueue.Close();

          }
          catch (MQException e)
          {
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "Discard() : Could not put report message to replyToQ");
              Tr.Exception(tc, e);
              Tr.Debug(tc, "Discard() : Attempting to put to DLQ instead");
            }

            // Reading and writing the property back is meant to make the session resolve its DLQ
            // name lazily.
            if (session_.DeadLetterQueue == null)
            {
              session_.DeadLetterQueue = session_.DeadLetterQueue; // call getter
            }

            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "Discard() : DLQ = <" + session_.DeadLetterQueue + ">");
            }

            // dlq error handling
            if (session_.DeadLetterQueue == null || session_.DeadLetterQueue.Length == 0)
            {
              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "Discard() : Unable to find DLQ name - is one defined?");
              }

              ThrowDlqFailed(new object[] { "Discard" }, null);
            }

            // Construct a report DLH header - it wasn't possible to put the report
            // message to the report queue so we will just stick the report message
            // in a DLH and send that
            DLH dlh = new DLH();
            dlh.Reason = e.ReasonCode;
            dlh.DestQName = replyToQueue;
            dlh.DestQMgrName = replyToQueueMgr;
            dlh.PutApplType = MQConstants.MQAT_WINDOWS_NT;
            dlh.PutApplName = "Message Service Client .NET ";

            // The date is built as a number year*10000 + month*100 + day and kept to its last 8
            // digits, which gives 8 digits with the year first.
            string tempDate = "00000000" + (DateTime.Today.Year * 10000 + DateTime.Today.Month * 100 + DateTime.Today.Day);
            tempDate = tempDate.Substring(tempDate.Length - 8);
            dlh.PutDate = tempDate;

            // The time is built as hour*1000000 + minute*10000 + second*100 + ms, then left-padded
            // to 8 digits. For example, 9:05:07 and 30 ms gives 9050730, which becomes "09050730".
            string tempTime = "00000000" + (DateTime.Now.Hour * 1000000 + DateTime.Now.Minute * 10000 + DateTime.Now.Second * 100 + DateTime.Now.Millisecond);
            tempTime = tempTime.Substring(tempTime.Length - 8);
            dlh.PutTime = tempTime;

            // need to write this into Report Message
            dlh.Write(reportMsg);

            // Put it onto the DLQ and await corrective action
            int theOptions = MQConstants.MQOO_OUTPUT | MQConstants.MQOO_PASS_ALL_CONTEXT | MQConstants.MQOO_FAIL_IF_QUIESCING;
            MQQueue theReportDlq = session_.QueueManager.AccessQueue(session_.DeadLetterQueue,
                                                                     theOptions,
                                                                     session_.ResolvedQmName,
                                                                     null, //alternateUserId
                                                                     null);  //sharingConversions (always null)
            MQPutMessageOptions dlqpmo = new MQPutMessageOptions();
            dlqpmo.Options = MQConstants.MQPMO_SYNCPOINT | MQConstants.MQPMO_PASS_ALL_CONTEXT;
            dlqpmo.ContextReference = mqReceiveQueue_;
            theReportDlq.Put(reportMsg, dlqpmo);

            theReportDlq.Close();
          }
        }
      }
      catch (MQException e)
      {
        if (tc.EntryEnabled)
        {
          Tr.Exception(tc, e);
        }

        // If the message has already gone, the discard has nothing left to do.
        if (e.ReasonCode == MQConstants.MQRC_NO_MSG_AVAILABLE)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "Discard() : Message to discard has disappeared! Continue as normal");
          }
        }
        else if (msg != null && msg.mqMessage.Persistence == MQConstants.MQPER_NOT_PERSISTENT)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "Discard() : Could not send report message, but message isnon-persistent - so subsume the error");
          }
        }
        else
        {
          // report failed.. we should back out
          try
          {
            if (Transacted || ackMode_ == AcknowledgeMode.CLIENT_ACKNOWLEDGE)
            {
              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "Discard() : Unable to backout the message as session is transacted or Client Ack");
              }
            }
            else
            {
              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "Discard() : Backing out the message");
              }

              // For a persistent message the unit of work is backed out so the message returns to
              // the queue. This happens only when this code owns the unit of work, that is, not
              // transacted and not client-ack.
              session_.QueueManager.Backout();
            }
          }
          catch (MQException)
          {
            // ignored so that the original exception is reported
          }

          ThrowGenericException(new object[] { }, e, null, null, "XMS_WMQ_205");
        }
      }
      catch (Exception e)
      {
        if (tc.DebugEnabled)
        {
          Tr.Exception(tc, e);
        }

        if (msg != null && msg.mqMessage.Persistence == MQConstants.MQPER_NOT_PERSISTENT)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "Discard() : Message is non-persistent so ignoring error");
          }
        }
        else
        {
          // report failed.. we should back out
          try
          {
            if (Transacted || ackMode_ == AcknowledgeMode.CLIENT_ACKNOWLEDGE)
            {
              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "Discard() : Unable to backout the message as session is transacted or Client Ack");
              }
            }
            else
            {
              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "Discard() : Backing out the message");
              }

              session_.QueueManager.Backout();
            }
          }
          catch (MQException)
          {
            // ignored so that the original exception is reported
          }

          throw e;
        }
      }

      // This is reached when the report succeeded or its failure was absorbed. The removal and any
      // report are committed together unless the session owns the unit of work.
      try
      {
        if (Transacted || ackMode_ == AcknowledgeMode.CLIENT_ACKNOWLEDGE)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "Discard() : Unable to commit the report message as session is transacted or Client Ack");
          }
        }
        else
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "Discard() : Commiting the report message");
          }

          session_.QueueManager.Commit();
        }
      }
      catch (MQException e)
      {
        ThrowGenericException(new object[] { }, e, null, null, "XMS_WMQ_206");
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "Discard()");
        }
      }
    }

    /// <summary>
    /// Method to wrap up a message referenced by message in an
    /// MQDLH and put it on the appropriate DLQ.
    /// </summary>
    /// <param name="message">The MQ message reference</param>
    /// <param name="reason">The MQ Reason code for dead lettering the message</param>
    private void DeadLetter(MQMessage message, int reason)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "DeadLetter()");
      }

      MQMessage reportMsg = null;
      string replyToQueue = null;
      string replyToQueueMgr = null;
      MQQueue reportQueue = null;
      MQQueue dlqueue = null;

      WmqMsg msg = new WmqMsg(message, xmsPropertyContextInstance_);

      try
      {
        // The DLQ name is inquired from the queue manager once and cached on the session.
        if (session_.DeadLetterQueue == null)
        {
          // inquire the DLQ of the queue manager
          try
          {
            int[] ai = new int[] { MQConstants.MQCA_DEAD_LETTER_Q_NAME };
            byte[] dlq = new byte[48];

            session_.QueueManager.Inquire(ai, new int[1], dlq);
            string dql = session_.Connection.WmqQmgrCcsidAsEncoding.GetString(dlq).Trim();
            if (dql != string.Empty)
            {
              session_.DeadLetterQueue = dql;
            }
          }
          catch (MQException e)
          {
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "DeadLetter(): qm.inquire threw " + e);
            }
            // A broken connection is fatal here. Other inquire failures fall through to the "no
            // DLQ" check.
            if (e.ReasonCode == MQConstants.MQRC_CONNECTION_BROKEN)
            {
              ThrowGenericException(new object[] { }, e, null, null, "XMS_WMQ_207");
            } //else swallow the exception and continue
          }
        }

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "DeadLetter() : DLQ = <" +
                       session_.DeadLetterQueue + ">");
        }

        // Without a DLQ name the message cannot be dead-lettered, so the caller's handling fails.
        if (session_.DeadLetterQueue == null || session_.DeadLetterQueue.Length == 0)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "DeadLetter() : Unable to find DLQ name - is one defined?");
          }

          ThrowDlqFailed(new object[] { "Discard" }, null);
        }

        // Generate a Report Message if one is requested
        if ((msg.mqMessage.Report & MQConstants.MQRO_EXCEPTION_WITH_FULL_DATA) != 0)
        {
          reportMsg = GenerateReport(msg, reason);
          replyToQueue = msg.mqMessage.ReplyToQueueName.Trim();
          replyToQueueMgr = msg.mqMessage.ReplyToQueueManagerName.Trim();
        }

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "DeadLetter() : Constructing DLH");
        }

        // Construct a DLQ header
        DLH dlh = new DLH();
        dlh.Reason = reason;
        // The header records the queue the message was taken from, so it can be put back there
        // later.
        dlh.DestQName = mqReceiveQueue_.Name;
        dlh.DestQMgrName = session_.QueueManager.Name;
        dlh.PutApplType = MQConstants.MQAT_JAVA;
        dlh.PutApplName = "MQ XMS Message Consumer";
        string tempDate = "00000000" + (DateTime.Today.Year * 10000 + DateTime.Today.Month * 100 + DateTime.Today.Day);
        tempDate = tempDate.Substring(tempDate.Length - 8);
        dlh.PutDate = tempDate;

        string tempTime = "00000000" + (DateTime.Now.Hour * 1000000 + DateTime.Now.Minute * 10000 + DateTime.Now.Second * 100 + DateTime.Now.Millisecond);
        tempTime = tempTime.Substring(tempTime.Length - 8);
        dlh.PutTime = tempTime;

        MQMessage ddlhMsg = msg.mqMessage;

        // Then write this DLH into the message
        dlh.Write(ddlhMsg);

        int oo = MQConstants.MQOO_OUTPUT | MQConstants.MQOO_PASS_ALL_CONTEXT | MQConstants.MQOO_FAIL_IF_QUIESCING;
        dlqueue = session_.QueueManager.AccessQueue(session_.DeadLetterQueue,
                                                    oo,
                                                    session_.QueueManager.Name,
                                                    null, //alternateUserId
                                                    null);  //sharingConversions (always null)

        MQPutMessageOptions pmo = new MQPutMessageOptions();
        // The DLQ put is in the unit of work that removed the message.
        pmo.Options = MQConstants.MQPMO_SYNCPOINT;
        dlqueue.Put(ddlhMsg, pmo);

        if (reportMsg != null)
        {
          try
          {
            // try putting to the report queue in syncpoint
            int theOO = MQConstants.MQOO_OUTPUT | MQConstants.MQOO_PASS_ALL_CONTEXT | MQConstants.MQOO_FAIL_IF_QUIESCING;
            reportQueue = session_.QueueManager.AccessQueue(replyToQueue,
                                                            theOO,
                                                            replyToQueueMgr,
                                                            null,  //alternateUserId
                                                            null); //sharingConversions (always null)

            pmo = new MQPutMessageOptions();
            pmo.Options = MQConstants.MQPMO_SYNCPOINT | MQConstants.MQPMO_PASS_ALL_CONTEXT;
            pmo.ContextReference = mqReceiveQueue_;

            reportQueue.Put(reportMsg, pmo);
          }
          catch (MQException e)
          {
            /* Failed to get back to a remote queue manager, or had a duff reportMsg - write it to the DLQ too */

            dlh.DestQName = replyToQueue;
            dlh.DestQMgrName = replyToQueueMgr;
            dlh.Reason = e.ReasonCode;

            dlh.Write(reportMsg);

            dlqueue.Put(reportMsg,pmo);
          }
        }
      }
      catch (MQException e)
      {
        if (tc.DebugEnabled)
        {
          Tr.Exception(tc, e);
        }

        if (e.ReasonCode == MQConstants.MQRC_NO_MSG_AVAILABLE)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "DeadLetter() : Message to dead-letter has disappeared! Continue as normal");
          }
        }
        else if (msg != null && msg.mqMessage.Persistence == MQConstants.MQPER_NOT_PERSISTENT)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "DeadLetter() : Could not send report message, but message isnon-persistent - so subsume the error");
          }
        }
        else
        {
          // backout - reportMsg put failed
          try
          {
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "DeadLetter() : Backing out attempt to send Report message");
            }

            if (Transacted || session_.AcknowledgeMode == AcknowledgeMode.CLIENT_ACKNOWLEDGE)
            {
              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "DeadLetter() : Unable to backout Report message as session is transacted or Client Ack");
              }
            }
            else
            {
              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "DeadLetter() : Backing out Report message");
              }

              session_.QueueManager.Backout();
            }
          }
          catch (MQException)
          {
            // ignored so that the original exception is reported
          }

          ThrowDlqFailed(new object[] { "DeadLetter()" }, e);
        }
      }
      catch (Exception e)
      {
        if (tc.DebugEnabled)
        {
          Tr.Exception(tc, e);

          Tr.Exit(tc, "DeadLetter()");
        }

        if (msg != null && msg.mqMessage.Persistence == MQConstants.MQPER_NOT_PERSISTENT)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "DeadLetter() : Message is non-persistent so ignoring error");
          }
        }
        else
        {
          // backout - DLQ put failed
          try
          {
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "DeadLetter() : Backing out attempt to DLQ message");
            }

            if (Transacted || ackMode_ == AcknowledgeMode.CLIENT_ACKNOWLEDGE)
            {
              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "DeadLetter() : Unable to backout DLQ'd message as session is transacted or Client Ack");
              }
            }
            else
            {
              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "DeadLetter() : Backing out DLQ'd message");
              }

              session_.QueueManager.Backout();
            }
          }
          catch (MQException)
          {
            // ignored so that the original exception is reported
          }

          throw e;
        }
      }

      // The queues are closed before committing, and the commit again applies only when this code
      // owns the unit of work.
      try
      {
        if (dlqueue != null)
        {
          dlqueue.Close();
        }

        if (reportQueue != null)
        {
          reportQueue.Close();
        }

        if (Transacted ||
            ackMode_ == AcknowledgeMode.CLIENT_ACKNOWLEDGE)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "DeadLetter() : Unable to commit requeued message as session is transacted or Client Ack");
          }
        }
        else
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "DeadLetter() : Commiting requeued message");
          }

          session_.QueueManager.Commit();
        }
      }
      catch (MQException e)
      {
        ThrowDlqFailed(new object[] { "DeadLetter" }, e);
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "DeadLetter()");
        }
      }
    }

    /// <summary>
    /// Generate a report message for a failed message, taking the descriptor
    /// fields and, if requested, the data of the old message.
    /// </summary>
    /// <param name="msg">The message that failed</param>
    /// <param name="reason">The reason that the message failed</param>
    private MQMessage GenerateReport(WmqMsg msg, int reason)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "GenerateReport()");
      }

      // Report message
      MQMessage reportMessage = new MQMessage();
      MemoryStream aMemoryStream = new MemoryStream(); // used for MQRFH handling
      BinaryWriter writer = new BinaryWriter(aMemoryStream); //wrap the stream

      try
      {
        // The report must not itself ask for reports, which could start a chain of reports.
        reportMessage.Report = MQConstants.MQRO_NONE; //reset because we're extracting report data from the original Message
        reportMessage.MessageType = MQConstants.MQMT_REPORT;
        reportMessage.Expiry = MQConstants.MQEI_UNLIMITED;
        reportMessage.Feedback = reason; // report of message with error code reason.
        reportMessage.Encoding = msg.mqMessage.Encoding; // taken from old message.
        reportMessage.CharacterSet = msg.mqMessage.CharacterSet; // taken from old message.
        reportMessage.Format = msg.mqMessage.Format; // taken from old message.
        reportMessage.Priority = msg.mqMessage.Priority; // taken from old message.
        reportMessage.Persistence = msg.mqMessage.Persistence; // taken from old message.

        // if they asked for message_id_data 
        if ((msg.mqMessage.Report & MQConstants.MQRO_PASS_MSG_ID) == MQConstants.MQRO_PASS_MSG_ID)
        {
          reportMessage.MessageId = msg.mqMessage.MessageId; // taken from old message.
        }

        // if they really asked for correl_id_data
        if ((msg.mqMessage.Report & MQConstants.MQRO_PASS_CORREL_ID) == MQConstants.MQRO_PASS_CORREL_ID)
        {
          reportMessage.CorrelationId = msg.mqMessage.CorrelationId; // taken from old message.
        }
        else
        { // if no correl id was requested then use message_id as correl_id for the report
          reportMessage.CorrelationId = msg.mqMessage.MessageId;
        }

        // we can't set the replyTo to a null rep queue - just make it equal to ""
        reportMessage.ReplyToQueueName = "";

        reportMessage.ReplyToQueueManagerName = session_.ResolvedQmName;

        // assure a good app_id is used
        reportMessage.PutApplicationType = MQConstants.MQAT_JAVA;
        reportMessage.PutApplicationName = "MQ XMS Message Consumer";

        // Now we have to deal with either copying the whole original message
        // to the report message body or just the header part
        if ((msg.mqMessage.Report & MQConstants.MQRO_EXCEPTION_WITH_FULL_DATA) ==
            MQConstants.MQRO_EXCEPTION_WITH_FULL_DATA)
        {
          byte[] data = new byte[msg.messageData.Length];
          data = msg.messageData;

          // Pack the message bytes onto the message
          reportMessage.Write(data);
        }
        else if ((msg.mqMessage.Report & MQConstants.MQRO_EXCEPTION_WITH_DATA) ==
                 MQConstants.MQRO_EXCEPTION_WITH_DATA)
        {
          string format = msg.mqMessage.Format;
          int charSet = msg.mqMessage.CharacterSet;

          try
          {
            // Only formats starting with "MQH" carry an MQ header worth copying.
            if (format.StartsWith("MQH"))
            {
              // the bad message has a header, write it out
              msg.WriteTo(new BinaryWriter(writer.BaseStream), charSet);
            }
          }
          catch (IOException)
          {
          }
        }
      }
      catch (IOException e)
      {
        if (tc.DebugEnabled)
        {
          Tr.Exception(tc, e);
        }

        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "GenerateReport()");
        }

        throw e;
      }
      catch (MQException e)
      {
        if (tc.DebugEnabled)
        {
          Tr.Exception(tc, e);
        }

        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "GenerateReport()");
        }

        throw e;
      }

      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "GenerateReport()");
      }

      return reportMessage;
    }//GenerateReport()

    /// <summary>
    /// Marks the consumer as closed
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
      // Disposing only marks the consumer closed so later calls fail. Queues and subscriptions are
      // released only by Close.
      closed_ = true;
    }// dispose()


    /// <summary>
    /// Method to set up the get, browse, accept, delete and open options
    /// used by this WmqMessageConsumer.
    /// </summary>
    private void CreateMQOpenOptions()
    {
      // Reset the options
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "CreateMQOpenOptions()");
      }

      /* New MQGMO structure */
      gmo_ = new MQGetMessageOptions();
      gmo_.Version = MQConstants.MQGMO_VERSION_1;

      // FIQ
      if (session_.Fiq == FIQ_ON)
      {
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "CreateMQOpenOptions() : FIQ behaviour : Yes");
        }

        gmo_.Options |= MQConstants.MQGMO_FAIL_IF_QUIESCING;

        // Fail-if-quiescing is applied to every kind of call, so a quiescing queue manager ends
        // waits instead of blocking shutdown.
        openOptions_ |= MQConstants.MQOO_FAIL_IF_QUIESCING;
        browseOptions_ |= MQConstants.MQGMO_FAIL_IF_QUIESCING;
        acceptOptions_ |= MQConstants.MQGMO_FAIL_IF_QUIESCING;
        deleteOptions_ |= MQConstants.MQGMO_FAIL_IF_QUIESCING;
      }
      else if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "CreateMQOpenOptions() : FIQ behaviour : No");
      }

      // no selection on message fields by default
      gmo_.MatchOptions = MQConstants.MQMO_NONE;

      /*
       * the default get/open options are initialised here.
       *
       * also remember that the wait_interval is set separately in
       * the GetAMessage() method.
       */
      getOptions_ = gmo_.Options;

      browseOptions_ |= MQConstants.MQGMO_BROWSE_FIRST;
      acceptOptions_ |= MQConstants.MQGMO_ACCEPT_TRUNCATED_MSG | MQConstants.MQGMO_MSG_UNDER_CURSOR;
      // Unwanted messages are deleted outside syncpoint, so a later backout never brings them
      // back.
      deleteOptions_ |= MQConstants.MQGMO_NO_SYNCPOINT | MQConstants.MQGMO_ACCEPT_TRUNCATED_MSG | MQConstants.MQGMO_MSG_UNDER_CURSOR;

      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "CreateMQOpenOptions() : getOptions = " + getOptions_);
        Tr.Debug(tc, "CreateMQOpenOptions() : browseOptions = " + browseOptions_);
        Tr.Debug(tc, "CreateMQOpenOptions() : deleteOptions = " + deleteOptions_);
        Tr.Debug(tc, "CreateMQOpenOptions() : acceptOptions = " + acceptOptions_);
        Tr.Debug(tc, "CreateMQOpenOptions() : openOptions = " + openOptions_);
      }
      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "CreateMQOpenOptions()");
      }
    }

    /// <summary>
    /// Sets up the selector of this consumer and decides whether
    /// browsing is needed to select messages.
    /// </summary>
    private void SetupMessageSelection(MQMessage receivedMsg, MQGetMessageOptions getMsgOptions)
    {

      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "SetupMessageSelection()");
      }

      selector_ = new WmqSelector();
      // selector_ is a new WmqSelector and is compared with the string "\0", which decides whether
      // this exception is thrown.
      if (selector_.Equals("\0"))
      {
        throw XMSErrUtil.NewException(typeof(XMSException),
                                    "INVALID_SELECTOR_CWSMQ0102",
                                    null,
                                    null,
                                    this,
                                    tc,
                                    null);

      }

      // SetSelector returns true when the selector can be expressed as MQ message-id or
      // correlation-id matching in getMsgOptions. In that case no local browse is needed.
      specialCase_ = selector_.SetSelector(messageSelector_, new WmqMsg(receivedMsg, null), getMsgOptions);

      /* If there is no valid selector then check to see if useBrowse_ needs to be set */
      if (selector_.selector.Trim().Length == 0)
      {
        useBrowse_ = false;
      }
      else
      {
        // Browsing is needed only for a non-empty selector that MQ cannot match natively.
        useBrowse_ = !specialCase_;
      }

      selectorString_ = selector_.Selector;

      // Get BrokerMessageSelectionMode
      int msgSelectionMode = session_.Connection.BrokerMessageSelection;

      // Enable selectors
      if (msgSelectionMode == MSG_SELECTION_BROKER)
      {
        selectorSet_ = false;
      }
      else
      {
        selectorSet_ = true;
      }

      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "SetupMessageSelection() : selectorSet = " + selectorSet_);
        Tr.Debug(tc, "SetupMessageSelection() : useBrowse = " + useBrowse_);
      }

      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "SetupMessageSelection()");
      }
    }

    /// <summary>
    /// Method to determine whether this MessageConsumer is still valid.
    /// It throws an exception if it has been closed.
    /// </summary>
    private void CheckConsumerValidity()
    {
      if (IsClosed)
      {
        Exception e = XMSErrUtil.NewException(typeof(XMSException),
                                              "CONSUMER_CLOSED_CWSMQ0100",
                                              new object[] { },
                                              null,
                                              this,
                                              tc,
                                              null);
        if (tc.DebugEnabled)
        {
          Tr.Exception(tc, e);
        }

        throw e;
      }
    }

    /// <summary>
    /// Throws an exception of the given type because the consumer could not be created for the destination
    /// </summary>
    private void ThrowBadDestinationException(Type exceptionType,
                                              string destName,
                                              string probeId)
    {
      Exception e = XMSErrUtil.NewException(exceptionType,
                                            "MC_CREATE_FAILED_CWSMQ0108",
                                            new object[] { destName },
                                            null,
                                            null,    /* caller  */
                                            null,    /* tc */
                                            probeId);
      if (tc.DebugEnabled)
      {
        Tr.Exception(tc, e);
      }

      throw e;
    }

    /// <summary>
    /// Throws an XMSException wrapping the caught exception
    /// </summary>
    private void ThrowGenericException(object[] messageParams,
                                       Exception caughtException,
                                       object caller,
                                       TraceComponent theirTc,
                                       string probeId)
    {
      ThrowGenericException(typeof(XMSException), messageParams, caughtException, caller, theirTc, probeId);
    }

    /// <summary>
    /// This one allows the exceptionType to be specified
    /// </summary>
    private void ThrowGenericException(Type exceptionType,
                                       object[] messageParams,
                                       Exception caughtException,
                                       object caller,
                                       TraceComponent theirTc,
                                       string probeId)
    {
      Exception e = XMSErrUtil.NewException(exceptionType,
                                            "EXCEPTION_RECEIVED_CWSMQ0006",
                                            messageParams,
                                            caughtException,
                                            caller,
                                            theirTc,
                                            probeId);

      // set the linkedException.
      if (caughtException != null)
      {
        if (tc.DebugEnabled)
        {
          Tr.Exception(tc, caughtException);
        }

        // The original cause is also kept as LinkedException on XMS exceptions.
        if (e is XMSException)
        {
          ((XMSException) e).LinkedException = caughtException;
        }
      }

      if (tc.DebugEnabled)
      {
        Tr.Exception(tc, e);
      }

      throw e;
    }

    /// <summary>
    /// Throws an exception because a message could not be put to the dead letter queue
    /// </summary>
    private void ThrowDlqFailed(object[] messageParams, Exception caughtException)
    {
      Exception e = XMSErrUtil.NewException(typeof(IllegalStateException),
                                            "DLQ_FAILED_CWSMQ0011",
                                            messageParams,
                                            null,
                                            caughtException,
                                            tc,
                                            null);
      if (caughtException != null)
      {
        if (tc.DebugEnabled)
        {
          Tr.Exception(tc, caughtException);
        }
      }

      if (tc.DebugEnabled)
      {
        Tr.Exception(tc, e);
      }

      throw e;
    }

    private void ThrowTempTopicDeleted()
    {
      Exception e = XMSErrUtil.NewException(typeof(InvalidDestinationException),
                                            "TEMPTOPIC_DELETED_CWSMQ0184",
                                            new object[] { },
                                            null,
                                            null,   /* caller */
                                            tc,
                                            null);
      if (tc.DebugEnabled)
      {
        Tr.Exception(tc, e);
      }

      throw e;
    }

    private void ThrowTempTopicOutOfScope()
    {
      Exception e = XMSErrUtil.NewException(typeof(InvalidDestinationException),
                                            "TEMPTOPIC_OUT_OF_SCOPE_CWSMQ0186",
                                            new object[] { },
                                            null,
                                            null,     /* caller*/
                                            tc,
                                            null);
      if (tc.DebugEnabled)
      {
        Tr.Exception(tc, e);
      }

      throw e;
    }

    private void ThrowTempTopicInvalid()
    {
      Exception e = XMSErrUtil.NewException(typeof(InvalidDestinationException),
                                            "TEMPTOPIC_NOT_VALID_CWSMQ0187",
                                            new object[] { },
                                            null,
                                            null, /* caller */
                                            tc,
                                            null);
      if (tc.DebugEnabled)
      {
        Tr.Exception(tc, e);
      }

      throw e;
    }

    private void ThrowInvalidSubq(object[] messageParams)
    {
      Exception e = XMSErrUtil.NewException(typeof(InvalidDestinationException),
                                            "PUBSUB_INVALID_SUBQ_CWSMQ0114",
                                            messageParams,
                                            null,
                                            null,   /* caller */
                 tc,
                                            null);
      if (tc.DebugEnabled)
      {
        Tr.Exception(tc, e);
      }

      throw e;
    }

    private void ThrowAsyncInProgress()
    {
      Exception e = XMSErrUtil.NewException(typeof(IllegalStateException),
                                            "ASYNC_IN_PROGRESS_CWSMQ0101",
                                            null,
                                            null,
                                            this,    /* caller  */
                                            tc,
                                            null);
      if (tc.DebugEnabled)
      {
        Tr.Exception(tc, e);
      }

      throw e;
    }

    private void ThrowInvalidProperty()
    {
      Exception e = XMSErrUtil.NewException(typeof(IllegalStateException),
                                            "MC_INVALID_PROPERTY_CWSMQ0109",
                                            null,
                                            null,
                                            this,   /* caller  */
                                            tc,
                                            null);
      if (tc.DebugEnabled)
      {
        Tr.Exception(tc, e);
      }

      throw e;
    }

    private void ThrowNoMsgListener()
    {
      Exception e = XMSErrUtil.NewException(typeof(IllegalStateException),
                                            "NO_MSG_LISTENER_CWSMQ0118",
                                            null,
                                            null,
                                            this,   /* caller */
                                            tc,
                                            null);
      if (tc.DebugEnabled)
      {
        Tr.Exception(tc, e);
      }

      throw e;
    }

    private void ThrowWrongMsgFormat(object[] messageParams)
    {
      throw TraceWrongMsgFormat(messageParams, null);
    }

    private Exception TraceWrongMsgFormat(object[] messageParams, Object caller)
    {
      Exception e = XMSErrUtil.NewException(typeof(IllegalStateException),
                                            "WRONG_MSG_FORMAT_CWSMQ0127",
                                            messageParams,
                                            null,
                                            caller,
                                            tc,
                                            null);
      if (tc.DebugEnabled)
      {
        Tr.Exception(tc, e);
      }
      return e;
    }

    private void ThrowNoBackoutq(object[] messageParams)
    {
      Exception e = XMSErrUtil.NewException(typeof(IllegalStateException),
                                            "NO_BOQ_DEFINED_CWSMQ0112",
                                            messageParams,
                                            null,
                                            null, /* caller   */
                 tc,
                                            null);
      if (tc.DebugEnabled)
      {
        Tr.Exception(tc, e);
      }

      throw e;
    }

    private void ThrowSendFailed(object[] messageParams, Object caller)
    {
      Exception e = XMSErrUtil.NewException(typeof(IllegalStateException),
                                            "SEND_FAILED_CWSMQ0082",
                                            messageParams,
                                            null,
                                            caller,  /* caller  */
                 tc,
                                            null);

      if (tc.DebugEnabled)
      {
        Tr.Exception(tc, e);
      }

      throw e;
    }



    /// <summary>
    /// Method to determine whether local messages are noLocal.
    /// </summary>
    /// <value>True if local messages are noLocal.</value>
    public bool NoLocal
    {
      get
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "NoLocal.get()");
        }

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "NoLocal.get() value = " + noLocal_);
        }

        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "NoLocal.get()");
        }

        return noLocal_;
      }
      // NoLocal is fixed when the consumer is created, so setting it always throws.
      set
      {
        System.Type t = typeof(System.NotSupportedException);
        string s = "PROP_READONLY_CWSMQ0012";
        object[] objs = new object[1];
        objs[0] = "XMSC_NOLOCAL";
        throw XMSErrUtil.NewException(t, s, objs, null, this, tc, null);
      }
    }

    /// <summary>
    /// Method to determine whether the MessageConsumer is transacted.
    /// </summary>
    /// <value>True if the MessageConsumer is transacted.</value>
    public bool Transacted
    {
      get
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "Transacted.get()");
        }

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "Transacted.get() value = " + noLocal_);
        }

        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "Transacted.get()");
        }

        return transacted_;
      }
      set
      {
        try
        {
          if (tc.EntryEnabled)
          {
            Tr.Entry(tc, "Transacted.set()");
          }
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "Transacted.set() value = " + value);
          }

          // Transacted comes from the session, so setting it always throws.
          Type t = typeof(XMSException);
          string s = "PROP_READONLY_CWSMQ0012";
          object[] objs = new object[1];
          objs[0] = "XMSC.TRANSACTED";
          throw XMSErrUtil.NewException(t, s, objs, null, this, tc, null);
        }
        finally
        {
          if (tc.EntryEnabled)
          {
            Tr.Exit(tc, "Transacted.set()");
          }
        }
      }//set
    }

    private int GetCharacterSet(ProviderMessage msg, ProviderDestination dest)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "GetCharacterSet()");
      }

      Object autoProp = null;
      int mqCcsid = 0;

      try
      {
        // get the messages property
        // If no CCSID is specified, use the destination's CCSID
        // or else the connection's CCSID.
        if (msg.PropertyExists("JMS_IBM_Character_Set"))
        {
          autoProp = msg.GetStringProperty("JMS_IBM_Character_Set");
        }
        else if (dest.PropertyExists("CCSID"))
        {
          autoProp = dest.GetIntProperty("CCSID");
        }
        else
        {
          mqCcsid = session_.Connection.WmqCcsid;
        }

        if (autoProp is int)
        {
          mqCcsid = (int) autoProp;
        }
        else if (autoProp is String)
        {
          mqCcsid = int.Parse((String) autoProp);
        }
        else if (autoProp is Encoding)
        {
          mqCcsid = WmqCcsid.GetMqCcsid((Encoding) autoProp);
        }

        if (mqCcsid == 0)
        {
          mqCcsid = session_.Connection.WmqCcsid;
        }

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "GetCharacterSet() : mqCcsid = " + mqCcsid);
        }
      }
      catch (Exception)
      {
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "GetCharacterSet() : using default mqCcsid = " + mqCcsid);
        }

        mqCcsid = session_.Connection.WmqCcsid;
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "GetCharacterSet()");
        }
      }

      return mqCcsid;
    }
  }// class
}// namespace
