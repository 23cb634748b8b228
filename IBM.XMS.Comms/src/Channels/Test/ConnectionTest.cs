using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using IBM.XMS.Util;

using NUnit.Framework;
using IBM.XMS.Util.Test;

namespace IBM.XMS.Comms.Channels.Test
{
  /// <summary>
  /// Test the Connection class.
  /// 
  /// </summary>
  [TestFixture]
  public class ConnectionTest
  {
    /// <summary>
    /// TIMEOUTTIME is in milliseconds and bounds every thread join and event wait in the tests; the
    /// busy-wait helpers use their own fixed 5 second span instead.
    /// </summary>
    internal const int TIMEOUTTIME = 5000;    //ms
    /// <summary>
    /// One millisecond is 10000 ticks of 100 ns, the unit TimeSpan and DateTime count in.
    /// </summary>
    internal const int HUNDREDNSPERMS = 10000;

    protected const int MAXINT = 32000;

    protected Random rand;
    protected IPAddress addr;
    protected int portNum;
    protected int msgCount = 0;
    /// <summary>
    /// The buffer and the counters are volatile because the completion callback writes them on an
    /// I/O thread while the test thread polls them.
    /// </summary>
    protected volatile IByteBuffer buffer;
    protected volatile int offset;
    protected volatile int count;
    protected volatile int transferred;
    protected String s;

    protected IPEndPoint endPoint;

    private Connection connection;
    internal InboundConnectionInvoker inboundConnection;
    private TransportChain transport;

    protected volatile Exception exception;

    /// <summary>
    /// The callback is static and finds this fixture through the state object passed to Send or
    /// Receive, so every call must pass this as the state argument.
    /// </summary>
    private IoCompletionCallback callback = new IoCompletionCallback(TransmissionCompleted);
    /// <summary>
    /// Set only once the running byte total reaches numBytesToTransfer, so a test waiting on it
    /// sees all expected bytes or times out.
    /// </summary>
    private AutoResetEvent resetEvent = new AutoResetEvent(false);
    private int numBytesTransferred = 0;
    private int numBytesToTransfer = 0;

    /// <summary>
    /// Set up for the test case.
    /// </summary>
    [SetUp]
    public virtual void SetUp()
    {
      // Reset per test so an exception, byte total or signalled event left by a previous test
      // cannot satisfy or fail this one.
      exception = null;
      transferred = 0;
      numBytesToTransfer = 0;
      numBytesTransferred = 0;

      resetEvent.Reset();

      try
      {
        rand = new Random();

        addr = IPAddress.Loopback;
        // A random port lowers the chance of colliding with a listener that a previous test has
        // not yet released.
        portNum = RandomObjectGenerator.RandomPortNumber(rand);
        offset = 0;
        s = "start" + RandomObjectGenerator.RandomString(rand);
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(s);
        // make it a bit shorter, but make sure we send something
        count = rand.Next(System.Text.Encoding.UTF8.GetByteCount(s) - 4) + 4;
        buffer = ByteBufferFactory.Instance.Make(bytes, 0, count);

        endPoint = new IPEndPoint(IPAddress.Loopback, portNum);

        transport = TransportChain.HTTP;

        // The inbound side must be listening before CreateConnection, because the outbound channel
        // connects to this endpoint.
        CreateInboundConnectionInvoker();

        inboundConnection.Listen(endPoint);

        CreateConnection();
      }
      catch (Exception e)
      {
        Assert.Fail("Could not set up: " + e);
      }
    }

    /// <summary>
    /// Creates a fresh connection on the current endpoint.
    /// </summary>
    protected void CreateConnection()
    {
      // The HTTP transport makes the inbound side expect two accepted sockets before it builds its
      // connection.
      ConnectionTarget t = new ConnectionTarget(endPoint, transport);
      SocketChannelFactory sockchannel = new SocketChannelFactory(t);
      HttpChannelFactory httpc = new HttpChannelFactory(sockchannel);

      // The channel stack is socket, then HTTP, then HTTP tunnel; the inbound side builds the
      // matching inbound stack over its two sockets.
      HttpTunnelChannelFactory httptc = new HttpTunnelChannelFactory(httpc);
      IChannel channel = httptc.CreateChannel();
      connection = new Connection(channel);
    }

    /// <summary>
    /// Creates a new Inbound Connection Invoker class, overridable by test
    /// subclasses who want to create extended versions of it.
    /// </summary>
    protected void CreateInboundConnectionInvoker()
    {
      inboundConnection = new InboundConnectionInvoker(portNum, transport);
    }

