using System;
using System.Collections;
using IBM.WMQ;
using IBM.XMS.Util;
using IBM.XMS.WMQ;
using static IBM.XMS.WMQ.WMQXMSUtil;

namespace IBM.XMS.WMQ
{
	/// <summary>
	///  A class to wrap a RFH version One MQMessage for broker messages
	/// </summary>
	internal sealed class WmqRFH1BrokerMsg : WmqBrokerMsg
	{
		private static readonly TraceComponent tc = Tr.Register(
			typeof(WmqRFH1BrokerMsg),    // Class
			"WMQClient",              // Component
			"IBM.XMS.NLS.CWSMQMessages"); // Resource bundle file

		/// <summary>
		/// Actual RFH object
		/// </summary>
		private RFH rfh;
		private ArrayList auxNVPs = new ArrayList();

		private const int PARSE_STATE_START = 0;
		private const int PARSE_STATE_UNQUOTED_TOKEN = 1;
		private const int PARSE_STATE_QUOTED_TOKEN = 2;
		private const int PARSE_STATE_AFTER_ONE_QUOTE = 3;
		private const int PARSE_STATE_FINISHED = 4;

		private const int PARSE_TOKEN_NORMAL = 0;
		private const int PARSE_TOKEN_SPACE = 1;
		private const int PARSE_TOKEN_QUOTE = 2;
		private const int PARSE_TOKEN_END = 3;


