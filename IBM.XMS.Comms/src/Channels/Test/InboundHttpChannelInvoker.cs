/*
 * Makes the inbound side wait for two accepted sockets and join them into an inbound HTTP channel.
 */
using System.Net.Sockets;

using NUnit.Framework;

namespace IBM.XMS.Comms.Channels.Test
{
  class InboundHttpChannelInvoker : InboundChannelInvoker
  {
    internal InboundHttpChannelInvoker(int portNum) : base(portNum) { }

    public override int NumSocketsRequired
    {
      get
      {
        return 2;
      }
    }

    /// <summary>
    /// sockets[0] and sockets[1] become the two halves, in that order.
    /// </summary>
    protected override void CreateInboundChannel(ISocket[] sockets)
    {
      SocketBasedChannel ckim = new SocketBasedChannel(sockets[0]);
      SocketBasedChannel ri = new SocketBasedChannel(sockets[1]);
      channel = new InboundHttpChannel(ckim, ri);
    }
  }
}
