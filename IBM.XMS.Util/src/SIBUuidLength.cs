/*
 * Holds a fixed-length identifier as a byte array and shows it as uppercase hexadecimal. The bytes
 * come from a new Guid, from given bytes or from a hexadecimal string. SIBUuid8 and SIBUuid12 fix
 * the length at 8 and 12 bytes. Equality compares bytes only between objects of exactly the same
 * runtime type, and the hash code and the string are each computed once and cached.
 */
using System;
using System.Text;

namespace IBM.XMS.Util
{
    [Serializable]
    public abstract class SIBUuidLength
    {
        private byte[] uuid_;
        /// <summary>
        /// Zero here means not yet computed, so an identifier whose bytes sum to zero is summed
        /// again on every call.
        /// </summary>
        private int hashcode_;
        private int stringLength_;
        private String str_;


        private static readonly char[] Nibble = new char[] {
													'0', '1', '2', '3',
													'4', '5', '6', '7',
													'8', '9', 'A', 'B',
													'C', 'D', 'E', 'F' };

        protected SIBUuidLength(int length)
        {
            // Use the Guid class to generate a Uuid.
            // We hash the bytes of the Guid to give a more even distribution of values, we don't
            // just use the first bytes.
            uuid_ = new byte[length];
            do
            {
                byte[] guidBytes = Guid.NewGuid().ToByteArray();
                DataHash.Hash(guidBytes, uuid_);
                //Check we didn't end up with all zeros - We must not have a Uuid with all zeros
            } while (length > 0 && BytesEqual(uuid_, new byte[length]));
        }

        protected SIBUuidLength(int length, byte[] bytes)
        {
            if (bytes == null)
                throw new ArgumentNullException("bytes");

            uuid_ = new byte[length];
            // Shorter input leaves the trailing bytes zero, and longer input is cut off: 5 bytes
            // given to an 8-byte identifier fill bytes 0 to 4 and leave 5 to 7 at zero.
            Array.Copy(bytes, 0, uuid_, 0, Math.Min(uuid_.Length, bytes.Length));
        }
     
        protected SIBUuidLength(int length, String uuidString)
        {
            if (uuidString == null)
                throw new ArgumentNullException("uuidString");

            uuid_ = new byte[length];
            StringBuilder sb = new StringBuilder(uuidString.Length, uuidString.Length);

            for (int i = 0; i < uuidString.Length; i++)
            {
                char c = uuidString[i];
                // Dashes are only separators, so "01-23" is read as "0123".
                if (c != '-')
                    sb.Append(c);
            }

            String str = sb.ToString();
            // Each pass takes two hex digits for one byte and stops when either the text or the
            // byte array runs out. "ABC" gives 0xAB, then the lone "C" is padded to "C0", giving
            // 0xC0.
            for (int i = 0, j = 0; j < str.Length && i < uuid_.Length; j += 2)
            {
                sb = new StringBuilder();
                sb.Append(str.Substring(j, 1));
                if (j + 1 < str.Length)
                    sb.Append(str.Substring(j + 1, 1));
                else
                    sb.Append("0");
                // Convert.ToByte with base 16 throws FormatException on a character that is not a
                // hex digit.
                uuid_[i++] = Convert.ToByte(sb.ToString(), 16);
            }
        }

        private static bool BytesEqual(byte[] first, byte[] second)
        {
            if (first.Length != second.Length)
                return false;
            for (int i = 0; i < first.Length; i++)
            {
                if (first[i] != second[i])
                    return false;
            }
            return true;
        }

        public byte[] ToByteArray()
        {
            return uuid_;
        }

        public override bool Equals(object obj)
        {
            bool rc = false;
            if (this == obj)
                rc = true;
            else if (obj != null && obj.GetType() == GetType())
                rc = BytesEqual(uuid_, ((SIBUuidLength)obj).uuid_);
            return rc;
        }

        public override int GetHashCode()
        {
            if (hashcode_ == 0)
            {
                int rc = 0;
                for (int i = 0; i < uuid_.Length; i++)
                {
                    // The hash is the plain sum of the byte values, so {1, 2, 3} hashes to 6.
                    rc += (int)uuid_[i];
                }
                hashcode_ = rc;
            }

            return hashcode_;
        }

        public int StringLength
        {
            get
            {
                // Each byte takes two hex characters, so 8 bytes give 16 characters.
                if (stringLength_ == 0)
                    stringLength_ = uuid_.Length * 2;

                return stringLength_;
            }
        }

        public override String ToString()
        {
            if (str_ == null)
            {
                char[] cbuf = new char[StringLength];
                // i advances twice for each byte, once inside the body and once in the loop
                // header. The high nibble comes first, so 0x3C becomes "3C".
                for (int i = 0, j = 0; i < cbuf.Length; i++)
                {
                    cbuf[i++] = Nibble[(uuid_[j] & 0xf0) >> 4];
                    cbuf[i] = Nibble[uuid_[j++] & 0x0f];
                }
                str_ = new String(cbuf);
            }
            return str_;
        }
    }

    [Serializable]
    public sealed class SIBUuid8 : SIBUuidLength
    {
        private static readonly int LENGTH = 8;
        private static readonly String zeroString_ = new SIBUuid8(new byte[LENGTH]).ToString();

        public SIBUuid8() : base(LENGTH) { }
        public SIBUuid8(byte[] bytes) : base(LENGTH, bytes) { }
        public SIBUuid8(String uuid) : base(LENGTH, uuid) { }
        public static String ZeroString { get { return zeroString_; } }
    }

    /// <summary>
    /// Follows the same pattern as SIBUuid8 but with 12 bytes, so its string is 24 hex characters
    /// long.
    /// </summary>
    public sealed class SIBUuid12 : SIBUuidLength
    {
        private static readonly int LENGTH = 12;
        private static readonly String zeroString_ = new SIBUuid12(new byte[LENGTH]).ToString();

        public SIBUuid12() : base(LENGTH) { }
        public SIBUuid12(byte[] bytes) : base(LENGTH, bytes) { }
        public SIBUuid12(String uuid) : base(LENGTH, uuid) { }
        public static String ZeroString { get { return zeroString_; } }
    }
}
