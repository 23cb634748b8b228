namespace IBM.XMS.Client.WMQ
{
  using System;
  using IBM.WMQ.Nmqi;

  /// <summary> This is an interface exposed by the Session so that Consumers can call
  /// back to the session. This is a package private interface - it should not be
  /// exported to users of the API.
  /// </summary>
  public interface WmqConsumerOwner
  {
    /// <summary> The first async consumer created will set up the async process.
    /// </summary>
    void AddAsyncConsumer();

    /// <summary>Add the queue to our cache of MQ queues that have been opened. The async
    /// MQService also has a cache of queues it has opened.
    /// </summary>
    void AddQueueToCache(Phobj phobj,
      String qmgrName, String queueName, String selector, int options);

    /// <summary>
    /// Gets a queue from the cache of queues that are already open.
    /// </summary>
    Phobj GetQueueFromCache(String qmgrName, String queueName, String selector, int options);

    /// <summary>
    /// Removes the queue from our cache of open queues. This should be done when someone 
    /// who has a queue open closes it so that we don't think it's still available for other users. 
    /// </summary>
    bool RemoveQueueFromCache(Phobj phobj);

    /// <summary>
    /// Is the async process running.
    /// </summary>    
    bool IsAsyncRunning();

    /// <summary>
    /// Use the async process to consume any messages.
    /// </summary>
    void ResumeAsyncService();

    /// <summary>
    /// Use the serialized process to consume any messages.
    /// </summary>
    void SuspendAsyncService();

    /// <summary>
    /// Used to reject a durable subscription name that is already in use in this session.
    /// </summary>
    bool IsSubscriptionInUse(String subscriptionName);

    void RemoveSubscription(String subscriptionName);

    /// <summary>
    /// Counterpart of AddAsyncConsumer; calls are expected to be paired.
    /// </summary>
    void RemoveAsyncConsumer();

    /// <summary>
    /// Like a close call however the consumer is not completely closed
    /// i.e. the subscription in a transaction or the queue if AUTO_ACK.
    /// </summary>
    void Stop();

    /// <summary>
    /// Records the kind of work done so the session knows what a commit or rollback must cover;
    /// syncpoint tells whether it was done under syncpoint.
    /// </summary>
    void OperationPerformed(Operation operation, bool syncpoint);

    byte[] ConnectionIdBytes
    {
      get;
    }

    /// <summary>
    /// Close counter calls are expected to be paired, with CloseCounter giving the current count.
    /// </summary>
    void DecrementCloseCounter();
    
    void IncrementCloseCounter();

    int CloseCounter
    {
      get;
    }

    AcknowledgeMode AcknowledgeMode
    {
      get;
    }

    WmqConnection GetConnection();
    
    Hconn Hconn
    {
      get;
    }

    /// <summary>
    /// Calls on Hconn are expected to hold this lock, since the handle is shared by the session's
    /// consumers.
    /// </summary>
    object HconnLock
    {
      get;
    }

    NmqiEnvironment NmqiEnvironment
    {
      get;
    }

    NmqiMQ NmqiMQ
    {
      get;
    }

    bool Transacted
    {
      get;
    }
  }
}
