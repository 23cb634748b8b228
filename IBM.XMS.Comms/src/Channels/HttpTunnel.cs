/*
 * Keeps the state of one HTTP tunnel session in a single locked Hashtable of short string keys,
 * and carries that state across HTTP messages. On the way out, AdjustRequest writes the state into
 * a query string on a fixed tunnel path, and AdjustResponse writes it into one cookie. On the way
 * in, DigestRequest and DigestResponse parse the URI or cookies through ParseProperties and pass
 * the result to ResetSessionProperties. That method keeps the local id and sequence numbers,
 * restores the default retry interval, and then lays the incoming values over them. Close and
 * pause are flags marked by a key being present, and DigestResponse restarts the given channel
 * when the session is closed.
 */
using System;
using System.Collections;
using System.Text;
using IBM.XMS.Util;

namespace IBM.XMS.Comms.Channels
{
		/// <summary>
		/// This class represents a tunnel driver.  Tunnel functionality is encapsulated by this class.  When
		/// an instance of this class is used within an HttpTunnelChannel, a sequence of HttpRequest and
		/// HttpResponse become a tunnel.  This means that no leftover data is allowed on a connection at the
		/// end of a request-response or a sequence of request-response pairs.  The software could at any time
		/// disconnect and bind off a new connection.  Session IDs are used to map a sequence of requests
		/// and responses to logical tunnel instances.  As HTTP messages are transferred, state information about
		/// the session is held in HTTP headers called cookies and in the URI.
		/// </summary>
		internal class HttpTunnel : HttpWatcher
		{
				private static readonly TraceComponent tc = Tr.Register(typeof(HttpTunnel), "XmsComms", "IBM.XMS.NLS.CWSICMessages");
				/// <summary>
				/// All session state lives here under the keys below, and every reader and writer
				/// locks SyncRoot. Values parsed from a URI or cookie are strings, while the
				/// sequence setters store ints, so the getters convert either form.
				/// </summary>
				private volatile Hashtable sessionProperties = new Hashtable();

				/// <summary>
				/// These keys serve both as query parameter names in GenerateUri and as property
				/// names inside the cookie, so changing one changes both wire formats.
				/// </summary>
				private static readonly String PROP_ID = "id";
				private static readonly String PROP_POLL = "pol";
				private static readonly String PROP_CLOSE_SESSION = "clo";
				private static readonly String PROP_PAUSE_SESSION = "pau";
				private static readonly String PROP_SERVER_SEQUENCE = "ssq";
				private static readonly String PROP_CLIENT_SEQUENCE = "csq";
				private static readonly String PROP_CLIENT_RETRY_INTERVAL = "rti";
				/// <summary>
				/// A cookie looks like tcsid.7=id~7|rti~400: the prefix and session id form the
				/// cookie name, '=' ends the name, and the properties inside are split by '|' and
				/// '~'. A URI query uses '&amp;' and '=' instead, as in id=7&amp;rti=400.
				/// </summary>
				private static readonly String COOKIE_PREFIX = "tcsid.";
				private static readonly char COOKIE_PROP_DELIM = '|';
				private static readonly char COOKIE_PROP_ASSIGN = '~';
				private static readonly char COOKIE_ASSIGN = '=';
				private static readonly char COOKIE_DELIM = ';';
				private static readonly char HTTP_PROP_DELIM = '&';
				private static readonly char HTTP_PROP_ASSIGN = '=';
				private static readonly char QUERY_DELIM = '?';
				/// <summary>
				/// Kept as a string so that it matches values parsed from the peer; RetryInterval
				/// turns it back into a number with int.Parse.
				/// </summary>
				private static readonly String DEFAULT_RETRY_INTERVAL = Convert.ToString(400);

				private static readonly String TUNNEL_URI = "/IBM_HTTP_TUNNEL/";
				/// <summary>
				/// ClientSequence reports this value when csq is absent or zero, and
				/// InitClientSequence stores it before the first POST.
				/// </summary>
				private const int CSQ_START_NUMBER = 1;
				private const String STATUS = "Status";

