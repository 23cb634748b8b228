using System;
using System.IO;
using System.Text;

namespace IBM.XMS.Util
{
	/// <summary>
	/// Class UTF
	/// </summary>
	public sealed class UTF
	{
		/// <summary>
		/// Reads from the byte array the specified number 
		/// </summary>
		/// <param name="source">The byte array</param>
		/// <param name="fromBegin">The location in the byte array to read from</param>
		/// <param name="numBytes">The number of bytes to read</param>
		/// <returns></returns>
		public static string UTFToString(byte[] source, int fromBegin, int numBytes)
		{
			// One char per byte is the most the output can need, since every encoded char takes at
			// least one byte.
			char[] charArray = new char[numBytes];
			int charIndex = UTFToChars(source, fromBegin, charArray, 0, numBytes);

			return new string(charArray, 0, charIndex);
		}

		/// <summary>
		/// Reads from the byte array the specified number 
		/// </summary>
		/// <param name="source">The byte array</param>
		/// <param name="fromBegin">The location in the byte array to read from</param>
		/// <param name="numBytes">The number of bytes to read</param>
		/// <returns></returns>
		public static StringBuilder UTFToStringBuffer(byte[] source, int fromBegin, int numBytes)
		{
			char[] charArray = new char[numBytes];
			int charIndex = UTFToChars(source, fromBegin, charArray, 0, numBytes);

			return new StringBuilder(charIndex).Append(charArray, 0, charIndex);
		}

		/// <summary>
		/// Method UTFToChars
		/// </summary>
		/// <param name="source">ByteArray containing the input stream</param>
		/// <param name="fromBegin">Beginning location in inputBytes</param>
		/// <param name="target">CharArray used for destination</param>
		/// <param name="toBegin">Beginning location in charBuffer</param>
		/// <param name="numBytes">Total number in inputBytes to be converted</param> 
		/// <returns>The ending location in the character array</returns>
		public static int UTFToChars(byte[] source, int fromBegin, char[] target, int toBegin, int numBytes)
		{
			int fromEnd = fromBegin + numBytes;
			int b1, b2, b3;

			while (fromBegin < fromEnd)
			{
				// The cast to sbyte makes bytes 0x80 and above negative, so "b1 > 0" selects
				// exactly the single-byte ASCII range 0x01 to 0x7F.
				b1 = (sbyte) source[fromBegin++];

				// A raw zero byte is accepted as a char 0, although the encoder below never writes
				// one.
				if (b1 == 0)
					target[toBegin++] = (char) b1;
				else if (b1 > 0)
					target[toBegin++] = (char) b1;
				else if ((b1 & 0xE0) == 0xC0 && fromBegin < fromEnd)
				{
					b2 = (sbyte) source[fromBegin++];
					if ((b2 & 0xC0) != 0x80)
						throw new IOException();
					target[toBegin++] = (char) (((b1 & 0x1F) << 6) | (b2 & 0x3F));
				}
				else if ((b1 & 0xF0) == 0xE0 && fromBegin + 1 < fromEnd)
				{
					b2 = (sbyte) source[fromBegin++];
					b3 = (sbyte) source[fromBegin++];
					if ((b2 & 0xC0) != 0x80 || (b3 & 0xC0) != 0x80)
						throw new IOException();
					target[toBegin++] = (char) (((b1 & 0x0F) << 12) | ((b2 & 0x3F) << 6) | (b3 & 0x3F));
				}
				else
					throw new IOException();
			}
			// Returns the next free index in target, not the number of chars written, unless
			// toBegin started at 0.
			return toBegin;
		}

		/// <summary>
		/// Converts a string to a byte array, with UTF-8 encoding
		/// </summary>
		/// <param name="source">The string to be converted</param>
		/// <param name="target">The 8-bit unicode byte array in which to store the target</param>
		/// <param name="toBegin">Beginning index of target</param>
		public static void StringToUTF(string source, byte[] target, int toBegin)
		{
			CharsToUTF(source.ToCharArray(), 0, target, toBegin, source.Length);
		}

