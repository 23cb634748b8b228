using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Web;
using IBM.XMS.Provider;
using IBM.XMS.Util;

namespace IBM.XMS.WMQ
{
	/// <summary>
	/// XMS .NET Destination URL Parser
	/// 
	/// Provides URI builder and parser.
	/// 
	/// A URI like this can be built and parsed :
	/// queue://<qmname>/<queuename>?<attr1=value1&attr2=value2>
	/// or
	/// topic://<queuename>?<xxxx>
	/// 
	/// </summary>
	internal class WmqDestinationURIParser
	{
		/// <summary>
		/// Trace component shared by all instances; it is registered in the static constructor
		/// before any instance member can run.
		/// </summary>
		private static readonly TraceComponent tc;

		/// <summary>
		/// Cached "prefix + qm + name" part of the URI text, reused by the URI getter while the
		/// matching flag is true.
		/// </summary>
		private string uriOutputTxtBaseCache = "";
		private bool uriOutputTxtBaseCacheValid = false;

		/// <summary>
		/// Cached "?k=v&amp;k=v" query part of the URI text; kept apart from the base so that
		/// changing the name does not force the properties to be re-encoded.
		/// </summary>
		private string uriOutputTxtPropsCache = "";
		private bool uriOutputTxtPropsCacheValid = false;

		/// <summary>
		/// Only queue, topic or unknown are stored here; the Domain setter maps every other value
		/// to unknown.
		/// </summary>
		private int uriDomain = ProviderConstants.PROVIDER_DESTINATION_TYPE_UNKNOWN;
		private string uriName = "";
		private string uriQMName = "";
		private Hashtable uriProps = new Hashtable();

		private const string TOPIC_PREFIX = "topic://";
		private const string QUEUE_PREFIX = "queue://";

		// WMQ publication wildcard characters
		private const char SUBTOPIC_MATCHMANY_CHAR = '#';
      
		private const char SUBTOPIC_MATCHONE_CHAR = '+';
		private const char SUBTOPIC_SEPARATOR_CHAR = '/';



