using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using NUnit.Framework;

using IBM.XMS.Util;

namespace IBM.XMS.Comms.Channels.Test
{
  /// <summary>
  /// Provides a blocking method to test that an outbound Connection is able to
  /// communicate by accepting the communication on a socket.
  /// </summary>
  internal class InboundConnectionInvoker
  {
    private int port;
    private Exception exception;

    private volatile bool someCommunicationReceived;
    private volatile bool allCommunicationReceived;
    private volatile bool completed;

    private ISocket listener;
    /// <summary>
    /// Holds one accepted socket per required connection; the array size comes from
    /// NumSocketsRequired in the constructor.
    /// </summary>
    private volatile ISocket[] sockets;
    private volatile int socketIndex;
    private IByteBuffer _buffer;

    private int transferred;

    private TransportChain transport;

    protected IConnection connection;


    private IoCompletionCallback callback = new IoCompletionCallback(TransmissionCompleted);

    /// <summary>
    /// Initialize a new object of this class for a subclass of this class's usage.
    /// </summary>
    /// <param name="portNum">The port number to listen on</param>
    /// <param name="transport">The transport chain in use</param>
    public InboundConnectionInvoker(int portNum, TransportChain transport)
    {
      port = portNum;
      this.transport = transport;
      exception = null;
      // The transport must be set before this line, because NumSocketsRequired reads it.
      sockets = new ISocket[this.NumSocketsRequired];
    }

    /// <summary>
    /// Bind to the endpoint and set up the listener to listen on it.
    /// </summary>
    /// <param name="endPoint">The endpoint to use</param>
    private void Bind(IPEndPoint endPoint)
    {
      listener = CreateSocket(endPoint);

      // TCP should be the default
      listener.Bind(endPoint);
      listener.Blocking = true;
      // -1 leaves the backlog to the socket layer.
      listener.Listen(-1);
    }

    /// <summary>
    /// Binds to the endpoint, then starts listening on it.
    /// </summary>
    /// <param name="endPoint"></param>
    public void Listen(IPEndPoint endPoint)
    {
      Bind(endPoint);

      // One pending accept is posted per required socket, so each incoming connection is accepted
      // by its own callback.
      for(int i = 0; i < NumSocketsRequired; i++)
        ListenOnSocket();
    }

    /// <summary>
    /// Starts listening for a connection on the socket.
    /// </summary>
    private void ListenOnSocket()
    {
      listener.BeginAccept(new AsyncCallback(AcceptCommunication), listener);
    }

    protected virtual ISocket CreateSocket(IPEndPoint endPoint)
    {
      return SocketFactory.CreateSocket(AddressFamily.Unspecified, SocketType.Stream, ProtocolType.Tcp);
    }

    /// <summary> 
    /// Accept comms on a single socket and asserts that it is not null, which
    /// means that communication was received on that socket
    /// by the currently running listener thread.
    /// </summary>
    /// <param name="result">The result of the asynchronous accept.</param>
    public void AcceptCommunication(IAsyncResult result)
    {
      // assert that the server acceptor gets something
      try
      {
        // Set before EndAccept, so a failed accept still counts as some communication for the
        // later diagnostics.
        someCommunicationReceived = true;
        listener = (ISocket)result.AsyncState;

        ISocket sock = listener.EndAccept(result);

        // Accept callbacks can run concurrently, so the slot store and index increment must happen
        // together under the lock.
        bool last;
        lock(this)
        {
          sockets[socketIndex] = sock;
          ++socketIndex;
          last = (socketIndex == NumSocketsRequired);
        }
        Assert.IsNotNull(sock, "The accepted socket is null");

        // Only the callback that fills the last slot builds the inbound connection and releases
        // the spinning transmission threads.
        if(last)
        {
          IChannel serverChannel = CreateInboundChannel(sockets);
          connection = new Connection(serverChannel);
          allCommunicationReceived = true;
        }
      }
      catch(Exception e)
      {
        Console.WriteLine("Accept comms failed: " + e);
        lock(this)
        {
          exception = e;
        }
      }
    }

    protected IChannel CreateInboundChannel(ISocket[] sockets)
    {
      IChannel inboundChannel = null;
      // Transports other than HTTP have a single socket, which is the channel itself.
      if(NumSocketsRequired == 1)
        return new SocketBasedChannel(sockets[0]);
      // The first accepted socket becomes the first channel argument; accept order decides which
      // client socket plays which role.
      SocketBasedChannel ckim = new SocketBasedChannel(sockets[0]);
      SocketBasedChannel ri = new SocketBasedChannel(sockets[1]);
      InboundHttpChannel rhtc = new InboundHttpChannel(ckim, ri);

      inboundChannel = new InboundHttpTunnelChannel(rhtc);
      return inboundChannel;
    }

