/*
 * Declares the message contract. Every kind shares a header of JMS fields and the named properties
 * inherited from IPropertyContext, and each kind adds one body interface. Bytes and stream
 * messages read and write typed values and each has Reset. Map messages reach values by name,
 * object messages carry an object or its bytes, and text messages carry a string.
 */
using System;
using System.Collections;

namespace IBM.XMS
{
  public interface IMessage : IPropertyContext
  {
    string JMSCorrelationID { get; set; }
    /// <summary>
    /// The correlation id is available both as a string and as raw bytes.
    /// </summary>
    byte[] JMSCorrelationIDAsBytes { get; set; }
    DeliveryMode JMSDeliveryMode { get; set; }
    IDestination JMSDestination { get; set; }
    long JMSExpiration { get; set; }
    string JMSMessageID { get; set; }
    int JMSPriority { get; set; }
    bool JMSRedelivered { get; set; }
    IDestination JMSReplyTo { get; set; }
    long JMSTimestamp { get; set; }
    string JMSType { get; set; }
    /// <summary>
    /// These are the header property names; the names inside a map message's body come from
    /// MapNames instead.
    /// </summary>
    IEnumerator PropertyNames { get; }
    void Acknowledge();
    void ClearBody();
    void ClearProperties();
  }
  public interface IBytesMessage : IMessage
  {
    long BodyLength { get; }
    bool ReadBoolean();
    byte ReadByte();
    /// <summary>
    /// Both overloads fill the caller's array and return an int. Example sizes the array from
    /// BodyLength so that one call takes the whole body.
    /// </summary>
    int ReadBytes(byte[] array);
    int ReadBytes(byte[] array, int length);
    char ReadChar();
    double ReadDouble();
    float ReadFloat();
    int ReadInt();
    long ReadLong();
    short ReadShort();
    /// <summary>
    /// A signed byte is read as a short and written from a short, while ReadByte and WriteByte use
    /// the unsigned byte type.
    /// </summary>
    short ReadSignedByte();
    /// <summary>
    /// Returns an int, so the full unsigned 16-bit range fits.
    /// </summary>
    int ReadUnsignedShort();
    string ReadUTF();
    void Reset();
    void WriteBoolean(bool value);
    void WriteByte(byte value);
    void WriteBytes(byte[] value);
    void WriteBytes(byte[] value, int offset, int length);
    void WriteChar(char value);
    void WriteDouble(double value);
    void WriteFloat(float value);
    void WriteInt(int value);
    void WriteLong(long value);
    /// <summary>
    /// WriteObject takes any object, unlike the typed writers beside it.
    /// </summary>
    void WriteObject(object value);
    void WriteShort(short value);
    void WriteSignedByte(short value);
    void WriteUTF(string value);
  }
  public interface IMapMessage : IMessage
  {
    IEnumerator MapNames { get; }
    bool GetBoolean(string name);
    byte GetByte(string name);
    byte[] GetBytes(string name);
    char GetChar(string name);
    double GetDouble(string name);
    float GetFloat(string name);
    int GetInt(string name);
    long GetLong(string name);
    object GetObject(string name);
    short GetShort(string name);
    short GetSignedByte(string name);
    string GetString(string name);
    /// <summary>
    /// Lets a caller check for a name before calling a typed getter.
    /// </summary>
    bool ItemExists(string name);
    void SetBoolean(string name, bool value);
    void SetByte(string name, byte value);
    void SetBytes(string name, byte[] value);
    void SetBytes(string name, byte[] value, int offset, int length);
    void SetChar(string name, char value);
    void SetDouble(string name, double value);
    void SetFloat(string name, float value);
    void SetInt(string name, int value);
    void SetLong(string name, long value);
    void SetObject(string name, object value);
    void SetShort(string name, short value);
    void SetSignedByte(string name, short value);
    void SetString(string name, string value);
  }
  public interface IObjectMessage : IMessage
  {
    /// <summary>
    /// The body is offered both as an object through this property and as bytes through GetObject
    /// and SetObject.
    /// </summary>
    object Object { get; set; }
    byte[] GetObject();
    void SetObject(byte[] value);
  }
  public interface IStreamMessage : IMessage
  {
    bool ReadBoolean();
    byte ReadByte();
    /// <summary>
    /// Unlike IBytesMessage, a stream message has no BodyLength and only one ReadBytes overload. It
    /// has ReadObject and ReadString, where a bytes message has ReadUTF.
    /// </summary>
    int ReadBytes(byte[] array);
    char ReadChar();
    double ReadDouble();
    float ReadFloat();
    int ReadInt();
    long ReadLong();
    object ReadObject();
    short ReadShort();
    short ReadSignedByte();
    string ReadString();
    void Reset();
    void WriteBoolean(bool value);
    void WriteByte(byte value);
    void WriteBytes(byte[] value);
    void WriteBytes(byte[] value, int offset, int length);
    void WriteChar(char value);
    void WriteDouble(double value);
    void WriteFloat(float value);
    void WriteInt(int value);
    void WriteLong(long value);
    void WriteObject(object value);
    void WriteShort(short value);
    void WriteSignedByte(short value);
    void WriteString(string value);
  }
  public interface ITextMessage : IMessage
  {
    string Text { get; set; }
  }
}
