using System;

using IBM.XMS.Util;
using IBM.XMS.Core;
using IBM.XMS.SIB;
using IBM.XMS.SIB.JFAP.Packets;

namespace IBM.XMS.SIB.JFAP
{
  /// <summary> Encapsulation of a JFAP packet consisting of the
  /// PrimaryHeader and ConversationHeader, in front of the payload.
  /// 
  /// The JFAP packet has the form :
  /// PrimaryHeader
  /// |
  /// -(Length)
  /// -(PrimaryHeaderFlags)
  /// -(Priority)
  /// -(PacketNumber)
  /// -(SegmentType)
  /// |
  /// --> (ConversationHeader)
  ///   |
  ///   -(ConversationId)
  ///   -(RequestNumber)
  ///   |
  ///   ------------>(Payload)
  ///
  /// The payload buffers are passed on unchanged; the headers are written
  /// into a separate leading buffer when the request is packetized.
  /// </summary>

  class Request
  {

    //------------------------------------------------------------------------------
    // Method section
    //------------------------------------------------------------------------------
    #region public methods

    /// <summary> This constructor is used when the data is not
    /// packetized and has already been written into a
    /// byte buffer.
    ///
    /// </summary>
    /// <param name="data"> the data byte buffer. Not necessarily
    /// null terminated.</param>
    /// <param name="segmentType"> the segment type.</param>
    /// <param name="requestNumber"> the request number.</param>
    /// <param name="priority"> the i/o priority.</param>
    /// <param name="sendListener"> the send listener.</param>
    /// <param name="conversationId"> the conversation ID.</param>
    /// <param name="pooledBuffers"> do the buffers come
    /// from a pooled source.</param>
    /// <param name="state"> generic state which is preserved. It is 
    /// returned by ISendListener's OnSendComplete(...) call.
    /// </param>
    public Request(IByteBuffer data, 
                   JFAPSegmentType segmentType,
                   ushort requestNumber,
                   IoPriority priority, 
                   ISendListener sendListener,
                   ushort conversationId, 
                   bool pooledBuffers,
                   Object state)
    {
      // The request number is carried in the conversation header, which is written out only when
      // the request is packetized.
      this.convHeader_ = new ConversationHeader(conversationId, requestNumber);
      // The listener is stored for the caller to use when the send completes; Request itself never
      // invokes it.
      this.sendListener_ = sendListener;

      // buffer array creation :
      packetizedData_ = new IByteBuffer[2]; // not packetized since one buffer only!

      // payload :
      packetizedData_[1] = data;

      // cumulative packet length except the primary + conv. headers :
      int length = data.NumberRemaining; // note : cause of reuse! don't use Capacity!

      // allocate pre-header buffer :
      packetizedData_[0] = ByteBufferFactory.Instance.Make(totalHeaderLen_);

      // The primary header length covers the conversation header plus the payload. For example,
      // 100 payload bytes give 104 here and a total length of 114.
      this.priHeader_ = new PrimaryHeader(
                                length + ConversationHeader.HeaderLength,
                                priority,
                                (PrimaryHeader.FlagSet)
                                  (pooledBuffers ? 0x1000 : 0),
                                0,
                                segmentType);
      // The state is kept only so it can be handed back through the listener.
      this.state_ = state;

    } // Request constructor #1 : Single buffer


    /// <summary> This constructor is used when the data has
    /// already been packetized and written into multiple
    /// byte buffers.
    ///
    /// </summary>
    /// <param name="data"> the data byte buffers.
    /// Not necessarily null terminated.</param>
    /// <param name="segmentType"> the segment type.</param>
    /// <param name="requestNumber"> the request number.</param>
    /// <param name="priority"> the I/O priority.</param>
    /// <param name="sendListener"> the send listener.</param>
    /// <param name="conversationId"> the conversation ID.</param>
    /// <param name="pooledBuffers"> do the buffers come
    /// from a pooled source.</param>
    /// <param name="state"> generic state which is preserved. It is 
    /// returned by ISendListener's OnSendComplete(...) call.
    /// </param>
    public Request(IByteBuffer[] data,
                   JFAPSegmentType segmentType,
                   ushort requestNumber,
                   IoPriority priority, 
                   ISendListener sendListener,
                   ushort conversationId, 
                   bool pooledBuffers, 
                   Object state)
    {
      // Same layout as the single-buffer constructor: slot 0 holds the headers and the caller's
      // buffers follow in order.
      this.convHeader_ = new ConversationHeader(conversationId, requestNumber);
      this.sendListener_ = sendListener;

      // The number of packets passed in + the primary + conv. headers:
      int numBuffers = data.Length;

      // One extra slot is added at the front for the 14-byte header buffer.
      packetizedData_ = new IByteBuffer[numBuffers + 1];

      // cumulative packet length except the primary + conv. headers :
      int length = 0;
      // The length is the sum of the bytes remaining in each buffer at construction time, e.g. 40
      // + 60 = 100, which becomes 104 with the conversation header.
      for (int i = 0; i < numBuffers; i++)
      {
        // Each buffer is stored by reference; its contents and position are left for the sender to
        // consume.
        packetizedData_[i + 1] = data[i];
        length += data[i].NumberRemaining;
      }

      // allocate 
      packetizedData_[0] = ByteBufferFactory.Instance.Make(totalHeaderLen_);
      // The packet number is left at 0 here; Packetize sets the real value.
      this.priHeader_ = new PrimaryHeader(
                                length + ConversationHeader.HeaderLength,
                                priority,
                                (PrimaryHeader.FlagSet)
                                  (pooledBuffers ? 0x1000 : 0),
                                0,
                                segmentType);
      this.state_ = state;

    } // Request constructor #2 : Multiple buffers 

