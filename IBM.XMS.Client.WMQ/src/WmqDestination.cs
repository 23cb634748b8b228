/*
 * Models one WebSphere MQ queue or topic destination for the XMS provider and keeps its settings
 * in step with a destination URI. The constructor gives the destination name to a URI parser,
 * copies the parsed queue manager, name and options into the property context, and then lowers the
 * two dirty flags. Later property changes reach the typed cache slots through the overridden cache
 * methods, which raise those flags so ToURI pushes only the changed parts back into the parser. A
 * static table maps each canonical, admin and short admin property name to a validator, and the
 * same table drives key and value mapping between domains. The nested validators check single
 * values, mostly throwing XMSException for out-of-range numbers and returning false for unusable
 * strings, and several add cross-property checks against the connection mode.
 */
using System;

using System.Collections;
using System.Collections.Specialized;

using IBM.XMS;
using IBM.XMS.Admin.Objects;

using IBM.XMS.Util;

using IBM.XMS.Provider; /* ProviderDestination, ProviderConnection, ProviderConstants */
using System.Text.RegularExpressions;

namespace IBM.XMS.Client.WMQ
{
    /// <summary>
    /// A destination's properties are kept in typed cache slots and in destProps, with two dirty
    /// flags that let ToURI rebuild only the changed parts of the URI. Keys may arrive in
    /// canonical, admin or short admin form, and the shared validator table maps between them.
    /// </summary>
    public class WmqDestination : WmqPropertyContext, ProviderDestination
    {
        /// <summary>
        /// Registered once for the type with Tr.Register. The nested validator classes reach the
        /// same instance as WmqDestination.tc or plain tc. Its EntryEnabled and DebugEnabled flags
        /// gate the Tr calls throughout the file, so those calls cost only a flag test when they
        /// are off.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqDestination), "XmsCommon", "IBM.XMS.NLS.CWSMQMessages");

        /// <summary>
        /// Starts true. When false, ValidateProperty accepts every name and value without looking
        /// in the validator table, so neither the range checks nor the admin-word checks of the
        /// nested validators run.
        /// </summary>
        private bool validationEnabled = true;
        /// <summary>
        /// One parser per destination. It holds the state of the last parse or rebuild: queue
        /// manager, destination name, domain and option table. ToURI pushes pending changes into it
        /// and then reads its URI property, and the two wildcard checks ask it directly, so it is
        /// the single source of the text this class returns.
        /// </summary>
        private WmqDestinationURIParser uriParser = new WmqDestinationURIParser();
        /// <summary>
        /// Raised by SetCachedValue and ClearCachedValue when a base slot changes, meaning the
        /// destination name or the queue manager. ToURI then copies those two slots into the parser
        /// and lowers the flag again.
        /// </summary>
        private bool destBaseChanged = false;
        /// <summary>
        /// Raised when a non-base slot or an extra key changes, and by every ClearCachedValue call.
        /// ToURI then assigns destProps to the parser's Props and lowers the flag.
        /// </summary>
        private bool destPropsChanged = false;
        /// <summary>
        /// Created on first need by SetCachedValue or CheckForURIChange. It holds non-default slot
        /// values under their URI names, kept as the original objects, and extra keys as strings.
        /// ClearCachedValue can raise destPropsChanged while this is still null, and ToURI then
        /// assigns null to the parser's Props.
        /// </summary>
        private Hashtable destProps = null;
        /// <summary>
        /// Starts false and changes only through the NPHighSupported setter. Both NPHighSupported
        /// and IsNPHighCheckDone return it, so the two always agree.
        /// </summary>
        private bool supportsNPHigh = false;

        /// <summary>
        /// False until the first cache method calls InitialiseDefaultCacheProperties. Until then
        /// every slot field below is null, which is why each cache method checks this flag before
        /// touching a slot.
        /// </summary>
        private bool cacheInitialised = false;
        /// <summary>
        /// Each slot field is null until InitialiseDefaultCacheProperties runs. The slots are
        /// listed by hand in that method, in FindCacheProperty, in GetCachedValueAll and in
        /// ClearCachedValueAll, so adding a slot means editing all four places or it will be
        /// invisible to some of them.
        /// </summary>
        private CacheProperty cachedDestinationName = null;
        private CacheProperty cachedDeliveryMode = null;
        private CacheProperty cachedEncoding = null;
        private CacheProperty cachedCCSID = null;
        private CacheProperty cachedTargetClient = null;
        private CacheProperty cachedPriority = null;
        private CacheProperty cachedDestDescription = null;
        private CacheProperty cachedFailIfQuiesce = null;
        private CacheProperty cachedPutAsyncAllowed = null;
        private CacheProperty cachedReadAheadAllowed = null;
        private CacheProperty cachedReadAheadClosePolicy = null;
        private CacheProperty cachedWildcardFormat = null;
        private CacheProperty cachedTimeToLive = null;
        private CacheProperty cachedMessageContext = null;
        private CacheProperty cachedMdWriteEnabled = null;
        private CacheProperty cachedMdReadEnabled = null;
        private CacheProperty cachedMessageBodyStyle = null;

        /// <summary>
        /// Of the slots in this group only cachedRemoteQueueManager is a base property. Together
        /// with cachedDestinationName it forms the destination part of the URI, while all the
        /// others feed the option list through destProps.
        /// </summary>
        private CacheProperty cachedRemoteQueueManager = null;
        private CacheProperty cachedBrokerCCDurSubQ = null;
        private CacheProperty cachedBrokerDurSubQ = null;
        private CacheProperty cachedBrokerPubQ = null;
        private CacheProperty cachedBrokerPubQQMgr = null;
        private CacheProperty cachedBrokerVersion = null;
        private CacheProperty cachedMulticast = null;
        private CacheProperty cachedVersion = null;

        /// <summary>
        /// Set to true only by Delete, after the connection call has returned. IsDeleted reports it
        /// only when the destination is temporary.
        /// </summary>
        private bool hasBeenDeleted;
        /// <summary>
        /// Fixed at construction. The public constructor passes false, so only the internal
        /// constructor can create a temporary destination, and Delete throws for any destination
        /// where this is false.
        /// </summary>
        private bool isTemporary;
        /// <summary>
        /// Null for destinations built through the public constructor. Delete then skips the server
        /// call, and IsScopedBy asks the supplied connection whether it equals null.
        /// </summary>
        protected internal WmqCommonConnection connection;
        /// <summary>
        /// Read by Name, by Delete for its error and by Equals. The constructors store the name
        /// argument in the parser rather than here.
        /// </summary>
        private String name;
        /// <summary>
        /// One of the ProviderConstants destination types. The constructor sets it from its
        /// argument and replaces it with the URI's domain when that domain is known; IsQueue and
        /// IsTopic compare against it.
        /// </summary>
        private int destType;
        /// <summary>
        /// The context passed to the constructor, also handed to the base class. It is kept here
        /// alongside the base copy.
        /// </summary>
        private XmsPropertyContext properties;
        /// <summary>
        /// Filled once by the static constructor and then only read. One validator instance serves
        /// every destination, so validators must not keep per-destination state.
        /// </summary>
        protected internal static readonly Hashtable propertyValidators = Hashtable.Synchronized(new Hashtable());

