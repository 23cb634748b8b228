/*
 * Builds connections to an IBM MQ queue manager for the XMS layer. It chooses between a V7-style
 * WmqConnection built over the Nmqi MQI and a V6-style connection obtained by reflection from a
 * separately loaded assembly. CreateProviderConnection reads the provider version, connection mode
 * and broker settings from the connection properties, then takes one of three paths: a direct
 * path, auto-detection (try V7 first, then confirm it with CheckConnectionV7Capable and
 * CheckBrokerStatus), or the major version the caller asked for. The constructor must run first,
 * because it creates propertyStore, from which the nmqiEnvironment field is fetched again before
 * CCDT detection and before each V7 connection. MapFromCanonical and GetCanonicalKey translate
 * property values and keys through the propertyValidators table.
 */
using System;
using System.Collections;
using System.Reflection;
using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Provider;
using IBM.WMQ;



namespace IBM.XMS.Client.WMQ
{

    public partial class WmqConnectionFactory : WmqPropertyContext, ProviderConnectionFactory
    {

        /// <summary>
        /// The name of the type which creates V6 connections. It lives in a separate
        /// assembly which is loaded when a V6 connection is required.
        /// </summary>
        private const string IBM_WMQ_V6_CONNECTION_WRAPPER =
            "IBM.XMS.WMQ.XmsWmqV6ConnectionWrapper";

        /// <summary>
        /// Values of the XMSC_WMQ_CONNECTION_MODE property
        /// </summary>
        private const int CONN_MODE_BINDINGS = 0;
        /// <summary>
        /// Client mode is also the target of the bindings-then-client retry when a bindings attempt
        /// fails with one of the four reason codes handled in CreateProviderConnection.
        /// </summary>
        private const int CONN_MODE_CLIENT = 1;
        /// <summary>
        /// Both direct modes (2 and 4) skip provider-version handling: CreateProviderConnection
        /// sets the version property to "7" and passes them to CreateDirectConnection.
        /// </summary>
        private const int CONN_MODE_DIRECT_TCPIP = 2;
        private const int CONN_MODE_DIRECT_HTTP = 4;
        /// <summary>
        /// Mode 5 is the only value that makes CreateV7ProviderConnection ask for
        /// MQI_UNMANAGED_CLIENT.
        /// </summary>
        private const int CONN_MODE_CLIENT_UNMANAGED = 5;
        /// <summary>
        /// Mode 8 is never passed on as is. CreateProviderConnection rewrites the caller's property
        /// to CONN_MODE_BINDINGS, remembers the request in useBTC, and may later switch the
        /// property to CONN_MODE_CLIENT.
        /// </summary>
        private const int CONN_MODE_BINDINGS_THEN_CLIENT = 8;

        /// <summary>
        /// Kinds of MQI requested from the NmqiEnvironment
        /// </summary>
        private const int MQI_BINDINGS = 0;
        /// <summary>
        /// Passed to NmqiEnvironment.GetMQI to choose which MQI implementation a V7 connection runs
        /// over.
        /// </summary>
        private const int MQI_UNMANAGED_CLIENT = 1;
        private const int MQI_MANAGED_CLIENT = 2;



        //The instance of NmqiEnvironment which is used to call functions on the MQI
        private IBM.WMQ.Nmqi.NmqiEnvironment nmqiEnvironment = null;



        /// <summary>
        /// Constructor for a new WMQConnectionFactory, this sets the WMQ defaults and then
        /// overrides any defaults which have been supplied by the user
        /// </summary>
        /// 
        /// <param name="props">
        /// An XMSPropertyContext containing the configuration
        /// which is to be used when constructing this ConnectionFactory.
        /// </param>

        public WmqConnectionFactory(XmsPropertyContext props) :
            base(props, propertyValidators)
        {
            // Runs after the base constructor has taken props and propertyValidators.
            // InitialiseWMQConnectionFactory then creates propertyStore, which
            // CreateProviderConnection and CreateV7ProviderConnection need in order to obtain an
            // NmqiEnvironment.
            if (tc.EntryEnabled)
                Tr.Entry(tc, "WmqConnectionFactory_ctor()");

            InitialiseWMQConnectionFactory();

            if (tc.EntryEnabled)
                Tr.Exit(tc, "WmqConnectionFactory_ctor()");

        }//end WMQConnectionFactory(XMSPropertyContext)



        /// <summary>
        /// Creates the single WmqPropertyHandler held in propertyStore and reused by every Nmqi
        /// environment this factory fetches. An NmqiException from its construction becomes an
        /// XMSException with message XMSCMQ0002, whose linked MQException keeps the original
        /// completion and reason codes.
        /// </summary>
        private void InitialiseWMQConnectionFactory()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "InitialiseWMQConnectionFactory()");

