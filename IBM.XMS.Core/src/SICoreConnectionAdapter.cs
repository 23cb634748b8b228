using System;

using IBM.XMS.Util;

namespace IBM.XMS.Core
{
  /// <summary>
  /// Minimal implementation of the ISICoreConnectionListener 
  /// interface that does nothing with any of the callbacks.
  /// 
  /// SICoreConnectionAdapter will be used by XMS.NET when isntalling listeners on 
  /// the core layer through the functions provided in the IDestinationSession and
  /// IConsumerSession interfaces. 
  /// Users implementing ISICoreConnectionListener will need to register their 
  /// listener as described by the XMS Server Extensions interface.
  /// </summary>
  public abstract class SICoreConnectionAdapter: ISICoreConnectionListener 
  {
    //--------------------------------------------------------------------
    // Method: AsynchronousException
    //--------------------------------------------------------------------
    /// <summary>
    /// Callback to indicate that an asynchronous thread has encountered
    /// an exception
    /// </summary>
    /// <param name="consumer">The consumer session for which the exception has been received</param>
    /// <param name="exception">The exception that caused this callback</param>
    //--------------------------------------------------------------------
    public virtual void AsynchronousException(IConsumerSession consumer, 
      System.Exception exception)
    {}

    //--------------------------------------------------------------------
    // MeQuiescing
    //--------------------------------------------------------------------
    /// <summary>
    /// <para>Informs the listener that the core connection is
    /// requesting the close of the ME for a restart.
    /// Alternatively, the MessageProcessor might 
    /// be requesting Quiesce of the ME for system shutdown</para>
    /// </summary>
    /// <param name="conn">The notifying connection</param>
    //--------------------------------------------------------------------
    public virtual void MeQuiescing(ISICoreConnection conn)
    {}

    //--------------------------------------------------------------------------
    // CommsFailure
    //--------------------------------------------------------------------------
    /// <summary>
    /// Informs the listener that there has been a problem with the communication
    /// which underlies the connection, leaving the connection in a doubtful 
    /// state.
    /// The connection becomes unusable after this notification.
    /// </summary>
    /// <param name="connection">The connection that has experienced an error</param>
    /// <param name="exception">The exception received by the core</param>
    //--------------------------------------------------------------------------
    public virtual void CommsFailure(ISICoreConnection connection, SIConnectionLostException exception)
    {}

    //--------------------------------------------------------------------
    // Name: MeTerminated
    //--------------------------------------------------------------------
    /// <summary>
    /// Informs the listener that the core connection has been created but
    /// the ME is not running.
    /// </summary>
    /// <param name="conn">The notifying connection</param>
    //--------------------------------------------------------------------
    public virtual void MeTerminated(ISICoreConnection conn) {}
  } // end class SICoreConnectionAdapter
}
