using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using IBM.XMS;
using IBM.WMQ;

namespace IBM.XMS.WCF
{
  /// <summary>
  /// Represents a request context that wraps an XMS IMessage and the
  /// related XMS resources.
  /// </summary>
  internal class XmsRequestContext : RequestContext
  {
    private static readonly TraceHelper trace_ =
      new TraceHelper(typeof(XmsRequestContext));

    /// <summary>
    /// The XmsReplyChannel object that associated with this request context.
    /// </summary>
    private XmsReplyChannel parent_;

    /// <summary>
    /// The WCF buffer manager.
    /// </summary>
    private BufferManager bufferManager_;

    /// <summary>
    /// The message encoder used to encode the WCF message to be sent.
    /// </summary>
    private MessageEncoder encoder_;

    /// <summary>
    /// The async IO helper.
    /// </summary>
    private AsyncIOHelper asyncIOHelper_;

    /// <summary>
    /// The WCF request message.
    /// </summary>
    private Message wcfRequestMsg_;

    /// <summary>
    /// The correlation Id set in the outgoing reply XMS message.
    /// </summary>
    private string xmsCorrelId_;

    /// <summary>
    /// The message Id to use in the outgoing reply XMS message.
    /// </summary>
    private byte[] xmsMsgId_;

    /// <summary>
    /// The destination on which to put the reply message.
    /// </summary>
    private IDestination xmsDest_;

    /// <summary>
    /// The XMS session and reply message producer used to send
    /// reply messages.
    /// </summary>
    private XmsSessionResource xmsReplySessionResource_;

    /// <summary>
    /// A flag to indicate if the XMS session has been added to the scope of
    /// this request context.
    /// </summary>
    private bool xmsReplySessionResourceActive_;

    /// <summary>
    /// Cached reference to the XMS connection.
    /// </summary>
    private IConnection xmsConnection_;

    /// <summary>
    /// Cached reference to the XMS session.
    /// </summary>
    private ISession xmsSession_;

    /// <summary>
    /// The LocalTransactionManager object cached from the reply channel.
    /// If not null, it indidates that a local transaction is in use.
    /// </summary>
    private LocalTransactionManager.TransactionContext localTxContext_ = null;

    /// <summary>
    /// The JMS delivery mode.
    /// </summary>
    private DeliveryMode deliveryMode_;

    /// <summary>
    /// The JMS priority.
    /// </summary>
    private int priority_;

    /// <summary>
    /// The JMS time-to-live.
    /// </summary>
    private long timeToLive_;

    /// <summary>
    /// A lock object used to enforce exclusive access when sending reply 
    /// messages using the shared producer
    /// </summary>
    private object xmsSessionLock_;

    /// <summary>
    /// A flag to indicate if need to force commit of local transaction.
    /// </summary>
    private bool forceCommit_ = false;

    /// <summary>
    /// Initializes a new instance of the XmsRequestContext class.
    /// </summary>
    /// <param name="replyChannel">
    /// The parent reply channel.
    /// </param>
    /// <param name="wcfRequestMsg">
    /// The WCF request message.
    /// </param>
    /// <param name="bufferManager">
    /// The WCF buffer manager.
    /// </param>
    /// <param name="encoder">
    /// The encoder for encoding WCF message.
    /// </param>
    /// <param name="xmsMsg">
    /// The underlying XMS message associated wtih this wrapper instance.
    /// </param>
    internal XmsRequestContext(XmsReplyChannel replyChannel,
                               Message wcfRequestMsg,
                               BufferManager bufferManager,
                               MessageEncoder encoder,
                               IMessage xmsMsg)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("<init>XmsRequestContext(XmsReplyChannel,Message,BufferManager,MessageEncoder,IMessage)", replyChannel, wcfRequestMsg, bufferManager, encoder, xmsMsg);
      }

      if ((replyChannel == null) ||
          (wcfRequestMsg == null) ||
          (bufferManager == null) ||
          (encoder == null))
      {
        FFDCHelper.WriteFFST("XmsRequestContext.constructor",
                             "WCF008001",
                             this,
                             replyChannel, wcfRequestMsg, bufferManager, encoder);
      }

