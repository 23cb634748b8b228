using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Impl
{
    /// <summary>
    /// This class implements the <code>IQueueSender</code> interface.
    ///
    /// <p> Allows the rapid implementation of a class that also implements
    /// IMessageProducer
    /// </summary>
    internal class QueueSender : MsgProducer, IQueueSender
    {
        /// <summary>
        /// Standard constructor.
        /// </summary>
        /// <param name="destination"> the queue this sender sends to </param>
        /// <param name="coreConnection"> the underlying core connection </param>
        /// <param name="session"> the owning session </param>
        internal QueueSender(IDestination destination, ISICoreConnection coreConnection, Session session)
            : base(destination, coreConnection, session)
        {
            // The try only pairs the entry trace with an exit trace; the base constructor has
            // already run before it, so a failure there is never traced here.
            try
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "ctor() " );

                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "ctor(): destination = " + destination);
                    Tr.Debug(tc, "ctor(): coreConnection = "  + coreConnection);
                    Tr.Debug(tc, "ctor(): session = "  + session);
                }
            }
            finally
            {
                // Tested afresh rather than remembered from entry, so if tracing is switched on
                // between the two, an exit may be written without its entry.
                if (tc.EntryEnabled) Tr.Exit(tc, "ctor() ");
            }
        }


        /// <summary>
        /// Gets the queue associated with this queueSender.
        /// </summary>
        /// <returns>the queue associated with this queueSender.
        /// </returns>
        public IQueue Queue
        {
            get
            {
                try
                {
                    if (tc.EntryEnabled) Tr.Entry(tc, "Queue.get()" );

                    // Checked before the destination is read, so a closed sender throws instead of
                    // returning its queue.
                    CheckClosed();

                    // Only a queue can be cast here; a non-queue destination given to the base
                    // constructor makes this cast throw InvalidCastException.
                    IQueue result = (IQueue)this.Destination;

                    if (tc.DebugEnabled) Tr.Debug(tc, "Queue.get(): returns " + result);

                    return result;
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "Queue.get()");
                }
            }
        }

        /// <summary>
        /// Sends a message to a queue for an unidentified message producer.
        ///
        /// <p>Typically, a message producer is assigned a queue at creation time;
        /// however the Send method's queue parameter allows an unidentified queue
        /// sender to send messages to varying queues.
        /// </summary>
        /// <param name="queue"> the queue to which this message is sent </param>
        /// <param name="message"> the message to be sent </param>
        public void Send(IQueue queue, IMessage message)
        {
            try
            {
                // The entry trace is written before the arguments are logged, so the debug lines
                // appear between entry and exit.
                if (tc.EntryEnabled) Tr.Entry(tc, "Send(IQueue, IMessage)");

                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "Send(IQueue, IMessage): queue = " + queue);
                    Tr.Debug(tc, "Send(IQueue, IMessage): message = " + message);
                }

                // All checking and sending is left to the base class; this override adds only
                // tracing, so a failure reaches the caller after the exit trace.
                base.Send(queue, message);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "Send(IQueue, IMessage)");
            }
        }

        /// <summary>
        /// Sends a message to a queue for an unidentified message producer,
        /// specifying delivery mode, priority and time to live.
        ///
        /// <p>Typically, a message producer is assigned a queue at creation time;
        /// however the Send method's queue parameter allows an unidentified queue
        /// sender to send messages to varying queues.
        /// </summary>
        /// <param name="queue"> the queue to which this message is sent </param>
        /// <param name="message"> the message to be sent </param>
        /// <param name="deliveryMode"> The delivery mode to use </param>
        /// <param name="priority"> The priority for this message </param>
        /// <param name="timeToLive"> The message's lifetime (in milliseconds) </param>
        public void Send(IQueue queue, IMessage message, DeliveryMode deliveryMode, int priority, long timeToLive)
        {
            try
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Send(IQueue, IMessage, DeliveryMode, int, long)");

                if (tc.DebugEnabled)
                {
                    // These lines reuse the label of the two-argument overload, so trace output
                    // from both overloads is told apart by the entry and exit lines.
                    Tr.Debug(tc, "Send(IQueue, IMessage): queue = " + queue);
                    Tr.Debug(tc, "Send(IQueue, IMessage): message = " + message);
                    Tr.Debug(tc, "Send(IQueue, IMessage): deliveryMode = " + deliveryMode);
                    Tr.Debug(tc, "Send(IQueue, IMessage): priority = " + priority);
                    Tr.Debug(tc, "Send(IQueue, IMessage): timeToLive = " + timeToLive);
                }

                // Delivery mode, priority and lifetime are passed on unchanged; any range checks
                // on them are left to the base class.
                base.Send(queue, message, deliveryMode, priority, timeToLive);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "Send(IQueue, IMessage, DeliveryMode, int, long)");
            }
        }



        /// <summary>
        /// Static, so every sender shares one trace component and one enabled state.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(QueueSender),
													   "XmsExternal",
													   "IBM.XMS.NLS.CWSIAXMSMessages");


    }
}
