using IBM.XMS.Core;

namespace IBM.XMS.SIB.JFAP
{
	/// <summary>
	/// Told when a send has gone out on the link, or has failed.
	/// </summary>
	interface ISendListener
	{
		void OnSendComplete(int bytesTransferred, JFAPSegmentType segmentType, ushort requestNumber,
		                    IoPriority priority, IConversation conversation, bool pooledBufferHint, object state);

		void OnError(SIConnectionLostException exception, JFAPSegmentType segmentType, ushort requestNumber,
		             IoPriority priority, IConversation conversation, object state);
	}
}
