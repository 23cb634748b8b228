/*
 * Reads JFAP and comms tuning values through ConfigMgr, with section and value names fixed by the
 * constants below. Each method is a single-call wrapper, and all but GetServiceUtilPort take a
 * default from the caller.
 */
using System;

using IBM.XMS.Util;

namespace IBM.XMS.SIB.JFAP
{
	sealed class ConfigFileDefs
	{
		private const string JFAP_SECTION_NAME = "IBM.XMS/JFAP";
		private const string HEARTBEAT_VALUE_NAME = "HeartBeatInterval";
		private const string HIGH_QUEUE_VALUE_NAME = "HighQueueBytes";

		private const string COMMS_SECTION_NAME = "IBM.XMS/Comms";
		private const string COMMS_SERVICE_UTIL_PORT_NAME = "ServicePort";
		private const string EXCHANGE_TRANSACTED_SENDS_NAME = "ForceTransactedSendExchange";
		private const string EXCHANGE_EXPRESS_SENDS_NAME = "ForceExpressSendExchange";

		public static short GetHeartBeatInterval(short defaultValue)
		{
			// Both integer readers pass 0 as their bound and the caller's value as fallback;
			// GetServiceUtilPort below passes no default.
			return ConfigMgr.ReadInt16GreaterThanOrEqualTo(JFAP_SECTION_NAME, HEARTBEAT_VALUE_NAME, 0, defaultValue);
		}

        public static Int32 GetHighQueueBytes(Int32 defaultValue)
		{
			return ConfigMgr.ReadInt32GreaterThan(JFAP_SECTION_NAME, HIGH_QUEUE_VALUE_NAME, 0, defaultValue);
		}

		public static string GetServiceUtilPort()
		{
			return ConfigMgr.ReadString(COMMS_SECTION_NAME, COMMS_SERVICE_UTIL_PORT_NAME);
		}

		public static bool GetExchangeTransactedSends(bool defaultValue)
		{
			return ConfigMgr.ReadBoolean(COMMS_SECTION_NAME, EXCHANGE_TRANSACTED_SENDS_NAME, defaultValue);
		}

		public static bool GetExchangeExpressSends(bool defaultValue)
		{
			return ConfigMgr.ReadBoolean(COMMS_SECTION_NAME, EXCHANGE_EXPRESS_SENDS_NAME, defaultValue);
		}
	}
}
