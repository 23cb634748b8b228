/*
 * Declares the connection contract. A factory gives a connection, with or without a user id and
 * password, and the queue and topic variants narrow what the factory and the connection return. A
 * connection makes sessions, holds the client id and the exception listener, and is started,
 * stopped and closed. Its metadata reports the provider version.
 */
using System.Collections;

namespace IBM.XMS
{
  public interface IConnectionFactory : IPropertyContext
  {
    IConnection CreateConnection();
    IConnection CreateConnection(string userId, string password);
  }
  public interface IQueueConnectionFactory : IConnectionFactory
  {
    IQueueConnection CreateQueueConnection();
    IQueueConnection CreateQueueConnection(string userId, string password);
  }
  public interface ITopicConnectionFactory : IConnectionFactory
  {
    ITopicConnection CreateTopicConnection();
    ITopicConnection CreateTopicConnection(string userId, string password);
  }
  public interface IConnection : IPropertyContext
  {
    string ClientID { get; set; }
    ExceptionListener ExceptionListener { get; set; }
    IConnectionMetaData MetaData { get; }
    void Close();
    ISession CreateSession(bool transacted, AcknowledgeMode acknowledgeMode);
    void Start();
    void Stop();
  }
  public interface IQueueConnection : IConnection
  {
    IQueueSession CreateQueueSession(bool transacted, AcknowledgeMode acknowledgeMode);
  }
  public interface ITopicConnection : IConnection
  {
    ITopicSession CreateTopicSession(bool transacted, AcknowledgeMode acknowledgeMode);
  }
  public interface IConnectionMetaData : IPropertyContext
  {
    string ProviderVersion { get; }
    int ProviderMajorVersion { get; }
    int ProviderMinorVersion { get; }
    /// <summary>
    /// This is a non-generic enumerator, so callers cast each name they read from it.
    /// </summary>
    IEnumerator JMSXPropertyNames { get; }
  }
}
