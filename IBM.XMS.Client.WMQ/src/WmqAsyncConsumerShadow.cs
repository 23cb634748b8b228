/*
 * Adapts a WebSphere MQ consumer so that messages reach an application listener through MQ
 * asynchronous callbacks rather than through blocking receive calls. Setting a listener registers
 * this object's Consumer method with MQCB, and clearing it deregisters it. Each registration or
 * deregistration suspends the connection's async service under the shared connection lock and then
 * resumes it. For each callback, Consumer builds a provider message, checks it against the backout
 * threshold and the no-local rule, and hands it to the listener. Errors are routed to the
 * connection's exception listener. Close can ask MQ to quiesce read-ahead and then waits for the
 * final event callback, which the callback thread signals through a shared monitor and flag.
 */
using System;
using System.Collections;
using System.Threading;

using IBM.XMS;
using IBM.XMS.Client;
using IBM.XMS.Client.Impl;
using IBM.XMS.Provider;
using IBM.XMS.Util;

using IBM.WMQ;
using IBM.WMQ.Nmqi;

namespace IBM.XMS.Client.WMQ
{
    // Very similar to WmqConsumerShadow except this is used for async clients that
    // have too many features to fit nicely in the one-class-fits-all of WmqConsumerShadow
    internal class WmqAsyncConsumerShadow : WmqConsumerShadow, MQConsumer
    {
        /// <summary>
        /// Trace component shared by every instance; each entry, exit and debug call below is
        /// guarded by its enabled flags.
        /// </summary>
        static readonly TraceComponent tc = Tr.Register(typeof(WmqAsyncConsumerShadow), "WMQClient", "IBM.XMS.NLS.CWSMQMessages");
        /// <summary>
        /// Maximum time, in milliseconds, that CloseInternal waits for the closing event callback;
        /// 30000 is thirty seconds.
        /// </summary>
        private static readonly int closeWaitTime = 30000;

        /// <summary>
        /// Set by the event callback in Consumer and read by CloseInternal; both accesses happen
        /// while holding delayedCloseLock.
        /// </summary>
        private bool delayedCloseFinished = false;
        /// <summary>
        /// Used only as the monitor object for lock, Monitor.Wait and Monitor.PulseAll, so the
        /// close path and the callback thread can hand over delayedCloseFinished.
        /// </summary>
        private Mutex delayedCloseLock = new Mutex();

        /// <summary>
        /// Receives every delivered message through HonourNoLocal; a non-null value means a
        /// callback is registered with MQ.
        /// </summary>
        protected ProviderMessageListener listener;

        //Indicates if the consumer is closed.
        private bool isClosed = false;
        private static bool threadDataSlotalloted = false; // true - thread data slot alloted, false - thread data slot not yet alloted

        // Constructor
        public WmqAsyncConsumerShadow(XmsPropertyContext xmsProps,
                                      WmqConsumerOwner helper,
                                      WmqDestination destination,
                                      String selector,
                                      Boolean nolocal,
                                      String subscriptionName) :
            base(xmsProps, helper, destination, selector, nolocal, subscriptionName, null)
        {
            // The base constructor does all setup; this constructor only adds entry and exit
            // tracing.
            if(tc.EntryEnabled) Tr.Entry(tc, "WmqAsyncConsumerShadow(XmsPropertyContext,WmqConsumerOwner,WmqDestination,String,Boolean,String)");

            if(tc.EntryEnabled)  Tr.Exit( tc, "WmqAsyncConsumerShadow(XmsPropertyContext,WmqConsumerOwner,WmqDestination,String,Boolean,String)");
        }

