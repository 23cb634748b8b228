/*
 * Declares what a conversation offers: its identity and attachments, link details and settings,
 * lifecycle calls, and two ways to send. Send hands data to the link and reports through optional
 * receive and send listeners, which get the caller's state back. RequestReplyExchange returns the
 * reply as ReplyData. Each way has one overload for a single buffer and one for an array of
 * buffers.
 */
using System;
using IBM.XMS.Util;

namespace IBM.XMS.SIB.JFAP
{
	/// <summary>
	/// A conversation: one logical, multiplexed request/reply stream on a shared JFAP link
	/// (implemented by ConversationImpl).
	/// </summary>
	interface IConversation : IDisposable
	{
		bool First { get; }
		int Id { get; }
		object Attachment { get; set; }
		object LinkLevelAttachment { get; set; }
		IConversationMetaData MetaData { get; }
		int HeartbeatInterval { get; set; }
		int MaxTransmissionSize { get; set; }
		IConversation[] ConversationsSharingSameLink { get; }
		IConnectionClosedListener ConnectionClosedListener { set; }

		void Activate();
		void HandshakeComplete();
		void Close();
		IConversation Clone(IConversationReceiveListener defRecvListener);
		bool SharesSameLinkAs(IConversation conv);
		void RegisterDefaultReceiveListener(IConversationReceiveListener defReceiveListener);

		/// <summary>
		/// The segment type, request number and priority given here are parameters of the
		/// IReceiveListener and ISendListener callbacks too.
		/// </summary>
		void Send(IByteBuffer data, JFAPSegmentType segmentType, ushort requestNumber, IoPriority priority,
		          bool pooledBufferHint, IReceiveListener recvListener, ISendListener sendListener, object state);
		void Send(IByteBuffer[] data, JFAPSegmentType segmentType, ushort requestNumber, IoPriority priority,
		          bool pooledBufferHint, IReceiveListener recvListener, ISendListener sendListener, object state);

		ReplyData RequestReplyExchange(IByteBuffer data, JFAPSegmentType segmentType, ushort requestNumber,
		                               IoPriority priority, bool pooledBufferHint);
		ReplyData RequestReplyExchange(IByteBuffer[] data, JFAPSegmentType segmentType, ushort requestNumber,
		                               IoPriority priority, bool pooledBufferHint);
	}
}
