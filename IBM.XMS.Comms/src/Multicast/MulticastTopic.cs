using IBM.XMS.Util;

namespace IBM.XMS.Comms.Multicast
{
  /// <summary>
  /// Represents a topic we are requesting multicast support for.
  /// </summary>
  public class MulticastTopic
  {
    /// <summary>
    /// Topic string.
    /// </summary>
    private string topic;
    /// <summary>
    /// Getter and setter for Topic.
    /// </summary>
    public string Topic
    {
      get { return topic; }
      set { topic = value; }
    }

    private string partitionLabel;
    /// <summary>
    /// The partition label names the partition whose stream the handler accepts.
    /// </summary>
    public string PartitionLabel
    {
      get { return partitionLabel; }
      set { partitionLabel = value; }
    }

    private string groupAddress;
    public string GroupAddress
    {
      get { return groupAddress; }
      set { groupAddress = value; }
    }

    private bool enabled;
    public bool Enabled
    {
      get { return enabled; }
      set { enabled = value; }
    }

    private bool reliable;
    public bool Reliable
    {
      get { return reliable; }
      set { reliable = value; }
    }
  }
}
