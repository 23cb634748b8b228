/*
 * Turns a connection-factory string of name(value) pairs into one or two configured XMS IBM MQ
 * connection factories. The constructor first splits the string into a Hashtable with
 * CreatePropsHashtable. It then takes each known property out of that table through the validating
 * property setters, and the server-binding check in GetAndRemoveClientOnlyProp relies on the
 * binding property being applied first. Cross-property rules are checked only after every property
 * is set. CreateWMQConnFact then reads the validated getters to build the factory array, which
 * WMQConnectionFactory exposes.
 */
using System;
using System.Collections;
using System.Diagnostics;
using IBM.XMS;


namespace IBM.XMS.WCF
{
  internal class WmqConnFact
  {
    //****************************************************************
    // connection factory property names
    //****************************************************************
    internal const string JMS_CF_CONNQUEUEMANAGER       = "connectQueueManager";
    /// <summary>
    /// These names are the keys looked up in the parsed Hashtable, so they must match the text of
    /// the factory string exactly, including case and with no surrounding spaces.
    /// </summary>
    internal const string JMS_CF_BINDING                = "binding";
    internal const string JMS_CF_CLIENTCHANNEL          = "clientChannel";
    internal const string JMS_CF_CLIENTCONNECTION       = "clientConnection";
    internal const string JMS_CF_SSLKEYREPOSITORY       = "sslKeyRepository";
    internal const string JMS_CF_SSLCIPHERSPEC          = "sslCipherSpec";
    internal const string JMS_CF_SSLPEERNAME            = "sslPeerName";
    internal const string JMS_CF_SSLKEYRESETCOUNT       = "sslKeyResetCount";
    internal const string JMS_CF_SSLCRYPTOHARDWARE      = "sslCryptoHardware";
    internal const string JMS_CF_SSLFIPSREQUIRED        = "sslFipsRequired";
    internal const string JMS_CF_SSLLDAPCRLSERVERS      = "sslLDAPCRLServers";    // (As of WMQ v6)

    // JMS specific properties - we don't support these
    internal const string JMS_CF_SSLCIPHERSUITE        = "sslCipherSuite";
    internal const string JMS_CF_SSLTRUSTSTORE         = "sslTrustStore";
    internal const string JMS_CF_SSLTRUSTSTOREPASSWORD = "sslTrustStorePassword";
    internal const string JMS_CF_SSLKEYSTORE           = "sslKeyStore";
    internal const string JMS_CF_SSLKEYSTOREPASSWORD   = "sslKeyStorePassword";

    //****************************************************************
    // connection factory property defaults
    //****************************************************************
    internal const string JMS_CF_BINDING_AUTO          = "auto";
    /// <summary>
    /// The Binding setter accepts only these four exact, case-sensitive strings. "xaclient" passes
    /// the first check there but is then rejected by a second one, so only auto, client and server
    /// can be stored.
    /// </summary>
    internal const string JMS_CF_BINDING_CLIENT        = "client";
    internal const string JMS_CF_BINDING_SERVER        = "server";
    internal const string JMS_CF_BINDING_XACLIENT      = "xaclient";

    /// <summary>
    /// The SslFipsRequired setter accepts only these two upper-case strings. CreateWMQConnFact maps
    /// them to "TRUE" and "FALSE" for XMS.
    /// </summary>
    internal const string JMS_CF_SSLFIPSREQUIRED_YES   = "YES";
    internal const string JMS_CF_SSLFIPSREQUIRED_NO    = "NO";

    internal const string JMS_CF_BINDING_DEFAULT       = JMS_CF_BINDING_AUTO;
    /// <summary>
    /// A null default means the value is unset. CreateWMQConnFact skips null properties, so the
    /// matching XMS property is never set on the factory.
    /// </summary>
    internal const string JMS_CF_QUEUEMANAGER_DEFAULT  = null;
    internal const string JMS_CF_CLIENTCHANNEL_DEFAULT = null;
    internal const string JMS_CF_CLIENTCONNECTIONHOST_DEFAULT = null;
    internal const string JMS_CF_CLIENTCONNECTIONPORT_DEFAULT = null;
    internal const string JMS_CF_SSLKEYREPOSITORY_DEFAULT = null;
    internal const string JMS_CF_SSLCIPHERSPEC_DEFAULT    = null;
    internal const string JMS_CF_SSLPEERNAME_DEFAULT      = null;
    internal const string JMS_CF_SSLKEYRESETCOUNT_DEFAULT = null;
    internal const string JMS_CF_SSLCRYPTOHARDWARE_DEFAULT = null;
    internal const string JMS_CF_SSLFIPSREQUIRED_DEFAULT = JMS_CF_SSLFIPSREQUIRED_NO;
    internal const string JMS_CF_SSLLDAPCRLSERVERS_DEFAULT = null; // As of v6

