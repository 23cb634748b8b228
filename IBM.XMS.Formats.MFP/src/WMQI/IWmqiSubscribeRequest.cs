namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Subscribes to a topic, with a selector, and for a durable subscription its mode and name.
  /// </summary>
  public interface IWmqiSubscribeRequest : IWmqiControlMessage
  {
    string Subject { get; set; }

    string Query { get; set; }

    int SubscriptionMode { get; set; }

    string DurableSubName { get; set; }

    bool MulticastEnabled { get; set; }

    bool ReliableMulticast { get; set; }
  }
}
