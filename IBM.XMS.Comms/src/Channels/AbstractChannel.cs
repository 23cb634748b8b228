using System;
using System.Collections;
using System.Runtime.Remoting.Messaging;
using Microsoft.Win32.SafeHandles;
using IBM.XMS.Util;

namespace IBM.XMS.Comms.Channels
{
  /// <summary>
  /// Synopsis:
  /// 
  /// The purpose of the AbstractChannel class is to encapsulate the async semantics
  /// for send/receive. Most of the channels we write will follow the same structure
  /// as the SocketBasedChannel... all the code is there to follow the 
  /// Begin/End semantics: we don't really care about anything else. HttpChannels
  /// use the AbstractHttpChannel superclass which extends this class.
  /// </summary>
  internal abstract class AbstractChannel:IChannel, IDisposable
  {
    /// All the code in this class has a trace component
    private static readonly TraceComponent tc = Tr.Register(typeof(AbstractChannel), "XmsComms", "IBM.XMS.NLS.CWSICMessages");

    /// CVS keyword rev
    static AbstractChannel()
    {
      // Logs the file's revision string once, when the class first loads, and only with debug
      // tracing on.
      if (tc.DebugEnabled) Tr.Debug(tc, "@(#) 1.7.1.1 clients/dotnetclient/src/code/Comms/Impl/HttpTunnel/AbstractChannel.cs, netClient, nn200, nn200-L140304 09/08/14 15:10:50", new object[0]);
    }

    /// Our subclasses have to implement these
    public abstract int Send(byte[] buffer, int offset, int count);
    public abstract int Receive(byte[] buffer, int offset, int count);

    /// We need to implement this although we might implement it in another class (e.g. SocketChannel)
    /// Our subclasses have to implement it too.
    public abstract void Dispose();

    /// Internal methods
    protected void ThrowIfDisposed()
    {
      // disposed_ is a counter, not a flag: any nonzero value means Dispose has already run.
      if (disposed_ != 0)
      {
        if (tc.DebugEnabled) Tr.Debug(tc, "GO AWAY. I am disposed.");
        throw new ObjectDisposedException(GetType().FullName);
      }
    }

    /// Protected data
    protected delegate int SendDelegate(byte[] buffer, int offset, int count);
    protected delegate int ReceiveDelegate(byte[] buffer, int offset, int count);
    protected ReceiveDelegate receiveDelegate;
    protected SendDelegate sendDelegate;

    protected int disposed_ = 0;

    /// private data to keep track of things
    private HttpAsyncResult activeSend = null;
    private HttpAsyncResult activeReceive = null;
    private Queue pendingSends = new Queue();
    private Queue pendingReceives = new Queue();

    /// constructor
    protected AbstractChannel()
    {
      // Binds the delegates to the virtual Send and Receive, so BeginInvoke runs the subclass
      // versions on a thread-pool thread.
      receiveDelegate = new ReceiveDelegate(Receive);
      sendDelegate    = new SendDelegate(Send);
    }

    /// sendCompleteCallback
    private void SendCompleteCallback(IAsyncResult ar)
    {
      HttpAsyncResult hr = (HttpAsyncResult)ar.AsyncState;
      // Set is called before the next send starts, so the caller can finish while the next request
      // runs.
      hr.Set();
      lock (pendingSends.SyncRoot)
      {
        if (pendingSends.Count > 0)
        {
          activeSend = (HttpAsyncResult)pendingSends.Dequeue();
          IByteBuffer hackBuffer = activeSend.SendBuffer;
          // Passes Limit minus Position as the count argument, the number of elements queued.
          activeSend.DelegateAsyncResult = sendDelegate.BeginInvoke(hackBuffer.ByteArray, hackBuffer.Position, hackBuffer.Limit - hackBuffer.Position, new AsyncCallback(SendCompleteCallback), activeSend);
        }
        else
          activeSend = null;
      }
    }

    /// receiveCompleteCallback
    private void ReceiveCompleteCallback(IAsyncResult ar)
    {
      HttpAsyncResult hr = (HttpAsyncResult)ar.AsyncState;
      hr.Set();
      lock (pendingReceives.SyncRoot)
      {
        if (pendingReceives.Count > 0)
        {
          activeReceive = (HttpAsyncResult)pendingReceives.Dequeue();
          IByteBuffer hackBuffer = activeReceive.ReceiveBuffer;
          activeReceive.DelegateAsyncResult = receiveDelegate.BeginInvoke(hackBuffer.ByteArray, hackBuffer.Position, hackBuffer.Limit - hackBuffer.Position, new AsyncCallback(ReceiveCompleteCallback), activeReceive);
        }
        else
          activeReceive = null;
      }
    }

