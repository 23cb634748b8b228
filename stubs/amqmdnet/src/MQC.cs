// Stand-in for the outside queue-manager client library (amqmdnet) and the queue manager behind it:
// the constant tables its callers name. One name has one value in every table (CMQC, MQConstants and
// NmqiConstants derive from MQC). Values fixed by the callers' literals are kept (see the notes);
// the others are this stand-in's own choice, each option its own bit.
namespace IBM.WMQ
{
    public class MQC
    {
        // completion and reason codes
        public const int MQCC_OK = 0;
        public const int MQCC_WARNING = 1;
        public const int MQCC_FAILED = 2;
        public const int MQRC_NONE = 0;
        public const int MQRC_CONNECTION_BROKEN = 2009;
        internal const int MQRC_GET_INHIBITED = 2016;
        public const int MQRC_NO_MSG_AVAILABLE = 2033;
        public const int MQRC_Q_MGR_NAME_ERROR = 2058;
        public const int MQRC_UNKNOWN_OBJECT_NAME = 2085;
        public const int MQRC_Q_MGR_QUIESCING = 2161;
        public const int MQRC_Q_MGR_NOT_AVAILABLE = 2059;    // the broken-connection check's literal 2059
        /// <summary>
        /// Reason codes from here to 2623 are this stub's own numbering and differ from the
        /// library's: there, for example, MQRC_NOT_AUTHORIZED is 2035, MQRC_Q_FULL is 2053,
        /// MQRC_PUT_INHIBITED is 2051 and MQRC_BACKED_OUT is 2003.
        /// </summary>
        public const int MQRC_HOST_NOT_AVAILABLE = 2602;
        public const int MQRC_MODULE_NOT_FOUND = 2603;
        public const int MQRC_NOT_AUTHORIZED = 2604;
        public const int MQRC_SECURITY_ERROR = 2605;
        public const int MQRC_ENVIRONMENT_ERROR = 2606;
        public const int MQRC_SSL_ALREADY_INITIALIZED = 2607;
        public const int MQRC_HOBJ_ERROR = 2608;
        public const int MQRC_PUT_INHIBITED = 2609;
        public const int MQRC_Q_FULL = 2610;
        public const int MQRC_Q_DELETED = 2611;
        public const int MQRC_OBJECT_CHANGED = 2612;
        public const int MQRC_OBJECT_IN_USE = 2613;
        public const int MQRC_OPTION_NOT_VALID_FOR_TYPE = 2614;
        public const int MQRC_MD_ERROR = 2615;
        public const int MQRC_HEADER_ERROR = 2616;
        public const int MQRC_UNEXPECTED_ERROR = 2617;
        public const int MQRC_TRUNCATED_MSG_ACCEPTED = 2618;
        public const int MQRC_TRUNCATED_MSG_FAILED = 2619;
        public const int MQRC_NO_MSG_UNDER_CURSOR = 2620;
        public const int MQRC_BACKED_OUT = 2621;
        public const int MQRC_BACKOUT_THRESHOLD_REACHED = 2622;
        public const int MQRC_SELECTOR_NOT_FOR_TYPE = 2623;

        // connect options
        public const int MQCNO_NONE = 0;
        public const int MQCNO_HANDLE_SHARE_NONE = 0x20;
        public const int MQCNO_HANDLE_SHARE_BLOCK = 0x40;
        public const int MQCNO_HANDLE_SHARE_NO_BLOCK = 0x80;
        public const int MQCNO_USE_CD_SELECTION = 0x100;
        public const int MQCNO_NO_CONV_SHARING = 0x10000;
        public const int MQCNO_ALL_CONVS_SHARE = 0x40000;
        public const int MQCNO_CD_FOR_OUTPUT_ONLY = 0x80000;
        public const int MQCMDL_LEVEL_700 = 700;

        // object types, open and close options
        public const int MQOT_Q = 1;
        public const int MQOT_Q_MGR = 5;
        public const int MQOT_TOPIC = 8;
        public const int MQOD_VERSION_4 = 4;
        public const int MQOO_INPUT_AS_Q_DEF = 1;          // the consumers' literal 33 = 1 | 32
        public const int MQOO_INPUT_SHARED = 2;
        public const int MQOO_INPUT_EXCLUSIVE = 4;
        public const int MQOO_BROWSE = 8;
        public const int MQOO_OUTPUT = 16;
        public const int MQOO_INQUIRE = 32;
        public const int MQOO_SET = 64;
        public const int MQOO_SAVE_ALL_CONTEXT = 128;
        public const int MQOO_PASS_ALL_CONTEXT = 512;
        public const int MQOO_FAIL_IF_QUIESCING = 8192;    // the consumers' literal 8192
        public const int MQCO_NONE = 0;                    // the consumers close with literal 0
        public const int MQCO_DELETE_PURGE = 2;            // the consumers close a model-made queue with literal 2
        public const int MQCO_REMOVE_SUB = 8;
        public const int MQCO_QUIESCE = 32;

