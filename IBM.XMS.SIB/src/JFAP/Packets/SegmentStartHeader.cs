using System;

using IBM.XMS.Util;

namespace IBM.XMS.SIB.JFAP.Packets
{
  /// <summary>This class encapsulates a JFAP segmentStartHeader.
  /// </summary>
  class SegmentStartHeader
  {
    /// <summary>
    /// Shares the "PacketHeaders" trace registration with ConversationHeader.
    /// </summary>
    private static TraceComponent tc = 
      Tr.Register("PacketHeaders", 
                  JFAPUtils.sTrace_GroupJFAP, 
                  JFAPUtils.sTrace_MessageFile);

    ////////////////////////////////////////////////////////////////////////////
    // Constructors
    ////////////////////////////////////////////////////////////////////////////
    // ----------------------------------------
    // Method: SegmentStartHeader
    /// <summary> Constructs a new SegmentStartHeader.</summary>
    /// <param name="totalLength"> the total length.</param>
    /// <param name="segmentType"> the segment type.</param>
    // ----------------------------------------
    public SegmentStartHeader(long totalLength, 
                              JFAPSegmentType segmentType)
    {
      // 1. chk. parameters
      totalLength_ = totalLength;

      // Casting to an enum accepts any number, so the value is checked against the defined
      // JFAPSegmentType values.
      if(!Enum.IsDefined(typeof(JFAPSegmentType), 
                         segmentType))
      {
        // The value is traced in hex to make an undefined segment type easy to spot.
        if(tc.DebugEnabled)
        {
          Tr.Debug(tc, "ctor(): segmentType = " +
                       segmentType.ToString("X") +
                       " is invalid!");
        }
        // Unlike the buffer constructor, a bad value here is an argument error rather than an
        // invalid-header error.
        throw new ArgumentException();
      }
      // The total length is not validated; any long value, including zero or a negative value, is
      // kept.
      segmentType_ = segmentType;
    } // Constructor: SegmentStartHeader(long, JFAPSegmentType)

