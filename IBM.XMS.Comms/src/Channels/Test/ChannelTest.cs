/*
 * Abstract NUnit fixture that checks a channel by pairing it over loopback TCP with an
 * InboundChannelInvoker, which acts as the accepting side. SetUp picks a random port and a random
 * UTF-8 payload, has the subclass build the invoker, starts it listening, and only then has the
 * subclass build the channel under test. Each test moves bytes in one or both directions, either
 * synchronously on worker threads or through Begin/End calls. It then compares the hex form of the
 * bytes sent and received, and the byte counts each side reports. Worker threads record failures
 * in the shared volatile exception field, which TearDown reports after disposing both ends.
 */
using System;
using System.Text;

using System.Net;
using System.Threading;
using NUnit.Framework;

using IBM.XMS.Util.Test;

namespace IBM.XMS.Comms.Channels.Test
{
    /// Base class for testing the channels
    [TestFixture]
    public abstract class ChannelTest
    {
        #region Fields
        /// <summary>
        /// Wait limit in milliseconds, used for thread joins and for the polling loops here and in
        /// InboundChannelInvoker.
        /// </summary>
        internal const int TIMEOUTTIME = 2000;
        /// <summary>
        /// A TimeSpan tick is 100 ns, so one millisecond is 10000 ticks; 2000 ms times 10000 gives
        /// 20,000,000 ticks, which is 2 seconds.
        /// </summary>
        internal const int HUNDREDNSPERMS = 10000;

        /// <summary>
        /// Size of the fresh receive buffer in the receive tests, so it always has room for count
        /// bytes.
        /// </summary>
        protected const int MAXINT = 32000;

        protected System.Random rand;
        protected System.Net.IPAddress addr;
        protected int portNum;
        protected int msgCount;
        /// <summary>
        /// The volatile fields are written by worker threads and read by the test thread after
        /// joins or waits.
        /// </summary>
        protected volatile byte[] buffer;
        protected volatile int offset;
        protected volatile int count;
        protected volatile int transferred;
        protected string s;

        protected System.Net.IPEndPoint endPoint;

        /// <summary>
        /// Must be assigned by the subclass's CreateChannel; each test uses it as the side under
        /// test.
        /// </summary>
        protected IChannel channel;
        /// <summary>
        /// Must be assigned by CreateInboundChannelInvoker, because SetUp calls Listen on it
        /// immediately afterwards.
        /// </summary>
        internal InboundChannelInvoker inboundChannel;
        /// <summary>
        /// Holds the last exception caught on a worker thread; TearDown fails the test if it is
        /// set.
        /// </summary>
        protected volatile Exception exception;

        /// <summary>
        /// Passed to every channel BeginSend and BeginReceive call, with this fixture as the async
        /// state.
        /// </summary>
        private AsyncCallback callback = new AsyncCallback(TransmissionCompleted);
        #endregion

        #region abstract Methods
        /// <summary>
        /// Must set channel. It runs after the invoker is listening on endPoint, so a connection
        /// the channel opens there has a listener to reach.
        /// </summary>
        protected abstract void CreateChannel();
        /// <summary>
        /// Must set inboundChannel, usually to an invoker built for portNum.
        /// </summary>
        protected abstract void CreateInboundChannelInvoker();
        #endregion

        #region SetUpTearDown Methods
        /// <summary>
        /// Resets per-test state, then builds both ends. Any failure, such as a null
        /// inboundChannel, is caught and turned into Assert.Fail.
        /// </summary>
        [SetUp]
        public virtual void SetUp()
        {
            // transferred starts at zero so a send or receive that never finishes leaves the
            // "transferred > 0" assertions failing.
            exception = null;
            transferred = 0;
            try
            {
                rand = new System.Random();
                addr = System.Net.IPAddress.Loopback;
                portNum = RandomObjectGenerator.RandomPortNumber(rand);
                offset = 0;
                // The "start" prefix guarantees at least 5 UTF-8 bytes, which the count
                // calculation below needs.
                s = "start" + RandomObjectGenerator.RandomString(rand);

                buffer = System.Text.Encoding.UTF8.GetBytes(s);

                // Gives count in the range 4 to byteCount-1, so with offset 0 the slice always
                // fits in buffer. For a 20-byte payload, Next(16) returns 0 to 15 and count
                // becomes 4 to 19.
                count = rand.Next(System.Text.Encoding.UTF8.GetByteCount(s) - 4) + 4;
                endPoint = new System.Net.IPEndPoint(IPAddress.Loopback, portNum);
                CreateInboundChannelInvoker();
                // Binding and queuing the accepts before CreateChannel means the inbound side is
                // ready before the channel exists.
                inboundChannel.Listen(endPoint);
                CreateChannel();
            }
            catch (Exception e)
            {
                Assert.Fail("Could not set up: " + e);
            }
        }

