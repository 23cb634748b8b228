// Stand-in for the messaging engine (a server that can't be had): reading and writing the payload
// pieces the client's proxies put on the wire (ConnectionProxy.GetDestinationAddressAsBytes,
// GetSelectionCriteriaAsBytes, the Exception segment read by JFAPCommunicator.GetException).
using System;
using IBM.XMS.Util;
using IBM.XMS.SIB.Comms;

namespace IBM.XMS.SIB.Engine
{
    /// <summary>
    /// A failure the engine reports to the client as an Exception segment with this completion
    /// code (one of CommsConstants.SI_*).
    /// </summary>
    public class EngineException : Exception
    {
        private readonly short completionCode_;

        public EngineException(short completionCode, string message) : base(message)
        {
            completionCode_ = completionCode;
        }

        public short CompletionCode
        {
            get { return completionCode_; }
        }
    }

    /// <summary>
    /// A destination address as the client encodes it: ME uuid bytes, destination name, bus name.
    /// </summary>
    internal sealed class DestAddr
    {
        public byte[] MeUuid;
        public string Name;
        public string Bus;

        public override string ToString()
        {
            return Name + (Bus != null ? "@" + Bus : "");
        }
    }

    /// <summary>
    /// Selection criteria as the client encodes them: domain, discriminator (topic) and selector.
    /// </summary>
    internal sealed class Criteria
    {
        public short Domain;
        public string Discriminator;
        public string Selector;
    }

    internal static class Wire
    {
        public static string ReadString(IByteBuffer buf)
        {
            CommsString cs = new CommsString();
            cs.Decode(buf);
            return cs.String;
        }

        public static DestAddr ReadDestAddr(IByteBuffer buf)
        {
            DestAddr d = new DestAddr();
            short uuidLength = buf.ReadShort();
            d.MeUuid = new byte[uuidLength];
            if (uuidLength > 0)
            {
                buf.Read(d.MeUuid, 0, uuidLength);
            }
            d.Name = ReadString(buf);
            d.Bus = ReadString(buf);
            return d;
        }

        public static Criteria ReadCriteria(IByteBuffer buf)
        {
            Criteria c = new Criteria();
            c.Domain = buf.ReadShort();
            c.Discriminator = ReadString(buf);
            c.Selector = ReadString(buf);
            return c;
        }

        public static byte[] ReadBytes(IByteBuffer buf, int length)
        {
            byte[] bytes = new byte[length];
            if (length > 0)
            {
                buf.Read(bytes, 0, length);
            }
            return bytes;
        }

        public static IByteBuffer Make(int size)
        {
            return ByteBufferFactory.Instance.Make(size);
        }

        /// <summary>
        /// The payload of an Exception segment: depth 1, the completion code, and one data item
        /// holding the message.
        /// </summary>
        public static IByteBuffer ExceptionPayload(short completionCode, string message)
        {
            CommsString text = new CommsString(message);
            IByteBuffer buf = Make(2 + 2 + 2 + 2 + text.EncodingLength);
            buf.WriteShort((short)1);
            buf.WriteShort(completionCode);
            buf.WriteShort((short)1);
            buf.WriteShort(CommsConstants.DATAID_EXCEPTION_MESSAGE);
            text.Encode(buf);
            buf.Flip();
            return buf;
        }
    }
}
