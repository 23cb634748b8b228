using System;
using IBM.XMS.Util;
using IBM.XMS.SIB.JFAP;

namespace IBM.XMS.SIB.Comms.Multicast
{
	/// <summary>
	/// Both multicast switches default to off.
	/// </summary>
	class MulticastDefaults
	{
		public const bool MULTICAST_ENABLED = false;
		public const bool MULTICAST_ONLY = false;
	}

	/// <summary>
	/// Byte offsets of the multicast packet header, each one derived from the field before it.
	/// </summary>
	class SibMulticastConstants
	{
		// Header layout is (HDR_EYE_CATCHER_OFFSET refers to the position in the array)
		// Eye Catcher  - 2 bytes
		// Length       - 4 bytes
		// Flags        - 2 bytes   (unused)
	    // Packet Number- 1 byte    (unused)
		// Segment Type - 1 byte
		// JMO Length   - 8 bytes

		public static readonly int HDR_EYE_CATCHER_OFFSET               = 0;
		public static readonly byte[] HDR_EYE_CATCHER                   = {0xBE, 0xEF};
		/// <summary>
		/// Offsets: eye catcher 0, length 2, flags 6, packet number 8, segment type 9, payload
		/// length 10, header end 18.
		/// </summary>
		public static readonly int HDR_LENGTH_OFFSET                    = HDR_EYE_CATCHER_OFFSET + HDR_EYE_CATCHER.Length;
		public static readonly int HDR_FLAGS_OFFSET                     = HDR_LENGTH_OFFSET + 4;
		public static readonly int HDR_PACKET_NUMBER_OFFSET             = HDR_FLAGS_OFFSET + 2;
		public static readonly int HDR_SEGMENT_TYPE_OFFSET              = HDR_PACKET_NUMBER_OFFSET + 1;
		/// <summary>
		/// Changing the size of any field shifts every offset after it, and also the minimum packet
		/// size that MulticastReceiver accepts.
		/// </summary>
		public static readonly int JFAP_PROXY_MESSAGE_JMO_LENGTH_OFFSET = HDR_SEGMENT_TYPE_OFFSET + 1;
		public static readonly int JFAP_PROXY_MESSAGE_HEADER_END        = JFAP_PROXY_MESSAGE_JMO_LENGTH_OFFSET + 8;

		public SibMulticastConstants()
		{
		}
	}
} // namespace IBM.XMS.SIB.Comms.Multicast
