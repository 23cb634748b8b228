using System;
using System.Threading;

using IBM.XMS.Core;
using IBM.XMS.SIB;

namespace IBM.XMS.SIB.JFAP
{
  /// <summary> This class is an ISendListener implementation. The keypoint of the class is that it is ALWAYS ASYNCHRONOUS.
  /// 
  /// It can be used to create a listener that works synchronously
  /// if the send can't be completed immediately. It is used in this
  /// way by SICommsConnection.... the code in send() which does this
  /// :
  /// 
  /// SendCompleteListener listener = new SendCompleteListener(completionEvent);
  /// connection.send(this, data, segmentType, priority, listener);
  /// 
  /// if (listener.Exception != null)
  /// {
  ///  throw listener.Exception;
  /// }
  /// </summary>
  class SendCompleteListener : ISendListener
  {
    ////////////////////////////////////////////////////////////////////////////
    // Constructors
    ////////////////////////////////////////////////////////////////////////////
    /// <summary> Constructs a new listener.</summary>
    /// <param name="completionEvent">the event which will be signaled when the send has been
    /// processed. SET behaviour invoked.</param>
    // ----------------------------------------
    // Constructor: SendCompleteListener
    // ----------------------------------------
    public SendCompleteListener(ManualResetEvent completionEvent)
    {
      // The event is required, because both callbacks signal it unconditionally.
      if (completionEvent == null)
        throw new ArgumentNullException("completionEvent");

      // The event belongs to the caller; this listener only sets it and never resets it.
      this.completionEvent_ = completionEvent;
    }
    ////////////////////////////////////////////////////////////////////////////
    #region property

    //------------------------------------------------------------------------------
    // Method section
    //------------------------------------------------------------------------------
    // ----------------------------------------
    // Property: BytesTransferred
    /// <summary> Return the number of bytes transferred.
    /// 
    /// If Exception != null then this method will return 0.
    /// </summary>
    /// <returns> the number of bytes transferred.</returns>
    // ----------------------------------------
    public int BytesTransferred
    {
      get
      {
        // Zero after OnError.
        return this.bytesTransferred_;
      } // get

    } // public int BytesTransferred
    // ----------------------------------------
    // Property: Segment
    /// <summary> Return the segment type.
    /// </summary>
    /// <returns> the segment type.</returns>
    // ----------------------------------------
    public JFAPSegmentType Segment
    {
      get
      {
        return this.segmentType_;
      } // get

    } // public JFAPSegmentType Segment
    // ----------------------------------------
    // Property: RequestNumber
    /// <summary> Returns the request number.
    /// </summary>
    /// <returns> the request number.</returns>
    // ----------------------------------------
    public ushort RequestNumber
    {
      get
      {
        return this.requestNumber_;
      } // get

    } // public ushort RequestNumber
    // ----------------------------------------
    // Property: Priority
    /// <summary> Returns the I/O priority.
    /// </summary>
    /// <returns> the I/O priority.</returns>
    // ----------------------------------------
    public IoPriority Priority
    {
      get
      {
        return this.priority_;
      } // get

    } // public IoPriority Priority
    // ----------------------------------------
    // Property: Conversation
    /// <summary> Returns the conversation object.
    /// </summary>
    /// <returns> the conversation object.</returns>
    // ----------------------------------------
    public IConversation Conversation
    {
      get
      {
        return this.conversation_;
      } // get

    } // public IConversation Conversation
    // ----------------------------------------
    // Property: PooledBufferHint
    /// <summary> Returns the pooled buffer hint.
    /// 
    /// If Exception != null then this method will return false.
    /// </summary>
    /// <returns> the pooled buffer hint.</returns>
    // ----------------------------------------
    public bool PooledBufferHint
    {
      get
      {
        // False after OnError.
        return this.pooledBufferedHint_;
      } // get

    } // public boolean PooledBufferHint
    // ----------------------------------------
    // Property: State
    /// <summary> Returns the user state.
    /// </summary>
    /// <returns> the user state.</returns>
    // ----------------------------------------
    public Object State
    {
      get
      {
        return this.state_;
      } // get

    } // public Object State
    // ----------------------------------------
    // Property: Exception
    /// <summary> Returns any exception that may have occured.</summary>
    /// <returns> the exception.</returns>
    // ----------------------------------------
    public SIConnectionLostException Exception
    {
      get
      {
        // Null after OnSendComplete, so a non-null value means the last callback was OnError.
        return this.exception_;
      } // get

    } // public property Exception
    #endregion property
    #region public methods

