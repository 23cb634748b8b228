// Stand-in for the outside reliable-multicast receiver library (com_ibm_rmm_receiver): the receiver.
// It does the receiving for real, over plain UDP multicast without repair of lost packets.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace com_ibm_rmm_receiver
{
    /// <summary>
    /// One UDP socket on the data port (DataPort), joined to multicast groups on the interface
    /// named by MulticastInterface (any interface if unset, so loopback works too). Each datagram
    /// carries one message of a stream, big-endian:
    /// <code>[u16 tag length][tag, UTF-8][i64 stream id][message]</code>
    /// A stream is one (tag, stream id, source address, source port). A topic receiver gets the
    /// messages whose tag is its topic; a stream-set receiver asks its selector once per new stream
    /// and gets the messages of the streams accepted. The socket opens with the first join and a
    /// background thread reads it until stop().
    /// </summary>
    public class RMReceiver
    {
        private const string MODULE = "RMReceiver";

        private readonly int dataPort;
        private readonly IPAddress multicastInterface;
        private readonly LogEventListener log;
        private readonly ArrayList streamSets = new ArrayList();
        private readonly ArrayList topics = new ArrayList();
        private Socket socket;
        private bool stopped;

        public static RMReceiver getInstance(NameValueCollection props, LogEventListener log)
        {
            return new RMReceiver(props, log);
        }

        private RMReceiver(NameValueCollection props, LogEventListener log)
        {
            this.log = log;
            string port = props["DataPort"];
            dataPort = port == null ? 0 : Int32.Parse(port);
            IPAddress address;
            multicastInterface = IPAddress.TryParse("" + props["MulticastInterface"], out address) ? address : IPAddress.Any;
            Debug("created", "" + dataPort, "" + multicastInterface);
        }

        public StreamSetR createStreamSetReceiver(StreamSelector selector, bool reliable)
        {
            StreamSetR streamSet = new StreamSetR(this, selector);
            lock (streamSets)
            {
                streamSets.Add(streamSet);
            }
            return streamSet;
        }

        public TopicR createTopicReceiver(string streamId, bool reliable)
        {
            TopicR topic = new TopicR(this, streamId);
            lock (topics)
            {
                topics.Add(topic);
            }
            return topic;
        }

        /// <summary>
        /// False if the group cannot be joined (the reason goes to the log listener).
        /// </summary>
        public bool joinMulticastGroup(string groupAddress)
        {
            try
            {
                lock (this)
                {
                    if (stopped) return false;
                    if (socket == null) Open();
                    socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership,
                        new MulticastOption(IPAddress.Parse(groupAddress), multicastInterface));
                }
                Debug("joined", groupAddress);
                return true;
            }
            catch (Exception e)
            {
                log.onLogEvent(1, new string[] { "join", groupAddress, e.Message }, e, MODULE);
                return false;
            }
        }

        public void leaveMulticastGroup(string groupAddress)
        {
            try
            {
                lock (this)
                {
                    if (socket == null) return;
                    socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DropMembership,
                        new MulticastOption(IPAddress.Parse(groupAddress), multicastInterface));
                }
                Debug("left", groupAddress);
            }
            catch (Exception e)
            {
                log.onLogEvent(2, new string[] { "leave", groupAddress, e.Message }, e, MODULE);
            }
        }

        /// <summary>
        /// Closes the socket; receivers still open are told their streams ended.
        /// </summary>
        public void stop()
        {
            lock (this)
            {
                if (stopped) return;
                stopped = true;
                if (socket != null) socket.Close();
            }
            Debug("stopped");
            Event end = new Event(Event.END_OF_STREAM, "receiver stopped", null, 0, 0, null);
            foreach (StreamSetR streamSet in Snapshot(streamSets)) streamSet.OnEvent(end);
            foreach (TopicR topic in Snapshot(topics)) topic.OnEvent(end);
        }

        internal void Remove(object receiver)
        {
            lock (streamSets) streamSets.Remove(receiver);
            lock (topics) topics.Remove(receiver);
        }

        private void Open()
        {
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            socket.Bind(new IPEndPoint(IPAddress.Any, dataPort));
            Thread thread = new Thread(new ThreadStart(Run));
            thread.IsBackground = true;
            thread.Name = "RMReceiver:" + dataPort;
            thread.Start();
        }

        private void Run()
        {
            Socket s = socket;
            byte[] buffer = new byte[65536];
            while (true)
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int length;
                try
                {
                    length = s.ReceiveFrom(buffer, ref from);
                }
                catch (Exception e)
                {
                    if (!stopped) log.onLogEvent(3, new string[] { "receive", e.Message }, e, MODULE);
                    return;
                }
                Deliver(buffer, length, (IPEndPoint)from);
            }
        }

        private void Deliver(byte[] datagram, int length, IPEndPoint source)
        {
            int tagLength = length < 2 ? -1 : (datagram[0] << 8) | datagram[1];
            if (tagLength < 0 || 2 + tagLength + 8 > length)
            {
                Debug("datagram dropped", "" + length, "" + source);
                return;
            }
            byte[] tag = new byte[tagLength];
            Array.Copy(datagram, 2, tag, 0, tagLength);
            long streamId = 0;
            for (int i = 0; i < 8; i++) streamId = (streamId << 8) | datagram[2 + tagLength + i];
            byte[] message = new byte[length - 2 - tagLength - 8];
            Array.Copy(datagram, 2 + tagLength + 8, message, 0, message.Length);

            string topic = Encoding.UTF8.GetString(tag);
            foreach (TopicR receiver in Snapshot(topics)) receiver.Deliver(topic, message);
            foreach (StreamSetR receiver in Snapshot(streamSets)) receiver.Deliver(tag, streamId, source, message);
        }

        private static object[] Snapshot(ArrayList list)
        {
            lock (list)
            {
                return list.ToArray();
            }
        }

        private void Debug(params string[] parms)
        {
            log.onDebugEvent(0, parms, this, MODULE);
        }
    }

    /// <summary>
    /// Receives the streams its selector accepts.
    /// </summary>
    public class StreamSetR
    {
        private readonly RMReceiver receiver;
        private readonly StreamSelector selector;
        private readonly Hashtable accepted = new Hashtable();
        private MessageListener listener;
        private bool closed;

        internal StreamSetR(RMReceiver receiver, StreamSelector selector)
        {
            this.receiver = receiver;
            this.selector = selector;
        }

        public void setMessageListener(MessageListener l)
        {
            listener = l;
        }

        public void close()
        {
            closed = true;
            receiver.Remove(this);
        }

        internal void Deliver(byte[] tag, long streamId, IPEndPoint source, byte[] message)
        {
            if (closed) return;
            string stream = Convert.ToBase64String(tag) + "|" + streamId + "|" + source;
            object accept = accepted[stream];
            if (accept == null)
            {
                accept = selector.acceptStream(tag, tag.Length, streamId, source.Address, source.Port);
                accepted[stream] = accept;
            }
            MessageListener l = listener;
            if ((bool)accept && l != null) l.onMessage(message);
        }

        internal void OnEvent(Event e)
        {
            MessageListener l = listener;
            if (!closed && l != null) l.onEvent(e);
        }
    }

    /// <summary>
    /// Receives the messages whose stream tag is its topic.
    /// </summary>
    public class TopicR
    {
        private readonly RMReceiver receiver;
        private readonly string topic;
        private MessageListener listener;
        private bool closed;

        internal TopicR(RMReceiver receiver, string topic)
        {
            this.receiver = receiver;
            this.topic = topic;
        }

        public void setMessageListener(MessageListener l)
        {
            listener = l;
        }

        public void close()
        {
            closed = true;
            receiver.Remove(this);
        }

        internal void Deliver(string tag, byte[] message)
        {
            MessageListener l = listener;
            if (!closed && l != null && tag == topic) l.onMessage(message);
        }

        internal void OnEvent(Event e)
        {
            MessageListener l = listener;
            if (!closed && l != null) l.onEvent(e);
        }
    }
}