        /// <summary>
        /// Disposes the channel first and then the invoker's accepted sockets, then reports any
        /// worker-thread exception, so cleanup runs before that failure is raised.
        /// </summary>
        [TearDown]
        public virtual void TearDown()
        {
            try
            {
                if (channel != null)
                {
                    channel.Dispose();
                }
                if (inboundChannel != null)
                {
                    inboundChannel.Dispose();
                }
            }
            catch (Exception e)
            {
                Assert.Fail("Could not tear down: " + e);
            }
            if (exception != null)
            {
                Assert.Fail("An exception occurred on a thread: " + exception.StackTrace);
            }
        }
        #endregion

        #region Test Methods
        /// <summary>
        /// Client-to-server check: the invoker's receive thread is started first and spin-waits
        /// until all sockets are accepted, then the channel sends on a worker thread.
        /// </summary>
        [Test]
        public void ExerciseSend()
        {
            try
            {
                byte[] serverBuffer = new byte[count];
                // Receives into serverBuffer at the same offset, so the two hex strings below
                // cover matching ranges.
                Thread serverThread = inboundChannel.Receive(serverBuffer, offset, count);
                SendOnChannel();

                Assert.IsTrue(serverThread.Join(TIMEOUTTIME));
                // Transferred polls up to TIMEOUTTIME for the invoker's completion flag before
                // returning its count.
                int transferredForServer = inboundChannel.Transferred;
                Assert.IsTrue(transferred > 0, "In " + TIMEOUTTIME + " ms, no communication was sent by the socket.");
                String clientMessage = ToHex(buffer, offset, count);
                String socketMessage = ToHex(serverBuffer, offset, count);
                Assert.AreEqual(clientMessage, socketMessage, "The socket did not send the right message.");
                Assert.AreEqual(count, transferred, "The send method returned the wrong number.");
                Assert.AreEqual(transferred, transferredForServer, "The inbound receive method returned the wrong number.");
            }
            catch (Exception e)
            {
                Assert.Fail("Failed: " + e);
            }

        }

        /// <summary>
        /// Server-to-client check: the invoker sends the first count payload bytes and the channel
        /// receives them into a new buffer.
        /// </summary>
        [Test]
        public void ExerciseReceive()
        {
            try
            {

                byte[] sendBuffer = new byte[count];
                int k;
                for (k = 0; k < count; k++)
                {
                    sendBuffer[k] = buffer[k];
                }
                // The original buffer is replaced so that matching bytes can only come from the
                // channel's receive; ReceiveOnChannel reads from this new array.
                buffer = new byte[MAXINT];

                Thread sendThread = inboundChannel.Send(sendBuffer, offset, count);
                ReceiveOnChannel();
                Assert.IsTrue(sendThread.Join(TIMEOUTTIME));
                int transferredForServer = inboundChannel.Transferred;
                String serverMessage = ToHex(sendBuffer, offset, count);
                String clientMessage = ToHex(buffer, offset, count);
                Assert.IsTrue(transferred > 0, "In " + TIMEOUTTIME + " ms, no communication was received by the channel.");
                Assert.IsNotNull(clientMessage, "Nothing was received by the client.");
                Assert.AreEqual(clientMessage, serverMessage, "The listener did not get the right message.");
                Assert.AreEqual(transferred, transferredForServer, "The inbound send method returned the wrong number.");
            }
            catch (Exception e)
            {
                Assert.Fail("Failed: " + e);
            }

        }

