using System;
using System.Collections;
using System.Threading;

using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Core;


namespace IBM.XMS.Impl
{
	/// <summary>
	/// This class implements the XMS Connection interface. 
    /// <p>Provider independent client applications should use the methods
    /// of this class to perform Connection operations.
    /// @status DONE
    /// @ised 2004/09/24
    /// @w.r.t  jms_spec/j2600-medium1.12
    /// @security External Method
    /// </p>
	/// </summary>
	internal class Connection : PropertyContext, IConnection
	{
		#region TraceContext
	private static readonly TraceComponent tc = Tr.Register(typeof(Connection), "XmsExternal", "IBM.XMS.NLS.CWSIAXMSMessages");
    private static readonly NLSHelper nls = tc.NLSHelper;
		#endregion //TraceContext

		#region Enums
		public enum ConnectionState
		{
			Stopped = 0,
			Started = 1,
			Closed = 2
		}
		#endregion // Enums

		#region Constants
		/// <summary>
		/// Number of DUPS received until the client should stop.
		/// 
		/// Currently not used on .NET.
		/// </summary>
		internal const int DEFAULT_DUPS_THRESHOLD = 20;
		#endregion // Constants

    private Hashtable userprops_ = new Hashtable();   // Applications can create their own provider specific properties

		#region Constructors

		/// <summary>
		/// Constructor.  Not API.
		/// </summary>
		/// <param name="coreConnection">Reference to the actual core connection to be encapsulated</param>
		/// <param name="passThruProps">Actual provider properties we will need them all at some point so grab them all now.</param>
		internal Connection(ISICoreConnection coreConnection, IDictionary passThruProps)
		{
      if (tc.EntryEnabled) Tr.Entry(tc, "Connection(IDictionary)");
      try
      {
        if (coreConnection == null)
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "Connection(): coreConnection == null");
          throw new System.ArgumentNullException("coreConnection");
        }

