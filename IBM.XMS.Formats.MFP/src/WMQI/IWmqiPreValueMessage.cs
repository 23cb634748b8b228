namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Announces the prefixes and stamp range of messages to come.
  /// </summary>
  public interface IWmqiPreValueMessage : IWmqiAdminMessage
  {
    long LPrefix { get; set; }

    long FinalPrefix { get; set; }

    long StartStamp { get; set; }

    long EndStamp { get; set; }

    string SrcCellFrom { get; set; }

    string SrcCellTo { get; set; }
  }
}
