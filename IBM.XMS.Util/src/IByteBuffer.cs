using System;

namespace IBM.XMS.Util
{
    /// <summary>
    /// A byte buffer.
    /// </summary>
    public interface IByteBuffer
    {
        /// <summary>
        /// Get a copy of the underlying byte array for this buffer.
        /// Capacity and limit define the bounds of the buffered data.
        /// </summary>
        /// <returns>The buffered data.</returns>
        byte[] ByteArray { get; }

        /// <summary>
        /// </summary>	
        /// <value>
        /// Gets and sets the byte order of this buffer.
        /// </value>
        ByteOrder Order { get; set; }

        /// <summary>
        /// </summary>		
        /// <value>
        /// Gets the capacity of this buffer.
        /// </value>
        int Capacity{get;}

        /// <summary>
        /// </summary>		
        /// <value>
        /// Gets and sets the position of the next byte to be read or written.
        /// </value>
        int Position { get; set; }

        /// <summary>
        /// </summary>		
        /// <value>
        /// Gets and sets the limit of this buffer.
        /// </value>
        int Limit { get; set; }

        /// <summary>
        /// </summary>	
        /// <value>
        /// Gets and mark of this buffer.
        /// </value>
        int Mark { get; }

        /// <summary>
        /// </summary>		
        /// <value>
        /// Gets the number of remaining bytes in this buffer.
        /// </value>
        int NumberRemaining { get; }

        /// <summary>
        /// </summary>
        /// <value>
        /// Checks if there are bytes remaining in this buffer.
        /// </value>
        bool Remaining { get; }

        /// <summary>
        /// </summary>
        /// <value>
        /// Gets read only state of this buffer.
        /// </value>
        bool ReadOnly { get; }

        /// <summary>
        /// Release a buffer to the buffer manager.
        /// </summary>
        void Release();

        /// <summary>
        /// Sets the mark at the position of the next byte to be read/written.
        /// </summary>
        /// <returns>buffer with mark set.</returns>		
        IByteBuffer SetMark();

        /// <summary>
        /// Rewinds the buffer so that position is set to 0.
        /// Mark is undefined after this method.
        /// </summary>
        /// <returns>the rewound buffer.</returns>		
        IByteBuffer Rewind();

        /// <summary>
        /// Reset the buffer position to the marked position.
        /// If no position is marked, then this method
        /// has no effect.
        /// </summary>
        /// <returns>the reset buffer</returns>
        IByteBuffer Reset();

        /// <summary>
        /// Clears the buffer.
        /// Capacity, limit and position are reset.
        /// </summary>
        /// <returns>the cleared buffer.</returns>
        IByteBuffer Clear();

        /// <summary>
        /// Empties the buffer.
        /// Limit and position are reset to 0.
        /// </summary>
        /// <returns>the emptied buffer.</returns>		
        IByteBuffer Empty();

        /// <summary>
        /// Clones the buffer.
        /// </summary>
        /// <returns>a clone of the buffer.</returns>
        IByteBuffer Clone();

        /// <summary>
        /// Flips the buffer to get it ready to be accessed.
        /// </summary>
        /// <returns>the flipped buffer.</returns>
        IByteBuffer Flip();

        /// <summary>
        /// </summary>	
        /// <value>
        /// indirect byte accessor.
        /// </value>
        byte this[int index]
        {
            // Indexed access by absolute position.
            get;set;
        }

        /// <summary>
        /// Read in  a byte from the buffer.
        /// </summary>
        /// <returns>the byte value read in.</returns>
        byte Read();

        /// <summary>
        /// Read in bytes from the buffer into another buffer.
        /// </summary>
        /// <param name="dest">destination buffer.</param>
        /// <returns>the destination buffer.</returns>
        IByteBuffer Read(IByteBuffer dest);

        /// <summary>
        /// Read in bytes from the buffer and store them in a byte array.
        /// </summary>
        /// <param name="val">destination byte array.</param>
        /// <returns>the buffer.</returns>
        IByteBuffer Read(byte[] val);

        /// <summary>
        /// Read in bytes from the buffer into a byte array.
        /// </summary>
        /// <param name="val">destination byte array.</param>
        /// <param name="offset">offset within buffer to start.</param>
        /// <param name="length">length of the byte array.</param>
        /// <returns>the buffer.</returns>
        IByteBuffer Read(byte[] val, int offset, int length);

        /// <summary>
        /// Write bytes from one byte buffer into this buffer
        /// </summary>
        /// <param name="byteBuffer">byte buffer</param>
        /// <returns>the buffer</returns>
        IByteBuffer Write(IByteBuffer byteBuffer);

        /// <summary>
        /// Write a byte into the buffer.
        /// </summary>
        /// <param name="val">the byte to write.</param>
        /// <returns>the buffer.</returns>
        IByteBuffer Write(byte val);

        /// <summary>
        /// Write a byte array into the buffer.
        /// </summary>
        /// <param name="val">the byte array to write.</param>
        /// <returns>the buffer.</returns>
        IByteBuffer Write(byte[] val);

        /// <summary>
        /// Write part of a byte array into the buffer.
        /// </summary>
        /// <param name="val">the byte array to write.</param>
        /// <param name="offset">offset within buffer to start.</param>
        /// <param name="length">length of the byte array</param>
        /// <returns>the buffer.</returns>
        IByteBuffer Write(byte[] val, int offset, int length);

