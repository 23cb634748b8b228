using IBM.XMS.Util;

namespace IBM.XMS.SIB.JFAP
{
  /// <summary> The packet number generator class.
  /// <p>
  /// This class is used for generating packet numbers for JFAP send requests.
  /// </p>
  /// </summary>
  class PacketNumberGenerator
  {
    //------------------------------------------------------------------------------
    // Method section
    //------------------------------------------------------------------------------
    #region public methods

    /// <summary> Returns the next packet number.
    /// 
    /// A byte value in the range [0..255], wrapping to 0.
    /// </summary>
    /// <returns> the next packet number.</returns>
    public byte Next()
    {
      // Post-increment returns the current value, so the first number is 0. Byte arithmetic here
      // wraps, so after 255 the next number is 0 again: 254, 255, 0, 1.
      return this.numGen_++;
    } // public Next

    #endregion public methods

    //------------------------------------------------------------------------------
    // Instance variables
    //------------------------------------------------------------------------------
    #region private data

    private byte numGen_ = 0;

    #endregion private data
  }
}
