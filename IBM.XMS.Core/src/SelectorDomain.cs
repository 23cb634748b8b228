namespace IBM.XMS.Core
{
  /// <summary>
  /// The syntax of a selector string. Sent as a short with the selection criteria.
  /// </summary>
  public enum SelectorDomain : short
  {
    /// <summary>
    /// No domain; SelectionCriteriaImpl.SelectorAsString then gives "".
    /// </summary>
    Unspecified = -1,
    SIMessage = 0,
    Jms = 1,
    JMS = Jms,
    Topicspace = 2,
  }
}
