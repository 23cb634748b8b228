namespace IBM.XMS.Core
{
  /// <summary>
  /// The IAbstraceConsumerSession is based upon IDestinationSession and is the
  /// parent interface of both IConsumerSession and IBifurcatedConsumerSession. It
  /// defines the non-receive behaviour of the consumer session.
  /// </summary>
  public interface IAbstractConsumerSession:IDestinationSession
  {
    /// <summary>
    /// Deletes all messages in the messageSet. If one deletion throws an exception then
    /// the remainder will be processed before the exception is thrown. If an exception is
    /// thrown when the messageSet has unlocked messages in it (a possibility when multiple
    /// consumers are working on the same MedDestination), The LockNotOwnedException will
    /// indicate the offending messages, and those successfully deleted will have been removed 
    /// from the local message handle cache.
    /// </summary>
    /// 
    /// <param name="msgHandles"> the SIMessageHandles that identify the set of messages to be deleted. </param>
    /// 
    /// <param name="tran"> the Transaction in which this delete is to occur. </param>
    /// <exception cref="SINotPossibleInCurrentStateException">
    ///  this is thrown if the session has already been closed.
    /// </exception>
    /// <exception cref="LockNotOwnedException">
    ///  this is thrown if the session does not own the message
    ///  lock for one or more of the messages referred to by the messageSet. The
    ///  LockNotOwnedException will have unlocked messages in it.
    /// </exception>
    /// <exception cref="SIIncorrectCallException"> 
    ///  if one or more of the message handles do not 
    ///  identify locked messages owned by this consumer session. This method should 
    ///  not be called on subscriptions for topics using forwarding methodologies other 
    ///  than assured, since all messages delivered on such subscriptions are guaranteed
    ///  not to be locked.
    /// </exception>
    void DeleteSet(SIMessageHandle[] msgHandles, ISITransaction tran);

    /// <summary>
    /// Unlocks all the messages in a messageSet. For each of the messages currently locked
    /// by this consumer with a message handle matching one supplied in the MessageHandle[].
    /// 
    /// </summary>
    /// <param name="msgHandles"> the SIMessageHandles that identify the set of messages to
    /// be unlocked. </param>
    /// <exception cref="SINotPossibleInCurrentStateException">
    ///  this is thrown if the session has already been closed.
    /// </exception>
    /// <exception cref="LockNotOwnedException"> 
    ///  if one or more of the message handles do not identify
    /// locked messages owned by thes consumer session. A subsequent call to this method,
    /// with message handles that will not throw this exception is guaranteed to proceed normally 
    /// (provided the session has not closed).
    /// </exception>
    void UnlockSet(SIMessageHandle[] msgHandles);
  }
}
