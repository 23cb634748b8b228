using System;
using System.Collections;
using System.Text.RegularExpressions;
using IBM.XMS.Core;
using IBM.XMS.Util;
using IBM.XMS;

namespace IBM.XMS.Impl
{

	class URIDestinationCreator
	{
        private static TraceComponent tc = Tr.Register(typeof(URIDestinationCreator),
                                                        "XmsExternal",
                                                        "IBM.XMS.NLS.CWSIAXMSMessages");

		/// <summary>
		/// Modes telling ProcessURI what to do with a prefix before the first unescaped '/' of a
		/// queue URI: QM_ERROR throws, QM_DISCARD drops it, and QM_TRANSFORM keeps it as
		/// name@prefix.
		/// </summary>
		public const int QM_ERROR = 0;
		public const int QM_DISCARD = 1;
		public const int QM_TRANSFORM = 2; 
        public const string DEST_TYPE_QUEUE=  "QUEUE";
        public const string DEST_TYPE_TOPIC=  "TOPIC";
		/// <summary>
		/// Names that ProcessNVPs and ConfigureDestinationFromMap look for: forwardRP and reverseRP
		/// are set directly as routing paths, topicName goes to the topic's name, and topicSpace
		/// appears in the error raised by ProcessShortTopicForm.
		/// </summary>
		public const string QUEUE_NAME = "queueName";
		public const string TOPIC_NAME = "topicName";
		public const string TOPIC_SPACE = "topicSpace";
		public const string REVERSE_RP = "reverseRP";
		public const string FORWARD_RP = "forwardRP";

		/// <summary>
		/// Set once by the constructor; if building them throws, the constructor only traces the
		/// exception and these fields stay null.
		/// </summary>
		private MsgDestEncodingUtils destEncoder;
        private TopicWildcardTranslation twt;
		private ConnectionType connType;

		/// <summary>
		/// Each pattern matches its character only when the character just before it is not a
		/// backslash, so '\?', '\/', '\&amp;' and '\:' stay inside a part instead of splitting it.
		/// </summary>
		private Regex pSplitNonEscapedQMark = new Regex(@"(?<!\\)\?");
		private Regex pSplitNonEscapedSlash = new Regex(@"(?<!\\)/");
		private Regex pSplitNonEscapedAmpersand = new Regex(@"(?<!\\)&");
		private Regex pSplitNonEscapedColon = new Regex(@"(?<!\\):");
		private Regex pMatchSlash =  new Regex(@".*(?<!\\)/.*");
		/// <summary>
		/// Both scheme prefixes are eight characters long, which ProcessURI relies on when it
		/// strips them with Substring(8).
		/// </summary>
		private const string TOPIC_PREFIX = "topic://";
		private const string QUEUE_PREFIX = "queue://";
        private const string DEST_PREFIX = "dest://";
		private const string STRING_AMPERSAND = "&";
		private const string STRING_SLASH = "/";
		private const string STRING_BACKSLASH = @"\";
		private const string STRING_EQUALS_SIGN = "=";
		private const char CHAR_BACKSLASH = '\\';
		/// <summary>
		/// Pair names recognised by ValidateNVP (WPM only) and by ProcessNVPs; the comparisons for
		/// expiry and persistence ignore case.
		/// </summary>
		private const string MA88_EXPIRY = "expiry";
		private const string MA88_PERSISTENCE = "persistence";
		private const string MA88_BROKER_VERSION = "brokerVersion";

        /// <summary>
        /// Any exception from getting the encoder or the translator is caught and traced at debug
        /// level, not rethrown.
        /// </summary>
        public URIDestinationCreator(ConnectionType connType)
        {
            try
            {
                this.connType = connType;
                destEncoder = MsgDestEncodingUtils.GetInstance(connType);
                twt = TopicWildcardTranslation.Instance;
            }
            catch (Exception)
            {
                if (tc.DebugEnabled)
                   Tr.Debug(tc, "Exception caught creating MsgDestEncodingUtils");

            }
        }
		

