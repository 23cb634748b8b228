using System;
using System.Collections;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Resources;
using IBM.XMS.Util;
using IBM.XMS.Provider;
using IBM.WMQ;
using IBM.XMS;

namespace IBM.XMS.WMQ
{
	/// <summary>
	/// Implements the WmqConnection object for using the WMQ provider.
	/// </summary>
	internal class WmqConnection : WmqPropertyContext, WmqCommonConnection
	{
		/// <summary>
		/// Get the tr.
		/// </summary>
        private static readonly TraceComponent tc =
            Tr.Register( typeof(WmqConnection),
                         "WMQClient",
                         "IBM.XMS.NLS.CWSMQMessages" );

		/// <summary>
		/// Member variables .
		/// </summary>
		private readonly XmsPropertyContext properties_;
        private readonly ArrayList sessions_ = new ArrayList( );
		private int tempTopicCount_;
		private WmqConnectionState state_;
		private readonly object stateLock_ = new Object();
		private bool clientIdFixed_;
		private IBM.XMS.Provider.ProviderExceptionListener exceptionHandler_;
        private readonly ArrayList temporaryDestinations_ = new ArrayList( );
		protected Hashtable temporaryQueues = new Hashtable();
		private readonly MQSPIQueueManager initialQmgr_;
        private readonly Hashtable mqProperties_;
        private readonly WmqConnectionFactory factory_;
        private string connectionID_;
		private int temporaryDestinationNumber = 1;
		private bool moreThanOneSession_ = false;
		internal bool connectedUsingCcdt = false ;

		/// <summary>
		/// Constructor.
		/// </summary>
		internal WmqConnection( string userName, string password, XmsPropertyContext connectionProps, bool isCCDTSet ) : base( connectionProps )
		{
			if( tc.EntryEnabled ) Tr.Entry( tc, "ctor()" );

			connectedUsingCcdt = isCCDTSet;
			properties_ = connectionProps;
			// The cleanup of the report queue connects again through a factory over the same properties.
			factory_ = new WmqConnectionFactory(connectionProps);

			// Get the MQ properties based on the client xms properties.
			WmqEnvironment env    = new WmqEnvironment(this, userName, password);
			// The MQ property table is built once here. It is reused for every later queue manager
			// connection, including those opened for extra sessions.
			mqProperties_ = env.GetMqProperties(connectedUsingCcdt);

            // Set up our temporary Queue Prefix if the user has not specified one
            string tempQPrefix = GetStringProperty("XMSC_WMQ_TEMP_Q_PREFIX");
            // A whitespace-only prefix counts as unset, just like null.
            if(tempQPrefix == null || tempQPrefix.Trim() == string.Empty )
            {
                SetStringProperty( "XMSC_WMQ_TEMP_Q_PREFIX", "AMQ.*" );
            }
			// create an inital queue manager.  QMgr Connection is initiated here.
			this.initialQmgr_ = CreateQueueManager(this.QueueManagerName);
			if( tc.EntryEnabled ) Tr.Exit( tc, "ctor()" );
		}

		/// <summary>
		/// Start the connection.  No-op
		/// </summary>
		public void Start()
		{
			if( tc.EntryEnabled ) Tr.Entry( tc, "Start()" );
			if( tc.EntryEnabled ) Tr.Exit( tc, "Start()" );
		}

		/// <summary>
		/// Gets and sets the exceptionHandler_ property.
		/// </summary>
		public IBM.XMS.Provider.ProviderExceptionListener ExceptionListener
		{
			get
			{
				if( tc.EntryEnabled ) Tr.Entry( tc, "ExceptionListener.get()" );
				try
				{
					// Reading the listener on a closed connection throws. Setting it does not
					// check.
					CheckClosed();
					return exceptionHandler_;
				}
				finally
				{
					if( tc.EntryEnabled ) Tr.Exit( tc, "ExceptionListener.get()" );
				}
			}
			set
			{
				if( tc.EntryEnabled ) Tr.Entry( tc, "ExceptionListener.set()" );
				try
				{
					if ( tc.DebugEnabled ) Tr.Debug( tc, "ExceptionListener.set(): handler = " + value );
					exceptionHandler_ = value;
				}
				finally
				{
					if( tc.EntryEnabled ) Tr.Exit( tc, "ExceptionListener.set()" );
				}
			}
		}

		/// <summary>
		/// Create a session and add it to the collection of sessions this connection object contains.
		/// </summary>
		public IBM.XMS.Provider.ProviderSession CreateSession( XmsPropertyContext propertyContext, AcknowledgeMode ackMode )
		{
			if( tc.EntryEnabled ) Tr.Entry( tc, "CreateSession()" );
			WmqSession session = null;

			bool transacted = propertyContext.GetBooleanProperty( "XMSC_TRANSACTED" );
			int ackMode2 = propertyContext.GetIntProperty( "XMSC_ACKNOWLEDGE_MODE" );
            
            MQSPIQueueManager qManager = null;

            // Constraint: cannot create multiple sessions on a single queueManager index. 
            lock(this)
            {
                // Only the first session shares the connection opened in the constructor. Each
                // later session opens its own queue manager connection, because one connection
                // handle cannot be used by more than one session.
                if(moreThanOneSession_)
                {
                    // Passing true marks this as a session connection. CreateQueueManager then
                    // accepts the SSL_ALREADY_INITIALIZED warning instead of failing.
                    qManager = CreateQueueManager(this.QueueManagerName, true);
                    session = new WmqSession(this, qManager, propertyContext);
                }
                else
                {
                    session = new WmqSession(this, this.initialQmgr_, propertyContext);
                    moreThanOneSession_ = true;
                }
            }
			if( tc.EntryEnabled ) Tr.Exit( tc, "CreateSession()" );

			return session;
		}


