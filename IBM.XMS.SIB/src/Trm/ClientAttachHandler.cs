namespace IBM.XMS.SIB.Trm
{
	using System;
	using IBM.XMS.Util;
	using IBM.XMS.Core;
	
	using IBM.XMS.Formats.MFP.SIB.TRM;

	using IBM.XMS.SIB.JFAP;
	class ClientAttachHandler : ClientHandler
	{
		private static readonly TraceComponent tc = Tr.Register(typeof(ClientAttachHandler),
			  "XmsSibTRM",
			  "IBM.XMS.NLS.CWSITMessages");
		
		private string ME_ = null;

		private string subnet_ = null;
		
		public ClientAttachHandler(	ClientAttachProperties cap, Credentials credentials,
			                        string ME, string subnet) : base(cap, credentials)
		{
			ME_ = ME;
			subnet_ = subnet;
		}
		
		/// <summary>
		/// This method drives the de facto standard Connect() method
		/// in an implementation specific way.
		/// 
		/// </summary>
		/// <param name="clientConnection"></param>
		public override bool Connect(IClientConnection clientConnection)
		{
			bool success = true;
			if (tc.EntryEnabled) Tr.Entry(tc, "Connect(IClientConnection)");

			try
			{
				// TRM-specific stuff that is going to need higher level support
				// to sort out and make generic. Unroll:-
				// 
				// 1. System Message Factory
				// 2. System First Contact Message
				// 3. Set representative fields
				// 4. Encode the message        - Return byte array for request (abstract, implementation-specific)
				// 5. Send the buffer down the wire (abstract)
				// 6. Receive the reply         - Return byte array - reply (abstract)
				// 7. Decode the message
				TrmMessageFactory mf = TrmMessageFactory.Instance;

				// Create First Contact message 
				ITrmClientAttachRequest fcm = mf.CreateNewTrmClientAttachRequest();
				fcm.BusName = cap_.BusName;
				fcm.UserId = userId_;
				fcm.Password = password_;
				fcm.CredentialType = credentialType_;
				fcm.MeName = ME_;
				fcm.SubnetName = subnet_;

				// Encode it and send it over
				byte[] request = fcm.Encode(clientConnection);

				// Send the buffer down and get a request buffer back.
				if (tc.DebugEnabled) Tr.Debug(tc, "Connect(): Sending attach request.");
				// Blocks until the server reply arrives; any exception is caught below and turned
				// into a false result.
				byte[] replyBuffer = clientConnection.TrmHandshakeExchange(request);

				// Now interpret the buffer as a reply
				if (tc.DebugEnabled) Tr.Debug(tc, "Connect(): Received attach reply.");
				this.fcm_ = mf.CreateInboundTrmFirstContactMessage(replyBuffer, 0 , replyBuffer.Length);

				// Check that the reply is of the expected type.
				if (fcm_.MessageType != TrmFirstContactMessageType.ClientAttachReply)
				{
					// Report the unexpected reply type as a protocol error.
					Tr.Error(tc, "PROTOCOL_ERROR_CWSIT0036",
						new object[] {ME_, cap_.BusName,
						fcm_.MessageType, TrmFirstContactMessageType.ClientAttachReply});

					// Return FAILURE
					success = false;
				}
			}
			catch (Exception e)
			{
				FFDCFilter.ProcessException(e,
					"IBM.XMS.SIB.Trm.ClientAttachHandler.Connect",
					"XMS_TRM_1",
					this);

				// Return FAILURE
				success = false;
			}
			
			if (tc.EntryEnabled) Tr.Exit(tc, "Connect(IClientConnection)");
			return success;
		}
	}
}
