namespace IBM.XMS.Formats.MFP.SIB.TRM
{
  /// <summary>
  /// The kind of a first contact message; it travels as the int in field 0 of the message.
  /// </summary>
  public enum TrmFirstContactMessageType
  {
    ClientBootstrapRequest = 1,
    ClientBootstrapReply = 2,
    ClientAttachRequest = 3,
    ClientAttachRequest2 = 4,
    ClientAttachReply = 5,

    // The spelling the bootstrap handler uses.
    BootstrapReply = ClientBootstrapReply
  }
}
