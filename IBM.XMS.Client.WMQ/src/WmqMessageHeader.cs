/*
 * Holds the header fields of a message for a WMQ-based XMS client and exposes them as JMS-style
 * properties, each with entry, exit and debug tracing. Most properties simply store a value, but a
 * few translate between forms. The correlation ID is kept as both a string and bytes, and the
 * string is rebuilt lazily from the bytes. Delivery mode is mapped onto an internal persistence
 * code, and a JMS type starting with the MCD prefix is split into domain, set, type and format.
 * Setting the time to live computes an absolute expiration, and fields start at the DEFAULT_
 * constants declared at the end.
 */
using System;
using IBM.XMS;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ{
    /// <summary>
    /// Concrete message classes derive from this base. The protected parameterless constructor
    /// leaves every field at the value given in its initialiser.
    /// </summary>
    abstract public class WmqMessageHeader : WmqMessageProps
    {
    	#region Fields

        /// <summary>
        /// Shared by all instances. Every accessor tests EntryEnabled or DebugEnabled before
        /// calling Tr, so trace strings are only concatenated when that level is on.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqMessageHeader),
                                                                "XmsCommon",
                                                                "IBM.XMS.NLS.CWSMQMessages");

    	/* jmsCorrelationID indicates the correlation id string. */
	    private String jmsCorrelationID_ = null;

        /* jmsCorrelationIDAsBytes indicates the correlation id as a bytearray. */
        private byte[] jmsCorrelationIDAsBytes_ = null;

        /* jmsDestinationAsString indicates the destination of the Message. */
	    private String jmsDestinationAsString_ = null;

	    /* jmsExpiration indicates message expiration time. */
	    private long jmsExpiration_ = DEFAULT_EXPIRATION;

	    /* jmsMessageID_ indicates unique ID generated for the message. */
	    private String jmsMessageID_ = null;

        private byte[] jmsMessageIDAsBytes = new byte[24];

	    /* jmsPriority_ indicates the message priority. */
	    private int    jmsPriority_ = DEFAULT_PRIORITY;

	    /* jmsRedelivered_ indicates whether this is a redelivered message. */
	    private bool   jmsRedelivered_ = DEFAULT_REDELIVERED;

	    /* jmsReplyToAsString_ indicates the destination JMS replies to. */
	    private String jmsReplyToAsString_ = null;

	    /* jmsTimestamp_ indicates time stamp value. */
	    private long jmsTimestamp_ = DEFAULT_TIMESTAMP;

	    /* jmsType_ indicates message type identifier supplied by the client. */
	    private String jmsType_ = null;

	    /// <summary>
	    /// Stored as the enum but read and written as an int through Persistence. Its default,
	    /// AS_Q_DEF, reads back through JMSDeliveryMode as DeliveryMode.DEFAULT.
	    /// </summary>
	    private WmqPersistenceType persistence_ = DEFAULT_PERSISTENCE;

	    /** The time-to-live in milliseconds */
	    private long timeToLive_;

	    // Fields to hold the components of the JMS Type value when in MCD format
	    internal String jmsType_Domain,
	                    jmsType_Format,
	                    jmsType_Set,
	                    jmsType_Type;

        internal string messageClass_ = WmqMessage.CLASS_NONE;

        // indicates whether to hide delivery mode
        internal bool hideDeliveryMode;

	    #endregion

	    #region Constructors

	    protected WmqMessageHeader()
	    { }

        #endregion

	    #region Properties

        public String JMSCorrelationID
        {
            get {
                if (tc.EntryEnabled) Tr.Entry(tc,"JMSCorrelationID.get()");

                // Lazy rebuild: after the bytes setter has cleared the string, the first read
                // converts the bytes with IdToString and caches the result, so later reads skip
                // the conversion. If both forms are null, null is returned.
                if (jmsCorrelationID_ == null && CorrelIdIsNative) {
                    jmsCorrelationID_ = WmqXmsUtils.IdToString(jmsCorrelationIDAsBytes_);
                }
                if (tc.DebugEnabled) Tr.Debug(tc, "JMSCorrelationID.get(): Correlation Id = " + jmsCorrelationID_);

                if (tc.EntryEnabled) Tr.Exit(tc, "JMSCorrelationID.get()");
                return jmsCorrelationID_;
            }
            set {
                if (tc.EntryEnabled) Tr.Entry(tc, "JMSCorrelationID.set()");

                if (tc.DebugEnabled) Tr.Debug(tc, "JMSCorrelationID.set(): New CorrelationID = " + value);

                try {

                    if (value == null) {
                        jmsCorrelationID_ = null;
                        jmsCorrelationIDAsBytes_ = null;

                    } else if (value.StartsWith(ID_STRING)) {
                        bool upperHex = false;

                        int strLen = value.Length;

                        // The prefix is three characters, so an even total length means an odd
                        // number of hex digits, which cannot form whole bytes. "ID:" alone has
                        // length 3 and passes this check with no digits.
                        if ((strLen % 2) == 0) {
                            if (tc.DebugEnabled) Tr.Debug(tc, "CorrelationId.set_() : Bad hex string : " + value);
                            throw new ArgumentException();
                        }

                        for (int i = 3; i < strLen; ++i) {
                            char digit = value[i] ;
                            // Each character is parsed alone in base 16 only to validate it; the
                            // parsed value is discarded. Any failure is rethrown as a plain
                            // ArgumentException.
                            try {
                                Convert.ToInt32(digit.ToString(), 16);
                            } catch (Exception) {
                                if (tc.DebugEnabled) Tr.Debug(tc, "CorrelationId.set_(): Invalid hex digit in " + value);
                                throw new ArgumentException();
                            }
                            if (Char.IsUpper(digit)) {
                                upperHex = true;
                            }
                        }

                        // Lowercasing keeps one canonical string per byte value, so IDs that
                        // differ only in hex case are stored as the same string.
                        if (upperHex) {
                            value = ID_STRING + value.Substring(3).ToLower();
                        }

                        jmsCorrelationID_ = value;
                        jmsCorrelationIDAsBytes_ = WmqXmsUtils.HexToBin(jmsCorrelationID_, 3);

                    } else {
                        jmsCorrelationID_ = value;
                        jmsCorrelationIDAsBytes_ = null;
                    }
                } finally {
                    if (tc.EntryEnabled) Tr.Exit(tc, "JMSCorrelationID.set()");
                }
            }
        }

        public byte[] JMSCorrelationIDAsBytes
        {
            get {

                if (tc.EntryEnabled) Tr.Entry(tc,"JMSCorrelationIDAsBytes.get()");

                if (tc.DebugEnabled)
                {
                    if (jmsCorrelationIDAsBytes_ != null)
                        Tr.Bytes(tc, jmsCorrelationIDAsBytes_, 0, jmsCorrelationIDAsBytes_.Length,
                                       "JMSCorrelationIDAsBytes.get(): Correlation Id as bytes = ");
                    else
                        Tr.Debug(tc, "JMSCorrelationIDAsBytes.get(): Correlation Id as bytes is <null>");
                }

                if (tc.EntryEnabled) Tr.Exit(tc, "JMSCorrelationIDAsBytes.get()");
                // Returns the stored array itself; only the setter makes a copy.
                return jmsCorrelationIDAsBytes_;
            }
            set {

                if (tc.EntryEnabled) Tr.Entry(tc,"JMSCorrelationIDAsBytes.set()");
                if (tc.DebugEnabled)
                {
                    if (value != null)
                        Tr.Bytes(tc, value, 0, value.Length,
                                       "JMSCorrelationIDAsBytes.set(): New CorrelationID as bytes = ");
                    else
                        Tr.Debug(tc, "JMSCorrelationIDAsBytes.set(): New CorrelationID as bytes is <null>");
                }

                // A null array clears both forms, the same as setting the string property to null.
                if (value == null)
                {
                    jmsCorrelationID_ = null;
                    jmsCorrelationIDAsBytes_ = null;
                }
                else
                {
                    // The incoming array is copied, so later changes the caller makes to its own
                    // array do not alter the stored ID.
                    jmsCorrelationIDAsBytes_ = new byte[value.Length];
                    Array.Copy(value, 0, jmsCorrelationIDAsBytes_, 0, value.Length);

                    // For historica reasons, the setting of the correlation ID byte array invalidates
                    // the existing CorrelId (or ensures that it is rebuilt before the next fetch
                    // so that it is consistent.  Java does not do this (it just ignores the future
                    // use of the string CorrelID).
                    jmsCorrelationID_ = null;
                }

                if (tc.EntryEnabled) Tr.Exit(tc, "JMSCorrelationIDAsBytes.set()");
            }
        }

        public DeliveryMode JMSDeliveryMode
        {
            get {
                if (tc.EntryEnabled) Tr.Entry(tc, "JMSDeliveryMode.get()");

                DeliveryMode returnValue;
                // Persistence is cast from any int without a range check, so the default branch
                // covers codes outside the four known ones.
                switch (Persistence) {

                    case (int)WmqPersistenceType.Persistent:
                        returnValue = DeliveryMode.PERSISTENT;
                        hideDeliveryMode = false;
                        break;

                    case (int)WmqPersistenceType.NonPersistent:
                        returnValue = DeliveryMode.NON_PERSISTENT;
                        hideDeliveryMode = false;
                        break;

                    // AS_PARENT and AS_Q_DEF both read as DEFAULT, so the mapping is not one to
                    // one. Setting DEFAULT always stores AS_Q_DEF, and an AS_PARENT code cannot be
                    // restored through this property.
                    case (int)WmqPersistenceType.AS_PARENT:
                        returnValue = DeliveryMode.DEFAULT;
                        hideDeliveryMode = false;
                        break;

                    case (int)WmqPersistenceType.AS_Q_DEF:
                        returnValue = DeliveryMode.DEFAULT;
                        hideDeliveryMode = false;
                        break;

                    // An unrecognised code also reads as DEFAULT, but it sets hideDeliveryMode
                    // true. That flag is the only thing that distinguishes it from the DEFAULT
                    // returned for AS_PARENT and AS_Q_DEF.
                    default:

                        returnValue = DeliveryMode.DEFAULT;
                        hideDeliveryMode = true;
                        break;
                }

                if (tc.DebugEnabled) Tr.Debug(tc,"JMSDeliveryMode.get(): Delivery mode = " + returnValue);

                if (tc.EntryEnabled) Tr.Exit(tc, "JMSDeliveryMode.get()");
                return returnValue;

            }
            set {
                if (tc.EntryEnabled) Tr.Entry(tc, "JMSDeliveryMode.set()");
                if (tc.DebugEnabled) Tr.Debug(tc, "JMSDeliveryMode.set(): New delivery mode = " + value);

                try {
                    // Maps the three JMS modes onto persistence codes. DEFAULT becomes AS_Q_DEF,
                    // the same code as DEFAULT_PERSISTENCE, so a fresh header and one explicitly
                    // set to DEFAULT are stored identically.
                    switch (value) {
                        case DeliveryMode.NON_PERSISTENT:
                        Persistence = (int)WmqPersistenceType.NonPersistent;
                            break;
                        case DeliveryMode.PERSISTENT:
                        Persistence = (int)WmqPersistenceType.Persistent;
                            break;
                        case DeliveryMode.DEFAULT:
                        Persistence = (int)WmqPersistenceType.AS_Q_DEF;
                            break;
                        default:
                                // Any other enum value, such as one produced by casting an int,
                                // raises an XMSException. Its inserts are the property name and
                                // the value formatted as hexadecimal, and Persistence is left
                                // unchanged.
                                XMSException e = WmqXmsErrUtil.NewException (typeof (XMSException),
                                                                              "INVALID_VALUE_CWSMQ0123",
                                                                              new object [] { "JMSDeliveryMode",
                                                                                              value.ToString ("X") },
                                                                              null, this, tc, null);
                            throw e;
                    }
                } finally {
                    if (tc.EntryEnabled) Tr.Exit(tc, "JMSDeliveryMode.set()");
                }

            }
        }

        /// <summary>
        /// The destination is held only as a string; no parsing or validation happens here.
        /// </summary>
        public String JMSDestinationAsString
        {
            get {
                if (tc.EntryEnabled) Tr.Entry(tc,"JMSDestinationAsString.get()");

                if (tc.DebugEnabled) Tr.Debug(tc,"JMSDestinationAsString.get(): Destination = " + jmsDestinationAsString_);

                if (tc.EntryEnabled) Tr.Exit(tc, "JMSDestinationAsString.get()");
                return jmsDestinationAsString_;
            }
            set {

                if (tc.EntryEnabled) Tr.Entry(tc,"JMSDestinationAsString.set()");

                if (tc.DebugEnabled) Tr.Debug(tc,"JMSDestinationAsString.set(): New destination = " + value);

                jmsDestinationAsString_ = value;

                if (tc.EntryEnabled) Tr.Exit(tc, "JMSDestinationAsString.set()");
            }
        }

        /// <summary>
        /// Absolute expiry time; 0 is the special value written for a zero time to live. The setter
        /// stores any value without checking it against TimeToLive.
        /// </summary>
        public long JMSExpiration
        {
            get {
                if (tc.EntryEnabled) Tr.Entry(tc, "JMSExpiration.get()");
                if (tc.DebugEnabled) Tr.Debug(tc,"JMSExpiration.get(): Expiration = " + jmsExpiration_);

                if (tc.EntryEnabled) Tr.Exit(tc, "JMSExpiration.get()");
                return jmsExpiration_;
            }
            set {

                if (tc.EntryEnabled) Tr.Entry(tc, "JMSExpiration.set()");
                if (tc.DebugEnabled) Tr.Debug(tc,"JMSExpiration.set(): New expiration = " + value);

                jmsExpiration_ = value;

                if (tc.EntryEnabled) Tr.Exit(tc, "JMSExpiration.set()");
            }
        }

        /// <summary>
        /// Stored exactly as given. Unlike the correlation ID, the message ID has no byte form and
        /// no hex check.
        /// </summary>
        public String JMSMessageID
        {
            get {

                if (tc.EntryEnabled) Tr.Entry(tc, "JMSMessageID.get()");

                if (tc.DebugEnabled) Tr.Debug(tc,"JMSMessageID.get(): MessageID: " + jmsMessageID_);

                if (tc.EntryEnabled) Tr.Exit(tc, "JMSMessageID.get()");
                return jmsMessageID_;
            }
            set {

                if (tc.EntryEnabled) Tr.Entry(tc,"JMSMessageID.set()");

                if (tc.DebugEnabled) Tr.Debug(tc,"JMSMessageID.set(): New message id = " + value);

                jmsMessageID_ = value;

                if (tc.EntryEnabled) Tr.Exit(tc, "JMSMessageID.set()");
            }
        }

        /// <summary>
        /// Stored without a range check; it starts at DEFAULT_PRIORITY, which is 4.
        /// </summary>
        public int JMSPriority
        {
            get {
                if (tc.EntryEnabled) Tr.Entry(tc,"JMSPriority.get()");

                if (tc.DebugEnabled) Tr.Debug(tc,"JMSPriority.get(): Priority = " + jmsPriority_);

                if (tc.EntryEnabled) Tr.Exit(tc,"JMSPriority.get()");
                return jmsPriority_;
            }
            set {
                if (tc.EntryEnabled) Tr.Entry(tc,"JMSPriority.set()");

                if (tc.DebugEnabled) Tr.Debug(tc,"JMSPriority.set(): New priority = " + value);

                jmsPriority_ = value;

                if (tc.EntryEnabled) Tr.Exit(tc,"JMSPriority.set()");
            }
        }

        public bool JMSRedelivered
        {
            get {
                if (tc.EntryEnabled) Tr.Entry(tc,"JMSRedelivered.get()");

                if (tc.DebugEnabled) Tr.Debug(tc,"JMSRedelivered.get(): Redelivered = " + jmsRedelivered_);

                if (tc.EntryEnabled) Tr.Exit(tc, "JMSRedelivered.get()");
                return jmsRedelivered_;
            }
            set {

                if (tc.EntryEnabled) Tr.Entry(tc, "JMSRedelivered.set()");
                if (tc.DebugEnabled) Tr.Debug(tc,"JMSRedelivered.set(): New redelivered = " + value);

                jmsRedelivered_ = value;

                if (tc.EntryEnabled) Tr.Exit(tc, "JMSRedelivered.set()");
            }
        }

        public String JMSReplyToAsString
        {
            get {
                if (tc.EntryEnabled) Tr.Entry(tc,"JMSReplyToAsString.get()");

                if (tc.DebugEnabled) Tr.Debug(tc,"JMSReplyToAsString.get(): ReplyTo = " + jmsReplyToAsString_);

                if (tc.EntryEnabled) Tr.Exit(tc, "JMSReplyToAsString.get()");
                return jmsReplyToAsString_;
            }
            set {
                if (tc.EntryEnabled) Tr.Entry(tc,"JMSReplyToAsString.set()");

                if (tc.DebugEnabled) Tr.Debug(tc,"JMSReplyToAsString.set(): New reply to = " + value);

                jmsReplyToAsString_ = value;

                if (tc.EntryEnabled) Tr.Exit(tc, "JMSReplyToAsString.set()");
            }
        }

        public long JMSTimestamp
        {
            get {
                if (tc.EntryEnabled) Tr.Entry(tc,"JMSTimestamp.get()");

                if (tc.DebugEnabled) Tr.Debug(tc,"JMSTimestamp.get(): ReplyTo = " + jmsTimestamp_);

                if (tc.EntryEnabled) Tr.Exit(tc, "JMSTimestamp.get()");
                return jmsTimestamp_;
            }
            set {

                if (tc.EntryEnabled) Tr.Entry(tc,"JMSTimestamp.set()");

                if (tc.DebugEnabled) Tr.Debug(tc,"JMSTimestamp.set(): New timestamp = " + value);

                jmsTimestamp_ = value;

                if (tc.EntryEnabled) Tr.Exit(tc, "JMSTimestamp.set()");
            }
        }

        public String JMSType
        {
            get {
                if (tc.EntryEnabled) Tr.Entry(tc,"JMSType.get()");

                if (tc.DebugEnabled) Tr.Debug(tc,"JMSType.get(): JMS type = " + jmsType_);

                if (tc.EntryEnabled) Tr.Exit(tc, "JMSType.get()");
                return jmsType_;
            }
            set {
                if (tc.EntryEnabled) Tr.Entry(tc,"JMSType.set()");

                if (tc.DebugEnabled) Tr.Debug(tc,"JMSType.set(): New JMS type = " + value);

                try {
                    // Only values starting with MCD_URI_PREFIX are parsed. For null or any other
                    // string, the value is stored as is and the four component fields keep
                    // whatever they held before.
                    if ((value != null) && (value.StartsWith(MCD_URI_PREFIX))) {

                        // Set the domain, type, set and format
                        String domain = null;
                        String set = null;
                        String type = null;
                        String format = null;

                        int baseIndex = MCD_URI_PREFIX.Length;
                        String mainString;

                        int delimiterIndex = value.IndexOf('?', baseIndex);
                        if (delimiterIndex == -1) {
                            mainString = value;
                        } else {
                            mainString = value.Substring(0, delimiterIndex);
                        }

                        // The path after the prefix then splits as domain, optional set and
                        // optional type. In the example, the first '/' at or after index 6 is at
                        // 9, giving domain "dom". The next '/' is at 13, giving set "set", and
                        // type is "type".
                        int nextDelimiterIndex = mainString.IndexOf('/', baseIndex);
                        if (nextDelimiterIndex == -1) {
                            //Nothing specified after the prefix then that's a problem
                            if (mainString.Length <= MCD_URI_PREFIX.Length) {
                                XMSException e = WmqXmsErrUtil.NewException (typeof (XMSException),
                                                                              "INVALID_VALUE_CWSMQ0123",
                                                                              new object [] { "JMSType",
                                                                                              value},
                                                                              null, this, tc, null);
                                throw e;
                            }

                            //No further delimiter, so the rest is the domain
                            domain = mainString.Substring(baseIndex);
                        } else {
                            if (nextDelimiterIndex == baseIndex) {
                                //There cannot be nothing between the prefix and the next / character then that's a problem
                                XMSException e = WmqXmsErrUtil.NewException (typeof (XMSException),
                                                                              "INVALID_VALUE_CWSMQ0123",
                                                                              new object [] { "JMSType",
                                                                                              value},
                                                                              null, this, tc, null);
                                throw e;
                            }

                            domain = mainString.Substring(baseIndex, (nextDelimiterIndex - baseIndex));
                            baseIndex = nextDelimiterIndex + 1;
                            nextDelimiterIndex = mainString.IndexOf('/', baseIndex);

                            if (nextDelimiterIndex == -1) {
                                //Then we have domain/set but no more delimiters
                                set = mainString.Substring(baseIndex);
                            } else {
                                //Then we have domain/set/type, so set the set
                                set = mainString.Substring(baseIndex, (nextDelimiterIndex - baseIndex));

                                baseIndex = nextDelimiterIndex + 1;

                                //Then everything after is the type
                                type = mainString.Substring(baseIndex);
                            }

                        }

                        if (delimiterIndex > 0) {
                            //We have more information in the ? part of the string, that means format for now...
                            String sGeneralTagName = value.Substring(delimiterIndex, Math.Min(8, value.Length - delimiterIndex));
                            if (sGeneralTagName.Equals("?format=")) {
                                //...and we have said format
                                format = value.Substring(delimiterIndex + 8);
                                if (format.IndexOf('&') != -1) {
                                    //Then there's more in there that we don't understand
                                    XMSException e = WmqXmsErrUtil.NewException (typeof (XMSException),
                                                                                  "INVALID_VALUE_CWSMQ0123",
                                                                                  new object [] { "JMSType",
                                                                                                  value },
                                                                                  null, this, tc, null);
                                    throw e;
                                }
                            } else {
                                //The string contained a ? but no format
                                XMSException e = WmqXmsErrUtil.NewException (typeof (XMSException),
                                                                              "INVALID_VALUE_CWSMQ0123",
                                                                              new object [] { "JMSType",
                                                                                              value },
                                                                              null, this, tc, null);
                                throw e;
                            }
                        }

                        // Components are assigned only after every check has passed, so a throw
                        // leaves both them and jmsType_ at their old values.
                        jmsType_Domain = domain;
                        jmsType_Set = set;
                        jmsType_Type = type;
                        jmsType_Format = format;
                    }

                    // Reached for MCD and non-MCD values alike. The raw string is kept as given,
                    // so JMSType reads back exactly what was set.
                    jmsType_ = value;
                } finally {
                    if (tc.EntryEnabled) Tr.Exit(tc, "JMSType.set()");
                }
            }
        }
	    #endregion

	    #region Internal Methods and Properties

        internal long TimeToLive
        {
            get {
                if (tc.EntryEnabled) Tr.Entry(tc, "TimeToLive.get()");
                if (tc.DebugEnabled) Tr.Debug(tc,"TimeToLive.get(): Time to live = " + timeToLive_);

                if (tc.EntryEnabled) Tr.Exit(tc, "TimeToLive.get()");
                return timeToLive_;
            }
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "TimeToLive.set()");
                if (tc.DebugEnabled) Tr.Debug(tc, "TimeToLive.set(): New time to live = " + value);

                if (value == 0L)
                {
                    // This means "send this message for ever", so use the special
                    // value 0, rather than 0 + now
                    this.JMSExpiration = 0L;
                }
                else
                {
                    // Expiration is absolute: with a value of 5000 and now at 1,000,000 ms, the
                    // expiration becomes 1,005,000. A negative value gives an expiration earlier
                    // than now.
                    long now = Time.CurrentTimeMillis();
                    this.JMSExpiration = value + now;
                }

                if (tc.DebugEnabled) Tr.Debug(tc, "TimeToLive.set(): Expiration = " + jmsExpiration_);

                // timeToLive_ keeps the relative value so it can be read back. The expiration is
                // computed once, in this setter, and is not recalculated later.
                timeToLive_ = value;

                if (tc.EntryEnabled) Tr.Exit(tc, "TimeToLive.set()");
            }
        }

        internal int Persistence
        {
            get {
                if (tc.EntryEnabled) Tr.Entry(tc,"Persistence.get()");
                int returnValue = (int)(persistence_);
                if (tc.DebugEnabled) Tr.Debug(tc,"Persistence.get(): Persistence = " + (returnValue));

                if (tc.EntryEnabled) Tr.Exit(tc,"Persistence.get()");
                return returnValue;
            }
            set {

                if (tc.EntryEnabled) Tr.Entry(tc,"Persistence.set()");

                // The int is cast to the enum without validation, so any code, known or not, is
                // stored. JMSDeliveryMode's default branch handles the unknown ones.
                WmqPersistenceType newValue = (WmqPersistenceType)value;
                if (tc.DebugEnabled) Tr.Debug(tc,"Persistence.set(): New persistence = " + value);
                if (tc.DebugEnabled) Tr.Debug(tc,"Persistence.set(): New persistence as enum = " + newValue);

                persistence_ = newValue;

                if (tc.EntryEnabled) Tr.Exit(tc,"Persistence.set()");
            }
        }

        /// <summary>
        /// True whenever a byte form exists, which follows a non-null JMSCorrelationIDAsBytes set
        /// or an ID_STRING hex string. The correlation ID getter uses this to decide whether to
        /// rebuild the string.
        /// </summary>
        internal bool CorrelIdIsNative {
            get {
                if (tc.EntryEnabled) Tr.Entry(tc, "CorrelIdIsNative.get()");
                if (tc.EntryEnabled) Tr.Exit(tc, "CorrelIdIsNative.get()");
                if (jmsCorrelationIDAsBytes_ == null) {
                    return false;
                } else {
                    return true;
                }
            }
        }

        /// <summary>
        /// These constants are the initial values for the fields above. DEFAULT_PERSISTENCE reads
        /// back through JMSDeliveryMode as DEFAULT_DELIVERY_MODE.
        /// </summary>
        internal const DeliveryMode DEFAULT_DELIVERY_MODE = DeliveryMode.DEFAULT;

        internal const int DEFAULT_PRIORITY = 4;

        internal const long DEFAULT_TIMESTAMP = -1L;

        /// <summary>
        /// DEFAULT_TIME_TO_LIVE and DEFAULT_EXPIRATION are both 0. This matches the TimeToLive
        /// setter, which maps a zero time to live to an expiration of 0.
        /// </summary>
        internal const long DEFAULT_TIME_TO_LIVE = 0;

        internal const long DEFAULT_EXPIRATION = 0;

        internal const bool DEFAULT_REDELIVERED = false;

        internal const WmqPersistenceType DEFAULT_PERSISTENCE = WmqPersistenceType.AS_Q_DEF;

        /// <summary>
        /// Its three characters are the hard-coded offset 3 used by the JMSCorrelationID setter for
        /// digit checks, lowercasing and HexToBin.
        /// </summary>
        internal const string ID_STRING = "ID:";

        /// <summary>
        /// Six characters long; the JMSType parser starts looking for '/' and '?' at this length.
        /// </summary>
        internal const string MCD_URI_PREFIX = "mcd://";

        #endregion

    }
}
