using System;
using IBM.XMS.Util;

namespace IBM.XMS.Comms
{
	/// <summary>
	/// Delegate for the call back when a Io operation completes.
	/// </summary>
	public delegate void IoCompletionCallback(Int32 bytesTransferred, Exception ex, Object state);

	/// <summary>
	/// Interface for a Communication Connection.
	/// </summary>
	public interface IConnection : IDisposable
	{
		//
		// Send operations
		//
		void Send(IByteBuffer buffer, Object state, IoCompletionCallback completionCallback);
		/// <summary>
		/// Sends several buffers as one operation with a single completion callback.
		/// </summary>
		void Send(IByteBuffer[] bufferList, Object state, IoCompletionCallback completionCallback);
		int Send(IByteBuffer buffer);

		//
		// Receive operations
		//
		void Receive(IByteBuffer buffer, object state, bool partialFillCompletion, IoCompletionCallback completionCallback);
		int Receive(IByteBuffer buffer);
		
		void Close();

	}
}
