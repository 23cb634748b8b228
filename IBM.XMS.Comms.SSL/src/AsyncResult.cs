using System;
using System.Net.Sockets;
using System.Threading;
using IBM.XMS.Util;


namespace IBM.XMS.Comms.SSL
{
	/// <summary>
	/// Tracks the state of an asynchronous socket operation
	/// </summary>
  internal class AsyncResult : IAsyncResult
  {
    /// <summary>
    /// Stores any user state information associated with this
    /// operation
    /// </summary>
    private object state = null;

    /// <summary>
    /// An event object that can be used to wait for an operation to complete
    /// </summary>
    private AutoResetEvent resetEvent = new AutoResetEvent(false);

    /// <summary>
    /// Any exception that occurred during the operation
    /// </summary>
    private Exception exception = null;
    
    /// <summary>
    /// Was the operation completed synchronously
    /// </summary>
    private bool completedSynchronously = false;
    
    /// <summary>
    /// Is the operation complete
    /// </summary>
    private bool isCompleted = false;

    /// <summary>
    /// Callback for client
    /// </summary>
    private AsyncCallback callback;

    /// <summary>
    /// Result of accept
    /// </summary>
    private Socket acceptedSocket;

    /// <summary>
    /// User requested receive bytes
    /// </summary>
    private int bytesReceived;

    /// <summary>
    /// User requested send bytes
    /// </summary>
    private int bytesSent;

    /// <summary>
    /// Total bytes sent during a send
    /// </summary>
    private int bytesTotalUserDataToSend;

    /// <summary>
    /// Number of times we had to send down the pipe, to complete
    /// a user's request
    /// </summary>
    private int sendCount;

    /// <summary>
    /// Caller supplied receive buffer (may not be second array element)
    /// </summary>
    private IByteBuffer callersReceiveBuffer;

    /// <summary>
    /// Our internal receive buffer
    /// </summary>
    private IByteBuffer receiveBuffer;

    /// <summary>
    /// Receive was non-blocking
    /// </summary>
    private SocketFlags receiveFlags;

    /// <summary>
    /// Constructs an AsyncResult object
    /// </summary>
    /// <param name="callback"></param>
    /// <param name="state"></param>
    internal AsyncResult(AsyncCallback callback, object state)
    {
      this.callback = callback;
      this.state = state;
    }

    /// <summary>
    /// Gets/sets accepted Socket
    /// </summary>
    internal Socket AcceptedSocket
    {
      get 
      {
        return acceptedSocket;
      }

      set 
      {
        acceptedSocket = value;
      }
    }

    /// <summary>
    /// Gets/sets the bytes received count.
    /// </summary>
    internal int BytesReceived
    {
      get 
      {
        return bytesReceived;
      }

      set 
      {
        bytesReceived = value;
      }
    }
    
    /// <summary>
    /// Gets/sets the bytes sent count.
    /// </summary>
    internal int BytesSent
    {
      get 
      {
        return bytesSent;
      }

      set 
      {
        bytesSent = value;
      }
    }

    /// <summary>
    /// Gets/sets the total number of bytes of data the user is requesting
    /// to be sent.
    /// Note that we need this variable, as BytesSent is modified by our
    /// callback processing, and we could have sent 8K of 16K bytes. 
    /// It still needs to seem to the user as if they'd requested 16K. 
    /// </summary>
    internal int BytesTotalUserDataToSend
    {
      get 
      {
        return bytesTotalUserDataToSend;
      }

      set 
      {
        bytesTotalUserDataToSend = value;
      }
    }

    /// <summary>
    /// Gets/sets the Exception in AsyncResult.
    /// </summary>
    internal Exception Exception
    {
      get 
      {
        return exception;
      }

      set 
      {
        exception = value;
      }
    }

    /// <summary>
    /// Gets/sets the number of times we had to send down the pipe
    /// to do what the user requested in their send call. 
    /// </summary>
    internal int SendCount
    {
      get 
      {
        return sendCount;
      }

      set 
      {
        sendCount = value;
      }
    }

    /// <summary>
    /// Gets/sets our internal receive buffer byte buffer object
    /// </summary>
    internal IByteBuffer ReceiveBuffer
    {
      get 
      {
        return receiveBuffer;
      }

      set 
      {
        receiveBuffer = value;
      }
    }
    
    /// <summary>
    /// Gets/sets the caller's receive buffer byte buffer object
    /// </summary>
    internal IByteBuffer CallersReceiveBuffer
    {
      get 
      {
        return callersReceiveBuffer;
      }

      set 
      {
        callersReceiveBuffer = value;
      }
    }

    /// <summary>
    /// Gets/sets the receive flags
    /// </summary>
    internal SocketFlags ReceiveFlags
    {
      get 
      {
        return receiveFlags;
      }

      set 
      {
        receiveFlags = value;
      }
    }

    /// <summary>
    /// Gets the user state for the operation
    /// </summary>
    public object AsyncState
    {
      get 
      {
        return state;
      }
    }
    
    /// <summary>
    /// Gets a handle on which to wait for the operation to complete
    /// </summary>
    public WaitHandle AsyncWaitHandle
    {
      get 
      {
        return resetEvent;
      }
    }
    
    /// <summary>
    /// Tells if the operation was completed synchronously
    /// </summary>
    public bool CompletedSynchronously
    {
      get 
      {
        return completedSynchronously;
      }
    }

    /// <summary>
    /// Tells if the operation has completed
    /// </summary>
    public bool IsCompleted
    {
      get 
      {
        return isCompleted;
      }
    }

    /// <summary>
    /// Waits for the operation to complete
    /// </summary>
    /// <returns></returns>
    public bool WaitOne()
    {
      return resetEvent.WaitOne();
    }

    /// <summary>
    /// Signals that the operation has been completed
    /// </summary>
    /// <returns></returns>
    public bool Set()
    {
      isCompleted = true;

      if (this.callback != null)
      {
        this.callback(this);
      }

      return resetEvent.Set();
    }

  }
}
