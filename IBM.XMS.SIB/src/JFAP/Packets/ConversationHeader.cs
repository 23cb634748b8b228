using System;

using IBM.XMS.Util;

namespace IBM.XMS.SIB.JFAP.Packets
{
  /// <summary> The JFAP conversation header.</summary>

  class ConversationHeader
  {
    /// <summary>
    /// Registered under a shared name rather than the type, so it shares trace settings with
    /// SegmentStartHeader.
    /// </summary>
    private static TraceComponent tc = 
      Tr.Register("PacketHeaders", 
                  JFAPUtils.sTrace_GroupJFAP, 
                  JFAPUtils.sTrace_MessageFile);


    //------------------------------------------------------------------------------
    // Method section
    //------------------------------------------------------------------------------

    ////////////////////////////////////////////////////////
    // Public methods
    ////////////////////////////////////////////////////////
    // ----------------------------------------
    // Method: ConversationHeader
    /// <summary> This constructor constructs a new ConversationHeader object from
    /// passed-in values of the parameters. It is
    /// used by the client to create a new ConversationHeader object to send
    /// to the SIB core.
    /// </summary>
    /// <param name="conversationId"> the conversation id.</param>
    /// <param name="requestNumber"> the request number.</param>
    // ----------------------------------------
    public ConversationHeader(ushort conversationId, ushort requestNumber)
    {
      // Nothing is validated: any ushort is accepted for either field.
      this.id_ = conversationId;
      this.requestNumber_ = requestNumber;
    }

    //No default constructor, must have all elements of class.

    // ----------------------------------------
    // Method: ConversationHeader
    /// <summary> This constructor is used by the server (i.e receive messages only.) This
    /// will create a ConversationHeader object built from the data passed in.
    /// It takes values from the byte buffer and creates a ConversationHeader
    /// object.
    /// </summary>
    /// <param name="buffer"> the byte buffer to read from.</param>
    /// <exception cref="ArgumentNullException">if buffer is null.</exception>
    /// <exception cref="ArgumentException">if buffer does not have
    /// enough to read a conversation header.</exception>
    /// <seealso cref="IByteBuffer"/>
    // ----------------------------------------
    public ConversationHeader(IByteBuffer buffer)
    {
      // Null is traced and rejected before anything is read.
      if(buffer == null)
      {
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "ConversationHeader::ctor(IByteBuffer) : buffer is null!");
        }
        throw new ArgumentNullException("buffer");
      }

      // Both fields are read without further length checks, so all 4 bytes must be present.
      if(buffer.NumberRemaining < HEADER_LEN)
      {
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "ConversationHeader::ctor(IByteBuffer) : buffer.NumberRemaining[" +
              buffer.NumberRemaining + 
              "] <= " +
              HEADER_LEN +
              "!");
        }
        throw new ArgumentException("buffer not large enough to contain conversation header!");
      }

      {
        IByteBuffer l_bb = buffer;

        // The conversation id comes first and the request number second; Write uses the same
        // order.
        id_ = l_bb.ReadUShort();
        requestNumber_ = l_bb.ReadUShort();
      }
    } // ConversationHeader(...)


    ////////////////////////////////////////////////////////
    // Property section
    ////////////////////////////////////////////////////////
    // ----------------------------------------
    // Property: HeaderLength
    /// <summary> Returns the length of a conversation header.</summary>
    /// <returns> the length of a conversation header.</returns>
    // ----------------------------------------
    public static int HeaderLength
    {
      get
      {
        // 4 bytes: conversation id (2) and request number (2).
        return HEADER_LEN;
      } // get

    } // public int HeaderLength

    // ----------------------------------------
    // Property: Id
    /// <summary> Returns the conversation id for this object.</summary>
    /// <returns> the conversation id.</returns>
    // ----------------------------------------
    public ushort Id
    {
      get
      {
        return this.id_;
      } // get

      set
      {
        this.id_ = value;
      } // set

    } // public ushort Id

    // ----------------------------------------
    // Property: RequestNumber
    /// <summary> Returns the request number for this object.</summary>
    /// <returns> the request number.</returns>
    // ----------------------------------------
    public ushort RequestNumber
    {
      get
      {
        return this.requestNumber_;
      } // get

      set
      {
        this.requestNumber_ = value;
      } // set

    } // public ushort RequestNumber

    // ----------------------------------------
    // Method: Write
    /// <summary> This method writes the content of
    /// the conversation header to the given byte buffer.
    /// 
    /// </summary>
    /// <param name="buffer">the byte buffer to write to.
    /// </param>
    /// <exception cref="ArgumentNullException">thrown if buffer is null.</exception>
    /// <exception cref="ArgumentOutOfRangeException">thrown if the buffer
    /// cannot accomodate the write.
    /// </exception>
    /// <returns> the byte buffer. This is the same buffer that was passed to the method.</returns>
    // ----------------------------------------
    public IByteBuffer Write(IByteBuffer buffer)
    {
      // Null is traced and rejected before any write.
      if(buffer == null)
      {
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "ConversationHeader::Write(IByteBuffer) : buffer is null!");
        }
        throw new ArgumentNullException("buffer");
      }

      // The write needs all 4 bytes and leaves the buffer untouched if they do not fit.
      if(buffer.NumberRemaining < HEADER_LEN)
      {
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "ConversationHeader::Write(IByteBuffer) : buffer.NumberRemaining[" +
              buffer.NumberRemaining +
              "] < HEADER_LEN [" +
              HEADER_LEN +
              "]!");
        }
        throw new ArgumentOutOfRangeException("buffer");
      }

      {
        IByteBuffer l_bb = buffer;

        // Order must match the buffer constructor: id, then request number.
        l_bb.WriteUShort(id_);
        l_bb.WriteUShort(requestNumber_);
      }

      // The same buffer is returned, advanced by 4 bytes, so it can be followed by further writes.
      return buffer;
    } // Write(...)

    #region private data

    #region member variables
    // These fields can be modified via the property methods above for public (read/write) access.
    private ushort id_ = 0;
    /// <summary>
    /// Correlates a response with its request; RequestTable is keyed by a ushort id.
    /// </summary>
    private ushort requestNumber_;
    #endregion member variables
    //------------------------------------------------------------------------------
    // Instance variable section
    //------------------------------------------------------------------------------
    // Definitions pertaining to private data should follow here
    #region private constant
    private const int HEADER_LEN = 4;
    #endregion private constant
    #endregion private data
  } // class ConversationHeader
}
