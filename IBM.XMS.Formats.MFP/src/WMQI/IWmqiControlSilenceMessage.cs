namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Tells a subscriber that a publishing end sent nothing in a time range.
  /// </summary>
  public interface IWmqiControlSilenceMessage : IWmqiControlMessage
  {
    int Id { get; set; }

    long PubEnd { get; set; }

    long BeginTS { get; set; }

    long EndTS { get; set; }
  }
}