    //****************************************************************
    // Instance data members
    //****************************************************************
    private string cfString_;
    private string uri_;
    private string queueManager_ ;
    /// <summary>
    /// Starts as auto, so a factory string with no binding property behaves as auto unless
    /// client-only properties later switch it to client.
    /// </summary>
    private string binding_ = JMS_CF_BINDING_AUTO;
    private string clientChannel_;
    /// <summary>
    /// Host and port are held apart because the ClientConnection setter splits "host(port)" into
    /// them. The getter joins them back, and CreateWMQConnFact sends each to its own XMS property.
    /// </summary>
    private string clientConnectionHost_;
    private string clientConnectionPort_;
    private string sslKeyRepository_;
    private string sslCipherSpec_;
    private string sslPeerName_;
    private string sslKeyResetCount_;
    private string sslCryptoHardware_;
    private string sslFipsRequired_ = JMS_CF_SSLFIPSREQUIRED_NO;
    private string sslLDAPCRLServers_;
    /// <summary>
    /// Holds one element for client or server binding and two for auto, with the bindings-mode
    /// factory at index 0 and the client factory at index 1.
    /// </summary>
    private IConnectionFactory[] wmqConnectionFactory_;

    //****************************************************************
    // Static data members
    //****************************************************************
    private static readonly TraceHelper trace_ = new TraceHelper(typeof(WmqConnFact));
    
    //****************************************************************
    // Constructor
    //****************************************************************

