using System;
using System.Collections;


using IBM.XMS;
using IBM.XMS.Admin;
using IBM.XMS.Core;
using IBM.XMS.Impl;
using IBM.XMS.Util;

namespace IBM.XMS.Impl
{

  /// <summary>
  /// Class <code>ConnectionFactory</code> implements the IConnectionFactory interface.
  /// </summary>
  internal class ConnectionFactory : PropertyContext, IConnectionFactory
  {
    // Initial capacity of the hashtable
    private const int INITIAL_CAPACITY = 20;
    private Hashtable properties_ = Hashtable.Synchronized(new Hashtable(INITIAL_CAPACITY));
    protected PropertyContextAccessorMap propAccessors = new PropertyContextAccessorMap();

    private static readonly TraceComponent tc =
      Tr.Register(typeof(ConnectionFactory), "XmsExternal", "IBM.XMS.NLS.CWSIAXMSMessages");


    /// <summary>
    /// Constructor for ConnectionFactory
    /// </summary>
    internal ConnectionFactory(ConnectionType connType) : base()
    {
      try
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "ConnectionFactoryImpl");

        connectionType_ = connType;

        // default values for property
        if (connType == ConnectionType.WPM)
          properties_[XMSC.XMSC_CONNECTION_TYPE] = XMSC.CT_WPM;
        else if (connType == ConnectionType.RTT)
          properties_[XMSC.XMSC_CONNECTION_TYPE] = XMSC.CT_RTT;

        // Populate the accessor map
        // Common settings
        propAccessors.AddMapping(this, XMSC.XMSC_CLIENT_ID, "ClientID", typeof(string));
        // The user ID and password accessors apply to every connection type, so GetObjectProperty
        // masks the password in trace output.
        propAccessors.AddMapping(this, XMSC.XMSC_USERID, "UserName", typeof(string));
        propAccessors.AddMapping(this, XMSC.XMSC_PASSWORD, "Password", typeof(string));
        
