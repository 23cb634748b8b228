namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Answers an unsubscribe request, with a status when present.
  /// </summary>
  public interface IWmqiUnsubscribeReply : IWmqiControlMessage
  {
    int URStatus { get; set; }
  }
}
