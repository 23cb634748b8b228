/// @file  XmsChannelListener.cs
/// @brief IBM XMS .NET Client for WCF

using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Collections;
using System.Collections.ObjectModel;

namespace IBM.XMS.WCF
{
    /// <summary>
    /// This class implements the ChannelListener interface for the JMS transport
    /// protocol.
    /// <para>A User should not be using this class directly but instead use it though
    /// the Binding class</para>
    /// </summary>
    /// <typeparam name="TShape">The channel type</typeparam>
    internal class XmsChannelListener<TShape> : ChannelListenerBase<TShape> where TShape : class, IChannel
    {
        private BufferManager bufferManager_;
        private readonly string scheme_;
        private Uri listenBaseUri_;
        private string listenRelativeUri_;
        private System.ServiceModel.Description.ListenUriMode listenMode_;
        private Uri uri_;
        private IConnectionFactory[] xmsConnFact_;
        private IDestination xmsDest_;
        private JmsUri jmsUri_;
        private XmsConnectionResource xmsConnectionResource_;
        private bool xmsConnectionResourceActive_ = false;
        private AsyncIOHelper asyncIOHelper_;
        private Object thisLock_;
        private int maxReceivedMessageSize_;
        private MessageEncoderFactory messageEncoderFactory_;
        private AdditionalBindingParameters bindingParameters_;
        private int clientConnMode_;
        private int maxConcurrentCalls_;
        private LocalTransactionManager transactionManager_;
        private Queue pendingAcceptResults_ = new Queue();
        private Queue pendingWaitResults_ = new Queue();
        private int numChannels = 0;
        private bool channelOpenPending_;

