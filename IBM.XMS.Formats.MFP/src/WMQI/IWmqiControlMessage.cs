namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// A request to the broker or its reply (subscribe, unsubscribe, start and stop delivery ...). A
  /// reply carries the track number of its request.
  /// </summary>
  public interface IWmqiControlMessage : IWmqiMessage
  {
    int Track { get; set; }
  }
}
