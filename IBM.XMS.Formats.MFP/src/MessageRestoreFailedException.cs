using System;

namespace IBM.XMS.Formats.MFP
{
  /// <summary>
  /// Signals that a JmfMessage is being restored incorrectly...
  /// </summary>
  public class MessageRestoreFailedException : Exception
  {
    /// <summary>
    /// Each constructor passes its arguments straight to Exception; the cause-only form leaves the
    /// message null so the default text is used.
    /// </summary>
    public MessageRestoreFailedException()
      : base()
    {
    }

    /// <param name="cause">the exception that caused this exception to be thrown.</param>
    public MessageRestoreFailedException(Exception cause)
      : base(null, cause)
    {
    }

    /// <param name="message">the message string of this exception</param>
    public MessageRestoreFailedException(String message)
      : base(message)
    {
    }

    /// <param name="message">the message string of this exception</param>
    /// <param name="cause">the exception that caused this exception to be thrown.</param>
    public MessageRestoreFailedException(String message, Exception cause)
      : base(message, cause)
    {
    }

  }
}
