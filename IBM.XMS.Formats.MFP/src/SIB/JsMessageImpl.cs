using System;
using System.Collections;
using System.Runtime.CompilerServices;
using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Util;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.MFP.SIB.TRM;
using IBM.XMS.Formats.MFP.Schema;

namespace IBM.XMS.Formats.MFP.SIB
{

  /// <summary>
  /// This class is the base message format for the wpm formatting
  /// classes, represents generic messages.
  /// </summary>
  ///
  /// <remarks>
  /// A number of constructors create messages from various states of
  /// incoming messages, such as serialized data, encoded message
  /// lists (coming from T4 links), or messages requiring additional
  /// processing/encoding for outgoing messages.
  ///
  /// internal packages the API directory of this message, and the
  /// payload. Derived classes get to these directly, so need not
  /// repeatedly ask for all the payload fields from the JMF metadata
  /// base class.
  ///
  /// All messages are based on JMO's which have information hashed
  /// inside it which is mainly accessed/mutated via a Part.  Since
  /// IJsMessage is based on getters and setters, indexing parts
  /// directly is quite complex and expensive. Instead when an
  /// operation is mostly accessing a single part, we can store a part
  /// in internal, altering it but saving it until it is required. Any
  /// getter or setter for these fields (and only these fields) can
  /// use "internal.GetField" and "internal.SetField" to avoid
  /// repeatedly indexing parts.
  /// </remarks>
  internal class JsMessageImpl : JsHdrsImpl, IJsMessage
  {
    private const long serialVersionUID_ = 1L;
    private const String SEPARATOR = "_";
    private static readonly TraceComponent tc;

    static JsMessageImpl() {
      tc = Tr.Register(typeof(JsMessageImpl),
                       "XmsFormats",
                       "IBM.XMS.NLS.CWSIFMessages");
      // Both factories are resolved once, when the type is first used. If a lookup throws, it is
      // reported through FFDC and the field stays null for the life of the process.
      jmsFactory_ = JmsFactory;
      trmFactory_ = TrmFactory;
    }

    private static JsJmsMessageFactoryImpl jmsFactory_;
    private static TrmMessageFactoryImpl   trmFactory_;

    private static JsJmsMessageFactoryImpl JmsFactory {
      get {
        try {
          return (JsJmsMessageFactoryImpl)JsJmsMessageFactory.GetInstance(ConnectionType.WPM);
        } catch (Exception e) {
          FFDCFilter.ProcessException(e,
                                      "IBM.XMS.Formats.MFP.WPM.JsMessageImpl.JmsFactory",
                                      "XMS_MFP_12");

          return null;
        }
      }
    }

    private static TrmMessageFactoryImpl TrmFactory {
      get {
        try {
          return (TrmMessageFactoryImpl)TrmMessageFactory.Instance;
        } catch (Exception e) {
          FFDCFilter.ProcessException(e,
                                      "IBM.XMS.Formats.MFP.WPM.JsMessageImpl.TrmFactory",
                                      "XMS_MFP_13");

          return null;
        }
      }
    }

    //------------------------------------------------------------------------

    // Cache the approximate length of the message
    private int approxLength_ = -1;

    /// <summary>
    /// Default constructor. Called by CreateNew(), and by the
    /// subclasses
    /// </summary>
    protected JsMessageImpl() {
    }

    /// <summary>
    /// Constructor with flag. Creates a message containing nothing additional
    /// </summary>
    /// <param name="flag">Flag</param>
    internal JsMessageImpl(int flag) : base(flag) {
      if (tc.EntryEnabled) Tr.Entry(tc, "ctor(int) ");
      if (tc.DebugEnabled) Tr.Debug(tc, "ctor() : flag = " + flag);
      if (tc.EntryEnabled) Tr.Exit(tc, "ctor(int) ");
    }

    /// <summary>
    /// Constructor wrapping an existing JMO
    /// </summary>
    internal JsMessageImpl(JsMsgObject inJmo) : base(inJmo) {
      if (tc.EntryEnabled) Tr.Entry(tc, "ctor(JsMsgObject) ");

      // An OriginalLength of 0 is treated as "no known length", so approxLength_ stays at -1 and
      // ApproximateLength falls back to GuessApproxLength.
      if (inJmo.OriginalLength != 0) {
        approxLength_ = inJmo.OriginalLength;
      }

      if (tc.EntryEnabled) Tr.Exit(tc, "ctor(JsMsgObject) ");
    }

