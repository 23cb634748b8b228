namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// A message about the connection itself (grant, failure, ping, error, feature exchange, and the
  /// messages of the reliable delivery protocol).
  /// </summary>
  public interface IWmqiAdminMessage : IWmqiMessage
  {
  }
}