		/// <summary>
		/// Close the connection.
		/// </summary>
		public void Close()
		{
			if( tc.EntryEnabled ) Tr.Entry( tc, "Close()" );
			try
			{
                Dispose( true );
			}
			finally
			{
				if( tc.EntryEnabled ) Tr.Exit( tc, "Close()" );
			}
		}

		/// <summary>
		/// Stop the connection.  No-op.
		/// </summary>
		public void Stop()
		{
			if( tc.EntryEnabled ) Tr.Entry( tc, "Stop()" );
			if( tc.EntryEnabled ) Tr.Exit( tc, "Stop()" );
		}

		/// <summary>
		/// Get the client ID of the connection.
		/// </summary>
		public string ClientID
		{
			get
			{
				string val = "";
				if( tc.EntryEnabled ) Tr.Entry( tc, "ClientID.get()" );
				try
				{
					// Reading the client ID on a closed connection throws.
					CheckClosed();
					lock(stateLock_)
					{
						val = properties_.GetStringProperty( "XMSC_CLIENT_ID");
					}
					return val;
				}
				finally
				{
					if( tc.EntryEnabled ) Tr.Exit( tc, "ClientID.get()" );
				}
			}
			set
			{
				if( tc.EntryEnabled ) Tr.Entry( tc, "ClientID.set()" );
				try
				{       
					CheckClosed();
					lock(stateLock_)
					{
						// A null or empty ID is ignored. It neither changes the stored ID nor
						// affects the fixed state.
						if ( value == null || value == "" )
						{
							if ( tc.DebugEnabled ) Tr.Debug( tc, "ClientID.set(): Ignoring null or empty clientID - does not affect fixed state." );
						}
						else 
						{
							// Once the ID is fixed, every attempt to set a non-empty value throws.
							if ( clientIdFixed_ == false )
							{
								// we are allowed to set the client ID.  Don't need to double check the conncetion at this point since the clientID will only be set at
								// connection setup so there is no way to stop a user setting their clientID on one thread and sending messages on another thread before their
								// connection fails.
								lock( stateLock_ )
								{
									properties_.SetStringProperty( "XMSC_CLIENT_ID", value );
								}
								if ( tc.DebugEnabled ) Tr.Debug( tc, "ClientID.set(): New id = " + value );
							}
							else
							{
								if ( tc.DebugEnabled ) Tr.Debug( tc, "ClientID.set(): Attempting to set client id after it has been fixed." );
								throw XMSErrUtil.NewException(typeof(IBM.XMS.IllegalStateException),
									"CLIENT_ID_FIXED_CWSMQ0041",
									null, null, this, tc, null);
							}
						}
					}
				}
				finally
				{
					if( tc.EntryEnabled ) Tr.Exit( tc, "ClientID.set()" );
				}
			}
		}

