using System;

namespace IBM.XMS.Formats.MFP
{
  /// <summary>
  /// Thrown when an attempt to create a message from the message factory fails.
  /// </summary>
  /// <remarks>Can occur when creating a message from a:
  ///
  /// byte[] array (this is the normal case - the non-byte array versions
  /// of the WMQIMessageFactory create methods are not normally accessed by application code) or
  /// when creating a message for a service to be sent (the non-byte array create methods are
  /// normally accessed by application code).
  /// </remarks>
  public class MessageCreateFailedException : Exception
  {
    /// <summary>
    /// Each constructor passes its arguments straight to Exception; the cause-only form leaves the
    /// message null so the default text is used.
    /// </summary>
    public MessageCreateFailedException()
      : base()
    {
    }

    /// <param name="cause">the exception that caused this exception to be thrown.</param>
    public MessageCreateFailedException(Exception cause)
      : base(null, cause)
    {
    }

    /// <param name="message">the message string of this exception</param>
    public MessageCreateFailedException(String message)
      : base(message)
    {
    }

    /// <param name="message">the message string of this exception</param>
    /// <param name="cause">the exception that caused this exception to be thrown.</param>
    public MessageCreateFailedException(String message, Exception cause)
      : base(message, cause)
    {
    }

  }
}
