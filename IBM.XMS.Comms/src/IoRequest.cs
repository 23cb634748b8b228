/*
 * Represents one pooled asynchronous send or receive on an IChannel and the state machine that
 * drives it to completion. Allocate checks an instance out of a PoolManager, or constructs one
 * when none is available, and initializes it. StartIo begins the channel operation, and the static
 * IoCompleteCallback routes each channel completion back to its request. The request then either
 * restarts for the remaining bytes or reports through its RequestCompleteCallback. A multi-buffer
 * request holds no buffer of its own; it heads a linked chain of per-buffer requests whose
 * completions are counted down and summed into the head. The owner calls Free after completion to
 * clear the chain and check every link back in.
 */
using System;
using System.Diagnostics;
using System.Threading;
using IBM.XMS.Util;

namespace IBM.XMS.Comms
{
	public class IoRequest : IPoolManagerHelper
	{
		public enum Operation
		{
			Send = 0,
			Receive = 1
		}

		/// <summary>
		/// Lifecycle: Cleared after Free, Initialized after Allocate, Pending while a channel call
		/// is outstanding, Continue briefly before restarting a partial transfer, Complete once the
		/// completion callback is dispatched.
		/// </summary>
		public enum State
		{
			Cleared = 0,
			Initialized = 1,
			Pending = 2,
			Continue = 3,
			Complete = 4
		}

		/// <summary>
		/// Initial capacity of each pool created by CreateObjectPool.
		/// </summary>
		private const int INITIAL_POOL_CAPACITY = 25;
		const Int32 NUM_POOLS = 4;

		private static PoolManager poolManager_;

		/// <summary>
		/// One static delegate handed to every BeginSend and BeginReceive, with the request itself
		/// as the async state.
		/// </summary>
		private static AsyncCallback callback_;

		/// <summary>
		/// Completion delegate given to every link of a multi-buffer chain; it forwards the link to
		/// the head stored in the link's user state.
		/// </summary>
		private static IoRequest.RequestCompleteCallback assocReqCompleteCallback;

		private IoRequest.RequestCompleteCallback requestCompleteCallback_;

		private IoCompletionCallback userCallback_;

		private System.Object userState_;

		private IoRequest.State state_;

		private IByteBuffer buffer_;

		private bool transferAll_;

		/// <summary>
		/// Next link in a multi-buffer chain; on the head it points to the first per-buffer
		/// request.
		/// </summary>
		private IoRequest next_;

		/// <summary>
		/// Buffer count of a multi-buffer request, copied onto each link; zero for a plain request.
		/// </summary>
		private int numAssocReqs_;

		/// <summary>
		/// On the head, the number of links not yet completed, decremented atomically by
		/// AssocIoComplete.
		/// </summary>
		private int numPosted_;

		private IChannel channel_;

		private Exception exception_;

		/// <summary>
		/// Total bytes moved so far, accumulated across repeated partial transfers; on the head it
		/// is summed from the links.
		/// </summary>
		private int bytesTransferred_;

		private IoRequest.Operation op_;

		private static readonly TraceComponent tc;

		private static IPool CreateObjectPool( string name, object context )
		{
			return new UnboundedObjectPool(INITIAL_POOL_CAPACITY, name, null);
		}

		static IoRequest()
		{
			IoRequest.callback_ = new AsyncCallback(IoRequest.IoCompleteCallback);
			IoRequest.assocReqCompleteCallback = new IoRequest.RequestCompleteCallback(IoRequest.AssocRequestCompleteCallback);
			IoRequest.tc = Tr.Register(typeof(IoRequest), "XmsComms", "IBM.XMS.NLS.CWSICMessages");
			if (IoRequest.tc.DebugEnabled)
			{
				Tr.Debug(IoRequest.tc, "@(#) 1.9.1.1 clients/dotnetclient/src/code/Comms/Api/IoRequest.cs, netClient, nn200, nn200-L140304 09/08/14 15:17:41");
			}
			// Created after tc and the delegates, so Allocate can check out instances as soon as
			// the type is initialized.
			IoRequest.poolManager_ = new PoolManager(NUM_POOLS, new CreatePoolHandler(CreateObjectPool), null, typeof(IoRequest), null, "IoRequestPoolMgr");
		}

