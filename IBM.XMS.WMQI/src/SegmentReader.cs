using System;
using IBM.XMS.Core;
using IBM.XMS.WMQI;
using IBM.XMS.Util;

namespace IBM.XMS.WMQI
{
  /// <summary>
  /// SegmentReader is a helper class which is used to read fully from a 
  /// conversation a whole segment. Since we don't tell the broker the
  /// size of the total message before we start sending it we can also use
  /// this class to determine whether the underlying conversation has
  /// disconnected or not
  /// </summary>
  internal class SegmentReader
  {
    private static TraceComponent tc = Tr.Register(typeof(SegmentReader),
                                                   "XmsWmqi",
                                                   "IBM.XMS.NLS.CWSWIMessages");

    private static NLSHelper nls = tc.NLSHelper;

    // A segment header in the Wmqi protocol is 6 bytes long
    private const int SEG_HDR_SIZE = 6;

    // The default magic number which must prefix each segment
    private const UInt16 DEFAULT_MAGIC = 0xCAB1;

    // The underlying conversation to use for reads
    private IConversation conversation;

    // A buffer that contains a complete message after a Get call
    private IByteBuffer buffer;

    /// <summary>
    /// One header buffer is reused on every Get, so a single SegmentReader must not be read from
    /// two threads at once.
    /// </summary>
    private IByteBuffer segHdrBuffer = ByteBufferFactory.Instance.Make(SEG_HDR_SIZE);

    private int maxMessageSize;

    /// <summary>
    /// Create a Segment reader which works in the given conversation 
    /// The conversation is used for partial reads as required
    /// </summary>
    /// <param name="conversation">
    /// Provides the transport based reads to obtain the messages from
    /// </param>
    /// <param name="maxMessageSize">
    /// Maximum size of message that is allowed to be obtained
    /// </param>
    public SegmentReader(
        IConversation conversation,
        int maxMessageSize)
    {
      this.conversation = conversation;
      this.maxMessageSize = maxMessageSize;
    }

    /// <summary>
    /// We need this to help with IPv6 so we can get the address for
    /// multicast and publish messages.
    /// </summary>
    public IByteBuffer Buffer
    {
        get
        {
            return buffer;
        }
        set
        {
            buffer = value;
        }
    }


    /// <summary>
    /// Get a segment from the conversation. Read out the header first and then read
    /// byte by byte until we have read out all the data that is specified in the
    /// IntValue of the header.
    /// </summary>
    /// <returns>
    /// a byte buffer with a fully built segment in it that is ready for processing.
    /// </returns>
    public IByteBuffer Get()
    {
      buffer = null;

      // The position is rewound before the read so it starts at 0, and rewound again after it so
      // the header is parsed from offset 0.
      segHdrBuffer.Rewind();

      ReadFully(segHdrBuffer, SEG_HDR_SIZE);

      segHdrBuffer.Rewind();

      UInt16 magic = segHdrBuffer.ReadUShort();

      // The first two header bytes must equal DEFAULT_MAGIC. A mismatch means the stream is out of
      // step, and reading stops with an exception.
      if (magic != DEFAULT_MAGIC)
      {
        String s = nls.FormatResString("INVALID_HEADER_MAGIC_CWSWI0110", magic);
        throw new SIException(s);
      }

      // The length field counts only the payload that follows the 6-byte header. For example, a
      // value of 100 gives a 106-byte buffer. Only the upper bound is checked, not negative
      // values.
      int messageLength = segHdrBuffer.ReadInt();

      if (messageLength > maxMessageSize)
      {
        String s = nls.FormatResString("INVALID_HEADER_MSGLEN_CWSWI0111", messageLength);
        throw new SIException(s);
      }

      buffer = ByteBufferFactory.Instance.Make(messageLength + SEG_HDR_SIZE);
      buffer.Rewind();

      // The header is written back in front of the payload, so the returned buffer holds the whole
      // segment and starts at offset 0 after the rewind.
      buffer.WriteUShort(magic);
      buffer.WriteInt(messageLength);

      ReadFully(buffer, messageLength);

      buffer.Rewind();

      return buffer;
    }

    /// <summary>
    /// Read a certain amount of bytes into the byte buffer from the conversation.
    /// This will loop until the reads have been filled. Remember that the Conversation
    /// receive call is defined to return after any portion of the byte buffer is filled.
    /// This may happen even if the underlying comms were pretty much at death. Therefore
    /// we use this method to read a certain amount (specified) or until connection drops
    /// In this design a connection drop is key to ensuring that we have managed memory
    /// well - the read buffers are only as big as they need to be and we don't hold
    /// on to any memory in cases when a connection drop leaves a dangling message.
    /// </summary>
    /// <param name="buf"></param>
    /// <param name="len"></param>
    private void ReadFully(
        IByteBuffer buf,
        int len)
    {
     while (len > 0)
      {
       // We call back into the client connection to 
       // read until we have filled the buffer.
       //
       // During this call the client connection returns
       // when there are enough bytes available.
       //
       int n = conversation.Receive(buf, buf.Position, len);

       // If the result is negative this means that the comms have dropped
       // either through the client connection closing (in which case
       // we wouldn't be reading any more) or our connection cacneller
       // has gone off because of inactivity or something else.

       if (n < 0)
       {
         String s = nls.FormatResString("CONN_DROPPED_CWSWI0112", n);
         throw new SIConnectionDroppedException(s);
       }
       else
       {
         len -= n;
       }
      }
    }

    /// <summary>
    /// pass on the close to the underlying conversation, this
    /// is used to pass a close all the way back to the client
    /// connection 
    /// </summary>
    public void Close()
    {
      conversation.Close();
    }
  }
}
