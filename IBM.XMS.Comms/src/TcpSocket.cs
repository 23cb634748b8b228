/*
 * A Socket subclass that also implements ISocket, so it can be used wherever an ISocket is
 * expected without the reflection wrapper. Most ISocket members are explicit implementations that
 * forward to the inherited Socket member of the same name. Accept and EndAccept hide Socket's
 * versions and return each accepted connection as a SocketWrapper around a plain Socket, and
 * IsSecure is fixed at false.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace IBM.XMS.Comms
{
    /// <summary>
    /// Because the Accept and EndAccept below hide Socket's methods rather than override them, a
    /// caller holding this object as a plain Socket gets an unwrapped Socket; only calls made
    /// through TcpSocket or ISocket get the wrapped form.
    /// </summary>
    internal class TcpSocket : System.Net.Sockets.Socket, ISocket
    {
        /// <summary>
        /// An unspecified address family is taken as InterNetwork, the family the Windows socket
        /// provider picks for TCP; other platforms refuse a socket with no family.
        /// </summary>
        public TcpSocket(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType)
          : base(addressFamily == AddressFamily.Unspecified ? AddressFamily.InterNetwork : addressFamily, socketType, protocolType)
        {
        }
        #region Redeclare Socket methods that returning SocketWrapper instances
        /*
         * Creates a new SocketWrapper for a newly created connection
         */
        public new ISocket Accept()
        {
            // base.Accept returns a plain Socket for the new connection, not a TcpSocket.
            Socket _result = base.Accept();
            // typeof(Socket) makes the wrapper look up Socket's own methods, which matches the
            // runtime type that base.Accept produces.
            return new SocketWrapper(_result, typeof(Socket));
        }
        /*
         * Asynchronously accepts an incoming connection attempt and creates
         * a new ISocket to handle remote host communication.
         */
        public new ISocket EndAccept(IAsyncResult _asyncResult)
        {
            // Waits for the accept begun by BeginAccept on this socket, and the IAsyncResult must
            // come from that call.
            Socket _result = base.EndAccept(_asyncResult);
            // As in Accept, the accepted Socket is wrapped with Socket as the lookup type.
            return new SocketWrapper(_result, typeof(Socket));
        }
        #endregion

        #region Implements ISocket interface
        /*
         * Checks if the socket is a secure socket.
         */
        public bool IsSecure
        {
            // A constant, unlike SocketWrapper, which decides by the runtime type's name.
            get { return false; }
        }

        /// <summary>
        /// Passes disposing through unchanged to Socket's own cleanup; this class holds no other
        /// resources to release.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #region Redeclare Socket methods and properties to fit ISocket interface

        /// <summary>
        /// Explicit ISocket members are reachable only through an ISocket reference; inside them, a
        /// bare name binds to the inherited Socket member rather than back to the explicit one, so
        /// none of them recurses.
        /// </summary>
        AddressFamily ISocket.AddressFamily
        {
            get { return AddressFamily; }
        }

        EndPoint ISocket.LocalEndPoint
        {
            get { return LocalEndPoint; }
        }

        EndPoint ISocket.RemoteEndPoint
        {
            get { return RemoteEndPoint; }
        }

        bool ISocket.Connected
        {
            get { return Connected; }
        }

        bool ISocket.Blocking
        {
            get { return Blocking; }
            // Sets the blocking mode of this socket itself, which governs whether the synchronous
            // Receive, Send and Accept calls wait.
            set { Blocking = value; }
        }

        /// <summary>
        /// The matching EndAccept above returns the accepted connection already wrapped.
        /// </summary>
        IAsyncResult ISocket.BeginAccept(AsyncCallback _callback, object _state)
        {
            return BeginAccept(_callback, _state);
        }

        void ISocket.Bind(EndPoint _localEP)
        {
            Bind(_localEP);
        }

        void ISocket.Listen(int _backlog)
        {
            Listen(_backlog);
        }

        IAsyncResult ISocket.BeginConnect(EndPoint _remoteEP, AsyncCallback _callback, object _state)
        {
            return BeginConnect(_remoteEP, _callback, _state);
        }

        void ISocket.EndConnect(IAsyncResult _asyncResult)
        {
            EndConnect(_asyncResult);
        }

        void ISocket.Connect(EndPoint _remoteEP)
        {
            Connect(_remoteEP);
        }

        IAsyncResult ISocket.BeginReceive(byte[] _buffer, int _offset, int _size, SocketFlags _flags, AsyncCallback _callback, object _state)
        {
            return BeginReceive(_buffer, _offset, _size, _flags, _callback, _state);
        }

        int ISocket.EndReceive(IAsyncResult _asyncResult)
        {
            return EndReceive(_asyncResult);
        }

        int ISocket.Receive(byte[] _buffer)
        {
            // Socket's Receive with only a buffer reads up to buffer.Length bytes from index 0.
            return Receive(_buffer);
        }

        int ISocket.Receive(byte[] _buffer, SocketFlags _flags)
        {
            return Receive(_buffer, _flags);
        }

        int ISocket.Receive(byte[] _buffer, int _size, SocketFlags _flags)
        {
            // The size-only form writes at most size bytes starting at index 0.
            return Receive(_buffer, _size, _flags);
        }

        int ISocket.Receive(byte[] _buffer, int _offset, int _size, SocketFlags _flags)
        {
            // Exceptions from Socket pass through unconverted, unlike SocketWrapper's
            // COMMS_ERROR_SICO4002 exceptions.
            return Receive(_buffer, _offset, _size, _flags);
        }

        IAsyncResult ISocket.BeginSend(byte[] _buffer, int _offset, int _size, SocketFlags _flags, AsyncCallback _callback, object _state)
        {
            return BeginSend(_buffer, _offset, _size, _flags, _callback, _state);
        }

        int ISocket.EndSend(IAsyncResult _asyncResult)
        {
            return EndSend(_asyncResult);
        }

        int ISocket.Send(byte[] _buffer)
        {
            return Send(_buffer);
        }

        int ISocket.Send(byte[] _buffer, SocketFlags _flags)
        {
            return Send(_buffer, _flags);
        }

        int ISocket.Send(byte[] _buffer, int _size, SocketFlags _flags)
        {
            return Send(_buffer, _size, _flags);
        }

        int ISocket.Send(byte[] _buffer, int _offset, int _size, SocketFlags _flags)
        {
            // Sends size bytes starting at offset, and returns the count the socket reports as
            // sent.
            return Send(_buffer, _offset, _size, _flags);
        }

        void ISocket.Close()
        {
            // After Close, further calls on this socket through ISocket fail with
            // ObjectDisposedException.
            Close();
        }

        void ISocket.SetSocketOption(SocketOptionLevel _optionLevel, SocketOptionName _optionName, object _optionValue)
        {
            SetSocketOption(_optionLevel, _optionName, _optionValue);
        }

        void ISocket.SetSocketOption(SocketOptionLevel _optionLevel, SocketOptionName _optionName, byte[] _optionValue)
        {
            SetSocketOption(_optionLevel, _optionName, _optionValue);
        }

        void ISocket.SetSocketOption(SocketOptionLevel _optionLevel, SocketOptionName _optionName, int _optionValue)
        {
            SetSocketOption(_optionLevel, _optionName, _optionValue);
        }

        object ISocket.GetSocketOption(SocketOptionLevel _optionLevel, SocketOptionName _optionName)
        {
            return GetSocketOption(_optionLevel, _optionName);
        }

        void ISocket.GetSocketOption(SocketOptionLevel _optionLevel, SocketOptionName _optionName, byte[] _optionValue)
        {
            GetSocketOption(_optionLevel, _optionName, _optionValue);
        }

        byte[] ISocket.GetSocketOption(SocketOptionLevel _optionLevel, SocketOptionName _optionName, int _optionLength)
        {
            // Requests optionLength bytes of the option and returns the array the socket fills.
            return GetSocketOption(_optionLevel, _optionName, _optionLength);
        }

        void ISocket.Shutdown(SocketShutdown _how)
        {
            // Disables sending, receiving or both, as how says, without releasing the socket;
            // Close still has to be called.
            Shutdown(_how);
        }
        #endregion
        #endregion
    }
}
