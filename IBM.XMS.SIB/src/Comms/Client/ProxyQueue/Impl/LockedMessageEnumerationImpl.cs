/*
 * Walks a fixed array of messages held locked for one consumer session. The owning thread moves a
 * cursor forward and deletes or unlocks the message it last got, every message before the cursor,
 * or every message after it. A slot is set to null once its message is deleted or unlocked, so the
 * cursor and both counts skip it afterwards. Only messages whose reliability is above the
 * session's unrecoverable level are locked, deleted or unlocked remotely, through the consumer
 * session when multicast is on and through the conversation helper otherwise. Most operations hold
 * a shared monitor and first check that the enumeration is still valid and used from its owning
 * thread.
 */
using System;
using System.Threading;
using IBM.XMS.Core;
using IBM.XMS.Util;
using IBM.XMS.Formats.MFP;
using IBM.XMS.SIB.JFAP;
using IBM.XMS.SIB.Comms.Client.ProxyQueue.Queue;

namespace IBM.XMS.SIB.Comms.Client.ProxyQueue.Impl
{
    /// <summary>
    /// Title: LockedMessageEnumeration - implementation
    /// 
    /// Description: LockedMessageEnumeration - implementation
    /// 
    /// </summary>
    internal sealed class LockedMessageEnumerationImpl : ILockedMessageEnumeration
    {
        static readonly TraceComponent tc =
            Tr.Register(typeof(LockedMessageEnumerationImpl),
			"XmsSibComms",
			"IBM.XMS.NLS.CWSICMessages");
		static readonly NLSHelper nls = tc.NLSHelper;

