namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Answers a set-publisher-id request with a status.
  /// </summary>
  public interface IWmqiSetPublisherIdReply : IWmqiControlMessage
  {
    int Status { get; set; }
  }
}
