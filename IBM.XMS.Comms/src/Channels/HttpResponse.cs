using System;
using System.Net;
using System.Collections;
using System.Text;
using IBM.XMS.Util;

namespace IBM.XMS.Comms.Channels
{
	internal class HttpResponse : HttpData
	{
		private static readonly TraceComponent tc = Tr.Register(typeof(HttpResponse),
			"XmsComms",
			"IBM.XMS.NLS.CWSICMessages");

		// The response!
		private HttpStatusCode status;
		private String description;

		public HttpResponse()
		{
		}

		internal HttpStatusCode StatusCode
		{
			set
			{
				status = value;
			}
			get
			{
				return status;
			}
		}

		/// <summary>
		/// Get the opening Http 200 line from the wire. TRhis is a mandatory
		/// response, and we must throw an exception if its not found.
		/// </summary>
		public void ParseOpeningLine(String line)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ParseOpeningLine");

			if (tc.DebugEnabled) Tr.Debug(tc, "ParseOpeningLine " + line);

			//split by spaces, the description may hold spaces itself
			String[] tok = line.Split(new char[] { ' ' }, 3);
			if (tok.Length != 3)
				throw new ArgumentException("Unexpected number of tokens: " + tok.Length + " in : " + line);

			protocol = tok[0];
			// A non-numeric code makes Convert throw. Numbers without a named HttpStatusCode are
			// still kept.
			status = (HttpStatusCode)Convert.ToInt32(tok[1]);
			description = tok[2];

			if (tc.EntryEnabled) Tr.Exit(tc, "ParseOpeningLine");
		}

		protected override String GenerateOpeningLine()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "GenerateOpeningLine");

			StringBuilder builder = new StringBuilder();
			builder.Append(protocol);
			builder.Append(" ");
			builder.Append((int)status);
			builder.Append(" ");
			// This writes the enum name as the reason phrase, for example "OK" for 200.
			builder.Append(status);
			builder.Append(EOL);

			if (tc.EntryEnabled) Tr.Exit(tc, "GenerateOpeningLine");
			return builder.ToString();
		}

		/// <summary>
		/// Set the cookies in this reply so that they can be sent back in the next request
		/// to preserve sessions.
		/// </summary>
		override public ArrayList Cookie
		{
			// Response cookies map to Set-Cookie, whereas requests use the Cookie header.
			set
			{
				headers[SET_COOKIE] = value;
			}
			get
			{
				ArrayList retval = null;
				if (headers.ContainsKey(SET_COOKIE))
				{
					retval = (ArrayList)headers[SET_COOKIE];
				}
				return retval;
			}
		}
	}
}