    /// <summary>
    /// Calculates an approximate length of the encoded message
    /// </summary>
    protected override int GuessApproxLength {
      get {
        // start with a constant for the header
        int approxLength = base.GuessApproxLength;

        // The estimate is the base header guess + 200 + 50 per item. For example, 3 user
        // properties and 2 selector entries add 200 + 5 * 50 = 450.
        approxLength += 200; /* allow for itemstream overheads */

        // if there are any user properties, we will need enough room
        // for them

        IList propertyList = (IList)Hdr2.GetField(0);
        // Entries in field 4 of Hdr2 are counted together with the properties in field 0. A null
        // list adds nothing.
        IList messageSelectorList = (IList)Hdr2.GetField(4);
        int itemCount = 0;

        if (propertyList != null)     itemCount += propertyList.Count;
        if (messageSelectorList != null) itemCount += messageSelectorList.Count;

        approxLength += itemCount * 50;

        return approxLength;
      }
    }

    //
    // Accessors for interesting JMO's
    //

    protected JsMsgPart Api {
      // Lazy caching is synchronized on the instance, so concurrent callers get one shared part.
      // The cached part stays bound to the JMO it came from until ClearPartCaches runs.
      [MethodImpl(MethodImplOptions.Synchronized)]
      get {
        if (api_ == null) {
          api_ = jmo_.GetPart(9, JsApiAccess.schema);
        }
        return api_;
      }
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    protected JsMsgPart GetPayload(JMFSchema schema) {
      // The first schema passed in decides the cached payload part. Later calls return that part
      // whatever schema they pass, until the caches are cleared.
      if (payload_ == null) {
        payload_ = jmo_.PayloadPart.GetPart(1, schema);
      }
      return payload_;
    }

    private  JsMsgPart api_;
    private  JsMsgPart payload_;
      
    //
    // Clear our cached references, and the JMO's caches
    //

    [MethodImpl(MethodImplOptions.Synchronized)]
    protected internal override void ClearPartCaches() {
      base.ClearPartCaches();
      // Both cached parts are dropped, so the next Api or GetPayload call fetches them again from
      // jmo_ instead of returning parts from older state.
      api_ = payload_ = null;
    }

    /// <summary>
    /// Creates a new message matching this one
    /// </summary>
    private JsMessageImpl CreateNew(JsMsgObject newJmo)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "CreateNew()");

