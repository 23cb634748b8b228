/*
 * Carries one broker subscription's messages to either synchronous receive calls or a registered
 * asynchronous callback. Incoming messages enter through NewMessage, are tagged with this
 * consumer, and go into the private receive queue when no callback is set, or into the
 * dispatcher's queue when one is; the dispatcher later hands each back through Dispatch.
 * RegisterAsynchConsumerCallback switches between the two modes by moving pending messages between
 * the queues while holding the session writer lock, and NewMessage and Dispatch take the reader
 * lock, so neither runs during a switch. Close marks the consumer inactive, after which the
 * receive methods throw.
 */
using System;
using System.Threading;

using IBM.XMS.Core;
using IBM.XMS.Formats.MFP;
using IBM.XMS.Formats.MFP.WMQI;
using IBM.XMS.Util;

namespace IBM.XMS.WMQI
{
    /// <summary>
    /// Represents a consumer of messages.  The methods exposed here
    /// are called by the user code via the appropriate XMS consumer
    /// classes.
    /// </summary>
    internal class ConsumerSession : IConsumerSession
    {
        private static readonly TraceComponent tc
            = Tr.Register(
                typeof(ConsumerSession), 
                "XmsWmqi", 
                "IBM.XMS.NLS.CWSWIMessages");

        /// <summary>
        /// Used only by CheckClosed, to build the text of the closed-session exception.
        /// </summary>
        private static readonly NLSHelper nls
            = tc.NLSHelper;

        private CoreConnection connection;
        private ISIDestinationAddress destinationAddr;
        private MessageQueue receiveQueue;
        /// <summary>
        /// Taken from the dispatcher at callback registration; MoveMessagesFor picks out this
        /// consumer's messages, so the queue may also hold messages for other consumers.
        /// </summary>
        private MessageQueue sessionDispatchQueue;
        /// <summary>
        /// NewMessage and Dispatch hold the reader side, RegisterAsynchConsumerCallback the writer
        /// side, so switching modes waits for in-flight enqueues and callbacks to finish.
        /// </summary>
        private ReaderWriterLock sessionLock = new ReaderWriterLock();
        /// <summary>
        /// Cleared by Close and by a failed enqueue in NewMessage; CheckClosed rejects receive
        /// calls once it is false.
        /// </summary>
        private bool active = true;
        private bool nolocal;
        /// <summary>
        /// Non-null means asynchronous mode: NewMessage routes to the dispatch queue and both
        /// receive methods throw SIIncorrectCallException.
        /// </summary>
        private AsynchConsumeMessagesCallback activeCallback;
        private SessionDispatcher dispatcher;
        private bool multicastEnabled;
        private bool multicastReliable;

