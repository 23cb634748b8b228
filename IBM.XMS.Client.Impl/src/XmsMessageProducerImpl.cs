using System;
using System.Collections;
using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Provider;
namespace IBM.XMS.Client.Impl
{
	internal class XmsMessageProducerImpl : XmsPropertyContextImpl, IMessageProducer
	{
		private static readonly TraceComponent tc = Tr.Register(typeof(XmsMessageProducerImpl),
		                                                          "XmsClientImpl",
		                                                          "IBM.XMS.NLS.CWSMQMessages");
		// <summary>
		// Features:
		// - The defaults are isMQ specific
		// - The default priority is 4
		// - The default timeToLive is 0 (i.e. unlimited)
		// - The destination associated with the producer is optional
		// <summary>
		private static DeliveryMode defaultDeliveryMode = DeliveryMode.Persistent;
		private const int defaultPriority = 4;
		private const long defaultTimeToLive = 0;
		private const bool defaultDisableMessageTimestamp = false;
		private const bool defaultDisableMessageID = false;
		private bool disableTimestamp_;
		private bool disableMessageID_;
		internal XmsDestinationImpl destination_;
		private ProviderMessageProducer providerProducer_;
		private XmsSessionImpl session_;
		internal State state_;
		internal ProducerProperties producerProps_;
		private object sessionSyncLock_;
		#region producer constructor
		// Constructor: error/parameter checks are done here.
		protected internal XmsMessageProducerImpl(IDestination dest, XmsSessionImpl session) : base(session.Properties, true)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ctor(dest,session)");
			try
			{
				// The following have to be performed BEFORE the producerProps constructor or mqPc
				// state is mutated by producerProps
				state_ = new State(State.STARTED);

				// Initialise ok ...
				producerProps_ = new ProducerProperties(this);

				// Required for supporting keyword 'false' case
				if (defaultDeliveryMode == DeliveryMode.NonPersistent)
					SetIntProperty("deliveryMode", XMSC.DELIVERY_NOT_PERSISTENT);
				else if (defaultDeliveryMode == DeliveryMode.Persistent)
					SetIntProperty("deliveryMode", XMSC.DELIVERY_PERSISTENT);

				SetIntProperty("priority", defaultPriority);
				SetLongProperty("timeToLive", defaultTimeToLive);
                SetBooleanProperty("XMSC_DISABLE_MSG_TS", defaultDisableMessageTimestamp);
                SetBooleanProperty("XMSC_DISABLE_MSG_ID", defaultDisableMessageID);

				// A null destination is allowed here and makes an unidentified producer that needs
				// a destination on every send.
				// Extract the XmsDestination object stored within the SyncDestination object
				SyncDestination.ExtractMqDestination(ref dest, "XmsMessageProducerImpl.Ctor(IDestination, ISession)");

				CheckNotAlienDestination(dest, "XmsMessageProducerImpl_ctor()");

				destination_ = (XmsDestinationImpl)dest;
				session_ = session;
				sessionSyncLock_ = session.SessionSyncLock;

				// Check if we have a valid producer and isess
				CheckProducerAndSessionValidity();
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "ctor(dest,session)");
			}
		} // End ctor
		#endregion producer constructor
		#region producer attributes
		public virtual DeliveryMode DeliveryMode
		{
			get
			{
				if (tc.EntryEnabled)
					Tr.Entry(tc, "DeliveryMode.get_()");

				// Check if we have a valid producer and isess
				CheckProducerAndSessionValidity();
				state_.CheckNotClosed("XMSCC0026");

				int deliveryMode = GetIntProperty("deliveryMode");
				// Any stored value other than 1 or 2 is reported as persistent.
				DeliveryMode rc = DeliveryMode.Persistent;

				try
				{
					if (deliveryMode == XMSC.DELIVERY_NOT_PERSISTENT)
						rc = DeliveryMode.NonPersistent;
					else
						if (deliveryMode == XMSC.DELIVERY_PERSISTENT)
						rc = DeliveryMode.Persistent;
				}
				finally
				{
					if (tc.EntryEnabled)
						Tr.Exit(tc, "DeliveryMode.get_()");
				}

				return rc;
			} // End DeliveryMode.get

			set
			{
				if (tc.EntryEnabled)
					Tr.Entry(tc, "DeliveryMode.set_()");

				// Check if we have a valid producer and isess
				CheckProducerAndSessionValidity();

				try
				{
					state_.CheckNotClosed("XMSCC0026");

					if (value == DeliveryMode.Persistent)
						SetIntProperty("deliveryMode", XMSC.DELIVERY_PERSISTENT);
					else if (value == DeliveryMode.NonPersistent)
						SetIntProperty("deliveryMode", XMSC.DELIVERY_NOT_PERSISTENT);
				}
				finally
				{
					if (tc.EntryEnabled)
						Tr.Exit(tc, "DeliveryMode.set_()");
				}
			} // End DeliveryMode.set
		} // End DeliveryMode

		public virtual IDestination Destination
		{
			get
			{
				if (tc.DebugEnabled)
					Tr.Debug(tc, "Destination_get", destination_);

				state_.CheckNotClosed("XMSCC0026");

				// Check if we have a valid producer and isess
				CheckProducerAndSessionValidity();

				return destination_;
			}
		} // End Destination

		public virtual bool DisableMessageID
		{
			get
			{
				if (tc.EntryEnabled)
					Tr.Entry(tc, "DisableMessageID.get()");

				state_.CheckNotClosed("XMSCC0026");

				// Check if we have a valid producer and isess
				CheckProducerAndSessionValidity();

				bool rc = GetBooleanProperty("XMSC_DISABLE_MSG_ID");

				if (tc.DebugEnabled)
					Tr.Debug(tc, "DisableMessageID.get() value = " + rc);

				if (tc.EntryEnabled)
					Tr.Exit(tc, "DisableMessageID.get()");

				return rc;
			}
			set
			{
				try
				{
					if (tc.EntryEnabled)
						Tr.Entry(tc, "DisableMessageID.set()");

					// Check if we have a valid producer and isess
					CheckProducerAndSessionValidity();

					if (tc.DebugEnabled)
						Tr.Debug(tc, "DisableMessageID.set() value = " + value);

					// The field controls ID creation in SendMessage; the property is what the
					// getter returns.
					disableMessageID_ = value;
					// Set this prop value and validate it ..
					SetBooleanProperty("XMSC_DISABLE_MSG_ID", value);
				}
				finally
				{
					if (tc.EntryEnabled)
						Tr.Exit(tc, "DisableMessageID.set()");
				}
			}
		} // End DisableMessageID

		public virtual bool DisableMessageTimestamp
		{
			get
			{
				if (tc.EntryEnabled)
					Tr.Entry(tc, "DisableMessageTimestamp.get()");

				state_.CheckNotClosed("XMSCC0026");

				// Check if we have a valid producer and isess
				CheckProducerAndSessionValidity();

				// The getter refreshes the cached field from the property each time it is read.
				disableTimestamp_ = GetBooleanProperty("XMSC_DISABLE_MSG_TS");

				if (tc.DebugEnabled)
					Tr.Debug(tc, "DisableMessageTimestamp.get() value = " + disableTimestamp_);

				if (tc.EntryEnabled)
					Tr.Exit(tc, "DisableMessageTimestamp.get()");

				return disableTimestamp_;
			}

			set
			{
				try
				{
					if (tc.EntryEnabled)
						Tr.Entry(tc, "DisableMessageTimestamp.set()");

					// Check if we have a valid producer and isess
					CheckProducerAndSessionValidity();

					if (tc.DebugEnabled)
						Tr.Debug(tc, "DisableMessageTimestamp.set() value = " + value);

					disableTimestamp_ = value;

                    // Set this prop value and validate it ..
                    SetBooleanProperty("XMSC_DISABLE_MSG_TS", value);
				}
				finally
				{
					if (tc.EntryEnabled)
						Tr.Exit(tc, "DisableMessageTimestamp.set()");
				}
			}
		} // End DisableMessageTimestamp

		public virtual int Priority
		{
			get
			{
				if (tc.EntryEnabled)
					Tr.Entry(tc, "Priority.get()");

				state_.CheckNotClosed("XMSCC0026");

				// Check if we have a valid producer and isess
				CheckProducerAndSessionValidity();

				int rc = GetIntProperty("priority");

				// param.effective statement will return proper values either way.
				if (rc == -2 || rc == -1)
					rc = defaultPriority;

				if (tc.DebugEnabled)
					Tr.Debug(tc, "Priority.get() value = " + rc);

				if (tc.EntryEnabled)
					Tr.Exit(tc, "Priority.get()");

				return rc;
			}

			set
			{
				try
				{
					if (tc.EntryEnabled)
						Tr.Entry(tc, "Priority.set()");

					// Check if we have a valid producer and isess
					CheckProducerAndSessionValidity();

					state_.CheckNotClosed("XMSCC0026");

					if (tc.DebugEnabled)
						Tr.Debug(tc, "Priority.set() value = " + value);

					// -1 and -2 bypass the 0 to 9 range check and are stored unchanged.
					if (value != -2 && value != -1)
					{
						if (value < 0 || value > 9)
						{
							ThrowInvalidValue(new object[] { "Priority", value });
						}
					}
					SetIntProperty("priority", value);
				}
				finally
				{
					if (tc.EntryEnabled)
						Tr.Exit(tc, "Priority.set_()");
				}
			}
		} // End Priority

		public virtual long TimeToLive
		{
			get
			{
				if (tc.EntryEnabled)
					Tr.Entry(tc, "TimeToLive.get()");

				state_.CheckNotClosed("XMSCC0026");

				// Check if we have a valid producer and isess
				CheckProducerAndSessionValidity();

				long rc = GetLongProperty("timeToLive");

				if (tc.DebugEnabled)
					Tr.Debug(tc, "TimeToLive.get() value = " + rc);

				if (tc.EntryEnabled)
					Tr.Exit(tc, "TimeToLive.get()");

				return rc;
			}

			set
			{
				try
				{
					if (tc.EntryEnabled)
						Tr.Entry(tc, "TimeToLive.set()");

					state_.CheckNotClosed("XMSCC0026");

					// Check if we have a valid producer and isess
					CheckProducerAndSessionValidity();

					if (tc.DebugEnabled)
						Tr.Debug(tc, "TimeToLive.set() value = " + value);

					// A TTL of 0 means unlimited, so only negative values are rejected.
					if (value < 0)
					{
						ThrowInvalidValue(new object[] { "TimeToLive", value });
					}
					SetLongProperty("timeToLive", value);
				}
				finally
				{
					if (tc.EntryEnabled)
						Tr.Exit(tc, "TimeToLive.set()");
				}
			}
		} // End TimeToLive
		
		public virtual ProviderMessageProducer ProviderProducer
		{
			get
			{
				if (tc.DebugEnabled)
					Tr.Debug(tc, "ProviderProducer_get()");
				return providerProducer_;
			}

			set
			{
				if (tc.DebugEnabled)
					Tr.Debug(tc, "ProviderProducer_set()");
				providerProducer_ = value;
			}
		} // End ProviderProducer
		#endregion producer attributes

		#region producer methods
		public virtual void Close()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Close()");

			// public version of producer.close() doesn't presume that session
			// is closing.
			Close(false);

			if (tc.EntryEnabled)
				Tr.Exit(tc, "Close()");
		}

		/// <summary>
		/// closingFromSession does not change the behaviour of this method.
		/// </summary>
		public virtual void Close(bool closingFromSession)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Close()");

			try
			{
				lock (sessionSyncLock_)
				{
					// State.Close returns true when already closed, making repeated Close calls
					// return without closing the provider producer twice.
					if (state_.Close())
						return;

					if (providerProducer_ != null)
					{
						providerProducer_.Close();
						// The producer leaves the session's list only when a provider producer
						// exists.
						session_.RemoveProducer(this);
					}
				}
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "Close()");
			}
		}

		public virtual void Send(IDestination dest,
		                          IMessage msg,
		                          DeliveryMode deliveryMode,
		                          int priority,
		                          long timeToLive)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Send(dest, msg,deliveryMode, priority,timeToLive)");

			#region Send all IDest/genericMsg options
			try
			{
				// The wrapped destination is unwrapped first so the null and type checks see the
				// real destination.
				SyncDestination.ExtractMqDestination(ref dest, "Send (IDestination, IMessage, DeliveryMode, Priority, TimeToLive)");
				CheckNotNullDestination(dest, "Send(IDestination,IMessage,DeliveryMode,int,long)");
				CheckNotAlienDestination(dest, "Send(IDestination,IMessage,DeliveryMode,int,long)");

				// Inside this method, a new XmsDestination may be created from the existing
				// dest, but none of the params are parsed ...
				Send_(false, (XmsDestinationImpl)dest, msg, deliveryMode, priority, timeToLive, true);
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "Send(dest, msg,deliveryMode, priority,timeToLive)");
			}
			#endregion Send all IDest/genericMsg options
		}  // End Send(IDestination,IMessage,DeliveryMode,int,long)

		public virtual void Send(IDestination dest, IMessage message)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Send(dest, message)");

			#region Send all IDest Msg Options
			try
			{
				SyncDestination.ExtractMqDestination(ref dest, "Send (IDestination, IMessage)");
				CheckNotNullDestination(dest, "Send(IDestination,IMessage)");
				CheckNotAlienDestination(dest, "Send(IDestination,IMessage)");

				// If the stored mode is neither 1 nor 2, this overload sends non-persistent,
				// unlike the DeliveryMode getter, which reports persistent.
				DeliveryMode deliveryMode = DeliveryMode.NonPersistent;

				int deliveryModePropValue = GetIntProperty("deliveryMode");
				if (deliveryModePropValue == XMSC.DELIVERY_NOT_PERSISTENT)
					deliveryMode = DeliveryMode.NonPersistent;
				else if (deliveryModePropValue == XMSC.DELIVERY_PERSISTENT)
					deliveryMode = DeliveryMode.Persistent;

				int priority = GetIntProperty("priority");
				long ttl = GetLongProperty("timeToLive");

				Send_(false, (XmsDestinationImpl)dest, message, deliveryMode, priority, ttl, false);
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "Send(dest, message)");
			}
			#endregion Send all IDest Msg Options
		} // End Send(IDestination,IMessage)

		public virtual void Send(IMessage message, DeliveryMode deliveryMode, int priority, long timeToLive)
		{
			// This overload skips the tracing and destination checks; Send_ still rejects a
			// producer without a destination.
			Send_(true, destination_, message, deliveryMode, priority, timeToLive, true);
		}

		public virtual void Send(IMessage message)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Send( message)");

			try
			{
				// As in the destination overload, an unrecognised stored mode falls back to
				// non-persistent.
				DeliveryMode deliveryMode = DeliveryMode.NonPersistent;

				int deliveryModePropValue = GetIntProperty("deliveryMode");
				if (deliveryModePropValue == XMSC.DELIVERY_NOT_PERSISTENT)
					deliveryMode = DeliveryMode.NonPersistent;
				else if (deliveryModePropValue == XMSC.DELIVERY_PERSISTENT)
					deliveryMode = DeliveryMode.Persistent;

				int priority = GetIntProperty("priority");
				long ttl = GetLongProperty("timeToLive");

				Send_(true, destination_, message, deliveryMode, priority, ttl, false);
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "Send( message)");
			}
		} // End Send(IMessage)

		// ValidateDeliveryMode: Does numeric check on the delivery mode.
		#region validate producer props
		private void ValidateDeliveryMode(DeliveryMode deliveryMode)
		{
			// -1 and -2 are accepted alongside the two real modes, matching the special values
			// allowed for priority.
			if (deliveryMode != DeliveryMode.Persistent &&
			     deliveryMode != DeliveryMode.NonPersistent &&
			     (int)deliveryMode != -2 &&
			     (int)deliveryMode != -1)
			{
				Hashtable messageParams = new Hashtable();
				messageParams["XMSC_INSERT_VALUE"] = deliveryMode;
				messageParams["XMSC_INSERT_TYPE"] = "JmsDeliveryMode";
				object[] tempParams = { messageParams };
				ThrowInvalidValue(tempParams);
			}
		} // End ValidateDeliveryMode(DeliveryMode)

		private void ValidatePriority(int pri)
		{
			if (pri < 0 || pri > 9)
			{
				Hashtable messageParams = new Hashtable();
				messageParams["XMSC_INSERT_VALUE"] = pri;
				messageParams["XMSC_INSERT_TYPE"] = "JmsPriority";
				object[] tempParams = { messageParams };
				ThrowInvalidValue(tempParams);
			}
		} // End ValidatePriority(int)

		private void ValidateTimeToLive(long timeToLive)
		{
			if (timeToLive < 0)
			{
				Hashtable messageParams = new Hashtable();
				messageParams["XMSC_INSERT_VALUE"] = timeToLive;
				messageParams["XMSC_INSERT_TYPE"] = "JmsTimeToLive";
				object[] tempParams = { messageParams };
				ThrowInvalidValue(tempParams);
			}
		} // End ValidateTimeToLive(long)

		// ValidateProperty: these validations can be done without reference to the MQCC (the MQCC
		// plays no part in mp validations) ..
		public override bool ValidateProperty(String name, Object value)
		{
			bool skipValidatingIfKnown = false;

			if (tc.EntryEnabled)
				Tr.Entry(tc, "ValidateProperty(name,value)");

			try
			{
				state_.CheckNotClosed("XMSCC0026");

				// Check and validate numeric ...
				bool isValid = true;
				if (name.Equals("deliveryMode"))
				{
					// For deliveryMode only 1 or 2 counts as valid here, even though
					// ValidateDeliveryMode also passes -1 and -2; the stored form uses 1 for
					// non-persistent and 2 for persistent.
					isValid = ((int)value == XMSC.DELIVERY_PERSISTENT ||
					            (int)value == XMSC.DELIVERY_NOT_PERSISTENT);
					ValidateDeliveryMode((DeliveryMode)value);
				}
				else if (name.Equals("timeToLive"))
				{
					// A value of the wrong boxed type fails the cast on the next line with an
					// InvalidCastException before isValid is checked.
					isValid = value is long;
					ValidateTimeToLive((long)value);
				}
				else if (name.Equals("priority"))
				{
					isValid = value is int;
					ValidatePriority((int)value);
				}

				if (!isValid)
				{
					Hashtable messageParams = new Hashtable();
					messageParams["XMSC_INSERT_VALUE"] = value;
					messageParams["XMSC_INSERT_TYPE"] = name;
					object[] tempParams = { messageParams };
					ThrowInvalidValue(tempParams);
				}
				else if (providerProducer_ != null)
				{
					// Once the producer has a provider producer, the provider also validates and
					// decides the return value; before that every valid value is accepted.
					skipValidatingIfKnown = providerProducer_.ValidateProperty(name, value);
				}
				else
				{
					skipValidatingIfKnown = true;
				}
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "ValidateProperty(name,value)");
			}
			return skipValidatingIfKnown;
		} // End ValidateProperty(String, Object)
		#endregion validate producer props

		private void Send_(bool inIdentifiedContext,
		                    XmsDestinationImpl dest,
		                    IMessage message,
		                    DeliveryMode deliveryMode,
		                    int priority,
		                    long timeToLive,
		                    bool validateProperties)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Send_(inIdentifiedContext, dest, message, deliveryMode, priority, timeToLive,validateProperties)");

			XmsDestinationImpl baseDestination = dest;

			try
			{
				// Sends and Close share the session lock, so a producer cannot be closed halfway
				// through a send.
				lock (sessionSyncLock_)
				{
					state_.CheckNotClosed("XMSCC0026");

					// Check if we already have a session poisoned
					session_.CheckSynchronousUsage("Send_");

					if (inIdentifiedContext) // send()
					{
						CheckNotUnidentifiedProducer(); // if mqPc has Dest
					}
					else
					{ // send(dest, ...)
						CheckNotIdentifiedProducer(); // if mqPc has Dest

						// A destination from another connection type is mapped to this session's
						// type before sending, so later code uses baseDestination, not dest.
						if (baseDestination.ConnectionTypeName != session_.ConnectionTypeName)
						{
							baseDestination = (XmsDestinationImpl)session_.GetXmsDestination(dest);
						}
					}

					CheckNotNullMessage(message, "Send(bool,XmsDestinationImpl,IMessage,DeliverMode,int,long,bool)");
					CheckTemporaryDest(baseDestination);

					// Only the overloads with explicit delivery mode, priority and TTL validate;
					// the short forms reuse stored properties already checked by ValidateProperty.
					if (validateProperties)
					{
						ValidatePriority(priority);
						ValidateDeliveryMode(deliveryMode);
						ValidateTimeToLive(timeToLive);
					}

					// Updating producerProps_ here, while still holding the session lock, keeps
					// the effective values paired with this send only.
					producerProps_.Update(baseDestination, (int)deliveryMode, priority, timeToLive);

					SendMessage(message, baseDestination);
				}
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "Send_(inIdentifiedContext, dest, message, deliveryMode, priority, timeToLive,validateProperties)");
			}
		} // End Send_

		// fix send(Dest,message) being used for temp queues
		private void CheckTemporaryDest(XmsDestinationImpl dest)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "CheckTemporaryDest(dest)");

			try
			{
				bool deleted = false;

				// Only temporary queues and topics can be deleted; for any other destination the
				// check always passes.
				if (dest is XmsTemporaryQueueImpl)
				{
					deleted = ((XmsTemporaryQueueImpl)dest).Deleted;
				}
				else if (dest is XmsTemporaryTopicImpl)
				{
					deleted = ((XmsTemporaryTopicImpl)dest).Deleted;
				}

				if (deleted)
				{
					Hashtable messageParams_ = new Hashtable();
					messageParams_["XMSC_INSERT_VALUE"] = dest;
					messageParams_["XMSC_INSERT_TYPE"] = dest.GetType().ToString();
					object[] tempParams = { messageParams_ };
					ThrowTempQClosedOrDeleted(tempParams, null);
				}
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "CheckTemporaryDest(dest)");
			}
	 
		} // End CheckTemporaryDest

		private void SendMessage(IMessage message, XmsDestinationImpl dest)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "SendMessage(message, dest)");

			try
			{
				XmsMessageImpl xmsMessage_;

				// A message is alien when it is not an XmsMessageImpl or belongs to another
				// connection type; it is then converted for this session.
				bool isAlienMessage = IsAlienMessage(message);

				if (isAlienMessage)
				{ // isAlien Message
					xmsMessage_ = XmsMessageImpl.MessageToXmsMessageImpl(session_, message);
				}
				else
				{
					xmsMessage_ = (XmsMessageImpl)message;
				}

				// Read-only properties are unlocked so the encoding property below can be written;
				// this applies to received messages being resent.
				if (xmsMessage_.IsPropertyReadOnly)
					xmsMessage_.IsPropertyReadOnly = false;

				// Calculate the value of message encoding. User setting the
				// message encoding property will be overridden..
				int encoding = CalculateEncoding(xmsMessage_, dest);
				xmsMessage_.SetIntProperty("JMS_IBM_Encoding", encoding);

				// Now get MQMessage..
				ProviderMessage mqMessage_ = xmsMessage_.ProviderMessage;

				#region Extract updated Msg Headers from producerProps..
				// The header values come from producerProps_, which Send_ updated just before, so
				// per-call arguments override the producer defaults here.
				DeliveryMode effectiveDeliveryMode_ = (DeliveryMode)producerProps_.EffectiveDeliveryMode;
				int effectivePriority_ = producerProps_.EffectivePriority;
				long effectiveTtl_ = producerProps_.EffectiveTTL;

				mqMessage_.JMSDeliveryMode = effectiveDeliveryMode_;
				mqMessage_.JMSPriority = effectivePriority_;

				mqMessage_.JMSDestinationAsString = dest.providerDestination_.ToURI();

				// If message ids are not disabled, a new id is created; otherwise
				// JMSMessageID is left null.
				if (!disableMessageID_)
				{
					mqMessage_.JMSMessageID = session_.ProviderSession.CreateMessageID();
				}
				else
				{
					mqMessage_.JMSMessageID = null;
				}
				
				// Get current time in number of milliseconds.. jms expects it this way.
				long currTime = 0;
				// The clock is read only when a finite expiry must be computed or a timestamp is
				// stamped; if both are off, currTime stays 0 and is never used.
				if ((effectiveTtl_ != 0) || (!this.DisableMessageTimestamp))
				{
					// Subtracting the tick count of the Unix epoch and dividing by ticks per
					// millisecond gives milliseconds since 1970, the form the message headers
					// hold; for example, 621355968000000000 + 15000 ticks gives 1 ms (integer
					// division).
					currTime = (DateTime.UtcNow.Ticks - 621355968000000000L) / TimeSpan.TicksPerMillisecond;
				}

				// use effective ttl value (derived from param override or prop) to determine expiry
				if (effectiveTtl_ == 0)
					mqMessage_.JMSExpiration = 0;
				else
					mqMessage_.JMSExpiration = currTime + effectiveTtl_;

				// The getter rereads the stored property and refreshes disableTimestamp_, so the
				// value copied to the provider message below matches this check.
				if (!this.DisableMessageTimestamp)
				{
					mqMessage_.JMSTimestamp = currTime;
				}
				else
				{
					mqMessage_.JMSTimestamp = 0;

					mqMessage_.SetBooleanProperty("XMSC_DISABLE_MSG_TS", this.disableTimestamp_);
				}
				#endregion Extract updated Msg Headers from producerProps..

				// Destination preference order:
				//     (1) explicitly identified destination on send call
				//     (2) producer's identified destination
				XmsDestinationImpl privDestImpl
					 = destination_ == null ? dest : destination_;
				ProviderDestination privDest = privDestImpl.providerDestination_;

				providerProducer_.Send(privDest, mqMessage_);

				// For alien message case, need to now update the alien messages headers
				if (isAlienMessage)
				{
					UpdateAlienMessage(message, mqMessage_, dest);
				}

				xmsMessage_.InvalidateToStringCache();
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "SendMessage(message, dest)");
			}
		} // End SendMessage

		private bool IsAlienMessage(IMessage message)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "IsAlienMessage(message)");

			bool isAlien = false;

			bool isxms = (message is XmsMessageImpl);

			try
			{
				if (!isxms)
				{
					isAlien = true;
				}
				else
				{ // XmsMessageImpl
					// connectionTypeName_ must be set on every XmsMessageImpl, since a null value
					// throws here.
					bool hasSameConnectionType = ((XmsMessageImpl)message).connectionTypeName_.Equals(session_.ConnectionTypeName);
					if (!hasSameConnectionType)
						isAlien = true;
				}
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "IsAlienMessage(message)");
			}
			return isAlien;
		} // End IsAlienMessage(IMessage)

		/// <summary>
		/// Updates the JMS properties of an 'alien' message.
		/// </summary>
		/// <param name='message'>The message to update.</param>
		/// <param name='providerMessage'>The provider message to take values from.</param>
		/// <param name='dest'>The destination to update.</param>
		private void UpdateAlienMessage(IMessage message, ProviderMessage providerMessage, IDestination dest)
		{
			// Update JMS headers
			message.JMSPriority = providerMessage.JMSPriority;
			message.JMSDeliveryMode = providerMessage.JMSDeliveryMode;
			message.JMSMessageID = providerMessage.JMSMessageID;
			message.JMSExpiration = providerMessage.JMSExpiration;
			message.JMSTimestamp = providerMessage.JMSTimestamp;
			message.JMSDestination = dest;

			// Update JMS-defined properties
			try
			{
				message.SetStringProperty("JMSXAppID", providerMessage.GetStringProperty("JMSXAppID"));
				message.SetStringProperty("JMSXUserID", providerMessage.GetStringProperty("JMSXUserID"));
				message.SetStringProperty("JMSXGroupID", providerMessage.GetStringProperty("JMSXGroupID"));
				message.SetIntProperty("JMSXGroupSeq", providerMessage.GetIntProperty("JMSXGroupSeq"));
			}
			catch (Exception)
			{
				// Couldn't set these properties. We're probably an OnMQ client, and MQRFH2 headers - from which these properties
				// are obtained - are disabled by default with OnMQ. Do nothing.
			}

			// Update provider-specific properties
			try
			{
				message.SetStringProperty("JMS_IBM_PutDate", providerMessage.GetStringProperty("JMS_IBM_PutDate"));
				message.SetStringProperty("JMS_IBM_PutTime", providerMessage.GetStringProperty("JMS_IBM_PutTime"));
				message.SetIntProperty("JMS_IBM_PutApplType", providerMessage.GetIntProperty("JMS_IBM_PutApplType"));
			}
			catch (Exception)
			{
				// Couldn't set these properties. We're probably an OnMQ client, and runtime headers - from which these properties
				// are obtained - are disabled. Do nothing.
			}
		} // End UpdateAlienMessage

		private void CheckNotIdentifiedProducer()
		{
			// if with a dest, then it has been identified.
			if (destination_ != null)
			{
				// A producer with its own destination may not be given another one on send.
				Exception ex = XMSErrUtils.NewException(typeof(XMSException),
				                                        "DEST_SPECIFIED_ON_SEND_CWSMQ0084",
				                                        new object[0],
				                                        null,
				                                        this,
				                                        tc,
				                                        null);
				if (tc.DebugEnabled)
					Tr.Exception(tc, ex);
				throw ex;
			}
		}

		private void CheckNotUnidentifiedProducer()
		{
			if (destination_ == null)
			{
				// A producer without a destination needs one on each send.
				Exception ex = XMSErrUtils.NewException(typeof(XMSException),
				                                        "NO_DEST_SPECIFIED_ON_SEND_CWSMQ0083",
				                                        new object[0],
				                                        null,
				                                        this,
				                                        tc,
				                                        null);
				if (tc.DebugEnabled)
					Tr.Exception(tc, ex);
				throw ex;
			}
		}

		private void CheckNotNullMessage(IMessage message, String methodName)
		{
			if (message == null)
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, methodName + " via Exception (message to be sent is null)");
				Exception ex = XMSErrUtils.NewException(typeof(XMSException),
				                                        "MP_MSG_NULL_CWSMQ0086",
				                                        new object[] { "WmqMessageProducer." + methodName },
				                                        null,
				                                        this,
				                                        tc,
				                                        null);
				if (tc.DebugEnabled)
					Tr.Exception(tc, ex);
				throw ex;
			}
		}

		private void CheckNotNullDestination(object destination, String methodName)
		{
			if (destination == null)
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, methodName + " via Exception (message to be sent is null)");
				if (destination == null)
				{
					Exception ex = XMSErrUtils.NewException(typeof(XMSException),
					                                        "XMSCC0085",
					                                        new object[] { "WmqMessageProducer." + methodName },
					                                        null,
					                                        this,
					                                        tc,
					                                        null);
					if (tc.DebugEnabled)
						Tr.Exception(tc, ex);
					throw ex;
				}
			}
		}

		private void CheckNotAlienDestination(IDestination destination, String methodName)
		{
			if (destination != null)
			{ // Also upcasting ..
				// Only this library's destination types are accepted; the cast after the check
				// relies on it.
				if (!(destination is XmsDestinationImpl))
				{
					Exception ex = XMSErrUtils.NewException(typeof(XMSException),
					                                        "XMSCC0099",
					                                        new object[] { "WmqMessageProducer." + methodName },
					                                        null,
					                                        this,
					                                        tc,
					                                        null);
					if (tc.DebugEnabled)
						Tr.Exception(tc, ex);
					throw ex;
				}
			}
		}
		#endregion producer methods
	
		#region private methods

		/// <summary>
		/// Dispose closes through the public Close, so it is also a no-op on an already closed
		/// producer.
		/// </summary>
		public void Dispose()
		{
			Close();
			System.GC.SuppressFinalize(this);
		}

		private void CheckProducerAndSessionValidity()
		{
			state_.CheckNotClosed("XMSCC0026");

			// Check with session if its okay to call this mqPc api
			if (session_.State == XMSC.SESSION_CLOSED)
			{
				Exception ex = XMSErrUtils.NewException(typeof(IllegalStateException),
				                                        "SESSION_CLOSED_CWSMQ0060",
				                                        new object[0],
				                                        null,
				                                        this,
				                                        tc,
				                                        null);
				if (tc.DebugEnabled)
					Tr.Exception(tc, ex);
				throw ex;
			}
		} // End CheckProducerAndSessionValidity


		// Check for a null object reference
		private void CheckNullMessageReference(IMessage msg,
		                                        String methodName)
		{
			if (msg == null)
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, methodName + " via Exception (message to be sent is null)");
				Exception ex = XMSErrUtils.NewException(typeof(XMSException),
				                                        "MP_MSG_NULL_CWSMQ0086",
				                                        new object[] { "WmqMessageProducer." + methodName },
				                                        null,
				                                        this,
				                                        tc,
				                                        null);
				if (tc.DebugEnabled)
					Tr.Exception(tc, ex);
				throw ex;
			}
		} // End CheckNullMessageReference
				
		private void ThrowInvalidValue(object[] messageParams)
		{
			Exception ex = XMSErrUtils.NewException(typeof(XMSException),
			                                        "INVALID_VALUE_CWSMQ0007",
			                                        messageParams,
			                                        null,
			                                        this,
			                                        tc,
			                                        null);
			if (tc.DebugEnabled)
				Tr.Exception(tc, ex);
			throw ex;
		} // End ThrowInvalidValue


		private void ThrowTempQClosedOrDeleted(object[] messageParams, Exception caughtException)
		{
			Exception ex = XMSErrUtils.NewException(typeof(InvalidDestinationException),
			                                        "TEMPQ_CLOSED_OR_DELETED_CWSMQ0089",
			                                        messageParams,
			                                        caughtException,
			                                        this,
			                                        tc,
			                                        null);

			// The caught exception is logged and linked only when one is given; CheckTemporaryDest
			// passes null.
			if (caughtException != null)
			{
				if (tc.DebugEnabled)
					Tr.Exception(tc, caughtException);
				if (ex is XMSException)
					((XMSException)ex).LinkedException = caughtException;
			}

			if (tc.DebugEnabled)
				Tr.Exception(tc, ex);
			throw ex;
		} // End ThrowTempQClosedOrDeleted
		
		private int CalculateEncoding(XmsMessageImpl message, IDestination destination)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "CalculateEncoding()");

			int encoding = 0;
			try
			{
				// For alien messages, we cannot simply use the encoding on the
				// message because it may not have been set to meaningful value.
				// We know that encoding property was not set during send (nor was
				// inferred). Therefore, we will use the encoding in this order:
				//     (1) message encoding - if user set or alien message has it..
				//     (2) destination encoding
				//     (3) platform-defined native value

				if (message.PropertyExists("JMS_IBM_Encoding"))
				{
					encoding = message.GetIntProperty("JMS_IBM_Encoding");
				}
				else
				{
					encoding = destination.GetIntProperty("encoding");
					// An encoding of 0 on the destination counts as unset.
					if (encoding == 0)
					{
						encoding = XMSC.WMQ_ENCODING_NATIVE;
					}
				}

    			if (tc.DebugEnabled)
    				Tr.Debug(tc, "CalculateEncoding() : encoding = " + encoding);
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "CalculateEncoding()");
			}
			return encoding;
		} // End CalculateEncoding
		#endregion private methods

	} // End class XmsMessageProducerImpl
} // End namespace IBM.XMS.Client.Impl
