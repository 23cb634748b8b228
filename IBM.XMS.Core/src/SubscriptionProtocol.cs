namespace IBM.XMS.Core
{
  /// <summary>
  /// How a connection receives publications. TCP, Multicast and ReliableMulticast are the XMS
  /// "multicast" values 0, 1 and 2, and their names are matched as text (ToString), so each
  /// value has one name. The Comms connection reads Multicast, Unicast and Both; any other value
  /// keeps its default, unicast only.
  /// </summary>
  public enum SubscriptionProtocol
  {
    TCP = 0,
    Multicast = 1,
    ReliableMulticast = 2,
    Unicast = 3,
    Both = 4,
  }
}
