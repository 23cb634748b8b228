using System;

namespace IBM.XMS.Formats.MFP
{
  /// <summary>
  /// Thrown when an attempt to encode a message fails.
  /// </summary>
  /// <remarks>
  /// This exception is normally only thrown during the proper processing
  /// of reply and remotely put-to messages, although it is also possible
  /// that it could be thrown at other times due to mis-use or mis-work
  /// elsewhere in the inner (internal) layers of code which implement messaging.
  /// </remarks>
  public class MessageEncodeFailedException : Exception
  {
    /// <summary>
    /// Each constructor passes its arguments straight to Exception; the cause-only form leaves the
    /// message null so the default text is used.
    /// </summary>
    public MessageEncodeFailedException()
      : base()
    {
    }

    /// <param name="cause">the exception that caused this exception to be thrown.</param>
    public MessageEncodeFailedException(Exception cause)
      : base(null, cause)
    {
    }

    /// <param name="message">the message string of this exception</param>
    public MessageEncodeFailedException(String message)
      : base(message)
    {
    }

    /// <param name="message">the message string of this exception</param>
    /// <param name="cause">the exception that caused this exception to be thrown.</param>
    public MessageEncodeFailedException(String message, Exception cause)
      : base(message, cause)
    {
    }

  }
}