		/// <summary>
		/// blank constructor
		/// </summary>
		public WmqRFH1BrokerMsg()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "WmqRFH1BrokerMsg Constructor");
			if (tc.EntryEnabled) Tr.Exit(tc, "WmqRFH1BrokerMsg Constructor");
		}

		/// <summary>
		/// Best method for resetting and object so that it has no previous data content
		/// </summary>
		internal override void Clear()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "Clear");
			rfh = null;
			auxNVPs = new ArrayList();
			base.Clear();
			if (tc.EntryEnabled) Tr.Exit(tc, "Clear");
		}

		/// <summary>
		/// method to create the bodypart from a given MQMessage 
		/// containing a RFH.
		/// </summary>
		internal override void InitialiseFromMessage(MQMessage msg)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "InitialiseFromMessage");

			try
			{
				Clear();
				// Clear runs first so that name/value pairs from a previous message cannot survive
				// into this one.
				rfh = new RFH(msg);
				Encoding = rfh.Encoding;
				Ccsid = rfh.Ccsid;
				Format = rfh.Format;
				string nvs = rfh.NameValueString;
				ArrayList tokens = ParseNameValues(nvs);
				IEnumerator e = tokens.GetEnumerator();
				string name = "";
				string val = "";
				// The tokens alternate name, value. With an odd count, the last name gets a null
				// value.
				while (e.MoveNext())
				{
					name = ((string)e.Current);
					e.MoveNext();
					val = ((string)e.Current);
					try
					{
						// Pairs that Update rejects go into auxNVPs in order, so WriteToMessage
						// can send them again unchanged.
						Update(name, val); // only accepts some names!
					}
					catch (Exception ex)
					{
						if (tc.DebugEnabled) { Tr.Debug(tc, "Exception adding " + name + ", " + val); Tr.Exception(tc, ex); }
						auxNVPs.Add(name);
						auxNVPs.Add(val);
					}
				}
			}
			catch (Exception e)
			{
				Exception mqe = XMSErrUtil.NewException(
					typeof(IllegalStateException),
					"CANNOT_CREATE_BROKERMSG_CWSMQ0129",
					new object[] { e }, e, null, tc);
				if (tc.DebugEnabled) Tr.Exception(tc, mqe);
				throw mqe;
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "InitialiseFromMessage");
			}
		}

		/// <summary>
		/// method to write the bodypart to a given MQMessage 
		/// containing a RFH.
		/// </summary>
		internal override void WriteToMessage(MQMessage message)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "WriteToMessage");
			try
			{
				// Create an RFH Header part
				rfh = new RFH();
				rfh.Encoding = Encoding;
				rfh.Ccsid = Ccsid;
				rfh.Format = Format;

				// Write all our fields to it
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				// first is really "something has already been written", so a space separator is
				// added only between pairs.
				Boolean first = false;

				// The command pair is always written first; the loop below skips it so it appears
				// only once.
				string val = Get(MQPS_COMMAND);
				if (val != null)
				{
					if (first) sb.Append(' ');
					sb.Append(MQPS_COMMAND);
					sb.Append(' ');
					AppendToken(sb, val);
					first = true;
				}

				IEnumerator e = GetFields();
				string name;

				while (e.MoveNext())
				{
					name = ((string)e.Current);

					// don't want to do command twice
					if (!name.Equals(MQPS_COMMAND))
					{
						val = Get(name);
						if (first) sb.Append(' ');
						AppendToken(sb, name);
						sb.Append(' ');
						AppendToken(sb, val);
						first = true;
					}
				}

				// still got aux values!
				// so write them out as well
				IEnumerator auxe = auxNVPs.GetEnumerator();
				string auxname;
				string auxval;
				while (auxe.MoveNext())
				{
					auxname = ((string)auxe.Current);
					auxe.MoveNext();
					auxval = ((string)auxe.Current);
					if (first) sb.Append(' ');
					AppendToken(sb, auxname);
					sb.Append(' ');
					AppendToken(sb, auxval);
					first = true;
				}

				// set this on RFH object before sendig

				string str = sb.ToString();
				rfh.NameValueString = str;
				rfh.Write(message);
			}
			catch (Exception e)
			{
				if (tc.DebugEnabled) Tr.Exception(tc, e);
				throw e;
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "WriteToMessage");
			}
		}

		internal override string HeaderFormat
		{
			get
			{
				return MQC.MQFMT_RF_HEADER;
			}
			// The setter is a no-op; this format is always MQFMT_RF_HEADER.
			set
			{
			}
		}

		private void AppendToken(System.Text.StringBuilder sb, string token)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "AppendToken");

			// Example: "" becomes "", a b becomes "a b", and a"b becomes "a""b", the same
			// doubled-quote escaping that ParseNameValues reads back.
			if (token.Equals(""))
				sb.Append("\"\"");
			else if (token.IndexOf("\"") == -1)
			{
				if (token.IndexOf(" ") == -1)
					sb.Append(token);
				else
				{
					sb.Append('"');
					sb.Append(token);
					sb.Append('"');
				}
			}
			else
			{
				Tokenizer tk = new Tokenizer(token, "\"", true);
				sb.Append('"');
				while (tk.HasMoreTokens())
				{
					string tok = tk.NextToken();
					if (tok.Equals("\""))
						sb.Append("\"\"");
					else
						sb.Append(tok);
				}
				sb.Append("\"");
			}
			if (tc.EntryEnabled) Tr.Exit(tc, "AppendToken");
		}

		/// <summary>
		/// This is a state machine over space, quote and NUL tokens. Example: 'MQPSCommand "a
		/// ""b"""' gives [MQPSCommand, a "b"]. A NUL or the end of the input stops parsing. An
		/// unclosed quote, or text straight after a closing quote, raises IllegalStateException.
		/// </summary>
		private ArrayList ParseNameValues(string nvs)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "ParseNameValues");

			int state = PARSE_STATE_START;
			ArrayList v = new ArrayList();
			string sb = null;
			if (tc.DebugEnabled) Tr.Debug(tc, "parseNameValues>>" + nvs);

			try
			{
				Tokenizer tk = new Tokenizer(nvs, " \"\0", true);

				while (state != PARSE_STATE_FINISHED)
				{
					string tok;
					int toktype;
					if (tk.HasMoreTokens())
					{
						tok = tk.NextToken();
						toktype = PARSE_TOKEN_NORMAL;
						if (tok.Equals(" "))
							toktype = PARSE_TOKEN_SPACE;
						else if (tok.Equals("\""))
							toktype = PARSE_TOKEN_QUOTE;
						else if (tok.Equals("\0") || tok.Equals("\x0"))
							toktype = PARSE_TOKEN_END;
					}
					else
					{
						toktype = PARSE_TOKEN_END;
						tok = null;
					}

					switch (state)
					{
						case PARSE_STATE_START:
							switch (toktype)
							{
								case PARSE_TOKEN_NORMAL:
									v.Add(tok);
									state = PARSE_STATE_UNQUOTED_TOKEN;

									break;
								case PARSE_TOKEN_SPACE: // Ignore extra spaces
									state = PARSE_STATE_START;
									break;
								case PARSE_TOKEN_QUOTE:
									state = PARSE_STATE_QUOTED_TOKEN;
									sb = "";

									break;
								case PARSE_TOKEN_END: // reached end
									state = PARSE_STATE_FINISHED;
									break;
								default:
									BadTokType("PARSE_STATE_START");
									break;
							}
							break;
						case PARSE_STATE_UNQUOTED_TOKEN: // now expecting either space or end
							switch (toktype)
							{
								case PARSE_TOKEN_NORMAL:
								case PARSE_TOKEN_QUOTE: // cant have quote within an unquoted string
									InvalidNVPairs("" + toktype);
									break;
								case PARSE_TOKEN_SPACE:
									state = PARSE_STATE_START;
									break;
								case PARSE_TOKEN_END:
									state = PARSE_STATE_FINISHED;
									break;
								default:
									BadTokType("PARSE_STATE_UNQUOTED_TOKEN");
									break;
							}
							break;
						case PARSE_STATE_QUOTED_TOKEN: // so far only had a leading quote
							switch (toktype)
							{
								case PARSE_TOKEN_NORMAL: // normal text in name val pair
									sb += tok;
									state = PARSE_STATE_QUOTED_TOKEN;
									break;
								case PARSE_TOKEN_SPACE:	// spaces treated as normal text within the quotes
									sb += ' ';
									state = PARSE_STATE_QUOTED_TOKEN;
									break;
								case PARSE_TOKEN_QUOTE: // first quote of either end or escaped quote
									state = PARSE_STATE_AFTER_ONE_QUOTE;
									break;
								case PARSE_TOKEN_END: // Should never get null when in quoted str
									InvalidNVPairs("" + toktype);
									break;
								default:
									BadTokType("PARSE_STATE_QUOTED_TOKEN");
									break;
							}
							break;
						case PARSE_STATE_AFTER_ONE_QUOTE: // end quote or escaped quote
							switch (toktype)
							{
								case PARSE_TOKEN_NORMAL: // normal text should not be possible after a quote!
									InvalidNVPairs("" + toktype);

									break;
								case PARSE_TOKEN_SPACE: // valid closing quote
									v.Add(sb);
									sb = null;
									state = PARSE_STATE_START;
									break;
								// A doubled quote inside quoted text stands for one quote
								// character.
								case PARSE_TOKEN_QUOTE: // escaped quote, so put only one quote in
									sb += '"';
									state = PARSE_STATE_QUOTED_TOKEN;
									break;
								case PARSE_TOKEN_END: // end of data closes the quoted string
									v.Add(sb);
									sb = null;
									state = PARSE_STATE_FINISHED;
									break;
								default:
									BadTokType("PARSE_STATE_AFTER_ONE_QUOTE");
									break;

							}
							break;
						default:
							BadState();
							break;
					}
				}
				return v;
			}
			catch (Exception e)
			{
				if (tc.DebugEnabled) Tr.Exception(tc, e);
				throw e;
			}
			finally
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "ParseNameValues");
			}
		}

		// convenience method
		private void BadTokType(string tok)
		{
			Exception mqe = XMSErrUtil.NewException(
							typeof(IllegalStateException),
							"CANNOT_CREATE_BROKERMSG_CWSMQ0129",
							new object[] { "Bad Token", tok }, null, null, tc);
			if (tc.DebugEnabled) Tr.Exception(tc, mqe);
			throw mqe;
		}

		private void InvalidNVPairs(string nvp)
		{
			Exception mqe = XMSErrUtil.NewException(
							typeof(IllegalStateException),
							"CANNOT_CREATE_BROKERMSG_CWSMQ0129",
							new object[] { "Bad NameValuePair", nvp }, null, null, tc);
			if (tc.DebugEnabled) Tr.Exception(tc, mqe);
			throw mqe;
		}

		private void BadState()
		{
			Exception mqe = XMSErrUtil.NewException(
							typeof(IllegalStateException),
							"CANNOT_CREATE_BROKERMSG_CWSMQ0129",
							new object[] { "Bad State" }, null, null, tc);
			if (tc.DebugEnabled) Tr.Exception(tc, mqe);
			throw mqe;
		}
	}
}
