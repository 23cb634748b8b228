namespace IBM.XMS.Client.WMQ
{
  /// <summary>
  /// Holds the persistence types of a message.  
  /// The methods on the WmqMessage class are written in terms of these types
  /// </summary>
  ///
  public enum WmqPersistenceType
  {
    /// <summary>
    /// Negative values are markers that are never passed to MQ as persistence; only 0 and 1 are
    /// real levels.
    /// </summary>
    Unknown = -3,       // The persistence has not been set explicity
    None = -2,          // The persistence should not be set at the MQ level when put()
    AS_PARENT = -1,     // The persistence is taken from the parent; reported as DEFAULT
    NonPersistent = 0,
    Persistent = 1,
    /// <summary>
    ///  This is an None level persistence that gets mapped
    ///  onto the value defaultPersistence on the destination object
    /// </summary>
    AS_Q_DEF = 2        // If set on a message it hands control over to the destination.
  }
}
