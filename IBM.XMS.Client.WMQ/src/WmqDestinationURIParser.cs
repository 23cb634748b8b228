using System;
using System.IO;
using System.Text;
using System.Collections;
using IBM.XMS.Util;
using IBM.XMS;
using IBM.XMS.Provider ;
using System.Web;


namespace IBM.XMS.Client.WMQ
{

   //--------------------------------------------------------------------------
   // WMQDestinationURIParser 
   //--------------------------------------------------------------------------

   /// <summary>
   /// This class provides all the facilities required to
   /// break down and validate WebSphere MQ URI formatted
   /// destination names.
   /// <Br><Bi>Valid URI string formats are:</Bi>
   /// <Br>queue://qmgr/queueName (with optional ?props list)
   /// <Br>queue:///queueName (with optional ?props list)
   /// <Br>
   /// <Br>topic://topic (with optional ?props list)
   /// <Br>
   /// </summary>
   public class WmqDestinationURIParser : ProviderConstants
   {
	 	/// <summary>
	 	/// The caches below hold the rebuilt URI text in two halves, base and properties, so that
	 	/// changing one component invalidates only its half.
	 	/// </summary>
	 	static readonly TraceComponent tc = Tr.Register(typeof(WmqDestinationURIParser), "XmsCommon", "IBM.XMS.NLS.CWSMQMessages");
      const char SUBTOPIC_MATCHONE_CHAR = '+';
      const char SUBTOPIC_MATCHMANY_CHAR = '#';
      const char SUBTOPIC_SEPARATOR_CHAR = '/';
      const int QUEUE_DESTINATION = 1;
      const int TOPIC_DESTINATION = 2;
      
      private bool uriOutputTxtBaseCacheValid = false;
      private bool uriOutputTxtPropsCacheValid = false;
      private string uriOutputTxtBaseCache = "";
      private string uriOutputTxtPropsCache = "";
      private int uriDomain = PROVIDER_DESTINATION_TYPE_UNKNOWN;
      private String uriName = "";
      private String uriQMName = "";

      private Hashtable uriProps = new Hashtable();



      /// <summary>
      /// Empty Constructor, used to create an object on which
      /// methods to parse and break down destination URI may be
      /// called.
      /// </summary>
      public WmqDestinationURIParser()
      {
         if (tc.EntryEnabled) Tr.Entry(tc, "ctor()");
         initialise();
         if (tc.EntryEnabled) Tr.Exit(tc, "ctor()");
      }

      /// <summary>
      /// Constructor which parses and breaks down the given
      /// destination URI.
      /// </summary>
      public WmqDestinationURIParser(String uri)
      {
         if (tc.EntryEnabled) Tr.Entry(tc, "ctor(String)", uri);
         initialise();
         URI = uri;
         if (tc.EntryEnabled) Tr.Exit(tc, "ctor(String)");
      }


      /// <summary>
      /// Provides access to the domain (queue or topic)
      /// of the destination name class. This is used
      /// both as part of the ToString method, and as
      /// a way of recreating a destination from its constituent
      /// parts.
      /// Root XMS Validation.
      /// </summary>
      public virtual int Domain
      {
         get
         {
            if (tc.EntryEnabled) Tr.Entry(tc, "Domain.get()");
            if (tc.DebugEnabled) Tr.Debug(tc, "getDomain()", uriDomain);
            
            if (tc.EntryEnabled) Tr.Exit(tc, "Domain.get()");
            return uriDomain;
         }
         set
         {
            // Root XMS Validation
            
            if (tc.EntryEnabled) Tr.Entry(tc, "Domain.Set(int)", value);
            // Check for values to range validate parameters
            switch (value)
            {
            case QUEUE_DESTINATION:
            case TOPIC_DESTINATION:
               uriDomain = value;
               break;
            default:
               uriDomain = PROVIDER_DESTINATION_TYPE_UNKNOWN ;
               break;
            }
            // Only the base half depends on the domain, so the cached properties text stays valid.
            uriOutputTxtBaseCacheValid = false;
            if (tc.EntryEnabled) Tr.Exit(tc, "Domain.Set(int)");
         }
      }

