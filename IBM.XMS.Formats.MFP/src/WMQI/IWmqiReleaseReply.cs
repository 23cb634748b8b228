namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Confirms a release up to a prefix.
  /// </summary>
  public interface IWmqiReleaseReply : IWmqiAdminMessage
  {
    long ReleasePrefix { get; set; }

    string SrcCellFrom { get; set; }

    string SrcCellTo { get; set; }

    string DstCellFrom { get; set; }

    string DstCellTo { get; set; }
  }
}
