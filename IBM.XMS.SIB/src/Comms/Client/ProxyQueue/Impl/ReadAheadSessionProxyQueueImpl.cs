using System.Collections;
using IBM.XMS.Core;
using IBM.XMS.Formats.MFP;
using IBM.XMS.SIB.JFAP;
using IBM.XMS.Util;


namespace IBM.XMS.SIB.Comms.Client.ProxyQueue.Impl {
	/// <summary>
	/// Used by read ahead sessions to store messages. The operation of a
	/// read ahead queue is exactly the same as a non-read ahead session proxy
	/// queue except that the read ahead session proxy queue uses an exception
	/// queue to store any received exceptions. 
	/// This queue implementation also notifies the server when messages are 
	/// recoverable.
	/// </summary>
	internal class ReadAheadSessionProxyQueueImpl : ReadAheadProxyQueueImpl {

		private static readonly TraceComponent tc = Tr.Register(
			typeof(ReadAheadSessionProxyQueueImpl),
			"XmsSibComms",
			"IBM.XMS.NLS.CWSICMessages");

		/// <summary>
		/// The reliability of this read ahead queue.
		/// </summary>
		private Reliability unrecoverableReliability_ = Reliability.None;


		/// <summary>
		/// Constructor - constructs the read ahead pq with the correct queue.
		/// </summary>
		/// 
		/// <param name="conversation"> The conversation to use. </param>
		/// <param name="group"> The queue's conversation group. </param>
		/// <param name="id"> The queue's id. </param>
		/// <param name="unrecoverableReliability"> The reliability of this read
		/// ahead queue. </param>
		public ReadAheadSessionProxyQueueImpl(
				ProxyQueueConversationGroupImpl group,
				short id,
				IConversation conversation,
				Reliability unrecoverableReliability)
		: base(group, id, conversation) {

			if (tc.EntryEnabled)
				Tr.Entry(tc,
						 "ctor()");
			
			if (tc.DebugEnabled) {
				Tr.Debug(tc, "ctor(): Params:");
				Tr.Debug(tc, "ctor(): group = " + group);
				Tr.Debug(tc, "ctor(): id = " + id);
				Tr.Debug(tc, "ctor(): conversation = " + conversation);
				Tr.Debug(tc, "ctor(): unrecoverableReliability = " + unrecoverableReliability);
			}

			// The type is fixed to ReadAhead before the queue is obtained, because ObtainQueue
			// picks the queue kind from it.
			type_ = ProxyQueueType.ReadAhead;
			queue_ = ObtainQueue(type_, null, unrecoverableReliability);
			// Kept for this instance only; IsRecoverable compares against the consumer session's
			// own threshold, not this field.
			unrecoverableReliability_ = unrecoverableReliability;

			// Always true here since type_ was set just above, so readAhead_ is always set for
			// this class.
			if (type_ == ProxyQueueType.ReadAhead)
				readAhead_ = true;

			if (tc.EntryEnabled)
				Tr.Exit(tc, "ctor()");
		}


		/// <summary>
		/// Returns this read ahead queues exception queue.
		///		
		/// <b>IMPORTANT NOTE:</b> This class is not a part of the basic SPI
		/// of an XD SIB implementation. <i>SIB Users should never have to
		/// reference this property.</i>
		///
		///	Read ahead session proxy queues have an associated exception
		/// queue which is used to store exceptions. This way when a user
		/// receives a message (and hence consumes the associated acknowledge),
		/// whilst the comms client library is blocked waiting for a new
		/// message, it can process any exceptions received.
		///
		/// Care needs to be taken when accessing exceptions queues, access
		/// must lock the synchronisation lock (i.e. be inside a synchronized 
		/// block) therefore:
		///
		/// synchronized(pq.getExceptionQueue()) {
		///     if (!pq.getExceptionQueue().isEmpty()) {
		///         // ...Handle exceptions here
		///     } 
		/// }
		/// </summary>
		/// 
		/// <returns> The exception queue associated with this proxy queue.
		/// This will be null if this is not a read ahead proxy queue. </returns>
		public ArrayList ExceptionQueue {
			get { return exceptionQueue_; }
		} // End getExceptionQueue


