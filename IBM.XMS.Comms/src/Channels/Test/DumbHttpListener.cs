using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using NUnit.Framework;

using IBM.XMS.Util;
using IBM.XMS.Util.Test;

namespace IBM.XMS.Comms.Channels.Test
{
  /// <summary>
  /// Dump out an HTTP response.
  /// (This was meaningful before the inbound Http channel was implemented.)
  /// Just use the inbound one now.
  /// </summary>
  [TestFixture]
  public class DumbHttpListener
  {
    private int port;
    private Exception exception;
    private bool communicationReceived;
    private bool completed;

    private ISocket listener;
    private ISocket socket;

    private HttpProcessor processor;

    /// <summary>
    /// Initialize a new object of this class using the specified port.
    /// </summary>
    /// <param name="port">The port number on which the listener listens.</param>
    public DumbHttpListener(int port)
    {
      this.port = port;
    }

    /// <summary>
    /// Start listening on this thread.
    /// </summary>
    public void Listen()
    {
      exception = null;
      listener = SocketFactory.CreateSocket(AddressFamily.Unspecified, SocketType.Stream, ProtocolType.Tcp);
      IPAddress addr = IPAddress.Loopback;
      IPEndPoint endPoint = new IPEndPoint(addr, port);

      // TCP should be the default
      listener.Bind(endPoint);
      listener.Blocking = true;
      // -1 leaves the backlog to the socket layer.
      listener.Listen(-1);
      Console.WriteLine("listening on " + "   port " + port);
      // Only one accept is posted, so this listener serves a single connection.
      listener.BeginAccept(new AsyncCallback(Receive), listener);
    }

    /// <summary>
    /// Accept and read a message from a single socket and asserts that it is not null, which
    /// means that communication was received on that socket by the currently running listener thread.
    /// </summary>
    /// <param name="result">The result of the asynchronous accept.</param>
    public void Receive(IAsyncResult result)
    {
      try
      // assert that the server acceptor gets something
      {
        listener = (ISocket) result.AsyncState;
        Console.WriteLine("got one!");
        // Set before EndAccept, so a failed accept still counts as communication received.
        this.communicationReceived = true;

        Console.WriteLine("said    we got one!");
        socket = listener.EndAccept(result);
        Assert.IsNotNull(socket, "The accepted socket is null");
        
        if(socket != null)
        {
          processor = new HttpProcessor(socket);
          processor.process();
        }
        // Reached only if process returns without throwing.
        this.completed = true;
      }
      catch(Exception e) {
        lock(this) {
          exception = e;
        }
      } finally {
          // Runs on every path, so the listener stops after this one connection.
          CloseEverything();
      }
    }

    private void CloseEverything()
    {
      if(this.listener != null) {
        if(this.listener.Connected)
          this.listener.Shutdown(SocketShutdown.Both);

        this.listener.Close();
      }

      if(this.socket != null) {
        if(this.socket.Connected)
          this.socket.Shutdown(SocketShutdown.Both);

        this.socket.Close();
      }
    }

    /// <summary>
    /// Wait until the receive has completed or up to 5 seconds, and get the most
    /// recently caught exception.
    /// </summary>
    public Exception CaughtException
    {
      get {
        WaitUntilFinished();

        return exception;
      }
    }

    public byte[] BytesReceived
    {
      get
      {
        WaitUntilFinished();

        // Null when no connection was accepted; otherwise the body of the last POST, or null if no
        // POST was answered.
        if(this.processor != null)
          return this.processor.bytesRead;
        else
          return null;
      }
    }

    public byte[] BytesSent
    {
      get
      {
        WaitUntilFinished();

        if(this.processor != null)
          return this.processor.bytesSent;
        else
          return null;
      }
    }


    /// <summary>
    /// Blocks up to 5 seconds or until the data transfer has finished.
    /// </summary>
    private void WaitUntilFinished()
    {
      DateTime start = DateTime.Now;
      // 50000000 ticks of 100 ns is 5 seconds.
      TimeSpan waitTime = new TimeSpan(50000000);

      while(!completed && exception == null && DateTime.Now - start < waitTime)
        Thread.Sleep(50);

      lock(this)
      {

        if(!this.communicationReceived)
        {
          if(exception == null)
            exception = new AssertionException(
              "No communication was received by the HTTP"
              + " listener, even though it waited " + waitTime.Seconds
              + " seconds.");
        }
        else if(!this.completed)
        {
          Console.WriteLine("about to "
            + "   try "
            + "   leave the thing");
          if(exception == null) exception = new AssertionException(
              "Some sort of communication was received "
              + "   by the HTTP "
              + "   listener, but the test did not have "
              + "   time to "
              + "   decide if it was valid. "
              + "   It may be that the communication never terminated. "
              + "(The test waited " + waitTime.Seconds + " seconds.)");
        }
      }
      // Closes the sockets even if the wait timed out, so a stuck connection cannot hold the port.
      CloseEverything();
    }
  }
}
