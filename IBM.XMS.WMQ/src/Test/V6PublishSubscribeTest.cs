/*
 * Publishes and subscribes through provider version 6 against queue manager QMPS, whose broker
 * control and stream queues, JMS report and subscriber queues, queue Q.PS.TX and two model queues
 * are declared by fixture setup in a definitions file in a fresh temporary folder named by
 * XMS_QM_DATA. Each test opens its own connection through Connect, starts it before it receives,
 * and closes it in a finally block. The tests cover non-durable and durable subscribers with
 * unsubscribe, a selector with a message ID clause, a transacted send followed by a publish in the
 * same session, and durable subscriptions on their own dynamic queues.
 */
using System;
using System.IO;
using NUnit.Framework;
using IBM.XMS;

namespace IBM.XMS.WMQ.Test
{
  /// <summary>
  /// With provider version 6 the older provider publishes and subscribes through the queued broker
  /// of the queue-manager stand-in, over the broker and JMS system queues.
  /// </summary>
  [TestFixture]
  public class V6PublishSubscribeTest
  {
    private string dataDir_;

    [TestFixtureSetUp]
    public void DefineQueueManager()
    {
      dataDir_ = Path.Combine(Path.GetTempPath(), "xms-v6ps-test-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(Path.Combine(dataDir_, "QMPS"));
      // The JMS model queue is declared permanent-dynamic, unlike the default model queue.
      File.WriteAllText(Path.Combine(Path.Combine(dataDir_, "QMPS"), "definitions"),
                        "qmgr\nmodel SYSTEM.DEFAULT.MODEL.QUEUE\nlocal SYSTEM.BROKER.CONTROL.QUEUE\n" +
                        "local SYSTEM.BROKER.DEFAULT.STREAM\nlocal SYSTEM.JMS.REPORT.QUEUE\n" +
                        "local SYSTEM.JMS.ND.SUBSCRIBER.QUEUE\nlocal SYSTEM.JMS.D.SUBSCRIBER.QUEUE\nlocal Q.PS.TX\nmodel SYSTEM.JMS.MODEL.QUEUE deftype=permanent-dynamic\n");
      Environment.SetEnvironmentVariable("XMS_QM_DATA", dataDir_);
    }

    [TestFixtureTearDown]
    public void RemoveQueueManager()
    {
      // The variable is cleared before the folder is deleted, so nothing later in the process
      // looks up a folder that no longer exists.
      Environment.SetEnvironmentVariable("XMS_QM_DATA", null);
      Directory.Delete(dataDir_, true);
    }

    private static string Text(IMessageConsumer consumer)
    {
      // Receive waits up to 5 seconds. A timeout gives null instead of an exception, so tests can
      // assert that nothing arrived.
      ITextMessage m = (ITextMessage)consumer.Receive(5000);
      return m == null ? null : m.Text;
    }

    private static IConnection Connect()
    {
      IConnectionFactory cf = XMSFactoryFactory.GetInstance(XMSC.CT_WMQ).CreateConnectionFactory();
      cf.SetStringProperty(XMSC.XMSC_WMQ_PROVIDER_VERSION, "6");
      cf.SetStringProperty(XMSC.WMQ_QUEUE_MANAGER, "QMPS");
      return cf.CreateConnection();
    }

    [Test]
    public void PublishesToNonDurableAndDurableSubscribersAndUnsubscribes()
    {
      IConnection connection = Connect();
      try
      {
        // Durable subscriptions are named within the client ID, so it is set before any session or
        // subscriber is made.
        connection.ClientID = "v6client";
        ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
        IDestination topic = session.CreateTopic("news/v6");
        IMessageConsumer first = session.CreateConsumer(topic);
        IMessageConsumer second = session.CreateConsumer(topic);
        IMessageConsumer durable = session.CreateDurableSubscriber(topic, "keeper");
        IMessageProducer producer = session.CreateProducer(topic);
        connection.Start();

        producer.Send(session.CreateTextMessage("one"));
        Assert.AreEqual("one", Text(first));
        Assert.AreEqual("one", Text(second));
        Assert.AreEqual("one", Text(durable));

        // After the close the durable subscription still exists, so "two" waits for it while only
        // the two non-durable consumers receive it.
        durable.Close();
        producer.Send(session.CreateTextMessage("two"));
        Assert.AreEqual("two", Text(first));
        Assert.AreEqual("two", Text(second));
        // The first consumer has had both publications, so nothing more is waiting for it.
        Assert.IsNull(first.ReceiveNoWait());
        // Reopening under the same name on the same topic resumes the subscription, which holds
        // "two".
        durable = session.CreateDurableSubscriber(topic, "keeper");
        Assert.AreEqual("two", Text(durable));
        Assert.IsNull(durable.ReceiveNoWait());

        // After the unsubscribe, a subscription of that name starts empty, and a second unsubscribe finds none.
        durable.Close();
        producer.Send(session.CreateTextMessage("three"));
        // "three" was published while the subscriber was closed. Unsubscribing deletes it with the
        // subscription, so the next subscriber named "keeper" finds nothing.
        session.Unsubscribe("keeper");
        Assert.AreEqual("three", Text(second));
        durable = session.CreateDurableSubscriber(topic, "keeper");
        Assert.IsNull(durable.ReceiveNoWait());
        durable.Close();
        session.Unsubscribe("keeper");
        // The previous Unsubscribe removed the subscription, so this one has nothing to remove and
        // throws InvalidDestinationException.
        Assert.Throws<InvalidDestinationException>(() => session.Unsubscribe("keeper"));
        first.Close();
      }
      finally
      {
        connection.Close();
      }
    }

    /// <summary>An id clause the general parser takes puts no id match on the gets, so each publication arrives; with the
    /// default client-side selection the consumer itself drops one the selector refuses.</summary>
    [Test]
    public void SelectsWithAMessageIdClauseLeftToTheGeneralParser()
    {
      IConnection connection = Connect();
      try
      {
        ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
        IDestination topic = session.CreateTopic("news/selected");
        // No publication here has message ID 'ID:00', so only colour decides a match.
        IMessageConsumer consumer = session.CreateConsumer(topic, "JMSMessageID = 'ID:00' OR colour = 'red'");
        connection.Start();
        IMessageProducer producer = session.CreateProducer(topic);
        ITextMessage blue = session.CreateTextMessage("blue");
        blue.SetStringProperty("colour", "blue");
        // The refused "blue" is sent first, so if the consumer did not drop it, the first Text
        // call would return "blue" and the assertion would fail.
        producer.Send(blue);
        foreach (string text in new string[] { "red one", "red two" })
        {
          ITextMessage red = session.CreateTextMessage(text);
          red.SetStringProperty("colour", "red");
          producer.Send(red);
          Assert.AreEqual(text, Text(consumer));
        }
      }
      finally
      {
        connection.Close();
      }
    }

    [Test]
    public void KeepsATransactedSendWhenTheSessionFirstPublishes()
    {
      IConnection connection = Connect();
      try
      {
        ISession session = connection.CreateSession(true, AcknowledgeMode.SessionTransacted);
        IDestination queue = session.CreateQueue("Q.PS.TX");
        // The queue send comes before the session's first publication, and Commit must still make
        // it visible.
        session.CreateProducer(queue).Send(session.CreateTextMessage("kept"));
        session.CreateProducer(session.CreateTopic("news/tx")).Send(session.CreateTextMessage("published"));
        session.Commit();
        // Start follows the commit, so the consumer sees only committed messages.
        connection.Start();
        Assert.AreEqual("kept", Text(session.CreateConsumer(queue)));
        session.Commit();
      }
      finally
      {
        connection.Close();
      }
    }

    [Test]
    public void KeepsADurableSubscriptionOnItsOwnDynamicQueue()
    {
      IConnection connection = Connect();
      try
      {
        connection.ClientID = "v6dynamic";
        ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
        IDestination topic = session.CreateTopic("news/dynamic");
        // Both topics are given the same subscriber-queue value, and the test checks that each
        // durable subscription still gets only its own topic's publications.
        topic.SetStringProperty("brokerDurSubQueue", "SYSTEM.JMS.D.*");
        IDestination other = session.CreateTopic("news/other");
        other.SetStringProperty("brokerDurSubQueue", "SYSTEM.JMS.D.*");
        IMessageConsumer durable = session.CreateDurableSubscriber(topic, "own");
        IMessageConsumer otherDurable = session.CreateDurableSubscriber(other, "other");
        IMessageProducer producer = session.CreateProducer(topic);
        connection.Start();
        producer.Send(session.CreateTextMessage("one"));
        // Nothing published on news/dynamic may reach the news/other subscription within 500
        // milliseconds.
        Assert.IsNull(otherDurable.Receive(500));
        Assert.AreEqual("one", Text(durable));
        durable.Close();
        // "two" is published while the subscriber is closed and must still be there when the
        // subscriber reopens under the same name.
        producer.Send(session.CreateTextMessage("two"));
        durable = session.CreateDurableSubscriber(topic, "own");
        Assert.AreEqual("two", Text(durable));
        durable.Close();
        otherDurable.Close();
        // Both subscriptions are removed explicitly, since closing a durable subscriber does not
        // end its subscription.
        session.Unsubscribe("own");
        session.Unsubscribe("other");
      }
      finally
      {
        connection.Close();
      }
    }
  }
}
