using System;
using System.Collections;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Formats.MFP
{
  /// <summary>
  /// A JMS message: the API message with the JMS header fields, the JMS properties and a body
  /// whose kind is BodyType. The body accessors are on the IJsJms*Message interfaces.
  /// </summary>
  public interface IJsJmsMessage : IJsApiMessage
  {
    JmsBodyType BodyType { get; set; }

    #region JMS header fields

    PersistenceType JmsDeliveryMode { get; set; }

    long JmsExpiration { get; set; }

    bool IsJmsExpirationSet { get; }

    byte[] JmsDestination { get; set; }

    byte[] JmsReplyTo { get; set; }

    string JmsType { get; set; }

    bool JmsRedelivered { get; set; }

    int JmsXDeliveryCount { get; }

    string JmsXAppId { get; set; }

    void SetJmsXAppId(byte value);

    void SetJmsXAppId(string value);

    #endregion

    #region Properties

    ISet PropertyNameSet { get; }

    object GetObjectProperty(string name);

    void SetObjectProperty(string name, object value);

    /// <summary>
    /// Sets the property, or deletes it when the value is null.
    /// </summary>
    void SetNonNullProperty(string name, object value);

    bool PropertyExists(string name);

    void ClearProperties();

    object GetMessageProperty(string name);

    void SetMessageProperty(string name, object item);

    void DeleteMessageProperty(string name);

    void SetUserProperty(string name, object item);

    #endregion

    void ClearBody();

    #region Setters without the checks of the public ones (the JMS layer has done them)

    IList UncheckedForwardRoutingPath { set; }

    IList UncheckedReverseRoutingPath { set; }

    string UncheckedDiscriminator { set; }

    long UncheckedTimeToLive { set; }

    string UncheckedReplyDiscriminator { set; }

    int UncheckedReplyPriority { set; }

    Reliability UncheckedReplyReliability { set; }

    long UncheckedReplyTimeToLive { set; }

    #endregion
  }
}