        // queue attributes (MQIA_* integer selectors below 3000, MQCA_* character selectors from 3000)
        public const int MQIA_Q_TYPE = 1;
        /// <summary>
        /// The attribute selectors in this block use the stub's own numbers, unlike the library's.
        /// There, MQIA_Q_TYPE is 20, MQIA_INHIBIT_GET is 9 and MQIA_BACKOUT_THRESHOLD is 22.
        /// Character selectors start at 2001 rather than 3000, with MQCA_Q_NAME at 2016.
        /// </summary>
        public const int MQIA_INHIBIT_GET = 2;
        public const int MQIA_BACKOUT_THRESHOLD = 3;
        public const int MQIA_NPM_CLASS = 4;
        public const int MQIA_PUBSUB_MODE = 5;
        internal const int MQIA_DEFINITION_TYPE = 6;
        public const int MQCA_Q_NAME = 3001;
        public const int MQCA_Q_MGR_NAME = 3002;
        public const int MQCA_BASE_Q_NAME = 3003;
        public const int MQCA_BACKOUT_REQ_Q_NAME = 3004;
        public const int MQCA_DEAD_LETTER_Q_NAME = 3005;
        public const int MQCA_QSG_NAME = 3006;
        internal const int MQQA_GET_ALLOWED = 0;
        public const int MQQA_GET_INHIBITED = 1;
        public const int MQQT_LOCAL = 1;
        public const int MQQT_MODEL = 2;
        public const int MQQT_ALIAS = 3;
        public const int MQQDT_PREDEFINED = 1;
        public const int MQQDT_PERMANENT_DYNAMIC = 2;
        public const int MQQDT_TEMPORARY_DYNAMIC = 3;
        internal const int MQCLASS_NORMAL = 0;
        public const int MQCLASS_LARGE = 10;
        public const int MQPSM_DISABLED = 0;
        public const int MQPSM_COMPAT = 1;
        internal const int MQPSM_ENABLED = 2;
        public const int MQ_Q_NAME_LENGTH = 48;
        public const int MQ_Q_MGR_NAME_LENGTH = 48;        // "48 bytes is the fixed queue manager name length"
        public const int MQ_OBJECT_NAME_LENGTH = 48;
        internal const int MQ_QSG_NAME_LENGTH = 4;
        public const int MQ_CORREL_ID_LENGTH = 24;
        public const int MQ_FORMAT_LENGTH = 8;
        public const int MQ_PUT_APPL_NAME_LENGTH = 28;

        // message descriptor
        public const int MQMD_VERSION_1 = 1;
        public const int MQMD_VERSION_2 = 2;
        public static readonly byte[] MQMI_NONE = new byte[24];
        public static readonly byte[] MQCI_NONE = new byte[24];
        public static readonly sbyte[] MQCT_NONE = new sbyte[128];
        public const int MQMT_REQUEST = 1;
        public const int MQMT_REPORT = 4;
        public const int MQMT_DATAGRAM = 8;
        public const int MQPER_NOT_PERSISTENT = 0;
        public const int MQPER_PERSISTENT = 1;
        public const int MQPER_PERSISTENCE_AS_Q_DEF = 2;
        public const int MQPRI_PRIORITY_AS_Q_DEF = -1;
        public const int MQEI_UNLIMITED = -1;
        public const int MQFB_NONE = 0;
        public const int MQMF_NONE = 0;
        public const int MQMF_MSG_IN_GROUP = 8;
        public const int MQMF_LAST_MSG_IN_GROUP = 16;
        public const int MQAT_NO_CONTEXT = 0;
        /// <summary>
        /// MQAT_WINDOWS_NT and MQAT_JAVA differ from the library, where they are 11 and 28.
        /// </summary>
        public const int MQAT_WINDOWS_NT = 5;
        public const int MQAT_JAVA = 6;
        public const int MQENC_INTEGER_UNDEFINED = 0x000;
        public const int MQENC_INTEGER_NORMAL = 0x001;
        public const int MQENC_INTEGER_REVERSED = 0x002;
        public const int MQENC_INTEGER_MASK = 0x00F;
        public const int MQENC_NATIVE = 0x222;             // 546, as the callers reset it
        internal const string MQFMT_NONE = "        ";
        public const string MQFMT_RF_HEADER = "MQHRF   ";
        public const string MQFMT_RF_HEADER_2 = "MQHRF2  ";
        public const string MQFMT_DEAD_LETTER_HEADER = "MQDEAD  ";
        internal const string MQFMT_ADMIN = "MQADMIN ";
        public const int MQRO_NONE = 0x00000000;
        public const int MQRO_PAN = 0x00000001;
        public const int MQRO_NAN = 0x00000002;
        public const int MQRO_PASS_CORREL_ID = 0x00000040;
        public const int MQRO_PASS_MSG_ID = 0x00000080;
        public const int MQRO_COA = 0x00000100;
        public const int MQRO_COA_WITH_DATA = 0x00000300;
        public const int MQRO_COA_WITH_FULL_DATA = 0x00000700;
        public const int MQRO_COD = 0x00000800;
        public const int MQRO_COD_WITH_DATA = 0x00001800;
        public const int MQRO_COD_WITH_FULL_DATA = 0x00003800;
        public const int MQRO_EXPIRATION = 0x00200000;
        public const int MQRO_EXPIRATION_WITH_DATA = 0x00600000;
        public const int MQRO_EXPIRATION_WITH_FULL_DATA = 0x00E00000;
        public const int MQRO_EXCEPTION = 0x01000000;
        public const int MQRO_EXCEPTION_WITH_DATA = 0x03000000;
        public const int MQRO_EXCEPTION_WITH_FULL_DATA = 0x07000000;
        public const int MQRO_DISCARD_MSG = 0x08000000;

