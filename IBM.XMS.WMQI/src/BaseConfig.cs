/*
 * Holds the WMQI protocol constants (protocol version, topic prefixes, wildcard and separator
 * characters, message priorities) and one set of tunable connection settings. Each setting field
 * starts at its built-in value. The constructor then replaces it with whatever ConfigMgr reads for
 * the same key in the "IBM.XMS/WMQI" section, passing the built-in value as the default.
 * ClientConnectionImpl overwrites majorVersion and minorVersion with the version returned by
 * authorization, and rejects the connection unless they equal MAJOR_VERSION and MINOR_VERSION.
 */
using IBM.XMS;
using IBM.XMS.Util;
namespace IBM.XMS.WMQI
{
	internal class BaseConfig
	{
		public const int MAJOR_VERSION = 1;
		public const int MINOR_VERSION = 2;
		
		/// <summary>
		/// NONWILD_MARKER is a const, so using it here before its declaration is fine.
		/// ClientConnectionImpl.GotConnection appends the server and connection to this prefix to
		/// form the connection's temporary topic prefix.
		/// </summary>
		public static readonly string TEMP_TOPIC_PREFIX = "" + NONWILD_MARKER + "TEMP/";
		public static readonly string EXTERNAL_TOPIC_PREFIX = "$TOPIC/";
		/// <summary>
		/// Static readonly fields initialize in textual order, so this must stay below
		/// EXTERNAL_TOPIC_PREFIX. Here it is 7, the length of "$TOPIC/".
		/// </summary>
		public static readonly int TOPIC_PREFIX_LENGTH = EXTERNAL_TOPIC_PREFIX.Length;
		public static readonly string EXTERNAL_TEMP_TOPIC_PREFIX = "$TEMP/";
		/// <summary>
		/// Measures the internal TEMP_TOPIC_PREFIX, not EXTERNAL_TEMP_TOPIC_PREFIX: one marker
		/// character plus "TEMP/", giving 6.
		/// </summary>
		public static readonly int TEMP_TOPIC_PREFIX_LENGTH = TEMP_TOPIC_PREFIX.Length;
		public const string SUBTOPIC_SEPARATOR = "/";                  // d142479
		public const char SUBTOPIC_MATCHMANY_CHARB = '#';
		public const char SUBTOPIC_MATCHONE_CHARB = '+';
		public const char SUBTOPIC_SEPARATOR_CHARB = '/';
		public const string CPID_SEPARATOR = "@";
		public const char NONWILD_MARKER = (char)0x01;
		public const int DEFAULT_PRIORITY = 4;
		public const int CONTROL_PRIORITY = 40;
		private const string MULTICAST_ENABLED_NAME = "MulticastEnabled";
		public const string ENABLE_QOP_SECURITY_NAME = "EnableQopSecurity";
		private const string AUTH_TIMEOUT_NAME = "AuthTimeout";
		private const string EXPECTED_MESSAGE_SIZE_NAME = "ExpectedMessageSize";
		private const string MAX_MESSAGE_SIZE_NAME = "MaxMessageSize";
		private const string MESSAGE_SIZE_EXTRA_ALLOWANCE = "MessageSizeExtraAllowance";
		private const string ENABLE_CLIENT_FLOW_CONTROL_NAME = "EnableClientFlowControl";
		private const string CLIENT_PING_INTERVAL_NAME = "ClientPingInterval";
		private const string PING_TIMEOUT_MULTIPLE_NAME = "PingTimeoutMultiple";
		private const string PING_MIN_NAME = "PingMinSleepTime";
		public bool enableQopSecurity;
		public bool enableClientFlowControl;

		public bool multicastEnabled = true;
		public long authTimeout = 10000;
		public int expectedMessageSize = 200;
		public int maxMessageSize = 100000;
		public int messageSizeExtraAllowance = 500;
		public int clientPingInterval = 30000;
		public int pingTimeoutMultiple = 3;
		public int pingMinSleepTime = 100;
		/// <summary>
		/// This allows the client access to its internal wmqi protocol versioning number.
		/// </summary>
		public int majorVersion = MAJOR_VERSION;
		public int minorVersion = MINOR_VERSION;
		private string RTT_SECTION_NAME = "IBM.XMS/WMQI";

		/// <summary>
        /// Bring in any settings from the properties file.  If they dont exist the builtin default values above 
		/// are used.
		/// </summary>
        internal BaseConfig()
        {
            // Field initializers run before this body, so each read falls back to the built-in
            // value. enableQopSecurity and enableClientFlowControl have no initializer and fall
            // back to false.
            multicastEnabled = ConfigMgr.ReadBoolean(RTT_SECTION_NAME, MULTICAST_ENABLED_NAME, multicastEnabled);
            enableQopSecurity = ConfigMgr.ReadBoolean(RTT_SECTION_NAME, ENABLE_QOP_SECURITY_NAME, enableQopSecurity);
            authTimeout = ConfigMgr.ReadInt64(RTT_SECTION_NAME, AUTH_TIMEOUT_NAME, authTimeout);
            expectedMessageSize = ConfigMgr.ReadInt32(RTT_SECTION_NAME, EXPECTED_MESSAGE_SIZE_NAME, expectedMessageSize);
            maxMessageSize = ConfigMgr.ReadInt32(RTT_SECTION_NAME, MAX_MESSAGE_SIZE_NAME, maxMessageSize);
            messageSizeExtraAllowance = ConfigMgr.ReadInt32(RTT_SECTION_NAME, MESSAGE_SIZE_EXTRA_ALLOWANCE, messageSizeExtraAllowance);
            enableClientFlowControl = ConfigMgr.ReadBoolean(RTT_SECTION_NAME, ENABLE_CLIENT_FLOW_CONTROL_NAME, enableClientFlowControl);
            clientPingInterval = ConfigMgr.ReadInt32(RTT_SECTION_NAME, CLIENT_PING_INTERVAL_NAME, clientPingInterval);
            pingTimeoutMultiple = ConfigMgr.ReadInt32(RTT_SECTION_NAME, PING_TIMEOUT_MULTIPLE_NAME, pingTimeoutMultiple);
            pingMinSleepTime = ConfigMgr.ReadInt32(RTT_SECTION_NAME, PING_MIN_NAME, pingMinSleepTime);
        }
	}
}
