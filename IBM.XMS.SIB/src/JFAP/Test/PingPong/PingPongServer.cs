/*
 * Echo side of the ping-pong test. The constructor validates and stores the endpoint, heartbeat
 * and transmission size, converting kilobytes to bytes. Listen hands NewConversationEvent and
 * CloseConversationEvent to ServerConnectionFactory for that endpoint. Each new conversation is
 * recorded, configured if it reports First, and given this object as its default receive listener.
 * OnNewData then decodes each segment as a Message, re-encodes it, sends it back with the incoming
 * segment type, request number and priority, and counts it. Shutdown disposes the recorded
 * conversations and the factory, and MsgsProcessed exposes the count that IConversationTest polls.
 */
using System;
using System.Net;
using System.Collections;

using IBM.XMS.Util;
using IBM.XMS.Core;
using IBM.XMS.Comms;
using NUnit.Framework;

namespace IBM.XMS.SIB.JFAP.Test.PingPong
{
    // The second half of the client.  Will receive client messages
    // and echo them back to the client.
    public class PingPongServer : IConversationReceiveListener, IReceiveListener
    {
        // all the conversations belonging to this Server
        private IList conversations_;
        /// <summary>
        /// Every add and every enumeration goes through this synchronized wrapper rather than the
        /// underlying list.
        /// </summary>
        private IList syncConversations_;

        /// <summary>
        /// Incremented with Interlocked in OnNewData; read without locking through MsgsProcessed.
        /// </summary>
        private int msgsProcessedCount_;

        private IPEndPoint port_;

        /// <summary>
        /// -1 means not set. NewConversationEvent applies only values of 0 or more, leaving the
        /// conversation's own setting otherwise.
        /// </summary>
        private int heartbeatInterval_ = -1;
        private int maxTransmissionSize_ = -1;
        private TransportChain transportType_;

        public PingPongServer(
            IPEndPoint port, 
            int heartbeatInterval, 
            int maxTransmissionSize, 
            TransportChain transportType)
        {
            if (port == null)
                throw new ArgumentNullException("port");
            // Because negative values throw here, the check below always stores the passed
            // heartbeat.
            if (heartbeatInterval < 0)
                throw new ArgumentOutOfRangeException("heartbeatInterval", heartbeatInterval, "heartbeatInterval must be greater than or equal to 0.");
            
            if (heartbeatInterval >= 0)
                heartbeatInterval_ = heartbeatInterval;
            // Worked example: 4 becomes 4096 bytes, and 0 becomes 0. A negative value keeps -1, so
            // the size is never applied.
            if (maxTransmissionSize >= 0)
                maxTransmissionSize_ = maxTransmissionSize * (1024); // conv_.MaxTransmissionSize is in bytes, so convert from kb

            this.conversations_ = new ArrayList();
            this.syncConversations_ = ArrayList.Synchronized(conversations_);
            this.transportType_ = transportType;

            port_ = port;
            
            msgsProcessedCount_ = 0;
        }

        
        public void Listen()
        {
            // The factory calls back into the two handlers below for conversations opened or
            // closed on port_.
            ServerConnectionFactory.Instance.ListenOn(
                port_,
                new NewConversationEventHandler(NewConversationEvent),
                new CloseConversationEventHandler(CloseConversationEvent),
                transportType_);
            
            Console.WriteLine("Server listening on {0}", port_);
        }

        public void Shutdown()
        {
            Console.WriteLine("going to shut down " + this);
            try
            {
                // Each recorded conversation is disposed, then the factory singleton. Any
                // exception is printed and swallowed, so the caller's cleanup carries on.
                IEnumerator iter = syncConversations_.GetEnumerator();
                while (iter.MoveNext())
                {
                    Console.WriteLine("closing " + iter.Current);
                    ((IConversation)iter.Current).Dispose();
                }
                ServerConnectionFactory.Instance.Dispose();
            }
            catch (Exception e)
            {
                Console.WriteLine("bleeegh " + e);
            }
            Console.WriteLine("finished .hutting down");
        }

        IByteBuffer IConversationReceiveListener.OnBadEyeCatcherReceived()
        {
            return null;
        }

        void IReceiveListener.OnNewData(IByteBuffer buffer, 
                                JFAPSegmentType segmentType, 
                                ushort requestNumber,
                                IoPriority priority,
                                IConversation conversation,
                                bool pooledBufferHint,
                                bool partOfExchange,
                                object state)
        {
            // Decoding throws ArgumentOutOfRangeException if fewer than 12 bytes remain, which is
            // the Message header length.
            Message msg = new Message(
                buffer.ByteArray,
                buffer.Position,
                buffer.NumberRemaining);

            // echo it back
            byte[] encoded = msg.EncodedForm;
            IByteBuffer[] sendBuffers = { 
                ByteBufferFactory.Instance.Make(encoded)
            };
            // The client matches replies by the message id inside the payload; the request number
            // and priority are simply passed back.
            conversation.Send(
                sendBuffers, 
                segmentType, 
                requestNumber, 
                priority, 
                false, 
                null, 
                null, 
                null);

            // A message counts only once its echo Send has returned. The 10th, 20th and later
            // messages each print a progress line.
            int nowCount = System.Threading.Interlocked.Increment(ref msgsProcessedCount_);
            if (nowCount % 10 == 0)
            {
                Console.WriteLine("{0} messages processed.", nowCount);
            }
        }

        /// <summary>
        /// Assert.Fail throws on whatever thread delivered the error.
        /// </summary>
        void IReceiveListener.OnError(
            SIConnectionLostException exception,
            JFAPSegmentType segmentType,
            ushort requestNumber,
            IoPriority priority,
            IConversation conversation,
            object state)
        {
            Console.WriteLine("ick" + exception);
            Assert.Fail("An exception occured: " + exception);
        }


        /// <summary>
        /// The conversation is recorded before it is configured, so Shutdown disposes it even if
        /// configuration throws.
        /// </summary>
        private void NewConversationEvent(object sender, ConversationEventArgs args)
        {
            syncConversations_.Add(args.conversation);
            // Heartbeat and size are set only when the conversation reports First.
            if (args.conversation.First)
            {
                if (heartbeatInterval_ >= 0)
                    args.conversation.HeartbeatInterval = heartbeatInterval_;
                if (maxTransmissionSize_ >= 0)
                    args.conversation.MaxTransmissionSize = maxTransmissionSize_;
            }
                
            // Registered last, after the settings are applied.
            args.conversation.RegisterDefaultReceiveListener(this);
        }

        /// <summary>
        /// Only logs the event; the closed conversation stays in the list and is disposed again by
        /// Shutdown.
        /// </summary>
        private void CloseConversationEvent(object sender, ConversationEventArgs args)
        {
            Console.WriteLine("close conversation event from " + sender);
        }

        /// <summary>
        /// Polled by IConversationTest while the echo callbacks are still counting.
        /// </summary>
        public int MsgsProcessed
        {
            get { return msgsProcessedCount_; }
        }
    }
}
