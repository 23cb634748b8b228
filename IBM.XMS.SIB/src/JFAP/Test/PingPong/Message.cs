using System;
using System.Threading;
using IBM.XMS.Util;

// This class defines a message that gets passed along from client to
// server and then back to the client.


namespace IBM.XMS.SIB.JFAP.Test.PingPong
{
    /// <summary>
    /// JFAP Message encapsulating a block of binary data.
    /// This struct handles Message IDs in the range: 0-65,535
    /// </summary>
    class Message
    {
        public enum Type { IntType, 
            ShortType, 
            LongType, 
            TextType}

        #region defines

        /// <summary>
        /// Layout: id at 0, priority at 4, type at 8, then the payload at 12. For text, a byte
        /// count sits at 12 and UTF-16LE characters start at 16.
        /// </summary>
        private const int idOffset_ = 0;
        private const int priorityOffset_ = 4;
        private const int typeOffset_ = 8;
        private const int textLenOffset_ = 12;
        private const int simpleDataOffset_ = 12;
        private const int textOffset_ = 16;
        private const int headerLen_ = 12;
        #endregion
        // unique number for this message
        private int msgNum_;
        // priority of this message
        private int priority_;
        // type of message this object contains
        private Type type_;
        // data value
        private int    intVal_;
        private short  shortVal_;
        private long   longVal_;
        private string strVal_;

        private static int lastMsgNum_ = 0;

        private Message()
        {
            // Every constructed message gets a new id from a process-wide counter, while decoded
            // messages keep the id from the wire.
            msgNum_ = Interlocked.Increment(ref lastMsgNum_);
        }

        /// <summary>
        /// msgNum_
        /// </summary>
        public int IdNumber
        {
            get { return msgNum_; }
        }

        /// <summary>
        /// priority_
        /// </summary>
        public int Priority
        {
            get { return priority_; }
        }

        /// <summary>
        /// Decodes/unpacks/represents a region of a buffer as a Message.
        /// </summary>
        /// <param name="encodedMsg"></param>
        /// <param name="offset"></param>
        /// <param name="len"></param>
        public Message(byte[] encodedMsg, int offset, int len)
        {
            if (encodedMsg == null)
                throw new ArgumentNullException("encodedMsg == null");

            int bufLen = encodedMsg.Length;

            // The input needs at least the 12-byte header inside the buffer. Payload reads past
            // the header are not range-checked here.
            if ((offset + len) > encodedMsg.Length)
                throw new ArgumentOutOfRangeException();
            if (len < headerLen_)
                throw new ArgumentOutOfRangeException();

            // decode message number and type
            msgNum_ = ArrayUtil.ReadInt(encodedMsg, offset + idOffset_);
            priority_ = ArrayUtil.ReadInt(encodedMsg, offset + priorityOffset_);
            type_ = (Type)ArrayUtil.ReadInt(encodedMsg, offset + typeOffset_);
            // An unknown type value leaves every payload field at its default.
            switch (type_)
            {
                case Type.IntType:
                    intVal_ = ArrayUtil.ReadInt(encodedMsg, offset + simpleDataOffset_);
                    break;
                case Type.ShortType:
                    shortVal_ = ArrayUtil.ReadShort(encodedMsg, offset + simpleDataOffset_);
                    break;
                case Type.LongType:
                    longVal_ = ArrayUtil.ReadLong(encodedMsg, offset + simpleDataOffset_);
                    break;
                case Type.TextType:
                    // The byte count is halved to get characters, so an odd count drops its final
                    // byte.
                    offset += textLenOffset_;
                    int numBytes = ArrayUtil.ReadInt(encodedMsg, offset);
                    offset += 4;

                    // number of characters
                    int numChars = numBytes / 2;
                   
                    char[] chars = new char[numChars];
                    for (int i = 0; 
                        i < numChars;
                        i++)
                    {
                        // low byte
                        ushort c = encodedMsg[offset];
                        // high byte
                        c |= (ushort)((ushort)encodedMsg[offset+1] << 8);
                        // create char
                        chars[i] = (char) c;
                        // bump pointer
                        offset += 2;
                    }
                    
                    // finally create string
                    strVal_ = new String(chars);
                    break;
            }
        }

