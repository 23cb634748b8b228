/*
 * Adapts an IChannel into send and receive calls that are either asynchronous, reporting through a
 * caller's IoCompletionCallback, or blocking, where the calling thread waits on an event. Every
 * call allocates a pooled IoRequest and starts it. One of two completion delegates built in the
 * constructor then reports back. The async one forwards bytes, exception and state to the caller's
 * callback and returns the request to the pool. The sync one only signals the waiting thread,
 * which reads the result and frees the request. Disposal is counted atomically so the channel is
 * disposed once.
 */
using System;
using System.Diagnostics;
using System.Threading;
using IBM.XMS.Util;

namespace IBM.XMS.Comms
{
	internal sealed class Connection : IConnection, IDisposable
	{
		public Connection( IChannel channel )
		{
			// Both delegates are created once here, so every request reuses the same instances
			// instead of allocating a delegate per call.
			this.asyncIoComplete_ = new IoRequest.RequestCompleteCallback(AsyncIoCompleteCallback);
			this.syncIoComplete_  = new IoRequest.RequestCompleteCallback(SyncIoCompleteCallback);
			this.channel_         = channel;
			if (this.channel_ == null)
			{
				throw new ArgumentNullException("channel");
			}
		}

		private void ThrowIfDisposed()
		{
			// Dispose increments disposed_, so any nonzero value means disposal has started.
			if (this.disposed_ > 0)
			{
				throw new ObjectDisposedException(base.GetType().FullName);
			}
		}

		public void Send( IByteBuffer buffer, object state, IoCompletionCallback completionCallback )
		{
			if (Connection.tc.EntryEnabled)
			{
				Tr.Entry(Connection.tc, "Send()");
			}
			this.ThrowIfDisposed();
			// transferAll is true, so the request keeps sending until the buffer reports no bytes
			// remaining before the caller's callback runs.
			IoRequest iorq = IoRequest.Allocate( IoRequest.Operation.Send, this.channel_, buffer, true, this.asyncIoComplete_, completionCallback, state);
			iorq.StartIo();
			if (Connection.tc.EntryEnabled)
			{
				Tr.Exit(Connection.tc, "Send()");
			}
		}

		public void Send( IByteBuffer[] bufferList, object state, IoCompletionCallback completionCallback )
		{
			if (Connection.tc.EntryEnabled)
			{
				Tr.Entry(Connection.tc, "Send()");
			}
			this.ThrowIfDisposed();
			// Each buffer in the list is sent without the repeat-until-empty behaviour of the
			// single-buffer Send; completionCallback runs once after all of them report back.
			IoRequest iorq = IoRequest.Allocate( IoRequest.Operation.Send, this.channel_, bufferList, this.asyncIoComplete_, completionCallback, state );
			iorq.StartIo();
			if (Connection.tc.EntryEnabled)
			{
				Tr.Exit(Connection.tc, "Send()");
			}
		}

		public void Receive( IByteBuffer buffer, object state, bool partialFillCompletion, IoCompletionCallback completionCallback )
		{
			if (Connection.tc.EntryEnabled)
			{
				Tr.Entry(Connection.tc, "Receive()");
			}
			this.ThrowIfDisposed();
			// partialFillCompletion is inverted into transferAll: when true the callback fires
			// after the first successful receive even if the buffer is not full, when false
			// receives repeat until NumberRemaining reaches zero.
			IoRequest iorq = IoRequest.Allocate( IoRequest.Operation.Receive, this.channel_, buffer, !partialFillCompletion, this.asyncIoComplete_, completionCallback, state );
			iorq.StartIo();
			if (Connection.tc.EntryEnabled)
			{
				Tr.Exit(Connection.tc, "Receive()");
			}
		}

		public int Send( IByteBuffer buffer )
		{
			if (Connection.tc.EntryEnabled)
			{
				Tr.Entry(Connection.tc, "Send()");
			}
			this.ThrowIfDisposed();
			// Blocks until the whole buffer has been sent or an error occurs, and returns the
			// total bytes transferred.
			int result = this.HandleSyncIo(IoRequest.Operation.Send, buffer);
			if (Connection.tc.EntryEnabled)
			{
				Tr.Exit(Connection.tc, "Send()");
			}
			return result;
		}

