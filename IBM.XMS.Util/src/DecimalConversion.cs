using System;

namespace IBM.XMS.Util
{
    /// <summary>
    /// Converts between a C# decimal and the (unscaled, scale) pair of an encoded big decimal.
    /// The unscaled value is a big-endian two's-complement integer in the fewest bytes that hold
    /// it (at least one), and the value is unscaled * 10^-scale.
    /// </summary>
    public sealed class DecimalConversion
    {
        private DecimalConversion()
        {
        }

        /// <summary>
        /// Replaces the multi-word integer in words (index 0 the least significant word) by its
        /// two's complement, i.e. its negation.
        /// </summary>
        public static void TwosComplement(int[] words)
        {
            bool carry = true;
            for (int i = 0; i < words.Length; i++)
            {
                words[i] = ~words[i];
                if (carry)
                {
                    words[i] = unchecked(words[i] + 1);
                    // The carry goes on only while the word wrapped round to zero.
                    carry = (words[i] == 0);
                }
            }
        }

        /// <summary>
        /// Splits a decimal into its unscaled two's-complement bytes and its scale.
        /// </summary>
        public static void PackageDecimal(decimal value, out byte[] unscaled, out int scale)
        {
            int[] bits = Decimal.GetBits(value);
            scale = (bits[3] >> 16) & 0xFF;
            int[] words = new int[] { bits[0], bits[1], bits[2], 0 };
            if (bits[3] < 0)
            {
                TwosComplement(words);
            }

            byte[] full = new byte[16];
            for (int i = 0; i < 4; i++)
            {
                ArrayUtil.WriteInt(full, (3 - i) * 4, words[i]);
            }

            // Leading bytes that only repeat the sign of the next byte are dropped.
            int start = 0;
            while (start < full.Length - 1 &&
                   ((full[start] == 0x00 && (full[start + 1] & 0x80) == 0) ||
                    (full[start] == 0xFF && (full[start + 1] & 0x80) != 0)))
            {
                start++;
            }
            unscaled = ArrayUtil.ReadBytes(full, start, full.Length - start);
        }

        /// <summary>
        /// Builds a decimal from unscaled two's-complement bytes and a scale.
        /// </summary>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// Thrown if the value cannot be represented by a C# decimal.
        /// </exception>
        public static decimal UnpackageDecimal(byte[] unscaled, int scale)
        {
            bool negative = (unscaled.Length > 0) && ((unscaled[0] & 0x80) != 0);

            // Sign-extend into whole words, least significant word first.
            int wordCount = Math.Max(4, (unscaled.Length + 3) / 4);
            int[] words = new int[wordCount];
            for (int i = 0; i < wordCount * 4; i++)
            {
                int index = unscaled.Length - 1 - i;
                int b = (index >= 0) ? unscaled[index] : (negative ? 0xFF : 0x00);
                words[i / 4] |= b << (8 * (i % 4));
            }
            if (negative)
            {
                TwosComplement(words);
            }
            for (int i = 3; i < wordCount; i++)
            {
                if (words[i] != 0)
                {
                    throw new ArgumentOutOfRangeException("unscaled", "The value does not fit in 96 bits.");
                }
            }

            if (scale >= 0)
            {
                // The decimal constructor rejects a scale above 28 with ArgumentOutOfRangeException.
                return new decimal(words[0], words[1], words[2], negative, (byte)Math.Min(scale, 255));
            }

            // A negative scale multiplies by a power of ten.
            decimal result = new decimal(words[0], words[1], words[2], negative, 0);
            try
            {
                for (int i = 0; i < -scale; i++)
                {
                    result = result * 10m;
                }
            }
            catch (OverflowException e)
            {
                throw new ArgumentOutOfRangeException("The value is too large for a decimal.", e);
            }
            return result;
        }
    }
}
