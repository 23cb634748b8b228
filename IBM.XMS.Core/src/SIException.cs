using System;
using IBM.XMS.Util;

namespace IBM.XMS.Core
{
  /// <summary>
  /// Base of all SI* exceptions. Note that it may not be thrown directly by the
  /// core SPI implementation under any circumstances.
  /// </summary>
  //-----------------------------
  // SIException Class Definition
  //-----------------------------
  public class SIException : System.Exception
  {
    /// <summary>
    /// Base class: SIException carries ExceptionReason and ExceptionInserts for subclasses to
    /// override; the defaults are 1 and an empty array.
    /// </summary>
    public SIException()
      : base()
    {
    }

    /// <summary>
    /// Construct a SIException with a message
    /// </summary>
    /// <param name="msg">A message</param>
    public SIException(string msg)
      : base(msg)
    {
    }

    /// <summary>
    /// Create an SIException based on another exception
    /// </summary>
    /// <param name="exception">The exception to base this object on</param>
    public SIException(System.Exception exception)
      : base("No information given.", exception)
    {
    }

    /// <summary>
    /// Create an SIException specifying a detail message and exception
    /// </summary>
    /// <param name="msg">The exception message</param>
    /// <param name="exception">The exception this SIException is based on</param>
    public SIException(string msg, System.Exception exception)
	    : base(msg, exception)
    {
    }

    /// <summary>
    /// Gets the exception reason of this exception.
    /// </summary>
    /// <remarks>
    /// This will normally be the reason integer and the set of inserts used to construct
    /// an exception message via NLS.
    /// <p>
    /// See the class comment for details about the significance of the
    /// <code>getExceptionReason</code> value.
    /// It should normally reflect the semantic content of the encapsulated
    /// exception.
    /// </remarks>
    public virtual int ExceptionReason
    {
      get 
      {
        // Default implementation returns one.
        return 1;
      }
    }


    /// <summary>
    /// Gets the exception inserts of this exception.
    /// </summary>
    /// <remarks>
    /// This will normally be the set of inserts used to construct
    /// an exception message via NLS.
    /// <p>
    /// See the class comment for details about the significance of the
    /// <code>ExceptionInserts</code> value.
    /// It should normally reflect the semantic content of the encapsulated
    /// exception.
    /// </remarks>
    public virtual string[] ExceptionInserts
    {
      get 
      {
        // Default implementation returns an empty array as inserts are an optional
        // extra.
        return new string[]{};
      }
    }

  } // end class SIException




  /// <summary>
  /// An SIAuthenticationException is thrown when a connection cannot be constructed
  /// or a message cannot be sent via that connection due to an invalid password specification or
  /// similar error.
  /// </summary>
  //------------------------------------
  // SIAuthenticationException Definition
  //------------------------------------
  public class SIAuthenticationException : SIException
  {
    /// <summary>
    /// Derives straight from SIException, not from the state or configuration branches.
    /// </summary>
    public SIAuthenticationException()
      : base()
    {
    }

    /// <summary>
    /// Construct an SIAuthenticationException with a message
    /// </summary>
    /// <param name="msg">A message</param>
    public SIAuthenticationException(string msg)
      : base(msg)
    {
    }

    /// <summary>
    /// Create an SIAuthenticationException based on another exception
    /// </summary>
    /// <param name="exception">The exception to base this object onto</param>
    public SIAuthenticationException(System.Exception exception)
      : base(exception)
    {
    }


    /// <summary>
    /// Create an SIAuthenticationException using a message and an exception
    /// </summary>
    /// <param name="msg">A message</param>
    /// <param name="exception">An exception</param>
    public SIAuthenticationException(string msg, System.Exception exception)
      : base(msg, exception)
    {
    }
  } // end SIAuthenticationException class definition


  /// <summary>
  /// Thrown to indicate that a method cannot be called in the current
  /// state of an object or SPI component.
  /// </summary>
  //--------------------------------------------
  // SINotPossibleInCurrentStateException Definition
  //--------------------------------------------
  public class SINotPossibleInCurrentStateException : SIException
  {
    /// <summary>
    /// Base of the state-related branch; catching this also catches the connection-unavailable,
    /// destination-locked, durable-subscription, session, temporary-destination and transaction
    /// exceptions below.
    /// </summary>
    public SINotPossibleInCurrentStateException()
      : base()
    {
    }

    /// <summary>
    /// Construct a SINotPossibleInCurrentStateException with a message
    /// </summary>
    /// <param name="msg">A message</param>
    public SINotPossibleInCurrentStateException(string msg)
      : base(msg)
    {
    }

