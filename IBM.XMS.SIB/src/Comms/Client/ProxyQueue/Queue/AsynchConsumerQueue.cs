using System;
using IBM.XMS.Core;
using IBM.XMS.Formats.MFP;
using IBM.XMS.SIB.Comms.Client.ProxyQueue.Impl;
using IBM.XMS.SIB.JFAP;
using IBM.XMS.Util;

namespace IBM.XMS.SIB.Comms.Client.ProxyQueue.Queue {
	/// <summary>
	/// Asynch consumer queue can be used by asynch consumer sessions to store
	/// message batches.
	/// </summary>
	internal sealed class AsynchConsumerQueue : BaseQueue {

		private static readonly TraceComponent tc = Tr.Register(
				typeof(AsynchConsumerQueue),
				"XmsSibComms",
				"IBM.XMS.NLS.CWSICMessages");

		private static NLSHelper nls = tc.NLSHelper;

		/// <summary>
		/// The queue.
		/// </summary>
		private LinkedList queue_ = new LinkedList();

		/// <summary>
		/// Whether this async. queue is ordered.
		/// </summary>
		private bool ordered_;

		/// <summary>
		/// The number of message batches that are ready to be got.
		/// </summary>
		private int batchesReady_ = 0;

		/// <summary>
		/// The lock used to implement concurrency.
		/// </summary>
		private Object concurrentAccessLock_ = new Object();

		/// <summary>
		/// Statistical measures for debug.
		/// </summary>
		private long batchesReceived_ = 0;
		private long messagesReceived_ = 0;


		/// <summary>
		/// Constructor for asynch consumer queues. 
		/// </summary>
		///
		/// <param name="ordered"> Whether this queue is ordered or not. </param>
		public AsynchConsumerQueue(bool ordered) {

			if (tc.EntryEnabled)
				Tr.Entry(tc, "ctor()");

			ordered_ = ordered;

			if (tc.EntryEnabled)
				Tr.Exit(tc, "ctor()");
		}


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
		public override void Put(QueueData queueData, short msgBatch) {

			if (tc.EntryEnabled)
				Tr.Entry(tc, "Put");

			if (tc.DebugEnabled)
				Tr.Debug(tc, "Put(): Params: msgBatch = " + msgBatch
						+ ", lastInBatch = " + queueData.LastInBatch);

			try {

				lock (this) {

					// An unordered queue expects only one ready batch at a time; a second is
					// recorded through FFDC but is still queued, not rejected.
					if (!ordered_ && batchesReady_ == 1) {

						if (tc.DebugEnabled)
							Tr.Debug(tc, "Put(): batchReady_ = " + batchesReady_ +
									"Throwing invalid oepration exception.");

						SIErrorException error = new SIErrorException(
								nls.FormatResString(
										"ASYNC_BATCH_ALREADY_READY_SICO1031", new object[2]));

						FFDCFilter.ProcessException(
								error,
								"IBM.XMS.SIB.Comms.Client." +
								"ProxyQueue.Queue." +
								"AsynchConsumerQueue.Put",
								"XMS_SIBCOMMS_4", this);
					} // End if

					queue_.AddLast(queueData);

					// A batch only counts as ready once its last message arrives; earlier messages
					// of the batch wait uncounted.
					if (queueData.LastInBatch) {
						batchesReceived_++;
						batchesReady_++;
					} // End if

					messagesReceived_++;

				} // End synch
			} finally {
				if (tc.EntryEnabled)
					Tr.Exit(tc, "Put");
			} // End try-finally
		} // End put

		/// <summary>
		/// Get called for an asynchronous consumer queue.
		/// </summary>
		///
		/// <returns> The next message. </returns>
		public IJsMessage Get() {

			if (tc.EntryEnabled)
				Tr.Entry(tc, "Get");

			if (tc.DebugEnabled)
				Tr.Debug(tc, "Get(): Method invoked for asynch. consumer " +
					"queue: Invalid Operation!");

			if (tc.EntryEnabled)
				Tr.Exit(tc, "Get");

			throw new SIErrorException(
					nls.FormatResString(
							"GET_METHOD_INVALID_SICO1032", new object[2]));
		} // End get


