/*
 * Builds and parses the XML folders (mcd, jms, usr, mqext and mqps) that carry JMS-style metadata
 * with an MQ message, and converts message bodies between strings and bytes for a given CCSID. On
 * receive, ParseMcdFolder reads the mcd folder and creates the concrete message object. The
 * instance parsers then read the jms, usr, mqext and mqps folders into that object's header and
 * properties, going through CreateXmlTextReader and ProcessXmlTextReaderNode. On send,
 * GetMcdFolder, GetJmsFolder, GetUsrFolder and GetMQExtFolder rebuild those folders from the same
 * properties, writing each value with FormatElement so that its dt attribute and text match what
 * the reader expects. Two static tables, filled once by the static constructor, map .NET types to
 * dt names and dt names to RFH2 type numbers.
 */
namespace IBM.XMS.Client.WMQ
{
  using System;
  using System.Collections;
  using System.Text;
  using System.Xml;
  using IBM.XMS;
  using IBM.XMS.Util;
  ///
  /// Utility references
  /// 
  using Utils = IBM.XMS.Client.WMQ.WmqMarshalUtils;

  /// <summary>
  /// Base of WmqMessage, and so of the message objects that ParseMcdFolder creates: text, bytes,
  /// map, stream, object and null messages. It adds folder building and parsing on top of inherited
  /// header state such as JMSDestinationAsString, properties_, messageClass_ and the jmsType_
  /// parts. DeformatTypedElement is protected, so ParseMcdFolder can call it on a WmqMessage
  /// reference only because WmqMessage derives from this class.
  /// </summary>
  public abstract class WmqMessageBase : WmqMessageHeader
  {

    #region Constant fields
    /// The MCD folder tag name
    private const String FOLDER_MCD_NAME = "mcd";

    /// The MCD folder start tag
    private const String FOLDER_MCD_START = "<mcd>";

    /// The MCD folder end tag
    private const String FOLDER_MCD_END = "</mcd>";

    /// The JMS folder tag name
    private const String FOLDER_JMS_NAME = "jms";

    /// The JMS folder start tag
    private const String FOLDER_JMS_START = "<jms>";

    /// The JMS folder end tag
    private const String FOLDER_JMS_END = "</jms>";

    /// The Usr folder tag name
    private const String FOLDER_USR_NAME = "usr";

    /// The Usr folder start tag
    private const String FOLDER_USR_START = "<usr>";

    /// The Usr folder end tag
    private const String FOLDER_USR_END = "</usr>";

    /// The MQExt folder tag name
    private const String FOLDER_MQEXT_NAME = "mqext";

    /// The MQExt folder start tag
    private const String FOLDER_MQEXT_START = "<mqext>";

    /// The MQExt folder end tag
    private const String FOLDER_MQEXT_END = "</mqext>";

    /// The Pub Sub Command folder tag name
    private const String FOLDER_PSC_NAME = "psc";

    /// The Pub Sub Command folder start tag
    private const String FOLDER_PSC_START = "<psc>";

    /// The Pub Sub Command folder end tag
    private const String FOLDER_PSC_END = "</psc>";

    /// The MQPS folder tag name
    private const String FOLDER_MQPS_NAME = "mqps";

    /// The MQPS folder start tag
    private const String FOLDER_MQPS_START = "<mqps>";

    /// The MQPS folder end tag
    private const String FOLDER_MQPS_END = "</mqps>";

    /// The MCD folder empty string value
    private const String FOLDER_MCD_EMPTY = FOLDER_MCD_START + FOLDER_MCD_END;

    /// The JMS folder empty string value
    private const String FOLDER_JMS_EMPTY = FOLDER_JMS_START + FOLDER_JMS_END;

    /// The Usr folder empty string value
    private const String FOLDER_USR_EMPTY = FOLDER_USR_START + FOLDER_USR_END;

    /// The MQExt folder empty string value
    private const String FOLDER_MQEXT_EMPTY = null;

    /// The Psc folder empty string value
    private const String FOLDER_PSC_EMPTY = FOLDER_PSC_START + FOLDER_PSC_END;

    /// The MQPS folder empty string value
    private const String FOLDER_MQPS_EMPTY = FOLDER_MQPS_START + FOLDER_MQPS_END;

    /// The JMS folder Destination tag name
    private const String PROP_DESTINATION_NAME = "Dst";

    /// The JMS folder Destination start tag
    private const String PROP_DESTINATION_START = "<Dst>";

    /// The JMS folder Destination end tag
    private const String PROP_DESTINATION_END = "</Dst>";

    /// The JMS folder Expiration tag name
    private const String PROP_EXPIRATION_NAME = "Exp";

    /// The JMS folder Expiration start tag
    private const String PROP_EXPIRATION_START = "<Exp>";

    /// The JMS folder Expiration end tag
    private const String PROP_EXPIRATION_END = "</Exp>";

    /// The JMS folder Priority tag name
    private const String PROP_PRIORITY_NAME = "Pri";

    /// The JMS folder Priority start tag
    private const String PROP_PRIORITY_START = "<Pri>";

    /// The JMS folder Priority end tag
    private const String PROP_PRIORITY_END = "</Pri>";

    /// The JMS folder Delivery mode tag name
    private const String PROP_DELIVERYMODE_NAME = "Dlv";

    /// The JMS folder Delivery mode start tag
    private const String PROP_DELIVERYMODE_START = "<Dlv>";

    /// The JMS folder Delivery mode end tag
    private const String PROP_DELIVERYMODE_END = "</Dlv>";

    /// The JMS folder Correlation id tag name
    private const String PROP_CORRELATIONID_NAME = "Cid";

    /// The JMS folder Correlation id start tag
    private const String PROP_CORRELATIONID_START = "<Cid>";

    /// The JMS folder Correlation id end tag
    private const String PROP_CORRELATIONID_END = "</Cid>";

    /// The JMS folder ReplyTo tag name
    private const String PROP_REPLYTO_NAME = "Rto";

    /// The JMS folder ReplyTo start tag
    private const String PROP_REPLYTO_START = "<Rto>";

    /// The JMS folder ReplyTo end tag
    private const String PROP_REPLYTO_END = "</Rto>";

    /// The JMS folder Timestamp tag name
    private const String PROP_TIMESTAMP_NAME = "Tms";

    /// The JMS folder Timestamp start tag
    private const String PROP_TIMESTAMP_START = "<Tms>";

    /// The JMS folder Timestamp end tag
    private const String PROP_TIMESTAMP_END = "</Tms>";

    /// The JMS folder MSD tag name
    private const String PROP_MSD_NAME = "Msd";

    /// The JMS folder MSD start tag
    private const String PROP_MSD_START = "<Msd>";

    /// The JMS folder MSD end tag
    private const String PROP_MSD_END = "</Msd>";

    /// The JMS folder Group id tag name
    private const String PROP_GROUPID_NAME = "Gid";

    /// The JMS folder Group id start tag
    private const String PROP_GROUPID_START = "<Gid>";

    /// The JMS folder Group id end tag
    private const String PROP_GROUPID_END = "</Gid>";

    /// The JMS folder Group sequence tag name
    private const String PROP_GROUPSEQ_NAME = "Seq";

    /// The JMS folder Group sequence start tag
    private const String PROP_GROUPSEQ_START = "<Seq>";

    /// The JMS folder Group sequence end tag
    private const String PROP_GROUPSEQ_END = "</Seq>";

    /// The JMS folder Type tag name
    private const String PROP_TYPE_NAME = "Type";

    /// The JMS folder Type start tag
    private const String PROP_TYPE_START = "<Type>";

    /// The JMS folder Type end tag
    private const String PROP_TYPE_END = "</Type>";

    /// Set folder element name
    private const String PROP_SET_NAME = "Set";

    /// Set folder element start tag
    private const String PROP_SET_START = "<Set>";

    /// Set folder element end tag
    private const String PROP_SET_END = "</Set>";

    /// Format folder element name
    private const String PROP_FMT_NAME = "Fmt";

    /// Format folder element start tag
    private const String PROP_FMT_START = "<Fmt>";

    /// Format folder element end tag
    private const String PROP_FMT_END = "</Fmt>";

    /// Retain folder element name
    private const String PROP_RETAIN_NAME = "Ret";

    /// Retain folder element start tag
    private const String PROP_RETAIN_START = "<Ret>";

    /// Retain folder element end tag
    private const String PROP_RETAIN_END = "</Ret>";

    /// Conection Id folder element name
    private const String PROP_CONNID_NAME = "Uci";

    /// Conection Id folder element start tag
    private const String PROP_CONNID_START = "<Uci>";

    /// Conection Id folder element end tag
    private const String PROP_CONNID_END = "</Uci>";

    /// ARM folder tag name
    private const String PROP_ARM_NAME = "Arm";

    /// WRM (i.e. RM) folder tag name
    private const String PROP_WRM_NAME = "Wrm";

    /// The publish subscribe topic tag name
    private const String PROP_TOPIC_NAME = "Topic";

    /// The unique connection id property name
    private const String PROP_UCONNID_NAME = "UNIQUE_CONNECTION_ID";

    /// The publish command and options constant
    private const String PUB_CMD_PUB_OPTIONS = "<Command>Publish</Command><PubOpt>None</PubOpt>";

    /// The datatype char string
    private const String DATATYPE_CHAR = " dt='char'>";

    /// The datatype string string
    private const String DATATYPE_STRING = " dt='string'>";

    /// The datatype boolean string
    private const String DATATYPE_BOOL = " dt='boolean'>";

    /// The datatype byte[] string
    private const String DATATYPE_BYTEARRAY = " dt='bin.hex'>";

    /// The datatype byte string
    private const String DATATYPE_BYTE = " dt='i1'>";

    /// The datatype short string
    private const String DATATYPE_SHORT = " dt='i2'>";

    /// The datatype int string
    private const String DATATYPE_INT = " dt='i4'>";

    /// The datatype long string
    private const String DATATYPE_LONG = " dt='i8'>";

    /// The datatype float string
    private const String DATATYPE_FLOAT = " dt='r4'>";

    /// The datatype double string
    private const String DATATYPE_DOUBLE = " dt='r8'>";

    /// The datatype null string
    private const String DATA_NULL_VALUE = " xsi:nil='true'>";

    /// The datatype char string
    private const String DT_ATTR_CHAR = "char";

    /// The datatype string string
    private const String DT_ATTR_STRING = "string";

    /// The datatype bool string
    private const String DT_ATTR_BOOL = "boolean";

    /// The datatype bytearray string
    private const String DT_ATTR_BYTEARRAY = "bin.hex";

    /// The datatype byte string
    private const String DT_ATTR_BYTE = "i1";

    /// The datatype short string
    private const String DT_ATTR_SHORT = "i2";

    /// The datatype integer string
    private const String DT_ATTR_INT = "i4";

    /// The datatype long string
    private const String DT_ATTR_LONG = "i8";

    /// The datatype float string
    private const String DT_ATTR_FLOAT = "r4";

    /// The datatype double string
    private const String DT_ATTR_DOUBLE = "r8";

    /// The generic datatype integer string
    private const String DT_ATTR_INT_ANY = "int";

    /// The null message body
    private const String NULL_MSG_BODY = "<msgbody xsi:nil=\"true\"></msgbody>";

    /// Escape sequence for less than symbol
    private const String ESC_SEQUENCE_LT = "&lt;";

    /// Escape sequence for greater than symbol
    private const String ESC_SEQUENCE_GT = "&gt;";

    /// Escape sequence for ampersand
    private const String ESC_SEQUENCE_AMP = "&amp;";

    /// Escape sequence for quote
    private const String ESC_SEQUENCE_QUOT = "&quot;";

    /// Escape sequence for apostrophe
    private const String ESC_SEQUENCE_APOS = "&apos;";

    /// None message class
    private const String MSD_CLASS_NONE = "jms_none";

    /// Text message class
    private const String MSD_CLASS_TEXT = "jms_text";

    /// Object message class
    private const String MSD_CLASS_OBJECT = "jms_object";

    /// Map message class
    private const String MSD_CLASS_MAP = "jms_map";

    /// Stream message class
    private const String MSD_CLASS_STREAM = "jms_stream";

    /// Bytes message class
    private const String MSD_CLASS_BYTES = "jms_bytes";

    /// Boolean rfh2 header property type
    private const int RFH2_DT_BOOLEAN = 1;

    /// Byte array rfh2 header property type
    private const int RFH2_DT_BYTEARRAY = 2;

    /// Char rfh2 header property type
    private const int RFH2_DT_CHAR = 3;

    /// byte rfh2 header property type
    private const int RFH2_DT_I1 = 4;

    /// Short rfh2 header property type
    private const int RFH2_DT_I2 = 5;

    /// Integer rfh2 header property type
    private const int RFH2_DT_I4 = 6;

    /// Long rfh2 header property type
    private const int RFH2_DT_I8 = 7;

    /// Generic Integer rfh2 header property type
    private const int RFH2_DT_INT = 7;

    /// Float rfh2 header property type
    private const int RFH2_DT_R4 = 8;

    /// Double rfh2 header property type
    private const int RFH2_DT_R8 = 9;

