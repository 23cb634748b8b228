/*
 * Wraps an IJsJmsObjectMessage so that a .NET object can travel as a message body: the Object
 * setter turns a value into bytes with the current IFormatter and stores them in the wrapped
 * message, and the getter reads those bytes back through the same formatter. The formatter is
 * chosen per instance (a BinaryFormatter by default, or one passed in or set later through
 * Formatter), so both ends must use compatible formatters. GetObject and SetObject reach the
 * stored bytes directly and skip the formatter. InstantiateMessage creates the wrapped message for
 * new outgoing messages, while the session constructor adopts one that already exists.
 */
namespace IBM.XMS.Impl
{
  using System;
  using System.IO;
  using System.Runtime.Serialization;
  using System.Runtime.Serialization.Formatters.Binary;

  using IBM.XMS;
  using IBM.XMS.Core;
  using IBM.XMS.Util;
  using IBM.XMS.Formats.MFP;


  internal class ObjectMessage : Message, IObjectMessage
  {
    #region Constructors

    internal ObjectMessage(ConnectionType connType) : base(connType)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ObjectMessage()");

      formatter_ = new BinaryFormatter();

      if (tc.EntryEnabled) Tr.Exit(tc, "ObjectMessage()");
    }

    /// <summary>
    /// Method constructor that supports both XMS.NET and native XMS clients.
    /// </summary>
    internal ObjectMessage(ConnectionType connType, IFormatter formatter) : base(connType)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ObjectMessage()");

      formatter_ = formatter;

      if (tc.EntryEnabled) Tr.Exit(tc, "ObjectMessage()");
    }

    internal ObjectMessage(IObjectMessage msg) : base(msg)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ObjectMessage(IObjectMessage)");

      // The cast requires msg to be an ObjectMessage; any other IObjectMessage implementation
      // fails here. The formatter is taken before the body is copied so that the Object setter
      // below serializes with the source's formatter.
      formatter_ = ((ObjectMessage) msg).formatter_;
      // This deserializes the source body and serializes it again, so the copy gets its own byte
      // array and goes through the writeability check and the serializable-type check.
      Object = msg.Object;

      if (tc.EntryEnabled) Tr.Exit(tc, "ObjectMessage(IObjectMessage)");
    }

    internal ObjectMessage(IJsJmsObjectMessage msg, Session session) : base(msg, session)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ObjectMessage(IJsJmsObjectMessage, Session)");

      // This message wraps one that already exists instead of calling InstantiateMessage, so the
      // message class is set here as well.
      messageClass_ = "XMS_MESSAGE_TYPE_OBJECT";
      objMsg_ = msg;

      // The wrapped message gives no formatter, so bodies are read with a BinaryFormatter unless
      // Formatter is changed before Object is read.
      formatter_ = new BinaryFormatter();

      if (tc.EntryEnabled) Tr.Exit(tc, "ObjectMessage(IJsJmsObjectMessage, Session)");
    }

    #endregion Constructors


    #region IObjectMessage methods

    public object Object
    {
      get
      {
        try
        {
          if (tc.EntryEnabled) Tr.Entry(tc, "get_Object");

          byte[] buf = objMsg_.SerializedObject;

          // A body that was never set yields null rather than an exception.
          if (buf == null)
          {
            return null;
          }

          MemoryStream ms = new MemoryStream(buf);
          return formatter_.Deserialize(ms);
        }
        catch (Exception ex)
        {
          // Any failure, whether bad bytes or a formatter mismatch, becomes a
          // MessageFormatException, and the original error is kept as its inner exception.
          throw (MessageFormatException)XMSErrUtil.NewException(typeof(MessageFormatException),
                                                                 "DESERIALIZATION_EXCEPTION_CWSIA0122",
                                                                 new object[] { ex },
                                                                 ex,
                                                                 this,
                                                                 tc,
                                                                 "XMS_IMPL_59");
        }
        finally
        {
          // This runs on the null-body return as well, so entry and exit traces stay paired.
          if (tc.EntryEnabled) Tr.Exit(tc, "get_Object");
        }
      }
      set
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "set_Object");
        // This runs before any serialization, so a body that is not writable is left unchanged.
        CheckBodyWriteable("set_Object");

        // Rejecting a type not marked serializable before calling the formatter leaves the stored
        // bytes unchanged. Errors raised inside Serialize itself are not caught here.
        if (value.GetType().IsSerializable == false)
        {
          throw (MessageFormatException)XMSErrUtil.NewException(typeof(MessageFormatException),
                                                                 "SERIALIZATION_EXCEPTION_CWSIA0121",
                                                                 new object[1],
                                                                 null,
                                                                 this,
                                                                 tc,
                                                                 "XMS_IMPL_60");
        }

        MemoryStream ms = new MemoryStream();
        formatter_.Serialize(ms, value);

        // ToArray copies only the bytes written, not the stream's spare buffer capacity.
        objMsg_.SerializedObject = ms.ToArray();

        if (tc.EntryEnabled) Tr.Exit(tc, "set_Object");
      }
    }


    /// <summary>
    /// Property for the IFormatter so that its possible for XMS.NET clients
    /// to use a mix of native and XMS.NET XMS clients.
    /// </summary>
    public IFormatter Formatter
    {
      get { return formatter_; }
      // Changing this affects only later Object reads and writes. Bytes that are already stored
      // stay in the format of the formatter that wrote them.
      set { formatter_ = value; }
    }

    #endregion IObjectMessage methods

    /// <summary>
    /// Returns the raw serialized bytes, or null if no body was set, without deserializing.
    /// </summary>
    public byte[] GetObject()
    {
      return objMsg_.SerializedObject;
    }

    /// <summary>
    /// Stores the bytes as they are: no formatter, no serializable-type check and no writeability
    /// check, so the caller must supply bytes the reader's formatter can decode.
    /// </summary>
    public void SetObject(byte[] value)
    {
      objMsg_.SerializedObject = value;
    }

    #region Local Methods

    /// <summary>
    /// Method to create an IJsJmsObjectMessage for a XMS client 
    /// </summary>
    /// <returns>IJsJmsObjectMessage</returns>
    protected override IJsJmsMessage InstantiateMessage(ConnectionType connType)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "InstantiateMessage()");

      IJsJmsObjectMessage objMsg = null;

      try
      {
        // The message factory depends on the connection type.
        objMsg = GetJmsMessageFactory(connType).CreateJmsObjectMessage();
        messageClass_ = "XMS_MESSAGE_TYPE_OBJECT";
      }
      catch (MessageCreateFailedException ex)
      {
        if (tc.DebugEnabled) Tr.Debug(tc, "InstantiateMessage(): Error: " + ex);
        // The failure is traced at debug level and then passed on, so objMsg_ is not assigned when
        // creation fails.
        throw ex;
      }

      // This keeps a typed reference to the same message that is returned to the base class, which
      // the Object and byte accessors use.
      objMsg_ = objMsg;

      if (tc.EntryEnabled) Tr.Exit(tc, "InstantiateMessage()");

      return objMsg;
    }
    #endregion

    private static readonly TraceComponent tc = Tr.Register(typeof(ObjectMessage),
                                                            "XmsExternal",
                                                            "IBM.XMS.NLS.CWSIAXMSMessages");

    private IJsJmsObjectMessage objMsg_;
    private IFormatter formatter_ = null;
  }
}