    // ----------------------------------------
    // Method: OnSendComplete
    /// <summary> This method is called when the send is complete or a special case
    /// was encountered.
    /// 
    /// This asynchronous method method sets all the properties of the listener
    /// object and then sets the <see cref="completionEvent_" /> event.
    ///</summary>
    /// <param name="bytesTransferred"> the number of bytes transferred.</param>
    /// <param name="segmentType"> the segment that was sent.</param>
    /// <param name="requestNumber"> the request number.</param>
    /// <param name="priority"> the I/O priority.</param>
    /// <param name="conversation"> the Conversation object.</param>
    /// <param name="pooledBufferHint"> true if the data buffers came from a pool.</param>
    /// <param name="state"> the applications user state object.</param>
    // ----------------------------------------
    public void OnSendComplete(int bytesTransferred, 
                               JFAPSegmentType segmentType,
                               ushort requestNumber, 
                               IoPriority priority,
                               IConversation conversation, 
                               bool pooledBufferHint, 
                               Object state)
    {
      // Every property is assigned before the event is set, so a thread released by the event
      // reads the completed values.
      this.bytesTransferred_ = bytesTransferred;
      this.segmentType_ = segmentType;
      this.requestNumber_ = requestNumber;
      this.priority_ = priority;
      this.conversation_ = conversation;
      this.pooledBufferedHint_ = pooledBufferHint;
      this.state_ = state;
      // The exception is cleared, so a listener reused after an error reports success correctly.
      this.exception_ = null;

      // set event : this releases whoever was waiting for this response!
      this.completionEvent_.Set(); // finally : continue the caller if any such are waiting on this event!
    } // public void OnSendComplete(...)

    // ----------------------------------------
    // Method: OnError
    /// <summary> This method is called if an error occurs during the send call.
    /// 
    /// This asynchronous method method sets all the properties of the
    /// listener object and then sets the <see cref="completionEvent_" /> event.
    /// </summary>
    /// <param name="exception">the error.</param>
    /// <param name="segmentType"> the segment that was sent.</param>
    /// <param name="requestNumber"> the request number.</param>
    /// <param name="priority"> the I/O priority.</param>
    /// <param name="conversation"> the Conversation object.</param>
    /// <param name="state"> the applications user state object.</param>
    // ----------------------------------------
    public void OnError(SIConnectionLostException exception, 
                        JFAPSegmentType segmentType,
                        ushort requestNumber, 
                        IoPriority priority,
                        IConversation conversation,
                        Object state)
    {
      // On error, the byte count and the pooled hint are forced to 0 and false, whatever was
      // recorded before.
      this.bytesTransferred_ = 0;
      this.segmentType_ = segmentType;
      this.requestNumber_ = requestNumber;
      this.priority_ = priority;
      this.conversation_ = conversation;
      this.pooledBufferedHint_ = false;
      this.state_ = state;
      // The exception is stored before the event is set, so a caller waiting on the event can
      // check Exception right away.
      this.exception_ = exception;

      // set event
      this.completionEvent_.Set();
    } // public void OnError(...)
    #endregion // public methods
    
    #region private data
    //  ................................................                
    // Member variables begin                          
    //  ................................................                
    private ManualResetEvent completionEvent_;
    /// <summary>
    /// Written only by OnError and cleared by OnSendComplete.
    /// </summary>
    private SIConnectionLostException exception_;
    private Object state_;
    private bool pooledBufferedHint_;
    private IConversation conversation_;
    private IoPriority priority_;
    private ushort requestNumber_;
    private JFAPSegmentType segmentType_;
    private int bytesTransferred_;
    //  ................................................                
    // Member variables end                            
    //  ................................................                 
    #endregion private data
  } // public class SendCompleteListener : ISendListener 
}
