/*
 * Holds connection settings given to SSL, which passes them on to Crypt. ServerName is the target
 * name in the first InitializeSecurityContextW call and in server certificate validation. Setters
 * store values without checks.
 */
namespace IBM.XMS.Comms.SSL
{
  public class SSLProperties
  {
    private string serverName;
    private SecureProtocolType secureProtocol;
    private string clientCertFriendlyName;
    private string cipherSpec;

    public string ServerName
    {
      get { return serverName; }
      set { serverName = value; }
    }

    public SecureProtocolType SecureProtocol
    {
      get { return secureProtocol; }
      set { secureProtocol = value;}
    }

    public string ClientCertFriendlyName
    {
      get { return clientCertFriendlyName;  }
      set { clientCertFriendlyName = value; }
    }

    public string CipherSpec
    {
      get { return cipherSpec; }
      set { cipherSpec = value; }
    }
  }
}