    /// <summary>
    /// Create a SINotPossibleInCurrentStateException based on another exception
    /// </summary>
    /// <param name="exception">The exception to base this object onto</param>
    public SINotPossibleInCurrentStateException(System.Exception exception)
      : base(exception)
    {
    }

    /// <summary>
    /// Create a SINotPossibleInCurrentStateException using a message and an exception
    /// </summary>
    /// <param name="msg">A message</param>
    /// <param name="exception">An exception</param>
    public SINotPossibleInCurrentStateException(string msg, System.Exception exception)
      : base(msg, exception)
    {
    }
  } // end SINotPossibleInCurrentStateException class definition



  /// <summary>
  /// SIConnectionUnavailableException is thrown if the connection partner is
  /// temporarily unavailable. In that situation, an retried operation later
  /// may work.
  /// </summary>
  //-----------------------------------------------
  // SIConnectionUnavailableException Definition
  //-----------------------------------------------
  public class SIConnectionUnavailableException : SINotPossibleInCurrentStateException
  {
    /// <summary>
    /// Subclass of the state exception, so handlers for SINotPossibleInCurrentStateException catch
    /// it too.
    /// </summary>
    public SIConnectionUnavailableException()
      : base()
    {
    }

    /// <summary>
    /// Construct a SIConnectionUnavailableException with a message
    /// </summary>
    /// <param name="msg">A message</param>
    public SIConnectionUnavailableException(string msg)
      : base(msg)
    {
    }

    /// <summary>
    /// Create a SIConnectionUnavailableException based on another exception
    /// </summary>
    /// <param name="exception">The exception to base this object onto</param>
    public SIConnectionUnavailableException(System.Exception exception)
      : base(exception)
    {
    }

    /// <summary>
    /// Create a SIConnectionUnavailableException using a message and an exception
    /// </summary>
    /// <param name="msg">A message</param>
    /// <param name="exception">An exception</param>
    public SIConnectionUnavailableException(string msg, System.Exception exception)
      : base(msg, exception)
    {
    }
  } // end SIConnectionUnavailableException class definition



  /// <summary>
  /// SIConnectionDroppedException is thrown if a connection was lost, and
  /// an automatic reconnect could not (yet?) be made.
  /// </summary>
  //-----------------------------------------------
  // SIConnectionDroppedException Definition
  //-----------------------------------------------
  public class SIConnectionDroppedException : SIConnectionUnavailableException
  {
    /// <summary>
    /// Deepest connection branch: SIConnectionDroppedException is an
    /// SIConnectionUnavailableException and therefore an SINotPossibleInCurrentStateException.
    /// </summary>
    public SIConnectionDroppedException()
      : base()
    {
    }

    /// <summary>
    /// Construct a SIConnectionDroppedException with a message
    /// </summary>
    /// <param name="msg">A message</param>
    public SIConnectionDroppedException(string msg)
      : base(msg)
    {
    }

    /// <summary>
    /// Create a SIConnectionDroppedException based on another exception
    /// </summary>
    /// <param name="exception">The exception to base this object onto</param>
    public SIConnectionDroppedException(System.Exception exception)
      : base(exception)
    {
    }

    /// <summary>
    /// Create a SIConnectionDroppedException using a message and an exception
    /// </summary>
    /// <param name="msg">A message</param>
    /// <param name="exception">An exception</param>
    public SIConnectionDroppedException(string msg, System.Exception exception)
      : base(msg, exception)
    {
    }
  } // end SIConnectionDroppedException class definition



  /// <summary>
  /// SIResourceException is thrown when an internal error confirming
  /// resources is detected, such as log full, or disk failure.
  /// </summary>
  //----------------------------------
  // SIResourceException Definition
  //----------------------------------
  public class SIResourceException : SIException
  {
    /// <summary>
    /// Base of the resource branch; connection-lost, limit-exceeded, rollback and store exceptions
    /// derive from it.
    /// </summary>
    public SIResourceException()
      : base()
    {
    }

    /// <summary>
    /// Construct a SIResourceException with a message
    /// </summary>
    /// <param name="msg">A message</param>
    public SIResourceException(string msg)
      : base(msg)
    {
    }

    /// <summary>
    /// Create a SIResourceException based on another exception
    /// </summary>
    /// <param name="exception">The exception to base this object onto</param>
    public SIResourceException(System.Exception exception)
      : base(exception)
    {
    }

    /// <summary>
    /// Create a SIResourceException using a message and an exception
    /// </summary>
    /// <param name="msg">A message</param>
    /// <param name="exception">An exception</param>
    public SIResourceException(string msg, System.Exception exception)
      : base(msg, exception)
    {
    }
  } // end SIResourceException class definition


