namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Tells the peer that an acknowledgement is expected up to a stamp.
  /// </summary>
  public interface IWmqiAckExpectedMessage : IWmqiAdminMessage
  {
    long Stamp { get; set; }

    string SrcCellFrom { get; set; }

    string SrcCellTo { get; set; }
  }
}
