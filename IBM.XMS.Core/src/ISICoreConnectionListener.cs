namespace IBM.XMS.Core
{
  /// <summary>
  /// Receives the events of a core connection. Registered with
  /// ISICoreConnection.AddConnectionListener; SICoreConnectionAdapter is an empty implementation.
  /// </summary>
  public interface ISICoreConnectionListener
  {
    /// <summary>
    /// An asynchronous thread of the consumer session has met an exception.
    /// </summary>
    void AsynchronousException(IConsumerSession consumer, System.Exception exception);

    /// <summary>
    /// The messaging engine of the connection is quiescing.
    /// </summary>
    void MeQuiescing(ISICoreConnection conn);

    /// <summary>
    /// The communication under the connection has failed; the connection is unusable.
    /// </summary>
    void CommsFailure(ISICoreConnection connection, SIConnectionLostException exception);

    /// <summary>
    /// The messaging engine of the connection has terminated.
    /// </summary>
    void MeTerminated(ISICoreConnection conn);
  }
}
