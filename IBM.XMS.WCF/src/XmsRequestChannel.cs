/*
 * Sends WCF request messages over JMS through the XMS client and hands back the replies. The
 * constructor reads a jms URI into connection factories, a request destination and a reply
 * destination. Opening creates one connection, a receiving session, a sending session, a producer,
 * and a consumer that only selects replies tagged with this channel's correlation-id root. If that
 * consumer cannot be created because the reply destination is a model queue, each request instead
 * creates its own temporary queue and waits for the reply itself. Otherwise a ReplyHelper built at
 * open is handed to asyncIOHelper_ with every request. The synchronous Open, Close and Request
 * wrap their Begin/End pairs, and asyncIOHelper_ runs the operations and applies timeouts and
 * abort.
 */
namespace IBM.XMS.WCF
{

using System;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;

using IBM.XMS;
using IBM.XMS.WCF.NLS;

internal class XmsRequestChannel : ChannelBase, IRequestChannel
{
    /// <summary>
    /// Every trace call is wrapped in an EntryEnabled or DebugEnabled check, so the argument arrays
    /// are only built when that tracing is on.
    /// </summary>
    private static readonly TraceHelper trace_ = new TraceHelper(
                                             typeof(XmsRequestChannel));

    /// <summary>
    /// The factory must be an XmsChannelFactory&lt;IRequestChannel&gt;, because it is cast to that
    /// type further down. A null argument is reported through FFDCHelper.WriteFFST.
    /// </summary>
    internal XmsRequestChannel(ChannelManagerBase   factory,
                               EndpointAddress      remoteAddress,
                               Uri                  via)
                               : base(factory)
    {
        if (trace_.EntryEnabled) trace_.Entry("<init>XmsRequestChannel(ChannelManagerBase,EndpointAddress,Uri)", new Object[] {factory, remoteAddress, via});

        if (factory == null ||
            remoteAddress == null ||
            via == null)
        {
            FFDCHelper.WriteFFST("XmsRequestChannel.constructor", "WCF007001", this, new Object[] {factory, remoteAddress, via});
        }

        // The scheme is compared without regard to case, so "JMS" and "jms" are both accepted. Any
        // other scheme throws an ArgumentException carrying the scheme.
        if (!String.Equals(via.Scheme, "jms", StringComparison.InvariantCultureIgnoreCase))
        {
            Exception e =
                ExceptionHelper.Create(typeof(ArgumentException), "INVALID_SCHEME_WCFCH0301", new Object[] {via.Scheme}, trace_, this);
            if (trace_.EntryEnabled) trace_.throwBlock("<init>XmsRequestChannel(ChannelManagerBase,EndpointAddress,Uri)", e);
            throw e;
        }

        // JmsUri supplies everything below: an array of connection factories, the request and
        // reply destinations, and the delivery options.
        jmsUri_ = new JmsUri(via);

        xmsConnFact_  = jmsUri_.ConnectionFactory;
        xmsReplyDest_ = jmsUri_.ReplyDestination ;
        xmsDest_ = jmsUri_.Destination ;

        // The delivery mode, time to live and priority are set on the request destination, so
        // every message that xmsProducer_ sends to it picks them up.
        xmsDest_.SetStringProperty("deliveryMode", jmsUri_.Persistence);
        xmsDest_.SetStringProperty("timeToLive"  , jmsUri_.TimeToLive);
        xmsDest_.SetStringProperty("priority"    , jmsUri_.Priority);

        // Turn on WMQ message descriptor writing for all messages. This helps interoperability
        // with other client types when the messages are used as binary messages
        xmsDest_.SetBooleanProperty("mdWriteEnabled", true);

        // The encoder and buffer manager come from the parent factory and are shared by every
        // request on this channel.
        parent_         = (XmsChannelFactory<IRequestChannel>)factory;
        via_            = via;
        remoteAddress_  = remoteAddress;
        encoder_        = parent_.MessageEncoderFactory.Encoder;
        bufferManager_  = parent_.BufferManager;

        // The helper is sized by the factory's MaxConcurrentCalls and is opened here, so
        // OnBeginOpen can schedule work on it straight away.
        asyncIOHelper_ = new AsyncIOHelper(parent_.MaxConcurrentCalls);
      asyncIOHelper_.Open();

        // xmsSessionLock_ serializes use of xmsSession_, which is used to create temporary queues
        // and to receive. xmsSendSessionLock_ serializes xmsSendSession_ and xmsProducer_.
        xmsSessionLock_ = new Object();
        xmsSendSessionLock_ = new Object();

        // Starts false and is set to true only by the open operation, when it falls back to
        // temporary reply queues.
        isTempReplyDest_   = false;

        String replyDestName = xmsReplyDest_.Name;

        // Each factory is given the reply destination's name as its temporary model, so temporary
        // queues created later are based on the queue named in the URI.
        foreach(IConnectionFactory xmsConnFact in xmsConnFact_)
        {
            xmsConnFact.SetStringProperty("XMSC_WMQ_TEMPORARY_MODEL", replyDestName);
        }
        if (trace_.EntryEnabled) trace_.Exit("<init>XmsRequestChannel(ChannelManagerBase,EndpointAddress,Uri)");
    }