      /// <summary>
      /// Provides access to the DestinationName child element of
      /// the destination destination class, both for reading and
      /// writing. Used as part of the process to build and check
      /// a destination from its constituenet parts as well as
      /// obtaining the destinationName for use for other purposes.
      /// Root XMS Validation.
      /// </summary>
      public virtual String DestinationName
      {
         get
         {
            if (tc.EntryEnabled) Tr.Entry(tc, "DestinationName.get()");
            if (tc.DebugEnabled) Tr.Debug(tc, "DestinationName.get()", uriName);
            if (tc.EntryEnabled) Tr.Exit(tc, "DestinationName.get()");
            return uriName;
         }
         set
         {
            // Root XMS Validation
            if (tc.EntryEnabled) Tr.Entry(tc, "DestinationName.set()");
            if (tc.DebugEnabled) Tr.Debug(tc, "DestinationName.set()", value);
            uriName = (value==null) ? "" : value;
            if (tc.EntryEnabled) Tr.Exit(tc, "DestinationName.get()");
            uriOutputTxtBaseCacheValid = false;
         }
      }

  
      /// <summary>
      /// Provides access to the qmgr child element
      /// of the destination name class. This is used
      /// both as part of the ToString method, and as
      /// a way of recreating a destination from its constituent
      /// parts.
      /// Root XMS Validation.
      /// </summary>
      public virtual String QmName 
      {
         get
         {
            if (tc.EntryEnabled) Tr.Entry(tc, "QmName.get()");
            if (tc.DebugEnabled) Tr.Debug(tc, "QmName.get()", uriQMName);
                        if (tc.EntryEnabled) Tr.Exit(tc, "QmName.get()");
            return uriQMName;
         }
         set
         {
            // Root XMS Validation.
            if (tc.EntryEnabled) Tr.Entry(tc, "QmName.get()");
            uriQMName  = (value==null) ? "" : value;
            if (tc.DebugEnabled) Tr.Debug(tc, "setQmName(String)", value);
            if (tc.EntryEnabled) Tr.Exit(tc, "QmName.get()");
            uriOutputTxtBaseCacheValid = false;
         }
      }

      /// <summary>
      /// Provides access to the object which is used to hold the
      /// properties hash table within the destination class. This is
      /// used as part of constructing a full URI string with its
      /// name-value pair specifiers from a destination.
      /// Root XMS Validation.
      /// </summary>
      public virtual Hashtable Props
      {
         get
         {
            if (tc.EntryEnabled) Tr.Entry(tc, "Props.get()");
            if (tc.DebugEnabled) Tr.Debug(tc, "Props.get()", uriProps);
            
            if (tc.EntryEnabled) Tr.Exit(tc, "Props.get()");
            return uriProps;
         }
         set
         { 
            // No Real Validation
            if (tc.EntryEnabled) Tr.Entry(tc, "Props.set()");
            if (tc.DebugEnabled) Tr.Debug(tc, "Props.set(),value = ", value);
            
            if (tc.EntryEnabled) Tr.Exit(tc, "Props.set()");
            // A null assignment is ignored, leaving the current table in place.
            if (value != null)
            {
               uriProps = value;
               uriOutputTxtPropsCacheValid = false;
            }
         }
      }

