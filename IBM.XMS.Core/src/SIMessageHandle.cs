namespace IBM.XMS.Core
{
  /// <summary>
  /// Identifies a message held on the bus, e.g. to delete or unlock a set of locked messages.
  /// The message format layer gives its members.
  /// </summary>
  public interface SIMessageHandle
  {
  }
}
