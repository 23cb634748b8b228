/*
 * Buffers message data that arrives ahead of demand and hands it out oldest first, while driving
 * byte-based flow control with the peer. Put and PutToFront store items stamped with an arrival
 * time. Get, GetBatch and DeliverBatch take items off again, and Get drops those that have
 * expired. Counts of bytes received and bytes handed out since the last request decide when Get
 * asks the conversation helper for more messages, and PutInternal may raise the high-water mark
 * sent with that request when the queue runs nearly dry. Puts, gets, clears and counter updates
 * all run under lock(this), and a batch number lets UnlockAll make older puts be ignored.
 */
using IBM.XMS.SIB.Comms;
using IBM.XMS.Core;
using IBM.XMS.Formats.MFP;
using IBM.XMS.SIB.Comms.Client.ProxyQueue.Impl;
using IBM.XMS.SIB.Comms.Client.ProxyQueue.Asynch;
using IBM.XMS.Util;

using System;
using System.Threading;
using System.Collections;

namespace IBM.XMS.SIB.Comms.Client.ProxyQueue.Queue
{
	sealed class ReadAheadQueue : BaseQueue 
	{
		private static readonly TraceComponent tc = Tr.Register(typeof(ReadAheadQueue), "XmsSibComms", "IBM.XMS.NLS.CWSICMessages");

		/// <summary>
		/// High-water mark in bytes, read from configuration with a default. It is static, so when
		/// Get replaces it with an adjusted value every ReadAheadQueue instance sees the change.
		/// </summary>
		private static int HIGH_QUEUE_BYTES =
			CATConfig.GetHighQueueBytes(
				 IBM.XMS.SIB.JFAP.ReadAheadDefs.HIGH_QUEUE_BYTES);

		/// <summary>
		/// Fraction of the high-water mark that gives the low-water mark, 0.5 by default.
		/// </summary>
		private static double LOW_QUEUE_FACTOR =
			CATConfig.GetLowQueueBytesFactor(
				 0.5);

		/// <summary>
		/// Fill-ratio threshold for growing the high-water mark; the default of 0 turns that
		/// adjustment off in PutInternal.
		/// </summary>
		private static double HIGH_QUEUE_BYTES_THRESHOLD_FACTOR =
			CATConfig.GetHighQueueBytesThreshold(
				0);

		/// <summary>
		/// Upper bound for a grown high-water mark; once HIGH_QUEUE_BYTES equals it, PutInternal
		/// attempts no further adjustment.
		/// </summary>
		private static int HIGH_QUEUE_BYTES_MAX =
			CATConfig.GetHighQueueBytesMax(
				10240000);

		private static int HIGH_QUEUE_BYTES_ALTERATION_TIMEOUT =
			CATConfig.GetHighQueueBytesTimeout(
				2000);

		/// <summary>
		/// Example: a high mark of 100000 with factor 0.5 gives 50000, and the difference (50000)
		/// is how many bytes Get must hand out before it asks for more.
		/// </summary>
		private static int LOW_QUEUE_BYTES =
			(int) (HIGH_QUEUE_BYTES * LOW_QUEUE_FACTOR);

		/// <summary>
		/// Pending marks computed by PutInternal; 0 means no adjustment yet, and Get copies them
		/// into the static marks only when nonzero.
		/// </summary>
		private Int32 NEW_HIGH_QUEUE_BYTES = 0;

		private Int32 NEW_LOW_QUEUE_BYTES = 0;

		/// <summary>
		/// Starts at 0; PutInternal drops any put whose batch number differs, and UnlockAll
		/// advances it.
		/// </summary>
		private Int16 currentBatchNumber_;

		private IConversationHelper convHelper_;

		private Reliability unrecoverableReliability_;

		private Boolean trackBytes_;

		/// <summary>
		/// Reset to 0 with the given count each time Get sends a request; this total is reported to
		/// the peer, while the given total decides when to send.
		/// </summary>
		private Int32 bytesReceivedSinceLastRequestForMsgs_;

