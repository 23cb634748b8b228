/*
 * Converts between a destination and the bytes that represent it inside a message for the WMQI
 * connection type, and registers that type's priority, expiry and persistence property info with
 * the base class. Encoding writes the destination's name as UTF-8 with no byte-order mark.
 * Decoding reads every byte back as a UTF-8 name and asks the factory for the WMQI connection type
 * for a topic of that name. Both directions share one strict encoding object created in the
 * constructor, so a name round-trips unchanged and malformed input throws instead of being patched
 * with replacement characters.
 */
using System;
using IBM.XMS;
using IBM.XMS.Util;
using IBM.XMS.Core;

namespace IBM.XMS.Impl
{
    internal class WmqiDestEncodingUtils : MsgDestEncodingUtils
    {
        // ----------------------------------------------------------------------
        // Constants
        // ----------------------------------------------------------------------
        private const string TOPIC_PREFIX = "topic://";      

        /// <summary>
        /// Set once in the constructor and used by both conversion methods, so encoding and
        /// decoding always agree on the byte format.
        /// </summary>
        private System.Text.Encoding encoding_;


        // ----------------------------------------------------------------------
        // Trace
        // ----------------------------------------------------------------------
        private static readonly TraceComponent tc = 
                       Tr.Register(typeof(WmqiDestEncodingUtils), 
                       "XmsExternal", 
                       "IBM.XMS.NLS.CWSIAXMSMessages");


        // ----------------------------------------------------------------------
        // ctor
        // ----------------------------------------------------------------------
        public WmqiDestEncodingUtils() : base(ConnectionType.CT_WMQI) {
            try {
                if (tc.EntryEnabled) Tr.Entry(tc, "ctor()"); // ctor

                // The false argument suppresses a byte-order mark. The true argument makes
                // decoding throw on invalid UTF-8 and encoding throw on unpaired surrogates,
                // rather than substituting U+FFFD.
                encoding_ = 
                    new System.Text.UTF8Encoding(false, true);
            }
            finally {
                if (tc.EntryEnabled) Tr.Exit(tc, "ctor()");
            }
        }


        // ----------------------------------------------------------------------
        // Load from resource bundle
        // ----------------------------------------------------------------------
        internal override void LoadProperties() {
            if (tc.EntryEnabled) Tr.Entry(tc, "LoadProperties");

            // Registers three properties, each by long name, wire name and two-character form.
            // Priority and expiry take their defaults from MessageDefaults, while persistence is
            // given the literal -2.
            LoadPropertyInfo( "priority",
                              "priority",
                              "pr", // 2-char rep
                              MessageDefaults.DefaultPriority,
                              null, null);

            LoadPropertyInfo( "expiry",
                              "timeToLive",
                              "tl", // 2-char rep
                              MessageDefaults.DefaultTimeToLive,
                              null, null);

            LoadPropertyInfo( "persistence",
                              "deliveryMode",
                              "dm", // 2-char rep
                              -2,
                              null, null);

            if (tc.EntryEnabled) Tr.Exit(tc, "LoadProperties");
        }     


