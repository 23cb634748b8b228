/*
 * Server-side WCF reply channel that takes request messages from an XMS destination and wraps each
 * one in an XmsRequestContext. Opening runs through AsyncIOHelper and uses the listener's shared
 * connection. It creates a receive session with its consumer, and a reply session that is either
 * separate and non-transacted or, when the listener's local transaction manager is enabled, the
 * receive session itself plus a channel-level transaction context. The synchronous and Begin/End
 * receive and wait calls lead into ReceiveRequestInternal, which reads the consumer under the
 * receive session's lock and handles timeout, closing, fault and poison-message cases. Wait calls
 * park the request they pull in cachedRequest_, which the next receive returns first. Closing
 * releases each session reference once and closes the transaction context; the connection stays
 * with the listener.
 */
namespace IBM.XMS.WCF
{
    using System;
    using System.Text;
    using IBM.XMS;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Configuration;
    using Diag = System.Diagnostics;

    // This class is responsible for receiving new service requests via IBM MQ (or Integration Bus).
    // The server-side application corresponds to this channel.
    // The following WCF service functions are implemented:
    //   Open(), Close(), Abort()
    //   BeginReceiveRequest(), BeginTryReceiveRequest(), BeginWaitForRequest()
    // Service requests must be sent via XmsRequestChannel, which must be created from XmsRequestChannelFactory.
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Approved")]
    internal class XmsReplyChannel : ChannelBase, IReplyChannel
    {
        // Fields

        private MessageEncoder encoder_;
        /// <summary>
        /// Buffer pool passed to message conversion and to every XmsRequestContext this channel
        /// creates.
        /// </summary>
        private BufferManager bufferManager_;
        /// <summary>
        /// Consumer on xmsDest_, created from the receive session during open; it is read only
        /// while xmsSessionLock_ is held.
        /// </summary>
        private IMessageConsumer xmsMsgConsumer_;
        /// <summary>
        /// Listener cast from the ChannelManagerBase argument; it supplies the encoder factory,
        /// connection factory, destination, connection resource and local transaction manager, and
        /// its Faulted event also faults this channel.
        /// </summary>
        private XmsChannelListener<IReplyChannel> listener_;
        /// <summary>
        /// Request taken by WaitForRequest or BeginWaitForRequest and held for the next receive;
        /// ReceiveRequestInternal returns it without reading the consumer and then clears it. Only
        /// one request is held at a time.
        /// </summary>
        private RequestContext cachedRequest_;
        /// <summary>
        /// Runs the open, close and receive operations; it is created with 0 and opened in the
        /// constructor, and OnAbort aborts it with a CommunicationException.
        /// </summary>
        private AsyncIOHelper asyncIOHelper_;
        /// <summary>
        /// CallerThread when the listener's local transaction manager is enabled, otherwise
        /// Concurrent; fixed in the constructor and passed to every BeginAsync call.
        /// </summary>
        private AsyncIOHelper.RunMode asyncIORunMode_;

        /// <summary>
        /// Session that owns the consumer; it is transacted when local transactions are enabled.
        /// </summary>
        private XmsSessionResource xmsReceiveSessionResource_;
        /// <summary>
        /// Session exposed through XmsReplySessionResource; in transactional mode this is the same
        /// object as the receive session, and CloseInternal sets it to null.
        /// </summary>
        private XmsSessionResource xmsReplySessionResource_;
        /// <summary>
        /// Set right after the receive session is created and cleared in CloseInternal, so its
        /// reference is removed at most once.
        /// </summary>
        private bool xmsReceiveSessionResourceActive_;
        /// <summary>
        /// Stays false when the reply session is the receive session, so the shared session is
        /// released only once.
        /// </summary>
        private bool xmsReplySessionResourceActive_;
        /// <summary>
        /// Lock object taken from the receive session in the open operation; it is null until open
        /// has run, so receive and wait calls rely on the channel being opened first.
        /// </summary>
        private Object xmsSessionLock_;

        /// <summary>
        /// Guards session creation in the open operation and teardown in CloseInternal.
        /// </summary>
        private readonly Object thisLock_;
        /// <summary>
        /// Non-null only after an open with local transactions enabled; it is bound to the receive
        /// session.
        /// </summary>
        private LocalTransactionManager.TransactionContext localTxContext_;

        /// <summary>
        /// Copied from the listener and null-checked together with the destination.
        /// </summary>
        private IConnectionFactory[] xmsConnFact_;
        /// <summary>
        /// Destination that the consumer created during open reads from.
        /// </summary>
        private IDestination xmsDest_;

        /// <summary>
        /// URI named in the timeout, communication, abort and close exceptions this channel raises.
        /// </summary>
        private Uri via_;

        // Tracing
        private static readonly TraceHelper trace_ = new TraceHelper(typeof(XmsReplyChannel));

        // Constructors

