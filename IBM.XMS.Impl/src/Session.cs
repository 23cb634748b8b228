/*
 * Implements a messaging session over a core connection. It creates messages, destinations,
 * producers, consumers, browsers and durable subscriptions, and it tracks the ones it creates in
 * synchronized lists. It also counts received but uncommitted messages and, according to the
 * transacted flag and acknowledge mode, commits or rolls back through an optional transaction
 * manager on Commit, Rollback, Recover, consumer removal and close. The connection drives Start
 * and Stop, which move the session between Started and Stopped and pass the change on to every
 * tracked consumer. Dispose(true) is the one path to Closed: it closes the children, settles
 * pending work, and then deregisters from the connection. Producers obtain unique message ids from
 * a per-session 24-byte counter seeded from the core connection.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using System.Threading;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Impl
{
	/// <summary>
	/// Session properties resolve in three tiers: the acknowledge mode is special-cased, names
	/// registered in propAccessors go to accessor properties, and any other name falls back to the
	/// sessionProps_ table.
	/// </summary>
	internal class Session : PropertyContext, ISession
	{
		
		/// <summary>
		/// Every trace call below first tests EntryEnabled or DebugEnabled on this component, so no
		/// trace strings are built when tracing is off.
		/// </summary>
		private static readonly TraceComponent tc = Tr.Register(typeof(Session), "XmsExternal", "IBM.XMS.NLS.CWSIAXMSMessages");

		/// <summary>
		/// Stopped and Started alternate as the connection stops and starts the session. Closed is
		/// set only by Dispose(true), and once set it makes CheckNotClosed reject every public
		/// operation.
		/// </summary>
		public enum SessionState {Stopped=0, Started=1, Closed=2};

		/// <summary>
		/// Backing store for property names that have no registered accessor; a name never set
		/// reads back as null from the Hashtable.
		/// </summary>
		private readonly Hashtable sessionProps_ = new Hashtable();
		/// <summary>
		/// Taken from the connection at construction; read for the durable subscription home and
		/// the temporary destination prefixes.
		/// </summary>
		private readonly IDictionary passThruProps_;
		private readonly ISICoreConnection coreConnection_;
		private readonly Connection conn_;

		// Flag indicating whether the session is transacted.
		private readonly bool transacted_;
		/// <summary>
		/// Fixed at construction; selects the commit or rollback behaviour in Recover, Dispose,
		/// RemoveConsumer and NotifyMessagePostConsume.
		/// </summary>
		private readonly AcknowledgeMode ackMode_;

		/// <summary>
		/// Receives not yet committed or rolled back. NotifyMessagePreConsume raises it, and a
		/// successful CommitTransaction, RollbackTransaction or GetAndResetCommitCount sets it back
		/// to zero.
		/// </summary>
		private int uncommittedReceiveCount_;
		/// <summary>
		/// Receive count at which NotifyMessagePostConsume commits in DupsOkAcknowledge mode.
		/// </summary>
		private readonly int dupsCommitThreshold_;

		/// <summary>
		/// Read and written only under stateLock_ through the State property, or directly inside
		/// Start while stateLock_ is held.
		/// </summary>
		private SessionState state_;
		/// <summary>
		/// Guards state_, is pulsed on every state change, and also serializes Start and the
		/// creation of temporary destinations.
		/// </summary>
		private readonly object stateLock_ = new object();
		/// <summary>
		/// Held by the asynchronous delivery thread; CheckSynchronousUsage lets only the holder
		/// call Commit, Rollback or Recover while the session is asynchronous.
		/// </summary>
		private readonly Lock asyncDeliveryLock_ = new Lock();
		/// <summary>
		/// Serializes Commit, Rollback and Recover, and is shared with other classes through
		/// SessionSyncLock.
		/// </summary>
		private readonly object sessionSyncLock_ = new object();
		/// <summary>
		/// Taken by RegisterSyncConsumer, RegisterAsyncConsumer and Stop, so that a consumer cannot
		/// move between the two consumer lists while Stop is walking them.
		/// </summary>
		private readonly object consumerListsLock_ = new object();

		/// <summary>
		/// Synchronized wrappers of the children this session created; each child is closed when
		/// the session is disposed.
		/// </summary>
		private readonly ArrayList producers_;
		private readonly ArrayList syncConsumers_;
		private readonly ArrayList asyncConsumers_;
		private readonly ArrayList browsers_;

		/// <summary>
		/// 24 bytes: the core unique id and padding fill the first 16, and the last 8 act as the
		/// counter that CreateMessageId increments.
		/// </summary>
		private byte[] currentMessageId_;
		/// <summary>
		/// Created only for transacted or ClientAcknowledge sessions; when it is null,
		/// CommitTransaction and RollbackTransaction do nothing.
		/// </summary>
		private ITransactionMgr transactionMgr_;
		/// <summary>
		/// Created once from the core connection in the constructor and handed out unchanged
		/// through OrderingContext.
		/// </summary>
		private IOrderingContext orderingContext_;

		/// <summary>
		/// Maps property names to accessor properties on this session; the constructor registers
		/// XMSC_TRANSACTED against Transacted.
		/// </summary>
		protected PropertyContextAccessorMap propAccessors = new PropertyContextAccessorMap();


		/// <summary>
		/// Validates its arguments, initialises all readonly state, builds the message id seed,
		/// creates the ordering context and any transaction manager, and finally matches its state
		/// to the connection's, so a session made on a started connection starts at once.
		/// </summary>
		internal Session(bool transacted, AcknowledgeMode ack, ISICoreConnection coreConnection, Connection connection)		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Session()");

			try {
				if (tc.DebugEnabled)
				{
					String inputs = "transacted = {0}\n" +
						"ack = {1}\n" +
						"coreConnection = {2}\n" +
						"connection = {3}";
                    
					inputs = String.Format(inputs,
						transacted,
						ack,
						coreConnection,
						connection);
                
					Tr.Debug(tc, "Session(): Params: " + inputs);
				}


				// Checked before any field is set, so a failure here leaves no partially built
				// session behind.
				if (coreConnection == null) {
					throw XMSErrUtil.NewException(typeof(XMSException),
						"JCA_RESOURCE_EXC_CWSIA0005",
						null,
                        null,
						this,
						tc,
						"XMS_IMPL_73");
				}
			
				// Perform some validation based on the connection type value.
				// The RTT Connection has restrictions based on its connection
				// type as described below.
			
				if(connection.ConnType == ConnectionType.RealTimeTransport)
				{
					// For the RTT connection we don't support transactions.
					if(transacted || ack == AcknowledgeMode.SessionTransacted)
					{
						throw XMSErrUtil.NewException(typeof(XMSException), 
							"INVALID_VALUE_CWSIA0003", 
							new object[] {"transacted for RTT", true },
                            null,
							this);
					}

					// For the RTT connection we dont support acknowledge mode
					// CLIENT_ACKNOWLEDGE.
					if(ack == AcknowledgeMode.ClientAcknowledge)
					{
						throw XMSErrUtil.NewException(typeof(XMSException),
							"INVALID_VALUE_CWSIA0003", 
							new object[] { "acknowledgeMode for RTT", ack },  
                            null,
							this);
					}
				}

			
				// All of these fields are readonly, so they can be assigned only here; they are
				// set after the RTT checks so that rejected arguments never reach the object.
				transacted_       = transacted;
				ackMode_          = ack;
				conn_             = connection;
				coreConnection_   = coreConnection;
				passThruProps_    = conn_.PassThruProps;
				// With 20 here, the 20th uncommitted receive in DupsOkAcknowledge mode is the
				// first to trigger a commit in NotifyMessagePostConsume.
				dupsCommitThreshold_ = 20;

				// Synchronized wrappers make single Add, Remove and Count calls thread safe; loops
				// over a list still lock SyncRoot or work on a ToArray snapshot.
				producers_        = ArrayList.Synchronized(new ArrayList());
				syncConsumers_    = ArrayList.Synchronized(new ArrayList());

				// Create a syncronized ArrayList for asynch consumers as well
				asyncConsumers_    = ArrayList.Synchronized(new ArrayList());
				// Create a syncronized ArrayList for browsers as well
				browsers_          = ArrayList.Synchronized(new ArrayList());

				// Generate the currentMessageId_ byte array
				// This is a copy of the same operation within MsgProducer
				try
				{
					// Any SIException from here or from the array copy is wrapped as an
					// XMSException in the catch below, and the constructor fails.
					byte[] productPrefixBytes = coreConnection.CreateUniqueId();

					int productPrefixLen = productPrefixBytes.Length;

					// The array starts all zero. For example, an 8-byte prefix fills bytes 0 to 7,
					// padding fills 8 to 15, and bytes 16 to 23 stay zero as the counter's
					// starting value.
					currentMessageId_ = new byte[24];

					for (int i = 0; i < productPrefixBytes.Length; i++)
					{
						currentMessageId_[i] = productPrefixBytes[i];
					}

					// Padding fills only the gap up to byte 16: a 12-byte prefix gets 4 pad bytes,
					// while a 16-byte prefix gives zero and none are written.
					int bytesToPad = 16 - productPrefixLen;

					// Limited by both the gap and the pad table length, so a 5-byte prefix (gap
					// 11) copies the 9 table bytes and leaves bytes 14 and 15 zero.
					for (int i = 0; i < bytesToPad && i < MSG_ID_PAD_BYTES.Length; i++)
					{
						currentMessageId_[productPrefixLen+i] = MSG_ID_PAD_BYTES[i];
					}
				}
				catch (SIException e)
				{
					throw XMSErrUtil.NewException(typeof(XMSException),
						"EXCEPTION_RECEIVED_CWSIA0053",
						new object[] {e, "constructor" }, 
						e,
						this,
						tc, null);
				}

				try
				{
					// Same wrapping as above: a core failure becomes an XMSException carrying the
					// original as its cause.
					orderingContext_ = coreConnection.CreateOrderingContext();
				}
				catch (SIException e)
				{
					throw (XMSException) XMSErrUtil.NewException(typeof(XMSException),
						"EXCEPTION_RECEIVED_CWSIA0053",
						new object[] {e, "constructor" }, 
						e,
						this,
						tc, null);
				}


				//If this is a transacted session
				//Create the core TransactionMgr that will be responsible
				//for managing a core transaction
				if (transacted_)
				{
					// A transacted session and a ClientAcknowledge session both get a manager, so
					// their receives can be committed or rolled back as a unit; Auto and DupsOk
					// sessions get none.
					transactionMgr_ = TransactionMgrFactory.Instance.CreateTransactionMgr(coreConnection_);
				}
				else if(ackMode_ == AcknowledgeMode.ClientAcknowledge)
				{
					//This is a special case in which we want to manage a core
					//transaction, even if this is a nontransacted session.
					transactionMgr_ = TransactionMgrFactory.Instance.CreateTransactionMgr(coreConnection_);
				}

				//Start the session if the connection is already in the START state.
				//Otherwise make sure the session state is set accordingly.
				if(conn_.State == IBM.XMS.Impl.Connection.ConnectionState.Started)
				{
					if (tc.DebugEnabled)
						Tr.Debug(tc, "ctor#2(): Start session because connection is in start state.");
					// Start throws the cached consumer failure, if any, out of the constructor.
					// The else branch calls Stop, which at this point has no consumers and only
					// sets the state to Stopped.
					Start();
				}
				else
					Stop();

				// After this call, GetObjectProperty("XMSC_TRANSACTED") and SetObjectProperty
				// route to the Transacted property rather than sessionProps_.
				propAccessors.AddMapping(this, "XMSC_TRANSACTED", "Transacted", typeof(bool));
							
			} finally {
				// Runs on both success and exception, so every trace entry is paired with an exit.
				if (tc.EntryEnabled) Tr.Exit(tc, "Session()");
			}


		}

		/// <summary>
		/// Runs only when Dispose was never called, because Dispose() suppresses finalization.
		/// Dispose(false) does nothing but trace, so children are not closed from the finalizer
		/// thread.
		/// </summary>
		~Session()
		{
			Dispose(false);
		}

		/// <summary>
		/// For the acknowledge mode, a base string of "1" to "4" becomes a mode name; for example,
		/// "2" is returned as ClientAcknowledge.ToString(). Any other non-null string passes
		/// through unchanged, and null stays null.
		/// </summary>
		public override String GetStringProperty(String name)
		{
			CheckPropName(name, "GetStringProperty");

			if (name.Equals("XMSC_ACKNOWLEDGE_MODE"))
			{
				String objectProperty = base.GetStringProperty(name);
				if (objectProperty != null)
				{
					if (objectProperty.Equals("1"))
					{
						return IBM.XMS.AcknowledgeMode.AutoAcknowledge.ToString();
					}
					else if (objectProperty.Equals("2"))
					{
						return IBM.XMS.AcknowledgeMode.ClientAcknowledge.ToString();
					}
					else if (objectProperty.Equals("3"))
					{
						return IBM.XMS.AcknowledgeMode.DupsOkAcknowledge.ToString();
					}
					else if (objectProperty.Equals("4"))
					{
						return IBM.XMS.AcknowledgeMode.SessionTransacted.ToString();
					}
					// A value outside "1" to "4" is returned exactly as the base produced it.
					return objectProperty;
				}
				return null;
			} // if it's the ACKNOWLEDGE_MODE prop ...
			return base.GetStringProperty(name);
		} // GetStringProperty()

		
		/// <summary>
		/// Lookup order: the acknowledge mode, then the registered accessors, then sessionProps_; a
		/// name matching none of them returns null.
		/// </summary>
		public override Object GetObjectProperty(String name)
		{
			CheckPropName(name, "GetObjectProperty");

			if (name.Equals("XMSC_ACKNOWLEDGE_MODE"))
			{
				// Reads through the AcknowledgeMode property, which calls CheckNotClosed, so on a
				// closed session this throws where other names do not. The result is boxed as an
				// int.
				return (int)AcknowledgeMode;
			}

			Object r = null;
			// ExecuteGet reports whether the name has an accessor; only when it has none is the
			// fallback table consulted.
			bool found = propAccessors.ExecuteGet(name, out r);
			if (found)
			{
				return r;
			}

			//no get accsesors
			return sessionProps_[name];
		} // GetObjectProperty()

		
		/// <summary>
		/// Mirrors GetObjectProperty. The acknowledge mode is read-only and rejected; accessor
		/// names are routed to their property, and any other name is stored in sessionProps_,
		/// overwriting an earlier value.
		/// </summary>
		public override void SetObjectProperty(String name, Object value)
		{
			CheckPropName(name, "SetObjectProperty");

			if (name.Equals("XMSC_ACKNOWLEDGE_MODE"))
			{
				// Raised as NotSupportedException rather than an XMSException, matching the
				// AcknowledgeMode setter.
				throw new NotSupportedException("SessionImpl.SetObjectProperty():" + name);
			}

			// A true result means an accessor such as Transacted handled the value, and its own
			// setter decides whether to accept it.
			bool found = propAccessors.ExecuteSet(name, value);
			if (found)
			{
				return;
			}

			//no set accessors
			sessionProps_[name] = value;
		} // SetObjectProperty()


		/// <summary>
		/// Every convenience overload ends here. The method validates the destination, builds
		/// consumer properties with no durable name or client id, creates the consumer through the
		/// overridable InstantiateConsumer, and registers it as synchronous.
		/// </summary>
		public IMessageConsumer CreateConsumer(IDestination destination, String selector, bool noLocal)
		{
			try
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "CreateConsumer(IDestination,String,bool)");

				if (tc.DebugEnabled)
				{
					String inputs = String.Format("Destination: {0}\n" +
						"Selector: {1}\n" +
						"NoLocal {2}", destination, selector, noLocal);
                
					Tr.Debug(tc, "CreateConsumer(): Params: " + inputs);
				}

				// Must come before any other work, so a closed session fails with SESSION_CLOSED
				// rather than with a destination error.
				CheckNotClosed();

				if (destination == null) {
					throw XMSErrUtil.NewException(typeof(XMSException),
						"INVALID_VALUE_CWSIA0048",
                        new object[] {"Destination", "null"},
                        null,
						this,
						tc, null);
				}

				// The cast to Destination on the next line relies on this check having passed.
				Destination.CheckNativeInstance(destination);

				Destination.CheckBlockedStatus((Destination) destination);

				// The two nulls in the name and client id positions mark this as a non-durable
				// consumer; compare CreateDurableSubscriber, which supplies both.
				ConsumerProperties props = new ConsumerProperties(
                    destination,
                    (CoreDestinationType)(-1),
                    selector,
                    Reliability.MaxValue,
                    false,
                    true,
                    noLocal,// noLocal
                    null,
                    null,
                    false,
                    null);

				IMessageConsumer MsgC = InstantiateConsumer(props);

				// New consumers always start in the synchronous list; RegisterAsyncConsumer moves
				// them to the async list later.
				syncConsumers_.Add(MsgC);

				return MsgC;
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "CreateConsumer(IDestination,String,bool)");
			}
		}

		/// <summary>
		/// Delegates with noLocal false. The closed check also runs again in the three-argument
		/// overload, so an early check here only fails sooner.
		/// </summary>
		public IMessageConsumer CreateConsumer(IDestination destination, String selector)
		{
			try
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "CreateConsumer(IDestination, String)");

				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "CreateConsumer(): Params: destination = " + destination);
					Tr.Debug(tc, "CreateConsumer(): selector = " + selector);
				}

				CheckNotClosed();

				IMessageConsumer MsgC = CreateConsumer(destination, selector, false);

				if (tc.DebugEnabled)
					Tr.Debug(tc, "CreateConsumer(): Returning " + MsgC);

				return MsgC;
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "CreateConsumer(IDestination, String)");
			}
		}

		/// <summary>
		/// Equivalent to CreateConsumer(destination, null, false): no selector and local messages
		/// delivered.
		/// </summary>
		public IMessageConsumer CreateConsumer(IDestination destination)
		{
			try
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "CreateConsumer(IDestination)");
				if (tc.DebugEnabled)
					Tr.Debug(tc, "CreateConsumer(IDestination): Destination = " + destination);
				CheckNotClosed();
				IMessageConsumer MsgC = CreateConsumer(destination, null, false);
				if (tc.DebugEnabled)
					Tr.Debug(tc, "CreateConsumer(): Returns : " + MsgC);
				return MsgC;
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "CreateConsumer()");
			}
		}
		
		/// <summary>
		/// The topic comes from the factory for this connection's type; no core call is made, and
		/// the session does not track the result.
		/// </summary>
		public virtual IDestination CreateTopic(String topicName)
		{
			try
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "CreateTopic(String)");
				CheckNotClosed();
				ITopic topic = (ITopic) XMSFactoryFactoryImpl.GetInstance(conn_.ConnType).CreateTopic(topicName);
				if (tc.DebugEnabled)
					Tr.Debug(tc, "CreateTopic(): Returning " + topic);
				return topic;
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "CreateTopic(String)");
			}
		}
		

		/// <summary>
		/// Allowed only on a transacted session, and while async delivery is active only from the
		/// delivery thread. The whole call runs under sessionSyncLock_, so it cannot interleave
		/// with Commit or Recover.
		/// </summary>
		public void Rollback()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Rollback()");
			lock (sessionSyncLock_)
			{
				try

				{
					CheckNotClosed();
						
					// Rejects callers other than the async delivery thread while asynchronous
					// consumers are active on a started session.
					CheckSynchronousUsage("Rollback");

					// Checked after the closed and sync-usage tests, so on a closed non-transacted
					// session the closed error wins.
					if (!transacted_)
					{
                        throw XMSErrUtil.NewException(typeof(IllegalStateException),"INVALID_OP_FOR_NONTRANS_SESSION_CWSIA0042",new object[] { "Rollback" }, null, this,tc,null);
					}

					RollbackTransaction();

				}
				finally
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "Rollback()");
				}
			}
		}

		/// <summary>
		/// Same guards and lock as Rollback. Success commits through the transaction manager and
		/// zeroes the uncommitted receive count.
		/// </summary>
		public void Commit() 
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Commit()");
			lock(sessionSyncLock_)
			{
				try
				{
					CheckNotClosed();
						
					CheckSynchronousUsage("Commit");

					// Throw transaction exception for non-transacted session
					if (!transacted_)
					{
                                                throw XMSErrUtil.NewException(typeof(IllegalStateException),"INVALID_OP_FOR_NONTRANS_SESSION_CWSIA0042",new object[] { "Commit" }, null, this,tc,null);
					}

					CommitTransaction();

				}
				finally
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "Commit()");
				}
			}
		}


		/// <summary>
		/// Validates the name and client id, then deletes the core durable subscription whose name
		/// is built from both. Each specific core exception is mapped to a matching XMS exception
		/// type, with a generic wrapper for the rest.
		/// </summary>
		public virtual void Unsubscribe(String subName)
		{
			try
			{

				if (tc.EntryEnabled) Tr.Entry(tc, "Unsubscribe(String)");
				CheckNotClosed();
				if (tc.DebugEnabled)
					Tr.Debug(tc, "Unsubscribe(String): subName = " + subName);
				// A null or empty name fails with InvalidDestinationException before the
				// connection is consulted.
				if ((subName == null) || ("".Equals(subName)))
				{
					if (tc.DebugEnabled)
						Tr.Debug(tc, "Unsubscribe(String): subName is '" + subName + "'");
					throw XMSErrUtil.NewException(typeof(InvalidDestinationException),
						"INVALID_VALUE_CWSIA0048",
                        new object[] { "name", subName },
                        null,
						this,
						tc, null);
				}
				// Durable subscriptions are keyed by client id, so a connection without one cannot
				// unsubscribe.
				String clientId = conn_.ClientID;
				if ((clientId == null) || ("".Equals(clientId)))
				{
					if (tc.DebugEnabled)
						Tr.Debug(tc, "Unsubscribe(String): Invalid client id : " + clientId);
					throw XMSErrUtil.NewException(typeof(InvalidClientIDException),
						"INVALID_VALUE_CWSIA0048",
                        new object[] { "clientId", clientId },
                        null,
						this,
						tc, null);
				}
				// Must match the name CreateDurableSubscriber uses, since both derive the core
				// name from the same client id and subscription name.
				String subscriptionName = XMSUtils.GetCoreDurableSubName(clientId, subName);
				// Null when the connection has no such pass-through property; only the WPM check
				// below rejects that.
				String durableSubHome = (String) passThruProps_["durableSubscriptionHome"];
				if (tc.DebugEnabled)
				{
					Tr.Debug(tc, "Unsubscribe(String): subscriptionName = " + subscriptionName);
					Tr.Debug(tc, "Unsubscribe(String): durableSubHome = " + durableSubHome);
				}
				// For the WPM connection type, as in CreateDurableSubscriber, a missing
				// durableSubscriptionHome is rejected before the core connection is called.
				if (conn_.ConnType == ConnectionType.WPM && (durableSubHome == null || durableSubHome.Equals("")))
					{
						if (tc.EntryEnabled)
                                                        Tr.Debug(tc, "User Error - No durableSubscriptionHome was specified.");
						throw XMSErrUtil.NewException(typeof(IllegalStateException),
							"DURABLE_SUB_HOME_NOT_SPECIFIED_CWSIA0056",
                            null,
                            null,
							this,
							tc, null);
					}
				// The catch clauses run from most to least specific, with SIException last, so
				// each listed subtype keeps its own message and exception type.
				try
				{
					coreConnection_.DeleteDurableSubscription(subscriptionName, durableSubHome);
				}
				catch (SIConnectionUnavailableException e)
				{
                                        throw XMSErrUtil.NewException(typeof(IllegalStateException),"CONN_CLOSED_CWSIA0041",null,e,this,tc,null);
				}
				catch (SIDestinationLockedException e)
				{
                                        throw XMSErrUtil.NewException(typeof(IllegalStateException),"DSUB_LOCKED_CWSIA0043",null, e,this,tc,null);
				}
				catch (SIDurableSubscriptionNotFoundException e)
				{
					throw XMSErrUtil.NewException(typeof(InvalidDestinationException),
						"DURABLE_SUB_DOES_NOT_EXIST_CWSIA0054",
                        new object[] { subName },
                        e,
						this,
						tc, null);

				}
				catch (SINotAuthorizedException e)
				{
                                        throw XMSErrUtil.NewException(typeof(SecurityException),"NOT_AUTH_CWSIA0044",null,e ,this ,tc,null);
				}

				catch (SIException e)
				{
					throw XMSErrUtil.NewException(typeof(XMSException),
						"EXCEPTION_RECEIVED_CWSIA0053",
						new object[] { e, "Unsubscribe (#5)" }, 
						e,
						this,
						tc, "XMS_IMPL_74");
				}


			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "Unsubscribe(String)");
			}
		}

		/// <summary>
		/// Only for non-transacted sessions. What it does depends on the acknowledge mode, and it
		/// runs under sessionSyncLock_ like Commit and Rollback.
		/// </summary>
		public void Recover()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Recover()");

			try
			{
				lock (sessionSyncLock_)
				{
					CheckNotClosed();
						
					CheckSynchronousUsage("Recover");

					// A transacted session must use Rollback instead, so Recover rejects it with
					// IllegalStateException.
					if (transacted_)
					{
						throw XMSErrUtil.NewException(typeof(IllegalStateException),
							"INVALID_OP_FOR_TRANS_SESSION_CWSIA0050",
							new object[] { "Recover" },
                            null,
							this,
							tc, null);
					}

					// Do appropriate behaviour based on the ack mode in use
					switch(ackMode_)
					{
						// Rolling back the receives pending in the ClientAcknowledge transaction
						// makes them available for redelivery; with nothing pending, no core call
						// is made.
						case AcknowledgeMode.ClientAcknowledge: // Need to roll back the transaction
							if(uncommittedReceiveCount_ > 0)
								RollbackTransaction();
							break;

						// In DupsOkAcknowledge mode, pending receives are committed rather than
						// rolled back.
						case AcknowledgeMode.DupsOkAcknowledge: // Need to commit the transaction
							if(uncommittedReceiveCount_ > 0)
								CommitTransaction();
							break;

						// Auto mode has no transaction manager, so only the counter is cleared.
						case AcknowledgeMode.AutoAcknowledge:
							uncommittedReceiveCount_ = 0;
							break;
					}

				}
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "Recover()");
			}
		}

		/// <summary>
		/// The serialization formatter is given to the message before the object is assigned, so
		/// the assignment can use it.
		/// </summary>
		public IObjectMessage CreateObjectMessage(Object obj, IFormatter formatter) 
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CreateObjectMessage(Object, IFormatter)");

			try
			{
				CheckNotClosed();
				ObjectMessage objMsg = new ObjectMessage(conn_.ConnType, formatter);
				objMsg.Object = obj;
				return objMsg;

			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "CreateObjectMessage(Object, IFormatter)");
			}
		}

		/// <summary>
		/// Returns an empty object message for this connection type; the caller sets the object
		/// later.
		/// </summary>
		public IObjectMessage CreateObjectMessage()
		{ 
			if (tc.EntryEnabled) Tr.Entry(tc, "CreateObjectMessage()");

			try
			{
					CheckNotClosed();
					return new ObjectMessage(conn_.ConnType);

			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "CreateObjectMessage()");
			}

		}

		/// <summary>
		/// Creates the producer through the overridable InstantiateProducer and tracks it, so
		/// Dispose closes it and RemoveProducer can drop it.
		/// </summary>
		public IMessageProducer CreateProducer(IDestination destination)
		{
			try
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "CreateProducer()");

				if (tc.DebugEnabled)
                                        Tr.Debug(tc, "CreateProducer(): Destination = " + destination);



				CheckNotClosed();

				IMessageProducer MsgProd = InstantiateProducer(destination);
				producers_.Add(MsgProd);
				return MsgProd;
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "CreateProducer()");
			}

		}

		/// <summary>
		/// Validates the queue, then builds a browser bound to this session and tracks it in
		/// browsers_ for closing on dispose. A null queue fails with IllegalStateException, unlike
		/// the consumer paths, which use XMSException.
		/// </summary>
		public virtual IQueueBrowser CreateBrowser(IDestination queue, String messageSelector)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CreateQueueBrowser(IQueue, String)");

			try
			{

				CheckNotClosed();

				if (tc.DebugEnabled) {
					Tr.Debug(tc, "CreateBrowser(IQueue, String): queue = " + queue);
					Tr.Debug(tc, "CreateBrowser(IQueue, String): messageSelector = " + messageSelector);
				}

				// Checked before CheckNativeInstance, so a null queue gets its own error.
				if (queue == null)
				{
					if (tc.DebugEnabled)
                                                Tr.Debug(tc, "CreateBrowser(IQueue, String): queue == null.");
					throw XMSErrUtil.NewException(typeof(IllegalStateException),
						"INVALID_VALUE_CWSIA0048",
                        new object[] { "Queue", "null" },
                        null,
						this,
						tc, null);
				}

				Destination.CheckNativeInstance(queue);

				Destination q = (Destination) queue;

				Destination.CheckBlockedStatus(q);

				// The browser keeps a reference to this session, through which RemoveBrowser can
				// later be called.
				IQueueBrowser qBrowser = new QueueBrowser(this, q, messageSelector);
				browsers_.Add(qBrowser);

				if (tc.DebugEnabled)
					Tr.Debug(tc, "CreateBrowser(): Returning " + qBrowser);
				return qBrowser;
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "CreateQueueBrowser(IQueue, String)");
			}

		}

		/// <summary>
		/// Passes a null selector to the two-argument overload, which does all the validation.
		/// </summary>
		public virtual IQueueBrowser CreateBrowser(IDestination queue)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CreateQueueBrowser(IQueueBrowser)");

			try
			{
				CheckNotClosed();
				IQueueBrowser qBrowser = CreateBrowser(queue, null);
				if (tc.DebugEnabled)
					Tr.Debug(tc, "CreateBrowser(): Returning " + qBrowser);
				return qBrowser;

			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "CreateQueueBrowser(IQueue)");
			}
		}

		public IStreamMessage CreateStreamMessage()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CreateStreamMessage()");

			try
			{

				CheckNotClosed();
				return new StreamMessage(conn_.ConnType);

			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "CreateStreamMessage()");
			}
		}

		/// <summary>
		/// Runs the core creation and the registration with the connection under stateLock_, so
		/// these steps cannot interleave with Start or a state change. Core failures come back
		/// already mapped by CreateTemporaryDestination.
		/// </summary>
		public virtual IDestination CreateTemporaryTopic()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CreateTemporaryTopic()");

			try
			{
				CheckNotClosed();
				ITemporaryDestinationInternal tempTopic = null;

				// The closed check above ran outside this lock, so the session can close between
				// the check and this point.
				lock (stateLock_) 
				{
					// Get the prefix for the temporary topic from the connection
					String tempDestPrefix = null;
					// Only the WPM connection type reads a prefix from the pass-through
					// properties. Other types pass null.
					if(conn_.ConnType == ConnectionType.WPM)
					{
						tempDestPrefix = (String)passThruProps_["XMSC_WPM_TEMP_TOPIC_PREFIX"];
					}
					// Create core temporary topic (through core connection)
					ISIDestinationAddress coreTopicDest = CreateTemporaryDestination(Distribution.Multicast,tempDestPrefix);
						
					// The wrapper keeps this session, so it can later call
					// DeleteTemporaryDestination here.
					tempTopic = new TemporaryTopic(conn_.ConnType,coreTopicDest,this);
						
					// Add the temporary destination to the connection list
					conn_.AddTemporaryDestination(tempTopic);
				}

				if (tc.DebugEnabled)
					Tr.Debug(tc, "CreateTemporaryTopic(): Returning"+ tempTopic);

				// The object was built as a TemporaryTopic, so this cast cannot fail.
				return (ITemporaryTopic)tempTopic;
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "CreateTemporaryTopic()");
			}

		}

		/// <summary>
		/// Like CreateTopic: a factory call only, with no core access and no tracking by the
		/// session.
		/// </summary>
		public virtual IDestination CreateQueue(String queueName)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CreateQueue(String)");

			try
			{
				if (tc.DebugEnabled)
                                        Tr.Debug(tc, "CreateQueue(String): queueName = " + queueName);
				CheckNotClosed();
				IQueue queue = (IQueue) XMSFactoryFactoryImpl.GetInstance(conn_.ConnType).CreateQueue(queueName);
				if (tc.DebugEnabled)
					Tr.Debug(tc, "CreateQueue(): Retuning " + queue);
				return queue;
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "CreateQueue(String)");
			}

		}

		public IMapMessage CreateMapMessage()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CreateMapMessage()");

			try
			{
				CheckNotClosed();
				return new MapMessage(conn_.ConnType);

			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "CreateMapMessage()");
			}
		}

		/// <summary>
		/// Checks the topic, name, client id and, for WPM, the durable subscription home in that
		/// order. It then builds a DurableSubscriber directly rather than through
		/// InstantiateConsumer, and tracks it as a synchronous consumer.
		/// </summary>
		public virtual IMessageConsumer CreateDurableSubscriber(IDestination topic, String name, String messageSelector, bool noLocal)
		{

			if (tc.EntryEnabled) Tr.Entry(tc, "CreateDurableSubscriber(ITopic, String, String, bool)");

			ITopicSubscriber durableSub = null;

			try{


				CheckNotClosed();

				if(tc.DebugEnabled)
				{
					Tr.Debug(tc, "CreateDurableSubscriber(): topic = " + topic);
					Tr.Debug(tc, "CreateDurableSubscriber(): name = " + name);
					Tr.Debug(tc, "CreateDurableSubscriber(): messageSelector = " + messageSelector);
					Tr.Debug(tc, "CreateDurableSubscriber(): noLocal = " + noLocal);
				}
				if (topic == null)
				{
					if (tc.DebugEnabled)
                                                Tr.Debug(tc, "CreateDurableSubscriber(): topic == null.");
					throw XMSErrUtil.NewException(typeof(XMSException),
						"INVALID_VALUE_CWSIA0048",
                        new object[] { "Topic", "null" },
                        null,
						this,
						tc, null);
				}

				// A null or empty name is rejected here, and a null topic above; each throws
				// XMSException with its own field name.
				if ((name == null) ||("".Equals(name)))
				{
					if (tc.DebugEnabled)
						Tr.Debug(tc, "CreateDurableSubscriber(): name =" + name );
					throw XMSErrUtil.NewException(typeof(XMSException),
						"INVALID_VALUE_CWSIA0048",
                        new object[] { "Name", name },
                        null,
						this,
						tc, null);
				}

				Destination.CheckNativeInstance(topic);

				Destination.CheckBlockedStatus((Destination) topic);

				// Get the client ID out ot the connection. If its null
				// throw an exception
				String clientId = conn_.ClientID;
				// The client id forms part of the core subscription name, as in Unsubscribe, so a
				// missing one fails here.
				if (clientId == null || "".Equals(clientId)){
					if (tc.DebugEnabled)
						Tr.Debug(tc, "CreateDurableSubscriber(): ClientId = " + clientId );
					throw XMSErrUtil.NewException(typeof(XMSException),
                                                "INVALID_VALUE_CWSIA0048",
                        new object[] { "clientId", clientId },
                        null,
                        this,
                        tc, null);
				}

				// Get the durable subscription home property from Connection
				String durableSubHome = (String)passThruProps_["durableSubscriptionHome"];
				if (tc.DebugEnabled)
					Tr.Debug(tc, "CreateDurableSubscriber(): DurableSubHome : " + durableSubHome);

				// The home is required only for the WPM connection type. Other types pass
				// whatever value is present, including null.
				if (conn_.ConnType == ConnectionType.WPM)
				{
					if(durableSubHome == null || "".Equals(durableSubHome))
					{
						if (tc.EntryEnabled)
							Tr.Debug(tc, "User Error - No durableSubscriptionHome was specified.");
						throw XMSErrUtil.NewException(typeof(IllegalStateException),
							"DURABLE_SUB_HOME_NOT_SPECIFIED_CWSIA0056",
							null,
							null,
							this,
							tc, null);
					}
				}

				// Unlike CreateConsumer, this passes the subscription name, client id and home;
				// the remaining arguments are the same.
				ConsumerProperties props = new ConsumerProperties(
                    topic,(CoreDestinationType)(-1),
                    messageSelector,
                    Reliability.MaxValue,
                    false,
                    true,
                    noLocal,
                    name,
                    clientId,
                    false,
                    durableSubHome);
                     
				// Created with the core connection and this session; registered as synchronous,
				// like any new consumer.
				durableSub = new DurableSubscriber(coreConnection_, this, props);
				syncConsumers_.Add(durableSub);

				if (tc.DebugEnabled)
					Tr.Debug(tc, "CreateDurableSubscriber(): Returning " + durableSub);

				return durableSub;

			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "CreateDurableSubscriber(ITopic, String, String, bool)");
			}
		}

		/// <summary>
		/// Uses a null selector and noLocal false; every check happens in the four-argument
		/// overload.
		/// </summary>
		public virtual IMessageConsumer CreateDurableSubscriber(IDestination topic, String name)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CreateDurableSubscriber(ITopic, String)");

			try
			{
				CheckNotClosed();

				IMessageConsumer durableSub = CreateDurableSubscriber(topic, name, null, false);

				if (tc.DebugEnabled)
					Tr.Debug(tc, "CreateDurableSubscriber(): Returning " + durableSub);
				return durableSub;
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "CreateDurableSubscriber(ITopic, String)");
			}
		}

		/// <summary>
		/// Same as Dispose(): closes the children, settles pending receives and deregisters from
		/// the connection, doing nothing if already closed.
		/// </summary>
		public void Close()
		{
			Dispose();
		}

		/// <summary>
		/// The getter throws on a closed session; the setter always throws, since the mode is fixed
		/// at construction.
		/// </summary>
		public AcknowledgeMode AcknowledgeMode
		{
			get
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "AcknowledgeMode.set()");

				try
				{
					CheckNotClosed();

					if (tc.DebugEnabled)
						Tr.Debug(tc, "AcknowledgeMode.get(): ackMode_ = " + ackMode_);

					return ackMode_;

				}
				finally
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "AcknowledgeMode.set()");
				}
			}


			set { throw new NotSupportedException("AcknowledgeMode.set"); }
		}


		public IMessage CreateMessage()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CreateMessage()");

			try
			{
					CheckNotClosed();
					return new Message(conn_.ConnType);

			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "CreateMessage()");
			}
		}


		public IBytesMessage CreateBytesMessage()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CreateBytesMessage()");

			try{
					CheckNotClosed();

					return new BytesMessage(conn_.ConnType);
					
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "CreateBytesMessage()");
			}



		}


		/// <summary>
		/// Session-level listeners are not supported: the getter returns null, and the setter
		/// throws IllegalStateException after the closed check.
		/// </summary>
		public MessageListener MessageListener
		{

			get
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "MessageListener.get()");

				try{
					CheckNotClosed();

					if (tc.DebugEnabled)
						Tr.Debug(tc, "MessageListener.get(): Optional, not implemented.");
					return null;
				}
				finally
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "MessageListener.get()");
				}
			}
			set
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "MessageListener.set()");

				try{
					CheckNotClosed();

					if (tc.DebugEnabled)
						Tr.Debug(tc, "MessageListener.set(): Optional: Not implemented.");
                                        // Thrown for any value, null included.
                                        throw XMSErrUtil.NewException(typeof(IllegalStateException),"UNSUPPORTED_OPERATION_CWSIA0045",new object[] { "Session.MessageListener.set" }, null, this,tc,null);
				}
				finally
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "MessageListener.set()");
				}
			}
			
		}

		public ITextMessage CreateTextMessage(String text)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CreateTextMessage(String)");

			try
			{
					CheckNotClosed();
					return new TextMessage(conn_.ConnType, text);
					
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "CreateTextMessage(String)");
			}
		}


		public ITextMessage CreateTextMessage()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CreateTextMessage()");

			try
			{
					CheckNotClosed();
					return new TextMessage(conn_.ConnType);
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "CreateTextMessage()");
			}
		}

		/// <summary>
		/// Same pattern as CreateTemporaryTopic, but point-to-point, with the WPM queue prefix and
		/// a TemporaryQueue wrapper.
		/// </summary>
		public virtual IDestination CreateTemporaryQueue()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CreateTemporaryQueue()");
			try
			{
					CheckNotClosed();

					ITemporaryDestinationInternal tempQueue	= null;

					lock (stateLock_) 
					{
						// Get the prefix for the temporary queue from the connection
						String tempDestPrefix = null;
						// Only the WPM connection type reads a prefix. Other types pass
						// null.
						if(conn_.ConnType == ConnectionType.WPM)
						{
							tempDestPrefix = (String)passThruProps_["XMSC_WPM_TEMP_Q_PREFIX"];
						}
						// Create core temporary queue (through core connection)
						ISIDestinationAddress coreTempQueue = CreateTemporaryDestination(Distribution.PointToPoint,tempDestPrefix);
						
						tempQueue = new TemporaryQueue(conn_.ConnType,coreTempQueue,this);

						// Add it to the connection list
						conn_.AddTemporaryDestination(tempQueue);
					}

					if (tc.DebugEnabled)
						Tr.Debug(tc, "CreateTemporaryQueue(): Returning " + tempQueue);

					return (ITemporaryQueue)tempQueue;
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "CreateTemporaryQueue()");
			}



		}


		/// <summary>
		/// The getter rejects a closed session; the setter always throws NotSupportedException.
		/// </summary>
		public bool Transacted
		{
			get
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "Transacted.get()");
				try
				{
					CheckNotClosed();

					if (tc.DebugEnabled)
						Tr.Debug(tc, "Transacted.get(): transacted_ = " + transacted_);
					return transacted_;
				}
				finally
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "Transacted.get()");
				}
			}


			set { throw new NotSupportedException("Transacted.set"); }
		}

		/// <summary>
		/// Suppressing finalization after a real close keeps the finalizer from running
		/// Dispose(false) later.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// With disposing true, and only on the first call, the steps run in order: close sync
		/// consumers, stop, mark Closed, settle pending receives, close producers, async consumers
		/// and browsers, and deregister from the connection. With disposing false, it only traces.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Dispose(bool)");

			try
			{
				if(disposing)
				{
					// Makes repeated Close or Dispose calls no-ops once the state is Closed.
					if(State != SessionState.Closed)
					{
						// Close all sync Consumers
						lock (syncConsumers_.SyncRoot)
						{
							// A snapshot array is walked, so changes to the list during a
							// consumer's Close cannot disturb the loop. The list is cleared
							// afterwards either way.
							object[] tmpConsumers = syncConsumers_.ToArray();
							for (int i=0, n=tmpConsumers.Length; i<n; i++) 
							{
								try
								{
									((IMessageConsumer)tmpConsumers[i]).Close();
								}
								catch(Exception)
								{
								}
							}
							syncConsumers_.Clear();
						}

						// Stop the session; a stop failure does not keep the rest from closing.
						try
						{
							Stop();
						}
						catch (XMSException)
						{
						}


						// Transition the session to the closed state.
						State = SessionState.Closed;

						// Perform an implicit commit/rollback based on the session transacted property
						// and the ack mode in use
						if (transacted_)
						{
							// A transacted session discards uncommitted work on close rather than
							// committing it.
							RollbackTransaction();
						}
						else
						{
							// Non transacted people (clients and dups ok)
							switch (ackMode_)
							{
								// Auto has no manager, DupsOk commits what was received, and
								// ClientAcknowledge rolls back any receive not yet acknowledged.
								case AcknowledgeMode.AutoAcknowledge:
									break;
								case AcknowledgeMode.DupsOkAcknowledge:
									CommitTransaction();
									break;
								case AcknowledgeMode.ClientAcknowledge:
									RollbackTransaction();
									break;

							}
						}

						// Close all producers
						if (tc.DebugEnabled)
							Tr.Debug(tc, "Dispose(bool): session " + this + " closing producers.");

						lock (producers_.SyncRoot)
						{
							
							// By this point the state is Closed, so a producer's Close that calls
							// back into the session sees it closed.
							object[] tmpProducers = producers_.ToArray();

							// As with the sync consumers above, an exception from a producer, async
							// consumer or browser Close is swallowed so the others still close and
							// RemoveSession still runs.
							for (int i=0, n=tmpProducers.Length; i<n; i++) 
							{
								try
								{
									((IMessageProducer)tmpProducers[i]).Close();
								}
								catch(Exception)
								{
								}
							}

							// Cleared even if some Close calls threw, so the session holds no
							// references to its producers.
							producers_.Clear();						
						}
						
						// Close all async consumers
						if (tc.DebugEnabled)
							Tr.Debug(tc, "Dispose(bool): session " + this + " closing consumers.");
						lock (asyncConsumers_.SyncRoot)
						{
							
							object[] tmpConsumers = asyncConsumers_.ToArray();

							for (int i=0, n=tmpConsumers.Length; i<n; i++) 
							{
								try
								{
									((IMessageConsumer)tmpConsumers[i]).Close();
								}
								catch(Exception)
								{
								}
							}

							asyncConsumers_.Clear();						
						}

						// Close all queue browsers
						if (tc.DebugEnabled)
							Tr.Debug(tc, "Dispose(bool): session " + this + " closing queue browsers.");
						lock (browsers_.SyncRoot)
						{
							
							object[] tmpBrowsers = browsers_.ToArray();

							for (int i=0, n=tmpBrowsers.Length; i<n; i++) 
							{
								try
								{
									((IQueueBrowser)tmpBrowsers[i]).Close();
								}
								catch(Exception)
								{
								}
							}

							// After the browsers, the last step deregisters the session from the
							// connection.
							browsers_.Clear();						
						}
                        
						// Tell the connection that we have closed
						conn_.RemoveSession(this);

					}
				}
				else
				{
					// Finalizer called
					if (tc.DebugEnabled)
						Tr.Debug(tc, "Dispose(bool): Called from Finalizer.");
				}
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "Dispose(bool)");
			}
		}

		/// <summary>
		/// Provides access to the connection which was used to create
		/// this session.
		/// </summary>
		internal IConnection Connection
		{
			get { return conn_; }
		}

		/// <summary>
		/// Provides access to the underlying core connection which
		/// was used to create this session.
		/// </summary>
		internal ISICoreConnection CoreConnection
		{
			get { return coreConnection_; }
		}

		/// <summary>
		/// Provides access to the lock object being used to ensure
		/// asynchronous serialization of messages. Not necessarily
		/// used by all sessions.
		/// </summary>
		internal Lock AsyncDeliveryLock
		{
			get { return asyncDeliveryLock_; }
		}

		/// <summary>
		/// Provides subclasses with the ability to create an appropriate
		/// message producer if necessary. This should only be done by message factories
		/// since sessions do not need to differ in their implementation of the producer
		/// classes.
		/// </summary>
		/// <param name="destination">The destination on which to instantiate this session</param>
		protected virtual IMessageProducer InstantiateProducer(IDestination destination)
		{

			try
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "InstantiateProducer()");
				IMessageProducer producer;
				// Producers are bound to this session and the shared core connection; subclasses
				// may return a different implementation.
				producer = new MsgProducer(destination,coreConnection_,this);
				if (tc.DebugEnabled)
					Tr.Debug(tc, "InstantiateProducer(): Returning " + producer);
				return producer;
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "InstantiateProducer()");
			}

		}

		/// <summary>
		/// Provides subclasses with the ability to create an appropriate
		/// message consumer if necessary.
		/// </summary>
		/// <param name="newProps">Properties with which to instantiate this consumer</param>
		/// <returns>An initialized message consumer</returns>
		protected virtual IMessageConsumer InstantiateConsumer(ConsumerProperties newProps)
		{
			try
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "InstantiateConsumer()");

				// The default consumer gets the core connection, this session and the full
				// property set; CreateConsumer then registers it as synchronous.
				IMessageConsumer consumer = new MsgConsumer(coreConnection_, this, newProps);

				if (tc.DebugEnabled)
					Tr.Debug(tc, "InstantiateConsumer(): Returning " + consumer);

				return consumer;
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "InstantiateConsumer()");
			}
		}

		/// <summary>
		/// Called by the constructor and by the connection. Under stateLock_ it starts every sync
		/// consumer, then every async one, and tries all of them even after a failure. It becomes
		/// Started only if none failed; otherwise it rethrows the last exception.
		/// </summary>
		internal void Start()
		{
			try
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "Start()");
				lock (stateLock_) 
				{
					XMSException cachedException = null;
					// Every entry is cast to MsgConsumer, so each consumer in these lists must be
					// that type or a subclass.
					for (int i = 0, n = syncConsumers_.Count; i < n; i++) 
					{
						try
						{
							((MsgConsumer)syncConsumers_[i]).Start();
						}
						catch (XMSException xmsException)
						{
							// cached for later use.
							if (tc.EntryEnabled) 
							{
								// The exception is cached whether or not tracing is on.
								Tr.Debug(tc, "Exception received at Session.start. Caching for later use.");
								Tr.Debug(tc, "Will continue trying to start the remaining consumers.");
							}
							cachedException = xmsException;
						}
					}
					for (int i = 0, n = asyncConsumers_.Count; i < n; i++) 
					{
						try
						{
							((MsgConsumer)asyncConsumers_[i]).Start();
						}
						catch (XMSException xmsException)
						{
							if (tc.EntryEnabled) 
							{
								Tr.Debug(tc, "Exception received at Session.start. Caching for later use.");
								Tr.Debug(tc, "Will continue trying to start the remaining consumers.");
							}
							cachedException = xmsException;
						}
					}
					// When any consumer fails, state_ keeps its previous value, so IsAsync stays
					// false.
					if(cachedException != null)
					{
						if (tc.EntryEnabled) Tr.Debug(tc, "An exception was received during Session.start. Propogate to Connection.");
						throw cachedException;
					}
					// Written directly, because the State setter would take stateLock_ again; the
					// PulseAll done by the setter is therefore skipped here.
					state_ = SessionState.Started;
				}
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "Start()");
			}
		}

		/// <summary>
		/// The state becomes Stopped first, so IsAsync turns false before any consumer is stopped.
		/// All consumers are tried, and the first failure is rethrown at the end.
		/// </summary>
		internal void Stop()
		{
			try
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "Stop()");
				// This is the only part of a stop that is kept when the caller swallows the
				// exception, as Dispose does.
				State = SessionState.Stopped;

				// Get a snap shot of the current list of sync consumers.
				XMSException cachedException = null;
				object[] consumers;
				// Sync consumers are stopped while consumerListsLock_ and the list's SyncRoot are
				// held, so a register call cannot change the list during the foreach.
				lock (consumerListsLock_)
				{
					lock (syncConsumers_.SyncRoot)
					{
						foreach (MsgConsumer consumer in syncConsumers_) 
						{
							try
							{
								consumer.Stop();
							}
							catch (XMSException xmsException)
							{
								// Only the first failure is kept.
								if (tc.EntryEnabled) 
								{
									Tr.Debug(tc, "Exception received at Session.stop. Caching for later use.");
									Tr.Debug(tc, "Will continue trying to stop the remaining consumers.");
								}
								if(cachedException == null)
									cachedException = xmsException;
							}
						}
					}
					//  Get all async consumers
					consumers = asyncConsumers_.ToArray();
				}
				// Async consumers are stopped from a snapshot taken under the lock, but outside
				// it, so a Stop that waits on delivery does not hold the list locks.
				for (int i=0; i<consumers.Length; i++) 
				{
					try
					{
						((MsgConsumer)consumers[i]).Stop();
					}
					catch (XMSException xmsException)
					{
						if (tc.EntryEnabled) 
						{
							Tr.Debug(tc, "Exception received at Session.stop. Caching for later use.");
							Tr.Debug(tc, "Will continue trying to stop the remaining consumers.");
						}
						if(cachedException == null)
							cachedException = xmsException;
					}
				}

				// Thrown after every consumer has had its Stop attempted; the caller sees one
				// exception even if several failed.
				if(cachedException != null)
				{
					if (tc.EntryEnabled) Tr.Debug(tc, "An exception was received during Session.stop. Propogate to Connection.");
					throw cachedException;
				}
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "Stop()");
			}
		}

		/// <summary>
		/// Exposes the number of producers currently connected to this
		/// session.
		/// </summary>
		public int ProducerCount
		{
			get 
			{
				try
				{
					if (tc.EntryEnabled) Tr.Entry(tc, "ProducerCount.get()");
					int count = producers_.Count;
					if (tc.DebugEnabled)
						Tr.Debug(tc, "ProducerCount.get(): num producers = " + count);
					return count;
				}
				finally
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "ProducerCount.get()");
				}
			}
		}

		/// <summary>
		/// The sum of both consumer lists; browsers and producers are not included.
		/// </summary>
		public int ConsumerCount
		{
			get 
			{
				try
				{
					if (tc.EntryEnabled) Tr.Entry(tc, "ConsumerCount.get()");
					int count = syncConsumers_.Count;
					count += asyncConsumers_.Count;
					if (tc.DebugEnabled)
						Tr.Debug(tc, "ConsumerCount.get(): num consumers = " + count);
					return count;
				}
				finally
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "ConsumerCount.get()");
				}
			}
		}

		/// <summary>
		/// Used by message producers to remove themselves from a session when they close.
		/// </summary>
		/// <param name="producer">Producer to remove</param>
		internal void RemoveProducer(MsgProducer producer)
		{
			try
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "RemoveProducer()");
				if (tc.DebugEnabled)
					Tr.Debug(tc, "RemoveProducer(): producer = " + producer);
				// Removing a producer that is not in the list does nothing.
				producers_.Remove(producer);
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "RemoveProducer()");
			}
		}

		/// <summary>
		/// Used by Queue Browser to remove itself from session when it closes.
		/// </summary>
		/// <param name="browser">QueueBrowser</param>
		internal void RemoveBrowser(QueueBrowser browser)
		{
			try
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "RemoveBrowser()");
				if (tc.DebugEnabled)
					Tr.Debug(tc, "RemoveBrowser(): browser = " + browser);
				browsers_.Remove(browser);
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "RemoveBrowser()");
			}
		}

		/// <summary>
		/// Used by message consumers to remove themselves from a session when they close.
		/// </summary>
		/// <param name="consumer">Message consumer to remove</param>
		internal void RemoveConsumer(MsgConsumer consumer)
		{
			try
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "RemoveConsumer()");
				if (tc.DebugEnabled)
					Tr.Debug(tc, "RemoveConsumer(): consumer = " + consumer);
				// Before a DupsOk consumer leaves, pending receives are committed so they do not
				// wait for the next threshold.
				if (ackMode_ == AcknowledgeMode.DupsOkAcknowledge && uncommittedReceiveCount_ > 0)
				{
					CommitTransaction(); // there may be messages received that need to be committed.
				}
				// Removed from both lists, because the consumer may be in either; Remove on a list
				// without it does nothing.
				syncConsumers_.Remove(consumer);
				asyncConsumers_.Remove(consumer);
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "RemoveConsumer()");
			}
		}

		/// <summary>
		/// Called by message consumer to notify the session that a message has just been
		/// received. The message has NOT yet been delivered to the application, but
		/// has been removed from the destination.
		/// </summary>
		/// <param name="transaction">The core transaction under which the receive was performed</param>
		internal void NotifyMessagePreConsume(ISITransaction transaction)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "NotifyMessagePreConsume()");

			try
			{
				// Receives under an XA resource are settled by that external transaction, so only
				// non-XA receives raise the count.
				if (!(transaction is ISIXAResource))
				{
					uncommittedReceiveCount_ ++;
					// Traces only on multiples of 100, such as 100 and 200, to keep the trace
					// short.
					if (tc.DebugEnabled && (uncommittedReceiveCount_ % 100 == 0))
						Tr.Debug(tc, "NotifyMessagePreConsume(): uncommittedReceiveCount_ = " + uncommittedReceiveCount_);
				}
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "NotifyMessagePreConsume()");
			}
		}

		/// <summary>
		/// Called by message consumers to notify the session that a message has been
		/// consumed to the specified ack mode. This may trigger an underlying commit.
		/// </summary>
		internal void NotifyMessagePostConsume()
		{
			try
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "NotifyMessagePostConsume()");

				// Only DupsOk commits here; for example, with a threshold of 20, the post-consume
				// call that sees a count of 20 triggers CommitTransaction.
				if (ackMode_ == AcknowledgeMode.DupsOkAcknowledge && uncommittedReceiveCount_ >= dupsCommitThreshold_)
				{	
					CommitTransaction();
				}
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "NotifyMessagePostConsume()");
			}
		}

		/// <summary>
		/// Called by the message consumer to notify the session that a message has been
		/// consumed already under a certain core transaction. The session will call
		/// NotifyMessagePreConsume() and then NotifyMessagePostConsume().
		/// </summary>
		internal void NotifyMessageConsumed(ISITransaction transaction)
		{
			try
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "NotifyMessageConsumed()");
				if (tc.DebugEnabled)
					Tr.Debug(tc, "NotifyMessageConsumed(): transaction = " + transaction);
				// The count is raised before the threshold test, so the receive being reported
				// counts toward the commit it may trigger.
				NotifyMessagePreConsume(transaction);
				NotifyMessagePostConsume();
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "NotifyMessageConsumed()");
			}
		}

		/// <summary>
		/// Returns the number of uncommitted messages.
		/// </summary>
		/// <returns>Number of uncommitted messages</returns>
		internal int GetAndResetCommitCount()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "GetAndResetCommitCount()");
			// Reads and zeroes the counter so the caller owns the returned count; the next receive
			// starts again at 1.
			int count = uncommittedReceiveCount_;
			uncommittedReceiveCount_ = 0;
			if (tc.DebugEnabled)
				Tr.Debug(tc, "GetAndResetCommitCount(): Returning " + count);
			if (tc.EntryEnabled) Tr.Exit(tc, "GetAndResetCommitCount()");
			return count;
		}

		/// <summary>
		/// Provides access to the core transaction currently being used by this session.
		/// </summary>
		internal ISITransaction Transaction
		{
			get 
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "Transaction.get()");

				try
				{
					ISITransaction tran = null;
					// Auto and DupsOk sessions have no manager, so they get null rather than a
					// transaction.
					if(transactionMgr_ != null)
					{
						try
						{
							tran = transactionMgr_.Transaction;
						}
						catch(IllegalStateException ise)
						{
                                                        throw XMSErrUtil.NewException(typeof(IllegalStateException),"EXCEPTION_RECEIVED_CWSIA0053",new object[] { ise, "Transaction.get_(#1)" }, ise,this,tc,null);
						}
						catch(Exception e)
						{
							throw XMSErrUtil.NewException(typeof(XMSException),
								"EXCEPTION_RECEIVED_CWSIA0053", 
								new object[] {e, "Transaction.get_ (#2)" }, 
                                e,
								this, 
                                tc,"XMS_IMPL_75"); 
						}
					}

					if (tc.DebugEnabled)
						Tr.Debug(tc, "Transaction.get_(): Returning: " + tran);

					return tran;	
				}
				finally
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "Transaction.get_()");
				}
			}
		}

		/// <summary>
		/// Used internally by the session for committing all message pertaining to the current transaction to
		/// durable storage.
		/// </summary>
		internal void CommitTransaction()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CommitTransaction()");
			try
			{
				// Without a manager this is a no-op, and uncommittedReceiveCount_ is left as it
				// is.
				if(transactionMgr_ != null)
				{
					try
					{
						transactionMgr_.Commit();
						// Zeroed only after Commit returns; if it throws, the count keeps its
						// value.
						uncommittedReceiveCount_ = 0;
					}
					catch(IllegalStateException ise)
					{
                                                // IllegalStateException is caught before the general
                                                // Exception clause, so it keeps its type when
                                                // rewrapped.
                                                throw XMSErrUtil.NewException(typeof(IllegalStateException),"EXCEPTION_RECEIVED_CWSIA0053",new object[] { ise, "Session.CommitTransaction (#1)" }, ise, this,tc,null);
					}
					catch(Exception e)
					{
						throw XMSErrUtil.NewException(typeof(XMSException),
							"EXCEPTION_RECEIVED_CWSIA0053", 
							new object[] {e, "Session.CommitTransaction (#2)" }, 
                            e, 
							this, 
                            tc,"XMS_IMPL_76"); 
					}
				}
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "CommitTransaction()");
			}
		}

		/// <summary>
		/// Used internally by the session to rollback all message pertaining to the transaction.
		/// Used after an exception or explicit rollback request called by app.
		/// </summary>
		internal void RollbackTransaction()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "RollbackTransaction()");
			try
			{
				// Same shape as CommitTransaction: no manager means no action, and the count
				// resets only after a successful rollback.
				if(transactionMgr_ != null)
				{
					try
					{
						transactionMgr_.Rollback();
						uncommittedReceiveCount_ = 0;
					}
					catch(IllegalStateException ise)
					{
                                                throw XMSErrUtil.NewException(typeof(IllegalStateException),"EXCEPTION_RECEIVED_CWSIA0053",new object[] {ise, "Session.RollbackTransaction (#1)" }, ise,this ,tc,null);
					}
					catch(Exception e)
					{
						throw XMSErrUtil.NewException(typeof(XMSException),
							"EXCEPTION_RECEIVED_CWSIA0053", 
							new object[] {e, "Session.RollbackTransaction (#2)" }, 
                            e,
							this, 
							tc, "XMS_IMPL_80"); 
					}
				}
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "RollbackTransaction()");
			}
		}

		/// <summary>
		/// All access goes through stateLock_, so a reader sees a state written by another thread.
		/// </summary>
		internal SessionState State
		{
			get
			{ 
				SessionState tmp;
				lock (stateLock_)
				{
					tmp = state_;
				}
				return tmp;
			}
			set
			{
				lock (stateLock_)
				{
					// A value that is not a named member, such as (SessionState)7, is silently
					// ignored, and the state stays as it was.
					if (Enum.IsDefined(typeof(SessionState), value)) 
                    {
						state_ = value;
						// Wakes any thread that is waiting on stateLock_ for a state change.
						Monitor.PulseAll(stateLock_);
					}
				}
			}
		}

		/// <summary>
		/// Called at the start of nearly every public method; once Dispose(true) has marked the
		/// session Closed, they all throw SESSION_CLOSED_CWSIA0049.
		/// </summary>
		internal void CheckNotClosed()
		{
			if (IsClosed) 
			{
                throw XMSErrUtil.NewException(typeof(IllegalStateException),"SESSION_CLOSED_CWSIA0049",null,null,this,tc,null);
			}
		}

		/// <summary>
		/// Fails only when IsAsync is true, meaning there are async consumers and the session is
		/// started, and the calling thread does not hold asyncDeliveryLock_. The delivery thread
		/// can therefore still commit or recover from inside a listener.
		/// </summary>
		internal void CheckSynchronousUsage(String methodName)
		{
			if (IsAsync && !asyncDeliveryLock_.CurrentThreadHoldsLock)
			{
				// If the session is currently performing async deliveries, any
				// thread other than the async delivery thread will have to be
				// denied access.
				throw XMSErrUtil.NewException(typeof(IllegalStateException),
					"ASYNC_IN_PROGRESS_CWSIA0082",
                    new object[] { methodName },
                    null,
					this,
					tc, null);
			}
		}

		/// <summary>
		/// Moves the consumer to the sync list under consumerListsLock_; a repeated call leaves one
		/// entry.
		/// </summary>
		internal void RegisterSyncConsumer(IMessageConsumer consumer) 
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "RegisterSyncConsumer()");
			if (tc.DebugEnabled)
				Tr.Debug(tc, "RegisterSyncConsumer(): Params: " + consumer);
			lock (consumerListsLock_)
			{
				// Removing from the other list first keeps the consumer in at most one of the two
				// lists.
				asyncConsumers_.Remove(consumer);
				if (!syncConsumers_.Contains(consumer))
					syncConsumers_.Add(consumer);
			}
			if (tc.EntryEnabled) Tr.Exit(tc, "RegisterSyncConsumer()");
		}

		/// <summary>
		/// Exposes the lock that Commit, Rollback and Recover hold, so others can serialize with
		/// them.
		/// </summary>
		internal object SessionSyncLock
		{
			get { return sessionSyncLock_; }
		}

		/// <summary>
		/// The reverse of RegisterSyncConsumer. Once a consumer is here and the session is started,
		/// IsAsync becomes true and synchronous-only calls are restricted.
		/// </summary>
		internal void RegisterAsyncConsumer(IMessageConsumer consumer) 
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "RegisterAsyncConsumer()");
			if (tc.DebugEnabled)
				Tr.Debug(tc, "RegisterAsyncConsumer(): Params: " + consumer);
			lock (consumerListsLock_)
			{
				syncConsumers_.Remove(consumer);
				if (!asyncConsumers_.Contains(consumer)) 
				{
					asyncConsumers_.Add(consumer);
				}
			}
			if (tc.EntryEnabled) Tr.Exit(tc, "RegisterAsyncConsumer()");
		}

		/// <summary>
		/// Reads through State, so it takes stateLock_.
		/// </summary>
		internal bool IsClosed
		{
			get { return (State == SessionState.Closed); }
		}

		/// <summary>
		/// Returns a core message Id generated for the current session. This is used by
		/// producers to uniquely identify new messages. It generates an increment
		/// of the last generated core message id.
		/// </summary>
		/// <returns>Core message id generated on the session</returns>
		internal byte[] CreateMessageId()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CreateMessageId()");

			// The counter covers the last 8 bytes (indexes 16 to 23), is big-endian and carries.
			// For example, if byte 23 is 0xFF, it wraps to 0 and byte 22 is incremented; the loop
			// stops at the first byte that does not wrap to 0, or at index 16.
			int index = currentMessageId_.Length;
			int minIndex = currentMessageId_.Length - 8;

			// When all 8 counter bytes wrap, the loop ends at index 16, and the counter starts
			// again from zero without touching the prefix.
			do
			{
				index--;
				currentMessageId_[index]++;
			} while (currentMessageId_[index] == 0 && index > minIndex);
			if (tc.DebugEnabled)
				Tr.Debug(tc, "CreateMessageId(): Returning " + currentMessageId_);
			if (tc.EntryEnabled) Tr.Exit(tc, "CreateMessageId()");

			// Returns the session's own buffer, not a copy, so a caller holding the array sees it
			// change on the next call.
			return currentMessageId_;
		}

		/// <summary>
		/// The same dictionary the session got from the connection in its constructor.
		/// </summary>
		internal IDictionary PassThruProps
		{
			get
			{
				return passThruProps_;
			}
		}

		/// <summary>
		/// Asks the core connection for a temporary destination of the given distribution, with an
		/// optional name prefix, and maps each core exception to a specific XMS exception type,
		/// with a generic wrapper for the rest.
		/// </summary>
		private ISIDestinationAddress CreateTemporaryDestination(Distribution destType, String prefix)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CreateTemporyDestination()");
			if (tc.DebugEnabled)
			{
				Tr.Debug(tc, "CreateTemporaryDestination(): destType = " + destType);
				Tr.Debug(tc, "CreateTemporaryDestination(): prefix = " + prefix);
			}

			try
			{
				// A null prefix, which non-WPM sessions pass, is handed to the core connection
				// unchanged.
				ISIDestinationAddress destAddr = CoreConnection.CreateTemporaryDestination(destType, prefix);

				if (tc.DebugEnabled)
					Tr.Debug(tc, "CreateTemporaryDestination(): Returning " + destAddr);

				return destAddr;
			}
			catch (SIInvalidDestinationPrefixException e)
			{
                                throw XMSErrUtil.NewException(typeof(XMSException),"INVALID_VALUE_CWSIA0048",new object[] { "TempDestPrefix", prefix }, e,this,tc,null);
			}
			catch (SIDestinationLockedException e)
			{
                                throw XMSErrUtil.NewException(typeof(XMSException),"EXCEPTION_RECEIVED_CWSIA0053",new object[] { e, "CreateTemporaryDestination" }, e,this,tc,null);
			}
			catch (SINotAuthorizedException e)
			{
				// The user id is included in the authorization error only if it can be resolved;
				// if resolving throws an SIException, the placeholder is kept, and the original
				// authorization failure is what is thrown.
				String resolvedUserId = "<unknown>";
				try
				{
					resolvedUserId = coreConnection_.ResolvedUserId;
				}
				catch(SIException resolveEx)
				{
					if (tc.DebugEnabled)
						Tr.Debug(tc, "failed to get resovledUserId: " + resolveEx);
					//ignore
				}
                                throw XMSErrUtil.NewException(typeof(SecurityException),"AUTHORIZATION_FAILED_CWSIA0057",new object[] { resolvedUserId },e ,this ,tc,null);
			}
			catch (SIConnectionUnavailableException e)
			{
                                throw XMSErrUtil.NewException(typeof(IllegalStateException),"EXCEPTION_RECEIVED_CWSIA0053",null,e, this, tc,null);
			}
			catch (SIException e)
			{
				throw XMSErrUtil.NewException(typeof(XMSException),
					"EXCEPTION_RECEIVED_CWSIA0053", 
					new object[] {e, "CreateTemporaryDestination (#5)" }, 
                    e, 
					this, 
                    tc,null); 
			}
			catch (Exception e)
			{
				throw XMSErrUtil.NewException(typeof(XMSException),
					"EXCEPTION_RECEIVED_CWSIA0053", 
					new object[] {e, "CreateTemporaryDestination (#6)" }, 
					e, this, 
                    tc, "XMS_IMPL_77"); 
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "CreateTemporaryDestination()");
			}

		}

		/// <summary>
		/// Deletes a temporary destination through the core connection, mapping each known core
		/// exception to an XMS exception type in the same most-specific-first order.
		/// </summary>
		internal void DeleteTemporaryDestination(ISIDestinationAddress dest)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "DeleteTemporaryDestination()");
			if (tc.DebugEnabled)
				Tr.Debug(tc, "DeleteTemporaryDestination(): dest = " + dest);

			try
			{
				
				CoreConnection.DeleteTemporaryDestination(dest);
			}
			catch (SITransactionException e)
			{
                                throw XMSErrUtil.NewException(typeof(IllegalStateException),"EXCEPTION_RECEIVED_CWSIA0053",new object[] {e, "DeleteTemporaryDestination (#1)" }, e, this,tc,null);
			}
			catch (SIDestinationNotFoundException e)
			{
				throw XMSErrUtil.NewException(typeof(InvalidDestinationException),
					"DESTINATION_DOES_NOT_EXIST_CWSIA0052",
                    new object[] { dest },
                    e,
					this,
					tc, null);
			}
			catch (SIDestinationLockedException e)
			{
				throw XMSErrUtil.NewException(typeof(IllegalStateException),
					"DEST_LOCKED_CWSIA0058",
                    null,
                    e,
					this,
					tc, null);
			}
			catch (SINotAuthorizedException e)
			{
				// Same fallback as in CreateTemporaryDestination: a failed lookup leaves
				// "<unknown>" in the message.
				String resolvedUserId = "<unknown>";
				try
				{
					resolvedUserId = coreConnection_.ResolvedUserId;
				}
				catch(SIException resolveEx)
				{
					if (tc.DebugEnabled)
						Tr.Debug(tc, "failed to get resovledUserId: " + resolveEx);
					//ignore
				}
                                throw XMSErrUtil.NewException(typeof(SecurityException),"AUTHORIZATION_FAILED_CWSIA0057",new object[] { resolvedUserId },e ,this ,tc,null);
			}
			catch (SIConnectionUnavailableException e)
			{
                                throw XMSErrUtil.NewException(typeof(IllegalStateException),"CONNECTION_CLOSED_CWSIA0051",new object[] { e, "DeleteTemporaryDestination" }, e,this, tc,null);
			}
			catch (SIException e)
			{
				throw XMSErrUtil.NewException(typeof(XMSException),
					"EXCEPTION_RECEIVED_CWSIA0053", 
					new object[] {e, "DeleteTemporaryDestination (#6)" }, 
                    e,
					this, 
					tc, "XMS_IMPL_78"); 
			}
			catch (Exception e)
			{
				throw XMSErrUtil.NewException(typeof(XMSException),
					"EXCEPTION_RECEIVED_CWSIA0053", 
					new object[] {e, "DeleteTemporaryDestination (#7)" }, 
					e, this, 
					tc, "XMS_IMPL_79"); 
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "DeleteTemporaryDestination()");
			}
		}

		/// <summary>
		/// True only when there is at least one async consumer and the session is Started; a
		/// stopped session with async consumers counts as synchronous.
		/// </summary>
		internal bool IsAsync 
		{
			get 
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "IsAsync.get_()");
				// We treat the session as async ony if there are
				// async consumers to actually to async reception on it.
				bool isAsync = asyncConsumers_.Count > 0
					&& State == SessionState.Started;
				if (tc.DebugEnabled)
					Tr.Debug(tc, "IsAsync.get_(): Returning : " + isAsync);
				if (tc.EntryEnabled) Tr.Exit(tc, "IsAsync.get_()");
				return isAsync;
			}
		}

		/// <summary>
		/// Set once in the constructor from the core connection, and never changed afterwards.
		/// </summary>
		internal IOrderingContext OrderingContext
		{
			get { return orderingContext_; }
		}

		// The following sequence of bytes is appended to the productPrefix value
		// of each generated message id.
		private static readonly byte[] MSG_ID_PAD_BYTES = {17, 10, 19, 79, 33, 32, 74, 77, 83};

    }
}
