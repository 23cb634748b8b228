using System;

namespace IBM.XMS.Comms.SSL
{
  /// <summary>
  /// Protocols a secure socket may negotiate. NONE makes the socket a plain one; SSL3 and TLS1
  /// become SP_PROT_SSL3_CLIENT and SP_PROT_TLS1_CLIENT in the Schannel credentials.
  /// </summary>
  [Flags]
  public enum SecureProtocolType
  {
    NONE  = 0,
    SSL3  = 1,
    TLS1  = 2,
    TLS_1 = TLS1
  }
}
