/*
 * Runs the shared ChannelTest scenarios over an HTTP tunnel stack. CreateChannel connects two TCP
 * sockets to the fixture's endpoint, wraps each in a SocketBasedChannel, joins them in an
 * HttpChannel and wraps that in an HttpTunnelChannel. The inbound invoker builds the matching
 * server stack from two accepted sockets. Further methods check sends begun while another send is
 * running, and exchanges with a DumbHttpListener that replaces the inbound side on the same port.
 */
using System;
using System.Text;
using System.Net.Sockets;
using IBM.XMS.Util;
using NUnit.Framework;
using IBM.XMS.Comms;
using IBM.XMS.Comms.Channels;

namespace IBM.XMS.Comms.Channels.Test
{
    [TestFixture]
    public class HttpTunnelChannelTest : ChannelTest
    {
        [SetUp]
        public override void SetUp()
        {
            base.SetUp();
        }

        [TearDown]
        public override void TearDown()
        {
            base.TearDown();
        }

        protected override void CreateChannel()
        {
            try
            {
                // Both sockets must connect before any channel is built; a SocketException from
                // either fails the test with its text.
                ISocket sendSocket = SocketFactory.CreateSocket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                ISocket receiveSocket = SocketFactory.CreateSocket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                sendSocket.Connect(endPoint);
                receiveSocket.Connect(endPoint);
                SocketBasedChannel sendChannel = new SocketBasedChannel(sendSocket);
                SocketBasedChannel receiveChannel = new SocketBasedChannel(receiveSocket);
                HttpChannel httpChannel = new HttpChannel(sendChannel, receiveChannel);
                channel = new HttpTunnelChannel(httpChannel);
            }
            catch (SocketException ex)
            {
                Assert.Fail("Could not connect channel: " + ex);
            }
        }

        protected override void CreateInboundChannelInvoker()
        {
            inboundChannel = new InboundHttpTunnelChannelInvoker(portNum);
        }

        /// <summary>
        /// A send begun while another is running is queued; ending it at once must wait for it
        /// and send only its own range of the buffer.
        /// </summary>
        [Test, Timeout(20000)]
        public void ExerciseQueuedSendFromOffset()
        {
            byte[] serverBuffer = new byte[count];
            byte[] serverBuffer2 = new byte[count];
            IAsyncResult serverResult = inboundChannel.BeginReceive(serverBuffer, 0, count - 1);
            IAsyncResult serverResult2 = inboundChannel.BeginReceive(serverBuffer2, 0, count - 1);
            // Both sends start at offset 1 with count - 1 bytes, so with count 10 each carries
            // buffer[1] to buffer[9], and each server receive asks for those 9 bytes.
            IAsyncResult first = channel.BeginSend(buffer, 1, count - 1, null, null);
            IAsyncResult second = channel.BeginSend(buffer, 1, count - 1, null, null);

            // The queued send is ended first, while the first may still be running, so EndSend
            // must wait for it; both must report count - 1.
            Assert.AreEqual(count - 1, channel.EndSend(second), "The queued send returned the wrong number.");
            Assert.AreEqual(count - 1, channel.EndSend(first), "The first send returned the wrong number.");
            // The handle of a completed send stays signalled for every later wait.
            Assert.IsTrue(first.AsyncWaitHandle.WaitOne(TIMEOUTTIME, false) && first.AsyncWaitHandle.WaitOne(TIMEOUTTIME, false));
            Assert.AreEqual(count - 1, inboundChannel.EndReceive(serverResult));
            Assert.AreEqual(count - 1, inboundChannel.EndReceive(serverResult2));
            // Only the second server buffer is compared, checking that the bytes received match
            // the caller's range from offset 1 rather than from 0.
            Assert.AreEqual(ToHex(buffer, 1, count - 1), ToHex(serverBuffer2, 0, count - 1));
        }


        public void ExerciseSendAgainstDumbListener()
        {
            // The inbound channel is disposed first so the DumbHttpListener can listen on the same
            // port.
            inboundChannel.Dispose();
            DumbHttpListener listener = new DumbHttpListener(portNum);
            listener.Listen();
            // Copies the first count bytes of the fixture's buffer as the expected message.
            byte[] msgBytes = new byte[count];
            for (int i = 0; i < count; i++)
                msgBytes[i] = buffer[i];
            SendOnChannel();
            // SendOnChannel runs the send; the transferred count it leaves must be positive and
            // equal count.
            Assert.IsTrue(transferred > 0, "In " + TIMEOUTTIME + " ms, no communication was made by the channel.");
            Assert.AreEqual(count, transferred, "The send method returned the wrong number.");
            //This is a convenience: lets us not have to count the bytes in the header
            Assert.AreEqual(Encoding.UTF8.GetString(msgBytes), Encoding.UTF8.GetString(listener.BytesReceived), "The listener did not get the right message.");
        }


        public void ExerciseReceiveAgainstDumbListener()
        {
            inboundChannel.Dispose();
            DumbHttpListener listener = new DumbHttpListener(portNum);
            listener.Listen();
            ReceiveOnChannel();
            // Keeps only the transferred prefix of buffer, so a 12-byte receive is compared as 12
            // bytes against everything the listener sent.
            byte[] truncatedBuffer = new byte[transferred];
            int i;
            for (i = 0; i < transferred; i++)
                truncatedBuffer[i] = buffer[i];
            byte[] bytes = listener.BytesSent;
            string expectedString = Encoding.UTF8.GetString(bytes);
            string answerString = "";
            // Any exception while decoding the received bytes fails the test with its text.
            try
            {
                answerString = Encoding.UTF8.GetString(truncatedBuffer);
            }
            catch (Exception ex)
            {
                Assert.Fail("The bytes we read could not be converted into a string: " + ex);
            }

            Assert.IsTrue(transferred > 0, "In " + TIMEOUTTIME + " ms, no communication was received by the channel.");
            Assert.IsNotNull(answerString, "Nothing was received by the client.");
            Assert.IsNotNull(bytes, "Nothing was sent by the server.");
            Assert.AreEqual(expectedString, answerString, "The listener did not get the right message.");
        }


    }

    internal class InboundHttpTunnelChannelInvoker : InboundChannelInvoker
    {
        internal InboundHttpTunnelChannelInvoker(int portNum) : base(portNum)
        {
        }

        /// <summary>
        /// Two, matching the two connections CreateChannel opens.
        /// </summary>
        public override int NumSocketsRequired
        {
            get { return 2; }
        }

        protected override void CreateInboundChannel(ISocket[] sockets)
        {
            // The first accepted socket becomes the send channel and the second the receive
            // channel, wrapped in an InboundHttpChannel and then an InboundHttpTunnelChannel.
            SocketBasedChannel sendChannel = new SocketBasedChannel(sockets[0]);
            SocketBasedChannel receiveChannel = new SocketBasedChannel(sockets[1]);
            InboundHttpChannel httpChannel = new InboundHttpChannel(sendChannel, receiveChannel);
            channel = new InboundHttpTunnelChannel(httpChannel);
        }
    }
}