		public static IoRequest Allocate(IoRequest.Operation op, IChannel channel, IByteBuffer buffer, bool transferAll, IoRequest.RequestCompleteCallback requestCompleteCallback, IoCompletionCallback userCallback, object userState)
		{
			if (IoRequest.tc.EntryEnabled)
			{
				Tr.Entry(IoRequest.tc, "Allocate");
			}
			// A null checkout means no pooled instance is available, so a new one is constructed
			// with the same arguments.
			IoRequest ioRequest = (IoRequest)IoRequest.poolManager_.Checkout();
			if (ioRequest != null)
			{
				ioRequest.Initialize(op, channel, buffer, transferAll, requestCompleteCallback, userCallback, userState);
			}
			else
			{
				ioRequest = new IoRequest(op, channel, buffer, transferAll, requestCompleteCallback, userCallback, userState);
			}
			if (IoRequest.tc.EntryEnabled)
			{
				Tr.Exit(IoRequest.tc, "Allocate");
			}
			return ioRequest;
		}

		public static IoRequest Allocate(IoRequest.Operation op, IChannel channel, IByteBuffer[] buffers, IoRequest.RequestCompleteCallback requestCompleteCallback, IoCompletionCallback userCallback, object userState)
		{
			if (IoRequest.tc.EntryEnabled)
			{
				Tr.Entry(IoRequest.tc, "Allocate");
			}
			IoRequest ioRequest = (IoRequest)IoRequest.poolManager_.Checkout();
			if (ioRequest != null)
			{
				ioRequest.Initialize(op, channel, buffers, requestCompleteCallback, userCallback, userState);
			}
			else
			{
				ioRequest = new IoRequest(op, channel, buffers, requestCompleteCallback, userCallback, userState);
			}
			if (IoRequest.tc.EntryEnabled)
			{
				Tr.Exit(IoRequest.tc, "Allocate");
			}
			return ioRequest;
		}
		
		/// <summary>
		/// Identifier set and read by the pool manager through IPoolManagerHelper.PoolId.
		/// </summary>
		private short poolId_ = PoolManager.InvalidPoolIdValue;

		public static void Free(IoRequest iorequest)
		{
			if (IoRequest.tc.EntryEnabled)
			{
				Tr.Entry(IoRequest.tc, "Free");
			}
			if (iorequest == null)
			{
				throw new ArgumentNullException("iorequest");
			}
			// A request with an outstanding channel call cannot be freed, since its completion
			// would still use this object after it was cleared or reused.
			if (iorequest.state_ == IoRequest.State.Pending)
			{
				throw new InvalidOperationException();
			}
			IoRequest ioRequest = iorequest;
			// Walks the whole chain, so for a multi-buffer request the head and every link are
			// cleared and checked in; next_ is read before Clear nulls it.
			while (ioRequest != null)
			{
				IoRequest freedRequest = ioRequest;
				ioRequest = ioRequest.next_;
				freedRequest.Clear();
				IoRequest.poolManager_.Checkin(freedRequest);
			}
			if (IoRequest.tc.EntryEnabled)
			{
				Tr.Exit(IoRequest.tc, "Free");
			}
		}

		private void Clear()
		{
			if (IoRequest.tc.EntryEnabled)
			{
				Tr.Entry(IoRequest.tc, "Clear");
			}
			this.state_ = IoRequest.State.Cleared;
			this.requestCompleteCallback_ = null;
			this.userCallback_ = null;
			this.buffer_ = null;
			this.transferAll_ = false;
			this.next_ = null;
			this.numAssocReqs_ = 0;
			this.numPosted_ = 0;
			this.channel_ = null;
			this.exception_ = null;
			this.bytesTransferred_ = 0;
			if (IoRequest.tc.EntryEnabled)
			{
				Tr.Exit(IoRequest.tc, "Clear");
			}
		}

