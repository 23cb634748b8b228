using System;
using System.Threading;
using System.Collections;
using IBM.XMS.Core;
using IBM.XMS.Comms;
using IBM.XMS.Util;
using IBM.XMS.SIB.JFAP.Packets;		

namespace IBM.XMS.SIB.JFAP
{
	internal abstract class JFAPConnection : IDisposable
	{
		private static TraceComponent tc = Tr.Register(typeof(JFAPConnection),
													  "XmsSibJFAP",
													  "IBM.XMS.NLS.CWSIJMessages");

		private const int HEARTBEAT_DISABLED = 0;
		private const int DEFAULT_TIMER_DUETIME = 1000;
		private const int DEFAULT_TIMER_PERIOD = 1000;

		// Minimum value accepted for the maximum transmission size
		private const int MIN_TRANSMISSION_SIZE = 4096;

		// Size of a newly allocated receive buffer
		private const int RECEIVE_BUFFER_SIZE = 32768;

		// Segment type sent to notify the peer of a connection close
		private const byte CONNECTION_CLOSED_SEGMENT = 255;

		/// <summary>
		/// The maximum transmission size in bytes
		/// </summary>
		private int maxTransmissionSize_ = 1048576; // 1024 * 1024 = 1MB

		// The number of pooled sent request objects
		private const int MAX_POOLED_SEND_REQUESTS = 10;

		private IoCompletionCallback recvIoCallback_;
		private IoCompletionCallback sendIoCallback_;

		// Conversation id generator
		private int nextConversationIdGenerator_;

		// Set once the conversation id generator has gone round the whole id range
		private int conversationIdsWrapped_;

		// Conversation id limit
		private const uint CONVERSATION_ID_LIMIT = 65536;

		// Number of conversations on this connection
		private int conversationCount_;

		// Synchronizing lock for TCP connection valid flag
		private readonly object connValidStatusLock_ = new object();

		// Application attachment
		private object attachment_;

		// Heartbeat enable interval in seconds
		private readonly object heartbeatLock_ = new object();
		private int heartbeatInterval_ = 300;
		private int heartbeatIntervalms_ = 300000;
		private int heartbeatResponseTimeout_ = 7; // seconds
		private TimeSpan heartbeatResponseTimeoutTimeSpan_ = new TimeSpan(0, 0, 7);

		// Heartbeat bookkeeping timer
		private int timerPeriod_ = DEFAULT_TIMER_PERIOD;
		private int timerDueTime_ = DEFAULT_TIMER_DUETIME;
		private int packetsReceivedCounter_;
		private int lastPacketCounterObserved_;
		private int numPeriodsOfNoChange_;
		private int awaitingHeartbeatResponse_;
		private TimeSpan currentHeartbeatResponseTimeout_;
		private DateTime heartbeatReqSentTime_;

		// Heartbeat timer
		private Timer livelinessTimer_;

		// Set while the liveliness check is running
		private int timerFuncBusy_;

		// Set once receiving has been started
		private int receiving_;

		// Set once disposal has started
		private int disposed_;

		// Send objects
		private ObjectPool sendRequestPool_;

		// Underlying connection and its sender
		private IConnection connection_;
		private ISender sender_;

		// Conversation instance creation lock
		private readonly object convCreateLock_ = new object();

		// Conversation hashtable
		private Hashtable/*<ushort, ConversationTableEntry>*/ conversations_;

		// Connection closed listener
		private IConnectionClosedListener closeListener_;

		/// <summary>
		/// Current state of this connection.
		/// </summary>
		private ConnectionState state_ = ConnectionState.Open;

		/// <summary>
		/// Lock allowing multiple readers or one writer simulteaneous access to this classes state (e.g. conversation
		/// list and validity status) during sends and invalidations.
		/// </summary>
		private ReaderWriterLock stateChangeLock_ = new ReaderWriterLock();

		#region Conversations

		public abstract IConversationMetaData MetaData { get; }

		private sealed class ConversationTableEntry
		{
			public IConversation conversation;
			public IConversationReceiveListener recvListener;
			public ISendListener sendListener;
		}

		#endregion // Conversations

		#region Receive Buffers

		private enum ReceiveBufferState
		{
			Initialized = 0,
			Inflight = 1,
			Completed = 2
		}

		private sealed class ReceiveBuffer : IPoolManagerHelper, IPooledObject
		{
			/// <summary>
			/// The buffer that is used for the consumption of the buffered recevied data. 
			/// Since the data is buffered, it will have a position and limit.
			/// </summary>
			private IByteBuffer buffer_;

			/// <summary>
			/// Used only for I/O (sends and receives).  By using a different instance of the byte buffer,
			/// we can continue consuming the data off the wire while starting
			/// another receive at the same time, minimizing latency.
			/// </summary>
			private IByteBuffer ioBuffer_;

			private ReceiveBuffer next_;

			private ReceiveBufferState state_;

			public ReceiveBuffer(IByteBuffer buffer)
			{
				buffer_ = buffer;

				ioBuffer_ = buffer.Clone();
				ioBuffer_.Rewind();

				buffer_.Empty();

				state_ = ReceiveBufferState.Initialized;
			}

			/// <summary>
			/// Resets all important fields in this object.
			/// </summary>
			public void Clear()
			{
				buffer_.Position = 0;
				buffer_.Limit = 0;
				ioBuffer_.Clear();
				state_ = ReceiveBufferState.Initialized;
				next_ = null;
			}

			public IByteBuffer IoBuffer
			{
				get
				{
					return ioBuffer_;
				}
			}

			public IByteBuffer ConsumptionBuffer
			{
				get
				{
					return buffer_;
				}
			}

			public ReceiveBuffer Next
			{
				get
				{
				    return next_;
				}
				set
				{
				    next_ = value;
				}
			}

			public ReceiveBufferState State
			{
				get
				{
					return state_;
				}
				set
				{
					state_ = value;
				}
			}

			private short poolId_ = PoolManager.InvalidPoolIdValue;

			short IPoolManagerHelper.PoolId
			{
				get
				{
					return poolId_;
				}
				set
				{
					poolId_ = value;
				}
			}

			void IPooledObject.RemovedFromPoolNotification()
			{
			}

			void IPooledObject.AttemptToPoolNotication()
			{
				Clear();
			}
		}
		
		private sealed class ReceiveBufferList
		{
			private ReceiveBuffer head_;
			private ReceiveBuffer tail_;

			public void AddToTail(ReceiveBuffer buffer)
			{
				if (head_ == null)
				{
					head_ = buffer;
					head_.Next = null;
					tail_ = head_;
				}
				else
				{
					buffer.Next = null;
					tail_.Next = buffer;
					tail_ = buffer;
				}
			}

			public ReceiveBuffer Head
			{
				get
				{
					return head_;
				}
			}

			public ReceiveBuffer RemoveFromHead()
			{
				if (head_ != null)
				{
					ReceiveBuffer removed = head_;
					head_ = head_.Next;
					if (head_ == null)
					{
						tail_ = null;
					}
					removed.Next = null;
					return removed;
				}
				else
				{
					return null;
				}
				
			}

