/*
 * Implements the point-to-point session by adding queue-typed sender and receiver factories on top
 * of the shared Session base, and by rejecting the topic operations it overrides. CreateSender and
 * both CreateReceiver overloads call the base CreateProducer and CreateConsumer and cast the
 * results to the queue interfaces. The InstantiateProducer and InstantiateConsumer overrides
 * choose QueueSender and QueueReceiver as the concrete types. Each method wraps its work in entry,
 * debug and exit tracing through the shared static trace component. The exit trace sits in a
 * finally block, so it is written whether the method returns or throws.
 */
namespace IBM.XMS.Impl
{
  using System;
  using IBM.XMS;

  using XMSC = IBM.XMS.XMSC;

  using TraceComponent = IBM.XMS.Util.TraceComponent;
  using Tr = IBM.XMS.Util.Tr;
    
  /// <summary>
  /// The QueueSession CLI object interacts with the system messaging software
  /// to create QueueSender and QueueReceiver objects.
  /// </summary>
  internal class QueueSession : Session, IQueueSession
  {
    /// <summary>
    /// Trace component shared by all instances. The EntryEnabled and DebugEnabled checks before
    /// each trace call mean the log strings are only built when that level of tracing is on.
    /// </summary>
    private static readonly TraceComponent tc = Tr.Register(typeof(QueueSession),
      "XmsExternal", "IBM.XMS.NLS.CWSIAXMSMessages");

    /**
     * Constructor. All objects of this class must be created by the connection class.
     * @param transaction Should this session be transacted
     * @param ack Acknowledge mode used for this session.
     * @param coreConnection The core connection to create a session for.
     * @param queueConnection The reference handle to the QueueConnection 
	 * object
     */
    internal QueueSession(bool transaction, AcknowledgeMode ack, Core.ISICoreConnection coreConnection, QueueConnection queueConnection)
        : base(transaction, ack, coreConnection, queueConnection)
      {
      // Only tracing happens here. The transacted flag, acknowledge mode, core connection and
      // owning QueueConnection all go to the Session base constructor, which holds the session
      // state.
      if (tc.EntryEnabled) 
        Tr.Entry(tc, "ctor()");

      if (tc.EntryEnabled) 
        Tr.Exit(tc, "ctor()");
    }

    /// <summary>
    /// Returns a sender for the given queue by delegating to the base CreateProducer. The cast
    /// expects the QueueSender type that InstantiateProducer in this class creates. A result of any
    /// other type would raise InvalidCastException, which the XMSException handler below does not
    /// catch.
    /// </summary>
    public IQueueSender CreateSender(IQueue queue)
    {   
      if (tc.EntryEnabled) 
        Tr.Entry(tc, "CreateSender()");

      if (tc.DebugEnabled)
           Tr.Debug(tc, "CreateSend(): queue = " + queue);

      try
      {  
        IQueueSender result = (IQueueSender)CreateProducer(queue);
      
        if (tc.DebugEnabled) 
          Tr.Debug(tc, "CreateSender(): Returns : " + result);
      
        return result;
      }
      catch (XMSException e)
      {
        // XMSException failures are logged at debug level and then rethrown to the caller.
        if (tc.DebugEnabled) 
          Tr.Debug(tc, "CreateSender(): exception : " + e);
        
        throw e;
      }
      finally
      {
        // Runs on both the return path and the throw path, so every traced entry gets a matching
        // exit.
        if (tc.EntryEnabled) 
          Tr.Exit(tc, "CreateSender()");
      }  
    }