		/// <summary>
		/// Obtains the next message from this read ahead queue irrespective of
		/// the session it is destined for. This method does not block, i.e.
		/// if there is no message available straight away then a null message
		/// is returned rather than waiting for one to become available. This
		/// method will also notify the server of any recoverable messages.
		/// </summary>
		///
		/// <param name="transaction"> The transaction the receive is associated
		/// with. </param>
		/// 
		/// <returns> The next message on this read ahead queue or null if no
		/// message is available immediately. </returns> 
		public override IJsMessage ReceiveNoWait(ISITransaction transaction) {

			if (tc.EntryEnabled)
				Tr.Entry(tc, "ReceiveNoWait()");

			if (tc.DebugEnabled)
				Tr.Debug(tc, "ReceiveNoWait(): Params: transaction = " + transaction);

			IJsMessage message = null;

			try {
				// The base class does the actual dequeue; this override only adds the server
				// notification afterwards.
				message = base.ReceiveNoWait(transaction);

				// Messages whose reliability is at or below the session's unrecoverable level are
				// not reported, so no delete flow is sent for them.
				if (message != null && IsRecoverable(message)) { 
					// Notify the server

					int transactionId = CommsConstants.NO_TRANSACTION;
					MessagePriority lowestMessagePriority =	MessagePriority.Medium;
										
					if (transaction != null) {
						// The transaction must be a TransactionProxy; any other implementation
						// makes this cast throw and the message is not reported.
						TransactionProxy transactionProxy = (TransactionProxy)transaction;
						transactionId = transactionProxy.TransactionId;
						lowestMessagePriority =	transactionProxy.LowestMessagePriority;
					} // End if

					// Sent after the message has already left the local queue, so a failure here
					// propagates to the caller with the message lost locally.
					convHelper_.DeleteMessages(new SIMessageHandle[]{message.MessageHandle}, transactionId, lowestMessagePriority);
				} // End if

				if (tc.DebugEnabled)
					Tr.Debug(tc, "ReceiveNoWait(): Returning: " + message);
				return message;

			} finally {
				if (tc.EntryEnabled)
					Tr.Exit(tc, "ReceiveNoWait()");
			} // End try-finally
		} // End receiveNoWait


		/// <summary>
		/// Obtains the next message from this queue irrespective of the
		/// session it is destined for. If there is no message available
		/// immediately this method will wait. If the value of the 'timeout' 
		/// parameter is negative this method will wait indefinitely. If the 
		/// value is zero it will return immediately. If the value is positive
		/// the method will wait for the specified amount of milliseconds. If 
		/// no message is available during the wait this method will return
		/// null. This method will also notify the server of any recoverable
		/// messages.
		/// </summary>
		///
		/// <param name="timeout"> The amount of milliseconds to wait for a message
		/// to arrive. </param>
		/// <param name="transaction"> The transaction the receive is associated
		/// with. </param>
		/// 
		/// <returns> The next message on this list pq or null if no message is
		/// available within the wait time. </returns> 
		public override IJsMessage ReceiveWithWait(long timeout, ISITransaction transaction) {

			if (tc.EntryEnabled)
				Tr.Entry(tc, "ReceiveWithWait()");

			if (tc.DebugEnabled) {
				Tr.Debug(tc, "ReceiveWithWait(): Params:");
				Tr.Debug(tc, "ReceiveWithWait(): timeout = " + timeout);
				Tr.Debug(tc, "ReceiveNoWait(): transaction = " + transaction);
			}

			IJsMessage message = null;

			try {
				message = base.ReceiveWithWait(timeout, transaction);

				// Same notification as in ReceiveNoWait; a null result from a timed-out wait sends
				// nothing.
				if (message != null && IsRecoverable(message)) { 

					// Notify the server

					int transactionId = CommsConstants.NO_TRANSACTION;
					MessagePriority lowestMessagePriority =	MessagePriority.Medium;
										
					if (transaction != null) {
						TransactionProxy transactionProxy = (TransactionProxy)transaction;
						transactionId = transactionProxy.TransactionId;
						lowestMessagePriority =	transactionProxy.LowestMessagePriority;
					} // End if

					// One handle per call, so each consumed recoverable message costs its own
					// delete flow.
					convHelper_.DeleteMessages(new SIMessageHandle[]{message.MessageHandle}, transactionId, lowestMessagePriority);
				} // End if

				if (tc.DebugEnabled)
					Tr.Debug(tc, "ReceiveWithWait(): Returning: " + message);

				return message;

			} finally {
				if (tc.EntryEnabled)
					Tr.Exit(tc, "ReceiveWithWait()");
			} // End try-finally
		} // End receiveWithWait


		/// <summary>
		/// Checks whether the message we've received is recoverable. If it
		/// is we need to notify the server that we've consumed it so that it
		/// doesn't end up being redelivered.
		/// </summary>
		///
		/// <param name="message"> The message we are checking. </param>
		///
		/// <returns> true if it is recoverable, false otherwise. </returns>
		private bool IsRecoverable(IJsMessage message) {

			if (tc.EntryEnabled)
				Tr.Entry(tc, "IsRecoverable()");

			bool recoverable = false;

			Reliability reliability = message.Reliability;

			if (tc.DebugEnabled)
				Tr.Debug(tc, "IsRecoverable(): Message reliability = " + reliability);

			// Relies on the Reliability enum ordering, where a higher value means more reliable;
			// equal to the threshold counts as unrecoverable.
			if (reliability > consumerSession_.UnrecoverableReliability) { 
				recoverable = true;

				if (tc.DebugEnabled)
					Tr.Debug(tc, "IsRecoverable(): Message is recoverable.");
				
			} // End if

			if (tc.EntryEnabled)
				Tr.Exit(tc, "IsRecoverable()");

			return recoverable;

		} // End isRecoverable


		/// <returns> A string representation of this. </returns>
		public override string ToString() {
			// The hash code is shown in hex so separate instances can be told apart in trace.
			return "ReadaheadPQ@" + GetHashCode().ToString("X") + ": " + queue_;
		} // End toString
	}
}
