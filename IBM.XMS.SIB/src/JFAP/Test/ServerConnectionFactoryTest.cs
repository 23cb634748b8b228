/*
 * Checks that the shared ServerConnectionFactory.Instance can listen on a TCP and an HTTP
 * endpoint, be disposed, and then listen on both endpoints again. After the last Dispose, the TCP
 * endpoint must refuse connections.
 */
using System;
using System.Net;
using System.Net.Sockets;
using NUnit.Framework;
using IBM.XMS.Comms;

namespace IBM.XMS.SIB.JFAP.Test
{
    /// <summary>
    /// ServerConnectionFactory.Dispose, as a server that stops and starts again uses it: every
    /// listener ends and its endpoint can be listened on again.
    /// </summary>
    [TestFixture]
    public class ServerConnectionFactoryTest
    {
        [Test]
        public void DisposeEndsEveryListenerAndFreesItsEndpoint()
        {
            // Listeners bound to port 0 get free ports chosen by the operating system. They are
            // stopped at once, so the factory can listen on those endpoints.
            TcpListener one = new TcpListener(IPAddress.Loopback, 0), two = new TcpListener(IPAddress.Loopback, 0);
            one.Start();
            two.Start();
            IPEndPoint tcp = (IPEndPoint)one.LocalEndpoint, http = (IPEndPoint)two.LocalEndpoint;
            one.Stop();
            two.Stop();
            NewConversationEventHandler ignored = delegate { };
            // The second round listens on the same endpoints that the first Dispose should have
            // freed.
            for (int round = 0; round < 2; round++)
            {
                ServerConnectionFactory.Instance.ListenOn(tcp, ignored, null, TransportChain.TCP);
                ServerConnectionFactory.Instance.ListenOn(http, ignored, null, TransportChain.HTTP);
                ServerConnectionFactory.Instance.Dispose();
            }
            try
            {
                // A refused connection throws SocketException, which is the passing case.
                new TcpClient().Connect(tcp);
                Assert.Fail("the TCP listener still accepts after Dispose");
            }
            catch (SocketException)
            {
            }
        }
    }
}
