using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace IBM.XMS.Comms.Channels
{
  /// <summary>
  /// IChannel representation of a secure socket.
  /// </summary>
  internal class SecureSocketChannel : IChannel
  {
    #region Instance data

    /// <summary>
    /// The Socket Wrapper
    /// </summary>
    private ISocket socket_ = null;
    /// <summary>
    /// Endpoint of the remote connection.
    /// </summary>
    private EndPoint remoteEndPoint_ = null;
    /// <summary>
    /// Configuration data.
    /// </summary>
    private Hashtable xmsCommsProps_ = null;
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
    /// Construct a new SecureSocketChannel.
    /// </summary>
    /// <param name="socket">
    /// The existing socket
    /// </param>
    /// <param name="xmsCommsProps">
    /// The available configuration data.
    /// </param>
    public SecureSocketChannel(ISocket socket, Hashtable xmsCommsProps)
    {
      // Only secure sockets are accepted, so Restart can always rebuild the channel with
      // CreateSecureSocket and keep the same kind of connection.
      if (!socket.IsSecure)
      {
        throw new System.ArgumentException("Secure socket required", "socket");
      }
      socket_ = socket;
      xmsCommsProps_ = xmsCommsProps;
      // The remote endpoint is captured now because Restart closes the socket and needs this
      // address to reconnect.
      remoteEndPoint_ = socket.RemoteEndPoint;
      // Options are applied to every socket this channel owns, here and again in Restart after the
      // socket is replaced.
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
      return socket_.BeginSend(buffer, offset, count, SocketFlags.None, callback, state);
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
    /// See <i>IChannel.Receive</i>
    /// </summary>
    public int Receive(byte[] buffer, int offset, int count)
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
        // Any error from closing the old socket is ignored because it is about to be replaced
        // anyway.
        socket_.Close();
      }
      // .NetException swallow the error as we are creating a new socket
      catch (Exception) {}

      // The new socket reuses the saved configuration properties and the address family of the
      // original remote endpoint.
      socket_ = SocketFactory.CreateSecureSocket(remoteEndPoint_.AddressFamily,
                                                 SocketType.Stream,
                                                 ProtocolType.Tcp,
                                                 xmsCommsProps_);
      SetSocketOptions();
      // Connecting to the saved endpoint reaches the same remote address as before, but any local
      // bind done by the factory is not repeated.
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
      // Interlocked.Increment lets only the first caller dispose the socket, even when Dispose and
      // Close race; later calls return at once.
      if (Interlocked.Increment(ref disposed_) != 1)
      {
        return;
      }
      // disposed_ stays nonzero from here on, so every IChannel method throws
      // ObjectDisposedException afterwards.
      socket_.Dispose();
    }
    #endregion
  }
}
