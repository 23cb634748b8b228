namespace IBM.XMS.SIB.Comms.Client
{
    using System;

    using IBM.XMS.Util;
    using IBM.XMS.SIB;
    using IBM.XMS.SIB.JFAP;
    using IBM.XMS.SIB.Comms;
    using IBM.XMS.Core;
    
    /// <summary>
    /// A proxy object for all the common functionality between GDCSessionProxy
    /// and DestinationBrowserSessionProxy.
    /// </summary>
    /// 
   internal abstract class DestinationSessionProxy : Proxy, IDestinationSession  
    {
        /// <summary>Trace utility</summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(DestinationSessionProxy),
                                  CommsConstants.MSG_GROUP, 
                                  CommsConstants.MSG_BUNDLE);
       
        /// <summary>National Language Support utility</summary>
        private static readonly NLSHelper nls = tc.NLSHelper; 
       
        /// <summary>
        /// Construct a new DestinationSessionProxy.
        /// </summary>
        /// 
        /// <param name="conversation">The JFAP <code>Conversation</code> to use for wire 
        /// communication</param>
        /// <param name="connectionProxy">The <code>ConnectionProxy</code> for this session</param>
        public DestinationSessionProxy(IConversation conversation, ConnectionProxy connectionProxy)  : 
            base(conversation, connectionProxy) 
        {
			if (tc.EntryEnabled) 
            {
				Tr.Entry(tc, "ctor()");
			}

			if (tc.EntryEnabled) 
            {
				Tr.Exit(tc, "ctor()");
			}
        }        
        
		/// <summary>Gets the Connection to which this session relates.</summary>
		public ISICoreConnection Connection 
        {          
			get 
            {
				try 
                {	               
					if (tc.EntryEnabled) 
                    {
						Tr.Entry(tc, "Connection.get_()");
					}
					// Check if the session has not been closed
					CheckAlreadyClosed();
					// Returns the ConnectionProxy as a SICoreConnection interface 
					return this.ConnectionProxy;
				} 
                finally 
                {
					if (tc.EntryEnabled) 
                    {
						Tr.Exit(tc, "Connection.get_()");
					}
				}
			}
		}

		/// <summary>Gets the destination address of this session.</summary>
		public ISIDestinationAddress DestinationAddress
		{
			get
			{
				return destinationAddress_;
			}
		}

        /// <summary> Checks whether or not the session has been closed.
		/// Throws SIObjectClosedException if it has been closed.
		/// This method centralizes the check so we only need to maintain
		/// the functionality in one place.
		/// </summary>

        protected void CheckAlreadyClosed() 
        {
			if (tc.EntryEnabled) 
            {
				Tr.Entry(tc, "CheckAlreadyClosed()");
			}
			if (IsClosed) 
            {              
				throw new SISessionUnavailableException(nls.FormatResString("SESSION_CLOSED_SICO1013"));
			}
			if (tc.EntryEnabled) 
            {
				Tr.Exit(tc, "CheckAlreadyClosed()");
			}
		}

        /// <summary>
		/// Sets the destinationAddress from a ISIDestinationAddress object.
		/// Construct a ISIDestinationAddress object for a destination.
		/// </summary> 
		/// <param name="destinationAddress">
		/// 	The destination of this message.
		/// </param>
		protected void SetDestinationAddress(ISIDestinationAddress destinationAddress) 
        {
			if (tc.EntryEnabled) 
            {
				Tr.Entry(tc, "SetDestinationAddress()");
			}      
			this.destinationAddress_ = (destinationAddress);
			if (tc.EntryEnabled) 
            {
				Tr.Exit(tc, "SetDestinationAddress()");
			}
		}

        /// <summary>
		/// Inflate the data about this object that we got from the server.
		/// </summary>
		/// 
		/// <param name="buffer">The byte buffer</param> 
		/// 
		protected void InflateData(IByteBuffer buffer) 
        {

			if (tc.EntryEnabled) 
            {
				Tr.Entry(tc, "InflateData()");
			}
			// The reply always begins with the session id as a short; it must be read first
			// because the remaining fields follow it.
			SetProxyId(buffer.ReadShort());
			if (tc.DebugEnabled) 
            {
				Tr.Debug(tc, "InflateData(): Session Id = " + ProxyId);
			}
			// Everything after the id is optional; a reply holding only the id leaves the
			// destination address unchanged, which is why the browser constructor sets it first.
			if (buffer.Remaining) 
            {
				SIBUuid8 sourceBusUuid = null;
				short imeBusUuidLength = buffer.ReadShort();
				// A zero length means no bus UUID was sent, and the address is then built with a
				// null UUID.
				if (imeBusUuidLength != 0) 
                {
					byte[] imeBusUuid = new byte[imeBusUuidLength];                                       
					buffer.Read(imeBusUuid); 
					sourceBusUuid = new SIBUuid8(imeBusUuid);
				}                
				// Comms strings are borrowed from the conversation state and must be handed back
				// in the finally block even if decoding throws.
				ClientConversationState convState = (ClientConversationState)this.Conversation.Attachment;
				CommsString busName = convState.GetCommsString();
				CommsString destNameForAddress = convState.GetCommsString();
                
				try {
					// Bus name is decoded before the destination name; the server writes them in
					// that order.
					busName.Decode(buffer); 
					destNameForAddress.Decode(buffer); 
                
					// Only a non-null bus name produces an address; otherwise the previously set
					// address stays.
					if (!busName.IsNull) 
                    {
						Formats.MFP.IJsDestinationAddress tempDestinationAddress = null;
						try 
                        {   
							tempDestinationAddress = ((Formats.MFP.JsDestinationAddressFactory)SIDestinationAddressFactory.Instance)
									.CreateJsDestinationAddress(busName.String, // busname
															  	false,               // determined by Java client
																 sourceBusUuid, // imeBusUuid
																 destNameForAddress.String); // destination name                    
                                                                                                
						} 
                        catch (Exception e) 
                        {                            
							// A failure building the address is only traced, so the address may
							// then be set to null.
							if (tc.DebugEnabled) 
                            {
								Tr.Debug(tc, "InflateData(): Caught exception : " + e);
							}                       
						}
						if (tc.DebugEnabled) 
                        {
							Tr.Debug(tc, "InflateData(): Destination address = " + tempDestinationAddress);
						}                        
						SetDestinationAddress(tempDestinationAddress);
					}
				} 
                finally 
                {
					convState.ReleaseCommsString(busName);
					convState.ReleaseCommsString(destNameForAddress);
				}
			}
			if (tc.EntryEnabled) 
            {
				Tr.Exit(tc, "InflateData()");
			}
		}

		/// <summary> ISIDestinationAddress of the destination for this session </summary>
		private ISIDestinationAddress destinationAddress_;
        
        public abstract void Close();
    }
}
