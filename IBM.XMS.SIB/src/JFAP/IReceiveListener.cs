using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.SIB.JFAP
{
	/// <summary>
	/// Receives the data (or the error) that arrives for a conversation or for one request.
	/// </summary>
	interface IReceiveListener
	{
		void OnNewData(IByteBuffer data, JFAPSegmentType segmentType, ushort requestNumber, IoPriority priority,
		               IConversation conversation, bool pooledBufferHint, bool partOfExchange, object state);

		void OnError(SIConnectionLostException exception, JFAPSegmentType segmentType, ushort requestNumber,
		             IoPriority priority, IConversation conversation, object state);
	}
}
