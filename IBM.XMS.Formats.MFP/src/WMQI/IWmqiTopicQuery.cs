using System.Collections;

namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Asks for properties of a topic.
  /// </summary>
  public interface IWmqiTopicQuery : IWmqiControlMessage
  {
    string TopicKey { get; set; }

    IList PropertyKeys { get; set; }
  }
}