      try
      {
        JsMessageImpl result = null;
        Type ctype = this.GetType();

        try
        {
          // create an instance of the concrete class of this message.

          result = (JsMessageImpl)Activator.CreateInstance(ctype,true);

          // Activator is called with nonPublic set to true, so the protected parameterless
          // constructor can be used. Every concrete subclass must have a parameterless
          // constructor, otherwise the copy fails with MessageCopyFailedException.
          result.Jmo = newJmo;
        }
        catch(Exception ce)
        {
          FFDCFilter.ProcessException(ce,
                                      "IBM.XMS.Formats.MFP.JsMessageImpl.CreateNew",
                                      "XMS_MFP_11",
                                      this,
                                      "Unable to create new message");
          throw new MessageCopyFailedException(ce);
        }

        if (tc.DebugEnabled) Tr.Debug(tc, "CreateNew(): " + ctype.ToString());

        return result;
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "CreateNew()");
      }
    }

    /// <summary>
    /// Returns a message which is exactly like the one on which the method is
    /// invoked (except, of course, for its headers)
    /// </summary>
    public IJsMessage Sent {
      get {
        if (tc.EntryEnabled) Tr.Entry(tc, "Sent.get_ ");

        JsMsgObject newJmo = jmo_.Copy();
                
        // The copy is given the copied JMO directly, so it shares no part caches with this
        // message.
        JsMessageImpl result = CreateNew(newJmo);

        // Have to set the length of this message when cloning, we dont compute
        // the approxLength_ when we deep copy the message.
        if ( result.approxLength_ == -1)
          result.approxLength_ = this.approxLength_;

        // Reset the length of this message
        approxLength_ = -1;

        // The copy receives this message's cached length only if its own is unset. This message is
        // then reset to -1, so its next ApproximateLength read recomputes the guess rather than
        // reusing a value that may now be stale.
        if (tc.EntryEnabled) Tr.Exit(tc, "Sent.get_() ");

        return result;
      }
    }
    
    /// <summary>
    /// Returns a copy of this message, same as clone() - used by the PTP code.
    /// </summary>
    public IJsMessage Received {
      get {
        if (tc.EntryEnabled) Tr.Entry(tc, "Received.get ");
        
        // Unlike Sent, this leaves approxLength_ unchanged on both this message and the copy.
        JsMsgObject newJmo = jmo_.Copy();
            
        IJsMessage result = CreateNew(newJmo);
        
        if (tc.EntryEnabled) Tr.Exit(tc, "Received.get ");
        
        return result;
      }
    }
    
    /// <summary>
    /// This method is used during inbound message processing. It takes an 
    /// instance of this message class, gets a JsJmsMessageImpl initialised from it, 
    /// and returns the JsJmsMessageImpl to the caller.
    /// </summary>
    ///
    /// <returns>A JsJmsMessageImpl derived from the inbound message</returns>
    public IJsJmsMessage MakeInboundJmsMessage()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "MakeInboundJmsMessage() ");

      // Begin preparing the return result
      JsJmsMessageImpl result = null;

      // Note that we *must* update the derivedJmsFields for the underlying message before we continue to allow the 
      // header filter to operate correctly
      UpdateDataFields();
                  
      // A message that arrives over an jms link must have been made using the jms factory.
      if (JsMessageType == MessageType.JMS) 
      {
        // Create the inbound JMS message
        if (tc.DebugEnabled) Tr.Debug(tc, "MakeInboundJmsMessage() : Incoming message was created by JMS.");

        // If this object already is a JsJmsMessageImpl, the same instance is returned rather than
        // a copy. Only a JMS-typed message of another class is rebuilt by the factory from this
        // JMO, and Subtype is cast to the body type.
        result = (this as JsJmsMessageImpl);          

        // externally created message, don't need to inbound process
        if (result != null) 
        {
          // We return it unadulterated, so close it our dependence on the jmo object
          if (tc.DebugEnabled) Tr.Debug(tc, "MakeInboundJmsMessage(): Incoming message is already a JsJmsMessage");
        } 
        else 
        {                    
          // jmsFactory_ is the value captured by the static constructor. Dereferencing it throws
          // if that lookup failed.
          result = (JsJmsMessageImpl) jmsFactory_.CreateInboundJmsMessage(jmo_,(JmsBodyType)Subtype);          
        }
      }
      else
      {
        // Anything else is wrong.
        String err = tc.NLSHelper.FormatResString("UNEXPECTED_MESSAGE_TYPE_CWSIF0102", 
                                                  JsMessageType, 
                                                  MessageType.JMS);
        if (tc.DebugEnabled) Tr.Debug(tc, "MakeInboundJmsMessage(): " + err);

        // Only JMS-typed messages can be turned into inbound JMS messages. Any other type raises
        // IncorrectMessageTypeException after the formatted error is traced.
        throw new IncorrectMessageTypeException(err);
      }      
      
      // Updates some of the data fields, does a null conversion of body if it's a streamingmessage... all rather messy from the inheritance hierarchy point
      // of view. This is protected because of protection of java/jms message impl classes.
      result.SetDerivedJmsFields();

      if (tc.EntryEnabled) Tr.Exit(tc, "MakeInboundJmsMessage() ");

      return result;
    }

    /// <summary>
    /// Called by the T4 components to encode a message prior to
    /// sending.
    /// </summary>
    public override IList Encode(Object connection) {
      // Encoding is delegated entirely to the JMO. This method neither reads nor updates the
      // length cache.
      return jmo_.Encode(connection);
    }

    /// <summary>
    /// Get the encoded length of the message
    /// </summary>
    /// <returns>The length of the message</returns>
    public override int EncodedLength {
      // The length of the item + save the value as an approximate length
      get {
        // Asking for the exact encoded length also overwrites the cached approximation, so later
        // ApproximateLength reads return this exact figure instead of a guess.
        approxLength_ = jmo_.EncodedLength;
        return approxLength_;
      }
    }

    /// <summary>
    /// Flattening is not supported for this message.
    /// </summary>
    ///
    /// <returns>message body as a byte array</returns>
    public override byte[] Flatten() {
      // This always throws. Callers must use Encode for transmission instead.
      throw new InvalidOperationException();   // not expected to be used at this time
    }

    //------------------------------------------------------------------------
    // Utility methods designed to compute as accurately as possible the
    // estimated length of the field.
    //------------------------------------------------------------------------

    /// <summary>
    /// Read approximate length of the message
    /// </summary>
    public override int ApproximateLength {
      // If the approxLength_ is not set, calculate it as a "guess"
      get {
        // -1 is the "not yet known" marker. The first read computes and caches the guess, and
        // later reads return the cached value until EncodedLength, the setter or Sent replaces or
        // resets it.
        if (approxLength_ == -1) approxLength_ = GuessApproxLength;
        return approxLength_;
      }
      // You can, of course, set it yourself.
      set {
        approxLength_ = value;
      }
    }
  }
}
