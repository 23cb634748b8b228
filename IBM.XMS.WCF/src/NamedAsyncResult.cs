namespace IBM.XMS.WCF
{
  /// <summary>
  /// Represents an asynchronous send / receive for NamedAsyncResult to implement
  /// </summary>
  public delegate void AsyncIOOperation(AsyncTimedResult asyncItem, object param);

  /// <summary>
  /// Defines the list of asyc operation types
  /// </summary>
  enum OperationType
  {
    /// <summary>
    /// Indicates no operation so far
    /// </summary>
    NONE,

    /// <summary>
    /// Open type operation
    /// </summary>
    OPEN,

    /// <summary>
    /// Close type operation
    /// </summary>
    CLOSE,

    /// <summary>
    /// Send type operation
    /// </summary>
    SEND,

    /// <summary>
    /// Receive type operation
    /// </summary>
    RECEIVE
  }
}
