/*
 * Wraps a queue browser's provider-level enumerator so that each step yields an XMS message
 * instead of a provider message. MoveNext advances the provider enumerator through
 * HasMoreElements, then converts its current item with NextElement and caches the result for
 * Current. Advancing and converting each take the browser's session lock, and each checks the
 * state object it shares with the browser. Closing the enumerator closes that shared state, so the
 * browser is affected as well.
 */
using System;
using System.Collections;
using IBM.XMS.Util;
using IBM.XMS.Client.Impl;
using IBM.XMS.Provider;

namespace IBM.XMS.Client.Impl
{
    class XmsEnumImpl : IEnumerator
    {
        /// <summary>
        /// This is the browser that created the enumerator. Its session, lock object and state are
        /// used by the operations below.
        /// </summary>
        XmsQueueBrowserImpl enclosingInstance_;

        // Tracks the current state of this object
        private State state_ = null;
        
        private static readonly TraceComponent tc = Tr.Register(typeof(XmsMessageImpl), 
                                                                "XmsClientImpl",
                                                                "IBM.XMS.NLS.CWSMQMessages");


        /// <summary>
        /// The provider enumerator is taken as it stands and is not advanced here, so the first
        /// MoveNext moves onto the first provider message.
        /// </summary>
        internal XmsEnumImpl(XmsQueueBrowserImpl myInstance, System.Collections.IEnumerator providerEnum)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "XmsEnumImpl_ctor(myInstance, providerEnum)");
            enclosingInstance_ = myInstance;
            providerEnum_ = providerEnum;

            // Take a reference to the 'state' variable from our enclosing 'parent'
            state_ = enclosingInstance_.state_;
            if (tc.EntryEnabled) Tr.Exit(tc, "XmsEnumImpl_ctor(myInstance, providerEnum)");
        }

        /// <summary>
        /// Conversion is eager. When the provider has another item, it becomes an XMS message here,
        /// so conversion failures are thrown from MoveNext rather than from Current.
        /// </summary>
        public virtual bool MoveNext()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "MoveNext()");
            bool result;

            result = this.HasMoreElements();
            if (result == true)
            {
                tempAuxObj_ = this.NextElement();
            }    
            if (tc.DebugEnabled ) Tr.Debug(tc, "MoveNext()", this.tempAuxObj_);
            if (tc.EntryEnabled) Tr.Exit(tc, "MoveNext()");
            return result;
        }

        /// <summary>
        /// Only the cached message is dropped. The provider enumerator is not rewound, so later
        /// MoveNext calls continue from its current position.
        /// </summary>
        public virtual void Reset()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Reset()");

            if (tc.EntryEnabled) Tr.Exit(tc, "Reset()");
            tempAuxObj_ = null;
        }

        /// <summary>
        /// Returns the message cached by the last MoveNext that found an item, or null before the
        /// first one or after Reset.
        /// </summary>
        public virtual Object Current
        {
            get
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "Current.get()");
                if (tc.DebugEnabled) Tr.Debug(tc, "Current.get()", this.tempAuxObj_);
                if (tc.EntryEnabled) Tr.Exit(tc, "Current.get()");
                return tempAuxObj_;
            }
        }

        private System.Object tempAuxObj_ = null;


        /// <summary>
        /// The provider's current item is cast to ProviderMessage. An item of another type
        /// therefore throws InvalidCastException before any conversion happens.
        /// </summary>
        public virtual System.Object NextElement()
        {
            lock (enclosingInstance_.sessionSyncLock_)
            {
                if (tc.EntryEnabled) Tr.Entry(tc, "NextElement()");
                IMessage result = null;
                // The shared state is checked before the provider item is read.
                state_.CheckNotClosed("NextElement()");
                ProviderMessage pm = (ProviderMessage)providerEnum_.Current;
                
                try 
                {
                    try
                    {
                        // Conversion uses the browser's session and that session's connection type
                        // name.
                        result =
                            XmsMessageImpl.InboundXmsInstance(pm,
                            enclosingInstance_.session_,
                            enclosingInstance_.session_.ConnectionTypeName);
                    
                    }
                    catch (XMSException x)
                    {
                        if (tc.DebugEnabled)
                            Tr.Exception(tc, x);
                        // The conversion error is wrapped here and thrown to the caller.
                        MessageConversionFailed mcf = (MessageConversionFailed)
                                                        XMSErrUtils.NewException(
                                                        typeof(MessageConversionFailed),
                                                        XmsErrorMessages.INBOUND_MSG_ERROR,
                                                        new Object[] { pm },
                                                        x);
                        throw mcf;
                    }

                    // An empty conversion ends up here and is reported as an invalid
                    // enumerator state.
                    if (result == null)
                    {
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "Current.get(): Invalid enumerator state.");
                        throw new InvalidOperationException();
                    }
                }
                finally
                {
                    if (tc.EntryEnabled) Tr.Exit(tc, "NextElement()");
                }
                return result;
            }
        }

        /// <summary>
        /// The state object belongs to the browser, so closing it here closes the browser's state
        /// too.
        /// </summary>
        public virtual void Close()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Close()");
            state_.Close();
            if (tc.EntryEnabled) Tr.Exit(tc, "Close()");
        }

        /// <summary>
        /// The provider enumeration is advanced only by HasMoreElements, under the session lock.
        /// </summary>
        IEnumerator providerEnum_ = null;

        /// <summary>
        /// Determines whether more objects can be obtained through this enumeration.
        /// Returns true, if and only if calling <code>nextElement</code> would
        /// succeed. Returns false, otherwise.
        /// </summary>

        private bool HasMoreElements()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "HasMoreElements()");
            try
            {
                lock (enclosingInstance_.sessionSyncLock_)
                {
                    // A closed or EX_CLOSED state ends the enumeration quietly instead of
                    // throwing. In that case the provider enumerator is left where it is.
                    if (state_.GetState() == State.CLOSED ||
                        state_.GetState() == State.EX_CLOSED)
                        return false;
                    
                    return providerEnum_.MoveNext();
                }
            }
            finally 
            {
                if (tc.EntryEnabled) Tr.Exit(tc, "HasMoreElements()");
            }
        }   
    }
}
