using System;
using System.Collections;	// Hashtable
using System.IO;	// MemoryStream
using IBM.XMS.Util;
using IBM.WMQ;
using IBM.WMQ.Nmqi;


namespace IBM.XMS.Client.WMQ
{
  // Summary description for ProducerShadow.
abstract internal class ProducerShadow
{
    //---------------------------------------------------------------
	// Trace
	//---------------------------------------------------------------
	private readonly static TraceComponent tc = Tr.Register(typeof(WmqMessageProducer),
                                                            "WMQClient",
                                                            "IBM.XMS.NLS.CWSMQMessages");
	//---------------------------------------------------------------



	//---------------------------------------------------------------
	// Member variables
	//---------------------------------------------------------------
    internal WmqDestination destination;	// The dest for PUTs
    internal bool identified;	// True if the producer has a fixed destination
    internal MQObjectDescriptor mqod;	// Cache MQOD to avoid creating one for each MQPUT1
    internal MQPutMessageOptions pmo;	// The P/M/O

    private WmqDestination lastUsedDestination;	// Dest for the last PMO compute

    // Reused for subsequent sends
    private WmqSendMarshal sendMarshal;

    protected NmqiEnvironment environment;
    protected WmqSession session;
    protected NmqiMQ mq;
    protected Hconn hconn;
    protected int cc;
    protected int rc;
	//---------------------------------------------------------------


    //---------------------------------------------------------------
	// Interface
	//---------------------------------------------------------------
	abstract internal void Close();
	abstract internal void Initialise();
	abstract internal void SendInternal(MQMessageDescriptor md, MemoryStream[] buffers);
    //---------------------------------------------------------------


