using System.Collections.Generic;

namespace IBM.XMS.Core
{
  /// <summary>
  /// The Disposition is a property of the message and is used to determine whether the message can be 
  /// re-delivered.  Disposition applies when the client is connected to a WebSphere MQ queue manager 
  /// and the message is being send to a WebSphere MQ queue. In this case, it determines the MQRO_DISCARD_MSG 
  /// option. 
  /// 
  /// When the client is connected to a service integration bus, Disposition is ignored.
  /// </summary>
  public enum Disposition
  {
    /// <summary>
    /// A Discard disposistion maps onto MQRO_DISCARD_MSG on the WMQ wire protocol
    /// and defines that the message will not be redelivered. This is the default setting for a 
    /// WMQ hosting a Queue and a messages Disposistion on that protocol.
    /// </summary>
    Discard = 0,

    /// <summary>
    /// A Hold disposistion maps onto the abscense of the MQRO_DISCARD_MSG on the WMQ wire protocol
    /// and defines that the message will be redelivered. This is default setting for a 
    /// WMQI hosting a Topic and a messages Disposition on the [WebSphere Transport for] MQ protocol.
    /// </summary>
    Hold = 1,
  }
}
