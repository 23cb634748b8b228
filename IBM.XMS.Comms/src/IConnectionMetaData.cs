namespace IBM.XMS.Comms
{
	/// <summary>
	/// Summary description for IConnectionMetaData.
	/// </summary>
	public interface IConnectionMetaData
	{
		/// <summary>
		/// Identifies which transport chain the connection was built on.
		/// </summary>
		TransportChain ChainName { get; }
		bool IsInbound { get; }
		bool ContainsSSLChannel();
		bool ContainsHTTPTunnelChannel();
		bool IsTrusted { get; }
	}
}
