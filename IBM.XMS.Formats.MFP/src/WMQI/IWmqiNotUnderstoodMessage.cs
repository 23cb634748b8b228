namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// The peer did not understand a message; it gives the protocol version it speaks.
  /// </summary>
  public interface IWmqiNotUnderstoodMessage : IWmqiAdminMessage
  {
    int Version { get; set; }
  }
}
