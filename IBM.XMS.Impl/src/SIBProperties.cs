/*
 * Holds the string keys and enumerated string values for destination, connection-factory and
 * delivery properties, plus two int sentinels, all as compile-time constants that other classes in
 * this assembly compare against or read. Nothing here holds state. The endpoint parser relies on
 * the bootstrap chain values both to fill in a missing chain and to accept or reject a given one.
 * Because a const value is copied into each caller at compile time, a changed value only takes
 * effect in code that is rebuilt, which for this internal class means this assembly.
 */
namespace IBM.XMS.Impl
{
    /// <summary>
    /// Properties used when sending or receiving messages.
    /// </summary>
    internal class SIBProperties
    {
        ////////////////////////////////////////////////////////////////////////////
        // the following are SIB/J2EE/WMQi magic constants
        ////////////////////////////////////////////////////////////////////////////

        // For providerEndpoints to be valid, we need serverName, portNumber, 
        // protocol to be present, separated from each other by a colon, and
        // no others.
        public const string WPM_PROVIDER_ENDPOINTS       = "providerEndpoints"; //A/V pair for serverName, portNumber, protocol
        public const string PASSWORD                     = "password";
        public const string USERID                       = "userName";
        public const string WPM_BUS_NAME                 = "busName";
        public const string CLIENT_ID                    = "clientID";

        // SIB Admin/@technology/CF.properties.xml
        public const string WPM_DUR_SUB_HOME             = "durableSubscriptionHome";
        public const string WPM_HOST_NAME                = "serverName"; //Replaced by WPM_PROVIDER_ENDPOINTS in SIB 7.0
        public const string WPM_ME_NAME                  = "meName";
        public const string WPM_PORT                     = "portNumber"; //Replaced by WPM_PROVIDER_ENDPOINTS in SIB 7.0

        // SIB ME Admin Doc
        public const string WPM_READ_AHEAD               = "readAhead";

        public const string WPM_TEMP_Q_NAME_PREFIX       = "temporaryQueueNamePrefix";
        public const string WPM_TEMP_TOPIC_NAME_PREFIX   = "temporaryTopicNamePrefix";



        // These attributes come from
        //     Admin/@technology/JMSTopic.attributes.xml
        //     Admin/@technology/JMSQueue.attributes.xml
        //     Admin/@technology/JMSDestination.attributes.xml
        public const string WPM_NON_PERSISTENT_MAP       = "nonPersistentMapping";
        /// <summary>
        /// These are destination attribute keys. WPM_MULTICAST's value is "subscriptionProtocol",
        /// not a string containing multicast, so search on the string value as well as the constant
        /// name when tracing where one of these keys is read.
        /// </summary>
        public const string WPM_PERSISTENT_MAP           = "persistentMapping";
        public const string WPM_MULTICAST                = "subscriptionProtocol";
        public const string WPM_MULTICAST_INTERFACE      = "multicastInterface";
        public const string WPM_TARGET_GROUP             = "target";
        public const string WPM_TARGET_TYPE              = "targetType";
        public const string WPM_TARGET_SIGNIFICANCE      = "targetSignificance";
        public const string WPM_CONNECTION_PROXIMITY     = "connectionProximity";
        public const string WPM_TARGET_TRANSPORT_CHAIN   = "targetTransportChain";
        public const string WPM_TOPIC_SPACE              = "topicSpace";
        public const string WPM_TOPIC_NAME               = "topicName";
        public const string WPM_QUEUE_NAME               = "queueName";
                            
        public const string DEST_NAME                    = "DEST_NAME";
        public const string DEST_DISCRIM                 = "DEST_DISCRIM";

        // deliveryProperties
        public const string TIME_TO_LIVE     = "timeToLive";
        /// <summary>
        /// The same literals "timeToLive", "deliveryMode" and "priority" are passed straight to
        /// LoadPropertyInfo in the WMQI encoding class rather than through these constants, so
        /// changing a value here does not change that registration.
        /// </summary>
        public const string DELIVERY_MODE    = "deliveryMode";
        public const string DELIVERY_AS_APP  = "Application";
        public const string DELIVERY_PERSISTENT = "Persistent";
        public const string DELIVERY_NOT_PERSISTENT = "NonPersistent";
        /// <summary>
        /// This is an int sentinel, unlike the string keys around it. Its -1 equals
        /// PRIORITY_AS_DEST's -1, so the two can only be told apart by the property they belong to,
        /// not by value.
        /// </summary>
        public const int TIME_TO_LIVE_UNLIMITED = -1;

        public const string PRIORITY         = "priority";
        public const int PRIORITY_AS_DEST = -1;

