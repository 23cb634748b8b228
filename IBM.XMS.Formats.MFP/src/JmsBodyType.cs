namespace IBM.XMS.Formats.MFP
{
  /// <summary>
  /// The kind of body a JMS message carries. The value travels as the message subtype byte, so the
  /// enumeration is byte sized.
  /// </summary>
  public enum JmsBodyType : byte
  {
    Null = 0,
    Bytes = 1,
    Map = 2,
    Object = 3,
    Stream = 4,
    Text = 5,

    // The spellings the API layer uses.
    EMPTY = Null,
    BYTES = Bytes,
    MAP = Map,
    OBJECT = Object,
    STREAM = Stream,
    TEXT = Text
  }
}
