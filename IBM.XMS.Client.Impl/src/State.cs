/*
 * Tracks an object's lifecycle as one integer code, set at construction, through SetState or
 * through Close. SetState accepts only codes inside the public minState..maxState window, while
 * Close moves straight to CLOSED under the same lock and reports whether the state was already
 * CLOSED. Closed and CheckNotClosed let callers refuse work once closed, and Equals compares a
 * State with another State or with a bare int code.
 */
using System;
using System.Resources;

using IBM.XMS.Util;
using System.Text;

namespace IBM.XMS.Client.Impl
{
    public class State{
        public const int NOT_INITIALIZED = 0;
        public const int STARTED = 1;
        public const int STOPPED = 2;
        public const int CLOSED = 3;
        public const int DISCONNECTED = 4;
        // Closed because of an exception; read by XmsEnumImpl.HasMoreElements.
        public const int EX_CLOSED = 5;
        /// <summary>
        /// Lower bound for SetState; it stays at zero unless changed, so NOT_INITIALIZED is the
        /// lowest accepted code by default.
        /// </summary>
        public int minState;

        // To hold the current state
        private int state_;

        /// <summary>
        /// Upper bound for SetState; with DISCONNECTED (4) as the limit, SetState(EX_CLOSED) is
        /// ignored unless a caller raises maxState to 5.
        /// </summary>
        public int maxState = DISCONNECTED;

        /// <summary>
        /// Held by the writes in SetState and Close and by both Equals methods; Closed, GetState
        /// and CheckNotClosed read state_ without it.
        /// </summary>
        private readonly Object stateLock_ = new Object();

        /// <summary>
        /// XMS trace component for this class
        /// </summary>
        private static readonly TraceComponent tc =
                Tr.Register(typeof(State),
                            "XmsClientImpl",
                            "IBM.XMS.NLS.CWSMQMessages");

        // No arg constructor
        public State() : base() 
        {
          if (tc.EntryEnabled) Tr.Entry(tc, "State_ctor()");
          if (tc.EntryEnabled) Tr.Exit(tc, "State_ctor()");
        }

        // Constructor with argument
        public State(int initialState) : base()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "State_ctor(int)");
            // Unlike SetState, no range check is made here, so any code, EX_CLOSED included, can
            // be the starting state.
            state_ = initialState;
            if (tc.EntryEnabled) Tr.Exit(tc, "State_ctor(int)");
        }


        /// <summary>
        /// True only for CLOSED; EX_CLOSED and DISCONNECTED both report false.
        /// </summary>
        protected internal virtual bool Closed
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Closed_get()");
                if (tc.EntryEnabled) Tr.Exit(tc, "Closed_get()");
                return state_ == CLOSED; 
            }
        }

        public virtual int GetState()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "GetState()");
            if (tc.EntryEnabled) Tr.Exit(tc, "GetState()");
            return state_;
        }

        public virtual void SetState(int newState)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetState(int)");

            // Out-of-range codes are dropped without an error; with the default bounds,
            // SetState(5) leaves the state unchanged.
            if (newState >= minState && newState <= maxState)
            {
                // new state is one of the valid states - serialized it too
                lock (stateLock_)
                {
                    state_ = newState;
                }
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "SetState(int)");
        }

        /// <summary>
        /// Returns false to the call that moves the state to CLOSED and true to every later call,
        /// so a caller can tell whether it did the closing. The minState/maxState window is not
        /// consulted.
        /// </summary>
        public virtual bool Close(){

            if (tc.EntryEnabled) Tr.Entry(tc, "Close()");

            bool yesAlreadyClosed;
            try
            {

                // Testing and setting under one lock keeps two concurrent Close calls from both
                // seeing a non-CLOSED state and both returning false.
                lock (stateLock_)
                {
                    if (state_ == CLOSED)
                    {
                        // indicate that CLOSE was already done since the previous
                        // state was CLOSED before we did the (del req) close
                        yesAlreadyClosed = true;
                        return yesAlreadyClosed;
                    }

                    // We are closing the endpoint
                    state_ = CLOSED;
                    yesAlreadyClosed = false;
                }
            }
            finally
            {
                // Runs on the early return as well, so entry and exit trace lines stay paired.
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Close()");
            }
            return yesAlreadyClosed;
        }


        protected internal virtual void CheckNotClosed(String message)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "CheckNotClosed(String)");

            try
            {
                // Only CLOSED throws; every other code, EX_CLOSED included, passes.
                if (state_ == CLOSED)
                {
                    throw (IllegalStateException)ExceptionHelper.Create(typeof(IllegalStateException),
                        message, new Object[1], new NLSHelper("IBM.XMS.NLS.CWSIRMessages"), null);
                }
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "CheckNotClosed(String)");
            }

        }

        public override bool Equals(Object otherState)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Equals(int)");
            try
            {

                // Equals(State) takes this same lock again on the same thread; Monitor locks are
                // reentrant, so the nested lock does not block.
                lock (stateLock_)
                {
                    // Anything other than a boxed int or another State, including null, compares
                    // unequal; GetHashCode is not overridden to match.
                    if (otherState is State)
                        return Equals((State)otherState);
                    return otherState is int && state_ == (int)otherState;
                }

            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "Equals(int)");
            }
        }

        public bool Equals(State otherState)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Equals(State)");
            try
            {

                lock (stateLock_)
                {
                    // Only this instance's lock is held; the other State's value is read without
                    // its lock.
                    return state_ == otherState.state_;
                }

            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "Equals(State)");
            }
        }

        /// <summary>
        /// Overridden ToString() method allows access to state
        /// object data when debugging
        /// 
        /// Possible values at time of note are
        /// 
        ///  NOT_INITIALIZED = 0;
        ///	 STARTED 	     = 1;
        ///	 STOPPED 	     = 2;
        ///	 CLOSED 	     = 3
        ///	 DISCONNECTED    = 4;
        /// 
        /// </summary>
        /// <returns>the textual representation of this object</returns>
        public override String ToString()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ToString()");
            try
            {
                // base.ToString() gives the full type name, so state 2 yields
                // "IBM.XMS.Client.Impl.State STOPPED".
                StringBuilder sb = new StringBuilder(base.ToString());
                sb.Append(" ");

                // EX_CLOSED has no branch here, so it prints ??UNKNOWN??, as does any code outside
                // 0..4.
                if (state_ == NOT_INITIALIZED)
                    sb.Append("NOT INITIALIZED");
                else if (STARTED == state_)
                    sb.Append("STARTED");
                else if (STOPPED == state_)
                    sb.Append("STOPPED");
                else if (CLOSED == state_)
                    sb.Append("CLOSED");
                else if (DISCONNECTED == state_)
                    sb.Append("DISCONNECTED");
                else
                    sb.Append("??UNKNOWN??");

                return sb.ToString();
            }
            finally
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "ToString()");
            }
        }

    };
}// end of namespace
