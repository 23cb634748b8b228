namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// A message of the broker protocol, with the envelope header fields beyond those of every bus
  /// message (the discriminator is the topic).
  /// </summary>
  public interface IWmqiMessage : IJsMessage
  {
    byte[] MessageDataTag { get; set; }

    bool QopQuery { get; set; }

    bool NonStop { get; set; }

    long PubendId { get; set; }

    bool Force { get; set; }

    bool CuriousOnly { get; set; }

    bool CuriousD { get; set; }

    bool Persistent { get; set; }

    /// <summary>
    /// True when the topic travels with the topic prefix, which Discriminator strips.
    /// </summary>
    bool PrefixedTopicFormat { get; set; }
  }
}
