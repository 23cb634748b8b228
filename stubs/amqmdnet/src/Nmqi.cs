// Stand-in for the outside queue-manager client library (amqmdnet): the NMQI layer (the message
// queue interface as calls with completion and reason codes, plus its SPI extensions). Every MQI
// kind (bindings, unmanaged client, managed client) is served in process by the queue manager kept
// under the data directory (see QueueManagerStore.cs); a client channel definition is accepted and
// not used.
using System;
using System.IO;
using System.Text;
using IBM.WMQ;

namespace IBM.WMQ.Nmqi
{
    /// <summary>Configuration lookups handed to the factory by the caller.</summary>
    public interface NmqiPropertyHandler
    {
        string GetProperty(string name);
        string GetStringProperty(string name);
        bool GetBooleanProperty(string name);
    }

    /// <summary>Implemented by a caller that receives messages and events through MQCB.</summary>
    public interface MQConsumer
    {
        void Consumer(Phconn hconn, MQMessageDescriptor mqmd, MQGetMessageOptions mqgmo, byte[] pBuffer, MQCBC mqcbc);
    }

    public static class NmqiFactory
    {
        private static NmqiEnvironment environment;

        /// <summary>The one environment of the process.</summary>
        public static NmqiEnvironment GetInstance(NmqiPropertyHandler propertyHandler)
        {
            lock (typeof(NmqiFactory))
            {
                if (environment == null) environment = new NmqiEnvironment(propertyHandler);
                return environment;
            }
        }
    }

    /// <summary>Makes the descriptors and handles and hands out the MQI implementations.</summary>
    public class NmqiEnvironment
    {
        private readonly NmqiPropertyHandler properties;
        private readonly MQClientCfg cfg = new MQClientCfg();

        internal NmqiEnvironment(NmqiPropertyHandler properties)
        {
            this.properties = properties;
            cfg.FindAndParse();
        }

        public MQClientCfg Cfg
        {
            get { return cfg; }
        }

        /// <summary>The exception behind the last failed call, when there is more to say than the codes; none here.</summary>
        public Exception LastException
        {
            get { return null; }
        }

        /// <summary>0 bindings, 1 unmanaged client, 2 managed client.</summary>
        public NmqiMQ GetMQI(int mqiType)
        {
            return new ManagedNmqiMQ(this, mqiType);
        }

        public Phconn NewPhconn() { return new Phconn(this); }
        public Phobj NewPhobj() { return new Phobj(); }
        public MQObjectDescriptor NewMQOD() { return new MQObjectDescriptor(); }
        public MQMessageDescriptor NewMQMD() { return new MQMessageDescriptor(); }
        public MQGetMessageOptions NewMQGMO() { return new MQGetMessageOptions(); }
        public MQPutMessageOptions NewMQPMO() { return new MQPutMessageOptions(); }
        public MQCBD NewMQCBD() { return new MQCBD(); }
        public MQCTLO NewMQCTLO() { return new MQCTLO(); }
        public MQSubscriptionDescriptor NewMQSD() { return new MQSubscriptionDescriptor(); }
        public MQAsyncStatus NewMQSTS() { return new MQAsyncStatus(); }
        public MQConnectOptions NewMQCNO() { return new MQConnectOptions(); }
        public MQSSLConfigOptions NewMQSCO() { return new MQSSLConfigOptions(); }
        public MQChannelDefinition NewMQCD() { return new MQChannelDefinition(); }
        public MQConnectionSecurityParameters NewMQCSP() { return new MQConnectionSecurityParameters(); }
        public MQDLH NewMQDLH() { return new MQDLH(); }
        public LpiNotifyDetails NewLpiND() { return new LpiNotifyDetails(); }
        public LpiNotifyDetails NewLpiNotifyDetails() { return new LpiNotifyDetails(); }
        public SpiOpenOptions NewSpiOpenOptions() { return new SpiOpenOptions(); }
        public LpiSD NewSpiSD() { return new LpiSD(); }
        public object NewNmqiConnectOptions() { return new NmqiConnectOptions(); }
    }