    //****************************************************************
    /// Construct a JmsConnectionFactory object from a 
    /// connFactory string
    ///
    /// @param cfString   fully qualified name identifying the connection
    ///                   factory
    /// @param uri        the JMS uri used to obtain the connection factory
    ///                   eg jms/cf1, jms:/cf1, jms://host:port/cf1
    /// 
    //****************************************************************
    internal WmqConnFact(string cfString, string uri)
    {
      if (trace_.EntryEnabled) trace_.Entry("<init>WmqConnFact(String,String)",
                                            new object[] { cfString, uri });
      
      // have we been asked to use some properties that indicate a client type connect (ie tcp)
      bool bAnyClientModeProperty = false;

      // did the user supply a binding property
      bool bBindingPropertySpecified = false;

      //****************************************************************
      // set the instance variables in this object to their default values
      //****************************************************************
      cfString_ = cfString;
      uri_      = uri;

      //****************************************************************
      // get the properties from the connection factory string
      //****************************************************************
      Hashtable propsTable = CreatePropsHashtable(cfString);

      
      // Binding must be taken out before any client-only property, because each
      // GetAndRemoveClientOnlyProp call below receives the current Binding and throws if it is
      // already "server".
      if (propsTable.Contains(JMS_CF_BINDING))
      {
        Binding = GetAndRemoveProp(propsTable, JMS_CF_BINDING);
        bBindingPropertySpecified = true;
      }

      if (propsTable.Contains(JMS_CF_CONNQUEUEMANAGER))
      {
        // The queue manager is removed before propCount is taken, so it is applied to both factory
        // kinds and never counts as a client-mode property.
        QueueManager = GetAndRemoveProp(propsTable, JMS_CF_CONNQUEUEMANAGER);
      }

      // Counting the table before and after the client-only properties are removed shows whether
      // any were present. Each one removed lowers Count by one, even when its value is empty.
      int  propCount = propsTable.Count;

      if (propsTable.Contains(JMS_CF_CLIENTCHANNEL))
      {
        // Every client-only property goes through GetAndRemoveClientOnlyProp, which throws when
        // the binding is "server". An empty value such as "clientChannel()" is still removed and
        // counted, but its setter stores null.
        ClientChannel = GetAndRemoveClientOnlyProp(propsTable, JMS_CF_CLIENTCHANNEL, Binding);
      }
      // ClientConnectionPort is not in the property list, we only process the ClientConnection
      // property and parse it in the setter
      if (propsTable.Contains(JMS_CF_CLIENTCONNECTION))
      {
        // The setter splits a value like "myhost(1414)" into host and port. The nested parentheses
        // survive parsing because CreatePropsHashtable matches brackets.
        ClientConnection = GetAndRemoveClientOnlyProp(propsTable, JMS_CF_CLIENTCONNECTION, Binding);
      }
      if (propsTable.Contains(JMS_CF_SSLKEYREPOSITORY))
      {
        SslKeyRepository = GetAndRemoveClientOnlyProp(propsTable, JMS_CF_SSLKEYREPOSITORY, Binding);
      }
      if (propsTable.Contains(JMS_CF_SSLCIPHERSPEC))
      {
        SslCipherSpec = GetAndRemoveClientOnlyProp(propsTable, JMS_CF_SSLCIPHERSPEC, Binding);
      }
      if (propsTable.Contains(JMS_CF_SSLPEERNAME))
      {
        SslPeerName = GetAndRemoveClientOnlyProp(propsTable, JMS_CF_SSLPEERNAME, Binding);
      }
      if (propsTable.Contains(JMS_CF_SSLKEYRESETCOUNT))
      {
        SslKeyResetCount = GetAndRemoveClientOnlyProp(propsTable, JMS_CF_SSLKEYRESETCOUNT, Binding);
      }
      if (propsTable.Contains(JMS_CF_SSLCRYPTOHARDWARE))
      {
        SslCryptoHardware = GetAndRemoveClientOnlyProp(propsTable, JMS_CF_SSLCRYPTOHARDWARE, Binding);
      }
      if (propsTable.Contains(JMS_CF_SSLFIPSREQUIRED))
      {
        SslFipsRequired = GetAndRemoveClientOnlyProp(propsTable, JMS_CF_SSLFIPSREQUIRED, Binding);
      }
      if (propsTable.Contains(JMS_CF_SSLLDAPCRLSERVERS))
      {
        SslLDAPCRLServers = GetAndRemoveClientOnlyProp(propsTable, JMS_CF_SSLLDAPCRLSERVERS, Binding);
      }

      // any client-only property found means a client type connect
      if (propsTable.Count != propCount)
      {
        // For example, with "sslCipherSpec(X)sslKeyRepository(Y)binding(...)" absent, Count drops
        // by two here, so the binding is switched to client below.
        bAnyClientModeProperty = true;
      }

      // remove the unsupported JMS specific properties
      if (propsTable.Contains(JMS_CF_SSLCIPHERSUITE))
      {
        // These are removed after the count, so they neither switch the binding to client nor show
        // up in the unrecognised trace. GetAndRemoveProp passes auto as the binding, so they are
        // discarded without error even under server binding.
        GetAndRemoveProp(propsTable, JMS_CF_SSLCIPHERSUITE);
      }
      if (propsTable.Contains(JMS_CF_SSLTRUSTSTORE))
      {
        GetAndRemoveProp(propsTable, JMS_CF_SSLTRUSTSTORE);
      }
      if (propsTable.Contains(JMS_CF_SSLTRUSTSTOREPASSWORD))
      {
        GetAndRemoveProp(propsTable, JMS_CF_SSLTRUSTSTOREPASSWORD);
      }
      if (propsTable.Contains(JMS_CF_SSLKEYSTORE))
      {
        GetAndRemoveProp(propsTable, JMS_CF_SSLKEYSTORE);
      }
      if (propsTable.Contains(JMS_CF_SSLKEYSTOREPASSWORD))
      {
        GetAndRemoveProp(propsTable, JMS_CF_SSLKEYSTOREPASSWORD);
      }

      // Whatever remains was not recognised. It is only traced, never rejected, so a misspelt
      // property name is ignored silently.
      foreach (DictionaryEntry de in propsTable)
      {
        if (trace_.DebugEnabled) trace_.Debug("Unrecognised connection factory property: ", new object[] { ((string) de.Key) } );        
      }


      //****************************************************************
      // If we found JMS_CF_BINDING_CLIENT properties but no binding specifier,
      // set the target client specifier
      //****************************************************************
      if (!bBindingPropertySpecified)
      {
        if (bAnyClientModeProperty)
        {
          // This happens only after all properties are read, so the client-only setters above ran
          // with the default auto binding and could not hit the server check.
          Binding = JMS_CF_BINDING_CLIENT;
        }
      }


      // this can't be done in Binding/ClientConnection/SslKeyRepository setters,
      // because they're not guaranteed to be called in any particular order. With
      // things the wrong way round, perfectly good combinations would be rejected
      if (ClientConnection != null && ClientChannel == null)
      {
          // The getters are used, so an empty clientChannel() counts as missing and still fails
          // when a connection is given. A channel without a connection is allowed.
          Exception ex = ExceptionHelper.Create(typeof(ArgumentException), "INVALID_CONNFACT_COMBINATION_WCFCH0109", new object[] {uri_, WmqConnFact.JMS_CF_CLIENTCONNECTION, WmqConnFact.JMS_CF_CLIENTCHANNEL}, trace_, this);
	        if (trace_.EntryEnabled) trace_.throwBlock("<init>WmqConnFact(String,String)", ex, 1);
          throw ex;
      }

      // The same rule applies to SSL: a cipher spec needs a key repository, but a key repository
      // alone is accepted.
      if (SslCipherSpec != null && SslKeyRepository == null)
      {
        Exception ex = ExceptionHelper.Create(typeof(ArgumentException), "INVALID_CONNFACT_COMBINATION_WCFCH0109", new object[] {uri_, WmqConnFact.JMS_CF_SSLCIPHERSPEC, WmqConnFact.JMS_CF_SSLKEYREPOSITORY}, trace_, this);
        if (trace_.EntryEnabled) trace_.throwBlock("<init>WmqConnFact(String,String)", ex, 2);
        throw ex;
      }

      // Create/initialise the XMS wmq connection factory/factories.
      // Note that both settes
      // and getters are used to ensure that parameters are sensibly set.
      wmqConnectionFactory_ = CreateWMQConnFact();

      // Reached only when every setter and combination check has passed. Any failure above throws,
      // and no factories are built.
      if (trace_.EntryEnabled) trace_.Exit("<init>WmqConnFact(String,String)");
    }
    //****************************************************************
    // getter
    //****************************************************************
    public IConnectionFactory[] WMQConnectionFactory
    {
      get
      {
        // Returns the array held by this object, not a copy, so element changes made by a caller
        // are seen by every other user.
        return wmqConnectionFactory_;
      }
    }

