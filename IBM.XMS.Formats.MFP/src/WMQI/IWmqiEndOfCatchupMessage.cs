using System.Collections;

namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Tells a subscriber that the replay of kept messages has reached the present for the listed
  /// publishing ends.
  /// </summary>
  public interface IWmqiEndOfCatchupMessage : IWmqiControlMessage
  {
    int Id { get; set; }

    IList PubEndsTable { get; set; }
  }
}