    /// <summary>
    /// Tear down after the test case.
    /// </summary>
    [TearDown]
    public virtual void TearDown()
    {
      try
      {
        // Disposing the client first closes its sockets so the inbound side's pending reads end
        // before its sockets are disposed.
        if (connection != null)
          connection.Dispose();
        if (inboundConnection != null)
          inboundConnection.Dispose();
      }
      catch (Exception e)
      {
        Assert.Fail("Could not tear down: " + e);
      }
      // Exceptions caught on callback threads cannot fail the test there, so they are stored and
      // reported here.
      if (exception != null)
        Assert.Fail("An exception occurred on a thread: " + exception.StackTrace);
    }

    /// <summary>
    /// Test out the connection's send method.
    /// 1. Create a listening socket.
    /// 2. Invoke the connection's send method.
    /// 3. Receive the sent data on the listening socket.
    /// 4. Assert they are the same.
    /// </summary>
    [Test]
    public void ExerciseSend()
    {
      byte[] bytes = null;
      
      try
      {
        bytes = new Byte[count];
        IByteBuffer recvBuf = ByteBufferFactory.Instance.Make(bytes);
        // The event fires only when the callback totals exactly this many bytes; a short or split
        // send leaves it unsignalled and the wait fails.
        numBytesToTransfer = count;
        Thread thread = inboundConnection.Receive(recvBuf);

        connection.Send(buffer, this, callback);

        // Joining the receiver thread only proves it issued the receive; the event wait confirms
        // the send callback reported all bytes.
        Assert.IsTrue(thread.Join(TIMEOUTTIME));
        Assert.IsTrue(resetEvent.WaitOne(TIMEOUTTIME, false));

        // Transferred blocks up to 5 seconds until the inbound callback completes, and records a
        // failure if it never does.
        int inboundTransferred = inboundConnection.Transferred;

        Assert.IsTrue(transferred > 0, "In " + TIMEOUTTIME +" ms, no communication was sent by the connection.");
        Assert.AreEqual(count, transferred, "The send method returned the wrong number.");
        Assert.AreEqual(transferred, inboundTransferred, "The inbound receive method returned the wrong number.");
      }
      catch (Exception e)
      {
        Assert.Fail("Failed: " + e);
      }
    }

    /// <summary>
    /// Test out the connection's receive method.
    /// 1. Create a client connection.
    /// 2. Create a server socket.
    /// 3. Invoke connection's send to send a message, and
    ///    invoke the client connections receive method to get the message.
    /// 4. Assert they are the same.
    /// </summary>
    [Test]
    public void ExerciseReceive()
    {
      byte[] bytes = null;

      try
      {
        bytes = new byte[count];
        IByteBuffer recvBuf = ByteBufferFactory.Instance.Make(bytes);
        numBytesToTransfer = count;
        Thread thread = inboundConnection.Send(recvBuf);

        connection.Receive(buffer, this, true, callback);

        Assert.IsTrue(thread.Join(TIMEOUTTIME));
        Assert.IsTrue(resetEvent.WaitOne(TIMEOUTTIME, false));
        // The last callback may set the event before transferred is visible, so this polls briefly
        // for a positive count.
        WaitUntilFinished();

        int inboundTransferred = inboundConnection.Transferred;

        Assert.IsTrue(transferred > 0, "In " + TIMEOUTTIME + " ms, no communication was received by the connection.");
        Assert.AreEqual(count, transferred, "The receive method returned the wrong number.");
        Assert.AreEqual(transferred, inboundTransferred, "The inbound send method returned the wrong number.");
      }
      catch (Exception e)
      {
        Assert.Fail("Failed: " + e);
      }
    }

