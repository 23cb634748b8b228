using System;

namespace IBM.XMS.SIB.JFAP.Packets
{
  /// <summary> An invalid packet header exception.</summary>

  class InvalidPacketHeaderException : Exception
  {
    ////////////////////////////////////////////////////////////////////////////
    // Constructors
    ////////////////////////////////////////////////////////////////////////////
    // --------------------------------------------------------------------------
    // Method: InvalidPacketHeaderException
    /// <summary> Basic constructor with no specified message</summary>
    // --------------------------------------------------------------------------
    public InvalidPacketHeaderException() : base()
    { }

    // --------------------------------------------------------------------------
    // Method: InvalidPacketHeaderException
    /// <summary> Constructor for message.</summary>
    /// <param name="message"> the message
    /// </param>
    // --------------------------------------------------------------------------
    public InvalidPacketHeaderException(String message) : base(message)
    { }

    // --------------------------------------------------------------------------
    // Method: InvalidPacketHeaderException
    /// <summary> Constructor for message and inner exception
    /// </summary>
    /// <param name="message"> The detailed message for this exception.</param>
    /// <param name="innerException"> The Exception object for inner exception.</param>
    // --------------------------------------------------------------------------
    public InvalidPacketHeaderException(String message, Exception innerException) : 
      base(message, innerException)
    { }
    ////////////////////////////////////////////////////////////////////////////
  }
}
