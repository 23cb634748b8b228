namespace IBM.XMS.Formats.MFP
{
  /// <summary>
  /// Text message body exposed as one string.
  /// </summary>
  public interface IJsJmsTextMessage : IJsJmsMessage, ICommonMessageHeaders
  {
    string Text { get; set; }
  }
}
