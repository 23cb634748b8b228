/*
 * Read-ahead proxy queue that hands queued messages to synchronous consumers. ReceiveWithWait
 * blocks on this object's monitor until the queue has a message, closes or the timeout runs out.
 * ReceiveNoWait tries the queue once and, for non-multicast sessions, flushes the consumer through
 * the conversation helper and tries again. A multicast subclass registers with a multicast
 * receiver, puts each buffer it is given into its read-ahead queue, and enlists messages received
 * under a transaction with that transaction. It closes itself when the receiver reports closure.
 */
using System;
using System.Threading;
using IBM.XMS.Core;
using IBM.XMS.Formats.MFP;
using IBM.XMS.SIB.JFAP;
using IBM.XMS.Util;
using IBM.XMS.SIB.Comms.Client.ProxyQueue.Queue;



namespace IBM.XMS.SIB.Comms.Client.ProxyQueue.Impl
{

    //---------------------------------
    // ReadAheadProxyQueueImpl
    //---------------------------------
    internal abstract class ReadAheadProxyQueueImpl : AsynchConsumerProxyQueueImpl
    {
        static readonly TraceComponent tc = 
            Tr.Register(typeof(ReadAheadProxyQueueImpl),
			"XmsSibComms",
			"IBM.XMS.NLS.CWSICMessages");

        static readonly NLSHelper nls = tc.NLSHelper;




        //--------------
        // Constructors
        //--------------
        protected internal ReadAheadProxyQueueImpl(ProxyQueueConversationGroupImpl group, short id, IConversation conversation)
            :	base(group, id, conversation)
        {

            if (tc.EntryEnabled) Tr.Entry(tc, "<init>");
            if (tc.EntryEnabled) Tr.Exit(tc, "<init>");
        }


        //------------------
        // Public Properties
        //------------------

        //------------------
        // IProxyQueue properties
        //------------------

        public virtual IQueue Queue
        {
            get { return queue_; }

        }
        //------------------
        // Public Methods
        //------------------
 
        
        // Receives a message from this connection waiting the specified timeout
        // if necessary or returns null if no message is available.
        //
        // This method is a synchonous receive.
        //
        // It waits until a mesage is available, or until the specified timeout
        // (very occastionally a spurious wakeup may occur, ignore this its what
        // the java specifications call for).   If the timeout passes due to a wakeup
        // or spurious wake this method just exits returning null, its the applications
        // responsibility to call it again if it needs to.   Hence in reality
        // the timeout can be viewed as a minimum amount of time to wait or block
        // for.
        
        public override IJsMessage ReceiveWithWait(long timeout, ISITransaction transaction)
        {
            // The monitor is held throughout, which Monitor.Wait below needs and releases while
            // waiting.
            lock (this)
            {

                if (tc.EntryEnabled)
                    Tr.Entry(tc, "ReceiveWithWait", timeout, transaction);

                IJsMessage msg = null;
                // Synchronous receives are refused while an asynchronous callback is registered.
                if (asynchConsumerCallback_ != null)
                {
                    throw new SIIncorrectCallException(nls.FormatResString("NOT_ALLOWED_WHILE_ASYNCH_SICO1020", null, null));
                }


                // A stopped queue yields nothing here; the wait below then lasts until it starts,
                // closes or times out.
                if (started_)
                {
                    msg = queue_.Get(id_);
                }

                //Only need to wait if the queue is empty
                if (msg == null)
                {
                    bool maxTimeElapsed = false;
                    // Example: timeout 500 and an empty started queue; if the first wait returns
                    // after 200 ms with nothing, timeout becomes 300 and the loop waits again, and
                    // once the total reaches 500 the loop ends and null is returned. A timeout of
                    // 0 is never reduced, so the loop goes on until a message arrives or the queue
                    // closes.
                    while (!closed_ && ((queue_.IsEmpty(id_) || !started_) && !maxTimeElapsed))
                    {
                        DateTime startTime = DateTime.Now;
                        long start = startTime.Ticks;

                        // An interrupt only ends the current wait; the loop then rechecks its
                        // conditions.
                        try
                        {
                            Monitor.Wait(this, (int)timeout);
                        }
                        catch (ThreadInterruptedException)
                        {
                        }

                        if (timeout != 0)
                        {
                            // Elapsed ticks divided by TicksPerMillisecond give the milliseconds
                            // spent in this pass, which come off the remaining wait.
                            timeout -= (DateTime.Now.Ticks - start)/TimeSpan.TicksPerMillisecond;
                            maxTimeElapsed = timeout <= 0;
                        }
                    }

                    // Checked again because the loop can end on timeout, close or wakeup with
                    // nothing to take.
                    if (!closed_ && !queue_.IsEmpty(id_) && started_)
                        msg = queue_.Get(id_);
                }
                

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "ReceiveNoWait", msg);

                return msg;
            }
        }
        
  
        
        
        // Receives a message from this connection without waiting
        
        // This method is a synchonous receive.
        
        // It is expected that an application will preass queued messages onto the
        // queue on which more messages are being delivered.   This maybe the default
        // queue or the callback queue.
        public override IJsMessage ReceiveNoWait(ISITransaction transaction)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ReceiveNoWait", transaction);

            IJsMessage msg = null;


            // This path locks the queue object rather than this proxy queue.
            lock (queue_)
            {
                if (started_ && !closed_)
                {
                     msg = queue_.Get(id_);
                }
            }

            
            // Only non-multicast sessions get a second chance: FlushConsumer runs outside the
            // queue lock and the queue is read once more.
            if (msg == null && !consumerSession_.MulticastEnabled)
            {
                convHelper_.FlushConsumer();

                lock (queue_)
                {
                    if (started_ && !closed_) {
                        msg = queue_.Get(id_);
                    } 
                }
            }


