/*
 * Runs the shared channel tests over an HTTP channel built from two TCP sockets connected to the
 * same endpoint. It pairs that channel with an inbound invoker that needs two accepted sockets,
 * and checks that an inbound receive ends once the client disconnects.
 */
using System.Net.Sockets;
using System.Threading;

using IBM.XMS.Util;

using NUnit.Framework;

namespace IBM.XMS.Comms.Channels.Test
{
  [TestFixture]
  public class HttpChannelTest : ChannelTest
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
      ISocket sock;
      ISocket sock2;

      try
      {
        // Two sockets are opened because the inbound HTTP invoker for this fixture reports two
        // required sockets.
        sock = SocketFactory.CreateSocket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
        sock2 = SocketFactory.CreateSocket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
        sock.Connect(endPoint);
        sock2.Connect(endPoint);
        
        SocketBasedChannel ckim = new SocketBasedChannel(sock);
        SocketBasedChannel ri = new SocketBasedChannel(sock2);
        channel = new HttpChannel(ckim, ri);
      }
      catch(SocketException e)
      {
        // A failed connect fails the test here, so the channel is never assigned.
        Assert.Fail("Could not connect channel: " + e);
      }
    }

    protected override void CreateInboundChannelInvoker()
    {
      inboundChannel = new InboundHttpChannelInvoker(portNum);
    }

    /// <summary>
    /// Once the client has disconnected, a receive on the inbound channel with nothing buffered
    /// returns 0 instead of polling for ever.
    /// </summary>
    [Test]
    public void InboundReceiveEndsWhenClientDisconnects()
    {
      // Disposing the client channel first leaves nothing buffered, so 0 transferred is the only
      // expected result.
      channel.Dispose();
      Thread thread = inboundChannel.Receive(new byte[count], 0, count);
      Assert.IsTrue(thread.Join(TIMEOUTTIME), "The inbound receive did not return after the client disconnected.");
      Assert.AreEqual(0, inboundChannel.Transferred);
    }
  }
}
