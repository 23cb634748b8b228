namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Changes the quality of protection for a subject.
  /// </summary>
  public interface IWmqiQopUpdateMessage : IWmqiAdminMessage
  {
    byte QopCode { get; set; }

    string Subject { get; set; }
  }
}