    /// <summary>
    /// Creates a receiver on the queue, filtered by messageSelector, through the base
    /// CreateConsumer. The result is cast to IQueueReceiver, which matches the QueueReceiver that
    /// InstantiateConsumer builds. The outer try/finally also wraps the entry trace, so the exit
    /// trace follows it in every case.
    /// </summary>
    public IQueueReceiver CreateReceiver(IQueue queue, string messageSelector)
    {
      try
      {
        if (tc.EntryEnabled) 
          Tr.Entry(tc, "CreateReceiver(IQueue, String)");

        if (tc.DebugEnabled)
        { 
          Tr.Debug(tc, "CreateReceiver(IQueue, String): queue = " + queue);
          Tr.Debug(tc, "CreateReceiver(IQueue, String): messageSelector = "
            + messageSelector);
        }

        try
        {
          IQueueReceiver result = (IQueueReceiver) CreateConsumer(queue,
            messageSelector);

          if (tc.DebugEnabled)
            Tr.Debug(tc, "CreateReceiver(IQueue, String) : Returns : " + result);

          return result;

        }
        catch (XMSException e)
        {
          if (tc.DebugEnabled) 
            Tr.Debug(tc, "CreateReceiver(IQueue, String): Caught : " + e);

          throw e;
        }  
      }
      finally
      {
        if (tc.EntryEnabled) 
          Tr.Exit(tc, "CreateDurableReceiver(IQueue, String)");
      }
    }

    /// <summary>
    /// Convenience overload that passes null as the selector to the two-argument overload. An error
    /// from that overload is therefore logged twice at debug level, once in each method, before it
    /// reaches the caller.
    /// </summary>
    public IQueueReceiver CreateReceiver(IQueue queue)
    {
      try
      {
        if (tc.EntryEnabled) 
          Tr.Entry(tc, "CreateReceiver(IQueue)");

        if (tc.DebugEnabled)
          Tr.Debug(tc, "CreateReceiver(IQueue): queue = " + queue);

        try
        {
          IQueueReceiver result = CreateReceiver(queue, null);

          if (tc.DebugEnabled)
            Tr.Debug(tc, "CreateReceiver(IQueue): Returns : " + result);

          return result;
        }
        catch (XMSException e)
        {
          if (tc.DebugEnabled)
            Tr.Debug(tc, "CreateReceiver(IQueue): Exception : " + e);

          throw e;
        }  
      }
      finally
      {
        if (tc.EntryEnabled) 
          Tr.Exit(tc, "CreateReceiver(IQueueReceiver)");
      }
    }

    /// <summary>
    /// A queue session cannot create topics, so this always throws an IllegalStateException with
    /// message key INVALID_OP_FOR_CLASS_CWSIA0481. The operation name and the class name are passed
    /// as message inserts. The finally block still records the exit trace.
    /// </summary>
    public override IDestination CreateTopic(string topicName)
    {
      try
      {
        if (tc.EntryEnabled) 
          Tr.Entry(tc, "CreateTopic()");
        
        throw XMSErrUtil.NewException
          (typeof(IBM.XMS.IllegalStateException) ,
          "INVALID_OP_FOR_CLASS_CWSIA0481",
          new object[]{"CreateTopic", "QueueSession"},
          null,
          this, tc, null);
      }
      finally
      {
        if (tc.EntryEnabled) 
          Tr.Exit(tc, "CreateTopic()");
      }
    }
    
    /// <summary>
    /// Rejected the same way as CreateTopic, with "Unsubscribe" as the operation insert.
    /// </summary>
    public override void Unsubscribe(string name)
     {
      try
      {
        if (tc.EntryEnabled) 
          Tr.Entry(tc, "Unsubscriber()");

        throw XMSErrUtil.NewException
          (typeof(IBM.XMS.IllegalStateException) ,
          "INVALID_OP_FOR_CLASS_CWSIA0481",
          new object[]{"Unsubscribe", "QueueSession"},
          null,
          this, tc, null);
      }
      finally
      {
        if (tc.EntryEnabled) 
          Tr.Exit(tc, "Unsubscribe()");
      }
    }
    
    /// <summary>
    /// Temporary topics are rejected with the same IllegalStateException and message key.
    /// </summary>
    public override IDestination CreateTemporaryTopic()
    {
      try
      {
        if (tc.EntryEnabled) 
          Tr.Entry(tc, "CreateTemporaryTopic()");

        throw XMSErrUtil.NewException
          (typeof(IBM.XMS.IllegalStateException),
          "INVALID_OP_FOR_CLASS_CWSIA0481",
          new object[]{"CreateTemporaryTopic", "QueueSession"},
          null,
          this, tc, null);
      }
      finally
      {
        if (tc.EntryEnabled) 
          Tr.Exit(tc, "CreateTemporaryTopic()");
      }
    }
    
