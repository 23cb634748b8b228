using System;
using System.Threading;
using IBM.XMS.Util;
using IBM.XMS.Provider;

namespace IBM.XMS.Client.Impl
{
	public class XmsMessageConsumerImpl : XmsPropertyContextImpl, IMessageConsumer {
		private static readonly TraceComponent tc = Tr.Register(typeof(XmsMessageConsumerImpl), "XmsClientImpl", "IBM.XMS.NLS.CWSMQMessages");

		private IDestination destination_;
		private string selector_;
		private bool noLocal_;
		protected ProviderMessageConsumer providerConsumer_;
		private MessageListener messageListener_;

		internal XmsSessionImpl session_;

		protected internal Object active_ = new Object();
		protected internal Boolean closed_;
		private Boolean receiveInProgress = false;

		internal State state_;
		internal int sessionAckMode_;
		internal Object sessionSyncLock_;

		internal XmsMessageConsumerImpl(XmsSessionImpl session, IDestination dest, String selector, Boolean noLocal)
			: base(session.Properties, true) {
				if (tc.EntryEnabled)
					Tr.Entry(tc, "XmsMessageConsumerImpl(session,dest,selector,noLocal)");

				state_ = new State(State.STARTED);
				destination_ = dest;
				selector_ = selector;
				noLocal_ = noLocal;

				session_ = session;

				try {
				sessionSyncLock_ = session.SessionSyncLock;
				sessionAckMode_ = (int)session.AcknowledgeMode;

				// Set a few default properties
				this.SetIntProperty(XMSC.DELIVERY_MODE, XMSC.DELIVERY_PERSISTENT);
				// Copies noLocal into the property context so it can be read there along with the
				// default persistent delivery mode.
				this.SetBooleanProperty(XMSC.XMSC_NOLOCAL, noLocal);

				// The new consumer starts in the same started or stopped state as its session.
				if (session.State == State.STARTED)
          Start();
        else
          Stop();
				} finally {
					if (tc.EntryEnabled)
						Tr.Exit(tc, "XmsMessageConsumerImpl(session,dest,selector,noLocal)");
				}
		}

		public virtual MessageListener MessageListener
		{
			get
			{
				if (tc.EntryEnabled)
					Tr.Entry(tc, "MessageListener.get_()");

				try
				{
				state_.CheckNotClosed("XMSCC0032");
				} finally {
				if (tc.EntryEnabled)
						Tr.Exit(tc, "MessageListener.get_()");
				}

				return messageListener_;
			}
			set
			{
				if (tc.EntryEnabled)
					Tr.Entry(tc, "MessageListener.set_()");

				try
				{
				state_.CheckNotClosed("XMSCC0032");

				// Must check that the Consumer has not been neatly closed
				// within the Consumer.close() call and disposed within its
				// finally clause
				if (closed_)
				{
						Close();
						state_.CheckNotClosed("XMSCC0032");
				}
				else
				{
					// the closed_ Consumer flag, will not detect a SessionClosedException
					// Therefore, we must check the MessageListener property for null, and
					// only access the Session SyncLock, within this Consumer's Lock,
					// if the Session has not been Closed.
					bool lockHeld = false;

						// Clearing the listener detaches the provider listener at once. It then
						// moves this consumer to the session's synchronous list, so Receive can be
						// used again.
						if (value == null)
						{
							//Must forcibly remove the ProviderMessageListener. 
							providerConsumer_.MessageListener = null;
							messageListener_ = null;
							try {
								// The session sync lock is taken only when the session is not
								// async. In async mode registration runs without it.
								if(!session_.IsAsync){
									Monitor.Enter(sessionSyncLock_);
									lockHeld = true;
								}
								//Need to add it into the synchronous consumer list
								session_.RegisterSyncConsumer(this);
							}
							finally {
								if(lockHeld){
									Monitor.Exit(sessionSyncLock_);
								}
							}
							return;
						}

					// Create a new provider message listener
						try {
							if(!session_.IsAsync){
								Monitor.Enter(sessionSyncLock_);
								lockHeld = true;
							}
							// The provider listener is attached before messageListener_ and the
							// async registration are set. Under the sync lock, no delivery can run
							// between these steps.
							ProviderMessageListener providerListener = new XmsProviderMessageListener(this, value);
							providerConsumer_.MessageListener = providerListener;
							messageListener_ = value;
							session_.RegisterAsyncConsumer(this);
						}
						finally {
							if(lockHeld){
								Monitor.Exit(sessionSyncLock_);
							}
						}
					}
				} finally {
						if (tc.EntryEnabled)
							Tr.Exit(tc, "MessageListener.set_()");
				}
			}
		}