		private void Initialize(IoRequest.Operation op, IChannel channel, IByteBuffer buffer, bool transferAll, IoRequest.RequestCompleteCallback requestCompleteCallback, IoCompletionCallback userCallback, object userState)
		{
			if (IoRequest.tc.EntryEnabled)
			{
				Tr.Entry(IoRequest.tc, "Initialize");
			}
			// Buffer is checked before channel, so a call with both null reports the buffer.
			if (buffer == null)
			{
				throw new ArgumentNullException("buffer");
			}
			if (channel == null)
			{
				throw new ArgumentNullException("channel");
			}
			if (this.state_ == IoRequest.State.Pending)
			{
				throw new InvalidOperationException();
			}
			this.op_ = op;
			this.buffer_ = buffer;
			this.transferAll_ = transferAll;
			this.channel_ = channel;
			this.requestCompleteCallback_ = requestCompleteCallback;
			this.userCallback_ = userCallback;
			this.userState_ = userState;
			this.state_ = IoRequest.State.Initialized;
			if (IoRequest.tc.EntryEnabled)
			{
				Tr.Exit(IoRequest.tc, "Initialize");
			}
		}

		private void Initialize(IoRequest.Operation op, IChannel channel, IByteBuffer[] buffers, IoRequest.RequestCompleteCallback requestCompleteCallback, IoCompletionCallback userCallback, object userState)
		{
			if (IoRequest.tc.EntryEnabled)
			{
				Tr.Entry(IoRequest.tc, "Initialize");
			}
			if (buffers == null)
			{
				throw new ArgumentNullException("buffers");
			}
			// A one-element list is handled as a plain single-buffer request with transferAll
			// false, so no chain is built.
			if (buffers.Length == 1)
			{
				this.Initialize(op, channel, buffers[0], false, requestCompleteCallback, userCallback, userState);
				if (IoRequest.tc.EntryEnabled)
				{
					Tr.Exit(IoRequest.tc, "Initialize");
				}
				return;
			}
			if (channel == null)
			{
				throw new ArgumentNullException("channel");
			}
			if (this.state_ == IoRequest.State.Pending)
			{
				throw new InvalidOperationException();
			}
			this.op_ = op;
			this.channel_ = channel;
			this.requestCompleteCallback_ = requestCompleteCallback;
			this.userCallback_ = userCallback;
			this.userState_ = userState;
			// Also the countdown start value that StartIo copies into numPosted_. Example: three
			// buffers give the head plus three links, head.next_ to link1 to link2 to link3.
			this.numAssocReqs_ = buffers.Length;
			IoRequest ioRequest = this;
			foreach (IByteBuffer buffer in buffers)
			{
				// Each link has no user callback, reports to assocReqCompleteCallback with the
				// head as user state, and completes after a single transfer because transferAll is
				// false.
				IoRequest assocRequest = IoRequest.Allocate(op, channel, buffer, false, IoRequest.assocReqCompleteCallback, null, this);
				assocRequest.numAssocReqs_ = this.numAssocReqs_;
				ioRequest.next_ = assocRequest;
				ioRequest = assocRequest;
			}
			this.state_ = IoRequest.State.Initialized;
			if (IoRequest.tc.EntryEnabled)
			{
				Tr.Exit(IoRequest.tc, "Initialize");
			}
		}

		private IoRequest( IoRequest.Operation op, IChannel channel, IByteBuffer buffer, bool transferAll, IoRequest.RequestCompleteCallback requestCompleteCallback, IoCompletionCallback userCallback, object userState )
		{
			this.Initialize(op, channel, buffer, transferAll, requestCompleteCallback, userCallback, userState);
		}

		private IoRequest( IoRequest.Operation op, IChannel channel, IByteBuffer[] buffers, IoRequest.RequestCompleteCallback requestCompleteCallback, IoCompletionCallback userCallback, object userState )
		{
			this.Initialize(op, channel, buffers, requestCompleteCallback, userCallback, userState);
		}

		public IoCompletionCallback UserCallback
		{
			get
			{
				return this.userCallback_;
			}
		}

		public IoRequest.Operation TransferType
		{
			get
			{
				return this.op_;
			}
		}

		public IoRequest.State Status
		{
			get
			{
				return this.state_;
			}
		}

		public int BytesTransferred
		{
			get
			{
				return this.bytesTransferred_;
			}
		}

		public Exception Exception
		{
			get
			{
				return this.exception_;
			}
		}

		public object UserState
		{
			get
			{
				return this.userState_;
			}
		}

