/*
 * Exposes a browser for one destination with an optional selector, tied to a session, and hands
 * out enumerators built over a provider browser that is assigned after construction through
 * ProviderBrowser. GetEnumerator and Close both lock the session's shared sync object, so they run
 * one at a time with other work on that session. Each enumerator handed out is recorded, so Close
 * can close them all before detaching from the session and closing the provider browser. Equality
 * and hashing depend only on the destination and selector.
 */
namespace IBM.XMS.Client.Impl
{
   using System;
   using System.Collections;
   using IBM.XMS;
   using IBM.XMS.Util;
   using IBM.XMS.Provider;

   internal class XmsQueueBrowserImpl : XmsPropertyContextImpl,IQueueBrowser
   {
      private static readonly TraceComponent tc = Tr.Register(typeof(XmsQueueBrowserImpl), "XmsClientImpl", "IBM.XMS.NLS.CWSMQMessages");

      private IDestination queue_ = null;
      private String selector_ = null;
      /// <summary>
      /// Set through ProviderBrowser rather than the constructor; it must be assigned before
      /// GetEnumerator or Close, which both call it.
      /// </summary>
      ProviderQueueBrowser providerQueueBrowser_ = null;

      internal XmsSessionImpl session_ = null;
      internal State state_ = null;
      internal Object sessionSyncLock_ = null;
      /// <summary>
      /// Holds every enumerator returned by GetEnumerator so that Close can close each one.
      /// </summary>
      private ArrayList enums_ = ArrayList.Synchronized(new ArrayList(10));

      internal XmsQueueBrowserImpl(XmsSessionImpl session, IDestination queue, String selector)
      {
         if (tc.EntryEnabled) Tr.Entry(tc, "ctor(session,queue, selector)");

         try
         {
            // The browser starts in the STARTED state; state_ later rejects enumeration once
            // closed and tells Close whether it already ran.
            state_ = new State(State.STARTED);
            queue_ = queue;
            selector_ = selector;
            session_ = session;
            // Taken from the session so this browser locks on the same object as the session.
            sessionSyncLock_ = session.SessionSyncLock;
         }
         finally
         {
            if (tc.EntryEnabled) Tr.Exit(tc, "ctor(session,queue, selector)");
         }
      }

      public virtual String MessageSelector
      {
         get
         {
            if (tc.EntryEnabled) Tr.Entry(tc, "MessageSelector.get()");
            if (tc.DebugEnabled) Tr.Debug(tc, "MessageSelector.get()", selector_);
            if (tc.EntryEnabled) Tr.Exit(tc, "MessageSelector.get()");
            return selector_;
         }
      }

      public virtual IDestination Queue
      {
         get
         {
            if (tc.EntryEnabled) Tr.Entry(tc, "Queue.get()");
            if (tc.DebugEnabled) Tr.Debug(tc, "Queue.get()", queue_);
            if (tc.EntryEnabled) Tr.Exit(tc, "Queue.get()");
            return queue_;
         }
      }

      public virtual ProviderQueueBrowser ProviderBrowser
      {
         get
         {
            if (tc.EntryEnabled) Tr.Entry(tc, "ProviderBrowser.get()");
            if (tc.DebugEnabled) Tr.Debug(tc, "ProviderBrowser.get()", providerQueueBrowser_);
            if (tc.EntryEnabled) Tr.Exit(tc, "ProviderBrowser.get()");
            return providerQueueBrowser_;
         }
         set
         {
            if (tc.EntryEnabled) Tr.Entry(tc, "ProviderBrowser.set()");
            if (tc.DebugEnabled) Tr.Debug(tc, "ProviderBrowser.set()", value);
            providerQueueBrowser_ = value;
            if (tc.EntryEnabled) Tr.Exit(tc, "ProviderBrowser.set()");
         }
      }

      public IEnumerator GetEnumerator()
      {
         if (tc.EntryEnabled) Tr.Entry(tc, "Enumeration.get()");
         try
         {
            lock (sessionSyncLock_)
            {
               // After Close, asking for an enumerator fails with this message id instead of
               // reaching the closed provider browser.
               state_.CheckNotClosed("XMSCC0055");

               IEnumerator providerEnumeration = providerQueueBrowser_.Enumeration;
               XmsEnumImpl xmsEnumeration = new XmsEnumImpl(this, providerEnumeration);
               // Recording the wrapper lets Close shut it down later.
               enums_.Add(xmsEnumeration);

               return xmsEnumeration;
            } // End Of Sync
         }
         finally
         {
            if (tc.EntryEnabled) Tr.Exit(tc, "Enumeration.get()");
         }
      }

      public virtual void Close()
      {
         if (tc.EntryEnabled) Tr.Entry(tc, "Close()");

         try
         {
            lock (sessionSyncLock_)
            {
               // Close returns true when the browser was already closed, so a second Close returns
               // here and does nothing.
               if (state_.Close())
                  return;

               ((XmsDestinationImpl)queue_).DecrementUseCount();

               int i;
               XmsEnumImpl xmsEnum;
               // Enumerators are closed before the provider browser, so no wrapper outlives the
               // provider enumeration it reads.
               for (i = 0; i < enums_.Count; i++)
               {
                  xmsEnum = (XmsEnumImpl)enums_[i];
                  xmsEnum.Close();
               }
               enums_.Clear();

               // Detaches from the session before the provider browser is closed.
               session_.RemoveBrowser(this);

               providerQueueBrowser_.Close();
            } // End Of Sync
         }
         finally
         {
            if (tc.EntryEnabled) Tr.Exit(tc, "Close()");
         }
      }

      public override bool Equals(Object obj)
      {
         if (this == obj)
            return true;

         if (!(obj is XmsQueueBrowserImpl))
            return false;

         XmsQueueBrowserImpl other = (XmsQueueBrowserImpl)obj;
         // Browsers on different destinations are never equal, whatever their selectors.
         if (!queue_.Equals(other.queue_))
            return false;

         // Two browsers with no selector on the same destination are equal; a null selector never
         // equals a non-null one.
         if ((selector_ == null) && (other.selector_ == null))
            return true;

         if ((selector_ != null) && selector_.Equals(other.selector_))
            return true;

         return false;
      }


      public override int GetHashCode()
      {
         int result = 0;

         if (queue_ != null)
            result += queue_.GetHashCode();

         // The selector's hash is weighted by 11 and added to the queue's; for example, a queue
         // hash of 5 and a selector hash of 3 give 5 + 33 = 38.
         if (selector_ != null)
            result += 11 * selector_.GetHashCode();

         return result;
      }

      /// <summary>
      /// Releases the browser in the same way as Close.
      /// </summary>
      public void Dispose()
      {
         Close();
      }
   }
}
