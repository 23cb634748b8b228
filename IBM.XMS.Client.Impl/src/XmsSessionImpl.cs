using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Provider;

namespace IBM.XMS.Client.Impl
{
  /// <summary>
  /// Session over a ProviderSession. It owns its producers, consumers and browsers, which Dispose
  /// closes, and it tracks received but uncommitted messages for the acknowledge modes. Calls that
  /// would race with asynchronous delivery are rejected by CheckSynchronousUsage.
  /// </summary>
  internal class XmsSessionImpl : XmsPropertyContextImpl, ISession
  {
    // Create a Trace Component
    private static readonly TraceComponent tc = Tr.Register(typeof(XmsSessionImpl),
                                                            "XmsClientImpl",
                                                            "IBM.XMS.NLS.CWSMQMessages");

    /// <summary>
    /// These are the values held in state_. A session starts STOPPED and becomes STARTED only once
    /// Start() has started every consumer without error.
    /// </summary>
    private const int STATE_STARTED = 1;

    private const int STATE_STOPPED = 2;

    private readonly Hashtable sessionProps_ = new Hashtable();

    /// <summary>
    /// Shows if this is Transacted session , default is false .
    /// XMSC_TRANSACTED
    /// </summary>
    private bool transacted_;//Default :false

    /// <summary>
    /// How to  acknowledge a message is received .
    /// XMSC_ACKNOWLEDGE_MODE
    /// </summary>
    private AcknowledgeMode acknowledgeMode_; //Default:AutoAcknowledge(only in not transacted session);

    /// <summary>
    /// The providerSession connected with serve .
    /// </summary>
    private ProviderSession providerSession_;

    /// <summary>
    /// The Connection for this session.
    /// </summary>
    private XmsConnectionImpl connection_;

    /// <summary>
    /// MessageListener for async session.
    /// </summary>
    private MessageListener messageListener_;

    /// <summary>
    /// ProviderFactory holder.
    /// </summary>
    private ProviderFactoryFactory providerFactory_;

    /// <summary>
    /// ConnectionTypeName holder.
    /// </summary>
    private string connectionTypeName_;

    /// <summary>
    /// Get the committed messages in a transaction. 
    /// First message are set to uncommitted, than if committed 
    /// invoke Commit() is called, the message are committed.
    /// </summary>
    private int uncommittedReceiveCount_;

    /// <summary>
    /// Commit Threshold.
    /// </summary>
    private int dupsCommitThreshold_;

    /// <summary>
    /// Session state.
    /// </summary>
    private State state_;

    /// <summary>
    /// ASYNC_INVOCATION State, when in OnMessage.
    /// </summary>
    private readonly Lock asyncDeliveryLock_ = new Lock();

    /// <summary>
    /// This is exposed through AsyncCloseLock; no member of this class acquires it.
    /// </summary>
    private readonly Lock asyncCloseLock = new Lock();

    /// <summary>
    /// Session synchronization root object.
    /// </summary>
    private readonly object sessionSyncLock_ = new object();

    /// <summary>
    /// This lock guards moves of a consumer between syncConsumers_ and asyncConsumers_. Where locks
    /// nest, the order is sessionSyncLock_, then this lock, then a list's SyncRoot, as in Stop and
    /// RemoveConsumer.
    /// </summary>
    private readonly object consumerListsLock_ = new object();

    /// <summary>
    /// List of MessageProducers for this session.
    /// </summary>
    private ArrayList producers_;

    /// <summary>
    /// List of synchronous MessageConsumers for this session.
    /// </summary>
    private ArrayList syncConsumers_;

    /// <summary>
    /// List of asynchronous MessageConsumers for this session.
    /// </summary>
    private ArrayList asyncConsumers_;

    /// <summary>
    /// List of QueueBrowsers for this session.
    /// </summary>
    private ArrayList browsers_;


    /// <summary>
    /// FromOnMessage compares this with Thread.CurrentThread; while it is null, FromOnMessage is
    /// false on every thread.
    /// </summary>
    internal Thread messageListenerThread_;

    protected internal XmsSessionImpl partnerXASession_;

    internal ProviderMessageFactory messageFactory;

    /// <summary>
    /// Constructor for Session .
    /// </summary>
    protected internal XmsSessionImpl(
      bool transacted,
      AcknowledgeMode acknowledgeMode,
      XmsConnectionImpl connection)
      : base(connection.Properties, false)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "XmsSessionImpl_ctor(transacted,acknowledgeMode,connection)");