    //****************************************************************
    // Getters and setters for properties
    //****************************************************
    private string QueueManager
    {
      get
      {
        return queueManager_;
      }
      set
      {
        // Empty and null both end up as null, so an empty queue manager is treated as unset and is
        // not passed to either factory.
        if (value == null || value.Length == 0)
        {
          value = JMS_CF_QUEUEMANAGER_DEFAULT;
        }
        queueManager_ = value;
      }
    }

    private string Binding
    {
      get
      {
        return binding_;
      }
      set
      {
        // An empty binding value falls back to auto rather than failing.
        if (value == null || value.Length == 0)
        {
          value = JMS_CF_BINDING_DEFAULT;
        }
        else
        {
          // ensure the only legal values are used 
          if  ((value.CompareTo(JMS_CF_BINDING_AUTO)       != 0) &&
               (value.CompareTo(JMS_CF_BINDING_CLIENT)     != 0) &&
               (value.CompareTo(JMS_CF_BINDING_SERVER)     != 0) &&
               (value.CompareTo(JMS_CF_BINDING_XACLIENT)   != 0))
          {
            Exception ex = ExceptionHelper.Create(typeof(ArgumentException), "INVALID_CONNFACT_PROP_WCFCH0110", new object[] {uri_, WmqConnFact.JMS_CF_BINDING, value }, trace_, this);
            throw ex;
          }

          // Reached only for the exact string "xaclient", which is refused with its own message
          // key rather than the generic invalid-property one.
          if (value.CompareTo(JMS_CF_BINDING_XACLIENT) == 0)
          {
            Exception ex = ExceptionHelper.Create(typeof(ArgumentException), "INVALID_CONNFACT_XA_WCFCH0111", new object[] {uri_, WmqConnFact.JMS_CF_BINDING_XACLIENT }, trace_, this);
            throw ex;
          }
        }

        binding_ = value;
      }
    }

    private string ClientChannel
    {
      get
      {
        return clientChannel_;
      }
      set
      {
        if (value == null || value.Length == 0)
        {
          value = JMS_CF_CLIENTCHANNEL_DEFAULT;
        }
        clientChannel_ = value;
      }
    }

    private string ClientConnection
    {
      get
      {
        // Rebuilds the original form: null when no host was set, the bare host when there is no
        // port, and "host(port)" otherwise.
        if (clientConnectionHost_ == null)
        {
          return null;
        }
        else if (clientConnectionPort_ == null)
        {
          return clientConnectionHost_;
        }
        else
        {
          return (new System.Text.StringBuilder()).AppendFormat("{0}({1})", clientConnectionHost_, clientConnectionPort_).ToString();
        }
      }
      set
      {
        if (value == null || value.Length == 0)
        {
          clientConnectionHost_ = JMS_CF_CLIENTCONNECTIONHOST_DEFAULT;
          clientConnectionPort_ = JMS_CF_CLIENTCONNECTIONPORT_DEFAULT;
        }
        else if (value.EndsWith(")"))
        {
            // LastIndexOf lets the host part contain '(' while the port is always the text after
            // the final '('.
            int openParen = value.LastIndexOf('(');
            // For "myhost(1414)" (length 12), openParen is 6 and portLength is 12 - 6 - 2 = 4,
            // which skips both parentheses.
            int portLength = value.Length - openParen - 2;
            // openParen < 1 rejects both a missing '(' (index -1) and an empty host such as
            // "(1414)". A zero portLength rejects "myhost()".
            if (openParen < 1 || portLength == 0)
            {
              Exception ex = ExceptionHelper.Create(typeof(ArgumentException), "INVALID_CONNFACT_PROP_WCFCH0110", new object[] {uri_, WmqConnFact.JMS_CF_CLIENTCONNECTION, value }, trace_, this);
              throw ex;
            }
            // With "myhost(1414)", the port is "1414", taken from index 7 for 4 characters, and
            // the host is "myhost". The port is kept as text and is not checked to be numeric
            // here.
            clientConnectionPort_ = value.Substring(openParen + 1, portLength);
            clientConnectionHost_ = value.Substring(0, openParen);
        }
        else
        {
            // A value without a trailing ')' is taken as the host alone. The port is cleared so
            // that a port from an earlier assignment cannot carry over.
            clientConnectionHost_ = value;
            clientConnectionPort_ = null;
        }
      }
    }

