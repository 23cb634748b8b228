using System;

namespace IBM.XMS.Formats.MFP
{
  /// <summary>
  /// Signals that a JmfMessage object cannot be converted to the implementation
  /// type required.
  /// </summary>
  public class IncorrectMessageTypeException : Exception
  {
    /// <summary>
    /// Each constructor passes its arguments straight to Exception; the cause-only form leaves the
    /// message null so the default text is used.
    /// </summary>
    public IncorrectMessageTypeException()
      : base()
    {
    }

    /// <param name="cause">the exception that caused this exception to be thrown.</param>
    public IncorrectMessageTypeException(Exception cause)
      : base(null, cause)
    {
    }

    /// <param name="message">the message string of this exception</param>
    public IncorrectMessageTypeException(String message)
      : base(message)
    {
    }

    /// <param name="message">the message string of this exception</param>
    /// <param name="cause">the exception that caused this exception to be thrown.</param>
    public IncorrectMessageTypeException(String message, Exception cause)
      : base(message, cause)
    {
    }

  }
}
