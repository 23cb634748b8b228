namespace IBM.XMS.SIB.Comms.Client
{
    using System;
    using System.Threading;

    using IBM.XMS.Util;
    using IBM.XMS.Formats.MFP;
    using IBM.XMS.SIB;
    using IBM.XMS.SIB.JFAP;
    using IBM.XMS.SIB.Comms;
    using IBM.XMS.SIB.Comms.Client.ProxyQueue;
    using IBM.XMS.Core;

    /// <summary>
    ///  A Proxy object that is created for a BrowserSession.
    /// </summary>    
    internal class BrowserSessionProxy : DestinationSessionProxy, IBrowserSession {
  
		/// <summary>
		/// Trace utility
		/// </summary>
		private static readonly TraceComponent tc = Tr.Register(typeof(BrowserSessionProxy),
			CommsConstants.MSG_GROUP, CommsConstants.MSG_BUNDLE);
        
		/// <summary>
		/// The read/write lock that ensures there is no closes from APP
		/// in certain scenario and closes from COMMS.
		/// </summary>
		private ReaderWriterLock closeLock_;

		/// <summary>
		/// Lock to ensure the state of the object does 
		/// not change when we are reading its values.
		/// </summary>
		private readonly Object lock_ = new Object();

        private IBrowserProxyQueue proxyQueue_;
                   
		/// <summary>
		/// Construct a new BrowserSessionProxy.
		/// </summary>
		///
		/// <param name="conv">Thr JFAP <code>Converstation</code> to use forwire 
		/// communication</param>
		/// <param name="connProxy">The Parent <code>ConnectionProxy</code></param>
		/// <param name="data">Data about this session from Server</param>
        public BrowserSessionProxy(IConversation conv, ConnectionProxy connProxy, 
            IByteBuffer data, IBrowserProxyQueue proxy, 
			ISIDestinationAddress destinationAddress) : base(conv, connProxy) 
        {
                                    
			if (tc.EntryEnabled) 
            {
				Tr.Entry(tc, "BrowserSessionProxy()");
			}
        
			if (tc.DebugEnabled) 
            {
				Tr.Debug(tc, "ctor(): conv = " + conv);
			}
			if (tc.DebugEnabled) 
            {
				Tr.Debug(tc, "ctor(): connProxy = " + connProxy);
			}
			if (tc.DebugEnabled) 
            {
				Tr.Debug(tc, "ctor(): proxy = " + proxy);
			}
            
			if (tc.DebugEnabled) 
            {
				Tr.Debug(tc, "ctor(): destinationAddress = " + destinationAddress);
			}
            
			// The address passed in is set before inflation, so it is kept if the server reply
			// carries no address fields.
			SetDestinationAddress(destinationAddress);
			InflateData(data);
			closeLock_ = connProxy.CloseLock;
			proxyQueue_ = proxy;
			if (tc.EntryEnabled) 
            {
				Tr.Exit(tc, "ctor()");
			}
		}

        /// <summary>
		/// This method resets he native browse cursor to the first message.
		/// </summary>
		///
		/// <exception cref="SIException">
		/// The exception is thrown when 
		/// (1) Failed in processing JFAP protocol
		/// (2) Server side exception.
		/// </exception>
		///
		/// <exception cref="SIConnectionDroppedException">The exception
		/// thrown when connection is lost at the server side.</exception>
		/// 
		/// <exception cref="SISessionUnavailableException">
		/// The exception is thrown when the sesson has been closed, 
		/// either by a call to close or due to some error on the server.
		/// </exception>
		///
		/// <exception cref="SIResourceException">Failure due to communication error
		/// with the ME.</exception>
		public void Reset() 
        {
			if (tc.EntryEnabled) 
            {
				Tr.Entry(tc, "Reset()");
			}
            
			// This check is outside lock_, so a close may still happen between it and the queue
			// call.
			CheckAlreadyClosed();
            
			lock (lock_) 
            {
				try 
                {
					// The reader lock keeps the connection from closing while the cursor is reset.
					closeLock_.AcquireReaderLock(-1);
					try 
                    {
						proxyQueue_.Reset();
					}
					finally {						
						closeLock_.ReleaseReaderLock();
					}
				}
				catch (ThreadInterruptedException e) 
                {
					if (tc.DebugEnabled) 
                    {
						Tr.Debug(tc, "Reset(): Thread interrupted exception : " + e);
					}
				}
			}
			if (tc.EntryEnabled) 
            {
				Tr.Exit(tc, "Reset()");
			}
		}

		/// <summary>
		/// Closes the session on which this BrowserSession is
		/// based.
		/// </summary>
		///
		/// <exception cref="SIResourceException">
		/// A problem with the messaging server has occurred. 
		/// </exception>
		///
		/// <exception cref="SIConnectionUnavailableException">The communication link with 
		/// the messaging server is already closed.
		/// Thrown if communications have been terminated as a result of an error.
		/// </exception>
		///
		/// <exception cref="SIConnectionLostException">The communication link 
		/// has been lost while communicating with the server. 
		/// The link may eventually recover. 
		/// The underlying cause may be a messaging server that fails or en ds.
		/// </exception>
		/// 
		/// <exception cref="SIConnectionDroppedException">The communication link with the
		/// messaging server is already closed.
		/// Thrown if communications have been completed normally.
		/// </exception>
		/// 
		/// <exception cref="SISessionUnavailableException">The system has
		/// restricted access to a particular Destination.
		/// </exception>
		///
		/// <exception cref="SIImplicitCreationFailedException">
        /// Implicit creation of destination has failed because no
        /// destination template was found that corresponds to destination Name and Discriminator.
        /// In this case destination Name and Discriminator are contained within this
        /// SIDestinationAddress.
        /// </exception>
		///
		/// <exception cref="SINotAuthorizedException">
        /// Permission to perform some API operation is not authorized.
		/// </exception>
		///
		/// <exception cref="SISessionDroppedException">The session has
		/// been closed due to an internal error or a meCondition that was
		/// notified to the reciever's ExceptionListener.
		/// </exception>
		public override void Close() 
        {
			if (tc.EntryEnabled) 
            {
				Tr.Entry(tc, "Close()");
			}
            
			// lock_ serialises close with Reset and Next, so the queue is not closed under a
			// browse in progress.
			lock (lock_) {
				if (!IsClosed) {
					try {
						closeLock_.AcquireWriterLock(-1);
						try 
                        {
							proxyQueue_.Close();
							// Set only after the queue closes without error.
							Closed = true;
						}
						finally {
							closeLock_.ReleaseWriterLock();
						}
					}
					catch (ThreadInterruptedException e) 
                    {
						if (tc.DebugEnabled) 
                        {
							Tr.Debug(tc, "Close(): Interrupted exception : " + e);
						}
					}
				}
			}
			if (tc.EntryEnabled) 
            {
				Tr.Exit(tc, "Close()");
			}
		}

		/// <summary>
		/// Retrieve the next message for this destination. The destination's state is not
		/// affected by this call.
		/// </summary>
		///
		/// <exception cref="SIException">
		/// The exception is thrown when 
		/// (1) Failed in processing JFAP protocol
		/// (2) Server side exception.
		/// </exception>
		///
		/// <exception cref="SIConnectionDroppedException">The exception
		/// thrown when connection is lost at the server side.</exception>
		/// 
		/// <exception cref="SISessionUnavailableException">
		/// The exception is thrown when the sesson has been closed, 
		/// either by a call to close or due to some error on the server.
		/// </exception>
		///
		/// <exception cref="SIResourceException">Failure due to communication error
		/// with the ME.</exception>
		public ISIBusMessage Next() 
        {
            
			if (tc.EntryEnabled) 
            {
				Tr.Entry(tc, "Next()");
			}
            
			CheckAlreadyClosed();            
			ISIBusMessage msg = null;
			lock (lock_) 
            {
				try 
                {
					closeLock_.AcquireReaderLock(-1);					
					try 
                    {
					    try {
                            msg = proxyQueue_.Next();
                        }
                        catch (MessageDecodeFailedException mex)
                        {                               
                            FFDCFilter.ProcessException(mex,
                                "IBM.XMS.SIB.Comms.Client.BrowserSessionProxy.Next",
							    "XMS_SIBCOMMS_5", this);
                            if(tc.DebugEnabled)
                            {
                                Tr.Debug(tc, "Next(): MessageDecodeFailedException Caught: " + mex);
                            }
                            // Decode failures are wrapped so callers see the session's usual
                            // exception type.
                            throw new SIException(mex);
                        }
                    }
                    finally 
                    {
                        closeLock_.ReleaseReaderLock();
                    }
				}
				catch (ThreadInterruptedException) 
                {
                    if(tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "Next(): Interrupted exception.");
                    }
				}
                if(tc.DebugEnabled)
                {
                    Tr.Debug(tc, "Next(): msg = " + msg);
                }
				if (tc.EntryEnabled) 
                {
					Tr.Exit(tc, "Next()");
				}
			}
			return msg;
		}
    }
}