		/// <summary>
		/// Converts a string to a byte array, with UTF-8 encoding
		/// </summary>
		/// <param name="source">The string to be converted</param>
		/// <param name="target">The 8-bit unicode byte array in which to store the target</param>
		/// <param name="toBegin">Beginning index of target</param>
		public static void StringBufferToUTF(StringBuilder source, byte[] target, int toBegin)
		{
			char[] charArray = new char[source.Length];

			for (int i = 0, j = 0; i < charArray.Length; i++, j++)
				charArray[j] = source[i];

			CharsToUTF(charArray, 0, target, toBegin, charArray.Length);
		}

		/// <summary>
		/// Copy bytes from String to buf[], converting to UTF format.
		/// </summary>
		/// <param name="source">The characters to be converted</param>
		/// <param name="fromBegin">Beginning index of source</param>
		/// <param name="target">The 8-bit unicode byte array in which to store the target</param>
		/// <param name="toBegin">Beginning index of target</param>
		/// <param name="numChars">Number of characters in the source to convert to 8-bit unicode</param>
		public static void CharsToUTF(char[] source, int fromBegin, byte[] target, int toBegin, int numChars)
		{
			// target must have room for LengthUTF of the same chars; nothing here checks its size.
			int fromEnd = fromBegin + numChars;
			int characterAtIndex;		
				
			while (fromBegin < fromEnd)
			{
				characterAtIndex = source[fromBegin++];

				// Char 0 is sent to the two-byte branch as 0xC0 0x80, so the output never contains
				// a zero byte.
				if (characterAtIndex >= 0x0001 && characterAtIndex <= 0x007F)
					target[toBegin++] = (byte) characterAtIndex;
				else if (characterAtIndex > 0x07FF)
				{
					target[toBegin++] = (byte)(0xE0 | ((characterAtIndex >> 12) & 0x0F));
					target[toBegin++] = (byte)(0x80 | ((characterAtIndex >>  6) & 0x3F));
					target[toBegin++] = (byte)(0x80 | ((characterAtIndex >>  0) & 0x3F));
				}
				else
				{
					target[toBegin++] = (byte)(0xC0 | ((characterAtIndex >>  6) & 0x1F));
					target[toBegin++] = (byte)(0x80 | ((characterAtIndex >>  0) & 0x3F));
				}
			}
		}

		/// <summary>
		/// Returns the number of bytes the specified string takes in UTF format
		/// </summary>
		/// <param name="source">The String to be converted</param>
		/// <returns></returns>
		public static int LengthUTF(string source)
		{		
			return LengthUTF(source.ToCharArray(), 0, source.Length);
		}

		/// <summary>
		/// Returns the number of bytes the specified string takes in UTF format
		/// </summary>
		/// <param name="source">The String to be converted</param>
		/// <returns></returns>
		public static int LengthUTF(StringBuilder source)
		{
			char[] charArray = new char[source.Length];

			for (int i = 0, j = 0; i < charArray.Length; i++, j++)
				charArray[j] = source[i];

			return LengthUTF(charArray, 0, charArray.Length);
		}

		/// <summary>
		/// Returns the number of bytes the specified characters take in UTF format
		/// </summary>
		/// <param name="source">The characters to be converted</param>
		/// <param name="fromBegin">Beginning index of source</param>
		/// <param name="numChars">Number of characters in the source to convert to 8-bit unicode</param>
		/// <returns></returns>
		public static int LengthUTF(char[] source, int fromBegin, int numChars)
		{
			int fromEnd = fromBegin + numChars;
			int length = 0;
			
			while (fromBegin < fromEnd)
			{
				int characterAtIndex = source[fromBegin++];

				if (characterAtIndex >= 0x0001 && characterAtIndex <= 0x007F)
					length++;
				else if (characterAtIndex > 0x07FF)
					length += 3;
				else
					length += 2;
			}
			return length;
		}
	}
}
