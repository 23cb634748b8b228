// Stand-in for the real-time (RTT) broker: one client connection, read on its own thread.
using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Threading;

using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.MFP;
using IBM.XMS.Formats.MFP.WMQI;
using IBM.XMS.Util;
using IBM.XMS.WMQI;

namespace RttBroker
{
    /// <summary>
    /// Every segment is <c>CA B1 | int length of the rest | message</c>; the first is the Connect
    /// token, every later one a broker message. Replies are written under a lock, as publications
    /// from other connections are written from their threads.
    /// </summary>
    internal class BrokerConnection
    {
        private readonly Broker broker;
        private readonly Socket socket;
        private readonly NetworkStream stream;
        private readonly int id;
        private readonly object writeLock = new object();

        internal readonly ArrayList Subscriptions = new ArrayList();

        /// <summary>
        /// Publications are forwarded only between start of delivery and disconnect.
        /// </summary>
        internal volatile bool Delivering;

        internal BrokerConnection(Broker broker, Socket socket, int id)
        {
            this.broker = broker;
            this.socket = socket;
            this.stream = new NetworkStream(socket, true);
            this.id = id;
        }

        internal void Start()
        {
            Thread reader = new Thread(new ThreadStart(Run));
            reader.IsBackground = true;
            reader.Name = "broker connection " + id;
            reader.Start();
        }

        internal void Close()
        {
            Delivering = false;
            stream.Close();
        }

        /// <summary>
        /// Whether a subscription with this multicast setting matches. Called under the broker's lock.
        /// </summary>
        internal bool Matches(string topic, bool multicast)
        {
            foreach (Subscription subscription in Subscriptions)
            {
                if (subscription.Multicast == multicast && TopicHandler.TopicMatch(subscription.Pattern, topic, '/')) return true;
            }
            return false;
        }

        internal void Write(byte[] segment)
        {
            try
            {
                lock (writeLock)
                {
                    stream.Write(segment, 0, segment.Length);
                }
            }
            catch (Exception)
            {
                // The reader thread sees the broken link and ends the connection.
            }
        }

        private void Reply(IWmqiMessage message)
        {
            foreach (byte[] part in message.Encode(null))
            {
                Write(part);
            }
        }

        private void Run()
        {
            try
            {
                Connect(ReadSegment());
                while (true)
                {
                    byte[] segment = ReadSegment();
                    Handle(segment, (IWmqiMessage)broker.Factory.CreateInboundWmqiMessage(segment, 0, segment.Length));
                }
            }
            catch (Exception)
            {
                // End of stream, a broken link or a segment that is not the protocol's.
            }
            finally
            {
                Delivering = false;
                broker.Closed(this);
                stream.Close();
            }
        }

        /// <summary>
        /// Answers the Connect token with the same version and then grants the connection.
        /// </summary>
        private void Connect(byte[] token)
        {
            if (token.Length < 14 || ArrayUtil.ReadInt(token, 6) != Broker.CONNECT_TOKEN)
            {
                throw new IOException("no Connect token");
            }
            byte[] update = new byte[18];
            ArrayUtil.WriteUShort(update, 0, Broker.SEGMENT_MAGIC);
            ArrayUtil.WriteInt(update, 2, 12);
            ArrayUtil.WriteInt(update, 6, Broker.CONNECTION_UPDATE_TOKEN);
            ArrayUtil.WriteInt(update, 10, ArrayUtil.ReadInt(token, 10));
            ArrayUtil.WriteInt(update, 14, 0);
            Write(update);

            IWmqiConnGrantMessage grant = broker.Factory.CreateConnGrantMessage();
            grant.Server = 1;
            grant.Connection = id;
            grant.Client = id;
            Reply(grant);
        }

        private void Handle(byte[] segment, IWmqiMessage message)
        {
            if (message is IWmqiNormalMessage)
            {
                broker.Publish(segment, message.Discriminator);
            }
            else if (message is IWmqiStartDeliveryRequest)
            {
                Delivering = true;
                IWmqiStartDeliveryReply reply = broker.Factory.CreateStartDeliveryReply();
                reply.Track = ((IWmqiControlMessage)message).Track;
                Reply(reply);
            }
            else if (message is IWmqiFeatureExchangeMessage && ((IWmqiFeatureExchangeMessage)message).Query)
            {
                // Multicast, the only feature, is offered with the data port and the interface the
                // publications come from; otherwise the answer's table is empty.
                IWmqiFeatureExchangeMessage reply = broker.Factory.CreateFeatureExchangeMessage();
                reply.Query = false;
                if (broker.MulticastGroup != null)
                {
                    reply.Features.AddRow("MULTICAST", "MULTICAST_DATA_PORT", "" + broker.MulticastPort);
                    reply.Features.AddRow("MULTICAST", "MULTICAST_MULTICAST_INTERFACE", "127.0.0.1");
                }
                Reply(reply);
            }
            else if (message is IWmqiSubscribeRequest)
            {
                Subscribe((IWmqiSubscribeRequest)message);
            }
            else if (message is IWmqiUnsubscribeRequest)
            {
                IWmqiUnsubscribeRequest request = (IWmqiUnsubscribeRequest)message;
                IWmqiUnsubscribeReply reply = broker.Factory.CreateUnsubscribeReply();
                reply.Track = request.Track;
                reply.URStatus = request.DurableSubName != null
                    ? broker.DeleteDurable(request.DurableSubName)
                    : broker.Unsubscribe(this, request.Id);
                Reply(reply);
            }
            else if (message is IWmqiDeactivateRequest)
            {
                IWmqiDeactivateRequest request = (IWmqiDeactivateRequest)message;
                IWmqiDeactivateReply reply = broker.Factory.CreateDeactivateReply();
                reply.Track = request.Track;
                reply.Status = broker.Deactivate(this, request.Id);
                Reply(reply);
            }
            else if (message is IWmqiDisconnectRequest)
            {
                // The client closes the link once it has the reply.
                Delivering = false;
                IWmqiDisconnectReply reply = broker.Factory.CreateDisconnectReply();
                reply.Track = ((IWmqiControlMessage)message).Track;
                Reply(reply);
            }
            else if (message is IWmqiPingRequest)
            {
                Reply(broker.Factory.CreatePingReply());
            }
            else if (!(message is IWmqiPingReply))
            {
                IWmqiNotUnderstoodMessage reply = broker.Factory.CreateNotUnderstoodMessage();
                reply.Version = 0x00010002;
                Reply(reply);
            }
        }

