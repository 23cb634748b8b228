namespace IBM.XMS.Comms
{
	/// <summary>
	/// The transport chain.
	/// </summary>
	public enum TransportChain : byte
	{
		/// <summary>
		/// Stored in a byte; HTTP and HTTPS are the tunnelled forms of TCP and SSL.
		/// </summary>
		Unspecified = 0,
		TCP = 1,
		SSL = 2,
		HTTP = 3,
		HTTPS = 4,

		// The names the SIB client (Trm, JFAP) and the API objects use for the same chains.
		Unknown = Unspecified,
		Tcp = TCP,
		TCPIP = TCP,
		Ssl = SSL,
		SECURE_SOCKET = SSL,
		Tunnel = HTTP,
		TunnelSsl = HTTPS,
		InboundBasicMessaging = Unspecified,
		BasicMessaging = TCP,
		SSLBasicMessaging = SSL,
		OutboundBasicMessaging = HTTP,
		SSLOutboundBasicMessaging = HTTPS,

		// Chains that only tell ClientConnectionTracker whether a link is secure or out of band;
		// no endpoint gives them.
		InboundSSLBoundOutboundSSLBound = 5,
		InboundSSLBoundOutboundSSLHostname = 6,
		InboundSSLBoundOutboundTCPBound = 7
	}
}
