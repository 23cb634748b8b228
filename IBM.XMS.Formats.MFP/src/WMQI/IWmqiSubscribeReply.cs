namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Answers a subscribe request with the subscription id and, for a durable or multicast
  /// subscription, their details.
  /// </summary>
  public interface IWmqiSubscribeReply : IWmqiControlMessage
  {
    int Id { get; set; }

    string ReconnId { get; set; }

    bool MulticastEnabled { get; set; }

    IWmqiTable TminsTable { get; set; }

    IWmqiTable StartTimeTable { get; set; }

    IWmqiTable TopicsTable { get; set; }
  }
}