    /// <summary>
    /// Compute the MQPMO options for this PUT.
    /// Option compution cached based on destination
    /// </summary>
    internal void ComputePMO(WmqMessage message)
    {
        if (tc.EntryEnabled) Tr.Entry(tc, "ComputePMO()");

        // The PMO object is created once and reused; only its Options are recomputed, and only
        // when the destination differs from the one they were last computed for.
        if (pmo == null)
            pmo = environment.NewMQPMO();

        // Reference comparison: a different WmqDestination object with the same settings still
        // forces a recompute. The cache also depends on the session's transacted state, which is
        // not part of the key, so a later message with a different state reuses the earlier
        // options. A change in whether the message's JMS_IBM_MQMD_MsgId is kept forces a recompute.
        bool keepMsgId = destination.GetBooleanProperty("mdWriteEnabled") && message.PropertyExists("JMS_IBM_MQMD_MsgId");
        if (destination != lastUsedDestination || keepMsgId == ((pmo.Options & MQC.MQPMO_NEW_MSG_ID) != 0))
        {
            int options = 0;

            // When MQMD writing is enabled and the message carries its own message id,
            // MQPMO_NEW_MSG_ID is left off so the queue manager keeps the supplied id rather than
            // replacing it.
            bool writeMQMD = false;

            // FIRST we determine whether we'll be using MQMD or not

            if (destination.GetBooleanProperty("mdWriteEnabled"))
            {
                // this is the mqmdwrite field at destination
                // there's no point in telling WMQ to use the MQMD provided if we just reset all the fields
                if (message.PropertyExists("JMS_IBM_MQMD_MsgId"))
                    writeMQMD = false;
                else
                    writeMQMD = true;
            }
            else
                writeMQMD = true;

            if (writeMQMD)
                options |= MQC.MQPMO_NEW_MSG_ID;

            // SECOND we compute the PMO options

            if (session.Transacted)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "ComputePMO()", "Put under syncpoint = true");
                // Transacted sessions put under syncpoint so the message only becomes visible on
                // commit; InformSession later reads this bit back to tell the session.
                options |= MQC.MQPMO_SYNCPOINT;
            }
            else
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "ComputePMO()", "Put under syncpoint = false");
                options |= MQC.MQPMO_NO_SYNCPOINT;
            }

            int putAsyncAllowed = destination.GetIntProperty("putAsyncAllowed");
            // Values are 1 for async, 0 for sync and -1 to follow the queue or topic definition;
            // any other value is treated like -1.
            switch(putAsyncAllowed)
        	{
        		case 1:  // yes
                    if (tc.DebugEnabled) Tr.Debug(tc, "ComputePMO()", "Sync or Async put = MQPMO_ASYNC_RESPONSE");
                    options |= MQC.MQPMO_ASYNC_RESPONSE;
        			break;

        		case 0:  // no
                    if (tc.DebugEnabled) Tr.Debug(tc, "ComputePMO()", "Sync or Async put = MQPMO_SYNC_RESPONSE");
                    options |= MQC.MQPMO_SYNC_RESPONSE;
        			break;

        		case -1:  // as destination definition
                default:  // in case of erroneous user input
                    if (destination.IsTopic)
                    {
                        if (tc.DebugEnabled) Tr.Debug(tc, "ComputePMO()", "Sync or Async put = MQPMO_RESPONSE_AS_TOPIC_DEF");
                        // the topic definition decides whether the put is sync or async
                        options |= MQC.MQPMO_RESPONSE_AS_TOPIC_DEF;
                    }
                    else // assumed queue because it can't be a request/future-probe
                    {
                        // Anything that is not a topic is treated as a queue here.
                        if (tc.DebugEnabled) Tr.Debug(tc, "ComputePMO()", "Sync or Async put = MQPMO_RESPONSE_AS_Q_DEF");
                        options |= MQC.MQPMO_RESPONSE_AS_Q_DEF;
                    }
        			break;
   		    }

            int failIfQuiesce = destination.GetIntProperty("failIfQuiesce");
            if (failIfQuiesce == XMSC.WMQ_FIQ_YES)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "ComputePMO()", "Put fail-if-quiesce = yes");
                options |= MQC.MQPMO_FAIL_IF_QUIESCING;
            }
            else
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "ComputePMO()", "Put fail-if-quiesce = no");
                // The options start at zero, so clearing this bit only matters if a later edit
                // sets it earlier.
                options &= ~MQC.MQPMO_FAIL_IF_QUIESCING;
            }

            // The same context bits are used as open options in Initialise, so the put and the
            // open ask for matching context authority.
            int newMsgOption2 = ComputeMessageContextOptions();

            options |= newMsgOption2;

            if (tc.DebugEnabled) Tr.Debug(tc, "ComputePMO()", "PMO options", options);

            pmo.Options = options;

            // Recorded only after pmo.Options is fully built, so a throw part way through leaves
            // the cache marking the old destination.
            lastUsedDestination = destination;
        }

        // Retain is applied per message on top of the cached options, so it is checked on every
        // send even when no recompute happened.
        if (destination.IsTopic && message.PropertyExists("JMS_IBM_Retain"))
        {
            // WMQ only supports retained publications to topics
            int retain = message.GetIntProperty("JMS_IBM_Retain");
            if (retain == 1)
            {
                if (tc.DebugEnabled) Tr.Debug(tc, "ComputePMO()", "Retained publication: using MQPMO_RETAIN");
                int options = pmo.Options;
                options |= MQC.MQPMO_RETAIN;
                pmo.Options = options;

                // we need to ensure these options are recalculated for the next send
                lastUsedDestination = null;
            }
        }

        if (tc.EntryEnabled) Tr.Exit(tc, "ComputePMO()");
    }

    /// <summary>
    /// Compute the message context bits of the MQPMO options for this PUT.
    /// Convert the destination's message context property into an MQPMO option
    /// </summary>
    internal int ComputeMessageContextOptions()
    {
        if (tc.EntryEnabled) Tr.Entry(tc, "ComputeMessageContextOptions()");
        int result = 0;

        // Mapping: 1 set identity, 2 set all, 3 pass identity, 4 pass all; any other value,
        // including 0, gives no context option.
        int messageCtxOp = destination.GetIntProperty("mdMessageContext");
    	switch(messageCtxOp)
    	{
    		case 3:
    			result = MQC.MQPMO_PASS_IDENTITY_CONTEXT;
    			break;

    		case 4:
    			result = MQC.MQPMO_PASS_ALL_CONTEXT;
    			break;

    		case 1:
    			result = MQC.MQPMO_SET_IDENTITY_CONTEXT;
    			break;

    		case 2:
    			result = MQC.MQPMO_SET_ALL_CONTEXT;
    			break;

    		default:
    			result = 0;
    			break;
    	} // switch

    	if (tc.EntryEnabled) Tr.Exit(tc, "ComputeMessageContextOptions()");

    	return result;
    } // function
    //---------------------------------------------------------------

    //---------------------------------------------------------------
   // Basic functions
   //---------------------------------------------------------------

   // Tell the session about the most recent PUT
    internal void InformSession()
    {
        if (tc.EntryEnabled) Tr.Entry(tc, "InformSession()");
    	// Reads the options actually used for this put, so it must run after ComputePMO and the
    	// put.
    	int putOptions = pmo.Options;

    	if (tc.DebugEnabled) Tr.Debug(tc, "InformSession()", "PMO options read", putOptions);

    	bool wasInSyncPtByHeuristics = (putOptions & MQC.MQPMO_SYNCPOINT) == MQC.MQPMO_SYNCPOINT;
    	// With MQPMO_RESPONSE_AS_Q_DEF or MQPMO_RESPONSE_AS_TOPIC_DEF the sync bit is not set, so
    	// those puts are reported as async even if the definition makes them synchronous; that is
    	// why this is a heuristic.
    	bool wasSyncPutByHeuristics = (putOptions & MQC.MQPMO_SYNC_RESPONSE) == MQC.MQPMO_SYNC_RESPONSE;

        session.OperationPerformed(wasSyncPutByHeuristics ? Operation.SYNCPUT : Operation.ASYNCPUT,
                                   wasInSyncPtByHeuristics);

        if (tc.DebugEnabled) Tr.Debug(tc, "InformSession()", wasSyncPutByHeuristics ? "Heuristic says last put was sync" :
                                                                                      "Heuristic says last put was Async");

        if (tc.EntryEnabled) Tr.Exit(tc, "InformSession()");
    }

    internal void Send(WmqDestination destAtSendCall, WmqMessage message)
	{
		if (tc.EntryEnabled) Tr.Entry(tc, "Send(WmqDestination,WmqMessage)");

        // A fixed-destination producer rejects any other destination, but a null destination at
        // the send call means "use the fixed one".
        if (identified)
        {
            if (destAtSendCall != null && destination != destAtSendCall)
            {
                throw (XMSException)XMSErrUtils.NewException(typeof(InvalidDestinationException), "DEST_NAME_INVALID_CWSMQ0180", new object[] { destAtSendCall.Name }, null);
            }
        }
        else
        {
            // We ignore this.destination here, because unidentified producers can send to any Destination they want.
            destination = destAtSendCall;

        }

        if (destination.IsTopic)
        {
            // Published messages are stamped with the connection id, so a subscriber can tell
            // which connection published them.
            message.SetStringProperty("JMS_IBM_ConnectionID", session.GetConnection().ConnectionId);
        }

        // Lazy initialisation, as we use it for subsequent sends
        if (sendMarshal == null)
            sendMarshal = new WmqSendMarshal();

		sendMarshal.ImportProviderMessage(session, message, destination);

		MQMessageDescriptor md = sendMarshal.ExportMQMD();
		WmqMessageProducer.EnsureNonNull("send", "MD for message to put", md);

        MemoryStream[] buffers = sendMarshal.ExportMessageBuffers();

        // The remaining props may override those already set
        WmqMarshalUtils.OverrideHeaderFromMQMDProps(destination, message, md);

        // Runs after the MQMD overrides, and must run before SendInternal, which passes pmo to the
        // put.
        ComputePMO(message);

        SendInternal(md, buffers);

        // Only reached when the put succeeds, because SendInternal throws on failure; in that case
        // the session is not told and the marshal is not reset.
        InformSession();

        // Write back to the message the mqmd so people can see about the things they can't control
		message = sendMarshal.UpdateProviderMessageFromMQMD(md);

        // Recycle reusable send marshal for nxt send
        sendMarshal.ResetSendState();

        if (tc.EntryEnabled) Tr.Exit(tc, "Send(WmqDestination,WmqMessage)");
    }

    //---------------------------------------------------------------
	// protected internal functions
	//---------------------------------------------------------------
    internal void UpdateMQOD()
	{
        if (tc.EntryEnabled) Tr.Entry(tc, "UpdateMQOD()");

        // "*" or no value means use the queue manager the session resolved; an empty result leaves
        // ObjectQMgrName unset.
        string queueManagerName = destination.GetStringProperty("XMSC_WMQ_QUEUE_MANAGER");
        if (queueManagerName == null || queueManagerName == "*")
        {
            queueManagerName = session.GetStringProperty("XMSC_WMQ_RESOLVED_QUEUE_MANAGER");
        }
        if (queueManagerName != null && queueManagerName.Length > 0)
        {
            mqod.ObjectQMgrName = queueManagerName;
        }

        if (destination.IsQueue)
        {
            if (tc.DebugEnabled) Tr.Debug(tc, "UpdateMQOD()", "Messaging style for this send: Point-to-point", destination.ToURI());
            mqod.ObjectType = MQC.MQOT_Q;
            mqod.ObjectName = destination.Name;
        }
        else if (destination.IsTopic)
        {
            if (tc.DebugEnabled) Tr.Debug(tc, "UpdateMQOD()", "Messaging style for this send: Publish/Subscribe", destination.ToURI());
            // Version 4 is required for ObjectString, which holds the topic string.
            mqod.Version = MQC.MQOD_VERSION_4;
            mqod.ObjectType = MQC.MQOT_TOPIC;
            mqod.ObjectString.VSString = destination.Name;
            string pubName = session.GetStringProperty("XMSC_WMQ_BROKER_PUBQ");
            // The default stream name is not sent as ObjectName; any other publish queue name is.
            if (!pubName.Equals("SYSTEM.BROKER.DEFAULT.STREAM"))
                mqod.ObjectName = pubName;
        }
        else
        {
            Hashtable ht = new Hashtable();
            ht.Add("methodName","UpdateMQOD()");
            ht.Add("message","destination type is unexpected");
            ht.Add("destination",destination);
            // A destination that is neither queue nor topic is only logged, and the MQOD is left
            // without an object type or name.
            FFDCFilter.WriteFFST("WmqMessageProducer.UpdateMQOD()", "XN005007", tc, new object[] { ht });
        }

        if (tc.EntryEnabled) Tr.Exit(tc, "UpdateMQOD()");
	}

     // Inspect a cc/rc
    // Write a FFST if there is an unexpected condition (ie rc=being though never happen)
    // Throw an appropriate XMSException
    internal void CheckNmqiCallSuccess(string messageid, WmqDestination destination, string probeid, int cc, int rc)
    {
        if (tc.EntryEnabled) Tr.Entry(tc, "CheckNmqiCallSuccess(String,WmqDestination,String,int,int)");

        try {
            // Any nonzero reason fails the call, even when the completion code is only a warning.
            if (rc != MQC.MQRC_NONE || cc != MQC.MQCC_OK)
            {
                Hashtable ht = new Hashtable();
                ht.Add("messageid",messageid);
                ht.Add("destination name",destination.Name);
                ht.Add("reason",rc);
                ht.Add("compcode",cc);
                ht.Add("hconn",hconn);

                if (WmqReason.IsImpossibleReason(cc, rc))
                {
                    // An FFST is written only for reasons classed as impossible; expected failures
                    // only raise the exception.
                    FFDCFilter.WriteFFST("WmqMessageProducer.CheckNmqiCallSuccess()", probeid, tc, new object[] { ht });
                }

                MQException mqe = null;
                if (environment.LastException != null)
                    mqe = new MQException(cc, rc, environment.LastException);
                else
                    mqe = new MQException(cc, rc); // server side exception with no local linked exception

                // Inform the ExceptionListener if its a connection broken
                if (WmqReason.IsConnectionBroken(rc))
                {
                    XMSException xe = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "XMSWMQ1107", null, null);
                    xe.LinkedException = mqe;
                    // A broken connection is reported to the connection's exception listener as
                    // well as thrown to the caller.
                    session.GetConnection().DriveExceptionListener(xe, true);
                }


                XMSException xms = (XMSException)XMSErrUtils.NewException(typeof(IllegalStateException),
                                                                          messageid,
                                                                          new Object[] {destination.Name} ,
                                                                          null);
                xms.LinkedException = mqe;
                if (tc.DebugEnabled) Tr.Exception(tc, xms);
                throw xms;
            }
        }
        finally
        {
            if (tc.EntryEnabled) Tr.Exit(tc, "CheckNmqiCallSuccess(String,WmqDestination,String,Pint,Pint)");
        }
    }
	//---------------------------------------------------------------

}
}