            if (tc.EntryEnabled)
                Tr.Exit(tc, "ReceiveNoWait", msg);
            return msg;
        } // receivenoWait 

    }

    // abstract class ReadAheadProxyQueueImpl
    //---------------------------------
    internal class MulticastReadAheadProxyQueueImpl : 
            ReadAheadProxyQueueImpl,
            IBM.XMS.Comms.Multicast.IMulticastReceiveListener
    {
        static readonly TraceComponent tc = 
            Tr.Register(typeof(MulticastReadAheadProxyQueueImpl),
			"XmsSibComms",
			"IBM.XMS.NLS.CWSICMessages");

        /// <summary>
        /// Source of multicast buffers; set to null once this queue closes.
        /// </summary>
        IBM.XMS.Comms.Multicast.IMulticastReceiver multicastReceiver_;
        
        //--------------
        // Constructors
        //--------------
        public MulticastReadAheadProxyQueueImpl(ProxyQueueConversationGroupImpl group,
                                                short id, 
                                                IConversation conversation, 
                                                IBM.XMS.Comms.Multicast.IMulticastReceiver mr,
                                                ReadAheadQueue queue,
                                                System.Collections.ArrayList exceptionQueue)
            : base(group, id, conversation)
        {

            if (tc.EntryEnabled)
                Tr.Entry(tc, "ctor()");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "ctor(): group = " + group);
                Tr.Debug(tc, "ctor(): id = " + id);
                Tr.Debug(tc, "ctor(): conversation = " + conversation);
                Tr.Debug(tc, "ctor(): mr = " + mr);
                Tr.Debug(tc, "ctor(): queue = " + queue);
                Tr.Debug(tc, "ctor(): exceptionQueue = " + exceptionQueue);
            }

            // Uses the read-ahead queue it is given and hands that queue this proxy's conversation
            // helper.
            queue_ = queue;
            queue.ConvHelper = convHelper_;
            exceptionQueue_ = exceptionQueue;

            readAhead_ = true;
            multicastReceiver_ = mr;


            // Registering with the receiver is the last step of construction; Closed undoes it.
            multicastReceiver_.RegisterListener(this);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "ctor()");
        }
	
	
	
        public override IJsMessage ReceiveNoWait(ISITransaction transaction) {
            if (tc.EntryEnabled)
                Tr.Entry(
                    tc,
                    "ReceiveNoWait()");
            try {

                IJsMessage msg = base.ReceiveNoWait(transaction);
                // A message received inside a transaction is enlisted with it together with this
                // queue, the same call multicast deletes make; the cast throws for a transaction
                // that is not a TransactionProxy.
                if (msg != null && transaction != null) {
                    ((TransactionProxy)transaction).AddMulticastMessage(
                            msg,
                            this);
                }
                return msg;
            } finally {
                if (tc.EntryEnabled) 
                    Tr.Exit(
                        tc,
                        "ReceiveNoWait()");
            }
        }
	
	
	
        public override IJsMessage ReceiveWithWait(long timeout, ISITransaction transaction) {
            if (tc.EntryEnabled)
                Tr.Entry(
                    tc,
                    "ReceiveWithWait()");
            try {

                // Same enlistment as ReceiveNoWait, applied after the base wait returns a message.
                IJsMessage msg = base.ReceiveWithWait(timeout, transaction);
                if (msg != null && transaction != null) {
                    ((TransactionProxy)transaction).AddMulticastMessage(
                            msg,
                            this);
                }
                return msg;
            } finally {
                if (tc.EntryEnabled)
                    Tr.Exit(
                        tc,
                        "ReceiveWithWait()");
            }
        }
	
	
	
        
        //--------------------------
        // MulticastReceiver methods
        //--------------------------
        public void OnMessage(IByteBuffer message, IBM.XMS.Comms.Multicast.IMulticastReceiver multicastReceiver)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "OnMessage()");
            
                // Each buffer the receiver delivers goes straight into the queue through Put.
                Put(message, 0, false);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "OnMessage()");
        }



        public override void Closed()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Closed");
            
            // The base close runs first, then the listener is removed and the receiver reference
            // dropped.
            base.Closed();
           
            multicastReceiver_.DeregisterListener(this);
            multicastReceiver_ = null;

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Closed");
        }


        public void Closed(IBM.XMS.Comms.Multicast.IMulticastReceiver multicastReceiver, Exception exception)
        {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "Closed()");


                // Runs only if not already closed: the session gets the receiver's exception
                // first, then this queue goes through Closing and Closed.
                if(!closed_)
                {

                    consumerSession_.DeliverAsyncException(exception);
                    
                    try
                    {
                        Closing();
                        Closed();
                    }
                   catch(SIException e)
                    {
                        // A failure while closing is recorded through FFDC and also delivered to
                        // the session as an asynchronous exception.
                        IBM.XMS.Util.FFDCFilter.ProcessException(e,
                                                                 "IBM.XMS.SIB.Comms.Client.ProxyQueue.Impl.MulticastReadAheadProxyQueueImpl.Closed",
                                                                 "XMS_SIBCOMMS_32", this);
                        if (tc.DebugEnabled)
                        Tr.Debug(tc, "Caught an exception closing the session", e);

                        consumerSession_.DeliverAsyncException(e);
                    }
            }
                
            if (tc.EntryEnabled)
                    Tr.Exit(tc, "Closed()");
        }


        public bool AcceptMessage(byte[] msg)
        {
            // Every message is accepted without looking at its bytes.
            return true;
        }

        
        public override string ToString()
        {
            // Hash code in hexadecimal, followed by the queue's own text.
            return "MulticastPQ@" + this.GetHashCode().ToString("X") + ": " + queue_;
        }
    }
}
