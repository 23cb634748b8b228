namespace IBM.XMS.Util
{
    /// <summary>
    /// Byte order used by IByteBuffer for values wider than one byte.
    /// </summary>
    public enum ByteOrder{

			/// <summary>
			/// Big Endian byte order.
			/// </summary>
			BigEndian,

			/// <summary>
			/// Little Endian byte order.
			/// </summary>
			LittleEndian
		}
}
