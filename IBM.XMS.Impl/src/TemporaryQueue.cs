/*
 * A temporary queue destination tied to the session that created it: the constructor takes its
 * name and bus name from the given address, and Delete passes the inherited
 * ConsumerSIDestinationAddress to that session's DeleteTemporaryDestination. A flag makes deletion
 * happen at most once per instance. Disposal with disposing true calls Delete before base
 * disposal, so deleting explicitly and then disposing does not delete twice. TypeId reports the
 * destination as temporary.
 */
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.Impl
{
    internal class TemporaryQueue : Queue, ITemporaryQueue, ITemporaryDestinationInternal
    {
        //---------------------------------------------------------
        // Trace
        //---------------------------------------------------------
        private static readonly TraceComponent tc = Tr.Register(typeof(TemporaryQueue), "XmsExternal", "IBM.XMS.NLS.CWSIAXMSMessages");

        
        //---------------------------------
        // Local variables.
        //---------------------------------
        internal Session session_;      // The session that created the queue

        // True if the temporary queue has been deleted.
        private bool deleted_ = false;

        //---------------------------------
        // Constructor used locally by session
        //---------------------------------
        public TemporaryQueue(ConnectionType connectionType, ISIDestinationAddress destAddr, Session session)
            : base(connectionType)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "TemporaryQueue");
            if (tc.DebugEnabled) Tr.Debug(tc, "TemporaryQueue " + destAddr );

            // Set up this objects name
            this.DestName = destAddr.DestinationName;
            this.BusName = destAddr.BusName;

            // Get the creating session.
            this.session_ = session;
            if (tc.EntryEnabled) Tr.Exit(tc, "TemporaryQueue");
        } // TemporaryQueue

        //---------------------------------
        // Delete the temporary queue
        //---------------------------------
        public void Delete()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Delete");

            // Later calls, including the one made from Dispose, do nothing once the flag is set;
            // if the session call throws, the flag stays false, so a later Delete tries again.
            if (!this.deleted_)
            {
                session_.DeleteTemporaryDestination(ConsumerSIDestinationAddress);
                this.deleted_ = true;
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "Delete");
        } // delete

        //---------------------------------
        // Get the thype
        //---------------------------------
        override public DestinationType TypeId
        {
            get
            {
                return DestinationType.TEMPORARY;
            } 
        } // TypeId


        //---------------------------------
        // Dispose the temporary q. 
        //---------------------------------
        override protected void Dispose(bool disposing)
        {
            // A call with disposing false skips the session; both paths still reach base disposal.
            if (disposing)
            {
                this.Delete();
            }
            base.Dispose(disposing);
        }
    } // TemporaryQueueImpl
}
