/*
 * Client-side buffer for a browser session. Put stores each message pushed from the server in a
 * ReadAheadQueue keyed by this proxy queue's id, and Next takes the next one, asking the server to
 * flush once when the buffer is empty. Reset discards the buffer and restarts the browse on the
 * server. Close closes the session, discards the buffer and removes this object from its owning
 * group. Next, Reset and Close serialize on lock_, which Put does not take; the IBrowserSession
 * setter supplies the session id the helper uses.
 */
using System;
using IBM.XMS.Core;
using IBM.XMS.Formats.MFP;
using IBM.XMS.SIB.Comms.Client.ProxyQueue.Queue;
using IBM.XMS.SIB.JFAP;
using IBM.XMS.Util;

namespace IBM.XMS.SIB.Comms.Client.ProxyQueue.Impl
{

        internal sealed class BrowserProxyQueueImpl : IBrowserProxyQueue, IProxyQueue
    {
        private static readonly TraceComponent tc = IBM.XMS.Util.Tr.Register(typeof(BrowserProxyQueueImpl), "XmsSibComms", "IBM.XMS.NLS.CWSICMessages");

	/// <summary>
	/// Serializes Next, Reset and Close.
	/// </summary>
	private readonly object lock_ = new object();

	private short proxyQueueId_;
	private IConversationHelper convHelper_;
	private ReadAheadQueue queue_;
	private BrowserSessionProxy browserSession_;
	private ProxyQueueConversationGroupImpl owningGroup_;
	/// <summary>
	/// Volatile so that Close can test it without the lock before the locked re-check.
	/// </summary>
	private volatile bool closed_;
 
        /// <summary>
        /// The helper is created with 0 as its id rather than the proxy queue id; the session id
        /// arrives later through IBrowserSession.
        /// </summary>
        internal BrowserProxyQueueImpl(ProxyQueueConversationGroupImpl group, short id, IConversation conversation)
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "ctor()");

            if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "ctor(): group = " + group);
            if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "ctor(): id = " + id);
            if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "ctor(): conversation = " + conversation);

            owningGroup_ = group;
            convHelper_ = new ConversationHelperImpl(conversation, 0);
            proxyQueueId_ = id;
            // the queue
            queue_ = new ReadAheadQueue(id, convHelper_);

            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "ctor()");
        }

        /// <summary>
        /// Takes a prepared helper instead of building one from a conversation.
        /// </summary>
        public BrowserProxyQueueImpl(ProxyQueueConversationGroupImpl group, short id, IConversationHelper convHelper)
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "ctor()");

            if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "ctor(): Test form of constructor invoked.");
            if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "ctor(): Params: group = " + group + ", id = " + id + "convHelper = " + convHelper);

            owningGroup_ = group;
            proxyQueueId_ = id;
            convHelper_ = convHelper;
            // the queue
            queue_ = new ReadAheadQueue(id, convHelper_);

            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "ctor()");
        }

        /// <summary>
        /// Returns the next buffered message. When none is buffered it calls FlushConsumer on the
        /// helper and tries once more, returning null if the buffer is still empty.
        /// </summary>
        public IJsMessage Next()
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "Next()");

            IJsMessage result = null;

            lock (lock_)
            {
                result = queue_.Get(proxyQueueId_);

                if (result == null)
                {
                    convHelper_.FlushConsumer();

                    result = queue_.Get(proxyQueueId_);
                }
            } //lock(...)

            if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "Next(): result = " + result);
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "Next()");

            return result;
        }

	/// <summary>
	/// One-shot: throws InvalidOperationException if a session is already set and
	/// ArgumentNullException for null. Otherwise the session's proxy id becomes the helper's
	/// session id.
	/// </summary>
	public BrowserSessionProxy IBrowserSession 
        {
            set
            {
                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "IBrowserSession.set()");
				
                if (browserSession_ != null)
                {
                    if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "IBrowserSession.set(): browserSession_ already set!");

                    throw new InvalidOperationException("browserSession_ != null");
                }

                if (value == null)
                {
                    if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "IBrowserSession.set(): value == null.");
					
                    throw new ArgumentNullException("value");
                }

                browserSession_ = value; 
                convHelper_.SessionId = browserSession_.ProxyId;

                if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "IBrowserSession.set()");
            }
	}       

        public void Reset()
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "Reset()");

            // The local buffer is purged before the server is told to restart the browse. Messages
            // from the old cursor that arrive in between are not separated by batch number here.
            lock (lock_)
            {
                queue_.Purge(proxyQueueId_);
                convHelper_.ExchangeResetBrowse();
            }

            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "Reset()");
        }

        /// <summary>
        /// Once closed_ is set, repeated calls do nothing. closed_ is set only after every step
        /// returns, so if closing the session or notifying the group throws, a later Close runs the
        /// steps again.
        /// </summary>
        public void Close()
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "Close()");

            if (!closed_)
            {
                lock (lock_)
                {
                    if (!closed_ )
                    {
                        convHelper_.CloseSession();

                        queue_.Purge(proxyQueueId_);

                        // Notify the proxy queue group (owner) that this consumer 
                        // is closing and the group can then remove it from its internal 
                        // list.
                        owningGroup_.NotifyClose(this);

                        closed_ = true;
                    }
                }  // lock(...)
            }

            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "Close()");
        }

        public short Id 
        {
            get
            {
                return proxyQueueId_;
            }
        }

        /// <summary>
        /// Takes no lock and applies no batch filter; the batch number is passed straight to the
        /// queue with the message.
        /// </summary>
        public void Put(IByteBuffer msgBuffer, short msgBatch, bool lastInBatch)
        {
            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "Put()");

            if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "Put(): msgBuffer = " + msgBuffer);
            if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "Put(): msgBatch = " + msgBatch);
            if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "Put(): lastInBatch = " + lastInBatch);

            queue_.Put(new IBM.XMS.SIB.Comms.Client.ProxyQueue.Queue.QueueData(this, lastInBatch, msgBuffer), msgBatch);

            if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "Put()");
        }

        public IConversationHelper ConversationHelper 
        {
            get
            {
                return convHelper_;
            }
	}

        public DestinationSessionProxy DestinationSessionProxy 
        {
            get
            {
                return browserSession_;
            }
	}

        public override string ToString()
        {
            // Identity hash in hexadecimal followed by the queue's own text.
            return "BrowserPQ@" + this.GetHashCode().ToString("X") + ": " + queue_;
        }
    }
}
