namespace IBM.XMS.Formats.MFP
{
  /// <summary>
  /// The kind of message held by a message object. A SIB message carries it as a byte in its
  /// header, so the enumeration is byte sized.
  /// </summary>
  public enum MessageType : byte
  {
    API = 1,
    JMS = 2,
    WMQIAdmin = 3,
    WMQIControl = 4,
    WMQIUnknown = 5
  }
}