				/// <summary>
				/// Gives rti a value from construction on, so RetryInterval can parse it before any
				/// message has arrived.
				/// </summary>
				private void Init()
				{
						this.SetProperty(PROP_CLIENT_RETRY_INTERVAL, DEFAULT_RETRY_INTERVAL);
				}

				internal HttpTunnel()
				{
						if (tc.EntryEnabled)
								Tr.Entry(tc,"HttpTunnel");
						Init();
						if (tc.EntryEnabled)
								Tr.Exit(tc,"HttpTunnel");
				}

				/// <summary>
				/// Closed and Paused are flags marked by presence: setting true stores the key with
				/// an empty value, setting false removes it, and the getter only tests for the key.
				/// A clo or pau key sent by the peer with any value therefore also reads as true.
				/// </summary>
				internal bool Closed
				{
						get
						{
								bool retValue = false;
								lock (sessionProperties.SyncRoot)
								{
										if (sessionProperties.ContainsKey(PROP_CLOSE_SESSION))
										{
												retValue = true;
										}
								}
								return retValue;
						}
						set
						{
								lock (sessionProperties.SyncRoot)
								{
										if (value)
										{
												sessionProperties[PROP_CLOSE_SESSION] = "";
										}
										else
										{
												if (sessionProperties.ContainsKey(PROP_CLOSE_SESSION))
												{
														sessionProperties.Remove(PROP_CLOSE_SESSION);
												}
										}
								}
						}
				}

				internal bool Paused
				{
						get
						{
								bool retValue = false;
								lock (sessionProperties.SyncRoot)
								{
										if (sessionProperties.ContainsKey(PROP_PAUSE_SESSION))
										{
												retValue = true;
										}
								}
								return retValue;
						}
						set
						{
								lock (sessionProperties.SyncRoot)
								{
										if (value)
										{
												sessionProperties[PROP_PAUSE_SESSION] = "";
										}
										else
										{
												if (sessionProperties.ContainsKey(PROP_PAUSE_SESSION))
												{
														sessionProperties.Remove(PROP_PAUSE_SESSION);
												}
										}
								}
						}
				}

				/// <summary>
				/// This is thread safe
				/// </summary>
				private int SessionId
				{
						get
						{
								// A missing id reads as 0, which ParseCookies treats as no session
								// yet and replaces with the first id it sees.
								int retValue = 0;
								lock (sessionProperties.SyncRoot)
								{
										if (sessionProperties.ContainsKey(PROP_ID))
										{
												retValue = Convert.ToInt32((String) sessionProperties[PROP_ID]);
										}
								}
								return retValue;
						}
						set
						{
								lock (sessionProperties.SyncRoot)
								{
										sessionProperties[PROP_ID] = Convert.ToString(value);
								}
						}
				}

				/// <summary>
				/// This is thread safe
				/// </summary>
				public int ServerSequence
				{
						get
						{
								int retValue = 0;
								try
								{
										lock (sessionProperties.SyncRoot)
										{
												// Convert.ToInt32 accepts both the int stored by the
												// setter and the string left by
												// ResetSessionProperties; a missing key gives null,
												// which converts to 0.
												retValue = Convert.ToInt32(sessionProperties[PROP_SERVER_SEQUENCE]);
										}
								}
								catch (System.InvalidCastException) {}
								return retValue;
						}
						set
						{
								lock (sessionProperties.SyncRoot)
								{
										sessionProperties[PROP_SERVER_SEQUENCE] = value;
								}
						}
				}

				/// <summary>
				/// This is thread safe
				/// </summary>
				public void IncrementClientSequenceNumber()
				{
						if (tc.EntryEnabled)
								Tr.Entry(tc,"IncrementClientSequenceNumber");
						// The read and write of ClientSequence both run under this one lock, and
						// the same thread re-enters the nested locks inside the property. With csq
						// absent the read gives 1, so the first increment stores 2.
						lock (sessionProperties.SyncRoot)
						{
								this.ClientSequence += 1;
								if (tc.DebugEnabled)
										Tr.Debug(tc,"csq is now "+this.ClientSequence);
						}
						if (tc.EntryEnabled)
								Tr.Exit(tc,"IncrementClientSequenceNumber");
				}

