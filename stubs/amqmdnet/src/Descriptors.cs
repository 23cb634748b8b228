// Stand-in for the outside queue-manager client library (amqmdnet) and the queue manager behind it:
// the descriptor and option structures that the callers fill in and read back.
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;

namespace IBM.WMQ
{
    /// <summary>Holders of the plain structures inside the descriptor classes.</summary>
    public class MQBase
    {
        public struct MQMD
        {
            public int CodedCharacterSetId;
        }

        public struct MQCNO
        {
            public byte[] connectionId;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MQSCO
        {
            internal int Version;
            internal int KeyResetCount;
            internal int FipsRequired;
        }

        public struct structLPISDSUBPROPS
        {
            internal int PSPropertyStyle;
            public byte[] DestinationQName;
        }
    }

    /// <summary>The message descriptor: every fixed-length field is a pre-sized array.</summary>
    public class MQMessageDescriptor
    {
        public MQBase.MQMD StructMQMD;

        public MQMessageDescriptor()
        {
            StructMQMD.CodedCharacterSetId = 1208;
            Version = MQC.MQMD_VERSION_1;
            Report = MQC.MQRO_NONE;
            MsgType = MQC.MQMT_DATAGRAM;
            Expiry = MQC.MQEI_UNLIMITED;
            Feedback = MQC.MQFB_NONE;
            Encoding = MQC.MQENC_NATIVE;
            Format = Blanks(MQC.MQ_FORMAT_LENGTH);
            Priority = MQC.MQPRI_PRIORITY_AS_Q_DEF;
            Persistence = MQC.MQPER_PERSISTENCE_AS_Q_DEF;
            MsgId = new byte[24];
            CorrelId = new byte[MQC.MQ_CORREL_ID_LENGTH];
            ReplyToQueue = Blanks(MQC.MQ_Q_NAME_LENGTH);
            ReplyToQueueMgr = Blanks(MQC.MQ_Q_MGR_NAME_LENGTH);
            UserID = Blanks(12);
            AccountingToken = new byte[32];
            ApplIdentityData = Blanks(32);
            PutApplName = Blanks(MQC.MQ_PUT_APPL_NAME_LENGTH);
            PutDate = Blanks(8);
            PutTime = Blanks(8);
            ApplOriginData = Blanks(4);
            GroupID = new byte[24];
            MsgSequenceNumber = 1;
        }

        internal static byte[] Blanks(int length)
        {
            byte[] b = new byte[length];
            for (int i = 0; i < length; i++) b[i] = (byte)' ';
            return b;
        }

        public int Version { get; set; }
        public int Report { get; set; }
        public int MsgType { get; set; }
        public int Expiry { get; set; }
        public int Feedback { get; set; }
        public int Encoding { get; set; }
        public int CodedCharacterSetId
        {
            get { return StructMQMD.CodedCharacterSetId; }
            set { StructMQMD.CodedCharacterSetId = value; }
        }
        public int Ccsid
        {
            get { return StructMQMD.CodedCharacterSetId; }
            set { StructMQMD.CodedCharacterSetId = value; }
        }
        public byte[] Format { get; set; }
        public int Priority { get; set; }
        public int Persistence { get; set; }
        public byte[] MsgId { get; set; }
        public byte[] CorrelId { get; set; }
        public int BackoutCount { get; set; }
        public byte[] ReplyToQueue { get; set; }
        public byte[] ReplyToQueueMgr { get; set; }
        public byte[] UserID { get; set; }
        public byte[] AccountingToken { get; set; }
        public byte[] ApplIdentityData { get; set; }
        public int PutApplType { get; set; }
        public byte[] PutApplName { get; set; }
        public byte[] PutDate { get; set; }
        public byte[] PutTime { get; set; }
        public byte[] ApplOriginData { get; set; }
        public byte[] GroupID { get; set; }
        public int MsgSequenceNumber { get; set; }
        public int Offset { get; set; }
        public int MsgFlags { get; set; }
        public int OriginalLength { get; set; }

        public override string ToString()
        {
            return "MQMD(MsgId=" + BitConverter.ToString(MsgId ?? new byte[0]).Replace("-", "")
                + ", Format='" + System.Text.Encoding.ASCII.GetString(Format ?? new byte[0])
                + "', Persistence=" + Persistence + ", Priority=" + Priority + ", BackoutCount=" + BackoutCount + ")";
        }
    }

    /// <summary>A variable-length string in a descriptor.</summary>
    public class MQCHARV
    {
        public string VSString { get; set; }
        public int VSCCSID { get; set; }
        public int VSBufSize { get; set; }
    }