    /// <summary>The message queue interface: every call reports a completion code and a reason code.</summary>
    public interface NmqiMQ
    {
        void MQDISC(Phconn phconn, out int compCode, out int reason);
        void MQOPEN(Hconn hconn, ref MQObjectDescriptor od, int options, Phobj phobj, out int compCode, out int reason);
        void MQCLOSE(Hconn hconn, Phobj phobj, int options, out int compCode, out int reason);
        void MQGET(Hconn hconn, Hobj hobj, MQMessageDescriptor md, MQGetMessageOptions gmo, int bufferLength, byte[] buffer, out int dataLength, out int compCode, out int reason);
        void MQINQ(Hconn hconn, Hobj hobj, int selectorCount, int[] selectors, int intAttrCount, int[] intAttrs, int charAttrLength, byte[] charAttrs, out int compCode, out int reason);
        void MQCMIT(Hconn hconn, out int compCode, out int reason);
        void MQBACK(Hconn hconn, out int compCode, out int reason);
        void MQCB(Hconn hconn, int operation, MQCBD cbd, Hobj hobj, MQMessageDescriptor md, MQGetMessageOptions gmo, out int compCode, out int reason);
        void MQCTL(Hconn hconn, int operation, MQCTLO ctlo, out int compCode, out int reason);
        void MQSTAT(Hconn hconn, int type, MQAsyncStatus sts, out int compCode, out int reason);
    }

    /// <summary>The system programming interface: connect with options, multi-buffer puts, subscribe, notify.</summary>
    public interface NmqiSP
    {
        void NmqiConnect(string qMgrName, NmqiConnectOptions nmqiConnectOptions, MQConnectOptions cno, Hconn parentHconn, Phconn phconn, out int compCode, out int reason);
        void CheckCmdLevel(Hconn hconn);
        void NmqiPut(Hconn hconn, Hobj hobj, MQMessageDescriptor md, MQPutMessageOptions pmo, MemoryStream[] buffers, out int compCode, out int reason);
        void NmqiPut1(Hconn hconn, MQObjectDescriptor od, MQMessageDescriptor md, MQPutMessageOptions pmo, MemoryStream[] buffers, out int compCode, out int reason);
        void SpiOpen(Hconn hconn, ref MQObjectDescriptor od, ref SpiOpenOptions options, Phobj phobj, out int compCode, out int reason);
        void spiSubscribe(Hconn hconn, LpiSD spiSD, MQSubscriptionDescriptor sd, Phobj hobj, Phobj hsub, out int compCode, out int reason);
        void spiNotify(Hconn hconn, ref int options, LpiNotifyDetails notifyDetails, out int compCode, out int reason);
    }

    /// <summary>The MQI served in process by the stand-in queue manager, for every MQI kind.</summary>
    public class ManagedNmqiMQ : NmqiMQ, NmqiSP
    {
        private const int Bindings = 0;
        private readonly NmqiEnvironment env;
        private readonly int mqiType;

        internal ManagedNmqiMQ(NmqiEnvironment env, int mqiType)
        {
            this.env = env;
            this.mqiType = mqiType;
        }

        private delegate void Work();

        private static void Run(Work work, out int compCode, out int reason)
        {
            try
            {
                work();
                compCode = MQC.MQCC_OK;
                reason = MQC.MQRC_NONE;
            }
            catch (QmError e)
            {
                compCode = e.CompCode;
                reason = e.Reason;
            }
        }

        private static QmConnection Conn(Hconn hconn)
        {
            if (hconn == null || hconn.Connection == null || !hconn.Connection.Connected) throw new QmError(MQC.MQRC_CONNECTION_BROKEN);
            return hconn.Connection;
        }

        private static QmHandle Handle(Hconn hconn, Hobj hobj)
        {
            if (hobj == null) throw new QmError(MQC.MQRC_HOBJ_ERROR);
            return Conn(hconn).Handle(hobj.Handle);
        }

        private static byte[] Join(MemoryStream[] buffers)
        {
            MemoryStream all = new MemoryStream();
            if (buffers != null)
            {
                foreach (MemoryStream b in buffers)
                {
                    if (b == null) continue;
                    byte[] part = b.ToArray();
                    all.Write(part, 0, part.Length);
                }
            }
            return all.ToArray();
        }

