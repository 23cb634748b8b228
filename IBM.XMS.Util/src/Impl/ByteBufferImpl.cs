using System;
using IBM.XMS;

namespace IBM.XMS.Util.Impl
{
	/// <summary>
	/// ByteBuffer implementation.
	/// </summary>
	internal sealed class ByteBufferImpl : IByteBuffer
	{
		/// <summary>
		/// The array backing this buffer instance.
		/// </summary>
		public byte[] ByteArray
		{
			get { return array_; }
		}

		/// <summary>
		/// The ByteOrder to be used to interpret the bytes of this buffer.
		/// </summary>
		public ByteOrder Order
		{
			get
			{
				return order_;
			}
			set
			{
				order_ = value;
			}
		}

		/// <summary>
		/// Indicates whether this ByteBuffer is READ-ONLY or not, in which case
		/// attempts to call a put* operation will be met with an exception.
		/// </summary>
		public bool ReadOnly
		{
			get
			{
				return readOnly_;
			}
		}

		/// <summary>
		/// The capacity (total length of elements) of this ByteBuffer.
		/// </summary>
		public int Capacity
		{
			get
			{
				return array_.Length;
			}
		}

		/// <summary>
		/// The position for the next <code>get()</code> and <code>put()</code> operations.
		/// </summary>
		public int Position
		{
			get
			{
				return position_;
			}
			set
			{
				if (tc.EntryEnabled)
					Tr.Entry(tc, "Position_set");

				// Only the upper bound is checked here. Moving the position below the mark
				// discards the mark.
				if (value > limit_)
					throw new ArgumentOutOfRangeException("value", value, "limit is " + limit_);

				position_ = value;
				if (mark_ > position_)
					mark_ = -1;

				if (tc.EntryEnabled)
					Tr.Exit(tc, "Position_set");
			}
		}

		/// <summary>
		/// The limit (maximum index of elements) of this ByteBuffer.
		/// </summary>
		public int Limit
		{
			get
			{
				return limit_;
			}
			set
			{
				if (tc.EntryEnabled)
					Tr.Entry(tc, "Limit_set");

				// The limit may be anywhere from 0 to the array length. Position and mark are
				// pulled back or dropped so they never sit past the new limit.
				if ((value < 0) || (value > array_.Length))
					throw new ArgumentOutOfRangeException("value");

				if (position_ > value)
					position_ = value;

				if (mark_ > value)
					mark_ = -1;

				limit_ = value;

				if (tc.EntryEnabled)
					Tr.Exit(tc, "Limit_set");
			}
		}

		/// <remarks>throws InvalidMarkException if this buffer does not have a valid mark</remarks>
		public int Mark
		{
			get
			{
				// The mark is -1 until SetMark is called, and it returns to -1 after Rewind,
				// Clear, Empty or Flip.
				if (mark_ == noMark_)
					throw new InvalidMarkException();

				return mark_;
			}
		}

		/// <summary>
		/// The total number of elements remaining, i.e. (limit - position).
		/// </summary>
		public int NumberRemaining
		{
			get
			{
				return (limit_ - position_);
			}
		}

		/// <summary>
		/// Indicates whether the buffer is positioned at its end or
		/// elements remain between the limit and the position.
		/// </summary>
		/// <returns>Returns true if elements remain, false if not.</returns>
		public bool Remaining
		{
			get
			{
				if ((limit_ - position_) > 0)
					return true;

				return false;
			}
		}
		/*
		 * ----------------------------------
		 * IReusable implementation.
		 * ----------------------------------
		 */
		/// <summary>
		/// Returns the ByteBuffer to its starting state.
		/// </summary>
		/// <remarks>
		/// This method is handled by the ByteBufferFactory and should not be
		/// called directly.
		/// </remarks>
		public void Release()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Release");

			// We don't do any pooling currently but may in the future.

			if (tc.EntryEnabled)
				Tr.Exit(tc, "Release");
		}

		/*
		 * ----------------------------------
		 * ByteBuffer implementation.
		 * ----------------------------------
		 */

