using System;
using System.Collections;
using System.Threading;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.WMQI
{
    // A synchronized queue class which supports flow control
    internal class MessageQueue
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(MessageQueue),
                                                                "XmsWmqi",
                                                                "IBM.XMS.NLS.CWSWIMessages");

        // queue head
        private Queue     normalQueue;

        // priority queue head
        private Queue     priorityQueue;

        private Thread    blockedThread;

        private Exception eConnectionClosed;

        private volatile bool alive = true;

        private bool      stopped = true;

        //true if we closing the connection as a result of an app
        //close(). False if we're closing the connection as a result of
        //an error (eg readLoop died)
        private bool      appConnectionClosed = true;

        //number of messages in queue. maxMessageCount params is max
        //that should be stored.
        private int       messageCount;
        private int       maxMessageCount;

        private bool      enableFlowControl;

        //handle of this queue's node in the free space heap, and the heap itself
        private PriorityQueueNode hdl;
        private PriorityQueue     fsh;

        //and the connection is needed for when our MinPriority changes,
        //so we can call AdvanceRecvWindow 
        private ClientConnectionImpl conn;

        /**
         * Construct an empty message queue with the specified maximum number of
         * elements that can be stored.
         */
        internal MessageQueue(int max, bool enableFlowControl)
        {
            if (tc.EntryEnabled) 
                Tr.Entry(tc, "MessageQueue");
            this.enableFlowControl = enableFlowControl;
            normalQueue = new Queue();
            priorityQueue = new Queue();

            maxMessageCount = max;
            if (tc.EntryEnabled) 
                Tr.Exit(tc, "MessageQueue");
        }

        /**
         * Notify of things we'll need to know for flow control
         */
        public virtual void SetFreeSpaceHeapStuff(PriorityQueue fsh,
                                                  PriorityQueueNode hdl,
                                                  ClientConnectionImpl conn) {
            this.fsh = fsh;
            this.hdl = hdl;
            this.conn = conn;
        }

        /**
         * Place an element on the message queue.
         */
        internal virtual bool Enqueue(RTTMessage msg)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Enqueue");
            lock (this)
            {
                // Full only when a positive limit is set; a max of 0 or less means unbounded,
                // which is how the temporary queue in MoveMessagesFor avoids ever being trimmed.
                if (maxMessageCount > 0 && (messageCount >= maxMessageCount))
                {
                    //message queue is full; toss disposable msgs
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "enqueue", new Object[] {
                            "**>Msg count=" + messageCount + 
                                 " .ge. max(" + maxMessageCount + ") will clear disposables" });
					
                    //the messages that are kept are held here while the queues are rebuilt
					
                    ArrayList temp = new ArrayList(10); //10 chosen as arb.
                    RTTMessage tempMsg;
                    int i;
                    Object o;
						
                    // Drain the priority queue, keep only non-disposable messages and rebuild it
                    // in the same order, so surviving messages keep their FIFO position.
                    while (priorityQueue.Count>0) {
                        tempMsg = (RTTMessage) priorityQueue.Dequeue();
                        if (!tempMsg.disposable)
                            temp.Add(tempMsg);
                    }
                    // messageCount is reset here and rebuilt from survivors of both queues, so it
                    // matches what is actually held after the purge.
                    i = temp.Count;
                    messageCount = i;
                    // temp is empty again after this loop, so it can be reused for the normal
                    // queue below.
                    while(i-- > 0) {
                        o = temp[0];
                        temp.RemoveAt(0);
                        priorityQueue.Enqueue(o);
                    }
                    while (normalQueue.Count>0) {
                        tempMsg = (RTTMessage) normalQueue.Dequeue();
                        if (!tempMsg.disposable)
                            temp.Add(tempMsg);
                    }
                    i = temp.Count;
                    messageCount += i;
                    while (i-- > 0) {
                        o = temp[0];
                        temp.RemoveAt(0);
                        normalQueue.Enqueue(o);
                    }
                    if (tc.DebugEnabled) 
                        Tr.Debug(tc, "enqueue", new Object[] { "***>will attempt alert of JMS exception listener"});

                    // Done all we can here try to tell the application that we can't handle this message
                    foreach(ISICoreConnectionListener listener in msg.connection.ConnectionListeners)
                    {
                        listener.AsynchronousException(msg.consumer, new SILimitExceededException());
                    }

                    // If nothing was disposable the count is still at the limit; the queue is then
                    // poisoned and emptied, and the new message is not stored.
                    if (messageCount >= maxMessageCount)
                    {
                        //still full with non disposable messages; empty the queue and report failure
                        if (tc.DebugEnabled) 
                            Tr.Debug(tc, "enqueue", new Object[] { "**>Msg Q full with NON disposables, will throw exception to close connection"});

                        // Clearing alive makes a waiting Dequeue return null or throw, depending
                        // on appConnectionClosed, instead of waiting again.
                        alive = false;
                        normalQueue.Clear();
                        priorityQueue.Clear();

                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "Enqueue", new Object[] { false });
                        return false;
                    }
                }

                // The count is raised before the free-space sum below, so freespace reflects the
                // queue with this message in it.
                messageCount++;
                if (enableFlowControl) {
                    //if free space is now lower than our priority then reprioritise
                    Int64 oldpriority;
                    int freespace;

                    // Example: max 100 with 98 stored after this increment gives freespace 2; if
                    // hdl.priority is 5, the node moves by 2 - 5 = -3 to reach priority 2.
                    freespace = maxMessageCount - messageCount;
                    oldpriority = hdl.priority;
                    // Priority is only ever lowered here; raising it happens in DequeueImmediate,
                    // where the receive window may be advanced.
                    if (freespace < hdl.priority) {
                        // The free-space heap is shared, so changes to it are made under its own
                        // lock.
                        lock (fsh) {
                            fsh.ChangePriority(freespace - (int) hdl.priority, hdl);
                        }
                        if (tc.DebugEnabled) 
                            Tr.Debug(tc, "enqueue", new Object[] { "" + conn + ":freeSpace=" + freespace +",changed priority from " + oldpriority});
                    } else {
                        if (tc.DebugEnabled) 
                            Tr.Debug(tc, "enqueue", new Object[] { "" + conn + ":freeSpace=" + freespace +",priority not updated:" + oldpriority});
                    }
                }
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "enqueue", new Object[] { "finally doing it" , msg});

                // Message priorities above 4 go to the priority queue, which every dequeue path
                // empties first.
                if (msg.wmqiMessage.Priority > 4)
                    priorityQueue.Enqueue(msg);
                else
                    normalQueue.Enqueue(msg);

                // Wakes both Dequeue and DequeueWait callers, which recheck their conditions after
                // waking.
                Monitor.PulseAll(this);
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Enqueue", new Object[] { true });
                return true;
            }
        }

        /**
         * Take an element off the front of the message queue. If the message queue
         * is empty, wait until it isn't.
         * Since we implement piority using timing we cannot just make
         * this a synchronized(this) method as we must give back the lock whilst we
         * are idle.
         */
        internal virtual RTTMessage Dequeue()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Dequeue");
            RTTMessage msg;
            lock (this)
            {
                // A stopped queue blocks even when it holds messages; Start pulses to let waiters
                // recheck.
                while (stopped || (priorityQueue.Count == 0 && normalQueue.Count == 0))
                {
                    // the queue is empty
                    if (!alive)
                    {
                        // An application close ends delivery quietly with null; any other close is
                        // reported as an exception.
                        if (appConnectionClosed)
                            return null;
                        throw new SIException();
                    }
                    // We are only interested in InteruptedExceptions here.  There is no
                    // setter for the timeout so we won't get any timeout exceptions.
                    blockedThread = Thread.CurrentThread;
                    try
                    {
                        // Wait releases the lock so producers can call Enqueue; the loop recheck
                        // guards against wakeups that leave nothing to take.
                        Monitor.Wait(this);
                        if (!alive)
                        {
                            if (appConnectionClosed)
                                return null;
                            throw new SIException();
                        }
                    }
                    catch (ThreadInterruptedException e)
                    {
                        throw new SIException(e);
                    }
                    finally { blockedThread = null; }
                }
		
                //if we're here, the queue is now not empty
                msg = DequeueImmediate();
                if (tc.EntryEnabled) 
                    Tr.Exit(tc, "Dequeue", new Object[] { msg });
                return msg;
            }
        }

        //Returns the next message on the queue, or null if the queue is empty
        //or stopped. This method does not block.
        internal virtual RTTMessage DequeueNoWait()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "DequeueNoWait");

            RTTMessage msg = null;
            lock(this)
            {
                // Same stopped and empty test as Dequeue, so a stopped queue yields null here even
                // when it holds messages.
                if ((!stopped) && (priorityQueue.Count > 0 || normalQueue.Count > 0))
                {
                    msg = DequeueImmediate();
                }
            }
            if (tc.EntryEnabled)
                Tr.Exit(tc, "DequeueNoWait", new Object[] { msg });
            return msg;
        }

        /**
         * Take an element off the front of the message queue. If the message queue
         * is empty, wait until it isn't. If the queue remains empty for more than
         * timeToWait milliseconds return null.
         *
         * Since we implement priority using timing we cannot just make
         * this a synchronized method as we must give back the lock whilst we are idle
         */
        internal virtual RTTMessage DequeueWait(Int64 timeToWait)
        {
            RTTMessage msg;
            if (tc.EntryEnabled)
                Tr.Entry(tc, "DequeueWait", new Object[] {timeToWait});
            lock(this)
            {
                //screen out the simple case first
                //also note that there are no blocking ops here.
                if ((!stopped) && (priorityQueue.Count > 0 || normalQueue.Count > 0))
                {
                    msg=DequeueImmediate();
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "DequeueWait", new Object[] { msg });
                    return msg;
                }
                
                //let's have an idea of our entrytime
                Int64 nowts = DateTime.Now.Ticks/10000;
                Int64 expiresat = nowts + timeToWait;

                // A timeToWait of 0 or less skips the loop and returns null at once.
                while (expiresat>nowts)
                {
                    //wait is placed here, to stop caller busywaiting
                    if (!alive) //don't wait if already closed
                        throw new SIConnectionLostException();
                    blockedThread = Thread.CurrentThread;
                    try
                    {
                        // Waits only the time left; a pulse may arrive early, so the remaining
                        // time is recomputed after each wake.
                        Monitor.Wait(this, TimeSpan.FromMilliseconds(expiresat-nowts));
                    }
                    finally { blockedThread = null; }

                    if ((!stopped) && (priorityQueue.Count > 0 || normalQueue.Count > 0))
                    {
                        msg=DequeueImmediate();
                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "DequeueWait", new Object[] { msg });
                        return msg;
                    }
                    
                    nowts = DateTime.Now.Ticks/10000;
                }
                
                //we waited - no messages!
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "DequeueWait", null);
                return null;
            }
        }

        /**
         * Take an element off the begining of the queue - internal
         */
        internal virtual RTTMessage DequeueImmediate()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "DequeueImmediate");

            // Callers already hold this lock; taking it again is allowed because Monitor locks are
            // reentrant.
            lock (this)
            {
		RTTMessage msg = null;
                if (priorityQueue.Count != 0)
                {
                    msg = (RTTMessage)priorityQueue.Dequeue();
                }
                else if (normalQueue.Count != 0)
                {
                    msg = (RTTMessage)normalQueue.Dequeue();
                }

                // Decremented even when both queues are empty and msg is null; every caller here
                // first checks that a message exists.
                messageCount--;
                if (enableFlowControl) {
                    //if our node's now overwritten the biggest priority, advancerecvwindow on the connection
                    Int32 freespace= maxMessageCount - messageCount;
                    Int64 oldpriority;
                
                     // Read and change the heap node under the heap lock so MinNode and
                     // MinPriority stay consistent with this node.
                     lock (fsh) {
                        oldpriority = hdl.priority;
                        // Only when this queue held the smallest free space does freeing a slot
                        // raise the connection-wide minimum.
                        if (hdl == fsh.MinNode) {
                            //we must have just removed the min from the q
                            fsh.ChangePriority(freespace - (int) hdl.priority, hdl);
                            // The receive window is advanced only when the heap minimum actually
                            // went up, so it is not re-sent needlessly.
                            if (fsh.MinPriority > oldpriority) {
                                    try {
                                        // An IOException here is dropped; a closed connection is
                                        // expected to show the error on the read path instead.
                                        conn.AdvanceRecvWindow((int) fsh.MinPriority);
                                    } catch (System.IO.IOException) {
                                        //ignore - amazingly if the connection's closed, we don't know about it yet,
                                        //and sock write will fail.  But we'll see the error on the readLoop.
                                }
    
                            }
                        }
                    }
                }
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "DequeueImmediate", new Object[] { msg });

                return msg;
            }
        }

        /**
         * Move the contents of this queue to anotherQueue.
         */
        internal virtual void MoveTo(MessageQueue otherQueue)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "MoveTo");

            // Takes this lock and then otherQueue's; callers locking the same pair in the opposite
            // order could deadlock.
            lock (this)
            {
                lock (otherQueue)
                {
                    // Counts are moved message by message so both counters stay exact; the
                    // flow-control heap is not updated here.
                    while (priorityQueue.Count != 0)
                    {
                        otherQueue.priorityQueue.Enqueue(priorityQueue.Dequeue());
                        otherQueue.messageCount++;
                        messageCount--;
                    }
                    while (normalQueue.Count != 0)
                    {
                        otherQueue.normalQueue.Enqueue(normalQueue.Dequeue());
                        otherQueue.messageCount++;
                        messageCount--;
                    }

                    // Wakes readers of the target queue only; this queue gets no pulse because it
                    // only lost messages.
                    Monitor.PulseAll(otherQueue);
                }
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "MoveTo");
        }

        /**
         * Move all of the messages for the given consumer to the given queue.
         * This method must be atomic with respect to other queue operations.
         */
        internal virtual void MoveMessagesFor(ConsumerSession consumer,
                                              MessageQueue otherQueue)
        {
            lock (this) {
                //messages for other consumers are held in a temporary queue
                //and written back afterwards
                MessageQueue tempq = new MessageQueue(0,false);
                lock (otherQueue) {
                    RTTMessage msg;
                    while (priorityQueue.Count!=0) {
                        msg=(RTTMessage) priorityQueue.Dequeue();
                        // Every message removed is subtracted here; the ones that stay are added
                        // back when tempq moves them home.
                        messageCount--;
                        if (msg.consumer == consumer) {
                            otherQueue.priorityQueue.Enqueue(msg);
                            otherQueue.messageCount++;
                        } else {
                            // tempq.Enqueue sorts by message priority again, which matches the
                            // queue each message was taken from.
                            tempq.Enqueue(msg);
                        }
                    }
                    while (normalQueue.Count!=0) {
                        msg=(RTTMessage) normalQueue.Dequeue();
                        messageCount--;
                        if (msg.consumer == consumer) {
                            otherQueue.normalQueue.Enqueue(msg);
                            otherQueue.messageCount++;
                        } else {
                            tempq.Enqueue(msg);
                        }
                    }
                    //proceed to write back our stuff
                    tempq.MoveTo(this);
                    Monitor.PulseAll(otherQueue);    
                }
            }
        }

        /**
         * Poison the queue, indicating the connection has been closed
         */
        internal virtual void Close(Exception e, bool appClose)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Close");
            lock (this)
            {
                alive = false;
                // The close reason and appClose are recorded whether or not a thread is waiting.
                appConnectionClosed = appClose;
                eConnectionClosed = e;
                if (blockedThread != null)
                {
                    blockedThread = null;
                    Monitor.PulseAll(this);
                }
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Close");
        }

        /**
         * Stop delivery of messages.
         */
        internal virtual void Stop()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Stop");
            lock (this)
            {
                // Blocked readers wake, see stopped, and wait again; DequeueNoWait and DequeueWait
                // return nothing while it is set.
                stopped = true;
                Monitor.PulseAll(this); // Make sure everyone gets notified
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Stop");
        }

        /**
         * Start delivery of messages.
         */
        internal virtual void Start()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Start");
            lock (this)
            {
                stopped = false;
                Monitor.PulseAll(this); // Make sure everyone gets notified
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Start");
        }

    }
}
