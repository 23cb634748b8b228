/*
 * Implements a messaging session on top of an MQ queue manager connection. The constructor fixes
 * the transaction and acknowledgement mode, obtains a queue manager handle and asks it for its
 * name, group name and dead-letter queue. The factory methods then hand this session to the
 * consumers, producers and browsers they build. A Stopped/Started/Closed state guarded by
 * stateLock_ lets delivery threads block until Start and wakes them on every change.
 * Publish/subscribe support is set up lazily on first topic or durable use, which opens a shared
 * reply queue and paces broker acknowledgements by publish count and elapsed time. Close settles
 * pending work by mode before disconnecting.
 */
namespace IBM.XMS.WMQ  
{
    using IBM.WMQ;
    using IBM.XMS;
    using IBM.XMS.Util;
    using IBM.XMS.Provider;
    using System;
    using System.Collections;
    using System.Threading;

    /// <summary>
    /// Sealed provider session that takes its property storage from WmqPropertyContext and fulfils
    /// the ProviderSession contract. Each instance removes itself from its WmqConnection's session
    /// list when it is disposed.
    /// </summary>
    sealed class WmqSession : WmqPropertyContext, ProviderSession
    {
        //------------------------------------------------------------------------------
        // Constructors
        //------------------------------------------------------------------------------

        //--------------------------------------------------------------------------
        // Method: Session.ctor
        //--------------------------------------------------------------------------
        internal WmqSession(WmqConnection conn, MQSPIQueueManager qm,
                            XmsPropertyContext propertyContext)
            : base(propertyContext)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ctor()");

            // Both settings are read once here and kept in readonly fields, so later changes to
            // the property context do not alter this session's mode.
            bool isTransacted = propertyContext.GetBooleanProperty("XMSC_TRANSACTED");
            int ackMode       = propertyContext.GetIntProperty("XMSC_ACKNOWLEDGE_MODE");

            if (tc.DebugEnabled)
            {
                // Only the null-ness of the connection and handle is traced, never their contents.
                Tr.Debug(tc, "ctor() : conn = " + (conn != null ? "<non-null>" : "<null>") +
                             ", qm = " + (qm != null ? "<non-null>" : "<null>"));
                Tr.Debug(tc, "ctor() : transacted = " + isTransacted +
                             ", ackMode = " + ackMode);
            }

            conn_ = conn;
            transacted_ = isTransacted;

            // A transacted session always runs in SessionTransacted mode, and the
            // XMSC_ACKNOWLEDGE_MODE value read above is then ignored. Otherwise Enum.ToObject
            // converts the integer without checking that it names a defined AcknowledgeMode
            // member.
            if (transacted_)
            {
                ackMode_ = AcknowledgeMode.SessionTransacted;
            }
            else
            {
                ackMode_ = (AcknowledgeMode)Enum.ToObject(typeof(AcknowledgeMode), ackMode);
            }

            // A handle supplied by the caller is reused; with none, the connection creates a fresh
            // one. In either case queueManager_ can still be null. That is why every inquiry below
            // is guarded and why later operations call CheckNonNullQueueManager. Dispose
            // disconnects the handle only when it is not the connection's InitialQueueManager.
            if (qm != null)
            {
                queueManager_ = qm;
            }
            else
            {
                queueManager_ = conn_.CreateQueueManager();
            }

            // The fail-if-quiescing setting is copied from the connection. A value of exactly 1
            // makes SetUpPubSub add the FAIL_IF_QUIESCING option when it opens the reply queue and
            // when it reads broker responses.
            fiq_ = conn_.Fiq;

            if (tc.DebugEnabled)
                Tr.Debug(tc, "ctor() : Resolving QMName");

            if (queueManager_ != null)
            {
                try
                {
                    // Inquire fills charAttrs with the name in the queue manager's character set,
                    // sized to the fixed name length. It is therefore decoded with the matching
                    // encoding and trimmed of padding. intAttrs is required by the call but holds
                    // nothing used here.
                    int[] selectors = new int[]{MQC.MQCA_Q_MGR_NAME};
                    int[] intAttrs = new int[1];
                    byte[] charAttrs = new byte[MQC.MQ_Q_MGR_NAME_LENGTH];

                    queueManager_.Inquire(selectors, intAttrs, charAttrs);
                    resolvedQmName_ = Connection.WmqQmgrCcsidAsEncoding.GetString(charAttrs).Trim();
                }
                catch (Exception)
                {
                    // Inquire failed, fall back to the initial queue manager's name.
                    resolvedQmName_ = Connection.InitialQueueManager.Name;
                }
            }
            else
            {
                // Without a handle, the name comes from the connection's configured
                // QueueManagerName; if that is also null, resolvedQmName_ stays null.
                if (conn_.QueueManagerName != null)
                    resolvedQmName_ = conn_.QueueManagerName;
            }

            if (tc.DebugEnabled)
                Tr.Debug(tc, "ctor() : Resolved QMName = " + resolvedQmName_);

            //-----------------------------------------
            // Resolve the QSG name now that we are connected.
            if (tc.DebugEnabled)
                Tr.Debug(tc, "ctor() : Resolving QSGName");

