using System;
using System.Text;

namespace IBM.XMS.Util
{
    	/// <summary>
	/// Utility class to convert from a byte array to a hex string
    	/// </summary>
	public sealed class BinToHex
	{
		private BinToHex() {}

		/* ------------------------------------------------------------------------- */
		/* Support for conversion to a string of hex character pairs for bytes       */
		/* ------------------------------------------------------------------------- */
		private static readonly char[] BIN2HEX =
			{ '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f' };

		/// <summary>
		/// Convert starting at bin[start] for length bytes to two-characters per byte,
		/// appending the result to the buffer.
		/// </summary>
		/// <param name="bin">the binary array containing bytes to be displayed</param>
		/// <param name="start">first byte to be displayed</param>
		/// <param name="length">number of bytes to be displayed (sequentially)</param>
		/// <param name="hex">StringBuilder into which hte result is appended</param>
		/// <returns>sum of the binary values mod 256</returns>
		public static int Convert(byte[] bin, int start, int length, StringBuilder hex) 
		{
			int sum = 0;

			// The loop covers bin[start] up to bin[start + length - 1]. A length of 0 appends
			// nothing and returns 0.
			for (int i = start, limit = start + length; i < limit; i++) 
			{
				byte b = bin[i];

				sum += b;
				// A byte is unsigned, so b / 16 is the high nibble and b % 16 the low nibble, both
				// in 0..15. For example, 0xAB appends 'a' and then 'b'.
				hex.Append(BIN2HEX[b / 16]);		// Note: force unsigned here
				hex.Append(BIN2HEX[b % 16]);		// or performance suffers 
			}
			// This is the plain total of the byte values. For example, bytes 0xFF and 0x02 return
			// 257.
			return sum;
		}
	}
}