		/// <summary>
		/// Returns the next batch of messages from this queue. The users sperate 
		/// `get' method will not be called for asynch consumer queues.
		/// </summary>
		///
		/// <param name="batchSize"> The batch size. </param>
        /// <param name="convHelper"> The conversation helper to use to send
		/// messages to the server. </param>
		/// 
		/// <returns> The next batch of messages. </returns>
		public IJsMessage[] GetBatch(int batchSize, IConversationHelper convHelper) {

			if (tc.EntryEnabled)
				Tr.Entry(tc, "GetBatch");

			if (tc.DebugEnabled)
				Tr.Debug(tc, "Get(): batchSize = " + batchSize);

			try {

				lock (this) {
					if (batchesReady_ == 0) {
						SIErrorException error = new SIErrorException(
								nls.FormatResString(
										"ASYNC_BATCH_NOT_READY_SICO1033", new object[2]));

						throw error;
					} // End if

					// The array is sized to batchSize, but the loop stops at the batch's last
					// message, so trailing slots may be left null.
					IJsMessage[] batch = new IJsMessage[batchSize];

					int sessionId = 0;

					QueueData qData = null;
					for (int count = 0; count < batch.Length; count++) {

						// Assumes the ready batch is at the head of the list; the loop removes
						// entries up to and including its last message.
						qData = (QueueData) queue_.RemoveFirst();
						sessionId = qData.ProxyQueue.Id;

						batch[count] = Convert(qData.Data);

						if (qData.LastInBatch) {
							break;
						} // End if
					} // End for

					// Exactly one ready batch is consumed, even if the loop ended on batchSize
					// before reaching the last message of that batch.
					batchesReady_--;

					// Check the first data on the list, if it is for a different
					// session then nudge that pq so it knows there are more messages
					// available for it.
					if (!IsQueueEmpty) {
	 
					    QueueData queueData =
							(QueueData)queue_[0];
						 
						IAsynchConsumerProxyQueue proxyQueue =
						    (IAsynchConsumerProxyQueue)queueData.ProxyQueue;
						 
					    // We know that same session will also be interested in the 
						// same group of messages.
						if (proxyQueue.Id != sessionId) {

							if (tc.DebugEnabled)
								Tr.Debug(tc,
										 "Next data on the " +
										 "queue is for a different session:",
										 proxyQueue);
							proxyQueue.Nudge();
						} 
					}

					// Request the next set of messages
					convHelper.RequestNextMessageBatch();

					if (tc.DebugEnabled)
						Tr.Debug(tc, "GetBatch(): Returning: " + batch);
					return batch;
				} // End synch
			} finally {
				if (tc.EntryEnabled)
					Tr.Exit(tc, "GetBatch");
			} // End try-finally
		} // End get


