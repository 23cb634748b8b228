using System;
using IBM.XMS.Formats.MFP;
using IBM.XMS.Formats.MFP.SIB;
using IBM.XMS.SIB.Comms.Client.ProxyQueue.Impl;
using IBM.XMS.SIB.JFAP;
using IBM.XMS.Util;

namespace IBM.XMS.SIB.Comms.Client.ProxyQueue.Queue {
	/// <summary>
	/// Base queue provides implementations of some of the methods defined in
	/// the Queue interface.
	/// </summary>
	internal abstract class BaseQueue : IQueue {

		private static readonly TraceComponent tc = Tr.Register(
				typeof(BaseQueue),
				"XmsSibComms",
				"IBM.XMS.NLS.CWSICMessages");

		/// <summary>
		/// Captured once for the type, so every queue shares the same factory instance.
		/// </summary>
		private static JsMessageFactory messageFactoryImpl_ = JsMessageFactory.Instance;

		/// <summary>
		/// Put method.
		///
		/// Since the pq queues do not know anything specific about the type
		/// of data contained in the element of the queue being put the
		/// put is polymorphic. This allows each queue implementation to
		/// store the data appropriately.
		/// </summary>
		/// 
		/// <param name="queueData"> The data to put onto the queue. </param>
		/// <param name="msgBatch"> The batch number of the data. </param>
		public abstract void Put(QueueData queueData, short msgBatch);


		/// <summary>
		/// Deliver batch method
		/// </summary>
		///
		/// <param name="batchSize"> The number of messages to include in the
		/// batch. </param>
		/// <param name="id"> The id for the queue whose batch is being
		/// delivered. </param>
		/// <param name="convHelper"> The conversation helper to use to send
		/// messages to the server. </param>
		public abstract void DeliverBatch(int batchSize, short id, IConversationHelper convHelper);


		/// <summary>
		/// Gets the next message queue.
		/// </summary>
		///
		/// <returns> The next message on the queue. </returns>
		public abstract IJsMessage Get(short id);


		/// <summary>
		/// Is empty method.
		/// </summary>
		/// 
		/// <items>
		///	Returns:
		///	Iff the queue contains no messages true is returned, else false
		///	is returned.
		/// </items>
		public abstract bool IsEmpty(short sessionId);

		/// <summary>
		/// Is queue empty method.
		/// </summary>
		/// 
		/// <items>
		///	Returns:
		///	Iff the queue contains no messages true is returned, else false
		///	is returned.
		/// </items>
		public abstract bool IsQueueEmpty { get;}


		/// <summary>
		/// Unlock all.
		/// </summary>
		public abstract void UnlockAll();


		/// <summary>
		/// Purge.
		/// </summary>
		public abstract void Purge(short sessionId);


		/// <summary>
		/// Returns the object used to control concurrent access to this queue.
		/// </summary>
		/// 
		/// <returns> The synchronisatio object. </returns> 
		public abstract Object ConcurrentAccessLock {get;}


		/// <summary>
		/// Converts a buffer to a message.
		/// </summary>
		///
		/// <param name="buffer"> The passed buffer. </param>
		///
		/// <returns> The converted message. </returns>
		protected IJsMessage Convert(IByteBuffer buffer) {

			if (tc.EntryEnabled)
				Tr.Entry(tc, "Convert()");

			IJsMessage message = null;

			// Only the bytes between Position and Limit are converted; the buffer's own position
			// is not advanced here.
			try {
				// When no factory is available this returns null instead of throwing, so callers
				// may receive null messages.
				if (messageFactoryImpl_ != null)
					message = messageFactoryImpl_.CreateInboundJsMessage(buffer.ByteArray, buffer.Position, buffer.Limit - buffer.Position);
				else if (tc.DebugEnabled)
					Tr.Debug(tc, "Convert(): messageFactoryImpl_ == null");
			} finally {
				if (tc.EntryEnabled)
					Tr.Exit(tc, "Convert()");
			}

			return message;
		}
	}
}
