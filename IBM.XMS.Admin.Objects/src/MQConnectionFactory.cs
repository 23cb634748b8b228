/*
 * Builds a connection factory for the WMQ client connection type by filling its property table
 * with default values when it is constructed. The constructor runs three steps in a fixed order:
 * it writes the default properties, sets the administered object type, and then calls the
 * inherited SetProviderFactory. The version property goes through a private setter that refuses
 * changes unless an internal flag is raised, and only the default-setting step raises it.
 * TransportType reads back the connection mode that the defaults set to client mode.
 */
using System;
using System.Net.Sockets;
using IBM.XMS.Client.Impl;
using IBM.XMS.Util;
namespace IBM.XMS.Admin.Objects
{
    public class MQConnectionFactory : XmsConnectionFactoryImpl
    {

        private static readonly TraceComponent tc =
                                               Tr.Register(typeof(IBM.XMS.Admin.Objects.MQConnectionFactory),
                                                            "WMQClient",
                                                            "IBM.XMS.NLS.CWSMQMessages");
        /// <summary>
        /// Written as XMSC_CONNECTION_TYPE during defaults and also used to look up the
        /// factory-factory instance, so both steps refer to the same connection type.
        /// </summary>
        private const Int32 connectionType = XMSC.CT_WMQ;
        protected bool mselSet;
        protected bool bverSet;
        protected bool portSet;
        /// <summary>
        /// Gate for SetVersion; it is false except for the brief window in which
        /// SetDefaultProperties sets it around its own version call.
        /// </summary>
        private bool versionChangeAllowed = false;
        /// <summary>
        /// Field initializers run before the constructor body, so this name is already set when
        /// SetDefaultProperties copies it into XMSC_CONNECTION_TYPE_NAME.
        /// </summary>
        protected String connectionTypeName = "IBM.XMS.Client.WMQ";

        public MQConnectionFactory()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "MQConnectionFactory_ctor()");

            // Defaults are written first, and the next two steps add to the same property table.
            SetDefaultProperties();
            InitialiseMQConnectionFactory();
            // This inherited step runs last, after the defaults and the administered object type
            // are in place.
            SetProviderFactory();

