using System;
using System.Text;
using System.Collections;
using System.Globalization;

using IBM.XMS.Util;
using IBM.XMS.Client;
using IBM.XMS.Provider;

namespace IBM.XMS.Client.Impl
{
  internal class XmsMessageImpl : XmsPropertyContextImpl, IMessage
  {
    #region Private Fields

    private static readonly TraceComponent tc =
        Tr.Register(typeof(XmsMessageImpl),
                    "XmsClientImpl",
                    "IBM.XMS.NLS.CWSMQMessages");

    /// <summary>
    /// These strings are the message class labels shown in the ToString dump.
    /// </summary>
    internal const string MESSAGETYPE_NONE    = "jms_none";
    internal const string MESSAGETYPE_TEXT    = "jms_text";
    internal const string MESSAGETYPE_OBJECT  = "jms_object";
    internal const string MESSAGETYPE_MAP     = "jms_map";
    internal const string MESSAGETYPE_STREAM  = "jms_stream";
    internal const string MESSAGETYPE_BYTES   = "jms_bytes";

    /// <summary>
    /// The parent session fo this message.
    /// </summary>
    private XmsSessionImpl theSession_;

    /// <summary>
    /// Flag to indicate whether this message was obtained from its parent
    /// session by consuming on a MessageConsumer
    /// </summary>
    private bool gotByConsume_;

    /// <summary>
    /// The provider message factory for this message
    /// </summary>
    internal ProviderMessageFactory providerMessageFactory_;

    /// <summary>
    /// The provider XMS factory for this message
    /// </summary>
    protected ProviderXmsFactory providerXmsFactory_;

    /// <summary>
    /// Flag to indicate whether body can be set or not
    /// </summary>
    private bool bodyReadOnly_;

    /// <summary>
    /// Flag to indicate whether properties can be set or not
    /// </summary>
    private bool propertiesReadOnly_;

    /// <summary>
    /// HashTable containing IBM JMS provider specifeic properties
    /// </summary>
    private static Hashtable JMS_IBM_Props_ = null;

    /// <summary>
    /// Cached string returned by the ToString method
    /// </summary>
    private string cachedToString_;

    /// <summary>
    /// The JMSX property names supported by the provider
    /// </summary>
    private IEnumerator jmsxPropertyNames;

    #endregion Private Fields

    #region Protected Fields

    /// <summary>
    /// The type of this message
    /// </summary>
    protected string messageType_;

    /// <summary>
    /// The ProviderMessage for this message
    /// </summary>
    internal ProviderMessage providerMessage_;

    /// <summary>
    /// The ConnectionTypeName given to the factory factory
    /// on creation of this Message instance.
    /// </summary>
    internal string connectionTypeName_;

    #endregion Protected Fields

    #region Protected Methods

    /// <summary>
    /// Creates the Provider Message for the messge.
    /// </summary>
    /// <param name="session">The session to reference for
    /// the factory factory. If this is null then the default
    /// factory factory is used.</param>
    /// <returns>The Provider Message.</returns>
    /// <exception cref="XMSException">Thrown if the Provider
    /// Message could not be created.</exception>
    protected virtual ProviderMessage CreateProviderMessage(XmsSessionImpl session)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "CreateProviderMessage(session)");
      
      // The base message is typed "none". Concrete message classes override this method.
      messageType_ = MESSAGETYPE_NONE;
      
