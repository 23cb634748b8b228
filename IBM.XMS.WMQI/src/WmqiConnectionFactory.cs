/*
 * Resolves one concrete connection factory by type name, once, in the static constructor, and
 * hands it out through Instance. If the type cannot be loaded or created, the exception is kept,
 * and Instance throws it on every access instead of returning null. The public CreateConnection
 * packs the username and password into Credentials and delegates to the internal abstract overload
 * that the concrete class supplies.
 */
using System;
using IBM.XMS;
using IBM.XMS.Core;
using IBM.XMS.Comms;
using IBM.XMS.Util;
using IBM.XMS.Formats.MFP;

namespace IBM.XMS.WMQI
{
    /// <summary>
    /// Summary description for ConnectionFactory.
    /// </summary>
    public abstract class WmqiConnectionFactory : ISICoreConnectionFactory
    {
        private const String CLIENT_FACTORY_IMPL = "IBM.XMS.WMQI.WmqiConnectionFactoryImpl";

        private static readonly TraceComponent tc =
            Tr.Register(typeof(WmqiConnectionFactory), "XmsWmqi", "IBM.XMS.NLS.CWSWIMessages");

        private static readonly WmqiConnectionFactory instance_;
        private static readonly Exception createException_;

        static WmqiConnectionFactory()
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "static WmqiConnectionFactory");
            try
            {
                // Type.GetType with a name that has no assembly part searches only the calling
                // assembly and mscorlib, and returns null when the type is not found.
                // CreateInstance then throws, and the catch records that exception.
                Type type = Type.GetType(CLIENT_FACTORY_IMPL);
                instance_ = (WmqiConnectionFactory)Activator.CreateInstance(type);
            }
            catch (Exception e)
            {
                FFDCFilter.ProcessException(e, "IBM.XMS.WMQI.WmqiConnectionFactory.WmqiConnectionFactory", "XMS_WMQI_1");
                Tr.Error(tc, "EXCP_DURING_INIT_CWSIT0024", new object[] { CLIENT_FACTORY_IMPL, e });
                createException_ = e;
            }
            if (tc.EntryEnabled) Tr.Exit(tc, "static WmqiConnectionFactory");
        }

        /// <summary>
        /// Returns the single instance of the ConnectionFactory.
        /// </summary>
        public static WmqiConnectionFactory Instance
        {
            get
            {
                // Exactly one of instance_ and createException_ is set by the static constructor.
                if (instance_ != null)
                    return instance_;
                throw createException_;
            }
        }


        /// <summary>
        /// Creates a new connection using the credentials and connection properties provided.
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="connectionProperties"></param>
        public ISICoreConnection CreateConnection(String username, String password, SICoreConnectionProperties connectionProperties)
        {
            return CreateConnection(new Credentials(username, password), connectionProperties);
        }
        internal abstract ISICoreConnection CreateConnection(Credentials credentials, SICoreConnectionProperties connectionProperties);
    }
}
