namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// The broker accepts a connection and gives its server, connection and client numbers, and the
  /// client and publisher ids when present.
  /// </summary>
  public interface IWmqiConnGrantMessage : IWmqiAdminMessage
  {
    int Server { get; set; }

    int Connection { get; set; }

    int Client { get; set; }

    string ClientId { get; set; }

    string PublisherId { get; set; }
  }
}
