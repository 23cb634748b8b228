using System;
using IBM.XMS.Util;

namespace IBM.XMS.Core
{
  /// <summary>
  /// Properties which need to be specified when creating a connection
  /// </summary>
  public class SICoreConnectionProperties
  {
    /// <summary>
    /// Plain holder with no validation; every field keeps its type default until set, so Port is 0
    /// and strings are null.
    /// </summary>
    private string busName_;
    private string meName_;  
    private string subnet_;
    private string hostName_;
    /// <summary>
    /// No range check; a value outside 0-65535 is stored as given.
    /// </summary>
    private int port_;
    // This field has to be an enum type to reflect that it can be valued as 
    // CATTransport.TCP or CATTransport.TCP_SECURE.
    private System.Enum transport_;
    private SubscriptionProtocol subscriptionProtocol_; 
    private string multicastInterface_;
    private BootstrapParameters bootstrapParams_;
    /// <summary>
    /// Contains properties used to initialise the Comms Connection component
    /// </summary>
    private System.Collections.Hashtable xmsCommsProps_;
    private string localAddress_;
    /// <summary>
    /// Zero unless set.
    /// </summary>
    private int clientPingInterval_;
    /// <summary>
    /// Size of the MapMessage created by this XMS instance for NON_PERSISTENT messages.
    /// </summary>
    private int nonPersistentMap_;
    /// <summary>
    /// Size of the MapMessage created by this XMS instance for PERSISTENT messages
    /// </summary>
    private int persistentMap_;
 
    /// <summary>
    /// The limit on the size of a MapMessage created by this connection
    /// if the message will be NON_PERSISTENT.
    /// </summary>
    public int NonPersistentMap 
    {
      get { return nonPersistentMap_;}
      set { nonPersistentMap_ = value;}
    }

    /// <summary>
    /// The limit on the size of a MapMessage created by this connection
    /// if the message will be PERSISTENT.
    /// </summary>
    public int PersistentMap 
    {
      get { return persistentMap_;}
      set { persistentMap_ = value;}
    }

    public string BusName
    {
      get { return busName_;}
      set { busName_ = value;}
    }

    public string MEName
    {
      get { return meName_;}
      set { meName_= value; }
    }

    public string Subnet
    {
      get { return subnet_;}
      set { subnet_ = value;}
    }

    public string HostName
    {
      get { return hostName_;}
      set { hostName_ = value;}
    }

    public int Port
    {
      get { return port_; }
      set { port_ = value; }
    }

    public System.Enum Transport
    {
      get { return transport_; }
      set { transport_ = value; }
    }

    public SubscriptionProtocol SubscriptionProtocol
    {
      get { return subscriptionProtocol_; }
      set { subscriptionProtocol_ = value; }
    }

    public string MulticastInterface
    {
      get { return multicastInterface_; }
      set { multicastInterface_ = value; }
    }

    public BootstrapParameters BootstrapParameters
    {
      get { return bootstrapParams_; }
      set { bootstrapParams_ = value; }
    }

    /// <summary>
    /// hash of properties to xcomms communications which
    /// allow us to specify which type of communication will be used.
    /// </summary>
    public System.Collections.Hashtable XmsCommsProperties
    {
      get { return xmsCommsProps_; }
      set { xmsCommsProps_ = value; }
    }

    /// <summary>
    /// The optional local address to be used for outbound connections from the client.
    /// If this is not set up then the client will select a local port for its outbound connections.
    /// If it is set up then the port given as part of the localAddress will be used to create 
    /// a new connection to the server.
    /// 
    /// Note: If this is set up then it will be used to make each and every TCP connection
    /// to the server. This may cause problems at the small number of shops that are configured
    /// to use IP_Filtering to prevent multiple connections to the server on the same local address.
    /// </summary>
    public string LocalAddress
    {
      get { return localAddress_; }
      set { localAddress_ = value; }
    }

    /// <summary>
    /// The Client Ping Interval, allows for the use of a keep-alive in 
    /// the schelduler rather than an actual TCP keep-alive. This is useful 
    /// when connecting to a .NetCore Server (i.e. an emulated Server) due 
    /// to the fact that an underlying TCP KeepAlive is not a viable option
    /// being that we do not have an underlying socket
    /// </summary>
    public int ClientPingInterval
    {
      get { return clientPingInterval_; }
      set { clientPingInterval_ = value; }
    }

  }
}