        /// <summary>
        /// Read in a char from the buffer from the current position.
        /// </summary>
        /// <returns>the character read in.</returns>
        char ReadChar();

        /// <summary>
        /// Reads in a char from the buffer, from a given offset. Buffer position unchanged.
        /// </summary>
        /// <param name="index">the specified offset.</param>
        /// <returns>the character read in.</returns>
        char ReadChar(int index);

        /// <summary>
        /// Write a character into the buffer.
        /// </summary>
        /// <param name="val">the character to write.</param>
        /// <returns>the buffer.</returns>
        IByteBuffer WriteChar(char val);

        /// <summary>
        /// Write a character array into the buffer.
        /// </summary>
        /// <param name="val">the character array to write.</param>
        /// <returns>the buffer.</returns>
        IByteBuffer WriteChar(char[] val);

        /// <summary>
        /// Write part of a character array into the buffer.
        /// </summary>
        /// <param name="val">the character array to write.</param>		
        /// <param name="offset">offset within buffer to start.</param>
        /// <param name="length">length of the character array.</param>
        /// <returns>the buffer.</returns>
        IByteBuffer WriteChar(char[] val, int offset, int length);

        /// <summary>
        /// Write a character into the buffer at a given position.
        /// </summary>
        /// <param name="index">the specified index.</param>
        /// <param name="val">the character to write.</param>
        /// <returns>the buffer.</returns>
        IByteBuffer WriteChar(int index, char val);

        /// <summary>
        /// Read in a int from the buffer from the current position.
        /// </summary>
        /// <returns>the int read in.</returns>
        int ReadInt();

        /// <summary>
        /// Reads in a int from the buffer, from a given offset. Buffer position unchanged.
        /// </summary>
        /// <param name="index">the specified offset.</param>
        /// <returns>the int read in.</returns>
        int ReadInt(int index);

        /// <summary>
        /// Write a int into the buffer.
        /// </summary>
        /// <param name="val">the int to write.</param>
        /// <returns>the buffer.</returns>
        IByteBuffer WriteInt(int val);

        /// <summary>
        /// Write a int into the buffer at a given position.
        /// </summary>
        /// <param name="index">the specified index.</param>
        /// <param name="val">the int to write.</param>
        /// <returns>the buffer.</returns>
        IByteBuffer WriteInt(int index, int val);

        /// <summary>
        /// Read in a long from the buffer from the current position.
        /// </summary>
        /// <returns>the long read in.</returns>
        long ReadLong();

        /// <summary>
        /// Reads in a long from the buffer, from a given offset. Buffer position unchanged.
        /// </summary>
        /// <param name="index">the specified offset.</param>
        /// <returns>the long read in.</returns>
        long ReadLong(int index);

        /// <summary>
        /// Write a long into the buffer.
        /// </summary>
        /// <param name="val">the long to write.</param>
        /// <returns>the buffer.</returns>
        IByteBuffer WriteLong(long val);

        /// <summary>
        /// Write a long into the buffer at a given position.
        /// </summary>
        /// <param name="index">the specified index.</param>
        /// <param name="val">the long to write.</param>
        /// <returns>the buffer.</returns>
        IByteBuffer WriteLong(int index, long val);

        /// <summary>
        /// Read in a short from the buffer from the current position.
        /// </summary>
        /// <returns>the short read in.</returns>
        short ReadShort();

        /// <summary>
        /// Reads in a short from the buffer, from a given offset. Buffer position unchanged.
        /// </summary>
        /// <param name="index">the specified offset.</param>
        /// <returns>the short read in.</returns>
        short ReadShort(int index);

        /// <summary>
        /// Write a short into the buffer.
        /// </summary>
        /// <param name="val">the short to write.</param>
        /// <returns>the buffer.</returns>
        IByteBuffer WriteShort(short val);

        /// <summary>
        /// Write a short into the buffer at a given position.
        /// </summary>
        /// <param name="val">the short to write.</param>	
        /// <param name="index">the specified index.</param>
        /// <returns>the buffer.</returns>
        IByteBuffer WriteShort(int index, short val);

        /// <summary>
        /// Read in an unsigned short from the buffer from the current position.
        /// </summary>
        /// <returns>the unsigned short read in.</returns>
        ushort ReadUShort();

        /// <summary>
        /// Reads in a unsigned short from the buffer, from a given offset. Buffer position unchanged.
        /// </summary>
        /// <param name="index">the specified offset.</param>
        /// <returns>the unsigned short read in.</returns>
        ushort ReadUShort(int index);

        /// <summary>
        /// Write an unsigned short into the buffer.
        /// </summary>
        /// <param name="val">the unsigned short to write.</param>
        /// <returns>the buffer.</returns>
        IByteBuffer WriteUShort(ushort val);

        /// <summary>
        /// Write an unsigned short into the buffer at a given position.
        /// </summary>
        /// <param name="index">the specified index.</param>
        /// <param name="val">the unsigned short to write.</param>
        /// <returns>the buffer.</returns>
        IByteBuffer WriteUShort(int index, ushort val);
    }
}
