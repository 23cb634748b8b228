namespace IBM.XMS.SIB.JFAP
{
	/// <summary>
	/// One outstanding request of a conversation: who gets its reply and with which state.
	/// </summary>
	interface IRequestTableEntry
	{
		IReceiveListener ReceiveListener { get; }
		ISendListener SendListener { get; }
		object State { get; }
	}
}
