// Stand-in for the real-time (RTT) broker the WMQI client (IBM.XMS.WMQI) connects to. It speaks the
// client's protocol with the client's own codec (the WMQI message factory of IBM.XMS.Formats.MFP)
// and matches topics with the client's TopicHandler. Selectors are not evaluated here: a
// connection gets every publication on a topic one of its subscriptions names, and the client
// applies the selectors itself.
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using IBM.XMS.Formats.MFP.WMQI;
using IBM.XMS.Util;
using IBM.XMS.WMQI;

namespace RttBroker
{
    /// <summary>
    /// A broker listening on 127.0.0.1. Each client connection is read on its own thread:
    /// the Connect token is answered with the ConnectionUpdate token and the connection grant,
    /// then every request with its reply (carrying the request's tracking number), and every
    /// publication is forwarded, unchanged, once to each connection with a matching active
    /// subscription. A durable subscription lives on by name while no subscriber is active and
    /// keeps what is published for it until its next subscriber comes.
    /// </summary>
    public class Broker
    {
        internal const int CONNECT_TOKEN = 0x52545443;            // "RTTC"
        internal const int CONNECTION_UPDATE_TOKEN = 0x52545455;  // "RTTU"
        internal const ushort SEGMENT_MAGIC = 0xCAB1;
        internal const int MAX_SEGMENT = 100500;

        // Reply values of the protocol (the client's RTTErrorCode).
        internal const int ERROR_ILLEGAL_STATE = -24;
        internal const int ERROR_DS_NOT_EXIST = -25;
        internal const int ERROR_NO_DURABLE_SUBS = -27;

        private TcpListener listener;
        private readonly ArrayList connections = new ArrayList();
        private readonly Hashtable durables = new Hashtable();
        private int connectionCount;
        private int subscriptionCount;
        private volatile bool stopped;

        internal readonly WmqiMessageFactory Factory = WmqiMessageFactory.Instance;

        /// <summary>
        /// The multicast group and data port offered (none while the group is null), and the
        /// number of publications sent there.
        /// </summary>
        public string MulticastGroup;
        public int MulticastPort;
        public int MulticastSent;
        private UdpClient multicastSender;

        /// <summary>
        /// The port listened on (the one chosen when started on port 0).
        /// </summary>
        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// Starts listening on 127.0.0.1:port (0 = a free port) and returns at once; connections
        /// are served on background threads.
        /// </summary>
        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Thread acceptThread = new Thread(new ThreadStart(Accept));
            acceptThread.IsBackground = true;
            acceptThread.Name = "broker accept " + Port;
            acceptThread.Start();
        }

        /// <summary>
        /// Stops listening and drops every connection.
        /// </summary>
        public void Stop()
        {
            stopped = true;
            listener.Stop();
            foreach (BrokerConnection connection in Snapshot())
            {
                connection.Close();
            }
        }

        private void Accept()
        {
            while (!stopped)
            {
                Socket socket;
                try
                {
                    socket = listener.AcceptSocket();
                }
                catch (Exception)
                {
                    return;
                }
                BrokerConnection connection = new BrokerConnection(this, socket, Interlocked.Increment(ref connectionCount));
                lock (this)
                {
                    connections.Add(connection);
                }
                connection.Start();
            }
        }

        private BrokerConnection[] Snapshot()
        {
            lock (this)
            {
                return (BrokerConnection[])connections.ToArray(typeof(BrokerConnection));
            }
        }

        internal void Closed(BrokerConnection connection)
        {
            lock (this)
            {
                connections.Remove(connection);
                foreach (Subscription subscription in connection.Subscriptions)
                {
                    if (subscription.Durable != null) subscription.Durable.Active = null;
                }
                connection.Subscriptions.Clear();
            }
        }

        /// <summary>
        /// Forwards the publication to every other connection with a matching subscription, and
        /// keeps a copy for every matching durable subscription without a subscriber.
        /// </summary>
        internal void Publish(byte[] segment, string topic)
        {
            ArrayList targets = new ArrayList();
            bool multicast = false;
            lock (this)
            {
                foreach (BrokerConnection connection in connections)
                {
                    if (connection.Delivering && connection.Matches(topic, false)) targets.Add(connection);
                    multicast |= connection.Delivering && connection.Matches(topic, true);
                }
                foreach (DurableSubscription durable in durables.Values)
                {
                    if (durable.Active == null && TopicHandler.TopicMatch(durable.Pattern, topic, '/'))
                    {
                        durable.Stored.Add(segment);
                    }
                }
            }
            foreach (BrokerConnection connection in targets)
            {
                connection.Write(segment);
            }
            if (multicast) SendMulticast(topic, segment);
        }

