namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Tells the peer how many messages it may send from a given start.
  /// </summary>
  public interface IWmqiFreeWindowAdvertisementMessage : IWmqiControlMessage
  {
    long Start { get; set; }

    long NumAvail { get; set; }
  }
}