				/// <summary>
				/// This is thread safe
				/// </summary>
				public void IncrementServerSequenceNumber()
				{
						if (tc.EntryEnabled)
								Tr.Entry(tc,"IncrementServerSequenceNumber");
						// This is the same single-lock increment as the client counter, but an
						// absent ssq reads as 0, so the first increment stores 1.
						lock (sessionProperties.SyncRoot)
						{
								this.ServerSequence += 1;
						}
						if (tc.EntryEnabled)
								Tr.Exit(tc,"IncrementServerSequenceNumber");
				}

				/// <summary>
				/// This is thread safe
				/// </summary>
				public int ClientSequence
				{
						get
						{
								int retValue = CSQ_START_NUMBER;
								try
								{
										lock (sessionProperties.SyncRoot)
										{
												// A missing key also converts to 0, and zero is
												// reported as 1; so an unset csq gives 1, and a csq
												// of 5 gives 5.
												retValue = Convert.ToInt32(sessionProperties[PROP_CLIENT_SEQUENCE]);
												if (retValue == 0)
														retValue = CSQ_START_NUMBER;
										}
								}
								catch (System.InvalidCastException) {}
								return retValue;
						}
						set
						{
								if (tc.EntryEnabled)
										Tr.Entry(tc,"ClientSequence_set");
								lock (sessionProperties.SyncRoot)
								{
										sessionProperties[PROP_CLIENT_SEQUENCE] = value;
								}
								if (tc.EntryEnabled)
										Tr.Exit(tc,"ClientSequence_set");
						}
				}

				/// <summary>
				/// This is thread safe
				/// </summary>
				public int PollInterval
				{
						get
						{
								// pol exists only after the peer has sent it; without that key
								// int.Parse receives null and throws.
								return int.Parse(this.GetProperty(PROP_POLL));
						}
				}

				/// <summary>
				/// This is thread safe
				/// </summary>
				public int RetryInterval
				{
						get
						{
								// Every ResetSessionProperties puts rti back to 400 before it lays
								// the incoming values over it, so this value is 400 unless the
								// latest URI or cookie carried its own rti.
								return int.Parse(this.GetProperty(PROP_CLIENT_RETRY_INTERVAL));
						}
				}

				/// <summary>
				/// This is thread safe
				/// </summary>
				public bool SessionPaused
				{
						get
						{
								String wasSessionPaused = null;
								bool retValue;
								// Reading consumes the flag: a paused result removes pau, so the
								// next read returns false until the peer sends pau again or Paused
								// is set. ContinueWithTransmission only tests the key.
								lock (sessionProperties.SyncRoot)
								{
										wasSessionPaused = (String) sessionProperties[PROP_PAUSE_SESSION];
								}
								retValue = false;
								if (wasSessionPaused != null)
								{
										// An empty value, as the Paused setter stores, means
										// paused; any other value is read by Convert.ToBoolean.
										retValue = wasSessionPaused.Length == 0 || Convert.ToBoolean(wasSessionPaused);
										lock (sessionProperties.SyncRoot)
										{
												sessionProperties.Remove(PROP_PAUSE_SESSION);
										}
								}
								return retValue;
						}
				}

				/// <summary>
				/// This is NOT thread safe.
				/// </summary>
				public String GenerateUri(bool isPost)
				{
						if (tc.EntryEnabled)
								Tr.Entry(tc,"GenerateUri");
						StringBuilder uri = new StringBuilder();
						uri.Append(TUNNEL_URI);
						String[] excludeProps;
						// A POST leaves out the server sequence and a GET leaves out the client
						// sequence, so each direction carries only its own counter. With id=7,
						// csq=3, ssq=2 and rti=400, a POST gives
						// /IBM_HTTP_TUNNEL/?id=7&csq=3&rti=400, with the pairs in Hashtable
						// enumeration order.
						if (isPost)
						{
								excludeProps = new String[]{PROP_SERVER_SEQUENCE};
						}
						else
						{
								excludeProps = new String[]{PROP_CLIENT_SEQUENCE};
						}
						String query = GeneratePropertyString(HTTP_PROP_DELIM, HTTP_PROP_ASSIGN, excludeProps);
						// The '?' is added even when the query is empty; ParseUri finds the query
						// by the first '?'.
						uri.Append(QUERY_DELIM);
						uri.Append(query);
						if (tc.DebugEnabled)
								Tr.Debug(tc,"uri is "+uri);
						if (tc.EntryEnabled)
								Tr.Exit(tc,"GenerateUri");
						return uri.ToString();
				}