    /// String rfh2 header property type
    private const int RFH2_DT_STRING = 10;
    #endregion Constant fields

    /// Trace component
    private static readonly TraceComponent tc =
      Tr.Register(typeof(WmqMessageBase), "XmsCommon", "IBM.XMS.NLS.CWSMQMessages");

    /// Mapping of Types to datatype attributes ie System.Boolean => boolean
    private static Hashtable datatypeElements = new Hashtable(RFH2_DT_STRING);

    /// Mapping of datatypes to mqrfh2 integers ie byte[] -> RFH2_DT_BYTEARRAY
    private static Hashtable datatypeNameToNumber = new Hashtable(RFH2_DT_STRING);

    /// <summary>
    /// Each *_ID field below is the dt attribute text written and read for one .NET type. Together
    /// they key both lookup tables that the static constructor fills.
    /// </summary>
    private static readonly String BOOLEAN_ID = DT_ATTR_BOOL;

    private static readonly String BYTEARRAY_ID = DT_ATTR_BYTEARRAY;

    private static readonly String CHAR_ID = DT_ATTR_CHAR;

    private static readonly String BYTE_ID = DT_ATTR_BYTE;

    private static readonly String SHORT_ID = DT_ATTR_SHORT;

    private static readonly String INT_ID = DT_ATTR_INT;

    /// <summary>
    /// The generic integer id appears only in datatypeNameToNumber. DeformatElement therefore
    /// accepts it on input, but FormatElement never writes it, because datatypeElements has no type
    /// that maps to it.
    /// </summary>
    private static readonly String INT_GENERIC_ID = DT_ATTR_INT_ANY;

    private static readonly String LONG_ID = DT_ATTR_LONG;

    private static readonly String FLOAT_ID = DT_ATTR_FLOAT;

    private static readonly String DOUBLE_ID = DT_ATTR_DOUBLE;

    /// <summary>
    /// Strings map to an empty id, and FormatElement writes no dt attribute when the id is empty.
    /// On input, ProcessXmlTextReaderNode treats a missing dt as string, so an untyped element
    /// comes back as a string.
    /// </summary>
    private static readonly String STRING_ID = "";

    /// The publish schema fragment for jms_bytes message class
    private static readonly String MCD_CLASS_BYTES = "<mcd><Msd>" + MSD_CLASS_BYTES + PROP_MSD_END + FOLDER_MCD_END;

    /// The publish schema fragment for jms_map message class
    private static readonly String MCD_CLASS_MAP = "<mcd><Msd>" + MSD_CLASS_MAP + PROP_MSD_END + FOLDER_MCD_END;

    /// The publish schema fragment for jms_none message class
    private static readonly String MCD_CLASS_NONE = "<mcd><Msd>" + MSD_CLASS_NONE + PROP_MSD_END + FOLDER_MCD_END;

    /// The publish schema fragment for jms_object message class
    private static readonly String MCD_CLASS_OBJECT = "<mcd><Msd>" + MSD_CLASS_OBJECT + PROP_MSD_END + FOLDER_MCD_END;

    /// The publish schema fragment for jms_stream message class
    private static readonly String MCD_CLASS_STREAM = "<mcd><Msd>" + MSD_CLASS_STREAM + PROP_MSD_END + FOLDER_MCD_END;

    /// The publish schema fragment for jms_text message class
    private static readonly String MCD_CLASS_TEXT = "<mcd><Msd>" + MSD_CLASS_TEXT + PROP_MSD_END + FOLDER_MCD_END;

    /// The publish schema fragment for a jms_text message with a null body
    private static readonly String MCD_CLASS_TEXT_NULL_MSG =
      FOLDER_MCD_START + PROP_MSD_START + MSD_CLASS_TEXT + PROP_MSD_END + NULL_MSG_BODY + FOLDER_MCD_END;

    /// The publish schema fragment for a jms_text message with a null body, single quoted
    private static readonly String MCD_CLASS_TEXT_NULL_MSG_SINGLE_QUOTES =
     FOLDER_MCD_START + PROP_MSD_START + MSD_CLASS_TEXT + PROP_MSD_END + "<msgbody xsi:nil='true'></msgbody>" + FOLDER_MCD_END;

    /// WmqRFH2FolderParser object reference
    private WmqRFH2FolderParser rfh2FolderParser;