        /// <summary>
        /// Its multicast flag decides whether locks, unlocks and deletes go through this session or
        /// through the conversation helper.
        /// </summary>
        private ConsumerSessionProxy consumerSession_;
        /// <summary>
        /// Slots become null once their message is deleted or unlocked; NextLocked, DeleteCurrent,
        /// UnlockCurrent and the seen and unseen counts all treat a null slot as gone.
        /// </summary>
        private IJsMessage[] messages_;
        /// <summary>
        /// Index of the slot NextLocked reads next, so the current message sits at nextIndex_-1;
        /// zero means nothing has been returned yet.
        /// </summary>
        private int nextIndex_;
        private IConversationHelper convHelper_;
        /// <summary>
        /// Stays set once CheckValid or MarkInvalid sets it; volatile so a change made on another
        /// thread is seen by the owning thread's next check.
        /// </summary>
        private volatile bool invalid_;
        /// <summary>
        /// Only this thread passes CheckValid; a call from any other thread invalidates the
        /// enumeration for good.
        /// </summary>
        private Thread owningThread_;
        private IQueue sourceQueue_;
        /// <summary>
        /// Held by DeleteCurrent, UnlockCurrent, DeleteSeen and NextLocked while they read and
        /// change the array and cursor; the first constructor takes it from the caller, so other
        /// code locking the same object is serialised with them.
        /// </summary>
        private Object lmeOperationMonitor_;
        /// <summary>
        /// Passed to the transaction when a multicast delete joins one; the second constructor
        /// leaves it unset.
        /// </summary>
        private IProxyQueue proxyQueue_;



        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="proxyQueue"></param>
        /// <param name="queue"></param>
        /// <param name="messages"></param>
        /// <param name="owningThread"></param>
        /// <param name="lmeOperationMonitor"></param>
        public LockedMessageEnumerationImpl(
            IProxyQueue proxyQueue, 
            IQueue queue, 
            IJsMessage[] messages,
            Thread owningThread,
            Object lmeOperationMonitor)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ctor()");
            try
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "ctor(): messages = " + messages);
                    Tr.Debug(tc, "ctor(): owningThread = " + owningThread);
                }

                // verify input
                if (messages == null) {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "ctor(): messages == null");
                    throw new ArgumentNullException("messages");
                }

                // An empty array is refused as well as a null one, so an enumeration built here
                // always starts with at least one message.
                if (messages.Length <= 0) {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "ctor(): messages.Length <= 0");
                    throw new ArgumentOutOfRangeException("messages.Length");
                }

                if (owningThread == null) {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "ctor(): owningThread == null");
                    throw new ArgumentNullException("owningThread");
                }

                // The cast throws InvalidCastException if the destination session is not a
                // ConsumerSessionProxy.
                consumerSession_ = (ConsumerSessionProxy) proxyQueue.DestinationSessionProxy;
                proxyQueue_ = proxyQueue;
                convHelper_ = proxyQueue.ConversationHelper;
                sourceQueue_ = queue;
                lmeOperationMonitor_ = lmeOperationMonitor;

                messages_ = messages;
                owningThread_ = owningThread;

                // On a multicast session the recoverable messages are locked on the session here,
                // and UnlockCurrent, UnlockUnseen and the deletes later release them;
                // unrecoverable ones are never locked.
                if (consumerSession_.MulticastEnabled) {
                    for (int i=0; i<messages.Length; i++) {
                        if (IsRecoverable(messages[i])) {
                            consumerSession_.LockMessage(messages[i]);
                        }
                    }
                }
            }
            finally
            {
                if (tc.DebugEnabled)
                    Tr.Exit(tc, "ctor()");
            }
        } // constructor



        /// <summary>
        /// Takes its collaborators directly and makes a private monitor, so its operations
        /// serialise only among themselves; it runs no argument checks and locks no multicast
        /// messages up front.
        /// </summary>
        public LockedMessageEnumerationImpl(
            IConversationHelper convHelper,
            ConsumerSessionProxy session,
            IJsMessage[] messages,
            Thread owningThread)
        {
            lmeOperationMonitor_ = new Object();

            convHelper_ = convHelper;
            consumerSession_ = session;
            messages_ = messages;
            owningThread_ = owningThread;
        } // constructor



        // deletes the current message
        public void DeleteCurrent(ISITransaction transaction)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "DeleteCurrent()");
            try {
                lock (lmeOperationMonitor_) {
                    
                    CheckValid();

                    // Fails when NextLocked has returned nothing yet or the current message is
                    // already gone; e.g. after two NextLocked calls on [A,B,C] the current slot is
                    // 1, and a second DeleteCurrent there throws because slot 1 is then null.
                    if (nextIndex_ == 0 || messages_[nextIndex_-1] == null) {
                        String message = nls.FormatResString("LME_DELETE_INVALID_MSG_CWSCO1018");
                        if (tc.DebugEnabled) Tr.Debug(tc, "DeleteCurrent(): " + message);
                        throw new SINotPossibleInCurrentStateException(message);
                    }

                    IJsMessage deleteMessage = messages_[nextIndex_-1];
                    // An unrecoverable message was never locked, so it is only dropped from the
                    // array below, with no delete sent.
                    if (IsRecoverable(deleteMessage)) {
                        IJsMessage[] deleteMessages = {deleteMessage};
                        if (transaction != null)
                        {
                            // Holding the transaction's lock across the validity check and the
                            // delete means other code that locks the same transaction cannot
                            // complete it between the two.
                            lock (transaction)
                            {

                                //cannot start sending to a transaction which has already completed
                                LocalTransactionProxy local = transaction as LocalTransactionProxy;
                                // Only a LocalTransactionProxy is checked for completion; other
                                // transaction types go straight to the delete.
                                if (local != null && !local.IsValid)
                                {
                                    throw new SINotPossibleInCurrentStateException(
                                            nls.FormatResString("TRANSACTION_COMPLETE_SICO1022"));
                                }


                                DeleteMessages(deleteMessages, transaction);
                            }
                        }
                        else
                        {
                            DeleteMessages(deleteMessages, null);
                        }
                    }
                    // Cleared even when nothing was sent, so the message no longer counts as seen
                    // and cannot be deleted or unlocked twice.
                    messages_[nextIndex_ - 1] = null;
                }
            } finally {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "DeleteCurrent()");
            }
        }

        
        public void UnlockCurrent() {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "UnlockCurrent()");
            try {
                lock (lmeOperationMonitor_) {

                    CheckValid();

                    if (nextIndex_ == 0 || messages_[nextIndex_-1] == null) {
                        String message = nls.FormatResString("LME_UNLOCK_INVALID_MSG_CWSCO1017");
                        if (tc.DebugEnabled) Tr.Debug(tc, "UnlockCurrent(): " + message);
                        throw new SINotPossibleInCurrentStateException(message);
                    }

                    IJsMessage unlock = messages_[nextIndex_-1];

                    // Only recoverable messages were locked, so only they are unlocked.
                    if (IsRecoverable(unlock)) {
                        // Multicast messages were locked on the session, so the session unlocks
                        // them; otherwise the conversation helper sends a one-handle unlock set.
                        if (consumerSession_.MulticastEnabled) {
                            consumerSession_.UnlockMulticastMessage(unlock.MessageHandle);
                        } else {
                            convHelper_.UnlockSet(new SIMessageHandle[]
                                {unlock.MessageHandle});
                        }
                    }
                    messages_[nextIndex_-1] = null;
                }
            } finally {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "UnlockCurrent()");
            }
        }

    
        public void DeleteSeen(ISITransaction transaction) {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "DeleteSeen()");
            try {
                lock (lmeOperationMonitor_) {

                    CheckValid();

                    // Counts live slots before the cursor to size the batch; unrecoverable ones
                    // are skipped while filling it, hence the later Array.Resize.
                    int seenCount = SeenMessageCount;

                    if (seenCount > 0) {
                        IJsMessage[] deleteMessages = new IJsMessage[seenCount];
                        int count = 0;
                        // Slots are cleared before the batch is sent, so if the send throws those
                        // messages are already gone from the array.
                        for (int i=0; i<nextIndex_; i++) {
                            if (messages_[i] != null) {
                                if (IsRecoverable(messages_[i])) {
                                    deleteMessages[count++] = messages_[i];
                                }
                                messages_[i] = null;
                                messages_[i] = null;
                            }
                        }
                        // Example: seen [A recoverable, B unrecoverable, C recoverable] gives
                        // seenCount 3, count 2 and a batch of A and C; if none is recoverable no
                        // delete is sent at all.
                        if (count > 0) {
                            Array.Resize(ref deleteMessages, count);
                            if (transaction != null)
                            {
                                lock (transaction)
                                {

                                    //cannot start sending to a transaction which has already completed
                                    LocalTransactionProxy local = transaction as LocalTransactionProxy;
                                    if (local != null && !local.IsValid)
                                    {
                                        throw new SINotPossibleInCurrentStateException(
                                                nls.FormatResString("TRANSACTION_COMPLETE_SICO1022"));
                                    }

                                    DeleteMessages(deleteMessages, transaction);
                                }
                            }
                            else
                            {
                                DeleteMessages(deleteMessages, null);
                            }
                        }
                    }
                }
            } finally {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "DeleteSeen()");
            }
        }

        
        /// <summary>
        /// Callers pass arrays without null entries (DeleteSeen trims its batch to the filled
        /// length), and both branches below read MessageHandle on every element without
        /// checking.
        /// </summary>
        private void DeleteMessages(IJsMessage[] messagesToDelete, ISITransaction transaction) {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "DeleteMessages()");

            // Multicast deletes enlist each message with the transaction, if any, and then discard
            // every handle on the session straight away.
            if (consumerSession_.MulticastEnabled) {
                if (transaction != null) {
                    foreach (IJsMessage msg in messagesToDelete)
                    {
                        if (msg != null) {
                            ((TransactionProxy)transaction).AddMulticastMessage(msg, proxyQueue_);
                        }
                    }
                }
                for (int i=0; i<messagesToDelete.Length; i++) {
                    consumerSession_.DiscardMessage(messagesToDelete[i].MessageHandle);
                }
			}
            else
            {
                // Without a transaction the helper gets NO_TRANSACTION and Medium priority; with
                // one, the transaction's id and lowest message priority go with the delete.
                int transactionId = CommsConstants.NO_TRANSACTION;
                MessagePriority lowestPriority = MessagePriority.Medium;
                if (transaction != null)
                {
                    // The cast throws InvalidCastException for a transaction that is not a
                    // TransactionProxy.
                    TransactionProxy transactionProxy = (TransactionProxy)transaction;
                    transactionId = transactionProxy.TransactionId;
                    lowestPriority = transactionProxy.LowestMessagePriority;
                }

                SIMessageHandle[] messagesToDeleteHandles =
                    new SIMessageHandle[messagesToDelete.Length];
                for (int i = 0; i < messagesToDelete.Length; i++)
                {
                    messagesToDeleteHandles[i] = messagesToDelete[i].MessageHandle;
                }

                convHelper_.DeleteMessages(messagesToDeleteHandles, transactionId, lowestPriority);
            }
            if (tc.EntryEnabled)
                Tr.Exit(tc, "DeleteMessages()");
        }


        public int RemainingMessageCount {
            get {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "RemainingMessageCount.get()");
                try {
                    // Checking validity first means this throws rather than report a count on
                    // another thread or after the session closes.
                    CheckValid();
                    return UnSeenMessageCount;
                } finally {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "RemainingMessageCount().get()");
                }
            }
        }


        public IConsumerSession ConsumerSession {
            get {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "IConsumerSession.get()");
                try {
                    CheckValid();
                    return consumerSession_;
                } finally {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "IConsumerSession.get()");
                }
            }
        }


        //----------------------------------------------------------------------
        // SITieIterator methods
        //----------------------------------------------------------------------
        public void ResetCursor() {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ResetCursor()");
            try {
                // Rewinding lets NextLocked revisit every message still held; deleted and unlocked
                // slots stay null and are skipped.
                nextIndex_=0;
            } finally {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "ResetCursor()");
            }
        }


        public ISIBusMessage NextLocked() {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "NextLocked()");
            try {
                IJsMessage aNext = null;

                lock (lmeOperationMonitor_) {
                    CheckValid();
                    // Advances past null slots until it finds a message or reaches the end; e.g.
                    // [A,null,C] with the cursor at 1 returns C and leaves the cursor at 3. At the
                    // end it returns null and the cursor stays at Length.
                    while (nextIndex_ != messages_.Length) {
                        aNext = messages_[nextIndex_];
                        nextIndex_ ++;
                        if (aNext != null)
                            break;
                    }
                    if (tc.DebugEnabled) Tr.Debug(tc, "NextLocked(): Returning : " + aNext);
                    return aNext;
                }
            } finally {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "NextLocked()");
            }
        }


        private void CheckValid() {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CheckValid()");
            try {
                // Any failure marks the enumeration invalid, so after a session close or a
                // wrong-thread call every later check throws, even on the owning thread.
                if (invalid_ || consumerSession_.IsClosed || Thread.CurrentThread != owningThread_)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "CheckValid(): this is NOT valid.");
                    invalid_ = true;
                    throw new SISessionUnavailableException();
                }
            } finally {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "CheckValid()");
            }
        }


        internal void MarkInvalid() {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "MarkInvalid()");
            // Set without taking the monitor; the owning thread sees it at its next CheckValid.
            invalid_ = true;
            if (tc.EntryEnabled)
                Tr.Exit(tc, "MarkInvalid()");
        }


        private bool IsRecoverable(IJsMessage msg) {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "IsRecoverable()");

            bool acknowledgeable = false;
            Reliability reliability = msg.Reliability;
            if (tc.DebugEnabled)
                Tr.Debug(tc, "IsRecoverable(): Message Reliability: " + reliability);
            // Strictly greater: a message whose reliability equals the session's unrecoverable
            // level counts as unrecoverable and is never locked, unlocked or deleted remotely.
            if (reliability > consumerSession_.UnrecoverableReliability) {
                acknowledgeable = true;
            }

            if (tc.DebugEnabled)
                Tr.Debug(tc, "IsRecoverable(): Returning : " + acknowledgeable);
            if (tc.EntryEnabled)
                Tr.Exit(tc, "IsRecoverable()");

            return acknowledgeable;
        }

        //--------------------------------------
        // Private Properties
        //--------------------------------------
        
        private int SeenMessageCount {
            get {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "SeenMessageCount");

                int count=0;
                // Counts only slots before the cursor that still hold a message; e.g. [null,B,C]
                // with the cursor at 2 gives 1.
                for (int i=0; i<nextIndex_; i++) {
                    if (messages_[i] != null) count++;
                }
                
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "SeenMessageCount", "" + count);
                return count;
            }
        }


        private int UnSeenMessageCount {
            get {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "UnseenMessageCount");

                int count=0;
                // The cursor slot itself counts as unseen because NextLocked has not returned it
                // yet.
                for (int i=nextIndex_; i<messages_.Length; i++) {
                    if (messages_[i] != null) count++;
                }
                
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "UnseenMessageCount", count);
                return count;
            }
        }


        public void UnlockUnseen() {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "UnlockUnseen");

            // Sized by all unseen messages but filled only with recoverable ones, then trimmed to
            // the filled length.
            SIMessageHandle[] unlockMessages = new SIMessageHandle[UnSeenMessageCount];
            int count = 0;
            // Every unseen slot is cleared, so the remaining count is zero afterwards and
            // NextLocked returns only seen messages after a ResetCursor.
            for (int i=nextIndex_; i<messages_.Length; i++) {
                if (messages_[i] != null) {
                    if (IsRecoverable(messages_[i])) {
                        unlockMessages[count] = messages_[i].MessageHandle;
                        count++;
                    }
                    messages_[i] = null;
                }
            }
            Array.Resize(ref unlockMessages, count);

            // The unlock call is made even when the trimmed array is empty, e.g. when every unseen
            // message is unrecoverable.
            if (consumerSession_.MulticastEnabled) {
                consumerSession_.UnlockMulticastMessages(unlockMessages);
            } else {
                convHelper_.UnlockSet(unlockMessages);
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "UnlockUnseen");
        }


        public override String ToString()
        {
            String tempString = "[ ";
            int i;
            for (i=0; i<messages_.Length; i++) {
                // The asterisk marks the slot NextLocked would read next, not the current message.
                if (i == nextIndex_)
                    tempString = tempString + "* " + messages_[i];
                else
                    tempString = tempString + messages_[i];
                
                if (i == messages_.Length - 1) {
                    tempString = tempString + " ]";
                } else {
                    tempString = tempString + ", ";
                }
            }
            return "LockedMessageEnumerationImpl@" + GetHashCode() +
                "- contents: " + tempString + 
                ", invalid: " + invalid_ + 
                ", nextIndex: " + nextIndex_ + 
                ", consumerSession: " + consumerSession_ + 
                ", owningThread: " + owningThread_ + 
                ", currentThread: " + Thread.CurrentThread;
        }
		
		/// <summary>
        /// Check whether this enumeration has more available locked messages.
        /// If hasMore returns <code>false</code>, there are no more locked
        /// messages, and next will return <code>null</code>. 	
		/// </summary>
		/// <returns>true if there are remaining messages.</returns>
        public bool HasNext {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc,"HasNext");
                // Goes through RemainingMessageCount, so once the enumeration is invalid this
                // throws SISessionUnavailableException instead of returning false.
                bool result = RemainingMessageCount > 0;
                if(tc.EntryEnabled)Tr.Exit(tc,"hasNext",result);

                return result;

            }
        }


    } // class LockedMessageEnumerationImpl
} // namespace
