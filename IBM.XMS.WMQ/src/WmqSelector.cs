/*
 * Holds a message selector string for a consumer and decides, per message, whether that message
 * matches. SetSelector first tries a narrow id form, JMSMessageID or JMSCorrelationID = 'ID:<48
 * hex digits>'. It turns that form into a 24-byte id on the given message and a match option on
 * the get-message options, so the get itself does the matching. Any other selector is parsed by
 * the matching engine into a selector tree. IsSelected evaluates that tree against a message
 * wrapped in WmqSelectorMsg, and selects every message while no tree has been built.
 */
using System;

using IBM.XMS.Match;
using IBM.XMS.Util;
using IBM.WMQ;

namespace IBM.XMS.WMQ
{
    /// <summary>
    /// <p>Provide a selector object that can be queried by a message consumer, or
    /// producer.
    /// <p>
    /// It is not intended for general purpose client Java Messaging.
    /// </summary>
    sealed class WmqSelector
    {
        // ----------------------------------------------------------------------
        // Trace
        // ----------------------------------------------------------------------

        private static readonly TraceComponent tc = Tr.Register( 
                                                                typeof( WmqSelector ), 
                                                                "WMQClient", 
                                                                "IBM.XMS.NLS.CWSMQMessages" );

        /// <summary>
        /// The two property names recognized as id selectors; they are matched as case-sensitive
        /// prefixes of the trimmed selector text.
        /// </summary>
        private static string JMSCORRELATIONID = "JMSCorrelationID";
        private static string JMSMESSAGEID = "JMSMessageID";
        /// <summary>
        /// Byte length of a message or correlation id; a valid id selector must carry twice as many
        /// hex digits, 48.
        /// </summary>
        private static int ID_LENGTH = 24;

        private MatchParser         matchParser;
        /// <summary>
        /// Built only on the general path of SetSelector; while it is null, IsSelected selects
        /// every message and the Selector getter returns the raw string.
        /// </summary>
        private ISelector           selectorTree;
        private IMatchSpace         matchSpace;
        private Matching            matching = Matching.Instance;
        /// <summary>
        /// Raw selector text written by the Selector setter, so it holds the latest string passed
        /// to SetSelector even when parsing that string then fails.
        /// </summary>
        internal string             selector;
        /// <summary>
        /// A copy of the selector text, set only when SetSelector takes the id path.
        /// </summary>
        private string              specialSelector;

        /// <summary>
        /// Only the SelectorMsg property reads or writes this field in this class.
        /// </summary>
        private WmqMsg              msg;

        public WmqSelector()
        {
            if ( tc.EntryEnabled )
            {
                Tr.Entry( tc, "ctor()" );
            }

            // Each selector gets its own match space, built from an identifier named XMS whose
            // Type is set to 45 before the space is created.
            Identifier id = matching.CreateIdentifier( "XMS" );
            id.Type = 45;
            matchSpace = matching.CreateMatchSpace( id, true );

            if ( tc.EntryEnabled )
            {
                Tr.Exit( tc, "ctor()" );
            }
        }

        /// <summary>
        /// <p>Selector</p>
        /// </summary>
        public string Selector
        {
            get
            {
                if ( tc.EntryEnabled )
                {
                    Tr.Entry( tc, "Selector.get()" );
                }

                string result;

                // If the selector tree is null, just return the (possibly) unevaluated
                // string, otherwise, ask the selector tree.
                if ( selectorTree == null )
                {
                    result = selector;
                }
                else
                {
                    result = selectorTree.ToString();
                }

                if ( tc.DebugEnabled )
                {
                    Tr.Debug( tc, "Selector.get() value = " + result );
                }

                if ( tc.EntryEnabled )
                {
                    Tr.Exit( tc, "Selector.get()" );
                }

                return result;
            }
            set
            {
                if ( tc.EntryEnabled )
                {
                    Tr.Entry( tc, "Selector.set()" );
                }

                if ( tc.DebugEnabled )
                {
                    Tr.Debug( tc, "Selector.set() new value = "+value );
                }

                // Only the text is stored. Setting it directly neither parses it nor clears an
                // existing selectorTree, so the getter keeps returning the old tree's text until
                // SetSelector builds a new tree.
                selector = value;

                if ( tc.EntryEnabled )
                {
                    Tr.Exit( tc, "Selector.set()" );
                }
            }
        }        // end of method: Selector.set()

