namespace IBM.XMS.SIB
{
	/// <summary>
	/// The component handshake (TRM bootstrap or attach) that ClientSideConnection.Connect runs
	/// once the link is up.
	/// </summary>
	interface IClientComponentHandshake
	{
		bool Connect(IClientConnection clientConnection);
	}
}