        // ------------------------------------------------------------------------------
        // Internal methods
        // ------------------------------------------------------------------------------
        public override void CloseInternal()
        {
            // Closing has two routes: a quiesced close when read-ahead is allowed and the
            // destination's close policy is 2, and otherwise an immediate close of the
            // subscription and object handles.
            if(tc.EntryEnabled) Tr.Entry(tc, "CloseInternal()");
            // Starts at MQRC_NONE, so the quiesce branch is skipped unless read-ahead is allowed
            // and the policy property says otherwise.
            int readAheadClosePolicy=MQC.MQRC_NONE;
            if(destination.GetIntProperty("readAheadAllowed")==1) 
            {
                readAheadClosePolicy = destination.GetIntProperty("readAheadClosePolicy");
            }
            if(readAheadClosePolicy==2)
            {
                //the MQCO_QUIESCE option of the MQCLOSE call is used to cause the MQCB invocation
                //when there are no more messages on the queue.
                Int32 closeOptions = MQC.MQCO_QUIESCE;
                // Closing with MQCO_QUIESCE lets the messages already read ahead be delivered
                // through callbacks before the handle finally goes away.
                mq.MQCLOSE(hconn, phobj, closeOptions, out this.compCode, out this.reason);
                
                // Only this warning and reason pair means the close is deferred; any other outcome
                // goes to the else branch, which raises an exception on failure or removes the
                // consumer on success.
                if(compCode == MQC.MQCC_WARNING && reason == 2458)
                {
                    // The lock is taken before checking the flag, so a callback that has already
                    // set delayedCloseFinished is seen and the wait is skipped.
                    lock(delayedCloseLock)
                    {
                        // The async service has to run so MQ can drive the remaining callbacks,
                        // including the event that ends the close.
                        helper.ResumeAsyncService();
                        if(!delayedCloseFinished)
                        {
                            try
                            {
                                // Monitor.Wait releases delayedCloseLock while it waits, which
                                // lets Consumer take the lock, set the flag and pulse; the wait
                                // ends after at most closeWaitTime milliseconds.
                                Monitor.Wait(delayedCloseLock, closeWaitTime);
                            }
                            catch(ThreadInterruptedException ex)
                            {
                                if(tc.DebugEnabled) Tr.Exception(tc, ex);
                            }

                            // A timeout and a pulse look the same here, so the flag decides; if
                            // the callback never came, the close fails with an
                            // IllegalStateException naming the destination.
                            if(!delayedCloseFinished)
                            {
                                // the close never happened in the time specified	
                                XMSException xmsex = (XMSException)XMSErrUtils.NewException(typeof(IllegalStateException),
                                                                              "XMSWMQ2001",
                                                                              new Object[] { destination.Name },
                                                                              null,
                                                                              null);
                                if(tc.EntryEnabled) Tr.Exit(tc, "CloseInternal()");
                                throw xmsex;			
                            }	
                        }
                        // Reached only after the closing callback has arrived; delivery is paused
                        // again, and execution then falls through to the handle closes after the
                        // if block.
                        helper.SuspendAsyncService();
                    }
                }
                else
                {
                    // The message ID differs for topics and queues, so the error raised by the
                    // check below names the right kind of destination.
                    string reasonID = destination.IsTopic ? "XMSWMQ2003" : "XMSWMQ2000";
                    WmqMessageConsumer.CheckNmqiCallSuccess(reasonID, destination.Name, "XMSC_DESTINATION_NAME", compCode, reason, env, "XN00M001", helper.GetConnection(), hconn);

                    // On this path the quiesced close has already released the handle, so only the
                    // async consumer entry is removed before returning.
                    helper.RemoveAsyncConsumer();
                    if(tc.EntryEnabled) Tr.Exit(tc, "CloseInternal()");
                    return;                    
                }
            }
            // The consumer is removed from the helper before any handle is closed.
            helper.RemoveAsyncConsumer();
            if(destination.IsTopic)
            {
                // For a topic, the subscription handle is closed first and checked. A failure
                // raises an exception, and then the object handle below is not closed.
                mq.MQCLOSE(hconn, phsub, MQC.MQCO_NONE, out this.compCode, out this.reason);
                WmqMessageConsumer.CheckNmqiCallSuccess("XMSWMQ0025", destination.Name, "XMSC_DESTINATION_NAME", compCode, reason, env, "XN004009", helper.GetConnection(), hconn);
            }

            // The completion and reason from this final close are stored but not checked here.
            mq.MQCLOSE(hconn, phobj, MQC.MQCO_NONE, out this.compCode, out this.reason);

            // Poisonous reads this flag to ignore an object-handle error that comes only from the
            // handle having been closed.
            isClosed = true;


            if(tc.EntryEnabled) Tr.Exit(tc, "CloseInternal()");
        }

        /// <summary>
        /// Builds the callback descriptor that names this object as the MQConsumer, so MQ invokes
        /// Consumer for message and event callbacks; register and deregister both use it.
        /// </summary>
        internal MQCBD ComputeCBD()
        {
            if(tc.EntryEnabled) Tr.Entry(tc, "ComputeCBD()");

            MQCBD cbd = env.NewMQCBD();
            cbd.mqConsumer = this; 
            cbd.CallbackType = MQC.MQCBT_MESSAGE_CONSUMER;
            
            if(tc.EntryEnabled) Tr.Exit(tc, "ComputeCBD()");

            return cbd;
        }

