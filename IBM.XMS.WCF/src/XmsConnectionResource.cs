using System;
using IBM.XMS;
using IBM.XMS.WCF.NLS;

namespace IBM.XMS.WCF
{
    /// <summary>
    /// Class associates an endpoint string with a valid XMS connection. 
    /// May be used as part of a pool of connections if required.
    /// 
    /// Note: Use of this class is optional. Software which uses the IBM WCF channel 
    /// may wish to reuse the XMS session classes to manage XMS connections themselves.
    /// </summary>
    internal class XmsConnectionResource
    {
        static readonly TraceHelper trace_ = new TraceHelper(typeof(XmsConnectionResource));

        /// <summary>
        /// The xms connection for the resource
        /// </summary>
        private IConnection xmsConnection_;

        /// <summary>
        /// Reference count to define whether the connection can be closed
        /// </summary>
        private int refCount_;
        /// <summary>
        /// Lock object to ensure close and reference functions are exclusive
        /// </summary>
        private object thisLock_ = new Object();

        /// <summary>
        /// Create a XMS connection given the endpoint provided.
        /// </summary>
        /// <param name="connFact">the connection factories to be used.</param>
        /// <param name="clientConnectionMode">the client connection mode to be used.</param>
        /// <param name="endpointUri">A valid endpoint to be connected to.</param>
        internal XmsConnectionResource(IConnectionFactory[] connFact,int clientConnectionMode, string endpointUri)
        {
            if (trace_.EntryEnabled) trace_.Entry("<init>XmsConnectionResource(IConnectionFactory [ ],int,string)", new Object[] { connFact, clientConnectionMode, endpointUri });

            xmsConnection_ = XmsChannelHelper.CreateConnection(connFact, clientConnectionMode, endpointUri);
            // The creator holds the first reference, so the connection closes when the matching
            // RemoveReference brings the count to zero.
            refCount_ = 1;

            if (trace_.EntryEnabled) trace_.Exit("<init>XmsConnectionResource(IConnectionFactory [ ],int,string)");
        }

        /// <summary>
        /// Method called to increment reference count on the connection
        /// </summary>
        internal void AddReference()
        {
            if (trace_.EntryEnabled) trace_.Entry("AddReference()");

            lock (thisLock_)
            {
                // Once the count has reached zero the connection is closed and cannot be revived,
                // so adding a reference then throws ObjectDisposedException.
                if (refCount_ > 0)
                {
                    refCount_++;
                }
                else
                {
                    Exception exception = ExceptionHelper.Create(typeof(ObjectDisposedException), "CANNOT_USE_OBJ_WCFCH0003", new Object[] { refCount_ }, trace_, this);
                    throw exception;
                }
              
            }
            if (trace_.EntryEnabled) trace_.Exit("AddReference()");
        }
        /// <summary>
        /// Method called to decrement reference count on the connection and closes the connections
        /// </summary>
        internal void RemoveReference(bool throwExcpetions)
        {
            if (trace_.EntryEnabled) trace_.Entry("RemoveReference(bool)", new Object[] { throwExcpetions });

            lock (thisLock_)
            {
                // Extra RemoveReference calls after the count reaches zero do nothing, so the
                // connection is closed only once.
                if (refCount_ > 0)
                {
                    refCount_ --;

                    if (refCount_ == 0)
                    {
                        // The connection field is cleared even when Close throws, but only on the
                        // path that swallows the error. When throwExceptions is true, the
                        // exception escapes before the field is cleared.
                        XmsChannelHelper.CloseConnection(xmsConnection_, throwExcpetions);
                        xmsConnection_ = null;                        
                    }
                }
            }
            if (trace_.EntryEnabled) trace_.Exit("RemoveReference(bool)");
        }

        /// <summary>
        /// Get the XMS Connection instance associated.
        /// </summary>
        internal IConnection Connection
        {
            // After the last reference is removed this returns null, so callers must hold a
            // reference while they use it.
            get { return xmsConnection_; }
        }
    }
}
