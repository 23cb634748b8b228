namespace IBM.XMS.Core
{
  /// <summary>
  /// The quality of service of a message, lowest first: the engine compares values, e.g. a
  /// consumer does not acknowledge messages at or below its unrecoverable reliability. Stored as
  /// a byte, the type of the reliability field of the message header.
  /// The other names are the spellings the callers use. LookupReliability maps the XMS
  /// persistence-mapping codes 0/5/15/25/35/45 to the six values in order.
  /// </summary>
  public enum Reliability : byte
  {
    /// <summary>
    /// No reliability; as an unrecoverable reliability it makes every message recoverable.
    /// </summary>
    None = 0,
    NONE = None,
    QuickAckPersistence = None,

    BestEffortNonPersistent = 1,
    BEST_EFFORT_NONPERSISTENT = BestEffortNonPersistent,
    BEST_EFFORT_NP = BestEffortNonPersistent,

    ExpressNonPersistent = 2,
    EXPRESS_NONPERSISTENT = ExpressNonPersistent,
    Express = ExpressNonPersistent,
    ExpressAckPersistence = ExpressNonPersistent,

    ReliableNonPersistent = 3,
    Reliable = ReliableNonPersistent,

    ReliablePersistent = 4,

    AssuredPersistent = 5,
    ASSURED_PERSISTENT = AssuredPersistent,
    MaxValue = AssuredPersistent,

    /// <summary>
    /// Not set: the header leaves the field out, and an unspecified unrecoverable reliability is
    /// sent as AssuredPersistent.
    /// </summary>
    NotSpecified = 255,
    Unknown = NotSpecified,
    UNSET = NotSpecified,
    UNSPECIFIED = NotSpecified,
    Default = NotSpecified,
    DEFAULT = NotSpecified,
  }
}
