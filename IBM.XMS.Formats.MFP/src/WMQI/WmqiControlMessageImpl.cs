namespace IBM.XMS.Formats.MFP.WMQI {
	using IBM.XMS.Util;
	using IBM.XMS.Core;

	/// <summary>
	/// Base class for subscribe and unsubscribe requests and replies. Choice 162 selects the
	/// subtype.
	/// </summary>
	internal class WmqiControlMessageImpl : WmqiMessageImpl,
		IWmqiControlMessage
	{

		internal WmqiControlMessageImpl() : base()
		{
		}

		internal WmqiControlMessageImpl(int flag) : base (flag)
		{
			// Value 10 of choice 149 marks a control message. Subtype 162 and the optional track
			// field 161 both start at 0.
			jmo_.SetChoiceField(149, 10);
			jmo_.SetChoiceField(162, 0);
			jmo_.SetChoiceField(161, 0);
		}

		internal WmqiControlMessageImpl(WmqiMsgObject inJmo) : base(inJmo)
		{
		}

		public override int ApproximateLength
		{
			get
			{
				// The total estimate is the base length plus a payload guess that each subclass
				// overrides.
				int result = base.ApproximateLength;
				result += GuessPayloadLength;
				return result;
			}
		}

		protected virtual int GuessPayloadLength 
		{
			get
			{
				return 4;
			}
		}

		public int Track {
			get {
				int result = 0;
				// Track is optional, and the getter returns 0 unless choice 161 is 1.
				if (jmo_.GetChoiceField(161) == 1)
				{
					result = jmo_.GetIntField(47);
				}
				return result;
			}
			set {
				jmo_.SetIntField(47, value);
			}
		}

		public override MessageType JsMessageType {
			get {
				// Set the messageType specfied in the control message
				return MessageType.WMQIControl;
			}
			// The setter is a deliberate no-op, so the type always reads as WMQIControl.
			set {
				// Ignore any attempts to change the type - it has already been 
				// set when the message was constructed 
			}
		}

		//_____________________________________________________________________
		// Tracing
		//---------------------------------------------------------------------
		private static readonly TraceComponent tc = Tr.Register(typeof(WmqiControlMessageImpl),
			"XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

	}
}

namespace IBM.XMS.Formats.MFP.WMQI
{
	using IBM.XMS;
    using IBM.XMS.Util;

	// ************************************************************
	// Class StartDeliveryRequestMessage
	// ************************************************************
	/// <summary>
	/// Specify that a StartDeliveryRequestMessage is sent to the server when input or output is attached to an 
    /// anonymous consumer. It instructs the server to send the StartDeliveryReplyMessage when the first message is
    /// sent.
	/// </summary>
	internal class WmqiStartDeliveryRequestImpl : WmqiControlMessageImpl, IWmqiStartDeliveryRequest
    {
    #region Internal methods

        /// <summary>
        /// Constructor required by the BA
        /// </summary>
        internal WmqiStartDeliveryRequestImpl()
        {
        }

        /// <summary>
        /// Constructor
        /// Typemask is set in base class constructor
        /// </summary>
        /// <param name="flag">A mask of permitted flags</param>
        internal WmqiStartDeliveryRequestImpl(int flag)
            : base(flag)
        {
            // Each flag constructor writes a distinct value into choice field 162 before setting
            // any other field. Here the value is 5, and the other classes use different numbers.
            // Reusing a value would make two classes write the same variant.
            jmo_.SetChoiceField(162, 5);
        }
    
        /// <summary>
        /// Constructor.
        /// Create a WmqiStartDeliveryRequestImpl from an existing jetstream message object.
        /// </summary>
        internal WmqiStartDeliveryRequestImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        {
            // no more to do
        }

    #endregion Internal methods
    }

    // ************************************************************
	// Class StartDeliveryReplyMessage
	// ************************************************************
	/// <summary>
    /// Indicates that the JetStreamPublicationMessage has been sent to the JetStream JMS client 
    /// and settings have been configured as requested in the StartDeliveryRequestMessage.
	/// </summary>
	internal class WmqiStartDeliveryReplyImpl : WmqiControlMessageImpl, IWmqiStartDeliveryReply
    {
    #region Internal methods

        /// <summary>
        /// Constructor required by the BA
        /// </summary>
        internal WmqiStartDeliveryReplyImpl()
        {
        }

        /// <summary>
        /// Constructor
        /// Typemask is set in base class constructor
        /// </summary>
        /// <param name="flag">A mask of permitted flags</param>
        internal WmqiStartDeliveryReplyImpl(int flag)
            : base(flag)
        {
            // Choice field 162 takes value 6 for this class. It is set before any other field, as
            // in every flag constructor here.
            jmo_.SetChoiceField(162, 6);

        }
    
        /// <summary>
        /// Constructor.
        /// Create a WmqiStartDeliveryReplyImpl from an existing jetstream message object.
        /// </summary>
        internal WmqiStartDeliveryReplyImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        {
            // no more to do
        }

    #endregion Internal methods
    }


	// ************************************************************
	// Class StopDeliveryRequestMessage
	// ************************************************************
	/// <summary>
    /// Specifies that a StopDeliveryRequestMessage message is sent to the server when input or output is detached 
    /// from an anonymous consumer. It instructs the server to send a StopDeliveryReplyMessage when 
    /// delivery of the consumer's messages is stopped. 
	/// </summary>
	internal class WmqiStopDeliveryRequestImpl : WmqiControlMessageImpl, IWmqiStopDeliveryRequest
    {
    #region Internal methods

        /// <summary>
        /// Constructor required by the BA
        /// </summary>
        internal WmqiStopDeliveryRequestImpl()
        {
        }

        /// <summary>
        /// Constructor
        /// Typemask is set in base class constructor
        /// </summary>
        /// <param name="flag">A mask of permitted flags</param>
        internal WmqiStopDeliveryRequestImpl(int flag)
            : base(flag)
        {
            // Choice field 162 takes value 7 for this class.
            jmo_.SetChoiceField(162, 7);

        }
    
        /// <summary>
        /// Constructor.
        /// Create a WmqiStopDeliveryRequestImpl from an existing jetstream message object.
        /// </summary>
        internal WmqiStopDeliveryRequestImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        {
            // no more to do
        }

    #endregion Internal methods
    }

    // ************************************************************
	// Class StopDeliveryReplyMessage
	// ************************************************************
	/// <summary>
    /// Indicates that , when the input or output has been detached from the JetStream JMS anonymous consumer, 
    /// no further messages have been delivered and any remaining buffered messages have been discarded. 
	/// </summary>
	internal class WmqiStopDeliveryReplyImpl : WmqiControlMessageImpl, IWmqiStopDeliveryReply
    {
    #region Internal methods

        /// <summary>
        /// Constructor required by the BA
        /// </summary>
        internal WmqiStopDeliveryReplyImpl()
        {
        }

        /// <summary>
        /// Constructor
        /// Typemask is set in base class constructor
        /// </summary>
        /// <param name="flag">A mask of permitted flags</param>
        internal WmqiStopDeliveryReplyImpl(int flag)
            : base(flag)
        {
            // Choice field 162 takes value 8 for this class.
            jmo_.SetChoiceField(162, 8);

        }
    
        /// <summary>
        /// Constructor.
        /// Create a WmqiStopDeliveryReplyImpl from an existing jetstream message object.
        /// </summary>
        internal WmqiStopDeliveryReplyImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        {
            // no more to do
        }

    #endregion Internal methods
    }
   
    // ************************************************************
	// Class DisconnectRequestMessage
	// ************************************************************
	/// <summary>
    /// Specifies that the disconnect request message is used by a client to tell a JetStream message engine 
    /// to disconnect from the JetStream Messaging Interface session, so allowing the client to send messages 
    /// to different engines
	/// </summary>
	internal class WmqiDisconnectRequestImpl : WmqiControlMessageImpl, IWmqiDisconnectRequest
    {
    #region Internal methods

        /// <summary>
        /// Constructor required by the BA
        /// </summary>
        internal WmqiDisconnectRequestImpl()
        {
        }

        /// <summary>
        /// Constructor
        /// Typemask is set in base class constructor
        /// </summary>
        /// <param name="flag">A mask of permitted flags</param>
        internal WmqiDisconnectRequestImpl(int flag)
            : base(flag)
        {
            // Choice field 162 takes value 9 for this class.
            jmo_.SetChoiceField(162, 9);

        }
    
        /// <summary>
        /// Constructor.
        /// Create a WmqiDisconnectRequestImpl from an existing jetstream message object.
        /// </summary>
        internal WmqiDisconnectRequestImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        {
            // no more to do
        }

    #endregion Internal methods
    }

    // ************************************************************
	// Class DisconnectReplyMessage
	// ************************************************************
	/// <summary>
    /// Indicates that the engine has instructed the connection factory to close its connection to the engine. The client can then choose to connect to a new WebSphere MQ Integrator broker.
	/// </summary>
	internal class WmqiDisconnectReplyImpl : WmqiControlMessageImpl, IWmqiDisconnectReply
    {
    #region Internal methods

        /// <summary>
        /// Constructor required by the BA
        /// </summary>
        internal WmqiDisconnectReplyImpl()
        {
        }

        /// <summary>
        /// Constructor
        /// Typemask is set in base class constructor
        /// </summary>
        /// <param name="flag">A mask of permitted flags</param>
        internal WmqiDisconnectReplyImpl(int flag)
            : base(flag)
        {
            // Choice field 162 takes value 10 for this class.
            jmo_.SetChoiceField(162, 10);

        }
    
        /// <summary>
        /// Constructor.
        /// Create a WmqiDisconnectReplyImpl from an existing jetstream message object.
        /// </summary>
        internal WmqiDisconnectReplyImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        {
            // no more to do
        }

    #endregion Internal methods
    }

    // ************************************************************
	// Class ControlNotUnderstoodMessage
	// ************************************************************
	/// <summary>
    /// Specifies the appropriate messages and messaging protocol to exchange to create, modify or close the JMS connection.
	/// </summary>
	internal class WmqiControlNotUnderstoodImpl : WmqiControlMessageImpl, IWmqiControlNotUnderstood
    {
    #region Internal methods

        /// <summary>
        /// Constructor required by the BA
        /// </summary>
        internal WmqiControlNotUnderstoodImpl()
        {
        }

        /// <summary>
        /// Constructor
        /// Typemask is set in base class constructor
        /// </summary>
        /// <param name="flag">A mask of permitted flags</param>
        internal WmqiControlNotUnderstoodImpl(int flag)
            : base(flag)
        {
            // Choice field 162 takes value 12 for this class.
            jmo_.SetChoiceField(162, 12);

        }
    
        /// <summary>
        /// Constructor.
        /// Create a WmqiControlNotUnderstoodImpl from an existing jetstream message object.
        /// </summary>
        internal WmqiControlNotUnderstoodImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        {
            // no more to do
        }

    #endregion Internal methods
    }

    // ************************************************************
	// Class PublishReplyMessage
	// ************************************************************
	/// <summary>
    /// Indicates whether the publication has been accepted by the engine.
	/// </summary>
	internal class WmqiPublishReplyImpl : WmqiControlMessageImpl, IWmqiPublishReply
    {
    #region Internal methods

        private static readonly TraceComponent tc = Tr.Register(
                typeof(WmqiPublishReplyImpl),"XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

        /// <summary>
        /// Constructor required by the BA
        /// </summary>
        internal WmqiPublishReplyImpl()
        {
        }

        /// <summary>
        /// Constructor
        /// Typemask is set in base class constructor
        /// </summary>
        /// <param name="flag">A mask of permitted flags</param>
        internal WmqiPublishReplyImpl(int flag)
            : base(flag)
        {
            // Choice field 162 takes value 4, and then the status is given an explicit 0 so the
            // field is always written.
            jmo_.SetChoiceField(162, 4);

            Status = 0;
        }
    
        /// <summary>
        /// Constructor.
        /// Create a WmqiPublishReplyImpl from an existing jetstream message object.
        /// </summary>
        internal WmqiPublishReplyImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        {
            // no more to do
        }

    #endregion Internal methods

    #region Internal properties

		/// <summary>
		/// Gets the actual length of the payload.
		/// </summary>
		protected override int GuessPayloadLength
		{
			// Estimates the payload as one int status field: 4 bytes.
			get { return 4; }
		}

    #endregion Internal properties

    #region Public properties
        /// <summary>
        /// Status
        /// </summary>
        public int Status
        {
            get
            {
                return jmo_.GetIntField(64);
            }
            set
            {
                jmo_.SetIntField(64, value);
            }
        }

    #endregion Public properties

    }

    // ************************************************************
	// Class TopicQueryMessage
	// ************************************************************
	/// <summary>
    /// Requests that topic properties are populated with currently known values, 
    /// and that subsequent changes to these values are sent back to the client.
	/// </summary>
	internal class WmqiTopicQueryImpl : WmqiControlMessageImpl, IWmqiTopicQuery
    {
        private JsMsgList propertyKeys;

        private static readonly TraceComponent tc = Tr.Register(
                typeof(WmqiTopicQueryImpl),"XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

    #region Internal methods

        /// <summary>
        /// Constructor required by the BA
        /// </summary>
        internal WmqiTopicQueryImpl()
        {
        }

        /// <summary>
        /// Constructor
        /// Typemask is set in base class constructor
        /// </summary>
        /// <param name="flag">A mask of permitted flags</param>
        internal WmqiTopicQueryImpl(int flag) : base(flag)
        {
			// Choice field 162 takes value 14, and is set before the topic and property fields.
			jmo_.SetChoiceField(162, 14);

			TopicKey = null;
            // Starts with the shared empty list instead of null, so the getter wraps a real list.
            // Edits made through the getter are stored in the wrapper and do not change the shared
            // list itself, unless a caller writes to the list read from field 66 directly.
            PropertyKeys = MessageImpl.EmptyList_;
        }

        /// <summary>
        /// Constructor.
        /// Create a WmqiTopicQueryImpl from an existing jetstream message object.
        /// </summary>
        internal WmqiTopicQueryImpl(WmqiMsgObject inJmo) : base(inJmo)
        {
            // no more to do
        }

    #endregion Internal methods

    #region Internal properties

		/// <summary>
		/// Gets the actual length of the payload.
		/// </summary>
		protected override int GuessPayloadLength
		{
			// A fixed estimate of 50 for a string key plus a list. The real size depends on their
			// contents.
			get { return 50; }
		}


    #endregion Internal properties

    #region Public properties
        /// <summary>
        /// TopicKey
        /// </summary>
		public string TopicKey
        {
            get
            {
                return (string)jmo_.GetField(65);
            }
            set
            {
                jmo_.SetField(65, value);
            }
        }

        /// <summary>
        /// PropertyKeys
        /// </summary>
		public System.Collections.IList PropertyKeys
        {
            // The first read wraps the raw list from field 66 in a JsMsgList and caches it. Later
            // reads return that same wrapper, so callers edit it in place and rely on
            // UpdateDataFields to write it back.
            get
            {
                if (propertyKeys == null)
                {
                    System.Collections.IList l = (System.Collections.IList)jmo_.GetField(66);
                    propertyKeys = new JsMsgList(l);
                }
                return propertyKeys;
            }
            // Writes straight into field 66 and leaves the cached wrapper untouched.
            set
            {
                jmo_.SetField(66, value);
            }
        }

    #endregion Public properties


    #region Non-overriden

    protected internal override void UpdateDataFields() {
        base.UpdateDataFields();
        // An unread or unchanged list is skipped. The field then keeps whatever was last set or
        // decoded, which avoids rewriting it for nothing.
        if (propertyKeys != null && propertyKeys.IsChanged) {
           PropertyKeys = propertyKeys;
        }
    }



    #endregion
    }

    // ************************************************************
	// Class TopicQueryReplyMessage
	// ************************************************************
	/// <summary>
    /// Informs the client of currently known properties that a topic has.
	/// </summary>
	internal class WmqiTopicQueryReplyImpl : WmqiControlMessageImpl, IWmqiTopicQueryReply
    {
        JsMsgMap propertyValues;

        private static readonly TraceComponent tc = Tr.Register(
                typeof(WmqiTopicQueryReplyImpl),"XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

    #region Internal methods

        /// <summary>
        /// Constructor required by the BA
        /// </summary>
        internal WmqiTopicQueryReplyImpl()
        {
        }

        /// <summary>
        /// Constructor
        /// Typemask is set in base class constructor
        /// </summary>
        /// <param name="flag">A mask of permitted flags</param>
        internal WmqiTopicQueryReplyImpl(int flag) : base(flag)
        {
            // Choice field 162 takes value 15. TopicKey and PropertyValues are then set to null
            // explicitly.
            jmo_.SetChoiceField(162, 15);
            
            TopicKey = null;
            // Null goes through the map setter and is cast to JsMsgMap, which accepts null.
            PropertyValues = null;
        }

        /// <summary>
        /// Constructor.
        /// Create a WmqiTopicQueryReplyImpl from an existing jetstream message object.
        /// </summary>
        internal WmqiTopicQueryReplyImpl(WmqiMsgObject inJmo) : base(inJmo)
        {
            // no more to do
        }

    #endregion Internal methods

    #region Internal properties

		/// <summary>
		/// Gets the actual length of the payload.
		/// </summary>
		protected override int GuessPayloadLength
		{
			get { return 50; }
		}

    #endregion Internal properties

    #region Public properties
        /// <summary>
        /// TopicKey
        /// </summary>
		public string TopicKey
        {
            get
            {
                return (string)jmo_.GetField(67);
            }
            set
            {
                jmo_.SetField(67, value);
            }
        }

        /// <summary>
        /// PropertyValues
        /// </summary>
		public System.Collections.IDictionary PropertyValues
        {
            // The first read builds the map from the table in field 68, using column 0 and column
            // 1, and caches it. Later reads return the cached map.
            get
            {
                if (propertyValues == null) {
                    System.Collections.IList l = (System.Collections.IList)jmo_.GetField(68);
                    propertyValues = jmo_.CreateMsgMapFromTable(l, 0, 1);
                }
                return propertyValues;
            }
            // The value must be a JsMsgMap, or the cast throws InvalidCastException. It is written
            // back using the same columns 0 and 1 that the getter reads.
            set
            {
                jmo_.SetMapField((JsMsgMap)value, 68, 0, 1);
            }
        }

    #endregion Public properties

    #region Non-overriden

    /// <summary>
    /// Flushes the cached property map back into field 68 when it has been edited. Without this,
    /// changes made through the dictionary returned by PropertyValues stay in the cache only.
    /// </summary>
    protected internal override void UpdateDataFields() {
        base.UpdateDataFields();
        if (propertyValues != null && propertyValues.IsChanged) {
            PropertyValues = propertyValues;
        }
    }
 
    #endregion
    }

    // ************************************************************
	// Class SetClientIdRequestMessage 
	// ************************************************************
	/// <summary>
    /// Specifies the client ID to use for a durable consumer.
	/// </summary>
	internal class WmqiSetClientIdRequestImpl : WmqiControlMessageImpl, IWmqiSetClientIdRequest
    {
        private static readonly TraceComponent tc = Tr.Register(
                typeof(WmqiSetClientIdRequestImpl),"XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

    #region Internal methods

        /// <summary>
        /// Constructor required by the BA
        /// </summary>
        internal WmqiSetClientIdRequestImpl()
        {
        }

        /// <summary>
        /// Constructor
        /// Typemask is set in base class constructor
        /// </summary>
        /// <param name="flag">A mask of permitted flags</param>
        internal WmqiSetClientIdRequestImpl(int flag)
            : base(flag)
        {
			// Choice field 162 takes value 16. Id starts as null.
			jmo_.SetChoiceField(162, 16);

			Id = null;
        }

        /// <summary>
        /// Constructor.
        /// Create a WmqiSetClientIdRequestImpl from an existing jetstream message object.
        /// </summary>
        internal WmqiSetClientIdRequestImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        {
            // no more to do
        }

    #endregion Internal methods

    #region Internal properties

		/// <summary>
		/// Gets the actual length of the payload.
		/// </summary>
		protected override int GuessPayloadLength
		{
			get { return 50; }
		}

    #endregion Internal properties

    #region Public properties

        /// <summary>
        /// Id
        /// </summary>
		public string Id
        {
            get
            {
                return (string)jmo_.GetField(69);
            }
            set
            {
                jmo_.SetField(69, value);
            }
        }
    #endregion Public properties
    }

    // ************************************************************
	// Class SetClientIdReplyMessage
	// ************************************************************
	/// <summary>
    /// Indicates whether the client ID is accepted or not.
    /// If it is not, the reason for rejection is specified in the errorId.
	/// </summary>
	internal class WmqiSetClientIdReplyImpl : WmqiControlMessageImpl, IWmqiSetClientIdReply
    {
        private static readonly TraceComponent tc = Tr.Register(
                typeof(WmqiSetClientIdReplyImpl),"XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

    #region Internal methods

        /// <summary>
        /// Constructor required by the BA
        /// </summary>
        internal WmqiSetClientIdReplyImpl()
        {
        }

        /// <summary>
        /// Constructor
        /// Typemask is set in base class constructor
        /// </summary>
        /// <param name="flag">A mask of permitted flags</param>
        internal WmqiSetClientIdReplyImpl(int flag)
            : base(flag)
        {
			// Choice field 162 takes value 17. Status starts at 0.
			jmo_.SetChoiceField(162, 17);

			Status = 0;
        }

        /// <summary>
        /// Constructor.
        /// Create a WmqiSetClientIdReplyImpl from an existing jetstream message object.
        /// </summary>
        internal WmqiSetClientIdReplyImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        {
            // no more to do
        }

    #endregion Internal methods

    #region Internal properties

		/// <summary>
		/// Gets the actual length of the payload.
		/// </summary>
		protected override int GuessPayloadLength
		{
			// Estimates one int status field: 4 bytes.
			get { return 4; }
		}

    #endregion Internal properties

    #region Public properties

        /// <summary>
        /// Status
        /// </summary>
        public int Status
        {
            get
            {
                return jmo_.GetIntField(70);
            }
            set
            {
                jmo_.SetIntField(70, value);
            }
        }

    #endregion Public properties

    }

    // ************************************************************
	// Class SetPublisherIdRequestMessage
	// ************************************************************
	/// <summary>
    /// The setPublisherIdRequestMessage specifies the publisher identifier to use for a durable consumer.
	/// </summary>
	internal class WmqiSetPublisherIdRequestImpl : WmqiControlMessageImpl, IWmqiSetPublisherIdRequest
    {
        private static readonly TraceComponent tc = Tr.Register(
                typeof(WmqiSetPublisherIdRequestImpl),"XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

    #region Internal methods

        /// <summary>
        /// Constructor required by the BA
        /// </summary>
        internal WmqiSetPublisherIdRequestImpl()
        {
        }

        /// <summary>
        /// Constructor
        /// Typemask is set in base class constructor
        /// </summary>
        /// <param name="flag">A mask of permitted flags</param>
        internal WmqiSetPublisherIdRequestImpl(int flag)
            : base(flag)
        {
			// Choice field 162 takes value 18. Id starts as null.
			jmo_.SetChoiceField(162, 18);

			Id = null;
        }

        /// <summary>
        /// Constructor.
        /// Create a WmqiSetPublisherIdRequestImpl from an existing jetstream message object.
        /// </summary>
        internal WmqiSetPublisherIdRequestImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        {
            // no more to do
        }

    #endregion Internal methods

    #region Internal properties

		/// <summary>
		/// Gets the actual length of the payload.
		/// </summary>
		protected override int GuessPayloadLength
		{
			get { return 50; }
		}

    #endregion Internal properties

    #region Public properties
        /// <summary>
        /// Id
        /// </summary>
		public string Id
        {
            get
            {
                return (string)jmo_.GetField(71);
            }
            set
            {
                jmo_.SetField(71, value);
            }
        }

    #endregion Public properties

    }

    // ************************************************************
	// Class SetPublisherIdReplyMessage 
	// ************************************************************
	/// <summary>
    /// Indicates whether the publisher ID is accepted or not. If it is not, the reason for rejection is specified in the errorId.
	/// </summary>
	internal class WmqiSetPublisherIdReplyImpl : WmqiControlMessageImpl, IWmqiSetPublisherIdReply
    {
        private static readonly TraceComponent tc = Tr.Register(
                typeof(WmqiSetPublisherIdReplyImpl),"XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

    #region Internal methods

        /// <summary>
        /// Constructor required by the BA
        /// </summary>
        internal WmqiSetPublisherIdReplyImpl()
        {
        }

        /// <summary>
        /// Constructor
        /// Typemask is set in base class constructor
        /// </summary>
        /// <param name="flag">A mask of permitted flags</param>
        internal WmqiSetPublisherIdReplyImpl(int flag)
            : base(flag)
        {
			// Choice field 162 takes value 19. Status starts at 0.
			jmo_.SetChoiceField(162, 19);

			Status = 0;
        }

        /// <summary>
        /// Constructor.
        /// Create a WmqiSetPublisherIdReplyImpl from an existing jetstream message object.
        /// </summary>
        internal WmqiSetPublisherIdReplyImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        {
            // no more to do
        }

    #endregion Internal methods

    #region Internal properties

		/// <summary>
		/// Gets the actual length of the payload.
		/// </summary>
		protected override int GuessPayloadLength
		{
			// Estimates one int status field: 4 bytes.
			get { return 4; }
		}

    #endregion Internal properties

    #region Public properties
        /// <summary>
        /// Status
        /// </summary>
        public int Status
        {
            get
            {
                return jmo_.GetIntField(72);
            }
            set
            {
                jmo_.SetIntField(72, value);
            }
        }
    #endregion Public properties
    }



    // ************************************************************
	// Class DeactivateRequestMessage
	// ************************************************************
	/// <summary>
    /// Specifies that a DeactivateRequestMessage is sent to the server when the application invokes the stop method on the
    /// JetStream JMS Connection, the unsubscribe method on the JetStream JMS durable subscriber, or the close method on an input
    /// with a durable consumer attached.
	/// </summary>
	internal class WmqiDeactivateRequestImpl : WmqiControlMessageImpl, IWmqiDeactivateRequest
    {
        private static readonly TraceComponent tc = Tr.Register(
                typeof(WmqiDeactivateRequestImpl),"XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

    #region Internal methods

        /// <summary>
        /// Constructor required by the BA
        /// </summary>
        internal WmqiDeactivateRequestImpl()
        {
        }

        /// <summary>
        /// Constructor
        /// Typemask is set in base class constructor
        /// </summary>
        /// <param name="flag">A mask of permitted flags</param>
        internal WmqiDeactivateRequestImpl(int flag)
            : base(flag)
        {
			// Choice field 162 takes value 20. Id starts as null.
			jmo_.SetChoiceField(162, 20);

			Id = null;
        }

        /// <summary>
        /// Constructor.
        /// Create a WmqiDeactivateRequestImpl from an existing jetstream message object.
        /// </summary>
        internal WmqiDeactivateRequestImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        {
            // no more to do
        }

    #endregion Internal methods

    #region Internal properties

		/// <summary>
		/// Gets the actual length of the payload.
		/// </summary>
		protected override int GuessPayloadLength
		{
			get { return 50; }
		}

    #endregion Internal properties

    #region Public properties

        /// <summary>
        /// Id
        /// </summary>
		public string Id
        {
            get
            {
                return (string)jmo_.GetField(73);
            }
            set
            {
                jmo_.SetField(73, value);
            }
        }

    #endregion Public properties

    }

    // ************************************************************
	// Class DeactivateReplyMessage
	// ************************************************************
	/// <summary>
    /// Indicates that the information  about the durable consumer has been stored or deleted 
    /// (based on the indicator in the request)
	/// </summary>
	internal class WmqiDeactivateReplyImpl : WmqiControlMessageImpl, IWmqiDeactivateReply
    {
        private static readonly TraceComponent tc = Tr.Register(
                typeof(WmqiDeactivateReplyImpl),"XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

    #region Internal methods

        /// <summary>
        /// Constructor required by the BA
        /// </summary>
        internal WmqiDeactivateReplyImpl()
        {
        }

        /// <summary>
        /// Constructor
        /// Typemask is set in base class constructor
        /// </summary>
        /// <param name="flag">A mask of permitted flags</param>
        internal WmqiDeactivateReplyImpl(int flag)
            : base(flag)
        {
			// Choice field 162 takes value 21. Status starts at 0.
			jmo_.SetChoiceField(162, 21);

			Status = 0;
        }

        /// <summary>
        /// Constructor.
        /// Create a WmqiDeactivateReplyImpl from an existing jetstream message object.
        /// </summary>
        internal WmqiDeactivateReplyImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        {
            // no more to do
        }

    #endregion Internal methods

    #region Internal properties

		/// <summary>
		/// Gets the actual length of the payload.
		/// </summary>
		protected override int GuessPayloadLength
		{
			// Estimates one int status field: 4 bytes.
			get { return 4; }
		}

    #endregion Internal properties

    #region Public properties

        /// <summary>
        /// Status
        /// </summary>
        public int Status
        {
            get
            {
                return jmo_.GetIntField(74);
            }
            set
            {
                jmo_.SetIntField(74, value);
            }
        }

    #endregion Public properties

    }

    // ************************************************************
	// Class ReactivateRequestMessage
	// ************************************************************
	/// <summary>
    /// Reconnects an existing JetStream JMS durable subscriber to the server's durable consumer. 
    /// This message is sent to the server when the application invokes the setClientId, createDurable 
    /// Subscriber or start methods on a JetStream JMS Connection.
	/// </summary>
	internal class WmqiReactivateRequestImpl : WmqiControlMessageImpl, IWmqiReactivateRequest
    {
        WmqiMsgTable startTimeTable;

        private static readonly TraceComponent tc = Tr.Register(
                typeof(WmqiReactivateRequestImpl),"XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

    #region Internal methods

        /// <summary>
        /// Constructor required by the BA
        /// </summary>
        internal WmqiReactivateRequestImpl()
        {
        }

        /// <summary>
        /// Constructor
        /// Typemask is set in base class constructor
        /// </summary>
        /// <param name="flag">A mask of permitted flags</param>
        internal WmqiReactivateRequestImpl(int flag)
            : base(flag)
        {
			// Choice field 162 takes value 22. The other fields are reset afterwards, with Query
			// stored as "" and StartTimeTable stored as an empty two-column table.
			jmo_.SetChoiceField(162, 22);
			
			ReconnId = null;
			Topic = null;
			Query = null;
            StartTimeTable = null;
            
        }

        /// <summary>
        /// Constructor.
        /// Create a WmqiReactivateRequestImpl from an existing jetstream message object.
        /// </summary>
        internal WmqiReactivateRequestImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        {
            // no more to do
        }

    #endregion Internal methods

    #region Internal properties

		/// <summary>
		/// Gets the actual length of the payload.
		/// </summary>
		protected override int GuessPayloadLength
		{
			// A fixed estimate of 200 for three strings plus a table.
			get { return 200; }
		}

    #endregion Internal properties

    #region Public properties

        /// <summary>
        /// ReconnId
        /// </summary>
		public string ReconnId
        {
            get
            {
                return (string)jmo_.GetField(75);
            }
            set
            {
                jmo_.SetField(75, value);
            }
        }

        /// <summary>
        /// Topic
        /// </summary>
		public string Topic
        {
            get
            {
                return (string)jmo_.GetField(76);
            }
            set
            {
                jmo_.SetField(76, value);
            }
        }

        /// <summary>
        /// Query
        /// </summary>
		public string Query
        {
            get
            {
                return (string)jmo_.GetField(77);
            }
            set
            {
                // Null is stored as an empty string. A query set to null therefore reads back as
                // "" rather than null.
                jmo_.SetField(77, value == null ? "" : value);
            }
        }

        /// <summary>
        /// StartTimeTable
        /// </summary>
        public IWmqiTable StartTimeTable
        {
            // The first read decodes field 78 as a two-column table, columns 0 and 1, and caches
            // it.
            get
            {
                if (startTimeTable == null)
                    startTimeTable = jmo_.GetTableField(78, 
                                                    new int[] {0, 1});
                return startTimeTable;
            }
            // Null is replaced by an empty two-column table, so the field always holds a table and
            // never null. The value is then cached after the write, which means it must be a
            // WmqiMsgTable or the cast throws.
            set
            {
                if (value == null)
                    value = new WmqiMsgTable(null, 2);
                jmo_.SetTableField(value, 78, new int[] {0, 1});
                startTimeTable = (WmqiMsgTable)value;
            }

        }

    #endregion Public properties

    #region Non-overriden

    /// <summary>
    /// Writes the cached start-time table back to field 78 if it was edited in place. The setter is
    /// reused so that the column layout {0, 1} stays identical to the one used for reading.
    /// </summary>
    protected internal override void UpdateDataFields() {
        base.UpdateDataFields();
        if (startTimeTable != null && startTimeTable.IsChanged) {
            StartTimeTable = startTimeTable;
        }
    }

    #endregion

    }

    // ************************************************************
	// Class ReactivateReplyMessage
	// ************************************************************
	/// <summary>
    /// Indicates that the consumer has restarted to receive messages from either the start or from the time given in the starttimestamp. 
	/// </summary>
	internal class WmqiReactivateReplyImpl : WmqiControlMessageImpl, IWmqiReactivateReply
    {
        private WmqiMsgTable tminsTable;

        private static readonly TraceComponent tc = Tr.Register(
                typeof(WmqiReactivateReplyImpl),"XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

    #region Internal methods

        /// <summary>
        /// Constructor required by the BA
        /// </summary>
        internal WmqiReactivateReplyImpl()
        {
        }

        /// <summary>
        /// Constructor
        /// Typemask is set in base class constructor
        /// </summary>
        /// <param name="flag">A mask of permitted flags</param>
        internal WmqiReactivateReplyImpl(int flag)
            : base(flag)
        {
			// Choice field 162 takes value 23. TminsTable starts as an empty two-column table.
			jmo_.SetChoiceField(162, 23);
			
			ReconnId = null;
			Id = 0;
            TminsTable = null;
        }

        /// <summary>
        /// Constructor.
        /// Create a WmqiReactivateReplyImpl from an existing jetstream message object.
        /// </summary>
        internal WmqiReactivateReplyImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        {
            // no more to do
        }

    #endregion Internal methods

    #region Internal properties

		/// <summary>
		/// Gets the actual length of the payload.
		/// </summary>
		protected override int GuessPayloadLength
		{
			get { return 100; }
		}

    #endregion Internal properties

    #region Public properties

        /// <summary>
        /// ReconnId
        /// </summary>
		public string ReconnId
        {
            get
            {
                return (string)jmo_.GetField(79);
            }
            set
            {
                jmo_.SetField(79, value);
            }
        }

        /// <summary>
        /// Id
        /// </summary>
		public int Id
        {
            get
            {
                return jmo_.GetIntField(80);
            }
            set
            {
                jmo_.SetIntField(80, value);
            }
        }

        /// <summary>
        /// TminsTable
        /// </summary>
		public IWmqiTable TminsTable
        {
            get
            {
                if (tminsTable == null)
                    tminsTable = jmo_.GetTableField(81, 
                                                    new int[] {0, 1});
                return tminsTable;
            }
            // Null becomes an empty two-column table. The column indexes {0, 1} must match the
            // ones the getter uses, or the data read back would not line up with the data written.
            set
            {
                if (value == null)
                    value = new WmqiMsgTable(null, 2);
                jmo_.SetTableField(value, 81, new int[] {0, 1});
                tminsTable = (WmqiMsgTable)value;
            }

        }

    #endregion Public properties

    #region Non-overriden

    /// <summary>
    /// Writes the cached TminsTable back to field 81 only when it has been read and changed. This
    /// follows the same flush pattern as the other table fields.
    /// </summary>
    protected internal override void UpdateDataFields() {
        base.UpdateDataFields();
        if (tminsTable != null && tminsTable.IsChanged) {
            TminsTable = tminsTable;
        }
    }
 
    #endregion
    }


    // ************************************************************
	// Class QuerySubscriptionsRequestMessage
	// ************************************************************
	/// <summary>
    /// Sent to the server when the application invokes the getTopicPublishers, getTopicSubscribers, getDurablePublishers or 
    /// getDurableSubscribers methods on a JetStream JMS Connection. 
	/// </summary>
	internal class WmqiQuerySubscriptionsRequestImpl : WmqiControlMessageImpl, IWmqiQuerySubscriptionsRequest 
    {
        private static readonly TraceComponent tc = Tr.Register(
                typeof(WmqiQuerySubscriptionsRequestImpl),"XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

    #region Internal methods

        /// <summary>
        /// Constructor required by the BA
        /// </summary>
        internal WmqiQuerySubscriptionsRequestImpl()
        {
        }

        /// <summary>
        /// Constructor
        /// Typemask is set in base class constructor
        /// </summary>
        /// <param name="flag">A mask of permitted flags</param>
        internal WmqiQuerySubscriptionsRequestImpl(int flag)
            : base(flag)
        {
			// This constructor writes no value to choice field 162, unlike the other flag
			// constructors. Topic starts as null and Query starts as "".
			Topic = null;
			Query = null;
        }

        /// <summary>
        /// Constructor.
        /// Create a WmqiQuerySubscriptionsRequestImpl from an existing jetstream message object.
        /// </summary>
        internal WmqiQuerySubscriptionsRequestImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        {
            // no more to do
        }

    #endregion Internal methods

    #region Internal properties

		/// <summary>
		/// Gets the actual length of the payload.
		/// </summary>
		protected override int GuessPayloadLength
		{
			get { return 100; }
		}

    #endregion Internal properties

    #region Public properties

        /// <summary>
        /// Topic
        /// </summary>
		public string Topic
        {
            get
            {
                return (string)jmo_.GetField(82);
            }
            set
            {
                jmo_.SetField(82, value);
            }
        }

        /// <summary>
        /// Query
        /// </summary>
		public string Query
        {
            get
            {
                return (string)jmo_.GetField(83);
            }
            set
            {
                // Null is stored as an empty string, so Query never reads back null after this
                // setter has run.
                jmo_.SetField(83, value == null ? "" : value);
            }
        }

    #endregion Public properties 

    }

    // ************************************************************
	// Class QuerySubscriptionsReplyMessage
	// ************************************************************
	/// <summary>
    /// Sent to the client in response to a QuerySubscriptionsRequestMessage except for the query request. It provides
    /// information about subscribers or publishers on a topic..
	/// </summary>
	internal class WmqiQuerySubscriptionsReplyImpl : WmqiControlMessageImpl, IWmqiQuerySubscriptionsReply
    {
        private WmqiMsgTable replyTable;

        private static readonly TraceComponent tc = Tr.Register(
                typeof(WmqiQuerySubscriptionsReplyImpl),"XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

    #region Internal methods

        /// <summary>
        /// Constructor required by the BA
        /// </summary>
        internal WmqiQuerySubscriptionsReplyImpl()
        {
        }

        /// <summary>
        /// Constructor
        /// Typemask is set in base class constructor
        /// </summary>
        /// <param name="flag">A mask of permitted flags</param>
        internal WmqiQuerySubscriptionsReplyImpl(int flag)
            : base(flag)
        {
            // Stores an empty three-column table.
            ReplyTable = null;
        }

        /// <summary>
        /// Constructor.
        /// Create a WmqiQuerySubscriptionsReplyImpl from an existing jetstream message object.
        /// </summary>
        internal WmqiQuerySubscriptionsReplyImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        {
            // no more to do
        }

    #endregion Internal methods

    #region Internal properties

		/// <summary>
		/// Gets the actual length of the payload.
		/// </summary>
		protected override int GuessPayloadLength
		{
			get { return 100; }
		}

    #endregion Internal properties

    #region Public properties

        /// <summary>
        /// ReplyTable
        /// </summary>
		public IWmqiTable ReplyTable
        {
            get
            {
                if (replyTable == null)
                    replyTable = jmo_.GetTableField(84, new int[] {0, 1, 2});
                return replyTable;
            }
            // Null becomes an empty table with three columns, matching the column set {0, 1, 2}
            // used by both the getter and this setter. A non-null value must be a WmqiMsgTable
            // because it is cached by cast.
            set
            {
                if (value == null)
                    value = new WmqiMsgTable(null, 3);
                jmo_.SetTableField(value, 84, new int[] {0, 1, 2});
                replyTable = (WmqiMsgTable)value;
            }

        }

    #endregion Public properties

    #region Non-overriden

    /// <summary>
    /// Flushes the three-column reply table into field 84 after in-place edits.
    /// </summary>
    protected internal override void UpdateDataFields() {
        base.UpdateDataFields();
        if(replyTable != null && replyTable.IsChanged) {
            ReplyTable = replyTable;
        }
    }

    #endregion
    }

    // ************************************************************
	// Class ControlReleaseRequestMessage
	// ************************************************************
	/// <summary>
    /// Sent to the server when a releaseMessages call is made on a JMS durable subscriber. It can be combined with some
    ///  other fields to acknowledge a client 
    /// receipt of JetStream publication messages. Any messages which are being retained on behalf of the client can be 
    /// released immediately.
	/// </summary>
	internal class WmqiControlReleaseRequestImpl : WmqiControlMessageImpl, IWmqiControlReleaseRequest
    {
        WmqiMsgTable releaseTimeTable;

        private static readonly TraceComponent tc = Tr.Register(
                typeof(WmqiControlReleaseRequestImpl),"XmsFormats", "IBM.XMS.NLS.CWSIFMessages");
    #region Internal methods

        /// <summary>
        /// Constructor required by the BA
        /// </summary>
        internal WmqiControlReleaseRequestImpl()
        {
        }

        /// <summary>
        /// Constructor
        /// Typemask is set in base class constructor
        /// </summary>
        /// <param name="flag">A mask of permitted flags</param>
        internal WmqiControlReleaseRequestImpl(int flag)
            : base(flag)
        {
			// Choice field 162 takes value 26. ReplyExpected defaults to false, and the release
			// table starts empty.
			jmo_.SetChoiceField(162, 26);
			
			ReconnId = null;
			ReplyExpected = false;
            ReleaseTimeTable = null;
        }

        /// <summary>
        /// Constructor.
        /// Create a WmqiControlReleaseRequestImpl from an existing jetstream message object.
        /// </summary>
        internal WmqiControlReleaseRequestImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        {
            // no more to do
        }

    #endregion Internal methods

    #region Internal properties

		/// <summary>
		/// Gets the actual length of the payload.
		/// </summary>
		protected override int GuessPayloadLength
		{
			get { return 100; }
		}

    #endregion Internal properties

    #region Public properties

        /// <summary>
        /// ReconnId
        /// </summary>
		public string ReconnId
        {
            get
            {
                return (string)jmo_.GetField(85);
            }
            set
            {
                jmo_.SetField(85, value);
            }
        }

        /// <summary>
        /// ReplyExpected
        /// </summary>
		public bool ReplyExpected
        {
            get
            {
                return jmo_.GetBooleanField(86);
            }
            set
            {
                jmo_.SetBooleanField(86, value);
            }
        }

        /// <summary>
        /// ReleaseTimeTable
        /// </summary>
        public IWmqiTable ReleaseTimeTable
        {
            get
            {
                if (releaseTimeTable == null)
                    releaseTimeTable = jmo_.GetTableField(87, 
                                                    new int[] {0, 1});
                return releaseTimeTable;
            }
            // Null becomes an empty two-column table. A non-null value must be a WmqiMsgTable or
            // the cast throws.
            set
            {
                if (value == null)
                    value = new WmqiMsgTable(null, 2);
                jmo_.SetTableField(value, 87, new int[] {0, 1});
                releaseTimeTable = (WmqiMsgTable)value;
            }

        }

    #endregion Public properties

    #region Non-overriden

    /// <summary>
    /// Writes the cached release-time table back to field 87 when it has changed. Skipping this
    /// step would lose any edits made through the getter's table.
    /// </summary>
    protected internal override void UpdateDataFields() {
        base.UpdateDataFields();
        if (releaseTimeTable != null && releaseTimeTable.IsChanged) {
            ReleaseTimeTable = releaseTimeTable;
        }
    }
 
    #endregion
    }

    // ************************************************************
	// Class ControlReleaseReplyMessage
	// ************************************************************
	/// <summary>
    /// Indicates whether the PCF has been accepted or not.
	/// </summary>
	internal class WmqiControlReleaseReplyImpl : WmqiControlMessageImpl, IWmqiControlReleaseReply
    {
        private static readonly TraceComponent tc = Tr.Register(
                typeof(WmqiControlReleaseReplyImpl),"XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

    #region Internal methods

        /// <summary>
        /// Constructor required by the BA
        /// </summary>
        internal WmqiControlReleaseReplyImpl()
        {
        }

        /// <summary>
        /// Constructor
        /// Typemask is set in base class constructor
        /// </summary>
        /// <param name="flag">A mask of permitted flags</param>
        internal WmqiControlReleaseReplyImpl(int flag)
            : base(flag)
        {
			// Choice field 162 takes value 27. Status starts at 0.
			jmo_.SetChoiceField(162, 27);

			Status = 0;
        }

        /// <summary>
        /// Constructor.
        /// Create a WmqiControlReleaseReplyImpl from an existing jetstream message object.
        /// </summary>
        internal WmqiControlReleaseReplyImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        {
            // no more to do
        }

    #endregion Internal methods

    #region Internal properties

		/// <summary>
		/// Gets the actual length of the payload.
		/// </summary>
		protected override int GuessPayloadLength
		{
			// Estimates one int status field: 4 bytes.
			get { return 4; }
		}

    #endregion Internal properties

    #region Public properties

        /// <summary>
        /// Status
        /// </summary>
        public int Status
        {
            get
            {
                return jmo_.GetIntField(88);
            }
            set
            {
                jmo_.SetIntField(88, value);
            }
        }

    #endregion Public properties

    }


    // ************************************************************
	// Class EndOfCatchupMessage
	// ************************************************************
	/// <summary>
    /// Indicates that the JetStream engine has scanned back through the log during recovery to the client supplied timestamp 
    /// or to the end of the log and started replaying messages. Used with JetStreamGapMessages to positively mark 
    /// boundaries on the log
	/// </summary>
	internal class WmqiEndOfCatchupMessageImpl : WmqiControlMessageImpl, IWmqiEndOfCatchupMessage
    {
        JsMsgList pubEndsTable;

        private static readonly TraceComponent tc = Tr.Register(
                typeof(WmqiEndOfCatchupMessageImpl),"XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

    #region Internal methods

        /// <summary>
        /// Constructor required by the BA
        /// </summary>
        internal WmqiEndOfCatchupMessageImpl()
        {
        }
        
        /// <summary>
        /// Constructor
        /// Typemask is set in base class constructor
        /// </summary>
        /// <param name="flag">A mask of permitted flags</param>
        internal WmqiEndOfCatchupMessageImpl(int flag)
            : base(flag)
        {
            jmo_.SetChoiceField(162, 28);

            Id = 0;
            // Sets choice field 177 to 0 after Id is written and before the list is set. This
            // constructor is the only one that touches this choice field.
            jmo_.SetChoiceField(177, 0);

            // Starts with the shared empty list. The getter then wraps that list on first read, so
            // later edits go through the cached wrapper and are flushed by UpdateDataFields.
            PubEndsTable = MessageImpl.EmptyList_;
        }

    
        /// <summary>
        /// Constructor.
        /// Create a WmqiEndOfCatchupMessageImpl from an existing jetstream message object.
        /// </summary>
        internal WmqiEndOfCatchupMessageImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        {
            // no more to do
        }

    #endregion Internal methods

    #region Internal properties

		/// <summary>
		/// Gets the actual length of the payload.
		/// </summary>
		protected override int GuessPayloadLength
		{
			// A fixed estimate of 16 for the int id plus the ends list.
			get { return 16; }
		}

    #endregion Internal properties

    #region Public properties

        /// <summary>
        /// Id
        /// </summary>
		public int Id
        {
            get
            {
                return jmo_.GetIntField(89);
            }
            set
            {
                jmo_.SetIntField(89, value);
            }
        }

        /// <summary>
        /// PubEndsTable
        /// </summary>
		public System.Collections.IList PubEndsTable
        {
            // The first read wraps the list in field 90 as a JsMsgList and caches it, so in-place
            // edits are collected there until UpdateDataFields runs.
            get
            {
                if (pubEndsTable == null) {
                    System.Collections.IList l = (System.Collections.IList)jmo_.GetField(90);
                    pubEndsTable = new JsMsgList(l);
                }
                return pubEndsTable;
            }
            set
            {
                jmo_.SetField(90, value);
            }
        }
    #endregion Public properties

    #region Non-overriden

    /// <summary>
    /// Flushes the cached PubEndsTable wrapper into field 90 when it has changed. The base fields
    /// are updated first.
    /// </summary>
    protected internal override void UpdateDataFields() {
        base.UpdateDataFields();
        if (pubEndsTable != null && pubEndsTable.IsChanged) {
            PubEndsTable = pubEndsTable;
        }
    }

    #endregion
    }

    // ************************************************************
	// Class GapMessage
	// ************************************************************
	/// <summary>
    /// Indicates application messages on the log are gone and the time period they cover
	/// </summary>
	internal class WmqiGapMessageImpl : WmqiControlMessageImpl, IWmqiGapMessage
    {
        private static readonly TraceComponent tc = Tr.Register(
                typeof(WmqiGapMessageImpl),"XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

    #region Internal methods

        /// <summary>
        /// Constructor required by the BA
        /// </summary>
        internal WmqiGapMessageImpl()
        {
        }

        /// <summary>
        /// Constructor
        /// Typemask is set in base class constructor
        /// </summary>
        /// <param name="flag">A mask of permitted flags</param>
        internal WmqiGapMessageImpl(int flag)
            : base(flag)
        {
			// Choice field 162 takes value 29. All four numeric fields start at 0.
			jmo_.SetChoiceField(162, 29);

			Id = 0;
			PubEnd = 0;
			BeginTS = 0;
			EndTS = 0;
        }

        /// <summary>
        /// Constructor.
        /// Create a WmqiGapMessageImpl from an existing jetstream message object.
        /// </summary>
        internal WmqiGapMessageImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        {
            // no more to do
        }

    #endregion Internal methods

    #region Internal properties

		/// <summary>
		/// Gets the actual length of the payload.
		/// </summary>
		protected override int GuessPayloadLength
		{
			// Estimates one int plus three longs: 4 + 3 × 8 = 28 bytes.
			get { return 28; }
		}

    #endregion Internal properties

    #region Public properties

        /// <summary>
        /// Id
        /// </summary>
		public int Id
        {
            get
            {
                return jmo_.GetIntField(91);
            }
            set
            {
                jmo_.SetIntField(91, value);
            }
        }

        /// <summary>
        /// PubEnd
        /// </summary>
		public long PubEnd
        {
            get
            {
                return jmo_.GetLongField(92);
            }
            set
            {
                jmo_.SetLongField(92, value);
            }
        }

        /// <summary>
        /// BeginTS
        /// </summary>
		public long BeginTS
        {
            get
            {
                return jmo_.GetLongField(93);
            }
            set
            {
                jmo_.SetLongField(93, value);
            }
        }

        /// <summary>
        /// EndTS
        /// </summary>
		public long EndTS
        {
            get
            {
                return jmo_.GetLongField(94);
            }
            set
            {
                jmo_.SetLongField(94, value);
            }
        }

    #endregion Public properties

    }

    // ************************************************************
	// Class ControlSilenceMessage
	// ************************************************************
	/// <summary>
    /// Specifies a sender's silence interval.
	/// </summary>
	internal class WmqiControlSilenceMessageImpl : WmqiControlMessageImpl, IWmqiControlSilenceMessage
    {
        private static readonly TraceComponent tc = Tr.Register(
                typeof(WmqiControlSilenceMessageImpl),"XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

    #region Internal methods

        /// <summary>
        /// Constructor required by the BA
        /// </summary>
        internal WmqiControlSilenceMessageImpl()
        {
        }

        /// <summary>
        /// Constructor
        /// Typemask is set in base class constructor
        /// </summary>
        /// <param name="flag">A mask of permitted flags</param>
        internal WmqiControlSilenceMessageImpl(int flag)
            : base(flag)
        {
			// Choice field 162 takes value 30. The field layout mirrors the gap message but uses
			// fields 95 to 98.
			jmo_.SetChoiceField(162, 30);

			Id = 0;
			PubEnd = 0;
			BeginTS = 0;
			EndTS = 0;
        }

        /// <summary>
        /// Constructor.
        /// Create a WmqiControlSilenceMessageImpl from an existing jetstream message object.
        /// </summary>
        internal WmqiControlSilenceMessageImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        {
            // no more to do
        }

    #endregion Internal methods

    #region Internal properties

		/// <summary>
		/// Gets the actual length of the payload.
		/// </summary>
		protected override int GuessPayloadLength
		{
			// Estimates one int plus three longs: 4 + 24 = 28 bytes.
			get { return 28; }
		}

    #endregion Internal properties

    #region Public properties

        /// <summary>
        /// Id
        /// </summary>
		public int Id
        {
            get
            {
                return jmo_.GetIntField(95);
            }
            set
            {
                jmo_.SetIntField(95, value);
            }
        }

        /// <summary>
        /// PubEnd
        /// </summary>
		public long PubEnd
        {
            get
            {
                return jmo_.GetLongField(96);
            }
            set
            {
                jmo_.SetLongField(96, value);
            }
        }

        /// <summary>
        /// BeginTS
        /// </summary>
		public long BeginTS
        {
            get
            {
                return jmo_.GetLongField(97);
            }
            set
            {
                jmo_.SetLongField(97, value);
            }
        }

        /// <summary>
        /// EndTS
        /// </summary>
		public long EndTS
        {
            get
            {
                return jmo_.GetLongField(98);
            }
            set
            {
                jmo_.SetLongField(98, value);
            }
        }

    #endregion Public properties

    }

    // ************************************************************
	// Class FreeWindowAdvertisementMessage
	// ************************************************************
	/// <summary>
    /// Indicates a range of timestamps for which a client is free to transmit message data.
	/// </summary>
	internal class WmqiFreeWindowAdvertisementMessageImpl : WmqiControlMessageImpl, IWmqiFreeWindowAdvertisementMessage
    {
        private static readonly TraceComponent tc = Tr.Register(
                typeof(WmqiFreeWindowAdvertisementMessageImpl),"XmsFormats", "IBM.XMS.NLS.CWSIFMessages");

    #region Internal methods

        /// <summary>
        /// Constructor required by the BA
        /// </summary>
        internal WmqiFreeWindowAdvertisementMessageImpl()
        {
        }

        /// <summary>
        /// Constructor
        /// Typemask is set in base class constructor
        /// </summary>
        /// <param name="flag">A mask of permitted flags</param>
        internal WmqiFreeWindowAdvertisementMessageImpl(int flag)
            : base(flag)
        {
			// Choice field 162 takes value 31. Start and NumAvail both start at 0.
			jmo_.SetChoiceField(162, 31);

			Start = 0;
			NumAvail = 0;
        }

        /// <summary>
        /// Constructor.
        /// Create a WmqiFreeWindowAdvertisementMessageImpl from an existing jetstream message object.
        /// </summary>
        internal WmqiFreeWindowAdvertisementMessageImpl(WmqiMsgObject inJmo)
            : base(inJmo)
        {
            // no more to do
        }

    #endregion Internal methods

    #region Internal properties

		/// <summary>
		/// Gets the actual length of the payload.
		/// </summary>
		protected override int GuessPayloadLength
		{
			get { return 28; }
		}

    #endregion Internal properties

    #region Public properties

        /// <summary>
        /// Start
        /// </summary>
		public long Start
        {
            get
            {
                return jmo_.GetLongField(99);
            }
            set
            {
                jmo_.SetLongField(99, value);
            }
        }

        /// <summary>
        /// NumAvail
        /// </summary>
		public long NumAvail
        {
            get
            {
                return jmo_.GetLongField(100);
            }
            set
            {
                jmo_.SetLongField(100, value);
            }
        }

    #endregion Public properties

    }
}
