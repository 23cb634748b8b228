using System;

namespace IBM.XMS.Formats.MFP
{
  /// <summary>
  /// Stream message body: typed values written in order and read back in the same order from the
  /// read position, which Reset moves to the start and StepBack moves back by one.
  /// </summary>
  public interface IJsJmsStreamMessage : IJsJmsMessage, ICommonMessageHeaders
  {
    object ReadObject();

    void Reset();

    void StepBack();

    void WriteBoolean(bool value);

    void WriteByte(byte value);

    void WriteShort(Int16 value);

    void WriteChar(char value);

    void WriteInt(Int32 value);

    void WriteLong(Int64 value);

    void WriteFloat(float value);

    void WriteDouble(double value);

    void WriteString(string value);

    void WriteBytes(byte[] value);

    void WriteObject(object value);
  }
}
