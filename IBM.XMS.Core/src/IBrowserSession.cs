namespace IBM.XMS.Core
{
  /// <summary>
  /// A session used to browse the messages on a destination.
  /// </summary>
  public interface IBrowserSession: IDestinationSession
  {
    /// <summary>
    /// Gets the next message
    /// </summary>
    ISIBusMessage Next();

    /// <summary>
    /// Resets the browsers cursor back at the start of the list.
    /// </summary>
    void Reset();
  }
}