        /// <summary>
        /// Rejects any channel shape other than input or reply, then builds everything the listener
        /// needs before opening: the buffer pool, one message encoder factory, the listen URI, and
        /// the connection factories and destination parsed from that URI. Any failed check throws
        /// before later fields are set.
        /// </summary>
        internal XmsChannelListener(SoapJmsIbmTransportBindingElement bindingElement, BindingContext context)
            : base(context.Binding)
        {
            if (trace_.EntryEnabled) trace_.Entry("<init>XmsChannelListener(SoapJmsIbmTransportBindingElement,BindingContext)", new object[] { bindingElement, context });

            if (typeof(TShape) != typeof(IInputChannel) && typeof(TShape) != typeof(IReplyChannel))
            {
                Exception ice = ExceptionHelper.Create(typeof(InvalidOperationException),
                    "INVALID_SHAPE_WCFCH0201",
                    new Object[] { typeof(TShape) },
                    trace_, this);
                if (trace_.EntryEnabled) trace_.throwBlock("<init>XmsChannelListener(SoapJmsIbmTransportBindingElement,BindingContext)", ice, 1);
                throw ice;
            }

            // The same size limit sizes the largest buffer the pool hands out, and the channels
            // later receive with that pool.
            maxReceivedMessageSize_ = (int)bindingElement.MaxReceivedMessageSize;
            bufferManager_ = BufferManager.CreateBufferManager(
                bindingElement.MaxBufferPoolSize,
                maxReceivedMessageSize_);

            Collection<MessageEncodingBindingElement>
                messageEncoderBindingElements = context.BindingParameters.FindAll<MessageEncodingBindingElement>();

            // Two or more encoding binding elements leave it unclear which encoder applies, so
            // that case is refused. Zero is allowed and falls back to the default encoder below.
            if (messageEncoderBindingElements.Count > 1)
            {
                Exception ice = ExceptionHelper.Create(typeof(InvalidOperationException),
                    "INVALID_ELEM_COUNT_WCFCH0202",
                    new Object[] { messageEncoderBindingElements.Count },
                    trace_, this);
                if (trace_.EntryEnabled) trace_.throwBlock("<init>XmsChannelListener(SoapJmsIbmTransportBindingElement,BindingContext)", ice, 2);
                throw ice;
            }

            if (messageEncoderBindingElements.Count == 1)
            {
                messageEncoderFactory_ = messageEncoderBindingElements[0].CreateMessageEncoderFactory();
            }
            else
            {
                messageEncoderFactory_ = XmsConstants.DefaultMessageEncoderFactory;
            }

            // Only an explicit listen address is accepted, because the destination and connection
            // settings are parsed out of the full address.
            if (context.ListenUriMode != System.ServiceModel.Description.ListenUriMode.Explicit)
            {
                Exception ice = ExceptionHelper.Create(typeof(InvalidOperationException),
                    "URI_NOT_EXPLICIT_WCFCH0203",
                    null,
                    trace_, this);
                if (trace_.EntryEnabled) trace_.throwBlock("<init>XmsChannelListener(SoapJmsIbmTransportBindingElement,BindingContext)", ice, 3);
                throw ice;
            }

            // The URI validation is done here instead of the binding element as we only have access to the
            // suffix part of the URI in the binding element
            this.listenMode_ = context.ListenUriMode;
            this.listenBaseUri_ = context.ListenUriBaseAddress;
            this.listenRelativeUri_ = context.ListenUriRelativeAddress;
            // The base and relative addresses are joined into one absolute URI. This URI is used
            // for the connection, the channels and every error message.
            this.uri_ = new Uri(this.listenBaseUri_, this.listenRelativeUri_); 

            // The comparison ignores case, so "JMS:" is accepted as well as "jms:".
            if (!String.Equals(this.uri_.Scheme, "jms", StringComparison.InvariantCultureIgnoreCase))
            {
                Exception ice = ExceptionHelper.Create(typeof(System.ArgumentException),
                    "INVALID_SCHEME_WCFCH0301",
                    new Object[] { this.uri_.Scheme },
                    trace_, this);

                if (trace_.EntryEnabled) trace_.throwBlock("<init>XmsChannelListener(SoapJmsIbmTransportBindingElement,BindingContext)", ice);
                throw ice;
            }

            // Parse URI for individual parameters
            jmsUri_ = new JmsUri(this.uri_);

            xmsConnFact_ = jmsUri_.ConnectionFactory;
            xmsDest_ = jmsUri_.Destination;

            // The delivery mode, time to live and priority given in the URI are copied onto the
            // destination object as string properties.
            xmsDest_.SetStringProperty("deliveryMode", jmsUri_.Persistence);
            xmsDest_.SetStringProperty("timeToLive", jmsUri_.TimeToLive);
            xmsDest_.SetStringProperty("priority", jmsUri_.Priority);

            // At most one concurrent call, so completions from this helper are delivered one at a
            // time.
            asyncIOHelper_ = new AsyncIOHelper(1);
            asyncIOHelper_.Open();

            // Guards numChannels, channelOpenPending_ and both pending queues, which the accept,
            // wait and channel event paths all change.
            thisLock_ = new object();

            this.scheme_ = bindingElement.Scheme;
            this.bindingParameters_ = context.BindingParameters.Find<AdditionalBindingParameters>();
            this.clientConnMode_ = bindingElement.ClientConnectionMode;
            // A configured value of zero or less is raised to 1. For example, 0 becomes 1 and 4
            // stays 4. CanCreateChannel uses this value only when transactions are enabled.
            this.maxConcurrentCalls_ = Math.Max(1, bindingElement.MaxConcurrentCalls);
            // The transaction manager gets whatever AdditionalBindingParameters the binding
            // parameters hold, or null if Find returns none.
            this.transactionManager_ = new LocalTransactionManager(this.bindingParameters_);
            if (trace_.EntryEnabled) trace_.Exit("<init>XmsChannelListener(SoapJmsIbmTransportBindingElement,BindingContext)");
        }

        /// <summary>
        /// Null until the open operation in OnBeginOpen has run. Channels reach the shared
        /// connection through this property.
        /// </summary>
        internal XmsConnectionResource xmsConnectionResource
        {
            get
            {
                return xmsConnectionResource_;
            }
        }

        internal IDestination xmsDestination
        {
            get
            {
                return xmsDest_;
            }
        }

        internal IConnectionFactory[] xmsConnectionFactory
        {
            get
            {
                return xmsConnFact_;
            }
        }

