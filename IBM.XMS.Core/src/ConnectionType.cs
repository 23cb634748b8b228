namespace IBM.XMS.Core
{
  /// <summary>
  /// Defined constants describing the connection type
  /// </summary>
  public enum ConnectionType : byte
  {  
    /// <summary>
    /// A connection type has not been set/has been set to an 
    /// unsupported value. In this case the connection should 
    /// behave like a JMS API compliant connection such that 
    /// the following behaviours hold:
    /// 
    /// (i) Browsing is disallowed
    /// (ii) The SORT_ONLY policy is used if it has not been set by an application.
    /// 
    /// </summary>
    Unspecified = 0 ,

    /// <summary>
    /// The connection type is set to WPM
    /// </summary>
    WPM = 1,
    
    /// <summary>
    /// The connection type is set to WMQI
    /// This means that this connection will:
    /// (i) Allow browse sessions to be created in both the publish-subscribe and point-to-point domains
    /// (ii) Incur a runtime warning if the SORT_ONLY ordering policy is used 
    /// </summary>
    WMQI = 2,

    /// <summary>
    /// The connection type is set to WMQ.
    /// A JMS API compliant connection such that browsing is disallowed in both the publish-subscribe and point-to-point domains
    /// </summary>
    WMQ = 3,

    // The same values under the names the callers use.
    Unknown = Unspecified,
    SIB = WPM, sib = WPM, Sib = WPM, Wpm = WPM, CT_WPM = WPM, CONNECTION_TYPE_SI = WPM,
    wmqi = WMQI, CT_WMQI = WMQI, Rtt = WMQI, RTT = WMQI, RealTimeTransport = WMQI,
    WmqiRtt = WMQI, TransportType_Direct = WMQI,
    Mq = WMQ, WmqRrc = WMQ,

    /// <summary>
    /// A local (bindings) connection, which no connection of this client is.
    /// </summary>
    TransportType_Bindings = 4,
  } // end public enum ConnectionType
}