        /// <summary>
        /// Implements the callback method of MQConsumer.
        /// </summary>
        /// <param name="hconn"></param>
        /// <param name="mqmd"></param>
        /// <param name="mqgmo"></param>
        /// <param name="pBuffer"></param>
        /// <param name="mqcbc"></param>
        public void Consumer(Phconn hconn,
                                    MQMessageDescriptor mqmd,
                                    MQGetMessageOptions mqgmo,
                                    Byte[] pBuffer,
                                    MQCBC mqcbc)
        {
            // Called by MQ on its callback thread. It branches on the call type: a message already
            // removed from the queue, a message still left on the queue, or a control event.
            if (tc.EntryEnabled) Tr.Entry(tc, "Consumer(Hconn, MQMessageDescriptor, MQGetMessageOptions, byte[], MQCBC)");
            try
            {
                // Other call types match none of the three branches and are ignored.
                int callType = mqcbc.CallType;
                // The message was already taken off the queue, so the supplied descriptor and
                // buffer are converted directly into a provider message.
                if (callType == MQC.MQCBCT_MSG_REMOVED)
                {
                    // Get data length into integer variable
                    if (receiveMarshal == null)
                    {
                        // The marshaller is created lazily on the first removed message and then
                        // reused for later callbacks on this consumer.
                        receiveMarshal = new WmqReceiveMarshal();
                    }
                    // Only the first DataLength bytes of pBuffer belong to this message; the
                    // import and the copy below both use this length.
                    int dataLength = mqcbc.DataLength;

                    // Empty message
                    if (dataLength <= 0)
                    {
                        // An empty message is only traced; it still goes through the import,
                        // poison check and delivery like any other.
                        if (tc.DebugEnabled)
                            Tr.Debug(tc, "GetMsgAsync (empty message)");
                    }

                    receiveMarshal.ImportMQMDMesageBuffer((WmqSession)helper, destination,
                                                          mqmd, pBuffer,
                                                          0, dataLength);
                    // Stays null if the export fails; later steps then skip the syncpoint
                    // accounting, but the null can still be handed to the listener.
                    ProviderMessage msg = null;
                    try
                    {
                        // A conversion failure is reported to the connection's exception listener.
                        // If that also fails, both exceptions are written to a failure data
                        // capture record.
                        msg = receiveMarshal.ExportProviderMessage();
                    }
                    catch (XMSException ex)
                    {
                        if (tc.DebugEnabled) Tr.Exception(tc, ex);
                        try
                        {
                            (helper.GetConnection()).DriveExceptionListener(ex, false);
                        }
                        catch (XMSException ex2)
                        {
                            if (tc.DebugEnabled) Tr.Exception(tc, ex2);
                            Hashtable data = new Hashtable();
                            data.Add("Exception1", ex);
                            data.Add("Exception2", ex2);
                            data.Add("Destination", destination.Name);
                            data.Add("Marshal", receiveMarshal);                            
                            FFDCFilter.WriteFFST("WmqAsyncConsumerShadow,Consume(Hconn,MQMD,MQGMO,Byte[],MQCBC)", "XN004003",
                                                 null, new Object[] { data });
                        }
                    }

                    // A copy exactly DataLength bytes long is made, so the poison handler gets
                    // only this message's bytes and not the whole callback buffer.
                    byte[] tempBuffer = new byte[dataLength];
                    Buffer.BlockCopy(pBuffer, 0, tempBuffer, 0, dataLength);
                    // The check runs even when msg is null, because it needs only the descriptor's
                    // backout count and the raw bytes.
                    bool isPoisonous = Poisonous(mqmd, msg, tempBuffer);
                    // Operation accounting applies only to a converted, non-poisonous message that
                    // was got under syncpoint.
                    if ((msg != null) &&
                        !isPoisonous && (mqgmo.Options & MQC.MQGMO_NO_SYNCPOINT) != MQC.MQGMO_NO_SYNCPOINT)
                    {
                        try
                        {
                            // A non-persistent message got with MQGMO_SYNCPOINT_IF_PERSISTENT is
                            // outside the unit of work, so it is not counted.
                            if ((msg.JMSDeliveryMode != DeliveryMode.NonPersistent) ||
                                ((mqgmo.Options & MQC.MQGMO_SYNCPOINT_IF_PERSISTENT) != MQC.MQGMO_SYNCPOINT_IF_PERSISTENT))
                            {
                                // just a dummy delivery count that is decremented
                                helper.OperationPerformed(Operation.GET, true);
                            }
                        }
                        catch (XMSException ex3)
                        {
                            // Accounting failures follow the same path as conversion failures: the
                            // exception listener first, then failure data capture if that also
                            // throws.
                            if (tc.DebugEnabled) Tr.Exception(tc, ex3);
                            try
                            {
                                (helper.GetConnection()).DriveExceptionListener(ex3, false);
                            }
                            catch (XMSException ex4)
                            {
                                if (tc.DebugEnabled) Tr.Exception(tc, ex4);
                                Hashtable data = new Hashtable();
                                data.Add("exception1", ex3);
                                data.Add("exception2", ex4);
                                data.Add("destination", destination.Name);
                                // The key is "syncpoint", but the value recorded is the message
                                // itself.
                                data.Add("syncpoint", msg);
                                FFDCFilter.WriteFFST("WmqAsyncConsumerShadow,Consume(Hconn,MQMD,MQGMO,Byte[],MQCBC)", "XN00M005",
                                                     null, new Object[] { data });
                            }
                        } // End of catch (XMSException)
                    }
                    // A poisonous message has already been handled by the poison logic and is
                    // never given to the listener.
                    if (!isPoisonous)
                    {
                        HonourNoLocal(mqmd, msg);
                    }
                }
                else if (callType == MQC.MQCBCT_MSG_NOT_REMOVED)
                {
                    // See if this is a JMS persistent message to be removed
                    ProviderMessage msg = null;
                    // The callback only announced this message and left it on the queue, so it is
                    // fetched here by matching its message token.
                    try
                    {
                        //Create a GMO for a specific message (matchoptions' MQMO_MATCH_MSG_TOKEN) retrieval
                        //from the queue
                        MQGetMessageOptions tempGMO = ComputeGMO(0);
                        tempGMO.MatchOptions = MQC.MQMO_MATCH_MSG_TOKEN;
                        tempGMO.MsgToken = mqgmo.MsgToken;

                        // If the get throws, msg stays null and the error goes to the exception
                        // listener; the count update and delivery below still run.
                        msg = GetMsg(tempGMO, mqcbc.DataLength, true);

                    }
                    catch (XMSException ex)
                    {
                        // Fetch failures are reported to the exception listener, and to failure
                        // data capture if that listener throws too.
                        if (tc.DebugEnabled) Tr.Exception(tc, ex);
                        try
                        {
                            (helper.GetConnection()).DriveExceptionListener(ex, false);
                        }
                        catch (XMSException ex2)
                        {
                            if (tc.DebugEnabled) Tr.Exception(tc, ex2);
                            Hashtable data = new Hashtable();
                            data.Add("Exception1", ex);
                            data.Add("Exception2", ex2);
                            data.Add("Destination", destination.Name);
                            data.Add("Msg type", "persistent");                            
                            FFDCFilter.WriteFFST("WmqAsyncConsumerShadow,Consume(Hconn,MQMD,MQGMO,Byte[],MQCBC)", "XN00M002",
                                                 null, new Object[] { data });
                        }
                    }

                    // Update the counts for queues
                    if (destination.IsQueue)
                    {
                        // just a dummy delivery count that is decremented
                        helper.OperationPerformed(Operation.GET, true);
                    }
                    
                    // Unlike the removed-message branch, no poison check is made here before
                    // delivery.
                    HonourNoLocal(mqmd, msg);
                }
                else if (callType == MQC.MQCBCT_EVENT_CALL)
                {
                    // Any exception raised while handling an event is caught below and passed to
                    // the exception listener rather than back into MQ.
                    try
                    {
                        int reason = mqcbc.Reason;
                        int completionCode = mqcbc.CompCode;

                        // This reason marks the final callback after a quiesced close; it wakes
                        // the thread waiting in CloseInternal.
                        if (completionCode == MQC.MQCC_FAILED && reason == 2518)
                        {
                            // the invocation when the consumer is closed.
                            lock (delayedCloseLock)
                            {
                                // The flag is set before pulsing, so a waiter that wakes, or one
                                // that arrives later, sees true and stops waiting.
                                delayedCloseFinished = true;
                                Monitor.PulseAll(delayedCloseLock);
                            }
                        }
                        else if (completionCode == MQC.MQCC_FAILED && reason == 2517)
                        {
                            // For this reason no exception is raised; it is only recorded in
                            // failure data capture along with the destination.
                            Hashtable data = new Hashtable();
                            data.Add("Destination", destination.Name);
                            data.Add("Reason", reason);
                            FFDCFilter.WriteFFST("WmqAsyncConsumerShadow,Consume(Hconn,MQMD,MQGMO,Byte[],MQCBC)", "XN00M003",
                                                 null, new Object[] { data });
                        }
                        else
                        {
                            //Throws appropriate XMSWMQ exception if Hconn call failed.  Params are
                            //reason id, destination name, insert value, compCode, reason, env, id of caller, undelying provider conn, nmqi Hconn
                            WmqMessageConsumer.CheckNmqiCallSuccess("XMSWMQ2002", destination.Name, "XMSC_DESTINATION_NAME", completionCode, reason, env, "XN004004", helper.GetConnection(), hconn.HConn);
                        }
                    }
                    catch (XMSException ex)
                    {
                        // Event errors use the same reporting chain as message errors, but the
                        // capture record carries a different probe ID.
                        if (tc.DebugEnabled) Tr.Exception(tc, ex);
                        try
                        {
                            (helper.GetConnection()).DriveExceptionListener(ex, false);
                        }
                        catch (XMSException ex2)
                        {
                            if (tc.DebugEnabled) Tr.Exception(tc, ex2);
                            Hashtable data = new Hashtable();
                            data.Add("Exception1", ex);
                            data.Add("Exception2", ex2);
                            data.Add("Destination", destination.Name);
                            data.Add("Marshal", receiveMarshal);                            
                            FFDCFilter.WriteFFST("WmqAsyncConsumer,Consume(Hconn,MQMD,MQGMO,Byte[],MQCBC)",
                                                 "XN004005",
                                                 null,
                                                 new Object[] { data });
                        }
                    }
                }
            }
            finally 
            {
                if(tc.EntryEnabled) Tr.Exit( tc, "Consumer(Hconn, MQMessageDescriptor, MQGetMessageOptions, byte[], MQCBC)");
            }
        }

