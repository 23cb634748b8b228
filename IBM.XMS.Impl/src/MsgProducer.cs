using System;
using System.Collections;
using System.Text;


using IBM.XMS;
using IBM.XMS.Impl;

using IBM.XMS.Core;
using IBM.XMS.Formats.MFP;
using IBM.XMS.Formats.MFP.WMQI;
using IBM.XMS.Util;

namespace IBM.XMS.Impl
{
	/// <summary>
	/// A client uses a message producer to send messages to a destination. A
	/// message producer is created by passing a destination to a session's 
	/// <code>IBM.XMS.ISession.CreateProducer</code> method.
	/// You can also create an "unidentified" producer by passing null
	/// to the CreateProducer method, in which case you would pass the
	/// destination each time you use this producer to send a message.
	/// To use the producer, you set a message property for each message that
	/// is to be sent and then use the Send method to send the message.  If you
	/// do not specify any of the producer properties before using the
	/// producer, then default values will be used.
	/// The producer specific properties can also be used in the Send methods.
	/// If the same producer property is configured on the producer and in a send
	/// then the value on the send will be used.
	/// </summary>
	internal class MsgProducer : PropertyContext, IMessageProducer
	{
		/*
		 * MsgProducer class is not thread safe. A MsgProducer is typically accessed only by a single
		 * thread, but if it is to be accessed by multiple threads then it is the application's
		 * responsibility to provide the necessary serialization. 
		 */
 
		private static readonly TraceComponent tc = Tr.Register(typeof(MsgProducer), "XmsExternal", "IBM.XMS.NLS.CWSIAXMSMessages");


		/* the connection to which we are connected */
		private ISICoreConnection coreConnection_;

		/* our sct-level producer session */
		private IProducerSession prod_;

		/* our default delivery mode */
		private DeliveryMode defDeliveryMode_ = DeliveryMode.PERSISTENT;

		/* our default priority */
		private int defPriority_  = MessageDefaults.DefaultPriority;

		/* our default time to live */
		private long defTimeToLive_;

		/* our destination */
		private Destination dest_;

		/* the session that created us */
		private Session session_;

		/* whether we are closed */
		private bool closed_;

		/* lock to synchronize access to this.closed_ */
		private readonly Object closedLock_ = new Object();

		/* whether message timestamps are disabled */
		private bool disableTimestamp_;

		/* whether message ID's are disabled */
		private bool disableMessageId_;

		/* our session's sync lock */
		private readonly Object sessionSyncLock_;

        
		/**
      * ProducerState used to name state values of a a producer.
      */
		public enum ProducerState {
			Stopped,
			Started,
			Closed
		}

		/**
		 * The producer properties and the logic to manage default overrides.
		 **/
		private ProducerProperties producerProperties_ = null;

		/**
		 * The Reliability (QOS) for non-persistent messages in this session.
		 */
		private Reliability nonPersistentReliability_;
		/**
		 * The Reliability (QOS) for persistent messages in this session.
		 */
		private Reliability persistentReliability_;

		/**
		 * True if the producer's properties have been overridden using the
		 * setters on this object; false if the values have been specified
		 * only on the send method.
		 */
		private bool propsOverridden_ = false;


		private String resolvedUserID_;

		/* maps producer property names to the accessors of this object */
		protected PropertyContextAccessorMap propAccessors = new PropertyContextAccessorMap();

		/* the ordering context of our session */
		private IOrderingContext orderingContext_;

		internal MsgProducer(IDestination destination,
							 ISICoreConnection coreConnection,
							 Session session)
		{
			try 
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "ctor(Destination, ISICoreConnection, Session)");

				#region Debug
				string s;

				if(tc.DebugEnabled)
				{
					s = String.Format( "Params: destination = {0}, coreConnection = {1}, session = {2}",
						destination, coreConnection, session);
					Tr.Debug(tc, "MsgProducer(): " + s);
				}
				#endregion
  
				if (destination != null)
				{
					IBM.XMS.Impl.Destination.CheckNativeInstance(destination); 
					dest_ = (Destination) destination;
					IBM.XMS.Impl.Destination.CheckBlockedStatus(dest_);
				}

        
				coreConnection_ = coreConnection;
				prod_ = null;
				session_ = session;
				sessionSyncLock_ = session_.SessionSyncLock;
                
				PersistenceType pt = PersistenceType.PERSISTENT;
				// RTT connections start with a NON_PERSISTENT default and persistence type,
				// so that a default send passes ValidateDeliveryMode, which rejects PERSISTENT on
				// RTT.
				if (((Connection)session.Connection).ConnType == IBM.XMS.Core.ConnectionType.RTT)

				{
					defDeliveryMode_ = DeliveryMode.NON_PERSISTENT;
					pt = PersistenceType.NON_PERSISTENT;
				}

				try
				{
					resolvedUserID_ = coreConnection_.ResolvedUserId;
				}
				catch (SIException except)
				{
					throw (XMSException)XMSErrUtil.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSIA0067", null, except, this, tc, null);
				}

				/* get our order context from our session */
				orderingContext_ = session.OrderingContext;

				/* Store 'non mapping' and 'persistent mapping' in object variables.
				 * If either are not present, issue a warning and instead use
				 * default values. */
				IDictionary passThruProps = session_.PassThruProps;

