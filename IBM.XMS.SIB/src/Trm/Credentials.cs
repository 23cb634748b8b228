namespace IBM.XMS.SIB.Trm
{
	using IBM.XMS.Util;
	
	/// <summary>
	/// Holds a user id and password; the credential type is always Userid+Password.
	/// </summary>
	sealed class Credentials
	{
		private static readonly TraceComponent tc = Tr.Register(typeof(Credentials),
			  "XmsSibTRM",
			  "IBM.XMS.NLS.CWSITMessages");

		private string credentialType = "Userid+Password";
		private string userid = "";
		private string password = "";

		/// <summary>
		/// Normal constructor, invoked when connecting. The type is authomatically
		/// set to Userid+Password. The username and password passed as parameters could
		/// both be ""... 
		/// </summary>
		public Credentials(string u, string p)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "CredentialType");

			this.userid = u;
			this.password = p;

			// Tracing goes through ToString, so the password text is never written to the trace.
			if (tc.DebugEnabled) Tr.Debug(tc, ToString());

			if (tc.EntryEnabled) Tr.Exit(tc, "CredentialType");
		}

		public string CredentialType
		{
			get
			{
				return credentialType;
			}
		}

		public string UserId
		{
			get
			{
				return userid;
			}
		}

		public string Password
		{
			get
			{
				return password;
			}
		}

		override public string ToString()
		{
			string pw = null;
			// Only whether a password is present is shown, never its text.
			if (password == null)
				pw = "<null>";
			else
				pw = "****";

			return "credentialType=" + credentialType +
				",userid=" + userid + ",password=" + pw;
		}
	}
}
