/*
 * Handles property validation, connection capability checks and MQI setup for the connection
 * factory. MapToCanonical, ValidateProperty and CrossPropertyValidate all look up validators by
 * property name in the shared propertyValidators table. When no validator matches, they pass the
 * value through or accept it. CheckConnectionV7Capable, CheckClientConnectionAllowed and
 * TraceConnectionInfo reject unsuitable connections or settings by throwing XMSExceptions built
 * from message keys. Static helpers load the MQ base assemblies and install the common-services
 * class, with a static flag so later calls return early; nested validators register admin,
 * short-admin and canonical names for broker properties and limit their values.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Reflection;

using IBM.WMQ;
using IBM.WMQ.Nmqi;

using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Admin.Objects;
using IBM.XMS.Provider;
using InternetProtocol = IBM.XMS.Util.InternetProtocol;

namespace IBM.XMS.Client.WMQ
{
    /// <summary>
    /// A WMQ based connection factory.
    /// </summary>
    public partial class WmqConnectionFactory : WmqPropertyContext, IBM.XMS.Provider.ProviderConnectionFactory
    {
        /// <summary>
        /// Returns a two-element list holding the canonical property name at index 0 and the
        /// canonical value at index 1. When a validator is registered for keyIn, its ToCanonical
        /// result fills both entries. Otherwise the input is returned unchanged, so an unregistered
        /// key "foo" with value 5 yields ["foo", 5].
        /// </summary>
        public override ArrayList MapToCanonical(string keyIn, object valueIn)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "MapToCanonical(String,Object)");
            ArrayList pair = new ArrayList();
            try
            {
                // With an empty validator table the lookup is skipped and the pass-through pair at
                // the end of the try block is returned.
                if (propertyValidators.Count > 0)
                {
                    // The lookup gives null for a property with no registered validator, and that
                    // case falls through to the pass-through pair below.
                    WmqStandardValidators.WmqPropertyValidator validator = (WmqStandardValidators.WmqPropertyValidator)propertyValidators[keyIn];
                    if (validator != null)
                    {
                        // The validator translates both name and value, so the returned name can
                        // differ from keyIn, for example when an admin-domain name is given.
                        WmqPropertyValidatorDataType canPair = validator.ToCanonical(keyIn, valueIn);
                        pair.Add(canPair.Name);
                        pair.Add(canPair.Value);
                        if (tc.EntryEnabled) Tr.Exit(tc, "MapToCanonical(String,Object)");
                        return pair;
                    }

                    // A property with no validator keeps its original name and value, so callers
                    // can treat unknown properties the same way as known ones.
                    pair.Add(keyIn);
                    pair.Add(valueIn);
                    if (tc.EntryEnabled) Tr.Exit(tc, "MapToCanonical(String,Object)");
                    return pair;
                }

                // No validators are registered at all, so the pair mirrors the input exactly.
                pair.Add(keyIn);
                pair.Add(valueIn);
            }
            finally
            {
                // The finally block runs on every return path, including when ToCanonical or the
                // cast throws, so the exit trace is always written.
                if (tc.EntryEnabled) Tr.Exit(tc, "MapToCanonical(String,Object)");
            }

            return pair;
        }

        /// <summary>
        /// Checks one property value against its registered validator and passes xmsPropertyContext
        /// as the parent, so the validator can consult other settings. A property with no
        /// validator, or an empty validator table, is accepted and returns true rather than being
        /// rejected.
        /// </summary>
        public override bool ValidateProperty(string name, Object value)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ValidateProperty(String,Object)");

            // If no validators are registered, validation is skipped entirely and the value is
            // accepted.
            if (propertyValidators.Count > 0)
            {
                // A missing key yields null here, which leads to the skip-and-accept branch below
                // rather than an error.
                Object o = propertyValidators[name];
                if (o != null)
                {
                    // The cast assumes every entry in the table is a WmqPropertyValidator; a value
                    // it rejects makes this method return false.
                    bool valid = ((WmqStandardValidators.WmqPropertyValidator)o).Validate(value, xmsPropertyContext);
                    if (tc.EntryEnabled) Tr.Exit(tc, "ValidateProperty(String,Object)");
                    return valid;
                }
                else
                {
                    // Unknown properties are only noted in debug trace and are still reported as
                    // valid.
                    if (tc.DebugEnabled) Tr.Debug(tc, "Unable to find validator for property " + name + " - skipping validation");
                    if (tc.EntryEnabled) Tr.Exit(tc, "ValidateProperty(String,Object)");
                    return true;
                }
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "ValidateProperty(String,Object)", name, value);
            return true;
        }

        /// <summary>
        /// Runs each registered validator's cross-property check against the whole
        /// xmsPropertyContext. It returns null when every check passes. Otherwise it returns the
        /// failing property keys joined by ", ", so failures on keys A and B give "A, B". The order
        /// of keys follows the table's key enumeration, not the order in which properties were set.
        /// </summary>
        public override string CrossPropertyValidate()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CrossPropertyValidate()");
            bool allValid = true;
            String propErrorList = "";
            // An empty table leaves allValid true, so the method returns null.
            if (propertyValidators.Count > 0)
            {
                // Each entry is visited once, and a null validator entry is skipped without
                // counting as a failure.
                foreach (object o in propertyValidators.Keys)
                {
                    Object validatorObject = propertyValidators[o];
                    if (validatorObject != null)
                    {
                        bool valid = true;
                        try
                        {
                            valid = ((WmqStandardValidators.WmqPropertyValidator)validatorObject).CrossPropertyValidate(xmsPropertyContext);
                        }
                        catch (XMSException e)
                        {
                            // Catch/drop XMSExceptions; the property is then not reported as failing.
                            if (tc.DebugEnabled) Tr.Exception(tc, e);
                        }
                        // valid starts true, so a validator that threw an XMSException leaves valid true
                        // and does not mark the whole check as failed.
                        if (!valid)
                        {
                            allValid = false;
                            // Every failing key is followed by ", ", and the separator after the
                            // last key is trimmed before returning.
                            propErrorList += o.ToString() + ", ";
                        }
                    }
                }
            }
            // null signals success to the caller, while a non-null string is the list of failing
            // property names.
            if (allValid)
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "CrossPropertyValidate()");
                return null;
            }
            else
            {
                // This branch is reached only after at least one key and its two-character
                // separator were appended, so removing the last two characters leaves just the
                // joined names.
                String propErrorListStripped = propErrorList.Substring(0, propErrorList.Length - 2);
                if (tc.EntryEnabled) Tr.Exit(tc, "CrossPropertyValidate()");
                return propErrorListStripped;
            }
        }
        
        /// <summary>
        /// Decides whether the connection supports the version 7 provider: the command level must
        /// be at least 700, and a sharing-conversations value of exactly 0 is refused. With
        /// throwException true, a failed check throws an XMSException carrying
        /// requestedProviderVersion and the offending value; with false it returns false. For
        /// example, CmdLevel 701 with SharingConversations -1 returns true, while CmdLevel 600
        /// fails the first test.
        /// </summary>
        private bool CheckConnectionV7Capable(WmqConnection connection, String requestedProviderVersion, bool throwException)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CheckConnectionV7Capable(WmqConnection,String,bool)");
            bool capable = false;
            // Both values default to 0, so if reading them throws an NmqiException the connection
            // is judged below level 700 by the check that follows.
            int CmdLevel = 0;
            int sharingConversations = 0;
            try
            {
                /*Check if this WmqConnection is to a V7 capable Queue manager*/
                CmdLevel = connection.CMDLevel;

                /*Check if this WmqConnection is a Client Connection and sharing is not enabled
                 * if this is set to -1 , it means we are not on the client. It is an Unmanaged
                 * Bindings client*/ 
                sharingConversations = connection.SharingConversations;

                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "CMD Level = " + CmdLevel);
                    Tr.Debug(tc, "SharingConversations = " + sharingConversations);
                }
            }
            catch (NmqiException e)
            {
                if (tc.DebugEnabled) Tr.Exception(tc, e);

                // The NmqiException's completion and reason codes are wrapped in an MQException
                // and linked to a new XMSException under key XMSFMQ6312; execution then continues
                // to the capability checks with the defaults.
                XMSException xmsException = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "XMSFMQ6312");
                MQException mqEx = new MQException(e.CompCode, e.Reason, e);
                xmsException.LinkedException = mqEx;               
            }
   
            try
            {
                // Command levels below 700 fail before sharing conversations is examined, so
                // XMSFMQ0003 takes precedence over XMSFMQ0004.
                if (CmdLevel < 700)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "CheckConnectionV7Capable(WmqConnection,String,bool) , CmdLevel < 700; not a v7 capable QM");
                    if (throwException)
                    {
                        throw XMSErrUtils.NewException(typeof(XMSException), "XMSFMQ0003", new Object[] { requestedProviderVersion, CmdLevel });
                    }
                    else
                        capable = false;
                }
                else if ((sharingConversations != -1) && (sharingConversations == 0))
                {
                    // Reached only when sharing conversations is exactly 0; -1 and any positive
                    // value fall through to the capable branch.
                    if (tc.DebugEnabled) Tr.Debug(tc, "CheckConnectionV7Capable(WmqConnection,String,bool),sharingConversations == 0; not a v7 capable client connection");
                    if (throwException)
                    {
                        throw XMSErrUtils.NewException(typeof(XMSException), "XMSFMQ0004", new Object[] { requestedProviderVersion, sharingConversations });
                    }
                    else
                        capable = false;
                }
                else
                {
                    // Both checks passed: the command level is at least 700 and sharing
                    // conversations is not 0.
                    if (tc.DebugEnabled) Tr.Debug(tc, "CheckConnectionPV7Capable(WmqConnection) v7 capable QM and/or connection");
                    capable = true;
                }                   
                
            }
            finally
            {
                // The exit trace runs whether the method returns or throws one of the two
                // capability exceptions.
                if (tc.EntryEnabled) Tr.Exit(tc, "CheckConnectionV7Capable(WmqConnection,String,bool)");
            }
            return capable;
        }




        /// <summary>
        /// Refuses client transport unless the boolean property XMSC_WMQ_FORCEALLOWCLIENTCONNECTION
        /// is true in propertyStore. In that case the method returns normally; otherwise it throws
        /// an XMSException with key INVALID_TRANSPORT_MODE_CWSMQ0010.
        /// </summary>
        private void CheckClientConnectionAllowed()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CheckClientConnectionAllowed()");

            bool forceAllowClientConnection = false;
            // Only this property decides the outcome; no other setting in propertyStore is
            // consulted.
            forceAllowClientConnection = propertyStore.GetBooleanProperty("XMSC_WMQ_FORCEALLOWCLIENTCONNECTION");
            
            if (tc.DebugEnabled) Tr.Debug(tc, "forceAllowClientConnection = " + forceAllowClientConnection);

            if (forceAllowClientConnection)
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "CheckClientConnectionAllowed()");
                return;
            }
            // The throw is reached on every path where the override is false, so the method has no
            // successful return without it.
            throw (XMSException)XMSErrUtils.NewException(typeof(XMSException), "INVALID_TRANSPORT_MODE_CWSMQ0010");
        }

     

        /// <summary>
        /// Creates the NMQI environment from propertyStore on first access and caches it in
        /// nmqiEnvironment, so later reads return the same instance.
        /// </summary>
        public NmqiEnvironment NmqiEnvironment
        {
            get 
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "NmqiEnvironment.get()");
                // Creation happens only while the field is null; once set, the factory is not
                // asked again.
                if (nmqiEnvironment == null)
                    nmqiEnvironment = NmqiFactory.GetInstance(propertyStore);

                if (tc.EntryEnabled) Tr.Exit(tc, "NmqiEnvironment.get()");
                return nmqiEnvironment;
            }
        }

        /// <summary>
        /// Returns the operating-system user name of the current process via Environment.UserName.
        /// Because the property is virtual, a derived class can override the identity returned.
        /// </summary>
        protected internal virtual String ProcessUserId
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "GetProcessUserId()");
                String processUserId = Environment.UserName;
                if (tc.EntryEnabled) Tr.Exit(tc, "GetProcessUserId()", processUserId);
                return processUserId;
            }
        }

        /// <summary>
        /// Load assemblies required by underlying (embedded) IBM WebSphere MQ classes for .NET from their
        /// respective locations into the effective process AppDomain.
        /// </summary>
        private static void LoadMqiAssemblies()
        {
            const System.String METHOD_NAME = "LoadMqiAssemblies()";
            if (tc.EntryEnabled) Tr.Entry(tc, METHOD_NAME);
            try
            {
                // The three assemblies are loaded in list order, and the loop stops at the first
                // failure, so assemblies later in the list are not attempted.
                string[] assemblyFiles =
                {
                    IBM_WMQ_SPI_ASSEMBLY_FULLNAME,
                    IBM_WMQ_BASE_ASSEMBLY_FULLNAME,
                    IBM_WMQ_CMS_ASSEMBLY_FULLNAME,
                };
                String mqmFile = null;
                for (int nextAssemblyNum = 0; nextAssemblyNum < assemblyFiles.Length; nextAssemblyNum++)                {
                    mqmFile = assemblyFiles[nextAssemblyNum];
                    if (tc.DebugEnabled) Tr.Debug(tc, "Trying to load assembly: " + mqmFile);
                    // Each listed name is first passed through XMSClasses.GetAssemblyFullName, and
                    // its result is what Assembly.Load receives.
                    System.Reflection.Assembly mqmAssembly = System.Reflection.Assembly.Load(XMSClasses.GetAssemblyFullName(mqmFile));
                    if (mqmAssembly == null)
                    {
                        // The TypeLoadException message key carries the name of the assembly that
                        // could not be loaded.
                        throw XMSErrUtils.NewException(typeof(TypeLoadException), "CF_LOAD_ASSEMBLY_CWSMQ0021",
                                                       new Object[] { mqmFile }, null, null, tc, null);
                    }

                    if (tc.DebugEnabled) Tr.Debug(tc, "Successfully loaded assembly: " + mqmFile);
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, METHOD_NAME);
            }
        }

        /// <summary>
        /// Load the appropriate underlying (embedded) IBM WebSphere MQ classes for .NET to use
        /// for trace and other services based on the chosen client model type.
        /// In particular, the unmanaged client stack requires slightly special handling.
        /// </summary>
        private static void LoadMqiCommonServices(int transportType)
        {
            // The class assignment and MQMessage warm-up below run only on the first successful
            // call; afterwards the static flag causes an early return.
            const String method_name = "LoadMqiCommonServices()";
            if (tc.EntryEnabled) Tr.Entry(tc, method_name);

            /*
             * If the common services class has already been setup to the MQ base assembly, then nothing
             * more to do.
             */
            if (loadedMqiCommonServices_)
            {
                // Early return, MQI common services has already been loaded (so we can exit early).
                if (tc.DebugEnabled) Tr.Debug(tc, method_name + ": Early return, already loaded MQI CommonServices");
                return;
            }

            /*
             * Have to load the current common services class into the MQ base class, so we get trace
             * as needed; currently the default is 'XMS services'.
             */
            CommonServices.CommonServicesClass = mqiCommonServicesType_;

            /*
             * A pseudo-JIT step so that we definitely an initialize for the common services layer
             * explicitly - it's almost guaranteed we're gonna be using the MQMessage class, so...
             */
            MQMessage mqMessage = new MQMessage();

            // The flag is set only after the class assignment and the MQMessage construction have
            // completed, so if either throws, a later call repeats the setup.
            loadedMqiCommonServices_ = true;

            // This block only writes trace and changes no behaviour; it runs only when debug trace
            // is enabled.
            if (tc.DebugEnabled)
            {
                // This is for trace - just simply decide which environment
                // variable we're gonna use, as by its presence or otherwise
                // via the #getenv call, we determine whether loading of the
                // base assembly classes has been overriden
                String envVarName = "NMQ_CS_CLASS", envVarValue = null, eol = Environment.NewLine, unmanagedStackEnvStr = "Unmanaged stack: Base .NET trace will be ";
                envVarValue = Environment.GetEnvironmentVariable(envVarName);
                // Only whether NMQ_CS_CLASS is set selects the override messages; its value is
                // merely echoed into the trace.
                bool envVarPresent = (envVarValue != null);

                // Whether we managed or unmanaged client, tag messages understand that for managed, there
                // is no such thing as an XMS trace 'file', so it just means "XMS" when referring to XMS
                // as 'going elsewhere'.
                if (1 == transportType)
                {
                    // This is the branch for transportType 1; every other value, including 0 and
                    // 5, takes the unmanaged-stack wording, matching TraceConnectionInfo, which
                    // traces mode 1 as the fully managed client.
                    if (envVarPresent)
                    {
                        Tr.Debug(tc, method_name + ": (Overriden) Managed stack: This is XMS trace only.");
                        Tr.Debug(tc, method_name + ": (Overriden) Managed stack: Base .NET trace will be routed to common services in effect due to env var.");
                        Tr.Debug(tc, method_name + ": (Overriden) Managed stack: Common services in effect = " + envVarValue);
                    }
                    else
                    {
                        Tr.Debug(tc, method_name + ": Managed stack: Base .NET trace will be 'completely' interleaved with XMS trace.");
                    }
                }
                else
                {
                    // With the unmanaged client, expected behaviours change slightly.
                    if (envVarPresent)
                    {
                        // With the variable set, the unmanaged stack reports the same routing as
                        // the managed one.
                        Tr.Debug(tc, method_name + ": (Overriden) Unmanaged stack: This is XMS trace only.");
                        Tr.Debug(tc, method_name + ": (Overriden) Unmanaged stack: Base .NET trace will be routed to common services in effect due to env var.");
                        Tr.Debug(tc, method_name + ": (Overriden) Unmanaged stack: Common services in effect = " + envVarValue);
                    }
                    else
                    {
                        Tr.Debug(tc, method_name + ": Unmanaged stack: Base .NET trace will be 'partially' interleaved with XMS trace.");
                        Tr.Debug(tc, method_name + ": Unmanaged stack: Trace from managed base .NET code will be interleaved.");
                        Tr.Debug(tc, method_name + ": Unmanaged stack: Trace from unmanaged base .NET code will be handled by standard MQ tracing utility.");
                    }
                }
            }

            if (tc.EntryEnabled) Tr.Exit(tc, method_name);
        }

        /// <summary>
        /// Checks connectionMode against the accepted values 0, 1 and 5, traced below as bindings,
        /// managed client and unmanaged client. Any other value throws INVALID_VALUE_CWSMQ0007,
        /// even when tracing is off. Only with debug trace on does the method then log the mode and
        /// whether hostName refers to this machine. For example, mode 2 throws, while mode 1 with
        /// "localhost" logs local queue manager version details.
        /// </summary>
        private void TraceConnectionInfo(int connectionMode, string hostName)
        {
            switch (connectionMode)
            {
                // These three labels share one break; the mode-specific trace text comes in the
                // second switch.
                case 0:
                case 5:
                case 1:
                    // Ok, connectionMode is valid, so continue on.
                    break;
                default:
                    // The exception's inserts are the property name and the rejected value, so the
                    // message names both.
                    XMSException xmsEx = (XMSException)XMSErrUtils.NewException(
                        typeof(XMSException),
                        "INVALID_VALUE_CWSMQ0007",
                        new Object[] { "XMSC_WMQ_CONNECTION_MODE", connectionMode },
                        null, null, null, null);

                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "CreateConnection(String, String): Invalid WMQ connection mode specified. Value = " + connectionMode);
                        Tr.Exception(tc, xmsEx);
                    }
                    throw xmsEx;
            }
            // Everything after the mode check is trace only, so nothing else happens when debug
            // trace is off.
            if (tc.DebugEnabled)
            {
                switch (connectionMode)
                {
                    case 1:
                        Tr.Debug(tc, "CreateConnection(String, String): Connection mode: Fully Mananged Client");
                        break;
                    case 5:
                        Tr.Debug(tc, "CreateConnection(String, String): Connection mode: Unmananged Client");
                        break;
                    case 0:
                        Tr.Debug(tc, "CreateConnection(String, String): Connection mode: Bindings");
                        break;
                    default:
                        Tr.Debug(tc, "CreateConnection(String, String): Connection mode: Unknown");
                        break;
                }

                // Host-name resolution can throw, and the empty catch below drops those failures,
                // so a lookup problem only loses trace lines and never stops the connection.
                try
                {
                    string localhost = System.Environment.MachineName;
                    if (hostName == "localhost" || hostName == "127.0.0.1" ||
                        hostName == localhost || InternetProtocol.GetIPAddress(hostName).ToString() == InternetProtocol.GetIPAddress(localhost).ToString())
                    {
                        Tr.Debug(tc, "CreateConnection(String, String): Connecting to a 'local' queue manager");
                        Tr.Debug(tc, "CreateConnection(String, String): Local queue manager: Version = " + XmsManagedCommonServices.MQVersion);
                        Tr.Debug(tc, "CreateConnection(String, String): Local queue manager: Release = " + XmsManagedCommonServices.MQRelease);
                        // Version 5 or lower reports the CSD level; later versions report the VRMF
                        // value instead.
                        if (XmsManagedCommonServices.MQVersion <= 5L)
                        {
                            Tr.Debug(tc, "CreateConnection(String, String): Local queue manager: CSD applied = " + XmsManagedCommonServices.MQCSDApplied);
                        }
                        else
                        {
                            Tr.Debug(tc, "CreateConnection(String, String): Local queue manager: VRMF = " + XmsManagedCommonServices.MQVRMF);
                        }
                    }
                    else
                    {
                        Tr.Debug(tc, "CreateConnection(String, String): Connecting to a 'remote' queue manager");
                        Tr.Debug(tc, "CreateConnection(String, String): Remote queue manager: Host name = " + hostName);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Registers only the canonical name XMSC_ADMIN_OBJECT_TYPE and inherits validation from
        /// its base class unchanged.
        /// </summary>
        internal class WMQAdminObjectPropertyValidator : WmqStandardValidators.WmqTrivialPropertyValidator
        {
            public WMQAdminObjectPropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_ADMIN_OBJECT_TYPE");
            }
        }

        /// <summary>
        /// Validator registered under admin name BROKERCCDURSUBQ and short name CCDSUB, with no
        /// canonical name added here. Its Validate override replaces the inherited queue-name
        /// checks with a prefix rule.
        /// </summary>
        internal class WMQBrokerCCSubQPropertyValidator : WmqStandardValidators.WmqQueueNamePropertyValidator
        {
            public WMQBrokerCCSubQPropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "BROKERCCDURSUBQ");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "CCDSUB");
            }

            /// <summary>
            /// Accepts only a string that is empty or starts with "SYSTEM.JMS.ND." and is no longer
            /// than INITIAL_CAPACITY. "SYSTEM.JMS.ND.CC.Q" within that length passes, while "MY.Q",
            /// a non-string such as 5, and null all return false.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Validate(Object,Object)", value, parent);
                if (value is string)
                {
                    String queueName = (String)value;
                    // The length limit applies to the empty case too, and the prefix match is
                    // case-sensitive because StartsWith is called without a comparison option.
                    if (queueName != null && (queueName.Length <= INITIAL_CAPACITY) && (queueName.StartsWith("SYSTEM.JMS.ND.") || queueName.Equals("")))
                    {
                        if (tc.EntryEnabled) Tr.Exit(tc, "Validate(Object,Object)", true, 1);
                        return (true);
                    }
                }

                if (tc.EntryEnabled) Tr.Exit(tc, "Validate(Object,Object)", false, 2);
                return (false);
            }
        }

        /// <summary>
        /// Validator for broker control queue setting. This checks that the caller has given a
        /// valid queue name.
        /// </summary>
        internal class WMQBrokerControlQPropertyValidator : WmqStandardValidators.WmqQueueNamePropertyValidator
        {
            /// <summary>
            /// Admin name BROKERCONQ, short name BCON and canonical name XMSC_WMQ_BROKER_CONTROLQ
            /// all refer to this one property, letting MapToCanonical translate between them.
            /// </summary>
            public WMQBrokerControlQPropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "BROKERCONQ");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "BCON");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_BROKER_CONTROLQ");
            }

            /// <summary>
            /// Adds only tracing around the inherited queue-name validation, so the result is the
            /// base class result.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "WMQBrokerControlQPropertyValidator.Validate(Object,Object)", value, parent);
                bool rc = base.Validate(value, parent); // Validate as a queue name, a superset of checks.

                if (tc.EntryEnabled) Tr.Exit(tc, "WMQBrokerControlQPropertyValidator.Validate(Object,Object)", rc);
                return rc;
            }
        
        }
        
        /// <summary>
        /// Broker publish-queue validator registered under BROKERPUBQ, BPUB and
        /// XMSC_WMQ_BROKER_PUBQ; its Validate returns the base queue-name result with tracing
        /// around it.
        /// </summary>
        internal class WMQBrokerPubQPropertyValidator : WmqStandardValidators.WmqQueueNamePropertyValidator
        {
            private const long serialVersionUID = 595921449503109875L;

            public WMQBrokerPubQPropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "BROKERPUBQ");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "BPUB");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_BROKER_PUBQ");
            }

            public override bool Validate(Object value, Object parent)
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Validate(Object,Object)", value, parent);

                bool rc = base.Validate(value, parent);

                if (tc.EntryEnabled) Tr.Exit(tc, "Validate(Object,Object)", rc);
                return rc;

            }
        }

        /// <summary>
        /// Applies the inherited queue-name rules to the broker queue manager property, registered
        /// under BROKERQMGR, BQM and XMSC_WMQ_BROKER_QMGR.
        /// </summary>
        internal class WMQBrokerQMgrPropertyValidator : WmqStandardValidators.WmqQueueNamePropertyValidator
        {
            public WMQBrokerQMgrPropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "BROKERQMGR");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "BQM");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_BROKER_QMGR");
            }

            public override bool Validate(Object value, Object parent)
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Validate(Object,Object)", value, parent);

                bool rc = base.Validate(value, parent);

                if (tc.EntryEnabled) Tr.Exit(tc, "Validate(Object,Object)", rc);
                return rc;

            }

        }

        /// <summary>
        /// Has the same acceptance rule as the CC durable subscription validator. Unlike it, this
        /// validator also registers the canonical name XMSC_WMQ_BROKER_SUBQ besides BROKERSUBQ and
        /// BSUB.
        /// </summary>
        internal class WMQBrokerSubQPropertyValidator : WmqStandardValidators.WmqQueueNamePropertyValidator
        {
            public WMQBrokerSubQPropertyValidator(int domain)
                : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "BROKERSUBQ");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "BSUB");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "XMSC_WMQ_BROKER_SUBQ");
            }

            /// <summary>
            /// Only an empty string or a "SYSTEM.JMS.ND."-prefixed string no longer than
            /// INITIAL_CAPACITY passes; the inherited queue-name checks are not called.
            /// </summary>
            public override bool Validate(Object value, Object parent)
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Validate(Object,Object)", value, parent);
                if (value is string)
                {
                    String queueName = (String)value;
                    // The 1 and 2 passed to the exit trace mark which return path was taken:
                    // accept or reject.
                    if (queueName != null && (queueName.Length <= INITIAL_CAPACITY) && (queueName.StartsWith("SYSTEM.JMS.ND.") || queueName.Equals("")))
                    {
                        if (tc.EntryEnabled) Tr.Exit(tc, "Validate(Object,Object)", true, 1);
                        return (true);
                    }
                }

                if (tc.EntryEnabled) Tr.Exit(tc, "Validate(Object,Object)", false, 2);
                return (false);
            }
        }

        /// <summary>
        /// Validator constraining IBM WebSphere MQ broker version numbers as representing V1 or V2.
        /// </summary>
        internal partial class WMQBrokerVersionPropertyValidator : WmqStandardValidators.WmqPropertyValidator
        {
            /// <summary>
            /// Maps the admin string values V1, V2 and UNSPECIFIED to the canonical integers 0, 1
            /// and -1, under BROKERVER, BVER and canonical name brokerVersion.
            /// </summary>
            public WMQBrokerVersionPropertyValidator(int domain) : base(domain)
            {
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, "BROKERVER");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, "BVER");
                domainNames.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, "brokerVersion");

                // One table instance is registered for both the admin and short-admin domains, so
                // both domains use the same mapping; for example "V2" in either domain becomes
                // canonical 1.
                Hashtable wmqBrokerValueToCanMap = new Hashtable();
                wmqBrokerValueToCanMap["V1"] = 0;
                wmqBrokerValueToCanMap["V2"] = 1;
                wmqBrokerValueToCanMap["UNSPECIFIED"] = -1;

                valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, wmqBrokerValueToCanMap);
                valueToCanMappings.Add(WmqPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, wmqBrokerValueToCanMap);

                // Called only after both domain tables are added, because it works from the value
                // mappings just set up.
                ReverseValueMappings(); // Reverse the value mappings we have just set up.
            }
        }
    }
}