        internal WmqMsg SelectorMsg
        {
            get
            {
                if ( tc.EntryEnabled )
                {
                    Tr.Entry( tc, "SelectorMsg.get()" );
                }

                if ( tc.DebugEnabled )
                {
                    Tr.Debug( tc, "SelectorMsg.get() value " + ( msg == null ? "is null" : "is non-null" ) );
                }

                if ( tc.EntryEnabled )
                {
                    Tr.Exit( tc, "SelectorMsg.get()" );
                }

                return msg;
            }
            set
            {
                if ( tc.EntryEnabled )
                {
                    Tr.Entry( tc, "SelectorMsg.set()" );
                }

                if ( tc.DebugEnabled )
                {
                    Tr.Debug( tc, "SelectorMsg.set() new value "+( value == null ? "is null" : "is non-null"));
                }

                // Stored as given, null included; nothing in this class checks the value.
                msg = value;

                if ( tc.EntryEnabled )
                {
                    Tr.Exit( tc, "SelectorMsg.set()" );
                }
            }
        }

        /// <summary>
        /// <p>Set the selector
        /// <p/>
        /// </summary>
        internal bool SetSelector( string sel, WmqMsg message, MQGetMessageOptions gmo )        // throws InvalidSelectorException
        {
            if ( tc.EntryEnabled )
            {
                Tr.Entry( tc, "SetSelector()" );
            }

            // Becomes true only when the selector is taken as an id match. A null selector returns
            // false at once and leaves every field as it was.
            bool result = false;

            if ( sel == null )
            {
                return result;
            }

            // The text is recorded before any parsing, so it stays set even if parsing throws
            // below.
            Selector = sel;

            try
            {

                //DEFECT 164144
                if (message != null && sel.Length > 0)
                {
                    string trimmedsel = sel.Trim(); // Remove any prefixed whitespace

                    try
                    {
                        // mqBytes points at whichever id array gets created, so the hex loop fills
                        // that array. len stays 0 unless a known name prefix is found.
                        byte[] mqBytes = null;
                        byte[] mqMsgIdBytes = null;
                        byte[] mqCorrelIdBytes = null;
                        int len = 0;
                        bool isSpecial = false;

                        if (trimmedsel.StartsWith(JMSCORRELATIONID))
                        {
                            // A selector starting with a correlation id asks the queue manager to
                            // match on correlation id, by setting the option on gmo below.
                            trimmedsel = trimmedsel.Substring(JMSCORRELATIONID.Length).Trim();
                            len = ID_LENGTH;
                            isSpecial = true;
                            mqCorrelIdBytes = new byte[len];
                            mqBytes = mqCorrelIdBytes;
                        }

                        // This test runs on text that may already have been cut after a
                        // correlation id prefix, so in that case it matches only if the remainder
                        // itself starts with the message id name.
                        if (trimmedsel.StartsWith(JMSMESSAGEID))
                        {
                            trimmedsel = trimmedsel.Substring(JMSMESSAGEID.Length).Trim();
                            len = ID_LENGTH;
                            isSpecial = true;
                            mqMsgIdBytes = new byte[len];
                            mqBytes = mqMsgIdBytes;

                        }

                        // Only the form <name> = 'ID:<48 hex digits>' is treated as an id match.
                        // Any other form falls through to the general parser, and leaves gmo and
                        // the message as they were.
                        if ((isSpecial) && (trimmedsel.ToCharArray()[0] == '='))
                        {
                            // If nothing followed the name, the [0] index above throws. The empty
                            // catch below absorbs it and result stays false, so such a selector
                            // goes to the general parser.
                            trimmedsel = trimmedsel.Substring(1).Trim();

                            if (trimmedsel.StartsWith("'ID:"))
                            {
                                bool valid = false;
                                // Drops the four characters of the quote and ID: prefix and
                                // lowercases the rest, so hex digits A-F are accepted as a-f.
                                trimmedsel = trimmedsel.Substring(4).ToLower();

                                // Exactly 48 hex characters followed by the closing quote must
                                // remain. For example, 'ID: plus 48 digits plus ' leaves 49
                                // characters with the quote at index 48; a trailing space or any
                                // extra text fails this test.
                                if ((trimmedsel.Length == len * 2 + 1) && (trimmedsel.ToCharArray()[len * 2] == '\''))
                                {
                                    valid = true;
                                    // Each byte is built from two digits, high digit first, so the
                                    // pair 4f gives 4*16 + 15 = 79. A bad digit clears valid, but
                                    // the loop still runs to the end; result then stays false and
                                    // the array is not used.
                                    for (int pos = 0; pos < ID_LENGTH; pos++)
                                    {
                                        int value = 0;
                                        char ch = trimmedsel.ToCharArray()[pos * 2];
                                        if (ch >= '0' && ch <= '9')
                                            value += ch - '0';
                                        else if (ch >= 'a' && ch <= 'f')
                                            value += (ch - 'a') + 10;
                                        else
                                            valid = false;
                                        value *= 16;
                                        ch = trimmedsel.ToCharArray()[pos * 2 + 1];
                                        if (ch >= '0' && ch <= '9')
                                            value += ch - '0';
                                        else if (ch >= 'a' && ch <= 'f')
                                            value += (ch - 'a') + 10;
                                        else
                                            valid = false;
                                        mqBytes[pos] = (byte)value;
                                    }
                                }

                                if (valid == true)
                                {
                                    result = true;
                                }
                            }
                        }

                        // The id and its match option are put on the message and gmo only when the
                        // hex was valid.
                        if (result && mqMsgIdBytes != null)
                        {
                            // The id is written into the caller's message and the match option is
                            // OR-ed into the caller's gmo, so both objects carry the match after
                            // this call returns.
                            message.mqMessage.MessageId = mqMsgIdBytes;
                            if (gmo != null)
                                gmo.MatchOptions |= MQC.MQMO_MATCH_MSG_ID;
                        }
                        else
                        {
                            if (result && mqCorrelIdBytes != null)
                            {
                                message.mqMessage.CorrelationId = mqCorrelIdBytes;
                                if (gmo != null)
                                    gmo.MatchOptions |= MQC.MQMO_MATCH_CORREL_ID;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                if (result == true)
                {
                    // Store the selector
                    if (tc.DebugEnabled)
                    {
                        Tr.Debug(tc, "SetSelector() : Selector is a special case.");
                    }

                    // The id path leaves selectorTree untouched. If no tree was built earlier,
                    // IsSelected then selects every message, and filtering rests on the id match
                    // alone.
                    specialSelector = selector;
                }
                else
                {

                    // Prime the match parser with sel
                    matchParser = matching.PrimeMatchParser(null, sel, true);

                    // now ask for the selector tree
                    try
                    {
                        // Reading Selector from the primed parser builds the tree. A parse failure
                        // becomes InvalidSelectorException, which the outer catch then wraps in a
                        // second InvalidSelectorException.
                        selectorTree = matchParser.Selector;
                    }
                    catch (Exception e)
                    {
                        // WMQ v1.1 check - throwing an invalid selector exception 
                       if ( tc.DebugEnabled )
                       {
                           Tr.Debug( tc, "SetSelector() : Selector is invalid. Throw caught exception." );
                           Tr.Exception( tc, e );
                       }
                       throw XMSErrUtil.NewException( 
                              typeof( InvalidSelectorException ),
                              "INVALID_SELECTOR_CWSMQ0102", null, e, this, null, null );
                    }

                    // A parsed tree whose Type is 2 is rejected with the same exception as a parse
                    // failure.
                    if ( selectorTree.Type == 2 )
                    {
                        Tr.Debug( tc, "SetSelector() : Selector is invalid. Throw an exception." );
                        Exception me = XMSErrUtil.NewException( 
                                  typeof( InvalidSelectorException ),
                                  "INVALID_SELECTOR_CWSMQ0102", null, null, this, null, null );
                        Tr.Exception( tc, me );
                        throw me;
                    }
                }

                return result;
            }
            catch( Exception se )
            {
                // Every exception from the try, including the InvalidSelectorException thrown
                // above, is wrapped here in a new InvalidSelectorException.
                Tr.Debug( tc, "SetSelector() : Problem setting the Selector. Throw caught exception." );
                Exception ise = XMSErrUtil.NewException( 
                              typeof( InvalidSelectorException ),
                              "INVALID_SELECTOR_CWSMQ0102", null, se, this, null, null );
                Tr.Exception( tc, se );

                throw ise;
            }
            finally
            {
                if ( tc.EntryEnabled )
                {
                    Tr.Exit( tc, "SetSelector()" );
                }
            }
        }        // end of method: SetSelector()

        // -----------------------------------------------------------------------
        // IsSelected - ask to see if a message is selected
        // -----------------------------------------------------------------------

        internal bool IsSelected( WmqMessage msgJMS )
        {
            if ( tc.EntryEnabled )
            {
                Tr.Entry( tc, "IsSelected()" );
            }

       
            object test;

            // Magic marker for a null message selector
            bool result = false;
            if ( selectorTree == null )
            {
                // With no tree, every message is selected. This holds after construction and after
                // an id selector.
                test = true;
                result = true;
            }
            else
            {
                try
                {   // Evaluate the selector tree using the evaluator from MatchingEngine
                    // The message is wrapped in a WmqSelectorMsg so the evaluator can read header
                    // fields and properties by name; a new eval cache is made on each call.
                    test =
                        Matching.Evaluator.Eval( selectorTree, new WmqSelectorMsg( msgJMS ), matching.CreateEvalCache(),false );
                    
                    // Check for various types of result of the evaluation
                    if ( test is BooleanValue )
                    {
                        result = ( (BooleanValue)test ).AsBooleanValue();
                    }
                    else if ( test == null )
                    {
                        // A null evaluation result counts as not selected.
                        result = false;
                    }
                    else if ( test is bool )
                    {
                        result = (bool)test;
                    }
                    else
                    {
                        // Any other result type throws. That exception is caught just below and,
                        // like any other evaluation failure, rethrown as IllegalStateException.
                        throw XMSErrUtil.NewException( 
                                typeof( XMSException ),
                                "INVALID_SELECTOR_CWSMQ0240", 
                                new object[] { Selector }, 
                                null, this, tc, null );
                    }
                }
                catch( Exception rte  )
                {
                    Tr.Debug( tc, "IsSelected() : Evaluation using a matchspace evaluator threw an exception. Throw caught exception.");
                    Exception ise = XMSErrUtil.NewException( 
                                typeof( IllegalStateException ),
                                "INBOUND_MSG_ERROR_CWSMQ0117",
                                new object[] { "WmqSelector.IsSelected" }, rte, this, null, null );
                    Tr.Exception( tc, rte );
                                throw ise;
                    
                }
            }

            if ( tc.EntryEnabled )
            {
                Tr.Exit( tc, "IsSelected()" );
            }

            return result;
        }        // end of method: IsSelected()
    }            // end of class
}                // end of package
