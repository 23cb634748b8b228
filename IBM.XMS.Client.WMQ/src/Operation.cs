namespace IBM.XMS.Client.WMQ
{
  using IBM.WMQ.Nmqi;

  /// <summary>
  /// Defines the enumeration of operation types allowed for session transactions
  /// </summary>
  public enum Operation
  {
    /// <summary>
    /// Async puts and sync puts are committed by different means, so they are tracked as separate
    /// kinds.
    /// </summary>
    ASYNCPUT,  // async mqputs use local syncpoint
    SYNCPUT,   // sync mqputs use global transactions
    GET,       // sync mqget (async callback gets are backed out)
    NONE       // used during connection creation
  }
}
