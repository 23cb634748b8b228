/*
 * Pairs a message with its format string and reports the message type and subtype that come from
 * that format. The factory method always returns the JMS handler, so every handler reports
 * MessageType.JMS and takes its subtype from JmsModelGenerator.GetBodyType.
 */
using System;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.SIB
{
  /// <summary>
  /// Description of PayloadHandler.
  /// </summary>

  internal abstract class PayloadHandler
  {
    protected internal String format;
    protected internal JsApiMessageImpl jsMsg;

    /// <summary>
    /// Constructor for PayloadHandler.
    /// </summary>
    internal PayloadHandler (JsApiMessageImpl msg, String format)
    {
      jsMsg = msg;
      this.format = format;
    }

    internal static PayloadHandler CreatePayloadHandler(JsApiMessageImpl msg, String format)
    {
       return new JMSPayloadHandler (msg, format);
    }

    internal abstract MessageType MessageType { get;}

    internal abstract int Subtype {get;}
  }


  internal class JMSPayloadHandler:PayloadHandler
  {
    internal JMSPayloadHandler(JsApiMessageImpl msg, String format)
      : base (msg, format)
      {
      }


    internal override MessageType MessageType
    {
      get {
        return MessageType.JMS;
      }
    }

    internal override int Subtype
    {
      get {
        // The body type is cast to byte before being widened to int, so the subtype always lies
        // between 0 and 255.
        return (byte)JmsModelGenerator.GetBodyType (format);
      }
    }
    
  }

}
