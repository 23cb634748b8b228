using System;
using IBM.XMS.Util;

namespace IBM.XMS.Impl
{
    /// <summary>
    /// Utility class to handle the SIB provider endpoints in WPM.
    /// The list of endpoints is a comma-separated list of endpoints as eg
    /// "host:port:chain", or "[hostIPv6]:port:chain".
    /// </summary>
    internal class WpmEndpoint
    {
        // ----------------------------------------------------------------------
        // Private Data
        // ----------------------------------------------------------------------

        private string host;
        /// <summary>
        /// Port is stored as a string, already checked to parse into 0..65535.
        /// </summary>
        private string port;
        private string chain;


        // ----------------------------------------------------------------------
        // Constructors
        // ----------------------------------------------------------------------
        private void SetFields(string host, string port, string chain)
        {
            if (host != null)
                host = host.Trim();
            if (port != null)
                port = port.Trim();
            if (chain != null)
                chain = chain.Trim();

            // Empty or whitespace-only parts fall back to localhost, 7276 and the basic bootstrap
            // chain.
            if (host == null || host.Equals(""))
                host = "localhost";
            if (port == null || port.Equals(""))
                port = Convert.ToString(7276);
            if (chain == null || chain.Equals(""))
                chain = SIBProperties.WPM_BOOTSTRAP_TRANSPORT_CHAIN_DEFAULT;

            // Validation runs after defaults are filled in, so empty parts can never fail it.
            if (!IsValidHostname(host))
                throw XMSErrUtil.NewException(
                    typeof(XMSException),
                    "INVALID_VALUE_CWSIA0261",
                    new Object[] { "host name", host },
                    null, this);

            if (!IsValidPortNumber(port))
                throw XMSErrUtil.NewException(
                    typeof(XMSException),
                    "INVALID_VALUE_CWSIA0261",
                    new Object[] { "port number", port },
                    null, this);

            if (!IsValidChain(chain))
                throw XMSErrUtil.NewException(
                    typeof(XMSException),
                    "INVALID_VALUE_CWSIA0261",
                    new Object[] { "bootstrap chain", chain },
                    null, this);

            // Fields are assigned only after all three checks pass, so a throwing constructor
            // never leaves a half-filled endpoint.
            this.host = host;
            this.port = port;
            this.chain = chain;
        }

        internal WpmEndpoint(string host, string port, string chain)
        {
            SetFields(host, port, chain);
        }
        internal WpmEndpoint(string host, int port, string chain)
        {
            SetFields(host, Convert.ToString(port), chain);
        }

        /// <summary>
        /// Create a WpmEndpoint object from a string. Uses the default
        /// endpoint values if input is null or ""
        /// </summary>
        /// <param name="ep"></param>
        internal WpmEndpoint(string ep)
        {
            // SIB0166 - IPv6 Support:  Parse to account for IPv6 bracket syntax bug.
            // Eg. [::1]:7276:BootstrapBasicMessaging or 203.0.113.4:7276:BootstrapBasicMessaging.
            // Find the host name/address, then if there's a colon, take what's left
            // to the right, split it into components.
            //
            // Presumably, if there's no colon, we've already got defaults.

            // Have to take into account leading / trailing white space
            if (ep != null)
                ep = ep.Trim();

            if (ep == null || ep.Equals(""))
            {
                SetFields(null, null, null);
                return;
            }
            string host;
            string port = null;
            string chain = null;
            string[] parts;

            // A bracket anywhere selects IPv6 parsing; the host must open with "[" and contain
            // exactly one "[" and one "]".
            if (ep.IndexOf("[") != -1 || ep.IndexOf("]") != -1)
            {
                if ((ep.StartsWith("[") != true) ||
                    (ep.IndexOf("]") == -1) ||
                    (ep.IndexOf("[") != ep.LastIndexOf("[")) ||
                    (ep.IndexOf("]") != ep.LastIndexOf("]")))
                    throw XMSErrUtil.NewException( typeof(XMSException),
                                                   "INVALID_VALUE_CWSIA0261",
                                                   new Object[] { "IPv6 host name", ep},
                                                   null, this);

                // For "[::1]:7276:BootstrapBasicMessaging" the host is "::1"; colons inside the
                // brackets are not split.
                host = ep.Substring(1, ep.IndexOf("]") - 1);
                string tail = "";

                if (ep.Length > (ep.IndexOf("]") + 1))
                    tail = ep.Substring(ep.IndexOf("]") + 1).Trim();

                if (tail.Length > 0)
                {
                    // Text after "]" must start with ":", so "[::1]x" throws while "[::1]" alone
                    // uses the default port and chain.
                    if (tail.StartsWith(":") != true)
                        throw XMSErrUtil.NewException(
                            typeof(XMSException),
                            "INVALID_VALUE_CWSIA0261",
                            new Object[] { "IPv6 endpoints", ep },
                            null, this);

                    tail = tail.Substring(1);
                    parts = tail.Split(new Char[] { ':' });
                    // At most port and chain may follow the host; "[::1]:1:c:d" throws.
                    if (parts.Length > 2)
                        throw XMSErrUtil.NewException( typeof(XMSException),
                                                        "INVALID_VALUE_CWSIA0261",
                                                        new Object[] { "IPv6 endpoints", ep },
                                                       null, this);

                    port = parts[0];
                    chain = (parts.Length > 1 ? parts[1] : null);
                }
                else
                {
                    port = null;
                    chain = null;
                }
            }
            else
            {
                // No brackets, do what we used to do.
                parts = ep.Split(new Char[] { ':' });
                // Without brackets, a bare IPv6 address such as "::1" splits into three empty
                // parts and falls back to the defaults, while "1::2::3" has more than three parts
                // and throws.
                if (parts.Length > 3)
                    throw XMSErrUtil.NewException( typeof(XMSException),
                                                   "INVALID_VALUE_CWSIA0261",
                                                   new Object[] { "Endpoints", ep },
                                                   null, this);
                host = parts[0];
                port = (parts.Length > 1 ? parts[1] : null);
                chain = (parts.Length > 2 ? parts[2] : null);
            }

            // Fields are trimmed and defaulted in SetFields, so "h: 80 :" becomes host h, port 80,
            // and the default chain.
            SetFields(host, port, chain);
         }


