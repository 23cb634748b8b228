using System;
using System.Threading;
using IBM.XMS.Util;
using IBM.XMS.Core;
using IBM.XMS.SIB;

namespace IBM.XMS.SIB.JFAP
{
  /// <summary>
  /// A class which implements IReceiveListener and used to handle a simple
  /// blocking exchange between a requester and its peer entity, by means of
  /// N.B
  /// 1) One thread performing a "call"
  /// 2) One event to wake up the waiting thread the receipt of a response from the peer
  ///  OR an exception.
  ///  3) One Thread (most probably the CEIListener but can be any JFAP
  ///  receiver) performs the "recv" into this class which sets the event.
  ///  4) Fields for response data, request and segment type
  ///
  /// BEWARE
  /// There are the following constraints.
  /// 1) This object sets the data, segmentType, requestNumber in the recv thread.
  /// Protected by the event to prevent the caller getting them in an incorrect state.
  /// </summary>
  /// <see cref="ReplyData"></see>
  /// <see cref="IByteBuffer"></see>
  internal class ExchangeReceiveListener : IReceiveListener
  {
    static TraceComponent tc =
          Tr.Register(typeof(ExchangeReceiveListener),
                      "XmsSibJFAP",
                      "IBM.XMS.NLS.CWSIJMessages");



    /// <summary>
    /// Owned by the caller. Set is the last thing each callback does, so every field written before
    /// it is visible once WaitOne returns.
    /// </summary>
    private ManualResetEvent completionEvent_;

    // EXCEPTION RESPONSE In fact an exception will be passed if this is != null
    private SIConnectionLostException ex_ = null;

    // REPLY DATA
    private IByteBuffer data_;
    private JFAPSegmentType segmentType_;
    private ushort requestNumber_;
    private IoPriority priority_;


    /// <summary>
    /// requestNumber_ starts as the requested number and is overwritten with the number on the
    /// received reply.
    /// </summary>
    public ExchangeReceiveListener(ushort requestNumber, ManualResetEvent completionEvent)
    {
      if(completionEvent == null)
      {
        throw new ArgumentNullException("completionEvent");
      }

      requestNumber_ = requestNumber;
      this.completionEvent_ = completionEvent;
    }


    #region Implement the ReceiveListener Interface.

    void IReceiveListener.OnNewData(IByteBuffer data,
                                    JFAPSegmentType segmentType,
                                    ushort requestNumber,
                                    IoPriority priority,
                                    IConversation conversation,
                                    bool pooledBuffersRequested,
                                    bool partOfExchange,
                                    object state)
    {

      //
      // Store the data away since this is the desired result.
      //
      this.data_ = data;
      this.segmentType_ = segmentType;
      // The reply's own request number replaces the one given to the constructor.
      this.requestNumber_ = requestNumber;
      this.priority_ = priority;

      //
      // Flag the waiting thread (the thread that is waiting for the
      // receive response received from the peer.
      //
      this.completionEvent_.Set();
    }

    void IReceiveListener.OnError(SIConnectionLostException exception,
                                  JFAPSegmentType segmentType,
                                  ushort requestNumber,
                                  IoPriority priority,
                                  IConversation conversation,
                                  object state)
    {

      // Store the error condition in the "ex"
      this.ex_ = exception;

      //
      // Flag the receiving thread.
      //
      this.completionEvent_.Set();
    }

    #endregion

    /// <summary>
    /// Checks if the request was a success.
    /// </summary>
    /// <returns>
    /// True if the request was a success.
    /// </returns>

    public bool Success
    {
      get
      {
        // Success means no error was recorded, not that a reply arrived. Read it only after the
        // event is set.
        if(this.ex_ != null)
        {
          return false;
        }
        return true;
      }
    }

    /// <summary>
    /// Gets an exception set by onError.
    /// </summary>
    /// <returns>
    /// the exception that was set by onError, or null if request
    /// was successful.
    /// </returns>
    public SIConnectionLostException Exception
    {
      get { return this.ex_; }
    }

    /// <summary>
    /// <p>
    /// Gets the Reply Data provided in the onNewData method.
    /// </p>
    /// </summary>
    /// <returns>
    /// <p>
    /// Gets the reply data.
    /// </p>
    /// </returns>
    public ReplyData Reply
    {
      get
      {
        // Builds a new ReplyData on every read. The buffer is shared with the received data, not
        // copied.
        ReplyData reply = new ReplyData();
        reply.data = data_;
        reply.segmentType = segmentType_;
        reply.requestNumber = requestNumber_;
        reply.priority = priority_;
        return reply;
      }
    }
  }
}
