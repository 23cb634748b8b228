/*
 * Browses a queue without removing its messages. WmqQueueBrowser opens the queue in browse mode
 * each time its Enumeration is read and returns a WmqQueueEnumImpl, which walks the queue with
 * browse gets that do not wait. The enumerator reads one message ahead: HasMoreElements browses
 * and buffers the next message that passes the selector, NextElement hands that message out, and
 * MoveNext calls the two in turn so the message ends up in Current. When the queue reports no
 * message available, the enumerator closes its queue handle and reports the end from then on. The
 * browser records every enumerator it creates so Close and Dispose can close their queue handles.
 */
using System;
using System.Collections;
using IBM.WMQ;
using IBM.XMS;
using IBM.XMS.Provider;
using IBM.XMS.WMQ;
using IBM.XMS.Util;



namespace IBM.XMS.WMQ
{

    /// <summary>
    /// Holds one browser's destination and selector. The selector string is kept as given for
    /// MessageSelector, and the parsed WmqSelector is passed to each enumerator.
    /// </summary>
    internal sealed class WmqQueueBrowser : WmqPropertyContext, ProviderQueueBrowser
    {
		private static readonly TraceComponent tc = Tr.Register(
		typeof(WmqQueueBrowser),    // Class
		"WMQClient",              // Component
		"IBM.XMS.NLS.CWSMQMessages"); // Resource bundle file

		const String CLASS_NAME="WmqQueueBrowser";

        private readonly Hashtable properties_ = new Hashtable(5);
        private readonly WmqSelector messageSelector_;
        private readonly string selectorString_;

        private readonly ProviderDestination destination_;
		/// <summary>
		/// One WmqMsg is made per browser and passed to every enumerator it creates, so all of them
		/// fill the same message object.
		/// </summary>
		private readonly WmqMsg baseMessage_;
        /// <summary>
        /// Filled by Enumeration and walked by Dispose(bool). Entries are never removed, so
        /// enumerators that have finished stay in the list.
        /// </summary>
        private readonly ArrayList wmqQueueEnumerators_ = new ArrayList();
		private readonly WmqSession session_;
		public XmsPropertyContext propContext;

        internal WmqQueueBrowser(ProviderDestination dest,
            string selector, WmqSession s, XmsPropertyContext props)
            : base(props)
        {
            destination_ = dest;
            messageSelector_ = new WmqSelector();
            selectorString_ = selector;
			propContext = props;
			
			// Only a non-empty selector string is parsed into messageSelector_.
			if (selector != null && selector.Length > 0)
				messageSelector_.SetSelector(selector, baseMessage_, new MQGetMessageOptions());

			session_ = s;

			baseMessage_ = new WmqMsg(new IBM.WMQ.MQMessage(), propContext);
        }

        // interface ProviderQueueBrowser
        public string MessageSelector
        {
            get
            {
                return (selectorString_);
            }
        }

        // interface ProviderQueueBrowser
        public ProviderDestination Queue
        {
            get
            {
                return (destination_);
            }
        }

        // interface ProviderQueueBrowser
        public void Close()
        {
			if (tc.EntryEnabled) Tr.Entry(tc, "Close");
			Dispose();
			if (tc.EntryEnabled) Tr.Exit(tc, "Close");
        }

