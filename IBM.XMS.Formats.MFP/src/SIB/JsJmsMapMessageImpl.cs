using System;
using System.Collections;

using IBM.XMS;

using IBM.XMS.Formats.MFP.Schema;


namespace IBM.XMS.Formats.MFP.SIB
{
  /// <summary>
  /// A map body is stored as two parallel lists, payload fields 0 and 1, and edited through a
  /// cached JsMsgMap.
  /// </summary>
  internal class JsJmsMapMessageImpl : JsJmsMessageImpl, IJsJmsMapMessage
  {
    /// <summary>
    /// Created lazily by BodyMap. It is reset to null whenever the body is cleared.
    /// </summary>
    private JsMsgMap bodyMap_;

    internal JsJmsMapMessageImpl() : base()
    {
    } // Constructor

    // ------------------------------------------------------
    // Constructor that creates a new JsMsgObject (jmo).
    // ------------------------------------------------------

    internal JsJmsMapMessageImpl(int flag): base(flag)
    {
      //Create a map message
      Format = "JMS:map";

      // As this constructor creates a new JMO, create
      // a new Payload part
      jmo_.PayloadPart.SetPart(1,
                               JmsMapBodyAccess.schema);

      BodyType = JmsBodyType.Map;
      ClearBody();
    } // Constructor

    // ----------------------------------------------------
    // New constructor used by MessageModelRoot.
    // ----------------------------------------------------

    internal JsJmsMapMessageImpl(JsMsgObject inJmo): base(inJmo)
    {
    } // Constructor

    // ------------------------
    // Implements abstract methods

    protected override int GuessPayloadLength
    {
      get
      {
        IDictionary map = BodyMap;
        // This is a fixed estimate of 60 per entry that ignores actual value sizes. For example, 5
        // entries give 300.
        return map.Count * 60; // a guess !!!
      } // get
    } // GuessPayloadLength

    // -------------------------------------------------
    // Methods to read, write, clear, the     'payload'
    // part and fields within it. Applications use these
    // methods to manipulate the payload in the message.
    // -------------------------------------------------

    internal IDictionary BodyMap
    {
      get
      {
        // The parallel key and value lists are wrapped only on first access; later calls reuse the
        // same map, so edits collect in the cache.
        if (bodyMap_ == null)
        {
          IList keyList = (IList)Payload.GetField(0);
          IList valueList = (IList)Payload.GetField(1);

          bodyMap_ = new JsMsgMap(keyList, valueList);
        } // if

        return bodyMap_;
      } // get
    } // BodyMap

    protected override internal void UpdateDataFields() // d268298
    {
      base.UpdateDataFields();

      // If the bodyMap_ field is null then the Map was never
      // retrieved by a get or set operation. This means that it can
      // only contain the data values that were already in the message
      // so those fields have already been updated and we don't need
      // to do anything.
      if (bodyMap_ != null)
      {
        // The lists are written back only if the map changed, so a map that was only read leaves
        // the payload untouched.
        if (bodyMap_.IsChanged)
        {
          Payload.SetField(0, bodyMap_.Keys);
          Payload.SetField(1, bodyMap_.Values);
        } // if
      }
    } // UpdateDataFields

    internal JsMsgPart Payload
    {
      get
      {
        return GetPayload(JmsMapBodyAccess.schema);
      } // get
    } // Payload

    public override void ClearBody()
    {
      Payload.SetChoiceField(2, 0);

      // Without this, the next BodyMap access would return the old entries from the cache instead
      // of the cleared payload.
      bodyMap_ = null;   // Clear cached bodyMap d287038
    } // ClearBody

    // --------------------------------------------
    // Methods to write, read, clear, the body of the message.
    // Applications use these methods to manipulate the payload
    // in the message.
    // --------------------------------------------

    public IEnumerator MapNames
    {
      get
      {
        return BodyMap.Keys.GetEnumerator();
      } // get
    } // MapNames

    public object GetObject(string name)
    {
      return BodyMap[name];
    } // GetObject

    public void SetBoolean(string name, bool value)
    {
      // Assigning to an existing name replaces its value. Items are written to the cache and reach
      // the payload in UpdateDataFields.
      BodyMap[name] = value;
    } // SetBoolean

    public void SetByte(string name, byte value)
    {
      BodyMap[name] = value;
    } // SetByte

    public void SetShort(string name, Int16 value)
    {
      BodyMap[name] = value;
    } // SetShort

    public void SetChar(string name, Char value)
    {
      BodyMap[name] = value;
    } // SetChar

    public void SetInt(string name, Int32 value)
    {
      BodyMap[name] = value;
    } // SetInt

    public void SetLong(string name, Int64 value)
    {
      BodyMap[name] = value;
    } // SetLong

    public void SetFloat(string name, float value)
    {
      BodyMap[name] = value;
    } // SetFloat

    public void SetDouble(string name, double value)
    {
      BodyMap[name] = value;
    } // SetDouble

    public void SetString(string name, string value)
    {
      BodyMap[name] = value;
    } // SetString

    public void SetBytes(string name, byte[] value)
    {
      BodyMap[name] = value;
    } // SetBytes

    public void SetObject(string name, object value)
    {
      BodyMap[name] = value;
    } // SetObject

    public bool ItemExists(string name)
    {
      return BodyMap.Contains(name);
    } // ItemExists
  } // class JsJmsMapMessageImpl
} // namespace
