namespace IBM.XMS.Core
{
  /// <summary>
  /// Defined constants describing the type of a destination
  /// </summary>
  public enum CoreDestinationType : short
  {
    /// <summary>
    /// Stored as short so -1 fits; NotSpecified is distinct from Unknown.
    /// </summary>
    NotSpecified = -1,
    Queue = 0,
    TopicSpace = 1,
    Service = 2,
    Port = 3,
    Unknown = 4,
    Destination = NotSpecified,
    QUEUE = Queue,
    TOPIC = TopicSpace,
    Topic = TopicSpace,
  }
}
