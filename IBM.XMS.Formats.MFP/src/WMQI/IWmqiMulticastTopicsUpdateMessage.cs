namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Updates the multicast settings of topics, one table row per topic.
  /// </summary>
  public interface IWmqiMulticastTopicsUpdateMessage : IWmqiControlMessage
  {
    IWmqiTable TopicsTable { get; set; }
  }
}