        // ----------------------------------------------------------------------
        // From the properties build a new Destination object
        // ----------------------------------------------------------------------
        /// <summary>
        /// From the msg representation build a new Destination object
        /// and fill in the relevant fields
        /// </summary>
        /// <param name="msgForm"></param>
        /// <returns></returns>
        public override IDestination GetDestinationFromMsgRepresentation(byte[] msgForm) {

            if (tc.EntryEnabled) Tr.Entry(tc, "GetDestinationFromMsgRepresentation()");

            try {
               if (tc.DebugEnabled) {
                  Tr.Debug(tc, "GetDestinationFromMsgRepresentation(): parameter bytes:");
                  Tr.Debug(tc, "GetDestinationFromMsgRepresentation(): " + msgForm);
               }

               // A null array is rejected before decoding. An empty array is not rejected: it
               // decodes to an empty name, which is passed on to CreateTopic.
               if ( msgForm == null )
               {
                  throw XMSErrUtil.NewException ( 
                                     typeof(XMSException), 
                                     "INTERNAL_INVALID_VALUE_CWSIA0361", 
                                     new Object[] {
                                        "null",
                                        "GetDestinationFromMsgRepresentation(byte[])" },
                                     null, 
                                     this,
                                     tc,
                                     "XMS_IMPL_33");
               }

               // The whole array is the name, with no header or prefix. For example, the five
               // bytes 63 61 66 C3 A9 decode to "café". A malformed sequence raises
               // DecoderFallbackException from the strict encoding.
               String destName = encoding_.GetString ( msgForm );

               // Every decoded destination is built as a topic through the factory for CT_WMQI,
               // whatever kind of destination was encoded.
               ITopic returnDest =
                     (ITopic)XMSFactoryFactoryImpl.GetInstance(ConnectionType.CT_WMQI).CreateTopic( destName );

               if (tc.DebugEnabled) {
                   Tr.Debug(tc, "GetDestinationFromMsgRepresentation(): " + 
                        "Returns: " + returnDest );
               }
            
               return returnDest;
            }
            finally {
               if (tc.EntryEnabled) {
                  Tr.Exit(tc, "GetDestinationFromMsgRepresentation()");
               }
            }
        }


        // ----------------------------------------------------------------------
        // From the Destination object, create a byte range with the
        // needed properties in it.
        // ----------------------------------------------------------------------
        /// <summary>
        /// Returns the message representation of a Destination
        /// </summary>
        /// <param name="dest"></param>
        /// <param name="fullEncode"></param>
        /// <returns></returns>
        public override byte[] GetMessageRepresentationFromDest(IDestination dest, bool fullEncode)
        {
            if (tc.EntryEnabled) {
                Tr.Entry(tc, "GetMessageRepresentationFromDest()");
            }

            try {  
                if (tc.DebugEnabled) {
                    Tr.Debug(tc, "GetMessageRepresentationFromDest(): dest = " + dest );
                    Tr.Debug(tc, "GetMessageRepresentationFromDest(): fullEncode = " + fullEncode );
                }

                // Null is rejected with its own probe id, distinct from the decoding side's
                // XMS_IMPL_33, so a logged probe shows which direction failed.
                if (dest == null) {
                    throw XMSErrUtil.NewException ( 
                                       typeof(XMSException), 
                                       "INTERNAL_INVALID_VALUE_CWSIA0361", 
                                       new Object[] {
                                          "null",
                                          "IDestination" },
                                       null, 
                                       this,
                                       tc,
                                       "XMS_IMPL_32");
                }      

                // Only Name is encoded. The byte count is computed first so the array is sized
                // exactly; for example, "café" has 4 chars but gives 5 bytes because é takes two.
                char[] fullChars = (dest.Name).ToCharArray();  

                byte[] fullBytes = new byte[ encoding_.GetByteCount( fullChars, 0, fullChars.Length )];

                encoding_.GetBytes( fullChars, 0, fullChars.Length, fullBytes, 0 );
                
               if (tc.DebugEnabled) {
                   Tr.Debug(tc, "GetMessageRepresentationFromDest(): Returning the following bytes" );
                   Tr.Debug(tc, "GetMessageRepresentationFromDest(): fullBytes = " + fullBytes );
               }

                return fullBytes;
            }
            catch(XMSException xmse) {
                if (tc.DebugEnabled) {
                    Tr.Debug(tc, "GetMessageRepresentationFromDest(): " +
                                 "Caught exception: " + xmse);
                }

                throw xmse;
            }
            finally {
                if (tc.DebugEnabled) {
                   Tr.Exit(tc, "GetMessageRepresentationFromDest()");
                }
            }
        }
    } //eof: public class WmqiDestEncodingUtils
}
