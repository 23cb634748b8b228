namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Asks which subscriptions match a topic and query.
  /// </summary>
  public interface IWmqiQuerySubscriptionsRequest : IWmqiControlMessage
  {
    string Topic { get; set; }

    string Query { get; set; }
  }
}
