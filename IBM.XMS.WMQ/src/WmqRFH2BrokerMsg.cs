using System;
using System.Collections;
using System.Text;

using IBM.WMQ;
using IBM.XMS;
using IBM.XMS.WMQ;
using IBM.XMS.Util;

namespace IBM.XMS.WMQ
{
    /// <summary>
    /// <p>A message with an MQRFH2 header.
    /// This enables publish, subscribe, and stream destinations to be
    /// communicated around the broker.
    /// </p>
    /// <p>PARTICULARS: The MQRFH2 is defined by MQSeries. However, its format
    /// must adhere to what the Broker expects.</p>
    /// </summary>
    sealed class WmqRFH2BrokerMsg : WmqBrokerMsg
    {
        // ----------------------------------------------------------------------
        // Trace
        // ----------------------------------------------------------------------

        private static readonly TraceComponent tc = Tr.Register( 
                                                                typeof( WmqRFH2BrokerMsg ), 
                                                                "WMQClient", 
                                                                "IBM.XMS.NLS.CWSMQMessages" );

        // ----------------------------------------------------------------------
        // Instance Variables
        // ----------------------------------------------------------------------

        private RFH2 rfh2 = null;    // format
        private ArrayList auxNVP = new ArrayList();

        // ----------------------------------------------------------------------
        // Instance Methods
        // ----------------------------------------------------------------------

        /* -------------------------------------------------- */
        /* public methods                                     */
        /* -------------------------------------------------- */

        public WmqRFH2BrokerMsg()
        {
            if ( tc.EntryEnabled )
            {
                Tr.Entry( tc, "WmqRFH2BrokerMsg Constructor" );
            }

            if ( tc.EntryEnabled )
            {
                Tr.Exit( tc, "WmqRFH2BrokerMsg Constructor" );
            }
        }

        /// <summary>
        /// Clear the message.<p>
        /// </summary>
        internal override void Clear()
        {
            if ( tc.EntryEnabled )
            {
                Tr.Entry( tc, "Clear" );
            }

            rfh2 = null;
            auxNVP = new ArrayList();
            
            base.Clear();

            if ( tc.EntryEnabled )
            {
                Tr.Exit( tc, "Clear" );
            }
        }

        /// <summary>
        /// <p>Initialize this object using data from another message.<p>
        /// </summary>
        internal override void InitialiseFromMessage(MQMessage message)
        {
            if ( tc.EntryEnabled )
            {
                Tr.Entry( tc, "InitializeFromMessage" );
            }

            try
            {
                Clear();

                // Parsing the header off the message leaves the reader positioned past the RFH2,
                // so the body is read after this call returns.
                rfh2 = new RFH2( message );
                string psc = null;

                // Encoding, CCSID and format describe the data after the header, and they are
                // copied here so WriteToMessage can put the same values back.
                Encoding = rfh2.Encoding;
                Ccsid = rfh2.Ccsid;
                Format = rfh2.Format;

                // <psc>
                string nameValueString = rfh2.NameValueString;
                if ( tc.DebugEnabled )
                {
                    Tr.Debug( tc, "nameValueString is " + nameValueString );
                }

                // The <pscr> folder is parsed before <psc>, so for any field both folders set, the
                // value from <psc> is written second.
                int pscFolderIndex = nameValueString.IndexOf( "<pscr>" );
                int pscFolderEndIndex = nameValueString.IndexOf( "</pscr>" );
                if ( tc.DebugEnabled )
                {
                    Tr.Debug( tc, "searched for pscr folder. Got index " + pscFolderIndex + " and " + pscFolderEndIndex );
                }

                // The test is ">= 0", so a folder that starts at index 0 of the
                // name/value string is also read. The end tag is found with IndexOf, so only the
                // first folder of each kind is ever read.
                if ( pscFolderIndex >= 0 && pscFolderEndIndex > 0 )
                {
                    // The length adds 7, the length of "</pscr>", so the substring ends with the
                    // closing tag. For example, a start at 10 and an end tag at 40 give 37
                    // characters, covering 10 through 46. The tokenizer relies on seeing that end
                    // tag to stop.
                    psc = nameValueString.Substring( pscFolderIndex, pscFolderEndIndex - pscFolderIndex + 7 );

                    if ( psc != null )
                    {
                        if ( tc.DebugEnabled )
                        {
                            Tr.Debug( tc, "PscrFolder is " + psc );
                        }

                        ParsePubSubFolder(psc);
                    }
                }

                if ( tc.DebugEnabled )
                {
                    Tr.Debug( tc, "Searching for psc folder" );
                }
           
                pscFolderIndex = nameValueString.IndexOf( "<psc>" );
                pscFolderEndIndex = nameValueString.IndexOf( "</psc>" );

                if ( tc.DebugEnabled )
                {
                    Tr.Debug( tc, "searched for psc folder. Got index " + pscFolderIndex + " and " + pscFolderEndIndex );
                }

                if ( pscFolderIndex >= 0 && pscFolderEndIndex > 0 )
                {
                    if ( tc.DebugEnabled )
                    {
                        Tr.Debug( tc, "parsing Psc folder" );
                    }

                    // The length adds 6, the length of "</psc>", so the substring ends with the
                    // closing tag. ParsePubSubFolder loops until it meets that tag.
                    psc = nameValueString.Substring( pscFolderIndex, pscFolderEndIndex - pscFolderIndex + 6 );

                    if ( psc != null )
                    {
                        if ( tc.DebugEnabled )
                        {
                            Tr.Debug( tc, "PscFolder is " + psc );
                        }

                        ParsePubSubFolder( psc );
                    }
                }
            }
            catch( Exception exn )
            {
                if ( tc.DebugEnabled )
                {
                    Tr.Exception( tc, exn );
                }

                // "throw exn" resets the stack trace to this method. The trace above has already
                // recorded the original exception.
                throw exn;
            }
            finally
            {
                if ( tc.EntryEnabled )
                {
                    Tr.Exit( tc, "initializeFromMessage" );
                }
            }
        }