    /// <summary>
    /// Fills both lookup tables once, before the type is first used. datatypeElements maps a
    /// value's runtime Type to its dt id for FormatElement, and datatypeNameToNumber maps a dt name
    /// to an RFH2 type number for DeformatElement. A duplicate key would make Hashtable.Add throw
    /// here, and then the type could not be initialized.
    /// </summary>
    static WmqMessageBase()
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, " WmqMessageBase_ctor(static)");
      }

      // Keys are matched against value.GetType() exactly, so only these ten runtime types get a dt
      // id when FormatElement writes a value.
      datatypeElements.Add(typeof(System.Boolean), BOOLEAN_ID);
      datatypeElements.Add(typeof(System.Byte), BYTE_ID);
      datatypeElements.Add(typeof(System.Byte[]), BYTEARRAY_ID);
      datatypeElements.Add(typeof(System.Char), CHAR_ID);
      datatypeElements.Add(typeof(System.Int16), SHORT_ID);
      datatypeElements.Add(typeof(System.Int32), INT_ID);
      datatypeElements.Add(typeof(System.Int64), LONG_ID);
      datatypeElements.Add(typeof(System.Single), FLOAT_ID);
      datatypeElements.Add(typeof(System.Double), DOUBLE_ID);
      datatypeElements.Add(typeof(System.String), STRING_ID);

      // The keys here are bare dt names without quotes; DeformatElement strips the quotes before
      // it looks a name up. Strings are keyed by "string" and not by the empty STRING_ID. Both i8
      // and the generic int map to number 7, so DeformatTypedElement handles the two in the same
      // case.
      datatypeNameToNumber.Add(BOOLEAN_ID, RFH2_DT_BOOLEAN);
      datatypeNameToNumber.Add(BYTE_ID, RFH2_DT_I1);
      datatypeNameToNumber.Add(BYTEARRAY_ID, RFH2_DT_BYTEARRAY);
      datatypeNameToNumber.Add(CHAR_ID, RFH2_DT_CHAR);
      datatypeNameToNumber.Add(SHORT_ID, RFH2_DT_I2);
      datatypeNameToNumber.Add(INT_ID, RFH2_DT_I4);
      datatypeNameToNumber.Add(INT_GENERIC_ID, RFH2_DT_INT);
      datatypeNameToNumber.Add(LONG_ID, RFH2_DT_I8);
      datatypeNameToNumber.Add(FLOAT_ID, RFH2_DT_R4);
      datatypeNameToNumber.Add(DOUBLE_ID, RFH2_DT_R8);
      datatypeNameToNumber.Add(DT_ATTR_STRING, RFH2_DT_STRING);

      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, " WmqMessageBase_ctor(static)");
      }
    }

    #region MQCommit API related property values

    /// Indicates whether the message body is null
    internal bool isNullMessage = true;

    /// Gets and sets the JMS_IBM_ArmCorrelator property.
    /// If it is not yet set, then null is returned.
    internal string JMSIBMArmCorrelator
    {
      // Reads the value from the property store and not from a field. Writes made by
      // ParseMQExtFolder through this setter and the direct reads of the same property name in
      // GetMQExtFolder therefore see the same value.
      get
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "JMSIBMArmCorrelator.get()");
        }

        // A null result here also makes GetMQExtFolder leave out the Arm element; if the Wrm
        // correlator is null as well, it returns no folder at all.
        String returnValue = GetStringProperty("JMS_IBM_ArmCorrelator");

        if (returnValue == null)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "JMSIBMArmCorrelator.get(): arm is null");
          }
        }
        else
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "JMSIBMArmCorrelator.get(): arm = " + returnValue);
          }
        }

        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "JMSIBMArmCorrelator.get()");
        }

        return returnValue;
      }
      // Stores the value through SetStringProperty. ParseMQExtFolder calls this setter with the
      // Arm element's text, and a null value is passed to the property store unchanged.
      set
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "JMSIBMArmCorrelator.set()");
        }

        if (value == null)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "JMSIBMArmCorrelator.set(): arm explicitly set to null");
          }
        }
        else
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "JMSIBMArmCorrelator.set(): New arm = " + value);
          }
        }

        // The property name must match the one GetMQExtFolder reads. If the two differ, a parsed
        // Arm value would not be sent again.
        this.SetStringProperty("JMS_IBM_ArmCorrelator", value);

        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "JMSIBMArmCorrelator.set()");
        }
      }
    }

    /// Gets and sets the JMS_IBM_RMCorrelator property.
    /// If it is not yet set, then null is returned.
    internal string JMSIBMWrmCorrelator
    {
      // Wraps the JMS_IBM_RMCorrelator string property. ParseMQExtFolder routes the Wrm element
      // here, and GetMQExtFolder writes this property back as a Wrm element.
      get
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "JMSIBMWrmCorrelator.get()");
        }

        String returnValue = GetStringProperty("JMS_IBM_RMCorrelator");

        if (returnValue == null)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "JMSIBMWrmCorrelator.get(): wrm is null");
          }
        }
        else
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "JMSIBMWrmCorrelator.get(): wrm = " + returnValue);
          }
        }

        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "JMSIBMWrmCorrelator.get()");
        }

        return returnValue;
      }
      // Stores through SetStringProperty. ParseMQExtFolder passes the Wrm element's text, and
      // Convert.ToString turns a nil element into an empty string first.
      set
      {
        if (tc.EntryEnabled)
        {
          Tr.Entry(tc, "JMSIBMWrmCorrelator.set()");
        }

        if (value == null)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "JMSIBMWrmCorrelator.set(): wrm explicitly set to null");
          }
        }
        else
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "JMSIBMWrmCorrelator.set(): New wrm = " + value);
          }
        }

        this.SetStringProperty("JMS_IBM_RMCorrelator", value);

        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "JMSIBMWrmCorrelator.set()");
        }
      }
    }
    #endregion MQCommit API related property values

    /// Converts a byte[] from the given offset to the end into a String using the
    /// encoding of the given character set.
    protected static string BytesToStringForDesiredCcsid(byte[] input, int characterSet, int offset)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "BytesToStringForDesiredCcsid()");
      }

      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "BytesToStringForDesiredCcsid() : characterSet = " + characterSet);
      }

      string returnString = null;
      try
      {
        // WmqCcsid maps the MQ character set number to a .NET Encoding. If that mapping or the
        // decoding fails, the catch below traces the raw bytes and the character set before
        // rethrowing.
        System.Text.Encoding encoding = WmqCcsid.GetDotnetEncoding(characterSet);

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "BytesToStringForDesiredCcsid() : Decoding message body byte[] using: ");
          Tr.Debug(tc, "BytesToStringForDesiredCcsid() :   .NET EncodingName = " + encoding.EncodingName);
          Tr.Debug(tc, "BytesToStringForDesiredCcsid() :   .NET CodePage     = " + encoding.CodePage);
          Tr.Debug(tc, "BytesToStringForDesiredCcsid() :   .NET BodyName     = " + encoding.BodyName);
        }

        // Decodes from offset to the end of the array without trimming, unlike the four-argument
        // overload. For example, a 20-byte input with offset 8 yields the text of the last 12
        // bytes.
        returnString = (encoding.GetString(input, offset, (input.Length - offset)));
      }
      catch (Exception e)
      {
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "BytesToStringForDesiredCcsid() : Exception caught.");
          Tr.Bytes(tc, input, offset, input.Length - offset, "BytesToStringForDesiredCcsid() : Input byte[] to convert");
          Tr.Debug(tc, "BytesToStringForDesiredCcsid() : Character set mentioned for this byte[] = " + characterSet);
          Tr.Exception(tc, e);
        }
        // The exception is rethrown after tracing, so the caller still receives the original
        // exception type.
        throw e;
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "BytesToStringForDesiredCcsid()");
        }
      }

      return returnString;
    }

    /// Converts a byte[] to a trimmed String with the encoding of the given character set.
    /// The String returned could be empty.
    protected static string BytesToStringForDesiredCcsid(byte[] input, int characterSet, int offset, int length)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "BytesToStringForDesiredCcsid()");
      }

      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "BytesToStringForDesiredCcsid() : characterSet = " + characterSet);
      }

      string returnString = null;
      try
      {
        // Chooses the encoding in the same way as the three-argument overload, so both overloads
        // decode a given character set identically.
        System.Text.Encoding encoding = WmqCcsid.GetDotnetEncoding(characterSet);

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "BytesToStringForDesiredCcsid() : Decoding message body byte[] using: ");
          Tr.Debug(tc, "BytesToStringForDesiredCcsid() :   .NET EncodingName = " + encoding.EncodingName);
          Tr.Debug(tc, "BytesToStringForDesiredCcsid() :   .NET CodePage     = " + encoding.CodePage);
          Tr.Debug(tc, "BytesToStringForDesiredCcsid() :   .NET BodyName     = " + encoding.BodyName);
        }

        // Here length works as an end position, not as a count: length - offset bytes are decoded.
        // For example, offset 4 and length 10 decode bytes 4 to 9, six bytes in all. The result is
        // trimmed of leading and trailing white space, which can leave it empty.
        returnString = (encoding.GetString(input, offset, (length - offset))).Trim();
      }
      catch (Exception e)
      {
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "BytesToStringForDesiredCcsid() : Exception caught.");
          Tr.Bytes(tc, input, offset, input.Length - offset, "BytesToStringForDesiredCcsid() : Input byte[] to convert");
          Tr.Debug(tc, "BytesToStringForDesiredCcsid() : Character set mentioned for this byte[] = " + characterSet);
          Tr.Exception(tc, e);
        }
        throw e;
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "BytesToStringForDesiredCcsid()");
        }
      }

      return returnString;
    }

    /// Formats a typed element into the buffer
    protected void FormatElement(string name, object value, StringBuilder buffer)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "FormatElement(String,Object,StringBuilder)");
      }

      // Writes "<name", then either a nil marker or a dt attribute and the value, then "</name>".
      // For example, name Count with int 5 gives <Count dt='i4'>5</Count>. A null value gives
      // <Count xsi:nil='true'></Count>, which ProcessXmlTextReaderNode turns back into null.
      buffer.Append("<");
      buffer.Append(name);
      if (value == null)
      {
        buffer.Append(DATA_NULL_VALUE);
        buffer.Append("</");
        buffer.Append(name);
        buffer.Append(">");
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "FormatElement(String,Object,StringBuilder)");
        }
        return;
      }

      // The lookup uses the exact runtime type of the value. Strings map to the empty id, so they
      // are written with no dt attribute.
      String datatype = (String)datatypeElements[value.GetType()];
      if (!(datatype == ""))
      {
        buffer.Append(" dt='" + datatype + "'");
      }
      buffer.Append(">");

      // Special casing the byte[] since this cannot be a straight conversion
      if (value is byte[])
      {
        // For bin.hex, each byte becomes two hex digits, which HexToBin turns back into bytes on
        // input.
        buffer.Append(Hex.ToString((byte[])value).ToString());
      }

      // Special casing byte since it is unsigned
      else if (value is byte)
      {
        // The byte is reinterpreted as signed to fit the i1 type. For example, 200 is written as
        // -56, and Convert.ToSByte reads it back as -56.
        buffer.Append((sbyte)((byte)(value)));
      }
      else if (value is bool)
      {
        // Booleans are written as 1 or 0, the only two texts that ProcessXmlTextReaderNode and
        // DeformatTypedElement accept for boolean.
        bool intermVal = (bool)value;
        if ((intermVal.Equals(Boolean.TrueString)) || (((bool)value).Equals(true)))
        {
          buffer.Append("1");
        }
        else
        {
          buffer.Append("0");
        }
      }
      else if (value is String)
      {
        // BackReference escapes text and char values so that markup characters cannot break the
        // folder; for example, a value a<b is written as a&lt;b.
        BackReference(buffer, (String)value);
      }
      else if (value is char)
      {
        BackReference(buffer, ((char)value).ToString());
      }
      else
      {
        // The remaining numeric types use the invariant culture, so a double such as 1.5 is
        // written with a dot whatever the current culture. This matches the invariant parse in
        // ProcessXmlTextReaderNode.
        buffer.Append(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
      }
      buffer.Append("</");
      buffer.Append(name);
      buffer.Append(">");

      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "FormatElement(String,Object,StringBuilder)");
      }
    }

    /// Formats an element with an explicit datatype into the buffer
    protected void FormatElement(string name, string type, string value, StringBuilder buffer)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "FormatElement(String, String , String , StringBuilder )");
      }

      // Writes the type and value exactly as given. The type follows dt= with no quotes added, so
      // callers must pass it already quoted, and the value is not escaped. An empty type leaves
      // the attribute out: GetJmsFolder does this for Seq, so <Seq>3</Seq> is later read back as a
      // string and converted to int in ParseJmsFolder.
      buffer.Append("<");
      buffer.Append(name);
      if (type != "")
      {
        buffer.Append(" dt=" + type);
      }
      buffer.Append(">");
      buffer.Append(value);
      buffer.Append("</");
      buffer.Append(name);
      buffer.Append(">");

      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "FormatElement(String, String , String , StringBuilder )");
      }
    }

    /// Deformats a typed element and converts it to an object.
    /// Note datatype is quoted, ie. "'string'"
    protected object DeformatElement(string datatype, string value)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "DeformatElement(String , String )");
      }

      try
      {
        // The first character must be a single or double quote, and the name runs to the next
        // matching quote. For 'i4', the closing quote is at index 3, so Substring(1, 2) yields i4,
        // which maps to 6.
        char charAtZero = datatype[0];
        if (!(charAtZero == '\'' || charAtZero == ('\"')))
        {
          throw XMSErrUtils.NewException(typeof(MessageFormatException), "XMSCMQ0008",
            new object[] { datatype, value });
        }
        String stringDatatype = datatype.Substring(1, datatype.IndexOf(charAtZero, 1) - 1);

        // A name that is not in the table, such as an unsupported type, is reported with
        // XMSCMQ1056 and the quoted datatype as given.
        Object iDat = datatypeNameToNumber[stringDatatype];

        int typeNumber;
        if (iDat != null)
        {
          typeNumber = Convert.ToInt32(iDat);
        }
        else
        {
          throw XMSErrUtils.NewException(typeof(MessageFormatException), "XMSCMQ1056",
            new object[] { datatype });
        }

        // Numbers read from the table are passed on, so quoted names and the numeric form share
        // one conversion path.
        return DeformatTypedElement(typeNumber, value);
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "DeformatElement(String , String )");
        }
      }
    }

    /// Deformats a typed element and converts it to an object.
    /// Note datatype is unquoted numeric
    protected object DeformatTypedElement(int datatype, string value)
    {
      object deserializedObject = null;

      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "DeformatTypedElement(int, String)");
      }
      try
      {
        // Only string, char, boolean and bin.hex values are converted. The i1, i2, i4, i8, r4 and
        // r8 cases return the original string, so any numeric conversion is left to the caller. A
        // number outside the switch, such as 0 or 11, raises XMSCMQ1056.
        switch (datatype)
        {
          case RFH2_DT_STRING:
            {
              if (value == null)
              {
                deserializedObject = null;
              }
              else
              {
                // String text may still carry XML references such as &amp;, so ExpandRefs restores
                // the original characters.
                deserializedObject = ExpandRefs(value);
              }
              break;
            }
          case RFH2_DT_I4:
            {
              deserializedObject = value;
              break;
            }
          case RFH2_DT_BOOLEAN:
            {
              // The comparison is exact, so text such as true or " 1" is rejected with XMSCMQ0008.
              if (value.Equals("1"))
              {
                deserializedObject = true;
              }
              else if (value.Equals("0"))
              {
                deserializedObject = false;
              }
              else
              {
                throw XMSErrUtils.NewException(typeof(MessageFormatException), "XMSCMQ0008",
                  new object[] { datatype, value });
              }

              break;
            }
          case RFH2_DT_BYTEARRAY:
            {
              // An empty hex string gives an empty array without calling HexToBin. A conversion
              // failure in HexToBin is wrapped in a MessageFormatException that carries the
              // original exception.
              if (value.Length == 0)
              {
                deserializedObject = new byte[0];
              }
              else
              {
                try
                {
                  deserializedObject = HexToBin(value, 0);
                }
                catch (Exception e)
                {
                  if (tc.EntryEnabled)
                  {
                    Tr.Exception(tc, e);
                  }
                  throw XMSErrUtils.NewException(typeof(MessageFormatException), "XMSCMQ0008",
                    new object[] { datatype, value }, e, null);
                }
              }
              break;
            }
          case RFH2_DT_I2:
            {
              deserializedObject = value; break;
            }
          case RFH2_DT_I8:
            {
              deserializedObject = value;
              break;
            }
          case RFH2_DT_R4:
            {
              deserializedObject = value;
              break;
            }
          case RFH2_DT_R8:
            {
              deserializedObject = value;
              break;
            }
          case RFH2_DT_CHAR:
            {
              // References are expanded first, so &lt; yields '<'. Only the first resulting
              // character is kept.
              deserializedObject = ExpandRefs(value)[0];
              break;
            }
          case RFH2_DT_I1:
            {
              deserializedObject = value;
              break;
            }
          default:
            {
              throw XMSErrUtils.NewException
                (typeof(MessageFormatException), "XMSCMQ1056", new object[] { datatype });
            }
        }
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "DeformatTypedElement(int, String)");
        }
      }
      return deserializedObject;
    }

    /// Expands the XML character references in the source string.
    /// Returns a String on success, throws an exception on an unknown reference.
    private string ExpandRefs(string input)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "ExpandRefs(String)");
      }

      // Returns the input itself when it is empty or contains no '&'. Otherwise it copies the text
      // character by character and replaces each of the five named references. After a match, the
      // index skips the reference body: for a&lt;b, the loop appends '<' at the '&' and then
      // continues at 'b'.
      String returnVal = "";
      if (input.Length == 0)
      {
        return returnVal;
      }

      // fast track...
      if (input.IndexOf('&') == (-1))
      {
        // this code avoids garbage creation when no '&' are present
        return input;
      }

      System.Text.StringBuilder result = new System.Text.StringBuilder(input.Length);
      int i;
      String escapeSeq;
      for (i = 0; i < input.Length; i++)
      {
        char ch = input[i];
        if ('&' == ch)
        {
          // Three characters are taken first because lt; and gt; are the shortest forms; amp;,
          // apos; and quot; are cut separately at their own lengths. Any other text after '&'
          // raises XMSCMQ1053 with the three characters that follow it.
          escapeSeq = input.Substring(i + 1, 3);
          if (escapeSeq.Equals(ESC_SEQUENCE_LT.Substring(1)))
          { // "lt;"
            result.Append('<');
            // Adding 3 here and the loop's own increment together move past all four characters of
            // &lt;.
            i = i + 3;
          }
          else if (escapeSeq.Equals(ESC_SEQUENCE_GT.Substring(1)))
          { // "gt;"
            result.Append('>');
            i = i + 3;
          }
          else if (input.Substring(i + 1, 4).Equals(ESC_SEQUENCE_AMP.Substring(1))) // "amp;"
          {
            result.Append("&");
            i = i + 4;
          }
          else if (input.Substring(i + 1, 5).Equals(ESC_SEQUENCE_APOS.Substring(1))) // "apos;"
          {
            result.Append("'");
            i = i + 5;
          }
          else if (input.Substring(i + 1, 5).Equals(ESC_SEQUENCE_QUOT.Substring(1))) // "quot;"
          {
            result.Append('"');
            i = i + 5;
          }
          else
          {
            throw XMSErrUtils.NewException
              (typeof(MessageFormatException), "XMSCMQ1053", new object[] { escapeSeq });
          }
        }
        else
          result.Append(ch);
      }
      returnVal = result.ToString();

      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "ExpandRefs(String)");
      }
      return returnVal;

    }

    /// Formats the output so as to make the string XML compatible by giving back
    /// references for the special characters it contains.
    /// For example, This is "just" test becomes This is &quot;just&quot; test.
    protected void BackReference(StringBuilder sb, string string1)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "BackReference(StringBuilder, String)");
      }

      // Escapes the five XML markup characters and turns each UTF-16 surrogate pair into one
      // numeric reference. All other characters, including a lone low surrogate, are copied
      // unchanged. A high surrogate at the end of the string, or one followed by something other
      // than a low surrogate, raises XMSCMQ1053 with its value in hex.
      for (int i = 0; i < string1.Length; i++)
      {
        char ch = string1[i];
        if ('<' == ch)
        {
          sb.Append(ESC_SEQUENCE_LT);
        }
        else if ('>' == ch)
        {
          sb.Append(ESC_SEQUENCE_GT);
        }
        else if ('&' == ch)
        {
          sb.Append(ESC_SEQUENCE_AMP);
        }
        else if ('"' == ch)
        {
          sb.Append(ESC_SEQUENCE_QUOT);
        }
        else if ('\'' == ch)
        {
          sb.Append(ESC_SEQUENCE_APOS);
        }
        else if ((0xd800 <= ch) && (ch < 0xdc00))
        {
          int c2 = 0;
          if (i + 1 >= string1.Length)
          {
            throw XMSErrUtils.NewException
              (typeof(XMSException),
               "XMSCMQ1053",
              new object[] { Convert.ToString(ch, 16) + " ?" });
          }
          else
          {
            // The pre-increment consumes the low surrogate, so the loop does not visit it again.
            c2 = string1[++i];
            if ((c2 < 0xdc00) || (0xe000 <= c2))
            {
              throw XMSErrUtils.NewException
                (typeof(XMSException),
                "XMSCMQ1053",
                new object[] { Convert.ToString(ch, 16) + " ?" });
            }
          }

          // Rebuilds one code point from a UTF-16 surrogate pair: (high - 0xD800) shifted left 10,
          // plus (low - 0xDC00), plus 0x10000. For example, 0xD83D 0xDE00 gives (0x3D << 10) +
          // 0x200 + 0x10000 = 0x1F600, written as "&#x1f600;".
          c2 = ((((ch - 0xd800) << 10) + (c2 - 0xdc00)) + 0x10000);
          sb.Append("&#x"); //append ampersand, 'hash', and 'x'
          sb.Append(Convert.ToString(c2, 16));
          sb.Append(";"); // semicolon goes here
        }
        else
        {
          sb.Append(ch);
        }
      }

      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "BackReference(StringBuilder, String)");
      }
    }

    /// Parses the MCD folder and creates the message of the class it describes.
    /// s: a string that contains the mcd folder
    /// fbClass: fallback class
    /// forcedMessageClass: the forced class of the message based on the receive type; could be null.
    internal static WmqMessage ParseMcdFolder(String s, String fbClass, String forcedMessageClass)
    {
      // Works in two stages. First, an exact match against the canned forms that GetMcdFolder
      // produces creates the message at once. Anything else is split into tokens and scanned
      // element by element to find the class, the parts of the JMS type and whether the body is
      // nil. fbClass is used only when Msd names an unknown domain. A non-null forcedMessageClass
      // skips the canned forms and keeps Msd from choosing the class.
      WmqMessage retMsg = null;
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "ParseMcdFolder(String, String, String)");
      }

      try
      {
        // Basic error checking for the folder content

        if ((s == null) || (s == ""))
        {
          throw XMSErrUtils.NewException
            (typeof(XMSException),
            "NULL_ARGUMENT_CWSMQ0282",
            new object[] { "input", "ParseFolderMcd(WmqSession, string, string)" });
        }

        // An mcd folder with no content is rejected, because the class cannot be chosen without an
        // Msd element.
        if (s == FOLDER_MCD_EMPTY)
        {
          throw XMSErrUtils.NewException
            (typeof(XMSException),
            "EMPTY_FOLDER_MSG_FORMAT_CWSMQ0281",
            new object[] { "ParseFolderMcd(WmqSession, string, string)" });
        }

        // The input is trimmed before the tag checks, so padding around the folder does not count
        // as malformed.
        s = s.Trim();
        if (!s.StartsWith(FOLDER_MCD_START))
        {
          throw XMSErrUtils.NewException
            (typeof(XMSException),
            "MALFORMED_FOLDER_CWSMQ0286",
            new object[] { s, "ParseFolderMcd(WmqSession, string, string)" });
        }

        if (!s.EndsWith(FOLDER_MCD_END))
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "PMR - 39890,130,846 - Added code to parse folder end tag correctly");
          }

          // Anything after the last </mcd> is cut off. For <mcd>...</mcd>xyz of length L,
          // end_folder is L - 9 and remainder is L - (L - 9 + 6) = 3. The Substring therefore
          // keeps the first L - 3 characters, ending exactly at </mcd>.
          int end_folder = s.LastIndexOf(FOLDER_MCD_END, System.StringComparison.CurrentCulture);
          if (end_folder < 0)
          {
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "ParseMcdFolder() : Mcd folder string is null. Throwing exception...");
            }
            throw XMSErrUtils.NewException
              (typeof(XMSException),
              "NULL_FOLDER_MSG_FORMAT_CWSMQ0280",
              new object[] { "ParseMcdFolder(string,string,string)" });
          }

          int folderLength = s.Length;
          if (folderLength > end_folder)
          {
            int remainder = folderLength - (end_folder + FOLDER_MCD_END.Length);
            s = s.Substring(0, folderLength - remainder);
          }
        }

        if (forcedMessageClass == null)
        {
          // Fast path: the folder matches one of the well known forms exactly
          bool isMessageTypeSet = false;
          // Canned forms are compared as whole strings, so extra spacing or an extra element
          // between the tags sends the folder to the token scan below.
          String msgType = s.Trim();
          if (msgType.Equals(MCD_CLASS_TEXT))
          {
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "ParseMcdFolder(),Message Type = " + MCD_CLASS_TEXT);
            }
            retMsg = new WmqTextMessage();
            // A text message found this way has a body, so the null flag is cleared; the two
            // nil-body forms below set it instead.
            retMsg.isNullMessage = false;
            isMessageTypeSet = true;

          }
          else if (msgType.Equals(MCD_CLASS_BYTES))
          {
            Tr.Debug(tc, "ParseMcdFolder(),Message Type = " + MCD_CLASS_BYTES);
            retMsg = new WmqBytesMessage();
            isMessageTypeSet = true;
          }
          else if (msgType.Equals(MCD_CLASS_NONE))
          {
            Tr.Debug(tc, "ParseMcdFolder(),Message Type = " + MCD_CLASS_NONE);
            retMsg = new WmqNullMessage();
            isMessageTypeSet = true;
          }
          else if (msgType.Equals(MCD_CLASS_MAP))
          {
            Tr.Debug(tc, "ParseMcdFolder(),Message Type = " + MCD_CLASS_MAP);
            retMsg = new WmqMapMessage();
            isMessageTypeSet = true;
          }
          else if (msgType.Equals(MCD_CLASS_STREAM))
          {
            Tr.Debug(tc, "ParseMcdFolder(),Message Type = " + MCD_CLASS_STREAM);
            retMsg = new WmqStreamMessage();
            isMessageTypeSet = true;
          }
          else if (msgType.Equals(MCD_CLASS_OBJECT))
          {
            Tr.Debug(tc, "ParseMcdFolder(),Message Type = " + MCD_CLASS_OBJECT);
            retMsg = new WmqObjectMessage();
            isMessageTypeSet = true;
          }
          else if (msgType.Equals(MCD_CLASS_TEXT_NULL_MSG))
          {
            Tr.Debug(tc, "ParseMcdFolder(),Message Type = " + MCD_CLASS_TEXT_NULL_MSG);
            retMsg = new WmqTextMessage();
            // Both quote styles of the nil msgbody are accepted, so a folder written with either
            // form yields a text message flagged as having a null body.
            retMsg.isNullMessage = true;
            isMessageTypeSet = true;
          }
          else if (msgType.Equals(MCD_CLASS_TEXT_NULL_MSG_SINGLE_QUOTES))
          {
            Tr.Debug(tc, "ParseMcdFolder(),Message Type = " + MCD_CLASS_TEXT_NULL_MSG_SINGLE_QUOTES);
            retMsg = new WmqTextMessage();
            retMsg.isNullMessage = true;
            isMessageTypeSet = true;
          }

          if (isMessageTypeSet)
          {
            // No more parsing is needed for this folder
            return retMsg;
          }
        } // if(forcedMessageClass==null)

        #region guess_body_type
        // Parts of the JMS type collected during the scan. Null means the element was absent and
        // "" means it was present but empty; this decides which slashes are added when JMSType is
        // rebuilt below.
        String jmsTypeFromType = null;
        String jmsTypeFromDomain = null;
        String jmsTypeFromSet = null;
        String jmsTypeFromFormat = null;
        bool isBodySpecifiedAsEmpty = false;

        char[] delimiters = { '<', '>' };
        // Splitting on both angle brackets turns <mcd><Msd>mybiz</Msd><Type>t</Type></mcd> into
        // mcd, Msd, mybiz, /Msd, Type, t, /Type and /mcd. Attributes stay inside their tag token,
        // as in msgbody xsi:nil='true'. Empty pieces are removed, so an empty element yields its
        // name followed directly by its closing token.
        String[] folderElements = s.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
        IEnumerator iter = folderElements.GetEnumerator();

        // Move to first element in the enumeration
        iter.MoveNext();

        // "<mcd>"
        String strtok = iter.Current.ToString();
        // The first token must be mcd; if it is not, ThrowBadRFH2Exception, which always throws,
        // reports it.
        if (!strtok.Equals(FOLDER_MCD_NAME))
        {
          ThrowBadRFH2Exception((String)iter.Current);
        }
        // Each failed MoveNext reports a truncated folder through ThrowNullElementException.
        // Because that method always throws, the code after it never runs with a stale token.
        if (!iter.MoveNext())
        {
          ThrowNullElementException(new object[] { folderElements });
        }

        // Get the next element
        String nextStrtok = (String)iter.Current;

        // Forms handled here include
        // 1. <mcd><Msd>jms_text</Msd></mcd>
        // 2. <mcd><Msd>jms_none</Msd><msgbody>...</msgbody></mcd>

        while (!(nextStrtok.Equals("/" + FOLDER_MCD_NAME)))
        {
          // Each pass starts with nextStrtok holding an element name and strmshTemp holding the
          // token after it: the element's text, or its closing tag when the element is empty. The
          // pass then reads the closing token and moves nextStrtok to the next element name. For
          // the example above: Msd with mybiz, closing /Msd, next Type; then Type with t, closing
          // /Type, next /mcd, which ends the loop.
          bool hasEmptyInnerFolder = false;
          bool isMessageBody = false;
          String closingStrtok;
          if (!iter.MoveNext())
          {
            ThrowNullElementException(new object[] { folderElements });
          }

          String strmshTemp = (String)iter.Current;

          // Obtain body info for key folders
          if (nextStrtok.StartsWith("msgbody"))
          {
            // The body's content is not read here. The scan only records whether the tag carries
            // xsi:nil, in either quote style.
            isMessageBody = true;

            // Check if message body is explicitly null, e.g.
            // <mcd><Msd>jms_text</Msd><msgbody xsi:nil='true'></msgbody></mcd>
            if (nextStrtok.IndexOf("xsi:nil=\"true\"") != -1)
            {
              isBodySpecifiedAsEmpty = true;
            }
            if (nextStrtok.IndexOf("xsi:nil='true'") != -1)
            {
              isBodySpecifiedAsEmpty = true;
            }
          }

          // Obtain physical class
          else if (nextStrtok.Equals(PROP_MSD_NAME))
          {
            // Msd normally chooses the class, by comparing against the WmqMessage class names. A
            // value that matches none of them is kept as the domain part of JMSType, and the
            // message falls back to fbClass.
            if (forcedMessageClass == null)
            {
              if (strmshTemp.Equals(WmqMessage.CLASS_NONE))
              {
                retMsg = new WmqNullMessage();
                if (tc.DebugEnabled)
                {
                  Tr.Debug(tc, "Found MessageType to be " + WmqMessage.CLASS_NONE);
                }
              }

              else if (strmshTemp.Equals(WmqMessage.CLASS_TEXT))
              {
                retMsg = new WmqTextMessage();
                retMsg.isNullMessage = false;
                if (tc.DebugEnabled)
                {
                  Tr.Debug(tc, "Found MessageType to be " + WmqMessage.CLASS_TEXT);
                }
              }

              else if (strmshTemp.Equals(WmqMessage.CLASS_BYTES))
              {
                retMsg = new WmqBytesMessage();
                if (tc.DebugEnabled)
                {
                  Tr.Debug(tc, "Found MessageType to be " + WmqMessage.CLASS_BYTES);
                }
              }

              else if (strmshTemp.Equals(WmqMessage.CLASS_MAP))
              {
                retMsg = new WmqMapMessage();
                if (tc.DebugEnabled)
                {
                  Tr.Debug(tc, "Found MessageType to be " + WmqMessage.CLASS_MAP);
                }
              }

              else if (strmshTemp.Equals(WmqMessage.CLASS_STREAM))
              {
                retMsg = new WmqStreamMessage();
                if (tc.DebugEnabled)
                {
                  Tr.Debug(tc, "Found MessageType to be " + WmqMessage.CLASS_STREAM);
                }
              }

              else if (strmshTemp.Equals(WmqMessage.CLASS_OBJECT))
              {
                retMsg = new WmqObjectMessage();
                if (tc.DebugEnabled)
                {
                  Tr.Debug(tc, "Found MessageType to be " + WmqMessage.CLASS_OBJECT);
                }
              }

              else
              {
                // Unknown domain: keep it for the JMS type and use the fallback class
                jmsTypeFromDomain = strmshTemp;
                // The fallback covers only text and bytes. Any other fbClass, including null,
                // makes the folder invalid.
                if (fbClass == WmqMessage.CLASS_TEXT)
                {
                  retMsg = new WmqTextMessage();
                  retMsg.isNullMessage = false;
                  if (tc.DebugEnabled)
                  {
                    Tr.Debug(tc, "Found MessageType to be " + WmqMessage.CLASS_TEXT);
                  }
                }
                else if (fbClass == WmqMessage.CLASS_BYTES)
                {
                  retMsg = new WmqBytesMessage();
                  if (tc.DebugEnabled)
                  {
                    Tr.Debug(tc, "Found MessageType to be " + WmqMessage.CLASS_BYTES);
                  }
                }
                else
                {
                  ThrowBadRFH2Exception((String)iter.Current);
                }
              }
            }
            else
            {
              // class is forced
              if (forcedMessageClass.Equals(WmqMessage.CLASS_BYTES))
              {
                // When the class is forced, this branch creates a message only for bytes, and the
                // Msd value itself is ignored.
                retMsg = new WmqBytesMessage();
              }
            }
          }

          //Physical DataType
          else if (nextStrtok.Equals(PROP_TYPE_NAME))
          {
            // An empty <Type></Type> appears as the name followed directly by /Type. The part is
            // recorded as empty, and the closing tag counts as already consumed.
            if (strmshTemp.Equals(("/" + PROP_TYPE_NAME)))
            {
              jmsTypeFromType = "";
              hasEmptyInnerFolder = true;
            }
            else
            {
              jmsTypeFromType = strmshTemp;
            }
          }
          //Set
          else if (nextStrtok.Equals(PROP_SET_NAME))
          {
            // Handles an empty element the same way as Type does, for the Set part.
            if (strmshTemp.Equals("/" + PROP_SET_NAME))
            {
              jmsTypeFromSet = "";
              hasEmptyInnerFolder = true;
            }
            else
            {
              jmsTypeFromSet = strmshTemp;
            }
          }
          //Format
          else if (nextStrtok.Equals(PROP_FMT_NAME))
          {
            // Handles an empty element the same way as Type does, for the Fmt part that later
            // becomes ?format= in JMSType.
            if (strmshTemp.Equals(("/" + PROP_FMT_NAME)))
            {
              jmsTypeFromFormat = "";
              hasEmptyInnerFolder = true;
            }
            else
            {
              jmsTypeFromFormat = strmshTemp;
            }
          }

          if (isMessageBody)
          {
            // A self-closing msgbody token ends in '/', so the token after it is taken as the
            // closing token. An empty msgbody is followed by /msgbody, so one more token is read.
            // A body with content needs one more read to reach its closing tag.
            if (nextStrtok[nextStrtok.Length - 1] == '/')
            {
              hasEmptyInnerFolder = true;
              closingStrtok = strmshTemp;
            }
            else if (strmshTemp.Equals("/msgbody"))
            {
              hasEmptyInnerFolder = true;
              if (!iter.MoveNext())
              {
                ThrowNullElementException(new object[] { folderElements });
              }
              closingStrtok = (String)iter.Current;
            }
            else
            {
              if (!iter.MoveNext())
              {
                ThrowNullElementException(new object[] { folderElements });
              }
              closingStrtok = (String)iter.Current;
            }
          }
          else
          {
            if (!iter.MoveNext())
            {
              ThrowNullElementException(new object[] { folderElements });
            }
            closingStrtok = (String)iter.Current;
          }

          // Validating that the following RFH2 token is a closing tag
          if (hasEmptyInnerFolder)
          {
            // After an empty element, the token in closingStrtok is compared with the Type, Set
            // and Fmt end tags minus their leading '<'. Only on such a match is that token stepped
            // over before the next name is read.
            if (closingStrtok.Equals(PROP_TYPE_END.Substring(1)) ||
              closingStrtok.Equals(PROP_SET_END.Substring(1)) ||
              closingStrtok.Equals(PROP_FMT_END.Substring(1)))
            {
              if (closingStrtok.Equals(PROP_TYPE_END.Substring(1)))
              {
                jmsTypeFromType = strmshTemp;
              }
              else if (closingStrtok.Equals(PROP_SET_END.Substring(1)))
              {
                jmsTypeFromSet = strmshTemp;
              }
              else if (closingStrtok.Equals(PROP_FMT_END.Substring(1)))
              {
                jmsTypeFromFormat = strmshTemp;
              }

              if (!iter.MoveNext())
              {
                ThrowNullElementException(new object[] { folderElements });
              }

              nextStrtok = (String)iter.Current;
            }
            else
            {
              // Otherwise the token already read becomes the next element name, so nothing is
              // skipped after an empty element.
              nextStrtok = closingStrtok;
            }
          }
          else
          {
            // A non-empty element must be followed by a closing token; anything else is a
            // malformed folder.
            if (closingStrtok[0] != '/')
            {
              WmqRFH2FolderParser.ThrowBadRFH2Exception();
            }

            if (!iter.MoveNext())
            {
              ThrowNullElementException(new object[] { folderElements });
            }

            nextStrtok = (String)iter.Current;
          }
        }// end of while loop signifying end of mcd parsing

        //Fill in the JMS Type
        if (jmsTypeFromDomain != null)
        {

          // JMSType is rebuilt as MCD_URI_PREFIX, then the domain, then /set, /type and ?format=.
          // With no set, the type gets two slashes: domain mybiz and type t give the prefix
          // followed by mybiz//t, while adding set s gives mybiz/s/t. A format f appends
          // ?format=f.
          StringBuilder sb = new StringBuilder();
          sb.Append(MCD_URI_PREFIX);
          sb.Append(jmsTypeFromDomain);

          if (jmsTypeFromSet != null)
          {
            sb.Append('/');
            sb.Append(jmsTypeFromSet);
          }
          if (jmsTypeFromType != null)
          {
            if (jmsTypeFromSet == null)
            {
              sb.Append('/');
            }
            sb.Append('/');
            sb.Append(jmsTypeFromType);
          }

          if (jmsTypeFromFormat != null)
          {
            sb.Append("?format=");
            sb.Append(jmsTypeFromFormat);
          }
          retMsg.JMSType = sb.ToString();
        }
        else if (jmsTypeFromType != null)
        {
          // Without a custom domain, a Type element alone becomes JMSType, with XML references
          // expanded through the string path of DeformatTypedElement.
          retMsg.JMSType = (String)retMsg.DeformatTypedElement(RFH2_DT_STRING, jmsTypeFromType);
        }

        // If MCD says the body is null then it is a null message. Indicate that.
        retMsg.isNullMessage = isBodySpecifiedAsEmpty;
        return retMsg;
        #endregion guess_body_type
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "ParseMcfFolder(String,String,String)");
        }

      }// end try
    }

    /// Parses the JMS folder
    /// input: a string that contains the jms folder
    /// persistenceFromMD: whether persistence is taken from the MD
    internal void ParseJmsFolder(String input, bool persistenceFromMD)
    {
      // Reads the jms folder into header fields and JMSX properties in two steps. The XML loop
      // only records values and presence flags, and the assignments happen after the reader is
      // closed. An element set to nil still counts as present, so it clears its field to null or
      // 0, while an absent element leaves the current value as it is.
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "ParseFolderJms(String,bool)");
      }

      try
      {
        // Basic error checking
        if ((input == null) || (input == ""))
        {
          throw XMSErrUtils.NewException
            (typeof(XMSException),
            "NULL_ARGUMENT_CWSMQ0282",
            new object[] { "input", "ParseFolderJms(string, bool)" },
            null, this);
        }

        // The input is trimmed before the empty check, so <jms></jms> with spaces around it
        // returns early without changing the header.
        input = input.Trim();
        if (input == FOLDER_JMS_EMPTY)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "Found Empty JMS folder !!!,Folder content = " + input +
              ". No Point in processing further, just do early return");
          }
          return;
        }

        input = input.Trim();
        if (!input.StartsWith(FOLDER_JMS_START))
        {
          throw XMSErrUtils.NewException
            (typeof(XMSException),
            "MALFORMED_FOLDER_CWSMQ0286",
            new object[] { input, "ParseFolderJms(string, bool)" },
            null, this);
        }

        if (!input.EndsWith(FOLDER_JMS_END))
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "PMR - 39890,130,846 - Added code to parse folder end tag correctly");
          }

          // Cuts the tail in the same way as ParseMcdFolder: text after the last </jms> is
          // dropped, and a folder with no </jms> at all is rejected.
          int end_folder = input.LastIndexOf(FOLDER_JMS_END, System.StringComparison.CurrentCulture);
          if (end_folder < 0)
          {
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "ParseJmsFolder() : Jms folder string is null. Throwing exception...");
            }
            throw XMSErrUtils.NewException
              (typeof(XMSException),
              "NULL_FOLDER_MSG_FORMAT_CWSMQ0280",
              new object[] { "ParseJmsFolder(string)" },
              null, this);
          }

          int folderLength = input.Length;
          if (folderLength > end_folder)
          {
            int remainder = folderLength - (end_folder + FOLDER_JMS_END.Length);
            input = input.Substring(0, folderLength - remainder);
          }
        }

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "ParseFolderJms() : folder as string = " + input);
        }

        // Initialize        
        XmlTextReader tr = CreateXmlTextReader(input);
        String elementName = null;
        Object elementValue = null;
        Object dst = null;
        Object rto = null;
        long tms = 0;
        long exp = 0;
        String cid = null;
        int pri = 0;
        int dlv = 0;
        String groupId = null;
        int seq = 0;
        String uci = null;
        bool dstPresent = false;
        bool rtoPresent = false;
        bool tmsPresent = false;
        bool expPresent = false;
        bool cidPresent = false;
        bool priPresent = false;
        bool dlvPresent = false;
        bool groupIdPresent = false;
        bool seqPresent = false;
        bool uciPresent = false;

        // CreateXmlTextReader wraps the folder in an outer element, so the wrapper is at depth 0,
        // <jms> at depth 1 and each property at depth 2. Elements nested deeper are passed over by
        // this check.
        while (tr.Read())
        {
          if (tr.NodeType == XmlNodeType.Element && tr.Depth == 2)
          { // its a one-level prop
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "ParseFolderJms() : Entering element node = " + tr.Name);
            }

            // Get the next element value
            elementValue = ProcessXmlTextReaderNode(tr, out elementName);

            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "ParseFolderJms() : Processed element node = " + elementName);
              if (elementValue != null)
              {
                Tr.Debug(tc, "ParseFolderUsr() : Processed element value = ["
                  + elementValue + "]");
              }
              else
              {
                Tr.Debug(tc, "ParseFolderUsr() : Processed element value = <null>");
              }
            }

            // Is it a jms prop we specifically recognize
            switch (elementName)
            {
              // Values arrive typed by ProcessXmlTextReaderNode. Dst is written by GetJmsFolder
              // without a dt attribute, so it comes back as a string, and Convert turns each value
              // into the target type.
              case PROP_DESTINATION_NAME:
                dstPresent = true;
                dst = (elementValue != null) ? Convert.ToString(elementValue) : null;
                break;

              case PROP_REPLYTO_NAME:
                rtoPresent = true;
                rto = (elementValue != null) ? Convert.ToString(elementValue) : null;
                break;

              case PROP_TIMESTAMP_NAME:
                tmsPresent = true;
                // Tms and Exp are converted to long, and a nil element gives 0. Convert.ToInt64
                // parses a string such as "1700" and throws FormatException on non-numeric text;
                // that exception reaches the catch below.
                tms = (elementValue != null) ? Convert.ToInt64(elementValue) : 0;
                break;

              case PROP_EXPIRATION_NAME:
                expPresent = true;
                exp = (elementValue != null) ? Convert.ToInt64(elementValue) : 0;
                break;

              case PROP_CORRELATIONID_NAME:
                cidPresent = true;
                cid = (elementValue != null) ? Convert.ToString(elementValue) : null;
                break;

              case PROP_PRIORITY_NAME:
                priPresent = true;
                pri = (elementValue != null) ? Convert.ToInt32(elementValue) : 0;
                break;

              case PROP_DELIVERYMODE_NAME:
                dlvPresent = true;
                dlv = (elementValue != null) ? Convert.ToInt32(elementValue) : 0;
                break;

              case PROP_GROUPID_NAME:
                groupIdPresent = true;
                groupId = (elementValue != null) ? Convert.ToString(elementValue) : null;
                break;

              case PROP_GROUPSEQ_NAME:
                seqPresent = true;
                seq = (elementValue != null) ? Convert.ToInt32(elementValue) : 0;
                break;

              case PROP_CONNID_NAME:
                uciPresent = true;
                if (elementValue != null)
                {
                  StringBuilder b = new StringBuilder();
                  // Uci arrives as a byte[] when it carries dt='bin.hex', as GetJmsFolder writes
                  // it, and is turned back into a hex string. A nil Uci stores an empty string.
                  IBM.XMS.Util.BinToHex.Convert((byte[])elementValue, 0, ((byte[])elementValue).Length, b);
                  uci = b.ToString();
                }
                else
                {
                  uci = String.Empty;
                }
                break;
            }
          }
        } // end while
        // The header is changed only after the whole folder has been read, so a malformed element
        // leaves every field as it was.
        if (tr != null)
        {
          tr.Close();
        }

        // Set jms property in MD

        if (dstPresent)
        {
          JMSDestinationAsString = (String)dst;
        }
        else
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "ParseFolderJms() : Did not find Dst property in jms folder");
          }
        }

        if (rtoPresent)
        {
          JMSReplyToAsString = (String)rto;
        }
        else
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "ParseFolderJms() : Did not find Rto property in jms folder");
          }
        }

        if (tmsPresent)
        {
          JMSTimestamp = tms;
        }
        else
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "ParseFolderJms() : Did not find Tms property in jms folder");
          }
        }

        if (expPresent)
        {
          JMSExpiration = exp;
        }
        else
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "ParseFolderJms() : Did not find Exp property in jms folder");
          }
        }

        if (cidPresent)
        {
          JMSCorrelationID = cid;
        }
        else
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "ParseFolderJms() : Did not find Cid property in jms folder");
          }
        }

        if (priPresent)
        {
          JMSPriority = pri;
        }
        else
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "ParseFolderJms() : Did not find Pri property in jms folder");
          }
        }

        if (dlvPresent)
        {
          // When persistence comes from the MD, the MD value wins and Dlv is only traced.
          // Otherwise Dlv maps the two XMSC delivery constants to Persistence 0 and 1, and any
          // other number is ignored.
          if (persistenceFromMD)
          {
            // Persistence is taken from the MD, the Dlv value is ignored
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "ParseFolderJms() : Dlv property exists in jms folder, " +
                "but being ignored since persistenceFromMD is true");
            }
          }
          else
          {
            // set the persistence based on deliveryMode
            if (dlv == XMSC.DELIVERY_NOT_PERSISTENT)
            {
              Persistence = 0;
            }
            else if (dlv == XMSC.DELIVERY_PERSISTENT)
            {
              Persistence = 1;
            }
            else
            {
              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "ParseFolderJms() : Dlv property exists in jms folder, " +
                  "but being ignored since value is unexpected. value = " + dlv);
              }
            }
          }
        }
        else
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "ParseFolderJms() : Did not find Dlv property in jms folder");
          }
        }

        if (groupIdPresent)
        {
          // The group id and sequence are stored as JMSX properties, not header fields;
          // GetJmsFolder reads them back from the same property names.
          SetObjectProperty("JMSXGroupID", groupId);
        }
        else
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "ParseFolderJms() : Did not find Gid property in jms folder");
          }
        }

        if (seqPresent)
        {
          SetObjectProperty("JMSXGroupSeq", seq);
        }
        else
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "ParseFolderJms() : Did not find Seq property in jms folder");
          }
        }

        if (uciPresent)
        {
          // Stored as the hex string built above; GetJmsFolder writes this string back into a
          // bin.hex Uci element.
          SetObjectProperty("JMS_IBM_ConnectionID", uci);
        }
        else
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "ParseFolderJms() : Did not find Uci property in jms folder");
          }
        }
      }
      catch (Exception e)
      {
        if (tc.DebugEnabled)
        {
          Tr.Exception(tc, e);
        }
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "ParseFolderJms() via Exception");
        }

        throw e;
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "ParseFolderJms()");
        }
      }
    }

    /// Processes the node in the text reader
    protected static Object ProcessXmlTextReaderNode(XmlTextReader tr, out String elementName)
    {
      return ProcessXmlTextReaderNode(tr, out elementName, false);
    }

    /// Processes the node in the text reader and returns its typed value
    /// tr: the text reader object associated with a text input
    /// elementName: the element name
    /// newStyle: is it a strictly nested style user property folder
    protected static Object ProcessXmlTextReaderNode(XmlTextReader tr, out String elementName, bool newStyle)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "ProcessXmlTextReaderNode()");
      }

      try
      {
        Object objVal;
        string element = null;
        string dataType = null;
        string isNull = null;
        string nameValue = null;

        // The element name comes from the reader, but a name attribute replaces it when present.
        // For example, <p name='my.prop' dt='i4'>3</p> yields the name my.prop and the Int32 value
        // 3.
        elementName = tr.Name;

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "ProcessXmlTextReaderNode() : Processing element = " + elementName);
        }

        // Decipher attributes
        if (tr.AttributeCount > 0)
        {
          // Get datatype
          dataType = tr.GetAttribute("dt");
          if (dataType != null && tc.DebugEnabled)
          {
            Tr.Debug(tc, "ProcessXmlTextReaderNode() : Found dt attribute, value = " + dataType);
          }

          // Get null val. Here, tag is of the form xsi:nil=\"true\"
          isNull = tr.GetAttribute("nil", "xsi_explicitns");
          if (isNull != null && tc.DebugEnabled)
          {
            Tr.Debug(tc, "ProcessXmlTextReaderNode() : Found xsi:nil, value = " + isNull);
          }

          nameValue = tr.GetAttribute("name");
          if (nameValue != null)
          {

            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "ProcessXmlTextReaderNode() : Found name attribute, value = " + nameValue);
            }

            elementName = nameValue;

            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "ProcessXmlTextReaderNode() : New element name = " + elementName);
            }
          }
        } // end decipher attributes

        // The nil lookup works only because CreateXmlTextReader renamed xsi:nil to a prefix bound
        // to the xsi_explicitns namespace. An element marked nil returns null without its text
        // being read.
        if ((isNull != null) && (isNull == "true"))
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "ProcessXmlTextReaderNode() : Element explicitly set to null using xsi:nil");
          }
          if (tc.EntryEnabled)
          {
            Tr.Exit(tc, "ProcessXmlTextReaderNode()");
          }

          return null;
        }
        else
        {
          // A missing dt means string, which matches FormatElement writing strings without one.
          if (dataType == null)
          {
            dataType = DT_ATTR_STRING;
          }

          // We need to read begin tag before obtaining its value
          tr.Read();

          // After the Read, the reader is on the element's text node. For <a></a> it is on the end
          // tag instead, whose Value is empty, so a string element with no text yields "".
          element = tr.Value;

          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "ProcessXmlTextReaderNode() : Element value as string = " + element);
          }

          //Obtain strongly typed object from string representation
          try
          {
            // Each dt name maps to one .NET type: i1 to sbyte, i2 to short, i4 to int, both i8 and
            // int to long, r4 to float, r8 to double, char to char and bin.hex to byte[].
            // Floating-point values use the invariant culture, as FormatElement does when writing
            // them.
            switch (dataType)
            {
              case DT_ATTR_STRING:
                objVal = element;
                break;

              case DT_ATTR_INT:
                objVal = Convert.ToInt32(element);
                break;

              case DT_ATTR_SHORT:
                objVal = Convert.ToInt16(element);
                break;

              case DT_ATTR_BYTE:
                objVal = Convert.ToSByte(element);
                break;

              case DT_ATTR_LONG:
              case DT_ATTR_INT_ANY:
                objVal = Convert.ToInt64(element);
                break;

              case DT_ATTR_FLOAT:
                objVal = Convert.ToSingle(element, System.Globalization.CultureInfo.InvariantCulture);
                break;

              case DT_ATTR_DOUBLE:
                objVal = Convert.ToDouble(element, System.Globalization.CultureInfo.InvariantCulture);
                break;

              case DT_ATTR_BYTEARRAY:
                if (element.Length == 0)
                {
                  objVal = new byte[0];
                }
                else
                {
                  try
                  {
                    objVal = HexToBin(element, 0);
                  }
                  catch (Exception e)
                  {
                    if (tc.DebugEnabled)
                    {
                      Tr.Debug(tc, "ProcessXmlTextReaderNode() : Failed to convert hex string to byte[], hex string = " + element);
                    }
                    throw e;
                  }
                }
                break;

              case DT_ATTR_BOOL:
                // Only 1 and 0 are accepted; other text, such as true, raises
                // CONVERT_BOOLEAN_CWSMQ0289.
                if (element == "1")
                {
                  objVal = true;
                }
                else if (element == "0")
                {
                  objVal = false;
                }
                else
                {
                  throw XMSErrUtils.NewException(typeof(MessageFormatException), "CONVERT_BOOLEAN_CWSMQ0289", new object[] { element });
                }
                break;

              case DT_ATTR_CHAR:
                // Convert.ToChar needs exactly one character. XmlTextReader has already expanded
                // XML references in the text, so &lt; arrives as '<' without a call to ExpandRefs.
                objVal = Convert.ToChar(element);
                break;

              default:
                // An unknown dt name raises INVALID_PROPERTY_TYPE_CWSMQ0288, which the catch below
                // traces and rethrows like any conversion failure.
                throw XMSErrUtils.NewException(typeof(MessageFormatException), "INVALID_PROPERTY_TYPE_CWSMQ0288", new object[] { dataType, "ProcessXmlTextReaderNode(XmlTextReader, string, bool)" });
            }
          }
          catch (Exception e)
          {
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "ProcessXmlTextReaderNode() : Could not convert [" + element + "] to desired type " + dataType);
            }
            throw e;
          }
        }

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "ProcessXmlTextReaderNode() : Non-null result. Type = " + objVal.GetType() + " and value = [" + objVal + "]");
        }

        return objVal;

      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "ProcessXmlTextReaderNode()");
        }
      }

    }

    /// Escapes the XML special characters of the input into the output
    private static void EscapeXMLChars(StringBuilder output, string input)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "EscapeXMLChars()");
      }

      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "EscapeXMLChars() : Input string = " + input);
      }

      // Rejects null arguments first, then escapes in the same way as BackReference but reports
      // surrogate errors with its own codes. A high surrogate at the end gives
      // UTF16_CONV_PARTIAL_CWSMQ0290, and a bad pair gives UTF16_CONV_CWSMQ0291 with both values
      // in hex.
      if (output == null)
      {
        throw XMSErrUtils.NewException
          (typeof(XMSException),
          "NULL_ARGUMENT_CWSMQ0282",
          new object[] { "output", "EscapeXMLChars(StringBuilder, string)" });
      }

      if (input == null)
      {
        throw XMSErrUtils.NewException
          (typeof(XMSException),
          "NULL_ARGUMENT_CWSMQ0282",
          new object[] { "input", "EscapeXMLChars(StringBuilder, string)" });
      }

      char[] chars = input.ToCharArray();

      for (int i = 0; i < chars.Length; i++)
      {
        char ch = chars[i];
        if ('<' == ch)
        {
          output.Append(ESC_SEQUENCE_LT);
        }
        else if ('>' == ch)
        {
          output.Append(ESC_SEQUENCE_GT);
        }
        else if ('&' == ch)
        {
          output.Append(ESC_SEQUENCE_AMP);
        }
        else if ('"' == ch)
        {
          output.Append(ESC_SEQUENCE_QUOT);
        }
        else if ('\'' == ch)
        {
          output.Append(ESC_SEQUENCE_APOS);
        }

        // If this is a high surrogate char, combine it with the low surrogate
        else if ((0xd800 <= ch) && (ch < 0xdc00))
        {
          if (i + 1 >= chars.Length)
          {
            string re = Utils.IntToHex(ch) + " ?";
            throw XMSErrUtils.NewException
              (typeof(XMSException),
              "UTF16_CONV_PARTIAL_CWSMQ0290",
              new object[] { re });
          }
          i++;
          int remainder = chars[i];
          if ((remainder < 0xdc00) || (0xe000 <= remainder))
          { // see if surrogate low
            string re = Utils.IntToHex(ch) + " " + Utils.IntToHex(remainder);
            throw XMSErrUtils.NewException
              (typeof(XMSException),
              "UTF16_CONV_CWSMQ0291",
              new object[] { re });
          }
          // Combines the pair into one code point as BackReference does. The smallest pair, 0xD800
          // followed by 0xDC00, gives 0x10000.
          remainder = ((((ch - 0xd800) << 10) + (remainder - 0xdc00)) + 0x10000);

          output.Append("&#x"); //append ampersand, 'hash', and 'x'
          // The code point is written as &#x...; so that an XML reader turns it back into the
          // single character.
          output.Append(Utils.IntToHex(remainder));
          output.Append(";"); // semicolon goes here
        }
        else
        {
          // No escaping at all
          output.Append(ch);
        }
      }
      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "EscapeXMLChars()");
      }
    }

    /// Creates an XmlTextReader from a string
    protected static XmlTextReader CreateXmlTextReader(string xml)
    {
      XmlTextReader tr;
      if (xml == null)
      {
        throw XMSErrUtils.NewException
          (typeof(XMSException),
          "NULL_ARGUMENT_CWSMQ0282",
          new object[] { "xml", "CreateXmlTextReader(string)" });
      }

      // When the folder does not declare the xsi prefix, XmlTextReader rejects xsi:nil as an
      // undeclared prefix. Renaming it to xsi_ns and declaring that prefix on a wrapper element
      // makes the text well formed. For <jms><Dst>q</Dst></jms>, the reader sees <xsiwrapper
      // xmlns:xsi_ns="xsi_explicitns"><jms><Dst>q</Dst></jms></xsiwrapper>, which is why the
      // parsers look for properties at depth 2.
      xml = xml.Replace("xsi:nil", "xsi_ns:nil");
      xml = "<xsiwrapper" + " xmlns:xsi_ns=\"xsi_explicitns\"" + ">" + xml + "</xsiwrapper>";

      tr = new XmlTextReader(new System.IO.StringReader(xml));
      // DTD processing is prohibited, so a folder that contains a DOCTYPE makes the reader throw
      // instead of processing it.
      tr.DtdProcessing = DtdProcessing.Prohibit;
      return tr;
    }

    /// Converts a bin.hex string, where two adjoining characters hold one byte, to a byte[]
    internal static byte[] HexToBin(string hex, int start)
    {
      // Reads two characters per byte, starting at start: "0aFF" with start 0 gives 0x0A and 0xFF.
      // An odd number of characters, or a start past the end, fails with
      // INVALID_HEX_STRING_CWSMQ0250. Any pair that is not hex fails with
      // INVALID_HEX_CONVERT_CWSMQ0251.
      int len = hex.Length - start;

      if (len == 0)
      {
        return new byte[0];
      }

      if (len < 0 || len % 2 != 0)
      {
        throw XMSErrUtils.NewException
          (typeof(XMSException),
          "INVALID_HEX_STRING_CWSMQ0250",
          new object[] { hex },
          null, null, tc);
      }

      // This code translates each character pair
      // into the appropriate binary number.
      len /= 2;
      byte[] bin = new byte[len];

      try
      {
        for (int j = 0; j < len; j++)
        {
          String s = hex.Substring((2 * j) + start, 2);
          bin[j] = Convert.ToByte(s, 16);
        }
      }
      catch (Exception)
      {
        throw XMSErrUtils.NewException
          (typeof(XMSException),
          "INVALID_HEX_CONVERT_CWSMQ0251",
          new object[] { hex },
          null, null, tc);

      }
      return bin;
    }

    /// Parses the MQPS folder which contains information for Service AND Broker domain pub/sub
    internal void ParseMQPsFolder(String input)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "ParseMQPsFolder()");
      }

      try
      {
        // A missing mqps folder returns quietly, unlike ParseUsrFolder, which rejects a null or
        // empty input.
        if ((input == null) || (input == ""))
        {

          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "ParseMQPsFolder() : mqext folder string is null. Early return.");
          }

          return;
        }

        input = input.Trim();
        // An empty <mqps></mqps> also returns before any XML is parsed.
        if (input == FOLDER_MQPS_EMPTY)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "ParseFolderUsr() : User folder empty. No user properties exist.");
          }
          return;
        }
        input = input.Trim();
        // Base case checks
        if (!input.StartsWith(FOLDER_MQPS_START))
        {
          throw XMSErrUtils.NewException
            (typeof(XMSException),
            "MALFORMED_FOLDER_CWSMQ0286",
            new object[] { input, "ParseFolderUsr(string)" },
            null, this);
        }

        if (!input.EndsWith(FOLDER_MQPS_END))
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "PMR - 39890,130,846 - Added code to parse folder end tag correctly");
          }

          // Cuts the tail the same way as the other folder parsers, keeping everything up to and
          // including the last </mqps>.
          int end_folder = input.LastIndexOf(FOLDER_MQPS_END, System.StringComparison.CurrentCulture);
          if (end_folder < 0)
          {
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "ParseMQPsFolder() : MQPs folder string is null. Throwing exception...");
            }
            throw XMSErrUtils.NewException
              (typeof(XMSException),
              "NULL_FOLDER_MSG_FORMAT_CWSMQ0280",
              new object[] { "ParseMQPsFolder(string)" },
              null, this);
          }

          int folderLength = input.Length;
          if (folderLength > end_folder)
          {
            int remainder = folderLength - (end_folder + FOLDER_MQPS_END.Length);
            input = input.Substring(0, folderLength - remainder);
          }
        }

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "ParseFolderUsr() : folder as string = " + input);
        }

        // topicPresent records whether a Ret element was seen; only then is JMS_IBM_Retain set,
        // after the loop.
        bool topicPresent = false;
        int retainStamp = 0;

        XmlTextReader tr = CreateXmlTextReader(input);
        String elementName = null;
        Object elementValue = null;

        while (tr.Read())
        {
          if (tr.NodeType == XmlNodeType.Element && tr.Depth == 2)
          { // its a one-level prop
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "ParseFolderUsr() : Entering element node = " + tr.Name);
            }

            // Get the next element value

            elementValue = ProcessXmlTextReaderNode(tr, out elementName);

            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "ParseFolderUsr() : Processed element node = " + elementName);
              if (elementValue != null)
              {
                Tr.Debug(tc, "ParseFolderUsr() : Processed element value = [" + elementValue +
                  "]");
              }
              else
              {
                Tr.Debug(tc, "ParseFolderUsr() : Processed element value = <null>");
              }
            }

            // Ret is converted to int, and a nil element gives 0.
            if (elementName == PROP_RETAIN_NAME)
            {
              topicPresent = true;
              retainStamp = (elementValue != null) ?
                Convert.ToInt32(elementValue) : 0;
            }

            if ((elementName.ToString() == "Top") && (JMSDestinationAsString == null))
            {
              JMSDestinationAsString = "topic://" + elementValue.ToString();
            }
          }
        } // end while
        if (topicPresent)
        {
          SetIntProperty("JMS_IBM_Retain", retainStamp);
        }

        if (tr != null)
        {
          tr.Close();
        }
      }
      catch (Exception e)
      {
        if (tc.DebugEnabled)
        {
          Tr.Exception(tc, e);
        }
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "ParseFolderUsr() via Exception");
        }

        throw e;
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "ParseFolderUsr()");
        }
      }
    }

    /// Parses the usr folder
    internal void ParseUsrFolder(String input)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "ParseFolderUsr()");
      }

      try
      {
        // A null or empty input is an error here. GetUsrFolder produces <usr></usr> rather than
        // nothing for a message with no user properties, and that form returns below without
        // parsing.
        if ((input == null) || (input == ""))
        {
          throw XMSErrUtils.NewException
            (typeof(XMSException),
            "NULL_FOLDER_MSG_FORMAT_CWSMQ0280",
            new object[] { "ParseFolderUsr(string)" },
            null, this);
        }

        input = input.Trim();
        if (input == FOLDER_USR_EMPTY)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "ParseFolderUsr() : User folder empty. No user properties exist.");
          }
          return;
        }
        input = input.Trim();
        // Base case checks
        if (!input.StartsWith(FOLDER_USR_START))
        {
          throw XMSErrUtils.NewException
            (typeof(XMSException),
            "MALFORMED_FOLDER_CWSMQ0286",
            new object[] { input, "ParseFolderUsr(string)" },
            null, this);
        }

        // Cuts the tail the same way as the other folder parsers, keeping everything up to and
        // including the last </usr>.
        if (!input.EndsWith(FOLDER_USR_END))
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "PMR - 39890,130,846 - Added code to parse folder end tag correctly");
          }

          int end_folder = input.LastIndexOf(FOLDER_USR_END, System.StringComparison.CurrentCulture);
          if (end_folder < 0)
          {
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "ParseUsrFolder() : User folder string is null. Throwing exception...");
            }
            throw XMSErrUtils.NewException
              (typeof(XMSException),
              "NULL_FOLDER_MSG_FORMAT_CWSMQ0280",
              new object[] { "ParseUsrFolder(string)" },
              null, this);
          }

          int folderLength = input.Length;
          if (folderLength > end_folder)
          {
            int remainder = folderLength - (end_folder + FOLDER_USR_END.Length);
            input = input.Substring(0, folderLength - remainder);
          }
        }

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "ParseFolderUsr() : folder as string = " + input);
        }

        XmlTextReader tr = CreateXmlTextReader(input);
        String elementName = null;
        Object elementValue = null;

        while (tr.Read())
        {
          // Each depth-2 element becomes a user property. Its name is the element name, or the
          // name attribute when given, and its value is typed from the dt attribute; a nil element
          // stores null.
          if (tr.NodeType == XmlNodeType.Element && tr.Depth == 2)
          { // its a one-level prop
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "ParseFolderUsr() : Entering element node = " + tr.Name);
            }

            // Get the next element value

            elementValue = ProcessXmlTextReaderNode(tr, out elementName);

            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "ParseFolderUsr() : Processed element node = " + elementName);
              if (elementValue != null)
              {
                Tr.Debug(tc, "ParseFolderUsr() : Processed element value = ["
                  + elementValue + "]");
              }
              else
              {
                Tr.Debug(tc, "ParseFolderUsr() : Processed element value = <null>");
              }
            }

            // Set the user property
            SetObjectProperty(elementName, elementValue);
          }
        } // end while

        if (tr != null)
        {
          tr.Close();
        }
      }
      catch (Exception e)
      {
        if (tc.DebugEnabled)
        {
          Tr.Exception(tc, e);
        }
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "ParseFolderUsr() via Exception");
        }

        throw e;
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "ParseFolderUsr()");
        }
      }
    }

    /// Parses the MQExt folder
    internal void ParseMQExtFolder(String input)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "ParseFolderMqext()");
      }

      try
      {

        // An absent mqext folder returns quietly; GetMQExtFolder produces none when neither
        // correlator is set.
        if ((input == null) || (input == ""))
        {

          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "ParseFolderMqext() : mqext folder string is null. Early return.");
          }

          return;
        }

        input = input.Trim();
        input = input.Trim();
        // Base case checks
        if (!input.StartsWith(FOLDER_MQEXT_START))
        {
          throw XMSErrUtils.NewException
            (typeof(XMSException),
            "MALFORMED_FOLDER_CWSMQ0286",
            new object[] { input, "ParseFolderMqext(string)" },
            null, this);
        }

        if (!input.EndsWith(FOLDER_MQEXT_END))
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "PMR - 39890,130,846 - Added code to parse folder end tag correctly");
          }

          int end_folder = input.LastIndexOf(FOLDER_MQEXT_END, System.StringComparison.CurrentCulture);
          if (end_folder < 0)
          {
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "ParseMQExtFolder() : MQExt folder string is null. Throwing exception...");
            }
            throw XMSErrUtils.NewException
              (typeof(XMSException),
              "NULL_FOLDER_MSG_FORMAT_CWSMQ0280",
              new object[] { "ParseMQExtFolder(string)" },
              null, this);
          }

          int folderLength = input.Length;
          if (folderLength > end_folder)
          {
            int remainder = folderLength - (end_folder + FOLDER_MQEXT_END.Length);
            input = input.Substring(0, folderLength - remainder);
          }
        }

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "ParseFolderMqext() : folder as string = " + input);
        }

        XmlTextReader tr = CreateXmlTextReader(input);
        String elementName = null;
        Object elementValue = null;

        while (tr.Read())
        {
          if (tr.NodeType == XmlNodeType.Element && tr.Depth == 2)
          { // its a one-level prop

            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "ParseFolderMqext() : Entering element node = " + tr.Name);
            }

            // Get the next element

            elementValue = ProcessXmlTextReaderNode(tr, out elementName);

            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "ParseFolderMqext() : Processed element node = " + elementName);
              if (elementValue != null)
              {
                Tr.Debug(tc, "ParseFolderMqext() : Processed element value = ["
                  + elementValue + "]");
              }
              else
              {
                Tr.Debug(tc, "ParseFolderMqext() : Processed element value = <null>");
              }
            }

            // Arm and Wrm are set through the correlator properties above, so they land in
            // JMS_IBM_ArmCorrelator and JMS_IBM_RMCorrelator. Convert.ToString turns a nil value
            // into an empty string. Any other element is only traced.
            if (elementName == PROP_ARM_NAME)
            {
              JMSIBMArmCorrelator = Convert.ToString(elementValue);
            }
            else if (elementName == PROP_WRM_NAME)
            {
              JMSIBMWrmCorrelator = Convert.ToString(elementValue);
            }
            else
            {
              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "ParseFolderMqext() : Unexpected property = " + elementName +
                  " found, with value = " + elementValue);
              }
            }
          }
        } // end while

        if (tr != null)
        {
          tr.Close();
        }
      }
      catch (Exception e)
      {
        if (tc.DebugEnabled)
        {
          Tr.Exception(tc, e);
        }
        throw e;
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "ParseFolderMqext()");
        }
      }
    }

    /// Creates the JMS folder
    internal String GetJmsFolder(bool persistenceFromMD)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "GetJmsFolder()");
      }

      // Builds <jms>...</jms> in a fixed element order and leaves out values equal to their usual
      // defaults. ParseJmsFolder assigns only the elements it finds, so the receiver keeps its own
      // values for those left out.
      StringBuilder buf = new StringBuilder(100);
      buf.Append(FOLDER_JMS_START);

      // ----------
      // Dst
      // ----------

      // Retrieve JMSDestination
      String dst = JMSDestinationAsString;

      // A destination is required; without one, DESTINATION_NULL_OBJECT_CWSMQ0284 is thrown. The
      // string goes through FormatElement, so it is escaped and written without a dt attribute.
      if (dst != null)
      {
        FormatElement(PROP_DESTINATION_NAME, dst, buf);
      }
      else
      {
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "CreateFolderJms() : Null or empty destination string not expected");
        }
        throw XMSErrUtils.NewException
          (typeof(XMSException),
          "DESTINATION_NULL_OBJECT_CWSMQ0284",
          new object[] { "CreateFolderJms(bool)" }, null, this);
      }

      // ----------
      // ReplyTo
      // ----------

      // Retrieve JMSReplyTo
      String rto = JMSReplyToAsString;
      if (rto != null)
      {
        FormatElement(PROP_REPLYTO_NAME, rto, buf);
      }

      // ----------
      // Tms
      // ----------

      // If the user has disabled the JMS timestamp, we write it with
      // the value set by the user (which may be 0)

      long tms = JMSTimestamp;

      if (tms != 0 || GetBooleanProperty("XMSC_DISABLE_MSG_TS"))
      {
        buf.Append(PROP_TIMESTAMP_START);
        buf.Append(Convert.ToString(tms));
        buf.Append(PROP_TIMESTAMP_END);
      }

      // ----------
      // Exp
      // ----------

      // Retrieve JMSExpiration
      long exp = JMSExpiration;
      // An expiration of 0 is left out, so the receiver keeps its own value.
      if (exp != 0)
      {
        buf.Append(PROP_EXPIRATION_START);
        buf.Append(exp);
        buf.Append(PROP_EXPIRATION_END);
      }

      // ----------
      // Cid
      // ----------

      // Retrieve JMSCorrelationID
      String cid = JMSCorrelationID;
      // Ids that begin with ID_STRING are left out of the folder; any other value is escaped by
      // FormatElement.
      if (cid != null && !cid.StartsWith(ID_STRING))
      {
        FormatElement(PROP_CORRELATIONID_NAME, cid, buf);

      }

      // ----------
      // Pri
      // ----------

      // Retrieve JMSPriority
      int pri = JMSPriority;
      // Priority 4 is omitted, so only other priorities appear, as in <Pri>7</Pri>.
      if (pri != 4)
      {
        buf.Append(PROP_PRIORITY_START);
        buf.Append(pri);
        buf.Append(PROP_PRIORITY_END);
      }

      // ----------
      // Dlv
      // ----------

      // Retrieve JMSDeliveryMode
      int dlv = (int)JMSDeliveryMode;

      // Dlv is written when persistence does not come from the MD and hideDeliveryMode is false,
      // or when persistence does come from the MD and the mode is not 3. In every other case the
      // element is omitted.
      if ((!persistenceFromMD && !hideDeliveryMode) ||
        (persistenceFromMD && dlv != 3))
      {
        buf.Append(PROP_DELIVERYMODE_START);
        buf.Append(dlv);
        buf.Append(PROP_DELIVERYMODE_END);
      }

      // ----------
      // Uci
      // ----------

      if (PropertyExists("JMS_IBM_ConnectionID"))
      {
        // The connection id is held as a hex string and written with dt='bin.hex', so
        // ParseJmsFolder decodes it to bytes and then back to a hex string.
        String uci = GetStringProperty("JMS_IBM_ConnectionID");

        if (uci != null)
        {
          buf.Append("<Uci dt='");
          buf.Append(BYTEARRAY_ID);
          buf.Append("'>");
          buf.Append(uci);
          buf.Append(PROP_CONNID_END);
        }

        else
        {
          byte[] b = WmqXmsUtils.HexToBin(uci, 0);
          FormatElement(PROP_CONNID_NAME, b, buf);
        }
      }

      // ----------
      // Gid
      // ----------

      // Retrieve JMSXGroupId
      Object gid = GetObjectProperty("JMSXGroupID");

      // Only a string group id is written; a group id of any other type, or none at all, leaves
      // Gid out.
      if (gid is String)
      {
        FormatElement(PROP_GROUPID_NAME, gid, buf);

      }

      // ----------
      // Seq
      // ----------

      // Retrieve JMSXGroupSeq
      if (PropertyExists("JMSXGroupSeq"))
      {
        // Written with an empty type, so Seq carries no dt attribute, and ParseJmsFolder reads it
        // as a string before converting it to int.
        int seq = GetIntProperty("JMSXGroupSeq");
        FormatElement(PROP_GROUPSEQ_NAME, "", seq.ToString(), buf);
      }


      // Build footer
      buf.Append(FOLDER_JMS_END);

      // Convert to String
      String jmsFolder = buf.ToString();

      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "JmsFolder as String = " + jmsFolder);
      }

      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "GetJmsFolder()");
      }
      return jmsFolder;
    }

    /// Creates the MCD folder
    internal String GetMcdFolder()
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "GetMcdFolder()");
      }

      // A message class is required, because without one no Msd value can be written.
      if (messageClass_ == null)
      {
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "CreateFolderMcd() : Unhandled message class = " + messageClass_);
        }

        throw XMSErrUtils.NewException
          (typeof(XMSException),
          "INVALID_MSG_TYPE_CWSMQ0283",
          new object[] { messageClass_, "CreateFolderMcd(bool)" },
          null, this);
      }

      String jmsType = JMSType;
      String mcdType = null;

      // Take this fast path only if there is NO custom message
      // type and NO config type
      if (jmsType_Domain == null && jmsType == null)
      {
        // Fast path: with no JMS type and no custom domain, the folder is one of the canned
        // strings that ParseMcdFolder recognizes by exact comparison. For example, a text message
        // with a body gives <mcd><Msd>jms_text</Msd></mcd>. A text message flagged null uses the
        // form with a nil msgbody instead.
        if (messageClass_.Equals(WmqMessage.CLASS_TEXT) && isNullMessage)
        {
          mcdType = MCD_CLASS_TEXT_NULL_MSG;
        }
        else if (messageClass_.Equals(WmqMessage.CLASS_TEXT) && !isNullMessage)
        {
          mcdType = MCD_CLASS_TEXT;
        }
        else if (messageClass_.Equals(WmqMessage.CLASS_BYTES))
        {
          mcdType = MCD_CLASS_BYTES;
        }
        else if (messageClass_.Equals(WmqMessage.CLASS_NONE))
        {
          mcdType = MCD_CLASS_NONE;
        }
        else if (messageClass_.Equals(WmqMessage.CLASS_OBJECT))
        {
          mcdType = MCD_CLASS_OBJECT;
        }
        else if (messageClass_.Equals(WmqMessage.CLASS_MAP))
        {
          mcdType = MCD_CLASS_MAP;
        }
        else if (messageClass_.Equals(WmqMessage.CLASS_STREAM))
        {
          mcdType = MCD_CLASS_STREAM;
        }
        else
        {
          // Any other class name is rejected on this path. The same name with a JMSType set is
          // instead written into Msd below.
          throw XMSErrUtils.NewException
            (typeof(XMSException),
            "INVALID_MSG_TYPE_CWSMQ0283",
            new object[] { messageClass_, "CreateFolderMcd(bool)" },
            null, this);

        }
      } // if(jmsType_Domain==null && jmsType==null)

      if (mcdType != null)
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "GetMcdFolder()");
        }
        return mcdType;
      }
      else
      {
        // Slow path. The domain form writes Msd from jmsType_Domain, followed by the non-empty
        // Set, Type and Fmt elements. Domain mybiz, set s and type t give
        // <mcd><Msd>mybiz</Msd><Set>s</Set><Type>t</Type></mcd>. Given a text or bytes fallback
        // class, ParseMcdFolder turns that back into the prefix followed by mybiz/s/t.
        StringBuilder buf = new StringBuilder(40);
        buf.Append("<mcd><Msd>");

        if (jmsType_Domain != null)
        {
          buf.Append(jmsType_Domain);
          buf.Append(PROP_MSD_END);

          if (jmsType_Set != null)
          {
            if (jmsType_Set.Length > 0)
            {
              FormatElement(PROP_SET_NAME, jmsType_Set, buf);
            }
          }

          if (jmsType_Type != null)
          {
            if (jmsType_Type.Length > 0)
              FormatElement(PROP_TYPE_NAME, jmsType_Type, buf);
          }

          if (jmsType_Format != null)
          {
            if (jmsType_Format.Length > 0)
            {
              FormatElement(PROP_FMT_NAME, jmsType_Format, buf);
            }
          }
        }
        else
        {
          // Custom message type
          buf.Append(messageClass_);
          buf.Append(PROP_MSD_END);

          if (mcdType == null)
          {
            // Without a domain, the message's own class fills Msd, and the whole JMSType string is
            // written as the Type element, escaped by FormatElement.
            if (jmsType != null)
            {
              FormatElement(PROP_TYPE_NAME, jmsType, buf);
            }
          }
        }

        // This is where the message body will go if empty message body
        if (messageClass_.Equals(WmqMessage.CLASS_TEXT) && isNullMessage)
        {
          // A null text body is marked with a nil msgbody, which ParseMcdFolder detects on receipt
          // to set isNullMessage.
          buf.Append(NULL_MSG_BODY);
        }

        // Build footer
        buf.Append(FOLDER_MCD_END);

        // Convert to String
        String mcdFolder = buf.ToString();

        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "GetMcdFolder()");
        }

        return mcdFolder;
      }
    }

    /// Creates the MQExt folder value, or null when there is nothing to send
    internal String GetMQExtFolder()
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "GetMQExtFolder()");
      }

      StringBuilder buf = null;

      // ARM is required to be sent as a property
      String arm = GetStringProperty("JMS_IBM_ArmCorrelator");
      // WRM is required to be sent as a property
      String wrm = GetStringProperty("JMS_IBM_RMCorrelator");

      // The folder is built only when at least one correlator is set; otherwise null is returned.
      // Each value present is written as an escaped Arm or Wrm element without a dt attribute,
      // which ParseMQExtFolder reads back as a string.
      if ((arm != null) || (wrm != null))
      {
        buf = new StringBuilder(40);

        buf.Append(FOLDER_MQEXT_START);

        // ARM
        if (arm != null)
        {
          FormatElement(PROP_ARM_NAME, arm, buf);
        }

        // WRM
        if (wrm != null)
        {
          FormatElement(PROP_WRM_NAME, wrm, buf);
        }

        // Build footer
        buf.Append(FOLDER_MQEXT_END);
      }

      String returnString = (buf != null) ? buf.ToString() : null;

      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "GetMQExtFolder()");
      }

      return returnString;
    }

    /// Creates the Usr folder
    internal String GetUsrFolder()
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "GetUsrFolder()");
      }

      StringBuilder buf = new StringBuilder(40);
      // With no properties at all, the result is <usr></usr>, the form that ParseUsrFolder treats
      // as empty.
      if (properties_ == null || properties_.Count == 0)
      {
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "CreateFolderUsr() : No properties, hence returning empty folder. " +
            "Folder value = <usr></usr>");
        }

        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "CreateFolderUsr()");
        }

        return FOLDER_USR_EMPTY;
      }

      System.Collections.IEnumerator iter = properties_.Keys.GetEnumerator();
      buf.Append(FOLDER_USR_START);

      while (iter.MoveNext())
      {
        String elementName = (String)iter.Current;
        // Names that start with JMS, which include the JMSX and JMS_IBM properties, are kept out
        // of this folder; GetJmsFolder and GetMQExtFolder write the group, connection and
        // correlator ones. Every other property is written typed, so an int property level with
        // value 3 becomes <level dt='i4'>3</level>. If every property is skipped, the result is
        // still <usr></usr>.
        if (!elementName.StartsWith("JMS")) // Ignore JMS Properties
        {
          Object valueObject = GetObjectProperty(elementName);
          FormatElement(elementName, valueObject, buf);
        }
      }

      // Build footer
      buf.Append(FOLDER_USR_END);

      String usrFolder = buf.ToString();

      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "GetUsrFolder() : folder value = " + buf.ToString());
      }

      if (tc.EntryEnabled)
      {
        Tr.Exit(tc, "GetUsrFolder()");
      }

      return usrFolder;
    }

    /// Converts a String to a byte[] with the encoding of the given character set
    protected static byte[] StringToBytesForDesiredCcsid(string input, int characterSet)
    {
      if (tc.EntryEnabled)
      {
        Tr.Entry(tc, "StringToBytesForDesiredCcsid()");
      }

      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "StringToBytesForDesiredCcsid() : characterSet = " + characterSet);
      }

      byte[] returnString = null;
      try
      {
        // Uses the same WmqCcsid lookup as the decoding methods, so a body encoded here with a
        // given character set decodes back through BytesToStringForDesiredCcsid with that same
        // set.
        System.Text.Encoding encoding = WmqCcsid.GetDotnetEncoding(characterSet);

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "BytesToStringForDesiredCcsid() : Decoding message body byte[] using: ");
          Tr.Debug(tc, "BytesToStringForDesiredCcsid() :   .NET EncodingName = " + encoding.EncodingName);
          Tr.Debug(tc, "BytesToStringForDesiredCcsid() :   .NET CodePage     = " + encoding.CodePage);
          Tr.Debug(tc, "BytesToStringForDesiredCcsid() :   .NET BodyName     = " + encoding.BodyName);
        }

        // Encodes the whole string. Characters the encoding cannot represent are handled by that
        // Encoding's own fallback, and a null input throws and is traced before being rethrown.
        returnString = encoding.GetBytes(input);
      }
      catch (Exception e)
      {
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "StringToBytesForDesiredCcsid() : Exception caught. input = " + input);
          Tr.Debug(tc, "StringToBytesForDesiredCcsid() : Exception caught. characterSet = " + characterSet);
          Tr.Exception(tc, e);
        }
        throw e;
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          Tr.Exit(tc, "StringToBytesForDesiredCcsid()");
        }
      }

      return returnString;
    }

    /// Throws a MessageFormatException for a malformed RFH2 token.
    private static void ThrowBadRFH2Exception(String strtok)
    {
      // Always throws the INVALID_STRING_CWSMQ1050 format error naming the bad token; it never
      // returns normally, so callers treat a call to it as the end of their path.
      throw (MessageFormatException)WmqXmsErrUtil.NewException
              (typeof(MessageFormatException),
              "INVALID_STRING_CWSMQ1050", new object[] { strtok });

    }

    /// Throws an exception indicating a missing element in the RFH2.
    private static void ThrowNullElementException(object[] param)
    {
      // Always throws NULL_ARGUMENT_CWSMQ0320 with the token array, which signals that the mcd
      // token list ended before the scan expected it to.
      throw (MessageFormatException)WmqXmsErrUtil.NewException
              (typeof(MessageFormatException),
              "NULL_ARGUMENT_CWSMQ0320", param,
              trClass: tc
          );
    }
  }
}
