using IBM.XMS.Util;

namespace IBM.XMS.SIB.JFAP
{
	/// <summary>
	/// The default receive listener of a conversation: gets everything no request is waiting for.
	/// </summary>
	interface IConversationReceiveListener : IReceiveListener
	{
		IByteBuffer OnBadEyeCatcherReceived();
	}
}
