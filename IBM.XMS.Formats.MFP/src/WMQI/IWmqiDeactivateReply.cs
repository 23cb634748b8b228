namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Answers a deactivate request with a status.
  /// </summary>
  public interface IWmqiDeactivateReply : IWmqiControlMessage
  {
    int Status { get; set; }
  }
}
