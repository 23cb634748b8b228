using System;
namespace IBM.XMS.Formats.MFP
{
	/// <summary>
	/// The following class contains the constants that can be used by the
	/// API user to fill in the fields of messages. 
	/// The fields can be priority, time to live and discrimnator
	/// </summary>

	public class MfpConstants
	{
		/// <summary>
		/// Priority is not set for a destination
		/// </summary>
		public const int PRIORITY_NOT_SPECIFIED = - 1;
		
		/// <summary>
		/// This is the minimum priority that can set for a destination
		/// </summary>
		public const int MIN_PRIORITY = 0;
		
		/// <summary>
		/// This is the max priority that can set for a destination
		/// </summary>
		public const int MAX_PRIORITY = 9;
		
		/// <summary>
		/// Time to live not specified
		/// </summary>
		public const long TIME_TO_LIVE_NOT_SPECIFIED = -1L;
		
		/// <summary>
		/// This is the minimum time to live that can be specified.
		/// </summary>
		public const long MIN_TIME_TO_LIVE = 0L;
		
		/// <summary>
		/// This is the maximum time to live that can be specified.
		/// </summary>
		public const long MAX_TIME_TO_LIVE = 9191815209357175807;
		
		// Constructor option constants.
		internal const  int CONSTRUCTOR_NO_OP = 0;
		
		
		/// <summary>
		/// Option passed to message constructors. NO_OP leaves construction as is, and
		/// NO_JMS_FIELDS builds the message without its JMS fields.
		/// </summary>
		internal const  int CONSTRUCTOR_NO_JMS_FIELDS = 1;
		
		/// <summary>
		/// Prefix of the lookup key for delivery error text. A SIRC reason code is appended to it.
		/// </summary>
		internal const string EXCEPTION_MESSAGE_KEY_PREFIX = "DELIVERY_ERROR_SIRC_";
		
		
		// JMSXAppId implementations.
		/// <summary>
		/// No JMSXAppId is set.
		/// </summary>
		public const  byte NO_JMSXAPPID = 0;
		
		/// <summary>
		/// Value of JMSXAppId.
		/// </summary>
		internal const  string WPM_JMSXAPPID_VALUE = "Message Service Client for .NET";
		
		/// <summary>
		/// Index of the WPM JMSXAppId value.
		/// </summary>
		public const  byte WPM_JMSXAPPID = 1;

		/// <summary>
		/// Highest valid JMSXAppId index. It must stay one less than the length of JMSXAPPIDS,
		/// which the index selects from.
		/// </summary>
		internal const int MAX_JMSXAPPID = 1;

		/// <summary>
		/// Place no message data inside the report.
		/// </summary>
		public const  byte REPORT_NO_DATA = 0x00;
		
		/// <summary>
		/// Place part of the message inside the report.
		/// </summary>
		public const  byte REPORT_WITH_DATA = 0x01;
		
		/// <summary>
		/// Place the whole message inside the report.
		/// </summary>
		public const  byte REPORT_WITH_FULL_DATA = 0x02;
		
		/// <summary>
		/// Report if the message expires.
		/// </summary>
		public const  int REPORT_EXPIRY = 3;
		
		/// <summary>
		/// Report if there is trouble with a message.
		/// </summary>
		public const  int REPORT_EXCEPTION = 4;
		
		/// <summary>
		/// Report if a message arrives at its destination.
		/// </summary>
		public const  int REPORT_COA = 5;
		
		/// <summary>
		/// Report if a message is correctly processed at its destination.
		/// </summary>
		public const  int REPORT_COD = 6;
		
		/// <summary>
		/// Report if a message arrives with an unrecognised message id.
		/// </summary>
		public const  int REPORT_PAN = 7;
		
		/// <summary>
		/// Report if a message arrives with an unrecognised correlation id.
		/// </summary>
		public const  int REPORT_NAN = 8;
		
		
		/// <summary>
		/// Special Property indicates the version number of the message format to
		/// use when marshalling and unmarshalling the message.
		/// </summary>
		public const  String PRP_TRANSVER = "transportVersion";

		//======================================================================
		//                          Accessors of the SIB message schemas
		//======================================================================
		// The numbers follow from the schema texts in Schema/JsApiAccess.cs, JsHdr2Access.cs and
		// JsPayloadAccess.cs: fields are numbered first, in the order they appear, and the choices
		// after them.

		/// <summary>
		/// The first case of every optional choice: nothing is set.
		/// </summary>
		internal const int CHOICE_NOT_SET = 0;

