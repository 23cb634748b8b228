using System;
using System.Collections;

using IBM.XMS;

using IBM.XMS.Formats.MFP.Schema;


namespace IBM.XMS.Formats.MFP.SIB
{
  /// <summary>
  /// A stream body: an ordered list in payload field 0, read with a cursor. Writing appends and
  /// does not move the cursor.
  /// </summary>
  internal sealed class JsJmsStreamMessageImpl : JsJmsMessageImpl , IJsJmsStreamMessage
  {
    private const long serialVersionUID = 1L;   // d99605

    /// <summary>
    /// Position of the next item to read. It is in memory only and is not stored in the message.
    /// </summary>
    private int streamIndex_;
    private JsMsgList bodyList_;

    internal JsJmsStreamMessageImpl() : base()
    {
    } // Constructor

    // ------------------------------------------------------
    // Constructor that creates a new JsMsgObject (jmo).
    // ------------------------------------------------------

    internal JsJmsStreamMessageImpl(int flag): base(flag)
    {
      // Runs after the base constructor's defaults.
      Format = "JMS:stream";

      // As this constructor creates a new JMO, create
      // a new Payload part
      jmo_.PayloadPart.SetPart(1,
                               JmsStreamBodyAccess.schema);

      BodyType = JmsBodyType.Stream;
      ClearBody();
    } // Constructor

    // -------------------------------------------------
    // New constructor used by MessageModelRoot.
    //--------------------------------------
    internal JsJmsStreamMessageImpl(JsMsgObject inJmo): base(inJmo)
    {
    } // Constructor

    // ------------------------
    // Implements abstract methods

    protected override int GuessPayloadLength
    {
      get
      {
        IList list = BodyList;
        // This is a fixed estimate of 40 per item. For example, 3 items give 120.
        return list.Count * 40; // a guess !!!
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
        return GetPayload(JmsStreamBodyAccess.schema);
      } // get
    } // Payload

    internal IList BodyList
    {
      get
      {
        // The list is wrapped once and cached, so appends collect here until UpdateDataFields
        // writes them back.
        if (bodyList_ == null)
        {
          IList list = (IList)Payload.GetField(0);
          bodyList_ = new JsMsgList(list);
        } // if

        return bodyList_;
      } // get
    } // BodyList

    protected override internal void UpdateDataFields() // d268298
    {
      base.UpdateDataFields();

      // If the bodyList_ field is null then the List was never
      // retrieved by a get or set operation. This means that it can
      // only contain the data values that were already in the message
      // so those fields have already been updated and we don't need
      // to do anything.
      if (bodyList_ != null)
      {
        // The list is written back only if it changed; a stream that was only read leaves the
        // payload alone.
        if (bodyList_.IsChanged)
        {
          Payload.SetField(0, bodyList_);
        } // if
      }
    } // UpdateDataFields

    // --------------------------------------------
    // Methods to write, read, clear, the body of the message.
    // Applications use these methods to manipulate the payload
    // in the message.
    // --------------------------------------------

    public object ReadObject()
    {
      // At or past the end, this returns the END_OF_STREAM marker instead of throwing, and the
      // cursor does not move.
      if (streamIndex_ < BodyList.Count)
      {
        IList list = BodyList;
        return (list[streamIndex_++]);
      } // if
      else
      {
        return JsJmsStreamMessageFields.END_OF_STREAM;
      }
    } // ReadObject

    public void WriteBoolean(bool value)
    {
      BodyList.Add(value);
    } // WriteBoolean

    public void WriteByte(byte value)
    {
      BodyList.Add(value);
    } // WriteByte

    public void WriteShort(Int16 value)
    {
      BodyList.Add(value);
    } // WriteShort

    public void WriteChar(char value)
    {
      BodyList.Add(value);
    } // WriteChar

    public void WriteInt(Int32 value)
    {
      BodyList.Add(value);
    } // WriteInt

    public void WriteLong(Int64 value)
    {
      BodyList.Add(value);
    } // WriteLong

    public void WriteFloat(float value)
    {
      BodyList.Add(value);
    } // WriteFloat

    public void WriteDouble(double value)
    {
      BodyList.Add(value);
    } // WriteDouble

    public void WriteString(string value)
    {
      BodyList.Add(value);
    } // WriteString

    public void WriteBytes(byte[] value)
    {
      BodyList.Add(value);
    } // WriteBytes

    public void WriteObject(object value)
    {
      BodyList.Add(value);
    } // WriteObject

    public void Reset()
    {
      streamIndex_ = 0;
    } // Reset()

    public void StepBack()
    {
      // Never steps back below 0, so a StepBack at the start does nothing.
      if (streamIndex_ > 0)
      {
        streamIndex_--;
      } // if
    } // StepBack()

    public override void ClearBody()
    {
      Payload.SetChoiceField(1, 0);

      // Dropping the cache makes the next access reread the cleared payload instead of returning
      // old items.
      bodyList_ = null;   // Clear cached bodyList d287038

      // The cursor is reset too, so reading starts again from the first item written after the
      // clear.
      Reset();
    } // ClearBody
  } // class JsJmsStreamMessageImpl
} // namespace
