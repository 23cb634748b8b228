using System;
using System.ServiceModel;

using IBM.XMS.WCF.NLS;

namespace IBM.XMS.WCF
{
    /// <summary>
    /// Generates a 24 byte request Id consisting of a 16 byte root followed by an 8 byte request count
    /// </summary>
    public class RequestIdGenerator
    {
        static readonly TraceHelper trace_ = new TraceHelper(typeof(RequestIdGenerator));

        /// <summary>
        /// 16 byte root for generating MsgId
        /// </summary>
        private byte[] root_;

        /// <summary>
        /// Request Id root as a string
        /// </summary>
        private string rootStr_;

        /// <summary>
        /// Cumulative count of request
        /// </summary>
        private ulong request_;

        /// <summary>
        /// Constructor for generating requestId
        /// </summary>
        public RequestIdGenerator()
        {
            if (trace_.EntryEnabled) trace_.Entry("<init>RequestIdGenerator()");

            // The random 16-byte root keeps IDs from different generator instances apart, and the
            // counter keeps IDs from the same instance apart.
            root_        = Guid.NewGuid().ToByteArray();

            if (root_ == null || root_.Length != 16)
            {
                FFDCHelper.WriteFFST("<init>RequestIdGenerator", "WCF002002", this, new Object[] { root_ });
            }
            rootStr_     = Bin2Hex(root_);

            if (trace_.EntryEnabled) trace_.Exit("<init>RequestIdGenerator()");
        }

        /// <summary>
        /// Get the root Id
        /// </summary>
        public string Root
        {
            get { return rootStr_; }
        }

        /// <summary>
        /// Generates and returns a new 24 byte MsgId
        /// </summary>
        /// <returns>the new request Id.</returns>
        public byte[] GetNewId()
        {
            if (trace_.EntryEnabled) trace_.Entry("GetNewId()");

            ulong currentRequest;
            lock (this)
            {
                // The counter is read and advanced under the lock so that threads calling at the
                // same time never get the same count.
                currentRequest = request_++;
            }

            byte[] id = new byte[24];
    
            root_.CopyTo(id,0);

            // BitConverter uses the machine's byte order. On little-endian hardware, count 1
            // becomes bytes 16 to 23 = 01 00 00 00 00 00 00 00.
            byte[] count = BitConverter.GetBytes(currentRequest);
            count.CopyTo(id, 16);

            if (trace_.EntryEnabled) trace_.Exit("GetNewId()",id);
            return id;
        }

        /// <summary>
        /// Generates a new 24 byte MsgId and returns it as a string
        /// </summary>
        public string GetNewIdAsString()
        {
            return Bin2Hex(GetNewId());
        }

        /// <summary>
        /// Returns a string representation of a request Id byte array.
        /// </summary>
        /// <param name="id">the byte representation of the request Id.</param>
        /// <returns>the string representation of the request Id.</returns>
        public static string Bin2Hex(byte[] id)
        {
            if (trace_.EntryEnabled) trace_.Entry("Bin2Hex(byte [ ])", new Object[] { id });

            String msgIdHex = null;
            if (id != null)
            {
                byte  b;
                // Each byte becomes two lowercase hex digits, high nibble first. For example, 0xA3
                // becomes "a3", so a 24-byte ID gives "ID:" followed by 48 characters.
                char[] hexChars = new char[id.Length * 2];
                for (int i = 0; i < id.Length; i++)
                {
                    b = (byte) (id[i] >> 4);
                    hexChars[i * 2] = (char) ((b > 9) ? 0x61 + (b - 10) : 0x30 + b);
                    b = (byte) (id[i] & 0xF);
                    hexChars[i * 2 + 1] = (char) ((b > 9) ? 0x61 + (b - 10) : 0x30 + b);
                }
                msgIdHex = "ID:" + new string(hexChars);
            }

            if (trace_.EntryEnabled) trace_.Exit("Bin2Hex(byte [ ])", msgIdHex);
            return msgIdHex;
        }

        /// <summary>
        /// Returns a byte representation of a request Id string.
        /// </summary>
        /// <param name="hex">the string representation of the request Id.</param>
        /// <returns>the byte representation of the request Id.</returns>
        public static byte[] Hex2Bin(string hex)
        {
            if (trace_.EntryEnabled) trace_.Entry("Hex2Bin(String)", new Object[] { hex });

            // A null or empty string gives a new 24-byte array rather than an exception.
            if (hex == null || hex.Length==0)
            {
                byte[] id = new byte[24];
                
                if (trace_.EntryEnabled) trace_.Exit("Hex2Bin(String)", id,1);
                return id;
            }
            else
            {
                int start_pos = 3;  // ID: is the start
                int length    = hex.Length - start_pos;

                // Only the exact form "ID:" followed by 48 hex characters is accepted, which is 24
                // bytes. That is the same form Bin2Hex produces for IDs from GetNewId.
                if (length != 48 || !hex.StartsWith("ID:"))
                {
                    Exception exception = ExceptionHelper.Create(typeof(CommunicationException), 
                        "BAD_MSGID_WCFCH0319", new Object[] { hex }, trace_, null);
                    if (trace_.EntryEnabled) trace_.throwBlock("Hex2Bin(String)", exception,1);
                    throw exception;
                }
                else
                {
                    length = length / 2;
                    byte[] id = new Byte[length];

                    try
                    {
                        for (int i = 0; i < length; i++)
                        {
                            string twoCharStr = hex.Substring(2 * i + start_pos, 2);
                            // Convert.ToByte accepts both upper- and lowercase hex digits. A
                            // non-hex pair throws, and the catch below turns that into the same
                            // BAD_MSGID error.
                            id[i] = Convert.ToByte(twoCharStr, 16);
                        }
                    }
                    catch (Exception e)
                    {
                        if (trace_.EntryEnabled) trace_.catchBlock("Hex2Bin(String)", e);

                        Exception exception = ExceptionHelper.Create(typeof(CommunicationException),
                        "BAD_MSGID_WCFCH0319", new Object[] { hex }, trace_, null, e);
                        if (trace_.EntryEnabled) trace_.throwBlock("Hex2Bin(String)", exception,2);
                        throw exception;
                    }

                    if (trace_.EntryEnabled) trace_.Exit("Hex2Bin(String)", id,2);
                    return id;
                }
            }
        }
    }
}