            if (tc.EntryEnabled) Tr.Exit(tc, "MQConnectionFactory_ctor()");
        }

        /// <summary>
        /// Stores the value under the "version" property; the only call shown passes 7.
        /// </summary>
        private void SetVersion(Int32 version)
        {
            // If version is not allowed to be changed, then throw an Exception
            if (!versionChangeAllowed)
            {
                // Raised with message key XMSMQ0012 whenever the flag is false, so any call
                // outside the flagged window fails before the property is written.
                throw XMSErrUtils.NewException(typeof(XMSException), "XMSMQ0012", null, null, null);
            }

            if (tc.DebugEnabled) Tr.Debug(tc, "Version = " + version);

            //set the version
            this.SetIntProperty("version", version);
        }

        /// <summary>
        /// Populates the property table with connection, security, publish/subscribe, SSL and
        /// async-exception defaults. Some keys, such as failIfQuiesce, XMSC_WMQ_MSG_BATCH_SIZE and
        /// XMSC_WMQ_MESSAGE_SELECTION, are written twice with the same value, so the order of those
        /// writes does not change the end state.
        /// </summary>
        private void SetDefaultProperties()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetDefaultProperties()");

            this.SetIntProperty("XMSC_CONNECTION_TYPE", connectionType);

            this.SetStringProperty("XMSC_CONNECTION_TYPE_NAME", connectionTypeName);

            // Non-Administered Properties
            this.SetIntProperty("XMSC_WMQ_CONNECTION_MODE", XMSC.WMQ_CM_CLIENT);
            // Client-mode connection defaults are host localhost, port 1414, channel
            // SYSTEM.DEF.SVRCONN and an empty queue manager name.
            this.SetStringProperty("XMSC_WMQ_HOST_NAME", "localhost");
            this.SetStringProperty("XMSC_WMQ_QUEUE_MANAGER", "");
            this.SetIntProperty("XMSC_WMQ_PORT", 1414);
            this.SetStringProperty("XMSC_WMQ_CHANNEL", "SYSTEM.DEF.SVRCONN");

            this.SetIntProperty("XMSC_WMQ_SHARE_CONV_ALLOWED", 1);

            // Administered Properties

            // Connection
            this.SetStringProperty("XMSC_CLIENT_ID", null);

            // Security
            this.SetStringProperty("XMSC_USERID", null);
            this.SetStringProperty("XMSC_PASSWORD", null);
            this.SetIntProperty("failIfQuiesce", XMSC.WMQ_FIQ_YES);
            this.SetBooleanProperty("XMSC_WMQ_SYNCPOINT_ALL_GETS", false);
            this.SetIntProperty("targetClient", 0);
            this.SetStringProperty("XMSC_WMQ_LOCAL_ADDRESS", "");
            this.SetIntProperty("XMSC_WMQ_RESCAN_INTERVAL", 5000);

            // The connection tag default is a 128-byte array with every byte set to zero, and a
            // new array is allocated for each factory instance.
            byte[] arrayConntag;
            arrayConntag = new byte[128];
            for (Int32 i = 0; i < arrayConntag.Length; i++)
            {
                arrayConntag[i] = (Byte)0;
            }
            this.SetBytesProperty("XMSC_WMQ_CONNECTION_TAG", arrayConntag);
            this.SetStringProperty("XMSC_WMQ_CF_DESCRIPTION", null);

            this.SetIntProperty("XMSC_WMQ_CLEANUP_LEVEL", 1);
            this.SetIntProperty("XMSC_WMQ_CONNECT_OPTIONS", 0);
            this.SetIntProperty("failIfQuiesce", XMSC.WMQ_FIQ_YES);
            this.SetBooleanProperty("XMSC_WMQ_MAP_NAME_STYLE", true);
            this.SetIntProperty("XMSC_WMQ_MAX_BUFFER_SIZE", 1000);
            this.SetIntProperty("XMSC_WMQ_MESSAGE_RETENTION", 1);
            this.SetIntProperty("XMSC_WMQ_MESSAGE_SELECTION", 0);
            this.SetIntProperty("XMSC_WMQ_MSG_BATCH_SIZE", 10);
            this.SetStringProperty("XMSC_WMQ_PROVIDER_VERSION", "unspecified");

            // The flag is raised only around this call so that SetVersion accepts it. Resetting it
            // immediately afterwards means any later call to SetVersion throws.
            versionChangeAllowed = true;
            SetVersion(7);
            versionChangeAllowed = false;

            this.SetIntProperty("wildcardFormat", 0);
            this.SetIntProperty("XMSC_WMQ_MSG_BATCH_SIZE", 10);
            this.SetIntProperty("XMSC_WMQ_POLLING_INTERVAL", 5000);
            this.SetIntProperty("XMSC_WMQ_QMGR_CCSID", 819);

            this.SetIntProperty("CCSID", 1208);
            this.SetIntProperty("encoding", XMSC.WMQ_ENCODING_NATIVE);

            this.SetStringProperty("XMSC_WMQ_SEND_EXIT", null);
            this.SetStringProperty("XMSC_WMQ_SEND_EXIT_INIT", null);
            this.SetStringProperty("XMSC_WMQ_RECEIVE_EXIT", null);
            this.SetStringProperty("XMSC_WMQ_RECEIVE_EXIT_INIT", null);
            this.SetStringProperty("XMSC_WMQ_SECURITY_EXIT", null);
            this.SetStringProperty("XMSC_WMQ_SECURITY_EXIT_INIT", null);
            this.SetStringProperty("XMSC_WMQ_TEMP_Q_PREFIX", "");
            this.SetStringProperty("XMSC_WMQ_TEMPORARY_MODEL", "SYSTEM.DEFAULT.MODEL.QUEUE");

            //WMQPublishAndSubscribe Properties
            this.SetIntProperty("brokerVersion", 0);
            this.SetStringProperty("XMSC_WMQ_BROKER_CONTROLQ", "SYSTEM.BROKER.CONTROL.QUEUE");
            this.SetStringProperty("XMSC_WMQ_BROKER_PUBQ", "SYSTEM.BROKER.DEFAULT.STREAM");
            this.SetStringProperty("XMSC_WMQ_BROKER_PUBQ_QMGR", "");
            this.SetStringProperty("XMSC_WMQ_BROKER_QMGR", "");
            this.SetStringProperty("XMSC_WMQ_BROKER_SUBQ", "SYSTEM.JMS.ND.SUBSCRIBER.QUEUE");
            this.SetStringProperty("XMSC_WMQ_BROKER_DUR_SUBQ", "SYSTEM.JMS.D.SUBSCRIBER.QUEUE");
            this.SetIntProperty("XMSC_WMQ_MESSAGE_SELECTION", 0);
            this.SetIntProperty("XMSC_WMQ_PUB_ACK_INTERVAL", 25);
            this.SetIntProperty("XMSC_WMQ_CLEANUP_INTERVAL", 3600000);

            //WMQ SSL Properties
            this.SetStringProperty("XMSC_WMQ_SSL_CERT_STORES", null);
            this.SetStringProperty("XMSC_WMQ_SSL_CIPHER_SPEC", null);
            this.SetStringProperty("XMSC_WMQ_SSL_CIPHER_SUITE", null);
            this.SetStringProperty("XMSC_WMQ_SSL_CRYPTO_HW", null);
            this.SetStringProperty("XMSC_WMQ_SSL_FIPS_REQUIRED", null);
            this.SetStringProperty("XMSC_WMQ_SSL_KEY_REPOSITORY", null);
            this.SetStringProperty("XMSC_WMQ_SSL_KEY_RESETCOUNT", null);
            this.SetStringProperty("XMSC_WMQ_SSL_PEER_NAME", null);

            //WMQ Async Exception Properties
            this.SetIntProperty("XMSC_ASYNC_EXCEPTIONS", -1);


            if (tc.EntryEnabled) Tr.Exit(tc, "SetDefaultProperties()");
        }

        // Initialise the MQConnectionFactory
        protected void InitialiseMQConnectionFactory()
        {
            // Fetches the factory-factory instance for the WMQ connection type and then records
            // the administered object type as the short value 20.
            if (tc.EntryEnabled) Tr.Entry(tc, "InitialiseMQConnectionFactory()");

            // Instantiate the correct ConnectionFactory object...
            XMSFactoryFactory factoryFactory = XMSFactoryFactory.GetInstance(connectionType);

            // Create and populate the administered object properties
            this.SetShortProperty("XMSC_ADMIN_OBJECT_TYPE", (short)20);

            if (tc.EntryEnabled) Tr.Exit(tc, "InitialiseMQConnectionFactory()");
        }

        /// <summary>
        /// Reads the connection mode straight from the property table. It therefore returns the
        /// client-mode default unless XMSC_WMQ_CONNECTION_MODE has been changed after construction.
        /// </summary>
        public Int32 TransportType
        {
            get
            {
                Int32 connectionMode = this.GetIntProperty("XMSC_WMQ_CONNECTION_MODE");
                if (tc.DebugEnabled) Tr.Debug(tc, "TransportType = " + connectionMode);
                return connectionMode;
            }
        }

    }
}
