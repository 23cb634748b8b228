using System;
using System.Collections;
using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Impl
{
  /// <summary>
  /// Browses a queue without consuming messages. Each enumerator owns its own core browser session,
  /// and every one it creates is tracked in enums_ so that Dispose can close them all.
  /// </summary>
  internal class QueueBrowser : PropertyContext, IQueueBrowser, IPropertyContext
  {
    private static readonly TraceComponent tc = Tr.Register(
      typeof(QueueBrowser),
      "XmsExternal",
      "IBM.XMS.NLS.CWSIAXMSMessages" );

    private Session             session_;         // Session used for browsing.
    private Destination         destination_;     // Destination being browsed.
    private String              selector_;        // Selector being used.
    private String              jsDestName_;      // Name of destination.
    private ISICoreConnection coreConn_; // Core connection
    private State               state_;           // State of the browser.
    /// <summary>
    /// Set once the constructor's enumerator exists; from then on GetEnumerator hands out
    /// firstEnum_ once, then builds a fresh browser on each call.
    /// </summary>
    private bool                createdFirst_;    // Is the first enumerator created?
    /// <summary>
    /// Created in the constructor so that a bad selector, destination or authority fails at
    /// construction rather than at first enumeration.
    /// </summary>
    private IEnumerator         firstEnum_;       // First enumerator.
    /// <summary>
    /// Also the lock object that serialises GetEnumerator against Dispose.
    /// </summary>
    private ArrayList           enums_;           // List of created enumerators.
    private SelectionCriteriaFactory selectionCriteriaFactory_;
    private Hashtable           properties_ = new Hashtable();


    // Used to implement IEnumerable
    private class EnumImpl : IEnumerator
    {
      /// <summary>
      /// Also the lock object for Reset, Current, MoveNext and Close, so nextMsg_ and state_ change
      /// under one monitor.
      /// </summary>
      private IBrowserSession bs_;           // Core browser.
      private State       state_;        // Browser state.
      /// <summary>
      /// Set by MoveNext and consumed by Current. Null means there is no message to read until the
      /// next successful MoveNext.
      /// </summary>
      private ISIBusMessage nextMsg_;    // Next message to be returned.

      // Used by: InstantiateBrowser.
      public EnumImpl(IBrowserSession browserSession)
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "ctor()");
        bs_ = browserSession;
        if (tc.EntryEnabled)
          Tr.Exit(tc, "ctor()");
      }

      //#################################################################
      // From IEnumerator
      //#################################################################
      public void Reset()
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "Reset()");
        try
        {
          lock (bs_) // Needed to synchronize with MoveNext
          {
            // Once MoveNext has run out of messages (Disconnected) or Close has run, Reset throws
            // instead of rewinding the core browser.
            if (state_ != State.Closed && state_ != State.Disconnected)
            {
              // Ask the core browser to reset.
              bs_.Reset();
              nextMsg_ = null;
            }
            else
              throw XMSErrUtil.NewException(
                          typeof(InvalidOperationException),
                          "BROWSER_CLOSED_CWSIA0142",
                          null,
                          null,
                          this,
                          tc,
                          null );
          }
        }
        finally
        {
          if (tc.EntryEnabled)
            Tr.Exit(tc, "Reset()");
        }
      }
      public object Current
      {
        get
        {
          if (tc.EntryEnabled)
            Tr.Entry(tc, "Current.get()");
          try
          {
            IMessage msg = null;
            // This is synchronized because we do not want the message
            // to disappear before we have a chance to use it.
            lock (bs_) // Needed to synchronize with MoveNext
            {
              // Only Closed is rejected here. A Disconnected enumerator falls through to the null
              // check below, because nextMsg_ is already null.
              if (state_ == State.Closed)
              {
                throw XMSErrUtil.NewException(
                                    typeof(InvalidOperationException),
                                    "BROWSER_CLOSED_CWSIA0142",
                                    null,
                                    null,
                                    this,
                                    tc,
                                    null );
              }

              // Reading Current twice without a MoveNext between them lands here, because each
              // read clears nextMsg_.
              if (nextMsg_ == null)
              {
                if (tc.DebugEnabled)
                  Tr.Debug(tc, "Current.get(): Invalid enumerator state.");
                throw new InvalidOperationException();
              }
         
              // Convert incoming message to XMS message format
              try
              {
                // Convert the incoming message to XMS message type.
                msg = XMSUtils.InboundMessagePath( nextMsg_, null );
              }
              catch (XMSException jmse)
              {
                if (tc.DebugEnabled)
                  Tr.Debug(tc, "Current.get(): Message conversion failed: " + jmse);
               
                // The failed message is dropped, so a later Current throws
                // InvalidOperationException instead of retrying the conversion.
                nextMsg_ = null;
                throw jmse; 
              }
            }

            // Each message can be read from Current only once per MoveNext.
            nextMsg_ = null;
            return msg;
          }
          finally
          {
            if (tc.EntryEnabled)
              Tr.Exit(tc, "Current.get()");
          }
        }
      }

      public bool MoveNext()
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "MoveNext()");

        bool retval = false;

        // Synchronized so that we do not have nextMsg_ change
        // underneath us in Current.get().
        lock (bs_)
        {
          if (tc.DebugEnabled)
            Tr.Debug(tc, "MoveNext(): state_ = " + state_);

          // Check the state of the browser.
          if (state_ != State.Closed && state_ != State.Disconnected)
          {
            // Get the next message from the core browser.
            nextMsg_ = null;
            // A core failure in Next is traced and swallowed. It is then treated like the end of
            // the queue, so enumeration ends quietly instead of throwing.
            try
            {
              // Try to get the next message
              nextMsg_ = bs_.Next();

              if (tc.DebugEnabled)
                Tr.Debug(tc, "MoveNext(): Received message: " + nextMsg_);
            }
            catch (SIException se)
            {
              if (tc.DebugEnabled)
                Tr.Debug(tc, "MoveNext(): Caught exception from bs.Next(): " + se);
            }

            // Reset the nextMsg_ and the browser state to Disconnected if
            // there are no messages. Disconnected is the 'Finished' state
            // in the IEnumerable interface.
            if (nextMsg_ == null)
            {
              if (tc.DebugEnabled)
                Tr.Debug(tc, "MoveNext(): No more messages available.");

              // This is terminal: later MoveNext calls return false without asking the core
              // browser, and Reset throws.
              state_ = State.Disconnected;
              retval = false;
            }
            else
              retval = true;
          }
        }

        if (tc.DebugEnabled)
          Tr.Debug(tc, "MoveNext(): Returning: " + retval);
        if (tc.EntryEnabled)
          Tr.Exit(tc, "MoveNext()");
        return retval;
      }

      // Used by: QueueBrowser.Close, QueueBrowser.Dispose.
      public void Close()
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "Close()");

        // Synchronized to prevent the reset while a next/hasnext
        // is being performed.
        lock (bs_)
        {
          try
          {
            // Close failures are only traced. The state still becomes Closed below, so the
            // enumerator cannot be used again either way.
            bs_.Close();
          }
          catch (SIException se)
          {
            if (tc.DebugEnabled)
              Tr.Debug(tc, "Close(): Caught exception from Core Browser close: " + se);
          }
          state_ = State.Closed;
        }

        if (tc.EntryEnabled)
          Tr.Exit(tc, "Close()");
      }
    } // EnumImpl

    // Used to track the state of the browser.
    private enum State
    {
      /// <summary>
      /// Never assigned in the shown code. The field default (the first member) serves as the open
      /// state, so this member must stay first.
      /// </summary>
      Started,
      Disconnected,
      Closed
    }

    internal QueueBrowser(Session  newSession,
                          Destination newDest,
                          String      newSelector)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "ctor()");
      try
      {
        if (newSession == null)
        {
          if (tc.DebugEnabled)
            Tr.Debug(tc, "ctor(): newSession == null.");
          throw new ArgumentNullException("newSession");
        }
        if (newDest == null)
        {
          if (tc.DebugEnabled)
            Tr.Debug(tc, "ctor(): newDest == null.");
          throw new ArgumentNullException("newDest");
        }

        session_      = newSession;
        destination_  = newDest;
        selector_     = newSelector;
        // The name is cached for the CWSIA0145 error text in InstantiateBrowser.
        jsDestName_   = destination_.DestName;
        enums_        = new ArrayList();
        coreConn_     = newSession.CoreConnection;

        try
        {
          // On failure the exception is built but not thrown, so construction goes on and the
          // factory stays null.
          selectionCriteriaFactory_ = SelectionCriteriaFactory.Instance;
        }
        catch (SIException e)
        {
          // CWSIA0085 - An unexpected exception occurred. Check the incorrect
          // value and, if necessary, consult the supplied exception.
          // XMSException from exception [{0}] received from [{1}].
          XMSErrUtil.NewException(
             typeof(XMSException),
             "EXCEPTION_RECEIVED_CWSIA0085",
             null,
             e,
             this,
             tc,
             "XMS_IMPL_69" );
        }

        // Get the core connection for the session provided.
        coreConn_ = session_.CoreConnection;

        try
        {
          // Instantiate the browser which checks the cursor.
          firstEnum_ = InstantiateBrowser();
          // createdFirst_ is set only after the browser is built, so a failed create leaves
          // nothing half-initialised before the exception propagates.
          createdFirst_ = true;
        }
        catch (XMSException jmse)
        {
          if (tc.DebugEnabled)
            Tr.Debug(tc, "ctor(): Caught JMSException: " + jmse);
          throw jmse;
        }
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "ctor()");
      }
    } // ctor


    //#########################################################################
    // From IPropertyContext
    //#########################################################################
    public override object GetObjectProperty(String name)
    {
      return properties_[name];
    }
    public override void SetObjectProperty(String name, object value)
    {
      properties_[name] = value;
    }
    override public bool Equals(Object obj)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "Equals()");
      try
      {
        // Two browsers are equal when they have the same destination and the same selector string.
        // The session and state are not compared.
        if (this == obj)
          return true;

        QueueBrowser otherBrowser = obj as QueueBrowser;
        if (otherBrowser == null)
          return false;

        // We first compare the destinations.
        Boolean equal = destination_.Equals(otherBrowser.destination_);

        // No need if the destination does not match.
        if (!equal)
          return false;

        // If both selectors are null, they are equal; else, compare.
        Boolean equalSelector = false;
        if (selector_ == null && otherBrowser.selector_ == null)
        {
          equalSelector = true;
        }
        else
        {
          // A null selector paired with a non-null one stays unequal, because equalSelector keeps
          // false.
          if (selector_ != null)
            equalSelector = selector_.Equals(otherBrowser.selector_);
        }

        if (tc.DebugEnabled)
          Tr.Debug(tc, "Equals(): Returning: " + equalSelector);
        return equalSelector;
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "Equals()");
      }
    }
    public override int GetHashCode()
    {
      // Matches Equals. For example, a destination hash of 5 and a selector hash of 2 give 5 +
      // 11*2 = 27.
      int code = 0;

      if (destination_ != null)
        code += destination_.GetHashCode();

      if (selector_ != null)
        code += 11 * selector_.GetHashCode();

      return code;
    }


    //#########################################################################
    // From IDisposable
    //#########################################################################
    protected virtual void Dispose(Boolean disposing)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "Dispose(bool)");

      if (tc.DebugEnabled)
        Tr.Debug(tc, "Dispose(bool): Param = "+ disposing);

      // Only the managed path closes the enumerators. No finalizer is shown that would pass false.
      if (disposing)
      {
        // Release the IEnumerable objects.
        EnumImpl[] enumImpls;
        lock(enums_)
        {
          // Close the enumerators.
          enumImpls = (EnumImpl[])enums_.ToArray(typeof(EnumImpl));
          foreach (EnumImpl e in enumImpls)
            e.Close();

          // Remove this browser from the session
          session_.RemoveBrowser(this);

          // After this, GetEnumerator throws for every later call.
          state_ = State.Closed;
        }
      }
      if (tc.EntryEnabled)
        Tr.Exit(tc, "Dispose(bool)");
    }

    //#########################################################################
    // Internal methods
    //#########################################################################
    private IEnumerator InstantiateBrowser()
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "InstantiateBrowser()");
      try
      {
        IEnumerator enumerator = null;
        try
        {
          ISelectionCriteria coreSelector = null;
          try {
            // When the create fails with SIErrorException, the exception is wrapped and thrown,
            // so no browser is created.
            coreSelector = selectionCriteriaFactory_.CreateSelectionCriteria(null, selector_, SelectorDomain.JMS);
          } catch (SIErrorException selectionErrorException){
            throw XMSErrUtil.NewException(
               typeof(XMSException),
               "EXCEPTION_RECEIVED_CWSIA0144",
               null,
               selectionErrorException,
               this,
               tc,
               "XMS_IMPL_70" );
          }

          // Create Core Browser object
          IBrowserSession cBrowser =
            coreConn_.CreateBrowserSession(
               destination_.ConsumerSIDestinationAddress,
               CoreDestinationType.Destination, // instead of "Anycast",
                                        // to see messages under points of publication.
               coreSelector,
               null );

          if (tc.DebugEnabled)
            Tr.Debug(tc, "InstantiateBrowser(): Core IBrowserSession create: " + cBrowser);

          if (cBrowser != null)
          {
            // Create enumerator.
            enumerator = new EnumImpl(cBrowser);
            // Registered so Dispose closes this core browser even if the caller never does.
            enums_.Add(enumerator);
          }
          else
          {
            // CWSIA0143 - Unable to create browser session.
            throw XMSErrUtil.NewException(
               typeof(XMSException),
               "FAILED_TO_CREATE_BSESSION_CWSIA0143",
               null,
               null,
               this );
          }
        }
        catch (SISelectorSyntaxException siex)
        {
          // CWSIA0147 - The selector {0} has incorrect syntax.
          throw XMSErrUtil.NewException(
            typeof(InvalidSelectorException),
            "INVALID_SELECTOR_CWSIA0147",
            null,
            siex,
            this,
            tc,
            null );
        }
        catch (SINotAuthorizedException siex)
        {
          // The exit trace here runs in addition to the one in the outer finally.
          if (tc.EntryEnabled)
            Tr.Exit(tc, "instantiateBrowser");
          // CWSIA0149 - The user does not have authority to browse
          // messages on the destination.
          throw XMSErrUtil.NewException(
                  typeof(SecurityException),
                  "BROWSER_AUTH_ERROR_CWSIA0149",
                  null,
                  siex,
                  this);
        }
        catch (SINotPossibleInCurrentConfigurationException siex)
        {
          // CWSIA0145 - Cannot perform this function on the destination
          // {0}.
          throw XMSErrUtil.NewException(
            typeof(InvalidDestinationException),
            "BROWSE_FAILED_CWSIA0145",
            new object[]{jsDestName_},
            siex,
            this,
            tc,
            null );
        }
        catch (SITemporaryDestinationNotFoundException tempDestEx)
        {
          // CWSIA0145 - Cannot perform this function on the destination {0}.
          throw XMSErrUtil.NewException(
                       typeof(InvalidDestinationException),
                       "BROWSE_FAILED_CWSIA0145",
                       new object[]{jsDestName_},
                       tempDestEx,
                       this,
                       tc,
                       null );
        }
        catch (SIException se)
        {
          // CWSIA0144 - An unexpected exception occurred. Check the incorrect
          // value and, if necessary, consult the supplied exception.
          // XMSException from exception [{0}] received from [{1}].
          throw XMSErrUtil.NewException(
                     typeof(XMSException),
                     "EXCEPTION_RECEIVED_CWSIA0144",
                     new Object[]{se, "CreateBrowserSession"},
                     se,
                     this,
                     tc,
                     "XMS_IMPL_71" );
        }
        catch (Exception e)
        {
          // CWSIA0144 - An unexpected exception occurred. Check the incorrect
          // value and, if necessary, consult the supplied exception.
          // XMSException from exception [{0}] received from [{1}].
          throw XMSErrUtil.NewException(
                     typeof(XMSException),
                     "EXCEPTION_RECEIVED_CWSIA0144",
                     new Object[]{e, "CreateBrowserSession"},
                     e,
                     this,
                     tc,
                     "XMS_IMPL_72" );
        }

        if (tc.DebugEnabled)
          Tr.Debug(tc, "InstantiateBrowser(): Returning: " + enumerator);

        return enumerator;
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "InstantiateBrowser()");
      }
    }

    //#########################################################################
    // From IEnumerable
    //#########################################################################
    public IEnumerator GetEnumerator()
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "GetEnumerator()");
      try
      {
        IEnumerator retEnum = null;

        // Synchronize in case the close thread is about the close
        // the session.
        lock (enums_)
        {
          if (state_ == State.Closed)
          {
            //CWSIA0142 - Cannot perform operation on a closed browser.
            throw XMSErrUtil.NewException(
                        typeof(XMSException),
                        "BROWSER_CLOSED_CWSIA0142",
                        null,
                        null,
                        this,
                        tc,
                        null );
          }

          // The first call returns the enumerator built in the constructor; after that, each call
          // opens a new core browser session.
          if (createdFirst_)
          {
            if (firstEnum_ != null)
            {
              if (tc.DebugEnabled)
                Tr.Debug(tc, "GetEnumerator(): Using enumerator created in ctor.");

              retEnum = firstEnum_;
              firstEnum_ = null;
            }
            else
            {
              if (tc.DebugEnabled)
                Tr.Debug(tc, "GetEnumerator(): Creating new enumerator.");
              retEnum = InstantiateBrowser();
            }
          }
          else
          {
            if (tc.DebugEnabled)
              Tr.Debug(tc, "GetEnumerator(): Creating first enumerator (to check existance.");
            // retEnum is not set on this branch, so this call returns null. firstEnum_ is kept for
            // the next call.
            firstEnum_ = InstantiateBrowser();
            createdFirst_ = true;
          }
        }
        if (tc.DebugEnabled)
          Tr.Debug(tc, "GetEnumerator(): Returning: " + retEnum);
        return retEnum;
      }
      finally
      {
        if (tc.EntryEnabled)
          Tr.Exit(tc, "GetEnumerator()");
      }
    }

    //#########################################################################
    // From IQueueBrowser
    //#########################################################################
    public string MessageSelector
    {
      get
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "MessageSelector.get()");
        if (tc.DebugEnabled)
          Tr.Debug(tc, "MessageSelector.get(): Returning: " + selector_);
        if (tc.EntryEnabled)
          Tr.Exit(tc, "MessageSelector.get()");
        return selector_;
      }
    }
    public IDestination Queue
    {
      get
      {
        if (tc.EntryEnabled)
          Tr.Entry(tc, "Queue.get()");
        // The cast throws InvalidCastException if the destination given to the constructor does
        // not implement IQueue.
        IQueue queue = (IQueue) destination_;
        if (tc.DebugEnabled)
          Tr.Debug(tc, "Queue.get(): Returning: " + queue);
        if (tc.EntryEnabled)
          Tr.Exit(tc, "Queue.get()");
        return queue;
      }
    }
    public void Close()
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "Close()");
      // Close and Dispose are the same operation for this class.
      Dispose(); // from IDisposable
      if (tc.EntryEnabled)
        Tr.Exit(tc, "Close()");
    }


    //#########################################################################
    // From IDisposable
    //#########################################################################
    public void Dispose()
    {
      Dispose(true);
    }
  }
}
