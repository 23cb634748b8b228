namespace IBM.XMS.SIB.Comms.Client.ProxyQueue.Impl
{
    using System;
    using System.Diagnostics;
    using System.Collections;

    using IBM.XMS;
    using IBM.XMS.Core;
    using IBM.XMS.SIB.JFAP;
    using IBM.XMS.SIB.Comms;
    using IBM.XMS.Util;
    using IBM.XMS.SIB.Comms.Client.ProxyQueue.Queue;
    using IBM.XMS.Comms.Multicast;

    /// <summary> A group of proxy queues that share one conversation with the server.</summary>
    internal sealed class ProxyQueueConversationGroupImpl : IProxyQueueConversationGroup
    {
        private static readonly TraceComponent tc = Tr.Register(
            typeof(ProxyQueueConversationGroupImpl),
            "XmsSibComms",
            "IBM.XMS.NLS.CWSICMessages");
        private static readonly NLSHelper nls = tc.NLSHelper;

        /// <summary>
        /// Set once in the constructor and never null afterwards.
        /// </summary>
        private IConversation conversation_ = null;

        private ProxyQueueConversationGroupFactoryImpl factory_ = null;
        /// <summary>
        /// Once true it never goes back to false; the create methods that call CheckClosed then
        /// throw.
        /// </summary>
        private bool closed_ = false;

        /// <summary>
        /// The allocator is not thread safe, so NextId is called only while holding the lock on
        /// this group.
        /// </summary>
        private ShortIdAllocator idAllocator_ = new ShortIdAllocator(false); // Not multithreadsafe

        // A record of proxy queues keyed by the id
        private Hashtable idToProxyQMap_ = null;

        /// <summary> Construct a new proxy queue conversation group</summary>
        /// <param name="conversation">the conversation on which we communicate with the SIB</param>
        /// <param name="factory">the factory that created this group</param>
        public ProxyQueueConversationGroupImpl(IConversation conversation, ProxyQueueConversationGroupFactoryImpl factory)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ctor()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "ctor(): conversation = " + conversation);
                Tr.Debug(tc, "ctor(): factory = " + factory);
            }

            try
            {
                // A null factory is accepted here, but Close calls the factory, so a group built
                // without one cannot finish closing.
                if (conversation == null)
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "ctor(): conversation == null");
                    throw new ArgumentNullException("conversation");
                }

                conversation_ = conversation;
                factory_ = factory;

                // Initialise the Id to proxyQ mapping
                idToProxyQMap_ = new Hashtable();
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "ctor()");
            }
        } // ProxyQueueConversationGroupImpl

        public IBrowserProxyQueue CreateBrowserProxyQueue()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CreateBrowserProxyQueue()");

            try
            {
                lock (this)
                {
                    CheckClosed();

                    // Get an ID.
                    short id = NextId();

                    BrowserProxyQueueImpl queue = new BrowserProxyQueueImpl(this, id, conversation_);

                    // Put the new ProxyQ in the mapping
                    idToProxyQMap_[id] = queue;

                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "CreateBrowserProxyQueue(): Returning: " + queue);
                    return queue;
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "CreateBrowserProxyQueue()");
            }
        } // CreateBrowserProxyQueue

        /// <summary>
        /// Unlike the other create methods this overload does not call CheckClosed, so it still
        /// creates a queue after the group is closed.
        /// </summary>
        public IAsynchConsumerProxyQueue CreateAsynchConsumerProxyQueue(IOrderingContext oc)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CreateAsynchConsumerProxyQueue()");

            try
            {
                lock (this)
                {
                    // A null ordering context gives a non read-ahead queue; otherwise an ordered
                    // queue bound to that context.
                    short id = NextId();
                    IAsynchConsumerProxyQueue queue = null;

                    // Create the new ProxyQ
                    if (oc == null)
                    {
                        queue = new NonReadAheadSessionProxyQueueImpl(this, id, conversation_);
                    }
                    else
                    {
                        queue = new OrderedSessionProxyQueueImpl(this,
                                                                 id,
                                                                 conversation_,
                                                                 oc);
                    }

                    // Put the new ProxyQ in the mapping
                    idToProxyQMap_[id] = queue;

                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "CreateAsynchConsumerProxyQueue(): Returning: " + queue);
                    return queue;
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "CreateAsynchConsumerProxyQueue()");
            }
        } // CreateAsynchConsumerProxyQueue

        /// <summary>
        /// The caller supplies the id, so it does not come from the allocator; an existing entry
        /// with the same id is overwritten. seqNumber is not used.
        /// </summary>
        public IAsynchConsumerProxyQueue CreateAsynchConsumerProxyQueue(short id, short seqNumber, IOrderingContext oc)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CreateAsynchConsumerProxyQueue()");

            IAsynchConsumerProxyQueue queue = null;

            lock (this)
            {
                CheckClosed();

                // Create the new ProxyQ
                if (oc == null)
                {
                    queue = new NonReadAheadSessionProxyQueueImpl(this, id, conversation_);
                }
                else
                {
                    queue = new OrderedSessionProxyQueueImpl(this,
                                                             id,
                                                             conversation_,
                                                             oc);
                }

                // Put the new ProxyQ in the mapping
                idToProxyQMap_[id] = queue;
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "CreateAsynchConsumerProxyQueue()");

            return queue;
        } // CreateAsynchConsumerProxyQueue

        public IAsynchConsumerProxyQueue CreateReadAheadProxyQueue(Reliability unrecoverableReliability)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CreateReadAheadProxyQueue()");

            try
            {
                lock (this)
                {
                    CheckClosed();

                    // Get an ID.
                    short id = NextId();

                    // Create the new ProxyQ
                    IAsynchConsumerProxyQueue queue = new ReadAheadSessionProxyQueueImpl(this,
                                                                                         id,
                                                                                         conversation_,
                                                                                         unrecoverableReliability);

                    // Put the new ProxyQ in the mapping
                    idToProxyQMap_[id] = queue;

                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "CreateReadAheadProxyQueue(): Returning: " + queue);
                    return queue;
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "CreateReadAheadProxyQueue()");
            }
        } // CreateReadAheadProxyQueue

        public IAsynchConsumerProxyQueue CreateOrderedProxyQueue(IOrderingContext context)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CreateReadAheadProxyQueue()");

            // Holds the group lock across both the id allocation and the nested call; the lock is
            // re-entrant, so the inner lock does not block.
            lock (this)
            {
                short id = NextId();
                IAsynchConsumerProxyQueue proxyQueue = CreateOrderedProxyQueue(context, id, 0);

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "CreateOrderedProxyQueue()");

                return proxyQueue;
            }
        }

        /// <summary>
        /// Caller supplies the id; seqNumber is not used here.
        /// </summary>
        public IAsynchConsumerProxyQueue CreateOrderedProxyQueue(IOrderingContext context,
                                                                 short id,
                                                                 short seqNumber)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CreateOrderedProxyQueue()");

            IAsynchConsumerProxyQueue queue = null;

            lock (this)
            {
                CheckClosed();

                // Create the new ProxyQ
                queue = new OrderedSessionProxyQueueImpl(this,
                                                         id,
                                                         conversation_,
                                                         context);

                // Put the new ProxyQ in the mapping
                idToProxyQMap_[id] = queue;
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "CreateOrderedProxyQueue()");

            return queue;
        } // CreateOrderedProxyQueue

        /// <summary>
        /// The queue must be a ReadAheadSessionProxyQueueImpl whose queue is a ReadAheadQueue,
        /// otherwise the casts throw InvalidCastException.
        /// </summary>
        public IAsynchConsumerProxyQueue ConvertMulticastProxyQueue(
            IAsynchConsumerProxyQueue     queue,
            IMulticastReceiver            multicastReceiver)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ConvertMulticastProxyQueue()");

            ReadAheadSessionProxyQueueImpl proxyQueue = (ReadAheadSessionProxyQueueImpl)queue;

            IAsynchConsumerProxyQueue multicastQueue = null;

            // Locks the queue being converted; the map update below also takes the group lock.
            lock (queue)
            {
                IBM.XMS.SIB.Comms.Client.ProxyQueue.Queue.ReadAheadQueue raq = (IBM.XMS.SIB.Comms.Client.ProxyQueue.Queue.ReadAheadQueue)proxyQueue.Queue;
                // Make sure the read-ahead queue target byte size is not set for multicast queue. This is
                // because multicast messages are all processed locally, so don't count against client overheads.
                raq.TrackBytes = false;

                // Create a new multicast proxy queue based on the existing read-ahead queue.
                multicastQueue = new MulticastReadAheadProxyQueueImpl(
                    this, proxyQueue.Id, conversation_, multicastReceiver,
                    raq,
                    proxyQueue.ExceptionQueue);

                // Put the new ProxyQ in the mapping
                lock (this)
                {
                    idToProxyQMap_[queue.Id] = multicastQueue;
                }
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "ConvertMulticastProxyQueue()");

            return multicastQueue;
        } // ConvertMulticastProxyQueue

        /// <summary>
        /// Only removes the map entry; the id is released separately through NotifyClose.
        /// </summary>
        public void Bury(IProxyQueue queue)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Bury()");

            try
            {
                if (queue == null)
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "Bury(): Queue == null");

                    throw new ArgumentNullException("queue");
                }

                lock (this)
                {
                    // Ditch the mapping, no-longer needed.
                    idToProxyQMap_.Remove(queue.Id);
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Bury()");
            }
        } // Bury

        /// <summary>
        /// Only the first call collects the queues; later calls find closed_ already set and do
        /// nothing.
        /// </summary>
        public void CloseNotification()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CloseNotification()");

            try
            {
                ArrayList proxiesToClose = null;

                lock (this)
                {
                    if (!closed_)
                    {
                        closed_ = true;

                        // Close the main session - make a list of propxies that need closing first because the act of closing the main session will cause
                        // all child sessions to be removed from idToProxyQMap_

                        proxiesToClose = new ArrayList(idToProxyQMap_.Values);
                    }
                }

                if (proxiesToClose != null)
                {
                    // Sessions are closed outside the lock so that callbacks into Bury or
                    // NotifyClose, which take the lock, do not run while the list is being built.
                    foreach (IProxyQueue proxy in proxiesToClose)
                    {
                        // Consumer sessions are closed through the overload that takes true; every
                        // other session uses the plain Close.
                        if (proxy.DestinationSessionProxy is ConsumerSessionProxy)
                        {
                            ((ConsumerSessionProxy)(proxy.DestinationSessionProxy)).Close(true);                            
                        }
                        else
                        { 
                             proxy.DestinationSessionProxy.Close();                            
                        }
                    }
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "CloseNotification()");
            }
        } // CloseNotification

        public IProxyQueue Find(short proxyQueueId)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Find()");

            IProxyQueue queue = null;

            lock (this)
            {
                // Returns null when no queue has that id.
                queue = (IProxyQueue)idToProxyQMap_[proxyQueueId];
            }

            if (tc.DebugEnabled)
                Tr.Debug(tc, "Find(): Id " + proxyQueueId + " results in " + queue);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Find()");

            return queue;
        } // Find

        /// <remarks>The next round up the call chain is more Xms - all calls to this
        /// method must have the synchronization monitor for SingleConnection - this
        /// ensures all Xms calls are synchronized</remarks>
        public IConversation Conversation
        {
            get
            {
                // Throws once the group is closed, so the conversation cannot be used after
                // CloseNotification.
                CheckClosed();
                return conversation_;
            }
        }

        public IEnumerable ProxyQueues
        {
            get
            {
                // Returns the live table without locking or copying, so enumerating it while
                // queues are created or buried can fail.
                return idToProxyQMap_;
            }
        } // ProxyQueues

        /// <summary> Allows 'child' proxy queues to notify when they close,
        /// for this group to take whatever action is desirable.
        /// </summary>
        internal void NotifyClose(IProxyQueue queue)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "NotifyClose()");

            if (tc.DebugEnabled)
                Tr.Debug(tc, "NotifyClose(): queue = " + queue);

            // If the queue was created with one of the on-request create calls then we need to release the id
            try
            {
                // Ids given by the caller were never allocated, so releasing them raises
                // IdAllocatorException, which is recorded and not passed on.
                lock (this)
                {
                    idAllocator_.ReleaseId(queue.Id);
                }
            }
            catch (IdAllocatorException idae)
            {
                FFDCFilter.ProcessException(idae, "IBM.XMS.SIB.Comms.Client.ProxyQueue.Impl.ProxyQueueConversationGroupImpl.NotifyClose", "XMS_SIBCOMMS_17", this);
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "NotifyClose()");
        }

        private short NextId()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "NextId()");

            try
            {
                // We need to return an Id that has not been given out for the life of this proxyQ group
                short id;

                try
                {
                    // When every id is in use the allocator throws, and this is reported as a
                    // resource exception carrying Int16.MaxValue as the session limit.
                    id = idAllocator_.AllocateId();

                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "NextId(): Returning: " + id);
                    return id;
                }
                catch (IdAllocatorException ex)
                {
                    FFDCFilter.ProcessException(ex, "IBM.XMS.SIB.Comms.Client.ProxyQueue.Impl.ProxyQueueConversationGroupImpl.NextId", "XMS_SIBCOMMS_16", this);
                    string exceptionText = nls.FormatResString("MAX_SESSIONS_REACHED_CWSCO1019",
                                                new Object[] { Int16.MaxValue });
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "NextId(): Caught IdAllocatorException.");

                    throw new SIResourceException(exceptionText, ex);
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "NextId()");
            }
        }

        private void CheckClosed()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CheckClosed()");

            try
            {
                if (closed_)
                {
                    // Thrown for any create call made after CloseNotification has marked the group
                    // closed.
                    throw new SIIncorrectCallException(nls.FormatResString("TEMPORARY_CWSIC9999", new Object[2]));
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "CheckClosed()");
            }
        }

        public void Close()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Close");

            // Remove a ProxyQueueConversationGroup
            lock (this)
            {
                // Does nothing unless CloseNotification has already run; the group is removed from
                // the factory only after that.
                if (closed_)
                {
                    // clear all the mappings
                    idToProxyQMap_.Clear();

                    // notify the group factory that this group is closed
                    factory_.GroupCloseNotification(conversation_, this);
                }
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Close");
        } // Close
    }
}
