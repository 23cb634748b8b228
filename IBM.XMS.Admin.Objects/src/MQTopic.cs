using System;
using System.Net.Sockets;
using IBM.XMS;
using IBM.XMS.Client.Impl;
using IBM.XMS.Util;
namespace IBM.XMS.Admin.Objects
{
    // <summary>
    // This class provides Topic parameters that are used to create Destinations.
    // <para>
    // It shares the configurable options of those classes which is useful if a single configuration file is used
    // </para>
    // <para>
    // Conformance: Client.
    // </para>
    // </summary>
    internal class MQTopic : MQDestination, XmsTopic
    {

        private static readonly TraceComponent tc =
                          Tr.Register(typeof(IBM.XMS.Admin.Objects.MQTopic),
                                       "WMQClient",
                                       "IBM.XMS.NLS.CWSMQMessages");
        public MQTopic()
            : base()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "MQTopic_ctor()");

            if (tc.EntryEnabled) Tr.Exit(tc, "MQTopic_ctor()");
        }

        public MQTopic(String name)
            : base(name)
        {
            // All three constructors only trace; name handling is done entirely by MQDestination.
            if (tc.EntryEnabled) Tr.Entry(tc, "MQTopic_ctor(String)");

            if (tc.EntryEnabled) Tr.Exit(tc, "MQTopic_ctor(String)");
        }

        public MQTopic(String wmqLibName, String name)
            : base(wmqLibName, name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "MQTopic_ctor(String,String)");

            if (tc.EntryEnabled) Tr.Exit(tc, "MQTopic_ctor(String,String)");
        }

        /// <summary>
        /// Falls back to an empty topic URI when ToURI returns null, so ToString never returns null
        /// and the result is still recognised as a topic by CreateDestination.
        /// </summary>
        public override String ToString()
        {
            String uri = ToURI();
            String rc = (uri == null ? "topic:///" : uri);
            if (tc.DebugEnabled) Tr.Debug(tc, "ToString = " + rc);
            return rc;
        }

    }
}
