using System;
using IBM.XMS;
using IBM.XMS.WCF.NLS;
using System.ServiceModel;


namespace IBM.XMS.WCF
{
    /// <summary>
    /// Class associates an XMS session with a WCF ChannelState object.
    /// May be used as part of a pool of session if required, though is 
    /// not thread safe.
    /// 
    /// Note: Use of this class is optional. Software which uses the IBM WCF channel 
    /// may wish to reuse the XMS session classes to manage XMS connections themselves.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public class XmsSessionResource
    {
        static readonly TraceHelper trace_ = new TraceHelper(typeof(XmsSessionResource));

        /// <summary>
        /// The reusable connection resource for the session (Resource Pattern)
        /// </summary>
        private XmsConnectionResource xmsConnectionResource_;
        /// <summary>
        /// The underlying session resource
        /// </summary>
        private ISession xmsSession_;
        /// <summary>
        /// The producer for the session for this thread
        /// </summary>
        private IMessageProducer xmsProducer_;
        /// <summary>
        /// Reference count to define whether the session can be closed
        /// </summary>
        private int refCount_;
        /// <summary>
        /// Managed lock for session specific thread protection
        /// </summary>
        private object sessionLock_ = new Object();
        /// <summary>
        /// Lock object to ensure close and reference functions are exclusive
        /// </summary>
        private object thisLock_ = new Object();

        /// <summary>
        /// Create a XMS session given the reusable connection resource provided.
        /// </summary>
        /// <param name="connection">the connection to be used.</param>
        /// <param name="transactional">true if the session should be transacted, false otherwise</param>
        internal XmsSessionResource(XmsConnectionResource connection,bool transactional)
        {
            if (trace_.EntryEnabled) trace_.Entry("<init>XmsSessionResource(IConnection, bool)", new Object[] { connection});

            if (connection == null)
            {
                Exception exception = ExceptionHelper.Create(typeof(System.ServiceModel.CommunicationException), "NULL_OBJECT_WCFCH0007",new Object[] { "connection" },trace_,this);
                throw exception;
            }
            xmsConnectionResource_ = connection;
            // The connection reference is taken before the session is created so that the
            // connection cannot close underneath the new session.
            xmsConnectionResource_.AddReference();
            try
            {                
                xmsSession_ = xmsConnectionResource_.Connection.CreateSession(transactional, AcknowledgeMode.AutoAcknowledge);
                refCount_ = 1;
            }
            catch
            {
                // Need to remove the reference count on the connection we just added a reference
                // for, as we are throwing this exception up to the caller.
                xmsConnectionResource_.RemoveReference(true);
                throw;
            }
            
            if (trace_.EntryEnabled) trace_.Exit("<init>XmsSessionResource(IConnection, bool)");
        }

        /// <summary>
        /// Wraps an existing XMS session which has no associated connection resource.
        /// </summary>
        /// <param name="session">the session to be wrapped.</param>
        public XmsSessionResource(ISession session)
        {
            // A wrapped session has no connection resource, so removing the last reference closes
            // only the session and no connection.
            xmsSession_ = session;
            refCount_ = 1;
        }

        /// <summary>
        /// Method called to increment reference count on the session.
        /// </summary>
        public void AddReference()
        {
            if (trace_.EntryEnabled) trace_.Entry("AddReference()");

            lock (thisLock_)
            {
                // A count of zero means the session is already closed, and it cannot be reopened.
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
        /// Method called to decrement reference count on the and closes the session as required.
        /// </summary>
        /// <param name="throwExceptions">True if underlying connection should throw exceptions</param>
        public void RemoveReference(bool throwExceptions)
        {
            if (trace_.EntryEnabled) trace_.Entry("RemoveReference(bool)", new Object[] { throwExceptions });

            lock (thisLock_)
            {
                if (refCount_ > 0)
                {
                    refCount_--;

                    if (refCount_ == 0)
                    {
                        // We no longer have a need for this resource, attempt to close its XMS session
                        // we give consumers a chance to stop if required.
                        try
                        {
                            // The connection reference is released in the finally block, so it is
                            // released even when closing the session fails. Session and connection
                            // are released in that order.
                            xmsSession_.Close();
                        }
                        catch
                        {
                            if (throwExceptions) throw;
                        }
                        finally
                        {                          
                            if ( xmsConnectionResource_ != null )
                            {
                                xmsConnectionResource_.RemoveReference(throwExceptions);
                                xmsConnectionResource_ = null;
                            }
                            xmsSession_ = null;
                        }
                    }
                }
            }
            if (trace_.EntryEnabled) trace_.Exit("RemoveReference(bool)");
        }
        /// <summary>
        /// Get the lock object for the session to ensure synchronous access.
        /// </summary>
        public object SessionLock
        {
            // This lock is separate from thisLock_. It guards use of the session, while thisLock_
            // guards only the reference count.
            get { return sessionLock_; }
        }

        /// <summary>
        /// Get the Reusable Connection Resource associated with this session
        /// </summary>
        internal XmsConnectionResource XmsConnectionResource
        {
            get { return xmsConnectionResource_; }
        }

        /// <summary>
        /// Get the XMS Session instance associated.
        /// </summary>
        public ISession Session
        {
            get { return xmsSession_; }
        }

        /// <summary>
        /// Get the reference count for the Session
        /// </summary>
        public int ReferenceCount
        {
            // The value is read without thisLock_, so it may already be out of date when the
            // caller uses it.
            get { return refCount_; }
        }

        /// <summary>
        /// Get/Set the message producer for the session
        /// </summary>
        public IMessageProducer Producer
        {
            get { return xmsProducer_; }
            set { xmsProducer_ = value; }
        }
    }
}
