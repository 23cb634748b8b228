/*
 * Turns a "jms:/queue?..." endpoint address into XMS objects and validated text settings. The
 * constructor checks the literal prefix, splits the query into a hashtable and requires the
 * connectionFactory and initialContextFactory keys. It then builds the destination, connection
 * factories and reply destination through CreateWMQDestination and CreateWMQConnectionFactory, and
 * passes each optional key through a private property setter. Each setter either stores the value
 * or throws an ArgumentException built by ExceptionHelper, so construction stops at the first bad
 * value. Because every setter is private and only the constructor calls them, an instance is
 * read-only once constructed.
 */
namespace IBM.XMS.WCF
{
    using System;
    using System.Collections;                
    using System.ServiceModel;
    using IBM.WMQ;
    using IBM.XMS;
    using System.Text;

    /// <summary>
    /// Parses a URI of the form
    /// "jms:/queue?destination=...&amp;connectionFactory=...&amp;initialContextFactory=com.ibm.mq.jms.Nojndi&amp;...",
    /// for example "jms:/queue?destination=Q1@QM1&amp;connectionFactory=...", into XMS
    /// destinations, connection factories and message settings. Values are held as validated
    /// strings.
    /// </summary>
    public class JmsUri
    {
        /// <summary>
        /// Every method checks EntryEnabled before tracing, so entry and exit records cost nothing
        /// when tracing is off.
        /// </summary>
        private static readonly TraceHelper trace_ =
            new TraceHelper(typeof(JmsUri));

        // Parse uri.
        internal const string URI_JMS_DESTINATION = "destination";
        /// <summary>
        /// These key names are also passed into the error messages, so a rejected value is reported
        /// under the same name the URI used.
        /// </summary>
        internal const string URI_JMS_CONNFACT = "connectionFactory";
        internal const string URI_JMS_INITCONTEXTFACT = "initialContextFactory";
        internal const string URI_JMS_TIMEOUT = "timeout";
        internal const string URI_JMS_TARGETSERVICE = "targetService";
        internal const string URI_JMS_TIMETOLIVE = "timeToLive";
        internal const string URI_JMS_PERSISTENCE = "persistence";
        internal const string URI_JMS_PRIORITY = "priority";
        internal const string URI_JMS_REPLYDEST = "replyDestination";

        // Values allowed for jms.jndi.ContextFactory prop.
        internal const string URI_JMS_INITCONTEXTFACT_NOJNDI = "com.ibm.mq.jms.Nojndi";

        // Default destinations.
        internal const string URI_JMS_REPLYDEST_DEFAULT = "SYSTEM.SOAP.RESPONSE.QUEUE";
        /// <summary>
        /// A null timeout is the stored value both when the property is absent and when it is
        /// empty.
        /// </summary>
        internal const string URI_JMS_TIMEOUT_DEFAULT = null; // Wait forever.

        /// <summary>
        /// Substituted by the TargetService setter for null or empty input, so TargetService never
        /// returns null.
        /// </summary>
        internal const string URI_JMS_TARGETSERVICE_DEFAULT = "";
        /// <summary>
        /// The field defaults further down must match these constants, because a property that is
        /// absent leaves the field at its initial value.
        /// </summary>
        internal const string URI_JMS_PRIORITY_DEFAULT = "0"; // Means read from msg Destination
        internal const string URI_JMS_PERSISTENCE_DEFAULT = "-1"; // Means read from msg Destination
        /// <summary>
        /// Substituted by the TimeToLive setter when the key is present with an empty value, as in
        /// "timeToLive=".
        /// </summary>
        internal const string URI_JMS_TIMETOLIVE_DEFAULT = "0";


        // Uri and properties.
        private string uri_ = "";
        /// <summary>
        /// Built from the mandatory destination key, so after a successful construction this is
        /// always set.
        /// </summary>
        private IDestination jmsDestination_;
        /// <summary>
        /// Stored exactly as returned by WmqConnFact's WMQConnectionFactory property; this class
        /// does not inspect its elements.
        /// </summary>
        private IConnectionFactory [] jmsConnfact_;
        private string jmsInitialContextFact_;
        private string jmsTargetService_ = "";
        /// <summary>
        /// Held as validated text rather than a number, so consumers receive strings such as "-1",
        /// "0" or "30000" and must convert them themselves.
        /// </summary>
        private string jmsTimeout_;
        private string jmsTimeToLive_ = "0";
        private string jmsPersistence_ = "-1";
        private string jmsPriority_ = "0";
        private IDestination jmsReplyDestination_;


