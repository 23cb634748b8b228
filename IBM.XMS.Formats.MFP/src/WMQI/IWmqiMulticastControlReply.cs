namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Answers a multicast control request with an opaque payload.
  /// </summary>
  public interface IWmqiMulticastControlReply : IWmqiControlMessage
  {
    byte[] Message { get; set; }
  }
}
