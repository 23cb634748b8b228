using IBM.XMS;
using IBM.XMS.Formats.MFP.Schema;


namespace IBM.XMS.Formats.MFP.SIB
{
  /// <summary>
  /// A text body: payload field 0 holds the string.
  /// </summary>
  internal sealed class JsJmsTextMessageImpl : JsJmsMessageImpl , IJsJmsTextMessage
  {
    private const long serialVersionUID = 1L;

    internal JsJmsTextMessageImpl() : base()
    {
    } // Constructor

    // ------------------------------------------------------
    // Constructor that creates a new JsMsgObject (jmo).
    // ------------------------------------------------------

    internal JsJmsTextMessageImpl(int flag): base(flag)

    {
      // Runs after the base constructor's defaults.
      Format = "JMS:text";

      // As this constructor creates a new JMO, create
      // a new Payload part
      jmo_.PayloadPart.SetPart(1,
                               JmsTextBodyAccess.schema);

      BodyType = JmsBodyType.Text;

      ClearBody();
    } // Constructor

    // -------------------------------------------------
    // New constructor used by MessageModelRoot.
    // -------------------------------------------------

    internal JsJmsTextMessageImpl(JsMsgObject inJmo): base(inJmo)
    {
    } // Constructor

    // ------------------------
    // Implements abstract methods

    protected override int GuessPayloadLength
    {
      get
      {
        int retVal = 0;

        string text = (string)Payload.GetField(0);
        if (text != null)
        {
          // This counts characters, not encoded bytes, so text outside ASCII is underestimated.
          // For example, 10 characters give 10.
          retVal = text.Length;
        } // if

        return retVal;
      } // get
    } // GuessPayloadLength

    // -------------------------------------------------
    // Methods to read, write, clear, the     'payload'
    // part and fields within it. Applications use these
    // methods to manipulate the payload in the message.
    // -------------------------------------------------

    private JsMsgPart Payload
    {
      get
      {
        return GetPayload(JmsTextBodyAccess.schema);
      } // get
    } // Payload

    public override void ClearBody()
    {
      // Resets the payload choice so the text reads as unset.
      Payload.SetChoiceField(1, 0);
    } // ClearBody()

    // --------------------------------------------
    // Methods to write, read, clear, the body of the message.
    // Applications use these methods to manipulate the payload
    // in the message.
    // --------------------------------------------

    public string Text
    {
      get
      {
        return (string)Payload.GetField(0);
      } // get

      set
      {
        Payload.SetField(0, value);
      } // set
    } // Text
  } // class JsJmsTextMessageImpl
} // namespace