  /// <summary>
  /// SIConnectionLost exception is thrown if the underlying connection has been lost. This may
  /// occur due to a disconnection in the underlying network, or because one of the
  /// servers associated with a connection failed.
  /// </summary>
  //----------------------------------------
  // SIConnectionLostException Definition
  //----------------------------------------
  public class SIConnectionLostException : SIResourceException
  {
    /// <summary>
    /// This is the type passed to ISICoreConnectionListener.CommsFailure; it sits under the
    /// resource branch, not under SIConnectionUnavailableException.
    /// </summary>
    public SIConnectionLostException()
      : base()
    {
    }

    /// <summary>
    /// Construct a SIConnectionLostException with a message
    /// </summary>
    /// <param name="msg">A message</param>
    public SIConnectionLostException(string msg)
      : base(msg)
    {
    }

    /// <summary>
    /// Create a SIConnectionLostException based on another exception
    /// </summary>
    /// <param name="exception">The exception to base this object onto</param>
    public SIConnectionLostException(System.Exception exception)
      : base(exception)
    {
    }

    /// <summary>
    /// Create a SIConnectionLostException using a message and an exception
    /// </summary>
    /// <param name="msg">A message</param>
    /// <param name="exception">An exception</param>
    public SIConnectionLostException(string msg, System.Exception exception)
      : base(msg, exception)
    {
    }
  } // end SIConnectionLostException class definition


  /// <summary>
  /// An SIDestinationLockedException is thrown when an attempt is made by a 
  /// consumer to create a new ConsumerSession
  /// for the same (non-temporary, non-durable) destination as an existing ConsumerSession where that
  /// destination does not allow exclusive access. Another client might be intentionally
  /// or accidentally interfering with the message processing which the client has been delegated.
  /// Alternatively, the programming of the initiating client may be at fault.
  /// </summary>
  //-----------------------------------------------
  // SIDestinationLockedException Definition
  //-----------------------------------------------
  public class SIDestinationLockedException : SINotPossibleInCurrentStateException
  {
    /// <summary>
    /// Under the state branch, so code catching the general state exception handles a locked
    /// destination too.
    /// </summary>
    public SIDestinationLockedException()
      : base()
    {
    }

    /// <summary>
    /// Construct a SIDestinationLockedException with a message
    /// </summary>
    /// <param name="msg">A message</param>
    public SIDestinationLockedException(string msg)
      : base(msg)
    {
    }

    /// <summary>
    /// Create a SIDestinationLockedException based on another exception
    /// </summary>
    /// <param name="exception">The exception to base this object onto</param>
    public SIDestinationLockedException(System.Exception exception)
      : base(exception)
    {
    }

    /// <summary>
    /// Create a SIDestinationLockedException using a message and an exception
    /// </summary>
    /// <param name="msg">A message</param>
    /// <param name="exception">An exception</param>
    public SIDestinationLockedException(string msg, System.Exception exception)
      : base(msg, exception)
    {
    }
  } // end SIDestinationLockedException class definition



  /// <summary>
  /// Thrown to indicate that the destination indicated by a
  /// destination address containing does not exist.
  /// </summary>
  public class SIDestinationNotFoundException : SIException
  {
    /// <summary>
    /// Derives straight from SIException; SIDestinationWrongTypeException extends it, so a catch
    /// for not-found also catches wrong-type.
    /// </summary>
    public SIDestinationNotFoundException()
      : base()
    {
    }

    /// <summary>
    /// Construct a SIDestinationNotFoundException with a message
    /// </summary>
    /// <param name="msg">A message</param>
    public SIDestinationNotFoundException(string msg)
      : base(msg)
    {
    }

    /// <summary>
    /// Create a SIDestinationNotFoundException based on another exception
    /// </summary>
    /// <param name="exception">The exception to base this object onto</param>
    public SIDestinationNotFoundException(System.Exception exception)
      : base(exception)
    {
    }

    /// <summary>
    /// Create a SIDestinationNotFoundException using a message and an exception
    /// </summary>
    /// <param name="msg">A message</param>
    /// <param name="exception">An exception</param>
    public SIDestinationNotFoundException(string msg, System.Exception exception)
      : base(msg, exception)
    {
    }
  } // end class SIDestinationNotFoundException 



  /// <summary>
  /// Thrown to indicate that the destination name
  /// was found but kind of destination is incompatible with the intended
  /// use.
  /// </summary>
  public class SIDestinationWrongTypeException : SIDestinationNotFoundException
  {
    /// <summary>
    /// Catch this before SIDestinationNotFoundException, since the base catch also matches it.
    /// </summary>
    public SIDestinationWrongTypeException()
      : base()
    {
    }