    /// <summary>Names the object to open; on return of a model-queue open it holds the new name.</summary>
    public class MQObjectDescriptor
    {
        private readonly MQCHARV objectString = new MQCHARV();
        private readonly MQCHARV selectionString = new MQCHARV();

        public MQObjectDescriptor()
        {
            Version = 1;
            ObjectType = MQC.MQOT_Q;
            ObjectName = "";
            ObjectQMgrName = "";
            // DynamicQName starts as "DYN.*" in this stub, unlike the library's object descriptor,
            // which starts with "AMQ.*" as the name pattern for queues made from a model queue.
            DynamicQName = "DYN.*";
        }

        public int Version { get; set; }
        public int ObjectType { get; set; }
        public string ObjectName { get; set; }
        public string ObjectQMgrName { get; set; }
        public string DynamicQName { get; set; }
        public string AlternateUserId { get; set; }
        public MQCHARV ObjectString { get { return objectString; } }
        public MQCHARV SelectionString { get { return selectionString; } }
    }

    public class MQGetMessageOptions
    {
        public MQGetMessageOptions()
        {
            Version = MQC.MQGMO_VERSION_1;
            Options = MQC.MQGMO_NO_WAIT;
            MatchOptions = MQC.MQMO_MATCH_MSG_ID | MQC.MQMO_MATCH_CORREL_ID;
            MsgToken = new byte[16];
        }

        public int Version { get; set; }
        public int Options { get; set; }
        public int WaitInterval { get; set; }
        public int MatchOptions { get; set; }
        public byte[] MsgToken { get; set; }
    }

    public class MQPutMessageOptions
    {
        public MQPutMessageOptions()
        {
            Version = MQC.MQPMO_VERSION_1;
        }

        public int Version { get; set; }
        public int Options { get; set; }
        /// <summary>Handle number of the queue whose context is passed (NMQI).</summary>
        public int Context { get; set; }
        /// <summary>Queue whose context is passed (object API).</summary>
        public MQQueue ContextReference { get; set; }
    }

    /// <summary>Describes a subscription: topic, selector, name and options.</summary>
    public class MQSubscriptionDescriptor
    {
        private readonly MQCHARV objectString = new MQCHARV();
        private readonly MQCHARV resObjectString = new MQCHARV();
        private readonly MQCHARV selectionString = new MQCHARV();
        private readonly MQCHARV subName = new MQCHARV();

        public MQSubscriptionDescriptor()
        {
            ObjectName = "";
        }

        public string ObjectName { get; set; }
        public int Options { get; set; }
        public MQCHARV ObjectString { get { return objectString; } }
        public MQCHARV ResObjectString { get { return resObjectString; } }
        public MQCHARV SelectionString { get { return selectionString; } }
        public MQCHARV SubName { get { return subName; } }
    }

    public class MQConnectOptions
    {
        public MQBase.MQCNO StructMQCNO;

        public MQConnectOptions()
        {
            StructMQCNO.connectionId = new byte[24];
        }

        public int Version { get; set; }
        public int Options { get; set; }
        public MQChannelDefinition ClientConn { get; set; }
        public byte[] ConnTag { get; set; }
        public IntPtr SSLConfigPtr { get; set; }
        public MQConnectionSecurityParameters SecurityParms { get; set; }
        public byte[] ConnectionId { get { return StructMQCNO.connectionId; } }
    }

    public class MQConnectionSecurityParameters
    {
        public int AuthenticationType { get; set; }
        public string UserId { get; set; }
        public string Password { get; set; }
    }

    public class MQSSLConfigOptions
    {
        public MQBase.MQSCO StructMQSCO;

        public string KeyRepository { get; set; }
        public string CryptoHardware { get; set; }
        public int KeyResetCount
        {
            get { return StructMQSCO.KeyResetCount; }
            set { StructMQSCO.KeyResetCount = value; }
        }
        public int FipsRequired
        {
            get { return StructMQSCO.FipsRequired; }
            set { StructMQSCO.FipsRequired = value; }
        }
    }

    /// <summary>A client channel definition. It is accepted and kept; the stand-in connects in process.</summary>
    public class MQChannelDefinition
    {
        public MQChannelDefinition()
        {
            QMgrName = new byte[MQC.MQ_Q_MGR_NAME_LENGTH];
            RemoteUserIdentifier = new byte[64];
            RemotePassword = new byte[32];
            MCAName = new byte[20];
            MCAUserIdentifier = new byte[64];
            MCASecurityID = new byte[40];
            RemoteSecurityID = new byte[40];
            ModeName = new byte[8];
            TPName = new byte[64];
            XmitQName = new byte[MQC.MQ_Q_NAME_LENGTH];
            MsgRetryExit = new byte[128];
            MsgRetryUserData = new byte[32];
            HdrCompList = new ArrayList();
            MsgCompList = new ArrayList();
        }