        // WMQI
        // SIB Admin/@technology/JMSTopic.attributes.xml: (string enumerated)
        public const string WPM_INHIBIT_DESTINATION = "inhibitJMSDest";

        // SIB Admin/@technology/JMSQueue.attributes.xml: (string enumerated)
        public const string WPM_READ_AHEAD_DEFAULT = "Default";
        public const string WPM_READ_AHEAD_ON = "AlwaysOn";
        public const string WPM_READ_AHEAD_OFF = "AlwaysOff";
        public const string WPM_READ_AHEAD_AS_CONNECTION = "AsConnection";

        // SIB Admin/@technology/JMSDestination.attributes.xml: (string enumerated)
        public const string WPM_MAPPING_NONE = "None";
        public const string WPM_MAPPING_BEST_EFFORT_NON_PERSISTENT = "BestEffortNonPersistent";
        public const string WPM_MAPPING_EXPRESS_NON_PERSISTENT = "ExpressNonPersistent";
        public const string WPM_MAPPING_RELIABLE_NON_PERSISTENT = "ReliableNonPersistent";
        public const string WPM_MAPPING_RELIABLE_PERSISTENT = "ReliablePersistent";
        public const string WPM_MAPPING_ASSURED_PERSISTENT = "AssuredPersistent";
        public const string WPM_MAPPING_AS_DESTINATION = "AsSIBDestination";

        public const string WPM_TARGET_TYPE_BUSMEMBER = "BusMember";
        public const string WPM_TARGET_TYPE_CUSTOM = "Custom";
        public const string WPM_TARGET_TYPE_ME = "ME";
        public const string WPM_TARGET_TYPE_DESTINATION = "Destination";
        public const string WPM_TARGET_TYPE_MEUUID = "MEUuid";
        /// <summary>
        /// Each *_DEFAULT constant is defined as another constant rather than a literal, so it
        /// always equals that member's value; this one yields "BusMember". Changing a default means
        /// pointing it at a different member of its group.
        /// </summary>
        public const string WPM_TARGET_TYPE_DEFAULT = WPM_TARGET_TYPE_BUSMEMBER;

        public const string WPM_TARGET_SIGNIFICANCE_REQUIRED = "Required";
        public const string WPM_TARGET_SIGNIFICANCE_PREFERRED = "Preferred";
        public const string WPM_TARGET_SIGNIFICANCE_DEFAULT = WPM_TARGET_SIGNIFICANCE_PREFERRED;

        public const string WPM_CONNECTION_PROXIMITY_SERVER = "Server";
        public const string WPM_CONNECTION_PROXIMITY_CLUSTER = "Cluster";
        public const string WPM_CONNECTION_PROXIMITY_HOST = "Host";
        public const string WPM_CONNECTION_PROXIMITY_BUS = "Bus";
        public const string WPM_CONNECTION_PROXIMITY_DEFAULT = WPM_CONNECTION_PROXIMITY_BUS;

       public const string WPM_TARGET_TRANSPORT_CHAIN_BASIC = "InboundBasicMessaging";
       public const string WPM_TARGET_TRANSPORT_CHAIN_SECURE = "InboundSecureMessaging";
       /// <summary>
       /// These inbound chain values are separate from the bootstrap chains below. Only the
       /// bootstrap set is accepted by the endpoint validator.
       /// </summary>
       public const string WPM_TARGET_TRANSPORT_CHAIN_DEFAULT = WPM_TARGET_TRANSPORT_CHAIN_BASIC;

    // SIB Admin/@technology/CF.properties.xml
    public const string WPM_BOOTSTRAP_TRANSPORT_CHAIN_BASIC = "BootstrapBasicMessaging";
    /// <summary>
    /// The endpoint parser accepts exactly these four bootstrap chain strings, compared with
    /// ordinal, case-sensitive ==. It substitutes the default below when a chain is null, empty or
    /// blank, and a chain added here must also be added to that validator.
    /// </summary>
    public const string WPM_BOOTSTRAP_TRANSPORT_CHAIN_SECURE = "BootstrapSecureMessaging";
    public const string WPM_BOOTSTRAP_TRANSPORT_CHAIN_TUNNELED = "BootstrapTunneledMessaging";
    public const string WPM_BOOTSTRAP_TRANSPORT_CHAIN_TUNNELED_SECURE = "BootstrapTunneledSecureMessaging";
    /// <summary>
    /// Resolves to "BootstrapBasicMessaging". For example, an endpoint string with only host and
    /// port, such as "name:7276", splits into two parts, leaves the chain null, and so ends up with
    /// this value.
    /// </summary>
    public const string WPM_BOOTSTRAP_TRANSPORT_CHAIN_DEFAULT = WPM_BOOTSTRAP_TRANSPORT_CHAIN_BASIC;
    }
}
