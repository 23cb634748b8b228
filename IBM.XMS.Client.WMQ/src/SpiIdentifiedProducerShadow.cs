/*
 * Sends messages to one fixed destination that is opened once and then reused by every send. The
 * constructor only stores the destination, environment, session, MQ interface and connection
 * handle, and it marks the producer as identified. Initialise must run first: it builds the object
 * descriptor, opens the destination for output and keeps the object handle that SendInternal and
 * Close rely on. The base class's Send fills in the message descriptor and put options before it
 * calls SendInternal, which puts on that handle. Close releases the handle under the session's
 * connection lock.
 */
using System;
using System.IO;	// MemoryStream
using IBM.XMS.Util;
using IBM.WMQ;
using IBM.WMQ.Nmqi;


namespace IBM.XMS.Client.WMQ
{
   // Summary description for SpiIdentifiedProducerShadow.
   // Producer with a fixed destination: the destination is opened once and
   // each send uses MQPUT on the open object handle.
internal class SpiIdentifiedProducerShadow : ProducerShadow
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
    private Hobj destinationHobj;
	//---------------------------------------------------------------

	//---------------------------------------------------------------
	// Constructor
	//---------------------------------------------------------------
	public SpiIdentifiedProducerShadow(WmqDestination dest, NmqiEnvironment env, WmqSession session, NmqiMQ mq, Hconn hconn)
	{
        if (tc.EntryEnabled) Tr.Entry(tc, "SpiIdentifiedProducerShadow_ctor(WmqDestination)");

        // Because this is true, the base Send throws InvalidDestinationException when it gets a
        // non-null destination object other than this one. A null destination falls back to the
        // one stored here.
        this.identified = true;

		this.destination = dest;
        this.environment = env;
        this.session = session;
        this.mq = mq;
        this.hconn = hconn;

        if (tc.EntryEnabled) Tr.Exit(tc, "SpiIdentifiedProducerShadow_ctor(WmqDestination)");
	} // end constructor
	//---------------------------------------------------------------


   //---------------------------------------------------------------
   // Basic functions
   //---------------------------------------------------------------

   // MQCLOSE this producer
    internal override void Close()
    {
        if (tc.EntryEnabled) Tr.Entry(tc, "Close()");

        int compCode = 0;
        int reason = 0;

        try
        {
            // Zero asks for no close options, so the object is only closed. Initialise, by
            // contrast, closes with MQCO_DELETE_PURGE.
            int closeOptions = 0;

            ////////////////////////////////////////////////////////////////
            // Wrap the destination's object handle for MQCLOSE
            ////////////////////////////////////////////////////////////////
            Phobj phobj = environment.NewPhobj();
            // destinationHobj is set only by a successful Initialise.
            phobj.HOBJ = destinationHobj;


            ////////////////////////////////////////////////////////////////
            // Close the destination
            ////////////////////////////////////////////////////////////////

            session.IncrementCloseCounter();

            // Holding HconnLock keeps other users of the session's connection handle out while the
            // close runs. The async service is suspended for the same span.
            lock (session.HconnLock)
            {
                session.SuspendAsyncService();
                try
                {
                    mq.MQCLOSE(hconn, phobj, closeOptions, out compCode, out reason);
                }
                finally
                {
                    if (tc.DebugEnabled) Tr.Debug(tc, "Close()");

                    // These run in finally, so the close counter and the async service are
                    // restored even when MQCLOSE throws.
                    session.DecrementCloseCounter();
                    session.ResumeAsyncService();
                    try
                    {
                        // This wakes one thread waiting on HconnLock now that the close has
                        // finished.
                        System.Threading.Monitor.Pulse(session.HconnLock);
                    }
                    catch (System.Threading.SynchronizationLockException)
                    {
                        // fall through as it doesnt matter
                    }
                }
            }

            ////////////////////////////////////////////////////////////////
            // Check return values and throw an exception if there is a problem
            ////////////////////////////////////////////////////////////////

            CheckNmqiCallSuccess(destination.IsQueue ? "XMSWMQ2000" : "XMSWMQ2003", destination, "XN005002", compCode, reason);
        }
        finally
        {
            // The exit trace sits in finally so it is written even when CheckNmqiCallSuccess
            // throws.
            if (tc.EntryEnabled) Tr.Exit(tc, "Close()");
        }
    }


