/*
 * Loopback ping-pong tests of JFAP conversations. DisposeWakesAnExchangeAwaitingItsReply connects
 * to a raw TcpListener that never answers, blocks a background thread in RequestReplyExchange, and
 * checks that Dispose wakes it with SIConnectionLostException. TCPTest and HTTPTest start a
 * PingPongServer and a PingPongClient on separate threads, and the client thread spins until the
 * server field is set. The test thread then polls both counters every 50 ms until the server has
 * processed msgCount messages or a time budget expires. SetUp randomizes the parameters for each
 * test, and TearDown shuts down whichever client and server exist.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NUnit.Framework;
using IBM.XMS.Util;
using IBM.XMS.Core;
using IBM.XMS.Comms;
using IBM.XMS.Comms.Channels.Test;
using IBM.XMS.Util.Test;

namespace IBM.XMS.SIB.JFAP.Test.PingPong
{
    [TestFixture]
    public class IConversationTest
    {
        /// <summary>
        /// Per-message time budgets in milliseconds, scaled by msgCount to bound the polling loops.
        /// </summary>
        private const int TIMEPERTCPMESSAGE = 500;
        private const int TIMEPERHTTPMESSAGE = 1500;
        /// <summary>
        /// One millisecond is 10000 ticks of 100 ns, so a millisecond count times this gives the
        /// TimeSpan tick count.
        /// </summary>
        private const int HUNDREDNSPERMS = 10000;

        // The ip address to bind to.
        private IPAddress addr;
        // The port number on which to listen.
        private int portNum;
        // Number of messages to send.
        private int msgCount;
        // The requested heartbeat interval.
        private int heartbeatInterval;
        // The requested max transmission size.
        private int maxTransmissionSize;
        // whether or not to have only large messages in test.
        private bool largeMessagesOnly;
        // the type of transport
        private TransportChain transport;

        /// <summary>
        /// These fields are written by the worker threads and read by the test thread and by the
        /// client's spin loop, so they are volatile to make each read see the latest write.
        /// </summary>
        private volatile PingPongServer server;
        private volatile PingPongClient client;	

        /// Sets up test with some defaults.
        [SetUp] 
        public void SetUp()
        {
            // Sample ranges: msgCount is 10 to 29, heartbeatInterval 300 to 359, and
            // maxTransmissionSize 0 to 9 kilobytes. For example, 3 gives conversations 3072 bytes
            // and a generator maximum of 12288 bytes. A value of 0 still sets the conversation
            // size to 0, but leaves the generator at its 8096 default.
            Random rand = new Random();
            addr = IPAddress.Loopback;
            portNum = RandomObjectGenerator.RandomPortNumber(rand);            
            msgCount = 10 + rand.Next(20);
            heartbeatInterval = rand.Next(60) + 300;
            maxTransmissionSize = rand.Next(10);
            // this parameter is needed for running with http, as http has some 
            // strange issues with small messages.
            largeMessagesOnly = RandomObjectGenerator.RandomBoolean(rand);
            // TCP is only a default; each transport test assigns its own value before starting
            // threads.
            transport = TransportChain.TCP;
        }
        
        /// Cleans up bothe the client and server.
        [TearDown]
        public void TearDown()
        {
            // Either field may still be null if its thread failed or has not yet finished
            // constructing.
            if (client != null)
                client.Shutdown();
            if (server != null)
                server.Shutdown();
        }
        
        /// <summary>
        /// A peer that never answers: the exchange waiting on the conversation ends with an error
        /// once the conversation is disposed.
        /// </summary>
        [Test]
        public void DisposeWakesAnExchangeAwaitingItsReply()
        {
            // Port 0 lets the system pick a free port. The listener is never accepted from or
            // written to, so the connection completes but no reply ever comes.
            TcpListener peer = new TcpListener(IPAddress.Loopback, 0);
            peer.Start();
            try
            {
                IConversation conv = ClientConversationFactory.Instance.Connect(
                    peer.LocalEndpoint, new DummyConversationReceiveListener(), TransportChain.TCP);
                // Written only by the waiter, and only if the exchange throws; it stays null if
                // the exchange returns.
                Exception woken = null;
                Thread waiter = new Thread(delegate()
                {
                    try
                    {
                        // Request number 1 with a one-byte payload. The call blocks awaiting a
                        // reply the peer never sends.
                        conv.RequestReplyExchange(ByteBufferFactory.Instance.Make(new byte[] { 1 }),
                            JFAPSegmentType.JMCI_PINGPONG_REQUEST, 1, IoPriority.Lowest, false);
                    }
                    catch (Exception e)
                    {
                        woken = e;
                    }
                });
                // Marked as a background thread so that a waiter that never wakes cannot keep the
                // process alive.
                waiter.IsBackground = true;
                waiter.Start();
                // Gives the waiter time to be blocked inside the exchange, so that Dispose is what
                // ends the wait.
                Thread.Sleep(500);
                conv.Dispose();
                // Join returns false if the thread is still running after 5 seconds.
                Assert.IsTrue(waiter.Join(5000), "the exchange still waits after Dispose");
                // If the exchange returned normally, woken is null and this assertion fails.
                Assert.IsInstanceOf(typeof(SIConnectionLostException), woken);
            }
            finally
            {
                // Runs even when an assertion fails, so the port is released.
                peer.Stop();
            }
        }

        /// Does a typical tcp test.  Client sends messages, server echos.
        public void TCPTest()
        {
            transport = TransportChain.TCP;

            // start the server
            ThreadableServer();

            // start the client
            ThreadableClient();

            // Worked example: msgCount 20 gives 20 * 500 * 10000 = 100,000,000 ticks, which is 10
            // s. The largest msgCount, 29, gives 145,000,000, which stays within int.
            TimeSpan waitTime = new System.TimeSpan(msgCount * TIMEPERTCPMESSAGE * HUNDREDNSPERMS);
            DateTime timegoestilthen = DateTime.Now;
            int syncClientMessagesSentCount = 0;
            int syncServerMessagesProcessedCount = 0;

            // loop until all received, unless there's a long delay (ie. deadlock)
            while ((syncServerMessagesProcessedCount < msgCount) &&
                (DateTime.Now - timegoestilthen < waitTime))
            {
                // The worker threads may not have assigned their fields yet, so each count is a
                // snapshot taken only once the object exists.
                if (server != null)
                    syncServerMessagesProcessedCount = server.MsgsProcessed;
                if (client != null)
                    syncClientMessagesSentCount = client.MsgsSent;
                Console.Write(".");
                Thread.Sleep(50);
            }

            Assert.IsNotNull(server, "Server could not be created.");
            Assert.IsNotNull(client, "Client could not be created.");
            
            // double-check outstanding messages
            Console.WriteLine("timeout time is " + waitTime);
            // This compares the last client snapshot, taken in the same loop pass as the final
            // server count.
            Assert.AreEqual(
                msgCount,
                syncClientMessagesSentCount,
                "Allowing " + waitTime.TotalMilliseconds + " ms, the client only managed to send " + syncClientMessagesSentCount + " messages. The expected number was " + msgCount + ".");
            // The message reads client.MsgsSent live, so it can differ from the snapshot compared
            // above.
            Assert.AreEqual(
                msgCount,
                syncServerMessagesProcessedCount,
                "Allowing " + waitTime.TotalMilliseconds + " ms, the server only managed to receive " + syncServerMessagesProcessedCount + " messages. The client sent " + client.MsgsSent + ".");            
        }

        /// tests http transport
        [Test]
        [Ignore("Sets the apartment state of the running test thread, which only Windows allows (Mono throws ThreadStateException).")]
        public void HTTPTest()
        {
            Thread.CurrentThread.ApartmentState = ApartmentState.MTA;
            Console.WriteLine("fwoom" + Thread.CurrentThread.ApartmentState);

            // configure the test.
            transport = TransportChain.HTTP;
            
            // start the server
            ThreadableServer();

            // start the client
            ThreadableClient();

            // At 1500 ms per message, the largest msgCount of 29 gives 43.5 s.
            TimeSpan waitTime = new System.TimeSpan(msgCount * TIMEPERHTTPMESSAGE * HUNDREDNSPERMS);
            DateTime timegoestilthen = DateTime.Now;
            int syncClientMessagesSentCount = 0;
            int syncServerMessagesProcessedCount = 0;

            // loop until all received, unless there's a long delay (ie. deadlock)
            while ((syncServerMessagesProcessedCount < msgCount) &&
                (DateTime.Now - timegoestilthen < waitTime)) 
            {
                if (server != null)
                    syncServerMessagesProcessedCount = server.MsgsProcessed;
                if (client != null)
                    syncClientMessagesSentCount = client.MsgsSent;
                Console.Write("." + syncServerMessagesProcessedCount);
                Thread.Sleep(50);
            }

            Assert.IsNotNull(server, "Server could not be created.");
            Assert.IsNotNull(client, "Client could not be created.");

            Console.WriteLine("the server count is " + syncServerMessagesProcessedCount);
            Assert.AreEqual(
                msgCount,
                syncClientMessagesSentCount,
                "Allowing " + waitTime.TotalMilliseconds + " ms per message, the client only managed to send " + syncClientMessagesSentCount + " messages. The expected number was " + msgCount + ".");
            Assert.AreEqual(
                msgCount,
                syncServerMessagesProcessedCount,
                "Allowing " + waitTime.TotalMilliseconds + " ms per message, the server only managed to receive " + syncServerMessagesProcessedCount + " messages. The client sent " + client.MsgsSent + ".");            
        }

        /// <summary>
        /// Runs one client message against a DumbHttpListener on portNum, then checks whatever
        /// exception that listener recorded at that point.
        /// </summary>
        public void VerifyHTTPIsHTTP()
        {
            DumbHttpListener http = new DumbHttpListener(portNum);
            http.Listen();

            msgCount = 1;            
            // start the client
            ThreadableClient();

            Exception e = http.CaughtException;
            if (e != null)
            {
                // The stack trace is printed first because `throw e` replaces the exception's
                // original stack trace.
                Console.WriteLine(e.StackTrace);
                throw e;
            }
        }

        /// <summary>
        /// start the client in a separate thread.
        /// </summary>
        private void ThreadableClient()
        {
            // The thread is started in the MTA and never joined; results are observed only through
            // the volatile fields.
            Thread clientThread = new Thread(new ThreadStart( AsyncClient ));
            clientThread.ApartmentState = ApartmentState.MTA;
            clientThread.Start();
        }
        
        // start the server in a separate thread.
        private void ThreadableServer()
        {
            Thread serverThread = new Thread(new ThreadStart( AsyncServer ));
            serverThread.ApartmentState = ApartmentState.MTA;
            serverThread.Start();
        }

        private void AsyncClient()
        {
            try 
            {
                Console.WriteLine("client is a " + Thread.CurrentThread.ApartmentState);
                // Busy-waits until the server thread assigns the server field.
                do {
                    // do nothing 
                } while (server == null);

				// The client field is assigned only after the constructor has connected, so the
				// test loop sees null until the connection exists.
				client = new PingPongClient(
                    new IPEndPoint(IPAddress.Loopback, portNum), 
                    heartbeatInterval, 
                    maxTransmissionSize, 
                    largeMessagesOnly, 
                    transport);
                // This constructor does not send anything, so sending is a separate step.
                client.Send(msgCount);
            }
            catch (Exception e) 
            {
                Console.WriteLine("Exception creating client: " + e);
                throw e;
            }
        }

        private void AsyncServer()
        {
            try
            {
                Console.WriteLine("server is " + Thread.CurrentThread.ApartmentState);
                // The server field is assigned before Listen is called, and that assignment
                // releases the client's spin loop.
                server = new PingPongServer(
                    new IPEndPoint(IPAddress.Loopback, portNum), 
                    heartbeatInterval, 
                    maxTransmissionSize, 
                    transport);
                server.Listen();
            }
            catch (Exception e)
            {
                
                Console.WriteLine("Exception creating server: " + e);
                throw e;
            }
        }
    }
}