    /// <summary>
    /// Returns the address given to the constructor, which is also written into each encoded
    /// request.
    /// </summary>
    EndpointAddress IRequestChannel.RemoteAddress
    {
        get
        {
            return remoteAddress_;
        }
    }

    Uri IRequestChannel.Via
    {
        get
        {
            return via_;
        }
    }

    /// <summary>
    /// Runs the asynchronous open and blocks in OnEndOpen, which raises any failure or timeout from
    /// the open.
    /// </summary>
    protected override void OnOpen(TimeSpan timeout)
    {
        if (trace_.EntryEnabled) trace_.Entry("OnOpen(TimeSpan)", new Object[] {timeout});

        IAsyncResult ar = OnBeginOpen(timeout, null, null);
        OnEndOpen(ar);

        if (trace_.EntryEnabled) trace_.Exit("OnOpen(TimeSpan)");
    }

    /// <summary>
    /// Fails any pending operations with a CommunicationObjectAbortedException that names the URI,
    /// then closes the connection. It passes false to CloseConnection, where OnEndClose passes
    /// true.
    /// </summary>
    protected override void OnAbort()
    {
        if (trace_.EntryEnabled) trace_.Entry("OnAbort()");

        Exception            abortingException = ExceptionHelper.Create(typeof(CommunicationObjectAbortedException), "CHANNEL_ABORTED_WCFCH0330", new Object[] {via_.OriginalString}, trace_, null);
        asyncIOHelper_.Abort(abortingException);

        XmsChannelHelper.CloseConnection(xmsConnection_, false);

        if (trace_.EntryEnabled) trace_.Exit("OnAbort()");
    }

    protected override void OnClose(TimeSpan timeout)
    {
        if (trace_.EntryEnabled) trace_.Entry("OnClose(TimeSpan)", new Object[] {timeout});

        IAsyncResult ar = OnBeginClose(timeout, null, null);
        OnEndClose(ar);

        if (trace_.EntryEnabled) trace_.Exit("OnClose(TimeSpan)");
    }

    /// <summary>
    /// Without an explicit timeout, the default send and receive timeouts are added together. For
    /// example, 1 minute plus 10 minutes gives 11 minutes, and an overflowing sum becomes
    /// TimeSpan.MaxValue.
    /// </summary>
    public Message Request(Message message)
    {
        if (trace_.EntryEnabled) trace_.Entry("Request(Message)", new Object[] {message});

        Message r = Request(message, AddTimeouts(DefaultSendTimeout, DefaultReceiveTimeout));

        if (trace_.EntryEnabled) trace_.Exit("Request(Message)", r);
        return r;
    }