      try
      {
        if (session != null)
        {
          return providerMessageFactory_.CreateMessage(
            session.ProviderSession);
        }
        else
        {
          // With no session, the provider factory is called with a null provider session.
          return providerMessageFactory_.CreateMessage(null);
        }
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "CreateProviderMessage(session)");
      }
    }

    /// <summary>
    /// Helper method used by methods in derived classes to throw an exception
    /// if the message body is not writeable.
    /// </summary>
    /// <param name="callingMethodName">The name of the calling method,
    /// passed in to be used as an inset in the error message if an
    /// exception is thrown.</param>
    protected void CheckBodyWriteable(string callingMethodName)
    {
      // Received messages reject body writes until ClearBody is called.
      if (bodyReadOnly_)
      {
        throw XMSErrUtils.NewException(typeof(MessageNotWriteableException),
                                       "READ_ONLY_MESSAGE_BODY_CWSMQ0144",
                                       new object[] { callingMethodName},
                                       null,
                                       this,
                                       tc,
                                       null);
      }
    }

    /// <summary>
    /// Helper method used by methods in derived classes to throw an exception
    /// if the message body is not readable.
    /// </summary>
    /// <param name="callingMethodName">The name of the calling method,
    /// passed in to be used as an inset in the error message if an
    /// exception is thrown.</param>
    protected void CheckBodyReadable(string callingMethodName)
    {
      // The body is readable only while it is read-only. A newly built outbound message is
      // write-only until something marks it read-only, and ClearBody makes it write-only again.
      if (!bodyReadOnly_)
      {
        throw XMSErrUtils.NewException(typeof(MessageNotReadableException),
                                       "WRITE_ONLY_MESSAGE_BODY_CWSMQ0107",
                                       new object[] { callingMethodName },
                                       null,
                                       this,
                                       tc,
                                       null);
      }
    }

    private void CheckPropertiesWriteable(string callingMethodName)
    {
      // Property writes fail with XMSCC0045 while properties are read-only. ClearProperties is the
      // usual reset.
      if (propertiesReadOnly_)
      {
        throw XMSErrUtils.NewException(typeof(XMSException),
                                       "XMSCC0045",
                                       new object[] { callingMethodName },
                                       null,
                                       this,
                                       tc,
                                       null);
      }
    }

    /// <summary>
    /// Marks the message body as read-only.
    /// </summary>
    protected void SetBodyReadyOnly()
    {
      bodyReadOnly_ = true;
    }

    #endregion Protected Methods

    #region Internal Static Methods

    /// <summary>
    /// Creates a new XmsMessageImpl instance from a given
    /// ProviderMessage.
    /// </summary>
    /// <param name="providerMessage">The ProviderMessage to create the XmsMessageImpl from.</param>
    /// <param name="newSess">The XmsSessionImpl to relate the message to. If this is
    /// null then the message is not marked as having been got by consume
    /// from the session.
    /// </param>
    /// <returns>A new Message instance with the supplied ProviderMessage instance.</returns>
    /// <exception cref="XMSException">Thrown if the ProviderMessage could not be created.</exception>
    internal static IMessage InboundXmsInstance(ProviderMessage providerMessage,
                                                XmsSessionImpl newSess,
                                                string connectionTypeName)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "InboundXmsInstance(providerMessage,newSess,connectionTypeName)");

      XmsMessageImpl xmsMsg = null;

      try
      {
        // The provider type decides which wrapper is built. An unrecognised provider message falls
        // through to a plain XmsMessageImpl.
        if (providerMessage is ProviderBytesMessage)
        {
          xmsMsg = new XmsBytesMessageImpl((ProviderBytesMessage)providerMessage,
                                           newSess,
                                           connectionTypeName);
        }
        else if (providerMessage is ProviderMapMessage)
        {
          xmsMsg = new XmsMapMessageImpl((ProviderMapMessage)providerMessage,
                                         newSess,
                                         connectionTypeName);
        }
        else if (providerMessage is ProviderStreamMessage)
        {
          xmsMsg = new XmsStreamMessageImpl((ProviderStreamMessage)providerMessage,
                                            newSess,
                                            connectionTypeName);
        }
        else if (providerMessage is ProviderObjectMessage)
        {
          xmsMsg = new XmsObjectMessageImpl((ProviderObjectMessage)providerMessage,
                                            newSess,
                                            connectionTypeName);
        }
        else if (providerMessage is ProviderTextMessage)
        {
          xmsMsg = new XmsTextMessageImpl((ProviderTextMessage)providerMessage,
                                          newSess,
                                          connectionTypeName);
        }
        else
        {
          xmsMsg = new XmsMessageImpl(providerMessage, newSess, connectionTypeName);
        }

        // These flags are set after the concrete constructor returns, so every received message
        // starts with read-only body and properties. ClearBody, ClearProperties and the
        // IsPropertyReadOnly setter are the ways back to writable.
        xmsMsg.bodyReadOnly_ = true;
        xmsMsg.propertiesReadOnly_ = true;
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "InboundXmsInstance(providerMessage,newSess,connectionTypeName)");
      }

      return xmsMsg;
    }

    /// <summary>
    /// Creates a new XmsMessageImpl instance from a given
    /// XmsMessageImpl instance.
    /// </summary>
    /// <param name="session">The XmsSessionImpl to create a new
    /// message for</param>
    /// <param name="message">The IMessage to use to populate the
    /// XmsMessageImpl instance.</param>
    /// <returns>A new Message instance with the supplied message instance.</returns>
    /// <exception cref="XMSException">Thrown if the ProviderMessage could not be created.</exception>
    internal static XmsMessageImpl MessageToXmsMessageImpl(XmsSessionImpl session,
                                                           IMessage message)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "MessageToXmsMessageImpl(session, message)");

      XmsMessageImpl xmsMessage = null;

      try
      {
        // A null message matches none of these tests and null is returned.
        if (message is IBytesMessage)
        {
          xmsMessage = new XmsBytesMessageImpl(session, (IBytesMessage)message);
        }
        else if (message is IMapMessage)
        {
          xmsMessage = new XmsMapMessageImpl(session, (IMapMessage)message);
        }
        else if (message is IObjectMessage)
        {
          xmsMessage = new XmsObjectMessageImpl(session, (IObjectMessage)message);
        }
        else if (message is IStreamMessage)
        {
          xmsMessage = new XmsStreamMessageImpl(session, (IStreamMessage)message);
        }
        else if (message is ITextMessage)
        {
          // The double cast selects the (XmsSessionImpl, IMessage) copy constructor of the text
          // message class.
          xmsMessage = new XmsTextMessageImpl(session, (IMessage)(ITextMessage)message);
        }
        else if (message != null)
        {
          xmsMessage = new XmsMessageImpl(session, message);
        }
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "MessageToXmsMessageImpl(session, message)");
      }

      return xmsMessage;
    }

    #endregion Internal Static Methods

    #region Constructors

    /// <summary>
    /// Constructs a XmsMessageImpl instance for the
    /// specified XmsSessionImpl.
    /// </summary>
    /// <param name="session">The session that this message belongs to</param>
    /// <exception cref="XMSException">Thrown if there
    /// were problems constructing the message.</exception>
    public XmsMessageImpl(XmsSessionImpl session)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "XmsMessageImpl_ctor(XmsSession)");

      try
      {
        // A null session is reported as a closed session (SESSION_CLOSED_CWSMQ0060), not as an
        // argument error.
        if (session == null)
        {
          throw XMSErrUtils.NewException(typeof(XMSException),
                                         "SESSION_CLOSED_CWSMQ0060",
                                         new object[0],
                                         null,
                                         this,
                                         tc,
                                         null);
        }

        providerMessageFactory_ = session.MessageFactory;
        providerXmsFactory_ = session.XmsFactory;

        theSession_ = session;
        gotByConsume_ = false;

        ProviderMessage lp_providerMessage = null;

        try
        {
          lp_providerMessage = CreateProviderMessage(session);
        }
        catch (Exception e)
        {
          if (tc.DebugEnabled) Tr.Exception(tc, e);

          IBM.XMS.Util.FFDCFilter.WriteFFST(
            "XmsMessageImpl_ctor()",
            "XJ001002",
            this,
            new object[] { e });
        }

        providerMessage_ = lp_providerMessage;
        // The connection type is taken from the session, so messages built from a session always
        // match that session's destinations.
        connectionTypeName_ = session.ConnectionTypeName;
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "XmsMessageImpl_ctor(XmsSession)");
      }
    }

    /// <summary>
    /// Constructs an XmsMessageImpl instance for the supplied
    /// ConnectionTypeName.
    /// </summary>
    /// <param name="connectionTypeName">The ConnectionTypeName used to obtain
    /// the factories for this message.
    /// </param>
    public XmsMessageImpl(string connectionTypeName)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "XmsMessageImpl_ctor(connectionTypeName)");

      // The factory is resolved twice by name. The message factory and the XMS factory come from
      // the same client factory for connectionTypeName.
      providerMessageFactory_ = ((XmsFactoryFactoryImpl)XmsFactoryFactoryImpl.GetClientFactory(connectionTypeName)).ProviderMessageFactory;
      providerXmsFactory_ = ((XmsFactoryFactoryImpl)XmsFactoryFactoryImpl.GetClientFactory(connectionTypeName)).ProviderFactoryFactory.XmsFactory;

      theSession_ = null;
      gotByConsume_ = false;

      ProviderMessage lp_providerMessage = null;

      try
      {
        lp_providerMessage = CreateProviderMessage(null);
      }
      catch (System.Exception e)
      {
        if (tc.DebugEnabled) Tr.Exception(tc, e);

        // Unlike the session constructor, a failed provider message creation here is rethrown as
        // XMSException.
        throw XMSErrUtils.NewException(typeof(XMSException),
                                       "XJ001002",
                                       new object[] { "Exception", e }, e, null);

      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "XmsMessageImpl_ctor(connectionTypeName)");
      }

      providerMessage_ = lp_providerMessage;
      connectionTypeName_ = connectionTypeName;
    }

    /// <summary>
    /// Implemented constructor used for inbound messages.
    /// 
    /// Constructs an XmsMessageImpl instance based on the provider Message passed in.
    /// </summary>
    /// <param name="providerMessage">The ProviderMessage field
    /// for the new instance.</param>
    /// <param name="newSess">The session that this message _may_ belong to. If
    /// this is null, it is assumed that the session may come later after
    /// message creation (asynchronous message delivery), and is not
    /// created with the factory factory.
    /// </param>
    /// <exception cref="XMSException">Thrown if constructing the message failed</exception>
    public XmsMessageImpl(ProviderMessage providerMessage, XmsSessionImpl newSess, string connectionTypeName)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "XmsMessageImpl_ctor(ProviderMessage,XmsSessionImpl,String)");

      try
      {
        connectionTypeName_ = connectionTypeName;

        if (newSess != null)
        {

          providerMessageFactory_ = newSess.MessageFactory;
          providerXmsFactory_ = newSess.XmsFactory;

        }
        else
        {
          // With no session, the factories come from the connection type name. gotByConsume_ is
          // still set to true, so a later Acknowledge treats the message as consumed.
          ObtainFactories(connectionTypeName_);
        }

        providerMessage_ = providerMessage;

        theSession_ = newSess;
        gotByConsume_ = true;

        messageType_ = XmsMessageImpl.MESSAGETYPE_NONE;
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "XmsMessageImpl_ctor(ProviderMessage,XmsSessionImpl,String)");
      }

    }

    /// <summary>
    /// Implemented constructor used for outbound messages.
    /// 
    /// Constructs an XmsMessageImpl instance based on the IMessage passed in.
    /// </summary>
    /// <param name="message">The IMessage message to use.</param>
    /// <param name="session">The session that this message is to used with.</param>
    /// <exception cref="XMSException">Thrown if constructing the message failed</exception>
    internal XmsMessageImpl(XmsSessionImpl session, IMessage message)
        : this(session)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "XmsMessageImpl_ctor(XmsSessionImpl,IMessage)");

      try
      {
        // The session constructor chained above has already created the provider message and set
        // connectionTypeName_. Header copies made here write into that new provider message.
        JMSCorrelationID = message.JMSCorrelationID;
        JMSType = message.JMSType;

        theSession_ = session;
        gotByConsume_ = false;

        IDestination replyTo = message.JMSReplyTo;

        if (replyTo is XmsDestinationImpl)
        {
          // A reply-to that is an XmsDestinationImpl is rebuilt through the client factory for
          // this message's connection type. The copied message therefore carries a new destination
          // object of the same kind instead of the caller's instance.
          replyTo = CreateDestination(connectionTypeName_, (XmsDestinationImpl)replyTo);
        }

        JMSReplyTo = replyTo;

        IEnumerator propertyNames = message.PropertyNames;

        while (propertyNames != null && propertyNames.MoveNext())
        {
          string pname = (string)propertyNames.Current;
          // Each property is read through the source's own GetObjectProperty and written through
          // this message's SetObjectProperty. Names or value types that this class rejects are
          // traced and dropped, and copying continues with the next name.
          object o = message.GetObjectProperty(pname);

          try
          {
            SetObjectProperty(pname, o);
          }
          catch (Exception e)
          {
            if (tc.DebugEnabled) Tr.Exception(tc, e);
          }

        }
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "XmsMessageImpl_ctor(XmsSession,IMessage)");
      }
    }

    #endregion Constructors

    #region IMessage Members

    /// <summary>
    /// Gets/Sets the JMSMessageID header field.
    /// </summary>
    /// <value>The JMSMessageID.</value>
    public string JMSMessageID
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSMessageID.get()");

        string value = providerMessage_.JMSMessageID;

        if (tc.DebugEnabled) Tr.Debug(tc, "JMSMessageID.get()" + "," + "value = " + value);

        if (tc.EntryEnabled) Tr.Exit(tc, "JMSMessageID.get()");

        return value;
      }
      set
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSMessageID.set()");

        providerMessage_.JMSMessageID = value;

        InvalidateToStringCache();

        if (tc.EntryEnabled) Tr.Exit(tc, "JMSMessageID.set()");
      }
    }

    /// <summary>
    /// Gets/Sets the Timestamp header field.
    /// </summary>
    /// <value>The JMSTimestamp.</value>
    /// <returns>The JMS provider sets this to the
    /// time at which the message was stored/sent. If the system timestamp equals 0
    /// then zero is returned.
    /// </returns>
    public long JMSTimestamp
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSTimestamp.get()");

        long timestamp = providerMessage_.JMSTimestamp;
        long value = 0;

        // A zero timestamp means unset and is passed through as zero.
        if (timestamp != 0)
        {
          value = timestamp;
        }

        if (tc.DebugEnabled) Tr.Debug(tc,
                                      "JMSTimestamp.get()"
                                      + ", " + "value = " + value);

        if (tc.EntryEnabled) Tr.Exit(tc, "JMSTimestamp.get()");

        return value;
      }
      set
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSTimestamp.set()");

        providerMessage_.JMSTimestamp = value;

        InvalidateToStringCache();

        if (tc.EntryEnabled) Tr.Exit(tc, "JMSTimestamp.set()");
      }
    }

    /// <summary>
    /// Gets/Sets the JMSCorrelationIDAsBytes header field.
    /// </summary>
    /// <value>The JMSCorrelationIDAsBytes.</value>
    public byte[] JMSCorrelationIDAsBytes
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSCorrelationIDAsBytes.get()");

        byte[] value = providerMessage_.JMSCorrelationIDAsBytes;

        if (tc.DebugEnabled) Tr.Debug(tc,
                                      "JMSCorrelationIDAsBytes.get()"
                                      + ", " + "value = " + value);

        if (tc.EntryEnabled) Tr.Exit(tc, "JMSCorrelationIDAsBytes.get()");

        return value;
      }
      set
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSCorrelationIDAsBytes.set()");

        providerMessage_.JMSCorrelationIDAsBytes = value;

        InvalidateToStringCache();

        if (tc.EntryEnabled) Tr.Exit(tc, "JMSCorrelationIDAsBytes.set()");
      }
    }

    /// <summary>
    /// Gets/Sets the CorrelationID header field.
    /// </summary>
    /// <value>The JMSCorrelationID.</value>
    public string JMSCorrelationID
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSCorrelationID.get()");

        string value = providerMessage_.JMSCorrelationID;

        if (tc.DebugEnabled) Tr.Debug(tc,
                                      "JMSCorrelationID.get()"
                                      + ", " + "value = " + value);

        if (tc.EntryEnabled) Tr.Exit(tc, "JMSCorrelationID.get()");

        return value;
      }
      set
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSCorrelationID.set()");

        providerMessage_.JMSCorrelationID = value;

        InvalidateToStringCache();

        if (tc.EntryEnabled) Tr.Exit(tc, "JMSCorrelationID.set()");
      }
    }

    /// <summary>
    /// Gets/Sets the ReplyTo header field.
    /// </summary>
    /// <value>The JMSReplyTo.</value>
    public IDestination JMSReplyTo
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSReplyTo.get()");

        IDestination value = null;
        string lp_destination = providerMessage_.JMSReplyToAsString;

        // A null or empty provider string means the header is unset, and null is returned without
        // parsing.
        if (lp_destination != null && lp_destination.Length > 0)
        {
          value = ProviderDestToXmsDest(lp_destination);
        }

        if (tc.DebugEnabled && value != null) Tr.Debug(tc,
                                                       "JMSReplyTo.get()"
                                                       + ", " + "value(name) = " + value.Name);

        if (tc.EntryEnabled) Tr.Exit(tc, "JMSReplyTo.get()");

        return value;
      }
      set
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSReplyTo.set()");

        try
        {
          InvalidateToStringCache();

          // A null destination clears the header. An XmsDestinationImpl must belong to this
          // message's connection type, or InvalidDestinationException is thrown. Any other
          // IDestination is rebuilt from its Name alone, so its other settings are not carried
          // over. The cache is cleared first, so it is cleared even when the set throws.
          if (value == null)
          {
            providerMessage_.JMSReplyToAsString = null;
          }
          else if (value is XmsDestinationImpl)
          {
            XmsDestinationImpl lp_destination = (XmsDestinationImpl)value;
            if (!lp_destination.ConnectionTypeName.Equals(connectionTypeName_))
            {
              Exception ex = XMSErrUtils.NewException(typeof(InvalidDestinationException),
                                                      "XMSCC0003",
                                                      new object[] { "Expected ConnectionType = ",
                                                                     lp_destination.ConnectionTypeName,
                                                                     "Supplied ConnectionTypeName = ",
                                                                     connectionTypeName_ },
                                                      null,
                                                      null,
                                                      tc,
                                                      null);
              throw ex;
            }
            providerMessage_.JMSReplyToAsString = lp_destination.GetProviderDestination().ToURI();
          }
          else if (value != null)
          {
            string lp_dest = null;
            lp_dest = value.Name;

            XmsDestinationImpl lp_destination = new XmsDestinationImpl(connectionTypeName_, lp_dest);
            providerMessage_.JMSReplyToAsString = lp_destination.GetProviderDestination().ToURI();
          }
          else
          {
            Exception ex = XMSErrUtils.NewException(typeof(InvalidDestinationException),
                                                    "XMSCC0003",
                                                    new object[] { value },
                                                    null,
                                                    null,
                                                    tc,
                                                    null);
                                                    
            throw ex;
          }
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "JMSReplyTo.set()");
        }
      }
    }

    /// <summary>
    /// Gets/Sets the Destination header field.
    /// </summary>
    /// <value>The JMSDestination.</value>
    public IDestination JMSDestination
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSDestination.get()");

        IDestination value = null;

        string lp_destination = providerMessage_.JMSDestinationAsString;

        // As with JMSReplyTo, an unset or empty destination string returns null.
        if (lp_destination != null && lp_destination.Length > 0)
        {
          value = ProviderDestToXmsDest(lp_destination);
        }

        if (tc.DebugEnabled && value != null)
        {
          Tr.Debug(tc, "JMSDestination.get(),"
                       + "value(name) = " + value.Name);
        }

        if (tc.EntryEnabled) Tr.Exit(tc, "JMSDestination.get()");

        return value;
      }
      set
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSDestination.set()");

        try
        {
          InvalidateToStringCache();

          // This uses the same conversion rules as the JMSReplyTo setter: null clears, a
          // mismatched connection type throws, and a foreign IDestination is rebuilt from its
          // Name.
          if (value == null)
          {
            providerMessage_.JMSDestinationAsString = null;
          }
          else if (value is XmsDestinationImpl)
          {
            XmsDestinationImpl lp_destination = (XmsDestinationImpl)value;
            if (!lp_destination.ConnectionTypeName.Equals(connectionTypeName_))
            {
              Exception ex = XMSErrUtils.NewException(typeof(InvalidDestinationException),
                                                      "XMSCC0003",
                                                      new object[] { "Expected ConnectionType = ",
                                                                     lp_destination.ConnectionTypeName,
                                                                     "Supplied ConnectionTypeName = ",
                                                                     connectionTypeName_ },
                                                      null,
                                                      null,
                                                      tc,
                                                      null);
              throw ex;
            }
            providerMessage_.JMSDestinationAsString = lp_destination.GetProviderDestination().ToURI();
          }
          else if (value != null)
          {
            string lp_dest = null;
            lp_dest = value.Name;

            XmsDestinationImpl lp_destination = new XmsDestinationImpl(connectionTypeName_, lp_dest);
            providerMessage_.JMSDestinationAsString = lp_destination.GetProviderDestination().ToURI();
          }
          else
          {
            Exception ex = XMSErrUtils.NewException(
                                                    typeof(InvalidDestinationException),
                                                    "XMSCC0003",
                                                    new object[] { value },
                                                    null,
                                                    null,
                                                    tc,
                                                    null);
                                                                                                                                       
            throw ex;
                                            
          }
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "JMSDestination.set()");
        }
      }
    }

    /// <summary>
    /// Gets/Sets the DeliveryMode header field.
    /// </summary>
    /// <value>The JMSDeliveryMode.</value>
    /// <exception cref="XMSException">Thrown if the delivery mode property is set to an
    /// incorrect value.</exception>
    public DeliveryMode JMSDeliveryMode
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSDeliveryMode.get()");

        DeliveryMode value = providerMessage_.JMSDeliveryMode;

        if (tc.EntryEnabled) Tr.Exit(tc, "JMSDeliveryMode.get()");

        return value;
      }
      set
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSDeliveryMode.set()");

        providerMessage_.JMSDeliveryMode = value;

        InvalidateToStringCache();

        if (tc.EntryEnabled) Tr.Exit(tc, "JMSDeliveryMode.set()");
      }
    }

    /// <summary>
    /// Gets/Sets the Redelivered header field.
    /// </summary>
    /// <value>The JMSRedelivered.</value>
    public bool JMSRedelivered
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSRedelivered.get()");

        bool value = providerMessage_.JMSRedelivered;

        if (tc.DebugEnabled) Tr.Debug(tc,
                                      "JMSRedelivered.get()"
                                      + ", " + "value = " + value);

        if (tc.EntryEnabled) Tr.Exit(tc, "JMSRedelivered.get()");

        return value;
      }
      set
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSRedelivered.set()");

        providerMessage_.JMSRedelivered = value;

        InvalidateToStringCache();

        if (tc.EntryEnabled) Tr.Exit(tc, "JMSRedelivered.set()");
      }
    }

    /// <summary>
    /// Gets/Sets the Type header field.
    /// </summary>
    /// <value>The JMSType.</value>
    public string JMSType
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSType.get()");

        string value = providerMessage_.JMSType;

        if (tc.DebugEnabled) Tr.Debug(tc,
                                      "JMSType.get()"
                                      + ", " + "value = " + value);


        if (tc.EntryEnabled) Tr.Exit(tc, "JMSType.get()");

        return value;
      }
      set
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSType.set()");

        providerMessage_.JMSType = value;

        InvalidateToStringCache();

        if (tc.EntryEnabled) Tr.Exit(tc, "JMSType.set()");
      }
    }

    /// <summary>
    /// Gets/Sets the Expiration header field.
    /// </summary>
    /// <value>The JMSExpiration.</value>
    /// <returns>The JMS provider sets this to the
    /// message's expiration value. Zero is returned if the
    /// system expiration value is zero.
    /// </returns>
    public long JMSExpiration
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSExpiration.get()");

        long expiration = providerMessage_.JMSExpiration;
        long value = 0;

        // A zero expiration means the message never expires and is passed through as zero.
        if (expiration != 0)
        {
          value = expiration;
        }

        if (tc.DebugEnabled) Tr.Debug(tc,
                                      "JMSExpiration.get()"
                                      + ", " + "value = " + value);


        if (tc.EntryEnabled) Tr.Exit(tc, "JMSExpiration.get()");

        return value;
      }
      set
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSExpiration.set()");

        providerMessage_.JMSExpiration = value;

        InvalidateToStringCache();

        if (tc.EntryEnabled) Tr.Exit(tc, "JMSExpiration.set()");
      }
    }

    /// <summary>
    /// Gets/Sets the Priority header field.
    /// </summary>
    /// <value>TheJMSPriority.</value>
    public int JMSPriority
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSPriority.get()");

        int priority = providerMessage_.JMSPriority;
        int value = 0;

        value = Convert.ToInt32(priority);
        

        if (tc.DebugEnabled) Tr.Debug(tc,
                                      "JMSPriority.get()"
                                      + ", " + "value = " + value);

        if (tc.EntryEnabled) Tr.Exit(tc, "JMSPriority.get()");

        return value;
      }
      set
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "JMSPriority.set()");

        // Priority is passed to the provider unchecked. Any range enforcement happens in the
        // provider message.
        providerMessage_.JMSPriority = value;

        InvalidateToStringCache();

        if (tc.EntryEnabled) Tr.Exit(tc, "JMSPriority.set()");
      }
    }

    /// <summary>
    /// Clear message properties.
    /// Sets the message to be write-able.
    /// </summary>
    public void ClearProperties()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ClearProperties()");

      try
      {
        // Only the property flag is reset. The body keeps its read-only state.
        providerMessage_.ClearProperties();

        propertiesReadOnly_ = false;

        InvalidateToStringCache();
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ClearProperties()");
      }
    }

    /// <summary>
    /// Determines whether a property value exists for the supplied name.
    /// </summary>
    /// <param name="name">The name of the property to check to see
    /// if it has a value.</param>
    /// <returns>Whether a property value exists.</returns>
    public override bool PropertyExists(string name)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "PropertyExists(String)");

      bool propertyExists;

      // This uses the provider's lookup directly, without name validation, so an invalid name
      // simply reports false.
      propertyExists = providerMessage_.PropertyExists(name);

      if (tc.DebugEnabled) Tr.Debug(tc,
                                    "PropertyExists(String name)"
                                    + ", " + "Values = " + propertyExists);

      if (tc.EntryEnabled) Tr.Exit(tc, "PropertyExists(String)");

      return propertyExists;
    }

    /// <summary>
    /// Acknowledges this message.
    /// </summary>
    /// <exception cref="XMSException">Thrown if there was a problem acknowledging the message.</exception>
    public void Acknowledge()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Acknowledge()");

      try
      {
        // A message with no session has nothing to acknowledge. The call returns before the closed
        // and synchronous-usage checks, so it never throws for that reason.
        if (theSession_ == null)
        {
          return; //ignore call from test programmes
        }

        // These checks run before the transacted test, so acknowledging on a closed session throws
        // even when the session is transacted.
        theSession_.CheckNotClosed();
        theSession_.CheckSynchronousUsage("Acknowledge");

        // In a transacted session, commit belongs to the session, so acknowledge is a no-op here.
        if (theSession_.Transacted)
        {
          return; //ignore in transacted session
        }

        int mode = (int)theSession_.AcknowledgeMode;

        // A consumed message commits on acknowledge in any non-transacted mode. A message not got
        // by consume commits only under ClientAcknowledge.
        if ((mode == (int)AcknowledgeMode.ClientAcknowledge) || gotByConsume_)
        {
          // must lock session before calling trans.commit since other
          // threads may be using transaction object
          lock (theSession_.SessionSyncLock)
          {
            theSession_.CommitTransaction();
          }
        }
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "Acknowledge()");
      }
    }

    /// <summary>
    /// Clear message body.
    /// Sets the message to be write-able.
    /// </summary>
    public virtual void ClearBody()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ClearBody()");

      try
      {
        // Only the body flag is reset. Properties stay read-only on a received message.
        providerMessage_.ClearBody();

        bodyReadOnly_ = false;

        InvalidateToStringCache();
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ClearBody()");
      }
    }

    #endregion
    #region XmsPropertyContextImpl Members

    /// <summary>
    /// Gets the property value for the given name as a boolean value.
    /// </summary>
    /// <param name="name">The name of the property to check.</param>
    /// <returns>The property value.</returns>
    /// <exception cref="XMSException">Thrown if getting the property value failed 
    /// or the type is incorrect.</exception>
    /// <exception cref="NullReferenceException">Thrown if the name does not exist.</exception>
    public override bool GetBooleanProperty(string name)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "GetBooleanProperty(String)");

      bool value = false;

      try
      {
        object o = GetObjectProperty(name);

        // A missing value throws NullReferenceException, matching the Java API. The exception is
        // skipped only for names that IsDefaultProperty accepts, and for those the null is passed
        // to the parser. The same rule applies in each typed getter below.
        if (o == null && !IsDefaultProperty(name))
        {
          throw ExceptionHelper.Create(typeof(NullReferenceException), //we need to be like Java-Api
                                       "XMSCC0084",
                                       new object[] { name },
                                       tc.NLSHelper,
                                       null);
        }

        value = ParseBoolean(o, name);
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "GetBooleanProperty(String)");
      }

      return value;
    }

    /// <summary>
    /// Gets the property value for the given name as a byte value.
    /// </summary>
    /// <param name="name">The name of the property to check.</param>
    /// <returns>The property value.</returns>
    /// <exception cref="XMSException">Thrown if getting the property value failed 
    /// or the type is incorrect.</exception>
    /// <exception cref="NullReferenceException">Thrown if the name does not exist, or
    /// the value is null.</exception>
    public override byte GetByteProperty(string name)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "GetByteProperty(String)");

      byte value;

      try
      {
        object o = GetObjectProperty(name);

        if (o == null && !IsDefaultProperty(name))
        {
          throw ExceptionHelper.Create(typeof(NullReferenceException), //we need to be like Java-Api
                                       "XMSCC0084",
                                       new object[] { name },
                                       tc.NLSHelper,
                                       null);
        }

        value = ParseByte(o, name);
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "GetByteProperty(String)");
      }

      return value;
    }

    /// <summary>
    /// Gets the property value for the given name as a 16-bit integer value.
    /// </summary>
    /// <param name="name">The name of the property to check.</param>
    /// <returns>The property value.</returns>
    /// <exception cref="XMSException">Thrown if getting the property value failed 
    /// or the type is incorrect.</exception>
    /// <exception cref="NullReferenceException">Thrown if the name does not exist, or
    /// if the value is null.</exception>
    public override short GetShortProperty(string name)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "GetShortProperty(String)");

      short value;

      try
      {
        object o = GetObjectProperty(name);

        if (o == null && !IsDefaultProperty(name))
        {
          throw ExceptionHelper.Create(typeof(NullReferenceException), //we need to be like Java-Api
                                       "XMSCC0084",
                                       new object[] { name },
                                       tc.NLSHelper,
                                       null);
        }

        value = ParseInt16(o, name);
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "GetShortProperty(String)");
      }

      return value;
    }

    /// <summary>
    /// Gets the property value for the given name as a 32-bit integer value.
    /// </summary>
    /// <param name="name">The name of the property to check.</param>
    /// <returns>The property value.</returns>
    /// <exception cref="XMSException">Thrown if getting the property value failed 
    /// or the type is incorrect.</exception>
    /// <exception cref="NullReferenceException">Thrown if the name does not exist, or
    /// if the value is null.</exception>
    public override int GetIntProperty(string name)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "GetIntProperty(String)");

      int value;

      try
      {
        object o = GetObjectProperty(name);

        if (o == null && !IsDefaultProperty(name))
        {
          throw ExceptionHelper.Create(typeof(NullReferenceException), //we need to be like Java-Api
                                       "XMSCC0084",
                                       new object[] { name },
                                       tc.NLSHelper,
                                       null);
        }

        value = ParseInt32(o, name);
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "GetIntProperty(String)");
      }

      return value;
    }

    /// <summary>
    /// Gets the property value for the given name as a 64-bit integer value.
    /// </summary>
    /// <param name="name">The name of the property to check.</param>
    /// <returns>The property value.</returns>
    /// <exception cref="XMSException">Thrown if getting the property value failed 
    /// or the type is incorrect.</exception>
    /// <exception cref="NullReferenceException">Thrown if the name does not exist, or
    /// if the value is null.</exception>
    public override long GetLongProperty(string name)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "GetLongProperty(String)");

      long value;

      try
      {
        object o = GetObjectProperty(name);

        if (o == null && !IsDefaultProperty(name))
        {
          throw ExceptionHelper.Create(typeof(NullReferenceException), //we need to be like Java-Api
                                       "XMSCC0084",
                                       new object[] { name },
                                       tc.NLSHelper,
                                       null);
        }

        value = ParseInt64(o, name);
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "GetLongProperty(String)");
      }

      return value;
    }

    /// <summary>
    /// Gets the property value for the given name as a float value.
    /// </summary>
    /// <param name="name">The name of the property to check.</param>
    /// <returns>The property value.</returns>
    /// <exception cref="XMSException">Thrown if getting the property value failed 
    /// or the type is incorrect.</exception>
    /// <exception cref="NullReferenceException">Thrown if the name does not exist, or
    /// if the value is null.</exception>
    public override float GetFloatProperty(string name)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "GetFloatProperty(String)");

      float value;

      try
      {
        object o = GetObjectProperty(name);

        if (o == null && !IsDefaultProperty(name))
        {
          throw ExceptionHelper.Create(typeof(NullReferenceException), //we need to be like Java-Api
                                       "XMSCC0084",
                                       new object[] { name },
                                       tc.NLSHelper,
                                       null);
        }

        value = ParseSingle(o, name);
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "GetFloatProperty(String)");
      }

      return value;
    }

    /// <summary>
    /// Gets the property value for the given name as a double value.
    /// </summary>
    /// <param name="name">The name of the property to check.</param>
    /// <returns>The property value.</returns>
    /// <exception cref="XMSException">Thrown if getting the property value failed 
    /// or the type is incorrect.</exception>
    /// <exception cref="NullReferenceException">Thrown if the name does not exist, or
    /// if the value is null.</exception>
    public override double GetDoubleProperty(string name)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "GetDoubleProperty(String)");

      double value;

      try
      {
        object o = GetObjectProperty(name);

        if (o == null && !IsDefaultProperty(name))
        {
          throw ExceptionHelper.Create(typeof(NullReferenceException), //we need to be like Java-Api
                                       "XMSCC0084",
                                       new object[] { name },
                                       tc.NLSHelper,
                                       null);
        }

        value = ParseDouble(o, name);
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "GetDoubleProperty(String)");
      }

      return value;
    }

    /// <summary>
    /// Gets the property value for the given name as a string value.
    /// </summary>
    /// <param name="name">The name of the property to check.</param>
    /// <returns>The property value.</returns>
    /// <exception cref="XMSException">Thrown if getting the property value failed 
    /// or the type is incorrect.</exception>
    public override string GetStringProperty(string name)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "GetStringProperty(name)");

      string value = null;

      try
      {
        object o = null;
        // JMS_TOG_ARM_Correlator is an alias. It is read from, and written to,
        // JMS_IBM_ArmCorrelator. Both names are registered as string, so either passes validation.
        if (name != null && name.Equals("JMS_TOG_ARM_Correlator"))
        {
          o = GetObjectProperty("JMS_IBM_ArmCorrelator");
        }
        else
        {
          o = GetObjectProperty(name);
        }

        // Unlike the typed getters, a missing value returns null here. Non-string values come back
        // as their ToString text, so an int property holding 5 reads as "5".
        if (o is string || o == null)
        {
          value = (string)o;
        }
        else
        {
          value = o.ToString();
        }
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "GetStringProperty(name)");
      }

      return value;
    }

    /// <summary>
    /// Gets the property value for the given name as an object.
    /// </summary>
    /// <param name="name">The name of the property to check.</param>
    /// <returns>The property value.</returns>
    /// <exception cref="XMSException">Thrown if getting the property value failed 
    /// or the type is incorrect.</exception>
    public override object GetObjectProperty(string name)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "GetObjectProperty(name)");

      try
      {
        // Reads validate the name too, so a null, empty or non-identifier name throws here instead
        // of reaching the provider.
        CheckPropName(name, "GetObjectProperty");

        return providerMessage_.GetObjectProperty(name);
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "GetObjectProperty(name)");
      }
    }

    /// <summary>
    /// Gets an enumeration of all the property names.
    /// </summary>
    public override IEnumerator PropertyNames
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "PropertyNames.get()");

        IEnumerator names = providerMessage_.PropertyNames;

        if (tc.EntryEnabled) Tr.Exit(tc, "PropertyNames.get()");

        return names;
      }
    }

    /// <summary>
    /// Validates the properties and name.
    /// </summary>
    /// <param name="property">The property name.</param>
    /// <param name="name">The name to validate.</param>
    /// <param name="value">The value object to validate.</param>
    private void ValidatePropertyAndName(
        string property,
        string name,
        object value)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ValidatePropertyAndName(String,String,Object)");

      // Order matters here: the read-only state is reported first, then name syntax, then
      // reserved-name and type rules.
      CheckPropertiesWriteable(property);
      CheckPropName(name, property);
      // A null value is checked as typeof(object). For a registered JMS_IBM name this never equals
      // the registered type, so setting null there throws a type conversion error.
      this.CheckSettablePropertyName(name,
                                     (value == null)
                                     ? typeof(object)
                                     : value.GetType());

      if (tc.EntryEnabled) Tr.Exit(tc, "ValidatePropertyAndName(String,String,Object)");
    }

    /// <summary>
    /// Sets the property value with the given name to
    /// a boolean value.
    /// </summary>
    /// <param name="name">The name of the property to change.</param>
    /// <param name="val">The new value for the property.</param>
    /// <exception cref="XMSException">Thrown if setting the property value failed.</exception>
    public override void SetBooleanProperty(string name, bool val)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "SetBooleanProperty(name,Boolean)");

      ValidatePropertyAndName("SetBooleanProperty", name, val);

      providerMessage_.SetObjectProperty(name, val);

      InvalidateToStringCache();

      if (tc.EntryEnabled) Tr.Exit(tc, "SetBooleanProperty(name,Boolean)");
    }

    /// <summary>
    /// Sets the property value with the given name to
    /// a byte value.
    /// </summary>
    /// <param name="name">The name of the property to change.</param>
    /// <param name="val">The new value for the property.</param>
    /// <exception cref="XMSException">Thrown if setting the property value failed.</exception>
    public override void SetByteProperty(string name, byte val)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "SetByteProperty(name,Byte)");

      ValidatePropertyAndName("SetByteProperty", name, val);

      providerMessage_.SetObjectProperty(name, val);

      InvalidateToStringCache();

      if (tc.EntryEnabled) Tr.Exit(tc, "SetByteProperty(name,Byte)");
    }

    /// <summary>
    /// Sets the property value with the given name to
    /// a 16-bit integer value.
    /// </summary>
    /// <param name="name">The name of the property to change.</param>
    /// <param name="val">The new value for the property.</param>
    /// <exception cref="XMSException">Thrown if setting the property value failed.</exception>
    public override void SetShortProperty(string name, short val)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "SetShortProperty(name,Int16)");

      ValidatePropertyAndName("SetShortProperty", name, val);

      providerMessage_.SetObjectProperty(name, val);

      InvalidateToStringCache();

      if (tc.EntryEnabled) Tr.Exit(tc, "SetShortProperty(name,Int16)");
    }

    /// <summary>
    /// Sets the property value with the given name to
    /// a 32-bit integer value.
    /// </summary>
    /// <param name="name">The name of the property to change.</param>
    /// <param name="val">The new value for the property.</param>
    /// <exception cref="XMSException">Thrown if setting the property value failed.</exception>
    public override void SetIntProperty(string name, int val)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "SetIntProperty(name,In32)");

      CheckPropertiesWriteable("SetIntProperty");
      CheckPropName(name, "SetIntProperty");

      // JMS_IBM_Character_Set is registered as a string in JMS_IBM_Props_, so an int is stored as
      // its decimal text. For example, 1208 is stored as "1208". This branch runs before
      // CheckSettablePropertyName because that check would reject an int for a string-typed name.
      // SetStringProperty repeats the writable and name checks and clears the cached dump, so this
      // path returns early with its own trace exit.
      if (name.Equals("JMS_IBM_Character_Set"))
      {
        // The conversion uses int.ToString with the current culture. For an int this gives plain
        // digits, with a leading '-' for negative values.
        SetStringProperty(name, val.ToString());

        if (tc.EntryEnabled) Tr.Exit(tc, "SetIntProperty(name,In32)");
        return;
      }

      this.CheckSettablePropertyName(name, val.GetType());

      providerMessage_.SetObjectProperty(name, val);

      InvalidateToStringCache();

      if (tc.EntryEnabled) Tr.Exit(tc, "SetIntProperty(name,In32)");
    }

    /// <summary>
    /// Sets the property value with the given name to
    /// a 64-bit integer value.
    /// </summary>
    /// <param name="name">The name of the property to change.</param>
    /// <param name="val">The new value for the property.</param>
    /// <exception cref="XMSException">Thrown if setting the property value failed.</exception>
    public override void SetLongProperty(string name, long val)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "SetLongProperty(name,Int64)");

      ValidatePropertyAndName("SetLongProperty", name, val);

      providerMessage_.SetObjectProperty(name, val);

      InvalidateToStringCache();

      if (tc.EntryEnabled) Tr.Exit(tc, "SetLongProperty(name,Int64)");
    }

    /// <summary>
    /// Sets the property value with the given name to
    /// a float value.
    /// </summary>
    /// <param name="name">The name of the property to change.</param>
    /// <param name="val">The new value for the property.</param>
    /// <exception cref="XMSException">Thrown if setting the property value failed.</exception>
    public override void SetFloatProperty(string name, float val)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "SetFloatProperty(name,Single)");

      ValidatePropertyAndName("SetFloatProperty", name, val);

      providerMessage_.SetObjectProperty(name, val);

      InvalidateToStringCache();

      if (tc.EntryEnabled) Tr.Exit(tc, "SetFloatProperty(name,Single)");
    }

    /// <summary>
    /// Sets the property value with the given name to
    /// a double value.
    /// </summary>
    /// <param name="name">The name of the property to change.</param>
    /// <param name="val">The new value for the property.</param>
    /// <exception cref="XMSException">Thrown if setting the property value failed.</exception>
    public override void SetDoubleProperty(string name, double val)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "SetDoubleProperty(name,Double)");

      ValidatePropertyAndName("SetDoubleProperty", name, val);

      providerMessage_.SetObjectProperty(name, val);

      InvalidateToStringCache();

      if (tc.EntryEnabled) Tr.Exit(tc, "SetDoubleProperty(name,Double)");
    }

    /// <summary>
    /// Sets the property value with the given name to
    /// a string value.
    /// </summary>
    /// <param name="name">The name of the property to change.</param>
    /// <param name="value">The new value for the property.</param>
    /// <exception cref="XMSException">Thrown if setting the property value failed.</exception>
    public override void SetStringProperty(string name, string value)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "SetStringProperty(name, val)");

      ValidatePropertyAndName("SetStringProperty", name, value);

      if (name.Equals("JMS_TOG_ARM_Correlator"))
      {
        // Alias writes are stored only under the JMS_IBM name. Reading either name afterwards
        // returns the same value.
        providerMessage_.SetObjectProperty("JMS_IBM_ArmCorrelator", value);
      }
      else
      {
        providerMessage_.SetObjectProperty(name, value);
      }

      InvalidateToStringCache();

      if (tc.EntryEnabled) Tr.Exit(tc, "SetStringProperty(name, val)");
    }

    /// <summary>
    /// Sets the property value with the given name to
    /// an object value.
    /// </summary>
    /// <param name="name">The name of the property to change.</param>
    /// <param name="value">The new value for the property.</param>
    /// <exception cref="XMSException">Thrown if setting the property value failed.</exception>
    public override void SetObjectProperty(string name, object value)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "SetObjectProperty(name,value)");
      
      try
      {
        ValidatePropertyAndName("SetObjectProperty", name, value);

        // SetObjectProperty stores null, bool, byte, short, int, long, float, double, decimal,
        // char and string values directly.
        // ValidatePropertyAndName has already rejected read-only messages, bad names and
        // reserved-name type mismatches before this point.
        if (value == null ||
            value is bool ||
            value is byte ||
            value is short ||
            value is int ||
            value is long ||
            value is float ||
            value is double ||
            value is decimal ||
            value is char ||
            value is string)
        {
            providerMessage_.SetObjectProperty(name, value);
            InvalidateToStringCache();
        }
        else if (value is byte[])
        {
          // Only these four names take a byte array. They must stay in step with the byte[]
          // entries in JMS_IBM_Props_. Any other name with a byte[] value, and any value type not
          // listed above, is rejected with XMSCC0039.
          if (name.Equals("JMS_IBM_MQMD_MsgId") ||
              name.Equals("JMS_IBM_MQMD_CorrelId") ||
              name.Equals("JMS_IBM_MQMD_AccountingToken") ||
              name.Equals("JMS_IBM_MQMD_GroupId"))
          {
              providerMessage_.SetObjectProperty(name, value);
              InvalidateToStringCache();
          }
          else
          {
              throw XMSErrUtils.NewException(typeof(XMSException),
                                             "XMSCC0039",
                                             new object[] { name, value },
                                             null,
                                             null);
          }
        }
        else
        {
            throw XMSErrUtils.NewException(typeof(XMSException),
                                       "XMSCC0039",
                                       new object[] { name, value },
                                       null,
                                       null);
        }
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "SetObjectProperty(name,obj)");
      }
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Gets the ProviderMessage for this XmsMessage.
    /// </summary>
    /// <value>The provider message.</value>
    internal virtual ProviderMessage ProviderMessage
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "ProviderMessage.get()");
        if (tc.EntryEnabled) Tr.Exit(tc, "ProviderMessage.get()");

        return providerMessage_;
      }
    }

    internal bool IsPropertyReadOnly
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "IsPropertyReadOnly.get()");
        if (tc.EntryEnabled) Tr.Exit(tc, "IsPropertyReadOnly.get()");

        return propertiesReadOnly_;
      }

      set
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "IsPropertyReadOnly.set()");
        // This setter does not clear the cached dump, because the read-only flag is not part of
        // it.
        propertiesReadOnly_ = value;
        if (tc.EntryEnabled) Tr.Exit(tc, "IsPropertyReadOnly.set()");
      }
    }

    /// <summary>
    /// This always returns true, which marks the property context as belonging to a message.
    /// </summary>
    internal override bool IsMessageProperty
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "IsMessageProperty.get()");
        if (tc.EntryEnabled) Tr.Exit(tc, "IsMessageProperty.get()");

        return true;
      }
    }

    protected bool IsBodyReadOnly
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "IsBodyReadOnly.get()");
        if (tc.EntryEnabled) Tr.Exit(tc, "IsBodyReadOnly.get()");

        return bodyReadOnly_;
      }

    }

    /// <summary>
    /// Despite the "Get" prefix, this is a property and not a method.
    /// </summary>
    protected string GetConnectionTypeName
    {
      get
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "GetConnectionTypeName.get()");
        if (tc.EntryEnabled) Tr.Exit(tc, "GetConnectionTypeName.get()");

        return connectionTypeName_;
      }

    }

    #endregion Public Properties

    #region Public Methods

    /// <summary>
    /// Returns a string representation of this object.
    /// </summary>
    /// <returns>A string representation of this object.</returns>
    public override string ToString()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ToString()");

      try
      {
        if (cachedToString_ == null)
        {
          try
          {
            // The placeholder is stored before the dump is built, so a nested ToString call during
            // the build returns the placeholder instead of recursing. If an XMSException escapes
            // the build, the placeholder stays cached until a setter calls
            // InvalidateToStringCache.
            cachedToString_ = "TO_STRING_IN_PROGRESS";
            StringBuilder sb = new StringBuilder(512);
            sb.Append("\n  JMSMessage class: " + messageType_);

            sb.Append("\n  JMSType:          " + this.JMSType);
            sb.Append("\n  JMSDeliveryMode:  " + this.JMSDeliveryMode);
            sb.Append("\n  JMSExpiration:    " + this.JMSExpiration);
            sb.Append("\n  JMSPriority:      " + this.JMSPriority);
            sb.Append("\n  JMSMessageID:     " + this.JMSMessageID);
            sb.Append("\n  JMSTimestamp:     " + this.JMSTimestamp);
            sb.Append("\n  JMSCorrelationID: " + this.JMSCorrelationID);

            sb.Append("\n  JMSDestination:   ");
            try
            {
              // A destination that fails to convert prints "<ERROR>" instead of aborting the whole
              // dump.
              if (JMSDestination != null)
              {
                sb.Append(JMSDestination);
              }
            }
            catch (Exception)
            {
              sb.Append("<ERROR>");
            }
            sb.Append("\n  JMSReplyTo:       ");
            try
            {
              if (JMSReplyTo != null)
              {
                sb.Append(JMSReplyTo);
              }
            }
            catch (Exception)
            {
              sb.Append("<ERROR>");
            }

            sb.Append("\n  JMSRedelivered:   " + this.JMSRedelivered);

            IEnumerator props = this.PropertyNames;
            ArrayList propsList = new ArrayList();

            while (props.MoveNext()) propsList.Add(props.Current);

            // Names are sorted so the dump is stable across calls. ArrayList.Sort uses the default
            // comparer, which for strings is culture-sensitive.
            propsList.Sort();

            IEnumerator items = propsList.GetEnumerator();

            while (items.MoveNext())
            {
              string name = (string)items.Current;

              // Values are printed with their own ToString, so a byte[] shows as its type name,
              // not its contents.
              sb.Append("\n    " + name + ": " + GetObjectProperty(name));
            }

            cachedToString_ = sb.ToString();
          }
          catch (XMSException)
          {
            // ignore
          }
        }
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ToString()");
      }

      return cachedToString_;
    }

    #endregion Public Methods

    #region Utility Methods

    /// <summary>
    /// Checks that a property name is valid. Known JMS_IBM property names are
    /// always accepted; any other name must be a valid Java identifier.
    /// </summary>
    /// <param name="name">The name of the property being checked</param>
    /// <param name="callingMethodName">The name of the calling method, used
    /// in trace output.</param>
    /// <exception cref="XMSException">Thrown if the property name is invalid.</exception>
    protected void CheckPropName(string name, string callingMethodName)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "CheckPropName(name,callingMethodName)");

      bool isNull = name == null;

      try
      {
        // A null name throws ArgumentNullException and an empty name throws ArgumentException.
        // Both use the same message key, with "null" or "\"\"" as the inset.
        if (isNull || "".Equals(name))
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "CheckPropName(): Invalid field name: " + name
                     + " as parameter to " + callingMethodName);
          }
          throw XMSErrUtils.NewException(
                                         isNull
                                             ? typeof(ArgumentNullException)
                                             : typeof(ArgumentException),
                                         "INVALID_PROPNAME_CWSMQ0133",
                                         new object[]
                                         {
                                          isNull ? "null" : "\"\""
                                         },
                                         null,
                                         this,
                                         tc,
                                         null);
        }

        // Registered JMS_IBM names bypass the identifier rules. The static constructor fills
        // JMS_IBM_Props_ before any instance exists, so the table is never null here.
        if (JMS_IBM_Props_.ContainsKey(name))
        {
          return;
        }

        // At this point the name is at least one character long, so name[0] is always in range.
        if (!IsJavaIdentifierStart(name[0]))
        {
          throw XMSErrUtils.NewException(typeof(XMSException),
                                         "INVALID_PROPNAME_CWSMQ0133",
                                         new object[] { name },
                                         null,
                                         this,
                                         tc,
                                         null);
        }

        // Every character after the first must be an identifier part. For example, "my_prop$1"
        // passes and "a-b" fails at the '-'.
        for (int i = 1; i < name.Length; ++i)
        {
          if (!IsJavaIdentifierPart(name[i]))
          {
            throw XMSErrUtils.NewException(typeof(XMSException),
                                           "INVALID_PROPNAME_CWSMQ0133",
                                           new object[] { name },
                                           null,
                                           this,
                                           tc,
                                           null);
          }
        }
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "CheckPropName(name,callingMethodName)");
      }
    }

    internal static bool IsJavaIdentifierStart(char c)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "IsJavaIdentifierStart(char c)");

      try
      {
        // A name may start with a letter, a currency symbol such as '$', or connector punctuation
        // such as '_'. Digits are not allowed first, so "1abc" fails while "_abc" and "$abc" pass.
        if (char.IsLetter(c)) return true;

        UnicodeCategory category = Char.GetUnicodeCategory(c);
        if (category == UnicodeCategory.CurrencySymbol ||
            category == UnicodeCategory.ConnectorPunctuation) return true;
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "IsJavaIdentifierStart(char c)");
      }

      return false;
    }

    internal static bool IsJavaIdentifierPart(char c)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "IsJavaIdentifierPart(char c)");

      try
      {
        if (char.IsLetter(c)) return true;

        UnicodeCategory category = Char.GetUnicodeCategory(c);
        if (category == UnicodeCategory.CurrencySymbol) return true;
        if (category == UnicodeCategory.ConnectorPunctuation) return true;
        if (category == UnicodeCategory.DecimalDigitNumber) return true;
        if (category == UnicodeCategory.LetterNumber) return true;
        if (category == UnicodeCategory.SpacingCombiningMark) return true;
        if (category == UnicodeCategory.NonSpacingMark) return true;

        // Besides the Unicode categories above, the control characters 0x00–0x08, 0x0E–0x1B and
        // 0x7F–0x9F are accepted inside a name. Tab, line feed, carriage return and 0x1C–0x1F are
        // not in these ranges and are not letters, so they make the name invalid.
        if (c >= '\u0000' && c <= '\u0008') return true;
        if (c >= '\u000E' && c <= '\u001B') return true;
        if (c >= '\u007F' && c <= '\u009F') return true;

        if (category == UnicodeCategory.Format) return true;
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "IsJavaIdentifierPart(char c)");
      }

      return false;
    }

    /// <summary>
    /// Validate a property name before setting or checking it.
    /// </summary>
    /// <param name="propertyName">The property name to be <code>Set</code> or checked.</param>
    /// <param name="propType">The <code>System.Type</code> of the value to which the property
    /// is to be set.</param>
    /// <exception cref="XMSException">Thrown if the property name is invalid.</exception>
    private void CheckSettablePropertyName(string propertyName, System.Type propType)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "CheckSettablePropertyName(propertyName, propType)");

      try
      {
        // The "JMS" prefix check is case-sensitive, so "jmsFoo" passes unchecked. Names without
        // the prefix are never type-checked here. Registered names need an exact type match:
        // SetIntProperty("JMS_IBM_Encoding", 1) passes, while
        // SetStringProperty("JMS_IBM_Encoding", "1") throws MessageFormatException.
        if (propertyName.StartsWith("JMS"))
        {
          // We do not allow user defined property names to start with "JMS", because
          // those are to be reserved for JMS and IBM-specific use. However, some are
          // generally defined and can be assigned. Those names are defined with their
          // types in the hashtable JMS_IBM_Props_ For all other properties that start
          // with JMS, we throw an exception, whether the user is assigning or checking,
          // since the value assigned for such a name will always be a String
          if (JMS_IBM_Props_.ContainsKey(propertyName))
          {
            // This is an exact type comparison, not an assignability test, so a subclass or a
            // boxed widening type is rejected.
            System.Type valueType = (System.Type)JMS_IBM_Props_[propertyName];
            if (valueType != propType)
            {
              throw XMSErrUtils.NewException(typeof(MessageFormatException),
                                             "INVALID_TYPE_CONVERSION_CWSMQ0132",
                                             new object[]
                                             {
                                                 propertyName,
                                                 valueType.FullName,
                                                 propType.FullName
                                             },
                                             null,
                                             this,
                                             tc,
                                             null);
            }
          }
          else if (propertyName.StartsWith("JMSX"))
          {
            // Some JMSX names are valid and are user settable, JMSXUserID and JMSXAppID.
            if (!propertyName.Equals("JMSXGroupID") &&
                 !propertyName.Equals("JMSXGroupSeq") &&
                 !propertyName.Equals("JMSXUserID") &&
                 !propertyName.Equals("JMSXAppID") &&
                 !propertyName.Equals("JMSXDeliveryCount") &&
                 !propertyName.Equals("JMSXState") &&
                 !propertyName.Equals("JMSXProducerTXID") &&
                 !propertyName.Equals("JMSXConsumerTXID") &&
                 !propertyName.Equals("JMSXRcvTimestamp"))
            {
              if (jmsxPropertyNames == null)
              {
                ProviderMetaData metaData =
                    ((XmsFactoryFactoryImpl)XmsFactoryFactoryImpl.GetClientFactory(connectionTypeName_))
                        .ProviderMetaData;

                jmsxPropertyNames = metaData.JMSXPropertyNames;
              }

              // This is a linear scan for an exact, case-sensitive match against the provider's
              // JMSX names.
              bool found = false;
              jmsxPropertyNames.Reset();
              while (jmsxPropertyNames.MoveNext())
              {
                string tmpPropName = (string)jmsxPropertyNames.Current;
                if (tmpPropName.Equals(propertyName))
                {
                  found = true;
                  break;
                }
              }

              if (!found)
              {
                throw XMSErrUtils.NewException(typeof(MessageFormatException),
                                               "RESERVED_PROPNAME_CWSMQ0120",
                                               new object[] { propertyName },
                                               null,
                                               this,
                                               tc,
                                               null);
              }
            }
          }
          // We do not allow an user to use any other JMS-reserved prefix, whether setting
          // or checking the value of the property
          else
          {
            throw XMSErrUtils.NewException(typeof(MessageFormatException),
                                           "RESERVED_PROPNAME_CWSMQ0120",
                                           new object[] { propertyName },
                                           null,
                                           this,
                                           tc,
                                           null);
          }
        }
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "CheckSettablePropertyName(propertyName, propType)");
      }
    }

    /// <summary>
    /// Creates a new XmsDestinationImpl instance whose provider equivalent is
    /// not the same as that of the given Destination.  This is useful when we
    /// want to enforce that that message should be sent to the destination and
    /// not a temporary queue
    /// </summary>
    /// <param name="dest"></param>
    /// <returns></returns>
    private XmsDestinationImpl CreateDestination(string connectionTypeName, XmsDestinationImpl dest)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "CreateDestination(connectionTypeName, dest)");

      XmsDestinationImpl destRet = dest;

      XmsFactoryFactoryImpl factory =
          (XmsFactoryFactoryImpl)XmsFactoryFactoryImpl.GetClientFactory(connectionTypeName);

      string qName = dest.GetProviderDestination().Name;

      try
      {
        // Temporary queues and topics are rebuilt as plain queues and topics with the same
        // provider name. Any other destination type is kept as the same instance, and its
        // properties are then copied onto itself.
        if (dest is XmsQueue || dest is XmsTemporaryQueueImpl)
        {
          destRet = (XmsDestinationImpl)factory.CreateQueue(qName);
        }
        else if (dest is XmsTopic || dest is XmsTemporaryTopicImpl)
        {
          destRet = (XmsDestinationImpl)factory.CreateTopic(qName);
        }

        //set extra custom properties on new destinatiion
        IEnumerator props = dest.PropertyNames;
        while (props.MoveNext())
        {
          string propName = (string)props.Current;
          // Properties the new destination refuses are traced and skipped, so a partial copy is
          // not an error.
          try
          {
            destRet.SetObjectProperty(propName, dest.GetObjectProperty(propName));
          }
          catch (XMSException e)
          {
            if (tc.DebugEnabled) Tr.Exception(tc, e);
            //ignore properties we cant copy (well known properties will fail with an exception)
          }
        }
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "CreateDestination(connectionTypeName, dest)");
      }

      return destRet;
    }

    #endregion Utility Methods

    #region Internal Methods

    internal void InvalidateToStringCache()
    {
      // Every setter that changes a header, property or body must call this, or ToString returns a
      // stale dump.
      cachedToString_ = null;
    }

    #endregion Internal Methods

    #region Private Methods

    private XmsDestinationImpl ProviderDestToXmsDest(string providerDestString)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ProviderDestToXmsDest(providerDestString)");

      XmsDestinationImpl lp_destination = null;

      try
      {
        if (!providerDestString.ToLower().StartsWith("queue://") &&
             !providerDestString.ToLower().StartsWith("topic://"))
        {
          throw XMSErrUtils.NewException(typeof(InvalidDestinationException),
                                         "DEST_NAME_INVALID_CWSMQ0180",
                                         new object[] { providerDestString },
                                         null,
                                         null,
                                         tc,
                                         null);
        }

        // Provider version 6 and below builds the destination through the version 6 wrapper with
        // the "IBM.XMS.WMQ" connection type, while later versions use this message's provider
        // factory. A message without a session has no provider version and uses its factory.
        int v = (theSession_ != null) ? theSession_.GetProviderVersion() : int.MaxValue;

        if (providerDestString.ToLower().StartsWith("queue://"))
        {
          if (v <= 6)
          {
            lp_destination = (XmsDestinationImpl)XmsWmqv6DestinationWrapper.GetXmsWmqV6Destination(
              "IBM.XMS.WMQ",
              providerDestString,
              "CreateQueue");
          }
          else
          {
            lp_destination = (XmsDestinationImpl)providerXmsFactory_.CreateQueue(providerDestString);
          }
        }
        else
        {
          if (v <= 6)
          {
            lp_destination = (XmsDestinationImpl)XmsWmqv6DestinationWrapper.GetXmsWmqV6Destination(
              "IBM.XMS.WMQ",
              providerDestString,
              "CreateTopic");
          }
          else
          {
            lp_destination = (XmsDestinationImpl)providerXmsFactory_.CreateTopic(providerDestString);
          }
        }

        // The new destination is fully populated from the provider string before it is returned.
        lp_destination.SetProviderDestination();
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ProviderDestToXmsDest(providerDestString)");
      }

      return lp_destination;
    }

    private ProviderMessageFactory ObtainFactories(string connectionTypeName)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ObtainFactories(connectionTypeName)");

      // Factories already set are kept, so this only fills them in when a message arrives without
      // a session.
      if (providerMessageFactory_ == null)
      {
        try
        {
          XmsFactoryFactoryImpl ff = (XmsFactoryFactoryImpl)XmsFactoryFactoryImpl.GetClientFactory(connectionTypeName);
          providerMessageFactory_ = ff.ProviderMessageFactory;
          providerXmsFactory_ = ff.ProviderFactoryFactory.XmsFactory;
        }
        catch (System.Exception e)
        {
          if (tc.DebugEnabled) Tr.Exception(tc, e);

          // Any failure to resolve the client factory is wrapped as XMSException XJ001001, with
          // the original exception as the cause.
          throw XMSErrUtils.NewException(typeof(XMSException),
                                         "XJ001001",
                                         new object[0],
                                         e,
                                         null);
        }
        finally
        {
          if (tc.EntryEnabled) Tr.Exit(tc, "ObtainFactories(connectionTypeName)");
        }
      }

      return providerMessageFactory_;
    }

    #endregion Private Methods

    #region Static Constructor

    static XmsMessageImpl()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "XmsMessageImpl_static-ctor()");

      try
      {
        // Every name added here is accepted by CheckPropName without the identifier check. Its
        // registered type must exactly match the runtime type of any value set under it. There are
        // 50 entries. Hashtable.Add throws on a duplicate key, so adding a name twice makes this
        // static constructor fail and leaves the type unusable.
        JMS_IBM_Props_ = new Hashtable(50);

        // Types that can only be set through provider
        JMS_IBM_Props_.Add("JMS_IBM_Format", typeof(string));
        JMS_IBM_Props_.Add("JMS_IBM_MsgType", typeof(int));
        JMS_IBM_Props_.Add("JMS_IBM_Feedback", typeof(int));
        JMS_IBM_Props_.Add("JMS_IBM_PutApplType", typeof(int));

        JMS_IBM_Props_.Add("JMS_IBM_Report_Exception", typeof(int));
        JMS_IBM_Props_.Add("JMS_IBM_Report_Expiration", typeof(int));
        JMS_IBM_Props_.Add("JMS_IBM_Report_COA", typeof(int));
        JMS_IBM_Props_.Add("JMS_IBM_Report_COD", typeof(int));
        JMS_IBM_Props_.Add("JMS_IBM_Report_PAN", typeof(int));
        JMS_IBM_Props_.Add("JMS_IBM_Report_NAN", typeof(int));
        JMS_IBM_Props_.Add("JMS_IBM_Report_Pass_Msg_ID", typeof(int));
        JMS_IBM_Props_.Add("JMS_IBM_Report_Pass_Correl_ID", typeof(int));
        JMS_IBM_Props_.Add("JMS_IBM_Report_Discard_Msg", typeof(int));

        JMS_IBM_Props_.Add("JMS_IBM_Encoding", typeof(int));
        JMS_IBM_Props_.Add("JMS_IBM_Character_Set", typeof(string));
        JMS_IBM_Props_.Add("JMS_IBM_Last_Msg_In_Group", typeof(bool));

        JMS_IBM_Props_.Add("JMS_IBM_PutDate", typeof(string));
        JMS_IBM_Props_.Add("JMS_IBM_PutTime", typeof(string));

        // Types that can be user settable
        JMS_IBM_Props_.Add("JMS_IBM_ConnectionID", typeof(string));
        JMS_IBM_Props_.Add("JMS_IBM_ArmCorrelator", typeof(string));
        JMS_IBM_Props_.Add("JMS_IBM_RMCorrelator", typeof(string));
        JMS_IBM_Props_.Add("JMS_TOG_ARM_Correlator", typeof(string));

        JMS_IBM_Props_.Add("JMS_IBM_Retain", typeof(int));

        // Extension fields currently also settable
        JMS_IBM_Props_.Add("JMS_IBM_MQMD_Report", typeof(int));
        JMS_IBM_Props_.Add("JMS_IBM_MQMD_MsgType", typeof(int));
        JMS_IBM_Props_.Add("JMS_IBM_MQMD_Expiry", typeof(int));
        JMS_IBM_Props_.Add("JMS_IBM_MQMD_Feedback", typeof(int));
        JMS_IBM_Props_.Add("JMS_IBM_MQMD_Encoding", typeof(int));
        JMS_IBM_Props_.Add("JMS_IBM_MQMD_CodedCharSetId", typeof(int));
        JMS_IBM_Props_.Add("JMS_IBM_MQMD_Format", typeof(string));
        JMS_IBM_Props_.Add("JMS_IBM_MQMD_Priority", typeof(int));
        JMS_IBM_Props_.Add("JMS_IBM_MQMD_Persistence", typeof(int));
        JMS_IBM_Props_.Add("JMS_IBM_MQMD_MsgId", typeof(byte[]));
        JMS_IBM_Props_.Add("JMS_IBM_MQMD_CorrelId", typeof(byte[]));
        JMS_IBM_Props_.Add("JMS_IBM_MQMD_BackoutCount", typeof(int));
        JMS_IBM_Props_.Add("JMS_IBM_MQMD_ReplyToQ", typeof(string));
        JMS_IBM_Props_.Add("JMS_IBM_MQMD_ReplyToQMgr", typeof(string));
        JMS_IBM_Props_.Add("JMS_IBM_MQMD_UserIdentifier", typeof(string));
        JMS_IBM_Props_.Add("JMS_IBM_MQMD_AccountingToken", typeof(byte[]));
        JMS_IBM_Props_.Add("JMS_IBM_MQMD_ApplIdentityData", typeof(string));
        JMS_IBM_Props_.Add("JMS_IBM_MQMD_PutApplType", typeof(int));
        JMS_IBM_Props_.Add("JMS_IBM_MQMD_PutApplName", typeof(string));
        JMS_IBM_Props_.Add("JMS_IBM_MQMD_PutDate", typeof(string));
        JMS_IBM_Props_.Add("JMS_IBM_MQMD_PutTime", typeof(string));
        JMS_IBM_Props_.Add("JMS_IBM_MQMD_ApplOriginData", typeof(string));
        JMS_IBM_Props_.Add("JMS_IBM_MQMD_GroupId", typeof(byte[]));
        JMS_IBM_Props_.Add("JMS_IBM_MQMD_MsgSeqNumber", typeof(int));
        JMS_IBM_Props_.Add("JMS_IBM_MQMD_Offset", typeof(int));
        JMS_IBM_Props_.Add("JMS_IBM_MQMD_MsgFlags", typeof(int));
        JMS_IBM_Props_.Add("JMS_IBM_MQMD_OriginalLength", typeof(int));
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "XmsMessageImpl_static-ctor()");
      }
    }
    #endregion
  }
}
