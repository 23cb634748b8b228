/*
 * Holds the standard JMS header values of a WMQ message that has no body, and traces every get and
 * set. The correlation ID is kept as both a string and a byte array. The string setter fills both
 * forms for "ID:" hex values. The bytes setter clears the string so the getter rebuilds it lazily.
 * Delivery mode is not stored separately: it is mapped to and from the integer Persistence value,
 * and TimeToLive derives JMSExpiration from the current time. Most setters reset the inherited
 * cachedToString_ to null after changing a value.
 */
using System;
using System.Text;

using IBM.XMS;
using IBM.XMS.Util;

namespace IBM.XMS.WMQ
{
  /// <summary>
  /// Base class for all messages containing headers, but no message body.
  /// </summary>
  abstract class WmqMessageHeader : WmqMessageProps
  {
    #region Private fields

    // Attributes
    private byte[] jmsMessageIDAsBytes = new byte[24];
    /// <summary>
    /// String form of the correlation ID. It may be null while jmsCorrelationIDAsBytes_ holds a
    /// value; the JMSCorrelationID getter then fills it from the bytes on first read.
    /// </summary>
    private string jmsCorrelationID_;
    /// <summary>
    /// Byte form of the correlation ID. It is non-null only after a bytes set or a string set with
    /// the "ID:" prefix, and CorrelIdIsNative reports exactly that.
    /// </summary>
    private byte[] jmsCorrelationIDAsBytes_;
    private long jmsExpiration_;
    private string jmsMessageID_;
    private int jmsPriority_ = DEFAULT_PRIORITY;
    private bool jmsRedelivered_;
    private long jmsTimestamp_;
    private string jmsType_;
    private string jmsDestinationAsString_;
    private string jmsReplyToAsString_;
    private long timeToLive_;
    /// <summary>
    /// Starts at AS_Q_DEF, so a new header reports Persistent from JMSDeliveryMode with
    /// hideDeliveryMode set to true until a definite persistence is assigned.
    /// </summary>
    private WmqPersistenceType persistence_ = DEFAULT_PERSISTENCE;

    // Internal state
    protected bool hideDeliveryMode;

    // Trace component
    private static readonly TraceComponent tc = Tr.Register(typeof(WmqMessageHeader),
                                           "WMQClient",
                                           "IBM.XMS.NLS.CWSMQMessages");

    #endregion Private fields

    #region Protected static constants

    protected const DeliveryMode DEFAULT_DELIVERY_MODE = DeliveryMode.Persistent;
    protected const int          DEFAULT_PRIORITY      = 4;
    protected const long         DEFAULT_TIMESTAMP     = 0;
    protected const long         DEFAULT_TIME_TO_LIVE  = 0;
    protected const long         DEFAULT_EXPIRATION    = 0;
    protected const bool         DEFAULT_REDELIVERED   = false;
    protected const WmqPersistenceType DEFAULT_PERSISTENCE = WmqPersistenceType.AS_Q_DEF;

    #endregion Protected static constants

    #region Protected fields

    /// <summary>
    /// A three-character prefix that marks a hex-encoded correlation ID; the validation loop and
    /// the HexToBin offset of 3 both skip past it.
    /// </summary>
    protected const string ID_STRING = "ID:";
    protected const string MCD_URI_PREFIX = "mcd://";
    /// <summary>
    /// Read by the JMSType setter. Only "XMS_MESSAGE_TYPE_TEXT" or "XMS_MESSAGE_TYPE_BYTES" lets a
    /// JMSType that starts with MCD_URI_PREFIX be stored; the initial base value rejects it.
    /// </summary>
    protected string messageClass_ = "XMS_MESSAGE_TYPE_BASE";

    #endregion Protected fields

    #region Constructors

