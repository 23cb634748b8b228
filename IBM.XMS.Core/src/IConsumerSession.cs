namespace IBM.XMS.Core
{
  /// <summary>
  /// 
  /// The IConsumerSession interface is the primary interface for qos consumer
  /// message processing.
  /// 
  /// </summary>
  public interface IConsumerSession: IAbstractConsumerSession, IDestinationSession
  {
    /// <summary>
    /// 
    /// Returns the next message in the consumer session unlocked. This method will
    /// attempt to return the next message for the 'getCurrentWaitTime'. It returns null if
    /// there are no messages to return in the specified time.
    /// 
    /// </summary>
    /// 
    /// <param name="transaction"> The transaction under which the messages are to be retrieved. </param>
    /// 
    /// <returns> the next message as an unlocked message. </returns>
    /// <exception cref="SINotPossibleInCurrentStateException">
    ///  if the session has already been closed.
    /// </exception>
    ISIBusMessage ReceiveNoWait(ISITransaction transaction);

    /// <summary>
    /// The synchronous receive method allows the consumer to receive messages.
    /// It attempt to return the next message for the 'timeout'. It will
    /// return null if there are no messages to return in the specified time.
    /// 
    /// </summary>
    /// 
    /// <param name="transaction"> The transaction under which the messages are to be retrieved. </param>
    /// 
    /// <param name="timeout">  the max time in ms to wait for a message before
    /// returning with a null message. 
    /// A timeout of zero has a special meaning, that it should last
    /// forever waiting for a message.
    /// </param>
    /// 
    /// <returns> the next message as an unlocked message. </returns>
    /// <exception cref="SINotPossibleInCurrentStateException">
    ///  if the session has already been closed.
    /// </exception>
    ISIBusMessage ReceiveWithWait(ISITransaction transaction, int timeout);

    /// <summary>
    /// This method starts asynchronous delivery.
    /// If a consumer callback has been registered by a previous call to SessionManager.registerConsumerCallback,
    /// the callback commences to be called. If no consumer callback is registered, there
    /// is no effect.
    /// </summary>
    /// 
    /// <param name="deliverImmediately">
    /// Indicates that the asynchronous delivery should start as soon as the Start call has completed.
    /// Currently the core does not support enabling the start call without starting delivery.
    /// Therefore this flag is not currently used by the core, but it is still present on the interface_ 
    /// for possible future use.
    /// </param>
    ///
    /// <exception cref="SINotPossibleInCurrentStateException">
    ///  if the session has already been closed.
    /// </exception>
    void Start(bool deliverImmediately);

    /// <summary>
    ///  This method causes asynchronous callback to stop until the session is
    /// resumed. The callback will be invoked as soon as a message is
    /// available after the session is resumed.
    /// <p>
    /// This allows a unit of work to complete before returning, when
    /// an asynchronous message callback is used.
    /// </p>
    /// </summary>
    /// <exception cref="SINotPossibleInCurrentStateException">
    ///  if the session has already been closed.
    /// </exception>
    void Stop();

    /// <summary>
    /// Registers the ConsumerCallback with this session. When the callback is registered, the reciept
    /// of messages through ConsumerSession becomes asynchronous. No further synchronous
    /// reception of messages from that ConsumerSession instance is allowed. There is a
    /// limit of one callback registered against any ConsumerSession. The ConsumerCallback
    /// accepts a LOckedMessageEnumeration. 
    /// </summary>
    /// <param name="callback"></param>
    /// <param name="maxActiveMessages"></param>
    /// <param name="messageLockExpiry"></param>
    /// <param name="maxBatchSize"></param>
    void RegisterAsynchConsumerCallback(AsynchConsumeMessagesCallback callback, int maxActiveMessages,
      long messageLockExpiry, int maxBatchSize, IOrderingContext extendedMessageOrderingContext);


    /// <summary>
    /// Deregisters the consumer callback. If there is no currently registered callback, or
    /// if the ConsumerCallback is not the same callback as that registered by the session, then
    /// DeregisterAsynchConsumerCallback has no effect.
    /// 
    /// </summary>
    void DeregisterAsynchConsumerCallback();
    
    /// <summary>
    /// Unlocks all the currently locked messages.
    /// </summary>
    void UnlockAll();

    /// <summary>
    /// Returns the unique id for this consumer session
    /// </summary>
    long Id { get;}
    
    /// <summary>
    /// Indicates if this consumer session will receive multicast messages
    /// currently.
    /// </summary>
    bool MulticastEnabled { get;}

    /// <summary>
    /// Indicates if this consumer session will receive multicast messages
    /// reliably.
    /// </summary>
    bool MulticastReliable { get;}

    /// <summary>
    /// Activates an asynchronous consumer on a consumer session that has had one registered 
    /// by using the registerAsynchConsumerCallback Session Management SPI call. 
    /// 
    /// As the asynchronous consumer is already registered with the SIMPConsumerCallback implementation 
    /// provided to the Session Management Registrar API the SIMPConsumerCallback does not need to be provided 
    /// input arguments.
    /// 
    /// A typical use case is that this SPI call is issued after the asynchronous consumer has been registered, but
    /// when it would not be desirable until later (i.e. after a number of other steps have been taken place such as 
    /// storing data) for the asynchronous consumer_ to start receiving messages.
    /// 
    /// </summary>
    ///
    /// <param name="deliverImmediately">
    /// Indicates that the asynchronous delivery should start as soon as the Start call has completed.
    /// Currently the core does not support enabling the start call without starting delivery.
    /// Therefore this flag is not currently used by the core, but it is still present on the interface_ 
    /// for possible future use.
    /// </param>
    void ActivateAsynchConsumer(bool deliverImmediately);
  }
}
