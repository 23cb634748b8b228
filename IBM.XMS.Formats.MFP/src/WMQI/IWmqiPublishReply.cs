namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Answers a publication with a status.
  /// </summary>
  public interface IWmqiPublishReply : IWmqiControlMessage
  {
    int Status { get; set; }
  }
}