    /// <summary>
    /// Construct a SIDestinationWrongTypeException with a message
    /// </summary>
    /// <param name="msg">A message</param>
    public SIDestinationWrongTypeException(string msg)
      : base(msg)
    {
    }

    /// <summary>
    /// Create a SIDestinationWrongTypeException based on another exception
    /// </summary>
    /// <param name="exception">The exception to base this object onto</param>
    public SIDestinationWrongTypeException(System.Exception exception)
      : base(exception)
    {
    }

    /// <summary>
    /// Create a SIDestinationWrongTypeException using a message and an exception
    /// </summary>
    /// <param name="msg">A message</param>
    /// <param name="exception">An exception</param>
    public SIDestinationWrongTypeException(string msg, System.Exception exception)
      : base(msg, exception)
    {
    }
  } // end SIDestinationWrongTypeException class definition



  /// <summary>
  /// Indicates that the method has been called incorrectly,
  /// for example with an invalid parameter.
  /// </summary>
  //--------------------------------------------
  // SIIncorrectCallException Definition
  //--------------------------------------------
  public class SIIncorrectCallException : SIException
  {
    /// <summary>
    /// Only message constructors exist; no inner-exception overload, so a cause cannot be chained.
    /// </summary>
    public SIIncorrectCallException()
      : base()
    {
    }

    /// <summary>
    /// Construct a SIIncorrectCallException with a message
    /// </summary>
    /// <param name="message">A message</param>
    public SIIncorrectCallException(string message)
      : base(message)
    {
    }
  } // end SIIncorrectCallException class definition



  /// <summary>
  /// Callback given the batch of locked messages; it is registered through
  /// IConsumerSession.RegisterAsynchConsumerCallback.
  /// </summary>
  public delegate void AsynchConsumeMessagesCallback(ILockedMessageEnumeration lockedMessages);


  /// <summary>
  /// This exception is thrown if a call is made to the discriminator factory create 
  /// method with an insufficient specification of the type of object that is to be 
  /// created
  /// </summary>
  public class SIDiscriminatorSyntaxException:SIIncorrectCallException
  {
    /// <summary>
    /// Inherits the message-only constructor set of SIIncorrectCallException.
    /// </summary>
    public SIDiscriminatorSyntaxException()
      : base()
    {
    }

    /// <summary>
    /// Create an SIDiscriminatorSyntaxException with a message
    /// </summary>
    /// <param name="msg">The message</param>
    public SIDiscriminatorSyntaxException(string msg)
      : base(msg)
    {
    }
  } // end SIDiscriminatorSyntaxException class definition



  /// <summary>
  /// SIDurableSubscriptionAlreadyExistsException is thrown if a durable subscription
  /// that is being created already exists.
  /// </summary>
  public class SIDurableSubscriptionAlreadyExistsException : SINotPossibleInCurrentStateException
  {
    /// <summary>
    /// No constructor that takes only an inner exception.
    /// </summary>
    public SIDurableSubscriptionAlreadyExistsException()
      : base()
    {
    }

    /// <summary>
    /// Create an SIDurableSubscriptionAlreadyExistsException with a message
    /// </summary>
    /// <param name="msg">The message</param>
    public SIDurableSubscriptionAlreadyExistsException(string msg)
      : base(msg)
    {
    }

    /// <summary>
    /// Create an SIDurableSubscriptionAlreadyExistsException using a message and an exception
    /// </summary>
    /// <param name="msg">A message</param>
    /// <param name="exception">An exception</param>
    public SIDurableSubscriptionAlreadyExistsException(string msg, System.Exception exception)
      : base(msg, exception)
    {
    }
  }  // end SIDurableSubscriptionAlreadyExistsException clas definition



  /// <summary>
  /// SIDurableSubscriptionMismatchException is thrown if a the specifications of
  /// a durable subscription do not match the existing subscription.
  /// The specifications include the discriminator, the selector, and 
  /// whether or not the subscription is no-local. Also included in 
  /// the mismatch check is the clientID of the connection that is creating 
  /// (or attempting to create) the durable subscription.
  /// </summary>
  //------------------------------------------------------
  // SIDurableSubscriptionMismatchException Definition
  //------------------------------------------------------
  public class SIDurableSubscriptionMismatchException : SINotPossibleInCurrentStateException
  {
    /// <summary>
    /// No constructor that takes only an inner exception.
    /// </summary>
    public SIDurableSubscriptionMismatchException()
      : base()
    {
    }

