using System;
using System.Text;

namespace IBM.XMS.Util
{
	/// <summary>
	/// Common Array utility methods.
	/// </summary>
    /// <remarks>
    /// In C#, there is no unit between char and byte, so all of the necessary
    /// Byte[] methods are in this class.
    /// </remarks>
    public sealed class ArrayUtil
	{
        // Public constants used in getting information about various types.
        public const int BYTE_SIZE   = 1; 
        public const int CHAR_SIZE   = 2; 
        public const int SHORT_SIZE  = 2; 
        public const int INT_SIZE    = 4; 
        public const int LONG_SIZE   = 8; 
        public const int FLOAT_SIZE  = 4; 
        public const int DOUBLE_SIZE = 8; 



        /// <summary>
        /// No public constructor - prevents instantiation.
        /// </summary>
        private ArrayUtil ()
        {
        }
        

        /// <summary>
        /// Returns the Long encoded in the passed Byte[] at specified position.
        /// </summary>
        /// <param name="b">Long encoded as Byte array at specified position.
        /// </param>
        /// <param name="offset">Position to read Long from.</param>
        /// <returns>Long at specified position in Byte[]</returns>
        public static long ReadLong(byte[] b, int offset)
        {
            // Big-endian: the first byte is the most significant. Only the top byte is
            // sign-extended; every lower byte is masked with 0xff so its sign bits do not
            // overwrite the bytes above it.
            long l;
            // Handle sign extension from byte.
            l =  ((long)(sbyte)b[offset++]) << 56;
            // Without the mask, a byte of 0x80 or above would extend to ...FF80 and corrupt all
            // the higher bits.
            l |= ((sbyte)b[offset++] & 0xffL) << 48;
            l |= ((sbyte)b[offset++] & 0xffL) << 40;
            l |= ((sbyte)b[offset++] & 0xffL) << 32;
            l |= ((sbyte)b[offset++] & 0xffL) << 24;
            l |= ((sbyte)b[offset++] & 0xffL) << 16;
            l |= ((sbyte)b[offset++] & 0xffL) << 8;
            l |= ((sbyte)b[offset  ] & 0xffL); 

            return l;
        }
        

        /// <summary>
        /// Writes byte array representing Long value at specified position.
        /// </summary>
        /// <param name="b">Byte array to be modified at specified position.
        /// </param>
        /// <param name="offset">Position in Byte[] to be set with value.
        /// </param>
        /// <param name="value">Long value to be used to write to Byte[]
        ///</param>
        public static void WriteLong(byte[] b, int offset, long value)
        {
            // Writes 8 bytes from offset, most significant first, matching ReadLong; the array
            // needs offset+8 bytes or an IndexOutOfRangeException is thrown part-way through.
            b[offset++] = (byte)(value >> 56);
            b[offset++] = (byte)(value >> 48);
            b[offset++] = (byte)(value >> 40);
            b[offset++] = (byte)(value >> 32);
            b[offset++] = (byte)(value >> 24);
            b[offset++] = (byte)(value >> 16);
            b[offset++] = (byte)(value >> 8);
            b[offset] =   (byte)value;
        }
        
        
        /// <summary>
        /// Returns int at specified position in a Byte[].
        /// </summary>
        /// <param name="b">byte array containing int encoded at position.
        /// </param>
        /// <param name="offset">Offset within byte array of the int to read.
        /// </param>
        /// <returns>Int decoded at the offset position of the byte array.
        /// </returns>       
        public static int ReadInt(byte[] b, int offset)
        {
            int i;
            // Handle sign extension from byte.
            i =  ((int)(sbyte)b[offset++]) << 24;
            i |= ((sbyte)b[offset++] & 0xff) << 16;
            i |= ((sbyte)b[offset++] & 0xff) << 8;
            i |= ((sbyte)b[offset  ] & 0xff); 

            return i;
        }

        
        /// <summary>
        /// Returns int at specified position in a Byte[] of length bytes.
        /// </summary>
        /// <param name="b">byte array containing int encoded at position.
        /// </param>
        /// <param name="offset">Offset within byte array of the int to read.
        /// </param>
        /// <param name="length">Length of the int to return. 1 - 4 bytes.
        /// </param>
        /// <returns>Int decoded at the offset position of the byte array.
        /// </returns>
        public static int ReadInt(byte[] b, int offset, int length)
        {
            int i;
            // The value is read as signed in the given width. Example: length 2 with bytes FF 7F
            // gives -129. Lengths outside 1-4 return 0 without reading anything.
            switch ( length )
            {
                case 1:
                    i = ((int)((sbyte)b[offset]));
                    break;
                case 2:
                    // Handle sign extension from byte.
                    i =  ((int)(sbyte)b[offset++]) << 8;
                    i |= ((sbyte)b[offset  ] & 0xff); 
                    break;
                case 3:
                    // Handle sign extension from byte.
                    i =  ((int)(sbyte)b[offset++]) << 16;
                    i |= ((sbyte)b[offset++] & 0xff) << 8;
                    i |= ((sbyte)b[offset  ] & 0xff); 
                    break;
                case 4:
                    // Handle sign extension from byte.
                    i =  ((int)(sbyte)b[offset++]) << 24;
                    i |= ((sbyte)b[offset++] & 0xff) << 16;
                    i |= ((sbyte)b[offset++] & 0xff) << 8;
                    i |= ((sbyte)b[offset  ] & 0xff); 
                    break;
                default:
                    i = 0;
                    break;
            }

            return i;
        }