    // MQOPEN this producer for use by sends
	internal override void Initialise()
	{
        if (tc.EntryEnabled) Tr.Entry(tc, "Initialise()");

        ////////////////////////////////////////////////////////////////
        // Create and configure the NmqiObject
        // that holds the parameters required to
        // open a queue or topic
        ////////////////////////////////////////////////////////////////

        mqod = environment.NewMQOD();
        // UpdateMQOD sets the object type and the queue name or topic string, plus the queue
        // manager name, from the destination and the session. It must run before MQOPEN and before
        // ObjectName is captured below.
        UpdateMQOD();

        // The handle is opened for output only, since this producer only puts.
        int openOptions = MQC.MQOO_OUTPUT;

        // Only the value 1 adds MQOO_FAIL_IF_QUIESCING. Any other value leaves that bit clear.
        int messageCtxOp = destination.GetIntProperty("failIfQuiesce");
        if (messageCtxOp == 1)
        {
            if (tc.DebugEnabled) Tr.Debug(tc, "Open fail-if-quiesce = yes");
            openOptions |= MQC.MQOO_FAIL_IF_QUIESCING;
        }
        else
        {
            if (tc.DebugEnabled) Tr.Debug(tc, "initialise()", "Open fail-if-quiesce = no");
            openOptions &= ~(MQC.MQOO_FAIL_IF_QUIESCING);
        }

        // The bits from the destination's mdMessageContext property are added to the open options.
        // Values outside 1 to 4 add nothing.
        int newMsgOption = ComputeMessageContextOptions();
        openOptions |= newMsgOption;

        ////////////////////////////////////////////////////////////////
        // Now open a queue (or topic) with those options
        ////////////////////////////////////////////////////////////////

        Phobj phobj = environment.NewPhobj();

        // The name is captured before MQOPEN because MQOPEN takes mqod by ref and can rewrite
        // ObjectName. For example, opening a model queue returns the name of the dynamic queue it
        // created.
        string temporarydestinationname = mqod.ObjectName;

        // Native code may throw MQException for missing params etc
        mq.MQOPEN(hconn, ref mqod, openOptions, phobj, out cc, out rc);

        ////////////////////////////////////////////////////////////////
        // Check return values and throw an exception if there is a problem
        ////////////////////////////////////////////////////////////////

        CheckNmqiCallSuccess(destination.IsQueue ? "XMSWMQ2008" : "XMSWMQ2006", destination, "XN005003", cc, rc);


        // A changed name means the opened object is not the one the destination named. That object
        // is closed with delete and purge, and XMSWMQ2022 is thrown with the requested name. A
        // null captured name skips this check.
        if (temporarydestinationname != null &&
            !temporarydestinationname.Equals(mqod.ObjectName))
        {
            mq.MQCLOSE(hconn, phobj, MQC.MQCO_DELETE_PURGE, out cc, out rc);
            XMSException xe = (XMSException)XMSErrUtils.NewException(typeof(XMSException), "XMSWMQ2022", new Object[] {temporarydestinationname}, null);
            if (tc.EntryEnabled) Tr.Exit(tc, "Initialise() via Exception");
            throw xe;
        }

        // The handle is stored only after every check has passed, so Close and SendInternal never
        // see a handle from a failed or rejected open.
        this.destinationHobj = phobj.HOBJ;

        WmqMessageProducer.EnsureNonNull("initialise", "Destination hobj after MQOPEN", this.destinationHobj);

        if (tc.EntryEnabled) Tr.Exit(tc, "Initialise()");
	}

    // MQPUT using this producer
    internal override void SendInternal(MQMessageDescriptor md, MemoryStream[] buffers)
    {
        // Puts on the handle from Initialise, using the pmo that the base ComputePMO filled in
        // earlier in Send. Any failure reaches the caller as an XMS exception with message
        // XMSWMQ2007.
        if (tc.EntryEnabled) Tr.Entry(tc, "SendInternal(MQMD,MemoryStream[])");

        try
        {
            ////////////////////////////////////////////////////////////////
            // Send the message to the queue
            ////////////////////////////////////////////////////////////////

            try
            {
                ((NmqiSP)mq).NmqiPut(hconn, destinationHobj, md, pmo, buffers, out cc, out rc);

                ////////////////////////////////////////////////////////////////
                // Check return values and throw an exception if there is a problem
                ////////////////////////////////////////////////////////////////

                CheckNmqiCallSuccess("XMSWMQ2007", destination, "XN005004", cc, rc);
            }
            catch (NmqiException pe)
            {
                // thrown by the put, WasCommitted may be unknown, so return InvalidState
                XMSException xe = (XMSException)XMSErrUtils.NewException(typeof(IllegalStateException),
                                                                         "XMSWMQ2007",
                                                                         new Object[] {destination.Name},
                                                                         null);
                // The Nmqi failure stays reachable through LinkedException, so callers can still
                // inspect the underlying cause.
                xe.LinkedException = pe;
                throw xe;
            }
            catch (MQException pe)
            {
                // An MQException from the put is wrapped the same way as an NmqiException: same
                // exception type, same message id and same destination name.
                XMSException xms = (XMSException)XMSErrUtils.NewException(typeof(IllegalStateException),
                                                                          "XMSWMQ2007",
                                                                          new Object[] {destination.Name},
                                                                          null);
                xms.LinkedException = pe;
                throw xms;
            }
        }
        finally
        {
            // Trace exit happens in finally, so it covers both normal return and every exception
            // path.
            if (tc.EntryEnabled) Tr.Exit(tc, "SendInternal(MQMD,MemoryStream[])");
        }
    }
	//---------------------------------------------------------------
}
}