	    /// <summary>
	    /// Chooses the parsing path from the connection type, the scheme prefix and the destType
	    /// hint (DEST_TYPE_QUEUE or DEST_TYPE_TOPIC). For WMQ the result can be null: when neither
	    /// a matching prefix nor a matching hint is given, or when the WMQ type cannot be loaded.
	    /// </summary>
	    public virtual IDestination CreateDestinationFromString (string uri, string destType)
            {
				IDestination retVal = null;

				if (tc.EntryEnabled) Tr.Entry(tc, "CreateDestFromURI");

				if (tc.DebugEnabled) Tr.Debug(tc, "Received URI : "+uri);

				if (uri.StartsWith(DEST_PREFIX))
				{
					throw XMSErrUtil.NewException(typeof(XMSException),
												  "RESERVED_DEST_PREFIX_CWSIA0383",
												  new object[]{DEST_PREFIX, uri},
												  null, this);
				}

				if (connType == ConnectionType.WMQ) {
                    if (uri.StartsWith(QUEUE_PREFIX) || (destType == DEST_TYPE_QUEUE))
					{
						//First try loading it from the internal assembly
                        IDestination intDest = null;
                        System.Type t = IBM.XMS.Util.XMSClasses.GetType("IBM.XMS.Client.WMQ", "IBM.XMS.WMQ.WmqQueue");
                        if (t != null && t.GetInterface("IBM.XMS.IDestination") != null )
                        {
                            System.Type[] paramsType = { uri.GetType() };
                            System.Reflection.ConstructorInfo ci = t.GetConstructor(paramsType);
                            object[] cp = { uri };
                            intDest = (IDestination)ci.Invoke(cp);
                        }
						// intDest stays null when the type is not found or does not implement
						// IDestination.
						retVal = intDest;
					}
                    else if (uri.StartsWith(TOPIC_PREFIX) || (destType == DEST_TYPE_TOPIC))
					{
						//First try loading it from the internal assembly
                        IDestination intDest = null;
                        System.Type t = IBM.XMS.Util.XMSClasses.GetType("IBM.XMS.Client.WMQ", "IBM.XMS.WMQ.WmqTopic");
                        if (t != null && t.GetInterface("IBM.XMS.IDestination") != null)
                        {
                            System.Type[] paramsType = { uri.GetType() };
                            System.Reflection.ConstructorInfo ci = t.GetConstructor(paramsType);
                            object[] cp = { uri };
                            intDest = (IDestination)ci.Invoke(cp);
                        }
						retVal = intDest;
					}
				}
                else if (uri.StartsWith(QUEUE_PREFIX) || uri.StartsWith(TOPIC_PREFIX))
				{
					retVal = ProcessURI (uri, QM_ERROR);
				}
                else if (destType == DEST_TYPE_QUEUE)
				{
					// A bare name with a queue hint is used as the queue name exactly as given,
					// with no unescaping or pair parsing.
					Queue queue = new Queue(connType);
					queue.QueueName = uri;
					retVal = queue;
				}
				else
				{
					// Everything else, including bare names with a topic hint, is read as
					// [topicSpace:]topicName.
					retVal = ProcessShortTopicForm (uri);
				}

				if (tc.EntryEnabled) Tr.Exit(tc, "CreateDestFromURI");

				return retVal;

			}
        

		/// <summary>
		/// Splits a bare topic string at its first unescaped ':' into topic space and topic name,
		/// removes the backslash in front of escaped colons, and refuses a topic space unless the
		/// connection is WPM. For example, "sales:orders/eu" on WPM gives space "sales" and name
		/// "orders/eu", while "a\:b" is not split and gives name "a:b".
		/// </summary>
		private Topic ProcessShortTopicForm (String topic)
		{
		    String topicName, topicSpace;
			String[] parts = pSplitNonEscapedColon.Split(topic, 2);
			parts[0] = Unescape(parts[0], ':');
			if (parts.Length > 1)
				parts[1] = Unescape(parts[1], ':');
			// Doubled backslashes are collapsed in the first part only, which is the name when
			// there was no colon and the topic space otherwise.
			parts[0] = UnescapeBackslash(parts[0]);
			if (parts.Length == 1)
			{
				topicName = parts[0];
				topicSpace = null;
			}
			else
			{
				topicSpace = parts[0];
				topicName = parts[1];
			}

            Topic retVal = new Topic(this.connType);
			retVal.TopicName = topicName;
            // A topic space is only allowed for WPM connections.
            if ((this.connType != ConnectionType.WPM) && (topicSpace != null || parts.Length > 1))
            {
                throw (XMSException)XMSErrUtil.NewException(typeof(XMSException),
                    "INVALID_URI_ELEMENT_CWSIA0384",
                    new object[] { TOPIC_SPACE, topicSpace, topic },
                    null, this);
            }

			if (topicSpace != null)
				retVal.TopicSpace = topicSpace;

		    return retVal;
	    }


