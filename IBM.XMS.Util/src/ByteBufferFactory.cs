using IBM.XMS.Util.Impl;

namespace IBM.XMS.Util
{
	/// <summary>
	/// Factory for ByteBuffer instances.
	/// </summary>
	public sealed class ByteBufferFactory : IByteBufferFactory
	{
		/// <summary>
		/// The single instance is created once, when the type is first used.
		/// </summary>
		static ByteBufferFactory()
		{
			instance_ = new ByteBufferFactory();
		}

		private ByteBufferFactory()
		{
			//NOP - hide default ctor.
		}

		/// <summary>
		/// Returns the singleton object of this IByteBufferFactory implementation. 
		/// </summary>
		public static IByteBufferFactory Instance
		{
			get
			{
				return instance_;
			}
		}

		/// <summary>
		/// Whether this factory requires buffers made by it to be released.
		/// </summary>
		public bool MustReleaseBuffers
		{
			get
			{
				// Buffers are not pooled, so callers may skip Release.
				return false;
			}
		}

		/// <summary>
		/// Creates a ByteBuffer with the specified initial capacity.
		/// </summary>
		public IByteBuffer Make(int capacity)
		{
			// Each call allocates a new buffer. ByteBufferImpl rejects a capacity of 0 or less.
			return new ByteBufferImpl(capacity);
		}

		/// <summary>
		/// Creates a ByteBuffer wrapping the byte[].
		/// </summary>
		public IByteBuffer Make(byte[] buffer)
		{
			// The new buffer wraps the caller's array without copying it, so writes through either
			// side are visible to both.
			return new ByteBufferImpl(buffer);
		}

		/// <summary>
		/// Creates a ByteBuffer wrapping the byte[], starting at offset, and runing for length bytes.
		/// </summary>
		public IByteBuffer Make(byte[] buffer, int offset, int length)
		{
			// Position starts at offset, not at 0. Capacity is still the length of the whole
			// array.
			return new ByteBufferImpl(buffer, offset, length);
		}

		/// <summary>
		/// Release the buffer after use.
		/// </summary>
		public void Release(IByteBuffer byteBuffer)
		{
			//NOP - not pooled.
		}

		private static IByteBufferFactory instance_;
	}
}
