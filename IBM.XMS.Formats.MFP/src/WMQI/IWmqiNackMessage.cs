namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Asks the peer to send again the messages of a stamp range.
  /// </summary>
  public interface IWmqiNackMessage : IWmqiAdminMessage
  {
    long StartStamp { get; set; }

    long EndStamp { get; set; }

    bool NackForce { get; set; }

    bool IsCs { get; set; }

    bool NackCuriousD { get; set; }

    string SrcCellFrom { get; set; }

    string SrcCellTo { get; set; }

    string DstCellFrom { get; set; }

    string DstCellTo { get; set; }
  }
}
