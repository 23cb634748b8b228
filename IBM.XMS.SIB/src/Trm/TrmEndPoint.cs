/*
 * Holds where to reach a messaging engine: a host, a port kept as text and a bootstrap chain name,
 * plus the transport worked out from that chain. The endpoint can be built from separate parts,
 * from one "host:port:chain" text (an IPv6 host goes in square brackets), or from a TransportChain
 * value. Each constructor ends in one of the two SetFields overloads, which trims the parts, fills
 * in defaults for empty ones and derives the transport. The port is converted to a number only
 * when Port or Equals reads it. ToString puts the brackets back on a host that contains a colon,
 * so its output has the form the string constructor parses.
 */
using System;

using IBM.XMS.Comms;

namespace IBM.XMS.SIB.Trm
{
    /// <summary>
    /// A host, port and bootstrap transport chain describing where to reach a messaging engine.
    /// </summary>
    internal class TrmEndPoint
    {
        /// <summary>
        /// Stored as trimmed text; Port converts it on every read, so a non-numeric value is kept
        /// here and fails only when read.
        /// </summary>
        private String host;
        private String port;
        /// <summary>
        /// Always one of the defaulted, trimmed chain names; transportChain is derived from it in
        /// SetFields.
        /// </summary>
        private String chain;

        /// <summary>Trims the parts, applies defaults and works out the transport.</summary>
        private void SetFields(String host, String port, String chain)
        {
            // Trimming happens before the empty checks, so a part made only of spaces also falls
            // back to its default below.
            if (host != null)
            {
                host = host.Trim();
            }
            if (port != null)
            {
                port = port.Trim();
            }
            if (chain != null)
            {
                chain = chain.Trim();
            }

            // Defaults follow: an endpoint given no parts becomes
            // localhost:7276:BootstrapBasicMessaging.
            if (host == null || host == "")
            {
                host = TrmConstants.PROVIDER_ENDPOINTS_LOCALHOST;
            }
            if (port == null || port == "")
            {
                port = TrmConstants.PROVIDER_ENDPOINTS_PORT;
            }
            if (chain == null || chain == "")
            {
                chain = TrmConstants.PROVIDER_ENDPOINTS_TRANSPORT_CHAIN;
            }

            this.host = host;
            this.port = port;
            this.chain = chain;

            // Matching is exact and case-sensitive against the four bootstrap chain names. Any
            // other chain name leaves transportChain as it was, which on a new object is Tcp from
            // the field initializer.
            if (chain == TrmConstants.BOOTSTRAP_TRANSPORT_CHAIN_BASIC)
            {
                transportChain = TransportChain.Tcp;
            }
            else if (chain == TrmConstants.BOOTSTRAP_TRANSPORT_CHAIN_SECURE)
            {
                transportChain = TransportChain.Ssl;
            }
            else if (chain == TrmConstants.BOOTSTRAP_TRANSPORT_CHAIN_TUNNELED)
            {
                transportChain = TransportChain.Tunnel;
            }
            else if (chain == TrmConstants.BOOTSTRAP_TRANSPORT_CHAIN_TUNNELED_SECURE)
            {
                transportChain = TransportChain.TunnelSsl;
            }
        }

        /// <summary>Maps the transport to its bootstrap chain name and sets the fields.</summary>
        private void SetFields(String host, String port, TransportChain transportChain)
        {
            // A TransportChain outside the four cases leaves chainName null, and the string
            // overload then replaces it with the basic chain. For example, Unknown becomes
            // BootstrapBasicMessaging with transport Tcp.
            String chainName = null;
            switch (transportChain)
            {
                case TransportChain.Tcp:
                    chainName = TrmConstants.BOOTSTRAP_TRANSPORT_CHAIN_BASIC;
                    break;
                case TransportChain.Ssl:
                    chainName = TrmConstants.BOOTSTRAP_TRANSPORT_CHAIN_SECURE;
                    break;
                case TransportChain.Tunnel:
                    chainName = TrmConstants.BOOTSTRAP_TRANSPORT_CHAIN_TUNNELED;
                    break;
                case TransportChain.TunnelSsl:
                    chainName = TrmConstants.BOOTSTRAP_TRANSPORT_CHAIN_TUNNELED_SECURE;
                    break;
            }
            SetFields(host, port, chainName);
        }

        /// <summary>
        /// The initializer runs before any constructor body, so Tcp is the value when SetFields
        /// recognises no chain name.
        /// </summary>
        private TransportChain transportChain = TransportChain.Tcp;

        internal TrmEndPoint(String host, String port, String chain)
        {
            SetFields(host, port, chain);
        }

        internal TrmEndPoint(String host, int port, String chain)
        {
            // The int port is turned into decimal text, for example 7276 becomes "7276".
            SetFields(host, Convert.ToString(port), chain);
        }

