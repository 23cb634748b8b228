namespace IBM.XMS.Formats.MFP
{
  /// <summary>
  /// The JMS delivery mode of a message. A SIB message carries it as a byte in its header, so the
  /// enumeration is byte sized.
  /// </summary>
  public enum PersistenceType : byte
  {
    Unknown = 0,
    NonPersistent = 1,
    Persistent = 2,

    // The spellings the API layer uses. A delivery mode that is not known reads as the default,
    // non persistent one.
    NON_PERSISTENT = NonPersistent,
    PERSISTENT = Persistent,
    DEFAULT_NON_PERSISTENT = Unknown
  }
}
