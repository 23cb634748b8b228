namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Answers a start-delivery request.
  /// </summary>
  public interface IWmqiStartDeliveryReply : IWmqiControlMessage
  {
  }
}