		public virtual string MessageSelector
		{
			get
			{
				state_.CheckNotClosed("XMSCC0032");

				if (tc.DebugEnabled)
						Tr.Debug(tc, "MessageSelected_get", selector_);

				return selector_;
			}
		}

		public virtual ProviderMessageConsumer ProviderConsumer
		{
			get
			{
				if (tc.DebugEnabled)
						Tr.Debug(tc, "ProviderConsumer.get", providerConsumer_);

				return providerConsumer_;
			}
			set
			{
				if (tc.DebugEnabled)
						Tr.Debug(tc, "ProviderConsumer.get", value);

				providerConsumer_ = value;
			}
		}

		public virtual bool NoLocal
		{
			get
			{
				state_.CheckNotClosed("XMSCC0032");

				if (tc.DebugEnabled)
						Tr.Debug(tc, "NoLocal_get", noLocal_);

				return noLocal_;
			}
		}

		// set if a message listener is set.
		// determines whether Close may be called from the listener thread.
		public bool MessageListenerSet
		{
			get { return messageListenerSet; }
			set { messageListenerSet = value; }
		}
		internal volatile bool messageListenerSet = false;

		public virtual void Close()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Close()");

			bool doStarted = false;

      try
      {
        // make sure not on the message listener thread
				if ( object.ReferenceEquals(Thread.CurrentThread, session_.messageListenerThread_) && 
         this.MessageListenerSet )
        {
					throw XMSErrUtils.NewException(typeof(XMSException), 
						"XMSCC3033",
						new Object[] { System.Threading.Thread.CurrentThread.ManagedThreadId ,(session_.messageListenerThread_.ManagedThreadId)}, null, null);
        }
			// Stops delivery before anything else, so the provider consumer can hand out no more
			// messages while shutdown proceeds.
			StopUnconditional();

        // if async. 
        if (session_.IsAsync)
        {
          int readAheadAllowed = 0;
          int readAheadClosePolicy = 0;
          try {
						if (tc.DebugEnabled)
							Tr.Debug(tc, "PMR86769756000 - Fix for null ref expn during Consumer.Close");

						readAheadAllowed = destination_.GetIntProperty("readAheadAllowed");
            readAheadClosePolicy = destination_.GetIntProperty("readAheadClosePolicy");
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "PMR86769756000 - ReadAhead value = " + readAheadAllowed);
              Tr.Debug(tc, "PMR86769756000 - ReadAhead Close policy = " + readAheadClosePolicy);
            }
					} catch (Exception e) {
						if (tc.DebugEnabled)
							Tr.Exception(tc, e);
            // On provider version 6 or lower, a failure reading the read-ahead properties is
            // swallowed and both values stay 0. On later versions it is rethrown and Close aborts.
            if(session_.GetProviderVersion() <= 6){
              if (tc.DebugEnabled) {
                Tr.Debug(tc, "PMR86769756000 - Provider version is 6");
                Tr.Debug(tc, "PMR86769756000 - Ignoring the exception as this due to some properties being invalid incase of v6 leg");
              }
            }
            else {
              //Exception in v7 leg also most likely due to
              //Stop Unconditional being called which has reset the PCF buffer
              if (tc.DebugEnabled) {
                Tr.Debug(tc, "PMR86769756000 - Provider version is 6");
                Tr.Debug(tc, "PMR86769756000 - Not ignoring the exception as this happened in v7 leg");
              }
              throw e;
            }
					}

          // Unless read-ahead is off (1) together with close policy 2, the session is stopped
          // normally so messages already read ahead can go back before this consumer goes away.
          // doStarted records that this method made the stop, so the finally block restarts only
          // what it stopped.
          if (readAheadAllowed != 1 || readAheadClosePolicy != 2)
          {
            // PMO 4713 PMR 22365,015,000
            // There is read ahead in the consumer so we must stop (not unconditionally) the session if it started to allow any
            // read ahead messages to be returned to the broker in case they were only for this consumer.
            doStarted = (session_.State == XMSC.SESSION_STARTED);
            session_.Stop();
          }           
        }

        // We use a five stage shutdown...
        // 1. unblock any stopped receive() methods
        // 2. await callback().         We must not remove the Provider listener.
        // 3. Allow the message listener finish
        // 4. Note the fact that this consumer is closed
        // 5. Drain any remaining messages in the session. <-- This could be interrupted by a stopped rcv().