        internal LocalTransactionManager LocalTransactionManager
        {
            get
            {
                return transactionManager_;
            }
        }

        /// <summary>
        /// Exposes the base class's DefaultReceiveTimeout to code outside the class that has no
        /// access to it.
        /// </summary>
        internal TimeSpan InternalReceiveTimeout
        {
            get { return this.DefaultReceiveTimeout; }
        }

        #region Public Properties

        public MessageEncoderFactory MessageEncoderFactory
        {
            get { return messageEncoderFactory_; }
        }

        public string Scheme
        {
            get { return "jms"; }
        }

        public override Uri Uri
        {
            get
            {
                return uri_;
            }
        }

        public int ClientConnectionMode
        {
            get
            {
                return clientConnMode_;
            }
        }

        public int MaxConcurrentCalls
        {
            get
            {
                return maxConcurrentCalls_;
            }
        }
        #endregion

        #region Public Methods
        public override T GetProperty<T>()
        {
            if (trace_.EntryEnabled) trace_.Entry("GetProperty<T>()");
            // Transaction notification queries are answered first; after that MessageVersion, then
            // the encoder is asked, then the base class.
            Object value = LocalTransactionNotifications.ProcessListenerNotification(typeof(T), transactionManager_);

            T typedValue;
            // A non-null answer means the transaction code handled this query type, so the encoder
            // and base class are not asked.
            if (value != null)
            {
                typedValue = (T)value;
                if (trace_.EntryEnabled) trace_.Exit("GetProperty<T>()", typedValue, 1);
                return typedValue;
            }

            if (typeof(T) == typeof(MessageVersion))
            {
                // Taken from the encoder's message version, so the listener and its encoder always
                // report the same version.
                typedValue = (T)(object)messageEncoderFactory_.Encoder.MessageVersion;
                if (trace_.EntryEnabled) trace_.Exit("GetProperty<T>()", typedValue, 3);
                return typedValue;
            }

            typedValue = messageEncoderFactory_.Encoder.GetProperty<T>();
            // For a value type T this check is always true, so any value-type query ends at the
            // encoder and never reaches the base class.
            if (typedValue != null)
            {
                if (trace_.EntryEnabled) trace_.Exit("GetProperty<T>()", typedValue, 2);
                return typedValue;
            }
            typedValue = base.GetProperty<T>();
            if (trace_.EntryEnabled) trace_.Exit("GetProperty<T>()", typedValue, 4);
            return typedValue;
        }
        #endregion

        #region ChannelListenerBase implementation

        #region OnOpen
        protected override void OnOpen(TimeSpan timeout)
        {
            if (trace_.EntryEnabled) trace_.Entry("OnOpen(TimeSpan)", timeout);
            // Opening synchronously runs the asynchronous pair back to back. A failure or timeout
            // is therefore thrown from OnEndOpen.
            IAsyncResult ar = OnBeginOpen(timeout, null, null);
            OnEndOpen(ar);
            if (trace_.EntryEnabled) trace_.Exit("OnOpen(TimeSpan)");
        }
        #endregion

        #region OnAbort
        protected override void OnAbort()
        {
            if (trace_.EntryEnabled) trace_.Entry("OnAbort()");

            // Passes false so that errors while releasing the connection are only traced. An abort
            // must not throw.
            CloseInternal(false);

            // This exception is handed to the helper so that any operation still pending fails
            // with an "aborted" error that names this listener's URI.
            Exception transferException = ExceptionHelper.Create(typeof(CommunicationObjectAbortedException),
                "CHANNEL_ABORTED_WCFCH0330",
                new Object[] { uri_.OriginalString },
                trace_,
                this);

            // Make any outstanding operations stop 
            asyncIOHelper_.Abort(transferException);

            if (trace_.EntryEnabled) trace_.Exit("OnAbort()");
        }
        #endregion