      /// <summary>
      /// Provides access to the URI given as an input, including
      /// its optional name-value pair properties.
      /// </summary>
      public virtual String URI
      {
         get
         {
            if (tc.EntryEnabled) Tr.Entry(tc, "URI.get()");
            
            StringBuilder buf = new StringBuilder();
            
            // The base cache is also set directly by the URI setter to the trimmed input text, so
            // a parsed URI is returned as given rather than rebuilt.
            if (uriOutputTxtBaseCacheValid)
            {
               buf.Append(uriOutputTxtBaseCache) ;
            }
            else
            {
               switch (uriDomain)
               {
               case (QUEUE_DESTINATION):
                  buf.Append("queue://");
                  buf.Append(uriQMName);
                  buf.Append("/");
                  break ;
               case (TOPIC_DESTINATION):
                  buf.Append("topic://");
                  break;
               default:
                  // With an unknown domain the text starts with a bare "://" and no scheme.
                  buf.Append("://");
                  break;
               }

               buf.Append(uriName);
               uriOutputTxtBaseCache = buf.ToString();
               uriOutputTxtBaseCacheValid = true;
            }

            if (uriOutputTxtPropsCacheValid)
            {
               buf.Append(uriOutputTxtPropsCache) ;
            }
            else
            {
               Boolean emptyList = true;
               StringBuilder buf2 = new StringBuilder();

               // For each hashtable entry - add a name-value pair of strings
               IEnumerator keyIterator = uriProps.Keys.GetEnumerator();
               while (keyIterator.MoveNext())
               {
                  String propName = (String) keyIterator.Current;
                  // Keys must be strings; any other key type makes this cast throw.
                  String escapedName = addEscapes(propName);
                  object propValue = uriProps[propName];
                  string valueText = (propValue==null) ? "" : propValue.ToString();
                  // The value of the ibmxml property is written out unescaped.
                  if (! escapedName.Equals("ibmxml") ) valueText = addEscapes(valueText);

                  // The separation character for the property list is needed.
                  if (emptyList)
                  {
                     buf2.Append("?");
                  }
                  else
                  {
                     buf2.Append("&");
                  }
                  
                  buf2.Append(escapedName).Append("=").Append(valueText);
                  emptyList = false ;
               }
               String tmpString = buf2.ToString();

               buf.Append(tmpString);
               uriOutputTxtPropsCache = tmpString;
               uriOutputTxtPropsCacheValid = true;
            }

            String outString = buf.ToString();
            if (tc.EntryEnabled) Tr.Exit(tc, "URI.get()", outString);
            return outString;
         }
         set
         {
            // Main XMS Validations.
            
            // It works on free form input, as opposed to the .set() methods
            // which each work on a component of the destination name.
            
            if (tc.EntryEnabled) Tr.Entry(tc, "Uri.set()", value);

            // Initialisation
            
            String encodedDest = "";
            // fullDest and encodedDest stay empty when there is no scheme prefix; they are cached
            // only when a domain was recognised.
            String fullDest = "";
            
            // Clears everything first, so a failed parse leaves the object empty rather than
            // holding the previous destination.
            initialise();

            // We do not accept null destinations, empty destinations, or completely whitespace destinations.
            
            if (value==null || value.Trim().Length==0)
            {
               ThrowDestNameInvalid(value);
            }
            
            value = value.Trim();

            
            String newValue = value;

            if (newValue.StartsWith("queue://")
               && uriDomain != TOPIC_DESTINATION)
            {
               uriDomain = QUEUE_DESTINATION;
               // remove scheme separator
               newValue = newValue.Substring("queue://".Length);

               /* 'URI style' parameter */
               // Set the Queue Manager 
               int QMPosn = newValue.IndexOf("/");
               
               if (QMPosn == 0)
               {
                  // In the queue:/// case, the default QM name
                  // will be used.
                  newValue = newValue.Substring(1);
               }
               else if (QMPosn > 0)
               {
                  // In the queue://QMName/ case - the destination will contain the QMName
                  // specified.
                  uriQMName = newValue.Substring(0, QMPosn);
                  // Remove know Qmgr name in front
                  newValue = newValue.Substring(QMPosn+1);
               }
               else
               {
                  // No queue manager name separator was given.
                  uriQMName = string.Empty;
               }
            }
            else if (newValue.StartsWith("topic://")
               && uriDomain != QUEUE_DESTINATION)
            {
               uriDomain = TOPIC_DESTINATION;
               // remove scheme separator of topic://
               newValue = newValue.Substring("topic://".Length);
            }

            // Make sure the prefix is there to ensure we don't stip [properties and queuename/qmgrname] multiple times
            if (value.StartsWith("topic://")
               || value.StartsWith("queue://"))
            {
               /* Determine any properties that may be part of the string */
               int substrPosn = newValue.IndexOf('?');
               // A '?' at position 0 is not taken as a property list, so the name check below then
               // sees the '?' as the name.
               if ( substrPosn > 0)
               {
                  String paramsString = newValue.Substring(substrPosn + 1) ;
                  encodedDest = newValue.Substring(substrPosn); // This includes the ?
                  fullDest = value.Substring( 0, value.Length - encodedDest.Length);
                  newValue = newValue.Substring(0, substrPosn);
                  
                  foreach (String nameValuePair in paramsString.Split('&') )
                  {
                     
                     int equalsPosn = nameValuePair.IndexOf('=');
                     // Pairs with no '=' or an empty name are skipped silently.
                     if ( equalsPosn > 0)
                     {
                        // To provide the maximum amount of flexibility for the URI to be
                        // used to add new property fields as well as providing access to filling
                        // out existing structures, the URI can conform to the application
                        // requirements on parsing it.
                        
                        String propName = nameValuePair.Substring(0, equalsPosn);
                        String propValue = nameValuePair.Substring(equalsPosn + 1) ;
                        
                        propName = System.Web.HttpUtility.UrlDecode(propName, System.Text.Encoding.UTF8);
                        propValue = System.Web.HttpUtility.UrlDecode(propValue, System.Text.Encoding.UTF8);
                        
                        // Hashtable.Add throws ArgumentException when the same name is given twice
                        // in one URI.
                        uriProps.Add(propName, propValue);
                        // No name validation is done, as there may be alternative
                        // names used for properties that the client does not
                        // recognise even though the broker does. As such, when
                        // listing the properties out again, they will be added
                        // again, even though the client has not 'recognised' them.
                     }
                  }
               }
               else
               {
                  fullDest = value;
                  encodedDest = "";
               }
            }
         
            // Check name is to XMS Standard.
            if (newValue==null 
               || newValue.Equals("") 
               || newValue.IndexOf("://")!=-1
               || newValue.IndexOf(" ")!=-1
               )
            {
               ThrowDestNameInvalid(newValue);
            }

            uriName = newValue;
            if (uriDomain != PROVIDER_DESTINATION_TYPE_UNKNOWN)
            {
               // The caches keep the input text as written, so percent escapes in the properties
               // are not normalised on output.
               uriOutputTxtBaseCache = fullDest;
               uriOutputTxtPropsCache = encodedDest;
               uriOutputTxtBaseCacheValid = true;
               uriOutputTxtPropsCacheValid = true;
            }

            if (tc.EntryEnabled) Tr.Exit(tc, "setUri(String)");
         }
      }