        // Step 3 - flush all CallBack threads...
        // if this thread == invoked thread, fails fast.
        try
        {
          // Acquiring and at once releasing acts as a barrier. It returns only after any callback
          // currently holding the delivery lock has finished.
          session_.AsyncDeliveryLock.Acquire();
        }
        finally
        {
          session_.AsyncDeliveryLock.Release();
        }

        try
        {
        //Arrest the session, so no new messages arrive following a MessageConsumer.Stop(), whilst destroying this consumer.
        lock (sessionSyncLock_)
          {

            // The session lock is taken before the state lock. Other paths that take both must use
            // the same order.
            lock (state_)
            {
              // If we've already been closed then just drop out
              if (state_.Close())
                return;

              // Not yet closed, so make this official...
              ((XmsDestinationImpl)destination_).DecrementUseCount();

              // Step 5 - wait for any async-dispatched receive to complete...
              //   When a session is stopped for a synchronous receive no notify will be occur, so we sleep between checks...
              int retryCount = 4;
              // Polls every 500 ms. The first four extra passes only wait, about 2.5 s in all.
              // After that, each pass issues StopUnconditional again to break a receive blocked in
              // the provider, until receiveInProgress clears.
              while (receiveInProgress)
              {
                System.Threading.Thread.Sleep(500);
                if (receiveInProgress && retryCount > 0)
                {
                  retryCount--;
                  continue;
                }
                else if (receiveInProgress)
                {
                  if (tc.DebugEnabled)
                    Tr.Debug(tc, "Re-issuing StopunConditional, to break the MQGET...");
                  this.StopUnconditional();
                }
              } // while

              // Step 6 - now we can safely remove the providerListener from the PMC
              lock (active_)
              {
                // The provider consumer is closed under active_, the same lock
                // ReceiveInboundMessage holds, so it is never closed in the middle of a receive.
                if (!closed_ && providerConsumer_ != null)
                  providerConsumer_.Close(); // Close the provider message consumer...
              }
            }
            session_.RemoveConsumer(this);
          }
        }
      finally
      { // make sure this is done. 
				// if ASYNC && was started
          if (session_.State == XMSC.SESSION_STOPPED )
            {
              // The session is restarted only if this Close stopped it and it is still stopped. A
              // session the user had stopped stays stopped.
              if (doStarted)
                session_.Start();
            }            
      }
			} finally {
			if (tc.EntryEnabled)
				Tr.Exit(tc, "Close()");
			}
		}

		public virtual IMessage Receive()
		{
			IMessage msg;

			if (tc.EntryEnabled)
				Tr.Entry(tc, "Receive()");

			try
			{
			// Will throw an XMSException if Session has a message listener.
			CheckSynchronousUsage("Receive");
			state_.CheckNotClosed("XMSCC0032");

			// Check to see if the User has stopped the Session.
			while (XMSC.SESSION_STOPPED == session_.State)
			{
				try
				{
					// Waits at most 500 ms at a time. Waking is left to the session state change,
					// and a missed pulse costs at most one interval.
					lock (state_)
						System.Threading.Monitor.Wait(state_, 500);
				}
				catch (ThreadInterruptedException e)
				{
					if (tc.DebugEnabled)
						Tr.Exception(tc, e);
				}
			} // while session.state 

			// After the wait only started or closed remain, and a closed session gives null
			// instead of an exception.
			if (XMSC.SESSION_CLOSED == session_.State)
			{
					// User has closed the Session on a different thread, so return null
					return null;
			}

			// Receive the message
			msg = ReceiveInboundMessage(0);
			} finally {
			if (tc.EntryEnabled)
				Tr.Exit(tc, "Receive()");
			}

			return msg;
		}

		public virtual IMessage Receive(long millis)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Receive(millis)");

			try
			{
			if (0 == millis)
			{
				return Receive();
			}

			// Will throw an XMSException if Session has a message listener.
			CheckSynchronousUsage("Receive");
			state_.CheckNotClosed("XMSCC0032");

			// Zero is handled above as wait forever, so only negative values reach this check.
			if (0 > millis)
			{
				throw XMSErrUtils.NewException(typeof(XMSException),
				"XMSCC0107",
				new Object[] { millis },
				null, null);
			}

			// Check to see if the User has stopped the Session.
			if (XMSC.SESSION_STOPPED == session_.State)
			{
				// Get the Current time and calculate the end time
				DateTime currentTimeOfDay = DateTime.Now;
				// The end time is taken from the time of day only. A wait that crosses midnight
				// compares against an end that is past 24 hours.
				TimeSpan endTimeOfDay = currentTimeOfDay.TimeOfDay;
				// Converts milliseconds to TimeSpan ticks (100 ns each), so it works out to millis
				// * 10000. For example, 250 ms gives 250 * 1000000 / 100 = 2,500,000 ticks. Very
				// large millis values overflow the multiplication before the divide.
				long newMillis = (millis * 1000000L) / 100L;
				TimeSpan millisTimeOfDay = new TimeSpan(newMillis);
				endTimeOfDay = endTimeOfDay.Add(millisTimeOfDay);

				currentTimeOfDay = DateTime.Now;
				TimeSpan waitTimeOfDay = currentTimeOfDay.TimeOfDay;

				// Wait until the timeout or Session changes state to started or closed
				while (XMSC.SESSION_STOPPED == session_.State && waitTimeOfDay < endTimeOfDay)
				{
					try
					{
						lock (state_)
							System.Threading.Monitor.Wait(state_, endTimeOfDay.Subtract(waitTimeOfDay));
					}
					catch (ThreadInterruptedException e)
					{
						if (tc.DebugEnabled)
							Tr.Exception(tc, e);
					}

					currentTimeOfDay = DateTime.Now;
					waitTimeOfDay = currentTimeOfDay.TimeOfDay;
				} // while

				// Now recalc the timeout for receiving, to prevent a double timeout
				if (XMSC.SESSION_STARTED == session_.State)
				{
					// Passes on only the part of the timeout the stopped wait did not use, so the
					// caller never waits twice the requested time. For example, if the end is
					// 10:00:05.000 and it is now 10:00:03.800, then 1200 ms remain. Math.Max keeps
					// the result from going negative.
					millis = Math.Max(0, Convert.ToInt64(endTimeOfDay.TotalMilliseconds - waitTimeOfDay.TotalMilliseconds));
				}
				else if (XMSC.SESSION_STOPPED == session_.State)
				{
					// Timeout has expired & session is not started, so return a null message
					return null;
				}

				// A zero here means the whole timeout was spent waiting for Start. It cannot reach
				// ReceiveInboundMessage, where 0 would mean wait forever.
				if (millis == 0)
				{
					if (tc.DebugEnabled)
							Tr.Info(tc, "receive(long)", "timeout has expired, so returning null");

					return null;
				}
			} // if SESSION_STOPPED

			// Check to see if the session has closed, for any reason
			if (XMSC.SESSION_CLOSED == session_.State)
			{
				// User has closed the Session on a different thread, so return null
				return null;
			}

			// Receive the message
			return ReceiveInboundMessage(millis);
			} finally {
				if (tc.EntryEnabled)
					Tr.Exit(tc, "Receive( millis)");
			}
		}

		public virtual IMessage ReceiveNoWait()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "ReceiveNoWait()");

			// Will throw an XMSException if Session has a message listener.
			CheckSynchronousUsage("ReceiveNoWait");
			state_.CheckNotClosed("XMSCC0032");

			try
			{
			// Check to see if the User has stopped the Session.
			if (XMSC.SESSION_STARTED != session_.State)
			{
				// A stopped session returns null at once instead of waiting for Start.
				return null;
			}

			// Receive the message
			return ReceiveInboundMessage(-1);
			} finally {
				if (tc.EntryEnabled)
					Tr.Exit(tc, "ReceiveNoWait()");
			}
		}

		internal void EmergencyClose()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "EmergencyClose()");

			try
			{
			try
			{
				if (providerConsumer_ != null)
					providerConsumer_.Close();
			}
			catch (XMSException xmsE)
			{
				if (tc.DebugEnabled)
					Tr.Exception(tc, xmsE);
			}
			} finally {
			if (tc.EntryEnabled)
				Tr.Exit(tc, "EmergencyClose()");

			// Runs in finally, so the consumer is marked closed and the provider reference dropped
			// even if the provider Close throws something other than XMSException.
			providerConsumer_ = null;
			closed_ = true;
			}
		}

		/* Internal Methods */

		protected internal virtual void Start()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Start()");
			try
			{
				if (providerConsumer_ != null)
				{
					lock (state_)
					{
						if (!closed_)
						{
							state_.SetState(State.STARTED);
							// Wakes a receive waiting on state_ so it can see the session state
							// again without waiting out its interval.
							Monitor.Pulse(state_);
							providerConsumer_.Start(false);
						}
					}
				}
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "Start()");
			}
		}

		protected internal virtual void Stop()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Stop()");

			try
			{
			// Checked before taking the lock, so stopping an already closed consumer does nothing.
			if ( !closed_ && ! state_.Closed )
			{
					lock (state_)
				{
						StopUnconditional();
				}
			}
			} finally {
			if (tc.EntryEnabled)
				Tr.Exit(tc, "Stop()");
			}
		}

		private void StopUnconditional()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "StopUnconditional()");

			// A closed state is never turned back to stopped, but the provider consumer is still
			// stopped.
			if (!state_.Closed)
			{
				state_.SetState(State.STOPPED);
			}

			if (providerConsumer_ != null)
			{
				providerConsumer_.Stop(); // Stop the provider message consumer...
			}

			if (tc.EntryEnabled)
				Tr.Exit(tc, "StopUnconditional()");
		}

		private void CheckSynchronousUsage(String method)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "CheckSynchronousUsage(method)");

			try
			{
			session_.CheckSynchronousUsage(method);

			// A MessageConsumer that has a MessageListener set cannot have its synchronous receive()
			// methods called. Need to check and throw an XMSException if such a state exists.
			if (session_.MessageListener != null)
			{
				throw XMSErrUtils.NewException(typeof(XMSException),
				"XMSCC0033",
				new Object[] { method },
				null,
				null);
			}
			} finally {
			if (tc.EntryEnabled)
				Tr.Exit(tc, "CheckSynchronousUsage(method)");
			}
		}

		private void RemoveProviderConsumer()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "RemoveProviderConsumer()");

			try
			{
			if (providerConsumer_ != null)
			{
				providerConsumer_.Stop();
					providerConsumer_.MessageListener = null;

					// The provider consumer is restarted only if the session is running. Otherwise
					// it stays stopped until the session starts.
					if (session_.State == XMSC.SESSION_STARTED)
				{
					providerConsumer_.Start(false);
				}
			}
			} finally {
			if (tc.EntryEnabled)
				Tr.Exit(tc, "RemoveProviderConsumer()");
			}
		}

		private IMessage ReceiveInboundMessage(long timeout)
		{
			// Set before taking active_ so Close can see that a receive is pending even while this
			// thread waits for the lock. The finally block always clears it.
			receiveInProgress = true;

			if (tc.EntryEnabled)
				Tr.Entry(tc, "ReceiveInboundMessage(timeout)");

			try
			{
				ProviderMessage providerMessage = null;
				IMessage message = null;
				lock (active_)
				{
					// Check to see if the receive is allowed
					// Check the consumer is not closed/stopped and the PMC is not null
					if (state_.GetState() == State.STOPPED || state_.Closed)
					{
						return null;
					}
					providerMessage = providerConsumer_.Receive(timeout);
					if (providerMessage != null)
						message = XmsMessageImpl.InboundXmsInstance(providerMessage, session_, session_.ConnectionTypeName);
					else
						message = null;
					bool toBeAcked = false;
					if (null != message)
						{
							toBeAcked = false;
							// Sends false on every delivered message. When the receive returns
							// null, the session is not notified.
							session_.NotifyMessageConsumed(toBeAcked);
						}
						return message;
				}
			}
			catch (Exception e) {
				if (tc.DebugEnabled)
					Tr.Exception(tc, e);
				throw e;
			}
			finally
			{
				receiveInProgress = false;
				if (tc.EntryEnabled)
					Tr.Exit(tc, "ReceiveInboundMessage(timeout)");
			}
		}

		public void Dispose()
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "Dispose()");

			try
			{
			// Dispose is just Close, so disposing from the listener thread throws in the same way.
			Close();
			}
			finally
			{
			if (tc.EntryEnabled)
				Tr.Exit(tc, "Dispose()");
			}
		}

		public void HandlePoisonMessage(IMessage message)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "HandlePoisonMessage(IMessage)");
			try
			{
				// The message must be an XmsMessageImpl. Any other type fails the cast and is
				// reported as a PoisonMessageException.
				providerConsumer_.HandlePoisonMessage(((XmsMessageImpl)message).ProviderMessage);
			}
			catch ( PoisonMessageException )
			{
				// Rethrown as it is, so a poison error from the provider is not wrapped twice.
				throw;
			}
			catch (Exception e) 
			{
        PoisonMessageException exc = (PoisonMessageException)XMSErrUtils.NewException(typeof(PoisonMessageException),
          "XMSCC0092",
          new Object[] { e },
          e,
          null);
				
				if(tc.DebugEnabled)
					Tr.Exception(tc, exc);
				throw exc;
			}
			finally
			{
				if (tc.EntryEnabled)
					Tr.Exit(tc, "HandlePoisonMessage(IMessage)");
			}
		}
	}
}
