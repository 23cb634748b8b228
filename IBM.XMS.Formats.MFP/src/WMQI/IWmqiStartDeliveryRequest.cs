namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Asks the broker to start delivering messages to the client.
  /// </summary>
  public interface IWmqiStartDeliveryRequest : IWmqiControlMessage
  {
  }
}