      parent_ = replyChannel;
      encoder_ = encoder;
      bufferManager_ = bufferManager;
      asyncIOHelper_ = new AsyncIOHelper(0);
      asyncIOHelper_.Open();
      xmsReplySessionResource_ = parent_.XmsReplySessionResource;
      wcfRequestMsg_ = wcfRequestMsg;
      localTxContext_ = parent_.LocalTxContext;
      forceCommit_ = false;

      // A request with no reply-to destination cannot be answered, so construction fails before
      // any session reference is taken and nothing has to be released.
      xmsDest_ = xmsMsg.JMSReplyTo;

      if ( xmsDest_ == null )
      {
        Exception e = ExceptionHelper.Create(typeof(CommunicationException),
                                             "NO_REPLY_DEST_WCFCH0303",
                                             new Object[] { parent_.Via.OriginalString },
                                             trace_,
                                             this);
        if (trace_.EntryEnabled)
          trace_.throwBlock("<init>XmsRequestContext(XmsReplyChannel,Message,BufferManager,MessageEncoder,IMessage)", e);
        throw e;
      }

      deliveryMode_ = xmsMsg.JMSDeliveryMode;
      priority_ = xmsMsg.JMSPriority;
      // A zero JMSExpiration means the request never expires, so timeToLive_ keeps its default of
      // 0, which also means unlimited for the send. Otherwise the reply inherits the time the
      // request had left at its timestamp, e.g. expiration 10500 minus timestamp 10000 gives 500
      // ms.
      if (xmsMsg.JMSExpiration != 0)
      {
        timeToLive_ = xmsMsg.JMSExpiration - xmsMsg.JMSTimestamp;
      }

      // The report options arrive as decimal strings, so the literal is compared as text. When the
      // requester asked for its correlation ID to be passed through, the reply echoes that ID;
      // otherwise the request's message ID becomes the reply's correlation ID.
      if (MQC.MQRO_PASS_CORREL_ID.ToString().Equals(xmsMsg.GetStringProperty("JMS_IBM_Report_Pass_Correl_ID")))
      {
        xmsCorrelId_ = xmsMsg.JMSCorrelationID;
      }
      else
      {
        xmsCorrelId_ = xmsMsg.JMSMessageID;
      }

      // When the requester asked for its message ID to be passed through, the reply reuses it as
      // raw bytes. Setting the message ID on a send needs write access to the message descriptor,
      // which is why the destination is switched to allow it here.
      if (MQC.MQRO_PASS_MSG_ID.ToString().Equals(xmsMsg.GetStringProperty("JMS_IBM_Report_Pass_Msg_ID")))
      {
        xmsMsgId_ = RequestIdGenerator.Hex2Bin(xmsMsg.JMSMessageID);
        xmsDest_.SetBooleanProperty("mdWriteEnabled", true);
      }
      else
      {
        xmsMsgId_ = null;
      }

      // The reference taken here must be released exactly once, by Close or Abort; the active flag
      // guards against a second release if both are called.
      xmsReplySessionResource_.AddReference();
      xmsConnection_ = xmsReplySessionResource_.XmsConnectionResource.Connection;
      xmsSession_ = xmsReplySessionResource_.Session;
      xmsSessionLock_ = xmsReplySessionResource_.SessionLock;
      xmsReplySessionResourceActive_ = true;