      /// <summary>
      /// Copies the URI properties into the given XMSPropertyContext
      /// as string properties.
      /// Root XMS Access.
      /// </summary>
      public virtual void GetPropsIntoPropertyContext(XmsPropertyContext xmsProps) 
      {
         // Root XMS Access.
         if (tc.EntryEnabled) Tr.Entry(tc, "GetPropsIntoPropertyContext(XMSPropertyContext)", xmsProps);
      
         IEnumerator keyIterator = uriProps.Keys.GetEnumerator();
         while (keyIterator.MoveNext())
         {
            String name = (String) keyIterator.Current;
            object val = uriProps[name];
            // Every property is set as a string, whatever type was stored in the table.
            xmsProps.SetStringProperty(name,(val==null) ? null : val.ToString());
         }
         if (tc.EntryEnabled) Tr.Exit(tc, "GetPropsIntoPropertyContext(XMSPropertyContext)");
      }

      /// <summary>
      /// This function checks to see if the topic contains wildcards of the syntax used by the given broker version.
      /// </summary>
      public virtual bool ContainsAnyWildcard(int brokerVersion)
      {
         if (tc.EntryEnabled) Tr.Entry(tc, "ContainsAnyWildcard(int)", brokerVersion);
         
         String topic = null;
         topic = DestinationName;
         
   
         if (topic != null)
         {
            // Version 0 brokers use '*' and '?' as wildcards; any other version uses '+' and '#'.
            if (brokerVersion == 0)
            {
               if (topic.IndexOf('*') >= 0 || topic.IndexOf('?') >= 0)
               {
                  if (tc.EntryEnabled) Tr.Exit(tc, "ContainsAnyWildcard(int)", true, 1);
                  return true;
               }
            }
            else
            {
               if (topic.IndexOf(SUBTOPIC_MATCHONE_CHAR) >= 0 || topic.IndexOf(SUBTOPIC_MATCHMANY_CHAR) >= 0)
               {
                  if (tc.EntryEnabled) Tr.Exit(tc, "ContainsAnyWildcard(int)", true, 2);
                  return true;
               }
            }
         }
         if (tc.EntryEnabled) Tr.Exit(tc, "ContainsAnyWildcard(int)", false, 3);
         return false;
      }