				/// <summary>
				/// This calls GeneratePropertyString
				/// </summary>
				private String GenerateCookieString()
				{
						// The empty exclusion list puts every property into the cookie, both
						// sequence numbers included.
						return GeneratePropertyString(COOKIE_PROP_DELIM, COOKIE_PROP_ASSIGN, new String[0]);
				}

				private String GeneratePropertyString(char delim, char assign, String[] excludeProps)
				{
						if (tc.EntryEnabled)
								Tr.Entry(tc,"GeneratePropertyString");
						StringBuilder sb = new StringBuilder("");
						IDictionaryEnumerator myEnumerator = null;
						lock (sessionProperties.SyncRoot)
						{
								// Enumerating under the lock stops other locked writers from
								// changing the table mid-walk, which would make MoveNext throw.
								myEnumerator = sessionProperties.GetEnumerator();

								bool first = true;
								while (myEnumerator.MoveNext())
								{
										bool excluded = false;
										// An exclusion list of a few keys is scanned linearly for
										// each property.
										for (int i = 0;i < excludeProps.Length;i++)
										{
												if (excludeProps[i].Equals((String) myEnumerator.Key))
												{
														excluded = true;
														break;
												}
										}
										if (!excluded)
										{
												if (tc.DebugEnabled) Tr.Debug(tc,"pout: "+myEnumerator.Key+myEnumerator.Value);
												// The delimiter goes before every included pair
												// except the first, so the result has no leading or
												// trailing separator; when no pair is included the
												// result is empty.
												if (!first)
												{
														sb.Append(delim);
												}
												first = false;
												sb.Append((String) myEnumerator.Key+assign+myEnumerator.Value.ToString());
										}
								}
						}
						if (tc.EntryEnabled)
								Tr.Exit(tc,"GeneratePropertyString");
						return sb.ToString();
				}

				/// <summary>
				/// This is thread safe.
				/// </summary>
				public ArrayList CreateSessionCookie()
				{
						if (tc.EntryEnabled)
								Tr.Entry(tc,"CreateSessionCookie");
						String singleCookie = null;
						ArrayList cookieList = new ArrayList(1);
						try
						{
								String cookieString = GenerateCookieString();
								if (tc.DebugEnabled)
										Tr.Debug(tc,"CreateSessionCookie string is "+cookieString);
								// SessionId is 0 until an id is set or received, which gives a
								// cookie named tcsid.0.
								singleCookie = COOKIE_PREFIX+this.SessionId+COOKIE_ASSIGN+cookieString;
								if (tc.DebugEnabled)
										Tr.Debug(tc,"CreateSessionCookie: "+singleCookie);
								cookieList.Add(singleCookie);
						}
						catch (System.ArgumentException ex)
						{
								// On an ArgumentException the failure is recorded and the returned
								// list stays empty.
								FFDCFilter.ProcessException(ex, "IBM.XMS.Comms.Channels.HttpTunnel.CreateSessionCookie", "XMS_COMMS_3", this);
						}
						if (tc.EntryEnabled)
								Tr.Exit(tc,"CreateSessionCookie");
						return cookieList;
				}

