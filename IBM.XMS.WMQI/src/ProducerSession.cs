using System;

using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.WMQI
{
    /// <summary>
    /// A producer for one destination. The broker needs no producer set up: each message already
    /// carries its topic, so sending is encoding the message and writing it to the connection.
    /// </summary>
    internal class ProducerSession : IProducerSession
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(ProducerSession),
                                                                "XmsWmqi",
                                                                "IBM.XMS.NLS.CWSWIMessages");
        private static readonly NLSHelper nls = tc.NLSHelper;

        private CoreConnection connection;
        private ISIDestinationAddress destinationAddr;
        private bool closed;

        internal ProducerSession(CoreConnection connection, ISIDestinationAddress destinationAddr)
        {
            this.connection = connection;
            this.destinationAddr = destinationAddr;
        }

        public void Send(ISIBusMessage message, ISITransaction transaction)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Send");

            if (closed)
            {
                throw new SISessionUnavailableException(nls.FormatResString("CONNECTION_CLOSED_CWSWI0030"));
            }
            connection.Send(message);

            if (tc.EntryEnabled) Tr.Exit(tc, "Send");
        }

        public void Close()
        {
            closed = true;
        }

        public ISICoreConnection Connection
        {
            get { return connection; }
        }

        public ISIDestinationAddress DestinationAddress
        {
            get { return destinationAddr; }
        }
    }
}