        internal XmsReplyChannel(ChannelManagerBase listener, Uri via, BufferManager bufferManager)
            : base(listener)
        {
            // Tracing is guarded by EntryEnabled so argument arrays are built only when entry
            // tracing is on.
            if (trace_.EntryEnabled)
            {
                trace_.Entry("<init>XmsReplyChannel(ChannelManagerBase,Uri,BufferManager)", listener, via, bufferManager);
            }

            // arguments must NOT be null
            if (listener == null
                || via == null
                || bufferManager == null)
            {
                // A null argument is reported through FFDCHelper under probe WCF006001; the
                // constructor does not return or throw here.
                FFDCHelper.WriteFFST("XmsReplyChannel.constructor", "WCF006001",
                        this, listener, via, bufferManager);
            }

            // Any ChannelManagerBase that is not an XmsChannelListener<IReplyChannel> makes this
            // cast throw InvalidCastException.
            listener_ = (XmsChannelListener<IReplyChannel>)listener;

            via_ = via;

            // get encoder (if binary encoder, custom set applies)
            encoder_ = listener_.MessageEncoderFactory.Encoder;

            bufferManager_ = bufferManager;

            // The helper is opened here so it is ready before the first OnBeginOpen or receive
            // call schedules work on it.
            asyncIOHelper_ = new AsyncIOHelper(0);
            asyncIOHelper_.Open();

            // init.
            xmsReceiveSessionResourceActive_ = false;
            xmsReplySessionResourceActive_ = false;

            thisLock_ = new Object();

            // Connection factory and destination come from the listener; the channel only reads
            // them.
            xmsConnFact_ = listener_.xmsConnectionFactory;
            xmsDest_ = listener_.xmsDestination;

            if (xmsConnFact_ == null || xmsDest_ == null)
            {
                FFDCHelper.WriteFFST("XmsReplyChannel.constructor", "????????",
                        this, xmsConnFact_, xmsDest_);
            }

            // The run mode is chosen once. For example, a listener with local transactions enabled
            // makes every open and receive run on the calling thread.
            asyncIORunMode_ = listener_.LocalTransactionManager.IsEnabled
                            ? AsyncIOHelper.RunMode.CallerThread
                            : AsyncIOHelper.RunMode.Concurrent;

            // The channel's own Faulted event and the listener's both lead to OnFault, so a
            // listener fault also moves this channel to Faulted.
            this.Faulted += new EventHandler(OnFault);
            listener_.Faulted += new EventHandler(OnFault);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("<init>XmsReplyChannel(ChannelManagerBase,Uri,BufferManager)");
            }
        }

        // Access to internals
        public XmsSessionResource XmsReplySessionResource
        {
            // Null before open and again after CloseInternal has run.
            get { return xmsReplySessionResource_; }
        }

        public IDestination Destination
        {
            get { return xmsDest_; }
        }

        public EndpointAddress LocalAddress
        {
            get { return null; /* not supported at this moment */ }
        }

        public Uri Via
        {
            get { return via_; }
        }

        /// <summary>
        /// Null unless local transactions are enabled and the channel has been opened.
        /// </summary>
        public LocalTransactionManager.TransactionContext LocalTxContext
        {
            get { return localTxContext_; }
        }

        // Service functions