        /// <summary>
        /// Writes byte array representing Int value at specified position.
        /// </summary>
        /// <param name="b">Byte array to be modified at specified position.
        /// </param>
        /// <param name="offset">Position in Byte[] to be set with value.
        /// </param>
        /// <param name="value">Int value to be used to write to Byte[]
        ///</param>
        public static void WriteInt(byte[] b, int offset, int value)
        {
            // Example: 256 is written as 00 00 01 00.
            b[offset++] = (byte)(value >> 24);
            b[offset++] = (byte)(value >> 16);
            b[offset++] = (byte)(value >> 8);
            b[offset] =   (byte)value;
        }
        

        /// <summary>
        /// Returns int at specified position in a Byte[].
        /// </summary>
        /// <param name="b">byte array containing int encoded at position.
        /// </param>
        /// <param name="offset">Offset within byte array of the int to read.
        /// </param>
        /// <returns>Int decoded at the offset position of the byte array.
        /// </returns>
        public static uint ReadUInt(byte[] b, int offset)
        {
            uint i;
            // No sign extension is needed for unsigned values, so the byte is widened directly;
            // the & 0xff masks are no-ops on a byte.
            i =  ((uint)b[offset++]) << 24;
            i |= (uint)(b[offset++] & 0xff) << 16;
            i |= (uint)(b[offset++] & 0xff) << 8;
            i |= (uint)(b[offset  ] & 0xff); 

            return i;
        }

        
        /// <summary>
        /// Returns uint at specified position in a Byte[] of length bytes.
        /// </summary>
        /// <param name="b">byte array containing int encoded at position.
        /// </param>
        /// <param name="offset">Offset within byte array of the uint to read.
        /// </param>
        /// <param name="length">Length of the uint to return. 1 - 4 bytes.
        /// </param>
        /// <returns>Int decoded at the offset position of the byte array.
        /// </returns>
        public static uint ReadUInt(byte[] b, int offset, int length)
        {
            uint i;
            // Example: length 3 with bytes 01 00 00 gives 65536. Any other length returns 0.
            switch ( length )
            {
                case 1:
                    i = (uint)b[offset];
                    break;
                case 2:
                    i =  ((uint)b[offset++]) << 8;
                    i |= (uint)(b[offset  ] & 0xff); 
                    break;
                case 3:
                    i =  ((uint)b[offset++]) << 16;
                    i |= (uint)(b[offset++] & 0xff) << 8;
                    i |= (uint)(b[offset  ] & 0xff); 
                    break;
                case 4:
                    i =  ((uint)b[offset++]) << 24;
                    i |= (uint)(b[offset++] & 0xff) << 16;
                    i |= (uint)(b[offset++] & 0xff) << 8;
                    i |= (uint)(b[offset  ] & 0xff); 
                    break;
                default:
                    i = 0;
                    break;
            }

            return i;
        }


