using System;
using System.Text;
using System.Threading;

using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.WMQI
{
    /// <summary>
    /// The security plug-in that only exchanges protocol versions: it sends the Connect token
    /// (version and credentials, in the clear) and reads the broker's ConnectionUpdate token, whose
    /// version it returns. Both tokens are framed like every other segment:
    /// <code>
    /// Connect          : CA B1 | int L | int CONNECT_TOKEN           | int version | String userId | String password
    /// ConnectionUpdate : CA B1 | int L | int CONNECTION_UPDATE_TOKEN | int version | int rc (0 = accepted)
    /// </code>
    /// with String = int byte count (-1 for null) and UTF-8 bytes, all big-endian. It runs before
    /// the conversation's listener thread starts, so it reads the reply itself.
    /// </summary>
    internal class NoSecurity : Security
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(NoSecurity),
                                                                "XmsWmqi",
                                                                "IBM.XMS.NLS.CWSWIMessages");
        private static readonly NLSHelper nls = tc.NLSHelper;

        internal const int CONNECT_TOKEN = 0x52545443;            // "RTTC"
        internal const int CONNECTION_UPDATE_TOKEN = 0x52545455;  // "RTTU"
        private const ushort SEGMENT_MAGIC = 0xCAB1;
        private const int SEG_HDR_SIZE = 6;

        public int Authorize(IConversation conversation, Credentials credentials, long timeout)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Authorize", credentials);

            byte[] userId = Encode(credentials.UserId);
            byte[] password = Encode(credentials.Password);
            int bodyLength = 4 + 4 + 4 + Length(userId) + 4 + Length(password);

            byte[] token = new byte[SEG_HDR_SIZE + bodyLength];
            int offset = 0;
            ArrayUtil.WriteUShort(token, offset, SEGMENT_MAGIC); offset += 2;
            ArrayUtil.WriteInt(token, offset, bodyLength); offset += 4;
            ArrayUtil.WriteInt(token, offset, CONNECT_TOKEN); offset += 4;
            ArrayUtil.WriteInt(token, offset, (BaseConfig.MAJOR_VERSION << 16) | BaseConfig.MINOR_VERSION); offset += 4;
            offset = WriteString(token, offset, userId);
            WriteString(token, offset, password);

            conversation.Send(ByteBufferFactory.Instance.Make(token));

            // No reply within the timeout closes the conversation, which ends the read below.
            bool timedOut = false;
            IByteBuffer reply;
            using (Timer timer = new Timer(delegate(object state) { timedOut = true; conversation.Close(); },
                                           null, timeout, Timeout.Infinite))
            {
                try
                {
                    reply = new SegmentReader(conversation, 12).Get();
                }
                catch (Exception e)
                {
                    if (!timedOut) throw;
                    throw new SIAuthenticationException(nls.FormatResString("CONNECTION_FAILED_CWSWI0001", new object[] { }), e);
                }
            }

            byte[] update = reply.ByteArray;
            int version = ArrayUtil.ReadInt(update, SEG_HDR_SIZE + 4);
            if (ArrayUtil.ReadInt(update, SEG_HDR_SIZE) != CONNECTION_UPDATE_TOKEN || ArrayUtil.ReadInt(update, SEG_HDR_SIZE + 8) != 0)
            {
                throw new SIAuthenticationException(nls.FormatResString("CONNECTION_FAILED_CWSWI0001", new object[] { }));
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "Authorize", version);
            return version;
        }

        private static byte[] Encode(string s)
        {
            return s == null ? null : Encoding.UTF8.GetBytes(s);
        }

        private static int Length(byte[] b)
        {
            return b == null ? 0 : b.Length;
        }

        private static int WriteString(byte[] buffer, int offset, byte[] s)
        {
            ArrayUtil.WriteInt(buffer, offset, s == null ? -1 : s.Length);
            if (s != null) ArrayUtil.WriteBytes(buffer, offset + 4, s);
            return offset + 4 + Length(s);
        }
    }
}