		public void StartIo()
		{
			if (IoRequest.tc.EntryEnabled)
			{
				Tr.Entry(IoRequest.tc, "StartIo");
			}
			// Set before the channel call because the completion can run on another thread before
			// BeginSend or BeginReceive returns.
			this.state_ = IoRequest.State.Pending;
			if (this.buffer_ != null)
			{
				try
				{
					if (this.op_ == IoRequest.Operation.Send)
					{
						// Transfers from the buffer's current Position for NumberRemaining bytes;
						// IoCompleteInternal advances Position so a restart continues where the
						// last transfer ended.
						this.channel_.BeginSend(this.buffer_.ByteArray, this.buffer_.Position, this.buffer_.NumberRemaining, IoRequest.callback_, this);
					}
					else
					{
						this.channel_.BeginReceive(this.buffer_.ByteArray, this.buffer_.Position, this.buffer_.NumberRemaining, IoRequest.callback_, this);
					}
				}
				catch (Exception exception)
				{
					// A failure thrown by the begin call completes the request at once, with the
					// exception and no bytes.
					this.exception_ = exception;
					this.state_ = IoRequest.State.Complete;
					this.DispatchRequestCompleteCallback();
				}
			}
			else
			{
				// The countdown is set before any link starts, so an early link completion cannot
				// decrement it below its real value.
				this.numPosted_ = this.numAssocReqs_;
				int startedCount = 0;
				try
				{
					// The next link is read before a request starts: once the last one has started,
					// the whole chain can complete and go back to the pool on another thread.
					for (IoRequest ioRequest = this.next_, nextRequest; ioRequest != null; ioRequest = nextRequest)
					{
						nextRequest = ioRequest.next_;
						ioRequest.StartIo();
						startedCount++;
					}
				}
				catch (Exception e)
				{
					if (startedCount > 0)
					{
						// Requests that were never started will never decrement numPosted_.
						// Example: with 4 requests of which 1 started, the count is 3 once the
						// started one completes. The unstarted count is removed atomically, so only
						// the path that brings the count to zero, this one or AssocIoComplete,
						// reports completion.
						int unstartedCount = this.numAssocReqs_ - startedCount;
	
						// The first recorded error is kept; a later one does not overwrite it.
						if (this.exception_ == null)
						{
							this.exception_ = e;
						}
						if (Interlocked.Add(ref this.numPosted_, -unstartedCount) == 0)
						{
							this.DispatchRequestCompleteCallback();
						}
					}
					else
					{
						// No link started, so AssocIoComplete will never run and completion is
						// reported here directly.
						this.exception_ = e;
						this.DispatchRequestCompleteCallback();
					}
				}
			}
			if (IoRequest.tc.EntryEnabled)
			{
				Tr.Exit(IoRequest.tc, "StartIo");
			}
		}

		private void DispatchRequestCompleteCallback()
		{
			if (IoRequest.tc.EntryEnabled)
			{
				Tr.Entry(IoRequest.tc, "DispatchRequestCompleteCallback");
			}
			this.state_ = IoRequest.State.Complete;
			// The owner's callback sees the state already Complete, so calling Free from inside it
			// passes the Pending check.
			this.requestCompleteCallback_(this);
			if (IoRequest.tc.EntryEnabled)
			{
				Tr.Exit(IoRequest.tc, "DispatchRequestCompleteCallback");
			}
		}

		private static void IoCompleteCallback( IAsyncResult ar )
		{
			if (IoRequest.tc.EntryEnabled)
			{
				Tr.Entry(IoRequest.tc, "IoCompleteCallback");
			}
			// The request was passed as the async state to the begin call.
			IoRequest ioRequest = (IoRequest)ar.AsyncState;
			try
			{
				if (ioRequest.op_ == IoRequest.Operation.Send)
				{
					ioRequest.IoCompleteInternal(ioRequest.channel_.EndSend(ar), null );
				}
				else
				{
					ioRequest.IoCompleteInternal(ioRequest.channel_.EndReceive(ar), null );
				}
			}
			catch (Exception ex)
			{
				// An exception from EndSend or EndReceive completes the request with that
				// exception and zero bytes.
				ioRequest.IoCompleteInternal(0, ex );
			}
			if (IoRequest.tc.EntryEnabled)
			{
				Tr.Exit(IoRequest.tc, "IoCompleteCallback");
			}
		}
		