        public void NmqiConnect(string qMgrName, NmqiConnectOptions nmqiConnectOptions, MQConnectOptions cno, Hconn parentHconn, Phconn phconn, out int compCode, out int reason)
        {
            Run(() =>
            {
                string name = qMgrName;
                if (String.IsNullOrEmpty((name ?? "").Trim()) && cno != null && cno.ClientConn != null)
                {
                    name = Encoding.ASCII.GetString(cno.ClientConn.QMgrName).TrimEnd('\0', ' ');
                }
                // The user id and password in nmqiConnectOptions and the security parameters in
                // cno are neither checked nor passed on here, so any credentials connect. The
                // library sends them to the queue manager for authentication.
                QmConnection c = QmConnection.Connect(name);
                int sharing = -1;
                if (mqiType != Bindings)
                {
                    sharing = nmqiConnectOptions != null && nmqiConnectOptions.SharingConversations > 0 ? nmqiConnectOptions.SharingConversations : 10;
                }
                Hconn h = new Hconn(c, sharing);
                phconn.HConn = h;
                c.Async = new QmAsync(c, phconn);
                if (cno != null)
                {
                    cno.StructMQCNO.connectionId = (byte[])c.ConnectionId.Clone();
                }
            }, out compCode, out reason);
        }

        public void CheckCmdLevel(Hconn hconn)
        {
        }

        public void MQDISC(Phconn phconn, out int compCode, out int reason)
        {
            Run(() => Conn(phconn.HConn).Disconnect(), out compCode, out reason);
        }

        private static void Open(Hconn hconn, MQObjectDescriptor od, int options, Phobj phobj)
        {
            string selector = od.Version >= MQC.MQOD_VERSION_4 ? od.SelectionString.VSString : null;
            string resolved;
            QmHandle h = Conn(hconn).Open(od.ObjectType, od.ObjectName, od.DynamicQName, od.ObjectString.VSString, selector, options, out resolved);
            // Only a model queue changes the name: the caller compares it to see whether it opened one.
            if (od.ObjectType == MQC.MQOT_Q && resolved != (od.ObjectName ?? "").Trim()) od.ObjectName = resolved;
            phobj.HOBJ = new Hobj(h.Id);
        }

        public void MQOPEN(Hconn hconn, ref MQObjectDescriptor od, int options, Phobj phobj, out int compCode, out int reason)
        {
            MQObjectDescriptor d = od;
            Run(() => Open(hconn, d, options, phobj), out compCode, out reason);
        }

        public void SpiOpen(Hconn hconn, ref MQObjectDescriptor od, ref SpiOpenOptions options, Phobj phobj, out int compCode, out int reason)
        {
            MQObjectDescriptor d = od;
            int o = options.Options;
            Run(() => Open(hconn, d, o, phobj), out compCode, out reason);
        }

        public void MQCLOSE(Hconn hconn, Phobj phobj, int options, out int compCode, out int reason)
        {
            Run(() =>
            {
                Conn(hconn).Close(Handle(hconn, phobj.HOBJ), options);
                phobj.HOBJ = new Hobj(-1);
            }, out compCode, out reason);
        }

        public void MQGET(Hconn hconn, Hobj hobj, MQMessageDescriptor md, MQGetMessageOptions gmo, int bufferLength, byte[] buffer, out int dataLength, out int compCode, out int reason)
        {
            int length = 0;
            int cc = MQC.MQCC_OK, rc = MQC.MQRC_NONE;
            Run(() =>
            {
                QmConnection.GetResult r = Conn(hconn).Get(Handle(hconn, hobj), md, gmo, Math.Min(bufferLength, buffer == null ? 0 : buffer.Length));
                if (r.Data.Length > 0) Array.Copy(r.Data, buffer, r.Data.Length);
                length = r.DataLength;
                cc = r.CompCode;
                rc = r.Reason;
            }, out compCode, out reason);
            if (compCode == MQC.MQCC_OK)
            {
                compCode = cc;
                reason = rc;
            }
            dataLength = length;
        }

