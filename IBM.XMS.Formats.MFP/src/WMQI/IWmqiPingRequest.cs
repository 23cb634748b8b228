namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Checks that the connection is alive.
  /// </summary>
  public interface IWmqiPingRequest : IWmqiAdminMessage
  {
  }
}
