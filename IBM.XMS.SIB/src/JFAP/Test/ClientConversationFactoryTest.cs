/*
 * NUnit checks on the argument handling of ClientConversationFactory.Instance.Connect, plus an
 * ignored test expecting JFAPConnectionBrokenException from a random endpoint. SetUp saves
 * Console.Out and replaces it with a writer over a memory stream, so test output is discarded.
 * TearDown restores the saved writer, so the two must run as a pair.
 * DummyConversationReceiveListener implements both listener interfaces with empty callbacks and
 * serves wherever a valid listener argument is needed, including in the PingPong tests.
 */
using System;
using System.Net;

using NUnit.Framework;
using IBM.XMS.Comms;
using IBM.XMS.Core;
using IBM.XMS.Util;
using IBM.XMS.Util.Test;


namespace IBM.XMS.SIB.JFAP.Test
{
    [TestFixture]
    public class ClientConversationFactoryTest
    {
        [SetUp]
        public void SetUp()
        {
            rand  = new System.Random();
            
            // suppress console output
            standardErrorStream = Console.Out;
            // Nothing ever reads this memory stream. The field keeping the old writer holds
            // Console.Out despite its name.
            Console.SetOut(new System.IO.StreamWriter(new System.IO.MemoryStream()));
        }

        [TearDown]
        public void TearDown()
        {
            // return console output to normal
            Console.SetOut(standardErrorStream);
        }

        [ExpectedException(typeof(ArgumentNullException))]
        [Test]
        public void TestConnectWithBadConversationReceiveListener()
        {
            // The endpoint and transport are the shared valid values, so only the null listener
            // differs from a good call.
            ClientConversationFactory.Instance.Connect(
                validEndPoint, 
                null, 
                validTransport);
        }

        [Test]
        [ExpectedException(typeof(ArgumentOutOfRangeException))]
        public void TestConnectWithBadTransportType()
        {
            // Casting 0 to TransportChain gives a value this test expects Connect to reject with
            // ArgumentOutOfRangeException.
            TransportChain chain = (TransportChain) 0;
            
            ClientConversationFactory.Instance.Connect(
                validEndPoint, 
                validConversationReceiveListener, 
                chain);
        }

        [Test]
        [Ignore("Connects to a random, non-loopback address: an outside host.")]
        [ExpectedException(typeof(JFAPConnectionBrokenException))]
        public void TestConnectWithBadHost()
        {
            ClientConversationFactory.Instance.Connect(
                RandomObjectGenerator.RandomEndPoint(rand),
                validConversationReceiveListener,
                validTransport);
        }

        private System.IO.TextWriter standardErrorStream;
        private System.Random rand;

        /// <summary>
        /// Loopback port 1536. The argument tests expect Connect to throw on the listener or
        /// transport before this endpoint matters.
        /// </summary>
        private static readonly EndPoint validEndPoint = 
            new IPEndPoint(
                IPAddress.Loopback,
                1536);

        private static readonly TransportChain validTransport = 
            TransportChain.TCP;
            
        private static readonly IConversationReceiveListener validConversationReceiveListener = new DummyConversationReceiveListener();
    }

    /// <summary>
    /// Every callback ignores its arguments, and OnBadEyeCatcherReceived returns null.
    /// </summary>
    class DummyConversationReceiveListener : IConversationReceiveListener, IReceiveListener
    {
        public DummyConversationReceiveListener()
        {}

        public void OnNewData(
            IByteBuffer data, 
            JFAPSegmentType segmentType,
            ushort requestNumber, 
            IoPriority priority,
            IConversation conversation, 
            bool allocatedFromBufferPool,
            bool partOfExchange,
            object state
        )
        { }

        public void OnError(
            IBM.XMS.Core.SIConnectionLostException exception,
            JFAPSegmentType segmentType, 
            ushort requestNumber, 
            IoPriority priority,
            IConversation conversation,
            object state)
        {}

        // unused
        public IByteBuffer OnBadEyeCatcherReceived()
        {
            return null;
        }

        public void OnCloseReceived(bool quiesce)
        {}
    }
}