		/// <summary>
		/// Is empty for a specific session method.
		/// </summary>
		///
		/// <param name="sessionId"> The session to check the queue for. </param>
		/// 
		/// <returns> Iff the queue, for that session, contains no messages true
		/// is returned, else false is returned. </returns>
		public override bool IsEmpty(short sessionId) {

			if (tc.EntryEnabled)
				Tr.Entry(tc, "IsEmpty.get()");

			bool empty = true;

			lock (this) {
				if (!IsQueueEmpty) {
					IProxyQueue pq = ((QueueData)queue_[0]).ProxyQueue;
					// Reports data only when this session's entry is at the head and a complete
					// batch is ready.
					if (pq.Id == sessionId && batchesReady_ > 0) {
						empty = false;
					} // End if
				} // End if
			} // End sync

			if (tc.DebugEnabled)
				Tr.Debug(tc, "IsEmpty.get(): Returns " + empty);

			if (tc.EntryEnabled)
				Tr.Exit(tc, "IsEmpty.get()");
			return empty;
		} // End isEmpty
				
				
		/// <summary>
		/// Is empty method for asynch queue implementation.
		/// </summary>
		/// 
		/// <returns> Iff the queue contains no messages true is returned, else
		/// false is returned. </returns>
		public override bool IsQueueEmpty {
			get {
				if (tc.EntryEnabled)
					Tr.Entry(tc, "IsQueueEmpty.get()");

				bool empty = false;

				lock (this) {
					empty = (queue_.Count == 0);
				} // End synch

				if (tc.DebugEnabled)
					Tr.Debug(tc, "IsQueueEmpty.get(): Returns " + empty);

				if (tc.EntryEnabled)
					Tr.Exit(tc, "IsQueueEmpty.get()");
				return empty;
			}
		} // End isEmpty
	
   
		/// <summary>
		/// Purge.
		/// </summary>
		///
		/// <param name="sessionId"> The session whose messages should be purged. </param>
		public override void Purge(short sessionId) {

			if (tc.EntryEnabled)
				Tr.Entry(tc, "Purge");

			if (tc.EntryEnabled)
				Tr.Debug(tc, "Purge(): sessionId = " + sessionId);

			lock (this) {
				int[] list = new int[queue_.Count];
				int count = 0;
				int batches = 0;

				for (int scan = 0; scan < queue_.Count; scan++) {

					QueueData qData = (QueueData)queue_[scan];

					if (qData.ProxyQueue.Id == sessionId) {
						list[count++] = scan;
						if (qData.LastInBatch)
							batches++;
					} // End if
				} // End for

				if (tc.DebugEnabled)
					Tr.Debug(tc, "Removing " + count + " entries");

				// Removal runs backwards so that indexes gathered in the first pass still point at
				// the same entries.
				for (int loop = count - 1; loop >= 0; loop--) {
					queue_.Remove(queue_[list[loop]]);
				} // End for

				// One ready batch is dropped for each removed entry of the session that ended a
				// batch.
				batchesReady_ -= batches;

			} // End synch

			if (tc.EntryEnabled)
				Tr.Exit(tc, "Purge");
		} // End purge


		/// <summary>
		/// Returns the object used to control concurrent access to this queue.
		/// </summary>
		///
		/// <returns> The synchronisatio object. </returns>
		public override Object ConcurrentAccessLock {
			get { return concurrentAccessLock_; }
		}
				

