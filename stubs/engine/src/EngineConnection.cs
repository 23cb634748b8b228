// Stand-in for the messaging engine (a server that can't be had): the engine's end of one
// conversation, which is one client connection (IBM.XMS.SIB ConnectionProxy). It answers every flow the
// client's proxies send on it (JFAP handshake, schema exchange, TRM bootstrap or attach with the
// ConnectionInfo push before the reply, sessions, producers, consumers, sends, receives, async
// batches, browsing, local transactions, temporary destinations, durable subscriptions, close).
// Payload layouts are those the client's proxies write and read (IBM.XMS.SIB Comms/Client/*.cs).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using IBM.XMS.Core;
using IBM.XMS.Formats.MFP;
using IBM.XMS.Formats.MFP.SIB;
using IBM.XMS.Formats.MFP.SIB.TRM;
using IBM.XMS.SIB.Comms;
using IBM.XMS.SIB.JFAP;
using IBM.XMS.SIB.Trm;
using IBM.XMS.Util;

namespace IBM.XMS.SIB.Engine
{
    /// <summary>
    /// Answers every flow of one client conversation from messages kept in the in-memory lists of
    /// its queues and subscriptions, under the engine's Sync lock, and hands each reply to a
    /// sending thread of its own. A real messaging engine keeps recoverable messages in its message
    /// store, so they outlast a restart of the engine; this stub keeps them only in those lists.
    /// </summary>
    internal sealed class EngineConnection : IConversationReceiveListener
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(EngineConnection),
                                                                "XmsSibEngine",
                                                                "IBM.XMS.NLS.CWSICMessages");

        /// <summary>Return code of a TRM reply that refuses the client (0 is Ok, 1 Redirect).</summary>
        private const int TRM_RETURN_CODE_FAILED = 2;

        /// <summary>The engine holds messages in memory and sets no smaller limit.</summary>
        private const long MAX_MESSAGE_SIZE = int.MaxValue;

        private const short CF_READAHEAD = CommsConstants.CF_READAHEAD;
        private const short CF_NO_LOCAL = CommsConstants.CF_NO_LOCAL;
        private const short CF_MULTICAST = CommsConstants.CF_MULTICAST;
        private const short CF_RELIABLE_MULTICAST = CommsConstants.CF_RELIABLE_MULTICAST;

        private readonly MessagingEngine engine_;
        private readonly EngineLink link_;
        private readonly IConversation conversation_;

        private bool attached_;
        private bool closed_;
        private short connectionObjectId_;
        private short nextId_ = 1;
        private readonly Dictionary<short, EngineSession> sessions_ = new Dictionary<short, EngineSession>();
        private readonly HashSet<short> orderContexts_ = new HashSet<short>();
        private readonly Dictionary<int, LocalTransaction> transactions_ = new Dictionary<int, LocalTransaction>();
        private readonly List<object> temporaries_ = new List<object>();
        private readonly BlockingCollection<Action> outgoing_ = new BlockingCollection<Action>();

        public EngineConnection(MessagingEngine engine, EngineLink link, IConversation conversation)
        {
            engine_ = engine;
            link_ = link;
            conversation_ = conversation;
            Thread sender = new Thread(delegate() { foreach (Action send in outgoing_.GetConsumingEnumerable()) send(); });
            sender.IsBackground = true;
            sender.Start();
        }

        public bool Closed
        {
            get { return closed_; }
        }

        // --------------------------------------------------------------------------------------
        // IConversationReceiveListener
        // --------------------------------------------------------------------------------------

        public IByteBuffer OnBadEyeCatcherReceived()
        {
            return null;
        }

        public void OnNewData(IByteBuffer data, JFAPSegmentType segmentType, ushort requestNumber,
                              IoPriority priority, IConversation conversation, bool pooledBufferHint,
                              bool partOfExchange, object state)
        {
            if (tc.DebugEnabled) Tr.Debug(tc, "OnNewData(): " + segmentType + " request " + requestNumber + " exchange " + partOfExchange);
            lock (engine_.Sync)
            {
                try
                {
                    Dispatch(data, segmentType, requestNumber, priority, partOfExchange);
                }
                catch (EngineException e)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "OnNewData(): " + segmentType + " failed: " + e.Message);
                    if (partOfExchange)
                    {
                        Send(JFAPSegmentType.Exception, requestNumber, priority,
                             Wire.ExceptionPayload(e.CompletionCode, e.Message));
                    }
                }
                catch (Exception e)
                {
                    FFDCFilter.ProcessException(e, "IBM.XMS.SIB.Engine.EngineConnection.OnNewData", "XMS_ENGINE_1", this);
                    if (partOfExchange)
                    {
                        Send(JFAPSegmentType.Exception, requestNumber, priority,
                             Wire.ExceptionPayload(CommsConstants.SI_ERROR_EXCEPTION, e.ToString()));
                    }
                }
            }
        }

        /// <summary>
        /// The link broke: everything the connections on it held is let go (the link tells each
        /// conversation in turn, but one is enough to know that all of them are gone).
        /// </summary>
        public void OnError(SIConnectionLostException exception, JFAPSegmentType segmentType, ushort requestNumber,
                            IoPriority priority, IConversation conversation, object state)
        {
            if (tc.DebugEnabled) Tr.Debug(tc, "OnError(): " + exception);
            lock (engine_.Sync)
            {
                foreach (EngineConnection connection in link_.Connections.ToArray())
                {
                    connection.CloseAll();
                }
            }
        }

        // --------------------------------------------------------------------------------------
        // Sending
        // --------------------------------------------------------------------------------------

        /// <summary>
        /// Queues a segment for the client; false if the connection is closed, in which case nothing
        /// is queued. The connection's own thread sends the queued segments in order until the
        /// connection closes: a socket send completes on a pool thread, so the thread JFAP hands a
        /// segment to never waits for one. A send that fails closes the connection.
        /// </summary>
        internal bool Send(JFAPSegmentType segmentType, ushort requestNumber, IoPriority priority,
                           params IByteBuffer[] data)
        {
            if (closed_)
            {
                return false;
            }
            if (data.Length == 0)
            {
                data = new IByteBuffer[] { ByteBufferFactory.Instance.Make(new byte[0]) };
            }
            outgoing_.Add(delegate
            {
                try
                {
                    conversation_.Send(data, segmentType, requestNumber, priority, false, null, null, null);
                }
                catch (Exception e)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "Send(): " + segmentType + " not sent: " + e.Message);
                    lock (engine_.Sync)
                    {
                        CloseAll();
                    }
                }
            });
            return true;
        }

        private void Reply(JFAPSegmentType segmentType, ushort requestNumber, IoPriority priority,
                           bool partOfExchange, params IByteBuffer[] data)
        {
            if (partOfExchange)
            {
                Send(segmentType, requestNumber, priority, data);
            }
        }

        /// <summary>The encoded form of a stored message, with its current redelivery count.</summary>
        internal byte[] Encode(StoredMessage m)
        {
            m.Message.RedeliveredCount = m.Redelivered;
            link_.SchemaConnection = this;
            IList parts = m.Message.Encode(link_);
            int length = 0;
            foreach (byte[] part in parts)
            {
                length += part.Length;
            }
            byte[] bytes = new byte[length];
            int offset = 0;
            foreach (byte[] part in parts)
            {
                Array.Copy(part, 0, bytes, offset, part.Length);
                offset += part.Length;
            }
            return bytes;
        }

        private static byte[] Remaining(IByteBuffer data)
        {
            return Wire.ReadBytes(data, data.NumberRemaining);
        }

        // --------------------------------------------------------------------------------------
        // Dispatching on segment type
        // --------------------------------------------------------------------------------------

        private void Dispatch(IByteBuffer data, JFAPSegmentType segmentType, ushort reqNo,
                              IoPriority priority, bool exchange)
        {
            switch (segmentType)
            {
                case JFAPSegmentType.Handshake:
                    Handshake(data, reqNo, priority);
                    return;
                case JFAPSegmentType.MessageFormatInformation:
                    SchemaHandshake(data, reqNo, priority);
                    return;
                case JFAPSegmentType.SchemaClassification:
                    CompHandshake.CompData(link_, link_.MajorVersion, Remaining(data));
                    return;
                case JFAPSegmentType.RequestSchemaFormat:
                    Send(JFAPSegmentType.RequestSchemaReply, reqNo, priority,
                         ByteBufferFactory.Instance.Make(CompHandshake.CompRequest(link_, link_.MajorVersion, reqNo, Remaining(data))));
                    return;
                case JFAPSegmentType.TopologyInformation:
                    Topology(data, reqNo, priority);
                    return;
            }

            if (!attached_ || closed_)
            {
                throw new EngineException(CommsConstants.SI_CONNECTION_UNAVAILABLE_EXCEPTION,
                                          "The connection is not attached to messaging engine " + engine_.MEName);
            }
            data.ReadShort(); // connection object id: one per conversation, so the conversation says it

            switch (segmentType)
            {
                case JFAPSegmentType.GetUniqueIdRequest:
                    Send(JFAPSegmentType.GetUniqueIdReply, reqNo, priority, UniqueIdPayload(engine_.NewUniqueId()));
                    break;
                case JFAPSegmentType.CreateOrderContext:
                    CreateOrderContext(reqNo, priority);
                    break;
                case JFAPSegmentType.CloseOrderContext:
                    orderContexts_.Remove(data.ReadShort());
                    Reply(JFAPSegmentType.CloseOrderContextReply, reqNo, priority, exchange);
                    break;
                case JFAPSegmentType.CreateActivitySessionRequest:
                    Transaction(data.ReadInt());
                    break;
                case JFAPSegmentType.CommitTransaction:
                    EndTransaction(data.ReadInt(), true);
                    Reply(JFAPSegmentType.CommitTransactionReply, reqNo, priority, exchange);
                    break;
                case JFAPSegmentType.RollbackTransaction:
                    EndTransaction(data.ReadInt(), false);
                    Reply(JFAPSegmentType.RollbackTransactionReply, reqNo, priority, exchange);
                    break;
                case JFAPSegmentType.CreateTempDestinationRequest:
                    CreateTemporaryDestination(data, reqNo, priority);
                    break;
                case JFAPSegmentType.DeleteTempDestinationRequest:
                    DeleteTemporaryDestination(data);
                    Reply(JFAPSegmentType.DeleteTempDestinationResponse, reqNo, priority, exchange);
                    break;
                case JFAPSegmentType.CreateProducerSessionRequest:
                    CreateProducer(data, reqNo, priority);
                    break;
                case JFAPSegmentType.CloseProducerSess:
                    {
                        short id = data.ReadShort();
                        Session<ProducerSession>(id);
                        sessions_.Remove(id);
                        Reply(JFAPSegmentType.CloseProducerSessReply, reqNo, priority, exchange);
                        break;
                    }
                case JFAPSegmentType.SendSessMsg:
                case JFAPSegmentType.SendSessMsgNoReply:
                    SessionSend(data);
                    Reply(JFAPSegmentType.SendSessMsgReply, reqNo, priority, exchange);
                    break;
                case JFAPSegmentType.Send:
                case JFAPSegmentType.ExchangeConnMessageRequest:
                    ConnectionSend(data);
                    Reply(JFAPSegmentType.SendConnMessageResponse, reqNo, priority, exchange);
                    break;
                case JFAPSegmentType.CreateConsumerSessionRequest:
                    CreateConsumer(data, reqNo, priority);
                    break;
                case JFAPSegmentType.CreateConsumerForDurableSubscriptionRequest:
                    CreateDurableConsumer(data, reqNo, priority);
                    break;
                case JFAPSegmentType.CreateDurableSubscriptionRequest:
                    CreateDurableSubscription(data);
                    Reply(JFAPSegmentType.CreateDurableSubResponse, reqNo, priority, exchange);
                    break;
                case JFAPSegmentType.DeleteDurableSubscriptionRequest:
                    DeleteDurableSubscription(data);
                    Reply(JFAPSegmentType.DeleteDurableSubResponse, reqNo, priority, exchange);
                    break;
                case JFAPSegmentType.CreateBrowserSessionRequest:
                    CreateBrowser(data, reqNo, priority);
                    break;
                case JFAPSegmentType.StartSessionRequest:
                    StartConsumer(Session<ConsumerSession>(data.ReadShort()));
                    break;
                case JFAPSegmentType.StopSessionRequest:
                    StopConsumer(Session<ConsumerSession>(data.ReadShort()));
                    Reply(JFAPSegmentType.StopSessionReply, reqNo, priority, exchange);
                    break;
                case JFAPSegmentType.ReceiveSessMsg:
                    Receive(data, reqNo, priority);
                    break;
                case JFAPSegmentType.RegisterAsyncConsumerRequest:
                    RegisterAsyncConsumer(data);
                    Reply(JFAPSegmentType.RegisterAsyncConsumerReply, reqNo, priority, exchange);
                    break;
                case JFAPSegmentType.DeregisterAsyncConsumerRequest:
                    {
                        ConsumerSession c = Session<ConsumerSession>(data.ReadShort());
                        c.Async = false;
                        c.BatchRequested = false;
                        Reply(JFAPSegmentType.DeregisterAsyncConsumerReply, reqNo, priority, exchange);
                        break;
                    }
                case JFAPSegmentType.DeleteSetRequest:
                case JFAPSegmentType.DeleteNoReplyRequest:
                    DeleteSet(data);
                    Reply(JFAPSegmentType.DeleteSetReply, reqNo, priority, exchange);
                    break;
                case JFAPSegmentType.UnlockSetRequest:
                    UnlockSet(data);
                    Reply(JFAPSegmentType.UnlockSetReply, reqNo, priority, exchange);
                    break;
                case JFAPSegmentType.UnlockAllRequest:
                    UnlockAll(Session<ConsumerSession>(data.ReadShort()));
                    Reply(JFAPSegmentType.UnlockAllReply, reqNo, priority, exchange);
                    break;
                case JFAPSegmentType.FlushSessionRequest:
                    Flush(data.ReadShort(), reqNo, priority);
                    Reply(JFAPSegmentType.FlushSessionReply, reqNo, priority, exchange);
                    break;
                case JFAPSegmentType.ResetBrowseRequest:
                    Session<BrowserSession>(data.ReadShort()).Seen.Clear();
                    Reply(JFAPSegmentType.ResetBrowseReply, reqNo, priority, exchange);
                    break;
                case JFAPSegmentType.CloseConsumerSessRequest:
                    CloseSession(data.ReadShort());
                    Reply(JFAPSegmentType.CloseConsumerSessReply, reqNo, priority, exchange);
                    break;
                case JFAPSegmentType.RequestMessageFlowRequest:
                    // Read-ahead flow control: the engine sends browse messages only when asked.
                    break;
                case JFAPSegmentType.CloseConnectionRequest:
                    // Queued before the close, which ends the sending thread once it has sent it.
                    Reply(JFAPSegmentType.CloseConnectionReply, reqNo, priority, exchange);
                    CloseAll();
                    break;
                default:
                    throw new EngineException(CommsConstants.SI_NOT_SUPPORTED_EXCEPTION,
                                              "Messaging engine " + engine_.MEName + " does not support " + segmentType);
            }
        }

        private T Session<T>(short id) where T : EngineSession
        {
            EngineSession s;
            if (!sessions_.TryGetValue(id, out s) || !(s is T))
            {
                throw new EngineException(CommsConstants.SI_SESSION_UNAVAILABLE_EXCEPTION,
                                          "No " + typeof(T).Name + " with id " + id);
            }
            return (T)s;
        }

        private short NextId()
        {
            while (sessions_.ContainsKey(nextId_) || orderContexts_.Contains(nextId_) || nextId_ <= 0)
            {
                nextId_ = (short)(nextId_ <= 0 ? 1 : nextId_ + 1);
            }
            return nextId_++;
        }

        private static ICompHandshake CompHandshake
        {
            get { return (ICompHandshake)CompHandshakeFactory.GetInstance(ConnectionType.SIB); }
        }

        // --------------------------------------------------------------------------------------
        // Connection set-up
        // --------------------------------------------------------------------------------------

        /// <summary>
        /// The JFAP handshake (JFAPCommunicator.InitiateCommsHandshaking): the client's fields are
        /// read, and the reply gives the engine's, with the client's type byte first.
        /// </summary>
        private void Handshake(IByteBuffer data, ushort reqNo, IoPriority priority)
        {
            byte type = data.Read();
            if (type != CommsConstants.HANDSHAKE_CLIENT)
            {
                throw new EngineException(CommsConstants.SI_CONNECTION_LOST_EXCEPTION,
                                          "Handshake type " + type + " is not a client handshake");
            }
            short capabilities = 0;
            while (data.Remaining)
            {
                short id = data.ReadShort();
                short length = data.ReadShort();
                if (id == (short)HandshakeProperties.ProductVersion && length == 2)
                {
                    link_.MajorVersion = data.Read();
                    data.Read();
                }
                else if (id == (short)HandshakeProperties.Capabilities && length == 2)
                {
                    capabilities = data.ReadShort();
                }
                else
                {
                    Wire.ReadBytes(data, length);
                }
            }

            IByteBuffer reply = Wire.Make(51);
            reply.Write(CommsConstants.HANDSHAKE_CLIENT);
            reply.WriteShort((short)HandshakeProperties.ProductVersion);
            reply.WriteShort((short)2);
            reply.Write((byte)6);
            reply.Write((byte)0);
            reply.WriteShort((short)HandshakeProperties.FAPLevel);
            reply.WriteShort((short)2);
            reply.WriteShort(VersionDefs.CURRENT_FAP_VERSION);
            reply.WriteShort((short)HandshakeProperties.MaxMessageSize);
            reply.WriteShort((short)8);
            reply.WriteLong(MAX_MESSAGE_SIZE);
            reply.WriteShort((short)HandshakeProperties.MaxTransmissionSize);
            reply.WriteShort((short)4);
            reply.WriteInt(conversation_.MaxTransmissionSize);
            reply.WriteShort((short)HandshakeProperties.HeartbeatInterval);
            reply.WriteShort((short)2);
            reply.WriteShort((short)conversation_.HeartbeatInterval);
            // The engine answers bootstrap requests itself and never redirects, so the
            // non-Java-bootstrap capability is not offered.
            reply.WriteShort((short)HandshakeProperties.Capabilities);
            reply.WriteShort((short)2);
            reply.WriteShort((short)(capabilities & ~CapabilityDefs.CAPABILITIY_REQUIRES_NONJAVA_BOOTSTRAP));
            reply.WriteShort((short)HandshakeProperties.ProductId);
            reply.WriteShort((short)2);
            reply.WriteShort((short)ProductId.DotNet);
            reply.Flip();
            Send(JFAPSegmentType.Handshake, reqNo, priority, reply);
        }

        /// <summary>The schema exchange: IBM.XMS.Formats.MFP's schema manager keeps the client's schema ids and lists the engine's.</summary>
        private void SchemaHandshake(IByteBuffer data, ushort reqNo, IoPriority priority)
        {
            byte[] reply = CompHandshake.CompHandshakeData(link_, link_.MajorVersion, Remaining(data));
            if (reply == null)
            {
                throw new EngineException(CommsConstants.SI_CONNECTION_LOST_EXCEPTION, "The schema list could not be read");
            }
            Send(JFAPSegmentType.MessageFormatInformation, reqNo, priority, ByteBufferFactory.Instance.Make(reply));
        }

        /// <summary>
        /// A TRM bootstrap or attach request. On success the ConnectionInfo push goes out first,
        /// at the reply's priority, so the client has its connection when the reply arrives.
        /// </summary>
        private void Topology(IByteBuffer data, ushort reqNo, IoPriority priority)
        {
            byte[] request = Remaining(data);
            TrmMessageFactory factory = TrmMessageFactory.Instance;
            ITrmFirstContactMessage message = factory.CreateInboundTrmFirstContactMessage(request, 0, request.Length);
            byte[] reply;
            switch (message.MessageType)
            {
                case TrmFirstContactMessageType.ClientBootstrapRequest:
                    {
                        ITrmClientBootstrapRequest bootstrap = message.MakeInboundTrmClientBootstrapRequest();
                        ITrmClientBootstrapReply answer = factory.CreateNewTrmClientBootstrapReply();
                        string failure = CheckBus(bootstrap.BusName);
                        if (failure == null)
                        {
                            Attach(bootstrap.UserId, priority);
                            answer.ReturnCode = (int)TrmReturnCode.Ok;
                            answer.FailureReason = new ArrayList();
                        }
                        else
                        {
                            answer.ReturnCode = TRM_RETURN_CODE_FAILED;
                            answer.FailureReason = new ArrayList(new string[] { failure, bootstrap.BusName, engine_.BusName });
                        }
                        answer.BusName = engine_.BusName;
                        answer.MessageEngineName = engine_.MEName;
                        answer.SubnetName = "";
                        answer.EndPointData = new byte[0];
                        reply = answer.Encode(null);
                        break;
                    }
                case TrmFirstContactMessageType.ClientAttachRequest:
                    {
                        ITrmClientAttachRequest attach = message.MakeInboundTrmClientAttachRequest();
                        ITrmClientAttachReply answer = factory.CreateNewTrmClientAttachReply();
                        string failure = CheckBus(attach.BusName);
                        if (failure == null && attach.MeName != null && attach.MeName.Length > 0 && attach.MeName != engine_.MEName)
                        {
                            failure = "ME_NOT_FOUND_CWSIT0012";
                        }
                        if (failure == null)
                        {
                            Attach(attach.UserId, priority);
                            answer.ReturnCode = (int)TrmReturnCode.Ok;
                            answer.FailureReason = new ArrayList();
                        }
                        else
                        {
                            answer.ReturnCode = TRM_RETURN_CODE_FAILED;
                            answer.FailureReason = new ArrayList(new string[] { failure, attach.BusName, attach.MeName });
                        }
                        reply = answer.Encode(null);
                        break;
                    }
                default:
                    throw new EngineException(CommsConstants.SI_CONNECTION_LOST_EXCEPTION,
                                              "Unexpected TRM message " + message.MessageType);
            }
            Send(JFAPSegmentType.TopologyInformation, reqNo, priority, ByteBufferFactory.Instance.Make(reply));
        }

        private string CheckBus(string busName)
        {
            return busName == engine_.BusName ? null : "BUS_NOT_FOUND_CWSIT0011";
        }

        /// <summary>Makes this conversation a connection and tells the client its ids (ProxyReceiveListener.ProcessConnectionInfo).</summary>
        private void Attach(string userId, IoPriority priority)
        {
            if (!attached_)
            {
                connectionObjectId_ = engine_.Attach(this);
                attached_ = true;
            }
            CommsString meName = new CommsString(engine_.MEName);
            CommsString meUuid = new CommsString(engine_.MEUuid.ToString());
            CommsString user = new CommsString(userId);
            byte[] uniqueId = engine_.NewUniqueId();
            IByteBuffer info = Wire.Make(2 + meName.EncodingLength + 2 + uniqueId.Length
                                         + meUuid.EncodingLength + user.EncodingLength);
            info.WriteShort(connectionObjectId_);
            meName.Encode(info);
            info.WriteShort((short)uniqueId.Length);
            info.Write(uniqueId);
            meUuid.Encode(info);
            user.Encode(info);
            info.Flip();
            Send(JFAPSegmentType.ConnectionInfo, 0, priority, info);
        }

        private static IByteBuffer UniqueIdPayload(byte[] id)
        {
            IByteBuffer buf = Wire.Make(2 + id.Length);
            buf.WriteShort((short)id.Length);
            buf.Write(id);
            buf.Flip();
            return buf;
        }

        private void CreateOrderContext(ushort reqNo, IoPriority priority)
        {
            short id = NextId();
            orderContexts_.Add(id);
            IByteBuffer reply = Wire.Make(2);
            reply.WriteShort(id);
            reply.Flip();
            Send(JFAPSegmentType.CreateOrderContextReply, reqNo, priority, reply);
        }

        // --------------------------------------------------------------------------------------
        // Transactions
        // --------------------------------------------------------------------------------------

        /// <summary>The transaction with the client's id, begun now if the client has not begun it yet.</summary>
        private LocalTransaction Transaction(int id)
        {
            if (id == CommsConstants.NO_TRANSACTION)
            {
                return null;
            }
            LocalTransaction t;
            if (!transactions_.TryGetValue(id, out t))
            {
                t = new LocalTransaction(id);
                transactions_[id] = t;
            }
            return t;
        }

        private void EndTransaction(int id, bool commit)
        {
            LocalTransaction t = Transaction(id);
            transactions_.Remove(id);
            if (commit)
            {
                engine_.Commit(t);
            }
            else
            {
                engine_.Rollback(t);
            }
        }

        // --------------------------------------------------------------------------------------
        // Temporary destinations
        // --------------------------------------------------------------------------------------

        private void CreateTemporaryDestination(IByteBuffer data, ushort reqNo, IoPriority priority)
        {
            short distribution = data.ReadShort();
            string prefix = Wire.ReadString(data);
            object destination = engine_.CreateTemporary(this, distribution, prefix);
            temporaries_.Add(destination);
            string name = destination is QueueDestination
                ? ((QueueDestination)destination).Name : ((TopicSpace)destination).Name;

            CommsString nameString = new CommsString(name);
            CommsString busString = new CommsString(engine_.BusName);
            IByteBuffer reply = Wire.Make(2 + nameString.EncodingLength + busString.EncodingLength);
            reply.WriteShort((short)0);
            nameString.Encode(reply);
            busString.Encode(reply);
            reply.Flip();
            Send(JFAPSegmentType.CreateTempDestinationResponse, reqNo, priority, reply);
        }

        private void DeleteTemporaryDestination(IByteBuffer data)
        {
            DestAddr address = Wire.ReadDestAddr(data);
            QueueDestination queue;
            TopicSpace space;
            engine_.Resolve(address, CommsConstants.NO_DEST_TYPE, out queue, out space);
            object destination = (object)queue ?? space;
            if (!temporaries_.Contains(destination))
            {
                throw new EngineException(CommsConstants.SI_TEMPORARY_DEST_NOT_FOUND_EXCEPTION,
                                          address.Name + " is not a temporary destination of this connection");
            }
            temporaries_.Remove(destination);
            engine_.DeleteTemporary(destination);
        }

        // --------------------------------------------------------------------------------------
        // Producers and sends
        // --------------------------------------------------------------------------------------

        private void CreateProducer(IByteBuffer data, ushort reqNo, IoPriority priority)
        {
            data.ReadShort(); // order context
            short destinationType = data.ReadShort();
            DestAddr address = Wire.ReadDestAddr(data);
            string discriminator = Wire.ReadString(data);
            Wire.ReadString(data); // alternate user
            QueueDestination queue;
            TopicSpace space;
            engine_.Resolve(address, destinationType, out queue, out space);
            short id = NextId();
            sessions_[id] = new ProducerSession(id, this, queue, queue == null ? space : null, discriminator);

            IByteBuffer reply = Wire.Make(2);
            reply.WriteShort(id);
            reply.Flip();
            Send(JFAPSegmentType.CreateProducerSessReply, reqNo, priority, reply);
        }

        private IJsMessage ReadMessage(IByteBuffer data)
        {
            int length = (int)data.ReadLong();
            byte[] bytes = Wire.ReadBytes(data, length);
            return JsMessageFactory.Instance.CreateInboundJsMessage(bytes, 0, length);
        }

        private void SessionSend(IByteBuffer data)
        {
            ProducerSession producer = Session<ProducerSession>(data.ReadShort());
            LocalTransaction transaction = Transaction(data.ReadInt());
            IJsMessage message = ReadMessage(data);
            string discriminator = producer.Discriminator ?? message.Discriminator;
            Put(producer.Queue, producer.Space, discriminator, message, transaction);
        }

        private void ConnectionSend(IByteBuffer data)
        {
            data.ReadShort(); // order context
            LocalTransaction transaction = Transaction(data.ReadInt());
            short destinationType = data.ReadShort();
            Wire.ReadString(data); // alternate user
            DestAddr address = Wire.ReadDestAddr(data);
            IJsMessage message = ReadMessage(data);
            QueueDestination queue;
            TopicSpace space;
            engine_.Resolve(address, destinationType, out queue, out space);
            Put(queue, queue == null ? space : null, message.Discriminator, message, transaction);
        }

        /// <summary>A sent message goes to its destination now, or at commit when sent in a transaction.</summary>
        private void Put(QueueDestination queue, TopicSpace space, string discriminator,
                         IJsMessage message, LocalTransaction transaction)
        {
            if (transaction == null)
            {
                engine_.Deliver(queue, space, discriminator, message, this);
                return;
            }
            LocalTransaction.PendingSend send = new LocalTransaction.PendingSend();
            send.Queue = queue;
            send.Space = space;
            send.Discriminator = discriminator;
            send.Message = message;
            send.Origin = this;
            transaction.Sends.Add(send);
        }

        // --------------------------------------------------------------------------------------
        // Consumers
        // --------------------------------------------------------------------------------------

        private void CreateConsumer(IByteBuffer data, ushort reqNo, IoPriority priority)
        {
            data.ReadShort(); // proxy queue id (read ahead only)
            short flags = data.ReadShort();
            data.ReadShort(); // reliability
            data.ReadInt(); // high queue bytes (read ahead only)
            short destinationType = data.ReadShort();
            short unrecoverable = data.ReadShort();
            DestAddr address = Wire.ReadDestAddr(data);
            Criteria criteria = Wire.ReadCriteria(data);
            Wire.ReadString(data); // alternate user

            QueueDestination queue;
            TopicSpace space;
            engine_.Resolve(address, destinationType, out queue, out space);
            MessageStore store = queue;
            Selection filter = null;
            Subscription subscription = null;
            if (queue != null)
            {
                filter = Selection.Parse(criteria.Selector);
            }
            else
            {
                subscription = new Subscription(space, criteria.Discriminator, criteria.Selector,
                                                (flags & CF_NO_LOCAL) != 0, null, this);
                space.Subscriptions.Add(subscription);
                store = subscription;
            }
            ConsumerSession consumer = new ConsumerSession(NextId(), this, store, filter, unrecoverable, subscription);
            sessions_[consumer.Id] = consumer;
            store.Consumers.Add(consumer);

            // A subscriber that asks for multicast gets it when the engine has a group: the reply
            // then names the group, the data port and the subscription's own stream.
            long id = engine_.NewMessageProcessorId();
            bool multicast = subscription != null && engine_.MulticastGroup != null && (flags & CF_MULTICAST) != 0;
            CommsString group = new CommsString(engine_.MulticastGroup), stream = new CommsString(store.Name + ":" + id);
            IByteBuffer reply = Wire.Make(8 + 2 + 2 + group.EncodingLength + 2 + stream.EncodingLength);
            reply.WriteLong(id);
            reply.WriteShort((short)(flags & ~(CF_READAHEAD | CF_RELIABLE_MULTICAST | (multicast ? 0 : CF_MULTICAST))));
            if (multicast)
            {
                subscription.Stream = stream.String;
                group.Encode(reply);
                reply.WriteShort((short)engine_.MulticastPort);
                stream.Encode(reply);
            }
            reply.WriteShort(consumer.Id);
            reply.Flip();
            Send(JFAPSegmentType.CreateConsumerSessReply, reqNo, priority, reply);
        }

        private static string DurableKey(string name, string home)
        {
            return name + "\u0000" + (home ?? "");
        }

        private void CreateDurableSubscription(IByteBuffer data)
        {
            short flags = data.ReadShort();
            DestAddr address = Wire.ReadDestAddr(data);
            string name = Wire.ReadString(data);
            string home = Wire.ReadString(data);
            Criteria criteria = Wire.ReadCriteria(data);
            Wire.ReadString(data); // alternate user

            QueueDestination queue;
            TopicSpace space;
            engine_.Resolve(address, (short)CoreDestinationType.TopicSpace, out queue, out space);
            string key = DurableKey(name, home);
            if (engine_.Durables.ContainsKey(key))
            {
                throw new EngineException(CommsConstants.SI_DURSUB_ALREADY_EXISTS_EXCEPTION,
                                          "Durable subscription " + name + " already exists");
            }
            Subscription subscription = new Subscription(space, criteria.Discriminator, criteria.Selector,
                                                         (flags & CF_NO_LOCAL) != 0, key, null);
            engine_.Durables[key] = subscription;
            space.Subscriptions.Add(subscription);
        }

        private void CreateDurableConsumer(IByteBuffer data, ushort reqNo, IoPriority priority)
        {
            data.ReadShort(); // proxy queue id (read ahead only)
            short flags = data.ReadShort();
            data.ReadShort(); // reliability
            data.ReadInt(); // high queue bytes (read ahead only)
            short unrecoverable = data.ReadShort();
            DestAddr address = Wire.ReadDestAddr(data);
            string name = Wire.ReadString(data);
            string home = Wire.ReadString(data);
            Criteria criteria = Wire.ReadCriteria(data);
            Wire.ReadString(data); // alternate user

            Subscription subscription;
            if (!engine_.Durables.TryGetValue(DurableKey(name, home), out subscription))
            {
                throw new EngineException(CommsConstants.SI_DURSUB_NOT_FOUND_EXCEPTION,
                                          "Durable subscription " + name + " not found");
            }
            if (subscription.Space.Name != address.Name
                || subscription.Topic != (criteria.Discriminator ?? "")
                || subscription.Selector != criteria.Selector
                || subscription.NoLocal != ((flags & CF_NO_LOCAL) != 0))
            {
                throw new EngineException(CommsConstants.SI_DURSUB_MISMATCH_EXCEPTION,
                                          "Durable subscription " + name + " was made for another topic, selector or no-local setting");
            }
            if (subscription.Consumers.Count > 0)
            {
                throw new EngineException(CommsConstants.SI_DESTINATION_LOCKED_EXCEPTION,
                                          "Durable subscription " + name + " is in use");
            }
            subscription.Owner = this;
            ConsumerSession consumer = new ConsumerSession(NextId(), this, subscription, null, unrecoverable, null);
            sessions_[consumer.Id] = consumer;
            subscription.Consumers.Add(consumer);

            IByteBuffer reply = Wire.Make(8 + 2);
            reply.WriteLong(engine_.NewMessageProcessorId());
            reply.WriteShort(consumer.Id);
            reply.Flip();
            Send(JFAPSegmentType.CreateConsumerForDurableSubReply, reqNo, priority, reply);
        }

        private void DeleteDurableSubscription(IByteBuffer data)
        {
            string name = Wire.ReadString(data);
            string home = Wire.ReadString(data);
            string key = DurableKey(name, home);
            Subscription subscription;
            if (!engine_.Durables.TryGetValue(key, out subscription))
            {
                throw new EngineException(CommsConstants.SI_DURSUB_NOT_FOUND_EXCEPTION,
                                          "Durable subscription " + name + " not found");
            }
            if (subscription.Consumers.Count > 0)
            {
                throw new EngineException(CommsConstants.SI_DESTINATION_LOCKED_EXCEPTION,
                                          "Durable subscription " + name + " is in use");
            }
            engine_.Durables.Remove(key);
            subscription.Space.Subscriptions.Remove(subscription);
        }

        private void StartConsumer(ConsumerSession consumer)
        {
            consumer.Started = true;
            if (consumer.Async)
            {
                consumer.BatchRequested = true;
            }
            engine_.Dispatch(consumer.Store);
        }

        private void StopConsumer(ConsumerSession consumer)
        {
            consumer.Started = false;
            consumer.BatchRequested = false;
        }

        private void RegisterAsyncConsumer(IByteBuffer data)
        {
            ConsumerSession consumer = Session<ConsumerSession>(data.ReadShort());
            data.ReadShort(); // order context
            consumer.ProxyQueueId = data.ReadShort();
            data.ReadInt(); // maximum active messages
            data.ReadLong(); // message lock expiry
            int maxBatchSize = data.ReadInt();
            consumer.MaxBatchSize = maxBatchSize > 0 ? maxBatchSize : 1;
            consumer.Async = true;
            consumer.BatchRequested = false;
        }

        /// <summary>
        /// A synchronous receive: a message now if one is there; otherwise none at once (timeout
        /// -1), or the request is held until a message comes, for ever (0) or for timeout ms.
        /// </summary>
        private void Receive(IByteBuffer data, ushort reqNo, IoPriority priority)
        {
            ConsumerSession consumer = Session<ConsumerSession>(data.ReadShort());
            int transactionId = data.ReadInt();
            long timeout = data.ReadLong();
            if (consumer.Parked != null)
            {
                throw new EngineException(CommsConstants.SI_INCORRECT_CALL_EXCEPTION,
                                          "A receive is already waiting on session " + consumer.Id);
            }
            ParkedReceive parked = new ParkedReceive();
            parked.RequestNumber = reqNo;
            parked.Priority = priority;
            parked.TransactionId = transactionId;
            consumer.Parked = parked;

            StoredMessage m = consumer.Started ? consumer.Store.FirstAvailable(consumer.Filter) : null;
            if (m != null)
            {
                CompleteParkedReceive(consumer, m);
            }
            else if (timeout < 0)
            {
                consumer.Parked = null;
                SendReceiveReply(consumer, parked, null);
            }
            else if (timeout > 0)
            {
                parked.Timer = new Timer(ReceiveTimedOut, new object[] { consumer, parked },
                                         timeout, Timeout.Infinite);
            }
        }

        private void ReceiveTimedOut(object state)
        {
            object[] args = (object[])state;
            ConsumerSession consumer = (ConsumerSession)args[0];
            ParkedReceive parked = (ParkedReceive)args[1];
            lock (engine_.Sync)
            {
                if (consumer.Parked == parked)
                {
                    consumer.Parked = null;
                    SendReceiveReply(consumer, parked, null);
                }
            }
        }

        /// <summary>
        /// Answers the consumer's held receive with a message: deleted at once outside a
        /// transaction, or taken by the transaction until it ends.
        /// </summary>
        internal bool CompleteParkedReceive(ConsumerSession consumer, StoredMessage m)
        {
            ParkedReceive parked = consumer.Parked;
            consumer.Parked = null;
            if (parked.Timer != null)
            {
                parked.Timer.Dispose();
            }
            if (!SendReceiveReply(consumer, parked, m))
            {
                return false;
            }
            LocalTransaction transaction = Transaction(parked.TransactionId);
            if (transaction == null || !consumer.IsRecoverable(m))
            {
                consumer.Store.Messages.Remove(m);
            }
            else
            {
                m.Owner = transaction;
                transaction.Taken.Add(new KeyValuePair<MessageStore, StoredMessage>(consumer.Store, m));
            }
            return true;
        }

        private bool SendReceiveReply(ConsumerSession consumer, ParkedReceive parked, StoredMessage m)
        {
            byte[] bytes = m != null ? Encode(m) : null;
            IByteBuffer header = Wire.Make(2 + 2 + 8);
            header.WriteShort(connectionObjectId_);
            header.WriteShort(consumer.Id);
            header.WriteLong(bytes != null ? bytes.Length : -1L);
            header.Flip();
            if (bytes == null || bytes.Length == 0)
            {
                return Send(JFAPSegmentType.ReceiveSessMsgReply, parked.RequestNumber, parked.Priority, header);
            }
            return Send(JFAPSegmentType.ReceiveSessMsgReply, parked.RequestNumber, parked.Priority,
                        header, ByteBufferFactory.Instance.Make(bytes));
        }

        /// <summary>
        /// Pushes the next batch to an asynchronous consumer that asked for one: up to its batch
        /// size of available messages, the last marked, numbered with the consumer's batch
        /// number. They stay locked until the client deletes or unlocks them, unless the client
        /// does not acknowledge them (at or below its unrecoverable reliability).
        /// </summary>
        internal bool PushBatch(ConsumerSession consumer)
        {
            List<StoredMessage> batch = new List<StoredMessage>();
            foreach (StoredMessage m in consumer.Store.Messages)
            {
                if (batch.Count == consumer.MaxBatchSize)
                {
                    break;
                }
                if (m.Owner == null && Selection.Selects(consumer.Filter, m.Message))
                {
                    batch.Add(m);
                }
            }
            if (batch.Count == 0)
            {
                return false;
            }
            consumer.BatchRequested = false;
            for (int i = 0; i < batch.Count; i++)
            {
                StoredMessage m = batch[i];
                byte[] bytes = Encode(m);
                IByteBuffer header = Wire.Make(2 + 2 + 2 + 2 + 8);
                header.WriteShort(connectionObjectId_);
                header.WriteShort(consumer.ProxyQueueId);
                header.WriteShort((short)(i == batch.Count - 1 ? 1 : 0));
                header.WriteShort(consumer.BatchNumber);
                header.WriteLong(bytes.Length);
                header.Flip();
                if (!Send(JFAPSegmentType.AsyncMessage, 0, IoPriority.MsgMedium, header, ByteBufferFactory.Instance.Make(bytes)))
                {
                    return false;
                }
                if (consumer.IsRecoverable(m))
                {
                    m.Owner = consumer;
                }
                else
                {
                    consumer.Store.Messages.Remove(m);
                }
            }
            return true;
        }

        private static void ReadHandles(IByteBuffer data, List<long> values)
        {
            int count = data.ReadInt();
            for (int i = 0; i < count; i++)
            {
                values.Add(data.ReadLong());
                Wire.ReadBytes(data, 8); // source ME uuid: always this engine
            }
        }

        private void DeleteSet(IByteBuffer data)
        {
            ConsumerSession consumer = Session<ConsumerSession>(data.ReadShort());
            LocalTransaction transaction = Transaction(data.ReadInt());
            List<long> values = new List<long>();
            ReadHandles(data, values);
            foreach (long value in values)
            {
                StoredMessage m = consumer.Store.Find(value);
                if (m == null || m.Owner != consumer)
                {
                    continue;
                }
                if (transaction == null)
                {
                    consumer.Store.Messages.Remove(m);
                }
                else
                {
                    m.Owner = transaction;
                    transaction.Taken.Add(new KeyValuePair<MessageStore, StoredMessage>(consumer.Store, m));
                }
            }
        }

        private void UnlockSet(IByteBuffer data)
        {
            ConsumerSession consumer = Session<ConsumerSession>(data.ReadShort());
            List<long> values = new List<long>();
            ReadHandles(data, values);
            foreach (long value in values)
            {
                StoredMessage m = consumer.Store.Find(value);
                if (m != null && m.Owner == consumer)
                {
                    consumer.Store.Unlock(m);
                }
            }
            engine_.Dispatch(consumer.Store);
        }

        /// <summary>
        /// Unlocks everything the consumer holds. The client starts a new batch number when it
        /// asks for this (AsynchConsumerProxyQueueImpl.UnlockAll) and drops messages of older
        /// batches, so the engine numbers the following batches the same way.
        /// </summary>
        private void UnlockAll(ConsumerSession consumer)
        {
            foreach (StoredMessage m in consumer.Store.Messages)
            {
                if (m.Owner == consumer)
                {
                    consumer.Store.Unlock(m);
                }
            }
            consumer.BatchNumber++;
            engine_.Dispatch(consumer.Store);
        }

        // --------------------------------------------------------------------------------------
        // Browsers
        // --------------------------------------------------------------------------------------

        private void CreateBrowser(IByteBuffer data, ushort reqNo, IoPriority priority)
        {
            short proxyQueueId = data.ReadShort();
            int highQueueBytes = data.ReadInt();
            data.ReadShort(); // destination type: only queues are browsed
            DestAddr address = Wire.ReadDestAddr(data);
            Criteria criteria = Wire.ReadCriteria(data);
            Wire.ReadString(data); // alternate user
            QueueDestination queue;
            TopicSpace space;
            engine_.Resolve(address, (short)CoreDestinationType.Queue, out queue, out space);
            BrowserSession browser = new BrowserSession(NextId(), this, queue, Selection.Parse(criteria.Selector),
                                                        proxyQueueId, highQueueBytes);
            sessions_[browser.Id] = browser;

            IByteBuffer reply = Wire.Make(2);
            reply.WriteShort(browser.Id);
            reply.Flip();
            Send(JFAPSegmentType.CreateBrowserSessionReply, reqNo, priority, reply);
        }

        /// <summary>
        /// A browser's flush: the available messages it has not shown yet go out as
        /// BrowseMessage, up to its high-queue bytes (at least one), before the reply at the same
        /// priority. No message before the reply means the end of the browse.
        /// </summary>
        private void Flush(short sessionId, ushort reqNo, IoPriority priority)
        {
            EngineSession session;
            sessions_.TryGetValue(sessionId, out session);
            BrowserSession browser = session as BrowserSession;
            if (browser == null)
            {
                Session<ConsumerSession>(sessionId);
                return;
            }
            int sent = 0;
            foreach (StoredMessage m in browser.Store.Messages.ToArray())
            {
                if (m.Owner != null || browser.Seen.Contains(m.Value) || !Selection.Selects(browser.Filter, m.Message))
                {
                    continue;
                }
                if (sent > 0 && sent >= browser.HighQueueBytes)
                {
                    break;
                }
                byte[] bytes = Encode(m);
                IByteBuffer header = Wire.Make(2 + 2 + 2 + 8);
                header.WriteShort(connectionObjectId_);
                header.WriteShort(browser.ProxyQueueId);
                header.WriteShort((short)0);
                header.WriteLong(bytes.Length);
                header.Flip();
                if (!Send(JFAPSegmentType.BrowseMessage, 0, priority, header, ByteBufferFactory.Instance.Make(bytes)))
                {
                    return;
                }
                browser.Seen.Add(m.Value);
                sent += bytes.Length;
            }
        }

        // --------------------------------------------------------------------------------------
        // Closing
        // --------------------------------------------------------------------------------------

        private void CloseSession(short id)
        {
            EngineSession session;
            if (!sessions_.TryGetValue(id, out session))
            {
                throw new EngineException(CommsConstants.SI_SESSION_UNAVAILABLE_EXCEPTION, "No session with id " + id);
            }
            ConsumerSession consumer = session as ConsumerSession;
            if (consumer != null)
            {
                CloseConsumer(consumer);
                return;
            }
            sessions_.Remove(id);
        }

        /// <summary>
        /// Closes a consumer: its locked messages go back, a held receive is answered with no
        /// message, and a non-durable subscription goes with it.
        /// </summary>
        internal void CloseConsumer(ConsumerSession consumer)
        {
            sessions_.Remove(consumer.Id);
            consumer.Store.Consumers.Remove(consumer);
            ParkedReceive parked = consumer.Parked;
            if (parked != null)
            {
                consumer.Parked = null;
                if (parked.Timer != null)
                {
                    parked.Timer.Dispose();
                }
                if (!closed_)
                {
                    SendReceiveReply(consumer, parked, null);
                }
            }
            foreach (StoredMessage m in consumer.Store.Messages)
            {
                if (m.Owner == consumer)
                {
                    consumer.Store.Unlock(m);
                }
            }
            if (consumer.OwnedSubscription != null)
            {
                consumer.OwnedSubscription.Space.Subscriptions.Remove(consumer.OwnedSubscription);
            }
            else
            {
                Subscription durable = consumer.Store as Subscription;
                if (durable != null)
                {
                    durable.Owner = null;
                }
                engine_.Dispatch(consumer.Store);
            }
        }

        /// <summary>
        /// The connection ends (close request, broken link, engine stop): its sessions close, its
        /// transactions roll back and its temporary destinations are deleted.
        /// </summary>
        internal void CloseAll()
        {
            if (closed_)
            {
                return;
            }
            closed_ = true;
            outgoing_.CompleteAdding();
            foreach (EngineSession session in new List<EngineSession>(sessions_.Values))
            {
                if (session is ConsumerSession)
                {
                    CloseConsumer((ConsumerSession)session);
                }
            }
            sessions_.Clear();
            foreach (LocalTransaction transaction in new List<LocalTransaction>(transactions_.Values))
            {
                engine_.Rollback(transaction);
            }
            transactions_.Clear();
            foreach (object destination in temporaries_)
            {
                engine_.DeleteTemporary(destination);
            }
            temporaries_.Clear();
            orderContexts_.Clear();
            link_.Connections.Remove(this);
            engine_.Detach(this);
        }
    }
}
