namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Lists subscriptions, one table row per subscription.
  /// </summary>
  public interface IWmqiQuerySubscriptionsReply : IWmqiControlMessage
  {
    IWmqiTable ReplyTable { get; set; }
  }
}
