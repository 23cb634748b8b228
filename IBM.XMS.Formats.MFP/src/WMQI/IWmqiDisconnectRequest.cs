namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// The client asks the broker to end the connection.
  /// </summary>
  public interface IWmqiDisconnectRequest : IWmqiControlMessage
  {
  }
}
