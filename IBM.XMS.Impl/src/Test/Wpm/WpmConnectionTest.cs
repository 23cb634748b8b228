/*
 * Exercises the WPM connection type end to end through XMSFactoryFactory, against an in-process
 * MessagingEngine that the fixture creates once with bus BUS1, engine ME1 and queue Q1, and stops
 * after all tests have run. Each test builds its connection factory with Factory, pointing the
 * provider endpoint at the engine's port. It then uses sessions, producers and consumers, and
 * closes the connection in a finally block. Text asserts that a receive returned a message before
 * reading its body. All tests share one engine and queue Q1, so a message left on Q1 by one test
 * would be received by the next test that reads Q1.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IBM.XMS;
using IBM.XMS.SIB.Engine;
using NUnit.Framework;

namespace IBM.XMS.Impl.Test
{
    /// <summary>
    /// Connection type WPM, run from XMSFactoryFactory.GetInstance against the messaging
    /// engine stand-in started in-process on a free loopback port.
    /// </summary>
    [TestFixture]
    public class WpmConnectionTest
    {
        /// <summary>
        /// Shared by every test in the fixture. The multicast test changes its multicast group and
        /// port, and those settings stay in place for any test that runs after it.
        /// </summary>
        private MessagingEngine engine;

        /// <summary>
        /// Runs once before any test. Q1 is the only queue defined, and the last test relies on any
        /// other name, such as NO.SUCH.QUEUE, being refused.
        /// </summary>
        [TestFixtureSetUp]
        public void StartEngine()
        {
            engine = new MessagingEngine("BUS1", "ME1");
            engine.DefineQueue("Q1");
            // Port 0 is passed here, and the tests read the actual port back from engine.Port, so
            // none of them depends on a fixed port number.
            engine.Start(0);
        }

        [TestFixtureTearDown]
        public void StopEngine()
        {
            engine.Stop();
        }

        private static IConnectionFactory Factory(int port, string bus)
        {
            XMSFactoryFactory ff = XMSFactoryFactory.GetInstance(XMSC.CT_WPM);
            IConnectionFactory cf = ff.CreateConnectionFactory();
            cf.SetStringProperty(XMSC.XMSC_WPM_PROVIDER_ENDPOINTS, "127.0.0.1:" + port + ":BootstrapBasicMessaging");
            cf.SetStringProperty("busName", bus);
            return cf;
        }

        /// <summary>
        /// Fails the test with a clear message when a receive timed out and returned null. A
        /// non-text message would still throw InvalidCastException at the cast.
        /// </summary>
        private static string Text(IMessage message)
        {
            Assert.IsNotNull(message, "no message came");
            return ((ITextMessage)message).Text;
        }

        [Test]
        public void QueuesTopicsBrowsingTransactionsAndATemporaryQueue()
        {
            IConnectionFactory cf = Factory(engine.Port, "BUS1");
            // The core name of the durable subscription kept-news below is built from this client
            // id and the subscription name. durableSubscriptionHome names engine ME1.
            cf.SetStringProperty(XMSC.XMSC_CLIENT_ID, "queues-and-topics");
            cf.SetStringProperty("durableSubscriptionHome", "ME1");
            IConnection connection = cf.CreateConnection();
            try
            {
                connection.Start();
                ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination queue = session.CreateQueue("Q1");
                // Checks that a queue URI with a forwardRP routing path comes back unchanged from
                // ToString, including the <#> separator between its two entries.
                Assert.AreEqual("queue://Q1?forwardRP=A<#>B", session.CreateQueue("queue://Q1?forwardRP=A<#>B").ToString(),
                    "the queue's routing path did not keep its two destinations");
                IMessageProducer producer = session.CreateProducer(queue);
                IMessageConsumer receiver = session.CreateConsumer(queue);

                // Three body types are sent and then received in send order, so this also checks
                // FIFO delivery on Q1. The final ReceiveNoWait proves the queue is empty again.
                producer.Send(session.CreateTextMessage("text"));
                IBytesMessage bytes = session.CreateBytesMessage();
                bytes.WriteInt(42);
                producer.Send(bytes);
                IMapMessage map = session.CreateMapMessage();
                map.SetString("key", "value");
                producer.Send(map);
                Assert.AreEqual("text", Text(receiver.Receive(5000)));
                Assert.AreEqual(42, ((IBytesMessage)receiver.Receive(5000)).ReadInt());
                Assert.AreEqual("value", ((IMapMessage)receiver.Receive(5000)).GetString("key"));
                Assert.IsNull(receiver.ReceiveNoWait());

                // The browser must see the message without consuming it. Afterwards the same
                // message is still received from Q1, and the browsed list must hold only it, which
                // also requires Q1 to have been empty before.
                producer.Send(session.CreateTextMessage("browsed"));
                IQueueBrowser browser = session.CreateBrowser(queue);
                ArrayList browsed = new ArrayList();
                foreach (IMessage m in browser) browsed.Add(Text(m));
                browser.Close();
                Assert.AreEqual(new string[] { "browsed" }, browsed.ToArray());
                Assert.AreEqual("browsed", Text(receiver.Receive(5000)), "browsing took the message");
                receiver.Close();

                // receiver was closed first, so it cannot take either of the two messages meant
                // for this listener on its own session.
                ISession listening = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IMessageConsumer listener = listening.CreateConsumer(listening.CreateQueue("Q1"));
                // The listener runs on a delivery thread, so the list is synchronized and the test
                // thread waits on allHeard, which is set when the second message arrives.
                ArrayList heard = ArrayList.Synchronized(new ArrayList());
                ManualResetEvent allHeard = new ManualResetEvent(false);
                listener.MessageListener = delegate(IMessage m)
                {
                    heard.Add(Text(m));
                    if (heard.Count == 2) allHeard.Set();
                };
                producer.Send(session.CreateTextMessage("first"));
                producer.Send(session.CreateTextMessage("second"));
                Assert.IsTrue(allHeard.WaitOne(10000), "the listener missed messages");
                Assert.AreEqual(new string[] { "first", "second" }, heard.ToArray());
                // Closed so that the listener does not take the later Q1 messages meant for the
                // transacted and request consumers.
                listener.Close();

                IDestination topic = session.CreateTopic("news");
                // A non-durable subscriber and a durable one each get their own copy of the same
                // publication.
                IMessageConsumer subscriber = session.CreateConsumer(topic);
                IMessageConsumer durable = session.CreateDurableSubscriber(topic, "kept-news");
                IMessageProducer publisher = session.CreateProducer(topic);
                publisher.Send(session.CreateTextMessage("news"));
                Assert.AreEqual("news", Text(subscriber.Receive(5000)));
                Assert.AreEqual("news", Text(durable.Receive(5000)));
                // The message is published while the durable subscriber is closed, and recreating
                // it with the same name must deliver that message. Unsubscribe then removes the
                // subscription so that it does not outlive the test.
                durable.Close();
                publisher.Send(session.CreateTextMessage("kept"));
                durable = session.CreateDurableSubscriber(topic, "kept-news");
                Assert.AreEqual("kept", Text(durable.Receive(5000)), "the durable subscription lost a message");
                durable.Close();
                session.Unsubscribe("kept-news");

                // In a transacted session, sends and receives take effect only on Commit. The
                // rolled back send is discarded, and the committed send is not visible before
                // Commit.
                ISession transacted = connection.CreateSession(true, AcknowledgeMode.SessionTransacted);
                IMessageProducer sender = transacted.CreateProducer(queue);
                IMessageConsumer taker = transacted.CreateConsumer(queue);
                sender.Send(transacted.CreateTextMessage("rolled back"));
                transacted.Rollback();
                sender.Send(transacted.CreateTextMessage("committed"));
                Assert.IsNull(taker.ReceiveNoWait(), "an uncommitted send was delivered");
                transacted.Commit();
                Assert.AreEqual("committed", Text(taker.Receive(5000)));
                // Rolling back after the receive puts "committed" back for redelivery. The final
                // Commit then consumes it for good, leaving Q1 empty.
                transacted.Rollback();
                Assert.AreEqual("committed", Text(taker.Receive(5000)), "a rolled back receive was lost");
                transacted.Commit();
                Assert.IsNull(taker.ReceiveNoWait());

                // The request goes to Q1 carrying the temporary queue as JMSReplyTo. A consumer on
                // another session takes it and sends the reply to the destination read back from
                // the received message, so JMSReplyTo must survive transport.
                IDestination replies = session.CreateTemporaryQueue();
                IMessageConsumer replyReceiver = session.CreateConsumer(replies);
                ISession serving = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IMessageConsumer requests = serving.CreateConsumer(serving.CreateQueue("Q1"));
                ITextMessage request = session.CreateTextMessage("ping");
                request.JMSReplyTo = replies;
                producer.Send(request);
                IMessage received = requests.Receive(5000);
                Assert.AreEqual("ping", Text(received));
                serving.CreateProducer(received.JMSReplyTo).Send(serving.CreateTextMessage("pong"));
                Assert.AreEqual("pong", Text(replyReceiver.Receive(5000)));
            }
            finally
            {
                // Closed in finally, so a failing assertion does not leave a connection to the
                // shared engine open for later tests.
                connection.Close();
            }
        }

        [Test]
        public void QueueOverTheHttpTunnelWithAListener()
        {
            IConnectionFactory cf = Factory(engine.Port, "BUS1");
            // Replaces the endpoint with one for a tunnel that the engine starts on its own port,
            // using the tunnel bootstrap chain, so the queue traffic goes over that path.
            cf.SetStringProperty(XMSC.XMSC_WPM_PROVIDER_ENDPOINTS, "127.0.0.1:" + engine.StartTunnel(0) + ":BootstrapTunneledMessaging");
            IConnection connection = cf.CreateConnection();
            try
            {
                ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                ISession listening = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IMessageConsumer listener = listening.CreateConsumer(listening.CreateQueue("Q1"));
                // A 70 KiB body sits between small ones, so the listener must receive a large
                // message intact and in its place in the order.
                string[] sent = { "first", new string('x', 70 * 1024), "third", "last" };
                ArrayList heard = ArrayList.Synchronized(new ArrayList());
                ManualResetEvent allHeard = new ManualResetEvent(false);
                // Attached before connection.Start. All four messages sent afterwards must reach
                // it, and heard is compared with sent in order.
                listener.MessageListener = delegate(IMessage m)
                {
                    heard.Add(Text(m));
                    if (heard.Count == sent.Length) allHeard.Set();
                };
                connection.Start();
                IMessageProducer producer = session.CreateProducer(session.CreateQueue("Q1"));
                foreach (string text in sent) producer.Send(session.CreateTextMessage(text));
                Assert.IsTrue(allHeard.WaitOne(30000), "the listener missed messages");
                Assert.AreEqual(sent, heard.ToArray());
            }
            finally
            {
                connection.Close();
            }
        }

        [Test, Timeout(60000)]
        public void ThreeListeningSessionsOfOneConnectionHearEveryPublication()
        {
            IConnection connection = Factory(engine.Port, "BUS1").CreateConnection();
            try
            {
                // heard also serves as the lock object, so the total across the three lists is
                // read consistently. allHeard is set when that total reaches 3 * 30 = 90.
                ArrayList[] heard = { new ArrayList(), new ArrayList(), new ArrayList() };
                string[] sent = new string[30];
                ManualResetEvent allHeard = new ManualResetEvent(false);
                foreach (ArrayList mine in heard)
                {
                    ISession listening = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                    // Each listener records its deliveries in mine, the list for its own session,
                    // and the sum of all three lists decides completion.
                    listening.CreateConsumer(listening.CreateTopic("sessions")).MessageListener = delegate(IMessage m)
                    {
                        lock (heard)
                        {
                            mine.Add(Text(m));
                            if (heard[0].Count + heard[1].Count + heard[2].Count == 3 * sent.Length) allHeard.Set();
                        }
                    };
                }
                connection.Start();
                ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IMessageProducer publisher = session.CreateProducer(session.CreateTopic("sessions"));
                publisher.DeliveryMode = DeliveryMode.NonPersistent;
                // Each text is stored in sent as it is published, so sent ends as "publication 0"
                // through "publication 29", which is the order every listener must match.
                for (int i = 0; i < sent.Length; i++) publisher.Send(session.CreateTextMessage(sent[i] = "publication " + i));
                Assert.IsTrue(allHeard.WaitOne(20000), "the listeners missed messages");
                foreach (ArrayList mine in heard) Assert.AreEqual(sent, mine.ToArray());
            }
            finally
            {
                connection.Close();
            }
        }

        [Test]
        public void MulticastSubscriberGetsThePublicationsByUdp()
        {
            // Multicast settings are placed on the shared engine before the connection is made.
            // The port is the one a UDP socket on loopback was just given, and that socket is
            // released when the using block disposes it.
            engine.MulticastGroup = "239.255.17.18";
            using (UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                engine.MulticastPort = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            }
            IConnectionFactory cf = Factory(engine.Port, "BUS1");
            // With multicast set to 1 and the loopback interface, the subscriber is expected to
            // get the publications by UDP. engine.MulticastSent equal to 3 confirms that it did.
            cf.SetIntProperty("multicast", 1);
            cf.SetStringProperty(XMSC.XMSC_WPM_MULTICAST_INTERFACE, "127.0.0.1");
            IConnection connection = cf.CreateConnection();
            try
            {
                ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination topic = session.CreateTopic("weather");
                IMessageConsumer subscriber = session.CreateConsumer(topic);
                connection.Start();
                IMessageProducer publisher = session.CreateProducer(topic);
                for (int i = 0; i < 3; i++) publisher.Send(session.CreateTextMessage("forecast " + i));
                for (int i = 0; i < 3; i++) Assert.AreEqual("forecast " + i, Text(subscriber.Receive(5000)));
                Assert.AreEqual(3, engine.MulticastSent, "the publications did not come by multicast");
                // Setting and then clearing a listener must return the consumer to synchronous
                // use, which the Receive of "forecast 3" checks.
                subscriber.MessageListener = delegate(IMessage m) { };
                subscriber.MessageListener = null;
                publisher.Send(session.CreateTextMessage("forecast 3"));
                Assert.AreEqual("forecast 3", Text(subscriber.Receive(5000)), "the subscriber could not receive once its listener was removed");
            }
            finally
            {
                connection.Close();
            }
        }

        [Test]
        public void RefusesAnUnknownDestinationAWrongBusAndAPortWithNoEngine()
        {
            // Binding to port 0 and then stopping gives a port that was free a moment ago, so no
            // engine is expected to answer there.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int unusedPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            try
            {
                // Any XMSException counts as a refusal here.
                Factory(unusedPort, "BUS1").CreateConnection();
                Assert.Fail("connected with no engine on port " + unusedPort);
            }
            catch (XMSException)
            {
            }
            try
            {
                // Expects the outer exception's message code and a linked exception whose message
                // names the bus. The codes are matched by prefix only.
                Factory(engine.Port, "NOBUS").CreateConnection();
                Assert.Fail("connected to bus NOBUS on an engine of bus BUS1");
            }
            catch (XMSException e)
            {
                StringAssert.StartsWith("CWSIA0241E: ", e.Message);
                StringAssert.StartsWith("CWSIT0006E: ", e.LinkedException.Message);
                StringAssert.Contains("NOBUS", e.LinkedException.Message);
            }

            IConnection connection = Factory(engine.Port, "BUS1").CreateConnection();
            try
            {
                ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                // Creating the queue object for an unknown name must succeed, because it is
                // outside the try blocks. Only making a producer or a consumer for it must throw
                // InvalidDestinationException.
                IDestination missing = session.CreateQueue("NO.SUCH.QUEUE");
                try
                {
                    session.CreateProducer(missing);
                    Assert.Fail("a producer was made for an unknown queue");
                }
                catch (InvalidDestinationException)
                {
                }
                try
                {
                    session.CreateConsumer(missing);
                    Assert.Fail("a consumer was made for an unknown queue");
                }
                catch (InvalidDestinationException)
                {
                }
            }
            finally
            {
                connection.Close();
            }
        }
    }
}
