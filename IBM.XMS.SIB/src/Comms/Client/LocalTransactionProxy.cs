/*
 * Client side of a local, uncoordinated transaction that can be finished only once. Commit and
 * Rollback each clear a validity flag under the instance lock, then settle the multicast messages
 * held by the base TransactionProxy. Each then sends a six-byte request with the connection object
 * id and transaction id, and waits for the server's reply. The request goes at lowestPriority_,
 * the smallest message priority recorded for the transaction through UpdateLowestMessagePriority.
 * A second Commit or Rollback, in either order, finds the flag already cleared and throws
 * SINotPossibleInCurrentStateException. IsValid exposes the flag so ProducerSessionProxy can
 * refuse to send under a finished transaction.
 */
using IBM.XMS.Formats.MFP;
using IBM.XMS.SIB.Comms;
using IBM.XMS.SIB.JFAP;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.SIB.Comms.Client
{
	//--------------------------------------------------------------------------
	//  Class        : LocalTransactionProxy
	//--------------------------------------------------------------------------
	//  Notes: Implementation of local transactions.
	//--------------------------------------------------------------------------
    internal class LocalTransactionProxy : TransactionProxy, 
        ISIUncoordinatedTransaction
    {
        private static readonly TraceComponent tc =
                    Tr.Register(typeof(LocalTransactionProxy),
                                "XmsSibComms",
                                "IBM.XMS.NLS.CWSICMessages");

        private static readonly NLSHelper nls = tc.NLSHelper;

        /// <summary>
        /// True until the first Commit or Rollback; nothing in this class sets it back to true, so
        /// an instance covers exactly one transaction.
        /// </summary>
        private bool valid_ = true;

        // CONSTRUCTORS
        //----------------------------------------------------------------------
        // Method: LocalTransactionProxy.ctor
        //----------------------------------------------------------------------
        // Notes: Constructs an instance of this object and (by side effect)
        // acquires and assigns many of the other protected members that are
        // unique to this conversation and connection.
        //----------------------------------------------------------------------
        public LocalTransactionProxy(IConversation conv,
                                     ConnectionProxy connProxy)
            : base(conv, connProxy)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ctor()");

            if (tc.EntryEnabled) Tr.Exit(tc, "ctor()");
        }

        #region ISIUncoordinatedTransaction Members

        //----------------------------------------------------------------------
        // Method: LocalTransactionProxy.Rollback
        //----------------------------------------------------------------------
        // Notes: Rollback the operations performed at the server during this
        // transaction.
        //----------------------------------------------------------------------
        public void Rollback()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Rollback()");

            try
            {
                bool wasValid;
                // Reading and clearing happen in one locked step, so two threads finishing the
                // transaction together cannot both see true: one proceeds and the other throws.
                // ProducerSessionProxy.Send locks on this same object, so the flip cannot fall
                // between its validity check and its send.
                lock (this)
                {
                    wasValid = valid_;
                    // The flag is cleared before any server call, so if the exchange below fails
                    // the transaction still counts as finished and a retry throws rather than
                    // resending.
                    valid_ = false;
                }

                if (wasValid)
                {
                    // Rollback any multicast messages.
                    RollbackMulticastMessages();

                    // Six bytes: the two-byte connection object id followed by the four-byte
                    // transaction id; Flip readies the buffer before it is handed to the exchange.
                    IByteBuffer requestBuf =
                        ByteBufferFactory.Instance.Make(
                        6);
                    requestBuf.WriteShort((short)ConnectionObjectId);
                    requestBuf.WriteInt(TransactionId);
                    requestBuf.Flip();

                    // Do this synchronously
                    ReplyData reply =
                        RequestReplyExchange(
                        requestBuf,
                        JFAPSegmentType.RollbackTransaction,
                        lowestPriority_,
                        true);

                    try
                    {
                        CheckCommandCompletionStatus(
                            reply,
                            JFAPSegmentType.RollbackTransactionReply);
                    }
                    finally
                    {
                        // Released in finally so the reply buffer is given back even when the
                        // completion check throws.
                        reply.data.Release();
                    }
                }
                else
                {
                    string errorText =
                        nls.FormatResString(
                        "TRANSACTION_COMPLETE_SICO1022");

                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "Rollback(): " + errorText);

                    throw new SINotPossibleInCurrentStateException(errorText);
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "Rollback()");
            }
        }

        //--------------------------------------------------------------------------
        // Method: LocalTransactionProxy.Commit
        //--------------------------------------------------------------------------
        // Notes: Commit the operations performed at the server during this
        // transaction.
        //--------------------------------------------------------------------------
        public void Commit()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Commit()");

            try
            {
                bool wasValid;
                lock (this)
                {
                    wasValid = valid_;
                    valid_ = false;
                }

                if (wasValid)
                {
                    // Commit any multicast messages.
                    CommitMulticastMessages();

                    // Unlike rollback, which puts held multicast messages back onto their queues,
                    // commit just discards them before building the same six-byte request as
                    // Rollback with the commit segment types.
                    IByteBuffer requestBuf =
                        ByteBufferFactory.Instance.Make(
                        6);
                    requestBuf.WriteShort((short)ConnectionObjectId);
                    requestBuf.WriteInt(TransactionId);
                    requestBuf.Flip();

                    // Do this synchronously
                    ReplyData reply =
                        RequestReplyExchange(
                        requestBuf,
                        JFAPSegmentType.CommitTransaction,
                        lowestPriority_,
                        true);

                    try
                    {
                        CheckCommandCompletionStatus(
                            reply,
                            JFAPSegmentType.CommitTransactionReply);
                    }
                    finally
                    {
                        reply.data.Release();
                    }
                }
                else
                {
                    string errorText =
                        nls.FormatResString(
                        "TRANSACTION_COMPLETE_SICO1022");

                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "Commit(): " + errorText);

                    throw new SINotPossibleInCurrentStateException(errorText);
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "Commit()");
            }
        }

        //----------------------------------------------------------------------
        // Property Accessors
        //----------------------------------------------------------------------
        public bool IsValid
        {
            // Read without taking the lock; ProducerSessionProxy.Send holds this instance's
            // monitor itself while it checks the value and sends.
            get { return valid_; }
        }
        #endregion
    } 
}
