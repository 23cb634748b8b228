using System;
using System.Diagnostics;
using System.Text;
using IBM.XMS.Util;
using IBM.XMS.Formats.JMF;
using IBM.XMS.Formats.MFP;
using IBM.XMS.Core;

namespace IBM.XMS.Formats.MFP.WMQI
{
    /// <summary>
    /// This is the class that implements WmqiNormalMessage, it provides 
    /// the functionality for <CODE>WmqiNormalMessageImpl</CODE>.
    /// </summary>
    /// <seealso cref="IWmqiNormalMessage"/>	
    abstract class WmqiNormalMessageImpl : WmqiMessageImpl, IJsApiMessage, IWmqiNormalMessage
    {
        private const long serialVersionUID = 1L;

        //Enable static tracing for this class
        private static readonly TraceComponent tc =
                Tr.Register(typeof(WmqiNormalMessageImpl),
                          "XmsFormats",
                          "IBM.XMS.NLS.CWSIFMessages");

        // Get the NLS object for this class
        protected static readonly NLSHelper nls = tc.NLSHelper;

        // Constant to display prior to a message ID
        protected const string ID_STRING = "ID:";

        /// <summary>
        /// Strict encoder with no byte order mark: GetBytes throws on invalid UTF-16 such as a lone
        /// surrogate instead of replacing it.
        /// </summary>
        protected static UTF8Encoding utf8Encoder_ = new UTF8Encoding(false, true);

        // Field identifiers in the underlying JMO
        private const int PriorityField = 2;
        private const int DiscriminatorField = 4;
        private const int PersistenceFlagField = 10;
        private const int MessageSetIdField = 11;
        private const int ReplyToField = 12;
        private const int TrackField = 13;
        private const int TidField = 32;

        // Choice field identifiers in the underlying JMO
        private const int ReportChoiceField = 149;
        private const int ReplyToChoiceField = 150;
        private const int TrackChoiceField = 151;
        private const int CorrelationIdChoiceField = 152;
        private const int TidChoiceField = 158;

        // Choice values: variant empty or variant present
        private const int ChoiceEmpty = 0;
        private const int ChoicePresent = 1;


        #region IApiMessage

        #region IWmqiNormalMessage Methods
        public abstract object GetMessageProperty(string name);
        public abstract void SetMessageProperty(string name, object item);
        public abstract void DeleteMessageProperty(string name);
        public abstract object GetUserProperty(string name);
        public abstract void SetUserProperty(string name, object item);
        public abstract bool UserPropertyExists(string name);

        public abstract String CorrelationId { get; set; }
        public abstract String Format { get; set; }

        public abstract override void ClearMessagePayload();

        #endregion


        /// <summary>
        /// Constructs an WmqiNormalMessageImpl.
        /// </summary>
        /// <exception cref="MessageFormatException">if there is an error
        /// in implementation</exception>
        internal WmqiNormalMessageImpl()
            : base()
        {
        }

            
        /// <summary>
        /// Constructs an WmqiNormalMessageImpl with the given flag.
        /// </summary>
        /// <exception cref="MessageFormatException">if there is an error
        /// in implementation</exception>
        internal WmqiNormalMessageImpl(int flag)
            : base(flag)
        {
            if (tc.DebugEnabled) Tr.Debug(tc, "<init>");

            ///////////////// Initialize transport chain ///////////////////////
            this.ProducerType = ProducerType.API;
            // Wmqi message type
            JsMessageType = MessageType.API;

            // Default Api Message Id
            ApiMessageIdAsBytes = null;

            // Default Api UserId
            UserId = null;

            //Set up the remaining JMS headers (The rest have been inited above)
            jmo_.SetChoiceField(ReportChoiceField, ChoicePresent);
            // Optional headers start as empty variants; the getters below return null or -1 until
            // a variant is set to present.
            jmo_.SetChoiceField(CorrelationIdChoiceField, ChoiceEmpty);
            jmo_.SetChoiceField(ReplyToChoiceField, ChoiceEmpty);
            jmo_.SetChoiceField(TrackChoiceField, ChoiceEmpty);
            jmo_.SetChoiceField(TidChoiceField, ChoiceEmpty);
        }