            if (queueManager_ != null)
            {
                try
                {
                    // The queue-sharing group name is inquired the same way. Any exception from
                    // this inquiry is swallowed and leaves resolvedQSGName_ null, so construction
                    // does not fail.
                    int[] selectors = new int[]{MQC.MQCA_QSG_NAME};
                    int[] intAttrs = new int[1];
                    byte[] charAttrs = new byte[4];

                    queueManager_.Inquire(selectors, intAttrs, charAttrs);
                    resolvedQSGName_ = Connection.WmqQmgrCcsidAsEncoding.GetString(charAttrs).Trim();
                }
                catch (Exception)
                {
                    // Inquire failed, assume not in group.
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "ctor() : Setting QSGName to null");
                    resolvedQSGName_ = null;
                }
            }
            else
            {
                resolvedQSGName_ = null;
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "ctor() : No qmgr, setting QSGName to null");
            }
            if (tc.DebugEnabled)
                Tr.Debug(tc, "ctor() : Resolved QSGName = " + resolvedQSGName_);

            // -------------------------------------
            // Get the queue manager's dead letter queue name.

            if (queueManager_ != null)
            try
            {
                // The dead-letter queue name is inquired in the same way, and the whole try/catch
                // runs only when a handle exists. An all-blank answer trims to empty and leaves
                // deadLetterQueue_ null. Only MQException is caught here, so any other exception
                // escapes the constructor, unlike the two inquiries above, which catch every
                // exception.
                int[] selectors = new int[1]{MQC.MQCA_DEAD_LETTER_Q_NAME};
                int[] intAttrs = new int[1];
                byte[] charAttrs = new byte[MQC.MQ_Q_NAME_LENGTH];
                queueManager_.Inquire(selectors, intAttrs, charAttrs);
                String dlq = Connection.WmqQmgrCcsidAsEncoding.GetString(charAttrs).Trim();
                if (tc.DebugEnabled)
                    Tr.Debug(tc,"ctor() : returned from inquire, dlq = '" + dlq + "'");
                if (dlq != String.Empty)
                {
                    // Use it as the default dead letter queue
                    deadLetterQueue_ = dlq;
                }
            }
            catch (IBM.WMQ.MQException mqe)
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc,"ctor() : qm.Inquire threw " + mqe);
            }
            if (tc.EntryEnabled)
                Tr.Exit(tc, "ctor()");

        } // ctor

        //--------------------------------------------------------------------------
        // Method: Session.Finalize
        //--------------------------------------------------------------------------
        ~WmqSession()
        {
            // The finalizer passes false, so the close logic runs without suppressing
            // finalization. Close and Dispose pass true and suppress it. Because Dispose(bool)
            // skips its work once the state is Closed, a later finalizer pass does nothing
            // further.
            Dispose(false);
        }


        //------------------------------------------------------------------------------
        // Interface ProviderSession
        //------------------------------------------------------------------------------

        //--------------------------------------------------------------------------
        // Method: Session.createConsumer
        // Purpose: Create a Message Consumer for this Session.
        // Parameters: ProviderDestination, selector, noLocal
        //--------------------------------------------------------------------------
        public ProviderMessageConsumer CreateConsumer(
            ProviderDestination dest, string selector, bool noLocal, XmsPropertyContext propContext)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CreateConsumer(Destination, Selector, noLocal,propContext)");
            // Every session factory that builds a consumer, producer or browser first requires a
            // queue manager handle and throws IllegalStateException when there is none.
            CheckNonNullQueueManager();

            // Only WmqDestination instances are accepted. A null or foreign destination raises a
            // consumer-create failure whose message names the destination, or <null>.
            if (dest == null || !(dest is WmqDestination))
                ThrowConsumerCreateFailed(dest);

            // The first consumer on a topic triggers pub/sub setup with cleanup started, and
            // PubSubSetup keeps later topic consumers from repeating it. Consumers on queues never
            // set up pub/sub.
            if (dest.IsTopic && !PubSubSetup)
                SetUpPubSub(true);

            // The consumer receives this session so it can use the session's queue manager, state
            // and syncpoint. The selector and noLocal flag are passed through without checks.
            ProviderMessageConsumer pmc = new WmqMessageConsumer(dest, this, selector, noLocal, propContext);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "CreateConsumer(Destination, Selector, noLocal)");
            return pmc;
        } // createConsumer


        //--------------------------------------------------------------------------
        // Method: Session.createProducer
        // Purpose: Create a Message Producer for this Session.
        // Parameters: ProviderDestination dest
        //--------------------------------------------------------------------------
        public ProviderMessageProducer CreateProducer(ProviderDestination dest, XmsPropertyContext propContext)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CreateProducer(Destination)");
            CheckNonNullQueueManager();

            // Unlike CreateConsumer, a null destination is accepted here and passed to the
            // producer. Only a non-null destination of another provider type is rejected.
            if (dest != null && !(dest is WmqDestination))
                ThrowProducerCreateFailed(dest);

            ProviderMessageProducer pmp = new WmqMessageProducer(dest, this, propContext);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "CreateProducer(Destination)");
            return pmp;
        } // createProducer

        //--------------------------------------------------------------------------
        // Method: Session.createQueueBrowser
        // Purpose: Create a Queue Browser for this Session.
        // Parameter: ProviderDestination queue - queue parameter must not be null.
        //--------------------------------------------------------------------------
        public ProviderQueueBrowser CreateBrowser(ProviderDestination queue, string selector, XmsPropertyContext propContext)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CreateBrowser(Destination, Selector)");

            CheckNonNullQueueManager();

            // A browser needs a queue, so a null or non-queue destination fails as an invalid
            // destination name. The browser is built with the session's own
            // xmsPropertyContextInstance_, not the propContext argument.
            if (queue == null || !queue.IsQueue)
                ThrowDestNameInvalid(queue);

            ProviderQueueBrowser pqb =
                new WmqQueueBrowser(queue, selector, this, xmsPropertyContextInstance_);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "CreateBrowser(Destination, Selector)");
            return pqb;
        } // createBrowser

        //--------------------------------------------------------------------------
        // Method: Session.createTemporaryDestination
        // Purpose: Create a ProviderDestination for this session.
        // Parameters: destType, properties
        //--------------------------------------------------------------------------
        public ProviderDestination CreateTemporaryDestination(int destType, XmsPropertyContext propertyContext)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CreateTemporaryDestination(destType,propertyContext)");

            // Creation is delegated entirely to the connection, so no closed-state or queue
            // manager check is made at this level.
            ProviderDestination tempDest =
                conn_.CreateTemporaryDestination(destType, propertyContext);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "CreateTemporaryDestination(destType,propertyContext)");
            return tempDest;
        } // createTemporaryDestination

        /// <summary>
        /// Does nothing for any reference, including null.
        /// </summary>
        public void LoadMessageReference(ProviderMessageReference messageReference)
        {
            // no-op
        }

        /// <summary>
        /// Returns null on every call; the trace calls are its only effect.
        /// </summary>
        public string CreateMessageID()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CreateMessageID");

            if (tc.EntryEnabled)
                Tr.Exit(tc, "CreateMessageID");
            return null;
        }

        /// <summary>
        /// Returns null whatever flattened reference or destination is given.
        /// </summary>
        public ProviderMessageReference RecreateMessageReference(byte[] flatMR, ProviderDestination destination)
        {
            return null;
        }

        /// <summary>
        /// Likewise returns null for any input.
        /// </summary>
        public string GetDestinationURI(byte[] flatMR)
        {
            return null;
        }

        #region Implementation of ProviderSession interface methods that deal with durable subscribers

        public void DeleteDurableSubscriber(String subName)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "DeleteDurableSubscriber(" + subName + ")");
            try
            {
                // When pub/sub has never been set up there is no subscription engine, and the call
                // returns without deleting anything. Otherwise the engine performs the unsubscribe
                // for this session. Any exception is traced and rethrown to the caller.
                if (subscriptionEngine_ != null)
                    subscriptionEngine_.DurableUnsubscribe(this, subName);
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled)
                    Tr.Exception(tc, e);
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "DeleteDurableSubscriber(" + subName + ") via exception");
                throw e;
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "DeleteDurableSubscriber(" + subName + ")");
        }

        public ProviderMessageConsumer CreateDurableSubscriber(ProviderDestination dest,
                                             String subscription,
                                             String selector,
                                             bool noLocal,
                                             XmsPropertyContext propertyContext)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CreateDurableSubscriber(Destination, Subscription, Selector, noLocal)");
            CheckNonNullQueueManager();
            // Durable subscriptions are refused for a null destination and for temporary topics.
            // Next, a subscription name that is null, empty or only whitespace is rejected; Trim
            // makes a name of blanks count as empty.
            if (dest == null || (dest.IsTemporary && dest.IsTopic))
            {
                ThrowDestNameInvalid(dest);
            }

            // Validate subscription.
            if (subscription == null || subscription.Trim() == "")
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "CreateDurableSubscriber(Destination, Subscription, Selector, noLocal) : subscription is null or empty");
                ThrowSubNameInvalid();
            }

            // Durable subscribers always need pub/sub, whatever the destination type, so setup
            // runs here if no earlier topic consumer has done it.
            if (!PubSubSetup)
                SetUpPubSub(true);

            // The true argument marks the consumer durable. The subscription name is the key that
            // DeleteDurableSubscriber later takes to remove it.
            ProviderMessageConsumer pmc =
                new WmqMessageConsumer(dest, this, subscription, selector, noLocal, true, propertyContext);

            if (tc.EntryEnabled)
                Tr.Exit(tc, "CreateDurableSubscriber(Destination, Subscription, Selector, noLocal)");
            return pmc;
        }

        #endregion


        #region Server Session Interaction Methods: Commit(), Rollback()

        //--------------------------------------------------------------------------
        // Method: WmqSession.Commit
        //--------------------------------------------------------------------------
        public void Commit(bool fromOnMessage)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Commit()");

            try
            {
                // Commit and Rollback forward to the queue manager syncpoint calls below. The
                // fromOnMessage flag does not change what they do, and each finally block only
                // balances the entry trace.
                CommitTransaction();
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Commit()");
            }
        }

        //--------------------------------------------------------------------------
        // Method: WmqSession.Rollback
        //--------------------------------------------------------------------------
        public void Rollback(bool fromOnMessage)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Rollback()");

            try
            {
                RollbackTransaction();
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Rollback()");
            }
        }

        #endregion Server Session Interaction Methods: Commit(), Rollback()


        #region App-Driven Session Interaction Methods: acknowledge(),
        //          Start(), Stop(), runAsync()
        //--------------------------------------------------------------------------
        // Method: _AcknowledgeInternal
        //--------------------------------------------------------------------------
        internal void _AcknowledgeInternal()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "_AcknowledgeInternal");

            // Acknowledgement has no meaning in a transacted session, so this throws before any
            // other check.
            if (transacted_) ThrowSessionTransacted();
            
            // Synchronous and onMessage behavior is different. Checking getAckMode()
            // no matter will throw exception if the connection is closed. This is not correct
            if (!CallingFromOnMessage() && IsClosed)
            {
                // When the call runs on the listener thread the closed state is not checked, so an
                // acknowledgement from onMessage proceeds even after the session has been marked
                // closed.
                ThrowSessionClosed();
            }

            CheckNonNullQueueManager();

            try
            {
                // commit will commit any gets so far, therefore it will acknowledge previous
                // messages obtained from this session
                CommitTransaction();

                // After a successful commit, a ClientAcknowledge session records that nothing
                // awaits commit. If the commit throws, this step is skipped and the exception is
                // traced and rethrown.
                if (ackMode_ == AcknowledgeMode.ClientAcknowledge)
                {
                    CommitRequired = false;
                }
            }
            catch (Exception e)
            {
                //We rethrow the exception at this point.
                if (tc.DebugEnabled)
                    Tr.Exception(tc, e);
                throw e;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "_AcknowledgeInternal");
            }
        } // _acknowledgeInternal


        internal bool CallingFromOnMessage()
        {
            try
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "CallingFromOnMessage()");
                bool isCallFromOnMessage;
                // The helper is read under asyncHelperLock_ so it cannot be created or replaced
                // during the check. With no async helper there is no listener thread, and the
                // answer is false.
                lock (asyncHelperLock_)
                {
                    isCallFromOnMessage = asyncHelper_ != null &&
                        asyncHelper_.CallingFromOnMessage();
                }
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "CallingFromOnMessage() : return value = " + isCallFromOnMessage);
                return isCallFromOnMessage;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "CallingFromOnMessage()");
            }
        }

        //--------------------------------------------------------------------------
        // Method: Session.Start
        //--------------------------------------------------------------------------
        public void Start()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Start()");

            // Starting a closed session is an error. The exit trace is written before the throw
            // because ThrowSessionClosed never returns. Setting State below pulses stateLock_,
            // which releases threads blocked in either WaitForSessionToStart method.
            if (IsClosed)
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Start via Exception. Session is Closed.");
                ThrowSessionClosed();
            }

            // This might cause subsequent delivery on a listener thread.
            State = WmqSessionState.Started;

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Start()");
        } // Session.Start()

        //--------------------------------------------------------------------------
        // Method: Session.Stop
        //--------------------------------------------------------------------------
        public void Stop()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Stop()");

            // Stopping a closed session throws, just as Start does. The state changes first, so
            // threads reading State see Stopped before the async helper is told to re-evaluate its
            // services. With no helper there are no listeners to halt.
            if (IsClosed)
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Stop via Exception. Session is Closed.");
                ThrowSessionClosed();
            }

            // Stop ASAP.
            State = WmqSessionState.Stopped;
            if (asyncHelper_ != null) 
            {
                // Let asyncHelper_ know directive has changed. MonitorThread for
                // WmqAsync object will stop deliveries.
                asyncHelper_.ControlAsyncServices();
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Stop()");
        } // Session.Stop()


        internal void WaitForSessionToStartForEver()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "WaitForSessionToStartForEver()");

            // Blocks the caller while the session is Stopped. Each wait is capped at five seconds
            // and the loop re-reads State afterwards, so a change whose pulse this thread misses
            // is still seen within that time. An interrupt during the wait becomes a
            // session-closed exception that carries the ThreadInterruptedException.
            if (State != WmqSessionState.Started)
            {
                while (State == WmqSessionState.Stopped)
                {
                    lock (stateLock_)
                    {
                        try
                        {
                            // Wait until state has changed to STARTED or STOPPED
                            Monitor.Wait(stateLock_, 5000);
                        }
                        catch (ThreadInterruptedException iex)
                        {
                            if (tc.EntryEnabled)
                                Tr.Exit(tc, "WaitForSessionToStartForEver() via Exception");
                            throw TraceSessionClosed(iex);
                        }
                    }
                }
            }

            // Started returns normally and Closed throws. A session that was already Closed on
            // entry skips the loop and arrives here directly.
            if (State == WmqSessionState.Started)
            {
                // SUCCESS
                return;
            }
            // Pass through the wait loop.
            else if (State == WmqSessionState.Closed)
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "WaitForSessionToStartForEver() : Session is closed, throwing exception.");
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "WaitForSessionToStartForEver() via Exception");
                throw TraceSessionClosed(null);
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "WaitForSessionToStartForEver()");
        } // WaitForSessionToStart()


        internal long WaitForSessionToStart(long timeout)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "WaitForSessionToStart(timeout)");

            // All times are in milliseconds. The deadline is fixed once as the start time plus
            // timeout; for example, a timeout of 10000 at time T gives maxTime T+10000. A timeout
            // of zero or less makes the loop condition false at once.
            long timeLeft = 0;
            long currentTime = Time.CurrentTimeMillis();
            long maxTime = currentTime + timeout;
            long time = currentTime;

            if (State != WmqSessionState.Started)
            {
                // Each pass waits only for the time remaining and then re-reads the clock; a pulse
                // from the State setter ends a wait early. With timeout 10000 and a Start after
                // 3000 ms, the first wait ends early, time becomes T+3000, and the loop exits
                // because State is no longer Stopped.
                while (State == WmqSessionState.Stopped && time < maxTime)
                {
                    lock (stateLock_)
                    {
                        try
                        {
                            // Wait until state has changed to STARTED or STOPPED.
                            long waitTime = maxTime - time;
                            Monitor.Wait(stateLock_, TimeSpan.FromMilliseconds(waitTime));
                        }
                        catch (ThreadInterruptedException iex)
                        {
                            if (tc.EntryEnabled)
                                Tr.Exit(tc, "WaitForSessionToStart(timeout) via Exception");
                            throw TraceSessionClosed(iex);
                        }
                    }
                    time = Time.CurrentTimeMillis();
                }
            }

            // Session must be started or stopped now - or we ran out of time.
            if (State == WmqSessionState.Started)
            {
                // The remaining budget is returned so the caller can continue its own wait. In the
                // example, 10000 minus 3000 returns 7000. A session already Started on entry
                // returns the full timeout, and Math.Max turns a negative timeout into 0.
                timeLeft = Math.Max(0, maxTime-time);
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "WaitForSessionToStart(timeout) : timeLeft = " + timeLeft);
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "WaitForSessionToStart(timeout)");
                return timeLeft;
            }
            else if (State == WmqSessionState.Stopped)
            {
                // Still Stopped means the deadline passed. The method returns 0 rather than
                // throwing, which is the same value a start exactly at the deadline would give.
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "WaitForSessionToStart(timeout) : We ran out of time. Returning zero");
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "WaitForSessionToStart(timeout)");
                return 0L; // We ran out of time
            }
            else 
            {
                // Pass through the wait loop.
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "WaitForSessionToStart(timeout) : Session is closed, throwing exception.");
                // Any state other than Started or Stopped, such as Closed, ends the wait with a
                // session-closed exception.
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "WaitForSessionToStart(timeout) via Exception");
                throw TraceSessionClosed(null);
            }

        } // WaitForSessionToStart( long timeout)


        internal void RemoveAsynchronousListener(WmqMessageConsumer c)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "RemoveAsynchronousListener()");
            // Removal only forwards to an existing helper. If no listener was ever added there is
            // nothing to remove, and the call is only traced. The helper is not shut down here
            // even if it ends up with no consumers.
            if (asyncHelper_ != null)
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "RemoveAsynchronousListener() : Removing consumer " + c);
                asyncHelper_.RemoveAsyncConsumer(c);
            }
            else if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "RemoveAsynchronousListener() :  asyncHelper_ is null, cannot remove consumer.");
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "RemoveAsynchronousListener()");
        }
        internal void AddAsynchronousListener(WmqMessageConsumer c)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "AddAsynchronousListener()");

            // The whole sequence runs under asyncHelperLock_. Consumers added concurrently
            // therefore share one lazily created helper, and its thread is started only on a
            // transition into the Started state.
            lock (asyncHelperLock_)
            {
                if (asyncHelper_ == null)
                {
                    // Lazy instantiate this object.
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "AddAsynchronousListener() : Lazy initializing new async helper");
                    WmqAsynchronous newHelper = new WmqAsynchronous(this);
                    asyncHelper_ = newHelper;
                }

                asyncHelper_.AddAsyncConsumer(c);

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "AddAsynchronousListener() : asyncHelper_ state = " + asyncHelper_.State);

                // Only a helper not yet Started has its thread started; further consumers on a
                // running helper are simply added to its list. The helper's state is set to
                // Started before its thread is started.
                if (asyncHelper_.State != WmqAsyncState.Started)
                {
                    // Many consumers can be added without changing the state off "STARTED".
                    // Don't change the state in this case - just start the thread.
                    asyncHelper_.State = WmqAsyncState.Started;

                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "AddAsynchronousListener() : asyncHelper_.AsyncThread state = " +
                                     asyncHelper_.AsyncThread.Instance.ThreadState.ToString());
                    asyncHelper_.AsyncThread.Start();
                }
            } // lock

            if (tc.EntryEnabled)
                Tr.Exit(tc, "AddAsynchronousListener()");
        } // AddAsynchronousListener()
        #endregion App-Driven Session Interaction Methods: acknowledge(),
        //          Start(), Stop(), runAsync()

        //--------------------------------------------------------------------------
        // Method: Session.setUpPubSub
        //--------------------------------------------------------------------------
        internal void SetUpPubSub(bool startCleanup)
        {
            // Don't redo it.
            if (!pubsubSetup_)
            {
                // Set up fields from default values.
                // These fields will be set up by the broker as necessary.
                brokerInfo_.ControlQ = Connection.BrokerControlQueue;
                // On first setup, the connection's broker queue names, queue manager names and
                // version are copied into brokerInfo_. The stream queue begins as the same queue
                // as the broker publish queue.
                brokerInfo_.StreamQ = Connection.BrokerPublishQueue;
                brokerInfo_.BrokerPublishQueueName = Connection.BrokerPublishQueue;
                brokerInfo_.BrokerPublishQueueManagerName = Connection.BrokerPublishQueueManager;
                brokerInfo_.QMName = Connection.BrokerQueueManager;
                brokerInfo_.BrokerVersion = Connection.BrokerVersion;
                brokerInfo_.NonDurableSubscriberQueueName = Connection.BrokerNonDurableSubscriberQueue;
                brokerInfo_.DurableSubscriberQueueName = Connection.BrokerDurableSubscriberQueue;

                responseInterval_ = Connection.BrokerPublishAcknowledgeInterval;
                // Integer division halves the acknowledge interval to give the check interval. An
                // interval of 25 gives checkInterval_ 12, and an interval of 1 gives 0, which
                // makes the count test in CheckForResponse pass whenever a request is outstanding.
                checkInterval_ = responseInterval_ / 2;

                // open the shared reply queue
                int options = MQC.MQOO_INPUT_AS_Q_DEF;

                // Set fail if quiesced
                if (fiq_ == 1)
                {
                    // The open options are combined as flag bits, and FAIL_IF_QUIESCING is OR-ed
                    // in only when the session's fiq setting is exactly 1.
                    options = options | MQC.MQOO_FAIL_IF_QUIESCING;
                }

                try
                {
                    // The shared report queue is opened for input so GetBrokerResponse can read
                    // broker replies from it. If opening it, creating the engine or starting
                    // cleanup throws an MQException, it is rethrown as an XMSException. The method
                    // then exits before pubsubSetup_ is set and before the get options are built,
                    // so a later call retries the whole setup.
                    replyQ_ = queueManager_.AccessQueue("SYSTEM.JMS.REPORT.QUEUE", options);

                    // The engine and the session name are created only when absent, so repeated
                    // setup attempts reuse them.
                    if (subscriptionEngine_ == null)
                        subscriptionEngine_ = new WmqSubscriptionEngine(this);
                    if (sessionName_ == null)
                        subscriptionEngine_.CreateSessionName(this);
                    if (startCleanup)
                        subscriptionEngine_.StartCleanup();
                }
                catch (MQException mqe)
                {
                    ThrowExceptionReceived(new object[]{mqe, "WmqSession.SetupPubSub"}, mqe, null);
                }

                // Create broker response get message option object
                brokerReponseGmo_ = new MQGetMessageOptions();
                // Broker replies are read with a wait. From command level 700, message properties
                // are forced into an MQRFH2 header. Because Options was just set to MQGMO_WAIT
                // alone, adding the flag has the same effect as OR-ing it.
                brokerReponseGmo_.Options = MQC.MQGMO_WAIT;
                if (queueManager_.CommandLevel >= MQC.MQCMDL_LEVEL_700)
                {
                    brokerReponseGmo_.Options += MQC.MQGMO_PROPERTIES_FORCE_MQRFH2;
                }
                // The default wait is brokerTimeout_ milliseconds. GetBrokerResponse shortens it
                // on each call, and its finally block puts this value back.
                brokerReponseGmo_.WaitInterval = brokerTimeout_;

                // Set fail if quiesced
                if (fiq_ == 1)
                {
                    brokerReponseGmo_.Options = brokerReponseGmo_.Options | MQC.MQGMO_FAIL_IF_QUIESCING;
                }
            } // if( !pubsubSetup_)
            else
            {
                // Ensure it is created - primarily for dealing with closed cases.
                if (subscriptionEngine_ == null)
                    subscriptionEngine_ = new WmqSubscriptionEngine(this);
                if (sessionName_ == null)
                    subscriptionEngine_.CreateSessionName(this);
                if (startCleanup)
                    subscriptionEngine_.StartCleanup();
            }
            // Reached only when neither branch threw. On the repeat path the reply queue and get
            // options are not reopened; only the engine, the session name and, optionally, cleanup
            // are re-ensured.
            pubsubSetup_ = true;
        } // SetupPubSub()


        #region RequestResponse() methods



        //--------------------------------------------------------------------------
        // Method: Session.RequestResponse
        //--------------------------------------------------------------------------
        internal bool RequestResponse()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "RequestResponse()");
            try
            {
                // Called on each publish. The counter is bumped first, and a response is asked for
                // only when none is outstanding (responseRequested_), none is deferred to commit
                // (responseOnCommit_), and the count has reached responseInterval_. With an
                // interval of 3 and nothing outstanding, the third call returns true, and
                // ResponseRequested then resets the count to 0.
                publishCount_++;
                
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "RequestResponse() : Publish count is " + publishCount_);
                
                // Checking this flag isn't necessary as long
                //    as publishCount_ is less than responseInterval_
                if (!responseRequested_ && !responseOnCommit_)
                {
                    if (publishCount_ >= responseInterval_)
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "RequestResponse() : returning true");
                        return true;
                    }
                }
                
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "RequestResponse() : returning false");
                return false;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "RequestResponse()");
            }
        } // RequestResponse()

        //--------------------------------------------------------------------------
        // Method: Session.ResponseRequested
        //--------------------------------------------------------------------------
        internal void ResponseRequested(long putTime, byte[] correlId)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ResponseRequested()");

            // A non-transacted session records the put time so GetBrokerResponse and
            // CheckForResponse can measure elapsed time. In a transacted session the response is
            // flagged for commit instead, and the put time is left unchanged.
            if (!transacted_)
            {
                responseRequested_ = true;
                responsePutTime_ = putTime;
            }
            else
            {
                responseOnCommit_ = true;
            }

            // Copy the metadata correlId into the responseCorrelId_ object
            correlId.CopyTo(responseCorrelId_, 0);

            // Now ensure the responseCorrelId_ has a null terminator
            for (int i = correlId.Length ; i < responseCorrelId_.Length ; i++)
            {
                // Bytes after the copied ID are zeroed, so copying 20 bytes into a 24-byte buffer
                // leaves four zero bytes and nothing of an earlier, longer ID. A correlId longer
                // than the buffer makes CopyTo throw before this loop.
                responseCorrelId_[i] = (byte)0;
            }

            if (tc.DebugEnabled)
                Tr.Debug(tc, "ResponseRequested() : Setting the response CorrelationID to " + System.Text.Encoding.UTF8.GetString(responseCorrelId_));


            // Resetting the count restarts the RequestResponse interval from this publish.
            publishCount_ = 0;

            if (tc.EntryEnabled)
                Tr.Exit(tc, "ResponseRequested()");
        } // ResponseRequested()

        //--------------------------------------------------------------------------
        // Method: Session.CheckForResponse
        //--------------------------------------------------------------------------
        internal bool CheckForResponse
        {
            // The default value of checkInterval is 1/2 responseInterval.

            get
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "CheckForResponse()");

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "CheckForResponse() : Publish count = " + publishCount_ +
                                 ", checkInterval = " + checkInterval_);

                try
                {
                    // True only while a response is outstanding and either checkInterval_ more
                    // publishes have happened since the request, or more than MIN_CLEANUP_TIME
                    // milliseconds have passed since its put. A response deferred to commit
                    // through responseOnCommit_ never makes this true.
                    if (responseRequested_)
                    {
                        if (publishCount_ >= checkInterval_)
                        {
                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "CheckForResponse() : returning true");
                            return true;
                        }
                        else if (Time.CurrentTimeMillis() - responsePutTime_ > MIN_CLEANUP_TIME)
                        {
                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "CheckForResponse() : returning true. MIN_CLEANUP_TIME.");
                            return true;
                        }
                    }
                    
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "CheckForResponse() : returning false");
                    return false;
                }
                finally
                {
                    if (tc.EntryEnabled)
                        Tr.Entry(tc, "CheckForResponse()");
                }
            } // CheckForResponse

        } // CheckForResponse()

        //--------------------------------------------------------------------------
        // Methods: Session.getBrokerResponse
        //--------------------------------------------------------------------------
        // ******
        // Note: immediateResponse flag is set to true from ::publish() after the
        //       Put has been completed. In this case, the response was not
        //       requested (responseRequested_ is false), so instead of changing
        //       the correlationId to the result of the Put (responseCorrelId_),
        //       we set it to the MsgId of the Put.
        //
        // ******
        internal void GetBrokerResponse(MQMessage response, bool immediateResponse)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "GetBrokerResponse()");

            // It is possible that elapsedTime be zero because we typically
            // arrive here after a Put that had an MsgId of MQMI_NEW.  see note
            // above in the comments.
            int elapsedTime = 0;

            // An immediate response is matched on the message ID of the put just made and waits
            // the full broker timeout; elapsedTime stays 0 on this path.
            if (immediateResponse)
            {
                response.CorrelationId = response.MessageId;

                brokerReponseGmo_.WaitInterval = brokerTimeout_;
            }
            else
            {
                // A deferred response is matched on the stored correlation ID. The outstanding
                // flag is cleared before the get, so it stays cleared even if the get throws.
                response.CorrelationId = responseCorrelId_;
                responseRequested_ = false;

                // Determine elapsed time since the put
                long currentTime = Time.CurrentTimeMillis();
                // The wait is shortened by the time already spent. With brokerTimeout_ 120000 and
                // a put made 30000 ms ago, WaitInterval becomes 90000. At 120000 ms or more, the
                // WAIT option is removed so the get returns at once.
                elapsedTime = (int)(currentTime - responsePutTime_);

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "GetBrokerResponse() : Elapsed time is " + elapsedTime);
                
                if (elapsedTime < brokerTimeout_)
                {
                    brokerReponseGmo_.WaitInterval = (brokerTimeout_ - elapsedTime);
                }
                else
                {
                    // Don't wait any longer
                    brokerReponseGmo_.Options &= ~MQC.MQGMO_WAIT;
                    brokerReponseGmo_.WaitInterval = 0;
                }
            }
            // The message ID is reset so the get does not select on it and matches on the
            // correlation ID set above.
            response.MessageId = MQC.MQMI_NONE;
            try
            {
                replyQ_.Get(response, brokerReponseGmo_);
            }
            catch (MQException mqErr)
            {
                // For an immediate response, any get failure becomes an XMSException with the
                // MQException linked as its cause.
                if (immediateResponse)
                {
                    if (tc.DebugEnabled)
                        Tr.Exception(tc, mqErr);

                    XMSException xe = (XMSException) XMSErrUtil.NewException(typeof(XMSException),
                        "NO_BROKER_RESPONSE_CWSMQ0074", new object[0], mqErr, null, null, "XMS_WMQ_106");
                    xe.LinkedException = mqErr;
                    if(tc.DebugEnabled)
                        Tr.Exception(tc, xe);
                    if(tc.EntryEnabled)
                        Tr.Exit(tc, "GetBrokerResponse via Exception");
                    throw xe;
                }
                else
                {
                    // For a deferred response, finding no message when more than MIN_CLEANUP_TIME
                    // has elapsed is tolerated, and the method returns normally. A missing message
                    // within that time, or any other reason code, is thrown as an XMSException.
                    if (mqErr.ReasonCode == MQC.MQRC_NO_MSG_AVAILABLE &&
                        elapsedTime > MIN_CLEANUP_TIME)
                    {
                        //----------------------------------
                        // Even broker can't respond quickly enough, give cleanup a chance
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "GetBrokerResponse() : No Report message available - assuming cleanup beat us to it");
                    }
                    else
                    {
                        if (tc.DebugEnabled)
                            Tr.Exception(tc, mqErr);

                        XMSException xe = (XMSException) XMSErrUtil.NewException(typeof(XMSException),
                            "NO_BROKER_RESPONSE_CWSMQ0074", new object[0], mqErr, null, null, "XMS_WMQ_105");
                        xe.LinkedException = mqErr;
                        if(tc.DebugEnabled)
                            Tr.Exception(tc, xe);
                        if(tc.EntryEnabled)
                            Tr.Exit(tc, "GetBrokerResponse via Exception");
                        throw xe;
                    }
                }
            }
            finally
            {
                //----------------------------------
                // Restore the wait option and interval
                brokerReponseGmo_.Options |= MQC.MQGMO_WAIT;
                // Whatever the outcome, this restores WAIT and brokerTimeout_, undoing the no-wait
                // adjustment above so the next call starts from the default.
                brokerReponseGmo_.WaitInterval = brokerTimeout_;
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "GetBrokerResponse()");
        } // GetBrokerResponse()

        #endregion RequestResponse() methods

        //------------------------------------------------------------------------------
        // Accessor Methods
        //------------------------------------------------------------------------------

        //--------------------------------------------------------------------------
        // Method: Session.get_Connection
        //--------------------------------------------------------------------------
        internal WmqConnection Connection
        {
            get { return conn_; }
        }

        //--------------------------------------------------------------------------
        // Method: Session.get_AcknowledgeMode
        //--------------------------------------------------------------------------
        public AcknowledgeMode AcknowledgeMode
        {
            get
            {
                try
                {
                    if (tc.EntryEnabled)
                        Tr.Entry(tc, "AcknowledgeMode.set()");

                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "AcknowledgeMode.get(): ackMode_ = " + ackMode_);

                    // Reading the mode throws IllegalStateException once the session is closed.
                    // ackMode_ itself is fixed at construction.
                    CheckNotClosed();

                    return ackMode_;

                }
                finally
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "AcknowledgeMode.set()");
                }
            }
            set
            {
                try
                {
                    if (tc.EntryEnabled)
                        Tr.Entry(tc, "AcknowledgeMode.set()");

                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "AcknowledgeMode.set() value = " + value);

                    // The mode is read-only after construction: every assignment throws
                    // NotSupportedException, and the value is only traced.
                    throw XMSErrUtil.NewException(typeof(NotSupportedException),
                                                    "SESSION_PROP_READONLY_CWSMQ0070",
                                                    new object[]{"AcknowledgeMode"},
                                                    null, this, tc, null);

                }
                finally
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "AcknowledgeMode.set()");
                }
            }
        }

        //--------------------------------------------------------------------------
        // Method: Session.IsClosed
        //--------------------------------------------------------------------------
        internal bool IsClosed
        {
            get
            {
                // Goes through State, so it takes stateLock_ and sees changes made on other
                // threads.
                if (State != WmqSessionState.Closed)
                    return false;
                return true;
            }
        }

        //--------------------------------------------------------------------------
        // Method: Session.get_SessionName
        //--------------------------------------------------------------------------
        internal Byte[] SessionName
        {
            get 
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "SessionName.Get()");
                try
                {
                    // The name is created on first read through the subscription engine and then
                    // cached. This requires SetUpPubSub to have created subscriptionEngine_,
                    // because the engine is used here without a null check.
                    if (sessionName_ != null)
                    {
                        return sessionName_;
                    }
                    else
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "SessionName.Get() : Creating a session Name");
                        sessionName_ = subscriptionEngine_.CreateSessionName(this);
                        return sessionName_;
                    }
                }
                finally
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "SessionName.Get() : sessionName = " + sessionName_);
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "SessionName.Get()");
                }
            }
            set 
            {
                // A null assignment is ignored, so once a name is set it can be replaced but never
                // cleared.
                if (value != null)
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "SessionName.Set() : new name = " + value);
                    sessionName_ = value;
                } 
                else
                {
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "SessionName.Set() : Igorning request to set <null> for sessionName_");             
                }
            }
        }

        //--------------------------------------------------------------------------
        // Method: Session.get_Transacted
        //--------------------------------------------------------------------------
        public bool Transacted
        {
            get
            {
                try
                {
                    if (tc.EntryEnabled)
                        Tr.Entry(tc, "Transacted.get()");

                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "Transacted.get(): transacted_ = " + transacted_);

                    // Same pattern as AcknowledgeMode: a closed session throws on read, and the
                    // setter always throws NotSupportedException.
                    CheckNotClosed();

                    return transacted_;

                }
                finally
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "Transacted.get()");
                }
            }
            set
            {
                try
                {
                    if (tc.EntryEnabled)
                        Tr.Entry(tc, "Transacted.set()");

                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "Transacted.set() value = " + value);

                    throw XMSErrUtil.NewException(typeof(NotSupportedException),
                                                    "SESSION_PROP_READONLY_CWSMQ0070",
                                                    new object[]{"Transacted"},
                                                    null, this, tc, null);
                }
                finally
                {
                    if (tc.EntryEnabled)
                        Tr.Exit(tc, "Transacted.set()");
                }
            }
        }

        //--------------------------------------------------------------------------
        // Method: Session.get_QueueManager
        //--------------------------------------------------------------------------
        internal MQSPIQueueManager QueueManager
        {
            // May be null when neither the caller nor the connection supplied a handle;
            // CheckNonNullQueueManager guards the uses in this class.
            get { return queueManager_; }
        }

        //--------------------------------------------------------------------------
        // Method: Session.get_PubSubSetup
        //--------------------------------------------------------------------------
        internal bool PubSubSetup
        {
            get { return pubsubSetup_; }
        }

        //--------------------------------------------------------------------------
        // Method: Session.set_CommitRequired
        //--------------------------------------------------------------------------
        internal bool CommitRequired
        {
            // Cleared by every successful CommitTransaction or RollbackTransaction and by
            // acknowledgement in ClientAcknowledge mode.
            get { return commitRequired_; }
            set { commitRequired_ = value; }
        }

        //--------------------------------------------------------------------------
        // Method: Session.get_Fiq
        //--------------------------------------------------------------------------
        internal int Fiq
        {
            get { return fiq_; }
        }

        //--------------------------------------------------------------------------
        // Method: Session.get_QMName
        //--------------------------------------------------------------------------
        internal string ResolvedQmName
        {
            // Holds the name inquired at construction. If that inquiry threw, it is the initial
            // queue manager's name; with no handle, it is the connection's configured name,
            // possibly null.
            get { return resolvedQmName_; }
        }

        //--------------------------------------------------------------------------
        // Method: Session.get_DeadLetterQueue
        //--------------------------------------------------------------------------
        internal String DeadLetterQueue
        {
            // Starts as the queue manager's dead-letter queue when the constructor found a
            // non-blank one, otherwise null, and can be overwritten.
            get { return deadLetterQueue_; }
            set { deadLetterQueue_ = value; }
        }

        //--------------------------------------------------------------------------
        // Method: Session.get_BrokerTimeout
        //--------------------------------------------------------------------------
        internal int BrokerTimeout
        {
            get { return brokerTimeout_; }
        }

        //--------------------------------------------------------------------------
        // Access Methods for reply queue.
        //--------------------------------------------------------------------------
        internal MQQueue ReplyQ
        {
            // Opened by SetUpPubSub and closed and set to null by Dispose.
            get { return replyQ_; }
            set { replyQ_ = value; }
        }

        //--------------------------------------------------------------------------
        // Methods: Session.get_ResponseInterval
        //--------------------------------------------------------------------------
        internal int ResponseInterval
        {
            get { return responseInterval_; }
        }

        //--------------------------------------------------------------------------
        // Methods: Session.get_SubscriptionEngine
        //--------------------------------------------------------------------------
        internal WmqSubscriptionEngine SubscriptionEngine
        {
            // Null until SetUpPubSub first runs.
            get { return subscriptionEngine_; }
        }

        //--------------------------------------------------------------------------
        // Methods: Session.BrokerInfo
        //--------------------------------------------------------------------------
        internal BrokerConnectionInfo BrokerInfo
        {
            // Filled from the connection's broker settings by SetUpPubSub; before that it is a
            // freshly constructed BrokerConnectionInfo.
            get { return brokerInfo_; }
        }


        #region Message Factory Methods

        // ------------------
        // Methods

        public WmqMessage CreateTextMessage()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CreateTextMessage()");
            // Each message factory refuses to work on a closed session and otherwise returns a new
            // message of the matching WMQ type. None of them needs a queue manager handle.
            CheckNotClosed();

            if (tc.EntryEnabled)
                Tr.Exit(tc, "CreateTextMessage()");
            return new WmqTextMessage();
        }

        public WmqMessage CreateBytesMessage()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CreateBytesMessage()");
            CheckNotClosed();

            if (tc.EntryEnabled)
                Tr.Exit(tc, "CreateBytesMessage()");
            return new WmqBytesMessage();
        }

        public WmqMessage CreateObjectMessage()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CreateObjectMessage()");
            CheckNotClosed();

            if (tc.EntryEnabled)
                Tr.Exit(tc, "CreateObjectMessage()");
            return new WmqObjectMessage();
        }

        public WmqMessage CreateMessage()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CreateMessage()");
            CheckNotClosed();

            if (tc.EntryEnabled)
                Tr.Exit(tc, "CreateMessage()");
            // The plain message factory returns a WmqNullMessage.
            return new WmqNullMessage();

        }
        public WmqMessage CreateMapMessage()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CreateMapMessage()");
            CheckNotClosed();

            if (tc.EntryEnabled)
                Tr.Exit(tc, "CreateMapMessage()");
            return new WmqMapMessage();
        }

        public WmqMessage CreateStreamMessage()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CreateStreamMessage()");
            CheckNotClosed();

            if (tc.EntryEnabled)
                Tr.Exit(tc, "CreateStreamMessage()");
            return new WmqStreamMessage();
        }

        #endregion Message Factory Methods

        #region Standard Connection/ConnectionConsumer Methods: close(),
        //          getConnection()

        //--------------------------------------------------------------------------
        // Method: Session.close
        //--------------------------------------------------------------------------
        public void Close()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Close");

            // Close and Dispose share one path. Closing twice does no further work because
            // Dispose(bool) skips everything once State is Closed.
            Dispose();

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Close");
        } // Close()

        //--------------------------------------------------------------------------
        // Method: Session.Dispose
        //--------------------------------------------------------------------------
        public void Dispose()
        {
            Dispose(true);
        }

        //--------------------------------------------------------------------------
        // Method: Session.Dispose
        //--------------------------------------------------------------------------
        void Dispose(bool disposing)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "Dispose(bool)");

            try
            {
                // All cleanup is skipped once the state is Closed, so a repeated Close or Dispose,
                // or a later finalization, does nothing more.
                if (State != WmqSessionState.Closed)
                {
                    if (PubSubSetup)
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "Dispose(bool): PubSubSetup : Closing Pub/Sub items.");
                        // Ensure Stopped state.
                        if (State == WmqSessionState.Started &&
                            IsAsynchronous)
                        {
                            try
                            {
                                // A session with active listeners is stopped first so the async
                                // helper halts deliveries before the reply queue and engine are
                                // closed. A failed stop is traced and ignored so cleanup
                                // continues.
                                Stop();
                            }
                            catch (Exception  e)
                            {
                                if (tc.DebugEnabled)
                                {
                                    Tr.Debug(tc, "Dispose(bool): PubSubSetup : Explicit stop threw an exception.");
                                    Tr.Exception(tc, e);
                                }
                            }
                        }

                        // Close Pub/Sub resources.
                        if (replyQ_ != null)
                        {
                            // Clean up the pending PubSub responses for this Session
                            if (responseRequested_)
                            {
                                try
                                {
                                    // A response still outstanding is read off the shared report
                                    // queue into a throwaway message. Any failure, including a
                                    // timeout, is only traced.
                                    MQMessage dummy = new MQMessage();
                                    GetBrokerResponse(dummy, false);
                                }
                                catch (Exception e)
                                {
                                    if (tc.DebugEnabled)
                                    {
                                        Tr.Debug(tc, "Dispose(bool): PubSubSetup : GetBrokerResponse threw an exception.");
                                        Tr.Exception(tc, e);
                                    }
                                }
                            }

                            try
                            {
                                // The queue is closed only if it is still open. If Close throws,
                                // the field is not set to null and the error is only traced.
                                if (replyQ_.IsOpen)
                                {
                                    replyQ_.Close();
                                }
                                replyQ_ = null;
                            }
                            catch (Exception e)
                            {
                                if (tc.DebugEnabled)
                                {
                                    Tr.Debug(tc, "Dispose(bool): PubSubSetup : replyQ_.Close() threw an exception.");
                                    Tr.Exception(tc, e);
                                }
                            }
                        }

                        // The subscription engine is closed but stays referenced, and SetUpPubSub
                        // reuses an existing engine.
                        if (subscriptionEngine_ != null)
                            subscriptionEngine_.Close();
                    } // if (isPubSubSetup())

                    // The state becomes Closed only after pub/sub cleanup, because the Stop call
                    // above throws on a closed session. Setting it pulses any waiters, which then
                    // throw session-closed.
                    State = WmqSessionState.Closed;

                    // The async helper is shut down after the state change and the reference is
                    // dropped, so IsAsynchronous and CallingFromOnMessage report false from then
                    // on.
                    if (asyncHelper_ != null)
                    {
                        asyncHelper_.Shutdown();
                        asyncHelper_ = null;
                    }

                    if (queueManager_ != null)
                    {
                        // Pending syncpoint work is settled by mode. Transacted and
                        // ClientAcknowledge sessions back out their work, DupsOkAcknowledge
                        // commits what it has received, and AutoAcknowledge does nothing. If one
                        // of these calls throws, the disconnect and RemoveSession below are
                        // skipped, although the state is already Closed.
                        if (transacted_)
                        {
                            RollbackTransaction();
                        }
                        else
                        {
                            switch (ackMode_)
                            {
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

                        // The connection's initial queue manager is left connected; any other
                        // handle held by this session is disconnected.
                        if (queueManager_ == Connection.InitialQueueManager)
                        {
                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "Dispose(bool) : No need to disconnect from InitialQueueManager");
                        }
                        else
                        {
                            if (tc.DebugEnabled)
                                Tr.Debug(tc, "Dispose(bool) : Disconnecting from QueueManager");
                            queueManager_.Disconnect();
                        }
                    }

                    if (tc.DebugEnabled)
                        Tr.Debug(tc, "Dispose(bool): Removing session from connection's list.");
                    // The session is removed from the connection only after its own resources have
                    // been released.
                    conn_.RemoveSession(this);

                } // if (state != SESSION_CLOSED)
            }
            finally
            {
                // Only an explicit Dispose suppresses the finalizer, and it does so even when
                // cleanup threw.
                if (disposing)
                    GC.SuppressFinalize(this);

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Dispose(bool)");
            }
        } // Dispose()


        internal void CommitTransaction()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CommitTransaction()");

            CheckNonNullQueueManager();

            try
            {
                // Commits the queue manager's current unit of work. A warning with reason
                // MQRC_BACKED_OUT means the work was backed out instead and is reported as
                // TransactionRolledBackException. Any other MQException is a commit failure, and
                // non-MQ exceptions are wrapped with probe XMS_WMQ_110. commitRequired_ is cleared
                // only on success.
                queueManager_.Commit();
                commitRequired_ = false;
            }
            catch (MQException mqe)
            {
                if (mqe.CompCode == MQC.MQCC_WARNING &&
                    mqe.ReasonCode == MQC.MQRC_BACKED_OUT)
                {
                    ThrowTransactionRolledBackException(mqe);
                }
                else
                {
                    ThrowQMCommitFailedException(mqe);
                }
            }
            catch (Exception e)
            {
                ThrowExceptionReceived(new object[]{e, "WmqSession.CommitTransaction"}, e, "XMS_WMQ_110");
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "CommitTransaction()");
            }
        } // CommitTransaction()



        internal void RollbackTransaction()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "RollbackTransaction()");

            CheckNonNullQueueManager();

            try
            {
                // Backs out the current unit of work. An MQException becomes a rollback-failed
                // XMSException, and other exceptions are wrapped with probe XMS_WMQ_115; in both
                // cases commitRequired_ keeps its value.
                queueManager_.Backout();
                commitRequired_ = false;
            }
            catch (MQException mqe)
            {
                ThrowRollbackFailedException(mqe);
            }
            catch (Exception e)
            {
                ThrowExceptionReceived(new object[]{e, "WmqSession.RollbackTransaction"}, e, "XMS_WMQ_115");
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "RollbackTransaction()");
            }
        } // rollbackTransaction()

        #endregion Standard Connection/ConnectionConsumer Methods: close(),
        //          getConnection()


        //------------------------------------------------------------------------------
        // Utility Methods
        //------------------------------------------------------------------------------
        internal WmqSessionState State 
        {
            get
            {
                WmqSessionState state;
                
                // The getter and setter both lock stateLock_, the same object the
                // WaitForSessionToStart methods wait on, so a reader sees the latest value written
                // by another thread.
                lock (stateLock_) 
                {
                    // Synchronize to pick up new value set by other threads.
                    state = state_;
                }
                
                return state;
            }
            set
            {
                lock (stateLock_)
                {
                    // An undefined enum value is ignored silently, leaving the state and any
                    // waiters untouched. A defined value, even the current one, is stored, and
                    // PulseAll wakes every waiting thread so each re-checks State.
                    if (Enum.IsDefined(typeof(WmqSessionState),value))
                    {
                        state_=value;

                        // Cache happy.  All other waiting threads 
                        //    will pick up the new state we just set.
                        Monitor.PulseAll(stateLock_);
                    }
                }
            }
        }

        internal void CheckNotClosed()
        {
            // Throws IllegalStateException with the session-closed message when the state is
            // Closed, and returns otherwise.
            if (IsClosed)
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "CheckNotClosed() : Session is closed. Throwing exception.");

                throw XMSErrUtil.NewException(typeof(IllegalStateException),
                                    "SESSION_CLOSED_CWSMQ0060",null,null,this,tc,null);
            }
        }

        private void CheckNonNullQueueManager()
        {
            // Guards operations that need the MQ handle; the exception carries probe XMS_WMQ_100.
            if (queueManager_ == null)
            {
                if (tc.DebugEnabled)
                    Tr.Debug(tc, "CheckNotClosed() : queueManager_ is null. Throwing exception and generating FFDC report.");

                throw XMSErrUtil.NewException(typeof(IllegalStateException),
                                    "NULL_QMGR_CWSMQ0073", null, null, this, tc, "XMS_WMQ_100");
            }
        }

        internal bool IsAsynchronous
        {
            get
            {
                if (tc.EntryEnabled)
                    Tr.Entry(tc, "IsAsynchronous.get_()");

                bool isAsynch;

                lock (asyncHelperLock_)
                {
                    // A session counts as asynchronous only when a helper exists, that helper has
                    // at least one consumer, and the session is Started; Dispose uses this to
                    // decide whether to Stop first. Reading State here takes stateLock_ while
                    // asyncHelperLock_ is held.
                    isAsynch = asyncHelper_ != null && asyncHelper_.HasConsumers() && (State == WmqSessionState.Started);
                }

                if (tc.DebugEnabled)
                    Tr.Debug(tc, "IsAsynchronous.get_(): Returning : " + isAsynch);

                if (tc.EntryEnabled)
                    Tr.Exit(tc, "IsAsynchronous.get_()");

                return isAsynch;
            }
        }

        internal bool TimeSpace
        {
            get { return timeSpace_; }
            set { timeSpace_ = value; }
        }

        //------------------------------------------------------------------------------
        // Type Conversion/Exception Methods
        //------------------------------------------------------------------------------

        private Exception TraceSessionClosed(Exception caughtException)
        {
            // Builds, traces and returns the session-closed exception rather than throwing it, so
            // callers write throw TraceSessionClosed(...) and the exit is visible at each call
            // site. A caught exception, if given, becomes its inner cause.
            if (caughtException != null && tc.DebugEnabled)
                Tr.Exception(tc, caughtException);
            Exception e = XMSErrUtil.NewException(typeof(IllegalStateException),
                                    "SESSION_CLOSED_CWSMQ0060", null, caughtException, this, tc, null);
            if (tc.DebugEnabled)
                Tr.Exception(tc, e);
            return e;
        }

        /// <summary>
        /// Each Throw helper from here down traces the cause when debug tracing is on, builds an
        /// exception of the named type from a message key, traces it, and throws; none of them
        /// returns normally.
        /// </summary>
        private void ThrowTransactionRolledBackException(Exception caughtException)
        {
            if (caughtException != null && tc.DebugEnabled)
                Tr.Exception(tc, caughtException);

            Exception e = XMSErrUtil.NewException(typeof(TransactionRolledBackException),
                                                    "TRANSACTION_ROLLED_BACK_CWSMQ0065",
                                                    null, caughtException, this, tc, null);
            if (tc.DebugEnabled)
                Tr.Exception(tc, e);
            throw e;
        }

        private void ThrowQMCommitFailedException(Exception caughtException)
        {
            if (caughtException != null && tc.DebugEnabled)
                Tr.Exception(tc, caughtException);

            Exception e = XMSErrUtil.NewException(typeof(XMSException),
                                                    "QM_COMMIT_FAILED_CWSMQ0066",
                                                    null, caughtException, this, tc, null);
            if (tc.DebugEnabled)
                Tr.Exception(tc, e);
            throw e;
        }

        private void ThrowRollbackFailedException(Exception caughtException)
        {
            if (caughtException != null && tc.DebugEnabled)
                Tr.Exception(tc, caughtException);

            Exception e = XMSErrUtil.NewException(typeof(XMSException),
                                                    "ROLLBACK_FAILED_CWSMQ0067",
                                                    null, caughtException, this, tc, null);
            if (tc.DebugEnabled)
                Tr.Exception(tc, e);
            throw e;
        }

        /// <summary>
        /// Throws the exception TraceSessionClosed builds with no cause; Start, Stop and
        /// _AcknowledgeInternal use it.
        /// </summary>
        private void ThrowSessionClosed()
        {
            throw TraceSessionClosed(null);
        }

        /// <summary>
        /// Unlike the other helpers, this one passes no session or trace component to the exception
        /// factory. Instead it supplies a probe ID and message parameters naming the cause and the
        /// calling method.
        /// </summary>
        private void ThrowExceptionReceived(object[] messageParams, Exception caughtException, string probeId)
        {
            if (caughtException != null && tc.DebugEnabled)
                Tr.Exception(tc, caughtException);
           
            Exception e = XMSErrUtil.NewException(typeof(XMSException),
                                                    "EXCEPTION_RECEIVED_CWSMQ0006",
                                                    messageParams, caughtException, null, null, probeId);
            if (tc.DebugEnabled)
                Tr.Exception(tc, e);
            throw e;
        }

        private void ThrowSessionNotTransacted()
        {
            Exception e = XMSErrUtil.NewException(typeof(IllegalStateException),
                                                    "SESSION_NOT_TRANSACTED_CWSMQ0063",
                                                    null, null, this, tc, null);
            if (tc.DebugEnabled)
                Tr.Exception(tc, e);
            throw e;
        }

        private void ThrowSessionTransacted()
        {
            Exception e = XMSErrUtil.NewException(typeof(IllegalStateException),
                                                    "SESSION_TRANSACTED_CWSMQ0062",
                                                    null, null, this, tc, null);
            if (tc.DebugEnabled)
                Tr.Exception(tc, e);
            throw e;
        }

        private void ThrowDestNameInvalid(ProviderDestination dest)
        {
            // The destination helpers put the destination name, or <null> when none was given,
            // into the message.
            string destName = (dest!=null)?dest.Name:"<null>";

            Exception e = XMSErrUtil.NewException(typeof(InvalidDestinationException),
                                                    "DEST_NAME_INVALID_CWSMQ0180",
                                                    new object[]{destName}, null, null, tc, null);
            if (tc.DebugEnabled)
                Tr.Exception(tc, e);
            throw e;
        }

        private void ThrowSubNameInvalid()
        {
            // Reported as InvalidDestinationException with no message parameters;
            // CreateDurableSubscriber uses it for a blank subscription name.
            Exception e = XMSErrUtil.NewException(typeof(InvalidDestinationException),
                                                    "SUBSCRIPTION_NAME_INVALID_CWSMQ0072",
                                                    new object[0], null, null, tc, null);
            if (tc.DebugEnabled)
                Tr.Exception(tc, e);
            throw e;
        }

        private void ThrowProducerCreateFailed(ProviderDestination dest)
        {
            // Used by CreateProducer when a non-null destination is not a WmqDestination.
            string destName = (dest!=null)?dest.Name:"<null>";

            Exception e = XMSErrUtil.NewException(typeof(XMSException),
                                                    "MP_CREATE_FAILED_CWSMQ0085",
                                                    new object[]{destName}, null, null, tc, null);
            if (tc.DebugEnabled)
                Tr.Exception(tc, e);
            throw e;
        }

        private void ThrowConsumerCreateFailed(ProviderDestination dest)
        {
            // Used by CreateConsumer for a null destination or one that is not a WmqDestination.
            string destName = (dest!=null)?dest.Name:"<null>";

            Exception e = XMSErrUtil.NewException(typeof(XMSException),
                                                    "MC_CREATE_FAILED_CWSMQ0108",
                                                    new object[]{destName}, null, null, tc, null);
            if (tc.DebugEnabled)
                Tr.Exception(tc, e);
            throw e;
        } // ThrowConsumerCreateFailed()

        //------------------------------------------------------------------------------
        // Fields
        //------------------------------------------------------------------------------
        private const int DEFAULT_BROKER_TIMEOUT = 120000;
        /// <summary>
        /// In milliseconds. GetBrokerResponse and CheckForResponse compare the time elapsed since
        /// the last requested put against it.
        /// </summary>
        private const int MIN_CLEANUP_TIME = 59000;

        /// <summary>
        /// The next four fields are set once by the constructor and hold for the session's
        /// lifetime.
        /// </summary>
        private readonly WmqConnection conn_;
        private readonly bool transacted_;
        private readonly AcknowledgeMode ackMode_;
        private readonly MQSPIQueueManager queueManager_;
        /// <summary>
        /// Sessions begin Stopped, so waiting consumers block until Start is called.
        /// </summary>
        private WmqSessionState state_ = WmqSessionState.Stopped;
        private readonly object stateLock_ = new object();
        private readonly object sessionSyncLock_ = new object();
        /// <summary>
        /// Guards creation and reads of asyncHelper_ in AddAsynchronousListener,
        /// CallingFromOnMessage and IsAsynchronous.
        /// </summary>
        private readonly object asyncHelperLock_ = new object();
        private WmqAsynchronous asyncHelper_;
        private readonly Hashtable properties_ = new Hashtable();

        private string deadLetterQueue_;
        private readonly string resolvedQmName_;
        /// <summary>
        /// Null when there was no handle or when the group-name inquiry threw.
        /// </summary>
        private readonly string resolvedQSGName_;

        // Broker timeout value
        private int brokerTimeout_ = 120000;
        /// <summary>
        /// Filled from the connection's settings by SetUpPubSub.
        /// </summary>
        private BrokerConnectionInfo brokerInfo_ = new BrokerConnectionInfo();

        private byte[] sessionName_;

        // Reply Queue response object.
        MQQueue replyQ_ = null;
        /// <summary>
        /// Created in SetUpPubSub. GetBrokerResponse adjusts its Options and WaitInterval on each
        /// call and then restores them.
        /// </summary>
        MQGetMessageOptions brokerReponseGmo_;

        private bool responseOnCommit_;
        private bool responseRequested_;
        /// <summary>
        /// Fixed-size buffer that ResponseRequested overwrites and zero-fills; GetBrokerResponse
        /// matches replies against it.
        /// </summary>
        byte[] responseCorrelId_ = new byte[MQC.MQ_CORREL_ID_LENGTH];
        
        /// <summary>
        /// Set in SetUpPubSub from the connection's acknowledge interval; checkInterval_ is half of
        /// it, rounded down.
        /// </summary>
        int responseInterval_;
        int checkInterval_;
        /// <summary>
        /// Publishes since the last requested response; RequestResponse increments it and
        /// ResponseRequested resets it.
        /// </summary>
        int publishCount_ = 0;
        /// <summary>
        /// Millisecond clock reading taken at the last non-transacted ResponseRequested.
        /// </summary>
        long responsePutTime_;

        private WmqSubscriptionEngine subscriptionEngine_;

        private bool commitRequired_;  // setting this to true initially is much slower!
        
        /// <summary>
        /// Set at the end of a successful SetUpPubSub and never cleared, not even by Dispose.
        /// </summary>
        private bool pubsubSetup_;

        private bool timeSpace_;        // Must reopen queue manager in each thread.

        // Full Implicit commit flags, for equivalency with MA88
        private int fiq_;

        #region Trace
        /// <summary>
        /// Trace component shared by all sessions. Its EntryEnabled and DebugEnabled flags gate
        /// every trace call, so trace strings are built only when tracing is on.
        /// </summary>
        private static readonly TraceComponent tc =
            Tr.Register(typeof(WmqSession), "WMQClient", "IBM.XMS.NLS.CWSMQMessages");
        #endregion Trace

    } // class WmqSession
}
