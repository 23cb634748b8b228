using IBM.XMS.Util;

namespace IBM.XMS.SIB.JFAP
{
	/// <summary>
	/// The reply to a request/reply exchange, as filled in by ExchangeReceiveListener.
	/// </summary>
	class ReplyData
	{
		public IByteBuffer data;
		public JFAPSegmentType segmentType;
		public ushort requestNumber;
		public IoPriority priority;
	}
}
