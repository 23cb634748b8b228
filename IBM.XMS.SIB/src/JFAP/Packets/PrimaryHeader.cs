using System;

using IBM.XMS.Util;
using IBM.XMS.SIB.JFAP;

namespace IBM.XMS.SIB.JFAP.Packets
{
  /// <summary> This class represents the JFAP primary header.</summary>
  class PrimaryHeader
  {
    // --------------------------------------------------------------------------
    // Use this tracecomponent instance to enable method entry/exit tracing
    // --------------------------------------------------------------------------
    private static readonly TraceComponent tc = 
      Tr.Register(typeof(PrimaryHeader),
                  JFAPUtils.sTrace_GroupJFAP,
                  JFAPUtils.sTrace_MessageFile);

    //------------------------------------------------------------------------------
    // Interface section
    // This mask will return the bit field for the priority value in the Flags
    // field of the primary header.
    //------------------------------------------------------------------------------
    // --------------------------------------------------------------------------
    // Definitions followed by private data
    // --------------------------------------------------------------------------

    /// <summary> Priority field mask.</summary>
    private const uint priorityMask_ = 0xF;

    ////////////////////////////////////////////////////////
    // Constructors
    ////////////////////////////////////////////////////////
    // ----------------------------------------------------
    // Method: PrimaryHeader
    /// <summary> Basic constructor with no specified parameters
    /// which constructs a PrimaryHeader object without reading
    /// it from the Byte Buffer.
    /// </summary>
    // ----------------------------------------------------
    public PrimaryHeader()
    {
      // A default header has no payload, so its total length is the 10 header bytes alone.
      length_ = HEADER_LEN;
      // Segment type, priority and flags start at neutral values and are expected to be set
      // through the properties before Write.
      segmentType_ = JFAPSegmentType.Unknown;
      packetNumber_ = 0;
      priority_ = IoPriority.MsgMedium;
      flags_ = 0;
    }

    /// <summary> This is a factory method that constructs a PrimaryHeader object
    /// by reading values from the byte buffer. The buffer must not be empty.
    /// 
    /// This method never returns null.
    /// </summary>
    /// <param name="buffer"> the byte buffer to read values from. Must not be null.</param>
    /// <returns> the constructed PrimaryHeader object.</returns>
    /// <exception cref="ArgumentNullException">if buffer is null.</exception>
    /// <exception cref="ArgumentException">if the buffer is not large enough.</exception>
    /// <exception cref="InvalidPacketHeaderException">if the primary header is invalid.</exception>
    public static PrimaryHeader Make(IByteBuffer buffer)
    {
      // Reading starts at the buffer's current position and advances it by 10 bytes.
      return new PrimaryHeader(buffer);
    }

    /// <summary> This constructor creates a PrimaryHeader object from
    /// passed-in  values of the parameters. It is
    /// used by the client to create a new PrimaryHeader object to send
    /// to the SIB core.
    /// </summary>
    /// <param name="payLoadLength"> the length of the payload only (i.e. the length
    /// excluding the PrimaryHeader).</param>
    /// <param name="priority"> the priority of this packet. Must be a valid IoPriority
    /// value.</param>
    /// <param name="flags"> the flags. These can be constructed using the values
    /// of FlagSet.</param>
    /// <param name="packetNumber"> the packet number of this packet. Used to ensure
    /// the packets are sent and received in order.</param>
    /// <param name="segmentType"> the segment type for this packet. Must be a valid
    /// SegmentType value.</param>

    public PrimaryHeader(int payLoadLength, 
                         IoPriority priority, 
                         FlagSet flags, 
                         byte packetNumber, 
                         JFAPSegmentType segmentType)
    {

      // The priority is checked against the IoPriority values so that Write never puts an
      // undefined value in the low 4 bits.
      priority_ = priority;
      if (!Enum.IsDefined(typeof(IoPriority), priority_))
      {
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "PrimaryHeader::ctor(payLoadLength,...) : priorty = [" +
              priority_ + 
              "] is invalid!");
        }
        // An invalid priority fails construction, so no header with an undefined priority is built
        // here.
        throw new ArgumentOutOfRangeException("priority", 
                                              priority_, 
                                              "priority is invalid!");
      }


      // Flags are not checked. They are ORed with the priority in Write, so they must not use the
      // low 4 bits (priorityMask_).
      flags_ = flags;
      packetNumber_ = packetNumber;
      
      // The segment type is not checked here, unlike in SegmentStartHeader.
      segmentType_ = segmentType;

