namespace IBM.XMS.Core
{
  /// <summary>
  /// A transaction under which messages are sent, received and deleted. The interface carries no
  /// members: sessions and connections only pass it on to the implementation that created it.
  /// </summary>
  public interface ISITransaction
  {
  }
}
