/*
 * Builds the connection factory's static lookup table, which maps each property name a caller may
 * use to a validator object for that property. The static constructor runs once, before the type
 * is first used. It calls LoadMqiAssemblies, records the common-services Type, optionally writes
 * trace output, and then fills the table. Most properties are registered under three names
 * (canonical, admin and short admin), each with its own validator instance built for that naming
 * domain, while a few have only a canonical entry. Entry and exit trace calls bracket the work
 * through the shared trace component.
 */
using System;
using System.Security.Permissions;
using System.Collections;
using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Provider;
using IBM.XMS.Client.Impl;
using IBM.XMS.Admin.Objects;

namespace IBM.XMS.Client.WMQ
{
    /// <summary>
    /// XMS .Net WebSphere MQ connection factory
    /// </summary>
    public partial class WmqConnectionFactory : WmqPropertyContext, ProviderConnectionFactory
    {
        /// <summary>
        /// Trace component shared by every trace call in the class, registered under the
        /// "XmsFactories" group with a message resource name. Static field initializers all run
        /// before the static constructor body, so tc is already set when the constructor's first
        /// EntryEnabled check reads it.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqConnectionFactory),
                                                               "XmsFactories",
                                                               "IBM.XMS.NLS.CWSMQMessages");

        ///<summary>
        /// This must be set before any properties are set, so that we can reference the correct property validator.
        ///</summary>
        private static Hashtable propertyValidators = new Hashtable();

        /// <summary>
        /// Starts null and is not assigned by the static constructor, so any code that reads it
        /// must allow for null until something else sets it.
        /// </summary>
        internal static WmqPropertyHandler propertyStore = null;

        /// <summary>
        /// These three assembly names are plain static strings, not const or readonly, so code in
        /// this class is free to reassign them at run time.
        /// </summary>
        private static string IBM_WMQ_SPI_ASSEMBLY_FULLNAME = "amqmdnsp";
        private static string IBM_WMQ_BASE_ASSEMBLY_FULLNAME = "amqmdnet";
        private static string IBM_WMQ_CMS_ASSEMBLY_FULLNAME = "amqmdxcs";

        /// <summary>
        /// Starts false and is left unchanged by the static constructor.
        /// </summary>
        private static bool loadedMqiCommonServices_ = false;

        /// <summary>
        /// Holds a Type rather than an instance. It is assigned in the static constructor right
        /// after the assembly load step, so it is non-null once type initialization has finished
        /// without an exception.
        /// </summary>
        private static Type mqiCommonServicesType_ = null;

