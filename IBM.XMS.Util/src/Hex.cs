using System;
using System.Text;

namespace IBM.XMS.Util
{
    /// <summary>
    /// Hexadecimal renderings of byte and int arrays for messages, trace and dumps.
    /// </summary>
    public sealed class Hex
    {
        private const int BYTES_PER_LINE = 16;

        private Hex()
        {
        }

        /// <summary>
        /// Two hex characters per byte, e.g. {0x0a, 0xff} gives "0aff". A null array gives "null".
        /// </summary>
        public static string ToString(byte[] bytes)
        {
            if (bytes == null)
            {
                return "null";
            }
            StringBuilder sb = new StringBuilder(bytes.Length * 2);
            BinToHex.Convert(bytes, 0, bytes.Length, sb);
            return sb.ToString();
        }

        /// <summary>
        /// Eight hex characters per int, most significant first, e.g. {256} gives "00000100".
        /// </summary>
        public static string ToString(int[] values)
        {
            if (values == null)
            {
                return "null";
            }
            byte[] bytes = new byte[values.Length * ArrayUtil.INT_SIZE];
            for (int i = 0; i < values.Length; i++)
            {
                ArrayUtil.WriteInt(bytes, i * ArrayUtil.INT_SIZE, values[i]);
            }
            return ToString(bytes);
        }

        /// <summary>
        /// A dump of length bytes from offset: one line per 16 bytes with the offset, the bytes in
        /// hex in groups of four, and the printable ASCII characters ('.' for the others).
        /// </summary>
        public static string DumpString(byte[] bytes, int offset, int length)
        {
            StringBuilder sb = new StringBuilder();
            for (int line = 0; line < length; line += BYTES_PER_LINE)
            {
                int count = Math.Min(BYTES_PER_LINE, length - line);
                sb.Append(line.ToString("X8")).Append(": ");
                for (int i = 0; i < BYTES_PER_LINE; i++)
                {
                    if (i < count)
                    {
                        BinToHex.Convert(bytes, offset + line + i, 1, sb);
                    }
                    else
                    {
                        sb.Append("  ");
                    }
                    if (i % 4 == 3)
                    {
                        sb.Append(' ');
                    }
                }
                sb.Append(" |");
                for (int i = 0; i < count; i++)
                {
                    byte b = bytes[offset + line + i];
                    sb.Append((b >= 0x20 && b < 0x7f) ? (char)b : '.');
                }
                sb.Append('|').Append(Environment.NewLine);
            }
            return sb.ToString();
        }
    }
}