        /// <summary>
        /// Writes byte array representing Int value at specified position.
        /// </summary>
        /// <param name="b">Byte array to be modified at specified position.
        /// </param>
        /// <param name="offset">Position in Byte[] to be set with value.
        /// </param>
        /// <param name="value">Int value to be used to write to Byte[]
        ///</param>
        public static void WriteUInt(byte[] b, int offset, uint value)
        {
            b[offset++] = (byte)(value >> 24);
            b[offset++] = (byte)(value >> 16);
            b[offset++] = (byte)(value >> 8);
            b[offset] =   (byte)value;
        }
        

        /// <summary>
        /// Returns Short at specified position in a Byte[].
        /// </summary>
        /// <param name="b">byte array containing short encoded at position.
        /// </param>
        /// <param name="offset">Offset within byte array of the short to read.
        /// </param>
        /// <returns>Short decoded at the offset position of the byte array.
        /// </returns>       
        public static short ReadShort(byte[] b, int offset)
        {
            int i;
           
            // Handle sign extension from byte.
            i =  ((int)(sbyte)b[offset++]) << 8;
            i |= ((sbyte)b[offset  ] & 0xff); 

            // The result is assembled in an int and then narrowed. Example: bytes 80 00 give
            // -32768.
            return (short)i;
        }

        
        /// <summary>
        /// Writes byte array representing Short value at specified position.
        /// </summary>
        /// <param name="b">Byte array to be modified at specified position.
        /// </param>
        /// <param name="offset">Position in Byte[] to be set with value.
        /// </param>
        /// <param name="value">Short value to be used to write to Byte[]
        ///</param>
        public static void WriteShort(byte[] b, int offset, short value)
        {
            b[offset++] = (byte)(value >> 8);
            b[offset  ] = (byte)value;
        }


        /// <summary>
        /// Returns Short at specified position in a Byte[].
        /// </summary>
        /// <param name="b">byte array containing short encoded at position.
        /// </param>
        /// <param name="offset">Offset within byte array of the short to read.
        /// </param>
        /// <returns>Short decoded at the offset position of the byte array.
        /// </returns>       
        public static ushort ReadUShort(byte[] b, int offset)
        {
            uint i;       
            i =  ((uint)b[offset++]) << 8;
            i |= (uint)(b[offset  ] & 0xff); 

            return (ushort)i;
        }

        
        /// <summary>
        /// Writes byte array representing Short value at specified position.
        /// </summary>
        /// <param name="b">Byte array to be modified at specified position.
        /// </param>
        /// <param name="offset">Position in Byte[] to be set with value.
        /// </param>
        /// <param name="value">Short value to be used to write to Byte[]
        ///</param>
        public static void WriteUShort(byte[] b, int offset, ushort value)
        {
            b[offset++] = (byte)(value >> 8);
            b[offset  ] = (byte)value;
        }

          
        /// <summary>
        /// Returns the char encoded big-endian (2 bytes) at specified position in a Byte[].
        /// </summary>
        /// <param name="b">byte array containing char encoded at position.
        /// </param>
        /// <param name="offset">Offset within byte array of the char to read.
        /// </param>
        /// <returns>Char decoded at the offset position of the byte array.
        /// </returns>
        public static char ReadChar(byte[] b, int offset)
        {
            return (char)ReadUShort(b, offset);
        }


        /// <summary>
        /// Writes byte array representing Char value (2 bytes, big-endian) at specified position.
        /// </summary>
        /// <param name="b">Byte array to be modified at specified position.
        /// </param>
        /// <param name="offset">Position in Byte[] to be set with value.
        /// </param>
        /// <param name="value">Char value to be used to write to Byte[]
        ///</param>
        public static void WriteChar(byte[] b, int offset, char value)
        {
            WriteUShort(b, offset, (ushort)value);
        }

          
        /// <summary>
        /// Reads array of bytes from specified position.
        /// </summary>
        /// <remarks>
        /// This is to support methods such as Bytes.GetBytes(), which return
        /// an array of bytes where treating a byte array as a stream is
        /// appropriate.
        /// </remarks>
        /// <param name="b">The Bytes instance which will be operated upon.
        /// </param>
        /// <param name="offset">Offset to begin read.</param>
        /// <param name="length">Number of bytes to read.</param>
        /// <returns>Array of bytes at specified offset.</returns>
        public static byte[] ReadBytes(byte[] b, int offset, int length)
        {
            // Returns a copy, so changes to the result do not affect the source array; a negative
            // length throws.
            byte[] value = new byte[length];
            Array.Copy(b, offset, value, 0, length);
            return value;
        }
        

