namespace IBM.XMS.SIB.Comms.Client
{
	using System.Threading;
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
		/// Atomic increment, so concurrent callers each receive a distinct ID. Past
		/// int.MaxValue it wraps to negative.
		/// </summary>
		public int NextTransactionId()
		{
			return Interlocked.Increment(ref lastTransactionId_);
		}
#endregion
	}
}