        public override T GetProperty<T>()
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("GetProperty<T>()");
            }

            T retVal;

            // this is the interface implemented
            if (typeof(T) == typeof(IReplyChannel))
            {
                // Only a request for IReplyChannel is answered by the channel itself; any other
                // type goes to the listener below.
                retVal = (T)(this as IReplyChannel);
                if (trace_.EntryEnabled)
                {
                    trace_.Exit("GetProperty<T>()", retVal, 1);
                }
                return retVal;
            }

            // the listener answers for its channels, with the encoder and the message version
            retVal = listener_.GetProperty<T>();
            if (trace_.EntryEnabled)
            {
                trace_.Exit("GetProperty<T>()", retVal, 3);
            }
            return retVal;
        }

        private void OnFault(Object sender, EventArgs args)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("OnFault(object,EventArgs)", sender, args);
            }

            // When the channel's own Faulted event triggers this handler the state is already
            // Faulted, so Fault is not called a second time.
            if (this.State != CommunicationState.Faulted)
            {
                this.Fault();
            }

            if (trace_.EntryEnabled)
            {
                trace_.Exit("OnFault(object,EventArgs)");
            }
        }

        // Channel state & lock-related members

        /// <summary>
        /// channel-level abort
        /// </summary>
        protected override void OnAbort()
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("OnAbort()");
            }

            // Abort releases the sessions without throwing and without letting transactional work
            // complete.
            CloseInternal(false, false);

            // The helper receives a CommunicationException naming via_, which it can hand to
            // operations still pending on it.
            Exception t = ExceptionHelper.Create(typeof(CommunicationException),
                "CHANNEL_ABORTED_WCFCH0330", new Object[] { via_.OriginalString },
                trace_, null);

            asyncIOHelper_.Abort(t);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("OnAbort()");
            }
        }

        protected override void OnClose(TimeSpan timeout)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("OnClose(TimeSpan)", timeout);
            }

            // Synchronous close reuses the asynchronous path and waits in OnEndClose, so errors
            // and timeouts come out in the same way for both.
            IAsyncResult result = OnBeginClose(timeout, null, null);
            OnEndClose(result);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("OnClose(TimeSpan)");
            }
        }

        protected override void OnOpen(TimeSpan timeout)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("OnOpen(TimeSpan)", timeout);
            }

            // Synchronous open likewise runs the asynchronous operation and surfaces its failure
            // or timeout through OnEndOpen.
            IAsyncResult result = OnBeginOpen(timeout, null, null);
            OnEndOpen(result);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("OnOpen(TimeSpan)");
            }
        }

        public RequestContext ReceiveRequest()
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("ReceiveRequest()");
            }

            // DefaultReceiveTimeout comes from ChannelBase.
            RequestContext retVal = ReceiveRequest(DefaultReceiveTimeout);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("ReceiveRequest()", retVal);
            }
            return retVal;
        }

        public RequestContext ReceiveRequest(TimeSpan timeout)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("ReceiveRequest(TimeSpan)", timeout);
            }

            RequestContext retVal;
            // False means the wait ran out with no message and becomes a timeout exception. When
            // the channel is closing or closed, TryReceiveRequest returns true with a null
            // context, so this method returns null instead.
            if (!TryReceiveRequest(timeout, out retVal))
            {
                XmsChannelHelper.ThrowTimeoutException(OperationType.RECEIVE, timeout.ToString(), via_.OriginalString);
            }

            if (trace_.EntryEnabled)
            {
                trace_.Exit("ReceiveRequest(TimeSpan)", retVal);
            }
            return retVal;
        }

        public bool TryReceiveRequest(TimeSpan timeout, out RequestContext context)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("TryReceiveRequest(TimeSpan,out RequestContext)", timeout, "context : out");
            }

            bool retVal = false;

            context = null;

            // A closing or closed channel reports success with a null context, which tells the WCF
            // dispatcher that input has ended instead of reporting a timeout.
            if (this.State == CommunicationState.Closed || this.State == CommunicationState.Closing)
            {
                if (trace_.EntryEnabled)
                {
                    trace_.Exit("TryReceiveRequest(TimeSpan,out RequestContext)", true, 1);
                }
                return true;
            }

            // Any other state that is not Opened throws here, before the timeout is checked.
            this.ThrowIfDisposedOrNotOpen();
            XmsChannelHelper.ValidateTimeout(timeout);

            try
            {
                retVal = ReceiveRequestInternal(timeout, out context);
            }
            catch (Exception ex)
            {
                if (trace_.EntryEnabled)
                {
                    trace_.catchBlock("TryReceiveRequest(TimeSpan,out RequestContext)", ex);
                }
                // Any exception from the internal receive is passed to ThrowCommsException
                // together with via_.
                XmsChannelHelper.ThrowCommsException(OperationType.RECEIVE, ex, via_.OriginalString);
            }

            if (trace_.EntryEnabled)
            {
                trace_.Exit("TryReceiveRequest(TimeSpan,out RequestContext)", retVal, 2);
            }
            return retVal;
        }

        public bool WaitForRequest(TimeSpan timeout)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("WaitForRequest(TimeSpan)", timeout);
            }

            RequestContext request = null;
            // The session lock is held across the receive so the request is cached before another
            // receiver can take the lock. The lock is a reentrant Monitor, so the nested lock
            // inside ReceiveRequestInternal on the same object does not block.
            lock (xmsSessionLock_)
            {
                if (TryReceiveRequest(timeout, out request))
                {
                    // On a closed or closing channel the request is null, so the cache is cleared
                    // and true is still returned.
                    cachedRequest_ = request;
                    if (trace_.EntryEnabled)
                    {
                        trace_.Exit("WaitForRequest(TimeSpan)", true, 1);
                    }
                    return true;
                }
            }

            if (trace_.EntryEnabled)
            {
                trace_.Exit("WaitForRequest(TimeSpan)", false, 2);
            }
            return false;
        }

        protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, Object state)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("OnBeginClose(TimeSpan,AsyncCallback,object)"
                    , timeout, callback, state);
            }

            // Close first releases the sessions, wrapping errors and letting transactional work
            // complete, and then closes the helper within the timeout.
            XmsChannelHelper.ValidateTimeout(timeout);
            CloseInternal(true, true);
            IAsyncResult result = asyncIOHelper_.BeginClose(timeout, callback, state);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("OnBeginClose(TimeSpan,AsyncCallback,object)", result);
            }
            return result;
        }

        protected override void OnEndClose(IAsyncResult result)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("OnEndClose(IAsyncResult)", result);
            }

            Exception ex;
            String timeout;
            // The helper reports a failure or an expired timeout, and CheckExceptionAndTimeout
            // turns either into an exception for the close.
            asyncIOHelper_.EndClose(result, out ex, out timeout);
            XmsChannelHelper.CheckExceptionAndTimeout(OperationType.CLOSE, ex, timeout, via_.OriginalString);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("OnEndClose(IAsyncResult)");
            }
        }

        protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, Object state)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("OnBeginOpen(TimeSpan,AsyncCallback,object)"
                    , timeout, callback, state);
            }

            // The timeout is validated before the open work is scheduled.
            XmsChannelHelper.ValidateTimeout(timeout);

            // I/O operation to be executed asynchronously
            AsyncIOOperation ioOper = delegate(AsyncTimedResult ar, Object param)
            {
                if (trace_.EntryEnabled)
                {
                    trace_.Entry("AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)"
                        , ar, param);
                }

                // Despite its name, this flag is set when the open has to be undone: when
                // SetCompletedAsSuccess returns false or when an exception was caught. The finally
                // block then releases whatever sessions were created.
                bool isOpenSucceed = false;
                try
                {
                    XmsConnectionResource connResource;
                    lock (thisLock_)
                    {
                        // The connection belongs to the listener; the channel only creates
                        // sessions on it.
                        connResource = listener_.xmsConnectionResource;

                        if (connResource == null)
                        {
                            FFDCHelper.WriteFFST("AsyncIOOperation[XmsReplyChannel.OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", "????????",
                                    null, "xmsConnectionResource_");
                            // no return here
                        }

                        // separate session for transactional receive
                        // or when two-way
                        xmsReceiveSessionResource_ = new XmsSessionResource(connResource, listener_.LocalTransactionManager.IsEnabled);
                        // The flag is set as soon as the session exists, so a failure while
                        // creating the consumer or reply session still lets CloseInternal release
                        // it.
                        xmsReceiveSessionResourceActive_ = true;
                        // create the message consumer
                        xmsMsgConsumer_ = xmsReceiveSessionResource_.Session.CreateConsumer(xmsDest_);
                        // save the session lock object
                        xmsSessionLock_ = xmsReceiveSessionResource_.SessionLock;

                        // single session is shared among receive and reply function in case of transactional communication
                        xmsReplySessionResource_ = listener_.LocalTransactionManager.IsEnabled ? xmsReceiveSessionResource_
                                                                                               : new XmsSessionResource(connResource, false);
                        // For example, with transactions enabled there is one session and one
                        // RemoveReference at close; without them there are two sessions, and both
                        // flags are true.
                        xmsReplySessionResourceActive_ = listener_.LocalTransactionManager.IsEnabled ? false : true;

                        // create channel-level transaction
                        if (listener_.LocalTransactionManager.IsEnabled)
                        {
                            // The context is bound to the receive session, which is also the reply
                            // session in this mode.
                            localTxContext_ = listener_.LocalTransactionManager.CreateContext(xmsReceiveSessionResource_);
                        }
                    }

                    // make sure to have ar notified
                    if (!ar.SetCompletedAsSuccess(null, false))
                    {
                        // SetCompletedAsSuccess returning false sends the finally block into
                        // cleanup, just as a caught exception does.
                        isOpenSucceed = true;
                    }
                }
                catch (Exception ex)
                {
                    if (trace_.EntryEnabled)
                    {
                        trace_.catchBlock("AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", ex);
                    }
                    // The failure is stored on the result for OnEndOpen to rethrow, and the flag
                    // makes the finally block clean up the partial open.
                    ar.SetCompletedAsFailure(ex, false);
                    isOpenSucceed = true;
                }
                finally
                {
                    if (isOpenSucceed)
                    {
                        // we are not supposed to be here but just in case
                        // clean up what have been done
                        CloseInternal(false, false);
                    }
                }

                if (trace_.EntryEnabled)
                {
                    trace_.Exit("AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)");
                }
            };
            // The timeout given here governs the result, and OnEndOpen reports its expiry as an
            // open timeout.
            IAsyncResult result = asyncIOHelper_.BeginAsync(ioOper, asyncIORunMode_, timeout, callback, state);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("OnBeginOpen(TimeSpan,AsyncCallback,object)", result);
            }
            return result;
        }

        protected override void OnEndOpen(IAsyncResult result)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("OnEndOpen(IAsyncResult)", result);
            }

            Exception ex;
            String timeout;
            // The exception and the timeout text from the helper are checked together, so either
            // one fails the open.
            asyncIOHelper_.EndAsync(result, out ex, out timeout);
            XmsChannelHelper.CheckExceptionAndTimeout(OperationType.OPEN, ex, timeout, via_.OriginalString);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("OnEndOpen(IAsyncResult)");
            }
        }

        public IAsyncResult BeginReceiveRequest(AsyncCallback callback, Object state)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("BeginReceiveRequest(AsyncCallback,object)", callback, state);
            }

            // Both BeginReceiveRequest overloads start the try form. The difference shows up at
            // the end: EndReceiveRequest turns a false result into a timeout exception.
            IAsyncResult result = BeginTryReceiveRequest(DefaultReceiveTimeout, callback, state);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("BeginReceiveRequest(AsyncCallback,object)", result);
            }
            return result;
        }

        public IAsyncResult BeginReceiveRequest(TimeSpan timeout, AsyncCallback callback, Object state)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("BeginReceiveRequest(TimeSpan,AsyncCallback,object)"
                    , timeout, callback, state);
            }

            IAsyncResult result = BeginTryReceiveRequest(timeout, callback, state);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("BeginReceiveRequest(TimeSpan,AsyncCallback,object)", result);
            }
            return result;
        }

        public RequestContext EndReceiveRequest(IAsyncResult result)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("EndReceiveRequest(IAsyncResult)", result);
            }

            RequestContext context;
            String timeout;
            // The timeout text comes from the helper's result and is placed in the exception
            // message.
            if (!EndReceiveRequestInternal(result, out context, out timeout))
            {
                XmsChannelHelper.ThrowTimeoutException(OperationType.RECEIVE, timeout, via_.OriginalString);
            }

            if (trace_.EntryEnabled)
            {
                trace_.Exit("EndReceiveRequest(IAsyncResult)", context);
            }
            return context;
        }

        public IAsyncResult BeginTryReceiveRequest(TimeSpan timeout, AsyncCallback callback, Object state)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("BeginTryReceiveRequest(TimeSpan,AsyncCallback,object)"
                    , timeout, callback, state);
            }

            // Closed or closing: a plain AsyncResult is completed at once with true and no I/O is
            // scheduled. EndReceiveRequestInternal recognises that type and reports success with a
            // null context.
            if (this.State == CommunicationState.Closed || this.State == CommunicationState.Closing)
            {
                AsyncResult ar = new AsyncResult(callback, state);
                ar.SetCompletedAsSuccess(true, false);
                IAsyncResult result = ar;
                
                if (trace_.EntryEnabled)
                {
                    trace_.Exit("BeginTryReceiveRequest(TimeSpan,AsyncCallback,object)", result, 1);
                }
                return result;
            }

            // This check is done only after the closed case, so closing a channel never makes a
            // pending receive call throw here.
            this.ThrowIfDisposedOrNotOpen();
            XmsChannelHelper.ValidateTimeout(timeout);

            AsyncIOOperation ioOper = delegate(AsyncTimedResult ar, Object param)
            {
                if (trace_.EntryEnabled)
                {
                    trace_.Entry("AsyncIOOperation[BeginTryReceiveRequest(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)"
                        , ar, param);
                }

                RequestContext context = null;
                // The timer is turned off before the blocking receive, and the span it returns
                // becomes the consumer's wait, so the receive itself enforces the rest of the
                // time.
                TimeSpan remainingTime = ar.DisableTimer();
                try
                {
                    // True with a context completes as success, false completes as a timeout, and
                    // any exception completes as a failure for the End call to rethrow.
                    if (ReceiveRequestInternal(remainingTime, out context))
                    {
                        ar.SetCompletedAsSuccess(context, false);
                    }
                    else
                    {
                        ar.SetCompletedAsTimeout(false);
                    }
                }
                catch (Exception ex)
                {
                    if (trace_.EntryEnabled)
                    {
                        trace_.catchBlock("AsyncIOOperation[BeginTryReceiveRequest(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", ex);
                    }

                    ar.SetCompletedAsFailure(ex, false);
                }

                if (trace_.EntryEnabled)
                {
                    trace_.Exit("AsyncIOOperation[BeginTryReceiveRequest(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)");
                }
            };
            // With CallerThread mode this delegate runs on the calling thread before
            // BeginTryReceiveRequest returns.
            IAsyncResult asyncResult = asyncIOHelper_.BeginAsync(ioOper, asyncIORunMode_, timeout, callback, state);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("BeginTryReceiveRequest(TimeSpan,AsyncCallback,object)", asyncResult, 2);
            }
            return asyncResult;
        }

        public bool EndTryReceiveRequest(IAsyncResult result, out RequestContext context)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("EndTryReceiveRequest(IAsyncResult,out RequestContext)", result, "context : out");
            }

            String timeout;
            // The timeout text is dropped; false alone tells the caller that no request arrived in
            // time.
            bool retVal = EndReceiveRequestInternal(result, out context, out timeout);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("EndTryReceiveRequest(IAsyncResult,out RequestContext)", retVal);
            }
            return retVal;
        }

        public IAsyncResult BeginWaitForRequest(TimeSpan timeout, AsyncCallback callback, Object state)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("BeginWaitForRequest(TimeSpan,AsyncCallback,object)"
                    , timeout, callback, state);
            }

            if (this.State == CommunicationState.Closed || this.State == CommunicationState.Closing)
            {
                AsyncResult ar = new AsyncResult(callback, state);
                // Same pre-completed result as in BeginTryReceiveRequest, so EndWaitForRequest
                // returns true on a closed channel.
                ar.SetCompletedAsSuccess(true, false);
                IAsyncResult result = ar;

                if (trace_.EntryEnabled)
                {
                    trace_.Exit("BeginWaitForRequest(TimeSpan,AsyncCallback,object)", result, 1);
                }
                return result;
            }

            this.ThrowIfDisposedOrNotOpen();
            XmsChannelHelper.ValidateTimeout(timeout);

            AsyncIOOperation ioOper = delegate(AsyncTimedResult ar, Object param)
            {
                if (trace_.EntryEnabled)
                {
                    trace_.Entry("AsyncIOOperation[BeginWaitForRequest(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)"
                        , ar, param);
                }

                Exception workEx = null;
                bool succeeded = false;
                RequestContext request = null;
                TimeSpan remainingTime;
                // The timer is turned off and the request cached while the session lock is held,
                // so no other receiver can run between the pull and the caching.
                lock (xmsSessionLock_)
                {
                    remainingTime = ar.DisableTimer();
                    try
                    {
                        succeeded = ReceiveRequestInternal(remainingTime, out request);
                        if (succeeded)
                        {
                            // The request stays cached for the next receive; the completion below
                            // also carries it, but EndWaitForRequest discards it.
                            cachedRequest_ = request;
                        }
                    }
                    catch (Exception ex)
                    {
                        if (trace_.EntryEnabled)
                        {
                            trace_.catchBlock("AsyncIOOperation[BeginWaitForRequest(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", ex);
                        }

                        workEx = ex;
                    }

                }

                // Completion is signalled after the lock is released, so a callback run from it
                // does not hold the session lock.
                if (workEx != null)
                {
                    // will be taken care by the delegate
                    ar.SetCompletedAsFailure(workEx, false);
                }
                else
                {
                    if (succeeded)
                    {
                        ar.SetCompletedAsSuccess(request, false);
                    }
                    else
                    {
                        ar.SetCompletedAsTimeout(false);
                    }
                }

                if (trace_.EntryEnabled)
                {
                    trace_.Exit("AsyncIOOperation[BeginWaitForRequest(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)");
                }
            };
            IAsyncResult asyncResult = asyncIOHelper_.BeginAsync(ioOper, asyncIORunMode_, timeout, callback, state);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("BeginWaitForRequest(TimeSpan,AsyncCallback,object)", asyncResult, 2);
            }
            return asyncResult;
        }

        public bool EndWaitForRequest(IAsyncResult result)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("EndWaitForRequest(IAsyncResult)", result);
            }

            String timeout;
            RequestContext context;
            // The context is thrown away here; the request itself is still held in cachedRequest_.
            bool retVal = EndReceiveRequestInternal(result, out context, out timeout);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("EndWaitForRequest(IAsyncResult)", retVal);
            }
            return retVal;
        }

        // It is to trigger the Fault state for the testing purposes.
        public void TriggerFaultState()
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("TriggerFaultState()");
            }

            // Fault raises the Faulted event, which OnFault handles without faulting the channel
            // again.
            Fault();

            if (trace_.EntryEnabled)
            {
                trace_.Exit("TriggerFaultState()");
            }
        }

        // Internal helper functions

        public bool ReceiveRequestInternal(TimeSpan timeout, out RequestContext context)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("ReceiveRequestInternal(TimeSpan,out RequestContext)", timeout, "context : out");
            }

            bool retVal = false;
            bool isWorkEnlisted = false;
            // Timeout mapping for the consumer: TimeSpan.Zero becomes -1, which selects
            // ReceiveNoWait below, TimeSpan.MaxValue becomes 0, which is passed to Receive as the
            // wait-forever value, and any other span is truncated to whole milliseconds, so 1.9 ms
            // waits 1 ms. A span that truncates to 0 or less also becomes -1.
            IMessage xmsMsg = null;
            Int64 timeoutInMillis;

            if (timeout == TimeSpan.Zero)
            {
                timeoutInMillis = -1;
            }
            else if (timeout == TimeSpan.MaxValue)
            {
                timeoutInMillis = 0;
            }
            else
            {
                timeoutInMillis = (Int64)(timeout.TotalMilliseconds);
                if (timeoutInMillis <= 0)
                {
                    timeoutInMillis = -1;
                }
            }

            // for transactional pull with TimeSpan.MaxValue, it should be turned off
            // temporarily since no one can promote the short tx to a long tx while
            // it is stucking on receive (forever)
            bool mustBeLessThanMax;
            // Runs only when a transaction context exists and nothing is cached. If Entry and
            // PromoteScopeToManager both return true, the read goes ahead. Otherwise
            // isWorkEnlisted is set, the consumer read below is skipped, xmsMsg stays null, and an
            // open channel returns false as if the wait had timed out.
            if (localTxContext_ != null &&
                cachedRequest_ == null)
            {
                mustBeLessThanMax = false;
                if (localTxContext_.Entry())
                {
                    if (localTxContext_.PromoteScopeToManager())
                    {
                        mustBeLessThanMax = true;
                    }
                }

                if (!mustBeLessThanMax)
                {
                    isWorkEnlisted = true;
                }
            }

            // The cache and the consumer are used only inside this lock, which is shared with the
            // wait methods.
            lock (xmsSessionLock_)
            {
                Exception tryReceiveEx = null;

                // A channel that is not Opened also skips the read. For example, a Faulted channel
                // falls through to the no-message path below and throws
                // CommunicationObjectFaultedException.
                if (!isWorkEnlisted && this.State == CommunicationState.Opened)
                {
                    if (cachedRequest_ != null)
                    {
                        // A cached request is returned before any consumer read or transaction
                        // check, even when the timeout is zero.
                        context = cachedRequest_;
                        cachedRequest_ = null;

                        if (trace_.EntryEnabled)
                        {
                            trace_.Exit("ReceiveRequestInternal(TimeSpan,out RequestContext)", true, 1);
                        }
                        return true;
                    }

                    try
                    {
                        // Per the mapping above, -1 polls without waiting; any other value,
                        // including 0 for an unlimited wait, goes to Receive.
                        if (timeoutInMillis == -1)
                        {
                            xmsMsg = xmsMsgConsumer_.ReceiveNoWait();
                        }
                        else
                        {
                            xmsMsg = xmsMsgConsumer_.Receive(timeoutInMillis);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (trace_.EntryEnabled)
                        {
                            trace_.catchBlock("ReceiveRequestInternal(TimeSpan,out RequestContext)", ex, 1);
                        }
                        // The exception is kept rather than thrown, so the state checks below
                        // decide whether it faults the channel.
                        tryReceiveEx = ex;
                    }
                }

                // transactional receive doesn't allow any non-transactional work items
                if (localTxContext_ != null && xmsMsg != null && !localTxContext_.WorkEnlisted())
                {
                    // Dropping the reference sends the call down the no-message path, which
                    // cancels the transaction context.
                    xmsMsg = null;
                }

                // check if a message has been arrived
                if (xmsMsg == null)
                {
                    // no message received
                    context = null;

                    if (localTxContext_ != null)
                    {
                        // The transaction context is cancelled whenever no message is handed out.
                        localTxContext_.Cancel();
                    }

                    Exception rethrow = null;
                    bool faulted = false;

                    // Closing or Closed
                    if (this.State == CommunicationState.Closed || this.State == CommunicationState.Closing)
                    {
                        // Closing or closing down during the wait returns true with a null
                        // context, matching the closed-state early return in TryReceiveRequest.
                        retVal = true;
                    }
                    // Faulted
                    else if (this.State == CommunicationState.Faulted)
                    {
                        rethrow = new CommunicationObjectFaultedException();
                    }
                    else
                    {
                        if (tryReceiveEx == null)
                        {
                            // Open, no message and no error: a plain timeout.
                            retVal = false;
                        }
                        else
                        {
                            // A receive error on an open channel faults the channel and is then
                            // rethrown to the caller.
                            faulted = true;
                            rethrow = tryReceiveEx;
                        }
                    }

                    if (faulted)
                    {
                        Fault();
                    }

                    if (localTxContext_ != null)
                    {
                        localTxContext_.Cancel();
                    }

                    if (rethrow != null)
                    {
                        if (trace_.EntryEnabled)
                        {
                            trace_.throwBlock("ReceiveRequestInternal(TimeSpan,out RequestContext)", rethrow, 1);
                        }
                        throw rethrow;
                    }
                }
                else
                {
                    Message req = null;
                    try
                    {
                        // The XMS message is decoded with the channel's encoder and buffer pool; a
                        // failure here takes the poison-message path below.
                        req = XmsChannelHelper.ConvertToWCFMessage(xmsMsg, encoder_, bufferManager_);
                        if (trace_.DebugEnabled)
                        {
                            TraceHelper.WcfMessageReceived(req);
                        }

                        // The context keeps this channel, the decoded message and the raw XMS
                        // message.
                        context = new XmsRequestContext(this, req, bufferManager_, encoder_, xmsMsg);

                        // avoid autocomplete for transactional receive
                        if (localTxContext_ != null)
                        {
                            localTxContext_.SetAutoComplete(false);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (trace_.EntryEnabled)
                        {
                            trace_.catchBlock("ReceiveRequestInternal(TimeSpan,out RequestContext)", ex, 2);
                        }

                        // Decoding failed, so the message is passed to HandlePoisonMessage along
                        // with the consumer and whether the session is transacted. A non-null
                        // result means the channel cannot continue: it faults, rolls back and
                        // throws that result.
                        Exception fault = XmsChannelHelper.HandlePoisonMessage(
                            xmsMsgConsumer_, xmsMsg
                            , localTxContext_ != null
                            , via_.OriginalString);

                        if (fault != null)
                        {
                            // channel-level fault
                            Fault();

                            if (localTxContext_ != null)
                            {
                                localTxContext_.Rollback();
                            }

                            if (trace_.EntryEnabled)
                            {
                                trace_.throwBlock("ReceiveRequestInternal(TimeSpan,out RequestContext)", fault, 3);
                            }
                            throw fault;
                        }

                        // Otherwise the transaction is committed and a CommunicationException
                        // naming via_ and the message's JMSMessageID is thrown, carrying the
                        // decoding error.
                        if (localTxContext_ != null)
                        {
                            localTxContext_.Commit();
                        }

                        Exception rethrow = ExceptionHelper.Create(typeof(CommunicationException),
                            "POISON_MESSAGE_WCFCH0320", new Object[] { via_.OriginalString, xmsMsg.JMSMessageID },
                            trace_, null, ex);

                        if (trace_.EntryEnabled)
                        {
                            trace_.throwBlock("ReceiveRequestInternal(TimeSpan,out RequestContext)", rethrow, 4);
                        }
                        throw rethrow;
                    }

                    // A request context was built, so the call reports success.
                    retVal = true;
                }
            }// lock

            if (trace_.EntryEnabled)
            {
                trace_.Exit("ReceiveRequestInternal(TimeSpan,out RequestContext)", retVal, 2);
            }
            return retVal;
        }

        private bool EndReceiveRequestInternal(IAsyncResult result, out RequestContext context, out String timeout)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("EndReceiveRequestInternal(IAsyncResult,out RequestContext,out String)", result, "context : out", "timeout : out");
            }

            bool retVal = false;

            // Only a plain AsyncResult that is not an AsyncTimedResult comes from the closed-state
            // shortcuts; ending it gives true with a null context and no timeout text.
            if (!(result is AsyncTimedResult) && (result is AsyncResult))
            {
                ((AsyncResult)result).End();
                timeout = null;
                context = null;
                retVal = true;
            }
            else
            {
                Exception ex;
                // A null timeout is passed to the check so only exceptions are thrown here; an
                // expired timer is reported as false below.
                Object received = asyncIOHelper_.EndAsync(result, out ex, out timeout);
                XmsChannelHelper.CheckExceptionAndTimeout(OperationType.RECEIVE, ex, null, via_.OriginalString);

                // Non-null timeout text means the helper's timer expired. EndReceiveRequest turns
                // this into an exception, while EndTryReceiveRequest and EndWaitForRequest return
                // false.
                if (timeout != null)
                {
                    context = null;
                    retVal = false;
                }
                else
                {
                    // A non-null result that is not a RequestContext is reported through
                    // FFDCHelper before the cast. A null result gives true with a null context.
                    if (received != null && !(received is RequestContext))
                    {
                        FFDCHelper.WriteFFST("XmsReplyChannel.EndReceiveRequestInternal", "WCF006002",
                                this, received);
                    }

                    context = (RequestContext)received;
                    retVal = true;
                }
            }

            if (trace_.DebugEnabled)
            {
                trace_.Debug("Return context?: ", context == null ? "no" : "yes");
                trace_.Debug("Return timeout: ", timeout);
            }

            if (trace_.EntryEnabled)
            {
                trace_.Exit("EndReceiveRequestInternal(IAsyncResult,out RequestContext,out String)", retVal);
            }
            return retVal;
        }

        /// <summary>
        /// Called by abort with (false, false), by close with (true, true) and by a failed open
        /// with (false, false). throwExceptions decides whether errors become a CLOSE_ERROR
        /// CommunicationException or are only traced. The second flag is passed to the transaction
        /// context's Close.
        /// </summary>
        protected void CloseInternal(bool throwExceptions, bool allowTransactionalWorkToComplete)
        {
            try
            {
                lock (thisLock_)
                {
                    if (xmsReceiveSessionResourceActive_)
                    {
                        // The flag is cleared before RemoveReference, so a throwing release is not
                        // retried by a later call.
                        xmsReceiveSessionResourceActive_ = false;
                        xmsReceiveSessionResource_.RemoveReference(throwExceptions);
                    }

                    if (xmsReplySessionResourceActive_)
                    {
                        xmsReplySessionResourceActive_ = false;
                        // In transactional mode this flag is false, so the shared session is
                        // released only through the receive branch.
                        xmsReplySessionResource_.RemoveReference(throwExceptions);
                    }

                    // connection resource will be released by the creator, XmsChannelListener

                    if (localTxContext_ != null)
                    {
                        // The context is closed while thisLock_ is held, after both session
                        // references have been released.
                        localTxContext_.Close(allowTransactionalWorkToComplete);
                    }

                    // A request still held in the cache is only noted in the trace here.
                    if (cachedRequest_ != null && trace_.DebugEnabled)
                    {
                        trace_.Debug("Request discarded from message cache: ", cachedRequest_);
                    }

                    // control what method to call
                    xmsReplySessionResource_ = null;
                }
            }
            catch (Exception ex)
            {
                if (throwExceptions)
                {
                    // The original exception goes to ExceptionHelper.Create together with via_
                    // when the CommunicationException is built.
                    CommunicationException comm = (CommunicationException)
                        ExceptionHelper.Create(typeof(CommunicationException),
                            "CLOSE_ERROR_WCFCH0308", new Object[] { via_.OriginalString },
                            trace_, null, ex, null);
                    throw comm;
                }
                else
                {
                    if (trace_.DebugEnabled)
                    {
                        // With throwExceptions false, as in abort and failed open, errors are only
                        // traced and the caller carries on.
                        trace_.Debug("Exception ignored", ex);
                    }
                }
            }
        }
    }
}
