/*
 * Maps named constants to message keys, each a string of the kind XMSErrUtils.NewException takes
 * as messageName to find text in a message resource bundle. The keys sit under three comment
 * headings, but the number inside a key does not follow its heading: the Internal group holds both
 * 1xxx and 2xxx keys, and the Messages group ends with a 2xxx key. As const fields, the values are
 * copied into each caller when it compiles, so changing a value takes effect only after callers
 * are rebuilt.
 */
namespace IBM.XMS.Client.WMQ
{
  /// <summary>
  /// Class containing all the MQ XMS message IDs
  /// </summary>
  class XMSWMQ_Messages
  {
    // Namespace
    public const  string NAMESPACE = "XMSWMQ";

    // Messages
    public const  string MQSTAT_INFO = "XMSWMQ0002";
    /// <summary>
    /// The numbers here are in order but skip values, so a key's position does not show the next
    /// free number; check every value below before adding one.
    /// </summary>
    public const  string WRONG_QUEUEMANAGER_VERSION= "XMSWMQ0003";
    public const  string MQXMS_EXCEPTION_MESSAGE_FORMAT = "XMSWMQ0006";
    public const  string MQXMS_EXCEPTION_MESSAGE_NOT_READABLE = "XMSWMQ0007";
    public const  string MQXMS_EXCEPTION_MESSAGE_NOT_WRITABLE = "XMSWMQ0008";
    public const  string MQXMS_EXCEPTION_RESOURCE_ALLOCATION = "XMSWMQ0009";
    public const  string COMMAND_LEVEL_ERROR = "XMSWMQ0010";
    public const  string JMQI_INIT_ERROR = "XMSWMQ0011";
	  /// <summary>
	  /// XMSWMQ1051 sits among the 00xx keys, so a number's range does not tell which group a key
	  /// is listed in.
	  /// </summary>
	  public const  string MQXMS_MSG_CLASS = "XMSWMQ1051";
    public const  string NULL_NUMBER = "XMSWMQ0014";
    public const  string NULL_VALUE = "XMSWMQ0015";
    public const  string SERIALIZATION_FAILED = "XMSWMQ0016";
    public const  string END_OF_STREAM = "XMSWMQ0017";
    public const  string CONNECT_FAILED = "XMSWMQ0018";
    public const  string DISCONNECT_FAILED = "XMSWMQ0019";
    public const  string REGISTER_CALLBACK_FAILED = "XMSWMQ0020";
    public const  string DEREGISTER_CALLBACK_FAILED = "XMSWMQ0021";
    public const  string MQCTL_START_FAILED = "XMSWMQ0022";
    public const  string MQCTL_SUSPEND_FAILED = "XMSWMQ0023";
    public const  string MQCTL_RESUME_FAILED = "XMSWMQ0024";
    public const  string UNSUBSCRIBE_FAILED = "XMSWMQ0025";
    public const  string SUBSCRIBE_FAILED = "XMSWMQ0026";
    public const  string BAD_ENCODING = "XMSWMQ0027";
    public const  string ASYNC_PUT_ERROR = "XMSWMQ0028";
    public const  string SEND_REPORT_FAILED = "XMSWMQ0029";
    public const  string METHOD_FAILED_FOR_DEST = "XMSWMQ0030";
    public const  string METHOD_FAILED_FOR_QM = "XMSWMQ0031";
    public const  string NO_DLQ = "XMSWMQ0032";
    public const  string CANT_CONVERT_BORQ = "XMSWMQ0033";
    public const  string CANT_CONVERT_DLQ = "XMSWMQ0034";
    public const string MQXMS_E_DLQ_FAILED_EX = "XMSWMQ0035";
		public const  string ASF_EXCEPTION = "XMSWMQ0036";
    public const  string POISON_EXCEPTION = "XMSWMQ0037";
    public const  string CONNECT_FAILED_CCDT = "XMSWMQ2020";

