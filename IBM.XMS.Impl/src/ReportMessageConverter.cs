/*
 * Translates integer report options, keyed by JMS_IBM_ property names, to and from the typed
 * report fields of a core bus message. SetIntegerReportOption matches the property name and maps
 * the integer in one of two ways. SetIntegerReportOptionByteProp turns three accepted values into
 * detail bytes 0, 1 or 2, and SetIntegerReportOptionBoolProp turns two accepted values into true
 * or false; any other value throws. GetReportOption runs the reverse path, turning the stored byte
 * or flag back into one of the boxed integer constants declared here, or into null. Feedback codes
 * go through XMSUtils conversions in both directions.
 */
namespace IBM.XMS.Impl
{
  using System;
  using IBM.XMS;

  using TraceComponent = IBM.XMS.Util.TraceComponent;
  using Tr = IBM.XMS.Util.Tr;

  using ISIBusMessage = IBM.XMS.Core.ISIBusMessage;

  /// <summary>
  /// Every member is static, so callers use the class as a set of conversion functions.
  /// </summary>
  internal class ReportMessageConverter
  {
    private static readonly TraceComponent tc =
      Tr.Register(typeof(ReportMessageConverter),
                  "XmsExternal", "IBM.XMS.NLS.CWSIAXMSMessages");

    // Constants used by both methods

    // From "JMS_IBM_Report_Exception"
    private const byte byte_REPORT_NO_DATA = 0 ;
    /// <summary>
    /// Together with byte_REPORT_NO_DATA above, these are the three detail levels held in the core
    /// message's exception, expiry, COA and COD byte fields. The setter passes the literal bytes 0,
    /// 1 and 2 with the same meaning.
    /// </summary>
    private const byte byte_REPORT_WITH_DATA = 1 ;
    private const byte byte_REPORT_WITH_FULL_DATA = 2 ;

    /// <summary>
    /// The values are held as boxed ints, so GetReportOption returns the same object each time
    /// without boxing again. Each richer level contains the bits of the plainer one: 0x03000000
    /// includes 0x01000000, and 0x07000000 includes 0x03000000.
    /// </summary>
    private static readonly object Obj_MQRO_EXCEPTION = 0x01000000 ;
    private static readonly object Obj_MQRO_EXCEPTION_WITH_DATA = 0x03000000 ;
    private static readonly object Obj_MQRO_EXCEPTION_WITH_FULL_DATA = 0x07000000 ;

    // From "JMS_IBM_Report_Expiration"
    private static readonly object Obj_MQRO_EXPIRATION = 0x00200000 ;
    private static readonly object Obj_MQRO_EXPIRATION_WITH_DATA = 0x00600000 ;
    private static readonly object Obj_MQRO_EXPIRATION_WITH_FULL_DATA = 0x00E00000 ;
    private const byte byte_REPORT_EXPIRY = 3;

    // From "JMS_IBM_Report_COA"
    private static readonly object Obj_MQRO_COA = 0x00000100 ;
    private static readonly object Obj_MQRO_COA_WITH_DATA = 0x00000300 ;
    private static readonly object Obj_MQRO_COA_WITH_FULL_DATA = 0x00000700 ;

    // From "JMS_IBM_Report_COD"
    private static readonly object Obj_MQRO_COD = 0x00000800 ;
    private static readonly object Obj_MQRO_COD_WITH_DATA = 0x00001800 ;
    private static readonly object Obj_MQRO_COD_WITH_FULL_DATA = 0x00003800 ;

    private const byte byte_REPORT_EXCEPTION = 4 ;
    private const byte byte_REPORT_COA = 5 ;
    private const byte byte_REPORT_COD = 6 ;
    // From "JMS_IBM_Report_NAN"
    private static readonly object Obj_MQRO_NAN = 0x00000002 ;
    // From "JMS_IBM_Report_PAN"
    private static readonly object Obj_MQRO_PAN = 0x00000001 ; 
    
    /// <summary>
    /// Zero is returned for a cleared PAN, NAN or discard flag. Obj_MQRO_NEW_MSG_ID and
    /// Obj_MQRO_COPY_MSG_ID_TO_CORREL_ID below are also zero and play the same role for the two
    /// pass-ID flags.
    /// </summary>
    private static readonly object Obj_MQRO_NONE = 0x00000000 ;

