using System;


namespace IBM.XMS.WMQ
{
    struct XMSWMQC
    {
        /// <summary>
        /// Formal name of the provider. </summary>
        public const String XMS_WMQ_FORMAL_NAME = "Message Service Client .NET ";

        /// <summary>
        /// These are the names of the known message classes. Users may use these constant values with
        /// the XmsPropertyContext.GetXXXProperty methods to obtain type information about messages.
        /// </summary>
        public const String MESSAGE_CLASS_NONE = "XMS_MESSAGE_TYPE_BASE";
        public const String MESSAGE_CLASS_TEXT = "XMS_MESSAGE_TYPE_TEXT";
        public const String MESSAGE_CLASS_OBJECT = "XMS_MESSAGE_TYPE_OBJECT";
        public const String MESSAGE_CLASS_MAP = "XMS_MESSAGE_TYPE_MAP";
        public const String MESSAGE_CLASS_STREAM = "XMS_MESSAGE_TYPE_STREAM";
        public const String MESSAGE_CLASS_BYTES = "XMS_MESSAGE_TYPE_BYTES";

        public const int PSB_REPLY_DATA_MISSING = 1;
        public const String BLOCKED_DESTINATION = "blockedDestinationCode";

        /// <summary>
        /// These masks isolate the integer and float fields of an encoding value. For example, 546
        /// &amp; 0x00F gives 2 (reversed integer) and 546 &amp; 0xF00 gives 512 (reversed float).
        /// </summary>
        public const int ENC_INTEGER_MASK = 0x00F;
        public const int ENC_FLOAT_MASK = 0xF00;


    /** Version ID of the link. */ 
    public const String VERSION = "VER"; 
    /** Description of the link. */ 
    public const String DESCRIPTION = "DESC"; 
    /** Transport type used by the link. */ 
    public const String TRANSPORT_TYPE = "TRAN"; 
    /** The client ID string to link to a durable queue manager subscription. */ 
    public const String CLIENT_ID = "CID"; 
    /** Name of the queue manager */ 
    public const String QUEUE_MANAGER = "QMGR"; 
    /** Host name */ 
    public const String HOST_NAME = "HOST"; 
    /** Port number */ 
    public const String PORT = "PORT"; 
    /** Channel name */ 
    public const String CHANNEL = "CHAN"; 
    /** Coded character set identifier */ 
    public const String CCSID = "CCS"; 
    /** Name of the receive exit that the client should use */ 
    public const String RECEIVE_EXIT = "RCX"; 
    /** Initialisation data to be passed to the receive exit. */ 
    public const String RECEIVE_EXIT_INIT = "RCXI"; 
    /** Nameof the security exit that the client should use */ 
    public const String SECURITY_EXIT = "SCX"; 
    /** Initialisation data to be passed to the security exit. */ 
    public const String SECURITY_EXIT_INIT = "SCXI"; 
    /** Name of the send exit that the client should use */ 
    public const String SEND_EXIT = "SDX"; 
    /** Initialisation data to be passed to the send exit. */ 
    public const String SEND_EXIT_INIT = "SDXI"; 
    /** Syncpoint all gets indicator */ 
    public const String SYNCPOINT_ALL_GETS = "SPAG"; 
    /** Indicates if JMS connection support connection pooling */ 
    public const String USE_CONN_POOLING = "UCP"; 
    /** Polling interval */ 
    public const String POLLING_INTERVAL = "PINT"; 
    /** Message batch size */ 
    public const String MSG_BATCH_SIZE = "MBS"; 
    /** Cipher suite that should be used when TLS or SSL is chosen */ 
    public const String SSL_CIPHER_SUITE = "SCPHS"; 
    /** Message verification on server SSL certificate. */ 
    public const String SSL_PEER_NAME = "SPEER"; 
    /** List of directory containing the SSL certificate revocation list. */ 
    public const String SSL_CERT_STORES = "SCRL"; 
    /** Fail if quiesce indicator. */ 
    public const String FAIL_IF_QUIESCE = "FIQ"; 
    /** Minimum time between runs of the DEST_CONNECT_ANY algorithm. */ 
    public const String RESCAN_INTERVAL = "RINT"; 
    /** Local address used when binding a client to a specific address. */ 
    public const String LOCAL_ADDRESS = "LA"; 
    // Enterprise provideroptions 
    /** Name of the broker control queue. */ 
    public const String BROKER_CONTROL_QUEUE = "BCON"; 
    /** Name of the broker queue for messages published to the broker. */ 
    public const String BROKER_PUB_QUEUE = "BPUB"; 
    /** Name of the broker queue for messages delivered from the broker. */ 
    public const String BROKER_SUB_QUEUE = "BSUB"; 
    /** Name of the broker queue for control messages delivered from the broker. */ 
    public const String BROKER_CCSUB_QUEUE = "CCSUB"; 
    /** Name of the queue manager on which the broker is running. */ 
    public const String BROKER_QUEUE_MANAGER = "BQM"; 
    /** Version of the broker to which the listener is connected. */ 
    public const String BROKER_VERSION = "BVER"; 
    /** Determines whether message selection is performed in the client or the broker. */ 
    public const String MESSAGE_SELECTION = "MSEL"; 
    /** Rate at which synchronous publications are acknowledged by the broker. */ 
    public const String PUB_ACK_INTERVAL = "PAI"; 
    /** Rate at which status messages are sent to the broker from subscribers. */ 
    public const String STATUS_REFRESH_INTERVAL = "SRI"; 
    /** WebSphere MQ queue used to store subscriber state for brokers that do not support the REFRESH command. */ 
    public const String SUBSCRIPTION_STORE = "SUBST"; 
    /** Indicates what level of subscription cleanup the broker applies to subscriptions. */ 
    public const String CLEANUP_LEVEL = "CL"; 
    /** Indicates how often the broker performs subscription cleanup when the V2 cleanup algorithm is selected. */ 
    public const String CLEANUP_INTERVAL = "CLINT"; 
    /** Message Consumer clone support enablement. */ 
    public const String CLONE_SUPPORT = "CLS"; 
    /** Message Consumers with this indication set do not receive a copy of each retained publication. */ 
    public const String SPARSE_SUBS = "SSUBS"; 
    //   WebSphere MQ Enterprise provider options 
    /** Name of the model queue that the listener uses for temporary dynamic queues. */ 
    public const String TEMPORARY_MODEL = "TM"; 
    /** Length of time for which a message sent by a temporary producer is retained. */ 
    public const String MESSAGE_RETENTION = "MRET"; 
    /** XMS prefix for the names of temporary queues. */ 
    public const String TEMPQ_PREFIX = "TQPFX"; 

    /** The name of the property which the integrator overrides with the 
     * content of the JMS_IBM_ArmCorrelator field in the message's MQRFH2 header. */
    internal const String ARM_CORRELATOR_PROPERTY="JMS_IBM_ArmCorrelator";

    /** The name of the property which the WAS JMS Resource Manager 
     * overrides with the content of the JMS_IBM_RMCorrelator field in the 
     * message's MQRFH2 header. */
    internal const String WAS_RM_CORRELATOR_PROPERTY="JMS_IBM_RMCorrelator";
    }
}
