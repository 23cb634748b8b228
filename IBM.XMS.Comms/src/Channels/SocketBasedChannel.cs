using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace IBM.XMS.Comms.Channels
{
  /// <summary>
  /// IChannel representation of a SocketWrapper.
  /// </summary>
  internal class SocketBasedChannel : IChannel
  {
    #region Instance data

    /// <summary>
    /// The Socket
    /// </summary>
    private ISocket socket_ = null;
    /// <summary>
    /// Endpoint of the remote connection.
    /// </summary>
    private EndPoint remoteEndPoint_ = null;
    /// <summary>
    /// Disposal flag, for determining if we've been disposed or not.
    /// </summary>
    private int disposed_ = 0;

    #endregion

    #region Private methods
    /// <summary>
    /// Method to ensure that the class is not disposed of. Throws an
    /// ObjectDisposedException if we have been disposed of.
    /// </summary>
    private void ThrowIfDisposed()
    {
      if (0 != disposed_)
      {
        throw new System.ObjectDisposedException(GetType().FullName);
      }
    }

    /// <summary>
    /// Set up the basic socket options.
    /// </summary>
    private void SetSocketOptions()
    {
      socket_.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, 1);
      socket_.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, 1);
    }
    #endregion

    #region Constructor
    /// <summary>
    /// Construct a new SocketChannel.
    /// </summary>
    /// <param name="s">
    /// The socket wrapper that we are using for the communications.
    /// </param>
    public SocketBasedChannel(ISocket s)
    {
      socket_ = s;
      // The remote endpoint is kept so that Restart can reconnect to it after the socket has been
      // closed.
      remoteEndPoint_ = s.RemoteEndPoint;
      SetSocketOptions();
    }
    #endregion

    #region IChannel methods

    /// <summary>
    /// See <i>IChannel.BeginSend</i>.
    /// </summary>
    public IAsyncResult BeginSend(byte[] buffer,
                                  int offset,
                                  int count,
                                  AsyncCallback callback,
                                  object state)
    {
      ThrowIfDisposed();
      IAsyncResult asyncResult = socket_.BeginSend(buffer, offset, count, SocketFlags.None, callback, state);
      if (asyncResult != null)
      {
        // This blocks until the send completes, so BeginSend here is effectively synchronous
        // before the result is returned.
        asyncResult.AsyncWaitHandle.WaitOne();
      }

      return asyncResult;
    }

    /// <summary>
    /// See <i>IChannel.EndSend</i>.
    /// </summary>
    public int EndSend(IAsyncResult asyncResult)
    {
      ThrowIfDisposed();
      return socket_.EndSend(asyncResult);
    }

    /// <summary>
    /// See <i>IChannel.Send</i>.
    /// </summary>
    public int Send(byte[] buffer,
                    int offset,
                    int count)
    {
      ThrowIfDisposed();
      return socket_.Send(buffer, offset, count, SocketFlags.None);
    }

    /// <summary>
    /// See <i>IChannel.Receive</i>.
    /// </summary>
    public int Receive(byte[] buffer,
                       int offset,
                       int count)
    {
      ThrowIfDisposed();
      return socket_.Receive(buffer, offset, count, SocketFlags.None);
    }

    /// <summary>
    /// See <i>IChannel.BeginReceive</i>.
    /// </summary>
    public IAsyncResult BeginReceive(byte[] buffer,
                                     int offset,
                                     int count,
                                     AsyncCallback callback,
                                     object state)
    {
      ThrowIfDisposed();
      return socket_.BeginReceive(buffer, offset, count, SocketFlags.None, callback, state);
    }

    /// <summary>
    /// See <i>IChannel.EndReceive</i>.
    /// </summary>
    public int EndReceive(IAsyncResult asyncResult)
    {
      ThrowIfDisposed();
      return socket_.EndReceive(asyncResult);
    }

    /// <summary>
    /// Restart the channel by closing the socket and starting again.
    /// </summary>
    public void Restart()
    {
      ThrowIfDisposed();
      try
      {
        // Errors from the old socket are ignored because a new socket takes its place.
        socket_.Close();
      }
      // .NetException swallow the error as we are creating a new socket
      catch (Exception) {}

      // No local bind is redone, so a restarted channel may come from a different local port than
      // the factory chose.
      socket_ = SocketFactory.CreateSocket(remoteEndPoint_.AddressFamily,
                                               SocketType.Stream,
                                             ProtocolType.Tcp);
      SetSocketOptions();
      socket_.Connect(remoteEndPoint_);
    }

    /// <summary>
    /// Implementation for IChannel
    /// </summary>
    public void Close()
    {
      Dispose();
    }
    #endregion

    #region IDisposable methods

    /// <summary>
    /// Dispose method for freeing resources, stopping threads etc.
    /// </summary>
    public void Dispose()
    {
      // Only the first Dispose call, counted atomically, releases the socket; repeated or
      // concurrent calls do nothing.
      if (Interlocked.Increment(ref disposed_) != 1)
      {
        return;
      }
      socket_.Dispose();
    }
    #endregion

    /// <summary>
    /// Override from the base class.
    /// </summary>
    /// <returns>
    /// String representation of this object.
    /// </returns>
    public override String ToString()
    {
      // This reads the endpoints of the current socket, which may have been disposed.
      return "SocketChannel(" + socket_.LocalEndPoint + "," + socket_.RemoteEndPoint + ")";
    }
  }
}