    // ----------------------------------------
    // Method: SegmentStartHeader
    /// <summary> Constructs a new SegmentStartHeader.</summary>
    /// <param name="totalLength"> the total length.</param>
    /// <param name="segmentType"> the segment type.</param>
    /// <param name="reserved0"> the reserved0 value.</param>
    /// <param name="reserved1"> the reserved1 value.</param>
    /// <param name="reserved2"> the reserved2 value.</param>
    // ----------------------------------------
    public SegmentStartHeader(long totalLength,
                              JFAPSegmentType segmentType,
                              byte reserved0,
                              byte reserved1,
                              byte reserved2) :
      this(totalLength, segmentType)
    {
      // The reserved bytes are stored as given and written back out unchanged.
      this.reserved0_ = reserved0;
      this.reserved1_ = reserved1;
      this.reserved2_ = reserved2;
    } // Constructor: SegmentStartHeader(long, JFAPSegmentType, byte, byte, byte)
    // ----------------------------------------
    // Method: SegmentStartHeader
    /// <summary> Constructs a new SegmentStartHeader from the given byte buffer.
    /// Must not be empty.
    /// </summary>
    /// <param name="buffer">byte buffer.</param>
    /// <exception cref="ArgumentNullException">if buffer is null.</exception>
    /// <exception cref="ArgumentException">if buffer does not have
    /// enough room to construct a SegmentStartHeader.</exception>
    /// <exception cref="InvalidPacketHeaderException">if any part of the start
    /// segment header is not valid.</exception>
    // ----------------------------------------
    public SegmentStartHeader(IByteBuffer buffer)
    {
      // parameter chk
      if (buffer == null)
      {
        // Null is traced and rejected before anything is read.
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "ctor(IByteBuffer) : buffer is null!");
        }
        throw new ArgumentNullException("buffer");
      }
      // All 12 bytes must be present, because the fields below are read without any further length
      // checks.
      if (buffer.NumberRemaining < HEADER_LEN)
      {
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "ctor(IByteBuffer) : buffer.NumberRemaining[" +
              buffer.NumberRemaining +
              "] <= " +
              HEADER_LEN +
              "!");
        }
        // Nothing has been read yet, so the buffer position is unchanged.
        throw new ArgumentException("buffer not large enough to contain conversation header!");
      }

      {
        IByteBuffer l_bb = buffer;

        // 8-byte total length first, then the 1-byte type, then three reserved bytes: 8 + 1 + 3 =
        // 12.
        this.totalLength_ = l_bb.ReadLong();
        // A single byte is read and cast to the enum, then validated below, because the cast
        // itself accepts any value.
        this.segmentType_ = (JFAPSegmentType)l_bb.Read();
        if (!Enum.IsDefined(typeof(JFAPSegmentType), segmentType_))
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "ctor(IByteBuffer) : segmentType [" +
                segmentType_ +
                "] is invalid!");
          }

          // A bad type stops parsing after 9 bytes have been consumed, so the reserved bytes are
          // left unread.
          throw new InvalidPacketHeaderException("StartSegmentHeader segmentType is invalid!");
        }

        // The reserved bytes are read so the buffer advances past the full 12-byte header, and
        // they are kept for round-tripping.
        this.reserved0_ = l_bb.Read();
        this.reserved1_ = l_bb.Read();
        this.reserved2_ = l_bb.Read();

      }
    } // SegmentStartHeader(IByteBuffer buffer) 
    ////////////////////////////////////////////////////////////////////////////

    //------------------------------------------------------------------------------
    // Interface section
    //------------------------------------------------------------------------------
    #region property



    //------------------------------------------------------------------------------
    // Method section
    //------------------------------------------------------------------------------

    ////////////////////////////////////////////////////////
    // Public methods
    ////////////////////////////////////////////////////////
    ////////////////////////////////////////////////////////
    // Property section
    ////////////////////////////////////////////////////////
    // ----------------------------------------
    // Property: TotalLength
    /// <summary> Returns the value of the total length field.</summary>
    /// <returns> the value of the total length field.</returns>
    // ----------------------------------------
    public long TotalLength
    {
      get
      {
        return this.totalLength_;
      } // get

      set
      {
        this.totalLength_ = value;
      } // set

    } // public long TotalLength
    // ----------------------------------------
    // Property: SegmentType
    /// <summary> Returns the value of the segment type field.</summary>
    /// <returns> the value of the segment type.</returns>
    // ----------------------------------------
    public JFAPSegmentType SegmentType
    {
      get
      {
        return this.segmentType_;
      } // get

      set
      {
        // The setter does no validation, unlike both constructors.
        this.segmentType_ = value;
      } // set

    } // public JFAPSegmentType SegmentType
    // ----------------------------------------
    // Property: Reserved0
    /// <summary> Returns the value of reserved0.</summary>
    /// <returns> the reserved0 value.</returns>
    // ----------------------------------------
    public byte Reserved0
    {
      get
      {
        return this.reserved0_;
      } // get

      set
      {
        this.reserved0_ = value;
      } // set

    } // public byte Reserved0
    // ----------------------------------------
    // Property: Reserved1
    /// <summary> Returns the value of reserved1.</summary>
    /// <returns> the reserved1 value.</returns>
    // ----------------------------------------
    public byte Reserved1
    {
      get
      {
        return this.reserved1_;
      } // get

      set
      {
        this.reserved1_ = value;
      } // set

    } // public byte Reserved1
    // ----------------------------------------
    // Property: Reserved2
    /// <summary> Returns the value of reserved2.</summary>
    /// <returns> the reserved2 value.</returns>
    // ----------------------------------------
    public byte Reserved2
    {
      get
      {
        return this.reserved2_;
      } // get

      set
      {
        this.reserved2_ = value;
      } // set

    } // public byte Reserved2
    
    // Length of this header.
    const int HEADER_LEN = 12;

    // Static factory method for a new SegmentStartHeader.
    public static SegmentStartHeader Make(IByteBuffer buffer)
    {
      // Reads from the buffer's current position; the exceptions are the same as for the buffer
      // constructor.
      return new SegmentStartHeader(buffer);
    }
    // ----------------------------------------
    // Property: HeaderLength
    /// <summary> Returns the length of the header.</summary>
    /// <returns> the length of the header.</returns>
    // ----------------------------------------
    public static int HeaderLength
    {
      get
      {
        return SegmentStartHeader.HEADER_LEN;
      } // get

    } // public int HeaderLength

    /// <summary>This method writes the content of
    /// the segment start header to the given byte buffer.
    /// 
    /// </summary>
    /// <param name="buffer">the byte buffer to write to.
    /// </param>
    /// <exception cref="ArgumentNullException">thrown if
    /// buffer is null.</exception>
    /// <exception cref="ArgumentOutOfRangeException">if
    /// there is not enough space remaining to perform the write.
    /// </exception>
    /// <returns> the byte buffer. This is the same buffer that was passed to the method.</returns>
    public IByteBuffer Write(IByteBuffer buffer)
    {
      if (buffer == null)
      {
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "Write(IByteBuffer) : buffer is null!");
        }
        throw new ArgumentNullException("buffer");
      }

      // All 12 bytes must fit; otherwise nothing is written.
      if (buffer.NumberRemaining < SegmentStartHeader.HEADER_LEN)
      {
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "Write(IByteBuffer) : buffer.NumberRemaining[" +
              buffer.NumberRemaining +
              "] < HEADER_LEN [" +
              HEADER_LEN +
              "]!");
        }
        throw new ArgumentOutOfRangeException("buffer");

      }

      {
        // Field order must match the buffer constructor exactly.
        IByteBuffer l_bb = buffer;
        l_bb.WriteLong(totalLength_);
        // The segment type goes out as one byte, so only values that fit in a byte can be written.
        l_bb.Write((byte)segmentType_);
        l_bb.Write(reserved0_);
        l_bb.Write(reserved1_);
        l_bb.Write(reserved2_);
      }
      return buffer;
    } // Write(...)
    #endregion

    //------------------------------------------------------------------------------
    // Instance variable section
    //------------------------------------------------------------------------------
    #region private data

    private long totalLength_;

    private JFAPSegmentType segmentType_;

    private byte reserved0_;
    private byte reserved1_;
    private byte reserved2_;

    #endregion private data
  } // Class: SegmentStartHeader
}