      // The length field holds the whole packet including this header. For example, a payload of
      // 104 bytes gives 10 + 104 = 114.
      length_ = HEADER_LEN + payLoadLength;
    } // PrimaryHeader(...)
    ////////////////////////////////////////////////////////

    //------------------------------------------------------------------------------
    // Method section
    //------------------------------------------------------------------------------

    ////////////////////////////////////////////////////////
    // Public methods
    ////////////////////////////////////////////////////////
    ////////////////////////////////////////////////////////
    // Property section
    ////////////////////////////////////////////////////////
    // --------------------------------------------------------
    // Property: Priority
    /// <summary> Returns the priority of this packet. This 
    /// value is defined in IoPriority.</summary>
    /// <returns>The priority of this packet. </returns>
    /// <exception cref="ArgumentOutOfRangeException">Thrown 
    /// if the priority being set
    /// is invalid per the definition of valid priority values
    /// in IoPriority.
    /// </exception>
    /// <seealso cref="IoPriority"/>
    // --------------------------------------------------------
    public IoPriority Priority
    {
      get
      {
        return priority_;
      } // get

      // The same rule as the constructor applies: only defined IoPriority values are accepted.
      set
      {
        // chk parameters :
        if (!Enum.IsDefined(typeof(IoPriority), value))
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "PrimaryHeader::ctor(payLoadLength,...) : priorty = [" +
                value +
                "] is invalid!");
          }
          throw new ArgumentOutOfRangeException("priority",
                                                value,
                                                "priority is invalid!");
        }
        priority_ = value;
      } // set

    } // public IoPriority Priority

    // --------------------------------------------------------
    // Property: Flags
    /// <summary> Returns the flags field of the primary header.
    /// Returns a bitmask which can be checked against
    /// FlagSet.
    /// </summary>
    /// <returns>The flags for this packet as a bitmask. 
    ///
    /// The returned bitmask can be ANDed with the values
    /// from the FlagSet to determine
    /// packet options.
    /// </returns>
    /// <seealso cref="FlagSet"/>
    // --------------------------------------------------------
    public FlagSet Flags
    {
      get
      {
        return flags_;
      } // get

      set
      {
        flags_ = value;
      } // set

    } // public FlagSet Flags
    // --------------------------------------------------------
    // Property: PooledStorage
    /// <summary> Returns true if the pooled storage flag bit is set in this
    /// packet's flags.
    /// </summary>
    /// <returns>
    /// true if pooled storage bit is set in the packet flags; otherwise, returns 
    /// false.</returns>
    // --------------------------------------------------------
    public bool PooledStorage
    {
      get
      {
        // Tests a single bit in the flags (0x1000); other bits do not affect the result.
        if ((flags_ & FlagSet.PooledStorage) == 0)
        {
          return false;
        }
        else
        {
          return true;
        }
      } // get

      set
      {
        // Only the pooled storage bit is set or cleared; the other flags and the priority are left
        // as they are.
        if (value)
        {
          // the bool parameter was true
          flags_ = (flags_ | FlagSet.PooledStorage);
        }
        else
        {
          // the bool parameter was false : clear the flag bit!
          flags_ &= ~FlagSet.PooledStorage;
        }
      } // set

    } // public bool PooledStorage

    // --------------------------------------------------------
    // Property: TransmissionCapacityControl
    /// <summary> Returns true if the transmission capacity control flag bit is set in 
    /// this packet's flags.
    /// </summary>
    /// <returns>
    /// true if the transmission capacity control bit is set in the packet flags; otherwise, returns 
    /// false.</returns>
    // --------------------------------------------------------
    public bool TransmissionCapacityControl
    {
      get
      {
        // Tests the 0x2000 bit only.
        if ((flags_ & FlagSet.TransmissionCapicityControl) == 0)
        {
          return false;
        }
        else
        {
          return true;
        }
      } // get

      set
      {
        if (value)
        {
          // the bool parameter was true
          flags_ |= FlagSet.TransmissionCapicityControl;
        }
        else
        {
          // the bool parameter was false : clear the flag bit!
          flags_ &= ~FlagSet.TransmissionCapicityControl;
        }
      } // set

    } // public bool TransmissionCapacityControl

    // --------------------------------------------------------
    // Property: Exchange
    /// <summary> Returns true if the packet is an exchange packet. 
    /// This means that it is part of a transaction that will not be
    /// classed as complete until all exchange packets of a deferred
    /// segment have been received.
    /// 
    /// </summary>
    /// <returns> true if the exchange bit is set in the packet flags; otherwise, returns 
    /// false.</returns>
    // --------------------------------------------------------
    public bool Exchange
    {
      get
      {
        // Tests the 0x4000 bit only.
        if ((flags_ & FlagSet.Exchange) == 0)
          return false;
        else
          return true;
      } // get

      set
      {
        if (value)
        {
          // the bool parameter was true
          flags_ |= FlagSet.Exchange;
        }
        else
        {
          // The AND with the complement clears just this bit and keeps all the others.
          flags_ &= ~FlagSet.Exchange;
        }
      } // set
    } // public bool Exchange

    // --------------------------------------------------------
    // Property: PacketNumber
    /// <summary> Gets or sets the packet number for this packet.
    /// 
    /// This should always be a positive byte value (i.e. positive int value
    /// between 0 to 255).
    /// </summary>
    /// <seealso cref="PrimaryHeader"/>
    // --------------------------------------------------------
    public byte PacketNumber
    {
      // The value is assigned by Request.Packetize from PacketNumberGenerator just before the
      // header is written.
      get
      {
        return packetNumber_;
      } // get

      set
      {
        packetNumber_ = value;
      } // set

    } // public byte PacketNumber

    // --------------------------------------------------------
    // Property: SegmentType
    /// <summary> Gets or sets the segment type for this packet. This
    /// value is defined in SegmentType.</summary>
    /// <returns>The segment type for this packet. This value
    /// is one of the defined values in JFAPSegmentType.</returns>
    /// <seealso cref="JFAPSegmentType"/>
    // --------------------------------------------------------
    public JFAPSegmentType SegmentType
    {
      get
      {
        return segmentType_;
      } // get

      set
      {
        segmentType_ = value;
      } // set

    } // public JFAPSegmentType SegmentType

    // --------------------------------------------------------
    // Property: Length
    /// <summary> Returns the total length of this packet (including the primary
    /// header).</summary>
    /// <returns> the length of data written</returns>
    // --------------------------------------------------------
    public int Length
    {
      get
      {
        // This is the total length written on the wire, header included, not the payload length.
        return length_;
      } // get

    } // public int Length

    // --------------------------------------------------------
    // Method: HeaderLength
    /// <summary> Returns the length of a full primary header. This
    /// is a constant and will not vary.</summary>
    /// <returns> the length of a primary header.</returns>
    // --------------------------------------------------------
    public static int HeaderLength
    {
      get
      {
        // 10 bytes: eye catcher (2), length (4), priority and flags (2), packet number (1),
        // segment type (1).
        return HEADER_LEN;
      } // get

    } // public int HeaderLength

    // --------------------------------------------------------
    // Property: PayloadLength
    /// <summary> This method still uses the length value
    /// encoded within the primary header to calculate the length of the
    /// payload. This method DOES NOT return the length encoded in the
    /// primary header directly, but instead subtracts the length of the
    /// primary header from the current total length value and returns
    /// the result.</summary>
    /// <returns> the length of the payload (i.e excludes the primary header).</returns>
    // --------------------------------------------------------
    public int PayloadLength
    {
      get
      {
        // Derived from the total length, e.g. 114 - 10 = 104. A header that was read is at least
        // 10 bytes long, so this is never negative.
        return length_ - HEADER_LEN;
      } // get

      set
      {
        // Setting the payload length rewrites the total length, e.g. setting 50 makes Length 60.
        length_ = HEADER_LEN + value;
      } // set

    } // public int PayloadLength
    // ----------------------------------------
    // PrimaryHeader
    /// <summary> This constructor is used by the server (i.e receive messages only.)
    /// 
    /// </summary>
    /// <param name="buffer"> the byte buffer to read values from.</param>
    /// <exception cref="ArgumentNullException">
    /// if buffer is null.</exception>
    /// <exception cref="ArgumentException">
    /// if the buffer is empty.</exception>
    /// <exception cref="InvalidPacketHeaderException">
    /// This exception is thrown when one of the following two
    /// conditions are met:
    /// <p>The contents of the primary header do not match the basic
    /// lengths that the header should encode.</p>
    /// <p>The priority values encoded in the primary header fall
    /// outside the range of defined values in IoPriority.</p>
    /// </exception>
    /// <seealso cref="IByteBuffer"/>
    // ----------------------------------------
    public PrimaryHeader(IByteBuffer buffer)
    {
      // Both checks run before anything is read, so a short buffer leaves its position unchanged.
      if (buffer == null)
        throw new ArgumentNullException("buffer");
      // NumberRemaining must cover all 10 header bytes, because the fields below are read without
      // any further length checks.
      if (buffer.NumberRemaining < HEADER_LEN)
        throw new ArgumentException("buffer not large enough to contain primary header!");

      {

        IByteBuffer l_bb = buffer;

        // 1. Get eye catchers
        ushort eyeCatchers = l_bb.ReadUShort();

        // A wrong eye catcher means the stream is not positioned at a JFAP header; parsing stops
        // here with only 2 bytes consumed.
        if (eyeCatchers != eyeCatcher_)
        {
          throw new InvalidPacketHeaderException("PrimaryHeader eyecatcher invalid!");
        }

        // 2. Get Length
        length_ = l_bb.ReadInt();
        // The length counts the header itself, so any value below 10 cannot be valid. Whether the
        // payload has actually arrived is not checked here.
        if (length_ < HEADER_LEN)
        {
          throw new InvalidPacketHeaderException("PrimaryHeader length invalid!");
        }

        // 3. Get priority & flags
        uint priorityFlag = (uint)l_bb.ReadUShort();
        // The priority and the flags share one 16-bit field: the low 4 bits are the priority and
        // the rest are flags.
        uint l_tmpPri = priorityFlag & priorityMask_;
        priority_ = (IoPriority)l_tmpPri;   // for better performance first assign and later validate it!
        {
          // Casting any integer to an enum succeeds in C#, so the value is validated explicitly
          // after the cast.
          if (!Enum.IsDefined(typeof(IoPriority), priority_))
          {
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "PrimaryHeader::ctor(IByteBuffer) : priorty [" +
                  priority_ +
                  "] is invalid!");
            }
            // An invalid priority fails the whole header, even though the eye catcher and length
            // were valid.
            throw new InvalidPacketHeaderException("PrimaryHeader priority is invalid!");
          } // if ! Enum.IsDefined()...

        }

        // the bits outside the priority mask hold the flags.
        flags_ = (FlagSet)(priorityFlag & ~priorityMask_);

        // 4. Get Packet Number
        packetNumber_ = l_bb.Read();

        // 5. Get (defaulted) Segment type
        segmentType_ = (JFAPSegmentType)l_bb.Read();

      }

    } // PrimaryHeader(...)


    /// <summary>This method writes the content of
    /// the primary header to the given byte buffer.
    /// </summary>
    /// <param name="buffer">the byte buffer to write to.
    /// </param>
    /// <exception cref="ArgumentNullException">if
    /// buffer is null.</exception>
    /// <exception cref="ArgumentOutOfRangeException">if 
    /// the buffer does not have
    /// enough room for the primary header.</exception>
    /// <seealso cref="IByteBuffer"/>
    public IByteBuffer Write(IByteBuffer buffer)
    {
      // Both checks run before any write, so a buffer that is too short is left untouched.
      if (buffer == null)
        throw new ArgumentNullException("buffer");
      // All 10 bytes must fit, because the writes below do not check the space again.
      if (buffer.NumberRemaining < HEADER_LEN)
        throw new ArgumentOutOfRangeException("buffer");

      {
        // Fields are written in exactly the order the buffer constructor reads them; changing one
        // side breaks the other.
        IByteBuffer l_bb = buffer;
        // 1. Put eye catchers
        l_bb.WriteUShort(eyeCatcher_);

        // 2. Put length
        l_bb.WriteInt(length_);

        // 3. Put priority & flags
        uint priorityFlag = (uint)flags_ | (uint)priority_;
        // Flags and priority fit in 16 bits; for example, the pooled storage flag plus priority p
        // gives 0x1000 | p.
        l_bb.WriteUShort((ushort)priorityFlag); // cast it back to ushort type!

        // 4. Put Packet Number
        l_bb.Write(packetNumber_);

        // 5. Put Segment type
        l_bb.Write((byte)segmentType_);
      }

      // The same buffer is returned with its position advanced by 10 bytes.
      return buffer;
    } // Write(...)

    //------------------------------------------------------------------------------
    // Instance variable section
    //------------------------------------------------------------------------------
    #region private data

    //------------------------------------------------------------------------------
    // Interface section
    // These are all the bit flags of interest that will be encoded in the
    // flags field of the primary header.
    //------------------------------------------------------------------------------
    [FlagsAttribute()]
    public enum FlagSet : uint
    {
      /// <summary> Pooled storage bit</summary>
      PooledStorage = 0x1000,
      /// <summary> Transmisssion capicity control bit</summary>
      TransmissionCapicityControl = 0x2000,
      /// <summary> Exchange bit</summary>
      Exchange = 0x4000,
      /// <summary> Reserved bits.</summary>
      Reserved = 0x8FF0,
    } // public enum FlagSet

    // --------------------------------------------------------------------------
    // Field length definition
    // --------------------------------------------------------------------------
    /// <summary> Total Length of the primary header.</summary>
    private const int HEADER_LEN = 10;

    // --------------------------------------------------------------------------
    // Eye catcher values definition.
    /// <summary> Constant Value of 'eyeCatcher'.</summary>
    private const ushort eyeCatcher_ = (ushort)0xBEEF;

    /// <summary>
    /// Only bits outside the low 4 are expected here; the low 4 bits carry the priority on the
    /// wire.
    /// </summary>
    private FlagSet flags_;
    private IoPriority priority_;
    private byte packetNumber_;

    private JFAPSegmentType segmentType_;
    /// <summary>
    /// The total packet length, header included, written as a 4-byte int.
    /// </summary>
    private int length_;
    #endregion private data
  } // class PrimaryHeader
}
