/*
 * Builds the SIB-format JMS message objects: one creator per body kind for outbound messages, and
 * one that wraps a received message object by its body type. Each outbound creator builds the
 * matching implementation with the no-op constructor flag and traces entry and exit. A decode
 * failure during construction comes back as a create failure. The inbound path is called from
 * JsMessageImpl.MakeInboundJmsMessage. That method passes its own message object with its subtype
 * cast to a body type, then casts the result to JsJmsMessageImpl and sets the derived JMS fields.
 * The class declares no fields besides its trace component.
 */
using System;
using System.IO;
using IBM.XMS.Formats.MFP.Schema;

using IBM.XMS.Util;
using IBM.XMS.Formats.MFP.SIB;

namespace IBM.XMS.Formats.MFP.SIB
{
  /// <summary>
  /// Creates outbound messages with flag 0, which sets the default derived headers, and wraps
  /// received message objects by body type.
  /// </summary>
  internal sealed class JsJmsMessageFactoryImpl : JsJmsMessageFactory
  {
    /// <summary>
    /// One trace registration serves every instance. Each call below checks its Entry or Debug flag
    /// first, so the trace strings are only concatenated when that level is on.
    /// </summary>
    private static readonly TraceComponent tc =
      Tr.Register(typeof(JsJmsMessageFactoryImpl), "XmsFormats",
                  "IBM.XMS.NLS.CWSIFMessages");

    public override  IJsJmsMessage CreateJmsMessage()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "CreateJmsMessage");

      try
      {
        return new JsJmsMessageImpl(MfpConstants.CONSTRUCTOR_NO_OP);
      }
      catch (MessageDecodeFailedException mfX)
      {
        if (tc.DebugEnabled) Tr.Debug(tc, "CreateJmsMessage(): Exception caught " + mfX);
        // Decode failures raised during construction are rethrown as create failures, with the
        // original exception as the cause.
        throw new MessageCreateFailedException(mfX);
      }
      finally
      {
        // Exit is traced in finally, so it is written on both a normal return and the rethrow
        // path, keeping entry and exit paired.
        if (tc.EntryEnabled) Tr.Exit(tc, "CreateJmsMessage");
      }
    } // CreateJmsMessage


    public override IJsJmsBytesMessage CreateJmsBytesMessage()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "CreateJmsBytesMessage");

      // Only MessageDecodeFailedException is caught here and in the other creators. Any other
      // exception from a constructor passes through unwrapped, with no debug trace.
      try
      {
        return new JsJmsBytesMessageImpl(MfpConstants.CONSTRUCTOR_NO_OP);
      }
      catch (MessageDecodeFailedException mfX)
      {
        if (tc.DebugEnabled) Tr.Debug(tc, "CreateJmsBytesMessage(): Exception caught " + mfX);
        throw new MessageCreateFailedException(mfX);
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "CreateJmsBytesMessage");
      }
    } // CreateJmsBytesMessage


    public override IJsJmsMapMessage CreateJmsMapMessage()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "CreateJmsMapMessage");

      try
      {
        return new JsJmsMapMessageImpl(MfpConstants.CONSTRUCTOR_NO_OP);
      }
      catch (MessageDecodeFailedException mfX)
      {
        if (tc.DebugEnabled) Tr.Debug(tc, "CreateJmsMapMessage(): Exception caught " + mfX);
        throw new MessageCreateFailedException(mfX);
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "CreateJmsMapMessage");
      }
    } // CreateJmsMapMessage


    public override IJsJmsObjectMessage CreateJmsObjectMessage()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "CreateJmsObjectMessage");

      try
      {
        return new JsJmsObjectMessageImpl(MfpConstants.CONSTRUCTOR_NO_OP);
      }
      catch (MessageDecodeFailedException mfX)
      {
        if (tc.DebugEnabled) Tr.Debug(tc, "CreateJmsObjectMessage(): Exception caught " + mfX);
        throw new MessageCreateFailedException(mfX);
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "CreateJmsObjectMessage");
      }
    } // CreateJmsObjectMessage


    public override IJsJmsStreamMessage CreateJmsStreamMessage()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "CreateJmsStreamMessage");

      try
      {
        return new JsJmsStreamMessageImpl(MfpConstants.CONSTRUCTOR_NO_OP);
      }
      catch (MessageDecodeFailedException mfX)
      {
        if (tc.DebugEnabled) Tr.Debug(tc, "CreateJmsStreamMessage(): Exception caught " + mfX);
        throw new MessageCreateFailedException(mfX);
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "CreateJmsStreamMessage");
      }
    } // CreateJmsStreamMessage


    public override IJsJmsTextMessage CreateJmsTextMessage()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "CreateJmsTextMessage");

      try
      {
        return new JsJmsTextMessageImpl(MfpConstants.CONSTRUCTOR_NO_OP);
      }
        catch (MessageDecodeFailedException mfX)
      {
        if (tc.DebugEnabled) Tr.Debug(tc, "CreateJmsTextMessage(): Exception caught " + mfX);
        throw new MessageCreateFailedException(mfX);
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "CreateJmsTextMessage");
      }
    } // CreateJmsTextMessage


    /// <summary>
    /// The received message object is wrapped as it is; no new payload part is created and no
    /// default headers are set.
    /// </summary>
    internal IJsJmsMessage CreateInboundJmsMessage(JsMsgObject jmo, JmsBodyType messageType)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "CreateInboundJmsMessage()");
      // messageType is traced before the switch, so an unrecognised value shows in the trace even
      // though it is quietly mapped to the plain message below.
      if (tc.DebugEnabled) Tr.Debug(tc, "CreateInboundJmsMessage(): messageType = " + messageType);

      IJsJmsMessage message = null;

      // The cases match body type values 1 to 5. For example, a subtype of 3 yields
      // JsJmsObjectMessageImpl. Null (0), its alias EMPTY, and any byte outside the enumeration
      // all reach default.
      switch (messageType)
      {
        case JmsBodyType.Bytes:
          // jmo goes straight to the wrapper's constructor. Unlike the creators above, this method
          // has no try block, so an exception thrown while wrapping reaches the caller unchanged,
          // and the exit trace is skipped.
          message = new JsJmsBytesMessageImpl(jmo);
          break;
        case JmsBodyType.Map:
          message = new JsJmsMapMessageImpl(jmo);
          break;
        case JmsBodyType.Object:
          message = new JsJmsObjectMessageImpl(jmo);
          break;
        case JmsBodyType.Stream:
          message = new JsJmsStreamMessageImpl(jmo);
          break;
        case JmsBodyType.Text:
          message = new JsJmsTextMessageImpl(jmo);
          break;
        // An unknown or plain body type falls back to the header-only message, which has no body
        // accessors.
        default:
          message = new JsJmsMessageImpl(jmo);
          break;
      } // switch
      if (tc.EntryEnabled) Tr.Exit(tc, "CreateInboundJmsMessage()");
      // A returned message is never null, because every branch, default included, assigns a new
      // instance. MakeInboundJmsMessage depends on this when it calls SetDerivedJmsFields on the
      // result without a check.
      return message;
    } // CreateInboundJmsMessage
  } // class JsJmsMessageFactoryImpl
} // namespace