        /// <summary>
        /// Construct an WmqiNormalMessageImpl from a JMO
        /// </summary>
        internal WmqiNormalMessageImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        {
            if (tc.DebugEnabled) Tr.Debug(tc, "<init>, inbound jmo_ ");
        }

        /// <summary>
        /// Returns the approximate length of the message in bytes.
        /// </summary>
        /// <returns>array of header fields (or null if none eg byte message)
        /// The structure is:
        /// {
        ///     { int count, { byte fieldId, byte[] body } * count }
        /// }
        /// It is the receivers responsibility to take the header content
        /// area fields and pass them to the client container or wherever 
        /// the client is running.
        /// </returns>
        /// <exception cref="MessageFormatException">if there is an error
        /// in implementation.</exception>
        protected override int GuessApproxLength
        {
            get
            {
                int approxLength = base.GuessApproxLength;

                // Adds a fixed 100 bytes for the normal-message header fields on top of the base
                // estimate.
                approxLength += 100;

                return approxLength;
            }
        }


        /// <summary>
        /// Convert supplied map object(byte[]) to a byte[].
        /// Flattening is not supported; an InvalidOperationException is thrown.
        /// </summary>
        /// <returns>the flattened Map object as a byte array</returns>
        private byte[] FlattenMapObject(object item)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Restore supplied map object(int[]) to an map object.
        /// Restoring is not supported; an InvalidOperationException is thrown.
        /// </summary>
        /// <returns>the reconstructed map object</returns>
        private Object RestoreMapObject(byte[] mapItemArray)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Returns the Discriminator used for routing in the Websphere
        /// Messaging Engine.
        /// </summary>
        public override string Discriminator
        {
            get
            {
                return base.Discriminator;
            }
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Discriminator.set_()");

                try
                {
                    // Null is always accepted and clears the discriminator; any other value must
                    // pass IsValidDiscriminator or ArgumentException is thrown.
                    if ((value == null) || IsValidDiscriminator(value))
                        jmo_.SetField(DiscriminatorField, value);
                    else
                        throw new ArgumentException(value);
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "Discriminator.set_()");
                }
               
            }
        }

        /// <summary>
        /// Returns the priority of this message.
        /// </summary>
        ///
        /// <exception cref="MessageFormatException">If class not found
        /// during de-serialization of HdrContentData.
        /// </exception>
        ///
        public sealed override int Priority
        {
            get
            {
                return base.Priority;
            }
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Priority.set_()");
                try
                {
                    // check range of values: the underlying data format implies
                    // that only the least significant 4 bits are used
                    if ((value >= 0) && (value <= 9))
                        jmo_.SetField(PriorityField, (byte)value);
                    else
                        throw new ArgumentException(Convert.ToString(value));
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "Priority.set_()");
                }
            }
        }

        public sealed override IBM.XMS.Core.Reliability Reliability
        {
            get
            {
                return base.Reliability;
            }
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Reliability.set_()");
                try
                {
                    base.Reliability = value;
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "Reliability.set_()");
                }
            }
        }

        /// <summary>
        /// Returns the time to live value in milliseconds.
        /// </summary>
        /// 
        /// <exception cref="MessageFormatException">If class not found
        /// during de-serialization of HdrContentData.
        /// </exception>
        ///
        public sealed override long TimeToLive
        {
            get
            {
                return base.TimeToLive;
            }
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "TimeToLive.set_()");
                if (tc.DebugEnabled) Tr.Debug(tc, "TimeToLive.set_(): value = " + value);
                try
                {
                    // check value parameter
                    if ((value >= 0) && (value <= 9191815209357175807L))
                        base.TimeToLive = value;
                    else
                        throw new ArgumentException(Convert.ToString(value));
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "TimeToLive.set_()");
                }
            }
        }

        public virtual string ApiMessageId
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "ApiMessageId.get_()");
                string result = null;

                byte[] ami = ApiMessageIdAsBytes;

                // No message ID gives null. Otherwise the result is "ID:" followed by the hex of
                // the 24 bytes.
                if (ami != null)
                {
                    StringBuilder stringBuf = new StringBuilder();
                    HexString.BinToHex(ami, 0, ami.Length, stringBuf);
                    result = ID_STRING + stringBuf.ToString();
                }

                if (tc.DebugEnabled) Tr.Debug(tc, "ApiMessageId.get_(): Returns: " + result);
                if (tc.EntryEnabled) Tr.Exit(tc, "ApiMessageId.get_()");
                return result;
            }

            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "ApiMessageId.set_()");
                if (tc.DebugEnabled) Tr.Debug(tc, "ApiMessageId.set_(): value = " + value);
                try
                {
                    // A null value throws NullReferenceException here. A value without the "ID:"
                    // prefix throws ArgumentException.
                    if (value.StartsWith(ID_STRING))
                    {
                        // strip off prefix & parse string
                        byte[] m = HexString.HexToBin(value, ID_STRING.Length);
                        ApiMessageIdAsBytes = m;
                    }
                    else
                    {
                        throw new ArgumentException();
                    }
                }
                finally
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "ApiMessageId.set_()");
                }
            }
        }

        /// <summary>
        /// Get the ApiMessageId as a byte array
        /// </summary>
        /// <returns>
        /// The ApiMessageId as a byte array, of length 24
        /// </returns>
        public override byte[] ApiMessageIdAsBytes
        {
            get
            {
                // Only an 8-byte long is stored, so the first 16 bytes of the returned 24 are
                // always zero.
                long l = jmo_.GetLongField(MessageSetIdField);

                // If no API id, return null
                if (l == 0)
                    return null;

                // Build the two words needed
                byte[] ami = new byte[24];

                // Set the remembered twelve bytes to zero so that we get a valid QM style message ID.
                ArrayUtil.WriteInt(ami, 16, (int)(((l >> 32) & 0xFFFFFFFF)));
                // The high word of the long goes to offset 16 and the low word to offset 20.
                ArrayUtil.WriteInt(ami, 20, (int)(((l >> 00) & 0xFFFFFFFF)));

                return ami;
            }

            set
            {
                long l = 0;

                if (value != null)
                {
                    // Convert the last 8 bytes into a long
                            
                    // If the next 4 bytes are present, treat them as the unique id word, if not
                    // then we must have been given the old style message ID, default to 0 in this case.

                    int offset, u_offset;

                    // Offsets are counted back from the end of the array. For a 24-byte array they
                    // are 20 and 16; for an 8-byte array they are 4 and 0.
                    offset = (20 + (value.Length - 24));
                    u_offset = (16 + (value.Length - 24));

                    uint hi = 0;
                    uint lo = 0;

                    // A word whose offset is negative or too near the end stays zero. For a 4-byte
                    // array only the bytes at offset 0 are read, and they go into the low half of
                    // the stored long.
                    if (offset <= value.Length - 4)
                    {
                        hi = ArrayUtil.ReadUInt(value, offset);
                    }

                    if (u_offset <= value.Length - 4)
                    {
                        lo = ArrayUtil.ReadUInt(value, u_offset);
                    }

                    // Bytes at u_offset become the high half and bytes at offset become the low
                    // half, the reverse of how the getter writes them, so an ID written then read
                    // back comes out in that order.
                    l = ((long)lo << 32) | hi;

                }
                // Null or short input stores 0, which the getter reports as no ID.
                jmo_.SetField(MessageSetIdField, (object) l);
            }
        }

        public override SIBUuid12 ConnectionUuid
        {
            get
            {
                return null;
            }

            set
            {
            }
        }

        public override string ApiUserId
        {
            get
            {
                return UserId;
            }
            set
            {
                UserId = value;
            }
        }

        public virtual PersistenceType JmsDeliveryMode
        {
            get
            {
                    // The cast assumes the persistence field holds a boolean; a null there throws.
                    if ((bool)jmo_.GetField(PersistenceFlagField))
                        return PersistenceType.Persistent;
                
                    else
                        return PersistenceType.NonPersistent;
            }
            set
            {
                // No specific action needed
            }
        }

        public virtual byte[] JmsDestination
        {
            get
            {
                string dest = (string)jmo_.GetField(DiscriminatorField);
                //if this is a prefixed string remove it because the core obj. don't know about it
                if (dest != null)
                    if (PrefixedTopicFormat)
                        dest = dest.Remove(0, WmqiHdrsImpl.TOPIC_PREFIX.Length);

                if (dest == null)
                    return null;

                return utf8Encoder_.GetBytes(dest);
            }
            set
            {
            }
        }

        public virtual byte[] JmsReplyTo
        {
            get
            {
                // Returns null unless the reply-to variant is present; the constructor sets it to
                // empty for new messages.
                if (jmo_.GetChoiceField(ReplyToChoiceField) == ChoicePresent)
                {
                    string sref = (string)jmo_.GetField(ReplyToField);
                    return utf8Encoder_.GetBytes(sref);
                }
                return null;
            }

            set
            {
            }
        }
        #endregion

        internal long DerivedJmsExpiration
        {
            get
            {
                long jmsTimestamp = Timestamp;

                // if unset, i.e. zero, or never expiring, then return zero
                if (jmsTimestamp == 0 || TimeToLive == 0)
                    return 0;
                else
                {
                    // Example: timestamp 1000 and time to live 500 give an expiration of 1500.
                    return jmsTimestamp + TimeToLive;
                }

            }
        }

        internal string DerivedJmsType { get { return Format; } }



        public int OldTrack
        {
            get
            {
                int track = -1;
                
                // Returns -1 when the track variant is empty, so -1 cannot be told apart from a
                // stored -1.
                if (jmo_.GetChoiceField(TrackChoiceField) == ChoicePresent)
                    track = jmo_.GetIntField(TrackField);

                return track;
            }
            set
            {
                // Sets the field only; the constructor leaves the track choice empty, so the
                // getter may still return -1.
                jmo_.SetIntField(TrackField, value);
            }
        }

        public int Tid
        {
            get
            {
                int track = -1;

                // Returns -1 when the Tid variant is empty.
                if (jmo_.GetChoiceField(TidChoiceField) == ChoicePresent)
                    track = jmo_.GetIntField(TidField);

                return track;
            }
            set
            {
                jmo_.SetIntField(TidField, value);
            }
        }

        #region Private Methods
           /// <summary>
        /// Determines whether the given discriminator is valid.
        /// The determination of validity is determined by the rules laid
        /// out in the CM017 document.
        /// </summary>
        /// <returns>
        /// true if the supplied discriminator is valid according to the rules in the 
        /// CM017 document else false.
        /// </returns>
        private bool IsValidDiscriminator(string s)
        {
            // no colons or asterisks allowed in a discriminator
            if ((s.IndexOf(':') != -1) || (s.IndexOf('*') != -1))
                return false;

            // no leading as trailing slashes/dots allowed
            // no adjacent slashes/dots allowed
            int l = s.Length;
            // An empty string passes every check and counts as valid.
            if (l > 0)
            {
                if ((s[0] == '/') || (s[0] == '.'))
                    return false;

                int i = s.IndexOf('/');

                // i points just past each slash. A slash at the end, or one followed by another
                // slash or a dot, makes the string invalid.
                while (i++ != -1)
                {
                    if ((i == l) || (s[i] == '/') || (s[i] == '.'))
                        return false;


                    i = s.IndexOf('/', i);
                }
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Clears the reply fields in the read-write content area, whilst
        /// leaving other fields unchanged.
        /// </summary>
        public override void ClearReplyFields()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ClearReplyFields");
            // client and server implementations inherit identical behaviour.
            if (tc.EntryEnabled) Tr.Exit(tc, "ClearReplyFields");
        }
    }
}
