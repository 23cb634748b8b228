namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Answers a reactivate request with the subscription id and the times replay starts from.
  /// </summary>
  public interface IWmqiReactivateReply : IWmqiControlMessage
  {
    string ReconnId { get; set; }

    int Id { get; set; }

    IWmqiTable TminsTable { get; set; }
  }
}