				/// <summary>
				/// This is thread safe
				/// </summary>
				public void ParseUri(String uri)
				{
						if (tc.EntryEnabled)
								Tr.Entry(tc,"ParseUri");
						// A URI outside the tunnel path is rejected before any session state is
						// touched.
						if (!uri.StartsWith(TUNNEL_URI))
						{
								throw new System.ArgumentException("The string "+uri+" does not begin with "+TUNNEL_URI);
						}
						// Everything after the first '?' is the query, so
						// /IBM_HTTP_TUNNEL/?id=7&pol=5 gives id=7&pol=5. With no '?', IndexOf
						// gives -1 and the whole URI is parsed as the query.
						String query = uri.Substring(uri.IndexOf(QUERY_DELIM)+1);
						if (tc.DebugEnabled)
								Tr.Debug(tc,"the query is "+query);
						Hashtable newSessionProperties = ParseProperties(query, HTTP_PROP_DELIM, HTTP_PROP_ASSIGN);
						// Replacing rather than merging means that local flags such as clo or pau
						// disappear unless this URI carries them; the id and sequence numbers
						// survive.
						ResetSessionProperties(newSessionProperties);
						if (tc.EntryEnabled)
								Tr.Exit(tc,"ParseUri");
				}

				/// <summary>
				/// This is thread safe.
				/// </summary>
				public void ParseCookies(ArrayList cookieList)
				{
						if (tc.EntryEnabled)
								Tr.Entry(tc,"ParseCookies");
						if (cookieList != null)
						{
								Hashtable retValue = null;
								IEnumerator myEnum = cookieList.GetEnumerator();
								while (myEnum.MoveNext())
								{
										String cookieHeader = (String) (myEnum.Current);
										if (tc.DebugEnabled)
												Tr.Debug(tc,"ParseCookies "+cookieHeader);
										// One header may hold several cookies separated by ';'.
										// Any piece without '=' aborts the whole parse with an
										// ArgumentException, before the state is reset.
										IEnumerator cookieEnum = cookieHeader.Split(COOKIE_DELIM).GetEnumerator();
										while (cookieEnum.MoveNext())
										{
												String singleCookie = (String)cookieEnum.Current;
												if (singleCookie.IndexOf(COOKIE_ASSIGN) < 0)
												{
														throw new ArgumentException("Unknown cookie format:"+singleCookie);
												}
												else
												{
														String outerCookieName = singleCookie.Substring(0, singleCookie.IndexOf(COOKIE_ASSIGN));
														String outerCookieValue = singleCookie.Substring(singleCookie.IndexOf(COOKIE_ASSIGN)+1);
														if (tc.DebugEnabled)
																Tr.Debug(tc,"ParseSessionProperties: cookie: "+outerCookieName+"="+outerCookieValue);		
														// The prefix is searched for anywhere in the name,
														// so a space left after the ';' split does not hide
														// it.
														int senderIdStart = outerCookieName.IndexOf(COOKIE_PREFIX);
														if (senderIdStart != -1)
														{
																int senderIdEnd = senderIdStart+COOKIE_PREFIX.Length;
																int i = senderIdEnd;
																char[] charArray = outerCookieName.ToCharArray();
																// Walks the run of digits after the prefix; for
																// example, tcsid.42 yields 42.
																for (;i < outerCookieName.Length && charArray[i] >= '0' && charArray[i] <= '9';i++)
																{
																}
																try
																{
																		int idValue = Convert.ToInt32(outerCookieName.Substring(senderIdEnd, i-senderIdEnd));
																		if (tc.DebugEnabled)
																				Tr.Debug(tc,"id is "+idValue);
																		// The first id seen is adopted. A mismatch
																		// throws, whatever the tracing setting.
																		if (this.SessionId == 0)
																				this.SessionId = idValue;
																		if (this.SessionId != idValue)
																		{
																				if (tc.DebugEnabled)
																						Tr.Debug(tc,"Error: different session ID received!");
																				throw new ArgumentException("Error: different session ID received!");
																		}
																		retValue = ParseProperties(outerCookieValue, COOKIE_PROP_DELIM, COOKIE_PROP_ASSIGN);
																}
																catch (System.InvalidCastException ex)
																{
																		FFDCFilter.ProcessException(ex, "IBM.XMS.Comms.Channels.HttpTunnel.ParseCookies", "XMS_COMMS_4", this);
																}
																// Only the first tunnel cookie in a header is used.
																// A later header can still replace retValue, so the
																// last header that holds one wins.
																break;
														}
												}
										}
								}
								// This runs even when no tunnel cookie was found. retValue is then
								// null, which still clears every property except csq, ssq and id,
								// and puts rti back to its default.
								ResetSessionProperties(retValue);
						}
						if (tc.EntryEnabled)
								Tr.Exit(tc,"ParseCookies");
				}

