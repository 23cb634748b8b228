namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Asks for the multicast settings of a topic.
  /// </summary>
  public interface IWmqiMulticastTopicsUpdateRequest : IWmqiControlMessage
  {
    string Topic { get; set; }
  }
}