    #region IChannel

    /// <summary>
    /// Either starts the send at once, if the channel is idle, or queues it; sends always run in
    /// the order they were begun.
    /// </summary>
    public IAsyncResult BeginSend(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "BeginSend");
      ThrowIfDisposed();
      HttpAsyncResult result = new HttpAsyncResult(callback, state);
      lock (pendingSends.SyncRoot)
      {
        if (activeSend == null)
        {
          // We have no channel activity going on
          activeSend = result;
          result.DelegateAsyncResult = sendDelegate.BeginInvoke(buffer, offset, count, new AsyncCallback(SendCompleteCallback), result);
        }
        else
        {
          // We have some channel activity going on, so save the info and return
          IByteBuffer bb = ByteBufferFactory.Instance.Make(buffer, offset, count);
          result.SendBuffer = bb;
          pendingSends.Enqueue(result);
        }
      }
      if (tc.EntryEnabled) Tr.Exit(tc, "BeginSend");
      return result;
    }

    public int EndSend(IAsyncResult ar)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "EndSend");
      ThrowIfDisposed();
      HttpAsyncResult hr = (HttpAsyncResult)ar;
      AsyncResult sendAsyncResult;
      int sendNum;
      // A completion callback that calls EndSend runs before the handle is signalled, so the wait
      // is skipped once the operation is complete.
      if (!hr.IsCompleted) hr.AsyncWaitHandle.WaitOne();
      lock (pendingSends.SyncRoot)
      {
        // Read under the lock because a queued request gets its DelegateAsyncResult set from the
        // callback thread.
        sendAsyncResult = (AsyncResult)hr.DelegateAsyncResult;
      }
      // EndInvoke rethrows any exception from Send. The wait above also covers queued requests,
      // whose send may not have started when EndSend is called.
      sendNum = ((SendDelegate)sendAsyncResult.AsyncDelegate).EndInvoke(sendAsyncResult);
      if (tc.DebugEnabled) Tr.Debug(tc, "END SEND " + sendNum);
      if (tc.EntryEnabled) Tr.Exit(tc, "EndSend");
      return sendNum;
    }

    /// <summary>
    /// Same serialisation as BeginSend, with its own queue, so a send and a receive can run at the
    /// same time.
    /// </summary>
    public IAsyncResult BeginReceive(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "BeginReceive");
      ThrowIfDisposed();
      HttpAsyncResult result = new HttpAsyncResult(callback, state);
      lock (pendingReceives.SyncRoot)
      {
        if (activeReceive == null)
        {
          // We have no channel activity going on
          activeReceive = result;
          result.DelegateAsyncResult = receiveDelegate.BeginInvoke(buffer, offset, count, new AsyncCallback(ReceiveCompleteCallback), result);
        }
        else
        {
          // We have some channel activity going on, so save the info and return
          IByteBuffer bb = ByteBufferFactory.Instance.Make(buffer, offset, count);
          result.ReceiveBuffer = bb;
          pendingReceives.Enqueue(result);
        }
      }
      if (tc.EntryEnabled) Tr.Exit(tc, "BeginReceive");
      return result;
    }

    public int EndReceive(IAsyncResult ar)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "EndReceive");
      ThrowIfDisposed();
      HttpAsyncResult hr = (HttpAsyncResult)ar;
      AsyncResult receiveAsyncResult;
      int receiveNum;
      if (!hr.IsCompleted) hr.AsyncWaitHandle.WaitOne();
      lock (pendingReceives.SyncRoot)
      {
        receiveAsyncResult = (AsyncResult)hr.DelegateAsyncResult;
      }
      receiveNum = ((ReceiveDelegate)receiveAsyncResult.AsyncDelegate).EndInvoke(receiveAsyncResult);
      if (tc.EntryEnabled) Tr.Exit(tc, "EndReceive");
      return receiveNum;
    }

    public void Close()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Close");
      Dispose();
      if (tc.EntryEnabled) Tr.Exit(tc, "Close");
    }

    public virtual void Restart()
    {
    }

    #endregion
  }
}
