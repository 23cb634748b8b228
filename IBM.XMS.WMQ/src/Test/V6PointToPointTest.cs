/*
 * Connects through a connection factory set to provider version 6 and queue manager QMV6, whose
 * queues are declared in a definitions file that fixture setup writes into a fresh temporary
 * folder named by XMS_QM_DATA. Each test opens its own connection through Connect and closes it in
 * a finally block. The tests cover synchronous and listener delivery of text and bytes messages, a
 * stream body, moving a rolled-back message to its backout queue, and keeping a message when the
 * listener fails and the message cannot be put back. The put-back test rewrites the definitions
 * file while it runs and restores it afterwards.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using NUnit.Framework;
using IBM.XMS;

namespace IBM.XMS.WMQ.Test
{
  /// <summary>
  /// A connection factory with provider version 6 connects through the older provider and
  /// sends and receives text and bytes messages on a queue of the queue-manager stand-in, whose
  /// state lives under the folder named by XMS_QM_DATA.
  /// </summary>
  [TestFixture]
  public class V6PointToPointTest
  {
    /// <summary>
    /// The fixture's temporary folder, which the put-back test also uses to reach the definitions
    /// file.
    /// </summary>
    private string dataDir_;

    [TestFixtureSetUp]
    public void DefineQueueManager()
    {
      dataDir_ = Path.Combine(Path.GetTempPath(), "xms-v6-test-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(Path.Combine(dataDir_, "QMV6"));
      // Q.POISON has a backout threshold of 1 and names Q.POISON.BACKOUT, so a single rollback is
      // enough for its next get to move the message. Q.PUTBACK appears as a plain line so that the
      // put-back test can find and rewrite exactly this text.
      File.WriteAllText(Path.Combine(Path.Combine(dataDir_, "QMV6"), "definitions"),
                        "qmgr\nlocal Q.V6\nlocal Q.V6.STREAM\nmodel SYSTEM.DEFAULT.MODEL.QUEUE\n" +
                        "local Q.POISON backout-threshold=1 backout-queue=Q.POISON.BACKOUT\nlocal Q.POISON.BACKOUT\nlocal Q.PUTBACK\n");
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

    private static IConnection Connect()
    {
      IConnectionFactory cf = XMSFactoryFactory.GetInstance(XMSC.CT_WMQ).CreateConnectionFactory();
      // The value "6" chooses the older provider, and QMV6 must match the folder name made in
      // setup.
      cf.SetStringProperty(XMSC.XMSC_WMQ_PROVIDER_VERSION, "6");
      cf.SetStringProperty(XMSC.WMQ_QUEUE_MANAGER, "QMV6");
      return cf.CreateConnection();
    }

    [Test]
    public void SendsAndReceivesTextAndBytesSynchronouslyAndWithAListener()
    {
      IConnection connection = Connect();
      try
      {
        ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
        IDestination queue = session.CreateQueue("Q.V6");
        IMessageProducer producer = session.CreateProducer(queue);
        IMessageConsumer consumer = session.CreateConsumer(queue);
        // Consumers get nothing until the connection is started, so Start comes after the producer
        // and consumer are made.
        connection.Start();

        producer.Send(session.CreateTextMessage("text one"));
        IBytesMessage bytes = session.CreateBytesMessage();
        bytes.WriteBytes(new byte[] { 1, 2, 3 });
        producer.Send(bytes);

        // Receive waits up to 5 seconds and returns null on timeout, and the .Text read then
        // throws, which fails the test.
        Assert.AreEqual("text one", ((ITextMessage)consumer.Receive(5000)).Text);
        IBytesMessage gotBytes = (IBytesMessage)consumer.Receive(5000);
        // BodyLength is a long, so it is cast to size the buffer, which here holds 3 bytes.
        byte[] body = new byte[(int)gotBytes.BodyLength];
        gotBytes.ReadBytes(body);
        Assert.AreEqual(new byte[] { 1, 2, 3 }, body);
        // The queue is empty at this point, so the listener below can only get the two messages
        // sent after it is set.
        Assert.IsNull(consumer.ReceiveNoWait());
        consumer.Close();

        // The listener has a session of its own, because a session that delivers through a
        // listener cannot also be used for synchronous receives.
        ISession listenerSession = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
        IMessageConsumer listened = listenerSession.CreateConsumer(listenerSession.CreateQueue("Q.V6"));
        StringBuilder heard = new StringBuilder();
        AutoResetEvent twoHeard = new AutoResetEvent(false);
        listened.MessageListener = delegate(IMessage m)
        {
          lock (heard)
          {
            if (m is ITextMessage) heard.Append(((ITextMessage)m).Text);
            else heard.Append(((IBytesMessage)m).BodyLength);
            // "text two" has 8 characters and the bytes message adds its body length "5", so 9
            // characters means both have arrived. If they came in the other order the length would
            // match but the equality check would fail.
            if (heard.Length == "text two".Length + 1) twoHeard.Set();
          }
        };
        producer.Send(session.CreateTextMessage("text two"));
        IBytesMessage moreBytes = session.CreateBytesMessage();
        moreBytes.WriteBytes(new byte[] { 9, 8, 7, 6, 5 });
        producer.Send(moreBytes);

        // The failure message includes what the listener heard, to help diagnose a timeout.
        Assert.IsTrue(twoHeard.WaitOne(20000), "listener heard: " + heard);
        Assert.AreEqual("text two5", heard.ToString());
      }
      finally
      {
        connection.Close();
      }
    }

    [Test]
    public void SendsAndReceivesAStreamBody()
    {
      IConnection connection = Connect();
      try
      {
        ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
        IDestination queue = session.CreateQueue("Q.V6.STREAM");
        IMessageProducer producer = session.CreateProducer(queue);
        IMessageConsumer consumer = session.CreateConsumer(queue);
        connection.Start();

        IStreamMessage stream = session.CreateStreamMessage();
        // This character is outside the Basic Multilingual Plane, so a .NET string holds it as a
        // surrogate pair, and both halves must survive.
        stream.WriteString("smile \U0001F600");
        stream.WriteDouble(Math.PI);
        producer.Send(stream);

        // A stream body is read back in the order it was written: the string first, then the
        // double.
        IStreamMessage gotStream = (IStreamMessage)consumer.Receive(5000);
        Assert.AreEqual("smile \U0001F600", gotStream.ReadString());
        // The double is compared exactly, so it has to come back bit for bit.
        Assert.AreEqual(Math.PI, gotStream.ReadDouble());
      }
      finally
      {
        connection.Close();
      }
    }

    [Test]
    public void MovesAMessageBackedOutTooOftenToTheBackoutQueue()
    {
      IConnection connection = Connect();
      try
      {
        connection.Start();
        // In a transacted session, sends and gets take effect only at Commit or are undone at
        // Rollback.
        ISession session = connection.CreateSession(true, AcknowledgeMode.SessionTransacted);
        IDestination queue = session.CreateQueue("Q.POISON");
        session.CreateProducer(queue).Send(session.CreateTextMessage("poison"));
        // The commit puts the message on the queue before the consumer exists.
        session.Commit();
        IMessageConsumer consumer = session.CreateConsumer(queue);
        Assert.AreEqual("poison", ((ITextMessage)consumer.Receive(5000)).Text);
        // The rollback returns the message with a backout count of 1, which reaches the queue's
        // threshold.
        session.Rollback();
        // The next get does not deliver it but moves it to the backout queue, so nothing arrives
        // within 500 milliseconds.
        Assert.IsNull(consumer.Receive(500));
        session.Commit();
        IMessageConsumer backout = session.CreateConsumer(session.CreateQueue("Q.POISON.BACKOUT"));
        Assert.AreEqual("poison", ((ITextMessage)backout.Receive(5000)).Text);
        session.Commit();
      }
      finally
      {
        connection.Close();
      }
    }

    /// <summary>When the listener keeps failing and the copy cannot be put back, the failure reaches the exception
    /// listener and the get is not committed, so the message stays on the queue.</summary>
    [Test]
    public void KeepsAMessageTheListenerFailsOnWhenItCannotBePutBack()
    {
      string definitions = Path.Combine(Path.Combine(dataDir_, "QMV6"), "definitions");
      // The original definitions are kept so that the finally block can restore them.
      string enabled = File.ReadAllText(definitions);
      IConnection connection = Connect();
      try
      {
        ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
        IDestination queue = session.CreateQueue("Q.PUTBACK");
        IMessageProducer producer = session.CreateProducer(queue);
        producer.DeliveryMode = DeliveryMode.Persistent;
        producer.Send(session.CreateTextMessage("kept"));
        // The queue is made put-inhibited only after the message has been sent, so the send
        // succeeds and only putting the copy back fails.
        File.WriteAllText(definitions, enabled.Replace("local Q.PUTBACK\n", "local Q.PUTBACK put=inhibited\n"));
        AutoResetEvent failed = new AutoResetEvent(false);
        connection.ExceptionListener = delegate(Exception e) { failed.Set(); };
        session.CreateConsumer(queue).MessageListener = delegate(IMessage m) { throw new InvalidOperationException("refused"); };
        // Start comes after both listeners are set, so the first delivery already sees the failing
        // listener and the exception listener.
        connection.Start();
        Assert.IsTrue(failed.WaitOne(10000));
      }
      finally
      {
        connection.Close();
        // The definitions are restored even if the wait fails, so the second connection and later
        // tests see Q.PUTBACK as declared in setup.
        File.WriteAllText(definitions, enabled);
      }
      // A fresh connection shows that the message is still on the queue after the first connection
      // has closed.
      connection = Connect();
      try
      {
        ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
        IMessageConsumer consumer = session.CreateConsumer(session.CreateQueue("Q.PUTBACK"));
        connection.Start();
        Assert.AreEqual("kept", ((ITextMessage)consumer.Receive(5000)).Text);
      }
      finally
      {
        connection.Close();
      }
    }
  }
}
