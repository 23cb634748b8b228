namespace IBM.XMS.Formats.MFP.WMQI
{
  /// <summary>
  /// Accessor numbers and case values of the envelope schema (Schema/WmqiEnvelopSchema.cs) for the
  /// JMS parts of a broker message, under the names WmqiJmsMessageImpl uses. Fields are numbered in
  /// the order they appear in the schema, the choices after them, starting at 144.
  /// </summary>
  internal sealed class WIRE
  {
    /// <summary>
    /// Fields and choices of the message.
    /// </summary>
    internal sealed class MsgStruc
    {
      /// <summary>Sender timestamp of the envelope header (extend1.rel1_2/timestamp).</summary>
      internal const int senderTimestamp = 6;
      /// <summary>Reply-to discriminator (payload.normal/reply).</summary>
      internal const int ReplyToDiscriminator = 12;
      internal const int JMSCorrelationID = 17;
      internal const int JMSTimestamp = 18;
      /// <summary>The JMS type string (body.jms/JMSType).</summary>
      internal const int MessageDiscriminator = 19;
      internal const int MsgExpiration = 21;
      internal const int JMSRedelivered = 22;
      /// <summary>The list of typed properties (body.jms/properties.stdProperties).</summary>
      internal const int JmsProperties = 23;

      /// <summary>Choice extend0: its second case carries the persistence flags.</summary>
      internal const int Persistence = 146;
      /// <summary>Choice extend1, inside extend0.</summary>
      internal const int LegacyPersistence = 148;
      internal const int ReplyToDiscriminatorEncoding = 150;
      internal const int JMSCorrelationIDEncoding = 153;
      internal const int JMSTimeStampEncoding = 154;
      /// <summary>Choice of the JMS type string.</summary>
      internal const int MsgDiscriminatorEncoding = 155;
      internal const int JmsPropertiesEncoding = 156;
      /// <summary>Choice of the JMS body; its cases are the MsgBody values.</summary>
      internal const int MsgBodyEncoding = 157;
      internal const int MsgBody = 157;
    }

    /// <summary>
    /// Cases of the JMS body choice.
    /// </summary>
    internal sealed class MsgBody
    {
      internal const int MsgBodyNull_ = 1;
      internal const int MsgBodyObject_ = 2;
      internal const int MsgBodyBytes_ = 3;
      internal const int MsgBodyText_ = 4;
      internal const int MsgBodyStream_ = 5;
      internal const int MsgBodyMap_ = 6;
    }

    /// <summary>
    /// Cases of an optional item: the first case leaves it out, the second holds it.
    /// </summary>
    internal sealed class MqStrEnc
    {
      internal const int MqStrOmit_ = 0;
      internal const int MqStrString_ = 1;
    }

    /// <summary>
    /// The two persistence flags: the envelope's own one and the JMS delivery mode.
    /// </summary>
    internal sealed class PropertyDescriptor
    {
      internal const int PropertyDescriptorPersistent = 10;
      internal const int PropertyDescriptorLegacyInputPersistent = 20;
    }

    /// <summary>
    /// Accessors inside one entry of the property list: its name and the choice of its typed value.
    /// </summary>
    internal sealed class TypedPropertyEntry
    {
      internal const int Type = 0;
      internal const int Value = 9;
    }
  }
}