    /// <summary>
    /// A synchronous wrapper: it starts the request and blocks in EndRequest until the reply
    /// arrives, the request fails or it times out.
    /// </summary>
    public Message Request(Message message, TimeSpan timeout)
    {
        if (trace_.EntryEnabled) trace_.Entry("Request(Message,TimeSpan)", new Object[] {message, timeout});

        IAsyncResult ar = BeginRequest(message, timeout, null, null);
        Message r = EndRequest(ar);

        if (trace_.EntryEnabled) trace_.Exit("Request(Message,TimeSpan)", r);
        return r;
    }

    protected override IAsyncResult OnBeginClose(TimeSpan       timeout,
                                                 AsyncCallback  callback,
                                                 Object         state)
    {
        if (trace_.EntryEnabled) trace_.Entry("OnBeginClose(TimeSpan,AsyncCallback,object)", new Object[] {timeout, callback, state});

        // The timeout is checked before any close work is queued.
        XmsChannelHelper.ValidateTimeout(timeout);

        IAsyncResult ar = asyncIOHelper_.BeginClose(timeout, callback, state);

        if (trace_.EntryEnabled) trace_.Exit("OnBeginClose(TimeSpan,AsyncCallback,object)", ar);
        return ar;
    }

    protected override void OnEndClose(IAsyncResult result)
    {
        if (trace_.EntryEnabled) trace_.Entry("OnEndClose(IAsyncResult)", new Object[] {result});

        Exception    e;
        String       operation;

        // The failure or timeout of the queued close is reported first, and only after that is the
        // connection closed.
        asyncIOHelper_.EndClose(result, out e, out operation);

        XmsChannelHelper.CheckExceptionAndTimeout(OperationType.CLOSE, e, operation, via_.OriginalString);

        // When closing the channel, the connection has to be closed. XMS does not close the connection
        // when the channel that created it is closed.
        try
        {
          XmsChannelHelper.CloseConnection(xmsConnection_, true);
        }
        catch (Exception ex)
        {
          // A failure while closing the connection is turned into a communication exception for
          // the CLOSE operation.
          XmsChannelHelper.ThrowCommsException(OperationType.CLOSE, ex, via_.OriginalString);
        }

        if (trace_.EntryEnabled) trace_.Exit("OnEndClose(IAsyncResult)");
    }

