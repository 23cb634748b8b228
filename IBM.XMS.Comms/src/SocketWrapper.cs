/*
 * Adapts a Socket, or an object of a type derived from Socket, to the ISocket interface by calling
 * its operations through reflection. The constructor resolves each needed public method on a given
 * type once, by name and exact parameter list, and stores the MethodInfo in a table. Each ISocket
 * call then fetches its entry, invokes it on the held socket and returns the unboxed result.
 * Failures thrown inside the socket arrive wrapped in TargetInvocationException and are rethrown
 * as a COMMS_ERROR_SICO4002 exception that carries the socket's own exception. Properties, socket
 * options, Shutdown and Dispose skip the table and go straight to the held Socket, while Accept
 * and EndAccept return the accepted connection as an ISocket, wrapping it in a new SocketWrapper
 * when it is not one already.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Collections;

using IBM.XMS.Util;

namespace IBM.XMS.Comms
{
    /// <summary>
    /// Each instance builds its own method table, so creating one costs 21 GetMethod lookups: 13
    /// from the name list plus 4 Send and 4 Receive overloads; only the trace component is shared
    /// between instances.
    /// </summary>
    internal class SocketWrapper : ISocket
    {
        #region Attributes
        // class trace component
        private static readonly TraceComponent tc = Tr.Register(
          typeof(SocketWrapper),
          "XmsComms",
          "IBM.XMS.NLS.CWSICMessages");

        // resident socket
        private Socket socket = null;

        // socket's class
        private Type socketClass = null;

        // hashMap in which we add the Socket methods
        // to avoid invoking methods reflex time
        private Hashtable socketMethods = new Hashtable();

        /// <summary>
        /// Each name here is looked up with the parameter types at the same index of
        /// notOverloadedParams (the form this class invokes), because Socket has several
        /// overloads of most of these names.
        /// </summary>
        private String[] notOverloadedMethods =
        {
          "BeginAccept",
          "EndAccept",
          "Accept",
          "Bind",
          "Listen",
          "BeginConnect",
          "EndConnect",
          "Connect",
          "BeginReceive",
          "EndReceive",
          "BeginSend",
          "EndSend",
          "Close"
        };

        /// <summary>
        /// Row i holds the parameter list for notOverloadedMethods[i]; both arrays have 13 entries
        /// and the constructor walks them by the same index. For example, row 2 (Accept) is
        /// Type.EmptyTypes, the no-argument form, and row 5 (BeginConnect) is EndPoint,
        /// AsyncCallback, object. Adding a name without its row makes the loop throw
        /// IndexOutOfRangeException, and a row out of place looks up the wrong overload.
        /// </summary>
        private static readonly Type[][] notOverloadedParams =
        {
          new Type[] { typeof(AsyncCallback), typeof(object) },
          new Type[] { typeof(IAsyncResult) },
          Type.EmptyTypes,
          new Type[] { typeof(EndPoint) },
          new Type[] { typeof(int) },
          new Type[] { typeof(EndPoint), typeof(AsyncCallback), typeof(object) },
          new Type[] { typeof(IAsyncResult) },
          new Type[] { typeof(EndPoint) },
          new Type[] { typeof(byte[]), typeof(int), typeof(int), typeof(SocketFlags), typeof(AsyncCallback), typeof(object) },
          new Type[] { typeof(IAsyncResult) },
          new Type[] { typeof(byte[]), typeof(int), typeof(int), typeof(SocketFlags), typeof(AsyncCallback), typeof(object) },
          new Type[] { typeof(IAsyncResult) },
          Type.EmptyTypes
        };
        #endregion

        /// <summary>
        /// socketClass, not s.GetType(), decides which methods are found, while every call is made
        /// on s. So s must be an instance of the type declaring each found method, or
        /// MethodInfo.Invoke throws TargetException, which the call sites below do not convert.
        /// </summary>
        internal SocketWrapper(Socket s, Type socketClass)
        {
            this.socket = s;
            this.socketClass = socketClass;
            // add to the hashMap the Socket's methods in order to invoke them faster
            for (int i = 0; i < notOverloadedMethods.Length; i++)
            {
                // GetMethod returns null when socketClass has no public method with exactly these
                // parameter types, and that null is stored under the name; Hashtable.Add throws
                // ArgumentException on a repeated key, so each name in the list must be distinct.
                socketMethods.Add(
                  notOverloadedMethods[i],
                  socketClass.GetMethod(notOverloadedMethods[i], notOverloadedParams[i]));
            }
            // add Send methods
            socketMethods.Add(
              "Send_1",
              socketClass.GetMethod(
                "Send",
                new Type[] { typeof(byte[]) }));
            // Send's overloads share one name, so each gets its own key, and the suffix counts the
            // overload's parameters: Send_1 above takes only the buffer, and this one adds
            // SocketFlags.
            socketMethods.Add(
              "Send_2",
              socketClass.GetMethod(
                "Send",
                new Type[] { typeof(byte[]), typeof(SocketFlags) }));
            socketMethods.Add(
              "Send_3",
              socketClass.GetMethod(
                "Send",
                new Type[] { typeof(byte[]), typeof(Int32), typeof(SocketFlags) }));
            // Send_4 is the only Send form taking an offset, read as buffer, offset, size, flags.
            socketMethods.Add(
              "Send_4",
              socketClass.GetMethod(
                "Send",
                new Type[] { typeof(byte[]), typeof(Int32), typeof(Int32), typeof(SocketFlags) }));
            // add Receive methods
            socketMethods.Add(
              "Receive_1",
              socketClass.GetMethod(
                "Receive",
                new Type[] { typeof(byte[]) }));
            // Receive keys follow the same suffix scheme as the Send keys, so Receive_2 is buffer
            // plus SocketFlags.
            socketMethods.Add(
              "Receive_2",
              socketClass.GetMethod(
                "Receive",
                new Type[] { typeof(byte[]), typeof(SocketFlags) }));
            // Receive_3 is the size-only form, with no offset, so it writes from index 0 of the
            // buffer.
            socketMethods.Add(
              "Receive_3",
              socketClass.GetMethod(
                "Receive",
                new Type[] { typeof(byte[]), typeof(Int32), typeof(SocketFlags) }));
            socketMethods.Add(
              "Receive_4",
              socketClass.GetMethod(
                "Receive",
                new Type[] { typeof(byte[]), typeof(Int32), typeof(Int32), typeof(SocketFlags) }));
        }

        #region implements ISocket interface
        /*
         * Checks if the socket is a secure socket.
         */
        public bool IsSecure
        {
            // Compares the runtime type's full name as a string, so it is true only for that exact
            // class; a subclass has a different FullName and reports false. The check needs no
            // reference to the assembly that defines the class.
            get { return (socket.GetType().FullName == "IBM.XMS.Comms.SSL.SecureSocket"); }
        }
        /*
         * Gets the AddressFamily of the remote socket
         */
        public AddressFamily AddressFamily
        {
            // These properties read the Socket-typed field directly, without the method table, so
            // they bind to Socket's own members even when the held object is a subclass.
            get { return socket.AddressFamily; }
        }
        /*
         * Gets the LocalEndPoint of the socket.
         */
        public EndPoint LocalEndPoint
        {
            get { return socket.LocalEndPoint; }
        }
        /*
         * Gets the RemoteEndPoint of the connection
         */
        public EndPoint RemoteEndPoint
        {
            get { return socket.RemoteEndPoint; }
        }
        /*
         * Gets if the socket is connected
         */
        public bool Connected
        {
            get { return socket.Connected; }
        }
        /*
         * Gets or Sets if the socket is blocking
         */
        public bool Blocking
        {
            get { return socket.Blocking; }
            // Changing Blocking here alters the mode of the held socket, which decides whether the
            // synchronous Receive, Send and Accept calls below wait.
            set { socket.Blocking = value; }
        }

        /*
         * Begins an asynchronous request to accept an incoming connection attempt
         */
        public IAsyncResult BeginAccept(AsyncCallback callback, object state)
        {
            IAsyncResult _result = null;
            try
            {
                // The argument array must match the registered parameter list in count, order and
                // type, here callback then state; a mismatch makes Invoke throw ArgumentException,
                // which is not caught here.
                _result = (IAsyncResult)((MethodInfo)socketMethods["BeginAccept"]).Invoke(socket, new object[] { callback, state });
            }
            catch (TargetInvocationException tie)
            {
                // Invoke wraps whatever the socket throws in TargetInvocationException; when no
                // inner exception is present there is nothing to report beyond the wrapper itself,
                // so it is rethrown.
                if (tie.InnerException == null)
                    throw tie;
                // Otherwise the socket's own exception becomes the inner cause of a new exception
                // built from message key COMMS_ERROR_SICO4002, so callers see one exception type
                // for every socket failure raised through the table.
                throw ExceptionHelper.Create(typeof(Exception), "COMMS_ERROR_SICO4002", null, tc.NLSHelper, this, tie.InnerException, null);
            }
            return _result;
        }
        /*
         * Asynchronously accepts an incoming connection attempt and creates
         * a new ISocket to handle remote host communication.
         */
        public ISocket EndAccept(IAsyncResult _asyncResult)
        {
            object _result = null;
            try
            {
                // Socket's EndAccept waits for the accept begun by BeginAccept on this same
                // socket, and expects that call's IAsyncResult.
                _result = ((MethodInfo)socketMethods["EndAccept"]).Invoke(socket, new object[] { _asyncResult });
            }
            catch (TargetInvocationException tie)
            {
                if (tie.InnerException == null)
                    throw tie;
                throw ExceptionHelper.Create(typeof(Exception), "COMMS_ERROR_SICO4002", null, tc.NLSHelper, this, tie.InnerException, null);
            }
            // If the reflected method already returns an ISocket, it is handed back as is;
            // otherwise the accepted Socket is wrapped, and its runtime type drives the new
            // wrapper's method lookup.
            if (_result is ISocket)
                return (ISocket)_result;
            else
                return new SocketWrapper((Socket)_result, _result.GetType());
        }
        /*
         * Creates a new SocketWrapper for a newly created connection
         */
        public ISocket Accept()
        {
            object _result = null;
            try
            {
                // The empty argument array matches the Type.EmptyTypes signature registered for
                // Accept.
                _result = ((MethodInfo)socketMethods["Accept"]).Invoke(socket, new object[] { });
            }
            catch (TargetInvocationException tie)
            {
                if (tie.InnerException == null)
                    throw tie;
                throw ExceptionHelper.Create(typeof(Exception), "COMMS_ERROR_SICO4002", null, tc.NLSHelper, this, tie.InnerException, null);
            }
            if (_result is ISocket)
                return (ISocket)_result;
            else
                return new SocketWrapper((Socket)_result, _result.GetType());
        }
        /*
         * Binds a socket with a local endpoint
         */
        public void Bind(EndPoint localEP)
        {
            try
            {
                ((MethodInfo)socketMethods["Bind"]).Invoke(socket, new object[] { localEP });
            }
            catch (TargetInvocationException tie)
            {
                if (tie.InnerException == null)
                    throw tie;
                throw ExceptionHelper.Create(typeof(Exception), "COMMS_ERROR_SICO4002", null, tc.NLSHelper, this, tie.InnerException, null);
            }
        }
        /*
         * Listen for connections
         */
        public void Listen(int backlog)
        {
            // Socket requires Bind before Listen; calling Listen on an unbound socket makes it
            // throw, and that error arrives here wrapped like the others.
            try
            {
                ((MethodInfo)socketMethods["Listen"]).Invoke(socket, new object[] { backlog });
            }
            catch (TargetInvocationException tie)
            {
                if (tie.InnerException == null)
                    throw tie;
                throw ExceptionHelper.Create(typeof(Exception), "COMMS_ERROR_SICO4002", null, tc.NLSHelper, this, tie.InnerException, null);
            }
        }
        /*
         * Connect to a remote host
         */
        public IAsyncResult BeginConnect(EndPoint remoteEP, AsyncCallback callback, object state)
        {
            IAsyncResult _result = null;
            try
            {
                // The IAsyncResult returned here is what EndConnect must receive; the callback
                // runs when the attempt finishes.
                _result = (IAsyncResult)((MethodInfo)socketMethods["BeginConnect"]).Invoke(socket, new object[] { remoteEP, callback, state });
            }
            catch (TargetInvocationException tie)
            {
                if (tie.InnerException == null)
                    throw tie;
                throw ExceptionHelper.Create(typeof(Exception), "COMMS_ERROR_SICO4002", null, tc.NLSHelper, this, tie.InnerException, null);
            }
            return _result;
        }
        /*
         * Asynchronous connect to a remote host
         */
        public void EndConnect(IAsyncResult _asyncResult)
        {
            // Socket's EndConnect waits for the attempt and raises its failure, so a refused
            // connection surfaces here rather than in BeginConnect.
            try
            {
                ((MethodInfo)socketMethods["EndConnect"]).Invoke(socket, new object[] { _asyncResult });
            }
            catch (TargetInvocationException tie)
            {
                if (tie.InnerException == null)
                    throw tie;
                throw ExceptionHelper.Create(typeof(Exception), "COMMS_ERROR_SICO4002", null, tc.NLSHelper, this, tie.InnerException, null);
            }
        }
        /*
         * Synchronous connect to a remote host
         */
        public void Connect(EndPoint remoteEP)
        {
            try
            {
                ((MethodInfo)socketMethods["Connect"]).Invoke(socket, new object[] { remoteEP });
            }
            catch (TargetInvocationException tie)
            {
                if (tie.InnerException == null)
                    throw tie;
                throw ExceptionHelper.Create(typeof(Exception), "COMMS_ERROR_SICO4002", null, tc.NLSHelper, this, tie.InnerException, null);
            }
        }
        /*
         * Begin Asynchronous Receive
         */
        public IAsyncResult BeginReceive(byte[] buffer, int offset, int size, SocketFlags socketFlags, AsyncCallback callback, object state)
        {
            IAsyncResult _result = null;
            try
            {
                // Bytes land in buffer starting at offset, at most size of them; the count
                // actually read is known only from EndReceive.
                _result = (IAsyncResult)((MethodInfo)socketMethods["BeginReceive"]).Invoke(
                  socket,
                  new object[] { buffer, offset, size, socketFlags, callback, state });
            }
            catch (TargetInvocationException tie)
            {
                if (tie.InnerException == null)
                    throw tie;
                throw ExceptionHelper.Create(typeof(Exception), "COMMS_ERROR_SICO4002", null, tc.NLSHelper, this, tie.InnerException, null);
            }
            return _result;
        }
        /*
         * End Asynchronous Receive
         */
        public int EndReceive(IAsyncResult _asyncResult)
        {
            // The initial 0 is returned only after a successful Invoke, because every catch path
            // throws.
            int _result = 0;
            try
            {
                // Invoke returns the byte count boxed as object, and the cast unboxes it; on a
                // stream socket a count of 0 means the peer has closed its sending side.
                _result = (int)((MethodInfo)socketMethods["EndReceive"]).Invoke(
                  socket,
                  new object[] { _asyncResult });
            }
            catch (TargetInvocationException tie)
            {
                if (tie.InnerException == null)
                    throw tie;
                throw ExceptionHelper.Create(typeof(Exception), "COMMS_ERROR_SICO4002", null, tc.NLSHelper, this, tie.InnerException, null);
            }
            return _result;
        }
        /*
         * Synchronous Receive
         */
        public int Receive(byte[] buffer)
        {
            int _result = 0;
            try
            {
                // Receive_1 reads up to buffer.Length bytes into the buffer from index 0.
                _result = (int)((MethodInfo)socketMethods["Receive_1"]).Invoke(
                  socket,
                  new object[] { buffer });
            }
            catch (TargetInvocationException tie)
            {
                if (tie.InnerException == null)
                    throw tie;
                throw ExceptionHelper.Create(typeof(Exception), "COMMS_ERROR_SICO4002", null, tc.NLSHelper, this, tie.InnerException, null);
            }
            return _result;
        }
        /*
         * Synchronous Receive
         */
        public int Receive(byte[] buffer, SocketFlags socketFlags)
        {
            int _result = 0;
            try
            {
                _result = (int)((MethodInfo)socketMethods["Receive_2"]).Invoke(
                  socket,
                  new object[] { buffer, socketFlags });
            }
            catch (TargetInvocationException tie)
            {
                if (tie.InnerException == null)
                    throw tie;
                throw ExceptionHelper.Create(typeof(Exception), "COMMS_ERROR_SICO4002", null, tc.NLSHelper, this, tie.InnerException, null);
            }
            return _result;
        }
        /*
         * Synchronous Receive
         */
        public int Receive(byte[] buffer, int size, SocketFlags socketFlags)
        {
            int _result = 0;
            try
            {
                // Receive_3 writes at most size bytes from index 0; a size larger than
                // buffer.Length makes the socket throw, and that is wrapped here.
                _result = (int)((MethodInfo)socketMethods["Receive_3"]).Invoke(
                  socket,
                  new object[] { buffer, size, socketFlags });
            }
            catch (TargetInvocationException tie)
            {
                if (tie.InnerException == null)
                    throw tie;
                throw ExceptionHelper.Create(typeof(Exception), "COMMS_ERROR_SICO4002", null, tc.NLSHelper, this, tie.InnerException, null);
            }
            return _result;
        }
        /*
         * Synchronous Receive
         */
        public int Receive(byte[] buffer, int offset, int size, SocketFlags socketFlags)
        {
            int _result = 0;
            try
            {
                // offset plus size must fit in the buffer; for example, a 10-byte buffer with
                // offset 4 allows a size of at most 6.
                _result = (int)((MethodInfo)socketMethods["Receive_4"]).Invoke(
                  socket,
                  new object[] { buffer, offset, size, socketFlags });
            }
            catch (TargetInvocationException tie)
            {
                if (tie.InnerException == null)
                    throw tie;
                throw ExceptionHelper.Create(typeof(Exception), "COMMS_ERROR_SICO4002", null, tc.NLSHelper, this, tie.InnerException, null);
            }
            return _result;
        }
        /*
         * Begin Asynchronous Send
         */
        public IAsyncResult BeginSend(byte[] buffer, int offset, int size, SocketFlags socketFlags, AsyncCallback callback, object state)
        {
            IAsyncResult _result = null;
            try
            {
                // Returns once the send has started; the count of bytes sent comes only from
                // EndSend with this IAsyncResult.
                _result = (IAsyncResult)((MethodInfo)socketMethods["BeginSend"]).Invoke(
                  socket,
                  new object[] { buffer, offset, size, socketFlags, callback, state });
            }
            catch (TargetInvocationException tie)
            {
                if (tie.InnerException == null)
                    throw tie;
                throw ExceptionHelper.Create(typeof(Exception), "COMMS_ERROR_SICO4002", null, tc.NLSHelper, this, tie.InnerException, null);
            }
            return _result;
        }
        /*
         * End Asynchronous Send
         */
        public int EndSend(IAsyncResult _asyncResult)
        {
            int _result = 0;
            try
            {
                // The count is unboxed from Invoke's object result, as in EndReceive.
                _result = (int)((MethodInfo)socketMethods["EndSend"]).Invoke(
                  socket,
                  new object[] { _asyncResult });
            }
            catch (TargetInvocationException tie)
            {
                if (tie.InnerException == null)
                    throw tie;
                throw ExceptionHelper.Create(typeof(Exception), "COMMS_ERROR_SICO4002", null, tc.NLSHelper, this, tie.InnerException, null);
            }
            return _result;
        }
        /*
         * Synchronous Send
         */
        public int Send(byte[] buffer)
        {
            int _result = 0;
            try
            {
                // Send_1 sends the whole buffer, buffer.Length bytes from index 0, with no flags.
                _result = (int)((MethodInfo)socketMethods["Send_1"]).Invoke(
                  socket,
                  new object[] { buffer });
            }
            catch (TargetInvocationException tie)
            {
                if (tie.InnerException == null)
                    throw tie;
                throw ExceptionHelper.Create(typeof(Exception), "COMMS_ERROR_SICO4002", null, tc.NLSHelper, this, tie.InnerException, null);
            }
            return _result;
        }
        /*
         * Synchronous Send
         */
        public int Send(byte[] buffer, SocketFlags socketFlags)
        {
            int _result = 0;
            try
            {
                _result = (int)((MethodInfo)socketMethods["Send_2"]).Invoke(
                  socket,
                  new object[] { buffer, socketFlags });
            }
            catch (TargetInvocationException tie)
            {
                if (tie.InnerException == null)
                    throw tie;
                throw ExceptionHelper.Create(typeof(Exception), "COMMS_ERROR_SICO4002", null, tc.NLSHelper, this, tie.InnerException, null);
            }
            return _result;
        }
        /*
         * Synchronous Send
         */
        public int Send(byte[] buffer, int size, SocketFlags socketFlags)
        {
            int _result = 0;
            try
            {
                // Send_3 sends the first size bytes of the buffer.
                _result = (int)((MethodInfo)socketMethods["Send_3"]).Invoke(
                  socket,
                  new object[] { buffer, size, socketFlags });
            }
            catch (TargetInvocationException tie)
            {
                if (tie.InnerException == null)
                    throw tie;
                throw ExceptionHelper.Create(typeof(Exception), "COMMS_ERROR_SICO4002", null, tc.NLSHelper, this, tie.InnerException, null);
            }
            return _result;
        }
        /*
         * Synchronous Send
         */
        public int Send(byte[] buffer, int offset, int size, SocketFlags socketFlags)
        {
            int _result = 0;
            try
            {
                // Send_4 sends size bytes starting at offset; for example, offset 2 and size 3
                // send buffer[2] through buffer[4].
                _result = (int)((MethodInfo)socketMethods["Send_4"]).Invoke(
                  socket,
                  new object[] { buffer, offset, size, socketFlags });
            }
            catch (TargetInvocationException tie)
            {
                if (tie.InnerException == null)
                    throw tie;
                throw ExceptionHelper.Create(typeof(Exception), "COMMS_ERROR_SICO4002", null, tc.NLSHelper, this, tie.InnerException, null);
            }
            return _result;
        }
        /*
         * Close socket
         */
        public void Close()
        {
            // Close goes through the method table like the data calls, so the parameterless Close
            // found on socketClass is used and its failure is wrapped the same way.
            try
            {
                ((MethodInfo)socketMethods["Close"]).Invoke(socket, new object[] { });
            }
            catch (TargetInvocationException tie)
            {
                if (tie.InnerException == null)
                    throw tie;
                throw ExceptionHelper.Create(typeof(Exception), "COMMS_ERROR_SICO4002", null, tc.NLSHelper, this, tie.InnerException, null);
            }
        }
        /*
         * Dispose
         */
        public void Dispose(bool disposing)
        {
            // The disposing flag is not consulted; the held Socket is disposed directly, outside
            // the table, so any exception from it reaches the caller unconverted.
            socket.Dispose();
        }
        /*
         * Sets a socket option
         */
        public void SetSocketOption(SocketOptionLevel optionLevel, SocketOptionName optionName, object optionValue)
        {
            // Option calls go straight to the held Socket with no exception conversion, so a
            // SocketException for an unsupported option reaches the caller as thrown.
            socket.SetSocketOption(optionLevel, optionName, optionValue);
        }
        /*
         * Sets a socket option
         */
        public void SetSocketOption(SocketOptionLevel optionLevel, SocketOptionName optionName, byte[] optionValue)
        {
            socket.SetSocketOption(optionLevel, optionName, optionValue);
        }
        /*
         * Sets a socket option
         */
        public void SetSocketOption(SocketOptionLevel optionLevel, SocketOptionName optionName, int optionValue)
        {
            socket.SetSocketOption(optionLevel, optionName, optionValue);
        }
        /*
         * Gets a socket option
         */
        public object GetSocketOption(SocketOptionLevel optionLevel, SocketOptionName optionName)
        {
            return socket.GetSocketOption(optionLevel, optionName);
        }
        /*
         * Gets the socket option
         */
        public void GetSocketOption(SocketOptionLevel optionLevel, SocketOptionName optionName, byte[] optionValue)
        {
            // This form fills the caller's optionValue array in place instead of returning a
            // value.
            socket.GetSocketOption(optionLevel, optionName, optionValue);
        }
        /*
         * Gets the socket option
         */
        public byte[] GetSocketOption(SocketOptionLevel optionLevel, SocketOptionName optionName, int optionLength)
        {
            // This form requests optionLength bytes and returns the array the socket produces.
            return socket.GetSocketOption(optionLevel, optionName, optionLength);
        }
        /*
         * Shutdown the socket
         */
        public void Shutdown(SocketShutdown how)
        {
            // Shutdown is also a direct call, so its errors are not wrapped.
            socket.Shutdown(how);
        }
        /*
         * Dispose
         */
        public void Dispose()
        {
            // Dispose(true) disposes the socket first; SuppressFinalize runs only if that call
            // returns normally.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