    /// <summary>
    /// Create an SIDurableSubscriptionMismatchException with a message
    /// </summary>
    /// <param name="msg">The message</param>
    public SIDurableSubscriptionMismatchException(string msg)
      : base(msg)
    {
    }

    /// <summary>
    /// Create an SIDurableSubscriptionMismatchException using a message and an exception
    /// </summary>
    /// <param name="msg">A message</param>
    /// <param name="exception">An exception</param>
    public SIDurableSubscriptionMismatchException(string msg, System.Exception exception)
      : base(msg, exception)
    {
    }
  }



  /// <summary>
  /// SIDurableSubscriptionNotFoundException is thrown if an attempt is made to delete a durable subscription 
  /// which does not exist.  
  /// 
  /// If an attempt is made to create a durable subscription which does not exist, a new subscription will 
  /// be created such that a client which takes a long time to start can 'catch up' with 
  /// messages that it may have missed since the subscription was created.  An exception will not be thrown
  /// unless a problem occurs whilst creating the subscription.
  /// </summary>
  //-----------------------------------------------
  // SIDurableSubscriptionNotFoundException Definition
  //-----------------------------------------------
  public class SIDurableSubscriptionNotFoundException : SINotPossibleInCurrentStateException
  {
    /// <summary>
    /// No constructor that takes only an inner exception.
    /// </summary>
    public SIDurableSubscriptionNotFoundException()
      : base()
    {
    }

    /// <summary>
    /// Construct a SIDurableSubscriptionNotFoundException with a message
    /// </summary>
    /// <param name="msg">A message</param>
    public SIDurableSubscriptionNotFoundException(string msg)
      : base(msg)
    {
    }

    /// <summary>
    /// Create an SIDurableSubscriptionNotFoundException using a message and an exception
    /// </summary>
    /// <param name="msg">A message</param>
    /// <param name="exception">An exception</param>
    public SIDurableSubscriptionNotFoundException(string msg, System.Exception exception)
      : base(msg, exception)
    {
    }
  } // end SIDurableSubscriptionNotFoundException class definition



  /// <summary>
  /// Exception to flag that an internal system error has
  /// occurred in the system. This exception is used to wrap
  /// system exceptions that should not really happen. For example,
  /// a MalformedURLException would occur if an invalid JNDI URL is
  /// used when creating an initial context. This is an internal bug.
  /// </summary>
  //----------------------------------------------
  // SIErrorException Class Definition
  //----------------------------------------------
  public class SIErrorException : System.Exception
  {
    /// <summary>
    /// Derives from System.Exception, not SIException, so catching SIException does not catch it;
    /// it repeats its own ExceptionReason and ExceptionInserts.
    /// </summary>
    public SIErrorException()
      : base()
    {
    }

    /// <summary>
    /// Construct a SIErrorException with a message
    /// </summary>
    /// <param name="msg">A message</param>
    public SIErrorException(string msg)
      : base(msg)
    {
    }

    /// <summary>
    /// Create an SIErrorException based on another exception
    /// </summary>
    /// <param name="exception">The exception to base this object on</param>
    public SIErrorException(System.Exception exception)
      : base("No information given.", exception)
    {
    }

    /// <summary>
    /// Create an SIErrorException specifying a detail message and exception
    /// </summary>
    /// <param name="msg">The exception message</param>
    /// <param name="exception">The exception this SIErrorException is based on</param>
    public SIErrorException(string msg, System.Exception exception)
      : base(msg, exception)
    {
    }

    /// <summary>
    /// Gets the exception reason of this exception.
    /// </summary>
    public virtual int ExceptionReason
    {
      // Not an override of SIException's member; the two hierarchies only look alike.
      get
      {
        // Default implementation returns one.
        return 1;
      }
    }


    /// <summary>
    /// Gets the exception inserts of this exception.
    /// </summary>
    public virtual string[] ExceptionInserts
    {
      get
      {
        // Default implementation returns an empty array as inserts are an optional
        // extra.
        return new string[] { };
      }
    }
  } // end class SIErrorException



  /// <summary>
  /// This exception is thrown if a call is made to a factory method with an insufficient
  /// specification of the type of object that is to be created
  /// </summary>
  public class SIInsufficientDataForFactoryTypeException : SIIncorrectCallException
  {
    /// <summary>
    /// Message-only constructors, as with its base.
    /// </summary>
    public SIInsufficientDataForFactoryTypeException()
      : base()
    {
    }

    /// <summary>
    /// Create an SIInsufficientDataForFactoryTypeException with a message
    /// </summary>
    /// <param name="msg">The message</param>
    public SIInsufficientDataForFactoryTypeException(string msg)
      : base(msg)
    {
    }
  } // end SIInsufficientDataForFactoryTypeException class definition



