using System;
using IBM.XMS;
using IBM.XMS.Formats.MFP.Schema;


namespace IBM.XMS.Formats.MFP.SIB
{
  /// <summary>
  /// An object body: payload field 0 holds the already serialized object as bytes; nothing here
  /// serializes or deserializes it.
  /// </summary>
  internal sealed class JsJmsObjectMessageImpl : JsJmsMessageImpl, IJsJmsObjectMessage
  {
    // D99605
    private const long serialVersionUID = 1L;

    internal JsJmsObjectMessageImpl() : base()
    {
    } // Constructor

    // ------------------------------------------------------
    // Constructor that creates a new JsMsgObject (jmo).
    // ------------------------------------------------------

    internal JsJmsObjectMessageImpl(int flag): base(flag)
    {
      // Runs after the base constructor's defaults.
      Format = "JMS:object";

      // As this constructor creates a new JMO, create
      // a new Payload part
      jmo_.PayloadPart.SetPart(1,
                               JmsObjectBodyAccess.schema);

      BodyType = JmsBodyType.Object;
      ClearBody();
    } // Constructor

    // -------------------------------------------------
    // New constructor used by MessageModelRoot.

    internal JsJmsObjectMessageImpl(JsMsgObject inJmo): base(inJmo)
    {
    } // Constructor

    // ------------------------
    // Implements abstract methods

    protected override int GuessPayloadLength
    {
      get
      {
        int retVal = 0;

        // The estimate is the serialized length, or 0 when no object has been set.
        byte[] serializedObject = (byte[])Payload.GetField(0);
        if (serializedObject != null)
        {
          retVal = serializedObject.Length;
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
        return GetPayload(JmsObjectBodyAccess.schema);
      } // get
    } // Payload

    public override void ClearBody()
    {
      // Resets the payload choice so the object reads as unset.
      Payload.SetChoiceField(1, 0);
    } // ClearBody()

    // --------------------------------------------
    // Methods to write, read, clear, the body of the message.
    // Applications use these methods to manipulate the payload
    // in the message.
    // --------------------------------------------

    public byte[] SerializedObject
    {
      get
      {
        return (byte[])Payload.GetField(0);
      } // get

      set
      {
        Payload.SetField(0, value);
      } // set
    } // SerializedObject
  } // class JsJmsObjectMessageImpl
} // namespace
