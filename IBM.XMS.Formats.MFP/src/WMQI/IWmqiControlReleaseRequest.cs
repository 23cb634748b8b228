namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Asks the broker to release messages it keeps for a durable subscription.
  /// </summary>
  public interface IWmqiControlReleaseRequest : IWmqiControlMessage
  {
    string ReconnId { get; set; }

    bool ReplyExpected { get; set; }

    IWmqiTable ReleaseTimeTable { get; set; }
  }
}
