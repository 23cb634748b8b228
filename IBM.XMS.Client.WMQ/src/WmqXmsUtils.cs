/*
 * Static helpers for the XMS client over IBM MQ: turning message and correlation ids to and from
 * "ID:"-prefixed lowercase hex text, copying byte ranges, encoding and decoding text in the .NET
 * encoding for an MQ CCSID, and asking a queue manager whether a queue holds large non-persistent
 * messages. The hex helpers share the BIN2HEX table, and IdToString and StringToId are inverses
 * for ids with at least one non-zero byte. GetCharacterSetString keeps a one-entry static cache
 * across calls. IsNPMClassHigh runs an MQOPEN, MQINQ and MQCLOSE sequence on the session's
 * connection handle and returns false whenever the answer cannot be obtained.
 */
using System;
using System.Text;
using System.Collections;
using IBM.XMS;
using IBM.XMS.Util;

using IBM.WMQ;
using IBM.WMQ.Nmqi;

namespace IBM.XMS.Client.WMQ
{
    /// <summary>
    /// Provides static utility methods for IBM.XMS.Client.WMQ
    /// </summary>
    public class WmqXmsUtils
    {

        /// <summary>
        /// Every method tests EntryEnabled or DebugEnabled on this component before it builds any
        /// trace text, so the string work is skipped while tracing is off.
        /// </summary>
        private static readonly TraceComponent tc = Tr.Register(typeof(WmqXmsUtils),
                                                                "XmsCommon",
                                                                "IBM.XMS.NLS.CWSMQMessages");

        /// <summary>
        /// This map is used to map a 0-F nibble to a character that
        /// denotes the hex representation within a string.
        /// </summary>
        private static readonly char[] BIN2HEX = {'0', '1', '2', '3', '4', '5',
                                                  '6', '7', '8', '9', 'a', 'b',
                                                  'c', 'd', 'e', 'f'};


        /// <summary>
        /// Returns "ID:" followed by two lowercase hex digits per byte; returns null for a null
        /// array and also for an id whose bytes are all zero, so such ids have no text form.
        /// </summary>
        internal static string IdToString(byte[] id)
        {
            if (id == null)
                return null;

            int len = id.Length;
            // Three characters for the "ID:" prefix plus two per byte, so a 24-byte id gives a
            // 51-character string.
            char[] buffer = new char[3 + 2 * len];

            buffer[0] = 'I';
            buffer[1] = 'D';
            buffer[2] = ':';

            // Running total of the byte values, used only to detect an all-zero id after the loop.
            int sum = 0;
            {
                int b;
                for (int i = 0; i < len; ++i)
                {
                    b = id[i];
                    if (b < 0)
                    {
                        b += 256;
                    }
                    sum += b;
                    // Byte i fills positions 2i+3 and 2i+4, right after the prefix; for 0xAB
                    // (171), 171/16 = 10 gives 'a' and 171%16 = 11 gives 'b'.
                    buffer[2 * i + 3] = BIN2HEX[b / 16];
                    buffer[2 * i + 4] = BIN2HEX[b % 16];
                }
            }

            // Any non-zero byte makes the sum positive, so null is returned only when every byte
            // is zero, including the empty id.
            if (sum == 0) return null;

            return new string(buffer);
        }

        /// <summary>
        /// Skips the first three characters without checking that they are "ID:", so any
        /// three-character prefix is accepted; errors in the hex part surface as the exceptions
        /// thrown by HexToBin.
        /// </summary>
        public static byte[] StringToId(string idString)
        {
            // The string starts with 'I', 'D', ':' followed by
            // two hex digits for each byte of the id.
            byte[] uid_bytes = HexToBin(idString, 3);

            return uid_bytes;
        }

        /// <summary>
        /// Copy a section of the array specified by the start and end
        /// index into a new byte array.
        /// </summary>
        public static byte[] ComputeNewBytesFromBytes
                                          (byte[] input, int startIndex,
                                           int endIndex)
        {
            if (input == null) return null;

            // endIndex is exclusive and -1 means "to the end": a 10-byte input with startIndex 4
            // and endIndex -1 copies 6 bytes (positions 4 to 9), and endIndex 7 copies 3 bytes.
            int copyLength = (endIndex == -1 ? input.Length : endIndex)
                                      - startIndex;
            // An empty range yields null rather than an empty array, so callers must handle null
            // here as well as for a null input.
            if (copyLength == 0) return null;

            byte[] toCopyBytes = new byte[copyLength];
            Buffer.BlockCopy(input, startIndex, toCopyBytes, 0, copyLength);
            return toCopyBytes;
        }

