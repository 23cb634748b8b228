using IBM.XMS.Util;

namespace IBM.XMS.Core
{
    /// <summary>
    /// The LockedMessageEnumeration interface provides a mechanism to iterate
    /// over a set of messages which when returned from the server were all
    /// locked for the client -only the client may unlock these messages. The
    /// interface presents the usual methods of hasNext(), nextLocked(), and remove()
    /// to allow iteration through the retrieved messages. In addition it allows the
    /// SIMessages to be unlocked and cleared from the enumeration.
    /// </summary>
    public interface ILockedMessageEnumeration
    {
        /// <summary>
        /// This method returns the next SIMessage in the set to which this enumeration
        /// relates. It is the application client's responsibility to release this lock
        /// when the message is no longer required.
        /// 
        /// </summary>
        /// 
        /// <returns> An SIMessage containing a SIMessageHandle and payload.
        /// </returns>
        /// <exception cref="SINotPossibleInCurrentStateException">
        ///  if the session has already been closed.
        /// </exception>
        /// <exception cref="SIIllegalOperationException">
        ///  if the call is not recognised by the receiving party.
        /// </exception>
        ISIBusMessage NextLocked();

        /// <summary>
        /// This method unlocks the SIMessage which was most recently
        /// obtained from the locked message enumeration. 
        /// A subsequent call to this method might unlock the successive message from
        /// the set, although subsequent messages are not guaranteed to be unlocked.
        /// Only the first call to this method has any guaranteed success of unlocking
        /// the SIMessage which was returned by the last previous call to nextLocked.
        /// </summary>
        /// 
        /// <exception cref="SINotPossibleInCurrentStateException">
        ///  if the session has already been closed.
        /// </exception>
        /// <exception cref="LockNotOwnedException">
        ///  if the attempt to create the session fails
        ///  because another session is already receiving messages from that
        ///  destination in a nonshared fashion.
        /// </exception>
        void UnlockCurrent();

        /// <summary>
        /// This method deletes the SIMessage which was most recently obtained
        /// from a locked messages enumeration.
        ///  A subsequent call to this method will delete the successive message from
        /// the set.
        ///  
        /// </summary>
        /// 
        /// <param name="transaction">
        ///  The transaction under which the messages should be deleted. 
        ///  Null indicates auto transaction. 
        /// </param>
        /// 
        /// <exception cref="SIIllegalOperationException">
        ///  if you tries to remove through an enumeration that
        ///  this client doesnt own (consider the case when your
        ///  working on a DME destination - your doing remote message
        ///  inspection - you shouldnt be able to do that)
        /// </exception>
        /// <exception cref="SIException">
        ///  a generic exception which can be thrown for one bazillion
        ///  possible reasons in the core.
        /// </exception>
        void DeleteCurrent(ISITransaction transaction);

        /// <summary>
        /// This method allows the user to delete all messages previously returned by this enumeration
        /// on the last call to <code>Echumeration#nextLocked</code> and this returned a non null.
        /// All messages 'seen'-returned by Echumeration#nextLocked -so far-are removed
        /// from the MED.
        /// </summary>
        /// 
        /// <param name="transaction"> the transaction under which the delete is to occur,
        /// or null for auto transaction </param>
        /// 
        /// <exception cref="SINotPossibleInCurrentStateException">
        ///  if the ConsumerSession has been closed
        /// </exception>
        /// <exception cref="SIIllegalOperationException">
        ///  if the ConsumerSession does not own the message lock
        /// for one or more of the messages referred to by the
        /// messageSet
        /// </exception>
        void DeleteSeen(ISITransaction transaction);

        /// <summary>
        /// The ResetCursor method allows the reuse of the same enumeration
        /// object to iterated through the same list of locked messages. It
        /// simply resets the cursor back to the head of the list.
        /// </summary>
        void ResetCursor();

        /// <summary>
        /// Property - gets the ConsumerSession which created this enumeration.
        /// </summary>
        IConsumerSession ConsumerSession { get;}

        /// <summary>
        /// Property - returns the number of remaining messages available.
        /// </summary>
        int RemainingMessageCount { get;}

        /// <summary>
        /// Property - indicates if there are more messages available 
        /// in the iterator.
        /// </summary>
        bool HasNext { get;}
    }
}
