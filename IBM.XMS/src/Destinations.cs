/*
 * Declares destinations. Each has a name and a type id and can be disposed. Queues and topics add
 * their own name, the temporary ones add Delete, and XmsQueue and XmsTopic add nothing to
 * IDestination.
 */
using System;

namespace IBM.XMS
{
  public interface IDestination : IPropertyContext, IDisposable
  {
    string Name { get; }
    DestinationType TypeId { get; }
  }
  public interface IQueue : IDestination
  {
    string QueueName { get; }
    string ToString();
  }
  public interface ITopic : IDestination
  {
    string TopicName { get; }
    string ToString();
  }
  public interface ITemporaryQueue : IQueue { void Delete(); }
  public interface ITemporaryTopic : ITopic { void Delete(); }
  public interface XmsQueue : IDestination {}
  public interface XmsTopic : IDestination {}
}