    	/// <summary>
		/// Create a temporary queue or topic.
		/// </summary>
        public WmqDestination CreateTemporaryDestination( int destType, XmsPropertyContext propContext )
		{
			if( tc.EntryEnabled ) Tr.Entry( tc, "CreateTemporaryDestination(destType,propContext)", destType );
			WmqDestination tempDestination = null ;

			try
			{
				// Check what type of destination the user requested.
				if ( destType == ProviderConstants.PROVIDER_DESTINATION_TYPE_QUEUE )
				{
					// We need to create a temporary dynamic queue
					MQQueue tempQueue = null;

					// Get the name of the TQ model. 
					// User can change this using our properties XMSC.WMQ_TEMPORARY_MODEL
					string tempQPrefix = this.GetStringProperty( "XMSC_WMQ_TEMP_Q_PREFIX" );
					string tempQModel  = this.GetStringProperty( "XMSC_WMQ_TEMPORARY_MODEL" );
					int openOption     = MQC.MQOO_INQUIRE;

					// Only the value 1 adds fail-if-quiescing. Any other value leaves the open
					// option as inquire only.
					if (Fiq == XMSC.WMQ_FIQ_YES)
					{
						openOption |= MQC.MQOO_FAIL_IF_QUIESCING;
					}

					if ( tc.DebugEnabled ) Tr.Debug( tc, "CreateTemporaryDestination : TempQPrefix = " + tempQPrefix );
					// The constructor always puts a default prefix in place. The branch without a
					// prefix is taken only if the property was later set to empty.
					if ( tempQPrefix != null && tempQPrefix.Length > 0 )
					{
						try
						{
							// This opens the model queue, which makes the queue manager create a
							// dynamic queue whose name starts with the prefix. The queue is
							// created on the initial connection.
							tempQueue = this.initialQmgr_.AccessQueue(tempQModel,
																	openOption,
                                                                    this.initialQmgr_.Name,
                                                                    tempQPrefix,
																	null);
						}
						catch (MQException me)
						{
							if ( tc.DebugEnabled ) Tr.Exception( tc, me );
							throw XMSErrUtil.NewException( typeof(IllegalStateException),
															"INVALID_TEMPQ_CWSMQ0182",
															null, me, this, tc, null );
						}
					}
					else
					{
						// Use the platform provided prefix, instead of setting prefix ourselves
						if ( tc.DebugEnabled ) Tr.Debug( tc, "CreateTemporaryDestination : Using QMgr default prefix for temporaryQueue" );
						try
						{
							tempQueue = this.initialQmgr_.AccessQueue(tempQModel, openOption);
						}
						catch (MQException me)
						{
							if ( tc.DebugEnabled ) Tr.Exception( tc, me );
							throw XMSErrUtil.NewException( typeof(IllegalStateException),
															"INVALID_TEMPQ_CWSMQ0182",
															null, me, this, tc, null );
						}
					}

					// The destination uses the name the queue manager resolved, not the model or
					// the prefix.
					tempDestination = new WmqTemporaryQueue(tempQueue.Name, this, propContext);
					// The open MQQueue is kept against its destination so that
					// DeleteTemporaryDestination can close it later.
					this.AddTemporaryQueue(tempDestination, tempQueue);
				}
				else if ( destType == ProviderConstants.PROVIDER_DESTINATION_TYPE_TOPIC )
				{
					// create a new temporary topic
					StringBuilder topicName = new StringBuilder("temporaryDest/");
					// The topic name is the hash code followed by a running counter with no
					// separator. For example, hash 4711 and counter 1 give "temporaryDest/47111".
					topicName.Append( this.GetHashCode());
					// The counter starts at 1 and goes up by one for every temporary topic this
					// connection creates. No queue manager object is opened for a topic.
					topicName.Append( this.temporaryDestinationNumber++ );
					tempDestination = new WmqTemporaryTopic(topicName.ToString(), this, propContext);
				}
				else
				{
					// Only 1 (queue) and 2 (topic) are accepted.
					Exception e = XMSErrUtil.NewException( typeof(InvalidDestinationException),
															"Invalid Destination domain type: "+destType,
															null, null, this, tc, null );
					if ( tc.DebugEnabled ) Tr.Exception( tc, e );
					throw e;
				}                                           
			}
			finally
			{
				if( tc.EntryEnabled ) Tr.Exit( tc, "CreateTemporaryDestination(destType,propContext)", tempDestination );
			}
		
			return tempDestination;
		}


		/// <summary>
		/// Delete a temporary destination.
		/// </summary>
		public void DeleteTemporaryDestination(WmqDestination dest)
		{
			// grab the queue from our hast of temp queues
			MQQueue tempQueue = (MQQueue) temporaryQueues[dest];
			try 
			{
				// The destination is looked up in the table of queues this connection created. If
				// it is not found, the call fails with an IllegalStateException.
				if (tempQueue == null)
				{
					Exception e = XMSErrUtil.NewException( typeof( IllegalStateException ), "QUEUE_CLOSED_CWSMQ0183", null, null, this, tc, null );
					if ( tc.DebugEnabled ) Tr.Exception( tc, e );
					throw e;
				}

				int definitionType = tempQueue.DefinitionType ;

				// Permanent dynamic queues, and any unknown definition type, are closed with
				// delete-purge. The queue manager itself removes temporary dynamic queues on
				// close, and predefined queues are left in place.
				switch( definitionType )
				{
					case MQC.MQQDT_PERMANENT_DYNAMIC :
						// close the queue and delete it
						tempQueue.CloseOptions = MQC.MQCO_DELETE_PURGE;
						break ;
					case MQC.MQQDT_PREDEFINED :
					case MQC.MQQDT_TEMPORARY_DYNAMIC :
						break ;
					default :
						tempQueue.CloseOptions = MQC.MQCO_DELETE_PURGE;
						break ;
				}
				try
				{
					// A failure to close is traced and not rethrown, so deleting the destination
					// never fails at this point.
					tempQueue.Close();
				}
				catch (MQException me)
				{
					if ( tc.DebugEnabled ) Tr.Debug( tc, "Delete() : Exception closing the temporary Queue : " + tempQueue.Name );
					if ( tc.DebugEnabled ) Tr.Exception( tc, me );
				}
				
				tempQueue = null ;
			}
			finally
			{
				if( tc.EntryEnabled ) Tr.Exit( tc, "Delete()" );
			}
		}

		/// <summary>
		/// Dispose the object.
		/// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
		/// <summary>
		/// Dispose of the WMQConnection.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if( tc.EntryEnabled ) Tr.Entry( tc, "Dispose(bool)" );