    private string ClientConnectionHost
    {
        get
        {
            return clientConnectionHost_;
        }
    }
    private string ClientConnectionPort
    {
        get
        {
            return clientConnectionPort_;
        }
    }

    private string SslKeyRepository
    {
      get
      {
        return sslKeyRepository_;
      }
      set
      {
        if (value == null || value.Length == 0)
        {
          value = JMS_CF_SSLKEYREPOSITORY_DEFAULT;
        }
        sslKeyRepository_ = value;
      }
    }

    private string SslCipherSpec
    {
      get
      {
        return sslCipherSpec_;
      }
      set
      {
        if (value == null || value.Length == 0)
        {
          value = JMS_CF_SSLCIPHERSPEC_DEFAULT;
        }
        sslCipherSpec_ = value;
      }
    }

    private string SslPeerName
    {
      get
      {
        return sslPeerName_;
      }
      set
      {
        if (value == null || value.Length == 0)
        {
          value = JMS_CF_SSLPEERNAME_DEFAULT;
        }
        sslPeerName_ = value;
      }
    }

    private string SslKeyResetCount
    {
      get
      {
        return sslKeyResetCount_;
      }
      set
      {
        if (value == null || value.Length == 0)
        {
          // leave unset but validate by parsing below
          value = JMS_CF_SSLKEYRESETCOUNT_DEFAULT;
        }
        else
        {
          int keyResets = 0;
          Exception caught = null;
          try
          {
            // Convert.ToInt32 throws for text such as "abc" or for values outside the int range.
            // The exception is kept only as a flag, so that both cases and negative numbers are
            // reported through one ArgumentException.
            keyResets = System.Convert.ToInt32(value);
          }
          catch (Exception e)
          {
            caught = e;
          }

          if ((caught != null) || (keyResets < 0))
          {
             Exception ex = ExceptionHelper.Create(typeof(ArgumentException), "INVALID_CONNFACT_PROP_WCFCH0110", new object[] {uri_, WmqConnFact.JMS_CF_SSLKEYRESETCOUNT, value }, trace_, this);
             throw ex;
          }
        }
        // The original string is stored, not the parsed number. For example, "+10" passes
        // validation and is passed on to XMS as "+10".
        sslKeyResetCount_ = value;
      }
    }

    private string SslCryptoHardware
    {
      get
      {
        return sslCryptoHardware_;
      }
      set
      {
        if (value == null || value.Length == 0)
        {
          value = JMS_CF_SSLCRYPTOHARDWARE_DEFAULT;
        }
        sslCryptoHardware_ = value;
      }
    }

    private string SslFipsRequired
    {
      get
      {
        return sslFipsRequired_;
      }
      set
      {
        // An empty value resets the field to "NO" rather than null, so this property is never null
        // after construction.
        if (value == null || value.Length == 0)
        {
          value = JMS_CF_SSLFIPSREQUIRED_DEFAULT;
        }
        else if ((value.CompareTo(JMS_CF_SSLFIPSREQUIRED_YES) != 0)
              && (value.CompareTo(JMS_CF_SSLFIPSREQUIRED_NO)  != 0))
        {
             Exception ex = ExceptionHelper.Create(typeof(ArgumentException), "INVALID_CONNFACT_PROP_WCFCH0110", new object[] {uri_, WmqConnFact.JMS_CF_SSLFIPSREQUIRED, value }, trace_, this);
             throw ex;
        }
        sslFipsRequired_ = value;
      }
    }

    private string SslLDAPCRLServers
    {
      get
      {
        return sslLDAPCRLServers_;
      }
      set
      {
        if (value == null || value.Length == 0)
        {
          value = JMS_CF_SSLLDAPCRLSERVERS_DEFAULT;
        }
        sslLDAPCRLServers_ = value;
      }
    }


    

