using System;
using System.Collections; // for Hashtable

using System.Diagnostics;
using System.Resources;

using IBM.XMS.Util;

using IBM.XMS.Provider;

namespace IBM.XMS.Client.Impl
{
    /// <summary>
    /// Client connection factory that validates its connection type name and creates the provider
    /// connection factory on first use.
    /// </summary>
    public class XmsConnectionFactoryImpl : 
        XmsPropertyContextImpl,
        IConnectionFactory
    {
        /// <summary>
        /// XMS Trace component for this class 
        /// </summary>
        private static readonly TraceComponent tc =
                Tr.Register(typeof(XmsConnectionFactoryImpl),
                            "XmsClientImpl",
                            "IBM.XMS.NLS.CWSMQMessages");
    
        // ConnectionFactory factory a.k.a Meta-factory
        // ProviderFactoryFactory interface implementation that deals with
        // the provider's factory factories.
        protected internal ProviderFactoryFactory providerFactory_;

        protected internal ProviderConnectionFactory providerConnectionFactory_;

        // To hold the name of the connection type
        private String connectionTypeName_;

        // To hold the type of the connection
        private int connectionType_;
        
        // Lock object for synchronization
        private readonly Object synchronized_ = new Object();


        /// <summary>
        /// This is only here so that it can be called by the XmsXXXcontext 
        /// objects when they instantiate a deepcopy - they use the 
        /// default (no-arg) constructors and subclasses must have 
        /// no-arg constructors implemented for this to work.
        /// 
        /// SEE 'new' (deepcopy) method invocations in 
        /// XMSXXXcontext.java implementations
        /// </summary>
        public XmsConnectionFactoryImpl() : base() { }

        /// <summary>
        /// This is the factory constructor creates a new ConnectionFactory.
        /// It does not initialise any connection related MQ attributes.
        /// It validates the passed in connectionTypeName.
        /// </summary>
        protected internal XmsConnectionFactoryImpl(String connectionTypeName) : base()
        {
            try
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "XmsConnectionFactoryImpl_ctor(String)", "ConnectionTypeName ", connectionTypeName);

                // The name is stored before validation, so a factory that fails construction has
                // already recorded the unknown name.
                SetStringProperty("XMSC_CONNECTION_TYPE_NAME", connectionTypeName);

                bool isValidConnectionType = false;
                isValidConnectionType = XMSClasses.XMSAssemblies.ContainsValue(connectionTypeName);

                // The lookup result is stored even for an invalid name, and is overwritten with -1
                // just below before the throw.
                SetIntProperty("XMSC_CONNECTION_TYPE", XMSClasses.GetConnectionType(connectionTypeName));

                if (!isValidConnectionType)
                {
                    SetIntProperty("XMSC_CONNECTION_TYPE", -1); // Valid for factories to do
                    throw XMSErrUtils.NewException(typeof(XMSException), 
                        "Unknown connection type name", new Object[] { connectionTypeName }, null, null);
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "XmsConnectionFactoryImpl_ctor(String)");
            }
        }


        // Instantiate the factory factory for this connection type
        // Set the provider factory reference for the provider connection factory
        protected virtual void SetProviderFactory()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, " SetProviderFactory()");

            try
            {
                // The lock together with the null check means the provider factory is created only
                // once, even when several threads call this at the same time.
                lock (synchronized_)
                {
                    if (providerFactory_ == null)
                    {
                        connectionTypeName_ = GetStringProperty("XMSC_CONNECTION_TYPE_NAME");
                        connectionType_ = GetIntProperty("XMSC_CONNECTION_TYPE");

                        // The cast throws InvalidCastException if the client factory for this name
                        // is not an XmsFactoryFactoryImpl.
                        providerFactory_ =
                            ((XmsFactoryFactoryImpl)XmsFactoryFactoryImpl.GetClientFactory(connectionTypeName_)).
                            ProviderFactoryFactory;

                        //Create the ProviderConnectionFactory.
                        ProviderConnectionFactory providerConnFactory;
                        try
                        {
                            providerConnFactory =
                                providerFactory_.CreateProviderConnectionFactory(this);
                        }
                        catch (XMSException e)
                        {
                            // Clearing the field lets a later call retry the creation, because the
                            // null check above would otherwise skip it.
                            providerFactory_ = null; //free up resources
                            throw e;
                        }
                        // Assigned only after creation has succeeded, so a failed attempt never
                        // leaves a half-built provider connection factory in place.
                        ProviderConnectionFactory = providerConnFactory;
                    }
                }
            }
            finally
            {
                if (tc.EntryEnabled) 
                    Tr.Exit(tc, " SetProviderFactory()");
            }
        }
        /// <summary>
        /// Sets the ProviderConnectionFactory for this XMS ConnectionFactory
        /// </summary>
        private IBM.XMS.Provider.ProviderConnectionFactory ProviderConnectionFactory
        {
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "ProviderConnectionFactory.set()");
                if (tc.DebugEnabled) Tr.Debug(tc, "ProviderConnectionFactory.set(), Value = " + value);

                providerConnectionFactory_ = value;

                if (tc.EntryEnabled) Tr.Exit(tc, "ProviderConnectionFactory.set()");
            }
        }

        /// <summary>
        /// Creates the ibm XMS Connection with the default user identity.
        /// </summary>
        public virtual IConnection CreateConnection()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CreateConnection()");
            try
            {
                // Null credentials leave the user id and password properties unset on the
                // connection, so the provider default identity is used.
                return CreateConnection(null, null);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "CreateConnection()");
            }
        }

        /// <summary>
        /// Creates the IBM XMS Connection with specified user identity.
        /// </summary>
        public virtual IConnection CreateConnection(String userID, String password)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CreateConnection(String,String)");
            if (tc.DebugEnabled)
                Tr.Debug(tc, "CreateConnection(String,String), UserId = " + userID +
                        "Password = *******");

            XmsConnectionImpl conn = null;

            try
            {
                // At this point we assume that datatype dependent
                // properties verification has been already done through specific
                // connectionFactory interface methods so we do not need to do
                // any property validation here.

                conn = new XmsConnectionImpl(this);

                // An empty string is not null, so it is still stored and passed to the provider.
                if (userID != null)
                    conn.SetStringProperty("XMSC_USERID", userID);

                if (password != null)
                    conn.SetStringProperty("XMSC_PASSWORD", password);

                // Create the Provider Connection
                IBM.XMS.Provider.ProviderConnection pConn = 
                    providerConnectionFactory_.CreateProviderConnection(conn);

                // Set the ProviderConnection reference on the XMS Connection
                conn.ProviderConnection = pConn;

                // Set the actual version of the MQ client/server in use
                // when tuning the clients connection type name
                String version = conn.GetStringProperty("XMSC_WMQ_PROVIDER_VERSION");

                // The version is read after the provider connection exists, because the provider
                // is what fills it in.
                if (version != null)
                {
                    int mqversion = 0;

                    // Only the major number counts: "6.0.2" gives 6, and "7" gives 7; a
                    // non-numeric part makes Convert.ToInt32 throw.
                    if (version.IndexOf('.') != -1)
                    {
                        String[] parts = version.Split('.'); // Split on dot
                        mqversion = Convert.ToInt32(parts[0]);
                    }
                    else
                        mqversion = Convert.ToInt32(version);

                    // Connections to a version 6 or older provider get the IBM.XMS.WMQ type name,
                    // which the close path relies on.
                    if (mqversion <= 6)
                    {
                        // Set the connection type name on the client connection
                        conn.connectionTypeName_ = "IBM.XMS.WMQ"; // Needed for tidy close for MQ V6
                    }
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "CreateConnection(Stirng,String)");
            }
            return conn;
        }
    }// end of class
} // end of namespace