		/// <summary>
		/// Sets the mark at the current position.
		/// </summary>
		/// <returns>this ByteBuffer instance.</returns>
		public IByteBuffer SetMark()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "SetMark");

			mark_ = position_;

			if (tc.EntryEnabled)
				Tr.Exit(tc, "SetMark");

			return this;
		}

		/// <summary>
		/// Sets the position to zero.
		/// </summary>
		/// <returns>this ByteBuffer instance.</returns>
		/// <remarks>The mark, if set, is cleared.</remarks>
		public IByteBuffer Rewind()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Rewind");

			position_ = 0;
			mark_ = noMark_;

			if (tc.EntryEnabled)
				Tr.Exit(tc, "Rewind");

			return this;
		}

		/// <summary>
		/// Sets the position to the mark.
		/// </summary>
		/// <returns>this ByteBuffer instance.</returns>
		/// <remarks>throws InvalidMarkException if this buffer does not have a valid mark</remarks>
		public IByteBuffer Reset()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Reset");

			// Reset does not clear the mark, so repeated Resets return to the same place.
			if (mark_ != noMark_)
			{
				position_ = mark_;
				if (tc.EntryEnabled)
					Tr.Exit(tc, "Reset");
				return this;
			}

			if (tc.EntryEnabled)
				Tr.Exit(tc, "Reset");

			throw new InvalidMarkException();
		}

		/// <summary>
		/// Sets the position to zero and the limit to the capacity.
		/// </summary>
		/// <returns>this ByteBuffer instance.</returns>
		/// <remarks>The mark, if set, is cleared.</remarks>
		public IByteBuffer Clear()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Clear");

			mark_ = noMark_;
			limit_ = array_.Length;
			position_ = 0;

			if (tc.EntryEnabled)
				Tr.Exit(tc, "Clear");

			return this;
		}

		/// <summary>
		/// Sets the position and limit to zero.
		/// </summary>
		/// <returns>this ByteBuffer instance.</returns>
		/// <remarks>The mark, if set, is cleared. Any unconsumed data is lost.</remarks>
		public IByteBuffer Empty()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Empty");

			mark_ = noMark_;
			limit_ = 0;
			position_ = 0;

			if (tc.EntryEnabled)
				Tr.Exit(tc, "Empty");

			return this;
		}
		/// <summary>
		/// Returns a new ByteBuffer over the same bytes, with this ByteBuffer's position, limit and mark.
		/// </summary>
		/// <returns>the new ByteBuffer instance.</returns>
		public IByteBuffer Clone()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Clone");

			// The clone shares the same backing array, so writes through either buffer are visible
			// to both. Only position, limit and mark are copied, and the clone keeps the default
			// value of order_.
			ByteBufferImpl result = new ByteBufferImpl(array_);
			result.position_ = position_;
			result.limit_ = limit_;
			result.mark_ = mark_;

			if (tc.EntryEnabled)
				Tr.Exit(tc, "Clone");

			return result;
		}

		/// <summary>
		/// Sets the limit to the current position and positions the buffer at 0.
		/// </summary>
		/// <returns>this ByteBuffer instance.</returns>
		/// <remarks>The mark, if set, is cleared.</remarks>
		public IByteBuffer Flip()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Flip");

			// Flip turns a filled region into a readable one. For example, after writing 10 bytes
			// the limit becomes 10 and the position 0.
			limit_ = position_;
			position_ = 0;
			mark_ = noMark_;

			if (tc.EntryEnabled)
				Tr.Exit(tc, "Flip");

			return this;
		}

		/// <summary>
		/// Read and write the byte at the specified absolute index, ignoring any current buffer position.
		/// </summary>
		/// <param name="index">absolute index of the byte to be returned.</param>
		public byte this[int index]
		{
			get
			{
				// Index access is bounded by the limit, not the capacity, and it never moves the
				// position.
				if ((index >= 0) && (index < limit_))
					return array_[index];
				throw new ArgumentOutOfRangeException("index");
			}
			set
			{
				if (index < limit_)
				{
					array_[index] = value;
					return;
				}
				throw new ArgumentOutOfRangeException("index");
			}
		} // methodIndexer

		/// <summary>
		/// Reads the next byte at this ByteBuffer's position.
		/// </summary>
		public byte Read()
		{
			// Reading past the limit throws and leaves the position unchanged.
			if (position_ < limit_)
				return array_[position_++];

			throw new InvalidOperationException();
		}

		/// <summary>
		/// Transfers (writes) bytes from this ByteBuffer into the specified ByteBuffer,
		/// starting at its current Position.
		/// </summary>
		/// <param name="dest">The destination ByteBuffer.</param>
		public IByteBuffer Read(IByteBuffer dest)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Read(IByteBuffer)");

			if (dest == null)
				throw new ArgumentNullException("dest");

			int start = dest.Position;
			// Only as many bytes move as both sides can take. For example, 5 bytes remaining here
			// and 3 free in dest moves 3, leaving 2 here.
			int length = Math.Min(dest.NumberRemaining, NumberRemaining);
			// This copies straight into dest's backing array at dest's position, so dest must
			// expose its array for the write to land.
			this.Read(dest.ByteArray, start, length);
			// Dest's position is advanced explicitly, because the copy above only moved this
			// buffer's position.
			dest.Position = start + length;

			if (tc.EntryEnabled)
				Tr.Exit(tc, "Read(IByteBuffer)");

			return this;
		}

		/// <summary>
		/// Transfers bytes from this ByteBuffer into the specified byte[], starting at its current position.
		/// </summary>
		public IByteBuffer Read(byte[] val)
		{
			if (val == null)
				throw new ArgumentNullException("val");

			return Read(val, 0, val.Length);
		}

		/// <summary>
		/// Transfers bytes from this ByteBuffer into the specified byte[], starting at the specified 
		/// offset into the byte[], and taking the specified number of bytes.
		/// </summary>
		public IByteBuffer Read(byte[] val, int offset, int length)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Read(byte[], int, int)");

			// The checks run before the copy, so a failed check leaves the position and the target
			// unchanged.
			ValidateTransferParams(val, offset, length, sizeOfByte);
			Array.Copy(array_, position_, val, offset, length);
			position_ = position_ + length;

			if (tc.EntryEnabled)
				Tr.Exit(tc, "Read(byte[], int, int)");

			return this;
		}
		/// <summary>
		/// Writes the specified byte at the Position and increments the Position by 1.
		/// </summary>
		public IByteBuffer Write(byte val)
		{
			if (position_ < limit_)
			{
				array_[position_++] = val;
				return this;
			}

			throw new InvalidOperationException();
		}

		/// <summary>
		/// Write the data in the ByteBuffer, 'src', beginning at the current position.
		/// </summary>
		/// <param name="src">the ByteBuffer that contains the data</param>
		/// <returns>this ByteBuffer object</returns>
		/// <remarks>throws a ArgumentNullException if the source ByteBuffer is null</remarks>
		public IByteBuffer Write(IByteBuffer src)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Write(IByteBuffer)");

			if (src == null)
				throw new ArgumentNullException("src");

			// Writing from src is the same as src reading into this buffer, so src's position
			// advances as well.
			src.Read(this);

			if (tc.EntryEnabled)
				Tr.Exit(tc, "Write(IByteBuffer)");

			return this;
		}

		/// <summary>
		/// Writes val.length bytes in the val buffer into this buffer at the current Position.
		/// </summary>
		/// <param name="val">The val buffer.</param>
		/// <returns>this ByteBuffer object</returns>
		public IByteBuffer Write(byte[] val)
		{
			if (val == null)
				throw new ArgumentNullException("val");

			return Write(val, 0, val.Length);
		}

		/// <summary>
		/// Writes length bytes at the specifed offset in the val buffer into this buffer at the current Position.
		/// </summary>
		/// <param name="val">The val buffer.</param>
		/// <param name="offset">start index in the val buffer.</param>
		/// <param name="length">number of bytes to be obtained from the val buffer.</param>
		/// <returns>this ByteBuffer object</returns>
		public IByteBuffer Write(byte[] val, int offset, int length)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Write(byte[], int, int)");

			ValidateTransferParams(val, offset, length, sizeOfByte);
			Array.Copy(val, offset, array_, position_, length);
			position_ = position_ + length;

			if (tc.EntryEnabled)
				Tr.Exit(tc, "Write(byte[], int, int)");

			return this;
		}

		/// <summary>
		/// Reads the next character at this ByteBuffer's position, composing the new character from
		/// the next 2 bytes on the ordering rules defined by this ByteBuffer.
		/// </summary>
		/// <returns>The character at this ByteBuffer's position.</returns>
		public char ReadChar()
		{
			// The index form does the bounds and order checks. The position moves only if that
			// call succeeds.
			char val = ReadChar(position_);
			position_ = position_ + sizeOfChar;
			return val;
		}

		/// <summary>
		/// Reads the next character at this ByteBuffer, composing the new character from the 2 bytes
		/// at the specified index and on the ordering rules defined by this ByteBuffer.
		/// </summary>
		/// <param name="index">The index from which the next character should be read.</param>
		/// <returns>The character at this ByteBuffer's position</returns>
		public char ReadChar(int index)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ReadChar");

			if (index < 0)
				throw new ArgumentOutOfRangeException("index");

			// A value must fit entirely below the limit. For example, with a limit of 10, index 9
			// fails for a 2-byte char.
			if ((index + sizeOfChar) > limit_)
				throw new InvalidOperationException("Buffer too small.");

			char result;
			// In the other branch, BitConverter uses the host's byte order, which is little-endian
			// on the usual .NET Framework hosts.
			if (order_ == ByteOrder.BigEndian)
			{
				result = ArrayUtil.ReadChar(array_, index);
			}
			else
			{
				result = BitConverter.ToChar(array_, index);
			}

			if (tc.EntryEnabled)
				Tr.Exit(tc, "ReadChar");

			return result;
		}

		/// <summary>
		/// Writes the specified char src, at this ByteBuffer's position, breaking it down into 2 bytes to be written,
		/// based on the ordering rules defined by this ByteBuffer.
		/// </summary>
		/// <param name="val">The value to be written</param>
		/// <returns>this ByteBuffer object.</returns>
		public IByteBuffer WriteChar(char val)
		{
			WriteChar(position_, val);
			position_ = position_ + sizeOfChar;
			return this;
		}

		/// <summary>
		/// Writes the specified char value src, at the index specified, breaking it down into 2 bytes to be written,
		/// based on the ordering rules defined by this ByteBuffer.
		/// </summary>
		/// <param name="index">The index into this ByteBuffer for the value to be written.</param>
		/// <param name="val">The value to be written</param>
		/// <returns>this ByteBuffer object.</returns>
		public IByteBuffer WriteChar(int index, char val)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "WriteChar");

			if (index < 0)
				throw new ArgumentOutOfRangeException("index");

			if ((index + sizeOfChar) > limit_)
				throw new InvalidOperationException("Buffer too small.");

			if (order_ == ByteOrder.BigEndian)
			{
				ArrayUtil.WriteChar(array_, index, val);
			}
			else
			{
				// GetBytes creates a temporary array for each value, and only the first two bytes
				// are copied.
				Array.Copy(BitConverter.GetBytes(val), 0, array_, index, sizeOfChar);
			}

			if (tc.EntryEnabled)
				Tr.Exit(tc, "WriteChar");

			return this;
		}

		/// <summary>
		/// Writes the array of char val into this ByteBuffer, starting at its current Position.
		/// </summary>
		/// <param name="val">The value to be written.</param>
		/// <returns>this ByteBuffer object.</returns>
		public IByteBuffer WriteChar(char[] val)
		{
			if (val == null)
				throw new ArgumentNullException("val");

			return WriteChar(val, 0, val.Length);
		}

		/// <summary>
		/// Writes the specified number of elements of the array of char val into this ByteBuffer, starting at the
		/// specified offset into the source array.
		/// </summary>
		/// <param name="val">The value to be written.</param>
		/// <param name="offset">The offset into the array of char to start reading.</param>
		/// <param name="length">The number of char values to read from the array.</param>
		/// <returns>this ByteBuffer object.</returns>
		public IByteBuffer WriteChar(char[] val, int offset, int length)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "WriteChar");

			// Validation counts whole elements times their size, so a batch either fits completely
			// or nothing is written.
			ValidateTransferParams(val, offset, length, sizeOfChar);
			if (order_ == ByteOrder.BigEndian)
			{
				int start = offset;
				int limit = offset + length;
				// The position advances per element. After the loop it has moved by length * 2
				// bytes.
				while (start < limit)
				{
					ArrayUtil.WriteChar(array_, position_, val[start]);
					start++;
					position_ = position_ + sizeOfChar;
				}
			}
			else
			{
				int start = offset;
				int limit = offset + length;
				while (start < limit)
				{
					byte[] val1 = BitConverter.GetBytes(val[start]);
					Array.Copy(val1, 0, array_, position_, sizeOfChar);
					start++;
					position_ = position_ + sizeOfChar;
				}
			}

			if (tc.EntryEnabled)
				Tr.Exit(tc, "WriteChar");

			return this;
		}

		/// <summary>
		/// Reads the next integer value at the ByteBuffer position. The integer is composed of the 4 bytes
		/// at this ByteBuffers position based on the ordering rules defined by the ByteBuffer.
		/// </summary>
		public int ReadInt()
		{
			int result = this.ReadInt(position_);
			position_ = position_ + sizeOfInt;
			return result;
		}

		/// <summary>
		/// Reads the next integer value at the index, ignoring the current ByteBuffer position.
		/// </summary>
		/// <param name="index">The index into the ByteBuffer to read the integer from.</param>
		/// <returns>The integer value at the index.</returns>
		public int ReadInt(int index)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ReadInt");

			if (index < 0)
				throw new ArgumentOutOfRangeException("index");

			// For example, with a limit of 8, index 5 fails because 5 + 4 is 9.
			if ((index + sizeOfInt) > limit_)
				throw new InvalidOperationException("Buffer too small.");

			int result;
			if (order_ == ByteOrder.BigEndian)
			{
				result = ArrayUtil.ReadInt(array_, index);
			}
			else
			{
				result = BitConverter.ToInt32(array_, index);
			}

			if (tc.EntryEnabled)
				Tr.Exit(tc, "ReadInt");

			return result;
		}

		/// <summary>
		/// Writes the integer value src, at this ByteBuffer's position, breaking it down into 4 bytes to written,
		/// based on the ordering rules defined by this ByteBuffer.
		/// </summary>
		/// <param name="val">The integer value to be written.</param>
		/// <returns>this ByteBuffer object.</returns>
		public IByteBuffer WriteInt(int val)
		{
			WriteInt(position_, val);
			position_ = position_ + sizeOfInt;
			return this;
		}

		/// <summary>
		/// Writes the integer value src, at index specified, breaking it down into 4 bytes to written,
		/// based on the ordering rules defined by this ByteBuffer.
		/// </summary>
		public IByteBuffer WriteInt(int index, int val)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "WriteInt");

			if (index < 0)
				throw new ArgumentOutOfRangeException("index");

			if ((index + sizeOfInt) > limit_)
				throw new InvalidOperationException("Buffer too small.");

			if (order_ == ByteOrder.BigEndian)
			{
				ArrayUtil.WriteInt(array_, index, val);
			}
			else
			{
				// In this branch the bytes come out in host order.
				byte[] val1 = BitConverter.GetBytes(val);
				Array.Copy(val1, 0, array_, index, sizeOfInt);
			}

			if (tc.EntryEnabled)
				Tr.Exit(tc, "WriteInt");

			return this;
		}

		/// <summary>
		/// Writes the array of int values val into this ByteBuffer, starting at its current Position.
		/// </summary>
		public IByteBuffer WriteInt(int[] val)
		{
			if (val == null)
				throw new ArgumentNullException("val");

			return this.WriteInt(val, 0, val.Length);
		}

		/// <summary>
		/// Writes the specified number of elements in the integer array, 'val', starting from the specified offset
		/// into the array and starting at the current position of this ByteBuffer, breaking them down into bytes to
		/// be written, based on the ordering rules defined by this ByteBuffer.
		/// </summary>
		/// <param name="val">The array of integer values to be written into this ByteBuffer</param>
		/// <param name="offset">The offset into the array to start reading from.</param>
		/// <param name="length">The number of elements to read from the array.</param>
		/// <returns>this ByteBuffer object.</returns>
		public IByteBuffer WriteInt(int[] val, int offset, int length)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "WriteInt");

			// For example, writing 3 ints needs 12 bytes between the position and the limit.
			ValidateTransferParams(val, offset, length, sizeOfInt);
			if (order_ == ByteOrder.BigEndian)
			{
				int start = offset;
				int limit = offset + length;
				while (start < limit)
				{
					ArrayUtil.WriteInt(array_, position_, val[start]);
					start++;
					position_ = position_ + sizeOfInt;
				}
			}
			else
			{
				int start = offset;
				int limit = offset + length;
				while (start < limit)
				{
					byte[] val1 = BitConverter.GetBytes(val[start]);
					Array.Copy(val1, 0, array_, position_, sizeOfInt);
					start++;
					position_ = position_ + sizeOfInt;
				}
			}

			if (tc.EntryEnabled)
				Tr.Exit(tc, "WriteInt");

			return this;
		}

		/// <summary>
		/// Reads the next long value at the ByteBuffer position.
		/// </summary>
		/// <returns>The long value read at the ByteBuffer position.</returns>
		public long ReadLong()
		{
			long result = this.ReadLong(position_);
			position_ = position_ + sizeOfLong;
			return result;
		}

		/// <summary>
		/// Reads the next long value at the index, ignoring the current ByteBuffer position.
		/// </summary>
		/// <returns>The long value read at the index.</returns>
		public long ReadLong(int index)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ReadLong");

			if (index < 0)
				throw new ArgumentOutOfRangeException("index");

			// A long needs 8 bytes below the limit. With a limit of 8, only index 0 is accepted.
			if ((index + sizeOfLong) > limit_)
				throw new InvalidOperationException("Buffer too small.");

			long result;
			if (order_ == ByteOrder.BigEndian)
			{
				result = ArrayUtil.ReadLong(array_, index);
			}
			else
			{
				result = BitConverter.ToInt64(array_, index);
			}

			if (tc.EntryEnabled)
				Tr.Exit(tc, "ReadLong");

			return result;
		}

		/// <summary>
		/// Writes the long value val at this ByteBuffer's position,
		/// breaking it down into 8 bytes to be written, based on the
		/// ordering rules defined by this ByteBuffer.
		/// </summary>
		/// <param name="val">The long value to be written</param>
		/// <returns>this ByteBuffer object.</returns>
		public IByteBuffer WriteLong(long val)
		{
			WriteLong(position_, val);
			position_ = position_ + sizeOfLong;
			return this;
		}

		/// <summary>
		/// Writes the long value src, at index specified, breaking it down into 8 bytes
		/// to be written, based on the ordering rules defined by this ByteBuffer.
		/// </summary>
		public IByteBuffer WriteLong(int index, long val)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "WriteLong");

			if (index < 0)
				throw new ArgumentOutOfRangeException("index");

			if ((index + sizeOfLong) > limit_)
				throw new InvalidOperationException("Buffer too small.");

			if (order_ == ByteOrder.BigEndian)
			{
				ArrayUtil.WriteLong(array_, index, val);
			}
			else
			{
				// In this branch the bytes come out in host order.
				byte[] val1 = BitConverter.GetBytes(val);
				Array.Copy(val1, 0, array_, index, sizeOfLong);
			}

			if (tc.EntryEnabled)
				Tr.Exit(tc, "WriteLong");

			return this;
		}

		/// <summary>
		/// Writes the array of long values val into this ByteBuffer, starting at its current Position.
		/// </summary>
		/// <returns>this ByteBuffer object.</returns>
		public IByteBuffer WriteLong(long[] val)
		{
			if (val == null)
				throw new ArgumentNullException("val");

			return WriteLong(val, 0, val.Length);
		}

		/// <summary>
		/// Writes the specified number of elements in the long array, 'val', starting from the offset specified
		/// in the array, starting at the current position of this ByteBuffer, breaking them down into bytes to
		/// be written based on the ordering rules defined by this ByteBuffer.
		/// </summary>
		/// <param name="val">The integer array to be written into this ByteBuffer.</param>
		/// <param name="offset">The offset into the array to start reading from.</param>
		/// <param name="length">The number of elements to read from the array.</param>
		/// <returns>this ByteBuffer object.</returns>
		public IByteBuffer WriteLong(long[] val, int offset, int length)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "WriteLong");

			// For example, 2 longs need 16 bytes remaining.
			ValidateTransferParams(val, offset, length, sizeOfLong);
			if (order_ == ByteOrder.BigEndian)
			{
				int start = offset;
				int limit = offset + length;
				while (start < limit)
				{
					ArrayUtil.WriteLong(array_, position_, val[start]);
					start++;
					position_ = position_ + sizeOfLong;
				}
			}
			else
			{
				int start = offset;
				int limit = offset + length;
				while (start < limit)
				{
					byte[] val1 = BitConverter.GetBytes(val[start]);
					Array.Copy(val1, 0, array_, position_, sizeOfLong);
					start++;
					position_ = position_ + sizeOfLong;
				}
			}

			if (tc.EntryEnabled)
				Tr.Exit(tc, "WriteLong");

			return this;
		}

		/// <summary>
		/// Reads the next short value at this ByteBuffer's position,
		/// span on the ordering rules defined by this ByteBuffer.
		/// </summary>
		/// <returns>The short value at this ByteBuffer's position.</returns>
		public short ReadShort()
		{
			short result = this.ReadShort(position_);
			position_ = position_ + sizeOfShort;
			return result;
		}

		/// <summary>
		/// Reads the next short value at the index, ignoring the current ByteBuffer position.
		/// </summary>
		/// <returns>The short value at this ByteBuffer's position.</returns>
		public short ReadShort(int index)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ReadShort");

			if (index < 0)
				throw new ArgumentOutOfRangeException("index");

			if ((index + sizeOfShort) > limit_)
				throw new InvalidOperationException("Buffer too small.");

			short result;
			if (order_ == ByteOrder.BigEndian)
			{
				// A big-endian read puts the first byte in the high half of the result.
				result = ArrayUtil.ReadShort(array_, index);
			}
			else
			{
				result = BitConverter.ToInt16(array_, index);
			}

			if (tc.EntryEnabled)
				Tr.Exit(tc, "ReadShort");

			return result;
		}

		/// <summary>
		/// Writes the short value src, at this ByteBuffer's position, breaking it down into 2 bytes
		/// to be written, based on the ordering rules defined by this ByteBuffer.
		/// </summary>		
		/// <param name="val">The short value to be written.</param>
		/// <returns>this ByteBuffer object.</returns>
		public IByteBuffer WriteShort(short val)
		{
			WriteShort(position_, val);
			position_ = position_ + sizeOfShort;
			return this;
		}

		/// <summary>
		/// Writes the short value specified at the index, breaking it down int 2 bytes to be written,
		/// based on the ordering rules defined by this ByteBuffer.
		/// </summary>
		/// <param name="index">The index to write the value at.</param>
		/// <param name="val">The value to be written.</param>
		/// <returns>this ByteBuffer object.</returns>
		public IByteBuffer WriteShort(int index, short val)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "WriteShort");

			if (index < 0)
				throw new ArgumentOutOfRangeException("index");

			if ((index + sizeOfShort) > limit_)
				throw new InvalidOperationException("Buffer too small.");

			if (order_ == ByteOrder.BigEndian)
			{
				ArrayUtil.WriteShort(array_, index, val);
			}
			else
			{
				Array.Copy(BitConverter.GetBytes(val), 0, array_, index, sizeOfShort);
			}

			if (tc.EntryEnabled)
				Tr.Exit(tc, "WriteShort");

			return this;
		}

		/// <summary>
		/// Writes the array of short val into this ByteBuffer, starting at its current Position.
		/// </summary>
		/// <param name="val">The value(s) to be written.</param>
		/// <returns>this ByteBuffer object.</returns>
		public IByteBuffer WriteShort(short[] val)
		{
			if (val == null)
				throw new ArgumentNullException("val");

			return WriteShort(val, 0, val.Length);
		}


		/// <summary>
		/// Writes the specified number of elements in the short array starting from the index 'offset'
		/// into the array, starting at the current position of this ByteBuffer, breaking them down
		/// into bytes to be written, based on the ordering rules defined by this ByteBuffer.
		/// </summary>
		/// <param name="val">The array of short values to be written into this ByteBuffer.</param>
		/// <param name="offset">The offset into the array of short to start reading from.</param>
		/// <param name="length">The number of short values to read from the array..</param>
		/// <returns>this ByteBuffer object.</returns>
		public IByteBuffer WriteShort(short[] val, int offset, int length)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "WriteShort");

			// Each short takes 2 bytes, so n elements need 2n bytes.
			ValidateTransferParams(val, offset, length, sizeOfShort);
			if (order_ == ByteOrder.BigEndian)
			{
				int start = offset;
				int limit = offset + length;
				while (start < limit)
				{
					ArrayUtil.WriteShort(array_, position_, val[start]);
					start++;
					position_ = position_ + sizeOfShort;
				}
			}
			else
			{
				int start = offset;
				int limit = offset + length;
				while (start < limit)
				{
					byte[] val1 = BitConverter.GetBytes(val[start]);
					Array.Copy(val1, 0, array_, position_, sizeOfShort);
					start++;
					position_ = position_ + sizeOfShort;
				}
			}

			if (tc.EntryEnabled)
				Tr.Exit(tc, "WriteShort");

			return this;
		}

		/// <summary>
		/// Reads the next unsigned short value at this ByteBuffer's position,
		/// span on the ordering rules defined by this ByteBuffer.
		/// </summary>
		/// <returns>The unsigned short value at this ByteBuffer's position.</returns>
		public ushort ReadUShort()
		{
			ushort result = this.ReadUShort(position_);
			position_ = position_ + sizeOfShort;
			return result;
		}

		/// <summary>
		/// Reads the next unsigned short value at the index, ignoring the current ByteBuffer position.
		/// </summary>
		/// <returns>The unsigned short value at this ByteBuffer's position.</returns>
		public ushort ReadUShort(int index)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ReadUShort");

			if (index < 0)
				throw new ArgumentOutOfRangeException("index");

			if ((index + sizeOfShort) > limit_)
				throw new InvalidOperationException("Buffer too small.");

			ushort result;
			if (order_ == ByteOrder.BigEndian)
			{
				result = ArrayUtil.ReadUShort(array_, index);
			}
			else
			{
				// The same two bytes as ReadShort, read without a sign. For example, 0xFFFF gives
				// 65535 here and -1 there.
				result = BitConverter.ToUInt16(array_, index);
			}

			if (tc.EntryEnabled)
				Tr.Exit(tc, "ReadUShort");

			return result;
		}

		/// <summary>
		/// Writes the unsigned short value src, at this ByteBuffer's position, breaking it down into 2 bytes
		/// to be written, based on the ordering rules defined by this ByteBuffer.
		/// </summary>
		/// <param name="val">The unsigned short value to be written.</param>
		/// <returns>this ByteBuffer object.</returns>
		public IByteBuffer WriteUShort(ushort val)
		{
			WriteUShort(position_, val);
			position_ = position_ + sizeOfShort;
			return this;
		}

		/// <summary>
		/// Writes the unsigned short value specified at the index, breaking it down into 2 bytes to be written,
		/// based on the ordering rules defined by this ByteBuffer.
		/// </summary>
		/// <param name="index">The index to write the value at.</param>
		/// <param name="val">The value to be written.</param>
		/// <returns>this ByteBuffer object.</returns>
		public IByteBuffer WriteUShort(int index, ushort val)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "WriteUShort");

			if (index < 0)
				throw new ArgumentOutOfRangeException("index");

			if ((index + sizeOfShort) > limit_)
				throw new InvalidOperationException("Buffer too small.");

			if (order_ == ByteOrder.BigEndian)
			{
				ArrayUtil.WriteUShort(array_, index, val);
			}
			else
			{
				Array.Copy(BitConverter.GetBytes(val), 0, array_, index, sizeOfShort);
			}

			if (tc.EntryEnabled)
				Tr.Exit(tc, "WriteUShort");

			return this;
		}

		/// <summary>
		/// Writes the array of unsigned short val into this ByteBuffer, starting at its current Position.
		/// </summary>
		/// <param name="val">The value(s) to be written.</param>
		/// <returns>this ByteBuffer object.</returns>
		public IByteBuffer WriteUShort(ushort[] val)
		{
			if (val == null)
				throw new ArgumentNullException("val");

			return WriteUShort(val, 0, val.Length);
		}


		/// <summary>
		/// Writes the specified number of elements in the unsigned short array starting from the index 'offset'
		/// into the array, starting at the current position of this ByteBuffer, breaking them down
		/// into bytes to be written, based on the ordering rules defined by this ByteBuffer.
		/// </summary>
		/// <param name="val">The array of unsigned short values to be written into this ByteBuffer.</param>
		/// <param name="offset">The offset into the array of unsigned short to start reading from.</param>
		/// <param name="length">The number of unsigned short values to read from the array..</param>
		/// <returns>this ByteBuffer object.</returns>
		public IByteBuffer WriteUShort(ushort[] val, int offset, int length)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "WriteUShort");

			// The check is the same as for short, because ushort is also 2 bytes.
			ValidateTransferParams(val, offset, length, sizeOfShort);
			if (order_ == ByteOrder.BigEndian)
			{
				int start = offset;
				int limit = offset + length;
				while (start < limit)
				{
					ArrayUtil.WriteUShort(array_, position_, val[start]);
					start++;
					position_ = position_ + sizeOfShort;
				}
			}
			else
			{
				int start = offset;
				int limit = offset + length;
				while (start < limit)
				{
					byte[] val1 = BitConverter.GetBytes(val[start]);
					Array.Copy(val1, 0, array_, position_, sizeOfShort);
					start++;
					position_ = position_ + sizeOfShort;
				}
			}

			if (tc.EntryEnabled)
				Tr.Exit(tc, "WriteUShort");

			return this;
		}


		/*
		 * ----------------------------------
		 * Internal implementation.
		 * ----------------------------------
		 */
		private void ValidateTransferParams(Array val, int offset, int length, int typeSize)
		{
			// Remaining is counted in bytes and requested converts elements to bytes. For example,
			// 3 ints is 12.
			int remaining = limit_ - position_;
			int requested = length * typeSize;
			if (val == null)
			{
				throw new ArgumentNullException("val");
			}
			else if (offset < 0)
			{
				// The checks run in this order, so a null array is reported before any range
				// problem.
				throw new ArgumentOutOfRangeException("offset", offset, "offset < 0");
			}
			else if (length < 0)
			{
				// A length of 0 passes and results in a transfer that does nothing.
				throw new ArgumentOutOfRangeException("length", length, "length <= 0");
			}
			else if (length > val.Length)
			{
				throw new ArgumentOutOfRangeException("length", length, "length(" + length + ") >= val.Length(" + val.Length + ")");
			}
			else if ((offset + length) > val.Length)
			{
				throw new ArgumentOutOfRangeException("offset + length", offset + length, "offset + length(" + offset + length + ") > val.Length(" + val.Length + ")");
			}
			else if (requested > remaining)
			{
				// Running out of room is reported as an invalid operation rather than as a bad
				// argument.
				throw new InvalidOperationException();
			}
		}

		public ByteBufferImpl(int capacity)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ByteBufferImpl(int)");

			// A buffer of capacity 0 cannot be created this way, though Empty or Limit can later
			// bring the limit to 0.
			if (capacity <= 0)
				throw new ArgumentOutOfRangeException("capacity", capacity, "capacity <= 0");

			array_ = new byte[capacity];
			position_ = 0;
			limit_ = capacity;

			if (tc.EntryEnabled)
				Tr.Exit(tc, "ByteBufferImpl(int)");
		}

		public ByteBufferImpl(byte[] array, int offset, int length)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ByteBufferImpl(byte[], int, int)");

			if (array == null)
				throw new ArgumentNullException("array");
			else if (offset < 0)
				throw new ArgumentOutOfRangeException("offset", offset, "offset < 0");
			else if (length <= 0)
				throw new ArgumentOutOfRangeException("length", length, "length <= 0");
			else if (length > array.Length)
				throw new ArgumentOutOfRangeException("length", length, "length(" + length + ") >= array.Length(" + array.Length + ")");
			else if ((offset + length) > array.Length)
				throw new ArgumentOutOfRangeException("offset + length", offset + length, "offset + length(" + offset + length + ") > array.Length(" + array.Length + ")");

			// The window [offset, offset + length) is expressed through position and limit. Clear
			// later widens it to the whole array.
			position_ = offset;
			limit_ = offset + length;
			array_ = array;

			if (tc.EntryEnabled)
				Tr.Exit(tc, "ByteBufferImpl(byte[], int, int)");
		}

		public ByteBufferImpl(byte[] array)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ByteBufferImpl(byte[])");

			if (array == null)
				throw new ArgumentNullException("array");

			// The caller's array is kept by reference, and a zero-length array is accepted here.
			array_ = array;
			limit_ = array.Length;
			position_ = 0;

			if (tc.EntryEnabled)
				Tr.Exit(tc, "ByteBufferImpl(byte[])");
		}

		/*
		 * ----------------------------------
		 * ByteBuffer implementation field(s).
		 * ----------------------------------
		 */
		private byte[] array_;
		/// <summary>
		/// Until Order is set, order_ holds the enum's default value, and every branch above tests
		/// only for BigEndian.
		/// </summary>
		private ByteOrder order_;
		private int position_;
		private int limit_;
		private bool readOnly_;

		// @j2jms - non-thread-safe implementation, to avoid unnecessary locking:
		private int mark_ = noMark_;	// index of this buffer's mark
							// or noMark_ if mark not defined

		// internal use
		private const int noMark_ = -1;

		/*
		 * ----------------------------------
		 * constants
		 * ----------------------------------
		 */
		private const int sizeOfByte = 1;
		/// <summary>
		/// These widths match the .NET sizes of char, short, int and long, and the bounds checks
		/// rely on them.
		/// </summary>
		private const int sizeOfChar = 2;
		private const int sizeOfShort = 2;
		private const int sizeOfInt = 4;
		private const int sizeOfLong = 8;
		private const int sizeOfSingle = 4;
		private const int sizeOfDouble = 8;

		/// <summary>
		/// Class trace data member.
		/// </summary>
		private static readonly TraceComponent tc = Tr.Register(typeof(ByteBufferImpl), "XmsUtil", "IBM.XMS.NLS.CWSIUMessages");
	}
}