    /// <summary>
    /// Test out the connection's send method.
    /// 1. Create a client connection.
    /// 2. Create a server socket.
    /// 3. Invoke connection's send method twice to
    ///    send a the same message twice, and
    ///    invoke the inbound connection's receive method twice to
    ///    get the messages.
    /// 4. Assert they were sent and received the right number of times, not more.
    /// </summary>
    [Test]
    public void ExerciseMultithreadedSend()
    {
      try
      {
        String s = RandomObjectGenerator.RandomString(rand);
        String s2 = RandomObjectGenerator.RandomString(rand);
        // s2 is overwritten with s, so both sends carry identical bytes and the content checks do
        // not depend on which receive gets which message.
        s2 = s;
        byte[] b1 = System.Text.Encoding.UTF8.GetBytes(s);
        byte[] b2 = System.Text.Encoding.UTF8.GetBytes(s2);
        int maxLen = Math.Max(b1.Length, b2.Length);
        IByteBuffer sendbuf1 = ByteBufferFactory.Instance.Make(b1);
        IByteBuffer sendbuf2 = ByteBufferFactory.Instance.Make(b2);

        IByteBuffer recvBuf1 = ByteBufferFactory.Instance.Make(new byte[b1.Length]);
        // The second receive buffer is four times the longest message so it can hold both messages
        // if they arrive coalesced in one read.
        IByteBuffer recvBuf2 = ByteBufferFactory.Instance.Make(new byte[maxLen * 4]);

        // Both sends complete through the same callback, so the event waits for the sum of both
        // lengths.
        numBytesToTransfer = b1.Length + b2.Length;

        // Sends are issued before the receives start; the receiver threads spin until the inbound
        // side has accepted both sockets.
        connection.Send(sendbuf1, this, callback);
        connection.Send(sendbuf2, this, callback);
        Thread thread1 = inboundConnection.Receive(recvBuf1);
        Thread thread2 = inboundConnection.Receive(recvBuf2);

        Assert.IsTrue(thread1.Join(TIMEOUTTIME));
        Assert.IsTrue(thread2.Join(TIMEOUTTIME));
        Assert.IsTrue(resetEvent.WaitOne(TIMEOUTTIME, false));
        WaitUntilFinished();

        int inboundTransferred = inboundConnection.Transferred;

        Assert.IsTrue(transferred > 0, "In " + TIMEOUTTIME + " ms, no communication was sent by the connection.");
        Assert.IsTrue(inboundTransferred > 0, "In " + TIMEOUTTIME + " ms, no communication was received by the inbound connection.");
        String sentString1 = ToHex(sendbuf1.ByteArray, 0, b1.Length);
        String receivedString1 = ToHex(recvBuf1.ByteArray, 0, b1.Length);
        String sentString2 = ToHex(sendbuf2.ByteArray, 0, b2.Length);
        String receivedString2 = ToHex(recvBuf2.ByteArray, 0, b2.Length);

        // Hex strings starting with "000" suggest untouched zeroed buffers; failing only when both
        // match allows one message to be legitimately zero-led.
        Assert.IsFalse(sentString1.StartsWith("000") && sentString2.StartsWith("000"), "sentString1 is "
          + sentString1 + " and sentString2 is " + sentString2);
        Assert.IsFalse(receivedString1.StartsWith("000") && receivedString2.StartsWith("000"), "receivedString1 is "
          + receivedString1 + " and receivedString2 is " + receivedString2);
        // Either buffer may hold a given message depending on arrival order, so each check accepts
        // a match in either receive buffer.
        Assert.IsTrue(receivedString1.StartsWith(sentString1) || receivedString2.StartsWith(sentString2), "The connection did not receive the right message on the first send. (Compared to both strings and their combination.)");
        Assert.IsTrue(receivedString1.EndsWith(sentString1) || receivedString2.EndsWith(sentString2), "The connection did not receive the right message on the second send. (Compared to both strings and their combination.)");
      }
      catch (Exception e)
      {
        Assert.Fail("Failed: " + e);
      }
    }

    /// <summary>
    /// Test out the connection's receive method.
    /// 1. Create a client connection.
    /// 2. Create a server socket.
    /// 3. Invoke connection's send method twice to
    ///    send a the same message twice, and
    ///    invoke the client connections receive method twice to
    ///    get the messages.
    /// 4. Assert they were sent and received the right number of times, not more.
    /// </summary>
    [Test]
    public void ExerciseMultithreadedReceive()
    {
      try
      {
        String s = RandomObjectGenerator.RandomString(rand);
        String s2 = s;
        byte[] b1 = System.Text.Encoding.UTF8.GetBytes(s);
        byte[] b2 = System.Text.Encoding.UTF8.GetBytes(s2);
        int maxLen = Math.Max(b1.Length, b2.Length);
        IByteBuffer sendbuf1 = ByteBufferFactory.Instance.Make(b1);
        IByteBuffer sendbuf2 = ByteBufferFactory.Instance.Make(b2);

        IByteBuffer recvBuf1 = ByteBufferFactory.Instance.Make(new byte[b1.Length]);
        IByteBuffer recvBuf2 = ByteBufferFactory.Instance.Make(new byte[maxLen * 4]);

        numBytesToTransfer = b1.Length + b2.Length;

        // The inbound sends start first but block until both sockets are accepted, so the client
        // receives below are usually posted before data arrives.
        Thread thread1 = inboundConnection.Send(sendbuf1);
        Thread thread2 = inboundConnection.Send(sendbuf2);
        connection.Receive(recvBuf1, this, true, callback);
        connection.Receive(recvBuf2, this, true, callback);

        Assert.IsTrue(thread1.Join(TIMEOUTTIME));
        Assert.IsTrue(thread2.Join(TIMEOUTTIME));
        Assert.IsTrue(resetEvent.WaitOne(TIMEOUTTIME, false));
        WaitUntilFinished();

        int inboundTransferred = inboundConnection.Transferred;

        Assert.IsTrue(transferred > 0, "In " + TIMEOUTTIME + " ms, no communication was received by the connection.");
        Assert.IsTrue(inboundTransferred > 0, "In " + TIMEOUTTIME + " ms, no communication was sent by the inbound connection.");
        String sentString1 = ToHex(sendbuf1.ByteArray, 0, b1.Length);
        String receivedString1 = ToHex(recvBuf1.ByteArray, 0, b1.Length);
        String sentString2 = ToHex(sendbuf2.ByteArray, 0, b2.Length);
        String receivedString2 = ToHex(recvBuf2.ByteArray, 0, b2.Length);
        Assert.IsFalse(sentString1.StartsWith("000") && sentString2.StartsWith("000"), "sentString1 is "
          + sentString1 + " and sentString2 is " + sentString2);
        Assert.IsFalse(receivedString1.StartsWith("000") && receivedString2.StartsWith("000"), "receivedString1 is "
          + receivedString1 + " and receivedString2 is " + receivedString2);
        Assert.IsTrue(receivedString1.StartsWith(sentString1) || receivedString2.StartsWith(sentString2), "The connection did not receive the right message on the first send. (Compared to both strings.)");
        Assert.IsTrue(receivedString1.EndsWith(sentString1) || receivedString2.EndsWith(sentString2), "The connection did not receive the right message on the second send. (Compared to both strings.)");
      }
      catch (Exception e)
      {
        Assert.Fail("Failed: " + e);
      }
    }

