using System;
using System.Net.Sockets;
using IBM.XMS.Client.Impl;
using IBM.XMS.Util;
namespace IBM.XMS.Admin.Objects
{
    // <summary>
    // This class provides parameters that are used to create Topics and Queues.
    // <para>
    // It shares the configurable options of those classes which is useful if a single configuration file is used
    // </para>
    // <para>
    // Conformance: Client.
    // </para>
    // </summary>
    internal class MQDestination : XmsDestinationImpl
    {
        private static readonly TraceComponent tc =
                                             Tr.Register(typeof(IBM.XMS.Admin.Objects.MQDestination),
                                                          "WMQClient",
                                                          "IBM.XMS.NLS.CWSMQMessages");
        private static String connectionTypeName = "IBM.XMS.Client.WMQ";

        /// <summary>
        /// Without a name, the default connection type name is passed to the base class and the
        /// provider destination is created unnamed.
        /// </summary>
        public MQDestination()
            : base(connectionTypeName)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "MQDestination_ctor()");

            SetProviderDestination();

            if (tc.EntryEnabled) Tr.Exit(tc, "MQDestination_ctor()");
        }

        /// <summary>
        /// A name alone uses the default connection type name, so it behaves the same as passing
        /// that name explicitly to the two-argument constructor.
        /// </summary>
        public MQDestination(String name) : this(connectionTypeName, name) { }

        public MQDestination(String connectionTypeLib, String name)
            : base(connectionTypeLib, name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "MQDestination_ctor()");

            SetProviderDestination(name);

            if (tc.EntryEnabled) Tr.Exit(tc, "MQDestination_ctor()");
        }

        /// <summary>
        /// Adds no defaults of its own; queues and topics inherit only what the base class sets.
        /// </summary>
        protected override void SetDefaultProperties()
        {
            //call the base class to set the defaults all queues and topics have
            base.SetDefaultProperties();
        }

    }
}
