/*
 * Represents one messaging connection. The constructor picks a provider factory from the
 * connection type name in the factory properties, and the provider connection is attached
 * afterwards through the ProviderConnection setter. That setter must run before ExceptionListener,
 * CreateSession, Start or Stop are used, because those members use providerConnection_ without
 * checking for null. The connection keeps a started/stopped/closed State, and state_ also serves
 * as the lock for the session list, the client ID flag and start/stop changes. Start, Stop and
 * Close are passed on to every registered session. Setting the client ID is only possible until an
 * operation fixes it.
 */
using System;
using System.Collections;
using IBM.XMS;
using IBM.XMS.Provider;
using IBM.XMS.Util;

namespace IBM.XMS.Client.Impl
{
    /// <summary>
    /// Implementation of IConnection
    /// </summary>
    internal class XmsConnectionImpl : XmsPropertyContextImpl, IConnection, IDisposable
    {
        /// <summary>
        /// Shared by all instances; every Tr call below checks tc.EntryEnabled or tc.DebugEnabled
        /// first, so tracing costs nothing when it is off.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(
            typeof(XmsConnectionImpl),
            "XmsClientImpl",
            "IBM.XMS.NLS.CWSMQMessages");

        protected internal static int DEFAULT_DUPS_THRESHOLD = 20;

        // The values held in state_, as in XmsSessionImpl.
        private const int STATE_STARTED = State.STARTED;

        private const int STATE_STOPPED = State.STOPPED;

        /// <summary>
        /// Object used to synchronize deleting of temporary
        /// destinations.
        /// </summary>
        private readonly object deleteTempDstnLock_ = new Object();