		/// <summary>
		/// Deliver batch method.
		/// </summary>
		///
		/// <param name="batchSize"> The number of messages to include in the
		/// batch. </param>
		/// <param name="sessionId"> The id for the queue whose batch is being
		/// delivered. </param>
		/// <param name="convHelper"> The conversation helper to use to send
		/// messages to the server. </param>
		public override void DeliverBatch(
				int batchSize, short sessionId,
				IConversationHelper convHelper) {

			if (tc.EntryEnabled)
				Tr.Entry(tc, "DeliverBatch",
						batchSize, sessionId, convHelper);

			// Get the proxy queue of the next data on the queue
			QueueData data = (QueueData) queue_[0];
			IAsynchConsumerProxyQueue q
					= (IAsynchConsumerProxyQueue)data.ProxyQueue;

			// Recording the delivering thread lets the session detect a close or stop called from
			// inside the callback.
			q.AsynchConsumerThread = System.Threading.Thread.CurrentThread;
			try {
				IJsMessage[] batch = GetBatch(batchSize, convHelper);

				LockedMessageEnumerationImpl msgEnum
						= new LockedMessageEnumerationImpl(q, this, batch,
							System.Threading.Thread.CurrentThread,
							q.LMEOperationMonitor);

				q.AsynchConsumerCallback.Invoke(msgEnum);

				int remainingCount = msgEnum.RemainingMessageCount;

				if (remainingCount != 0) {
					if (tc.DebugEnabled)
						Tr.Debug(tc, "There are still " + remainingCount
								+ " locked messages! - Unlocking them");

					// Messages the callback did not reach are unlocked so they become available
					// again instead of staying locked.
					msgEnum.UnlockUnseen();
				}
			} catch (Exception exception) {

				FFDCFilter.ProcessException(
						exception,
						"IBM.XMS.SIB.Comms.Client." +
						"ProxyQueue.Queue.AsynchConsumerQueue.DeliverBatch",
						"XMS_SIBCOMMS_33", this);

				if (tc.DebugEnabled)
					Tr.Debug(tc, "exception thrown");

				// Cleared here so the session's unlock and error delivery no longer treat this
				// thread as the one inside the callback.
				q.AsynchConsumerThread = null;
				ConsumerSessionProxy session =
						(ConsumerSessionProxy)q.DestinationSessionProxy;

				session.DeliverAsyncException(exception);

				try {
					session.UnlockAll();
				} catch (SIException e) {
					FFDCFilter.ProcessException(
							e,
							"IBM.XMS.SIB.Comms.Client." +
							"ProxyQueue.Queue.AsynchConsumerQueue.DeliverBatch",
							"XMS_SIBCOMMS_34", this);
				} // End try-catch
			} // End try-catch


			// Now go for any post callback stuff
			bool userClosedQ = q.DidUserCloseInsideAsynchCallback;
			// A close or stop requested inside the callback is deferred and carried out here, once
			// the callback has returned.
			bool userStoppedQ = q.DidUserStopInsideAsynchCallback;

			q.AsynchConsumerThread = null;
			ConsumerSessionProxy conSession =
					(ConsumerSessionProxy)q.DestinationSessionProxy;

			// Close takes priority; when both were requested, only the close is carried out.
			if (userClosedQ) {
				try {
					conSession.Close();
				} catch (SIException e1) {
					FFDCFilter.ProcessException(
							e1,
							"IBM.XMS.SIB.Comms.Client." +
							"ProxyQueue.Queue.AsynchConsumerQueue.DeliverBatch",
							"XMS_SIBCOMMS_35", this);
					conSession.DeliverAsyncException(e1);
				} // End try-catch
			} else if (userStoppedQ) {
				try {
					conSession.Stop();
				} catch (SIException e2) {
					FFDCFilter.ProcessException(
							e2,
							"IBM.XMS.SIB.Comms.Client." +
							"ProxyQueue.Queue.AsynchConsumerQueue.DeliverBatch",
							"XMS_SIBCOMMS_36", this);
					conSession.DeliverAsyncException(e2);
				} // End try-catch
			} // End if

			if (tc.EntryEnabled)
				Tr.Exit(tc, "DeliverBatch");
		} // End deliverBatch


		/// <summary>
		/// Unsupported by asynch queues.
		/// </summary>
		///
		/// <param name="id"> Ignored </param>
		///
		/// <returns> Nothing. </returns>
		public override IJsMessage Get(short id) {
			throw new SIErrorException();
		}


		/// <summary>
		/// Unlocks all mesages on the queue.
		/// </summary>
		public override void UnlockAll() {

			if (tc.EntryEnabled)
				Tr.Entry(tc, "UnlockAll");

			// Takes the same lock as the other members, which lock on this, so it is
			// serialised with Put or GetBatch.
			lock (this) {
				// batchesReady_ is reset as all entries are dropped.
				queue_.Clear();
				batchesReady_ = 0;
			} // End sync

			if (tc.EntryEnabled)
				Tr.Exit(tc, "UnlockAll");
		}


		/// <returns> A string representation of this. </returns>
		public override String ToString() {
			return
					"AsyncQueue@" + GetHashCode().ToString("X") + ":- " +
					"CurDepth: " + queue_.Count + ", " + "ordered: "
					+ ordered_ + ", " +
					"messagesReceived: " + messagesReceived_ + ", " +
					"batchesReceived: " + batchesReceived_ + ", " +
					"batchesReady: " + batchesReady_;
		} // End toString
	}//End AsynchConsumerQueue
}
