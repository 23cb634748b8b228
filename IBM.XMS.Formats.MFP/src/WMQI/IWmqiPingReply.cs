namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Answers a ping request.
  /// </summary>
  public interface IWmqiPingReply : IWmqiAdminMessage
  {
  }
}