        internal WpmEndpoint(string host, string port)
            : this(host, port, null)
        {
        }

        internal WpmEndpoint(string host, int port)
            : this(host, port, null)
        {
        }

        /// <summary>
        /// Gives the all-defaults endpoint localhost:7276:BootstrapBasicMessaging.
        /// </summary>
        internal WpmEndpoint()
            : this("")
        {
        }


        // ----------------------------------------------------------------------
        // Public Methods
        // ----------------------------------------------------------------------

        internal string Host
        {
            get { return host; }
        }
        internal string Port
        {
            get { return port; }
        }

        internal string Chain
        {
            get { return chain; }
        }

        /// <summary>
        /// Returns a hash value for comparing WPM endpoints objects
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Hashing the ToString form keeps the hash consistent with Equals, which compares the
            // same three fields.
            return ToString().GetHashCode();
        }

        /// <summary>
        /// Returns whether two objects are equal or not
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public override Boolean Equals(Object o)
        {
            if (!(o is WpmEndpoint))
                return false;
            WpmEndpoint eps = (WpmEndpoint)o;
            return (host.Equals(eps.Host) &&
                    port.Equals(eps.Port) &&
                    chain.Equals(eps.Chain));
        }

        /// <summary>
        /// Converts between a provider endpoint object and string
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            String ret = "";
            if (host != null)
            {
                // Add square brackets whena an IPv6 address to avoid parsing problems
                if (host.IndexOf(":") == -1)
                    ret += host;
                else
                    ret = ret + "[" + host + "]";
            }
            ret = ret + ":" + port + ":" + chain;
            return ret;
        }



        /// <summary>
        /// Validates that a string can be resolved to a network address.
        /// </summary>	
        private static Boolean IsValidHostname(string input) {
            try
            {
                // Validity means resolvable, so this may perform a name lookup and can be slow or
                // depend on the network.
                InternetProtocol.GetIPAddress(input);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static Boolean IsValidPortNumber(string input)
        {
            try
            {
                int i = Convert.ToInt32(input);
                // Zero is accepted; leading or trailing spaces are removed before this check.
                return (i >= 0 && i <= 65535);
            }
            catch
            {
                return false;
            }
        }

        private static Boolean IsValidChain(string input) {
            // Only the four bootstrap chain names pass, compared exactly and case-sensitively.
            return ( (SIBProperties.WPM_BOOTSTRAP_TRANSPORT_CHAIN_BASIC == input)  ||
                     (SIBProperties.WPM_BOOTSTRAP_TRANSPORT_CHAIN_SECURE == input) ||
                     (SIBProperties.WPM_BOOTSTRAP_TRANSPORT_CHAIN_TUNNELED == input) ||
                     (SIBProperties.WPM_BOOTSTRAP_TRANSPORT_CHAIN_TUNNELED_SECURE == input));
        }
    }
}