        public void MQINQ(Hconn hconn, Hobj hobj, int selectorCount, int[] selectors, int intAttrCount, int[] intAttrs, int charAttrLength, byte[] charAttrs, out int compCode, out int reason)
        {
            Run(() =>
            {
                int[] sel = new int[selectorCount];
                Array.Copy(selectors, sel, selectorCount);
                int[] ints = new int[intAttrCount];
                byte[] chars = new byte[charAttrLength];
                Conn(hconn).Inquire(Handle(hconn, hobj), sel, ints, chars);
                if (intAttrs != null) Array.Copy(ints, intAttrs, Math.Min(intAttrCount, intAttrs.Length));
                if (charAttrs != null) Array.Copy(chars, charAttrs, Math.Min(charAttrLength, charAttrs.Length));
            }, out compCode, out reason);
        }

        public void MQCMIT(Hconn hconn, out int compCode, out int reason)
        {
            Run(() => Conn(hconn).Commit(), out compCode, out reason);
        }

        public void MQBACK(Hconn hconn, out int compCode, out int reason)
        {
            Run(() => Conn(hconn).Backout(), out compCode, out reason);
        }

        public void MQCB(Hconn hconn, int operation, MQCBD cbd, Hobj hobj, MQMessageDescriptor md, MQGetMessageOptions gmo, out int compCode, out int reason)
        {
            Run(() =>
            {
                QmConnection c = Conn(hconn);
                QmHandle h = hobj == null || hobj.Handle <= 0 ? null : c.Handle(hobj.Handle);
                if ((operation & MQC.MQOP_REGISTER) != 0)
                {
                    c.Async.Register(h, cbd, QmConnection.Copy(md ?? new MQMessageDescriptor()), gmo ?? new MQGetMessageOptions());
                }
                else if ((operation & MQC.MQOP_DEREGISTER) != 0)
                {
                    c.Async.Deregister(h);
                }
                else
                {
                    // MQOP_SUSPEND and MQOP_RESUME also land here and fail with this reason in
                    // this stub. The MQI's MQCB accepts them to pause and restart a registered
                    // consumer.
                    throw new QmError(MQC.MQRC_OPTION_NOT_VALID_FOR_TYPE);
                }
            }, out compCode, out reason);
        }

        public void MQCTL(Hconn hconn, int operation, MQCTLO ctlo, out int compCode, out int reason)
        {
            Run(() => Conn(hconn).Async.Control(operation), out compCode, out reason);
        }

        /// <summary>Puts are done at once, so there is never an asynchronous error to report.</summary>
        public void MQSTAT(Hconn hconn, int type, MQAsyncStatus sts, out int compCode, out int reason)
        {
            Run(() =>
            {
                Conn(hconn);
                sts.CompCode = MQC.MQCC_OK;
                sts.Reason = MQC.MQRC_NONE;
                sts.PutSuccessCount = 0;
                sts.PutWarningCount = 0;
                sts.PutFailureCount = 0;
            }, out compCode, out reason);
        }

        public void NmqiPut(Hconn hconn, Hobj hobj, MQMessageDescriptor md, MQPutMessageOptions pmo, MemoryStream[] buffers, out int compCode, out int reason)
        {
            Run(() => Conn(hconn).Put(Handle(hconn, hobj), md, pmo.Options, pmo.Context, Join(buffers)), out compCode, out reason);
        }

        public void NmqiPut1(Hconn hconn, MQObjectDescriptor od, MQMessageDescriptor md, MQPutMessageOptions pmo, MemoryStream[] buffers, out int compCode, out int reason)
        {
            Run(() =>
            {
                QmConnection c = Conn(hconn);
                Phobj ph = new Phobj();
                Open(hconn, od, MQC.MQOO_OUTPUT, ph);
                QmHandle h = c.Handle(ph.HOBJ.Handle);
                try
                {
                    c.Put(h, md, pmo.Options, pmo.Context, Join(buffers));
                }
                finally
                {
                    c.Close(h, MQC.MQCO_NONE);
                }
            }, out compCode, out reason);
        }