    /// <summary>
    /// Over TCP the inbound side has a single socket, and a send on a plain socket connection
    /// reaches it.
    /// </summary>
    [Test]
    public void ExerciseSendOverTcp()
    {
      int tcpPort = RandomObjectGenerator.RandomPortNumber(rand);
      IPEndPoint tcpEndPoint = new IPEndPoint(IPAddress.Loopback, tcpPort);
      InboundConnectionInvoker tcpInbound = new InboundConnectionInvoker(tcpPort, TransportChain.TCP);
      tcpInbound.Listen(tcpEndPoint);
      Connection tcpConnection = new Connection(
        new SocketChannelFactory(new ConnectionTarget(tcpEndPoint, TransportChain.TCP)).CreateChannel());
      try
      {
        numBytesToTransfer = count;
        Thread thread = tcpInbound.Receive(ByteBufferFactory.Instance.Make(new byte[count]));

        tcpConnection.Send(buffer, this, callback);

        Assert.IsTrue(thread.Join(TIMEOUTTIME), "The inbound connection was never created.");
        Assert.IsTrue(resetEvent.WaitOne(TIMEOUTTIME, false));
        Assert.AreEqual(count, tcpInbound.Transferred, "The inbound receive method returned the wrong number.");
      }
      finally
      {
        tcpConnection.Dispose();
        tcpInbound.Dispose();
      }
    }

    /// <summary>
    /// Runs on an I/O thread: it adds to the running total and signals when the expected total is
    /// reached, and stores any error for TearDown.
    /// </summary>
    public static void TransmissionCompleted(int bytesTransferred, Exception ex, Object result)
    {
      ConnectionTest thisobj = (ConnectionTest) result;

      thisobj.transferred = bytesTransferred;
      thisobj.numBytesTransferred += bytesTransferred;

      if(thisobj.numBytesTransferred == thisobj.numBytesToTransfer)
        thisobj.resetEvent.Set();

      if(ex != null)
      {
        thisobj.exception = ex;
        Console.WriteLine("blarg" + ex);
      }

    }

    /// <summary>
    /// Wait up to 5 seconds for a receive or send to complete.
    /// </summary>
    protected void WaitUntilFinished()
    {
      DateTime start = DateTime.Now;
      // 50000000 ticks of 100 ns is 5 seconds.
      TimeSpan waitTime = new TimeSpan(50000000);

      // Returns as soon as any bytes are recorded, or after 5 seconds; it does not check that the
      // full count arrived.
      while(transferred <= 0 && DateTime.Now - start < waitTime)
        Thread.Sleep(50);
    }

    protected String ToHex(byte[] buffer, int offset, int count)
    {
      StringBuilder ret = new StringBuilder();

      // Each byte becomes two uppercase hex digits, so a result for count bytes has length 2 *
      // count; for bytes 0x0A 0xFF it is "0AFF".
      for(int i = offset; i < count + offset; i++)
          ret.Append(buffer[i].ToString("X2"));

      return ret.ToString();
    }
  }
}
