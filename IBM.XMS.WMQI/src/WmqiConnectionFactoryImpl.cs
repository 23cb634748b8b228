using System.Net;
using IBM.XMS.Comms;
using IBM.XMS.Core;
using IBM.XMS.Util;

namespace IBM.XMS.WMQI
{
    class WmqiConnectionFactoryImpl : WmqiConnectionFactory
    {
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqiConnectionFactoryImpl),
            "XmsWmqi",
            "IBM.XMS.NLS.CWSWIMessages");

        public WmqiConnectionFactoryImpl()
        {
        }

        /// <summary>
        /// Returns a Security object that has been set up as appropriate for the
        /// JMS connection factory.
        /// </summary>
        private Security GetSecurity()
        {
            return new NoSecurity();
        }

        internal override ISICoreConnection CreateConnection(Credentials credentials,
            SICoreConnectionProperties siConnProps)
        {
            ISICoreConnection connection = null;

            if (tc.EntryEnabled) Tr.Entry(tc, "CreateConnection");

            try
            {

                Security security = GetSecurity();

                // Set up default configuration
                BaseConfig config = new BaseConfig();

                // A positive ping interval overrides the default. Zero or a negative value is
                // replaced by the config default, written back into siConnProps so the caller sees
                // the interval actually used.
                if (siConnProps.ClientPingInterval > 0)
                {
                    config.clientPingInterval = siConnProps.ClientPingInterval;
                }
                else
                {
                    siConnProps.ClientPingInterval = config.clientPingInterval;
                }

                IPAddress ip = InternetProtocol.GetIPAddress(siConnProps.HostName);
                IPEndPoint endpoint = new IPEndPoint(ip, siConnProps.Port);
                ConnectionProperties connectionProperties =
                    new ConnectionProperties(endpoint, (TransportChain)siConnProps.Transport, siConnProps.LocalAddress);

                ClientConnectionImpl clientConnection =
                    new ClientConnectionImpl(
                        security,
                        connectionProperties,
                        credentials, config);

                // The connection is wrapped before Connect runs, so if Connect throws, no
                // connection is returned.
                connection = new CoreConnection(clientConnection, config);

                // Explicitly connect - no lazy connections here.
                clientConnection.Connect();
            }
            catch (SIAuthenticationException e)
            {
                // Authentication failures are recorded before being rethrown; connection-lost
                // failures are rethrown without a record.
                FFDCFilter.ProcessException(e, "IBM.XMS.WMQI.WmqiConnectionFactoryImpl.CreateConnection", "XMS_WMQI_2", this);
                throw e;
            }
            catch (SIConnectionLostException e)
            {
                throw e;
            }
            finally
            {
                // Placed in finally so the exit is traced on failure as well; the debug line below
                // runs only on success.
                if (tc.EntryEnabled) Tr.Exit(tc, "CreateConnection");
            }

            if (tc.DebugEnabled) Tr.Debug(tc, "CreateConnection(): sc = " + connection);

            return connection;
        }

    }





}
