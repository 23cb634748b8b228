/*
 * Exercises the XMS client API over the WMQ connection type end to end, using NUnit. The fixture
 * setup writes a definitions file for queue manager QM1 into a fresh temporary directory and
 * publishes that directory through XMS_QM_DATA, so it has to run before any test connects. The
 * teardown deletes the whole directory, which also removes the extra queue managers that some
 * tests create beside QM1. Most tests open a connection through Connect, which uses client mode,
 * and close it in a finally block. Several tests share named queues such as Q.SEND.RECEIVE, so
 * every test that puts a message there also takes it back, leaving the queue empty for the next
 * test.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using IBM.XMS;
using NUnit.Framework;

namespace IBM.XMS.Client.WMQ.Test
{
    /// <summary>
    /// Messaging over the queue-manager connection type, run from XMSFactoryFactory.GetInstance
    /// against the queue-manager stand-in (its data directory is named by XMS_QM_DATA).
    /// </summary>
    [TestFixture]
    public class WmqMessagingTest
    {
        /// <summary>
        /// Name of the queue manager that the fixture defines. Connect() uses it, and so does the
        /// bindings-mode test.
        /// </summary>
        private const string QM = "QM1";
        /// <summary>
        /// Root of the queue-manager data. Each queue manager gets its own subdirectory here,
        /// holding a definitions file.
        /// </summary>
        private string dataDir;

        [TestFixtureSetUp]
        public void SetUpQueueManager()
        {
            // A new GUID in "N" form, which is 32 hex digits with no hyphens, gives every fixture
            // run its own directory, so nothing from an earlier run can leak in.
            dataDir = Path.Combine(Path.GetTempPath(), "xms-wmq-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dataDir, QM));
            // The tests depend on these queue definitions. Q.POISON has a backout threshold of 1
            // and names Q.POISON.BACKOUT, which the backout test relies on. A queue manager is
            // only as complete as this file, so a test that uses a new named queue needs a line
            // here.
            File.WriteAllText(Path.Combine(Path.Combine(dataDir, QM), "definitions"),
                "qmgr dead-letter-queue=DLQ pubsub=enabled\n" +
                "local DLQ\n" +
                "local Q.SEND.RECEIVE\n" +
                "local Q.LISTENER\n" +
                "local Q.BROWSE\n" +
                "local Q.TRANSACTED\n" +
                "local Q.REQUESTS\n" +
                "local Q.ERRORS\n" +
                "local Q.POISON backout-threshold=1 backout-queue=Q.POISON.BACKOUT\n" +
                "local Q.POISON.BACKOUT\n" +
                "model SYSTEM.DEFAULT.MODEL.QUEUE\n");
            // The environment variable is set only after the directory and file exist, so the
            // first connection finds a complete definition.
            Environment.SetEnvironmentVariable("XMS_QM_DATA", dataDir);
        }

        [TestFixtureTearDown]
        public void RemoveQueueManager()
        {
            // An IOException is swallowed so that a handle still held open cannot fail the
            // teardown. The ".gone" directories moved aside by the exception-listener tests sit
            // under dataDir, so they are deleted too.
            try { Directory.Delete(dataDir, true); } catch (IOException) { }
        }

        private static IConnection Connect()
        {
            // Connects to the fixture's own queue manager, QM1.
            return Connect(QM);
        }

        private static IConnection Connect(string qmName)
        {
            // Builds a client-mode factory. Host, port and channel are all fixed, so only the
            // queue manager name varies between callers. ErrorPaths passes an undefined name to
            // make the connection fail.
            XMSFactoryFactory ff = XMSFactoryFactory.GetInstance(XMSC.CT_WMQ);
            IConnectionFactory cf = ff.CreateConnectionFactory();
            cf.SetStringProperty(XMSC.WMQ_QUEUE_MANAGER, qmName);
            cf.SetIntProperty(XMSC.WMQ_CONNECTION_MODE, XMSC.WMQ_CM_CLIENT);
            cf.SetStringProperty(XMSC.WMQ_HOST_NAME, "127.0.0.1");
            cf.SetIntProperty(XMSC.WMQ_PORT, 1414);
            cf.SetStringProperty(XMSC.WMQ_CHANNEL, "SYSTEM.DEF.SVRCONN");
            return cf.CreateConnection();
        }

        [Test]
        public void SendsAndReceivesEachMessageTypeWithASelector()
        {
            // Sends one message of each of the five body types, then receives them in the same
            // order, so the casts on receive depend on first-in, first-out delivery.
            IConnection connection = Connect();
            try
            {
                ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination queue = session.CreateQueue("Q.SEND.RECEIVE");
                IMessageProducer producer = session.CreateProducer(queue);
                IMessageConsumer consumer = session.CreateConsumer(queue);
                // Start is needed before Receive can return anything. Without it, each
                // Receive(5000) would time out and return null.
                connection.Start();

                ITextMessage text = session.CreateTextMessage("hello");
                text.SetStringProperty("colour", "red");
                producer.Send(text);
                IBytesMessage bytes = session.CreateBytesMessage();
                bytes.WriteInt(42);
                producer.Send(bytes);
                IMapMessage map = session.CreateMapMessage();
                map.SetString("name", "value");
                producer.Send(map);
                IStreamMessage stream = session.CreateStreamMessage();
                stream.WriteString("first");
                stream.WriteLong(7L);
                producer.Send(stream);
                IObjectMessage obj = session.CreateObjectMessage();
                // The object body is an ArrayList holding a string and an int. It must survive
                // serialization on send and deserialization on receive.
                obj.Object = new ArrayList(new object[] { "a", 1 });
                producer.Send(obj);

                ITextMessage gotText = (ITextMessage)consumer.Receive(5000);
                Assert.AreEqual("hello", gotText.Text);
                Assert.AreEqual("red", gotText.GetStringProperty("colour"));
                // The int written with WriteInt must be read back with ReadInt from the start of
                // the body. For example, 42 goes in as four bytes and comes back as 42.
                Assert.AreEqual(42, ((IBytesMessage)consumer.Receive(5000)).ReadInt());
                Assert.AreEqual("value", ((IMapMessage)consumer.Receive(5000)).GetString("name"));
                IStreamMessage gotStream = (IStreamMessage)consumer.Receive(5000);
                Assert.AreEqual("first", gotStream.ReadString());
                Assert.AreEqual(7L, gotStream.ReadLong());
                ArrayList gotList = (ArrayList)((IObjectMessage)consumer.Receive(5000)).Object;
                Assert.AreEqual("a", gotList[0]);
                // A null here shows that exactly five messages were put and that all of them have
                // been consumed.
                Assert.IsNull(consumer.ReceiveNoWait());
                // The unfiltered consumer is closed before the coloured messages are sent.
                // Otherwise it would compete with the selector consumer for them.
                consumer.Close();

                ITextMessage blue = session.CreateTextMessage("blue one");
                blue.SetStringProperty("colour", "blue");
                producer.Send(blue);
                ITextMessage green = session.CreateTextMessage("green one");
                green.SetStringProperty("colour", "green");
                producer.Send(green);
                // The selector matches on the "colour" string property, so only "green one"
                // qualifies even though "blue one" is ahead of it in the queue.
                IMessageConsumer greens = session.CreateConsumer(queue, "colour = 'green'");
                Assert.AreEqual("green one", ((ITextMessage)greens.Receive(5000)).Text);
                // A null after 200 ms shows that the blue message was skipped rather than
                // delivered.
                Assert.IsNull(greens.Receive(200));
                greens.Close();
                IMessageConsumer rest = session.CreateConsumer(queue);
                // Taking the blue message leaves Q.SEND.RECEIVE empty for the other tests that use
                // it.
                Assert.AreEqual("blue one", ((ITextMessage)rest.Receive(5000)).Text);
            }
            finally
            {
                connection.Close();
            }
        }

        [Test]
        public void CarriesPropertiesSetAsObjects()
        {
            // A boxed int set through SetObjectProperty must read back through the typed
            // GetIntProperty. A char property must also round-trip unchanged.
            IConnection connection = Connect();
            try
            {
                connection.Start();
                ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                // A temporary queue keeps this message away from the named queues the other tests
                // share.
                IDestination queue = session.CreateTemporaryQueue();
                ITextMessage text = session.CreateTextMessage("counted");
                text.SetObjectProperty("count", 3);
                text.SetCharProperty("grade", 'A');
                session.CreateProducer(queue).Send(text);
                IMessage got = session.CreateConsumer(queue).Receive(5000);
                Assert.AreEqual(3, got.GetIntProperty("count"));
                Assert.AreEqual('A', got.GetCharProperty("grade"));
            }
            finally
            {
                connection.Close();
            }
        }

        [Test]
        public void DeliversToAMessageListener()
        {
            IConnection connection = Connect();
            try
            {
                ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination queue = session.CreateQueue("Q.LISTENER");
                IMessageConsumer consumer = session.CreateConsumer(queue);
                ManualResetEvent arrived = new ManualResetEvent(false);
                string got = null;
                // The listener runs on a delivery thread. It stores the text before signalling the
                // event, so after WaitOne succeeds the test thread sees the assigned value.
                consumer.MessageListener = delegate(IMessage m) { got = ((ITextMessage)m).Text; arrived.Set(); };
                // Start comes after the listener is set, so the listener receives the message
                // rather than a synchronous Receive.
                connection.Start();
                // Once the connection starts, the session with the listener belongs to the
                // delivery thread, so the message is sent from a second session.
                ISession sender = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                sender.CreateProducer(queue).Send(sender.CreateTextMessage("async"));
                Assert.IsTrue(arrived.WaitOne(10000), "no message reached the listener");
                Assert.AreEqual("async", got);
            }
            finally
            {
                connection.Close();
            }
        }

        [Test]
        public void ReadsAStreamMessageBackAfterReset()
        {
            IConnection connection = Connect();
            try
            {
                // The stream message is only built and read locally. It is never sent, and the
                // connection needs no Start.
                IStreamMessage stream = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge).CreateStreamMessage();
                stream.WriteString("first");
                // Reset moves the message from write-only to read-only mode and rewinds it to the
                // start. Without this call, ReadString would not be allowed.
                stream.Reset();
                Assert.AreEqual("first", stream.ReadString());
            }
            finally
            {
                connection.Close();
            }
        }

        [Test]
        public void BrowsesWithoutRemoving()
        {
            IConnection connection = Connect();
            try
            {
                // Both messages are put and browsed before Start. The consumer only receives after
                // Start.
                ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination queue = session.CreateQueue("Q.BROWSE");
                IMessageProducer producer = session.CreateProducer(queue);
                producer.Send(session.CreateTextMessage("one"));
                producer.Send(session.CreateTextMessage("two"));
                IQueueBrowser browser = session.CreateBrowser(queue);
                ArrayList seen = new ArrayList();
                foreach (IMessage m in browser) seen.Add(((ITextMessage)m).Text);
                browser.Close();
                // The browser must return both messages in the order they were put, and must not
                // remove them.
                Assert.AreEqual(new object[] { "one", "two" }, seen.ToArray());
                connection.Start();
                IMessageConsumer consumer = session.CreateConsumer(queue);
                // The consumer still gets both messages, which shows that browsing removed neither
                // of them.
                Assert.AreEqual("one", ((ITextMessage)consumer.Receive(5000)).Text);
                Assert.AreEqual("two", ((ITextMessage)consumer.Receive(5000)).Text);
            }
            finally
            {
                connection.Close();
            }
        }

        [Test]
        public void ResendsAClearedBytesMessageInNormalEncoding()
        {
            IConnection connection = Connect();
            try
            {
                connection.Start();
                ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination queue = session.CreateTemporaryQueue();
                IMessageProducer producer = session.CreateProducer(queue);
                // The two flags are combined with OR to give the normal integer and float
                // encoding. The same value is set on each send of the bytes message.
                int normal = XMSC.WMQ_ENCODING_INTEGER_NORMAL | XMSC.WMQ_ENCODING_FLOAT_IEEE_NORMAL;
                IBytesMessage bytes = session.CreateBytesMessage();
                bytes.SetIntProperty("JMS_IBM_Encoding", normal);
                bytes.WriteInt(42);
                producer.Send(bytes);
                // ClearBody empties the body and makes it writable again, so the same message
                // object can be sent a second time. The encoding property is set again right after
                // this call.
                bytes.ClearBody();
                bytes.SetIntProperty("JMS_IBM_Encoding", normal);
                bytes.WriteBytes(new byte[] { 1, 2, 3, 4 });
                producer.Send(bytes);

                IMessageConsumer consumer = session.CreateConsumer(queue);
                // The first message, holding the int 42, is received and thrown away. Only the
                // second, cleared-and-rewritten body is checked.
                consumer.Receive(5000);
                // The second body must be exactly the four bytes 1, 2, 3, 4, with nothing of the
                // earlier int left in it.
                byte[] body = new byte[4];
                ((IBytesMessage)consumer.Receive(5000)).ReadBytes(body);
                Assert.AreEqual(new byte[] { 1, 2, 3, 4 }, body);
            }
            finally
            {
                connection.Close();
            }
        }

        [Test]
        public void CommitsRollsBackAndRecovers()
        {
            IConnection connection = Connect();
            try
            {
                connection.Start();
                // Puts from this session stay invisible to other sessions until Commit.
                ISession transacted = connection.CreateSession(true, AcknowledgeMode.SessionTransacted);
                IDestination queue = transacted.CreateQueue("Q.TRANSACTED");
                IMessageProducer producer = transacted.CreateProducer(queue);
                producer.Send(transacted.CreateTextMessage("kept"));
                producer.Send(transacted.CreateTextMessage("dropped"));
                // This client-acknowledge session serves two purposes: checking what is visible
                // outside the transaction, and later exercising Recover.
                ISession other = connection.CreateSession(false, AcknowledgeMode.ClientAcknowledge);
                IMessageConsumer reader = other.CreateConsumer(queue);
                // Both puts are still uncommitted, so a 200 ms receive from another session must
                // come back empty.
                Assert.IsNull(reader.Receive(200), "an uncommitted put was visible");
                transacted.Commit();

                IMessageConsumer txConsumer = transacted.CreateConsumer(queue);
                // "kept" was put first, so it is the first message the transacted consumer gets.
                Assert.AreEqual("kept", ((ITextMessage)txConsumer.Receive(5000)).Text);
                // Rollback returns "kept" to the queue, so the same consumer receives it again.
                transacted.Rollback();
                Assert.AreEqual("kept", ((ITextMessage)txConsumer.Receive(5000)).Text);
                // This commit removes "kept" for good. The consumer is then closed so that
                // "dropped" is left for the reader.
                transacted.Commit();
                txConsumer.Close();

                IMessage second = reader.Receive(5000);
                Assert.AreEqual("dropped", ((ITextMessage)second).Text);
                // "dropped" has been received but not acknowledged, so Recover makes it available
                // again and marks it as redelivered.
                other.Recover();
                IMessage again = reader.Receive(5000);
                Assert.AreEqual("dropped", ((ITextMessage)again).Text);
                Assert.IsTrue(again.JMSRedelivered);
                // Acknowledging the redelivered message removes it. The final null confirms that
                // Q.TRANSACTED is left empty.
                again.Acknowledge();
                Assert.IsNull(reader.Receive(200));
            }
            finally
            {
                connection.Close();
            }
        }

        [Test]
        public void DisposingATransactedSessionRollsBackItsReceive()
        {
            IConnection connection = Connect();
            try
            {
                connection.Start();
                ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination queue = session.CreateTemporaryQueue();
                session.CreateProducer(queue).Send(session.CreateTextMessage("again"));
                // Disposing the transacted session without a Commit must roll back the receive
                // inside it, putting the message back on the queue.
                using (ISession transacted = connection.CreateSession(true, AcknowledgeMode.SessionTransacted))
                {
                    Assert.IsNotNull(transacted.CreateConsumer(queue).Receive(5000));
                }
                // The non-transacted session then gets the same message, which shows it was not
                // lost when the transacted session ended.
                Assert.AreEqual("again", ((ITextMessage)session.CreateConsumer(queue).Receive(5000)).Text);
            }
            finally
            {
                connection.Close();
            }
        }

        [Test]
        public void RequestReplyThroughATemporaryQueue()
        {
            IConnection connection = Connect();
            try
            {
                connection.Start();
                ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination requests = session.CreateQueue("Q.REQUESTS");
                // The reply queue is temporary. It reaches the responder only through JMSReplyTo.
                IDestination replies = session.CreateTemporaryQueue();
                ITextMessage request = session.CreateTextMessage("ping");
                request.JMSReplyTo = replies;
                session.CreateProducer(requests).Send(request);

                IMessage got = session.CreateConsumer(requests).Receive(5000);
                Assert.IsNotNull(got.JMSReplyTo);
                // The reply is sent to the destination read back from the received message, not to
                // the local variable. This checks that JMSReplyTo survives the trip.
                session.CreateProducer(got.JMSReplyTo).Send(session.CreateTextMessage("pong"));
                Assert.AreEqual("pong", ((ITextMessage)session.CreateConsumer(replies).Receive(5000)).Text);
            }
            finally
            {
                connection.Close();
            }
        }

        [Test]
        public void ReadsBackTheReplyToOfAMessageMadeWithoutASession()
        {
            // The type is internal; a text message made by connection type name has no session.
            IMessage message = (IMessage)Activator.CreateInstance(
                Type.GetType("IBM.XMS.Client.Impl.XmsTextMessageImpl, IBM.XMS.Client.Impl", true), "IBM.XMS.Client.WMQ");
            // The destination comes from the factory itself, not from a session. The message must
            // accept it as JMSReplyTo and report its queue name back.
            message.JMSReplyTo = XMSFactoryFactory.GetInstance(XMSC.CT_WMQ).CreateQueue("Q.REQUESTS");
            Assert.AreEqual("Q.REQUESTS", message.JMSReplyTo.Name);
        }

        [Test]
        public void PublishesToNonDurableAndDurableSubscribers()
        {
            IConnection connection = Connect();
            try
            {
                // The client ID is set before Start and before any session is created, because a
                // durable subscription is identified by the client ID together with the
                // subscription name.
                connection.ClientID = "pricesClient";
                connection.Start();
                ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination topic = session.CreateTopic("prices/all");
                IMessageConsumer plain = session.CreateConsumer(topic);
                // Both subscribers are created before the first publish, so each one receives its
                // own copy of "first".
                IMessageConsumer durable = session.CreateDurableSubscriber(topic, "pricesSub");
                IMessageProducer publisher = session.CreateProducer(topic);
                publisher.Send(session.CreateTextMessage("first"));
                Assert.AreEqual("first", ((ITextMessage)plain.Receive(5000)).Text);
                Assert.AreEqual("first", ((ITextMessage)durable.Receive(5000)).Text);

                durable.Close();
                // This message is published while no durable subscriber is open. The subscription
                // must keep it until the subscriber is re-created with the same name.
                publisher.Send(session.CreateTextMessage("while away"));
                durable = session.CreateDurableSubscriber(topic, "pricesSub");
                Assert.AreEqual("while away", ((ITextMessage)durable.Receive(5000)).Text);
                // The subscriber is closed before Unsubscribe, and Unsubscribe then removes
                // "pricesSub" from the queue manager.
                durable.Close();
                session.Unsubscribe("pricesSub");
            }
            finally
            {
                connection.Close();
            }
        }
            [Test]
        public void SendsAndReceivesInBindingsMode()
        {
            // In bindings mode the factory needs only the queue manager name. No host, port or
            // channel is set.
            XMSFactoryFactory ff = XMSFactoryFactory.GetInstance(XMSC.CT_WMQ);
            IConnectionFactory cf = ff.CreateConnectionFactory();
            cf.SetStringProperty(XMSC.WMQ_QUEUE_MANAGER, QM);
            cf.SetIntProperty(XMSC.WMQ_CONNECTION_MODE, XMSC.WMQ_CM_BINDINGS);
            IConnection connection = cf.CreateConnection();
            try
            {
                connection.Start();
                ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination queue = session.CreateQueue("Q.SEND.RECEIVE");
                // One message is put and received, so Q.SEND.RECEIVE is left empty.
                session.CreateProducer(queue).Send(session.CreateTextMessage("bound"));
                Assert.AreEqual("bound", ((ITextMessage)session.CreateConsumer(queue).Receive(5000)).Text);
            }
            finally
            {
                connection.Close();
            }
        }

        [Test]
        public void ExceptionListenerHearsOfALostQueueManager()
        {
            // A separate queue manager under dataDir, so that taking it away does not affect QM1
            // or the other tests.
            string qmDir = Path.Combine(dataDir, "QMLOST");
            Directory.CreateDirectory(qmDir);
            File.WriteAllText(Path.Combine(qmDir, "definitions"), "qmgr\nlocal Q.LOST\n");
            IConnection connection = Connect("QMLOST");
            try
            {
                ManualResetEvent heard = new ManualResetEvent(false);
                // The listener only signals the event. The test passes if it is called at all,
                // whatever the exception is.
                connection.ExceptionListener = delegate(Exception e) { heard.Set(); };
                ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                // An empty message listener keeps the consumer active, and its activity is what
                // notices that the queue manager has gone.
                session.CreateConsumer(session.CreateQueue("Q.LOST")).MessageListener = delegate(IMessage m) { };
                connection.Start();
                // Moved away in one step: a delete, file by file, races with the consumer's polls.
                Directory.Move(qmDir, qmDir + ".gone");
                // The listener must report the lost queue manager within ten seconds of the
                // directory move.
                Assert.IsTrue(heard.WaitOne(10000), "the exception listener was not called");
            }
            finally
            {
                // Closing a connection whose queue manager has gone may throw. That exception is
                // ignored so it cannot hide the result of the test.
                try { connection.Close(); } catch (XMSException) { }
            }
        }

        [Test]
        public void ExceptionListenerClosesTheConnectionWithoutStalling()
        {
            string qmDir = Path.Combine(dataDir, "QMCLOSE");
            Directory.CreateDirectory(qmDir);
            File.WriteAllText(Path.Combine(qmDir, "definitions"), "qmgr\nlocal Q.LOST\n");
            IConnection connection = Connect("QMCLOSE");
            try
            {
                ManualResetEvent heard = new ManualResetEvent(false);
                ManualResetEvent closed = new ManualResetEvent(false);
                // The listener closes the connection from inside the exception callback. Setting
                // the event afterwards shows that Close returned instead of waiting on the thread
                // that is calling it.
                connection.ExceptionListener = delegate(Exception e) { heard.Set(); connection.Close(); closed.Set(); };
                ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                session.CreateConsumer(session.CreateQueue("Q.LOST")).MessageListener = delegate(IMessage m) { };
                connection.Start();
                Directory.Move(qmDir, qmDir + ".gone");
                Assert.IsTrue(heard.WaitOne(10000), "the exception listener was not called");
                // A five-second wait for "closed", after "heard" has been signalled, separates a
                // stalled Close from a listener that was never called.
                Assert.IsTrue(closed.WaitOne(5000), "closing the connection from its exception listener stalled");
            }
            finally
            {
                // This second Close runs on a connection the listener may already have closed, so
                // any XMSException it throws is ignored.
                try { connection.Close(); } catch (XMSException) { }
            }
        }

        [Test]
        public void ErrorPaths()
        {
            try
            {
                Connect("NO.SUCH.QM");
                Assert.Fail("connected to an unknown queue manager");
            }
            catch (XMSException e)
            {
                // The text, its inserts (the reason code) and the shared explanation come from the bundles.
                StringAssert.StartsWith("CWSMQ0006E: ", e.Message);
                // The message must contain the reason code as an insert, and the explanation key
                // must have been resolved rather than left as literal text.
                StringAssert.Contains("2058", e.Message);
                Assert.IsFalse(e.Message.Contains(".explanation"), e.Message);
            }

            // A valid connection for the remaining error cases. The queue it uses, NO.SUCH.QUEUE,
            // is not in the definitions file.
            IConnection connection = Connect();
            try
            {
                ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination missing = session.CreateQueue("NO.SUCH.QUEUE");
                try
                {
                    // Creating the producer and sending are both inside the try, so the test
                    // passes whichever of the two steps raises the XMSException.
                    session.CreateProducer(missing).Send(session.CreateTextMessage("lost"));
                    Assert.Fail("sent to an unknown queue");
                }
                catch (XMSException) { }
                try
                {
                    // A consumer on an undefined queue must fail when it is created, before any
                    // Receive.
                    session.CreateConsumer(missing);
                    Assert.Fail("consumed from an unknown queue");
                }
                catch (XMSException) { }

                // 12 is outside the JMS priority range of 0 to 9. The setter must reject it with a
                // message naming both the value and the property.
                XMSException badPriority = Assert.Throws<XMSException>(() => session.CreateProducer(session.CreateQueue("Q.ERRORS")).Priority = 12);
                StringAssert.StartsWith("CWSMQ0007E: The value 12 is not valid for Priority.", badPriority.Message);

                connection.Start();
                IMessageConsumer consumer = session.CreateConsumer(session.CreateQueue("Q.ERRORS"));
                DateTime before = DateTime.Now;
                // Q.ERRORS holds nothing, so Receive(300) must return null.
                Assert.IsNull(consumer.Receive(300));
                // 250 rather than 300 allows some slack for clock resolution, while still proving
                // that the receive actually waited instead of returning at once.
                Assert.GreaterOrEqual((DateTime.Now - before).TotalMilliseconds, 250);

                ISession transacted = connection.CreateSession(true, AcknowledgeMode.SessionTransacted);
                // Once the session is closed, Commit must raise IllegalStateException rather than
                // a general XMSException.
                transacted.Close();
                try
                {
                    transacted.Commit();
                    Assert.Fail("committed a closed session");
                }
                catch (IllegalStateException) { }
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
                // Everything here runs in one transacted session, so each Commit or Rollback also
                // decides the fate of the receives before it.
                ISession session = connection.CreateSession(true, AcknowledgeMode.SessionTransacted);
                IDestination queue = session.CreateQueue("Q.POISON");
                session.CreateProducer(queue).Send(session.CreateTextMessage("poison"));
                // The put is committed, so the message is on Q.POISON before the consumer exists.
                session.Commit();
                IMessageConsumer consumer = session.CreateConsumer(queue);
                Assert.AreEqual("poison", ((ITextMessage)consumer.Receive(5000)).Text);
                // This rollback backs the message out once, which reaches Q.POISON's threshold of
                // 1.
                session.Rollback();
                // Over its threshold, the message must not come back on Q.POISON. A 500 ms receive
                // must return null.
                Assert.IsNull(consumer.Receive(500), "a message over its backout threshold was delivered again");
                // Commits the empty receive, ending the transaction before the backout queue is
                // read.
                session.Commit();
                IMessageConsumer backout = session.CreateConsumer(session.CreateQueue("Q.POISON.BACKOUT"));
                // The message must now be found on Q.POISON.BACKOUT, with its text unchanged.
                Assert.AreEqual("poison", ((ITextMessage)backout.Receive(5000)).Text);
                // Commits the receive, which removes the message from the backout queue.
                session.Commit();
            }
            finally
            {
                connection.Close();
            }
        }

        [Test]
        public void ReadsADoublePropertySentUnderAnotherCulture()
        {
            IConnection connection = Connect();
            // The thread's culture is saved here and restored in the finally block, so later tests
            // on this thread are unaffected.
            System.Globalization.CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                connection.Start();
                ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination queue = session.CreateQueue("Q.SEND.RECEIVE");
                ITextMessage message = session.CreateTextMessage("priced");
                message.SetDoubleProperty("price", 1.5);
                // de-DE uses a comma as the decimal separator. Switching to it between setting the
                // property and sending means any text conversion during the send sees a comma, as
                // in "1,5".
                Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                session.CreateProducer(queue).Send(message);
                // The receive runs under the invariant culture, so 1.5 must come back as 1.5
                // however it was written.
                Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
                Assert.AreEqual(1.5, session.CreateConsumer(queue).Receive(5000).GetDoubleProperty("price"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                connection.Close();
            }
        }

        [Test]
        public void SendsAMessageWithAnArmCorrelatorAndNoUserProperty()
        {
            IConnection connection = Connect();
            try
            {
                connection.Start();
                ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination queue = session.CreateQueue("Q.SEND.RECEIVE");
                ITextMessage message = session.CreateTextMessage("correlated");
                // JMS_IBM_ArmCorrelator is the only property on the message. The send must
                // succeed, and the body must arrive, with no user property present.
                message.SetStringProperty("JMS_IBM_ArmCorrelator", "abcd");
                session.CreateProducer(queue).Send(message);
                Assert.AreEqual("correlated", ((ITextMessage)session.CreateConsumer(queue).Receive(5000)).Text);
            }
            finally
            {
                connection.Close();
            }
        }

        [Test]
        public void ResendsAReceivedStreamMessageWithANewBody()
        {
            IConnection connection = Connect();
            try
            {
                connection.Start();
                ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination queue = session.CreateQueue("Q.SEND.RECEIVE");
                IMessageProducer producer = session.CreateProducer(queue);
                IMessageConsumer consumer = session.CreateConsumer(queue);
                IStreamMessage stream = session.CreateStreamMessage();
                stream.WriteString("old");
                producer.Send(stream);
                // A received message is read-only. ClearBody makes it writable again so the new
                // body can be written and the message sent once more.
                IStreamMessage got = (IStreamMessage)consumer.Receive(5000);
                got.ClearBody();
                got.WriteString("new");
                producer.Send(got);
                // The consumer is already open, so "old" was taken first. This receive gets the
                // resent message, which must carry only "new".
                Assert.AreEqual("new", ((IStreamMessage)consumer.Receive(5000)).ReadString());
            }
            finally
            {
                connection.Close();
            }
        }

        [Test]
        public void ResendsATextMessageWithItsNewText()
        {
            IConnection connection = Connect();
            try
            {
                connection.Start();
                ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination queue = session.CreateQueue("Q.SEND.RECEIVE");
                IMessageProducer producer = session.CreateProducer(queue);
                ITextMessage message = session.CreateTextMessage("first");
                producer.Send(message);
                // The message object is changed after its first send. That send must already carry
                // "first", and the second send must carry "second".
                message.Text = "second";
                producer.Send(message);
                // The consumer is created after both sends, so it receives them in the order they
                // were put and leaves Q.SEND.RECEIVE empty.
                IMessageConsumer consumer = session.CreateConsumer(queue);
                Assert.AreEqual("first", ((ITextMessage)consumer.Receive(5000)).Text);
                Assert.AreEqual("second", ((ITextMessage)consumer.Receive(5000)).Text);
            }
            finally
            {
                connection.Close();
            }
        }
    }
}
