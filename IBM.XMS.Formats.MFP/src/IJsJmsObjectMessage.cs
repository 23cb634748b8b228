namespace IBM.XMS.Formats.MFP
{
  /// <summary>
  /// Object message body held as the bytes of the serialized object.
  /// </summary>
  public interface IJsJmsObjectMessage : IJsJmsMessage, ICommonMessageHeaders
  {
    byte[] SerializedObject { get; set; }
  }
}
