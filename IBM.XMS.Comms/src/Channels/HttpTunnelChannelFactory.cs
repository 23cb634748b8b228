using IBM.XMS.Util;

namespace IBM.XMS.Comms.Channels
{
		/// <summary>
		/// This class is the makes an HttpTunnelChannel.
		/// </summary>
		internal class HttpTunnelChannelFactory : ChannelFactory
		{
				private static readonly TraceComponent tc = Tr.Register(typeof(HttpTunnelChannelFactory), "XmsComms", "IBM.XMS.NLS.CWSICMessages");
				/// <summary>
				/// This factory creates the underlying HttpChannel instances, and each one is
				/// wrapped in a new tunnel channel.
				/// </summary>
				private HttpChannelFactory channelFactory;

				/// <summary>
				/// This is the only constructor available.  A HttpChannelFactory must be supplied because it will be used
				/// later to create HttpChannels (and add "tunnel functionality" to the HttpChannels).
				/// </summary>
				/// <param name="channelFactory">A ChannelFactory </param>
				public HttpTunnelChannelFactory(HttpChannelFactory channelFactory)
				{
						this.channelFactory = channelFactory;
				}

				/// <summary>
				/// This the all important create method.
				/// </summary>
				/// <returns>IChannel See IBM.XMS.Comms.Channels.IChannel.</returns>
				public override IChannel CreateChannel()
				{
						// The cast throws InvalidCastException if the factory returns anything
						// other than an HttpChannel. Each channel gets its own HttpTunnelChannel,
						// whose constructor sends an initial poll.
						HttpChannel httpChannel = (HttpChannel) channelFactory.CreateChannel();
						return new HttpTunnelChannel(httpChannel);
				}
		}
}
