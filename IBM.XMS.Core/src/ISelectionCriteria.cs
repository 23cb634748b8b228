namespace IBM.XMS.Core
{
  /// <summary>
  /// The discriminator (topic) and selector that choose the messages a consumer or browser sees,
  /// created through SelectionCriteriaFactory.
  /// </summary>
  public interface ISelectionCriteria
  {
    /// <summary>
    /// The discriminator, or null.
    /// </summary>
    string Discriminator { get; }

    /// <summary>
    /// The selector string, or null.
    /// </summary>
    string SelectorString { get; }

    /// <summary>
    /// The syntax in which the selector string is written.
    /// </summary>
    SelectorDomain SelectorDomain { get; }
  }
}
