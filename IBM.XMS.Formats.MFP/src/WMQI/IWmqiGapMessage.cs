namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Tells a subscriber that messages of a publishing end in a time range are lost.
  /// </summary>
  public interface IWmqiGapMessage : IWmqiControlMessage
  {
    int Id { get; set; }

    long PubEnd { get; set; }

    long BeginTS { get; set; }

    long EndTS { get; set; }
  }
}
