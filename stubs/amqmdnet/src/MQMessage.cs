// Stand-in for the outside queue-manager client library (amqmdnet): the message of the object API,
// a byte buffer with a read/write position and the descriptor fields as properties.
using System;
using System.IO;
using System.Text;

namespace IBM.WMQ
{
    /// <summary>
    /// Message data with a cursor (DataOffset). Integers follow Encoding; strings follow CharacterSet.
    /// </summary>
    public class MQMessage
    {
        private byte[] buffer = new byte[0];
        private int length;
        private int position;

        public MQMessage()
        {
            Version = MQC.MQMD_VERSION_1;
            Report = MQC.MQRO_NONE;
            MessageType = MQC.MQMT_DATAGRAM;
            Expiry = MQC.MQEI_UNLIMITED;
            Feedback = MQC.MQFB_NONE;
            Encoding = MQC.MQENC_NATIVE;
            CharacterSet = 1208;
            Format = MQC.MQFMT_NONE;
            Priority = MQC.MQPRI_PRIORITY_AS_Q_DEF;
            Persistence = MQC.MQPER_PERSISTENCE_AS_Q_DEF;
            MessageId = new byte[24];
            CorrelationId = new byte[MQC.MQ_CORREL_ID_LENGTH];
            GroupId = new byte[24];
            ReplyToQueueName = "";
            ReplyToQueueManagerName = "";
            UserId = "";
            AccountingToken = "";
            ApplicationIdData = "";
            ApplicationOriginData = "";
            PutApplicationName = "";
            MessageSequenceNumber = 1;
        }

        public int Version { get; set; }
        public int Report { get; set; }
        public int MessageType { get; set; }
        public int Expiry { get; set; }
        public int Feedback { get; set; }
        public int Encoding { get; set; }
        public int CharacterSet { get; set; }
        public string Format { get; set; }
        public int Priority { get; set; }
        public int Persistence { get; set; }
        public byte[] MessageId { get; set; }
        public byte[] CorrelationId { get; set; }
        public int BackoutCount { get; set; }
        public string ReplyToQueueName { get; set; }
        public string ReplyToQueueManagerName { get; set; }
        public string UserId { get; set; }
        /// <summary>
        /// The account token is a string here, while the library's MQMessage.AccountingToken is a
        /// byte array. ToDescriptor stores it as ASCII, zero-filled or cut to 32 bytes, and
        /// FromDescriptor trims the trailing zeros again.
        /// </summary>
        public string AccountingToken { get; set; }
        public string ApplicationIdData { get; set; }
        public int PutApplicationType { get; set; }
        public string PutApplicationName { get; set; }
        public DateTime PutDateTime { get; set; }
        public string ApplicationOriginData { get; set; }
        public byte[] GroupId { get; set; }
        public int MessageSequenceNumber { get; set; }
        public int Offset { get; set; }
        public int MessageFlags { get; set; }
        public int OriginalLength { get; set; }

        /// <summary>Total length of the message data.</summary>
        public int MessageLength
        {
            get { return length; }
        }

        /// <summary>Bytes left to read from the current position.</summary>
        public int DataLength
        {
            get { return length - position; }
        }

        /// <summary>The read/write position.</summary>
        public int DataOffset
        {
            get { return position; }
            set
            {
                if (value < 0 || value > length) throw new MQException(MQC.MQCC_FAILED, MQC.MQRC_UNEXPECTED_ERROR);
                position = value;
            }
        }

        public void ClearMessage()
        {
            buffer = new byte[0];
            length = 0;
            position = 0;
        }

        public void Seek(int pos)
        {
            DataOffset = pos;
        }

        public void SkipBytes(int n)
        {
            DataOffset = position + n;
        }

        private bool Reversed
        {
            get { return (Encoding & MQC.MQENC_INTEGER_MASK) != MQC.MQENC_INTEGER_NORMAL; }
        }

        private System.Text.Encoding TextEncoding
        {
            get { return Ccsid.GetEncoding(CharacterSet); }
        }

        private void Need(int count)
        {
            if (count < 0 || position + count > length) throw new EndOfStreamException();
        }

        public byte[] ReadBytes(int count)
        {
            Need(count);
            byte[] b = new byte[count];
            Array.Copy(buffer, position, b, 0, count);
            position += count;
            return b;
        }

        public void ReadFully(ref byte[] b, int off, int len)
        {
            Need(len);
            Array.Copy(buffer, position, b, off, len);
            position += len;
        }

        public int ReadInt()
        {
            byte[] b = ReadBytes(4);
            if (Reversed) return b[0] | b[1] << 8 | b[2] << 16 | b[3] << 24;
            return b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3];
        }

        public void Write(byte[] b)
        {
            Write(b, 0, b.Length);
        }

        public void Write(byte[] b, int off, int len)
        {
            int end = position + len;
            if (end > buffer.Length)
            {
                byte[] bigger = new byte[Math.Max(end, buffer.Length * 2 + 16)];
                Array.Copy(buffer, bigger, length);
                buffer = bigger;
            }
            Array.Copy(b, off, buffer, position, len);
            position = end;
            if (end > length) length = end;
        }