    /// <summary>
    /// The open work runs as a concurrent asyncIOHelper_ operation. Any exception it hits is
    /// recorded on the result and raised later by OnEndOpen.
    /// </summary>
    protected override IAsyncResult OnBeginOpen(TimeSpan       timeout,
                                                AsyncCallback  callback,
                                                Object         state)
    {
        if (trace_.EntryEnabled) trace_.Entry("OnBeginOpen(TimeSpan,AsyncCallback,object)", new Object[] {timeout, callback, state});

        XmsChannelHelper.ValidateTimeout(timeout);

        AsyncIOOperation operation = delegate (AsyncTimedResult ar, Object param)
        {
            if (trace_.EntryEnabled) trace_.Entry("AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", new Object[] {ar, param});

            try
            {

                 // A new generator is made on each open. Its Root becomes the prefix in the
                 // consumer's selector, and GetNewId in BeginRequest draws request ids from it.
                 correlIdGenerator_ = new RequestIdGenerator();

                 xmsConnection_ = XmsChannelHelper.CreateConnection(xmsConnFact_,
                                                                    parent_.ClientConnectionMode,
                                                                    via_.OriginalString);

                 // Receiving and sending use separate sessions, each with its own lock, so a
                 // request that is waiting on the receive side does not block other sends.
                 xmsSession_ = xmsConnection_.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                 xmsSendSession_ = xmsConnection_.CreateSession(false, AcknowledgeMode.AutoAcknowledge);
                 xmsProducer_ = xmsSendSession_.CreateProducer(xmsDest_);

                 try
                 {
                    // The LIKE selector only matches replies whose JMSCorrelationID starts with
                    // this channel's root, which leaves other channels' replies on a shared reply
                    // queue alone.
                    xmsConsumer_ = xmsSession_.CreateConsumer(xmsReplyDest_,
                                                              "JMSCorrelationID LIKE '" + correlIdGenerator_.Root + "%'");
                }
                catch (XMSException xmse)
                {
                  if (trace_.EntryEnabled) trace_.catchBlock("AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", xmse, 1);
                  // If ErrorCode is null, the CompareTo result is nonzero and the exception is
                  // rethrown. After the fallback, xmsConsumer_ stays null and no ReplyHelper is
                  // created.
                  if ("XMSWMQ2022".CompareTo(xmse.ErrorCode) == 0)
                  {
                    // Model queue detected. Since we are here it indicates that
                    // the model queue provided is not the one which is configured on
                    // the queue manager. So let's fallback to temp dynamic queue
                    // and pick messages for our previous messages
                    isTempReplyDest_ = true;

                    if (trace_.DebugEnabled) trace_.Debug("Reply destination is a model q - useing temp reply destination", null);

                  }
                  else
                  {
                    // Any other XMS error is rethrown to the outer catch, which fails the open.
                    throw;
                  }
                }

                 // When connection mode is shared, the caller will be providing the connection
                 // in which case an extra start is not required but does not hurt either
                 xmsConnection_.Start();

                // When reply destination is a temp reply dest, the consumer can only
                // be created when a message has already been sent. So wait till the
                // first message is to be sent remotely to create the consumer
                if (isTempReplyDest_ == false)
                {
                  // Create a reply message pump to help messages linger
                  replyHelper_ = new ReplyHelper(this, xmsConsumer_, encoder_, bufferManager_);
                }


                // The open produces no value, so it completes with a null result.
                ar.SetCompletedAsSuccess(null, false);


            }
            catch (Exception e)
            {
                if (trace_.EntryEnabled) trace_.catchBlock("AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", e, 2);
                // Failures are recorded rather than thrown, because this delegate runs under
                // asyncIOHelper_. OnEndOpen raises them through CheckExceptionAndTimeout.
                ar.SetCompletedAsFailure(e, false);
            }

            if (trace_.EntryEnabled) trace_.Exit("AsyncIOOperation[OnBeginOpen(TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)");
            return;
        };

        // The given timeout governs the open. OnEndOpen receives EndAsync's out string and passes
        // it on to CheckExceptionAndTimeout.
        IAsyncResult r = asyncIOHelper_.BeginAsync(operation, AsyncIOHelper.RunMode.Concurrent, timeout, callback, state);

        if (trace_.EntryEnabled) trace_.Exit("OnBeginOpen(TimeSpan,AsyncCallback,object)", r);
        return r;
    }

    protected override void OnEndOpen(IAsyncResult result)
    {
        if (trace_.EntryEnabled) trace_.Entry("OnEndOpen(IAsyncResult)", new Object[] {result});

        Exception            e;
        String               timeout;

        // EndAsync returns any exception and a timeout string, and CheckExceptionAndTimeout turns
        // them into the exception for the OPEN operation.
        asyncIOHelper_.EndAsync(result, out e, out timeout);

        XmsChannelHelper.CheckExceptionAndTimeout(OperationType.OPEN, e, timeout, via_.OriginalString);

        if (trace_.EntryEnabled) trace_.Exit("OnEndOpen(IAsyncResult)");
    }