		private Int32 bytesGivenToUserSinceLastRequestForMsgs_;

		private Int32 totalRequests_;

		private Int64 totalBytesGiven_;

		private Int64 messagesReceived_;

		private Int64 goneEmptyCount_;

		/// <summary>
		/// Bytes currently held, added in PutInternal and subtracted in Get; it is the depth used
		/// for the fill ratio.
		/// </summary>
		private Int64 currentBytesOnQueue_;

		/// <summary>
		/// Time of the last request for messages, holding the default DateTime until the first
		/// request.
		/// </summary>
		private DateTime lastRequestForMessagesTime_;

		private LinkedList queue_ = new LinkedList();

		/// <summary>
		/// Only handed out through ConcurrentAccessLock; the methods here lock on the instance
		/// itself.
		/// </summary>
		private Object concurrentAccessLock_ = new Object();

		private readonly Object descriptorLock_ = new Object();

		public ReadAheadQueue(
			Int16 id,
			IConversationHelper convHelper) 
			: this(id, convHelper, true, Reliability.BEST_EFFORT_NONPERSISTENT)
		{
		}

		public ReadAheadQueue(
			Int16 id,
			IConversationHelper convHelper,
			Reliability unrecoverableReliability)
			: this(id, convHelper, true, unrecoverableReliability)
		{
		}

		/// <summary>
		/// With track false no bytes are counted, so Get never requests more messages and UnlockAll
		/// never advances the batch number.
		/// </summary>
		public ReadAheadQueue(
			Int16 id,
			IConversationHelper convHelper,
			Boolean track, 
			Reliability unrecoverableReliability)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ctor()");

			if (tc.DebugEnabled)
				Tr.Debug(tc, "ctor() : id = " + id +
					" convHelper = " + convHelper +
					", track = " + track);

			convHelper_ = convHelper;
			trackBytes_ = track;
			unrecoverableReliability_ = unrecoverableReliability;
			if (tc.EntryEnabled)
				Tr.Exit(tc, "ctor()");
		}

		/// <summary>
		/// Adds at the list's last end, which is where Get takes from, so this item is returned
		/// before everything already queued.
		/// </summary>
		public void PutToFront(
			QueueData queueData,
			Int16 msgBatch)
		{
			PutInternal(queueData, msgBatch, false);
		}

