/*
 * Converts a message's header fields and properties into the XML-like folder strings mcd, jms,
 * usr, mqext and psc, reads all but psc back, and converts message text to and from bytes in a
 * given character set. Each CreateFolder* method builds its folder in a StringBuilder through
 * WriteTriplet and EscapeXMLChars, and its *AsBytes wrapper checks the result and encodes it as
 * UTF-8. The *FromBytes wrappers decode UTF-8, and the string parsers read elements through
 * CreateXmlTextReader and ProcessXmlTextReaderNode. The static ParseFolderMcd creates the message
 * object, which the instance parsers then fill. CreateFolderMcd refills the four descriptor fields
 * on every call.
 */
using System;
using System.Collections;
using System.Web;
using System.Text;
using System.Xml;
using System.IO;
using System.Globalization;

using IBM.XMS.Util;
using IBM.XMS.Client.Impl;
using IBM.XMS.Client.WMQ;

namespace IBM.XMS.WMQ
{
  /// <summary>
  /// Holds the folder logic shared by all message kinds. It works through inherited members such as
  /// messageClass_, JMSType, JMSDestinationAsString and the property set, and adds only the mcd
  /// descriptor and pub/sub fields as state of its own.
  /// </summary>
  internal abstract class WmqMessageBase : WmqMessageHeader
  {
    /// <summary>
    /// Trace component shared by every method here. Each trace call is guarded by EntryEnabled or
    /// DebugEnabled, so the trace strings are only built when that trace level is on.
    /// </summary>
    private static readonly TraceComponent tc = Tr.Register(typeof(WmqMessageBase), "WMQClient", "IBM.XMS.NLS.CWSMQMessages");

    /// <summary>
    /// Only traces entry and exit. The descriptor and pub/sub fields start out null, so
    /// CreateFolderPsc writes an empty folder until both PubSubTopic and PubSubConnID are set.
    /// </summary>
    public WmqMessageBase()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ctor()");

      if (tc.EntryEnabled) Tr.Exit(tc, "ctor()");
    }

    // Class names
    private const string MSD_CLASS_NONE   = "jms_none";
    private const string MSD_CLASS_TEXT   = "jms_text";
    private const string MSD_CLASS_OBJECT = "jms_object";
    private const string MSD_CLASS_MAP    = "jms_map";
    private const string MSD_CLASS_STREAM = "jms_stream";
    private const string MSD_CLASS_BYTES  = "jms_bytes";

    // Constants for XMl generation in Mcd folder
    private const string FOLDER_MCD_NAME   = "mcd";
    /// <summary>
    /// Each parser requires the trimmed folder text to begin with its start tag. When the text does
    /// not end with the end tag, everything after the last end tag is cut off, and the folder is
    /// rejected if the end tag is absent altogether.
    /// </summary>
    private const string FOLDER_MCD_START  = "<mcd>";
    private const string FOLDER_MCD_END    = "</mcd>";
    
    // Constants for XMl generation in Jms folder
    private const string FOLDER_JMS_NAME   = "jms";
    private const string FOLDER_JMS_START  = "<jms>";
    private const string FOLDER_JMS_END    = "</jms>";
    
    // Constants for XMl generation in Usr folder
    private const string FOLDER_USR_NAME   = "usr";
    private const string FOLDER_USR_START  = "<usr>";
    private const string FOLDER_USR_END    = "</usr>";

    // Constants for XMl generation in Mqext folder
    private const string FOLDER_MQEXT_NAME   = "mqext";
    private const string FOLDER_MQEXT_START  = "<mqext>";
    private const string FOLDER_MQEXT_END    = "</mqext>";
    
    // Constants for XMl generation in Psc folder
    private const string FOLDER_PSC_NAME   = "psc";
    private const string FOLDER_PSC_START  = "<psc>";
    private const string FOLDER_PSC_END    = "</psc>";
    
    // Constants encapsulating "no data" in various folders
    private const string FOLDER_MCD_EMPTY  = "<mcd></mcd>";
    private const string FOLDER_JMS_EMPTY  = "<jms></jms>";
    private const string FOLDER_USR_EMPTY  = "<usr></usr>";
    /// <summary>
    /// Unlike the other empty constants this one is null. CreateFolderMqext returns it when neither
    /// correlator is set, and CreateFolderMqextAsBytes then returns null, so no mqext folder is
    /// produced.
    /// </summary>
    private const string FOLDER_MQEXT_EMPTY = null;
    private const string FOLDER_PSC_EMPTY   = "<psc></psc>";

    // Names of properties in Jms folder
    private const string PROP_DESTINATION_NAME        = "Dst";
    /// <summary>
    /// Each jms property has a NAME, matched against the element name when ParseFolderJms reads the
    /// folder, and START and END tags that CreateFolderJms writes around the value. The mcd folder
    /// reuses the Msd, Type, Set and Fmt entries in the same way.
    /// </summary>
    private const string PROP_DESTINATION_START       = "<Dst>";
    private const string PROP_DESTINATION_END         = "</Dst>";
    private const string PROP_EXPIRATION_NAME         = "Exp";
    private const string PROP_EXPIRATION_START        = "<Exp>";
    private const string PROP_EXPIRATION_END          = "</Exp>";
    private const string PROP_PRIORITY_NAME           = "Pri";
    private const string PROP_PRIORITY_START          = "<Pri>";
    private const string PROP_PRIORITY_END            = "</Pri>";
    private const string PROP_DELIVERYMODE_NAME       = "Dlv";
    private const string PROP_DELIVERYMODE_START      = "<Dlv>";
    private const string PROP_DELIVERYMODE_END        = "</Dlv>";
    private const string PROP_CORRELATIONID_NAME      = "Cid";
    private const string PROP_CORRELATIONID_START     = "<Cid>";
    private const string PROP_CORRELATIONID_END       = "</Cid>";
    private const string PROP_REPLYTO_NAME            = "Rto";
    private const string PROP_REPLYTO_START           = "<Rto>";
    private const string PROP_REPLYTO_END             = "</Rto>";
    private const string PROP_TIMESTAMP_NAME          = "Tms";
    private const string PROP_TIMESTAMP_START         = "<Tms>";
    private const string PROP_TIMESTAMP_END           = "</Tms>";
    private const string PROP_MSD_NAME                = "Msd";
    private const string PROP_MSD_START               = "<Msd>";
    private const string PROP_MSD_END                 = "</Msd>";
    private const string PROP_GROUPID_NAME            = "Gid";
    private const string PROP_GROUPID_START           = "<Gid>";
    private const string PROP_GROUPID_END             = "</Gid>";
    private const string PROP_GROUPSEQ_NAME           = "Seq";
    private const string PROP_GROUPSEQ_START          = "<Seq>";
    private const string PROP_GROUPSEQ_END            = "</Seq>";
    private const string PROP_TYPE_NAME               = "Type";
    private const string PROP_TYPE_START              = "<Type>";
    private const string PROP_TYPE_END                = "</Type>";
    private const string PROP_SET_NAME                = "Set";
    private const string PROP_SET_START               = "<Set>";
    private const string PROP_SET_END                 = "</Set>";
    private const string PROP_FMT_NAME                = "Fmt";
    private const string PROP_FMT_START               = "<Fmt>";
    private const string PROP_FMT_END                 = "</Fmt>";

    // Names of properties in Mqext folder
    private const string PROP_ARM_NAME                = "Arm";
    /// <summary>
    /// Arm and Wrm are the only element names ParseFolderMqext acts on. They map to string
    /// properties through JMSIBMArmCorrelator and JMSIBMWrmCorrelator.
    /// </summary>
    private const string PROP_WRM_NAME                = "Wrm";

    // Names of properties in Psc folder
    private const string PROP_TOPIC_NAME              = "Topic";
    /// <summary>
    /// Element name for the connection id in the psc folder, written by CreateFolderPsc after the
    /// Topic element.
    /// </summary>
    private const string PROP_CONNID_NAME             = "UNIQUE_CONNECTION_ID";

    // Property value constants for Psc folder
    private const string PUB_CMD_PUB_OPTIONS          = "<Command>Publish</Command><PubOpt>None</PubOpt>";

    // Constants for XML generation. Datatype strings
    private const string DATATYPE_CHAR                 = " dt='char'>";
    private const string DATATYPE_STRING               = " dt='string'>";
    private const string DATATYPE_BOOL                 = " dt='boolean'>";
    private const string DATATYPE_BYTEARRAY            = " dt='bin.hex'>";
    private const string DATATYPE_BYTE                 = " dt='i1'>";
    private const string DATATYPE_SHORT                = " dt='i2'>";
    private const string DATATYPE_INT                  = " dt='i4'>";
    private const string DATATYPE_LONG                 = " dt='i8'>";
    private const string DATATYPE_FLOAT                = " dt='r4'>";
    private const string DATATYPE_DOUBLE               = " dt='r8'>";
    /// <summary>
    /// Written by WriteTriplet for a null value. CreateXmlTextReader renames the xsi prefix so the
    /// reader can resolve it, and ProcessXmlTextReaderNode then returns null for such an element
    /// without reading its text.
    /// </summary>
    private const string DATA_NULL_VALUE               = " xsi:nil='true'>";

    // Constants for XML parsing. Datatype attribute values
    private const string DT_ATTR_CHAR                 = "char";
    private const string DT_ATTR_STRING               = "string";
    private const string DT_ATTR_BOOL                 = "boolean";
    private const string DT_ATTR_BYTEARRAY            = "bin.hex";
    private const string DT_ATTR_BYTE                 = "i1";
    private const string DT_ATTR_SHORT                = "i2";
    private const string DT_ATTR_INT                  = "i4";
    private const string DT_ATTR_LONG                 = "i8";
    private const string DT_ATTR_FLOAT                = "r4";
    private const string DT_ATTR_DOUBLE               = "r8";
    /// <summary>
    /// An 'int' dt value is read as a 64-bit integer, the same as 'i8'. WriteTriplet never writes
    /// this attribute value, but the parser accepts it.
    /// </summary>
    private const string DT_ATTR_INT_ANY              = "int";

    // Message body null constant
    private const string NULL_MSG_BODY                = "<msgbody xsi:nil=\"true\"></msgbody>";

    // Constants for escape sequences for XML
    private const string ESC_SEQUENCE_LT   = "&lt;";
    /// <summary>
    /// Used by EscapeXMLChars for the five XML markup characters. The reader turns these entities
    /// back into plain characters, so values round-trip unchanged.
    /// </summary>
    private const string ESC_SEQUENCE_GT   = "&gt;";
    private const string ESC_SEQUENCE_AMP  = "&amp;";
    private const string ESC_SEQUENCE_QUOT = "&quot;";
    private const string ESC_SEQUENCE_APOS = "&apos;";

    // Message descriptors taken from an mcd URI in the JMSType
    private string msDomain;
    /// <summary>
    /// Filled only by McdUriParse and read by CreateFolderMcd. CreateFolderMcd sets all four to
    /// null before each build, so values from an earlier JMSType never carry into the next folder.
    /// </summary>
    private string msFormat;
    private string msSet;
    private string msType;

    // Pub/sub publish-time properties
    private string psTopic_;
    /// <summary>
    /// Backing fields for PubSubTopic and PubSubConnID. They are not message properties, so
    /// CreateFolderUsr does not see them and they appear only in the psc folder.
    /// </summary>
    private string psConnID_;