    private const byte byte_REPORT_PAN = 7 ;
    private const byte byte_REPORT_NAN = 8 ;

    // From "JMS_IBM_Report_Pass_Msg_ID"
    private static readonly object Obj_MQRO_PASS_MSG_ID = 0x00000080 ;
    private static readonly object Obj_MQRO_NEW_MSG_ID = 0x00000000 ;

    // From "JMS_IBM_Report_Pass_Correl_ID"
    private static readonly object Obj_MQRO_PASS_CORREL_ID = 0x00000040;
    private static readonly object Obj_MQRO_COPY_MSG_ID_TO_CORREL_ID = 0x00000000;

    // From "JMS_IBM_Report_Discard_Msg"
    private static readonly object Obj_MQRO_DISCARD_MSG = 0x08000000 ;

    private static readonly object Obj_MQFB_COA = 0x00000103 ;
    private static readonly object Obj_MQFB_COD = 0x00000104 ;
    private static readonly object Obj_MQFB_EXPIRATION = 0x00000102 ;
    private static readonly object Obj_MQFB_PAN = 0x00000113 ;
    private static readonly object Obj_MQFB_NAN = 0x00000114 ;

    // From "JMS_IBM_MsgType"
    private static readonly object Obj_MQMT_REPORT = 0x00000004 ;

    /// <summary>
    /// Set Integer Report Option into the Core Message
    /// </summary>
    /// <param name="propName">Property Name</param>
    /// <param name="propValue">Integer Value</param>
    /// <param name="coreMsg">Core (bus) Message</param>
    public static void SetIntegerReportOption(string propName, int propValue, ISIBusMessage coreMsg)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "SetIntegerReportOption()");

      // Property names that match none of the cases below fall through the switch and leave
      // coreMsg untouched, with no error.
      switch(propName)
      {
        case "JMS_IBM_Report_Exception":
          // These literals equal the Obj_MQRO_EXCEPTION constants that GetReportOption returns.
          // For example, 0x03000000 is stored as byte 1 and, while the presence flag is set, reads
          // back as 0x03000000. A combined value such as 0x01000001 matches none of them and
          // throws.
          coreMsg.ReportException = SetIntegerReportOptionByteProp(
                                      propName,
                                      propValue,
                                      0x01000000, (byte) 0,
                                      0x03000000, (byte) 1,
                                      0x07000000, (byte) 2); 
        break;
        case "JMS_IBM_Report_Expiration":
          // Same three-level mapping for expiry reports: 0x00200000, 0x00600000 and 0x00E00000
          // become bytes 0, 1 and 2.
          coreMsg.ReportExpiry = SetIntegerReportOptionByteProp(
                                      propName,
                                      propValue,
                                      0x00200000, (byte) 0,
                                      0x00600000, (byte) 1,
                                      0x00E00000, (byte) 2);
        break;
        case "JMS_IBM_Report_COA":
          // COA levels 0x00000100, 0x00000300 and 0x00000700 become bytes 0, 1 and 2. The COD case
          // below follows the same pattern with 0x00000800, 0x00001800 and 0x00003800.
          coreMsg.ReportCOA = SetIntegerReportOptionByteProp(
                                      propName,
                                      propValue,
                                      0x00000100, (byte) 0,
                                      0x00000300, (byte) 1,
                                      0x00000700, (byte) 2);
        break;
        case "JMS_IBM_Report_COD":
          coreMsg.ReportCOD = SetIntegerReportOptionByteProp(
                                      propName,
                                      propValue,
                                      0x00000800, (byte) 0,
                                      0x00001800, (byte) 1,
                                      0x00003800, (byte) 2);
        break;
        case "JMS_IBM_Report_PAN":
          // Two-value flag: 0x00000001 sets ReportPAN to true and zero sets it false. Any other
          // integer throws, including one that has the PAN bit plus other bits.
          coreMsg.ReportPAN = SetIntegerReportOptionBoolProp(
                                      propName,
                                      propValue,
                                      0x00000001, true,
                                      0x00000000, false);
        break;
        case "JMS_IBM_Report_NAN":
          coreMsg.ReportNAN = SetIntegerReportOptionBoolProp(
                                      propName,
                                      propValue,
                                      0x00000002, true,
                                      0x00000000, false);
        break;
        case "JMS_IBM_Report_Pass_Msg_ID":
          // Zero means false here, which matches the zero Obj_MQRO_NEW_MSG_ID that GetReportOption
          // returns for a cleared flag.
          coreMsg.ReportPassMsgId = SetIntegerReportOptionBoolProp(
                                      propName,
                                      propValue,
                                      0x00000080, true,
                                      0x00000000, false);
        break;
        case "JMS_IBM_Report_Pass_Correl_ID":
          coreMsg.ReportPassCorrelId = SetIntegerReportOptionBoolProp(
                                      propName,
                                      propValue,
                                      0x00000040, true,
                                      0x00000000, false);
        break;
        case "JMS_IBM_Report_Discard_Msg":
          // Discard uses 0x08000000 for true. As with the other flags, the value must be exactly
          // that or zero.
          coreMsg.ReportDiscardMsg = SetIntegerReportOptionBoolProp(
                                      propName,
                                      propValue,
                                      0x08000000, true,
                                      0x00000000, false);
        break;
        case "JMS_IBM_Feedback":
          // Feedback is not range-checked here. The integer goes to XMSUtils.ConvertMQFeedbackToJS
          // and whatever that returns is stored; GetReportOption applies ConvertJSFeedbackToMQ
          // when reading it back.
          int feedbackValue = XMSUtils.ConvertMQFeedbackToJS(propValue);
        
          if (tc.DebugEnabled)
            Tr.Debug(tc,
                        "SetIntegerReportOption(): " +
                        propName + 
                        " set to : " +
                        feedbackValue);

          coreMsg.ReportFeedback = feedbackValue; 
        break;
      }

