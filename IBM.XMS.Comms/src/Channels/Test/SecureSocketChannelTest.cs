/*
 * Sets up the channel tests over SSL: the server-side invoker creates its single socket through
 * SecureSocketChannelFactory for an SSL ConnectionTarget on the endpoint, and wraps the accepted
 * socket in a SecureSocketChannel.
 */
using System;
using System.Net;
using System.Net.Sockets;
using IBM.XMS.Util;
using NUnit.Framework;
using IBM.XMS.Comms;
using IBM.XMS.Comms.Channels;

namespace IBM.XMS.Comms.Channels.Test
{
    internal class SecureSocketChannelTest : ChannelTest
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
                // Builds an SSL ConnectionTarget for the fixture's endpoint; any exception, socket
                // or otherwise, fails the test with its text.
                TransportChain chain = TransportChain.SSL;
                ConnectionTarget connectionTarget = new ConnectionTarget(endPoint, chain);
            }
            catch (SocketException ex)
            {
                Assert.Fail("Socket connect exception: " + ex);
            }
            catch (Exception ex)
            {
                Assert.Fail("Socket connect exception:" + ex);
            }
        }

        protected override void CreateInboundChannelInvoker()
        {
            inboundChannel = new InboundSecureSocketChannelInvoker(portNum);
        }
    }

    internal class InboundSecureSocketChannelInvoker : InboundChannelInvoker
    {
        internal InboundSecureSocketChannelInvoker(int portNum) : base(portNum)
        {
        }

        /// <summary>
        /// Builds a fresh ConnectionTarget for the endpoint passed in and uses it both to create
        /// the factory and as the target of the secure socket.
        /// </summary>
        protected override ISocket CreateSocket(IPEndPoint endPoint)
        {
            ConnectionTarget connectionTarget = new ConnectionTarget(endPoint, TransportChain.SSL);
            return new SecureSocketChannelFactory(connectionTarget).MakeSecureSocket(connectionTarget);
        }

        /// <summary>
        /// One socket serves both directions.
        /// </summary>
        public override int NumSocketsRequired
        {
            get { return 1; }
        }

        protected override void CreateInboundChannel(ISocket[] sockets)
        {
            channel = new SecureSocketChannel(sockets[0], null);
        }
    }
}
