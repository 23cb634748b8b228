namespace IBM.XMS.SIB.Trm
{
	using System;
	using IBM.XMS.Util;
	using IBM.XMS.Core;
	using IBM.XMS.Formats.MFP.SIB.TRM;
	
	using IBM.XMS.SIB.JFAP;
	using IBM.XMS.SIB.JFAP.Packets;

	class ClientBootstrapHandler : ClientHandler
	{
		private static readonly TraceComponent tc = Tr.Register(typeof(ClientBootstrapHandler),
			  "XmsSibTRM",
			  "IBM.XMS.NLS.CWSITMessages");
		
		/// <summary>
		/// The transport chain over which we will talk to the bootstrap server.
		/// </summary>
		private string bootstrapTransportChain_ = null;
		
		public ClientBootstrapHandler(ClientAttachProperties cap, Credentials credentials,
			                          string bootstrapTransportChain)  : base(cap, credentials)
		{
			bootstrapTransportChain_ = bootstrapTransportChain;
		}

		/// <summary>
		/// Sends a bootstrap request carrying the target group, proximity, mode and transport chain
		/// settings from the bootstrap parameters.
		/// </summary>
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
				// 4. Encode the message        - Return byte array for request (abstract TRM lib or higher)
				// 5. Send the buffer down the wire (abstract)
				// 6. Receive the reply         - Return byte array - reply (abstract)
				// 7. Decode the message
				TrmMessageFactory mf = TrmMessageFactory.Instance;
				
				// Create First Contact message 
				ITrmClientBootstrapRequest fcm = mf.CreateNewTrmClientBootstrapRequest();
				fcm.BusName = cap_.BusName;
				fcm.UserId = userId_;
				fcm.Password = password_;
				fcm.CredentialType = credentialType_;
				// The bootstrap parameters are dereferenced here, so these must be set when a
				// bootstrap handler is used.
				fcm.TargetGroupName = cap_.BootstrapParameters.TargetGroupName;
				fcm.TargetGroupType = cap_.BootstrapParameters.TargetGroupType;
				fcm.TargetSignificance = cap_.BootstrapParameters.TargetSignificance;
				fcm.ConnectionProximity = cap_.BootstrapParameters.ConnectionProximity;
				fcm.ConnectionMode = cap_.BootstrapParameters.ConnectionMode;
				fcm.TargetTransportChain = cap_.BootstrapParameters.TargetTransportChain;
				fcm.BootstrapTransportChain = this.bootstrapTransportChain_;
				
				// Encode it and send it over
				byte[] request = fcm.Encode(clientConnection);

				// Send the buffer down and get a request buffer back.
				if (tc.DebugEnabled) Tr.Debug(tc, "Connect(): Sending bootstrap request.");
				byte[] replyBuffer = clientConnection.TrmHandshakeExchange(request);

				// Now interpret the buffer as a reply
				if (tc.DebugEnabled) Tr.Debug(tc, "Connect(): Received bootstrap reply.");
				this.fcm_ = mf.CreateInboundTrmFirstContactMessage(replyBuffer, 0, replyBuffer.Length);

				// Check that the reply is of the expected type.
				if (fcm_.MessageType != TrmFirstContactMessageType.BootstrapReply)
				{
					// Report the unexpected reply type as a protocol error.
					Tr.Error(tc, "PROTOCOL_ERROR_CWSIT0038",
						new object[] {cap_.BusName, fcm_.MessageType, TrmFirstContactMessageType.BootstrapReply});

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
