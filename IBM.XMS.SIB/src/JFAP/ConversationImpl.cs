using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using IBM.XMS.Util;
using IBM.XMS.Core;
using IBM.XMS.SIB;


namespace IBM.XMS.SIB.JFAP
{
  /*
   * Conversation is a logical communication which shares a
   * communication link with other conversations.
   *
   * A conversation represents the lightest weight logical thread of
   * communication between two JFAP peers.
   * A conversation MUST be associated with a Connection, which provides the
   * underlying message stream. All conversation messages are sent on the
   * connection. Conversations are used by applications to segregate
   * communications so that it appears that an independent message
   * stream occurs for the conversation.
   * Conversations use Connections to provide the message stream for them,
   * a conversation can only exist as long as the underlying connection,
   * This creates the implicit association that any conversation can only be
   * using one connection at any one point in time; however, a connection may
   * support one or many conversations at the same time.
   * In terms of the structure of a java package, the connection is
   * encapsulated by Conversation so that when a conversation is closed, the
   * connection is automatically closed too.
   * An implementation MUST ensure that a Conversation instance only uses the
   * underlying connection for the lifetime of that conversation.
   * Once a conversation is closed, an implementation MUST assume the underlying
   * connection is closed and all resources associated with it are released
   * cleanly.
   *
   * The JFAP protocol needs to implement a multiplexed-synchronous
   * request-reply mechanism to support asynchronous communication
   * between JFAP peers and support RMI (Remote Method invocation with its
   * synchronous behavior).
   * For this reason there is need to support multiple threads to send data
   * and have reply-receivers "Activated", and for each reply-receiver to
   * have a unique reply-receiver "Attachment" or "state". This enables any
   * thread to process a reply message (coming from the peer) and wakeup the
   * correct waiter (sender).
   *
   */
  internal sealed class ConversationImpl : IConversation,
                                           IDisposable,
                                           IConversationReceiveListener,
                                           IReceiveListener,
                                           ISendListener
  {

    /// <summary>
    /// One trace component is shared by all instances; every trace call below is guarded by its
    /// enabled flags so message strings are only built when tracing is on.
    /// </summary>
    private static TraceComponent tc
      = Tr.Register(typeof(ConversationImpl),
                    "XmsSibJFAP",
                    "IBM.XMS.NLS.CWSIJMessages");

    /// <summary>
    /// Conversation id on the shared link; the constructor rejects 0, so a live conversation always
    /// has an id of 1 or more.
    /// </summary>
    private ushort id_;
    private JFAPConnection conn_;
    /// <summary>
    /// Set from the constructor and never changed afterwards.
    /// </summary>
    private bool first_;
    /// <summary>
    /// Pending request/reply entries keyed by request number; an entry is removed when its reply or
    /// error arrives, and the whole table is cleared by WakeupAllWithException.
    /// </summary>
    private RequestTable reqTable_;
    /// <summary>
    /// Receives anything that has no matching request table entry, and also the final error
    /// notification in WakeupAllWithException.
    /// </summary>
    private IConversationReceiveListener defRecvListener_;
    private object attachment_;
    /// <summary>
    /// Counter rather than a flag: Dispose increments it atomically, so only the first caller sees
    /// 1 and runs the close path.
    /// </summary>
    private int disposed_;
    /// <summary>
    /// 0 until Activate succeeds; Send and RequestReplyExchange refuse to run while it is 0.
    /// </summary>
    private int activated_;

    #region Conversation state container
    /// <summary>
    /// Close handshake states. The usual order is Open, then AwaitingPeer or ParallelClose, then
    /// Closed. Every read or change of state_ is done under stateChangeMonitor_.
    /// </summary>
    private enum ConversationState
    {
      Open = 1,
      /*
      * State of the conversation after the logical close call/request and
      * before the peer logical close...
      */
      AwaitingPeer = 2,

      /*
      * State of the conversation when both peers call logical close in parallel.
      * We cannot immediately close the conversation after receiving the
      * peer's logical close indication since we are waiting for our own
      * handshake to be processed...
      */
      ParallelClose = 3,

      Closed = 4
    }
    #endregion

    /// <summary>
    /// Read by IsClosed without taking the lock, so that property is only a snapshot.
    /// </summary>
    private ConversationState state_ = ConversationState.Open;
    private Object stateChangeMonitor_ = new Object();

    /// <summary>
    /// Shared by every conversation on every link; Close enqueues the id it frees. Queue&lt;T&gt;
    /// is not thread safe, so Close and JFAPConnection.NextConversationId lock the queue itself.
    /// </summary>
    public static Queue<ushort> releasedConvID = new Queue<ushort>();

    public ConversationImpl(ushort convId, bool firstConv, JFAPConnection connection,
                            IConversationReceiveListener defaultReceiveListener)
    {
      // Id 0 is refused here, so no conversation on the link can carry it.
      if(convId == 0)
      {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "ConversationImpl::ctor: convId == 0!");

        throw new ArgumentOutOfRangeException("convId", 0,
                                              "Conversation id must be greater than 0");
      }
      if (connection == null)
      {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "ConversationImpl::ctor: connection == null!");

        throw new ArgumentNullException("connection");
      }

