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
		HTTPS = 4
	}
}
