using IBM.XMS.Util;

namespace IBM.XMS.Comms.Channels
{
	/// <summary>
	/// Builds an HttpChannel from two connections created by a socket or secure-socket factory.
	/// </summary>
	internal class HttpChannelFactory : ChannelFactory
	{
		/// <summary> Trace support.</summary>
		private static readonly TraceComponent tc =	Tr.Register(typeof(HttpChannelFactory),
			"XmsComms",
			"IBM.XMS.NLS.CWSICMessages");


		/// <summary> 
		/// This is the ChannelFactory we will use to obtained contained IChannel
		/// objects
		/// </summary>
		private ChannelFactory channelFactory;

		public HttpChannelFactory(SocketChannelFactory channelFactory)
		{
			this.channelFactory = channelFactory;
		}

		public HttpChannelFactory(SecureSocketChannelFactory channelFactory)
		{
			this.channelFactory = channelFactory;
		}

		public override IChannel CreateChannel()
		{
			// We want two channels, one for sending and the other for receiving
			IChannel schannel = channelFactory.CreateChannel();
			// Each call creates a fresh pair of connections, so separate HttpChannels never share
			// a connection.
			IChannel rchannel = channelFactory.CreateChannel();

			// Now that we have them, we have the wrapper pass them back
			// The factory should not keep a reference to these channels
			return new HttpChannel(schannel, rchannel);
		}
	}
}
