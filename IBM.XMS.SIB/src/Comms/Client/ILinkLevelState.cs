namespace IBM.XMS.SIB.Comms.Client
{
	/// <remarks>State kept per physical link (the conversation's LinkLevelAttachment).</remarks>
	interface ILinkLevelState
	{
		IHandshakeProperties HandshakeProperties { get; }
	}
}
