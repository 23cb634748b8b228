namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Acknowledges the messages up to a prefix.
  /// </summary>
  public interface IWmqiAckMessage : IWmqiAdminMessage
  {
    long AckPrefix { get; set; }

    string SrcCellFrom { get; set; }

    string SrcCellTo { get; set; }

    string DstCellFrom { get; set; }

    string DstCellTo { get; set; }
  }
}
