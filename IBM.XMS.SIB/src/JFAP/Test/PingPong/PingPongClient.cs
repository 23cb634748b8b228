using System;
using System.Net;
using System.Threading;
using System.Collections;

using NUnit.Framework;

using IBM.XMS.Util;
using IBM.XMS.Util.Test;
using IBM.XMS.Core;
using IBM.XMS.Comms;

namespace IBM.XMS.SIB.JFAP.Test.PingPong
{
    /// <summary>
    /// Summary description for PingPongClient.
    /// </summary>
    public class PingPongClient : IConversationReceiveListener, IReceiveListener
    {
        /// <summary>
        /// Request numbers are taken modulo this limit so they fit in a ushort; 65536 maps back to
        /// 0, which is then skipped.
        /// </summary>
        private const uint reqNumLimit_ = 65536;

        private IConversation conv_;
        private RandomMessageGenerator randMsgGen_;
        private Hashtable outstandingMsgs_;
        /// <summary>
        /// All reads and writes from the send path and the receive callback go through this
        /// synchronized wrapper, since replies arrive on another thread.
        /// </summary>
        private Hashtable syncOutstandingMsgs_;
        private int outstandingMsgsCount_;

        // messaging stats
        private int msgMatchCount_;
        private int msgMismatchCount_;
        private int msgsSentCount_;
        internal int MsgsSent
        {
            get { return msgsSentCount_; }
        }

        private bool goForever = false;

        private int reqNumGen_;
        /// <summary>
        /// Returns a request number in 1..65535, wrapping after 65535 and never returning 0.
        /// Interlocked keeps it unique across concurrent senders until it wraps.
        /// </summary>
        private ushort NextRequestNumber()
        {
            ushort nextNum;
            do
            {
                // Casting to uint before the modulo keeps the result non-negative even after the
                // int counter overflows past int.MaxValue.
                nextNum = (ushort)((uint)Interlocked.Increment(ref reqNumGen_) % reqNumLimit_);
            }
            while (0 == nextNum);
            return nextNum;
        }

        /// <summary>
        /// Negative heartbeat or size values leave the conversation defaults alone, and they are
        /// applied only when this is the first conversation on its connection.
        /// </summary>
        private void Init(System.Net.IPEndPoint remoteHost, int heartbeatInterval, int maxTransmissionSize, TransportChain transportType)
        {
            // create a table for our outstanding messages
            outstandingMsgs_ = new Hashtable();
            syncOutstandingMsgs_ = Hashtable.Synchronized(outstandingMsgs_);

            // create a client conversation to the remote end
            conv_ =  ClientConversationFactory.Instance.Connect(remoteHost, this, transportType);

            // update the heartbeat/transmission size if we've got a new conversation
            if (conv_.First)
            {
                if (heartbeatInterval >= 0)
                    conv_.HeartbeatInterval = heartbeatInterval;
                if (maxTransmissionSize >= 0)
                    conv_.MaxTransmissionSize = maxTransmissionSize * 1024; // conv_.MaxTransmissionSize is in bytes, so convert from kb
            }
        }

        /// <summary>
        /// ctor for continuous pingpong client
        /// </summary>
        /// <param name="remoteHost"></param>
        public PingPongClient(System.Net.IPEndPoint remoteHost, int heartbeatInterval, int maxTransmissionSize, bool largeMessagesOnly, TransportChain transportType)
        {
            Init(remoteHost, heartbeatInterval, maxTransmissionSize, transportType);
            // Priorities 0..15 are requested; this constructor widens the upper bound by one, so
            // 15 itself can be generated.
            randMsgGen_ = new RandomMessageGenerator(0, 15, largeMessagesOnly);
            // if we're using the default max message size, don't reset it in the message generator
            if (maxTransmissionSize > 0)
                randMsgGen_.MaxMessageSize = (1024*4) * maxTransmissionSize;
        }

        public void Send(int msgCount)
        {
            SendRandomMsgs(msgCount);
        }

