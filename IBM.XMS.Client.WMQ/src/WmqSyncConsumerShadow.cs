using System;
using System.Collections;
using IBM.WMQ.Nmqi;
using IBM.WMQ;
using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Provider;
namespace IBM.XMS.Client.WMQ
{
	/// <summary>
	/// Synchronous consumer that gets messages with MQGET, waits in bounded steps and records gets
	/// that happen under syncpoint with the session.
	/// </summary>
	internal class WmqSyncConsumerShadow : WmqConsumerShadow
	{
		/// <summary>
		/// Trace
		/// </summary>
		private static readonly TraceComponent tc = Tr.Register(typeof(WmqSyncConsumerShadow), "WMQClient", "IBM.XMS.NLS.CWSMQMessages");

		/// <summary>
		/// Wait Interval for polling chunk
		/// </summary>
		private const int CHUNKTIME = 5000;

		/// <summary>
		/// Consumer's session object
		/// </summary>
		private WmqSession session = null;

		/// <summary>
		/// 
 		/// Standard Constructor for sync consumer shadow
		/// </summary>
		/// <param name="session"> Session object </param>
		/// <param name="destination"> Destination from which to receieve </param>
		/// <param name="selector"> Message selector string </param>
		/// <param name="nolocal"> No Local flag </param>
		/// <param name="subscriptionName"> Subscription Name if any </param>
		public WmqSyncConsumerShadow(XmsPropertyContext xmsProps, WmqSession session, WmqDestination destination, String selector, bool nolocal, String subscriptionName)
						: this(xmsProps, session, destination, selector, nolocal, subscriptionName, null)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "WmqSyncConsumerShadow_ctor()");