    /// <summary> Returns the request number.</summary>

    public ushort RequestNumber
    {
      get
      {
        return this.convHeader_.RequestNumber;
      } // get

    } // public ushort RequestNumber

    /// <summary> Returns the segment type</summary>
    public JFAPSegmentType SegmentType
    {
      get
      {
        return this.priHeader_.SegmentType;
      } // get

    } // public JFAPSegmentType SegmentType

    /// <summary> Returns the conversation ID</summary>
    public ushort ConversationId
    {
      get
      {
        return this.convHeader_.Id;
      } // get

    } // public ushort ConversationId

    /// <summary> Returns the I/O priority</summary>
    public IoPriority Priority
    {
      get
      {
        return this.priHeader_.Priority;
      } // get

    } // public IoPriority Priority

    /// <summary> Returns the send listener</summary>
    /// <returns> a handle to the corresponding send listener.</returns>
    public ISendListener SendListener
    {
      get
      {
        return this.sendListener_;
      } // get

    } // public ISendListener SendListener

    /// <summary> Does the underlying stream require pooled buffer hints about receiving
    /// the data?
    /// 
    /// </summary>
    /// <returns> true/false.</returns>
    /// <seealso cref="PrimaryHeader.PooledStorage"/>
    public bool PooledBufferHint
    {
      get
      { 
        return this.priHeader_.PooledStorage;
      } // get

    } // public bool PooledBufferHint

    /// <summary> Returns the user state object.
    /// 
    /// </summary>
    /// <returns> the user state object.</returns>
    public Object State
    {
      get
      {
        return this.state_;
      } // get

    } // public Object State

    /// <summary> Assigns the next packet number to this request and writes
    /// the primary and conversation headers into the leading buffer.
    /// </summary>
    /// <param name="packetNumGen">the packet number generator. Used to decide 
    /// the next valid packet number that will go out.
    /// </param>
    /// <returns> array of byte buffers.</returns>
    public IByteBuffer[] Packetize(PacketNumberGenerator packetNumGen)
    {
      // The number is taken at packetize time, so numbers follow the order in which requests are
      // packetized, not the order in which they were built.
      this.priHeader_.PacketNumber = packetNumGen.Next();
      // The primary header is written first and the conversation header immediately after it, into
      // the same 14-byte buffer.
      this.priHeader_.Write(packetizedData_[0]);
      this.convHeader_.Write(packetizedData_[0]);

      // After the two writes, the header buffer's position is at its end; rewinding makes all 14
      // bytes readable by the sender.
      packetizedData_[0].Rewind();
      return packetizedData_;
    } // Packetize(...)

    #endregion

    //------------------------------------------------------------------------------
    // Instance variable section
    //------------------------------------------------------------------------------
    #region private data
    private ISendListener sendListener_;
    /// <summary>
    /// Holds the priority, flags and length; the packet number is filled in only by Packetize.
    /// </summary>
    private PrimaryHeader priHeader_;
    private ConversationHeader convHeader_;
    /// <summary>
    /// Slot 0 is the 14-byte header buffer; slots 1 onwards are the payload buffers in send order.
    /// </summary>
    private IByteBuffer[] packetizedData_;
    private Object state_;

    //------------------------------------------------------------------------------
    // Definitions pertaining to private data should follow here.
    //------------------------------------------------------------------------------
    private static readonly int totalHeaderLen_ = PrimaryHeader.HeaderLength + ConversationHeader.HeaderLength;

    #endregion private data
  } // class Request
}
