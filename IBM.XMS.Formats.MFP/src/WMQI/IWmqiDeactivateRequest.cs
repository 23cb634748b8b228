namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Deactivates the durable subscription with the given id.
  /// </summary>
  public interface IWmqiDeactivateRequest : IWmqiControlMessage
  {
    string Id { get; set; }
  }
}
