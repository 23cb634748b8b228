namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Sets the publisher id of the connection.
  /// </summary>
  public interface IWmqiSetPublisherIdRequest : IWmqiControlMessage
  {
    string Id { get; set; }
  }
}
