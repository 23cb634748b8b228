namespace IBM.XMS.Formats.MFP
{
  /// <summary>
  /// Who produced a message. A SIB message carries it as a byte in its header, so the enumeration
  /// is byte sized.
  /// </summary>
  public enum ProducerType : byte
  {
    API = 1,
    WMQI = 2
  }
}