        // ------------------------------------------------------------------------------
        // Private methods
        // ------------------------------------------------------------------------------
        private void HonourNoLocal(MQMessageDescriptor mqmd,
                                   ProviderMessage msg)
        {
            // Delivers msg to the listener unless no-local is set and the message came from this
            // consumer's own connection.
            if (tc.EntryEnabled) 
            {
                Tr.Entry(tc, "HonourNoLocal(MQMessageDescriptor, ProviderMessage)", new object[]{mqmd, msg});
            }
                                     
            // nolocal is set at construction; when it is false, every message goes straight to the
            // listener.
            if (nolocal)
            {
                // Get our ConnectionID to use for comparision
                String ourConnectionId = ((WmqSession)helper).GetConnection().ConnectionId;
                
                // Get messages ConnectionId to compare
                String msgConnectionId = null;
                // With a null message the ID stays null. For example, ourConnectionId
                // "A".Equals(null) is false, so the null is still passed to the listener.
                if (msg != null)
                {
                    try
                    {
                        // The connection ID stored on the message is compared with this session's
                        // connection ID to detect messages this connection published itself.
                        msgConnectionId = msg.GetStringProperty("JMS_IBM_ConnectionID");
                    }
                    catch(XMSException ex)
                    {
                        // Should never get here as getStringProperty will have just returned null, if
                        // exception is thrown from above call then it has to be OK to do nothing with it
                        // as there was no property to get
                        if(tc.EntryEnabled) Tr.Exception(tc, ex);
                        // A property read failure is recorded, and msgConnectionId stays null, so
                        // the message is treated as non-local and delivered.
                        Hashtable data = new Hashtable();
                        data.Add("Exception", ex);
                        data.Add("Destination", destination.Name);
                        data.Add("msg", msg);
                        FFDCFilter.WriteFFST("WmqAsyncConsumerShadow,HonourNoLocal(MQMD,ProviderMessage)", "XN00M004", null, new Object[]{data});
                    }
                }
                
                // Now check to see if we need to give this message to the listener
                // we only want to give non-local messages...
                if (!(ourConnectionId.Equals(msgConnectionId)))
                {
                    // Runs on the MQ callback thread, so the listener's work holds up further
                    // callbacks for this connection.
                    listener.OnMessage(msg);
                }
                else
                {
                    // Matching connection IDs mean the message came from this connection; it is
                    // dropped and only traced.
                    if (tc.DebugEnabled)
                        Tr.Debug(tc, Convert.ToString(this)+"::noLocal, Message disgarded as ConnectionID matched our ConnectionID", new Object[]{ourConnectionId, msgConnectionId});
                }
            }
            else
            {
                // Not much to do here - just give the message to the listener
                listener.OnMessage(msg);
            }
            
            if (tc.EntryEnabled) 
            {
                Tr.Exit(tc, "HonourNoLocal(MQMessageDescriptor, ProviderMessage)", new object[]{mqmd, msg});
            }
        }