        // interface ProviderQueueBrowser
        public IEnumerator Enumeration
        {
            get
            {
				if (tc.EntryEnabled) Tr.Entry(tc, "Enumeration.Get()");

				try
				{
					// Only queue destinations can be browsed. Any other destination takes the else
					// branch and raises InvalidDestinationException.
					if (destination_.IsQueue)
					{
						MQQueue queue;
						WmqQueueEnumImpl queueEn = null;
						string qName;
						String qmName;
						int openOptions;

						qName = destination_.Name;
						// The owning queue manager name is read from the destination's
						// WMQ_QUEUE_MANAGER property and passed to AccessQueue.
						qmName = ((XmsReadablePropertyContext)destination_).GetStringProperty(XMSC.WMQ_QUEUE_MANAGER);

						// In browse mode messages are read but stay on the queue. The
						// fail-if-quiescing flag is added only when the session's Fiq setting is
						// yes.
						openOptions = MQC.MQOO_BROWSE;
						if (session_.Fiq == XMSC.WMQ_FIQ_YES)
						{
							openOptions |= MQC.MQOO_FAIL_IF_QUIESCING;
						}

                        try
                        {
                            // Each read of Enumeration opens a new queue handle, so each
                            // enumerator has its own browse cursor starting at the head of the
                            // queue.
                            queue = ((MQQueueManager)session_.QueueManager).AccessQueue(qName
                                , openOptions
                                , qmName	/* Owning Queue Manager Name	*/
                                , null	/* Alternate User Id	*/
                                , null);  /* Alternate Security Id*/

                            queueEn = new WmqQueueEnumImpl(session_, queue, messageSelector_,
                                                            baseMessage_, propContext);
                            
                            // Keep track of enumerators open so they may be closed on destroy.
                            wmqQueueEnumerators_.Add(queueEn);
                            // The enumerator now holds the open queue handle. It closes the handle
                            // itself at the end of the browse, or the browser closes it in
                            // Dispose.
                            return queueEn;

                        }
                        catch (MQException e)
                        {
                            // An open failure surfaces as an XMSException with the MQException
                            // also set as its linked exception.
                            XMSException xe = (XMSException)XMSErrUtil.NewException(
                                typeof(XMSException),
                                        "EXCEPTION_RECEIVED_CWSMQ0006",
                                        new Object[] { e, CLASS_NAME + ".Enumeration.Get()" },
                                        e, this, tc);
                            xe.LinkedException = e;
                            throw xe;
                        }
                }
                    else
                    {
                        Exception ucte =
                        XMSErrUtil.NewException(typeof(InvalidDestinationException),
                            "BROWSER_INVALID_DESTINATION_CWSMQ0162",
                            null, null, null, tc);
                        if (tc.DebugEnabled) Tr.Exception(tc, ucte);
                        throw ucte;
                    }
                }
                finally
                {
					if (tc.EntryEnabled) Tr.Exit(tc, "Enumeration.Get()");
                }
            }
        }

        /// <summary>
        /// Adds the destination hash to 11 times the selector hash, so hashes 5 and 3 give 5 + 11 *
        /// 3 = 38. A null part adds nothing.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;
            if (destination_ != null)
                hash += destination_.GetHashCode();
            if (messageSelector_ != null)
                hash += 11 * messageSelector_.GetHashCode();
            return hash;
        }

        private void Dispose(bool disposing)
        {
			if (tc.EntryEnabled) Tr.Entry(tc, "Dispose(bool)");
			if (tc.DebugEnabled) Tr.Debug(tc, "Dispose(bool): Param = " + disposing);


			// Closing is best effort: an MQException from one enumerator is wrapped and traced but
			// not rethrown, so the remaining enumerators are still closed.
			if (disposing && wmqQueueEnumerators_.Count > 0)
			{
				foreach (WmqQueueEnumImpl qEn in wmqQueueEnumerators_)
				{
					try
					{
						qEn.Close();
					}
					catch (MQException e)
					{
						XMSException xe = (XMSException)XMSErrUtil.NewException(
								typeof(XMSException),
										"EXCEPTION_RECEIVED_CWSMQ0006",
										new Object[] { e, CLASS_NAME + ".Dispose" },
										e, this, tc);
						xe.LinkedException = e;
						if (tc.DebugEnabled) Tr.Debug(tc, "Exception caught closing the QueueBrowser : " + xe);
					}
				}
			}

			if (tc.EntryEnabled) Tr.Exit(tc, "Dispose(bool)");
        }