        public JmsUri(Uri uri)
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("<init>JmsUri(Uri)", uri);
            }

            // The original text, not an unescaped form, is kept, so error messages and ToString
            // show exactly what the caller supplied.
            uri_ = uri.OriginalString;

            // Normally the initial part of the uri string is "jms:/queue?"
            // We'll just do some validation for that.
            String expectInitialUriString = "jms:/queue?";
            // Case-sensitive prefix check on the raw string, so the parameter order and exact
            // spelling matter.
            if (!uri.OriginalString.StartsWith(expectInitialUriString))
            {
                // The message inserts are the offending URI and the expected prefix.
                Exception e = ExceptionHelper.Create(typeof(ArgumentException),
                                                "INVALID_START_STRING_WCFCH0101",
                                                    new Object[] {this.uri_, expectInitialUriString},
                                                    trace_, this);
                if (trace_.EntryEnabled)
                {
                    trace_.throwBlock("<init>JmsUri(Uri)", e, 1);
                }
                throw e;
            }

            // And we expect "destination" to be the first property
            if (!uri.OriginalString.StartsWith("jms:/queue?" + JmsUri.URI_JMS_DESTINATION))
            {
                // Since the prefix has already matched, this only requires the query to begin with
                // the text "destination". "jms:/queue?destinationX=Q1&..." passes here, but the
                // hashtable then lacks "destination" and CreateWMQDestination rejects the null
                // value.
                Exception e = ExceptionHelper.Create(typeof(ArgumentException),
                                                "BAD_FIRST_PARM_WCFCH0106",
                                                    new Object[] {this.uri_, URI_JMS_DESTINATION },
                                                    trace_, this);
                if (trace_.EntryEnabled)
                {
                    trace_.throwBlock("<init>JmsUri(Uri)", e, 2);
                }
                throw e;
            }
           
            // Keys are case-sensitive; a duplicated key keeps its last value.
            Hashtable ht = CreatePropHashtable(uri);

            // Both required keys are checked before any object is built, so a missing key is
            // reported even when the destination value is also malformed.
            if (!ht.Contains(URI_JMS_CONNFACT))
            {
                Exception e = ExceptionHelper.Create(typeof(ArgumentException),
                                            "NO_PARM_VALUE_WCFCH0102",
                                                new Object[] {this.uri_, URI_JMS_CONNFACT},
                                                trace_, this);
                if (trace_.EntryEnabled)
                {
                    trace_.throwBlock("<init>JmsUri(Uri)", e, 3);
                }
                throw e;
            }

            // Only presence is checked here; the value itself is validated by the
            // InitialContextFactory setter below.
            if (!ht.Contains(URI_JMS_INITCONTEXTFACT))
            {
                Exception e = ExceptionHelper.Create(typeof(ArgumentException),
                                            "NO_PARM_VALUE_WCFCH0102",
                                                new Object[] {this.uri_, URI_JMS_INITCONTEXTFACT},
                                                trace_, this);
                if (trace_.EntryEnabled)
                {
                    trace_.throwBlock("<init>JmsUri(Uri)", e, 4);
                }
                throw e;
            }        
          
            // A missing destination key gives null here, which CreateWMQDestination rejects as an
            // invalid value.
            Destination = CreateWMQDestination((string)ht[URI_JMS_DESTINATION], URI_JMS_DESTINATION, uri_);
            // Built only after the destination has been accepted, so a bad destination is reported
            // before any connection-factory problem.
            ConnectionFactory = CreateWMQConnectionFactory((string)ht[URI_JMS_CONNFACT], uri_);
            // The setter throws unless the value is exactly com.ibm.mq.jms.Nojndi.
            InitialContextFactory = (string)ht[URI_JMS_INITCONTEXTFACT];
                      
            // For each optional key, absence leaves the field at its initial value, while a
            // present but empty value runs the setter, which substitutes the same default.
            if (ht.Contains(URI_JMS_TARGETSERVICE))
            {
                TargetService = (string)ht[URI_JMS_TARGETSERVICE];
            }

            // "timeout=" with no value is stored as null, which is the same result as leaving the
            // key out.
            if (ht.Contains(URI_JMS_TIMEOUT))
            {
                Timeout = (string)ht[URI_JMS_TIMEOUT];
            }

            if (ht.Contains(URI_JMS_TIMETOLIVE))
            {
                TimeToLive = (string)ht[URI_JMS_TIMETOLIVE];
            }

            if (ht.Contains(URI_JMS_PERSISTENCE))
            {
                Persistence = (string)ht[URI_JMS_PERSISTENCE];
            }