      if (tc.EntryEnabled)
        Tr.Exit(tc, "SetIntegerReportOption()");
    }

    /// <summary>
    /// Returns the byte paired with the first mqValue that propValue equals exactly. For example,
    /// for expiry, 0x00E00000 fails the first two tests and yields mfpValue3, byte 2. With no match
    /// it throws an XMSException keyed INVALID_VALUE_CWSIA0321, with the property name and the
    /// value as decimal text, so the caller's assignment to coreMsg never happens.
    /// </summary>
    private static byte SetIntegerReportOptionByteProp(
                              string propName,
                              int propValue,
                              int mqValue1, byte mfpValue1,
                              int mqValue2, byte mfpValue2,
                              int mqValue3, byte mfpValue3)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "SetIntegerReportOptionByteProp()");

      byte rc;
      if (propValue == mqValue1)
        rc = mfpValue1;
      else if (propValue == mqValue2)
        rc = mfpValue2;
      else if (propValue == mqValue3)
        rc = mfpValue3;
      else
      {
        throw XMSErrUtil.NewException
                (typeof(IBM.XMS.XMSException) ,
                 "INVALID_VALUE_CWSIA0321",
                 new object[]{propName, ""+propValue},
                 null,
                 typeof(ReportMessageConverter),
                 tc,
                 null);
      }

      if (tc.DebugEnabled)
        Tr.Debug(tc, "SetIntegerReportOptionByteProp(): " +
                      propName + 
                      " set to : " +
                      rc);


      if (tc.EntryEnabled)
        Tr.Exit(tc, "SetIntegerReportOptionByteProp()");
   
      return rc;
    }

    /// <summary>
    /// Two-value version of the byte mapper: it needs an exact match on mqValue1 or mqValue2 and
    /// otherwise throws the same INVALID_VALUE_CWSIA0321 exception. Every caller passes zero as
    /// mqValue2, paired with false.
    /// </summary>
    private static bool SetIntegerReportOptionBoolProp(
                                string propName,
                                int propValue,
                                int mqValue1, bool mfpValue1,
                                int mqValue2, bool mfpValue2)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc,"SetIntegerReportOptionBoolProp()");

      bool rc;
      if (propValue == mqValue1)
        rc = mfpValue1;
      else if (propValue == mqValue2)
        rc = mfpValue2;
      else
      {
        throw XMSErrUtil.NewException
                (typeof(IBM.XMS.XMSException) ,
                 "INVALID_VALUE_CWSIA0321",
                 new object[]{propName, ""+propValue},
                 null,
                 typeof(ReportMessageConverter),
                 tc,
                 null);
      }

      if (tc.DebugEnabled)
        Tr.Debug(tc, "SetIntegerReportOptionBoolProp(): Boolean " +
                      propName + 
                      " set to : " +
                      rc);

      if (tc.EntryEnabled)
        Tr.Exit(tc, "SetIntegerReportOptionBoolProp()");
  
      return rc;
    }

    /// <summary>
    /// Reverse of SetIntegerReportOption: returns the boxed integer option for propName. It returns
    /// null for an unknown name, an absent byte field or feedback, or an unrecognised stored byte.
    /// Unlike the setter, it also answers JMS_IBM_MsgType.
    /// </summary>
    public static object GetReportOption(string propName, ISIBusMessage coreMsg)
    {
      switch(propName)
      {
      case "JMS_IBM_Report_Exception":
        return GetReportOptionByteProp(propName,
                                       coreMsg.IsReportExceptionPresent,
                                       coreMsg.ReportException,
                                       byte_REPORT_NO_DATA, Obj_MQRO_EXCEPTION,
                                       byte_REPORT_WITH_DATA, Obj_MQRO_EXCEPTION_WITH_DATA,
                                       byte_REPORT_WITH_FULL_DATA, Obj_MQRO_EXCEPTION_WITH_FULL_DATA);
      case "JMS_IBM_Report_Expiration":
        return GetReportOptionByteProp(propName,
                                       coreMsg.IsReportExpiryPresent,
                                       coreMsg.ReportExpiry,
                                       byte_REPORT_NO_DATA, Obj_MQRO_EXPIRATION,
                                       byte_REPORT_WITH_DATA, Obj_MQRO_EXPIRATION_WITH_DATA,
                                       byte_REPORT_WITH_FULL_DATA, Obj_MQRO_EXPIRATION_WITH_FULL_DATA);
      case "JMS_IBM_Report_COA":
        return GetReportOptionByteProp(propName,
                                       coreMsg.IsReportCOAPresent,
                                       coreMsg.ReportCOA,
                                       byte_REPORT_NO_DATA, Obj_MQRO_COA,
                                       byte_REPORT_WITH_DATA, Obj_MQRO_COA_WITH_DATA,
                                       byte_REPORT_WITH_FULL_DATA, Obj_MQRO_COA_WITH_FULL_DATA);
      case "JMS_IBM_Report_COD":
        return GetReportOptionByteProp(propName,
                                       coreMsg.IsReportCODPresent,
                                       coreMsg.ReportCOD,
                                       byte_REPORT_NO_DATA, Obj_MQRO_COD,
                                       byte_REPORT_WITH_DATA, Obj_MQRO_COD_WITH_DATA,
                                       byte_REPORT_WITH_FULL_DATA, Obj_MQRO_COD_WITH_FULL_DATA);
      // The flag fields are read without a presence check, so these cases never return null: true
      // gives the option bit and false gives zero.
      case "JMS_IBM_Report_PAN":
        return GetReportOptionBoolProp(propName,
                                       coreMsg.ReportPAN,
                                       Obj_MQRO_PAN, Obj_MQRO_NONE);
      case "JMS_IBM_Report_NAN":
        return GetReportOptionBoolProp(propName,
                                       coreMsg.ReportNAN,
                                       Obj_MQRO_NAN, Obj_MQRO_NONE);
      case "JMS_IBM_Report_Pass_Msg_ID":
        return GetReportOptionBoolProp(propName,
                                       coreMsg.ReportPassMsgId,
                                       Obj_MQRO_PASS_MSG_ID,
                                       Obj_MQRO_NEW_MSG_ID);
      case "JMS_IBM_Report_Pass_Correl_ID":
        return GetReportOptionBoolProp(propName,
                                       coreMsg.ReportPassCorrelId,
                                       Obj_MQRO_PASS_CORREL_ID,
                                       Obj_MQRO_COPY_MSG_ID_TO_CORREL_ID);
      case "JMS_IBM_Report_Discard_Msg":
        return GetReportOptionBoolProp(propName,
                                       coreMsg.ReportDiscardMsg,
                                       Obj_MQRO_DISCARD_MSG,
                                       Obj_MQRO_NONE);
      case "JMS_IBM_Feedback":
        object feedbackVal;
        // Null, rather than zero, signals that the message carries no feedback.
        if (coreMsg.IsReportFeedbackPresent)
        {
          feedbackVal = XMSUtils.ConvertJSFeedbackToMQ(coreMsg.ReportFeedback);
        }
        else
        {
          if (tc.DebugEnabled)
            Tr.Debug(tc, "GetReportOption(): propName: " + propName +
                    ", returning null, since IsReportFeedbackPresent is false");
          feedbackVal = null;
        }

        if (tc.DebugEnabled)
          Tr.Debug(tc, "GetReportOption(): propName: " + propName +
                  ", result: " + feedbackVal);
        return feedbackVal;

      case "JMS_IBM_MsgType":
       
        object msgType;
        // The message type is derived from feedback. Only a feedback value that is present and
        // differs from XMSC.MQFB_NONE reports the message as XMSC.MQMT_REPORT; in every other case
        // the result is null.
        if (coreMsg.IsReportFeedbackPresent)
        {
          if(coreMsg.ReportFeedback==XMSC.MQFB_NONE)
          {
            msgType=null;
          }
          else
          {
            msgType=XMSC.MQMT_REPORT;
          }
        }
        else
        {
          if (tc.DebugEnabled)
            Tr.Debug(tc, "GetReportOption(): propName: " + propName +
                    ", returning null, since IsReportFeedbackPresent is false");
          msgType = null;
        }

        if (tc.DebugEnabled)
          Tr.Debug(tc, "GetReportOption(): propName: " + propName +
                  ", result: " + msgType);
        return msgType;

      // Unknown names return null, so callers cannot tell them apart from an absent option.
      default:
        return null;
      }
    }
    
    /// <summary>
    /// IsPresent is checked first, so an unset field yields null instead of being compared against
    /// the level bytes. For example, IsPresent true with propValue 1 returns mqValue2, while a
    /// stored byte such as 5 is logged as unexpected and gives null.
    /// </summary>
    private static object GetReportOptionByteProp(
                        string propName,
                        bool IsPresent,
                        byte propValue,
                        byte mfpValue1, object mqValue1,
                        byte mfpValue2, object mqValue2,
                        byte mfpValue3, object mqValue3)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "GetReportOptionByteProp()");
    
      object result;  

      if (IsPresent)
      {
        if (propValue == mfpValue1)
          result = mqValue1;
        else if (propValue == mfpValue2)
          result = mqValue2;
        else if (propValue == mfpValue3)
          result = mqValue3;
        else
        {
          if (tc.DebugEnabled)
            Tr.Debug(tc, "GetReportOptionByteProp(): propName: " + propName + 
                    ", Unexpected property value received: " + propValue);
          result = null;
        }
      }
      else
      {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "GetReportOptionByteProp(): propName: " + propName +
                  ", IsPresent is false");
        result = null;
      }
     
      // Logging only; neither branch changes result.
      if (result == null)
      {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "GetReportOptionByteProp(): propName: " + propName +
                  ", propValue: " + propValue + ", result is <null>");
      }
      else
      {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "GetReportOptionByteProp(): propName: " + propName +
                  ", propValue: " + propValue + ", result: " + result);
      }

      if (tc.EntryEnabled)
        Tr.Exit(tc, "GetReportOptionByteProp()");
    
      return result;
    }

    /// <summary>
    /// Picks mqValue1 for a true flag and mqValue2 for false. Every caller passes a boxed zero as
    /// mqValue2, so a cleared flag reads as 0, never null.
    /// </summary>
    private static object GetReportOptionBoolProp(
                        string propName,
                        bool propValue,
                        object mqValue1, object mqValue2)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "GetReportOptionBoolProp()");

      object result;  
      
      if (propValue)
        result = mqValue1;
      else
        result = mqValue2;

      if (tc.DebugEnabled)
        Tr.Debug(tc, "GetReportOptionBoolProp(): propName: " + propName +
                  ", propValue: " + propValue + ", result: " + result);

      if (tc.EntryEnabled)
        Tr.Exit(tc, "GetReportOptionBoolProp()");
    
      return result;
    }
  }
}