    public WmqMessageHeader() : base()
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "ctor()");
      if (tc.EntryEnabled)
        Tr.Exit(tc, "ctor()");
    }

    #endregion

    // **************************************************
    // JMS header values
    // **************************************************

    #region JMSCorrelationID header

    public string JMSCorrelationID
    {
      get
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "JMSCorrelationID.get()");

        // If we have native bytes then convert to a String before we return it
        // the convertsion is done lazily to save cpu cycles
        if (jmsCorrelationID_ == null && CorrelIdIsNative)
        {
          jmsCorrelationID_ = WMQXMSUtil.IdToString(jmsCorrelationIDAsBytes_);
        }

        if (tc.DebugEnabled)
          Tr.Debug(tc, "JMSCorrelationID.get(): Correlation Id = " + jmsCorrelationID_);

        if (tc.EntryEnabled)
          Tr.Exit(tc, "JMSCorrelationID.get()");

        return jmsCorrelationID_;
      }
      set
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "JMSCorrelationID.set()");

        if (tc.DebugEnabled)
          Tr.Debug(tc, "JMSCorrelationID.set(): New CorrelationID = " + value);

        // A null value clears both forms, so CorrelIdIsNative becomes false and the getter returns
        // null.
        if (null == value)
        {
          jmsCorrelationID_ = null;
          jmsCorrelationIDAsBytes_ = null;
        }
        else if (value.StartsWith(ID_STRING))
        {
          bool uc = false;
          int len = value.Length;
          // The length of the string must be even
          if ((len % 2) == 0)
          {
            if (tc.DebugEnabled)
              Tr.Debug(tc, "CorrelationId.set_() : Bad hex string : " + value);
            throw new System.ArgumentException();
          }

          // validate hex digits
          for (int i = 3; i < len; i++)
          {
            char ch = value[i];
            try
            {
              Convert.ToInt32(ch.ToString(), 16);
            }
            catch (System.Exception)
            {
              if (tc.DebugEnabled)
                Tr.Debug(tc, "CorrelationId.set_(): Invalid hex digit in " + value);
              throw new System.ArgumentException();
            }
            if (Char.IsUpper(ch))
            {
              uc = true;
            }
          }
          // Only the hex part is lowercased and the prefix is kept. For example, "ID:0A1B" is
          // stored as "ID:0a1b", which is also what the getter later returns.
          if (uc)
          {
            value = ID_STRING + value.Substring(3).ToLower();
          }
          jmsCorrelationID_ = value;
          // Conversion starts at offset 3, the prefix length, so that only the validated hex
          // digits are turned into bytes.
          jmsCorrelationIDAsBytes_ = WMQXMSUtil.HexToBin(jmsCorrelationID_,3);
        }

        else
        {
          // A plain string has no byte form. Clearing the bytes keeps CorrelIdIsNative false, so
          // the getter returns this text unchanged.
          jmsCorrelationID_ = value;
          jmsCorrelationIDAsBytes_ = null;
        }
        // already marked cached values as invalid/invalidated

        cachedToString_ = null;

        if (tc.EntryEnabled)
          Tr.Exit(tc, "JMSCorrelationID.set()");

      }
    }

    #endregion

    #region JMSCorrelationIDAsBytes header

    /// <summary>
    /// Raw correlation ID bytes. The getter returns the stored array itself, and the setter stores
    /// its own copy of the caller's array.
    /// </summary>
    public byte[] JMSCorrelationIDAsBytes
    {
      get
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "JMSCorrelationIDAsBytes.get()");

        if (tc.DebugEnabled)
        {
          if (jmsCorrelationIDAsBytes_ != null)
          {
            Tr.Bytes(tc, jmsCorrelationIDAsBytes_, 0, jmsCorrelationIDAsBytes_.Length, "JMSCorrelationIDAsBytes.get(): Correlation Id as bytes = ");
          }
          else
          {
            Tr.Debug(tc, "JMSCorrelationIDAsBytes.get(): Correlation Id as bytes is <null>");
          }
        }

        if (tc.EntryEnabled)
          Tr.Exit(tc, "JMSCorrelationIDAsBytes.get()");

        return jmsCorrelationIDAsBytes_;
      }
      set
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "JMSCorrelationIDAsBytes.set()");

        if (tc.DebugEnabled)
        {
          if (value != null)
          {
            Tr.Bytes(tc, value, 0, value.Length, "JMSCorrelationIDAsBytes.set(): New CorrelationID as bytes = ");
          }
          else
          {
            Tr.Debug(tc, "JMSCorrelationIDAsBytes.set(): New CorrelationID as bytes is <null>");
          }
        }

        // As in the string setter, null clears both forms together so the two never disagree.
        if (null == value)
        {
          jmsCorrelationID_ = null;
          jmsCorrelationIDAsBytes_ = null;
        }
        else
        {
          // The caller's array is copied, so later changes to it do not reach the header. The
          // string form is nulled so that the next JMSCorrelationID read derives it from these
          // bytes.
          jmsCorrelationIDAsBytes_ = new byte[value.Length];
          Buffer.BlockCopy(value, 0, jmsCorrelationIDAsBytes_, 0, value.Length);
          jmsCorrelationID_ = null;
        }
        // already marked cached values as invalid/invalidated
        cachedToString_ = null;

        if (tc.EntryEnabled)
          Tr.Exit(tc, "JMSCorrelationIDAsBytes.set()");
      }
    }

    #endregion

    #region JMSDestination header

    /// <summary>
    /// <p><code>JMSDestinationAsString</code> is an implementation specific
    /// addition. It allows convenient access to the get and put Destination values 
    /// as Strings. The String values returned by calls to this property 
    /// can be different to the value returned by a call to the 
    /// <code>JMSDestination</code> property.</p>
    /// </summary>
    public string JMSDestinationAsString
    {
      // This value is held independently of any Destination object; the setter stores the string
      // without checking or converting it.
      get
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "JMSDestinationAsString.get()");

        if (tc.DebugEnabled)
          Tr.Debug(tc, "JMSDestinationAsString.get(): jmsDestinationAsString = ", jmsDestinationAsString_);

        if (tc.EntryEnabled)
          Tr.Exit(tc, "JMSDestinationAsString.get()");

        return jmsDestinationAsString_;
      }
      set
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "JMSDestinationAsString.set()");

        if (tc.DebugEnabled)
          Tr.Debug(tc, "JMSDestinationAsString.set(): jmsDestinationAsString = ", value);

        if (tc.EntryEnabled)
          Tr.Exit(tc, "JMSDestinationAsString.set()");

        jmsDestinationAsString_ = value;
      }
    }

    #endregion

    #region JMSReplyTo header

    /// <summary>
    /// <p><code>JMSReplyToAsString</code> is an implementation specific
    /// addition. It allows convenient access to the get and put ReplyTo values 
    /// as Strings. The String values returned by calls to this property 
    /// can be different to the value returned by a call to the 
    /// <code>JMSReplyTo</code> property.</p>
    /// </summary>
    public string JMSReplyToAsString
    {
      // Like JMSDestinationAsString, this is a plain stored string with no validation.
      get
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "JMSReplyToAsString.get()");

        if (tc.DebugEnabled)
          Tr.Debug(tc, "JMSReplyToAsString.get(): jmsReplyToAsString = ", jmsReplyToAsString_);

        if (tc.EntryEnabled)
          Tr.Exit(tc, "JMSReplyToAsString.get()");

        return jmsReplyToAsString_;
      }
      set
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "JMSReplyToAsString.set()");

        if (tc.DebugEnabled)
          Tr.Debug(tc, "JMSReplyToAsString.set(): jmsReplyToAsString = ", value);

        if (tc.EntryEnabled)
          Tr.Exit(tc, "JMSReplyToAsString.set()");

        jmsReplyToAsString_ = value;
      }
    }

    #endregion

    #region JMSDeliveryMode header

    /// <summary>
    /// Delivery mode has no field of its own: every get and set goes through Persistence, so both
    /// views always agree.
    /// </summary>
    public DeliveryMode JMSDeliveryMode
    {
      get
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "JMSDeliveryMode.get()");

        DeliveryMode deliveryMode;
        // Only the two definite persistence values map directly. Anything else, such as the
        // default AS_Q_DEF, reports Persistent and sets hideDeliveryMode so that the reported mode
        // can be told apart from a real persistent setting.
        switch (Persistence)
        {
          case IBM.WMQ.MQC.MQPER_PERSISTENT:
            deliveryMode = DeliveryMode.Persistent;
            hideDeliveryMode = false;
            break;

          case IBM.WMQ.MQC.MQPER_NOT_PERSISTENT:
            deliveryMode = DeliveryMode.NonPersistent;
            hideDeliveryMode = false;
            break;

          default:
            deliveryMode = DeliveryMode.Persistent;
            hideDeliveryMode = true;
            break;
        }

        if (tc.DebugEnabled)
          Tr.Debug(tc, "JMSDeliveryMode.get(): Delivery mode = " + deliveryMode);

        if (tc.EntryEnabled)
          Tr.Exit(tc, "JMSDeliveryMode.get()");

        return deliveryMode;
      }
      set
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "JMSDeliveryMode.set()");

        if (tc.DebugEnabled)
          Tr.Debug(tc, "JMSDeliveryMode.set(): New delivery mode = " + value);

        // Each accepted mode is written as its MQPER constant. A value outside the enum throws an
        // XMSException with the value formatted as hexadecimal, and in that case Persistence and
        // the cache stay unchanged.
        switch (value)
        {
          case DeliveryMode.NonPersistent:
            Persistence = IBM.WMQ.MQC.MQPER_NOT_PERSISTENT;
            break;

          case DeliveryMode.Persistent:
            Persistence = IBM.WMQ.MQC.MQPER_PERSISTENT;
            break;

          default:
            throw XMSErrUtil.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0123",
                                          new object[] { "JMSDeliveryMode", value.ToString("X") },
                                          null,
                                          this,
                                          tc,
                                          null);
        }
        // already marked cached values as invalid/invalidated
        cachedToString_ = null;

        if (tc.EntryEnabled)
          Tr.Exit(tc, "JMSDeliveryMode.set()");
      }
    }

    #endregion

    #region JMSExpiration header

    /// <summary>
    /// Stored without a range check. A value of 0 is what TimeToLive writes for "no expiry".
    /// </summary>
    public long JMSExpiration {
      get
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "JMSExpiration.get()");

        if (tc.DebugEnabled)
          Tr.Debug(tc, "JMSExpiration.get(): Expiration = " + jmsExpiration_);

        if (tc.EntryEnabled)
          Tr.Exit(tc, "JMSExpiration.get()");

        return jmsExpiration_;
      }
      set
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "JMSExpiration.set()");

        if (tc.DebugEnabled)
          Tr.Debug(tc, "JMSExpiration.set(): New expiration = " + value);

        jmsExpiration_ = value;
        // already marked cached values as invalid/invalidated
        cachedToString_ = null;

        if (tc.EntryEnabled)
          Tr.Exit(tc, "JMSExpiration.set()");
      }
    }

    #endregion

    #region JMSMessageID header

    /// <summary>
    /// This string is independent of JMSMessageIDAsBytes: setting either one leaves the other as it
    /// was.
    /// </summary>
    public string JMSMessageID
    {
      get
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "JMSMessageID.get()");

        if (tc.DebugEnabled)
          Tr.Debug(tc, "JMSMessageID.get(): MessageID: " + jmsMessageID_);

        if (tc.EntryEnabled)
          Tr.Exit(tc, "JMSMessageID.get()");

        return jmsMessageID_;
      }
      set
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "JMSMessageID.set()");

        if (tc.DebugEnabled)
          Tr.Debug(tc, "JMSMessageID.set(): New message id = " + value);
        jmsMessageID_ = value;
        // already marked cached values as invalid/invalidated
        cachedToString_ = null;

        if (tc.EntryEnabled)
          Tr.Exit(tc, "JMSMessageID.set()");
      }
    }

    #endregion

    #region JMSMessageIDAsBytes header

    /// <summary>
    /// Always holds exactly 24 bytes. The field starts as 24 zeros and the setter always stores a
    /// new 24-byte array, so the getter does not return null through these paths.
    /// </summary>
    internal byte[] JMSMessageIDAsBytes
    {
      get
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "JMSMessageIDAsBytes.get()");

        if (tc.DebugEnabled)
        {
          if (jmsMessageIDAsBytes != null)
          {
            Tr.Bytes(tc, jmsMessageIDAsBytes, 0, jmsMessageIDAsBytes.Length, "JMSMessageIDAsBytes.get(): MessageID as bytes = ");
          }
          else
          {
            Tr.Debug(tc, "JMSMessageIDAsBytes.get(): MessageID as bytes is <null>");
          }
        }

        if (tc.EntryEnabled)
          Tr.Exit(tc, "JMSMessageIDAsBytes.get()");

        return jmsMessageIDAsBytes;
      }
      set
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "JMSMessageIDAsBytes.set()");

        if (tc.DebugEnabled)
        {
          if (value != null)
          {
            Tr.Bytes(tc, value, 0, value.Length, "JMSMessageIDAsBytes.set(): New message id = ");
          }
          else
          {
            Tr.Debug(tc, "JMSMessageIDAsBytes.set(): New message id is <null>");
          }
        }

        // Callers must pass a non-null array, because value.Length is read before any check.
        byte[] tempMsgID = new byte[24];
        int length = value.Length;
        // Longer input is truncated and shorter input is zero-padded. For example, 30 bytes keep
        // only the first 24, and 16 bytes are followed by 8 zeros.
        if (length > 24) length = 24;
        // Copy the message id, padding with 0's if shorter than 24 bytes
        Buffer.BlockCopy(value, 0, tempMsgID, 0, length);
        for (int i = length; i < 24; i++) { tempMsgID[i] = 0; }

        // A fresh array is stored, so the caller's array is never shared with the header.
        jmsMessageIDAsBytes = tempMsgID;

        if (tc.EntryEnabled)
          Tr.Exit(tc, "JMSMessageIDAsBytes.set()");
      }
    }

    #endregion

    #region JMSPriority header

    /// <summary>
    /// Starts at DEFAULT_PRIORITY (4). The setter stores any int without a range check.
    /// </summary>
    public int JMSPriority
    {
      get
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "JMSPriority.get()");

        if (tc.DebugEnabled)
          Tr.Debug(tc, "JMSPriority.get(): Priority = " + jmsPriority_);

        if (tc.EntryEnabled)
          Tr.Exit(tc, "JMSPriority.get()");

        return jmsPriority_;
      }
      set
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "JMSPriority.set()");

        if (tc.DebugEnabled)
          Tr.Debug(tc, "JMSPriority.set(): New priority = " + value);

        jmsPriority_ = value;
        // already marked cached values as invalid/invalidated
        cachedToString_ = null;

        if (tc.EntryEnabled)
          Tr.Exit(tc, "JMSPriority.set()");
      }
    }

    #endregion

    #region JMSRedelivered header

    public bool JMSRedelivered
    {
      get
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "JMSRedelivered.get()");

        if (tc.DebugEnabled)
          Tr.Debug(tc, "JMSRedelivered.get(): Redelivered = " + jmsRedelivered_);

        if (tc.EntryEnabled)
          Tr.Exit(tc, "JMSRedelivered.get()");

        return jmsRedelivered_;
      }
      set
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "JMSRedelivered.set()");

        if (tc.DebugEnabled)
          Tr.Debug(tc, "JMSRedelivered.set(): New redelivered = " + value);

        jmsRedelivered_ = value;
        // already marked cached values as invalid/invalidated
        cachedToString_ = null;

        if (tc.EntryEnabled)
          Tr.Exit(tc, "JMSRedelivered.set()");
      }
    }

    #endregion

    #region JMSTimestamp header

    /// <summary>
    /// Stored as given without conversion; its initial value is the field default of 0.
    /// </summary>
    public long JMSTimestamp
    {
      get
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "JMSTimestamp.get()");

        if (tc.DebugEnabled)
          Tr.Debug(tc, "JMSTimestamp.get(): ReplyTo = " + jmsTimestamp_);

        if (tc.EntryEnabled)
          Tr.Exit(tc, "JMSTimestamp.get()");

        return jmsTimestamp_;
      }
      set
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "JMSTimestamp.set()");

        if (tc.DebugEnabled)
          Tr.Debug(tc, "JMSTimestamp.set(): New timestamp = " + value);

        jmsTimestamp_ = value;
        // already marked cached values as invalid/invalidated
        cachedToString_ = null;

        if (tc.EntryEnabled)
          Tr.Exit(tc, "JMSTimestamp.set()");
      }
    }

    #endregion

    #region JMSType header

    public string JMSType
    {
      get
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "JMSType.get()");

        if (tc.DebugEnabled)
          Tr.Debug(tc, "JMSType.get(): JMS type = " + jmsType_);

        if (tc.EntryEnabled)
          Tr.Exit(tc, "JMSType.get()");

        return jmsType_;
      }
      set
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "JMSType.set()");

        if (tc.DebugEnabled)
          Tr.Debug(tc, "JMSType.set(): New JMS type = " + value);

        // If we are attempting to set an MCD JMSType 
        // messages of type Base or Map are no good
        if ( ( ( value != null && value.StartsWith(MCD_URI_PREFIX))
             && ( messageClass_ != "XMS_MESSAGE_TYPE_TEXT" && messageClass_ != "XMS_MESSAGE_TYPE_BYTES")
             ) )
        {
          if(tc.DebugEnabled)
          {
            Tr.Debug(tc, "JMSType.set(): Invalid value, throwing exception.");
            Tr.Debug(tc, "JMSType.set(): Invalid value = " + value +
                           ", messageClass_ = " + messageClass_);
          }
          // The throw happens before assignment, so a rejected type leaves jmsType_ and
          // cachedToString_ unchanged.
          throw XMSErrUtil.NewException(typeof(XMSException), "INVALID_VALUE_CWSMQ0123",
                                          new object[] { "JMSType", value },
                                          null,
                                          this,
                                          tc,
                                          null);
        }

        jmsType_ = value;
        // already marked cached values as invalid/invalidated
        cachedToString_ = null;

        if (tc.EntryEnabled)
          Tr.Exit(tc, "JMSType.set()");
      }
    }

    #endregion

    #region WMQ specific header

    /// <summary>
    /// Setting this value also sets JMSExpiration through its property, which adds that setter's
    /// trace and cache reset. The getter returns the raw value last set, not a value recomputed
    /// from the expiration.
    /// </summary>
    internal long TimeToLive
    {
      get
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "TimeToLive.get()");

        if (tc.DebugEnabled)
          Tr.Debug(tc, "TimeToLive.get(): Time to live = " + timeToLive_);

        if (tc.EntryEnabled)
          Tr.Exit(tc, "TimeToLive.get()");

        return timeToLive_;
      }
      set
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "TimeToLive.set()");

        if (tc.DebugEnabled)
          Tr.Debug(tc, "TimeToLive.set(): New time to live = " + value);

        // A value of 0 means no expiry, so the expiration is stored as 0 instead of the current
        // time.
        if (0 == value)
        {
          JMSExpiration = 0;
        }
        else
        {
          long rightNow = Time.CurrentTimeMillis();
          // The expiration is the time to live added to Time.CurrentTimeMillis(). For example, if
          // that call returns 1,000,000 and the value is 5,000, JMSExpiration becomes 1,005,000.
          // The expiration is fixed at the time of this set.
          JMSExpiration = value + rightNow;
        }

        if (tc.DebugEnabled)
          Tr.Debug(tc, "TimeToLive.set(): Expiration = " + jmsExpiration_);

        timeToLive_ = value;
        // already marked cached values as invalid/invalidated
        cachedToString_ = null;

        if (tc.EntryEnabled)
          Tr.Exit(tc, "TimeToLive.set()");
      }
    }

    #endregion

    #region Persistence header

    /// <summary>
    /// The int value is cast to and from WmqPersistenceType. JMSDeliveryMode compares it against
    /// the MQC.MQPER constants, so the enum values must match those constants.
    /// </summary>
    internal int /* WMQConstants.MQPER_PERSISTENT | MQPER_NOT_PERSISTENT
                                                   | MQPER_PERSISTENCE_AS_Q_DEF */Persistence
    {
      get
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "Persistence.get()");

        int tempPersistence = (int)(persistence_);

        if (tc.DebugEnabled)
          Tr.Debug(tc, "Persistence.get(): Persistence = " + tempPersistence);

        if (tc.EntryEnabled)
          Tr.Exit(tc, "Persistence.get()");

        return tempPersistence;
      }
      set
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "Persistence.set()");

        // The cast does not validate the value, so any int is stored, and JMSDeliveryMode later
        // treats unknown values like AS_Q_DEF.
        WmqPersistenceType persist = (WmqPersistenceType)value;
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "Persistence.set(): New persistence = " + value);
          Tr.Debug(tc, "Persistence.set(): New persistence as enum = " + persist);
        }
        persistence_ = persist;
        // already marked cached values as invalid/invalidated
        cachedToString_ = null;

        if (tc.EntryEnabled)
          Tr.Exit(tc, "Persistence.set()");
      }
    }

    #endregion

    #region WMQ specific side effects on header

    /// <summary>
    /// Indicates whether the correlation ID is kept in a native format
    /// such as JMSCorrelationIDAsBytes.
    /// </summary>
    internal bool CorrelIdIsNative
    {
      get
      {
        // True after a bytes set and also after a string set with the "ID:" prefix, because both
        // fill jmsCorrelationIDAsBytes_. For example, setting "ID:0a1b" makes this true, while
        // setting "abc" makes it false.
        if (null == jmsCorrelationIDAsBytes_)
        {
          return false;
        }
        else
        {
          return true;
        }
      }
    }

    #endregion
  }
}