        /// <summary>
        /// Encodes a string using the .NET Encoding that WmqCcsid maps the given MQ CCSID to;
        /// lookup or encoding failures are traced and rethrown to the caller.
        /// </summary>
        public static byte[] ComputeBytesFromText(string input, int cSet)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ComputeBytesFromText()");

            if (tc.DebugEnabled)
                Tr.Debug(tc, "ComputeBytesFromText() : characterSet = " + cSet);

            byte[] returnBytes = null;
            try
            {
                // The CCSID-to-encoding lookup sits inside the try so an unsupported CCSID also
                // reaches the catch and its input and CCSID are traced.
                Encoding theEncoding = WmqCcsid.GetDotnetEncoding(cSet);

                if (tc.DebugEnabled)
                {
                    string debugInfo = "ComputeBytesFromText() : Decoding message body byte[] using: ";
                    Tr.Debug(tc, debugInfo);
                    debugInfo = "ComputeBytesFromText() :   .NET EncodingName = " + theEncoding.EncodingName;
                    Tr.Debug(tc, debugInfo);
                    debugInfo = "ComputeBytesFromText() :   .NET CodePage     = " + theEncoding.CodePage;
                    Tr.Debug(tc, debugInfo);
                    debugInfo = "ComputeBytesFromText() :   .NET BodyName     = " + theEncoding.BodyName;
                    Tr.Debug(tc, debugInfo);
                }

                // The returned array holds only the encoded bytes of input, with no prefix or
                // terminator.
                returnBytes = theEncoding.GetBytes(input);
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "ComputeBytesFromText() : Exception caught. input = " + input);
                    Tr.Debug(tc, "ComputeBytesFromText() : Exception caught. characterSet = " + cSet);
                    Tr.Exception(tc, e);
                }

