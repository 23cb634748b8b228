namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// The broker refuses a connection: a reason code and the protocol version it speaks.
  /// </summary>
  public interface IWmqiConnFailMessage : IWmqiAdminMessage
  {
    int Code { get; set; }

    int Version { get; set; }
  }
}
