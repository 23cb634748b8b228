namespace IBM.XMS.Core
{
  /// <summary>
  /// The IBifurcatedConsumerSession interface extends the IAbstractConsumerSession
  /// to add the ability to receive messages which are locked if those messages
  /// contain multicast topic messages.
  /// </summary>
  /// <remarks> 
  /// It is conceptually similar to the way in which we split the IMessageHandler
  /// interface into IOneWayMessageHandler and IBifurcatedMessageHandler.
  /// This bifurcated pair of IConsumerSession/IBifurcatedConsumerSession is now (V7)
  /// a legacy class and not exposed externally.
  /// </remarks>
  public interface IBifurcatedConsumerSession : IAbstractConsumerSession, IDestinationSession
  {
    /// <summary>
    /// Locks and retrieves a set of messages from a destination (or a remote queue).
    /// If any of those messages are-for multicast subscriptions-already locked, then
    /// they will be returned. The lock status can be tested using the SIMessage.isLocked()
    /// method.
    /// 
    /// </summary>
    /// <param name="msgHandles"> the message handles of the messages to be retrieved. </param>
    /// <returns> an SIBusMessage array containing all the SIBusMessages that were successfully locked,
    /// corresponding to each of the given message handles.
    /// </returns>
    /// <exception cref="SINotPossibleInCurrentStateException">
    ///  if the session has already been closed.
    /// </exception>
    /// <exception cref="SIIncorrectCallException">
    ///  If any of the messageHandles in the messageSet reference
    /// messages which are not on the destination which this ConsumerSession is sitting on
    /// -for example because they are part of the working set of another ConsumerSession.
    /// </exception>
    ISIBusMessage[] ReadSet(SIMessageHandle[] msgHandles);

    /// <summary>
    /// If any of those messages are already locked, then
    /// they will be returned. The lock status can be tested using the SIMessage.isLocked()
    /// method.
    /// </summary>
    /// 
    /// <param name="msgHandles"> the message handles of the messages to be retrieved. </param>
    /// <param name="tran"> The transaction under which the messages are to be retrieved. </param>
    /// 
    /// <returns> an SIBusMessage array containing all the SIBusMessages that were successfully locked,
    /// corresponding to each of the given message handles.
    /// </returns>
    /// <exception cref="SINotPossibleInCurrentStateException">
    ///  if the session has already been closed.
    /// </exception>
    ISIBusMessage[] ReadAndDeleteSet(SIMessageHandle[] msgHandles, ISITransaction tran);
  }
}