      /// <summary>
      /// This will return true if the topic contains a wildcard; otherwise, false.
      /// </summary>
      public virtual bool ContainsWildcard()
      {
         if (tc.EntryEnabled) Tr.Entry(tc, "ContainsWildcard()");
         
         bool containsWildCard = false;
         String topic = null;
         topic = DestinationName;
         
         // The destination name is never null, since its setter maps null to an empty string.
         containsWildCard = FindFirstMatchManyWildcard(topic) >= 0 || !(FindFirstMatchOneWildcard(topic) < 0);
         if (tc.EntryEnabled) Tr.Exit(tc, "ContainsWildcard()", containsWildCard);
         return  containsWildCard;
      }
      
      private int FindFirstMatchManyWildcard(String topic)
      {
         if (tc.EntryEnabled) Tr.Entry(tc, "FindFirstMatchManyWildcard(String)", topic);
         
         int posn = - 1;
         // Length is read before the null test, so a null topic throws here rather than returning
         // -1.
         int length = topic.Length;
         
         if (topic == null || length == 0)
         {
            int ret = -1;
            if (tc.EntryEnabled) Tr.Exit(tc, "FindFirstMatchManyWildcard(String)", ret, 1);
            return ret;
         }
         if (length == 1)
         {
            if (topic[0] == SUBTOPIC_MATCHMANY_CHAR)
            {
               if (tc.EntryEnabled) Tr.Exit(tc, "FindFirstMatchManyWildcard(String)", 0, 2);
               return 0;
            }
            
            int ret = -1;
            if (tc.EntryEnabled) Tr.Exit(tc, "FindFirstMatchManyWildcard(String)", ret, 3);
            return ret;
         }
         
         // A '#' counts only as a whole topic level, e.g. "a/#/b" returns 2 and "a/#" returns 2,
         // while "a#b" returns -1.
         if (topic[0] == SUBTOPIC_MATCHMANY_CHAR && topic[1] == SUBTOPIC_SEPARATOR_CHAR)
         {// Topic starts with the # wildcard
            if (tc.EntryEnabled) Tr.Exit(tc, "FindFirstMatchManyWildcard(String)", 0, 4);
            return 0;
         }
         else if ((posn = topic.IndexOf("".ToString() + SUBTOPIC_SEPARATOR_CHAR + SUBTOPIC_MATCHMANY_CHAR + SUBTOPIC_SEPARATOR_CHAR)) != - 1)
         {// Topic contains the # wild card within the topic
            int ret = posn + 1;
            if (tc.EntryEnabled) Tr.Exit(tc, "FindFirstMatchManyWildcard(String)", ret, 5);
            return ret;
         }
         else if (topic[length - 2] == SUBTOPIC_SEPARATOR_CHAR && topic[length - 1] == SUBTOPIC_MATCHMANY_CHAR)
         {// Topic ends with the # wild card
            int ret = length - 1;
            if (tc.EntryEnabled) Tr.Exit(tc, "FindFirstMatchManyWildcard(String)", ret, 6);
            return ret;
         } // No # wildcards in the topic
         if (tc.EntryEnabled) Tr.Exit(tc, "FindFirstMatchManyWildcard(String)", posn, 7);
         return posn;
      }
      
      
      private int FindFirstMatchOneWildcard(String topic)
      {
         if (tc.EntryEnabled) Tr.Entry(tc, "FindFirstMatchOneWildcard(String)", topic);
         
         int posn = - 1;
         int length = topic.Length;
         
         if (topic == null || length == 0)
         {
            int ret = -1;
            if (tc.EntryEnabled) Tr.Exit(tc, "FindFirstMatchOneWildcard(String)", ret, 1);
            return ret;
         }
         if (length == 1)
         {
            if (topic[0] == SUBTOPIC_MATCHONE_CHAR)
            {
               if (tc.EntryEnabled) Tr.Exit(tc, "FindFirstMatchOneWildcard(String)", 0, 2);
               return 0;
            }
            int ret = -1;
            
            if (tc.EntryEnabled) Tr.Exit(tc, "FindFirstMatchOneWildcard(String)", ret, 3);
            return ret;
         }
         // Same level rules as the '#' search: "+/x" gives 0, "a/+/b" gives 2, "a/+" gives 2, and
         // "a+b" gives -1.
         if (topic[0] == SUBTOPIC_MATCHONE_CHAR && topic[1] == SUBTOPIC_SEPARATOR_CHAR)
         {// Topic starts with the + wildcard
            if (tc.EntryEnabled) Tr.Exit(tc, "FindFirstMatchOneWildcard(String)", 0, 4);
            return 0;
         }
         else if ((posn = topic.IndexOf("".ToString() + SUBTOPIC_SEPARATOR_CHAR + SUBTOPIC_MATCHONE_CHAR + SUBTOPIC_SEPARATOR_CHAR)) != - 1)
         {// Topic contains the + wild card within the topic
            int ret = posn + 1;
            if (tc.EntryEnabled) Tr.Exit(tc, "FindFirstMatchOneWildcard(String)", ret, 5);
            return ret;
         }
         else if (topic[length - 2] == SUBTOPIC_SEPARATOR_CHAR && topic[length - 1] == SUBTOPIC_MATCHONE_CHAR)
         {// Topic ends with the + wild card
            int ret = length - 1;
            if (tc.EntryEnabled) Tr.Exit(tc, "FindFirstMatchOneWildcard(String)", ret, 6);
            return ret;
         } // No + wildcards in the topic
         if (tc.EntryEnabled) Tr.Exit(tc, "FindFirstMatchOneWildcard(String)", posn, 7);
         return posn;
      }
      