        /// <summary>
        /// Writes array of bytes at specified position.
        /// </summary>
        /// <remarks>
        /// This is to support methods such as Bytes.SetBytes(), which take an
        /// array of bytes where treating a byte array as a stream is
        /// appropriate.
        /// </remarks>
        /// <param name="offset">Offset to begin write.</param>
        /// <param name="value">Array to be written.</param>
        public static void WriteBytes(byte[] b, int offset, byte[] value)
        {
            // The whole of value is copied; b must have room for value.Length bytes from offset.
            Array.Copy(value, 0, b, offset, value.Length);
        }


        /// <summary>
        /// Reverses the sequence of the elements in a subrange of one-dimension 
        /// array.
        /// </summary>
        /// <remarks>
        /// This method is modelled after the Array.Reverse() static method in
        /// the System.Array class of the .NET framework.
        /// <br/>
        /// It is used by the XMS infrastructure to remain compatible
        /// with the Java equivalent.
        /// </remarks>
        /// <param name="array">
        /// The one-dimensional Array to reverse.
        /// </param>
        /// <param name="index">
        /// The starting index of the section to reverse.
        /// </param>
        /// <param name="length">
        /// The number of elements in the section to reverse.
        /// </param>
        public static void Reverse(Array array, long index, long length)
        {
            if (array == null)
            {
                throw new ArgumentNullException("array");
            }

            if (index < array.GetLowerBound(0))
            {
                throw new ArgumentOutOfRangeException("index");
            }

            if (length < 0)
            {
                throw new ArgumentOutOfRangeException("length");
            }

            // Example: a 10-element array with lower bound 0, index 7 and length 4 fails, because
            // only 3 elements remain.
            if (array.Length - (index - array.GetLowerBound(0)) < length)
            {
                throw new ArgumentException("index");
            }

            // The rank check comes after GetLowerBound(0) and Length have been used, so the
            // earlier checks see a multi-dimensional array as if it were flat.
            if (array.Rank != 1)
            {
                throw new RankException();
            }

            long i = index;
            long j = index + length - 1;
            
            // Object[] arrays are swapped through direct indexing; other arrays, such as byte[],
            // go through GetValue/SetValue and box every element.
            if (array is Object[])
            {
                for (; i < j; i++, j--)
                {
                    Object temporary = ((Object[]) array)[i];
                    ((Object[]) array)[i] = ((Object[]) array)[j];
                    ((Object[]) array)[j] = temporary;
                }
            }
            else
            {
                while (i < j)
                {
                    Object temporary = array.GetValue(i);
                    array.SetValue(array.GetValue(j), i);
                    array.SetValue(temporary, j);
                    
                    i++;
                    j--;
                }
            }
        }


        /// <summary>
        /// Compares two arrays for equality.
        /// </summary>
        /// <param name="array1">
        /// The first array to compare for equality.
        /// </param>
        /// <param name="array2">
        /// The second array to compare for equality.
        /// </param>
        /// <returns>
        /// true if the two arrays are equal; otherwise false.
        /// </returns>
        public static bool Equals(Array array1, Array array2)
        {
            bool equal = false;

            // Two null arrays count as equal; a null paired with a non-null, or arrays of
            // different lengths, do not.
            if (array1 == null && array2 == null)
            {
                equal = true;
            }
            else if (array1 != null && array2 != null &&
                array1.Length == array2.Length)
            {
                int length = array1.Length;
                equal = true;
                for (int i = 0; i < length; i++)
                {
                    // Elements are compared with Equals on the first array's element, so a null
                    // element in array1 throws NullReferenceException.
                    if (!array1.GetValue(i).Equals(array2.GetValue(i)))
                    {
                        equal = false;
                        break;
                    }
                }
            }

            return equal;
        }
    }
}
