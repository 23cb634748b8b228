namespace IBM.XMS.SIB.Comms.Client 
{
    using System;
       
    using IBM.XMS.Util;
    using IBM.XMS.SIB;
    using IBM.XMS.SIB.JFAP;
    using IBM.XMS.SIB.Comms;
  
    
    /// <summary>
    /// Proxy defines the base class for all JFAP client proxies.  It provides
    /// a number of useful base facilities that most proxies rely on.
    /// </summary>
    /// 
    internal abstract class Proxy : JFAPClientCommunicator 
    {        
        /// <summary>Trace utility</summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(Proxy), 
                                  CommsConstants.MSG_GROUP, 
                                  CommsConstants.MSG_BUNDLE);

        // True, if the 'proxyId_' is set from the server    
        private bool proxyIdSet_;
		
        // A flag to indicate that the close flow for the proxy has been invoked
        private volatile bool closed_ = false;
        // The ConnectionProxy for the proxy.  It may be null
        // for bifurcated consumer sessions.
        private ConnectionProxy connectionProxy_;
        // The Proxy ID. This is a value unique on given connection
        private short proxyId_ = -1;
      
        /// <summary>
        /// Construct a new Proxy.
        /// </summary>
        /// 
        /// <param name="conn">The Conversation to use for wire communication</param>
        /// <param name="connProxy">The ConnectionProxy for this proxy</param>
        /// 
        public Proxy(IConversation conn, ConnectionProxy connProxy) {
            // The conversation is handed to the base communicator; a null connection proxy is
            // accepted here and only rejected later by the ConnectionProxy getter.
            this.Conversation = conn;
            this.connectionProxy_ = connProxy;            
        }
        
        /// <summary>Determines whether or not this proxy has been closed.</summary>
        /// <returns>True if this proxy has been closed.</returns>
        public bool IsClosed 
        {
            get {
                // The connection proxy may be null for a bifurcated consumer.
                if (connectionProxy_ == null) {
                    // With no parent connection proxy, only this proxy's own close flag decides
                    // the state.
                    return closed_;
                }
                else {
                    // A proxy counts as closed once either it or its parent connection has closed,
                    // so closing the connection implicitly closes every session on it.
                    return (closed_ || connectionProxy_.IsClosed);
                }
            }
        }
        
        /// <summary>Returns the Proxy Id.  This method should only be called 
        /// after the id has been set by the setProxyId method.
        /// </summary>       
        public short ProxyId 
        {
            get {
                // The initial value of -1 is never returned; reading the id before SetProxyId has
                // run is treated as an internal error.
                if (!proxyIdSet_) 
                {
                    throw new System.InvalidOperationException("Internal Error. " +
                        "Proxy Id not set for object.");
                }
                return proxyId_;
            }
        }

        /// <summary>Returns the ConnectionProxy controlling this Proxy.  It
        /// may be null for bifurcated consumer sessions.</summary> 
        protected ConnectionProxy ConnectionProxy
        {
            get {
                // Unlike IsClosed, this getter does not tolerate a missing parent, so callers on a
                // bifurcated consumer without one get an exception here.
                if (connectionProxy_ == null) {
                    throw new System.InvalidOperationException("Internal Error. " +
                        "ConnectionProxy not set.");
                }
                return connectionProxy_;               
            }
        }

        /// <summary>Public method to set the Proxy id
        /// see Method defined in ConsumerSessionProxy DestinationSessionProxy 
        /// and ConnectionProxy to set the Proxy ID.
        /// </summary>
        /// <param name="s">The new <code>Proxy Id</code> value for this proxy</param>
        /// 
        protected void SetProxyId(short s) 
        { 
            // The id is stored before the flag is raised so that a reader seeing the flag also
            // sees the id.
            proxyId_ = s; 
            proxyIdSet_ = true;
        }

        protected bool Closed
        {
            set {
                // Any assignment, even false, marks the proxy closed; the flag can never be
                // cleared once set.
                this.closed_ = true;
            }
        }

    }
}
