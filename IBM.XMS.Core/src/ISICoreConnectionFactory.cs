namespace IBM.XMS.Core
{
  /// <summary>
  /// Creates core connections to a messaging server.
  /// </summary>
  public interface ISICoreConnectionFactory
  {
    /// <summary>
    /// Connects with the given user and password as the properties describe.
    /// </summary>
    ISICoreConnection CreateConnection(string username, string password,
      SICoreConnectionProperties connectionProperties);
  }
}
