namespace IBM.XMS.Core
{
  /// <summary>
  /// Each Send either uses the given transaction or, when it is null, an auto transaction per
  /// message.
  /// </summary>
  public interface IProducerSession: IDestinationSession
  {
    /// <summary>
    /// Sends a message on the destination associated with this session
    /// to the given address. If that address is a destination,
    /// then it is sent to that destination. If the destination is a port
    /// the message is the queued for the service bound to that port.
    /// </summary>
    /// 
    /// <param name="message"> The message to be sent. </param>
    /// 
    /// <param name="transaction"> The active transaction, or null for an autotransaction. </param>
    /// 
    /// <exception cref="SINotPossibleInCurrentStateException">
    ///  if the session has already been closed.
    /// </exception>
    /// <exception cref="SINotPossibleInCurrentStateException">
    ///  If the producer session was created using one or two phase transaction
    ///  support, and that transaction has moved beyond the 'send' state. This would mean
    /// that the Transaction has been committed, rolled back or closed by a call to the
    /// <code>ISITransaction#close</code> method.
    /// </exception>
    /// <exception cref="SIResourceException">
    /// if the send operation fails dues to some internal resource error (disk full, system error etc)
    /// </exception>
    /// <exception cref="SIErrorException">
    /// if some other input error occurs (e.g. fields in the message set outside the
    /// range that the core is able to handle)
    /// </exception>
    void Send(ISIBusMessage message, ISITransaction transaction);
  }
}
