using System.Text.RegularExpressions;
using System.Text;
using System.Collections;
using System;
using IBM.XMS.Provider;
using IBM.XMS.Util;	

namespace IBM.XMS.WMQ
{
  /// <summary>
  /// Title: MQJMSDestination
  /// Description: This class defines the  MQ JMS Destination object.
  /// Abstract base class for the implementation of an WMQ XMS Destination.
  /// It handles the validation and access to the various properties available for
  /// a WMQ Destination
  /// </summary>
	internal class WmqDestination : WmqPropertyContext, ProviderDestination, IDisposable
	{
    /// <summary>
    /// NAME_SEPARATOR
    /// </summary>
    protected const string NAME_SEPARATOR = "://";

    /// <summary>
    /// DEFAULT_ENCODING
    /// </summary>
    private const int DEFAULT_ENCODING = 546;

    /// <summary>
    /// DEFAULT_EXPIRY
    /// </summary>
    private const long DEFAULT_EXPIRY = -2L;

    /// <summary>
    /// DEFAULT_PRIORITY
    /// </summary>
		private const int DEFAULT_PRIORITY = -2;
    
    /// <summary>
    /// DEFAULT_PERSISTENCE
    /// </summary>
		private const int DEFAULT_PERSISTENCE = -2;
    
    /// <summary>
    /// DEFAULT_FIQ
    /// </summary>
		private const int DEFAULT_FIQ = 1;
    
    /// <summary>
    /// DEFAULT_TARGETCLIENT
    /// </summary>
		private const int DEFAULT_TARGETCLIENT = 0;
    
    /// <summary>
    /// DEFAULT_CCSID
    /// </summary>
		private const int DEFAULT_CCSID = 1208;
    
    /// <summary>
    /// DEFAULT_BROKERVERSION
    /// </summary>
		protected const int DEFAULT_BROKERVERSION = 0;
    
    /// <summary>
    /// DEFAULT_DURSUBQ
    /// </summary>
    protected const string DEFAULT_DURSUBQ = "SYSTEM.JMS.D.SUBSCRIBER.QUEUE";

    /// <summary>
    /// QUEUE_STEM
    /// </summary>
    protected const string QUEUE_STEM = "queue";
    
    /// <summary>
    /// QUEUE_PREFIX
    /// </summary>
    protected const string QUEUE_PREFIX = @"queue://";

    /// <summary>
    /// TOPIC_STEM
    /// </summary>
    protected const string TOPIC_STEM = "topic";
    
    /// <summary>
    /// TOPIC_PREFIX
    /// </summary>
    protected const string TOPIC_PREFIX = @"topic://";

    /// <summary>
    /// tc
    /// </summary>
    private static readonly IBM.XMS.Util.TraceComponent tc;
    
    /// <summary>
    /// typeId
    /// </summary>
    protected DestinationType typeId;
    
    /// <summary>
    /// destinationName
    /// </summary>
    private string destinationName;
    
    /// <summary>
    /// queueManagerName
    /// </summary>
    private string queueManagerName;
    
    /// <summary>
    /// session
    /// </summary> 
    private WmqSession session;
    
    /// <summary>
    /// destType
    /// </summary>
    private int destType;

    /// <summary>
    /// encoding
    /// </summary>
    private int encoding = DEFAULT_ENCODING;
    
    /// <summary>
    /// expiry
    /// </summary>
    private long expiry	= DEFAULT_EXPIRY;
    
    /// <summary>
    /// priority
    /// </summary>
    private int priority = DEFAULT_PRIORITY;
    
    /// <summary>
    /// persistence
    /// </summary>
    private int persistence	= DEFAULT_PERSISTENCE;

    /// <summary>
    /// failIfQuiesce
    /// </summary>
    private int failIfQuiesce = DEFAULT_FIQ;

    /// <summary>
    /// ccsid
    /// </summary>
    private int ccsid;
    
    /// <summary>
    /// hasBeenDeleted
    /// </summary>
    private bool hasBeenDeleted;
    
    /// <summary>
    /// isTemporary
    /// </summary>
    private bool isTemporary;
    
    /// <summary>
    /// targetClient
    /// </summary>
    private int targetClient;
    
    /// <summary>
    /// destNVPs
    /// </summary>
    private string destNVPs;
    
    /// <summary>
    /// userNVPs
    /// </summary>
    private string userNVPs;
    
    /// <summary>
    /// cachedNVPs
    /// </summary>
    private string cachedNVPs;
    
    /// <summary>
    /// cachedToString
    /// </summary>
    protected string cachedToString;
    
    /// <summary>
    /// destBaseChanged
    /// </summary>
    private bool destBaseChanged;
    
    /// <summary>
    /// destPropsChanged
    /// </summary>
    private bool destPropsChanged;
    
    /// <summary>
    /// properties
    /// </summary>
    protected Hashtable properties = Hashtable.Synchronized(new System.Collections.Hashtable());
    
    /// <summary>
    /// destProps
    /// </summary>
    private Hashtable destProps;
    
    /// <summary>
    /// validationEnabled
    /// </summary>
    private bool validationEnabled = true;

    /// <summary>
    /// cacheInitialised
    /// </summary>
    private bool cacheInitialised;
    //attribute to cache base properties like destination name etc
    /// <summary>
    /// cachedDestinationName
    /// </summary>
    private CacheProperty cachedDestinationName;
    
    /// <summary>
    /// cachedDeliveryMode
    /// </summary>
    private CacheProperty cachedDeliveryMode;
    
    /// <summary>
    /// cachedEncoding
    /// </summary>
    private CacheProperty cachedEncoding;
    
    /// <summary>
    /// cachedCCSID
    /// </summary>
    private CacheProperty cachedCCSID;
    
    /// <summary>
    /// cachedTargetClient
    /// </summary>
    private CacheProperty cachedTargetClient;
    
    /// <summary>
    /// cachedPriority
    /// </summary>
    private CacheProperty cachedPriority;
    
    /// <summary>
    /// cachedFailIfQuiesce
    /// </summary>
    private CacheProperty cachedFailIfQuiesce;
    
    /// <summary>
    /// cachedTimeToLive
    /// </summary>
    private CacheProperty cachedTimeToLive;
    
    /// <summary>
    /// cachedRemoteQueueManager
    /// </summary>
    private CacheProperty cachedRemoteQueueManager;
    
    /// <summary>
    /// cachedBrokerVersion
    /// </summary>
    private CacheProperty cachedBrokerVersion;
    
    /// <summary>
    /// cachedDurSubQ
    /// </summary>
    private CacheProperty cachedDurSubQ;
    
    /// <summary>
    /// uriParser
    /// </summary>
    private WmqDestinationURIParser uriParser = new WmqDestinationURIParser();

    // Hashtable to hold the validators for each property in this destination delivery. This is
    // used when getting/setting properties on the destination.
    /// <summary>
    /// propertyValidators
    /// </summary>
    private static readonly Hashtable propertyValidators;
    
    /// <summary>
    /// connection
    /// </summary>
    protected WmqCommonConnection connection;


    /// <summary>
    /// Default constructor.
    /// </summary>
    internal WmqDestination() : base(null)
    { 
      if(tc.EntryEnabled) Tr.Entry(tc, "ctor()");
		  destinationName = null;
		  session = null;
		  Initialise();
      if (tc.EntryEnabled) Tr.Exit(tc, "ctor()");
	  }

		/// <summary>
    /// This constructor initializes the destination object with the specified destination name.
		/// </summary>
    internal WmqDestination(string name) : base(null)
		{ 
      if(tc.EntryEnabled) Tr.Entry(tc, "ctor(name)");
      if(tc.DebugEnabled) Tr.Debug(tc, "ctor(name) : Name = " + name);
		  destinationName = name;
		  session = null;
		  Initialise();
      if (tc.EntryEnabled) Tr.Exit(tc, "ctor(name)");
	  }

    /// <summary>
    /// This constructor initializes the destination object with the specified destination name and 
    /// session.
    /// </summary>
    internal WmqDestination(string name, WmqSession s) : base(null)
		{
	  	if (tc.EntryEnabled) Tr.Entry(tc, "ctor(name, session)");
      if (tc.DebugEnabled) Tr.Debug(tc, "ctor(name, session) : Name = " + name);
      if (tc.DebugEnabled)
      {
      	if(s != null) Tr.Debug(tc, "ctor(name, session) : Session is non-null");
      	else Tr.Debug(tc, "ctor(name, session) : Session is null");
      }
  	  destinationName = name;
    	session = s;
	   	Initialise();
    	if (tc.EntryEnabled) Tr.Exit(tc, "ctor(name, session)");
  	}


    /// <summary>
    /// This constructor initializes the destination object with the specified destination type, name
    /// and properties
    /// </summary>
    /// <param name="destType"><see cref="System.int">Int</see></param>
    /// <param name="name"><see cref="System.String">String</see></param>
    /// <param name="props"><see cref="IBM.XMS.WMQ.XmsPropertyContext">XmsPropertyContext</see></param>
    public WmqDestination(int destType, string name, XmsPropertyContext props) : 
        this(false, destType, name, null, props)
    {	}

    /// <summary>
    /// This constructor initializes the destination object with the specified temporary type, 
    /// destination type, name and properties
    /// </summary>
    /// <param name="isTemporary"><see cref="System.bool">Bool</see></param>
    /// <param name="destType"><see cref="System.int">Int</see></param>
    /// <param name="name"><see cref="System.String">String</see></param>
    /// <param name="props"><see cref="IBM.XMS.WMQ.XmsPropertyContext">XmsPropertyContext</see></param>
    public WmqDestination(bool isTemporary, int destType, string name, 
        XmsPropertyContext props) : this(isTemporary, destType, name, null, props)
	  {	}

    /// <summary>
    /// This constructor initializes the destination object with the specified temporary type, 
    /// destination type, name, connection and properties
    /// </summary>
    /// <param name="isTemporary"><see cref="System.bool">Bool</see></param>
    /// <param name="destType"><see cref="System.int">Int</see></param>
    /// <param name="name"><see cref="System.String">String</see></param>
    /// <param name="connection"><see cref="IBM.XMS.Provider.ProviderConnection">ProviderConnection</see></param>
    /// <param name="props"><see cref="IBM.XMS.WMQ.XmsPropertyContext">XmsPropertyContext</see></param>
    public WmqDestination(bool isTemporary, int destType, string name, ProviderConnection connection, 
      XmsPropertyContext props) : base(props)
    {	
	  	if (tc.EntryEnabled) Tr.Entry(tc, "ctor(destType, name, props)");
      if(tc.DebugEnabled) Tr.Debug(tc, "ctor(destType, name, props) : Name = " + name);
      Initialise();

		  this.destType = destType;
      destinationName = name;
		  this.isTemporary = isTemporary;
		  this.connection = (WmqConnection) connection;
		  hasBeenDeleted = false; // Obsolete param of Destination object

		  // The domain must be set before the URI is assigned, since the parser falls back to it
		  // when the name carries no prefix.
		  uriParser.Domain = destType;

      //The below if loop added to avoid setting empty string to base properties.
      if (name != null)
      {
        // Assigning the URI makes the parser split out the destination name, the queue manager
        // name and any name-value pairs, which the next lines copy into this object.
        uriParser.URI = name;

        // Put these two into the cache 
        this.SetStringProperty("XMSC_DESTINATION_NAME", uriParser.DestinationName);
        this.SetStringProperty("XMSC_WMQ_QUEUE_MANAGER", uriParser.QmName);
        uriParser.GetPropsIntoPropertyContext(this);
        // Both change flags are cleared after the parse because the SetStringProperty calls above
        // raise them; leaving them set would make the first ToURI rebuild the URI from the cache
        // instead of using the parsed one.
        destBaseChanged = false;
        destPropsChanged = false;
      }

      // If the URI parser finds a prefix (queue: or topic:) then its domain overrides destType
      int temptype = uriParser.Domain;
      if (temptype != this.destType) this.destType = temptype;
      if (tc.EntryEnabled) Tr.Exit(tc, "ctor(destType, name, props)");

    }