			if (tc.EntryEnabled)
				Tr.Exit(tc, "WmqSyncConsumerShadow_ctor()");
		}

		/// <summary>
		/// 
 		/// Standard Constructor for sync consumer shadow
		/// </summary>
		/// <param name="session"> Session object </param>
		/// <param name="destination"> Destination from which to receieve </param>
		/// <param name="selector"> Message selector string </param>
		/// <param name="nolocal"> No Local flag </param>
		/// <param name="subscriptionName"> Subscription Name if any </param>
		/// <param name="subID"> For non durable sub, MQ return 24 bytes subscription id to identify the
		/// subscription. In case of MQConsumer.ReceiveInternal uses browse cursor
		/// to go through all the messages matching the given selector. A message ws
		/// acknoeledged only if both subid and selector matches a message. In normal
		/// case selector alone has to be matched for a message to be acknolwedged
		/// as with durable subscriptions
		/// </param>
		public WmqSyncConsumerShadow(XmsPropertyContext xmsProps, WmqSession session, WmqDestination destination, String selector, bool nolocal, String subscriptionName, byte[] subID)
						: base(xmsProps, session, destination, selector, nolocal, subscriptionName, subID)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "WmqSyncConsumerShadow_ctor()");

			this.session = session;

			if (tc.EntryEnabled)
				Tr.Exit(tc, "WmqSyncConsumerShadow_ctor()");
		}

		/// <summary>
		/// 
		/// override the intialization routine
		/// </summary>
		internal override void Initialize()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Initialize()");

			base.Initialize();

			if (tc.EntryEnabled)
				Tr.Exit(tc, "Initialize()");

		}

		/// <summary>
		/// Provider level non asynchronous receive function </summary>
		/// <param name="timeOut">  </param>
		/// <returns> ProviderMessage </returns>
		internal override ProviderMessage ReceiveInternal(long timeOut)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ReceiveInternal(long)", timeOut);

			ProviderMessage providerMsg = null;
			MQGetMessageOptions gmo = null;

			if (timeOut != -1)
			{
				// Negative timeouts other than -1 are rejected. The upper bound can never be true
				// for a long.
				if (timeOut > long.MaxValue || timeOut < 0)
				{
					XMSException xmse = (XMSException)XMSErrUtils.NewException(typeof(IllegalStateException), "XMSWMQ1067", new object[] {timeOut}, null, null);
					throw xmse;
				}
			}

			//Check to see if is a synchronous
			bool isSync = timeOut == 0 ? true : false;
			long thisWaitTime = 0;
			long maxWaitTime = 0;
			bool haveBegunToWait = false;
			bool isInfinitelyWaiting = false;

			do
			{
				if (isSync)
				{
					// A timeout of 0 and a timeout of -1 both end up doing a get that does not
					// wait.
					thisWaitTime = -1;
				}
				else
				{ // This is a blocking or time bound receive
					if (haveBegunToWait)
					{
						// We must work out how long is left of our waiting
						thisWaitTime = Math.Max((maxWaitTime - System.DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond), 0);

						// have we exceeded the maximum wait
						if (thisWaitTime == 0)
						{
							// should return null now as we have timed out
							isInfinitelyWaiting = true;
						}
					}
					else
					{
						// first time around, we only wait for the right
						// amount of the time and NOT the CHUNKTIME
						thisWaitTime = Math.Max(timeOut, 0);
						// maxWaitTime is an absolute deadline in milliseconds. For example, if now
						// is 1000 ms and timeOut is 3000, the deadline is 4000; on a later pass at
						// 2500 ms the remaining wait is 1500.
						maxWaitTime = (System.DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond) + timeOut;
					}
				}

				try
				{
					// get the standard GMO for the consumer

					gmo = ComputeGMO((int)thisWaitTime);

					if (nolocal)
					{
						bool done = false;
						do
						{ //discard message that where produced from same connection if nodeliveryflag
							// The get is repeated inside the same try block, so each local message
							// that is thrown away uses the same GMO and wait time again.
							providerMsg = GetMsg(gmo, -1, true);
							//JMS_IBM_ConnectionID is the header which holds's connectionID from which the message is coming
							string ourConnectionId = session.GetConnection().ConnectionId;
							string remoteConnectionId = null;
							if (providerMsg != null)
							{
								remoteConnectionId=providerMsg.GetStringProperty("JMS_IBM_ConnectionID");
							}
							// A null message gives a null remoteConnectionId, which never equals
							// our ID, so the loop ends instead of spinning.
							if (!ourConnectionId.Equals(remoteConnectionId))
							{ //no match
								done = true;
							}
							else
							{
								if (tc.EntryEnabled)
									Tr.Debug(tc, "WmqSyncConsumerShadow_ReceiveInternal, noLocal Message disgarded as ConnectionID matched our ConnectioID");
							}
						} while (!done);
					}
					else
					{
						providerMsg = GetMsg(gmo, -1, true);
					}
				}

				catch (XMSException we)
				{
					if (tc.DebugEnabled)
						Tr.Exception(tc, we);

					// Reason 2107 is the one SetRunning sends through spiNotify to interrupt a
					// wait. The code retries until the deadline has passed, and once
					// isInfinitelyWaiting is set it returns null.
					if (reason == 2107 && compCode != 0)
					{
						// This is a bit fiddly but the only way to do a blocking WAIT
						haveBegunToWait = true;
						if (!isInfinitelyWaiting)
						{
							continue; // This loops the do... while(true) loop - Hurrah!
						}
						else
						{
                            if (tc.EntryEnabled)
                                Tr.Exit(tc, "ReceiveInternal(long)");

							return null;
						}
					}
					else
					{
						if (reason == MQC.MQRC_NO_MSG_AVAILABLE)
						{
							if (tc.EntryEnabled)
								Tr.Exit(tc, "ReceiveInternal(long)", timeOut);

							// A browser needs "no message available" (2033) to come back as an
							// exception so that its enumeration can stop. An ordinary consumer
							// just gets null.
							if (this is WmqSyncBrowserShadow)
							{
								throw we;
							}
							else
							{
								return null;
							}
						}
						else
						{
							// If we get anything else we have an exception to pass on up
							if (tc.EntryEnabled)
								Tr.Exit(tc, "ReceiveInternal(long)");

							throw we;
						}
					}
				}
			} while (providerMsg == null && IsRunning());

			// The loop also ends when the consumer stops running; in that case null is returned
			// without any syncpoint bookkeeping.
			if (!IsRunning() && providerMsg == null)
			{
				// This is the expected action but we have been closed
				// therefore we must return now as we have nothing to return


				if (tc.EntryEnabled)
					Tr.Exit(tc, "ReceiveInternal(long)", timeOut);

				return null;
			}
			else
			{
				// We have a message so we must deal with any syncpointing
				if ((providerMsg != null) && ((gmo.Options & MQC.MQGMO_NO_SYNCPOINT) != MQC.MQGMO_NO_SYNCPOINT))
				{
					// The get is recorded with the session unless MQGMO_NO_SYNCPOINT is set, and it is also
					// recorded for a non-persistent message unless MQGMO_SYNCPOINT_IF_PERSISTENT is set too. This
					// tells the session there is work to commit or roll back.
					if ((providerMsg.JMSDeliveryMode != DeliveryMode.NonPersistent) || ((gmo.Options & MQC.MQGMO_SYNCPOINT_IF_PERSISTENT) != MQC.MQGMO_SYNCPOINT_IF_PERSISTENT))
					{
						session.OperationPerformed(Operation.GET, true);
					}
				}
			}

			if (tc.EntryEnabled)
				Tr.Exit(tc, "ReceiveInternal(long)");

			return providerMsg;
		}

		/// <summary>
		/// This routine should not be used as this synchConsumerShadow does not
		/// support asynchronous mode
		/// </summary>
		internal override ProviderMessageListener MessageListener
		{
			set
			{
				if (tc.EntryEnabled)
					Tr.Entry(tc, "MessageListener_get");
				if (tc.EntryEnabled)
					Tr.Exit(tc, "MessageListener_get");

			}
		}
		/// <summary>
		/// JMS recv receives the specific message given a message token        ///
		/// </summary>
		/// <param name="token">  </param>
		///  <param name="msgLength">                </param>
		/// <returns> ProviderMessage </returns>
		private ProviderMessage Receive(byte[] token, int msgLength)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Receive(byte[] , int)");

			// NOTE that the timeout value should not be the one
			// from the consumer( even though it is specified
			// in arg) but taken from the message GMO options
			// note that the wait is a min value only
			ProviderMessage providerMsg = null;

			// The wait interval is 0 and the wait bit is cleared below, so this get returns at
			// once; it selects exactly one message through the token match.
			MQGetMessageOptions gmo = ComputeGMO(0);
			gmo.MatchOptions = MQC.MQMO_MATCH_MSG_TOKEN;
			gmo.MsgToken = token;

			// GMO version should be get message write version
			gmo.Version = 3;

			int options = gmo.Options;

			// Make sure we remove the wait option for synchronous GET's
			options &= ~MQC.MQGMO_WAIT;
			gmo.Options = options;

			providerMsg = GetMsg(gmo, msgLength, false);

			if ((providerMsg != null) && ((gmo.Options & MQC.MQGMO_NO_SYNCPOINT) != MQC.MQGMO_NO_SYNCPOINT))
			{

				if ((providerMsg.JMSDeliveryMode != DeliveryMode.NonPersistent) || ((gmo.Options & MQC.MQGMO_SYNCPOINT_IF_PERSISTENT) != MQC.MQGMO_SYNCPOINT_IF_PERSISTENT))
				{
					session.OperationPerformed(Operation.GET, true);
				}
			}

			if (tc.EntryEnabled)
				Tr.Exit(tc, "Receive(byte[] , int)");

			return providerMsg;
		}

		/// <summary>
		/// internal api to close the sync consumer
		/// </summary>
		public override void CloseInternal()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "CloseInternal()");

			// If it is a topic - it needs to be closed
			if (destination.IsTopic)
			{
				mq.MQCLOSE(hconn, phsub, 0, out compCode, out reason);
				WmqMessageConsumer.CheckNmqiCallSuccess("XMSWMQ0025", destination.Name, "XMSC_DESTINATION_NAME", compCode, reason, env, "XN004009", helper.GetConnection(), hconn);
			}

			// in any case - close the queue if it is open
			if (phobj.HOBJ.Handle != -1)
			{
				// A handle of -1 means the queue is not open, so it is not closed again.
				mq.MQCLOSE(hconn, phobj, 0, out compCode, out reason);
			}

			if (tc.EntryEnabled)
				Tr.Exit(tc, "CloseInternal()");
		}

		/// <summary>
		/// 
 		/// Override the set running method to register that there are no more messages
 		/// to be delivered.
		/// </summary>
		/// <param name="running"> boolean new running; </param>
		internal override void SetRunning(bool running)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "SetRunning(Boolean)");

			base.SetRunning(running);

			// When the consumer stops, a 2107 notification is sent to the connection so that a
			// blocked MQGET wakes up, and the receive loop then checks IsRunning.
			if (!running)
			{
				LpiNotifyDetails lnd = env.NewLpiNotifyDetails();
				lnd.ConnectionId = helper.ConnectionIdBytes;
				lnd.Version = 1;
				lnd.Reason = 2107;

				Hconn hconn = null;
				// The managed path keeps the Hconn on the helper; other implementations get it
				// from the connection.
				if (mq is ManagedNmqiMQ)
				{
					hconn = helper.Hconn;
				}
				else
				{
					hconn = helper.GetConnection().GetHconn();
				}
				{
					int[] compCode = new int[1];
					int[] reason = new int[1];
					int noofbuf = 1;
					((NmqiSP)mq).spiNotify(hconn, ref noofbuf, lnd, out compCode[0], out reason[0]);
					// Only a failure that is not the expected 2107 is reported; an "impossible"
					// reason writes an FFST, and any other reason is only traced.
					if (reason[0] != 2107 && compCode[0] != 0)
					{
						if (WmqReason.IsImpossibleReason(compCode[0], reason[0]))
						{
							Hashtable debugDataTable = new Hashtable();
							debugDataTable.Add("Running", running);
							debugDataTable.Add("Reason", reason[0]);
							debugDataTable.Add("Compcode", compCode[0]);
							debugDataTable.Add("hconn", this.hconn);
							IBM.XMS.Util.FFDCFilter.WriteFFST("WmqSyncConsumerShadow_SetRunning(Boolean)", "XN00T001", null, new object[] {debugDataTable});

						}
						else
						{
							if (tc.DebugEnabled)
							{
								Tr.Debug(tc, "WmqSyncConsumerShadow_SetRunning(Boolean)");
								Tr.Debug(tc, "Method: spiNotify");
								Tr.Debug(tc, "CompCode: " + compCode[0]);
								Tr.Debug(tc, "Reason: " + reason[0]);
							}
						}
					}
				}
			}
			if (tc.EntryEnabled)
				Tr.Exit(tc, "SetRunning(Boolean)", running);
		}
	}
	/// <summary>
	/// End of class WmqSyncConsumerShadow
	/// </summary>
}