      try
      {
        // Start() moves the session to STARTED. Until then IsAsync is false and
        // CheckSynchronousUsage never throws.
        state_ = new State(STATE_STOPPED);//Set session status to STOPPED.

        //Commit the session or not.
        transacted_ = transacted;

        //if Session.transacted=true, acknowledgeMode=Transacted.
        if (transacted_)
        {
          // A transacted session always uses AcknowledgeMode.Transacted, and the acknowledgeMode
          // argument is ignored.
          acknowledgeMode_ = AcknowledgeMode.Transacted;
        }
        else
        {
          // The mode is copied as given, so a non-transacted session can still hold
          // AcknowledgeMode.Transacted; Dispose handles that case by rolling back.
          acknowledgeMode_ = acknowledgeMode;
        }

        connection_ = connection;
        providerFactory_ = connection.ProviderFactory;
        connectionTypeName_ = connection.ConnectionTypeName;
        // This is set only here, and no member of this class changes it afterwards. It is the
        // count at which NotifyMessagePostConsume commits in DupsOkAcknowledge mode.
        dupsCommitThreshold_ = XmsConnectionImpl.DEFAULT_DUPS_THRESHOLD;

        // The synchronized wrappers make each single Add, Remove or Count atomic. Iterating still
        // needs the SyncRoot lock or a ToArray snapshot, as Dispose and Stop use.
        producers_ = ArrayList.Synchronized(new ArrayList());
        syncConsumers_ = ArrayList.Synchronized(new ArrayList());
        asyncConsumers_ = ArrayList.Synchronized(new ArrayList());
        browsers_ = ArrayList.Synchronized(new ArrayList());

        this.messageFactory = this.connection_.MessageFactory;
        // The property is published from the effective mode, so a transacted session reports
        // Transacted here whatever was passed in.
        SetIntProperty("XMSC_ACKNOWLEDGE_MODE", (int)acknowledgeMode_);
        SetBooleanProperty("XMSC_TRANSACTED", transacted_);
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "XmsSessionImpl_ctor(transacted,acknowledgeMode,connection)");
      }
    }

    #region ISession Members
    public virtual bool FromOnMessage
    {
      get
      {
        // This flag is passed to the provider's Commit and Rollback. It is true only on the thread
        // stored in messageListenerThread_.
        return (messageListenerThread_ == Thread.CurrentThread);
      }
    }

    public virtual Lock AsyncCloseLock
    {
      get
      {
        return asyncCloseLock;
      }
    }

    public virtual AcknowledgeMode AcknowledgeMode
    {
      get
      {
        try
        {
          if (tc.EntryEnabled)
            Tr.Entry(tc, "AcknowledgeMode.set()");
          if (tc.DebugEnabled)
            Tr.Debug(tc, "AcknowledgeMode.get(): ackMode_ = " + this.acknowledgeMode_);

          CheckSynchronousUsage("AcknowledgeMode.get()");
          CheckNotClosed();

          return this.acknowledgeMode_;
        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "AcknowledgeMode.set()");
        }
      }
    }

    public virtual MessageListener MessageListener
    {
      get
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "MessageListener.get_()");

        try
        {
          CheckSynchronousUsage("MessageListener.get()");
          CheckNotClosed();

          return messageListener_;
        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "MessageListener.get_()");
        }
      }

      set
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "MessageListener.set()");

        try
        {
          // This is checked before sessionSyncLock_ is taken, so the closed check below runs only
          // for callers allowed to use the session synchronously.
          CheckSynchronousUsage("MessageListener.set()");

          //For Thread-safe purpose we enter lock for setting up the MessageListener.
          lock (sessionSyncLock_)
          {
            CheckNotClosed();
            messageListener_ = value;
          }
        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "MessageListener.set()");
        }
      }
    }

    /// <summary>
    /// Getter for the Transacted attribute.
    /// </summary>
    public virtual bool Transacted
    {
      get
      {
        try
        {
          if (tc.EntryEnabled)
            Tr.Entry(tc, "Transacted.get()");
          if (tc.DebugEnabled)
            Tr.Debug(tc, "Transacted.get(): transacted_ = " + transacted_);

          CheckSynchronousUsage("Transacted");
          CheckNotClosed();

          return this.transacted_;
        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "Transacted.get()");
        }
      }
      set
      {
        try
        {
          if (tc.EntryEnabled)
            Tr.Entry(tc, "Transacted.set()");
          if (tc.DebugEnabled)
            Tr.Debug(tc, "Transacted.set() value = " + value);

          // The transaction mode is fixed at construction, and every set attempt throws
          // NotSupportedException.
          throw XMSErrUtils.NewException(typeof(NotSupportedException),
                                             "SESSION_PROP_READONLY_CWSMQ0070",
                                             new Object[] { "Transacted" },
                                             null,
                                             this,
                                             tc);
        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "Transacted.set()");
        }
      }
    }
    #endregion ISession Members

    #region internal members

    /// <summary>
    /// Getter and setter for ProviderSession.
    /// </summary>
    public virtual ProviderSession ProviderSession
    {
      get
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "ProviderSession.get()");

        if (tc.EntryEnabled)
          Tr.Exit(tc, "ProviderSession.get()");

        return providerSession_;
      }
      set
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "ProviderSession.set()");

        // This must be assigned before Start, Stop, Dispose, the Create methods or any commit or
        // rollback, since all of them dereference providerSession_ without a null check.
        providerSession_ = value;

        if (tc.EntryEnabled)
          Tr.Exit(tc, "ProviderSession.set()");
      }
    }

    /// <summary>
    /// Getter for ConnectionTypeName.
    /// </summary>
    protected internal virtual string ConnectionTypeName
    {
      get
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "ConnectionTypeName.get()");
        if (tc.DebugEnabled)
          Tr.Debug(tc, "ConnectionTypeName.get() value =" + connectionTypeName_);
        if (tc.EntryEnabled)
          Tr.Exit(tc, "ConnectionTypeName.get()");
        return connectionTypeName_;
      }
    }

    /// <summary>
    /// Getter for State.
    /// Note: This might not be thread safe. It can be implemented through a big lock, but implemented here only for future possible usage. 
    /// </summary>
    protected internal virtual int State
    {
      get
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "State.get()");
        int retVal = state_.GetState();
        if (tc.DebugEnabled)
          Tr.Debug(tc, "State.get() value =" + retVal);
        if (tc.EntryEnabled)
          Tr.Exit(tc, "State.get()");
        return retVal;
      }
    }

    /// <summary>
    /// Getter for asyncDeliveryLock_.
    /// </summary>
    protected internal virtual Lock AsyncDeliveryLock
    {
      get
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "AsyncDeliveryLock.get()");
        if (tc.DebugEnabled)
          Tr.Debug(tc, "AsyncDeliveryLock.get() value =" + asyncDeliveryLock_);
        if (tc.EntryEnabled)
          Tr.Exit(tc, "AsyncDeliveryLock.get()");
        return asyncDeliveryLock_;
      }
    }

    /// <summary>
    /// Getter for property connection_.
    /// </summary>
    protected internal virtual IConnection Connection
    {
      get
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "Connection.get()");
        if (tc.EntryEnabled)
          Tr.Exit(tc, "Connection.get()");
        return connection_;
      }
    }

    /// <summary>
    /// Getter for XmsFactory.
    /// </summary>
    protected internal virtual ProviderXmsFactory XmsFactory
    {
      get
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "XmsFactory.get()");
        ProviderXmsFactory retVal = this.connection_.XmsFactory;
        if (tc.EntryEnabled)
          Tr.Exit(tc, "XmsFactory.get()");
        return retVal;
      }
    }

    
    protected internal virtual ProviderMessageFactory MessageFactory
    {
      get 
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "MessageFactory.get()");
        if (tc.EntryEnabled)
          Tr.Exit(tc, "MessageFactory.get()");
        return this.messageFactory;
      }
    }

    /// <summary>
    /// Getter for the number  of message producers that refers to this session.
    /// </summary>
    public virtual int ProducerCount
    {
      get
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "ProducerCount.get()");
        int retVal = producers_.Count;
        if (tc.DebugEnabled)
          Tr.Debug(tc, "ProducerCount.get() value =" + retVal);
        if (tc.EntryEnabled)
          Tr.Exit(tc, "ProducerCount.get()");
        return retVal;
      }
    }

    /// <summary>
    /// Getter for the number of message consumer that refer to this session.
    /// It derives from the number of sync consumer and async consumer
    /// </summary>
    public virtual int ConsumerCount
    {
      get
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "ConsumerCount.get()");

        int retVal = this.syncConsumers_.Count;
        retVal += this.asyncConsumers_.Count;

        if (tc.DebugEnabled)
          Tr.Debug(tc, "ConsumerCount.get() value =" + retVal);
        if (tc.EntryEnabled)
          Tr.Exit(tc, "ConsumerCount.get()");
        return retVal;
      }
    }

    /// <summary>
    /// Set committed Count back to Zero, and returns the committed count.
    /// </summary>
    internal virtual int GetAndResetCommitCount
    {
      get
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "GetAndResetCommitCount.get()");

        // The get has a side effect: reading it twice in a row returns the pending count and then
        // 0.
        int retVal = uncommittedReceiveCount_;
        uncommittedReceiveCount_ = 0;
        if (tc.DebugEnabled)
          Tr.Debug(tc, "GetAndResetCommitCount.get() value =" + retVal);
        if (tc.EntryEnabled)
          Tr.Exit(tc, "GetAndResetCommitCount.get()");
        return retVal;
      }
    }

    /// <summary>
    /// Determines whether whether some consumers are in async Mode and session state is start. 
    /// </summary>
    internal virtual bool IsAsync
    {
      get
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "IsAsync.get()");

        // This is true only when at least one consumer is registered as asynchronous and the
        // session is STARTED. A stopped session with listeners counts as synchronous.
        bool retVal = (asyncConsumers_.Count != 0) && state_.GetState() == STATE_STARTED;
        if (tc.DebugEnabled)
          Tr.Debug(tc, "IsAsync.get() value =" + retVal);

        if (tc.EntryEnabled)
          Tr.Exit(tc, "IsAsync.get()");

        return retVal;
      }
    }

    /// <summary>
    /// Getter for the lock object sessionSyncLock_ .
    /// </summary>
    internal virtual object SessionSyncLock
    {
      get
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "SessionSyncLock.get()");
        if (tc.EntryEnabled)
          Tr.Exit(tc, "SessionSyncLock.get()");
        return sessionSyncLock_;
      }
    }
    #endregion


    /**
     *  void close(): Closes the session.
     */
    public void Close()
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "Close()");

      // Any exception collected during shutdown propagates from here, and only the first one is
      // thrown.
      Dispose(true);

      if (tc.EntryEnabled)
        Tr.Exit(tc, "Close()");
    }


    public virtual void Dispose(bool disposing)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "Dispose(disposing)");
      try
      {
        // Only disposing == true does any work; with false the method just traces.
        if (disposing)
        {
          //1. Remove the session from the parent connection
          connection_.RemoveSession(this);

          // Every shutdown step runs even when an earlier one throws. The first XMSException is
          // kept and rethrown at the end; later ones are only traced.
          XMSException firstException = null;

          //2. Stop the session
          try
          {
            // changeState is false, so state_ is not set to STOPPED here; state_.Close() below
            // makes the transition.
            Stop(false);
          }
          catch (XMSException e)
          {
            // continue with the close even if the exception was thrown
            if (tc.DebugEnabled)
              Tr.Exception(tc, e);
            if (firstException == null)
              firstException = e;
          }
          try
          {
            //Block the message listeners threads if any
            AsyncDeliveryLock.Acquire();
          }
          finally
          {
            AsyncDeliveryLock.Release();
          }


          lock (sessionSyncLock_)
          {
            // When state_.Close() returns true, the remaining steps are skipped and any exception
            // already collected from Stop(false) is dropped.
            if (state_.Close())
              return;

            //4. Close all MessageConsumers that are sync.
            lock (syncConsumers_.SyncRoot)
            {
              // A snapshot is iterated so that removals from syncConsumers_ during a consumer's
              // Close() do not disturb the loop.
              Object[] receivers = syncConsumers_.ToArray();
              for (int i = 0; i < receivers.Length; i++)
              {
                try
                {
                  ((XmsMessageConsumerImpl)receivers[i]).Close();
                }
                catch (XMSException e)
                {
                  //Continue with the close even if the exception is thrown.
                  if (tc.DebugEnabled)
                    Tr.Exception(tc, e);
                  if (firstException == null)
                    firstException = e;
                }
              }


              // Clear also drops entries whose Close() threw, so no consumer stays registered
              // after close.
              syncConsumers_.Clear();
            }

            //5. Rollback current transaction if session in transacted mode.
            try
            {
              // This runs after the sync consumers are closed and before the producers and async
              // consumers. It goes through providerSession_, which is therefore closed last.
              if (transacted_)
              {
                RollbackTransaction();
              }
              else
              {
                switch (this.acknowledgeMode_)
                {
                  // Nothing is pending in this mode, because NotifyMessagePostConsume commits
                  // after each message.
                  case AcknowledgeMode.AutoAcknowledge:
                    break;
                  // A non-transacted session can still hold this mode when it was passed to the
                  // constructor, so it is rolled back like a transacted one.
                  case AcknowledgeMode.Transacted:
                    RollbackTransaction();
                    break;
                  // Receipts not yet acknowledged are rolled back rather than committed.
                  case AcknowledgeMode.ClientAcknowledge:
                    RollbackTransaction();
                    break;
                  // Receipts still below the DUPS threshold are committed rather than left
                  // pending.
                  case AcknowledgeMode.DupsOkAcknowledge:
                    CommitTransaction();
                    break;
                }
              }
            }
            catch (XMSException e)
            {
              //Continue with the close even if the exception is thrown.
              if (tc.DebugEnabled)
                Tr.Exception(tc, e);
              if (firstException == null)
                firstException = e;
            }

            //6.Close all MessageProducers.
            lock (producers_.SyncRoot)
            {
              Object[] senders = producers_.ToArray();
              for (int i = 0; i < senders.Length; i++)
              {
                try
                {
                  ((XmsMessageProducerImpl)senders[i]).Close();
                }
                catch (XMSException e)
                {
                  //Continue with the close even if the exception is thrown.
                  if (tc.DebugEnabled)
                    Tr.Exception(tc, e);
                  if (firstException == null)
                    firstException = e;
                }
              }
              producers_.Clear();
            }

            //7.Close the async QueueReceiver, TopicSubscriber
            lock (asyncConsumers_.SyncRoot)
            {
              Object[] asyncConsumers = asyncConsumers_.ToArray();
              for (int i = 0; i < asyncConsumers.Length; i++)
              {
                try
                {
                  ((XmsMessageConsumerImpl)asyncConsumers[i]).Close();
                }
                catch (XMSException e)
                {
                  //Continue with the close even if the exception is thrown.
                  if (tc.DebugEnabled)
                    Tr.Exception(tc, e);
                  if (firstException == null)
                    firstException = e;
                }
              }


              asyncConsumers_.Clear();
            }
            //8.Close all of QueueBrowsers.
            lock (browsers_.SyncRoot)
            {
              Object[] browsers = browsers_.ToArray();
              for (int i = 0; i < browsers.Length; i++)
              {
                try
                {
                  ((XmsQueueBrowserImpl)browsers[i]).Close();
                }
                catch (XMSException e)
                {
                  //Continue with the close even if the exception is thrown.
                  if (tc.DebugEnabled)
                    Tr.Exception(tc, e);
                  if (firstException == null)
                    firstException = e;
                }
              }
              browsers_.Clear();
            }

            //9.Close the connection between this session and server.
            try
            {
              // Every child Close() above runs while the provider session is still open.
              providerSession_.Close();
            }
            catch (XMSException e)
            {
              //Continue with the close even if the exception is thrown.
              if (tc.DebugEnabled)
                Tr.Exception(tc, e);
              if (firstException == null)
                firstException = e;
            }

            // This is thrown while sessionSyncLock_ is still held; the finally block still traces
            // the exit.
            if (firstException != null)
              throw firstException;
          }
        }
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "Dispose(disposing)");
      }
    }

    /// <summary>
    /// Get the provider version.
    /// </summary>
    internal int GetProviderVersion()
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "GetProviderVersion()");
      // Examples: "7.0.1" gives 7, "6" gives 6, and null or "" gives 0. A value without a dot that
      // is not a number also gives 0, because that parse is caught.
      String providerVersion = GetStringProperty("XMSC_WMQ_PROVIDER_VERSION");
      if (tc.DebugEnabled)
        Tr.Debug(tc, "GetProviderVersion()", providerVersion);

      int version = 0;
      if (providerVersion != null && providerVersion.Length > 0)
      {
        // IndexOf > 0 needs at least one character before the dot, so ".5" goes to the other
        // branch, fails to parse and yields 0. A non-numeric prefix such as "x.1" is not caught,
        // and its FormatException reaches the caller.
        if (providerVersion.IndexOf('.') > 0)
        {
          version = Convert.ToInt32(providerVersion.Substring(0, providerVersion.IndexOf('.')));

          if (tc.DumpEnabled)
            Tr.Debug(tc, "GetProviderVersion()", version);
        }
        else
        {
          try
          {
            version = Convert.ToInt32(providerVersion);

            if (tc.DumpEnabled)
              Tr.Debug(tc, "GetProviderVersion()", version);
          }
          catch (Exception)
          {
          }
        }
      }
      if (tc.EntryEnabled)
        Tr.Exit(tc, "GetProviderVersion()");
      return version;
    }

    /// <summary>
    /// If the destination is V6 Return the V6 destination, else
    /// return the original.
    /// </summary>
    public IDestination GetXmsDestination(IDestination dest)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "GetXmsDestination(dest)");

      IDestination returnDest = null;

      try
      {
        // This converts only when this session's connection type is "IBM.XMS.WMQ" and the
        // destination's is not. Every other combination throws InvalidDestinationException, so
        // null is never returned. The casts require dest to be an XmsDestinationImpl, and callers
        // check that first.
        if (connectionTypeName_ == "IBM.XMS.WMQ"
            && ((XmsDestinationImpl)dest).ConnectionTypeName != "IBM.XMS.WMQ")
        {
          string destCreationMethodName = null;
          // Any type other than Queue is rebuilt with CreateTopic.
          if (dest.TypeId == DestinationType.Queue)
          {
            destCreationMethodName = "CreateQueue";
          }
          else
          {
            destCreationMethodName = "CreateTopic";
          }
          returnDest = XmsWmqv6DestinationWrapper.GetXmsWmqV6Destination(
              "IBM.XMS.WMQ", dest.Name, destCreationMethodName);

          ((XmsDestinationImpl)returnDest).BatchProperties = ((XmsDestinationImpl) dest).Properties;
        }
        else
        {
          if (tc.DebugEnabled)
            Tr.Debug(tc, "Attempt to use an invalid destination - a V7 connection using a V6 destination");

          ThrowDestNameInvalid(dest);
        }
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "GetXmsDestination(dest)");
      }

      return returnDest;
    }

    /// <summary>
    /// Public inerface:
    /// Creates a QueueBrowser object to peek at the messages on the specified queue.
    /// This is an expensive operation, the message are delivered one at a time, rather than batching
    /// messages, until there are no more message on the queue. 
    /// </summary>
    /// <param name="queue"> the queue in the format "Queue@QueueHandlerName"</param>
    /// <param name="selector"></param>
    /// <returns></returns>
    public virtual IQueueBrowser CreateBrowser(IDestination queue, String selector)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "CreateBrowser(queue, selector)");

      try
      {
        //1. Check if session is closed.
        CheckNotClosed();

        //2. Check the destination is from the same vendor.
        SyncDestination.ExtractMqDestination(ref queue,
                                             "CreateBrowser(Destination, Selector)");

        //3. Check the synchronous usage, caused by the illegalStatusException.
        CheckSynchronousUsage("CreateBrowser");

        XmsQueueBrowserImpl res;
        ProviderQueueBrowser providerBrowser;
        //4. Create the browser in a  synchronized block. 
        lock (this.sessionSyncLock_)
        {
          // Null, foreign implementations and topics are all rejected with
          // InvalidDestinationException; only queues can be browsed.
          if (queue == null || !(queue is XmsDestinationImpl) || queue.TypeId == DestinationType.Topic)
          {
            ThrowDestNameInvalid(queue);
          }

          // A temporary queue can only be browsed from a session of the connection that created
          // it.
          if (queue is XmsTemporaryQueueImpl && ((XmsTemporaryQueueImpl)queue).Connection != connection_)
          {
            ThrowDestNameInvalid(queue);
          }
          //Create a new empty XmsQueueBrowserImpl
          res = new XmsQueueBrowserImpl(this, (XmsDestinationImpl)(queue), selector);

          //At the server the queue is considered as a MessageProducer 
          providerBrowser = providerSession_.CreateBrowser(((XmsDestinationImpl)queue).GetProviderDestination(), selector, res);
          //Pass the provider created producer.
          res.ProviderBrowser = providerBrowser;
        }

        //5. Connect the producer, session together. Increment the number of use of destination and Sesssion in this
        //   session. 
        browsers_.Add(res);

        ((XmsDestinationImpl)queue).IncrementUseCount();
        // The use count is incremented only after the provider browser was created and registered,
        // so a failure above leaves it unchanged.
        return res;
      }
      finally
      {

        if (tc.EntryEnabled)
          Tr.Exit(tc, "CreateBrowser(queue, selector)");
      }
    }

    /// <summary>
    /// (Interface method) Create a new QueueBrowser, and links it to the queue with no selector.
    /// </summary>
    public virtual IQueueBrowser CreateBrowser(IDestination queue)
    {
      CheckSynchronousUsage("CreateBrowser");
      return CreateBrowser(queue, null);
    }

    /// <summary>
    /// Helper: Create a new MessageConsumer.
    /// </summary>
    public virtual IMessageConsumer CreateConsumer(IDestination dest,
                                                   String selector,
                                                   bool noLocal)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "CreateConsumer(Destination, Selector, noLocal)");
      XmsMessageConsumerImpl res;

      IDestination tmpDest = null;

      try
      {
        //1. Check if Destination is from the same vendor.
        SyncDestination.ExtractMqDestination(ref dest,
                                       "CreateConsumer(Destination, Selector, noLocal)");

        //2. Check if it is in a synchronous session. 
        CheckSynchronousUsage("CreateConsumer");

        tmpDest = dest; // store this for the finally block

        //3. Create the QueueReceiver and call the provider to create a new consumer

        lock (this.sessionSyncLock_)
        {
          CheckNotClosed();

          // A null destination also fails this test and is reported as "<null>".
          if (!(tmpDest is XmsDestinationImpl))
          {
            ThrowConsumerCreateFailed(tmpDest);
          }

          // A destination from another connection type goes through GetXmsDestination, which
          // throws unless this session is "IBM.XMS.WMQ". Destinations of type "IBM.XMS.WMQ" pass
          // as they are.
          if (!((XmsDestinationImpl)tmpDest).ConnectionTypeName.Equals(connectionTypeName_)
              && !((XmsDestinationImpl)tmpDest).ConnectionTypeName.Equals("IBM.XMS.WMQ"))
          {
            tmpDest = GetXmsDestination(dest);
          }

          // Temporary destinations can only be consumed from a session of the connection that
          // created them.
          if ((tmpDest is XmsTemporaryQueueImpl && ((XmsTemporaryQueueImpl)tmpDest).Connection != connection_) ||
              (tmpDest is XmsTemporaryTopicImpl && ((XmsTemporaryTopicImpl)tmpDest).Connection != connection_))
          {
            ThrowConsumerCreateFailed(tmpDest);
          }

          // This is held together with sessionSyncLock_, so Start(), which also locks state_, sees
          // the new consumer either fully created and listed or not at all.
          lock (state_)
          {
            ProviderMessageConsumer providerConsumer;

            // Get the provider consumer specific to this message type
            res = new XmsMessageConsumerImpl(this, tmpDest, selector, noLocal);
            providerConsumer = providerSession_.CreateConsumer(((XmsDestinationImpl)tmpDest).GetProviderDestination(),
                                                                selector,
                                                                noLocal,
                                                                res);
            // Save the reference to inform the provider
            res.ProviderConsumer = providerConsumer;
            // Every new consumer starts in the sync list; RegisterAsyncConsumer moves it to
            // asyncConsumers_.
            syncConsumers_.Add(res);
          }
        }
        ((XmsDestinationImpl)tmpDest).IncrementUseCount();
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "CreateConsumer(Destination, Selector, noLocal)");
      }

      return res;
    }

    /// <summary>
    /// Helper method to create a new Consumer with no noLocal filtering.
    /// </summary>
    public virtual IMessageConsumer CreateConsumer(IDestination dest,
                                                   String selector)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "CreateConsumer(dest,selector)");

      try
      {
        CheckSynchronousUsage("CreateConsumer");
        return CreateConsumer(dest, selector, false);
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "CreateConsumer(dest,selector)");
      }
    }

    /// <summary>
    /// Helper method to create a new MessageConsumer with no selector or noLocal filtering.
    /// </summary>
    public virtual IMessageConsumer CreateConsumer(IDestination dest)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "CreateConsumer(dest)");

      try
      {
        CheckSynchronousUsage("CreateConsumer");
        return CreateConsumer(dest, null, false);
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "CreateConsumer(dest)");
      }
    }

    /// <summary>
    /// Helper: Create a new MessageConsumer.
    /// </summary>
    public virtual IMessageConsumer CreateDurableSubscriber(IDestination topic,
                                                            String subscriptionName,
                                                            String selector,
                                                            bool noLocal)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "CreateDurableSubscriber(topic,subscriptionName,selector,noLocal)");

      XmsTopicSubscriberImpl res;
      try
      {
        //1. Check the destination is in the provider
        SyncDestination.ExtractMqDestination(ref topic,
                                       "CreateDurableSubscriber(Destination, Subscription, Selector, noLocal)");

        //2. Make sure this is a synchronous Session
        CheckSynchronousUsage("CreateDurableSubscriber");

        //3. Create the Topic  and call the provider to create a new QueueReceiver
        //3.1 Check we have a valid topic
        IDestination dest = topic;
        XmsDestinationImpl destImpl;
        String clientID;

        lock (this.sessionSyncLock_)
        {
          CheckNotClosed();

          if (!(dest is XmsDestinationImpl))
          {
            ThrowDestNameInvalid(topic);
          }

          destImpl = (XmsDestinationImpl)dest;

          // Durable subscriptions on temporary destinations are rejected before the topic type is
          // checked.
          if (destImpl.providerDestination_.IsTemporary)
          {
            ThrowDestNameInvalid(dest);
          }

          if (destImpl.TypeId != DestinationType.Topic)
          {
            ThrowDestNameInvalid(destImpl);
          }
          // 3.2 Check we have a valid subscription
          if (subscriptionName == null ||
              "".Equals(subscriptionName.Trim()))
          {
            if (tc.DebugEnabled)
              Tr.Debug(tc, "CreateDurableSubscriber(Destination, Subscription, Selector, noLocal) : subscription is null or empty");
            ThrowSubNameInvalid();
          }

          // Unlike CreateConsumer, any differing connection type triggers conversion, including
          // "IBM.XMS.WMQ".
          if (!destImpl.ConnectionTypeName.Equals(connectionTypeName_))
          {
            dest = GetXmsDestination(topic);
          }


          // 3.3 Check we have a valid client id
          clientID = connection_.ClientID;
          // A durable subscription needs a client ID on the connection; null and "" are both
          // rejected.
          if (clientID == null ||
              "".Equals(clientID))
          {
            ThrowInvalidClientIdException(clientID);
          }

          ProviderMessageConsumer providerConsumer;
          // Get the provider consumer specific to this message type
          res = new XmsTopicSubscriberImpl(this,
                                           dest,
                                           selector,
                                           noLocal,
                                           subscriptionName);
          providerConsumer = providerSession_.CreateDurableSubscriber(((XmsDestinationImpl)dest).providerDestination_,
                                                                      subscriptionName,
                                                                      selector,
                                                                      noLocal,
                                                                      res);
          // Save the reference to inform the provider
          res.ProviderConsumer = providerConsumer;

          syncConsumers_.Add(res);
        }
        ((XmsDestinationImpl)dest).IncrementUseCount();
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "CreateDurableSubscriber(topic,subscriptionName,selector,noLocal)");
      }
      return res;
    }

    /// <summary>
    /// Helper method to create a new MessageConsumer with no selector or noLocal filtering.
    /// </summary>
    public virtual IMessageConsumer CreateDurableSubscriber(IDestination topic, String subscriptionName)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "CreateDurableSubscriber(topic,subscriptionName)");

      try
      {
        CheckSynchronousUsage("CreateDurableSubscriber");
        return CreateDurableSubscriber(topic, subscriptionName, null, false);
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "CreateDurableSubscriber(topic,subscriptionName)");
      }
    }

    /// <summary>
    /// (Interface method) Create a new IBytesMessage and set its properties according to the Session setting.
    /// </summary>
    public virtual IBytesMessage CreateBytesMessage()
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "CreateBytesMessage()");
      IBytesMessage res = null;
      try
      {
        CheckSynchronousUsage("CreateBytesMessage");
        // Messages are created under sessionSyncLock_ after the closed check, so none is created
        // by a session that Dispose has already closed.
        lock (this.sessionSyncLock_)
        {
          CheckNotClosed();
          res = new XmsBytesMessageImpl(this);
        }
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "CreateBytesMessage()");
      }
      return res;
    }

    /// <summary>
    /// (Interface method) Create a new IMapMessage, and set its properties according to the Session setting.
    /// </summary>
    public virtual IMapMessage CreateMapMessage()
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "CreateMapMessage()");

      IMapMessage res = null;

      try
      {
        CheckSynchronousUsage("CreateMapMessage");
        lock (this.sessionSyncLock_)
        {
          CheckNotClosed();
          res = new XmsMapMessageImpl(this);
        }
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "CreateMapMessage()");
      }
      return res;
    }

    /// <summary>
    /// (Interface method) Create a new IMessage, and set its properties according to the Session setting.
    /// </summary>
    public virtual IMessage CreateMessage()
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "CreateMessage()");

      IMessage res = null;
      try
      {
        CheckSynchronousUsage("CreateMessage");
        lock (this.sessionSyncLock_)
        {
          CheckNotClosed();
          res = new XmsMessageImpl(this);
        }
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "CreateMessage()");
      }
      return res;
    }

    /// <summary>
    /// (Interface method) Create a new IObjectMessage, and set its properties according to the Session setting.
    /// </summary>
    public virtual IObjectMessage CreateObjectMessage()
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "CreateObjectMessage()");

      IObjectMessage res = null;
      try
      {
        CheckSynchronousUsage("CreateObjectMessage");
        lock (this.sessionSyncLock_)
        {
          CheckNotClosed();
          res = new XmsObjectMessageImpl(this);
        }
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "CreateObjectMessage()");
      }
      return res;
    }

    /// <summary>
    /// Create a new ObjectMessage passinf the .NET runtime serialisation formatter to use
    /// </summary>
    /// <returns>ObjectMessage</returns>
    public virtual IObjectMessage CreateObjectMessage(System.Runtime.Serialization.IFormatter formatter)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "CreateObjectMessage(formatter)");

      IObjectMessage res = null;
      try
      {
        CheckSynchronousUsage("CreateObjectMessage");
        lock (this.sessionSyncLock_)
        {
          CheckNotClosed();
          res = new XmsObjectMessageImpl(this, formatter);
        }
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "CreateObjectMessage(formatter)");
      }
      return res;
    }

    /// <summary>
    /// (Interface method) Create a new IStreamMessage, and set itsproperties according to the Session setting.
    /// </summary>
    public virtual IStreamMessage CreateStreamMessage()
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "CreateStreamMessage()");

      IStreamMessage res = null;
      try
      {
        CheckSynchronousUsage("CreateStreamMessage");
        lock (this.sessionSyncLock_)
        {
          CheckNotClosed();
          res = new XmsStreamMessageImpl(this);
        }
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "CreateStreamMessage()");
      }
      return res;
    }

    /// <summary>
    /// (Interface method) Create a new ITextMessage, and set its properties according to the Session setting.
    /// </summary>
    public virtual ITextMessage CreateTextMessage()
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "CreateTextMessage()");

      ITextMessage res = null;
      try
      {
        CheckSynchronousUsage("CreateTextMessage");
        lock (this.sessionSyncLock_)
        {
          CheckNotClosed();
          res = new XmsTextMessageImpl(this);
        }
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "CreateTextMessage()");
      }
      return res;
    }

    /// <summary>
    /// (Interface method) Create a new ITextMessage with specific message body, and set its properties according to the Session setting.
    /// </summary>
    public virtual ITextMessage CreateTextMessage(String text)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "CreateTextMessage(text)");

      // The message is created before the try block, and CreateTextMessage() performs its own
      // synchronous-usage and closed checks before the text is set.
      ITextMessage res = CreateTextMessage();
      try
      {
        CheckSynchronousUsage("CreateTextMessage");
        res.Text = text;
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "CreateTextMessage(text)");
      }
      return res;
    }

    /// <summary>
    /// (Interface method) Create a new MessageProducer.
    /// </summary>
    public virtual IMessageProducer CreateProducer(IDestination dest)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "CreateProducer(dest)");

      XmsMessageProducerImpl res;
      IDestination tmpDest = null;

      try
      {
        //1.Check if the destination is V7.
        SyncDestination.ExtractMqDestination(ref dest, "CreateProducer(Destination)");

        //2. Check if the session is synchronous.
        CheckSynchronousUsage("CreateProducer");

        tmpDest = dest; // store this for the finally block

        // 3. Create the providerProducer at server.
        lock (sessionSyncLock_)
        {
          CheckNotClosed();

          // A null destination is allowed and creates a producer with no fixed destination; the
          // provider receives null for it.
          if (tmpDest != null)
          {
            if (!(tmpDest is XmsDestinationImpl))
            {
              ThrowProducerCreateFailed(tmpDest);
            }

            if (!((XmsDestinationImpl)tmpDest).ConnectionTypeName.Equals(connectionTypeName_)
                && !((XmsDestinationImpl)tmpDest).ConnectionTypeName.Equals("IBM.XMS.WMQ"))
            {
              tmpDest = GetXmsDestination(dest);
            }
          }

          ProviderMessageProducer providerProducer;

          res = new XmsMessageProducerImpl(tmpDest, this);

          ProviderDestination providerTmpDest = (tmpDest == null ? null : ((XmsDestinationImpl)tmpDest).GetProviderDestination());

          providerProducer = providerSession_.CreateProducer(providerTmpDest, res);

          res.ProviderProducer = providerProducer;

          producers_.Add(res);
        }
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "CreateProducer(dest)");
      }
      return res;
    }

    /// <summary>
    /// (Interface method) Create an XmsQueue from queue name.
    /// </summary>
    public virtual IDestination CreateQueue(String name)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "CreateQueue(name)");

      IDestination res = null;

      try
      {
        CheckSynchronousUsage("CreateQueue");
        lock (this.sessionSyncLock_)
        {
          CheckNotClosed();
          // Null and "" are rejected, but a whitespace-only name is passed on.
          if ((name == null) || (name.Length == 0))
          {
            InvalidDestinationException idex = (InvalidDestinationException)
              IBM.XMS.Util.ExceptionHelper.Create(typeof(InvalidDestinationException),
                                                  "XMSCC0085",
                                                  new object[] { null },
                                                  new NLSHelper("IBM.XMS.NLS.CWSIRMessages"));
            if (tc.DebugEnabled)
              Tr.Exception(tc, idex);
            throw idex;
          }

          // GetProviderVersion returns 0 when the version property is absent or unparsable, so
          // that case also takes the V6 path. "7.0" gives 7 and uses the factory.
          if (GetProviderVersion() <= 6)
          {
            res = XmsWmqv6DestinationWrapper.GetXmsWmqV6Destination("IBM.XMS.WMQ",
                                                       name, "CreateQueue");
          }
          else
          {
            res = providerFactory_.XmsFactory.CreateQueue(name);
          }
          ((XmsDestinationImpl)res).SetProviderDestination();
        }
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "CreateQueue(name)");
      }
      return res;
    }

    /// <summary>
    /// (Interface method) Create an XmsTemporaryQueue.
    /// </summary>
    public virtual IDestination CreateTemporaryQueue()
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "CreateTemporaryQueue()");

      XmsTemporaryQueueImpl res;

      try
      {
        CheckSynchronousUsage("CreateTemporaryQueue");
        lock (this.sessionSyncLock_)
        {
          CheckNotClosed();
          lock (state_)
          {
            if (connection_ != null)
            {
              // The temporary queue is registered with the connection, not with any list of this
              // session, so Dispose does not close it.
              res = new XmsTemporaryQueueImpl(connection_, providerSession_);
              connection_.AddTemporaryDestination(res);
              return res;
            }

            if (tc.DebugEnabled)
              Tr.Debug(tc, "CreateTemporaryQueue() : Connection is null");

            throw XMSErrUtils.NewException(
              typeof(XMSException),
              "CONNECTION_NULL_OBJECT_CWSMQ0071",
              null,
              null,
              this,
              tc);
          }
        }
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "CreateTemporaryQueue()");
      }
    }


    /// <summary>
    /// (Interface method) Create an XmsTemporaryTopic.
    /// </summary>
    public virtual IDestination CreateTemporaryTopic()
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "CreateTemporaryTopic()");

      XmsTemporaryTopicImpl res;

      try
      {
        CheckSynchronousUsage("CreateTemporaryTopic");
        lock (this.sessionSyncLock_)
        {
          CheckNotClosed();
          lock (state_)
          {
            if (connection_ != null)
            {
              // Like temporary queues, this is tracked by the connection rather than by this
              // session.
              res = new XmsTemporaryTopicImpl(this.connection_, this.providerSession_);
              connection_.AddTemporaryDestination(res);
              return res;
            }

            if (tc.DebugEnabled)
              Tr.Debug(tc, "CreateTemporaryTopic() : Connection is null");

            throw XMSErrUtils.NewException(
              typeof(XMSException),
              "CONNECTION_NULL_OBJECT_CWSMQ0071",
              null,
              null,
              this,
              tc);
          }
        }
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "CreateTemporaryTopic()");
      }
    }


    /// <summary>
    /// (Interface method) Create an XmsTopic from topic name.
    /// </summary>
    public virtual IDestination CreateTopic(String name)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "CreateTopic(name)");

      IDestination dest = null;
      try
      {
        IDestination res = null;

        CheckSynchronousUsage("CreateTopic");
        lock (this.sessionSyncLock_)
        {
          CheckNotClosed();
          if ((name == null) || (name.Length == 0))
          {
            ThrowDestNameInvalid(name);
          }

          // As in CreateQueue, a version of 0 from a missing property selects the V6 wrapper.
          if (GetProviderVersion() <= 6)
          {
            res = XmsWmqv6DestinationWrapper.GetXmsWmqV6Destination("IBM.XMS.WMQ",
                                                       name, "CreateTopic");
          }
          else
          {
            res = providerFactory_.XmsFactory.CreateTopic(name);
          }
          ((XmsDestinationImpl)res).SetProviderDestination();
          dest = res;
        }

      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "CreateTopic(name)");
      }
      return dest;
    }

    /// <summary>
    /// (Interface method) Commit a session , if it is in transcation.
    /// void commit().
    /// </summary>
    public virtual void Commit()
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "Commit()");
      try
      {
        lock (this.sessionSyncLock_)
        {
          CheckNotClosed();
          // The closed check runs before the synchronous-usage check here, so a closed session
          // reports closed even while delivery is running.
          CheckSynchronousUsage("Commit");
          // Only transacted sessions may commit; a non-transacted session gets
          // IllegalStateException even with receipts pending.
          if (!transacted_)
          {
            throw XMSErrUtils.NewException(typeof(IllegalStateException),
                                     "INVALID_OP_FOR_NONTRANS_SESSION_CWSMQ0069",
                                     new Object[] { "Commit" },
                                     null,
                                     this,
                                     tc);
          }

          CommitTransaction();
        }
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "Commit()");
      }
    }


    /// <summary>
    /// (Interface method) Recover and End the Exception handling.
    /// </summary>
    public virtual void Recover()
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "Recover()");
      try
      {
        CheckSynchronousUsage("Recover");
        lock (this.sessionSyncLock_)
        {
          CheckNotClosed();
          if (transacted_)
          {
            throw XMSErrUtils.NewException(typeof(IllegalStateException),
                                     "INVALID_OP_FOR_TRANS_SESSION_CWSMQ0068",
                                     new Object[] { "Recover" },
                                     null,
                                     this,
                                     tc);
          }
          
          // This rolls back only when receipts are pending. In AutoAcknowledge each message is
          // committed after consumption, so Recover normally finds none.
          if (uncommittedReceiveCount_ > 0)
          {
            RollbackTransaction();
          }
        }
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "Recover()");
      }
    }


    public virtual void Rollback()
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "Rollback()");

      try
      {
        CheckSynchronousUsage("Rollback");
        lock (this.sessionSyncLock_)
        {
          CheckNotClosed();
          // Only transacted sessions may roll back; Recover serves the non-transacted modes.
          if (!transacted_)
          {
            throw XMSErrUtils.NewException(typeof(IllegalStateException),
                                       "INVALID_OP_FOR_NONTRANS_SESSION_CWSMQ0069",
                                       new Object[] { "Rollback" },
                                       null,
                                       this,
                                       tc);
          }
          RollbackTransaction();
        }
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "Rollback()");
      }
    }

    /// <summary>
    /// (Interface method) Delete MessageConsumer from current Session .
    /// </summary>
    public virtual void Unsubscribe(String subscriptionName)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "Unsubscribe(subscriptionName)");

      try
      {
        CheckSynchronousUsage("Unsubscribe");
        lock (this.sessionSyncLock_)
        {
          CheckNotClosed();
          // The name is not trimmed here, unlike in CreateDurableSubscriber, so a whitespace-only
          // name is passed to the provider.
          if (subscriptionName == null || "".Equals(subscriptionName))
          {
            ThrowSubNameInvalid();
          }

          String clientID = connection_.ClientID;
          if (clientID == null || "".Equals(clientID))
          {
            ThrowInvalidClientIdException(clientID);
          }

          providerSession_.DeleteDurableSubscriber(subscriptionName);
        }
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "Unsubscribe(subscriptionName)");
      }
    }
    #region others

    /// <summary>
    /// Start the providerSession and set session asynchronous 
    /// State->STARTED (Async Mode).
    /// </summary>
    protected internal virtual void Start()
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "Start()");

      try
      {
        // The provider session is started before any consumer. If a consumer then fails, the
        // provider stays started while state_ is not set to STARTED.
        providerSession_.Start();
        lock (state_)
        {
          // Every consumer is attempted. The first failure is rethrown after both loops, and the
          // state change below is then skipped.
          XMSException firstException = null;
          Object[] syncConsumers = syncConsumers_.ToArray();
          for (int i = 0; i < syncConsumers.Length; i++)
          {
            try
            {
              XmsMessageConsumerImpl consumer = (XmsMessageConsumerImpl)syncConsumers[i];
              consumer.Start();
            }
            catch (XMSException e)
            {
              if (firstException == null)
                firstException = e;
            }
          }

          IEnumerator enumeration = asyncConsumers_.ToArray().GetEnumerator();
          while (enumeration.MoveNext())
          {
            try
            {
              XmsMessageConsumerImpl consumer = (XmsMessageConsumerImpl)enumeration.Current;
              consumer.Start();
            }
            catch (XMSException e)
            {
              if (firstException == null)
                firstException = e;
            }
          }

          if (firstException != null)
            throw firstException;


          state_.SetState(STATE_STARTED);
        }
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "Start()");
      }
    }

    /// <summary>
    // Hot .Stop():: Concurrent calls to Session.stop() should not deadlock.
    // These session behaviors ensure that message delivery is single-threaded.
    // These session behaviors enable a simple client to serialize message processing
    //with all other session activity simply be using session.stop for synchronization.
    // This is a convenience in a restricted programming model.
    // For more complex and demanding application there is the option to use concurrent
    // sessions and perform more complex client-initiated synchronization between them.
    /// </summary>
    internal virtual void Stop()
    {
      this.Stop(true);
    }

    /// <summary>
    /// Close all currently subscription connections.
    /// State -> STOPPED.
    /// </summary>
    /// <param name="changeState">Whether to change the state.</param>
    private void Stop(bool changeState)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "Stop(changeState)");

      // stop the provider session before taking the session monitor so
      // that undelivered messages can be redelivered
      providerSession_.Stop();

      try
      {
        // Entering the session sync, so that it should not result in deadlock.
        lock (this.sessionSyncLock_)
        {
          // Stop(false) from Dispose leaves the state as it is.
          if (changeState)
            state_.SetState(STATE_STOPPED);

          XMSException firstException = null;
          Object[] asyncConsumers;

          // Stop all our Sync and Async consumers.
          // Take the sync lock for all sync consumers
          lock (consumerListsLock_)
          {
            lock (syncConsumers_.SyncRoot)
            {
              foreach (XmsMessageConsumerImpl consumer in syncConsumers_)
              {
                try
                {
                  consumer.Stop();
                }
                catch (XMSException e)
                {
                  if (tc.DebugEnabled)
                    Tr.Exception(tc, e);
                  if (firstException == null)
                    firstException = e;
                }
              }
            }

            // Take a copy of the async consumers rather than locking
            asyncConsumers = asyncConsumers_.ToArray();
          }

          // The async consumers are stopped from the snapshot, outside consumerListsLock_, so
          // registrations and removals can proceed while they stop.
          for (int i = 0; i < asyncConsumers.Length; i++)
          {
            try
            {
              ((XmsMessageConsumerImpl)asyncConsumers[i]).Stop();
            }
            catch (XMSException e)
            {
              if (tc.DebugEnabled)
                Tr.Exception(tc, e);
              if (firstException == null)
                firstException = e;
            }
          }

          if (firstException != null)
            throw firstException;
        }
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "Stop(changeState)");
      }
    }


    /// <summary>
    /// Remove a MessageProducer from list producers_.
    /// </summary>
    internal virtual void RemoveProducer(XmsMessageProducerImpl producer)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "RemoveProducer(XmsMessageProducerImpl)");

      producers_.Remove(producer);

      if (tc.EntryEnabled)
        Tr.Exit(tc, "RemoveProducer(XmsMessageProducerImpl)");
    }

    /// <summary>          
    /// Remove a MessageConsumer from list syncConsumers_ and
    /// asyncConsumers_.
    /// </summary>
    internal virtual void RemoveConsumer(XmsMessageConsumerImpl consumer)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "RemoveConsumer(XmsMessageConsumerImpl)");
      try
      {
        // We would need to commit if we have uncommitted messages in a DUPS commit 
        if (acknowledgeMode_ == AcknowledgeMode.DupsOkAcknowledge && uncommittedReceiveCount_ > 0)
        {
          // Pending DUPS receipts are committed before the consumer leaves the lists.
          providerSession_.Commit(FromOnMessage);

        }
        // The consumer is removed from both lists, because depending on the last Register call it
        // may be in either one.
        lock (this.consumerListsLock_)
        {
          lock (this.syncConsumers_.SyncRoot)
          {
            syncConsumers_.Remove(consumer);
          }


          lock (asyncConsumers_.SyncRoot)
          {
            asyncConsumers_.Remove(consumer);
          }
        }
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "RemoveConsumer(XmsMessageConsumerImpl)");
      }
    }

    /// <summary>
    /// Remove a QueueBrowser from the list browsers_ .
    /// </summary>
    internal virtual void RemoveBrowser(XmsQueueBrowserImpl browser)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "RemoveBrowser(XmsQueueBrowserImpl)");

      browsers_.Remove(browser);

      if (tc.EntryEnabled)
        Tr.Exit(tc, "RemoveBrowser(XmsQueueBrowserImpl)");
    }

    /// <summary>
    /// Notify a pre consume has been occurred, and increment the number of uncommitted messages
    /// </summary>
    internal virtual void NotifyMessagePreConsume(bool isTransacted)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "NotifyMessagePreConsume(isTransacted)");

      try
      {
        // isTransacted receives the isXA flag, so XA receipts are not counted. They never reach
        // the DUPS threshold and Recover does not see them.
        if (!isTransacted)
        {
          uncommittedReceiveCount_++;
        }
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "NotifyMessagePreConsume(isTransacted)");
      }
    }

    /// <summary>
    /// Notify a post consume has been occurred, and commit a batch  of uncommitted messages if required
    /// if acknowledgeMode == DUPsOK Acknowledge, check the number of messages for commit threshold
    /// if acknowledgeMode == autoAcknowledge, commit
    /// </summary>
    internal virtual void NotifyMessagePostConsume()
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "NotifyMessagePostConsume())");

      try
      {
        // DUPS example: with a threshold of 3, the first two receipts stay pending and the third
        // commits and resets the count to 0. AutoAcknowledge commits after every message;
        // ClientAcknowledge and Transacted never commit here.
        if ((acknowledgeMode_ == AcknowledgeMode.DupsOkAcknowledge && uncommittedReceiveCount_ >= dupsCommitThreshold_)
            || (acknowledgeMode_ == AcknowledgeMode.AutoAcknowledge))
        {
          providerSession_.Commit(FromOnMessage);
          uncommittedReceiveCount_ = 0;
        }
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "NotifyMessagePostConsume()");
      }
    }
    /// <summary>
    /// Notify a message has been consumed: runs the pre consume and the post consume steps.
    /// </summary>
    /// <param name="isXA">Indicates if the connection is part of an XA transaction</param>
    internal virtual void NotifyMessageConsumed(bool isXA)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "NotifyMessageConsumed(bool)");

      // We handle pre and post consumption in the one method and have preserved the 
      // old names of the methods, but split out the pre and post consume functions
      NotifyMessagePreConsume(isXA);
      // Post consume runs for XA receipts too, so AutoAcknowledge still commits after each one.
      NotifyMessagePostConsume();
      if (tc.EntryEnabled)
        Tr.Exit(tc, "NotifyMessageConsumed(bool)");
    }

    /// <summary>
    /// Set uncommittedReceiveCount_ to zero and call commit() method.
    /// </summary>
    internal virtual void CommitTransaction()
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "CommitTransaction()");
      // The count is reset only after the provider call returns; if Commit throws, the pending
      // count is kept.
      providerSession_.Commit(FromOnMessage);
      uncommittedReceiveCount_ = 0;
      if (tc.EntryEnabled)
        Tr.Exit(tc, "CommitTransaction()");
    }

    /// <summary>
    /// Set uncommittedReceiveCount_ to zero and call rollback() method
    /// </summary>
    internal virtual void RollbackTransaction()
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "RollbackTransaction()");
      // The count is reset only after the provider call returns; if Rollback throws, the pending
      // count is kept.
      providerSession_.Rollback(FromOnMessage);
      uncommittedReceiveCount_ = 0;
      if (tc.EntryEnabled)
        Tr.Exit(tc, "RollbackTransaction()");
    }


    /// <summary>
    /// Add MessageConsumer or synchronous subscriber that implements mt_sync Interface 
    /// to synchronous list.
    /// </summary>
    internal virtual void RegisterSyncConsumer(IMessageConsumer consumer)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "RegisterSyncConsumer(consumer)");

      try
      {
        lock (this.consumerListsLock_)
        {
          // Removal comes first so the consumer is never in both lists. Contains prevents a
          // duplicate when the consumer is registered twice.
          asyncConsumers_.Remove(consumer);

          if (!syncConsumers_.Contains(consumer))
          {
            syncConsumers_.Add(consumer);
          }
        }
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "RegisterSyncConsumer(consumer)");
      }
    }

    /// <summary>
    /// Add MessageConsumer or ayync subscriber that implements mt_async Interface 
    /// to async list.
    /// </summary>
    internal virtual void RegisterAsyncConsumer(IMessageConsumer consumer)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "RegisterAsyncConsumer(consumer)");

      try
      {
        lock (this.consumerListsLock_)
        {
          syncConsumers_.Remove(consumer);
          if (!asyncConsumers_.Contains(consumer))
          {
            asyncConsumers_.Add(consumer);
          }
        }
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "RegisterAsyncConsumer(consumer)");
      }
    }
    #endregion
    #region override method

    /// <summary>
    /// Checks whether the current session is the same with obj.
    /// </summary>
    public override bool Equals(Object obj)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "Equals(Object)");
      // Equality is reference identity; two sessions with the same settings are never equal.
      bool returnVal = ((object)this == obj);

      if (tc.DebugEnabled)
        Tr.Debug(tc, "Equals = " + returnVal);
      if (tc.EntryEnabled)
        Tr.Exit(tc, "Equals(Object)");
      return returnVal;
    }

    /// <summary>
    /// Get hascode for current session.
    /// </summary>
    public override int GetHashCode()
    {
      // Sums are unchecked by default, so large hash codes wrap around instead of throwing.
      int retVal = 0;
      if (transacted_)
      {
        retVal += 31;
      }
      retVal += 37 * (int)acknowledgeMode_;

      if (providerSession_ != null)
      {
        retVal += 43 * providerSession_.GetHashCode();
      }

      if (connection_ != null)
      {
        retVal += 47 * connection_.GetHashCode();
      }

      if (providerFactory_ != null)
      {
        retVal += 59 * providerFactory_.GetHashCode();
      }

      if (connectionTypeName_ != null)
      {
        retVal += 61 * connectionTypeName_.GetHashCode();
      }

      retVal += 67 * dupsCommitThreshold_;

      if (state_ != null)
      {
        retVal += 71 * state_.GetHashCode();
      }
      if (asyncDeliveryLock_ != null)
      {
        retVal += 79 * asyncDeliveryLock_.GetHashCode();
      }

      if (sessionSyncLock_ != null)
      {
        retVal += 89 * sessionSyncLock_.GetHashCode();
      }

      if (producers_ != null)
      {
        retVal += 97 * producers_.GetHashCode();
      }

      if (syncConsumers_ != null)
      {
        retVal += 107 * syncConsumers_.GetHashCode();
      }

      if (asyncConsumers_ != null)
      {
        retVal += 109 * asyncConsumers_.GetHashCode();
      }

      if (consumerListsLock_ != null)
      {
        retVal += 113 * consumerListsLock_.GetHashCode();
      }

      if (browsers_ != null)
      {
        retVal += 127 * browsers_.GetHashCode();
      }

      return retVal;
    }
    #endregion
    /// <summary>
    /// Checks for user synchronous methods being called asynchronously
    /// </summary>
    internal virtual void CheckSynchronousUsage(String methodName)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "CheckSynchronousUsage(methodName)");

      try
      {
        // Calls from the thread that holds asyncDeliveryLock_, such as a listener inside
        // OnMessage, are allowed. Any other thread gets IllegalStateException while IsAsync is
        // true, e.g. CreateProducer from the main thread after Start with a listener registered.
        if (IsAsync && !asyncDeliveryLock_.CurrentThreadHoldsLock)
        {
          throw XMSErrUtils.NewException(typeof(IllegalStateException),
                                   "ASYNC_IN_PROGRESS_CWSMQ0101",
                                   new Object[] { methodName },
                                   null,
                                   this,
                                   tc);
        }
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "CheckSynchronousUsage(methodName)");
      }
    }

    /// <summary>
    /// Check to see if the Session is closed our not closing.
    /// </summary>
    protected internal virtual void CheckNotClosed()
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "CheckNotClosed()");

      state_.CheckNotClosed("XMSCC0020");

      if (tc.EntryEnabled)
        Tr.Exit(tc, "CheckNotClosed()");
    }


    #region Exception infrastructure

    private Exception TraceSessionClosed(Exception caughtException)
    {
      if (caughtException != null && tc.DebugEnabled)
        Tr.Exception(tc, caughtException);

      Exception e = XMSErrUtils.NewException(
        typeof(IllegalStateException),
        "SESSION_CLOSED_CWSMQ0060",
        null,
        caughtException,
        this,
        tc);

      if (tc.DebugEnabled)
        Tr.Exception(tc, e);

      return (e);
    }

    private void ThrowSessionNotTransacted()
    {
      Exception e = XMSErrUtils.NewException(
        typeof(IllegalStateException),
        "SESSION_NOT_TRANSACTED_CWSMQ0063",
        null,
        null,
        this,
        tc);

      if (tc.DebugEnabled)
        Tr.Exception(tc, e);

      throw e;
    }

    private void ThrowSessionTransacted()
    {
      Exception e = XMSErrUtils.NewException(
        typeof(IllegalStateException),
        "SESSION_TRANSACTED_CWSMQ0062",
        null,
        null,
        this,
        tc);

      if (tc.DebugEnabled)
        Tr.Exception(tc, e);

      throw e;
    }

    /**
     * Thrown if destination is not a CPI destination.
     */
    private void ThrowDestNameInvalid(IDestination dest)
    {
      // A null destination is named "<null>" in the message.
      String destName = (dest == null) ? "<null>" : dest.Name;

      Exception e = XMSErrUtils.NewException(
        typeof(InvalidDestinationException),
        "DEST_NAME_INVALID_CWSMQ0180",
        new Object[] { destName },
        null,
        null,
        tc);

      if (tc.DebugEnabled)
        Tr.Exception(tc, e);

      throw e;
    }

    private void ThrowDestNameInvalid(String destName)
    {
      Exception e = XMSErrUtils.NewException(
        typeof(InvalidDestinationException),
        "DEST_NAME_INVALID_CWSMQ0180",
        new Object[] { destName },
        null,
        null,
        tc);

      if (tc.DebugEnabled)
        Tr.Exception(tc, e);

      throw e;
    }

    /**
     * Thrown if the subscription name is invalid.
     */
    private void ThrowSubNameInvalid()
    {
      Exception e = XMSErrUtils.NewException(
        typeof(InvalidDestinationException),
        "SUBSCRIPTION_NAME_INVALID_CWSMQ0072",
        new Object[0],
        null,
        null,
        tc);

      if (tc.DebugEnabled)
        Tr.Exception(tc, e);

      throw e;
    }

    /**
     * Thrown if producer not created successfully.
     */
    private void ThrowProducerCreateFailed(IDestination dest)
    {
      String destName = (dest == null) ? "<null>" : dest.Name;

      Exception e = XMSErrUtils.NewException(
        typeof(XMSException),
        "MP_CREATE_FAILED_CWSMQ0085",
        new Object[] { destName },
        null,
        null,
        tc);

      if (tc.DebugEnabled)
        Tr.Exception(tc, e);

      throw e;
    }

    /**
     * Thrown if message consumer not created successfully.
     */
    private void ThrowConsumerCreateFailed(IDestination dest)
    {
      String destName = (dest == null) ? "<null>" : dest.Name;

      Exception e = XMSErrUtils.NewException(
        typeof(XMSException),
        "MC_CREATE_FAILED_CWSMQ0108",
        new Object[] { destName },
        null,
        null,
        tc);


      if (tc.DebugEnabled)
        Tr.Exception(tc, e);

      throw e;
    }

    private void ThrowInvalidClientIdException(Object value)
    {
      // The message carries "<NULL>" or "EmptyString" rather than the client ID itself.
      InvalidClientIDException ex = (InvalidClientIDException)
        IBM.XMS.Util.ExceptionHelper.Create(typeof(InvalidClientIDException),
                                            "XMSCC0002",
                                            new Object[] { value == null ? "<NULL>" : "EmptyString" },
                                            tc.NLSHelper);
      if (tc.DebugEnabled)
        Tr.Exception(tc, ex);
      throw ex;
    }
    #endregion
    #region IDisposable Members

    void IDisposable.Dispose()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Dispose()");
      Dispose(true);
      if (tc.EntryEnabled) Tr.Exit(tc, "Dispose()");
      GC.SuppressFinalize(this);
    }

    #endregion

  }
}
