using System;
using System.Collections;
using System.Threading;

using IBM.XMS.SIB.Comms;
using IBM.XMS.SIB.Comms.Client;
using IBM.XMS.SIB.Comms.Client.ProxyQueue;
using IBM.XMS.SIB.Comms.Client.ProxyQueue.Queue;
using IBM.XMS.SIB.JFAP;
using IBM.XMS.Core;
using IBM.XMS.Formats.MFP;
using IBM.XMS.Formats.MFP.SIB;
using IBM.XMS.Util;

namespace IBM.XMS.SIB.Comms.Client
{

  /// <summary>
  /// ConsumerSessionProxy implements the client side of a comms-server
  /// ConsumerSession.  It also implements IConsumerSession from the XMS API.
  /// </summary>
  internal class ConsumerSessionProxy
    : DestinationSessionProxy,
      IConsumerSession
  {
    private static readonly TraceComponent tc = Tr.Register(typeof(ConsumerSessionProxy), "XmsSibComms", "IBM.XMS.NLS.CWSICMessages");

    private static readonly NLSHelper nls = tc.NLSHelper;

    //
    // States of a ConsumerSessionProxy
    //
    internal enum ConsumerSessionState
    {
      Started,
      Stopping,
      Stopped,
      Closing,
      Closed
    }

    ConsumerSessionState state = ConsumerSessionState.Stopped;

    /// <summary>
    /// True if this consumer is in read-ahead mode.
    /// </summary>
    private bool isReadAhead_;

    /// <summary>
    /// True if an asynch consumer has been registered.
    /// </summary>
    private bool asynchConsumerRegistered_;

    /// <summary>
    /// if this is a multicast consumer session
    /// </summary>
    private bool multicastSession_;

    /// <summary>
    /// if this is a reliable multicast consumer session
    /// </summary>
    private bool reliableMulticastSession_;

    /// <summary>
    /// which unrecoverable relibility was set
    /// </summary>
    private Reliability unrecoverableReliability_ = Reliability.NONE;

    /// <summary>
    /// The Messageprocessor id that provides this session
    /// </summary>
    private long messageProcessorId_;

    /// <summary>
    /// Object used to synchonise calls to Close(), Start() and Stop()
    /// when an asynch consumer callback is in effect.
    /// </summary>
    private object synchLock_ = new object();

    /// <summary>
    /// Object used to synchonise calls to Close(), Start(), Stop() and
    /// consumer callback when an asynch consumer callback is in effect.
    /// </summary>
    private object asynchLock_ = new object();

    IAsynchConsumerProxyQueue proxyQueue_;

    /// <summary>
    /// The currently assigned ordering context
    /// </summary>
    private OrderingContextProxy currentOrderingContext_;

    private object lmeMonitor_ = new Object();

    // <Message handle, JsMessage>
    private Hashtable lockedMulticastMessages_ = new Hashtable();


    /// <summary>
    /// Constructs a ConsumerSessionProxy object and creates the associated
    /// comms server side component (a ConsumerSessionImpl).
    /// </summary>
    public ConsumerSessionProxy()
      : base(null,null)
    {
      SetProxyId(123);
    }


    /// <summary>
    /// Constructs a ConsumerSessionProxy object to represent a consumer session
    /// created on server side.
    /// </summary>
    /// <param name="con">The client conversation.</param>
    /// <param name="cp">Reference to ConnectionProxy which created this object.</param>
    /// <param name="buf">holds the rest of the data for this command.</param>
    /// <param name="readAheadProxyQueue">The read ahead ProxyQueue</param>
    public ConsumerSessionProxy(IConversation con, ConnectionProxy cp, IByteBuffer buf, IAsynchConsumerProxyQueue readAheadProxyQueue, Reliability unrecoverableReliability,
      bool multicastSession, bool reliableMulticast, ISIDestinationAddress destinationAddress, long messageProcessorId,bool forDurableSubscriber)
      : base(con,cp)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ctor ");
      SetDestinationAddress(destinationAddress);
      InflateData(buf);
      isReadAhead_ = (readAheadProxyQueue != null);
      proxyQueue_ = readAheadProxyQueue;

      multicastSession_ = multicastSession;
      reliableMulticastSession_ = reliableMulticast;
      unrecoverableReliability_ = unrecoverableReliability;
      messageProcessorId_ = messageProcessorId;
      if (tc.EntryEnabled) Tr.Exit(tc, "ctor ");
    }

    public bool MulticastEnabled
    {
      get
      {
        return multicastSession_;
      }
    }

    public bool MulticastReliable
    {
      get
      {
        return reliableMulticastSession_;
      }
    }

    public Reliability UnrecoverableReliability
    {
      get
      {
        return unrecoverableReliability_;
      }
    }
    /// <summary>
    /// Attempts to receive an XMS Message without waiting.
    /// </summary>
    /// <returns>An XMS Message, or null if no message was immediately
    /// available.</returns>
    public ISIBusMessage ReceiveNoWait(ISITransaction transaction, Reliability unrecoverableReliability)
    {
      if (tc.EntryEnabled)
        Tr.Entry(tc, "ReceiveNoWait() ");

      return ReceiveNoWait(transaction);

    }

    /// <summary>
    /// Attempts to receive an XMS Message without waiting.
    /// </summary>
    /// <returns>An XMS Message, or null if no message was immediately
    /// available.</returns>
    public ISIBusMessage ReceiveNoWait(ISITransaction transaction)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ReceiveNoWait()");

      ISIBusMessage m = null;