        /// <summary>
        /// The reply carries the subscription id; a durable one also its reconnect id (its name)
        /// and its catch-up: what was kept for it follows, each sent to the subscription (its tid),
        /// then the end of catch-up. The tmins table names, for each publisher end of a kept
        /// persistent publication, the timestamp of the last one kept; the client holds back that
        /// end's untargeted persistent publications from the subscription until the end of catch-up
        /// lists it. No start times are sent: the client then counts nothing of those ends as
        /// delivered. Multicast, when asked for and offered, is granted with one topic row naming the
        /// group. Publications from other connections wait until all this is written, so none
        /// overtakes it.
        /// </summary>
        private void Subscribe(IWmqiSubscribeRequest request)
        {
            // Subscription mode 4 is durable.
            string durableName = request.SubscriptionMode == 4 ? request.DurableSubName : null;
            lock (writeLock)
            {
                ArrayList replay;
                int result = broker.Subscribe(this, request.Subject, durableName, out replay);

                IWmqiSubscribeReply reply = broker.Factory.CreateSubscribeReply();
                reply.Track = request.Track;
                reply.Id = result;
                if (broker.MulticastGroup != null && request.MulticastEnabled && result > 0)
                {
                    reply.MulticastEnabled = true;
                    reply.TopicsTable = null;
                    reply.TopicsTable.AddRow(request.Subject, null, broker.MulticastGroup, true, request.ReliableMulticast, (byte)1, new byte[0], 0L);
                    lock (broker) foreach (Subscription s in Subscriptions) s.Multicast |= s.Id == result;
                }
                ArrayList kept = new ArrayList();
                Hashtable tmins = new Hashtable();
                if (durableName != null && result > 0)
                {
                    reply.ReconnId = durableName;
                    reply.TminsTable = null;
                    reply.StartTimeTable = null;
                    foreach (byte[] segment in replay)
                    {
                        IWmqiNormalMessage publication =
                            (IWmqiNormalMessage)broker.Factory.CreateInboundWmqiMessage(segment, 0, segment.Length);
                        publication.Tid = result;
                        if (publication.Persistent) tmins[publication.PubendId] = publication.Timestamp;
                        kept.Add(publication);
                    }
                    foreach (DictionaryEntry tmin in tmins)
                    {
                        reply.TminsTable.AddRow(tmin.Key, tmin.Value);
                    }
                }
                Reply(reply);

                if (replay != null)
                {
                    foreach (IWmqiNormalMessage publication in kept)
                    {
                        Reply(publication);
                    }
                    IWmqiEndOfCatchupMessage end = broker.Factory.CreateEndOfCatchupMessage();
                    end.Id = result;
                    end.PubEndsTable = ArrayList.Repeat(JMFList_Fields.MISSING, tmins.Count);
                    int row = 0;
                    foreach (long pubend in tmins.Keys)
                    {
                        // Each row is one column: the publisher end.
                        ((JMFMessageData)end.PubEndsTable[row++]).SetValue(0, pubend);
                    }
                    Reply(end);
                }
            }
        }

        private byte[] ReadSegment()
        {
            byte[] header = new byte[6];
            ReadFully(header, 0, 6);
            int length = ArrayUtil.ReadInt(header, 2);
            if (ArrayUtil.ReadUShort(header, 0) != Broker.SEGMENT_MAGIC || length < 0 || length > Broker.MAX_SEGMENT)
            {
                throw new IOException("not a segment");
            }
            byte[] segment = new byte[6 + length];
            Array.Copy(header, segment, 6);
            ReadFully(segment, 6, length);
            return segment;
        }

        private void ReadFully(byte[] buffer, int offset, int length)
        {
            while (length > 0)
            {
                int n = stream.Read(buffer, offset, length);
                if (n <= 0) throw new EndOfStreamException();
                offset += n;
                length -= n;
            }
        }
    }
}
