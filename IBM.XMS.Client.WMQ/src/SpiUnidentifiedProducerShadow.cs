using System.IO;	// MemoryStream
using IBM.XMS.Util;
using IBM.WMQ;
using IBM.WMQ.Nmqi;

namespace IBM.XMS.Client.WMQ
{
    // Summary description for SpiUnidentifiedProducerShadow.
    // Producer without a fixed destination: each send uses MQPUT1,
    // so there is nothing to open or close.
    internal class SpiUnidentifiedProducerShadow : ProducerShadow
    {
        //---------------------------------------------------------------
        // Trace
        //---------------------------------------------------------------
        private readonly static TraceComponent tc = Tr.Register(typeof(WmqMessageProducer),
                                                                "WMQClient",
                                                                "IBM.XMS.NLS.CWSMQMessages");
        //---------------------------------------------------------------


        //---------------------------------------------------------------
        // Constructor
        //---------------------------------------------------------------
        public SpiUnidentifiedProducerShadow(WmqDestination dest, NmqiEnvironment env, WmqSession session, NmqiMQ mq, Hconn hconn)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "ctor()");

            this.identified = false;
            this.destination = dest;
            this.environment = env;
            this.session = session;
            this.mq = mq;
            this.hconn = hconn;

            if (tc.EntryEnabled) Tr.Exit(tc, "ctor()");
        } // end constructor
        //---------------------------------------------------------------


        //---------------------------------------------------------------
        // Basic functions
        //---------------------------------------------------------------

        // Nothing to close
        internal override void Close()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Close()");

            if (tc.EntryEnabled) Tr.Exit(tc, "Close()");
        }



        // Nothing to open
        internal override void Initialise()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Initialise()");

            if (tc.EntryEnabled) Tr.Exit(tc, "Initialise()");
        }

        // MQPUT1 using this producer
        internal override void SendInternal(MQMessageDescriptor md, MemoryStream[] buffers)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "SendInternal(md,buffers)");

            // Create the NmqiObject that holds the PUT parameters
            mqod = environment.NewMQOD();

            // complete all intialisation of mqod before the put
            UpdateMQOD();


            ////////////////////////////////////////////////////////////////
            // Send the message to the queue
            ////////////////////////////////////////////////////////////////

            ((NmqiSP)mq).NmqiPut1(hconn, mqod, md, pmo, buffers, out cc, out rc);


            ////////////////////////////////////////////////////////////////
            // Check the returned status and throw an
            // exception if the request failed
            ////////////////////////////////////////////////////////////////

            CheckNmqiCallSuccess("XMSWMQ2007", destination, "XN005005", cc, rc);

            if (tc.EntryEnabled) Tr.Exit(tc, "SendInternal(md,buffers[])");
        }
        //---------------------------------------------------------------
    }
}