        /// <summary>
        /// Creates a new message.
        /// </summary>
        /// <param name="num">message contents (number)</param>
        public Message(int num, int priority)
            :this()
        {
            intVal_ = num;
            type_ = Type.IntType;
            priority_ = priority;
        }
        /// <summary>
        /// Creates a new message.
        /// </summary>
        /// <param name="shortNum">message contents (number)</param>
        public Message(short shortNum, int priority)
            :this()
        {
            shortVal_ = shortNum;
            type_ = Type.ShortType;
            priority_ = priority;
        }

        public Message(string text, int priority)
            :this()
        {
            strVal_ = text;
            type_ = Type.TextType;
            priority_ = priority;
        }

        public Message(long val, int priority)
            :this()
        {
            longVal_ = val;
            type_ = Type.LongType;
            priority_ = priority;
        }
        
        /// <summary>
        /// Returns true if this, encoded, object is equal to msg, encoded.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (this == obj)
                return true;

            Message that = obj as Message;
            if (that == null)
                return false;
            // Priority is not compared, so an echo sent back at a different priority still
            // matches.
            if (this.msgNum_ != that.msgNum_)
                return false;
            if (this.type_ != that.type_)
                return false;
            switch (this.type_)
            {
                case Type.IntType:
                    return this.intVal_ == that.intVal_;
                case Type.ShortType:
                    return this.shortVal_ == that.shortVal_;
                case Type.LongType:
                    return this.longVal_ == that.longVal_;
                case Type.TextType:
                    // A text message built by the generator always has a non-null string. A null
                    // one would throw here.
                    int len = this.strVal_.Length;
                    if (len != that.strVal_.Length)
                        return false;
                    return strVal_.Equals(that.strVal_);
            }

            // couldn't match any known type
			return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode ();
        }

        /// <summary>
        /// Returns this message encoded as an array of bytes.
        /// </summary>
        public byte[] EncodedForm
        {
            get
            {
                byte[] binary = null;
                switch (type_)
                {
                    case Type.IntType:
                        // The size is 16 bytes: a 12-byte header plus a 4-byte int.
                        binary = new byte[textOffset_];
                        ArrayUtil.WriteInt(binary, simpleDataOffset_, intVal_);
                        break;
                    case Type.ShortType:
                        binary = new byte[simpleDataOffset_ + 2]; // short is 2 bytes
                        ArrayUtil.WriteShort(binary, simpleDataOffset_, shortVal_);
                        break;
                    case Type.LongType:
                        binary = new byte[simpleDataOffset_ + 8]; // long is 8 bytes
                        ArrayUtil.WriteLong(binary, simpleDataOffset_, longVal_);
                        break;
                    case Type.TextType:
                        int numChars = strVal_.Length;
                        int byteLen = numChars * 2;
                        // A text message of 3 characters encodes to 12 + 6 + 4 = 22 bytes.
                        binary = new byte[textLenOffset_ + byteLen + 4];
                        ArrayUtil.WriteInt(binary, simpleDataOffset_, byteLen);
                        char[] chars = strVal_.ToCharArray();
                        int offset = textOffset_;
                        for(int i = 0;
                            i < numChars;
                            i++)
                        {
                            // turn this into an integer for bytewise
                            // manipulation
                            ushort c = chars[i];
                            binary[offset] = (byte)(c & 0xFF);
                            offset++;
                            binary[offset] = (byte)((c >> 8) & 0xFF);
                            offset++;
                        }
                        break;
                }
                // The header is written last, after the switch chooses the buffer size. An unknown
                // type leaves the buffer null, which makes these writes fail.
                ArrayUtil.WriteInt(binary, idOffset_, msgNum_);
                ArrayUtil.WriteInt(binary, priorityOffset_, priority_);
                ArrayUtil.WriteInt(binary, typeOffset_, (int)type_);
                          
                return binary;
            }
        }
    }
}
