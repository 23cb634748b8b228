using System;
using System.Collections;
using IBM.XMS.Formats.MFP;
using IBM.XMS.SIB.Comms;
using IBM.XMS.SIB.Comms.Client.ProxyQueue;
using IBM.XMS.SIB.Comms.Client.ProxyQueue.Impl;
using IBM.XMS.SIB.Comms.Client.ProxyQueue.Queue;
using IBM.XMS.SIB.JFAP;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.SIB.Comms.Client
{
	//==========================================================================
	/// <summary>
	/// Internal implementation of a Transaction enlistment.
	/// </summary>
    //==========================================================================
    internal class TransactionProxy : Proxy
    {
        private static readonly TraceComponent tc =
          Tr.Register(typeof(TransactionProxy),
                      "XmsSibComms",
                      "IBM.XMS.NLS.CWSICMessages");


        /// <summary>
        /// Assigned once in the constructor from the link-level state, so every proxy created on
        /// the same link gets its own number; it is written after the connection object id in every
        /// commit and rollback request.
        /// </summary>
        private int localTransactionId_;
        // The current over-arching priority of messages associated with this transaction.
        protected MessagePriority lowestPriority_ = MessagePriority.Highest;
        // Set while there is multicast work in the list.
        private bool hasMulticastWork_;
        /// <summary>
        /// Every access to this list (adds, commit, rollback) is done while locked on the list
        /// itself, so it is also the lock object for multicast work.
        /// </summary>
        private ArrayList multicastMessages_ = 
            new ArrayList();

        //----------------------------------------------------------------------
        /// <summary>
        /// Constructs an instance of this object and (by side effect)
        /// acquires and assigns many of the other protected members that are
        /// unique to this conversation and connection.
        /// </summary>
        /// <param name="conversation">
        /// the Conversation to assign to the protected Conversation property
        /// by side effect in the base class constructor.
        /// </param>
        /// <param name="connectionProxy">
        /// the ConnectionProxy to assign to the protected Parent property
        /// by side effect in the base class constructor.
        /// </param>
        //----------------------------------------------------------------------
        public TransactionProxy(IConversation conversation, 
            ConnectionProxy connectionProxy) : 
            base(conversation, connectionProxy)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ctor() ");
            if (tc.DebugEnabled)
                Tr.Debug(tc, "ctor(): Params: " +
                         "conversation = " + conversation + ", " +
                         "connectionProxy = " + connectionProxy);

            // The link level attachment is untyped, so it has to be cast.
            ClientLinkLevelState linkState =
                (ClientLinkLevelState)conversation.LinkLevelAttachment;

            // The id is taken during construction and never changes, so a transaction proxy can
            // only ever describe one server-side transaction number.
            localTransactionId_ = linkState.NextTransactionId();
            
            if (tc.EntryEnabled) Tr.Exit(tc, "ctor()");
        }

        //----------------------------------------------------------------------
        // Property access methods.
        //----------------------------------------------------------------------

        // TransactionID has no set accessor because it is only set during
        // object construction; it is read-only thereafter.
        public int TransactionId { get { return localTransactionId_; } }

        //----------------------------------------------------------------------
        /// <summary>
        /// The current over-arching priority of messages associated with
        /// this transaction.
        /// </summary>
        //----------------------------------------------------------------------
        public MessagePriority LowestMessagePriority 
        { 
            get 
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "LowestMessagePriority.get_()");
                if (tc.DebugEnabled) Tr.Debug(tc, "LowestMessagePriority.get_(): " +
                    "Returns " + lowestPriority_);
                if (tc.EntryEnabled) Tr.Exit(tc, "LowestMessagePriority.get_()");
                return lowestPriority_;
            }
        }

        //----------------------------------------------------------------------
        /// <summary>
        /// Sets a new lowest priority value if the value passed in is lower
        /// than the current priority.
        /// </summary>
        /// <param name="messagePriority">
        /// the message priority to assess to determine a new lowest priority.
        /// </param>
        //----------------------------------------------------------------------
        public void UpdateLowestMessagePriority(MessagePriority messagePriority)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "UpdateLowestPriority ");
            if (tc.DebugEnabled)
            {
                string sDebugText = String.Format(
		      "UpdateLowestPriority : Params : messagePriority = {0} ({1})",
		      messagePriority, ((int)messagePriority).ToString("d"));
                Tr.Debug(tc, sDebugText);
            }

            // Lower enum values are treated as lower priority here, so the value only ever moves
            // down. For example, after updates of High then Low, Low is kept, and a later High
            // leaves it at Low.
            if (messagePriority < lowestPriority_)
            {
                lowestPriority_ = messagePriority;
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "UpdateLowestPriority ");
        }

        //----------------------------------------------------------------------
        /// <summary>
        /// Add a received message to the list of messages to be rolled back
        /// to the queue upon transaction rollback.
        /// </summary>
        /// <param name="message">The message to add.</param>
        /// <param name="proxyQueue">The proxy queue on we received the
        /// message on.</param>
        //----------------------------------------------------------------------
        internal void AddMulticastMessage(IJsMessage message, 
            IProxyQueue proxyQueue)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "AddMulticastMessage()");
            }

            try
            {
                lock (multicastMessages_)
                {
                    // message.Received is what may raise MessageCopyFailedException; nothing is
                    // added to the list when it fails, and the flag is only set once the copy is
                    // listed.
                    multicastMessages_.Add(new MulticastMessage(
                        message.Received,
                        proxyQueue));
                    hasMulticastWork_ = true;
                }
            }
            catch (MessageCopyFailedException copyFailed)
            {
                FFDCFilter.ProcessException(
                    copyFailed,
                    "IBM.XMS.SIB.Comms.Client.TransactionProxy.AddMulticastMessage",
                    "XMS_SIBCOMMS_21",
                    this);

                // The copy failure is recorded and then rethrown as a store exception so callers
                // see one failure type for this path.
                throw new SIStoreException(copyFailed);
            }
            finally
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "AddMulticastMessage()");
                }
            }
        }

        //----------------------------------------------------------------------
        /// <summary>
        /// Commits the transaction.
        /// </summary>
        //----------------------------------------------------------------------
        protected void CommitMulticastMessages()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "CommitMulticastMessage()");
            }

            // Commit only drops the saved copies; nothing is sent back to any queue, because the
            // server side is committed separately by the caller.
            if (hasMulticastWork_)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "Committing " + 
                        multicastMessages_.Count + " message(s)");
                }

                lock (multicastMessages_)
                {
                    multicastMessages_.Clear();
                    // The flag is cleared inside the same lock as the list, so a concurrent add
                    // cannot be left with the flag false while its message is still listed.
                    hasMulticastWork_ = false;
                }
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "CommitMulticastMessage()");
            }
        }

        //----------------------------------------------------------------------
        /// <summary>
        /// Rolls back the transaction.
        /// </summary>
        //----------------------------------------------------------------------
        protected void RollbackMulticastMessages()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "RollbackMulticastMessages()");
            }

            try
            {
                // With no multicast work the method returns at once, which also keeps the list
                // indexing below from running on an empty list.
                if (hasMulticastWork_)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "RollbackMulticast(): There are " +
                            multicastMessages_.Count + " message(s) to " +
                            "rollback.");
                    }

                    // Each pass of the outer loop drains every message that belongs to one queue,
                    // and the loop stops once the list is empty. For example, messages received on
                    // queues A, B, A take two passes: first B, then both A messages.
                    bool rollbackMore = true;
		    int redeliveredCounts = 0;

                    // Note that we need to lock on multicastMessages_ ...
                    lock (multicastMessages_)
                    {
                        try
                        {
                            // Iterate until all messages in multicastMessages_
                            // have been rolled back.
                            while (rollbackMore)
                            {
                                // Reset redelivery count.
                                redeliveredCounts = 0;
                                
                                // Get the queue on which the very last message was received.
                                // Because messages are always added to the END of the list, we know
                                // that the queue we find here is the queue we need to rollback to.
                                // However, there may be messages after this that need to be rolled back
                                // on different queues, so we need the while loop.
                                int lastIndex = multicastMessages_.Count - 1;
                                MulticastMessage multiMessage =
                                    (MulticastMessage)multicastMessages_[lastIndex];
                                // The cast assumes every entry was received on a multicast
                                // read-ahead proxy queue; any other proxy queue type will throw
                                // here.
                                MulticastReadAheadProxyQueueImpl mrpq =
                                    multiMessage.ProxyQueue;
                                ReadAheadQueue queue =
                                    (ReadAheadQueue)mrpq.Queue;

                                if (tc.DebugEnabled)
                                {
                                    Tr.Debug(
                                        tc,
                                        "RollbackMulticastMessages(): " +
                                        "Rolling back message(s) to " +
                                        queue);
                                }
                            
                                // ... now lock on the Queue itself.
                                lock (queue)
                                {
                                    // Ok, we can start the rollback, so roll back all the messages
                                    // we can to the queue. We start at the END of the collection because
                                    // this is the correct chronological order to support FIFO ordering. We must
                                    // roll back ALL the messages possible to the queue BEFORE making it available
                                    // to the consuming application so that the consuming application can get
                                    // them in the correct order!
                                    for (int i = lastIndex; i >= 0; i--)
                                    {
                                        multiMessage =
                                            (MulticastMessage)multicastMessages_[i];

                                        if (multiMessage.ProxyQueue.Queue == queue)
                                        {
                                            // Increment redelivery count on message.
                                            multiMessage.Message.RedeliveredCount =
                                                multiMessage.Message.RedeliveredCount + 1;

                                            // Recreate a ByteBuffer from the message (note that this will
                                            // be a copy of the one stored in multicastMessages_, which is ok
                                            // as this one will be destroyed upon usage in the queue).
                                            IByteBuffer buffer =
                                                ((ConsumerSessionProxy)mrpq.DestinationSessionProxy).GetMessageBufferFromMessage(
                                                multiMessage.Message);

                                            // Add to the front ...
                                            queue.PutToFront(
                                                new QueueData(
                                                multiMessage.ProxyQueue,
                                                false,
                                                buffer),
                                                0);

                                            // ... and ensure that we nudge later.
                                            redeliveredCounts++;

                                            // Remove from multicastMessages_ because the message is now back
                                            // in the queue.
                                            multicastMessages_.RemoveAt(
                                                i);
                                        }
                                    }

                                    // Nudge the queue that has had work put back onto it. We nudge the proxy
                                    // queue that the async message consumption mechanism uses.
                                    mrpq.Nudge();
                                }

                                if (tc.DebugEnabled)
                                {
                                    Tr.Debug(tc, "RollbackMulticastMessages(): Rolled back " + 
                                        redeliveredCounts + " message(s).");
                                }

					if (multicastMessages_.Count <= 0)
				{
				    rollbackMore = false;
				}
                            } // Do we have more messages (because that queue had more than one transaction
                        } // on it).
                        catch (MessageEncodeFailedException copyFailed)
                        {
                            FFDCFilter.ProcessException(
                                copyFailed,
                                "IBM.XMS.SIB.Comms.Client.TransactionProxy.RollbackMulticastMessage",
                                "XMS_SIBCOMMS_22",
                                this);
                            // A failure to re-encode a message ends the rollback; it is reported
                            // as a lost connection, and any messages not yet put back are
                            // discarded by the finally below.
                            throw new SIConnectionLostException(copyFailed);
                        }
                        finally 
                        {
                            // Clean up final count.
                            multicastMessages_.Clear();
                            hasMulticastWork_ = false;
                        }
                    } // End of lock on multicastMessages_.
                } // End of if(there was multicast work to do)
            }
            finally 
            {
                if (tc.EntryEnabled)
                {
                    Tr.Exit(tc, "RollbackMulticastMessages()");
                }    
            }
        }
    }
}
