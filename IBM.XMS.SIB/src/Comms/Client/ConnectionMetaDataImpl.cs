/*
 * Combines a conversation's metadata with the link's CAT handshake properties for callers of
 * ClientSideConnection.MetaData, which builds a new instance on each read. Every query is passed
 * straight to the conversation metadata except RequiresNonJavaBootstrap, which is a constant.
 */
namespace IBM.XMS.SIB.Comms.Client
{
	using IBM.XMS.SIB.JFAP;
    using IBM.XMS.Comms;

	/// <remarks>Meta Data class</remarks>
	class ConnectionMetaDataImpl : IConnectionMetaData
	{
		IConversationMetaData conversationMetaData_;
		CATHandshakeProperties handshakeProperties_;

		/// <remarks>IConnectionMetaData method</remarks>
		public virtual TransportChain ChainName
		{
			get
			{
				return conversationMetaData_.ChainName;
			}
		}

		/// <remarks>IConnectionMetaData method</remarks>
		public virtual bool IsInbound
		{
			get
			{
				return conversationMetaData_.IsInbound;
			}
		}

		/// <summary>
		/// Constructs the MetaData. Called when connecting.
		/// </summary>
		/// <param name="conversationMetaData">Conversation meta data</param>
		/// <param name="handshakeProperties">Handshake properties</param>
		public ConnectionMetaDataImpl(IConversationMetaData conversationMetaData,
									  CATHandshakeProperties handshakeProperties)
		{
			// Neither argument is checked, so a null conversationMetaData makes every delegating
			// member throw when used.
			conversationMetaData_ = conversationMetaData;
			handshakeProperties_ = handshakeProperties;
		}

		/// <remarks>IConnectionMetaData method</remarks>
		public virtual bool ContainsSSLChannel()
		{
			return conversationMetaData_.ContainsSSLChannel();
		}

		/// <remarks>IConnectionMetaData method</remarks>
		public virtual bool ContainsHTTPTunnelChannel()
		{
			return conversationMetaData_.ContainsHTTPTunnelChannel();
		}

		/// <remarks>IConnectionMetaData method</remarks>
		public virtual bool IsTrusted
		{
			get
			{
				return conversationMetaData_.IsTrusted;
			}
		}

		/// <remarks>IConnectionMetaData method</remarks>
		public virtual bool RequiresNonJavaBootstrap
		{
			get
			{
				// Always true, regardless of the stored handshake properties and of
				// ClientSideConnection.SupportsNonJavaBootstrap.
				return true;
			}
		}
	}
}
