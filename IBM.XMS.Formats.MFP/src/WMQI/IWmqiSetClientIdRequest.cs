namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Sets the client id of the connection.
  /// </summary>
  public interface IWmqiSetClientIdRequest : IWmqiControlMessage
  {
    string Id { get; set; }
  }
}
