/*
 * Declares the socket operations the channels and tests call, in the shapes of
 * System.Net.Sockets.Socket but with ISocket wherever a socket is produced, so a secure socket and
 * a plain one can stand in for each other. Asynchronous members come in Begin/End pairs. The HTTP
 * test listener posts BeginAccept with the listening socket as its state object, then calls
 * EndAccept on that socket inside the callback.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace IBM.XMS.Comms
{
    /// <summary>
    /// The socket members the channels use, so a plain TcpSocket and a SocketWrapper around
    /// another Socket class (the secure socket) can stand in for each other.
    /// </summary>
    public interface ISocket : IDisposable
    {
        bool IsSecure { get; }
        AddressFamily AddressFamily { get; }
        EndPoint LocalEndPoint { get; }
        EndPoint RemoteEndPoint { get; }
        bool Connected { get; }
        bool Blocking { get; set; }

        IAsyncResult BeginAccept(AsyncCallback callback, object state);
        /// <summary>
        /// Returns ISocket rather than Socket, so an accepted connection sits behind the same
        /// abstraction as the listener that produced it; the test listener asserts that the result
        /// is not null.
        /// </summary>
        ISocket EndAccept(IAsyncResult asyncResult);
        ISocket Accept();
        void Bind(EndPoint localEP);
        void Listen(int backlog);

        IAsyncResult BeginConnect(EndPoint remoteEP, AsyncCallback callback, object state);
        void EndConnect(IAsyncResult asyncResult);
        void Connect(EndPoint remoteEP);

        IAsyncResult BeginReceive(byte[] buffer, int offset, int size, SocketFlags socketFlags, AsyncCallback callback, object state);
        int EndReceive(IAsyncResult asyncResult);
        int Receive(byte[] buffer);
        int Receive(byte[] buffer, SocketFlags socketFlags);
        int Receive(byte[] buffer, int size, SocketFlags socketFlags);
        int Receive(byte[] buffer, int offset, int size, SocketFlags socketFlags);

        IAsyncResult BeginSend(byte[] buffer, int offset, int size, SocketFlags socketFlags, AsyncCallback callback, object state);
        int EndSend(IAsyncResult asyncResult);
        int Send(byte[] buffer);
        int Send(byte[] buffer, SocketFlags socketFlags);
        int Send(byte[] buffer, int size, SocketFlags socketFlags);
        int Send(byte[] buffer, int offset, int size, SocketFlags socketFlags);

        void Close();

        void SetSocketOption(SocketOptionLevel optionLevel, SocketOptionName optionName, object optionValue);
        void SetSocketOption(SocketOptionLevel optionLevel, SocketOptionName optionName, byte[] optionValue);
        void SetSocketOption(SocketOptionLevel optionLevel, SocketOptionName optionName, int optionValue);
        object GetSocketOption(SocketOptionLevel optionLevel, SocketOptionName optionName);
        void GetSocketOption(SocketOptionLevel optionLevel, SocketOptionName optionName, byte[] optionValue);
        byte[] GetSocketOption(SocketOptionLevel optionLevel, SocketOptionName optionName, int optionLength);

        /// <summary>
        /// Closing code calls Shutdown only while Connected is true and follows it with Close, on
        /// both the listening socket and the accepted one.
        /// </summary>
        void Shutdown(SocketShutdown how);
    }
}