			if(disposing)
			{
				if (this.initialQmgr_ != null)  
				{
					try
					{
						// An MQException on disconnect is rethrown as an IllegalStateException.
						// Any other exception is traced and swallowed.
						this.initialQmgr_.Disconnect();
					}
					catch( MQException mqe )
					{
						IllegalStateException xmse = (IllegalStateException) XMSErrUtil.NewException( typeof( IllegalStateException ), "EXCEPTION_RECEIVED_CWSMQ0006", null, mqe, this, tc, null );
						if ( tc.DebugEnabled ) Tr.Exception( tc, xmse );
						if ( tc.DebugEnabled ) Tr.Debug( tc, "Disconnect(): MQException received during queue manager disconnect" );
						throw xmse;
					}
					catch( Exception e )
					{
						if ( tc.DebugEnabled ) Tr.Exception( tc, e );
						if ( tc.DebugEnabled ) Tr.Debug( tc, "Disconnect(): Exception received during queue manager disconnect" );
					}
				}
			}
			if( tc.EntryEnabled ) Tr.Exit( tc, "Dispose(bool)" );
		}

		/// <summary>
		/// Helper method.
		/// </summary>
		private void CheckClosed()
		{
			if ( this.IsClosed ) 
			{
				Exception e = XMSErrUtil.NewException(typeof(IllegalStateException),
													  "CONNECTION_CLOSED_CWSMQ0040",
													  new object[0], null, this, tc, null);
				if ( tc.DebugEnabled ) Tr.Debug( tc, "CheckClosed(): Connection is closed." );
				if ( tc.DebugEnabled ) Tr.Exception( tc, e );
				throw e;
			}
		}

		/// <summary>
		/// Helper method.
		/// </summary>
		internal bool IsClosed
		{
			// This reads state_ without the lock, unlike the State getter.
			get { return (state_ == WmqConnectionState.Closed); }
		}

		/// <summary>
		/// Deliver an exception using handler.
		/// </summary>
		internal void DeliverException( Exception e, bool connectionBroken )
		{
			if( tc.EntryEnabled ) Tr.Entry( tc, "DeliverException()" );
			if ( this.ExceptionListener != null )
			{
				if ( tc.DebugEnabled ) Tr.Debug( tc, "DeliverException() : Exception is as follows:"  );
				if ( tc.DebugEnabled ) Tr.Exception( tc, e );
				// The listener runs while stateLock_ is held. Other threads reading the state or
				// the client ID wait until the listener returns.
				lock( stateLock_ )
				{
					try
					{
						XMSException xmse = null;
						// A non-XMS exception is wrapped, with the original exception linked.
						if( e is XMSException )
						{
							xmse = (XMSException) e;
						}
						else
						{
							xmse = new XMSException(e.Message);
							xmse.LinkedException = e;
						}

						this.ExceptionListener.OnException( xmse, connectionBroken );
					}
					catch( Exception ee )
					{
						if ( tc.DebugEnabled ) Tr.Debug( tc, "DeliverException(): Exception Handler threw exception : "+ee.ToString() );
					}
				}
			}
			else
			{
				if ( tc.DebugEnabled ) Tr.Debug( tc, "DeliverException() : No ExceptionListener registered. Cannot deliver following exception:" );
				if ( tc.DebugEnabled ) Tr.Exception( tc, e );
			}

			if( tc.EntryEnabled ) Tr.Exit( tc, "DeliverException()" );
		}

		/// <summary>
		/// Helper method.
		/// </summary>
		internal void RemoveSession( WmqSession session )
		{
			lock(stateLock_)
			{
                sessions_.Remove( session );
			}
		}

		/// <summary>
		/// Set the state of the WMQConnection.
		/// </summary>
		internal WmqConnectionState State
		{
			get
			{
				WmqConnectionState state;
				lock (stateLock_)
				{
					state = state_;
				}
				return state;
			}
			set
			{
				if( tc.EntryEnabled ) Tr.Entry( tc, "State.set()" );
				try
				{
					// A value outside the enum is only traced, and the current state is kept.
					if ( Enum.IsDefined( typeof( WmqConnectionState ), value) )
					{
						if ( tc.DebugEnabled ) Tr.Debug( tc, "State.set(): New state = " + value );
						lock( stateLock_ )
						{
							state_ = value;
							// This wakes every thread waiting on stateLock_ so they can recheck
							// the new state.
							Monitor.PulseAll( stateLock_ );
						}
					} 
					else
					{
						if ( tc.DebugEnabled ) Tr.Debug( tc, "State.set(): Invalid new state = " + ((Enum)value).ToString("d") );
					}
				} 
				finally
				{
					if( tc.EntryEnabled ) Tr.Exit( tc, "State.set()" );
				}
			}
		}

		/// <summary>
		/// Create new queue manager.  Defaults to the queue manager specified by the WmqConnection.
		/// </summary>
		internal MQSPIQueueManager CreateQueueManager()
		{
			if( tc.EntryEnabled ) Tr.Entry( tc, "CreateQueueManager()" );
			if( tc.EntryEnabled ) Tr.Exit( tc, "CreateQueueManager()" );
			// The trace exit is written before the connection attempt, so a failure is traced only
			// by the three-argument overload.
			return CreateQueueManager( this.QueueManagerName, false );
		}

		/// <summary>
		/// Create new queue manager.
		/// </summary>
		internal MQSPIQueueManager CreateQueueManager( string qmgrName )
		{
			return CreateQueueManager( qmgrName, false );
		}

