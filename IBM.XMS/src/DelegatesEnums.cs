/*
 * Declares the two callback delegates and the enums for acknowledge mode, delivery mode and
 * destination type. Each enum gives several names to the same value.
 */
using System;

namespace IBM.XMS
{
  public delegate void MessageListener(IMessage message);
  public delegate void ExceptionListener(Exception exception);
  public enum AcknowledgeMode { NONE = 0, AutoAcknowledge = 1, ClientAcknowledge = 2, DupsOkAcknowledge = 3, SessionTransacted = 4,
    AUTO_ACKNOWLEDGE = AutoAcknowledge, CLIENT_ACKNOWLEDGE = ClientAcknowledge, DUPS_OK_ACKNOWLEDGE = DupsOkAcknowledge,
    SESSION_TRANSACTED = SessionTransacted, Transacted = SessionTransacted, Transactional = SessionTransacted }
  /// <summary>
  /// DEFAULT and APP share 3 and MatchProducer is -1, so a delivery mode can hold values other than
  /// the two persistence values.
  /// </summary>
  public enum DeliveryMode { NonPersistent = 1, Persistent = 2, DEFAULT = 3, NON_PERSISTENT = NonPersistent, PERSISTENT = Persistent,
    APP = DEFAULT, MatchProducer = -1, REPLICATED = 4 }
  public enum DestinationType { Undefined = 0, Queue = 1, Topic = 2, TEMPORARY = 3, QUEUE = Queue, TOPIC = Topic, DESTINATION_TYPE_TOPIC = Topic }
}
