namespace IBM.XMS.SIB.JFAP
{
	/// <summary>
	/// Told when the physical connection under a conversation has been closed.
	/// </summary>
	interface IConnectionClosedListener
	{
		void ConnectionClosed(object linkLevelAttachment);
	}
}
