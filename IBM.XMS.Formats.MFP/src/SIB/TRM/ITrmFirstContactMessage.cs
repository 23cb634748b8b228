namespace IBM.XMS.Formats.MFP.SIB.TRM
{
  /// <summary>
  /// A first contact message, sent before the client is attached to a messaging engine. A received
  /// one tells its kind in MessageType and is then viewed as that kind with the matching
  /// MakeInbound method.
  /// </summary>
  public interface ITrmFirstContactMessage
  {
    TrmFirstContactMessageType MessageType { get; }

    ITrmClientBootstrapRequest MakeInboundTrmClientBootstrapRequest();

    ITrmClientBootstrapReply MakeInboundTrmClientBootstrapReply();

    ITrmClientAttachRequest MakeInboundTrmClientAttachRequest();

    ITrmClientAttachRequest2 MakeInboundTrmClientAttachRequest2();

    ITrmClientAttachReply MakeInboundTrmClientAttachReply();

    /// <summary>
    /// Encodes the message into one buffer. The connection is the ICommsConnection whose peer
    /// may need the schemas, or null.
    /// </summary>
    byte[] Encode(object connection);
  }
}
