namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Asks the broker to stop delivering messages to the client.
  /// </summary>
  public interface IWmqiStopDeliveryRequest : IWmqiControlMessage
  {
  }
}