    public IAsyncResult BeginRequest(Message      message,
                                     AsyncCallback   callback,
                                     Object state)
    {
        if (trace_.EntryEnabled) trace_.Entry("BeginRequest(Message,AsyncCallback,object)", new Object[] {message, callback, state});

        // Uses the same saturating sum of the default send and receive timeouts as
        // Request(Message).
        IAsyncResult ar = BeginRequest(message, AddTimeouts(DefaultSendTimeout, DefaultReceiveTimeout), callback, state);

        if (trace_.EntryEnabled) trace_.Exit("BeginRequest(Message,AsyncCallback,object)", ar);
        return ar;
    }


    /// <summary>
    /// Preconditions: the channel is open, the timeout passes ValidateTimeout, and the message is
    /// not null. Each check throws on the calling thread before any work is queued.
    /// </summary>
    public IAsyncResult BeginRequest(Message        message,
                                     TimeSpan       timeout,
                                     AsyncCallback  callback,
                                     Object         state)
    {
        if (trace_.EntryEnabled) trace_.Entry("BeginRequest(Message,TimeSpan,AsyncCallback,object)", new Object[] {message, timeout, callback, state});

        ThrowIfDisposedOrNotOpen();

        XmsChannelHelper.ValidateTimeout(timeout);

        if (message == null)
        {
            Exception e =
                ExceptionHelper.Create(typeof(ArgumentNullException), "NULL_OBJECT_WCFCH0007", new Object[] {"message"}, trace_, null);
            if (trace_.EntryEnabled) trace_.throwBlock("BeginRequest(Message,TimeSpan,AsyncCallback,object)", e);
            throw e;
        }

        Byte[] correlId     = null;
        String correlIdStr  = null;

        // The id is made on the calling thread. The same value is written into the request,
        // compared as a hex string against replies on a temporary queue, and passed to BeginAsync
        // together with replyHelper_.
        correlId    = correlIdGenerator_.GetNewId();
        correlIdStr = RequestIdGenerator.Bin2Hex(correlId);



        AsyncIOOperation operation = delegate (AsyncTimedResult ar, Object param)
        {
            if (trace_.EntryEnabled) trace_.Entry("AsyncIOOperation[BeginRequest(Message,TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", new Object[] {ar, param});

            // param is the message passed to BeginAsync at the end of this method.
            if (param is Message == false)
            {
                FFDCHelper.WriteFFST("XmsRequestChannel.BeginRequest", "WCF007003", this, new Object[] {param});
            }

            Message msg = (Message)param;

            // By default the shared reply destination and consumer are used. In temporary-queue
            // mode both are replaced per request.
            IDestination   requestDest     = xmsReplyDest_;
            IMessageConsumer requestConsumer = xmsConsumer_;

            String         action          = msg.Headers.Action;
            bool           expectReply     = (msg.Headers.ReplyTo != null);

            try
            {
                if (trace_.DebugEnabled) TraceHelper.WcfMessageSent(msg);

                // The encoded bytes sit in a buffer from bufferManager_, which the finally block
                // returns whether the send succeeds or fails.
                ArraySegment<Byte> bytes = XmsChannelHelper.EncodeWCFMessage(msg, remoteAddress_, encoder_, bufferManager_);

                try
                {

                    // Concurrent requests share xmsSession_, so creating the temporary queue and
                    // its consumer is done under xmsSessionLock_.
                    if (isTempReplyDest_)
                    {
                      // Create a temp queue and its consumer for this request
                      lock(xmsSessionLock_)
                      {
                        requestDest     =
                        xmsSession_.CreateTemporaryQueue();

                        requestConsumer =
                        xmsSession_.CreateConsumer(requestDest);
                      }
                    }

                    IBytesMessage xmsRequestMsg;

                    // XMS it seems is not thread safe and hence attempts to use message producer or consumer
                    // or attempts to create temp queues using the same session causes lots of race conditions
                    // in the XMS.net dll. As a result, the only way is to sequentialize the access to the
                    // sending session.
                    lock(xmsSendSessionLock_)
                    {
                      // The message is created, filled and sent under one lock, because the
                      // producer and the sending session are shared by concurrent requests.
                      // requestDest, the payload, the URI, the target service, the action and the
                      // correlation id all go into the message.
                      xmsRequestMsg = xmsSendSession_.CreateBytesMessage();

                      XmsChannelHelper.WriteSoapJMSRequestMessageContents(xmsRequestMsg,
                                                                          bytes,
                                                                          requestDest,
                                                                          jmsUri_.ToString(),
                                                                          jmsUri_.TargetService,
                                                                          action,
                                                                          correlId,
                                                                          false);

                      xmsProducer_.Send(xmsRequestMsg);
                    }

                    // Only in temporary-queue mode does this thread wait for the reply. In shared
                    // mode the operation ends after the send without completing ar.
                    if (isTempReplyDest_)
                    {
                      // Retrieve message from reply destination
                      IMessage xmsReplyMsg = null;
                      IBytesMessage xmsReplyBytesMsg = null;

                      Message  replyMessage = null;


                      // Stops the result's own timer. The returned span is the wait budget that
                      // the loop below manages itself.
                      TimeSpan dynTimeout = ar.DisableTimer();

                      // Ignore bad correlids
                      lock(xmsSessionLock_)
                      {
                      // The loop stops on a matching reply, on an empty receive, or on a mismatch
                      // once the budget is zero. For example, with a 5000 ms budget and a stray
                      // message after 2000 ms, the budget drops to about 3000 ms, and the next
                      // Receive uses that.
                      while(true)
                      {
                        // Wait for the reply. Reply is expected to be a XMS box class

                        long currClockTime = DateTime.Now.Ticks;

                        // A zero budget means a single poll that does not wait.
                        if (dynTimeout == TimeSpan.Zero)
                        {
                            xmsReplyMsg = requestConsumer.ReceiveNoWait();
                        }
                        else
                        {
                            // MaxValue maps to 0, which an XMS Receive treats as waiting
                            // indefinitely; a budget under 1 ms becomes 1, so the wait stays limited.
                            long recvTimeout = dynTimeout == TimeSpan.MaxValue ? 0 : Math.Max(1L, (long)dynTimeout.TotalMilliseconds);

                            // The receive timeout is in whole milliseconds, derived on the line
                            // above.
                            xmsReplyMsg = requestConsumer.Receive(recvTimeout);
                        }

                        if (xmsReplyMsg != null)
                        {
                            // Check if the message correl id is what we wanted..

                            // We should be using the correl_ids to only pick our message
                            // just because we have created a new temp queue does not
                            // mean that we pick up only our message.

                            // Messages could have been misplaced by another channel in which case both channels
                            // would be attempting to get the messages.
                            String gotCorrId = xmsReplyMsg.JMSCorrelationID;
                            // A null JMSCorrelationID compares as nonzero, so it counts as a
                            // mismatch.
                            if (correlIdStr.CompareTo(gotCorrId) == 0)
                            {
                                 break;
                            }
                            // The stray message has already been received under auto-acknowledge
                            // and is dropped here. Subtracting the elapsed ticks plus one keeps
                            // the budget shrinking, and Math.Max stops it at zero, which turns the
                            // next pass into ReceiveNoWait.
                            if (trace_.DebugEnabled) trace_.Debug("Unmatching message received - ignoring: ", new Object[] {gotCorrId});

                            // Not what we are expecting - loop round again..
                            xmsReplyMsg = null;

                            // Should we wait-till the timeout has expired, or
                            // we have received what we wanted or not!
                            if (dynTimeout == TimeSpan.Zero) break;
                            else if (dynTimeout == TimeSpan.MaxValue) { /* keep the infinite nature */ }
                            else dynTimeout = new TimeSpan(Math.Max(0, dynTimeout.Ticks - (DateTime.Now.Ticks - currClockTime + 1)));
                        } else {
                            // Nothing found - return.
                            break;
                        }
                       }
                       }

                      // With no reply, a channel that is no longer Opened completes with a null
                      // reply instead of a timeout, so EndRequest then returns null.
                      if (xmsReplyMsg == null)
                      {
                        // Return a completed AsyncResult
                        if (State != CommunicationState.Opened)
                            ar.SetCompletedAsSuccess(null, false);
                        else
                            ar.SetCompletedAsTimeout(false);
                      }
                      else
                      {
                        // XMS has received the reply message. Convert to SOAP message and
                        // then return it
                        try
                        {
                          // Any validation or conversion error is wrapped in a
                          // CommunicationException that names the URI, with the original error as
                          // its inner exception.
                          XmsChannelHelper.ValidateXMSReplyMessage(xmsReplyMsg, via_.OriginalString);

                          replyMessage = XmsChannelHelper.ConvertToWCFMessage(xmsReplyMsg,
                                                                              encoder_,
                                                                              bufferManager_);
                          if (trace_.DebugEnabled) TraceHelper.WcfResponseReceived(replyMessage);

                          ar.SetCompletedAsSuccess(replyMessage, false);
                        }
                        catch (Exception e)
                        {
                          if (trace_.EntryEnabled) trace_.catchBlock("AsyncIOOperation[BeginRequest(Message,TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", e, 1);
                          Exception ex =
                              ExceptionHelper.Create(typeof(CommunicationException), "BAD_REPLY_MSG_WCFCH0318", new Object[] {via_.OriginalString}, trace_, this, e);
                          ar.SetCompletedAsFailure(ex, false);
                        }
                      }
                    }
                    else
                    {
                      // The message flow is pumped by the message pump
                      // The calling thread just hangs around waiting for the results.
                    }
                }
                catch (Exception e)
                {
                    if (trace_.EntryEnabled) trace_.catchBlock("AsyncIOOperation[BeginRequest(Message,TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", e, 2);
                    // Failures in the send, in creating the temporary queue, or in the receive
                    // loop are recorded on the result, not thrown.
                    ar.SetCompletedAsFailure(e, false);
                }
                finally
                {
                    // The buffer must go back to bufferManager_ even when sending failed, because
                    // it was taken during encoding.
                    bufferManager_.ReturnBuffer(bytes.Array);

                    // The temporary queue and its consumer exist only for this request, so they
                    // are released here.
                    if (isTempReplyDest_)
                    {
                      // Close off the temp reply dest and the request consumer
                      if (requestConsumer != null)
                      {
                        requestConsumer.Close();
                      }

                      if (requestDest != null)
                      {
                        requestDest.Dispose();
                      }
                    }
                }
            }
            catch (Exception e)
            {
                if (trace_.EntryEnabled) trace_.catchBlock("AsyncIOOperation[BeginRequest(Message,TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", e, 3);
                // Catches errors raised outside the inner try, such as failures while encoding the
                // message.
                ar.SetCompletedAsFailure(e, false);
            }

            if (trace_.EntryEnabled) trace_.Exit("AsyncIOOperation[BeginRequest(Message,TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)");
            return;
        };

        // The message goes in as the operation's param, and EndRequest gets it back from EndAsync.
        // replyHelper_ is null in temporary-queue mode.
        IAsyncResult r = asyncIOHelper_.BeginAsync(operation, message, AsyncIOHelper.RunMode.Concurrent, timeout, callback, state, replyHelper_, correlIdStr);

        if (trace_.EntryEnabled) trace_.Exit("BeginRequest(Message,TimeSpan,AsyncCallback,object)", r);
        return r;
    }