    // Exceptions
    public const string MQXMS_EXCEPTION_MSG_CREATE_ERROR = "XMSCMQ1000";
    /// <summary>
    /// Shares the number 1000 with the key above but has a different prefix, so keys have to be
    /// compared as whole strings.
    /// </summary>
    public const string MQXMS_EXCEPTION_NULL_PROPERTY_NAME = "XMSWMQ1000";
    public const string MQXMS_EXCEPTION_BAD_VALUE = "XMSWMQ1006";

    // Internal
	  public const  string MQ_Q_CLOSE_FAILED = "XMSWMQ2000";
    public const  string MQ_ASYNC_Q_CLOSE_FAILED = "XMSWMQ2001";
    public const  string GET_MSG_FAILED = "XMSWMQ2002";
    public const  string MQ_TOPIC_CLOSE_FAILED = "XMSWMQ2003";
    public const  string REGISTER_EXCEPTION_LISTENER_FAILED = "XMSWMQ2016";
    public const  string DEREGISTER_EXCEPTION_LISTENER_FAILED = "XMSWMQ2017";
    public const  string IGNORE_EX_NO_EXPT_LSTNR = "XMSWMQ2018";
    /// <summary>
    /// From here the keys are not in numeric order: 2008 follows 2018, and 2006 follows 2008.
    /// </summary>
    public const  string MQ_Q_OPEN_FAILED = "XMSWMQ2008";
    public const  string MQ_TOPIC_OPEN_FAILED = "XMSWMQ2006";
    public const  string MQ_TMP_Q_INUSE = "XMSWMQ2009";
		public const  string PUT_MSG_FAILED = "XMSWMQ2007";
    public const  string MQ_NONLOCAL_Q_OPEN_FAILED = "XMSWMQ1017";
    public const  string MQXMS_E_BAD_CCSID = "XMSWMQ1046";
    public const  string MQXMS_E_BAD_RFH2 = "XMSWMQ1050";
    public const  string MQXMS_E_BAD_TIMEOUT = "XMSWMQ1067";
    public const  string MQXMS_E_BAD_TYPE = "XMSWMQ1055";
    public const  string MQXMS_E_DLQ_FAILED = "XMSWMQ1079";
    public const  string MQXMS_E_INVALID_HEX_STRING = "XMSWMQ1044";
    public const  string MQXMS_E_INVALID_MAP_MESSAGE = "XMSWMQ1047";
    public const  string MQXMS_E_INVALID_MESSAGE_REFERENCE = "XMSWMQ1096";
    public const  string MQXMS_E_INVALID_STREAM_MESSAGE = "XMSWMQ1048";
    public const  string MQXMS_E_NO_BORQ = "XMSWMQ1080";
    public const  string MQXMS_E_NO_UTF8 = "XMSWMQ1059";
    public const  string MQXMS_E_NO_XARESOURCE = "XMSWMQ1068";
    public const  string INVALID_DEST_FOR_NPMHIGH = "XMSWMQ2010";
    public const  string MQXMS_EXCEPTION_XACLOSE_FAILED = "XMSWMQ2012";
    public const  string MQ_AUTHENITCATION_FAILED = "XMSWMQ2013";
    /// <summary>
    /// Pairs with MQ_AUTHENITCATION_FAILED as CONNECT_FAILED_CCDT pairs with CONNECT_FAILED, each
    /// CCDT variant taking its own 20xx key.
    /// </summary>
    public const  string MQ_AUTHENITCATION_FAILED_CCDT = "XMSWMQ2021";
    public const  string MQASYNC_EVENT = "XMSWMQ2014";
    public const  string SUBSCRIPTION_NAME_USED_LOCALLY = "XMSWMQ2011";
		public const  string MQ_UNEXPECTED_FAILURE = "XMSWMQ2019";
		public const  string EXCEPTION_LISTENER = "XMSWMQ1107";
    /// <summary>
    /// No two key values in this class are equal; a new key needs an unused number, or two
    /// constants would find the same text.
    /// </summary>
    public const  string MQXMS_MODEL_Q_IN_USE = "XMSWMQ2022";
  }
}
