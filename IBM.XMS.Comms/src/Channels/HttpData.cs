using System;
using System.Text;
using System.Collections;
using IBM.XMS.Util;

namespace IBM.XMS.Comms.Channels
{
	/// <summary>
	/// Holds the protocol version and headers shared by requests and responses. Header names are
	/// case-sensitive Hashtable keys.
	/// </summary>
	internal abstract class HttpData
	{
		private static readonly TraceComponent tc = Tr.Register(typeof(HttpData),
			"XmsComms",
			"IBM.XMS.NLS.CWSICMessages");

		internal const String GET = "GET";
		internal const String POST = "POST";
		internal const String KEEP_ALIVE = "Keep-Alive";
		internal const String CLOSE = "Close";

		private const String CONTENT_LENGTH = "Content-Length";
		private const String CONTENT_TYPE = "Content-Type";
		private const String CONNECTION = "Connection";
		protected const String SET_COOKIE = "Set-Cookie";
		/// <summary>
		/// CRLF ends each line. One extra CRLF after the headers ends the header block.
		/// </summary>
		protected const String EOL = "\r\n";

		private const String HTTP_VER = "HTTP/1.1";
		protected const String OCTET = "application/octet-stream";
		protected const String DEFAULT_CONTENT_TYPE =  OCTET;

		private char HEADER_ASSIGN = ':';
		private String HEADER_DELIM = EOL;


		protected String protocol;
		protected Hashtable headers;
		private String mostRecentHeader;

		public HttpData()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "HttpData");

			headers = new Hashtable();
			mostRecentHeader = null;
			protocol = HTTP_VER;

			if (tc.EntryEnabled) Tr.Exit(tc, "HttpData");
		}

		/// <summary>
		/// Each line is stored in the class, just split according to colon, check if
		/// there is a leading space for the previous header, and add to it if so.
		/// </summary>
		public void ParseHeader(String line)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ParseHeader");

			if (tc.DebugEnabled) Tr.Debug(tc, "ParseHeader " + line);

			String val = null;
			try
			{
				// A line that starts with whitespace continues the previous header and is appended
				// to it as it stands. An empty line throws here, and the exception is caught
				// below.
				if (mostRecentHeader != null && Char.IsWhiteSpace(line[0]))
				{
					// Its really easy to just add this into the hash again,
					// make sure that the hash is mapping to a string and not
					// an arraylist of strings
					if (SET_COOKIE.Equals(mostRecentHeader))
					{
                        // This is an arraylist, add into the last part of it
                        ArrayList cookies = (ArrayList)headers[mostRecentHeader];
                        // For Set-Cookie, a continuation is added only to the newest cookie value.
                        cookies[cookies.Count - 1] = ((String)cookies[cookies.Count - 1]) + line;
					}
					else
					{
						// This is easy :)
						headers[mostRecentHeader] = ((String)headers[mostRecentHeader]) + line;
					}
				}
				else
				{
					int index = line.IndexOf(":");

					if (index != -1)
					{
						mostRecentHeader = line.Substring(0, index).Trim();
						val = line.Substring(index + 1).Trim();
						if (tc.DebugEnabled)
							Tr.Debug(tc, mostRecentHeader + HEADER_ASSIGN + " " + val);

						// Serial hack, if this is a Set-Cookie, then create an ArrayList
						if (SET_COOKIE.Equals(mostRecentHeader))
						{
							if (headers[mostRecentHeader] == null)
							{
								headers[mostRecentHeader] = new ArrayList();
							}

							((ArrayList)headers[mostRecentHeader]).Add(val);
						}
						else
						{
							headers[mostRecentHeader] = val;
						}
					}
					else
					{
						throw new ArgumentException("Unrecognised header format.");
					}
				}
			}
			catch (Exception e)
			{
				// Parse errors are reported and then swallowed. A bad header line is dropped and
				// the caller keeps reading.
				FFDCFilter.ProcessException(
					e,
					"IBM.XMS.Comms.Channels.HttpData.ParseHeader",
					"XMS_COMMS_2", this, line);
			}

			if (tc.EntryEnabled) Tr.Exit(tc, "ParseHeader");
		}

		/// <summary>
		/// Build the opening line and headers to return.
		/// </summary>
		public override String ToString()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append(GenerateOpeningLine());
			builder.Append(GenerateHeaders());
			// This blank line separates the headers from any body.
			builder.Append(EOL);

			if (tc.DebugEnabled) Tr.Debug(tc, "opening line is " + GenerateOpeningLine());
			return builder.ToString();
		}

		protected String GenerateHeaders()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "GenerateHeaders");

			StringBuilder headerLines = new StringBuilder("");

			//loop round all the headers and get out the strings to transmit
			IDictionaryEnumerator keys = null;
			keys = headers.GetEnumerator();

			for (bool moreHeaders = keys.MoveNext();
				moreHeaders;
				moreHeaders = keys.MoveNext())
			{
				String val = null;
				String header = null;
				// List-valued headers, such as cookies, emit one entry for each element.
				ArrayList al = keys.Value as ArrayList;
				if (al != null)
				{
					IEnumerator list = al.GetEnumerator();
					while (list.MoveNext())
					{
						val = (String)list.Current;
						if (header != null) headerLines.Append(HEADER_DELIM);
						header = (String)keys.Key + HEADER_ASSIGN + " " + val;
						headerLines.Append(header);
					}
				}
				else
				{
					val = keys.Value.ToString();
					header = (String)keys.Key + HEADER_ASSIGN + " " + val;
					headerLines.Append(header);
				}

				if (tc.DebugEnabled) Tr.Debug(tc, "Adding header: " + header);

				headerLines.Append(HEADER_DELIM);
			}

			if (tc.DebugEnabled) Tr.Debug(tc, "Returning header: " + headerLines);
			if (tc.EntryEnabled) Tr.Exit(tc, "GenerateHeaders");

			return headerLines.ToString();
		}

		internal int ContentLength
		{
			get
			{
				// Returns -1 when the header is absent. A non-numeric value makes Convert throw a
				// FormatException.
				int retval = -1;
				if (headers.ContainsKey(CONTENT_LENGTH))
				{
					retval = Convert.ToInt32((String)headers[CONTENT_LENGTH]);
				}
				return retval;
			}
			set
			{
				headers[CONTENT_LENGTH] = Convert.ToString(value);
			}
		}

		public String Connection
		{
			get
			{
				String retval = null;
				if (headers.ContainsKey(CONNECTION))
				{
					retval = (String)headers[CONNECTION];
				}
				return retval;
			}
			set
			{
				headers[CONNECTION] = value;
			}
		}

		public bool KeepAlive
		{
			get
			{
				// This is an exact, case-sensitive comparison, so "keep-alive" yields false.
				return KEEP_ALIVE.Equals(Connection);
			}
			set
			{
				if (value)
				{
					Connection = KEEP_ALIVE;
				}
				else
				{
					Connection = CLOSE;
				}
			}
		}

		internal String ContentType
		{
			get
			{
				// Without an explicit header, application/octet-stream is assumed.
				String retval = DEFAULT_CONTENT_TYPE;
				if (headers.ContainsKey(CONTENT_TYPE))
				{
					retval = (String)headers[CONTENT_TYPE];
				}
				return retval;
			}
			set
			{
				headers[CONTENT_TYPE] = value;
			}
		}

		/// <summary>
		/// Generates the opening line.
		/// </summary>
		protected abstract String GenerateOpeningLine();

		/// <summary>
		/// Return current cookies.
		/// </summary>
		public abstract ArrayList Cookie
		{
			get;
			set;
		}
	}
}
