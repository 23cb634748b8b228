namespace IBM.XMS.SIB.Trm
{
	using System;
	using IBM.XMS.Util;
	using IBM.XMS.Core;
	
	using IBM.XMS.Formats.MFP.SIB.TRM;
	
	using IBM.XMS.SIB.JFAP;

	/// <summary>
	/// Base for the first contact handshakes: holds the attach properties and credentials, and
	/// keeps the decoded server reply for the caller after Connect.
	/// </summary>
	abstract class ClientHandler : IClientComponentHandshake
	{
		private static readonly TraceComponent tc = Tr.Register(
		 	  typeof(ClientHandler),
			  "XmsSibTRM",
			  "IBM.XMS.NLS.CWSITMessages");
		
		private IBM.XMS.Core.SIAuthenticationException authException_ = null;
		
		protected ClientAttachProperties cap_;
		
		protected ITrmFirstContactMessage fcm_ = null;

		protected string userId_ = null;
		
		protected string password_ = null;

		protected string credentialType_ = null;

		/// <summary>
		/// Returns false on failure rather than throwing; the reply, if any, is available through
		/// Reply.
		/// </summary>
		public abstract bool Connect(IClientConnection clientConnection);
		
		public ClientHandler(ClientAttachProperties cap, Credentials credentials)
		{
			cap_ = cap;

			// Credentials must not be null; their values are copied here and sent in the request.
			userId_ = credentials.UserId;
			password_ = credentials.Password;
			credentialType_ = credentials.CredentialType;
		}
			
		/// <summary>
		/// If we are here there has been an error that means we cannot
		/// set up a connection of our required connection.
		/// This method traces the failing connection and the error.
		/// </summary>
		/// <param name="cc"></param>
		/// <param name="ex"></param>
		public void Fail(IClientConnection cc, Exception ex)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Fail");

			if (tc.DebugEnabled) Tr.Debug(tc,
				"Fail(): " +
				"ClientConnection = " + cc + " " +
				"Exception = " + ex);

			if (tc.EntryEnabled) Tr.Exit(tc, "Fail");
		}

		/// <summary>
		/// Utility method to get the reply back from the server
		/// </summary>
		/// <returns></returns>
		internal ITrmFirstContactMessage Reply
		{
			get
			{
				return this.fcm_;
			}
		}
		/// <summary>
		/// Get the AuthenticationException, if one was returned or thrown
		/// during Connect(). Else return null.
		/// </summary>
		internal SIAuthenticationException AuthenticationException
		{
			get
			{
				return this.authException_;
			}
			set
			{
				this.authException_ = value;
			}
		}

	}
}