				/// <summary>
				/// This sets a property in the HashTable
				/// </summary>
				private void SetProperty(String prop, String value)
				{
						lock (sessionProperties.SyncRoot)
						{
								sessionProperties[prop] = value;
						}
				}

				/// <summary>
				/// This gets a property from the HashTable
				/// </summary>
				private String GetProperty(String prop)
				{
						String retValue;
						lock (sessionProperties.SyncRoot)
						{
								retValue = (String)sessionProperties[prop];
						}
						return retValue;
				}

				/// <summary>
				/// This is NOT thread safe.  Synchronization must be done by user.
				/// </summary>
				private Hashtable ParseProperties(String s, char delim, char assign)
				{
						if (tc.EntryEnabled)
								Tr.Entry(tc,"ParseProperties");
						if (tc.DebugEnabled)
								Tr.Debug(tc,"ParseProperties: for: s = "+s+" delim = "+delim+" assign = "+assign);
						Hashtable newSessionProperties = new Hashtable();
						if (s != null)
						{
								IEnumerator pairTokens = s.Split(delim).GetEnumerator();
								char[] delimiters = new char[]{assign};
								if (pairTokens != null)
								{
										while (pairTokens.MoveNext())
										{
												try
												{
														String prop_value = null;
														String prop_name = null;
														IEnumerator strParts = ((String) pairTokens.Current).Split(delimiters).GetEnumerator();
														if (strParts != null && strParts.MoveNext())
														{
																// Only the first two parts of a pair count:
																// name~value~extra keeps value, and a pair with no
																// assign character gets an empty value.
																prop_name = (String) strParts.Current;
																if (strParts.MoveNext())
																{
																		prop_value = (String) strParts.Current;
																}
																else
																{
																		prop_value = "";
																}
																if (prop_name != null && prop_name.Length > 0)
																{
																		if (tc.DebugEnabled)
																				Tr.Debug(tc,"ParseProperties: "+prop_name+"="+prop_value);
																		// The client sequence is never taken from the peer,
																		// so csq always stays the count kept locally.
																		if (!PROP_CLIENT_SEQUENCE.Equals(prop_name))
																		{
																				if (tc.DebugEnabled) Tr.Debug(tc,"pin: "+prop_name+" "+prop_value);
																				newSessionProperties[prop_name] = prop_value;
																		}
																}
														}
												}
												catch (Exception ex)
												{
														// A pair that fails is recorded and skipped, and the
														// remaining pairs are still parsed.
														FFDCFilter.ProcessException(ex, "IBM.XMS.Comms.Channels.HttpTunnel.ParseProperties", "XMS_COMMS_5", this, new object[]{s, delim, assign});
												}
										}
								}
								else
								{
										if (tc.DebugEnabled)
												Tr.Debug(tc,"ParseProperties: error: null String Tokenizer returned for: s = "+s+" delim = "+delim+" assign = "+assign);
								}
						}
						else
						{
								if (tc.DebugEnabled) Tr.Debug(tc,"ParseProperties: error: null string s received");
						}
						if (tc.EntryEnabled)
								Tr.Exit(tc,"ParseProperties");
						return newSessionProperties;
				}