      // Provides reset function to undo all the memory of this destination.
      
      private void initialise()
      {

         if (tc.EntryEnabled) Tr.Entry(tc, "Initialise()");
         uriOutputTxtBaseCacheValid = false;
         uriOutputTxtPropsCacheValid = false;
         uriOutputTxtBaseCache = "";
         uriOutputTxtPropsCache = "";
         
         uriDomain = PROVIDER_DESTINATION_TYPE_UNKNOWN;
         uriName = "";
         uriQMName = "";

         uriProps.Clear();
         if (tc.EntryEnabled) Tr.Exit(tc, "Initialise()");
         
      }

      // Adds character escape sequences to special characters for transferring
      // strings through a URI - as a well formed URI must not contain special
      // characters such as spaces, question-marks, ampersands etc.
      private String addEscapes(String txt)
      {
         if (tc.EntryEnabled) Tr.Entry(tc, "addEscapes(String)", txt);
         
         String Result = txt;
         try
         {
            // Encodes non-ASCII characters as %uXXXX sequences, while the parser decodes values as
            // UTF-8.
            Result = System.Web.HttpUtility.UrlEncodeUnicode(Result);
            
         }
         catch (MethodAccessException ex)
         {
            if (tc.DebugEnabled) Tr.Exception(tc, ex);
         }
         catch (IOException ex)
         {
            if (tc.DebugEnabled) Tr.Exception(tc, ex);
            if (tc.DebugEnabled) Tr.Debug(tc, "AddEscapes(String)", "UTF-8 encoder not supported - URI escape sequences not processed");
         }
         if (tc.EntryEnabled) Tr.Exit(tc, "AddEscapes(String)", Result);
         return Result;
      }

      
      // This is for internal destination name related errors - the destination object is
      // further validated by the other underlying code and exceptions reported appropriately.

      private void ThrowDestNameInvalid(String destName)
      {
         // Always throws InvalidDestinationException carrying the rejected name, which may be
         // null.
         System.Exception x = XMSErrUtils.NewException(
            typeof(InvalidDestinationException),
            "DEST_NAME_INVALID_CWSMQ0180", 
            new Object[] {destName}, 
            null /*cause*/, 
            null /* target */, 
            tc, 
            null
            );
         if (tc.DebugEnabled) Tr.Exception(tc, x);
         throw x;
      }
   }
}