        // Different accesses for differnt conn types
        if (connType == ConnectionType.WPM)
        {
          propAccessors.AddMapping(this, XMSC.XMSC_WPM_READ_AHEAD, "ReadAhead", typeof(int));
          propAccessors.AddMapping(this, XMSC.XMSC_WPM_TEMP_Q_PREFIX, "TempQueueNamePrefix", typeof(string));
          propAccessors.AddMapping(this, XMSC.XMSC_WPM_TEMP_TOPIC_PREFIX, "TempTopicNamePrefix", typeof(string));
          // Some keys are literal strings, not XMSC constants, and they must match the same
          // literals used in the property setters and in CreateConnection.
          propAccessors.AddMapping(this, "durableSubscriptionHome", "WpmDurableSubscriptionHome", typeof(string));
          propAccessors.AddMapping(this, XMSC.XMSC_WPM_NON_PERSISTENT_MAP, "NonPersistentMapping", typeof(int));
          propAccessors.AddMapping(this, XMSC.XMSC_WPM_PERSISTENT_MAP, "PersistentMapping", typeof(int));
          propAccessors.AddMapping(this, XMSC.XMSC_WPM_TARGET_GROUP, "Target", typeof(string));
          propAccessors.AddMapping(this, XMSC.XMSC_WPM_TARGET_TYPE, "TargetType", typeof(string));
          propAccessors.AddMapping(this, XMSC.XMSC_WPM_TARGET_SIGNIFICANCE, "TargetSignificance", typeof(string));
          propAccessors.AddMapping(this, XMSC.XMSC_WPM_TARGET_TRANSPORT_CHAIN, "TargetTransportChain", typeof(string));
          propAccessors.AddMapping(this, XMSC.XMSC_WPM_PROVIDER_ENDPOINTS, "ProviderEndpoints", typeof(string));
          propAccessors.AddMapping(this, XMSC.XMSC_WPM_CONNECTION_PROXIMITY, "ConnectionProximity", typeof(string));
          propAccessors.AddMapping(this, "busName", "BusName", typeof(string));
          propAccessors.AddMapping(this, "multicast", "Multicast", typeof(int));
          propAccessors.AddMapping(this, XMSC.XMSC_WPM_MULTICAST_INTERFACE, "MulticastInterface", typeof(string));
          propAccessors.AddMapping(this, XMSC.XMSC_WPM_SSL_CIPHER_SUITE, "SslCipherSpec", typeof(string));
          propAccessors.AddMapping(this, XMSC.XMSC_WPM_SSL_KEY_REPOSITORY, "SslKeyRepository", typeof(string));
          propAccessors.AddMapping(this, XMSC.XMSC_WPM_SSL_KEYRING_PW, "SslKeyringPw", typeof(string));
          propAccessors.AddMapping(this, XMSC.XMSC_WPM_SSL_KEYRING_STASH_FILE, "SslKeyringStashFile", typeof(string));
          propAccessors.AddMapping(this, XMSC.XMSC_WPM_SSL_KEYRING_LABEL, "SslKeyringLabel", typeof(string));
          propAccessors.AddMapping(this, XMSC.XMSC_WPM_SSL_FIPS_REQUIRED, "SslFipsRequired", typeof(bool));
        }
        else if (connType == ConnectionType.RTT)
        {
          // RTT maps a smaller set of names. A WPM-only name set on an RTT factory falls through
          // to the raw hashtable without validation.
          propAccessors.AddMapping(this, XMSC.XMSC_RTT_CONNECTION_PROTOCOL, "ConnectionProtocol", typeof(int));
          propAccessors.AddMapping(this, XMSC.XMSC_RTT_HOST_NAME, "ServerName", typeof(string));
          propAccessors.AddMapping(this, XMSC.XMSC_RTT_PORT, "PortNumber", typeof(int));
          propAccessors.AddMapping(this, XMSC.XMSC_RTT_LOCAL_ADDRESS, "LocalAddress", typeof(string));
          
          propAccessors.AddMapping(this, "multicast", "Multicast", typeof(int));
          propAccessors.AddMapping(this, XMSC.XMSC_RTT_BROKER_PING_INTERVAL, "ClientPingInterval", typeof(int));
        }
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "ConnectionFactoryImpl");
      }
    }


    // -----------------------------------------------------------------------
    /// <summary>
    /// Returns the value of the property identified by name.
    /// Returns a null if the property does not exist.
    /// </summary>
    /// <param name="name"> the name of the property.</param>
    /// <returns>
    /// the value of the property
    /// </returns>
    /// <exception cref="XMSException">
    /// XMSException If operation fails due to an XMS error.
    /// </exception>
    public override object GetObjectProperty(string name)
    {
      try
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "GetObjectProperty()");

        if (tc.DebugEnabled)
          Tr.Debug(tc, "GetObjectProperty(): name = " + name);

        CheckPropName(name, "GetObjectProperty");

        // Call the accessors if there is a desired match.
        object value = null;
        // Properties that have an accessor mapping and a stored value go through the matching public
        // property, so its type checks and validation run. Any other name falls through to the raw hashtable.
        bool accessDone = false;
        if (properties_[name] != null)
          accessDone = propAccessors.ExecuteGet(name, out value);

        // If no accessor, this was a special-case property (maploaded or such)
        if (accessDone == false)
        {
          value = properties_[name];
        }

        if (tc.DebugEnabled)
          Tr.Debug(tc, "GetObjectProperty(): value = " +
            ((name == XMSC.XMSC_PASSWORD || name == XMSC.XMSC_WPM_SSL_KEYRING_PW) ? "****" : value));

        return value;

      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "GetObjectProperty()");
      }
    }



    // -----------------------------------------------------------------------
    ///<summary>
    /// Sets the value of a named property associated with this object.
    ///</summary>
    /// <param name="name"> the name of the property to set.</param>
    /// <param name="value"> the value to set.</param>
    /// <exception cref="XMSException">
    /// An XMSException may be thrown if an error occurs.
    /// </exception>
    public override void SetObjectProperty(string name, object value)
    {
      try
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "SetObjectProperty()");
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "SetObjectProperty(): name = " + name);
          Tr.Debug(tc, "SetObjectProperty(): value = " +
            ((name == XMSC.XMSC_PASSWORD || name == XMSC.XMSC_WPM_SSL_KEYRING_PW) ? "****" : value));
        }

        // The connection type is fixed by the constructor, so this name is refused before
        // CheckPropName and before any accessor is tried.
        if (name.Equals(XMSC.XMSC_CONNECTION_TYPE))
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "SetObjectProperty Via Exception, invalid property ");
          throw XMSErrUtil.NewException(
            typeof(XMSException),
            "EXCEPTION_RECEIVED_CWSIA0241",
            new object[]{name + ":ReadOnly", "SetObjectProperty(" + name + ")"});
        }

        CheckPropName(name, "SetObjectProperty");

        // Call the accessors if there is a desired match.
        bool accessDone = propAccessors.ExecuteSet(name, value);

        // If no accessor, this was a special-case property (maploaded or such)
        if (accessDone == false)
        {
          // Names with no accessor are stored without validation. The value reaches the connection
          // only through the merge in CreateConnection.
          properties_[name] = value;
        }
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "SetObjectProperty()");

      }
    } // End SetObjectProperty()



    // -----------------------------------------------------------------------
    /// <summary>
    /// Creates a connection with default user identity.
    ///
    /// The connection is created in stopped mode.
    /// No messages will be delivered until the Connection.start method is 
    /// explicitly called.
    /// 
    /// </summary>
    /// <returns> A newly created Connection </returns>
    /// <exception cref="XMSException">
    /// If the connection factory fails to create a connection due to some
    /// internal error.
    /// </exception>
    /// <exception cref="SecurityException">
    /// If client authentication fails due to an invalid user ID or password.
    /// </exception>
    public IConnection CreateConnection()
    {
      try
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "CreateConnection()");

        string userName = null;
        string password = null;

        // The stored identity is used only when both the user name and the password are set. If
        // only one is set, both nulls are passed on, and the two-argument overload then reads
        // UserName and Password again.
        if (((UserName != null) && (Password != null)))
        {
           userName = UserName;
           password = Password;
        }

        IConnection retConn = CreateConnection(userName, password);

        if (tc.DebugEnabled)
          Tr.Debug(tc, "CreateConnection(): Return connection : " + retConn);

        return retConn;
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "CreateConnection()");

      }
    } // End CreateConnection()



    // -----------------------------------------------------------------------
    /// <summary>
    /// Creates a connection with specific user identity.
    ///
    /// The connection is created in stopped mode.
    /// No messages will be delivered until the Connection.start method is 
    /// explicitly called.
    /// </summary>
    /// <param name="userName">the client's user name</param>
    /// <param name="password">the client's password</param>
    /// <returns>A newly created Connection</returns>
    /// <exception cref="XMSException">
    ///  If the connection factory fails to create a connection due to an internal error.
    /// </exception>
    /// <exception cref="SecurityException">
    /// If client authentication fails due to an invalid user ID or password.
    /// </exception>
    public IConnection CreateConnection(string userName, string password)
    {
      try
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "CreateConnection(String, String)");

        // both userName and Password need to be null for the defaultidentity to have any effect.
        if (((userName == null) && (password == null)))
        {
          userName = UserName;
          password = Password;
        }

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "CreateConnection(String, String): userName = " + userName);
          Tr.Debug(tc, "CreateConnection(String, String): password = " +
            ((password == null) ? "<null>" : "****"));
        }

        // Get a hashtable with default prop values.
        Hashtable connProps = GetConnectionDefaultPropValues(connectionType_);
        // Add the user set properties and over ride defaults with user set values
        foreach( DictionaryEntry setProp in properties_ )
        {
          // Entries in properties_ overwrite the per-type defaults key by key. A key the caller
          // never set keeps its default, and a key set to null does overwrite its default with
          // null. For example, a WPM factory whose PersistentMapping was never set passes 35.
          connProps[setProp.Key] = setProp.Value;
        }

        // Get the ConnectionFactory from the factory
        ISICoreConnectionFactory coreFactory = ConnectionFactoryFactory.GetFactory(GetIntProperty(XMSC.XMSC_CONNECTION_TYPE));

        // ----------------------------------------------------------------------------------
        // Create the ISICoreConnectionFactoryProperties object from the connProps hashMap
        // ----------------------------------------------------------------------------------
        ISICoreConnection spiCoreConn = null;
        SICoreConnectionProperties spiConnProps = null;

        try
        {
          // Property mapping runs inside the try block, so failures from building the core
          // properties are translated into the same exceptions as failures from the core factory.
          spiConnProps = PropertyMapper.XmsToSIConnectionFactoryProperties(connProps);

          // Call the core conn factory to create the CoreConnection
          spiCoreConn = coreFactory.CreateConnection(userName, password, spiConnProps);
        }
        catch (SIAuthenticationException e)
        {
          throw XMSErrUtil.NewException(
            typeof(SecurityException),
            "AUTHENTICATION_FAILED_CWSIA0004", new object[]{userName}, e, this, tc);
        }
        catch (SINotAuthorizedException e)
        {
          throw XMSErrUtil.NewException(
            typeof(SecurityException),
            "AUTHENTICATION_FAILED_CWSIA0004", new object[]{userName}, e, this, tc);
        }
        catch (SIConnectionUnavailableException e)
        {
          throw XMSErrUtil.NewException( 
            typeof(XMSException),
            XMSC.EXCEPTION_RECEIVED_CWSIA0241, new object[] {"", "ConnectionFactory.CreateConnection"},
            e, this, tc);
        }
        catch (SIException e)
        {
          // These two message prefixes and every other SIException all become an XMSException with
          // the same key and inserts. Only the other case passes the extra "XMS_IMPL_61" argument.
          if ( e.Message.StartsWith("CWSIT0003E:") || e.Message.StartsWith("CWSIT0006E:") )
          {
            throw XMSErrUtil.NewException( 
              typeof(XMSException),
              XMSC.EXCEPTION_RECEIVED_CWSIA0241, new object[] {"", "ConnectionFactory.CreateConnection"},
              e, this, tc);          
          }
          else
          {
            throw XMSErrUtil.NewException( 
              typeof(XMSException),
              XMSC.EXCEPTION_RECEIVED_CWSIA0241, new object[] {"", "ConnectionFactory.CreateConnection"},
              e, this, tc, "XMS_IMPL_61");
          }
        }
        catch (System.Net.Sockets.SocketException e)
        {
          throw XMSErrUtil.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSIA0241",
            new object[] {e, "ConnectionFactory.CreateConnection"}, e, this, tc);
        }

        // -----------------------------------------------------------------
        // Now create the Connection hashMap from the Factory object's hashMap
        // and the SpiCoreConnection hashMap.
        // -----------------------------------------------------------------
        Hashtable connMap = new Hashtable();
        // Now load the connMap with properties relevant for connection objects

        if (connectionType_ == ConnectionType.WPM)     // IF A WPM connection
        {
          connMap[XMSC.XMSC_CONNECTION_TYPE] = connProps[XMSC.XMSC_CONNECTION_TYPE];
          connMap[XMSC.XMSC_CLIENT_ID] = connProps[XMSC.XMSC_CLIENT_ID];
          connMap[XMSC.XMSC_WPM_NON_PERSISTENT_MAP] = connProps[XMSC.XMSC_WPM_NON_PERSISTENT_MAP];
          connMap[XMSC.XMSC_WPM_PERSISTENT_MAP] = connProps[XMSC.XMSC_WPM_PERSISTENT_MAP];
          connMap[XMSC.XMSC_WPM_READ_AHEAD] = connProps[XMSC.XMSC_WPM_READ_AHEAD];

          connMap["durableSubscriptionHome"] = connProps["durableSubscriptionHome"];
          connMap[XMSC.XMSC_WPM_TEMP_Q_PREFIX] = connProps[XMSC.XMSC_WPM_TEMP_Q_PREFIX];
          connMap[XMSC.XMSC_WPM_TEMP_TOPIC_PREFIX] = connProps[XMSC.XMSC_WPM_TEMP_TOPIC_PREFIX];
          // Messaging engine name, port and host come from the mapped core properties, not from
          // the factory, so they show the values resolved from the endpoints.
          connMap[XMSC.XMSC_WPM_ME_NAME] = spiConnProps.MEName;
          connMap[XMSC.XMSC_WPM_PORT] = spiConnProps.Port;
          connMap[XMSC.XMSC_WPM_HOST_NAME] = spiConnProps.HostName; 

          connMap[XMSC.XMSC_WPM_CONNECTION_PROTOCOL] = PropertyMapper.TransportChainToXMSConnectionProtocol(spiConnProps.Transport);

          connMap["multicast"] = connProps["multicast"];

        }
        else if (connectionType_ == ConnectionType.RTT)     // IF A RTT connection
        {
          // Set Properties in RTT connecitons that the XMS attributes users
          // use to change values
          // ------------------------------------------------------------------------
          connMap[XMSC.XMSC_CONNECTION_TYPE] = connProps[XMSC.XMSC_CONNECTION_TYPE];
          connMap[XMSC.XMSC_CLIENT_ID] = connProps[XMSC.XMSC_CLIENT_ID];
          connMap["multicast"] = connProps["multicast"];
          connMap[XMSC.XMSC_RTT_BROKER_PING_INTERVAL] = connProps[XMSC.XMSC_RTT_BROKER_PING_INTERVAL];
        }

        // -------------------------------------------------------------------
        // Now the spiCoreConn has been created -- create the XMS Connection
        // object using language-specific ctor to create an XMS connection
        // -------------------------------------------------------------------
        Connection retConn = InstantiateConnection(spiCoreConn, connMap);

        // --------------------------------------
        // Fill in properties on the connection object (derived from the core connection
        // prop values)
        // --------------------------------------
        if (connectionType_ == ConnectionType.WPM)     // IF A WPM connection
        {
          retConn.SetIntProperty(XMSC.XMSC_CONNECTION_TYPE, XMSC.CT_WPM);
          retConn.SetStringProperty(XMSC.XMSC_WPM_CONNECTION_PROXIMITY, spiConnProps.BootstrapParameters.ConnectionProximity);
          retConn.SetStringProperty(XMSC.XMSC_WPM_TARGET_SIGNIFICANCE, spiConnProps.BootstrapParameters.TargetSignificance);
          retConn.SetIntProperty(XMSC.XMSC_WPM_NON_PERSISTENT_MAP, spiConnProps.NonPersistentMap);
          retConn.SetIntProperty(XMSC.XMSC_WPM_PERSISTENT_MAP, spiConnProps.PersistentMap);
          retConn.SetStringProperty(XMSC.XMSC_WPM_TARGET_TYPE, spiConnProps.BootstrapParameters.TargetGroupType);
        }
        else if (connectionType_ == ConnectionType.RTT)          // IF A RTT connection
        {
          // Set Properties in RTT connecitons that the XMS core user
          // needs read-only access to -- before these properties were
          // not exposed and not available to the user
          // ------------------------------------------------------------------------
          retConn.SetIntProperty(XMSC.XMSC_CONNECTION_TYPE, XMSC.CT_RTT);
          retConn.SetStringProperty(XMSC.XMSC_RTT_CONNECTION_PROTOCOL, spiConnProps.Transport.ToString());
          retConn.SetIntProperty(XMSC.XMSC_RTT_BROKER_PING_INTERVAL, spiConnProps.ClientPingInterval);
          // In the RTT case "multicast" is passed as an int in connMap, then overwritten here as
          // the string form of the subscription protocol.
          retConn.SetStringProperty("multicast", spiConnProps.SubscriptionProtocol.ToString());
        }

        if (tc.DebugEnabled)
          Tr.Debug(tc, "CreateConnection(String, String): return connection : " +  retConn);
        return retConn;
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "CreateConnection(String, String)");

      }
    } // End of CreateConnection(String, String) method


    // -----------------------------------------------------------------------
    /// <summary>
    /// Get an Instance of a Connection object
    /// </summary>
    /// <returns>a new instance of a Connection object</returns>
    protected virtual Connection InstantiateConnection(ISICoreConnection coreConn, IDictionary passThruProps)
    {
      try
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "InstantiateConnection()");
        Connection con = new Connection(coreConn, passThruProps);
        
        if (tc.DebugEnabled)
          Tr.Debug(tc, "InstantiateConnection(): Return Connection: " + con);
        return con;
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "InstantiateConnection()");
      }
    }


    /// <summary>
    /// Sets the default client identifier used for connections created by this factory.
    /// 
    /// Specifying a client identifier for the connection factory relieves a client of
    /// the need to explicitly configure a client identifier (see the
    /// Connection.ClientID property). However, since there is a single client
    /// identifier defined for the connection factory, the application may create a connection
    /// using this client identifier only once.
    /// 
    /// Any subsequent attempt by an application to create a connection using
    /// this factory will fail (an ConnectionFailureException will be thrown).
    /// 
    /// If the client identifier is null then the ConnectionFactory will create
    /// a unique client identifier each time that a connection is created.
    /// </summary>
    public string ClientID
    {
      get
      {
        return (string)properties_[XMSC.XMSC_CLIENT_ID];
      }
      set
      {
        try
        {
          if (tc.EntryEnabled)
            Tr.Entry(tc, "ClientID.set()");

          if (tc.DebugEnabled)
            Tr.Debug(tc, "Client.set(): clientID value = " + value);

          // An empty client ID is stored as null, so "" and null mean the same thing to the
          // connection.
          if (value == "")
            value = null;

          properties_[XMSC.XMSC_CLIENT_ID] = value;
        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "ClientID.set()");
        }
      }
    } // End set


    /// <summary>
    /// Sets the default bus name used for connections created by this factory.
    /// 
    /// bus name -- identifies the SI Bus to create the connection to.  If null, connection will be made to the 
    /// current local bus, which is only valid within the WebSphere environment.
    /// </summary>
    public string BusName
    {
      get
      {
        return (string)properties_["busName"];
      }

      set
      {
        try
        {
          if (tc.EntryEnabled)
            Tr.Entry(tc, "BusName.set()");

          if (tc.DebugEnabled)
            Tr.Debug(tc, "BusName.set(): value = " + value);

          // Null is rejected here, and the error raised is InvalidDestinationException, not
          // XMSException.
          if (value == null)
          {
            if (tc.DebugEnabled)
              Tr.Debug(tc, "BusName.set() value == null");
            throw XMSErrUtil.NewException(
              typeof(InvalidDestinationException),
              XMSC.INVALID_VALUE_CWSIA0261,
              new object[]{"BusName", value}, null, this);
          }

          properties_["busName"] = value;
        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "BusName.set()");
        }
      }
    } // End set

    /// <summary>
    /// Get the port number on which the HOST provider endpoint is listening.
    /// Valid for RT connections
    /// </summary>
    public int PortNumber
    {
      get
      {
        string prop = null;
        switch (connectionType_)
        {
          case ConnectionType.WPM:
            // PortNumber has no WPM storage, because WPM uses ProviderEndpoints instead. For any
            // other type prop stays null, and indexing with a null key throws.
            throw new NotSupportedException("PortNumber.get: WPM");

          case ConnectionType.RTT:
            prop = XMSC.XMSC_RTT_PORT;
            break;

          case ConnectionType.WMQ:
            prop = XMSC.XMSC_WMQ_PORT;
            break;
        }
        // The cast unboxes the stored value. If the port was never set the entry is null and the
        // unboxing throws, because the RTT default of 1506 is only applied in
        // GetConnectionDefaultPropValues.
        return (int)properties_[prop];
      }

      set
      {
        try
        {
          if (tc.EntryEnabled)
            Tr.Entry(tc, "PortNumber.set()");

          if (tc.DebugEnabled)
            Tr.Debug(tc, "PortNumber.set(): value = " + value);

          switch (connectionType_)
          {
            case ConnectionType.WPM:
              throw new NotSupportedException("PortNumber.set: WPM");

            case ConnectionType.RTT:
              properties_[XMSC.XMSC_RTT_PORT] = value;
              break;

            case ConnectionType.WMQ:
              properties_[XMSC.XMSC_WMQ_PORT] = value;
              break;
          }
        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "PortNumber.set()");

        }
      }

    }   // end set

    /// <summary>
    /// Get the host name of the queue manager to which the HOST
    /// client will connect
    /// Valid for RT connections
    /// </summary>
    public string ServerName
    {
      get
      {
        string prop = null;
        switch(connectionType_)
        {
          case ConnectionType.WPM:
            throw new NotSupportedException("ServerName.get: WPM");

          case ConnectionType.RTT:
            prop = XMSC.XMSC_RTT_HOST_NAME;
            break;

          case ConnectionType.WMQ:
            prop = XMSC.XMSC_WMQ_HOST_NAME;
            break;
        }
        return (string)properties_[prop];
      }

      set
      {
        try
        {
          if (tc.EntryEnabled)
            Tr.Entry(tc, "ServerName.set()");

          if (tc.DebugEnabled)
            Tr.Debug(tc, "ServerName.set(): value = " + value);

          if (value == null)
          {
            if (tc.DebugEnabled)
              Tr.Debug(tc, "ServerName.set(): Invalid value == null");
            throw new ArgumentNullException("value");
          }

          try
          {
            try
            {
              // This function validates the input to check that the host name either by
              // correctly resolving or validates as a correct IP address.
              InternetProtocol.GetIPAddress(value);
            }
            catch (Exception inne)
            {
              throw XMSErrUtil.NewException(
                typeof(XMSException),
                XMSC.INVALID_VALUE_CWSIA0261,
                new object[2] { "server name", value },
                inne, this);
            }
          }
          catch (Exception e)
          {
            if (tc.DebugEnabled)
              Tr.Debug(tc, "ServerName.set(): Caught exception: " + e);
            // Rethrowing with "throw e" resets the stack trace of the exception built above.
            throw e;
          }

          // The connection-type check runs after the lookup, so a WPM factory performs a DNS
          // lookup before it throws NotSupportedException.
          switch (connectionType_)
          {
            case ConnectionType.WPM:
              throw new NotSupportedException("ServerName.set: WPM");

            case ConnectionType.RTT:
              properties_[XMSC.XMSC_RTT_HOST_NAME] = value;
              break;

            case ConnectionType.WMQ:
              properties_[XMSC.XMSC_WMQ_HOST_NAME] = value;
              break;
          }

        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "ServerName.set()");
        }
      }

    }  // End set


    // -----------------------------------------------------------------------
    /// <summary>
    /// Sets the default username used when authenticating new
    /// connection creation requests associated with the ConnectionFactory.
    /// </summary>
    public string UserName
    {
      get
      {
        return (string)properties_[XMSC.XMSC_USERID];
      }
      set
      {
        try
        {
          if (tc.EntryEnabled)
            Tr.Entry(tc, "UserName.set()");

          if (tc.DebugEnabled)
            Tr.Debug(tc, "UserName.set(): value = " + value);

          properties_[XMSC.XMSC_USERID] = value;
        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "UserName.set()");
        }
      }
    } // End set



    // -----------------------------------------------------------------------
    /// <summary>
    /// Set the  connection's default read ahead behavior when delivering
    /// messages from a remote WPM queue to a WPM consumer.
    /// XMSC.READ_AHEAD_ALWAYS - All messages will be delivered to the client
    /// proactively.
    /// XMSC.READ_AHEAD_OFF - Messages will never be proactively retrieved 
    /// from the remote queue.
    /// XMSC.READ_AHEAD_AUTO - All connections created to the defining
    /// consumers will be divided into two groups - those that consume messages
    /// asynchronously (i.e.. MessageListeners) and those that consume messages
    /// synchronously (i.e. MessageConsumer.receiveXXX). Messages may be
    /// proactively sent to client's consuming messages synchronously within the
    /// following constraints.
    /// 1. Messages marked with a persistence of XMSC.DELIVERY_PERSISTENT will not
    ///    be proactively delivered and must be requested by the consumer.
    /// 2. Messages marked with XMS_EXPIRATION > 0 will not be proactively delivered
    ///    and must be requested by the consumer.
    /// 3. No more then 10 messages, and no more then 100KB of message body
    ///    will be proactively delivered before requiring explicit synchronization
    ///    by the consumer.  Note, that the 10 message limit must be hit for
    ///    100 KB limit to apply.
    /// A consumer's session will perstiodically resynchronize consumption state
    /// to the bus to prevent the loss of messages due to failure on the core
    /// or client connection.
    /// default = XMSC.READ_AHEAD_AUTO
    /// </summary>
    public int ReadAhead
    {
      get
      {
        return (int)properties_[XMSC.XMSC_WPM_READ_AHEAD];
      }
      set
      {
        try
        {
          if (tc.EntryEnabled)
            Tr.Entry(tc, "ReadAhead.set()");

          if (tc.DebugEnabled)
            Tr.Debug(tc, "ReadAhead.set(): value = " + value);

          // The accepted values are -2, 0 and 1. The default applied at connection time is -2.
          if ((value != -2) && 
             ((value != 1) && 
             (value != 0))) 
          {
            throw XMSErrUtil.NewException(
              typeof(XMSException),
              XMSC.INVALID_VALUE_CWSIA0261,
              new object[] { "ReadAhead", value }, null, this, tc);
          }

          properties_[XMSC.XMSC_WPM_READ_AHEAD] = value;
        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "ReadAhead.set()");
        }
      }
    } // End set


    // -----------------------------------------------------------------------
    /// <summary>
    /// Set the temporary queue name prefix to be used when assigning unique
    /// names to temporary queues.  This should not include a trailing period.
    /// If value is set to null or "", the name prefix is removed.
    /// </summary>
    public string TempQueueNamePrefix
    {
      get
      {
        return (string)properties_[XMSC.XMSC_WPM_TEMP_Q_PREFIX];
      }
      set
      {
        try
        {
          if (tc.EntryEnabled)
            Tr.Entry(tc, "TempQueueNamePrefix.set()");

          if (tc.DebugEnabled)
            Tr.Debug(tc, "TempQueueNamePrefix.set(): value = " + value);

          if (value != null && value != "")
          {
            // This prefix cannot be longer than 12 characters (including the final period )
            // as document in the admin guide so throw an exception if this is the case.
            // The current UID length is 29 which means that the maximum number of temp
            // destinations that can be supported is based on this being 41-12=29
            if (value.Length > 12)
            {
              throw XMSErrUtil.NewException(
                typeof(XMSException),
                "DESTINATION_PREFIX_LONG_CWSIA1025",
                new object[]{value}, null, this, tc);
            }

            properties_[XMSC.XMSC_WPM_TEMP_Q_PREFIX] = value;

            if (tc.DebugEnabled)
              Tr.Debug(tc, "TempQueueNamePrefix.set_():  Set to " + value);
          }
          else
          {
            // Null and "" both remove the prefix, so the merge in CreateConnection passes null to
            // the connection.
            properties_[XMSC.XMSC_WPM_TEMP_Q_PREFIX] = null;

            if (tc.DebugEnabled)
              Tr.Debug(tc, "TempQueueNamePrefix.set_():  Set to null.");
          }
        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "TempQueueNamePrefix.set()");
        }
      }
    } // End set


    // -----------------------------------------------------------------------
    /// <summary>
    /// Set the temporary topic name prefix to be used when assigning unique
    /// names to temporary topics.  This should not include a trailing period.
    /// If value is set to null or "", the name prefix is removed.
    /// </summary>
    public string TempTopicNamePrefix
    {
      get
      {
        return (string)properties_[XMSC.XMSC_WPM_TEMP_TOPIC_PREFIX];
      }
      set
      {
        try
        {
          if (tc.EntryEnabled)
            Tr.Entry(tc, "TempTopicNamePrefix.set()");

          if (tc.DebugEnabled)
            Tr.Debug(tc, "TempTopicNamePrefix.set(): value = " + value);

          if (value != null && value != "")
          {
            // This prefix cannot be longer than 12 characters (including the 
            // final period) as document in the admin guide so throw an exception 
            // if this is the case.
            // The current UID length is 29 which means that the maximum number 
            // of temp destinations that can be supported is based on this being 
            // 41-12=29.
            if (value.Length > 12)
            {
              throw XMSErrUtil.NewException(
                typeof(XMSException),
                "DESTINATION_PREFIX_LONG_CWSIA1025",
                new object[]{value}, null, this, tc);
            }

            properties_[XMSC.XMSC_WPM_TEMP_TOPIC_PREFIX] = value;

            if (tc.DebugEnabled)
              Tr.Debug(tc, "TempTopicNamePrefix.set_(): Set to " + value);
          }
          else
          {
            properties_[XMSC.XMSC_WPM_TEMP_TOPIC_PREFIX] = null;

            if (tc.DebugEnabled)
              Tr.Debug(tc, "TempTopicNamePrefix.set_(): Set to null.");
          }
        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "TempTopicNamePref.set_()");

        }
      }
    } // End set

    // -----------------------------------------------------------------------
    /// <summary>
    /// Set the durable subscription home location where durable subscription
    /// data is persisted.
    /// value default = "any", value may be one of "any", or the alias value or
    /// actual name of a busMember hosting the messaging engine associated with
    /// the JMS client's connection's ME using the connection proximity set for the
    /// connection.
    /// To persist durable subscription data along side the connection
    ///  use (/durableSubscriptionHome/@aliasForThe)
    /// </summary>
    public string WpmDurableSubscriptionHome
    {
      get
      {
        return (string)properties_["durableSubscriptionHome"];
      }
      set
      {
        try
        {
          if (tc.EntryEnabled)
            Tr.Entry(tc, "DurableSubscriptionHome.set()");

          if (tc.DebugEnabled)
            Tr.Debug(tc, "DurableSubscriptionHome.set(): value = " + value);

          properties_["durableSubscriptionHome"] = value;

        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "DurableSubscriptionHome.set()");

        }
      }
    } // End set


    /// <summary>
    /// Set the reliability associated with messages produced with the DELIVERY_REFERENCE
    /// delivery mode.
    /// </summary>
    /// <see cref="IConnectionFactory.NonPersistentMapping"/>
    public int NonPersistentMapping
    {
      get
      {
        return (int)properties_[XMSC.XMSC_WPM_NON_PERSISTENT_MAP];
      }
      set
      {
        try
        {
          if (tc.EntryEnabled)
            Tr.Entry(tc, "NonPersistentMapping.set()");

          if (tc.DebugEnabled)
            Tr.Debug(tc, "NonPersistentMapping.set(): value = " + value);

          // Only the values 0, 5, 15, 25, 35 and 45 are accepted. The default is 15 for
          // non-persistent and 35 for persistent.
          switch(value)
          {
            case 0:
            case 5:
            case 15:
            case 25:
            case 35:
            case 45:
              break;
            default:
              throw XMSErrUtil.NewException(
                typeof(XMSException),
                XMSC.INVALID_VALUE_CWSIA0261,
                new object[] { "NonPersistentMapping", value }, null, this, tc);
          }

          properties_[XMSC.XMSC_WPM_NON_PERSISTENT_MAP] = value;
        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "NonPersistentMapping.set()");
        }

      }
    } // End set


    /// <summary>
    /// assigns the reliability associated with messages produced with the DELIVERY_PERSISTENT
    /// delivery mode.
    /// </summary>
    public int PersistentMapping
    {
      get
      {
        return (int)properties_[XMSC.XMSC_WPM_PERSISTENT_MAP];
      }
      set
      {
        try
        {
          if (tc.EntryEnabled)
            Tr.Entry(tc, "PersistentMapping.set()");

          if (tc.DebugEnabled)
            Tr.Debug(tc, "PersistentMapping.set(): value = " + value);

          switch(value)
          {
            case 0:
            case 5:
            case 15:
            case 25:
            case 35:
            case 45:
              break;
            default:
              throw XMSErrUtil.NewException(
                typeof(XMSException),
                XMSC.INVALID_VALUE_CWSIA0261,
                new object[]{"PersistentMapping", value}, null, this, tc);
          }

          properties_[XMSC.XMSC_WPM_PERSISTENT_MAP] = value;
        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "PersistentMapping.set()");
        }

      }
    } // End set


    // -----------------------------------------------------------------------
    /// <summary>
    /// Sets the default password used when authenticating new
    /// connection creation requests associated with this Connection Factory.
    /// </summary>
    public string Password
    {
      get {
        return (string)properties_[XMSC.XMSC_PASSWORD];
      }

      set {
        try
        {
          if (tc.EntryEnabled)
            Tr.Entry(tc, "Password.set()");

          if (tc.DebugEnabled)
            if (value == null)
              Tr.Debug(tc, "Password.set(): value = <null>");
            else
              Tr.Debug(tc, "Password.set(): value = <non-null>");

          properties_[XMSC.XMSC_PASSWORD] = value;
        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "Password.set()");
        }
      }
    } // End set

    // -----------------------------------------------------------------------
    /// <summary>
    /// Sets the default target of destinations supplied to MessageProducers
    /// and MessageConsumers.
    /// default = this is a required parameter on created connections.
    /// </summary>
    public string Target
    {
      get
      {
        return (string)properties_[XMSC.XMSC_WPM_TARGET_GROUP];
      }

      set
      {
        try
        {
          if (tc.EntryEnabled)
            Tr.Entry(tc, "Target.set()");

          if (tc.DebugEnabled)
            Tr.Debug(tc, "Target.set(): value = " + value);

          properties_[XMSC.XMSC_WPM_TARGET_GROUP] = value;
        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "Target.set()");
        }
      }
    } // End set


    // -----------------------------------------------------------------------
    /// <summary>
    /// Sets the default target group type for the provider endpoints to which
    /// will be connected.
    /// default = "BusMember"
    /// </summary>
    public string TargetType
    {
      get
      {
        return (string)properties_[XMSC.XMSC_WPM_TARGET_TYPE];
      }
      set
      {
        try
        {
          if (tc.EntryEnabled)
            Tr.Entry(tc, "TargetType.set()");

          if (tc.DebugEnabled)
            Tr.Debug(tc, "TargetType.set(): value = " + value);

          // Matching is exact and case-sensitive, and a null value is rejected.
          if ((value != "BusMember") && 
            ((value != "Custom") && (value != "ME"))) 
          {
            throw XMSErrUtil.NewException(
              typeof(XMSException),
              XMSC.INVALID_VALUE_CWSIA0261,
              new object[]{"TargetType", value},
              null, this, tc);
          } // End if

          properties_[XMSC.XMSC_WPM_TARGET_TYPE] = value;
        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "TargetType.set()");

        }
      }
    } // End set


    // -----------------------------------------------------------------------
    /// <summary>
    /// sets the default significnce to be assigned to the values specified for
    /// the target enpoints to which connections are created.
    /// default = "Preferred"
    /// </summary>
    public string TargetSignificance
    {
      get
      {
        return (string)properties_[XMSC.XMSC_WPM_TARGET_SIGNIFICANCE];
      }
      set
      {
        try
        {
          if (tc.EntryEnabled)
            Tr.Entry(tc, "TargetSignificance.set()");

          if (tc.DebugEnabled)
            Tr.Debug(tc, "TargetSignificance.set(): value = " + value);

          if (value != "Preferred" &&
              value != "Required")
          {
            throw XMSErrUtil.NewException(
              typeof(XMSException),
              XMSC.INVALID_VALUE_CWSIA0261,
              new object[]{"TargetSignificance", value}, 
              null, this, tc);
          } // End if

          properties_[XMSC.XMSC_WPM_TARGET_SIGNIFICANCE] = value;
        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "TargetSignificance.set()");
        }
      }
    } // End set


    /// <summary>
    /// sets the default chain name associated with a connection.
    /// The value of this property must be a member of the Bus.
    /// Checks for the validity of this parameter should not be made 
    /// until bootstrap parameters are processed.
    /// default = "InboundBasicMessaging"
    /// </summary>
    public string TargetTransportChain
    {
      get
      {
        return (string)properties_[XMSC.XMSC_WPM_TARGET_TRANSPORT_CHAIN];
      }
      set
      {
        try
        {
          if (tc.EntryEnabled)
            Tr.Entry(tc, "TargetTransportChain.set()");

          if (tc.DebugEnabled)
            Tr.Debug(tc, "TargetTransportChain.set(): value = " + value);

          properties_[XMSC.XMSC_WPM_TARGET_TRANSPORT_CHAIN] = value;
        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "TargetTransportChain.set()");

        }
      }
    } // End set


    /// <summary>
    /// sets the endpoints to which the client should connect when creatingWPM connections
    /// The default endpoints to which to connect.  This is triple list of host-name, port,
    /// and chain-name parameters.  If "." is specifed for the hostname, this client will
    /// connect to the local instance of the bus.
    /// </summary>
    public string ProviderEndpoints
    {
      get 
      {
        return (string)properties_[XMSC.XMSC_WPM_PROVIDER_ENDPOINTS];
      }
      set
      {
        try
        {
          if (tc.EntryEnabled)
            Tr.Entry(tc, "ProviderEndpoints.set()");

          if (tc.DebugEnabled)
            Tr.Debug(tc, "ProviderEndpoints.set(): value = " + value);

          // The endpoint string is stored in canonical form, so the getter may return different
          // text from what was set.
          properties_[XMSC.XMSC_WPM_PROVIDER_ENDPOINTS] = WpmEndpoints.Canonicalize(value);

        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "ProviderEndpoints.set()");
        }

      }
    } // End set


    // -----------------------------------------------------------------------
    /// <summary>
    /// sets the topology of the bus in which clients
    /// are to be connected.
    /// value default = "Bus"
    /// </summary>
    public string ConnectionProximity
    {
      get
      {
        return (string)properties_[XMSC.XMSC_WPM_CONNECTION_PROXIMITY];
      }
      set
      {
        try
        {
          if (tc.EntryEnabled)
            Tr.Entry(tc, "ConnectionProximity.set()");

          if (tc.DebugEnabled)
            Tr.Debug(tc, "ConnectionProximity.set(): value = " + value);

          // Matching is exact and case-sensitive, and a null value is rejected.
          if (value != "Bus" && 
              value != "Cluster" &&
              value != "Host" &&
              value != "Server") 
          {
            throw XMSErrUtil.NewException(
              typeof(XMSException),
              XMSC.INVALID_VALUE_CWSIA0261, 
              new object[]{"ConnectionProximity", value},
              null, this, tc);
          } // End if

          properties_[XMSC.XMSC_WPM_CONNECTION_PROXIMITY] = value;
        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "ConnectionProximity.set()");
        }
      }
    } // End set


    /// <summary>
    /// get/set the LocalAddress (<code>[host-name | host-address](:port)?</code>)
    /// that can be used when RTT connecting to the queue manager.
    /// </summary>
    public string LocalAddress
    {
      get
      {
        if (connectionType_ != ConnectionType.RTT)
          throw new NotSupportedException("LocalAddress.get");
        return (string)properties_[XMSC.XMSC_RTT_LOCAL_ADDRESS];
      }
      set
      {
        try
        {
          if (tc.EntryEnabled)
            Tr.Entry(tc, "LocalAddress.set()");

          if (tc.DebugEnabled)
            Tr.Debug(tc, "LocalAddress.set(): value = " + value);

          if (connectionType_ != ConnectionType.RTT)
            throw new NotSupportedException("LocalAddress.set");

          properties_[XMSC.XMSC_RTT_LOCAL_ADDRESS] = value;

        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "LocalAddress.set()");
        }
      }
    } // End set


    /// <summary>
    /// Gets/Sets the connection's default client ping interval (for Messaging Gateway connections)
    /// </summary>
    public int ClientPingInterval
    {
      get
      {
        if (connectionType_ != ConnectionType.RTT)
          throw new NotSupportedException("ClientPingInterval.get");
        return (int)properties_[XMSC.XMSC_RTT_BROKER_PING_INTERVAL];
      }

      set
      {
        try
        {
          if (tc.EntryEnabled)
            Tr.Entry(tc, "ClientPingInterval.set()");

          if (tc.DebugEnabled)
            Tr.Debug(tc, "ClientPingInterval.set(): value = " + value);

          // allow only for mgw trans types
          if (connectionType_ != ConnectionType.RTT)
            throw new NotSupportedException("ClientPingInterval.set");

          properties_[XMSC.XMSC_RTT_BROKER_PING_INTERVAL] = value;
        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "ClientPingInterval.set()");
        }
      }
    } // End set


    /// <summary>
    /// Gets/Sets the connection's default transport type for Messaging Gateway connections
    /// </summary>
    public int ConnectionProtocol
    {
      get
      {
        if (connectionType_ != ConnectionType.RTT)
          throw new NotSupportedException("ConnectionProtocol.get");
        return (int)properties_[XMSC.XMSC_RTT_CONNECTION_PROTOCOL];
      }

      set
      {
        try
        {
          if (tc.EntryEnabled)
            Tr.Entry(tc, "ConnectionProtocol.set()");

          if (tc.DebugEnabled)
            Tr.Debug(tc, "ConnectionProtocol.set(): value = " + value);

          // allow only for mgw trans types
          if (connectionType_ != ConnectionType.RTT)
            throw new NotSupportedException("ConnectionProtocol.set");

          // Only protocol value 1 is accepted, which matches the RTT default.
          if (value != 1)
          {
            throw XMSErrUtil.NewException(
              typeof(XMSException),
              XMSC.INVALID_VALUE_CWSIA0261,
              new object[]{"ConnectionProtocol", value},
              null, this, tc);
          } // End if

          properties_[XMSC.XMSC_RTT_CONNECTION_PROTOCOL] = value;
        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "ConnectionProtocol.set()");
        }
      }
    } // End set


    /// <summary>
    /// Sets the manner (if any) in which subscription state is propogated
    /// to the core and to neighbouring cores (outside the process) of this client
    /// It is undefined whether any subscription propogation to the client's neighbouring
    /// core will configure ROUTED or MULTICAST topologies between the cores.
    /// If this client's inital connecton is to a single instance queue manager,
    /// and ROUTED or MULTICAST topologies are enabled, the client will complete
    /// connect to the queue manager, but publications will fail.
    /// Decalred on the connection because its a per connection thing anyway.
    /// Default ... server or MQ topology def
    /// </summary>
    public int Multicast
    {
      get
      {
        string prop = null;
        switch (connectionType_)
        {
          case ConnectionType.WPM:
            prop = "multicast";
            break;

          case ConnectionType.RTT:
            prop = "multicast";
            break;
        }
        // For any type other than WPM or RTT, prop stays null. The getter also throws when
        // multicast was never set, because the default of 0 is only applied at connection time.
        return (int)properties_[prop];
      }

      set
      {
        try
        {
          if (tc.EntryEnabled)
            Tr.Entry(tc, "Multicast.set()");

          if (tc.DebugEnabled)
            Tr.Debug(tc, "Multicast.set(): value = " + value);

          // The valid ranges differ by type: WPM accepts 0, 1 and 2, while RTT accepts -1, 0, 3, 5
          // and 7. For any other type the value is ignored without an error.
          if (connectionType_ == ConnectionType.WPM)
          {
            if (value != 1 &&
                value != 0 &&
                value != 2)
            {
              throw XMSErrUtil.NewException(
                typeof(XMSException), 
                XMSC.INVALID_VALUE_CWSIA0261,
                new object[]{"Multicast", value}, 
                null, this, tc);
            }
            // End if

            properties_["multicast"] = value;
          }

          else if (connectionType_ == ConnectionType.RTT)
          {
            if (value != -1
              && value != 0
              && value != 7
              && value != 3
              && value != 5)
            {
              throw XMSErrUtil.NewException(
                typeof(XMSException),
                XMSC.INVALID_VALUE_CWSIA0261,
                new object[] { "Multicast", value },
                null, this, tc);
            }
            // End if

            properties_["multicast"] = value;
          }
          // End if connectionType_ == CONNECTION_TYPE_RTT
        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "Multicast.set()");

        }

      }
    } // End set

    /// <summary>
    /// Get and set the outbound interface on which the client will perform broadcast and multicast
    /// operations.
    /// </summary>
    public string MulticastInterface
    {
      get
      {
        if (connectionType_ != ConnectionType.WPM)
          throw new NotSupportedException("MulticastInterface.get");
        return (string)properties_[XMSC.XMSC_WPM_MULTICAST_INTERFACE];
      }
      set
      {
        try
        {
          if (tc.EntryEnabled)
            Tr.Entry(tc, "MulticastInterface.set()");

          if (tc.DebugEnabled)
            Tr.Debug(tc, "MulticastInterface.set(): value = " + value);

          // allow only for mulitcast topologies
          if (connectionType_ != ConnectionType.WPM)
            throw new NotSupportedException("MulticastInterface.set");

          properties_[XMSC.XMSC_WPM_MULTICAST_INTERFACE] = value;
        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "MulticastInterface.set()");
        }
      }

    } // End set

    /// <summary>
    /// Changing this after construction does not change the accessor mappings or the stored
    /// connection-type integer set up by the constructor.
    /// </summary>
    internal ConnectionType ConnectionType
    {
      set
      {
        connectionType_ = value;
      }
      get
      {
        return connectionType_;
      }
    }

    /// <summary>
    /// Sets the SSL cipher suite/spec to be used. One of SSL_CIPHER_SUITE_* constants.
    /// </summary>
    public string SslCipherSpec
    {
      get
      {
        return (string)properties_[XMSC.XMSC_WPM_SSL_CIPHER_SUITE];
      }
      set
      {
        try
        {
          if (tc.EntryEnabled)
            Tr.Entry(tc, "SslCipherSpec.set()");

          if (tc.DebugEnabled)
            Tr.Debug(tc, "SslCipherSpec.set(): value = " + value);

          properties_[XMSC.XMSC_WPM_SSL_CIPHER_SUITE] = value;
        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "SslCipherSpec.set()");
        }
      }
    } // End set

    /// <summary>
    /// SSL KeyRepository propery ... not supported in .NET
    /// </summary>
    public string SslKeyRepository
    {
      get
      {
        return (string)properties_[XMSC.XMSC_WPM_SSL_KEY_REPOSITORY];
      }
      set
      {
        try
        {
          if (tc.EntryEnabled)
            Tr.Entry(tc, "SslKeyRepository.set()");

          if (tc.DebugEnabled)
            Tr.Debug(tc, "SslKeyRepository.set(): value = " + value);

          // Only null is accepted, so the stored value can only be cleared.
          if (value != null)
            throw new NotSupportedException("XMSC.WPM_SSL_KEY_REPOSITORY");

          properties_[XMSC.XMSC_WPM_SSL_KEY_REPOSITORY] = value;

        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "SslKeyRepository.set()");

        }
      }

    } // End set


    /// <summary>
    /// SSL KeyRing password, not supported in .NET
    /// </summary>
    public string SslKeyringPw
    {
      get
      {
        return (string)properties_[XMSC.XMSC_WPM_SSL_KEYRING_PW];
      }
      set
      {
        try
        {
          if (tc.EntryEnabled)
            Tr.Entry(tc, "SslKeyringPw.set()");

          if (tc.DebugEnabled)
            Tr.Debug(tc, "SslKeyringPw.set(): value = " + ((value == null) ? "<null>" : "<non-null>"));

          // Only null is accepted. The password is never logged, only whether it is null.
          if (value != null)
            throw new NotSupportedException("XMSC.WPM_SSL_KEYRING_PW");

          properties_[XMSC.XMSC_WPM_SSL_KEYRING_PW] = value;
        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "SslKeyringPw.set()");
        }
      }
    } // End set


    /// <summary>
    /// SSL KeyRing StashFile
    /// </summary>
    public string SslKeyringStashFile
    {
      get
      {
        return (string)properties_[XMSC.XMSC_WPM_SSL_KEYRING_STASH_FILE];
      }
      set
      {
        try
        {
          if (tc.EntryEnabled)
            Tr.Entry(tc, "SslKeyringStashFile.set()");

          if (tc.DebugEnabled)
            Tr.Debug(tc, "SslKeyringStashFile.set(): value = " + value);

          if (value != null)
            throw new NotSupportedException("XMSC.WPM_SSL_KEYRING_STASH_FILE");

          properties_[XMSC.XMSC_WPM_SSL_KEYRING_STASH_FILE] = value;
        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "SslKeyringStashFile.set()");
        }
      }
    } // End set


    /// <summary>
    /// SSL Keyring Label
    /// </summary>
    public string SslKeyringLabel
    {
      get
      {
        return (string)properties_[XMSC.XMSC_WPM_SSL_KEYRING_LABEL];
      }
      set
      {
        try
        {
          if (tc.EntryEnabled)
            Tr.Entry(tc, "SslKeyringLabel.set()");

          if (tc.DebugEnabled)
            Tr.Debug(tc, "SslKeyringLabel.set(): value = " + value);

          properties_[XMSC.XMSC_WPM_SSL_KEYRING_LABEL] = value;
        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "SslKeyringLabel.set()");
        }
      }
    } // End set

    /// <summary>
    /// SSL Keyrings FipsRequired ... not supported in .NET
    /// </summary>
    public bool SslFipsRequired
    {
      get
      {
        return (bool)properties_[XMSC.XMSC_WPM_SSL_FIPS_REQUIRED];
      }
      set
      {
        try
        {
          if (tc.EntryEnabled)
            Tr.Entry(tc, "SslFipsRequired.set()");

          if (tc.DebugEnabled)
            Tr.Debug(tc, "SslFipsRequired.set(): value = " + value);

          // Only false is accepted. The getter throws when the value was never set, because this
          // key has no default.
          if (value)
            throw new NotSupportedException("XMSC.WPM_SSL_FIPS_REQUIRED");

          properties_[XMSC.XMSC_WPM_SSL_FIPS_REQUIRED] = value;
        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "SslFipsRequired.set()");
        }
      }
    } // End set

    /// <summary>
    /// These defaults are rebuilt for each connection and overridden by the values in properties_.
    /// Only WPM and RTT get defaults, and any other type gets an empty table.
    /// </summary>
    private Hashtable GetConnectionDefaultPropValues(ConnectionType connType)
    {
      // ------------------------------------------------------------------------------
      // This method takes the defaults that are different for each connection type
      // and places them in a Hashtable for passing to the coreConnFactory object.
      // --------------------------------------------------------------------------
      if (tc.EntryEnabled)
        Tr.Entry(tc, "GetConnectionDefaultPropValues()");
      Hashtable connPropMap = new Hashtable();

      // --------------------------------------------------------------
      // Properties that are unique (defaulted and otherwise)
      // for connection types should be defaulted here.
      // ------------------------------------------------------------------------------

      if (connType == ConnectionType.WPM)
      {
        connPropMap[XMSC.XMSC_WPM_PROVIDER_ENDPOINTS] = WpmEndpoints.DefaultEndpointAsString;

        // Set default values of new reliability constants
        connPropMap[XMSC.XMSC_WPM_NON_PERSISTENT_MAP] = 15;
        connPropMap[XMSC.XMSC_WPM_PERSISTENT_MAP] = 35;

        // The read-ahead default is -2, one of the three values the ReadAhead setter accepts.
        connPropMap[XMSC.XMSC_WPM_READ_AHEAD] = -2;
        connPropMap[XMSC.XMSC_WPM_TEMP_Q_PREFIX] = null;
        connPropMap[XMSC.XMSC_WPM_TEMP_TOPIC_PREFIX] = null;
        connPropMap["multicast"] = 0;
        connPropMap[XMSC.XMSC_WPM_TARGET_TRANSPORT_CHAIN] = "InboundBasicMessaging";
        connPropMap[XMSC.XMSC_WPM_CONNECTION_PROXIMITY] = "Bus";
        connPropMap[XMSC.XMSC_WPM_TARGET_TYPE] = "BusMember";
        connPropMap[XMSC.XMSC_WPM_TARGET_SIGNIFICANCE] = "Preferred";
      }
      else if (connType == ConnectionType.RTT)
      {
        connPropMap[XMSC.XMSC_RTT_HOST_NAME] = "localhost";
        // The RTT defaults are used only when the caller has not set the host, port or protocol.
        connPropMap[XMSC.XMSC_RTT_PORT] = 1506;
        connPropMap[XMSC.XMSC_RTT_CONNECTION_PROTOCOL] = 1;
        connPropMap["multicast"] = 0;
      }

      if (tc.EntryEnabled)
        Tr.Exit(tc, "GetConnectionDefaultPropValues()");

      return (connPropMap);
    }

    /// <summary>
    /// Private member variable to hold the connection Type
    /// </summary>
    private ConnectionType connectionType_;
  } // End class ConnectionFactory


}  // namespace IBM.XMS.Impl
