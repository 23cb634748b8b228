/*
 * Reports fixed identity data for a messaging connection: a specification version of 1.1, a
 * provider name, a provider version of 6.0, the supported JMSX property names and a connection
 * type name. Each getter reads a static constant and returns it. When the registered trace
 * component has entry tracing on, the getter also records entry and exit, with the value it
 * returns. The only per-instance state is the connection type number that the constructors store.
 * ToString joins the version getters and the provider name into one descriptive line.
 */
namespace IBM.XMS.WMQ
{
    using System;
    using System.Text;
    using System.Collections;
    using IBM.XMS.WMQ;
    using IBM.XMS;
    /// <summary>
    /// Connection meta data for the WMQ provider.
    /// </summary>
    sealed class WmqConnectionMetaData : WmqPropertyContext, IBM.XMS.Provider.ProviderMetaData
    {
        /// <summary>
        /// Registered once for the class and shared by every instance. Each trace call is guarded
        /// by EntryEnabled, so with tracing off a getter costs only that flag check.
        /// </summary>
        private static readonly IBM.XMS.Util.TraceComponent tc =
            IBM.XMS.Util.Tr.Register(
            typeof(WmqConnectionMetaData),
          "WMQClient",
          "IBM.XMS.NLS.CWSMQMessages");

        /// <summary>
        /// Fixed at construction. The parameterless constructor stores 0; the other stores whatever
        /// number the caller passes.
        /// </summary>
        private readonly int connectionType;

        // Array containing JMSX properties supported
        private static readonly string[] supportedJMSXProps = { "JMSXUserID",
            "JMSXDeliveryCount",
            "JMSXAppID",
            "JMSXGroupID",
            "JMSXGroupSeq" };

        // JMS Version Number.
        private static readonly int JMS_MAJOR = 1;
        private static readonly int JMS_MINOR = 1;

        // Provider Version Number.
        private static readonly int PROV_MAJOR = 6;
        private static readonly int PROV_MINOR = 0;
        /// <summary>
        /// Returned by ProviderName and read directly by ToString, so both give the same text.
        /// </summary>
        private static readonly string PROV_NAME = "IBM WebSphere MQ";
        /// <summary>
        /// Returned unchanged by ConnectionTypeName.
        /// </summary>
        private static readonly string connectionTypeName_ = "IBM.XMS.WMQ";

        /// <summary>
        /// Passes null to the property-context base and stores connection type 0.
        /// </summary>
        public WmqConnectionMetaData()
            : base(null)
        {
            if (tc.EntryEnabled)
                IBM.XMS.Util.Tr.Entry(tc, "Ctor()");
            this.connectionType = 0;
            if (tc.EntryEnabled)
                IBM.XMS.Util.Tr.Exit(tc, "Ctor()");
        }

        /// <summary>
        /// Stores connType as given, with no range or value check.
        /// </summary>
        public WmqConnectionMetaData(int connType)
            : base(null)
        {
            if (tc.EntryEnabled)
                IBM.XMS.Util.Tr.Entry(tc, "Ctor(int)", connType);
            this.connectionType = connType;
            if (tc.EntryEnabled)
                IBM.XMS.Util.Tr.Exit(tc, "Ctor(int)");
        }

        public string JMSVersion
        {
            get
            {
                if (tc.EntryEnabled)
                {
                    IBM.XMS.Util.Tr.Entry(tc, "JMSVersion.Get()");
                }
                // The int constants are converted to text by concatenation, so with 1 and 1 this
                // builds "1.1" on every call.
                string jmsVer = JMS_MAJOR + "." + JMS_MINOR;
                if (tc.EntryEnabled)
                {
                    IBM.XMS.Util.Tr.Exit(tc, "JMSVersion.Get()", jmsVer);
                }
                return jmsVer;
            }
        }

        public int JMSMajorVersion
        {
            get
            {
                if (tc.EntryEnabled)
                {
                    IBM.XMS.Util.Tr.Entry(tc, "JMSMajorVersion.Get()");
                }
                int jmsMajorVersion = JMS_MAJOR;
                if (tc.EntryEnabled)
                {
                    IBM.XMS.Util.Tr.Exit(tc, "JMSMajorVersion.Get()", jmsMajorVersion);
                }
                return jmsMajorVersion;
            }
        }

