/*
 * Holds an object message body as an opaque byte array that passes through without character
 * conversion. The SerializedObject setter stores bytes only while the body is writeable.
 * ImportBody fills the same field from received wire data, dropping any bytes before the offset,
 * and ExportBody hands that field back unchanged. ClearBody empties the field and makes the body
 * writeable again, so the setter can be used after a received message is cleared. messageBytes_ is
 * the one piece of body state shared by all these members.
 */
using System;
using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Client.Impl;
using IBM.XMS.Provider;

namespace IBM.XMS.WMQ
{
  internal sealed class WmqObjectMessage : WmqMessage, ProviderObjectMessage
  {
    /// <summary>Raw message data. This is the form of the object following a Send</summary>
    private Byte[] messageBytes_;

    private static readonly TraceComponent tc = Tr.Register(typeof(WmqObjectMessage),
                                                            "WMQClient",
                                                            "IBM.XMS.NLS.CWSMQMessages");

    public WmqObjectMessage()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ctor()");

      messageClass_ = "XMS_MESSAGE_TYPE_OBJECT";
      messageBytes_ = null;
      
      if (tc.EntryEnabled) Tr.Exit(tc, "ctor()");
    }

    public Byte[] SerializedObject
    {
      get {
        try {
          if (tc.EntryEnabled) Tr.Entry(tc, "SerializedObject.get()");

          if (messageBytes_ == null)
          {
            return null;
          }

          // Return the 'cached' bytes
          return messageBytes_;
        } finally {
          if (tc.EntryEnabled) Tr.Exit(tc, "SerializedObject.get()");
        }
      }
      set {
        if (tc.EntryEnabled) Tr.Entry(tc, "SerializedObject.set()");
      
        // Check if the message body is read only and throw MessageNotWriteableException
        CheckBodyWriteable("SerializedObject.set()");

        if (!value.GetType().IsSerializable)
        {
          throw (MessageFormatException)
            XMSErrUtil.NewException(typeof(MessageFormatException), "SERIALIZATION_EXCEPTION_CWSMQ0145", new Object[] { null },
                              null, this, tc, "XMS_WMQ_351");
        }

        // Store the serialized bytes
        messageBytes_ = value;

        if (tc.EntryEnabled) Tr.Exit(tc, "SerializedObject.set()");
      }
    }

    internal override Byte[] ExportBody(Int32 encoding, Int32 characterSet)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ExportBody()");

      // The message data is already held in memory as bytes,
      // so these are returned directly
      try {
        // A body that was never set, or has been cleared, is exported as null rather than as an
        // empty array.
        if (messageBytes_ == null)
        {
          if (tc.DebugEnabled) Tr.Debug(tc, "ExportBody() : messageBytes_ is null. Returning null for byte[].");
          return null;
        }

        if (tc.DebugEnabled) Tr.Bytes(tc, messageBytes_, 0, messageBytes_.Length, "ExportBody() resultant byte[]");
        // The stored array itself is returned, not a copy, so any change the caller makes to it
        // also changes this message's body.
        return messageBytes_;
      }
      catch (System.Exception t) {
        if (tc.EntryEnabled) Tr.Exit(tc, "ExportBody() via Exception");
        throw t;
      }
      finally {
        if (tc.EntryEnabled) Tr.Exit(tc, "ExportBody()");
      }
    }


    /// <summary>
    /// The encoding and characterSet arguments are not used, because the bytes are kept exactly as
    /// received. bodyReadOnly_ is left unchanged here.
    /// </summary>
    internal override void ImportBody(Byte[] input, Int32 offset, Int32 encoding, Int32 characterSet)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ImportBody()");

      if (tc.DebugEnabled) Tr.Bytes(tc, input, offset, input.Length - offset, "ImportBody() input byte[]");

      try {
          try
          {
            // A zero-length input array is treated as missing, the same as null.
            if ((input == null) || (input.Length == 0))
            {
              throw XMSErrUtil.NewException(typeof(Exception),
                "NULL_ARGUMENT_CWSMQ0310", new Object[] { "input", "ImportBody(byte[], int, int, int)" }, null, this, tc, null);
            }

            // A non-zero offset means the body starts part way into the
            // array, so the body is copied into an array of its own
            if (offset != 0)
            {
              // For example, a 10-byte input with offset 4 gives a 6-byte array holding input[4]
              // through input[9].
              Int32 byteLength = input.Length - offset;
              Byte[] byteArray = new byte[byteLength];

              Array.Copy(input, offset, byteArray, 0, byteLength);

              messageBytes_ = byteArray;
            }
            else
            {
              // With offset 0, the caller's array is kept by reference, not copied.
              messageBytes_ = input;
            }
          }
          catch (System.Exception t)
          {
            if (tc.EntryEnabled) Tr.Exit(tc, "ImportBody() via Exception");
            throw t;
          }          
      }
      finally {
        if (tc.EntryEnabled) Tr.Exit(tc, "ImportBody()");
      }
    }

    public override void ClearBody()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ClearBody()");

      // Resetting the read-only flag lets the SerializedObject setter pass CheckBodyWriteable
      // again.
      bodyReadOnly_ = false;
      messageBytes_ = null;

      if (tc.EntryEnabled) Tr.Exit(tc, "ClearBody()");
      return;
    }


    /// <summary>
    /// Override the ToString to add the type of the body data.
    /// </summary>
    public override String ToString()
    {
      String baseString = base.ToString();

      if (messageBytes_ != null)
      {
        // Only the runtime type name of the array is added, not the bytes themselves.
        baseString = baseString + "\n" + messageBytes_.GetType().ToString();
      }

      return baseString;
    }
  }
}