      if (trace_.EntryEnabled)
      {
        trace_.Exit("<init>XmsRequestContext(XmsReplyChannel,Message,BufferManager,MessageEncoder,IMessage)");
      }
    }

    /// <summary>
    /// RequestMessage property
    /// </summary>
    /// <returns>WCF message for the request</returns>
    public override Message RequestMessage
    {
      get
      {
        return wcfRequestMsg_;
      }
    }

    /// <summary>
    /// Abort method
    /// </summary>
    public override void Abort()
    {
      if (trace_.EntryEnabled) 
      {
        trace_.Entry("Abort()");
      }

      // The transaction is settled before the session reference is dropped. It rolls back unless a
      // failed reply was already handled, in which case forceCommit_ commits so the request is not
      // redelivered.
      if (localTxContext_ != null)
      {
        if (forceCommit_)
        {
          localTxContext_.Commit();
        }
        else
        {
          localTxContext_.Rollback();
        }
        localTxContext_.Complete();
        localTxContext_ = null;
      }

      // Pending reply operations are failed with this exception instead of being left to wait.
      Exception e = ExceptionHelper.Create(typeof(CommunicationObjectAbortedException),
                                           "CHANNEL_ABORTED_WCFCH0330",
                                           new Object[] { parent_.Via.OriginalString },
                                           trace_,
                                           null);
      asyncIOHelper_.Abort(e);

      if (xmsReplySessionResourceActive_)
      {
        xmsReplySessionResourceActive_ = false;
        xmsReplySessionResource_.RemoveReference(false);
      }

      if (trace_.EntryEnabled)
      {
        trace_.Exit("Abort()");
      }
    }

    /// <summary>
    /// Close method
    /// </summary>
    public override void Close()
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("Close()");
      }

      Close(TimeSpan.MaxValue);

      if (trace_.EntryEnabled)
      {
        trace_.Exit("Close()");
      }
    }

    /// <summary>
    /// Close method with an explicit time-out
    /// </summary>
    /// <param name="timeout">
    /// The timeout to be applied.
    /// </param>
    public override void Close(TimeSpan timeout)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("Close(TimeSpan)", timeout);
      }

      try
      {
        // Outstanding replies are allowed to finish before the transaction is completed. Without
        // forceCommit_ nothing is committed here, because a successful reply has already committed
        // inside the send operation.
        asyncIOHelper_.Close(timeout);

        if (localTxContext_ != null)
        {
          if (forceCommit_)
          {
            localTxContext_.Commit();
          }
          localTxContext_.Complete();
          localTxContext_ = null;
        }

        if (xmsReplySessionResourceActive_)
        {
          xmsReplySessionResourceActive_ = false;
          // Passing true marks a normal release, unlike the false passed from Abort.
          xmsReplySessionResource_.RemoveReference(true);
        }
      }
      catch (Exception e)
      {
        if (trace_.EntryEnabled)
        {
          trace_.catchBlock("Close(TimeSpan)", e);
        }
        XmsChannelHelper.ThrowCommsException(OperationType.CLOSE,
                                             e,
                                             parent_.Via.OriginalString);
      }

      if (trace_.EntryEnabled)
      {
        trace_.Exit("Close(TimeSpan)");
      }
    }

    /// <summary>
    /// Reply method
    /// </summary>
    /// <param name="message">
    /// The message of reply.
    /// </param>
    public override void Reply(Message message)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("Reply(Message)", message);
      }

      Reply(message, TimeSpan.MaxValue);

      if (trace_.EntryEnabled)
      {
        trace_.Exit("Reply(Message)");
      }
    }

    /// <summary>
    /// Reply method with an explicit time-out
    /// </summary>
    /// <param name="message">
    /// The message of reply to be sent.
    /// </param>
    /// <param name="timeout">
    /// The time-out interval associated with this reply operation.
    /// </param>
    public override void Reply(Message message, TimeSpan timeout)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("Reply(Message,TimeSpan)", message, timeout);
      }

      IAsyncResult result =
        BeginReply(message, timeout, null, null);
      EndReply(result);

      if (trace_.EntryEnabled)
      {
        trace_.Exit("Reply(Message,TimeSpan)");
      }
    }

    /// <summary>
    /// BeginReply method
    /// </summary>
    /// <param name="message">
    /// The message of reply.
    /// </param>
    /// <param name="callback">
    /// The method to be called when the asynchronous reply operation 
    /// is completed.
    /// </param>
    /// <param name="state">
    /// The state information.
    /// </param>
    /// <returns>
    /// An IAsyncResult that references the asynchronous reply operation.
    /// </returns>
    public override IAsyncResult BeginReply(Message message,
                                            AsyncCallback callback,
                                            Object state)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("BeginReply(Message,AsyncCallback,object)",
                     message, callback, state);
      }

      IAsyncResult retVal = BeginReply(message, TimeSpan.MaxValue, callback, state);

      if (trace_.EntryEnabled)
      {
        trace_.Exit("BeginReply(Message,AsyncCallback,object)",
                    retVal);
      }
      return retVal;
    }

    /// <summary>
    /// BeginReply method with an explicit time-out
    /// </summary>
    /// <param name="message">
    /// The message of the reply to be sent.
    /// </param>
    /// <param name="timeout">
    /// The time-out interval associated with this reply operation.
    /// </param>
    /// <param name="callback">
    /// The method to be called when the asynchronous reply operation 
    /// completes.
    /// </param>
    /// <param name="state">
    /// The state information.
    /// </param>
    /// <returns>
    /// An IAsyncResult that references the asynchronous reply operation.
    /// </returns>
    public override IAsyncResult BeginReply(Message message,
                                            TimeSpan timeout,
                                            AsyncCallback callback,
                                            Object state)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("BeginReply(Message,TimeSpan,AsyncCallback,object)",
                     message, timeout, callback, state);
      }

      XmsChannelHelper.ValidateTimeout(timeout);

      AsyncIOOperation ioOperation = delegate(AsyncTimedResult ar,
                                              Object param)
      {
        Message wcfMsg;
        ArraySegment<byte> encodedBuffer = default(ArraySegment<byte>);
        bool bufferAllocated = false;

        if (trace_.EntryEnabled)
        {
          trace_.Entry("AsyncIOOperation[BeginReply(Message,TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", 
                       ar, param);
        }

        // The parameter is the message passed to BeginAsync below. A null message still sends a
        // reply, with an empty body.
        if ( (param != null) && (!(param is Message)) )
        {
          FFDCHelper.WriteFFST("XmsRequestContext.BeginReply",
                               "WCF008002",
                               this,
                               param);
        }
        wcfMsg = (Message)param;

        try
        {
          if (wcfMsg != null)
          {
            if (trace_.DebugEnabled)
            {
              TraceHelper.WcfResponseSent(wcfMsg);
            }

            encodedBuffer =
              XmsChannelHelper.EncodeWCFMessage(wcfMsg,
                                                null,
                                                encoder_,
                                                bufferManager_);
            bufferAllocated = true;
          }

          IBytesMessage xmsReplyMsg;
          IMessageProducer producer = null;

          // The session and its cached producer are shared by every request context on the parent
          // channel, so creating the message, switching producers and sending all happen under one
          // lock.
          lock (xmsSessionLock_)
          {
            xmsReplyMsg = xmsSession_.CreateBytesMessage();
            if (bufferAllocated)
            {
              XmsChannelHelper.WriteSoapJMSReplyMessageContents(
                xmsReplyMsg, encodedBuffer.Array, encodedBuffer.Offset, encodedBuffer.Count,
                xmsMsgId_, xmsCorrelId_);
            }
            else
            {
              XmsChannelHelper.WriteSoapJMSReplyMessageContents(
                xmsReplyMsg, null, 0, 0,
                xmsMsgId_, xmsCorrelId_);
            }

            try
            {
              if (xmsReplySessionResource_.Producer != null)
              {
                // The cached producer is reused only when it already targets this request's reply
                // destination. Otherwise it is closed and replaced, so requests with different
                // reply-to queues keep recreating the producer.
                if (xmsReplySessionResource_.Producer.Destination.ToString().Equals(xmsDest_.ToString()))
                {
                  producer = xmsReplySessionResource_.Producer;
                }
                else
                {
                  xmsReplySessionResource_.Producer.Close();
                  producer = xmsSession_.CreateProducer(xmsDest_);
                  xmsReplySessionResource_.Producer = producer;
                }
              }
              else
              {
                producer = xmsSession_.CreateProducer(xmsDest_);
                xmsReplySessionResource_.Producer = producer;
              }
              producer.Send(xmsReplyMsg,
                            deliveryMode_,
                            priority_,
                            timeToLive_);
            }
            catch (Exception e)
            {
              if (trace_.EntryEnabled)
              {
                trace_.catchBlock("AsyncIOOperation[BeginReply(Message,TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", e, 1);
              }

              // If the reply cannot be sent, the poison reply handling is tried. A non-null result
              // means it could not be disposed of either, so the channel is faulted and the
              // transaction rolled back to leave the request for redelivery.
              Exception replyException =
                XmsChannelHelper.HandlePoisonReplyMessage(xmsConnection_,
                                                          parent_.Destination,
                                                          xmsDest_,
                                                          xmsReplyMsg,
                                                          (localTxContext_ != null),
                                                          parent_.Via.OriginalString);
              if (replyException != null)
              {
                parent_.TriggerFaultState();
                if (localTxContext_ != null)
                {
                  localTxContext_.Rollback();
                }
                if (trace_.EntryEnabled)
                {
                  trace_.throwBlock("AsyncIOOperation[BeginReply(Message,TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", replyException, 1);
                }
                throw replyException;
              }

              // The unsendable reply was handled, so the request must be consumed: forceCommit_
              // makes the later Close or Abort commit rather than roll back, and the caller still
              // gets an exception.
              if (localTxContext_ != null)
              {
                forceCommit_ = true;
              }

              Exception excep = ExceptionHelper.Create(typeof(CommunicationException),
                                                       "POISON_MESSAGE_REPLY_WCFCH0321",
                                                       new Object[] { parent_.Via.OriginalString, xmsReplyMsg.JMSCorrelationID, xmsDest_.ToString() },
                                                       trace_,
                                                       null,
                                                       e);

              if (trace_.EntryEnabled)
              {
                trace_.throwBlock("AsyncIOOperation[BeginReply(Message,TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", excep, 2);
              }

              throw excep;
            }
          }
        
          // The request's receive and the reply's send commit together, so the request is only
          // removed once its reply has gone.
          if (localTxContext_ != null)
          {
            localTxContext_.Commit();
          }
          ar.SetCompletedAsSuccess(null, false);
        }
        catch (Exception e)
        {
          if (trace_.EntryEnabled)
          {
            trace_.catchBlock("AsyncIOOperation[BeginReply(Message,TimeSpan,AsyncCallback,object)](AsyncTimedResult,object)", e, 2);
          }
          ar.SetCompletedAsFailure(e, false);
        }
        finally
        {
          // The pooled buffer goes back on every path, success or failure, once the message has
          // been written.
          if (bufferAllocated)
          {
            bufferManager_.ReturnBuffer(encodedBuffer.Array);
          }
        }
      };
            

      // Concurrent mode lets several replies run on this context at once; their sends are still
      // serialised by the session lock.
      IAsyncResult retVal = asyncIOHelper_.BeginAsync(ioOperation,
                                                      message,
                                                      AsyncIOHelper.RunMode.Concurrent,
                                                      timeout,
                                                      callback,
                                                      state);
      if (trace_.EntryEnabled)
      {
        trace_.Exit("BeginReply(Message,TimeSpan,AsyncCallback,object)",
                    retVal);
      }
      return retVal;
    }

    /// <summary>
    /// EndReply method
    /// </summary>
    /// <param name="result">
    /// An IAsyncResult that references the asynchronous reply operation.
    /// </param>
    public override void EndReply(IAsyncResult result)
    {
      if (trace_.EntryEnabled)
      {
        trace_.Entry("EndReply(IAsyncResult)", result);
      }

      Exception e;
      String timeout;
      Object arg;

      asyncIOHelper_.EndAsync(result, out e, out timeout, out arg);

      if ( (arg != null) && (!(arg is Message)) )
      {
        FFDCHelper.WriteFFST("XmsRequestContext.BeginReply",
                             "WCF008003",
                             this,
                             arg);
      }

      try
      {
        XmsChannelHelper.CheckExceptionAndTimeout(OperationType.SEND,
                                                  e,
                                                  timeout,
                                                  xmsDest_.ToString());
      }
      catch
      {
        // On a failed or timed-out reply the reply message is closed before the exception is
        // rethrown. If no message was passed, arg is null and there is nothing to close.
        Message ctxt = (Message)arg;
        if (ctxt != null)
        {
          ctxt.Close();
        }
        throw;
      }

      if (trace_.EntryEnabled)
      {
        trace_.Exit("EndReply(IAsyncResult)");
      }
    }
  }
}
