namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// A multicast control request with an opaque payload.
  /// </summary>
  public interface IWmqiMulticastControlRequest : IWmqiControlMessage
  {
    byte[] Message { get; set; }
  }
}