    /// <summary>
    /// Initialise override
    /// </summary>
    private void Initialise()
    {
      if(tc.EntryEnabled) Tr.Entry(tc, "Initialise()");
      if(tc.EntryEnabled) Tr.Exit(tc, "Initialise()");
    }

    /// <summary>
    /// TypeId
    /// </summary>
    public virtual DestinationType TypeId
    {
      get
      {
        return this.typeId;
      }
    }

    /// <summary>
    /// Name
    /// </summary>
    public virtual String Name
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "Name.get()");
        String returnValue = null;
        if (destinationName != null)
          returnValue = this.uriParser.DestinationName;
        else
          returnValue = GetStringProperty("XMSC_DESTINATION_NAME");

        if(tc.DebugEnabled) Tr.Debug(tc, "Name.get() value = " + returnValue);
        if(tc.EntryEnabled) Tr.Exit(tc, "Name.get()");
        return returnValue;
      }
      set
      {
        if(tc.EntryEnabled) Tr.Entry(tc, "Name.set()");
        if(tc.DebugEnabled) Tr.Debug(tc, "Name.set() value = " + value);
          destinationName = value;
        if (tc.EntryEnabled) Tr.Exit(tc, "Name.set()");
      }
    }

    //For all the destinations
    /// <summary>
    /// ToURI
    /// </summary>
    public virtual String ToURI()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "toURI()");

      // Cached base values go to the parser only after a change. A null cached value becomes "" so
      // that the parser never receives null; the queue manager is applied only for queues, because
      // topic URIs carry none.
      if (destBaseChanged)
      {
        // Set the base properties for the URI Parser
        if (IsQueue)
        {
          String qname = (cachedRemoteQueueManager.value == null) ? "" : cachedRemoteQueueManager.value.ToString();
          this.uriParser.QmName = qname;
        }
        String destname = (cachedDestinationName.value == null) ? "" : cachedDestinationName.value.ToString();
        this.uriParser.DestinationName = destname;
        destBaseChanged = false;
      }
      if (destPropsChanged)
      {
        // destProps is handed to the parser whole, so entries that were removed earlier also drop
        // out of the URI.
        this.uriParser.Properties = this.destProps;
        destPropsChanged = false;
      }

      String URIName = this.uriParser.URI;
      if (tc.EntryEnabled) Tr.Exit(tc, "toURI()", URIName);

      return URIName;
    }

    //For topic destinations
    /// <summary>
    /// ContainsAnyWildcard
    /// </summary>
    public virtual bool containsAnyWildcard()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "containsAnyWildcard()");

      bool rc = false;
      int bv = 0;
      //test whether cachedBrokerVersion has been set or not, in which case GetIntProperty may fail
      try
      {
        // brokerVersion may be unset, in which case GetIntProperty can throw; the error is traced
        // and a broker version of 0 is used.
        bv = this.GetIntProperty("brokerVersion");
      }
      catch (Exception e)
      {
        if(tc.DebugEnabled) Tr.Exception(tc, e);
      }
      rc = this.uriParser.ContainsAnyWildcard(bv);
      if (tc.EntryEnabled) Tr.Exit(tc, "containsAnyWildcard()", rc);
      return rc;
    }

    //For topic destinations
    /// <summary>
    /// ContainsWildcard
    /// </summary>
    public virtual bool ContainsWildcard()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "containsWildcard()");

      bool rc = false;
      rc = this.uriParser.ContainsWildcard();
      if (tc.EntryEnabled) Tr.Exit(tc, "containsWildcard()", rc);
      return rc;
    }

    /// <summary>
    /// Delete
    /// </summary>
    public virtual void Delete()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Delete()");
      if (!isTemporary)
      {
        // Only temporary destinations may be deleted; any other destination throws JMSCMQ0003
        // before the connection is told.
        XMSException e = (XMSException)NLSHelper.CreateException("JMSCMQ0003", (Hashtable)null);
        Tr.Exception(tc, e);
        throw e;
      }
      // Notify the connection that this temporary destination is being deleted
      if (connection != null)
        connection.DeleteTemporaryDestination(this);

      // The flag is set after the connection has been notified. If that notification throws, the
      // destination is not marked deleted.
      hasBeenDeleted = true;
      if (tc.EntryEnabled) Tr.Exit(tc, "Delete()");
    }

    /// <summary>
    /// IsQueue
    /// </summary>
    public virtual bool IsQueue
    {
      get
      {
        if(tc.EntryEnabled) Tr.Entry(tc, "Queue.get()");
        bool isQueue= this.destType == ProviderConstants.PROVIDER_DESTINATION_TYPE_QUEUE;
        if(tc.EntryEnabled) Tr.Exit(tc, "Queue.get()", isQueue);
        return isQueue;
      }
    }

    /// <summary>
    /// IsTopic
    /// </summary>
    public virtual bool IsTopic
    {
      get
      {
        if(tc.EntryEnabled) Tr.Entry(tc, "Topic.get()");
        bool isTopic = this.destType == ProviderConstants.PROVIDER_DESTINATION_TYPE_TOPIC;
        if(tc.EntryEnabled) Tr.Exit(tc, "Topic.get()", isTopic);
        return isTopic;
      }
    }

    /// <summary>
    /// IsTemporary
    /// </summary>
    public virtual bool IsTemporary
    {
      get
      {
        if(tc.EntryEnabled) Tr.Entry(tc, "IsTemporary.get()");
        if(tc.EntryEnabled) Tr.Exit(tc, "IsTemporary.get()", isTemporary);
        return isTemporary;
      }
    }

    /// <summary>
    /// IsDeleted
    /// </summary>
    public bool IsDeleted()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "isDeleted()");
      if (isTemporary)
      {
        if(tc.EntryEnabled) Tr.Exit(tc, "isDeleted()", hasBeenDeleted);
        // Only temporary destinations report the deleted flag; permanent ones always report false.
        return hasBeenDeleted;
      }
      if(tc.EntryEnabled) Tr.Exit(tc, "isDeleted()", false);
      return false;
    }

    /// <summary>
    /// IsScopedBy
    /// </summary>
    public bool IsScopedBy(WmqCommonConnection conn)
    {
      if(tc.EntryEnabled) Tr.Entry(tc, "IsScopedBy(conn)", conn);
      
      // This throws when this destination has no connection, because Equals is called on the field
      // itself.
      bool scoped = ((Object)this.connection).Equals((Object)conn);

      if(tc.EntryEnabled) Tr.Exit(tc, "IsScopedBy(conn)", scoped);
      return scoped;
    }

    /// <summary>
    /// CheckForURIChange
    /// </summary>
    private void CheckForURIChange(String propName, Object val, String defaultVal)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "checkForURIChange(String,Object,String)", new Object[]{propName, val, defaultVal});

      if (destProps == null)
      {
        destProps = new System.Collections.Hashtable();
      }

      // A value equal to its default, by reference or by string form, is dropped from destProps so
      // that defaults never appear in the URI; for example priority -2 compared with "-2" is
      // removed.
      if (val == (Object)defaultVal || (val != null && val.ToString().Equals(defaultVal)))
      {
        destProps.Remove(propName);
        if (tc.EntryEnabled) Tr.Exit(tc, "checkForURIChange(String,Object,String)", 2);
        return;
      }
      destProps[propName] = val;
      if (tc.EntryEnabled) Tr.Exit(tc, "checkForURIChange(String,Object,String)", 1);
    }



    /// <summary>
    /// NVPs
    /// </summary>
    protected string NVPs
    {
      get
      {
        // The combined string is built once and then reused until one of the Invalidate methods
        // clears it. Destination pairs come first, then user pairs, joined by '&': "priority=4"
        // and "foo=bar" give "priority=4&foo=bar".
        if (cachedNVPs == null)
        {
          String privNVPs = DestinationNVPs;
          String unvPs = UserNVPs;
          if (unvPs == null || unvPs.Length == 0)
          {
            cachedNVPs = privNVPs;
          }
          else if (privNVPs == null || privNVPs.Length == 0)
          {
            cachedNVPs = unvPs;
          }
          else
          {
            cachedNVPs = new StringBuilder(privNVPs).Append('&').Append(unvPs).ToString();
          }
        }
        return cachedNVPs;
      }
    }

    /// <summary>
    /// DestinationNVPs
    /// </summary>
    protected string DestinationNVPs
    {
      get
      {
        if(tc.EntryEnabled) Tr.Entry(tc, "DestinationNVPs.get()");
        if (destNVPs == null)
        {
          StringBuilder buffer = new StringBuilder(100);
          // The fields are refreshed from the property store before they are compared with the
          // defaults.
          GetDestinationProperties();

          //		==============================================================================================
          //		all these (except broker Ver & DurSubQ) initialized to something or other. 
          //		If unchanged they wont be added to NVPs ... & will be defaults in QM too.
          //		==============================================================================================
          if (persistence	!=  DEFAULT_PERSISTENCE)
                  buffer.Append("&persistence=").Append(persistence);
          if (expiry		!= DEFAULT_EXPIRY)
                  buffer.Append("&expiry=").Append(expiry);
          if (priority	!=  DEFAULT_PRIORITY)
                  buffer.Append("&priority=").Append(priority);
          if (targetClient!= DEFAULT_TARGETCLIENT)
                  buffer.Append("&targetClient=").Append(targetClient);
          if (ccsid		!=  DEFAULT_CCSID)
                  buffer.Append("&CCSID=").Append(ccsid);
          if (encoding	!=  DEFAULT_ENCODING)
                  buffer.Append("&encoding=").Append(encoding);
          if (failIfQuiesce !=  DEFAULT_FIQ)
                  buffer.Append("&failIfQuiesce=").Append(failIfQuiesce);

          // The broker settings are written only for topics, and only when they are set to
          // something other than their defaults.
          if (IsTopic)
          {
            if (PropertyExists("brokerVersion") && (GetIntProperty("brokerVersion") != DEFAULT_BROKERVERSION))
              buffer.Append("&brokerVersion=").Append(GetIntProperty("brokerVersion"));
            if (PropertyExists("brokerDurSubQueue") && (GetStringProperty("brokerDurSubQueue") != DEFAULT_DURSUBQ))
              buffer.Append("&brokerDurSubQueue=").Append(GetStringProperty("brokerDurSubQueue"));
          }
          //create string from strB
          if (buffer != null && buffer.Length > 0)
            buffer.Remove(0, 1);
                    
          destNVPs = buffer.ToString();
          
        }
        if(tc.DebugEnabled) Tr.Debug(tc, "DestinationNVPs.get() : destNVPs = " + destNVPs);
        if(tc.EntryEnabled) Tr.Exit(tc, "DestinationNVPs.get()");
        return destNVPs;
      }
    }

    /// <summary>
    /// UserNVPs
    /// </summary>
    protected string UserNVPs
    {
      get
      {
        if(tc.EntryEnabled) Tr.Entry(tc, "UserNVPs.get()");
        if (userNVPs == null)
        {
          StringBuilder buffer = new StringBuilder(50);
		  //			==============================================================================================
		  //			Get all user properties, that can also be set/got directly to/from the destination,
		  //			if theey have not been Queue or Topic Name or Queue Manger Name.
		  //			==============================================================================================
          if (this.properties != null)
          {
          	String key, val;
          	IEnumerator e = properties.Keys.GetEnumerator();
            while (e.MoveNext())
            {
            	key = (string) e.Current;
            	// If TOPIC-NAME or QUEUE-NAME is set via setStringProperty, we shouldn't use them in URI
              // since the RFH2 has the session's encoding and our client won't be able  to decode these
              // names even when other ends of the connection agree with same encoding as client's 
              // because these names are sent in JMSCorrelationID which is ASCII. Leave precedence to
              // attributes set through JMS Destination API, not through setStringProperty.
              if (!key.Equals("XMSC_WMQ_TOPIC_NAME") && !key.Equals("XMSC_WMQ_QUEUE_NAME"))
				{
					val = properties[key].ToString();
					buffer.Append("&"+ key +"=").Append(val);
				}
            }
          	//create string from strB
            if(buffer != null)
            {
              // A leading '&' is stripped only when something was appended; an empty buffer gives
              // an empty string.
              if (buffer.Length > 1)
                buffer.Remove(0, 1);
              userNVPs = buffer.ToString();
            }
            else
              userNVPs = "";
          }
          else
            userNVPs = "";
        }
        if(tc.DebugEnabled) Tr.Debug(tc, "UserNVPs.get() : userNVPs = " + userNVPs);
        if(tc.EntryEnabled) Tr.Exit(tc, "UserNVPs.get()");
        return userNVPs;
      }
    }


    /// <summary>
    /// QueueManagerName
    /// </summary>
    public string QueueManagerName
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "QueueManagerName.get()");
        // An empty or null field is filled from the XMSC_WMQ_QUEUE_MANAGER property on each read,
        // so a value set through the property store is picked up until a non-empty name has been
        // stored.
        if (queueManagerName == null || queueManagerName == "" )
        {
          queueManagerName = GetStringProperty("XMSC_WMQ_QUEUE_MANAGER");
        }

        if(tc.DebugEnabled) Tr.Debug(tc, "QueueManagerName.get() value = " + queueManagerName);
        if(tc.EntryEnabled) Tr.Exit(tc, "QueueManagerName.get()");

        return queueManagerName;
      }
      set
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "QueueManagerName.set()");
        if(tc.DebugEnabled) Tr.Debug(tc, "QueueManagerName.set() value = " + value);
        // Changing the queue manager name clears only the cached string form, because the NVP
        // caches do not depend on it.
        cachedToString = null;
        queueManagerName = value;
        if (tc.EntryEnabled) Tr.Exit(tc, "QueueManagerName.set()");
      }
    }

    // Method for case-insensitive string checks
    /// <summary>
    /// UcEquals
    /// </summary>
    private Boolean UcEquals(String lhs, String rhs)
    {
      return lhs.ToUpper().Equals(rhs.ToUpper());
    }

    /// <summary>
    /// ThrowDestNameInvalid
    /// </summary>
    protected void ThrowDestNameInvalid(string name, TraceComponent tc)
    {
      Exception e = XMSErrUtil.NewException(typeof (InvalidDestinationException),
        "DEST_NAME_INVALID_CWSMQ0180", new object[] {(Object)name}, null, null, tc, null);
      if(tc.DebugEnabled) Tr.Exception(tc, e);
      throw e;           
    }

    /// <summary>
    /// ThrowInvalidValue
    /// </summary>
    protected void ThrowInvalidValue(Object[] messageParams, Exception caughtException)
    {
      Exception e = XMSErrUtil.NewException(typeof (XMSException),
        "INVALID_VALUE_CWSMQ0007", messageParams, caughtException, this, tc, null);
      if(tc.DebugEnabled) Tr.Exception(tc, e);
      throw e;
    }

    /// <summary>
    /// ThrowUriStringInvalid
    /// </summary>
    private void ThrowUriStringInvalid(string uri)
    {
      Exception e = XMSErrUtil.NewException(typeof (InvalidDestinationException),
        "URI_STRING_INVALID_CWSMQ0181", new object[] {(Object)uri}, null, null, tc, null);
      if(tc.DebugEnabled) Tr.Exception(tc, e);
      throw e;
    }

    /// <summary>
    /// InvalidateCachedNVPs
    /// </summary>
    protected void InvalidateCachedNVPs()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "InvalidateCachedNVPs()");
      destNVPs = null;
      cachedNVPs = null;
      cachedToString = null;
      if (tc.EntryEnabled) Tr.Exit(tc, "InvalidateCachedNVPs()");
    }

    /// <summary>
    /// InvalidateCachedUserNVPs
    /// </summary>   
    private void InvalidateCachedUserNVPs()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "InvalidateCachedUserNVPs()");
      userNVPs = null;
      cachedNVPs = null;
      cachedToString = null;
      if (tc.EntryEnabled) Tr.Exit(tc, "InvalidateCachedUserNVPs()");
    }

    //This method can be called by the set classbase method for destination properties

    /// <summary>
    /// GetCachedValue override
    /// </summary>
    public override object GetCachedValue(String key)
    {
        // The cache slots are created lazily on first use. Every cache method repeats this guard
        // because FindCacheProperty reads the slots and would fail on null slots.
        if (!cacheInitialised)
        {
            this.InitialiseDefaultCacheProperties();
            cacheInitialised = true;
        }
      CacheProperty cacheProp = FindCacheProperty(key);
      if (cacheProp != null && cacheProp.exists)
      {
        return cacheProp.value;
      }
      return null;
    }

    /// <summary>
    /// SetCachedValue override
    /// </summary>
    /// <param name="key"><see cref="System.String">String</see></param>
    /// <param name="value"><see cref="System.Object">Object</see></param>
    /// <returns><see cref="System.bool">bool</see></returns>
    public override bool SetCachedValue(String key, Object value)
    {
        if (!cacheInitialised)
        {
            this.InitialiseDefaultCacheProperties();
            cacheInitialised = true;
        }
        CacheProperty cacheProp = FindCacheProperty(key);
        // Known destination properties are kept in their cache slot. Base properties (the name and
        // the queue manager) only mark the URI base as changed; the others are also recorded in
        // destProps under their URI name, or removed from it when they equal the default.
        if (cacheProp != null)
        {//it is a destination property
            cacheProp.SetValue(value);
            if (cacheProp.baseProperty) this.destBaseChanged = true;
            else
            {
                Object defVal = cacheProp.defaultValue;
                CheckForURIChange(cacheProp.uriName, value, (defVal == null) ? null : defVal.ToString());
                this.destPropsChanged = true;
            }
            return true;
        }
        //it is a user defined property
        if (key.Equals("XMSC_CONNECTION_TYPE_NAME") || key.Equals("XMSC_CONNECTION_TYPE") || key.Equals("XMSC_ADMIN_OBJECT_TYPE"))
            return false;

        if (destProps == null)
        {
            destProps = new System.Collections.Hashtable();
        }
        // Any other key is treated as a user property and goes into the URI parameters as a
        // string; the false return tells the caller it was not cached here.
        destProps[key] = value == null ? null : value.ToString();
        this.destPropsChanged = true;
        // False is returned for user properties even though destProps was updated.
        return false;
    }

    /// <summary>
    /// ClearCachedValue override
    /// </summary>
    /// <param name="key"><see cref="System.String">String</see></param>
    public override void ClearCachedValue(String key)
    {
        if (!cacheInitialised)
        {
            this.InitialiseDefaultCacheProperties();
            cacheInitialised = true;
        }
        CacheProperty cacheProp = FindCacheProperty(key);
        if (cacheProp != null)
        {//it is a base property in cache so remove it
            cacheProp.Clear();
            if (cacheProp.baseProperty) this.destBaseChanged = true;
        }
        // destPropsChanged is raised even for keys with no cache slot, so the next ToURI pushes
        // destProps to the parser again. A cleared non-base slot is not removed from destProps
        // here.
        destPropsChanged = true;
        return;
    }

    /// <summary>
    /// GetCachedValueAll override
    /// </summary>
    /// <param name="props"><see cref="System.Collections.IDictionary">IDictionary</see></param>
    public void GetCachedValueAll(IDictionary props)
    {
        if (!cacheInitialised)
        {
            this.InitialiseDefaultCacheProperties();
            cacheInitialised = true;
        }
        if (cachedDestinationName.exists) props[cachedDestinationName.name] = cachedDestinationName.value;
        if (cachedPriority.exists) props[cachedPriority.name] = cachedPriority.value;
        if (cachedDeliveryMode.exists) props[cachedDeliveryMode.name] = cachedDeliveryMode.value;
        if (cachedTimeToLive.exists) props[cachedTimeToLive.name] = cachedTimeToLive.value;
        if (cachedCCSID.exists) props[cachedCCSID.name] = cachedCCSID.value;
        if (cachedEncoding.exists) props[cachedEncoding.name] = cachedEncoding.value;
        if (cachedFailIfQuiesce.exists) props[cachedFailIfQuiesce.name] = cachedFailIfQuiesce.value;
        if (cachedTargetClient.exists) props[cachedTargetClient.name] = cachedTargetClient.value;
        if (cachedRemoteQueueManager.exists) props[cachedRemoteQueueManager.name] = cachedRemoteQueueManager.value;
        if (cachedDurSubQ.exists) props[cachedDurSubQ.name] = cachedDurSubQ.value;
    }

    /// <summary>
    /// ClearCachedValueAll override
    /// </summary>
    public override void ClearCachedValueAll()
    {
        if (!cacheInitialised)
        {
            this.InitialiseDefaultCacheProperties();
            cacheInitialised = true;
        }
        cachedDestinationName.Clear();
        cachedDeliveryMode.Clear();
        cachedEncoding.Clear();
        cachedCCSID.Clear();
        cachedTargetClient.Clear();
        cachedPriority.Clear();
        cachedFailIfQuiesce.Clear();
        cachedTimeToLive.Clear();
        cachedRemoteQueueManager.Clear();
        cachedDurSubQ.Clear();
    }

    /// <summary>
    /// ContainsCachedValue override
    /// </summary>
    /// <param name="key"><see cref="System.String">String</see></param>
    /// <returns><see cref="System.bool">bool</see></returns>
    public override bool ContainsCachedValue(String key)
    {
        if (!cacheInitialised)
        {
            this.InitialiseDefaultCacheProperties();
            cacheInitialised = true;
        }

        bool rc = false;
        CacheProperty cacheProp = FindCacheProperty(key);
        if (cacheProp != null && cacheProp.exists) rc = true;
        return rc;
    }

    /// <summary>
    /// FindCacheProperty
    /// </summary>
    private CacheProperty FindCacheProperty(String key)
    {
        CacheProperty cacheProp = null;

        // Ten names are matched here. brokerVersion is given a slot but is never looked up, so it
        // is handled as a user property.
        if (key.Equals(cachedDestinationName.name))
        {
            cacheProp = cachedDestinationName;
        }
        else if (key.Equals(cachedPriority.name))
        {
            cacheProp = cachedPriority;
        }
        else if (key.Equals(cachedDeliveryMode.name))
        {
            cacheProp = cachedDeliveryMode;
        }
        else if (key.Equals(cachedTimeToLive.name))
        {
            cacheProp = cachedTimeToLive;
        }
        else if (key.Equals(cachedTargetClient.name))
        {
            cacheProp = cachedTargetClient;
        }
        else if (key.Equals(cachedEncoding.name))
        {
            cacheProp = cachedEncoding;
        }
        else if (key.Equals(cachedCCSID.name))
        {
            cacheProp = cachedCCSID;
        }
        else if (key.Equals(cachedFailIfQuiesce.name))
        {
            cacheProp = cachedFailIfQuiesce;
        }
        else if (key.Equals(cachedRemoteQueueManager.name))
        {
            cacheProp = cachedRemoteQueueManager;
        }
        else if (key.Equals(cachedDurSubQ.name))
        {
            cacheProp = cachedDurSubQ;
        }
        return cacheProp;
    }

    /// <summary>
    /// MapFromCanonical override
    /// </summary>
    public override Object MapFromCanonical(String keyIn, Object valueIn)
    {
      if(tc.EntryEnabled) Tr.Entry(tc,"MapFromCanonical(String,Object)",new Object[] { keyIn, valueIn });
      
        // Perform domain specific processing for a key/value pair.
        if (propertyValidators.Count>0)
        {
            // Instantiate an appropriate Validator for this key.
            WMQStandardValidators.WMQPropertyValidator validator =
                (WMQStandardValidators.WMQPropertyValidator)propertyValidators[keyIn];

            if (validator != null)
            {
                // Get the MappedValue with info to map from the canonical domain.
                WMQPropertyValidatorDataType mappedValue = validator.FromCanonical(keyIn, valueIn);
                Object propertyValue = mappedValue.Value;
                if(tc.EntryEnabled) Tr.Exit(tc, "MapFromCanonical(String,Object)", new Object[] { propertyValue, 1 });
                return propertyValue;
            }
            else
            {
                // No validator was found for the given key - it's an unrecognised value - return as-is.
                if(tc.EntryEnabled) Tr.Exit(tc, "MapFromCanonical(String,Object)", new Object[] { valueIn, 2 });
                return valueIn;
            }
        }
        else
        {
            // No validators registered, assume no mapping is possible. Return as-is.
            if(tc.EntryEnabled) Tr.Exit(tc, "MapFromCanonical(String,Object)", new Object[] { valueIn, 3 });
            return valueIn;
        }
    }

    /// <summary>
    /// GetCanonicalKey override
    /// </summary>
    public override String GetCanonicalKey(String keyIn)
    {
        if(tc.EntryEnabled) Tr.Entry(tc,"getCanonicalKey(String)",new Object[] { keyIn });
        
        // Retrieve domain specific name for a canonical key.
        if (propertyValidators.Count>0)
        {
            // Instantiate an appropriate Validator for this key.
            WMQStandardValidators.WMQPropertyValidator validator = 
                (WMQStandardValidators.WMQPropertyValidator)propertyValidators[keyIn];
            if (validator != null)
            {
                // Every alias of a property resolves to that property's one canonical name, for
                // example "PRI", "PRIORITY" and "priority" all resolve to "priority".
                String canonKey = validator.GetDomainName(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
                if(tc.EntryEnabled) Tr.Exit(tc, "getCanonicalKey(String)", new Object[] { canonKey, 1 });
                return canonKey;
            }
            else
            {
                // No validator was found for the given key - it's an unrecognised value - return as-is.
                if(tc.EntryEnabled) Tr.Exit(tc, "getCanonicalKey(String)", new Object[] { keyIn, 2 });
                return keyIn;
            }
        }
        else
        {
            // No validators registered, assume no mapping is possible. Return as-is.
            if(tc.EntryEnabled) Tr.Exit(tc, "getCanonicalKey(String)", new Object[] { keyIn, 3 });
            return keyIn;
        }
    }

    /// <summary>
    /// MapToCanonical override
    /// </summary>
    public override ArrayList MapToCanonical(String keyIn, Object valueIn)
    {
      if(tc.EntryEnabled) Tr.Entry(tc,"mapToCanonical(String,Object)",new Object[] { keyIn, valueIn });
      
        // The result always holds exactly two entries, the canonical key at index 0 and its value
        // at index 1; unknown keys come back unchanged in the same shape.
        ArrayList retVal = ArrayList.Synchronized(new ArrayList());
        // Perform validation for a key/value pair - canonicalise if needed/possible.
        if (propertyValidators.Count>0)
        {
            // Instantiate an appropriate Validator for this key.
            WMQStandardValidators.WMQPropertyValidator validator = 
                (WMQStandardValidators.WMQPropertyValidator)propertyValidators[keyIn];
            if (validator != null)
            {
                // Get the MappedValue with info to map to the canonical domain.
                WMQPropertyValidatorDataType mappedValue = validator.ToCanonical(keyIn, valueIn);
                retVal.Add(mappedValue.Name);
                retVal.Add(mappedValue.Value);
                if(tc.EntryEnabled) Tr.Exit(tc, "mapToCanonical(String,Object)", new Object[] { retVal, 1 });
                return retVal;
            }
            else
            {
                // No validator was found for the given key - it's an unrecognised value - return as-is.
                retVal.Add(keyIn);
                retVal.Add(valueIn);
                if(tc.EntryEnabled) Tr.Exit(tc, "mapToCanonical(String,Object)", new Object[] { retVal, 2 });
                return retVal;
            }
        }
        else
        {
            // No validators registered, assume no mapping is possible. Return as-is.
            retVal.Add(keyIn);
            retVal.Add(valueIn);
            if(tc.EntryEnabled) Tr.Exit(tc, "mapToCanonical(String,Object)", new Object[] { retVal, 3 });
            return retVal;
        }
    }

    /// <summary>
    /// ValidateProperty override
    /// </summary>
    public override bool ValidateProperty(String name, Object value)
    {
      if(tc.EntryEnabled) Tr.Entry(tc,"ValidateProperty(String,Object)",new Object[] { name, value });
      
        // Validate the given value off/towards the canonical domain as appropriate.
        if (validationEnabled && propertyValidators.Count>0)
        {
            // Instantiate an appropriate Validator for this key.
            Object validatorObj = propertyValidators[name];
            if (validatorObj != null)
            {
                bool validated = ((WMQStandardValidators.WMQPropertyValidator)validatorObj).Validate(value, this.xmsPropertyContextInstance_);
                if(tc.EntryEnabled) Tr.Exit(tc, "ValidateProperty(String,Object)", new Object[] { validated, 1 });
                return validated;
            }
            else
            {
                // No validator was found for the given key - it's an unrecognised value - return as-is.
                if (tc.DebugEnabled) Tr.Debug(tc, "Unable to find validator for property " + name + " - skipping validation", (object[])null);
                Hashtable parms = new Hashtable();
                parms["XMSC_INSERT_KEY"] = name;
                parms["XMSC_INSERT_VALUE"] = value;
                XMSException exc = (XMSException) NLSHelper.CreateException("UNKNOWN_DEST_PROPERTY_SET", parms);
                if (tc.DebugEnabled) Tr.Exception(tc, exc);
                if(tc.EntryEnabled) Tr.Exit(tc, "ValidateProperty(String,Object)", new Object[] { true, 2 });
                // An unknown key is reported as valid. The exception is built only so it can be
                // traced; it is never thrown.
                return true;
            }
        }
        else
        {
            // No validators registered or validation disabled, assume value is valid.
            if(tc.EntryEnabled) Tr.Exit(tc, "ValidateProperty(String,Object)", new Object[] { true, 3 });
            return true;
        }
    }

    /// <summary>
    /// CrossPropertyValidate override
    /// </summary>
    public override String CrossPropertyValidate()
    {
      if(tc.EntryEnabled) Tr.Entry(tc, "crossPropertyValidate()");
      
        // Perform cross property validation for this object. This is used to check for dependencies between
        // properties.
        bool validated = true;
    	String inv = "";
        if (propertyValidators.Count>0)
        {
            IEnumerator en= propertyValidators.Keys.GetEnumerator();
            while (en.MoveNext())
            {
                // Instantiate an appropriate Validator for this key.
                Object key = en.Current;
                Object validatorObj = propertyValidators[key];
                if (validatorObj != null)
                {
                        bool propValid = true;
                        try
                        {
                            // A validator that throws leaves propValid true, so its key is logged
                            // but not reported as invalid.
                            propValid = ((WMQStandardValidators.WMQPropertyValidator)validatorObj).CrossPropertyValidate(xmsPropertyContextInstance_);
                        }
                        catch (XMSException e)
                        {
                          if (tc.DebugEnabled) Tr.Exception(tc, e);
                        }
                        // Every registered key, aliases included, is checked, so one failing rule
                        // can list several alias names of the same property.
                        if (!propValid)
                        {
                            validated = false;
                            inv = inv + key.ToString() + ", ";
                        }
                }
            }
        }
        if (validated)
        {
          if(tc.EntryEnabled) Tr.Exit(tc, "crossPropertyValidate()", new Object[] { null, 1 });
          return null;
        }
        // Each invalid key was appended with a trailing ", ", so the last two characters are cut
        // off; for keys "CCSID" and "priority" the result is "CCSID, priority". This is reached
        // only when at least one key failed, so inv is never empty here.
        String retVal = inv.Substring(0,inv.Length-2);
        if(tc.EntryEnabled) Tr.Exit(tc, "crossPropertyValidate()", new Object[] { retVal, 2 });
        return retVal;
    }

    /// <summary>
    /// Equals override
    /// </summary>
    public override bool Equals(Object obj)
    {
		if (!(obj is WmqDestination))
        {
            return false;
        }
        WmqDestination compareTo = (WmqDestination) obj;
    	// The fields are refreshed on both sides before they are compared. failIfQuiesce, the names
    	// and the user properties take no part in equality.
    	GetDestinationProperties();
    	compareTo.GetDestinationProperties();
        bool result =	(expiry == compareTo.expiry)
                && (priority == compareTo.priority)
                && (persistence	== compareTo.persistence)
		        && (ccsid == compareTo.ccsid)
                && (targetClient == compareTo.targetClient)
                && (encoding == compareTo.encoding);
      if(tc.DebugEnabled) Tr.Debug(tc, "Equals() : returning = " + result);
        return result;
    }

    /// <summary>
    /// ToString override
    /// </summary>
   public override string ToString()
    {
      // The string is cached until QueueManagerName is set or an Invalidate method runs; a change
      // made by a plain property set alone does not refresh it.
      if (cachedToString == null)
      {
        StringBuilder buf = new StringBuilder(100);
		String nvPairs;
		nvPairs = NVPs;
        if (destType == ProviderConstants.PROVIDER_DESTINATION_TYPE_QUEUE)
        {
          buf = buf.Append(QUEUE_PREFIX);
          if (QueueManagerName != null)
            buf.Append((QueueManagerName.Trim())).Append('/');
          else
            buf.Append('/');
          if (Name != null) buf.Append((Name.Trim()));
          if (nvPairs != null && nvPairs.Length > 0)
            buf.Append('?').Append(nvPairs);
        }
        else
        {
		    buf = buf.Append(TOPIC_PREFIX);	
          if (Name != null) buf.Append(Name.Trim());
        if (nvPairs != null && nvPairs.Length > 0)
          buf.Append('?').Append(nvPairs);
        }
        cachedToString = buf.ToString();
      }
      if(tc.DebugEnabled) Tr.Debug(tc, "ToString() : cachedToString = " + cachedToString);
      return cachedToString;
    }

    /// <summary>
    /// GetHashCode override
    /// </summary>
    public override int GetHashCode()
    {
        // The fields are refreshed from the property store first, so the hash follows the current
        // property values rather than whatever the fields held earlier.
        GetDestinationProperties();
        // Only the low 32 bits of expiry take part. Each field is shifted by a different amount
        // before the XOR, so with expiry -2, priority 4, persistence 2, CCSID 1208 and encoding
        // 546 the terms are 0xFFFFFFFE, 0x40, 0x200, 0x4B8 and 0x2220000, each XORed together.
        int hashCode = ((int)(expiry&0xFFFFFFFF)
            ^ (priority<<4) ^ (persistence<<8) ^ (ccsid)
            ^ (targetClient<<12) ^ (encoding<<16) );
        return hashCode;
    }

    //Guard method to protect against the properties being changed
    /// <summary>
    /// GetDestinationProperties
    /// </summary>
    private void GetDestinationProperties()
    {
      // The canonical key for persistence is "deliveryMode" and the key for expiry is "expiry",
      // the URI name, not the cache name "timeToLive".
      encoding =	GetIntProperty("encoding");
      expiry =		GetLongProperty("expiry");
      priority =	GetIntProperty("priority");
      persistence = GetIntProperty("deliveryMode");
      failIfQuiesce = GetIntProperty("failIfQuiesce");
      targetClient = GetIntProperty("targetClient");
      ccsid = GetIntProperty("CCSID");
    }

    #region IDisposable Members

    /// <summary>
    /// Close connection.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Dispose of resources
    /// </summary>
    /// <param name="disposing"></param>
    private void Dispose(bool disposing)
    {
    }
  
    #endregion

    /// <summary>
    /// has to be defined per wmq Destination instance so as to overload methods
    /// like setting base properties using set property. This has been declared here so that
    /// all methods use the cache irrespective of the environment rather than constants in MQRFH2
    /// Constructor 
    /// </summary>
    private void InitialiseDefaultCacheProperties()
    {
      cachedDestinationName = new CacheProperty("XMSC_DESTINATION_NAME", null, true);
      cachedPriority = new CacheProperty("priority", DEFAULT_PRIORITY,  false);
      cachedDeliveryMode = new CacheProperty("deliveryMode", "persistence",  DEFAULT_PERSISTENCE, false);
      // The cache uses "timeToLive" as its key but "expiry" in the URI. The default is cast to
      // int, so it compares equal by string form with "-2".
      cachedTimeToLive = new CacheProperty("timeToLive", "expiry", (int)DEFAULT_EXPIRY, false);// Name has been used to fill the URI after validation
      cachedCCSID = new CacheProperty("CCSID", DEFAULT_CCSID, false);
      cachedEncoding = new CacheProperty("encoding", DEFAULT_ENCODING, false);
      cachedFailIfQuiesce = new CacheProperty("failIfQuiesce", DEFAULT_FIQ, false);
      cachedTargetClient = new CacheProperty("targetClient", DEFAULT_TARGETCLIENT, false);
      // The queue manager slot defaults to "" rather than null; both are base properties and are
      // left out of destProps.
      cachedRemoteQueueManager = new CacheProperty("XMSC_WMQ_QUEUE_MANAGER", "", true);
      cachedBrokerVersion = new CacheProperty("brokerVersion", DEFAULT_BROKERVERSION, false);
      cachedDurSubQ = new CacheProperty("brokerDurSubQueue", DEFAULT_DURSUBQ, false);
    }    

    #region Cache Property class

    /// <summary>
    /// Title: CacheProperty
    /// Description: This class defines the object used to cache a property before it is set into the
    /// DestinationProperties dictionary 
    /// </summary>    
    private sealed class CacheProperty
    {
      /// <summary>
      /// Constructor
      /// </summary>
      public CacheProperty(String name, Object defaultValue, bool baseProperty)
        : this(name, name, defaultValue, baseProperty)
      {
      }

      /// <summary>
      /// Constructor
      /// </summary>
      public CacheProperty(String name, String uriName, Object defaultValue, bool baseProperty)
      {
        this.name = name;
        // A null URI name falls back to the property name, so the three-argument constructor's
        // slots use one name in both places.
        this.uriName = (uriName == null) ? name : uriName;
        value = defaultValue;
        this.defaultValue = defaultValue;
        this.baseProperty = baseProperty;
        // A new slot counts as existing and holds its default, so GetCachedValue returns the
        // default until Clear is called.
        exists = true;
      }

      /// <summary>
      /// name
      /// </summary>
      public String name;

      /// <summary>
      /// uriname
      /// </summary>
      public String uriName;

      /// <summary>
      /// value
      /// </summary>
      public Object value;

      /// <summary>
      /// defaultValue
      /// </summary>
      public Object defaultValue;

      /// <summary>
      /// baseProperty
      /// </summary>
      public bool baseProperty;

      /// <summary>
      /// exists
      /// </summary>
      public bool exists;

      /// <summary>
      /// Clear
      /// </summary>
      public void Clear()
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "clear()");
        value = null;
        exists = false;
        if (tc.EntryEnabled) Tr.Exit(tc, "clear()");
      }

      /// <summary>
      /// SetValue
      /// </summary>
      public void SetValue(Object value)
      {
        if(tc.DebugEnabled) Tr.Debug(tc, "setValue(Object)", new object[] { "setter", value });
        this.value = value;
        exists = true;
      }
    }
    #endregion

    #region inner classes

    /// <summary>
    /// Title: WMQCCSIDPropertyValidator
    /// Description: This class defines CCSID property validator
    /// </summary>
    internal class WMQCCSIDPropertyValidator : WMQStandardValidators.WMQPropertyValidator
    {
      public WMQCCSIDPropertyValidator(int domain) : base(domain)
      {
        domainNames.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, (Object) "CCSID");
        domainNames.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, (Object) "CCS");
        domainNames.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, (Object) "CCSID");
      }
 
    /// <summary>
    /// Validate override
    /// </summary>
    /// <param name="value"><see cref="System.Object">Object</see></param>
    /// <param name="parent"><see cref="System.Object">Object</see></param>
    /// <returns><see cref="System.bool">bool</see></returns>
    public override bool Validate(Object value, Object parent)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "WMQCCSIDPropertyValidator.Validate(Object,Object)", new object[] { value, parent });
      
      // Any value that is not int or long is turned into its string form and then parsed. A long
      // is cast to int, so values outside the int range wrap before the sign check.
      if (!(value is int) && !(value is long))
      {
          value = Convert.ToString(value);
      }
      if (value is String)
      {
          try
          {
              value = Convert.ToInt32(value);
          }
          catch (FormatException nfe)
          {
            if (tc.DebugEnabled) Tr.Exception(tc, nfe);
                        // Bad string value
            if (tc.EntryEnabled) Tr.Exit(tc, "WMQCCSIDPropertyValidator.Validate(Object,Object)", new object[] { false, 1 });
            return false;
          }
       }
      if (value is int || value is long)
      {
         int val;
          if (value is long)
          {
              val=(int)((long)value);
          }
          else
          {
              val=(int)value;
          }

          try
          {
              // Only negative CCSIDs are rejected, and they throw rather than return false.
              if ((val < 0))
              {
                Hashtable parms = new Hashtable();
                parms["XMSC_INSERT_PROPERTY"] = "CCSID";
                parms["XMSC_INSERT_VALUE"] = Convert.ToString(val);
                XMSException exc = (XMSException) NLSHelper.CreateException("MQXMS_EXCEPTION_BAD_VALUE", parms);
                if (tc.DebugEnabled) Tr.Exception(tc, exc);
                throw exc;
              }
            if (tc.EntryEnabled) Tr.Exit(tc, "WMQCCSIDPropertyValidator.Validate(Object,Object)", new object[] { true, 2 });
            return true;
          }
         catch (Exception e)
         {
           if (tc.DebugEnabled) Tr.Exception(tc, e);
           throw e;
         }
      }
      // Unrecognised class for value of property
      if (tc.EntryEnabled) Tr.Exit(tc, "WMQCCSIDPropertyValidator.Validate(Object,Object)", new object[] { false, 3 });
      return false;
    }
       
    
    /// <summary>
    /// Validate override
    /// </summary>
    /// <param name="parent"><see cref="System.Object">Object</see></param>
    /// <returns><see cref="System.bool">bool</see></returns>
    public virtual bool CrossPropertyValidate(Object parent)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "WMQCCSIDPropertyValidator.Validate(Object,Object)", new object[] { parent });

        //if set to default (DEFAULT_CCSID=1208) then validation succeeds
      if (((XmsReadablePropertyContext)((XmsPropertyContext)parent)).GetIntProperty("CCSID") != DEFAULT_CCSID 
          && ((XmsReadablePropertyContext) ((XmsPropertyContext)parent)).GetIntProperty("XMSC_WMQ_CONNECTION_MODE") == WMQConstants.WMQ_CM_BINDINGS)
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "WMQCCSIDPropertyValidator.Validate(Object,Object)", new object[] { false, 1 });
        return false;
      }
      else
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "WMQCCSIDPropertyValidator.Validate(Object,Object)", new object[] { true, 2 });
        return true;
      }
    }

    }

    /// <summary>
    /// Title: WMQQueueManagerNamePropertyValidator
    /// Description: This class defines QueueManagerName property validator
    /// This is shown as QUEUE-MANAGER in MQ and QMGR in XMS
    /// </summary>
    internal class WMQQueueManagerNamePropertyValidator : WMQStandardValidators.WMQPropertyValidator
    {
		public WMQQueueManagerNamePropertyValidator(int domain) : base(domain)
		{
            domainNames.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, (Object) "QMANAGER");
            domainNames.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, (Object) "QMGR");
            domainNames.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, (Object) "XMSC_WMQ_QUEUE_MANAGER");
		}

        /// <summary>
        /// Validate override
        /// </summary>
        /// <param name="value"><see cref="System.Object">Object</see></param>
        /// <param name="parent"><see cref="System.Object">Object</see></param>
        /// <returns><see cref="System.bool">bool</see></returns>
        public override bool Validate(Object value, Object parent)
        {
          if (tc.EntryEnabled) Tr.Entry(tc, "WMQQueueManagerNamePropertyValidator.Validate(Object,Object)", new object[] { value, parent });
          
            String temp = Convert.ToString(value);
            // Queue manager names are limited to 48 characters; null fails the check first.
            if (temp == null || temp.Length > 48)
            {
              if (tc.EntryEnabled) Tr.Exit(tc, "WMQQueueManagerNamePropertyValidator.Validate(Object,Object)", new object[] { false, 2 });
              return false;
            }
            // The pattern has no anchors and allows zero matches, so it matches every string; in
            // practice only the length check rejects a name.
            bool charsOK =  Regex.IsMatch((String)value, @"[A-Za-z0-9/._%]*");
            
            if( charsOK )
            {
              if (tc.EntryEnabled) Tr.Exit(tc, "WMQQueueManagerNamePropertyValidator.Validate(Object,Object)", new object[] { true, 3 });
              return true;
            }
            
            // Invalid content.
            if (tc.EntryEnabled) Tr.Exit(tc, "WMQQueueManagerNamePropertyValidator.Validate(Object,Object)", new object[] { false, 1 });
            return false;
        }
    }

    /// <summary>
    /// Title: WMQDestinationNamePropertyValidator
    /// Description: This class defines the validator used to check queue/topic names
    /// </summary>
    internal class WMQDestinationNamePropertyValidator : WMQStandardValidators.WMQPropertyValidator
    {
      public WMQDestinationNamePropertyValidator(int domain) : base(domain)
      {
        domainNames.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, (Object) "DESTNAME");
        domainNames.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, (Object) "NAME");
        domainNames.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, (Object) "XMSC_DESTINATION_NAME");
      }

      /// <summary>
      /// Validate override
      /// </summary>
      /// <param name="value"><see cref="System.Object">Object</see></param>
      /// <param name="parent"><see cref="System.Object">Object</see></param>
      /// <returns><see cref="System.bool">bool</see></returns>
      public override bool Validate(Object value, Object parent)
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "WMQQueueManagerNamePropertyValidator.Validate(Object,Object)", new object[] { value, parent });
        
        if (value == null)
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "WMQQueueManagerNamePropertyValidator.Validate(Object,Object)", new object[] { false, 1 });
          return false;
        }
        value = Convert.ToString(value);

        // A temporary topic name can be null
        if (parent is XmsTopic)
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "WMQQueueManagerNamePropertyValidator.Validate(Object,Object)", new object[] { true, 2 });
          return true;
        }
        
        String temp = (String) value;
        
        // expression to check URI names first
        Regex name_expr = new Regex(@"queue://.+");
        
        // expression to check URI names first
        Regex topicname_expr = new Regex(@"topic://.+");
        
        if ((name_expr.IsMatch(temp.ToLower()))|| (topicname_expr.IsMatch(temp.ToLower())))
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "WMQQueueManagerNamePropertyValidator.Validate(Object,Object)", new object[] { true, 3 });
          return true;
        }
        
        if (!Regex.IsMatch((String)value, @"[A-Za-z0-9/._%]*"))
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "WMQQueueManagerNamePropertyValidator.Validate(Object,Object)", new object[] { false, 4 });
          return false;
        }
        if (temp == null || temp.Length > 48)
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "WMQQueueManagerNamePropertyValidator.Validate(Object,Object)", new object[] { false, 5 });
          return false;
        }
        if (tc.EntryEnabled) Tr.Exit(tc, "WMQQueueManagerNamePropertyValidator.Validate(Object,Object)", new object[] { true, 6 });
        return true;
      }
    }
    /// <summary>
    /// Title: WMQEncodingPropertyValidator
    /// Description: This class defines the validator ENCODING property
    /// </summary>
    internal class WMQEncodingPropertyValidator : WMQStandardValidators.WMQPropertyValidator
    {
      public WMQEncodingPropertyValidator(int domain) : base(domain)
      {
        domainNames.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, (Object) "ENCODING");
        domainNames.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, (Object) "ENC");
        domainNames.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, (Object) "encoding");

        Hashtable encodingSchemaValMap = new Hashtable();
        encodingSchemaValMap["NATIVE"] = DEFAULT_ENCODING;
        encodingSchemaValMap["N"] = 1;
        encodingSchemaValMap["R"] = 2;
        // Set the numerical value to use in the canonical domain as the key.
        encodingSchemaValMap["3"] = 768;
        valueToCanMappings.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, (Object) encodingSchemaValMap);
        valueToCanMappings.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, (Object) encodingSchemaValMap);
        ReverseValueMappings();
      }
 
        /// <summary>
        /// Validate override
        /// </summary>
        /// <param name="value"><see cref="System.Object">Object</see></param>
        /// <param name="parent"><see cref="System.Object">Object</see></param>
        /// <returns><see cref="System.bool">bool</see></returns>
        public override bool Validate(Object value, Object parent)
        {
          if (tc.EntryEnabled) Tr.Entry(tc, "WMQEncodingPropertyValidator.Validate(Object,Object)", new object[] { value, parent });
          
            if (!(value is int) && !(value is long))
            {
                // The value isn't an integer type, so convert to a string
                // in case users are passing in things like Integers!
                value = Convert.ToString(value);
            }
            if (value is String)
            {
                // We've got a String, so it MUST be from the admin domain (i.e. something like "NATIVE")
                // as anything else is rejected. Map this to its corresponding numerical value
                if (mapperDomain == WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN ||
                    mapperDomain == WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
                {
                    Hashtable adminEncodingMap = (Hashtable) valueToCanMappings[WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];
                    if (adminEncodingMap.ContainsKey(value))
                    {
                        value = adminEncodingMap[value];
                    	}
                    else
                    {
                        // Wrong schema - fail.
                      if (tc.EntryEnabled) Tr.Exit(tc, "WMQEncodingPropertyValidator.Validate(Object,Object)", new object[] { false, 1 });
                      return false;
                    }
                }
                else
                {
                    // try parsing the encoding, since it may be a bitfield with multiple flags set.
                    try
                    {
                        value = Convert.ToInt32(value);
                    }
                    catch (FormatException nfe)
                    {
                      if (tc.DebugEnabled) Tr.Exception(tc, nfe);
                        // Bad string value
                      if (tc.EntryEnabled) Tr.Exit(tc, "WMQEncodingPropertyValidator.Validate(Object,Object)", new object[] { false, 2 });
                      return false;
                    }
                }
            }
            if (value is int || value is long)
            {
             int val;
              if (value is long)
              {
                val=(int)((long)value);
              }
              else
              {
                val=(int)value;
              }
              int poss = 819;
              // Only bits within the mask 819 (0x333) are allowed. The default 546 (0x222) and 768
              // (0x300) pass, while 4 fails and throws, naming the value in hex.
              if ((val & (~poss)) != 0)
              {
                Hashtable parms = new Hashtable();
                parms["XMSC_INSERT_PROPERTY"] = "encoding";
                parms["XMSC_INSERT_VALUE"] = Convert.ToString(val, 16);
                XMSException exc = (XMSException) NLSHelper.CreateException("MQXMS_EXCEPTION_BAD_VALUE", parms);
                if (tc.DebugEnabled) Tr.Exception(tc, exc);
                throw exc;
              }
              if (tc.EntryEnabled) Tr.Exit(tc, "WMQEncodingPropertyValidator.Validate(Object,Object)", new object[] { true, 3 });
              return true;
            }
            // Unrecognised class for value of property
            if (tc.EntryEnabled) Tr.Exit(tc, "WMQEncodingPropertyValidator.Validate(Object,Object)", new object[] { false, 4 });
            return false;
        }

    }

    /// <summary>
    /// Title: WMQFailIfQuiescePropertyValidator
    /// Description: This class defines the validator IBM_FailIfQuiesce property
    /// </summary>
    internal class WMQFailIfQuiescePropertyValidator : WMQStandardValidators.WMQPropertyValidator
    {
      public WMQFailIfQuiescePropertyValidator(int domain) : base(domain)
      {
        domainNames.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, (Object) "FAILIFQUIESCE");
        domainNames.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, (Object) "FIQ");
        domainNames.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, (Object) "failIfQuiesce");

        Hashtable jmsFailIfQuiesceValMap = new Hashtable();
        jmsFailIfQuiesceValMap["YES"] = WMQConstants.WMQ_FIQ_YES;
        jmsFailIfQuiesceValMap["NO"] = WMQConstants.WMQ_FIQ_NO;
        valueToCanMappings.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, (Object) jmsFailIfQuiesceValMap);
        valueToCanMappings.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, (Object) jmsFailIfQuiesceValMap);
        ReverseValueMappings();
      }
 
        /// <summary>
        /// Validate override
        /// </summary>
        /// <param name="value"><see cref="System.Object">Object</see></param>
        /// <param name="parent"><see cref="System.Object">Object</see></param>
        /// <returns><see cref="System.bool">bool</see></returns>
        public override bool Validate(Object value, Object parent)
        {
          if (tc.EntryEnabled) Tr.Entry(tc, "WMQFailIfQuiescePropertyValidator.Validate(Object,Object)", new object[] { value, parent });
          
            if (!(value is int) && !(value is long))
            {
                // The value isn't an integer type, so convert to a string
                // in case users are passing in things like Integers!
                value = Convert.ToString(value);
            }
            if (value is String)
            {
                // We've got a String, so it MUST be from the admin domain (i.e. something like "YES")
                // as anything else is rejected. Map this to its corresponding numerical value
                if (mapperDomain == WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN ||
                    mapperDomain == WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
                {
                    Hashtable adminFailIfQuiesceMap = (Hashtable) valueToCanMappings[WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];
                    if (adminFailIfQuiesceMap.ContainsKey(value))
                    {
                        value = adminFailIfQuiesceMap[value];
                    }
                    else
                    {
                        // Wrong schema - fail.
                      if (tc.EntryEnabled) Tr.Exit(tc, "WMQFailIfQuiescePropertyValidator.Validate(Object,Object)", new object[] { false, 1 });
                      return false;
                    }
                }
                else
                {
                    // try parsing the FailIfQuiesce, since it should be an integer
                    try
                    {
                        value = Convert.ToInt32(value);
                    }
                    catch (FormatException nfe)
                    {
                      if (tc.DebugEnabled) Tr.Exception(tc, nfe);
                        // Bad string value
                      if (tc.EntryEnabled) Tr.Exit(tc, "WMQFailIfQuiescePropertyValidator.Validate(Object,Object)", new object[] { false, 2 });
                      return false;
                    }
                }
            }
            if (value is int || value is long)
            {
             int val;
              if (value is long)
              {
                val=(int)((long)value);
              }
              else
              {
                val=(int)value;
              }
              // Only 0 and 1 are allowed. Other numbers throw, while strings that are unknown or
              // cannot be parsed return false.
              switch (val)
              {
                case WMQConstants.WMQ_FIQ_NO:
                case WMQConstants.WMQ_FIQ_YES:
                  if (tc.EntryEnabled) Tr.Exit(tc, "WMQFailIfQuiescePropertyValidator.Validate(Object,Object)", new object[] { true, 3 });
                  return true;
                
                default:
                {
                  Hashtable parms = new Hashtable();
                  parms["XMSC_INSERT_PROPERTY"] = "failIfQuiesce";
                  parms["XMSC_INSERT_VALUE"] = Convert.ToString(val);
                  XMSException exc = (XMSException) NLSHelper.CreateException("MQXMS_EXCEPTION_BAD_VALUE", parms);
                  if (tc.EntryEnabled) Tr.Exception(tc, exc);
                  throw exc;
                }
              }
            }
            // Unrecognised class for value of property
            if (tc.EntryEnabled) Tr.Exit(tc, "WMQFailIfQuiescePropertyValidator.Validate(Object,Object)", new object[] { false, 4 });
            return false;
        }
    }
    /// <summary>
    /// Title: WMQDeliveryModePropertyValidator
    /// Description: This class defines the validator DELIVERY_MODE property
    /// </summary>
    internal class WMQDeliveryModePropertyValidator : WMQStandardValidators.WMQPropertyValidator
    {
      public WMQDeliveryModePropertyValidator(int domain) : base(domain)
      {
        domainNames.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, (Object) "PERSISTENCE");
        domainNames.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, (Object) "PER");
        domainNames.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_URI, (Object) "persistence");
        domainNames.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, (Object) "deliveryMode");

        Hashtable jmsDeliveryModeValMap = new Hashtable();
        jmsDeliveryModeValMap["APP"] = WMQConstants.WMQ_PER_APP;
        jmsDeliveryModeValMap["QDEF"] = WMQConstants.WMQ_PER_QDEF;
        jmsDeliveryModeValMap["PERS"] = WMQConstants.WMQ_PER_PER;
        jmsDeliveryModeValMap["NON"] = WMQConstants.WMQ_PER_NON;
        jmsDeliveryModeValMap["HIGH"] = WMQConstants.WMQ_PER_NPHIGH;
        valueToCanMappings.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, (Object) jmsDeliveryModeValMap);
        valueToCanMappings.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, (Object) jmsDeliveryModeValMap);
        ReverseValueMappings();
      }

        /// <summary>
        /// Validate override
        /// </summary>
        /// <param name="value"><see cref="System.Object">Object</see></param>
        /// <param name="parent"><see cref="System.Object">Object</see></param>
        /// <returns><see cref="System.bool">bool</see></returns>
        public override bool Validate(Object value, Object parent)
        {
          if (tc.EntryEnabled) Tr.Entry(tc, "WMQDeliveryModePropertyValidator.Validate(Object,Object)", new object[] { value, parent });
          
            if (!(value is int) && !(value is long))
            {
                // The value isn't an integer type, so convert to a string
                // in case users are passing in things like Integers!
                value = Convert.ToString(value);
            }
            if (value is String)
            {
                // We've got a String, so it MUST be from the admin domain (i.e. something like "APP")
                // as anything else is rejected. Map this to its corresponding numerical value
                if (mapperDomain == WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN ||
                    mapperDomain == WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
                {
                    Hashtable adminDeliveryModeMap = (Hashtable) valueToCanMappings[WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];
                    if (adminDeliveryModeMap.ContainsKey(value))
                    {
                    	value = (int) adminDeliveryModeMap[value];
                    }
                    else
                    {
                        // Wrong schema - fail.
                      if (tc.EntryEnabled) Tr.Exit(tc, "WMQDeliveryModePropertyValidator.Validate(Object,Object)", new object[] { false, 1 });
                      return false;
                    }
                }
                else
                {
                    // try parsing the DeliveryMode, since it should be an integer
                    try
                    {
                        value = Convert.ToInt32(value);
                    }
                    catch (FormatException nfe)
                    {
                      if (tc.DebugEnabled) Tr.Exception(tc, nfe);
                        // Bad string value - return failure data
                      if (tc.EntryEnabled) Tr.Exit(tc, "WMQDeliveryModePropertyValidator.Validate(Object,Object)", new object[] { false, 2 });
                      return false;
                    }
                }
            }
            if (value is int || value is long)
            {
             int val;
              if (value is long)
              {
                val=(int)((long)value);
              }
              else
              {
                val=(int)value;
              }
              // The allowed values are -2, -1, 1, 2 and 3, the same numbers the admin name map
              // yields; 0 throws.
              switch (val)
              {
                 
                case WMQConstants.WMQ_PER_APP:
                case WMQConstants.WMQ_PER_QDEF:
                case WMQConstants.WMQ_PER_NON:
                case WMQConstants.WMQ_PER_PER:
                case WMQConstants.WMQ_PER_NPHIGH:
                  // Allowed values.
                  if (tc.EntryEnabled) Tr.Exit(tc, "WMQDeliveryModePropertyValidator.Validate(Object,Object)", new object[] { true, 3 });
                  return true;
                
                default:
                {
                  Hashtable parms = new Hashtable();
                  parms["XMSC_INSERT_PROPERTY"] = "persistence";
                  parms["XMSC_INSERT_VALUE"] = Convert.ToString(val);
                  XMSException exc = (XMSException) NLSHelper.CreateException("MQXMS_EXCEPTION_BAD_VALUE", parms);
                  if (tc.DebugEnabled) Tr.Exception(tc, exc);
                  throw exc;
                }
              }
            }
            // Unrecognised class for value of property
            if (tc.EntryEnabled) Tr.Exit(tc, "WMQDeliveryModePropertyValidator.Validate(Object,Object)", new object[] { false, 4 });
            return false;
        }
    }
    /// <summary>
    /// Title: WMQPriorityPropertyValidator
    /// Description: This class defines the validator PRIORITY property
    /// </summary>
    internal class WMQPriorityPropertyValidator : WMQStandardValidators.WMQPropertyValidator
    {
      public WMQPriorityPropertyValidator(int domain) : base(domain)
      {
        domainNames.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, (Object) "PRIORITY");
        domainNames.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, (Object) "PRI");
        domainNames.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, (Object) "priority");

        Hashtable jmsPriorityValMap = new Hashtable();
        jmsPriorityValMap["APP"] = WMQConstants.WMQ_PRI_APP;
        jmsPriorityValMap["QDEF"] = WMQConstants.WMQ_PRI_QDEF;
        valueToCanMappings.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, (Object) jmsPriorityValMap);
        valueToCanMappings.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, (Object) jmsPriorityValMap);
        ReverseValueMappings();
      }

        /// <summary>
        /// Validate override
        /// </summary>
        /// <param name="value"><see cref="System.Object">Object</see></param>
        /// <param name="parent"><see cref="System.Object">Object</see></param>
        /// <returns><see cref="System.bool">bool</see></returns>
        public override bool Validate(Object value, Object parent)
        {
          if (tc.EntryEnabled) Tr.Entry(tc, "WMQPriorityPropertyValidator.Validate(Object,Object)", new object[] { value, parent });
          
            if (!(value is int) && !(value is long))
            {
                // The value isn't an integer type, so convert to a string
                // in case users are passing in things like Integers!
                value = Convert.ToString(value);
            }
            if (value is String)
            {
                // We've got a String, so it MUST be from the admin domain (i.e. something like "APP")
                // as anything else is rejected. Map this to its corresponding numerical value
                if (mapperDomain == WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN ||
                    mapperDomain == WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
                {
                    Hashtable adminPriorityMap = (Hashtable) valueToCanMappings[WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];
                    if (adminPriorityMap.ContainsKey(value))
                    {
                    	value = (int) adminPriorityMap[value];
                    }
                    else
                    {
                        // Wrong schema - fail.
                      if (tc.EntryEnabled) Tr.Exit(tc, "WMQPriorityPropertyValidator.Validate(Object,Object)", new object[] { false, 1 });
                      return false;
                    }
                }
                else
                {
                    // try parsing the Priority, since it should be an integer
                    try
                    {
                        value = Convert.ToInt32(value);
                    }
                    catch (FormatException nfe)
                    {
                      if (tc.DebugEnabled) Tr.Exception(tc, nfe);
                        // Bad string value
                      if (tc.EntryEnabled) Tr.Exit(tc, "com.ibm.msg.client.wmq.common.internal.WMQPriorityPropertyValidator", new object[] { "validate(Object,Object)", false, 2 });
                      return false;
                    }
                }
            }
            if (value is int || value is long)
            {
             int val;
              if (value is long)
              {
                val=(int)((long)value);
              }
              else
              {
                val=(int)value;
              }
              // -2 and -1 are the special priorities, and 0 to 9 is the numeric range; 10 throws.
              if (val == WMQConstants.WMQ_PRI_APP ||
                  val == WMQConstants.WMQ_PRI_QDEF ||
                  (val >= 0 && val <= 9))
              {
                // Within the allowed range.
                if (tc.EntryEnabled) Tr.Exit(tc, "WMQPriorityPropertyValidator.Validate(Object,Object)", new object[] { true, 3 });
                return true;
              }
              else
              {
                Hashtable parms = new Hashtable();
                parms["XMSC_INSERT_PROPERTY"] = "priority";
                parms["XMSC_INSERT_VALUE"] = Convert.ToString(val);
                XMSException exc = (XMSException) NLSHelper.CreateException("MQXMS_EXCEPTION_BAD_VALUE", parms);
                if (tc.DebugEnabled) Tr.Exception(tc, exc);
                throw exc;
              }
            }
            // Unrecognised class for value of property
            if (tc.EntryEnabled) Tr.Exit(tc, "WMQPriorityPropertyValidator.Validate(Object,Object)", new object[] { false, 4 });
            return false;
        }
    }
    /// <summary>
    /// Title: WMQTargetClientPropertyValidator
    /// Description: This class defines the validator TARGET_CLIENT property
    /// </summary>
    internal class WMQTargetClientPropertyValidator : WMQStandardValidators.WMQPropertyValidator
    {
      public WMQTargetClientPropertyValidator(int domain) : base(domain)
      {
        domainNames.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, (Object) "TARGCLIENT");
        domainNames.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, (Object) "TC");
        domainNames.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, (Object) "targetClient");

        Hashtable jmsTargetClientValMap = new Hashtable();
        jmsTargetClientValMap["JMS"] = 0;
        jmsTargetClientValMap["MQ"] = 1;
        valueToCanMappings.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, (Object) jmsTargetClientValMap);
        valueToCanMappings.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, (Object) jmsTargetClientValMap);
        ReverseValueMappings();
      }

        /// <summary>
        /// Validate override
        /// </summary>
        /// <param name="value"><see cref="System.Object">Object</see></param>
        /// <param name="parent"><see cref="System.Object">Object</see></param>
        /// <returns><see cref="System.bool">bool</see></returns>
        public override bool Validate(Object value, Object parent)
        {
          if (tc.EntryEnabled) Tr.Entry(tc, "WMQTargetClientPropertyValidator.Validate(Object,Object)", new object[] { value, parent });
          
            if (!(value is int) && !(value is long))
            {
                // The value isn't an integer type, so convert to a string
                // in case users are passing in things like Integers!
                value = Convert.ToString(value);
            }
            if (value is String)
            {
                // We've got a String, so it MUST be from the admin domain (i.e. something like "JMS")
                // as anything else is rejected. Map this to its corresponding numerical value
                if (mapperDomain == WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN ||
                    mapperDomain == WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
                {
                    Hashtable adminTargetClientMap = (Hashtable) valueToCanMappings[WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];
                    if (adminTargetClientMap.ContainsKey(value))
                    {                         
                    	value = (int) adminTargetClientMap[value];
                    }
                    else
                    {
                        // Wrong schema - fail.
                      if (tc.EntryEnabled) Tr.Exit(tc, "WMQTargetClientPropertyValidator.Validate(Object,Object)", new object[] { false, 1 });
                      return false;
                    }
                }
                else
                {
                    // try parsing the targetClient, since it should be an integer
                    try
                    {
                        value = Convert.ToInt32(value);
                    }
                    catch (FormatException nfe)
                    {
                      if (tc.DebugEnabled) Tr.Exception(tc, nfe);
                        // Bad string value
                      if (tc.EntryEnabled) Tr.Exit(tc, "WMQTargetClientPropertyValidator.Validate(Object,Object)", new object[] { false, 2 });
                      return false;
                    }
                }
            }
            if (value is int || value is long)
            {
             int val;
              if (value is long)
              {
                val=(int)((long)value);
              }
              else
              {
                val=(int)value;
              }
              switch (val)
              {
                case 0:
                case 1:
                  if (tc.EntryEnabled) Tr.Exit(tc, "WMQTargetClientPropertyValidator.Validate(Object,Object)", new object[] { true, 3 });
                  return true;
                
                default:
                {
                  Hashtable parms = new Hashtable();
                  parms["XMSC_INSERT_PROPERTY"] = "targetClient";
                  parms["XMSC_INSERT_VALUE"] = Convert.ToString(val);
                  XMSException exc = (XMSException) NLSHelper.CreateException("MQXMS_EXCEPTION_BAD_VALUE", parms);
                  if (tc.DebugEnabled) Tr.Exception(tc, exc);
                  throw exc;
                }
              }
            }
            // Unrecognised class for value of property
            if (tc.EntryEnabled) Tr.Exit(tc, "WMQTargetClientPropertyValidator.Validate(Object,Object)", new object[] { false, 4 });
            return false;
        }
    }
    /// <summary>
    /// Title: WMQTimeToLivePropertyValidator
    /// Description: This class defines the validator TIME_TO_LIVE property
    /// </summary>
    internal class WMQTimeToLivePropertyValidator : WMQStandardValidators.WMQPropertyValidator
    {
      public WMQTimeToLivePropertyValidator(int domain) : base(domain)
      {
        domainNames.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, (Object) "EXPIRY");
        domainNames.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, (Object) "EXP");
        domainNames.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_URI, (Object) "expiry");
        domainNames.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, (Object) "timeToLive");

        Hashtable jmsExpiryValMap = new Hashtable();
        jmsExpiryValMap["APP"] = WMQConstants.WMQ_EXP_APP;
        jmsExpiryValMap["UNLIM"] = WMQConstants.WMQ_EXP_UNLIMITED;
        valueToCanMappings.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, (Object) jmsExpiryValMap);
        valueToCanMappings.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, (Object) jmsExpiryValMap);
        ReverseValueMappings();
      }

        /// <summary>
        /// Validate override
        /// </summary>
        /// <param name="value"><see cref="System.Object">Object</see></param>
        /// <param name="parent"><see cref="System.Object">Object</see></param>
        /// <returns><see cref="System.bool">bool</see></returns>
        public override bool Validate(Object value, Object parent)
        {
          if (tc.EntryEnabled) Tr.Entry(tc, "WMQTimeToLivePropertyValidator.Validate(Object,Object)", new object[] { value, parent });
          
            if (!(value is int) && !(value is long))
            {
                // The value isn't an integer type, so convert to a string
                // in case users are passing in things like Integers!
                value = Convert.ToString(value);
            }
            if (value is String)
            {
                // We've got a String, so it MUST be from the admin domain (i.e. something like "APP")
                // as anything else is rejected. Map this to its corresponding numerical value
                if (mapperDomain == WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN ||
                    mapperDomain == WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN)
                {
                    Hashtable adminTimeToLiveMap = (Hashtable) valueToCanMappings[WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN];
                    if (adminTimeToLiveMap.ContainsKey(value))
                    {
                        value = (int) adminTimeToLiveMap[value];
                    }
                    else
                    {
                        // Wrong schema - fail.
                      if (tc.EntryEnabled) Tr.Exit(tc, "WMQTimeToLivePropertyValidator.Validate(Object,Object)", new object[] { false, 1 });
                      return false;
                    }
                }
                else
                {
                    // try parsing the TimeToLive, since it should be an integer
                    try
                    {
                        // This parse returns a long, unlike the other validators, so time-to-live
                        // keeps its full 64-bit range.
                        value = Convert.ToInt64(value);
                    }
                    catch (FormatException nfe)
                    {
                      if (tc.DebugEnabled) Tr.Exception(tc, nfe);
                        // Bad string value
                      if (tc.EntryEnabled) Tr.Exit(tc, "WMQTimeToLivePropertyValidator.Validate(Object,Object)", new object[] { false, 2 });
                      return false;
                    }
                }
            }
            if (value is int || value is long)
            {
             long val;
              if (value is long)
              {
                val=(long)value;
              }
              else
              {
                val=(int)value;
              }
              // The only negative value allowed is -2, the default; 0 is accepted, and -1 throws.
              if (val < 0 && val != WMQConstants.WMQ_EXP_APP)
              {            
                Hashtable parms = new Hashtable();
                parms["XMSC_INSERT_PROPERTY"] = "timeToLive";
                parms["XMSC_INSERT_VALUE"] = Convert.ToString(val);
                XMSException exc = (XMSException) NLSHelper.CreateException("MQXMS_EXCEPTION_BAD_VALUE", parms);
                if (tc.DebugEnabled) Tr.Exception(tc, exc);
                throw exc;
              }
              if (tc.EntryEnabled) Tr.Exit(tc, "WMQTimeToLivePropertyValidator.Validate(Object,Object)", new object[] { true, 3 });
              return true;
            }
            // Unrecognised class for value of property
            if (tc.EntryEnabled) Tr.Exit(tc, "WMQTimeToLivePropertyValidator.Validate(Object,Object)", new object[] { false, 4 });
            return false;
        }
    }
    #endregion inner classes

    #region Static methods and data

    /// <summary>
    /// static constructor - Initialise the static part of this class
    /// </summary>
    static WmqDestination()
    {
      tc = Tr.Register(typeof(WmqDestination), "WMQClient", "IBM.XMS.NLS.CWSMQMessages");

      propertyValidators = Hashtable.Synchronized(new System.Collections.Hashtable());

      // The validator table keys are the canonical, admin, short admin and, for persistence and
      // expiry, the URI names. Each maps to its own validator built for that domain, which decides
      // how string values are read.
      if(tc.DebugEnabled) Tr.Entry(tc, "WmqDestination_ctor(static)");

      // watch out for repeated values - there are alias versions of various
      // property that refer to the same variant for the extended form.
      propertyValidators["XMSC_DESTINATION_NAME"] = (Object) new WMQDestinationNamePropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
      propertyValidators["DESTNAME"] = (Object) new WMQDestinationNamePropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
      propertyValidators["NAME"] = (Object) new WMQDestinationNamePropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);
      propertyValidators["XMSC_WMQ_QUEUE_MANAGER"] = (Object) new WMQQueueManagerNamePropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
      propertyValidators["QMANAGER"] = (Object) new WMQQueueManagerNamePropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
      propertyValidators["QMGR"] = (Object) new WMQQueueManagerNamePropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);      

    //Destination Factory Defaults
      propertyValidators["deliveryMode"] = (Object)new WMQDeliveryModePropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
      propertyValidators["PERSISTENCE"] = (Object)new WMQDeliveryModePropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
      propertyValidators["PER"] = (Object)new WMQDeliveryModePropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);      
      propertyValidators["persistence"] = (Object)new WMQDeliveryModePropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_URI);

      propertyValidators["timeToLive"] = (Object) new WMQTimeToLivePropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
      propertyValidators["EXPIRY"] = (Object) new WMQTimeToLivePropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
      propertyValidators["EXP"] = (Object) new WMQTimeToLivePropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);      
      // uri needs to be added because of ambiguity in mapping to uri
      propertyValidators["expiry"] = (Object) new WMQTimeToLivePropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_URI);
      
      propertyValidators["priority"] = (Object) new WMQPriorityPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
      propertyValidators["PRIORITY"] = (Object) new WMQPriorityPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
      propertyValidators["PRI"] = (Object) new WMQPriorityPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);      
      
      propertyValidators["targetClient"] = (Object) new WMQTargetClientPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
      propertyValidators["TARGCLIENT"] = (Object) new WMQTargetClientPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
      propertyValidators["TC"] = (Object) new WMQTargetClientPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);      
      
      // CCSID is registered under XMSC_WMQ_QMGR_CCSID as its canonical key, but GetCanonicalKey
      // returns "CCSID" for all three aliases.
      propertyValidators["XMSC_WMQ_QMGR_CCSID"] = (Object) new WMQCCSIDPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
      propertyValidators["CCSID"] = (Object) new WMQCCSIDPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
      propertyValidators["CCS"] = (Object) new WMQCCSIDPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);      
      
      propertyValidators["encoding"] = (Object) new WMQEncodingPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
      propertyValidators["ENCODING"] = (Object) new WMQEncodingPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
      propertyValidators["ENC"] = (Object) new WMQEncodingPropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);      
      
      propertyValidators["failIfQuiesce"] =(Object) new WMQFailIfQuiescePropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL);
      propertyValidators["FAILIFQUIESCE"] =(Object) new WMQFailIfQuiescePropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN);
      propertyValidators["FIQ"] =(Object) new WMQFailIfQuiescePropertyValidator(WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN);      

      if(tc.EntryEnabled) Tr.Exit(tc, "WmqDestination_ctor(static)");
    }

    #endregion

    #region BROKER DURABLE SUB Q CLASS
    /// <summary>
    /// Title: WMQBrokerDurSubQPropertyValidator
    /// Description: This class defines the validator for broker durable subq property
    /// </summary>
    internal class WMQBrokerDurSubQPropertyValidator : WMQStandardValidators.WMQQueueNamePropertyValidator
    {
      /// <summary>
      /// WMQBrokerDurSubQPropertyValidator constructor
      /// </summary>
      /// <param name="domain"></param>
      public WMQBrokerDurSubQPropertyValidator(int domain) : base(domain)
      {
        domainNames.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_ADMIN, (Object) "BROKERDURSUBQ");
        domainNames.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_SHORTADMIN, (Object) "BDSUB");
        domainNames.Add((Object) WMQPropertyValidatorDataType.MQXMS_PROPERTY_DOMAIN_CANONICAL, (Object) "XMSC_WMQ_BROKER_DUR_SUBQ");
      }
      /// <summary>
      /// Validate method
      /// </summary>
      /// <param name="value"></param>
      /// <param name="parent"></param>
      /// <returns></returns>
      public virtual bool Validate(Object value, Object parent)
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "WMQBrokerDurSubQPropertyValidator.Validate(Object,Object)", new object[] { value, parent });
        
        if (value == null)
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "WMQBrokerDurSubQPropertyValidator.Validate(Object,Object)", new object[] { false, 1 });
          return false;
        }
        value = Convert.ToString(value);

        // This pattern is unanchored and accepts any string, so the real limits are the length of
        // at most 48 characters and a "SYSTEM.JMS." or "SYSTEM.BROKER" prefix.
        if (!Regex.IsMatch((String)value, @"[A-Za-z0-9/._%*]*"))
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "WMQBrokerDurSubQPropertyValidator.Validate(Object,Object)", new object[] { false, 2 });
          return false;
        }
        String temp = (String) value;
        if (temp.Length <= 48)
        {
          if(temp.StartsWith("SYSTEM.JMS.") || temp.StartsWith("SYSTEM.BROKER"))
          {
            if (tc.EntryEnabled) Tr.Exit(tc, "WMQBrokerDurSubQPropertyValidator.Validate(Object,Object)", new object[] { true, 3 });
            return true;
          }
        }

        if (tc.EntryEnabled) Tr.Exit(tc, "WMQBrokerDurSubQPropertyValidator.Validate(Object,Object)", new object[] { false, 4 });
        return false;
      }
    }    
    #endregion

  	} // class WmqDestination
} // namespace
