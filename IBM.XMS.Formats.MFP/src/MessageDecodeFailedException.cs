using System;

namespace IBM.XMS.Formats.MFP
{
  /// <summary>
  /// Thrown when an attempt to decode a message fails.
  /// </summary>
  /// <remarks>
  /// Can occur when creating a message from a:
  ///
  /// byte[] array (this is the normal case - the non-byte array versions
  /// of the WmqiMessageFactory create methods are not normally
  /// accessed by application code) or
  /// when creating a message that is about to be sent.
  /// </remarks>
  public class MessageDecodeFailedException : Exception
  {
    /// <summary>
    /// Each constructor passes its arguments straight to Exception; the cause-only form leaves the
    /// message null so the default text is used.
    /// </summary>
    public MessageDecodeFailedException()
      : base()
    {
    }

    /// <param name="cause">the exception that caused this exception to be thrown.</param>
    public MessageDecodeFailedException(Exception cause)
      : base(null, cause)
    {
    }

    /// <param name="message">the message string of this exception</param>
    public MessageDecodeFailedException(String message)
      : base(message)
    {
    }

    /// <param name="message">the message string of this exception</param>
    /// <param name="cause">the exception that caused this exception to be thrown.</param>
    public MessageDecodeFailedException(String message, Exception cause)
      : base(message, cause)
    {
    }

  }
}
