namespace IBM.XMS.SIB
{
	using IBM.XMS.Core;

	/// <summary>
	/// The client end of a link to a messaging engine, as the TRM handshakes see it
	/// (ClientSideConnection).
	/// </summary>
	interface IClientConnection : ICommsConnection
	{
	}
}
