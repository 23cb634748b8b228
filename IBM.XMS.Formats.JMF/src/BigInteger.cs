using System;

namespace IBM.XMS.Util
{
    /// <summary>
    /// An immutable integer of any size, held as a reference (callers keep it in fields that may be
    /// null, in Hashtable keys and in object slots). The arithmetic is System.Numerics.BigInteger's;
    /// the byte form is the big-endian two's complement form of the JMF encoding: the fewest bytes
    /// that hold the value and its sign (BitLength / 8 + 1 bytes).
    /// </summary>
    public sealed class BigInteger : IComparable
    {
        public static readonly BigInteger Zero = new BigInteger(System.Numerics.BigInteger.Zero);

        public static readonly BigInteger One = new BigInteger(System.Numerics.BigInteger.One);

        private readonly System.Numerics.BigInteger value_;

        private BigInteger(System.Numerics.BigInteger value)
        {
            value_ = value;
        }

        /// <summary>
        /// Builds the value from its big-endian two's complement bytes, as written by ToByteArray.
        /// </summary>
        public BigInteger(byte[] bytes)
        {
            if (bytes == null)
                throw new ArgumentNullException("bytes");
            if (bytes.Length == 0)
                throw new FormatException("Zero length BigInteger");

            byte[] littleEndian = new byte[bytes.Length];
            for (int i = 0; i < bytes.Length; i++)
                littleEndian[i] = bytes[bytes.Length - 1 - i];
            value_ = new System.Numerics.BigInteger(littleEndian);
        }

        public BigInteger(BigInteger other)
        {
            value_ = other.value_;
        }

        public static BigInteger ValueOf(long value)
        {
            return new BigInteger(new System.Numerics.BigInteger(value));
        }

        /// <summary>
        /// The big-endian two's complement bytes of the value, the fewest that hold it with its
        /// sign; for example 127 gives 7F, 128 gives 00 80 and -129 gives FF 7F.
        /// </summary>
        public byte[] ToByteArray()
        {
            byte[] littleEndian = value_.ToByteArray();
            byte[] bytes = new byte[littleEndian.Length];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = littleEndian[littleEndian.Length - 1 - i];
            return bytes;
        }

        /// <summary>
        /// The number of bits of the value without its sign bit: of the value itself when it is not
        /// negative, of -value-1 when it is. Zero and -1 have a bit length of 0.
        /// </summary>
        public int BitLength
        {
            get
            {
                System.Numerics.BigInteger magnitude = value_.Sign < 0 ? -value_ - 1 : value_;
                int bits = 0;
                while (!magnitude.IsZero)
                {
                    magnitude >>= 1;
                    bits++;
                }
                return bits;
            }
        }

        /// <summary>
        /// The low 32 bits of the value, as two's complement.
        /// </summary>
        public int ToInt()
        {
            return (int)ToLong();
        }

        /// <summary>
        /// The low 64 bits of the value, as two's complement; a value outside the range of a long
        /// wraps around as long arithmetic does.
        /// </summary>
        public long ToLong()
        {
            System.Numerics.BigInteger low = value_ & ulong.MaxValue;
            return unchecked((long)(ulong)low);
        }

        public BigInteger Add(BigInteger other)
        {
            return new BigInteger(value_ + other.value_);
        }

        public BigInteger Subtract(BigInteger other)
        {
            return new BigInteger(value_ - other.value_);
        }

        public int CompareTo(object other)
        {
            return value_.CompareTo(((BigInteger)other).value_);
        }

        public override bool Equals(object other)
        {
            BigInteger that = other as BigInteger;
            return that != null && value_.Equals(that.value_);
        }

        public override int GetHashCode()
        {
            return value_.GetHashCode();
        }

        public override string ToString()
        {
            return value_.ToString();
        }

        public static implicit operator BigInteger(long value)
        {
            return new BigInteger(new System.Numerics.BigInteger(value));
        }

        public static BigInteger operator +(BigInteger a, BigInteger b)
        {
            return new BigInteger(a.value_ + b.value_);
        }

        public static BigInteger operator -(BigInteger a, BigInteger b)
        {
            return new BigInteger(a.value_ - b.value_);
        }

        public static BigInteger operator *(BigInteger a, BigInteger b)
        {
            return new BigInteger(a.value_ * b.value_);
        }

        /// <summary>
        /// Division truncates toward zero and a zero divisor throws DivideByZeroException, as for
        /// long.
        /// </summary>
        public static BigInteger operator /(BigInteger a, BigInteger b)
        {
            return new BigInteger(System.Numerics.BigInteger.Divide(a.value_, b.value_));
        }

        /// <summary>
        /// The remainder takes the sign of the dividend, as for long.
        /// </summary>
        public static BigInteger operator %(BigInteger a, BigInteger b)
        {
            return new BigInteger(System.Numerics.BigInteger.Remainder(a.value_, b.value_));
        }

        public static BigInteger operator -(BigInteger a)
        {
            return new BigInteger(-a.value_);
        }

        public static BigInteger operator ++(BigInteger a)
        {
            return new BigInteger(a.value_ + 1);
        }

        public static bool operator ==(BigInteger a, BigInteger b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
                return false;
            return a.value_ == b.value_;
        }

        public static bool operator !=(BigInteger a, BigInteger b)
        {
            return !(a == b);
        }

        public static bool operator <(BigInteger a, BigInteger b)
        {
            return a.value_ < b.value_;
        }

        public static bool operator >(BigInteger a, BigInteger b)
        {
            return a.value_ > b.value_;
        }

        public static bool operator <=(BigInteger a, BigInteger b)
        {
            return a.value_ <= b.value_;
        }

        public static bool operator >=(BigInteger a, BigInteger b)
        {
            return a.value_ >= b.value_;
        }
    }
}
