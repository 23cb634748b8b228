/*
 * Defines the exception hierarchy. Every class derives from XMSException and adds only two
 * constructors, one taking a reason and one taking a reason and an error code. Callers therefore
 * tell failures apart by type and read the code and any linked cause from the base class.
 */
using System;

namespace IBM.XMS
{
  /// <summary>
  /// Base of every exception the library throws: a reason, an error code (the message key)
  /// and the exception that caused it, if any.
  /// </summary>
  [Serializable]
  public class XMSException : Exception
  {
    /// <summary>
    /// Stays null when the one-argument constructor is used, so ErrorCode then returns null.
    /// </summary>
    private string errorCode_;
    /// <summary>
    /// No constructor sets this field. It stays null until a caller assigns LinkedException after
    /// construction.
    /// </summary>
    private Exception linkedException_;

    /// <summary>
    /// The reason becomes Exception.Message through the base constructor.
    /// </summary>
    public XMSException(string reason) : base(reason) {}
    public XMSException(string reason, string errorCode) : base(reason) { errorCode_ = errorCode; }

    public string ErrorCode { get { return errorCode_; } }
    /// <summary>
    /// Because this can be set after construction, a caller wrapping another failure builds the
    /// exception first and then attaches the cause. It is separate from Exception.InnerException,
    /// which these constructors leave null.
    /// </summary>
    public Exception LinkedException { get { return linkedException_; } set { linkedException_ = value; } }
  }

  /// <summary>
  /// Each subclass below has the same shape: two constructors, no fields of their own, and both
  /// pass their arguments straight to XMSException.
  /// </summary>
  [Serializable] public class IllegalStateException : XMSException { public IllegalStateException(string r) : base(r) {} public IllegalStateException(string r, string c) : base(r, c) {} }

  [Serializable] public class InvalidClientIDException : XMSException { public InvalidClientIDException(string r) : base(r) {} public InvalidClientIDException(string r, string c) : base(r, c) {} }

  [Serializable] public class InvalidDestinationException : XMSException { public InvalidDestinationException(string r) : base(r) {} public InvalidDestinationException(string r, string c) : base(r, c) {} }

  [Serializable] public class InvalidSelectorException : XMSException { public InvalidSelectorException(string r) : base(r) {} public InvalidSelectorException(string r, string c) : base(r, c) {} }

  [Serializable] public class MessageEOFException : XMSException { public MessageEOFException(string r) : base(r) {} public MessageEOFException(string r, string c) : base(r, c) {} }

  [Serializable] public class MessageFormatException : XMSException { public MessageFormatException(string r) : base(r) {} public MessageFormatException(string r, string c) : base(r, c) {} }

  [Serializable] public class MessageNotReadableException : XMSException { public MessageNotReadableException(string r) : base(r) {} public MessageNotReadableException(string r, string c) : base(r, c) {} }

  [Serializable] public class MessageNotWriteableException : XMSException { public MessageNotWriteableException(string r) : base(r) {} public MessageNotWriteableException(string r, string c) : base(r, c) {} }

  [Serializable] public class ResourceAllocationException : XMSException { public ResourceAllocationException(string r) : base(r) {} public ResourceAllocationException(string r, string c) : base(r, c) {} }

  [Serializable] public class SecurityException : XMSException { public SecurityException(string r) : base(r) {} public SecurityException(string r, string c) : base(r, c) {} }

  [Serializable] public class TransactionInProgressException : XMSException { public TransactionInProgressException(string r) : base(r) {} public TransactionInProgressException(string r, string c) : base(r, c) {} }

  [Serializable] public class TransactionRolledBackException : XMSException { public TransactionRolledBackException(string r) : base(r) {} public TransactionRolledBackException(string r, string c) : base(r, c) {} }
}