		internal MQSPIQueueManager CreateQueueManager( string qmgrName, bool isSessionHConn )
		{
			if( tc.EntryEnabled ) Tr.Entry( tc, "CreateQueueManager(name)" );
			MQSPIQueueManager qMgr = null;

            if ( tc.DebugEnabled)
            {
                Tr.Debug(tc, "CreateQueueManager(name) : name = " + qmgrName);
                if (mqProperties_ != null)
				{
					Tr.Debug(tc, "CreateQueueManager(name) : mqProperties_ hastable is non-null. Count = " + mqProperties_.Count);
					IEnumerator hashEnumerator = mqProperties_.GetEnumerator();
					while(hashEnumerator.MoveNext()) 
					{
						DictionaryEntry de = (DictionaryEntry)hashEnumerator.Current;
						Tr.Debug(tc, "mqProperties_ element. key = " + de.Key + ", value = " + de.Value);
					}
				}
				else
				{
					Tr.Debug(tc, "CreateQueueManager(name) : mqProperties_ is null!");
				}
			}

			try 
			{
				qMgr = new MQSPIQueueManager( qmgrName, mqProperties_);
				// Any other non-OK completion code is only traced. The queue manager object is
				// still returned to the caller.
				if (qMgr.CompletionCode != MQC.MQCC_OK)
				{
					if ( tc.DebugEnabled ) Tr.Debug( tc, "CreateQueueManager(name) : CompletionCode is not MQCC_OK." );
					if ( tc.DebugEnabled ) Tr.Debug( tc, "CreateQueueManager(name) : CompletionCode: " + qMgr.CompletionCode + ", Reason: " + qMgr.ReasonName);

                    // Just check for the exception here, and do not throw an exception. Eliminate the error path.
                    if ((qMgr.CompletionCode == MQC.MQCC_WARNING) && (qMgr.ReasonCode == MQC.MQRC_SSL_ALREADY_INITIALIZED))
                    {
                        if ( isSessionHConn )
                        {
                            return qMgr;
                        }
                        else
                        {
                            if ( tc.DebugEnabled ) Tr.Debug( tc, "CreateQueueManager(name) : MQRC_SSL_ALREADY_INITIALIZED recieved." );
					        if ( tc.DebugEnabled ) Tr.Debug( tc, "CreateQueueManager(name) : Multiple SSL connections to the same queue manager in a single process are not allowed." );
                            throw XMSErrUtil.NewException( typeof( SecurityException ),
                            "SSL_ALREADY_INITIALIZED_CWSMQ0048",
                            new object[0], null, this, tc, null);
                        }
                    }
				}
				return qMgr;
			}
			catch (MQException mqe) 
			{
				if ( tc.DebugEnabled ) Tr.Debug( tc, "CreateQueueManager(name) : MQException occured" );
				if ( tc.DebugEnabled ) Tr.Exception( tc, mqe );
				XMSException xmse = null;
				// Known reason codes map to specific messages and exception types: not-authorized
				// and security errors become SecurityException. All other reasons use the generic
				// message, which carries the MQException and this method's name.
				int reason = mqe.ReasonCode;
				switch(reason)
				{
					case MQC.MQRC_Q_MGR_NOT_AVAILABLE :
						xmse = (XMSException) XMSErrUtil.NewException( typeof( XMSException ), "Q_MGR_NOT_AVAILABLE_CWSMQ0043", new object[0], mqe, this, tc, null);
						break;
					case MQC.MQRC_NOT_AUTHORIZED :
						xmse = (XMSException) XMSErrUtil.NewException( typeof( SecurityException ), "NOT_AUTHORIZED_CWSMQ0044", new object[0], mqe, this, tc, null);
						break;
					case MQC.MQRC_SECURITY_ERROR :
						xmse = (XMSException) XMSErrUtil.NewException( typeof( SecurityException ), "SECURITY_ERROR_CWSMQ0045", new object[0], mqe, this, tc, null);
						break;
					case MQC.MQRC_ENVIRONMENT_ERROR:
						xmse = (XMSException) XMSErrUtil.NewException( typeof( XMSException ), "ENVIRONMENT_ERROR_CWSMQ0046", new object[0], mqe, this, tc, null);
						break;
					default :
						xmse = (XMSException) XMSErrUtil.NewException( typeof( XMSException ), "EXCEPTION_RECEIVED_CWSMQ0006",
                                                                       new object[]{ mqe, "WmqConnection.CreateQueueManager" }, 
                                                                       mqe, this, tc, null );
						break;
				}
				// The MQException is always linked, so callers can read the original reason code.
				xmse.LinkedException = mqe;
				throw xmse;
			}
			finally
			{
				if( tc.EntryEnabled ) Tr.Exit( tc, "CreateQueueManager(name)" );
			}
		}

		/// <summary>
		/// Add a temporary destination.
		/// </summary>
		private void AddTemporaryQueue( WmqDestination tempDest, MQQueue tempQueue )
		{
			if( tc.EntryEnabled ) Tr.Entry( tc, "AddTemporaryDestination()" );
			lock( stateLock_ )
			{
				temporaryQueues.Add( tempDest, tempQueue );
			}
			if( tc.EntryEnabled ) Tr.Exit( tc, "AddTemporaryDestination()" );
		}

		/// <summary>
		/// Get the ID of the connection.
		/// </summary>
		internal string ConnectionID
		{
			get 
			{
				// The ID is built on first read and cached. Later reads do not touch the queue
				// manager again.
				if ( connectionID_ == null )
				{
                    connectionID_ = CreateUniqueID();
				}
				return connectionID_;
			}
		}

