using IBM.XMS.Util;
using IBM.XMS.Comms;
using IBM.XMS.SIB.Comms.Client.ProxyQueue.Impl;
using IBM.XMS.SIB.Comms.Client.ProxyQueue;
using IBM.XMS.Formats.MFP;

namespace IBM.XMS.SIB.Comms.Client
{
  /// <summary>
  /// A wrapper class combining a client connection message and a reference to the proxy queue
  /// used on the conversation on which the message was received.
  /// Used in delivery of messages the the MulticastReadAheadProxyQueue for 
  /// multicast enabled ItemStreamCommsConnections
  /// </summary>
  internal sealed class MulticastMessage
  {
    //The client connection message
    private IJsMessage message_;
   
    //The proxy queue associated with the conversation on which the message was received.
    private MulticastReadAheadProxyQueueImpl proxyQueue_;
    
    ///<summary>
    /// Constructor
    ///</summary>
    ///<param name="message">The message</param>
    ///<param name="proxyQueue">The proxy queue</param>
    public MulticastMessage( IJsMessage message,
                             IProxyQueue proxyQueue )
    {
      message_ = message;
      // The cast throws InvalidCastException if given any proxy queue other than
      // MulticastReadAheadProxyQueueImpl.
      proxyQueue_ = (MulticastReadAheadProxyQueueImpl)proxyQueue;
    }

    ///<summary>
    /// Gets the client connection message
    ///</summary>
    public IJsMessage Message
    {
      get{ return message_; }
    }

    ///<summary>
    /// Gets the Proxy Queue
    ///</summary>
    public MulticastReadAheadProxyQueueImpl ProxyQueue
    {
      get{ return proxyQueue_; }
    }
  }
}