	    private IDestination ProcessURI (string uri, int qmProcessing)
	    {
		    if (tc.EntryEnabled)
				Tr.Entry(tc, "ProcessURI");

		    IDestination retVal;
			bool isQueue;


		    if (uri.StartsWith(TOPIC_PREFIX))
		    {
			    retVal = new Topic(this.connType);
				isQueue = false;
		    }
		    else if (uri.StartsWith(QUEUE_PREFIX))
		    {
			    retVal = new Queue(this.connType);
				isQueue = true;
		    }
		    else
				throw XMSErrUtil.NewException(typeof(XMSException),
                                              "INTERNAL_ERROR_CWSIA0386",
                                              null,
                                              null, this);



		    string schemeSpecificPart = uri.Substring(8, (uri.Length) - (8)); //Strip off the scheme prefix

		    // Split into at most two parts: "Q.A?expiry=100&x=1" gives "Q.A" and "expiry=100&x=1",
		    // and any later '?' stays in the pair text.
		    string[] speciPart_Names = pSplitNonEscapedQMark.Split(schemeSpecificPart,2);
		    string hierarchicalPart = speciPart_Names[0];

			if (hierarchicalPart == null || (hierarchicalPart.Trim().Equals("")))
			{
				throw XMSErrUtil.NewException(typeof(InvalidDestinationException),
					"INVALID_VALUE_CWSIA0003",
					new Object[]{"Destination name", hierarchicalPart},
					null, this, tc, null);
			}

			string destNVPs = null;
			if (speciPart_Names.Length > 1) 
				destNVPs = speciPart_Names[1].Trim();

			if (isQueue)
			{
				// For "QM1/Q.A" the prefix is "QM1" and the name is "Q.A". A leading slash, as in
				// "/Q.A", gives a blank prefix, which is treated as none.
				string[] destString = pSplitNonEscapedSlash.Split(hierarchicalPart, 2);
				string vmhostAddrPart = null, qmgrpart = null;
				if (destString.Length > 1)
				{
					vmhostAddrPart = destString[0];
					qmgrpart = destString[1];
					if (vmhostAddrPart.Trim().Equals(""))
						vmhostAddrPart = null;
				}
				else
				{
					//No vmhostaddr, so just the QName/Qmgr part
					qmgrpart = destString[0];
				}
				hierarchicalPart = qmgrpart;
				

				// With prefix "QM1" and name "Q.A", QM_TRANSFORM yields "Q.A@QM1", QM_DISCARD
				// yields "Q.A", and QM_ERROR throws. Without a prefix, all three leave the name
				// unchanged.
				switch (qmProcessing)
				{
					case QM_TRANSFORM :
						if (vmhostAddrPart != null)
							hierarchicalPart = hierarchicalPart + "@" + vmhostAddrPart;
						break;
					case QM_ERROR :
						if (vmhostAddrPart != null)
						{
						    throw XMSErrUtil.NewException(typeof(XMSException),
														  "INVALID_URI_ELEMENT_CWSIA0385",
														  new object[]{uri},
														  null, this);
						}
                        break;
                    case QM_DISCARD:
						// Do nothing; discard the host/qm prefix
                         break;
                    default:
                         if (tc.DebugEnabled) Tr.Debug(tc, "Unknown value for qmProcessing: " + qmProcessing);
                         throw XMSErrUtil.NewException(typeof(XMSException),
                                                       "INTERNAL_ERROR_CWSIA0386",
                                                       null,
                                                       null, this);
					
				}
				// Escaped slashes are restored only for queues; no slash split is done for topics,
				// so a topic name keeps '\/' as written.
				hierarchicalPart = Unescape(hierarchicalPart, '/');
			}

			hierarchicalPart = Unescape(hierarchicalPart, '?');
			hierarchicalPart = UnescapeBackslash(hierarchicalPart);
			if (isQueue)
				((Queue)retVal).QueueName = hierarchicalPart;
			else
				((Topic)retVal).TopicName = hierarchicalPart;

			// The name is set before the pairs are processed, because a brokerVersion pair
			// converts the topic name already stored on the Topic.
			ProcessNVPs(destNVPs, retVal);

		    if (tc.DebugEnabled)
				Tr.Debug(tc, "Returned Destination = " + retVal);

			if (tc.EntryEnabled) Tr.Exit(tc, "ProcessQueueURI");

		    return retVal;
	    }