    /// <summary>
    /// Returns the reply, which can be null, as shown in the operation above. On a failure or
    /// timeout, the request message is closed before the exception is rethrown.
    /// </summary>
    public Message EndRequest(IAsyncResult result)
    {
        if (trace_.EntryEnabled) trace_.Entry("EndRequest(IAsyncResult)", new Object[] {result});

        Exception    e;
        Object       param;
        String       timeout;

        Object ret = asyncIOHelper_.EndAsync(result, out e, out timeout, out param);

        if (param is Message == false)
        {
            FFDCHelper.WriteFFST("XmsRequestChannel.EndRequest", "WCF007004", this, new Object[] {param});
        }

        try
        {

        // Raises the recorded exception or timeout for the RECEIVE operation.
        XmsChannelHelper.CheckExceptionAndTimeout(OperationType.RECEIVE, e, timeout, via_.OriginalString);
        }
        catch
        {
            Message tempReqMsg = (Message)param;

            // Closes the request here, because the caller only receives an exception and never
            // gets the message back.
            tempReqMsg.Close();

            // Rethrow the exception to be handled by the caller
            throw;
        }

        // Anything other than null or a Message is reported through FFST before the cast.
        if (ret != null && ret is Message == false)
        {
            FFDCHelper.WriteFFST("XmsRequestChannel.EndRequest", "WCF007005", this, new Object[] {ret});
        }

        Message m = (Message)ret;

        if (trace_.EntryEnabled) trace_.Exit("EndRequest(IAsyncResult)", m);
        return m;
    }