        /// <summary>
        /// Same as ExerciseReceive but with two sends and two receives. The invoker and the fixture
        /// each keep one transferred field, so each total holds only the last write.
        /// </summary>
        [Test]
        public void ExerciseMultiThreadedReceive()
        {
            try
            {

                byte[] sendBuffer = new byte[count];
                int k;
                for (k = 0; k < count; k++)
                {
                    sendBuffer[k] = buffer[k];
                }
                buffer = new byte[MAXINT];

                // Each TransmissionThread keeps its own buffer, offset and count, so the two sends
                // do not share arguments even though both use sendBuffer.
                Thread sendThread = inboundChannel.Send(sendBuffer, offset, count);
                Thread sendThread2 = inboundChannel.Send(sendBuffer, offset, count);
                ReceiveOnChannel();
                ReceiveOnChannel();
                Assert.IsTrue(sendThread.Join(TIMEOUTTIME));
                Assert.IsTrue(sendThread2.Join(TIMEOUTTIME));
                int transferredForServer = inboundChannel.Transferred;
                String serverMessage = ToHex(sendBuffer, offset, count);
                String clientMessage = ToHex(buffer, offset, count);
                Assert.IsTrue(transferred > 0, "In " + TIMEOUTTIME + " ms, no communication was received by the channel.");
                Assert.IsNotNull(clientMessage, "Nothing was received by the client.");
                Assert.AreEqual(clientMessage, serverMessage, "The listener did not get the right message.");
                Assert.AreEqual(transferred, transferredForServer, "The inbound send method returned the wrong number.");
            }
            catch (Exception e)
            {
                Assert.Fail("Failed: " + e);
            }

        }

        /// <summary>
        /// Two inbound receives and two channel sends, but only serverBuffer is compared. The
        /// counts come from whichever thread wrote transferred last on each side.
        /// </summary>
        [Test]
        public void ExerciseMultiThreadedSend()
        {
            try
            {

                byte[] serverBuffer = new byte[count];
                byte[] serverBuffer2 = new byte[count];
                Thread serverThread = inboundChannel.Receive(serverBuffer, offset, count);
                Thread serverThread2 = inboundChannel.Receive(serverBuffer2, offset, count);
                SendOnChannel();
                SendOnChannel();

                Assert.IsTrue(serverThread.Join(TIMEOUTTIME));
                Assert.IsTrue(serverThread2.Join(TIMEOUTTIME));
                int transferredForServer = inboundChannel.Transferred;
                Assert.IsTrue(transferred > 0, "In " + TIMEOUTTIME + " ms, no communication was sent by the socket.");
                String clientMessage = ToHex(buffer, offset, count);
                String socketMessage = ToHex(serverBuffer, offset, count);
                Assert.AreEqual(clientMessage, socketMessage, "The socket did not send the right message.");
                Assert.AreEqual(count, transferred, "The send method returned the wrong number.");
                Assert.AreEqual(transferred, transferredForServer, "The inbound receive method returned the wrong number.");
            }
            catch (Exception e)
            {
                Assert.Fail("Failed: " + e);
            }

        }

        /// <summary>
        /// Begin/End version of ExerciseSend. Each side's count is read only if its wait handle
        /// signals within 2000 ms, and otherwise stays 0.
        /// </summary>
        [Test]
        public void ExerciseAsynchronousSend()
        {
            byte[] serverBuffer = new byte[count];
            // BeginReceive spins until the invoker's channel has been created from the accepted
            // sockets, so this call can block until the connection is up.
            IAsyncResult serverResult = inboundChannel.BeginReceive(serverBuffer, offset, count);
            IAsyncResult clientResult = channel.BeginSend(buffer, offset, count, callback, this);

            int transferredForServer = 0;

            // WaitOne(2000, false) returns false on timeout. EndSend is then skipped and
            // transferred keeps the zero set in SetUp.
            if (clientResult.AsyncWaitHandle.WaitOne(2000, false))
            {
                transferred = channel.EndSend(clientResult);
            }
            if (serverResult.AsyncWaitHandle.WaitOne(2000, false))
            {
                transferredForServer = inboundChannel.EndReceive(serverResult);
            }


            String clientMessage = ToHex(buffer, offset, count);
            String serverMessage = ToHex(serverBuffer, offset, count);
            Assert.IsTrue(transferred > 0, "In " + TIMEOUTTIME + " ms, no communication was sent by the socket.");
            Assert.IsNotNull(serverMessage, "Nothing was received by the inbound channel.");

            Assert.AreEqual(serverMessage, clientMessage, "The listener did not get the right message.");

            Assert.AreEqual(transferred, transferredForServer, "The inbound send method returned the wrong number.");
        }


