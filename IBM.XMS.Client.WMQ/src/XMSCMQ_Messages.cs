/*
 * Message keys kept as public string constants, with no logic or state; each value except
 * NAMESPACE is a six-letter prefix followed by four digits. Because they are const, their values
 * are copied into referencing assemblies at compile time, so changing one means rebuilding those
 * callers.
 */
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ
{
	/// <summary>
	/// List message keys that may be displayed as exception messages or trace messages.
	/// </summary>
	public class XMSCMQ_Messages {
		/// <summary>
		/// This key starts with XMSWMQ, while every other key here starts with XMSCMQ.
		/// </summary>
		public const string ENQUEUE_ERROR =  "XMSWMQ0013";
		public const string DELETE_NON_TEMP_DESTINATION =  "XMSCMQ0006";
		public const string END_OF_STREAM =  "XMSCMQ0017";
		public const string INVALID_DEST_NAME = "XMSCMQ0005";
		public const string NMQICALL_FAILED = "XMSCMQ0002";
		public const string MQXMS_E_BAD_CCSID = "XMSCMQ1046";
		public const string MQXMS_E_BAD_ELEMENT_NAME = "XMSCMQ1066";
		public const string MQXMS_E_BAD_RFH2 = "XMSCMQ1050";
		public const string MQXMS_E_BAD_TYPE = "XMSCMQ1055";
		public const string MQXMS_E_INVALID_ESCAPE = "XMSCMQ1054";
		public const string MQXMS_E_INVALID_HEX_STRING = "XMSCMQ1044";
		public const string MQXMS_E_INVALID_MAP_MESSAGE = "XMSCMQ1047";
		public const string MQXMS_E_INVALID_STREAM_MESSAGE = "XMSCMQ1048";
		public const string MQXMS_E_INVALID_SURROGATE = "XMSCMQ1053";
		public const string MQXMS_E_UNSUPPORTED_TYPE = "XMSCMQ1056";
		public const string MQXMS_EXCEPTION_BAD_VALUE = "XMSCMQ1006";
		public const string MQXMS_EXCEPTION_INVALID_DESTINATION = "XMSCMQ0003";
		public const string MQXMS_EXCEPTION_MESSAGE_EOF = "XMSCMQ0009";
		public const string MQXMS_EXCEPTION_MESSAGE_FORMAT = "XMSCMQ0008";
		public const string MQXMS_EXCEPTION_MSG_CREATE_ERROR = "XMSCMQ1000";
		/// <summary>
		/// NAMESPACE holds only the prefix, not a full key; it matches the first six characters of
		/// every other key except ENQUEUE_ERROR.
		/// </summary>
		public const string NAMESPACE = "XMSCMQ";
		public const string PROPERTY_VALIDATION = "XMSCMQ0004";
		public const string UNKNOWN_DEST_PROPERTY_SET = "XMSCMQ0007";
		public const string WMQ_NMQICALL_FAILED = "XMSCMQ0001";
	}
}
