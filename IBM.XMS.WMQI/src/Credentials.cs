using System;
using IBM.XMS.Util;

namespace IBM.XMS.WMQI
{
  /// <summary>
  /// Credentials holds the a userid and password combination. In WMQI4.2 there
  /// is no way of adding credential types - they are all UserOrPasswd. In later 
  /// releases we have the idea of a plug-able authenticator a la J2EE. However
  /// for WMQI42 we just have userids and passwords so we keep the interface
  /// sufficiently generic so that we can add that newer generation of credentials
  /// in the future. The contents of the object use short strings because the
  /// account flow is slightly limited to 100 characters
  /// </summary>
  internal sealed class Credentials
  {
    /// <summary>
    /// Create a credentials object with a userid and a password
    /// </summary>
    /// <param name="u">the userid</param>
    /// <param name="p">the password</param>
    public Credentials(String u, String p)
    {
      // The trace name says "CredentialType" even though this is the constructor.
      if (tc.EntryEnabled) Tr.Entry(tc, "CredentialType");
      userid = u;
      password = p;
      // This traces ToString, which masks the password, so the secret is never written to the
      // trace.
      if (tc.DebugEnabled) Tr.Debug(tc, ToString());
      if (tc.EntryEnabled) Tr.Exit(tc, "CredentialType");
    }

    /// <summary>
    /// Return the CredentialType
    /// </summary>
    public CredentialType CredentialType
    {
      get
      {
        return credentialType;
      }
    }

    /// <summary>
    /// Return the userid
    /// </summary>
    public String UserId
    {
      get
      {
        return userid;
      }
    }

    /// <summary>
    /// Return the password
    /// </summary>
    public String Password
    {
      get
      {
        return password;
      }
    }

    /// <summary>
    /// Return a string description of the Credentials object
    /// </summary>
    /// <returns></returns>
    public override String ToString()
    {
      // Only whether a password exists is shown: "<null>" for null and "****" for any other value,
      // whatever its length. This keeps the password out of logs.
      String passwdString = null;
      if (password == null)
      {
        // A null password
        passwdString = "<null>";
      }
      else
      {
        // We just indicate with *, for anything which is a password
        passwdString = "****";
      }

      return "credentialType=" + credentialType +
             ",userid=" + userid +
             ",password=" + passwdString;
    }

    private static TraceComponent tc = Tr.Register(typeof(Credentials),
     "XmsWmqi",
     "IBM.XMS.NLS.CWSWIMessages");

    // The type of the Credentials, at present only UserOrPasswd. We leave the
    // way open for adding more types if we need to.
    private CredentialType credentialType = CredentialType.UserIdPasswd;

    // A userid
    private String userid = "";

    // A password (not nec any correlation to the userid format, for flexibility)
    private String password = "";

  }
}