    //------------------------------------------------------
    // Methods inherited from Object.
    //------------------------------------------------------

    //***************************************************************
    // Print this connection factory
    //***************************************************************
    public override string ToString()
    {
      if (trace_.EntryEnabled) trace_.Entry("ToString()");

      // Returns the raw factory string unchanged, not the values after parsing and defaulting.
      string returnString = cfString_ == null ? "<null>" : cfString_;

      if (trace_.EntryEnabled) trace_.Exit("ToString()", returnString);

      return returnString;
    }

    //***************************************************************
    // Create the new Properties object to check that
    // we have a valid connFactory string
    //***************************************************************
    private Hashtable CreatePropsHashtable(string cfString)
    {
      if (trace_.EntryEnabled) trace_.Entry("CreatePropsHashtable(String)", new object[] { cfString });
        
      // The table uses the default Hashtable comparer, so names are matched case-sensitively and
      // "Binding" would not be recognised.
      Hashtable propsTable = new Hashtable();

      // A null string is rejected before any parsing. The literal "()" is the only accepted way to
      // give an empty property list.
      if (cfString == null)
      {
        // "()" handled below
        Exception ex = ExceptionHelper.Create(typeof(ArgumentException), "INVALID_CONNFACT_PROP_WCFCH0110", new object[] {uri_, "connectionFactory", cfString }, trace_, this);
        if (trace_.EntryEnabled) trace_.throwBlock("CreatePropsHashtable(String)", ex, 1);
        throw ex;
      }

      // "()" yields an empty table, so the factories get only their defaults: an auto binding,
      // giving two factories.
      if (cfString.CompareTo("()") != 0)
      {
        // A non-empty string must close with ')'. An empty string also fails here, because it does
        // not end with ')'.
        if (!cfString.EndsWith(")"))
        {
          Exception ex = ExceptionHelper.Create(typeof(ArgumentException), "INVALID_CONNFACT_PROP_WCFCH0110", new object[] {uri_, "connectionFactory", cfString }, trace_, this);
          if (trace_.EntryEnabled) trace_.throwBlock("CreatePropsHashtable(String)", ex, 2);
          throw ex;
        }

        int start = 0;
        int end = 0;
        
        while (start < cfString.Length)
        {
          // The name runs from the current position to the next '(' and is not trimmed. Any
          // separator between pairs becomes part of the next name, so "a(1),b(2)" gives the name
          // ",b", which is then unrecognised.
          end = cfString.IndexOf('(', start);
          if (end == -1)
          {
            Exception ex = ExceptionHelper.Create(typeof(ArgumentException), "INVALID_CONNFACT_PROP_WCFCH0110", new object[] {uri_, "connectionFactory", cfString }, trace_, this);
            if (trace_.EntryEnabled) trace_.throwBlock("CreatePropsHashtable(String)", ex, 3);
	          throw ex;
          }

          //**************************************************
          // we've found a new name
          // so take the substring from start to end
          //**************************************************
          string name = cfString.Substring(start, end-start);
          // property values can include nested property lists
          // find the end of the property value by counting ('s and )'s
          // stop when all the ('s have matching )'s
          int brackets = 1;
          // start now points at the first character of the value, and end still points at the
          // opening '(' whose match is being sought.
          start = end+1;
          while (brackets > 0)
          {
              // Stepping past the bracket just found keeps IndexOfAny from finding it again.
              // Stepping off the end means some '(' was never closed.
              end++;

              if (end >= cfString.Length)
              {
                Exception ex = ExceptionHelper.Create(typeof(ArgumentException), "INVALID_CONNFACT_PROP_WCFCH0110", new object[] {uri_, "connectionFactory", cfString }, trace_, this);
                if (trace_.EntryEnabled) trace_.throwBlock("CreatePropsHashtable(String)", ex, 4);
                throw ex;
              }
              // Only parentheses move the bracket count, so a value such as "host(1414)" inside
              // clientConnection(...) raises the count to 2 and back before the outer ')' closes
              // the property.
              end = cfString.IndexOfAny(new char[] {'(',')'}, end);
              if (end == -1)
              {
                Exception ex = ExceptionHelper.Create(typeof(ArgumentException), "INVALID_CONNFACT_PROP_WCFCH0110", new object[] {uri_, "connectionFactory", cfString }, trace_, this);
                if (trace_.EntryEnabled) trace_.throwBlock("CreatePropsHashtable(String)", ex, 5);
                throw ex;
              }
              if (cfString[end] == '(')
              {
                  brackets++;
              }
              else
              {
                  brackets--;
              }
          }
          // For "binding(client)", start is 8 and the closing ')' is at 14, so the value is the 6
          // characters "client". Inner brackets are kept in the value.
          string value = cfString.Substring(start, end-start);

          // ensure the name is not blank
          if (name.Trim().Length == 0)
          {
            Exception ex = ExceptionHelper.Create(typeof(ArgumentException), "INVALID_CONNFACT_PROP_WCFCH0110", new object[] {uri_, "connectionFactory", cfString }, trace_, this);
            if (trace_.EntryEnabled) trace_.throwBlock("CreatePropsHashtable(String)", ex, 6);
	          throw ex;
           
          }
            // A name given twice makes Hashtable.Add throw ArgumentException, so repeated
            // properties fail instead of one overriding the other.
            propsTable.Add(name, value);
            // Parsing resumes just after the closing ')', so the next name begins at the very next
            // character.
            start = end+1;
        }
      }

      if (trace_.EntryEnabled) trace_.Exit("CreatePropsHashtable(String)", propsTable);

      return propsTable;
    }