        public void spiSubscribe(Hconn hconn, LpiSD spiSD, MQSubscriptionDescriptor sd, Phobj hobj, Phobj hsub, out int compCode, out int reason)
        {
            Run(() =>
            {
                string topic = sd.ObjectString.VSString;
                if (String.IsNullOrEmpty(topic)) topic = sd.ObjectName;
                QmHandle sub;
                string resolvedTopic;
                QmHandle queue = Conn(hconn).Subscribe(topic, sd.SelectionString.VSString, sd.SubName.VSString, sd.Options,
                    spiSD.Options, spiSD.SubId, out sub, out resolvedTopic);
                hobj.HOBJ = new Hobj(queue.Id);
                hsub.HOBJ = new Hobj(sub.Id);
                sd.ResObjectString.VSString = resolvedTopic;
                spiSD.SubId = HexBytes(sub.SubscriptionId);
                MQBase.structLPISDSUBPROPS props = spiSD.LpiSubProps;
                props.DestinationQName = Encoding.ASCII.GetBytes(QmConnection.Pad(queue.Queue, MQC.MQ_Q_NAME_LENGTH));
                spiSD.LpiSubProps = props;
            }, out compCode, out reason);
        }

        private static byte[] HexBytes(string hex)
        {
            byte[] b = new byte[hex.Length / 2];
            for (int i = 0; i < b.Length; i++) b[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return b;
        }

        /// <summary>Wakes the gets waiting on the connection named in the details; they end with reason 2107.</summary>
        public void spiNotify(Hconn hconn, ref int options, LpiNotifyDetails notifyDetails, out int compCode, out int reason)
        {
            Run(() => QmConnection.Notify(notifyDetails.ConnectionId), out compCode, out reason);
        }
    }

    public class NmqiConnectOptions
    {
        public string UserIdentifier { get; set; }
        public string Password { get; set; }
        public int SharingConversations { get; set; }
        public string CCDTUrl { get; set; }
        public int QueueManagerCCSID { get; set; }
        public string ExternalProductIdentifier { get; set; }
    }

    /// <summary>A connection handle.</summary>
    public class Hconn
    {
        private static int nextValue;
        internal readonly QmConnection Connection;
        private readonly int sharingConversations;
        private readonly int value;

        internal Hconn(QmConnection connection, int sharingConversations)
        {
            Connection = connection;
            this.sharingConversations = sharingConversations;
            value = System.Threading.Interlocked.Increment(ref nextValue);
        }

        public string Name
        {
            get { return QmConnection.Pad(Connection.QmName, MQC.MQ_Q_MGR_NAME_LENGTH); }
        }

        /// <summary>
        /// These are fixed values in this stub, whatever queue manager or channel is used. The
        /// library's handle reports the levels, platform and CCSID of the queue manager it is
        /// connected to.
        /// </summary>
        public int CmdLevel { get { return MQC.MQCMDL_LEVEL_700; } }
        public int FapLevel { get { return 10; } }
        public int Platform { get { return 11; } }
        public int Ccsid { get { return 1208; } }
        public int SharingConversations { get { return sharingConversations; } }
        public string Uid { get { return Environment.UserName; } }
        public int Value { get { return value; } }
    }

    /// <summary>Holds the connection handle that the queue-manager calls fill in.</summary>
    public class Phconn
    {
        public Phconn(NmqiEnvironment env)
        {
        }

        public Hconn HConn { get; set; }
    }

    /// <summary>An object handle; -1 means not open.</summary>
    public class Hobj
    {
        private readonly int handle;

        internal Hobj(int handle)
        {
            this.handle = handle;
        }

        public int Handle
        {
            get { return handle; }
        }
    }

    public class HobjAdapter : Hobj
    {
        public HobjAdapter(int handle) : base(handle)
        {
        }
    }

    /// <summary>Holds the object handle that the queue-manager calls fill in.</summary>
    public class Phobj
    {
        public Phobj()
        {
            HOBJ = new Hobj(-1);
        }

        public Hobj HOBJ { get; set; }
    }

    public class SpiOpenOptions
    {
        public int Options { get; set; }
        public int LpiOpts { get; set; }
    }

