namespace IBM.XMS.SIB.Comms.Client
{
	using IBM.XMS;
	using IBM.XMS.SIB.JFAP;

	/// <remarks>This class represents link level state for JFAP conversations</remarks>
	sealed class ClientLinkLevelState : ILinkLevelState
	{
		/// <summary>
		/// Starts at 0, so the first transaction ID is 1.
		/// </summary>
		private int lastTransactionId_ = 0;

		private CATHandshakeProperties catHandshakeProperties_;

#region Public methods

		public ClientLinkLevelState()
		{
			catHandshakeProperties_ = new CATHandshakeProperties();
		}

		/// <remarks>ILinkLevelState method</remarks>
		public IHandshakeProperties HandshakeProperties
		{
			get
			{
				return catHandshakeProperties_;
			}
		}

		/// <summary>
		/// Pre-increment with no lock, so concurrent callers can receive the same ID. Past
		/// int.MaxValue it wraps to negative in an unchecked context.
		/// </summary>
		public int NextTransactionId()
		{
			return ++lastTransactionId_;
		}
#endregion
	}
}
