/*
 * Creates core connections to a messaging engine on a bus. The abstract base loads its
 * implementation by type name once in its static constructor and keeps either the instance or the
 * exception; Instance returns the one or rethrows the other. The implementation's CreateConnection
 * calls Bootstrap, which tries each configured endpoint in turn until one replies Ok or Redirect.
 * On Ok the bootstrap connection itself is returned. On Redirect the XML endpoint data in the
 * reply is turned by DeserializeBootstrapReply into new attach properties, and Attach connects to
 * the engine they name. Either way, the host, port and transport actually used are written back
 * into the caller's SICoreConnectionProperties.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;

using IBM.XMS;
using IBM.XMS.Formats.MFP.SIB.TRM;
using IBM.XMS.Core;
using IBM.XMS.Comms;
using IBM.XMS.Util;
using IBM.XMS.SIB.Comms.Client;
using System.Collections;
using System.Xml;
using System.IO;

namespace IBM.XMS.SIB.Trm
{
    /// <summary>
    /// TrmSICoreConnectionFactory
    /// </summary>
    public abstract class TrmSICoreConnectionFactory : ISICoreConnectionFactory
    {
        /// <summary>
        /// Not assembly-qualified, so Type.GetType finds it only in the calling assembly or the
        /// core library. It returns null otherwise, and Activator.CreateInstance then throws, which
        /// the static constructor catches.
        /// </summary>
        private const String CLIENT_FACTORY_IMPL =
            "IBM.XMS.SIB.Trm.TrmSICoreConnectionFactoryImpl";

        private static readonly TraceComponent tc =
            Tr.Register(typeof(TrmSICoreConnectionFactory),
                                    "XmsSibTRM",
                                    "IBM.XMS.NLS.CWSITMessages");

        /// <summary>
        /// Get instance of Core ConnectionFactory implementation.
        /// </summary>
        public static TrmSICoreConnectionFactory Instance
        {
            get
            {
                // When the static constructor failed, instance_ is null and the same stored
                // exception is thrown on every read.
                if (instance_ != null)
                {
                    return instance_;
                }
                throw createException_;
            }
        } // Instance property

        /// <summary>
        /// Factory method to create an SI connection.
        /// </summary>
        /// <param name="username">User id to be used to make connection.</param>
        /// <param name="password">Password to be used to make connection.</param>
        /// <param name="connectionProperties">Required connection properties.</param>
        /// <returns>An ISICoreConnection object.</returns>
        public ISICoreConnection CreateConnection(
            String username,
            String password,
            SICoreConnectionProperties connectionProperties)
        {
            // Pairs the user id and password into Credentials and dispatches to the internal
            // overload that the implementation overrides.
            return CreateConnection(new Credentials(username, password), connectionProperties);
        } // CreateConnection method

        /// <summary>Abstract method to create a new connection.</summary>
        /// <param name="credentials">The user id and password to use.</param>
        /// <param name="connectionProperties">The connection properties.</param>
        internal abstract ISICoreConnection CreateConnection(
            Credentials credentials,
            SICoreConnectionProperties connectionProperties);

        /// <summary>
        /// Assigned only in the static constructor. After it runs, exactly one of instance_ and
        /// createException_ is non-null.
        /// </summary>
        private static readonly TrmSICoreConnectionFactory instance_;
        private static readonly Exception createException_;

        static TrmSICoreConnectionFactory()
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "static TrmSICoreConnectionFactory");
            try
            {
                // The cast inside the try means a type that exists but does not derive from this
                // class also ends up in createException_.
                Type factoryType = Type.GetType(CLIENT_FACTORY_IMPL);
                instance_ = (TrmSICoreConnectionFactory)Activator.CreateInstance(factoryType);
            }
            catch (Exception e)
            {
                FFDCFilter.ProcessException(e,
                    "IBM.XMS.SIB.Trm.TrmSICoreConnectionFactory.TrmSICoreConnectionFactory",
                    TrmProbeIds.TrmSICoreConnectionFactory_TrmSICoreConnectionFactory_1);
                Tr.Error(tc, "EXCP_DURING_INIT_CWSIT0024",
                        new Object[] { CLIENT_FACTORY_IMPL, e });

                // NOTE: Don't re-throw, otherwise the class can't be loaded and the
                // Instance property will throw a nicer exception
                createException_ = e;
            }
            if (tc.EntryEnabled)
                Tr.Exit(tc, "static TrmSICoreConnectionFactory");

        }


    } // TrmSICoreConnectionFactory class

    /// <summary>
    /// Actual implementation of SI connection factory.
    /// </summary>
    class TrmSICoreConnectionFactoryImpl : TrmSICoreConnectionFactory
    {
        private static readonly TraceComponent tc =
            Tr.Register(typeof(TrmSICoreConnectionFactoryImpl),
                                        "XmsSibTRM",
                                        "IBM.XMS.NLS.CWSITMessages");

        /// <summary>
        /// Formats message keys with the resource bundle registered for tc, and is shared by all
        /// methods of this class.
        /// </summary>
        private static NLSHelper nls_ = tc.NLSHelper;

        /// <summary>Constructor.</summary>
        public TrmSICoreConnectionFactoryImpl() : base()
        {
        }

        /// <summary>Convert list of messages to a single message</summary>
        /// <param name="list">The list of messages to convert.</param>
        /// <returns>A string containing the messages in the list.</returns>
        private static String GetFailureMessage(IList list)
        {
            // The first list element is a message key and the rest are its inserts. For example,
            // ["KEY", "a", "b"] formats KEY with inserts {"a", "b"}, a one-element list formats
            // with null inserts, and an empty list gives "".
            int cnt = list.Count;
            if (cnt == 0)
            {
                return "";
            }

            Object[] messageData = null;
            if (cnt > 1)
            {
                messageData = new Object[cnt - 1];

                for (int i = 0; i < (cnt - 1); i++)
                {
                    messageData[i] = list[(i + 1)];
                }
            }

            return nls_.FormatResString((String)list[0], messageData);
        }

        /// <summary>Creates a new connection by making a request over the wire.</summary>
        /// <param name="credentials">The user id and password to use.</param>
        /// <param name="connectionProperties">The connection properties.</param>
        internal override ISICoreConnection CreateConnection(
            Credentials credentials,
            SICoreConnectionProperties connectionProperties
            )
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "CreateConnection");
            ISICoreConnection sc = null;
            // No attach endpoint is given here; Bootstrap iterates the endpoint list held in cap.
            ClientAttachProperties cap = new ClientAttachProperties(connectionProperties, null);
            sc = Bootstrap(credentials, connectionProperties, cap);
            if (tc.EntryEnabled) Tr.Exit(tc, "CreateConnection");
            return sc;
        }

        /// <summary>Handles attaching to a messaging engine</summary>
        /// <param name="credentials">The user id and password to use.</param>
        /// <param name="connectionProperties">The connection properties.</param>
        /// <param name="cap">ClientAttachProperties to attach with</param>
        /// <returns>An ISICoreConnection</returns>
        /// <exception cref="SIAuthenticationException">If the authentication fails on the server side</exception>
        private ISICoreConnection Attach(
            Credentials credentials,
            SICoreConnectionProperties connectionProperties,
            ClientAttachProperties cap)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Attach");
            ISICoreConnection sc = null;
            // A new connection separate from the one Bootstrap used, which Bootstrap closes before
            // calling Attach on a redirect.
            ClientSideConnection conn = new ClientSideConnection();
            TrmEndPoint endpoint = cap.AttachEndpoint;
            // Host resolution and the port conversion happen before the try, so their exceptions
            // reach the caller without the handling below.
            IPAddress ipaddress = InternetProtocol.GetIPAddress(endpoint.Host);
            IPEndPoint ipendpoint = new IPEndPoint(ipaddress, endpoint.Port);
            ConnectionProperties cp = new ConnectionProperties(
            ipendpoint, endpoint.Transport);
            ClientAttachHandler attachMe =
                new ClientAttachHandler(cap, credentials,
                                        cap.MEName, cap.Subnet);

            try
            {
                // Connect runs the handshake through attachMe; afterwards attachMe.Reply holds the
                // server's first-contact reply.
                conn.Connect(cp, attachMe, connectionProperties); // may throw an exception
                ITrmFirstContactMessage reply = attachMe.Reply;
                ITrmClientAttachReply attachReply = reply.MakeInboundTrmClientAttachReply();
                TrmReturnCode result = (TrmReturnCode)attachReply.ReturnCode;

                // Only Ok counts as success; any other return code becomes an SIResourceException
                // naming the engine and bus with the formatted failure reasons.
                if (result == TrmReturnCode.Ok)
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "Attach(): result = TrmReturnCode.OK");
                    }
                    // Only host, port and transport are written back here. On the redirect path
                    // DeserializeBootstrapReply has already set the bus, engine and subnet names
                    // on the same properties object.
                    sc = conn.CoreConnection;
                    connectionProperties.HostName = endpoint.Host;
                    connectionProperties.Port = endpoint.Port;
                    connectionProperties.Transport = endpoint.Transport;
                }
                else
                {
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "Client attach failed with " + result);
                        // The raw failure reasons are traced one per line before being formatted
                        // into the exception text.
                        IList failureList = attachReply.FailureReason;
                        IEnumerator enumer = failureList.GetEnumerator();
                        while (enumer.MoveNext())
                            Tr.Debug(tc, "Reason: " + enumer.Current);
                    }
                    throw new SIResourceException(nls_.FormatResString(
                            "MIRRORED_FAILURE_CWSIT0010",
                            new Object[] { cap.MEName, cap.BusName,
                              GetFailureMessage(attachReply.FailureReason)}));
                }
            }
            catch (SIAuthenticationException sce)
            {
                FFDCFilter.ProcessException(sce,
                    "IBM.XMS.SIB.Trm.TrmSICoreConnectionFactoryImpl.Attach",
                    TrmProbeIds.TrmSICoreConnectionFactoryImpl_Attach_1,
                    this);
                throw sce; // throw this on
            }
            catch (SIConnectionLostException sce)
            {
                // A dropped connection may hide an authentication failure the handler recorded
                // during the handshake; when present, that failure is thrown instead.
                SIAuthenticationException authException = attachMe.AuthenticationException;
                if (authException != null)
                {
                    if (tc.EventEnabled)
                        Tr.Exception(tc, authException);
                    throw authException;
                }
                // Otherwise the lost connection is traced and passed on to the caller.
                if (tc.EventEnabled)
                    Tr.Exception(tc, sce);
                throw;
            }

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "Attach(): sc = " + sc);
            }
            if (tc.EntryEnabled)
                Tr.Exit(tc, "Attach");
            return sc;
        }

        /// <summary>Handles bootstrapping into the ME system</summary>
        /// <param name="credentials">The user id and password to use.</param>
        /// <param name="connectionProperties">The connection properties.</param>
        /// <param name="cap">ClientAttachProperties to attach with</param>
        /// <returns>An ISICoreConnection</returns>
        private ISICoreConnection Bootstrap(
            Credentials credentials,
            SICoreConnectionProperties connectionProperties,
            ClientAttachProperties cap)
        {
            if (tc.EntryEnabled) Tr.Entry(tc, "Bootstrap");
            ISICoreConnection sc = null;
            // unreachableEps collects endpoints whose attempt threw, and unavailableEps those that
            // replied with another return code. Both lists appear in the error when no endpoint
            // succeeds.
            ArrayList unreachableEps = new ArrayList();
            ArrayList unavailableEps = new ArrayList();
            bool bootstrapSuccessfull = false;
            // A placeholder cast from -1. It is read only after a successful reply has overwritten
            // it.
            TrmReturnCode result = (TrmReturnCode)(-1);
            ITrmClientBootstrapReply bootstrapReply = null;
            ClientBootstrapHandler bootstrapMe = null;
            TrmEndPoint usedEp = null;
            Exception lastUnexpectedException = null;
            // One connection object serves every attempt; after the loop it belongs to the
            // endpoint that answered, and on Ok its CoreConnection is returned.
            ClientSideConnection conn = new ClientSideConnection();

            // Endpoints are tried in list order and the first Ok or Redirect stops the loop. For
            // example, if the first throws, the second replies with another code and the third
            // replies Ok, the lists hold one endpoint each and the third is used.
            foreach (TrmEndPoint ep in cap.TrmEndpoints)
            {
                try
                {
                    // Name resolution, port conversion, connect and reply decoding failures all
                    // land in the catch below, which warns, records the endpoint and moves on.
                    IPAddress ipaddress = InternetProtocol.GetIPAddress(ep.Host);
                    IPEndPoint ipendpoint = new IPEndPoint(ipaddress, ep.Port);

                    ConnectionProperties cp = new ConnectionProperties(
                        ipendpoint, ep.Transport);

                    bootstrapMe = new ClientBootstrapHandler(cap, credentials, ep.Chain);
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "Bootstrap(): Making bootstrap request to " + ipendpoint.ToString());
                    }

                    conn.Connect(cp, bootstrapMe, connectionProperties); // may throw an exception

                    ITrmFirstContactMessage reply = bootstrapMe.Reply;
                    bootstrapReply = reply.MakeInboundTrmClientBootstrapReply();
                    result = (TrmReturnCode)bootstrapReply.ReturnCode;

                    if (result == TrmReturnCode.Ok || result == TrmReturnCode.Redirect)
                    {
                        // Breaking out keeps ep, bootstrapReply, bootstrapMe and result from the
                        // successful attempt for the code after the loop.
                        usedEp = ep;
                        bootstrapSuccessfull = true;
                        break; // get out of foreach
                    }
                    else
                    {
                        Tr.Warning(tc, "MIRRORED_FAILURE_CWSIT0009",
                            new Object[] { ep.ToString(),
                             cap.BusName,
                             GetFailureMessage(bootstrapReply.FailureReason)});

                        // A reply with another return code means the endpoint was reached but
                        // refused; only a warning is logged and the next endpoint is tried.
                        unavailableEps.Add(ep);
                    }
                }
                catch (Exception e)
                {
                    Tr.Warning(tc, "BOOTSTRAP_FAILED_CWSIT0007",
                            new Object[] { ep.ToString(), e.ToString() });
                    unreachableEps.Add(ep);
                    // Only the last thrown exception is kept; it becomes the cause of the final
                    // error, and stays null if every endpoint failed by return code.
                    lastUnexpectedException = e;
                }
            }

            if (bootstrapSuccessfull)
            {
                try
                {
                    if (result == TrmReturnCode.Ok)
                    {
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "Bootstrap(): result = TrmReturnCode.OK, Staying with bootstrap messaging engine");
                        }
                        sc = conn.CoreConnection;
                        bootstrapSuccessfull = true;
                        // The engine name comes from the reply unless that is null or empty, in
                        // which case the connection's own name is used.
                        connectionProperties.MEName = (bootstrapReply.MessageEngineName == null
                                                     || bootstrapReply.MessageEngineName == "")
                                                   ? sc.MEName
                                                   : bootstrapReply.MessageEngineName;
                        connectionProperties.HostName = usedEp.Host;
                        connectionProperties.Port = usedEp.Port;
                        connectionProperties.Transport = usedEp.Transport;
                    }
                    else // result == TrmReturnCode.Redirect
                    {
                        if (tc.DebugEnabled)
                        {
                            Tr.Debug(tc, "Bootstrap(): result = TrmReturnCode.Redirect, "
                                       + "Attempt to connect to redirected messaging engine");
                        }
                        // The capability flag is read from the bootstrap connection before it is
                        // closed, because the redirect is followed over a new connection in
                        // Attach.
                        bool serverSupportsNonJavaBootstrap = conn.SupportsNonJavaBootstrap;
                        conn.Close();

                        if (serverSupportsNonJavaBootstrap)
                        {
                            // Trm is specifying our target.
                            // We will be attaching to an alternative server.
                            try
                            {
                                // cap is replaced by properties describing the redirect target,
                                // and connectionProperties is updated in place with its bus,
                                // engine, subnet, transport and target chain.
                                cap = DeserializeBootstrapReply(bootstrapReply, connectionProperties);
                            }
                            catch (Exception e)
                            {
                                // The reply should be an XMLDocument supplied by another Engine
                                // We should not encounter an exception here
                                FFDCFilter.ProcessException(e,
                                    "IBM.XMS.SIB.Trm.TrmSICoreConnectionFactoryImpl.Bootstrap",
                                    TrmProbeIds.TrmSICoreConnectionFactoryImpl_Bootstrap_1,
                                    this, bootstrapReply);

                                // Any parsing failure, including malformed XML or a missing
                                // attribute, is wrapped as SIErrorException.
                                throw new SIErrorException(e);
                            }

                            // Attach throws if the connection drops, preferring a recorded
                            // authentication error.
                            sc = Attach(credentials, connectionProperties, cap);
                        }
                        else
                        {
                            if (tc.DebugEnabled)
                            {
                                Tr.Debug(tc, "Bootstrap(): "
                                    + "Server does not support non-Java bootstrap (pre-6.0.2)");
                                Tr.Debug(tc, "Bootstrap(): "
                                    + "We cannot handle the redirect since the bootstrap reply is Java serialized data");
                            }
                            // A server without non-Java bootstrap support cannot be redirected, so
                            // the connection attempt fails with the endpoint, bus and reason in
                            // the message.
                            throw new SIException(nls_.FormatResString("MIRRORED_FAILURE_CWSIT0009",
                                new Object[] { usedEp.ToString(),
                                 cap.BusName,
                                 "Server does not support non-Java bootstrap, "
                               + "we cannot handle the redirect bootstrap response"}));
                        }
                    }
                }
                catch (SIAuthenticationException sce)
                {
                    // These handlers cover both the Ok path and the redirect path through Attach.
                    FFDCFilter.ProcessException(sce,
                    "IBM.XMS.SIB.Trm.TrmSICoreConnectionFactoryImpl.Bootstrap",
                    TrmProbeIds.TrmSICoreConnectionFactoryImpl_Bootstrap_2,
                    this);
                    throw sce; // throw this on
                }
                catch (SIConnectionLostException sce)
                {
                    // As in Attach, an authentication failure the handler recorded outranks the
                    // connection-lost error; otherwise the connection-lost error is passed on.
                    SIAuthenticationException authException = bootstrapMe.AuthenticationException;
                    if (authException != null)
                    {
                        if (tc.EventEnabled)
                            Tr.Exception(tc, authException);
                        throw authException;
                    }
                    if (tc.EventEnabled)
                        Tr.Exception(tc, sce);
                    throw;
                }
            }
            else
            {
                // Reached only when every endpoint failed, including when the endpoint list is
                // empty. Each failed endpoint is appended as a space followed by its
                // host:port:chain text.
                StringBuilder unr = new StringBuilder();
                StringBuilder una = new StringBuilder();

                foreach (TrmEndPoint unrE in unreachableEps)
                {
                    unr.Append(" ");
                    unr.Append(unrE);
                }

                foreach (TrmEndPoint unaE in unavailableEps)
                {
                    una.Append(" ");
                    una.Append(unaE);
                }

                // The formatted message lists the bus name followed by the unreachable and then
                // the unavailable endpoints, with the last unexpected exception, if any, as the
                // cause.
                throw new SIResourceException(nls_.FormatResString(
                    "NO_BOOTSTRAP_CWSIT0006",
                    new Object[] { cap.BusName, unr, una}), lastUnexpectedException);
            }

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "Bootstrap(): sc = " + sc);
            }

            if (tc.EntryEnabled)
                Tr.Exit(tc, "Bootstrap");
            return sc;
        }

        /// <summary>
        /// Reads the XML endpoint data of a redirect reply. The root element carries name, host and
        /// port attributes, and its channel children carry order and factory attributes. The
        /// ordered factory list is mapped to a transport, the results are written into resultProps,
        /// and attach properties for host:port are returned.
        /// </summary>
        private static ClientAttachProperties DeserializeBootstrapReply(ITrmClientBootstrapReply reply,
                                                                        SICoreConnectionProperties resultProps)
        {
            // Factory class names a reply's channels may list; they are compared as exact strings.
            const String OutboundFactory = @"com.ibm.ws.sib.jfapchannel.impl.WSJFapChannelFactory";
            const String LowerFactory = @"com.ibm.ws.tcp.channel.impl.WSTCPChannelFactory";
            const String MessagingFactory = @"com.ibm.ws.ssl.channel.impl.WSSSLChannelFactory";
            const String HttpFactory = @"com.ibm.ws.http.channel.outbound.impl.WSHttpOutboundChannelFactory";
            const String TunnelFactory = @"com.ibm.ws.httptunnel.channel.WSHttpTunnelOutboundChannelFactory";

            // XML Document in the Reply#EndPointData
            String xmlString = UTF.UTFToString(reply.EndPointData, 0, reply.EndPointData.Length);

            XmlTextReader xtr = null;
            try
            {
                xtr = new XmlTextReader(new StringReader(xmlString));
                // With no resolver, the reader does not fetch external resources named in the
                // document; the XmlDocument below is set up the same way.
                xtr.XmlResolver = null;
            }
            catch (ArgumentNullException e)
            {
                throw new SIErrorException(e);
            }

            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            // Malformed XML throws from Load; the exception reaches Bootstrap, which wraps it as
            // SIErrorException.
            document.Load(xtr);

            XmlNode chainNode = document.DocumentElement; // channels
            XmlNodeList channelNodeList = chainNode.SelectNodes("channel");
            // A missing attribute makes SelectSingleNode return null, so reading Value throws;
            // that is also wrapped by Bootstrap.
            String chainName = chainNode.SelectSingleNode("@name").Value;

            String serverAddress = chainNode.SelectSingleNode("@host").Value;
            // Int32.Parse throws on non-numeric or out-of-range port text.
            Int32 serverPort = Int32.Parse(chainNode.SelectSingleNode("@port").Value);

            // Build a factory list for the reply
            String xmlQuery;
            String[] factories = new String[channelNodeList.Count];
            for (Int32 i = 0; i < channelNodeList.Count; i++)
            {
                // Factories are placed by their order attribute, not their position in the
                // document. For example, three channels are looked up as order '0', '1' and '2',
                // and a missing order value throws.
                xmlQuery = "channel[@order='" + i + "']/@factory";
                factories[i] = chainNode.SelectSingleNode(xmlQuery).Value;
            }

            // Order 0 must be the outbound JFAP factory and the last must be the TCP factory;
            // otherwise Transport is set to Unknown and an error is thrown. With no channels,
            // factories[0] is out of range and throws.
            if (factories[0] != OutboundFactory
                || factories[(channelNodeList.Count - 1)] != LowerFactory)
            {
                resultProps.Transport = TransportChain.Unknown;
                throw new SIErrorException();
            }

            // Two channels [Outbound, TCP] give Tcp, and [Outbound, SSL, TCP] gives Ssl.
            if (factories[1] == LowerFactory)
            {
                resultProps.Transport = TransportChain.Tcp;
            }
            else if (factories[1] == MessagingFactory)
            {
                // The tunnelled-secure test must come before the plain tunnel test, because a
                // tunnel-plus-SSL chain also meets the tunnel condition. [Outbound, Tunnel, Http,
                // SSL, TCP] gives TunnelSsl and [Outbound, Tunnel, Http, TCP] gives Tunnel. The
                // short-circuit && keeps factories[2] and [3] from being read for shorter chains.
                resultProps.Transport = TransportChain.Ssl;
            }
            else if (factories[1] == TunnelFactory && factories[2] == HttpFactory && factories[3] == MessagingFactory)
            {
                resultProps.Transport = TransportChain.TunnelSsl;
            }
            else if (factories[1] == TunnelFactory && factories[2] == HttpFactory)
            {
                resultProps.Transport = TransportChain.Tunnel;
            }
            else
            {
                resultProps.Transport = TransportChain.Unknown;
                throw new SIErrorException();
            }

            // Get the bus name, me name and subnet from the reply 
            resultProps.BusName = reply.BusName;
            // These replace any bus, engine and subnet names the caller set, so Attach and its
            // error text use the redirect target's names.
            resultProps.MEName = reply.MessageEngineName;
            resultProps.Subnet = reply.SubnetName;

            // Built from the transport rather than the XML chain name, so the endpoint carries the
            // bootstrap chain name matching that transport.
            TrmEndPoint attachEp = new TrmEndPoint(serverAddress, serverPort, (TransportChain)resultProps.Transport);

            // resultProps itself is passed in, so the attach properties and the caller's
            // properties describe the same target.
            ClientAttachProperties capResult = new ClientAttachProperties(resultProps, attachEp);

            // Set the TargetTransport chain 
            resultProps.BootstrapParameters.TargetTransportChain = chainName;

            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "DeserializeBootstrapReply(): EndPointData (Bootstrap XML reply) = \n" + xmlString);
                Tr.Debug(tc, "DeserializeBootstrapReply(): Bootstrap reply EndPoint = " + attachEp.ToString());
                Tr.Debug(tc, "DeserializeBootstrapReply(): Bootstrap reply TargetTransportChain = " + chainName);
                Tr.Debug(tc, "DeserializeBootstrapReply(): Bootstrap reply BusName = " + capResult.BusName);
                Tr.Debug(tc, "DeserializeBootstrapReply(): Bootstrap reply MEName = " + capResult.MEName);
                Tr.Debug(tc, "DeserializeBootstrapReply(): Bootstrap reply Subnet = " + capResult.Subnet);
            }
            if (xtr != null)
            {
                xtr.Close();
            }
            return capResult;
        }

    } // TrmSICoreConnectionFactoryImpl class
}