    //----------------------------------------------------------------------------
    // Method: WmqMessageBase.CreateFolderMcdAsBytes
    //----------------------------------------------------------------------------
    internal byte[] CreateFolderMcdAsBytes(bool nullMessage)
    {
      // An mcd folder is mandatory. A null or empty string from CreateFolderMcd raises
      // NULL_FOLDER_MSG_FORMAT, and a bare <mcd></mcd> raises EMPTY_FOLDER_MSG_FORMAT, whereas the
      // usr, mqext and psc wrappers return null for empty folders. The nullMessage flag is only
      // passed on to CreateFolderMcd. Any exception is traced and rethrown.
      if (tc.EntryEnabled)
      {
        string methodName = "CreateFolderMcdAsBytes()";
        Tr.Entry(tc, methodName);
      }

      string mcd;
      // Folders are always encoded as UTF-8, whatever the message's character set. Body text uses
      // the CCSID helpers further down instead.
      byte[] utf8;

      try
      {
        // Generate the XML string that represents the folder
        mcd = CreateFolderMcd(nullMessage);

        // Verify that the folder contents returned is not empty or null.
        if (mcd == null || mcd == "")
        {
          throw XMSErrUtil.NewException(typeof(XMSException), "NULL_FOLDER_MSG_FORMAT_CWSMQ0280",
                                          new object[1] {"CreateFolderMcdAsBytes(bool)"},
                                          null, this, tc, null);
        }
        else if (mcd == FOLDER_MCD_EMPTY)
        {
          throw XMSErrUtil.NewException(typeof(XMSException), "EMPTY_FOLDER_MSG_FORMAT_CWSMQ0281",
                                          new object[1] {"CreateFolderMcdAsBytes(bool)"},
                                          null, this, tc, null);
        }

        // Convert the string to UTF8 bytes
        utf8 = System.Text.Encoding.UTF8.GetBytes(mcd);
        if (tc.DebugEnabled) Tr.Bytes(tc, utf8, 0, utf8.Length, "CreateFolderMcdAsBytes() resultant UTF8 byte[]");
        return utf8;
      }
      catch (Exception e)
      {
        if (tc.DebugEnabled) Tr.Exception(tc, e);
        if (tc.EntryEnabled)
        {
          string methodName = "CreateFolderMcdAsBytes() via Exception";
          Tr.Exit(tc, methodName);
        }
        throw e;
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          string methodName = "CreateFolderMcdAsBytes()";
          Tr.Exit(tc, methodName);
        }
      }
    }


    //----------------------------------------------------------------------------
    // Method: WmqMessageBase.CreateFolderJmsAsBytes
    //----------------------------------------------------------------------------
    internal byte[] CreateFolderJmsAsBytes(bool persistenceFromMD)
    {
      // Same checks as the mcd wrapper, because the jms folder is also mandatory. CreateFolderJms
      // always writes a Dst element or throws, so its result cannot equal the bare <jms></jms>.
      if (tc.EntryEnabled)
      {
        string methodName = "CreateFolderJmsAsBytes()";
        Tr.Entry(tc, methodName);
      }

      string jms;
      byte[] utf8;

      try
      {
        // Generate the XML string that represents the folder
        jms = CreateFolderJms(persistenceFromMD);

        // Verify that the folder contents returned is not empty or null.
        if (jms == null || jms == "")
        {
          throw XMSErrUtil.NewException(typeof(XMSException), "NULL_FOLDER_MSG_FORMAT_CWSMQ0280",
                                          new object[1] {"CreateFolderJmsAsBytes(bool)"},
                                          null, this, tc, null);
        }
        else if (jms == FOLDER_JMS_EMPTY)
        {
          throw XMSErrUtil.NewException(typeof(XMSException), "EMPTY_FOLDER_MSG_FORMAT_CWSMQ0281",
                                          new object[1] {"CreateFolderJmsAsBytes(bool)"},
                                          null, this, tc, null);
        }

        // Convert the string to UTF8 bytes
        utf8 = System.Text.Encoding.UTF8.GetBytes(jms);
        if (tc.DebugEnabled) Tr.Bytes(tc, utf8, 0, utf8.Length, "CreateFolderJmsAsBytes() resultant UTF8 byte[]");
        return utf8;
      }
      catch (Exception e)
      {
        if (tc.DebugEnabled) Tr.Exception(tc, e);
        if (tc.EntryEnabled)
        {
          string methodName = "CreateFolderJmsAsBytes() via Exception";
          Tr.Exit(tc, methodName);
        }
        throw e;
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          string methodName = "CreateFolderJmsAsBytes()";
          Tr.Exit(tc, methodName);
        }
      }
    }


    //----------------------------------------------------------------------------
    // Method: WmqMessageBase.CreateFolderUsrAsBytes
    //----------------------------------------------------------------------------
    internal byte[] CreateFolderUsrAsBytes()
    {
      // Returns null when the usr folder holds no properties, meaning no usr folder is to be
      // written. That includes a message whose properties all start with JMS: CreateFolderUsr then
      // builds exactly <usr></usr>, which matches FOLDER_USR_EMPTY here.
      if (tc.EntryEnabled)
      {
        string methodName = "CreateFolderUsrAsBytes()";
        Tr.Entry(tc, methodName);
      }

      string usr;
      byte[] utf8;

      try
      {
        // Generate the XML string that represents the folder
        usr = CreateFolderUsr();

        // Verify that the folder contents returned is not empty or null.
        if (usr == null || usr == "")
        {
          throw XMSErrUtil.NewException(typeof(XMSException), "NULL_FOLDER_MSG_FORMAT_CWSMQ0280",
                                          new object[1] {"CreateFolderUsrAsBytes()"},
                                          null, this, tc, null);
        }
        else if (usr == FOLDER_USR_EMPTY)
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "CreateFolderUsrAsBytes() : early return. Folder is empty.");
          return null;
        }

        // Convert the string to UTF8 bytes
        utf8 = System.Text.Encoding.UTF8.GetBytes(usr);
        if (tc.DebugEnabled) Tr.Bytes(tc, utf8, 0, utf8.Length, "CreateFolderUsrAsBytes() resultant UTF8 byte[]");
        return utf8;
      }
      catch (Exception e)
      {
        if (tc.DebugEnabled) Tr.Exception(tc, e);
        if (tc.EntryEnabled)
        {
          string methodName = "CreateFolderUsrAsBytes() via Exception";
          Tr.Exit(tc, methodName);
        }
        throw e;
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          string methodName = "CreateFolderUsrAsBytes()";
          Tr.Exit(tc, methodName);
        }
      }
    }

    //----------------------------------------------------------------------------
    // Method: WmqMessageBase.CreateFolderMqextAsBytes
    //----------------------------------------------------------------------------
    internal byte[] CreateFolderMqextAsBytes()
    {
      // The mqext folder is optional. CreateFolderMqext returns null when neither correlator is
      // set, and this wrapper passes that null on rather than raising an error.
      if (tc.EntryEnabled)
      {
        string methodName = "CreateFolderMqextAsBytes()";
        Tr.Entry(tc, methodName);
      }

      try
      {
        string mqext = this.CreateFolderMqext();

        // The mqext folder string can be empty/null
        if (mqext == null || mqext == "")
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "CreateFolderMqextAsBytes() : early return. Folder is null or empty string.");
          return null;
        }

        byte[] utf8 = System.Text.Encoding.UTF8.GetBytes(mqext);
        if (tc.DebugEnabled) Tr.Bytes(tc, utf8, 0, utf8.Length, "CreateFolderMqextAsBytes() resultant UTF8 byte[]");
        return utf8;
      }
      catch (Exception e)
      {
        if (tc.DebugEnabled) Tr.Exception(tc, e);
        if (tc.EntryEnabled)
        {
          string methodName = "CreateFolderMqextAsBytes() via Exception";
          Tr.Exit(tc, methodName);
        }
        throw e;
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          string methodName = "CreateFolderMqextAsBytes()";
          Tr.Exit(tc, methodName);
        }
      }
    }


    //----------------------------------------------------------------------------
    // Method: WmqMessageBase.CreateFolderPscAsBytes
    //----------------------------------------------------------------------------
    internal byte[] CreateFolderPscAsBytes()
    {
      // Returns null for the empty <psc></psc>, which CreateFolderPsc yields unless both the topic
      // and the connection id are set. A null or empty string is still treated as an error.
      if (tc.EntryEnabled)
      {
        string methodName = "CreateFolderPscAsBytes()";
        Tr.Entry(tc, methodName);
      }

      string psc;
      byte[] utf8;

      try
      {
        // Generate the XML string that represents the folder
        psc = CreateFolderPsc();

        // Verify that the folder contents returned is not empty or null.
        if (psc == null || psc == "")
        {
          throw XMSErrUtil.NewException(typeof(XMSException), "NULL_FOLDER_MSG_FORMAT_CWSMQ0280",
                                          new object[1] {"CreateFolderPscAsBytes()"},
                                          null, this, tc, null);
        }
        else if (psc == FOLDER_PSC_EMPTY)
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "CreateFolderPscAsBytes() : early return. Folder is empty.");
          return null;
        }

        // Convert the string to UTF8 bytes
        utf8 = System.Text.Encoding.UTF8.GetBytes(psc);
        if (tc.DebugEnabled) Tr.Bytes(tc, utf8, 0, utf8.Length, "CreateFolderPscAsBytes() resultant UTF8 byte[]");
        return utf8;
      }
      catch (Exception e)
      {
        if (tc.DebugEnabled) Tr.Exception(tc, e);
        if (tc.EntryEnabled)
        {
          string methodName = "CreateFolderPscAsBytes() via Exception";
          Tr.Exit(tc, methodName);
        }
        throw e;
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          string methodName = "CreateFolderPscAsBytes()";
          Tr.Exit(tc, methodName);
        }
      }
    }


    //----------------------------------------------------------------------------
    // Method: WmqMessageBase.ParseFolderMcdFromBytes
    //----------------------------------------------------------------------------
    internal static WmqMessage ParseFolderMcdFromBytes(WmqSession session, byte[] input, int offset, int length, string fallbackClass)
    {
      // Static because it returns a new message rather than filling this one. It decodes the UTF-8
      // slice and lets ParseFolderMcd pick the message type. Only the whole array is checked for
      // null or zero length; offset and length go straight to Encoding.GetString, which throws
      // ArgumentOutOfRangeException when they fall outside the array. A zero length on a non-empty
      // array decodes to an empty string, which ParseFolderMcd rejects as a null argument.
      if (tc.EntryEnabled)
      {
        string methodName = "ParseFolderMcdFromBytes()";
        Tr.Entry(tc, methodName);
      }

      if (tc.DebugEnabled) Tr.Bytes(tc, input, offset, length, "ParseFolderMcdFromBytes() : input byte[]");

      string mcd;

      try
      {
        mcd = null;

        // Verify input folder string is not empty or null
        if (input == null || input.Length == 0)
        {
          throw XMSErrUtil.NewException(typeof(XMSException), "NULL_ARGUMENT_CWSMQ0282",
                                          new object[2] {"input", "ParseFolderMcdFromBytes(WmqSession, byte[], int, int, string)"},
                                          null, null, tc, null);
        }

        mcd = System.Text.Encoding.UTF8.GetString(input, offset, length);
        if (tc.DebugEnabled) Tr.Debug(tc, "ParseFolderMcdFromBytes() : folder as string = " + mcd);
        return ParseFolderMcd(session, mcd, fallbackClass);
      }
      catch (Exception e)
      {
        if (tc.DebugEnabled) Tr.Exception(tc, e);
        if (tc.EntryEnabled)
        {
          string methodName = "ParseFolderMcdFromBytes() via Exception";
          Tr.Exit(tc, methodName);
        }
        throw e;
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          string methodName = "ParseFolderMcdFromBytes()";
          Tr.Exit(tc, methodName);
        }
      }
    }


    //----------------------------------------------------------------------------
    // Method: WmqMessageBase.ParseFolderJmsFromBytes
    //----------------------------------------------------------------------------
    internal void ParseFolderJmsFromBytes(byte[] input, int offset, int length, bool persistenceFromMD)
    {
      // Decodes the slice and applies the jms folder to this message. As with the mcd wrapper, a
      // zero length gives an empty string, which ParseFolderJms rejects with NULL_ARGUMENT.
      if (tc.EntryEnabled)
      {
        string methodName = "ParseFolderJmsFromBytes()";
        Tr.Entry(tc, methodName);
      }

      if (tc.DebugEnabled) Tr.Bytes(tc, input, offset, length, "ParseFolderJmsFromBytes() : input byte[]");

      try
      {
        string jms = null;

        // Verify input folder string is not empty or null
        if (input == null || input.Length == 0)
        {
          throw XMSErrUtil.NewException(typeof(XMSException), "NULL_ARGUMENT_CWSMQ0282",
                                          new object[2] {"input", "ParseFolderJmsFromBytes(byte[], int, int, bool)"},
                                          null, this, tc, null);
        }

        jms = System.Text.Encoding.UTF8.GetString(input, offset, length);
        if (tc.DebugEnabled) Tr.Debug(tc, "ParseFolderJmsFromBytes() : folder as string = " + jms);
        ParseFolderJms(jms, persistenceFromMD);
        return;
      }
      catch (Exception e)
      {
        if (tc.DebugEnabled) Tr.Exception(tc, e);
        if (tc.EntryEnabled)
        {
          string methodName = "ParseFolderJmsFromBytes() via Exception";
          Tr.Exit(tc, methodName);
        }
        throw e;
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          string methodName = "ParseFolderJmsFromBytes()";
          Tr.Exit(tc, methodName);
        }
      }
    }


    //----------------------------------------------------------------------------
    // Method: WmqMessageBase.ParseFolderUsrFromBytes
    //----------------------------------------------------------------------------
    internal void ParseFolderUsrFromBytes(byte[] input, int offset, int length)
    {
      // Decodes the slice and adds its properties to this message. An empty slice becomes an empty
      // string, which ParseFolderUsr reports as NULL_FOLDER_MSG_FORMAT. The exact text <usr></usr>
      // is accepted and leaves the properties untouched.
      if (tc.EntryEnabled)
      {
        string methodName = "ParseFolderUsrFromBytes()";
        Tr.Entry(tc, methodName);
      }

      if (tc.DebugEnabled) Tr.Bytes(tc, input, offset, length, "ParseFolderUsrFromBytes() : input byte[]");

      try
      {
        string usr = null;

        // Verify input folder string is not empty or null
        if (input == null || input.Length == 0)
        {
          throw XMSErrUtil.NewException(typeof(XMSException), "NULL_ARGUMENT_CWSMQ0282",
                                          new object[2] {"input", "ParseFolderUsrFromBytes(byte[], int, int)"},
                                          null, this, tc, null);
        }

        usr = System.Text.Encoding.UTF8.GetString(input, offset, length);
        if (tc.DebugEnabled) Tr.Debug(tc, "ParseFolderUsrFromBytes() : folder as string = " + usr);
        ParseFolderUsr(usr);
        return;
      }
      catch (Exception e)
      {
        if (tc.DebugEnabled) Tr.Exception(tc, e);
        if (tc.EntryEnabled)
        {
          string methodName = "ParseFolderUsrFromBytes() via Exception";
          Tr.Exit(tc, methodName);
        }
        throw e;
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          string methodName = "ParseFolderUsrFromBytes()";
          Tr.Exit(tc, methodName);
        }
      }
    }

    //----------------------------------------------------------------------------
    // Method: WmqMessageBase.ParseFolderMqextFromBytes
    //----------------------------------------------------------------------------
    internal void ParseFolderMqextFromBytes(byte[] input, int offset, int length)
    {
      // Decodes the slice and applies any correlators to this message. Here an empty slice is
      // harmless, because ParseFolderMqext returns without change for an empty string, but a null
      // or zero-length array is still rejected before decoding.
      if (tc.EntryEnabled)
      {
        string methodName = "ParseFolderMqextFromBytes()";
        Tr.Entry(tc, methodName);
      }

      if (tc.DebugEnabled) Tr.Bytes(tc, input, offset, length, "ParseFolderMqextFromBytes() : input byte[]");

      try
      {
        string mqext = null;

        // Verify input folder string is not empty or null
        if (input == null || input.Length == 0)
        {
          throw XMSErrUtil.NewException(typeof(XMSException), "NULL_ARGUMENT_CWSMQ0282",
                                          new object[2] {"input", "ParseFolderMqextFromBytes(byte[], int, int)"},
                                          null, this, tc, null);
        }

        mqext = System.Text.Encoding.UTF8.GetString(input, offset, length);
        if (tc.DebugEnabled) Tr.Debug(tc, "ParseFolderMqextFromBytes() : folder as string = " + mqext);
        ParseFolderMqext(mqext);
        return;
      }
      catch (Exception e)
      {
        if (tc.DebugEnabled) Tr.Exception(tc, e);
        if (tc.EntryEnabled)
        {
          string methodName = "ParseFolderMqextFromBytes() via Exception";
          Tr.Exit(tc, methodName);
        }
        throw e;
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          string methodName = "ParseFolderMqextFromBytes()";
          Tr.Exit(tc, methodName);
        }
      }
    }


    //----------------------------------------------------------------------------
    // Method: WmqMessageBase.CreateFolderMcd
    //----------------------------------------------------------------------------
    internal string CreateFolderMcd(bool nullMessage)
    {
      if (tc.EntryEnabled)
      {
        string methodName = "CreateFolderMcd()";
        Tr.Entry(tc, methodName);
      }

      string mcd = null;
      try
      {
        string jmsType = JMSType;
        // Cleared on every call, so a message reused with a plain JMSType does not keep
        // descriptors parsed from an earlier mcd URI.
        msDomain = msSet = msType = msFormat = null;

        // If the jms type is an mcd URI, take the message descriptors from it
        if (jmsType != null && jmsType.StartsWith(MCD_URI_PREFIX))
        {
          // On a text or bytes message only...
          if ( messageClass_ == "XMS_MESSAGE_TYPE_TEXT" ||
               messageClass_ == "XMS_MESSAGE_TYPE_BYTES" )
          {
            // Fills msDomain and the optional msSet, msType and msFormat, or throws INVALID_VALUE
            // for a malformed URI. That exception leaves this method, because the try here has
            // only a finally for tracing.
            McdUriParse(jmsType);
          }
        }

        StringBuilder mcdBuf = new StringBuilder();
        mcdBuf.Append(FOLDER_MCD_START);

        // If no domain has been set, the <Msd> value is derived from the message class.
        if (msDomain == null)
        {
          string domain = null;

          // Each supported messageClass_ string maps to one jms_* class name, and ParseFolderMcd
          // maps that name back to the same message kind.
          switch (messageClass_)
          {
            case "XMS_MESSAGE_TYPE_TEXT" :
              domain = MSD_CLASS_TEXT;
              break;

            case "XMS_MESSAGE_TYPE_BYTES" :
              domain = MSD_CLASS_BYTES;
              break;

            case "XMS_MESSAGE_TYPE_BASE" :
              domain = MSD_CLASS_NONE;
              break;

            case "XMS_MESSAGE_TYPE_OBJECT" :
              domain = MSD_CLASS_OBJECT;
              break;

            case "XMS_MESSAGE_TYPE_MAP" :
              domain = MSD_CLASS_MAP;
              break;

            case "XMS_MESSAGE_TYPE_STREAM" :
              domain = MSD_CLASS_STREAM;
              break;

            default :
              domain = null;
              break;
          }

          // Any other messageClass_ value leaves domain null and fails the build with
          // INVALID_MSG_TYPE. A new message class therefore needs a case here and a matching one
          // in ParseFolderMcd.
          if (domain == null)
          {
            if (tc.DebugEnabled) Tr.Debug(tc, "CreateFolderMcd() : Unhandled message class = " + messageClass_);
            throw XMSErrUtil.NewException(typeof(XMSException), "INVALID_MSG_TYPE_CWSMQ0283",
                                            new object[2] {messageClass_, "CreateFolderMcd(bool)"},
                                            null, this, tc, null);
          }

          // The class name constants contain no markup, so they are appended without escaping,
          // unlike the JMSType text below.
          mcdBuf.Append(PROP_MSD_START);
          mcdBuf.Append(domain);
          mcdBuf.Append(PROP_MSD_END);

          // The JMSType travels as the value of the <Type> element in the mcd folder
          if (JMSType != null)
          {
            mcdBuf.Append(PROP_TYPE_START);
            EscapeXMLChars(mcdBuf, JMSType);
            mcdBuf.Append(PROP_TYPE_END);
          }
        }
        else
        {
          // The message descriptors were set explicitly. The <Msd> element's value is the domain string.
          if (tc.DebugEnabled) Tr.Debug(tc, "CreateFolderMcd() : msDomain is non-null. Value (unescaped) = " + msDomain);

          // msDomain comes from the JMSType text, so it is escaped. McdUriParse guarantees it is
          // non-empty.
          mcdBuf.Append(PROP_MSD_START);
          EscapeXMLChars(mcdBuf, msDomain);
          mcdBuf.Append(PROP_MSD_END);

          // Similarly, the <Set>, <Type> and <Fmt> elements are written if they were set.
          if (msSet != null && msSet.Length > 0)
          {
            if (tc.DebugEnabled) Tr.Debug(tc, "CreateFolderMcd() : msSet is non-null. Value (unescaped) = " + msSet);
            mcdBuf.Append(PROP_SET_START);
            EscapeXMLChars(mcdBuf, msSet);
            mcdBuf.Append(PROP_SET_END);
          }
          if (msType != null && msType.Length > 0)
          {
            if (tc.DebugEnabled) Tr.Debug(tc, "CreateFolderMcd() : msType is non-null. Value (unescaped) = " + msType);
            mcdBuf.Append(PROP_TYPE_START);
            EscapeXMLChars(mcdBuf, msType);
            mcdBuf.Append(PROP_TYPE_END);
          }
          if (msFormat != null && msFormat.Length > 0)
          {
            if (tc.DebugEnabled) Tr.Debug(tc, "CreateFolderMcd() : msFmt is non-null. Value (unescaped) = " + msFormat);
            mcdBuf.Append(PROP_FMT_START);
            EscapeXMLChars(mcdBuf, msFormat);
            mcdBuf.Append(PROP_FMT_END);
          }
        }

        mcdBuf.Append(FOLDER_MCD_END);
        mcd = mcdBuf.ToString();
        return mcd;
      }
      finally
      {
        // Runs on both success and failure. After an exception mcd is still null, so the trace
        // shows a null folder value.
        if (tc.DebugEnabled) Tr.Debug(tc, "CreateFolderMcd() : folder value = " + mcd);
        if (tc.EntryEnabled)
        {
          string methodName = "CreateFolderMcd()";
          Tr.Exit(tc, methodName);
        }
      }
    }


    //----------------------------------------------------------------------------
    // Method: WmqMessageBase.CreateFolderJms
    //----------------------------------------------------------------------------
    internal string CreateFolderJms(bool persistenceFromMD)
    {
      // Writes the jms folder in the fixed order Dst, Rto, Tms, Exp, Cid, Pri, Dlv, followed by
      // Gid and Seq for topic destinations. Each field that holds its default or unset value is
      // left out, and only Dst is mandatory.
      if (tc.EntryEnabled)
      {
        string methodName = "CreateFolderJms()";
        Tr.Entry(tc, methodName);
      }

      StringBuilder jmsBuf = new StringBuilder(100);
      jmsBuf.Append(FOLDER_JMS_START);

      string jmsDest = this.JMSDestinationAsString;
      // A destination is required; without one DESTINATION_NULL_OBJECT is thrown before anything
      // else is written.
      if (jmsDest == null || jmsDest == "")
      {
        if (tc.DebugEnabled) Tr.Debug(tc, "CreateFolderJms() : Null or empty destination string not expected");
        throw XMSErrUtil.NewException(typeof(XMSException), "DESTINATION_NULL_OBJECT_CWSMQ0284",
                                        new object[1] {"CreateFolderJms(bool)"},
                                        null, this, tc, null);
      }

      jmsBuf.Append(PROP_DESTINATION_START);
      EscapeXMLChars(jmsBuf, jmsDest);
      jmsBuf.Append(PROP_DESTINATION_END);

      string jmsReplyTo = this.JMSReplyToAsString;
      // Reply-to is optional; both null and empty leave the Rto element out.
      if (jmsReplyTo != null && jmsReplyTo != "")
      {
        jmsBuf.Append(PROP_REPLYTO_START);
        EscapeXMLChars(jmsBuf, jmsReplyTo);
        jmsBuf.Append(PROP_REPLYTO_END);
      }

      // JMSTimestamp ...
      long jmsTstamp = this.JMSTimestamp;
      // A zero timestamp counts as unset and is not written. ParseFolderJms then leaves
      // JMSTimestamp unchanged, because doneTms stays false.
      if (jmsTstamp != 0L)
      {
        jmsBuf.Append(PROP_TIMESTAMP_START);
        jmsBuf.Append(jmsTstamp);
        jmsBuf.Append(PROP_TIMESTAMP_END);
      }

      // JMSExpiration ...
      long jmsExpiry = this.JMSExpiration;
      // Both 0 and -2 are left out of the folder. Any other value, negative ones included, is
      // written as a decimal number.
      if (jmsExpiry != 0L && jmsExpiry != -2L)
      {
        jmsBuf.Append(PROP_EXPIRATION_START);
        jmsBuf.Append(jmsExpiry);
        jmsBuf.Append(PROP_EXPIRATION_END);
      }

      // When CorrelIdIsNative is true, no correlation id is written here at all. Otherwise it is
      // written only when it is non-null and does not start with ID_STRING.
      if (!CorrelIdIsNative)
      {
        // JMSCorrelationID ...
        string jmsCorrelId = this.JMSCorrelationID;
        if (jmsCorrelId != null && !jmsCorrelId.StartsWith(ID_STRING))
        {
          jmsBuf.Append(PROP_CORRELATIONID_START);
          EscapeXMLChars(jmsBuf, jmsCorrelId);
          jmsBuf.Append(PROP_CORRELATIONID_END);
        }
      }

      // JMSPriority ...
      int jmsPriority = this.JMSPriority;
      // Priority is written only when it differs from DEFAULT_PRIORITY. On read, a missing Pri
      // leaves JMSPriority as it is rather than resetting it to that default.
      if (jmsPriority != DEFAULT_PRIORITY)
      {
        jmsBuf.Append(PROP_PRIORITY_START);
        jmsBuf.Append(jmsPriority);
        jmsBuf.Append(PROP_PRIORITY_END);
      }

      // JMSDeliveryMode ...
      int jmsDeliveryMode = (int)this.JMSDeliveryMode;
      // Written unless hidden, or, when persistence comes from the MD, unless it is persistent (2)
      if (!persistenceFromMD && !hideDeliveryMode || persistenceFromMD && jmsDeliveryMode != XMSC.DELIVERY_PERSISTENT)
      {
        // Because && binds tighter than ||, the test reads (!persistenceFromMD &&
        // !hideDeliveryMode) || (persistenceFromMD && mode != DELIVERY_PERSISTENT). Traced: with
        // both flags false, Dlv is written. With persistenceFromMD true, a persistent mode is left
        // out and a non-persistent one is written. With persistenceFromMD false and
        // hideDeliveryMode true, nothing is written.
        jmsBuf.Append(PROP_DELIVERYMODE_START);
        jmsBuf.Append(jmsDeliveryMode);
        jmsBuf.Append(PROP_DELIVERYMODE_END);
      }

      // The following section is pub/sub related
      if (jmsDest.StartsWith("topic://"))
      {
        // Get group ID and seq no, and write it out iff not null
        Object gid = GetObjectProperty("JMSXGroupID");
        Object seq = GetObjectProperty("JMSXGroupSeq");
        // Only a string group id and a boxed int sequence are written; a value of another type,
        // such as a long sequence, is skipped without error. ParseFolderJms stores the sequence
        // back as an int, so a parsed value passes this test. These JMSX properties never reach
        // the usr folder, because CreateFolderUsr skips names beginning with JMS.
        if (gid is string)
        {
          jmsBuf.Append(PROP_GROUPID_START);
          EscapeXMLChars(jmsBuf, gid.ToString());
          jmsBuf.Append(PROP_GROUPID_END);
        }
        if (seq is int)
        {
          jmsBuf.Append(PROP_GROUPSEQ_START);
          jmsBuf.Append(seq.ToString());
          jmsBuf.Append(PROP_GROUPSEQ_END);
        }
      }

      jmsBuf.Append(FOLDER_JMS_END);

      if (tc.DebugEnabled) Tr.Debug(tc, "CreateFolderJms() : folder value = " + jmsBuf.ToString());
      if (tc.EntryEnabled)
      {
        string methodName = "CreateFolderJms()";
        Tr.Exit(tc, methodName);
      }
      return jmsBuf.ToString();
    }

    //----------------------------------------------------------------------------
    // Method: WmqMessageBase.CreateFolderUsr
    //----------------------------------------------------------------------------
    internal string CreateFolderUsr()
    {
      // Writes each property as one element through WriteTriplet, in the order PropertyNames
      // yields them, with the dt attribute chosen from the value's runtime type. For example,
      // properties color=red and n=5 give <usr><color>red</color><n dt='i4'>5</n></usr>. Names
      // beginning with JMS are skipped; the group and correlator properties among them are carried
      // in the jms and mqext folders instead.
      if (tc.EntryEnabled)
      {
        string methodName = "CreateFolderUsr()";
        Tr.Entry(tc, methodName);
      }

      // With no properties at all, the fixed empty folder is returned, and CreateFolderUsrAsBytes
      // turns it into null.
      if (this.PropertyCount == 0)
      {
        if (tc.DebugEnabled) Tr.Debug(tc, "CreateFolderUsr() : No properties, hence returning empty folder. Folder value = <usr></usr>");
        if (tc.EntryEnabled)
        {
          string methodName = "CreateFolderUsr()";
          Tr.Exit(tc, methodName);
        }
        return FOLDER_USR_EMPTY;
      }

      StringBuilder usrBuf = new StringBuilder(40);
      usrBuf.Append(FOLDER_USR_START);

      IEnumerator propNamesEnum = this.PropertyNames;
      String propName = null;
      Object value = null;
      while (propNamesEnum.MoveNext())
      {
        // Each item from PropertyNames is cast to String, so the enumerator must yield strings or
        // the cast throws InvalidCastException.
        propName = (String)propNamesEnum.Current;

        // Properties starting with JMS are not written to the usr folder
        if (!propName.StartsWith("JMS"))
        {
          value = this.GetObjectProperty(propName);

          // The value is of type Object, so it is written based on its runtime type.
          WriteTriplet(usrBuf, propName, value);
        }
      }

      usrBuf.Append(FOLDER_USR_END);

      if (tc.DebugEnabled) Tr.Debug(tc, "CreateFolderUsr() : folder value = " + usrBuf.ToString());
      if (tc.EntryEnabled)
      {
        string methodName = "CreateFolderUsr()";
        Tr.Exit(tc, methodName);
      }


      return usrBuf.ToString();
    }

    //----------------------------------------------------------------------------
    // Method: WmqMessageBase.CreateFolderMqext
    //----------------------------------------------------------------------------
    internal string CreateFolderMqext()
    {
      // Builds the mqext folder from the two correlator properties, each as a plain string element
      // without a dt attribute; an Arm value of a1 alone gives <mqext><Arm>a1</Arm></mqext>. When
      // both are null it returns FOLDER_MQEXT_EMPTY, which is null. An empty-string correlator is
      // not null, so it is written as an empty element.
      if (tc.EntryEnabled)
      {
        string methodName = "CreateFolderMqext()";
        Tr.Entry(tc, methodName);
      }

      // Check if both Arm and Wrm are null. If yes, early return
      string arm = this.JMSIBMArmCorrelator;
      string wrm = this.JMSIBMWrmCorrelator;
      if (arm == null && wrm == null)
      {
        if (tc.DebugEnabled) Tr.Debug(tc, "CreateFolderMqext() : mqext folder not needed. Returning null value.");
        if (tc.EntryEnabled)
        {
          string methodName = "CreateFolderMqext()";
          Tr.Exit(tc, methodName);
        }
        return FOLDER_MQEXT_EMPTY;
      }

      // If any one of Arm or Wrm is not null, we write the mqext folder.
      StringBuilder mqextBuf = new StringBuilder(40);
      mqextBuf.Append(FOLDER_MQEXT_START);

      // Write the Arm triplet first
      if (arm != null)
      {
        // Arm is written before Wrm, but ParseFolderMqext matches by element name, so the order
        // does not matter when reading.
        WriteTriplet(mqextBuf, PROP_ARM_NAME, arm);
      }

      // Write the Wrm triplet out
      if (wrm != null)
      {
        WriteTriplet(mqextBuf, PROP_WRM_NAME, wrm);
      }

      mqextBuf.Append(FOLDER_MQEXT_END);
      string mqext = mqextBuf.ToString();

      if (tc.DebugEnabled) Tr.Debug(tc, "CreateFolderMqext() : folder value = " + mqext);
      if (tc.EntryEnabled)
      {
        string methodName = "CreateFolderMqext()";
        Tr.Exit(tc, methodName);
      }

      return mqext;
    }


    //----------------------------------------------------------------------------
    // Method: WmqMessageBase.CreateFolderPsc
    //----------------------------------------------------------------------------
    internal string CreateFolderPsc()
    {
      // Builds the publish command folder only when both the topic and the connection id are set.
      // If either is null, the fixed <psc></psc> is returned and CreateFolderPscAsBytes yields
      // null. With topic t and connection id c the result is
      // <psc><Command>Publish</Command><PubOpt>None</PubOpt><Topic>t</Topic><UNIQUE_CONNECTION_ID>c</UNIQUE_CONNECTION_ID></psc>.
      if (tc.EntryEnabled)
      {
        string methodName = "CreateFolderPsc()";
        Tr.Entry(tc, methodName);
      }

      string jmsTopic = this.PubSubTopic;
      string jmsConnID = this.PubSubConnID;

      if (jmsTopic == null || jmsConnID == null)
      {
        if (tc.DebugEnabled) Tr.Debug(tc, "CreateFolderPsc() : psc folder not needed. Returning empty folder. Folder value = <psc></psc>");
        if (tc.EntryEnabled)
        {
          string methodName = "CreateFolderPsc()";
          Tr.Exit(tc, methodName);
        }
        return FOLDER_PSC_EMPTY;
      }

      // 1024 is only the starting capacity; the builder grows as needed for longer topics.
      StringBuilder pscBuf = new StringBuilder(1024);
      pscBuf.Append(FOLDER_PSC_START);

      // The Command and PubOpt elements are the same fixed text every time and are appended as is,
      // not through WriteTriplet.
      pscBuf.Append(PUB_CMD_PUB_OPTIONS);

      // Write the Topic triplet first
      WriteTriplet(pscBuf, PROP_TOPIC_NAME, jmsTopic);

      // Write the connection id triplet out
      WriteTriplet(pscBuf, PROP_CONNID_NAME, jmsConnID);

      pscBuf.Append(FOLDER_PSC_END);
      string psc = pscBuf.ToString();

      if (tc.DebugEnabled) Tr.Debug(tc, "CreateFolderPsc() : folder value = " + psc);
      if (tc.EntryEnabled)
      {
        string methodName = "CreateFolderPsc()";
        Tr.Exit(tc, methodName);
      }

      return psc;
    }

    //----------------------------------------------------------------------------
    // Method: WmqMessageBase.ParseFolderMcd
    //----------------------------------------------------------------------------
    internal static WmqMessage ParseFolderMcd(WmqSession session, string input, string fallbackClass)
    {
      // Reads an mcd folder and returns a new message from the session, with its kind chosen by
      // the Msd element and its JMSType set from the other elements. A jms_* class name picks the
      // matching message. Any other Msd value is kept as the domain of an mcd URI, and
      // fallbackClass then decides between text and bytes. Only direct children of the folder are
      // read.
      if (tc.EntryEnabled)
      {
        string methodName = "ParseFolderMcd()";
        Tr.Entry(tc, methodName);
      }

      try
      {
        // Verify session is not null
        if (session == null)
        {
          throw XMSErrUtil.NewException(typeof(XMSException), "SESSION_NULL_OBJECT_CWSMQ0285",
                                          new object[1] {"ParseFolderMcd(WmqSession, string, string)"},
                                          null, null, tc, null);
        }
        // Verify input folder string is not empty or null
        if (input == null || input == "")
        {
          throw XMSErrUtil.NewException(typeof(XMSException), "NULL_ARGUMENT_CWSMQ0282",
                                          new object[2] {"input", "ParseFolderMcd(WmqSession, string, string)"},
                                          null, null, tc, null);
        }
        // Verify input folder string value is not empty (empty tags only) formatted folder
        else if (input == FOLDER_MCD_EMPTY)
        {
          // The comparison happens before Trim, so only the exact text <mcd></mcd> is caught here.
          // With surrounding spaces it passes this check, parses with no Msd, and fails later with
          // ABSENT_XML_PROPERTY instead.
          throw XMSErrUtil.NewException(typeof(XMSException), "EMPTY_FOLDER_MSG_FORMAT_CWSMQ0281",
                                          new object[1] {"ParseFolderMcd(WmqSession, string, string)"},
                                          null, null, tc, null);
        }

        // Trim any leading and trailing spaces in the input folder string
        input = input.Trim();

        // Check if the folder starts with the correct prefix
        if (!input.StartsWith(FOLDER_MCD_START))
        {
          throw XMSErrUtil.NewException(typeof(XMSException), "MALFORMED_FOLDER_CWSMQ0286",
                                          new object[2] {input, "ParseFolderMcd(WmqSession, string, string)"},
                                          null, null, tc, null);
        }

        // Check if the folder ends with the correct suffix
        if (!input.EndsWith(FOLDER_MCD_END))
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "PMR - 39890,130,846 - Added code to parse folder end tag correctly");
    
          // Trailing text after the last end tag is dropped. For example, in a 40-character folder
          // whose last </mcd> starts at index 32, remChars is 40 - (32 + 6) = 2, so Substring(0,
          // 38) removes the two trailing characters.
          int indx = input.LastIndexOf(FOLDER_MCD_END, StringComparison.CurrentCulture);
          if (indx < 0)
          {
            if (tc.DebugEnabled) Tr.Debug(tc, "ParseMcdFolder() : Mcd folder string is null. Throwing exception...");

            throw IBM.XMS.Util.XMSErrUtils.NewException(typeof(XMSException), "NULL_FOLDER_MSG_FORMAT_CWSMQ0280",
                                                          new Object[1] {"ParseMcdFolder(string,string)"},
                                                          null, null, tc, null);
          }

          int length = input.Length;   // length of the parse string
          if (length > indx)
          {
            int remChars = length - (indx + FOLDER_MCD_END.Length);
            input = input.Substring(0, (length - remChars));
          }
        }

        if (tc.DebugEnabled) Tr.Debug(tc, "ParseFolderMcd() : folder as string = " + input);

        // The return value is created based on the message class encoded in the folder, and is then
        // populated with the rest of the message data by the caller
        WmqMessage retMsg = null;

        // Create a XmlTextReader to parse the folder XML for the known properties
        System.Xml.XmlTextReader textReader = CreateXmlTextReader(input);

        // keep reading till there are nodes
        String eltName = null;
        Object eltVal  = null;

        String msd = null;
        String domain = null;
        String mtype = null;
        String set = null;
        String fmt = null;

        // CreateXmlTextReader wraps the folder in one extra element, so the wrapper sits at depth
        // 0, <mcd> at depth 1 and its properties at depth 2. ProcessXmlTextReaderNode advances the
        // reader onto each element's text, and the next Read moves on from there.
        while (textReader.Read())
        {
          if (textReader.NodeType == System.Xml.XmlNodeType.Element)
          {
            // Only handle elements directly inside the folder. Ignore elements in any further nested levels.
            if (textReader.Depth == 2)
            {
              if (tc.DebugEnabled) Tr.Debug(tc, "ParseFolderMcd() : Entering element node = " + textReader.Name);

              // Every child is converted, unknown ones included. A child with an unsupported dt
              // attribute, or a value that fails its conversion, aborts the whole parse even
              // though that value would be ignored.
              eltVal = ProcessXmlTextReaderNode(textReader, out eltName);

              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "ParseFolderMcd() : Processed element node = " + eltName);
                if (eltVal != null)
                {
                  Tr.Debug(tc, "ParseFolderUsr() : Processed element value = [" + eltVal + "]");
                }
                else
                {
                  Tr.Debug(tc, "ParseFolderUsr() : Processed element value = <null>");
                }
              }

              // Elements other than Msd, Type, Set and Fmt are ignored, and if one repeats, the
              // last value wins. A nil element gives null, the same as an absent one.
              switch (eltName)
              {
                case PROP_MSD_NAME   :
                  msd  = (eltVal == null ? null:Convert.ToString(eltVal));
                  break;
                case PROP_TYPE_NAME  :
                  mtype  = (eltVal == null ? null:Convert.ToString(eltVal));
                  break;
                case PROP_SET_NAME  :
                  set  = (eltVal == null ? null:Convert.ToString(eltVal));
                  break;
                case PROP_FMT_NAME  :
                  fmt  = (eltVal == null ? null:Convert.ToString(eltVal));
                  break;
              }
            }
          }
        }

        // Close the reader after reading mcd properties
        if (textReader != null)
        {
          // All descriptor values are held in locals by now, so the reader can be closed before
          // the message is created.
          textReader.Close();
        }

        // Msd is mandatory. Without it, ABSENT_XML_PROPERTY is thrown with the whole folder text.
        if (msd != null)
        {
          // Initialize the return value, namely the right kind of Message, based on the <Msd> property value
          switch (msd)
          {
            case MSD_CLASS_TEXT   :
              // Text is set to null at once, so a text message created from the folder has a null
              // body until one is set.
              retMsg = session.CreateTextMessage();
              ((WmqTextMessage)retMsg).Text = null;
              break;

            case MSD_CLASS_BYTES  :
              retMsg = session.CreateBytesMessage();
              break;

            case MSD_CLASS_NONE :
              retMsg = session.CreateMessage();
              break;

            case MSD_CLASS_OBJECT :
              retMsg = session.CreateObjectMessage();
              break;

            case MSD_CLASS_MAP :
              retMsg = session.CreateMapMessage();
              break;

            case MSD_CLASS_STREAM:
              retMsg = session.CreateStreamMessage();
              break;

            default:
              // Not a JMS message class. The domain goes into the JMSType URI and the
              // message kind is taken from the fallback class.
              domain = msd;

              // fallbackClass must be the text or bytes class name. Any other value, including
              // null, makes a message with a non-JMS domain fail with INVALID_MSG_TYPE.
              if (tc.DebugEnabled) Tr.Debug(tc, "ParseFolderMcd() : Using fallback class = " + fallbackClass);

              if (fallbackClass == "XMS_MESSAGE_TYPE_TEXT")
              {
                retMsg = session.CreateTextMessage();
                ((WmqTextMessage)retMsg).Text = null;
              }
              else if (fallbackClass == "XMS_MESSAGE_TYPE_BYTES")
              {
                retMsg = session.CreateBytesMessage();
              }
              else
              {
                throw XMSErrUtil.NewException(typeof(XMSException), "INVALID_MSG_TYPE_CWSMQ0283",
                                                new object[2] {msd, "ParseFolderMcd(WmqSession, string, string)"},
                                                null, null, tc, null);
              }
              break;
          }
        }
        else
        {
          // The <Msd> element is mandatory
          throw XMSErrUtil.NewException(typeof(XMSException), "ABSENT_XML_PROPERTY_CWSMQ0287",
                                          new object[3] {input, PROP_MSD_NAME, "ParseFolderMcd(WmqSession, string, string)"},
                                          null, null, tc, null);
        }

        string jmsType = McdUriCreate(domain, set, mtype, fmt);
        if (jmsType == null)
        {
          // Without a URI, the JMSType is the value of the <Type> element in the mcd folder
          retMsg.JMSType = mtype;
        }
        else
        {
          retMsg.JMSType = jmsType;
        }

        return retMsg;
      }
      catch (Exception e)
      {
        if (tc.DebugEnabled) Tr.Exception(tc, e);
        if (tc.EntryEnabled)
        {
          string methodName = "ParseFolderMcd() via Exception";
          Tr.Exit(tc, methodName);
        }
        throw e;
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          string methodName = "ParseFolderMcd()";
          Tr.Exit(tc, methodName);
        }
      }
    }


    //----------------------------------------------------------------------------
    // Method: WmqMessageBase.ParseFolderJms
    //----------------------------------------------------------------------------
    internal void ParseFolderJms(string input, bool persistenceFromMD)
    {
      if (tc.EntryEnabled)
      {
        string methodName = "ParseFolderJms()";
        Tr.Entry(tc, methodName);
      }

      try
      {
        // Verify input folder string is not empty or null
        if (input == null || input == "")
        {
          throw XMSErrUtil.NewException(typeof(XMSException), "NULL_ARGUMENT_CWSMQ0282",
                                          new object[2] {"input", "ParseFolderJms(string, bool)"},
                                          null, this, tc, null);
        }
        // Verify input folder string value is not empty (empty tags only) formatted folder
        else if (input == FOLDER_JMS_EMPTY)
        {
          throw XMSErrUtil.NewException(typeof(XMSException), "EMPTY_FOLDER_MSG_FORMAT_CWSMQ0281",
                                          new object[1] {"ParseFolderJms(string, bool)"},
                                          null, this, tc, null);
        }

        // Trim any leading and trailing spaces in the input folder string
        input = input.Trim();

        // Check if the folder starts with the correct prefix
        if (!input.StartsWith(FOLDER_JMS_START))
        {
          throw XMSErrUtil.NewException(typeof(XMSException), "MALFORMED_FOLDER_CWSMQ0286",
                                          new object[2] {input, "ParseFolderJms(string, bool)"},
                                          null, this, tc, null);
        }

        // Check if the folder ends with the correct suffix
        if (!input.EndsWith(FOLDER_JMS_END))
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "PMR - 39890,130,846 - Added code to parse folder end tag correctly");
    
          // Same trailing-text trim as in ParseFolderMcd, here for the </jms> end tag.
          int indx = input.LastIndexOf(FOLDER_JMS_END, StringComparison.CurrentCulture);
          if (indx < 0)
          {
            if (tc.DebugEnabled) Tr.Debug(tc, "ParseJmsFolder() : Jms folder string is null. Throwing exception...");

            throw IBM.XMS.Util.XMSErrUtils.NewException(typeof(XMSException), "NULL_FOLDER_MSG_FORMAT_CWSMQ0280",
                                                          new Object[1] {"ParseJmsFolder(string)"},
                                                          null, this, tc, null);
          }

          int length = input.Length;   // length of the parse string
          if (length > indx)
          {
            int remChars = length - (indx + FOLDER_JMS_END.Length);
            input = input.Substring(0, (length - remChars));
          }
        }

        if (tc.DebugEnabled) Tr.Debug(tc, "ParseFolderJms() : folder as string = " + input);

        // Create a XmlTextReader to parse the folder XML for the known properties
        XmlTextReader textReader = CreateXmlTextReader(input);

        // keep reading till there are nodes
        String eltName = null;
        Object eltVal  = null;

        String strDst = null;
        String strRto = null;
        long lngTms = 0L;
        long lngExp = 0L;
        String strCid = null;
        int intPri = 0;
        int intDmo = 0;
        String strGid = null;
        int intSeq = 0;

        // The done flags separate an element that was present, even with a nil or zero value, from
        // one that was missing. Only present elements are written back to the message, so a nil
        // Dst sets the destination to null.
        bool doneDest  = false;
        bool doneRto   = false;
        bool doneTms   = false;
        bool doneExp   = false;
        bool doneCid   = false;
        bool donePri   = false;
        bool doneDmo   = false;
        bool doneGid   = false;
        bool doneSeq   = false;
        
        while (textReader.Read())
        {
          if (textReader.NodeType == System.Xml.XmlNodeType.Element)
          {
            // Only handle elements at the first level of indentation. Ignore elements
            // in any further nested levels.
            if (textReader.Depth == 2)
            {
              if (tc.DebugEnabled) Tr.Debug(tc, "ParseFolderJms() : Entering element node = " + textReader.Name);

              // Store the values read, so that the properties can be set after the folder has been read.
              eltVal = ProcessXmlTextReaderNode(textReader, out eltName);

              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "ParseFolderJms() : Processed element node = " + eltName);
                if (eltVal != null)
                {
                  Tr.Debug(tc, "ParseFolderUsr() : Processed element value = [" + eltVal + "]");
                }
                else
                {
                  Tr.Debug(tc, "ParseFolderUsr() : Processed element value = <null>");
                }
              }


              // Numeric elements go through Convert, which accepts either the typed value from a
              // dt attribute or a plain string. A string such as abc in Tms throws FormatException
              // and stops the parse. A repeated element overwrites the earlier value.
              switch (eltName)
              {
                case PROP_DESTINATION_NAME    :
                  doneDest = true;
                  strDst  = (eltVal == null ? null:Convert.ToString(eltVal));
                  break;
                case PROP_REPLYTO_NAME    :
                  doneRto = true;
                  strRto  = (eltVal == null ? null:Convert.ToString(eltVal));
                  break;
                case PROP_TIMESTAMP_NAME  :
                  doneTms = true;
                  lngTms  = (eltVal == null ? 0L:Convert.ToInt64(eltVal));
                  break;
                case PROP_EXPIRATION_NAME :
                  doneExp = true;
                  lngExp  = (eltVal == null ? 0L:Convert.ToInt64(eltVal));
                  break;
                case PROP_CORRELATIONID_NAME    :
                  doneCid = true;
                  strCid  = (eltVal == null ? null:Convert.ToString(eltVal));
                  break;
                case PROP_PRIORITY_NAME    :
                  donePri = true;
                  intPri  = (eltVal == null ? 0:Convert.ToInt32(eltVal));
                  break;
                case PROP_DELIVERYMODE_NAME    :
                  doneDmo = true;
                  intDmo  = (eltVal == null ? 0:Convert.ToInt32(eltVal));
                  break;
                case PROP_GROUPID_NAME    :
                  doneGid = true;
                  strGid  = (eltVal == null ? null:Convert.ToString(eltVal));
                  break;
                case PROP_GROUPSEQ_NAME    :
                  doneSeq = true;
                  intSeq  = (eltVal == null ? 0:Convert.ToInt32(eltVal));
                  break;
              }
            }
          }
        }

        // Close the reader after reading jms properties
        if (textReader != null)
        {
          textReader.Close();
        }

        // Write valid properties to the Message
        if (doneDest)
        {
          JMSDestinationAsString = strDst;
        }
        else
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "ParseFolderJms() : Did not find Dst property in jms folder");
        }
        if (doneRto)
        {
          JMSReplyToAsString = strRto;
        }
        else
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "ParseFolderJms() : Did not find Rto property in jms folder");
        }
        if (doneTms)
        {
          JMSTimestamp = lngTms;
        }
        else
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "ParseFolderJms() : Did not find Tms property in jms folder");
        }
        if (doneExp)
        {
          JMSExpiration = lngExp;
        }
        else
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "ParseFolderJms() : Did not find Exp property in jms folder");
        }
        if (doneCid)
        {
          JMSCorrelationID = strCid;
        }
        else
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "ParseFolderJms() : Did not find Cid property in jms folder");
        }
        if (donePri)
        {
          JMSPriority = intPri;
        }
        else
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "ParseFolderJms() : Did not find Pri property in jms folder");
        }
        // Dlv is ignored when persistenceFromMD is set, which matches CreateFolderJms leaving a
        // persistent mode out in that case. Otherwise the two known delivery mode values set
        // Persistence to 0 or 1 directly, and any other number is ignored.
        if (doneDmo)
        {
          if (persistenceFromMD)
          {
            if (tc.DebugEnabled) Tr.Debug(tc, "ParseFolderJms() : Dlv property exists in jms folder, but being ignored since persistenceFromMD is true");
          }
          else if (intDmo == XMSC.DELIVERY_NOT_PERSISTENT)
          {
            // Non-persistent delivery. Set directly rather than through JMSDeliveryMode.
            this.Persistence = 0;
          }
          else if (intDmo == XMSC.DELIVERY_PERSISTENT)
          {
            // Persistent delivery. Set directly rather than through JMSDeliveryMode.
            this.Persistence = 1;
          }
          else
          {
            if (tc.DebugEnabled) Tr.Debug(tc, "ParseFolderJms() : Dlv property exists in jms folder, but being ignored since value is unexpected. value = " + intDmo);
          }
        }
        else
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "ParseFolderJms() : Did not find Dlv property in jms folder");
        }
        if (doneGid)
        {
          // The group id and sequence come back as JMSX properties, the sequence as an int, so
          // CreateFolderJms writes both again for topic destinations.
          SetObjectProperty("JMSXGroupID", strGid);
        }
        else
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "ParseFolderJms() : Did not find Gid property in jms folder");
        }
        if (doneSeq)
        {
          SetObjectProperty("JMSXGroupSeq", intSeq);
        }
        else
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "ParseFolderJms() : Did not find Seq property in jms folder");
        }
        return;
      }
      catch (Exception e)
      {
        if (tc.DebugEnabled) Tr.Exception(tc, e);
        if (tc.EntryEnabled)
        {
          string methodName = "ParseFolderJms() via Exception";
          Tr.Exit(tc, methodName);
        }
        throw e;
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          string methodName = "ParseFolderJms()";
          Tr.Exit(tc, methodName);
        }
      }
    }

    //----------------------------------------------------------------------------
    // Method: WmqMessageBase.ParseFolderUsr
    //----------------------------------------------------------------------------
    internal void ParseFolderUsr(string input)
    {
      // Turns each direct child of the usr folder into a message property through
      // SetObjectProperty, typed by its dt attribute. <usr><color>red</color><n
      // dt='i4'>5</n></usr> sets color to the string red and n to the int 5. A name attribute
      // replaces the element name, and a nil element sets the property to null. Properties are set
      // while reading, so a bad element midway leaves the earlier properties already set.
      if (tc.EntryEnabled)
      {
        string methodName = "ParseFolderUsr()";
        Tr.Entry(tc, methodName);
      }

      try
      {

        // Verify input folder string is not empty or null
        if (input == null || input == "")
        {
          // A null or empty string is an error here. The exact text <usr></usr>, however, is a
          // normal empty folder and returns at once.
          throw XMSErrUtil.NewException(typeof(XMSException), "NULL_FOLDER_MSG_FORMAT_CWSMQ0280",
                                          new object[1] {"ParseFolderUsr(string)"},
                                          null, this, tc, null);
        }
        // Verify input folder string value is not empty (empty tags only) formatted folder
        else if (input == FOLDER_USR_EMPTY)
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "ParseFolderUsr() : User folder empty. No user properties exist.");
          return;
        }

        // Trim any leading and trailing spaces in the input folder string
        input = input.Trim();

        // Check if the folder starts with the correct prefix
        if (!input.StartsWith(FOLDER_USR_START))
        {
          throw XMSErrUtil.NewException(typeof(XMSException), "MALFORMED_FOLDER_CWSMQ0286",
                                          new object[2] {input, "ParseFolderUsr(string)"},
                                          null, this, tc, null);
        }

        // Check if the folder ends with the correct suffix
        if (!input.EndsWith(FOLDER_USR_END))
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "PMR - 39890,130,846 - Added code to parse folder end tag correctly");
    
          int indx = input.LastIndexOf(FOLDER_USR_END, StringComparison.CurrentCulture);
          if (indx < 0)
          {
            if (tc.DebugEnabled) Tr.Debug(tc, "ParseUsrFolder() : User folder string is null. Throwing exception...");
            throw IBM.XMS.Util.XMSErrUtils.NewException(typeof(XMSException), "NULL_FOLDER_MSG_FORMAT_CWSMQ0280",
                                                          new Object[1] {"ParseUsrFolder(string)"},
                                                          null, this, tc, null);
          }

          int length = input.Length;   // length of the parse string
          if (length > indx)
          {
            int remChars = length - (indx + FOLDER_USR_END.Length);
            input = input.Substring(0, (length - remChars));
          }
        }

        if (tc.DebugEnabled) Tr.Debug(tc, "ParseFolderUsr() : folder as string = " + input);

        // Create a XmlTextReader to parse the folder XML for the user properties
        XmlTextReader textReader = CreateXmlTextReader(input);

        // keep reading till there are nodes
        String eltName = null;
        Object eltVal  = null;

        while (textReader.Read())
        {
          if (textReader.NodeType == System.Xml.XmlNodeType.Element)
          {
            // Only handle elements at the first level of indentation. Ignore elements
            // in any further nested levels.
            if (textReader.Depth == 2)
            {
              if (tc.DebugEnabled) Tr.Debug(tc, "ParseFolderUsr() : Entering element node = " + textReader.Name);
              eltVal = ProcessXmlTextReaderNode(textReader, out eltName);

              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "ParseFolderUsr() : Processed element node = " + eltName);
                if (eltVal != null)
                {
                  Tr.Debug(tc, "ParseFolderUsr() : Processed element value = [" + eltVal + "]");
                }
                else
                {
                  Tr.Debug(tc, "ParseFolderUsr() : Processed element value = <null>");
                }
              }

              // Set the property in the Message
              SetObjectProperty(eltName, eltVal);
            }
          }
        }

        // Close the reader after reading user properties
        if (textReader != null)
        {
          textReader.Close();
        }

        return;
      }
      catch (Exception e)
      {
        if (tc.DebugEnabled) Tr.Exception(tc, e);
        if (tc.EntryEnabled)
        {
          string methodName = "ParseFolderUsr() via Exception";
          Tr.Exit(tc, methodName);
        }
        throw e;
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          string methodName = "ParseFolderUsr()";
          Tr.Exit(tc, methodName);
        }
      }
    }

    //----------------------------------------------------------------------------
    // Method: WmqMessageBase.ParseFolderMqext
    //----------------------------------------------------------------------------
    internal void ParseFolderMqext(string input)
    {
      // Reads the optional mqext folder; null or empty input is allowed and leaves the message
      // unchanged. Arm and Wrm set the two correlators, and any other element is only traced.
      // Convert.ToString turns a nil value into an empty string, so an Arm marked xsi:nil sets the
      // correlator to empty rather than null.
      if (tc.EntryEnabled)
      {
        string methodName = "ParseFolderMqext()";
        Tr.Entry(tc, methodName);
      }

      try
      {
        // Verify input folder string is not empty or null. We allow a null/empty mqext folder
        if (input == null || input == "")
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "ParseFolderMqext() : mqext folder string is null. Early return.");
          return;
        }

        // Trim any leading and trailing spaces in the input folder string
        input = input.Trim();

        // Check if the folder starts with the correct prefix
        if (!input.StartsWith(FOLDER_MQEXT_START))
        {
          throw XMSErrUtil.NewException(typeof(XMSException), "MALFORMED_FOLDER_CWSMQ0286",
                                          new object[2] {input, "ParseFolderMqext(string)"},
                                          null, this, tc, null);
        }

        // Check if the folder ends with the correct suffix
        if (!input.EndsWith(FOLDER_MQEXT_END))
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "PMR - 39890,130,846 - Added code to parse folder end tag correctly");
    
          int indx = input.LastIndexOf(FOLDER_MQEXT_END, StringComparison.CurrentCulture);
          if (indx < 0)
          {
            if (tc.DebugEnabled) Tr.Debug(tc, "ParseMQExtFolder() : MQExt folder string is null. Throwing exception...");
            throw IBM.XMS.Util.XMSErrUtils.NewException(typeof(XMSException), "NULL_FOLDER_MSG_FORMAT_CWSMQ0280",
                                                          new Object[1] {"ParseMQExtFolder(string)"},
                                                          null, this, tc, null);
          }

          int length = input.Length;   // length of the parse string
          if (length > indx)
          {
            int remChars = length - (indx + FOLDER_MQEXT_END.Length);
            input = input.Substring(0, (length - remChars));
          }
        }

        if (tc.DebugEnabled) Tr.Debug(tc, "ParseFolderMqext() : folder as string = " + input);

        // Create a XmlTextReader to parse the folder XML for the mqext properties
        XmlTextReader textReader = CreateXmlTextReader(input);

        // keep reading till there are nodes
        String eltName = null;
        Object eltVal  = null;

        while (textReader.Read())
        {
          if (textReader.NodeType == System.Xml.XmlNodeType.Element)
          {
            // Only handle elements at the first level of indentation. Ignore elements
            // in any further nested levels.
            if (textReader.Depth == 2)
            {
              if (tc.DebugEnabled) Tr.Debug(tc, "ParseFolderMqext() : Entering element node = " + textReader.Name);
              eltVal = ProcessXmlTextReaderNode(textReader, out eltName);

              if (tc.DebugEnabled)
              {
                Tr.Debug(tc, "ParseFolderMqext() : Processed element node = " + eltName);
                if (eltVal != null)
                {
                  Tr.Debug(tc, "ParseFolderMqext() : Processed element value = [" + eltVal + "]");
                }
                else
                {
                  Tr.Debug(tc, "ParseFolderMqext() : Processed element value = <null>");
                }
              }

              // Set the property in the Message
              if (eltName == PROP_ARM_NAME)
              {
                this.JMSIBMArmCorrelator = Convert.ToString(eltVal);
              }
              else if (eltName == PROP_WRM_NAME)
              {
                this.JMSIBMWrmCorrelator = Convert.ToString(eltVal);
              }
              else
              {
                if (tc.DebugEnabled) Tr.Debug(tc, "ParseFolderMqext() : Unexpected property = " + eltName + " found, with value = " + eltVal);
              }

            }
          }
        }

        // Close the reader after reading mqext properties
        if (textReader != null)
        {
          textReader.Close();
        }

        return;
      }
      catch (Exception e)
      {
        if (tc.DebugEnabled) Tr.Exception(tc, e);
        if (tc.EntryEnabled)
        {
          string methodName = "ParseFolderMqext() via Exception";
          Tr.Exit(tc, methodName);
        }
        throw e;
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          string methodName = "ParseFolderMqext()";
          Tr.Exit(tc, methodName);
        }
      }
    }


    //----------------------------------------------------------------------------
    // Method: WmqMessageBase.WriteTriplet
    //----------------------------------------------------------------------------
    protected static void WriteTriplet(StringBuilder output, string name, Object value)
    {
      // Writes the old style, in which the property name is the element name.
      WriteTriplet(output, name, value, false);
    }


    //----------------------------------------------------------------------------
    // Method: WmqMessageBase.WriteTriplet
    //----------------------------------------------------------------------------
    protected static void WriteTriplet(StringBuilder output, string name, Object value, bool newStyle)
    {
      // Appends one element holding a name, a type and a value. The name goes into the tag, or
      // into a name attribute of an elt element when newStyle is set, and the value's runtime type
      // picks the dt attribute that ProcessXmlTextReaderNode reads back. Name n with value 5 gives
      // <n dt='i4'>5</n>, or <elt name="n" dt='i4'>5</elt> with newStyle; a null value gives <n
      // xsi:nil='true'></n>.
      if (tc.EntryEnabled)
      {
        string methodName = "WriteTriplet()";
        Tr.Entry(tc, methodName);
      }

      if (tc.DebugEnabled)
      {
        Tr.Debug(tc, "WriteTriplet() : Property name = " + name);
        Tr.Debug(tc, "WriteTriplet() : New map message style = " + newStyle);
      }

      if (output == null)
      {
        throw XMSErrUtil.NewException(typeof(XMSException), "NULL_ARGUMENT_CWSMQ0282",
                                        new object[2] {"output", "WriteTriplet(StringBuilder, string, Object, bool)"},
                                        null, null, tc, null);
      }

      // First, add the name of the element as the start tag for the name value pair.
      output.Append("<");
      if (newStyle)
        output.Append("elt name=\"" + name + "\"");
      else
        output.Append(name);

      // Then close the start tag with the datatype attribute that matches the value's type,
      // followed by the value.
      if (value is string)
      {
        // Strings carry no dt attribute. The reader treats a missing dt as string, so they still
        // round-trip.
        output.Append(">");
        EscapeXMLChars(output, (String)value);
      }
      else if (value is int)
      {
        output.Append(DATATYPE_INT);
        output.Append((int)value);
      }
      else if (value is short)
      {
        output.Append(DATATYPE_SHORT);
        output.Append((short)value);
      }
      else if (value is byte)
      {
        output.Append(DATATYPE_BYTE);
        // A byte is written as a signed value, so 200 becomes -56 and reads back through
        // Convert.ToSByte as the sbyte -56 rather than as a byte.
        output.Append((sbyte)(byte)value);
      }
      else if (value is long)
      {
        output.Append(DATATYPE_LONG);
        output.Append((long)value);
      }
      else if (value is float)
      {
        output.Append(DATATYPE_FLOAT);
        // The R round-trip format with the invariant culture always uses a period as the decimal
        // separator, and ProcessXmlTextReaderNode parses with the same culture.
        output.Append(((float)value).ToString("R", CultureInfo.InvariantCulture));
      }
      else if (value is double)
      {
        output.Append(DATATYPE_DOUBLE);
        output.Append(((double)value).ToString("R", CultureInfo.InvariantCulture));
      }
      else if (value is byte[])
      {
        // Hex encode the byte array and encapsulate XML start tag accordingly
        output.Append(DATATYPE_BYTEARRAY);
        try
        {
          // BinToHex appends the hex digits straight into output. A conversion failure is traced
          // with the array and rethrown.
          BinToHex.Convert((byte[])value, 0, ((byte[])value).Length, output);
        }
        catch (Exception ex)
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "WriteTriplet() : Failed to convert byte[] to hex string, byte[] = " + value);
          throw ex;
        }
      }
      else if (value is bool)
      {
        // TRUE and FALSE are written out as 1 and 0
        output.Append(DATATYPE_BOOL);
        // Booleans are written as 1 and 0, the only two values the parser accepts for dt boolean.
        output.Append(((bool)value == true ? "1":"0"));
      }
      else if (value is char)
      {
        output.Append(DATATYPE_CHAR);
        EscapeXMLChars(output, ((char)value).ToString());
      }
      else if (value == null)
      {
        // A null value has no content, only the nil attribute, so the reader returns null for it
        // before reading any text.
        output.Append(DATA_NULL_VALUE);
      }
      else
      {
        // In the else part, we create a string out of unknown type, and write it out.
        output.Append(">");
        // Any other type is written as its ToString text without a dt attribute, so it reads back
        // as a string rather than as its original type.
        EscapeXMLChars(output, ("" + value));
      }

      // Write the end tag.
      output.Append("</");
      if (newStyle)
        output.Append("elt");
      else
        output.Append(name);
      output.Append(">");

      if (tc.DebugEnabled) Tr.Debug(tc, "WriteTriplet() : Wrote triplet.");
      if (tc.EntryEnabled)
      {
        string methodName = "WriteTriplet()";
        Tr.Exit(tc, methodName);
      }
    }


    //----------------------------------------------------------------------------
    // Method: WmqMessageBase.CreateXmlTextReader
    //----------------------------------------------------------------------------
    protected static XmlTextReader CreateXmlTextReader(string xml)
    {
      // Prepares folder text for XmlTextReader. The folders use an xsi prefix they never declare,
      // which a namespace-aware reader rejects, so every xsi:nil is renamed to xsi_ns:nil. The
      // text is then wrapped in an xsiwrapper element that binds xsi_ns to the namespace
      // xsi_explicitns, under which ProcessXmlTextReaderNode looks up nil. The wrapper is why
      // folder properties sit at depth 2 in every parser.
      if (xml == null)
      {
        throw XMSErrUtil.NewException(typeof(XMSException), "NULL_ARGUMENT_CWSMQ0282",
                                        new object[2] {"xml", "CreateXmlTextReader(string)"},
                                        null, null, tc, null);
      }

      // "xsi:nil" is changed to "xsi_ns:nil" and the text is wrapped in <xsiwrapper>
      // to declare that namespace, so that the reader can read it.
      xml = xml.Replace("xsi:nil", "xsi_ns:nil");
      xml = "<xsiwrapper xmlns:xsi_ns=\"xsi_explicitns\">" + xml + "</xsiwrapper>";

      // Create a new XMLTextReader from the MQRFH2 folder in XML
      XmlTextReader xmlTextReader = new XmlTextReader(new System.IO.StringReader(xml));
      // A DTD makes the reader throw, and with no resolver set, no external resource is fetched
      // while reading.
      xmlTextReader.DtdProcessing = DtdProcessing.Prohibit;
      xmlTextReader.XmlResolver = null;

      return xmlTextReader;
    }


    //----------------------------------------------------------------------------
    // Method: WmqMessageBase.ProcessXmlTextReaderNode
    //----------------------------------------------------------------------------
    protected static Object ProcessXmlTextReaderNode(XmlTextReader tr, out string elementName)
    {
      // Default overload, passing false for newStyle.
      return ProcessXmlTextReaderNode(tr, out elementName, false);
    }


    //----------------------------------------------------------------------------
    // Method: WmqMessageBase.ProcessXmlTextReaderNode
    //----------------------------------------------------------------------------
    protected static Object ProcessXmlTextReaderNode(XmlTextReader tr, out string elementName, bool newStyle)
    {
      // Called with the reader on a start element. It reads the dt, nil and name attributes, steps
      // once to the text node, converts that text according to dt, and leaves the reader there for
      // the caller's next Read. A name attribute replaces elementName, so <elt name="n"
      // dt='i2'>7</elt> returns the short 7 under the name n. A missing dt means string.
      if (tc.EntryEnabled)
      {
        string methodName = "ProcessXmlTextReaderNode()";
        Tr.Entry(tc, methodName);
      }

      // The element text is read by calling Read() and then taking the Value of the text node.
      Object result;

      string eltValue  = null;
      string dataType  = null;
      string attrNilValue = null;

      elementName = tr.Name;
      if (tc.DebugEnabled) Tr.Debug(tc, "ProcessXmlTextReaderNode() : Processing element = " + elementName);

      string newName = null;

      // If a name attribute is present, it is used as the name
      if (tr.AttributeCount > 0)
      {
        // Read the dt attribute to handle the different types
        dataType = tr.GetAttribute("dt");
        if (dataType != null && tc.DebugEnabled) Tr.Debug(tc, "ProcessXmlTextReaderNode() : Found dt attribute, value = " + dataType);

        // Read the nil attribute, if any. 
        attrNilValue = tr.GetAttribute("nil", "xsi_explicitns");
        // The nil attribute is found under xsi_explicitns only because CreateXmlTextReader renamed
        // its prefix and declared that namespace.
        if (attrNilValue != null && tc.DebugEnabled) Tr.Debug(tc, "ProcessXmlTextReaderNode() : Found xsi:nil, value = " + attrNilValue);

        // Read the name
        newName = tr.GetAttribute("name");
        // A name attribute takes precedence over the element name for every caller, whichever
        // style was used to write the folder.
        if (newName != null)
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "ProcessXmlTextReaderNode() : Found name attribute, value = " + newName);
          elementName = newName;
          if (tc.DebugEnabled) Tr.Debug(tc, "ProcessXmlTextReaderNode() : New element name = " + elementName);
        }
      }

      // If the element is set to Null explicitly, we can return right away.
      if (attrNilValue != null && attrNilValue == "true")
      {
        // Reached only for the exact value true; xsi:nil='false' or any other value carries on to
        // read the text like a normal element.
        if (tc.DebugEnabled) Tr.Debug(tc, "ProcessXmlTextReaderNode() : Element explicitly set to null using xsi:nil");

        if (tc.EntryEnabled)
        {
          string methodName = "ProcessXmlTextReaderNode()";
          Tr.Exit(tc, methodName);
        }
        return null;
      }

      // If the datatype field was not set in the folder, pick up the default
      if (dataType == null)
      {
        dataType = WmqMessageBase.DT_ATTR_STRING;
      }

      // Read the node value as a string first
      tr.Read();
      // For an element with no text, such as <n></n>, the step lands on the end element, whose
      // Value is empty. A string element then becomes empty, while a numeric one fails to convert.
      eltValue = tr.Value;
      if (tc.DebugEnabled) Tr.Debug(tc, "ProcessXmlTextReaderNode() : Element value as string = " + eltValue);

      // Convert the node value as appropriate
      try
      {
        switch (dataType)
        {
          case WmqMessageBase.DT_ATTR_STRING    :
            result = eltValue;
            break;

          case WmqMessageBase.DT_ATTR_INT    :
            result = Convert.ToInt32(eltValue);
            break;

          case WmqMessageBase.DT_ATTR_SHORT  :
            result = Convert.ToInt16(eltValue);
            break;

          case WmqMessageBase.DT_ATTR_BYTE :
            // 'i1' becomes a signed byte, so the value must lie between -128 and 127; a larger
            // number throws OverflowException.
            result = Convert.ToSByte(eltValue);
            break;

          case WmqMessageBase.DT_ATTR_LONG :
          case WmqMessageBase.DT_ATTR_INT_ANY :
            result = Convert.ToInt64(eltValue);
            break;

          case WmqMessageBase.DT_ATTR_FLOAT :
            result = Convert.ToSingle(eltValue, CultureInfo.InvariantCulture);
            break;

          case WmqMessageBase.DT_ATTR_DOUBLE :
            result = Convert.ToDouble(eltValue, CultureInfo.InvariantCulture);
            break;

          case WmqMessageBase.DT_ATTR_BYTEARRAY :
            // An empty bin.hex element means a zero-length array; HexToBin is only called on
            // non-empty text.
            if (eltValue.Length != 0)
            {
              try
              {
                result = WMQXMSUtil.HexToBin(eltValue, 0);
              }
              catch (Exception ex)
              {
                if (tc.DebugEnabled) Tr.Debug(tc, "ProcessXmlTextReaderNode() : Failed to convert hex string to byte[], hex string = " + eltValue);
                throw ex;
              }
            }
            else
            {
              result = new byte[0];
            }
            break;

          case WmqMessageBase.DT_ATTR_BOOL  :
            // Only the exact strings 1 and 0 are accepted. Values such as true, false or padded
            // text raise the CONVERT_BOOLEAN MessageFormatException.
            if (eltValue == "1")
              result = true;
            else if (eltValue == "0")
              result = false;
            else
              throw (MessageFormatException)XMSErrUtil.NewException(typeof(MessageFormatException), "CONVERT_BOOLEAN_CWSMQ0289",
                                                                      new object[1] {eltValue},
                                                                      null, null, tc, null);
            break;

          case WmqMessageBase.DT_ATTR_CHAR :
            // Convert.ToChar needs exactly one character; an empty or longer string throws
            // FormatException.
            result = Convert.ToChar(eltValue);
            break;

          default:
            // An unknown dt value is a format error rather than falling back to a string.
            throw (MessageFormatException)XMSErrUtil.NewException(typeof(MessageFormatException), "INVALID_PROPERTY_TYPE_CWSMQ0288",
                                                                    new object[2] {dataType, "ProcessXmlTextReaderNode(XmlTextReader, string, bool)"},
                                                                    null, null, tc, null);
        }
      }
      catch (Exception e)
      {
        // Every conversion failure, including the MessageFormatExceptions thrown above, is traced
        // with the raw text and rethrown.
        if (tc.DebugEnabled) Tr.Debug(tc, "ProcessXmlTextReaderNode() : Could not convert [" +
                                     eltValue + "] to desired type " + dataType);
        throw e;
      }

      if (tc.DebugEnabled)
        Tr.Debug(tc, "ProcessXmlTextReaderNode() : Non-null result. Type = " + result.GetType() + " and value = [" + result + "]");

      if (tc.EntryEnabled)
      {
        string methodName = "ProcessXmlTextReaderNode()";
        Tr.Exit(tc, methodName);
      }

      return result;
    }


    //----------------------------------------------------------------------------
    // Method: WmqMessageBase.EscapeXMLChars
    //----------------------------------------------------------------------------
    // Escapes the XML markup characters, and writes UTF-16 surrogate pairs as a
    // hexadecimal character reference to the supplementary code point.
    private static void EscapeXMLChars(StringBuilder output, string input)
    {
      // Appends input to output, replacing the five markup characters with entities and each
      // surrogate pair with one hex character reference. All other characters, control characters
      // included, are copied unchanged. A null output or input is an error.
      if (tc.EntryEnabled)
      {
        string methodName = "EscapeXMLChars()";
        Tr.Entry(tc, methodName);
      }
      if (tc.DebugEnabled) Tr.Debug(tc, "EscapeXMLChars() : Input string = " + input);

      if (output == null)
      {
        throw XMSErrUtil.NewException(typeof(XMSException), "NULL_ARGUMENT_CWSMQ0282",
                                        new object[2] {"output", "EscapeXMLChars(StringBuilder, string)"},
                                        null, null, tc, null);
      }
      if (input == null)
      {
        throw XMSErrUtil.NewException(typeof(XMSException), "NULL_ARGUMENT_CWSMQ0282",
                                        new object[2] {"input", "EscapeXMLChars(StringBuilder, string)"},
                                        null, null, tc, null);
      }

      // Convert the string passed in to a character array for easier indexing
      char[] chars = input.ToCharArray();

      // Go through the characters, replacing each control character with the
      // appropriate escape sequence defined above.
      for (int i = 0; i < chars.Length; i++)
      {
        char c = chars[i];

        // < --> &lt;
        if ('<' == c)
        {
          output.Append(ESC_SEQUENCE_LT);
        }
        // > --> &gt;
        else if ('>' == c)
        {
          output.Append(ESC_SEQUENCE_GT);
        }
        // & --> &amp;
        else if ('&' == c)
        {
          output.Append(ESC_SEQUENCE_AMP);
        }
        // " --> &quot;
        else if ('"' == c)
        {
          output.Append(ESC_SEQUENCE_QUOT);
        }
        // ' --> &apos;
        else if ('\'' == c)
        {
          output.Append(ESC_SEQUENCE_APOS);
        }
        // High surrogate
        else if (0xD800 <= c && c < 0xDC00)
        {
          // A low surrogate in the range 0xDC00-0xE000 must follow
          if (i + 1 >= chars.Length)
          {
            // Partial surrogate at the end..
            String errString = IntToHex(c) + " ?";
            // A high surrogate as the last character cannot be paired. The error text is its hex
            // value followed by ' ?'.
            throw XMSErrUtil.NewException(typeof(XMSException), "UTF16_CONV_PARTIAL_CWSMQ0290",
                                            new object[1] {errString},
                                            null, null, tc, null);
          }

          // The index is advanced here so the low surrogate is consumed and not processed again by
          // the loop.
          i++;
          int cExt = chars[i];

          if (0xDC00 <= cExt && cExt < 0xE000)
          {
            // UTF-16 supplementary 10000-10ffff
            cExt = ((c - 0xD800) << 10) + (cExt - (0xDC00) + 0x10000);
            // For U+1F600, stored as D83D DE00: (0xD83D - 0xD800) << 10 is 0xF400, plus 0xDE00 -
            // 0xDC00 = 0x200, plus 0x10000, gives 0x1F600. It is written as &#x1F600;, with the
            // hex letters in whatever case BinToHex writes them.
            output.Append ("&#x");
            output.Append(IntToHex(cExt));
            output.Append(";");
          }
          else
          {
            // invalid surrogate
            String errString = IntToHex(c) + " " + IntToHex(cExt);
            // A high surrogate followed by anything other than a low surrogate is rejected, with
            // both code units in the error text. A lone low surrogate never reaches this branch;
            // it falls to the final else and is copied as it is.
            throw XMSErrUtil.NewException(typeof(XMSException), "UTF16_CONV_CWSMQ0291",
                                            new object[1] {errString}, null, null, tc, null);
          }
        }
        // All other cases...
        else
        {
          output.Append(c);
        }
      }

      if (tc.EntryEnabled)
      {
        string methodName = "EscapeXMLChars()";
        Tr.Exit(tc, methodName);
      }
    }

    //----------------------------------------------------------------------------
    // Method: IntToHex
    //----------------------------------------------------------------------------
    private static string IntToHex(int number)
    {
      // Formats a number as hex without leading zeros. Its four bytes are taken most significant
      // first, converted by BinToHex, and every '0' before the first other digit is dropped.
      // 0xD800 becomes the bytes 00 00 D8 00, then 0000D800, then D800 (letter case as BinToHex
      // writes it). Zero has no other digit and gives an empty string, while a negative number
      // keeps all its digits.
      if (tc.EntryEnabled)
      {
        string methodName = "IntToHex()";
        Tr.Entry(tc, methodName);
      }
      if (tc.DebugEnabled) Tr.Debug(tc, "IntToHex() : Number as int = " + number);

      // Return value
      string result;

      // Scratch vars
      byte[] temp = new byte[4];
      StringBuilder uppercase = new StringBuilder();
      StringBuilder lowercase = new StringBuilder();
      bool bZeroFound;

      // Get the 4 bytes from an integer, big-endian.
      temp[0] = (byte)(number >> 24);
      temp[1] = (byte)(number >> 16);
      temp[2] = (byte)(number >>  8);
      temp[3] = (byte)number;

      // Convert the big-endian byte array to hex digits
      BinToHex.Convert(temp, 0, temp.Length, uppercase);
      if (tc.DebugEnabled) Tr.Debug(tc, "IntToHex() : Number as big-endian hex string = " + uppercase.ToString());

      // Get rid of leading zeros after the hex conversion
      bZeroFound = false;
      // Once bZeroFound is set, later zeros are kept, so only the leading run is removed: 00010F00
      // gives 10F00.
      foreach(char c in uppercase.ToString().ToCharArray())
      {
        if (bZeroFound || c != '0')
        {
          // at least one nonzero has already been found
          bZeroFound = true;
          // append the hex digit
          lowercase.Append(c);
        }
      }
      result = lowercase.ToString();
      if (tc.DebugEnabled) Tr.Debug(tc, "IntToHex() : Number as big-endian hex string, no leading zeros = " + result);

      if (tc.EntryEnabled)
      {
        string methodName = "IntToHex()";
        Tr.Exit(tc, methodName);
      }
      return result;
    }

    //----------------------------------------------------------------------------
    // Method: WmqMessageBase.BytesToStringForDesiredCcsid
    //----------------------------------------------------------------------------
    protected static string BytesToStringForDesiredCcsid(byte[] input, int characterSet, int offset)
    {
      // Decodes input from offset to the end of the array, using the Encoding that WmqCcsid maps
      // characterSet to; for a 100-byte array and offset 36, that is the last 64 bytes. A null
      // array or an offset beyond the array length raises an exception, which is traced along with
      // the character set and rethrown.
      if (tc.EntryEnabled)
      {
        string methodName = "BytesToStringForDesiredCcsid()";
        Tr.Entry(tc, methodName);
      }
      if (tc.DebugEnabled) Tr.Debug(tc, "BytesToStringForDesiredCcsid() : characterSet = " + characterSet);

      string output = null;

      try
      {
        try
        {
          // Get the .NET encoding for the CCSID specified on the message
          Encoding cd = WmqCcsid.GetDotnetEncoding(characterSet);
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "BytesToStringForDesiredCcsid() : Decoding message body byte[] using: ");
            Tr.Debug(tc, "BytesToStringForDesiredCcsid() :   .NET EncodingName = " + cd.EncodingName);
            Tr.Debug(tc, "BytesToStringForDesiredCcsid() :   .NET CodePage     = " + cd.CodePage);
            Tr.Debug(tc, "BytesToStringForDesiredCcsid() :   .NET BodyName     = " + cd.BodyName);
          }
          output = cd.GetString(input, offset, (input.Length - offset));
        }
        catch (Exception e)
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "BytesToStringForDesiredCcsid() : Exception caught.");
            Tr.Bytes(tc, input, offset, (input.Length - offset), "BytesToStringForDesiredCcsid() : Input byte[] to convert");
            Tr.Debug(tc, "BytesToStringForDesiredCcsid() : Character set mentioned for this byte[] = " + characterSet);
            Tr.Exception(tc, e);
          }
          throw e;
        }
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          string methodName = "BytesToStringForDesiredCcsid()";
          Tr.Exit(tc, methodName);
        }
      }
      return output;
    }


    //----------------------------------------------------------------------------
    // Method: WmqMessageBase.StringToBytesForDesiredCcsid
    //----------------------------------------------------------------------------
    protected static byte[] StringToBytesForDesiredCcsid(string input, int characterSet)
    {
      // Encodes the whole string with the Encoding for characterSet. A null string makes
      // Encoding.GetBytes throw ArgumentNullException, which is traced and rethrown like any other
      // failure.
      if (tc.EntryEnabled)
      {
        string methodName = "StringToBytesForDesiredCcsid()";
        Tr.Entry(tc, methodName);
      }
      if (tc.DebugEnabled) Tr.Debug(tc, "StringToBytesForDesiredCcsid() : characterSet = " + characterSet);

      byte[] output = null;

      try
      {
        try
        {
          // Get the .NET encoding for the CCSID specified on the message
          Encoding cd = WmqCcsid.GetDotnetEncoding(characterSet);
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "BytesToStringForDesiredCcsid() : Decoding message body byte[] using: ");
            Tr.Debug(tc, "BytesToStringForDesiredCcsid() :   .NET EncodingName = " + cd.EncodingName);
            Tr.Debug(tc, "BytesToStringForDesiredCcsid() :   .NET CodePage     = " + cd.CodePage);
            Tr.Debug(tc, "BytesToStringForDesiredCcsid() :   .NET BodyName     = " + cd.BodyName);
          }
          output = cd.GetBytes(input);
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
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          string methodName = "StringToBytesForDesiredCcsid()";
          Tr.Exit(tc, methodName);
        }
      }
      return output;
    }


    //----------------------------------------------------------------------------
    // Method: McdUriCreate
    //----------------------------------------------------------------------------
    // The mcd URI has the form <prefix><domain>/<set>/<type>?format=<fmt> where <prefix> = mcd://
    private static string McdUriCreate(string domain, string set, string type, string format)
    {
      if (tc.EntryEnabled)
      {
        string methodName = "McdUriCreate()";
        Tr.Entry(tc, methodName);
      }
      if (tc.DebugEnabled) Tr.Debug(tc, "McdUriCreate() : domain = " + domain);
      if (tc.DebugEnabled) Tr.Debug(tc, "McdUriCreate() : set    = " + set);
      if (tc.DebugEnabled) Tr.Debug(tc, "McdUriCreate() : type   = " + type);
      if (tc.DebugEnabled) Tr.Debug(tc, "McdUriCreate() : format = " + format);

      string result = null;
      if (domain != null)
      {
        StringBuilder mcdUri = new StringBuilder();
        mcdUri.Append(MCD_URI_PREFIX);
        mcdUri.Append(domain);
        if (set != null)
        {
          mcdUri.Append("/");
          mcdUri.Append(set);
        }
        if (type != null)
        {
          // Only if /set/ is absent do we write "//" in the next step..
          if (set == null)
          {
            mcdUri.Append("/");
          }
          mcdUri.Append("/");
          mcdUri.Append(type);
        }
        if (format != null)
        {
          mcdUri.Append("?format=");
          mcdUri.Append(format);
        }

        result = mcdUri.ToString();
        if (tc.DebugEnabled) Tr.Debug(tc, "McdUriCreate() : result = " + result);
        if (tc.EntryEnabled)
        {
          string methodName = "McdUriCreate()";
          Tr.Exit(tc, methodName);
        }
        return result;
      }
      else
      {
        if (tc.DebugEnabled) Tr.Debug(tc, "McdUriCreate() : domain is null. Returing null.");
        if (tc.EntryEnabled)
        {
          string methodName = "McdUriCreate()";
          Tr.Exit(tc, methodName);
        }
        return null;
      }
    }


    //----------------------------------------------------------------------------
    // Method: McdUriParse
    //----------------------------------------------------------------------------
    // The domain is mandatory; set, type and format may be absent. Accepted forms are
    // mcd://<domain>[/<set>[/<type>]][?format=<fmt>]
    private void McdUriParse(string input)
    {
      if (tc.EntryEnabled)
      {
        string methodName = "McdUriParse()";
        Tr.Entry(tc, methodName);
      }

      try
      {
        // Checks if the input uri string has the correct start tag mcd://
        if (input.StartsWith(MCD_URI_PREFIX))
        {                     //mcd://usr?fs=h
          int indx = MCD_URI_PREFIX.Length;
          // The search for '?' starts after the prefix, so qindx is either -1 or past the prefix,
          // never 0. The later test qindx > 0 therefore means a query was found.
          int qindx = input.IndexOf('?', indx);
          string uStem;

          // Step 1 : Extract the domain, set and type portion
          // Pick up everything up to (not including) the '?' if one is present, else up until the end of string.
          if (qindx == -1)
          {                   //mcd://usr
            uStem = input;
          }
          else
          {                   //mcd://usr?fs=h
            uStem = input.Substring(0, qindx);
          }

          // uStem now represents mcd://domain/set/type. Start at the character after the prefix.
          int begPos = MCD_URI_PREFIX.Length;
          int midPos = uStem.IndexOf('/', begPos);

          if (midPos == -1)
          {     //mcd://usr
            // mcd://domain -- The only entity found is the domain. It must not be empty.
            if (uStem.Length <= MCD_URI_PREFIX.Length)
            {                 //mcd://
              throw XMSErrUtil.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0123",
                                              new object[2] {"JMSType", input},
                                              null, this, tc, null);
            }

            msDomain = uStem.Substring (MCD_URI_PREFIX.Length);
          }
          else
          {                   //mcd://usr/x
            if (midPos == MCD_URI_PREFIX.Length)
            {       //mcd://
              throw XMSErrUtil.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0123",
                                              new object[2] {"JMSType", input},
                                              null, this, tc, null);
            }

            msDomain = uStem.Substring(MCD_URI_PREFIX.Length, (midPos - MCD_URI_PREFIX.Length));
            begPos = midPos + 1;
            midPos = uStem.IndexOf('/', begPos);

            if (midPos == -1)
            {   //mcd://usr/set
              msSet = uStem.Substring(begPos);
            }
            else
            {                 //mcd://usr/set/typ
              msSet = uStem.Substring(begPos, (midPos - begPos));
              begPos = midPos + 1;
              midPos = uStem.IndexOf('/', begPos);

              if (midPos != -1)
              {
                // Found an extra slash
                throw XMSErrUtil.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0123",
                                                new object[2] {"JMSType", input},
                                                null, this, tc, null);
              }
              msType = uStem.Substring(begPos);
            }
          }

          // Step 2 : Now, parse the part from the '?'
          if (qindx > 0)
          {
            string remains = input.Substring(qindx);
            if (remains.ToLower().StartsWith("?format="))
            {
              // Only the prefix is compared in lower case; the format value keeps its letters as
              // written. A ?format= with nothing after it gives an empty format, which
              // CreateFolderMcd leaves out.
              msFormat = remains.Substring("?format=".Length);
              if (msFormat.IndexOf('&') != -1)
              {
                // Additional parameters are not supported
                throw XMSErrUtil.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0123",
                                                new object[2] {"JMSType", input},
                                                null, this, tc, null);
              }
            }
            else
            {
              throw XMSErrUtil.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0123",
                                              new object[2] {"JMSType", input},
                                              null, this, tc, null);
            }
          }
        }
        else
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "McdUriParse() : Input string does not start with mcd://");
          throw XMSErrUtil.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0123",
                                          new object[2] {"JMSType", input},
                                          null, this, tc, null);
        }

        if (tc.DebugEnabled) Tr.Debug(tc, "McdUriParse() : domain = " + msDomain);
        if (tc.DebugEnabled) Tr.Debug(tc, "McdUriParse() : set    = " + msSet);
        if (tc.DebugEnabled) Tr.Debug(tc, "McdUriParse() : type   = " + msType);
        if (tc.DebugEnabled) Tr.Debug(tc, "McdUriParse() : format = " + msFormat);
      }
      catch (Exception e)
      {
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "McdUriParse() : Exception occured while parsing mcd URI. Input string = " + input);
          Tr.Exception(tc, e);
        }
        throw e;
      }
      finally
      {
        if (tc.EntryEnabled)
        {
          string methodName = "McdUriParse()";
          Tr.Exit(tc, methodName);
        }
      }
    }


    //----------------------------------------------------------------------------
    // Property: WmqMessageBase.JMSIBMArmCorrelator
    //----------------------------------------------------------------------------
    internal string JMSIBMArmCorrelator
    {
      // The correlator is kept as the string property JMS_IBM_ArmCorrelator, so it lives in the
      // ordinary property set. CreateFolderUsr skips it because of its JMS prefix, and
      // CreateFolderMqext writes it as Arm instead.
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSIBMArmCorrelator.get()");

        string arm = GetStringProperty("JMS_IBM_ArmCorrelator");
        if (arm == null)
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "JMSIBMArmCorrelator.get(): arm is null");
        }
        else
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "JMSIBMArmCorrelator.get(): arm = " + arm);
        }

        if (tc.EntryEnabled) Tr.Exit(tc, "JMSIBMArmCorrelator.get()");
        return arm;
      }
      set
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSIBMArmCorrelator.set()");

        if (value == null)
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "JMSIBMArmCorrelator.set(): arm explicitly set to null");
        }
        else
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "JMSIBMArmCorrelator.set(): New arm = " + value);
        }
        SetStringProperty("JMS_IBM_ArmCorrelator", value);

        if (tc.EntryEnabled) Tr.Exit(tc, "JMSIBMArmCorrelator.set()");
      }
    }


    //----------------------------------------------------------------------------
    // Property: WmqMessageBase.JMSIBMWrmCorrelator
    //----------------------------------------------------------------------------
    internal string JMSIBMWrmCorrelator
    {
      // Stored under JMS_IBM_RMCorrelator, a key that differs from both the Wrm element name and
      // this property's name. The getter and setter must keep using the same key.
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSIBMWrmCorrelator.get()");

        string wrm = GetStringProperty("JMS_IBM_RMCorrelator");
        if (wrm == null)
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "JMSIBMWrmCorrelator.get(): wrm is null");
        }
        else
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "JMSIBMWrmCorrelator.get(): wrm = " + wrm);
        }

        if (tc.EntryEnabled) Tr.Exit(tc, "JMSIBMWrmCorrelator.get()");
        return wrm;
      }
      set
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSIBMWrmCorrelator.set()");

        if (value == null)
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "JMSIBMWrmCorrelator.set(): wrm explicitly set to null");
        }
        else
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "JMSIBMWrmCorrelator.set(): New wrm = " + value);
        }
        SetStringProperty("JMS_IBM_RMCorrelator", value);

        if (tc.EntryEnabled) Tr.Exit(tc, "JMSIBMWrmCorrelator.set()");
      }
    }


    //----------------------------------------------------------------------------
    // Property: WmqMessageBase.PubSubTopic
    //----------------------------------------------------------------------------
    internal string PubSubTopic
    {
      // A plain field rather than a message property, so it appears only in the psc folder. The
      // getter and setter only trace and copy the reference.
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "PubSubTopic.get()");

        if (psTopic_ == null)
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "PubSubTopic.get(): psTopic_ is null");
        }
        else
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "PubSubTopic.get(): psTopic_ = " + psTopic_);
        }

        if (tc.EntryEnabled) Tr.Exit(tc, "PubSubTopic.get()");
        return psTopic_;
      }
      set
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "PubSubTopic.set()");

        if (value == null)
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "PubSubTopic.set(): psTopic_ explicitly set to null");
        }
        else
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "PubSubTopic.set(): New psTopic_ = " + value);
        }
        psTopic_ = value;

        if (tc.EntryEnabled) Tr.Exit(tc, "PubSubTopic.set()");
      }
    }


    //----------------------------------------------------------------------------
    // Property: WmqMessageBase.PubSubConnID
    //----------------------------------------------------------------------------
    internal string PubSubConnID
    {
      // Paired with PubSubTopic: CreateFolderPsc writes a full folder only when both are non-null,
      // and an empty string counts as set.
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "PubSubConnID.get()");

        if (psConnID_ == null)
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "PubSubConnID.get(): psConnID_ is null");
        }
        else
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "PubSubConnID.get(): psConnID_ = " + psConnID_);
        }

        if (tc.EntryEnabled) Tr.Exit(tc, "PubSubConnID.get()");
        return psConnID_;
      }
      set
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "PubSubConnID.set()");

        if (value == null)
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "PubSubConnID.set(): psConnID_ explicitly set to null");
        }
        else
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "PubSubConnID.set(): New psConnID_ = " + value);
        }
        psConnID_ = value;

        if (tc.EntryEnabled) Tr.Exit(tc, "PubSubConnID.set()");
      }
    }
  }
}
