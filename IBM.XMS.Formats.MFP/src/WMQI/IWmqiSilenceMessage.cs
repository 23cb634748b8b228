namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Tells the peer that a sender sent nothing in a stamp range.
  /// </summary>
  public interface IWmqiSilenceMessage : IWmqiAdminMessage
  {
    long StartStamp { get; set; }

    long EndStamp { get; set; }

    long LPrefix { get; set; }

    long FinalPrefix { get; set; }

    bool SilenceForce { get; set; }

    string SrcCellFrom { get; set; }

    string SrcCellTo { get; set; }
  }
}