      // Lock order is asynchLock_ then synchLock_, the same as in Close, Stop and the callback
      // registration methods. Taking them in the reverse order anywhere risks deadlock.
      lock(asynchLock_)
      {
        lock(synchLock_)
        {
          if (state == ConsumerSessionState.Closed ||
              state == ConsumerSessionState.Closing)
          {
            throw new SISessionUnavailableException( nls.FormatResString("SESSION_CLOSED_SICO1013", null, null));
          }

          if (transaction != null)
          {
            // The transaction is locked so that no other thread can complete it between the
            // validity check and the receive that uses it.
            lock( transaction )
            {
              LocalTransactionProxy trx = transaction as LocalTransactionProxy;
              if(trx != null && !trx.IsValid)
              {
                throw new SINotPossibleInCurrentStateException(
                                        nls.FormatResString("TRANSACTION_COMPLETE_SICO1022"));
              }
              // The receive runs while both session locks and the transaction lock are held, so a
              // receive without waiting cannot race a concurrent Close or Stop.
              return m = ReceiveNoWaitInternal(transaction);
            }
          }

          m = ReceiveNoWaitInternal(null);
        }
      }
      if (tc.EntryEnabled) Tr.Exit(tc, "ReceiveNoWait()");
      return m;
    }

    private ISIBusMessage ReceiveNoWaitInternal(ISITransaction transaction)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ReceiveNoWaitInternal()");
      ISIBusMessage m = null;

      // In read-ahead mode messages come from the local proxy queue, with no round trip to the
      // server. Otherwise a -1 timeout makes PerformReceive return at once when nothing is
      // available.
      if (isReadAhead_)
      {
        try
        {
          m = proxyQueue_.ReceiveNoWait(transaction);
        }
        catch (MessageDecodeFailedException e)
        {
          FFDCFilter.ProcessException(e, "IBM.XMS.SIB.Comms.Client.ConsumerSessionProxy.ReceiveNoWaitInternal", "XMS_SIBCOMMS_13", this);
          // A decode failure from the proxy queue is rethrown as a resource exception, keeping the
          // original exception as its inner cause.
          SIResourceException jsE =	new SIResourceException(nls.FormatResString("UNABLE_TO_CREATE_JSMESSAGE_SICO1002"), e);
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "ReceiveNoWait - " + jsE.Message);
          }
          throw jsE;
        }
      }
      else
      {
        m = PerformReceive(-1, transaction);
      }

      if (tc.EntryEnabled) Tr.Exit(tc, "ReceiveNoWait() ");
      return m;
    }

    /// <summary>
    /// Attempts to receive an XMS Message, waiting up to a specified time if necssary.
    /// </summary>
    /// <param name="timeout">The maximum time to wait, in milliseconds.  If this is < 0,
    /// Integer.MAX_VALUE is assumed.</param>
    /// <returns>An XMS Message, or null if no message was made available within the
    /// timeout period.</returns>
    public ISIBusMessage ReceiveWithWait(ISITransaction transaction, Reliability unrecoverableReliabilty, int timeout)
    {
      // Trace exit is written before the delegated call, so time spent waiting does not appear
      // inside this trace pair.
      if (tc.EntryEnabled) Tr.Entry(tc, "ReceiveWithWait() ");

      if (tc.EntryEnabled) Tr.Exit(tc, "ReceiveWithWait()");
      return ReceiveWithWait(transaction, timeout);
    }

    /// <summary>
    /// Attempts to receive an XMS Message, waiting up to a specified time if necssary.
    /// </summary>
    /// <param name="timeout">The maximum time to wait, in milliseconds.  If this is < 0,
    /// Integer.MAX_VALUE is assumed.</param>
    /// <returns>An XMS Message, or null if no message was made available within the
    /// timeout period.</returns>
    public ISIBusMessage ReceiveWithWait(ISITransaction transaction, int timeout)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ReceiveWithWait()");
      ISIBusMessage m = null;

      // The same lock order as ReceiveNoWait, but synchLock_ is released straight after the state
      // check. The possibly long wait then runs holding only asynchLock_, so Start and Stop, which
      // take synchLock_ alone, are not held up by a blocked receive.
      lock(asynchLock_)
      {
        lock(synchLock_)
        {
          if (state == ConsumerSessionState.Closed ||
              state == ConsumerSessionState.Closing)
          {
            throw new SISessionUnavailableException(
              nls.FormatResString("SESSION_CLOSED_SICO1013", null, null));
          }

        }

        // The state is no longer protected once synchLock_ is released, so a Close that arrives
        // during the wait is not seen by this check.
        if (transaction != null)
        {
          lock(transaction )
          {
            LocalTransactionProxy trx = transaction as LocalTransactionProxy;
            if(trx != null && !trx.IsValid)
            {
              throw new SINotPossibleInCurrentStateException(
                                      nls.FormatResString("TRANSACTION_COMPLETE_SICO1022"));
            }
            m = ReceiveWithWaitInternal(transaction,timeout);
          }
        }
        else
          m = ReceiveWithWaitInternal(null,timeout);
      }
      if (tc.EntryEnabled) Tr.Exit(tc, "ReceiveWithWait()");
      return m;
    }

    private ISIBusMessage ReceiveWithWaitInternal(ISITransaction transaction, int timeout)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ReceiveWithWaitInternal()");
      ISIBusMessage m = null;

      if (isReadAhead_)
      {
        try
        {
          m = proxyQueue_.ReceiveWithWait(timeout, transaction);
        }
        catch (MessageDecodeFailedException e)
        {
          FFDCFilter.ProcessException(e, "IBM.XMS.SIB.Comms.Client.ConsumerSessionProxy.ReceiveWithWaitInternal", "XMS_SIBCOMMS_23", this);
          SIResourceException jsE = new SIResourceException(
              nls.FormatResString("UNABLE_TO_CREATE_JSMESSAGE_SICO1002"), e);
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "ReceiveWithWaitInternal() : Exception : " + jsE);
          }

          throw jsE;
        }
      }
      else
      {

        m = PerformReceive(timeout,transaction);
      }

      if (tc.EntryEnabled) Tr.Exit(tc, "ReceiveWithWaitInternal()");
      return m;
    }

    /// <summary>
    /// Performs the work for receiveWithWait and receiveNoWait.
    /// </summary>
    /// <param name="timeout"></param>
    /// In milliseconds. If timeout is 0, this means wait indefinitely. If timeout is -1, we act like ReceiveNoWait
    /// ie null is returned immediately if no message is available. Otherwise, if timeout is less than zero we
    /// throw an exception.
    /// <returns></returns>

    private IJsMessage PerformReceive(int timeout, ISITransaction transaction)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "PerformReceive() ");

      // Only -1 is accepted as a negative value, and it means "do not wait". Any other negative
      // value is rejected here before anything is sent to the server.
      if ((timeout < 0) && (timeout != -1))
      {
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "PerformReceive() : timeout out of range : " + timeout);
        }
        throw new ArgumentOutOfRangeException( "timeout",
         nls.FormatResString("INVALID_PROP_SICO8004", timeout)
        );
      }
      IJsMessage msg = null;

      //Build up the PERFORM_RECEIVE flow

      //Message data segment
      IByteBuffer msg_data = GetByteBuffer(18);

      msg_data.WriteShort((short)ConnectionObjectId);
      msg_data.WriteShort(ProxyId);
      if (transaction != null)
      {
        msg_data.WriteInt(((LocalTransactionProxy) transaction).TransactionId);
      }
      else
      {
        //Write a zero to indicate no transaction, to the client
        msg_data.WriteInt(CommsConstants.NO_TRANSACTION);
      }
      // The int timeout is widened to a long on the wire. The caller's value is passed through
      // unchanged, so 0 and -1 both reach the server as they stand.
      msg_data.WriteLong(timeout);

      msg_data.Flip();

      //Send Message and wait for a reply.
      ReplyData rd = RequestReplyExchange(msg_data,
                                          JFAPSegmentType.ReceiveSessMsg,
                                          MessagePriority.Medium,
                                          true
                                         );

      try
      {

        //This flow user may cause an exception to be thrown as a result of
        //the server-side's perform attempt.
        CheckCommandCompletionStatus(rd, JFAPSegmentType.ReceiveSessMsgReply);

        //Inspect the response, decode the message contained within if necessary.

        IByteBuffer buf = rd.data;

        short objectId = buf.ReadShort();

        short proxyId = buf.ReadShort(); //not used

        // Reply layout is object id, proxy id, then an 8-byte message length. The length is cast
        // to int, and a value of -1 or below means no message was available.
        int msgLength = (int)buf.ReadLong();

        if (msgLength > -1)
        { //Message arrived.

          //Create the IJsMessage

          try
          {
            // The message is decoded straight from the reply buffer starting at its current
            // position. It must therefore happen before the reply buffer is released in the
            // finally block.
            msg = JsMessageFactory.Instance.CreateInboundJsMessage(buf.ByteArray, buf.Position, msgLength);
          }
          catch (Exception e)
          {
            FFDCFilter.ProcessException(e, "IBM.XMS.SIB.Comms.Client.ConsumerSessionProxy.PerformReceive", "XMS_SIBCOMMS_12", this);
            if (tc.DebugEnabled)
            {
              Tr.Debug(tc, "PerformReceive() : Couldn't create IJsMessage : " + e.Message);
            }
            throw new  SIConnectionLostException(
                nls.FormatResString("UNABLE_TO_CREATE_JSMESSAGE_SICO1002", e));
          }
        }
        else
        {
          if (tc.DebugEnabled)
          {
            Tr.Debug(tc, "PerformReceive(): No Message received!");
          }
        }
      }
      finally
      {
        // The reply buffer is released on every path, including a failed completion status or a
        // decode failure.
        rd.data.Release();
        if (tc.EntryEnabled) Tr.Exit(tc, "PerformReceive() ");
      }
      return msg;
    }




    /// <summary>
    /// Performs the work of closing the consumer session, ie sending the Close
    /// flow to the server and checking the reply.
    /// </summary>
    private void CloseInternal()
    {
      IByteBuffer msg_data = GetByteBuffer(2 + 2);

      msg_data.WriteShort((short)ConnectionObjectId);
      msg_data.WriteShort(ProxyId);

      msg_data.Flip();

      ReplyData rd = RequestReplyExchange(  msg_data,
                                            JFAPSegmentType.CloseConsumerSess,
                                            MessagePriority.Medium, true
                                         );

      try
      {
        CheckCommandCompletionStatus(rd, JFAPSegmentType.CloseConsumerSessReply);
      }
      finally
      {
        rd.data.Release();
      }
    }

    public void Close(bool closingConnection)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Close() ");

      //  Can only call from the callback?
      if (ExecutingOnCallbackThread)
      {
        lock(synchLock_)
        {
          state = ConsumerSessionState.Closed;
        }
        proxyQueue_.CloseInsideAsynchConsumerNotification();
      }
      else
        lock(synchLock_)
        {
          if (state != ConsumerSessionState.Closed &&
              state != ConsumerSessionState.Closing)
          {
            // Closing is an intermediate state. Receives, unlocks and deletes fail from this
            // point, and the second locked block below moves it to Closed once any asynch delivery
            // has finished.
            state = ConsumerSessionState.Closing;

            //guarantee proper shutdown (remove lmes from exchange etc)
            if (proxyQueue_ != null)
              proxyQueue_.Closing();
            else
            {
              // With no proxy queue there is no asynch delivery to wait for, so the state goes
              // straight to Closed and the second block below does nothing.
              state = ConsumerSessionState.Closed;
              //Don't send a message if we're closing the Connection.
              if(!closingConnection)
              {
                if(!IsClosed)
                {
                  CloseInternal();

                  //decrement the ordering context use counter
                  if (currentOrderingContext_ != null)
                  {
                    currentOrderingContext_.DecrementUseCount();
                    currentOrderingContext_ = null;
                  }
                }
              }
            }
          }
        }

      // Taking asynchLock_ waits for any callback in progress to finish before the state becomes
      // Closed and the proxy queue is told it is closed.
      lock(asynchLock_)
      {
        lock(synchLock_)
        {
          if (state == ConsumerSessionState.Closing)
          {
            state = ConsumerSessionState.Closed;

            if (!closingConnection && proxyQueue_ != null)
            {
              proxyQueue_.Closed();

              //decrement the ordering context use counter
              if (currentOrderingContext_ != null)
              {
                currentOrderingContext_.DecrementUseCount();
                currentOrderingContext_ = null;
              }
            }
          }
        }
      }
      if (tc.EntryEnabled) Tr.Exit(tc, "Close() ");
    }

    public override void Close()
    {
      Close(false);
    }

    public void Start(bool deliverImmediately)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Start() ");

      // On the callback thread no locks are taken, because the callback already runs under the
      // session's locks. The proxy queue handles the start itself once the callback returns.
      if (ExecutingOnCallbackThread)
      {
        if (state == ConsumerSessionState.Closed ||
            state == ConsumerSessionState.Closing)
        {
          throw new SISessionUnavailableException(
                               nls.FormatResString("SESSION_CLOSED_SICO1013", null, null));
        }
        else
          proxyQueue_.StartInsideAsynchConsumerNotification();
      }
      else
      {

        lock(synchLock_)
        {
          if (state != ConsumerSessionState.Started)
          {

            // A Stop on another thread may still be waiting for asynch delivery to drain. Start
            // waits until that Stop reaches Stopped, and is woken by the PulseAll at the end of
            // Stop.
            while (state == ConsumerSessionState.Stopping)
            {
              // An interrupt is swallowed and the loop checks the state again, so Start keeps
              // waiting until the Stop has finished.
              try { Monitor.Wait(synchLock_); }
              catch (System.Threading.ThreadInterruptedException) {}
            }

            if (state == ConsumerSessionState.Closed ||
                state == ConsumerSessionState.Closing)
            {
              throw new SISessionUnavailableException(
                nls.FormatResString("SESSION_CLOSED_SICO1013", null, null));
            }

            // The state is checked again because it may have changed while Monitor.Wait had
            // released the lock.
            if (state != ConsumerSessionState.Started)
            {
              state = ConsumerSessionState.Started;

              if (proxyQueue_!=null)
              {
                proxyQueue_.Start();
              }
              else
              {
                IByteBuffer msg_data = GetByteBuffer(2 + 2);

                msg_data.WriteShort((short)ConnectionObjectId);
                msg_data.WriteShort(ProxyId);

                msg_data.Flip();

                // Start is sent without waiting for a reply, unlike Stop and Close, which check
                // the server's completion status.
                Send( msg_data,
                      JFAPSegmentType.StartSession,
                      MessagePriority.Medium, true
                    );
              }
            }
          }
        }
      }
      if (tc.EntryEnabled) Tr.Exit(tc, "Start() ");
    }

    public void Stop()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "Stop() ");
      if (ExecutingOnCallbackThread)
      {

        if (state == ConsumerSessionState.Closed ||
            state == ConsumerSessionState.Closing)
        {
          throw new SISessionUnavailableException(
                                nls.FormatResString("SESSION_CLOSED_SICO1013", null, null));
        }
        else
          proxyQueue_.StopInsideAsynchConsumerNotification();

        return;
      }
      else
      {
        lock(synchLock_)
        {
          if (state == ConsumerSessionState.Closed ||
              state == ConsumerSessionState.Closing)
          {
            throw new SISessionUnavailableException(
                               nls.FormatResString("SESSION_CLOSED_SICO1013", null, null));
          }


          if (state != ConsumerSessionState.Stopped &&
              state != ConsumerSessionState.Stopping)
          {
            // Stopping blocks a concurrent Start until the second phase below has completed.
            state = ConsumerSessionState.Stopping;

            if (proxyQueue_ != null)
            {
              proxyQueue_.Stopping();
            }
            else
            {
              // Without a proxy queue the session is marked Stopped before the stop flow is sent.
              // If the server then reports a failure, the state stays Stopped.
              state = ConsumerSessionState.Stopped ;

              IByteBuffer msg_data = GetByteBuffer(2 + 2);

              msg_data.WriteShort((short)ConnectionObjectId);
              msg_data.WriteShort(ProxyId);

              msg_data.Flip();

              ReplyData rd = RequestReplyExchange(
                              msg_data,
                              JFAPSegmentType.StopSession,
                              MessagePriority.Medium, true
                             );
              try
              {
                CheckCommandCompletionStatus(rd, JFAPSegmentType.StopSessionReply);
              }
              finally
              {
                rd.data.Release();
              }
            }
          }

        }

        // The second phase takes asynchLock_ so that it waits for any in-flight callback. It then
        // completes the stop and wakes any Start that is waiting in Monitor.Wait.
        lock(asynchLock_)
        {
          lock(synchLock_)
          {
            if (state == ConsumerSessionState.Stopping)
            {
              state = ConsumerSessionState.Stopped ;

              if(proxyQueue_!=null)
                proxyQueue_.Stopped();
            }
            // PulseAll runs even when there was nothing to stop, so a waiter never depends on this
            // call having made the change.
            Monitor.PulseAll(synchLock_);
          }
        }
      }
      if (tc.EntryEnabled) Tr.Exit(tc, "Stop() ");
    }


    public void UnlockAll()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "UnlockAll() ");
      lock(synchLock_)
      {
        if (state == ConsumerSessionState.Closed ||
            state == ConsumerSessionState.Closing)
        {
          throw new SISessionUnavailableException(
                               nls.FormatResString("SESSION_CLOSED_SICO1013", null, null));
        }

        // Multicast locks are held only on the client, so unlocking puts the messages back on the
        // local read-ahead queue and nothing is sent to the server.
        if (multicastSession_)
          UnlockAllLockedMulticastMessages();
        else
          if (proxyQueue_ != null)
            proxyQueue_.UnlockAll();
          else
          {
            IByteBuffer msg_data = GetByteBuffer(2 + 2);

            msg_data.WriteShort((short)ConnectionObjectId);
            msg_data.WriteShort(ProxyId);

            msg_data.Flip();

            ReplyData rd = RequestReplyExchange(msg_data,
                                                JFAPSegmentType.UnlockAll,
                                                MessagePriority.Medium, true
                                               );
            try
            {
              CheckCommandCompletionStatus(rd, JFAPSegmentType.UnlockAllReply);
            }
            finally
            {
              rd.data.Release();
            }
          }

      }
      if (tc.EntryEnabled) Tr.Exit(tc, "UnlockAll() ");
    }


    public void UnlockSet(SIMessageHandle[] msgHandles)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "UnlockSet ");

      lock(synchLock_)
      {
        if (state == ConsumerSessionState.Closed ||
            state == ConsumerSessionState.Closing)
        {
          throw new SISessionUnavailableException(
                               nls.FormatResString("SESSION_CLOSED_SICO1013", null, null));
        }
        // Unlocking a set is rejected while the session is stopped or stopping. UnlockAll has no
        // such check.
        if (state == ConsumerSessionState.Stopped ||
            state == ConsumerSessionState.Stopping)
        {
          throw new SIIncorrectCallException();
        }

        if (multicastSession_)
        {
          UnlockMulticastMessages(msgHandles);
        }
        else
        {
          // UnlockSet (spanning connections)
          {
            // Buffer size: 2 + 2 for the ids, 4 for the handle count, and 16 for each handle. For
            // 3 handles that is 16*3 + 8 = 56 bytes.
            IByteBuffer msg_data = GetByteBuffer(16 * msgHandles.Length + 4 + 2 + 2);

            msg_data.WriteShort((short)ConnectionObjectId);
            msg_data.WriteShort(ProxyId);

            AppendHandlesToByteBuffer( msgHandles,  msg_data );

            msg_data.Flip();

            ReplyData rd = RequestReplyExchange(msg_data, JFAPSegmentType.UnlockSet, MessagePriority.Medium, true);

            try
            {
              CheckCommandCompletionStatus(rd,JFAPSegmentType.UnlockSetReply);
            }
            finally
            {
              if (rd.data != null) rd.data.Release();
            }
          }
        }
      }
      if (tc.EntryEnabled) Tr.Exit(tc, "UnlockSet ");
    }


    public void DeleteSetInternal(SIMessageHandle[] msgHandles, ISITransaction transaction)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "DeleteSetInternal");

      // Multicast deletes never reach the server. Each message is enlisted in the transaction if
      // there is one, then dropped from the local lock table.
      if (multicastSession_)
      {
        //The messages were previously unlocked. Now add the messages to the
        //transaction so they can be deleted when the transaction commits.

        if (transaction != null)
        {
          for (int i = 0; i < msgHandles.Length; i++)
          {
            // The table lock is taken for each handle. A handle that is not in the table is
            // skipped silently.
            lock(lockedMulticastMessages_)
            {
              IJsMessage jsMsg = (IJsMessage) lockedMulticastMessages_[msgHandles[i]];

              if (jsMsg != null)
              {
                ((TransactionProxy) transaction).AddMulticastMessage(jsMsg,proxyQueue_);
              }
            }
          }
        }

        //Now delete the message
        for (int i = 0; i < msgHandles.Length; i++)
        {
          DiscardMessage(msgHandles[i]);
        }
      }
      else
      {
        // Buffer size is the unicast unlock size plus 4 for the transaction id. 0 is written when
        // there is no local transaction.
        IByteBuffer msg_data = GetByteBuffer(16 * msgHandles.Length + 4 + 2 + 2 + 4);

        msg_data.WriteShort((short)ConnectionObjectId);
        msg_data.WriteShort(ProxyId);

        if (transaction == null || !(transaction is LocalTransactionProxy))
          msg_data.WriteInt(CommsConstants.NO_TRANSACTION);
        else
          msg_data.WriteInt(((LocalTransactionProxy)transaction).TransactionId);

        AppendHandlesToByteBuffer( msgHandles,  msg_data );

        msg_data.Flip();

        ReplyData rd = RequestReplyExchange(msg_data, JFAPSegmentType.DeleteSet, MessagePriority.Medium, true);

        try
        {
         CheckCommandCompletionStatus(rd, JFAPSegmentType.DeleteSetReply);
        }
        finally
        {
          if (rd.data != null) rd.data.Release();
        }
      }
      if (tc.EntryEnabled) Tr.Exit(tc, "DeleteSet ");
      return;
    }

    public void DeleteSet(SIMessageHandle[] msgHandles, ISITransaction transaction)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "DeleteSet ");

      lock(synchLock_)
      {
        if (state == ConsumerSessionState.Closed ||
            state == ConsumerSessionState.Closing)
        {
          throw new SISessionUnavailableException(
                               nls.FormatResString("SESSION_CLOSED_SICO1013", null, null));
        }

        if (state == ConsumerSessionState.Stopping ||
            state == ConsumerSessionState.Stopped)
        {
          throw new SIIncorrectCallException();
        }

        if (transaction == null)
        {
          //Internal operation does the work
          DeleteSetInternal(msgHandles,transaction);
        }
        else
        {
          lock(transaction)
          {
            // A transaction that has already been completed is rejected before any handles are
            // enlisted or sent.
            if(transaction is LocalTransactionProxy && !((LocalTransactionProxy)transaction).IsValid)
            {
              throw new SIIncorrectCallException(
                                  nls.FormatResString("TRANSACTION_COMPLETE_SICO1022", null, null));
            }

            //Internal operation does the work
            DeleteSetInternal(msgHandles,transaction);
          }
        }
      }
      if (tc.EntryEnabled) Tr.Exit(tc, "DeleteSet ");
    }


    public void RegisterAsynchConsumerCallback(AsynchConsumeMessagesCallback callback,
                                               int maxActiveMessages,
                                               long messageLockExpiry,
                                               int maxBatchSize,
                                               IOrderingContext orderingContext)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "RegisterAsynchConsumerCallback()");

      lock(asynchLock_)
      {
        lock(synchLock_)
        {
          RegisterAsynchConsumerCallbackInternal(callback,maxActiveMessages,messageLockExpiry,maxBatchSize,orderingContext);

          // ProxyQueue!=null indicates that asynch consumer is already registered
          if (proxyQueue_ != null)
          {
            proxyQueue_.SetAsynchCallback(callback, maxActiveMessages, messageLockExpiry, maxBatchSize, orderingContext);
          }
        }
      }
      if (tc.EntryEnabled) Tr.Exit(tc, "RegisterAsynchConsumerCallback() ");
    }

    private void RegisterAsynchConsumerCallbackInternal(AsynchConsumeMessagesCallback callback, int maxActiveMessages,
                                                        long messageLockExpiry, int maxBatchSize,IOrderingContext orderingContext)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "RegisterAsynchConsumerCallbackInternal() ");

      bool okay = false;

      if(callback != null)
      {
        // The cast throws if an ordering context of some other implementation type is passed in.
        OrderingContextProxy ocp = (OrderingContextProxy)orderingContext;

        // Use-count rule: each registered consumer holds exactly one count on its current ordering
        // context. The branches below take a new count only when the context differs from the one
        // already held, or when nothing was registered before.
        if (ocp == null)
        {
          // case: new oc == null
          if (currentOrderingContext_ != null)
          {
            currentOrderingContext_.DecrementUseCount();
            currentOrderingContext_ = null;
          }
        }
        else
        {
          // case: old val == null, old cons OS val == null
          if (currentOrderingContext_ == null && asynchConsumerRegistered_)
          {
            ocp.IncrementUseCount();
          }

          // case: old val == null, old cons != OS val != null
          else if (currentOrderingContext_ != null && asynchConsumerRegistered_)
          {
            if (ocp != currentOrderingContext_)
            {
              currentOrderingContext_.DecrementUseCount();

              ocp.IncrementUseCount();
            }
          }

          // case: old val != null
          else if (!asynchConsumerRegistered_)
          {
            ocp.IncrementUseCount();
          }
        }

        try
        {
          // check if read ahead and lock expiry or batch size are requested, if so, can not use read ahead, no need for balancing
          if(isReadAhead_)
          {
            // Read-ahead cannot honour a lock expiry or an active-message limit. In that case the
            // read-ahead queue is replaced by an asynch proxy queue that takes over its id.
            if(maxActiveMessages != 0 || messageLockExpiry != 0)
            {
              //Drop old read-ahead proxy queue and create new one
              //without locking enabled

              //Find out what the existing RAQ's id is
              short id = proxyQueue_.Id;

              //What batch number is it currently at?
              short batchSeqNum = proxyQueue_.CurrentMessageBatchSequenceNumber;

              //Get the group
              IProxyQueueConversationGroup cgroup = ((ClientConversationState)Conversation.Attachment).ProxyQueueConversationHGroup;

              //We should continue messages with incrementing batchSeqNums
              batchSeqNum++;

              //Invalidate the RAQ.
              isReadAhead_ = false;

              //Now create the asynch RAQ
              proxyQueue_ = cgroup.CreateAsynchConsumerProxyQueue(id,batchSeqNum,orderingContext);
              proxyQueue_.ConsumerSession = this;
              proxyQueue_.SetAsynchCallback(callback, maxActiveMessages, messageLockExpiry, maxBatchSize, orderingContext);
            }
            else
            {
              //Just update the callback
              proxyQueue_.SetAsynchCallback(callback, maxActiveMessages, messageLockExpiry, maxBatchSize, null);
            }
          }
          else
          {

            if (proxyQueue_!=null)
            {
              proxyQueue_.SetAsynchCallback(callback, maxActiveMessages, messageLockExpiry, maxBatchSize, orderingContext);
            }
            else
            {
              //Not already an async consumer
              ClientConversationState convState = (ClientConversationState)Conversation.Attachment;

              IProxyQueueConversationGroup cGroup = convState.ProxyQueueConversationHGroup;

              // The conversation group is created lazily by the first asynch consumer on the
              // conversation, and then shared through the conversation state.
              if (cGroup==null)
              {
                ProxyQueue.ProxyQueueConversationGroupFactory factory = ProxyQueue.ProxyQueueConversationGroupFactory.Instance;
                cGroup = factory.Create(Conversation);
                convState.ProxyQueueConversationGroup = cGroup;
              }

              //We need the ordering context in the creation of the proxy queue
              proxyQueue_ = cGroup.CreateAsynchConsumerProxyQueue(orderingContext);
              proxyQueue_.ConsumerSession = this;
              proxyQueue_.SetAsynchCallback(callback, maxActiveMessages, messageLockExpiry, maxBatchSize, orderingContext);

            }
          }

          // These are set only after the proxy queue is configured successfully. On failure the
          // finally block releases the count taken above.
          okay = true;
          currentOrderingContext_ = ocp;

          asynchConsumerRegistered_ = true;
        }
        catch(SIResourceException jsE)
        {
          FFDCFilter.ProcessException(jsE, "IBM.XMS.SIB.Comms.Client.ConsumerSessionProxy.RegisterAsynchConsumerCallbackInternal", "XMS_SIBCOMMS_27", this);
          String msg = jsE.Message;
          throw new SIConnectionDroppedException(msg, jsE);
        }
        finally
        {
          // Releases the count taken on entry if setup failed. When ocp is the same context as
          // before, this also releases the count held for the old registration, even though
          // currentOrderingContext_ still refers to it.
          if(!okay && ocp != null)
          {
            ocp.DecrementUseCount();
          }
        }
      }
      else
      {

        // A null callback means deregister. That path throws if the session is started.
        DeregisterAsynchConsumerCallback();

        if (currentOrderingContext_ != null)
        {
          currentOrderingContext_.DecrementUseCount();
          currentOrderingContext_ = null;
        }
      }
      if (tc.EntryEnabled) Tr.Exit(tc, "RegisterAsynchConsumerCallbackInternal ");
    }


    public void DeregisterAsynchConsumerCallback()
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "DeregisterAsynchConsumerCallback ");

      lock(asynchLock_)
      {
        lock(synchLock_)
        {
          // The callback cannot be changed while delivery is running, so the consumer must be
          // stopped first.
          if (state == ConsumerSessionState.Started)
          {
            throw new SIIncorrectCallException( nls.FormatResString("CALLBACK_CHANGE_WHILE_STARTED_SICO1015", null, null));
          }

          if(asynchConsumerRegistered_)
          {
            asynchConsumerRegistered_ = false;

            // The callback is cleared before the proxy queue reference is dropped, so the queue
            // stops delivering to this session.
            proxyQueue_.SetAsynchCallback(null, 0, 0, 0, null);
            if (!isReadAhead_)
              proxyQueue_ = null;
            if (currentOrderingContext_ != null)
            {
              // the use counter has already been incremented for this consumer
              currentOrderingContext_.DecrementUseCount();
              currentOrderingContext_ = null;
            }
          }
        }
      }
      if (tc.EntryEnabled) Tr.Exit(tc, "DeregisterAsynchConsumerCallback ");
    }

    public void ActivateAsynchConsumer(bool deliverImmediately)
    {
      if (tc.EntryEnabled) Tr.Entry(tc, "ActivateAsynchConsumer ");

      try
      {
        String msg = nls.FormatResString("CLIENT_METHOD_INVALID_CWSCO1021","ActiveAsynchConsumer");
        if (tc.DebugEnabled) { Tr.Debug(tc, "ActivateAsynchConsumer(): " + msg); }
        // This operation always fails on the client, and the finally block still writes the trace
        // exit.
        throw new SIConnectionLostException(msg);
      }
      finally
      {
        if (tc.EntryEnabled) Tr.Exit(tc, "ActivateAsynchConsumer ");
      }
    }

    public long Id
    {
      get
      {
        return messageProcessorId_;
      }
    }

    /// <summary>
    /// Delivers the exception that is sent from the server with the
    /// next ProxyQueue batch
    /// </summary>
    /// <param name="e"></param>
    public void DeliverAsyncException(Exception e)
    {
      if (proxyQueue_ != null)
      {
        proxyQueue_.DeliverException(e);
      }
    }

    private void AppendHandlesToByteBuffer(SIMessageHandle[] siMsgHandles, IByteBuffer buffer)
    {
      // Wire format: an int count, then for each handle an 8-byte system value followed by the
      // source UUID bytes, which makes up the 16 bytes per handle allowed for in the buffer sizes.
      buffer.WriteInt(siMsgHandles.Length);

      for (int i=0; i < siMsgHandles.Length; i++)
      {
        // The cast throws for any handle type other than JsMessageHandle.
        JsMessageHandle msgHandle = (JsMessageHandle)siMsgHandles[i];

        buffer.WriteLong(msgHandle.SystemMessageValue);
        buffer.Write(msgHandle.SystemMessageSourceUuid.ToByteArray());

        if (tc.DebugEnabled)
          Tr.Debug(tc, "message handle: " + siMsgHandles[i]);
      }
    }

    private bool ExecutingOnCallbackThread
    {
      get
      {
        // Compares the current thread with the proxy queue's delivery thread. This is how Close,
        // Start and Stop detect a call made from inside a callback.
        return proxyQueue_ != null &&
          proxyQueue_.AsynchConsumerThread == Thread.CurrentThread;
      }
    }

    public object AsynchLock
    {
      get
      {
        return asynchLock_;
      }
    }

    public object SynchLock
    {
      get
      {
        return synchLock_;
      }
    }

    public object LMEMonitor
    {
      get
      {
        return lmeMonitor_;
      }
    }

    /// <summary>
    /// To implement reliable multicast the client stores messages
    /// as being locked but does not tell the server.
    /// </summary>
    /// <param name="msg">message to store as locked</param>
    public void LockMessage(IJsMessage msg)
    {
      SIMessageHandle msgHandle;
      if (tc.EntryEnabled) { Tr.Entry(tc, "LockMessage", msg); }

      // You can only lock the message if you know it is going to be discarded or unlocked later
      try
      {
        msgHandle = msg.MessageHandle;

        if (tc.DebugEnabled) { Tr.Debug(tc, "Adding message handle: " + msgHandle); }

        lock(lockedMulticastMessages_)
        {
          // Hashtable.Add throws ArgumentException if the handle is already present, so a message
          // can be locked only once until it is discarded or unlocked.
          lockedMulticastMessages_.Add(msgHandle, msg.Received);
        }
      }
      catch (MessageCopyFailedException e)
      {
        FFDCFilter.ProcessException(e, "IBM.XMS.SIB.Comms.Client.ConsumerSessionProxy.LockMessage", "XMS_SIBCOMMS_28", this);
      }

      if (tc.EntryEnabled) Tr.Exit(tc, "LockMessage");
    }

    /// <summary>
    /// Deletes a message from the list of locked messages of
    /// this session.
    /// </summary>
    /// <param name="handle">handle of the message to delete</param>
    public void DiscardMessage(SIMessageHandle handle)
    {
      if (tc.EntryEnabled) { Tr.Entry(tc, "DiscardMessage", new object[] {handle}); }
      lock(lockedMulticastMessages_)
      {
        // Removing a handle that is not in the table is a no-op.
        lockedMulticastMessages_.Remove(handle);
      }
      if (tc.EntryEnabled) { Tr.Exit(tc, "DiscardMessage"); }
    }

    /// <summary>
    /// Makes all locked messages available again without sending
    /// any messages to the server.
    /// </summary>
    private void UnlockAllLockedMulticastMessages()
    {
      if (tc.EntryEnabled) { Tr.Entry(tc, "UnlockAllLockedMulticastMessages"); }

      // Reads the keys without locking lockedMulticastMessages_. The handles are copied into an
      // array before the unlock runs.
      ICollection coll = lockedMulticastMessages_.Keys;
      SIMessageHandle[] handles = new SIMessageHandle[coll.Count];

      int i = 0;
      foreach (SIMessageHandle handle in coll)
      {
        handles[i++] = handle;
      }

      UnlockMulticastMessages(handles);

      if (tc.EntryEnabled) { Tr.Exit(tc, "UnlockAllLockedMulticastMessages"); }
    }

    /// <summary>
    /// Makes the messages available again without sending
    /// any messages to the server. Searches through the list
    /// of locked multicast messages. If a message is found the
    /// message is put back in the queue. The queue is locked
    /// while the messages are put back.
    /// </summary>
    /// <param name="handles"></param>
    public void UnlockMulticastMessages(SIMessageHandle[] handles)
    {
      if (tc.EntryEnabled) { Tr.Entry(tc, "UnlockMulticastMessages", handles); }

      // The cast assumes the multicast session's proxy queue is a multicast read-ahead queue, and
      // throws if it is not.
      ReadAheadQueue queue = (ReadAheadQueue)((IBM.XMS.SIB.Comms.Client.ProxyQueue.Impl.MulticastReadAheadProxyQueueImpl)proxyQueue_).Queue;
      lock(queue)
      {

        // work from the other side to avoid changing the queue structure
        for (int i = handles.Length - 1; i >= 0; i--)
        {
          UnlockMulticastMessage(queue, handles[i]);
          DiscardMessage(handles[i]);
        }
        // Nudge runs while the queue is still locked, after every message has been put back.
        proxyQueue_.Nudge();
      }

      if (tc.EntryEnabled) { Tr.Exit(tc, "UnlockMulticastMessages"); }
    }

    /// <summary>
    /// Makes the message available again without sending
    /// any message to the server. Searches through the list
    /// of locked multicast messages. If a message with the
    /// correct handle is not found the caller must take measures
    /// to deal with this case.
    /// </summary>
    /// <param name="handle"></param>
    public void UnlockMulticastMessage(SIMessageHandle handle)
    {
      if (tc.EntryEnabled) { Tr.Entry(tc, "UnlockMessage", handle); }

      ReadAheadQueue queue = (ReadAheadQueue)((IBM.XMS.SIB.Comms.Client.ProxyQueue.Impl.MulticastReadAheadProxyQueueImpl)proxyQueue_).Queue;

      // The message is requeued first and only then dropped from the lock table, because
      // requeueing needs the stored copy.
      UnlockMulticastMessage(queue,handle);

      //now remove it from the locked list
      DiscardMessage(handle);

      if (tc.EntryEnabled) { Tr.Exit(tc, "UnlockMessage"); }
    }

    /// <summary>
    /// Searches the list of locked messages for the message with
    /// the given handle. If it is found it is put back in to the
    /// front of the provided queue.
    /// </summary>
    /// <param name="queue"></param>
    /// <param name="handle"></param>
    private void UnlockMulticastMessage(ReadAheadQueue queue, SIMessageHandle handle)
    {
      if (tc.EntryEnabled) { Tr.Entry(tc, "UnlockMulticastMessage", queue, handle); }

      try
      {
        // Looks up the stored copy without locking the table. A handle that is not found is only
        // traced, and nothing is put back.
        IJsMessage locked = (IJsMessage) lockedMulticastMessages_[handle];

        if (locked != null)
        {
          // The redelivered count is increased on the stored copy before it is re-encoded, so the
          // requeued message carries the new count.
          locked.RedeliveredCount = locked.RedeliveredCount + 1;
          QueueData qd = new QueueData(proxyQueue_, false, GetMessageBufferFromMessage(locked));
          queue.PutToFront(qd,0);
        }
        else if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "** The message was not locked! **");
        }
      }
      catch (MessageEncodeFailedException e)
      {
        FFDCFilter.ProcessException(e, "IBM.XMS.SIB.Comms.Client.ConsumerSessionProxy.UnlockMulticastMessage",  "XMS_SIBCOMMS_29", this);
        if (tc.DebugEnabled) { Tr.Debug(tc, "Caught an MFP Exception:", e); }

        // An encode failure is reported as a resource exception to the caller.
        throw new SIResourceException(e);
      }

      if (tc.EntryEnabled) { Tr.Exit(tc, "UnlockMulticastMessage"); }
    }

    /// <summary>
    /// Encodes the given message into a byte buffer so that it can be
    /// put back on the read ahead queue.
    /// </summary>
    /// <param name="mess"></param>
    /// <returns></returns>
    public IByteBuffer GetMessageBufferFromMessage(IJsMessage mess)
    {
      ClientConversationState convState = (ClientConversationState)Conversation.Attachment;

      System.Collections.IList clist = mess.Encode(convState.CommsConnection);

      // get the buffer size
      int size = 0;
      // Total size is the sum of all encoded parts. For parts of 100 and 28 bytes the buffer is
      // 128 bytes, and the parts are written in order.
      for (int k = 0; k < clist.Count; k++)
      {
        size += ((byte[])clist[k]).Length;
      }
      IByteBuffer messageBuf = GetByteBuffer(size);

      for (int k = 0; k < clist.Count; k++)
      {
        messageBuf.Write((byte[])clist[k]);
      }

      // Flip sets the buffer up for reading from the start before it is queued.
      messageBuf.Flip();

      return messageBuf;
    }
  }
}