			public void Remove(ReceiveBuffer remove)
			{
				if (remove == null || head_ == null)
				{
					return;
				}
				
				if (head_ == remove)
				{
					head_ = remove.Next;
					if (tail_ == remove)
					{
						tail_ = null;
					}
					remove.Next = null;
				}
				else
				{
					for (ReceiveBuffer prev = head_; prev.Next != null; prev = prev.Next)
					{
						if (prev.Next == remove)
						{
							prev.Next = remove.Next;	
							if (tail_ == remove)
							{
								tail_ = prev;
							}
							return;
						}
					}
				}
			}

			public bool Empty
			{
				get
				{
					if (head_ != null)
					{
						return false;
					}
					else
					{
						return true;
					}
				}
			}
		}

		private ReceiveBufferList inflightReceiveBufferList_ = new ReceiveBufferList();

		private ReceiveBufferList completedReceiveBufferList_ = new ReceiveBufferList();

		private int totalReceiveBytesCompleted_;

		private ReceiveBuffer currCompletedBuffer_;

		private PrimaryHeader currPrimaryHeader_;

		private static PoolManager receiveBufferPoolManager_;

		private readonly object receivedBytesCountLock_ = new object();

		#endregion // Receive Buffers

		#region Pool Objects

		private const int MAX_RECEIVE_BUFFER_POOL_SIZE = 10;

		private static int NUM_RECEIVE_BUFFER_POOLS = 4;

		private static IPool CreateReceiveBufferPool(string name, object context)
		{
			return new ObjectPool(name, MAX_RECEIVE_BUFFER_POOL_SIZE, null);
		}

		private static void FreeReceiveBuffer(ReceiveBuffer receiveBuffer)
		{
			if (!receiveBufferPoolManager_.Checkin(receiveBuffer))
			{
				receiveBuffer.IoBuffer.Release();
			}
		}

		#endregion // Pool Objects

		private static ReceiveBuffer AllocateReceiveBuffer()
		{
			ReceiveBuffer buffer = (ReceiveBuffer) receiveBufferPoolManager_.Checkout();
			if (null == buffer)
			{			
				buffer = new ReceiveBuffer(ByteBufferFactory.Instance.Make(RECEIVE_BUFFER_SIZE));
			}
			return buffer;		
		}

		/// <summary>
		/// Parses the next primary header out of the completed receive buffers.  Returns null
		/// if not enough data has been received yet.
		/// </summary>
		private PrimaryHeader ParseForPrimaryHeader()
		{
			lock (receivedBytesCountLock_)
			{
				if (totalReceiveBytesCompleted_ < PrimaryHeader.HeaderLength)
				{
					return null;
				}

				totalReceiveBytesCompleted_ -= PrimaryHeader.HeaderLength;
			}

			if (currCompletedBuffer_ == null || currCompletedBuffer_.ConsumptionBuffer.NumberRemaining <= 0)
			{
				if (currCompletedBuffer_ != null)
				{
					FreeReceiveBuffer(currCompletedBuffer_);
				}

				lock (completedReceiveBufferList_)
				{
					currCompletedBuffer_ = completedReceiveBufferList_.RemoveFromHead();
				}
			}

			if (currCompletedBuffer_.ConsumptionBuffer.NumberRemaining > PrimaryHeader.HeaderLength)
			{
				return PrimaryHeader.Make(currCompletedBuffer_.ConsumptionBuffer);
			}

			// The header is split between buffers, so gather it into its own buffer
			IByteBuffer headerBuffer = ByteBufferFactory.Instance.Make(PrimaryHeader.HeaderLength);
			do
			{
				headerBuffer.Write(currCompletedBuffer_.ConsumptionBuffer);
				if (currCompletedBuffer_.ConsumptionBuffer.NumberRemaining <= 0)
				{
					FreeReceiveBuffer(currCompletedBuffer_);

					lock (completedReceiveBufferList_)
					{
						currCompletedBuffer_ = completedReceiveBufferList_.RemoveFromHead();
					}
				}
			}
			while (headerBuffer.NumberRemaining > 0 && currCompletedBuffer_ != null);

			headerBuffer.Flip();
			return PrimaryHeader.Make(headerBuffer);
		}

		//--------------------------------------------------------------------------------
		// Constructors
		//--------------------------------------------------------------------------------
		static JFAPConnection()
		{
			receiveBufferPoolManager_ = new PoolManager(NUM_RECEIVE_BUFFER_POOLS,
													   new CreatePoolHandler(CreateReceiveBufferPool),
													   null,
													   typeof(ReceiveBuffer),
													   null,
													   "ReceiveBufferPoolManager");
		}

		public JFAPConnection(IConnection connection, ISenderFactory senderFactory)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ctor ");

			if (connection == null && tc.DebugEnabled)
			{
				Tr.Debug(tc, "JFAPConnection ctor: connection == null");
				throw new ArgumentNullException("connection");
			}
			if (senderFactory == null && tc.DebugEnabled)
			{
				Tr.Debug(tc, "JFAPConnection ctor: senderFactory == null");
				throw new ArgumentNullException("senderFactory");
			}

			// allocate object pool of send requests 
			sendRequestPool_ = new ObjectPool("SendRequestPool_" + this, MAX_POOLED_SEND_REQUESTS, typeof(SendRequest));

			// define callback objects
			this.recvIoCallback_ = new IoCompletionCallback(ReceiveIoCompletionCallback);
			this.sendIoCallback_ = new IoCompletionCallback(SendIoCompletionCallback);

			conversations_ = Hashtable.Synchronized(new Hashtable());

			this.connection_ = connection;
			this.sender_ = senderFactory.Make(this.connection_);

			// Set the sending listener for every send request
			this.sender_.SendCompleteCallback = sendIoCallback_;
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~JFAPConnection()
		{
			Dispose(false);
		}

