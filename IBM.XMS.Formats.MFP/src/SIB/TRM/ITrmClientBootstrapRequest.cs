namespace IBM.XMS.Formats.MFP.SIB.TRM
{
  /// <summary>
  /// Asks a bootstrap server which messaging engine of the bus the client should attach to.
  /// </summary>
  public interface ITrmClientBootstrapRequest : ITrmFirstContactMessage
  {
    string BusName { get; set; }

    string CredentialType { get; set; }

    string UserId { get; set; }

    string Password { get; set; }

    string TargetGroupName { get; set; }

    string TargetGroupType { get; set; }

    string TargetSignificance { get; set; }

    string ConnectionProximity { get; set; }

    string TargetTransportChain { get; set; }

    string BootstrapTransportChain { get; set; }

    string ConnectionMode { get; set; }
  }
}