	    /// <summary>
	    /// Splits the pair text on unescaped '&amp;' and requires each pair to contain '=' with
	    /// something after it. Routing paths are applied at once; other pairs are gathered in a map
	    /// and handed to ConfigureDestinationFromMap. Null or empty text gives an empty map, so
	    /// nothing is set.
	    /// </summary>
	    private void ProcessNVPs (string nvps, IDestination dest)
	    {
		    Hashtable map = new Hashtable();

			if (nvps != null && ! nvps.Equals("") ) 
			{
				string[] nva = pSplitNonEscapedAmpersand.Split(nvps);
				
				for (int i = 0; i < nva.Length; ++i) 
				{
					string nvp = nva[i];
					// NVP must be of form name = value
					int idxEquals = nvp.IndexOf(STRING_EQUALS_SIGN);
					if (idxEquals == -1)
					{
						throw XMSErrUtil.NewException(typeof(XMSException),
													  "MALFORMED_URI_ELEMENT_CWSIA0382",
													  new Object[]{nvp, nvps},
													  null, this);
					}

					// A pair like "expiry=", with '=' as its last character, is rejected as
					// malformed, the same as a pair with no '='. The split is at the first '=', so
					// "a=b=c" gives name "a" and value "b=c".
					if (idxEquals == nvp.Length - 1)
					{
						throw XMSErrUtil.NewException(typeof(XMSException),
													  "MALFORMED_URI_ELEMENT_CWSIA0382",
													  new Object[]{nvp, nvps},
													  null, this);
					}

					string namePart = nvp.Substring(0, idxEquals);
					string valuePart = nvp.Substring(idxEquals + 1);

					string[] ourNVP = ValidateNVP(namePart, valuePart, nvps, dest);
					namePart = ourNVP[0];
					valuePart = ourNVP[1];

					if (namePart.Equals(FORWARD_RP))
					{
						// Split takes the three-character string "<#>" as a single separator.
						string[] values = valuePart.Split(new string[]{"<#>"}, StringSplitOptions.None);
						((Destination) dest).ForwardRoutingPath = values;
					}
					else if (namePart.Equals(REVERSE_RP))
					{
						string[] values  = valuePart.Split(new string[]{"<#>"}, StringSplitOptions.None);
						((Destination) dest).ReverseRoutingPath = values;
					}
					else
					{
						// A repeated name keeps only its last value.
						map[namePart] = valuePart;
					}
				}
			}

			//Test for BROKER_VERSION
			Topic topic = dest as Topic;
			// brokerVersion is only honoured on a Topic that already has a name. Value "1"
			// converts the name with ConvertEventBrokerToSIB, any other value uses
			// ConvertMA0CToSIB, and a conversion failure becomes a malformed-element error.
			if (topic != null && map.ContainsKey(MA88_BROKER_VERSION)) {
                string topicStr = topic.TopicName;
                if (topicStr != null) {
                    string ma88Version = (string) map[MA88_BROKER_VERSION];
                    // Removed so that it is not applied later as a destination property.
                    map.Remove(MA88_BROKER_VERSION);
                    if ("1".Equals(ma88Version)) {
                        try {
                            topicStr = twt.ConvertEventBrokerToSIB(topicStr);
                        }
                        catch (Exception e) {
                            throw XMSErrUtil.NewException(typeof(XMSException), 
                                                          "MALFORMED_URI_ELEMENT_CWSIA0382",
                                                          new Object[]{topicStr, nvps},
                                                          e, this, tc, "XMS_IMPL_18");                            
                        }
                    }
                    else {
                        try {
                            topicStr = twt.ConvertMA0CToSIB(topicStr);
                        }
                        catch (Exception e) {
                            throw XMSErrUtil.NewException(typeof(XMSException), 
                                                          "MALFORMED_URI_ELEMENT_CWSIA0382",
                                                          new Object[]{topicStr, nvps},
                                                          e, this, tc, "XMS_IMPL_19");                            
                        }                        
                    }
                    topic.TopicName = topicStr;
                }                
			}
            this.ConfigureDestinationFromMap(dest, map, nvps);
	    }

		/// <summary>
		/// Removes the backslash in front of each occurrence of c. After a removal the index is not
		/// advanced, because the character has shifted back by one: "a\?b?c" with '?' becomes
		/// "a?b?c", and the second '?' is left alone because it has no backslash.
		/// </summary>
		private string Unescape (string input, char c)
	    {
		    if (input.IndexOf(c) == -1)
				return input;
			int ix = 0;
		    string cs = new String(new char[]{c});
		    while ((ix = input.IndexOf(cs, ix)) != -1)
		    {
				if (ix > 0 && input[ix - 1] == '\\')
					input = input.Remove(ix - 1, 1);
				else
					ix++;
			}
			return input;
	    }


