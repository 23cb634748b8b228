/*
 * Builds and parses the head of an HTTP request: the opening line comes from the method, URI and
 * protocol fields, and every header lives in the base class's header table. The inherited ToString
 * joins GenerateOpeningLine with the generated headers and a closing blank line, so property
 * setters must run before ToString for their headers to be sent. MaxLength is the only writer of
 * the Range header.
 */
using System;
using System.Net;
using System.Text;
using System.Collections;
using IBM.XMS.Util;

namespace IBM.XMS.Comms.Channels
{
	internal class HttpRequest : HttpData
	{
		private static readonly TraceComponent tc = Tr.Register(typeof(HttpRequest),
			"XmsComms",
			"IBM.XMS.NLS.CWSICMessages");
		
		private const String DEFAULT_URI = "/";
		private const String DEFAULT_METHOD = "GET";

		private const String EXPECT = "Expect";
		private const String COOKIE = "Cookie";
		private const String RANGE = "Range";

		String method;
		String uri;

		public HttpRequest()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "HttpRequest");
			
			// A new request already carries a Connection header of Keep-Alive and an octet-stream
			// Content-Type, because the KeepAlive and ContentType setters write into the header
			// table.
			uri = DEFAULT_URI;
			method = DEFAULT_METHOD;
			KeepAlive = true;
			ContentType = OCTET;

			if (tc.EntryEnabled) Tr.Exit(tc, "HttpRequest");
		}

		/// <summary>
		/// With the defaults this yields "GET / HTTP/1.1" plus EOL.
		/// </summary>
		protected override String GenerateOpeningLine()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "GenerateOpeningLine");

			StringBuilder builder = new StringBuilder();
			builder.Append(method);
			builder.Append(" ");
			builder.Append(uri);
			builder.Append(" ");
			builder.Append(protocol);
			builder.Append(EOL);

			if (tc.EntryEnabled) Tr.Exit(tc, "GenerateOpeningLine");
			return builder.ToString();
		}


		/// <summary>
		/// Get the opening Http GET or POST line from the wire. Just parse this first
		/// token off, we can find out what that means later...
		/// </summary>
		public void ParseOpeningLine(String line)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ParseOpeningLine");

			if (tc.DebugEnabled) Tr.Debug(tc, "ParseOpeningLine : " + line);

			//split by spaces
			String[] tok = line.Split(' ');
			// Split has no limit, so a doubled space yields extra empty tokens and the line is
			// rejected.
			if (tok.Length != 3)
				throw new ArgumentException("Token length is not three.");
			method = tok[0];
			uri = tok[1];
			if (!uri.StartsWith(DEFAULT_URI))
				throw new ArgumentException("Url does not start with " + DEFAULT_URI);
			protocol = tok[2];
			if (!protocol.StartsWith("HTTP/"))
				throw new ArgumentException("Url does not start with " + DEFAULT_URI);

			if (tc.EntryEnabled) Tr.Exit(tc, "ParseOpeningLine");
		}

		internal String Method
		{
			set
			{
				method = value;
			}
			get
			{
				return method;
			}
		}


		internal String Uri
		{
			set
			{
				uri = value;
			}
			get
			{
				return uri;
			}
		}


		internal HttpStatusCode Expect
		{
			get
			{
				int retval = 0;
				if (headers.ContainsKey(EXPECT))
				{
					// A missing Expect header reads as 0 cast to HttpStatusCode.
					retval = Convert.ToInt32((String)headers[EXPECT]);
				}
				return (HttpStatusCode)retval;
			}
			set
			{
				headers[EXPECT] = Convert.ToString((int)value);
			}
		}

		override public ArrayList Cookie
		{
			get
			{
				ArrayList retval = null;
				if (headers.ContainsKey(COOKIE))
				{
					retval = (ArrayList)headers[COOKIE];
				}
				return retval;
			}
			set 
			{
				headers[COOKIE] = value;
			}
		}


		protected String Range
		{
			get
			{
				String retval = "";
				if (headers.ContainsKey(RANGE))
				{
					retval = (String)headers[RANGE];
				}
				return retval;
			}
			set
			{
				headers[RANGE] = value;
			}
		}

		/// <summary>Get maximum sized range.
		/// 
		/// </summary>
		public int MaxLength
		{
			get
			{
				// Takes the digits after the last '-' and adds one, so "bytes=0-1023" gives 1024.
				// With no Range set, Range is "" and Convert.ToInt32("") throws.
				int retval = Convert.ToInt32(Range.Substring(Range.LastIndexOf('-') + 1));
				return retval + 1;
			}
			set
			{
				// Setting 1024 stores "bytes=0-1023". Zero or less clamps to "bytes=0-0", which
				// the getter reads back as 1.
				int end = System.Math.Max(0, value - 1);
				Range = "bytes=0-" + end;
			}
		}
	}
}
