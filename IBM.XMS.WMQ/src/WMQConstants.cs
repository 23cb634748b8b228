/*
 * Holds the numeric and string constants the WMQ provider shares: report-option bit flags and
 * feedback codes, message-type bounds, property-name keys, and value codes for connection mode,
 * broker version, filtering, encoding, persistence, expiry and priority. Every member is a
 * compile-time const on a struct with no instance state, so callers use them by type name and C#
 * copies each value into the code that refers to it. Some values come from XMSC so the two sets
 * stay equal; the rest are literals that callers compare exactly.
 */
using System;

namespace IBM.XMS.WMQ {
////////////////////////////////////////////////////////////////////////////////
/// WMQConstants contains the constant definitions which are used by the
/// WMQ and XMS implementations.
/// 
/// All fields are well defined in the XMS specification. To find
/// complete description, refer to chapter 4.
////////////////////////////////////////////////////////////////////////////////
struct WMQConstants
{
    /// <summary>
    /// Report-option flags come in three widths per report type, and each wider value adds one bit
    /// to the narrower one: 0x03000000 = 0x01000000 | 0x02000000, and 0x07000000 adds 0x04000000.
    /// Masking with MQRO_EXCEPTION is therefore nonzero for all three, so telling them apart needs
    /// the whole field compared.
    /// </summary>
    public const int MQRO_EXCEPTION =           0x01000000;
    public const int MQRO_EXCEPTION_WITH_DATA = 0x03000000;
    public const int MQRO_EXCEPTION_WITH_FULL_DATA = 0x07000000;
    /// <summary>
    /// Same pattern one nibble lower: 0x00600000 and 0x00E00000 both contain the 0x00200000 bit.
    /// </summary>
    public const int MQRO_EXPIRATION =           0x00200000;
    public const int MQRO_EXPIRATION_WITH_DATA = 0x00600000;
    public const int MQRO_EXPIRATION_WITH_FULL_DATA = 0x00E00000;
    /// <summary>
    /// COA uses 0x100, 0x300 and 0x700, while COD uses 0x800, 0x1800 and 0x3800; the two groups
    /// share no bits, so both can be requested in one options value.
    /// </summary>
    public const int MQRO_COA =           0x00000100;
    public const int MQRO_COA_WITH_DATA = 0x00000300;
    public const int MQRO_COA_WITH_FULL_DATA = 0x00000700;
    public const int MQRO_COD =           0x00000800;
    public const int MQRO_COD_WITH_DATA = 0x00001800;
    public const int MQRO_COD_WITH_FULL_DATA = 0x00003800;

    /// <summary>
    /// The zero-valued options here are defaults that no bit test can detect; they hold whenever
    /// the matching flag is absent (PASS_CORREL_ID 0x40, PASS_MSG_ID 0x80, DISCARD_MSG 0x08000000).
    /// </summary>
    public const int MQRO_COPY_MSG_ID_TO_CORREL_ID = 0x00000000;
    public const int MQRO_PASS_CORREL_ID = 0x00000040;
    public const int MQRO_NEW_MSG_ID = 0x00000000;
    public const int MQRO_PASS_MSG_ID = 0x00000080;
    public const int MQRO_DEAD_LETTER_Q = 0x00000000;
    public const int MQRO_DISCARD_MSG = 0x08000000;
    public const int MQRO_NONE = 0x00000000;
    /// <summary>
    /// NAN and PAN take the two lowest bits, clear of every other report flag above.
    /// </summary>
    public const int MQRO_NAN = 2;
    public const int MQRO_PAN = 1;
    /// <summary>
    /// Feedback values are plain codes, not flags: 258 and 259 share bits (0x102 and 0x103), so
    /// compare them with equality.
    /// </summary>
    public const int MQFB_NONE = 0;
    public const int MQFB_EXPIRATION = 258;
    public const int MQFB_COA = 259;
    public const int MQFB_COD = 260;
    public const int MQFB_PAN = 275;
    public const int MQFB_NAN = 276;

    public const int MQMT_REPORT = 4;
    /// <summary>
    /// Application-defined message types run from 65536 (64 * 1024) up to 999999999 inclusive;
    /// MQMT_REPORT lies far below that range.
    /// </summary>
    public const int MQMT_APPL_FIRST = (64 * 1024);
    public const int MQMT_APPL_LAST = 999999999;

