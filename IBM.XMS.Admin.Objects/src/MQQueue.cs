using System;
using IBM.XMS;
using IBM.XMS.Client.Impl;
using IBM.XMS.Util;

namespace IBM.XMS.Admin.Objects
{
    // <summary>
    // This class provides Queue parameters that are used to create Destinations.
    // <para>
    // It shares the configurable options of those classes which is useful if a single configuration file is used
    // </para>
    // <para>
    // Conformance: Client.
    // </para>
    // </summary>
    internal class MQQueue : MQDestination, XmsQueue
    {
        private static readonly TraceComponent tc =
                                      Tr.Register(typeof(IBM.XMS.Admin.Objects.MQQueue),
                                                   "WMQClient",
                                                   "IBM.XMS.NLS.CWSMQMessages");

        public MQQueue()
            : base()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "MQQueue_ctor()");

            if (tc.EntryEnabled) Tr.Exit(tc, "MQQueue_ctor()");
        }

        public MQQueue(String name)
            : base(name)
        {
            // The trace text reads MQueue, not MQQueue, so searches of trace output must use that
            // spelling.
            if (tc.EntryEnabled) Tr.Entry(tc, "MQueue_ctor(String)");

            if (tc.EntryEnabled) Tr.Exit(tc, "MQueue_ctor(String)");
        }

        public MQQueue(String wmqLibName, String name)
            : base(wmqLibName, name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "MQueue_ctor(String,String)");

            if (tc.EntryEnabled) Tr.Exit(tc, "MQueue_ctor(String,String)");
        }

        /// <summary>
        /// Falls back to an empty queue URI when ToURI returns null, so ToString never returns null
        /// and the result is still recognised as a queue by CreateDestination.
        /// </summary>
        public override String ToString()
        {
            String uri = ToURI();
            String rc = (uri == null ? "queue:///" : uri);
            if (tc.DebugEnabled) Tr.Debug(tc, "ToString = " + rc);
            return rc;
        }

    }
}
