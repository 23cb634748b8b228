namespace IBM.XMS.Client.WMQ
{
    using IBM.XMS.Client.Impl;
    using IBM.XMS.Admin.Objects;
    using IBM.XMS.Provider;
    using IBM.XMS.Util;
    using IBM.WMQ.Nmqi;
    using IBM.XMS;
    using System;
    using System.Collections;
    using System.Web;

    /// <summary>
    /// Connection factory for WebSphere MQ.
    /// </summary>
    public partial class WmqConnectionFactory :
        WmqPropertyContext,
        IBM.XMS.Provider.ProviderConnectionFactory
    {
        /// <summary>
        /// Type name kept as a string rather than as a type reference.
        /// </summary>
        private const string IBM_WMQ_V6_CONNECTION_WRAPPER = "IBM.XMS.WMQ.XmsWmqV6ConnectionWrapper";

        /// <summary>
        /// Starting size for the validator map, one slot per property validator; the table still
        /// grows past 48 entries.
        /// </summary>
        private const int INITIAL_CAPACITY = 48;

        /// <summary>
        /// Class trace component manager.
        /// </summary>
        private static readonly TraceComponent tc = TraceUtils.getComponent(typeof(WmqConnectionFactory));

        /// <summary>
        /// Map of validators (allows for a validator per property)
        /// </summary>
        private static Hashtable propertyValidators = new Hashtable(INITIAL_CAPACITY);
        // NMQI Environment.
        private NmqiEnvironment nmqiEnvironment;

        /// <summary>
        /// WmqPropertyHandler object
        /// </summary>
        internal static WmqPropertyHandler propertyStore = new WmqPropertyHandler();

        /// <summary>
        /// These hold bare assembly names with no version, culture or key token, despite the
        /// FULLNAME suffix.
        /// </summary>
        private static String IBM_WMQ_SPI_ASSEMBLY_FULLNAME = "amqmdnet";
        private static String IBM_WMQ_BASE_ASSEMBLY_FULLNAME = "amqmdxcs";
        private static String IBM_WMQ_CMS_ASSEMBLY_FULLNAME = "amqmxmsa";

        /// <summary>
        /// Static, so one load state and one cached type are shared by every factory in the process
        /// rather than kept per instance.
        /// </summary>
        private static bool loadedMqiCommonServices_ = false;
        private static System.Type mqiCommonServicesType_ = null;
    }
}