		private void ThrowIfDisposed()
		{
			if (disposed_ != 0)
			{
				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "ThrowIfDisposed(): Object disposed, throwing exception.");
				}
				throw new ObjectDisposedException(GetType().FullName);
			}
		}

		private bool IsDisposed
		{
			get
			{
				return disposed_ != 0;
			}
		}

		private ushort NextConversationId()
		{
			uint conv_id;

			// if we have gone around the entire loop
			if(conversationIdsWrapped_ == 0) {
				// generate a new id and if it is 0, regenerate a new id as 0 is not allowed
				do {
					// Conversation id's are in the range of 0 - 65535
					// get next conversation number in the sequence
					conv_id = (uint) Interlocked.Increment(ref nextConversationIdGenerator_);
					// Now set the flag indicating we have gone round the id loop.
					if (conv_id == 65535) {
					    conversationIdsWrapped_ = 1;
					}
				} while(conv_id == 0); // don't allow a conversation_id of 0
			}
			else {
				lock (ConversationImpl.releasedConvID) {
					conv_id = ConversationImpl.releasedConvID.Dequeue();
				}
			}

			return (ushort)(conv_id % CONVERSATION_ID_LIMIT);
		}

		public event NewConversationEventHandler NewConversationEvent;

                // Call this method to invoke any registered NCE
		protected virtual void OnNewConversation(IConversation conv) 
                {
			if( NewConversationEvent != null )
                    NewConversationEvent(this, new ConversationEventArgs(conv));
		}

		public event CloseConversationEventHandler CloseConversationEvent;

		// Call this method to invoke any registered CCE
		protected virtual void OnCloseConversation(IConversation conv)
		{
			if( CloseConversationEvent != null )
			    CloseConversationEvent(this, new ConversationEventArgs(conv));
                }

		public int MaxTransmissionSize
		{
			get
			{
				ThrowIfDisposed();

				return maxTransmissionSize_;
			}

			set
			{
				ThrowIfDisposed();

				if (value >= MIN_TRANSMISSION_SIZE)
				{
					maxTransmissionSize_ = value;
				}
			}
		}

		/// <summary>
		/// Accessor for application-provided attachment.
		/// </summary>
		public object Attachment
		{
			get
			{
				ThrowIfDisposed();

				return attachment_;
			}

			set
			{
				ThrowIfDisposed();

				attachment_ = value;
			} // accessor
		}

		public IConnectionClosedListener ConnectionClosedListener
		{
			set
			{
				closeListener_ = value;
			}
		}

		public IConversation[] Conversations
		{
			get
			{
				ThrowIfDisposed();

				IConversation[] convs;
				lock (conversations_.SyncRoot)
				{
					// Allocate array of correct size.
					int max = conversations_.Count;
					convs = new IConversation[max];

					// Get conversations out of hashtable
					IDictionaryEnumerator ie = conversations_.GetEnumerator();
					int i = 0;
					while (ie.MoveNext())
					{
						convs[i++] = ((ConversationTableEntry)ie.Value).conversation;
					}
				}

				return convs;
			}
		}

		// Accessor
		public int HeartbeatInterval
		{
			get
			{
				ThrowIfDisposed();

				return heartbeatInterval_;
			}
			set
			{
				ThrowIfDisposed();

				if (value >= 0)
				{
					lock (heartbeatLock_)
					{
						if (value != HEARTBEAT_DISABLED)
						{
							heartbeatInterval_ = value;
							heartbeatIntervalms_ = value * 1000;
							livelinessTimer_.Change(timerDueTime_, timerPeriod_);
						}
						else
						{
							heartbeatInterval_ = HEARTBEAT_DISABLED;
							if (Interlocked.CompareExchange(ref awaitingHeartbeatResponse_, 0, 0) == 0)
							{
								livelinessTimer_.Change(Timeout.Infinite, Timeout.Infinite);
							}
						}
					}
				}

			} // property setter
		} // property

		// Accessor
		public int HeartbeatTimeout
		{
			get
			{
				ThrowIfDisposed();

				return heartbeatResponseTimeout_;
			}
			set
			{
				ThrowIfDisposed();

				if (value > 0)
				{
					lock (this.heartbeatLock_)
					{
						heartbeatResponseTimeout_ = value;
						heartbeatResponseTimeoutTimeSpan_ = new TimeSpan (0, 0, value);
					}
				}

			} // property setter
		} // property

		//--------------------------------------------------------------------------------
		// Conversation methods
		//--------------------------------------------------------------------------------

		public IConversation NewConversation(IConversationReceiveListener conversationReceiveListener)
		{
			ThrowIfDisposed();

			ushort id = NextConversationId();

			ConversationTableEntry entry = new ConversationTableEntry();
			bool firstConversation;

			lock (convCreateLock_)
			{
				firstConversation = (Interlocked.CompareExchange(ref this.conversationCount_, 0, 0) == 0);

				// Create new conversation object
				entry.conversation = new ConversationImpl(id, firstConversation, this, conversationReceiveListener);
			
				try
				{
					conversations_.Add(id, entry);
					Interlocked.Increment(ref conversationCount_);

					try
					{
						OnNewConversation(entry.conversation);
					}
					catch (Exception e)
					{
						FFDCFilter.ProcessException(e, "IBM.XMS.SIB.JFAP.JFAPConnection.NewConversation", "XMS_JFAP_20", this);
						if (tc.DebugEnabled)
						{
							Tr.Debug(tc, "JFAPConnection NewConnection(IConversationReceiveListener) : OnNewConversation(" + id + ") threw exception:");
							Tr.Debug(tc, e.ToString());
						}
					}
				}
				catch (Exception e)
				{
					FFDCFilter.ProcessException(e, "IBM.XMS.SIB.JFAP.JFAPConnection.NewConversation", "XMS_JFAP_21", this);
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "JFAPConnection NewConnection(" + id + ") : Caught exception adding conversation to hashtable:");
						Tr.Debug(tc, e.ToString());
					}
					entry.conversation = null;
				}
			}

			return entry.conversation;
		}

		protected IConversation NewConversation(ushort id)
		{
			ThrowIfDisposed();

			ConversationTableEntry entry = new ConversationTableEntry();

			bool firstConversation;

			lock (convCreateLock_)
			{
				firstConversation = (Interlocked.CompareExchange(ref this.conversationCount_, 0, 0) == 0);

				// Create new conversation object
				entry.conversation = new ConversationImpl(id, firstConversation, this, null);
			
				try
				{
					conversations_.Add(id, entry);
					Interlocked.Increment(ref conversationCount_);

					try
					{
						OnNewConversation(entry.conversation);
					}
					catch (Exception e)
					{
						FFDCFilter.ProcessException(e, "IBM.XMS.SIB.JFAP.JFAPConnection.NewConversation", "XMS_JFAP_22", this);
						if (tc.DebugEnabled)
						{
							Tr.Debug(tc, "JFAPConnection NewConnection(" + id + ") : OnNewConversation threw exception:");
							Tr.Debug(tc, e.ToString());
						}
					}
				}
				catch (Exception e)
				{
					FFDCFilter.ProcessException(e, "IBM.XMS.SIB.JFAP.JFAPConnection.NewConversation", "XMS_JFAP_23", this);
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "JFAPConnection NewConnection(" + id + ") : Caught exception adding conversation to hashtable:");
						Tr.Debug(tc, e.ToString());
					}

					Interlocked.Decrement(ref conversationCount_);

					return null;
				}
			}

			try
			{
				//Activate conversation
				entry.conversation.Activate();
			}
			catch (Exception e)
			{
				FFDCFilter.ProcessException(e, "IBM.XMS.SIB.JFAP.JFAPConnection.NewConversation", "XMS_JFAP_24", this);
				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "JFAPConnection NewConnection(" + id + ") : Exception caught while activating conversation.");
					Tr.Debug(tc, e.ToString());
				}
				conversations_.Remove(id);
				Interlocked.Decrement(ref conversationCount_);
				entry.conversation = null;
			}
			
			return entry.conversation;
		} // method

		public void CloseConversation(ushort convId)
		{
			ThrowIfDisposed();

			ConversationTableEntry entry;

			lock (conversations_.SyncRoot)
			{
				entry = (ConversationTableEntry) conversations_[convId];
				if (entry == null)
				{
					throw new ArgumentException("conversationId");
				}

				conversations_.Remove(convId);
			}

			OnCloseConversation(entry.conversation);

			Interlocked.Decrement(ref conversationCount_);

		} // method

		public void RegisterConversationCallbacks(ushort conversationId, ISendListener sendListener,
												IConversationReceiveListener recvListener)
		{
			ThrowIfDisposed();

			ConversationTableEntry entry = (ConversationTableEntry) conversations_[conversationId];
			if (entry == null)
			{
				throw new ArgumentException("conversationId");
			}

			entry.recvListener = recvListener;
			entry.sendListener = sendListener;
		} // method

		//--------------------------------------------------------------------------------
		// Disposal methods
		//--------------------------------------------------------------------------------

		/// <summary>
		/// Closes the connection to the server.  Releases all resources used.
		/// </summary>
		public void Close()
		{
			Dispose();
		}

		/// <summary>
		/// Closes the connection to the server.  Releases all resources used.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (Interlocked.Increment(ref disposed_) != 1)
			{
				// Return if this object has already attempted to run Dispose() already.
				return;
			}

			if (disposing)
			{

				if (this.livelinessTimer_ != null)
				{
					this.livelinessTimer_.Dispose();
				}

				lock (conversations_.SyncRoot)
				{
					// Close *each* of the conversations, notifying the server of this close
					IDictionaryEnumerator ie = conversations_.GetEnumerator();
					while (ie.MoveNext())
					{
						ConversationTableEntry entry = (ConversationTableEntry)ie.Value;
						IConversation conv = entry.conversation;
						if (conv != null)
						{
							conv.Close();
						}
					}
					conversations_.Clear();
				}

				// Physically close the connection, but don't send connection closed
				// exceptions.  Basically, close the connection quickly.	
				PhysicalClose(true, true);
			}

			state_ = ConnectionState.Closed;
		}//method

		public void Send(IByteBuffer[] data, IoPriority priority, bool pooled, bool exchange,
					JFAPSegmentType segmentType, ushort requestNumber,
					IConversation conversation, ISendListener sendListener,
					object state)
		{
			Send(data, priority, pooled, exchange, segmentType, requestNumber, conversation, sendListener, false, false, state);
		}

		public void Send(IByteBuffer[] data, IoPriority priority, bool pooled, bool exchange,
					JFAPSegmentType segmentType, ushort requestNumber,
					IConversation conversation, ISendListener sendListener,
					bool userRequest, bool terminate, object state)
		{
			ThrowIfDisposed();

			stateChangeLock_.AcquireReaderLock(Timeout.Infinite);

			try
			{
				if (state_ != ConnectionState.Open)
				{
					throw new SIConnectionDroppedException("CONNECTION_CLOSED_SICJ0044");
				}

				SendRequest sendRequest = (SendRequest)sendRequestPool_.Remove();
				if (null == sendRequest)
				{
					sendRequest = new SendRequest();
				}
				sendRequest.Reset(this, data, priority, pooled, exchange, segmentType, requestNumber,
					conversation, sendListener, userRequest, terminate, state);

				sender_.AsyncSendHandler(sendRequest);

			}

			finally
			{
				stateChangeLock_.ReleaseReaderLock();
			}
		}

		public void Send(IByteBuffer[] data, IoPriority priority, bool pooled, bool exchange,
					JFAPSegmentType segmentType, ISendListener sendListener,
					object state)
		{
			Send(data, priority, pooled, exchange, segmentType, sendListener, false, state);
		}

		public void Send(IByteBuffer[] data, IoPriority priority, bool pooled, bool exchange,
		                 JFAPSegmentType segmentType, ISendListener sendListener,
		                 bool terminate, object state)
		{
			ThrowIfDisposed();

			stateChangeLock_.AcquireReaderLock(Timeout.Infinite);

			try
			{
				if (!terminate && (state_ == ConnectionState.Closed))
				{
					throw new SIConnectionDroppedException("CONNECTION_CLOSED_SICJ0044", null);
				}
				
				SendRequest sendRequest = (SendRequest)sendRequestPool_.Remove();
				if (null == sendRequest)
				{
					sendRequest = new SendRequest();
				}
			
				sendRequest.Reset(this, data, priority, pooled, exchange, segmentType, 
				                  sendListener, false, terminate, state);
				
				sender_.AsyncSendHandler(sendRequest);

			}

			finally
			{
				stateChangeLock_.ReleaseReaderLock();

				// If a close is required, send out the request and wait on the queue with a timeout until
				// the close in the queue is flushed
				if(terminate)
				{
				  sender_.Queue.WaitForCloseToComplete();
				}
			}
		}

		public void StartReceive()
		{					
			ThrowIfDisposed();
						
			if (Interlocked.CompareExchange(ref this.receiving_, 1, 0) == 0)
			{
				try
				{
					PostReceive();
					PostReceive();
				}
				catch (Exception e)
				{
					FFDCFilter.ProcessException(e, "IBM.XMS.SIB.JFAP.JFAPConnection.StartReceive", "XMS_JFAP_35", this);
					receiving_ = 0;
				}

				livelinessTimer_ = new Timer(new TimerCallback(CheckConnectionLiveliness), // callback
											 null, // state object
											 timerDueTime_, // initial delay before the first callback fires
											 timerPeriod_); // period between subsequent callback fires
			}		
		}

		private void SendIoCompletionCallback(int bytesTransferred, Exception ex, object state)
		{
			SendRequest request = (SendRequest)state;
			IConversation conv = request.Conversation;

			if (conv != null)
			{
				ConversationTableEntry entry = (ConversationTableEntry)this.conversations_[conv.Id];
				if (entry != null)
				{
					ISendListener sendListener = entry.sendListener;
					if (sendListener != null)
					{
						try
						{
							if (ex == null)
							{
								sendListener.OnSendComplete(bytesTransferred,
															request.JFAPSegmentType,
															request.RequestNumber,
															request.Priority,
															conv,
															false,
															request.State);
							}
							else
							{
								sendListener.OnError(new SIConnectionLostException("Send Failed.", ex),
													 request.JFAPSegmentType,
													 request.RequestNumber,
													 request.Priority,
													 conv,
													 request.State);
							}
						}
						catch (Exception e)
						{							
							FFDCFilter.ProcessException(e, "IBM.XMS.SIB.JFAP.JFAPConnection.SendIoCompletionCallback", "XMS_JFAP_33", this);
							if (tc.DebugEnabled)
							{
								Tr.Debug(tc, "SendIoCompletionCallback(): Send listener threw an exception: " + e);
							}
						}
					}
				}
			}
			else
			{
				ISendListener sendListener = request.SendListener;

				if (sendListener != null)
				{
					try
					{
						if (ex == null)
						{
							sendListener.OnSendComplete(bytesTransferred,
														request.JFAPSegmentType,
														request.RequestNumber,
														request.Priority,
														null,
														false,
														request.State);
						}
						else
						{
							sendListener.OnError(new SIConnectionLostException("Send Failed.", ex),
												 request.JFAPSegmentType,
												 request.RequestNumber,
												 request.Priority,
												 null,
												 request.State);
						}
					}
					catch (Exception e)
					{						
						FFDCFilter.ProcessException(e, "IBM.XMS.SIB.JFAP.JFAPConnection.SendIoCompletionCallback", "XMS_JFAP_34", this);
						if (tc.DebugEnabled)
						{
							Tr.Debug(tc, "SendIoCompletionCallback(): Send listener threw an exception: " + e);
						}
					}
				}
				else if (tc.DebugEnabled)
				{
					string traceBuffer = string.Format("SendIoCompletionCallback(): No listener for completed send segment {0}", request.JFAPSegmentType);
					Tr.Debug(tc, traceBuffer);
				}
			}

			request.Clear();
			sendRequestPool_.Add(request);
		}
		
		private void ReceiveIoCompletionCallback(int bytesTransferred, Exception ex, object state)
		{
			//////////////////////////////////////////////////////////////////////////
			// We *must* receive the next packet before processing the received packet. There
			// is no ordering guarantee of received packets in .NET.  Therefore posting receives
			// serially seems inappropriate.
			//////////////////////////////////////////////////////////////////////////

			if (IsDisposed)
			{
				if (tc.DebugEnabled)
					Tr.Debug(tc, "ReceiveIoComplation(): Called but object is disposed.  Returning.");

				return;
			}

			ReceiveBuffer buffer = (ReceiveBuffer)state;

			// Increase the packets-received counter.  This counter is used to tell us if no packets
			// have been recieved between heartbeats.
			if (bytesTransferred > 0)
			{
				Interlocked.Increment(ref packetsReceivedCounter_);
			}

			if (ex == null)
			{
				buffer.ConsumptionBuffer.Limit = buffer.IoBuffer.Position; // Limit set to number of bytes received
				buffer.State = ReceiveBufferState.Completed;

				try
				{
					// Transfer any completed buffers from the receive buffer list to the completied receive buffer list.
					// This will allow the receive buffers to populated out of order and allow us to enforce the order.
					bool processData = TransferBuffersFromInflightToCompletedList();

					// Post another receive before processing data 
					PostReceive();
					
					if (processData)
					{
						ProcessReceivedData();	
					}
				}
				catch (Exception e)
				{
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "ReceiveIoCompletionCallback(): Exception caught while processing jfap data: " + e);
					}
					Invalidate(false, e);
				}
			}
			else
			{				
				lock (inflightReceiveBufferList_)
				{					
					inflightReceiveBufferList_.Remove(buffer);
				}

				buffer.Clear();
				receiveBufferPoolManager_.Checkin(buffer);

				Invalidate(false, ex);				
			}	
		}

		private bool TransferBuffersFromInflightToCompletedList()
		{			
			bool processReceivedBuffers = false;

			lock (inflightReceiveBufferList_)
			{
				ReceiveBuffer buffer = inflightReceiveBufferList_.Head;							
				if (buffer != null && 
					buffer.State == ReceiveBufferState.Completed)
				{
					processReceivedBuffers = true;
				
					// We do this to guarantee the interleaving of consumption and 
					// addition of bufferred JFAP data.  Specifically, the completion
					// handler should *not* have to wait for the consumption loop
					// in ProcessReceiveData() to complete before signaling new data.	
					lock (receivedBytesCountLock_)
					{
						lock (completedReceiveBufferList_)
						{					
							do
							{
								inflightReceiveBufferList_.RemoveFromHead();
								completedReceiveBufferList_.AddToTail(buffer);
								totalReceiveBytesCompleted_ += buffer.ConsumptionBuffer.NumberRemaining;

								buffer = inflightReceiveBufferList_.Head;
							}
							while (buffer != null && buffer.State == ReceiveBufferState.Completed);              
						}
					}
				}
			}

			return processReceivedBuffers;
		}

		private void ProcessReceivedData()
		{
			lock (receivedDataParseLock_)
			{
				while (true)
				{									
					if (currPrimaryHeader_ == null)
					{
						currPrimaryHeader_ = ParseForPrimaryHeader();
						if (currPrimaryHeader_ == null)
						{
							// No more primary headers can be parsed now
							return;
						}
						
						byte expectedPacketNum = receivePacketNumberGenerator_.Next();
						if (expectedPacketNum != currPrimaryHeader_.PacketNumber)
						{
							if(tc.DebugEnabled)
							{
								string traceBuffer = string.Format("ProcessReceivedData(): Expected packet number {0}, received packet number {1}!", 
																	expectedPacketNum, currPrimaryHeader_.PacketNumber);
								Tr.Debug(tc, traceBuffer);
							}

							Invalidate(false, new SIConnectionLostException());
							return;
						}
					}
					
					IByteBuffer payloadBuffer;

					// Verify that all data in the payload is available.
					if (currPrimaryHeader_.PayloadLength > 0)
					{	
						bool payloadAvaliable = false;
						lock (receivedBytesCountLock_)
						{
							payloadAvaliable = (totalReceiveBytesCompleted_ >= currPrimaryHeader_.PayloadLength);
						}
						
						if (!payloadAvaliable)
						{
							// We just have to wait for the rest of the data to arrive
							return;	
						}
						payloadBuffer = ByteBufferFactory.Instance.Make(currPrimaryHeader_.PayloadLength);

						// Note that the currCompletedBuffer_ might be non-null since we have
						// stored it as a member so that we can keep parsing when we have split
						// packets between buffers.
						if (currCompletedBuffer_ == null)
						{
							lock (completedReceiveBufferList_)
							{						
								currCompletedBuffer_ = completedReceiveBufferList_.RemoveFromHead();
							}						
						}

						do
						{
							IByteBuffer source = currCompletedBuffer_.ConsumptionBuffer;
							if (source.NumberRemaining <= 0)
							{																												
								FreeReceiveBuffer(currCompletedBuffer_);
								
								// Get another buffer from the available buffer list.
								lock (completedReceiveBufferList_)
								{
									currCompletedBuffer_ = completedReceiveBufferList_.RemoveFromHead();
								}
								source = currCompletedBuffer_.ConsumptionBuffer;
							}
							
							int srcOldPos = source.Position;
							source.Read(payloadBuffer);			
							lock (receivedBytesCountLock_)
							{
								totalReceiveBytesCompleted_ -= (source.Position - srcOldPos);
							}

						} while (payloadBuffer.NumberRemaining > 0);

						payloadBuffer.Rewind();
					}
					else
					{
						// payloadBuffer is null here since there is no payload attached to the packet
						payloadBuffer = null;
					}
					
					// Send data up stack within synchronized block.
					DispatchDataPacket(currPrimaryHeader_, payloadBuffer);
					
					currPrimaryHeader_ = null;
				}
			}
		}

		private void PostReceive()
		{
			ThrowIfDisposed();

			ReceiveBuffer rb = AllocateReceiveBuffer();
			rb.State = ReceiveBufferState.Inflight;
			lock (postReceiveLock_)
			{
				lock (inflightReceiveBufferList_)
				{
					inflightReceiveBufferList_.AddToTail(rb);
				}				

				try
				{
					connection_.Receive(rb.IoBuffer, rb, true, recvIoCallback_);
				}
				catch (Exception e)
				{					
					FFDCFilter.ProcessException(e, "IBM.XMS.SIB.JFAP.JFAPConnection.PostReceive", "XMS_JFAP_27", this);
					lock (inflightReceiveBufferList_)
					{
						inflightReceiveBufferList_.Remove(rb);
					}
					FreeReceiveBuffer(rb);
					
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "PostReceive(): Caught exception posting receive: " + e);
					}
					Invalidate(false, e);
				}
			}
		}

		/// <summary>
		/// This function dispatches JFAPSegments either to their conversation receive listener (ConversationReceiveListener) or 
		/// the UnknownSegmentReceiveListener.
		/// </summary>
		private void DispatchDataPacket(PrimaryHeader ph, IByteBuffer dataBuffer)
		{
			if (tc.DebugEnabled)
			{
				string traceBuffer = string.Format("DispatchDataPacket(): Processing segment {0} ({1}).", ph.SegmentType, ((int)ph.SegmentType).ToString("D"));
				Tr.Debug(tc, traceBuffer);
			}

			if (SegmentHelpers.IsKnown(ph.SegmentType))
			{
				if (SegmentHelpers.IsReserved(ph.SegmentType))
				{
					switch (ph.SegmentType)
					{
						case JFAPSegmentType.HeartBeatRequest:
							ProcessHeartbeat();
							break;
						case JFAPSegmentType.HeartBeatResponse:
							ProcessHeartbeatResponse();
							break;
						case JFAPSegmentType.SegmentStart:
							ProcessSegmentStart(ph, dataBuffer);
							break;
						case JFAPSegmentType.SegmentMiddle:
							ProcessMultiSegmentData(ph, dataBuffer);
							break;
						case JFAPSegmentType.SegmentEnd:
							ProcessMultiSegmentData(ph, dataBuffer);
							break;
						case JFAPSegmentType.LogicalClose:
							ProcessLogicalClose();
							break;
						case JFAPSegmentType.Ping:
							ProcessPing();
							break;
						case JFAPSegmentType.PingResponse:
							ProcessPingResponse();
							break;
						case JFAPSegmentType.PhysicalClose:
							ProcessPhysicalClose();
							break;
						default:
							ProcessUnknownReservedSegment(ph.SegmentType);
							break;
					}
				}
				else
				{
					// Process other segments which are handled at other levels of the transport chain
					ConversationHeader conversationHdr = new ConversationHeader(dataBuffer);
					DispatchConversationDataPacket(ph, conversationHdr, dataBuffer);
				} // other segments
			} // Segment is known

		}

		/// <summary>
		/// This function takes the PHeader, convHdr and payloadBuffer and dispatches them to the correct
		/// conversation receive listener.
		/// </summary>
		/// <param name="primaryHdr"></param>
		/// <param name="convHdr"></param>
		/// <param name="payloadBuffer"></param>
		/// <returns>Returns TRUE if a conversation receive listener exists for the conversation and the event has
		/// been dispatched.</returns>
		protected bool DispatchConversationDataPacket(PrimaryHeader primaryHdr,
													  ConversationHeader convHdr,
													  IByteBuffer payloadBuffer)
		{
			ConversationTableEntry entry = (ConversationTableEntry)conversations_[convHdr.Id];

			if (entry != null)
			{
				IConversationReceiveListener convRecvListener = entry.recvListener;

				if (convRecvListener != null)
				{
					try
					{
						convRecvListener.OnNewData(payloadBuffer,
												  primaryHdr.SegmentType,
												  convHdr.RequestNumber,
												  primaryHdr.Priority, 
												  entry.conversation,
												  primaryHdr.PooledStorage,
												  primaryHdr.Exchange,
												  null);

					}
					catch (Exception e)
					{
						FFDCFilter.ProcessException(e, "IBM.XMS.SIB.JFAP.JFAPConnection.DispatchConversationDataPacket", "XMS_JFAP_18", this);
					} // try-catch
				}

				return true;
			} // Conversation ID was found

            // Otherwise, let the unknown conversation handler deal with the packet.
            else
            {
                return UnknownConversationHandler(primaryHdr, convHdr, payloadBuffer);
            }

		}

		protected abstract bool UnknownConversationHandler(PrimaryHeader primaryHdr,		
                                                           ConversationHeader convHdr,
		                                                   IByteBuffer payloadBuffer);


		protected void PhysicalClose(bool notifyPeer, bool fromDispose)
		{
			try
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "PhysicalClose()");
				if (tc.DebugEnabled)
					Tr.Debug(tc, "PhysicalClose(): notifyPeer = " + notifyPeer);

				// This lock guarantees that there are no sends in progress (readers) when
				// we acquire the lock as a writer
				stateChangeLock_.AcquireWriterLock(Timeout.Infinite);

				bool notClosed = (state_ != ConnectionState.Closed);
				state_ = ConnectionState.Closed; // This will prevent any other sends while we attempt to exit

				stateChangeLock_.ReleaseWriterLock();

				if (notClosed)
				{
					if (notifyPeer)
					{
						// Send physical close. Notify the server of an orderly connection shutdown
						IByteBuffer jveHeader = ByteBufferFactory.Instance.Make(1);
						jveHeader.Write((byte)1);
						jveHeader.Flip();

						ManualResetEvent waitHandle = new ManualResetEvent(false);
						SendCompleteListener sendCompleteListener = new SendCompleteListener(waitHandle);

					    IByteBuffer[] result = new IByteBuffer[1] { jveHeader };

						try
						{
							Request request = new Request( result, (JFAPSegmentType)CONNECTION_CLOSED_SEGMENT, 0, IoPriority.MsgHighMinusOne,
													 				sendCompleteListener, 0, true, null);

							// Wait for the data to be sent and flushed from the send queue, wait for 7 milliseconds only prior to giving up on the connection close.
							waitHandle.WaitOne(7, false);

							if(fromDispose)
							{
							  sender_.Queue.Close(true);
							}
						}
						catch (SIException exception)
						{
							FFDCFilter.ProcessException(exception, "IBM.XMS.SIB.JFAP.JFAPConnection.PhysicalClose", "XMS_JFAP_25", this);
							if (tc.DebugEnabled)
							{
								Tr.Debug(tc, "PhysicalClose(): Caught SIException: " + exception.ToString());
							}
						}
					}
					else
					{
						// We don't want to notify the server of an orderly close
						sender_.Queue.Close(true);
					}

					// Wait for the connection to quiesce.  We might have a send
					// in the send queue that we need to allow to finish before
					// we close the connection.
					sender_.Queue.WaitForCloseToComplete();

					connection_.Close();

					if (closeListener_ != null)
					{
						try
						{
							closeListener_.ConnectionClosed(attachment_);
						}
						catch (Exception e)
						{							
							FFDCFilter.ProcessException(e, "IBM.XMS.SIB.JFAP.JFAPConnection.PhysicalClose", "XMS_JFAP_26", this);
							if (tc.DebugEnabled)
							{
								Tr.Debug(tc, "PhysicalClose(): Exception " + e);
							}
						}

						closeListener_ = null;
					}
				} // not already closed
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "PhysicalClose()");
			}
		}

		internal virtual void Invalidate(bool notifyPeer, Exception exception)
		{
			try
			{
				if (tc.DebugEnabled) Tr.Entry(tc, "Invalidate()");

				// This lock guarantees that there are no sends in progress (readers) when
				// we acquire the lock as a writer
				stateChangeLock_.AcquireWriterLock(Timeout.Infinite);

				bool open = (state_ == ConnectionState.Open);
				if (open)
				{
					state_ = ConnectionState.Invalidating; // This will prevent any other sends while we attempt to exit
				}

				stateChangeLock_.ReleaseWriterLock();

				if (open)
				{
					JFAPConnectionBrokenException jfapConnBrokenExcep = new JFAPConnectionBrokenException("Invalidate()", exception);
					
					// We wake up all conversation receive listeners with an SIConnectionLostException.  
					WakeupAllConversationsWithException(jfapConnBrokenExcep, true);

					// We can immediately kill the physical connection.  We don't need to send a close
					// message because the connection is broken to begin with.					
					PhysicalClose(notifyPeer, false);
				}
				
				if (closeListener_ != null)
				{
					try
					{
						closeListener_.ConnectionClosed(attachment_);
					}
					catch (Exception e)
					{
						FFDCFilter.ProcessException(e, "IBM.XMS.SIB.JFAP.JFAPConnection.Invalidate", "XMS_JFAP_19", this);
						if (tc.DebugEnabled)
						{
							Tr.Debug(tc, "Invalidate(): Exception " + e);
						}
					}

					closeListener_ = null;
				}
			}
			finally
			{
				if (tc.DebugEnabled) Tr.Exit(tc, "Invalidate()");

			}
		}

		/// <summary>
		/// Any JFAP data which results in the named conversation not dispatching properly
		/// will be dispached to this method.
		/// </summary>
		protected void UnhandledConversationPacket(PrimaryHeader primaryHeader,
												 ConversationHeader convHdr,
												 IByteBuffer payloadBuffer)
		{
		}

		// This method can be used to deliver exceptions
		protected void WakeupAllConversationsWithException(SIConnectionLostException exception,
														  bool deliverToDefaultConversationReceiveListener)
		{
			try
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "WakeupAllConversationsWithException()");
				
				ThrowIfDisposed();
			
				lock (this.conversations_.SyncRoot)
				{
					IDictionaryEnumerator enumerator = conversations_.GetEnumerator();
					ArrayList entries = new ArrayList();

                    // Collect the entries first, then invalidate each conversation
					while (enumerator.MoveNext())
					{
						entries.Add(enumerator.Value);
					}
					
					for (int i = 0; i < entries.Count; i++)
					{
						ConversationImpl impl = (ConversationImpl)((ConversationTableEntry)entries[i]).conversation;
						impl.Invalidate(exception);

                        ClientConversationFactory.Instance.tracker_.CloseConversationHandler(this, null);
					}
					conversations_.Clear();
				}
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "WakeupAllConversationsWithException()");
			}
		}

		private void HandleIoException(int bytesTransferred, Exception ex)
		{
		}

		private void SendHeartbeatRequest()
		{
			// Should only be called from CheckConnectionLiveliness();

			currentHeartbeatResponseTimeout_ = heartbeatResponseTimeoutTimeSpan_;
			Interlocked.Exchange(ref awaitingHeartbeatResponse_, 1);			

			try
			{
				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "Sending Heartbeat Request to server.");
				}

				Send(null,
					 IoPriority.HeartBeat,
					 false,
					 false,
					 JFAPSegmentType.HeartBeatRequest,
					 null,
					 false,
					 null);

				heartbeatReqSentTime_ = DateTime.Now;
			}
			catch (SIConnectionLostException e)
			{
				FFDCFilter.ProcessException(e, "IBM.XMS.SIB.JFAP.JFAPConnection.SendHeartbeatRequest", "XMS_JFAP_38", this);
			}
			catch (SIConnectionDroppedException e)
			{
				FFDCFilter.ProcessException(e, "IBM.XMS.SIB.JFAP.JFAPConnection.SendHeartbeatRequest", "XMS_JFAP_38", this);
			}
		}


		private void ProcessHeartbeat()
		{
			try
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "ProcessHeartbeat()");

				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "Heartbeat request received from server.");
				}

				try
				{
					Send(null,
						 IoPriority.HeartBeat,
						 false,
						 false,
						 JFAPSegmentType.HeartBeatResponse,
						 null,
						 false,
						 null);

					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "Heartbeat response sent back to server.");
					}
				}
				catch (SIConnectionLostException sle)
				{
					FFDCFilter.ProcessException(sle, "IBM.XMS.SIB.JFAP.JFAPConnection.ProcessHeartbeat", "XMS_JFAP_28", this);
					Invalidate(false, sle);
				}
				catch (Exception e)
				{					
					FFDCFilter.ProcessException(e, "IBM.XMS.SIB.JFAP.JFAPConnection.ProcessHeartbeat", "XMS_JFAP_29", this);
					Invalidate(false, e);
				}
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "ProcessHeartbeat()");
			}
		}		

		private void ProcessHeartbeatResponse()
		{
			try
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "ProcessHeartbeatResponse()");
			
				if (Interlocked.CompareExchange(ref awaitingHeartbeatResponse_, 0, 1) == 1)
				{	
					// Disable the liveliness timer on the client when the heartbeat response arrives.
					if (heartbeatInterval_ == HEARTBEAT_DISABLED)
					{
						lock (heartbeatLock_)
						{
							if (heartbeatInterval_ == HEARTBEAT_DISABLED)
							{
								livelinessTimer_.Change(Timeout.Infinite, Timeout.Infinite);
							}
						}
					}
				}
				else 
				{	
					// Not awaiting a heartbeat response.
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "ProcessHeartbeatResponse(): Suprious hearbeat response.");
					}
				}
			}
			finally
			{				
				if (tc.EntryEnabled) Tr.Exit(tc, "ProcessHeartbeatResponse()");
			}
		}

		private void ProcessSegmentStart(PrimaryHeader primaryHeader, IByteBuffer data)
		{			
			ConversationHeader convHdr;
			try
			{
				convHdr = new ConversationHeader(data);
			}
			catch (Exception e)
			{
				FFDCFilter.ProcessException(e, "IBM.XMS.SIB.JFAP.JFAPConnection.ProcessSegmentStart", "XMS_JFAP_31", this);
				throw new SIConnectionLostException(e);
			}

			SegmentStartHeader segmentStartHdr;
			try
			{
				segmentStartHdr = new SegmentStartHeader(data);	
			}			 
			catch (Exception e)
			{				
				FFDCFilter.ProcessException(e, "IBM.XMS.SIB.JFAP.JFAPConnection.ProcessSegmentStart", "XMS_JFAP_32", this);				
				throw new SIConnectionLostException(e);
			}
			
			if (segmentStartHdr.TotalLength <= 0 || segmentStartHdr.TotalLength > int.MaxValue)
			{
				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "ProcessSegmentStart(): Segment start total length error: " + segmentStartHdr.TotalLength);
				}

				Invalidate(false, new SIConnectionLostException());
				return;
			}

			if (inflightMultiSegmentReceives[(int)primaryHeader.Priority] != null)
			{
				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "ProcessSegmentStart(): Inflight multi-segment receive already started for priority "+primaryHeader.Priority);
				}

				Invalidate(false, new SIConnectionLostException());
				return;
			}
			
			InflightMultiSegmentReceiveEntry entry = new InflightMultiSegmentReceiveEntry();
			entry.segmentType   = segmentStartHdr.SegmentType;
			entry.convId        = convHdr.Id;
			entry.requestNumber = convHdr.RequestNumber;
			entry.totalLength   = segmentStartHdr.TotalLength;

			entry.buffer = ByteBufferFactory.Instance.Make((int)entry.totalLength); 

			entry.buffer.Position = 0;
			entry.buffer.Limit = (int)entry.totalLength;

			entry.buffer.Write(data);

			entry.totalBuffered = entry.buffer.Position;

			inflightMultiSegmentReceives[(int)primaryHeader.Priority] = entry;
		}
		
		private void ProcessMultiSegmentData(PrimaryHeader primaryHeader, IByteBuffer data)
		{
			ConversationHeader convHdr;
			try
			{
				convHdr = new ConversationHeader(data);
			}
			catch (Exception e)
			{
				FFDCFilter.ProcessException(e, "IBM.XMS.SIB.JFAP.JFAPConnection.ProcessMultiSegmentData", "XMS_JFAP_30", this);
				Invalidate(false, new SIConnectionLostException(e));
				return;
			}
			
			InflightMultiSegmentReceiveEntry entry = inflightMultiSegmentReceives[(int)primaryHeader.Priority];
			if (inflightMultiSegmentReceives[(int)primaryHeader.Priority] == null)
			{
				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "ProcessMultiSegmentData(): Inflight multi-segment receive entry NOT found for priority "+primaryHeader.Priority);
				}

				Invalidate(false, new SIConnectionLostException());
			}
			else if (convHdr.Id != entry.convId)
			{
				if (tc.DebugEnabled)
				{
					string traceBuffer = string.Format("ProcessMultiSegmentData(): Conversation header id ({0}) doesn't match multi-segment entry {1}", convHdr.Id, entry.convId); 
					Tr.Debug(tc, traceBuffer);
				}

				Invalidate(false, new SIConnectionLostException());
			}
			else if (convHdr.RequestNumber != entry.requestNumber)
			{
				if (tc.DebugEnabled)
				{
					string traceBuffer = string.Format("ProcessMultiSegmentData(): Conversation header request number ({0}) doesn't match multi-segment entry {1}", convHdr.RequestNumber, entry.requestNumber); 
					Tr.Debug(tc, traceBuffer);
				}

				Invalidate(false, new SIConnectionLostException());
			}
			else
			{
				int payloadLength = (primaryHeader.PayloadLength - ConversationHeader.HeaderLength);
				if (payloadLength <= 0)
				{
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "ProcessMultiSegmentData(): Invalid payload size : " + payloadLength);
					}

					Invalidate(false, new SIConnectionLostException());
				}			
				else if (payloadLength > entry.buffer.NumberRemaining)
				{
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "ProcessMultiSegmentData(): entry.buffer too small.");
					}					
					Invalidate(false, new SIConnectionLostException());
				}
				else
				{
					entry.buffer.Write(data);
					entry.totalBuffered += payloadLength;
					
					if (primaryHeader.SegmentType == JFAPSegmentType.SegmentMiddle)
					{
						if (entry.totalBuffered >= entry.totalLength)
						{
							if (tc.DebugEnabled)
							{
								Tr.Debug(tc, "ProcessMultiSegmentData(): Segment is Middle and entry.Buffer is full.");
							}					

							Invalidate(false, new SIConnectionLostException());
						}	
					}
					else
					{				
						// End of the multi-segment
						inflightMultiSegmentReceives[(int)primaryHeader.Priority] = null;

						if (entry.totalBuffered != entry.totalLength)
						{
							if (tc.DebugEnabled)
							{
								string traceBuffer = string.Format("ProcessMultiSegmentData(): SegmentEnd received and entry.totalBuffered ({0}) != entry.totalLength ({1}).", entry.totalBuffered, entry.totalLength) ; 
								Tr.Debug(tc, traceBuffer);
							}

							Invalidate(false, new SIConnectionLostException());
						}
						else
						{
							entry.buffer.Rewind();
							
							// Change the segment type to reflect that the multi-segment has 
							// been reassembled.  If the conversation ID is recognized, allow
							// the conversation to process the data, otherwise, send it to the
							// UnhandleConversationPacket method.
							primaryHeader.SegmentType = entry.segmentType;
							if (!DispatchConversationDataPacket(primaryHeader, convHdr, entry.buffer))
							{
								UnhandledConversationPacket(primaryHeader, convHdr, entry.buffer);
							}
						}
					}
				}
			}
		}

		private void ProcessLogicalClose()
		{
			UnimplementedSegmentHandler(JFAPSegmentType.LogicalClose);
		}

		private void ProcessPing()
		{
			UnimplementedSegmentHandler(JFAPSegmentType.Ping);
		}

		private void ProcessPingResponse()
		{
			UnimplementedSegmentHandler(JFAPSegmentType.PingResponse);
		}

		private void ProcessPhysicalClose()
		{
			UnimplementedSegmentHandler(JFAPSegmentType.PhysicalClose);
		}
	
		private void ProcessUnknownReservedSegment(JFAPSegmentType seg)
		{
			UnimplementedSegmentHandler(seg);
		}

		private static void UnimplementedSegmentHandler(JFAPSegmentType seg)
		{
			if (tc.DebugEnabled)
			{
				string traceBuffer = string.Format("Handler for segment {0} = {1} is NOT implemented.", seg, ((int)seg).ToString("D"));
				Tr.Debug(tc, traceBuffer);
			}
		}

		/// <summary>
		/// This method will be called every timerPeriod_ milliseconds by the heartbeat timer (livelinessTimer_).
		/// It is used to check the status of the connection and send heartbeats to the other peers if 
		/// necessary.
		/// </summary>		
		private void CheckConnectionLiveliness(object state)
		{
			try
			{				
				if (tc.EntryEnabled) Tr.Entry(tc, "CheckConnectionLiveliness()");

				int busy = Interlocked.CompareExchange(ref timerFuncBusy_, 1, 0);
				if (busy != 0)
				{
					// Cannot run two of these functions concurrently, just sit out for another period.
					return;
				}

				// Check the awaiting heartbeat response condition first.
				if (Interlocked.CompareExchange(ref awaitingHeartbeatResponse_, 1, 1) == 1)
				{
					TimeSpan timeElapsed = DateTime.Now - heartbeatReqSentTime_;					
					if (timeElapsed > currentHeartbeatResponseTimeout_)
					{
						if (tc.DebugEnabled)
						{
							Tr.Debug(tc, "CheckConnectionLiveliness(): Heartbeat Request timed out!");
						}

						Invalidate(false, new JFAPConnectionBrokenException("Heartbeat timed out."));
					}
				}
				else
				{
					// See if there is any activity on the connection using the packetsReceivedCounter
					int lastPacketCounterRead = packetsReceivedCounter_;
					if (lastPacketCounterRead != lastPacketCounterObserved_)
					{
						// Detected packet count change on the connection
						lastPacketCounterObserved_ = lastPacketCounterRead;
						numPeriodsOfNoChange_ = 0;
					}
					else 
					{
						int totalNoChangeMilliseconds = timerPeriod_ * ++numPeriodsOfNoChange_;
						if (totalNoChangeMilliseconds >= heartbeatIntervalms_)
						{
							SendHeartbeatRequest();
						}
					}
				}				
			}
			finally
			{
				Interlocked.Exchange(ref timerFuncBusy_, 0);

				if (tc.EntryEnabled) Tr.Exit(tc, "CheckConnectionLiveliness()");
			}
		}
		
		private sealed class InflightMultiSegmentReceiveEntry
		{
			public long				   totalLength;
			public long				   totalBuffered;
			public JFAPSegmentType  	segmentType;
			public IByteBuffer	       buffer;
			public ushort		       convId;
			public ushort		       requestNumber;
		}

		public ConversationImpl GetConversationById(int id)
		{
			ConversationTableEntry entry = (ConversationTableEntry)conversations_[(ushort)id];
			return (entry != null) ? (ConversationImpl)entry.conversation : null;
		}

		/// <summary>
		/// Remove a conversation by id
		/// 
		/// NOTE :: Needed because it does not get removed during ConversationClose, as no
		/// ConversationClose comes back from the peer.
		/// </summary>
		internal void RemoveConversationById(int id)
		{
			conversations_.Remove((ushort)id);
		}

		private readonly object receivedDataParseLock_ = new object();

		private PacketNumberGenerator receivePacketNumberGenerator_ = new PacketNumberGenerator();

		private InflightMultiSegmentReceiveEntry[] inflightMultiSegmentReceives = new InflightMultiSegmentReceiveEntry[16 /* size */];
		
		private readonly object postReceiveLock_ = new object();
	}
}
