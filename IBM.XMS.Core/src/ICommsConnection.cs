namespace IBM.XMS.Core
{
  /// <summary>
  /// Capability interface that expresses the needs of the Thin client Handshake objects for
  /// the characteristics of a connection. 
  /// </summary>
  public interface ICommsConnection
  {
    /// <summary>
    /// Sends opaque handshake bytes and returns the reply; this interface does not interpret the
    /// bytes.
    /// </summary>
    byte[] TrmHandshakeExchange(byte[] data);

    byte[] MfpHandshakeExchange(byte[] data);

    /// <summary>
    /// Pushes up the Message Format (MFP) schema which was returned from the remote server.
    /// 
    /// This method is requied to push the MFP schema for linking purposes where the schema is required and the schema sent by the server is not already known about the client. 
    /// </summary>
    /// <param name="data">The schema</param>
    void SendMFPSchema(byte[] data);

    /// <summary>
    /// Requests Message Format (MFP) schemata from the remote server.
    /// </summary>
    /// <param name="data">The schemata request</param>
    byte[] RequestMFPSchemata(byte[] data);

    /// <summary>
    /// Uniquely identifies the link
    /// </summary>
    object UniqueLinkObject
    {
      get;
    }

    /// <summary>
    /// Allows the extrication of link specific information such as the client/server identity,
    /// the originating machine name/IP address, etc.
    /// </summary>
    string ConnectionInfo
    {
      get;
    }
    /// <summary>
    /// Nothing here defines the object's type; callers must know what the implementation returns.
    /// </summary>
    object MetaData { get; }
  }
}
