namespace IBM.XMS.Formats.MFP
{
  /// <summary>
  /// The guaranteed delivery protocol a message travels under between messaging engines. A SIB
  /// message carries it as a byte in its header, so the enumeration is byte sized; a client only
  /// passes the value on.
  /// </summary>
  public enum ProtocolType : byte
  {
    Unknown = 0
  }
}
