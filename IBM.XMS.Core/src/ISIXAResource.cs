namespace IBM.XMS.Core
{
  /// <summary>
  /// The XA resource of a connection (ISICoreConnection.SIXAResource). No member of it is used.
  /// </summary>
  public interface ISIXAResource
  {
  }
}