    /// <summary>
    /// Property-name keys are matched as exact strings, and most carry the XMSC_WMQ_ prefix.
    /// </summary>
    public const string WMQ_BROKER_CONTROLQ     = "XMSC_WMQ_BROKER_CONTROLQ";
    public const string WMQ_BROKER_PUBQ         = "XMSC_WMQ_BROKER_PUBQ";
    public const string WMQ_BROKER_QMGR         = "XMSC_WMQ_BROKER_QMGR";
    public const string WMQ_BROKER_SUBQ         = "XMSC_WMQ_BROKER_SUBQ";
    /// <summary>
    /// A few keys, such as brokerVersion, CCSID, failIfQuiesce, persistence and priority, lack the
    /// prefix, so building every key from a prefix rule would miss them.
    /// </summary>
    public const string WMQ_BROKER_VERSION      = "brokerVersion"; 
    public const string WMQ_CCSID               = "CCSID"; 
    public const string WMQ_CHANNEL             = "XMSC_WMQ_CHANNEL";
    public const string WMQ_CLEANUP_INTERVAL    = "XMSC_WMQ_CLEANUP_INTERVAL"; 
    public const string WMQ_CONNECT_OPTIONS     = "XMSC_WMQ_CONNECT_OPTIONS"; 
    public const string WMQ_CONNECTION_MODE     = "XMSC_WMQ_CONNECTION_MODE"; 
    public const string WMQ_CONNECTION_TAG      = "XMSC_WMQ_CONNECTION_TAG"; 
    public const string WMQ_FAIL_IF_QUIESCE     = "failIfQuiesce"; 
    public const string WMQ_HEADER_COMP         = "XMSC_WMQ_HEADER_COMP"; 
    public const string WMQ_HOST_NAME           = "XMSC_WMQ_HOST_NAME"; 
    public const string WMQ_LOCAL_ADDRESS       = "XMSC_WMQ_LOCAL_ADDRESS"; 
    public const string WMQ_MESSAGE_SELECTION   = "XMSC_WMQ_MESSAGE_SELECTION";
    public const string WMQ_MSG_BATCH_SIZE      = "XMSC_WMQ_MSG_BATCH_SIZE"; 
    public const string WMQ_PERSISTENCE         = "persistence"; 
    public const string WMQ_POLLING_INTERVAL    = "XMSC_WMQ_POLLING_INTERVAL"; 
    public const string WMQ_PORT                = "XMSC_WMQ_PORT"; 
    public const string WMQ_PRIORITY            = "priority"; 
    public const string WMQ_PUB_ACK_INTERVAL    = "XMSC_WMQ_PUB_ACK_INTERVAL"; 
    public const string WMQ_QMGR_CCSID          = "XMSC_WMQ_QMGR_CCSID"; 
    public const string WMQ_QUEUE_MANAGER       = "XMSC_WMQ_QUEUE_MANAGER";
    public const string WMQ_RECEIVE_EXIT        = "XMSC_WMQ_RECEIVE_EXIT"; 
    public const string WMQ_RECEIVE_EXIT_INIT   = "XMSC_WMQ_RECEIVE_EXIT_INIT"; 
    public const string WMQ_SECURITY_EXIT       = "XMSC_WMQ_SECURITY_EXIT"; 
    public const string WMQ_SECURITY_EXIT_INIT  = "XMSC_WMQ_SECURITY_EXIT_INIT"; 
    public const string WMQ_SEND_EXIT           = "XMSC_WMQ_SEND_EXIT"; 
    public const string WMQ_SEND_EXIT_INIT      = "XMSC_WMQ_SEND_EXIT_INIT"; 
    public const string WMQ_SSL_CERT_STORES     = "XMSC_WMQ_SSL_CERT_STORES";
    public const string WMQ_SSL_CERT_STORES_COL = "XMSC_WMQ_SSL_CERT_STORES_COL";
    public const string WMQ_SSL_CERT_STORES_STR = "XMSC_WMQ_SSL_CERT_STORES_STR";
    public const string WMQ_SSL_CIPHER_SPEC      = "XMSC_WMQ_SSL_CIPHER_SPEC";
    public const string WMQ_SSL_CIPHER_SUITE     = "XMSC_WMQ_SSL_CIPHER_SUITE";
    public const string WMQ_SSL_FIPS_REQUIRED    = "XMSC_WMQ_SSL_FIPS_REQUIRED";
    public const string WMQ_SSL_KEY_REPOSITORY   = "XMSC_WMQ_SSL_KEY_REPOSITORY";
    public const string WMQ_SSL_KEY_RESETCOUNT   = "XMSC_WMQ_SSL_KEY_RESETCOUNT";
    public const string WMQ_SSL_PEER_NAME        = "XMSC_WMQ_SSL_PEER_NAME";
    public const string WMQ_TEMP_Q_PREFIX       = "XMSC_WMQ_TEMP_Q_PREFIX"; 
    public const string WMQ_TEMP_TOPIC_PREFIX   = "XMSC_WMQ_TEMP_TOPIC_PREFIX"; 
    public const string WMQ_TEMPORARY_MODEL     = "XMSC_WMQ_TEMPORARY_MODEL"; 
    public const string WMQ_RESCAN_INTERVAL     = "XMSC_WMQ_RESCAN_INTERVAL";

