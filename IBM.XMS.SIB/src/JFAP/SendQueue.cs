/*
 * Holds the SendRequests waiting to go out on one connection, in one FIFO per priority, and hands
 * them out one SendPacket at a time. An int bit mask records which priority queues hold requests,
 * which is why at most 32 priorities are allowed. Dequeue serves the queue picked by
 * FindLeftMostBitNo and keeps a multi-packet request at its head until its builder reports
 * completion. A request flagged Terminate moves the queue from Open to Closing; the queue becomes
 * Closed when Dequeue next finds it empty or when Close is called, and waiters are then woken.
 * stateLock_ guards the state, and lock(this) guards the queues and the mask.
 */
using System;
using System.Collections;
using System.Threading;
using IBM.XMS;
using IBM.XMS.SIB.JFAP;
using IBM.XMS.SIB.JFAP.Packets;
using IBM.XMS.Util;

namespace IBM.XMS.SIB.JFAP
{
    internal class SendQueue
    {
        private enum State
        {
            Open = 1,
            Closing = 2,
            Closed = 3
        }
        
        /// <summary>
        /// Passed as the priority to queue behind work already queued: Enqueue replaces it with the
        /// priority FindRightMostBitNo picks from the mask and writes that value back onto the
        /// request.
        /// </summary>
        public const int LOWEST_OF_ALL_QUEUED = -1;

        private int numPriorities_;
        private Queue[] queues_;
        private State state_ = State.Open;
        private ReaderWriterLock stateLock_ = new ReaderWriterLock();
        /// <summary>
        /// Bit i is set while queues_[i] holds at least one request, so zero means every queue is
        /// empty.
        /// </summary>
        private int queuedItems_;

        /// <summary>
        /// Used only to wake threads in WaitForCloseToComplete.
        /// </summary>
        private object closeWaitersMonitor_ = new object();
        
        public SendQueue(int numPriorities)
        {
            // The limit of 32 gives each queue its own bit in the int mask.
            if (numPriorities > 32 || numPriorities < 0)
            {
                throw new ArgumentOutOfRangeException("numPriorities", numPriorities, null);
            }

            numPriorities_ = numPriorities;
            queues_ = new Queue[numPriorities_];

            for (int i = 0; i < numPriorities_; i++)
            {
                queues_[i] = new Queue();
            }
        }

        public bool Empty
        {
            get
            {
                return (queuedItems_ == 0) ? true : false;
            }
        }
        
        /// <summary>
        /// Only the first terminating request is queued: it moves Open to Closing, and any later
        /// one finds the state no longer Open and is dropped without error. Other requests are
        /// queued whatever the state.
        /// </summary>
        public void Enqueue(int priority, SendRequest obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }            

            bool enqueue = true;
            
            if (obj.Terminate)
            {
                stateLock_.AcquireWriterLock(Timeout.Infinite);

                if (state_ == State.Open)
                {
                    state_ = State.Closing;
                }
                else
                {
                    enqueue = false;
                }
                
                stateLock_.ReleaseWriterLock();
            }
            
            if (enqueue)
            {
                // The reader lock lets enqueues run alongside each other, but not while Close or a
                // terminating request holds the writer lock.
                stateLock_.AcquireReaderLock(Timeout.Infinite);

                try
                {
                    if (enqueue)
                    {
                        if ((priority < LOWEST_OF_ALL_QUEUED) || (priority >= numPriorities_))
                        {
                            throw new ArgumentOutOfRangeException("priority", priority, null);
                        }

                        lock(this)
                        {
                            if (priority == LOWEST_OF_ALL_QUEUED)
                            {
                                priority = BitSet.FindRightMostBitNo(queuedItems_);
                                obj.Priority = (IoPriority)priority;
                            }

                            queues_[priority].Enqueue(obj);
                            BitSet.SetBit(ref queuedItems_, priority);
                        }
                    }
                }
                finally
                {
                    stateLock_.ReleaseReaderLock();
                }
            }
        }