		/// <summary>
		/// Create a unique ID for the connection
		/// </summary>
		private string CreateUniqueID()
		{
			if( tc.EntryEnabled ) Tr.Entry( tc, "CreateUniqueID()" );
			string uid = null;
			try
			{
                // The connection ID comes from the queue manager. A put generates a fresh
                // MessageId, and the message is then got back by that ID so no message stays on
                // SYSTEM.JMS.REPORT.QUEUE. Neither call takes part in a unit of work, so any
                // uncommitted session work on the shared connection is left untouched.
                MQQueue tempQueue = initialQmgr_.AccessQueue( "SYSTEM.JMS.REPORT.QUEUE", MQC.MQOO_OUTPUT + MQC.MQOO_INPUT_SHARED );
				if ( tc.DebugEnabled ) Tr.Debug( tc, "CreateUniqueID() : Queue created" );
				MQMessage msg = new MQMessage( );
				MQPutMessageOptions pmo = new MQPutMessageOptions( );
				// The put must be outside syncpoint, so that it does not join the unit of work of
				// a session sharing this connection.
				pmo.Options |= MQC.MQPMO_NO_SYNCPOINT;
				// This clears the syncpoint bit so that the two bits never conflict in the
				// options value.
				pmo.Options &= ~MQC.MQPMO_SYNCPOINT;
				if ( tc.DebugEnabled ) Tr.Debug( tc, "CreateUniqueID() : About to put with pmo.Options = " + pmo.Options );
				tempQueue.Put( msg, pmo );
				if ( tc.DebugEnabled ) Tr.Debug( tc, "CreateUniqueID() : Put successful. Removing message. = " + pmo.Options );
				MQMessage putMsg = new MQMessage( );
				putMsg.MessageId = msg.MessageId;
				MQGetMessageOptions gmo = new MQGetMessageOptions( );
				gmo.Options = MQC.MQGMO_NO_SYNCPOINT;
				gmo.MatchOptions = MQC.MQMO_MATCH_MSG_ID;
				tempQueue.Get( putMsg, gmo );
				tempQueue.Close();
				// MQ message IDs are 24 bytes, so this gives a 48-character hex string.
				uid = WMQXMSUtil.BytesToHex( msg.MessageId );
				}
			catch( MQException me )
			{
				if ( tc.DebugEnabled ) Tr.Debug( tc, "CreateUniqueID() : Exception caught trying to create a unique Connection ID" );
				if ( tc.DebugEnabled ) Tr.Exception( tc, me );
				// If the queue cannot be opened or the put fails, a fixed fallback ID is used
				// instead of throwing. Every connection that fails here gets the same value.
				uid = "                                                ";
			}
			if ( tc.DebugEnabled ) Tr.Debug( tc, "CreateUniqueID() : id = " + uid );
			if( tc.EntryEnabled ) Tr.Exit( tc, "CreateUniqueID()" );
			return uid;
		}

		/// <summary>
		/// Get the connection mode.
		/// </summary>
		public int ConnectionMode
		{
			get
			{
				int returnValue;
				
				if( tc.EntryEnabled ) Tr.Entry( tc, "ConnectionMode.get()" );
				try
				{
					// Reading the mode on a closed connection throws.
					CheckClosed();
					lock( stateLock_ )
					{
						returnValue = properties_.GetIntProperty("XMSC_WMQ_CONNECTION_MODE");
					}
					return returnValue;
				}
				finally
				{
					if( tc.EntryEnabled ) Tr.Exit( tc, "ConnectionMode.get()" );
				}
			}
			set
			{
				if( tc.EntryEnabled ) Tr.Entry( tc, "ConnectionMode.set()" );
				try
				{       
					// The connection mode is fixed once the connection is made, so every set
					// throws NotSupportedException.
					throw XMSErrUtil.NewException(typeof(System.NotSupportedException),
														"CONNECTION_MODE_FIXED_CWSMQ0047",
														null, null, this, tc, null);
				}
				finally
				{
					if( tc.EntryEnabled ) Tr.Exit( tc, "ConnectionMode.set()" );
				}
			}
		}

		/// <summary>
		/// Gets the initial queue manager.
		/// </summary> 
		internal MQSPIQueueManager InitialQueueManager
		{
			get
			{
				if( tc.EntryEnabled ) Tr.Entry( tc, "InitialQueueManager.get()" );
				if ( tc.DebugEnabled ) Tr.Debug( tc, "InitialQueueManager.get() : InitialQueueManager name = " + this.initialQmgr_.Name );
				if( tc.EntryEnabled ) Tr.Exit( tc, "InitialQueueManager.get()" );
				return this.initialQmgr_;
			}
		}

	/// <summary>
	/// Get the temporary topic count.
	/// </summary>
	internal int TemporaryTopicCount
	{
		get
		{
			if( tc.EntryEnabled ) Tr.Entry( tc, "TemporaryTopicCount.get()" );
			if ( tc.DebugEnabled ) Tr.Debug( tc, "TemporaryTopicCount.get() : return = " + this.tempTopicCount_ );
			if( tc.EntryEnabled ) Tr.Exit( tc, "TemporaryTopicCount.get()" );
			return this.tempTopicCount_;
		}
		set
		{
			if( tc.EntryEnabled ) Tr.Entry( tc, "TemporaryTopicCount.set()" );
			if( tc.DebugEnabled ) Tr.Debug( tc, "TemporaryTopicCount.set() : new value = " + value );
			this.tempTopicCount_ = value;
			if( tc.EntryEnabled ) Tr.Exit( tc, "TemporaryTopicCount.set()" );
		}
	}