		private void PutInternal(
			QueueData queueData,
			Int16 msgBatch,
			Boolean putOnEnd)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "PutInternal()");

			if (tc.DebugEnabled)
				Tr.Debug(tc, "PutInternal(): queueData = " + queueData);

			if (tc.DebugEnabled)
				Tr.Debug(tc, "PutInternal(): msgBatch = " + msgBatch);

			if (tc.DebugEnabled)
				Tr.Debug(tc, "PutInternal(): putOnEnd = " + putOnEnd);

			lock (this)
			{
				// Data tagged with another batch number, such as a put in flight when UnlockAll
				// ran, is discarded without touching any counter.
				if (msgBatch == currentBatchNumber_)
				{
					// Adjustment is considered only when enabled, when the high mark can still
					// grow, and only on the first put after a request, while the received count is
					// still 0.
					if (HIGH_QUEUE_BYTES_THRESHOLD_FACTOR != 0 && HIGH_QUEUE_BYTES != HIGH_QUEUE_BYTES_MAX && bytesReceivedSinceLastRequestForMsgs_ == 0) //Feature 17418
					{
						// Example: 5000 bytes held against a 100000 high mark gives 0.05, logged
						// as 5%.
						float fQueueFullOn = (float) currentBytesOnQueue_ / (float) HIGH_QUEUE_BYTES;
						int queueFullOn = (int) (fQueueFullOn * 100);
						if (fQueueFullOn < HIGH_QUEUE_BYTES_THRESHOLD_FACTOR) //equal to or greater than, we just continue with the current autoReadAhead value
						{
							DateTime timeNow = DateTime.Now;
							if (timeNow.Subtract(lastRequestForMessagesTime_) < new TimeSpan(HIGH_QUEUE_BYTES_ALTERATION_TIMEOUT)) //messages have arrived within allowed time period
							{
								// The first adjustment starts from the current static marks.
								if (NEW_HIGH_QUEUE_BYTES == 0)
								{
									NEW_HIGH_QUEUE_BYTES = HIGH_QUEUE_BYTES;
									NEW_LOW_QUEUE_BYTES = LOW_QUEUE_BYTES;
								}

								Int32 oldHQB = NEW_HIGH_QUEUE_BYTES;
								int threshold = (int) (HIGH_QUEUE_BYTES_THRESHOLD_FACTOR * NEW_HIGH_QUEUE_BYTES);
								// Grows the mark by the gap between threshold and depth. Example:
								// factor 0.2, mark 100000 and depth 5000 give a threshold of
								// 20000, a new mark of 115000, and a low mark of 57500 at factor
								// 0.5.
								NEW_HIGH_QUEUE_BYTES = NEW_HIGH_QUEUE_BYTES + (threshold - (int) currentBytesOnQueue_);
								if (NEW_HIGH_QUEUE_BYTES > HIGH_QUEUE_BYTES_MAX)
								{
									NEW_HIGH_QUEUE_BYTES = HIGH_QUEUE_BYTES_MAX;
								}

								NEW_LOW_QUEUE_BYTES = (int) (NEW_HIGH_QUEUE_BYTES * LOW_QUEUE_FACTOR);

								if (tc.DebugEnabled) Tr.Debug(tc, "HIGH_QUEUE_BYTES altered as Queue is " + queueFullOn + "% full (" + currentBytesOnQueue_ + "/" + oldHQB + ")");
							}
							else
							{
								if (tc.DebugEnabled) Tr.Debug(tc, "Messages arrived outside the alteration timeout - no alteration made" +
										" (Request made at: " + lastRequestForMessagesTime_ + ", now: " + timeNow + ")");
							}
						}
						else
						{
							if (tc.DebugEnabled) Tr.Debug(tc, "Queue depth is fine - no need to alter (" + queueFullOn + "% full)");
						}
					}

					// Size is the number of bytes still unread in the buffer when it is put.
					Int32 messageSize = queueData.Data.NumberRemaining;

					if (trackBytes_)
					{
						bytesReceivedSinceLastRequestForMsgs_ += messageSize;
					}

					ReadAheadData dataItem =
						new ReadAheadData(
							queueData,
							DateTime.Now.Ticks);
					// Put passes true and adds at the first end; because Get removes from the last
					// end, items from Put come out in arrival order.
					if (putOnEnd)
					{
						queue_.AddFirst(dataItem);
					}
					else
					{
						queue_.AddLast(dataItem);
					}

					// SIB0046 - Read ahead queue
					messagesReceived_++;

					currentBytesOnQueue_ += messageSize;
				}
			} // End lock.

			if (tc.EntryEnabled)
				Tr.Exit(tc, "PutInternal()");
		}

		public override IJsMessage Get(Int16 sessionId)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Get()");

			try
			{
				IJsMessage message=null;

				lock(this)
				{
					// Loops until it finds an unexpired message or empties the list, in which case
					// it returns null.
					while(queue_.Count > 0)
					{
						ReadAheadData dataItem =
							(ReadAheadData) queue_.RemoveLast();

						IProxyQueue proxyQueue = dataItem.ProxyQueue;

						IByteBuffer data = dataItem.Data;

						message = Convert(data);

						Boolean isExpired = false;
						// A value of -1 means the message has no expiry.
						long TTL = message.RemainingTimeToLive;
						//Check to see if its expired
						if (TTL != -1)
						{
							// The time to live is in milliseconds and becomes ticks at 10000 per
							// millisecond, with 500 ms added. Example: 1000 becomes 15000000
							// ticks, so the message expires 1.5 s after its arrival tick.
							long now = DateTime.Now.Ticks;
							long arrived = dataItem.ArrivalTime;

							//Convert Expiry time to ticks
							TTL = (TTL + 500L) * 10000L;
							
							if (tc.DebugEnabled)
							    Tr.Debug(tc, "Arrived: " + (new DateTime(arrived)) +
										", Now: " + (new DateTime(now)) + 
										", Expires: " + (new DateTime(arrived + TTL)));
							
							if ((now) > (arrived + TTL))
							{
								if (tc.DebugEnabled)
									Tr.Debug(tc, "Message has expired: " + message.MessageHandle);
								isExpired = true;
							}
						}

						//This was needed as the way bytesGivenToUserSinceLastRequestForMsgs_ variable was worked out meant that
						//the variable would be negative when a ttl'd message was delivered.
						if (trackBytes_) 
						{
							bytesGivenToUserSinceLastRequestForMsgs_ += data.NumberRemaining;
						}
						totalBytesGiven_ += bytesGivenToUserSinceLastRequestForMsgs_;

						// Depth falls for expired messages too, since they also leave the list.
						currentBytesOnQueue_ -= data.NumberRemaining;

						// DefaultMessageSize control
						if (trackBytes_ && bytesGivenToUserSinceLastRequestForMsgs_ >= HIGH_QUEUE_BYTES - LOW_QUEUE_BYTES)
						{
							// Reached once the bytes handed out reach HIGH minus LOW, for example
							// 50000 with marks of 100000 and 50000. Pending adjusted marks are
							// committed first, so the request carries the new high mark.
							if(NEW_HIGH_QUEUE_BYTES != 0) //nb if 0 then no alteration has been made. We just communicate the current default.
							{
								HIGH_QUEUE_BYTES = NEW_HIGH_QUEUE_BYTES;
								LOW_QUEUE_BYTES = NEW_LOW_QUEUE_BYTES;
							}
							convHelper_.RequestMoreMessages(
								bytesReceivedSinceLastRequestForMsgs_, HIGH_QUEUE_BYTES);
							bytesGivenToUserSinceLastRequestForMsgs_ = 0;
							bytesReceivedSinceLastRequestForMsgs_ = 0;
							totalRequests_++;
							lastRequestForMessagesTime_ = DateTime.Now;
							// Counts requests made just as the queue drained.
							if (queue_.Count == 0) goneEmptyCount_++;
						}

						if(!isExpired)
						{
							break;
						}
						else
						{
							// An expired message whose reliability ranks above the unrecoverable
							// level is released with UnlockSet, except on multicast proxy queues.
							// A failure is recorded through FFDC and the loop goes on.
							if(IsRecoverable(message) && !(proxyQueue is MulticastReadAheadProxyQueueImpl))  //SIB0113b.comms.3
							{
								try
								{
									convHelper_.UnlockSet(
										new SIMessageHandle[]{message.MessageHandle});
								}
								catch(SIException e) 
								{
									FFDCFilter.ProcessException(
										e,
										"IBM.XMS.SIB.Comms.Client.ProxyQueue.Queue.AsynchConsumerQueue.DeliverBatch",
										"XMS_SIBCOMMS_42",
										this);
								}
							}
						}
						// Cleared so that draining the list returns null rather than the last
						// expired message; an unexpired one has already broken out.
						message = null;
					} // End while.
				} // End lock.

				return message;
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "Get()");
			}
		}

		/// <summary>
		/// Length is the smaller of depth and batchSize, fixed before any Get. Get may skip expired
		/// items, so later slots can be null. The nested lock(this) in Get does not block because
		/// monitors are reentrant.
		/// </summary>
		public IJsMessage[] GetBatch(
			Int32 batchSize,
			Int16 id)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "GetBatch()");

			try
			{
				lock(this)
				{
					Int32 count = queue_.Count;
					if (count > batchSize)
					{
						count = batchSize;
					}
					IJsMessage[] result = new IJsMessage[count];
					for(Int32 i=0; i<result.Length; i++)
					{
						result[i] = Get(id);
					}
					return result;
				}
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "GetBatch()");
			}
		}

		public override Boolean IsEmpty(Int16 sessionId)
		{
			try
			{
				if (tc.EntryEnabled)
					Tr.Entry(tc, "IsEmpty.get()");

				Boolean empty;
				lock(this)
				{
					empty = (queue_.Count == 0);
				}
				
				if (tc.DebugEnabled)
					Tr.Debug(tc, "IsEmpty.get(): Returning: " + empty);
				return empty;
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "IsEmpty.get()");
			}
		}

		public override Boolean IsQueueEmpty
		{
			get { return queue_.Count == 0; }
		}

		/// <summary>
		/// Clears the list; advancing the batch number, only when tracking bytes, makes later puts
		/// tagged with the old number get dropped. Byte counters are left as they are.
		/// </summary>
		public override void UnlockAll()
		{
			lock(this)
			{
				if(trackBytes_)
				{
					//A readahead queue only stores published messages. Therefore we don't need to associate the QueueData item
					// with a locked messages item - therefore we use a single variable currentBatchNumber_
					currentBatchNumber_++;
				}

				//Then clear the items on the queue
				queue_.Clear();
			}
		}

		/// <summary>
		/// Clears the list but keeps the batch number and byte counters, so puts with the current
		/// batch are still accepted; sessionId is only traced.
		/// </summary>
		public override void Purge(
			Int16 sessionId)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Purge()");

			if (tc.DebugEnabled)
				Tr.Debug(tc, "Purge(): sessionId = " + sessionId);

			lock(this)
			{
				queue_.Clear();
			}

			if (tc.EntryEnabled)
				Tr.Exit(tc, "Purge()");
		}

		internal IConversationHelper ConvHelper
		{
			set { convHelper_ = value; }
		}

		public override String ToString()
		{
			return "ReadAheadQueue[" + GetHashCode().ToString("X") + "]" +
				":- CurDepth: " + queue_.Count +
				", messagesReceived: " + messagesReceived_ +
				", totalRequests: " + totalRequests_ +
				", goneEmptyCount: " + goneEmptyCount_ +
				", bytesGivenToUserSinceLastRequest: " + bytesGivenToUserSinceLastRequestForMsgs_ +
				", bytesReceivedSinceLastRequest: "+ bytesReceivedSinceLastRequestForMsgs_ +
				", totalBytesGiven: " + totalBytesGiven_;
		}

		/// <summary>
		/// Recoverable means ranked strictly above the configured unrecoverable level.
		/// </summary>
		private Boolean IsRecoverable(IJsMessage mess)
		{
			Reliability reliability=mess.Reliability;

			return (reliability.CompareTo(unrecoverableReliability_)) > 0;
		}

		public override void Put(
			QueueData queueData,
			Int16 msgBatch)
		{
			PutInternal(queueData, msgBatch, true);
		}

		public override void DeliverBatch(
			Int32 batchSize, Int16 sessionId, IConversationHelper convHelper)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "DeliverBatch", batchSize, sessionId, convHelper);

			Exception ex = null;

			// The consumer is found through the proxy queue of the item at index 0, read before
			// any message is removed.
			QueueData proxyQueueData = (QueueData) queue_[0];
			IAsynchConsumerProxyQueue proxyQueue =
				(IAsynchConsumerProxyQueue) proxyQueueData.ProxyQueue;

			// Records the delivering thread; it is cleared again on every path below.
			proxyQueue.AsynchConsumerThread =
				Thread.CurrentThread;
			try
			{
				IJsMessage[] messages = GetBatch(batchSize, sessionId);

				LockedMessageEnumerationImpl messageEnumeration =
					new LockedMessageEnumerationImpl(
						proxyQueue,
						this,
						messages,
						Thread.CurrentThread,
						proxyQueue.LMEOperationMonitor);

				// The user callback gets the enumeration, and afterwards any messages it did not
				// look at are unlocked.
				proxyQueue.AsynchConsumerCallback.Invoke(
					messageEnumeration);

				int remainingMessageCount =
					messageEnumeration.RemainingMessageCount;
				if (remainingMessageCount != 0)
				{
					if (tc.DebugEnabled) Tr.Debug(tc, "There are still " + remainingMessageCount + " locked messages! - Unlocking them");
					messageEnumeration.UnlockUnseen();
				}
			}
			catch (Exception e) 
			{
				// On failure the exception is recorded and passed to the session for asynchronous
				// delivery, and all its messages are unlocked.
				FFDCFilter.ProcessException(e, "IBM.XMS.SIB.Comms.Client.ProxyQueue.Queue.AsynchConsumerQueue.DeliverBatch", "XMS_SIBCOMMS_37", this);
				proxyQueue.AsynchConsumerThread = null;

				ConsumerSessionProxy sessProxy = (ConsumerSessionProxy) proxyQueue.DestinationSessionProxy;
				sessProxy.DeliverAsyncException(e);
				try
				{
					sessProxy.UnlockAll();
				}
				catch (SIException e2) 
				{
					FFDCFilter.ProcessException(e2, "IBM.XMS.SIB.Comms.Client.ProxyQueue.Queue.AsynchConsumerQueue.DeliverBatch", "XMS_SIBCOMMS_38", this);
				}
			}

			// Flags set by the user inside the callback. Close wins over stop, and if neither is
			// set the proxy queue goes back to AsynchConsumerManager for the next dispatch.
			Boolean closeRequest = proxyQueue.DidUserCloseInsideAsynchCallback;
			Boolean stopRequest = proxyQueue.DidUserStopInsideAsynchCallback;

			// The thread is cleared before Close or Stop runs.
			proxyQueue.AsynchConsumerThread = null;
			ConsumerSessionProxy destinationSessionProxy =
				(ConsumerSessionProxy) proxyQueue.DestinationSessionProxy;
			if(closeRequest)
			{
				try 
				{
					destinationSessionProxy.Close();
				}
				catch (SIException e) 
				{
					
					FFDCFilter.ProcessException(
						e, 
						"IBM.XMS.SIB.Comms.Client.ProxyQueue.Queue.AsynchConsumerQueue.DeliverBatch", 
						"XMS_SIBCOMMS_39",
						this);
					destinationSessionProxy.DeliverAsyncException(e);
				}
			}
			else if (stopRequest)
			{
				try 
				{
					destinationSessionProxy.Stop();
				}
				catch (SIException e) 
				{
					FFDCFilter.ProcessException(
						e, 
						"IBM.XMS.SIB.Comms.Client.ProxyQueue.Queue.AsynchConsumerQueue.DeliverBatch",
						"XMS_SIBCOMMS_40",
						this);
					destinationSessionProxy.DeliverAsyncException(e);
				}
			}
			else
			{
				AsynchConsumerManager.Instance.Dispatch(proxyQueue);
			}

			if (tc.EntryEnabled)
				Tr.Exit(tc, "DeliverBatch");
		}

		/// <summary>
		/// Same effect as the constructor's track argument.
		/// </summary>
		public Boolean TrackBytes
		{
			set { trackBytes_ = value; }
		}

		public override Object ConcurrentAccessLock
		{
			get { return concurrentAccessLock_; }
		}

		/// <summary>
		/// Keeps the DateTime.Now.Ticks value taken at put time, which Get uses as the start of the
		/// time to live.
		/// </summary>
		internal class ReadAheadData : QueueData
		{
			private Int64 arrivalTime;

			public ReadAheadData(
				QueueData data,
				Int64 arrivalTime) 
				: base(data.ProxyQueue, data.LastInBatch, data.Data)
			{
				this.arrivalTime = arrivalTime;
			}

			public Int64 ArrivalTime
			{
				get { return arrivalTime; }
			}
		}
	}
}