        /// <summary>
        /// Runs once per application domain, before the first static member access or instance
        /// creation. If anything in it throws, the runtime surfaces a TypeInitializationException,
        /// and every later use of the type fails the same way. The table below would then never
        /// become usable.
        /// </summary>
        static WmqConnectionFactory()
        {
            // Both the entry and exit trace calls are guarded by EntryEnabled, so when tracing is
            // off the only cost is the flag check.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "WmqConnectionFactory(static)");

            // Load Amqmdnet
            LoadMqiAssemblies();
            mqiCommonServicesType_ = typeof(XmsManagedCommonServices);

            // Writes an identification string into the trace dump only when dump-level tracing is
            // on. It has no effect on the table or any other state.
            if (tc.DumpEnabled)
            {
                Tr.Dump(tc, "IBM.XMS.WMQ.WmqConnectionFactory", "static", "SCCS id", "@(#) 1.26.1.9 clients/dotnetclient/src/code/ClientWmq/Factories/WmqConnectionFactory.cs, netClient, nn200, nn200-L140304 13/09/13 14:44:33");
            }

            // No catch follows, so any exception from an Add below escapes the static constructor,
            // and the finally still writes the exit trace first.
            try
            {
                // Each validator receives the naming domain of the key it is stored under. Looking
                // up "CCSID" therefore returns a WMQQMgrCCSIDPropertyValidator built with the
                // admin domain, "XMSC_WMQ_QMGR_CCSID" returns one built with the canonical domain,
                // and "CCS" returns one built with the short admin domain. Each alias gets a
                // separate instance, so the instance itself carries which naming form the caller
                // used. This first entry has only a canonical key.
                propertyValidators.Add("XMSC_ADMIN_OBJECT_TYPE", new WMQAdminObjectPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                // Hashtable.Add throws ArgumentException when a key is already present, and that
                // would abort type initialization. A new name added here must therefore differ
                // from every existing key, including short ones such as "CL", "SS", "TM" and "LA".
                propertyValidators.Add("XMSC_WMQ_BROKER_CC_SUBQ", new WMQBrokerControlQPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                propertyValidators.Add("BROKERCCSUBQ", new WMQBrokerControlQPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));
                propertyValidators.Add("CCSUB", new WMQBrokerControlQPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));
                propertyValidators.Add("XMSC_WMQ_BROKER_CONTROLQ", new WMQBrokerControlQPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                propertyValidators.Add("BROKERCONQ", new WMQBrokerControlQPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));
                propertyValidators.Add("BCON", new WMQBrokerControlQPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));
                propertyValidators.Add("XMSC_WMQ_BROKER_PUBQ", new WMQBrokerPubQPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                propertyValidators.Add("BROKERPUBQ", new WMQBrokerPubQPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));
                propertyValidators.Add("BPUB", new WMQBrokerPubQPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));
                propertyValidators.Add("XMSC_WMQ_BROKER_QMGR", new WMQBrokerQMgrPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                propertyValidators.Add("BROKERQMGR", new WMQBrokerQMgrPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));
                propertyValidators.Add("BQM", new WMQBrokerQMgrPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));
                propertyValidators.Add("XMSC_WMQ_BROKER_SUBQ", new WMQBrokerSubQPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                propertyValidators.Add("BROKERSUBQ", new WMQBrokerSubQPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));
                propertyValidators.Add("BSUB", new WMQBrokerSubQPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));
                // This canonical key is camel case, unlike the XMSC_ keys. Because matching is
                // case-sensitive, a caller must use exactly "brokerVersion" to reach the
                // canonical-domain validator.
                propertyValidators.Add("brokerVersion", new WMQBrokerVersionPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                propertyValidators.Add("BROKERVER", new WMQBrokerVersionPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));
                propertyValidators.Add("BVER", new WMQBrokerVersionPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));
                propertyValidators.Add("XMSC_WMQ_QMGR_CCSID", new WMQQMgrCCSIDPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                // The admin name "CCSID" and the short name "CCS" are distinct keys, because
                // matching compares whole strings rather than prefixes.
                propertyValidators.Add("CCSID", new WMQQMgrCCSIDPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));
                propertyValidators.Add("CCS", new WMQQMgrCCSIDPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));
                propertyValidators.Add("XMSC_WMQ_CCDTURL", new WMQCCDTURLPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                propertyValidators.Add("CCDTURL", new WMQCCDTURLPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));
                propertyValidators.Add("CCDT", new WMQCCDTURLPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));
                propertyValidators.Add("XMSC_WMQ_CHANNEL", new WMQChannelPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                propertyValidators.Add("CHANNEL", new WMQChannelPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));
                propertyValidators.Add("CHAN", new WMQChannelPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));
                propertyValidators.Add("XMSC_WMQ_CLEANUP_INTERVAL", new WMQCleanupIntervalPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                propertyValidators.Add("CLEANUPINT", new WMQCleanupIntervalPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));
                propertyValidators.Add("CLINT", new WMQCleanupIntervalPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));
                propertyValidators.Add("XMSC_WMQ_CLEANUP_LEVEL", new WMQCleanupLevelPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                propertyValidators.Add("CLEANUP", new WMQCleanupLevelPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));
                propertyValidators.Add("CL", new WMQCleanupLevelPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));
                propertyValidators.Add("XMSC_CLIENT_ID", new WMQClientIDPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                propertyValidators.Add("CLIENTID", new WMQClientIDPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));
                propertyValidators.Add("CID", new WMQClientIDPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));
                // "failIfQuiesce" and "FAILIFQUIESCE" differ only in case, so the case-sensitive
                // table holds them as two separate entries. Each maps to a validator with a
                // different domain, and the Add calls do not collide.
                propertyValidators.Add("failIfQuiesce", new WMQFailIfQuiescePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                propertyValidators.Add("FAILIFQUIESCE", new WMQFailIfQuiescePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));
                propertyValidators.Add("FIQ", new WMQFailIfQuiescePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));
                propertyValidators.Add("XMSC_WMQ_HOST_NAME", new WMQHostnamePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                propertyValidators.Add("HOSTNAME", new WMQHostnamePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));
                propertyValidators.Add("HOST", new WMQHostnamePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));
                propertyValidators.Add("XMSC_WMQ_LOCAL_ADDRESS", new WMQLocalAddressPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                propertyValidators.Add("LOCALADDRESS", new WMQLocalAddressPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));
                propertyValidators.Add("LA", new WMQLocalAddressPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));
                propertyValidators.Add("XMSC_WMQ_MESSAGE_SELECTION", new WMQMessageSelectionPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                propertyValidators.Add("MSGSELECTION", new WMQMessageSelectionPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));
                propertyValidators.Add("MSEL", new WMQMessageSelectionPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));
                propertyValidators.Add("XMSC_WMQ_MSG_BATCH_SIZE", new WMQMsgBatchSizePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                propertyValidators.Add("MSGBATCHSZ", new WMQMsgBatchSizePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));
                propertyValidators.Add("MBS", new WMQMsgBatchSizePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));
                propertyValidators.Add("XMSC_WMQ_POLLING_INTERVAL", new WMQPollingIntervalPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                propertyValidators.Add("POLLINGINT", new WMQPollingIntervalPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));
                propertyValidators.Add("PINT", new WMQPollingIntervalPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));
                // The short admin key for the port property is "PORTO", not "PORT". "PORT" is
                // already taken by the admin entry on the next line, and a second Add of the same
                // key would throw.
                propertyValidators.Add("XMSC_WMQ_PORT", new WMQPortPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                propertyValidators.Add("PORT", new WMQPortPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));
                propertyValidators.Add("PORTO", new WMQPortPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));
                propertyValidators.Add("XMSC_WMQ_PUB_ACK_INTERVAL", new WMQPubAckIntervalPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                propertyValidators.Add("PUBACKINT", new WMQPubAckIntervalPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));
                propertyValidators.Add("PAI", new WMQPubAckIntervalPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));
                // An alias does not need to resemble its canonical name, because lookup is purely
                // by key string. Here the admin and short names "QMANAGER" and "QMGR" both reach
                // the queue manager validator.
                propertyValidators.Add("XMSC_WMQ_QUEUE_MANAGER", new WMQQueueManagerPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                propertyValidators.Add("QMANAGER", new WMQQueueManagerPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));
                propertyValidators.Add("QMGR", new WMQQueueManagerPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));
                // The receive, security and send exit properties each have a companion "_INIT"
                // property, and the companion uses a different validator type. The exit name and
                // its init data are therefore validated independently under their own keys.
                propertyValidators.Add("XMSC_WMQ_RECEIVE_EXIT", new WMQReceiveExitPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                propertyValidators.Add("RECEXIT", new WMQReceiveExitPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));
                propertyValidators.Add("RCX", new WMQReceiveExitPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));
                propertyValidators.Add("XMSC_WMQ_RECEIVE_EXIT_INIT", new WMQReceiveExitInitPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                propertyValidators.Add("RECEXITINIT", new WMQReceiveExitInitPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));
                propertyValidators.Add("RCXI", new WMQReceiveExitInitPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));
                propertyValidators.Add("XMSC_WMQ_RESCAN_INTERVAL", new WMQRescanIntervalPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                propertyValidators.Add("RESCANINT", new WMQRescanIntervalPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));
                propertyValidators.Add("RINT", new WMQRescanIntervalPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));
                propertyValidators.Add("XMSC_WMQ_SECURITY_EXIT", new WMQSecurityExitPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                propertyValidators.Add("SECEXIT", new WMQSecurityExitPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));
                propertyValidators.Add("SCX", new WMQSecurityExitPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));
                propertyValidators.Add("XMSC_WMQ_SECURITY_EXIT_INIT", new WMQSecurityExitInitPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                propertyValidators.Add("SECEXITINIT", new WMQSecurityExitInitPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));
                propertyValidators.Add("SCXI", new WMQSecurityExitInitPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));
                propertyValidators.Add("XMSC_WMQ_SEND_EXIT", new WMQSendExitPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                propertyValidators.Add("SENDEXIT", new WMQSendExitPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));
                propertyValidators.Add("SDX", new WMQSendExitPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));
                propertyValidators.Add("XMSC_WMQ_SEND_EXIT_INIT", new WMQSendExitInitPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                propertyValidators.Add("SENDEXITINIT", new WMQSendExitInitPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));
                propertyValidators.Add("SDXI", new WMQSendExitInitPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));
                propertyValidators.Add("XMSC_WMQ_SPARSE_SUBSCRIPTIONS", new WMQSparseSubscriptionsPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                propertyValidators.Add("SPARSESUBS", new WMQSparseSubscriptionsPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));
                propertyValidators.Add("SSUBS", new WMQSparseSubscriptionsPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));
                propertyValidators.Add("XMSC_WMQ_SSL_CIPHER_SUITE", new WMQSSLCipherSuitePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                propertyValidators.Add("SSLCIPHERSUITE", new WMQSSLCipherSuitePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));
                propertyValidators.Add("SCPHS", new WMQSSLCipherSuitePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));
                propertyValidators.Add("XMSC_WMQ_SSL_FIPS_REQUIRED", new WMQSSLFipsRequiredPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                propertyValidators.Add("SSLFIPSREQUIRED", new WMQSSLFipsRequiredPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));
                propertyValidators.Add("SFIPS", new WMQSSLFipsRequiredPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));
                propertyValidators.Add("XMSC_WMQ_SSL_KEY_RESETCOUNT", new WMQSSLResetCountPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                propertyValidators.Add("SSLRESETCOUNT", new WMQSSLResetCountPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));
                propertyValidators.Add("SRC", new WMQSSLResetCountPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));
                propertyValidators.Add("XMSC_WMQ_STATUS_REFRESH_INTERVAL", new WMQStatusRefreshIntervalPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                propertyValidators.Add("STATREFRESHINT", new WMQStatusRefreshIntervalPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));
                propertyValidators.Add("SRI", new WMQStatusRefreshIntervalPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));
                propertyValidators.Add("XMSC_WMQ_SUBSCRIPTION_STORE", new WMQSubscriptionStorePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                propertyValidators.Add("SUBSTORE", new WMQSubscriptionStorePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));
                propertyValidators.Add("SS", new WMQSubscriptionStorePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));
                propertyValidators.Add("XMSC_WMQ_SYNCPOINT_ALL_GETS", new WMQSyncpointAllGetsPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                propertyValidators.Add("SYNCPOINTALLGETS", new WMQSyncpointAllGetsPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));
                propertyValidators.Add("SPAG", new WMQSyncpointAllGetsPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));
                // Another camel-case canonical key. "targetClient" must be matched exactly, while
                // its admin and short forms ("TARGCLIENTMATCHING" and "TCM") are upper case.
                propertyValidators.Add("targetClient", new WMQTargetClientMatchingPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                propertyValidators.Add("TARGCLIENTMATCHING", new WMQTargetClientMatchingPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));
                propertyValidators.Add("TCM", new WMQTargetClientMatchingPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));
                propertyValidators.Add("XMSC_WMQ_TEMPORARY_MODEL", new WMQTemporaryModelPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                propertyValidators.Add("TEMPMODEL", new WMQTemporaryModelPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));
                propertyValidators.Add("TM", new WMQTemporaryModelPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));
                // The connection mode property is reached through the admin name "TRANSPORT" and
                // the short name "TRAN". This is another case where the aliases share no text with
                // the canonical key.
                propertyValidators.Add("XMSC_WMQ_CONNECTION_MODE", new WMQConnectionModePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                propertyValidators.Add("TRANSPORT", new WMQConnectionModePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));
                propertyValidators.Add("TRAN", new WMQConnectionModePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));
                propertyValidators.Add("XMSC_WMQ_USE_CONNECTION_POOLING", new WMQConnectionPoolingPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                propertyValidators.Add("USECONNPOOLING", new WMQConnectionPoolingPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));
                propertyValidators.Add("UCP", new WMQConnectionPoolingPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));
                // These four properties are registered only under canonical names, and so is
                // XMSC_ADMIN_OBJECT_TYPE above. A lookup by any admin-style or short name for them
                // finds no entry and gets null from the Hashtable indexer.
                propertyValidators.Add("XMSC_CONNECTION_TYPE_NAME", new WMQConnectionTypeNamePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                propertyValidators.Add("XMSC_CONNECTION_TYPE", new WMQConnectionTypePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                // XMSC_PASSWORD and XMSC_USERID each have a canonical-domain validator and no
                // admin or short alias.
                propertyValidators.Add("XMSC_PASSWORD", new WMQPasswordPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                propertyValidators.Add("XMSC_USERID", new WMQUserIDPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                // The last property, which registers its canonical, admin and short admin names in
                // the same three-key pattern as most of the table.
                propertyValidators.Add("XMSC_ASYNC_EXCEPTIONS", new WMQAsyncExceptionsPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL));
                propertyValidators.Add("ASYNCEXCEPTION", new WMQAsyncExceptionsPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN));
                propertyValidators.Add("AEX", new WMQAsyncExceptionsPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN));
            }
            finally
            {
                // Runs whether the table fill completes or an Add throws, so the exit trace for
                // the static constructor is written in both cases.
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "WmqConnectionFactory(static)");
            }
        }
    }
}