        /// <summary>
        /// Begin/End version of ExerciseReceive. Here serverBuffer is the channel's receive buffer
        /// and is compared with the bytes the invoker sent from buffer.
        /// </summary>
        [Test]
        public void ExerciseAsynchronousReceive()
        {
            byte[] serverBuffer = new byte[count];
            int transferredForServer = 0;

            IAsyncResult serverResult = inboundChannel.BeginSend(buffer, offset, count);
            IAsyncResult clientResult = channel.BeginReceive(serverBuffer, offset, count, callback, this);

            if (serverResult.AsyncWaitHandle.WaitOne(2000, false))
            {
                transferredForServer = inboundChannel.EndSend(serverResult);
            }
            if (clientResult.AsyncWaitHandle.WaitOne(2000, false))
            {
                transferred = channel.EndReceive(clientResult);
            }


            // Both strings cover offset to offset+count, the slice the invoker sent.
            String clientMessage = ToHex(buffer, offset, count);
            String serverMessage = ToHex(serverBuffer, offset, count);
            Assert.IsTrue(transferred > 0, "In " + TIMEOUTTIME + " ms, no communication was received by the channel.");
            Assert.IsNotNull(serverMessage, "Nothing was received by the client.");

            Assert.AreEqual(serverMessage, clientMessage, "The listener did not get the right message.");

            Assert.AreEqual(transferred, transferredForServer, "The inbound send method returned the wrong number.");
        }

        /// <summary>
        /// Queues four inbound and four channel operations at once: each side has one receive and
        /// one send pending twice, in opposite directions. The byte counts of both sides are then
        /// summed and compared.
        /// </summary>
        [Test]
        public void ExerciseAsynchronousParallelReceivesWhileSending()
        {
            const int numReceives = 4;
            byte[][] serverBuffer = new byte[numReceives][];

            for (int i = 0; i < numReceives; i++)
                serverBuffer[i] = new byte[count];

            int numSends = 2 * numReceives;
            int transferredForServer = 0;

            IAsyncResult[] results = new IAsyncResult[numSends];

            // Cleared here because this test adds every completed channel operation into it.
            this.transferred = 0;

            // Indices 0 to 3 are inbound operations and 4 to 7 are channel operations. Even
            // indices are receives and odd indices are sends, and the loops below rely on that
            // layout.
            results[0] = inboundChannel.BeginReceive(serverBuffer[0], offset, count);
            results[1] = inboundChannel.BeginSend(buffer, offset, count);
            results[2] = inboundChannel.BeginReceive(serverBuffer[1], offset, count);
            results[3] = inboundChannel.BeginSend(buffer, offset, count);
            results[4] = channel.BeginReceive(serverBuffer[2], offset, count, callback, this);
            results[5] = channel.BeginSend(buffer, offset, count, callback, this);
            results[6] = channel.BeginReceive(serverBuffer[3], offset, count, callback, this);
            results[7] = channel.BeginSend(buffer, offset, count, callback, this);

            // results.Length / 2 is 4, so i takes the values 0 and 2. Each pass waits for send i+1
            // and then receive i on the inbound side.
            for (int i = 0; i < results.Length / 2; i += 2)
            {
                if (results[i + 1].AsyncWaitHandle.WaitOne(TIMEOUTTIME, false))
                {
                    transferredForServer += inboundChannel.EndSend(results[i + 1]);
                }

                if (results[i].AsyncWaitHandle.WaitOne(TIMEOUTTIME, false))
                {
                    transferredForServer += inboundChannel.EndReceive(results[i]);
                }
            }

            // i takes the values 4 and 6, covering the channel's sends 5 and 7 and receives 4 and
            // 6. With count 10 and every operation done, each side totals 40.
            for (int i = results.Length / 2; i < results.Length; i += 2)
            {
                if (results[i + 1].AsyncWaitHandle.WaitOne(TIMEOUTTIME, false))
                {
                    this.transferred += channel.EndSend(results[i + 1]);
                }

                if (results[i].AsyncWaitHandle.WaitOne(TIMEOUTTIME, false))
                {
                    this.transferred += channel.EndReceive(results[i]);
                }
            }


            String clientMessage = ToHex(buffer, offset, count);
            String serverMessage = ToHex(serverBuffer[0], offset, count);
            Assert.IsTrue(transferred > 0, "In " + TIMEOUTTIME + " ms, no communication was received by the channel.");
            Assert.IsNotNull(serverMessage, "Nothing was received by the client.");

            Assert.AreEqual(serverMessage, clientMessage, "The listener did not get the right message.");

            // Each total counts both sends and receives on one end, so the totals match when every
            // operation moved the same number of bytes. Only serverBuffer[0] has its contents
            // checked.
            Assert.AreEqual(transferred, transferredForServer, "The inbound send method returned the wrong number.");
        }