		private void IoCompleteInternal( int bytesTransferred, Exception ex )
		{
			if (IoRequest.tc.EntryEnabled)
			{
				Tr.Entry(IoRequest.tc, "IoCompleteInternal");
			}
			// A successful completion that moved no bytes is treated as the peer having dropped
			// the connection and becomes a SocketException with a fixed error code.
			if (bytesTransferred==0 && ex==null)
			{
				if (IoRequest.tc.DebugEnabled) 
				{
					Tr.Debug(IoRequest.tc, "IoCompleteInternal(): 0 bytes read from connection (server aborted conn) - raising exception");
				}
				ex = new System.Net.Sockets.SocketException(10053);
			}
			if (ex == null)
			{
				// Example: with 100 bytes remaining, a 40-byte transfer adds 40 here and advances
				// Position by 40; if NumberRemaining then reports 60 and transferAll is true, the
				// state becomes Continue and StartIo asks for the rest.
				this.bytesTransferred_ += bytesTransferred;
				this.buffer_.Position = this.buffer_.Position + bytesTransferred;
				if (IoRequest.tc.DebugEnabled) 
				{
					Tr.Debug(IoRequest.tc, "IoCompleteInternal(): bytes transferred = " + bytesTransferred);
					Tr.Debug(IoRequest.tc, "IoCompleteInternal(): Number remaining = " + this.buffer_.NumberRemaining);
				}
				if (this.buffer_.NumberRemaining <= 0 || !this.transferAll_)
				{
					this.DispatchRequestCompleteCallback();
					// Nothing on this request is touched after dispatch, because the callback may
					// already have freed it back to the pool.
					return;
				}
				else
				{
					this.state_ = IoRequest.State.Continue;
					this.StartIo();
				}
			}
			else
			{
				this.exception_ = ex;
				if (IoRequest.tc.DebugEnabled) 
				{
					Tr.Debug(IoRequest.tc, "IoCompleteInternal(): Exception received: " + ex);
				}
				this.DispatchRequestCompleteCallback();
			}
			if (IoRequest.tc.EntryEnabled)
			{
				Tr.Exit(IoRequest.tc, "IoCompleteInternal");
			}
		}

		private static void AssocRequestCompleteCallback(IoRequest request)
		{
			if (IoRequest.tc.EntryEnabled)
			{
				Tr.Entry(IoRequest.tc, "AssocRequestCompleteCallback");
			}
			IoRequest ioRequest = (IoRequest)request.UserState;
			ioRequest.AssocIoComplete(request);
			if (IoRequest.tc.EntryEnabled)
			{
				Tr.Exit(IoRequest.tc, "AssocRequestCompleteCallback");
			}
		}

		private void AssocIoComplete(IoRequest req)
		{
			// Only the link completion that brings the count to zero aggregates; with three links
			// the third Decrement returns 0, and the links' bytes are summed into the head.
			if (Interlocked.Decrement(ref this.numPosted_) == 0)
			{
				for (IoRequest ioRequest = this.next_; ioRequest != null; ioRequest = ioRequest.next_)
				{
					this.bytesTransferred_ += ioRequest.bytesTransferred_;
					// The first link exception in chain order becomes the head's error, unless
					// StartIo already recorded one.
					if (this.exception_ == null)
					{
						this.exception_ = ioRequest.Exception;
					}
				}
				this.DispatchRequestCompleteCallback();
			}
		}

		private bool IsAnAssocRequest
		{
			get
			{
				// True only for chain links: they have a buffer and a copied count, whereas a head
				// has no buffer and a plain request has a zero count.
				return this.numAssocReqs_ != 0 && this.buffer_ != null;
			}
		}

		/// <summary>
		/// Internal completion hook; it receives the finished request with Status already Complete.
		/// </summary>
		public delegate void RequestCompleteCallback(IoRequest iorq);

		short IPoolManagerHelper.PoolId
		{
			get { return poolId_; }
			set { poolId_ = value; }
		}
	}
}