        /// <summary>
        /// ctor for explicit message pingpong client
        /// </summary>
        /// <param name="remoteHost"></param>
        /// <param name="seed"></param>
        /// <param name="msgCount"></param>
        public PingPongClient(System.Net.IPEndPoint remoteHost, int seed, int msgCount, int heartbeatInterval, int maxTransmissionSize, bool largeMessagesOnly, TransportChain transportType)
        {
            Init(remoteHost, heartbeatInterval, maxTransmissionSize, transportType);
            // With a fixed seed, the same message types, lengths and contents are produced on
            // every run. The exception is the IdNumber, which comes from a process-wide counter.
            randMsgGen_ = new RandomMessageGenerator(seed, 0, 15, largeMessagesOnly);
            // if we're using the default max message size, don't reset it in the message generator
            if (maxTransmissionSize > 0)
                randMsgGen_.MaxMessageSize = (1024*4) * maxTransmissionSize;

            SendRandomMsgs(msgCount);
        }

        public void Shutdown()
        {
            if (conv_ != null)
            {
                conv_.Close();
                conv_.Dispose();
            }
        }
        
        /// <summary>
        /// Every echoed message is matched to its original by IdNumber. Replies that match nothing
        /// outstanding are ignored.
        /// </summary>
        void IReceiveListener.OnNewData(IByteBuffer buffer, 
                                JFAPSegmentType segmentType, 
                                ushort requestNumber,
                                IoPriority priority,
                                IConversation conversation,
                                bool pooledBufferHint,
                                bool partOfExchange,
                                object state)                        
        {
            Assert.IsNotNull(buffer);
            Assert.IsTrue(buffer.NumberRemaining > 0);
           
            Message recvdMsg = null;
            recvdMsg = new Message(buffer.ByteArray,
                                   buffer.Position,
                                   buffer.NumberRemaining);

            // search for the original message
            Message sentMsg = (Message)syncOutstandingMsgs_[recvdMsg.IdNumber];
            if (sentMsg != null)
            {
                // remove the received message out of the hash table, since
                // had we left it in, the server could have gotten out of sync
                // with us because it would be 1 message behind us.
                syncOutstandingMsgs_[recvdMsg.IdNumber] = null;

                if (sentMsg.Equals(recvdMsg) == false)
                {
                    Interlocked.Increment(ref msgMismatchCount_);
                }
                else
                {
                    int matched = Interlocked.Increment(ref msgMatchCount_);

                    if ((matched % 10) == 0)
                    {
                        Console.WriteLine("Matched {0} messages.", matched);
                    }
                
                }

                // This assert runs after the counters are updated, so a mismatch is counted before
                // the test fails.
                Assert.AreEqual(
                    sentMsg,
                    recvdMsg,
                    String.Concat(
                        "Messages do not match. Messages mismatch count ",
                        msgMismatchCount_.ToString(),
                        ".")
                    );

                // reduce the number of outstanding messages
                Interlocked.Decrement(ref outstandingMsgsCount_);
                // In continuous mode each matched echo triggers one more send, keeping a constant
                // number of messages in flight.
                if (goForever)
                    SendRandomMsgs(1);
            }
        }

        void IReceiveListener.OnError(SIConnectionLostException exception,
                              JFAPSegmentType segmentType,
                              ushort requestNumber,
                              IoPriority priority,
                              IConversation conversation,
                              object state)
        {
            Console.WriteLine("Client.OnError() Exception : {0}", exception);
            Assert.Fail("An exception occurred: " + exception);
        }

        IByteBuffer IConversationReceiveListener.OnBadEyeCatcherReceived()
        {
            return null;
        }

        private void SendRandomMsgs(int numToSend)
        {
            for (int i = 0; i < numToSend; i++)
            {
                // generate the next random message to send
                Message msgToSend = randMsgGen_.Generate();
                int msgKey = msgToSend.IdNumber;

                // increment the count of sent messages
                Interlocked.Increment(ref msgsSentCount_);

                // remember this message in case we get it back
                syncOutstandingMsgs_.Add(msgKey, msgToSend);

                // send it to the destination
                byte[] msgBytes = msgToSend.EncodedForm;
                // The message is stored before sending so that an echo arriving quickly finds it
                // in the table.
                IByteBuffer[] sendBuffers = { 
                    ByteBufferFactory.Instance.Make(msgBytes, 0, msgBytes.Length)
                };

                conv_.Send(
                    sendBuffers, 
                    JFAPSegmentType.JMCI_PINGPONG_REQUEST, 
                    NextRequestNumber(),
                    (IoPriority)msgToSend.Priority, 
                    false, 
                    this, 
                    null, 
                    null);

                // increment the count of outstanding messages
                Interlocked.Increment(ref outstandingMsgsCount_);
            }
        }
    }
}
