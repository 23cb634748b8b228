using System;

namespace IBM.XMS.Formats.MFP
{
  /// <summary>
  /// Thrown when an attempt to copy a message fails.
  /// </summary>
  public class MessageCopyFailedException : Exception
  {
    /// <summary>
    /// Each constructor passes its arguments straight to Exception; the cause-only form leaves the
    /// message null so the default text is used.
    /// </summary>
    public MessageCopyFailedException()
      : base()
    {
    }

    /// <param name="cause">the exception that caused this exception to be thrown.</param>
    public MessageCopyFailedException(Exception cause)
      : base(null, cause)
    {
    }

    /// <param name="message">the message string of this exception</param>
    public MessageCopyFailedException(String message)
      : base(message)
    {
    }

    /// <param name="message">the message string of this exception</param>
    /// <param name="cause">the exception that caused this exception to be thrown.</param>
    public MessageCopyFailedException(String message, Exception cause)
      : base(message, cause)
    {
    }

  }
}
