using IBM.XMS;

using IBM.XMS.Formats.MFP.Schema;


namespace IBM.XMS.Formats.MFP.SIB
{
  /// <summary>
  /// A bytes body: payload field 0 holds the raw byte array.
  /// </summary>
  internal sealed class JsJmsBytesMessageImpl : JsJmsMessageImpl, IJsJmsBytesMessage
  {
    internal JsJmsBytesMessageImpl() : base()
    {
    } // Constructor

    // ------------------------------------------------------
    // Constructor that creates a new JsMsgObject (jmo).
    // ------------------------------------------------------

    internal JsJmsBytesMessageImpl(int flag): base(flag)
    {
      // Runs after the base constructor has set the generic format and, for flag values other than
      // 1, the default headers.
      Format = "JMS:bytes";

      // As this constructor creates a new JMO, create
      // a new Payload part
      jmo_.PayloadPart.SetPart(1,
                               JmsBytesBodyAccess.schema);

      BodyType = JmsBodyType.Bytes;
      ClearBody();
    } // Constructor

    // -------------------------------------------------
    // New constructor used by MessageModelRoot.
    // -------------------------------------------------

    internal JsJmsBytesMessageImpl(JsMsgObject inJmo): base(inJmo)
    {
    } // Constructor

    // ------------------------
    // Implements abstract methods

    protected override int GuessPayloadLength
    {
      get
      {
        int retVal = 0;

        // Returns the exact byte count, or 0 when no bytes have been set.
        byte[] bytes = (byte[])Payload.GetField(0);
        if (bytes != null)
        {
          retVal = bytes.Length;
        } // if

        return retVal;
      } // get
    } // GuessPayloadLength

    // ---------------------------------------------
    // Methods to read, write, clear, the     'payload'
    // part and fields within it. Applications use these
    // methods to manipulate the payload in the message.
    // ---------------------------------------------

    internal JsMsgPart Payload
    {
      get
      {
        return GetPayload(JmsBytesBodyAccess.schema);
      } // get
    } // Payload


    public override void ClearBody()
    {
      // Resets the payload choice so the body reads as unset rather than as an empty array.
      Payload.SetChoiceField(1, 0);
    } // ClearBody()

    // --------------------------------------------
    // Methods to write, read, clear, the body of the message.
    // Applications use these methods to manipulate the payload
    // in the message.
    // --------------------------------------------

    public byte[] Bytes
    {
      get
      {
        return (byte[])Payload.GetField(0);
      } // get

      set
      {
        Payload.SetField(0, value);
      } // set
    } // Bytes
  } // class JsJmsBytesMessageImpl
} // namespace