				// When a mapping is missing from the session's pass-through properties, the
				// default is used: BEST_EFFORT_NP for non-persistent and ASSURED_PERSISTENT for
				// persistent.
				if (passThruProps.Contains("XMSC_WPM_NON_PERSISTENT_MAP"))
					nonPersistentReliability_ = ProducerProperties.LookupReliability((int)passThruProps["XMSC_WPM_NON_PERSISTENT_MAP"]);
				else
				{
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "ctor(): WARNING: non-persistent mapping not in passThruProps");
					}
					nonPersistentReliability_ = Reliability.BEST_EFFORT_NP;
				}

				if (passThruProps.Contains("XMSC_WPM_PERSISTENT_MAP"))
					persistentReliability_
						= ProducerProperties.LookupReliability((int)passThruProps["XMSC_WPM_PERSISTENT_MAP"]);
				else
				{
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "ctor(): WARNING: persistent mapping not in passThruProps");
					}
					persistentReliability_ = Reliability.ASSURED_PERSISTENT;
				}
    
				// A producer session is opened only for an identified producer. An unidentified
				// producer leaves prod_ null, and each send then goes through
				// coreConnection_.Send.
				if (dest_ != null)
				{
					producerProperties_ = new ProducerProperties(dest_, this, passThruProps, pt);

					ISIDestinationAddress destAddr;
					// A type of -1 means no type check. The queue or topic type is passed only
					// when the destination asks for producer type checking.
					CoreDestinationType destType = (CoreDestinationType)(-1);

					try
					{
						if(dest_.IsProducerTypeCheck)
						{
							if (dest_ is IQueue)
								destType = CoreDestinationType.Queue;
							else
								destType = CoreDestinationType.Topic;
						}

						destAddr = dest_.ProducerSIDestinationAddress;

						#region Debug 
						if (tc.DebugEnabled)
						{
							Tr.Debug(tc, "ctor(): Creating producer session;");
							Tr.Debug(tc, "ctor():  dest addr: " + destAddr);
							Tr.Debug(tc, "ctor():       type: " + destType);
						}
						#endregion

						String discrim = dest_.DestDiscrim;

						prod_ = coreConnection_.CreateProducerSession( destAddr,
																	   discrim,
																	   destType,
																	   orderingContext_,
																	   null);
					} 
					catch (SINotAuthorizedException x)
					{
						throw (SecurityException)
							XMSErrUtil.NewException(typeof(SecurityException),
													"PRODUCER_AUTH_ERROR_CWSIA0069",
													new Object[]{x, "MsgProducer.constructor"},
													x,
													this,
													tc,
													null);
					} 
					catch (SINotPossibleInCurrentConfigurationException x)
					{
						String errorMsg = "MP_CREATE_FAILED_CWSIA0062";
						throw XMSErrUtil.NewException(typeof(InvalidDestinationException),
													  errorMsg,
													  new Object[]{dest_},
													  x,
													  this,
													  tc,
													  null);
					} 
					catch (SIDestinationNotFoundException x)
					{
						throw XMSErrUtil.NewException(typeof(InvalidDestinationException),
													"DESTINATION_DOES_NOT_EXIST_CWSIA0052",
													new Object[]{dest_},
													x,
													this,
													tc,
													null);
					} 
					catch (SIIncorrectCallException x)
					{
						throw (XMSException)
							XMSErrUtil.NewException(typeof(InvalidDestinationException),
													"EXCEPTION_RECEIVED_CWSIA0067",
													new Object[]{x, "MsgProducer.constructor"},
													x,
													this,
													tc,
                            "XMS_IMPL_13");
					} 
					catch (SIException x)
					{
						throw (XMSException)
							XMSErrUtil.NewException(typeof(InvalidDestinationException),
													"EXCEPTION_RECEIVED_CWSIA0067",
													new Object[]{x, "MsgProducer.constructor"},
													x,
													this,
													tc,
													null);
					} 
					catch (System.Exception x)
					{
						throw (XMSException)
							XMSErrUtil.NewException(typeof(XMSException),
													"EXCEPTION_RECEIVED_CWSIA0067",
													new Object[]{x, "MsgProducer.constructor"},
													x,
													this,
													tc,
                            "XMS_IMPL_14");
									
					}
				} 

				// These names are served by this object's own properties rather than by
				// producerProperties_, so they get the same validation and closed checks as the
				// setters.
				propAccessors.AddMapping(this, "timeToLive", "TimeToLive", typeof(long));
				propAccessors.AddMapping(this, "priority", "Priority", typeof(int));
				propAccessors.AddMapping(this, "XMSC_DISABLE_MSG_ID", "DisableMessageID", typeof(bool));
				propAccessors.AddMapping(this, "XMSC_DISABLE_MSG_TS", "DisableMessageTimestamp", typeof(bool));

			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "ctor(Destination, ISICoreConnection, Session)");
			}
		} 

		public override String GetStringProperty(String name)
		{
			CheckPropName(name, "GetStringProperty");
			// The stored value "1" reads as NON_PERSISTENT and "2" as PERSISTENT; any other stored
			// value is returned unchanged.
			if ( name.Equals("deliveryMode") )
			{
				String prodValue = base.GetStringProperty(name);
				if (prodValue != null)
				{
					if (prodValue.Equals("1"))
						return DeliveryMode.NON_PERSISTENT.ToString();
					else if (prodValue.Equals("2"))
						return DeliveryMode.PERSISTENT.ToString();
					else
						return prodValue;
				}
				else
					return null;
			}
                        return base.GetStringProperty(name);
		}

		public override Object GetObjectProperty(String name)
		{
			CheckPropName(name, "GetObjectProperty");
			Object value = null;
			bool found = propAccessors.ExecuteGet(name, out value);
			if (found)
				return value;
			else if (name.Equals("deliveryMode"))
			{
				if (this.DeliveryMode == DeliveryMode.PERSISTENT)
					return XMSC.DELIVERY_PERSISTENT;
				else if (this.DeliveryMode == DeliveryMode.NON_PERSISTENT)
					return XMSC.DELIVERY_NOT_PERSISTENT;
			}
                        // For an unidentified producer producerProperties_ is null, so any name
                        // that is neither an accessor nor deliveryMode cannot be looked up.
                        return producerProperties_[name];
		}
        
		public override void SetObjectProperty(String name, Object value)
		{
			CheckPropName(name, "SetObjectProperty");
			bool found = propAccessors.ExecuteSet(name, value);
			if (found)
				return;
			else if (name.Equals("deliveryMode"))
			{
				// Only the values 2 and 1 change the mode, and the values -1 and -2 are rejected.
				// Any other string is silently ignored, and a non-Int32, non-string value throws
				// an InvalidCastException.
				String str = "";
				if (value is Int32)
					str = "" + value;
				else
					str = (String)value;
				if (str.Equals(""+XMSC.DELIVERY_PERSISTENT))
					this.DeliveryMode = DeliveryMode.PERSISTENT;
				else if (str.Equals(""+XMSC.DELIVERY_NOT_PERSISTENT))
					this.DeliveryMode = DeliveryMode.NON_PERSISTENT;
				else if (str.Equals(""+(int)-1) || str.Equals(""+(int)-2))
				  throw XMSErrUtil.NewException(typeof(XMSException), "INVALID_VALUE_CWSIA0068",
                                                new Object[] {"DeliveryMode", ""+str}, null, this, tc, null);
			}
			else
      producerProperties_[name] = value;
		}

		/**
		 * Validate the value being set for TimeToLive.
		 *
		 * @param timeToLive the value to be checked
		 **/
		private void ValidateTimeToLive(long timeToLive)
		{
			// The upper bound keeps currentTime + timeToLive within a long when SendMessage
			// computes the expiration, so large TTLs cannot wrap to a negative expiry.
			if (timeToLive < 0 || timeToLive > 9191815209357175807L)
			{
				throw XMSErrUtil.NewException(typeof(XMSException), "INVALID_VALUE_CWSIA0068",  new Object[] {"timeToLieve", "" + timeToLive}, null, this, tc, null);
			}
			// On RTT connections any non-zero TTL is rejected, so only 0 (never expire) is
			// accepted there.
			if (timeToLive > 0 && ((Connection)session_.Connection).ConnType == IBM.XMS.Core.ConnectionType.RTT)
			{
				throw XMSErrUtil.NewException(typeof(XMSException), "INVALID_VALUE_CWSIA0003", new Object[] { "timeToLive for RTT", timeToLive }, null, this);
			}

		}

      /// <summary>
      /// Gets/Sets the default length of time that a sent message should be retained by the Message Service Provider.
      /// Specifying time-to-live on a specific producer has no affect on existing messages sent with that producer
      /// </summary>
		/// <value>
		/// TimeToLive in milliseconds
		/// </value>
		public long TimeToLive
		{
			get 
			{
				try
				{
					if (tc.EntryEnabled) Tr.Entry(tc, "TimeToLive.get()");
					CheckClosed();

					#region Trace
					if(tc.DebugEnabled)
					{
						Tr.Debug(tc, "TimetoLive.get(): Returns: " + defTimeToLive_);
					}
					#endregion
					return defTimeToLive_;
				}
				finally
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "TimeToLive.get()");
				}
			}
			set
			{
				try
				{
					if (tc.EntryEnabled) Tr.Entry(tc, "TimeToLive.set()");
					CheckClosed();

					#region Trace
					if(tc.DebugEnabled)
					{
						Tr.Debug(tc, "TimeToLive.set(): " + value );
					}
					#endregion
        
					ValidateTimeToLive(value);
									
					defTimeToLive_ = value;
					// producerProperties_ is null for an unidentified producer, so only the
					// default is stored. Those sends take the default values through the
					// Send(IDestination, IMessage) overload.
					if (producerProperties_ != null)
						producerProperties_.InTTL = value;
				}
				finally 
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "TimeToLive.set()");
				}
			}
		} 


		/**
		 * Validate the value being set for Priority.
		 *
		 * @param Priority the value to be checked
		 **/
		private void ValidatePriority(int priority)
		{
			// Priority must be between 0 and 9 inclusive; the default is 4.
			if (priority < 0 ||
				priority > 9)
			{
				throw XMSErrUtil.NewException(typeof(XMSException), "INVALID_VALUE_CWSIA0068",
                                              new Object[] {"Priority", ""+priority},
                                              null,
                                              this, tc, null);
			}
		}


      /// <summary>
      /// Gets/Sets the priority value for messages sent by this MessageProducer 
      /// </summary>
		/// <value>0-9, where 9 is the highest priority, defaults to 4</value>
      /// <exception  cref="XMSException">
		/// "INVALID_VALUE_CWSIA0068"<p>
		/// If the priority provided is outside the range 0-9</p>
		/// </exception>
		public int Priority
		{
			get
			{
				try
				{
					if (tc.EntryEnabled) Tr.Entry(tc, "Priority.get()");

					#region Trace
					if(tc.DebugEnabled)
					{
						Tr.Debug(tc, "Priority.get(): Returns: " + defPriority_);
					} 
					#endregion
					return defPriority_;
				}
				finally
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "Priority.get()");
				}
			}
			set
			{
				try
				{
					if (tc.EntryEnabled) Tr.Entry(tc, "Priority.set()");
					#region Trace
					if(tc.DebugEnabled)
					{
						Tr.Debug(tc, "Priority.set(): value = " + value);
					}
					#endregion
					CheckClosed();

					ValidatePriority(value);
					defPriority_ = value;
					if (producerProperties_ != null)
						producerProperties_.InPriority = value;
				}
				finally 
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "Priority.set()");
				}
			}
		} 

		/// <summary>
      /// Determines if message timestamps should be disabled on this MessageProdcer.
		/// </summary>
		/// <value>Boolean defaults to false</value>
		public bool DisableMessageTimestamp
		{
			get
			{
				try
				{
					if (tc.EntryEnabled) Tr.Entry(tc, "DisableMessageTimestamp.get()");

					CheckClosed();
					#region Trace
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "DisableMessageTimestamp.get(): return " + disableTimestamp_);
					}
					#endregion
					return disableTimestamp_;
				}
				finally
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "DisableMessageTimestamp.get()");
				}
			}

			set
			{
				try
				{
					if (tc.EntryEnabled) Tr.Entry(tc, "DisableMessageTimestamp.set()");
					CheckClosed();

					#region Trace
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "DisableMessageTimestamp.set(): value = "+value);
					}
					#endregion

					disableTimestamp_ = value;
				}
				finally
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "DisableMessageTimestamp.set()");
				}
			}
		} 

		public IDestination Destination
		{
			get
			{
				try
				{
					if (tc.EntryEnabled) Tr.Entry(tc, "Destination.get()");

					CheckClosed();

					#region Debug
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "Destination.get(): Returns: " + dest_);
					}
					#endregion
					return dest_;
				}
				finally
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "Destination.get()");
				}
			}
		}

		public void Send(IDestination destination, IMessage message,
						 DeliveryMode deliveryMode, int priority, long timeToLive)
		{
			try
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "Send(IDestination, IMessage, DeliveryMode, int, long) ");

         
				#region Debug
				String s;

				if(tc.DebugEnabled)
				{
					s = String.Format( "Params: destination = {0}\n" +
						"message = {1}\n" +
						"deliveryMode = {2}\n" +
						"priority = {3}\n" +
						"timeToLive = {4}",
						destination, message,
						deliveryMode, priority, timeToLive);	
					Tr.Debug(tc, "Send(IDestination, IMessage, DeliveryMode, int, long): " + s);
				}
			 #endregion
         
				lock(sessionSyncLock_)
				{
					CheckClosed();
					session_.CheckSynchronousUsage("Send");
					// An identified producer may only send to its own destination; supplying
					// another destination here is an error, and Send(IMessage) is the overload to
					// use.
					if (this.dest_ != null)
						throw (System.InvalidOperationException) XMSErrUtil.NewException(typeof(System.InvalidOperationException), "DEST_SPECIFIED_ON_SEND_CWSIA0066",  null, null, this, tc, null);
					IBM.XMS.Impl.Destination.CheckNativeInstance(destination);
					if (this.dest_ == null)
						IBM.XMS.Impl.Destination.CheckBlockedStatus((Destination) destination);

					if (message == null)
					{
						throw XMSErrUtil.NewException(typeof(MessageFormatException), "INVALID_VALUE_CWSIA0068",
                                                      new Object[] {"message", message}, null, this, tc, null);
					}
                
					ValidatePriority(priority);
					ValidateDeliveryMode(deliveryMode);
					ValidateTimeToLive(timeToLive);
                
					Destination destRef = destination as Destination;

					PersistenceType exformat = deliveryMode == DeliveryMode.PERSISTENT
						? PersistenceType.PERSISTENT : PersistenceType.NON_PERSISTENT;
					// Fresh properties are built for each unidentified send so that this
					// destination's settings and these per-send values never leak into the
					// producer's shared properties.
					ProducerProperties currProps
						= new ProducerProperties(destRef, this,
										   session_.PassThruProps, exformat);
					currProps.InDeliveryMode = deliveryMode;
					currProps.InPriority = priority;
					currProps.InTTL = timeToLive;
          
					SendMessage(currProps, message, destRef);
				}
			}
			finally 
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "Send(IDestination, IMessage, DeliveryMode, int long) ");
			}
		}
		public void Send(IDestination destination, IMessage message)
		{
			try
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "Send(IDestination, IMessage) ",destination,message);
				Send(destination, message, defDeliveryMode_, defPriority_,defTimeToLive_);
			}
			finally 
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "Send(IDestination, IMessage) ");
			}
		}

		/**
		 * Sends to the destination of this producer.
		 **/
		public void Send(IMessage message, DeliveryMode deliveryMode,
						 int priority, long timeToLive)
		{
			try
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "Send(IMessage, int, int, long)", message, deliveryMode, priority, timeToLive);

				// The properties are refreshed before the lock and before the null-destination
				// check, so this call assumes dest_ is set; an unidentified producer fails here
				// rather than with the no-destination error.
				producerProperties_.Refresh(dest_, this);

				lock(sessionSyncLock_)
				{
					CheckClosed();
					session_.CheckSynchronousUsage("Send");
                
					if (this.dest_ == null)
						throw XMSErrUtil.NewException(typeof(System.InvalidOperationException), "NO_DEST_SPECIFIED_ON_SEND_CWSIA0065",  null, null, this, tc, null);
                
					if (message == null)
					{
						throw XMSErrUtil.NewException(typeof(MessageFormatException), "INVALID_VALUE_CWSIA0068",
                                                      new Object[] {"message", message}, null, this, tc, null);
					}
                
					ValidatePriority(priority);
					ValidateDeliveryMode(deliveryMode);
					ValidateTimeToLive(timeToLive);

					// Marks the shared properties as carrying per-send values, so the next
					// Send(IMessage) restores the defaults before sending.
					propsOverridden_ = true;
					producerProperties_.InDeliveryMode = deliveryMode;
					producerProperties_.InPriority = priority;
					producerProperties_.InTTL = timeToLive;

					SendMessage(producerProperties_, message, dest_);
				}
                
			} 
			finally 
			{ 
				if (tc.EntryEnabled) Tr.Exit(tc, "Send(IMessage, DeliveryMode, int, long)"); 
			}
		}

		/**
		 * Sends to the destination of this producer.
		 **/
		public void Send(IMessage message)
		{
			// Unlike the other overloads, this send takes no session sync lock; the closed check
			// and the send itself are not serialised against other users of the session.
			try
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "Send(IMessage)");
				CheckClosed();
				session_.CheckSynchronousUsage("Send");

				if (this.dest_ == null)
					throw XMSErrUtil.NewException(typeof(System.InvalidOperationException), "NO_DEST_SPECIFIED_ON_SEND_CWSIA0065",  null, null, this, tc, null);
            
				if (message == null)
				{
					throw XMSErrUtil.NewException(typeof(MessageFormatException), "INVALID_VALUE_CWSIA0068",
                                                  new Object[] {"message", message}, null, this, tc, null);
				}

				// The refresh comes after the checks, so a closed producer or a null message is
				// rejected before any properties are touched.
				producerProperties_.Refresh(dest_, this);

				// A send that passes explicit values writes them into the shared
				// producerProperties_, so they must be reset to the producer defaults before a
				// plain send. Otherwise a Send(msg, mode, prio, ttl) followed by Send(msg) would
				// reuse the earlier per-send values.
				if (propsOverridden_)
				{
					// reset what might have been set by previous activities
					// in a MP-level send
					producerProperties_.InDeliveryMode = defDeliveryMode_;
					producerProperties_.InPriority = defPriority_;
					producerProperties_.InTTL = defTimeToLive_;
					propsOverridden_ = false;
				}

				SendMessage(producerProperties_, message, dest_);
			}
			finally 
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "Send(IMessage)");
			}
		}
        
		/**
		 * Validate the value being set for the delivery mode.
		 *
		 * @param deliveryMode the value to be checked
		 **/
		private void ValidateDeliveryMode(DeliveryMode deliveryMode)
		{
			if (Enum.IsDefined(typeof(DeliveryMode), deliveryMode) == false)
			{
				throw XMSErrUtil.NewException(
                    typeof(XMSException),
                    "INVALID_VALUE_CWSIA0068",
                    new Object[] {"DeliveryMode", ""+ deliveryMode},
                    null,
                    this, 
                    tc, 
                    null);
			}
			// RTT connections reject PERSISTENT, which is why the constructor defaults such
			// producers to NON_PERSISTENT.
			if (deliveryMode == DeliveryMode.PERSISTENT && ((Connection)session_.Connection).ConnType == IBM.XMS.Core.ConnectionType.RTT)
			{
                throw XMSErrUtil.NewException(
                    typeof(XMSException),
                     "INVALID_VALUE_CWSIA0068",
                    new Object[] {"DeliveryMode for RTT",  ""+ deliveryMode},
                    null,
                    this,
                    tc,
                    null);
			}
		}


      /// <summary>
      /// Gets/Sets the delivery mode for messages sent by this MessageProducer
      /// </summary>
      /// <remarks>
      /// allowed values are
      /// DeliveryMode.PERSISTENT and
      /// DeliveryMode.NON_PERSISTENT
      /// </remarks>
      /// <value>
		/// delivery mode
      /// </value>
      /// <exception  cref="XMSException">
		/// "INVALID_VALUE_CWSIA0068"<p>
		/// If the delivery mode provided is inconsistent with those values
		/// previously expected</p>
      /// </exception>
		public DeliveryMode DeliveryMode
		{
			get
			{
				try
				{
					if (tc.EntryEnabled) Tr.Entry(tc, "DeliveryMode.get()");
					CheckClosed();
                
					#region Trace
					if(tc.DebugEnabled)
						Tr.Debug(tc, "DeliveryMode.get(): returns " + defDeliveryMode_); 
					#endregion 

					return defDeliveryMode_;
				}
				finally
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "DeliveryMode.get()");
				}
			}
			set
			{
				try
				{
					if (tc.EntryEnabled) Tr.Entry(tc, "DeliveryMode.set()");
					CheckClosed();
                
					#region Trace
					if(tc.DebugEnabled)
					{
						Tr.Debug(tc, "DeliveryMode.set(): value = " + value );
					}
					#endregion

					ValidateDeliveryMode(value);
					defDeliveryMode_ = value;
					if (producerProperties_ != null)
						producerProperties_.InDeliveryMode = value;
				}
				finally 
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "DeliveryMode.set()");
				}
			}
		} 

		/// <summary>
      /// Closes the message producer
      /// </summary>
		/// <remark>
		/// Since a provider typically allocates significant resources
		/// on behalf of a producer, clients should close this when they don't need it
		/// </remark>
		public void Close()
		{
			try
			{
				if(tc.EntryEnabled)
					Tr.Entry(tc, "Dispose");
				Dispose();
			}
			finally
			{
				if(tc.EntryEnabled)
					Tr.Exit(tc, "Dispose()");
			}
		}

		/**
		 * Determines whether message IDs should be disabled on this MsgProducer.
		 * @return the boolean value of DisableMessageID.
		 */
		public bool DisableMessageID
		{
			get
			{
				try
				{
					if (tc.EntryEnabled) Tr.Entry(tc, "DisableMessageID.get()");

					CheckClosed();
					#region Trace
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "DisableMessageID.get(): return " + disableMessageId_);
					}
					#endregion
					return disableMessageId_;
				}
				finally
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "DisableMessageID.get()");
				}
			}

			set
			{
				try
				{
					if (tc.EntryEnabled) Tr.Entry(tc, "DisableMessageID.set()");
					CheckClosed();

					#region Trace
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "DisableMessageID.set(): value = "+value);
					}
					#endregion

					disableMessageId_ = value;
				}
				finally
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "DisableMessageID.set()");
				}
			}
		} 

		public void Dispose()
		{
			try
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "Dispose()");
				Dispose(true);
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "Dispose()");
			}
		}

		/**
		 * Disposes of the resources held by this producer.
		 * This means releasing the associated producer session as well as detaching
		 * ourselves from our parent session.
		 */
		protected virtual void Dispose(bool disposing)
		{
			try
			{
				if(tc.EntryEnabled)
					Tr.Entry(tc, "Dispose(bool)");
				if(tc.DebugEnabled)
					Tr.Debug(tc, "Dispose(bool): disposing = "+disposing);

				// When called from a finalizer, nothing is released, since the session and the
				// core objects may already have been collected.
				if (disposing)
				{
					// Closing runs only once, under closedLock_. If closing the producer session
					// throws, closed_ stays false and the producer is not removed from the
					// session, so Close can be called again.
					lock(closedLock_)
					{
						if (!closed_)
						{
							if(prod_ != null)
							{
								try
								{
									prod_.Close();
								}
								catch (SIException e)
								{
									throw XMSErrUtil.NewException(typeof(XMSException),
																  "EXCEPTION_RECEIVED_CWSIA0067",
																  new Object[]{e, "MsgProducer.Dispose"},
																  e,
																  this,
																  tc,
																  null);
								}
							}
							session_.RemoveProducer(this);
							closed_ = true;
						}
						else
						{
							if (tc.DebugEnabled)
							{
								Tr.Debug(tc, "Dispose(bool): Already closed.");
							}
						}
					}
				}
				else
				{
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "Dispose(bool): Invoked from Finalizer: Not performing disposal.");
					}
				}
			}
			finally
			{
				if(tc.EntryEnabled)
					Tr.Exit(tc, "Dispose(bool)");
			}
		}


		/// <summary>
		/// Checks to see whether this instance has been closed.
	    /// </summary>
		/// <exception cref="IllegalStateException">If the Producer has been closed</exception>
		internal void CheckClosed()
		{
			try
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "CheckClosed()");
				// closed_ is read under closedLock_, so a check waits for any Dispose that is in
				// progress.
				lock(closedLock_)
				{
					if (closed_) 
					{
						throw XMSErrUtil.NewException(typeof(IllegalStateException), "PRODUCER_CLOSED_CWSIA0061",
                                                      null, null, this, tc, null);
                    }
                }
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "CheckClosed()");
			}
		}

		/**
		 * Sends a message to a specified destination.
		 *
		 * @param props the producer properties that determine the delivery mode,
		 *   priority, time to live, routing paths and discriminator
		 * @param message the message to be sent
		 * @param destRef the Destination object to send the message to
		 * @exception XMSException if the message cannot be sent due to some
		 *   internal error
		 **/
		internal void SendMessage(ProducerProperties props,
								  IMessage message,
								  Destination destRef)
		{
			try
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "SendMessage()");

				IJsJmsMessage jsMsg = null;
				Message msg = null;
				Message foreignMsg = null;

				msg = message as Message;
				// An XMS message is sent through its own underlying message, and its local
				// properties are cleared first. Any other IMessage is converted into a new XMS
				// message.
				if (msg != null)
				{
					jsMsg = msg.MsgReference;
					msg.ClearLocalProperties();
				}
				else
				{
					#region Trace
					if(tc.DebugEnabled)
					{
						Tr.Debug(tc, "SendMessage(): Create a JS message object for foreign message>");
					} 
					#endregion

					foreignMsg = Message.IMessageToXMSMessage(message);
					msg = foreignMsg;
					jsMsg = foreignMsg.MsgReference;
				}

				/*
				 * Reconcile actual delivery mode, priority and TTL from the producer properties.
				 */
				PersistenceType reliability = props.EffectiveDeliveryMode;
				int priority = props.EffectivePriority;
				long timeToLive = props.EffectiveTTL;
				// Ensure that the actual delivery mode is valid and not null
				DeliveryMode tempDM = reliability == PersistenceType.PERSISTENT
					? DeliveryMode.PERSISTENT : DeliveryMode.NON_PERSISTENT;
				ValidateDeliveryMode(tempDM);
				ValidateTimeToLive(timeToLive);


				jsMsg.JmsDeliveryMode = (IBM.XMS.Formats.MFP.PersistenceType)(byte)reliability;
				jsMsg.Priority = priority;

				/*
				 * Set the FRP for the message from the producer properties.
				 */
				IList crpMFPList, frp;
				frp = props.ConvertedFRP;
				if (frp != null)
					jsMsg.UncheckedForwardRoutingPath = frp;

				/*
				 * Set the RRP fields if replyDestination was set via a producer property.
				 */
				IList rrp = props.ConvertedRRP_Part;
				if (rrp != null)
				{
					crpMFPList = jsMsg.ReverseRoutingPath;
					if (crpMFPList.Count > 0)
					{
						int i;

						// Add any existing stack points
						for (i = 0; i < crpMFPList.Count; i++)
							rrp.Add(crpMFPList[i]);
					}

					jsMsg.UncheckedReverseRoutingPath = rrp;

					/*
					 * Set the discriminator if replyDiscrim was set via producer property
					 */
					String replyDiscrim = props.Discriminator;

					#region Trace
					if (tc.DebugEnabled)
					{
						Tr.Debug(tc, "SendMessage(): Using discriminator from destination: " + replyDiscrim);
					}
					#endregion
					if (replyDiscrim != null && replyDiscrim != jsMsg.ReplyDiscriminator)
					{
						jsMsg.ReplyDiscriminator = replyDiscrim;
					}
				}
				// else - the rrp from the incoming message, if present, remains untouched

				// determine the destination object
				if (!destRef._InhibitDestination && !(jsMsg is IWmqiMessage))
				{
					byte[] destBytes = destRef.FullEncodeToBytes();
					jsMsg.JmsDestination = destBytes;

					// Set the reference at the API level too (so we don't have to re-MFP-decode later)
					Message msgXms = message as Message;
					if (msgXms != null)
						msgXms.DestReference = destRef;
				}

				// create and set the message id
				if (!disableMessageId_)
				{
					jsMsg.ApiMessageIdAsBytes = session_.CreateMessageId(); 
				}
				else
				{
					jsMsg.ApiMessageIdAsBytes = null;
				}

				/*
				 * Set appId to "JMS" if it is not already set.
				 */
				String appid = jsMsg.JmsXAppId;
				// An application ID already on the message is kept; when it is null or empty, the
				// numeric form 1 is set instead.
				if ( appid != null && appid.Length > 0 )
					jsMsg.SetJmsXAppId(appid);
				else
					jsMsg.SetJmsXAppId((byte)1);

				/*
				 * Determine if JMSXGroupSeq is set. Set JMSXGroupID
				 * if not already set.
				 */
				Object jmsxGrpSeq = jsMsg.GetObjectProperty("JMSXGroupSeq");
				// A group ID is generated only when a group sequence is present and no group ID
				// has been set. It takes the form "ID:" followed by the hex of a new message ID.
				if ( jmsxGrpSeq != null )
				{
					Object jmsxGrpId = jsMsg.GetObjectProperty("JMSXGroupID");
					if ( jmsxGrpId == null )
					{
						byte[] jmsxBytes = session_.CreateMessageId();
						StringBuilder grpid = new StringBuilder("ID:");
						HexString.BinToHex(jmsxBytes,
										   0,
										   jmsxBytes.Length,
										   grpid);
						String jmsxGrpIdStr = grpid.ToString();
						jsMsg.SetObjectProperty("JMSXGroupID", jmsxGrpIdStr);
					}
				}

				/*
				 * Calculate and set Timestamp and Expires header fields in the outgoing message
				 */
				long currentTime = 0;
				// The clock is read only when a TTL is set or timestamps are enabled; with TTL 0
				// and timestamps disabled, currentTime stays 0 and is never written, since
				// expiration is then 0 as well.
				if (timeToLive != 0 || !disableTimestamp_)
				{
					// only read the current time if needed
                                        currentTime = Time.CurrentTimeMillis();
				}
				if (timeToLive == 0)
				{
					jsMsg.JmsExpiration = 0;
				}
				else
				{
					// Expiration is absolute milliseconds: a send at time 1,000,000 with
					// timeToLive 30,000 gets expiration 1,030,000. A TTL of 0 means the message
					// never expires, so expiration is written as 0 rather than the current time.
					jsMsg.JmsExpiration = currentTime + timeToLive;
				}
				jsMsg.UncheckedTimeToLive = timeToLive;
                
				if (!disableTimestamp_)
					jsMsg.Timestamp = currentTime;

				/*
				 * Set reliability in the message from the producer properties and
				 * update the reply reliability of the message.
				 */
				Reliability resolvedReliability = props.EffectiveReliability;
				jsMsg.Reliability = resolvedReliability;
				// The reply reliability is worked out from the session's non-persistent and
				// persistent mappings, which the constructor set from the pass-through properties
				// or from defaults.
				msg.UpdateReplyReliability(nonPersistentReliability_, persistentReliability_);

				/*
				 * Set the discriminator to route the message to the correct localization and back to the correct locald
				 */
				String discrim = props.Discriminator;

				try
				{
					#region Trace
					if (tc.DebugEnabled)
					{
						if(discrim == null)
							Tr.Debug(tc, "SendMessage(): Setting discrim as <null>.");
						else
							Tr.Debug(
								tc,
								"SendMessage(): Setting discrim as '" +
								discrim +
								"'");
					}
					#endregion

					// An identified producer session sets the discriminator without checking it,
					// while an unidentified send uses the checked setter. An ArgumentException
					// from that check is reported as an invalid discriminator value.
					if (prod_ != null)
						jsMsg.UncheckedDiscriminator = discrim;
					else
						jsMsg.Discriminator = discrim;
				} 
				catch (System.ArgumentException excep)
				{
					throw XMSErrUtil.NewException(
						typeof(XMSException),
                                               "INVALID_VALUE_CWSIA0068",
                                               new Object[] {"discriminator", discrim},
                                               excep,
                                               this, 
                                               tc, 
                                               null);
				}

				// Reset destination to null
				jsMsg.RoutingDestination = null;

				// create the transaction object, if any
				ISITransaction trans;
				// Outside a transacted session, only NONE, DUPS_OK and AUTO acknowledge send
				// without a transaction; every other mode sends under the session transaction.
				if (session_.Transacted)
					trans = session_.Transaction;
				else
				{
					switch (session_.AcknowledgeMode)
					{
						case AcknowledgeMode.NONE:
						case AcknowledgeMode.DUPS_OK_ACKNOWLEDGE:
						case AcknowledgeMode.AUTO_ACKNOWLEDGE:
							trans = null;
							break;
						default:
							// Treat all others as transacted.
							trans = session_.Transaction;
							break;
					}
				}

				if (prod_ != null)
				{
					try
					{
						// Send message
						prod_.Send(jsMsg, trans);
					} 
					catch (SINotAuthorizedException x)
					{
						throw (SecurityException)
							XMSErrUtil.NewException(typeof(SecurityException),
													"EXCEPTION_RECEIVED_CWSIA0067",
													new Object[]{x, "MsgProducer.SendMessage (#1)"},
													x,
													this,
													tc,
													null);

					} 
					catch (SINotPossibleInCurrentConfigurationException x)
					{
						throw (InvalidDestinationException)
							XMSErrUtil.NewException(typeof(InvalidDestinationException),
													"EXCEPTION_RECEIVED_CWSIA0067",
													new Object[]{x, "MsgProducer.SendMessage (#1)"},
													x,
													this,
													tc,
													null);
					} 
					catch (SIIncorrectCallException x)
					{
						throw (XMSException)
							XMSErrUtil.NewException(typeof(XMSException),
													"EXCEPTION_RECEIVED_CWSIA0067",
													new Object[]{x, "MsgProducer.SendMessage (#4)"},
													x,
													this,
													tc,
                                                                                                        "XMS_IMPL_15");
					} 
					catch (SIException x)
					{
						throw (XMSException)
							XMSErrUtil.NewException(typeof(XMSException),
													"EXCEPTION_RECEIVED_CWSIA0067",
													new Object[]{x, "MsgProducer.SendMessage (#4)"},
													x,
													this,
													tc,
													null);
					}
				}
				else
				{
					/*
					 * Determine the destination type for core.send.
					 */
					CoreDestinationType destType
						= (CoreDestinationType)(-1);
					try
					{
						// The type is set only for a type-checked Queue or Topic; anything else
						// stays at -1, meaning no type check.
						if (destRef.IsProducerTypeCheck)
						{
							if (destRef is IQueue)
								destType = CoreDestinationType.Queue;
							else if (destRef is ITopic)
								destType = CoreDestinationType.Topic;
						}
					
						ISIDestinationAddress coreDest = destRef.ProducerSIDestinationAddress;

						#region Debug
						if (tc.DebugEnabled)
						{
							Tr.Debug(tc, "SendMessage(): About to do core unidentified send;");
							Tr.Debug(tc, "SendMessage(): transaction: " + trans);
							Tr.Debug(tc, "SendMessage():    destAddr: " + coreDest);
							Tr.Debug(tc, "SendMessage():    destType: " + destType);
						}
						#endregion
                        
						coreConnection_.Send(jsMsg,
											 trans,
											 coreDest,
											 destType,
											 orderingContext_,
											 null);
					} 
					catch (SINotAuthorizedException x)
					{
						throw (SecurityException)
							XMSErrUtil.NewException(typeof(SecurityException),
													"PRODUCER_AUTH_ERROR_CWSIA0069",
													new Object[]{destRef},
													x,
													this,
													tc,
													null);
					} 
					catch (SINotPossibleInCurrentConfigurationException x)
					{
						String errorMsg = "SEND_FAILED_CWSIA0063";
						throw (InvalidDestinationException)
							XMSErrUtil.NewException(typeof(InvalidDestinationException),
													errorMsg,
													new Object[]{destRef},
													x,
													this,
													tc,
													null);
					} 
					catch (SITransactionException x)
					{
						String errorMsg = "SEND_FAILED_CWSIA0063";
						throw (InvalidDestinationException)
							XMSErrUtil.NewException(typeof(InvalidDestinationException),
													errorMsg,
													new Object[]{destRef},
													x,
													this,
													tc,
													null);
					} 
					catch (SIIncorrectCallException x)
					{
						throw (XMSException)
							XMSErrUtil.NewException(typeof(XMSException),
													"EXCEPTION_RECEIVED_CWSIA0067",
													new Object[]{x, "MsgProducer.Send (#7)"},
													x,
													this,
													tc,
                            "XMS_IMPL_16");
					} 
					catch (SIException x)
					{
						throw (XMSException)
							XMSErrUtil.NewException(typeof(XMSException),
													"EXCEPTION_RECEIVED_CWSIA0067",
													new Object[]{x, "MsgProducer.Send (#7)"},
													x,
													this,
													tc,
													null);
					} 
					catch (System.Exception x)
					{
						throw (XMSException)
							XMSErrUtil.NewException(typeof(XMSException),
													"EXCEPTION_RECEIVED_CWSIA0067",
													new Object[]{x, "MsgProducer.Send (#8)"},
													x,
													this,
													tc,
                            "XMS_IMPL_17");
					}
				}
				// A foreign message is sent as a converted copy, so the header values that were
				// actually sent are copied back onto the caller's object. Only JMSX and JMS_IBM
				// properties are copied back, and any property the foreign message refuses is
				// skipped, which does not fail the send.
				if (!(message is Message))
				{
					// Comply with JMS Specification 1.1 - section 3.4.1.
					// Reset all header fields to have the same value as in the
					// converted message that was actually sent.
					message.JMSDeliveryMode = foreignMsg.JMSDeliveryMode;
					message.JMSDestination = foreignMsg.JMSDestination;
					message.JMSExpiration = foreignMsg.JMSExpiration;
				  message.JMSMessageID = foreignMsg.JMSMessageID;
					message.JMSPriority = foreignMsg.JMSPriority;
					message.JMSTimestamp = foreignMsg.JMSTimestamp;

					// Set any properties added by implementation
					IEnumerator it = foreignMsg.PropertyNames;
					while (it.MoveNext())
					{
						String name = (String)it.Current;
						if (name.StartsWith("JMSX") || name.StartsWith("JMS_IBM"))
						{
							Object val = foreignMsg.GetObjectProperty(name);
							try
							{
								message.SetObjectProperty(name, val);
							}
							catch (XMSException e)
							{
								if (tc.DebugEnabled) 
								{
									Tr.Debug(tc, "SendMessage(): Foreign message refused SetObjectProperty(" + name + "): " + e);
								}
							}
						}
					}
				}
			}
			finally 
			{
				if (tc.EntryEnabled)  Tr.Exit(tc, "SendMessage(Destination, IMessage, DeliveryMode, int, long)"); 
			}
		}
	}
}