	/// <summary>
	/// Get the queue manager CCSID.
	/// </summary>
	internal int WmqCcsid
	{
		get
		{
			if( tc.EntryEnabled ) Tr.Entry( tc, "WmqCcsid.get()" );
			int ccsid = GetIntProperty( "CCSID" );
			if( tc.EntryEnabled ) Tr.Exit( tc, "WmqCcsid.get()" );
			return ccsid;
		}
	}
	
	/// <summary>
	/// get charsets.
	/// </summary>
	internal Encoding WmqCcsidAsEncoding
	{
		get
		{
			if( tc.EntryEnabled ) Tr.Entry( tc, "WmqCcsidAsEncoding.get()" );
			Encoding encoding = IBM.XMS.Client.WMQ.WmqCcsid.GetDotnetEncoding( this.WmqCcsid);
			if( tc.EntryEnabled ) Tr.Exit( tc, "WmqCcsidAsEncoding.get()" );
			return encoding;
		}
	}

	/// <summary>
	/// Gets the QueueManager CCSID.
	/// </summary>
	internal int WmqQmgrCcsid
	{
		get
		{
			if( tc.EntryEnabled ) Tr.Entry( tc, "WmqQmgrCcsid.get()" );
			int ccsid = GetIntProperty("XMSC_WMQ_QMGR_CCSID");
			if( tc.EntryEnabled ) Tr.Exit( tc, "WmqQmgrCcsid.get()" );
			return ccsid;
		}
	}
	
	/// <summary>
	/// Gets the charset of the QueueManager.
	/// </summary>
	internal Encoding WmqQmgrCcsidAsEncoding
	{
		get
		{
			if( tc.EntryEnabled ) Tr.Entry( tc, "WmqQmgrCcsidAsEncoding.get()" );
			Encoding encoding = IBM.XMS.Client.WMQ.WmqCcsid.GetDotnetEncoding(this.WmqQmgrCcsid);
			if( tc.EntryEnabled ) Tr.Exit( tc, "WmqQmgrCcsidAsEncoding.get()" );
			return encoding;
		}
	}

	/// <summary>
	/// Get the connection factory.
	/// </summary>
	internal WmqConnectionFactory ConnectionFactory
	{
		get
		{
			if( tc.EntryEnabled ) Tr.Entry( tc, "WmqConnectionFactory.get()" );
			if( tc.EntryEnabled ) Tr.Exit( tc, "WmqConnectionFactory.get()" );
			return factory_;
		}
	}

	/// <summary>
	/// Get the MQ properties.
	/// </summary>
	internal Hashtable MqProperties
	{
		get
		{
			if( tc.EntryEnabled ) Tr.Entry( tc, "MqProperties.get()" );
			if( tc.EntryEnabled ) Tr.Exit( tc, "MqProperties.get()" );
			return mqProperties_;
		}
	}

	/// <summary>
	/// Gets the name of the queue manager.
	/// </summary>
	internal string QueueManagerName
	{
		get
		{
			if( tc.EntryEnabled ) Tr.Entry( tc, "QueueManagerName.get()");
			string qmgrName = this.GetStringProperty( "XMSC_WMQ_QUEUE_MANAGER" );
			if( tc.EntryEnabled ) Tr.Exit( tc, "QueueManagerName.get()");
			return qmgrName;
		}
	}

	/// <summary>
	/// Get the FIQ property.
	/// </summary>
	internal int Fiq
	{
		get
		{
			if( tc.EntryEnabled ) Tr.Entry( tc, "Fiq.get()");
			int fiq = GetIntProperty( "failIfQuiesce" );
			if( tc.EntryEnabled ) Tr.Exit( tc, "Fiq.get()");
			return fiq;
		}
	}

	/// <summary>
	/// Get the WMQBrokerVersion property from the XMSC.
	/// </summary>
	internal int BrokerVersion
	{
		get
		{
			if( tc.EntryEnabled ) Tr.Entry( tc, "BrokerVersion.get()");
			int brokerVersion = GetIntProperty( "brokerVersion" );
			if( tc.EntryEnabled ) Tr.Exit( tc, "BrokerVersion.get()");
			return brokerVersion;
		}
	}

	/// <summary>
	/// Get the XMSC.WMQ_BROKER_CONTROLQ broker control queue name.
	/// </summary>
	internal string BrokerControlQueue
	{
		get
		{
			if( tc.EntryEnabled ) Tr.Entry( tc, "BrokerControlQueue.get()");
			string brokerControlQ = GetStringProperty( "XMSC_WMQ_BROKER_CONTROLQ" );
			if( tc.EntryEnabled ) Tr.Exit( tc, "BrokerControlQueue.get()");
			return brokerControlQ;
		}
	}

