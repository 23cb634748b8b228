/*
 * Runs the shared ChannelTest scenarios over a single plain TCP connection: the client connects
 * one stream socket and wraps it in a SocketBasedChannel, and the inbound invoker wraps its one
 * accepted socket the same way.
 */
using System.Net.Sockets;
using IBM.XMS.Util;
using NUnit.Framework;
using IBM.XMS.Comms;
using IBM.XMS.Comms.Channels;

namespace IBM.XMS.Comms.Channels.Test
{
    [TestFixture]
    public class SocketChannelTest : ChannelTest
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
                // Uses the endpoint's address family so the socket matches an IPv4 or IPv6
                // endpoint; a failed connect fails the test with the exception text.
                ISocket socket = SocketFactory.CreateSocket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                socket.Connect(endPoint);
                channel = new SocketBasedChannel(socket);
            }
            catch (SocketException ex)
            {
                Assert.Fail("Could not connect socket: " + ex);
            }
        }

        protected override void CreateInboundChannelInvoker()
        {
            inboundChannel = new InboundSocketChannelInvoker(portNum);
        }
    }

    internal class InboundSocketChannelInvoker : InboundChannelInvoker
    {
        internal InboundSocketChannelInvoker(int portNum) : base(portNum)
        {
        }

        public override int NumSocketsRequired
        {
            // One socket, since a plain socket channel carries both directions.
            get { return 1; }
        }

        protected override void CreateInboundChannel(ISocket[] sockets)
        {
            channel = new SocketBasedChannel(sockets[0]);
        }
    }
}