        public int Version { get; set; }
        public string ChannelName { get; set; }
        public int ChannelType { get; set; }
        public int TransportType { get; set; }
        public string ConnectionName { get; set; }
        public byte[] QMgrName { get; set; }
        public string LocalAddress { get; set; }
        public int MaxMessageLength { get; set; }
        public int SharingConversations { get; set; }
        public int HeartBeatInterval { get; set; }
        public int BatchHeartbeat { get; set; }
        public int BatchInterval { get; set; }
        public int BatchSize { get; set; }
        public int CLWLChannelPriority { get; set; }
        public int CLWLChannelRank { get; set; }
        public int CLWLChannelWeight { get; set; }
        public int ChannelMonitoring { get; set; }
        public int ChannelStatistics { get; set; }
        public int ClientChannelWeight { get; set; }
        public int ConnectionAffinity { get; set; }
        public int DataConversion { get; set; }
        public int DiscInterval { get; set; }
        public int ExitDataLength { get; set; }
        public int ExitNameLength { get; set; }
        public ArrayList HdrCompList { get; set; }
        public ArrayList MsgCompList { get; set; }
        public int LongRetryCount { get; set; }
        public int LongRetryInterval { get; set; }
        public int ShortRetryCount { get; set; }
        public int ShortRetryInterval { get; set; }
        public byte[] MCAName { get; set; }
        public byte[] MCASecurityID { get; set; }
        public int MCAType { get; set; }
        public byte[] MCAUserIdentifier { get; set; }
        public int MaxInstances { get; set; }
        public int MaxInstancesPerClient { get; set; }
        public byte[] ModeName { get; set; }
        public int MsgRetryCount { get; set; }
        public byte[] MsgRetryExit { get; set; }
        public int MsgRetryInterval { get; set; }
        public byte[] MsgRetryUserData { get; set; }
        public int NetworkPriority { get; set; }
        public int NonPersistentMsgSpeed { get; set; }
        public int PropertyControl { get; set; }
        public int PutAuthority { get; set; }
        public string ReceiveExit { get; set; }
        public IntPtr ReceiveExitPtr { get; set; }
        public int ReceiveExitsDefined { get; set; }
        public IntPtr ReceiveUserDataPtr { get; set; }
        public string[] ReceiveUserDatas { get; set; }
        public byte[] RemotePassword { get; set; }
        public byte[] RemoteSecurityID { get; set; }
        public byte[] RemoteUserIdentifier { get; set; }
        public string SSLCipherSpec { get; set; }
        public int SSLClientAuth { get; set; }
        public string SSLPeerName { get; set; }
        public string SecurityExit { get; set; }
        public string SecurityUserData { get; set; }
        public string SendExit { get; set; }
        public IntPtr SendExitPtr { get; set; }
        public int SendExitsDefined { get; set; }
        public IntPtr SendUserDataPtr { get; set; }
        public string[] SendUserDatas { get; set; }
        public int SeqNumberWrap { get; set; }
        public int StrucLength { get; set; }
        public byte[] TPName { get; set; }
        public byte[] XmitQName { get; set; }
    }

    /// <summary>Callback descriptor of MQCB.</summary>
    public class MQCBD
    {
        public IBM.WMQ.Nmqi.MQConsumer mqConsumer;

        public int CallbackType { get; set; }
        public int Options { get; set; }
    }

    /// <summary>Callback context handed to a consumer.</summary>
    public class MQCBC
    {
        public int CallType { get; set; }
        public int CompCode { get; set; }
        public int Reason { get; set; }
        public int DataLength { get; set; }
    }

    /// <summary>Control options of MQCTL.</summary>
    public class MQCTLO
    {
    }

    /// <summary>Status returned by MQSTAT.</summary>
    public class MQAsyncStatus
    {
        public int CompCode { get; set; }
        public int Reason { get; set; }
        public int PutSuccessCount { get; set; }
        public int PutWarningCount { get; set; }
        public int PutFailureCount { get; set; }
        public int ObjectType { get; set; }
        public string ObjectName { get; set; }
        public string ObjectQMgrName { get; set; }
        public string ResolvedObjectName { get; set; }
        public string ResolvedObjectQMgrName { get; set; }
    }

    /// <summary>An LDAP authentication-information record (client SSL settings); kept, not used.</summary>
    public class MQAuthenticationInformationRecord
    {
        public string AuthInfoConnName { get; set; }
        public string LDAPUserName { get; set; }
        public string LDAPPassword { get; set; }
    }
}
