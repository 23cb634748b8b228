namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Answers a release request with a status.
  /// </summary>
  public interface IWmqiControlReleaseReply : IWmqiControlMessage
  {
    int Status { get; set; }
  }
}