    // Split the conn factory into one or two IConnectionFactory objects.
    // "client" binding gives a single client mode object, "server" binding a single
    // bindings mode object, and "auto" gives both: the bindings mode object for
    // distributed transactions at index 0 and the client mode object at index 1.
    private IConnectionFactory[] CreateWMQConnFact()
    {

      if (trace_.EntryEnabled) trace_.Entry("CreateWMQConnFact()");
      // Both indexes stay -1 unless the binding selects that factory kind. The two blocks below
      // test for -1 to decide which factories to create.
      int nonDistributedTransactionConnFactIndex = -1; // position in return array 

      int distributedTransactionConnFactIndex = -1;    // position in return array
      IConnectionFactory[] connectionFactories = null;                // return result
      // A single WMQ factory-factory creates every connection factory in this call.
      XMSFactoryFactory factoryFactory = XMSFactoryFactory.GetInstance(
        XMSC.CT_WMQ);

      // Based on the binding property, first we create a XA or non-XA variant, or possibly
      // two objects.
      if (string.Compare(Binding, JMS_CF_BINDING_CLIENT) == 0)
      {
        // Binding is compared exactly here. Any value other than client or server, which after the
        // setter can only be auto, falls to the two-factory case.
        connectionFactories = new IConnectionFactory[1];
        nonDistributedTransactionConnFactIndex = 0;
      }
      else if (string.Compare(Binding, JMS_CF_BINDING_SERVER) == 0)
      {
        connectionFactories = new IConnectionFactory[1];
        distributedTransactionConnFactIndex = 0;
      }
      else
      {
        // auto - we create a client (non-XA) and a server (XA) connFact
        connectionFactories = new IConnectionFactory[2];
        distributedTransactionConnFactIndex = 0;
        nonDistributedTransactionConnFactIndex = 1;
      }

      // Create the client mode connFactory and apply the client-only properties to it.
      if (nonDistributedTransactionConnFactIndex != -1)
      {
        IConnectionFactory connFact = factoryFactory.CreateConnectionFactory();
        // This factory always uses client (TCP) mode, and every client and SSL setting that is not
        // null is copied onto it.
        connFact.SetIntProperty(XMSC.WMQ_CONNECTION_MODE, XMSC.WMQ_CM_CLIENT);
        if (ClientChannel != null)
        {
          connFact.SetStringProperty(XMSC.WMQ_CHANNEL, ClientChannel);
        }
        if (ClientConnectionHost != null)
        {
          connFact.SetStringProperty(XMSC.WMQ_HOST_NAME, ClientConnectionHost);
        }
        // The port is set as a string property, as text, exactly as it was parsed from the
        // clientConnection value.
        if (ClientConnectionPort != null)
        {
          connFact.SetStringProperty(XMSC.WMQ_PORT, ClientConnectionPort);
        }
        if (QueueManager != null)
        {
          connFact.SetStringProperty(XMSC.WMQ_QUEUE_MANAGER, QueueManager);
        }
        if (SslKeyRepository != null)
        {
          connFact.SetStringProperty(XMSC.WMQ_SSL_KEY_REPOSITORY, SslKeyRepository);
        }
        if (SslCipherSpec != null)
        {
          connFact.SetStringProperty(XMSC.WMQ_SSL_CIPHER_SPEC, SslCipherSpec);
        }
        if (SslKeyResetCount != null)
        {
          connFact.SetStringProperty(XMSC.WMQ_SSL_KEY_RESETCOUNT, SslKeyResetCount);
        }
        if (SslCryptoHardware != null)
        {
          connFact.SetStringProperty(XMSC.WMQ_SSL_CRYPTO_HW, SslCryptoHardware);
        }
        if (SslLDAPCRLServers != null)
        {
          connFact.SetStringProperty(XMSC.WMQ_SSL_CERT_STORES, SslLDAPCRLServers);
        }
        if (SslFipsRequired != null)
        {
          // This property is never null, so the FIPS setting is always sent on the client factory:
          // "TRUE" for "YES" and "FALSE" otherwise, including the default "NO".
          string sslfipsreq = SslFipsRequired.CompareTo(JMS_CF_SSLFIPSREQUIRED_YES) == 0 ? "TRUE" : "FALSE" ;
          connFact.SetStringProperty(XMSC.WMQ_SSL_FIPS_REQUIRED, sslfipsreq);
        }
        if (SslPeerName != null)
        {
          // remove surrounding brackets to restore the correct string
          string sslpeernamelocal = SslPeerName.Trim(new char[] { '(', ')' } );
          // For example, a stored "(CN=a,O=b)" is sent as "CN=a,O=b". Trim strips any run of
          // leading and trailing '(' and ')' characters.
          connFact.SetStringProperty(XMSC.WMQ_SSL_PEER_NAME, sslpeernamelocal);
        }
        connectionFactories[nonDistributedTransactionConnFactIndex] = connFact;
      }

      // Create the distributed transaction mode connFactory
      if (distributedTransactionConnFactIndex != -1)
      {
        IConnectionFactory connFact = factoryFactory.CreateConnectionFactory();
        // The bindings-mode factory gets only the queue manager. Channel, host, port and SSL
        // settings apply only to the client factory.
        connFact.SetIntProperty(XMSC.WMQ_CONNECTION_MODE, XMSC.WMQ_CM_BINDINGS);
        if (QueueManager != null)
        {
          connFact.SetStringProperty(XMSC.WMQ_QUEUE_MANAGER, QueueManager);
        }
        connectionFactories[distributedTransactionConnFactIndex] = connFact;
      }
          
      if (trace_.EntryEnabled) trace_.Exit("CreateWMQConnFact()", connectionFactories);

      // The array has no null slots: each index chosen above is filled by exactly one of the two
      // blocks.
      return connectionFactories;
    }

