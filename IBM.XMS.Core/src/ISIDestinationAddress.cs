namespace IBM.XMS.Core
{
  /// <summary>
  /// The address of a destination on the bus, created through SIDestinationAddressFactory.
  /// </summary>
  public interface ISIDestinationAddress
  {
    /// <summary>
    /// The name of the destination.
    /// </summary>
    string DestinationName { get; }

    /// <summary>
    /// The name of the bus the destination is on.
    /// </summary>
    string BusName { get; }

    /// <summary>
    /// Whether the destination is a temporary one.
    /// </summary>
    bool IsTemporary { get; }

    /// <summary>
    /// Whether messages to a consumer on this address may come by multicast.
    /// </summary>
    bool MulticastEnabled { get; set; }

    /// <summary>
    /// Whether that multicast is reliable.
    /// </summary>
    bool ReliableMulticast { get; set; }
  }
}