    /////////////////////////////////////////////////////////////////////////////////////
    // Values of the connection mode, broker version, fail-if-quiesce and message selection
    // properties, as the other queue-manager provider's validators map them.
    /////////////////////////////////////////////////////////////////////////////////////
    public const int WMQ_CM_BINDINGS             = XMSC.WMQ_CM_BINDINGS;
    /// <summary>
    /// Bindings, client and the forced-managed mode take their values from XMSC, so they follow any
    /// change there; the direct, HTTP and bindings-then-client modes are local literals 2, 4 and 8.
    /// </summary>
    public const int WMQ_CM_CLIENT               = XMSC.WMQ_CM_CLIENT;
    public const int WMQ_CM_DIRECT               = 2;
    public const int WMQ_CM_DIRECT_HTTP          = 4;
    public const int WMQ_CM_NET_FORCED_MANAGED   = XMSC.WMQ_CM_CLIENT_UNMANAGED;
    public const int WMQ_CM_BINDINGS_THEN_CLIENT = 8;

    /// <summary>
    /// -1 marks an unset broker version, because zero already means V1 and cannot also stand for
    /// unspecified.
    /// </summary>
    public const int WMQ_BROKER_UNSPECIFIED = -1;
    public const int WMQ_BROKER_V1          = 0;
    public const int WMQ_BROKER_V2          = 1;

    public const int WMQ_FIQ_NO  = 0;
    public const int WMQ_FIQ_YES = XMSC.WMQ_FIQ_YES;

    /// <summary>
    /// Message-selection location: 0 for the client, 1 for the broker.
    /// </summary>
    public const int WMQ_CLIENT_FILTER = 0;
    public const int WMQ_BROKER_FILTER = 1;


    /// <summary>
    /// Specific user defined property used by XmsConnector.createConnection
    /// </summary>
    public const String CLIENT_ID               = "XMSC_CLIENT_ID";

    /////////////////////////////////////////////////////////////////////////////////////
    // Message Encodings
    /////////////////////////////////////////////////////////////////////////////////////
    public const int WMQ_ENCODING_INTEGER_NORMAL     = 1;
    /// <summary>
    /// Each encoding family has its own nibble: integer in 0x00F, decimal in 0x0F0 and float in
    /// 0xF00, matching XMSWMQC's ENC_INTEGER_MASK and ENC_FLOAT_MASK.
    /// </summary>
    public const int WMQ_ENCODING_INTEGER_REVERSED   = 2;
    public const int WMQ_ENCODING_DECIMAL_NORMAL     = 16;
    public const int WMQ_ENCODING_DECIMAL_REVERSED   = 32;
    public const int WMQ_ENCODING_FLOAT_IEEE_NORMAL  = 256;
    public const int WMQ_ENCODING_FLOAT_IEEE_REVERSED= 512;
    /// <summary>
    /// 768 sets both float bits (256 | 512), so the float field must be masked and compared as a
    /// whole, not tested bit by bit.
    /// </summary>
    public const int WMQ_ENCODING_FLOAT_S390         = 768;
    /// <summary>
    /// 546 = 512 + 32 + 2, which is reversed float, decimal and integer; for example, 546 &amp;
    /// 0xF00 gives 512 and 546 &amp; 0x00F gives 2.
    /// </summary>
    public const int WMQ_ENCODING_NATIVE             = 546;

    /// <summary>
    /// Persistence field constants.
    /// For XMS API JMSDeliveryMode.
    /// </summary>
    public const int WMQ_PER_APP = -2;
    /// <summary>
    /// -2 and -1 are sentinels rather than modes. These codes differ from WmqPersistenceType, where
    /// NonPersistent is 0 and Persistent is 1, so converting between the two needs a mapping, not a
    /// cast.
    /// </summary>
    public const int WMQ_PER_QDEF = -1;
    public const int WMQ_PER_NON  = 1;
    public const int WMQ_PER_PER  = 2;
    /// <summary>
    /// Zero is not a persistence value here; the real modes start at 1.
    /// </summary>
    public const int WMQ_PER_NPHIGH  = 3;

    /// <summary>
    /// Expiry field constants, in milli-seconds 
    /// </summary>
    public const int WMQ_EXP_APP= -2;
    /// <summary>
    /// Zero means no expiry, so a zero-length lifetime cannot be expressed, and -2 is a sentinel,
    /// not a duration.
    /// </summary>
    public const int WMQ_EXP_UNLIMITED  = 0;

    /// <summary>
    /// Priority field constants.
    /// For XMS API JMSPriority.
    /// </summary>
    public const int WMQ_PRI_APP  = -2;
    /// <summary>
    /// Priority reuses the same -2 and -1 sentinels as persistence.
    /// </summary>
    public const int WMQ_PRI_QDEF = -1;

}
}