        /// <summary>
        /// Returns true when the message has been dealt with outside normal delivery: either it
        /// went to the poison handler, or an error made the consumer roll back and detach.
        /// </summary>
        private bool Poisonous( MQMessageDescriptor mqmd1, ProviderMessage msg, byte[] pBuffer)
        {
            if ( tc.EntryEnabled) Tr.Entry(tc, "Poisonous(MQMessageDescriptor, ProviderMessage)");

            // Implements poison pill semantics. messages which have been rolledback too many
            // times are removed from the input destination. 
            if (mqmd1.BackoutCount == 0)
            {
                // A message that has never been backed out cannot have reached any threshold, so
                // the poison machinery is not set up at all.
                if (tc.EntryEnabled) Tr.Exit(tc, "Poisonous(MQMessageDescriptor, ProviderMessage)", new Object[] { mqmd1, msg });
                return false;
            }

            try
            {
                try
                {
                    // The poison helper is set up lazily and then asked whether this backout count
                    // calls for requeueing.
                    if (hobj != null && hobj.Handle != -1 || hobj.Handle != 0)
                    {
                        InitialisePoison();
                        // For example, if the threshold check passes for the current backout
                        // count, the raw bytes are passed to HandlePoisonMessage and true is
                        // returned.
                        if (poison.ShouldMessageBeRequeued(mqmd1.BackoutCount))
                        {
                            poison.HandlePoisonMessage(mqmd1, pBuffer);
                            if ( tc.EntryEnabled) Tr.Exit(tc, "Poisonous(MQMessageDescriptor, ProviderMessage)");
                            return true;
                        }
                    }
                }
                catch (XMSException xe)
                {
                    // An XMSException with no linked exception falls through and the method
                    // returns false.
                    if (xe.LinkedException != null)
                    {
                        // An object-handle error after CloseInternal has set isClosed is expected
                        // and only traced; any other linked error is rethrown to the outer catch.
                        MQException mqe = (MQException)xe.LinkedException;
                        if (mqe.Reason == MQC.MQRC_HOBJ_ERROR && isClosed == true)
                        {
                            if (tc.DebugEnabled) Tr.Exception(tc, xe);
                        }
                        else
                        {
                            throw xe;
                        }
                    }
                }
            }
            catch (XMSException e)
            {
                // From here on the consumer gives up on this message: it tells the exception
                // listener, rolls back the session and stops asynchronous delivery.
                if (tc.DebugEnabled) Tr.Exception(tc, e);

                Hashtable data = new Hashtable();
                data.Add("XMSC_INSERT_EXCEPTION", e);
                if (tc.DebugEnabled) Tr.Debug(tc, "WmqAsyncConsumerShadow::Poisonous()", "XMSWMQ0036", data);

                try
                {
                    // The exception listener is driven only for persistent messages, and it is
                    // told whether the linked MQ reason means the connection is broken.
                    if (msg != null && msg.JMSDeliveryMode == DeliveryMode.Persistent)
                    {
                        bool isBroken = IsConnectionBroken(e);
                        (helper.GetConnection()).DriveExceptionListener(e, isBroken);
                    }
                    WmqSession sess = (WmqSession)helper;
                    // Rolling back returns the in-flight work to the queue, and removing the async
                    // consumer stops further callbacks.
                    sess.Rollback(true);
                    helper.RemoveAsyncConsumer();
                }
                catch (XMSException e2)
                {
                    if (tc.DebugEnabled) Tr.Exception(tc, e2);
                    Hashtable data2 = new Hashtable();
                    data2.Add("exception1", e);
                    data2.Add("exception2", e2);
                    data2.Add("destination", destination.Name);
                    data2.Add("mqmd", mqmd1);
                    FFDCFilter.WriteFFST("WmqAsyncConsumerShadow,Consume(Hconn,MQMD,MQGMO,ByteNuffer,MQCBC)", "XN00M006", null, new Object[] { data2 });
                }
                // True is returned even when the recovery above failed, so Consumer skips
                // syncpoint accounting and delivery for this message.
                if (tc.EntryEnabled) Tr.Exit(tc, "Poisonous(MQMessageDescriptor, ProviderMessage)");
                return true;
            } // End of catch (XMSException)
            if ( tc.EntryEnabled) Tr.Exit(tc, "Poisonous(MQMessageDescriptor, ProviderMessage)");
             return false;
        } // End of private boolean poisonous(...)