		public int Receive( IByteBuffer buffer )
		{
			if (Connection.tc.EntryEnabled)
			{
				Tr.Entry(Connection.tc, "Receive()");
			}
			this.ThrowIfDisposed();
			int result = this.HandleSyncIo(IoRequest.Operation.Receive, buffer);
			if (Connection.tc.EntryEnabled)
			{
				Tr.Exit(Connection.tc, "Receive()");
			}
			return result;
		}

		public void Close()
		{
			this.Dispose();
		}

		public void Dispose()
		{
			// Only the first caller sees 1 from the increment, so repeated or concurrent Close and
			// Dispose calls dispose the channel once and later ones return immediately.
			if (Interlocked.Increment(ref this.disposed_) != 1)
			{
				return;
			}
			this.channel_.Dispose();
		}

		private int HandleSyncIo( IoRequest.Operation operation, IByteBuffer buffer )
		{
			if (Connection.tc.EntryEnabled)
			{
				Tr.Entry(Connection.tc, "HandleSyncIo()");
			}
			// The event is passed as the request's user state so SyncIoCompleteCallback, running
			// on the completion thread, can find and signal it.
			ManualResetEvent manualResetEvent = new ManualResetEvent( false );
			IoRequest ioRequest = IoRequest.Allocate( operation, this.channel_, buffer, true, this.syncIoComplete_, null, manualResetEvent );
			ioRequest.StartIo();
			// Waiting must come before reading Exception and BytesTransferred, since those are
			// only final once the completion callback has fired.
			manualResetEvent.WaitOne();
			manualResetEvent.Close();
			Exception exception = ioRequest.Exception;
			if (exception != null)
			{
				// An I/O failure recorded on the request is rethrown on the caller's thread.
				throw exception;
			}
			int bytesTransferred = ioRequest.BytesTransferred;
			// Freed only after its results are copied out, because Free clears the request and
			// returns it to the pool.
			IoRequest.Free( ioRequest );
			if (Connection.tc.EntryEnabled)
			{
				Tr.Exit(Connection.tc, "HandleSyncIo()");
			}
			return bytesTransferred;
		}

		private void SyncIoCompleteCallback( IoRequest iorq )
		{
			if (Connection.tc.EntryEnabled)
			{
				Tr.Entry(Connection.tc, "SyncIoCompleteCallback()");
			}
			// Synchronous requests carry no user callback; this only wakes the thread blocked in
			// HandleSyncIo, which is responsible for freeing the request.
			ManualResetEvent manualResetEvent = (ManualResetEvent)iorq.UserState;
			manualResetEvent.Set();
			if (Connection.tc.EntryEnabled)
			{
				Tr.Exit(Connection.tc, "SyncIoCompleteCallback()");
			}
		}

		private void AsyncIoCompleteCallback( IoRequest iorq )
		{
			if (Connection.tc.EntryEnabled)
			{
				Tr.Entry(Connection.tc, "AsyncIoCompleteCallback()");
			}
			IoCompletionCallback userCallback = iorq.UserCallback;
			// Exceptions from the caller's callback are only traced, so they do not propagate into
			// the completion thread and the request is still returned to the pool below.
			try
			{
				userCallback.Invoke(iorq.BytesTransferred, iorq.Exception, iorq.UserState);
			}
			catch (Exception ex)
			{
				if (Connection.tc.DebugEnabled) 
				{
					Tr.Debug( Connection.tc, "AsyncIoCompleteCallback(): Exception thrown: " + ex);
				}
			}
			IoRequest.Free( iorq );
			if (Connection.tc.EntryEnabled)
			{
				Tr.Exit(Connection.tc, "AsyncIoCompleteCallback()");
			}
		}
		
		private static readonly TraceComponent tc = Tr.Register( typeof(Connection), "XmsComms", "IBM.XMS.NLS.CWSICMessages" );

		private IoRequest.RequestCompleteCallback asyncIoComplete_;

		private IoRequest.RequestCompleteCallback syncIoComplete_;

		private IChannel channel_;

		/// <summary>
		/// A counter rather than a flag, changed through Interlocked in Dispose and read by
		/// ThrowIfDisposed.
		/// </summary>
		private int disposed_;
	}
}
