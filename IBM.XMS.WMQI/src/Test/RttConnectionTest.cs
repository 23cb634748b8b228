/*
 * Exercises the RTT connection type end to end through the public XMS API: a Broker is started
 * once per fixture, and each test builds a connection factory pointing at its port. The tests
 * cover selectors and durable subscriptions, redelivery of what a durable subscriber missed while
 * closed, delivery by UDP multicast from a per-test Broker, concurrent listeners in several
 * sessions, and refusal of an absent broker or a malformed selector. Every test closes its
 * connection in a finally block, so a failed assertion does not leave a connection open against
 * the shared broker.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IBM.XMS;
using NUnit.Framework;
using RttBroker;

namespace IBM.XMS.WMQI.Test
{
    /// <summary>
    /// Connection type RTT, run from XMSFactoryFactory.GetInstance against the broker
    /// stand-in started in-process on a free loopback port.
    /// </summary>
    [TestFixture]
    public class RttConnectionTest
    {
        /// <summary>
        /// Every test that does not need multicast uses this broker. It lives for the whole
        /// fixture, so durable subscriptions left behind by one test would still exist for the
        /// next.
        /// </summary>
        private Broker broker;

        [TestFixtureSetUp]
        public void StartBroker()
        {
            broker = new Broker();
            // Port 0 lets the broker pick a free port; the tests read the chosen one from
            // broker.Port.
            broker.Start(0);
        }

        [TestFixtureTearDown]
        public void StopBroker()
        {
            broker.Stop();
        }

        /// <summary>
        /// Only host and port are set here; callers add anything else they need, as
        /// MulticastFactory and the client-ID tests do.
        /// </summary>
        private static IConnectionFactory Factory(int port)
        {
            XMSFactoryFactory ff = XMSFactoryFactory.GetInstance(XMSC.CT_RTT);
            IConnectionFactory cf = ff.CreateConnectionFactory();
            cf.SetStringProperty(XMSC.XMSC_RTT_HOST_NAME, "127.0.0.1");
            cf.SetIntProperty(XMSC.XMSC_RTT_PORT, port);
            return cf;
        }

        [Test]
        public void PublishesToASelectingAndADurableSubscriber()
        {
            IConnectionFactory cf = Factory(broker.Port);
            // Durable subscriptions are named within a client ID, so giving each durable test its
            // own ID keeps their subscription names apart on the shared broker.
            cf.SetStringProperty(XMSC.XMSC_CLIENT_ID, "selecting-and-durable");
            IConnection connection = cf.CreateConnection();
            try
            {
                ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination topic = session.CreateTopic("news/sport");
                // The selector admits the text and map messages below, whose colour is red, and
                // rejects the bytes message, whose colour is blue.
                IMessageConsumer reds = session.CreateConsumer(topic, "colour = 'red'");

                ISession listening = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IMessageConsumer durable = listening.CreateDurableSubscriber(listening.CreateTopic("news/sport"), "all-news");
                ArrayList heard = ArrayList.Synchronized(new ArrayList());
                ManualResetEvent allHeard = new ManualResetEvent(false);
                // The listener runs on a delivery thread, so the list is synchronized. The event
                // is set when the third message, the last one sent, arrives.
                durable.MessageListener = delegate(IMessage m)
                {
                    heard.Add(m);
                    if (heard.Count == 3) allHeard.Set();
                };
                // Start comes after the consumers and the listener exist, so no publication can be
                // delivered before they are in place.
                connection.Start();

                IMessageProducer producer = session.CreateProducer(topic);
                ITextMessage text = session.CreateTextMessage("hello");
                text.SetStringProperty("colour", "red");
                producer.Send(text);
                IBytesMessage bytes = session.CreateBytesMessage();
                bytes.WriteInt(42);
                bytes.WriteBytes(new byte[] { 4, 2 });
                bytes.SetStringProperty("colour", "blue");
                producer.Send(bytes);
                IMapMessage map = session.CreateMapMessage();
                map.SetString("name", "value");
                map.SetStringProperty("colour", "red");
                producer.Send(map);

                Assert.AreEqual("hello", ((ITextMessage)reds.Receive(5000)).Text);
                Assert.AreEqual("value", ((IMapMessage)reds.Receive(5000)).GetString("name"));
                // Two red messages were read; the short wait shows the blue one was filtered out
                // rather than merely late.
                Assert.IsNull(reds.Receive(300), "the selector let a blue message through");

                Assert.IsTrue(allHeard.WaitOne(10000), "the durable subscriber's listener missed messages");
                Assert.AreEqual("hello", ((ITextMessage)heard[0]).Text);
                // The body is an int 42 followed by two bytes. After ReadInt consumes four bytes,
                // ReadBytes into a three-byte buffer returns 2, copies 4 and 2, and leaves the
                // last slot at zero.
                byte[] body = new byte[3];
                Assert.AreEqual(42, ((IBytesMessage)heard[1]).ReadInt());
                Assert.AreEqual(2, ((IBytesMessage)heard[1]).ReadBytes(body));
                Assert.AreEqual(new byte[] { 4, 2, 0 }, body);
                Assert.AreEqual("value", ((IMapMessage)heard[2]).GetString("name"));

                reds.Close();
                durable.Close();
                // The durable subscription outlives its closed consumer, so it is removed here to
                // keep it from catching later publications on the shared broker.
                listening.Unsubscribe("all-news");
            }
            finally
            {
                connection.Close();
            }
        }

        [Test]
        public void ReopenedDurableSubscriberGetsWhatItMissedAndNoSubscriberGetsAMessageTwice()
        {
            IConnectionFactory cf = Factory(broker.Port);
            cf.SetStringProperty(XMSC.XMSC_CLIENT_ID, "reopened");
            IConnection connection = cf.CreateConnection();
            try
            {
                ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination topic = session.CreateTopic("news/weather");
                IMessageConsumer plain = session.CreateConsumer(topic);
                // Both consumers are in one session, so the assertions below also check that a
                // publication matched by both a durable and a non-durable subscription reaches
                // each of them exactly once.
                IMessageConsumer durable = session.CreateDurableSubscriber(topic, "weather");
                connection.Start();
                IMessageProducer producer = session.CreateProducer(topic);

                producer.Send(session.CreateTextMessage("one"));
                Assert.AreEqual("one", ((ITextMessage)durable.Receive(5000)).Text);
                Assert.AreEqual("one", ((ITextMessage)plain.Receive(5000)).Text);
                durable.Close();
                // "two" is published while the durable consumer is closed, so only the plain
                // consumer can receive it now.
                producer.Send(session.CreateTextMessage("two"));
                Assert.AreEqual("two", ((ITextMessage)plain.Receive(5000)).Text);
                durable = session.CreateDurableSubscriber(topic, "weather");
                producer.Send(session.CreateTextMessage("three"));

                // On reopening under the same name, the missed "two" must come first, ahead of
                // "three", which was published after the reopen.
                Assert.AreEqual("two", ((ITextMessage)durable.Receive(5000)).Text);
                Assert.AreEqual("three", ((ITextMessage)durable.Receive(5000)).Text);
                Assert.AreEqual("three", ((ITextMessage)plain.Receive(5000)).Text);
                // These are short waits: anything arriving now would be a duplicate delivery.
                Assert.IsNull(durable.Receive(300), "the durable subscriber got a message twice");
                Assert.IsNull(plain.Receive(300), "the non-durable subscriber got a message twice");
                durable.Close();
                session.Unsubscribe("weather");
            }
            finally
            {
                connection.Close();
            }
        }

        private static Broker MulticastingBroker()
        {
            Broker multicasting = new Broker();
            multicasting.MulticastGroup = "239.255.17.17";
            // Binding to port 0 and reading the local endpoint gives a UDP port that was free at
            // that moment; the probe is disposed before the broker takes that port.
            using (UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                multicasting.MulticastPort = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            }
            multicasting.Start(0);
            return multicasting;
        }

        private static IConnectionFactory MulticastFactory(Broker multicasting)
        {
            IConnectionFactory cf = Factory(multicasting.Port);
            cf.SetStringProperty(XMSC.XMSC_RTT_LOCAL_ADDRESS, "127.0.0.1");
            // This is passed through as an int property named "multicast", with the value used as
            // it stands.
            cf.SetIntProperty("multicast", 7);
            return cf;
        }

        [Test]
        public void MulticastSubscriberGetsThePublicationsByUdp()
        {
            Broker multicasting = MulticastingBroker();
            IConnection connection = MulticastFactory(multicasting).CreateConnection();
            try
            {
                ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IDestination topic = session.CreateTopic("news/weather");
                IMessageConsumer consumer = session.CreateConsumer(topic);
                connection.Start();
                IMessageProducer producer = session.CreateProducer(topic);
                for (int i = 0; i < 3; i++) producer.Send(session.CreateTextMessage("forecast " + i));
                for (int i = 0; i < 3; i++) Assert.AreEqual("forecast " + i, ((ITextMessage)consumer.Receive(5000)).Text);
                // The count kept by the broker shows the three messages travelled by UDP rather
                // than over the TCP connection.
                Assert.AreEqual(3, multicasting.MulticastSent, "the publications did not come by multicast");
            }
            finally
            {
                connection.Close();
                multicasting.Stop();
            }
        }

        /// <summary>
        /// Runs once over TCP against the shared broker and once over multicast against a broker of
        /// its own; only that own broker is stopped afterwards.
        /// </summary>
        [TestCase(false)]
        [TestCase(true)]
        public void ListenersInFourSessionsOfOneConnectionEachGetEveryMapWhole(bool multicast)
        {
            Broker serving = multicast ? MulticastingBroker() : broker;
            IConnection connection = (multicast ? MulticastFactory(serving) : Factory(serving.Port)).CreateConnection();
            try
            {
                int[] whole = new int[4];
                // There is one signal per listener per message: 4 listeners × 200 maps = 800.
                CountdownEvent delivered = new CountdownEvent(4 * 200);
                for (int s = 0; s < 4; s++)
                {
                    // The loop variable is shared by every delegate created in the loop, so each
                    // listener copies it to index its own slot in whole.
                    int listener = s;
                    ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                    session.CreateConsumer(session.CreateTopic("t/x")).MessageListener = delegate(IMessage m)
                    {
                        try
                        {
                            IMapMessage map = (IMapMessage)m;
                            int i = map.GetInt("i");
                            // A map counts as whole only if all three string entries match its
                            // index; for i = 5 that is "a5", "bb5" and "ccc5".
                            if (map.GetString("a") == "a" + i && map.GetString("b") == "bb" + i && map.GetString("c") == "ccc" + i)
                            {
                                Interlocked.Increment(ref whole[listener]);
                            }
                        }
                        finally
                        {
                            // Signalling in finally counts a delivery even when the cast or a
                            // lookup throws, so the test reports a shortfall in whole rather than
                            // timing out.
                            delivered.Signal();
                        }
                    };
                }
                ISession publishing = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                IMessageProducer producer = publishing.CreateProducer(publishing.CreateTopic("t/x"));
                connection.Start();
                for (int i = 0; i < 200; i++)
                {
                    IMapMessage map = publishing.CreateMapMessage();
                    map.SetInt("i", i);
                    map.SetString("a", "a" + i);
                    map.SetString("b", "bb" + i);
                    map.SetString("c", "ccc" + i);
                    producer.Send(map);
                }
                Assert.IsTrue(delivered.Wait(20000), "not every listener got every message");
                // Every listener must see all 200 maps complete; a lower count means some
                // deliveries arrived with entries missing.
                Assert.AreEqual(new int[] { 200, 200, 200, 200 }, whole, "maps delivered with entries missing");
            }
            finally
            {
                connection.Close();
                if (multicast) serving.Stop();
            }
        }

        [Test]
        public void RefusesAMissingBrokerAndASelectorThatDoesNotParse()
        {
            // Starting and stopping a listener on port 0 finds a port that nothing was listening
            // on a moment ago, so connecting there is expected to fail.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int unusedPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            try
            {
                Factory(unusedPort).CreateConnection();
                Assert.Fail("connected with no broker on port " + unusedPort);
            }
            catch (XMSException)
            {
            }

            IConnection connection = Factory(broker.Port).CreateConnection();
            try
            {
                ISession session = connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                try
                {
                    // The doubled "=" makes the selector unparseable, and the failure must surface
                    // as InvalidSelectorException when the consumer is created.
                    session.CreateConsumer(session.CreateTopic("news/sport"), "colour = = 'red'");
                    Assert.Fail("a selector that does not parse was accepted");
                }
                catch (InvalidSelectorException)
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
