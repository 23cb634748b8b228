using System;

namespace IBM.XMS.Core
{
  /// <summary>
  /// A generic interface which defines the behaviors of components which take part in 
  /// the handshake process at the clients core. A specific requirement is on components which must synchronise 
  /// and so share data during the core handshake. A typical use case is: (i) connect using a non-persistent 
  /// datagram (which is transport independant) style protocol with pings to identify the destinations (and their
  /// transports) available for use (ii) connect using a persistent stream comms (which is transport dependant)
  /// style delivery mechanism. In this scenario one needs to identify the essential parameters (e.g. host, port,
  /// etc) to create the persistent stream from information retrieved from the non-persistent datagram.
  /// </summary>
  public interface ICompHandshake
  {
    /// <summary>
    /// Indicates to the component that it should take part in the handshake process 
    /// to agree on one or more common formats. It can either participate by returning 
    /// data, or it can do nothing, or it can terminate the connection attempt. 
    /// </summary>
    ///
    /// <param name="connection">Semi constrained connection reference to another format which needs to progress the handshake within with.</param>
    ///
    /// <param name="productVersion">The version of this product which originates the handshake request.</param>
    ///
    /// <returns>
    /// Boolean which is returned so as to indicate to the core handshake that we should commence a Core Handshake procedure. If true
    /// then the core handshake will be invoked, if false then the core handshake shouldnt be invoked.
    /// </returns>
    bool CompStartHandshake(ICommsConnection connection, int productVersion);

    /// <summary>
    /// A component which wishes to participate in the handshake only, is able to register itself with the Handshake core 
    /// object thereby receiving notifications for specific handshake sequences. Once it has completed its "tasks"
    /// as well as wishes ot tidy-up it should inform the core handshake class so as the core handshake can terminate.
    /// </summary>
    /// <param name="connection">The connection taking part in the handshake</param>
    void CompClose(ICommsConnection connection);
    /// <summary>
    /// Returns a bool whose meaning is not defined in this interface.
    /// </summary>
    bool CompData(ICommsConnection connection, int productVersion, byte[] data);
    byte[] CompHandshakeData(ICommsConnection connection, int productVersion, byte[] data);
    /// <summary>
    /// packetId lets a component tell requests apart on one connection; the data passed and
    /// returned is opaque here.
    /// </summary>
    byte[] CompRequest(ICommsConnection conn, int productVersion, int packetId, byte[] data);
  }
}
