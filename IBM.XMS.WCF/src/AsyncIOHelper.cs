using System;
using System.Collections;
using System.ServiceModel;
using System.Threading;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Collections.Generic;

namespace IBM.XMS.WCF
{
  /// <summary>
  /// A class to help with the implementation of the 'IAsyncResult' pattern.
  /// The application (i.e. 'SoapJmsIbmTransport' binding element) creates an instance
  /// of this class and begins requests, passing the operation to invoke (in 'asyncOp'), a value
  /// for the 'asyncOpParam' argument and the desired mode (i.e. either 'Sequential' or
  /// 'Concurrent'). Sequential requests are queued until the worker thread picks them up,
  /// concurrent requests are run on the thread pool, and 'CallerThread' requests are run on the
  /// thread that begins them. 'OnExecuteRequest' invokes the necessary operation before returning.
  /// </summary>
  public class AsyncIOHelper
  {
    private static readonly TraceHelper trace_ = new TraceHelper(typeof(AsyncIOHelper));
    /// <summary>
    /// Moves forward only: Uninitialised, Open, Closing, Closed. Open is only allowed from
    /// Uninitialised, so a closed helper cannot be reopened.
    /// </summary>
    enum IOState { Uninitialised = 0, Open, Closing, Closed };

    public enum RunMode { Sequential = 0, Concurrent, CallerThread };
    
    private IOState state_ = IOState.Uninitialised;

    // Provide the ability to wait for active requests to complete before closing
    // the IOHelper object.
    private AsyncResult closeWaitAsyncResult_ = null;

    // Mutex for protecting the various streams of work and active requests
    private object thisLock_ = new Object();

    // The maximum number of concurrent thread pool threads that can be used
    // to perform asynchronous send operations. By default, this value is 16.
    internal int maxConcurrentCalls_ = XmsDefaults.MaxConcurrentCalls;

    // An event to wake up the worker thread
    private AutoResetEvent newWorkItemEvent_ = new AutoResetEvent(false);

    /// <summary>
    /// Set by the worker thread after it closes the event, so CloseInternal does not signal a
    /// closed event.
    /// </summary>
    private bool newWorkItemEventDisposed_ = false;

    // ID (i.e. AsyncTimedResult.UniqueID) --> status of the
    // active request
    private Hashtable activeRequests_;

    // Keep track of the I/O requests that are to be executed
    // by our worker thread.
    private Queue workerRequestIds_;

    // Keep track of the concurrent I/O requests that are waiting
    // for a free thread pool slot.
    private Queue concurrentRequestIds_;

    // The current number of thread pool threads calling concurrent
    // send operations invoked by this IOHelper object.
    internal int concurrentCalls_ = 0;

    // Used to process sequential requests
    private Thread workerThread_;

    // Encapsulates the I/O call for an individual request
    private class IORequest
    {
      internal AsyncTimedResult result;
      internal AsyncIOOperation operation;
      internal Object param;

      /// <summary>
      /// Holds everything needed to run one request; the result's UniqueID is the key under which
      /// it is stored in activeRequests_.
      /// </summary>
      internal IORequest(AsyncIOOperation operation, Object param, AsyncTimedResult result)
      {
        if (AsyncIOHelper.trace_.EntryEnabled)
        {
          AsyncIOHelper.trace_.Entry("<init>IORequest(AsyncIOOperation,object,AsyncTimedResult)"
            , operation, param, result);
        }

        this.result = result;
        this.param = param;
        this.operation = operation;

        if (AsyncIOHelper.trace_.EntryEnabled)
        {
          AsyncIOHelper.trace_.Exit("<init>IORequest(AsyncIOOperation,object,AsyncTimedResult)");
        }
      }
    }

    /// <summary>
    /// Carries the helper along with the request because the thread pool callback is static and
    /// needs the helper's lock and queues.
    /// </summary>
    private class ConcurrentRequest
    {
      internal IORequest request;
      internal AsyncIOHelper ioHelper;

