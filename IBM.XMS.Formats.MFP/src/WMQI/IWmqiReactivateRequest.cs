namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Reactivates a durable subscription from the given start times.
  /// </summary>
  public interface IWmqiReactivateRequest : IWmqiControlMessage
  {
    string ReconnId { get; set; }

    string Topic { get; set; }

    string Query { get; set; }

    IWmqiTable StartTimeTable { get; set; }
  }
}
