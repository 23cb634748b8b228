/*
 * Validates, renames and maps XMS connection properties for MQ, and opens provider connections. A
 * static table, filled in the static constructor after three MQ assemblies load, maps property
 * names in canonical, admin or short-admin form to a validator built for that form. The
 * property-context overrides look a key up there to convert names and values between forms, to
 * check one value, or to run the cross-property checks against the shared context.
 * CreateProviderConnection reads user, password, mode and host, installs common services once per
 * process, rejects unsupported modes and builds a WmqConnection, wrapping failures as
 * XMSException.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.WMQ;
using IBM.XMS.Provider;
using IBM.WMQ;
using InternetProtocol = IBM.XMS.Util.InternetProtocol;

namespace IBM.XMS.WMQ
{
    /// <summary>
    /// Instances keep no validator state of their own. The constructor hands the static table to
    /// the WmqPropertyContext base, and the overrides below read that same static table directly,
    /// so any change to it affects every factory in the process at once. Connection creation enters
    /// through CreateProviderConnection, the ProviderConnectionFactory member, while
    /// MapFromCanonical, GetCanonicalKey, MapToCanonical, CrossPropertyValidate and
    /// ValidateProperty override members of the base class.
    /// </summary>
    class WmqConnectionFactory : WmqPropertyContext,
                                 ProviderConnectionFactory
    {

        /// <summary>
        /// The table is wrapped as synchronized, so individual reads and writes are thread-safe.
        /// Compound sequences still need their own locking.
        /// </summary>
        private readonly Hashtable properties_ = 
                                 Hashtable.Synchronized(new Hashtable(INITIAL_CAPACITY));

        /// <summary>
        /// Returns the user name of the current process from the environment, not the USERID
        /// property.
        /// </summary>
        protected internal virtual string ProcessUserId
        {
            // Environment.UserName is read on every access and never cached, so the value follows
            // the account tied to the calling thread at that moment. It does not consult any
            // property set on the factory. The entry and exit traces around the read are written
            // only when entry tracing is enabled.
            get
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "GetProcessUserId()");
                string userID = System.Environment.UserName;
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "GetProcessUserId()", userID);
                return userID;
            }
        }

        /// <summary>
        /// Full display name handed to Assembly.Load, which binds on simple name, version, culture
        /// and public key token together. Changing any one part makes the loader look for a
        /// different assembly, and a mismatch fails the static constructor. This name is loaded
        /// second, after the SPI assembly and before the CMS one.
        /// </summary>
        private const string IBM_WMQ_BASE_ASSEMBLY_FULLNAME =
            "amqmdnet, PublicKeyToken=dd3cb1c9aae9ec97, Version=1.0.0.3, Culture=Neutral";

        /// <summary>
        /// Loaded first, so when this assembly is absent its load failure is the one reported, even
        /// if the base and CMS assemblies are missing as well.
        /// </summary>
        private const string IBM_WMQ_SPI_ASSEMBLY_FULLNAME =
            "amqmdnsp, PublicKeyToken=4ec3909022c7abcc, Version=6.0.1.1, Culture=Neutral";

        /// <summary>
        /// Loaded last; the loop reaches this name only after both other assemblies have loaded.
        /// </summary>
        private const string IBM_WMQ_CMS_ASSEMBLY_FULLNAME =
            "amqmdxcs, PublicKeyToken=7a58d55a51981a15, Version=6.0.0.0, Culture=Neutral";

        /// <summary>
        /// Static field initialisers run before the static constructor body, so this trace
        /// component already exists when the static constructor and LoadMqiAssemblies write trace.
        /// The nested validator classes use the same component, so their entry, exit and exception
        /// traces appear under this factory's registration and obey its enabled flags.
        /// </summary>
        static private TraceComponent tc = Tr.Register(typeof(WmqConnectionFactory),
                                                  "WMQClient",
                                                  "IBM.XMS.NLS.CWSMQMessages");

        /// <summary>
        /// Besides sizing the property table, this value is the maximum subscriber-queue name
        /// length checked in WMQBrokerSubQPropertyValidator. Changing it changes both.
        /// </summary>
        private const int INITIAL_CAPACITY = 48;
        /// <summary>
        /// This flag and type are shared across all factories in the process. See
        /// LoadMqiCommonServices.
        /// </summary>
        private static bool loadedMqiCommonServices_ = false;
        /// <summary>
        /// Set to XmsManagedCommonServices by the static constructor but installed only later, when
        /// the first LoadMqiCommonServices call writes it into CommonServices.CommonServicesClass.
        /// Because the loaded flag blocks any second install, a different type placed here after
        /// the first connection would never be used.
        /// </summary>
        private static Type mqiCommonServicesType_;

        /// <summary>
        /// Maps every registered key, whatever its form, to a validator. The field initialiser runs
        /// before the static constructor body, which then fills the table, and every instance
        /// receives this same object through the base constructor. A lookup of an unregistered key
        /// returns null, which each override below treats as the key having no validator.
        /// </summary>
        static readonly Hashtable propertyValidators = Hashtable.Synchronized(new Hashtable());
        /// <summary>
        /// The static constructor loads the MQ assemblies first, so a missing assembly surfaces as
        /// a type-initialisation failure the first time this class is touched.
        /// </summary>
        static WmqConnectionFactory()
        {
            // Runs before the try/finally, so a load failure leaves without the static-constructor
            // entry and exit traces and before any validator has been registered.
            LoadMqiAssemblies();
            // typeof only records the type here; nothing about the base library's common services
            // changes until a connection is created.
            mqiCommonServicesType_ = typeof(XmsManagedCommonServices);

            // Writes an identification string to dump trace once, when the type is initialised. It
            // has no effect on behaviour.
            if (tc.DumpEnabled)
                Tr.Dump(tc, "IBM.XMS.WMQ.WmqConnectionFactory",
                        new Object[] { "static",
                                       "SCCS id",
                                       "@(#) 1.72.1.4 clients/dotnetclient/src/code/Wmq/Impl/WmqConnectionFactory.cs, netClient, nn200, nn200-L140304 13/07/12 10:50:41" });

            // The finally guarantees the exit trace even when a validator constructor throws. Such
            // an exception still escapes, and type initialisation fails with it.
            try
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WmqConnectionFactory", "static()");
                // These three string entries are replaced by validator objects further down. Every
                // value in the table must end up as a WMQPropertyValidator, because
                // MapFromCanonical, GetCanonicalKey, MapToCanonical, ValidateProperty and
                // CrossPropertyValidate all cast table entries to that type.
                propertyValidators["XMSC_CLIENT_ID"]  = "ValidateClientID";
                propertyValidators["XMSC_USERID"]     = "ValidateUserID";
                propertyValidators["XMSC_PASSWORD"]   = "ValidatePassword";

                // Each property is registered under up to three keys: canonical, admin and short
                // admin. Each key gets its own validator built for that domain, so a lookup by any
                // name finds a validator that knows which form it was given.
                propertyValidators["XMSC_ADMIN_OBJECT_TYPE"] = new WMQAdminObjectPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);

                // All keys share one flat table, so an admin or short name must be unique across
                // every property. Because index assignment replaces silently, a later registration
                // reusing a name such as BCON would take over the earlier property's entry without
                // any error.
                propertyValidators["XMSC_WMQ_BROKER_CONTROLQ"] = new WMQBrokerControlQPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
                propertyValidators["BROKERCONQ"]               = new WMQBrokerControlQPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
                propertyValidators["BCON"]                     = new WMQBrokerControlQPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);


                // Each key gets its own instance, built with the domain of that key, so no
                // validator object is shared between two keys.
                propertyValidators["XMSC_WMQ_BROKER_PUBQ"] = new WMQBrokerPubQPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
                propertyValidators["BROKERPUBQ"]           = new WMQBrokerPubQPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
                propertyValidators["BPUB"]                 = new WMQBrokerPubQPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);


                // The broker queue manager reuses the queue-name validator base, like the two
                // broker queues registered above.
                propertyValidators["XMSC_WMQ_BROKER_QMGR"] = new WMQBrokerQMgrPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
                propertyValidators["BROKERQMGR"]           = new WMQBrokerQMgrPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
                propertyValidators["BQM"]                  = new WMQBrokerQMgrPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);



                // This validator applies its own prefix and length rule in place of the queue-name
                // rule inherited by the three broker entries above.
                propertyValidators["XMSC_WMQ_BROKER_SUBQ"] = new WMQBrokerSubQPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
                propertyValidators["BROKERSUBQ"]           = new WMQBrokerSubQPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
                propertyValidators["BSUB"]                 = new WMQBrokerSubQPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);


                // The admin name "BROKERVER" recorded by the validator is registered, and
                // "BROKERVERPUBQ" is kept as a further admin key for the same validator.
                propertyValidators["brokerVersion"] = new WMQBrokerVersionPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
                propertyValidators["BROKERVER"]     = new WMQBrokerVersionPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
                propertyValidators["BROKERVERPUBQ"] = new WMQBrokerVersionPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
                propertyValidators["BVER"]          = new WMQBrokerVersionPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);


                // The admin key CCSID has the same spelling as the concept it names;
                // GetCanonicalKey turns either CCSID or CCS into XMSC.WMQ_QMGR_CCSID.
                propertyValidators["XMSC_WMQ_QMGR_CCSID"] = new WMQQMgrCCSIDPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
                propertyValidators["CCSID"]               = new WMQQMgrCCSIDPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
                propertyValidators["CCS"]                 = new WMQQMgrCCSIDPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);


                // Channel keys lead to the channel-name validator, whose cross-check treats
                // SYSTEM.DEF.SVRCONN separately from every other channel name.
                propertyValidators["XMSC_WMQ_CHANNEL"] = new WMQChannelPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
                propertyValidators["CHANNEL"]          = new WMQChannelPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
                propertyValidators["CHAN"]             = new WMQChannelPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);

                // The cleanup-interval validator range-checks values as long integers, unlike the
                // int-based interval validators registered further down.
                propertyValidators["XMSC_WMQ_CLEANUP_INTERVAL"] = new WMQCleanupIntervalPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
                propertyValidators["CLEANUPINT"]                = new WMQCleanupIntervalPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
                propertyValidators["CLINT"]                     = new WMQCleanupIntervalPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);

                // Index assignment replaces the string placed under this key at the start.
                // Hashtable.Add would throw ArgumentException here because the key already exists,
                // and the same holds for the password and user ID entries near the end.
                propertyValidators["XMSC_CLIENT_ID"] = new WMQClientIDPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
                propertyValidators["CLIENTID"]       = new WMQClientIDPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
                propertyValidators["CID"]            = new WMQClientIDPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);

                // Connection tags must be sbyte arrays. This validator also defines a ToCanonical
                // that pads or cuts a tag to 128 elements.
                propertyValidators["XMSC_WMQ_CONNECTION_TAG"] = new WMQConnTagPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
                propertyValidators["CONNTAG"]                 = new WMQConnTagPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
                propertyValidators["CNTAG"]                   = new WMQConnTagPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);

                // The canonical key is the mixed-case word failIfQuiesce. Hashtable string keys
                // match case-sensitively, so only this spelling and the two upper-case admin keys
                // are found; a form such as FailIfQuiesce counts as unknown and passes through
                // unchanged.
                propertyValidators["failIfQuiesce"]    = new WMQFailIfQuiescePropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
                propertyValidators["FAILIFQUIESCE"]    = new WMQFailIfQuiescePropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
                propertyValidators["FIQ"]              = new WMQFailIfQuiescePropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);

                // HOSTNAME and HOST reach separate instances of the same validator class, and both
                // report XMSC.WMQ_HOST_NAME as their canonical name.
                propertyValidators["XMSC_WMQ_HOST_NAME"] = new WMQHostnamePropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
                propertyValidators["HOSTNAME"]           = new WMQHostnamePropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
                propertyValidators["HOST"]               = new WMQHostnamePropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);

                // The local-address validator turns null into an empty string before checking, so
                // clearing the property counts as a valid empty address.
                propertyValidators["XMSC_WMQ_LOCAL_ADDRESS"] = new WMQLocalAddressPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
                propertyValidators["LOCALADDRESS"]           = new WMQLocalAddressPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
                propertyValidators["LA"]                     = new WMQLocalAddressPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);


                // Message selection takes the words CLIENT and BROKER in the admin domains, and
                // only numeric values in the canonical domain.
                propertyValidators["XMSC_WMQ_MESSAGE_SELECTION"] = new WMQMessageSelectionPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
                propertyValidators["MSGSELECTION"]               = new WMQMessageSelectionPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
                propertyValidators["MSEL"]                       = new WMQMessageSelectionPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);


                // Batch size, the polling, publish-ack and rescan intervals and the SSL reset
                // count all parse string values with int.Parse in their validators.
                propertyValidators["XMSC_WMQ_MSG_BATCH_SIZE"] = new WMQMsgBatchSizePropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
                propertyValidators["MSGBATCHSZ"]              = new WMQMsgBatchSizePropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
                propertyValidators["MBS"]                     = new WMQMsgBatchSizePropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);


                propertyValidators["XMSC_WMQ_POLLING_INTERVAL"] = new WMQPollingIntervalPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
                propertyValidators["POLLINGINT"]                = new WMQPollingIntervalPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
                propertyValidators["PINT"]                      = new WMQPollingIntervalPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);


                // Port has only a canonical and an admin key. The validator records "PORT" for
                // both the admin and short-admin domains.
                propertyValidators["XMSC_WMQ_PORT"] = new WMQPortPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
                propertyValidators["PORT"]          = new WMQPortPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);


                // Unlike the other interval validators, the publish-ack validator accepts one
                // negative value, -1.
                propertyValidators["XMSC_WMQ_PUB_ACK_INTERVAL"] = new WMQPubAckIntervalPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
                propertyValidators["PUBACKINT"]                 = new WMQPubAckIntervalPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
                propertyValidators["PAI"]                       = new WMQPubAckIntervalPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);


                // Queue-manager names use the inherited queue-name rules unchanged, under the
                // admin keys QMANAGER and QMGR.
                propertyValidators["XMSC_WMQ_QUEUE_MANAGER"] = new WMQQueueManagerPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
                propertyValidators["QMANAGER"]               = new WMQQueueManagerPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
                propertyValidators["QMGR"]                   = new WMQQueueManagerPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);


                // The receive, security and send exits and their init values all use the base
                // string validator; only their registered names differ.
                propertyValidators["XMSC_WMQ_RECEIVE_EXIT"] = new WMQReceiveExitPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
                propertyValidators["RECEXIT"]               = new WMQReceiveExitPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
                propertyValidators["RCX"]                   = new WMQReceiveExitPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);

                propertyValidators["XMSC_WMQ_RECEIVE_EXIT_INIT"] = new WMQReceiveExitInitPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
                propertyValidators["RECEXITINIT"]                = new WMQReceiveExitInitPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
                propertyValidators["RCXI"]                       = new WMQReceiveExitInitPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);

                // The rescan interval derives from the queue-name validator yet overrides Validate
                // with a non-negative integer rule.
                propertyValidators["XMSC_WMQ_RESCAN_INTERVAL"] = new WMQRescanIntervalPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
                propertyValidators["RESCANINT"]                = new WMQRescanIntervalPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
                propertyValidators["RINT"]                     = new WMQRescanIntervalPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);


                propertyValidators["XMSC_WMQ_SECURITY_EXIT"] = new WMQSecurityExitPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
                propertyValidators["SECEXIT"]                = new WMQSecurityExitPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
                propertyValidators["SCX"]                    = new WMQSecurityExitPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);

                propertyValidators["XMSC_WMQ_SECURITY_EXIT_INIT"] = new WMQSecurityExitInitPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
                propertyValidators["SECEXITINIT"]                 = new WMQSecurityExitInitPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
                propertyValidators["SCXI"]                        = new WMQSecurityExitInitPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);


                propertyValidators["XMSC_WMQ_SEND_EXIT"] = new WMQSendExitPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
                propertyValidators["SENDEXIT"]           = new WMQSendExitPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
                propertyValidators["SDX"]                = new WMQSendExitPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);

                propertyValidators["XMSC_WMQ_SEND_EXIT_INIT"] = new WMQSendExitInitPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
                propertyValidators["SENDEXITINIT"]            = new WMQSendExitInitPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
                propertyValidators["SDXI"]                    = new WMQSendExitInitPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);


                // The certificate-store properties have only a canonical key, so admin names for
                // them are not recognised and pass through unchanged.
                propertyValidators["XMSC_WMQ_SSL_CERT_STORES_COL"] = new WMQSSLCertStoresColPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);

                propertyValidators["XMSC_WMQ_SSL_CERT_STORES_STR"] = new WMQSSLCertStoresStrPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);


                // The cipher suite is what the other SSL cross-checks test: certificate stores,
                // FIPS, a peer name and a non-zero reset count each fail when it is unset, and the
                // cipher suite itself fails outside client mode.
                propertyValidators["XMSC_WMQ_SSL_CIPHER_SUITE"] = new WMQSSLCipherSuitePropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
                propertyValidators["SSLCIPHERSUITE"] = new WMQSSLCipherSuitePropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
                propertyValidators["SCPHS"]          = new WMQSSLCipherSuitePropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);


                // The FIPS validator is the only one registered here whose admin words map to bool
                // values instead of integer constants.
                propertyValidators["XMSC_WMQ_SSL_FIPS_REQUIRED"] = new WMQSSLFipsRequiredPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
                propertyValidators["SSLFIPSREQUIRED"]            = new WMQSSLFipsRequiredPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
                propertyValidators["SFIPS"]                      = new WMQSSLFipsRequiredPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);


                propertyValidators["XMSC_WMQ_SSL_PEER_NAME"] = new WMQSSLPeerNamePropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
                propertyValidators["SSLPEERNAME"]            = new WMQSSLPeerNamePropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
                propertyValidators["SPEER"]                  = new WMQSSLPeerNamePropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);

                propertyValidators["XMSC_WMQ_SSL_KEY_RESETCOUNT"] = new WMQSSLResetCountPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
                propertyValidators["SSLRESETCOUNT"]               = new WMQSSLResetCountPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
                propertyValidators["SRC"]                         = new WMQSSLResetCountPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);


                // The temporary model queue is validated purely by the inherited queue-name rules.
                propertyValidators["XMSC_WMQ_TEMPORARY_MODEL"] = new WMQTemporaryModelPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
                propertyValidators["TEMPMODEL"]                = new WMQTemporaryModelPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
                propertyValidators["TM"]                       = new WMQTemporaryModelPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);


                // The two temporary prefixes follow opposite rules: the topic prefix rejects
                // wildcard characters, while a non-empty queue prefix must end in an asterisk.
                propertyValidators["XMSC_WMQ_TEMP_TOPIC_PREFIX"] = new WMQTempTopicPrefixPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
                propertyValidators["TEMPTOPICPREFIX"]            = new WMQTempTopicPrefixPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
                propertyValidators["TTP"]                        = new WMQTempTopicPrefixPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);


                propertyValidators["XMSC_WMQ_TEMP_Q_PREFIX"] = new WMQTempQPrefixPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
                propertyValidators["TEMPQPREFIX"]            = new WMQTempQPrefixPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
                propertyValidators["TQP"]                    = new WMQTempQPrefixPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);

                // The connection mode's admin key is TRANSPORT, and its admin words include
                // UNMANAGED, which maps to the forced-managed constant that TraceConnectionInfo
                // labels as the unmanaged client.
                propertyValidators["XMSC_WMQ_CONNECTION_MODE"] = new WMQConnectionModePropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
                propertyValidators["TRANSPORT"]                = new WMQConnectionModePropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
                propertyValidators["TRAN"]                     = new WMQConnectionModePropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);

                // Connection type, password and user ID also have only canonical keys.
                propertyValidators["XMSC_CONNECTION_TYPE_NAME"] = new WMQConnectionTypeNamePropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
                propertyValidators["XMSC_CONNECTION_TYPE"]      = new WMQConnectionTypePropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);


                // These two assignments replace the last placeholder strings, after which every
                // value in the table is a validator object.
                propertyValidators["XMSC_PASSWORD"] = new WMQPasswordPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
                propertyValidators["XMSC_USERID"]   = new WMQUserIDPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);

            }
            finally
            {
                // The exit trace runs whether registration finished or a validator constructor
                // threw.
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "WmqConnectionFactory", "static()");
            }

        }

        /// <summary>
        /// Every instance shares the static validator table; nothing here is per-instance.
        /// </summary>
        public WmqConnectionFactory(XmsPropertyContext props)
            : base(props, propertyValidators)
        {
            // The body only traces; all setup is done by the base constructor, which receives
            // props and the static table.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "WMQConnectionFactory.<init>(XMSPropertyContext)", new object[] { props });

            if (tc.EntryEnabled)
                Tr.Exit(tc, "WMQConnectionFactory.<init>(XMSPropertyContext)");
        }

    /***********************\
     * class methods
    \***********************/

        // Asumes underlying API is MQI
        private static void LoadMqiAssemblies()
        {
            // The only caller is the static constructor, so the three loads happen once per
            // application domain, before any validator is registered.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "LoadMqiAssemblies()");

            // There is no catch, so a load exception passes up to the static constructor after the
            // finally has written the exit trace.
            try
            {
                // Loading order is SPI, then base, then CMS. Assembly.Load throws when an assembly
                // is missing, so a later assembly is never tried after an earlier one fails.
                string[] assemblyNames = new string[] { IBM_WMQ_SPI_ASSEMBLY_FULLNAME,
                                                        IBM_WMQ_BASE_ASSEMBLY_FULLNAME,
                                                        IBM_WMQ_CMS_ASSEMBLY_FULLNAME };
                // Holds the name currently being tried, for the debug traces and for the insert of
                // the error raised on a null result.
                string assembly = null;

                for (int i = 0; i < assemblyNames.Length; ++i)
                {
                    assembly = assemblyNames[i];

                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "Trying to load assembly: " + assembly);

                    // Throws System.IO.FileNotFoundException if the assembly is not found.
                    Assembly a = System.Reflection.Assembly.Load(assembly);

                    // Assembly.Load normally throws rather than returning null. This check gives a
                    // translated error for any null result.
                    if (a == null)
                        throw XMSErrUtil.NewException(typeof(System.TypeLoadException),
                                                      "CF_LOAD_ASSEMBLY_CWSMQ0021",
                                                      new object[] { assembly },
                                                      null, null, tc);
                    
                    // The returned Assembly is not kept; loading it into the application domain is
                    // the only lasting effect, and each success gets its own debug line.
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "Successfully loaded assembly: " + assembly);
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "LoadMqiAssemblies()");
            }
        }


        // Loads the MQI CS used by this application class.
        // This method avoids the MQ native loader from loading the MQI CS - never, EVER remove this!!!
        private static void LoadMqiCommonServices(int transportType)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "LoadMqiCommonServices()");

            // Later connections, in any mode, reuse whatever common services the first call
            // installed, and the transportType of later calls is ignored.
            if (loadedMqiCommonServices_)
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "LoadMqiCommonServices(): Early return, already loaded MQI CommonServices");
                // The early return skips the exit trace, so only the first call writes a matching
                // entry and exit pair.
                return;
            }
            
            // The common-services class must be set before the first MQMessage is built.
            // Constructing the message is what makes the base library initialise its common
            // services, so swapping these two lines would let the native loader choose them
            // instead.
            CommonServices.CommonServicesClass = mqiCommonServicesType_;

            // The message object itself is never read again after construction.
            MQMessage msg = new MQMessage();
            // The flag is set only after initialisation has run, so later calls return early and
            // the common-services class is set once per process.
            loadedMqiCommonServices_ = true;

            // Everything below only writes trace text. NMQ_CS_CLASS is read just to report whether
            // the environment overrides the common-services class.
            if (tc.DebugEnabled)
            {
                // Read only under debug tracing and only to pick trace wording; its value does not
                // change the class already installed above.
                string envVarName = "NMQ_CS_CLASS";
                string overrideMqiCommonSvcs = System.Environment.GetEnvironmentVariable(envVarName);
                // Any value that is set counts as an override, and its text is only printed.
                bool HAS_OVERRIDEN = overrideMqiCommonSvcs != null;
                
                // Only the client constant gets the managed-stack wording. This runs before
                // TraceConnectionInfo validates the mode, so forced-managed, bindings and even an
                // unsupported mode all land in the else branch, and an unsupported mode has
                // already set the loaded flag by the time it is rejected.
                if (transportType == WMQConstants.WMQ_CM_CLIENT)
                {
                    if (HAS_OVERRIDEN)
                    {
                        Tr.Debug(tc, "LoadMqiCommonServices(): (Overriden) Managed stack: This is XMS trace only.");
                        Tr.Debug(tc, "LoadMqiCommonServices(): (Overriden) Managed stack: Base .NET trace will be routed to common services in effect due to env var.");
                        Tr.Debug(tc, "LoadMqiCommonServices(): (Overriden) Managed stack: Common services in effect = " + overrideMqiCommonSvcs);
                    }
                    else
                        Tr.Debug(tc, "LoadMqiCommonServices(): Managed stack: Base .NET trace will be 'completely' interleaved with XMS trace.");
                }
                else
                {
                    if (HAS_OVERRIDEN)
                    {
                        Tr.Debug(tc, "LoadMqiCommonServices(): (Overriden) Unmanaged stack: This is XMS trace only.");
                        Tr.Debug(tc, "LoadMqiCommonServices(): (Overriden) Unmanaged stack: Base .NET trace will be routed to common services in effect due to env var.");
                        Tr.Debug(tc, "LoadMqiCommonServices(): (Overriden) Unmanaged stack: Common services in effect = " + overrideMqiCommonSvcs);
                    }
                    else
                    {
                        Tr.Debug(tc, "LoadMqiCommonServices(): Unmanaged stack: Base .NET trace will be 'partially' interleaved with XMS trace.");
                        Tr.Debug(tc, "LoadMqiCommonServices(): Unmanaged stack: Trace from managed base .NET code will be interleaved.");
                        Tr.Debug(tc, "LoadMqiCommonServices(): Unmanaged stack: Trace from unmanaged base .NET code will be handled by standard MQ tracing utility.");
                    }
                }
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "LoadMqiCommonServices()");
        }

        /// <summary>
        /// Called after common services are loaded. The mode check at the top always runs and is
        /// the only part that throws on purpose; everything after it writes debug trace, reporting
        /// the mode and whether hostName refers to this machine.
        /// </summary>
        private void TraceConnectionInfo(int connectionMode, string hostName)
        {

            // This check runs whether or not tracing is on. Any mode other than client,
            // forced-managed or bindings throws INVALID_VALUE before a connection is attempted,
            // even though the property validator accepts more modes.
            switch (connectionMode)
            {
                // Client and forced-managed share one case and bindings has its own, with the same
                // effect: all three just leave the switch.
                case WMQConstants.WMQ_CM_CLIENT:
                case WMQConstants.WMQ_CM_NET_FORCED_MANAGED:
                    break;
                    
                case WMQConstants.WMQ_CM_BINDINGS:
                    break;

                default:
                    // Built with the property name and the rejected mode as inserts, and with null
                    // in the slot where the other NewException calls pass the caught exception.
                    XMSException invalidModeException = (XMSException)XMSErrUtil.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0007", new object[] {"XMSC_WMQ_CONNECTION_MODE", connectionMode}, null, null, null);
                    if (tc.DebugEnabled)
                    {
                        // The trace text in this method is labelled CreateConnection(String,
                        // String), as in CreateV6ProviderConnection, so searching trace for that
                        // label finds these lines too.
                        Tr.Debug(tc, "CreateConnection(String, String): Invalid WMQ connection mode specified. Value = " + connectionMode);
                        Tr.Exception(tc, invalidModeException);
                    }
                    throw invalidModeException;
            
            }

            // Nothing from here on can change the outcome: it only writes trace, and the catch
            // below keeps lookup failures from escaping.
            if (tc.DebugEnabled)
            {
                switch (connectionMode)
                {
                    case WMQConstants.WMQ_CM_CLIENT:
                        Tr.Debug(tc, "CreateConnection(String, String): Connection mode: Fully Mananged Client");
                        break;
                    // The forced-managed constant is the value the admin word UNMANAGED maps to,
                    // hence the unmanaged label.
                    case WMQConstants.WMQ_CM_NET_FORCED_MANAGED:
                        Tr.Debug(tc, "CreateConnection(String, String): Connection mode: Unmananged Client");
                        break;
                    case WMQConstants.WMQ_CM_BINDINGS:
                        Tr.Debug(tc, "CreateConnection(String, String): Connection mode: Bindings");
                        break;
                    default:
                        Tr.Debug(tc, "CreateConnection(String, String): Connection mode: Unknown");
                        break;
                }

                // Is it a 'local' connection or a choice of transport?
                try
                {
                    // MachineName is compared with hostName first as plain text and, when the text
                    // tests miss, through what GetIPAddress returns for each name.
                    string localHostName = System.Environment.MachineName;

                    // The tests short-circuit left to right, so the two GetIPAddress calls run
                    // only when all three text comparisons miss, and their results are compared as
                    // text. The text comparisons are case-sensitive, so a host name differing from
                    // MachineName only in letter case relies on the address comparison. When
                    // either call throws, the catch below drops the block and neither the local
                    // nor the remote lines are written.
                    if (hostName == "localhost" // host "localhost" is a loopback(?) so can be assum as a local conn
                        || hostName == "127.0.0.1" || hostName == localHostName
                        || InternetProtocol.GetIPAddress(hostName).ToString() == InternetProtocol.GetIPAddress(localHostName).ToString())
                    {
                        Tr.Debug(tc, "CreateConnection(String, String): Connecting to a 'local' queue manager");
                        // The version fields are read only on the local branch, after
                        // LoadMqiCommonServices has installed the common services.
                        Tr.Debug(tc, "CreateConnection(String, String): Local queue manager: Version = " + XmsManagedCommonServices.MQVersion);
                        Tr.Debug(tc, "CreateConnection(String, String): Local queue manager: Release = " + XmsManagedCommonServices.MQRelease);
                        // At version 5 or below the trace reports the CSD level; above that it
                        // reports VRMF.
                        if (XmsManagedCommonServices.MQVersion <= 5)
                            Tr.Debug(tc, "CreateConnection(String, String): Local queue manager: CSD applied = " + XmsManagedCommonServices.MQCSDApplied);
                        else
                            Tr.Debug(tc, "CreateConnection(String, String): Local queue manager: VRMF = " + XmsManagedCommonServices.MQVRMF);
                    }
                    else
                    {
                        // A remote host is traced by name only; no version information is read for
                        // it.
                        Tr.Debug(tc, "CreateConnection(String, String): Connecting to a 'remote' queue manager");
                        Tr.Debug(tc, "CreateConnection(String, String): Remote queue manager: Host name = " + hostName);
                    }
                }
                catch
                {
                    // NMQ InternetProtocol does it later by default anyway - don't worry if the local host is not known.
                }
            }
        }

        // ProviderConnectionFactory interface methods

        /// <summary>
        ///     Creates a connection to a provider using the credentials and properties provided.
        /// </summary>
        /// <param Name="connectionProps">the properties in use by the owning connection factory</param>
        /// <remarks>
        ///  @return an object which extends (potentially via multiple levels of inheritance)
        ///    IBM.XMS.Provider.ProviderConnection
        /// </remarks>
        public ProviderConnection CreateProviderConnection(XmsPropertyContext connectionProps)
        {

            if (tc.EntryEnabled)
                Tr.Entry(tc, "WMQConnectionFactory.createProviderConnection(XMSPropertyContext)", new object[] { connectionProps });

            // conn is assigned only when CreateV6ProviderConnection returns; if it throws, the
            // catch below rethrows and this null is never returned.
            ProviderConnection conn = null;

            try
            {
                // All the real work happens in CreateV6ProviderConnection; this wrapper adds the
                // entry and exit traces and one more trace of any XMSException.
                conn = CreateV6ProviderConnection(connectionProps);
            }
            catch (XMSException e)
            {
                // Only XMSException is caught. CreateV6ProviderConnection wraps failures from
                // building the connection, but errors raised while reading properties or loading
                // common services can still arrive as other types, and those pass up without this
                // extra trace.
                if (tc.DebugEnabled)
                    Tr.Exception(tc, e);
                // MQ failures arrive as the inner exception of the XMSException. Both branches
                // trace and rethrow the same exception, and errorReason is read without being used
                // further.
                Exception jle = e.InnerException; // linked exception

                if (jle is IBM.WMQ.MQException)
                {

                    int errorReason = ((IBM.WMQ.MQException)jle).Reason;
                    if (tc.DebugEnabled)
                        Tr.Exception(tc, e);

                    throw e;
                }
                else
                {
                    if (tc.DebugEnabled)
                        Tr.Exception(tc, e);
                    throw e;
                }
            }

            // Reached only on success, so a failing call leaves without the exit trace.
            if (tc.EntryEnabled)
                Tr.Exit(tc, "WMQConnectionFactory.createProviderConnection(XMSPropertyContext)", conn);

            return conn;

        }   // end createProviderConnection(properties)

        /// <summary>
        /// Overridable step that does the connection work for CreateProviderConnection, in a fixed
        /// order: read credentials, read mode and host, install common services, check the mode,
        /// then construct WmqConnection. A subclass replacing it takes over all of these steps.
        /// </summary>
        protected internal virtual ProviderConnection CreateV6ProviderConnection(XmsPropertyContext connectionProps)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CreateV6ProviderConnection(XMSPropertyContext)", connectionProps);
            String userName;
            String password;

            // Either value may be null. The trace below prints "<null>" in that case and never
            // prints the password itself.
            userName = ((XmsReadablePropertyContext)connectionProps).GetStringProperty(XMSC.USERID);
            // Both credential reads sit before the try, so an exception from them skips the outer
            // catch's trace and the finally's exit trace, although the entry trace has already
            // been written.
            password = ((XmsReadablePropertyContext)connectionProps).GetStringProperty(XMSC.PASSWORD);


            try
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "CreateConnection(String, String): userName = " + ((userName == null) ? "<null>" : userName));
                    Tr.Debug(tc, "CreateConnection(String, String): password = " + ((password == null) ? "<null>" : "****"));
                }
                // The mode feeds both LoadMqiCommonServices, for its trace wording, and
                // TraceConnectionInfo, for the check. The host name is used only by
                // TraceConnectionInfo's trace, because WmqConnection receives the whole property
                // context anyway.
                int connectionMode = ((XmsReadablePropertyContext)connectionProps).GetIntProperty(XMSC.WMQ_CONNECTION_MODE);
                string hostName    = ((XmsReadablePropertyContext)connectionProps).GetStringProperty(XMSC.WMQ_HOST_NAME);

                // Common services must be loaded before TraceConnectionInfo and before
                // WmqConnection is built, because both reach into the MQ base library.
                LoadMqiCommonServices(connectionMode);

                // This also validates the connection mode. An unsupported mode throws here, before
                // any socket is opened.
                TraceConnectionInfo(connectionMode, hostName);

                // Declared outside the inner try so that the trace and return after the catches
                // can use it. Every catch clause throws, so reaching that trace line means
                // construction succeeded.
                ProviderConnection conn = null;

                try
                {
                    // Socket, MQ and other failures are wrapped as XMSException with the original
                    // kept as the inner exception, while an XMSException passes through unchanged.
                    // Callers therefore only ever see XMSException from the connection attempt.
                    conn = new WmqConnection(userName, password, connectionProps, false);
                }
                catch (SocketException se)
                {
                    // Wrapped under key EXCEPTION_RECEIVED_CWSMQ0006. The socket exception is both
                    // the first message insert and the inner exception, and the operation name is
                    // the second insert.
                    throw XMSErrUtil.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSMQ0006", new object[] { se, "ConnectionFactory.CreateConnection" }, se, this, tc);
                }
                catch (MQException ex)
                {
                    // Keeping the MQException as the inner exception is what lets
                    // CreateProviderConnection recognise the failure as an MQ one and read its
                    // Reason.
                    throw XMSErrUtil.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSMQ0006", new object[] { ex, "ConnectionFactory.CreateConnection" }, ex, null, null);
                }
                catch (XMSException xmse)
                {
                    // C# takes the first matching catch clause, so this clause must stay ahead of
                    // the System.Exception one; otherwise an XMSException from the connection
                    // would be wrapped a second time.
                    throw xmse;
                }
                catch (System.Exception e)
                {
                    // "Something went wrong during the creation of a connection", Module:
                    // ConnectionFactory::CreateConnection
                    throw XMSErrUtil.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSMQ0006", new object[] { e, "ConnectionFactory.CreateConnection" }, e, this, tc);
                }

                // conn always holds the WmqConnection just built at this point, so the cast
                // succeeds; ConnectionID is read only for this trace line.
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "CreateConnection(String, String): return connection : " + ((WmqConnection)conn).ConnectionID);

                return conn;
            }
            catch (Exception e)
            {
                // Every exception from the try, including the wrapped ones built just above and
                // the mode rejection, is traced here again and rethrown unchanged.
                if (tc.DebugEnabled)
                    Tr.Exception(tc, e);
                throw e;
            }
            finally
            {
                // Unlike CreateProviderConnection, this exit trace is written on every path that
                // entered the try, success or failure.
                if (tc.EntryEnabled) Tr.Exit(tc, "CreateV6ProviderConnection(XMSPropertyContext)");
            }
        }

        // PropertyContext override methods

        /// <summary>
        ///     Maps a key/value pair from canonical form into provider-specific form.
        /// </summary>
        /// <remarks>
        ///  @return an object representing the mapped property's value.
        /// </remarks>
        /// <param Name="keyIn">
        ///   The key of the property being mapped from canonical form. e.g.
        ///   IBM.XMS.XMSC.WMQ_BROKER_CONTROLQ
        /// </param>
        /// <param Name="valueIn">The value of the property in canonical form.</param>
        public override Object MapFromCanonical(String keyIn, Object valueIn)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "WMQConnectionFactory.mapFromCanonical(String,Object)", new Object[] { keyIn, valueIn });

            // A key with no validator is returned unchanged. The three trace exit codes (1, 2, 3)
            // tell which path was taken: mapped, unknown key, or empty table.
            if (propertyValidators.Count > 0)
            {
                // An unregistered key makes the Hashtable indexer return null rather than throw,
                // which sends it to the pass-through return below.
                WMQStandardValidators.WMQPropertyValidator validator = (WMQStandardValidators.WMQPropertyValidator)propertyValidators[keyIn];
                // The lookup uses keyIn exactly as given, so a key in any other case or spelling
                // counts as unknown.
                if (validator != null)
                {
                    // The validator turns the canonical value into the form for its own domain;
                    // only the value is returned, not the name.
                    WMQPropertyValidatorDataType dataType = validator.FromCanonical(keyIn, valueIn);
                    // Only Value is returned; the Name the validator also produces is dropped, so
                    // the caller keeps using its own key.
                    Object preparedValue = dataType.Value;

                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "WMQConnectionFactory.mapFromCanonical(String,Object)", new Object[] { preparedValue, 1 });

                    return preparedValue;
                }

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "WMQConnectionFactory.mapFromCanonical(String,Object)", new Object[] { valueIn, 2 });

                // Unknown keys, such as XMSC_WMQ_CCDTURL, which the channel cross-check reads but
                // no entry registers, come back unchanged.
                return valueIn;
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "WMQConnectionFactory.mapFromCanonical(String,Object)", new Object[] { valueIn, 3 });

            return valueIn;
        }

        /// <summary>
        ///     Gets the canonical name for the key parameter, if that key is
        ///     recognized by this PropertyContext instance.
        /// </summary>
        /// <remarks>
        ///  @return the canonical name of a property known by this property
        ///    context, or <tt>Key</tt> if not found.
        ///
        /// </remarks>
        /// <param Name="keyIn">
        ///   The key of the property, in any form, e.g.
        ///   IBM.XMS.XMSC.WMQ_BROKER_CONTROLQ or BCON
        /// </param>
        public override string GetCanonicalKey(String keyIn)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "WMQConnectionFactory.getCanonicalKey(String)", new object[] { keyIn });

            if (propertyValidators.Count > 0)
            {
                // Any of the three names for a property finds a validator, and each validator
                // reports the same canonical name. For example, "BCON", "BROKERCONQ" and the
                // canonical key all return XMSC.WMQ_BROKER_CONTROLQ.
                WMQStandardValidators.WMQPropertyValidator validator = (WMQStandardValidators.WMQPropertyValidator)propertyValidators[keyIn];
                if (validator != null)
                {
                    // Whichever key found the validator, the canonical name comes from that
                    // validator's own domainNames. For example, PORT, registered with the
                    // admin-domain port validator, returns XMSC.WMQ_PORT, and BROKERVERPUBQ
                    // returns the literal brokerVersion.
                    String canonicalKey = validator.GetDomainName(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);

                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "WMQConnectionFactory.getCanonicalKey(String)", new object[] { canonicalKey, 1 });

                    return canonicalKey;
                }

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "WMQConnectionFactory.getCanonicalKey(String)", new object[] { keyIn, 2 });

                // Names with no entry, such as XMSC_WMQ_CLEANUP_LEVEL or XMSC_WMQ_CONNECT_OPTIONS,
                // which validators read by literal name, are returned unchanged.
                return keyIn;
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "WMQConnectionFactory.getCanonicalKey(String)", new object[] { keyIn, 3 });

            return keyIn;
        }

        /// <summary>
        ///     Maps a key/value pair from provider-specific form into canonical
        ///     form, if the key is recognized by this PropertyContext instance.
        /// </summary>
        /// <remarks>
        ///  @return an ArrayList containing the key/value mapped into
        ///    canonical form at index 0 and index 1 respectively
        /// </remarks>
        /// <param Name="keyIn">
        ///   The key of the property, in any form, e.g.
        ///   IBM.XMS.XMSC.WMQ_BROKER_CONTROLQ or BCON
        /// </param>
        /// <param Name="valueIn">The value of the property to be mapped.</param>
        public override ArrayList MapToCanonical(String keyIn, Object valueIn)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "WMQConnectionFactory.mapToCanonical(String,Object)", new object[] { keyIn, valueIn });

            // The result is always a two-element list: the key at index 0 and the value at index
            // 1. For unknown keys both are returned as given.
            ArrayList returnValues = ArrayList.Synchronized(new ArrayList(10));

            if (propertyValidators.Count > 0)
            {
                // In client mode, connect options with bit 8 or bit 16 set are rejected with an
                // exception. For example, options of 24 fail and options of 4 pass.
                WMQStandardValidators.WMQPropertyValidator validator = (WMQStandardValidators.WMQPropertyValidator)propertyValidators[keyIn];
                if (validator != null)
                {
                    // The name comes from the validator, so an admin key such as "HOST" comes back
                    // as the canonical host-name key along with the converted value.
                    WMQPropertyValidatorDataType dataType = validator.ToCanonical(keyIn, valueIn);
                    returnValues.Add(dataType.Name);
                    returnValues.Add(dataType.Value);

                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "WMQConnectionFactory.mapToCanonical(String,Object)", new object[] { returnValues, 1 });

                    return returnValues;
                }
                else
                {
                    // An unknown key keeps both its given name and value, so nothing is converted
                    // for it.
                    returnValues.Add(keyIn);
                    returnValues.Add(valueIn);

                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "WMQConnectionFactory.mapToCanonical(String,Object)", new object[] { returnValues, 2 });

                    return returnValues;
                }
            }

            returnValues.Add(keyIn);
            returnValues.Add(valueIn);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "WMQConnectionFactory.mapToCanonical(String,Object)", new object[] { returnValues, 3 });

            return returnValues;
        }


        /// <summary>
        ///     Calls all cross-validators. <para>
        ///     If all properties are successfully validated, then the
        ///     method will return null. If validation fails, then this
        ///     method will return a string containing one or more comma
        ///     delimited, canonical-form property names which failed.</para>
        /// </summary>
        /// <returns>
        ///     null or a string containing the canonical form
        ///     property name of each property that failed
        /// </returns>
        public override string CrossPropertyValidate()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "WMQConnectionFactory.crossPropertyValidate()", null);

            // Starts as valid and collects the table key of each failing validator. A property
            // registered under three names can appear up to three times.
            bool valid = true;
            // Failing names accumulate here as "name, " pieces, and the trailing separator is cut
            // off at the end.
            string fails = "";

            if (propertyValidators.Count > 0)
            {
                // Hashtable enumeration order is unspecified, so the order of names in the result
                // is not stable between runs.
                IEnumerator propertyNames = propertyValidators.Keys.GetEnumerator();

                // Each key is visited once per call, and the validator is fetched again by that
                // key inside the loop.
                while(propertyNames.MoveNext())
                {
                    Object propertyName = propertyNames.Current;
                    Object validator = propertyValidators[propertyName];
                    // A null entry is skipped rather than counted as a failure.
                    if (validator != null)
                    {
                        bool result = true;

                        try
                        {
                            // An XMSException from a validator is only traced and logged as a
                            // warning. result keeps its initial true, so a throwing
                            // cross-validator counts as a pass.
                            result = ((WMQStandardValidators.WMQPropertyValidator)validator).CrossPropertyValidate(xmsPropertyContextInstance_);
                        }
                        catch (XMSException xmse)
                        {
                            if (tc.DebugEnabled) Tr.Exception(tc, xmse);
                            if (tc.WarningEnabled)
                                Tr.Warning(tc, "WMQDestination.crossPropertyValidate()", xmse);
                        }

                        // The appended text is the table key itself, so admin keys such as PORT or
                        // BCON appear just as they were registered.
                        if (!result)
                        {
                            valid = false;
                            // Example: if the port check fails under XMSC_WMQ_PORT and the host
                            // check under HOST, fails holds "XMSC_WMQ_PORT, HOST, " in whatever
                            // order the table enumerates them.
                            fails = fails + propertyName.ToString() + ", ";
                        }
                    }
                }
            }

            // valid turns false only on a false result, so an empty table, or validators that all
            // pass or all throw, give null.
            if (valid)
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "WMQConnectionFactory.crossPropertyValidate()", new object[] { null, 1 });

                // Success is signalled by null, never by an empty string.
                return null;
            }

            // The list is built as "A, B, ", so two characters are cut off. For example, "PORT,
            // HOST, " becomes "PORT, HOST". This only runs when at least one name was added, so
            // the length is always at least 2.
            string returnString = fails.Substring(0, fails.Length - 2); // Removes trailing space and comma
            if (tc.EntryEnabled)
                Tr.Exit(tc, "WMQConnectionFactory.crossPropertyValidate()", new object[] { returnString, 2 });

            return returnString;
        }

        public override bool ValidateProperty(string name, object value)
        {

            if (tc.EntryEnabled)
                Tr.Entry(tc, "WMQConnectionFactory.ValidateProperty(String,Object)", new object[] { name, value });


            if (propertyValidators.Count > 0)
            {
                // An unknown name passes validation (returns true) so that properties with no
                // validator can still be set; the skip is only noted in dump trace.
                Object validator = propertyValidators[name];

                // A found validator can answer in three ways: true, false, or an XMSException for
                // a value it recognises but rejects, such as a negative port. That exception is
                // not caught here and reaches the caller.
                if (validator != null)
                {
                    // The shared property context is passed as the parent, so validators that look
                    // at other properties see the factory's current values.
                    bool result = ((WMQStandardValidators.WMQPropertyValidator)validator).Validate(value, xmsPropertyContextInstance_);

                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "WMQConnectionFactory.ValidateProperty(String,Object)", new object[] { result, 1 });

                    return result;
                }

                if (tc.DumpEnabled)
                    Tr.Dump(tc, "Unable to find validator for property " + name + " - skipping validation", null);

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "WMQConnectionFactory.ValidateProperty(String,Object)", new object[] { true, 2 });

                return true;
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "WMQConnectionFactory.ValidateProperty(String,Object)", new object[] { true, 3 });


            return true;

        } // End validateProperty


    /******************* Validator Methods ***********************************\
        These methods are referenced from the classes and are used to
        validate the required properties
    \*************************************************************************/


        internal class WMQAdminObjectPropertyValidator : WMQStandardValidators.WMQTrivialPropertyValidator
        {
            /// <summary>
            /// Admin object type has only a canonical name and the trivial rules of its base.
            /// </summary>
            public WMQAdminObjectPropertyValidator(int domain)
                : base(domain)
            {
                // Only the canonical name is recorded, matching the single key registered for this
                // property.
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL,
                                "XMSC_ADMIN_OBJECT_TYPE");
            }

        } // End WMQAdminObjectPropertyValidator


        /// <summary>
        /// Broker control queue names are checked by the inherited queue-name rules; the class adds
        /// its three names and trace.
        /// </summary>
        internal class WMQBrokerControlQPropertyValidator : WMQStandardValidators.WMQQueueNamePropertyValidator
        {
            /// <summary>
            /// The constructor records one name per domain in domainNames. GetCanonicalKey reads
            /// the canonical entry, so each validator class here adds one.
            /// </summary>
            public WMQBrokerControlQPropertyValidator(int domain)
                    : base(domain) {
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "BROKERCONQ");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "BCON");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, XMSC.WMQ_BROKER_CONTROLQ);
            }

            public override bool Validate(object value, Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WMQBrokerControlQPropertyValidator.Validate(Object,Object)", new Object[] { value, parent });

                // Delegates to the general queue-name rules with trace around the call.
                bool returnValue = base.Validate(value, parent);

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "WMQBrokerControlQPropertyValidator.Validate(Object,Object)", returnValue);

                return returnValue;
            }
        }

        /// <summary>
        /// Publish queue validation adds nothing beyond the inherited queue-name rules and trace.
        /// </summary>
        internal class WMQBrokerPubQPropertyValidator : WMQStandardValidators.WMQQueueNamePropertyValidator
        {
            public WMQBrokerPubQPropertyValidator(int domain)
                    : base(domain) {
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "BROKERPUBQ");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "BPUB");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, XMSC.WMQ_BROKER_PUBQ);
            }

            public override bool Validate(object value, Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "Validate(Object,Object)", new Object[] { value, parent });

                bool returnValue = base.Validate(value, parent);

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Validate(Object,Object)", returnValue);

                return returnValue;
            }
        }




        /// <summary>
        /// The broker queue manager name is judged by the same inherited queue-name rules as a
        /// queue.
        /// </summary>
        internal class WMQBrokerQMgrPropertyValidator : WMQStandardValidators.WMQQueueNamePropertyValidator
        {
            public WMQBrokerQMgrPropertyValidator(int domain)
                    : base(domain) {
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "BROKERQMGR");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "BQM");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, XMSC.WMQ_BROKER_QMGR);
            }

            public override bool Validate(object value, Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "Validate(Object,Object)", new Object[] { value, parent });

                bool returnValue = base.Validate(value, parent);

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Validate(Object,Object)", returnValue);

                return returnValue;
            }
        }



        internal class WMQBrokerSubQPropertyValidator : WMQStandardValidators.WMQQueueNamePropertyValidator
        {
            public WMQBrokerSubQPropertyValidator(int domain)
                    : base(domain) {
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "BROKERSUBQ");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "BSUB");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, XMSC.WMQ_BROKER_SUBQ);
            }

            public override bool Validate(object value, Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "Validate(Object,Object)", value, parent);

                // Null and non-string values fail the is-string test and return false with exit
                // code 2, as do strings that break either rule.
                if (value is string)
                {
                    string strval = (string)value;

                    // A subscriber queue is valid only as a string of at most 48 characters
                    // (INITIAL_CAPACITY) that is empty or starts with "SYSTEM.JMS.ND.". For
                    // example, "SYSTEM.JMS.ND.MY.Q" passes and "MY.Q" fails. This overrides the
                    // general queue-name check of the base class entirely.
                    if (strval != null && strval.Length <= INITIAL_CAPACITY)
                    {
                        // Example: a 48-character name that starts with SYSTEM.JMS.ND. passes, the
                        // same name at 49 characters fails, and "" passes because the empty case
                        // is allowed explicitly. The prefix test is case-sensitive, so
                        // system.jms.nd.x fails.
                        if (strval.StartsWith("SYSTEM.JMS.ND.") || strval.Equals(""))
                        {
                            if (tc.EntryEnabled)
                                Tr.Exit(tc, "Validate(Object,Object)", new Object[] { true, 1 });

                            return true;
                        }
                    }
                }

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Validate(Object,Object)", new Object[] { false, 2 });

                return false;

            }

        }

        /// <summary>
        /// Broker version accepts the admin words V1, V2 and UNSPECIFIED, or integers equal to the
        /// three matching constants.
        /// </summary>
        internal class WMQBrokerVersionPropertyValidator : WMQStandardValidators.WMQPropertyValidator
        {
            public WMQBrokerVersionPropertyValidator(int domain)
                                : base(domain)
            {
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "BROKERVER");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "BVER");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "brokerVersion");

                // Both admin domains share this mapping table. The canonical domain has none, so
                // canonical string values go through int.Parse.
                Hashtable stateMappings = new Hashtable();
                // Keys are upper-case and Hashtable string matching is case-sensitive, so "v1" in
                // an admin domain is not found and Validate returns false.
                stateMappings["V1"]          = WMQConstants.WMQ_BROKER_V1;
                stateMappings["V2"]          = WMQConstants.WMQ_BROKER_V2;
                stateMappings["UNSPECIFIED"] = WMQConstants.WMQ_BROKER_UNSPECIFIED;

                valueToCanMappings.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, stateMappings);
                valueToCanMappings.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, stateMappings);
                // Runs last, once valueToCanMappings already holds the shared table for both admin
                // domains.
                ReverseValueMappings();
            }



            public override bool Validate(object value, Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "Validate(Object,Object)", value, parent);

                if (value is string) 
                {
                    // In the admin domains, strings must be one of "V1", "V2" or "UNSPECIFIED". An
                    // unknown name returns false without an exit trace. In the canonical domain,
                    // the string must parse as an integer.
                    if (mapperDomain == WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN ||
                        mapperDomain == WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
                    {

                        // The admin table is used for both admin domains because the constructor
                        // registers the same mapping object under each.
                        Hashtable isthash = (Hashtable)valueToCanMappings[WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];

                        if (isthash.ContainsKey(value))
                        {
                            // The mapped integer replaces value and falls through to the integer
                            // checks; for example "V2" becomes WMQ_BROKER_V2 and returns true with
                            // code 4.
                            value = isthash[value];
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Only FormatException is caught. int.Parse still accepts surrounding
                            // white space, and a digit string beyond the int range raises
                            // OverflowException, which leaves Validate uncaught.
                            value = int.Parse((string)value);
                        }
                        catch (FormatException nfe)
                        {
                            if (tc.DebugEnabled)
                                Tr.Exception(tc, nfe);

                            if (tc.EntryEnabled)
                                Tr.Exit(tc, "Validate(Object,Object)", new Object[] { false, 1 });

                            return false;
                        }
                    }
                }

                // Other types, a long for instance, skip every check and return false with code 5.
                if (value is int)
                {
                    int version = (int)value;
                    // The three comparisons each exit with their own code, 2, 3 or 4, so trace
                    // shows which version matched.
                    if (version == WMQConstants.WMQ_BROKER_UNSPECIFIED)
                    {
                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "Validate(Object,Object)", new Object[] { true, 2 });

                        return true;
                    }


                    if (version == WMQConstants.WMQ_BROKER_V1)
                    {
                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "Validate(Object,Object)", new Object[] { true, 3 });
                        return true;
                    }


                    if (version == WMQConstants.WMQ_BROKER_V2)
                    {
                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "Validate(Object,Object)", new Object[] { true, 4 });
                        return true;
                    }


                    // An integer outside the three broker versions throws rather than returning
                    // false. Only non-integer input yields false.
                    Hashtable exceptionInserts = new Hashtable();
                    // The inserts carry the rejected number and the property name into the
                    // MQXMS_EXCEPTION_BAD_VALUE message built by NLSHelper.
                    exceptionInserts.Add("XMSC_INSERT_VALUE", System.Convert.ToString(version));
                    exceptionInserts.Add("XMSC_INSERT_NAME", "brokerVersion");

                    XMSException xmse = (XMSException)NLSHelper.CreateException("MQXMS_EXCEPTION_BAD_VALUE", exceptionInserts);
                    if (tc.DebugEnabled)
                        Tr.Exception(tc, xmse);
                    throw xmse;
                }

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Validate(Object,Object)", new Object[] { false, 5 });

                return false;

            }


            
        }

        /// <summary>
        /// CCSID values are checked only for sign here; the bindings-mode restriction lives in the
        /// cross-check.
        /// </summary>
        internal class WMQQMgrCCSIDPropertyValidator : WMQStandardValidators.WMQPropertyValidator
        {
            public WMQQMgrCCSIDPropertyValidator(int domain)
                                : base(domain)
            {
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "CCSID");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "CCS");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, XMSC.WMQ_QMGR_CCSID);
            }



            public override bool Validate(object value, Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "Validate(Object,Object)", value, parent);

                if (value is string)
                {
                    try { 
                        // As in the other numeric validators, only FormatException is handled; an
                        // overflowing digit string escapes as OverflowException.
                        value = int.Parse((string)value); 
                    }
                    catch (FormatException e) {
                        if (tc.DebugEnabled) Tr.Exception(tc, e);
                        if( tc.EntryEnabled)
                            Tr.Exit(tc, "Validate(Object,Object)", new Object[] { false, 1 });
						return false;
                    }
                }


                // Strings reach this point only after parsing, so "1208" and 1208 are validated
                // the same way.
                if (value is int) {
                    int ccsid = (int)value;

                    try {
                        // A negative CCSID throws; zero and above pass, and no upper limit is
                        // checked.
                        if( ccsid < 0 ) {
						    Hashtable exceptionInserts = new Hashtable();
						    exceptionInserts.Add("XMSC_INSERT_VALUE", System.Convert.ToString(ccsid));
						    exceptionInserts.Add("XMSC_INSERT_NAME", "CCSID");
						    XMSException xmse = (XMSException) NLSHelper.CreateException("MQXMS_EXCEPTION_BAD_VALUE", exceptionInserts);
						    if ( tc.DebugEnabled)
                                Tr.Exception(tc, xmse);
                            throw xmse;
						}
						
						if (tc.EntryEnabled)
                            Tr.Exit(tc, "Validate(Object,Object)", new Object[] { true, 2 });
                        return true;
                    }
                    catch (XMSException xmse){
                        if (tc.DebugEnabled)
                                Tr.Exception(tc, xmse);
                        throw xmse;
                    }

                }

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Validate(Object,Object)", new Object[] { false, 3 });

                return false;
            }


            /// <summary>
            ///     cross-validation method.
            /// </summary>
            public virtual bool CrossPropertyValidate(Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "CrossPropertyValidate(Object)", new Object[] { parent });

                // In bindings mode only CCSID 819 is accepted. Any other CCSID in bindings fails
                // the cross-check, while client modes allow any value.
                if ( ((XmsReadablePropertyContext)parent).GetIntProperty(XMSC.WMQ_QMGR_CCSID) != 819 &&
                     ((XmsReadablePropertyContext)parent).GetIntProperty(XMSC.WMQ_CONNECTION_MODE) == WMQConstants.WMQ_CM_BINDINGS )
                {
                    // Example: bindings with CCSID 1208 fails with code 1, while client mode with
                    // the same CCSID passes with code 2.
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "CrossPropertyValidate(Object)", new Object[] { false, 1 });
                    return false;
                }

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "CrossPropertyValidate(Object)", new Object[] { true, 2 });
                return true;
            }

        }




        /// <summary>
        /// Channel names use the inherited channel-name rules; the class adds only its names and
        /// the cross-check.
        /// </summary>
        internal class WMQChannelPropertyValidator : WMQStandardValidators.WMQChannelNamePropertyValidator
        {
            public WMQChannelPropertyValidator(int domain)
                                : base(domain)
            {
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "CHANNEL");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "CHAN");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, XMSC.WMQ_CHANNEL);
            }


            /// <summary>
            ///     cross-validation method.
            /// </summary>
            public virtual bool CrossPropertyValidate(Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "CrossPropertyValidate(Object)", new Object[] { parent });

                // The default channel always passes. Any other channel name passes only in client
                // mode with no XMSC_WMQ_CCDTURL set, since a CCDT supplies its own channel.
                if (!((XmsReadablePropertyContext)parent).GetStringProperty(XMSC.WMQ_CHANNEL).Equals("SYSTEM.DEF.SVRCONN") ) {

                    // Example: channel APP.SVRCONN passes with code 1 in client mode when
                    // XMSC_WMQ_CCDTURL is null; the same channel in bindings, or with a CCDT URL
                    // set, fails with code 2.
                    if ( ((XmsReadablePropertyContext)parent).GetIntProperty(XMSC.WMQ_CONNECTION_MODE) == WMQConstants.WMQ_CM_CLIENT &&
                         ((XmsReadablePropertyContext)parent).GetStringProperty("XMSC_WMQ_CCDTURL") == null ) {

                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "CrossPropertyValidate(Object)", new Object[] { true, 1 });

                        return true;
                    }
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "CrossPropertyValidate(Object)", new Object[] { false, 2 });

                    return false;
                }
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "CrossPropertyValidate(Object)", new Object[] { true, 3 });
                return true;
            }
        }


        internal class WMQCleanupIntervalPropertyValidator : WMQStandardValidators.WMQPropertyValidator
        {
            public WMQCleanupIntervalPropertyValidator(int domain)
                                : base(domain)
            {
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "CLEANUPINT");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "CLINT");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, XMSC.WMQ_CLEANUP_INTERVAL);
            }

            public override bool Validate(object value, Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "Validate(Object,Object)", new Object[] { value, parent });

                // long.Parse widens the accepted range, yet only FormatException is caught, so a
                // string too large even for a long still escapes.
                if (value is string) {
                    // Strings are parsed as long, and ints are widened to long, so all three input
                    // types reach the same range check.
                    try { value = long.Parse((string)value); }
                    catch (FormatException e) {
                        if (tc.DebugEnabled) Tr.Exception(tc, e);
                        if (tc.EntryEnabled) Tr.Exit(tc, "Validate(Object,Object)", new Object[] { false, 1 });
                        return false;
                    }
                }

                if( value is int ) {
                    // Unboxing an int to long cannot raise FormatException, so this catch is not
                    // reached by int input.
                    try { value = (long)(int) value; }
                    catch (FormatException e) {
                        if (tc.DebugEnabled) Tr.Exception(tc, e);
                        if (tc.EntryEnabled) Tr.Exit(tc, "Validate(Object,Object)", new Object[] { false, 2 });
                        return false;
                    }
                }

                // Example: "-5" becomes -5L and throws, "0" passes with code 3, and types other
                // than string, int or long return false with code 4.
                if( value is long ) {
                    long cleanupInterval = (long) value;

                    // A negative interval throws. Zero and above are accepted.
                    if ( cleanupInterval < 0 ) {
                        Hashtable exceptionInserts = new Hashtable();
                        exceptionInserts.Add("XMSC_INSERT_VALUE", System.Convert.ToString(cleanupInterval));
                        exceptionInserts.Add("XMSC_INSERT_NAME", "cleanupInterval");
                        XMSException xmse = (XMSException) NLSHelper.CreateException("MQXMS_EXCEPTION_BAD_VALUE", exceptionInserts);
                        if (tc.DebugEnabled) Tr.Exception(tc, xmse);
                        throw xmse;
                    }

                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "Validate(Object,Object)", new Object[] { true, 3 });
                    return true;
                }

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Validate(Object,Object)", new Object[] { false, 4 });
                return false;
            }

            /// <summary>
            ///     cross-validation method.
            /// </summary>
            public virtual bool CrossPropertyValidate(Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "CrossPropertyValidate(Object)", new Object[] { parent });

                // Changing the cleanup interval from 3600000 is only meaningful with a cleanup
                // level. A non-default interval with XMSC_WMQ_CLEANUP_LEVEL at 0 fails the
                // cross-check.
                if (((XmsReadablePropertyContext)parent).GetIntProperty(XMSC.WMQ_CLEANUP_INTERVAL) != 3600000 &&
                        ((XmsReadablePropertyContext)parent).GetIntProperty("XMSC_WMQ_CLEANUP_LEVEL") == 0) {
                    // Example: interval 60000 with cleanup level 0 fails with code 1; 3600000 with
                    // level 0, or any interval with a non-zero level, passes.
                    if (tc.EntryEnabled) Tr.Exit(tc, "CrossPropertyValidate(Object)", new Object[] { false, 1 });
                    return false;
                }

                if (tc.EntryEnabled) Tr.Exit(tc, "CrossPropertyValidate(Object)", new Object[] { true, 2 });
                return true;
            }

        }


        internal class WMQClientIDPropertyValidator : WMQStandardValidators.WMQPropertyValidator
        {
            public WMQClientIDPropertyValidator(int domain)
                                : base(domain)
            {
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "CLIENTID");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "CID");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, XMSC.CLIENT_ID);
            }

            /// <summary>
            ///     cross-validation method.
            /// </summary>
            public virtual bool CrossPropertyValidate(Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "CrossPropertyValidate(Object)", new Object[] { parent });

                // A client ID can be set only in client mode; any other mode with a non-null
                // client ID fails.
                if ((((XmsReadablePropertyContext)parent).GetObjectProperty(XMSC.CLIENT_ID) != null) &&
                        (((XmsReadablePropertyContext)parent).GetIntProperty(XMSC.WMQ_CONNECTION_MODE) != WMQConstants.WMQ_CM_CLIENT)) {
                    // Example: client ID APP1 in bindings mode fails with code 1; the same ID in
                    // client mode, or no client ID in any mode, passes.
                    if (tc.EntryEnabled) Tr.Exit(tc, "CrossPropertyValidate(Object)", new Object[] { false, 1 });
                    return false;
                }

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "CrossPropertyValidate(Object)", new Object[] { true, 2 });
                return true;
            }

            public override bool Validate(object value, Object parent)
            {
                // Null is valid, so the client ID can be cleared; any non-string value is
                // rejected.
                if ((!(value is string))
                    && (value != null))
                    return false;

                // Any string, the empty one included, is accepted, and neither path writes trace.
                return true;
            }

        }

        internal class WMQConnTagPropertyValidator : WMQStandardValidators.WMQPropertyValidator
        {
            public WMQConnTagPropertyValidator(int domain)
                                : base(domain) {
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "CONNTAG");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "CNTAG");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_CONNECTION_TAG");
            }

            public override bool Validate(object value, Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "Validate(Object,Object)", new Object[] { value, parent });

                // Only sbyte arrays are valid tags; strings and byte arrays are rejected.
                if (value is sbyte[]) {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "Validate(Object,Object)", new Object[] { true, 1 });
                    return true;
                }


                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Validate(Object,Object)", new Object[] { false, 2 });
                return false;
            }

            /// <summary>
            /// The returned name is always the canonical one, whichever key was given; keyIn is
            /// never read.
            /// </summary>
            public virtual WMQPropertyValidatorDataType ToCanonical(String keyIn, Object valueIn)
            {
                string stripped = (string) domainNames[WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL];
                // valueIn must be an sbyte array. Validate accepts nothing else, and a null or
                // different type fails at this cast.
                sbyte[] oldTag = (sbyte[])valueIn;
                int oldTagLength = oldTag.Length;
                sbyte[] newTag;

                // Connection tags are always exactly 128 bytes. Shorter tags are padded from
                // MQC.MQCT_NONE and longer ones are truncated. For example, a 40-byte tag keeps
                // its 40 bytes and takes the next 88 from MQCT_NONE, and a 200-byte tag keeps only
                // its first 128.
                if (oldTagLength == 128) {
                    // A 128-byte tag is used as is, so the caller's array is shared rather than
                    // copied.
                    newTag = (sbyte[])valueIn;
                }
                else if (oldTagLength < 128) {
                    newTag = new sbyte[128];
                    Array.Copy(oldTag, 0, newTag, 0, oldTagLength);
                    // Array.Copy needs MQCT_NONE to hold at least 128 - oldTagLength elements; for
                    // an empty tag all 128 come from it.
                    Array.Copy(MQC.MQCT_NONE, 0, newTag, oldTagLength, 128 - oldTagLength);
                }
                else
                {
                    newTag = new sbyte[128];
                    // Elements past index 127 are dropped without notice.
                    Array.Copy(oldTag, 0, newTag, 0, 128);
                }

                // The result pairs the canonical name with a tag of exactly 128 elements.
                return new WMQPropertyValidatorDataType(stripped, newTag);
            }

        };  



        /// <summary>
        /// Fail-if-quiesce accepts the words YES and NO in the admin domains and, in any domain,
        /// the two integer constants.
        /// </summary>
        internal class WMQFailIfQuiescePropertyValidator : WMQStandardValidators.WMQPropertyValidator
        {
            public WMQFailIfQuiescePropertyValidator(int domain)
                                : base(domain)
            {
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "FAILIFQUIESCE");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "FIQ");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "failIfQuiesce");



                // The same table serves both admin domains.
                Hashtable stateMappings = new Hashtable();
                // In the admin domains only "YES" and "NO" map to values. Canonical strings must
                // be numeric, and integers other than the two constants throw.
                stateMappings["YES"] = WMQConstants.WMQ_FIQ_YES;
                stateMappings["NO"]  = WMQConstants.WMQ_FIQ_NO;


                valueToCanMappings.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, stateMappings);
                valueToCanMappings.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, stateMappings);
                ReverseValueMappings();
            }



            public override bool Validate(object value, Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "Validate(Object,Object)", new Object[] { value, parent });

                // Strings are read as admin words only when mapperDomain is an admin or
                // short-admin domain; otherwise they are parsed as numbers, so "YES" in the
                // canonical domain fails int.Parse and returns false with code 1.
                if (value is string) {
                    if (mapperDomain == WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN ||
                            mapperDomain == WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN) {
                        Hashtable isthash = (Hashtable)valueToCanMappings[WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];

                        if (isthash.ContainsKey(value)) {
                            // Example: "YES" maps to WMQ_FIQ_YES and passes with code 2; "yes" is
                            // not a key and returns false with no exit trace.
                            value = (int)isthash[value];
                        }
                        else {
                            return false;
                        }
                    }
                    else {
                        try {
                            value = int.Parse((string)value);
                        }
                        catch (FormatException nmse) {
                            if (tc.DebugEnabled)
                                Tr.Exception(tc, nmse);
                            if (tc.EntryEnabled)
                                Tr.Exit(tc, "Validate(Object,Object)", new Object[] { false, 1 });
                            return false;
                        }
                    }
                }

                // An int given directly is checked here whatever the domain, so the constants are
                // accepted in the admin domains as well.
                if (value is int) {
                    int failIfQuiesce = (int)value;

                    switch (failIfQuiesce) {
                        case WMQConstants.WMQ_FIQ_YES:
                        case WMQConstants.WMQ_FIQ_NO:
                            {
                                if (tc.EntryEnabled)
                                    Tr.Exit(tc, "Validate(Object,Object)", new Object[] { true, 2 });
                                return true;
                            }
                        // Any integer other than the two constants throws rather than returning
                        // false; only unusable strings and other types yield false.
                        default:
                            {
                                Hashtable exceptionInserts = new Hashtable();
                                exceptionInserts.Add("XMSC_INSERT_VALUE", System.Convert.ToString(failIfQuiesce));
                                exceptionInserts.Add("XMSC_INSERT_NAME", "failIfQuiesce");
                                XMSException xmse = (XMSException)NLSHelper.CreateException(
                                        "MQXMS_EXCEPTION_BAD_VALUE", exceptionInserts);
                                if (tc.DebugEnabled)
                                    Tr.Exception(tc, xmse);
                                throw xmse;
                            }
                    }
                }

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Validate(Object,Object)", new Object[] { false, 3 });

                return false;
            }
        }



        internal class WMQHostnamePropertyValidator : WMQStandardValidators.WMQStringPropertyValidator
        {
            public WMQHostnamePropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "HOSTNAME");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "HOST");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, XMSC.WMQ_HOST_NAME);
            }

            /// <summary>
            ///     cross-validation method.
            /// </summary>
            public virtual bool CrossPropertyValidate(Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "CrossPropertyValidate(Object)", new Object[] { parent });

                // In bindings mode the host name must be exactly "localhost". The comparison is
                // case-sensitive, so "LOCALHOST" fails.
                if (!((XmsReadablePropertyContext)parent).GetStringProperty(XMSC.WMQ_HOST_NAME).Equals("localhost") &&
                        ((XmsReadablePropertyContext)parent).GetIntProperty(XMSC.WMQ_CONNECTION_MODE) == WMQConstants.WMQ_CM_BINDINGS) {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "CrossPropertyValidate(Object)", new Object[] { false, 1 });
                    return false;
                }

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "CrossPropertyValidate(Object)", new Object[] { true, 2 });
                return true;
            }
        }


        internal class WMQLocalAddressPropertyValidator : WMQStandardValidators.WMQPropertyValidator
        {

            public WMQLocalAddressPropertyValidator(int domain)
                                : base(domain)
            {
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "LOCALADDRESS");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "LA");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, XMSC.WMQ_LOCAL_ADDRESS);
            }

            public override bool Validate(object value, Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "Validate(Object,Object)", new Object[] { value, parent });

                // Null is treated as an empty address, and any string is accepted. The try block
                // only returns, so its catch path is not reached by the shown code.
                if (value == null)
                    value = "";

                if (value is string)
                {
                    string localaddress = (string)value;

                    try
                    {
                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "Validate(Object,Object)", new Object[] { true, 1 });
                        return true;
                    }
                    catch (Exception ex)
                    {
                        if( tc.DebugEnabled )
                            Tr.Exception( tc, ex );
                        if (tc.DumpEnabled)
                            Tr.Dump(tc, "FAILED validation of firewall property.", null);
                        Hashtable exceptionInserts = new Hashtable();
                        exceptionInserts.Add("XMSC_INSERT_VALUE" , System.Convert.ToString(localaddress));
                        exceptionInserts.Add("XMSC_INSERT_NAME" , "localAddress");
                        XMSException xmse = (XMSException)NLSHelper.CreateException(
                                "MQXMS_EXCEPTION_BAD_VALUE", exceptionInserts);
                        if (tc.DebugEnabled)
                            Tr.Exception(tc, xmse);
                        throw xmse;
                    }
                }

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Validate(Object,Object)", new Object[] { false, 2 });
                return false;
            }

            /// <summary>
            ///     cross-validation method.
            /// </summary>
            public virtual bool CrossPropertyValidate(Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "CrossPropertyValidate(Object)", new Object[] { parent });

                // A local address is allowed only outside bindings mode; bindings requires it to
                // be empty.
                if (!((XmsReadablePropertyContext)parent).GetStringProperty(XMSC.WMQ_LOCAL_ADDRESS).Equals("") &&
                        ((XmsReadablePropertyContext)parent).GetIntProperty(XMSC.WMQ_CONNECTION_MODE) == WMQConstants.WMQ_CM_BINDINGS) {
                    // Example: an empty local address passes in bindings; any non-empty one fails
                    // there with code 1, and every other mode accepts any address.
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "CrossPropertyValidate(Object)", new Object[] { false, 1 });
                    return false;
                }

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "CrossPropertyValidate(Object)", new Object[] { true, 2 });
                return true;
            }

        } 



        /// <summary>
        /// Message selection accepts CLIENT or BROKER in the admin domains and, in any domain, the
        /// two filter constants.
        /// </summary>
        internal class WMQMessageSelectionPropertyValidator : WMQStandardValidators.WMQPropertyValidator
        {
            public WMQMessageSelectionPropertyValidator(int domain)
                                : base(domain)
            {
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "MSGSELECTION");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "MSEL");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, XMSC.WMQ_MESSAGE_SELECTION);

                Hashtable stateMappings = new Hashtable();
                // Admin values are "CLIENT" and "BROKER". Canonical values must be one of the two
                // filter constants or a numeric string equal to one; other integers throw.
                stateMappings["CLIENT"] = WMQConstants.WMQ_CLIENT_FILTER;
                stateMappings["BROKER"] = WMQConstants.WMQ_BROKER_FILTER;

                valueToCanMappings.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, stateMappings);
                valueToCanMappings.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, stateMappings);
                ReverseValueMappings();
            }


            public override bool Validate(object value, Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WMQMessageSelectionPropertyValidator.Validate(Object,Object)", new Object[] { value, parent });

                if (value is string)
                {
                    // As in the fail-if-quiesce validator, the domain decides how a string is
                    // read: "CLIENT" in the canonical domain fails int.Parse and returns false
                    // with code 1.
                    if (mapperDomain == WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN ||
                        mapperDomain == WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
                    {

                        Hashtable isthash = (Hashtable)valueToCanMappings[WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];

                        if (isthash.ContainsKey(value))
                        {
                            // Example: "BROKER" in an admin domain maps to WMQ_BROKER_FILTER and
                            // passes with code 2, while "Broker" returns false without an exit
                            // trace.
                            value = (int)isthash[value];
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        try
                        {
                            value = int.Parse((string)value);
                        }
                        catch (FormatException nfe)
                        {
                            if (tc.DebugEnabled)
                                Tr.Exception(tc, nfe);

                            if (tc.EntryEnabled)
                                Tr.Exit(tc, "WMQMessageSelectionPropertyValidator.Validate(Object,Object)", new Object[] { false, 1 });

                            return false;
                        }
                    }
                }

                if (value is int)
                {
                    int msgSelect = (int)value;

                    switch (msgSelect)
                    {
                        case WMQConstants.WMQ_CLIENT_FILTER:
                        case WMQConstants.WMQ_BROKER_FILTER:
                            {
                                if (tc.EntryEnabled)
                                    Tr.Exit(tc, "WMQMessageSelectionPropertyValidator.Validate(Object,Object)", new Object[] { true, 2 });

                                return true;
                            }
                        default:
                            {
                                Hashtable exceptionInserts = new Hashtable();
                                exceptionInserts.Add("XMSC_INSERT_VALUE", System.Convert.ToString(msgSelect));
                                exceptionInserts.Add("XMSC_INSERT_NAME", "messageSelection");
                                XMSException xmse = (XMSException)NLSHelper.CreateException(
                                        "MQXMS_EXCEPTION_BAD_VALUE", exceptionInserts);
                                if (tc.DebugEnabled)
                                    Tr.Exception(tc, xmse);
                                throw xmse;
                            }
                    }
                }

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "WMQMessageSelectionPropertyValidator.Validate(Object,Object)", new Object[] { false, 3 });

                return false;
            }

        }




        internal class WMQMsgBatchSizePropertyValidator : WMQStandardValidators.WMQPropertyValidator
        {
            public WMQMsgBatchSizePropertyValidator(int domain)
                                : base(domain)
            {
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "MSGBATCHSZ");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "MBS");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, XMSC.WMQ_MSG_BATCH_SIZE);
            }

            public override bool Validate(object value, Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WMQMsgBatchSizePropertyValidator.Validate(Object,Object)", new Object[] { value, parent });

                if (value is string) {
                    try {
                        // Example: "10" parses and passes with code 2, "ten" returns false with
                        // code 1, and "-1" throws; an overflowing digit string escapes as
                        // OverflowException.
                        value = int.Parse((string)value);
                    }
                    catch (FormatException fe) {
                        if (tc.DebugEnabled)
                            Tr.Exception(tc, fe);
                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "WMQMsgBatchSizePropertyValidator.Validate(Object,Object)", new Object[] { false, 1 });
                        return false;
                    }
                }

                if (value is int) {
                    int msgBatchSize = (int)value;

                    // Zero is a valid batch size; only negatives throw.
                    if (msgBatchSize < 0) {
                        Hashtable exceptionInserts = new Hashtable();
                        exceptionInserts.Add("XMSC_INSERT_VALUE", System.Convert.ToString(msgBatchSize));
                        exceptionInserts.Add("XMSC_INSERT_NAME", "MsgBatchSize");
                        XMSException xmse = (XMSException)NLSHelper.CreateException(
                                "MQXMS_EXCEPTION_BAD_VALUE", exceptionInserts);
                        if (tc.DebugEnabled)
                            Tr.Exception(tc, xmse);
                        throw xmse;
                    }

                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "WMQMsgBatchSizePropertyValidator.Validate(Object,Object)", new Object[] { true, 2 });

                    return true;
                }

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "WMQMsgBatchSizePropertyValidator.Validate(Object,Object)", new Object[] { false, 3 });

                return false;
            }
        }



        internal class WMQPollingIntervalPropertyValidator : WMQStandardValidators.WMQPropertyValidator
        {
            public WMQPollingIntervalPropertyValidator(int domain)
                                : base(domain)
            {
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "POLLINGINT");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "PINT");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, XMSC.WMQ_POLLING_INTERVAL);
            }

            public override bool Validate(object value, Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WMQPollingIntervalPropertyValidator.Validate(Object,Object)", new Object[] { value, parent });

                if (value is string) {
                    try {
                        // Example: "0" passes, "-100" throws, and "soon" returns false with code
                        // 1; a long or any other type returns false with code 3.
                        value = int.Parse((string)value);
                    }
                    catch (FormatException nfe) {
                        if (tc.DebugEnabled)
                            Tr.Exception(tc, nfe);
                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "WMQPollingIntervalPropertyValidator.Validate(Object,Object)", new Object[] { false, 1 });
                        return false;
                    }
                }

                if (value is int) {
                    int pollingVal = (int)value;
                    // A negative polling interval throws; zero is accepted.
                    if (pollingVal < 0) {
                        Hashtable exceptionInserts = new Hashtable();
                        exceptionInserts.Add("XMSC_INSERT_VALUE", System.Convert.ToString(pollingVal));
                        exceptionInserts.Add("XMSC_INSERT_NAME", "pollingInterval");
                        XMSException xmse = (XMSException)NLSHelper.CreateException("MQXMS_EXCEPTION_BAD_VALUE", exceptionInserts);
                        if (tc.DebugEnabled)
                            Tr.Exception(tc, xmse);
                        throw xmse;
                    }

                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "WMQPollingIntervalPropertyValidator.Validate(Object,Object)", new Object[] { true, 2 });

                    return true;
                }

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "WMQPollingIntervalPropertyValidator", "Validate(Object,Object)", false, 3);

                return false;
            }
        }




        internal class WMQPortPropertyValidator : WMQStandardValidators.WMQPropertyValidator
        {
            public WMQPortPropertyValidator(int domain)
                                : base(domain)
            {
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "PORT");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "PORT");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, XMSC.WMQ_PORT);
            }

            public override bool Validate(object value, Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WMQPortPropertyValidator.Validate(Object,Object)", new Object[] { value, parent });

                // Only int or numeric-string ports are considered; any other type returns false.
                if (value is int || value is string)
                {
                    int port;

                    // Example: 1414 and "1414" pass with code 2, "abc" returns false with code 1,
                    // "-1" throws, and a long such as 1414L returns false with code 3.
                    if (value is int) {
                        port = (int)value;
                    }
                    else {
                        try {
                            port = int.Parse((string)value);
                        }
                        catch (FormatException nfe) {
                            if (tc.DebugEnabled) Tr.Exception(tc, nfe);
                            if (tc.EntryEnabled) Tr.Exit(tc, "WMQPortPropertyValidator.Validate(Object,Object)", new Object[] { false, 1 });
                            return false;
                        }
                    }

                    // Negative ports throw. No upper bound is checked here.
                    if (port < 0) {
                        Hashtable exceptionInserts = new Hashtable();
                        exceptionInserts.Add("XMSC_INSERT_VALUE", System.Convert.ToString(port));
                        exceptionInserts.Add("XMSC_INSERT_NAME", "port");
                        XMSException xmse = (XMSException)NLSHelper.CreateException("MQXMS_EXCEPTION_BAD_VALUE", exceptionInserts);
                        if (tc.EntryEnabled) Tr.Exception(tc, xmse);
                        throw xmse;
                    }

                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "WMQPortPropertyValidator.Validate(Object,Object)", new Object[] { true, 2 });
                    return true;
                }

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "WMQPortPropertyValidator.Validate(Object,Object)", new Object[] { false, 3 });
                return false;
            }

            /// <summary>
            ///     cross-validation method.
            /// </summary>
            public virtual bool CrossPropertyValidate(Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WMQPortPropertyValidator.CrossPropertyValidate(Object)", new Object[] { parent });

                // In bindings mode the port must be 1414 or 1506. Any other port in bindings
                // fails, while client modes accept any non-negative port.
                if (((XmsReadablePropertyContext)parent).GetIntProperty(XMSC.WMQ_PORT) != 1414 &&
                        ((XmsReadablePropertyContext)parent).GetIntProperty(XMSC.WMQ_PORT) != 1506 &&
                        ((XmsReadablePropertyContext)parent).GetIntProperty(XMSC.WMQ_CONNECTION_MODE) == WMQConstants.WMQ_CM_BINDINGS) {

                    // Example: port 1506 in bindings passes; port 2000 in bindings fails with code
                    // 1, and port 2000 in client mode passes.
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "WMQPortPropertyValidator.CrossPropertyValidate(Object)", new Object[] { false, 1 });
                    return false;
                }

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "WMQPortPropertyValidator.CrossPropertyValidate(Object)", new Object[] { true, 2 });
                return true;
            }

        }




        internal class WMQPubAckIntervalPropertyValidator : WMQStandardValidators.WMQPropertyValidator
        {

            public WMQPubAckIntervalPropertyValidator(int domain)
                                : base(domain)
            {
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "PUBACKINT");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "PAI");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, XMSC.WMQ_PUB_ACK_INTERVAL);
            }

            public override bool Validate(object value, Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WMQPubAckIntervalPropertyValidator.Validate(Object,Object)", new Object[] { value, parent });

                if (value is string) {
                    try {
                        // A string such as "-1" parses to -1 and is then accepted exactly like the
                        // int.
                        value = int.Parse((string)value);
                    }
                    catch (FormatException nfe) {
                        if (tc.DebugEnabled)
                            Tr.Exception(tc, nfe);
                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "WMQPubAckIntervalPropertyValidator.Validate(Object,Object)", new Object[] { false, 1 });
                        return false;
                    }
                }

                if (value is int) {
                    int pubAckIntVal = (int)value;
                    // -1 is the only accepted negative value. For example, -1 and 0 pass, while -2
                    // throws.
                    if (pubAckIntVal != -1 && pubAckIntVal < 0) {
                        Hashtable exceptionInserts = new Hashtable();
                        exceptionInserts.Add("XMSC_INSERT_VALUE", System.Convert.ToString(pubAckIntVal));
                        exceptionInserts.Add("XMSC_INSERT_NAME", "PubAckInterval");
                        XMSException xmse = (XMSException)NLSHelper.CreateException("MQXMS_EXCEPTION_BAD_VALUE", exceptionInserts);
                        if (tc.DebugEnabled)
                            Tr.Exception(tc, xmse);
                        throw xmse;
                    }
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "WMQPubAckIntervalPropertyValidator.Validate(Object,Object)", new Object[] { true, 2 });
                    return true;
                }

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "WMQPubAckIntervalPropertyValidator.Validate(Object,Object)", new Object[] { false, 3 });
                return false;
            }
        }


        /// <summary>
        /// Queue-manager names follow the general queue-name rules of the base class.
        /// </summary>
        internal class WMQQueueManagerPropertyValidator : WMQStandardValidators.WMQQueueNamePropertyValidator
        {
            public WMQQueueManagerPropertyValidator(int domain)
                                : base(domain)
            {
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "QMANAGER");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "QMGR");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, XMSC.WMQ_QUEUE_MANAGER);
            }

        };
        /// <summary>
        /// Exit names and their init data are checked only as strings; nothing ties an exit to its
        /// init value here.
        /// </summary>
        internal class WMQReceiveExitPropertyValidator : WMQStandardValidators.WMQStringPropertyValidator
        {
            public WMQReceiveExitPropertyValidator(int domain)
                                : base(domain)
            {
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "RECEXIT");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "RCX");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, XMSC.WMQ_RECEIVE_EXIT);
            }
        }



        internal class WMQReceiveExitInitPropertyValidator : WMQStandardValidators.WMQStringPropertyValidator
        {
            public WMQReceiveExitInitPropertyValidator(int domain)
                                : base(domain)
            {
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "RECEXITINIT");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "RCXI");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, XMSC.WMQ_RECEIVE_EXIT_INIT);
            }
        }


        internal class WMQRescanIntervalPropertyValidator : WMQStandardValidators.WMQQueueNamePropertyValidator
        {
            public WMQRescanIntervalPropertyValidator(int domain)
                                : base(domain)
            {
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "RESCANINT");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "RINT");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, XMSC.WMQ_RESCAN_INTERVAL);
            }



            public override bool Validate(object value, Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WMQRescanIntervalPropertyValidator.Validate(Object,Object)", new Object[] { value, parent });

                if (value is string) {
                    try {
                        // Example: "30" passes with code 2, "-30" throws, and "thirty" returns
                        // false with code 1.
                        value = int.Parse((string)value);
                    }
                    catch (FormatException nfe) {
                        if (tc.DebugEnabled)
                            Tr.Exception(tc, nfe);
                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "WMQRescanIntervalPropertyValidator.Validate(Object,Object)", new Object[] { false, 1 });
                        return false;
                    }
                }

                if (value is int) {
                    int rescanVal = (int)value;
                    // A negative rescan interval throws. The string and int paths share the same
                    // check, and the queue-name rules of the base class are not applied.
                    if (rescanVal < 0) {
                        Hashtable exceptionInserts = new Hashtable();
                        exceptionInserts.Add("XMSC_INSERT_VALUE", System.Convert.ToString(rescanVal));
                        exceptionInserts.Add("XMSC_INSERT_NAME", "rescanInterval");
                        XMSException xmse = (XMSException)NLSHelper.CreateException("MQXMS_EXCEPTION_BAD_VALUE", exceptionInserts);
                        if (tc.DebugEnabled)
                            Tr.Exception(tc, xmse);
                        throw xmse;
                    }
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "WMQRescanIntervalPropertyValidator.Validate(Object,Object)", new Object[] { true, 2 });
                    return true;
                }

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "WMQRescanIntervalPropertyValidator.Validate(Object,Object)", new Object[] { false, 3 });
                return false;
            }
        }



        internal class WMQSecurityExitPropertyValidator : WMQStandardValidators.WMQStringPropertyValidator
        {
            public WMQSecurityExitPropertyValidator(int domain)
                                : base(domain)
            {
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "SECEXIT");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "SCX");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, XMSC.WMQ_SECURITY_EXIT);
            }
        }



        internal class WMQSecurityExitInitPropertyValidator : WMQStandardValidators.WMQStringPropertyValidator
        {
            public WMQSecurityExitInitPropertyValidator(int domain)
                                : base(domain)
            {
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "SECEXITINIT");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "SCXI");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, XMSC.WMQ_SECURITY_EXIT_INIT);
            }
        }


        internal class WMQSendExitPropertyValidator : WMQStandardValidators.WMQStringPropertyValidator
        {
            public WMQSendExitPropertyValidator(int domain)
                                : base(domain)
            {
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "SENDEXIT");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "SDX");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, XMSC.WMQ_SEND_EXIT);
            }
        }


        internal class WMQSendExitInitPropertyValidator : WMQStandardValidators.WMQStringPropertyValidator
        {
            public WMQSendExitInitPropertyValidator(int domain)
                                : base(domain)
            {
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "SENDEXITINIT");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "SDXI");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, XMSC.WMQ_SEND_EXIT_INIT);
            }
        }



        internal class WMQSSLCertStoresColPropertyValidator : WMQStandardValidators.WMQPropertyValidator
        {
            public WMQSSLCertStoresColPropertyValidator(int domain)
                                : base(domain)
            {
                // Registered only under its canonical key, so the cross-check reads the property
                // by this literal name.
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_SSL_CERT_STORES_COL");
            }

            /// <summary>
            /// validate the WMQ_SSL_CERT_STORES_COL property
            /// </summary>
            /// <returns>true if valid, otherwise false</returns>
            public override bool Validate(object value, Object parent)
            {

                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WMQSSLCertStoresColPropertyValidator.Validate(Object,Object)", new Object[] { value, parent });

                // Any collection or null is accepted; the collection's contents are not inspected
                // here.
                if (value  is  ICollection)
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "WMQSSLCertStoresColPropertyValidator.Validate(Object,Object)", new Object[] { true, 1 });

                    return true;
                }
                else if (value == null)
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "WMQSSLCertStoresColPropertyValidator.Validate(Object,Object)", new Object[] { true, 2 });

                    return true;
                }

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "WMQSSLCertStoresColPropertyValidator.Validate(Object,Object)", new Object[] { false, 3 });

                return false;
            }

            /// <summary>
            ///     cross-validation method.
            /// </summary>
            public virtual bool CrossPropertyValidate(Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WMQSSLCertStoresColPropertyValidator.CrossPropertyValidate(Object)", new Object[] { parent });

                // A certificate-store collection requires a cipher suite to be set.
                if ((((XmsReadablePropertyContext)parent).GetObjectProperty("XMSC_WMQ_SSL_CERT_STORES_COL") != null) &&
                        (((XmsReadablePropertyContext)parent).GetObjectProperty(XMSC.WMQ_SSL_CIPHER_SUITE) == null))
                {
                    // Example: a certificate-store collection with no cipher suite fails with code
                    // 1; setting XMSC.WMQ_SSL_CIPHER_SUITE to any non-null value makes it pass.
                    if (tc.EntryEnabled) Tr.Exit(tc, "WMQSSLCertStoresColPropertyValidator.CrossPropertyValidate(Object)", new Object[] { false, 1 });
                    return false;
                }

                if (tc.EntryEnabled) Tr.Exit(tc, "WMQSSLCertStoresColPropertyValidator.CrossPropertyValidate(Object)", new Object[] { true, 2 });
                return true;
            }

        };




        internal class WMQSSLCertStoresStrPropertyValidator : WMQStandardValidators.WMQPropertyValidator
        {
            public WMQSSLCertStoresStrPropertyValidator(int domain)
                                : base(domain)
            {
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_SSL_CERT_STORES_STR");
            }




            public override bool Validate(object value, Object parent)
            {

                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WMQSSLCertStoresStrPropertyValidator.Validate(Object,Object)", new Object[] { value, parent });

                // A string is checked as a space-separated list of LDAP URIs and throws on the
                // first bad entry; null passes and any other type returns false.
                if (value is string)
                {
                    string str = (string)value;

                    if ( str != null ) {
						// Split uses single spaces, so two spaces in a row or a leading or
						// trailing space yield an empty entry, which fails the scheme test and
						// throws. An empty string likewise splits into one empty entry and throws.
						string [] split = str.Split(' ');
                        foreach (var strA in split ) {
							// uriProtocol is reset for each entry, so a host part left over from
							// an earlier entry can never satisfy the length check below.
							String uriProtocol = "";
                            if (!strA.ToUpper().StartsWith("LDAP://")) { 
                                Hashtable exceptionInserts = new Hashtable();
                                exceptionInserts.Add("XMSC_INSERT_VALUE", (Object) strA);
                                exceptionInserts.Add("XMSC_INSERT_NAME", "CertStore URI protocol");
                                XMSException xmse = (XMSException) NLSHelper.CreateException("MQXMS_EXCEPTION_BAD_VALUE", exceptionInserts);
                                if (tc.DebugEnabled)
                                    Tr.Exception(tc, xmse);
                                throw xmse;
                            }
                            int cIndex = strA.IndexOf(':', 7);
                            if (cIndex != -1)
                            {
                                try
                                {
                                    // Only the port's parse result is checked for validity; the
                                    // parsed number itself is discarded. uriProtocol holds the
                                    // text between the scheme and the colon.
                                    int.Parse(strA.Substring(cIndex + 1));
                                    // The host part is taken only after the port parses; when the
                                    // parse fails this assignment is skipped and the catch throws.
                                    uriProtocol = strA.Substring(7, cIndex - 7);
                                }
                                catch (FormatException e)
                                {
                                    if (tc.DebugEnabled)
                                        Tr.Exception(tc, e);
                                    Hashtable exceptionInserts = new Hashtable();
                                    exceptionInserts.Add("XMSC_INSERT_VALUE", (Object) strA);
                                    exceptionInserts.Add("XMSC_INSERT_NAME", "CertStore URI port");
                                    XMSException xmse = (XMSException) NLSHelper.CreateException("MQXMS_EXCEPTION_BAD_VALUE", exceptionInserts);
                                    if (tc.DebugEnabled)
                                        Tr.Exception(tc, xmse);
                                    throw xmse;
                                }
                            }
                            else
                            {
                                uriProtocol = strA.Substring(7);
                            }
                            if (uriProtocol.Length <= 0)
                            {
                                Hashtable exceptionInserts = new Hashtable();
                                exceptionInserts.Add("XMSC_INSERT_VALUE", (Object) strA);
                                exceptionInserts.Add("XMSC_INSERT_NAME", "CertStore URI port");
                                XMSException xmse = (XMSException) NLSHelper.CreateException("MQXMS_EXCEPTION_BAD_VALUE", exceptionInserts);
                                if (tc.DebugEnabled)
                                    Tr.Exception(tc, xmse);
                                throw xmse;
                            }
						}
					}

					// Reached only once every entry has passed all three checks.
					if (tc.EntryEnabled)
						Tr.Exit(tc, "WMQSSLCertStoresStrPropertyValidator.Validate(Object,Object)", new Object[] { true, 1 });
					return true;
                }
                else if (value == null)
                {
					
					// Null is accepted, as in the collection form.
					if (tc.EntryEnabled)
						Tr.Exit(tc, "WMQSSLCertStoresStrPropertyValidator.Validate(Object,Object)", new Object[] { true, 2 });

					return true;
                }

				if (tc.EntryEnabled)
					Tr.Exit(tc, "WMQSSLCertStoresStrPropertyValidator.Validate(Object,Object)", new Object[] { false, 3 });

				return false;
            }


            /// <summary>
            ///     cross-validation method.
            /// </summary>
            public virtual bool CrossPropertyValidate(Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WMQSSLCertStoresStrPropertyValidator.CrossPropertyValidate(Object)", new Object[] { parent });

                // The certificate-store string likewise requires a cipher suite.
                if ((((XmsReadablePropertyContext)parent).GetObjectProperty("XMSC_WMQ_SSL_CERT_STORES_STR") != null) &&
                        (((XmsReadablePropertyContext)parent).GetObjectProperty(XMSC.WMQ_SSL_CIPHER_SUITE) == null)) {
                    if (tc.EntryEnabled) Tr.Exit(tc, "WMQSSLCertStoresStrPropertyValidator.CrossPropertyValidate(Object)", new Object[] { false, 1 });
                    return false;
                }

                if (tc.EntryEnabled) Tr.Exit(tc, "WMQSSLCertStoresStrPropertyValidator.CrossPropertyValidate(Object)", new Object[] { true, 2 });
                return true;
            }

        };




        internal class WMQSSLCipherSuitePropertyValidator : WMQStandardValidators.WMQStringPropertyValidator
        {
            public WMQSSLCipherSuitePropertyValidator(int domain)
                                : base(domain)
            {
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "SSLCIPHERSUITE");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "SCPHS");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, XMSC.WMQ_SSL_CIPHER_SUITE);
            }

            /// <summary>
            ///     cross-validation method.
            /// </summary>
            public virtual bool CrossPropertyValidate(Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WMQSSLCipherSuitePropertyValidator.CrossPropertyValidate(Object)", new Object[] { parent });

                // A cipher suite is allowed only in client mode; any other mode with a cipher
                // suite fails.
                if ((((XmsReadablePropertyContext)parent).GetObjectProperty(XMSC.WMQ_SSL_CIPHER_SUITE) != null) &&
                    (((XmsReadablePropertyContext)parent).GetIntProperty(XMSC.WMQ_CONNECTION_MODE) != WMQConstants.WMQ_CM_CLIENT))
                {
                    // Example: a cipher suite in bindings or forced-managed mode fails with code
                    // 1; in client mode it passes with code 2.
                    if (tc.EntryEnabled) 
                        Tr.Exit(tc, "WMQSSLCipherSuitePropertyValidator.CrossPropertyValidate(Object)", new Object[] {false, 1});
                    
                    return false;
                }

                if (tc.EntryEnabled) 
                    Tr.Exit(tc, "WMQSSLCipherSuitePropertyValidator.CrossPropertyValidate(Object)", new Object[] { true, 2 });
                
                return true;
            }
        }



        internal class WMQSSLFipsRequiredPropertyValidator : WMQStandardValidators.WMQPropertyValidator
        {
            public WMQSSLFipsRequiredPropertyValidator(int domain)
                                : base(domain)
            {
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "SSLFIPSREQUIRED");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "SFIPS");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, XMSC.WMQ_SSL_FIPS_REQUIRED);


                // These map to booleans rather than integer constants, unlike the other admin
                // mappings.
                Hashtable stateMappings = new Hashtable();
                stateMappings["YES"] = true; 
                stateMappings["NO"]  = false;


                valueToCanMappings.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, stateMappings);
                valueToCanMappings.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, stateMappings);
                ReverseValueMappings();
            }

            ///<summary>
            /// Validate the WMQ_SSL_FIPS_REQUIRED parameter.
            /// param Name="value"
            /// return false if unable to convert to an expected boolean value otherwise true.
            /// </summary>
            /// 
            public override bool Validate(object value, Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WMQSSLFipsRequiredPropertyValidator.Validate(Object,Object)", new Object[] { value, parent });

                if (value is string)
                {
                    // Strings "true"/"yes" and "false"/"no" are accepted in any case and converted
                    // to booleans. Other strings stay strings and fall through to false.
                    if ((value != null) && (((string)value).ToUpper().Equals("true".ToUpper()) || ((string)value).ToUpper().Equals("YES")))
                    {
                        // Example: "Yes" and "TRUE" become true, "no" becomes false, and "1" stays
                        // a string and returns false with code 3.
                        value = true;
                    }
                    else if ((value != null) && (((string)value).ToUpper().Equals("false".ToUpper()) || ((string)value).ToUpper().Equals("NO")))
                    {
                        value = false;
                    }
                }

                // A Boolean passed directly is accepted as is.
                if (value is Boolean)
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "WMQSSLFipsRequiredPropertyValidator.Validate(Object,Object)", new Object[] { true, 1 });

                    return true;
                }

                else if (value == null)
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "WMQSSLFipsRequiredPropertyValidator.Validate(Object,Object)", new Object[] { true, 2 });

                    return true;
                }

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "WMQSSLFipsRequiredPropertyValidator.Validate(Object,Object)", new Object[] { false, 3 });

                return false;
            }

            /// <summary>
            ///     cross-validation method.
            /// </summary>
            public virtual bool CrossPropertyValidate(Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WMQSSLFipsRequiredPropertyValidator.CrossPropertyValidate(Object)", new Object[] { parent });

                // Requiring FIPS without a cipher suite fails the cross-check.
                if (((XmsReadablePropertyContext)parent).GetBooleanProperty(XMSC.WMQ_SSL_FIPS_REQUIRED) &&
                    (((XmsReadablePropertyContext)parent).GetObjectProperty(XMSC.WMQ_SSL_CIPHER_SUITE) == null))
                {
                    // Example: FIPS required with no cipher suite fails with code 1; FIPS not
                    // required passes whatever the cipher suite.
                    if (tc.EntryEnabled) 
                        Tr.Exit(tc, "WMQSSLFipsRequiredPropertyValidator.CrossPropertyValidate(Object)", new Object[] {false, 1});
                    
                    return false;
                }

                if (tc.EntryEnabled) 
                    Tr.Exit(tc, "WMQSSLFipsRequiredPropertyValidator.CrossPropertyValidate(Object)", new Object[] {true, 2});
                
                return true;
            }
        }





        internal class WMQSSLPeerNamePropertyValidator : WMQStandardValidators.WMQPropertyValidator
        {
            public WMQSSLPeerNamePropertyValidator(int domain)
                                : base(domain)
            {
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "SSLPEERNAME");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "SPEER");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, XMSC.WMQ_SSL_PEER_NAME);
            }

            /// <summary>
            ///     cross-validation method.
            /// </summary>
            public virtual bool CrossPropertyValidate(Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WMQSSLPeerNamePropertyValidator.CrossPropertyValidate(Object)", new Object[] { parent });

                // A peer name requires a cipher suite.
                if ((((XmsReadablePropertyContext)parent).GetObjectProperty(XMSC.WMQ_SSL_PEER_NAME) != null) &&
                        (((XmsReadablePropertyContext)parent).GetObjectProperty(XMSC.WMQ_SSL_CIPHER_SUITE) == null)) {
                    // Example: a peer name with no cipher suite fails with code 1; with no peer
                    // name the check passes.
                    if (tc.EntryEnabled) Tr.Exit(tc, "WMQSSLPeerNamePropertyValidator.CrossPropertyValidate(Object)", new Object[] { false, 1 });
                    return false;
                }

                if (tc.EntryEnabled) Tr.Exit(tc, "WMQSSLPeerNamePropertyValidator.CrossPropertyValidate(Object)", new Object[] { true, 2 });
                return true;
            }


            /// <summary>
            /// Null or any string is accepted; the peer name's syntax is not checked.
            /// </summary>
            public override bool Validate(object value, Object propContext)
            {
                if( value == null )
                    return true;
                
                if (!(value is string))
                    return false;
                
                return true; 
            }

        }

        internal class WMQSSLResetCountPropertyValidator : WMQStandardValidators.WMQPropertyValidator
        {
            public WMQSSLResetCountPropertyValidator(int domain)
                                : base(domain)
            {
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "SSLRESETCOUNT");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "SRC");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, XMSC.WMQ_SSL_KEY_RESETCOUNT);
            }

            public override bool Validate(object value, Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WMQSSLResetCountPropertyValidator.Validate(Object,Object)", new Object[] { value, parent });

                if (value is string) {
                    try {
                        // Example: "0" and "999999999" pass with code 2, "1000000000" throws, and
                        // "x" returns false with code 1.
                        value = int.Parse((string)value);
                    }
                    catch (FormatException nfe) {
                        if (tc.DebugEnabled)
                            Tr.Exception(tc, nfe);
                        if (tc.EntryEnabled) Tr.Exit(tc, "WMQSSLResetCountPropertyValidator.Validate(Object,Object)", new Object[] { false, 1 });
                        return false;
                    }
                }

                if (value is int) {
                    int sslResetCount = (int)value;
                    // The reset count must lie from 0 to 999999999 inclusive; values outside
                    // throw. Null is valid.
                    if (sslResetCount < 0 || sslResetCount > 999999999) {
                        Hashtable exceptionInserts = new Hashtable();
                        exceptionInserts.Add("XMSC_INSERT_VALUE", System.Convert.ToString(sslResetCount));
                        exceptionInserts.Add("XMSC_INSERT_NAME", "sslResetCount");

                        XMSException xmse = (XMSException)NLSHelper.CreateException("MQXMS_EXCEPTION_BAD_VALUE", exceptionInserts);

                        if (tc.DebugEnabled)
                            Tr.Exception(tc, xmse);

                        throw xmse;
                    }

                    if (tc.EntryEnabled) 
                        Tr.Exit(tc, "WMQSSLResetCountPropertyValidator.Validate(Object,Object)", new Object[] { true, 2 });
                    return true;
                }
                else if (value == null)
                {
                    if (tc.EntryEnabled) 
                        Tr.Exit(tc, "WMQSSLResetCountPropertyValidator.Validate(Object,Object)", new Object[] { true, 3 });
                    return true;
                }

                if (tc.EntryEnabled) 
                    Tr.Exit(tc, "WMQSSLResetCountPropertyValidator.Validate(Object,Object)", new Object[] { false, 4 });
                
                return false;
            }


            /// <summary>
            ///     cross-validation method.
            /// </summary>
            public virtual bool CrossPropertyValidate(Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WMQSSLResetCountPropertyValidator.CrossPropertyValidate(Object)", new Object[] { parent });

                // A non-zero reset count requires a cipher suite.
                if (((XmsReadablePropertyContext)parent).GetIntProperty(XMSC.WMQ_SSL_KEY_RESETCOUNT) != 0 &&
                        (((XmsReadablePropertyContext)parent).GetObjectProperty(XMSC.WMQ_SSL_CIPHER_SUITE) == null))
                {
                    // Example: a reset count of 40000 with no cipher suite fails with code 1; a
                    // count of 0 passes regardless.
                    if (tc.EntryEnabled) Tr.Exit(tc, "WMQSSLResetCountPropertyValidator.CrossPropertyValidate(Object)", new Object[] { false, 1 });
                    return false;
                }

                if (tc.EntryEnabled) Tr.Exit(tc, "WMQSSLResetCountPropertyValidator.CrossPropertyValidate(Object)", new Object[] { true, 2 });
                return true;
            }

        }


        internal class WMQTemporaryModelPropertyValidator : WMQStandardValidators.WMQQueueNamePropertyValidator
        {
            public WMQTemporaryModelPropertyValidator(int domain)
                                : base(domain)
            {
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "TEMPMODEL");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "TM");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, XMSC.WMQ_TEMPORARY_MODEL);
            }

            public override bool Validate(object value, Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WMQTemporaryModelPropertyValidator.Validate(Object,Object)", new Object[] { value, parent });

                // Only the base queue-name rules apply.
                bool retVal = base.Validate(value, parent);

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "WMQTemporaryModelPropertyValidator.Validate(Object,Object)", new Object[] { retVal });

                return retVal;
            }
        };




        internal class WMQTempTopicPrefixPropertyValidator : WMQStandardValidators.WMQPropertyValidator
        {
            public WMQTempTopicPrefixPropertyValidator(int domain)
                                : base(domain)
            {
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "TEMPTOPICPREFIX");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "TTP");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, XMSC.WMQ_TEMP_TOPIC_PREFIX);
            }

            public override bool Validate(object value, Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WMQTempTopicPrefixPropertyValidator.Validate(Object,Object)", new Object[] { value, parent });

                // Null fails the is-string test and returns false with code 2; the empty string
                // contains none of the characters and passes.
                if (value is string) {
                    // Any prefix containing #, +, /, * or ? is rejected with an exception,
                    // anywhere in the string. For example, "TEMP.TOPIC." passes and "TEMP/+"
                    // throws. Non-string values return false.
                    Regex wildcards = new Regex(@".*((#+)|(\++)|(/+)|(\*+)|(\?+)).*");
                    // The leading and trailing .* let the match sit anywhere, so a single
                    // forbidden character at any position is enough; the Regex object is rebuilt
                    // on every call.
                    if(  wildcards.IsMatch((string)value) )
                    {
						Hashtable exceptionInserts = new Hashtable();
						exceptionInserts.Add("XMSC_INSERT_VALUE", System.Convert.ToString(value));
						exceptionInserts.Add("XMSC_INSERT_NAME", "tempTopicPrefix");
						XMSException xmse = (XMSException)NLSHelper.CreateException("MQXMS_EXCEPTION_BAD_VALUE", exceptionInserts);
						if (tc.DebugEnabled) Tr.Exception(tc, xmse);
						throw xmse;
					}

                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "WMQTempTopicPrefixPropertyValidator.Validate(Object,Object)", new Object[] { true, 1 });
                    return true;
				}

				if (tc.EntryEnabled)
					Tr.Exit(tc, "WMQTempTopicPrefixPropertyValidator.Validate(Object,Object)", new Object[] { false, 2 });
                return false;
            }
        }



        internal class WMQTempQPrefixPropertyValidator : WMQStandardValidators.WMQPropertyValidator
        {
            public WMQTempQPrefixPropertyValidator(int domain)
                                : base(domain)
            {
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "TEMPQPREFIX");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "TQP");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, XMSC.WMQ_TEMP_Q_PREFIX);
            }

            public override bool Validate(object value, Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WMQTempQPrefixPropertyValidator.Validate(Object,Object)", new Object[] { value, parent });

                // Null is treated as empty, and an empty prefix is valid.
                if (value == null)
                    value = "";

                if (value is string) {
                    string tmpQPrefix = (string)value;
                    try {
                        if (tmpQPrefix == null || tmpQPrefix.Equals("")) {

                            if (tc.EntryEnabled)
                                Tr.Exit(tc, "WMQTempQPrefixPropertyValidator.Validate(Object,Object)", new Object[] { true, 1 });

                            return true;
                        }

                        // Example: "A*" is the shortest accepted prefix, and a 34-character prefix
                        // ending in * throws for its length alone.
                        int prefix_len = 0;
                        prefix_len = tmpQPrefix.Length;

                        // A non-empty prefix must be 2 to 33 characters and end in "*". The
                        // Substring expression reduces to the last character. For example, "APP.*"
                        // (5 characters) passes, "*" alone fails on length, and "APP." fails for
                        // lacking the star.
                        if (prefix_len < 2 || prefix_len > 33 ||
                                !tmpQPrefix.Substring(tmpQPrefix.Length - 1, tmpQPrefix.Length - (tmpQPrefix.Length - 1)).Equals("*")) {
                            String tmpQPrefixString = tmpQPrefix;
                            if (tmpQPrefixString == null)
                                tmpQPrefixString = "<null>";
                            Hashtable exceptionInserts = new Hashtable();
                            exceptionInserts.Add("XMSC_INSERT_VALUE", System.Convert.ToString(tmpQPrefixString));
                            exceptionInserts.Add("XMSC_INSERT_NAME", "tempQPrefix");
                            XMSException xmse = (XMSException)NLSHelper.CreateException("MQXMS_EXCEPTION_BAD_VALUE", exceptionInserts);
                            if (tc.DebugEnabled)
                                Tr.Exception(tc, xmse);
                            throw xmse;
                        }
                        if (tc.EntryEnabled)
                            Tr.Exit(tc, "WMQTempQPrefixPropertyValidator.Validate(Object,Object)", new Object[] { true, 2 });

                        return true;
                    }
                    catch (XMSException xmse) {
                        if (tc.DebugEnabled)
                            Tr.Exception(tc, xmse);
                        throw xmse;
                    }
                }

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "WMQTempQPrefixPropertyValidator.Validate(Object,Object)", new Object[] { false, 3 });
                return false;
            }

        }



        internal class WMQConnectionModePropertyValidator : WMQStandardValidators.WMQPropertyValidator
        {
            public WMQConnectionModePropertyValidator(int domain)
                                : base(domain)
            {
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, XMSC.WMQ_CONNECTION_MODE);
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "TRANSPORT");
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "TRAN");

                Hashtable stateMappings = new Hashtable();
                // Words are matched case-sensitively, so "bind" in an admin domain returns false
                // while "BIND" becomes WMQ_CM_BINDINGS.
                stateMappings["CLIENT"]               = WMQConstants.WMQ_CM_CLIENT;
                stateMappings["BIND"]                 = WMQConstants.WMQ_CM_BINDINGS;
                stateMappings["DIRECT"]               = WMQConstants.WMQ_CM_DIRECT;
                stateMappings["DIRECTHTTP"]           = WMQConstants.WMQ_CM_DIRECT_HTTP;
                stateMappings["BINDINGS_THEN_CLIENT"] = WMQConstants.WMQ_CM_BINDINGS_THEN_CLIENT;
                stateMappings["UNMANAGED"]            = WMQConstants.WMQ_CM_NET_FORCED_MANAGED;


                valueToCanMappings.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, stateMappings);
                valueToCanMappings.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, stateMappings);
                // Runs last, once both admin domains share the six-word table.
                ReverseValueMappings();
            }



            public override bool Validate(object value, Object parent)
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "WMQConnectionModePropertyValidator.Validate(Object,Object)", new Object[] { value, parent });

                // The parent is cast up front but read only in client mode, to fetch the connect
                // options.
                XmsPropertyContext pc = (XmsPropertyContext)parent;

                // Any type other than int or string returns false without an exception.
                if (value is int || value is string)
                {
                    int transportType;

                    // An int skips the word table whatever mapperDomain is, so integers are
                    // accepted in every domain.
                    if (value is int) {
                        transportType = (int)value;
                    }
                    else if (mapperDomain == WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN ||
                        mapperDomain == WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN) {
                        Hashtable isthash = (Hashtable) valueToCanMappings[WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];
                        // An unknown word returns false without an exit trace, unlike the parse
                        // failure below.
                        if (isthash.ContainsKey(value))
                        {
                            transportType = (int)isthash[value]; ;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else {
                        try {
                            // Canonical strings are parsed as numbers and then checked like an
                            // int; overflowing digit strings escape as OverflowException.
                            transportType = int.Parse((string)value);
                        }
                        catch (FormatException nfe) {
                            if (tc.DebugEnabled) Tr.Exception(tc, nfe);
                            if (tc.EntryEnabled) Tr.Exit(tc, "WMQConnectionModePropertyValidator.Validate(Object,Object)", new Object[] { false, 1 });
                            return false;
                        }
                    }

                    try {
                        switch (transportType) {
                            // These two modes are accepted without looking at any other property.
                            case WMQConstants.WMQ_CM_NET_FORCED_MANAGED:
                            case WMQConstants.WMQ_CM_BINDINGS_THEN_CLIENT:
                                {
                                    if (tc.EntryEnabled) Tr.Exit(tc, "WMQConnectionModePropertyValidator.Validate(Object,Object)", new Object[] { true, 2 });
                                    return true;
                                }

                            case WMQConstants.WMQ_CM_BINDINGS:
                            case WMQConstants.WMQ_CM_CLIENT:
                                {
                                    // Only client mode reads XMSC_WMQ_CONNECT_OPTIONS; bindings
                                    // passes without that read. Example: options 8, 16 or 9 throw
                                    // because the 8 or 16 bit is set, while 32 passes with code 3.
                                    if (transportType == WMQConstants.WMQ_CM_CLIENT) {
                                        int connectOpts = ((XmsReadablePropertyContext)pc).GetIntProperty("XMSC_WMQ_CONNECT_OPTIONS");
                                        if ((connectOpts & 8) != 0 ||
                                                (connectOpts & 16) != 0) {
                                            Hashtable exceptionInserts = new Hashtable();
                                            exceptionInserts.Add("XMSC_INSERT_VALUE", System.Convert.ToString(connectOpts));
                                            exceptionInserts.Add("XMSC_INSERT_NAME", "Invalid connection options when in client mode");
                                            XMSException xmse = (XMSException)NLSHelper.CreateException("MQXMS_EXCEPTION_BAD_VALUE",
                                                                                                        exceptionInserts);
                                            if (tc.DebugEnabled)
                                                Tr.Exception(tc, xmse);
                                            throw xmse;
                                        }
                                    }
                                    // Bindings reaches here directly; client reaches it only when
                                    // neither option bit is set.
                                    if (tc.EntryEnabled) Tr.Exit(tc, "WMQConnectionModePropertyValidator.Validate(Object,Object)", new Object[] { true, 3 });
                                    return true;
                                }

                            // The direct modes pass validation here, yet TraceConnectionInfo
                            // rejects every mode other than client, forced-managed and bindings
                            // when a connection is created.
                            case WMQConstants.WMQ_CM_DIRECT:
                            case WMQConstants.WMQ_CM_DIRECT_HTTP:
                                {
                                    if (tc.EntryEnabled) Tr.Exit(tc, "WMQConnectionModePropertyValidator.Validate(Object,Object)", new Object[] { true, 4 });
                                    return true;
                                }

                            // Any integer outside the six case constants throws rather than
                            // returning false.
                            default:
                                {
                                    Hashtable exceptionInserts = new Hashtable();
                                    exceptionInserts.Add("XMSC_INSERT_VALUE", System.Convert.ToString(transportType));
                                    exceptionInserts.Add("XMSC_INSERT_NAME", "transportType");
                                    XMSException xmse = (XMSException)NLSHelper.CreateException(
                                            "MQXMS_EXCEPTION_BAD_VALUE", exceptionInserts);
                                    if (tc.DebugEnabled)
                                        Tr.Exception(tc, xmse);
                                    throw xmse;
                                }
                        }
                    }
                    catch (XMSException xmse) {
                        if (tc.DebugEnabled)
                            Tr.Exception(tc, xmse);
                        throw xmse;
                    }
                }

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "WMQConnectionModePropertyValidator.Validate(Object,Object)", new Object[] { false, 5 });
                return false;
            }
        }


        /// <summary>
        /// String-only check under the canonical name, with no admin aliases.
        /// </summary>
        internal class WMQConnectionTypeNamePropertyValidator : WMQStandardValidators.WMQStringPropertyValidator
        {

            public WMQConnectionTypeNamePropertyValidator(int domain)
                       : base(domain)
            {
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, XMSC.CONNECTION_TYPE_NAME);
            }
        }

        /// <summary>
        /// Integer-only check under the canonical name.
        /// </summary>
        internal class WMQConnectionTypePropertyValidator : WMQStandardValidators.WMQIntPropertyValidator
        {
            public WMQConnectionTypePropertyValidator(int domain)
                       : base(domain)
            {
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, XMSC.CONNECTION_TYPE);
            }
        }


        /// <summary>
        /// Password and user ID are plain string properties; CreateV6ProviderConnection reads them
        /// through XMSC.PASSWORD and XMSC.USERID.
        /// </summary>
        internal class WMQPasswordPropertyValidator : WMQStandardValidators.WMQStringPropertyValidator
        {
            public WMQPasswordPropertyValidator(int domain)
                   : base(domain)
            {
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, XMSC.PASSWORD);
            }

        };


        internal class WMQUserIDPropertyValidator : WMQStandardValidators.WMQStringPropertyValidator
        {
            public WMQUserIDPropertyValidator(int domain)
                   : base(domain)
            {
                domainNames.Add(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, XMSC.USERID);
            }

        };
    }
}
