namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Answers a disconnect request; the broker then closes the connection.
  /// </summary>
  public interface IWmqiDisconnectReply : IWmqiControlMessage
  {
  }
}