      conn_ = connection;
      id_ = convId;
      first_ = firstConv;
      reqTable_ = new RequestTable();
      defRecvListener_ = defaultReceiveListener;

      if (tc.DebugEnabled)
        Tr.Debug(tc, "ConversationImpl::ctor: Conversation Id " + id_
                     + " First = " + first_
                     + " Connection = " + conn_);
    }


    /// <summary>
    /// Gets a string representing the current contents of this conversation.
    /// </summary>
    /// <returns>A string representing the contents of this conversation.</returns>
    public override string ToString()
    {
      ThrowIfDisposed();

      StringBuilder sb = new StringBuilder(base.ToString());
      sb.AppendFormat(null, "\nId = {0}\nFirst = {1}\nConnection: {2}\n\nRequest Table: {3}\n", id_, first_, conn_, reqTable_);

      return sb.ToString();
    }

    public bool First
    {
      get
      {
        ThrowIfDisposed();
        return first_;
      }
    }
    public object Attachment
    {
      get
      {
        ThrowIfDisposed();
        return attachment_;
      }
      set
      {
        ThrowIfDisposed();
        attachment_ = value;
      }
    }

    public object LinkLevelAttachment
    {
      get
      {
        ThrowIfDisposed();
        return conn_.Attachment;
      }
      set
      {
        ThrowIfDisposed();
        conn_.Attachment = value;
      }
    }
    /// <summary>
    /// Unlike the other members, this one does not check for disposal, so it still works after
    /// Dispose.
    /// </summary>
    public IConversationMetaData MetaData
    {
      get
      {
        return conn_.MetaData;
      }
    }
    public int Id
    {
      get
      {
        ThrowIfDisposed();
        return id_;
      }
    }
    public int HeartbeatInterval
    {
      get
      {
        ThrowIfDisposed();
        return conn_.HeartbeatInterval;
      }
      set
      {
        ThrowIfDisposed();
        conn_.HeartbeatInterval = value;
      }
    }
    public int MaxTransmissionSize
    {
      get
      {
        ThrowIfDisposed();
        return conn_.MaxTransmissionSize;
      }
      set
      {
        ThrowIfDisposed();
        conn_.MaxTransmissionSize = value;
      }
    }
    public IConversation[] ConversationsSharingSameLink
    {
      get
      {
        ThrowIfDisposed();
        return conn_.Conversations;
      }
    }

    /// <summary>
    /// Only checks the state: it throws if the conversation has left Open, and otherwise has no
    /// effect.
    /// </summary>
    public void HandshakeComplete()
    {
      lock (stateChangeMonitor_)
      {
        // The state is checked before disposal, so a closed conversation reports a lost connection
        // rather than ObjectDisposedException.
        if(state_ != ConversationState.Open)
        {
          throw new SIConnectionLostException();
        }
      }

      ThrowIfDisposed();
    }

    /// <summary>
    /// Starts a locally initiated close. It does nothing unless the state is Open, so calling it
    /// again, or calling it after the peer has closed, is harmless.
    /// </summary>
    public void Close()
    {
      lock (stateChangeMonitor_)
      {
        if (state_ == ConversationState.Open)
        {
          // The request flag goes out before the state moves to AwaitingPeer; the peer's
          // response completes the handshake.
          SendLogicalClose(true);
          state_ = ConversationState.AwaitingPeer;
          //Release the conversation ID
          lock (releasedConvID)
          {
            releasedConvID.Enqueue(id_);
          }

          /* Once the conversation is allowed to close locally without going via
          * the corresponding peer conversation, conversations are unreliable and
          * random clean-up and failures can occur.  As a result, connection.closeConversation
          * MUST be called on the CEI thread and "fans out" for all conversations... */
          conn_.CloseConversation(id_);
        }
      }
    }

    /// <summary>
    /// Moves the conversation to Closed whatever its current state, then fails every pending
    /// listener. Only the first call removes it from the connection.
    /// </summary>
    public void Invalidate(System.Exception exception)
    {
      bool doDeliver = false;
      SIConnectionLostException ex = null;

      lock (stateChangeMonitor_)
      {
        if (state_ != ConversationState.Closed)
        {
          conn_.RemoveConversationById(id_);
        }

        // Always true, so ex is always set in the block below and the null fallback after it never
        // runs.
        doDeliver = true;
        state_ = ConversationState.Closed;
      }

      if (doDeliver)
      {
        // A connection-lost exception is passed on as is; anything else, including null, is
        // wrapped with a message key.
        if (exception is SIConnectionLostException)
        {
          ex = (SIConnectionLostException)exception;
        }
        else
        {
          ex = new SIConnectionLostException(
              "CONVERSATIONIMPL_INVALIDATE_SICJ0045",
              exception);
        }
      }

      if(ex == null)
      {
        ex = new SIConnectionLostException();
      }

      // Passing true means the default listener is told even if there were no pending requests.
      WakeupAllWithException(ex, true);
    }

    /// <summary>
    /// Handles a logical close request from the peer. Which branch runs depends on whether this
    /// side had already started its own close.
    /// </summary>
    void ProcessLogicalCloseRequest()
    {
      bool handleCloseException = false;
      bool handleParallelClose = false;

      lock (stateChangeMonitor_)
      {
        if (state_ == ConversationState.Open)
        {
          // Peer closed first: acknowledge it, then fail pending requests outside the lock so
          // listener callbacks never run while the monitor is held.
          SendLogicalClose(false);
          handleCloseException = true;
          conn_.CloseConversation(id_);
          state_ = ConversationState.Closed;
        }
        else if (state_ == ConversationState.AwaitingPeer)
        {
          // Both sides are closing at once: answer the peer but wait for our own handshake
          // response before moving to Closed.
          SendLogicalClose(false);
          state_ = ConversationState.ParallelClose;
        }
        else if (state_ == ConversationState.ParallelClose)
        {
          handleParallelClose = true;
        }
        else if (state_ == ConversationState.Closed)
        {
          handleParallelClose = true;
        }
      }

      if (handleCloseException)
      {
        WakeupAllWithException(new SIConnectionLostException(
            "Peer initiated connection close while conversations still active"), false);
      }

      // A repeat request once close has progressed tears down the whole link rather than just this
      // conversation.
      if (handleParallelClose)
      {
        conn_.Invalidate(false, new SIConnectionLostException(
              "Connection closed as part of processing a logical close request"));
      }
    }

    /// <summary>
    /// Handles the peer's answer to our close request. An answer in Open or Closed is unexpected,
    /// so the whole link is invalidated.
    /// </summary>
    void ProcessLogicalCloseResponse()
    {
      bool invokeWakeups = false;
      bool handleParallelClose = false;

      lock (stateChangeMonitor_)
      {
        if (state_ == ConversationState.Open || state_ == ConversationState.Closed)
        {
          handleParallelClose = true;
        }
        else if (state_ == ConversationState.AwaitingPeer || state_ == ConversationState.ParallelClose)
        {
          invokeWakeups = true;
          state_ = ConversationState.Closed;
          conn_.CloseConversation(id_);
        }
      }

      if (invokeWakeups)
      {
        WakeupAllWithException(new SIConnectionLostException(
              "Connection lost after peer responded to a logical close request before all conversations were closed"), false);
      }

      if (handleParallelClose)
      {
        conn_.Invalidate(false, new SIConnectionLostException(
              "Connection invalidated after peer responded to a logical close request"));
      }
    }

    /// <summary>
    /// The one-byte payload tells the two sides apart: 0 is a close request and 1 is a close
    /// response.
    /// </summary>
    void SendLogicalClose(bool request)
    {
      IByteBuffer buf;
      buf = ByteBufferFactory.Instance.Make(1);
      if (request == true)
      {
        buf.Write((byte)0);
      }
      else
      {
        buf.Write((byte)1);
      }
      // Flip sets the limit to the single byte just written, so the buffer is ready to read for
      // sending.
      buf.Flip();

      try
      {
        IByteBuffer[] ba = new IByteBuffer[1];
        ba[0] = buf;
        conn_.Send(ba,
                   IoPriority.Lowest,
                   false,
                   false,
                   JFAPSegmentType.LogicalClose,
                   id_,
                   this,
                   null,
                   false,
                   false,
                   null);
      }
      catch (SIConnectionLostException e)
      {
        // A failure to send the close is not thrown to the caller; it invalidates the whole
        // connection instead.
        conn_.Invalidate(false, e);
      }
    }

    /// <summary>
    /// Despite its name, this method makes a new conversation on the same connection with its own
    /// id and state; nothing is copied from this one.
    /// </summary>
    public IConversation Clone(
                IConversationReceiveListener defRecvListener)
    {
      ThrowIfDisposed();
      return conn_.NewConversation(defRecvListener);
    }

    /// <summary>
    /// Returns true if this conversation shares the same
    /// underlying transport link as the other conversation.
    /// </summary>
    /// <param name="conv">
    /// The peer conversation.
    /// </param>
    /// <returns>
    /// <b>True</b> if conversations share the same
    /// underlying transport link, <b>false</b> otherwise.
    /// </returns>
    public bool SharesSameLinkAs(IConversation conv)
    {
      ThrowIfDisposed();
      if (conv == null)
      {
        return false;
      }
      ConversationImpl convObj = conv as ConversationImpl;
      if (convObj == null)
      {
        return false;
      }
      // Compares by reference: the two share a link only if they use the same connection object.
      return convObj.conn_ == conn_;
    }

    /// <summary>
    ///  Registers a default receive listener to this
    ///  Conversation. the default Listener is used
    ///  for all new data/async events, unless an
    ///  subsequent or existing ConversationReceiveListener
    ///  (or subclass) is provided
    /// </summary>
    /// <param name="defReceiveListener">
    ///  the new default receive listener.
    /// </param>

    public void RegisterDefaultReceiveListener(IConversationReceiveListener defReceiveListener)
    {
      ThrowIfDisposed();
      defRecvListener_ = defReceiveListener;
    }

    /// <summary>
    ///  Activate makes the conversation ready
    ///  to receive data. An implementation must
    ///  call this before making any calls to
    ///  Send or RequestReply. It must also guarantee
    ///  to be thread safe with regards to multiple
    ///  Activate calls.
    /// </summary>
    public void Activate()
    {
      ThrowIfDisposed();
      // The compare-exchange lets exactly one caller register callbacks, even when threads race;
      // later calls only trace.
      if(Interlocked.CompareExchange(ref activated_, 1, 0) == 0)
      {
        conn_.RegisterConversationCallbacks(id_, this, this);

        if (tc.DebugEnabled)
          Tr.Debug(tc, "Activate() Conversation " + id_ + "activated.", "ConversationImpl");
      }
      else
      {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "Activate() Conversation " + id_ + "ALREADY activated.", "ConversationImpl");
      }
    }

    /// <summary>
    ///  Sends a data message using this conversation
    /// </summary>
    /// <param name="data">
    ///  the IByteBuffer object containing the message data to be sent.
    /// </param>
    /// <param name="segmentType">
    /// segment type for the message to be sent.
    /// </param>
    /// <param name="requestNumber">
    /// the request number to be used, the application/JFAP layer is responsible for
    /// ensuring .
    /// </param>
    /// <param name="priority">
    /// the priority of the message being sent.
    /// </param>
    /// <param name="pooledBufferHint">
    /// if the isd IByteBuffer is from the buffer pool.
    /// </param>
    /// <param name="recvListener">
    /// the receive listener to be used for the reply,
    /// if null, no receive is done.
    /// </param>
    /// <param name="sendListener">
    /// the send listener, (currently unsupported)
    /// should be null.
    /// </param>
    /// <param name="state">
    /// the state object for the reply receive listener.
    /// </param>
    public void Send(IByteBuffer data, JFAPSegmentType segmentType,
                       ushort requestNumber, IoPriority priority,
                       bool pooledBufferHint,
                       IReceiveListener recvListener,
                       ISendListener sendListener, object state)
    {
      // Checks the state under the monitor and then calls the array overload, which takes the same
      // monitor again; this works only because Monitor locks can be re-entered.
      IByteBuffer[] ba = new IByteBuffer[1];
      ba[0] = data;
      lock(stateChangeMonitor_)
      {
        if(state_ != ConversationState.Open)
        {
          throw new JFapConversationClosedException();
        }
        Send(ba, segmentType, requestNumber, priority, pooledBufferHint, recvListener, sendListener, state);
      }
    }

    /// <summary>
    ///  Sends a data message using this conversation
    /// </summary>
    /// <param name="data">
    ///  an array of IByteBuffer objects containing the message data to be sent.
    /// </param>
    /// <param name="segmentType">
    /// segment type for the message to be sent.
    /// </param>
    /// <param name="requestNumber">
    /// the request number to be used, the application/JFAP layer is responsible for
    /// ensuring .
    /// </param>
    /// <param name="priority">
    /// the priority of the message being sent.
    /// </param>
    /// <param name="pooledBufferHint">
    /// if the isd IByteBuffer is from the buffer pool.
    /// </param>
    /// <param name="recvListener">
    /// the receive listener to be used for the reply,
    /// if null, no receive is done.
    /// </param>
    /// <param name="sendListener">
    /// the send listener, (currently unsupported)
    /// should be null.
    /// </param>
    /// <param name="state">
    /// the state object for the reply receive listener.
    /// </param>
    public void Send(IByteBuffer[] data, JFAPSegmentType segmentType,
                       ushort requestNumber, IoPriority priority,
                       bool pooledBufferHint,
                       IReceiveListener recvListener,
                       ISendListener sendListener, object state)
    {
      ThrowIfDisposed();

      // Read without a barrier, so a thread that has not seen Activate's write yet may still be
      // refused.
      if (activated_ == 0)
      {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "Send(): Conversation not activated!", "ConversationImpl");

        throw new SISessionUnavailableException("Conversation disabled.");
      }

      if(data == null)
      {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "Send(): data == null", "ConversationImpl");

         throw new ArgumentNullException("data");
      }

      // An array that is not null but has no buffers is rejected the same way as a missing array.
      if(data.Length <= 0)
      {
        throw new ArgumentOutOfRangeException("data", 0, "data.Length <= 0");
      }

      /*
      * If a receive requestNumber (REQUEST_NUM) is specified, then the request must NOT
      * already exist in the reply "Request table"...
      * In the JFAP protocol, requestNumber 0 means no reply is expected...
      */
      if (reqTable_.Lookup(requestNumber) != null)
      {
        /*
        * There is already a pending request with the same
        * id specified by the caller. This indicates the the
        * protocol has somehow been corrupted, treat it as a
        * STOP condition.
        */
        throw new SIConnectionLostException();
      }

      // Both 0 and recv listener are required
      if ((requestNumber == 0) && (recvListener != null))
      {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "ConversationImpl::send() : Invalid combination: requestNumber = " + requestNumber + ", recvListener = " + recvListener);

        // Error combination
        throw new InvalidOperationException("requestNumber == 0 && recvListener != null");
      }

      // The following code checks for state change and sets the callBack Object
      // for the recvListener into the reqTable
      bool insertedInRequestTable = false;

      // The state check, the table insertion and the connection send happen under one lock, so a
      // concurrent close cannot slip in between them.
      lock (stateChangeMonitor_)
      {
        if (state_ != ConversationState.Open)
        {
          throw new JFapConversationClosedException();
        }
        /*
        * Assume just the meta data has been passed if theres no data for
        * us to send...
        */
        if (recvListener != null)
        {
          // The entry must be in the table before the bytes leave, or a fast reply could arrive
          // and find no listener.
          reqTable_.Add(requestNumber,
                        recvListener,
                        sendListener,
                        state);
          insertedInRequestTable = true;
        }

        /*
         * Now send.
         */
        conn_.Send(data,
                   priority,
                   pooledBufferHint,
                   insertedInRequestTable,
                   segmentType,
                   requestNumber,
                   this,
                   sendListener,
                   false, // force send
                   false, // urgent
                   state);
      }
    }

    /// <summary>
    ///  Send and then receive the reply of
    ///  a data message using this conversation
    /// </summary>
    /// <param name="data">
    ///    A IByteBuffer object containing
    ///    the message data to be sent.
    /// </param>
    /// <param name="segmentType">
    ///   Segment type for the message to be sent.
    /// </param>
    /// <param name="requestNumber">
    ///   The request number to be used, the application/JFAP
    ///   layer is responsible for ensuring it is unique.
    /// </param>
    /// <param name="priority">
    ///   Priority of the message being sent.
    /// </param>
    /// <param name="pooledBufferHint">
    ///   Pooled buffer hint. (For performance only, the actual
    ///   underlying implementation will decide what to do
    ///   with the hint).
    /// </param>
    /// <returns>
    ///  A ReplyData structure containing the reply received.
    /// </returns>
    public ReplyData RequestReplyExchange(IByteBuffer data,
                                          JFAPSegmentType segmentType,
                                          ushort requestNumber,
                                          IoPriority priority,
                                          bool pooledBufferHint)
    {
      IByteBuffer[] ba = new IByteBuffer[1];
      ba[0] = data;
      return RequestReplyExchange(ba, segmentType, requestNumber, priority, pooledBufferHint);
    }

    /// <summary>
    ///  Send and then receive the reply of
    ///  a data message using this conversation
    /// </summary>
    /// <param name="data">
    ///    A IByteBuffer array object containing
    ///    the message data to be sent.
    /// </param>
    /// <param name="segmentType">
    ///   Segment type for the message to be sent.
    /// </param>
    /// <param name="requestNumber">
    ///   The request number to be used, the application/JFAP
    ///   layer is responsible for ensuring it is unique.
    /// </param>
    /// <param name="priority">
    ///   Priority of the message being sent.
    /// </param>
    /// <param name="pooledBufferHint">
    ///   Pooled buffer hint. (For performance only, the actual
    ///   underlying implementation will decide what to do
    ///   with the hint).
    /// </param>
    /// <returns>
    ///  A ReplyData structure containing the reply received.
    /// </returns>
    public ReplyData RequestReplyExchange(IByteBuffer[] data,
                                          JFAPSegmentType segmentType,
                                          ushort requestNumber,
                                          IoPriority priority,
                                          bool pooledBufferHint)
    {

      ThrowIfDisposed();

      if (activated_ == 0)
      {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "RequestReplyExchange(): Conversation not activated!", "ConversationImpl");

        throw new SISessionUnavailableException("Conversation disabled.");
      }

      // Each exchange gets its own event and listener, so concurrent exchanges with different
      // request numbers do not interfere.
      ManualResetEvent completionEvent = new ManualResetEvent(false);
      ExchangeReceiveListener recvListener = new ExchangeReceiveListener(requestNumber, completionEvent);
      Send(data, segmentType, requestNumber, priority, pooledBufferHint, recvListener, null, null);
      // Waits with no timeout. The thread returns only when a reply or error reaches the listener,
      // such as the error WakeupAllWithException sends on close, invalidation or dispose.
      completionEvent.WaitOne();
      if (recvListener.Success)
      {
        return recvListener.Reply;
      }
      else
      {
        throw recvListener.Exception;
      }
    }

    public void Dispose()
    {
      Dispose(true);
    }

    /// <summary>
    /// Only the first call does anything. Dispose wakes any exchange still waiting with an error,
    /// as no reply reaches a disposed conversation, and closes the conversation on the connection
    /// without the logical close handshake; once the conversation has left Open, Close or
    /// Invalidate has already taken it off the connection.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if(Interlocked.Increment(ref disposed_) != 1)
      {
        return;
      }

      WakeupAllWithException(new SIConnectionLostException(
            "Conversation disposed while requests were awaiting their replies"), false);

      if(disposing && state_ == ConversationState.Open)
      {
        conn_.CloseConversation(id_);
      }
    }

    private void ThrowIfDisposed()
    {
      if(disposed_ != 0)
      {
        if (tc.DebugEnabled)
          Tr.Debug(tc, "ThrowIfDisposed(): Object disposed, throwing exception.");

        throw new ObjectDisposedException(this.GetType().FullName);
      }
    }

    #region Properties
    public bool IsClosed
    {
      get { return !(state_ == ConversationState.Open); }
    }
    public IConnectionClosedListener ConnectionClosedListener
    {
      set { conn_.ConnectionClosedListener = value; }
    }
    #endregion

    #region ISendListener interface
    void ISendListener.OnSendComplete(int bytesTransferred,
                                             JFAPSegmentType segmentType,
                                             ushort requestNumber,
                                             IoPriority priority,
                                             IConversation conversation,
                                             bool pooledBufferHint,
                                             object state)
    {
      ThrowIfDisposed();

      // The state is cast to Request, so the connection must supply either a Request or null here.
      // Any other type throws InvalidCastException before the try block.
      Request request = (Request)state;
      if (request != null)
      {
        try
        {
          ISendListener sendListener = request.SendListener;
          if (sendListener != null)
          {
            sendListener.OnSendComplete(bytesTransferred,
                                        segmentType,
                                        requestNumber,
                                        priority,
                                        this,
                                        pooledBufferHint,
                                        request.State);
          }
        }
        catch(Exception e)
        {
          // Exceptions from the caller's listener are recorded and swallowed so they never reach
          // the connection's send path.
          FFDCFilter.ProcessException(e,
              "IBM.XMS.SIB.JFAP.ConversationImpl.OnSendComplete",
              "XMS_JFAP_14",
              this);
        }
      }
    }

    void ISendListener.OnError(SIConnectionLostException exception,
                               JFAPSegmentType segmentType,
                               ushort requestNumber,
                               IoPriority priority,
                               IConversation conversation,
                               object state)
    {
      ThrowIfDisposed();

      Request request = (Request)state;
      if (request != null)
      {
        try
        {
          ISendListener sendListener = request.SendListener;
          if (sendListener != null)
          {
            sendListener.OnError(exception,
                                 segmentType,
                                 requestNumber,
                                 priority,
                                 this,
                                 request.State);
          }
        }
        catch(Exception e)
        {
          FFDCFilter.ProcessException(e,
              "IBM.XMS.SIB.JFAP.ConversationImpl.OnError",
              "XMS_JFAP_11",
              this);
        }
      }
    }

    #endregion // ISendListener

    #region IReceiveListener interface
    void IReceiveListener.OnNewData(IByteBuffer data,
                                           JFAPSegmentType segmentType,
                                           ushort requestNumber,
                                           IoPriority priority,
                                           IConversation conversation,
                                           bool pooledBufferHint,
                                           bool partOfExchange,
                                           object state)
    {
      ThrowIfDisposed();

      // Looking up and then removing the entry means a reply is delivered to its waiter only once;
      // a second reply for the same number goes to the default listener.
      IRequestTableEntry entry = reqTable_.Lookup(requestNumber);
      IReceiveListener recvListener = null;
      object entryState = null;

      if (entry != null)
      {
        recvListener = entry.ReceiveListener;
        entryState = entry.State;

        reqTable_.Remove(requestNumber);
      }

      if (recvListener != null)
      {
        try
        {
          recvListener.OnNewData(data,
                                 segmentType,
                                 requestNumber,
                                 priority,
                                 this,
                                 pooledBufferHint,
                                 partOfExchange,
                                 entryState);
        }
        catch(Exception e)
        {
          FFDCFilter.ProcessException(e,
              "IBM.XMS.SIB.JFAP.ConversationImpl.OnNewData",
              "XMS_JFAP_13",
              this);
        }
      }
      else
      {
        // Reached for unsolicited data and for replies with no matching entry. Unlike the branch
        // above, exceptions from this listener are not caught.
        IConversationReceiveListener recvListenr = defRecvListener_;
        if (recvListenr != null)
        {
          recvListenr.OnNewData(data,
                                segmentType,
                                requestNumber,
                                priority,
                                this,
                                pooledBufferHint,
                                partOfExchange,
                                null);
        }
      }
    }

    void IReceiveListener.OnError(SIConnectionLostException exception,
                                         JFAPSegmentType segmentType,
                                         ushort requestNumber,
                                         IoPriority priority,
                                         IConversation conversation,
                                         object state)
    {
      ThrowIfDisposed();

      IRequestTableEntry entry = reqTable_.Lookup(requestNumber);
      if (entry != null)
      {
        IReceiveListener recvListener = entry.ReceiveListener;
        object entryState = entry.State;

        reqTable_.Remove(requestNumber);

        try
        {
          recvListener.OnError(exception,
                               segmentType,
                               requestNumber,
                               priority,
                               this,
                               entryState);
        }
        catch(Exception e)
        {
          FFDCFilter.ProcessException(e,
              "IBM.XMS.SIB.JFAP.ConversationImpl.OnError",
              "XMS_JFAP_12",
              this);
        }
      }
      else
      {
        IConversationReceiveListener recvListenr = defRecvListener_;
        if (recvListenr != null)
        {
          recvListenr.OnError(exception,
                              segmentType,
                              requestNumber,
                              priority,
                              this,
                              null);
        }
      }
    }

    #endregion // IReceiveListener

    #region IConversationReceiveListener interface
    IByteBuffer IConversationReceiveListener.OnBadEyeCatcherReceived()
    {
      ThrowIfDisposed();

      IConversationReceiveListener recvListenr = defRecvListener_;
      if (recvListenr != null)
      {
        return recvListenr.OnBadEyeCatcherReceived();
      }

      return null;
    }

    #endregion // IConversationReceiveListener

  /// <summary>
  /// Notifies any JFAP receive listeners with the specified exception. It also runs once the
  /// conversation is disposed, as Dispose uses it to wake the waiting exchanges.
  /// </summary>
    internal void WakeupAllWithException(SIConnectionLostException ex, bool deliverToDefaultListener)
    {
      try
      {
        if (tc.EntryEnabled) Tr.Entry(tc, "WakeupAllWithException()");

        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "WakeupAllWithException(): ex = " + ex);
          Tr.Debug(tc, "WakeupAllWithException(): deliverToDefaultListener = " + deliverToDefaultListener);
        }

        //
        // MAY involve a lot of wakeups.
        // Lock whilst the setting of the exception is occurring and then "wakeup"
        // all "ReceiveListener(s)"...
        //
        bool deliveredToReqTableWaiters = false;

        // Locks the table object itself, not stateChangeMonitor_. Every entry is notified with its
        // own request id, then the table is emptied.
        lock(reqTable_)
        {
          IEnumerator entries = reqTable_.GetIdEnumerator();

          while (entries.MoveNext())
          {
            ushort reqId = (ushort)entries.Current;
            IRequestTableEntry entry = reqTable_.Lookup(reqId);
            if(entry != null)
            {
              IReceiveListener recvListener = entry.ReceiveListener;
              if (recvListener != null)
              {
                deliveredToReqTableWaiters = true;

                if (tc.DebugEnabled)
                  Tr.Debug(tc, "WakeupAllWithException(): waking " + recvListener);

                try
                {
                  recvListener.OnError(ex, JFAPSegmentType.Unknown, reqId, IoPriority.Lowest, this, null);
                }
                catch (Exception e)
                {
                  FFDCFilter.ProcessException(e,
                      "IBM.XMS.SIB.JFAP.ConversationImpl.WakeupAllWithException",
                      "XMS_JFAP_15",
                      this);

                  if (tc.DebugEnabled)
                  {
                    Tr.Debug(tc, "WakeupAllWithException(): Exception thrown in receive listener OnError() method.");
                    Tr.Debug(tc, "WakeupAllWithException(): Exception : " + e.ToString());
                  }
                }
              }

              ISendListener sendListener = entry.SendListener;
              if (sendListener != null)
              {
                deliveredToReqTableWaiters = true;

                if (tc.DebugEnabled)
                  Tr.Debug(tc, "WakeupAllWithException(): waking " + sendListener);

                try
                {
                  sendListener.OnError(ex, JFAPSegmentType.Unknown, reqId, IoPriority.Lowest, this, null);
                }
                catch (Exception e)
                {
                  FFDCFilter.ProcessException(e,
                      "IBM.XMS.SIB.JFAP.ConversationImpl.WakeupAllWithException",
                      "XMS_JFAP_16",
                      this);

                  if (tc.DebugEnabled)
                  {
                    Tr.Debug(tc, "WakeupAllWithException(): Exception thrown in send listener OnError() method.");
                    Tr.Debug(tc, "WakeupAllWithException(): Exception : " + e.ToString());
                  }
                }
              }
            }
          }
          reqTable_.Clear();
        }

        // Only this bool decides the call: if no default listener is registered, the call throws
        // NullReferenceException and the catch below records it.
        if (deliveredToReqTableWaiters || deliverToDefaultListener)
        {
          IConversationReceiveListener notifyConvRecvListener = defRecvListener_;

          if (tc.DebugEnabled)
            Tr.Debug(tc, "WakeupAllWithException(): notifying conversation receive listener " + notifyConvRecvListener);

          try
          {
            // 0xFFFF, the largest ushort, is passed as the request number for this notification so
            // it does not match any one pending request.
            notifyConvRecvListener.OnError(ex, JFAPSegmentType.Unknown, 0xFFFF, IoPriority.Lowest, this, null);
          }
          catch (Exception e)
          {
            FFDCFilter.ProcessException(e,
                "IBM.XMS.SIB.JFAP.ConversationImpl.WakeupAllWithException",
                "XMS_JFAP_17",
                this);

            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "WakeupAllWithException(): Exception thrown in conversation receive listener OnError() method.");
              Tr.Debug(tc, "WakeupAllWithException(): Exception : " + e.ToString());
            }
          }
        }
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "WakeupAllWithException()");
      }
    }

    /// <summary>
    /// Tests to see if the conversation has failed the handshake. The conversation
    /// is checked to see if its state is Open.
    /// </summary>
    /// <exception cref="SIConnectionDroppedException"></exception>
    public void HandshakeFailed()
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "HandshakeFailed");

      lock (stateChangeMonitor_)
      {
        if (state_ != ConversationState.Open)
        {
          throw new SIConnectionDroppedException(
            "CONVERSATIONIMPL_CLOSED_SICJ0047", null);
        }
        else
        {
          state_ = state_;
        }
      }
      if (tc.EntryEnabled)
        Tr.Exit(tc, "HandshakeFailed");
    }
  }
}
