/*
 * Builds the channel for an outbound connection by picking a concrete factory from the target's
 * transport chain and calling its CreateChannel; it also wraps an already open socket in a channel
 * for TCP or SSL. HTTP and HTTPS stack three factories, each given the one below it, so only the
 * outermost one is asked for the channel.
 */
using System;
using System.Net.Sockets;

namespace IBM.XMS.Comms
{
	public abstract class ChannelFactory
	{
		public static IChannel CreateOutboundChannel(
												ConnectionTarget target,
												String localAddress)
		{
			ChannelFactory factory;
        
			switch(target.chain)
			{
				case TransportChain.TCP:
					factory = new Channels.SocketChannelFactory(target, localAddress);
					break;

				case TransportChain.HTTP:
					Channels.SocketChannelFactory innerFactory =
						new Channels.SocketChannelFactory(target, localAddress);

					Channels.HttpChannelFactory middleFactory = 
						new Channels.HttpChannelFactory(innerFactory);

					factory = new Channels.HttpTunnelChannelFactory(middleFactory);

                    break;

                case TransportChain.SSL:
                    factory = new Channels.SecureSocketChannelFactory(target, localAddress);
                    break;

                // HTTPS repeats the HTTP stack with a secure socket factory at the bottom.
                case TransportChain.HTTPS:
                    Channels.SecureSocketChannelFactory innerFactory2 =
                        new Channels.SecureSocketChannelFactory(target, localAddress);

                    Channels.HttpChannelFactory middleFactory2 = 
                        new Channels.HttpChannelFactory(innerFactory2);

                    factory = new Channels.HttpTunnelChannelFactory(middleFactory2);

                    break;

                // Any chain not listed falls back to a plain socket factory, as TCP does.
                default:
					factory = new Channels.SocketChannelFactory(target, localAddress);
					break;
			}

			return factory.CreateChannel();
		}

		public static IChannel CreateSocketChannel(TransportChain transport,
												   ISocket socket)
		{
			// Only TCP and SSL get a channel; any other transport returns null.
			IChannel channel = null;
			
			if (transport == TransportChain.TCP)
				channel = new Channels.SocketBasedChannel(socket);
            else if (transport == TransportChain.SSL)
                channel = new Channels.SecureSocketChannel(socket, null);

			return channel;
		}

		public abstract IChannel CreateChannel();
	}
}
