namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// An error reported by the peer: the id of the message concerned and a code.
  /// </summary>
  public interface IWmqiErrorMessage : IWmqiAdminMessage
  {
    long Id { get; set; }

    int Code { get; set; }
  }
}