        /// <summary>
        /// Create a new ConsumerSession, subscribe to the specified topics,
        /// and set the other consumer properties. A durable subscriber gives the
        /// subscription's name; any other gives null.
        /// </summary>
        internal ConsumerSession(
            CoreConnection connection,
            ISIDestinationAddress destAddr,
            String durableSubName,
            String topic,
            String selector,
            bool nolocal,
            bool multicastEnabled,
            bool reliableMulticast,
            bool enableFlowControl)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "ConsumerSession");
            }

            this.connection = connection;
            this.destinationAddr = destAddr;
            this.nolocal = nolocal;
            // The receive queue and this consumer are in place before the subscribe request goes
            // out, because publications for the subscription can follow its reply at once.
            receiveQueue = new MessageQueue(1000, enableFlowControl);

            // Subscribe to broker
            SubscriptionInfo si =
                connection.ClientConnection.Subscribe(
                    this,
                    destAddr,
                    durableSubName,
                    topic,
                    selector,
                    multicastEnabled,
                    reliableMulticast);
            // Taken from the subscription reply rather than the requested arguments, so the
            // properties report what was actually set up.
            this.multicastEnabled = si.MulticastEnabled;
            this.multicastReliable = si.MulticastReliable;

            // Set up RFM links
            if (si != null)
            {
                si.tsi = this;
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "ConsumerSession");
            }
        }

        public void Close()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "Close");
            }

            // Shares this monitor with Start and Stop, so closing cannot interleave with starting
            // or stopping the queue.
            lock (this)
            {
                active = false;
                connection.ConsumerClosed(this);
                receiveQueue.Close(null, true);
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "Close");
            }
        }

        public ISICoreConnection Connection
        {
            get { return connection; }
        }

        public ISIDestinationAddress DestinationAddress
        {
            get { return destinationAddr; }
        }

        public ISIBusMessage ReceiveNoWait(ISITransaction transaction)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "ReceiveNoWait");
            }

            // Checked before the callback test, so a closed consumer reports
            // SISessionUnavailableException even in callback mode.
            CheckClosed();

            if (activeCallback != null)
            {
                throw new SIIncorrectCallException();
            }

            RTTMessage rmsg = receiveQueue.DequeueNoWait();
            // A null from an empty queue is passed on as null; otherwise the caller receives the
            // wrapped broker message, not the RTTMessage holder.
            ISIBusMessage retVal = (rmsg == null) ? null : rmsg.wmqiMessage;

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "ReceiveNoWait");
            }

            return retVal;
        }

        public ISIBusMessage ReceiveWithWait(ISITransaction transaction, int timeout)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "ReceiveWithWait");
            }

            RTTMessage rmsg = null;
            ISIBusMessage retVal = null;

            CheckClosed();

            if (activeCallback != null)
            {
                throw new SIIncorrectCallException();
            }

            // A timeout of 0 waits with no limit; any other value is handed to DequeueWait, and a
            // null from either call is returned as null.
            if (timeout == 0)
            {
                rmsg = receiveQueue.Dequeue();
            }
            else
            {
                rmsg = receiveQueue.DequeueWait(timeout);
            }

            if (rmsg != null)
            {
                retVal = rmsg.wmqiMessage;
            }
            else
            {
                retVal = null;
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "ReceiveWithWait", new Object[]{retVal});
            }

            return retVal;
        }

        public void Start(bool deliverImmediately)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "Start");
            }

            // The receive queue is started whether or not a callback is registered; the dispatcher
            // is started only once registration has assigned one.
            lock (this)
            {
                // always start session queue  
                receiveQueue.Start();

                if (dispatcher != null)
                {
                    dispatcher.Start();
                }
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "Start");
            }
        }

        public void Stop()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "Stop");
            }

            lock (this)
            {
                receiveQueue.Stop();

                if (dispatcher != null)
                {
                    dispatcher.Stop();
                }
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "Stop");
            }
        }

        public void RegisterAsynchConsumerCallback(
            AsynchConsumeMessagesCallback callback,
            int maxActiveMessages,
            long messageLockExpiry,
            int maxBatchSize,
            IOrderingContext extendedMessageOrderingContext)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "RegisterAsynchConsumerCallback");
            }

            // The ordering context must be a SessionDispatcher, otherwise the cast throws before
            // any state changes; the dispatcher is stored so Start, Stop and deregistration can
            // reuse it.
            dispatcher = (SessionDispatcher)extendedMessageOrderingContext;
            sessionDispatchQueue = dispatcher.MessageQueue;

            bool restart;

            // The dispatcher is stopped while the mode changes so it cannot deliver from a queue
            // whose messages are being moved.
            lock (dispatcher)
            {
                restart = dispatcher.IsStopped;

                if (!dispatcher.IsStopped)
                {
                    dispatcher.Stop();
                }

                bool upgrade = false;
                LockCookie cookie = new LockCookie();

                // A thread already holding the reader lock, for example a callback running inside
                // Dispatch that deregisters itself, must upgrade; acquiring the writer lock
                // outright would block on its own reader lock.
                if (sessionLock.IsReaderLockHeld)
                {
                    upgrade = true;
                    cookie = sessionLock.UpgradeToWriterLock(Timeout.Infinite);
                }
                else
                {
                    sessionLock.AcquireWriterLock(Timeout.Infinite);
                }

                try
                {
                    AsynchConsumeMessagesCallback oldCallback = activeCallback;
                    activeCallback = callback;

                    // Four cases: both null does nothing; both non-null replaces the callback, and
                    // the early return still runs the finally block; new only moves every pending
                    // message from the receive queue to the dispatch queue; old only moves this
                    // consumer's messages back for synchronous receipt.
                    if ((callback != null) || (oldCallback != null))
                    {
                        // register
                        if ((callback != null) && (oldCallback != null))
                        {
                            // switch, do nothing
                            return;
                        }
                        else if ((callback != null) && (oldCallback == null))
                        {
                            // enable callback
                            receiveQueue.MoveTo(sessionDispatchQueue);
                        }
                        else if ((callback == null) && (oldCallback != null))
                        {
                            // disable callback
                            sessionDispatchQueue.MoveMessagesFor(this, receiveQueue);
                        }
                    }
                }
                finally
                {
                    if (upgrade)
                    {
                        sessionLock.DowngradeFromWriterLock(ref cookie);
                    }
                    else
                    {
                        sessionLock.ReleaseWriterLock();
                    }

                    // restart is true when the dispatcher was already stopped on entry, so only a
                    // dispatcher stopped above is started again here.
                    if (!restart)
                    {
                        dispatcher.Start();
                    }

                    if (tc.EntryEnabled)
                    {
                        Tr.Exit(tc, "RegisterAsynchConsumerCallback");
                    }
                }
            }
        } // RegisterAsynchConsumerCallback

        /// <summary>
        /// This deregisters any callback on this consumer.
        /// </summary>
        public void DeregisterAsynchConsumerCallback()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "DeregisterAsynchConsumerCallback");
            }

            // Reuses the registration path with a null callback and the stored dispatcher, so the
            // same stop, lock and restart steps apply; with no callback set, nothing happens.
            if (activeCallback != null)
            {
                RegisterAsynchConsumerCallback(null, 0, 0L, 0, dispatcher);
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "DeregisterAsynchConsumerCallback");
            }
        }

        #region Activate/Deactivate/UnlockAll/Delete methods

        /// <summary>
        /// Leaving this empty.  UnlockAll() is only necessary if an
        /// async consumer is holding messages in a locked state after
        /// deregistering a callback.  For WMQI, this never happens.
        /// </summary>
        public void UnlockAll()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "UnlockAll");
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "UnlockAll");
            }
        }

        public void ActivateAsynchConsumer(bool deliverImmediately)
        {
            throw new SIConnectionLostException();
        }

        public long Id
        {
            get { return 0; }
        }

        public bool MulticastEnabled 
        {
            get { return this.multicastEnabled; }
        }

        public bool MulticastReliable
        {
            get { return this.multicastReliable; }
        }

        public void DeleteSet(SIMessageHandle[] msgHandles, ISITransaction tran)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "DeleteSet");
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "DeleteSet");
            }
        }

        public void UnlockSet(SIMessageHandle[] msgHandles)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "UnlockSet");
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "UnlockSet");
            }
        }
        #endregion

        /// <summary>
        /// Guards the receive methods; it throws once Close or a failed enqueue has cleared the
        /// active flag.
        /// </summary>
        private void CheckClosed()
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "CheckClosed");
            }

            if (!active)
            {
                String text = nls.FormatResString("CONNECTION_CLOSED_CWSWI0030");
                throw new SISessionUnavailableException(text);
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "CheckClosed");
            }
        }

        /// <summary>
        /// Here we are passed in a reply from the RFM which was
        /// originally mapped to a subscription.
        ///
        /// Possibly, the reply is a copy of a reply sent to some other
        /// subscription.  In this case, we first make a copy of it, to
        /// prevent the client from having concurrent modifications.
        ///</summary>
        internal bool NewMessage(RTTMessage msg, bool disposable)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "NewMessage");
            }

            // With nolocal set, a message whose API message id this connection recognises as local
            // is dropped and true is returned, so it counts as delivered and the consumer stays
            // active.
            if (nolocal && this.connection.IsLocalMid(msg.wmqiMessage.ApiMessageIdAsBytes))
            {
                return true;
            }

            // A message already claimed by another consumer is copied and wrapped again, so the
            // consumer, disposable and connection fields set below do not overwrite the other
            // consumer's, and the two session threads do not decode one body at the same time.
            if (msg.consumer != null)
            {
                msg = new RTTMessage((IWmqiMessage)msg.wmqiMessage.Received);
            }

            msg.consumer = this;
            msg.disposable = disposable;
            msg.connection = connection;

            // Holding the reader lock ties the routing choice to the enqueue; without it, a
            // message could land in the receive queue just after MoveTo emptied it into the
            // dispatch queue and never reach the new callback.
            sessionLock.AcquireReaderLock(Timeout.Infinite);

            bool result;

            try
            {
                if (activeCallback != null)
                {
                    result = sessionDispatchQueue.Enqueue(msg);
                }
                else
                {
                    result = receiveQueue.Enqueue(msg);
                }

                // A refused enqueue leaves the consumer inactive, so later receive calls throw;
                // the false result is also passed back to the caller.
                if (!result)
                {
                    this.active = false;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                sessionLock.ReleaseReaderLock();
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "NewMessage");
            }

            return result;
        } //newMessage

        /// <summary>
        /// This would be called by the SessionDispatcher extracting
        /// a message from the sessionDispatchQueue.
        /// </summary>
        internal void Dispatch(RTTMessage message)
        {
            if (tc.EntryEnabled)
            {
                Tr.Entry(tc, "Dispatch");
            }

            // The reader lock is held for the whole callback, so a registration change on another
            // thread waits until this delivery returns.
            sessionLock.AcquireReaderLock(Timeout.Infinite);

            try
            {
                // Each dispatched message is handed to the callback wrapped in a
                // LockedMessageEnumeration bound to this consumer.
                activeCallback(new LockedMessageEnumeration(this, message));
            }
            finally
            {
                sessionLock.ReleaseReaderLock();
            }

            if (tc.EntryEnabled)
            {
                Tr.Exit(tc, "Dispatch");
            }
        } //dispatch
    }
}