        /// <summary>Parses an endpoint of the form host:port:chain or [ipv6]:port:chain.</summary>
        /// <param name="ep">The endpoint text.</param>
        internal TrmEndPoint(String ep)
        {
            // A null or blank text yields the all-default endpoint, the same as the parameterless
            // constructor.
            if (ep == null || ep.Trim() == "")
            {
                SetFields(null, null, null);
                return;
            }

            ep = ep.Trim();

            String epHost;
            String epPort;
            String epChain;

            // Any bracket selects the IPv6 form. The text must then start with "[" and contain
            // exactly one "[" and one "]", otherwise an ArgumentException is thrown.
            if (ep.IndexOf("[") != -1 || ep.IndexOf("]") != -1)
            {
                // IPv6 address enclosed in brackets
                if (!ep.StartsWith("[")
                    || ep.IndexOf("]") == -1
                    || ep.IndexOf("[") != ep.LastIndexOf("[")
                    || ep.IndexOf("]") != ep.LastIndexOf("]"))
                {
                    throw new ArgumentException("Invalid IPv6 endpoint. Endpoint = " + ep);
                }

                int closeBracket = ep.IndexOf("]");
                // The host is the text between the brackets, for example "[::1]:7276" gives "::1".
                epHost = ep.Substring(1, closeBracket - 1);

                String remainder = "";
                if (ep.Length > closeBracket + 1)
                {
                    remainder = ep.Substring(closeBracket + 1).Trim();
                }

                if (remainder.Length > 0)
                {
                    // After the closing bracket only ":" may follow, so "[::1]7276" is rejected.
                    if (!remainder.StartsWith(":"))
                    {
                        throw new ArgumentException("Invalid IPv6 endpoint. Endpoint = " + ep);
                    }
                    remainder = remainder.Substring(1);

                    // For "[::1]:7276:BootstrapSecureMessaging" this gives port "7276" and chain
                    // "BootstrapSecureMessaging". A bare "[::1]:" gives one empty part, which
                    // becomes the default port.
                    String[] parts = remainder.Split(new char[] { ':' });
                    if (parts.Length > 2)
                    {
                        throw new ArgumentException("Invalid IPv6 endpoint. Endpoint = " + ep);
                    }
                    epPort = parts[0];
                    epChain = (parts.Length > 1) ? parts[1] : null;
                }
                else
                {
                    epPort = null;
                    epChain = null;
                }
            }
            else
            {
                // Without brackets the text is split on every colon. "host:7276" leaves the chain
                // null, so it gets the default, and four or more parts are rejected.
                String[] parts = ep.Split(new char[] { ':' });
                if (parts.Length > 3)
                {
                    throw new ArgumentException("Invalid endpoint. Endpoint = " + ep);
                }
                epHost = parts[0];
                epPort = (parts.Length > 1) ? parts[1] : null;
                epChain = (parts.Length > 2) ? parts[2] : null;
            }

            SetFields(epHost, epPort, epChain);
        }

        internal TrmEndPoint(String host, String port) : this(host, port, null)
        {
        }

        internal TrmEndPoint(String host, int port) : this(host, port, null)
        {
        }

        /// <summary>
        /// Delegates to the string constructor with "", which takes the blank branch and applies
        /// every default.
        /// </summary>
        internal TrmEndPoint() : this("")
        {
        }

        internal TrmEndPoint(String host, String port, TransportChain transportChain)
        {
            SetFields(host, port, transportChain);
        }

        internal TrmEndPoint(String host, int port, TransportChain transportChain)
        {
            SetFields(host, Convert.ToString(port), transportChain);
        }

        internal String Host
        {
            get { return host; }
        }

        internal int Port
        {
            // Convert.ToInt32 runs on each read and throws FormatException for non-numeric text or
            // OverflowException beyond the int range.
            get { return Convert.ToInt32(port); }
        }

        internal String Chain
        {
            get { return chain; }
        }

        internal TransportChain Transport
        {
            get { return transportChain; }
        }

        /// <summary>
        /// Hashes host and chain, which Equals compares as text; the port is left out so that
        /// port texts equal as numbers share a hash and a non-numeric port does not throw here.
        /// </summary>
        public override int GetHashCode()
        {
            return host.GetHashCode() ^ chain.GetHashCode();
        }

        public override bool Equals(Object o)
        {
            if (!(o is TrmEndPoint))
            {
                return false;
            }
            TrmEndPoint other = (TrmEndPoint)o;
            // Host and chain are compared as exact text, the port as a number, so "07276" and
            // "7276" are equal. Reading other.Port can throw if either port is not numeric.
            return host == other.Host
                && Convert.ToInt32(port) == other.Port
                && chain == other.Chain;
        }

        public override String ToString()
        {
            String result = "";
            // A host that contains a colon is written in brackets so the string constructor reads
            // it as an IPv6 host again.
            if (host.IndexOf(":") == -1)
            {
                result += host;
            }
            else
            {
                result = result + "[" + host + "]";
            }
            result = result + ":" + port + ":" + chain;
            return result;
        }
    }
}