                // Rethrows the caught exception after tracing, so callers see the same exception
                // object and this method never returns null because of an error.
                throw e;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "ComputeBytesFromText()");
            }

            return returnBytes;
        }


        /// <summary>
        /// Decodes from offset to the end of the array in the encoding for the CCSID; offset lets
        /// the caller skip leading bytes such as a header.
        /// </summary>
        public static string ComputeTextFromBytes(byte[] input, int cSet, int offset)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ComputeTextFromBytes()");

            if (tc.DebugEnabled)
                Tr.Debug(tc, "ComputeTextFromBytes() : characterSet = " + cSet);

            string returnText = null;
            try
            {
                Encoding theEncoding = WmqCcsid.GetDotnetEncoding(cSet);

                if (tc.DebugEnabled)
                {
                    string debugInfo = "ComputeTextFromBytes() : Decoding message body byte[] using: ";
                    Tr.Debug(tc, debugInfo);
                    debugInfo = "ComputeTextFromBytes() :   .NET EncodingName = " + theEncoding.EncodingName;
                    Tr.Debug(tc, debugInfo);
                    debugInfo = "ComputeTextFromBytes() :   .NET CodePage     = " + theEncoding.CodePage;
                    Tr.Debug(tc, debugInfo);
                    debugInfo = "ComputeTextFromBytes() :   .NET BodyName     = " + theEncoding.BodyName;
                    Tr.Debug(tc, debugInfo);
                }

                // Length is derived from the offset: a 10-byte input with offset 4 decodes the
                // last 6 bytes, and offset equal to input.Length decodes nothing.
                returnText = theEncoding.GetString(input, offset, input.Length - offset);
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "ComputeTextFromBytes() : Exception caught.");
                    // On failure the bytes that were being decoded are dumped to the trace next to
                    // the CCSID, so a bad encoding choice can be diagnosed from the trace alone.
                    Tr.Bytes(tc, input,
                             offset,
                             input.Length - offset,
                             "BytesToStringForDesiredCcsid() : Input byte[] to convert");
                    Tr.Debug(tc, "ComputeTextFromBytes() : Character set mentioned for this byte[] = " + cSet);
                    Tr.Exception(tc, e);
                }

                throw e;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "ComputeTextFromBytes()");
            }

            return returnText;
        }


        /// <summary>
        /// Same as the three-argument overload, but decodes exactly length bytes starting at
        /// offset, leaving any bytes after that range unread.
        /// </summary>
        public static string ComputeTextFromBytes(byte[] input, int cSet, int offset, int length)
        {
            if (tc.EntryEnabled)
                Tr.Entry(tc, "ComputeTextFromBytes()");

            if (tc.DebugEnabled)
                Tr.Debug(tc, "ComputeTextFromBytes() : characterSet = " + cSet);

            string returnText = null;
            try
            {
                Encoding theEncoding = WmqCcsid.GetDotnetEncoding(cSet);

                if (tc.DebugEnabled)
                {
                    string debugInfo = "ComputeTextFromBytes() : Decoding message body byte[] using: ";
                    Tr.Debug(tc, debugInfo);
                    debugInfo = "ComputeTextFromBytes() :   .NET EncodingName = " + theEncoding.EncodingName;
                    Tr.Debug(tc, debugInfo);
                    debugInfo = "ComputeTextFromBytes() :   .NET CodePage     = " + theEncoding.CodePage;
                    Tr.Debug(tc, debugInfo);
                    debugInfo = "ComputeTextFromBytes() :   .NET BodyName     = " + theEncoding.BodyName;
                    Tr.Debug(tc, debugInfo);
                }

                returnText = theEncoding.GetString(input, offset, length);
            }
            catch (Exception e)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "ComputeTextFromBytes() : Exception caught.");
                    // The trace dump covers offset to the end of the array, not just the length
                    // bytes that were decoded, so it can show bytes beyond the decoded range.
                    Tr.Bytes(tc, input,
                             offset,
                             input.Length - offset,
                             "BytesToStringForDesiredCcsid() : Input byte[] to convert");
                    Tr.Debug(tc, "ComputeTextFromBytes() : Character set mentioned for this byte[] = " + cSet);
                    Tr.Exception(tc, e);
                }

                throw e;
            }
            finally
            {
                if (tc.EntryEnabled)
                    Tr.Exit(tc, "ComputeTextFromBytes()");
            }

            return returnText;
        }

        /// <summary>
        /// Convert bytes to hex characters
        /// </summary>
        /// <param name="bin">- source binary data</param>
        /// <param name="start">- start position for conversion</param>
        /// <param name="length">- length of data to convert</param>
        /// <param name="hex">- Output buffer to which converted string is appended</param>
        /// <returns>The sum of the converted byte values</returns>
        public static int BinToHex(byte[] bin, int start, int length, StringBuilder hex)
        {
            int b;
            int sum = 0;

            // Walks the half-open range [start, start+length); a length of zero appends nothing
            // and returns 0.
            for (int i = start; i < (start + length); i++)
            {
                b = bin[i];
                if (b < 0)
                {
                    b += 256;
                }
                sum += b;

                // The high nibble is appended before the low nibble, so 0x0F becomes "0f", always
                // two lowercase characters per byte.
                hex.Append(BIN2HEX[b / 16]);
                hex.Append(BIN2HEX[b % 16]);
            }

            // A zero sum means every converted byte was zero, which lets callers apply the same
            // all-zero test that IdToString uses.
            return sum;
        }


        /// <summary>
        /// Parses two hex digits per byte starting at character index start; HexToBin(s, 3) skips a
        /// three-character prefix.
        /// </summary>
        internal static byte[] HexToBin(string hex, int start)
        {
            // Counts only the characters after start: for "ID:0aff" with start 3, length is 4,
            // giving the bytes 0x0a and 0xff.
            int length = hex.Length - start;
            // Nothing after the prefix is a valid empty id and yields a zero-length array, not
            // null.
            if (length == 0)
                return new byte[0];

            // A start beyond the string's end or an odd digit count cannot form whole bytes and is
            // rejected before any parsing.
            if (length < 0 || (length % 2 != 0))
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "Convert(): Bad hex string: " + hex);
                }
                throw new Exception("Bad hex string.");
            }
            length = length / 2;

            byte[] b = new byte[length];
            try
            {
                for (int i = 0; i < length; i++)
                {
                    // Digit pairs are taken at offsets start, start+2, …; Convert.ToByte with base
                    // 16 accepts upper and lower case digits.
                    string sByte = hex.Substring((2 * i) + start, 2);
                    b[i] = Convert.ToByte(sByte, 16);
                }

            }
            catch (Exception)
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(tc, "HexToBin(): Invalid hex string " + hex.Substring(start));
                }
                // Any parse error is replaced by a general Exception, and the partly filled array
                // is discarded.
                throw new Exception("Invalid hex string conversion.");
            }

            return b;

        }

        /// <summary>
        /// Caches the character set matching the last ccsid
        /// and encoding requested.
        /// </summary>       
        private static int cachedCcsid = 0;
        private static int cachedEncoding = 0;
        private static string cachedCharset = null;

        /// <summary>
        /// DotNet version of getCharacterSetString is implemented here, with the help of .NET's CodePage.
        /// </summary>
        public static string GetCharacterSetString(int ccsid, int encoding)
        {
            // The cache holds one entry at a time: a hit needs both the CCSID and the encoding to
            // match the previous call, and a call with a different pair replaces the entry.
            if (cachedCharset != null && cachedCcsid == ccsid && cachedEncoding == encoding)
            {
                return cachedCharset;
            }

            // A CCSID of 0 is looked up as 819, and the cache stores 819 as the key, so a later
            // call passing 0 does not match the cache and repeats the lookup.
            if (ccsid == 0) ccsid = 819;
            // The result is the .NET code page number written as a decimal string, not an encoding
            // name; the encoding argument serves only as part of the cache key.
            string charSet = Convert.ToString(WmqCcsid.GetDotnetCodepage(ccsid));

            cachedCcsid = ccsid;
            cachedEncoding = encoding;
            cachedCharset = charSet;

            return charSet;
        }

        /// <summary>
        /// A NPM Class of MQCLASS_LARGE indicates that big non persistent messages
        /// are supported on that queue.
        /// Method returns true for NPMCLASS(LARGE) i.e. support for large NPM messages exist. 
        /// false for NPMCLASS(NORMAL), for topics, or when the class cannot be determined. 
        /// </summary>
        public static bool IsNPMClassHigh(WmqSession session, WmqDestination destination)
        {
            // Opens the named queue for inquiry only, reads its MQIA_NPM_CLASS attribute, and
            // reports whether it equals MQCLASS_LARGE; topics, a property read error, and a failed
            // open or inquire all give false rather than an exception.
            if (tc.EntryEnabled) Tr.Entry(tc, "IsNPMClassHigh(WmqSession , WmqDestination )");

            // Missing arguments are recorded as an FFST with probe XN00A003, carrying the argument
            // values as probe data.
            if (session == null || destination == null)
            {
                Hashtable ffdcProbeInfo = new Hashtable();
                ffdcProbeInfo.Add("methodName", "IsNPMClassHigh(WmqSession,WmqDestination)");
                ffdcProbeInfo.Add("session", session);
                ffdcProbeInfo.Add("destination", destination);
                FFDCFilter.WriteFFST("IsNPMClassHigh(WmqSession,WmqDestination)",
                                     "XN00A003",
                                     ffdcProbeInfo,
                                     null);
            }

            // The NPM class is not inquired for topics, so they are treated as the NORMAL class
            // without contacting the queue manager.
            if (destination.IsTopic)
            {
                //users Cannot read MQIA_NPM_CLASS for topics using MQINQ calls.
                //Return false as Topic implies NORMAL Class
                if (tc.EntryEnabled) Tr.Exit(tc,
                                      "IsNPMClassHigh(WmqSession,final WmqDestination)");
                return false;
            }

            // All three MQI objects come from the session; a missing one is recorded under probe
            // XN00A004, with each object's value in the probe data.
            NmqiEnvironment nmqiEnv = session.NmqiEnvironment;
            Hconn hconn = session.Hconn;
            NmqiMQ nmqiMQ = session.NmqiMQ;

            if ((nmqiEnv == null) || (hconn == null) || (nmqiMQ == null))
            {
                Hashtable ffdcProbeInfo = new Hashtable();
                ffdcProbeInfo.Add("methodName", "IsNPMClassHigh(WmqSession,WmqDestination)");
                ffdcProbeInfo.Add("NmqiEnvironment", nmqiEnv);
                ffdcProbeInfo.Add("Hconn", hconn);
                ffdcProbeInfo.Add("NmqiMQ", nmqiMQ);
                FFDCFilter.WriteFFST("IsNPMClassHigh(WmqSession,WmqDestination)",
                                     "XN00A004",
                                     ffdcProbeInfo,
                                     null);
            }

            int completionCode;
            int reasonCode;
            MQObjectDescriptor object_descriptor = nmqiEnv.NewMQOD();
            string qMgrName;

            try
            {
                // A queue manager name set on the destination is copied to the object descriptor
                // so the open resolves the queue on that queue manager; a missing or empty name
                // leaves the descriptor's default.
                if (destination.PropertyExists("XMSC_WMQ_QUEUE_MANAGER"))
                {
                    qMgrName = destination.GetStringProperty("XMSC_WMQ_QUEUE_MANAGER");
                    //Set the queue manager name on the object descriptor if it is specified in the queue destination object
                    if (qMgrName != null && qMgrName.Length > 0)
                    {
                        object_descriptor.ObjectQMgrName = qMgrName;
                    }
                }
            }
            catch (XMSException xeException)
            {
                //If an exception occurs, we cannot determine the NPM Class
                //Return false as the connection could still be usable.
                if (tc.EventEnabled) Tr.Exception(tc, xeException);
                if (tc.EntryEnabled) Tr.Exit(tc, "IsNPMClassHigh(WmqSession,WmqDestination)");
                // False here means "class unknown", which callers treat the same as NORMAL.
                return false;
            }

            // The descriptor names a queue object using the destination's name, so the inquiry
            // targets that queue's definition.
            object_descriptor.ObjectType = MQC.MQOT_Q;
            object_descriptor.ObjectName = destination.Name;

            //But we only need it open for INQ
            int options = MQC.MQOO_INQUIRE;

            // Phobj receives the object handle that MQOPEN returns; it is read only after a
            // successful open.
            Phobj phobj = nmqiEnv.NewPhobj();

            //Perform the MQOPEN call
            nmqiMQ.MQOPEN(hconn, ref object_descriptor, options, phobj, out completionCode, out reasonCode);
            // A failed open returns before the try block, so MQCLOSE runs only when a handle was
            // actually obtained.
            if (reasonCode != 0 || completionCode != 0)
            {
                //If the open did not succeed,
                //Return false as NPM Class cannot be determined
                if (tc.DebugEnabled) Tr.Debug(tc,
                                       "IsNPMClassHigh(WmqSession,WmqDestination) MQOPEN did not succeed. cc=" +
                                       completionCode + " and rc=" + reasonCode + ", returning false");
                if (tc.EntryEnabled) Tr.Exit(tc,
                                      "IsNPMClassHigh(WmqSession, WmqDestination)");
                return false;
            }

            //Close the handle in a finally block.
            Hobj hObj = phobj.HOBJ;
            try
            {
                // One selector and a one-element integer array: MQINQ writes the NPM class into
                // intAttrs[0], and no character attributes are requested.
                int[] selectors = new int[1];
                selectors[0] = MQC.MQIA_NPM_CLASS;

                int[] intAttrs = new int[1];
                nmqiMQ.MQINQ(hconn, hObj, selectors.Length, selectors, intAttrs.Length,
                             intAttrs, 0, null, out completionCode, out reasonCode);
                if (reasonCode != 0 || completionCode != 0)
                {
                    //If the inquire did not succeed,
                    //Return false as NPM Cannot be determined
                    if (tc.DebugEnabled) Tr.Debug(tc,
                                           "IsNPMClassHigh(WmqSession,WmqDestination) MQINQ did not succeed. cc=" +
                                           completionCode + " and rc=" + reasonCode + ", returning false");
                    if (tc.EntryEnabled) Tr.Exit(tc,
                                          "IsNPMClassHigh(WmqSession, WmqDestination)");
                    return false;
                }

                // Only an exact match with MQCLASS_LARGE returns true; any other value returns
                // false.
                int npmClass = intAttrs[0];
                if (tc.DebugEnabled) Tr.Debug(tc,
                                       "isNPMClassHigh(WMQSession,WMQDestination) MQIA_NPM_CLASS value = " + npmClass);

                if (npmClass == MQC.MQCLASS_LARGE)
                {
                    //if npmClass is 10, high npmClass exists. NPMClass is either 0 or 10
                    if (tc.EntryEnabled) Tr.Exit(tc, "IsNPMClassHigh(WmqSession,WmqDestination)");
                    return true;
                }

                if (tc.EntryEnabled) Tr.Exit(tc, "IsNPMClassHigh(WmqSession,WmqDestination)");
                return false;
            }
            finally
            {
                // The finally block closes the handle on every path after a successful open,
                // including both returns and any exception thrown by MQINQ.
                if (tc.DebugEnabled) Tr.Debug(tc, "IsNPMClassHigh( WmqSession, WmqDestination)");

                //Always close the handle,in case we have it open
                int closeOptions = MQC.MQCO_NONE;
                // The saved handle is written back into phobj because MQCLOSE takes the handle
                // holder rather than the Hobj itself.
                phobj.HOBJ = hObj;
                nmqiMQ.MQCLOSE(hconn, phobj, closeOptions, out completionCode, out reasonCode);
                // A failed close is only traced; it does not change the value already chosen by
                // the try block.
                if (reasonCode != 0 || completionCode != 0)
                {
                    if (tc.DebugEnabled) Tr.Debug(tc,
                                           "IsNPMClassHigh(WmqSession,WmqDestination) MQCLOSE did not succeed. cc=" +
                                           completionCode + " and rc=" + reasonCode);
                }
            }
        }

    }
}
