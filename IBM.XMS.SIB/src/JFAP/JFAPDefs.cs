using IBM.XMS.Comms;

#pragma warning disable 1591

namespace IBM.XMS.SIB.JFAP
{
	class VersionDefs
	{
		public const short FAP_VERSION_1 = 1;
		public const short FAP_VERSION_2 = 2;
		public const short CURRENT_FAP_VERSION = 2;

		private VersionDefs()
		{
		}
	} // class VersionDefs

	class CapabilityDefs
	{
		public const short CAPABILITIY_SUPPORTS_TRANSACTIONS = 0x0001;
		public const short CAPABILITIY_SUPPORTS_RELIABLE_MSGS = 0x0002;
		public const short CAPABILITIY_SUPPORTS_ASSURED_MSG = 0x0004;
		public const short CAPABILITIY_REQUIRES_NONJAVA_BOOTSTRAP = 0x0008;
		public const short CAPABILITIY_REQUIRES_JMS_MESSAGES = 0x0010;
		public const short CAPABILITIY_REQUIRES_JMF_ENCODING = 0x0020;
		/// <summary>
		/// Version 1 value 7 is the first three flags combined (0x1|0x2|0x4); version 2 value 63 is
		/// all six flags (0x3F).
		/// </summary>
		public const short CAPABILITIES_FAP_VERSION_1 = 7;
		public const short CAPABILITIES_FAP_VERSION_2 = 63;
		/// <summary>
		/// Keeps only the first three capabilities plus all higher bits, clearing the three
		/// "requires" flags; the result is ~0x38.
		/// </summary>
		public const short CAPABILITIES_FAP_VERSION_2_MASK = ~(CAPABILITIY_REQUIRES_NONJAVA_BOOTSTRAP | CAPABILITIY_REQUIRES_JMS_MESSAGES | CAPABILITIY_REQUIRES_JMF_ENCODING);

		private CapabilityDefs()
		{
		}
	} // class CapabilityDefs

	class ReadAheadDefs
	{
		/// <summary>
		/// 102400 bytes is 100 * 1024.
		/// </summary>
		public const int HIGH_QUEUE_BYTES = 102400;   // 100Kb

		private ReadAheadDefs()
		{
		}
	} // class ReadAheadDefs

	class HeartbeatDefs
	{
		/// <summary>
		/// These defaults carry no unit in this file; ConfigFileDefs accepts interval overrides of
		/// zero or more.
		/// </summary>
		public const int DEFAULT_HEARTBEAT_INTERVAL = 300;
		public const int DEFAULT_HEARTBEAT_TIMEOUT = 7;
		private HeartbeatDefs()
		{
		}
	} // class HeartbeatDefs

	// This should be set to the largest value of DEFAULT_MAX_TRANSMISSION_SIZE.
	// The code may demand more than this for a single item in order to function.
	class IoDefaults
	{
		public const int MIN_MAX_TRANSMISSION_SIZE = 1024 * 4;        // 4 KB
		public const int DEFAULT_MAX_TRANSMISSION_SIZE = 1024 * 1024; // 1 MB (Server)
		public const int DEFAULT_READ_BUFFER_SIZE = 1024 * 32;        // 32 KB
		public const int DEFAULT_WRITE_BUFFER_SIZE = 1024 * 32;       // 32 KB
	}
	class CommsDefaults
	{
		public const bool EXCHANGE_TRANSACTED_SENDS = false;
		public const bool EXCHANGE_EXPRESS_SENDS = false;
		public const bool FLUSH_RH_RECEIVE_WAIT = false;
	}
	class JFAPConstants
	{
		public const int NO_TRANSACTION = 0;
		public const int NO_ORDER_CONTEXT = 0;
	}
}
