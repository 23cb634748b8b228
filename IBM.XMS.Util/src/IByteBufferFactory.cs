using System;

namespace IBM.XMS.Util
{
    /// <summary>
    /// A factory for creating byte buffers
    /// </summary>
    public interface IByteBufferFactory
    {
        /// <summary>
        /// </summary>
        /// <value>
        /// Can't release buffers when they'll be colliced by the GC
        /// anyway
        /// </value>
        bool MustReleaseBuffers
        {
            // False when unreleased buffers are left to the garbage collector instead of being
            // returned to the factory.
            get;
        }

        /// <summary>
        /// Create a byte buffer
        /// </summary>
        /// <param name="capacity">
        /// capacity of the buffer
        /// </param>
        /// <returns>
        /// the byte buffer
        /// </returns>
        IByteBuffer Make(int capacity);

        /// <summary>
        /// Create a byte buffer from an existing buffer
        /// </summary>
        /// <param name="buffer">
        /// the byte array
        /// </param>
        /// <returns>
        /// the byte buffer
        /// </returns>
        IByteBuffer Make(byte[] buffer);

        /// <summary>
        /// Create a byte buffer from an existing buffer, setting the offset and length
        /// </summary>
        /// <param name="buffer">
        /// the byte array
        /// </param>
        /// <param name="offset">
        /// the offset
        /// </param>
        /// <param name="length">
        /// the length
        /// </param>
        /// <returns>
        /// the byte buffer
        /// </returns>
        IByteBuffer Make(byte[] buffer, int offset, int length);

        /// <summary>
        /// Release a buffer back to the factory
        /// </summary>
        /// <param name="byteBuffer">
        /// the byte buffer
        /// </param>
        void Release(IByteBuffer byteBuffer);
    }
}
