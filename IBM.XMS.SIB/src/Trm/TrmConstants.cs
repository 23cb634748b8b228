using System;

namespace IBM.XMS.SIB.Trm
{
    /// <summary>
    /// String names and values for the bootstrap and connection properties, plus their defaults.
    /// </summary>
    internal class TrmConstants
    {
        public const String BUSNAME = "busName";

        // Bootstrap connection property names
        public const String TARGET_TRANSPORT_CHAIN = "targetTransportChain";
        // The following constants are related to TARGET_TRANSPORT_CHAIN

        // Target Chain Transport Names - values accepted by connectionProperties.TargetTransportChain
        public const String TARGET_TRANSPORT_CHAIN_BASIC = "InboundBasicMessaging";
        /// <summary>
        /// TrmEndPoint compares chain names with ==, so these values have to match exactly,
        /// including case.
        /// </summary>
        public const String TARGET_TRANSPORT_CHAIN_SECURE = "InboundSecureMessaging";

        // Default target chain to use
        public const String TARGET_TRANSPORT_CHAIN_DEFAULT = TARGET_TRANSPORT_CHAIN_BASIC;

        // Known Bootstrap chains
        public const String BOOTSTRAP_TRANSPORT_CHAIN_BASIC = "BootstrapBasicMessaging";
        /// <summary>
        /// TrmEndPoint maps each of these four bootstrap chain names to a TransportChain; any other
        /// name leaves the transport at Tcp.
        /// </summary>
        public const String BOOTSTRAP_TRANSPORT_CHAIN_SECURE = "BootstrapSecureMessaging";
        public const String BOOTSTRAP_TRANSPORT_CHAIN_TUNNELED = "BootstrapTunneledMessaging";
        public const String BOOTSTRAP_TRANSPORT_CHAIN_TUNNELED_SECURE = "BootstrapTunneledSecureMessaging";

        // Default Bootstrap chain to use
        public const String BOOTSTRAP_TRANSPORT_CHAIN_DEFAULT = BOOTSTRAP_TRANSPORT_CHAIN_BASIC;

        // Provider endpoints - equivalent of providerEndpoints property used for the bootstrap host
        public const String PROVIDER_ENDPOINTS = "providerEndpoints";

        // Default Provider endpoint components
        public const String PROVIDER_ENDPOINTS_LOCALHOST = "localhost";
        /// <summary>
        /// Kept as a string because TrmEndPoint stores the port as text and only converts it when
        /// Port is read.
        /// </summary>
        public const String PROVIDER_ENDPOINTS_PORT = "7276";
        /// <summary>
        /// An endpoint with no chain gets BootstrapBasicMessaging, which maps to
        /// TransportChain.Tcp.
        /// </summary>
        public const String PROVIDER_ENDPOINTS_TRANSPORT_CHAIN = BOOTSTRAP_TRANSPORT_CHAIN_BASIC;

        /*
         * For simplified connection to the SIB network - we let the user remain in the dark as to
         * which bus they're attaching to and which messaging engines live on there - therefore
         * the below properties will be remote target group and its qualifier (and type) -
         * default settings means that you will connect to any messaging engine you can find.
         */

        // Remote target group - values accepted by connectionProperties.RemoteTargetGroup
        public const String REMOTE_TARGET_GROUP = "remoteTargetGroup";

        // remote target type - used to scope the remote target group
        public const String REMOTE_TARGET_TYPE = "remoteTargetType";
        /// <summary>
        /// Remote target type values, which scope how the remote target group is read; the default
        /// is BusMember.
        /// </summary>
        public const String REMOTE_TARGET_TYPE_BUSMEMBER = "BusMember";
        public const String REMOTE_TARGET_TYPE_CUSTOM = "Custom";
        public const String REMOTE_TARGET_TYPE_DESTINATION = "Destination";
        public const String REMOTE_TARGET_TYPE_ME = "ME";
        public const String REMOTE_TARGET_TYPE_MEUUID = "MEUuid";

        // Default Remote Target Type to use
        public const String REMOTE_TARGET_TYPE_DEFAULT = REMOTE_TARGET_TYPE_BUSMEMBER;

        // The following constants are related to the above connection properties
        // targetSignificance property only has meaning if you set remote target type and group
        public const String TARGET_SIGNIFICANCE = "targetSignificance";
        /// <summary>
        /// Only meaningful when remote target type and group are set; the default is Preferred.
        /// </summary>
        public const String TARGET_SIGNIFICANCE_REQUIRED = "Required";
        public const String TARGET_SIGNIFICANCE_PREFERRED = "Preferred";
        // Default Target Significance to use
        public const String TARGET_SIGNIFICANCE_DEFAULT = TARGET_SIGNIFICANCE_PREFERRED;

        /// <summary>
        /// Connection proximity values; the default is Bus, the widest scope listed.
        /// </summary>
        public const String CONNECTION_PROXIMITY = "connectionProximity";
        public const String CONNECTION_PROXIMITY_SERVER = "Server";
        public const String CONNECTION_PROXIMITY_CLUSTER = "Cluster";
        public const String CONNECTION_PROXIMITY_HOST = "Host";
        public const String CONNECTION_PROXIMITY_BUS = "Bus";
        public const String CONNECTION_PROXIMITY_GROUP = "Group";
        // Default Connection Proximity to use
        public const String CONNECTION_PROXIMITY_DEFAULT = CONNECTION_PROXIMITY_BUS;

        // Values that connectionProperties.CredentialType can take
        public const String CREDENTIAL_USERID_PASSWORD = "Userid+Password";
        /// <summary>
        /// These credential type values contain spaces and a plus sign, so they have to be matched
        /// literally.
        /// </summary>
        public const String CREDENTIAL_USER_SUBJECT = "User subject";
        public const String CREDENTIAL_SIB_SUBJECT = "SIB subject";

        // Behavioural control and fine tuning
        public const String CONNECTION_MODE = "connectionMode";
        /// <summary>
        /// Connection mode values; the default is Normal.
        /// </summary>
        public const String CONNECTION_MODE_NORMAL = "Normal";
        public const String CONNECTION_MODE_RECOVERY = "Recovery";
        // Default Connection mode to use
        public const String CONNECTION_MODE_DEFAULT = CONNECTION_MODE_NORMAL;

        /// <summary>
        /// Subscription protocol values; the default is Unicast.
        /// </summary>
        public const String SUBSCRIPTION_PROTOCOL = "subscriptionProtocol";
        public const String SUBSCRIPTION_PROTOCOL_UNICAST = "Unicast";
        public const String SUBSCRIPTION_PROTOCOL_MULTICAST = "Multicast";
        public const String SUBSCRIPTION_PROTOCOL_UNICAST_AND_MULTICAST = "UnicastAndMulticast";
        // Default Subscription protocol to use
        public const String SUBSCRIPTION_PROTOCOL_DEFAULT = SUBSCRIPTION_PROTOCOL_UNICAST;

        /// <summary>
        /// Multicast interface property; the literal "none" is also the default.
        /// </summary>
        public const String MULTICAST_INTERFACE = "multicastInterface";
        public const String MULTICAST_INTERFACE_NONE = "none";
        // Default Multicast interface to use
        public const String MULTICAST_INTERFACE_DEFAULT = MULTICAST_INTERFACE_NONE;
    }
}
