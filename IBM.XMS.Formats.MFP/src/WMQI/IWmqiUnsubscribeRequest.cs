namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Ends the subscription with the given id, and for a durable subscription its mode and name.
  /// </summary>
  public interface IWmqiUnsubscribeRequest : IWmqiControlMessage
  {
    int Id { get; set; }

    int SubscriptionMode { get; set; }

    string DurableSubName { get; set; }
  }
}
