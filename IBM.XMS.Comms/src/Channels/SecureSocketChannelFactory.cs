/*
 * Builds plain-looking client sockets through SocketFactory's secure variant and wraps each
 * connected one in a SecureSocketChannel. CreateChannel passes the stored target to
 * MakeSecureSocket, which checks the target, creates a socket of the target host's address family,
 * optionally binds it to a local host and port or port range parsed from localAddress, and then
 * connects to target.host. Any failure after creation disposes the socket before the exception
 * leaves, so a caller only receives a socket that reports Connected. The target's property table
 * goes both to SocketFactory and to the channel, which uses it again when it restarts.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Security;
using IBM.XMS.Util;

namespace IBM.XMS.Comms.Channels
{
  /// <summary>
  /// Secure SocketChannelFactory that returns SecureSocketChannels
  /// </summary>
  /// <remarks>
  /// Implements ChannelFactory interface
  /// </remarks>
  internal class SecureSocketChannelFactory : ChannelFactory
  {
    #region Local variables
    private ConnectionTarget target;
    /// <summary>
    /// Optional local bind spec in the form host(min,max); null means the socket is not bound
    /// before connecting.
    /// </summary>
    private string localAddress;

    /// <summary>
    /// Trace for the class.
    /// </summary>
    private static readonly TraceComponent tc = Tr.Register(typeof(SecureSocketChannelFactory),
                                                "XmsComms", "IBM.XMS.NLS.CWSICMessages");
    #endregion

    #region Constructor
    /// <summary>
    /// Create new SocketChannelFactory
    /// </summary>
    /// <param name="target">
    /// target to which connection will be made
    /// </param>
    public SecureSocketChannelFactory(ConnectionTarget target)
    {
      // localAddress stays null here, so MakeSecureSocket skips the local bind entirely.
      this.target = target;
    }

    /// <summary>
    /// Create new SocketChannelFactory
    /// </summary>
    /// <param name="target">
    /// target to which connection will be made
    /// </param>
    /// <param name="localAddress">
    /// Local address from which the connection should come
    /// </param>
    public SecureSocketChannelFactory(ConnectionTarget target, String localAddress)
    {
      this.target = target;
      this.localAddress = localAddress;
    }
    #endregion

    #region ChannelFactory methods

    /// <see cref="IBM.XMS.Comms.Channels.ChannelFactory.CreateChannel">
    /// See IBM.XMS.Comms.Channels.SocketChannelFactory.CreateChannel</see>
    public override IChannel CreateChannel()
    {
      ISocket s = MakeSecureSocket(target);
      // The SecureSocketChannel constructor rejects a socket whose IsSecure is false with an
      // ArgumentException.
      return new SecureSocketChannel( s, target.xmsCommsProps );
    }

    /// <summary>
    /// Make a Secure (SSL) socket, using the SocketFactory.
    /// </summary>
    /// <returns>
    /// A <i>SocketWrapper</i> that contains the Socket.
    /// </returns>
    /// <param name='target'>
    /// ConnectionTarget instance
    /// </param>
    /// <exception cref="System.ArgumentNullException">
    /// if the target is null
    /// </exception>
    internal ISocket MakeSecureSocket(ConnectionTarget target)
    {
      // Checked first because target.host and target.xmsCommsProps are read below.
      if (target == null)
      {
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "Connect() : target is null!");
        }
        throw new System.ArgumentNullException("target");
      }

      if (tc.DebugEnabled) Tr.Debug(tc, "Connect() : Establishing socket connection to " + target.ToString());
      // Using the target host's address family keeps the socket, the local bind address and the
      // connect endpoint in the same family.
      ISocket socket = SocketFactory.CreateSecureSocket(target.host.AddressFamily,
                                                        SocketType.Stream,
                                                        ProtocolType.Tcp,
                                                        target.xmsCommsProps);
      // Everything that can fail after the socket exists runs inside this try, so the socket is
      // disposed on every failure path.
      try
      {
        if (localAddress != null)
        {
            string laddr;
            int lportmin = 0;
            int lportmax = 0;
            // Splitting on the three characters gives, for "hostA(5000,5010)", the parts "hostA",
            // "5000", "5010" and ""; "hostA(5000)" yields no third number, so lportmax stays 0;
            // plain "hostA" yields one part and port 0.
            string[] sArray = localAddress.Split('(', ',', ')');
            IPAddress ipaddr = null;
            int port = 0;
            laddr = sArray.GetValue(0).ToString().Trim();
            if (sArray.Length > 1)
            {
                // Blank parts are skipped, so "hostA(,5010)" leaves lportmin at 0; a non-numeric
                // part makes Int32.Parse throw, which reaches the general catch and disposes the
                // socket.
                if (sArray.GetValue(1).ToString().Trim() != "")
                {
                    lportmin = Int32.Parse(sArray.GetValue(1).ToString());
                }
            }
            if (sArray.Length > 2)
            {
                if (sArray.GetValue(2).ToString().Trim() != "")
                {
                    lportmax = Int32.Parse(sArray.GetValue(2).ToString());
                }
            }
            IPHostEntry hostEntry = new IPHostEntry();
            hostEntry = Dns.GetHostEntry(laddr);
            // The last address with the target's family wins; if none matches, ipaddr stays null.
            for (int i = 0; i < hostEntry.AddressList.Length; i++)
            {
                if (hostEntry.AddressList[i].AddressFamily == target.host.AddressFamily)
                {
                    ipaddr =  hostEntry.AddressList[i];
                }
            }
            // Port choice: the minimum if given, otherwise the maximum, otherwise 0, which lets
            // the system pick a free local port.
            if (lportmin > 0)
            {
                port = lportmin;
            }
            else if (lportmax > 0)
            {
                port = lportmax;
            }
            // A range is scanned only when both ends are positive: "hostA(5000,5002)" tries 5000,
            // 5001, 5002 in turn and stops at the first successful bind. If the minimum is above
            // the maximum the loop body never runs and the socket is left unbound.
            if (lportmax > 0 && lportmin > 0)
            {
                while (port <= lportmax)
                {
                    try
                    {
                        socket.Bind(new IPEndPoint(ipaddr, port));
                        break;
                    }
                    catch (Exception ex)
                    {
                        port += 1;
                        if (port > lportmax)
                        {
                            // Once the range is used up the last bind failure propagates, and the
                            // outer catch disposes the socket.
                            throw ex;
                        }
                    }
                }
            }
            else
            {
                socket.Bind(new IPEndPoint(ipaddr, port));
            }
        }
        // Connects whether or not a local bind took place.
        socket.Connect(target.host);
      }
      catch (SecurityException se)
      {
        // Only SecurityException is recorded through FFDCFilter; any other exception is just
        // disposed of and rethrown.
        FFDCFilter.ProcessException(se,
                                    "IBM.XMS.Comms.Channels.SecureSocketChannelFactory" +
                                    ".MakeSecureSocket",
                                    "XMS_COMMS_12", this);
        socket.Dispose();
        throw se;
      }
      catch (Exception)
      {
        socket.Dispose();
        throw;
      }

      // Connect can return without throwing, so the connected state is checked before the socket
      // is handed out.
      if (!socket.Connected)
      {
        socket.Dispose();
        throw new Exception("Server not found.");
      }
      return socket;
    }

    #endregion
  }
}
