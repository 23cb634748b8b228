using System;
using IBM.XMS.Core;
using IBM.XMS.Util;
using IBM.XMS.Formats.MFP;
using IBM.XMS.SIB.JFAP;

namespace IBM.XMS.SIB.Comms.Client.ProxyQueue.Impl
{
	/// <summary>
	/// ConversationHelperImpl is the real implementation of IConversationHelper.
	/// 
	/// The actual implementation of this interface follows the bridge pattern
	/// (also referred to in an archaic fashion as the Handle/Body pattern).
	/// It has no knowledge of communications.  It delegates all communications
	/// to {@link JFAPClientCommunicator} which has the only knowledge of communications
	/// and acts as the handle in the pattern.
	/// </summary>
	internal sealed class ConversationHelperImpl
		: JFAPClientCommunicator, IConversationHelper
	{
		/// <summary>
		/// tc
		/// </summary>
		private static readonly TraceComponent
			tc = Tr.Register(typeof(ConversationHelperImpl),  
			"XmsSibComms", // resource bundle name
			"IBM.XMS.NLS.CWSICMessages"); // resource bundle class name

		/// <summary>
		/// conversation_
		/// </summary>
		private IBM.XMS.SIB.JFAP.IConversation conversation_;

		/// <summary>
		/// sessionId_
		/// </summary>
		private short sessionId_ = 0;

		/// <summary>
		/// connectionObjectId_
		/// </summary>
		private int connectionObjectId_;

		/// <summary>
		/// proxyQueueId_
		/// </summary>
		private short proxyQueueId_;

        /// <summary>
        /// Constructor
        /// </summary>
        public ConversationHelperImpl(IConversation conversation, short proxyQueueId)
		{
			if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "ctor()");

			if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "ctor(): conversation = " + conversation);
			if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "ctor(): proxyQueueId = " + proxyQueueId);

			if (conversation == null)
			{
				if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "ctor(): conversation == null");
				throw new ArgumentNullException("conversation");
			}

			conversation_ = conversation;
			proxyQueueId_ = proxyQueueId;
			// The same conversation is also handed to the base communicator, which performs all
			// the sending.
			Conversation = conversation;
            
			// The conversation's attachment must be a ClientConversationState, otherwise this cast
			// throws. The connection object id is captured once here and reused for every frame.
			ClientConversationState state = (ClientConversationState)conversation.Attachment;
			connectionObjectId_ = state.ConnectionObjectID;
            
			if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "ctor()");
		}

		/// <summary>
		/// Close the proxy queue and close down this session.
		/// </summary>
		public void CloseSession()
		{
			if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "CloseSession()");
            
			// Assert that we have a sessionId_, otherwise there's logical lunacy.
			if ((sessionId_ == 0) && tc.DebugEnabled)
			{
				IBM.XMS.Util.Tr.Debug(tc, "CloseSession(): sessionId_ = 0.  Invalid state!");
				throw new InvalidOperationException();
			}

			// Construct the message parameter data
			IByteBuffer buff = ByteBufferFactory.Instance.Make(4);
			// The connection object id is held as an int but written as a short, so values outside
			// the short range are truncated on the wire.
			buff.WriteShort((short)connectionObjectId_);
			buff.WriteShort(sessionId_);
			// Flip switches the buffer from writing to reading so the communicator sends exactly
			// the bytes written.
			buff.Flip();

			// The final true argument is passed through unchanged to the communicator on every
			// exchange in this class.
			ReplyData reply = RequestReplyExchange(
				buff, 
				JFAPSegmentType.CloseConsumerSessRequest,
				MessagePriority.Medium, 
				true);

			try
			{
				CheckCommandCompletionStatus(reply, JFAPSegmentType.CloseConsumerSessReply);
			}
			finally
			{
				// The reply buffer is released even when the status check throws, so the reply
				// data is not leaked.
				reply.data.Release();

				if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "CloseSession()");
			}
		}

		/// <summary>
		/// Deletes a set of messages from the remote queue.
		/// </summary>
		public void DeleteMessages(SIMessageHandle[] msgHandles, int tranId, MessagePriority priority)
		{
			if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "DeleteMessages()");

			// Assert that we have a sessionId_, otherwise there's logical lunacy.
			if ((sessionId_ == 0) && tc.DebugEnabled)
			{
				IBM.XMS.Util.Tr.Debug(tc, "DeleteMessages(): sessionId_ = 0.  Invalid state!");
				throw new InvalidOperationException();
			}

			if (msgHandles == null)
			{
				if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "DeleteMessages(): msgHandles = null.");
				throw new ArgumentNullException("msgHandles");
			}

			// Construct the message parameter data
			// size is:  connectionObjectId - short
			// sessionId - short
			// transactionId - int
			// size - int
			// count * messageHandle
			// 
			int size = 12;
			// Each handle takes 16 bytes: an 8-byte system message value plus the source UUID
			// bytes. This assumes the UUID array is 8 bytes long. For 3 handles the buffer is 12 +
			// 48 = 60 bytes.
			size += 16 * msgHandles.Length;

			IByteBuffer buff = ByteBufferFactory.Instance.Make(size);
			buff.WriteShort((short)connectionObjectId_);
			buff.WriteShort(sessionId_);
			// The field order here must match the size calculation above: connection object id,
			// session id, transaction id, handle count, then the handles.
			buff.WriteInt(tranId);
			buff.WriteInt(msgHandles.Length);

			foreach (SIMessageHandle msgHandle in msgHandles)
			{
				// Every handle must be a JsMessageHandle,
				// otherwise the cast throws. If it does, the partly written buffer is abandoned
				// and nothing is sent.
				JsMessageHandle jsMsgHandle = (JsMessageHandle)msgHandle;
				buff.WriteLong(jsMsgHandle.SystemMessageValue);
				buff.Write(jsMsgHandle.SystemMessageSourceUuid.ToByteArray());
			}

			buff.Flip();

			// A zero transaction id sends a one-way delete and does not wait, so server-side
			// failures are not reported here. A non-zero id waits for the reply and checks its
			// status.
			if (tranId == 0)
			{
				Send(buff, JFAPSegmentType.DeleteNoReplyRequest, priority, true);
			}
			else
			{
				ReplyData reply = RequestReplyExchange(
					buff, 
					JFAPSegmentType.DeleteSetRequest, 
					priority,
					true);

				try
				{
					CheckCommandCompletionStatus(reply, JFAPSegmentType.DeleteSetReply);
				}
				finally
				{
					reply.data.Release();
				}
			}

			if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "DeleteMessages()");
		}

		/// <summary>
		/// Flush a consumer exchange, returning data in our buffer.
		/// </summary>
		public void FlushConsumer()
		{
			if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "FlushConsumer()");

			// Assert that we have a sessionId_, otherwise there's logical lunacy.
			if ((sessionId_ == 0) && tc.DebugEnabled)
			{
				IBM.XMS.Util.Tr.Debug(tc, "FlushConsumer(): sessionId_ = 0.  Invalid state!");
				throw new InvalidOperationException();
			}

			// Construct the message parameter data
			IByteBuffer buff = ByteBufferFactory.Instance.Make(4);
			buff.WriteShort((short)connectionObjectId_);
			buff.WriteShort(sessionId_);
			buff.Flip();

			ReplyData reply = RequestReplyExchange(
				buff, 
				JFAPSegmentType.FlushSessionRequest,
				MessagePriority.Medium, 
				true);

			try
			{
				CheckCommandCompletionStatus(reply, JFAPSegmentType.FlushSessionReply);
			}
			finally
			{
				reply.data.Release();

				if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "FlushConsumer()");
			}
		}

		/// <summary>
		/// Request "More" messages to be sent to us.
		/// </summary>
		public void RequestMoreMessages(int receivedBytes, int requestedBytes)
		{
			if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "RequestMoreMessages()");

			// Assert that we have a sessionId_, otherwise there's logical lunacy.
			if ((sessionId_ == 0) && tc.DebugEnabled)
			{
				IBM.XMS.Util.Tr.Debug(tc, "RequestMoreMessages(): sessionId_ = 0.  Invalid state!");
				throw new InvalidOperationException();
			}

			// Construct the message parameter data
			IByteBuffer buff = ByteBufferFactory.Instance.Make(12);
			buff.WriteShort((short)connectionObjectId_);
			buff.WriteShort(sessionId_);
			buff.WriteInt(receivedBytes);
			buff.WriteInt(requestedBytes);
			buff.Flip();

			// This is sent one-way, so no reply is awaited or checked.
			Send(buff, JFAPSegmentType.RequestMessageFlowRequest, MessagePriority.Medium, true);

			if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "RequestMoreMessages()");
		}

		/// <summary>
		/// Ask the peer to start sending
		/// us a batch of messages.  Most of our communication is in this form.
		/// We generally ask to start receiving messages, and will continue to 
		/// do so until we choose to stop (which is done by other methods on 
		/// this class).
		/// </summary>
		public void SendStart()
		{
			if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "SendStart()");

			// Assert that we have a sessionId_, otherwise there's logical lunacy.
			if ((sessionId_ == 0) && tc.DebugEnabled)
			{
				IBM.XMS.Util.Tr.Debug(tc, "SendStart(): sessionId_ = 0.  Invalid state!");
				throw new InvalidOperationException();
			}

			// Construct the message parameter data
			IByteBuffer buff = ByteBufferFactory.Instance.Make(4);
			buff.WriteShort((short)connectionObjectId_);
			buff.WriteShort(sessionId_);
			buff.Flip();

			// Start is one-way: the call returns without confirming that the server started the
			// session. Stop, by contrast, waits for a reply.
			Send(buff, JFAPSegmentType.StartSessionRequest, MessagePriority.Medium, true);

			if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "SendStart()");
		}

		/// <summary>
		/// Ask the peer to stop sending
		/// us batches of messages.
		/// </summary>
		public void ExchangeStop()
		{
			if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "ExchangeStop()");

			// Assert that we have a sessionId_, otherwise there's logical lunacy.
			if ((sessionId_ == 0) && tc.DebugEnabled)
			{
				IBM.XMS.Util.Tr.Debug(tc, "ExchangeStop(): sessionId_ = 0.  Invalid state!");
				throw new InvalidOperationException();
			}

			// Construct the message parameter data
			IByteBuffer buff = ByteBufferFactory.Instance.Make(4);
			buff.WriteShort((short)connectionObjectId_);
			buff.WriteShort(sessionId_);
			buff.Flip();

			ReplyData reply = RequestReplyExchange(
				buff, 
				JFAPSegmentType.StopSessionRequest,
				MessagePriority.Medium, 
				true);

			try
			{
				CheckCommandCompletionStatus(reply, JFAPSegmentType.StopSessionReply);
			}
			finally
			{
				reply.data.Release();

				if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "ExchangeStop()");
			}
		}

		/// <summary>
		/// Set the peer proxy queue up to send us batches of messages
		/// when there are messages to send, asynchronously, to the callback
		/// given as a parameter to this method.
		/// </summary>
		public void SetAsynchConsumer(
			AsynchConsumeMessagesCallback consumer,
			int maxActiveMessages,
			long messageLockExpiry,
			int maxBatchSize,
			IOrderingContext orderContext)
		{
			if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "SetAsynchConsumer()");
			if (tc.DebugEnabled)IBM.XMS.Util.Tr.Debug(tc, "SetAsynchConsumer(): consumer = " + consumer);
			if (tc.DebugEnabled)IBM.XMS.Util.Tr.Debug(tc, "SetAsynchConsumer(): maxActiveMessages = " + maxActiveMessages);
			if (tc.DebugEnabled)IBM.XMS.Util.Tr.Debug(tc, "SetAsynchConsumer(): messageLockExpiry = " + messageLockExpiry);
			if (tc.DebugEnabled)IBM.XMS.Util.Tr.Debug(tc, "SetAsynchConsumer(): maxBatchSize = " + maxBatchSize);
			if (tc.DebugEnabled)IBM.XMS.Util.Tr.Debug(tc, "SetAsynchConsumer(): orderContext = " + orderContext);

			// Assert that we have a sessionId_, otherwise there's logical lunacy.
			if ((sessionId_ == 0) && tc.DebugEnabled)
			{
				IBM.XMS.Util.Tr.Debug(tc, "SetAsynchConsumer(): sessionId_ = 0.  Invalid state!");
				throw new InvalidOperationException();
			}

			// Construct the message parameter data
			IByteBuffer buff = ByteBufferFactory.Instance.Make(24);
			buff.WriteShort((short)connectionObjectId_);
			buff.WriteShort(sessionId_);
			// With no ordering context, the ordering id is written as 0. A non-null context must
			// be an OrderingContextProxy, otherwise the cast throws.
			if (orderContext != null)
				buff.WriteShort(((OrderingContextProxy)orderContext).Id);
			else
				buff.WriteShort(CommsConstants.NO_ORDER_CONTEXT); // Default value.
			buff.WriteShort(proxyQueueId_); 
			buff.WriteInt(maxActiveMessages);
			buff.WriteLong(messageLockExpiry);
			buff.WriteInt(maxBatchSize);
			buff.Flip();

			// Send the message parameters to the server.
			ReplyData reply = RequestReplyExchange(
				buff, 
				JFAPSegmentType.RegisterAsyncConsumerRequest, 
				MessagePriority.Medium,
				true);

			try
			{
				CheckCommandCompletionStatus(reply, JFAPSegmentType.RegisterAsyncConsumerReply);
			}
			finally
			{
				reply.data.Release();

				if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "SetAsynchConsumer()");
			}
		}

		/// <summary>
		/// The SessionId set method sets the value of the sessionId_ variable.
		/// It throws an InvalidOperationException if the sessionId_ has already been set
		/// and it throws an ArgumentOutOfRangeException if the provided value is 0.
		/// </summary>
		public short SessionId
		{
			set
			{
				if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "SessionId.set()");

				/* Check that we can actually do this ! */
				if (((value != 0) && (sessionId_ == 0)))
				{
					sessionId_ = value;
				}
				else 
				{
					if (value == 0)
					{
						throw new ArgumentOutOfRangeException("value", value, null);
					}
					else
					{
						throw new InvalidOperationException();
					}
				}

				if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "SessionId.set()");
			}
		}

		/// <summary>
		/// Unlock all messages, you may no longer refer to messages you have 
		/// previously received by their ids after calling this method.
		/// </summary>
		public void UnlockAll()
		{
			if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "UnlockAll()");

			// Assert that we have a sessionId_, otherwise there's logical lunacy.
			if ((sessionId_ == 0) && tc.DebugEnabled)
			{
				IBM.XMS.Util.Tr.Debug(tc, "UnlockAlll(): sessionId_ = 0.  Invalid state!");
				throw new InvalidOperationException();
			}

			// Construct the message parameter data
			IByteBuffer buff = ByteBufferFactory.Instance.Make(4);
			buff.WriteShort((short)connectionObjectId_);
			buff.WriteShort(sessionId_);
			buff.Flip();

			ReplyData reply = RequestReplyExchange(
				buff, 
				JFAPSegmentType.UnlockAllRequest, 
				MessagePriority.Medium, 
				true);

			try
			{
				CheckCommandCompletionStatus(reply, JFAPSegmentType.UnlockAllReply);
			}
			finally
			{
				reply.data.Release();

				if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "UnlockAll()");
			}
		}

		/// <summary>
		/// Set the peer proxy queue to stop sending us batches of messages when 
		/// there are messages to send.
		/// </summary>
		public void UnsetAsynchConsumer()
		{
			if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "UnsetSynchConsumer()");

			// Assert that we have a sessionId - otherwise we throw an InvalidOperationException
			if (sessionId_ == 0)
			{
				if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "UnsetAsynchConsumer(): sessionId_ == 0, Illegal State!");
				throw new InvalidOperationException();
			}

			// Construct the message parameter data.
			IByteBuffer buff = ByteBufferFactory.Instance.Make(4);
			buff.WriteShort((short)connectionObjectId_);
			buff.WriteShort(sessionId_);
			buff.Flip();

			// Send the message parameters to the server.
			ReplyData reply = RequestReplyExchange(
				buff,
				JFAPSegmentType.DeregisterAsyncConsumerRequest, 
				MessagePriority.Medium, 
				true);

			try
			{
				CheckCommandCompletionStatus(reply, JFAPSegmentType.DeregisterAsyncConsumerReply);
			}
			finally
			{
				reply.data.Release();

				if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "UnsetAsynchConsumer()");
			}
		}

		/// <summary>
		/// Unlock a set of messages.
		/// </summary>
		public void UnlockSet(SIMessageHandle[] msgHandles)
		{
			if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "UnlockSet()");

			// Assert that we have a sessionId_, otherwise there's logical lunacy.
			if ((sessionId_ == 0) && tc.DebugEnabled)
			{
				IBM.XMS.Util.Tr.Debug(tc, "UnlockSet(): sessionId_ = 0.  Invalid state!");
				throw new InvalidOperationException();
			}

			if (msgHandles == null)
			{
				if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "DeleteMessages(): msgHandles = null.");
				throw new ArgumentNullException("msgHandles");
			}

			// Construct the message parameter data
			// size is:  connectionObjectId - short
			// sessionId - short
			// size - int
			// count * messageHandle
			// 
			int size = 8;
			// Same 16-byte-per-handle layout as DeleteMessages, but with no transaction id, so the
			// header is 8 bytes. For 2 handles the buffer is 8 + 32 = 40 bytes.
			size += 16 * msgHandles.Length;

			IByteBuffer buff = ByteBufferFactory.Instance.Make(size);
			buff.WriteShort((short)connectionObjectId_);
			buff.WriteShort(sessionId_);
			buff.WriteInt(msgHandles.Length);

			foreach (SIMessageHandle msgHandle in msgHandles)
			{
				JsMessageHandle jsMsgHandle = (JsMessageHandle)msgHandle;
				buff.WriteLong(jsMsgHandle.SystemMessageValue);
				buff.Write(jsMsgHandle.SystemMessageSourceUuid.ToByteArray());
			}

			buff.Flip();
			// Unlocking a set is one-way and is not confirmed by the server. UnlockAll does wait
			// for a reply.
			Send(buff, JFAPSegmentType.UnlockSetRequest, MessagePriority.Medium, true);

			if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "UnlockSet()");
		}

		/// <summary>
		/// It is possible for a client to request the next batch of messages,
		/// using this method. It will simply delegate to a method that we
		/// also generally use indirectly... namely SendStart.
		/// </summary>
		public void RequestNextMessageBatch()
		{
			// The entry and exit points are traced through Debug rather than Entry/Exit, and only
			// when entry tracing is enabled.
			if (tc.EntryEnabled) IBM.XMS.Util.Tr.Debug(tc, "RequestNextMessageBatch");

			try
			{
				// A batch request is the same frame as SendStart, so any change to SendStart also
				// changes this.
				SendStart();
			}
			finally 
			{
				if (tc.EntryEnabled) IBM.XMS.Util.Tr.Debug(tc, "RequestNextMessageBatch");
			} 
		}

		/// <summary>
		/// Send an ExchangeResetBrowse exchange.
		/// </summary>
		public void ExchangeResetBrowse()
		{
			if (tc.EntryEnabled) IBM.XMS.Util.Tr.Entry(tc, "ExchangeResetBrowse()");

			// Assert that we have a sessionId - otherwise we throw an InvalidOperationException
			if (sessionId_ == 0)
			{
				if (tc.DebugEnabled) IBM.XMS.Util.Tr.Debug(tc, "ExchangeResetBrowse(): sessionId_ == 0, Illegal State!");
				throw new InvalidOperationException();
			}

			// Construct the message parameter data.
			IByteBuffer buff = ByteBufferFactory.Instance.Make(4);
			buff.WriteShort((short)connectionObjectId_);
			buff.WriteShort(sessionId_);
			buff.Flip();

			ReplyData reply = RequestReplyExchange(
				buff, 
				JFAPSegmentType.ResetBrowseRequest, 
				MessagePriority.Medium, 
				true);

			try
			{
				CheckCommandCompletionStatus(reply, JFAPSegmentType.ResetBrowseReply);
			}
			finally
			{
				reply.data.Release();

				if (tc.EntryEnabled) IBM.XMS.Util.Tr.Exit(tc, "ExchangeResetBrowse()");
			}
		}
	}
}