        #region Data Fields
        private ProviderFactoryFactory providerFactory_;
        private ProviderMessageFactory providerMessageFactory_;
        private ProviderXmsFactory providerXmsFactory_;
        /// <summary>
        /// Not created in this class; it stays null until the ProviderConnection setter assigns it.
        /// </summary>
        private ProviderConnection providerConnection_;
        /// <summary>
        /// Built on the first MetaData read and then reused.
        /// </summary>
        private IConnectionMetaData metaData_;
        /// <summary>
        /// Sits between the provider connection and the application's listener; it is the proxy,
        /// not the application listener, that gets registered with the provider.
        /// </summary>
        private XmsProviderExceptionListener exceptionListenerProxy_;
        /// <summary>
        /// Set to true by FixClientID and never reset here, so once true the ClientID setter always
        /// throws.
        /// </summary>
        private bool clientIDFixed_;
        /// <summary>
        /// Guarded by lock(state_); CreateSession adds entries and RemoveSession removes them.
        /// </summary>
        protected internal ArrayList sessions_;
        private ArrayList browsers_;
        /// <summary>
        /// Guarded by its own SyncRoot, not by state_, so temporary destination updates never wait
        /// on connection state changes.
        /// </summary>
        private ArrayList temporaryDestinations_;
        protected internal State state_;
        internal String connectionTypeName_;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public XmsConnectionImpl(XmsConnectionFactoryImpl connectionFactory)
            : base(connectionFactory.Properties, true)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "XmsConnectionImpl_ctor()");
            try
            {
                // A new connection starts out stopped, so sessions created before Start are
                // registered but not started.
                state_ = new State(STATE_STOPPED);
                sessions_ = new ArrayList();
                browsers_ = new ArrayList();
                // The XMSC_ASYNC_EXCEPTIONS value is handed to the proxy once here; changing the
                // property later does not rebuild the proxy.
                exceptionListenerProxy_ = new XmsProviderExceptionListener(
                    GetIntProperty("XMSC_ASYNC_EXCEPTIONS"));
                temporaryDestinations_ = new ArrayList();
                // The type name chooses which client factory supplies the provider factories; the
                // cast assumes GetClientFactory returns an XmsFactoryFactoryImpl.
                connectionTypeName_ = GetStringProperty("XMSC_CONNECTION_TYPE_NAME");
                XmsFactoryFactoryImpl ff =
                    (XmsFactoryFactoryImpl) XmsFactoryFactoryImpl.GetClientFactory(
                        connectionTypeName_);
                providerFactory_ = ff.ProviderFactoryFactory;
                // Message and XMS factories are cached so the internal getters below can hand them
                // out without going back through the factory.
                providerMessageFactory_ = providerFactory_.MessageFactory;
                providerXmsFactory_ = providerFactory_.XmsFactory;
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "XmsConnectionImpl_ctor()");
            }
        }
        #endregion

        #region Destructor
        /// <summary>
        /// Runs only when neither Close nor IDisposable.Dispose was called, since Dispose(true)
        /// suppresses finalization; Dispose(false) still closes the sessions and the provider
        /// connection.
        /// </summary>
        ~XmsConnectionImpl()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "XmsConnectionImpl_dctor()");
            try
            {
                // Dispose will release all the resources,
                // we don't need to do anything
                Dispose(false);
            }
            catch (XMSException e)
            {
                if (tc.DebugEnabled) Tr.Exception(tc, e);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "XmsConnectionImpl_dctor()");
            }
        }
        #endregion

        #region Public Methods
        /*
         * @see IPropertyContext#IsMessageProperty
         */
        internal override bool IsMessageProperty
        {
            get { return true; }
        }

        /*
         * @see IConnection#ClientID
         */
        public virtual String ClientID
        {
            get
            {
                String clientIDProp = null;

                if (tc.EntryEnabled) Tr.Entry(tc, "ClientID.get()");
                try
                {
                    // A closed connection fails with XMSCC0008 before the property is read.
                    state_.CheckNotClosed("XMSCC0008");
                    lock (state_)
                    {
                        clientIDProp = GetStringProperty("XMSC_CLIENT_ID");
                    }
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "ClientID.get()");
                }
                return clientIDProp;
            }

            set
            {
                InvalidClientIDException clientIDEx;
                IllegalStateException illegalStateEx;

                if (tc.EntryEnabled) Tr.Entry(tc, "ClientID.set()");
                try
                {
                    // Checks run in this order: fixed client ID (XMSCC3031), blank value
                    // (XMSCC0002), then an ID already present (XMSCC3032). For example, "   "
                    // trims to length 0 and is rejected as invalid.
                    if (clientIDFixed_)
                    {
                        illegalStateEx =
                            (IllegalStateException)
                            ExceptionHelper.Create(typeof(IllegalStateException),
                            "XMSCC3031", new object[] { value }, tc.NLSHelper, null);
                        if (tc.DebugEnabled) Tr.Exception(tc, illegalStateEx);
                        throw illegalStateEx;
                    }

                    if (value == null ||
                        value.Length == 0 ||
                        value.Trim().Length == 0)
                    {
                        clientIDEx = (InvalidClientIDException)
                            ExceptionHelper.Create(typeof(InvalidClientIDException),
                            "XMSCC0002", new object[] { value }, tc.NLSHelper, null);
                        if (tc.DebugEnabled) Tr.Exception(tc, clientIDEx);
                        throw clientIDEx;
                    }

                    // Also covers an ID that came in with the connection factory properties, so
                    // such an ID cannot be replaced here.
                    if (PropertyExists("XMSC_CLIENT_ID") &&
                        GetStringProperty("XMSC_CLIENT_ID") != null)
                    {
                        illegalStateEx =
                            (IllegalStateException)
                            ExceptionHelper.Create(typeof(IllegalStateException),
                            "XMSCC3032", new object[] { value }, tc.NLSHelper, null);
                        if (tc.DebugEnabled) Tr.Exception(tc, illegalStateEx);
                        throw illegalStateEx;
                    }

                    // This setter does not fix the client ID itself; a second call is blocked by
                    // the existence check above instead.
                    SetStringProperty("XMSC_CLIENT_ID", value);
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "ClientID.set()");
                }
            }
        }

        /*
         * @see IConnection#ExceptionListener
         */
        public virtual ExceptionListener ExceptionListener
        {
            get
            {
                ExceptionListener exceptionListener = null;

                if (tc.EntryEnabled) Tr.Entry(tc, "ExceptionListener.get()");
                try
                {
                    state_.CheckNotClosed("XMSCC0008");
                    exceptionListener = exceptionListenerProxy_.ExceptionListener;
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "ExceptionListener.get()");
                }
                return exceptionListener;
            }

            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "ExceptionListener.set()");
                try
                {
                    state_.CheckNotClosed("XMSCC0008");
                    // The client ID becomes fixed even when the same listener is assigned again.
                    FixClientID();
                    // The provider registration changes only when the listener actually changes.
                    // Null detaches the proxy from the provider connection; a non-null value
                    // registers the proxy, which forwards to the new listener.
                    if (exceptionListenerProxy_.ExceptionListener != value)
                    {
                        exceptionListenerProxy_.ExceptionListener = value;
                        if (value == null)
                        {
                            providerConnection_.ExceptionListener = null;
                        }
                        else
                        {
                            providerConnection_.ExceptionListener =
                                exceptionListenerProxy_;
                        }
                    }
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "ExceptionListener.set()");
                }
            }
        }

        /*
         * @see IConnection#MetaData
         */
        public virtual IConnectionMetaData MetaData
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "MetaData.get()");
                try
                {
                    state_.CheckNotClosed("XMSCC0008");
                    // Created without a lock, from the provider factory captured in the
                    // constructor.
                    if (metaData_ == null)
                    {
                        metaData_ = new XmsConnectionMetaDataImpl(providerFactory_);
                    }
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "MetaData.get()");
                }
                return metaData_;
            }
        }
        #endregion Public methods

        #region internal methods
        /// <summary>
        /// Returns the internal ProviderConnection
        /// </summary>
        /// <returns>ProviderConnection</returns>
        internal virtual ProviderConnection ProviderConnection
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "ProviderConnection.get()");
                if (tc.EntryEnabled) Tr.Exit(tc, "ProviderConnection.get()");
                return providerConnection_;
            }
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "ProviderConnection.set()", value);
                // The only place in this class where providerConnection_ is assigned.
                providerConnection_ = value;
                if (tc.EntryEnabled) Tr.Exit(tc, "ProviderConnection.set()");
            }
        }

        /// <summary>
        /// Returns the internal ProviderFactoryFactory
        /// </summary>
        /// <returns>ProviderFactoryFactory</returns>
        internal virtual ProviderFactoryFactory ProviderFactory
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "ProviderFactory.get()");
                if (tc.EntryEnabled) Tr.Exit(tc, "ProviderFactory.get()");
                return providerFactory_;
            }
            set
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "ProviderFactory.set()");
                providerFactory_ = value;
                if (tc.EntryEnabled) Tr.Exit(tc, "ProviderFactory.set()");
            }
        }

        /// <summary>
        /// Returns the ProviderMessageFactory
        /// </summary>
        /// <returns>ProviderMessageFactory</returns>
        internal virtual ProviderMessageFactory MessageFactory
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "MessageFactory.get()");
                if (tc.EntryEnabled) Tr.Exit(tc, "MessageFactory.get()");
                return providerMessageFactory_;
            }
        }

        /// <summary>
        /// Returns the ProviderXmsFactory
        /// </summary>
        /// <returns>ProviderXmsFactory</returns>
        internal virtual ProviderXmsFactory XmsFactory
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "XmsFactory.get()");
                if (tc.EntryEnabled) Tr.Exit(tc, "XmsFactory.get()");
                return providerXmsFactory_;
            }
        }

        /// <summary>
        /// Returns the connection state
        /// </summary>
        /// <returns>State</returns>
        protected internal virtual State State
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "State.get()");
                if (tc.EntryEnabled) Tr.Exit(tc, "State.get()");
                // The lock covers only the read of the reference; callers get the shared State
                // object itself and must lock it for compound checks.
                lock (state_)
                {
                    return state_;
                }
            }
        }

        /// <summary>
        /// Return the name of the connection type
        /// </summary>
        /// <returns>Connection type name</returns>
        internal virtual String ConnectionTypeName
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "ConnectionTypeName.get()");
                if (tc.EntryEnabled) Tr.Exit(tc, "ConnectionTypeName.get()");
                return connectionTypeName_;
            }
        }
        /// <summary>
        /// Return the LOCK object used to synchronize deletion
        /// of temporary destinations
        /// </summary>
        public Object DeleteTempDestnLock
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "DeleteTempDestnLock.get()");
                if (tc.EntryEnabled) Tr.Exit(tc, "DeleteTempDestnLock.get()");
                // This class only hands out this lock and never takes it itself, so code that
                // deletes temporary destinations must agree on using it.
                return deleteTempDstnLock_;
            }
        }
        #endregion

        #region Methods from IConnection
        public void Close()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Close()");
            try
            {
                // Same path as IDisposable.Dispose; both close eagerly and suppress the finalizer.
                Dispose(true);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "Close()");
            }
        }

        /// <summary>
        /// Closes the connection, its sessions and the provider connection
        /// </summary>
        public virtual void Dispose(bool disposing)
        {
            ArrayList localSessions;
            IEnumerator iterator;

            if (tc.EntryEnabled) Tr.Entry(tc, "Dispose(bool)");
            try
            {
                // If the close has alread been initiated, we don't
                // need to do anything
                if (state_.Close()) return;

                // Closing also fixes the client ID, so it cannot be set on a closed connection.
                FixClientID();

                // Stop receiving events concurrently if any
                exceptionListenerProxy_.ExceptionListener = null;
                // The listener is detached and the exception thread stopped before sessions close,
                // so teardown errors are not passed to the application.
                exceptionListenerProxy_.KillExceptionThread();

                // The clone and clear must be atomic so that other threads
                // can still call Close() if new sessions are added.
                lock (state_)
                {
                    // Enumerating a clone keeps the enumerator valid if closing a session removes
                    // it from sessions_. Monitor locks can be re-entered on the same thread, so
                    // RemoveSession does not block here.
                    localSessions = (ArrayList)sessions_.Clone();
                    iterator = localSessions.GetEnumerator();
                    while (iterator.MoveNext())
                    {
                        // Each session is closed in its own try block, so one failing session does
                        // not stop the others from closing.
                        try
                        {
                            ((XmsSessionImpl)iterator.Current).Close();
                        }
                        catch (Exception ex)
                        {
                            if (tc.DebugEnabled) Tr.Exception(tc, ex);
                        }
                    }
                    // Only the clone is cleared; sessions_ keeps whatever entries the sessions did
                    // not remove themselves.
                    localSessions.Clear();
                    localSessions = null;
                }

                // The provider connection is closed last, after every session, and only if one was
                // ever attached.
                if (providerConnection_ != null)
                {
                    providerConnection_.Close();
                }
            }
            catch (Exception e)
            {
                // Failures while closing are traced and not rethrown, so Close and Dispose do not
                // report them to the caller.
                if (tc.DebugEnabled) Tr.Exception(tc, e);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "Dispose(bool)");
                if (disposing)
                {
                    // Only the eager path suppresses finalization; the finalizer passes false,
                    // where suppression would be pointless.
                    GC.SuppressFinalize(this);
                }
            }
        }

        public virtual ISession CreateSession(bool transacted,
            AcknowledgeMode ackMode)
        {
            XmsSessionImpl session = null;
            IBM.XMS.Provider.ProviderSession providerSession;

            if (tc.EntryEnabled) Tr.Entry(tc, "CreateSession(boo,AcknowledgeMode)");
            try
            {
                state_.CheckNotClosed("XMSCC0008");
                // Enum.IsDefined rejects integers cast to AcknowledgeMode that name no member.
                // Transactional is also refused for a non-transacted session: CreateSession(false,
                // Transactional) throws INVALID_VALUE_CWSIA0003.
                if (!Enum.IsDefined(typeof(AcknowledgeMode), ackMode) ||
                    (ackMode == AcknowledgeMode.Transactional && !transacted))
                {
                    throw XMSErrUtils.NewException(typeof(XMSException),
                        "INVALID_VALUE_CWSIA0003",
                        new object[] { "acknowledgeMode", ackMode },
                        null,
                        this);
                }

                FixClientID();

                // Force the ack mode to transactional, if it's a transacted session
                if (transacted)
                {
                    // A transacted session always ends up Transactional, whatever defined mode was
                    // passed; for example (true, any other mode) passes validation and is changed
                    // here.
                    ackMode = AcknowledgeMode.Transactional;
                }

                // A virtual hook, so a subclass can return its own session type while this method
                // still does the wiring.
                session = InstantiateSession(transacted, ackMode);
                session.SetIntProperty("XMSC_ACKNOWLEDGE_MODE", (int)ackMode);
                // XMSC_TRANSACTED is true exactly when the mode is Transactional, which after the
                // override above means exactly when transacted is true.
                session.SetBooleanProperty("XMSC_TRANSACTED",
                    ackMode == AcknowledgeMode.Transactional);

                // Requires providerConnection_; if the provider throws here, the session is
                // returned to nobody and is never added to sessions_.
                providerSession = providerConnection_.CreateSession(session, ackMode);
                session.ProviderSession = providerSession;
                
                lock (state_)
                {
                    // Checking the state and adding to the list under one lock means a concurrent
                    // Start either finds this session in sessions_ or this code sees STARTED. In
                    // both cases the session gets started.
                    if (state_.Equals(STATE_STARTED))
                    {
                        session.Start();
                    }
                    sessions_.Add(session);
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "CreateSession(boo,AcknowledgeMode)");
            }
            return session;
        }

        /*
         * @see IConnection#Start()
         */
        public virtual void Start()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Start()");
            try
            {
                // The provider connection starts before the closed check and before any session,
                // so it is running by the time sessions start.
                providerConnection_.Start();
                FixClientID();
                lock (state_)
                {
                    state_.CheckNotClosed("XMSCC0008");
                    // Only a stopped connection starts its sessions; calling Start again while
                    // started restarts the provider but leaves the sessions alone.
                    if (state_.Equals(STATE_STOPPED))
                    {
                        int size = sessions_.Count;
                        for (int i = 0; i < size; i++)
                        {
                            ((XmsSessionImpl)sessions_[i]).Start();
                        }
                        // The state changes only after every session started; if one throws, the
                        // state stays STOPPED while the earlier sessions remain started.
                        state_.SetState(STATE_STARTED);
                    }
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "Start()");
            }
        }

        /*
         * @see IConnection#Stop()
         */
        public virtual void Stop()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Stop()");
            try
            {
                FixClientID();
                lock (state_)
                {
                    state_.CheckNotClosed("XMSCC0008");
                    // Both states pass, so Stop on an already stopped connection stops every
                    // session again. Sessions are stopped before the provider connection, the
                    // reverse of Start.
                    if (state_.Equals(STATE_STARTED) ||
                        state_.Equals(STATE_STOPPED))
                    {
                        int size = sessions_.Count;
                        for (int i = 0; i < size; i++)
                        {
                            ((XmsSessionImpl)sessions_[i]).Stop();
                        }
                        state_.SetState(STATE_STOPPED);
                    }
                    // Called while state_ is still locked, so it cannot interleave with a
                    // concurrent Start or CreateSession.
                    providerConnection_.Stop();
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "Stop()");
            }
        }

        /*
         * @see IProviderConnectionContext#ReportException(XMSException,boolean)
         */
        public virtual void ReportException(XMSException e, bool connectionBroken)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ReportException(XMSException,bool)");
            try
            {
                // Whether and how the exception reaches the application is left to the proxy,
                // which holds the registered listener.
                exceptionListenerProxy_.OnException(e, connectionBroken);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ReportException(XMSException,bool)");
            }
        }

        //----------------------------------------------------------------------
        // protected methods
        //----------------------------------------------------------------------
        protected internal virtual XmsSessionImpl InstantiateSession(bool transacted,
            AcknowledgeMode acknowledgeMode)
        {
            XmsSessionImpl session = null;

            if (tc.EntryEnabled) Tr.Entry(tc, "InstantiateSession(bool,AcknowledgeMode)");
            try
            {
                // The session keeps this connection as its parent.
                session = new XmsSessionImpl(transacted, acknowledgeMode, this);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "InstantiateSession(bool,AcknowledgeMode)");
            }
            return session;
        }

        /*
         * @see IProviderConnectionContext#RemoveSession(XmsSessionImpl)
         */
        protected internal virtual void RemoveSession(XmsSessionImpl session)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "RemoveSession(XmsSessionImpl)");
            try
            {
                lock (state_)
                {
                    // ArrayList.Remove drops the first matching entry and does nothing if the
                    // session is not listed.
                    sessions_.Remove(session);
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "RemoveSession(XmsSessionImpl)");
            }
        }

        /// <summary>
        /// Marks the client ID as fixed, so that it can no longer be set
        /// </summary>
        protected internal virtual void FixClientID()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "FixClientID()");
            lock (state_)
            {
                // One-way: nothing in this class sets the flag back to false.
                clientIDFixed_ = true;
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "FixClientID()");
        }

        /// <summary>
        /// Adds the temporary destination to the list of temporary
        /// destinations
        /// </summary>
        /// <param name="tempDest">Tempoarary destination to add
        /// </param>
        protected internal virtual void AddTemporaryDestination(
            IDestination tempDest)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "AddTemporaryDestination(IDestination)");
            try
            {
                // Creating a temporary destination fixes the client ID; removing one does not.
                FixClientID();
                lock (temporaryDestinations_.SyncRoot)
                {
                    temporaryDestinations_.Add(tempDest);
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "AddTemporaryDestination(IDestination)");
            }
        }

        /// <summary>
        /// Removes the temporary destinationfrom the list of temporary
        /// destinations
        /// </summary>
        /// <param name="tempDest">Tempoarary destination to remove
        /// </param>
        protected internal virtual void RemoveTemporaryDestination(
            IDestination tempDest)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "RemoveTemporaryDestination(IDestination)");
            try
            {
                lock (temporaryDestinations_.SyncRoot)
                {
                    // Does nothing if the destination is not in the list.
                    temporaryDestinations_.Remove(tempDest);
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "RemoveTemporaryDestination(IDestination)");
            }
        }
        #endregion
        
        #region XmsPropertyContext methods

        /// <summary>
        /// Validates if the specified property is valid
        /// </summary>
        /// <param name="name">name of the property</param>
        /// <param name="value">value of the property</param>
        /// <returns>true, if the new value is successfully set
        /// </returns>
        public override bool ValidateProperty(String name, Object value)
        {
            bool validationResult = false;

            if (tc.EntryEnabled) Tr.Entry(tc, "ValidateProperty(String,Object)");
            try
            {
                // A closed connection rejects every property change with XMSCC0008.
                state_.CheckNotClosed("XMSCC0008");
                // Until a provider connection is attached every property is accepted; afterwards
                // the provider's answer is returned as is.
                if (providerConnection_ != null)
                {
                    validationResult =
                        providerConnection_.ValidateProperty(name, value);
                }
                else
                {
                    validationResult = true;
                }
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ValidateProperty(String,Object)");
            }
            return validationResult;
        }
        #endregion

        // ---------------------------------------------------------------------
        // IDisposable methods
        // ---------------------------------------------------------------------
        #region IDisposable methods
        void IDisposable.Dispose()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Dispose()");
            try
            {
                // Explicit interface implementation, so callers reach it through IDisposable (for
                // example a using block) or through Close.
                Dispose(true);
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "Dispose()");
            }
        }
        #endregion
    }
}
