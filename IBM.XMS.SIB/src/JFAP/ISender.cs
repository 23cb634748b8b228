using IBM.XMS.Comms;

namespace IBM.XMS.SIB.JFAP
{
	/// <summary>
	/// Queues the send requests of one connection and drives them onto it (Sender_Interlocked).
	/// </summary>
	interface ISender
	{
		SendQueue Queue { get; }
		IoCompletionCallback SendCompleteCallback { set; }
		void AsyncSendHandler(SendRequest request);
	}
}