    //************************************************************************
    // Get a (client specific) property from the properties table.
    // Note that GetAndRemoveProp is used for non-client properties
    // This is a specialised form - all client-only properties (ie TCP client only)
    // should go through here to perform common actions. Calls with client-only
    // properties but inappropriate calls go to the common routine below
    //************************************************************************
    private string GetAndRemoveClientOnlyProp(Hashtable propsTable, string propName, string binding)
    {
      if (trace_.EntryEnabled) trace_.Entry("GetAndRemoveClientOnlyProp(Hashtable,String,String)", new object [] { propsTable, propName, binding });

      // The property is removed before the binding check, so the table's Count still drops even
      // when this call then throws.
      string propvalue = (string) propsTable[propName];
      propsTable.Remove(propName);

      // Only an exact "server" binding is refused. Auto and client accept client-only properties.
      if (string.Compare(binding, JMS_CF_BINDING_SERVER) == 0)
      {
        // Client specific properties are invalid with "server" binding.
        Exception ex = ExceptionHelper.Create(typeof(ArgumentException), "INVALID_CONNFACT_BIND_COMBINATION_WCFCH0107", new object[] {uri_, WmqConnFact.JMS_CF_BINDING_SERVER, propName }, trace_, this);
        if (trace_.EntryEnabled) trace_.throwBlock("GetAndRemoveClientOnlyProp(Hashtable,String,String)", ex);
	      throw ex;
      }

      if (trace_.EntryEnabled) trace_.Exit("GetAndRemoveClientOnlyProp(Hashtable,String,String)", propvalue);
     
      return propvalue;
    }

    //************************************************************************
    // Get a property from the properties table if it is present, remove it.
    // If no binding property has been given, it will by default be auto,
    // which means that client specific properties are incompatible and will
    // be detected.
    // Note that this only applies to non-client properties.
    //************************************************************************
    private string GetAndRemoveProp(Hashtable propsTable, string propName)
    {
      if (trace_.EntryEnabled) trace_.Entry("GetAndRemoveProp(Hashtable,String)", new object [] { propsTable, propName });

      // Passing auto as the binding means the server check inside can never fire, so this call
      // only fetches and removes the property.
      string propvalue = GetAndRemoveClientOnlyProp(propsTable, propName, JMS_CF_BINDING_AUTO);

      if (trace_.EntryEnabled) trace_.Exit("GetAndRemoveProp(Hashtable,String)", propvalue);

      return propvalue;
    }
  }
}
