namespace IBM.XMS.SIB.Comms.Client
{
	using IBM.XMS.Core;

	/// <remarks>State a client communicator keeps on its conversation (the conversation's
	/// Attachment).</remarks>
	interface IConversationState
	{
		int ConnectionObjectID { get; set; }
		ICommsConnection CommsConnection { get; set; }
		ISICoreConnection ISICoreConnection { get; set; }
		ushort NextRequestNumber();
	}
}