    /// <summary>SPI subscription descriptor: options, destination open options, subscription id and properties.</summary>
    public class LpiSD
    {
        public int Options { get; set; }
        public int DestOpenOptions { get; set; }
        public byte[] SubId { get; set; }
        public MQBase.structLPISDSUBPROPS LpiSubProps { get; set; }
    }

    public class LpiSDSubProps
    {
        private MQBase.structLPISDSUBPROPS props;

        public LpiSDSubProps()
        {
            props.DestinationQName = new byte[MQC.MQ_Q_NAME_LENGTH];
        }

        public int PSPropertyStyle
        {
            get { return props.PSPropertyStyle; }
            set { props.PSPropertyStyle = value; }
        }

        public MQBase.structLPISDSUBPROPS StructLpiSDSubProps
        {
            get { return props; }
        }
    }

    public class LpiNotifyDetails
    {
        public int Version { get; set; }
        public int Reason { get; set; }
        public byte[] ConnectionId { get; set; }
    }

    /// <summary>
    /// The dead-letter header put in front of a message sent to the dead-letter queue: "DLH ", version,
    /// reason, destination queue (48), destination queue manager (48), encoding, CCSID, format (8),
    /// put application type, put application name (28), put date (8), put time (8); integers in the
    /// native (reversed) byte order.
    /// </summary>
    public class MQDLH
    {
        private const int Length = 172;
        private string putDate = "";
        private string putTime = "";

        public MQDLH()
        {
            Format = "";
            DestQName = "";
            DestQMgrName = "";
            PutApplName = "";
            Encoding = MQC.MQENC_NATIVE;
            CodedCharSetId = 1208;
        }

        public int Reason { get; set; }
        public string DestQName { get; set; }
        public string DestQMgrName { get; set; }
        public int Encoding { get; set; }
        public int CodedCharSetId { get; set; }
        public string Format { get; set; }
        public int PutApplType { get; set; }
        public string PutApplName { get; set; }

        public void SetPutDateTime(int year, int month, int day, int hour, int minute, int second, int hundredths)
        {
            putDate = year.ToString("D4") + month.ToString("D2") + day.ToString("D2");
            putTime = hour.ToString("D2") + minute.ToString("D2") + second.ToString("D2") + hundredths.ToString("D2");
        }

        public int GetLength()
        {
            return Length;
        }

        /// <summary>Writes the header at offset; returns the offset after it.</summary>
        public int WriteStruct(byte[] buffer, int offset)
        {
            int p = offset;
            p = Text(buffer, p, "DLH ", 4);
            p = Int(buffer, p, 1);
            p = Int(buffer, p, Reason);
            p = Text(buffer, p, DestQName, MQC.MQ_Q_NAME_LENGTH);
            p = Text(buffer, p, DestQMgrName, MQC.MQ_Q_MGR_NAME_LENGTH);
            p = Int(buffer, p, Encoding);
            p = Int(buffer, p, CodedCharSetId);
            p = Text(buffer, p, Format, MQC.MQ_FORMAT_LENGTH);
            p = Int(buffer, p, PutApplType);
            p = Text(buffer, p, PutApplName, MQC.MQ_PUT_APPL_NAME_LENGTH);
            p = Text(buffer, p, putDate, 8);
            p = Text(buffer, p, putTime, 8);
            return p;
        }

        private static int Text(byte[] b, int p, string s, int len)
        {
            byte[] t = System.Text.Encoding.ASCII.GetBytes(QmConnection.Pad(s, len));
            Array.Copy(t, 0, b, p, len);
            return p + len;
        }

        private static int Int(byte[] b, int p, int v)
        {
            b[p] = (byte)v;
            b[p + 1] = (byte)(v >> 8);
            b[p + 2] = (byte)(v >> 16);
            b[p + 3] = (byte)(v >> 24);
            return p + 4;
        }
    }

    public static class NmqiTools
    {
        /// <summary>Decodes a queue-manager text field in the connection's character set.</summary>
        public static string QmgrBytesToString(Hconn hconn, byte[] bytes, int offset, int length)
        {
            return Ccsid.GetEncoding(hconn == null ? 1208 : hconn.Ccsid).GetString(bytes, offset, length);
        }
    }
}