  /// <summary>
  /// This exception is thrown when a invalid destination prefix is detected.
  /// </summary>
  public class SIInvalidDestinationPrefixException : SIIncorrectCallException
  {
    /// <summary>
    /// SICoreUtils.IsDestinationPrefixValid is the matching check.
    /// </summary>
    public SIInvalidDestinationPrefixException()
      : base()
    {
    }

    /// <summary>
    /// Create an SIInvalidDestinationPrefixException with a message
    /// </summary>
    /// <param name="msg">The message</param>
    public SIInvalidDestinationPrefixException(string msg)
      : base(msg)
    {
    }
  } // end SIInvalidDestinationPrefixException class definition



  /// <summary>
  /// SILimitExceededException is thrown when attempting to increase
  /// the number of IDs previously allocated.
  /// </summary>
  //----------------------------------------------
  // SILimitExceededException Class Definition
  //----------------------------------------------
  public class SILimitExceededException : SIResourceException
  {
    /// <summary>
    /// Resource branch, so SIResourceException handlers catch it.
    /// </summary>
    public SILimitExceededException()
      : base()
    {
    }

    /// <summary>
    /// Construct a SILimitExceededException with a message
    /// </summary>
    /// <param name="msg">A message</param>
    public SILimitExceededException(string msg)
      : base(msg)
    {
    }

    /// <summary>
    /// Create an SILimitExceededException based on another exception
    /// </summary>
    /// <param name="exception">The exception to base this object on</param>
    public SILimitExceededException(System.Exception exception)
      : base(exception)
    {
    }


    /// <summary>
    /// Create an SILimitExceededException using a message and an exception
    /// </summary>
    /// <param name="msg">A message</param>
    /// <param name="exception">An exception</param>
    public SILimitExceededException(string msg, System.Exception exception)
      : base(msg, exception)
    {
    }
  } // end SILimitExceededException class definition




  /// <summary>
  /// This exception is thrown if an attempt is made to call a method which requires
  /// one or more message handles but no message handles were supplied.
  /// </summary>
  //---------------------------------------------
  // SIMessageNotLockedException Class Definition
  //---------------------------------------------
  public abstract class SIMessageNotLockedException : SINotPossibleInCurrentStateException
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="msg">A message</param>
    public SIMessageNotLockedException(string msg)
      : base(msg)
    {
    }

