/*
 * Validates connection requests and passes them to a ClientConnectionTracker, which shares
 * connections per target. The static Instance gives one process-wide factory and tracker, but the
 * public constructor lets callers create other factories, each with its own tracker.
 */
using System;
using System.Net;
using IBM.XMS.Comms;
using IBM.XMS.Core;

namespace IBM.XMS.SIB.JFAP 
{
	class ClientConversationFactory 
	{
		private static ClientConversationFactory instance_ = new ClientConversationFactory();
		
		// Public static accessor
		public static ClientConversationFactory Instance 
		{
			get { return instance_; }
		}

		// Client connection tracking
		internal ClientConnectionTracker tracker_ = new ClientConnectionTracker();

		public ClientConversationFactory()
		{
		}

		/// <summary>
		/// Delegates with empty properties (no comms properties, no local address).
		/// </summary>
		public IConversation Connect(EndPoint remoteHost, IConversationReceiveListener conversationReceiveListener,
									 TransportChain transport)
		{
			return Connect(remoteHost, conversationReceiveListener, transport, new SICoreConnectionProperties());
		}

		/// <summary>
		/// Checks run in order: null host, null listener, Unknown transport, then the host type.
		/// Any EndPoint that is not an IPEndPoint, such as a DnsEndPoint, is rejected with
		/// ArgumentException, because the tracker keys connections by IP endpoint.
		/// </summary>
		public IConversation Connect(EndPoint remoteHost, IConversationReceiveListener conversationReceiveListener, 
			                        TransportChain transport, SICoreConnectionProperties siProps)
		{
			if (remoteHost == null) throw new ArgumentNullException("remoteHost");
			if (conversationReceiveListener == null) throw new ArgumentNullException("conversationReceiveListener");
			if (transport == TransportChain.Unknown) throw new ArgumentOutOfRangeException("transport");

			IPEndPoint inetRemoteHost = remoteHost as IPEndPoint;
			if (inetRemoteHost == null)
			{
				throw new ArgumentException("remoteHost must be an IPEndPoint!");
			}

			return tracker_.Connect(inetRemoteHost, conversationReceiveListener, transport, siProps);
		}
	}
}