        /// <summary>
        /// Collapses each pair of adjacent backslashes to one and leaves a lone backslash in place,
        /// so "a\\b" becomes "a\b" and "a\b" is unchanged.
        /// </summary>
        private string UnescapeBackslash(string input)
        {
            int ix = 0;
            while ((ix = input.IndexOf(@"\", ix)) != -1)
            {
                if ((ix + 1) < input.Length)
                {
                    if (input[ix + 1] == '\\')
                    {
                        input = input.Remove(ix, 1);
                    }
                }
                ix++;
            }
            return input;
        }

		/// <summary>
		/// Cleans one value and, for WPM connections, maps some pair names to XMS property names.
		/// Returns a two-element array holding the resulting name and value.
		/// </summary>
		private string[] ValidateNVP (string namePart, string valuePart, string uri, IDestination dest)
		{
			if (valuePart.IndexOf('&') != -1)
			{
				// Remove escape char if it is an escaped ampersand.
                // MQ stores backslashes as '\\'. These strings hence have one backslash escaping another backslash,
                // so simply replace '\' and '&' by '&'.
				valuePart = valuePart.Replace(@"\\&", "&");
			}

            valuePart = UnescapeBackslash(valuePart);

			if (connType == ConnectionType.WPM)
			{
				// In URI look for expiry/persistence
				if (namePart.ToUpper().Equals(MA88_EXPIRY.ToUpper()))
				{
					namePart = "timeToLive";
				}
				if (namePart.ToUpper().Equals(MA88_PERSISTENCE.ToUpper()))
				{
					namePart = "deliveryMode";
					// persistence=1 becomes NonPersistent, 2 becomes Persistent, and any other
					// value, including text, becomes Application.
					if (valuePart.Equals("1"))
					{
						valuePart = "NonPersistent";
					}
					else if  (valuePart.Equals("2"))
					{
						valuePart = "Persistent";
					}
					else
					{
						valuePart = "Application";
					}
				}
			}
			return new string[]{namePart, valuePart};
		}

		/// <summary>
		/// Applies each collected name and value through destEncoder. Names the encoder does not
		/// recognise (GetNativePropertyType throws XMSException) are skipped with a debug trace.
		/// For the rest, the string is encoded and then decoded to get a typed value, which is set
		/// on the destination. Format and XMS errors are rethrown as an invalid-URI-element error
		/// naming the pair and the full pair text. Hashtable enumeration order is not defined, so
		/// properties are applied in no fixed order.
		/// </summary>
		private void ConfigureDestinationFromMap(IDestination dest, IDictionary props, string uri)
	    {
		    IEnumerator keyEnum = props.Keys.GetEnumerator();

		       while (keyEnum.MoveNext()) 
				{
					string name = (string) keyEnum.Current;
					string value = (string) props[name];

					bool isValid = true;
					try 
					{
						destEncoder.GetNativePropertyType(name);
					} 
					catch (XMSException) 
                    { 
						isValid = false;
						if (tc.DebugEnabled)
						 Tr.Debug(tc, 
								  ("Ignoring invalid property " + name + 
								  " from URI: " + uri));
					}

					if (isValid) 
                    {
						try 
						{
							object obValue = null;
							if (value != null) 
							{
								string encodedValue = destEncoder.GetDefaultValueEncoding(name, value);
								obValue = destEncoder.GetDefaultValueDecoding(name, encodedValue);
							}

							if (name.Equals(TOPIC_NAME))
							{
								if (dest is Topic)
								{
									((Topic)dest).TopicName = (string)obValue;
								}
								else
								{
                                    // This XMSException is thrown inside the try, so the catch
                                    // below rewraps it as an invalid-URI-element error.
                                    throw (XMSException)XMSErrUtil.NewException(typeof(XMSException),
                                                                                "INTERNAL_ERROR_CWSIA0386",
                                                                                null,
                                                                                null, this);									
								}
							}
							else
							{
								destEncoder.SetDestinationProperty(dest, name, obValue);
							}
						}
						catch(FormatException fe)
						{
							throw (XMSException)XMSErrUtil.NewException(typeof(XMSException),
																		  "INVALID_URI_ELEMENT_CWSIA0384",
																		  new object[]{name, value, uri},
																		  fe, this, tc, "XMS_IMPL_20");
						}
						catch(XMSException xe) 
						{
							if (tc.DebugEnabled) Tr.Exception(tc, xe);
							throw (XMSException)XMSErrUtil.NewException(typeof(XMSException),
																		  "INVALID_URI_ELEMENT_CWSIA0384",
																		  new object[]{name, value, uri},
																		  xe, this);

						}
				    }
				}
	    }

	    /// <summary>
	    /// Escapes a property value for use in a URI. First, each backslash not already followed by
	    /// another backslash is doubled, and the search skips past the pair. Then a backslash is
	    /// put before each '&amp;' that is not already preceded by one. A null value is returned as
	    /// null.
	    /// </summary>
	    public static string EscapeValueString(string propValue)
	    {
		    if (propValue != null)
		    {
				int ix = 0;
                int numValChars = propValue.Length;
				char charValue;
				while ((ix = propValue.IndexOf(CHAR_BACKSLASH, ix)) != -1)
				{
					charValue = '\uFFFF';
		            if ((ix + 1) < numValChars)
                        charValue = propValue[ix+ 1];
					if (charValue != CHAR_BACKSLASH)
					{
						propValue = (propValue.Substring(0, ix) + STRING_BACKSLASH +
                                     propValue.Substring(ix));
                        // Keeps numValChars equal to the string's current length after each
                        // insertion.
                        numValChars++;
                    }
					ix += 2;
				}

                int ix3 = 0;
                int ix4;
				// For "x&y" a backslash is inserted, giving "x\&y". ix3 then lands on the '&'
				// again, sees the backslash before it and moves on, so each '&' is escaped once.
				while ((ix3 = propValue.IndexOf(STRING_AMPERSAND, ix3)) != -1)
				{
					ix4 = ix3;
					charValue = '\uFFFF';
					if (ix3 > 0)
				        charValue = propValue[ix3-1];
			        if (charValue != CHAR_BACKSLASH)
			        {
				        propValue = (propValue.Substring(0, ix4) + STRING_BACKSLASH +
                                     propValue.Substring(ix4));
                    }
					ix3 = ix4 + 1;
				}
			}
			return propValue;
	    }

	    /// <summary>
	    /// Escapes a destination name for use in a URI. Lone backslashes are doubled as in
	    /// EscapeValueString, then each '?' not escaped by an odd run of backslashes gets one.
	    /// "a?b" becomes "a\?b"; after the insertion the loop reaches the same '?', finds it
	    /// escaped and moves on.
	    /// </summary>
	    public static string EscapeDestName(string destName)
		{
			if (destName != null)
			{
				int ix = 0;
				while ((ix = destName.IndexOf(CHAR_BACKSLASH, ix)) != -1)
				{
					char charValue = '\uFFFF';
					if ((ix + 1) < destName.Length)
					{
						charValue = destName[ix+1];
					}
					if (charValue != CHAR_BACKSLASH)
					{
						destName = (destName.Substring(0, ix) + STRING_BACKSLASH + destName.Substring(ix));
					}
					ix += 2;
				}
				ix = 0;
				while ((ix = destName.IndexOf('?', ix)) != -1)
				{
                    if ( ! CharIsEscaped( destName, ix)) {
					    destName = (destName.Substring(0, ix) + STRING_BACKSLASH + destName.Substring(ix));
                    }
					ix++;
				}
			}
			return destName;
		}

		/// <summary>
		/// Parses a full URI. WMQ keeps a queue-manager prefix as name@prefix, while for other
		/// connection types such a prefix is an error. A null URI gives null.
		/// </summary>
		public virtual IDestination CreateDestinationFromURI(String uri)
	    {
		    if (uri == null)
				return null;

		    int qmProcessingType = connType == ConnectionType.WMQ ? URIDestinationCreator.QM_TRANSFORM
			    : URIDestinationCreator.QM_ERROR;
		    return ProcessURI(uri, qmProcessingType);
	    }

        /// <summary>
        /// Counts the backslashes directly in front of index; an odd count means the character is
        /// escaped, since pairs of backslashes escape each other. In "a\\?" the '?' has two and is
        /// not escaped. Null or out-of-range input gives false.
        /// </summary>
        private static bool CharIsEscaped(string str, int index) {
            if (str == null || index < 0 || index >= str.Length)
                return false;

            int numBackSlashes = 0;
            for (int i=(index-1); i>=0 && str[i] == '\\'; --i)
                ++numBackSlashes;
           
            return ((numBackSlashes %2) == 1 );
        }
    }
}
