/*
 * Runs WCF hosts and clients over the SOAP transport binding element against queues of queue
 * manager QM1, which the fixture declares in a definitions file inside a fresh temporary folder
 * and announces through XMS_QM_DATA. Every test that sends builds a CustomBinding around
 * SoapJmsIbmTransportBindingElement and an address from Address, and opens the service side before
 * any client sends, closing or aborting it in a finally block. The tests cover a one-way client,
 * request/reply set up in code and in app config, a hand-built request on an infinite receive
 * timeout, assured delivery over two endpoints, and a WSDL export and import round trip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Threading;
using IBM.XMS.WCF;
using NUnit.Framework;

namespace IBM.XMS.WCF.Test
{
    /// <summary>
    /// WCF's default action is this namespace, then the contract name, then the operation name,
    /// which is why the hand-built request in the infinite-timeout test uses this namespace
    /// followed by /IEchoContract/Echo.
    /// </summary>
    [ServiceContract(Namespace = "http://IBM.XMS.WCF.samples")]
    public interface IEchoContract
    {
        [OperationContract]
        string Echo(string text);
    }

    /// <summary>
    /// Prefixes the text, so Echo("2") returns "echo 2". It is also the type that the app-config
    /// host creates, so that host's endpoints come only from configuration.
    /// </summary>
    public class EchoService : IEchoContract
    {
        public string Echo(string text)
        {
            return "echo " + text;
        }
    }

    /// <summary>
    /// A ServiceHost built from an object instance needs single-instance mode, and the one-way test
    /// depends on it, because it reads Printed on the very object the host dispatches to.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class SampleService : EchoService, IWMQSampleContract
    {
        /// <summary>
        /// Printed also serves as the monitor: printString adds under its lock and pulses, and the
        /// one-way test waits on it.
        /// </summary>
        public readonly List<string> Printed = new List<string>();

        public void printString(string text)
        {
            lock (Printed) { Printed.Add(text); Monitor.PulseAll(Printed); }
        }
    }

    /// <summary>
    /// The SOAP-over-messaging transport on the queue-manager stand-in (its data directory is
    /// named by XMS_QM_DATA): the sample contract's one-way client, request/reply, and metadata.
    /// </summary>
    [TestFixture]
    public class WcfTransportTest
    {
        /// <summary>
        /// Appended to every address after the queue and queue manager name, so Address("Q.PRINT")
        /// gives "jms:/queue?destination=Q.PRINT@QM1" followed by this suffix.
        /// </summary>
        private const string Factory = "&connectionFactory=connectQueueManager(QM1)binding(server)&initialContextFactory=com.ibm.mq.jms.Nojndi";
        private string dataDir;

        [TestFixtureSetUp]
        public void SetUpQueueManager()
        {
            // The GUID in "N" format is 32 hex digits without hyphens, so each run gets its own
            // folder and starts with empty queues.
            dataDir = Path.Combine(Path.GetTempPath(), "xms-wcf-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dataDir, "QM1"));
            // Each line declares one local queue of QM1: the one-way queue, two request/reply
            // queues, and SYSTEM.SOAP.RESPONSE.QUEUE.
            File.WriteAllText(Path.Combine(Path.Combine(dataDir, "QM1"), "definitions"),
                "local Q.PRINT\nlocal Q.ECHO\nlocal Q.ECHO.CONFIG\nlocal SYSTEM.SOAP.RESPONSE.QUEUE\n");
            // The variable is set for the whole process, so every connection opened later by these
            // tests finds QM1 in this folder.
            Environment.SetEnvironmentVariable("XMS_QM_DATA", dataDir);
        }

        [TestFixtureTearDown]
        public void RemoveQueueManager()
        {
            // An IOException during the delete is swallowed so that cleanup cannot fail the
            // fixture, which leaves the folder behind.
            try { Directory.Delete(dataDir, true); } catch (IOException) { }
        }

        private static string Address(string queue)
        {
            return "jms:/queue?destination=" + queue + "@QM1" + Factory;
        }

        /// <summary>
        /// The host is opened before it is returned, so its endpoint already listens on the queue
        /// when a client sends. The caller owns closing it.
        /// </summary>
        private static ServiceHost Host(SampleService service, Type contract, string queue)
        {
            ServiceHost host = new ServiceHost(service);
            host.AddServiceEndpoint(contract, new CustomBinding(new SoapJmsIbmTransportBindingElement()), Address(queue));
            host.Open();
            return host;
        }

        [Test]
        public void SampleClientSendsOneWayToTheService()
        {
            SampleService service = new SampleService();
            ServiceHost host = Host(service, typeof(IWMQSampleContract), "Q.PRINT");
            try
            {
                WMQSampleContractClient client = new WMQSampleContractClient(
                    new CustomBinding(new SoapJmsIbmTransportBindingElement()), new EndpointAddress(Address("Q.PRINT")));
                // One-way calls return without a reply, so the client finishing tells the test
                // nothing about when the service has run them.
                for (int i = 0; i < 3; i++) client.printString("text " + i);
                client.Close();
                lock (service.Printed)
                {
                    // Each Wait waits up to 10 seconds and returns false on timeout, which ends
                    // the loop. The assertion then checks both the count and that the service saw
                    // the calls in send order.
                    while (service.Printed.Count < 3 && Monitor.Wait(service.Printed, 10000)) { }
                    Assert.AreEqual(new[] { "text 0", "text 1", "text 2" }, service.Printed.ToArray());
                }
            }
            finally { host.Close(); }
        }

        [Test]
        public void RequestReplyRoundTripsSetUpInCodeAndThroughAppConfig()
        {
            ServiceHost inCode = Host(new SampleService(), typeof(IEchoContract), "Q.ECHO");
            // This host is built from a type and not an instance, so its endpoints are read from
            // the application configuration file.
            ServiceHost fromConfig = new ServiceHost(typeof(EchoService));
            fromConfig.Open();
            try
            {
                ChannelFactory<IEchoContract> factory = new ChannelFactory<IEchoContract>(
                    new CustomBinding(new SoapJmsIbmTransportBindingElement()), new EndpointAddress(Address("Q.ECHO")));
                IEchoContract echo = factory.CreateChannel();
                for (int i = 0; i < 3; i++) Assert.AreEqual("echo " + i, echo.Echo(i.ToString()));
                factory.Close();
                // "Echo" names a client endpoint in the application configuration, so binding and
                // address come from there.
                ChannelFactory<IEchoContract> configured = new ChannelFactory<IEchoContract>("Echo");
                Assert.AreEqual("echo config", configured.CreateChannel().Echo("config"));
                configured.Close();
            }
            finally { inCode.Close(); fromConfig.Close(); }
        }

        [Test]
        public void RequestWithoutATimeoutOnABindingWithAnInfiniteReceiveTimeoutGetsTheReply()
        {
            ServiceHost host = Host(new SampleService(), typeof(IEchoContract), "Q.ECHO");
            try
            {
                CustomBinding binding = new CustomBinding(new SoapJmsIbmTransportBindingElement());
                // TimeSpan.MaxValue is the largest timeout possible, and the Request below passes
                // no timeout of its own, so the transport has to wait on this value and still
                // deliver the reply.
                binding.ReceiveTimeout = TimeSpan.MaxValue;
                // A channel factory built straight from the binding has no contract layer, so the
                // request message is assembled by hand.
                IChannelFactory<IRequestChannel> factory = binding.BuildChannelFactory<IRequestChannel>();
                factory.Open();
                IRequestChannel channel = factory.CreateChannel(new EndpointAddress(Address("Q.ECHO")));
                channel.Open();
                // The body is the Echo operation's wrapper element in the contract namespace, with
                // the text parameter set to "max", so the service replies "echo max".
                Message request = Message.CreateMessage(binding.MessageVersion, "http://IBM.XMS.WCF.samples/IEchoContract/Echo",
                    System.Xml.XmlReader.Create(new StringReader("<Echo xmlns=\"http://IBM.XMS.WCF.samples\"><text>max</text></Echo>")));
                Message reply = channel.Request(request);
                StringAssert.Contains("echo max", reply.GetReaderAtBodyContents().ReadOuterXml());
                factory.Close();
            }
            finally { host.Close(); }
        }

        [Test]
        public void AssuredDeliveryServiceOpensWithTwoEndpointsOfOneContract()
        {
            ServiceHost host = new ServiceHost(new SampleService());
            host.AddServiceEndpoint(typeof(IEchoContract), new CustomBinding(new SoapJmsIbmTransportBindingElement()), Address("Q.ECHO"));
            host.AddServiceEndpoint(typeof(IEchoContract), new CustomBinding(new SoapJmsIbmTransportBindingElement()), Address("Q.ECHO.CONFIG"));
            // The behaviour is added to the description before Open so that it takes effect when
            // the two endpoints, which share one contract on different queues, are opened.
            host.Description.Behaviors.Add(new AssuredDeliveryAttribute());
            host.Open();
            try
            {
                // The request goes to the second endpoint's queue, which shows that the endpoint
                // added last also serves.
                ChannelFactory<IEchoContract> factory = new ChannelFactory<IEchoContract>(
                    new CustomBinding(new SoapJmsIbmTransportBindingElement()), new EndpointAddress(Address("Q.ECHO.CONFIG")));
                Assert.AreEqual("echo assured", factory.CreateChannel().Echo("assured"));
                factory.Close();
            }
            finally { host.Abort(); }
        }

        [Test]
        public void MetadataExportAndImportKeepTheAddressAndTheTransport()
        {
            WsdlExporter exporter = new WsdlExporter();
            // One endpoint is exported, so the imported metadata describes exactly that endpoint.
            exporter.ExportEndpoint(new ServiceEndpoint(ContractDescription.GetContract(typeof(IEchoContract)),
                new CustomBinding(new SoapJmsIbmTransportBindingElement()), new EndpointAddress(Address("Q.ECHO"))));
            WsdlImporter importer = new WsdlImporter(exporter.GetGeneratedMetadata());
            // The importer is internal: a user names it under <client><metadata> (which Mono does not read).
            object extension = Activator.CreateInstance(typeof(SoapJmsIbmTransportBindingElement).Assembly.GetType("IBM.XMS.WCF.SoapJmsIbmTransportBindingElementImporter"));
            // The same extension object is registered for both policy and WSDL import, so the cast
            // fails unless its type implements both interfaces.
            importer.PolicyImportExtensions.Add((IPolicyImportExtension)extension);
            importer.WsdlImportExtensions.Add((IWsdlImportExtension)extension);
            // Index 0 is the single endpoint that was exported.
            ServiceEndpoint endpoint = importer.ImportAllEndpoints()[0];
            // The whole address, including the factory suffix, has to survive the round trip
            // unchanged.
            Assert.AreEqual(Address("Q.ECHO"), endpoint.Address.Uri.OriginalString);
            // Find returns null when the imported binding lacks the transport element.
            Assert.IsNotNull(endpoint.Binding.CreateBindingElements().Find<SoapJmsIbmTransportBindingElement>());
        }
    }
}