        public void Dispose()
        {
            Dispose(true);
            // Close calls this, so closing and disposing the browser run the same code.
            GC.SuppressFinalize(this);
        }
	}
	
    /// <summary>
    /// Implements the IEnumeration interface to allow access to a queue for browsing.
    /// This is more complex then the other Enumerations as the QueueManager-Queue link
    /// needs to be established here and left open while the browse is possible. Once the
    /// last message is retrieved the Queue is closed.
    /// </summary>
	internal class WmqQueueEnumImpl : IEnumerator
	{
		private static readonly TraceComponent tc = Tr.Register(
			   typeof(WmqQueueEnumImpl),    // Class
			   "WMQClient",              // Component
			   "IBM.XMS.NLS.CWSMQMessages"); // Resource bundle file

		private readonly WmqSession session_;
		private readonly WmqSelector selector_;
		/// <summary>
		/// Get options used for every browse. They start as browse-first and switch to browse-next
		/// after the first message, which moves the cursor along the queue.
		/// </summary>
		private readonly MQGetMessageOptions gmo_;

		/// <summary>
		/// The message object every Get fills. It is reset before each Get and then turned into an
		/// XMS message by CreateXMSMessage.
		/// </summary>
		private WmqMsg baseMsg_;

		/// <summary>
		/// Set to null once the queue reports no more messages. RetrieveMessage then returns null
		/// at once, which ends the enumeration.
		/// </summary>
		private MQQueue queue_;

		//    Buffer element
		private Boolean bufferFull_;
		/// <summary>
		/// Holds the read-ahead message while bufferFull_ is true, and is the value Current
		/// returns.
		/// </summary>
		private Object tempAuxObj_;
        int cmdLevel = -1;
		XmsPropertyContext props;

        /// <summary>
        /// Receives a queue handle that is already open for browsing. The queue manager's command
        /// level decides which get options are used.
        /// </summary>
        public WmqQueueEnumImpl(WmqSession s, MQQueue q, WmqSelector sel, WmqMsg msg, XmsPropertyContext propContext)
		{
			if (tc.EntryEnabled)
				Tr.Entry(tc, "WmqQueueEnumImpl constructor");
			queue_ = q;
			selector_ = sel;
			baseMsg_ = msg;
			session_ = s;
            props = propContext;
            cmdLevel = ((MQQueueManager)session_.QueueManager).CommandLevel;
			gmo_ = new MQGetMessageOptions();
			// With NO_WAIT, Get fails with MQRC_NO_MSG_AVAILABLE instead of blocking when the
			// queue is exhausted, and RetrieveMessage treats that failure as the end.
			gmo_.Options |= MQC.MQGMO_BROWSE_FIRST | MQC.MQGMO_NO_WAIT;
            // At command level 700 or higher, message properties are requested as an MQRFH2
            // header.
            if (cmdLevel >= MQC.MQCMDL_LEVEL_700)
                gmo_.Options |= MQC.MQGMO_PROPERTIES_FORCE_MQRFH2;

			if (session_.Fiq == XMSC.WMQ_FIQ_YES)
				gmo_.Options |= MQC.MQGMO_FAIL_IF_QUIESCING;

			// A null message from the caller is replaced so RetrieveMessage has a message to fill.
			if (baseMsg_ == null)
				baseMsg_ = new WmqMsg(new MQMessage(), props);

			if (tc.EntryEnabled)
				Tr.Exit(tc, "WmqQueueEnumImpl constructor");
		}


		/// <summary>
		/// Tests that at least one element is available.
		/// </summary>
		public virtual Boolean MoveNext()
		{
            // HasMoreElements buffers the next matching message and NextElement takes it straight
            // from the buffer, so each successful call moves exactly one message into Current.
            Boolean retval = HasMoreElements();
			if (retval)
				tempAuxObj_ = NextElement();
			return retval;
		}


		/// <summary>
		/// Get the next element read in from the queue, or, if a message remans buffered return that.
		/// </summary>
		public virtual Object NextElement()
		{
			try
			{
				Object returnObject = null;
                if (tc.EntryEnabled) Tr.Entry(tc, "NextElement");

				try
				{
					// Buffer empty to get next msg
					if (bufferFull_)
					{
						// A message buffered by HasMoreElements is handed out first and the buffer
						// is emptied, so the next call browses again.
						returnObject = tempAuxObj_;
						bufferFull_ = false;
					}
					else {
						try
						{
							// With nothing buffered, this browses directly. A failure here is only
							// traced, which leaves returnObject null.
							returnObject = RetrieveMessage();
							tempAuxObj_ = returnObject;
						}
						catch (Exception e)
						{
							if (tc.DebugEnabled) Tr.Exception(tc, e);
						}
					}

					// A null result, whether from an exhausted queue or a swallowed failure,
					// raises BROWSER_EMPTY. The catch below wraps it as BROWSER_EXCEPTION, passes
					// it to the connection's DeliverException and throws it.
					if (returnObject != null)
						return returnObject;
					else
						throw XMSErrUtil.NewException(typeof(XMSException),
							"BROWSER_EMPTY_CWSMQ0163", null, null, this, tc);
				}
				catch (Exception e)
				{
					if (tc.DebugEnabled) Tr.Debug(tc, "Exception caught getting messages");
					XMSException xe = (XMSException)
						XMSErrUtil.NewException(typeof(XMSException),
						 "BROWSER_EXCEPTION_CWSMQ0161", null, e, null, null);

					session_.Connection.DeliverException(xe, session_.Connection.IsClosed);
					throw xe;
				}
			}
			finally
			{
                if (tc.EntryEnabled) Tr.Exit(tc, "NextElement");
			}
		}

		/// <summary>
		/// Does the enumeration have more elements.
		/// </summary>
		public virtual Boolean HasMoreElements()
		{
			try
			{
                if (tc.EntryEnabled) Tr.Entry(tc, "HasMoreElements");
				Boolean retVal = false;

				WmqMessage msg = null;
				// A repeat call while a message is still buffered returns true without browsing,
				// so calling this several times does not skip messages.
				if (bufferFull_)
				{
					if (tc.DebugEnabled) Tr.Debug(tc, "HasMoreElements called previously still has cached messages");
					retVal = true;
				}
				else
				{
					// Browse failures are swallowed here, so an error returns false, the same as
					// reaching the end of the queue.
					try
					{
						msg = RetrieveMessage();
					}
					catch (Exception)
					{
						if (tc.DebugEnabled) Tr.Debug(tc, " Exception caught ");
					}

					if (msg == null)
					{
						retVal = false;
					}
					else
					{
						// Then a message has been found matching the selector
						bufferFull_ = true;
						// The found message is buffered and is also visible through Current before
						// NextElement is called.
						tempAuxObj_ = msg;
						retVal = true;
					}
				}

				return retVal;
			}
			finally
			{
                if (tc.EntryEnabled) Tr.Exit(tc, "HasMoreElements");
			}
		}


		/// <summary>
		/// Gets the next matching message from the Queue and returns an appropriate 
		/// Message class.
		/// </summary>
		private WmqMessage RetrieveMessage()
		{
			try
			{
                WmqMessage returnMessage = null;

                if (tc.EntryEnabled) Tr.Entry(tc, "RetrieveMessage");

                // The handle is dropped once the end is reached, so later calls return null
                // without calling the queue.
                if (queue_ == null)
                    return returnMessage;

                // Loops until a message passes the selector. A rejected message leaves
                // returnMessage null, and the next pass browses on.
                while (returnMessage == null)
                {
                    // Reset the message
                    baseMsg_.ClearMessageData();
                    // Clearing the data and read position, and setting the message and correlation
                    // ids to none, stops the previous message from narrowing this Get. With no ids
                    // set, any message can match.
                    baseMsg_.ResetReadPosition();
                    baseMsg_.mqMessage.MessageId = MQC.MQMI_NONE;
                    baseMsg_.mqMessage.CorrelationId = MQC.MQCI_NONE;
                    
                    try
                    {
                        if (baseMsg_ == null)
                            baseMsg_ = new WmqMsg(new MQMessage(), props);

                        // A version 2 MQMD is tried first. If the queue manager rejects it with
                        // MQRC_MD_ERROR, the Get is retried once with version 1.
                        baseMsg_.mqMessage.Version = 2;

                        // get the message data
                        queue_.Get(baseMsg_.mqMessage, gmo_);
                        returnMessage = baseMsg_.CreateXMSMessage(session_);
                    }
                    catch (MQException e)
                    {
                        bool bRetry = false;
                        if (e.ReasonCode == MQC.MQRC_MD_ERROR)
                        {
                            // target queue manager expects
                            // MQMD Version 1 - set it and retry
                            try
                            {
                                baseMsg_.mqMessage.Version = 1;
                                queue_.Get(baseMsg_.mqMessage, gmo_);
                                returnMessage = baseMsg_.CreateXMSMessage(session_);
                                bRetry = true;
                            }
                            catch (MQException e1)
                            {
                                if (tc.DebugEnabled) Tr.Debug(tc, " Still a problem browsing msg with a version1 MQMD");
                                if (tc.DebugEnabled) Tr.Exception(tc, e1);
                            }
                        }
                        // If the version 1 retry also fails, bRetry stays false and the original
                        // MD_ERROR reaches the error branch below and is thrown.
                        if (!bRetry)
                        {
                            // No message available marks the end of the browse: the queue is
                            // closed, errors on close are ignored, the handle is cleared in any
                            // case, and null is returned.
                            if (e.ReasonCode == MQC.MQRC_NO_MSG_AVAILABLE)
                            {
                                try
                                {
                                    if (tc.DebugEnabled)
                                        Tr.Debug(tc, "No Messages available");
                                    queue_.Close();
                                }
                                catch (MQException) { }
                                finally
                                {
                                    queue_ = null;
                                }
                                return returnMessage;
                            }
                            else
                            {
                                if (tc.DebugEnabled) Tr.Debug(tc, "Exception caught getting messages");
                                XMSException xe = (XMSException)
                                   XMSErrUtil.NewException(typeof(XMSException),
                                    "BROWSER_EXCEPTION_CWSMQ0161", null, e, null, null);

                                session_.Connection.DeliverException(xe, session_.Connection.IsClosed);
                                throw xe;
                            }
                        }
                    }

                    // is there a selector if not match

                    if ((selector_.Selector != null) && !selector_.IsSelected(returnMessage))
                    {
                        if (tc.DebugEnabled) Tr.Debug(tc, "retrieveMessage() message rejected");
                        returnMessage = null;
                    } // else, keep this message
                        
					// Runs after every browsed message, accepted or rejected, so only the first
					// Get of this enumerator uses browse-first.
					gmo_.Options &= ~MQC.MQGMO_BROWSE_FIRST;
					gmo_.Options |= MQC.MQGMO_BROWSE_NEXT; // now look for other messages
                }

				return returnMessage;
			}
			catch (Exception e)
			{
				if (tc.DebugEnabled) Tr.Debug(tc, "Exception caught getting messages");
				// Any exception that escapes the loop is wrapped as BROWSER_EXCEPTION, passed to
				// the connection's DeliverException and rethrown.
				XMSException xe = (XMSException)
					XMSErrUtil.NewException(typeof(XMSException),
				 "BROWSER_EXCEPTION_CWSMQ0161", null, e, null, null);

				session_.Connection.DeliverException(xe, session_.Connection.IsClosed);
				throw xe;
			}
			finally
			{
                if (tc.EntryEnabled) Tr.Exit(tc, "RetrieveMessage");
			}
		}

		/// <summary>
		/// Clears the current element in the enumeration.
		/// </summary>
		public virtual void Reset()
		{
			// Only clears Current. The browse position, the buffered flag and the queue handle are
			// left as they are, so enumeration carries on from where it was.
			tempAuxObj_ = null;
		}

		/// <summary>
		/// Get the current element in the enumeration.
		/// </summary>
		public virtual Object Current
		{
			get
			{
				return tempAuxObj_;
			}
		}

		/// <summary>
		/// gets the MQ associated with the browser.
		/// </summary>
		public virtual MQQueue Queue
		{
			get
			{
				return queue_;
			}
		}

		/// <summary>
		/// Close the queue, only to be used when browser no longer required
		/// </summary>
		public void Close()
		{
			// Closes only a handle that is still open, and leaves queue_ set. An MQ error goes to
			// the caller; when the caller is the browser's Dispose, the error is traced and
			// skipped.
			if (queue_ != null && queue_.IsOpen)
			{
				try
				{
					queue_.Close();
				}
				catch (MQException e)
				{
					throw e;
				}
			}
		}
	}
}
