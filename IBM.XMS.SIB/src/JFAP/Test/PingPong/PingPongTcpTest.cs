using System;
using System.Net;
using System.Threading;
using NUnit.Framework;
using IBM.XMS.Comms;
using IBM.XMS.Util.Test;

namespace IBM.XMS.SIB.JFAP.Test.PingPong
{
    /// <summary>
    /// The ping-pong pair over TCP on the loopback address: a server listening through
    /// ServerConnectionFactory echoes every message the client sends on its conversation. The
    /// transmission size is 8 KB, so the larger messages travel in segments.
    /// </summary>
    [TestFixture]
    public class PingPongTcpTest
    {
        private const int MessageCount = 20;
        private const int WaitMs = 10000;

        [Test]
        public void ServerEchoesEveryMessageOverTcp()
        {
            int port = RandomObjectGenerator.RandomPortNumber(new Random());
            IPEndPoint endPoint = new IPEndPoint(IPAddress.Loopback, port);
            PingPongServer server = new PingPongServer(endPoint, 300, 8, TransportChain.TCP);
            server.Listen();
            PingPongClient client = null;
            try
            {
                client = new PingPongClient(endPoint, 300, 8, false, TransportChain.TCP);
                // One message at a time: each is sent once the server has echoed the previous one.
                for (int i = 1; i <= MessageCount; i++)
                {
                    client.Send(1);
                    DateTime end = DateTime.Now.AddMilliseconds(WaitMs);
                    while (server.MsgsProcessed < i && DateTime.Now < end)
                    {
                        Thread.Sleep(10);
                    }
                    Assert.AreEqual(i, server.MsgsProcessed, "The server did not echo message " + i + ".");
                }
                Assert.AreEqual(MessageCount, client.MsgsSent);
            }
            finally
            {
                if (client != null)
                {
                    client.Shutdown();
                }
                server.Shutdown();
            }
        }
    }
}
