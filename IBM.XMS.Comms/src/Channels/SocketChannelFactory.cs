/*
 * Creates connected TCP sockets through SocketFactory and wraps each one in a SocketBasedChannel.
 * CreateChannel calls MakeSocket with the stored target; MakeSocket rejects a null target, creates
 * a socket of the target host's address family, optionally binds it to a local host and port or
 * port range taken from localAddress, and connects to target.host. Each failure path disposes the
 * socket before rethrowing, and a socket that is not Connected after Connect is disposed and
 * replaced by an exception. SecurityException and unexpected exceptions are recorded through
 * FFDCFilter, while SocketException is rethrown without being recorded.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Security;
using IBM.XMS.Util;

namespace IBM.XMS.Comms.Channels
{
  /// <summary>
  /// Standard SocketChannelFactory that returns SocketChannels
  /// </summary>
  /// <remarks>
  /// Implements ChannelFactory interface
  /// </remarks>
  internal class SocketChannelFactory : ChannelFactory
  {
    #region Local variables
    private ConnectionTarget target;
    /// <summary>
    /// Optional local bind spec written as host(min,max); when null no bind is attempted.
    /// </summary>
    private string localAddress;

    /// <summary>
    /// Trace for the class.
    /// </summary>
    private static readonly TraceComponent tc = Tr.Register(typeof(SocketChannelFactory), "XmsComms", "IBM.XMS.NLS.CWSICMessages");
    #endregion

    #region Constructor
    /// <summary>
    /// Create new SocketChannelFactory
    /// </summary>
    /// <param name="target">
    /// target to which connection will be made
    /// </param>
    public SocketChannelFactory(ConnectionTarget target)
    {
      // Without a local address the socket connects from whatever local endpoint the system
      // assigns.
      this.target = target;
    }

    /// <summary>
    /// Create new SocketChannelFactory
    /// </summary>
    /// <param name="target">
    /// target to which connection will be made
    /// </param>
    /// <param name="localAddress">
    /// Local address to be used when opening socket
    /// </param>
    public SocketChannelFactory(ConnectionTarget target, String localAddress)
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
      // MakeSocket either returns a connected socket or throws, so the channel is never built
      // around an unconnected socket.
      ISocket s = MakeSocket(target);
      return new SocketBasedChannel(s);
    }

    /// <summary>
    /// Make a Socket, using the SocketFactory.
    /// </summary>
    /// <returns>
    /// A SocketWrapper that contains the Socket.
    /// </returns>
    /// <param name='target'>
    /// ConnectionTarget instance
    /// </param>
    /// <exception cref="System.ArgumentNullException">
    /// if the target is null
    /// </exception>
    private ISocket MakeSocket(ConnectionTarget target)
    {
      // Rejected before any use, since target.host is read right after.
      if (target == null)
      {
        if (tc.DebugEnabled)
        {
          Tr.Debug(tc, "Connect() : target is null!");
        }
        throw new System.ArgumentNullException("target");
      }

      if (tc.DebugEnabled) Tr.Debug(tc, "Connect() : Establishing socket connection to " + target.ToString());
      // The remote host's address family decides the socket family, and the local bind address
      // below is filtered to match it.
      ISocket socket = SocketFactory.CreateSocket(target.host.AddressFamily,
                                                  SocketType.Stream,
                                                  ProtocolType.Tcp);
      // The try covers binding and connecting so the socket is disposed whenever either fails.
      try
      {
        if (localAddress != null)
        {
            string laddr;
            int lportmin=0;
            int lportmax=0;
            // Example: "hostA(6000,6003)" splits into "hostA", "6000", "6003" and "";
            // "hostA(6000)" gives only a minimum, and "hostA" alone gives neither, which leads to
            // port 0.
            string[] sArray = localAddress.Split('(', ',', ')');
            IPAddress ipaddr = null;
            int port = 0;
            laddr = sArray.GetValue(0).ToString().Trim();
            if (sArray.Length > 1)
            {
                // Empty parts are left as 0; text that is not a number makes Int32.Parse throw,
                // which the final catch records and turns into socket disposal.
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
            // Keeps the last resolved local address of the same family as the target; if none
            // matches, ipaddr remains null.
            for(int i=0; i < hostEntry.AddressList.Length; i++)
            {
                if (hostEntry.AddressList[i].AddressFamily == target.host.AddressFamily)
                {
                    ipaddr =  hostEntry.AddressList[i];
                }
            }
            // Single-port choice: minimum first, then maximum, else 0 so the system chooses the
            // local port.
            if (lportmin > 0)
            {
                port = lportmin;
            }
            else if (lportmax > 0)
            {
                port = lportmax;

            }
            // With both ends set, ports are tried upward: "hostA(6000,6003)" binds the first free
            // port of 6000 to 6003. A minimum above the maximum skips the loop, leaving the socket
            // unbound.
            if (lportmax > 0 && lportmin > 0)
            {
                while (port <= lportmax)
                {
                    try
                    {
                        socket.Bind (new IPEndPoint(ipaddr, port));
                        break;
                    }
                    catch (Exception ex)
                    {
                        port += 1;
                        if (port > lportmax)
                        {
                            // The range is exhausted, so the last bind error is passed to the
                            // outer handlers.
                            throw ex;
                        }
                    }
                }
            }
            else
            {
                socket.Bind (new IPEndPoint(ipaddr, port));
            }
        }
        // The remote connect happens after the optional bind, because a socket must be bound
        // before it connects for the local endpoint to take effect.
        socket.Connect(target.host);
      }
      catch (System.Net.Sockets.SocketException se)
      {
        // Socket errors, including a failed bind or connect, are disposed and rethrown without an
        // FFDC record.
        socket.Dispose();
        throw se;
      }
      catch (SecurityException se)
      {
        // SecurityException gets its own FFDC probe id, distinct from the one used for other
        // exceptions.
        FFDCFilter.ProcessException(se,
                                    "IBM.XMS.Comms.Channels.SocketChannelFactory" +
                                    ".MakeSocket",
                                    "XMS_COMMS_9", this);
        socket.Dispose();
        throw se;
      }
      // .NetException .NetException not sure what else to do except throw it.
      catch (Exception e)
      {
        FFDCFilter.ProcessException(e,
                                               "IBM.XMS.Comms.Channels.SocketChannelFactory" +
                                               ".MakeSocket",
                                               "XMS_COMMS_10", this);
        socket.Dispose();
        throw e;
      }

      // A Connect that returns without an exception is still checked, and an unconnected socket is
      // disposed rather than returned.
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
