/*
 * Declares the contracts for consumers, producers and browsers. A consumer takes messages through
 * a listener delegate or through one of three Receive forms: no argument, a timeout, or
 * ReceiveNoWait. A producer sends either with only a message, using its own delivery mode,
 * priority and time to live, or with those three values given in the call. It sends to its own
 * destination or to one named in the call. Queue senders and topic publishers add overloads typed
 * to IQueue and ITopic.
 */
using System;
using System.Collections;

namespace IBM.XMS
{
  public interface IMessageConsumer : IPropertyContext
  {
    MessageListener MessageListener { get; set; }
    string MessageSelector { get; }
    void Close();
    IMessage Receive();
    IMessage Receive(long timeout);
    IMessage ReceiveNoWait();
  }
  /// <summary>
  /// ITopicSubscriber adds NoLocal beside its topic, and both are read-only.
  /// </summary>
  public interface IQueueReceiver : IMessageConsumer { IQueue Queue { get; } }
  public interface ITopicSubscriber : IMessageConsumer { ITopic Topic { get; } bool NoLocal { get; } }
  public interface IMessageProducer : IPropertyContext
  {
    DeliveryMode DeliveryMode { get; set; }
    IDestination Destination { get; }
    bool DisableMessageID { get; set; }
    bool DisableMessageTimestamp { get; set; }
    int Priority { get; set; }
    long TimeToLive { get; set; }
    void Close();
    void Send(IMessage message);
    void Send(IMessage message, DeliveryMode deliveryMode, int priority, long timeToLive);
    void Send(IDestination destination, IMessage message);
    void Send(IDestination destination, IMessage message, DeliveryMode deliveryMode, int priority, long timeToLive);
  }
  public interface IQueueSender : IMessageProducer
  {
    IQueue Queue { get; }
    void Send(IQueue queue, IMessage message);
    void Send(IQueue queue, IMessage message, DeliveryMode deliveryMode, int priority, long timeToLive);
  }
  public interface ITopicPublisher : IMessageProducer
  {
    ITopic Topic { get; }
    void Publish(IMessage message);
    void Publish(IMessage message, DeliveryMode deliveryMode, int priority, long timeToLive);
    void Publish(ITopic topic, IMessage message);
    void Publish(ITopic topic, IMessage message, DeliveryMode deliveryMode, int priority, long timeToLive);
  }
  /// <summary>
  /// Because it inherits IEnumerable, a browser can be walked with foreach. Its Queue is typed as
  /// the general IDestination, unlike IQueueReceiver.Queue.
  /// </summary>
  public interface IQueueBrowser : IPropertyContext, IEnumerable
  {
    string MessageSelector { get; }
    IDestination Queue { get; }
    void Close();
  }
}
