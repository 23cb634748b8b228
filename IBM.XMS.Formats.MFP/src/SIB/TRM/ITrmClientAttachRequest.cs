namespace IBM.XMS.Formats.MFP.SIB.TRM
{
  /// <summary>
  /// Attaches the client to the named messaging engine, after a bootstrap reply redirected it there.
  /// </summary>
  public interface ITrmClientAttachRequest : ITrmFirstContactMessage
  {
    string BusName { get; set; }

    string CredentialType { get; set; }

    string UserId { get; set; }

    string Password { get; set; }

    string MeName { get; set; }

    string SubnetName { get; set; }
  }
}
