using IBM.XMS.Comms;

namespace IBM.XMS.SIB.JFAP
{
	/// <summary>
	/// Fixed details of the link a conversation runs on.
	/// </summary>
	interface IConversationMetaData
	{
		TransportChain ChainName { get; }
		bool IsInbound { get; }
		bool IsTrusted { get; }
		bool ContainsSSLChannel();
		bool ContainsHTTPTunnelChannel();
	}
}
