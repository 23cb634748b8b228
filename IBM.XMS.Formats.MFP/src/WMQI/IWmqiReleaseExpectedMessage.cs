namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Tells the peer that a release is expected up to a stamp.
  /// </summary>
  public interface IWmqiReleaseExpectedMessage : IWmqiAdminMessage
  {
    long Stamp { get; set; }

    string SrcCellFrom { get; set; }

    string SrcCellTo { get; set; }
  }
}
