namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Answers a set-client-id request with a status.
  /// </summary>
  public interface IWmqiSetClientIdReply : IWmqiControlMessage
  {
    int Status { get; set; }
  }
}
