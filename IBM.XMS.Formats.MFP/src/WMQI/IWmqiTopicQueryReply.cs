using System.Collections;

namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Answers a topic query with the property values.
  /// </summary>
  public interface IWmqiTopicQueryReply : IWmqiControlMessage
  {
    string TopicKey { get; set; }

    IDictionary PropertyValues { get; set; }
  }
}
