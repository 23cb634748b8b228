/*
 * Accepts inbound connections for the TCP/IP, secure socket and HTTP transports and turns them
 * into JFAP server connections that raise conversation events. ListenOn builds a listening socket
 * and a transport-specific acceptor, registers it under its endpoint and posts five accept rounds.
 * Each completion goes through AcceptCompleteCallback into the acceptor's EndAccept, which gathers
 * accepted sockets until it has as many as its transport needs and then builds the channel and
 * connection. Each built connection is recorded in a synchronized table and a new accept round is
 * posted, so pending accepts are replaced as they are used. Dispose closes every registered
 * acceptor.
 */
namespace IBM.XMS.SIB.JFAP
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Collections;
    using System.Threading;
    using IBM.XMS.Util;
    using System.Resources;
    using IBM.XMS.Comms;
    using IBM.XMS.Comms.Channels;

    /// <summary>
    /// A factory for creating server connections.
    /// 
    /// There will be a single instance of this factory class.
    /// </summary>
    class ServerConnectionFactory
    {
        /// <summary>
        /// Number of accept rounds ListenOn posts for a new endpoint. Each round posts
        /// NumSocketsRequired socket accepts, so an HTTP endpoint starts with ten pending accepts
        /// and the other transports with five.
        /// </summary>
        private const int maxOutstandingAccepts_ = 5;
        /// <summary>
        /// Holder for a built connection. AcceptCompleteCallback stores it in the connection table,
        /// keyed by its own jfapConn.
        /// </summary>
        private sealed class ConnectionEntry
        {
            public JFAPConnection jfapConn;
        }

        /// <summary>
        /// Owns one listening socket and turns accepted sockets into connections. Subclasses decide
        /// how many sockets make one connection and how those sockets become a channel.
        /// </summary>
        private abstract class AcceptorEntry
        {
                /// <summary>
                /// Raised once per BeginAccept round and lowered once per EndAccept call.
                /// </summary>
                protected int outstandingAccepts;

                private ISocket acceptSocket;
                protected IPEndPoint port;
                public NewConversationEventHandler newConvHandler;
                public CloseConversationEventHandler closeConvHandler;

                /// <summary>
                /// Connection from the latest MakeConnection call. Each new connection replaces the
                /// previous reference, and Dispose disposes only the one held here.
                /// </summary>
                IConnection conn;

                /// <summary>
                /// Number of accepted sockets already stored in newSockets. Between calls it stays
                /// in the range 0 to NumSocketsRequired - 1.
                /// </summary>
                volatile int socketCount;

                /// <summary>
                /// Batch buffer of length NumSocketsRequired. It is replaced by a new array
                /// whenever it fills, so the full array handed to InvokeMakeConnection is not
                /// written again.
                /// </summary>
                protected volatile ISocket[] newSockets;
            
                public AcceptorEntry(ISocket s, IPEndPoint port, NewConversationEventHandler newConvHandler, CloseConversationEventHandler closeConvHandler)
                {
                    outstandingAccepts = 0;
                    acceptSocket = s;
                    this.port = port;
                    this.newConvHandler = newConvHandler;
                    this.closeConvHandler = closeConvHandler;

                // Binding and listening happen in the constructor, so a constructed entry already
                // queues incoming connections in the backlog before any BeginAccept is posted.
                acceptSocket.Bind(port);
                acceptSocket.Blocking = true;
                acceptSocket.Listen(-1);
                // NumSocketsRequired is a virtual call made from the base constructor. It works
                // here because every subclass returns a constant.
                newSockets = new ISocket[NumSocketsRequired];
                }

            /// <summary>
            /// Posts one round: NumSocketsRequired separate accepts, each carrying this entry as
            /// its state so the shared callback can find it again.
            /// </summary>
            public void BeginAccept(AsyncCallback asyncAcceptCallback)
            {
                for (int i=0; i<NumSocketsRequired; i++)
                {
                    acceptSocket.BeginAccept(asyncAcceptCallback, this);
                }

                Interlocked.Increment(ref outstandingAccepts);
            }

            /// <summary>
            /// Finishes one accept and returns a connection only when the batch is complete;
            /// otherwise it returns null. Example for HTTP (2 sockets): the first completion stores
            /// at index 0, the count becomes 1 and null is returned. The second stores at index 1,
            /// the count reaches 2, the array is swapped out, the count is reset to 0, and both
            /// sockets go to InvokeMakeConnection. Sockets are paired in the order they complete.
            /// </summary>
            public ConnectionEntry EndAccept(IAsyncResult ar)
            {
                Interlocked.Decrement(ref outstandingAccepts);

                // Accepts complete on pool threads, so one at a time fills the batch.
                lock (this)
                try
                {
                    newSockets[socketCount] = acceptSocket.EndAccept(ar);
                    socketCount++;
                    if (socketCount == NumSocketsRequired)
                    {
                        // The full array is detached and the count reset before building, so the
                        // entry is ready for the next batch even if InvokeMakeConnection throws.
                        ISocket[] readySockets = newSockets;
                        newSockets = new ISocket[NumSocketsRequired];
                        socketCount = 0;
                        return InvokeMakeConnection(readySockets);
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.StackTrace);
                    // The buffer is kept after a failure, so later EndAccept calls on this entry
                    // can still store into the array.
                    throw e;
                }
            }

            /// <summary>
            /// Builds the channel from exactly NumSocketsRequired accepted sockets, in the order
            /// they completed.
            /// </summary>
            protected abstract ConnectionEntry InvokeMakeConnection(ISocket[] newSocket);
            protected abstract int NumSocketsRequired {get;}

            /// <summary>
            /// Final step shared by all transports: wraps the channel in a connection, attaches the
            /// factory's handlers and starts receiving.
            /// </summary>
            protected ConnectionEntry MakeConnection(IConversationMetaData metaData, IChannel channel)
            {
                conn = ConnectionFactory.NewConnection(channel);
                ConnectionEntry ce = new ConnectionEntry();
                ce.jfapConn = new JFAPServerConnection(conn, Sender_InterlockedFactory.Instance, metaData);
                // The handlers are attached before StartReceive, so events raised once receiving
                // starts reach them.
                ce.jfapConn.NewConversationEvent += newConvHandler;
                ce.jfapConn.CloseConversationEvent += closeConvHandler;

                ce.jfapConn.StartReceive();
                return ce;
            }
            /// <summary>
            /// Disposes the last-built connection, then closes the listening socket.
            /// </summary>
            public void Dispose()
            {
                if (conn != null)
                {
                    conn.Dispose();
                }
                Console.WriteLine("socket is " + acceptSocket.Connected);
                if (acceptSocket != null)
                {
                    acceptSocket.Close();
                }
            }
        };


        /// <summary>
        /// A basic socket (no SSL or HTTPS) endpoint
        /// </summary>
        private sealed class SocketAcceptorEntry : AcceptorEntry
        {
            public SocketAcceptorEntry(ISocket s, IPEndPoint port, NewConversationEventHandler newConvHandler, CloseConversationEventHandler closeConvHandler) : base(s, port, newConvHandler, closeConvHandler)
            {}

            /// <summary>
            /// A single accepted socket is enough; it becomes a plain TCP/IP channel.
            /// </summary>
            protected override ConnectionEntry InvokeMakeConnection(ISocket[] newSocket)
            {
                IConversationMetaData metaData =
                    new ConversationMetaDataImpl(TransportChain.TCPIP, true, false, false);
                IChannel channel = ChannelFactory.CreateSocketChannel(TransportChain.TCPIP, newSocket[0]);
                return MakeConnection(metaData, channel);
            }

            protected override int NumSocketsRequired
            {
                get {return 1;}
            }
        } // End of class SocketAcceptorEntry


        /// <summary>
        /// Follows the same one-socket flow as SocketAcceptorEntry, but the channel and metadata
        /// are tagged SECURE_SOCKET. ListenOn creates its listening socket with CreateSecureSocket.
        /// </summary>
        private sealed class SecureSocketAcceptorEntry : AcceptorEntry
        {
            public SecureSocketAcceptorEntry(ISocket s, IPEndPoint port, NewConversationEventHandler newConvHandler, CloseConversationEventHandler closeConvHandler) : base(s, port, newConvHandler, closeConvHandler)
            {}

            protected override ConnectionEntry InvokeMakeConnection(ISocket[] newSocket)
            {
                IConversationMetaData metaData =
                    new ConversationMetaDataImpl(TransportChain.SECURE_SOCKET, true, false, false);
                IChannel channel = ChannelFactory.CreateSocketChannel(TransportChain.SECURE_SOCKET, newSocket[0]);

                return MakeConnection(metaData, channel);
            }

            protected override int NumSocketsRequired
            {
                get {return 1;}
            }
        } // End of class SecureSocketAcceptorEntry

        /// <summary>
        /// Needs two accepted sockets for each connection.
        /// </summary>
        private sealed class HttpAcceptorEntry : AcceptorEntry
        {
            public HttpAcceptorEntry(ISocket s, IPEndPoint port, NewConversationEventHandler newConvHandler, CloseConversationEventHandler closeConvHandler) : base(s, port, newConvHandler, closeConvHandler)
            {}

            protected override ConnectionEntry InvokeMakeConnection(ISocket[] sockets)
            {
                IConversationMetaData metaData =
                    new ConversationMetaDataImpl(TransportChain.HTTP, true, false, true);
                // Both sockets become raw TCP/IP channels. The HTTP channel combines them and the
                // tunnel channel wraps that, and only the outer tunnel channel reaches
                // MakeConnection.
                IChannel channel1 = ChannelFactory.CreateSocketChannel(TransportChain.TCPIP, sockets[0]);
                IChannel channel2 = ChannelFactory.CreateSocketChannel(TransportChain.TCPIP, sockets[1]);
                IChannel channel  = InboundChannelFactory.CreateInboundHTTPTunnelChannel(
                   InboundChannelFactory.CreateInboundHTTPChannel(channel1, channel2));

                return MakeConnection(metaData, channel);
            }

            protected override int NumSocketsRequired
            {
                get {return 2;}
            }
        } // End of class HttpAcceptorEntry

        /// <summary>
        /// Get the singleton instance of this class.
        /// </summary>
        public static ServerConnectionFactory Instance
        {
            get {return instance_;}
        }

        /// <summary>
        /// Created by the static initializer, so the single instance exists before Instance is
        /// first read.
        /// </summary>
        static ServerConnectionFactory instance_ = new ServerConnectionFactory();

        // Allows us to make the ListenOn call
        private AcceptorEntry ae;

        /// <summary>
        /// Created once in the constructor and passed to every BeginAccept, so all acceptors share
        /// AcceptCompleteCallback.
        /// </summary>
        private AsyncCallback asyncAcceptCallback_;
        /// <summary>
        /// Connection table keyed by JFAPConnection. It is only written through syncConnections_.
        /// </summary>
        private Hashtable connections_;
        private Hashtable syncConnections_;
        /// <summary>
        /// Acceptor table keyed by endpoint. It is read and written through syncAcceptors_.
        /// </summary>
        private Hashtable acceptors_;
        private Hashtable syncAcceptors_;

        private ServerConnectionFactory()
        {
            asyncAcceptCallback_ = new AsyncCallback(AcceptCompleteCallback);
            connections_ = new Hashtable();
            // Synchronized wrappers over the same tables, so callbacks running on pool threads can
            // add entries.
            syncConnections_ = Hashtable.Synchronized(connections_);
            acceptors_ = new Hashtable();
            syncAcceptors_ = Hashtable.Synchronized(acceptors_);
        }

        /// <summary>
        /// Start listening on the given endpoint with the given connection event handler.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">If a listener is already installed on a given endpoint</exception>
        public void ListenOn(IPEndPoint port, NewConversationEventHandler newConvHandler, CloseConversationEventHandler convCloseHandler, TransportChain transportType)
        {
            // Only the new-conversation handler is checked; a null close handler is accepted.
            if (newConvHandler == null) {throw new ArgumentNullException("newConvHandler");}
       
            // Each transport chooses its socket type and acceptor subclass. HTTP listens with an
            // unspecified address family.
            if (transportType == TransportChain.TCPIP)
            {
                ISocket aSocket = SocketFactory.CreateSocket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                ae = new SocketAcceptorEntry(aSocket, port, newConvHandler, convCloseHandler);
            }
            else if (transportType == TransportChain.SECURE_SOCKET) 
            {
                ISocket aSocket = SocketFactory.CreateSecureSocket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp, null);
                ae = new SecureSocketAcceptorEntry(aSocket, port, newConvHandler, convCloseHandler);
            }
            else if (transportType == TransportChain.HTTP)
            {
                ISocket aSocket = SocketFactory.CreateSocket(AddressFamily.Unspecified, SocketType.Stream, ProtocolType.Tcp);
                ae = new HttpAcceptorEntry(aSocket, port, newConvHandler, convCloseHandler);
            }
            else
            {
                // An unknown transport throws before any socket is created or registered.
                throw new ArgumentException("Unknown transport type: " + transportType, "transportType");
            }

            // Hashtable.Add throws ArgumentException if this endpoint is already registered. In
            // that case no accepts are posted for the new entry.
            syncAcceptors_.Add(port, ae);

            PostAccepts(ae, maxOutstandingAccepts_);
        }

        /// <summary>
        /// Each call posts numToPost rounds; the number of sockets per round comes from the
        /// acceptor.
        /// </summary>
        private void PostAccepts(AcceptorEntry acceptorEntry, int numToPost)
        {
            for (int i = 0; i < numToPost; i++)
            {
                acceptorEntry.BeginAccept(asyncAcceptCallback_);
            }
        }

        /// <summary>
        /// Runs on a pool thread for each completed socket accept, from any registered acceptor.
        /// </summary>
        private void AcceptCompleteCallback(IAsyncResult ar)
        {
            try
            {
                Console.WriteLine("got a callback! got a callback!" + ar.AsyncState);
                AcceptorEntry acceptorEntry = (AcceptorEntry) ar.AsyncState;
                ConnectionEntry connectionEntry = acceptorEntry.EndAccept(ar);


                // Null means an HTTP batch is still waiting for its second socket, so nothing is
                // recorded or reposted.
                if (connectionEntry != null)
                {
                    Console.WriteLine("ae is good to go");
                    // Note that because we are the only ones modifying the 
                    // hashtable no additional synchronization is required
                    syncConnections_.Add(connectionEntry.jfapConn, connectionEntry);

                    // A new accept round is posted after a full connection is built. Partial HTTP
                    // batches are not reposted; failures repost in the handler below.
                    PostAccepts(acceptorEntry,1);
                }
            }
            catch (Exception ex) 
            {
                Console.WriteLine("gfhgh + " +ex + ex.StackTrace);
                try
                {
                    // On any failure, whether from EndAccept, connection building or the table
                    // add, one round is reposted so the endpoint still has pending accepts. A
                    // failure while reposting is only logged.
                    PostAccepts((AcceptorEntry) ar.AsyncState, 1);
                }
                catch (Exception postEx)
                {
                    Console.WriteLine(postEx);
                }
            }
        }

        /// <summary>
        /// Closes each registered acceptor and empties the acceptor table. The connection table is
        /// left unchanged.
        /// </summary>
        public void Dispose()
        {
            foreach (AcceptorEntry entry in syncAcceptors_.Values)
            {
                entry.Dispose();
            }
            syncAcceptors_.Clear();
        }
    }
}