        #region OnClose
        protected override void OnClose(TimeSpan timeout)
        {
            if (trace_.EntryEnabled) trace_.Entry("OnClose(TimeSpan)", timeout);
            // Closing synchronously uses the same pair as the asynchronous close: OnBeginClose
            // releases the connection and OnEndClose stops the helper.
            IAsyncResult ar = OnBeginClose(timeout, null, null);
            OnEndClose(ar);
            if (trace_.EntryEnabled) trace_.Exit("OnClose(TimeSpan)");
        }
        #endregion

        #region OnClosed
        protected override void OnClosed()
        {
            if (trace_.EntryEnabled) trace_.Entry("OnClosed()");
            // Clears the buffer pool after the base close has run. Any buffers the pool still
            // holds are released.
            base.OnClosed();

            if (bufferManager_ != null)
            {
                bufferManager_.Clear();
            }
            if (trace_.EntryEnabled) trace_.Exit("OnClosed()");
        }
        #endregion

        #region onAccept
        protected override TShape OnAcceptChannel(TimeSpan timeout)
        {
            if (trace_.EntryEnabled) trace_.Entry("OnAcceptChannel(TimeSpan)", timeout);
            // Accepting synchronously goes through the asynchronous pair. The call may block until
            // a channel slot frees up or the timeout passes.
            IAsyncResult ar = OnBeginAcceptChannel(timeout, null, null);
            TShape typedValue = OnEndAcceptChannel(ar);
            if (trace_.EntryEnabled) trace_.Exit("OnAcceptChannel(TimeSpan)", typedValue);
            return typedValue;
        }
        #endregion

        #region OnWaitForChannel
        protected override bool OnWaitForChannel(TimeSpan timeout)
        {
            if (trace_.EntryEnabled) trace_.Entry("OnWaitForChannel(TimeSpan)", timeout);
            // Waiting synchronously goes through the asynchronous pair. It returns true once
            // accepting a channel would not have to wait, and false otherwise.
            IAsyncResult ar = OnBeginWaitForChannel(timeout, null, null);
            bool typedValue = OnEndWaitForChannel(ar);
            if (trace_.EntryEnabled) trace_.Exit("OnWaitForChannel(TimeSpan)", typedValue);
            return typedValue;
        }
        #endregion

        #region OnBeginOpen
        protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, Object state)
        {
            if (trace_.EntryEnabled) trace_.Entry("OnBeginOpen(TimeSpan,AsyncCallback,object)", new object[] { timeout, callback, state });
            // Checks the timeout before the operation is queued, so an invalid timeout fails at
            // the call and not inside the helper.
            XmsChannelHelper.ValidateTimeout(timeout);

            // Define operations that must be done for the Open to complete
            AsyncIOOperation operation = new AsyncIOOperation(
                (ar, param) =>
                {
                    // Runs on the helper. Success or failure is recorded on the result rather than
                    // thrown, and OnEndOpen turns it back into an exception.
                    if (trace_.EntryEnabled) trace_.Entry("AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", new object[] { ar, param });
                    try
                    {
                        xmsConnectionResource_ = new XmsConnectionResource(xmsConnFact_, this.ClientConnectionMode, this.uri_.OriginalString);
                        // Set right after the resource is created and before anything else that
                        // can fail. If Start or the destination check throws, CloseInternal still
                        // releases the resource.
                        xmsConnectionResourceActive_ = true;

                        // There may be times when we want to defer starting the connection but at this stage
                        // this works.
                        xmsConnectionResource_.Connection.Start();

                        //Before connecting we should give error if the destination ( queuename/topicname) 
                        //doesn't exist on the server.

                        ISession connectionCheckSession = xmsConnectionResource_.Connection.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                        // Creating and closing a consumer at once makes a missing queue or topic
                        // fail the open, instead of failing the first receive.
                        IMessageConsumer checkQueue = connectionCheckSession.CreateConsumer(xmsDest_);
                        checkQueue.Close();
                        connectionCheckSession.Close();
                        ar.SetCompletedAsSuccess(null, false);
                    }
                    catch (Exception e)
                    {
                        if (trace_.EntryEnabled) trace_.catchBlock("AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", e);
                        ar.SetCompletedAsFailure(e, false);
                    }
                    if (trace_.EntryEnabled) trace_.Exit("AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)");
                    return;
                }
            );

            // The open runs under the caller's timeout. If it takes too long, OnEndOpen reports a
            // timeout for OPEN.
            IAsyncResult asyncRes =
                asyncIOHelper_.BeginAsync(operation, AsyncIOHelper.RunMode.Concurrent,
                                      timeout, callback, state);
            if (trace_.EntryEnabled) trace_.Exit("OnBeginOpen(TimeSpan,AsyncCallback,object)", asyncRes);
            return asyncRes;
        }
        #endregion