		// JsApi fields.
		internal const int API_MESSAGE_ID = 0;
		internal const int API_CORRELATION_ID = 1;
		internal const int API_CORRELATION_ID_BYTES = 2;
		internal const int API_USER_ID = 3;
		internal const int API_CONNECTION_UUID = 4;
		internal const int API_REPLY_DISCRIMINATOR = 5;
		internal const int API_REPLY_PRIORITY = 6;
		internal const int API_REPLY_RELIABILITY = 7;
		internal const int API_REPLY_TIME_TO_LIVE = 8;
		internal const int API_REPORT_EXCEPTION = 9;
		internal const int API_REPORT_PAN = 10;
		internal const int API_REPORT_NAN = 11;
		internal const int API_PASS_PUBMSGNUM = 12;
		internal const int API_PASS_CORRELID = 13;
		internal const int API_DISCARD_MSG = 14;
		internal const int API_REPORT_FEEDBACK = 15;

		// JsApi choices.
		internal const int API_choiceCorrelationId = 45;
		internal const int API_choiceReplyDiscriminator = 47;
		internal const int API_choiceReplyPriority = 48;
		internal const int API_choiceReplyReliability = 49;
		internal const int API_choiceReplyDeliveryTime = 50;
		internal const int API_choiceReportException = 51;
		internal const int API_choiceReportNAN = 53;
		internal const int API_choiceReportPassMsgId = 54;
		internal const int API_choiceReportPassCorrelId = 55;
		internal const int API_choiceReportDiscardMsg = 56;
		internal const int API_choiceReportFeedback = 57;

		// Cases of the correlation id choice.
		internal const int API_CHOICE_CorrelationString = 1;
		internal const int API_CHOICE_CorrelationBytes = 2;

		// JsHdr2 fields.
		internal const int MESG2_Priority = 8;
		internal const int MESG2_Reliability = 9;
		internal const int MESG2_Lifetime = 10;
		internal const int MESG2_APIMessageHeader3_JmsXAppID = 18;
		internal const int MESG2_APIMessageHeader1_JmsDeliveryMode = 50;
		internal const int MESG2_APIMessageHeader2_JmsExpiration = 51;
		internal const int MESG2_APIMessageHeader2_JmsDestination = 52;
		internal const int MESG2_APIMessageHeader2_JmsReplyTo = 53;
		internal const int MESG2_APIMessageHeader2_JmsType = 54;

		// JsPayload fields.
		internal const int PAYLOAD_Format = 0;

		//======================================================================
		//                          Internal Variables
		//======================================================================
		internal static readonly string[] JMSXAPPIDS = { null, WPM_JMSXAPPID_VALUE };
		
		
		//======================================================================
		//                          Internal Constants
		//======================================================================
		// The names of the classes we gain a reference to using reflection
		
		
		internal const string JS_MESSAGE_FACTORY_CLASS = "IBM.XMS.Formats.MFP.SIB.JsMessageFactoryImpl";
		
		
		/// <summary>
		/// Type names below are resolved by reflection at run time. Renaming or moving one of these
		/// classes must be matched here, or the lookup finds no type.
		/// </summary>
		internal const string JS_JMS_MESSAGE_FACTORY_CLASS = "IBM.XMS.Formats.MFP.SIB.JsJmsMessageFactoryImpl";
		
		
		internal const string JS_JMS_MESSAGE_HANDLE_FACTORY_CLASS = "IBM.XMS.Formats.MFP.SIB.JsMessageHandleFactoryImpl";
		
		
		internal const string COMP_HANDSHAKE_CLASS = "IBM.XMS.Formats.MFP.CompHandshakeImpl";
		
		
		internal const string TRM_MESSAGE_FACTORY_CLASS = "IBM.XMS.Formats.MFP.SIB.TrmMessageFactoryImpl";
		
		
		internal const string WMQI_MESSAGE_FACTORY_CLASS = "IBM.XMS.Formats.MFP.WMQI.WmqiMessageFactoryImpl";
		
		
		internal const string WMQI_JMS_MESSAGE_FACTORY_CLASS = "IBM.XMS.Formats.MFP.WMQI.WmqiJmsMessageFactoryImpl";
		
		
		/// <summary>
		/// Marker object compared by reference only. Its identity, not its contents, tells a buffer
		/// apart from a message, so a new instance must never be put in its place.
		/// </summary>
		internal static readonly System.Object DM_BUFFER = new System.Object();
		internal static readonly object DM_MESSAGE = new System.Object();
		
		
		/// <summary>
		///  Separator used in the string representation MessageHandle
		///  e.g. "server-01_ME-12452-ffff-ffffffff_100"
		/// </summary> 
		
		
		public static readonly string MESSAGE_HANDLE_SEPARATOR = "_";
	}
}
