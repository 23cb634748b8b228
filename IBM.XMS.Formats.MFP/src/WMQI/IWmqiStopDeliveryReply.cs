namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Answers a stop-delivery request.
  /// </summary>
  public interface IWmqiStopDeliveryReply : IWmqiControlMessage
  {
  }
}