        /// <summary>
        /// Follows the chain of XMSException linked exceptions until it reaches an MQException or
        /// NmqiException, then asks WmqReason whether that reason code means a lost connection.
        /// </summary>
        protected Boolean IsConnectionBroken(System.Exception e)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "IsConnectionBroken(Exception)");

            Boolean isBroken = false;
            // For example, an XMSException linking an MQException returns
            // WmqReason.IsConnectionBroken of the MQ reason; a null or any other exception type
            // gives false.
            if (e is XMSException)
            {
                XMSException ex = (XMSException)e;
                isBroken = IsConnectionBroken(ex.LinkedException);
            }
            else if (e is MQException)
            {
                MQException ex = (MQException)e;
                isBroken = WmqReason.IsConnectionBroken(ex.Reason);
            }
            else if (e is NmqiException)
            {
                NmqiException ex = (NmqiException)e;
                isBroken = WmqReason.IsConnectionBroken(ex.Reason);
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "IsConnectionBroken(Exception)");
            return isBroken;
        }

        /// <summary>
        /// The lock and the suspend around MQCB keep other threads from using the connection handle
        /// while the callback is changed.
        /// </summary>
        protected void DeregisterMessageListener()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "DeregisterMessageListener()");
            lock(helper.HconnLock)
            {
                // MQ callback registration changes are made only while the connection's async
                // service is suspended.
                helper.SuspendAsyncService();

                //For deregister MQCBD will not be used. So ignore the same.
                MQCBD cbd = ComputeCBD();
                // The descriptor, message descriptor and get options passed here are new, empty
                // placeholders; only the object handle and the deregister operation matter.
                mq.MQCB(hconn, MQC.MQOP_DEREGISTER, cbd, hobj, env.NewMQMD(), env.NewMQGMO(), out this.compCode, out this.reason);

                //Throws appropriate XMSWMQ exception if Hconn call failed.  Params are
                //reason id, destination name, insert value, compCode, reason, env, id of caller, undelying provider conn, nmqi Hconn
                WmqMessageConsumer.CheckNmqiCallSuccess("XMSWMQ0021", destination.Name, "XMSC_DESTINATION_NAME", compCode, reason, env, "XN004002", helper.GetConnection(), hconn);

                // The check above throws on failure, so the async consumer is removed only after a
                // successful deregistration.
                helper.RemoveAsyncConsumer();

                helper.ResumeAsyncService();
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "DeregisterMessageListener()");
        }

        internal override void Initialize()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Initialize()");

            // No extra setup is needed for async consumption; this override only adds tracing
            // around the base call.
            base.Initialize();

            if (tc.EntryEnabled) Tr.Exit(tc, "Initialize()");
        }

        internal override ProviderMessageListener MessageListener
        {
            set
            {
                // The transition between old and new listener decides whether MQ registration must
                // change: registering and deregistering happen only when crossing between null and
                // non-null.
                if (tc.EntryEnabled) Tr.Entry(tc, "MessageListener.set()");

                // If we already have a listener, and there is a new listener, just overwrite
                // the current listener and we're done
                if (listener != null && value != null)
                {
                    // Replacing one listener with another keeps the existing MQ registration;
                    // later callbacks go to the new listener.
                    listener = value;
                }

                // If we have a listener, and we're setting the listener to null, this also means
                // we should deregister the message listener, since we no longer have one
                else if (listener != null && value == null)
                {
                    // Deregistration happens before the field is cleared; if it throws, the old
                    // listener stays in place.
                    DeregisterMessageListener();
                    listener = value;
                }

                // If we don't currently have a listener, and we are setting a new listener, then we
                // need to register the messageListener.
                else if (listener == null && value != null)
                {
                    // Registration happens before the field is set; if it throws, listener stays
                    // null and the consumer stays unregistered.
                    RegisterMessageListener();
                    listener = value;
                }

                // This can only be the case where listener == null && value == null, hence
                // do nothing, since we don't registered or deregister if this is true
                else
                {
                    listener = value;
                }

                if (tc.EntryEnabled) Tr.Exit(tc, "MessageListener.set()");
            }
        }

        // The XMS API does not allow mixing of sync and async msgs on the same consumer
        // For Xmq modifying the API was not considered an option. We must do something
        // sensible with the API calls here.
        internal override ProviderMessage ReceiveInternal(long timeOut)
        {
            // Synchronous receive is not used on an async consumer: it returns null at once, and
            // timeOut is only traced.
            if (tc.EntryEnabled) Tr.Entry(tc, "ReceiveInternal(long)", timeOut);

            if (tc.EntryEnabled) Tr.Exit(tc, "ReceiveInternal(long)", timeOut);
            return null;
        }

        // Override the computeGMO method here, to remove the MQC.MQGMO_WAIT option
        // set on the superclass.
        internal override MQGetMessageOptions ComputeGMO(int waitTime)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ComputeGMO(int)", new Object[] {"WaitIntervel", waitTime});

            // The base options are kept, except that the wait flag is removed; callback
            // registration and token-matched gets in Consumer must not block.
            MQGetMessageOptions gmo = base.ComputeGMO(waitTime);
            //Mask out the MQC.MQGMO_WAIT (if it is in there)
            Int32 gmoOptions = gmo.Options;
            // ANDing with the complement clears only the MQGMO_WAIT bit; if the base options are
            // MQGMO_WAIT plus other flags, only those other flags remain.
            gmoOptions = gmoOptions & ~MQC.MQGMO_WAIT;
            gmo.Options = gmoOptions;

            if (tc.EntryEnabled) Tr.Exit(tc, "ComputeGMO(int)", new Object[] {"WaitIntervel", waitTime});
            
            return gmo;
        }

        protected void RegisterMessageListener()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "RegisterMessageListener()");
            
            // The descriptor, message descriptor and get options are prepared before the
            // connection lock is taken, which keeps the locked section short.
            MQCBD cbd = ComputeCBD();
            // Before an MQOP_REGISTER call must reset the MsgID
            ResetMQMD();
            MQGetMessageOptions gmo = ComputeGMO(0);

            lock(helper.HconnLock)
            {
                // Callbacks must not run while MQCB changes registration, so the service is
                // suspended around the call.
                helper.SuspendAsyncService();
                // After this succeeds, MQ calls Consumer for each matching message on hobj once
                // the async service is resumed.
                mq.MQCB(hconn, MQC.MQOP_REGISTER, cbd, hobj, mqmd, gmo, out this.compCode, out this.reason);

                //Throws appropriate XMSWMQ exception if Hconn call failed.  Params are
                //reason id, destination name, insert value, compCode, reason, env, id of caller, undelying provider conn, nmqi Hconn
                WmqMessageConsumer.CheckNmqiCallSuccess("XMSWMQ0020", destination.Name, "XMSC_DESTINATION_NAME", compCode, reason, env, "XN004001", helper.GetConnection(), hconn);

                // The consumer is counted only after a successful registration and resumed
                // service.
                helper.ResumeAsyncService();
                helper.AddAsyncConsumer();
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "RegisterMessageListener()");
        }

        /// <summary>
        /// Follows the same listener transitions as the MessageListener setter, and puts the new
        /// listener in place only after register or deregister succeeds.
        /// </summary>
        internal void SetMessageListener(ProviderMessageListener listener)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SetMessageListener(ProviderMessageListener)");

            // When both the old and new listeners are non-null, only the listener is swapped; the
            // MQ registration stays as it is.
            if (this.listener != null && listener != null)
            {
                this.listener = listener;
            }
            else if (this.listener != null || listener != null)
            {
                if (listener != null)
                {
                    RegisterMessageListener();
                }
                else
                {
                    DeregisterMessageListener();
                }
                this.listener = listener;
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "SetMessageListener(ProviderMessageListener)");
        }
    }
}
