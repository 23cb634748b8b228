/*
 * Declares sessions. A session is made from a connection with a transacted flag and an acknowledge
 * mode. It creates destinations, messages, producers, consumers, browsers and durable subscribers,
 * and controls its work with Commit, Rollback and Recover. The queue and topic variants add
 * receivers, senders, publishers and subscribers typed to IQueue and ITopic.
 */
using System;

namespace IBM.XMS
{
  public interface ISession : IPropertyContext, IDisposable
  {
    AcknowledgeMode AcknowledgeMode { get; }
    MessageListener MessageListener { get; set; }
    bool Transacted { get; }
    void Close();
    void Commit();
    void Recover();
    void Rollback();
    void Unsubscribe(string subscriptionName);
    /// <summary>
    /// Browsers, consumers and durable subscribers come both with and without a selector string.
    /// The noLocal flag appears only on the longest overloads.
    /// </summary>
    IQueueBrowser CreateBrowser(IDestination queue);
    IQueueBrowser CreateBrowser(IDestination queue, string selector);
    IMessageConsumer CreateConsumer(IDestination destination);
    IMessageConsumer CreateConsumer(IDestination destination, string selector);
    IMessageConsumer CreateConsumer(IDestination destination, string selector, bool noLocal);
    IMessageConsumer CreateDurableSubscriber(IDestination topic, string subscriptionName);
    IMessageConsumer CreateDurableSubscriber(IDestination topic, string subscriptionName, string selector, bool noLocal);
    IMessageProducer CreateProducer(IDestination destination);
    IBytesMessage CreateBytesMessage();
    IMapMessage CreateMapMessage();
    IMessage CreateMessage();
    IObjectMessage CreateObjectMessage();
    IStreamMessage CreateStreamMessage();
    ITextMessage CreateTextMessage();
    ITextMessage CreateTextMessage(string text);
    /// <summary>
    /// These factory methods return the general IDestination, even for queues and topics.
    /// </summary>
    IDestination CreateQueue(string name);
    IDestination CreateTopic(string name);
    IDestination CreateTemporaryQueue();
    IDestination CreateTemporaryTopic();
  }
  public interface IQueueSession : ISession
  {
    IQueueReceiver CreateReceiver(IQueue queue);
    IQueueReceiver CreateReceiver(IQueue queue, string selector);
    IQueueSender CreateSender(IQueue queue);
  }
  public interface ITopicSession : ISession
  {
    ITopicPublisher CreatePublisher(ITopic topic);
    ITopicSubscriber CreateSubscriber(ITopic topic);
    ITopicSubscriber CreateSubscriber(ITopic topic, string selector, bool noLocal);
  }
}