		/// <summary>
		/// Constructor
		/// </summary>
		public WmqDestinationURIParser()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "<init>()");
			// Resets fields and caches.
			Initialise();
			if (tc.EntryEnabled) Tr.Exit(tc, "<init>()");
		}


		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="uri"></param>							
		public WmqDestinationURIParser(string uri)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "<init>(String)", uri);
			Initialise();
			URI = uri;
			if (tc.EntryEnabled) Tr.Exit(tc, "<init>(String)");
		}


		/// <summary>
		/// Gets the Destination domain
		/// </summary>
		public int Domain
		{
			get
			{
				if (tc.DebugEnabled) Tr.Debug(tc, "Domain.Get()", uriDomain);
				return uriDomain;
			}

			set
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "Domain.Set(int)", value);
				// For example, any value other than the queue or topic constants leaves the domain
				// unknown, which makes the getter emit a bare "://" prefix.
				switch(value)
				{
					case ProviderConstants.PROVIDER_DESTINATION_TYPE_QUEUE:
					case ProviderConstants.PROVIDER_DESTINATION_TYPE_TOPIC:
						uriDomain = value;
						break;
					default:
						uriDomain = ProviderConstants.PROVIDER_DESTINATION_TYPE_UNKNOWN;
						break;
				}
				// Only the base fragment depends on the domain; the cached query text stays valid.
				uriOutputTxtBaseCacheValid = false;
				if (tc.EntryEnabled) Tr.Exit(tc, "Domain.Set(int)");
			}
		}


		/// <summary>
		/// Gets the destination name
		/// </summary>
		public string DestinationName
		{
			get
			{
				if (tc.DebugEnabled) Tr.Debug(tc, uriName);
				return uriName;
			}
                        
			set
			{
				if (tc.DebugEnabled) Tr.Debug(tc, value);
				// Null is stored as an empty string, so code that reads this property, such as the
				// wildcard checks, gets a string rather than null.
				uriName = ((value == null) ? "" : value);
				uriOutputTxtBaseCacheValid = false;
			}
		}
                        
                        
		/// <summary>
		/// Gets the queue manager name
		/// </summary>
		public string QmName
		{
			get
			{
				if (tc.DebugEnabled) Tr.Debug(tc, uriQMName);
				return uriQMName;
			}
                        
			set
			{
				if (tc.DebugEnabled) Tr.Debug(tc, value);
				uriQMName = ((value == null) ? "" : value);
				uriOutputTxtBaseCacheValid = false;
			}
		}


		/// <summary>
		/// Gets the various properties associated with this Destination,
		/// such as queue and destination attributes.
		/// </summary>
		public Hashtable Properties
		{
			get
			{
				if (tc.DebugEnabled) Tr.Debug(tc, "Props.Get", uriProps);
				return uriProps;
			}
                        
			set
			{
				if (tc.DebugEnabled) Tr.Debug(tc, "Props.Set", value);
				if (value != null)
				{
					// A null assignment is ignored and the old table kept. The getter hands out
					// the live table, and the query cache is invalidated only here, so edits made
					// directly to the returned table are not reflected in URI text that is already
					// cached.
					uriProps = value;
					uriOutputTxtPropsCacheValid = false;
				}
			}
		}


		/// <summary>
		/// Gets the URI of this Destination
		/// </summary>
		public string URI
		{
			get
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "getURI()");

				StringBuilder sb = new StringBuilder();

				// The base is rebuilt from the fields only after one of the Domain,
				// DestinationName or QmName setters has cleared the flag.
				if (uriOutputTxtBaseCacheValid)
				{
					sb.Append(uriOutputTxtBaseCache);
				}
				else
				{
					if (uriDomain == ProviderConstants.PROVIDER_DESTINATION_TYPE_QUEUE)
					{
						sb.Append(QUEUE_PREFIX);
						sb.Append(uriQMName);
						sb.Append("/");
					}
					else if (uriDomain == ProviderConstants.PROVIDER_DESTINATION_TYPE_TOPIC)
					{
						sb.Append(TOPIC_PREFIX);
					}
					else
					{
						// With an unknown domain the text becomes "://" followed by the name.
						sb.Append("://");
					}

					sb.Append(uriName);
					uriOutputTxtBaseCache = sb.ToString();
					uriOutputTxtBaseCacheValid = true;
				}

				if (uriOutputTxtPropsCacheValid)
				{
					sb.Append(uriOutputTxtPropsCache);
				}
				else
				{
					bool first = true;

					StringBuilder sbtmp = new StringBuilder();

					// Hashtable order is not defined, so the order of pairs in the output can
					// differ from the order in which they were parsed or added.
					IEnumerator enumerator = uriProps.Keys.GetEnumerator();
					while (enumerator.MoveNext())
					{
						string key = (string)enumerator.Current;
						string escapedKey = AddEscapes(key);
                        string val = uriProps[key] == null ? "" : uriProps[key].ToString();
						// The value under the "ibmxml" key is written without URL escaping; every
						// other key and value goes through AddEscapes.
						if (!escapedKey.Equals("ibmxml")) val = AddEscapes(val);

						if (first) sbtmp.Append("?");
						else       sbtmp.Append("&");

						sbtmp.Append(escapedKey).Append("=").Append(val);

						first = false;
					}
					// Assigned to the field so that later reads reuse the query text until
					// Properties is replaced.
					string uriOutputTxtPropsCache = sbtmp.ToString();
					sb.Append(uriOutputTxtPropsCache);
					this.uriOutputTxtPropsCache = uriOutputTxtPropsCache;
					uriOutputTxtPropsCacheValid = true;
				}  

				string result = sb.ToString();

				if (tc.EntryEnabled) Tr.Exit(tc, "getURI()", result);
				return result;
			}
                        
			set
			{
				if (tc.EntryEnabled) Tr.Entry(tc, "setUri(String)", value);

				string uri = value;
				string uriPropsTxt = "";
				string uriOutputTxt = "";
				bool isQueueOrTopicURI = false;

				// Null or whitespace-only text is rejected before any field is changed.
				if ((uri == null) || (uri.Trim().Length == 0))
				{
					Hashtable arguments = new Hashtable();
					arguments.Add("XMSC_DESTINATION_NAME", uri);
					InvalidDestinationException ide = (InvalidDestinationException)XMSErrUtil.NewException(typeof(InvalidDestinationException), "XMSCMQ0005", new object[]{arguments}, null, this);
					if (tc.DebugEnabled) Tr.Exception(tc, ide);
					throw ide;
				}

				uri = uri.Trim();

				string tmp = uri;
				if (tmp.StartsWith(QUEUE_PREFIX) && uriDomain != ProviderConstants.PROVIDER_DESTINATION_TYPE_TOPIC)
				{
					uriDomain = ProviderConstants.PROVIDER_DESTINATION_TYPE_QUEUE;
					tmp = tmp.Substring(QUEUE_PREFIX.Length);
					int nextSlash = tmp.IndexOf("/");
					if (nextSlash == 0)
					{
						tmp = tmp.Substring(1);
					}
					else if (nextSlash > 0)
					{
						uriQMName = tmp.Substring(0, nextSlash);
						tmp = tmp.Substring(nextSlash + 1);
					}
					else
					{
						// With no slash, the whole remainder is the name and the queue manager
						// name keeps its previous value.
						tmp = tmp.Substring(0);
					}
					isQueueOrTopicURI = true;
				}
				else if (tmp.StartsWith(TOPIC_PREFIX) && uriDomain != ProviderConstants.PROVIDER_DESTINATION_TYPE_QUEUE)
				{
					uriDomain = ProviderConstants.PROVIDER_DESTINATION_TYPE_TOPIC;
					tmp = tmp.Substring(TOPIC_PREFIX.Length);
					isQueueOrTopicURI = true;
				}

				// Only queue: and topic: URIs can have properties
				// attached, so let's look at this one for stuff.

				if (uri.StartsWith(TOPIC_PREFIX) || uri.StartsWith(QUEUE_PREFIX))
				{
					// Properties are parsed only when a prefix branch above was taken, not merely
					// when the text starts with a prefix.
					if (isQueueOrTopicURI)
					{
						int propsStart = tmp.IndexOf('?');
						if (propsStart > 0)
						{
							string propTxt = tmp.Substring(propsStart + 1);
							uriPropsTxt = tmp.Substring(propsStart);
							uriOutputTxt = uri.Substring(0, uri.Length - uriPropsTxt.Length);
							tmp = tmp.Substring(0, propsStart);

							string[] pairs = propTxt.Split('&');
							foreach(String pair in pairs)
							{
								int equal = pair.IndexOf('=');
								// Pairs with no '=' or with an empty key (such as "=v") are
								// skipped.
								if (equal > 0)
								{
									string key = pair.Substring(0, equal);
									string val = pair.Substring(equal + 1); 

									try 
									{
										// UrlDecode turns '+' into a space and %XX sequences into
										// UTF-8 characters, which reverses AddEscapes.
										key = HttpUtility.UrlDecode(key, Encoding.UTF8);
										val = HttpUtility.UrlDecode(val, Encoding.UTF8);
									}
									catch (Exception e)
									{
										if (tc.DebugEnabled) Tr.Exception(tc, e);

										Hashtable arguments = new Hashtable();
										arguments.Add("XMSC_DESTINATION_NAME", uri);

										InvalidDestinationException ide = (InvalidDestinationException)XMSErrUtil.NewException(typeof(InvalidDestinationException), "XMSCMQ0005", new object[]{e, arguments}, e, this);
										if (tc.DebugEnabled) Tr.Exception(tc, ide);
										throw ide;
									}

									// Hashtable.Add throws on a key that is already present,
									// whether it is repeated in this query or left over from an
									// earlier assignment, because the table is not cleared before
									// parsing.
									uriProps.Add(key, val);
								}
							}
						}
						else
						{
							uriOutputTxt = uri;
							uriPropsTxt = "";
						}
					}
				}

				tmp = tmp.Trim();
				// The remaining name must be non-empty and contain neither "://" nor a space.
				if (tmp == null ||
					tmp.Equals("") ||
					tmp.IndexOf("://") != -1 ||
					tmp.IndexOf(" ") != -1)
				{
					Hashtable arguments = new Hashtable();
					arguments.Add("XMSC_DESTINATION_NAME", uri);

					InvalidDestinationException ide = (InvalidDestinationException)XMSErrUtil.NewException(typeof(InvalidDestinationException), "XMSCMQ0005", new object[]{arguments}, null, this);
					if (tc.DebugEnabled) Tr.Exception(tc, ide);
					throw ide;
				}
				uriName = tmp;

				// Only parsed queue or topic URIs refill both caches. Otherwise the base cache is
				// marked for rebuilding.
				if (isQueueOrTopicURI)
				{
					// The cached text comes from the input string, so a later URI read returns the
					// original text rather than a rebuilt form.
					uriOutputTxtBaseCache = uriOutputTxt;
					uriOutputTxtPropsCache = uriPropsTxt;
					uriOutputTxtBaseCacheValid = true;
					uriOutputTxtPropsCacheValid = true;
				}
				else
				{
					// For plain names the query cache is left as it was, because the properties
					// did not change.
					uriOutputTxtBaseCacheValid = false;
				}

				if (tc.EntryEnabled) Tr.Exit(tc, "setUri(String)");

			}
		}
            

		/// <summary>
		/// Copy contents of the destination URL parser object into the given 
		/// XmsPropertyContext.
		/// </summary>
		public virtual void GetPropsIntoPropertyContext(XmsPropertyContext jmsProps)
		{   
			if (tc.EntryEnabled) Tr.Entry(tc, "GetPropsIntoPropertyContext(XmsPropertyContext)", jmsProps);

			IEnumerator enumerator = uriProps.Keys.GetEnumerator();
			while(enumerator.MoveNext()) 
			{
				string key = (string)enumerator.Current;
				object val = uriProps[key];
				// Every value is passed on as a string via ToString, and a null value is passed as
				// null.
				jmsProps.SetStringProperty(key, val == null ? null : val.ToString());
			}

			if (tc.EntryEnabled) Tr.Exit(tc, "GetPropsIntoPropertyContext(XmsPropertyContext)");
		}
                
		/// <summary>
		/// Searches for either JMS or MQ wildcard in the destination name. replicates WSMQ behavior 
		/// </summary>
		public bool ContainsAnyWildcard(int brokerVersion)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "containsAnyWildcard(int)", brokerVersion);

			string name = null;

			name = DestinationName;
			if (name != null)
			{
				// For the V1 broker version, '*' and '?' anywhere in the name count as wildcards.
				// For any other version, '+' or '#' anywhere counts, so "a+b" returns true here
				// even though ContainsWildcard would return false for it.
				if (brokerVersion == WMQConstants.WMQ_BROKER_V1)
				{
					if ((name.IndexOf('*') >= 0) || (name.IndexOf('?') >= 0))
					{
						if (tc.EntryEnabled) Tr.Exit(tc, "containsAnyWildcard(int)", true, 1);
						return true;
					}
				}
				else
				{
					if ((name.IndexOf('+') >= 0) || (name.IndexOf('#') >= 0))
					{
						if (tc.EntryEnabled) Tr.Exit(tc, "containsAnyWildcard(int)", true, 2);
						return true;
					}
				}
			}

			if (tc.EntryEnabled) Tr.Exit(tc, "containsAnyWildcard(int)", false, 3);
			return false;
		}

		/// <summary>
		/// Checks for '#', '+', '/#' and '/+' to note presence of a wildcard
		/// </summary>
		public bool ContainsWildcard()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "containsWildcard()");

			bool containsWildcard = false;
			string inpTopic = null;

			inpTopic = DestinationName;

			// Unlike ContainsAnyWildcard, this counts '#' or '+' only where it stands as a whole
			// topic level, as the finders below check.
			if (FindFirstMatchManyWildcard(inpTopic) >= 0 || FindFirstMatchOneWildcard(inpTopic) >= 0)
			{
				containsWildcard = true;
			}

			if (tc.EntryEnabled) Tr.Exit(tc, "containsWildcard()", containsWildcard);
			return containsWildcard;
		}


		/// <summary>
		/// Locates the position of '#' characters in a topic pattern. If this is 
		/// greater than zero it returns the index to the first '#' character. 
		/// It returns less than zero if either the topic is null, or the index is 
		/// not valid for a wildcard placement ( '#' not in position 0, or not directly
		/// behind a '/', where '#' is not last character in topic
		/// </summary>
		private int FindFirstMatchManyWildcard(String topic)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "findFirstMatchManyWildcard(String)", topic);

			int index = -1;

			// Checks run in this order: the whole topic is "#", a leading "#/", the first "/#/",
			// and finally a trailing "/#". The first match wins, and -1 means none was found.
			int topicLen = topic.Length;
			if (topic == null || topicLen == 0)
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "findFirstMatchManyWildcard(String)", index, 1);
				return index;
			}

			if (topicLen == 1)
			{
				if (topic[0] == SUBTOPIC_MATCHMANY_CHAR)
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "findFirstMatchManyWildcard(String)", 0, 2);
					return 0;
				}

				if (tc.EntryEnabled) Tr.Exit(tc, "findFirstMatchManyWildcard(String)", index, 3);
				return index;
			}

			if (topic[0] == SUBTOPIC_MATCHMANY_CHAR && topic[1] == SUBTOPIC_SEPARATOR_CHAR)
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "findFirstMatchManyWildcard(String)", 0, 4);
				return 0;
			}

			// Returns the position of the '#' itself, one past the found slash. For example,
			// "a/#/b" finds "/#/" at 1 and returns 2.
			index = topic.IndexOf(SUBTOPIC_SEPARATOR_CHAR + "" + SUBTOPIC_MATCHMANY_CHAR + SUBTOPIC_SEPARATOR_CHAR);
			if (index != -1)
			{
				int correctIndex = index + 1;
				if (tc.EntryEnabled) Tr.Exit(tc, "findFirstMatchManyWildcard(String)", correctIndex, 5);
				return correctIndex;
			}

			// For example, "a/#" has length 3, so this returns 2. A '#' glued to text, as in "a#",
			// returns -1.
			if (topic[topicLen - 2] == SUBTOPIC_SEPARATOR_CHAR && topic[topicLen - 1] == SUBTOPIC_MATCHMANY_CHAR)
			{
				int correctIndex = topicLen - 1;
				if (tc.EntryEnabled) Tr.Exit(tc, "findFirstMatchManyWildcard(String)", correctIndex, 6);
				return correctIndex;
			}

			if (tc.EntryEnabled) Tr.Exit(tc, "findFirstMatchManyWildcard(String)", index, 7);
			return index;
		}


		/// <summary>
		/// Locates the position of '+' characters in a topic pattern. If this is 
		/// greater than zero it returns the index to the first '+' character. 
		/// It returns less than zero if either the topic is null, or the index is 
		/// not valid for a wildcard placement ( '+' not in position 0, or not directly
		/// behind a '/', where '+' is not last character in topic
		/// </summary>
		private int FindFirstMatchOneWildcard(String topic)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "findFirstMatchOneWildcard(String)", topic);

			int index = -1;

			// The same positional checks as the multi-level finder, applied to '+'. For example,
			// "+/a" returns 0, "a/+/b" returns 2, and "a+" returns -1.
			int topicLen = topic.Length;
			if (topic == null || topicLen == 0)
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "findFirstMatchOneWildcard(String)", index, 1);
				return index;
			}

			if (topicLen == 1)
			{
				if (topic[0] == SUBTOPIC_MATCHONE_CHAR)
				{
					if (tc.EntryEnabled) Tr.Exit(tc, "findFirstMatchOneWildcard(String)", 0, 2);
					return 0;
				}

				if (tc.EntryEnabled) Tr.Exit(tc, "findFirstMatchOneWildcard(String)", index, 3);
				return index;
			}

			if (topic[0] == SUBTOPIC_MATCHONE_CHAR && topic[1] == SUBTOPIC_SEPARATOR_CHAR)
			{
				if (tc.EntryEnabled) Tr.Exit(tc, "findFirstMatchOneWildcard(String)", 0, 4);
				return 0;
			}

			index = topic.IndexOf(SUBTOPIC_SEPARATOR_CHAR + "" + SUBTOPIC_MATCHONE_CHAR + SUBTOPIC_SEPARATOR_CHAR);
			if (index != -1)
			{
				int correctIndex = index + 1;
				if (tc.EntryEnabled) Tr.Exit(tc, "findFirstMatchOneWildcard(String)", correctIndex, 5);
				return correctIndex;
			}

			if (topic[topicLen - 2] == SUBTOPIC_SEPARATOR_CHAR && topic[topicLen - 1] == SUBTOPIC_MATCHONE_CHAR)
			{
				int correctIndex = topicLen - 1;
				if (tc.EntryEnabled) Tr.Exit(tc, "findFirstMatchOneWildcard(String)", correctIndex, 6);
				return correctIndex;
			}

			if (tc.EntryEnabled) Tr.Exit(tc, "findFirstMatchOneWildcard(String)", index, 7);
			return index;
		}


		/// <summary>
		/// Iniialises this URI object to the known 'defaults' 
		/// </summary>
		private void Initialise()
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "initialise()");

			uriOutputTxtBaseCacheValid = false;
			uriOutputTxtPropsCacheValid = false;
			uriOutputTxtBaseCache = "";
			uriOutputTxtPropsCache = "";

			uriDomain = ProviderConstants.PROVIDER_DESTINATION_TYPE_UNKNOWN;
			uriName = "";
			uriQMName = "";
			// The table is cleared in place rather than replaced, so any reference obtained
			// earlier through Properties sees it emptied.
			uriProps.Clear();

			if (tc.EntryEnabled) Tr.Exit(tc, "initialise()");
		}


		/// <summary>
		/// URL-encodes text as UTF-8, with spaces becoming '+'. If encoding throws, the exception
		/// is traced and the input is returned unchanged.
		/// </summary>
		private string AddEscapes(string txt)
		{
			if (tc.EntryEnabled) Tr.Entry(tc, "AddEscapes(String)", txt);

			string ret = txt;
			try
			{
				ret = HttpUtility.UrlEncode(txt, Encoding.UTF8);
			}
			catch (IOException ioe)
			{
				if (tc.DebugEnabled) Tr.Exception(tc, ioe);
			}
			catch (Exception e)
			{
				if (tc.DebugEnabled) Tr.Exception(tc, e);
			}

			if (tc.EntryEnabled) Tr.Exit(tc, "AddEscapes(String)", ret);

			return ret;
		}

		/// <summary>
		/// Static constructor required to init the trace before first use
		/// </summary>
		static WmqDestinationURIParser()
		{
			// Registers the trace component and message catalogue used by every trace call in this
			// class.
			tc = Tr.Register(typeof(WmqDestinationURIParser), "WMQClient", "IBM.XMS.NLS.CWSMQMessages");

			if (tc.DebugEnabled) Tr.Debug(tc, "static", "SCCS id", "@(#) clients/dotnetclient/src/code/Wmq/Impl/WmqDestinationURIParser.cs, netClient, nn200, nn200-L140304  1.7.1.2 10/08/14 20:05:21");
		}

	}
}