				private void ResetSessionProperties(Hashtable props)
				{
						if (tc.EntryEnabled)
								Tr.Entry(tc,"ResetSessionProperties");
						lock (sessionProperties.SyncRoot)
						{
								// The id and both sequences are saved across the Clear, and rti
								// goes back to its default, before the incoming values are laid
								// over them. An incoming id, ssq or rti therefore wins, while csq
								// never arrives because ParseProperties drops it.
								Object oldCSQ = sessionProperties[PROP_CLIENT_SEQUENCE];
								Object oldSSQ = sessionProperties[PROP_SERVER_SEQUENCE];
								Object oldID = sessionProperties[PROP_ID];
								sessionProperties.Clear();
								if (oldCSQ != null)
								{
										sessionProperties[PROP_CLIENT_SEQUENCE] = oldCSQ;
								}
								if (oldSSQ != null)
								{
										sessionProperties[PROP_SERVER_SEQUENCE] = oldSSQ;
								}
								if (oldID != null)
								{
										sessionProperties[PROP_ID] = oldID;
								}
								sessionProperties[PROP_CLIENT_RETRY_INTERVAL] = DEFAULT_RETRY_INTERVAL;
								if (props != null && props.Count > 0)
								{
										IDictionaryEnumerator sessionProps = props.GetEnumerator();
										while (sessionProps.MoveNext())
										{
												sessionProperties[sessionProps.Key] = sessionProps.Value;
										}
								}
						}
						if (tc.EntryEnabled)
								Tr.Exit(tc,"ResetSessionProperties");
				}

				private void InitClientSequence()
				{
						if (tc.EntryEnabled)
								Tr.Entry(tc,"InitClientSequence");
						lock (sessionProperties.SyncRoot)
						{
								// Only a missing csq is set, so an existing count is never reset
								// to 1.
								if (!sessionProperties.ContainsKey(PROP_CLIENT_SEQUENCE))
								{
										this.ClientSequence = CSQ_START_NUMBER;
								}
						}
						if (tc.EntryEnabled)
								Tr.Exit(tc,"InitClientSequence");
				}

				public void AdjustResponse(HttpResponse response)
				{
						if (tc.EntryEnabled)
								Tr.Entry(tc,"AdjustResponse");
						if (response != null)
						{
								// Every response carries the current state as one cookie, which
								// the receiving side reads back through ParseCookies in
								// DigestResponse.
								response.Cookie = CreateSessionCookie();
						}
						if (tc.EntryEnabled)
								Tr.Exit(tc,"AdjustResponse");
				}

				public void AdjustRequest(HttpRequest request)
				{
						if (tc.EntryEnabled)
								Tr.Entry(tc,"AdjustRequest");
						if (request != null)
						{
								bool isPost = false;
								// Only a POST gets a client sequence before the URI is built,
								// since a GET's URI leaves csq out.
								if ("POST".Equals(request.Method))
								{
										isPost = true;
										InitClientSequence();
								}
								request.Uri = GenerateUri(isPost);
						}
						if (tc.EntryEnabled)
								Tr.Exit(tc,"AdjustRequest");
				}

				public void DigestResponse(HttpResponse response, IChannel channel)
				{
						if (tc.EntryEnabled)
								Tr.Entry(tc,"DigestResponse");
						if (response != null)
						{
								// Cookies are parsed first, so a clo sent by the server is present
								// when Closed is tested. The flag is cleared before the restart,
								// so later Closed checks read false.
								ParseCookies(response.Cookie);
								if (Closed || response.Connection =="Close")
								{
										this.Closed = false;
										// Restart the channel
										channel.Restart();
								}
						}
						if (tc.EntryEnabled)
								Tr.Exit(tc,"DigestResponse");
				}

				public void DigestRequest(HttpRequest request)
				{
						if (tc.EntryEnabled)
								Tr.Entry(tc,"DigestRequest");
						if (request != null)
						{
								// The request URI replaces the session state, so a request from
								// outside the tunnel path throws from ParseUri.
								ParseUri(request.Uri);
						}
						if (tc.EntryEnabled)
								Tr.Exit(tc,"DigestRequest");
				}

				public bool ContinueWithTransmission
				{
						get
						{
								bool retValue = true;
								// Either flag stops transmission; unlike SessionPaused, this read
								// leaves both flags in place.
								if (Closed || Paused)
								{
										retValue = false;
								}
								return retValue;
						}
				}

		}
}