	/// <summary>
	/// Get the XMSC.WMQ_BROKER_QMGR property - broker queue manager name.
	/// </summary>
	internal string BrokerQueueManager
	{
		get
		{
			if( tc.EntryEnabled ) Tr.Entry( tc, "BrokerQueueManager.get()");
			string brokerQmgr = GetStringProperty( "XMSC_WMQ_BROKER_QMGR" );
			if( tc.EntryEnabled ) Tr.Exit( tc, "BrokerQueueManager.get()");
			return brokerQmgr;
		}
	}

	/// <summary>
	/// Get the XMSC.WMQ_BROKER_PUBQ_QMGR property - publish broker queue manager.
	/// </summary>
	internal string BrokerPublishQueueManager
	{
		get
		{
			if( tc.EntryEnabled ) Tr.Entry( tc, "BrokerPublishQueueManager.get()");
			string brokerPubQmgr = GetStringProperty( "XMSC_WMQ_BROKER_PUBQ_QMGR" );
			if( tc.EntryEnabled ) Tr.Exit( tc, "BrokerPublishQueueManager.get()");
			return brokerPubQmgr;
		}
	}

	/// <summary>
	/// Get Gte XMSC.WMQ_BROKER_PUBQ property - broker publish queue.
	/// </summary>
	internal string BrokerPublishQueue
	{
		get
		{
			if( tc.EntryEnabled ) Tr.Entry( tc, "BrokerPublishQueue.get()");
			string brokerPubQ = GetStringProperty( "XMSC_WMQ_BROKER_PUBQ" );
			if( tc.EntryEnabled ) Tr.Exit( tc, "BrokerPublishQueue.get()");
			return brokerPubQ;
		}
	}

	/// <summary>
	/// Get the XMSC.WMQ_BROKER_SUBQ property -broker non-durable subscriber queue.
	/// </summary>
	internal string BrokerNonDurableSubscriberQueue
	{
		get
		{
			if( tc.EntryEnabled ) Tr.Entry( tc, "BrokerNonDurableSubscriberQueue.get()");
			string brokerSubQ = GetStringProperty( "XMSC_WMQ_BROKER_SUBQ" );
			if( tc.EntryEnabled ) Tr.Exit( tc, "BrokerNonDurableSubscriberQueue.get()");
			return brokerSubQ;
		}
	}

	/// <summary>
	/// Get the XMSC.WMQ_BROKER_DUR_SUBQ propert -broker durable subscriber queue.
	/// </summary>
	internal string BrokerDurableSubscriberQueue
	{
		get
		{
			if( tc.EntryEnabled ) Tr.Entry( tc, "BrokerDurableSubscriberQueue.get()");
			string brokerDurSubQ = GetStringProperty( "XMSC_WMQ_BROKER_DUR_SUBQ" );
			if( tc.EntryEnabled ) Tr.Exit( tc, "BrokerDurableSubscriberQueue.get()");
			return brokerDurSubQ;
		}
	}

	/// <summary>
	/// Get the XMSC.WMQ_MESSAGE_SELECTION property - message selection type.
	/// </summary>
	internal int BrokerMessageSelection
	{
		get
		{
			if( tc.EntryEnabled ) Tr.Entry( tc, "BrokerMessageSelection.get()");
			int messageSelection = GetIntProperty("XMSC_WMQ_MESSAGE_SELECTION");
			if( tc.EntryEnabled ) Tr.Exit( tc, "BrokerMessageSelection.get()");
			return messageSelection;
		}
	}

	/// <summary>
	/// Get the XMSC.WMQ_PUB_ACK_INTERVAL property - publish acknowledge interval.
	/// </summary>
	internal int BrokerPublishAcknowledgeInterval
	{
		get
		{
			if( tc.EntryEnabled ) Tr.Entry( tc, "BrokerPublishAcknowledgeInterval.get()");
			int pubAckInterval = GetIntProperty( "XMSC_WMQ_PUB_ACK_INTERVAL" );
			if( tc.EntryEnabled ) Tr.Exit( tc, "BrokerPublishAcknowledgeInterval.get()");
			return pubAckInterval;
		}
	}

	/// <summary>
	/// Get the XMSC.WMQ_MSG_BATCH_SIZE property - asynchronous message batch size.
	/// </summary>
	internal int AsyncConsumerMessageBatchSize
	{
		get
		{
			if( tc.EntryEnabled ) Tr.Entry( tc, "AsyncConsumerMessageBatchSize.get()");
			int batchSize = GetIntProperty( "XMSC_WMQ_MSG_BATCH_SIZE");
			if( tc.EntryEnabled ) Tr.Exit( tc, "AsyncConsumerMessageBatchSize.get()");
			return batchSize;
		}
	}

	/// <summary>
	/// Getthe XMSC.WMQ_POLLING_INTERVAL property - asynchronous consumer polling interval in ms.
	/// </summary>
	internal int AsyncConsumerPollingInterval
	{
		get
		{
			if( tc.EntryEnabled ) Tr.Entry( tc, "AsyncConsumerPollingInterval.get()");
			int pollingInterval = GetIntProperty( "XMSC_WMQ_POLLING_INTERVAL" );
			if( tc.EntryEnabled ) Tr.Exit( tc, "AsyncConsumerPollingInterval.get()");
			return pollingInterval;
		}
	}

	}
}
