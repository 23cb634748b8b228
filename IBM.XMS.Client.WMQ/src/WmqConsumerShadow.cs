namespace IBM.XMS.Client.WMQ
{
   using System;
   using System.Text;

   using IBM.WMQ;
   using IBM.WMQ.Nmqi;
   using IBM.XMS.Util;

   using IBM.XMS.Provider;
   
   /// <summary>
   /// Subclasses of WmqConsumerShadow provides MQ specific implementations of the
   /// ReceiveInternal method using various listening strategies.
   /// </summary>
   /// <version>Version 1, Release 0</version>
   /// <date>August 4, 2006</date>
   public abstract class WmqConsumerShadow
   {
      /// <summary>Named tag so we can track method entry and exit.</summary>
      private static readonly TraceComponent tc = Tr.Register(typeof(WmqConsumerShadow), "WMQClient", "IBM.XMS.NLS.CWSMQMessages");

      /// <summary>Constant to indicate that the length of the message is not know in advance.</summary>
      internal const int MSG_LENGTH_NOT_KNOWN_IN_ADVANCE = -1;

      /// <summary>The run flag, set to true if the ProviderMessageConsumer is running.</summary>
      private bool running = true;

      /// <summary>Maps Hobj's to an instance of WmqPoison</summary>
      private System.Collections.Hashtable posionHanldesForHobj = System.Collections.Hashtable.Synchronized(new System.Collections.Hashtable(10));

      /// <summary>
      /// Handle to the WMQ connection.
      /// </summary>
      protected Hconn hconn;
      /// <summary>
      /// WMQ Object handle.
      /// </summary>
      internal Hobj hobj;
      /// <summary>
      /// Alternative MQ implementation - only required when using through certain MQ listeners.
      /// </summary>
      protected NmqiMQ mq;
      /// <summary>
      /// WMQ Subscription Object.
      /// </summary>
      protected Phobj phobj;
      /// <summary>
      /// WMQ Subscription Object.
      /// </summary>
      protected Phobj phsub;
      /// <summary>
      /// WMQ Message Descriptor
      /// </summary>
      protected MQMessageDescriptor mqmd;
      /// <summary>
      /// WMQ Message options for read
      /// </summary>
      protected MQGetMessageOptions mqgmo;
      /// <summary>
      /// For all WMQI receive processing. This is a convenience class - use to unmarshal an
      /// MQ receive into an XMS Message.
      /// </summary>
      protected WmqReceiveMarshal receiveMarshal;
      /// <summary>
      /// Shadows the WmqConsumerOwner instance. This can be constructed via
      /// a number of paths.
      /// </summary>
      protected WmqConsumerOwner helper;

      protected WmqDestination destination;

      protected NmqiEnvironment env;
      /// <summary>Completion code from WMQ call just excecuted.</summary>
      protected int compCode;
      /// <summary>Reason code from WMQ call just excecuted.</summary>
      protected int reason;

      protected String selector;

      protected String subscriptionName;

      protected bool transacted;

      protected AcknowledgeMode ackMode;


      /// <summary>
      /// Subscription noLocal
      /// </summary>
      protected bool nolocal;
 
      protected XmsPropertyContext xmsProps;

      protected WmqPoison poison;

      /// <summary>
      /// Additional parameters for greater control over a WMQ subscription.
      /// </summary>
      protected LpiSD spisd;


      private byte[] subID;
      /// <summary>Number of bytes in an MQ message ID or correlation ID.</summary> 
      private const int ID_LENGTH = 24;

      /// <summary>Property value for correlation ID for JMS selectors.</summary>
      private const string JMSCORRELATIONID = "JMSCorrelationID";
      /// <summary>Property value for message ID for JMS selectors.</summary>
      private const string JMSMESSAGEID = "JMSMessageID";
 
      /// <summary>Reference to MQ correlation ID.</summary> 
      private byte[] correlationID;

      /// <summary>Reference to MQ message ID.</summary> 
      private byte[] messageID;

      private byte[] msgBuffer;
      private int dataLength = WmqConsumerShadow.MSG_LENGTH_NOT_KNOWN_IN_ADVANCE;
      private int MSG_SIZE = 5120;

      /// <summary>
      /// Constructor.
      /// </summary>
      /// <param name="xmsProps">This provides the context for
      /// properties being cached in MQ destinations.</param>
      public WmqConsumerShadow(XmsPropertyContext xmsProps, WmqConsumerOwner helper, WmqDestination destination, String selector, bool nolocal, String subscriptionName, byte[] subID)
      {
         if (tc.EntryEnabled)
         {
            Tr.Entry(tc, "WmqConsumerShadow_ctor()");
         }
         this.helper = helper;
         this.destination = destination;
         this.selector = selector;
         this.subscriptionName = subscriptionName;
         // cache handles
         this.env = helper.NmqiEnvironment;
         this.hconn = helper.Hconn;
         this.mq = helper.NmqiMQ;
         transacted = helper.Transacted;
         ackMode = helper.AcknowledgeMode;
         this.xmsProps = xmsProps;
         this.nolocal = nolocal;
         this.subID = subID;
         if (tc.EntryEnabled)
         {
            Tr.Exit(tc, "WmqConsumerShadow_ctor()");
         }

      } // WmqConsumerShadow(WmqConsumerOwner, WmqDestination, String)


      /// <summary>
      /// Closes the WMQ queue or subscription used by this consumer.
      /// </summary> 
      /// <returns>void</returns>
      internal void Close()
      {
         if (tc.EntryEnabled)
         {
            Tr.Entry(tc, "Close()");
         }
         try
         {
            String errorResource = null;
            // The close counter is raised before anything else. This makes GetMsg stall instead of
            // issuing a get on a handle that is about to be closed.
            helper.IncrementCloseCounter();
            helper.SuspendAsyncService();
            helper.GetConnection().SuspendAsyncService();
            
            // Notifies the connection with reason 2107 so that any blocked call on it is woken
            // before the close. The notifier expects 2107 as its own result, which is why only
            // other reasons are checked as errors.
            LpiNotifyDetails ndp = env.NewLpiND();
            ndp.ConnectionId = helper.ConnectionIdBytes;
            ndp.Version = 1;
            ndp.Reason = 2107;
            Hconn notifyHconn = null; 
            // The managed binding notifies through the consumer's own connection handle. Other
            // bindings use the parent connection's handle.
            if (mq is ManagedNmqiMQ)
            {
               notifyHconn = helper.Hconn;
            } else {
               notifyHconn = helper.GetConnection().GetHconn();
            }
            int blockingFlag = 1;
            int notifyCompCode, notifyReason;
            ((NmqiSP)mq).spiNotify(notifyHconn, ref blockingFlag, ndp, out notifyCompCode, out notifyReason);
            
            errorResource = destination.IsTopic ? "XMSWMQ2003" : "XMSWMQ2000";
            XMSException pendingException = null;
            if (notifyReason != 2107)
            {
               try
               {
                  WmqMessageConsumer.CheckNmqiCallSuccess(errorResource,
                                    destination.Name, "XMSC_DESTINATION_NAME", notifyCompCode, notifyReason, env, "XN00P001", helper.GetConnection(), hconn);
               }
               catch (XMSException e)
               {
                  if (tc.DebugEnabled) Tr.Exception(tc, e);
                  pendingException = e;
               }
            }

            // The close runs under the same lock as the get, so a get in progress finishes first.
            lock (helper.HconnLock)
            {
               try
               {
                  // The codes are cleared so that a queue kept open for other users is not checked
                  // against codes left over from an earlier call.
                  compCode = 0;
                  reason = 0;
                  if (destination.IsQueue)
                  {
                     // Remove the queue from the cache and close it if it is the last instance
                     bool canClose = helper.RemoveQueueFromCache(phobj);
                     if (canClose)
                     {
                        CloseInternal();
                     }
                     else
                     {
                        // if we did not need to attempt a close on the queue, emit single trace for no warning
                        reason =0;
                        compCode=0;
                     }
                  }
                  else
                  {
                     CloseInternal();
                  }
               }
               catch (XMSException e)
               {
                  // trace & absorb exception, we dont need to rethrow unless we already have another exception to throw
                  if (tc.DebugEnabled) Tr.Exception(tc, e);
                  // The first exception is held back, so the counters and services are still
                  // restored in the finally block before it is rethrown.
                  pendingException = e;
               }
               finally
               {
                  try
                  {
                     // Lowers the counter raised at entry. Waiting gets resume only after it
                     // reaches zero.
                     helper.DecrementCloseCounter();
                     
                     helper.GetConnection().ResumeAsyncService();
                     helper.ResumeAsyncService();
                  }
                  catch (XMSException e2)
                  {
                     // trace & absorb exception, we dont need to rethrow unless we already have another exception to throw
                     if (tc.DebugEnabled) Tr.Exception(tc, e2);
                     if (pendingException == null)
                     {
                        pendingException = e2;
                     }
                  }
                  try
                  {
                     // Wakes any GetMsg thread waiting on the lock for the close counter to drop.
                     System.Threading.Monitor.PulseAll(helper.HconnLock);
                  }
                  catch (System.Threading.SynchronizationLockException)
                  {
                     // ignore - this happens if you were not synced correctly to begin with
                  }
      
                  // remove created subscriptions from hash table
                  if (subscriptionName != null)
                  {
                     helper.RemoveSubscription(subscriptionName);
                  }
               }
            }
            errorResource = destination.IsTopic ? "XMSWMQ2003" : "XMSWMQ2000";
            // Checks the close result only after all of the cleanup above has run.
            WmqMessageConsumer.CheckNmqiCallSuccess(errorResource,
                                 destination.Name, "XMSC_DESTINATION_NAME", compCode, reason, env, "XN00400A", helper.GetConnection(), hconn);
            if (pendingException != null)
            {
               throw pendingException;
            }
         }
         finally
         {
            if (tc.EntryEnabled)
            {
               Tr.Exit(tc, "Close()");
            }
         }

      } // Close()

      /// <summary>
      /// Private extensions have their own method for closing.
      /// </summary>
      /// <returns>void</returns>
      /// <remarks>Protected Abstract method in which extensions do their own
      /// stuff to close the WMQ subscription or queue (usually the WMQ subscription or WMQ queue.</remarks>
      public abstract void CloseInternal();

      /// <summary>
      /// Returns the MQGMO structure, built on first use and cached afterwards.
      /// </summary>
      /// <returns></returns>
      internal virtual MQGetMessageOptions ComputeGMO(int waitTime)
      {
         if (tc.EntryEnabled)
         {
            Tr.Entry(tc, "ComputeGMO(int)", waitTime);
         }
         // The options are built once per consumer and then cached. Later calls change only the
         // wait interval. Changes to destination or session properties after the first get
         // therefore have no effect on the options.
         if (mqgmo == null)
         {  
            if (tc.DebugEnabled)
               Tr.Info(tc, "Creating a new MQGMO");
            mqgmo = env.NewMQGMO();
            int gmoOptions = 0;
            bool syncPointAllGets = xmsProps.GetBooleanProperty("XMSC_WMQ_SYNCPOINT_ALL_GETS");
            // first set for syncPoint recovery
            if (transacted || syncPointAllGets || ackMode == AcknowledgeMode.ClientAcknowledge)
            {
               gmoOptions |= MQC.MQGMO_SYNCPOINT;
            }
            else if (subscriptionName != null || destination.IsQueue)          // syncpoint and syncpoint_if_persistent are exclusive
            {
               gmoOptions |= MQC.MQGMO_SYNCPOINT_IF_PERSISTENT;
            }
            else
            {
               gmoOptions |= MQC.MQGMO_NO_SYNCPOINT;
            }

            // Now logic for fiq
            try
            {
               int failIfQuiesceValue = destination.GetIntProperty("failIfQuiesce");

               if (failIfQuiesceValue == XMSC.WMQ_FIQ_YES)
               {
                  if (tc.DebugEnabled)
                     Tr.Info(tc, "Get fail-if-quiesce = yes");
                  gmoOptions |= MQC.MQGMO_FAIL_IF_QUIESCING;

               }
               else
               {
                  if (tc.DebugEnabled)
                     Tr.Info(tc, "Get fail-if-quiesce = no");
                  gmoOptions &= ~MQC.MQGMO_FAIL_IF_QUIESCING;
               }
            }
            catch (XMSException e)
            {
               if (tc.DebugEnabled)
                  Tr.Exception(tc, e);
               if (tc.EntryEnabled)
               {
                  Tr.Exit(tc, "ComputeGMO via Exception");
               }
               throw e;
            }

            // finalize the gmo options
            gmoOptions |= MQC.MQGMO_WAIT;

            // Bit 33554432 is added only when the connection reports command level 700 or higher.
            if ((hconn != null) && (hconn.CmdLevel >= 700))
               gmoOptions |= MQC.MQGMO_PROPERTIES_FORCE_MQRFH2;

            gmoOptions |= 16384;

            mqgmo.Options = gmoOptions;
         }
         else
         {
            if (tc.DebugEnabled)
               Tr.Info(tc, "Using cached MQGMO");
         }

         mqgmo.WaitInterval = waitTime;
         if (tc.EntryEnabled)
         {
            Tr.Exit(tc, "ComputeGMO(int)", waitTime);
         }
         return mqgmo;
      } // ComputeGMO  

      /// <summary>
      /// Build the queue open options.
      /// </summary>
      internal virtual SpiOpenOptions ComputeSpiOpenOptions(int queueOpenOptions)
      {
         if (tc.EntryEnabled)
         {
            Tr.Entry(tc, "ComputeSpiOpenOptions(int)");
         }
         if (tc.DebugEnabled)
            Tr.Debug(tc, "Queue Open Options = " + queueOpenOptions);
         int lpiOpts = 0;
         SpiOpenOptions spiopts = env.NewSpiOpenOptions();

          // Options 1 and 2 are always set, independent of the queue open options passed in.
          lpiOpts |= 1;
          lpiOpts |= 2;

         spiopts.Options = queueOpenOptions;
         spiopts.LpiOpts = lpiOpts;

         if (tc.EntryEnabled)
         {
            Tr.Exit(tc, "ComputeSpiOpenOptions(int)");
         }
         return spiopts;


      } // ComputeSpiOpenOptions(int)

 
      /// <summary>
      /// Initialize fields.
      /// </summary>
      /// <returns>void</returns>
      internal virtual void Initialize()
      {
         if (tc.EntryEnabled)
         {
            Tr.Entry(tc, "Initialize()");
         }
         mqmd = env.NewMQMD();
         // Version 2 of the descriptor is used throughout, and it is reused by every get through
         // ResetMQMD.
         mqmd.Version = 2;

         try
         {
            if (destination.IsTopic)
            {
               int subscriptionOptions = ComputeSubscriptionOptions();
               phobj = env.NewPhobj();
               phsub = env.NewPhobj();
               MQSubscriptionDescriptor subscriptionDescriptor = env.NewMQSD();
               spisd = ComputeLpiSD();


               subscriptionDescriptor.ObjectString.VSString = destination.Name;
               // WMQ V5030 DSTOPIC.VSBUFSIZE and OBJECTSTRING.BUFSIZE must be set and be the same..

               subscriptionDescriptor.ObjectString.VSCCSID = 1208;
               // The buffer size is set equal to the string length because the subscribe call
               // requires them to match. The count is in characters, so this only holds when every
               // character encodes as one UTF-8 byte.
               subscriptionDescriptor.ObjectString.VSBufSize = destination.Name.Length;

               String btype = helper.GetConnection().GetStringProperty("XMSC_WMQ_BROKER_PUBQ");
               // The broker stream name is sent only when it differs from the default stream.
               if(!btype.Equals("SYSTEM.BROKER.DEFAULT.STREAM")) {
                 subscriptionDescriptor.ObjectName = btype;
               }
               if (selector != null && selector.Length > 0)
               {
                  subscriptionDescriptor.SelectionString.VSString = selector;
                  subscriptionDescriptor.SelectionString.VSBufSize = selector.Length;
               } else {
                  subscriptionDescriptor.SelectionString.VSString = null;
               }
               if (subscriptionName != null)
               {
                  subscriptionDescriptor.SubName.VSString = subscriptionName;
                  subscriptionDescriptor.SubName.VSBufSize = subscriptionName.Length;
               }

               subscriptionDescriptor.Options = subscriptionOptions;
               phobj.HOBJ = new HobjAdapter(0);
               phsub.HOBJ = new HobjAdapter(0);
               ((NmqiSP)mq).spiSubscribe(hconn, spisd, subscriptionDescriptor, phobj, phsub, out compCode, out reason);
               if (tc.EntryEnabled)
               {
                  System.Text.StringBuilder sb = new System.Text.StringBuilder();
                  sb.Append("Requested subscription details:\n");
                  if (subscriptionName != null)
                  {
                     sb.Append("Requested SubscriptionName: ");
                     sb.Append(subscriptionName);
                     sb.Append('\n');
                  }
                  sb.Append("Requested TopicString:      ");
                  sb.Append(destination.Name);
                  sb.Append('\n');
                  sb.Append("Requested Stream Name:      ");
                  sb.Append(btype);
                  sb.Append('\n');
                  sb.Append("Requested selector:         ");
                  sb.Append(selector);
                  sb.Append('\n');
                  sb.Append("Using subscriptionOptions:  ");
                  sb.Append(subscriptionOptions);
                  sb.Append('\n');

                  string subscriptionNameReturn = subscriptionDescriptor.SubName.VSString;
                  string topicStringReturn      = subscriptionDescriptor.ResObjectString.VSString;
                  string streamNameReturn       = subscriptionDescriptor.ObjectName;
                  string selectorReturn         = subscriptionDescriptor.SelectionString.VSString;

                  sb.Append("Returned subscription details:\n");
                  if (subscriptionName != null)
                  {
                     sb.Append("Returned SubscriptionName: ");
                     sb.Append(subscriptionNameReturn);
                     sb.Append('\n');
                  }
                  sb.Append("Returned full TopicString: ");
                  sb.Append(topicStringReturn);
                  sb.Append('\n');
                  sb.Append("Returned Stream Name:      ");
                  sb.Append(streamNameReturn);
                  sb.Append('\n');
                  sb.Append("Returned selector:         ");
                  sb.Append(selector);
                  sb.Append('\n');
                  sb.Append("Returned subscriptionOptions:  ");
                  sb.Append(selectorReturn);
                  sb.Append('\n');

                  sb.Append("CompletionCode = ");
                  sb.Append(compCode);
                  sb.Append('\n');
                  sb.Append("ReasonnCode = ");
                  sb.Append(reason);
                  sb.Append('\n');
                  Tr.Dump(tc, "Initialize", sb.ToString());
                  sb = null;
               }

               // if subscription already exists and is not being created, try to resubscribe
               if (subscriptionName != null)
               {
                  bool resub = false;
                  // For a named subscription, these two reasons mean a durable subscription
                  // already exists that this subscribe could not reuse. It is deleted and created
                  // again.
                  if (reason == 2510 || reason == 2524)
                     resub = true;
                  // This code shortens duration of window during which subscribe w/alter can fail
                  if (reason == 2429)
                  {
                     MQException me = new MQException(1, reason);
                     XMSException e = (XMSException) XMSErrUtils.NewException(typeof(XMSException), "EXCEPTION_RECEIVED_CWSMQ0007", new Object[] { me, "WmqSubscriptionEngine.OpenDurableSubscription (#1)" }, me, null, null, null);
                     throw e;
                  }                  
                  if(resub) {
                     WmqMessageConsumer.DeleteDurableSubscription(helper, subscriptionName);
                     /* The first subscribe call populated many of the output properties of the subscription descriptor - these need to be exchanged back into input properties */
                     subscriptionDescriptor = env.NewMQSD();
                     // Room is made for the resolved topic string that the second call returns.
                     subscriptionDescriptor.ResObjectString.VSBufSize = 10240;
                     subscriptionDescriptor.ObjectString.VSString = destination.Name;

                     if (selector != null && selector.Length > 0)
                     {
                        subscriptionDescriptor.SelectionString.VSString = selector;
                     }
                     else
                     {
                        subscriptionDescriptor.SelectionString.VSString = null;
                     }
                     if (subscriptionName != null)
                     {
                        subscriptionDescriptor.SubName.VSString = subscriptionName;
                     }
                     subscriptionDescriptor.Options = subscriptionOptions;

                     if(!btype.Equals("SYSTEM.BROKER.DEFAULT.STREAM"))
                     {
                        subscriptionDescriptor.ObjectName = btype;
                     }

                     ((NmqiSP)mq).spiSubscribe(hconn, spisd, subscriptionDescriptor, phobj, phsub, out compCode, out reason);

                     WmqMessageConsumer.CheckNmqiCallSuccess("XMSWMQ0026", 
                                             destination.Name, "XMSC_DESTINATION_NAME", compCode, reason, env, "XN00400B", helper.GetConnection(), hconn);
                  }
               }
               else
               {
                  WmqMessageConsumer.CheckNmqiCallSuccess("XMSWMQ0026", 
                                          destination.Name, "XMSC_DESTINATION_NAME", compCode, reason, env, "XN00400B", helper.GetConnection(), hconn);
               }
               // For topics, messages are read from the object handle returned by the subscribe
               // call, not from the subscription handle.
               hobj = phobj.HOBJ;
            }
            else
            {
               int queueOpenOptions = ComputeQueueOpenOptions();
               String qmName = (String)destination.GetCachedValue("XMSC_WMQ_QUEUE_MANAGER");
               // A missing or "*" queue manager on the destination falls back to the resolved
               // queue manager.
               if (qmName == null || qmName == "*")
               {
                  qmName = xmsProps.GetStringProperty("XMSC_WMQ_RESOLVED_QUEUE_MANAGER");
               }

               // Check for an existing MQ queue with the matching options and try and reuse that
               phobj = helper.GetQueueFromCache(qmName, destination.Name, selector, queueOpenOptions);
               if (phobj == null)
               {
                  // if this is a durable subscriber then first try a subscribe call to reconnect
                  // to an active durable subscription before attempting to create a new one
                  if (subID != null)
                  {
                     spisd = ComputeLpiSD();
                     int modifiedOptions = spisd.Options;
                     modifiedOptions |= 131072;
                     spisd.Options = modifiedOptions;
                     spisd.SubId = subID;

                     phobj = env.NewPhobj();
                     phsub = env.NewPhobj();

                     MQSubscriptionDescriptor sd = env.NewMQSD();
                     int sdOptions = 36;
                     sd.Options = sdOptions;
                     ((NmqiSP)mq).spiSubscribe(hconn, spisd, sd, phobj, phsub, out compCode, out reason);
                  }

                  // if subId not specified or the subscribe call failed to locate an existing
                  // subscription with matching subId, then attempt to open the destination
                  if (subID == null || reason == 2440)
                  {
                     phobj = env.NewPhobj();
                     MQObjectDescriptor mqod = env.NewMQOD();
                     mqod.ObjectName = destination.Name;
                     mqod.ObjectQMgrName = qmName;
                     if (selector != null)
                     {
                        // A selection string requires version 4 of the object descriptor.
                        mqod.Version = 4;
                        mqod.SelectionString.VSString = selector;
                     }
                     SpiOpenOptions spiOpts = ComputeSpiOpenOptions(queueOpenOptions);
                     ((NmqiSP)mq).SpiOpen(hconn, ref mqod, ref spiOpts, phobj, out compCode, out reason);

                     /*
                      * If a Local Queue Definition with the name "name" is not found but there is a
                      * Queue Alias Definition, then the value of name returned in the object descriptor
                      * (MQOD) will be set to the value of the "TargetQ" property in the Alias queue definition.
                      * To catch this (Destination is not forwarding to the true queue name!) case and
                      * not allow the client to continue, we should close the queue and throw an exception.
                      */
                     if (reason == 0 && compCode == 0)
                     {
                        // An alias that resolves to a different queue name is refused. The handle
                        // is closed before throwing so that it is not leaked.
                        if ((destination.Name != null) && (!destination.Name.Equals(mqod.ObjectName)))
                        {
                           mq.MQCLOSE(hconn, phobj, 2, out compCode, out reason);
                           XMSException e = (XMSException)XMSErrUtils.NewException(typeof(XMSException),
                              "XMSWMQ2022", new Object[] { destination.Name }, null, null);
                           throw e;
                        }
                     }
                  }
                  String errorResource = "XMSWMQ2008";

                  // Reason 2045 gets its own message resource. Every other failure reports the
                  // generic open error.
                  if (reason == 2045)
                  {
                     errorResource = "XMSWMQ1017";
                  }

                  WmqMessageConsumer.CheckNmqiCallSuccess(errorResource,
                                       destination.Name, "XMSC_DESTINATION_NAME", compCode, reason, env, "XN00400C", helper.GetConnection(), hconn);

                  // Try and add queue to cache
                  helper.AddQueueToCache(phobj, qmName, destination.Name, selector, queueOpenOptions);
               }

               // Set the hobj field of WmqConsumerShadow
               hobj = phobj.HOBJ;
            }
         }
         finally
         {
            if (tc.EntryEnabled)
            {
               Tr.Exit(tc, "Initialize()");
            }
         }
      } // Initialize()


      /// <summary>
      /// Builds the subscription descriptor extension used for subscribe calls.
      /// </summary>
      /// <returns></returns>
      public LpiSD ComputeLpiSD()
      {
         if (tc.EntryEnabled)
         {
            Tr.Entry(tc, "ComputeLpiSD()");
         }
         LpiSD lpiSD = env.NewSpiSD();
         int spiOpenOptions = ComputeQueueOpenOptions();
         lpiSD.DestOpenOptions = spiOpenOptions;
         LpiSDSubProps lpiSubProps = new LpiSDSubProps();
         // set properties for named/temporary properties:
         lpiSubProps.PSPropertyStyle = 3;
         lpiSD.LpiSubProps = lpiSubProps.StructLpiSDSubProps;
         if (tc.EntryEnabled)
         {
            Tr.Exit(tc, "ComputeLpiSD()");
         }
         return lpiSD;
      } // ComputeLpiSD
      
 
      internal void Initialize(WmqConsumerShadow previousShadow)
      {
         if (tc.EntryEnabled)
         {
            Tr.Entry(tc, "Initialize(WmqConsumerShadow)");
         }
         if (previousShadow == null)
         {
            Initialize();
         }
         else
         {  // fields that could be used for initialisation:
            destination = previousShadow.destination;
            env = previousShadow.env;
            hconn = previousShadow.hconn;
            helper = previousShadow.helper;
            hobj = previousShadow.hobj;
            xmsProps = previousShadow.xmsProps;
            mq = previousShadow.mq;
            phobj = previousShadow.phobj;
            phsub = previousShadow.phsub;
            mqmd = previousShadow.mqmd;
            receiveMarshal = previousShadow.receiveMarshal;
            running = previousShadow.running;
            selector = previousShadow.selector;
            subscriptionName = previousShadow.subscriptionName;
            transacted = previousShadow.transacted;
         }
         if (tc.EntryEnabled)
         {
            Tr.Exit(tc, "Initialize(WmqConsumerShadow)");
         }
      } // Initialize(WmqConsumerShadow)

      /// <summary>
      /// Resets some of the message descriptor field to their default,
      /// necessary since we reuse the MQMD/
      /// </summary>
      /// <returns></returns>
      internal void ResetMQMD()
      {
         if (tc.EntryEnabled)
         {
            Tr.Entry(tc, "ResetMQMD()");
         }

         // The CCSID is set to UTF-8 (1208). That is the value GetMsg reads as the target for
         // client-side conversion.
         mqmd.Ccsid             = 1208;  
         mqmd.Encoding          = MQC.MQENC_NATIVE;  

         MQC.MQMI_NONE.CopyTo(mqmd.MsgId, 0);          // Reset the MsgId
         MQC.MQMI_NONE.CopyTo(mqmd.CorrelId, 0);       // Reset the CorrelId

         if (tc.EntryEnabled)
         {
            Tr.Exit(tc, "ResetMQMD()");
         }
      }

      
      /// <summary>
      /// Behavior specific for a receive by this connection. MQSub will do some asynchronous
      /// thing and QueueBrowse will do the simplest mq.get with an options for keeping
      /// the message on the queue
      /// </summary>
      /// <returns></returns>
      internal ProviderMessage Receive(long timeOut)
      {
         if (tc.EntryEnabled)
         {
            Tr.Entry(tc, "Receive(long)");
         }
         if (tc.DebugEnabled)
            Tr.Debug(tc, "WaitIntervale = " + timeOut);
         ProviderMessage rc = ReceiveInternal(timeOut);

         if (tc.EntryEnabled)
         {
            Tr.Exit(tc, "Receive(long)");
         }
         return rc;
      }

      /// <summary>
      /// Extensions do whatever they need to to actually execute the receive.
      /// </summary>
      /// <returns></returns>
      internal abstract ProviderMessage ReceiveInternal(long timeOut);

      /// <summary>
      /// The listener to which asynchronously received messages are delivered.
      /// </summary>
      internal abstract ProviderMessageListener MessageListener
      {
         set;
      }

      private bool IsFiq()
      {
	 if (tc.EntryEnabled)
	 {
	    Tr.Entry(tc, "IsFiq()");
	 }
         try
         {
	    int failIfQuiesceValue = destination.GetIntProperty("failIfQuiesce");
	    if (failIfQuiesceValue == XMSC.WMQ_FIQ_YES)
	    {
		return true;
	    }
	    return false;
	 }
	 catch(XMSException e)
	 {
	    if (tc.DebugEnabled)
	       Tr.Exception(tc, e);
	    throw e;
	 }
	 finally
	 {
	    if (tc.EntryEnabled)
	    {
	       Tr.Exit(tc, "IsFiq()");
	    }
	 }
      }

      /// <summary>
      /// Computes MQOO options from XMS Destination properties.
      /// </summary>      
      /// <returns>int</returns>
      internal virtual int ComputeQueueOpenOptions()
      {
	 if (tc.EntryEnabled)
	 {
	    Tr.Entry(tc, "ComputeQueueOpenOptions()");
	 }

	 // The readAheadAllowed property maps to option 1048576 when it is 1 and to 524288 when it is
	 // 0. Any other value adds neither option, and the queue's own setting applies.
	 int od_options = 33;

	 if (IsFiq())
		 od_options |= MQC.MQOO_FAIL_IF_QUIESCING;

	 // readAheadAllowed
	 try
	 {
	    int valueWMQReadAheadAllowed = destination.GetIntProperty("readAheadAllowed");
	    if (valueWMQReadAheadAllowed == 1)
	    {
	       if (tc.DebugEnabled)
		  Tr.Info(tc, "Open read-ahead-allowed = enabled", null);
	       od_options |= 1048576;
	    }
	    else if (valueWMQReadAheadAllowed == 0)
	    {
	       if (tc.DebugEnabled)
		  Tr.Info(tc, "Open read-ahead-allowed = disabled", null);
	       od_options |= 524288;
	    }
	 }
	 catch (XMSException e)
	 {
	    if (tc.DebugEnabled)
	       Tr.Exception(tc, e);
	    throw e;
	 }
	 finally
	 {
	    if (tc.EntryEnabled)
	    {
	       Tr.Exit(tc, "ComputeQueueOpenOptions()");
	    }
	 }
	 return od_options;
      }

      /// <summary>
      /// Computes MQSO options from XMS Destination properties.
      /// </summary>      
      /// <returns>int</returns>
      internal int ComputeSubscriptionOptions()
      {
	 if (tc.EntryEnabled)
	 {
	    Tr.Entry(tc, "ComputeSubscriptionOptions()");
	 }
	 // A named (durable) subscription adds the bits in 521 to the base options.
	 int sd_options = 34;

	 if (IsFiq())
		 sd_options |= 8192;
	 else
		 sd_options &= ~8192;

	 if (subscriptionName != null)
	 {
	    sd_options |= 521;
	 }

	 // wildcardFormat
	 int valueWMQWildCardFormat = destination.GetIntProperty("wildcardFormat");
	 // A wildcardFormat of 0 on the destination falls back to the connection factory's value. That
	 // value is then mapped to one of the two wildcard options, and any other value sets neither.
	 if (valueWMQWildCardFormat == 0)
	 {
	      // try to get this value from the ConnFactory
	      valueWMQWildCardFormat = xmsProps.GetIntProperty("wildcardFormat");
	 }

	 if (valueWMQWildCardFormat == 0)
	 {
	    sd_options |= 2097152;
	 }
	 else if (valueWMQWildCardFormat == 1)
	 {
	    sd_options |= 1048576;
	 }

	 // readAheadAllowed
	 int valueWMQReadAheadAllowed = destination.GetIntProperty("readAheadAllowed");
	if (valueWMQReadAheadAllowed == 1)
	{
	    sd_options |= 268435456;
	}
	else if (valueWMQReadAheadAllowed == 0)
	{
	    sd_options |= 134217728;
	}

	 if (tc.EntryEnabled)
	 {
	    Tr.Exit(tc, "ComputeSubscriptionOptions()");
	 }
	 return sd_options;
      }
      
      protected void InitialisePoison()
      {
	if (tc.EntryEnabled)
	{
	    Tr.Entry(tc, "InitialisePoison()");
	}
        
        // One poison handler is kept per object handle and shared by every shadow that uses that
        // handle. Entries are never removed.
        poison = (WmqPoison)posionHanldesForHobj[hobj];
		
		if (poison == null) {
		  String sq = GetSubscriptionQueue();
		  WmqPoison p = new WmqPoison(helper, destination, hobj, sq); 
		  // as we do not remove references in the hashtable the WMQPoison object will stick around once created
		  posionHanldesForHobj.Add(hobj, p);
		  poison = p;
       		}
	
	if (tc.EntryEnabled)
	{
	    Tr.Exit(tc, "InitialisePoison()");
	}
      }
      
      internal string GetSubscriptionQueue()
      {
          String sq = null;
	  if (tc.EntryEnabled)
	  {
	      Tr.Entry(tc, "GetSubscriptionQueue()");
	  }
          if(spisd!=null) {
             MQBase.structLPISDSUBPROPS s = spisd.LpiSubProps;
	     // The destination queue name is decoded as ASCII bytes and may keep any trailing padding
	     // from the fixed-size field.
	     if(s.DestinationQName!=null)
                sq = Encoding.ASCII.GetString(spisd.LpiSubProps.DestinationQName);
	  }
	  if (tc.EntryEnabled)
          {
              Tr.Exit(tc, "GetSubscriptionQueue()");
          }
	  return sq;
      }
      
      /// <summary>
      /// This method unconditionally attempts an MQGET with the options passed in.
      /// THe point of this method is so that the poison message logic does not
      /// mask truly different potential transitions from the code this is substituting.
      /// it is used by all listening strategies after they set up their state and make
      /// a decision to do an MQGET of a given type.
      /// </summary>
      /// <param name="gmo">A GetMessageOptions structure filled in with the
      /// requested message retrieval approach.</param>
      /// <returns>The message retrieved, or null if none was available and no exception was requested</returns>
      internal ProviderMessage GetMsg(MQGetMessageOptions gmo, int msgLength, bool throwExceptionForNoMsg)
      {
         if (tc.EntryEnabled)
         {
            Tr.Entry(tc, "GetMsg(MQGetMessageOptions, int, Boolean)");
         }
         if(!(helper is WmqSession)) {
            throw new ArgumentException("Given instance is not an instance of WmqSession", "helper");
         }

        // The buffer only ever grows. It is reallocated when none exists yet or when the caller
        // asks for more than the current size. A msgLength of -1 (length not known in advance)
        // keeps the current buffer, which is 5120 bytes on the first call.
        if (msgBuffer == null || msgLength > MSG_SIZE)
        {
          // msg buffer size is either greater than requested size, or greater than current msg buffer size.. increase it
          MSG_SIZE = msgLength > MSG_SIZE ? msgLength : MSG_SIZE;
          msgBuffer = null;
          msgBuffer = new Byte[MSG_SIZE];
        }
        try
        {
	  ResetMQMD();

	  // Captures the CCSID the descriptor asks for, before the get overwrites it with the
	  // message's own CCSID. It is the target of the client-side conversion below.
	  int outBoundCodedCharSetId = mqmd.CodedCharacterSetId;
	  // if close count greater than 0 then stall untill we have 0
	  while(helper.CloseCounter > 0)
	  {
	     try
	     {
		lock (helper.HconnLock)
		{
		   System.Threading.Monitor.Wait(helper.HconnLock, 1, false);
		}
	     }
	     catch (System.Threading.ThreadInterruptedException tie)
	     {
		  // dont need to log this
		  if (tc.DebugEnabled)
		      Tr.Exception(tc, tie);
	     }
	  }
	  XMSException e = null;
	  // The get runs under the connection lock that Close also holds. A receive therefore cannot
	  // use the handle while it is being closed.
	  lock(helper.HconnLock)
	  {

	      try
	      {
		mq.MQGET(hconn, hobj, mqmd, gmo, msgBuffer.Length, msgBuffer, out dataLength, out compCode, out reason);
		// Retries for as long as the get fails only because the buffer was too small. The failed
		// get reports the real message length in dataLength, and the buffer is reallocated to
		// exactly that size. For example, a 9000-byte message against the default 5120-byte buffer
		// comes back truncated, then a 9000-byte buffer is allocated and the get runs again.
		while (compCode != MQC.MQCC_OK && MQC.MQRC_TRUNCATED_MSG_FAILED == reason)
		{
		  msgBuffer = null;
                  msgBuffer = new Byte[dataLength];
                  // Records the larger size so that later calls start with a buffer that already
                  // fits messages of this length.
                  MSG_SIZE = dataLength;
                  // Clears option bit 64 (accept truncated message) before the retry. With that
                  // bit set, the get could keep succeeding in truncated form and never hand back
                  // the full length.
                  gmo.Options = gmo.Options & ~MQC.MQGMO_ACCEPT_TRUNCATED_MSG; // turn off accept truncated messages, otherwise we may enter an endless loop
		  // Each get overwrites the descriptor's fields. The MsgId, CorrelId and CCSID must be
		  // reset before a repeat, or the repeated get would match on the values returned by the
		  // failed one.
		  ResetMQMD();
		  mq.MQGET(hconn, hobj, mqmd, gmo, msgBuffer.Length, msgBuffer, out dataLength, out compCode, out reason);
		}

		// For these two reason codes the data arrived unconverted. The code converts it here from
		// the message's CCSID to the one requested. Only a successful conversion replaces the
		// buffer and clears the codes. A failed conversion leaves them set, so they fall through
		// to the error check.
		if (2120 == reason || 2190 == reason)
		{
		  // message could not be converted by the queue manager,
		  // better reserialize the message..
		  String text = "Server Binding convert message";
		  byte[] targetBuffer = null;
		  int targetBufferLength = 0;
		  uint ccsidSetError = 0;
		  uint completionCode = CommonServices.ConvertString(text, mqmd.StructMQMD.CodedCharacterSetId, outBoundCodedCharSetId, msgBuffer, dataLength, out targetBuffer, ref targetBufferLength, 0, out ccsidSetError);
		  if (completionCode == 0)
		  {
		    msgBuffer = targetBuffer;
		    dataLength = targetBufferLength;
		    compCode = 0;
		    reason = 0;
		  }
		}
	      }
	      catch (XMSException excp) 
	      {
		  if(tc.DebugEnabled)
		      Tr.Exception(tc, excp);
   		  e = excp;
	      }
	  }
	  if (e != null)
	  {
		throw e;
  	  }
          if (compCode != MQC.MQCC_FAILED && tc.DebugEnabled)
          {
              Tr.Debug(tc, "Message Size is : " + dataLength,
                  new Object[] { dataLength, compCode, reason });
          }

          bool messageReceived = false;
          switch (reason)
	  {
            // A warning on the get still returns the message data. Because of that, it can be
            // handled as poison here before the error check below would throw for this reason.
            case 2150:
	    {
	      // Bit 32 in the get options marks a non-destructive get. Messages that are only looked
	      // at this way are never diverted as poison.
	      if ((mqmd.BackoutCount > 0) && ((gmo.Options & MQC.MQGMO_BROWSE_NEXT) == 0))
	      {
		InitialisePoison();
		if (poison.ShouldMessageBeRequeued(mqmd.BackoutCount))
		{
		  // The buffer is reused across gets, so the poison handler receives its own copy trimmed
		  // to dataLength.
		  byte[] temp = new byte[dataLength];
		  System.Buffer.BlockCopy(msgBuffer, 0, temp, 0, dataLength);
		  ProviderMessage poisonMessage = poison.HandlePoisonMessage(mqmd, temp);
		  return poisonMessage;
		}
	      }
	    }
	    break;

	  // Zero and these two warning codes count as a delivered message. Any other reason goes to
	  // the error check below.
	  case 0:
	  case 2110:
	  case 2119:
	    messageReceived = true;
	    break;
	  }

	  if (!messageReceived)
	  {
	    // When the caller has asked for no exception, an empty queue returns null. Every other
	    // failure throws.
	    if (!throwExceptionForNoMsg && reason == MQC.MQRC_NO_MSG_AVAILABLE)
	      return null;

	    WmqMessageConsumer.CheckNmqiCallSuccess("XMSWMQ2002", 
					      destination.Name, "XMSC_DESTINATION_NAME",
					      compCode, reason, env, "XN004008", helper.GetConnection(), hconn);
	  }

	  // The same poison check also covers messages that were delivered normally, once they have
	  // been backed out at least once.
	  if ((mqmd.BackoutCount > 0) && ((gmo.Options & MQC.MQGMO_BROWSE_NEXT) == 0))
	  {
	    InitialisePoison();
	    if (poison.ShouldMessageBeRequeued(mqmd.BackoutCount))
	    {
	      byte[] temp = new byte[dataLength];
	      System.Buffer.BlockCopy(msgBuffer, 0, temp, 0, dataLength);
	      ProviderMessage poisonMessage = poison.HandlePoisonMessage(mqmd, temp);
	      return poisonMessage;
	    }
	  }
	  if (receiveMarshal == null)
	  {
	     receiveMarshal = new WmqReceiveMarshal();
	  }
	  // receive marshal MUST have a reference to the queue manager so it can export
	  // the message correctly
	  receiveMarshal.ImportMQMDMesageBuffer((WmqSession)helper, destination, mqmd, msgBuffer, 0, dataLength);
	    
	  ProviderMessage provMsg = receiveMarshal.ExportProviderMessage();
	  return provMsg;
    }
        finally
        {
            if (tc.EntryEnabled)
            {
               Tr.Exit(tc, "GetMsg(MQGetMessageOptions, int, Boolean)");
            }
        }
    } // GetMsg

    private void SetMatchOptions(String selector, MQGetMessageOptions gmo) {
	if (tc.EntryEnabled)
	{
	    Tr.Entry(tc, "SetMatchOptions(String, MQGetMessageOptions)");
	}
        // Only selectors of the form JMSCorrelationID = 'ID:<48 hex digits>' or JMSMessageID =
        // 'ID:<48 hex digits>' are parsed. Any other shape is left as it is.
        if(selector != null && selector.Trim().Length != 0) {  
          String wkselect = new String(selector.Trim().ToCharArray());    // is copy of selector 
          byte[] matchid = null;
          int idSize = 0;
          bool IdSelectionItemFound = false;
          int gmoOptions = 0;   
          // the first strategy allows a subset of syntax from the XMS2.0 spec, and says
          // if we dont recognise it, throw an XMSException.
          
          if (wkselect.StartsWith(JMSCORRELATIONID))
          {
              wkselect = wkselect.Substring(JMSCORRELATIONID.Length).Trim();
	      idSize = ID_LENGTH;
	      IdSelectionItemFound = true;
	      this.correlationID = new byte[idSize];
	      matchid = this.correlationID;
	      // set mqgmo match property
	      if (gmo != null)
		  gmoOptions |= MQC.MQMO_MATCH_CORREL_ID;
          }
	  
	  if (wkselect.StartsWith(JMSMESSAGEID))
	  {
              wkselect = wkselect.Substring(JMSMESSAGEID.Length).Trim();
	      idSize = ID_LENGTH;
	      IdSelectionItemFound = true;
	      this.messageID = new byte[idSize];
	      matchid = this.messageID;
	      // set mqgmo match property
	      if (gmo != null)
		  gmoOptions |= MQC.MQMO_MATCH_MSG_ID;
	  }


	  if (IdSelectionItemFound)
	  {
		  if (wkselect.ToCharArray()[0]=='=')
		  {
		     wkselect = wkselect.Substring(1).Trim();
		     if (wkselect.StartsWith("'ID:"))
		      {
			  wkselect = wkselect.Substring(4).ToLower();   // extract just the HEX for the ID
			  // The text must be exactly 48 hex digits followed by a closing quote, which is 2 *
			  // 24 + 1 = 49 characters. For example, 'ID:0102…' gives the bytes 0x01, 0x02 and so
			  // on.
			  if (wkselect.Length == idSize * 2 + 1 && (wkselect.ToCharArray()[idSize * 2] == '\'')) 
			  {
			      // XMS 2.0 (and MQ?) only support the convention of filling in in HEX to indicate msgId or correllId, 
			      // we'll convert that string to a byte array and assign it as the correlid or msgid..
			      char hexchar, hexchar2;

			      for (int i = 0; i < ID_LENGTH; i++)
			      {
				  int hexbyte = 0;
                                  hexchar = wkselect.ToCharArray()[i * 2];
                                  if (hexchar >= '0' && hexchar <= '9')
				  {
					// Characters that are not hex digits add nothing to the byte value instead of
					// raising an error.
					hexbyte += (hexchar-'0');
				  }
				  else if (hexchar >='a' && hexchar <= 'f')
				  {
					hexbyte += (hexchar-'a'+10);
				  }
				  hexbyte *= 16;
                                  hexchar2 = wkselect.ToCharArray()[i * 2 + 1];
				  if (hexchar2 >= '0' && hexchar2 <= '9')
				  {
					hexbyte += (hexchar2-'0');
				  }
				  else if (hexchar2 >='a' && hexchar2 <= 'f')
				  {
					hexbyte += (hexchar2-'a'+10);
				  }
				  matchid[i] = (byte)hexbyte;
			      }
			      if (gmo != null)
				  gmo.MatchOptions |= gmoOptions;
			  }
		      }
		}
	    }
      }
      if (tc.EntryEnabled)
       {
          Tr.Exit(tc, "SetMatchOptions(String, MQGetMessageOptions)");
       }
    } // SetMatchOptions

     internal bool IsRunning()
     {
      if (tc.EntryEnabled)
       {
          Tr.Entry(tc, "IsRunning()");
       }
      if (tc.EntryEnabled)
       {
          Tr.Exit(tc, "IsRunning()");
       }
      return running;
     }

     internal virtual void SetRunning(bool running)
     {
      if (tc.EntryEnabled)
       {
          Tr.Entry(tc, "IsRunning()");
       }
      this.running = running;
      if (tc.EntryEnabled)
       {
          Tr.Exit(tc, "IsRunning()");
       }
     }

   } // WmqConsumerShadow.cs
} 