    // Sums two timeouts, giving TimeSpan.MaxValue when the sum would not fit.
    private static TimeSpan AddTimeouts(TimeSpan a, TimeSpan b)
    {
        // A sum that would pass the largest TimeSpan becomes MaxValue. For example, MaxValue minus
        // one tick plus two ticks gives MaxValue. A zero or negative b is simply added.
        if (a == TimeSpan.MaxValue || b == TimeSpan.MaxValue ||
            (b.Ticks > 0 && a.Ticks > TimeSpan.MaxValue.Ticks - b.Ticks))
        {
            return TimeSpan.MaxValue;
        }
        return a + b;
    }

    /// <summary>
    /// Passed to EncodeWCFMessage for every request.
    /// </summary>
    private EndpointAddress       remoteAddress_;
    private XmsChannelFactory<IRequestChannel>         parent_;
    private MessageEncoder               encoder_;
    private BufferManager                bufferManager_;

    private Uri                   via_;

    /// <summary>
    /// Kept for the destinations, the target service and its string form, which is written into
    /// each request.
    /// </summary>
    private JmsUri                jmsUri_;

    /// <summary>
    /// Runs the open, close and request operations, and applies their timeouts and abort.
    /// </summary>
    private AsyncIOHelper         asyncIOHelper_;

