namespace IBM.XMS.Client.WMQ
{
  /// Defines message catalog key names
  /// for message IDs having the form XMSFMQ####
  public class XMSFMQ_Messages
  {
    /// <summary>
    /// the namespace used when creating an XMSFMQ exception at runtime
    /// </summary>
    public const string NAMESPACE = "XMSFMQ";

    /// <summary>
    /// The transaction is marked inactive and user attempted to commit, otherwise throws the MQXMS_EXCEPTION_BAD_VALUE exception, probably caused by a coding error
    /// </summary>
    public const string BAD_XA_CONNECTION_MODE = "XMSFMQ0001";

    /// <summary>
    /// The caller has asked to use a given XA mode that is not compatible with the WebSphere MQ queue manager being connected to
    /// </summary>
    public const string WRONG_QUEUEMANAGER_VERSION = "XMSFMQ0003";

    /// <summary>
    /// The numeric argument defining the shared conversations setting was not in the range 0-1000
    /// </summary>
    public const string INVALID_SHARING_CONVERSATIONS_SETTING = "XMSFMQ0004";

    /// <summary>
    /// You have configured the WebSphere MQ WCF Binding with a connection mode that is only supported when running the Binding in WebSphere Process Server
    /// </summary>
    public const string CLIENT_CONNECTION_MODE_NOT_SUPPORTED = "XMSFMQ0005";
    /// <summary>
    /// The system property value has an invalid value.
    /// </summary>
    public const string INVALID_SYSTEM_PROPERTY_VALUE = "XMSFMQ0010";
    /// <summary>
    /// Caused by WmqException when detecting some invalid property; use this as InsertData, then name,value provided
    /// </summary>
    public const string MQXMS_EXCEPTION_BAD_VALUE = "XMSFMQ1006";
    /// <summary>
    /// Unsupported type 'X'
    /// </summary>
    public const string MQXMS_E_UNSUPPORTED_TYPE = "XMSFMQ1056";
    /// <summary>
    /// multicast port is a reserved word. Please provide valid multicast port value
    /// </summary>
    public const string MQXMS_E_MULTICAST_PORT_INVALID = "XMSF1105";
    /// <summary>
    /// Cannot reset the clientid of an open connection
    /// </summary>
    public const string MQXMS_CLIENTID_NO_RESET = "XMSFMQ3032";
    /// <summary>
    /// The message selector may not be used with the JMSBytesMessageProvider property equal to X
    /// </summary>
    public const string MQXMS_MSEL_AND_BVER_INCOMPATIBLE = "XMSFMQ3036";
    /// <summary>
    /// The JMSBytesMessageProvider property may not be used with the JMSProviderVersion property set to X
    /// </summary>
    public const string MQXMS_PVER_AND_BVER_CONCURRENTLY_SET = "XMSFMQ3037";
    /// <summary>
    /// IBM MQ classes for XMS cannot complete a connection because 'X' is a null or blank queue manager name, and no default queue manager exists. This may be because IBM MQ is not installed, or has no queue managers configured as the default queue manager.
    /// </summary>
    public const string MQXMS_DIR_XMS_TCFLERR = "XMSFMQ6115";
    /// <summary>
    /// The queue manager might not support XA transactions because the server-connection channel must have its MAXMSGL attribute set to an initial value of at least 32768
    /// </summary>
    public const string MQXMS_DIR_MIN_NOXASUP = "XMSFMQ6311";
    /// <summary>
    /// NMQI general error
    /// </summary>
    public const string MQXMS_NMQI_ERROR = "XMSFMQ6312";
    /// <summary>
    /// XMSFMQ1007 LOG MSG Real time logging is [bold] enabled [/bold]
    /// </summary>
    public const string MQXMS_REAL_TIME_LOG_MSG = "XMSFMQ1007";
  }
}