            // The outer try/finally makes sure the exit trace is written on both the success and
            // the failure path.
            try
            {
                try
                {
                    //We create one property handler and then use this if we go through to the MQI client
                    propertyStore = new WmqPropertyHandler();

                }
                catch (IBM.WMQ.Nmqi.NmqiException e)
                {
                    XMSException returnException = (XMSException)XMSErrUtils.NewException(typeof(XMSException),
                                              "XMSCMQ0002",
                                              new Object[] {
                                              "NmqiEnvironment.GetInstance(WmqPropertyHandler)" },
                                              null, null);
                    IBM.WMQ.MQException wmqExceptionTemp = new MQException(e.CompCode, e.Reason, e);

                    returnException.LinkedException = wmqExceptionTemp;

                    if (tc.DebugEnabled)
                        Tr.Exception(tc, returnException);

                    throw returnException;
                }

            }//end try
            finally
            { if(tc.EntryEnabled) Tr.Exit(tc, "InitialiseWMQConnectionFactory()"); }

        }//end initialiseWMQConnectionFactory



        /// <summary>
        /// Returns a new instance of a WMQConnection
        /// <br> Depending on the connection mode and the provider version a V7 or V6 connection
        /// is created; when the provider version is unspecified the queue manager level is detected.
        /// </summary>
        /// <param name="connectionProps">connection overrides</param>
        public ProviderConnection CreateProviderConnection(XmsPropertyContext connectionProps)
        {
            ProviderConnection returnedConnection = null;

            if (tc.EntryEnabled)
                Tr.Entry(tc, "CreateProviderConnection(XmsPropertyContext)");

            //check if the client channel table is in place.
            bool isCCDTSet = false;

            try
            {
                String providerVersion;
                // The caller's connectionProps is changed along the way: XMSC_WMQ_PROVIDER_VERSION
                // is overwritten with "7" or "6", and XMSC_WMQ_CONNECTION_MODE may be rewritten. A
                // context that requested mode 8 therefore holds mode 0 or 1 after one call.
                providerVersion = connectionProps.GetStringProperty("XMSC_WMQ_PROVIDER_VERSION");

                int connModeProp = connectionProps.GetIntProperty("XMSC_WMQ_CONNECTION_MODE");
                // CheckBrokerStatus treats a brokerVersion of 0 or -1 as omitted. A value of 1
                // together with a non-blank XMSC_WMQ_BROKER_QMGR forces a V6 request when no
                // provider version was given.
                int brokerVersion = connectionProps.GetIntProperty("brokerVersion");
                String brokerQMgr = connectionProps.GetStringProperty("XMSC_WMQ_BROKER_QMGR");

                // A missing version becomes the string "unspecified", so the checks below compare
                // strings and never see null.
                if (providerVersion == null)
                    providerVersion = "unspecified";


                // Get override provider version (set by the application) and validate it
                string overrideProviderVersion = propertyStore.GetStringProperty("XMSC_WMQ_OVERRIDEPROVIDERVERSION");
                // The environment must exist before CheckCCDTStatus, which reads MQSERVER and
                // MQCHLLIB through nmqiEnvironment.Cfg.
                nmqiEnvironment = IBM.WMQ.Nmqi.NmqiFactory.GetInstance(propertyStore);
                // isCCDTSet is computed from this factory's own properties, not from
                // connectionProps, and only the V6 creation calls use it.
                isCCDTSet = CheckCCDTStatus();

                // The override from the factory's property store takes precedence over the
                // connection's provider version, but only when it is non-empty and passes the
                // validator for XMSC_WMQ_PROVIDER_VERSION.
                if ((null != overrideProviderVersion) && (overrideProviderVersion.Length != 0))
                {

                    bool validateOverrideProviderVersion = false;
                    XMSException overrideValidationException = null;

                    // ValidateProperty can reject a value by returning false or by throwing. Both
                    // cases leave validateOverrideProviderVersion false, and a thrown exception is
                    // kept so it can be linked.
                    try
                    {
                        validateOverrideProviderVersion = ValidateProperty("XMSC_WMQ_PROVIDER_VERSION", overrideProviderVersion);
                    }
                    catch (XMSException e)
                    {
                        overrideValidationException = e;
                    }

                    if (validateOverrideProviderVersion)
                    {
                        // A valid override replaces the version for every branch below. This
                        // includes the broker-based V6 choice, which only applies while the
                        // version is still "unspecified".
                        providerVersion = overrideProviderVersion;
                    }
                    else
                    { 
                        // An invalid override leaves providerVersion as it was. The INVALID_VALUE
                        // exception is only built and traced, so creation goes on with the
                        // connection's own setting.
                        XMSException ovEx =  
                                (XMSException) XMSErrUtils.NewException(typeof(XMSException),
                                                  "INVALID_VALUE_CWSMQ0003",
                                                  new Object[] { "XMSC_WMQ_PROVIDER_VERSION", overrideProviderVersion }, null, null);

                        ovEx.LinkedException = overrideValidationException;

                        if (tc.DebugEnabled)
                            Tr.Exception(tc, ovEx);
                    }
                }

                if (providerVersion.Equals("unspecified") && brokerVersion == 1 && brokerQMgr != null && !brokerQMgr.Trim().Equals(""))
                {
                    providerVersion = "6.0.0.0";
                    if (tc.EntryEnabled)
                    {
                        Tr.Debug(tc, "BrokerVersion = " + brokerVersion + ", BrokerQMgr = " + brokerQMgr);
                        Tr.Debug(tc, "Provider Version is now updated to :" + providerVersion);
                    }
                }
                bool useBTC = false;
                // Bindings-then-client is resolved here rather than in the connection creators.
                // The first attempt always runs in bindings mode, and the V6 and V7 creation
                // branches below retry once in client mode when useBTC is set and the failure
                // carries a qualifying reason code.
                if (connModeProp == CONN_MODE_BINDINGS_THEN_CLIENT)
                {
                    useBTC = true;
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "Use BindingsthenClient connection mode :" + useBTC);
                    }
                    //Set it to bindings and then if we fail with connection
                    //reason code we will recreate the connection in client mode.
                    connectionProps.SetIntProperty("XMSC_WMQ_CONNECTION_MODE", CONN_MODE_BINDINGS);
                }

                // Direct modes are checked before the provider version, so any configured version
                // or override is ignored for them.
                if (connModeProp == CONN_MODE_DIRECT_HTTP ||
                    connModeProp == CONN_MODE_DIRECT_TCPIP)
                {
                    //Direct, so create the appropriate Direct connection and hope the version matches
                    if (tc.DebugEnabled)
                        Tr.Info(tc, "CreateProviderConnection(XmsPropertyContext)", "Direct IP connection required");

                    connectionProps.SetStringProperty("XMSC_WMQ_PROVIDER_VERSION", "7");
                    returnedConnection = CreateDirectConnection(connectionProps);

                }//end connection is direct
                else if (providerVersion.Equals("unspecified"))
                {
                    if (tc.DebugEnabled)
                        Tr.Info(tc, "CreateProviderConnection(XmsPropertyContext)",
                            "ProviderVersion is unset or set to \'unspecified\' - auto-detecting QM level.");

                    // Auto-detection always starts with a V7 connection. If that connection then
                    // fails the capability checks, it is closed and replaced with a V6 one.
                    returnedConnection = null;

                    try
                    {
                        // The property is set before the attempt so the V7 connection is created
                        // with version "7" even though the caller left it unspecified.
                        connectionProps.SetStringProperty("XMSC_WMQ_PROVIDER_VERSION", "7");
                        returnedConnection = CreateV7ProviderConnection(connectionProps);
                    }
                    catch (XMSException e)
                    {

                        if (tc.DebugEnabled)
                            Tr.Exception(tc, e);

                        // Without bindings-then-client, a V7 connection error is final.
                        // Auto-detection falls back to V6 only when a V7 connection was made but
                        // failed the checks below, not when the attempt itself failed.
                        if (useBTC == false)
                        {
                            throw e;
                        }

                        //Get the reason code.
                        int reasonCode = 0;
                        // The reason code comes from the linked exception.
                        // CreateV7ProviderConnection links an MQException for Nmqi failures. Any
                        // other link type, or no link, leaves reasonCode at 0, which reaches the
                        // default case and rethrows.
                        Exception exp = e.LinkedException;
                        if (exp is IBM.WMQ.Nmqi.NmqiException)
                        {
                            reasonCode = ((IBM.WMQ.Nmqi.NmqiException)exp).Reason;
                        }
                        else if (exp is MQException)
                        {
                            reasonCode = ((MQException)exp).Reason;
                        }

                        // Only these four reason codes trigger the client retry. For example, a
                        // bindings attempt that fails with MQRC_Q_MGR_NOT_AVAILABLE switches the
                        // caller's connection mode to client and tries V7 once more.
                        switch (reasonCode)
                        {
                            case MQC.MQRC_Q_MGR_NAME_ERROR:
                            case MQC.MQRC_Q_MGR_NOT_AVAILABLE:
                            case MQC.MQRC_MODULE_NOT_FOUND:
                            case MQC.MQRC_HOST_NOT_AVAILABLE:
                                {
                                    connectionProps.SetIntProperty("XMSC_WMQ_CONNECTION_MODE", CONN_MODE_CLIENT);
                                    // This retry has no handler of its own, so if client mode also
                                    // fails, its XMSException leaves CreateProviderConnection.
                                    returnedConnection = CreateV7ProviderConnection(connectionProps);
                                    break;
                                }
                            default:
                                {
                                    //Fail as normal.
                                    throw e;
                                }

                        }
                    }

                    // Both checks must pass to keep the V7 connection, and CheckBrokerStatus runs
                    // only when CheckConnectionV7Capable returned true. A false result from
                    // CheckBrokerStatus, meaning the pub/sub mode is compat or disabled, is enough
                    // to switch to V6. The explicit-V7 branch passes true as the third argument,
                    // whereas this call passes false.
                    if ((null != returnedConnection) &&
                        (CheckConnectionV7Capable((WmqConnection)returnedConnection, providerVersion, false) &&
                         CheckBrokerStatus((WmqConnection)returnedConnection, brokerVersion)))
                    {

                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "CreateProviderConnection(XmsPropertyContext)", "Retaining connection for V7 QM.");
                        //We keep this connection
                    }
                    else
                    {

                        if (tc.DebugEnabled)
                            Tr.Info(tc, "CreateProviderConnection(XmsPropertyContext)", "Creating V6 QM.");

                        //Close any open V7 connection.
                        if (returnedConnection != null)
                            returnedConnection.Close();
                        // The version is set to "6" before the V6 wrapper is called. The
                        // connection mode stays as the V7 attempt left it, which is client if the
                        // bindings-then-client retry took place.
                        connectionProps.SetStringProperty("XMSC_WMQ_PROVIDER_VERSION", "6");

                        returnedConnection = CreateV6ProviderConnection(connectionProps, isCCDTSet);
                    }
                }//end qm level is unknown
                else
                {
                    //Split the provider version string into its values
                    //separator value is a dot
                    char[] sep = { '.' };
                    String[] providerElements = providerVersion.Split(sep, StringSplitOptions.RemoveEmptyEntries);


                    if (providerElements.Length == 0)
                    {
                        FFDCFilter.WriteFFST("CreateProviderConnection(XmsPropertyContext)",
                               "XT001002",
                               null,
                               //Note that this should never hit as the validator code checks for an empty string
                               new object[] { new Exception("Provider version Validator is broken") });

                    }//end check for dodgy split



                    // The default of 6 means a first element that is not a number, such as the
                    // "abc" in "abc.1", is recorded with an FFST and then handled as a V6 request.
                    int firstElem = 6;

                    try
                    {
                        firstElem = Convert.ToInt32(providerElements[0].Trim());
                    }
                    catch (Exception nfe)
                    {

                        if (tc.DebugEnabled)
                            Tr.Exception(tc, nfe);

                        FFDCFilter.WriteFFST("CreateProviderConnection(XmsPropertyContext)",
                               "XT001009",
                               null,
                               new object[] { "First Provider Element = ", providerElements[0], nfe });

                    }//end NumberFormatException


                    // Any major version of 7 or above, for example 8, is treated as a V7 request.
                    // Unlike the unspecified path, no later check switches it to V6.
                    if (firstElem >= 7)
                    {

                        // Records whether the V7 failure qualifies for the bindings-then-client
                        // retry. It starts false, so any reason outside the listed four leads to a
                        // rethrow.
                        bool needConnModeChangeControl = false;
                        //We want a V7 style connection
                        try
                        {
                            connectionProps.SetStringProperty("XMSC_WMQ_PROVIDER_VERSION", "7");
                            returnedConnection = CreateV7ProviderConnection(connectionProps);
                        }
                        catch (XMSException e)
                        {

                            if (tc.DebugEnabled)
                                Tr.Exception(tc, e);

                            if (useBTC == false)
                            {
                                throw e;
                            }

                            //Get the reason code.
                            Exception exp1 = e.LinkedException;
                            if (exp1 is MQException || exp1 is IBM.WMQ.Nmqi.NmqiException)
                            {
                                int reasonCode1 = ((MQException)exp1).Reason;
                                switch (reasonCode1)
                                {
                                    case MQC.MQRC_Q_MGR_NAME_ERROR:
                                    case MQC.MQRC_Q_MGR_NOT_AVAILABLE:
                                    case MQC.MQRC_HOST_NOT_AVAILABLE:
                                    case MQC.MQRC_MODULE_NOT_FOUND:
                                        {
                                            needConnModeChangeControl = true;
                                            break;
                                        }
                                }
                            }

                            if (exp1 is IBM.WMQ.Nmqi.NmqiException)
                            {
                                int reasonCode1 = ((IBM.WMQ.Nmqi.NmqiException)exp1).Reason;
                                switch (reasonCode1)
                                {
                                    case MQC.MQRC_Q_MGR_NAME_ERROR:
                                    case MQC.MQRC_Q_MGR_NOT_AVAILABLE:
                                    case MQC.MQRC_HOST_NOT_AVAILABLE:
                                    case MQC.MQRC_MODULE_NOT_FOUND:
                                        {
                                            needConnModeChangeControl = true;
                                            break;
                                        }
                                }
                            }

                            // A qualifying code switches connectionProps to client mode and
                            // retries V7 exactly once. Any other failure is rethrown as the
                            // original XMSException.
                            if (needConnModeChangeControl == true)
                            {
                                connectionProps.SetIntProperty("XMSC_WMQ_CONNECTION_MODE", CONN_MODE_CLIENT);
                                returnedConnection = CreateV7ProviderConnection(connectionProps);
                            }
                            else
                            {
                                throw e;
                            }
                        }

                        // CheckConnectionV7Capable is evaluated whenever a connection exists,
                        // before tc.DebugEnabled, so it runs even with tracing off. Its result
                        // only decides whether the debug line is written.
                        if ((null != returnedConnection) &&
                            (CheckConnectionV7Capable((WmqConnection)returnedConnection, providerVersion, true) &&
                             tc.DebugEnabled))
                        {

                            Tr.Debug(tc, "CreateProviderConnection(XmsPropertyContext) - ProviderVersion set to request V7 CF; returning new V7 CF");
                        }
                    }//end V7 object requested
                    else
                    {
                        //We either have a V6 string, or an incomplete string
                        try
                        {
                            // Major versions below 7 land here, as do first elements that could
                            // not be parsed. The V6 wrapper receives the isCCDTSet value computed
                            // from the factory's properties.
                            connectionProps.SetStringProperty("XMSC_WMQ_PROVIDER_VERSION", "6");
                            returnedConnection = CreateV6ProviderConnection(connectionProps, isCCDTSet);
                        }
                        catch (XMSException e)
                        {

                            if (tc.DebugEnabled)
                                Tr.Exception(tc, e);

                            if (useBTC == false)
                            {
                                throw e;
                            }

                            // The same rule as the V7 branch applies: one client-mode attempt for
                            // the four listed reason codes, otherwise the original exception is
                            // rethrown.
                            bool needConnModeChangeControl = false;

                            //Get the reason code.
                            Exception exp2 = e.LinkedException;
                            if (exp2 is MQException || exp2 is IBM.WMQ.Nmqi.NmqiException)
                            {
                                int reasonCode2 = ((MQException)exp2).Reason;
                                switch (reasonCode2)
                                {
                                    case MQC.MQRC_Q_MGR_NAME_ERROR:
                                    case MQC.MQRC_Q_MGR_NOT_AVAILABLE:
                                    case MQC.MQRC_HOST_NOT_AVAILABLE:
                                    case MQC.MQRC_MODULE_NOT_FOUND:
                                        {
                                            needConnModeChangeControl = true;
                                            break;
                                        }
                                }
                            }

                            if (exp2 is IBM.WMQ.Nmqi.NmqiException)
                            {
                                int reasonCode2 = ((IBM.WMQ.Nmqi.NmqiException)exp2).Reason;
                                switch (reasonCode2)
                                {
                                    case MQC.MQRC_Q_MGR_NAME_ERROR:
                                    case MQC.MQRC_Q_MGR_NOT_AVAILABLE:
                                    case MQC.MQRC_HOST_NOT_AVAILABLE:
                                    case MQC.MQRC_MODULE_NOT_FOUND:
                                        {
                                            needConnModeChangeControl = true;
                                            break;
                                        }
                                }
                            }


                            if (needConnModeChangeControl == true)
                            {
                                connectionProps.SetIntProperty("XMSC_WMQ_CONNECTION_MODE", CONN_MODE_CLIENT);
                                // The retry keeps the version property at "6" as set above, so it
                                // also produces a V6 connection.
                                returnedConnection = CreateV6ProviderConnection(connectionProps, isCCDTSet);
                            }
                            else
                            {
                                throw e;
                            }
                        }
                    }
                } //End Of Else
            }
            finally       
            {
                // The exit trace sits in finally so it is written whether a connection is returned
                // or an exception escapes any branch above.
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "CreateProviderConnection(XmsPropertyContext)");
            }
            return returnedConnection;

        }//end createConnection(PropertyContext)


        /// <summary>
        /// Decides whether a client channel definition table may be in use, reading this factory's
        /// properties. Bindings mode always gives false. Otherwise the flag starts true only when
        /// host, channel and port are exactly "localhost", "SYSTEM.DEF.SVRCONN" and 1414. With
        /// those values and no XMSC_WMQ_CCDTURL, it stays true only if MQSERVER, or failing that
        /// MQCHLLIB, is set. Example: client mode, those defaults, no URL and neither variable set
        /// gives false; port 1415 gives false without consulting either variable.
        /// </summary>
        private bool CheckCCDTStatus()
        {
            // Get the value of the connection mode property, if it's
            // bindings they can't specifiy a ccdt url in the CF.
            int connaModeStringValue = GetIntProperty("XMSC_WMQ_CONNECTION_MODE");

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "Checking CCDT Status");
            }
            bool clientChannelTableIsSet = false;

            if (connaModeStringValue != CONN_MODE_BINDINGS)
            {

                // A channel table can only be in use when host, channel and port
                // are left at their defaults.
                String hostname = GetStringProperty("XMSC_WMQ_HOST_NAME");
                String channel = GetStringProperty("XMSC_WMQ_CHANNEL");
                int port = GetIntProperty("XMSC_WMQ_PORT");
                // String != compares contents, with case counting, so a host of "LOCALHOST" counts
                // as non-default and gives false.
                if ((hostname != "localhost") ||
                    (channel != "SYSTEM.DEF.SVRCONN") ||
                    (port != 1414))
                {
                    clientChannelTableIsSet = false;
                }
                else
                {
                    clientChannelTableIsSet = true;
                }
            }

            String clientChannelTableProp;

            // An empty URL is treated the same as none. A non-empty URL leaves the flag as the
            // host, channel and port test set it.
            clientChannelTableProp = GetStringProperty("XMSC_WMQ_CCDTURL");

            if (clientChannelTableProp != null && clientChannelTableProp.Length == 0)
            {
                clientChannelTableProp = null;
            }
            else if (clientChannelTableProp != null)
            {
                if (clientChannelTableIsSet)
                {
                    clientChannelTableIsSet = true;
                }
            }

            // The environment lookup happens only for non-bindings modes with no URL and a flag
            // that is already true. It can turn true into false but never false into true.
            if (clientChannelTableProp == null &&
                connaModeStringValue != CONN_MODE_BINDINGS)
            {
                if (clientChannelTableIsSet)
                {
                    /*
                     * set the client channel table from properties.
                     */
                    clientChannelTableProp =
                        nmqiEnvironment.Cfg.GetStringValue(MQClientCfg.ENV_MQSERVER);
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "Environment Variable MQSERVER set to :" + clientChannelTableProp);
                    }
                    if (clientChannelTableProp == null)
                    {
                        clientChannelTableProp =
                            nmqiEnvironment.Cfg.GetStringValue(MQClientCfg.ENV_MQCHLLIB);

                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "Environment Variable MQCHLLIB set to :" + clientChannelTableProp);
                        }

                        if (clientChannelTableProp == null)
                        {
                            clientChannelTableIsSet = false;
                        }
                    }
                }
            }

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "Checking CCDT Status is:" + clientChannelTableIsSet);
            }

            return clientChannelTableIsSet;
        }

        /// <summary>
        /// Decides whether the connected queue manager should be used for V7 publish/subscribe.
        /// brokerVersion 0 or -1 returns true at once. Otherwise the queue named by the
        /// connection's XMSC_WMQ_BROKER_CONTROLQ is opened for output; if that open fails, the
        /// result is also true. If it opens, MQIA_PUBSUB_MODE is inquired on the queue manager:
        /// MQPSM_COMPAT or MQPSM_DISABLED gives false, and any other mode gives true. Exceptions
        /// are traced and rethrown.
        /// </summary>
        private bool CheckBrokerStatus(
            WmqConnection connection,
            int brokerVersion)
        {

            if (tc.EntryEnabled)
                Tr.Entry(tc, "CheckBrokerStatus(WmqConnection,int)");

            bool suitableForV7PubSub = true;

            if (brokerVersion == 0 ||
                brokerVersion == -1)
            {
                //omitted so ok for pubsub
                suitableForV7PubSub = true;

            }
            else
            {
                //use the queue manager's publish/subscribe mode to determine if V7 pubsub can be used.
                String brokerControlQueue = null;
                try
                {
                    // The property read has its own handler so its failure is traced and rethrown
                    // before any MQI handle is opened.
                    brokerControlQueue = connection.GetStringProperty("XMSC_WMQ_BROKER_CONTROLQ");
                }
                catch (XMSException e)
                {
                    if (tc.DebugEnabled)
                        Tr.Exception(tc, e);

                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "CheckBrokerStatus(WmqConnection,int)");

                    throw e;
                }

                try
                {
                    int compCode = 0;
                    int reason = 0;

                    // The MQI, environment and handle all come from the connection under test, so
                    // the checks run on the same queue manager connection that the caller then
                    // keeps or closes.
                    IBM.WMQ.Nmqi.NmqiMQ mqi = connection.GetNmqiMq;
                    IBM.WMQ.Nmqi.NmqiEnvironment env = connection.GetNmqiEnvironment;
                    IBM.WMQ.Nmqi.Hconn nmqiHconn = connection.GetHconn();

                    //try to open queue
                    IBM.WMQ.MQObjectDescriptor objDesc = env.NewMQOD();
                    objDesc.ObjectName = brokerControlQueue;
                    // MQOO_OUTPUT requires that the control queue can be put to, and
                    // MQOO_FAIL_IF_QUIESCING makes the open fail if the queue manager is
                    // quiescing.
                    int openOptions = IBM.WMQ.MQC.MQOO_OUTPUT + IBM.WMQ.MQC.MQOO_FAIL_IF_QUIESCING;
                    IBM.WMQ.Nmqi.Phobj phobj = env.NewPhobj();
                    mqi.MQOPEN(nmqiHconn, ref objDesc, openOptions, phobj, out compCode, out reason);

                    // A warning completion counts as opened, and the control queue handle in phobj
                    // is closed at the end of this block.
                    if (compCode == IBM.WMQ.MQC.MQCC_OK || compCode == IBM.WMQ.MQC.MQCC_WARNING)
                    {
                        //If opened, open the queue manager and inquire its pubsub mode
                        IBM.WMQ.MQObjectDescriptor qmgrObjDesc = env.NewMQOD();
                        qmgrObjDesc.ObjectType = IBM.WMQ.MQC.MQOT_Q_MGR;
                        // The queue manager object is opened only with MQOO_INQUIRE, which is all
                        // the following MQINQ needs.
                        int openOptions2 = IBM.WMQ.MQC.MQOO_INQUIRE;
                        IBM.WMQ.Nmqi.Phobj phobj3 = env.NewPhobj();
                        mqi.MQOPEN(nmqiHconn, ref qmgrObjDesc, openOptions2, phobj3, out compCode, out reason);

                        if (compCode == IBM.WMQ.MQC.MQCC_OK || compCode == IBM.WMQ.MQC.MQCC_WARNING)
                        {
                            // inquire the attributes on the open handle
                            IBM.WMQ.Nmqi.Hobj hobj3 = phobj3.HOBJ;

                            // One selector and a one-element integer array suffice because only
                            // MQIA_PUBSUB_MODE is requested. No character attributes are asked
                            // for, hence the zero length and empty byte array.
                            int[] selectors3 = new int[1];
                            selectors3[0] = IBM.WMQ.MQC.MQIA_PUBSUB_MODE;

                            int[] intAttr3 = new int[1];
                            mqi.MQINQ(nmqiHconn, hobj3, selectors3.Length, selectors3, intAttr3.Length, intAttr3, 0, new byte[0], out compCode, out reason);
                            // Success of the inquiry is judged by the reason code MQRC_NONE rather
                            // than by the completion code.
                            if (reason == IBM.WMQ.MQC.MQRC_NONE)
                            {
                                int psMode = intAttr3[0];
                                //V7 pubsub is not used when pubsubmode is compat or disabled
                                if (psMode == IBM.WMQ.MQC.MQPSM_COMPAT || psMode == IBM.WMQ.MQC.MQPSM_DISABLED)
                                {
                                    suitableForV7PubSub = false;
                                }
                                else
                                {
                                    suitableForV7PubSub = true;
                                }
                                if (tc.DebugEnabled)
                                {
                                    Tr.Debug(tc, "CheckBrokerStatus() - Final BrokerVer results", new Object[]
                                                                                   {"psMode", psMode,
			                        				                     "suitableForV7PubSub",suitableForV7PubSub });
                                }

                                mqi.MQCLOSE(nmqiHconn, phobj3, IBM.WMQ.MQC.MQCO_NONE, out compCode, out reason);
                            }
                            else
                            {
                                //close if we failed inq on open
                                mqi.MQCLOSE(nmqiHconn, phobj3, 0, out compCode, out reason);
                                MQException mqex = null;
                                if (env.LastException != null)
                                    mqex = new MQException(compCode, reason, env.LastException);
                                else
                                    mqex = new MQException(compCode, reason);


                                XMSException xmsex =
                                    ((XMSException)XMSErrUtils.NewException(typeof(XMSException),
                                                                                   "XMSCMQ0002",
                                                                                   new Object[] {
                                                                                     "MQINQ"},
                                                                                   null, null));
                                xmsex.LinkedException = mqex;
                            }
                        }
                        else
                        {
                            MQException mqex = null;
                            if (env.LastException != null)
                                mqex = new MQException(compCode, reason, env.LastException);
                            else
                                mqex = new MQException(compCode, reason);


                            XMSException xmsex =
                                ((XMSException)XMSErrUtils.NewException(typeof(XMSException),
                                                                               "XMSCMQ0002",
                                                                               new Object[] {
                                                                                 "MQOPEN"},
                                                                               null, null));
                            xmsex.LinkedException = mqex;
                        }
                        openOptions = IBM.WMQ.MQC.MQCO_NONE;
                        // The control queue is closed only after the queue manager steps,
                        // whichever way they ended.
                        mqi.MQCLOSE(nmqiHconn, phobj, openOptions, out compCode, out reason);
                    }

                    else
                    {
                        //unable to open the broker control queue;
                        //resume default handling of publish requests.
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "CheckBrokerStatus() - Unable to open the broker control queue");
                        }
                        // Failing to open the control queue is not an error: the result stays
                        // true, so CreateProviderConnection keeps a V7 connection that passed the
                        // capability check.
                        suitableForV7PubSub = true;
                    }
                }
                catch (Exception e)
                {
                    if (tc.DebugEnabled)
                        Tr.Exception(tc, e);

                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "CheckBrokerStatus", connection);

                    throw e;
                }

            }//end Else case (connection property not omitted)

            if (tc.EntryEnabled)
                Tr.Exit(tc, "CheckBrokerStatus", connection);
            return suitableForV7PubSub;
        }


        /// <summary>
        /// Builds a WmqConnection over an MQI chosen from the connection mode. Every failure leaves
        /// as an XMSException. An XMSException passes through unchanged; an NmqiException is
        /// wrapped with a linked MQException carrying its codes; socket, MQ and other exceptions
        /// are wrapped with message EXCEPTION_RECEIVED_CWSMQ0006. CreateProviderConnection reads
        /// reason codes from that linked exception.
        /// </summary>
        protected ProviderConnection CreateV7ProviderConnection(XmsPropertyContext connectionProps)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CreateV7ProviderConnection(XmsPropertyContext)");

            try
            {

                int connMode = connectionProps.GetIntProperty("XMSC_WMQ_CONNECTION_MODE");
                String host = connectionProps.GetStringProperty("XMSC_WMQ_HOST_NAME");


                // During a bindings-then-client retry this receives client mode, because the
                // caller changed the property before calling again.
                LoadMqiCommonServices(connMode);


                TraceConnectionInfo(connMode, host);


                // The field is overwritten on every V7 attempt, so it is state shared across calls
                // rather than held per connection. The new WmqConnection is given this same
                // instance.
                nmqiEnvironment = IBM.WMQ.Nmqi.NmqiFactory.GetInstance(propertyStore);

                int nmqiPC = -1;

                int moConnMode = connectionProps.GetIntProperty("XMSC_WMQ_CONNECTION_MODE");
                // Example: mode 0 selects MQI_BINDINGS and 5 selects MQI_UNMANAGED_CLIENT. Mode 1
                // and any other value, including the direct modes, select MQI_MANAGED_CLIENT.
                if (moConnMode == CONN_MODE_BINDINGS)
                {
                    nmqiPC = MQI_BINDINGS;
                }
                else if (moConnMode == CONN_MODE_CLIENT)
                {
                    nmqiPC = MQI_MANAGED_CLIENT;
                }
                else if (moConnMode == CONN_MODE_CLIENT_UNMANAGED)
                {
                    nmqiPC = MQI_UNMANAGED_CLIENT;
                }
                else
                {
                    nmqiPC = MQI_MANAGED_CLIENT;
                }

                IBM.WMQ.Nmqi.NmqiMQ nmqiMQ = null;

                try
                {
                    // A GetMQI failure becomes XMSFMQ6312 with a linked MQException holding the
                    // Nmqi completion and reason codes. The XMSException handler below rethrows it
                    // unchanged, so the caller's bindings-then-client logic can read the reason
                    // from the link.
                    nmqiMQ = nmqiEnvironment.GetMQI(nmqiPC);
                }
                catch (IBM.WMQ.Nmqi.NmqiException mqe)
                {

                    if (tc.DebugEnabled)
                        Tr.Exception(tc, mqe);

                    //throw this exception
                    XMSException ex = (XMSException)
                    (XMSErrUtils.NewException(typeof(XMSException),
                                      "XMSFMQ6312", null, null, this, tc, null));

                    IBM.WMQ.MQException wllex =
                        new MQException(mqe.CompCode, mqe.Reason, mqe);
                    ex.LinkedException = wllex;
                    throw ex;
                }

                // The credentials are read here only for tracing, with the password always shown
                // as "****".
                String userName = connectionProps.GetStringProperty("XMSC_USERID");
                String password = connectionProps.GetStringProperty("XMSC_PASSWORD");

                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "CreateConnection(String, String): userName = " +
                            (userName == null ? "<null>" : userName));
                    Tr.Debug(tc, "CreateConnection(String, String): password = " +
                            (password == null ? "<null>" : "****"));
                }


                //Now we can create the new connection

                //We pass back a ProviderConnection object which lets the XMS context do the conversion itself
                return new WmqConnection(nmqiEnvironment, nmqiMQ, connectionProps);

            }
            catch (System.Net.Sockets.SocketException e)
            {

                throw (XMSException)XMSErrUtils.NewException(typeof(XMSException),
                                  "EXCEPTION_RECEIVED_CWSMQ0006",
                                  new Object[] { e, "ConnectionFactory.CreateConnection" },
                                  e, this, tc, null);
            }
            catch (IBM.WMQ.MQException mqe)
            {
                throw (XMSException)XMSErrUtils.NewException(typeof(XMSException),
                                  "EXCEPTION_RECEIVED_CWSMQ0006",
                                  new Object[] { mqe, "ConnectionFactory.CreateConnection" },
                                  mqe, null, null, null);
            }
            catch (IBM.WMQ.Nmqi.NmqiException mqe)
            {
                // The Nmqi case sets LinkedException to a new MQException so callers can read the
                // reason as an MQException, whereas the other wrappers set no link explicitly.
                IBM.WMQ.MQException wllex =
                        new MQException(mqe.CompCode, mqe.Reason, mqe);
                XMSException xex = ((XMSException)XMSErrUtils.NewException(typeof(XMSException),
                                  "EXCEPTION_RECEIVED_CWSMQ0006", new Object[] { mqe, "ConnectionFactory.CreateConnection" }, mqe, null, null, null));
                xex.LinkedException = wllex;
                throw xex;
            }
            catch (XMSException mqe)
            {
                // An XMSException is rethrown as is, so one already built above, such as
                // XMSFMQ6312, is not wrapped a second time.
                throw mqe;
            }
            catch (Exception mqe)
            {
                throw (XMSException)XMSErrUtils.NewException(typeof(XMSException),
                                  "EXCEPTION_RECEIVED_CWSMQ0006",
                                  new Object[] { mqe, "ConnectionFactory.CreateConnection" },
                                  mqe, this, tc, null);
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "CreateV7ProviderConnection", connectionProps);
            }

        }//end createV7ProviderConnection(PropertyContext)

        /// <summary>
        /// Obtains a V6-style connection with no compile-time reference. The IBM.XMS.WMQ assembly
        /// is loaded by the full name from XMSClasses, and the wrapper type is resolved with
        /// throwOnError true. Its static GetV6Connection is invoked with userName, password,
        /// connectionProps and isCCDTSet in that order. A missing assembly, type or method
        /// therefore surfaces as an exception wrapped with EXCEPTION_RECEIVED_CWSMQ0006. Being
        /// virtual, it can be overridden by a subclass.
        /// </summary>
        protected internal virtual ProviderConnection CreateV6ProviderConnection(XmsPropertyContext connectionProps, bool isCCDTSet)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "WMQConnectionFactory.createV6ProviderConnection(XMSPropertyContext)");

            String userName = connectionProps.GetStringProperty("XMSC_USERID");
            String password = connectionProps.GetStringProperty("XMSC_PASSWORD");

            try
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "CreateConnection(String, String): userName = " +
                            (userName == null ? "<null>" : userName));
                    Tr.Debug(tc, "CreateConnection(String, String): password = " +
                            (password == null ? "<null>" : "****"));
                }

                int connMode = connectionProps.GetIntProperty("XMSC_WMQ_CONNECTION_MODE");
                String host = connectionProps.GetStringProperty("XMSC_WMQ_HOST_NAME");

                LoadMqiCommonServices(connMode);

                TraceConnectionInfo(connMode, host);

                ProviderConnection v6Connection;

                try
                {
                    //The V6 connection wrapper lives in a separate assembly which is loaded on demand
                    Assembly wrapperAssembly = Assembly.Load(XMSClasses.GetAssemblyFullName("IBM.XMS.WMQ"));
                    Type wrapperType = wrapperAssembly.GetType(IBM_WMQ_V6_CONNECTION_WRAPPER, true);
                    MethodInfo getV6Connection = wrapperType.GetMethod("GetV6Connection");
                    // The target is null because GetV6Connection is invoked as a static method.
                    // The cast requires the returned object to implement ProviderConnection.
                    v6Connection = (ProviderConnection)getV6Connection.Invoke(null,
                        new object[] { userName, password, connectionProps, isCCDTSet });
                }
                catch (System.Net.Sockets.SocketException se)
                {

                    throw (XMSException)XMSErrUtils.NewException(typeof(XMSException),
                                      "EXCEPTION_RECEIVED_CWSMQ0006",
                                      new Object[] { se, "ConnectionFactory.CreateConnection" },
                                      se, this, tc, null);
                }
                catch (IBM.WMQ.MQException mqe)
                {
                    throw (XMSException)XMSErrUtils.NewException(typeof(XMSException),
                                      "EXCEPTION_RECEIVED_CWSMQ0006",
                                      new Object[] { mqe, "ConnectionFactory.CreateConnection" },
                                      mqe, null, null, null);
                }
                catch (XMSException xe)
                {
                    throw xe;
                }
                catch (Exception ex)
                {
                    throw (XMSException)XMSErrUtils.NewException(typeof(XMSException),
                                      "EXCEPTION_RECEIVED_CWSMQ0006",
                                      new Object[] { ex, "ConnectionFactory.CreateConnection" },
                                      ex, this, tc, null);
                }

                return v6Connection;
            }
            catch (Exception e)
            {
                // The outer handler traces before rethrowing. It covers failures from the property
                // reads, LoadMqiCommonServices and TraceConnectionInfo as well as the wrapped
                // exceptions from the inner handlers.
                if (tc.DebugEnabled)
                    Tr.Exception(tc, e);

                throw e;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "CreateConnection(String, String)");
            }

        }//end createV6ProviderConnection(PropertyContext)

        protected ProviderConnection CreateDirectConnection(XmsPropertyContext connectionProps)
        {

            if (tc.EntryEnabled) Tr.Entry(tc, "CreateDirectConnection(XmsPropertyContext)");
            if (tc.EntryEnabled) Tr.Exit(tc, "CreateDirectConnection(XmsPropertyContext)");


            return null;


        }



        /// <summary>
        /// Converts a canonical property value into this factory's WMQ form, using the validator
        /// registered under keyIn. A key with a validator returns the Value of
        /// validator.FromCanonical, and a key without one returns valueIn unchanged. When
        /// propertyValidators is empty, returnedValue is never assigned and the method returns
        /// null.
        /// </summary>
        public override object MapFromCanonical(String keyIn, Object valueIn)
        {

            if (tc.EntryEnabled)
                Tr.Entry(tc, "MapFromCanonical(String,Object)");

            //Map all of the property values into the connection representation from the canonical representation
            Object returnedValue = null;
            if (propertyValidators.Count > 0)
            {
                WmqStandardValidators.WmqPropertyValidator validator =
                    (WmqStandardValidators.WmqPropertyValidator)propertyValidators[keyIn];

                if (validator != null)
                {
                    WmqPropertyValidatorDataType asWMQDomain
                        = validator.FromCanonical(keyIn, valueIn);
                    returnedValue = asWMQDomain.Value;

                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "MapFromCanonical(String,Object)");

                }
                else
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "MapFromCanonical(String,Object)");

                    returnedValue = valueIn;
                }
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "MapFromCanonical(String,Object)");

            return returnedValue;

        }//end mapFromCanonical

        /// <summary>
        /// Returns the canonical-domain name from the validator registered under keyIn. It returns
        /// keyIn itself when there is no validator or the table is empty, so unlike
        /// MapFromCanonical an empty table does not produce null.
        /// </summary>
        public override String GetCanonicalKey(String keyIn)
        {

            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetCanonicalKey(String)");

            //Check all the keys in the WMQ property domain to see if one of them
            //matches the key passed and return the corresponding canonical key
            if (propertyValidators.Count > 0)
            {
                WmqStandardValidators.WmqPropertyValidator validator =
                        (WmqStandardValidators.WmqPropertyValidator)propertyValidators[keyIn];

                if (validator != null)
                {
                    String returnedKey =
                        validator.GetDomainName(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);

                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "GetCanonicalKey(String)");


                    return returnedKey;
                }

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "GetCanonicalKey(String)");

                return keyIn;
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "GetCanonicalKey(String)");

            //If we haven't got the key name, return the key itself as the default
            //as it's the canonical's key anyway
            return keyIn;

        }//end getCanonicalKey

    }//end class WMQConnectionFactory

}//end package