        /// <summary>
        /// <p>this doesn't follow all of the XML syntax rules but, this should be
        /// sufficient since the tags are predetermined as well as the data.
        /// </summary>
        private void AppendToken(StringBuilder sb, string token)
        {
            string tmp = "";
            int index = 0;

            // An empty token is appended unchanged. Every other token is escaped one character at
            // a time.
            if ( token.Equals( "" ) )
            {
                sb.Append( token );
                return;
            }

            // Only the five characters that XML treats as special are escaped. For example, a<b&c
            // becomes a&lt;b&amp;c.
            for( index = 0; index < token.Length; index++ )
            {
                if ( token[ index ] == '&' )
                {
                    tmp += "&amp;";
                }
                else
                    if ( token[ index ] == '\'' )
                {
                    tmp += "&apos;";
                }
                else
                        if ( token[ index ] == '"' )
                {
                    tmp += "&quot;";
                }
                else
                            if ( token[ index ] == '>' )
                {
                    tmp += "&gt;";
                }
                else
                                if ( token[ index ] == '<' )
                {
                    tmp += "&lt;";
                }
                else
                {
                    tmp += token[ index ];
                }                     
            }

            sb.Append( tmp );
        }

        /// <summary>
        /// <p>Remove escaped chars from the given string<p>
        /// </summary>
        private String RemoveEscapes(String strValue)
        {
            StringBuilder   sb;
            String          tmp;

            if ( strValue == null )
            {
                return null;
            }

            // A string with no '&' holds no escape, so it is returned unchanged without being
            // copied.
            if ( strValue.Equals( "" ) || strValue.IndexOf( '&' ) < 0 )
            {
                return strValue;
            }

            sb = new StringBuilder( strValue.Length );

            for ( int i=0; i < strValue.Length; i++ )
            {
                char c = strValue[ i ];
                if ( c == '&' )
                {
                    // This looks at up to 4 characters after the '&'. Math.Min keeps the substring
                    // inside the string when the '&' falls near the end.
                    tmp = strValue.Substring( i+1, Math.Min( 4, strValue.Length - i - 1 ) );

                    if ( tmp.StartsWith( "lt;" ) )
                    {
                        sb.Append( '<' );
                        // The loop's own i++ adds one more, so i ends up 4 past the '&' and the
                        // scan resumes just after "&lt;".
                        i += 3;
                    }
                    else
                        if ( tmp.StartsWith( "gt;" ) )
                    {
                        sb.Append( '>' );
                        i += 3;
                    }
                    else
                            if ( tmp.StartsWith( "amp" ) )
                    {
                        sb.Append( '&' );
                        // With the loop's i++, i moves 5 past the '&', which skips the whole of
                        // "&amp;".
                        i += 4;
                    }
                    else
                                if ( tmp.StartsWith( "apo" ) )
                    {
                        sb.Append( '\'' );
                        // With the loop's i++, i moves 6 past the '&', which skips the whole of
                        // "&apos;".
                        i += 5;
                    }
                    else
                                    if ( tmp.StartsWith( "quo" ) )
                    {
                        sb.Append( '\"' );
                        // With the loop's i++, i moves 6 past the '&', which skips the whole of
                        // "&quot;".
                        i += 5;
                    }
                    else
                    {
                        // An unknown sequence is only traced. The '&' itself is dropped, and the
                        // characters after it are copied in later passes of the loop.
                        if ( tc.DebugEnabled )
                        {
                            Tr.Debug(tc, "Error: invalid escape sequence found &" + tmp );
                        }
                    }
                }
            else
                {
                    sb.Append( c );
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// <p>Parse the command fields, inside the <psc> or <pscr> folders.
        /// Note, most Broker requests can have the <psc> folder, but only
        /// registration replies can have the <pscr> folder.  Responses to
        /// publish and unsubscribe are simply the returned RFH2 that was
        /// sent with the request; they do not return one.</p>
        /// <p>TOPIC/SUBTIONING: This method is called to parse, e.g., the result
        /// of an administration message e.g., subscribe succeed.<p>
        /// </summary>
        private void ParsePubSubFolder( string folder )
        {
            String          folderName;
            String          name;
            String          tok;
            String          val;
            String          cmp;
            String          reas;
            Exception       jmse;
            // Splitting on '<' and '>' turns the folder into a flat list of tag names and text. A
            // name starting with "/" is an end tag.
            WMQXMSUtil.Tokenizer stok = new WMQXMSUtil.Tokenizer( folder, "<>" );

            // get the 'psc' or 'pscr' node of the document
            folderName = stok.NextToken();
            // The first token must be the folder name, because the loop below stops at the
            // matching "/psc" or "/pscr" token.
            if ( !folderName.Equals( "pscr" ) && !folderName.Equals( "psc" ) )
            {
                if ( tc.DebugEnabled )
                {
                    Tr.Debug( tc, "Invalid psc or pscr folder" );
                }

                jmse = XMSErrUtil.NewException( 
                                typeof( IllegalStateException ),
                                "CANNOT_CREATE_BROKERMSG_CWSMQ0129",
                                new object[] { "invalid psc pscr folder" },
                                null, null, tc, null );
                if ( tc.DebugEnabled )
                {
                    Tr.Exception( tc, jmse );
                }

                throw jmse;
            }

            // Cycle through the children of that node.
            for( tok = stok.NextToken();
                 !tok.Equals( "/" + folderName );
                 tok = stok.NextToken() )
            {
                // Get and process the tokens.
                name = tok;

                // get the value, note <name> start and end tags surround value 
                tok = stok.NextToken();
                // An element with no text gives its end tag straight away. In that case no value
                // is read and no extra token is consumed.
                if ( tok.Equals( "/" + name ) )
                {
                    continue;     // <name><name> can occur; ignore
                }

                // escape chars can only occur in toke
                val = RemoveEscapes( tok );

                // The completion words are turned into numbers: ok is 0, warning is 1 and error is
                // 2. Only "ok" also sets the reason fields, to 0.
                if ( name.StartsWith( "Completion" ) )
                {
                    if ( val.Equals( "ok" ) )
                    {
                        cmp = "" + MQC.MQCC_OK;          // int
                        reas = "" + MQC.MQRC_NONE;

                        Rfh2_update( MQPS_REASON, reas );
                        // The reason text is stored as the reason followed by a space, so it is
                        // never an empty field.
                        Rfh2_update( MQPS_REASON_TEXT, reas + " " ); // must be field
                    }
                    else
                        if ( val.Equals( "warning" ) )
                    {
                        cmp = "" + MQC.MQCC_WARNING;          // int

                        /* there should be a reason with this message, so we don't set it
                         * here - it will be set upon parsing the next token. 
                         */
                    }
                    else
                            if ( val.Equals( "error" ) )
                    {
                        cmp = "" + MQC.MQCC_FAILED;         // int

                        /* there should be a reason with this message, so we don't set it
                         * here - it will be set upon parsing the next token. 
                         */
                    }
                    else
                    {
                        /* an error - throw an exception */
                        jmse = XMSErrUtil.NewException( 
                                                typeof( IllegalStateException ),
                                                "INVALID_VALUE_CWSMQ0123",
                                                new object[] { name, val },
                                                null, this, tc, null );
                        if ( tc.DebugEnabled )
                        {
                            Tr.Debug( tc, "Invalid Completion Code in pscr folder" );
                            Tr.Exception( tc, jmse );
                        }

                        // Any completion value other than ok, warning or error stops the parse
                        // with an exception.
                        throw jmse;
                    }

                    if ( tc.DebugEnabled )
                    {
                        Tr.Debug( tc, "CompletionCode is " + cmp );
                    }

                    Rfh2_update( MQPS_COMP_CODE, cmp );

                    // next token, either end of Completion code, or start of reason
                    tok = stok.NextToken();
                }
                else
                    if ( name.StartsWith( "Response" ) )
                {
                    // For a Response, "val" holds the first child tag name, not text. The reason
                    // value is the token after it.
                    if ( val.StartsWith( "Reason" ) ) // could be ReasonText
                    {
                        // need the actual reason, which is another tag away.
                        // e.g., <ReasonText No subscription found />
                        //       <Value>41222</value>

                        val = stok.NextToken();    // grab actual reason

                        if ( tc.DebugEnabled )
                        {
                            Tr.Debug( tc, "Reason is " + val );
                        }

                        // Overwrite the reason and reason by the possible error
                        if ( val != null )
                        {
                            Rfh2_update( MQPS_REASON, val );
                            Rfh2_update( MQPS_REASON_TEXT, val + " " );
                        }

                        // there shouldn't be any more reason values, so
                        // set up the next token to be the </response> end tag and continue
                        for ( tok = stok.NextToken() ;
                              !tok.Equals( "/Response" ) ; 
                              tok = stok.NextToken() )
                        {
                            // do nothing but throw away the extra information until we 
                            // hit the end tag.
                        }
                    }
                }
                else
                    if ( name.StartsWith( "Reason" ) ) // could be ReasonText
                {
                    if ( tc.DebugEnabled )
                    {
                        Tr.Debug( tc, "Reason is " + val );
                    }

                    if ( val != null )
                    {
                        Rfh2_update( MQPS_REASON, val );
                        Rfh2_update( MQPS_REASON_TEXT, val + " " );
                    }

                    // there shouldn't be any more reason values, so
                    // set up the next token to be the </folder> end tag and continue
                    tok = stok.NextToken();
                }
                else
                        if ( name.StartsWith( "RegOpt" ) )
                {
                    if ( tc.DebugEnabled )
                    {
                        Tr.Debug( tc, "RegOpt are " + val );
                    }

                    if ( val != null )
                    {
                        Rfh2_update( MQPS_REGISTRATION_OPTIONS, val );
                    }

                    tok = stok.NextToken();
                }
                else
                            if ( name.StartsWith( "PubOpt" ) )
                {
                    if ( tc.DebugEnabled )
                    {
                        Tr.Debug( tc, "PubOpt are " + val );
                    }

                    if ( val != null )
                    {
                        Rfh2_update( MQPS_PUBLICATION_OPTIONS, val );
                    }

                    tok = stok.NextToken();
                }
                else
                                if ( name.StartsWith( "DelOpt" ) )
                {
                    if ( tc.DebugEnabled )
                    {
                        Tr.Debug( tc, "DelOpt are " + val );
                    }

                    if ( val != null )
                    {
                        Rfh2_update( MQPS_DELETE_OPTIONS, val );
                    }

                    tok = stok.NextToken();
                }
                else
                {           
                    if ( tc.DebugEnabled )
                    {
                        Tr.Debug( tc, "Name is " + name + ", Value is " + val );
                    }

                    // Name/Value must begin with "MQPS" so add such.
                    //
                    if ( val != null )
                    {
                        // Unknown names are given the "MQPS" prefix. WriteToMessage strips the
                        // first 4 characters again, so names are the same in both directions.
                        Rfh2_update( "MQPS" + name, val );
                    }

                    tok = stok.NextToken();
                }
            }
        }

        /// <summary>
        /// If Update throws, for example on a name that is already set, the pair is kept in auxNVP
        /// as a name followed by its value. The list therefore always holds an even number of
        /// entries, alternating names and values.
        /// </summary>
        internal void Rfh2_update( String name, String val )
        {
            try
            {
                Update( name, val );
            }
            catch( Exception e )
            {
                if ( tc.DebugEnabled )
                {
                    Tr.Debug( tc, "Repeated Name/Value found, saving in auxilliary array Name "+ name + "Value "+val );
                }

                if ( tc.DebugEnabled )
                {
                    Tr.Exception( tc, e );
                }

                // The name goes in first and the value second. WriteToMessage reads the list back
                // in pairs in this same order.
                auxNVP.Add( name );
                auxNVP.Add( val );
            }
        }

        /// <summary>
        /// Write this object's content to a message.<p>
        /// <p>
        /// The steps are
        /// 1. write the body
        /// 2. write the format/header containing the info in this object
        /// </summary>
        internal override void WriteToMessage(MQMessage message)
        {
            if ( tc.EntryEnabled )
            {
                Tr.Entry( tc, "writeToMessage" );
            }

            try
            {
                // create a format header, setting format fields to constant values
                if ( rfh2 == null )
                {
                    rfh2 = new RFH2();
                }

                rfh2.Encoding = Encoding;
                rfh2.Ccsid    = Ccsid;
                rfh2.Format   = Format;

                StringBuilder sb = new StringBuilder();

                // Command is written first. For that reason the field loop below skips it.
                sb.Append( "<psc>" );

                string val = Get( MQPS_COMMAND );
                if ( val != null )
                {
                    sb.Append( "<Command>" );
                    AppendToken( sb, val );
                    sb.Append( "</Command>" );
                }

                IEnumerator allFields = GetFields();

                string nextField;
                while ( allFields.MoveNext() )
                {
                    nextField = (string)allFields.Current;
                    // command has already been done
                    if ( ( nextField.Equals( MQPS_COMMAND ) ) ||
                         ( nextField.Equals( MQPS_STREAM_NAME ) ) )
                    {
                        continue;
                    }

                    val = Get( nextField );
                    // A field with no value is still written, as an empty element.
                    if ( val == null ) // default to ""
                    {
                        val = "";
                    }

                    if ( nextField.Equals( MQPS_REGISTRATION_OPTIONS ) )
                    {
                        nextField = "RegOpt";
                    }
                    else
                          if ( nextField.Equals( MQPS_PUBLICATION_OPTIONS ) )
                    {
                        nextField = "PubOpt";
                    }
                    else
                    {
                        // Every field other than the option names is assumed to start with the
                        // 4-character "MQPS" prefix.
                        nextField = nextField.Substring( 4 );    // strip off MQPS
                    }

                    if ( nextField.Equals( "QName" ) ) // DON'T REMOVE THIS
                    {
                        // The queue name is trimmed of surrounding spaces before it is sent. This
                        // line is required.
                        val = val.Trim();  // SO SAY THE GODS OF BROKERS
                    }

                    sb.Append( "<" );
                    AppendToken( sb, nextField );
                    sb.Append( ">" );

                    AppendToken( sb, val );

                    // The closing tag uses the raw field name. Only the opening tag goes through
                    // AppendToken.
                    sb.Append( "</" + nextField + ">" );
                }

                // add over flow if any
                allFields = auxNVP.GetEnumerator();

                while( allFields.MoveNext() )
                {
                    nextField = (string)allFields.Current;
                    // The enumerator is moved a second time to read the value that belongs to the
                    // name. This depends on auxNVP holding pairs in name, value order.
                    allFields.MoveNext();

                    val = (string)allFields.Current;
                    if ( val != null )
                    {
                        sb.Append( "<" );
                        AppendToken( sb, nextField );
                        sb.Append( ">" );
                        AppendToken( sb, val );
                        // A space is written before the closing tag of each extra pair.
                        sb.Append( " </" + nextField + ">" );
                    }
                }

                sb.Append( "</psc>" );

                // always reset the name-value pair and its length to make sure they are
                // in sync
                string nameValueString = sb.ToString();
                if ( tc.DebugEnabled )
                {
                    Tr.Debug( tc, "RFH2 nameValueString is " + nameValueString );
                }

                rfh2.NameValueString = nameValueString;
                // The length is set from the same string on every write, so the header length
                // always matches the text in it.
                rfh2.NameValueLength = nameValueString.Length;
                rfh2.Write( message );
            }
            catch( Exception exn )
            {
                if ( tc.DebugEnabled )
                {
                    Tr.Exception( tc, exn );
                }

                throw exn;
            }
            finally
            {
                if ( tc.EntryEnabled )
                {
                    Tr.Exit( tc, "RriteToMessage" );
                }
            }
        }    // end of method: writeToMessage

        /// <summary>
        /// Return the forat string defined for the underlying MQRFH2 header.
        /// </summary>
        internal override String HeaderFormat
        {
            get
            {
                // The header format name is padded to 8 characters. The setter ignores any value,
                // so this format can never be changed.
                return "MQHRF2  ";
            }
            // Do not allow change
            set
            {
            }
        } // end HeaderFormat
    }     // end class
}