    /// <summary>
    /// Every factory in the array gets the temporary-model property in the constructor.
    /// </summary>
    private IConnectionFactory[]  xmsConnFact_;
    private IDestination          xmsDest_;
    private IDestination          xmsReplyDest_;
    /// <summary>
    /// Null until the open operation runs. Close and abort both pass it to CloseConnection.
    /// </summary>
    private IConnection           xmsConnection_;
    private IBM.XMS.ISession      xmsSession_;
    private IBM.XMS.ISession      xmsSendSession_;
    private IMessageProducer      xmsProducer_;
    /// <summary>
    /// Null in temporary-queue mode, where each request creates its own consumer.
    /// </summary>
    private IMessageConsumer      xmsConsumer_;

    private Object                xmsSessionLock_;
    private Object                xmsSendSessionLock_;

    /// <summary>
    /// Chooses between the shared reply consumer and a temporary queue per request, and it is read
    /// by every request operation.
    /// </summary>
    private bool                  isTempReplyDest_;

    /// <summary>
    /// Created at open only when the shared consumer exists, and passed to every BeginAsync call
    /// for requests.
    /// </summary>
    private ReplyHelper           replyHelper_;

    /// <summary>
    /// Replaced on each open, and read by BeginRequest for every new correlation id.
    /// </summary>
    private RequestIdGenerator    correlIdGenerator_;
}

}