        /// <summary>
        /// Sends a publication once to the group from 127.0.0.1, in the framing of the multicast
        /// receiver library: <c>[u16 tag length][tag: the topic][i64 stream id: 1][segment]</c>.
        /// </summary>
        private void SendMulticast(string topic, byte[] segment)
        {
            byte[] tag = System.Text.Encoding.UTF8.GetBytes(topic);
            byte[] datagram = new byte[2 + tag.Length + 8 + segment.Length];
            ArrayUtil.WriteUShort(datagram, 0, (ushort)tag.Length);
            tag.CopyTo(datagram, 2);
            ArrayUtil.WriteLong(datagram, 2 + tag.Length, 1);
            segment.CopyTo(datagram, 2 + tag.Length + 8);
            lock (this)
            {
                if (multicastSender == null)
                {
                    multicastSender = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
                    multicastSender.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.Loopback.GetAddressBytes());
                }
                MulticastSent++;
                multicastSender.Send(datagram, datagram.Length, MulticastGroup, MulticastPort);
            }
        }

        /// <summary>
        /// Adds a subscription and returns its id, or an error value. A durable one takes over the
        /// subscription of its name (created if new, its topic replaced if changed) unless that has
        /// a subscriber already; stored publications are handed back in `replay`.
        /// </summary>
        internal int Subscribe(BrokerConnection connection, string topic, string durableName, out ArrayList replay)
        {
            replay = null;
            lock (this)
            {
                Subscription subscription = new Subscription(++subscriptionCount, topic);
                if (durableName != null)
                {
                    DurableSubscription durable = (DurableSubscription)durables[durableName];
                    if (durable != null && durable.Active != null) return ERROR_ILLEGAL_STATE;
                    if (durable == null || durable.Topic != topic)
                    {
                        durable = new DurableSubscription(durableName, topic);
                        durables[durableName] = durable;
                    }
                    durable.Active = subscription;
                    subscription.Durable = durable;
                    replay = durable.Stored;
                    durable.Stored = new ArrayList();
                }
                connection.Subscriptions.Add(subscription);
                return subscription.Id;
            }
        }

        /// <summary>
        /// Ends a subscription of the connection; a durable one stays, without a subscriber.
        /// </summary>
        internal int Unsubscribe(BrokerConnection connection, int id)
        {
            lock (this)
            {
                foreach (Subscription subscription in connection.Subscriptions)
                {
                    if (subscription.Id == id)
                    {
                        connection.Subscriptions.Remove(subscription);
                        if (subscription.Durable != null) subscription.Durable.Active = null;
                        return 0;
                    }
                }
                return ERROR_ILLEGAL_STATE;
            }
        }

        /// <summary>
        /// Deactivates the connection's subscriber of the durable subscription of that name.
        /// </summary>
        internal int Deactivate(BrokerConnection connection, string durableName)
        {
            lock (this)
            {
                DurableSubscription durable = (DurableSubscription)durables[durableName];
                if (durable == null) return ERROR_DS_NOT_EXIST;
                if (durable.Active == null || !connection.Subscriptions.Contains(durable.Active)) return ERROR_ILLEGAL_STATE;
                connection.Subscriptions.Remove(durable.Active);
                durable.Active = null;
                return 0;
            }
        }

        /// <summary>
        /// Removes the durable subscription of that name and what it kept, unless it has a
        /// subscriber.
        /// </summary>
        internal int DeleteDurable(string durableName)
        {
            lock (this)
            {
                DurableSubscription durable = (DurableSubscription)durables[durableName];
                if (durable == null) return ERROR_NO_DURABLE_SUBS;
                if (durable.Active != null) return ERROR_ILLEGAL_STATE;
                durables.Remove(durableName);
                return 0;
            }
        }
    }

    internal class Subscription
    {
        internal readonly int Id;
        internal readonly object[][] Pattern;
        internal DurableSubscription Durable;
        internal bool Multicast;

        internal Subscription(int id, string topic)
        {
            Id = id;
            Pattern = TopicHandler.ParsePattern(topic, '+', '#');
        }
    }

    internal class DurableSubscription
    {
        internal readonly string Name;
        internal readonly string Topic;
        internal readonly object[][] Pattern;
        internal Subscription Active;
        internal ArrayList Stored = new ArrayList();

        internal DurableSubscription(string name, string topic)
        {
            Name = name;
            Topic = topic;
            Pattern = TopicHandler.ParsePattern(topic, '+', '#');
        }
    }
}
