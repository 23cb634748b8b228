/*
 * Client-side proxy queue for a consumer session: it holds messages pushed from the server until a
 * synchronous receiver or an asynchronous callback takes them. Put keeps only messages of the
 * current batch and stores them in queue_. When the queue goes from empty to non-empty while
 * started, it either dispatches this object to AsynchConsumerManager or pulses threads waiting on
 * it; DeliverMessages then hands a batch to the callback. SetAsynchCallback switches between sync,
 * unordered async and ordered async, replacing the queue when needed. Exceptions are buffered
 * until ConsumerSession is set, then passed to every core connection listener.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Threading;
using IBM.XMS.Core;
using IBM.XMS.SIB.Comms.Client.ProxyQueue.Asynch;
using IBM.XMS.SIB.Comms.Client.ProxyQueue.Queue;
using IBM.XMS.SIB.JFAP;
using IBM.XMS.Util;

namespace IBM.XMS.SIB.Comms.Client.ProxyQueue.Impl
{
        internal abstract class AsynchConsumerProxyQueueImpl : IAsynchConsumerProxyQueue, IProxyQueue {
        private static readonly TraceComponent tc = IBM.XMS.Util.Tr.Register(typeof(AsynchConsumerProxyQueueImpl), "XmsSibComms", "IBM.XMS.NLS.CWSICMessages");
        private static readonly NLSHelper nls = tc.NLSHelper;
        /// <summary>
        /// Created in the constructor only when a conversation is given, otherwise null unless a
        /// subclass assigns it; its session id is filled in when ConsumerSession is set.
        /// </summary>
        protected internal IConversationHelper convHelper_;
        /// <summary>
        /// Message store used by Put, DeliverMessages, Closing and UnlockAll. A queue obtained for
        /// an ordering context is shared by every proxy queue using that context, which is why
        /// calls pass id_.
        /// </summary>
        protected internal IBM.XMS.SIB.Comms.Client.ProxyQueue.Queue.IQueue queue_;
        /// <summary>
        /// Null while the consumer is synchronous; whether it is set decides if new messages are
        /// dispatched to AsynchConsumerManager or wake a waiting receiver.
        /// </summary>
        protected internal AsynchConsumeMessagesCallback asynchConsumerCallback_;
        /// <summary>
        /// When true, Start, Stopped and the sync-to-async switch skip their server exchanges, and
        /// re-registration ignores the ordering context.
        /// </summary>
        protected internal bool readAhead_;
        /// <summary>
        /// Maximum number of messages DeliverMessages hands to the callback in one call; reset to 0
        /// when the callback is removed.
        /// </summary>
        protected internal int maxBatchSize_;
        protected internal ConsumerSessionProxy consumerSession_;
        protected internal short id_;
        protected internal ProxyQueueConversationGroupImpl owningGroup_;
        /// <summary>
        /// Batch number that Put accepts; UnlockAll increments it so that messages still in flight
        /// for the old batch are discarded.
        /// </summary>
        private short currentBatchNumber_;
        /// <summary>
        /// Ordering context of the current async registration, compared by reference during
        /// re-registration to decide whether the queue must be replaced.
        /// </summary>
        private IOrderingContext currentOrderContext_;
        /// <summary>
        /// Shape of the queue that SetAsynchCallback obtains on re-registration; it is switched
        /// between Asynch and Ordered when the ordering context appears or disappears.
        /// </summary>
        internal ProxyQueueType type_;
        private Thread asynchConsumerThread_;
        /// <summary>
        /// Set when the user closes or stops from inside the callback, and cleared whenever a new
        /// asynch consumer thread is assigned.
        /// </summary>
        private bool closedInsideAsynchConsumer_;
        private bool stoppedInsideAsynchConsumer_;
        protected internal bool closed_;
        protected internal bool started_;
        /// <summary>
        /// Exceptions waiting for delivery to connection listeners, guarded by its SyncRoot. They
        /// stay here until a session exists and ProcessExceptions gets through to the listeners.
        /// </summary>
        protected internal System.Collections.ArrayList exceptionQueue_ = new System.Collections.ArrayList();

        static AsynchConsumerProxyQueueImpl()
        {
            if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "@(#)clients/dotnetclient/src/code/Sib/Comms/Impl/Client/ProxyQueue.Impl/AsynchConsumerProxyQueueImpl.cs, netClient, nn200, nn200-L140304 1.14.1.1");
        }

        private bool flushRHRecvWithWait_ = CATConfig.GetFlushReceiveWait(false);

        protected internal AsynchConsumerProxyQueueImpl(ProxyQueueConversationGroupImpl group, short id, IConversation conversation)
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "<init>");
            this.owningGroup_ = group;
            if (conversation != null)
            {
                this.convHelper_ = new ConversationHelperImpl(conversation, id);
            }
            this.id_ = id;

            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "<init>");
        }

        public virtual short Id
        {
            get
            {
                return this.id_;
            }
        }

        public virtual ConsumerSessionProxy ConsumerSession
        {
            // One-shot: a second assignment or a null value is recorded through FFDC and raised as
            // SIErrorException. On success the session's proxy id becomes the helper's session id,
            // and exceptions that arrived before any session existed are delivered now.
            set
            {
                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "setConsumerSession", new object[] { value });

                if (this.consumerSession_ != null)
                {
                    SIErrorException sie = new SIErrorException(nls.FormatResString("RESET_OF_CONSUMER_SESSION_SICO1055", new object[2]));
                    IBM.XMS.Util.FFDCFilter.ProcessException(sie, "IBM.XMS.SIB.Comms.Client.ProxyQueue.Impl.AsynchConsumerProxyQueueImpl.ConsumerSession", "XMS_SIBCOMMS_30", this);
                    throw sie;
                }

                if (value == null)
                {
                    SIErrorException sie = new SIErrorException(nls.FormatResString("NULL_CONSUMER_SESSION_SICO1056", new object[2]));
                    IBM.XMS.Util.FFDCFilter.ProcessException(sie, "IBM.XMS.SIB.Comms.Client.ProxyQueue.Impl.AsynchConsumerProxyQueueImpl.ConsumerSession", "XMS_SIBCOMMS_31", this);
                    throw sie;
                }

                this.consumerSession_ = value;
                this.convHelper_.SessionId = value.ProxyId;

                if (this.exceptionQueue_.Count > 0)
                {
                    this.ProcessExceptions();
                }

                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "setConsumerSession");
            }
        }

        public virtual short CurrentMessageBatchSequenceNumber
        {
            get
            {
                return 0;
            }
        }

        public virtual int BatchSize
        {
            get
            {
                return maxBatchSize_;
            }
        }

        public virtual AsynchConsumeMessagesCallback AsynchConsumerCallback
        {
            get
            {
                return asynchConsumerCallback_;
            }
        }

        /// <summary>
        /// Assigning a thread clears both inside-callback flags, so a stop or close recorded during
        /// an earlier callback run does not carry over.
        /// </summary>
        public virtual Thread AsynchConsumerThread
        {
            get
            {
                return this.asynchConsumerThread_;
            }
            set
            {
                this.closedInsideAsynchConsumer_ = false;
                this.stoppedInsideAsynchConsumer_ = false;
                this.asynchConsumerThread_ = value;
            }
        }

        public virtual DestinationSessionProxy DestinationSessionProxy
        {
            get
            {
                return this.consumerSession_;
            }
        }

        public virtual IConversationHelper ConversationHelper
        {
            get
            {
                return this.convHelper_;
            }
        }

        /// <summary>
        /// Reads the session's monitor, so ConsumerSession must have been set first.
        /// </summary>
        public virtual object LMEOperationMonitor
        {
            get
            {
                return consumerSession_.LMEMonitor;
            }
        }

        /// <summary>
        /// This base implementation always throws; receiving is left to types that override it.
        /// </summary>
        public virtual IBM.XMS.Formats.MFP.IJsMessage ReceiveNoWait(ISITransaction transaction)
        {
            throw new SIErrorException();
        }

        public virtual IBM.XMS.Formats.MFP.IJsMessage ReceiveWithWait(long timeout, ISITransaction transaction)
        {
            lock (this)
            {
                throw new SIErrorException();
            }
        }

        /// <summary>
        /// Messages whose batch number differs from currentBatchNumber_ are dropped. For example,
        /// after UnlockAll moves the number from 4 to 5, a late message tagged 4 is ignored while
        /// one tagged 5 is queued. The method locks this and then queue_, the same order Closing
        /// uses.
        /// </summary>
        public virtual void Put(IByteBuffer msgBuffer, short msgBatch, bool lastInBatch)
        {
            lock (this)
            {
                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "Put", new object[] { msgBuffer, "" + msgBatch, "" + lastInBatch });

                if (msgBatch == currentBatchNumber_)
                {
                    lock (this.queue_)
                    {
                        bool qWasEmpty = queue_.IsEmpty(id_);

                        queue_.Put(new IBM.XMS.SIB.Comms.Client.ProxyQueue.Queue.QueueData(this, lastInBatch, msgBuffer), msgBatch);

                        // Only the empty-to-non-empty transition signals anyone; later messages
                        // join work that is already scheduled or awaited. Nothing is signalled
                        // while stopped, and Start re-checks the queue when delivery resumes.
                        if (qWasEmpty && !queue_.IsEmpty(id_))
                        {
                            if (started_)
                            {
                                if (asynchConsumerCallback_ != null)
                                {
                                    AsynchConsumerManager.Instance.Dispatch(this);
                                }
                                else
                                {
                                    // PulseAll needs the monitor on this, which Put already holds.
                                    System.Threading.Monitor.PulseAll(this);
                                }
                            }
                        }
                    }
                }
                else // received data from wrong batch, discard and keep going
                {
                    if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "Received data for msgbatch: " + msgBatch + " when we are expecting " + currentBatchNumber_);
                }
                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "Put");
            }
        }

        /// <summary>
        /// Can be called before a session exists; the exception is kept, and ProcessExceptions
        /// forwards it once ConsumerSession is set.
        /// </summary>
        public virtual void DeliverException(Exception exception)
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "DeliverException");

            lock(exceptionQueue_.SyncRoot)
            {
                this.exceptionQueue_.Add(exception);
            }

            this.ProcessExceptions();

            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "DeliverException");
        }

        /// <summary>
        /// Sends every buffered exception to every listener of the core connection reached through
        /// the owning group's conversation attachment. With 2 listeners and 3 exceptions that makes
        /// 6 calls, grouped listener by listener, after which the buffer is emptied. Without a
        /// session nothing is sent and the buffer is kept.
        /// </summary>
        private void ProcessExceptions()
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "ProcessExceptions");

            if (this.consumerSession_ == null)
            {
                if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "Null consumer session - not processing");
            }
            else
            {
                // An SIException anywhere in this block is recorded through FFDC and trace and is
                // not rethrown. Clear is then skipped, so the exceptions stay buffered for a later
                // call.
                try
                {
                    ClientConversationState convState = (ClientConversationState) owningGroup_.Conversation.Attachment;

                    ISICoreConnection coreConnection = convState.ISICoreConnection;

                    ISICoreConnectionListener[] cCListeners = coreConnection.ConnectionListeners;

                    lock(this.exceptionQueue_.SyncRoot)
                    {
                        if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "Core connection has " + cCListeners.Length + " listeners");
                        if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "Queue has " + this.exceptionQueue_.Count + " exception(s) on it");

                        for (int i = 0; i < cCListeners.Length; i++)
                        {
                            for (int j = 0; j < this.exceptionQueue_.Count; j++)
                            {
                                Exception ex = (Exception)this.exceptionQueue_[j];

                                cCListeners[i].AsynchronousException(this.consumerSession_, ex);
                            }
                        }
                        this.exceptionQueue_.Clear();
                    }
                }
                catch (SIException ex)
                {
                    IBM.XMS.Util.FFDCFilter.ProcessException(ex, "IBM.XMS.SIB.Comms.Client.ProxyQueue.Impl.AsynchConsumerProxyQueueImpl.ConsumerSession", "XMS_SIBCOMMS_3", this);
                    if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "Failed to get the conversation from the proxy queue", ex);
                }
            }

            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "ProcessExceptions");
        }

        public virtual void CloseInsideAsynchConsumerNotification()
        {
            this.closedInsideAsynchConsumer_ = true;
        }

        /// <summary>
        /// Once the user has closed inside the callback, stopping or starting inside it is rejected
        /// with SISessionUnavailableException.
        /// </summary>
        public virtual void StopInsideAsynchConsumerNotification()
        {
            if (this.closedInsideAsynchConsumer_)
            {
                throw new SISessionUnavailableException("");
            }
            this.stoppedInsideAsynchConsumer_ = true;
        }

        /// <summary>
        /// Clears a stop recorded earlier in the same callback run; it is rejected after a close,
        /// as a stop is.
        /// </summary>
        public virtual void StartInsideAsynchConsumerNotification()
        {
            if (this.closedInsideAsynchConsumer_)
            {
                throw new SISessionUnavailableException("");
            }
            this.stoppedInsideAsynchConsumer_ = false;
        }

        public virtual bool DidUserStopInsideAsynchCallback
        {
            get
            {
                return this.stoppedInsideAsynchConsumer_;
            }
        }

        public virtual bool DidUserCloseInsideAsynchCallback
        {
            get
            {
                return this.closedInsideAsynchConsumer_;
            }
        }

        /// <summary>
        /// First phase of close: it halts delivery, marks the queue closed and discards this id's
        /// buffered messages. It then pulses one thread waiting on this object so that a blocked
        /// sync receiver can see the close.
        /// </summary>
        public virtual void Closing()
        {
            lock (this)
            {
                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "closing");

                started_ = false;

                closed_ = true;

                lock (queue_)
                {
                    queue_.Purge(id_);
                }
                Monitor.Pulse(this);

                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "closing");
            }
        }

        /// <summary>
        /// Second phase of close: the helper tells the server that the session is closed.
        /// </summary>
        public virtual void Closed()
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "Closed");

            this.convHelper_.CloseSession();

            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "Closed");
        }

        /// <summary>
        /// Sync: one waiter is pulsed. Async with messages queued: a delivery is dispatched. Async
        /// with nothing queued and no read-ahead: the server is asked to start sending.
        /// </summary>
        public virtual void Start()
        {
            lock (this)
            {
                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "Start");

                this.started_ = true;
                // if we're sync
                if (asynchConsumerCallback_ == null)
                {
                    // sync case, notify users of the sync consumer that they should now 
                    // continue
                    Monitor.Pulse(this);
                }

                // we're async now
                else if (!queue_.IsEmpty(id_))
                {
                    AsynchConsumerManager.Instance.Dispatch(this);
                }
                else
                {
                    if (!readAhead_)
                    {
                        convHelper_.SendStart();
                    }
                }

                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "Start");
            }
        }

        /// <summary>
        /// Only halts local delivery under the lock; the server is told in Stopped, which does not
        /// take the lock on this.
        /// </summary>
        public virtual void Stopping()
        {
            lock (this)
            {
                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "Stopping");
                started_ = false;

                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "Stopping");
            }
        }

        /// <summary>
        /// Second phase of stop: without read-ahead a stop is exchanged with the server; with
        /// read-ahead no server call is made.
        /// </summary>
        public virtual void Stopped()
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "Stopped");

            if (!readAhead_)
            {
                convHelper_.ExchangeStop();
            }

            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "Stopped");
        }

        /// <summary>
        /// The maxBatchSize_ parameter hides the field, so this.maxBatchSize_ is the field and the
        /// bare name is the new value. A null callback removes the registration, an existing
        /// callback means re-registration, and otherwise the consumer moves from sync to async.
        /// </summary>
        public virtual void SetAsynchCallback(IBM.XMS.Core.AsynchConsumeMessagesCallback callback, int maxActiveMessages, long messageLockExpiry, int maxBatchSize_, IOrderingContext orderContext)
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "SetAsynchCallback", new object[] { callback, "" + maxActiveMessages, "" + messageLockExpiry, "" + maxBatchSize_, orderContext });

            if (callback == null)
            {
                // Remove the asynch consumer

                // This may fail.
                convHelper_.UnsetAsynchConsumer();

                // additional reset
                currentOrderContext_ = null;

                asynchConsumerCallback_ = null;
                this.maxBatchSize_ = 0;
            }
            else if (asynchConsumerCallback_ != null)
            { // already asynch - reregistration 
                if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "Performing a re-reg");
                // Read-ahead consumers do not use an ordering context, so re-registration treats
                // the new one as absent.
                if (readAhead_)
                {
                    orderContext = null;
                }

                bool convHasChanged = false;

                // Contexts are compared by reference. From context A to context B is a change with
                // type_ unchanged. From A to A with batch size 10 to 10 is no change: only the
                // callback reference is replaced, and the server is not contacted.
                if (currentOrderContext_ != null && orderContext == null)
                {
                    convHasChanged = true;
                    // if the existing asynch consumer was asynch ordered, and what is 
                    // being passed as a new context is null, it is a move to non-ordered 
                    // onwards, so set the asynch ordered type to Asynch
                    type_ = ProxyQueueType.Asynch;
                }
                else if (currentOrderContext_ == null && orderContext != null)
                {
                    convHasChanged = true;
                    // if the existing asynch consumer was asynch non-ordered, and what 
                    // is being passed as a new context is an OC, it is a move to ordered 
                    // onwards, so set the asynch ordered type to Ordered
                    type_ = ProxyQueueType.Ordered;
                }
                else if (currentOrderContext_ != orderContext || this.maxBatchSize_ != maxBatchSize_)
                {
                    convHasChanged = true;
                }

                // need to create a new queue, and then register with that - need to 
                // unlock existing messages before trashing the existing queue
                if (convHasChanged)
                {
                    // UnlockAll raises the batch number and purges before the server unlock, so
                    // messages buffered or in flight for the old registration are dropped. A
                    // failed unlock cannot be carried past and is raised as SIErrorException.
                    try
                    {
                        // need to unlock any messages before we change the queue object
                        UnlockAll();
                    }
                    catch (SIResourceException rex)
                    {
                        // we have to succeed in unlocking the messages on the old queue
                        throw new SIErrorException(rex);
                    }

                    // un-register the existing asynch consumer
                    convHelper_.UnsetAsynchConsumer();

                    // The new queue follows type_, which the checks above may have just switched.
                    // For Ordered, ObtainQueue returns the queue shared through the ordering
                    // context.
                    queue_ = ObtainQueue(type_, orderContext, Reliability.NONE);

                    convHelper_.SetAsynchConsumer(callback, maxActiveMessages, messageLockExpiry, maxBatchSize_, orderContext);
                }

                currentOrderContext_ = orderContext;
                asynchConsumerCallback_ = callback;
                this.maxBatchSize_ = maxBatchSize_;

            }
            else
            { // was sync, now asynch
                // Local state is set before the server exchange, so if the helper's
                // SetAsynchCallback throws, this proxy queue already treats itself as async.
                asynchConsumerCallback_ = callback;
                currentOrderContext_ = orderContext;
                this.maxBatchSize_ = maxBatchSize_;

                // if not read ahead, tell the server about the asynch consumer
                if (!readAhead_)
                {
                    if (callback == null)
                    {
                        convHelper_.UnsetAsynchConsumer();
                    }
                    else
                    {
                        convHelper_.SetAsynchConsumer(callback, maxActiveMessages, messageLockExpiry, maxBatchSize_, orderContext);
                    }
                }
            }

            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "SetAsynchCallback");
        }

        /// <summary>
        /// ReadAhead gets a new ReadAheadQueue bound to this id and helper, and Asynch gets a new
        /// unordered AsynchConsumerQueue. Any other type needs oc to be an OrderingContextProxy:
        /// its associated queue is reused, or on first use an ordered AsynchConsumerQueue is
        /// created and attached to it.
        /// </summary>
        protected internal virtual IBM.XMS.SIB.Comms.Client.ProxyQueue.Queue.IQueue ObtainQueue(ProxyQueueType type, IOrderingContext oc, Reliability unrecoverableReliability)
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "ObtainQueue", new object[] { type, oc });

            IBM.XMS.SIB.Comms.Client.ProxyQueue.Queue.IQueue retVal = null;
            
            if (type == ProxyQueueType.ReadAhead)
            {
                retVal = new ReadAheadQueue(id_, convHelper_, unrecoverableReliability);
            }
            else if (type == ProxyQueueType.Asynch)
            {
                // if not read ahead, not ordered - Flush Rh or asynch consumer
                retVal = new AsynchConsumerQueue(false);
            }
            else
            {
                // get the queue associated with the ordering context if not already defined
                lock (oc)
                {
                    OrderingContextProxy orderContextProxy = (OrderingContextProxy)oc;
                    retVal = orderContextProxy.AssociatedQueue;
                    // Checked and created under the lock on oc, so two consumers sharing one
                    // context end up with the same queue.
                    if (retVal == null)
                    {
                        retVal = new AsynchConsumerQueue(true);
                        orderContextProxy.AssociateWithQueue(retVal);
                    }
                }
            }

            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "ObtainQueue", retVal);

            return retVal;
        }

        /// <summary>
        /// Takes the session's asynch lock and then the queue's concurrent-access lock. It
        /// re-checks started_ and emptiness because a stop, close or unlock can happen between a
        /// dispatch and this call; at most maxBatchSize_ messages go to the callback.
        /// </summary>
        public virtual void DeliverMessages()
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "DeliverMessages");

            lock (this.consumerSession_.AsynchLock)
            {
                lock (this.queue_.ConcurrentAccessLock)
                {
                    if (started_ && !queue_.IsEmpty(id_))
                    {
                        queue_.DeliverBatch(maxBatchSize_, id_, convHelper_);
                    }
                }
            }

            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "DeliverMessages");
        }

        /// <summary>
        /// The batch number is incremented before purging, so Put discards any old-batch message
        /// arriving afterwards; the helper then unlocks all messages on the server side.
        /// </summary>
        public virtual void UnlockAll()
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "UnlockAll");

            currentBatchNumber_++;
            queue_.Purge(id_);
            convHelper_.UnlockAll();

            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "UnlockAll");
        }

        /// <summary>
        /// Re-triggers delivery when messages are already queued and the consumer is started: async
        /// dispatches, sync pulses all waiters under the lock that PulseAll requires. Unlike Put,
        /// it reads this state without holding the lock on this.
        /// </summary>
        public virtual void Nudge()
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "Nudge");

            if (!queue_.IsEmpty(id_) && started_ )
            {
                if (asynchConsumerCallback_ != null)
                {
                    // schedule a delivery
                    AsynchConsumerManager.Instance.Dispatch(this);
                }
                else
                {
                    // synch consumer; wake up waiting thread 
                    lock (this)
                    {
                        Monitor.PulseAll(this);
                    }
                }
            }

            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "Nudge");
        }

    }
}
