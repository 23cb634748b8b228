using System.Collections;

namespace IBM.XMS.Core
{
  /// <summary>
  /// The DestinationConfiguration class returns configuration information held for a 
  /// DestinationDefinition independant of a session.
  /// </summary>
  public interface IDestinationConfiguration
  {
    /// <summary>
    /// Returns the default priority for messages sent on this destination (0-9).
    /// </summary>
    int DefaultPriority { get; }

    /// <summary>
    /// The destination to be used for messages to be sent when 
    /// a ReplyDestination is not specified by the application.
    /// </summary>
    string ExceptionDestination { get; }

    /// <summary>
    /// Gets the destinations name.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Unique identifier for the destination
    /// </summary>
    string UUID { get; }

    /// <summary>
    /// Gets the destinations description.
    /// </summary>
    string Description { get; }

    /// <summary>
    /// A seperate IDictionary of user defined attributes for the destination.
    /// </summary>
    IDictionary DestinationContext { get; }

    /// <summary>
    /// Gets the destination type.
    /// </summary>
    CoreDestinationType DestinationType { get; }

    /// <summary>
    /// Gets the default reliability for messages 
    /// sent to this destination.
    /// 
    /// Messages are sent with the default reliability if a reliability is
    /// not specified on send, or if the reliability specified is greater than
    /// the destination's max reliability.
    /// </summary>
    Reliability DefaultReliability { get; }

    /// <summary>
    /// forwardRoutingPath is an ordered list of destinations to visit after this one
    /// for messages sent to the destination which do not specify a forwardRoutingPath.
    /// After arriving at the destination, messages are sent to the next destination.
    /// 
    /// If the forwardRoutingPath for the sent message is not empty, it replaces this
    /// default forwardRoutingPath.
    ///
    /// If there is a failure while following the forwardRoutingPath, then
    /// the original destination's exceptionDestination will be used, or a system default
    /// if there is no exceptionDestination.
    /// </summary>
    ISIDestinationAddress[] DefaultForwardRoutingPath { get; }

    /// <summary>
    /// Messages sent to message-driven beans onan MQ destination will, on some platforms, 
    /// be passed more than once if the bean fails to acknowledge them. To prevent an endless 
    /// loop of redelivery attempts, after a number of failures (normally 5) MQ will discard the message.
    /// WebSphere Application Server receives such discarded messages and if the maxFailedDelivery attribute is
    /// greater than 0 it will forward them to the backout queue for the MQ queue where the 
    /// message was discarded. It is an administrative action to set the backout queue 
    /// for an MQ queue and so may not be set.
    /// The application server behaviour is to automatically move a message which fails
    /// maxFailedDeliveries times to the backoutQueue destination specified. Failed deliveries
    /// exclude illegal data/privilege failures. If there is an exception in processing a failed
    /// delivery to the back out queue the system places the message on the system exception queue.
    /// </summary>
    int MaxFailedDeliveries { get; }

    /// <summary>
    /// Gets the destinations maxReliability.
    /// </summary>
    Reliability MaxReliability { get; }

    /// <summary>
    /// Gets the replyDestination.
    /// </summary>
    ISIDestinationAddress ReplyDestination { get; }

    /// <summary>
    /// Indicates whether this producer QOS override is enabled. If the value is false
    /// then all producer overrides on this destination are ignored.
    /// </summary>
    bool ProducerQOSOverrideEnabled { get; }

    /// <summary>
    /// Indicates whether this destination may be received from.
    /// </summary>
    bool ReceiveAllowed { get; }

    /// <summary>
    /// Indicates whether this destination should only ever be received
    /// using an exclusive receive.
    /// </summary>
    bool ReceiveExclusive { get; }

    /// <summary>
    /// Indicates whether this destination may be sent to.
    /// </summary>
    bool SendAllowed { get; }
  }
}
