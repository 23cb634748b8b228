using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP.SIB.TRM
{
  /// <summary>
  /// Attaches the client to the messaging engine with the given UUID.
  /// </summary>
  public interface ITrmClientAttachRequest2 : ITrmFirstContactMessage
  {
    string RequiredBusName { get; set; }

    string CredentialType { get; set; }

    string UserId { get; set; }

    string Password { get; set; }

    SIBUuid8 MeUUID { get; set; }
  }
}
