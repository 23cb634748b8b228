/*
 * Holds string constants whose values equal their own names, for the data port, protocol type,
 * buffer sizes and counts, multicast interface, log and debug levels, memory limit and backoff
 * time. It also holds one character constant, NONWILD_MARKER, and being const, all of them are
 * compiled into the code that uses them.
 */
namespace IBM.XMS.Comms.Multicast
{
	/// <summary>
	/// Summary description for MulticastConstants.
	/// </summary>
	public struct MulticastConstants
	{
		public const string DataPort = "DataPort";
		public const string ProtocolType = "ProtocolType";
		public const string PacketBufferSizeBytes = "PacketBufferSizeBytes";
		public const string SocketBufferSizeKbytes = "SocketBufferSizeKbytes";
		public const string MulticastInterface = "MulticastInterface";
		public const string PacketBuffers = "PacketBuffers";
		public const string LogLevel = "LogLevel";
		public const string DebugLevel = "DebugLevel";
		public const string MaxMemoryAllowedKBytes = "MaxMemoryAllowedKBytes";
		public const string BackoffTimeMillis = "BackoffTimeMillis";

		public const char NONWILD_MARKER = '\x0001';
	}
}