        public void WriteInt(int i)
        {
            byte[] b = Reversed
                ? new byte[] { (byte)i, (byte)(i >> 8), (byte)(i >> 16), (byte)(i >> 24) }
                : new byte[] { (byte)(i >> 24), (byte)(i >> 16), (byte)(i >> 8), (byte)i };
            Write(b);
        }

        /// <summary>Writes the string in the message's character set.</summary>
        public void WriteString(string s)
        {
            Write(TextEncoding.GetBytes(s ?? ""));
        }

        /// <summary>Writes each character as two bytes, in the integer byte order of the message.</summary>
        public void WriteChars(string s)
        {
            Write((Reversed ? System.Text.Encoding.Unicode : System.Text.Encoding.BigEndianUnicode).GetBytes(s ?? ""));
        }

        // ---- conversion to and from the queue manager's descriptor ----

        internal byte[] GetData()
        {
            byte[] b = new byte[length];
            Array.Copy(buffer, b, length);
            return b;
        }

        internal void SetData(byte[] data)
        {
            buffer = data ?? new byte[0];
            length = buffer.Length;
            position = 0;
        }

        internal MQMessageDescriptor ToDescriptor()
        {
            MQMessageDescriptor md = new MQMessageDescriptor();
            md.Version = Version;
            md.Report = Report;
            md.MsgType = MessageType;
            md.Expiry = Expiry;
            md.Feedback = Feedback;
            md.Encoding = Encoding;
            md.CodedCharacterSetId = CharacterSet;
            md.Format = QmConnection.PadBytes(Format, MQC.MQ_FORMAT_LENGTH);
            md.Priority = Priority;
            md.Persistence = Persistence;
            md.MsgId = Id(MessageId);
            md.CorrelId = Id(CorrelationId);
            md.BackoutCount = BackoutCount;
            md.ReplyToQueue = QmConnection.PadBytes(ReplyToQueueName, MQC.MQ_Q_NAME_LENGTH);
            md.ReplyToQueueMgr = QmConnection.PadBytes(ReplyToQueueManagerName, MQC.MQ_Q_MGR_NAME_LENGTH);
            md.UserID = QmConnection.PadBytes(UserId, 12);
            md.AccountingToken = Fixed(System.Text.Encoding.ASCII.GetBytes(AccountingToken ?? ""), 32);
            md.ApplIdentityData = QmConnection.PadBytes(ApplicationIdData, 32);
            md.PutApplType = PutApplicationType;
            md.PutApplName = QmConnection.PadBytes(PutApplicationName, MQC.MQ_PUT_APPL_NAME_LENGTH);
            md.PutDate = System.Text.Encoding.ASCII.GetBytes(PutDateTime.ToUniversalTime().ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture));
            md.PutTime = System.Text.Encoding.ASCII.GetBytes(PutDateTime.ToUniversalTime().ToString("HHmmssff", System.Globalization.CultureInfo.InvariantCulture));
            md.ApplOriginData = QmConnection.PadBytes(ApplicationOriginData, 4);
            md.GroupID = Id(GroupId);
            md.MsgSequenceNumber = MessageSequenceNumber;
            md.Offset = Offset;
            md.MsgFlags = MessageFlags;
            md.OriginalLength = OriginalLength;
            return md;
        }

        internal void FromDescriptor(MQMessageDescriptor md)
        {
            Version = md.Version;
            Report = md.Report;
            MessageType = md.MsgType;
            Expiry = md.Expiry;
            Feedback = md.Feedback;
            Encoding = md.Encoding;
            CharacterSet = md.CodedCharacterSetId;
            Format = System.Text.Encoding.ASCII.GetString(md.Format);
            Priority = md.Priority;
            Persistence = md.Persistence;
            MessageId = (byte[])md.MsgId.Clone();
            CorrelationId = (byte[])md.CorrelId.Clone();
            BackoutCount = md.BackoutCount;
            ReplyToQueueName = QmConnection.Trim(md.ReplyToQueue);
            ReplyToQueueManagerName = QmConnection.Trim(md.ReplyToQueueMgr);
            UserId = QmConnection.Trim(md.UserID);
            AccountingToken = System.Text.Encoding.ASCII.GetString(md.AccountingToken).TrimEnd('\0');
            ApplicationIdData = QmConnection.Trim(md.ApplIdentityData);
            PutApplicationType = md.PutApplType;
            PutApplicationName = QmConnection.Trim(md.PutApplName);
            DateTime put;
            if (DateTime.TryParseExact(QmConnection.Trim(md.PutDate) + QmConnection.Trim(md.PutTime), "yyyyMMddHHmmssff",
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AssumeUniversal, out put))
            {
                PutDateTime = put;
            }
            ApplicationOriginData = QmConnection.Trim(md.ApplOriginData);
            GroupId = (byte[])md.GroupID.Clone();
            MessageSequenceNumber = md.MsgSequenceNumber;
            Offset = md.Offset;
            MessageFlags = md.MsgFlags;
            OriginalLength = md.OriginalLength;
        }

        private static byte[] Fixed(byte[] b, int len)
        {
            byte[] r = new byte[len];
            Array.Copy(b, r, Math.Min(len, b.Length));
            return r;
        }

        private static byte[] Id(byte[] b)
        {
            return Fixed(b ?? new byte[0], 24);
        }
    }
}