            if (ht.Contains(URI_JMS_PRIORITY))
            {
                Priority = (string)ht[URI_JMS_PRIORITY];
            }

            // Parsed by the same rules as the main destination, so "replyDestination=" with an
            // empty value throws rather than falling back to the default queue.
            if (ht.Contains(URI_JMS_REPLYDEST))
            {
                ReplyDestination = CreateWMQDestination((string)ht[URI_JMS_REPLYDEST], URI_JMS_REPLYDEST, uri_);
            }
            else
            {
                // Always set, so ReplyDestination is never null after construction.
                ReplyDestination = CreateWMQDestination(URI_JMS_REPLYDEST_DEFAULT, URI_JMS_REPLYDEST, uri_);
            }

            if (trace_.EntryEnabled)
            {
                trace_.Exit("<init>JmsUri(Uri)");
            }            
        }


        // IDestination.
        public IDestination Destination
        {
            get
            {
                return jmsDestination_;
            }

            // Private setters, like the others in this class, are called only from the
            // constructor, so values cannot change after construction.
            private set
            {
                jmsDestination_ = value;
            }
        }


        // IConnectionFactory.
        public IConnectionFactory[] ConnectionFactory
        {
            get
            {
                return jmsConnfact_;
            }

            private set
            {
                jmsConnfact_ = value;
            }
        }

        // String: jndi context factory
        public string InitialContextFactory
        {
            get
            {
                return jmsInitialContextFact_;
            }

            // The check is case-sensitive, so a differently cased spelling such as
            // "com.ibm.mq.jms.NoJNDI" is rejected.
            private set
            {
                // Ordinal, case-sensitive match; JNDI lookup is not offered, so this is the only
                // value accepted.
                if (string.Compare(value, URI_JMS_INITCONTEXTFACT_NOJNDI) != 0)
                {                   
                    Exception e = ExceptionHelper.Create(typeof(ArgumentException),
                                             "INVALID_PARM_VALUE_WCFCH0103",
                                                new Object[] {uri_, URI_JMS_INITCONTEXTFACT, URI_JMS_INITCONTEXTFACT_NOJNDI},
                                                trace_, this);                   
                    throw e;
                }

                jmsInitialContextFact_ = value;
            }
        }



        // String: timeout
        public string Timeout
        {
            get
            {
                return jmsTimeout_;
            }

            private set
            {
                // Null or empty input stores null, which the constant documents as waiting
                // forever.
                if ((value == null) || (value.Length == 0))
                {
                    value = URI_JMS_TIMEOUT_DEFAULT;
                }
                else
                {
                    int valueAsInt = 0;
                    Exception ex = null;
                    try
                    {
                        // Convert.ToInt32 throws FormatException for text such as "abc" and
                        // OverflowException for values such as "5000000000"; both are caught and
                        // turned into the ArgumentException below.
                        valueAsInt = Convert.ToInt32(value);
                    }
                    catch (Exception e) { ex = e; } // NOFFDC
                    // -1 is accepted as well as 0 and above; numbers below -1 or text that is not
                    // a number are rejected.
                    if ((ex != null) || (valueAsInt < -1))
                    {
                        Exception e = ExceptionHelper.Create(typeof(ArgumentException),
                                                 "INVALID_PARM_VALUE_WCFCH0104",
                                                    new Object[] {uri_, URI_JMS_TIMEOUT, value},
                                                    trace_, this);
                        throw e;
                    }
                }

                // The caller's original text is stored, not the parsed number; because
                // Convert.ToInt32 tolerates surrounding white space, " 30" passes and is kept with
                // its space.
                jmsTimeout_ = value;
            }
        }

        // String: targetService
        public string TargetService
        {
            get
            {
                return jmsTargetService_;
            }

            private set
            {
                // No format check is applied, so any non-empty text is accepted as the target
                // service.
                if ((value == null) || (value.Length == 0))
                {
                    value = URI_JMS_TARGETSERVICE_DEFAULT;
                }

                jmsTargetService_ = value;
            }
        }


        // String: timeToLive
        public string TimeToLive
        {
            get
            {
                return jmsTimeToLive_;
            }

            private set
            {
                if ((value == null) || (value.Length == 0))
                {
                    value = URI_JMS_TIMETOLIVE_DEFAULT;
                }
                else
                {
                    int valueAsInt = 0;
                    Exception ex = null;
                    try
                    {
                        // "-5" fails the range test below and "abc" fails conversion; both report
                        // the timeToLive key and the rejected text.
                        valueAsInt = Convert.ToInt32(value);
                    }
                    catch (Exception e) { ex = e; } // NOFFDC
                    // Must be a non-negative Int32; 0 is the default.
                    if ((ex != null) || (valueAsInt < 0))
                    {
                        Exception e = ExceptionHelper.Create(typeof(ArgumentException),
                                                 "INVALID_PARM_VALUE_WCFCH0104",
                                                    new Object[] {uri_, URI_JMS_TIMETOLIVE, value},
                                                    trace_, this);
                        throw e;
                    }
                }

                jmsTimeToLive_ = value;
            }
        }

        // int: persistence
        public string Persistence
        {
            get
            {
                return jmsPersistence_;
            }

            private set
            {
                if ((value == null) || (value.Length == 0))
                {
                    value = URI_JMS_PERSISTENCE_DEFAULT;
                }
                else
                {
                    int valueAsInt = 0;
                    Exception ex = null;
                    try
                    {
                        // Examples: "1" and "2" are stored unchanged, "0" becomes "-1", and "3" or
                        // "-1" throw.
                        valueAsInt = Convert.ToInt32(value);
                    }
                    catch (Exception e) { ex = e; } // NOFFDC
                    // Accepts 0 to 2. 0 is then mapped to the default "-1", which defers to the
                    // destination.
                    if ((ex != null) || (valueAsInt < 0) || (valueAsInt > 2))
                    {
                        Exception e = ExceptionHelper.Create(typeof(ArgumentException),
                                                 "INVALID_PARM_VALUE_WCFCH0104",
                                                    new Object[] {uri_, URI_JMS_PERSISTENCE, value},
                                                    trace_, this);
                        throw e;
                    }

                    if (valueAsInt == 0)
                    {
                        // Zero is not allowed.
                        value = URI_JMS_PERSISTENCE_DEFAULT;
                    }
                }

                jmsPersistence_ = value;
            }
        }

    
        // int: priority
        public string Priority
        {
            get
            {
                return jmsPriority_;
            }

            private set
            {
                if ((value == null) || (value.Length == 0))
                {
                    value = URI_JMS_PRIORITY_DEFAULT;
                }
                else
                {
                    int valueAsInt = 0;
                    Exception ex = null;
                    try
                    {
                        // Examples: "9" is stored as "9", "10" or "-1" throw, and an empty value
                        // falls back to "0".
                        valueAsInt = Convert.ToInt32(value);
                    }
                    catch (Exception e) { ex = e; } // NOFFDC

                    // Accepts 0 to 9. The default "0" defers to the destination's priority.
                    if ((ex != null) || (valueAsInt < 0) || (valueAsInt > 9))
                    {
                        Exception e = ExceptionHelper.Create(typeof(ArgumentException),
                                                 "INVALID_PARM_VALUE_WCFCH0104",
                                                    new Object[] {uri_, URI_JMS_PRIORITY, value},
                                                    trace_, this);
                        throw e;
                    }
                }

                jmsPriority_ = value;
            }
        }


        // IDestination.
        public IDestination ReplyDestination
        {
            get
            {
                return jmsReplyDestination_;
            }

            // Always assigned by the constructor, from either the replyDestination key or the
            // default queue name.
            private set
            {
                jmsReplyDestination_ = value;
            }
        }

        public override string ToString()
        {
            if (trace_.EntryEnabled)
            {
                trace_.Entry("ToString()");
            }

            // uri_ starts as "" and is replaced by OriginalString, so "<null>" would appear only
            // if OriginalString were null.
            string ret = (uri_ == null) ? "<null>" : uri_;

            if (trace_.EntryEnabled)
            {
                trace_.Exit("ToString()", ret);
            }

            return ret;
        }

        
        /// <summary>
        /// Splits the unescaped query on '&amp;' and '='. Escaped '&amp;' or '=' characters inside
        /// a value therefore split wrongly. The value keeps any '=' after the first one.
        /// </summary>
        private static Hashtable CreatePropHashtable(Uri uri)
        {               
            if (trace_.EntryEnabled)
            {
                trace_.Entry("CreatePropHashtable(Uri)", uri);
            }

            // A non-generic Hashtable keyed by string compares keys ordinally and
            // case-sensitively, so "Destination" and "destination" are different keys.
            Hashtable ht = new Hashtable();
            // Escapes are decoded before splitting; for example "%20" becomes a space inside a key
            // or value.
            string query = uri.GetComponents(UriComponents.Query, UriFormat.Unescaped); 

            if (query != null && query.Length > 0)
            {
                // Strips a leading '?' if one is present, so the first key reads "destination"
                // rather than "?destination".
                if (query.StartsWith("?"))
                {
                    query = query.Substring(1);
                }           
              
                // A trailing '&' produces an empty final pair. For example, "a=1&" splits into
                // "a=1" and "", and the empty pair has no '=', so the URI is rejected.
                string[] pairs = query.Split(new char[] { '&' });
                foreach (string pair in pairs)
                {                 
                    int ix = pair.IndexOf('=');
                    // A pair with no '=', or with an empty key, rejects the whole URI; an empty
                    // value is allowed.
                    if (ix > 0)
                    {                     
                        // A pair such as "priority=" stores an empty value, which the Priority
                        // setter later replaces with its default.
                        ht[pair.Substring(0, ix)] = pair.Substring(ix + 1);
                    }
                    else
                    {                   
                        Exception e = ExceptionHelper.Create(typeof(ArgumentException),
                                                "BAD_URI_FORMAT_WCFCH0112",                        
                                                new Object[] {uri.OriginalString},
                                                trace_, null);
                        if (trace_.EntryEnabled)
                        {
                            trace_.throwBlock("CreatePropHashtable(Uri)", e);
                        }
                        throw e;
                    }
                }
            }
            
            if (trace_.EntryEnabled)
            {
                trace_.Exit("CreatePropHashtable(Uri)", ht);
            }

            return ht;
        }

        /// <summary>
        /// All parsing of the factory string is left to WmqConnFact; the full URI is passed along
        /// with it.
        /// </summary>
        private static IConnectionFactory[] CreateWMQConnectionFactory(string cfString, string uri)
        { 
            if (trace_.EntryEnabled)
            {
                trace_.Entry("CreateWMQConnectionFactory(String,String)", 
                    cfString, uri);
            }

            IConnectionFactory[] ret= new WmqConnFact(cfString, uri).WMQConnectionFactory;

            if (trace_.EntryEnabled)
            {
                trace_.Exit("CreateWMQConnectionFactory(String,String)", ret);
            }

            return ret;          
        }
        
        // IDestination.
        private static IDestination CreateWMQDestination(string destString, string jmsPropName, string uri)
        {     

            if (trace_.EntryEnabled)
            {
                trace_.Entry("CreateWMQDestination(String,String,String)", 
                    destString,
                    jmsPropName,
                    uri);
            }

            // This also catches a required key that is absent, because the hashtable lookup then
            // returns null.
            if ((destString == null) || (destString.Length == 0))
            {
                Exception e = ExceptionHelper.Create(typeof(ArgumentException),
                                         "INVALID_PARM_VALUE_WCFCH0104",
                                            new Object[] {uri, jmsPropName, destString},
                                              trace_, null);
                if (trace_.EntryEnabled)
                {
                    trace_.throwBlock("CreateWMQDestination(String,String,String)", e, 1);
                }
                throw e;
            }
                  
            int atIx = destString.IndexOf('@');
            // Computed before the '@' test; when there is no '@' it equals the full length and is
            // not used.
            int wmqDestCMLen = destString.Length - atIx - 1;
            if (atIx != -1)
            {               
                // Rejects an empty queue name ("@QM") and an empty queue manager name ("Q@"). Only
                // the first '@' is used, so any later '@' becomes part of the queue manager name.
                if ((atIx == 0) || (wmqDestCMLen == 0))
                {
                    Exception e = ExceptionHelper.Create(typeof(ArgumentException),
                                                 "INVALID_NAME_WCFCH0105",                                
                                                    new Object[] {uri, jmsPropName},
                                                    trace_, null);
                    if (trace_.EntryEnabled)
                    {
                        trace_.throwBlock("CreateWMQDestination(String,String,String)", e, 2);
                    }
                    throw e;
                }

                StringBuilder sb = new StringBuilder();
                destString = sb.AppendFormat("queue://{0}/{1}", 
                    destString.Substring(atIx+1, wmqDestCMLen),
                    destString.Substring(0, atIx)).ToString();
            }
            else
            {
                destString = "queue:///" + destString;
            }

            // The WMQ factory from the XMS factory-factory turns the URI-style name into the queue
            // destination. Any error it raises propagates to the caller.
            IDestination ret = XMSFactoryFactory.GetInstance(XMSC.CT_WMQ).CreateQueue(destString);

            if (trace_.EntryEnabled)
            {
                trace_.Exit("CreateWMQDestination(String,String,String)", ret);
            }

            return ret;
        }
    }
}
