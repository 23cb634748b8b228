/*
 * Declares a channel with asynchronous Begin/End and blocking send and receive, each over a byte
 * array slice given by offset and count. It can also be restarted, closed and disposed.
 */
using System;

namespace IBM.XMS.Comms
{
	/// <summary>
	/// Interface for a Communication Channel.
	/// </summary>
	public interface IChannel : IDisposable
	{
		//
		// Send operations
		//
		IAsyncResult BeginSend( byte[] buffer, int offset, int count, AsyncCallback callback, object state );
		int EndSend( IAsyncResult asyncResult );
		int Send( byte[] buffer, int offset, int count );

		//
		// Receive operations
		//
		IAsyncResult BeginReceive ( byte[] buffer, int offset, int count, AsyncCallback callback, object state );
		int EndReceive( IAsyncResult asyncResult );
		int Receive( byte[] buffer, int offset, int count );

		void Restart();
		void Close();
	}
}