    /// <summary>
    /// Obtains the most recent exception.
    /// </summary>
    public Exception CaughtException
    {
      get
      {
        // Blocks up to 5 seconds, and may replace a null exception with an assertion describing
        // what did not arrive.
        WaitUntilFinished();
        return exception;
      }
    }

    /// <summary>
    /// Gets the number of transferred bytes.
    /// </summary>
    public int Transferred
    {
      get
      {
        WaitUntilFinished();
        return transferred;
      }
    }

    /// <summary>
    /// Start a new instance of AsyncSend in its own thread.
    /// </summary>
    /// <param name="buffer">Byte buffer with message to send</param>
    /// <returns></returns>
    public Thread Send(IByteBuffer buffer)
    {
      _buffer = buffer;
      TransmissionThread tt = new TransmissionThread(this, buffer);
      Thread ret = new Thread(new ThreadStart(tt.AsyncSend));
      ret.SetApartmentState(ApartmentState.MTA);
      ret.Start();
      return ret;
    }

    public Thread Receive(IByteBuffer buffer)
    {
      _buffer = buffer;
      TransmissionThread tt = new TransmissionThread(this, buffer);
      Thread ret = new Thread(new ThreadStart(tt.AsyncReceive));
      ret.SetApartmentState(ApartmentState.MTA);
      ret.Start();
      return ret;
    }

    public void Dispose()
    {
      foreach(ISocket sock in sockets)
        if(sock != null) sock.Dispose();
    }

    /// <summary>
    /// Blocks up to 5 seconds or until the data transfer has finished.
    /// </summary>
    private void WaitUntilFinished()
    {
      DateTime start = DateTime.Now;
      TimeSpan waitTime = new TimeSpan(50000000);

      // Stops waiting when the transfer completes, when the count goes negative, or after 5
      // seconds.
      while(!completed && transferred >= 0 && DateTime.Now - start < waitTime)
        Thread.Sleep(50);

      lock(this)
      {

        // Only the first problem found is kept; an exception already recorded is never
        // overwritten.
        if(!this.someCommunicationReceived && exception == null)
          exception = new AssertionException("No communication was received by the HTTP listener, even though it waited " + waitTime.Seconds + " seconds.");

        if(!this.allCommunicationReceived)
        {
          if(exception == null)
            exception = new AssertionException(
              "Communication was received on too few sockets by the HTTP listener, even though it waited " + waitTime.Seconds + " seconds.");
        }
        else if(!this.completed)
        {
          if(exception == null)
            exception = new AssertionException(
              "Some sort of communication was received " + "   by the HTTP " +
              "   listener, but the test did not have " + "   time to " +
              "   decide if it was valid. " + "   It may be that the" +
              " communication never terminated." +
              " (The test waited " + waitTime.Seconds + " seconds.)");

        }
      }
    }

    public int NumSocketsRequired
    {
      get
      {
        TransportChain chain = this.transport;

        // The HTTP transport uses two sockets; every other transport uses one.
        if(chain == TransportChain.HTTP)
          return 2;

        return 1;
      }
    }

    public void Close()
    {
      connection.Close();
    }

    public static void TransmissionCompleted(Int32 bytesTransferred, Exception ex, Object result)
    {
      InboundConnectionInvoker thisobj = (InboundConnectionInvoker)result;

      // Stores the latest count only, not a running total; completed is set only for error-free
      // completions.
      thisobj.transferred = bytesTransferred;

      if(ex != null)
      {
        thisobj.exception = ex;
        Console.WriteLine("inbound transmission completed. problem: " + ex);
      }
      else
        thisobj.completed = true;
    }

    private class TransmissionThread
    {
      private IByteBuffer _buffer;
      private InboundConnectionInvoker connectionInvoker;

      internal TransmissionThread(InboundConnectionInvoker invoker, IByteBuffer buffer)
      {
        this.connectionInvoker = invoker;
        _buffer = buffer;
      }

      internal void AsyncSend()
      {
        // Spins until every required socket is accepted, since connection is null before then.
        do
        {
        } while(!(connectionInvoker.allCommunicationReceived));

        try
        {
          connectionInvoker.connection.Send(_buffer, connectionInvoker, connectionInvoker.callback);
        }
        catch(Exception e)
        {
          connectionInvoker.exception = e;
        }
      }

      internal void AsyncReceive()
      {
        do
        {
        } while(!(connectionInvoker.allCommunicationReceived));

        try
        {
          connectionInvoker.connection.Receive(_buffer, connectionInvoker, true, connectionInvoker.callback);
        }
        catch(Exception e)
        {
          Console.WriteLine("grrr" + e);
          connectionInvoker.exception = e;
        }
      }
    }
  }
}
