// Stand-in for the messaging engine (a server that can't be had): a messaging engine of one bus
// that clients of connection type WPM reach over TCP on 127.0.0.1. It listens with IBM.XMS.SIB's
// server-side JFAP classes (ServerConnectionFactory, JFAPServerConnection), reads and writes the
// TRM and SIB JMS messages with IBM.XMS.Formats.MFP's formats, and holds its queues, topic spaces, subscriptions
// and messages in memory.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using IBM.XMS.Comms;
using IBM.XMS.Core;
using IBM.XMS.Formats.MFP;
using IBM.XMS.SIB.Comms;
using IBM.XMS.SIB.Comms.Multicast;
using IBM.XMS.SIB.JFAP;
using IBM.XMS.Util;

namespace IBM.XMS.SIB.Engine
{
    /// <summary>
    /// A messaging engine of one bus: start it on a port, define the queues and topic spaces
    /// clients may use ("Default.Topic.Space" is always there), stop it to drop every client.
    /// </summary>
    public class MessagingEngine
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(MessagingEngine),
                                                                "XmsSibEngine",
                                                                "IBM.XMS.NLS.CWSICMessages");

        /// <summary>The topic space the client's topics name when none is given (IBM.XMS.Impl Topic.cs).</summary>
        public const string DEFAULT_TOPIC_SPACE = "Default.Topic.Space";

        private readonly string busName_;
        private readonly string meName_;
        private readonly SIBUuid8 meUuid_ = new SIBUuid8();
        private readonly byte[] uniquePrefix_ = new byte[4];

        private readonly object sync_ = new object();
        private readonly Dictionary<string, QueueDestination> queues_ = new Dictionary<string, QueueDestination>();
        private readonly Dictionary<string, TopicSpace> topicSpaces_ = new Dictionary<string, TopicSpace>();
        private readonly Dictionary<string, Subscription> durables_ = new Dictionary<string, Subscription>();
        private readonly List<EngineLink> links_ = new List<EngineLink>();
        private readonly List<EngineConnection> connections_ = new List<EngineConnection>();

        private long nextValue_;
        private long nextUniqueId_;
        private int nextConnectionObject_;
        private int nextTemporary_;
        private int port_ = -1;

        public MessagingEngine(string busName, string meName)
        {
            if (busName == null) throw new ArgumentNullException("busName");
            if (meName == null) throw new ArgumentNullException("meName");
            busName_ = busName;
            meName_ = meName;
            Array.Copy(meUuid_.ToByteArray(), uniquePrefix_, uniquePrefix_.Length);
            DefineTopicSpace(DEFAULT_TOPIC_SPACE);
        }

        public string BusName
        {
            get { return busName_; }
        }

        public string MEName
        {
            get { return meName_; }
        }

        /// <summary>The port it listens on; -1 while it is stopped.</summary>
        public int Port
        {
            get { return port_; }
        }

        public void DefineQueue(string name)
        {
            lock (sync_)
            {
                if (!queues_.ContainsKey(name))
                {
                    queues_[name] = new QueueDestination(name, null);
                }
            }
        }

        public void DefineTopicSpace(string name)
        {
            lock (sync_)
            {
                if (!topicSpaces_.ContainsKey(name))
                {
                    topicSpaces_[name] = new TopicSpace(name, null);
                }
            }
        }

        /// <summary>Starts listening on 127.0.0.1 at the given port, or at a free one for port 0.</summary>
        public void Start(int port)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Start", port);
            if (port_ != -1)
            {
                throw new InvalidOperationException("The engine is already started on port " + port_);
            }
            port_ = Listen(port, TransportChain.TCPIP);
            if (tc.EntryEnabled) Tr.Exit(tc, "Start");
        }

        /// <summary>
        /// Once started, also listens for the HTTP tunnel (chain BootstrapTunneledMessaging) on
        /// 127.0.0.1 at the given port, or at a free one for port 0; returns that port. Stop ends it.
        /// </summary>
        public int StartTunnel(int port)
        {
            return Listen(port, TransportChain.HTTP);
        }

        private int Listen(int port, TransportChain chain)
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            ServerConnectionFactory.Instance.ListenOn(new IPEndPoint(IPAddress.Loopback, port),
                                                      new NewConversationEventHandler(NewConversation),
                                                      new CloseConversationEventHandler(CloseConversation),
                                                      chain);
            return port;
        }

        /// <summary>
        /// Stops listening and drops every client link; the destinations and their messages stay.
        /// </summary>
        public void Stop()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Stop");
            EngineLink[] links;
            lock (sync_)
            {
                if (port_ == -1)
                {
                    return;
                }
                port_ = -1;
                foreach (EngineConnection c in connections_.ToArray())
                {
                    c.CloseAll();
                }
                links = links_.ToArray();
                links_.Clear();
            }
            ServerConnectionFactory.Instance.Dispose();
            foreach (EngineLink link in links)
            {
                try
                {
                    ((JFAPConnection)link.JfapConnection).Dispose();
                }
                catch (Exception e)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "Stop(): closing " + link.ConnectionInfo + ": " + e);
                }
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "Stop");
        }

        // --------------------------------------------------------------------------------------
        // Conversations
        // --------------------------------------------------------------------------------------

        /// <summary>
        /// A client opened a conversation: the first on a link starts the link's state. The
        /// conversation is not yet active here, so nothing may be sent from this event.
        /// </summary>
        private void NewConversation(object sender, ConversationEventArgs args)
        {
            IConversation conversation = args.conversation;
            lock (sync_)
            {
                EngineLink link = conversation.LinkLevelAttachment as EngineLink;
                if (link == null)
                {
                    link = new EngineLink(sender, links_.Count + 1);
                    conversation.LinkLevelAttachment = link;
                    links_.Add(link);
                }
                link.FirstConversation = conversation;
                EngineConnection connection = new EngineConnection(this, link, conversation);
                link.Connections.Add(connection);
                conversation.Attachment = connection;
                conversation.RegisterDefaultReceiveListener(connection);
            }
        }

        private void CloseConversation(object sender, ConversationEventArgs args)
        {
            if (tc.DebugEnabled) Tr.Debug(tc, "CloseConversation(): " + sender);
        }

        // --------------------------------------------------------------------------------------
        // State shared by the connections; every member below is used with Sync held.
        // --------------------------------------------------------------------------------------

        internal object Sync
        {
            get { return sync_; }
        }

        internal SIBUuid8 MEUuid
        {
            get { return meUuid_; }
        }

        internal short Attach(EngineConnection connection)
        {
            connections_.Add(connection);
            return (short)(++nextConnectionObject_ & 0x7FFF);
        }

        internal void Detach(EngineConnection connection)
        {
            connections_.Remove(connection);
        }

        /// <summary>
        /// A new unique id: the first bytes of the engine's uuid and a counter, 12 bytes (the
        /// client builds its message ids from it and keeps at most 16 bytes of it).
        /// </summary>
        internal byte[] NewUniqueId()
        {
            byte[] id = new byte[12];
            Array.Copy(uniquePrefix_, id, uniquePrefix_.Length);
            long n = ++nextUniqueId_;
            for (int i = 11; i >= 4; i--)
            {
                id[i] = (byte)n;
                n >>= 8;
            }
            return id;
        }

        internal long NewMessageProcessorId()
        {
            return ++nextValue_;
        }

        /// <summary>Gives a message its system message id: the engine's uuid and a counter.</summary>
        internal void Stamp(IJsMessage message)
        {
            message.SystemMessageSourceUuid = meUuid_;
            message.SystemMessageValue = ++nextValue_;
        }

        /// <summary>
        /// Finds the queue or the topic space an address names. A bus other than this engine's, a
        /// name it does not hold, or the wrong kind for a typed request is an error.
        /// </summary>
        internal void Resolve(DestAddr address, short destinationType,
                              out QueueDestination queue, out TopicSpace space)
        {
            if (address.Bus != null && address.Bus.Length > 0 && address.Bus != busName_)
            {
                throw new EngineException(CommsConstants.SI_NOT_POSSIBLE_IN_CUR_CONFIG_EXCEPTION,
                                          "Destination " + address + " is on bus " + address.Bus + ", not on " + busName_);
            }
            string name = address.Name ?? "";
            queues_.TryGetValue(name, out queue);
            topicSpaces_.TryGetValue(name, out space);
            if (queue == null && space == null)
            {
                throw new EngineException(CommsConstants.SI_NOT_POSSIBLE_IN_CUR_CONFIG_EXCEPTION,
                                          "Destination " + name + " not found on messaging engine " + meName_);
            }
            if ((destinationType == (short)CoreDestinationType.Queue && queue == null)
                || (destinationType == (short)CoreDestinationType.TopicSpace && space == null))
            {
                throw new EngineException(CommsConstants.SI_NOT_POSSIBLE_IN_CUR_CONFIG_EXCEPTION,
                                          "Destination " + name + " is not of type " + (CoreDestinationType)destinationType);
            }
        }

        internal object CreateTemporary(EngineConnection creator, short distribution, string prefix)
        {
            bool topic = distribution == (short)Distribution.All;
            string name = (topic ? "_T" : "_Q") + (prefix ?? "") + "_" + meUuid_ + (++nextTemporary_).ToString("X4");
            if (topic)
            {
                TopicSpace space = new TopicSpace(name, creator);
                topicSpaces_[name] = space;
                return space;
            }
            QueueDestination queue = new QueueDestination(name, creator);
            queues_[name] = queue;
            return queue;
        }

        internal void DeleteTemporary(object destination)
        {
            QueueDestination queue = destination as QueueDestination;
            if (queue != null)
            {
                queues_.Remove(queue.Name);
                foreach (ConsumerSession c in queue.Consumers.ToArray())
                {
                    c.Connection.CloseConsumer(c);
                }
            }
            else
            {
                TopicSpace space = (TopicSpace)destination;
                topicSpaces_.Remove(space.Name);
                foreach (Subscription s in space.Subscriptions.ToArray())
                {
                    foreach (ConsumerSession c in s.Consumers.ToArray())
                    {
                        c.Connection.CloseConsumer(c);
                    }
                    if (s.DurableKey != null)
                    {
                        durables_.Remove(s.DurableKey);
                    }
                }
                space.Subscriptions.Clear();
            }
        }

        internal Dictionary<string, Subscription> Durables
        {
            get { return durables_; }
        }

        // --------------------------------------------------------------------------------------
        // Delivery
        // --------------------------------------------------------------------------------------

        /// <summary>
        /// Puts a sent message on its queue, or a copy on every subscription of the topic space
        /// whose topic is the message's discriminator, then hands it to waiting consumers.
        /// </summary>
        internal void Deliver(QueueDestination queue, TopicSpace space, string discriminator,
                              IJsMessage message, EngineConnection origin)
        {
            Stamp(message);
            if (queue != null)
            {
                queue.Put(new StoredMessage(message.SystemMessageValue, message, origin));
                Dispatch(queue);
                return;
            }
            foreach (Subscription s in space.Subscriptions.ToArray())
            {
                if (!s.Matches(discriminator, message))
                {
                    continue;
                }
                if (s.NoLocal && s.Owner == origin)
                {
                    continue;
                }
                if (s.Stream != null)
                {
                    SendMulticast(s.Stream, s.Owner.Encode(new StoredMessage(message.SystemMessageValue, message, origin)));
                    continue;
                }
                s.Put(new StoredMessage(message.SystemMessageValue, message, origin));
                Dispatch(s);
            }
        }

        /// <summary>
        /// The multicast group and data port offered to subscribers (none while the group is
        /// null), and the number of messages sent there.
        /// </summary>
        public string MulticastGroup;
        public int MulticastPort;
        public int MulticastSent;
        private UdpClient multicastSender_;

        /// <summary>
        /// Sends a message to the group from 127.0.0.1, in the framing of the multicast receiver
        /// library ([u16 tag length][tag: the stream][i64 stream id][packet]); the packet is what
        /// the client reads (SibMulticastConstants): BE EF, i32 packet length, i16 flags, packet
        /// number, segment type MulticastMessage, i64 message length, message.
        /// </summary>
        private void SendMulticast(string stream, byte[] message)
        {
            byte[] tag = System.Text.Encoding.UTF8.GetBytes(stream);
            IByteBuffer datagram = Wire.Make(2 + tag.Length + 8 + SibMulticastConstants.JFAP_PROXY_MESSAGE_HEADER_END + message.Length);
            datagram.WriteShort((short)tag.Length).Write(tag).WriteLong(1);
            datagram.Write(SibMulticastConstants.HDR_EYE_CATCHER).WriteInt(SibMulticastConstants.JFAP_PROXY_MESSAGE_HEADER_END + message.Length).WriteShort(0);
            datagram.Write((byte)0).Write((byte)JFAPSegmentType.MulticastMessage).WriteLong(message.Length).Write(message);
            if (multicastSender_ == null)
            {
                multicastSender_ = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
                multicastSender_.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.Loopback.GetAddressBytes());
            }
            MulticastSent++;
            multicastSender_.Send(datagram.ByteArray, datagram.ByteArray.Length, MulticastGroup, MulticastPort);
        }

        /// <summary>
        /// Hands available messages to the started consumers of a store: a parked synchronous
        /// receive gets one, an asynchronous consumer that asked for a batch gets a batch. The
        /// consumer served moves to the end of the list, so consumers take turns.
        /// </summary>
        internal void Dispatch(MessageStore store)
        {
            bool served = true;
            while (served && store.FirstAvailable(null) != null)
            {
                served = false;
                foreach (ConsumerSession c in store.Consumers.ToArray())
                {
                    // A failed send closes the consumer's connection, which may drop consumers.
                    if (!store.Consumers.Contains(c) || !c.Started || c.Connection.Closed)
                    {
                        continue;
                    }
                    if (c.Parked != null)
                    {
                        StoredMessage m = store.FirstAvailable(c.Filter);
                        if (m != null)
                        {
                            served = c.Connection.CompleteParkedReceive(c, m);
                        }
                    }
                    else if (c.Async && c.BatchRequested)
                    {
                        served = c.Connection.PushBatch(c);
                    }
                    if (served)
                    {
                        if (store.Consumers.Remove(c))
                        {
                            store.Consumers.Add(c);
                        }
                        break;
                    }
                }
            }
        }

        internal void Commit(LocalTransaction transaction)
        {
            foreach (KeyValuePair<MessageStore, StoredMessage> taken in transaction.Taken)
            {
                taken.Key.Messages.Remove(taken.Value);
            }
            transaction.Taken.Clear();
            foreach (LocalTransaction.PendingSend send in transaction.Sends)
            {
                if (send.Queue != null && !queues_.ContainsKey(send.Queue.Name))
                {
                    continue;
                }
                if (send.Space != null && !topicSpaces_.ContainsKey(send.Space.Name))
                {
                    continue;
                }
                Deliver(send.Queue, send.Space, send.Discriminator, send.Message, send.Origin);
            }
            transaction.Sends.Clear();
        }

        internal void Rollback(LocalTransaction transaction)
        {
            List<MessageStore> stores = new List<MessageStore>();
            foreach (KeyValuePair<MessageStore, StoredMessage> taken in transaction.Taken)
            {
                if (taken.Value.Owner == transaction)
                {
                    taken.Key.Unlock(taken.Value);
                    if (!stores.Contains(taken.Key))
                    {
                        stores.Add(taken.Key);
                    }
                }
            }
            transaction.Taken.Clear();
            transaction.Sends.Clear();
            foreach (MessageStore store in stores)
            {
                Dispatch(store);
            }
        }
    }
}