        #region OnEndOpen
        protected override void OnEndOpen(IAsyncResult result)
        {
            if (trace_.EntryEnabled) trace_.Entry("OnEndOpen(IAsyncResult)", result);
            Exception ex;
            string timeout;
            // Collects the exception and timeout details left by the open operation.
            // CheckExceptionAndTimeout then throws the matching error.
            asyncIOHelper_.EndAsync(result, out ex, out timeout);
            XmsChannelHelper.CheckExceptionAndTimeout(OperationType.OPEN, ex, timeout, uri_.OriginalString);
            if (trace_.EntryEnabled) trace_.Exit("OnEndOpen(IAsyncResult)");
        }
        #endregion

        #region OnBeginClose
        protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, Object state)
        {
            if (trace_.EntryEnabled) trace_.Entry("OnBeginClose(TimeSpan,AsyncCallback,object)", new object[] { timeout, callback, state });

            XmsChannelHelper.ValidateTimeout(timeout);

            // Passes true, so a failure while releasing the connection is thrown as a
            // CommunicationException from the close.
            CloseInternal(true);

            // The release has already happened at this point, so a result marked as already
            // completed is returned at once.
            IAsyncResult asyncRes = new AsyncResult(callback, state);
            ((AsyncResult)asyncRes).SetCompletedAsSuccess(null, true);
            if (trace_.EntryEnabled) trace_.Exit("OnBeginClose(TimeSpan,AsyncCallback,object)", asyncRes);
            return asyncRes;
        }
        #endregion

        #region OnEndClose
        protected override void OnEndClose(IAsyncResult result)
        {
            if (trace_.EntryEnabled) trace_.Entry("OnEndClose(IAsyncResult)", result);

            // This will stop any Async operations
            asyncIOHelper_.Abort(null);
            if (trace_.EntryEnabled) trace_.Exit("OnEndClose(IAsyncResult)");
        }
        #endregion

        #region OnBeginAcceptChannel
        protected override IAsyncResult OnBeginAcceptChannel(TimeSpan timeout, AsyncCallback callback, Object state)
        {
            if (trace_.EntryEnabled) trace_.Entry("OnBeginAcceptChannel(TimeSpan,AsyncCallback,object)", new object[] { timeout, callback, state });
            // Every branch below returns innerAr. The caller's callback fires either when it is
            // completed here or later by OnChannelOpened.
            AsyncResult innerAr = null;
            XmsChannelHelper.ValidateTimeout(timeout);

            TShape channel = default(TShape);
            bool completeSelf = false;
            IAsyncResult asyncRes;
            lock (thisLock_)
            {
                // Once the listener is not open, the call completes at once with a null channel
                // rather than waiting.
                if (this.State != CommunicationState.Opened)
                {
                    innerAr = new AsyncResult(callback, state);
                    completeSelf = true;
                    channel = default(TShape);
                }
                else if(CanCreateChannel() == false)
                {
                    // We cannot return as we'll cause the
                    // dispatcher loop to spin; OnChannelClosed serves it once a channel has closed
                    innerAr = asyncIOHelper_.BeginAsync(timeout, callback, state);
                    pendingAcceptResults_.Enqueue(innerAr);
                    completeSelf = false;
                    channel = default(TShape);
                }
                else if (channelOpenPending_)
                {
                    innerAr = asyncIOHelper_.BeginAsync(timeout, callback, state);
                    pendingAcceptResults_.Enqueue(innerAr);
                    completeSelf = false;
                    channel = default(TShape);
                }
                else
                {
                    // The helper result gets an unlimited timeout because it is completed before
                    // this method returns. A timer must not race that completion.
                    innerAr = asyncIOHelper_.BeginAsync(TimeSpan.MaxValue, callback, state);
                    // CanCreateChannel was true under this same lock, and the lock is re-entrant,
                    // so creation succeeds here and completeSelf is set to true anyway. The flag
                    // is set so that later requests queue until this channel opens.
                    channel = CreateChannelInstance(ref completeSelf);
                    channelOpenPending_ = true;
                    completeSelf = true;
                }
            }

            if (completeSelf)
            {
                // Need to close channel if this call fails as the call won't take ownership
                if (!innerAr.SetCompletedAsSuccess(channel, true))
                {
                    channel.Abort();
                }
            }

            asyncRes = innerAr;
            if (trace_.EntryEnabled) trace_.Exit("OnBeginAcceptChannel(TimeSpan,AsyncCallback,object)", asyncRes);
            return asyncRes;
        }
        #endregion

        #region OnEndAcceptChannel
        protected override TShape OnEndAcceptChannel(IAsyncResult result)
        {
            if (trace_.EntryEnabled) trace_.Entry("OnEndAcceptChannel(IAsyncResult)", result);
            TShape channel = default(TShape);

            // Results made by asyncIOHelper_ go through EndAsync, which reports timeouts and
            // failures. A plain AsyncResult made locally for a listener that is not open just
            // yields its stored channel.
            if (result is AsyncTimedResult || !(result is AsyncResult))
            {
                Exception ex;
                String timeout;
                channel = (TShape)asyncIOHelper_.EndAsync(result, out ex, out timeout);
                // OperationType.NONE is passed because a failed accept is not reported as part of
                // open or close.
                XmsChannelHelper.CheckExceptionAndTimeout(OperationType.NONE, ex, timeout, uri_.OriginalString);

            }
            else
            {
                channel = (TShape)((AsyncResult)result).End();
            }
            if (trace_.EntryEnabled) trace_.Exit("OnEndAcceptChannel(IAsyncResult)", channel);
            return channel;
        }
        #endregion

        #region OnBeginWaitForChannel
        protected override IAsyncResult OnBeginWaitForChannel(TimeSpan timeout, AsyncCallback callback, Object state)
        {
            if (trace_.EntryEnabled) trace_.Entry("OnBeginWaitForChannel(TimeSpan,AsyncCallback,object)", new object[] { timeout, callback, state });

            XmsChannelHelper.ValidateTimeout(timeout);
            AsyncResult innerAr = null;
            bool completeSelf = false;
            IAsyncResult asyncRes;
            lock (thisLock_)
            {
                // A listener that is not open completes the wait at once with true. The accept
                // that follows then returns a null channel.
                if (this.State != CommunicationState.Opened)
                {
                    innerAr = new AsyncResult(callback, state);
                    completeSelf = true;
                }
                else if (CanCreateChannel() == false)
                {
                    // The wait uses the caller's timeout. If the timer fires first,
                    // OnEndWaitForChannel gets no value back and returns false.
                    innerAr = asyncIOHelper_.BeginAsync(timeout, callback, state);
                    pendingWaitResults_.Enqueue(innerAr);
                    completeSelf = false;
                }
                else if (channelOpenPending_)
                {
                    innerAr = asyncIOHelper_.BeginAsync(timeout, callback, state);
                    pendingWaitResults_.Enqueue(innerAr);
                    completeSelf = false;
                }
                else
                {
                    // A slot is free and no channel is opening, so the wait succeeds at once. The
                    // unlimited timeout keeps the helper's timer out of it.
                    innerAr = asyncIOHelper_.BeginAsync(TimeSpan.MaxValue, callback, state);
                    completeSelf = true;
                }
            }

            if (completeSelf)
            {
                innerAr.SetCompletedAsSuccess(true, true);
            }
            asyncRes = innerAr;

            if (trace_.EntryEnabled) trace_.Exit("OnBeginWaitForChannel(TimeSpan,AsyncCallback,object)", asyncRes);
            return asyncRes;
        }
        #endregion

        #region OnEndWaitForChannel
        protected override Boolean OnEndWaitForChannel(IAsyncResult result)
        {
            if (trace_.EntryEnabled) trace_.Entry("OnEndWaitForChannel(IAsyncResult)", result);

            bool retVal = false;
            if (result is AsyncTimedResult || !(result is AsyncResult))
            {
                // Returns true only when the helper gives back a value, such as the true that
                // OnChannelOpened sets. A timeout leaves no value and gives false.
                retVal = (asyncIOHelper_.EndAsync(result) != null);
            }
            else
            {
                ((AsyncResult)result).End();
                retVal = true;
            }
            if (trace_.EntryEnabled) trace_.Exit("OnEndWaitForChannel(IAsyncResult)", retVal);
            return retVal;
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Each channel created by CreateChannelInstance reports here when it closes.
        /// </summary>
        private void OnChannelClosed(object sender, EventArgs args)
        {
            if (trace_.EntryEnabled) trace_.Entry("OnChannelClosed(object,EventArgs)", new object[] { sender, args });
            // A closed channel frees its slot, so queued accepts and waits are served as when a
            // channel has opened.
            lock (thisLock_)
            {
                numChannels--;
                // Setting the flag lets OnChannelOpened take the path that serves a queued accept,
                // just as it does after a real open.
                channelOpenPending_ = true;
            }
            OnChannelOpened(sender, args);
            if (trace_.EntryEnabled) trace_.Exit("OnChannelClosed(object,EventArgs)");
        }

        /// <summary>
        /// A fault in any one channel faults the whole listener.
        /// </summary>
        private void OnChannelFaulted(object sender, EventArgs args)
        {
            if (trace_.EntryEnabled) trace_.Entry("OnChannelFaulted(object,EventArgs)", new object[] { sender, args });
            Fault();
            if (trace_.EntryEnabled) trace_.Exit("OnChannelFaulted(object,EventArgs)");
        }

        /// <summary>
        /// Serves at most one queued accept and, only if none was served, at most one queued wait.
        /// Completions run outside the lock so callbacks cannot run while thisLock_ is held.
        /// </summary>
        private void OnChannelOpened(object sender, EventArgs args)
        {
            if (trace_.EntryEnabled) trace_.Entry("OnChannelOpened(object,EventArgs)", new object[] { sender, args });
            AsyncTimedResult innerAr = null;
            AsyncTimedResult waitAr = null;

            TShape channel = default(TShape);

            bool completeSelfAccept = false;
            bool completeSelfWait= false;
            lock (thisLock_)
            {
                if (channelOpenPending_ && CanCreateChannel())
                {
                    // Entries that have already completed, for example by timing out, are thrown
                    // away, and the loop moves to the next. Disabling the timer first stops an
                    // entry from timing out while it is being served.
                    while (pendingAcceptResults_.Count > 0 && !completeSelfAccept)
                    {
                        innerAr = (AsyncTimedResult)pendingAcceptResults_.Dequeue();
                        innerAr.DisableTimer();
                        if (!innerAr.IsCompleted)
                        {
                            if (this.State == CommunicationState.Opened)
                            {
                                completeSelfAccept = true;
                                // CreateChannelInstance sets the flag back to false if no slot is
                                // free. In that case no new channel was made, and the waits below
                                // are checked instead.
                                channel = CreateChannelInstance(ref completeSelfAccept);
                            }
                            else
                            {
                                completeSelfAccept = true;
                                channel = default(TShape);
                            }
                        }
                    }
                }

                // No new channel is on its way here, so the pending flag is cleared. A queued wait
                // can then be told that an accept would proceed.
                if (!completeSelfAccept || (object)channel == null)
                {
                    channelOpenPending_ = false;
                    if (CanCreateChannel()) 
                    {
                        while (pendingWaitResults_.Count > 0 && !completeSelfWait)
                        {
                            waitAr = (AsyncTimedResult)pendingWaitResults_.Dequeue();
                            waitAr.DisableTimer();
                            if (!waitAr.IsCompleted)
                            {
                                completeSelfWait = true;
                            }
                        }
                    }
                }
            }

            if (completeSelfAccept)
            {
                // Need to close channel if this call fails as the call won't take ownership
                if (!innerAr.SetCompletedAsSuccess(channel, false))
                {
                    channel.Abort();
                }
            }

            if (completeSelfWait)
            {
                // Passing false for the synchronous flag marks this completion as happening later,
                // on the thread that raised the channel event.
                waitAr.SetCompletedAsSuccess(true, false);
            }

            if (trace_.EntryEnabled) trace_.Exit("OnChannelOpened(object,EventArgs)");
        }


        #endregion
        #endregion

        #region Private Methods

        /// <summary>
        /// Returns null and sets channelCreated to false when the channel count is already at its
        /// limit. Callers already holding thisLock_ can enter again, since C# locks are re-entrant.
        /// </summary>
        private TShape CreateChannelInstance(ref bool channelCreated)
        {
            if (trace_.EntryEnabled) trace_.Entry("CreateChannelInstance(bool)", channelCreated);
            TShape channel = default(TShape);
            channelCreated = false;

            lock (thisLock_)
            {
                if (CanCreateChannel())
                {
                    // The constructor allows only the two shapes checked here, so anything that is
                    // not an input channel is a reply channel.
                    if (typeof(TShape) == typeof(IInputChannel))
                    {
                        channel = (TShape)(object)new XmsInputChannel(this, uri_, bufferManager_);
                    }
                    else
                    {
                        channel = (TShape)(object)new XmsReplyChannel(this, uri_, bufferManager_);
                    }
                    // The listener subscribes to each channel's events. Its close, fault and open
                    // then drive the channel count and the pending queues.
                    channel.Closed += new EventHandler(OnChannelClosed);
                    channel.Faulted += new EventHandler(OnChannelFaulted);
                    channel.Opened += new EventHandler(OnChannelOpened);
                    // OnChannelClosed gives the slot back.
                    numChannels++;
                    channelCreated = true;
                }
            }
            if (trace_.EntryEnabled) trace_.Exit("CreateChannelInstance(bool)", channel);
            return channel;
        }

        private bool CanCreateChannel()
        {
            if (trace_.EntryEnabled) trace_.Entry("CanCreateChannel()");

            // Without transactions, only one channel may exist at a time. With transactions, up to
            // MaxConcurrentCalls may exist. For example, with MaxConcurrentCalls 4 a fifth accept
            // queues only when transactions are enabled.
            int max = (transactionManager_.IsEnabled) ? maxConcurrentCalls_ : 1;

            bool retVal = numChannels < max;

            if (trace_.EntryEnabled) trace_.Exit("CanCreateChannel()", retVal);
            return retVal;
        }

        /// <summary>
        /// Releases this listener's reference on the shared connection resource. OnAbort calls it
        /// with throwExceptions false and OnBeginClose with true.
        /// </summary>
        protected void CloseInternal(bool throwExceptions)
        {
            try
            {
                // Only call this once            
                if (this.xmsConnectionResourceActive_)
                {
                    // The flag is cleared before the release. If RemoveReference throws, a later
                    // close or abort will not try to release again.
                    this.xmsConnectionResourceActive_ = false;
                    this.xmsConnectionResource_.RemoveReference(throwExceptions);
                }
            }
            catch (Exception ex)
            {
                if (throwExceptions)
                {
                    // The original error is kept as the inner exception of a
                    // CommunicationException that names the listener's URI.
                    Exception qe = ExceptionHelper.Create(typeof(CommunicationException),
                        "CLOSE_ERROR_WCFCH0308",
                        new Object[] { uri_.OriginalString },
                        trace_, null, ex);
                    throw qe;
                }
                else
                {
                    if (trace_.DebugEnabled) trace_.Debug("Exception ignored", ex);
                }
            }
        }

        #endregion

        #region Data Members
        /// <summary>
        /// Each closed generic type gets its own copy of this static field, so input and reply
        /// listeners trace through separate helpers.
        /// </summary>
        private static readonly TraceHelper trace_ = new TraceHelper(typeof(XmsChannelListener<TShape>));
        #endregion
    }
}