        /// <summary>
        /// Runs once, before the first use of the type, so every destination shares one filled
        /// table. Registration order does not matter for lookups, but when a key is assigned twice
        /// the later assignment is the one that stays.
        /// </summary>
        static WmqDestination()
        {
            if (tc.DebugEnabled)
            {
                Tr.Entry(tc, "WmqDestination_ctor(static)");
            }

            // Each property is registered under one key per naming domain, and the validator is
            // told which domain it serves. That domain decides whether its Validate expects admin
            // words such as "YES" or numbers.
            propertyValidators["encoding"] = new WmqEncodingPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            // Hashtable compares string keys ordinally, so encoding and ENCODING are separate
            // entries with validators for different domains. A lookup must therefore use the exact
            // spelling registered here.
            propertyValidators["ENCODING"] = new WmqEncodingPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["ENC"] = new WmqEncodingPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);
            propertyValidators["CCSID"] = new WmqCCSIDPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["CCSID"] = new WmqCCSIDPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["CCS"] = new WmqCCSIDPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);
            propertyValidators["targetClient"] = new WmqTargetClientPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["TARGCLIENT"] = new WmqTargetClientPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["TC"] = new WmqTargetClientPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);
            propertyValidators["deliveryMode"] = new WmqDeliveryModePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["PERSISTENCE"] = new WmqDeliveryModePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["PER"] = new WmqDeliveryModePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);
            // The URI domain spelling for persistence matches cachedDeliveryMode's URI name, so
            // values read from a URI and values written back use the same key.
            propertyValidators["persistence"] = new WmqDeliveryModePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_URI);
            // Priority has canonical, admin and short admin keys. Its validator accepts APP and
            // QDEF as admin words and otherwise checks numeric values.
            propertyValidators["priority"] = new WmqPriorityPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["PRIORITY"] = new WmqPriorityPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["PRI"] = new WmqPriorityPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);
            propertyValidators["destDescription"] = new WmqDestDescriptionPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["DESCRIPTION"] = new WmqDestDescriptionPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["DESC"] = new WmqDestDescriptionPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);
            propertyValidators["failIfQuiesce"] = new WmqFailIfQuiescePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["FAILIFQUIESCE"] = new WmqFailIfQuiescePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["FIQ"] = new WmqFailIfQuiescePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);
            propertyValidators["mdMessageContext"] = new WmqMessageContextPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["MDMSGCTX"] = new WmqMessageContextPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["MDCTX"] = new WmqMessageContextPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);
            propertyValidators["mdWriteEnabled"] = new WmqmdWriteEnabledPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["MDWRITE"] = new WmqmdWriteEnabledPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["MDW"] = new WmqmdWriteEnabledPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);
            propertyValidators["mdReadEnabled"] = new WmqmdReadEnabledPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["MDREAD"] = new WmqmdReadEnabledPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["MDR"] = new WmqmdReadEnabledPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);
            propertyValidators["messageBody"] = new WmqMessageBodyStylePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["MSGBODY"] = new WmqMessageBodyStylePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["MBODY"] = new WmqMessageBodyStylePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);
            propertyValidators["putAsyncAllowed"] = new WmqPutAsyncAllowedPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["PUTASYNCALLOWED"] = new WmqPutAsyncAllowedPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["PAALD"] = new WmqPutAsyncAllowedPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);
            propertyValidators["readAheadAllowed"] = new WmqReadAheadAllowedPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["READAHEADALLOWED"] = new WmqReadAheadAllowedPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["RAALD"] = new WmqReadAheadAllowedPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);
            propertyValidators["readAheadClosePolicy"] = new WmqReadAheadClosePolicyPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["READAHEADCLOSEPOLICY"] = new WmqReadAheadClosePolicyPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["RACP"] = new WmqReadAheadClosePolicyPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);
            propertyValidators["wildcardFormat"] = new WmqWildcardFormatPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["WILDCARDFORMAT"] = new WmqWildcardFormatPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["WCFMT"] = new WmqWildcardFormatPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);
            propertyValidators["timeToLive"] = new WmqTimeToLivePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["EXPIRY"] = new WmqTimeToLivePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["EXP"] = new WmqTimeToLivePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);
            // The lower-case expiry key mirrors the URI name of cachedTimeToLive, so an expiry
            // option read from a URI finds the time-to-live validator in the URI domain, just as
            // persistence finds the delivery mode validator.
            propertyValidators["expiry"] = new WmqTimeToLivePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_URI);
            // XMSC_WMQ_BROKER_CC_SUBQ has a validator but no cache slot. SetCachedValue therefore
            // stores its value in destProps as a string rather than in a typed slot.
            propertyValidators["XMSC_WMQ_BROKER_CC_SUBQ"] = new WmqBrokerCCSubQPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["BROKERCCSUBQ"] = new WmqBrokerCCSubQPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["CCSUB"] = new WmqBrokerCCSubQPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);
            propertyValidators["XMSC_WMQ_BROKER_PUBQ_QMGR"] = new WmqBrokerPubQQMgrPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["BROKERPUBQMGR"] = new WmqBrokerPubQQMgrPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["BPQM"] = new WmqBrokerPubQQMgrPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);
            propertyValidators["XMSC_WMQ_BROKER_PUBQ"] = new WmqBrokerPubQPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["BROKERPUBQ"] = new WmqBrokerPubQPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["BPUB"] = new WmqBrokerPubQPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);
            // XMSC_WMQ_BROKER_QMGR also lacks a cache slot, so its values travel through destProps
            // as strings, like other keys without slots.
            propertyValidators["XMSC_WMQ_BROKER_QMGR"] = new WmqBrokerQMgrPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["BROKERQMGR"] = new WmqBrokerQMgrPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["BQM"] = new WmqBrokerQMgrPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);
            propertyValidators["XMSC_WMQ_BROKER_DUR_SUBQ"] = new WmqBrokerDurSubQPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["BROKERDURSUBQ"] = new WmqBrokerDurSubQPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["BDSUB"] = new WmqBrokerDurSubQPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);
            propertyValidators["brokerCCDurSubQueue"] = new WmqBrokerCCDurSubQPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["BROKERCCDURSUBQ"] = new WmqBrokerCCDurSubQPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["CCDSUB"] = new WmqBrokerCCDurSubQPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);
            propertyValidators["brokerVersion"] = new WmqBrokerVersionPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["BROKERVER"] = new WmqBrokerVersionPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["BVER"] = new WmqBrokerVersionPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);
            propertyValidators["multicast"] = new WmqMulticastPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["MULTICAST"] = new WmqMulticastPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            propertyValidators["MCAST"] = new WmqMulticastPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);
            // These three keys have validators but no cache slot, and SetCachedValue keeps them
            // out of destProps.
            propertyValidators["XMSC_CONNECTION_TYPE_NAME"] = new WmqConnectionTypeNamePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["XMSC_CONNECTION_TYPE"] = new WmqConnectionTypePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            // With XMSC_CONNECTION_TYPE_NAME and XMSC_CONNECTION_TYPE above, this is one of the
            // three keys SetCachedValue neither caches nor records in destProps.
            propertyValidators["XMSC_ADMIN_OBJECT_TYPE"] = new WmqAdminObjectPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            // The destination name is registered in canonical and admin forms only.
            propertyValidators["XMSC_DESTINATION_NAME"] = new WmqDestinationNamePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            propertyValidators["DESTNAME"] = new WmqDestinationNamePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
            // Only the canonical key is registered for the queue manager name. Admin names for it
            // find no validator and are accepted by ValidateProperty.
            propertyValidators["XMSC_WMQ_QUEUE_MANAGER"] = new WmqQueueManagerNamePropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
            // The validator requires a NameValueCollection. userProperties has no cache slot, so
            // SetCachedValue stores value.ToString() in destProps, which is the collection's type
            // name rather than its entries.
            propertyValidators["userProperties"] = new WmqUserPropsPropertyValidator(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);

            if (tc.EntryEnabled) Tr.Exit(tc, "WmqDestination_ctor(Static)");
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="destType">Destination type.</param>
        /// <param name="props">Properties of destination</param>
        public WmqDestination(int destType, String name, XmsPropertyContext props)
            : this(false, destType, name, null, props)
        {
        }

        /// <summary>
        /// Property values given in the URI are applied on top of props. The URI's domain, when
        /// known, replaces destType.
        /// </summary>
        internal WmqDestination(bool isTemporary, int destType, String name, ProviderConnection connection, XmsPropertyContext props)
            : base(props, propertyValidators)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "WmqDestination_ctor(boolean,int,String,ProviderConnection,XMSPropertyContext)");
            // May be replaced below by the domain the parser finds in the name.
            this.destType = destType;
            this.isTemporary = isTemporary;
            // A null connection casts to null. A non-null object of another type throws
            // InvalidCastException here, before any parsing is done.
            this.connection = (WmqCommonConnection)connection;
            this.properties = props;
            this.hasBeenDeleted = false;

            // extract properties from destination name
            if (name != null)
            {
                // Assigning URI makes the parser split the name. QmName, DestinationName, Domain
                // and the option table read below all come from this parse, so this assignment
                // must come first.
                uriParser.URI = name;
                // Read before the URI is applied so the connection's queue manager is still
                // available as a fallback.
                String mqConnQmgrName = this.GetStringProperty("XMSC_WMQ_QUEUE_MANAGER");

                // A queue manager name given in the destination name takes precedence
                // over the connection's queue manager name.
                if (uriParser.QmName == null || uriParser.QmName.Equals(""))
                {
                    // If the connection has no queue manager either, QmName becomes whatever the
                    // lookup returned, possibly null or empty, and the write below is skipped.
                    uriParser.QmName = mqConnQmgrName;
                }
                else
                {
                    // Surrounding blanks are removed, so a padded name such as " QM1 " is stored
                    // as QM1. The queue manager validator's pattern would reject the spaces.
                    uriParser.QmName = uriParser.QmName.Trim();
                }

                // XMSC_DESTINATION_NAME is the name of cachedDestinationName, a base slot, so
                // storing it raises destBaseChanged. The flag is lowered again at the end of this
                // block.
                SetStringProperty("XMSC_DESTINATION_NAME", uriParser.DestinationName);

                // A queue manager that is empty or all blanks after the fallback is not written,
                // so an existing XMSC_WMQ_QUEUE_MANAGER value stays in place.
                if (uriParser.QmName != null && !(uriParser.QmName.Trim().Length == 0))
                {
                    // XMSC_WMQ_QUEUE_MANAGER matches cachedRemoteQueueManager, the other base
                    // slot. Later, ToURI copies it back into the parser, but only for queues.
                    SetStringProperty("XMSC_WMQ_QUEUE_MANAGER", uriParser.QmName);
                }

                // The URI may contain values for other properties, which now get passed into the property table.
                uriParser.GetPropsIntoPropertyContext(this);

                /*
                 * We're obviously set up for this destination, so we mustn't trigger
                 * any other overwriting of anything
                 */
                this.destBaseChanged = false;
                // The cache setters raise these flags while the parsed values are stored. They are
                // cleared so ToURI returns the parsed URI until a later property change.
                this.destPropsChanged = false;
            }

            // Without a name the parser keeps its initial domain. That is expected to be the
            // unknown value, so the parser is then given the programmatic destType.
            int d = uriParser.Domain;

            /*
             * The destination type specified by the URI overrides programmaticaly
             * specified destination type.
             */
            if (d != ProviderConstants.PROVIDER_DESTINATION_TYPE_UNKNOWN)
            {
                // For example, a name whose URI domain is the topic type makes IsTopic true even
                // when the caller passed the queue type.
                this.destType = d;
            }
            else
            {
                // Keeps the parser's domain in step with destType so the rebuilt URI carries the
                // right scheme.
                uriParser.Domain = destType;
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "WmqDestination_ctor(boolean,int,String,ProviderConnection,XMSPropertyContext)");
        }

        /// <summary>
        /// MQ specific property: fail if the queue manager is quiescing.
        /// </summary>
        public int FailIfQuiesce
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "GetFailIfQuiesce()");
                // Starts at 0, so 0 is returned when the lookup throws, even though the cached
                // default is XMSC.WMQ_FIQ_YES.
                int val = 0;
                try
                {
                    // A failed lookup is swallowed and reported as 0, which is the validator's
                    // "no" value.
                    val = GetIntProperty("failIfQuiesce");
                }
                catch (XMSException e)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Exception(tc, e);
                        Tr.Debug(tc, "Exception thrown querying property. Assuming default", e);
                    }
                }
                if (tc.EntryEnabled) Tr.Exit(tc, "GetFailIfQuiesce()", val);
                return val;
            }
            set
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "SetFailIfQuiesce(int)", value);
                // failIfQuiesce is the canonical key that FindCacheProperty matches for
                // cachedFailIfQuiesce. The value is validated against 0 and 1 by the registered
                // validator, unless validation is off.
                SetIntProperty("failIfQuiesce", value);
            }
        }

        /// <summary>
        /// A plain flag with no validation and no server query. The only rule is that
        /// IsNPHighCheckDone returns the same field.
        /// </summary>
        public bool NPHighSupported
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "NPHighSupported.get()");
                // Copied to a local so the value returned is the one passed to the Tr calls.
                var value = this.supportsNPHigh;
                if (tc.DebugEnabled) Tr.Debug(tc, "GetNPHighSupported()", value);
                if (tc.EntryEnabled) Tr.Exit(tc, "NPHighSupported.get()");
                return value;
            }
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "NPHighSupported.set()");
                if (tc.DebugEnabled) Tr.Debug(tc, "SetNPHighSupported(boolean)", value);
                this.supportsNPHigh = value;
                if (tc.EntryEnabled) Tr.Exit(tc, "NPHighSupported.set()");
            }
        }

        /// <summary>
        /// Gets the name of the destination.
        /// </summary>
        public string Name
        {
            // The name field is never assigned in the code shown, so the name normally comes from
            // XMSC_DESTINATION_NAME. A lookup failure is traced and turns into null.
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "getName()");
                // A held name wins over the property table, and the property is read only when
                // this field is null.
                if (this.name != null)
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "getName()", this.name, 1);
                    return name;
                }

                try
                {
                    // Holds what the constructor took from the parser's DestinationName, or a
                    // later value written under that key.
                    String val = GetStringProperty("XMSC_DESTINATION_NAME");
                    if (tc.EntryEnabled) Tr.Exit(tc, "getName()", val, 2);
                    return val;
                }
                catch (XMSException e)
                {
                    if (tc.DebugEnabled) Tr.Exception(tc, e);
                }

                if (tc.EntryEnabled) Tr.Exit(tc, "getName()", null, 3);
                return null;
            }
        }

        /// <summary>
        /// Determines is this destination is a queue.
        /// </summary>
        public bool IsQueue
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "IsQueue.get()");
                // Compares destType only. A destination whose type is still unknown is neither a
                // queue nor a topic.
                var value = destType == ProviderConstants.PROVIDER_DESTINATION_TYPE_QUEUE;
                if (tc.DebugEnabled) Tr.Debug(tc, "getQueue()", value);
                if (tc.EntryEnabled) Tr.Exit(tc, "IsQueue.get()");
                return value;
            }
        }

        /// <summary>
        /// Determines if the destination is temporary.
        /// </summary>
        public bool IsTemporary
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "IsTemporary.get()");
                // The value fixed at construction. It also decides whether Delete may run and
                // whether IsDeleted can report true.
                if (tc.DebugEnabled) Tr.Debug(tc, "IsTemporary()", isTemporary);
                if (tc.EntryEnabled) Tr.Exit(tc, "IsTemporary.get()");
                return isTemporary;
            }
        }

        /// <summary>
        /// Determines if this destination is a topic.
        /// </summary>
        public bool IsTopic
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "IsTopic.get()");
                // Queue and topic are exclusive because destType holds one constant; the unknown
                // type gives false here and in IsQueue.
                var value = destType == ProviderConstants.PROVIDER_DESTINATION_TYPE_TOPIC;
                if (tc.DebugEnabled) Tr.Debug(tc, "IsTopic()", value);
                if (tc.EntryEnabled) Tr.Exit(tc, "IsTopic.get()");
                return value;
            }
        }

        /// <summary>
        /// Deletes a temporary destination.
        /// </summary>
        public virtual void Delete()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Delete()");
            try
            {
                // Permanent destinations cannot be deleted. The IllegalStateException is thrown
                // before the connection is touched, and hasBeenDeleted stays false.
                if (!isTemporary)
                {
                    Exception e = XMSErrUtils.NewException(typeof(IllegalStateException), "XMSCMQ0003", new Object[] { name }, null, this, tc, null);

                    if (tc.DebugEnabled) Tr.Exception(tc, e);

                    throw e;
                }

                // Without a connection no server call is made, yet the destination is still marked
                // deleted below.
                if (connection != null)
                {
                    // If this call throws, the exception passes through the finally and the line
                    // below does not run.
                    connection.DeleteTemporaryDestination(this);
                }

                // Set only after the connection call returns, so a failed server delete leaves the
                // destination not deleted.
                hasBeenDeleted = true;
            }
            finally
            {
                // Runs on both the throwing path and the normal path, so the exit call pairs with
                // the entry call above.
                if (tc.EntryEnabled) Tr.Exit(tc, "Delete()");
            }
        }

        /// <summary>
        /// Converts the destination name and parameters to URI format.
        /// </summary>
        /// <returns>The destination URI.</returns>
        public virtual String ToURI()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "toURI()");
            // Only the base part is copied when it changed. Otherwise the parser keeps the queue
            // manager and name from the last parse or rebuild.
            if (destBaseChanged)
            {
                // Only queues take the queue manager into the URI. For a topic the parser keeps
                // whatever queue manager it already has.
                if (IsQueue)
                {
                    // A cleared slot holds null, and null is turned into an empty string rather
                    // than passed to the parser.
                    String remoteQ = (cachedRemoteQueueManager.value == null) ? "" : cachedRemoteQueueManager.value.ToString();
                    uriParser.QmName = remoteQ;
                }
                // Example: after SetCachedValue with XMSC_DESTINATION_NAME and Q2 the parser gets
                // Q2. After ClearCachedValue of that key the slot value is null and the parser
                // gets the empty string.
                String destName = (cachedDestinationName.value == null) ? "" : cachedDestinationName.value.ToString();
                uriParser.DestinationName = destName;
                // Lowered only after both parser fields have been assigned.
                destBaseChanged = false;
            }

            if (destPropsChanged)
            {
                // Passes the same destProps table. Later changes to destProps are only picked up
                // once destPropsChanged is raised again.
                uriParser.Props = destProps;
                // Lowered after the assignment, so a later CheckForURIChange or extra key raises
                // it again and the next call reassigns the table.
                destPropsChanged = false;
            }

            // The parser's URI property supplies the text. This method never builds a string
            // itself, so with neither flag raised it returns what the parser last held.
            String uri = uriParser.URI;
            if (tc.EntryEnabled) Tr.Exit(tc, "toURI()", uri);
            return uri;
        }

        /// <summary>
        /// Determines if the non-persistent high check was done for this destination.
        /// </summary>
        /// <returns></returns>
        public bool IsNPHighCheckDone()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "IsNPHighCheckDone()");
            // Returns supportsNPHigh, the same field exposed by NPHighSupported, so both report
            // the same value.
            var value = this.supportsNPHigh;
            if (tc.DebugEnabled) Tr.Debug(tc, "IsNPHighCheckDone()", value);
            if (tc.EntryEnabled) Tr.Exit(tc, "IsNPHighCheckDone()");
            return value;
        }

        /// <summary>
        /// Determines if the temporary destination has been deleted.
        /// </summary>
        /// <returns>bool indicating if the temporary destination has been deleted.</returns>
        public bool IsDeleted()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "IsDeleted()");

            /*
             * The only destinations that can be deleted are temporary ones
             */
            if (isTemporary)
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "IsDeleted()", hasBeenDeleted, 1);
                return hasBeenDeleted;
            }

            // Reached only for permanent destinations, where Delete throws before it can set
            // hasBeenDeleted.
            if (tc.EntryEnabled) Tr.Exit(tc, "IsDeleted()", false, 2);
            return false;
        }

        /// <summary>
        /// Creates every slot in the "present" state, holding its default. GetCachedValueAll
        /// therefore reports all defaults until a slot is cleared. The default values are used
        /// exactly as written here and are also the values CheckForURIChange treats as "leave out
        /// of the URI".
        /// </summary>
        private void InitialiseDefaultCacheProperties()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "InitialiseDefaultCacheProperties()");

            // The name slot starts present with a null value. GetCachedValue returns null for it,
            // and GetCachedValueAll copies a null entry until a name is set.
            cachedDestinationName = new CacheProperty("XMSC_DESTINATION_NAME", null, true);
            // -2 is the value the priority validator maps from APP. SetCachedValue compares
            // against its string form "-2".
            cachedPriority = new CacheProperty("priority", -2, false);
            // Canonical name deliveryMode and URI name persistence. The URI keeps the short
            // lower-case names while the cache uses the canonical ones.
            cachedDeliveryMode = new CacheProperty("deliveryMode", "persistence", -2, false);
            // Canonical name timeToLive and URI name expiry. -2 is the same "as application" value
            // the expiry validator maps from APP.
            cachedTimeToLive = new CacheProperty("timeToLive", "expiry", -2, false);
            // 1208 is also the value the CCSID cross-property check requires when the connection
            // mode is WMQ_CM_BINDINGS, so the default passes that check.
            cachedCCSID = new CacheProperty("CCSID", 1208, false);
            // The null default means CheckForURIChange is called with a null defaultVal. Any
            // non-null description then differs from it and is stored in destProps.
            cachedDestDescription = new CacheProperty("destDescription", null, false);
            // The same XMSC.WMQ_ENCODING_NATIVE constant that the NATIVE admin word maps to in the
            // encoding validator.
            cachedEncoding = new CacheProperty("encoding", XMSC.WMQ_ENCODING_NATIVE, false);
            // The default uses the XMSC constant, while the validator's forward table maps YES to
            // the literal 1 and NO to 0.
            cachedFailIfQuiesce = new CacheProperty("failIfQuiesce", XMSC.WMQ_FIQ_YES, false);
            // 0 lies inside the 0 to 4 range that the message context validator accepts.
            cachedMessageContext = new CacheProperty("mdMessageContext", 0, false);
            // Booleans default to false. CheckForURIChange compares by text, and false.ToString()
            // is "False", the same string bool.FalseString gives for the NO admin word, so setting
            // "False" counts as the default and removes the key.
            cachedMdWriteEnabled = new CacheProperty("mdWriteEnabled", false, false);
            cachedMdReadEnabled = new CacheProperty("mdReadEnabled", false, false);
            // 2 is the UNSPECIFIED value in the message body validator's table.
            cachedMessageBodyStyle = new CacheProperty("messageBody", 2, false);
            // -1 is the value that AS_DEST, AS_Q_DEF and AS_TOPIC_DEF all map to in the put-async
            // and read-ahead validators.
            cachedPutAsyncAllowed = new CacheProperty("putAsyncAllowed", -1, false);
            cachedReadAheadAllowed = new CacheProperty("readAheadAllowed", -1, false);
            // 2 is DELIVER_ALL, the only close policy the cross-property check allows in
            // WMQ_CM_BINDINGS mode.
            cachedReadAheadClosePolicy = new CacheProperty("readAheadClosePolicy", 2, false);
            // 0 is the JMS value in the target client validator's table.
            cachedTargetClient = new CacheProperty("targetClient", 0, false);
            // 0 is the TOPIC_ONLY value in the wildcard format validator's table.
            cachedWildcardFormat = new CacheProperty("wildcardFormat", 0, false);
            // version has a slot but no registered validator, so ValidateProperty accepts any
            // value for it and the mapping methods return it unchanged.
            cachedVersion = new CacheProperty("version", 7, false);
            // Queue manager is a base property, so changing it marks the URI's destination part
            // for rebuild rather than its property list.
            cachedRemoteQueueManager = new CacheProperty("XMSC_WMQ_QUEUE_MANAGER", "", true);
            // Both broker subscriber queue defaults start with SYSTEM.JMS., the prefix their
            // validators require.
            cachedBrokerCCDurSubQ = new CacheProperty("brokerCCDurSubQueue", "SYSTEM.JMS.D.CC.SUBSCRIBER.QUEUE", false);
            cachedBrokerDurSubQ = new CacheProperty("XMSC_WMQ_BROKER_DUR_SUBQ", "SYSTEM.JMS.D.SUBSCRIBER.QUEUE", false);
            // The empty defaults pass the publish queue validators, which accept an empty name.
            cachedBrokerPubQ = new CacheProperty("XMSC_WMQ_BROKER_PUBQ", "", false);
            cachedBrokerPubQQMgr = new CacheProperty("XMSC_WMQ_BROKER_PUBQ_QMGR", "", false);
            // 0 is one of the two values the broker version validator accepts. Its cross check
            // then needs WMQ_CM_CLIENT or WMQ_CM_BINDINGS.
            cachedBrokerVersion = new CacheProperty("brokerVersion", 0, false);
            // -1 is in the multicast validator's accepted list. Its cross check fails any value
            // other than 0 unless the connection mode is 2.
            cachedMulticast = new CacheProperty("multicast", -1, false);
            if (tc.EntryEnabled) Tr.Exit(tc, "InitialiseDefaultCacheProperties()");
        }

        /// <summary>
        /// Determines if the URI dest has any wildcard match option.
        /// </summary>
        public virtual bool ContainsAnyWildcard()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ContainsAnyWildcard()");
            bool containsAnyWildcard = false;
            // Stays 0 when the lookup throws, so the parser is asked with version 0.
            int brokerVersion = 0;
            try
            {
                brokerVersion = GetIntProperty("brokerVersion");
            }
            catch (XMSException e)
            {
                if (tc.DebugEnabled) Tr.Exception(tc, e);
            }
            // The parser checks its own current destination name. That is the last parsed or
            // rebuilt one, so cache changes not yet pushed by ToURI are not seen here.
            containsAnyWildcard = uriParser.ContainsAnyWildcard(brokerVersion);
            if (tc.EntryEnabled) Tr.Exit(tc, "ContainsAnyWildcard()", containsAnyWildcard);
            return containsAnyWildcard;
        }

        /// <summary>
        /// Determines if the URI dest has any wildcard wildcard match option.
        /// </summary>
        public virtual bool ContainsWildcard()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ContainsWildcard()");
            bool containsWildcard = false;

            // Same parser state as ContainsAnyWildcard, but no broker version is consulted.
            containsWildcard = uriParser.ContainsWildcard();
            if (tc.EntryEnabled) Tr.Exit(tc, "ContainsWildcard()", containsWildcard);
            return containsWildcard;
        }

        /// <summary>
        /// Every cache method initialises the slots on first use. The slots cannot be built in the
        /// constructor because the base constructor may already call in before the fields below are
        /// assigned. This lazy setup is not synchronised.
        /// </summary>
        public override Object GetCachedValue(String key)
        {
            Object value = null;

            if (tc.EntryEnabled) Tr.Entry(tc, "GetCachedValue(Object)");

            // This guard opens every cache method. Removing it from any one of them lets
            // FindCacheProperty dereference a null slot field on first use.
            if (!cacheInitialised)
            {
                InitialiseDefaultCacheProperties();
                cacheInitialised = true;
            }

            // Unknown keys and cleared slots both return null. Callers cannot tell a cleared slot
            // from an absent one.
            CacheProperty cP = FindCacheProperty(key);

            // A slot that was found but cleared falls through, and null is returned.
            if (cP != null && cP.exists)
            {
                // The slot's value is returned as stored, with no conversion.
                value = cP.value;
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "GetCachedValue(Object)");

            return value;
        }

        /// <summary>
        /// Returns true only for keys that have a dedicated cache slot. Other keys are still
        /// recorded in destProps as strings, except the three connection and admin object type
        /// keys, so that they reach the URI.
        /// </summary>
        public override bool SetCachedValue(String key, Object value)
        {
            bool cachedProperty = false;

            if (tc.EntryEnabled) Tr.Entry(tc, "SetCachedValue(String, Object)");

            if (!cacheInitialised)
            {
                InitialiseDefaultCacheProperties();
                cacheInitialised = true;
            }

            // Key matching is exact, so an admin name such as PRI finds no slot and goes to
            // destProps as an extra key.
            CacheProperty cP = FindCacheProperty(key);

            if (cP != null)
            {
                // The raw value is stored without conversion. A string "4" and an int 4 therefore
                // stay distinct in the slot, though CheckForURIChange treats both by their text.
                cP.Value = value;
                // Base properties (name and queue manager) feed the URI's destination part. All
                // other slots feed its property list through CheckForURIChange, which is keyed by
                // the slot's URI name.
                if (cP.baseProperty)
                    destBaseChanged = true;
                else
                {
                    Object defaultVal = cP.defaultValue;
                    // The default goes in as a string so that a value such as the int -2 and the
                    // string "-2" both count as the default.
                    CheckForURIChange(cP.uriName, value, (defaultVal == null ? null : defaultVal.ToString()));
                    // Raised even when CheckForURIChange removed the key, so ToURI also reassigns
                    // the table after a value returns to its default.
                    destPropsChanged = true;
                }
                // True tells the caller the value now lives in a slot. False covers both destProps
                // entries and the three ignored keys.
                cachedProperty = true;
            }
            else if (!key.Equals("XMSC_CONNECTION_TYPE_NAME") && !key.Equals("XMSC_CONNECTION_TYPE") && !key.Equals("XMSC_ADMIN_OBJECT_TYPE"))
            {
                // destProps is shared with the URI-named slot entries. An extra key that equals a
                // slot's URI name, such as persistence or expiry, overwrites the entry
                // CheckForURIChange wrote, because only canonical names such as deliveryMode find
                // a slot.
                if (destProps == null) destProps = new Hashtable();
                // A null value is stored as a null entry rather than removed, so the key stays in
                // the table handed to the URI parser.
                destProps[key] = (value == null ? null : value.ToString());
                // Raised for every extra key, including ones that store null.
                destPropsChanged = true;
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "SetCachedValue(String, Object)");

            return cachedProperty;
        }

        /// <summary>
        /// Clears the slot to "not present" rather than back to its default. destPropsChanged is
        /// raised even for unknown keys, so the next ToURI reapplies destProps.
        /// </summary>
        public override void ClearCachedValue(String key)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, " ClearCachedValue(String)");

            if (!cacheInitialised)
            {
                InitialiseDefaultCacheProperties();
                cacheInitialised = true;
            }

            // An unknown key finds nothing, but destPropsChanged is still raised below.
            CacheProperty c = FindCacheProperty(key);

            if (c != null)
            {
                // Clear sets the value to null and marks the slot absent without restoring the
                // default. GetCachedValue for priority then returns null rather than -2.
                c.Clear();
                if (c.baseProperty)
                    destBaseChanged = true;
            }
            // Raised whether or not the key had a slot.
            destPropsChanged = true;

            if (tc.EntryEnabled) Tr.Exit(tc, " ClearCachedValue(String)");
        }

        /// <summary>
        /// Copies only slots still present, keyed by canonical name. Values in destProps that have
        /// no slot are not included.
        /// </summary>
        public override void GetCachedValueAll(Hashtable props)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetCachedValueAll(Hashtable)");

            if (!cacheInitialised)
            {
                InitialiseDefaultCacheProperties();
                cacheInitialised = true;
            }

            // Existing entries in props with the same key are overwritten. Absent slots leave any
            // entry already in props untouched.
            if (cachedDestinationName.exists) props[cachedDestinationName.name] = cachedDestinationName.value;
            if (cachedPriority.exists) props[cachedPriority.name] = cachedPriority.value;
            if (cachedDeliveryMode.exists) props[cachedDeliveryMode.name] = cachedDeliveryMode.value;
            if (cachedTimeToLive.exists) props[cachedTimeToLive.name] = cachedTimeToLive.value;
            if (cachedCCSID.exists) props[cachedCCSID.name] = cachedCCSID.value;
            if (cachedDestDescription.exists) props[cachedDestDescription.name] = cachedDestDescription.value;
            if (cachedEncoding.exists) props[cachedEncoding.name] = cachedEncoding.value;
            if (cachedFailIfQuiesce.exists) props[cachedFailIfQuiesce.name] = cachedFailIfQuiesce.value;
            if (cachedMessageContext.exists) props[cachedMessageContext.name] = cachedMessageContext.value;
            if (cachedMdWriteEnabled.exists) props[cachedMdWriteEnabled.name] = cachedMdWriteEnabled.value;
            if (cachedMdReadEnabled.exists) props[cachedMdReadEnabled.name] = cachedMdReadEnabled.value;
            if (cachedMessageBodyStyle.exists) props[cachedMessageBodyStyle.name] = cachedMessageBodyStyle.value;
            if (cachedPutAsyncAllowed.exists) props[cachedPutAsyncAllowed.name] = cachedPutAsyncAllowed.value;
            if (cachedReadAheadAllowed.exists) props[cachedReadAheadAllowed.name] = cachedReadAheadAllowed.value;
            if (cachedReadAheadClosePolicy.exists) props[cachedReadAheadClosePolicy.name] = cachedReadAheadClosePolicy.value;
            if (cachedTargetClient.exists) props[cachedTargetClient.name] = cachedTargetClient.value;
            if (cachedWildcardFormat.exists) props[cachedWildcardFormat.name] = cachedWildcardFormat.value;
            // version is copied like the others, although it has no validator.
            if (cachedVersion.exists) props[cachedVersion.name] = cachedVersion.value;
            if (cachedRemoteQueueManager.exists) props[cachedRemoteQueueManager.name] = cachedRemoteQueueManager.value;
            if (cachedBrokerCCDurSubQ.exists) props[cachedBrokerCCDurSubQ.name] = cachedBrokerCCDurSubQ.value;
            if (cachedBrokerDurSubQ.exists) props[cachedBrokerDurSubQ.name] = cachedBrokerDurSubQ.value;
            if (cachedBrokerPubQ.exists) props[cachedBrokerPubQ.name] = cachedBrokerPubQ.value;
            if (cachedBrokerPubQQMgr.exists) props[cachedBrokerPubQQMgr.name] = cachedBrokerPubQQMgr.value;
            if (cachedBrokerVersion.exists) props[cachedBrokerVersion.name] = cachedBrokerVersion.value;
            // Keys in destProps are not copied, so values stored only as extra keys are missing
            // from props.
            if (cachedMulticast.exists) props[cachedMulticast.name] = cachedMulticast.value;

            if (tc.EntryEnabled) Tr.Exit(tc, "GetCachedValueAll(Hashtable)");
        }

        /// <summary>
        /// After this, every slot reads as absent, including the defaults, until it is set again.
        /// </summary>
        public override void ClearCachedValueAll()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ClearCachedValueAll()");

            if (!cacheInitialised)
            {
                InitialiseDefaultCacheProperties();
                cacheInitialised = true;
            }

            // Neither dirty flag is raised and destProps is kept, so the next ToURI returns the
            // same text as before.
            cachedDestinationName.Clear();
            cachedDeliveryMode.Clear();
            cachedEncoding.Clear();
            cachedCCSID.Clear();
            cachedTargetClient.Clear();
            cachedPriority.Clear();
            cachedDestDescription.Clear();
            cachedFailIfQuiesce.Clear();
            cachedPutAsyncAllowed.Clear();
            cachedReadAheadAllowed.Clear();
            cachedReadAheadClosePolicy.Clear();
            cachedWildcardFormat.Clear();
            cachedTimeToLive.Clear();
            cachedMessageContext.Clear();
            cachedMdWriteEnabled.Clear();
            cachedMdReadEnabled.Clear();
            cachedMessageBodyStyle.Clear();
            cachedRemoteQueueManager.Clear();
            cachedBrokerCCDurSubQ.Clear();
            cachedBrokerDurSubQ.Clear();
            cachedBrokerPubQ.Clear();
            cachedBrokerPubQQMgr.Clear();
            cachedBrokerVersion.Clear();
            cachedMulticast.Clear();
            cachedVersion.Clear();

            if (tc.EntryEnabled) Tr.Exit(tc, "ClearCachedValueAll()");
        }

        public override bool ContainsCachedValue(String key)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ContainsCachedValue(String)");

            if (!cacheInitialised)
            {
                InitialiseDefaultCacheProperties();
                cacheInitialised = true;
            }

            // Stays false for unknown keys and for keys held only in destProps.
            bool result = false;
            CacheProperty cP = FindCacheProperty(key);

            if (cP != null)
            {
                // A slot that was set to null still counts, because Value marks it present.
                if (cP.exists) result = true;
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "ContainsCachedValue(String)");

            return result;
        }

        /// <summary>
        /// Matches keys exactly and case-sensitively against canonical names. Admin or short names
        /// such as PRI find no slot, so they must be mapped to canonical form first. Requires the
        /// cache to be initialised, or the first comparison dereferences a null field.
        /// </summary>
        private CacheProperty FindCacheProperty(String key)
        {
            CacheProperty cP = null;
            if (tc.EntryEnabled) Tr.Entry(tc, "FindCacheProperty(String)");

            // key.Equals throws NullReferenceException when key is null. The chain stops at the
            // first canonical name that matches.
            if (key.Equals(cachedDestinationName.name))
            {
                cP = cachedDestinationName;
            }
            else if (key.Equals(cachedPriority.name))
            {
                cP = cachedPriority;
            }
            else if (key.Equals(cachedDeliveryMode.name))
            {
                cP = cachedDeliveryMode;
            }
            else if (key.Equals(cachedTimeToLive.name))
            {
                cP = cachedTimeToLive;
            }
            else if (key.Equals(cachedTargetClient.name))
            {
                cP = cachedTargetClient;
            }
            else if (key.Equals(cachedEncoding.name))
            {
                cP = cachedEncoding;
            }
            else if (key.Equals(cachedCCSID.name))
            {
                cP = cachedCCSID;
            }
            else if (key.Equals(cachedDestDescription.name))
            {
                cP = cachedDestDescription;
            }
            else if (key.Equals(cachedFailIfQuiesce.name))
            {
                cP = cachedFailIfQuiesce;
            }
            else if (key.Equals(cachedPutAsyncAllowed.name))
            {
                cP = cachedPutAsyncAllowed;
            }
            else if (key.Equals(cachedReadAheadAllowed.name))
            {
                cP = cachedReadAheadAllowed;
            }
            else if (key.Equals(cachedReadAheadClosePolicy.name))
            {
                cP = cachedReadAheadClosePolicy;
            }
            else if (key.Equals(cachedWildcardFormat.name))
            {
                cP = cachedWildcardFormat;
            }
            else if (key.Equals(cachedMessageContext.name))
            {
                cP = cachedMessageContext;
            }
            else if (key.Equals(cachedMdWriteEnabled.name))
            {
                cP = cachedMdWriteEnabled;
            }
            else if (key.Equals(cachedMdReadEnabled.name))
            {
                cP = cachedMdReadEnabled;
            }
            else if (key.Equals(cachedMessageBodyStyle.name))
            {
                cP = cachedMessageBodyStyle;
            }
            else if (key.Equals(cachedRemoteQueueManager.name))
            {
                // XMSC_WMQ_QUEUE_MANAGER matches here. The queue manager the constructor writes
                // becomes the base slot that ToURI copies back into the parser for queues.
                cP = cachedRemoteQueueManager;
            }
            else if (key.Equals(cachedBrokerCCDurSubQ.name))
            {
                cP = cachedBrokerCCDurSubQ;
            }
            else if (key.Equals(cachedBrokerDurSubQ.name))
            {
                cP = cachedBrokerDurSubQ;
            }
            else if (key.Equals(cachedBrokerPubQ.name))
            {
                cP = cachedBrokerPubQ;
            }
            else if (key.Equals(cachedBrokerPubQQMgr.name))
            {
                cP = cachedBrokerPubQQMgr;
            }
            else if (key.Equals(cachedBrokerVersion.name))
            {
                cP = cachedBrokerVersion;
            }
            else if (key.Equals(cachedMulticast.name))
            {
                cP = cachedMulticast;
            }
            else if (key.Equals(cachedVersion.name))
            {
                // Every canonical name in the chain is distinct, so the order of the tests does
                // not change the result.
                cP = cachedVersion;
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "FindCacheProperty(String)");
            return cP;
        }

        /// <summary>
        /// Keeps destProps holding only non-default values, so the rebuilt URI lists just what
        /// differs from the defaults. The check compares by reference first, then by string form.
        /// Example: priority defaults to -2. Setting 4 stores destProps["priority"] = 4, and
        /// setting -2 or "-2" later removes the key again.
        /// </summary>
        private void CheckForURIChange(String propName, Object val, String defaultVal)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CheckForURIChange(String,Object,String)", propName, val, defaultVal);

            // Created here as well, because the first non-base slot change may come before any
            // extra key has created the table.
            if (destProps == null) destProps = new Hashtable();
            // A null val always ends up stored, even when the default is also null, because the
            // reference test fails only for the very same object.
            if (val != (Object)defaultVal)
            {
                // Example: setting deliveryMode to 1 stores 1 under persistence, the slot's URI
                // name, since SetCachedValue passes cP.uriName; setting "-2" later removes the
                // key.
                if (val == null || !val.ToString().Equals(defaultVal))
                {
                    // The original object is stored, not its string form, unlike extra keys, which
                    // SetCachedValue converts with ToString.
                    destProps[propName] = val;
                    if (tc.EntryEnabled) Tr.Exit(tc, "CheckForURIChange(String,Object,String)");
                    return;
                }
            }

            // Reached when the value matches the default. Removing a key that is absent does
            // nothing, so repeating this is harmless.
            destProps.Remove(propName);

            if (tc.EntryEnabled) Tr.Exit(tc, "CheckForURIChange(String,Object,String)");
        }

        /// <summary>
        /// Maps a canonical value to the domain of the validator registered for the key.
        /// </summary>
        /// <param name="keyIn"></param>
        /// <param name="valueIn"></param>
        /// <returns></returns>
        public override Object MapFromCanonical(String keyIn, Object valueIn)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "MapFromCanonical(String,Object)", keyIn, valueIn);

            // The static constructor fills the table, so this test fails only for an empty table,
            // and the value then comes back unchanged.
            if (propertyValidators.Count > 0)
            {
                WmqStandardValidators.WmqPropertyValidator wPV = (WmqStandardValidators.WmqPropertyValidator)propertyValidators[keyIn];
                if (wPV != null)
                {
                    // Only the value of the returned pair is used, and its name is dropped.
                    WmqPropertyValidatorDataType pair = wPV.FromCanonical(keyIn, valueIn);
                    Object val = pair.Value;
                    if (tc.EntryEnabled) Tr.Exit(tc, "MapFromCanonical(String,Object)", val, 1);
                    return val;
                }
                else
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "MapFromCanonical(String,Object)", valueIn, 2);
                    // Unregistered keys pass straight through, so values of extra URI options are
                    // not translated.
                    return valueIn;
                }
            }
            else
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "MapFromCanonical(String,Object)", valueIn, 3);
                return valueIn;
            }
        }

        /// <summary>
        /// Returns the canonical name of the given key.
        /// </summary>
        /// <param name="keyIn"></param>
        public override String GetCanonicalKey(string keyIn)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetCanonicalKey(String)", keyIn);

            if (propertyValidators.Count > 0)
            {
                WmqStandardValidators.WmqPropertyValidator wPV = (WmqStandardValidators.WmqPropertyValidator)propertyValidators[keyIn];
                if (wPV != null)
                {
                    // Example: PRI finds the short admin priority validator, whose canonical name
                    // is priority. Likewise persistence gives deliveryMode and EXP gives
                    // timeToLive.
                    String val = wPV.GetDomainName(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
                    if (tc.EntryEnabled) Tr.Exit(tc, "GetCanonicalKey(String)", val, 1);
                    return val;
                }
                else
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "GetCanonicalKey(String)", keyIn, 2);
                    // Unregistered keys come back unchanged, so they are treated as already
                    // canonical.
                    return keyIn;
                }
            }
            else
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "GetCanonicalKey(String)", keyIn, 3);
                return keyIn;
            }
        }

        /// <summary>
        /// Maps a key and value to their canonical forms, returned as a two element list.
        /// </summary>
        public override ArrayList MapToCanonical(String keyIn, Object valueIn)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "MapToCanonical(String,Object)", keyIn, valueIn);

            // Capacity 10 is only a starting size. Each path adds exactly two items, key then
            // value.
            ArrayList pair = ArrayList.Synchronized(new ArrayList(10));

            if (propertyValidators.Count > 0)
            {
                WmqStandardValidators.WmqPropertyValidator wPV = (WmqStandardValidators.WmqPropertyValidator)propertyValidators[keyIn];
                if (wPV != null)
                {
                    WmqPropertyValidatorDataType KeyandValue = wPV.ToCanonical(keyIn, valueIn);

                    // Index 0 holds the key and index 1 the value.
                    pair.Add(KeyandValue.Name);
                    pair.Add(KeyandValue.Value);

                    if (tc.EntryEnabled) Tr.Exit(tc, "MapToCanonical(String,Object)", pair, 1);
                    return pair;
                }
                else
                {
                    // Unregistered keys and their values are returned unchanged in the same
                    // two-slot shape.
                    pair.Add(keyIn);
                    pair.Add(valueIn);

                    if (tc.EntryEnabled) Tr.Exit(tc, "MapToCanonical(String,Object)", pair, 2);
                    return pair;
                }
            }
            else
            {
                pair.Add(keyIn);
                pair.Add(valueIn);
                if (tc.EntryEnabled) Tr.Exit(tc, "MapToCanonical(String,Object)", pair, 3);
                return pair;
            }
        }

        /// <summary>
        /// Validates a property value with the validator registered for its name.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public override bool ValidateProperty(String name, Object value)
        {
            // With validation off, or for a name with no validator, everything is accepted.
            // Validators may also throw XMSException for values outside range instead of returning
            // false.
            if (tc.EntryEnabled) Tr.Entry(tc, "ValidateProperty(String,Object)", name, value);

            if (this.validationEnabled && propertyValidators.Count > 0)
            {
                // Looked up by the name as given. An admin or short admin name uses that domain's
                // validator and its admin-word handling.
                Object validator = propertyValidators[name];
                if (validator != null)
                {
                    // xmsPropertyContext comes from the base class and is passed as parent. The
                    // destination name validator checks less when that object is an IDestination.
                    bool result = ((WmqStandardValidators.WmqPropertyValidator)validator).Validate(value, xmsPropertyContext);
                    if (tc.EntryEnabled) Tr.Exit(tc, "ValidateProperty(String,Object)", result, 1);
                    return result;
                }
                else
                {
                    Tr.Debug(tc, "Unable to find validator for property " + name + " - skipping validation");
                    if (tc.EntryEnabled) Tr.Exit(tc, "ValidateProperty(String,Object)", true, 2);
                    return true;
                }
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "ValidateProperty(String,Object)", true, 3);
            return true;
        }

        /// <summary>
        /// Runs the cross-property checks of all registered validators. Returns null when all pass,
        /// otherwise a comma separated list of the failing property keys.
        /// </summary>
        public override String CrossPropertyValidate()
        {
            // Every validator runs, including the admin and short-name aliases registered for the
            // same property, so one failure can list several keys. A validator that throws counts
            // as passing, because v keeps its initial true. Example: failures on "CCSID" and
            // "RAALD" build "CCSID, RAALD, ", and the trailing ", " is cut off to give "CCSID,
            // RAALD". Hashtable order makes the key order unspecified.
            if (tc.EntryEnabled) Tr.Entry(tc, "CrossPropertyValidate()");

            bool valid = true;
            // Collects failing keys, each followed by ", ", for the trimmed result below.
            String invalidVals = "";

            if (propertyValidators.Count > 0)
            {
                // Iteration follows the Hashtable's internal order, which is why the failing keys
                // come back in no fixed sequence.
                foreach (Object key in propertyValidators.Keys)
                {
                    Object validator = propertyValidators[key];
                    if (validator != null)
                    {
                        bool v = true;
                        try
                        {
                            // Each validator reads its values from this.xmsPropertyContext by
                            // canonical name, so the admin and short admin aliases of one property
                            // repeat the same check.
                            v = ((WmqStandardValidators.WmqPropertyValidator)validator).CrossPropertyValidate(this.xmsPropertyContext);
                        }
                        catch (XMSException e)
                        {
                            if (tc.DebugEnabled) Tr.Exception(tc, e);
                            if (tc.AuditEnabled) Tr.Warning(tc, "CrossPropertyValidate()", e);
                        }
                        if (!v)
                        {
                            valid = false;
                            // The table key is appended, which may be an admin or short alias
                            // rather than the canonical name.
                            invalidVals = invalidVals + key.ToString() + ", ";
                        }
                    }
                }
            }
            if (valid)
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "CrossPropertyValidate()", null, 1);
                return null;
            }
            else
            {
                // Safe because any failure appends at least ", ", so the length is at least 2.
                String val = invalidVals.Substring(0, (invalidVals.Length - 2));
                if (tc.EntryEnabled) Tr.Exit(tc, "CrossPropertyValidate()", val, 2);
                return val;
            }
        }

        /// <summary>
        /// Compares by the supplied connection's Equals, so a null conn throws here rather than
        /// returning false. A destination built without a connection is scoped by no connection at
        /// all.
        /// </summary>
        public virtual bool IsScopedBy(WmqCommonConnection conn)
        {
            bool retVal;
            if (tc.EntryEnabled) Tr.Entry(tc, "IsScopedBy(WMQCommonConnection)", conn);
            // conn's own Equals decides, so an override in the connection class defines what
            // counts as the same connection.
            retVal = conn.Equals(connection);
            if (tc.EntryEnabled) Tr.Exit(tc, "IsScopedBy(WMQCommonConnection)", retVal);
            return retVal;
        }

        /// <summary>
        /// Determines if this WmqDestination object is equal to the supplied Object
        /// </summary>
        public override bool Equals(Object o)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Equals(Object)");

            bool result = false;

            try
            {
                if (o == null || !(o is WmqDestination))
                {
                    return false;
                }
                WmqDestination other = (WmqDestination)o;

                // Type and the temporary flag must match before names or properties are compared,
                // so a queue and a topic with equal properties are never equal.
                if ((this.destType != other.destType) || (this.isTemporary != other.isTemporary))
                {
                    return false;
                }

                // Together with the next test this treats two null names as equal and then falls
                // through to the base property comparison.
                if ((this.name == null && other.name != null) || (this.name != null && other.name == null))
                {
                    return false;
                }

                if (this.name != null && (!this.name.Equals(other.name)))
                {
                    return false;
                }

                // now compare properties
                result = base.Equals(o);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "Equals(Object)");
            }
            return result;
        }

        /// <summary>
        /// Determines if the specified connection has access to this destination.
        /// </summary>
        /// <param name="connection"></param>
        public virtual void CheckAccess(WmqCommonConnection connection)
        {
            // Only the Tr calls run. Nothing is thrown, so every connection is accepted.
            if (tc.EntryEnabled) Tr.Entry(tc, "CheckAccess(WmqCommonConnection)");
            if (tc.EntryEnabled) Tr.Exit(tc, "CheckAccess(WmqCommonConnection)");
        }

        /// <summary>
        /// Returns the hash code of the base property context, consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            // Delegates to the base context, which Equals also uses after its own field checks.
            return base.GetHashCode();
        }
        #region Nested class WmqAdminObjectPropertyValidator
        /// <summary>
        /// Validates XMSC_ADMIN_OBJECT_TYPE with the trivial base rules; only the canonical domain
        /// name is set.
        /// </summary>
        [Serializable]
        internal class WmqAdminObjectPropertyValidator : WmqStandardValidators.WmqTrivialPropertyValidator
        {
            /// <summary>
            /// The trivial base validator registers only the canonical name. ToCanonical adds no
            /// mapping of its own.
            /// </summary>
            public WmqAdminObjectPropertyValidator(int domain)
                : base(domain)
            {
                // The canonical name is set after the base constructor, so it overrides any name
                // the base class set for that domain.
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "XMSC_ADMIN_OBJECT_TYPE";
            }

            /// <summary>
            /// Adds nothing to the base mapping and only calls it.
            /// </summary>
            public override WmqPropertyValidatorDataType ToCanonical(string keyIn, object valueIn)
            {
                return base.ToCanonical(keyIn, valueIn);
            }
        }
        #endregion
        #region Nested class WmqCCSIDPropertyValidator
        /// <summary>
        /// CCSID is numeric in every domain. There is no admin word table, so admin strings must be
        /// digits.
        /// </summary>
        [Serializable]
        internal class WmqCCSIDPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Admin and canonical names are both CCSID, and CCS is the short admin form.
            /// </summary>
            public WmqCCSIDPropertyValidator(int domain)
                : base(domain)
            {
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "CCSID";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "CCS";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "CCSID";
            }

            /// <summary>
            /// Strings must parse as an integer. A non-numeric string returns false, while a
            /// negative number throws XMSException. Any type other than Int32, Int64 or string
            /// returns false. A large Int64 fails in Convert.ToInt32 with an OverflowException.
            /// </summary>
            public override Boolean Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled) Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", value, parent);

                int v;
                // Only strings are parsed. Int32 and Int64 go straight to the range check, and any
                // other type ends at the final false.
                if (value is String)
                {
                    try
                    {
                        // Int32.Parse accepts surrounding blanks and a sign, so " 1208 " parses.
                        // Digits beyond the int range throw OverflowException, which this catch
                        // does not handle.
                        value = Int32.Parse((String)value);
                    }
                    catch (FormatException e)
                    {
                        if (WmqDestination.tc.DebugEnabled) Tr.Exception(WmqDestination.tc, e);
                        if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 1);
                        return false;
                    }
                }

                if (value is Int32 || value is Int64)
                {
                    // Convert.ToInt32 is checked, so an Int64 outside the int range throws
                    // OverflowException rather than being truncated.
                    if (value is Int64)
                        v = Convert.ToInt32(value);
                    else
                        v = (int)value;
                    try
                    {
                        // Zero passes. Only negative values throw.
                        if (v < 0)
                        {
                            // The two entries name the property and the rejected value for message
                            // XMSCMQ0004.
                            Hashtable map = new Hashtable();
                            map["XMSC_INSERT_PROPERTY"] = "CCSID";
                            map["XMSC_INSERT_VALUE"] = Convert.ToString(v);
                            XMSException e = (XMSException)NLSHelper.CreateException("XMSCMQ0004", map);
                            if (WmqDestination.tc.DebugEnabled) Tr.Exception(WmqDestination.tc, e);
                            if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 2);
                            throw e;
                        }
                        if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 3);
                        return true;
                    }
                    catch (XMSException e)
                    {
                        // Catches the exception built just above and rethrows it. throw e starts
                        // the stack trace again at this line.
                        if (WmqDestination.tc.DebugEnabled) Tr.Exception(WmqDestination.tc, e);
                        if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 4);
                        throw e;
                    }
                }
                if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 5);
                return false;
            } // validate

            /// <summary>
            /// Fails when CCSID is not 1208 while XMSC_WMQ_CONNECTION_MODE is 0. Any CCSID passes
            /// in other modes.
            /// </summary>
            public override Boolean CrossPropertyValidate(Object parent)
            {
                if (WmqDestination.tc.EntryEnabled) Tr.Entry(WmqDestination.tc, "CrossPropertyValidate(Object)", parent);
                // Reads the canonical CCSID key from the parent, so the validator registered under
                // CCS makes the identical check. Any value other than 1208 fails in
                // WMQ_CM_BINDINGS mode.
                if (((XmsPropertyContext)parent).GetIntProperty("CCSID") != 1208
                    && ((XmsPropertyContext)parent).GetIntProperty("XMSC_WMQ_CONNECTION_MODE") == XMSC.WMQ_CM_BINDINGS)
                {
                    if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "CrossPropertyValidate(Object)", false, 1);
                    return false;
                }
                if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "CrossPropertyValidate(Object)", true, 2);
                return true;
            }

            public override WmqPropertyValidatorDataType ToCanonical(string keyIn, object valueIn)
            {
                return (base.ToCanonical(keyIn, valueIn));
            }// ToCanonical
        }// WmqCCSIDPropertyValidator
        #endregion
        #region Nested class WmqConnectionTypeNamePropertyValidator
        /// <summary>
        /// String base validation for XMSC_CONNECTION_TYPE_NAME. This key is never stored in a slot
        /// or in destProps.
        /// </summary>
        [Serializable]
        internal class WmqConnectionTypeNamePropertyValidator : WmqStandardValidators.WmqStringPropertyValidator
        {
            public WmqConnectionTypeNamePropertyValidator(int domain)
                : base(domain)
            {
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "XMSC_CONNECTION_TYPE_NAME";
            }

            public override WmqPropertyValidatorDataType ToCanonical(string keyIn, object valueIn)
            {
                return (base.ToCanonical(keyIn, valueIn));
            }// ToCanonical
        }// WmqConnectionTypeNamePropertyValidator
        #endregion
        #region Nested class WmqConnectionTypePropertyValidator
        /// <summary>
        /// Integer base validation for XMSC_CONNECTION_TYPE, another key SetCachedValue ignores.
        /// </summary>
        [Serializable]
        internal class WmqConnectionTypePropertyValidator : WmqStandardValidators.WmqIntPropertyValidator
        {
            public WmqConnectionTypePropertyValidator(int domain)
                : base(domain)
            {
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "XMSC_CONNECTION_TYPE";
            }
        }
        #endregion
        #region Nested class WmqDestDescriptionPropertyValidator
        /// <summary>
        /// String base validation for the description. There are no admin words, so its value text
        /// is used as given.
        /// </summary>
        [Serializable]
        internal class WmqDestDescriptionPropertyValidator : WmqStandardValidators.WmqStringPropertyValidator
        {
            public WmqDestDescriptionPropertyValidator(int domain)
                : base(domain)
            {
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "DESCRIPTION";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "DESC";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "destDescription";
            }
        }//WmqDestDescriptionPropertyValidator
        #endregion
        #region Nested class WmqQueueManagerNamePropertyValidator
        /// <summary>
        /// Validates only the canonical XMSC_WMQ_QUEUE_MANAGER key.
        /// </summary>
        [Serializable]
        internal class WmqQueueManagerNamePropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Compiled once and shared by every instance of this validator. It has no length
            /// bound, so the 48-character limit is checked separately.
            /// </summary>
            private static Regex qmgrRegEx = new Regex("^[A-Za-z0-9/._%]*$");

            /// <summary>
            /// Only the canonical name is set, which matches the single key registered in the
            /// static constructor.
            /// </summary>
            public WmqQueueManagerNamePropertyValidator(int domain)
                : base(domain)
            {
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "XMSC_WMQ_QUEUE_MANAGER";
            }
            /// <summary>
            /// A string passes only if it is at most 48 characters and uses letters, digits, '/',
            /// '.', '_' or '%'. The empty string passes, and non-strings are rejected.
            /// </summary>
            public override Boolean Validate(Object value, Object parent)
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Validate(Object,Object)", value, parent);
                // null is not a String for the is test, so it reaches the final false.
                if (value is String)
                {
                    String val = (String)value;
                    // Example: a 49-character name fails here before the pattern is tried, while
                    // exactly 48 characters goes on to the pattern test.
                    if (val == null || val.Length > 48)
                    {
                        if (tc.EntryEnabled) Tr.Exit(tc, "validate(Object,Object)", false, 1);
                        return false;
                    }

                    // The pattern rejects spaces, so " QM1" fails. The constructor trims URI queue
                    // manager names before storing them.
                    if (!qmgrRegEx.IsMatch(val))
                    {
                        if (tc.EntryEnabled) Tr.Exit(tc, "Validate(Object,Object)", false, 2);
                        return false;
                    }

                    if (tc.EntryEnabled) Tr.Exit(tc, "Validate(Object,Object)", true, 3);
                    return true;
                }

                if (tc.EntryEnabled) Tr.Exit(tc, "Validate(Object,Object)", false, 4);
                // reject anything that is not strictly a name
                return false;
            }// validate  
        }//WmqQueueManagerNamePropertyValidator
        #endregion
        #region Nested class WmqDestinationNamePropertyValidator
        [Serializable]
        internal class WmqDestinationNamePropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            public WmqDestinationNamePropertyValidator(int domain)
                : base(domain)
            {
                // Short admin is NAME, although the static constructor registers only the
                // canonical and DESTNAME keys.
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "DESTNAME";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "NAME";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "XMSC_DESTINATION_NAME";
            }

            public override Boolean Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled) Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", value, parent);

                if (value is String)
                {
                    // With an IDestination parent only the type is checked. ValidateProperty
                    // passes xmsPropertyContext, so whether this branch runs depends on that
                    // object's type.
                    if (parent is IDestination)
                    {
                        String v = (String)value;
                        // in this case, checks have been done by XMS,
                        // so we only need to check reflection type checks.

                        if (v == null)
                        {
                            if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 2);
                            return false;
                        }
                        if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 3);
                        return true;
                    }
                    // else administration, check property specific validation.

                    String val = (String)value;
                    if (Regex.IsMatch(((String)value).ToLower(), "^queue://.+") || Regex.IsMatch(((String)value).ToLower(), "^topic://.+"))
                    { // may contain queue://. or topic//.
                        if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 4);
                        return true; // let the uri parser do some other validation
                    }
                    // A plain name is checked for characters before length. The empty string
                    // passes both tests.
                    if (!Regex.IsMatch((String)value, "^[A-Za-z0-9/._%]*$"))
                    {
                        if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 5);
                        return false;
                    }
                    if (val == null || val.Length > 48)
                    {
                        if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 6);
                        return false;
                    }
                    if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 7);
                    return true;
                }
                if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 8);
                // reject anything that is not strictly a name
                return false;
            } // validate
        }// WmqDestinationNamePropertyValidator
        #endregion
        #region Nested class WmqEncodingPropertyValidator
        /// <summary>
        /// Encoding accepts admin words in the admin domains and a flag combination as a number
        /// elsewhere.
        /// </summary>
        [Serializable]
        internal class WmqEncodingPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            public WmqEncodingPropertyValidator(int domain)
                : base(domain)
            {
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "ENCODING";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "ENC";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "encoding";

                // "NATIVE" maps to a combined value, while N, R and 3 each map to a single flag
                // constant.
                Hashtable forward = new Hashtable();
                // Keys are the admin words, and values are XMSC encoding constants.
                forward["NATIVE"] = XMSC.WMQ_ENCODING_NATIVE;
                forward["N"] = XMSC.WMQ_ENCODING_INTEGER_NORMAL;
                forward["R"] = XMSC.WMQ_ENCODING_INTEGER_REVERSED;
                forward["3"] = XMSC.WMQ_ENCODING_FLOAT_S390;
                // Both admin domains share one forward table object, so ReverseValueMappings and
                // the lookups below see the same entries.
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = forward;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = forward;
                // now the reverse mappings
                ReverseValueMappings();
            }

            public override Boolean Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled) Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", value, parent);

                int v;

                if (value is String)
                {
                    // Admin spellings are looked up in the table reversed by ReverseValueMappings,
                    // which both admin domains share. An unknown spelling returns false rather
                    // than throwing.
                    if (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN
                        || mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
                    {
                        Hashtable reverse = (Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];
                        if (reverse.ContainsKey((String)value))
                        {
                            value = reverse[(String)value];
                        }
                        else
                        {
                            if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 1);
                            return false;
                        }
                    }
                    else
                    {
                        // Canonical and URI domains need a decimal integer. Hexadecimal text such
                        // as 0x10 fails with FormatException and returns false.
                        try
                        {
                            value = Int32.Parse((String)value);
                        }
                        catch (FormatException e)
                        {
                            if (WmqDestination.tc.DebugEnabled) Tr.Exception(WmqDestination.tc, e);
                            if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 2);
                            return false;
                        }
                    }
                }
                // Valid when no bit outside the six combined encoding flags is set. A value with a
                // stray bit throws, and the message shows it in hexadecimal.
                if (value is Int32 || value is Int64)
                {
                    // An Int64 is truncated to 32 bits, so its high bits are not checked.
                    if (value is Int64)
                        v = (int)(Int64)value;
                    else
                        v = (int)value;
                    // Every combination of the six flags passes, including 0, since v & ~mask is
                    // then 0.
                    int mask = XMSC.WMQ_ENCODING_INTEGER_NORMAL | XMSC.WMQ_ENCODING_INTEGER_REVERSED | XMSC.WMQ_ENCODING_DECIMAL_NORMAL | XMSC.WMQ_ENCODING_DECIMAL_REVERSED | XMSC.WMQ_ENCODING_FLOAT_IEEE_NORMAL | XMSC.WMQ_ENCODING_FLOAT_IEEE_REVERSED;
                    if ((v & ~mask) != 0)
                    {
                        Hashtable map = new Hashtable();
                        map["XMSC_INSERT_PROPERTY"] = "encoding";
                        // Base 16 gives the value without a 0x prefix.
                        map["XMSC_INSERT_VALUE"] = Convert.ToString(v, 16);
                        XMSException e = (XMSException)NLSHelper.CreateException("XMSCMQ0004", map);
                        if (WmqDestination.tc.DebugEnabled) Tr.Exception(WmqDestination.tc, e);
                        if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 3);
                        throw e;
                    }
                    else
                    {
                        if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 4);
                        return true;
                    }
                }
                if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 5);
                return false;
            }//validate
        }// WmqEncodingPropertyValidator
        #endregion
        #region Nested class WmqFailIfQuiescePropertyValidator
        /// <summary>
        /// Fail-if-quiesce accepts YES or NO in the admin domains and 0 or 1 as numbers.
        /// </summary>
        [Serializable]
        internal class WmqFailIfQuiescePropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            public WmqFailIfQuiescePropertyValidator(int domain)
                : base(domain)
            {
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "FAILIFQUIESCE";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "FIQ";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "failIfQuiesce";

                // Both admin domains share this table object.
                Hashtable forward = new Hashtable();
                // The admin forms YES and NO map to 1 and 0, and only those two integers pass
                // Validate. Any other integer throws.
                forward["YES"] = 1;
                forward["NO"] = 0;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = forward;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = forward;

                ReverseValueMappings();
            }

            public override Boolean Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled) Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", value, parent);

                int v;

                if (value is String)
                {
                    if (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN
                        || mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
                    {
                        Hashtable reverse = (Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];
                        // An admin string is replaced by its number only if the shared admin table
                        // holds it as a key. Hashtable string keys compare case-sensitively, and
                        // no digit string is parsed in this branch.
                        if (reverse.ContainsKey((String)value))
                        {
                            // The cast unboxes, so the value stored for that key must be a boxed
                            // int or the cast throws InvalidCastException.
                            value = (int)reverse[(String)value];
                        }
                        else
                        {
                            if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 1);
                            return false;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Canonical and URI strings must already be 0 or 1 in digits.
                            value = Int32.Parse((String)value);
                        }
                        catch (FormatException e)
                        {
                            if (WmqDestination.tc.DebugEnabled) Tr.Exception(WmqDestination.tc, e);
                            if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 2);
                            return false;
                        }
                    }
                }
                if (value is Int32 || value is Int64)
                {
                    // A long is cast unchecked by default, so 4294967297 becomes 1 and passes.
                    if (value is Int64)
                        v = (int)(Int64)value;
                    else
                        v = (int)value;
                    // 0 and 1 pass, and every other integer throws.
                    switch (v)
                    {
                        case 0: // no
                        case 1: // yes
                            if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 2);
                            return true;
                        default:
                        {
                            Hashtable map = new Hashtable();
                            map["XMSC_INSERT_PROPERTY"] = "failIfQuiesce";
                            map["XMSC_INSERT_VALUE"] = Convert.ToString(v);
                            XMSException e = (XMSException)NLSHelper.CreateException("XMSCMQ0004", map);
                            if (WmqDestination.tc.DebugEnabled) Tr.Exception(WmqDestination.tc, e);
                            if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 4);
                            throw e;
                        }// default
                    }// switch
                }// if
                if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 5);
                return false;
            }// validate
        } // WmqFailIfQuiescePropertyValidator
        #endregion
        #region Nested class WmqMessageContextPropertyValidator
        /// <summary>
        /// Message context has no admin word table, so every domain expects a number.
        /// </summary>
        [Serializable]
        internal class WmqMessageContextPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            public WmqMessageContextPropertyValidator(int domain)
                : base(domain)
            {
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "MDMSGCTX";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "MDCTX";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "mdMessageContext";
            }

            public override Boolean Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled) Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", value, parent);

                int v;

                // Strings are parsed in every domain, including admin ones.
                if (value is String)
                {
                    try
                    {
                        // Digits beyond the int range throw OverflowException, which only
                        // FormatException handling here does not catch.
                        value = Int32.Parse((String)value);
                    }
                    catch (FormatException e)
                    {
                        if (WmqDestination.tc.DebugEnabled) Tr.Exception(WmqDestination.tc, e);
                        if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 1);
                        return false;
                    }
                }
                if (value is Int32 || value is Int64)
                {
                    if (value is Int64)
                        v = (int)(Int64)value;
                    else
                        v = (int)value;
                    // Only 0 to 4 are valid. Admin names are not mapped here, so admin strings
                    // must already be numeric.
                    switch (v)
                    {
                        case 0:
                        case 1:
                        case 2:
                        case 3:
                        case 4:
                            if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 2);
                            return true;
                        default:
                        {
                            Hashtable map = new Hashtable();
                            map["XMSC_INSERT_PROPERTY"] = "mdMessageContext";
                            map["XMSC_INSERT_VALUE"] = Convert.ToString(v);
                            XMSException e = (XMSException)NLSHelper.CreateException("XMSCMQ0004", map);
                            if (WmqDestination.tc.DebugEnabled) Tr.Exception(WmqDestination.tc, e);
                            if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 3);
                            throw e;
                        }// default
                    }// switch
                }// if
                if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 4);
                return false;
            }// validate
        }// WmqMessageContextPropertyValidator
        #endregion
        #region Nested class WmqmdWriteEnabledPropertyValidator
        /// <summary>
        /// Boolean validation comes from the base class. This class only names the domains and maps
        /// admin words.
        /// </summary>
        [Serializable]
        internal class WmqmdWriteEnabledPropertyValidator : WmqStandardValidators.WmqBooleanPropertyValidator
        {
            public WmqmdWriteEnabledPropertyValidator(int domain)
                : base(domain)
            {
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "MDWRITE";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "MDW";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "mdWriteEnabled";

                // Values map to "True" and "False" strings, whose checking is left to the Boolean
                // base validator.
                Hashtable forward = new Hashtable();
                // YES and NO map to the strings "True" and "False", not to bool values.
                forward["YES"] = bool.TrueString;
                forward["NO"] = bool.FalseString;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = forward;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = forward;

                ReverseValueMappings();
            }
        }// WmqmdWriteEnabledPropertyValidator
        #endregion
        #region Nested class WmqmdReadEnabledPropertyValidator
        /// <summary>
        /// Mirrors the write validator with the MDREAD and MDR names.
        /// </summary>
        [Serializable]
        internal class WmqmdReadEnabledPropertyValidator : WmqStandardValidators.WmqBooleanPropertyValidator
        {
            public WmqmdReadEnabledPropertyValidator(int domain)
                : base(domain)
            {
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "MDREAD";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "MDR";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "mdReadEnabled";

                Hashtable forward = new Hashtable();
                forward["YES"] = bool.TrueString;
                forward["NO"] = bool.FalseString;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = forward;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = forward;

                ReverseValueMappings();
            }
        }// WmqmdReadEnabledPropertyValidator
        #endregion
        #region Nested class WmqMessageBodyStylePropertyValidator
        /// <summary>
        /// Message body accepts JMS, MQ or UNSPECIFIED in the admin domains and 0 to 2 as numbers.
        /// </summary>
        [Serializable]
        internal class WmqMessageBodyStylePropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            public WmqMessageBodyStylePropertyValidator(int domain)
                : base(domain)
            {
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "MSGBODY";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "MBODY";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "messageBody";

                Hashtable forward = new Hashtable();
                // JMS maps to 0, MQ to 1 and UNSPECIFIED to 2.
                forward["JMS"] = 0;
                forward["MQ"] = 1;
                forward["UNSPECIFIED"] = 2;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = forward;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = forward;

                ReverseValueMappings();
            }

            public override Boolean Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled) Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", value, parent);

                int v;

                // Only admin and short admin domains use the word table. Other domains parse
                // digits.
                if (value is String)
                {
                    if (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN
                        || mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
                    {
                        Hashtable reverse = (Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];
                        if (reverse.ContainsKey((String)value))
                        {
                            value = (int)reverse[(String)value];
                        }
                        else
                        {
                            if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 1);
                            return false;
                        }
                    }
                    else
                    {
                        try
                        {
                            value = Int32.Parse((String)value);
                        }
                        catch (FormatException e)
                        {
                            if (WmqDestination.tc.DebugEnabled) Tr.Exception(WmqDestination.tc, e);
                            if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 2);
                            return false;
                        }
                    }
                }
                if (value is Int32 || value is Int64)
                {
                    if (value is Int64)
                        v = (int)(Int64)value;
                    else
                        v = (int)value;
                    // Valid values are 0, 1 and 2. 2 is also the cache default, so it is left out
                    // of the URI.
                    switch (v)
                    {
                        case 0: // JMS
                        case 1: // MQ
                        case 2: // unspecified
                            if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 3);
                            return true;
                        default:
                        {
                            Hashtable map = new Hashtable();
                            map["XMSC_INSERT_PROPERTY"] = "messageBody";
                            map["XMSC_INSERT_VALUE"] = Convert.ToString(v);
                            XMSException e = (XMSException)NLSHelper.CreateException("XMSCMQ0004", map);
                            if (WmqDestination.tc.DebugEnabled) Tr.Exception(WmqDestination.tc, e);
                            if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 4);
                            throw e;
                        }// default
                    }// switch
                }// if
                if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 5);
                return false;
            }// validate
        }// WmqMessageBodyStylePropertyValidator
        #endregion
        #region Nested class WmqDeliveryModePropertyValidator
        /// <summary>
        /// Delivery mode accepts APP, QDEF, NON, PERS or HIGH in the admin domains and the matching
        /// numbers elsewhere. It is registered for the URI domain as well.
        /// </summary>
        [Serializable]
        internal class WmqDeliveryModePropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            public WmqDeliveryModePropertyValidator(int domain)
                : base(domain)
            {
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "PERSISTENCE";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "PER";
                // Only this validator and the time-to-live validator set a URI domain name.
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_URI] = "persistence";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "deliveryMode";

                // The values are not in order of the words: NON maps to 1 and PERS to 2.
                Hashtable forward = new Hashtable();
                // Admin names map to canonical values: APP -2, QDEF -1, NON 1, PERS 2, HIGH 3. 0
                // is not valid and throws.
                forward["APP"] = -2;
                forward["QDEF"] = -1;
                forward["PERS"] = 2;
                forward["NON"] = 1;
                forward["HIGH"] = 3;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = forward;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = forward;

                ReverseValueMappings();
            }

            public override Boolean Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled) Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", value, parent);

                int v;

                if (value is String)
                {
                    if (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN
                        || mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
                    {
                        // Admin strings outside the table return false rather than throwing. In
                        // this branch a digit string such as "2" is not parsed.
                        Hashtable reverse = (Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];
                        if (reverse.ContainsKey((String)value))
                        {
                            value = (int)reverse[(String)value];
                        }
                        else
                        {
                            if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 1);
                            return false;
                        }
                    }
                    else
                    {
                        try
                        {
                            // The URI domain validator registered as persistence takes this
                            // branch, so URI values must be digits.
                            value = Int32.Parse((String)value);
                        }
                        catch (FormatException e)
                        {
                            if (WmqDestination.tc.DebugEnabled) Tr.Exception(WmqDestination.tc, e);
                            if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 2);
                            return false;
                        }
                    }
                }
                if (value is Int32 || value is Int64)
                {
                    if (value is Int64)
                        v = (int)(Int64)value;
                    else
                        v = (int)value;
                    switch (v)
                    {
                        // Example: -2 and 3 pass, while 0 and 4 throw.
                        case -2: // as application
                        case -1: // as queue definition
                        case 1:  // non persistent
                        case 2:  // persistent
                        case 3:  // high
                            if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 2);
                            return true;
                        default:
                        {
                            Hashtable map = new Hashtable();
                            // The error names the property by its URI name, persistence, rather
                            // than the canonical deliveryMode.
                            map["XMSC_INSERT_PROPERTY"] = "persistence";
                            map["XMSC_INSERT_VALUE"] = Convert.ToString(v);
                            XMSException e = (XMSException)NLSHelper.CreateException("XMSCMQ0004", map);
                            if (WmqDestination.tc.DebugEnabled) Tr.Exception(WmqDestination.tc, e);
                            if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 3);
                            throw e;
                        }// default
                    }// switch
                }// if
                if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 3);
                return false;
            }// validate
        }// WmqDeliveryModePropertyValidator
        #endregion
        #region Nested class WmqPriorityPropertyValidator
        /// <summary>
        /// Priority accepts APP or QDEF as admin words and the numbers -2, -1 and 0 to 9.
        /// </summary>
        [Serializable]
        internal class WmqPriorityPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            public WmqPriorityPropertyValidator(int domain)
                : base(domain)
            {
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "PRIORITY";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "PRI";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "priority";

                Hashtable forward = new Hashtable();
                // Only APP and QDEF have admin words. In the admin domains a digit string is not
                // parsed, so it counts only if it is a table key.
                forward["APP"] = -2;
                forward["QDEF"] = -1;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = forward;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = forward;
                ReverseValueMappings();
            }

            public override Boolean Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled) Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", value, parent);

                int v;

                if (value is String)
                {
                    // Admin strings are looked up in the table, and any other domain parses
                    // digits.
                    if (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN
                        || mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
                    {
                        Hashtable reverse = (Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];
                        if (reverse.ContainsKey((String)value))
                        {
                            value = (int)reverse[(String)value];
                        }
                        else
                        {
                            if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 1);
                            return false;
                        }
                    }
                    else
                    {
                        try
                        {
                            value = Int32.Parse((String)value);
                        }
                        catch (FormatException e)
                        {
                            if (WmqDestination.tc.DebugEnabled) Tr.Exception(WmqDestination.tc, e);
                            if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 2);
                            return false;
                        }
                    }
                }
                // Reached with an Int32 or Int64, after string input has been parsed or mapped.
                if (value is Int32 || value is Int64)
                {
                    if (value is Int64)
                        v = (int)(Int64)value;
                    else
                        v = (int)value;
                    // Valid values are -2 (APP), -1 (QDEF) and 0 to 9. For example, 10 and -3
                    // throw.
                    if (v == -2 || v == -1
                        || ((v >= 0) && (v <= 9)))
                    {
                        if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 3);
                        return true;
                    }
                    else
                    {
                        Hashtable map = new Hashtable();
                        map["XMSC_INSERT_PROPERTY"] = "priority";
                        map["XMSC_INSERT_VALUE"] = Convert.ToString(v);
                        XMSException e = (XMSException)NLSHelper.CreateException("XMSCMQ0004", map);
                        if (WmqDestination.tc.DebugEnabled) Tr.Exception(WmqDestination.tc, e);
                        if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 4);
                        throw e;
                    }
                }// if
                if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 5);
                return false;
            }// validate
        }// WmqPriorityPropertyValidator
        #endregion
        #region Nested class WmqPutAsyncAllowedPropertyValidator
        /// <summary>
        /// Put-async accepts YES, NO or an as-definition word in the admin domains and -1, 0 or 1
        /// as numbers.
        /// </summary>
        [Serializable]
        internal class WmqPutAsyncAllowedPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            public WmqPutAsyncAllowedPropertyValidator(int domain)
                : base(domain)
            {
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "PUTASYNCALLOWED";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "PAALD";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "putAsyncAllowed";

                Hashtable forward = new Hashtable();
                // YES maps to 1 and NO to 0, the same values the fail-if-quiesce table uses.
                forward["YES"] = 1;
                forward["NO"] = 0;
                // All three "as definition" spellings map to -1. Mapping a canonical -1 back to
                // admin form therefore yields just one of them, depending on table order.
                forward["AS_DEST"] = -1;
                forward["AS_Q_DEF"] = -1;
                forward["AS_TOPIC_DEF"] = -1;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = forward;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = forward;

                ReverseValueMappings();
            }

            public override Boolean Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled) Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", value, parent);

                int v;

                if (value is String)
                {
                    if (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN
                        || mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
                    {
                        // Admin strings outside the shared table return false rather than
                        // throwing.
                        Hashtable reverse = (Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];
                        if (reverse.ContainsKey((String)value))
                        {
                            value = (int)reverse[(String)value];
                        }
                        else
                        {
                            if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 1);
                            return false;
                        }
                    }
                    else
                    {
                        try
                        {
                            value = Int32.Parse((String)value);
                        }
                        catch (FormatException e)
                        {
                            if (WmqDestination.tc.DebugEnabled) Tr.Exception(WmqDestination.tc, e);
                            if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 2);
                            return false;
                        }
                    }
                }
                // Int64 values are cast unchecked to int before the switch.
                if (value is Int32 || value is Int64)
                {
                    if (value is Int64)
                        v = (int)(Int64)value;
                    else
                        v = (int)value;

                    switch (v)
                    {
                        case -1: // as destination
                        case 0:  // no
                        case 1:  // yes
                            if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 3);
                            return true;
                        default:
                        {
                            Hashtable map = new Hashtable();
                            map["XMSC_INSERT_PROPERTY"] = "putAsyncAllowed";
                            map["XMSC_INSERT_VALUE"] = Convert.ToString(v);
                            XMSException e = (XMSException)NLSHelper.CreateException("XMSCMQ0004", map);
                            if (WmqDestination.tc.DebugEnabled) Tr.Exception(WmqDestination.tc, e);
                            if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 4);
                            throw e;
                        }// default
                    }// switch
                }// if
                if (WmqDestination.tc.DebugEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 5);
                return false;
            }// validate
        }// WmqPutAsyncAllowedPropertyValidator
        #endregion
        #region Nested class WmqReadAheadAllowedPropertyValidator
        /// <summary>
        /// Read-ahead shares the put-async value scheme and adds a cross check against the
        /// connection mode.
        /// </summary>
        [Serializable]
        internal class WmqReadAheadAllowedPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            public WmqReadAheadAllowedPropertyValidator(int domain)
                : base(domain)
            {
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "READAHEADALLOWED";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "RAALD";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "readAheadAllowed";

                // Same words and values as the put-async table, including the three spellings for
                // -1.
                Hashtable forward = new Hashtable();
                forward["YES"] = 1;
                forward["NO"] = 0;
                forward["AS_DEST"] = -1;
                forward["AS_Q_DEF"] = -1;
                forward["AS_TOPIC_DEF"] = -1;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = forward;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = forward;

                ReverseValueMappings();
            }

            public override Boolean Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled) Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", value, parent);

                int v;

                if (value is String)
                {
                    if (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN
                        || mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
                    {
                        Hashtable reverse = (Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];
                        if (reverse.ContainsKey((String)value))
                        {
                            value = (int)reverse[(String)value];
                        }
                        else
                        {
                            if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 1);
                            return false;
                        }
                    }
                    else
                    {
                        try
                        {
                            value = Int32.Parse((String)value);
                        }
                        catch (FormatException e)
                        {
                            if (WmqDestination.tc.DebugEnabled) Tr.Exception(WmqDestination.tc, e);
                            if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 2);
                            return false;
                        }
                    }
                }
                // Reached with an Int32 or Int64, after string input has been parsed or mapped.
                if (value is Int32 || value is Int64)
                {
                    if (value is Int64)
                        v = (int)(Int64)value;
                    else
                        v = (int)value;
                    // Valid values are -1, 0 and 1. Other integers throw, while unmapped admin
                    // strings return false.
                    switch (v)
                    {
                        case -1: // as destination
                        case 0:  // no
                        case 1:  // yes
                            if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 3);
                            return true;
                        default:
                        {
                            Hashtable map = new Hashtable();
                            map["XMSC_INSERT_PROPERTY"] = "readAheadAllowed";
                            map["XMSC_INSERT_VALUE"] = Convert.ToString(v);
                            XMSException e = (XMSException)NLSHelper.CreateException("XMSCMQ0004", map);
                            if (WmqDestination.tc.DebugEnabled) Tr.Exception(WmqDestination.tc, e);
                            if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 4);
                            throw e;
                        }// default
                    }// switch
                }// if
                if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 5);
                return false;
            }// validate

            /// <summary>
            /// Fails only when read-ahead is set to an explicit value other than -1 or 0 while
            /// XMSC_WMQ_CONNECTION_MODE is 0. -1 and 0 pass in every mode.
            /// </summary>
            public override Boolean CrossPropertyValidate(Object parent)
            {
                if (WmqDestination.tc.EntryEnabled) Tr.Entry(WmqDestination.tc, "crossPropertyValidate(Object)", parent);
                // readAheadAllowed is read up to twice from the parent. Example: value 1 fails in
                // WMQ_CM_BINDINGS mode and passes in any other mode.
                if (((XmsPropertyContext)parent).GetIntProperty("readAheadAllowed") != -1
                    && ((XmsPropertyContext)parent).GetIntProperty("readAheadAllowed") != 0
                    && ((XmsPropertyContext)parent).GetIntProperty("XMSC_WMQ_CONNECTION_MODE") == XMSC.WMQ_CM_BINDINGS)
                {
                    if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "CrossPropertyValidate(Object)", false, 1);
                    return false;
                }
                if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "CrossPropertyValidate(Object)", true, 2);
                return true;
            }// crossPropertyValidate
        }// WmqReadAheadAllowedPropertyValidator
        #endregion
        #region Nested class WmqReadAheadClosePolicyPropertyValidator
        /// <summary>
        /// Read-ahead close policy accepts DELIVER_ALL or DELIVER_CURRENT in the admin domains and
        /// 1 or 2 as numbers.
        /// </summary>
        [Serializable]
        internal class WmqReadAheadClosePolicyPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            public WmqReadAheadClosePolicyPropertyValidator(int domain)
                : base(domain)
            {
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "READAHEADCLOSEPOLICY";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "RACP";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "readAheadClosePolicy";

                Hashtable forward = new Hashtable();
                // DELIVER_ALL maps to 2, which is also the cache default.
                forward["DELIVER_ALL"] = 2;
                forward["DELIVER_CURRENT"] = 1;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = forward;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = forward;
                ReverseValueMappings();
            }

            public override Boolean Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled) Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", value, parent);

                int v;

                if (value is String)
                {
                    if (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN
                        || mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
                    {
                        Hashtable reverse = (Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];
                        if (reverse.ContainsKey((String)value))
                        {
                            value = (int)reverse[(String)value];
                        }
                        else
                        {
                            if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 1);
                            return false;
                        }
                    }
                    else
                    {
                        try
                        {
                            value = Int32.Parse((String)value);
                        }
                        catch (FormatException e)
                        {
                            if (WmqDestination.tc.DebugEnabled) Tr.Exception(WmqDestination.tc, e);
                            if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 2);
                            return false;
                        }
                    }
                }
                if (value is Int32 || value is Int64)
                {
                    if (value is Int64)
                        v = (int)(Int64)value;
                    else
                        v = (int)value;
                    switch (v)
                    {
                        // 0 is not a valid policy and throws.
                        case 1: // deliver current
                        case 2: // deliver all
                            if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 3);
                            return true;
                        default:
                        {
                            Hashtable map = new Hashtable();
                            map["XMSC_INSERT_PROPERTY"] = "readAheadClosePolicy";
                            map["XMSC_INSERT_VALUE"] = Convert.ToString(v);
                            XMSException e = (XMSException)NLSHelper.CreateException("XMSCMQ0004", map);
                            if (WmqDestination.tc.DebugEnabled) Tr.Exception(WmqDestination.tc, e);
                            if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 4);
                            throw e;
                        }// default
                    }// switch
                }// if
                if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 5);
                return false;
            }// validate

            /// <summary>
            /// Any policy other than DELIVER_ALL (2) fails when XMSC_WMQ_CONNECTION_MODE is 0.
            /// </summary>
            public override Boolean CrossPropertyValidate(Object parent)
            {
                if (WmqDestination.tc.EntryEnabled) Tr.Entry(WmqDestination.tc, "CrossPropertyValidate(Object)", parent);
                // Example: DELIVER_CURRENT, which is 1, fails in WMQ_CM_BINDINGS mode and passes
                // in other modes.
                if (((XmsPropertyContext)parent).GetIntProperty("readAheadClosePolicy") != 2
                    && ((XmsPropertyContext)parent).GetIntProperty("XMSC_WMQ_CONNECTION_MODE") == XMSC.WMQ_CM_BINDINGS)
                {
                    if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "CrossPropertyValidate(Object)", false, 1);
                    return false;
                }
                if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "CrossPropertyValidate(Object)", true, 2);
                return true;
            }// crossPropertyValidate

            public override WmqPropertyValidatorDataType ToCanonical(string keyIn, object valueIn)
            {
                return (base.ToCanonical(keyIn, valueIn));
            }// ToCanonical
        }// WmqReadAheadClosePolicyPropertyValidator
        #endregion
        #region Nested class WmqTargetClientPropertyValidator
        /// <summary>
        /// Target client accepts JMS or MQ in the admin domains and 0 or 1 as numbers.
        /// </summary>
        [Serializable]
        internal class WmqTargetClientPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            public WmqTargetClientPropertyValidator(int domain)
                : base(domain)
            {
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "TARGCLIENT";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "TC";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "targetClient";

                Hashtable forward = new Hashtable();
                // JMS maps to 0 and MQ to 1, the same values the message body table uses for those
                // words.
                forward["JMS"] = 0;
                forward["MQ"] = 1;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = forward;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = forward;
                ReverseValueMappings();
            }

            public override Boolean Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled) Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", value, parent);

                int v;

                if (value is String)
                {
                    if (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN
                        || mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
                    {
                        Hashtable reverse = (Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];
                        if (reverse.ContainsKey((String)value))
                        {
                            value = (int)reverse[(String)value];
                        }
                        else
                        {
                            if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 1);
                            return false;
                        }
                    }
                    else
                    {
                        try
                        {
                            value = Int32.Parse((String)value);
                        }
                        catch (FormatException e)
                        {
                            if (WmqDestination.tc.DebugEnabled) Tr.Exception(WmqDestination.tc, e);
                            if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 2);
                            return false;
                        }
                    }
                }
                if (value is Int32 || value is Int64)
                {
                    if (value is Int64)
                        v = (int)(Int64)value;
                    else
                        v = (int)value;
                    // Only 0 (JMS) and 1 (MQ) are valid.
                    switch (v)
                    {
                        case 0: // JMS
                        case 1: // MQ
                            if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 3);
                            return true;
                        default:
                        {
                            Hashtable map = new Hashtable();
                            map["XMSC_INSERT_PROPERTY"] = "targetClient";
                            map["XMSC_INSERT_VALUE"] = Convert.ToString(v);
                            XMSException e = (XMSException)NLSHelper.CreateException("XMSCMQ0004", map);
                            if (WmqDestination.tc.DebugEnabled) Tr.Exception(WmqDestination.tc, e);
                            if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 4);
                            throw e;
                        }// default
                    }
                }// if
                if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 5);
                return false;
            }// validate

            public override WmqPropertyValidatorDataType ToCanonical(string keyIn, object valueIn)
            {
                return (base.ToCanonical(keyIn, valueIn));
            }// ToCanonical
        }// WmqTargetClientPropertyValidator
        #endregion
        #region Nested class WmqTimeToLivePropertyValidator
        /// <summary>
        /// Time to live accepts APP or UNLIM in the admin domains and -2, 0 or a positive long as
        /// numbers. It is also registered for the URI domain as expiry.
        /// </summary>
        [Serializable]
        internal class WmqTimeToLivePropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            public WmqTimeToLivePropertyValidator(int domain)
                : base(domain)
            {
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "EXPIRY";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "EXP";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_URI] = "expiry";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "timeToLive";

                Hashtable forward = new Hashtable();
                // APP maps to -2 and UNLIM to 0.
                forward["APP"] = -2;
                forward["UNLIM"] = 0;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = forward;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = forward;
                ReverseValueMappings();
            }

            public override Boolean Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled) Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", value, parent);

                // Held as long, and numeric strings in non-admin domains are parsed as Int64, so
                // values above the int range are kept. APP maps to -2 and UNLIM to 0.
                long timeToLive;

                if (value is String)
                {
                    if (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN
                        || mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
                    {
                        Hashtable reverse = (Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];
                        if (reverse.ContainsKey((String)value))
                        {
                            // Unboxes to int, so the Int32 test below takes the value and widens
                            // it to long.
                            value = (int)reverse[(String)value];
                        }
                        else
                        {
                            if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 1);
                            return false;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Int64.Parse accepts 3000000000, which Int32.Parse in the other
                            // validators would reject with OverflowException.
                            value = Int64.Parse((String)value);
                        }
                        catch (FormatException e)
                        {
                            if (WmqDestination.tc.DebugEnabled) Tr.Exception(WmqDestination.tc, e);
                            if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 2);
                            return false;
                        }
                    }
                }
                if (value is Int32 || value is Int64)
                {
                    // Both integer types are widened to long without loss.
                    if (value is Int64)
                        timeToLive = (Int64)value;
                    else
                        timeToLive = (int)value;
                    // Negative values are rejected except -2. 0 and every positive value pass.
                    if ((timeToLive < 0) && (timeToLive != -2L))
                    {
                        // Example: -1 and -3 throw, while -2, 0 and 5000 pass.
                        Hashtable map = new Hashtable();
                        map["XMSC_INSERT_PROPERTY"] = "timeToLive";
                        map["XMSC_INSERT_VALUE"] = Convert.ToString(timeToLive);
                        XMSException e = (XMSException)NLSHelper.CreateException("XMSCMQ0004", map);
                        if (WmqDestination.tc.DebugEnabled) Tr.Exception(WmqDestination.tc, e);
                        if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 3);
                        throw e;
                    }
                    if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 4);
                    return true;
                }// if
                if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 5);
                return false;
            }// validate
        }// WmqTimeToLivePropertyValidator
        #endregion
        #region Nested class WmqUserPropsPropertyValidator
        /// <summary>
        /// Checks only the type of userProperties, not its entries.
        /// </summary>
        [Serializable]
        internal class WmqUserPropsPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            public WmqUserPropsPropertyValidator(int domain)
                : base(domain)
            {
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "userProperties";
            }

            public override Boolean Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled) Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", value, parent);

                // Only a NameValueCollection is accepted, and strings and null are rejected.
                if (value is NameValueCollection)
                {
                    if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 1);
                    return true;
                }

                if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 2);
                return false;
            }// validate
        }
        #endregion
        #region Nested class WmqWildcardFormatPropertyValidator
        /// <summary>
        /// Wildcard format accepts CHAR_ONLY or TOPIC_ONLY in the admin domains and 0 or 1 as
        /// numbers.
        /// </summary>
        [Serializable]
        internal class WmqWildcardFormatPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            public WmqWildcardFormatPropertyValidator(int domain)
                : base(domain)
            {
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "WILDCARDFORMAT";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "WCFMT";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "wildcardFormat";

                Hashtable forward = new Hashtable();
                // CHAR_ONLY maps to 1 and TOPIC_ONLY to 0.
                forward["CHAR_ONLY"] = 1;
                forward["TOPIC_ONLY"] = 0;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = forward;
                valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = forward;

                ReverseValueMappings();
            }

            public override Boolean Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled) Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", value, parent);

                int v;

                if (value is String)
                {
                    if (mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN
                        || mapperDomain == WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
                    {
                        Hashtable reverse = (Hashtable)valueToCanMappings[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];
                        if (reverse.ContainsKey((String)value))
                        {
                            // Unboxes the table value, which must be a boxed int.
                            value = (int)reverse[(String)value];
                        }
                        else
                        {
                            if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 1);
                            return false;
                        }
                    }
                    else
                    {
                        try
                        {
                            value = Int32.Parse((String)value);
                        }
                        catch (FormatException e)
                        {
                            if (WmqDestination.tc.DebugEnabled) Tr.Exception(WmqDestination.tc, e);
                            if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 2);
                            return false;
                        }
                    }
                }
                if (value is Int32 || value is Int64)
                {
                    if (value is Int64)
                        v = (int)(Int64)value;
                    else
                        v = (int)value;
                    // Only 0 (TOPIC_ONLY) and 1 (CHAR_ONLY) are valid.
                    if ((v < 0) || (v > 1))
                    {
                        Hashtable map = new Hashtable();
                        map["XMSC_INSERT_PROPERTY"] = "wildcardFormat";
                        map["XMSC_INSERT_VALUE"] = Convert.ToString(v);
                        XMSException e = (XMSException)NLSHelper.CreateException("XMSCMQ0004", map);
                        if (WmqDestination.tc.DebugEnabled) Tr.Exception(WmqDestination.tc, e);
                        if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 3);
                        throw e;
                    }
                    if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "validate(Object,Object)", true, 4);
                    return true;
                }// if
                if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "validate(Object,Object)", false, 5);
                return false;
            }// validate
        }// WmqWildcardFormatPropertyValidator
        #endregion
        #region Nested class WmqBrokerCCDurSubQPropertyValidator
        /// <summary>
        /// Validates the CC durable subscriber queue name, which must carry the SYSTEM.JMS. prefix.
        /// </summary>
        [Serializable]
        internal class WmqBrokerCCDurSubQPropertyValidator : WmqStandardValidators.WmqQueueNamePropertyValidator
        {
            public WmqBrokerCCDurSubQPropertyValidator(int domain)
                : base(domain)
            {
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "BROKERCCDURSUBQ";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "CCDSUB";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "brokerCCDurSubQueue";
            }

            public override Boolean Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled) Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", value, parent);

                // Unlike the queue manager pattern, this one also allows '*'. A name passes only
                // if it starts with "SYSTEM.JMS." and has at most 48 characters, so the empty
                // string fails.
                if (value is String)
                {
                    // The pattern allows '*', so SYSTEM.JMS.D.CC.* passes the character test.
                    if (!Regex.IsMatch((String)value, "^[A-Za-z0-9/._%*]*$"))
                    {
                        if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 1);
                        return false;
                    }
                    String name = (String)value;
                    // Example: the cache default SYSTEM.JMS.D.CC.SUBSCRIBER.QUEUE has 32
                    // characters and the prefix, so it passes.
                    if (name.Length <= 48 && name.StartsWith("SYSTEM.JMS."))  // SYSTEM.JMS. broker qs
                    {
                        if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 2);
                        return true;
                    }
                }
                if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 3);
                return false;
            }// validate
        }//WmqBrokerCCDurSubQPropertyValidator
        #endregion
        #region Nested class WmqBrokerCCSubQPropertyValidator
        /// <summary>
        /// There is no Validate override, so the queue name base class decides.
        /// </summary>
        [Serializable]
        internal class WmqBrokerCCSubQPropertyValidator : WmqStandardValidators.WmqQueueNamePropertyValidator
        {
            public WmqBrokerCCSubQPropertyValidator(int domain)
                : base(domain)
            {
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "BROKERCCSUBQ";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "CCSUB";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "XMSC_WMQ_BROKER_CC_SUBQ";
            }

        }//WmqBrokerCCSubQPropertyValidator
        #endregion
        #region Nested class WmqBrokerDurSubQPropertyValidator
        /// <summary>
        /// Validates the durable subscriber queue, which allows either the SYSTEM.JMS. or the
        /// SYSTEM.BROKER prefix.
        /// </summary>
        [Serializable]
        internal class WmqBrokerDurSubQPropertyValidator : WmqStandardValidators.WmqQueueNamePropertyValidator
        {
            public WmqBrokerDurSubQPropertyValidator(int domain)
                : base(domain)
            {
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "BROKERDURSUBQ";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "BDSUB";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "XMSC_WMQ_BROKER_DUR_SUBQ";
            }

            public override Boolean Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled) Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", value, parent);

                if (value is String)
                {
                    // Same character set as the CC variant, '*' included.
                    if (!Regex.IsMatch((String)value, "^[A-Za-z0-9/._%*]*$"))
                    {
                        if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 1);
                        return false;
                    }
                    String name = (String)value;
                    if (name.Length <= 48)
                    {
                        // Accepts the "SYSTEM.JMS." prefix or "SYSTEM.BROKER" with nothing
                        // required after it. Names over 48 characters fail.
                        if (name.StartsWith("SYSTEM.JMS.") || name.StartsWith("SYSTEM.BROKER"))
                        {
                            // Example: SYSTEM.BROKERX passes since only the prefix is tested.
                            // SYSTEM.JMS alone fails because the dot after JMS is required.
                            if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 2);
                            return true;
                        }
                    }
                }
                if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 3);
                return false;
            }// validate
        }//WmqBrokerDurSubQPropertyValidator
        #endregion
        #region Nested class WmqBrokerPubQPropertyValidator
        /// <summary>
        /// Validates the publish queue name, which may be empty.
        /// </summary>
        [Serializable]
        internal class WmqBrokerPubQPropertyValidator : WmqStandardValidators.WmqQueueNamePropertyValidator
        {
            public WmqBrokerPubQPropertyValidator(int domain)
                : base(domain)
            {
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "BROKERPUBQ";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "BPUB";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "XMSC_WMQ_BROKER_PUBQ";
            }

            public override Boolean Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled) Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", value, parent);

                // Non-strings, including null, skip every check and are accepted. Only strings
                // face the character and 48-character limits, and empty passes.
                if (value is String)
                {
                    if (!Regex.IsMatch((String)value, "^[A-Za-z0-9/._%*]*$"))
                    {
                        if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 1);
                        return false;
                    }
                    String val = (String)value;
                    // Example: a 49-character name of valid characters fails here.
                    if (val == null || val.Length > 48)
                    {
                        if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 2);
                        return false;
                    }
                }
                // Reached by non-strings and by strings that passed both tests.
                if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 3);
                return true;
            }// validate
        }//WmqBrokerPubQPropertyValidator
        #endregion
        #region Nested class WmqBrokerPubQQMgrPropertyValidator
        /// <summary>
        /// Validates the publish queue's queue manager name.
        /// </summary>
        [Serializable]
        internal class WmqBrokerPubQQMgrPropertyValidator : WmqStandardValidators.WmqQueueNamePropertyValidator
        {
            public WmqBrokerPubQQMgrPropertyValidator(int domain)
                : base(domain)
            {
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "BROKERPUBQMGR";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "BPQM";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "XMSC_WMQ_BROKER_PUBQ_QMGR";
            }

            public override Boolean Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled) Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", value, parent);

                // Like the publish queue check, but '*' is not allowed. Non-strings are accepted.
                if (value is String)
                {
                    // Example: QM1* fails here, though the same text would pass the publish queue
                    // pattern.
                    if (!Regex.IsMatch((String)value, "^[A-Za-z0-9/._%]*$"))
                    {
                        if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 1);
                        return false;
                    }
                    String val = (String)value;
                    if (val == null || val.Length > 48)
                    {
                        if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 2);
                        return false;
                    }
                }
                if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 3);
                return true;
            }// validate
        }//WmqBrokerPubQQMgrPropertyValidator
        #endregion
        #region Nested class WmqBrokerQMgrPropertyValidator
        /// <summary>
        /// There is no Validate override, so the queue name base class decides.
        /// </summary>
        [Serializable]
        internal class WmqBrokerQMgrPropertyValidator : WmqStandardValidators.WmqQueueNamePropertyValidator
        {
            public WmqBrokerQMgrPropertyValidator(int domain)
                : base(domain)
            {
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "BROKERQMGR";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "BQM";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "XMSC_WMQ_BROKER_QMGR";
            }
        }//WmqBrokerQMgrPropertyValidator
        #endregion
        #region Nested class WmqBrokerVersionPropertyValidator
        /// <summary>
        /// Broker version accepts only 0 or 1 and adds a connection mode cross check.
        /// </summary>
        [Serializable]
        internal class WmqBrokerVersionPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            public WmqBrokerVersionPropertyValidator(int domain)
                : base(domain)
            {
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "BROKERVER";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "BVER";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "brokerVersion";
            }

            /// <summary>
            /// Only 0 and 1 are valid, and other integers throw. A non-numeric string lets
            /// Int32.Parse's FormatException escape, unlike the other validators. An Int64 fails
            /// the int test and returns false.
            /// </summary>
            public override Boolean Validate(Object value, Object parent)
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Validate(Object,Object)", value, parent);
                int v;

                if (value is String)
                {
                    // No catch, so FormatException or OverflowException reach the caller, and
                    // ValidateProperty passes them on.
                    value = Int32.Parse((String)value); // may throw
                }
                // A boxed Int64 fails this test and returns false.
                if (value is int)
                {
                    v = (int)value;
                    switch (v)
                    {
                        case 0:
                        case 1:
                            if (tc.EntryEnabled) Tr.Exit(tc, "Validate(Object,Object)", true, 1);
                            return true;
                        default:
                        {
                            Hashtable map = new Hashtable();
                            map["XMSC_INSERT_PROPERTY"] = "brokerVersion";
                            map["XMSC_INSERT_VALUE"] = Convert.ToString(v);
                            XMSException e = (XMSException)NLSHelper.CreateException("XMSCMQ0004", map);
                            if (tc.DebugEnabled) Tr.Exception(tc, e);
                            if (tc.EntryEnabled) Tr.Exit(tc, "Validate(Object,Object)", false, 2);
                            throw e;
                        }// default
                    }// switch
                }// if
                if (tc.EntryEnabled) Tr.Exit(tc, "validate(Object,Object)", false, 3);
                return false;
            }// validate

            /// <summary>
            /// brokerVersion 0 needs XMSC_WMQ_CONNECTION_MODE 0 or 1, and brokerVersion 1 needs
            /// mode 2 or 4. Example: version 1 in mode 0 fails. Any other version passes in every
            /// mode.
            /// </summary>
            public override Boolean CrossPropertyValidate(Object parent)
            {
                XmsPropertyContext config;
                if (tc.EntryEnabled) Tr.Entry(tc, "CrossPropertyValidate(Object)", parent);
                config = (XmsPropertyContext)parent;
                // Compares against the literal values read from the parent's brokerVersion
                // property.
                if (config.GetIntProperty("brokerVersion") == 0)
                {
                    if (config.GetIntProperty("XMSC_WMQ_CONNECTION_MODE") == XMSC.WMQ_CM_CLIENT || config.GetIntProperty("XMSC_WMQ_CONNECTION_MODE") == XMSC.WMQ_CM_BINDINGS)
                    {
                        if (tc.EntryEnabled) Tr.Exit(tc, "CrossPropertyValidate(Object)", true, 1);
                        return true;
                    }
                    else
                    {
                        if (tc.EntryEnabled) Tr.Exit(tc, "CrossPropertyValidate(Object)", false, 2);
                        return false;
                    }
                }
                else
                {
                    // Read a second time from the parent rather than from a local.
                    if (config.GetIntProperty("brokerVersion") == 1)
                    {
                        // Modes 4 and 2 are compared as literals, unlike the XMSC constants in the
                        // branch above.
                        if ((config.GetIntProperty("XMSC_WMQ_CONNECTION_MODE") == 4) || (config.GetIntProperty("XMSC_WMQ_CONNECTION_MODE") == 2))
                        {
                            if (tc.EntryEnabled) Tr.Exit(tc, "CrossPropertyValidate(Object)", true, 3);
                            return true;
                        }
                        else
                        {
                            if (tc.EntryEnabled) Tr.Exit(tc, "CrossPropertyValidate(Object)", false, 4);
                            return false;
                        }
                    }
                }
                if (tc.EntryEnabled) Tr.Exit(tc, "CrossPropertyValidate(Object)", true, 5);
                // any other broker version passes
                return true;
            }// crossPropertyValidate
        }// WmqBrokerVersionPropertyValidator
        #endregion
        #region Nested class WmqMulticastPropertyValidator
        /// <summary>
        /// Multicast accepts a fixed set of integers and adds a connection mode cross check.
        /// </summary>
        [Serializable]
        internal class WmqMulticastPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            public WmqMulticastPropertyValidator(int domain)
                : base(domain)
            {
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN] = "MULTICAST";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN] = "MCAST";
                domainNames[WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL] = "multicast";
            }

            /// <summary>
            /// Valid values are 0, -1, 3, 5 and 7. A non-numeric string throws FormatException, and
            /// an Int64 returns false.
            /// </summary>
            public override Boolean Validate(Object value, Object parent)
            {
                if (WmqDestination.tc.EntryEnabled) Tr.Entry(WmqDestination.tc, "Validate(Object,Object)", value, parent);

                int i;
                if (value is String)
                {
                    // No catch, so FormatException or OverflowException reach the caller.
                    value = Int32.Parse((String)value); // may throw
                }
                if (value is int)
                {
                    i = (int)value;
                    // Example: 3 passes, while 1, 2 and 4 throw.
                    if (i != 0 && i != -1 && i != 3
                        && i != 5 && i != 7)
                    {
                        Hashtable map = new Hashtable();
                        map["XMSC_INSERT_PROPERTY"] = "multicast";
                        map["XMSC_INSERT_VALUE"] = Convert.ToString(i);
                        XMSException e = (XMSException)NLSHelper.CreateException("XMSCMQ0004", map);
                        if (WmqDestination.tc.DebugEnabled) Tr.Exception(WmqDestination.tc, e);
                        if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 1);
                        throw e;
                    }
                    if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", true, 2);
                    return true;
                }// if
                if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "Validate(Object,Object)", false, 3);
                return false;
            }// validate

            /// <summary>
            /// Any multicast value other than 0 fails unless XMSC_WMQ_CONNECTION_MODE is 2. Because
            /// the cache default is -1, the default value also fails in other modes.
            /// </summary>
            public override Boolean CrossPropertyValidate(Object parent)
            {
                if (WmqDestination.tc.EntryEnabled) Tr.Entry(WmqDestination.tc, "CrossPropertyValidate(Object)", parent);

                // Example: 0 passes in any mode, and 3 passes only in mode 2.
                if (((XmsPropertyContext)parent).GetIntProperty("multicast") != 0
                    && ((XmsPropertyContext)parent).GetIntProperty("XMSC_WMQ_CONNECTION_MODE") != 2)
                {
                    if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "CrossPropertyValidate(Object)", false, 1);
                    return false;
                }
                if (WmqDestination.tc.EntryEnabled) Tr.Exit(WmqDestination.tc, "CrossPropertyValidate(Object)", true, 2);
                return true;
            }// crossPropertyValidate
        }// WmqMulticastPropertyValidator
        #endregion
        #region Nested class CacheProperty
        /// <summary>
        /// Holds one cached setting. exists separates "holds a value" (the default at first, or
        /// anything set later) from "cleared". A null value that was set still counts as existing,
        /// while Clear makes the slot absent.
        /// </summary>
        internal sealed class CacheProperty
        {
            /// <summary>
            /// Canonical key. FindCacheProperty matches on it, and GetCachedValueAll uses it as the
            /// output key.
            /// </summary>
            internal String name = null;
            /// <summary>
            /// Key that CheckForURIChange uses in destProps. It differs from name only for
            /// deliveryMode and timeToLive.
            /// </summary>
            internal String uriName = null;
            /// <summary>
            /// Read directly by the outer class, since Value has no getter.
            /// </summary>
            internal Object value;
            /// <summary>
            /// Fixed at construction. SetCachedValue compares new values against its string form,
            /// and Clear does not restore it.
            /// </summary>
            internal Object defaultValue = null;
            /// <summary>
            /// True only for the destination name and queue manager slots. Changes to them raise
            /// destBaseChanged instead of going through CheckForURIChange.
            /// </summary>
            internal bool baseProperty = false;
            /// <summary>
            /// Starts true in the constructor, so a fresh slot reports its default as present.
            /// </summary>
            internal bool exists = false;

            /// <summary>
            /// The URI name equals the canonical name for slots that have no separate URI spelling.
            /// </summary>
            internal CacheProperty(String name, Object defaultValue, bool baseProperty)
                : this(name, name, defaultValue, baseProperty)
            {
            }

            internal CacheProperty(String name, String uriName, Object defaultValue, bool baseProperty)
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "CacheProperty_ctor(String,String,Object,bool)");
                // Stored as given. Matching against it in FindCacheProperty is case-sensitive.
                this.name = name;
                // A null URI name falls back to the canonical name, so every slot has a key for
                // destProps.
                this.uriName = (uriName == null) ? name : uriName;
                // The slot starts holding its default, so GetCachedValue returns it before any
                // set.
                this.value = defaultValue;
                this.defaultValue = defaultValue;
                this.baseProperty = baseProperty;
                // A slot is present from construction until Clear.
                this.exists = true;
                if (tc.EntryEnabled) Tr.Exit(tc, "CacheProperty_ctor(String,String,Object,bool)");
            }

            internal Object Value
            {
                // There is no getter, so readers use the value field directly. Any assignment,
                // null included, marks the slot present.
                set
                {
                    if (tc.EntryEnabled) Tr.Entry(tc, "Value,get()");
                    if (tc.DebugEnabled) Tr.Debug(tc, "setValue(Object)", value);
                    // Null is accepted and stored like any other value.
                    this.value = value;
                    if (tc.EntryEnabled) Tr.Exit(tc, "Value,get()");
                    // Set after the value, with no lock, so a concurrent reader can see the new
                    // value with the old flag.
                    exists = true;
                }
            }

            /// <summary>
            /// Leaves name, uriName and defaultValue unchanged, so a later set revives the slot
            /// under the same keys.
            /// </summary>
            internal void Clear()
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Clear()");
                // GetCachedValue returns null for a cleared slot whether or not this runs, because
                // it tests exists first.
                value = null;
                exists = false;
                if (tc.EntryEnabled) Tr.Exit(tc, "Clear()");
            }
        } // CacheProperty
        #endregion

    } // WmqDestination
} // namespace