      internal ConcurrentRequest(IORequest req, AsyncIOHelper helper)
      {
        if (AsyncIOHelper.trace_.EntryEnabled)
        {
          AsyncIOHelper.trace_.Entry("<init>ConcurrentRequest(IORequest,AsyncIOHelper)"
            , req, helper);
        }

        this.request = req;
        this.ioHelper = helper;

        if (AsyncIOHelper.trace_.EntryEnabled)
        {
          AsyncIOHelper.trace_.Exit("<init>ConcurrentRequest(IORequest,AsyncIOHelper)");
        }
      }
    }
  

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="maxConcurrentCalls">Maximum number of concurrent send operations allowed</param>
    public AsyncIOHelper(int maxConcurrentCalls)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("<init>AsyncIOHelper(int)"
          , maxConcurrentCalls);
      }

      this.maxConcurrentCalls_ = maxConcurrentCalls; 

      if (trace_.EntryEnabled)
      {
        trace_.Exit("<init>AsyncIOHelper(int)");
      }
    }


    /// <summary>
    /// Initialise the AsyncIOHelper state.
    /// </summary>
    public void Open()
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("Open()");
      }

      // The queues are created under the lock, so no request can be accepted before they exist.
      lock (thisLock_)
      {
        Exception e;
        if (state_ != IOState.Uninitialised)
        {
          e = ExceptionHelper.Create(typeof(InvalidOperationException),
            "CANNOT_OPEN_OBJ_WCFCH0001",
              new Object[]{state_},
              trace_,
              this,
              null,
              "WCF001001");

          if (trace_.EntryEnabled)
          {
            trace_.throwBlock("Open()", e);
          }

          throw e;
        }

        // Initialise the queues to handle asynchronous requests
        this.activeRequests_ = new Hashtable();
        this.workerRequestIds_ = new Queue();
        this.concurrentRequestIds_ = new Queue();

        this.state_ = IOState.Open;
      }

      if (trace_.EntryEnabled)
      {
        trace_.Exit("Open()");
      }
    }


    /// <summary>
    /// Aborts the AsyncIOHelper. All pending send messages are
    /// informed of the failure and the internal worker thread, if created
    /// is destroyed.
    /// </summary>
    /// <param name="e">An exception indicating the reason for abort</param>
    public void Abort(Exception e)
    {
      lock (thisLock_)
      {
        if (state_ != IOState.Uninitialised &&
            state_ != IOState.Closed)
        { 
          // Copied first, because completing a result may run user callbacks that call EndAsync,
          // which removes entries from the table.
          ArrayList list = new ArrayList(this.activeRequests_);

          foreach (DictionaryEntry entry in list)
          {
            IORequest req = (IORequest) entry.Value;

            // A null exception completes every pending request as a success with a null result.
            if (e == null)
            {
              req.result.SetCompletedAsSuccess(null, false);
            }
            else
            {
              req.result.SetCompletedAsFailure(e, false);
            }
          }

          this.state_ = IOState.Closed;
          // CloseInternal sets the state to Closed again under the same lock; entering it twice is
          // allowed because the lock is re-entrant.
          this.CloseInternal();
        }
      }
    }


    /// <summary>
    /// Closes this helper and do not permit use for any more sends and receives.
    /// The method will wait for the specified timeout period for any active requests to
    /// complete.
    /// </summary>
    /// <param name="timeout">The time to wait for active requests to complete</param>
    public void Close(TimeSpan timeout)
    {
      string timeoutVal;
      Exception exception = null;

      // A null callback means completion is detected only by the blocking EndClose.
      IAsyncResult ar = this.BeginClose(timeout, null, null);

      EndClose(ar, out exception, out timeoutVal);

      if (exception != null)
      {
        throw exception;
      }

      // A timeout leaves the state at Closing, so the helper is not closed internally when this
      // throws.
      if (timeoutVal != null)
      {
        throw new TimeoutException();
      }
    }

    
    /// <summary>
    /// Closes this helper and do not permit use for any more sends and receives.
    /// </summary>
    /// <param name="timeout">The time to wait for active requests to complete</param>
    public IAsyncResult BeginClose(TimeSpan timeout, AsyncCallback userCallback, object userState)
    {
      AsyncResult ret = null;
      bool complete = false;
      Exception e;

      // A zero timeout is allowed and closes at once only if no requests are active.
      if (timeout < TimeSpan.Zero)
      {
        e = ExceptionHelper.Create(typeof(ArgumentOutOfRangeException),
          "INVALID_TIMEOUT_WCFCH0004",
          new Object[] { timeout },
          trace_,
          null);

        throw e;
      }

      lock (thisLock_)
      {
        // Closing a helper that is not open is a no-op that completes at once, so a repeated close
        // does not throw.
        if (state_ != IOState.Open)
        {
          ret = new AsyncResult(userCallback, userState);
          complete = true;
        }
        else if (activeRequests_.Count == 0)
        {
          ret = new AsyncResult(userCallback, userState);
          complete = true;
          this.state_ = IOState.Closing;
        }
        else
        {
          // The close waits for the last EndAsync to complete this result, or for the timeout.
          ret = new AsyncTimedResult(timeout, userCallback, userState, null, null);
          this.closeWaitAsyncResult_ = ret;
          complete = false;
          this.state_ = IOState.Closing;
        }
      }

      if (complete)
      {
        // Completion happens outside the lock, because it may run the user callback, which can
        // reenter the helper.
        ret.SetCompletedAsSuccess(null, true);
      }

      return ret;
    }


    /// <summary>
    /// End the close of this helper.
    /// </summary>
    /// <param name="ar">The IAsyncResult</param>
    /// <param name="e">The closing exception</param>
    /// <param name="timeout">The timeout value</param>
    public void EndClose(IAsyncResult ar, out Exception e, out string timeout)
    {
      Exception pe;

      if (ar == null)
      {
        pe = ExceptionHelper.Create(typeof(ArgumentNullException),
          "NULL_OBJECT_WCFCH0007",
            new Object[]{"IAsyncResult ar"},
            trace_,
            this);

        throw pe;
      }

      if (!(ar is AsyncResult))
      {
        pe = ExceptionHelper.Create(typeof(ArgumentException),
          "INVALID_OBJECT_TYPE_WCFCH0006",
            new Object[]{"IAsyncResult ar",
                         "AsyncResult"
            },
            trace_,
            this);

        throw pe;
      }

      bool didTimeout;
      AsyncResult result = (AsyncResult)ar;
      result.End(out e, out didTimeout);

      timeout = null;

      if (didTimeout)
      {
        // Only an AsyncTimedResult can time out, so a timeout on a plain AsyncResult is treated as
        // an invalid argument.
        if (!(ar is AsyncTimedResult))
        {
          pe = ExceptionHelper.Create(typeof(ArgumentException),
            "INVALID_OBJECT_TYPE_WCFCH0006",
            new Object[]{"IAsyncResult ar",
                         "AsyncTimedResult"},
            trace_,
            this);

          throw pe;
        }

        AsyncTimedResult timedResult = (AsyncTimedResult)ar;
        timeout = timedResult.Timeout.ToString();
      }

      // Internal cleanup runs only after a clean close; after a failure or timeout the state stays
      // Closing.
      if (e == null && didTimeout == false)
      {
        lock (thisLock_)
        {
          if (state_ == IOState.Closing)
          {
            this.state_ = IOState.Closed;
            this.CloseInternal();
          }
        }
      }
    }


    /// <summary>
    /// Begins an asynchronous operation.
    /// </summary>
    /// <param name="asyncOp">The operation to invoke</param>
    /// <param name="runMode">Indicates whether concurrent or sequential mode is to be used</param>
    /// <param name="timeout">Timeout controlling this operation </param>
    /// <param name="userCallback">The callback to be called when operation completes</param>
    /// <param name="userState">Some state identifier that must be maintained for the application</param>
    /// <returns>An IAsyncResult instance</returns>
    public IAsyncResult BeginAsync(AsyncIOOperation asyncOp,
      RunMode runMode,
      TimeSpan timeout,
      AsyncCallback userCallback,
      object userState)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("BeginAsync(AsyncIOOperation,RunMode,TimeSpan,AsyncCallback,object)"
          , asyncOp, runMode, timeout, userCallback, userState);
      }

      IAsyncResult ret = this.BeginAsync(asyncOp, null, runMode, timeout, userCallback, userState, null, null);

      if (trace_.EntryEnabled)
      {
        trace_.Exit("BeginAsync(AsyncIOOperation,RunMode,TimeSpan,AsyncCallback,object)", ret);
      }

      return ret;
    }

    /// <summary>
    /// Begins an asynchronous operation.
    /// </summary>
    /// <param name="asyncOp">The operation to invoke</param>
    /// <param name="asyncOpParam">The parameter passed to the operation</param>
    /// <param name="runMode">Indicates whether concurrent or sequential mode is to be used</param>
    /// <param name="timeout">Timeout controlling this operation </param>
    /// <param name="userCallback">The callback to be called when operation completes</param>
    /// <param name="userState">Some state identifier that must be maintained for the application</param>
    /// <param name="replyHelper">A ReplyHelper object (can be null).</param>
    /// <param name="correlId">The correlationId (can be null).</param>
    /// <returns>An IAsyncResult instance</returns>
    public IAsyncResult BeginAsync(AsyncIOOperation asyncOp,
      Object asyncOpParam,
      RunMode runMode,
      TimeSpan timeout,
      AsyncCallback userCallback,
      object userState,
      ReplyHelper replyHelper,
      String correlId)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("BeginAsync(AsyncIOOperation,object,RunMode,TimeSpan,AsyncCallback,object,ReplyHelper,String)"
          , asyncOp, asyncOpParam, runMode, timeout, userCallback, userState, replyHelper, correlId);
      }

      IORequest req = null;
      AsyncTimedResult ret = null;
      Exception e;
      bool runOnCallerThread = false;

      // Checked before taking the lock, so an invalid timeout is rejected even when the helper is
      // closed.
      if (timeout < TimeSpan.Zero)
      {
        e = ExceptionHelper.Create(typeof(ArgumentOutOfRangeException),
          "INVALID_TIMEOUT_WCFCH0004",
          new Object[] { timeout },
          trace_,
          null);

        if (trace_.EntryEnabled)
        {
          trace_.throwBlock("BeginAsync(AsyncIOOperation,object,RunMode,TimeSpan,AsyncCallback,object,ReplyHelper,String)", e, 1);
        }

        throw e;
      }

      lock (thisLock_)
      {
        if (state_ != IOState.Open)
        {
          e = ExceptionHelper.Create(typeof(InvalidOperationException),
            "CANNOT_USE_OBJ_WCFCH0003",
              new Object[] { state_ },
              trace_,
              this,
              null,
              "WCF001003");

          if (trace_.EntryEnabled)
          {
            trace_.throwBlock("BeginAsync(AsyncIOOperation,object,RunMode,TimeSpan,AsyncCallback,object,ReplyHelper,String)", e, 2);
          }

          throw e;
        }

        ret = new AsyncTimedResult(timeout, userCallback, userState, replyHelper, correlId);

        // The result is registered for reply correlation only when both a helper and a correlation
        // ID are given.
        if (replyHelper != null && correlId != null)
        {
          replyHelper.AddRequester(correlId, ret);
        }

        req = new IORequest(asyncOp, asyncOpParam, ret);

        // Store the I/O request state in a hashtable, so that we can retrieve it
        // later on when the asynchronous EndXXX call is made. The unique object ID
        // acts as a key for access into the active requests table.
        activeRequests_[ret.UniqueID] = req;

        // With a null operation the request is only tracked, and it completes when its result is
        // completed elsewhere.
        if (asyncOp != null)
        {
          if (runMode == RunMode.Concurrent)
          {
            // Handle concurrent mode
            if (maxConcurrentCalls_ != 0 && concurrentCalls_ >= maxConcurrentCalls_)
            {
              concurrentRequestIds_.Enqueue(ret.UniqueID);
            }
            else
            {
              ConcurrentRequest concurRequest = new ConcurrentRequest(req, this);

              // Fire off the new asynchronous operation away in the ThreadPool
              ThreadPool.QueueUserWorkItem(new WaitCallback(OnExecuteRequestConcurrent), concurRequest);
              // The increment happens inside the lock, so the limit check for the next request
              // sees this call as running.
              Interlocked.Increment(ref concurrentCalls_);
            }
          }
          else if (runMode == RunMode.CallerThread)
          {
            // Run below, once the lock is released
            runOnCallerThread = true;
          }
          else
          {
            // Handle sequential mode

            // Start the worker thread
            if (workerThread_ == null)
            {
              // Start the thread that will manage the requests queue
              this.workerThread_ = new Thread(new ThreadStart(this.WorkerThread));
              // A background thread does not keep the process alive if the helper is never closed.
              this.workerThread_.IsBackground = true;
              this.workerThread_.Name = this.GetType() + " WorkerThread"; // For debugging purposes
              this.workerThread_.Start();
            }

            // Store the request for processing
            this.workerRequestIds_.Enqueue(ret.UniqueID);

            // Signal the worker thread that new work has arrived
            if (this.workerRequestIds_.Count == 1)
            {
              this.newWorkItemEvent_.Set();
            }
          }
        }
      }

      if (runOnCallerThread)
      {
        OnExecuteRequest(req);
      }

      if (trace_.EntryEnabled)
      {
        trace_.Exit("BeginAsync(AsyncIOOperation,object,RunMode,TimeSpan,AsyncCallback,object,ReplyHelper,String)", ret);
      }

      return ret;
    }


    /// <summary>
    /// Begins an asynchronous operation.
    /// </summary>
    /// <param name="asyncOp">The operation to invoke</param>
    /// <param name="asyncOpParam">The parameter passed to the operation</param>
    /// <param name="runMode">Indicates whether concurrent or sequential mode is to be used</param>
    /// <param name="timeout">Timeout controlling this operation </param>
    /// <param name="userCallback">The callback to be called when operation completes</param>
    /// <param name="userState">Some state identifier that must be maintained for the application</param>
    /// <returns>An IAsyncResult instance</returns>
    public IAsyncResult BeginAsync(AsyncIOOperation asyncOp,
      Object asyncOpParam,
      RunMode runMode,
      TimeSpan timeout,
      AsyncCallback userCallback,
      object userState)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("BeginAsync(AsyncIOOperation,object,RunMode,TimeSpan,AsyncCallback,object)"
          , asyncOp, asyncOpParam, runMode, timeout, userCallback, userState);
      }

      // The cast throws if the full overload ever returns a different result type.
      IAsyncResult ret = (AsyncTimedResult)this.BeginAsync(asyncOp, asyncOpParam, runMode, timeout, userCallback, userState, null, null);

      if (trace_.EntryEnabled)
      {
        trace_.Exit("BeginAsync(AsyncIOOperation,object,RunMode,TimeSpan,AsyncCallback,object)", ret);
      }

      return ret;
    }


    /// <summary>
    /// Begins an asynchronous request without an operation to invoke. The
    /// request completes when its result is completed by other means.
    /// </summary>
    /// <param name="timeout">Timeout controlling this operation </param>
    /// <param name="userCallback">The callback to be called when operation completes</param>
    /// <param name="userState">Some state identifier that must be maintained for the application</param>
    /// <returns>An AsyncTimedResult instance</returns>
    public AsyncTimedResult BeginAsync(TimeSpan timeout,
      AsyncCallback userCallback,
      object userState)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("BeginAsync(TimeSpan,AsyncCallback,object)"
          , timeout, userCallback, userState);
      }

      AsyncTimedResult ret = (AsyncTimedResult)this.BeginAsync(null, null, RunMode.Sequential, timeout, userCallback, userState, null, null);

      if (trace_.EntryEnabled)
      {
        trace_.Exit("BeginAsync(TimeSpan,AsyncCallback,object)", ret);
      }

      return ret;
    }


    /// <summary>
    /// Executes the operation held in the request, unless the request
    /// has already completed.
    /// </summary>
    /// <param name="request"></param>
    private static void OnExecuteRequest(object request)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("OnExecuteRequest(object)"
          , request);
      }

      // A missing request is recorded, but the cast and member access below still run on it.
      if (request == null)
      {
        FFDCHelper.WriteFFST("AsyncIOHelper.OnExecuteRequest",
          "WCF001004", null,
          null);
      }

      IORequest req = (IORequest)request;

      // A request already completed, for example by Abort or a timeout, is not run.
      if (!req.result.IsCompleted)
      {
        req.operation(req.result, req.param);
      }

      if (trace_.EntryEnabled)
      {
        trace_.Exit("OnExecuteRequest(object)");
      }
    }


    private static void OnExecuteRequestConcurrent(object request)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("OnExecuteRequestConcurrent(object)"
          , request);
      }

      ConcurrentRequest cRequest = (ConcurrentRequest)request;

      // Call the asynchronous operation, which is going to block
      // until it has transmitted the current XMS message. The underlying
      // implementation should call the completion back into 'IOHelper',
      // which then calls 'SetCompleted' to release the underlying wait
      // mechanism.
      OnExecuteRequest(cRequest.request);

      // The current operation is now completed, so we can check
      // to see whether there are any pending messages queued up
      // and whether we are currently running the number of concurrent
      // threads allowed. If there is another asynchronous send operation
      // then we start it up.
      AsyncIOHelper helper = cRequest.ioHelper;

      lock (helper.thisLock_)
      {
        // The queue is null once the helper has closed internally, so pending concurrent requests
        // are no longer started.
        IORequest req = null;
        // Skip queued requests that were already ended and removed from the active table.
        while (req == null && helper.concurrentRequestIds_ != null && helper.concurrentRequestIds_.Count > 0)
        {
          long reqId = (long)helper.concurrentRequestIds_.Dequeue();
          req = (IORequest)helper.activeRequests_[reqId];
        }

        if (req != null)
        {

          ConcurrentRequest nextRequest = new ConcurrentRequest(req, helper);

          // The slot passes to the next queued request, so concurrentCalls_ stays the same instead
          // of dropping and rising again.
          ThreadPool.QueueUserWorkItem(new WaitCallback(OnExecuteRequestConcurrent), nextRequest);
        }
        else
        {
          // There are no more requests to process, so just decrement the
          // thread count.
          Interlocked.Decrement(ref helper.concurrentCalls_);
        }
      }

      if (trace_.EntryEnabled)
      {
        trace_.Exit("OnExecuteRequestConcurrent(object)");
      }
    }


    /// <summary>
    /// Ends an asynchronous operation.
    /// </summary>
    /// <param name="ar">The result returned</param>
    /// <returns>the result object returned by the end operation</returns>
    public Object EndAsync(IAsyncResult ar)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("EndAsync(IAsyncResult)"
          , ar);
      }

      Exception e;
      String timeout;
      Object param;

      Object ret = EndAsync(ar, out e, out timeout, out param);

      if (trace_.EntryEnabled)
      {
        trace_.Exit("EndAsync(IAsyncResult)", ret);
      }

      return ret;
    }


    /// <summary>
    /// Ends an asynchronous operation.
    /// </summary>
    /// <param name="ar">The result returned</param>
    /// <returns>the result object returned by the end operation</returns>
    public Object EndAsync(IAsyncResult ar,
      out Exception e,
      out String timeout)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("EndAsync(IAsyncResult,out Exception,out String)"
          , ar, "e : out", "timeout : out");
      }

      Object param;

      Object ret = EndAsync(ar, out e, out timeout, out param);

      if (trace_.EntryEnabled)
      {
        trace_.Exit("EndAsync(IAsyncResult,out Exception,out String)", ret);
      }

      return ret;
    }


    /// <summary>
    /// Ends an asynchronous operation.
    /// </summary>
    /// <param name="ar">The result returned</param>
    /// <returns>the result object returned by the end operation</returns>
    public Object EndAsync(IAsyncResult ar,
      out Exception e,
      out String timeout,
      out Object asyncOpParam)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("EndAsync(IAsyncResult,out Exception,out String,out object)"
          , ar, "e : out", "timeout : out", "asyncOpParam : out");
      }

      Exception ex;

      if (ar == null)
      {
        ex = ExceptionHelper.Create(typeof(ArgumentNullException),
          "NULL_OBJECT_WCFCH0007",
          new Object[] { "IAsyncResult ar" },
          trace_,
          this);

        if (trace_.EntryEnabled)
        {
          trace_.throwBlock("EndAsync(IAsyncResult,out Exception,out String,out object)", ex, 1);
        }

        throw ex;
      }

      if (!(ar is AsyncTimedResult))
      {
        ex = ExceptionHelper.Create(typeof(ArgumentException),
          "INVALID_OBJECT_TYPE_WCFCH0006",
            new Object[]{"IAsyncResult ar",
                         "AsyncTimedResult"
            },
            trace_,
            this);

        if (trace_.EntryEnabled)
        {
          trace_.throwBlock("EndAsync(IAsyncResult,out Exception,out String,out object)", ex, 2);
        }

        throw ex;
      }

      Object ret = null;
      IORequest req = null;
      bool complete = false;
      AsyncTimedResult result = (AsyncTimedResult)ar;
  
      // Retrieve the information kept away in our hashtable. This is
      // legitimate since we are inside the same aplication context (remember
      // we are doing asynchronous communication here).
      req = (IORequest)activeRequests_[result.UniqueID];

      // A result that was never begun here, or was already ended, is rejected.
      if (req == null)
      {
        Exception ee = ExceptionHelper.Create(typeof(ArgumentException),
          "INVALID_ASYNC_RESULT_WCFCH0601",
          new Object[] { "IAsyncResult ar" },
          trace_,
          this);

        if (trace_.EntryEnabled)
        {
          trace_.throwBlock("EndAsync(IAsyncResult,out Exception,out String,out object)", ee, 3);
        }

        throw ee;
      }

      try
      {
        bool didTimeout = false;
        // Blocks until the request completes or its timeout expires.
        ret = result.End(out e, out didTimeout);

        if (didTimeout)
        {
          timeout = req.result.Timeout.ToString();
        }
        else
        {
          timeout = null;
        }

        asyncOpParam = req.param;
      }
      finally 
      {
        // The entry is removed even when End throws, so a failed request cannot keep a pending
        // close waiting forever.
        lock (thisLock_)
        {
          activeRequests_.Remove(result.UniqueID);

          if (state_ == IOState.Closing)
          {
            if (activeRequests_.Count == 0)
            {
              if (closeWaitAsyncResult_ != null)
              {
                complete = true;
              }
            }
          }
        }

        if (complete)
        {
          // Completed outside the lock, because this may run the closer's callback.
          closeWaitAsyncResult_.SetCompletedAsSuccess(null, false);
        }
      }

      if (trace_.EntryEnabled)
      {
        trace_.Exit("EndAsync(IAsyncResult,out Exception,out String,out object)", ret);
      }

      return ret;
    }
  
    /// <summary>
    /// Called when closing the helper.
    /// </summary>
    private void CloseInternal()
    {
      lock (thisLock_)
      {
        this.state_ = IOState.Closed;

        // Wake up our worker thread, so that it can clean itself up
        if (this.workerThread_ != null && !newWorkItemEventDisposed_)
        {
          this.newWorkItemEvent_.Set();
        }

        // Dropping the queues makes the worker thread and concurrent completions stop picking up
        // new work.
        this.workerThread_ = null;
        this.workerRequestIds_ = null;
        this.concurrentRequestIds_ = null;
      }
    }


    /// <summary>
    /// Our worker thread is going to process instances of these requests. Essentially
    /// it will dequeue all requests and execute the underlying operation until
    /// such time as the helper is shutdown.
    /// </summary>
    private void WorkerThread()
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("WorkerThread()");
      }

      bool wait = false;
      IORequest req = null;

      while (true)
      {
        // The wait happens outside the lock, so BeginAsync can enqueue and signal while the worker
        // sleeps.
        if (wait)
        {
          // Wait for some processing requests to arrive
          newWorkItemEvent_.WaitOne();
          wait = false;
        }

        lock (thisLock_)
        {
          // Closing still drains queued work; only Closed (or Uninitialised) ends the thread.
          if (state_ != IOState.Open && state_ != IOState.Closing)
          {
            // Time to terminate the thread
            this.newWorkItemEvent_.Close();
            // The worker owns the event and disposes of it, because it is the last user; the flag
            // stops CloseInternal from signalling it afterwards.
            newWorkItemEvent_ = null;
            this.newWorkItemEventDisposed_ = true;
            break;
          }

          if (workerRequestIds_.Count == 0)
          {
            wait = true;
            // Empty work item queue
            continue;
          }

          long reqId = (long)workerRequestIds_.Dequeue();

          req = (IORequest)activeRequests_[reqId];
        }

        // Execute the outstanding operation
        if (req == null)
        {
          FFDCHelper.WriteFFST("AsyncIOHelper.EndAsync",
            "WCF001005",
            this,
            null);
          continue;
        }

        // The operation runs outside the lock, so new requests can be queued while it blocks.
        OnExecuteRequest(req);
      }
      
      if (trace_.EntryEnabled)
      {
        trace_.Exit("WorkerThread()");
      }
    }
  }
}
