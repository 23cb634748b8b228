/*
 * Creates WMQ connection factories and destination objects for the XMS provider layer.
 * CreateDestination checks the name's prefix and passes it to CreateQueue or CreateTopic, and
 * otherwise builds a generic destination. The full name, prefix included, is passed to the new
 * object. Every creation method rejects a null name with an InvalidDestinationException and logs
 * it only when debug tracing is on. The static overloads take an extra library name for the
 * two-argument constructors, while the instance overloads use the default library name chosen by
 * MQDestination.
 */
using System;
using IBM.XMS.Client.Impl;
using IBM.XMS.Util;
using IBM.XMS.Provider;
namespace IBM.XMS.Admin.Objects
{
    public class WmqXmsFactory : ProviderXmsFactory
    {
        private static readonly TraceComponent tc =
                          Tr.Register(typeof(WmqXmsFactory),
                                       "WMQClient",
                                       "IBM.XMS.NLS.CWSMQMessages");

        public WmqXmsFactory()
            : base()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "WmqXmsFactory_ctor()");

            if (tc.EntryEnabled) Tr.Exit(tc, "WmqXmsFactory_ctor()");
        }

        /// <summary>
        /// Each call returns a new MQConnectionFactory, so each caller gets its own property table
        /// filled with defaults.
        /// </summary>
        public IConnectionFactory CreateConnectionFactory()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CreateConnectionFactory()");

            IConnectionFactory ifactory = new MQConnectionFactory();

            if (tc.EntryEnabled) Tr.Exit(tc, "CreateConnectionFactory()");
            return ifactory;
        }

        public IDestination CreateDestination(String name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CreateDestination(String)");

            Exception de;
            IDestination dest;
            // If we were passed a null value
            if (name == null)
            {
                // The rejected name is passed as the message insert for the error text.
                de = XMSErrUtils.NewException(typeof(InvalidDestinationException), "DEST_NAME_INVALID_CWSMQ0180", new object[] { name }, null, null, tc, null);
                if (tc.DebugEnabled) Tr.Exception(tc, de);
                throw de;
            }

            if (name.StartsWith("queue://", StringComparison.CurrentCulture))
            {
                dest = this.CreateQueue(name);
            }
            else if (name.StartsWith("topic://", StringComparison.CurrentCulture))
            {
                dest = this.CreateTopic(name);
            }
            else
            {
                dest = new MQDestination(name);
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "CreateDestination(String)");
            return dest;
        }

        /// <summary>
        /// This is the instance overload that CreateDestination calls. The static overload is
        /// chosen only when a library name is also supplied.
        /// </summary>
        public IDestination CreateQueue(String name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CreateQueue(String)");

            // If we were passed a null value
            Exception de;
            if (name == null)
            {
                de = XMSErrUtils.NewException(typeof(InvalidDestinationException), "DEST_NAME_INVALID_CWSMQ0180", new object[] { name }, null, null, tc, null);
                if (tc.DebugEnabled) Tr.Exception(tc, de);
                throw de;
            }

            XmsQueue dest = new MQQueue(name);

            if (tc.EntryEnabled) Tr.Exit(tc, "CreateQueue(String)");
            return dest;
        }

        /// <summary>
        /// Because it is static, this overload can be called without a factory instance. Only name
        /// is checked; WmqLibName is passed unchanged to the MQQueue constructor.
        /// </summary>
        public static IDestination CreateQueue(String WmqLibName, String name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CreateQueue(String)");

            // If we were passed a null value
            Exception de;
            if (name == null)
            {
                de = XMSErrUtils.NewException(typeof(InvalidDestinationException), "DEST_NAME_INVALID_CWSMQ0180", new object[] { name }, null, null, tc, null);
                if (tc.DebugEnabled) Tr.Exception(tc, de);
                throw de;
            }

            XmsQueue dest = new MQQueue(WmqLibName, name);

            if (tc.EntryEnabled) Tr.Exit(tc, "CreateQueue(String)");
            return dest;

        }

        /// <summary>
        /// Follows the same pattern as the static CreateQueue but builds an MQTopic, so a null name
        /// fails before any topic object exists.
        /// </summary>
        public static IDestination CreateTopic(String WmqLibName, String name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CreateTopic(String)");

            Exception de;
            // If we were passed a null value
            if (name == null)
            {
                de = XMSErrUtils.NewException(typeof(InvalidDestinationException), "DEST_NAME_INVALID_CWSMQ0180", new object[] { name }, null, null, tc, null);
                if (tc.DebugEnabled) Tr.Exception(tc, de);
                throw de;
            }

            XmsTopic dest = new MQTopic(WmqLibName, name);

            if (tc.EntryEnabled) Tr.Exit(tc, "CreateTopic(String)");
            return dest;
        }

        public IDestination CreateTopic(String name)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CreateTopic(String)");

            Exception de;
            // If we were passed a null value
            if (name == null)
            {
                de = XMSErrUtils.NewException(typeof(InvalidDestinationException), "DEST_NAME_INVALID_CWSMQ0180", new object[] { name }, null, null, tc, null);
                if (tc.DebugEnabled) Tr.Exception(tc, de);
                throw de;
            }

            XmsTopic dest = new MQTopic(name);

            if (tc.EntryEnabled) Tr.Exit(tc, "CreateTopic(String)");
            return dest;
        }

    }
}