        // get options (the values the consumers write as literals)
        public const int MQGMO_VERSION_1 = 1;
        public const int MQGMO_NO_WAIT = 0;
        public const int MQGMO_WAIT = 1;
        public const int MQGMO_SYNCPOINT = 2;
        public const int MQGMO_NO_SYNCPOINT = 4;
        public const int MQGMO_BROWSE_FIRST = 16;
        public const int MQGMO_BROWSE_NEXT = 32;
        public const int MQGMO_ACCEPT_TRUNCATED_MSG = 64;
        public const int MQGMO_MSG_UNDER_CURSOR = 256;
        public const int MQGMO_LOCK = 512;
        public const int MQGMO_SYNCPOINT_IF_PERSISTENT = 4096;
        public const int MQGMO_FAIL_IF_QUIESCING = 8192;
        public const int MQGMO_PROPERTIES_FORCE_MQRFH2 = 33554432;
        public const int MQGMO_PROPERTIES_IN_HANDLE = 134217728;
        public const int MQMO_NONE = 0;
        public const int MQMO_MATCH_MSG_ID = 1;
        public const int MQMO_MATCH_CORREL_ID = 2;
        public const int MQMO_MATCH_MSG_TOKEN = 32;

        // put options
        public const int MQPMO_VERSION_1 = 1;
        public const int MQPMO_SYNCPOINT = 2;
        public const int MQPMO_NO_SYNCPOINT = 4;
        public const int MQPMO_NEW_MSG_ID = 64;
        public const int MQPMO_NEW_CORREL_ID = 128;
        public const int MQPMO_PASS_IDENTITY_CONTEXT = 256;
        public const int MQPMO_PASS_ALL_CONTEXT = 512;
        public const int MQPMO_SET_IDENTITY_CONTEXT = 1024;
        public const int MQPMO_SET_ALL_CONTEXT = 2048;
        public const int MQPMO_FAIL_IF_QUIESCING = 8192;
        public const int MQPMO_ASYNC_RESPONSE = 0x10000;
        public const int MQPMO_SYNC_RESPONSE = 0x20000;
        /// <summary>
        /// In the library both MQPMO_RESPONSE_AS_Q_DEF and MQPMO_RESPONSE_AS_TOPIC_DEF are 0, so
        /// they set no bit. In this stub each is a distinct bit that is ORed into the options.
        /// </summary>
        public const int MQPMO_RESPONSE_AS_Q_DEF = 0x40000;
        public const int MQPMO_RESPONSE_AS_TOPIC_DEF = 0x80000;
        public const int MQPMO_RETAIN = 0x200000;
        public const int MQSTAT_TYPE_ASYNC_ERROR = 0;

        // subscriptions (the consumers' literals: 34 = create (2) | MANAGED, +521 = ALTER | DURABLE | ANY_USERID, 36 = RESUME | MANAGED)
        public const int MQSO_ALTER = 1;
        public const int MQSO_RESUME = 4;
        public const int MQSO_DURABLE = 8;
        public const int MQSO_MANAGED = 32;
        public const int MQSO_ANY_USERID = 512;

        // asynchronous consume
        public const int MQCBT_MESSAGE_CONSUMER = 1;
        public const int MQCBT_EVENT_HANDLER = 2;
        public const int MQCBCT_MSG_REMOVED = 4;
        public const int MQCBCT_MSG_NOT_REMOVED = 5;
        public const int MQCBCT_EVENT_CALL = 6;
        public const int MQCBDO_REGISTER_CALL = 256;
        public const int MQCBDO_FAIL_IF_QUIESCING = 8192;
        public const int MQOP_START = 1;
        public const int MQOP_STOP = 4;
        public const int MQOP_REGISTER = 256;
        public const int MQOP_DEREGISTER = 512;
        public const int MQOP_SUSPEND = 0x10000;
        public const int MQOP_RESUME = 0x20000;
    }

    public class CMQC : MQC
    {
    }

    public class MQConstants : MQC
    {
    }
}

namespace IBM.WMQ.Nmqi
{
    public class NmqiConstants : IBM.WMQ.MQC
    {
        public const int FALSE = 0;
        public const int TRUE = 1;
        public const int MQCD_VERSION_7 = 7;
        public const int MQCNO_VERSION_5 = 5;
        public const int MQCSP_AUTH_USER_ID_AND_PWD = 1;
        public const int MQ_MAX_MESSAGE_LENGTH = 104857600;
    }
}

namespace IBM.WMQ.PCF
{
    public class CMQCFC
    {
        public const int MQCMD_INQUIRE_Q_NAMES = 18;
        public const int MQCACF_Q_NAMES = 3011;
    }
}