        /// <summary>
        /// Returns the next packet of the head request of the chosen queue, or null. The queue is
        /// chosen again on every call, so a higher-priority request queued between calls goes out
        /// before the remaining packets of a lower one. Once the state is Closed, it returns null
        /// without looking at the queues.
        /// </summary>
        public SendPacket Dequeue()
        {
            bool signalCloseWaiters = false;

            lock(this)
            {
                stateLock_.AcquireReaderLock(Timeout.Infinite);

                try
                {
                    if (state_ != State.Closed)
                    {
                        // Only a call that finds the queue empty on entry can complete a pending
                        // close; a call that empties the queue while scanning does not.
                        if (queuedItems_ == 0)
                        {
                            signalCloseWaiters = true;
                        }

                        while (queuedItems_ != 0)
                        {
                            int queueIndex = BitSet.FindLeftMostBitNo(queuedItems_);                        
                            // GetEnumerator returns the request's single builder, so each call
                            // carries on from the packet the previous call produced.
                            SendRequestBuilder builder = (SendRequestBuilder)(((SendRequest)queues_[queueIndex].Peek()).GetEnumerator());
                            
                            if (builder.MoveNext())
                            {
                                SendPacket packet = (SendPacket)builder.Current;

                                // The request is removed as soon as its last packet is taken,
                                // before that packet is sent.
                                if (builder.EnumerationComplete == true)
                                {
                                    RemoveRequest(queueIndex);
                                }

                                return packet;
                            }
                            else
                            {
                                // A request with no packets left is dropped, and the loop goes on
                                // to the next marked queue.
                                RemoveRequest(queueIndex);
                            }
                        }
                    }
                }
                finally
                {
                    stateLock_.ReleaseReaderLock();
                }
            }

            if (signalCloseWaiters == true)
            {
                stateLock_.AcquireWriterLock(Timeout.Infinite);

                // Closing becomes Closed here; an Open queue is left as it is.
                if (state_ == State.Closing)
                {
                    state_ = State.Closed;                
                    stateLock_.ReleaseWriterLock();
                    
                    lock(closeWaitersMonitor_)
                    {
                        Monitor.PulseAll(closeWaitersMonitor_);
                    }
                }
                else
                {
                    stateLock_.ReleaseWriterLock();
                }
            }

            return null;
        }

        /// <summary>
        /// Holds lock(this) across both calls, so no other Dequeue runs between them. The packet
        /// returned may belong to another request of higher priority.
        /// </summary>
        public SendPacket ExchangeForHighestPriority(int priority, SendRequest request)
        {
            SendPacket packet;

            lock(this)
            {
                Enqueue(priority, request);
                packet = Dequeue();
            }

            return packet;
        }

        /// <summary>
        /// Pops the head request and clears the queue's bit once that queue is empty, which keeps
        /// the mask in step with the queues.
        /// </summary>
        private void RemoveRequest(int index)
        {
            queues_[index].Dequeue();

            if (queues_[index].Count == 0)
            {
                BitSet.ResetBit(ref queuedItems_, index);
            }
        }

        public void Close(bool immediate)
        {
            stateLock_.AcquireWriterLock(Timeout.Infinite);

            // An immediate close goes straight to Closed, after which Dequeue returns null and any
            // queued requests stay unsent.
            if (immediate)
            {
                state_ = State.Closed;                
            }
            else
            {
                state_ = State.Closing;

                // A non-immediate close completes at once if nothing is queued. Otherwise it
                // completes on the next Dequeue that finds the queue empty. The writer lock keeps
                // out every change to the queue, so the queue lock is not taken here.
                if (Empty)
                {
                    state_ = State.Closed;
                }
            }

            // Read before the lock is released, so the decision to pulse matches the state this
            // call set.
            bool nowClosed = (state_ == State.Closed);
            stateLock_.ReleaseWriterLock();

            if (nowClosed)
            {
                lock(closeWaitersMonitor_)
                {
                    Monitor.PulseAll(closeWaitersMonitor_);
                }
            }
        }

        /// <summary>
        /// Blocks until the state is Closed, whether Close or Dequeue made it so.
        /// </summary>
        public void WaitForCloseToComplete()
        {
            bool closed = false;

            do
            {
                lock(closeWaitersMonitor_)
                {
                    stateLock_.AcquireReaderLock(Timeout.Infinite);
                    closed = (state_ == State.Closed) ? true : false;
                    stateLock_.ReleaseReaderLock();

                    if (closed == false)
                    {
                        // The state is read while holding the monitor, so a close that finishes
                        // after the check cannot pulse before this Wait begins.
                        Monitor.Wait(closeWaitersMonitor_);
                    }
                }
            }
            while (closed == false);
        }
    }
}