        if (passThruProps == null)
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "Connection(): passThruProps == null");
          throw new System.ArgumentNullException("passThruProps");
        }

        // Note extremely important that we save off the coreConnect so we can actually use it for jet work
        coreConnection_ = coreConnection;
        passThruProps_ = passThruProps;

        // if the client id is not null or empty then it has been fixed
        // only if the client id is null or empty will setClientId work
        // do not call ClientId here we do not want to throw an exception
        // if it is cleared after it has been fixed
        string val = (string)passThruProps_["XMSC_CLIENT_ID"];
        // A client id that comes with the properties counts as fixed right away; only a null or
        // empty id can still be set later through ClientID.
        if (val != null && val != "")
        {
          FixClientId();
        }

        // Must do AFTER setting up coreConnect_
        sessions_ = new ArrayList();
        temporaryDestinations_ = new System.Collections.ArrayList();

        // Initial state of Connection
        State = ConnectionState.Stopped;

        // The cast needs the key to be present and hold a boxed int; a missing key gives a null
        // and the unboxing throws.
        connectionType_ = GetConnectionType((int)passThruProps_["XMSC_CONNECTION_TYPE"]);

        // Mappings route the XMSC_ property names used by Get/SetObjectProperty to the typed
        // properties of this class; names without a mapping go to userprops_.
        propAccessors.AddMapping(this, "XMSC_CLIENT_ID", "ClientID", typeof(string));
        // The server name, port, engine name and protocol mappings are added only for Wpm
        // connections, so on other types these names fall through to the user property table.
        if (connectionType_ == ConnectionType.Wpm)
        {
          propAccessors.AddMapping(this, "XMSC_WPM_ME_NAME", "MEName", typeof(string));
          propAccessors.AddMapping(this, "XMSC_WPM_PORT", "PortNumber", typeof(int));
          propAccessors.AddMapping(this, "XMSC_WPM_HOST_NAME", "ServerName", typeof(string));
          propAccessors.AddMapping(this, "XMSC_WPM_CONNECTION_PROTOCOL", "ConnectionProtocol", typeof(int));
        }
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "Connection(IDictionary)");
      }
    }
		#endregion Constructors

    /// <summary>
    /// Determines the connection type.
    /// 
    /// </summary>
    /// <param name="connectionType"> The connection type.</param>
    /// <returns>An enumeration (ConnectionType)  of the specified type. 
    ///         ConnectionType.Unknown if the connection type is not understood. </returns>
    private ConnectionType GetConnectionType(int connectionType)
    {
      // Numeric codes from XMSC_CONNECTION_TYPE: 3 is Wpm, 2 is Rtt, 1 is Mq, and any other value
      // gives Unknown. This also sets connectionType_ as well as returning it.
      switch (connectionType)
      {
        case XMSC.CT_WPM:
          {
            connectionType_ = ConnectionType.Wpm;
            break;
          }
        case XMSC.CT_RTT:
          {
            connectionType_ = ConnectionType.Rtt;
            break;
          }
        case XMSC.CT_WMQ:
          {
            connectionType_ = ConnectionType.Mq;
            break;
          }
        default:
          {
            connectionType_ = ConnectionType.Unknown;
            break;
          }
      }
      return connectionType_;
    }

    #region PropertyContext Members
    /// <summary>
		/// Return a provider specific object property.  Not API.
		/// </summary>
		/// <param name="name">The name of the property to return</param>
		/// <returns>The value associated with the property if exists</returns>
		public override object GetObjectProperty(string name)
		{
      object result = null;
      try
      {
        if (tc.EntryEnabled) Tr.Entry(tc,"GetObjectProperty()");
        if (tc.DebugEnabled) Tr.Debug(tc, "GetObjectProperty(): name = " + name);

        // Mapped names go to the typed property first; the user property table is read only when
        // no mapping handled the name, and an unknown name gives null.
        bool ret = propAccessors.ExecuteGet(name, out result);
        if (!ret)
        {
          lock (stateLock_)
          {
            result = userprops_[name];
          }
        }

        if (tc.DebugEnabled) Tr.Debug(tc, "GetObjectProperty(): value = " + result);
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "GetObjectProperty()");
      }

      return result;
    }

    /// <summary>
    /// Set a provider specific object property.  Not API.
		/// </summary>
		/// <param name="name">Name of the property to set</param>
		/// <param name="value">Value to associated with the property</param>
		public override void SetObjectProperty(string name, object value)
		{
      try
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "SetObjectProperty()");
        if (tc.DebugEnabled) Tr.Debug(tc, "SetObjectProperty(): name = " + name);
        if (tc.DebugEnabled) Tr.Debug(tc, "SetObjectProperty(): value = " + value);

        // The name is checked before any lookup, so a bad name is rejected before it can reach the
        // mapped property or the user table.
        CheckPropName(name, "SetObjectProperty");

        // When the mapped setter handles the name, such as a NotSupportedException from a
        // read-only property, the value is never stored in userprops_.
        bool ret = propAccessors.ExecuteSet(name, value);
        if (!ret)
        {
          lock (stateLock_)
          {
            userprops_[name] = value;
          }
        }
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "SetObjectProperty()");
      }
    }
		#endregion
		#region IConnection Members

    /// <summary>
    /// Gets the connection metadata.
    /// 
    /// @return This Connection's metadata interface object. 
    /// @throws ConnectionClosedException 
    ///                 Thrown  to indicate an internal I/O failure 
    ///                 in the Message-oriented Middleware provider. 
    /// @exception  Exception
    /// 
    /// </summary>
    public IConnectionMetaData MetaData
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "MetaData.get()");
        try
        {
          CheckClosed();

          // Assume that the connection implement produce the correct factory type
          XMSFactoryFactoryImpl connectionFactory = (XMSFactoryFactoryImpl)
                 XMSFactoryFactoryImpl.GetInstance(connectionType_);

          return connectionFactory.MetaData;
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "MetaData.get()");
        }
      }
    }

    /// <summary>
    /// Gets/Sets the client identifier for this connection. 
    /// 
    /// <p>The preferred way to configure a client identifier is to use the 
    /// administered object ClientId property. 
    /// The ClientId provides 
    /// the ability to set the clientId for <i>JMS compliant</i> providers.</p>
    /// 
    /// <p>Note: A JMS provider may choose to enforce the unique client
    /// design constraint by issuing a ClientID in a provider specific manner  
    /// when an administered object is used to create the connection</p>
    /// 
    /// @param newClientId The new client identifier
    /// 
    /// @throws IllegalStateException 
    ///                 Thrown if clientId has
    ///                 already been set.
    /// @throws  InvalidClientIDException 
    /// 
    /// @return the client id or null or empty string indicating that this JMS client will not specify
    /// one. 
    /// @throws ConnectionClosedException
    ///                 Thrown, if connection is closed.
    /// @throws ObjectClosedRuntimeException 
    ///                 if close method has
    ///                 been invoked on this Connection object.
    /// 
    /// @exception  Exception
    /// </summary>
    public string ClientID
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "ClientID.get()");
        try
        {
          CheckClosed();

          lock (stateLock_)
          {
            return (string)passThruProps_["XMSC_CLIENT_ID"];
          }
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "ClientID.get()");
        }
      }

      set
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "ClientID.set()");
        try
        {
          CheckClosed();

          String val;
          // Rtt connections refuse any client id, even a null or empty one, so this check comes
          // before the null test below.
          if (connectionType_ == ConnectionType.Rtt)
          {
            val = nls.FormatResString(
              "CLIENT_ID_UNSUPPORTED_CWSIA0027");

            if (tc.DebugEnabled)
              Tr.Debug(tc, "ClientID.set(): " +
                        "Client ID property is not valid for this connection.");

            throw new XMSException(val);
          }

          lock (stateLock_)
          {
            // Null or empty leaves the stored id as it was and does not fix it, so a later real id
            // can still be set.
            if (null == value || "" == value)    // Nothing to do null or empty means no change of clientID
            {
              if (tc.DebugEnabled)
                Tr.Debug(tc, "ClientID.set(): Ignoring null or empty clientID - does not affect fixed state.");
            }
            else if (!clientIdFixed_)
            {
              lock (stateLock_)
              {
                passThruProps_["XMSC_CLIENT_ID"] = value;
              }
              if (tc.DebugEnabled)
                Tr.Debug(tc, "ClientID.set(): New id = " + value);
            }
            else
            {
              if (tc.DebugEnabled) Tr.Debug(tc, "ClientID.set(): Attempting to set client id after it has been fixed.");
              // Once Start, Stop, CreateSession, setting an ExceptionListener or the constructor
              // has fixed the id, any new non-empty value throws.
              throw XMSErrUtil.NewException(typeof(IllegalStateException),
                                            "CLIENT_ID_FIXED_CWSIA0023",
                                            null,
                                            null,
                                            this,
                                            tc);
            }
          }
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "ClientID.set()");
        }
      }
    }

    /// <summary>
    /// Gets or sets the name of the messaging engine (ME) that the connection is established with.
    /// 
    /// </summary>
    public string MEName
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "MEName.get()");
        try
        {
          CheckClosed();
          lock (stateLock_)
          {
            return (string)passThruProps_["XMSC_WPM_ME_NAME"];
          }
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "MEName.get()");
        }
      }
      set
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "MEName.set()");
        try
        {
          throw new NotSupportedException("MEName.set");
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "MEName.set()");
        }
      }
    }

    /// <summary>
    /// Gets or sets port number
    /// 
    /// </summary>
    public int PortNumber
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "PortNumber.get()");
        try
        {
          String prop = null;

          CheckClosed();

          // Only Wpm and Rtt have a property name; for Mq or Unknown prop stays null, the lookup
          // returns null, and the int unboxing throws.
          switch (connectionType_)
          {
            case ConnectionType.Wpm:
              prop = "XMSC_WPM_PORT";
              break;
            case ConnectionType.Rtt:
              prop = "XMSC_RTT_PORT";
              break;
          }

          lock (stateLock_)
          {
            return (int)passThruProps_[prop];
          }
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "PortNumber.get()");
        }
      }
      set
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "PortNumber.set()");
        try
        {
          throw new NotSupportedException("PortNumber.set");
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "PortNumber.set()");
        }
      }
    }

    /// <summary>
    /// Gets or sets the host name of the machine running the messaging engine
    /// that this connection is connected to.
    /// 
    /// </summary>
    public string ServerName
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "ServerName.get()");
        try
        {
          String prop = null;

          CheckClosed();

          // For types other than Wpm and Rtt prop stays null, so the lookup and this getter return
          // null.
          switch (connectionType_)
          {
            case ConnectionType.Wpm:
              prop = "XMSC_WPM_HOST_NAME";
              break;
            case ConnectionType.Rtt:
              prop = "XMSC_RTT_HOST_NAME";
              break;
          }


          lock (stateLock_)
          {
            return (string)passThruProps_[prop];
          }
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "ServerName.get()");
        }
      }
      set
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "ServerName.set()");
        try
        {
          throw new NotSupportedException("ServerName.set");
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "ServerName.set()");
        }
      }
    }

    /// <summary>
    /// Gets or sets the the connection protocol type preferred for used by the connection
    /// </summary>
    public int ConnectionProtocol
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "ConnectionProtocol.get()");
        try
        {
          String prop = null;

          CheckClosed();

          // As with PortNumber, Mq and Unknown connections leave prop null and the int unboxing
          // then throws.
          switch (connectionType_)
          {
            case ConnectionType.Wpm:
              prop = "XMSC_WPM_CONNECTION_PROTOCOL";
              break;
            case ConnectionType.Rtt:
              prop = "XMSC_RTT_CONNECTION_PROTOCOL";
              break;
          }


          lock (stateLock_)
          {
            return (int)passThruProps_[prop];
          }
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "ConnectionProtocol.get()");
        }
      }
      set
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "ConnectionProtocol.set()");
        try
        {
          throw new NotSupportedException("ConnectionProtocol.set");
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "ConnectionProtocol.set()");
        }
      }
    }

    /// <summary>
    /// Start or restart delivery of incoming messages for the connection.
    /// 
    /// Does not orphan temporary destinations.
    /// 
    /// Spec: Updates state variable
    ///       Calls ISessionImpl.Start on all sessions in this connection
    ///       This is safe to call even while processing of incoming message is happening
    /// </summary>
    public void Start()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Start()");
      try
      {
        // Starting fixes the client id even if the connection turns out to be closed; after this a
        // ClientID set with a value throws.
        FixClientId();  // it's final now

        lock (stateLock_)
        {
          ConnectionState currentConnectionState = StateUnSynchronized;

          // Starting a connection that is already started runs Start again on every session;
          // nothing checks for the repeat.
          if (currentConnectionState == ConnectionState.Started ||
              currentConnectionState == ConnectionState.Stopped)
          {
            // Clone the session array at this point
            // In the client app
            // 1. Thread A
            //     session1.Start()
            //     session2.Start()
            //     session3.Start()
            // 2. Thread B
            //     session4 = connection.CreateSession()
            //     session4.Start()
            // It is possible that by the time we call connection.Start() we have already created more sessions in
            // another thread so it is best to lock on the connection object from the .Net client app. 
            Object[] sessionCopy = (Object[])sessions_.ToArray(typeof(Object));
            int sessionCount = 0;
            if(sessionCopy != null)
            {
              sessionCount = sessionCopy.Length;
            }
            else
            {
              if (tc.DebugEnabled) Tr.Debug(tc, "Start(): sessionCopy == null");        
            }
            if (tc.DebugEnabled) Tr.Debug(tc, "Start(): About to start " + sessionCount + "sessions.");
            for (int i = 0; i < sessionCount; i++)
            {
              ((Session)sessionCopy[i]).Start();
            }
            // The state becomes Started only after every session's Start has returned; if one
            // throws, the state stays as it was.
            StateUnSynchronized = ConnectionState.Started;
          }
          else if (currentConnectionState == ConnectionState.Closed)
          {
            // Closed always fails here: CheckClosed throws IllegalStateException.
            CheckClosed();
          }
          else
          {
            if (tc.DebugEnabled) Tr.Debug(tc, "Start(): Unknown state =" + currentConnectionState + " (" + currentConnectionState + ").");
          }
        }
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "Start()");
      }
    }


    /// <summary>
    /// Gets or sets the exception handler for this connection. 
    /// <p>Alternatively an <code>ExceptionMonitor</code> object may
    /// be specified when the connection is created.</p>
    /// If the exception handler associated with the Connection throws an exception, it is
    /// ignored by the provider.
    /// 
    /// @deprecated
    /// @return the Connection's exception handler object.
    /// @throws ConnectionClosedException
    ///                 Thrown, if connection is closed.
    /// @throws ObjectClosedRuntimeException 
    ///                 if close method has
    ///                 been invoked on this Connection object.
    /// 
    /// @param listener
    ///            the new exception listener object.
    /// @throws IllegalStateException If provider determines that the client has created a connection that
    /// could generates multiple parrallel message callbacks it may throw this exception.  For .Net .
    /// 
    /// @throws ConnectionClosedException 
    ///                 Thrown, if connection is closed.
    /// @throws ObjectClosedRuntimeException 
    ///                 if close method has
    ///                 been invoked on this Connection object.
    /// </summary>
    public ExceptionListener ExceptionListener
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "ExceptionListener.get()");
        try
        {
          CheckClosed();
          return exceptionHandler_;
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "ExceptionListener.get()");
        }
      }
      set
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "ExceptionListener.set()");
        try
        {
          CheckClosed();

          // Setting a handler, even a null one, fixes the client id.
          FixClientId();                      // It's fixed now

          if (tc.DebugEnabled) Tr.Debug(tc, "ExceptionListener.set(): handler = " + value);

          exceptionHandler_ = value;
          // The core listener is registered once, on the first non-null handler; later changes
          // only swap exceptionHandler_, and setting null leaves the listener in place.
          if (null != value && null == connListener_)   // Register the handler immediately if it is not dummy
          {
            connListener_ = new ConnectionListener(this);
            try
            {
              // If registration fails, connListener_ stays set, so a later set does not try again.
              coreConnection_.AddConnectionListener(connListener_);
            }
            catch (SIConnectionUnavailableException ex)
            {
              throw XMSErrUtil.NewException(typeof(XMSException),
                  "EXCEPTION_RECEIVED_CWSIA0022",
                  new object[] { ex, "ConnectionImpl.ExceptionListener.set_():" },
                  ex, this, tc);
            }
          }           
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "ExceptionListener.set()");
        }
      }
    }


    /// <summary>
    /// Create a Session.
    /// <p>If <code>transacted</code> parameter is true, acknowledgeMode
    /// must be ignored by the jms service.
    /// 
    /// @param transacted
    ///            indicates whether the session is transacted.
    /// @param acknowledgeMode
    ///            indicates whether the consumer or the client will be
    ///            acknowledging any messages it receives. This parameter will be ignored
    ///            if the session is transacted. it should take one of the
    ///            following values from <code>AcknowledgeMode</code>:
    /// <ul>
    /// <li>AUTO_ACKNOWLEDGE - session automatically acknowledges all messages it
    /// receives </li>
    /// <li>CLIENT_ACKNOWLEDGE - the client is required to acknowledge all
    /// messages it receives </li>
    /// <li>DUPS_OK_ACKNOWLEDGE - session indicates that its delivery to the
    /// application receiving the message need not be guaranteed. This mode should
    /// only be used by the consumer which can tolerate duplicate messages.</li>
    /// </ul>
    /// 
    /// @return A "XMSSessionObject". Session object is instance of the class
    /// Session.
    /// 
    /// @throws ConnectionClosedException 
    ///                 Thrown, if connection is closed.
    /// @throws ObjectClosedRuntimeException 
    ///                 if close method has
    ///                 been invoked on this Connection object. 
    /// </summary>
    public ISession CreateSession(bool transacted, AcknowledgeMode acknowledgeMode)
    {
      Session session;
      if (tc.EntryEnabled) Tr.Entry(tc, "CreateSession()");
      if (tc.DebugEnabled)
      {
        string s = String.Format("CreateSession(): Params: transacted = {0}, acknowledgeMode = {1}", transacted, acknowledgeMode);
        Tr.Debug(tc, s);
      }
	
	    try
      {
        // Check args
        if (!Enum.IsDefined(typeof(AcknowledgeMode), acknowledgeMode) ||
            (acknowledgeMode == AcknowledgeMode.Transacted && 
                !transacted))
        {
          throw XMSErrUtil.NewException(typeof(XMSException),
                        "INVALID_VALUE_CWSIA0003",
                        new object[] { "acknowledgeMode", acknowledgeMode },
                        null, this);
        }

        CheckClosed();

        FixClientId();                      // It's fixed now

        // A transacted session always gets Transacted mode, whatever acknowledge mode was passed
        // in.
        if (transacted) // If the transacted flag is set to true then set ack mode to ts transacted
          acknowledgeMode = AcknowledgeMode.Transacted;// regardless of what the user has specified

        // Init session
        session = InstantiateSession(transacted, acknowledgeMode, coreConnection_);   

        // The session is built outside the lock and added after, so a Close running between the
        // two steps can miss it.
        lock(stateLock_)
        {
          sessions_.Add(session);
        }

        // Return session
        return session;
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "CreateSession()");
      }
    }

    /// <summary>
    /// Close the connection. This is equivalent to calling Dispose(bool) with disposing = true
    /// 
    /// Normally used when the connection went down unexpectedly. We will try 
    /// to clean up but most errors received while doing so will be ignored since we
    /// don't want to confuse the client app any further.
    /// 
    /// Spec: Sets State to Closed
    ///       Implicit Close all Sessions which involves:
    ///           MessageConsumers
    ///           Message Producers
    ///       Close the ISICoreConnection
    /// </summary>
    public void Close()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Close()");
      try
      {
        Dispose(true);  // Do not use this Dispose() as the signature does not
                        // connection to .Net finalize() backup
                        // Dispose(true) was added more for book keeping.
                        // Dispose() with no parameters will try to set finalized stauus
                        // for this object so it is not enqueue in the finalize
                        // "second chance" queue.
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "Close()");
      }
    }

    /// <summary>
    /// Stop message delivery for the connection.
    /// 
    /// Called when user wants to stop asynchronous delivery of messages on a connection.
    /// 
    /// Synchronous requests such as receive can be used during this time.
    /// State updated
    ///       Call ISessionImpl.Stop on all sessions in this connection
    /// </summary>
    public void Stop()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Stop()");
      try
      {
        FixClientId();  // it's final now

        lock (stateLock_)
        {
          // The state is read once under the lock; the setter takes the same lock again, which is
          // allowed because Monitor locks are re-entrant.
          ConnectionState currentConnectionState = StateUnSynchronized;

          if (currentConnectionState == ConnectionState.Started ||
              currentConnectionState == ConnectionState.Stopped)
            {
              // Clone the session array at this point
              // In the client app
              // 1. Thread A
              //     session1.Start()
              //     session2.Start()
              //     session3.Start()
              // 2. Thread B
              //     session4 = connection.CreateSession()
              //     session4.Start()
              // It is possible that by the time we call connection.Stop() we have already created more sessions in
              // another thread so it is best to lock on the connection object from the .Net client app. 
              Object[] sessionCopy = (Object[])sessions_.ToArray(typeof(Object));
              int sessionCount = 0;
              if(sessionCopy != null)
              {
                sessionCount = sessionCopy.Length;
              }
              else
              {
                if (tc.DebugEnabled) Tr.Debug(tc, "Stop(): sessionCopy == null");        
              }
              if (tc.DebugEnabled) Tr.Debug(tc, "Stop(): About to stop " + sessionCount + "sessions.");
              for (int i = 0; i < sessionCount; i++)
              {
                ((Session)sessionCopy[i]).Stop();
              }
              // The state becomes Stopped only after every session's Stop has returned.
              StateUnSynchronized = ConnectionState.Stopped;
            }
            else if (currentConnectionState == ConnectionState.Closed)
            {
              CheckClosed();
            }
            else
            {
              if (tc.DebugEnabled) Tr.Debug(tc, "Stop(): Unknown state =" + currentConnectionState + " (" + currentConnectionState + ").");
            }
        }
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "Stop()");
      }
    }
    #endregion //IConnection Members

		#region IDisposable Members
		/// <summary>
		/// Close this connection and all the objects used by it.
		/// </summary>
		#endregion // IDisposable Members
		public void Dispose()
		{
      Dispose(true);
		}

    /// <summary>
    /// Called to report exceptions that are not send from the IP endpoint.
    /// </summary>
    /// <param name="exception"></param>
    public void ReportException(XMSException exception)
    {
      try
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "ReportException()");
        // The field is copied to a local so a handler swapped or cleared by another thread cannot
        // turn into null between the test and the call.
        ExceptionListener exceptionHandler = exceptionHandler_;
        if (null != exceptionHandler)
        {
          // The handler runs while holding the state lock, so it must not wait on another thread
          // that needs this lock, or the two will deadlock.
          lock (stateLock_)
          {
            try
            { 
              exceptionHandler(exception);
            }
            catch (Exception e)
            {
              // Exceptions from the handler are logged and dropped so that reporting an error
              // never throws to the caller.
              if (tc.DebugEnabled) Tr.Debug(tc, "ReportException(): Exception Handler threw exception : " + e.ToString());
            }             
          }
        }
        else
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "ReportException(): No exception handler has been set for this connection.");
        }
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ReportException()");
      }
    }
    
    /// <summary>
		/// Factory method for sessions.  Can be overridden to increase the 
		/// level of implementation.
		/// 
		/// </summary>
		/// <param name="transacted">Whether or not the session is transacted</param>
		/// <param name="acknowledgeMode">Normal JMS acknowledge mode</param>
		/// <param name="coreConnection">Reference to the actual core connection to be encapsulated</param>
		/// <returns>An instance of a Session object</returns>
		protected virtual Session InstantiateSession(bool transacted, AcknowledgeMode acknowledgeMode,  
                                                     ISICoreConnection coreConnection)
		{
      if (tc.EntryEnabled) Tr.Entry(tc, "InstantiateSession()");
      Session ret = null;
      try
      {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "InstantiateSession(): " +
            "Params: transacted = " + transacted + "\n" +
            "acknowledgeMode = " + acknowledgeMode + "\n" +
            "coreConnection = " + coreConnection);

        ret = new Session(transacted, acknowledgeMode,
                          coreConnection, this);
        return ret;
      }
      finally
      {
        if (tc.DebugEnabled) Tr.Debug(tc, "InstantiateSession(): Return Session : " + ret);
        if (tc.EntryEnabled) Tr.Exit(tc, "InstantiateSession()");
      }
		}

    /// <summary>
    /// Called by Session when it is closed.
    /// </summary>
    /// <param name="session">instance of the session to remove</param>
    internal void RemoveSession(Session session)
    {
      // Called by a Session as it closes; a session that is not in the list is ignored by
      // ArrayList.Remove.
      lock (stateLock_)
      {
        sessions_.Remove(session);
      }
    }
    /// <summary>
    /// Returns the number of sessions currently associated with this Connection
    /// </summary>
    public int SessionCount
    {
      get
      {
        lock(stateLock_)
        {
          return sessions_.Count;
        }
      }
    }

    /// <summary>
    /// Returns the core implementation of the connection.
    /// </summary>
    protected ISICoreConnection CoreConnection
    {
      get
      {
        return coreConnection_;
      }
    }
    /// <summary>
    /// Returns the list of sessions currently associated with this Connection
    /// </summary>
    public IList SessionList
    {
      get
      {
        // The live list is returned without a copy or a lock; anyone going through it must hold
        // StateLock to avoid changes from other threads.
        return sessions_;
      }
    }

    /// <summary>
    /// The lock object of this connection, used to synchronize
    /// the public interface methods.
    /// </summary>
    public object StateLock
    {
      get
      {
        return stateLock_;
      }
    }
    /// <summary>
    /// Gets or sets the state of this Connection.
    /// 
    /// Spec: Method to get the Connection state variable unsynchronized to keep
    ///       the 'unsynchronized' nature of the existing methods for other 
    ///       state changing methods.
    /// </summary>
    private ConnectionState StateUnSynchronized
    {
      get
      {
        return state_;
      }

      set
      {
        // Values outside the enum are logged and ignored, so the state stays unchanged.
        if (Enum.IsDefined(typeof(ConnectionState), value))
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "StateUnsynchronized.set(): New state = " + value);
          lock (stateLock_)
          {
            state_ = value;
            // Wakes any thread waiting on stateLock_ for a state change.
            Monitor.PulseAll(stateLock_);
          }
        }
        else
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "StateUnsynchronized.set(): Invalid new state = " + value.ToString("d"));
        }
      }
    }

    /// <summary>
    /// Gets or sets the state of this Connection under the state lock.
    /// </summary>
    internal ConnectionState State
    {
      get
      {
        lock (stateLock_)
        {
          return state_;
        }
      }
      set
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "State.set()");

        try
        {
          if (Enum.IsDefined(typeof(ConnectionState), value))
          {
            if (tc.DebugEnabled) Tr.Debug(tc, "State.set(): New state = " + value);
            lock (stateLock_)
            {
              state_ = value;
              Monitor.PulseAll(stateLock_);
            }
          }
          else
          {
            if (tc.DebugEnabled) Tr.Debug(tc, "State.set(): Invalid new state = " + value.ToString("d"));
          }
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "State.set()");
        }
      }
    }

    /// <summary>
    /// Do State check before executing any method should be called on connection
    /// </summary>
    protected void CheckClosed()
    {
      if (IsClosed)
      {
        if (tc.DebugEnabled) Tr.Debug(tc, "CheckClosed(): Connection is closed.");
        // The message carries only the type name of this connection.
        throw new IllegalStateException(this.GetType().FullName);
      }
    }
    /// <summary>
    /// Specification: Returns the 'closed' state of the Connection
    /// </summary>
    protected bool IsClosed
    {
      get
      {
        return State == ConnectionState.Closed;
      }

    }

    /// <summary>
    /// Returns an enumeration representation of the connection type
    /// </summary>
    internal ConnectionType ConnType
    {
      get
      {
        return this.connectionType_;
      }
    }
    /// <summary>
    /// Mark this connection as having the ClientId fixed.  
    /// 
    /// It is called when we send the first control message
    /// for this connection.
    /// </summary>
    protected void FixClientId()
    {
      lock (stateLock_)
      {
        // This flag never goes back to false; once fixed, the client id stays fixed for the life
        // of the connection.
        clientIdFixed_ = true;
      }
    }

    /// <summary>
    /// Returns an IDictionary of the current connection various properties
    /// </summary>
    protected internal IDictionary PassThruProps
    {
      get
      {
        return passThruProps_;
      }
    }
    #region Private Fields

    private IBM.XMS.Core.ISICoreConnection coreConnection_;
    private bool clientIdFixed_;
    private readonly object stateLock_ = new Object(); // Used for internal packets to synchronize public interface methods going
                                              // Initially introduced for the clientId synchronization block, can be used as a general
                                              // tool if needed later on
    private ConnectionType connectionType_;
    private IDictionary passThruProps_;
    private ArrayList sessions_;
    private ArrayList temporaryDestinations_;

    private ConnectionState state_;

    protected PropertyContextAccessorMap propAccessors = new PropertyContextAccessorMap();

    private ExceptionListener exceptionHandler_;
    private ConnectionListener connListener_;
    #endregion // Private Fields

    /// <summary>
    /// Add a temporary destination to the  to the active TD list which Session auto-deletes on close.  
    /// Not API
    /// </summary>
    /// <param name="tempDest">the Temp destination to track</param>
    internal void AddTemporaryDestination(ITemporaryDestinationInternal tempDest)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "AddTemporaryDestination()");
      // Add the destination to the list of temporary destinations reocrded in this connection.
      lock (stateLock_)
      {
        temporaryDestinations_.Add(tempDest);
      }
      if (tc.EntryEnabled) Tr.Exit(tc, "AddTemporaryDestination()");
    }

    /// <summary>
    /// With disposing false nothing is released; all cleanup happens only on the disposing path,
    /// under the state lock.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Dispose(bool)");
      try
      {
        if (disposing)
        {
          lock (stateLock_)
          {
            // Only the first call past this check does the shutdown; a second Close or Dispose
            // finds the state already Closed and does nothing, so closing twice is harmless.
            if (StateUnSynchronized != ConnectionState.Closed)
            {              
              // Close related objects
              StateUnSynchronized = ConnectionState.Closed;
              FixClientId();
              Object[] sessionCopy;
              int sessionCount = 0;

              // The list is copied because a closing Session may call RemoveSession, which changes
              // sessions_ while the loop runs; looping over the copy keeps the loop from seeing
              // the list change.
              sessionCopy = (Object[])sessions_.ToArray(typeof(Object));
              if(sessionCopy != null)
              {
                sessionCount = sessionCopy.Length;
              }
              else
              {
                if (tc.DebugEnabled) Tr.Debug(tc, "Dispose(): sessionCopy == null");        
              }

              if (tc.DebugEnabled) Tr.Debug(tc, "Dispose(): About to close " + sessionCount + "sessions.");
              for (int i = 0; i < sessionCount; i++)
              {
                ((Session)sessionCopy[i]).Close();
              }
              // Cleared after the loop in case any session did not remove itself, so no closed
              // session stays in the list.
              sessions_.Clear();
              Object[] temporaryDestinations;
              int temporaryDestinationCount = 0;

              // Temporary destinations are deleted only after every session has closed, so no
              // consumer of this connection is still reading from them at that point.
              temporaryDestinations = (Object[])temporaryDestinations_.ToArray(typeof(Object));
              if(temporaryDestinations != null)
              {
                temporaryDestinationCount = temporaryDestinations.Length;
              }

              // Delete the temporary destinations		
              for (int i=0; i < temporaryDestinationCount; ++i)
              {
                ((ITemporaryDestinationInternal)temporaryDestinations[i]).Delete();
              }

              temporaryDestinations_.Clear();

              // The listener is removed before the core connection is closed, so it gets no
              // callbacks for the shutdown this method starts itself.
              if (coreConnection_ != null)
              {
                if (connListener_ != null)
                {
                  try
                  {
                    // If this throws, the core connection is still closed before the exception is
                    // passed on, since the state has already become Closed and a later Close call
                    // will not try again.
                    coreConnection_.RemoveConnectionListener(connListener_);
                  }
                  catch (SIConnectionUnavailableException ex)
                  {
                    try
                    {
                      coreConnection_.Close();
                    }
                    catch (SIErrorException)
                    {
                    }
                    catch (SIException)
                    {
                    }
                    // Nothing to recover, just re-throw the exception with XMS style
                    throw XMSErrUtil.NewException(typeof(XMSException),
                        "EXCEPTION_RECEIVED_CWSIA0022",
                        null,
                        ex, this);
                  }
                }

                try
                {
                  coreConnection_.Close();
                }
                catch (SIErrorException ex)
                {
                  throw XMSErrUtil.NewException(typeof(XMSException),
                                                "EXCEPTION_RECEIVED_CWSIA0022",
                                                new object[] { ex, "Connection.Close()" },
                                                ex, this, tc, "XMS_IMPL_62");
                }
                catch (SIException ex)
                {
                  throw XMSErrUtil.NewException(typeof(XMSException),
                                                "EXCEPTION_RECEIVED_CWSIA0022",
                                                new object[] { ex, "Connection.Close()" },
                                                ex, this, tc);
                }
              }
            }
            else
            {
              // This branch runs when the connection is already Closed, which covers a repeated
              // Close or Dispose, not only a finalizer.
              if (tc.DebugEnabled) Tr.Debug(tc, "Dispose(bool): Called from Finalizer.");
            }
          }
        }
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "Dispose(bool)");
      }
    }
  }
}