    /// <summary>
    /// Durable subscriptions only apply to topics, so both overloads throw the same
    /// IllegalStateException whatever arguments they receive.
    /// </summary>
    public override IMessageConsumer CreateDurableSubscriber(IDestination topic,
      string name, string messageSelector, bool noLocal)
    {
      try
      {
        if (tc.EntryEnabled) 
          Tr.Entry(tc, "CreateDurableSubscriber()");

        throw XMSErrUtil.NewException
          (typeof(IBM.XMS.IllegalStateException) ,
          "INVALID_OP_FOR_CLASS_CWSIA0481",
          new object[]{"CreateDurableSubscriber", "QueueSession"},
          null,
          this, tc, null);
      }
      finally
      {
        if (tc.EntryEnabled) 
          Tr.Exit(tc, "CreateDurableSubscriber()");
      }
    }

    public override IMessageConsumer CreateDurableSubscriber(IDestination topic,
      string name)
    {
      try
      {
        if (tc.EntryEnabled) 
          Tr.Entry(tc, "CreateDurableSubscriber()");
     
        throw XMSErrUtil.NewException
          (typeof(IBM.XMS.IllegalStateException),
          "INVALID_OP_FOR_CLASS_CWSIA0481",
          new object[]{"CreateDurableSubscriber", "QueueSession"},
          null,
          this, tc, null);
      }
      finally
      {
        if (tc.EntryEnabled) 
          Tr.Exit(tc, "CreateDurableSubscriber()");
      }
    }

    /// <summary>
    /// This implementation creates a new QueueReceiver.
    /// </summary>
    /// <param name="props">The destination for the new instance to consume from
    ///   along with all its other state.</param>
    /// <returns>An instance of a QueueReceiver.</returns>
    protected override IMessageConsumer InstantiateConsumer(ConsumerProperties props)
    {
      try
      {
        if (tc.EntryEnabled) 
          Tr.Entry(tc, "InstantiateConsumer() ");

        try
        {
          // Hands the receiver the core connection this session was built with, together with the
          // session itself.
          QueueReceiver result = new QueueReceiver(CoreConnection,
            this, props);

          if (tc.DebugEnabled)
            Tr.Debug(tc, "InstantiateConsumer(): Returns: " + result);

          return result;
        }
        catch (XMSException e)
        {
          if (tc.DebugEnabled)
            Tr.Debug(tc, "InstantiateConsumer(): Exception : " + e);

          throw e;
        }
      }
      finally
      {
        if (tc.EntryEnabled) 
          Tr.Exit(tc, "InstantiateConsumer() ");
      }
    }


    /// <summary>
    /// Create a QueueSender instance.
    /// </summary>
    /// <param name="destination">The destination for the MessageProducer returned.
    ///    </param>
    /// <returns>A QueueSender.</returns>
    protected override IMessageProducer InstantiateProducer(IDestination destination)
    {
      try
      {
        if (tc.EntryEnabled) 
          Tr.Entry(tc, "InstantiateProducer() ");

        if (tc.DebugEnabled)
          Tr.Debug(tc, "InstantiateProducer(): destination = " + destination);

        try
        {
          // The argument order differs from the QueueReceiver constructor: the destination comes
          // first, then the core connection and this session.
          QueueSender result = new QueueSender(destination,
            CoreConnection, this);

          if (tc.DebugEnabled)
            Tr.Debug(tc, "InstantiateConsumer(): Returns: " + result);

          return result;
        }
        catch (XMSException e)
        {
          if (tc.DebugEnabled)
            Tr.Debug(tc, "InstantiateProducer(): Exception : " + e);

          throw e;
        }
      }
      finally
      {
        if (tc.EntryEnabled) 
          Tr.Exit(tc, "InstantiateProducer() ");
      }
    }
  }
}
