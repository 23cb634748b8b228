using System;
using System.Collections;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP
{
  /// <summary>
  /// A message of either format (SIB or broker): the bus message with the header fields every
  /// message has, the copies taken when it is sent or received, and its encoding.
  /// </summary>
  public interface IJsMessage : ISIBusMessage
  {
    #region Copies and encoding

    /// <summary>
    /// A copy of the message to hand to the sender's transport.
    /// </summary>
    IJsMessage Sent { get; }

    /// <summary>
    /// A copy of the message to hand to a receiver.
    /// </summary>
    IJsMessage Received { get; }

    /// <summary>
    /// The message as a JMS message, with the JMS fields derived from the others where they are
    /// not set.
    /// </summary>
    IJsJmsMessage MakeInboundJmsMessage();

    /// <summary>
    /// Encodes the message into a list of byte arrays. The connection is the ICommsConnection whose
    /// peer may need the schemas, or null.
    /// </summary>
    IList Encode(Object connection);

    int EncodedLength { get; }

    byte[] Flatten();

    int ApproximateLength { get; set; }

    #endregion

    #region Header fields

    long Timestamp { get; set; }

    long MessageWaitTime { get; set; }

    long CurrentMEArrivalTimestamp { get; set; }

    int RedeliveredCount { get; set; }

    SIBUuid8 SystemMessageSourceUuid { get; set; }

    long SystemMessageValue { get; set; }

    string Bus { get; set; }

    string SecurityUserId { get; set; }

    bool SecurityUserIdSentBySystem { get; set; }

    ProducerType ProducerType { get; set; }

    MessageType JsMessageType { get; set; }

    string RMCorrelator { get; set; }

    string ARMCorrelator { get; set; }

    bool ForwardRoutingPathEmpty { get; }

    bool ReverseRoutingPathEmpty { get; }

    bool RemainingTimeToLiveChanged { get; }

    void ClearRemainingTimeToLiveChanged();

    string ExceptionMessage { get; }

    #endregion

    #region Guaranteed delivery

    bool GuaranteedDelivery { get; }

    bool GuaranteedValue { get; }

    bool GuaranteedRemoteBrowse { get; }

    bool GuaranteedRemoteGet { get; }

    long GuaranteedValueStartTick { get; set; }

    long GuaranteedValueEndTick { get; set; }

    long GuaranteedValueValueTick { get; set; }

    long GuaranteedValueCompletedPrefix { get; set; }

    bool GuaranteedValueRequestedOnly { get; set; }

    long GuaranteedRemoteBrowseId { get; set; }

    long GuaranteedRemoteBrowseSequenceNumber { get; set; }

    long GuaranteedRemoteGetWaitTime { get; set; }

    long GuaranteedRemoteGetPrevTick { get; set; }

    long GuaranteedRemoteGetStartTick { get; set; }

    long GuaranteedRemoteGetValueTick { get; set; }

    void ClearGuaranteedRemoteBrowse();

    void ClearGuaranteedRemoteGet();

    #endregion

    #region API fields (none on a message without an API part)

    string ApiUserId { get; set; }

    byte[] ApiMessageIdAsBytes { get; set; }

    byte[] CorrelationIdAsBytes { get; set; }

    SIBUuid12 ConnectionUuid { get; set; }

    void ClearMessageProperties();

    void ClearMessagePayload();

    #endregion
  }
}
