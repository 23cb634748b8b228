namespace IBM.XMS.Core
{
  /// <summary>
  /// A connection to a messaging server, created by an ISICoreConnectionFactory. Sessions,
  /// transactions, temporary destinations and durable subscriptions are created through it.
  /// </summary>
  public interface ISICoreConnection
  {
    /// <summary>
    /// Returns an id unique to this connection, e.g. for message ids.
    /// </summary>
    byte[] CreateUniqueId();

    /// <summary>
    /// Sets the unique id the server gave the connection when it was made.
    /// </summary>
    byte[] InitialUniqueId { set; }

    /// <summary>
    /// Creates a new connection to the same server with the same credentials.
    /// </summary>
    ISICoreConnection CloneConnection();

    /// <summary>
    /// Creates a local transaction.
    /// </summary>
    ISIUncoordinatedTransaction CreateUncoordinatedTransaction();

    /// <summary>
    /// The XA resource of the connection.
    /// </summary>
    ISIXAResource SIXAResource { get; }

    /// <summary>
    /// Receives one message from the destination without a consumer session, waiting up to
    /// timeout milliseconds.
    /// </summary>
    ISIBusMessage ReceiveWithWait(ISITransaction transaction, Reliability unrecoverableReliability,
      ISIDestinationAddress destinationAddress, CoreDestinationType destinationType,
      ISelectionCriteria criteria, Reliability reliability, int timeout, string alternateUser);

    /// <summary>
    /// Receives one message from the destination without a consumer session, if one is there.
    /// </summary>
    ISIBusMessage ReceiveNoWait(ISITransaction transaction, Reliability unrecoverableReliability,
      ISIDestinationAddress destinationAddress, CoreDestinationType destinationType,
      ISelectionCriteria criteria, Reliability reliability, string alternateUser);

    /// <summary>
    /// Registers a listener for the events of this connection.
    /// </summary>
    void AddConnectionListener(ISICoreConnectionListener listener);

    /// <summary>
    /// Removes a listener registered with AddConnectionListener.
    /// </summary>
    void RemoveConnectionListener(ISICoreConnectionListener listener);

    /// <summary>
    /// The listeners registered with this connection.
    /// </summary>
    ISICoreConnectionListener[] ConnectionListeners { get; }

    /// <summary>
    /// Creates a producer session for the destination.
    /// </summary>
    IProducerSession CreateProducerSession(ISIDestinationAddress destAddr,
      CoreDestinationType destType, IOrderingContext orderContext, string alternateUser);

    /// <summary>
    /// Creates a producer session for the destination, sending with the given discriminator.
    /// </summary>
    IProducerSession CreateProducerSession(ISIDestinationAddress destinationAddress,
      string discriminator, CoreDestinationType destinationType, IOrderingContext orderContext,
      string alternateUser);

    /// <summary>
    /// Returns the configuration of the destination.
    /// </summary>
    IDestinationConfiguration GetDestinationConfiguration(ISIDestinationAddress destinationAddress);

    /// <summary>
    /// Creates a temporary destination (a queue for Distribution.One, a topic space for
    /// Distribution.All) whose name starts with the prefix.
    /// </summary>
    ISIDestinationAddress CreateTemporaryDestination(Distribution distribution,
      string destinationPrefix);

    /// <summary>
    /// Deletes a temporary destination created by this connection.
    /// </summary>
    void DeleteTemporaryDestination(ISIDestinationAddress destinationAddress);

    /// <summary>
    /// Creates a durable subscription.
    /// </summary>
    void CreateDurableSubscription(string subscriptionName, string durableSubscriptionHome,
      ISIDestinationAddress destinationAddress, ISelectionCriteria criteria,
      bool supportsMultipleConsumers, bool nolocal, string alternateUser);

    /// <summary>
    /// Creates a consumer session on an existing durable subscription.
    /// </summary>
    IConsumerSession CreateConsumerSessionForDurableSubscription(string subscriptionName,
      string durableSubscriptionHome, ISIDestinationAddress destinationAddress,
      ISelectionCriteria criteria, bool supportsMultipleConsumers, bool nolocal,
      Reliability reliability, bool enableReadAhead, Reliability unrecoverableReliability,
      bool bifurcatable, string alternateUser);

    /// <summary>
    /// Deletes a durable subscription.
    /// </summary>
    void DeleteDurableSubscription(string subscriptionName, string durableSubscriptionHome);

    /// <summary>
    /// Sends one message to the destination without a producer session.
    /// </summary>
    void Send(ISIBusMessage msg, ISITransaction transaction,
      ISIDestinationAddress destinationAddress, CoreDestinationType destinationType,
      IOrderingContext orderContext, string alternateUser);

    /// <summary>
    /// Sends a message to the exception destination of the given destination.
    /// </summary>
    void SendToExceptionDestination(ISIDestinationAddress address, ISIBusMessage message,
      int reason, string[] inserts, ISITransaction tran, string alternateUser);

    /// <summary>
    /// Creates a consumer session for the destination.
    /// </summary>
    IConsumerSession CreateConsumerSession(ISIDestinationAddress destinationAddress,
      CoreDestinationType destinationType, ISelectionCriteria criteria, Reliability reliability,
      bool enableReadAhead, bool noLocal, Reliability unrecoverableReliability,
      bool bifurcatable, string alternateUser);

    /// <summary>
    /// Creates a session on the consumer session with the given id, which must have been
    /// created as bifurcatable.
    /// </summary>
    IBifurcatedConsumerSession CreateBifurcatedConsumerSession(long id);

    /// <summary>
    /// Creates a browser session for the destination.
    /// </summary>
    IBrowserSession CreateBrowserSession(ISIDestinationAddress destinationAddress,
      CoreDestinationType destinationType, ISelectionCriteria criteria, string alternateUser);

    /// <summary>
    /// Creates an ordering context for sessions of this connection.
    /// </summary>
    IOrderingContext CreateOrderingContext();

    /// <summary>
    /// Closes the connection and everything created through it.
    /// </summary>
    void Close();

    /// <summary>
    /// Whether the other connection is to the same server with the same credentials.
    /// </summary>
    bool IsEquivalentTo(ISICoreConnection rhs);

    /// <summary>
    /// The name of the messaging engine connected to.
    /// </summary>
    string MEName { get; }

    /// <summary>
    /// The UUID of the messaging engine connected to.
    /// </summary>
    string MEUuid { get; }

    /// <summary>
    /// The user id the server resolved for this connection.
    /// </summary>
    string ResolvedUserId { get; }

    /// <summary>
    /// Describes the API level of the connection.
    /// </summary>
    string ApiLevelDescription { get; }

    /// <summary>
    /// The major version of the API level.
    /// </summary>
    long ApiMajorVersion { get; }

    /// <summary>
    /// The minor version of the API level.
    /// </summary>
    long ApiMinorVersion { get; }
  }
}
