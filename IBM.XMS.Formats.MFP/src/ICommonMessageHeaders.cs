/*
 * Declares read-write header properties that message interfaces share: a mediated flag, a routing
 * destination, and the properties prefixed Guaranteed, which carry engine, destination and stream
 * ids, protocol type and version, and cross-bus link details.
 */
using IBM.XMS.Util;
using System;

namespace IBM.XMS.Formats.MFP
{
  public interface ICommonMessageHeaders
  {
    bool Mediated { get; set; }
    IJsDestinationAddress RoutingDestination { get; set; }
    SIBUuid8 GuaranteedSourceMessagingEngineUUID { get; set; }
    SIBUuid8 GuaranteedTargetMessagingEngineUUID { get; set; }
    SIBUuid12 GuaranteedTargetDestinationDefinitionUUID { get; set; }
    SIBUuid12 GuaranteedStreamUUID { get; set; }
    ProtocolType GuaranteedProtocolType { get; set; }
    byte GuaranteedProtocolVersion { get; set; }
    String GuaranteedCrossBusLinkName { get; set; }
    SIBUuid8 GuaranteedCrossBusSourceBusUUID { get; set; }
  }
}
