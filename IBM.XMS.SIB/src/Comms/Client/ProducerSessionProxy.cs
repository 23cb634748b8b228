/*
 * Client-side producer that sends messages to one destination over a conversation. Send takes the
 * connection's close lock as a reader and refuses a finished local transaction while holding that
 * transaction's monitor. It then hands the message to SendInternal, which encodes it, prefixes a
 * 16-byte header, and either sends one-way or waits for a reply, depending on transaction,
 * reliability and two configuration flags. Close takes the same lock as a writer, asks the server
 * to close the session, then gives up its use of the ordering context. The smallest priority used
 * by any send is remembered and used for the close request.
 */
using System;
using System.Collections;
using System.Threading;
using IBM.XMS.SIB.JFAP;
using System.Collections.Generic;
using IBM.XMS.Formats.MFP;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.SIB.Comms.Client
{
	//--------------------------------------------------------------------------
	//  Class        : ProducerSessionProxy
	//--------------------------------------------------------------------------
	//  Notes: Client-side proxy for a producer session.
	//--------------------------------------------------------------------------
    internal class ProducerSessionProxy : DestinationSessionProxy, IProducerSession
    {
        private static readonly TraceComponent tc =
            Tr.Register(typeof(ProducerSessionProxy),
                        "XmsSibComms",
                        "IBM.XMS.NLS.CWSICMessages");

        /// <summary>
        /// Obtained from the connection proxy: Send holds it as a reader and Close as a writer, so
        /// a close waits for sends already under way and new sends wait until the close has
        /// finished.
        /// </summary>
        private readonly ReaderWriterLock closeLock_;
        /// <summary>
        /// May be null; Close decrements its use count once the server has confirmed the close.
        /// </summary>
        private OrderingContextProxy oc_;
        // The current lowest priority of messages on this session proxy.
        private MessagePriority lowestPriority_ = MessagePriority.Highest;

        // Whether transacted and express sends wait for a reply from the server;
        // both default to false.
        private bool exchangeTransactedSends = ConfigFileDefs.GetExchangeTransactedSends(false);
        private bool exchangeExpressSends = ConfigFileDefs.GetExchangeExpressSends(false);

        //----------------------------------------------------------------
        // Method: ProducerSessionProxy.
        //----------------------------------------------------------------

        public ProducerSessionProxy(IConversation con, 
            ConnectionProxy cp, OrderingContextProxy oc,
            IByteBuffer buf, ISIDestinationAddress destinationAddress) : 
            base(con, cp)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ProducerSessionProxy : ctor() ");

            SetDestinationAddress(destinationAddress);
            InflateData(buf);

            closeLock_ = cp.CloseLock;
            oc_ = oc;

            if (tc.EntryEnabled) Tr.Exit(tc, "ProducerSessionProxy : ctor() ");
        }

        #region IProducerSession members
        //----------------------------------------------------------------------
        // Method: ProducerSessionProxy.Send
        //----------------------------------------------------------------------
        // Notes: Writes a message to destination. If the transaction has
        // already completed a SITransactionException is thrown.
        //----------------------------------------------------------------------
        public void Send(ISIBusMessage msg, ISITransaction transaction)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Send() ");
            if (tc.DebugEnabled)
                Tr.Debug(tc, "Send() : " +
                         "Params: msg = " + msg + ", " +
                         "transaction = " + transaction);

            try 
            {
                closeLock_.AcquireReaderLock(Timeout.Infinite);

                try
                {
                    // If we are already closed, stop.
                    CheckAlreadyClosed();

                    // Only a transaction is locked; untransacted sends from several threads are
                    // not serialized by this method.
                    if (transaction != null)
                    {
                        // Only synchronize when using a transaction.
                        lock (transaction)
                        {
                            // Check the transaction state
                            LocalTransactionProxy localTransaction =
                                transaction as LocalTransactionProxy;

                            // lock(transaction) is the monitor LocalTransactionProxy uses when
                            // clearing its validity flag, so Commit or Rollback cannot mark it
                            // complete between this check and the send. Other ISITransaction types
                            // skip this check, but SendInternal casts any non-null transaction to
                            // LocalTransactionProxy.
                            if (localTransaction != null &&
                                !localTransaction.IsValid)
                            {
                                // The transaction has already been
                                // committed or rolled-back, so this
                                // call is invalid.

                                throw new SITransactionException(
                                    tc.NLSHelper.FormatResString(
                                        "TRANSACTION_COMPLETE_SICO1022"));
                            }

                            SendInternal(msg, transaction);
                        }
                    }
                    else
                    {
                        SendInternal(msg, transaction);
                    }
                }
                finally
                {
                    closeLock_.ReleaseReaderLock();
                }
            }
            catch (ThreadInterruptedException)
            {
                throw;
            }
            finally 
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "Send()");
            }
        }
        #endregion

        //--------------------------------------------------------------------------
        // Method: ProducerSessionProxy.SendInternal
        //--------------------------------------------------------------------------
        // Notes: Send the message to the server.
        //--------------------------------------------------------------------------
        private void SendInternal(ISIBusMessage msg, 
            ISITransaction transaction)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SendInternal()");

            // The attachment supplies the comms connection the message is encoded against.
            ClientConversationState conversationState =
                (ClientConversationState)Conversation.Attachment;

            try
            {
                IList encodedChunks = null;
                try
                {
                    // Encoding yields a list of byte arrays; a failure is recorded through
                    // FFDCFilter and rethrown as SIResourceException, so nothing is sent for that
                    // message.
                    encodedChunks =
                        ((IJsMessage)msg).Encode(
                        conversationState.CommsConnection);
                }
                catch(Exception e) 
                {
                    FFDCFilter.ProcessException(
                        e,
                        "IBM.XMS.SIB.Comms.Client.ProducerSessionProxy.SendInternal",
                        "XMS_SIBCOMMS_15",
                        this,
                        new object[]{msg});
                    
                    throw new SIResourceException(e);
                }

                ArrayList buffers = new ArrayList();
                // Sums the Limit of each wrapped chunk to give the payload size the header
                // reports; for example, chunks of 100 and 40 bytes give 140.
                int length = 0;
                // Wrap data in buffers
                IEnumerator enumerator = encodedChunks.GetEnumerator();

                while (enumerator.MoveNext())
                {
                    IByteBuffer chunk =
                        WrapInByteBuffer((byte[])enumerator.Current);

                    length += chunk.Limit;
                    buffers.Add(chunk);
                }

                // Add JFAP header
                IByteBuffer buf =
                    GetByteBuffer(
                        16);

                // The 16-byte header is 2 bytes of connection object id, 2 of proxy id, 4 of
                // transaction id or NO_TRANSACTION, and 8 of payload length.
                buf.WriteShort((short)ConnectionObjectId);
                buf.WriteShort(ProxyId);

                if (transaction != null)
                    buf.WriteInt(((LocalTransactionProxy)transaction).TransactionId);
                else
                    buf.WriteInt(CommsConstants.NO_TRANSACTION);

                buf.WriteLong(length);
                // Inserted at index 0 so the header goes out ahead of the message chunks.
                buffers.Insert(0, buf);
                buf.Flip();

                MessagePriority messagePriority = 
                    JFAPCommunicator.MapSIBusMsgPriorityToJFapMessagePriority(
                    msg.Priority);

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "Send() : Sending with message priority " + 
                        messagePriority);

                // The session's remembered priority only moves to smaller values, so Close later
                // goes at the smallest priority any send used.
                UpdateLowestPriority(messagePriority);

                IByteBuffer[] buffer =
                    (IByteBuffer[])buffers.ToArray(typeof(IByteBuffer));

                // One-way when transacted with exchangeTransactedSends false, or when reliability
                // is ExpressAckPersistence or QuickAckPersistence with exchangeExpressSends false.
                // With both flags at their false defaults, every transacted send and every
                // untransacted express or quick send goes one-way; an untransacted send of other
                // reliability waits for SendSessMsgReply. A transacted express send with only
                // exchangeTransactedSends true still goes one-way.
                if (((transaction != null) && (!exchangeTransactedSends))
                    || (((msg.Reliability == Reliability.ExpressAckPersistence)
                         || (msg.Reliability == Reliability.QuickAckPersistence))
                        && (!exchangeExpressSends)))
                {
                    // No need to use the RequestReplyExchange with sendsession calls
                    Send(buffer,
                        JFAPSegmentType.SendSessMsgNoReply,
                        messagePriority,
                        false);

                    // Only one-way transacted sends lower the transaction's priority, so its later
                    // commit or rollback request goes at the smallest priority among them.
                    if (transaction != null)
                    {
                        // Raise the transaction's priority to cover this message.
                        ((LocalTransactionProxy)transaction).UpdateLowestMessagePriority(
                            messagePriority);
                    }
                }
                else
                {
                    // Send synchronously and wait for the reply.
                    ReplyData sendSessMsgReply =
                        RequestReplyExchange(
                        buffer,
                        JFAPSegmentType.SendSessMsg,
                        messagePriority,
                        false);

                    try
                    {
                        CheckCommandCompletionStatus(
                            sendSessMsgReply,
                            JFAPSegmentType.SendSessMsgReply);
                    }
                    finally
                    {
                        // Released even when the completion check throws.
                        sendSessMsgReply.data.Release();
                    }
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "SendInternal() ");
            }
        }

        //----------------------------------------------------------------------
        // Method: UpdateLowestPriority
        //----------------------------------------------------------------------
        // Notes: Sets a new lowest priority value if the value passed in is lower
        // than the current priority.
        //----------------------------------------------------------------------
        private void UpdateLowestPriority(MessagePriority messagePriority)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "UpdateLowestPriority ");
            if (tc.DebugEnabled)
            {
                string sDebugText = String.Format(
		      "UpdateLowestPriority : Params : messagePriority = {0} ({1})",
		      messagePriority, ((int)messagePriority).ToString("d"));
                Tr.Debug(tc, sDebugText);
            }

            // Keeps the smallest enum value seen so far; starting at Highest, it changes only when
            // a send uses a smaller value.
            if (messagePriority < lowestPriority_)
            {
                lowestPriority_ = messagePriority;
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "UpdateLowestPriority ");
        }
        #region IProducerSession members
        //----------------------------------------------------------------
        // Method: ProducerSessionProxy.Close
        //----------------------------------------------------------------
        // Notes: Closes this producer session.
        //----------------------------------------------------------------
        public override void Close() 
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Close() ");

            if (!IsClosed)
            {
                try 
                {
                    closeLock_.AcquireWriterLock(Timeout.Infinite);

                    IByteBuffer flatMessage = 
                        GetByteBuffer(
                        10);

                    // The request carries the connection object id and this session's proxy id.
                    flatMessage.WriteShort((short)ConnectionObjectId);
                    flatMessage.WriteShort(ProxyId);
                    flatMessage.Flip();
                    // Do this syncronously as we need to know when the server has finished as
                    // we don't want the objct to be kept around
                    ReplyData reply =
                        RequestReplyExchange(
                        flatMessage,
                        JFAPSegmentType.CloseProducerSess,
                        lowestPriority_,
                        true);

                    try
                    {
                        CheckCommandCompletionStatus(
                            reply,
                            JFAPSegmentType.CloseProducerSessReply);
                    }
                    finally
                    {
                        reply.data.Release();
                    }

                    // Closed is set and the ordering context released only after the reply passes
                    // the check; if the exchange or check throws, neither happens and the session
                    // stays open.
                    Closed = true;

                    if (oc_ != null)
                    {
                        // If this session was the context's last user, this closes the ordering
                        // context on the server.
                        oc_.DecrementUseCount();
                    }
                }
                catch (ThreadInterruptedException e)
                {
                    // An interrupt is traced and swallowed: Close returns normally, and if it came
                    // before Closed was set the session is still open.
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "Close() : Caught thread interrupted exception " + e.Message);
                }
                finally 
                {
                    // The writer lock is released on every way out of the try.
                    closeLock_.ReleaseWriterLock();
                }
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "Close() ");
        }
        #endregion
    } 
}
