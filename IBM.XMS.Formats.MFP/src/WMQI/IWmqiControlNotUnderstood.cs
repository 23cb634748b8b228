namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// The peer did not understand a control message.
  /// </summary>
  public interface IWmqiControlNotUnderstood : IWmqiControlMessage
  {
  }
}