        public int JMSMinorVersion
        {
            get
            {
                if (tc.EntryEnabled)
                {
                    IBM.XMS.Util.Tr.Entry(tc, "JMSMinorVersion.Get()");
                }
                int jmsMinorVersion = JMS_MINOR;
                if (tc.EntryEnabled)
                {
                    IBM.XMS.Util.Tr.Exit(tc, "JMSMinorVersion.Get()", jmsMinorVersion);
                }
                return jmsMinorVersion;

            }
        }

        public string ProviderName
        {
            get
            {
                if (tc.EntryEnabled)
                {
                    IBM.XMS.Util.Tr.Entry(tc, "ProviderName.Get()");
                }
                string provName = PROV_NAME;
                if (tc.EntryEnabled)
                {
                    IBM.XMS.Util.Tr.Exit(tc, "ProviderName.Get()", provName);
                }
                return provName;

            }
        }

        public string ProviderVersion
        {
            get
            {
                if (tc.EntryEnabled)
                {
                    IBM.XMS.Util.Tr.Entry(tc, "ProviderVersion.Get()");
                }
                // With 6 and 0 this builds "6.0". The minor part is always appended, so a zero
                // minor still shows as ".0".
                string provVersion = PROV_MAJOR + "." + PROV_MINOR;
                if (tc.EntryEnabled)
                {
                    IBM.XMS.Util.Tr.Exit(tc, "ProviderVersion.Get()", provVersion);
                }
                return provVersion;
            }
        }

        public int ProviderMajorVersion
        {
            get
            {
                if (tc.EntryEnabled)
                {
                    IBM.XMS.Util.Tr.Entry(tc, "ProviderMajorVersion.Get()");
                }
                int provMajorVersion = PROV_MAJOR;
                if (tc.EntryEnabled)
                {
                    IBM.XMS.Util.Tr.Exit(tc, "ProviderMajorVersion.Get()", provMajorVersion);
                }
                return provMajorVersion;
            }
        }

        public int ProviderMinorVersion
        {
            get
            {
                if (tc.EntryEnabled)
                {
                    IBM.XMS.Util.Tr.Entry(tc, "ProviderMinorVersion.Get()");
                }
                int provMinorVersion = PROV_MINOR;
                if (tc.EntryEnabled)
                {
                    IBM.XMS.Util.Tr.Exit(tc, "ProviderMinorVersion.Get()", provMinorVersion);
                }
                return provMinorVersion;
            }
        }


        public IEnumerator JMSXPropertyNames
        {
            get
            {
                if (tc.EntryEnabled)
                {
                    IBM.XMS.Util.Tr.Entry(tc, "JMSXPropertyNames.Get()");
                }

                // Each call hands out a new enumerator over the static array, so separate callers
                // do not share a position. It yields the five names in declared order, and
                // MoveNext must be called before the first Current.
                IEnumerator propertyNameEnum =
                    (supportedJMSXProps != null?supportedJMSXProps.GetEnumerator():null);
                if (tc.EntryEnabled)
                {
                    IBM.XMS.Util.Tr.Exit(tc, "JMSXPropertyNames.Get()", propertyNameEnum);
                }
                return propertyNameEnum;

            }
        }

        /// <summary>
        /// The connection type name, 'IBM.XMS.WMQ'.
        /// </summary>
        public string ConnectionTypeName
        {
            get
            {
                if (tc.EntryEnabled)
                {
                    IBM.XMS.Util.Tr.Entry(tc, "ConnectionTypeName.Get()");
                }
                // Entry and exit are traced back to back because the getter does no work beyond
                // returning the constant.
                if (tc.EntryEnabled)
                {
                    IBM.XMS.Util.Tr.Exit(tc, "ConnectionTypeName.Get()", connectionTypeName_);
                }
                return connectionTypeName_;
            }

        }



        /// <summary>
        /// Describes the JMS version, provider name and provider version.
        /// </summary>
        public string ToString()
        {
            StringBuilder strBuf = new StringBuilder();
            // With the current constants the result is "ProviderMetaData. JMSVersion=1.1, Provider
            // = IBM WebSphere MQ, ProviderVersion=6.0".
            strBuf.Append("ProviderMetaData. JMSVersion=" + this.JMSVersion);
            // Reads the constant directly rather than through ProviderName, so this part adds no
            // trace entry. The two version parts still trace through their getters.
            strBuf.Append(", Provider = " + WmqConnectionMetaData.PROV_NAME);
            strBuf.Append(", ProviderVersion=" + this.ProviderVersion);
            return strBuf.ToString();
        }
    }

}
