using System;
using System.Net;
using System.Net.Sockets;

namespace IBM.XMS.Util
{
    /// <summary>
    /// Resolves host names to addresses.
    /// </summary>
    public sealed class InternetProtocol
    {
        private InternetProtocol()
        {
        }

        /// <summary>
        /// The address of a host name or of an address literal; an IPv4 address is preferred
        /// where the name has several. Throws (SocketException, ArgumentException) when the name
        /// cannot be resolved.
        /// </summary>
        public static IPAddress GetIPAddress(string host)
        {
            IPAddress address;
            if (IPAddress.TryParse(host, out address))
            {
                return address;
            }
            IPAddress[] all = Dns.GetHostAddresses(host);
            foreach (IPAddress a in all)
            {
                if (a.AddressFamily == AddressFamily.InterNetwork)
                {
                    return a;
                }
            }
            if (all.Length == 0)
            {
                throw new SocketException((int)SocketError.HostNotFound);
            }
            return all[0];
        }
    }
}