        #endregion

        #region Worker Methods
        /// <summary>
        /// Runs ThreadableSend on a worker thread and gives it TIMEOUTTIME to finish. The result
        /// arrives through transferred and any error through exception.
        /// </summary>
        protected void SendOnChannel()
        {
            Thread clientThread = new Thread(new ThreadStart(ThreadableSend));
            clientThread.Start();
            clientThread.Join(TIMEOUTTIME);
            clientThread.Abort();
        }

        /// <summary>
        /// Like SendOnChannel for ThreadableReceive. An exception from starting, joining or
        /// aborting the thread is stored in exception for TearDown to report.
        /// </summary>
        protected void ReceiveOnChannel()
        {
            try
            {
                Thread clientThread = new Thread(new ThreadStart(ThreadableReceive));
                clientThread.Start();
                clientThread.Join(TIMEOUTTIME);
                clientThread.Abort();
            }
            catch (Exception e)
            {
                exception = e;
            }
        }

        /// Method used to send data on a separate thread
        protected void ThreadableSend()
        {
            // An exception on a worker thread would not fail the test by itself, so it is stored
            // for TearDown.
            try
            {
                transferred = channel.Send(buffer, offset, count);
            }
            catch (Exception e)
            {
                exception = e;
            }
        }

        /// Callback invoked when an asynchronous operation has finished
        public static void TransmissionCompleted(IAsyncResult result)
        {
            ChannelTest buffer = (ChannelTest)result.AsyncState;
        }


        /// Waits until some data has been transferred or the timeout has elapsed
        protected internal void WaitUntilFinished()
        {
            DateTime start = DateTime.Now;
            TimeSpan waitTime = new TimeSpan((long)TIMEOUTTIME * HUNDREDNSPERMS);
            while (transferred <= 0 && DateTime.Now - start < waitTime)
            {
                Thread.Sleep(50);
            }
        }

        /// Method used to receive data on a separate thread
        protected void ThreadableReceive()
        {
            try
            {
                // Writes into whatever array buffer holds at the time; the receive tests swap in a
                // MAXINT-sized array first.
                transferred = channel.Receive(buffer, offset, count);
            }
            catch (Exception e)
            {
                exception = e;
                Console.WriteLine("blarg" + e);
            }
        }


        /// <summary>
        /// Converts a subpart of a byte buffer into a 
        /// human readable string using hex number
        /// </summary>
        /// <param name="buffer">The byte buffer to convert</param>
        /// <param name="offset">The offset to start the conversion at</param>
        /// <param name="count">The length of the buffer subpart to convert</param>
        /// <returns>The converted buffer</returns>
        protected String ToHex(byte[] buffer, int offset, int count)
        {
            // Each byte becomes two uppercase hex digits: bytes 0x0A and 0xFF give "0AFF". A count
            // of 0 gives an empty string, and the slice must lie within buffer.
            StringBuilder sb = new StringBuilder();
            for (int i = offset; i < count + offset; i++)
                sb.Append(buffer[i].ToString("X2"));

            return sb.ToString();
        }
        #endregion
    }
}