    /// <summary>
    /// Accessor for the messages that were not locked
    /// </summary>
    public abstract SIMessageHandle[] UnlockedMessages { get; }
  } // end SIMessageNotLockedException class definition



  /// <summary>
  /// Thrown to indicate that a method cannot be called due to configuration issues,
  /// rather than because of a user error of some kind (i.e. call to the wrong method or
  /// calling with a bad value).
  /// </summary>
  public class SINotPossibleInCurrentConfigurationException : SIException
  {
    /// <summary>
    /// Base of the configuration branch; SINotAuthorizedException derives from it, so it does not
    /// sit under SIAuthenticationException.
    /// </summary>
    public SINotPossibleInCurrentConfigurationException()
      : base()
    {
    }

    /// <summary>
    /// Construct a SINotPossibleInCurrentConfigurationException with a message
    /// </summary>
    /// <param name="msg">A message</param>
    public SINotPossibleInCurrentConfigurationException(string msg)
      : base(msg)
    {
    }

    /// <summary>
    /// Create a SINotPossibleInCurrentConfigurationException based on another exception
    /// </summary>
    /// <param name="exception">The exception to base this object onto</param>
    public SINotPossibleInCurrentConfigurationException(System.Exception exception)
      : base(exception)
    {
    }

    /// <summary>
    /// Create a SINotPossibleInCurrentConfigurationException using a message and an exception
    /// </summary>
    /// <param name="msg">A message</param>
    /// <param name="exception">An exception</param>
    public SINotPossibleInCurrentConfigurationException(string msg, System.Exception exception)
      : base(msg, exception)
    {
    }
  } // end SINotPossibleInCurrentConfigurationException class definition



  /// <summary>
  /// An SINotAuthorizedException is thrown when attempting to create a connection to a remote server
  /// using a ConnectionFactory, such as the XMSConnectionFactory, that specifies 
  /// authentication and the information is incorrect 
  /// or a message is being processed with a security context, such as a JAAS Subject, that is 
  /// not authorized to perform an operation.  (How these security-contexts are associated with a 
  /// connection or message is currently beyond the scope of this documentation).
  /// </summary>
  public class SINotAuthorizedException : SINotPossibleInCurrentConfigurationException
  {
    /// <summary>
    /// Not related to SIAuthenticationException; catching one does not catch the other.
    /// </summary>
    public SINotAuthorizedException()
      : base()
    {
    }

    /// <summary>
    /// Construct an SINotAuthorizedException with a message
    /// </summary>
    /// <param name="msg">The message</param>
    public SINotAuthorizedException(string msg)
      : base(msg)
    {
    }

    /// <summary>
    /// Create an SINotAuthorizedException based on another exception
    /// </summary>
    /// <param name="exception">The exception to base this object onto</param>
    public SINotAuthorizedException(System.Exception exception)
      : base(exception)
    {
    }

    /// <summary>
    /// Create an SINotAuthorizedException using a message and an exception
    /// </summary>
    /// <param name="msg">A message</param>
    /// <param name="exception">An exception</param>
    public SINotAuthorizedException(string msg, System.Exception exception)
      : base(msg, exception)
    {
    }
  } // end SINotAuthorizedException class definition




  /// <summary>
  /// This exception is thrown to announce that the transaction
  /// has been rolled back. In a transacted session, rollback
  /// causes all unacknowledged work to be redelivered.
  /// </summary>
  //--------------------------------------
  // SIRollbackException Definition
  //--------------------------------------
  public class SIRollbackException : SIResourceException
  {
    /// <summary>
    /// Under the resource branch, not the transaction exception, which is under the state branch.
    /// </summary>
    public SIRollbackException()
      : base()
    {
    }

    /// <summary>
    /// Construct a SIRollbackException with a message
    /// </summary>
    /// <param name="msg">A message</param>
    public SIRollbackException(string msg)
      : base(msg)
    {
    }

    /// <summary>
    /// Create a SIRollbackException based on another exception
    /// </summary>
    /// <param name="exception">The exception to base this object onto</param>
    public SIRollbackException(System.Exception exception)
      : base(exception)
    {
    }

    /// <summary>
    /// Create a SIRollbackException using a message and an exception
    /// </summary>
    /// <param name="msg">A message</param>
    /// <param name="exception">An exception</param>
    public SIRollbackException(string msg, System.Exception exception)
      : base(msg, exception)
    {
    }
  } // end SIRollbackException class definition



  /// <summary>
  /// This exception is thrown if a selector is malformed.
  /// </summary>
  public class SISelectorSyntaxException : SIIncorrectCallException
  {
    /// <summary>
    /// Message-only constructors.
    /// </summary>
    public SISelectorSyntaxException()
      : base()
    {
    }

    /// <summary>
    /// Create a SISelectorSyntaxException with a message
    /// </summary>
    /// <param name="msg">The message</param>
    public SISelectorSyntaxException(string msg)
      : base(msg)
    {
    }
  } // end SISelectorSyntaxException class definition




  /// <summary>
  /// SISessionUnavailableException is thrown if a method is called
  /// on a MISession (Consumer- or ProducerSession) which is isn't currently
  /// in a state which allows the method to be called.
  /// Typically, the method has been called during a consumer 
  /// callback, but the MISession has been closed asynchronously.
  /// </summary>
  //--------------------------------------
  // SISessionUnavailableException
  //--------------------------------------
  public class SISessionUnavailableException : SINotPossibleInCurrentStateException
  {
    /// <summary>
    /// Under the state branch; SISessionDroppedException extends it.
    /// </summary>
    public SISessionUnavailableException()
      : base()
    {
    }

    /// <summary>
    /// Construct a SISessionUnavailableException with a message
    /// </summary>
    /// <param name="msg">A message</param>
    public SISessionUnavailableException(string msg)
      : base(msg)
    {
    }

    /// <summary>
    /// Create a SISessionUnavailableException based on another exception
    /// </summary>
    /// <param name="exception">The exception to base this object onto</param>
    public SISessionUnavailableException(System.Exception exception)
      : base(exception)
    {
    }

    /// <summary>
    /// Create a SISessionUnavailableException using a message and an exception
    /// </summary>
    /// <param name="msg">A message</param>
    /// <param name="exception">An exception</param>
    public SISessionUnavailableException(string msg, System.Exception exception)
      : base(msg, exception)
    {
    }
  } // end SISessionUnavailableException class definition




  /// <summary>
  /// SISessionDroppedException is thrown if a method is called
  /// on an MISession (Consumer- or ProducerSession) which has been closed due
  /// to an underlying communication failure.
  /// </summary>
  //--------------------------------------
  // SISessionDroppedException Definition
  //--------------------------------------
  public class SISessionDroppedException : SISessionUnavailableException
  {
    /// <summary>
    /// A session-unavailable exception, so handlers for either catch it.
    /// </summary>
    public SISessionDroppedException()
      : base()
    {
    }

    /// <summary>
    /// Construct a SISessionDroppedException with a message
    /// </summary>
    /// <param name="msg">A message</param>
    public SISessionDroppedException(string msg)
      : base(msg)
    {
    }

    /// <summary>
    /// Create a SISessionDroppedException based on another exception
    /// </summary>
    /// <param name="exception">The exception to base this object onto</param>
    public SISessionDroppedException(System.Exception exception)
      : base(exception)
    {
    }

    /// <summary>
    /// Create a SISessionDroppedException using a message and an exception
    /// </summary>
    /// <param name="msg">A message</param>
    /// <param name="exception">An exception</param>
    public SISessionDroppedException(string msg, System.Exception exception)
      : base(msg, exception)
    {
    }
  } // end SISessionDroppedException class definition




  /// <summary>
  /// SIStoreException is thrown when an internal error in the
  /// Store management is detected, such as log full, or disk failure.
  /// </summary>
  //--------------------------------------
  // SIStoreException Definition
  //--------------------------------------
  public class SIStoreException : SIResourceException
  {
    /// <summary>
    /// Resource branch.
    /// </summary>
    public SIStoreException()
      : base()
    {
    }

    /// <summary>
    /// Construct a SIStoreException with a message
    /// </summary>
    /// <param name="msg">A message</param>
    public SIStoreException(string msg)
      : base(msg)
    {
    }

    /// <summary>
    /// Create a SIStoreException based on another exception
    /// </summary>
    /// <param name="exception">The exception to base this object onto</param>
    public SIStoreException(System.Exception exception)
      : base(exception)
    {
    }

    /// <summary>
    /// Create a SIStoreException using a message and an exception
    /// </summary>
    /// <param name="msg">A message</param>
    /// <param name="exception">An exception</param>
    public SIStoreException(string msg, System.Exception exception)
      : base(msg, exception)
    {
    }
  } // end SIStoreException class definition


  /// <summary>
  /// Exception thrown to indicate that the specified temporary destination
  /// could not be found. For example, that a requested reply destination
  /// was no longer available when the reply was due.
  /// </summary>
  //--------------------------------------------------
  // SITemporaryDestinationNotFoundException Definition
  //--------------------------------------------------
  public class SITemporaryDestinationNotFoundException : SINotPossibleInCurrentStateException
  {
    /// <summary>
    /// Under the state branch, not under SIDestinationNotFoundException.
    /// </summary>
    public SITemporaryDestinationNotFoundException()
      : base()
    {
    }

    /// <summary>
    /// Create an SITemporaryDestinationNotFoundException with a message
    /// </summary>
    /// <param name="msg">The message</param>
    public SITemporaryDestinationNotFoundException(string msg)
      : base(msg)
    {
    }

    /// <summary>
    /// Create an SITemporaryDestinationNotFoundException based on another exception
    /// </summary>
    /// <param name="exception">The exception to base this object onto</param>
    public SITemporaryDestinationNotFoundException(System.Exception exception)
      : base(exception)
    {
    }

    /// <summary>
    /// Create an SITemporaryDestinationNotFoundException using a message and an exception
    /// </summary>
    /// <param name="msg">A message</param>
    /// <param name="exception">An exception</param>
    public SITemporaryDestinationNotFoundException(string msg, System.Exception exception)
      : base(msg, exception)
    {
    }
  } // end SITemporaryDestinationNotFoundException class definition




  /// <summary>
  /// SITransactionException is thrown if an illegial transition occurs.
  /// For example, if confirm is called by a BrowserSession.
  /// </summary>
  //--------------------------------------
  // SITransactionException Definition
  //--------------------------------------
  public class SITransactionException : SINotPossibleInCurrentStateException
  {
    /// <summary>
    /// Under the state branch, unlike SIRollbackException.
    /// </summary>
    public SITransactionException()
      : base()
    {
    }

    /// <summary>
    /// Construct an SITransactionException with a message
    /// </summary>
    /// <param name="msg">A message</param>
    public SITransactionException(string msg)
      : base(msg)
    {
    }

    /// <summary>
    /// Create an SITransactionException based on another exception
    /// </summary>
    /// <param name="exception">The exception to base this object onto</param>
    public SITransactionException(System.Exception exception)
      : base(exception)
    {
    }

    /// <summary>
    /// Create an SITransactionException using a message and an exception
    /// </summary>
    /// <param name="msg">A message</param>
    /// <param name="exception">An exception</param>
    public SITransactionException(string msg, System.Exception exception)
      : base(msg, exception)
    {
    }
  } // end SITransactionException class definition
}
